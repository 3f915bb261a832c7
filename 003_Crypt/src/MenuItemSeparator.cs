/// <summary>
/// MenuItemコンテンツ一覧のセパレーター
/// </summary>
public class MenuItemSeparator : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Both labels use the same size, 29, which goes to CreateLabel together with a final argument
	/// of 2.
	/// </summary>
	const int NAME_FONT_SIZE = 29;
	const int NUM_FONT_SIZE = 29;

	/// <summary>
	/// 生成情報構造体
	/// </summary>
	public struct SeparatorInfo
	{
		public UIAtlas m_atlas;
		public UIFont m_rodin_font;
		public UIFont m_skip_font;

		public string win_sprite_name;
		public string name;
		/// <summary>
		/// A negative count hides the count label, and zero or more is shown as its decimal text.
		/// </summary>
		public int num;
		/// <summary>
		/// Copied into ObjectIndex at the end of CreateSeparator.
		/// </summary>
		public int objct_index;
	};

	//-----------------------------------------------------
	public int	ObjectIndex = 0;
	/// <summary>
	/// The "Root" child under the host object, parent of the Win, Name and Num children.
	/// </summary>
	public UnityEngine.GameObject	Root{ get; set; }
	public UISprite					WinSprite	{ get; set; }
	public UILabel					NameLabel	{ get; set; }
	public UILabel					NumLabel	{ get; set; }

	private void Start()
	{
	}

	private void Update()
	{
	}

	//-----------------------------------------------------
	/// <summary>
	/// セパレーターを生成
	/// </summary>
	public static MenuItemSeparator CreateSeparator( UnityEngine.GameObject _obj, SeparatorInfo _info )
	{
		// The component is added to the object the caller passes, so each call adds one more
		// MenuItemSeparator to it.
		MenuItemSeparator separator = _obj.AddComponent<MenuItemSeparator>();

		// All children take the host's layer, passed down through root.
		UnityEngine.GameObject root = MenuLayoutParts.CreateChild( "Root", _obj, _obj.layer );
		separator.Root = root;

		//WIN
		{
			UnityEngine.GameObject child = MenuLayoutParts.CreateChild( "Win", root, root.layer );
			MenuLayoutParts.CreateSprite( child
										, _info.m_atlas
										, UIWidget.Pivot.TopLeft
										, _info.win_sprite_name
										, (int)UISprite.Type.Sliced );
			// The sprite is read back from the child hierarchy instead of using CreateSprite's
			// return value.
			separator.WinSprite = child.GetComponentInChildren<UISprite>();
			separator.WinSprite.type = UISprite.Type.Sliced;

			child.transform.localPosition = UnityEngine.Vector3.zero;
			// Scaling the Win child stretches the sliced sprite to 612 by 40 units from its
			// top-left pivot.
			child.transform.localScale = new UnityEngine.Vector3( 612.0f, 40.0f, 1.0f );
		}
		//名前
		{
			UnityEngine.GameObject child = MenuLayoutParts.CreateChild( "Name", root, root.layer );
			separator.NameLabel = MenuLayoutParts.CreateLabel( child, _info.m_rodin_font, UIWidget.Pivot.BottomLeft, _info.name, NAME_FONT_SIZE, 2 );
			separator.NameLabel.effectStyle = UILabel.Effect.Shadow;
			separator.NameLabel.effectColor = UnityEngine.Color.black;
			separator.NameLabel.effectDistance = new UnityEngine.Vector2(2.0f, 2.0f);
			// x 24 places the name near the left edge, y -38 sits near the bottom of the 40-high
			// window, and z -10 keeps it in front.
			child.transform.localPosition = new UnityEngine.Vector3( 24.0f, -38.0f, -10.0f );
		}
		//数
		{
			UnityEngine.GameObject child = MenuLayoutParts.CreateChild( "Num", root, root.layer );
			separator.NumLabel = MenuLayoutParts.CreateLabel( child, _info.m_rodin_font, UIWidget.Pivot.BottomRight, _info.num.ToString(), NUM_FONT_SIZE, 2 );
			separator.NumLabel.effectStyle = UILabel.Effect.Shadow;
			separator.NumLabel.effectColor = UnityEngine.Color.black;
			separator.NumLabel.effectDistance = new UnityEngine.Vector2(2.0f, 2.0f);
			// A BottomRight pivot at x 587 makes the digits grow leftward and end 25 units inside
			// the 612-wide window.
			child.transform.localPosition = new UnityEngine.Vector3( 587.0f, -38.0f, -10.0f );
			
			// For example, num -1 hides the label, while 0 shows "0".
			separator.NumLabel.gameObject.SetActive(_info.num >= 0);
		}
		
		separator.ObjectIndex = _info.objct_index;

		return separator;
	}
}
