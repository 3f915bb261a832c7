/*
 * Shows one gathering point's detail screen. Setup stores the picking type and item table, then
 * chooses the icon, the level text, the colour and which controls are visible, depending on
 * whether an item table was given. Show and Hide fade this object, the fade panel and the item
 * table together, using the table from the last Setup. The search and back click handlers only
 * forward to OnSearchPointEvent and OnBackButtonEvent, which the owner assigns.
 */
using UnityEngine;

/// <summary>
/// ダンジョンマイン探索画面.
/// </summary>
public class DungeonMineSearch : MonoBehaviour 
{
	/// <summary>
	/// Collects the icon, labels, divider line and arrow by child name under the given object,
	/// using Common.Utility.FindComponentChildren for each lookup.
	/// </summary>
	[System.Serializable]
	public class Element
	{
		public GameObject m_parent;							//!< 親オブジェクト.
		public UISprite m_sprite_icon;						//!< アイコン.
		public UILabel m_label_dot;							//!< ドットレベル.
		public UILabel m_label_name;						//!< アイテム名.
		public UISprite m_sprite_line;						//!< 分割線.
		public UISprite m_sprite_arrow;						//!< 矢印.
			
		public Element(GameObject _elem)
		{
			m_parent = _elem;
			m_sprite_icon = Common.Utility.FindComponentChildren<UISprite>("icon_tre", _elem);
			m_label_dot = Common.Utility.FindComponentChildren<UILabel>("font_dot", _elem);
			m_label_name = Common.Utility.FindComponentChildren<UILabel>("font_item_name", _elem);
			m_sprite_line = Common.Utility.FindComponentChildren<UISprite>("Line", _elem);
			m_sprite_arrow = Common.Utility.FindComponentChildren<UISprite>("item_arrow1", _elem);
		}
	}

	//*************************************************
	
	[SerializeField, Tooltip("フェードパネル")]
	private UIPanel m_FadePanel = null;

	[SerializeField, Tooltip("アイコン")]
	private GameObject m_MineIcon = null;

	[SerializeField, Tooltip("アイコン画像")]
	private UISprite m_SpriteMineIcon = null;

	[SerializeField, Tooltip("「Lv」の文字列")]
	private UILabel m_TextMineIcon = null;

	[SerializeField, Tooltip("Lv Text")]
	private UILabel m_TextMineLv = null;

	[SerializeField, Tooltip("メッセージウィンドウ")]
	private GameObject m_MessageWindow = null;

	[SerializeField, Tooltip("探索するボタン")]
	private GameObject m_SearchButton = null;

	[SerializeField, Tooltip("戻るボタン")]
	private GameObject m_BackButton = null;

	private Element[] m_elem_list = null;

	//*************************************************
	#region プロパティ.

	/// <summary>
	/// 探索クリックイベント
	/// </summary>
	public System.Action OnSearchPointEvent { get; set; }

	/// <summary>
	/// 戻るクリックイベント
	/// </summary>
	public System.Action OnBackButtonEvent { get; set; }

	/// <summary>
	/// 捕獲タイプ
	/// </summary>
	public PickingManager.PickingType PickType { get; private set; }

	/// <summary>
	/// アイテムテーブル
	/// </summary>
	public MenuCommonItemTable ItemTable { get; private set; }

	#endregion // プロパティ.

	#region Unityコールバック関数.

	/// <summary>
	/// 初期化.
	/// </summary>
	void Awake()
	{

	}

	/// <summary>
	/// 開始.
	/// </summary>
	void Start()
	{

	}

	/// <summary>
	/// 毎フレーム更新.
	/// </summary>
	void Update()
	{

	}

	#endregion // Unityコールバック関数.


	#region メソッド郡

	/// <summary>
	/// 表示設定.
	/// </summary>
	/// <param name="_type">捕獲タイプ</param>
	/// <param name="_item_table">アイテムテーブル</param>
	/// <param name="_target_lv">目標レベル</param>
	public void Setup(PickingManager.PickingType _type, MenuCommonItemTable _item_table, uint _target_lv)
	{
		// A null item table means the point cannot be mined. In that case the texts turn red, both
		// buttons hide and the message window shows instead.
		PickType = _type;
		ItemTable = _item_table;

		//採取するかどうか.
		bool isMining = ItemTable != null;
		//色設定.
		Color color = isMining ? Color.white : Color.red;

		//採取オブジェクト.
		string[] strIconNames = new string[]{ "material_fell", "material_rock", "material_dig", "material_light" };
		// The picking type's integer value indexes this array directly, so it must be between 0
		// and 3; any other value throws IndexOutOfRangeException.
		m_SpriteMineIcon.spriteName = strIconNames[(int)_type];
		//「Lv」の文字列.
		int[] levelStringNo = new int[]{  2, 0, 1, 3 };
		// The same index goes through levelStringNo to pick a system-text entry. Type value 0 uses
		// entry 2, 1 uses 0, 2 uses 1 and 3 uses 3.
		m_TextMineIcon.text = GameDataManager.SystemText.SearchTextString("dug_menu_mine", levelStringNo[(int)_type]);
		// The "Lv" caption and the level number share the same white or red colour.
		m_TextMineIcon.color = color;
		//レベル.
		m_TextMineLv.text = "Lv" + _target_lv;
		// For example, a target level of 12 shows as "Lv12".
		m_TextMineLv.color = color;

		//ボタンの設定.
		m_SearchButton.SetActive(isMining);
		// The back button is shown only together with the search button. When mining is not
		// possible, the message window takes the place of both.
		m_BackButton.SetActive(isMining);

		//メッセージウインドウの設定.
		m_MessageWindow.SetActive(!isMining);
	}

	/// <summary>
	/// 表示
	/// </summary>
	public void Show(float _time = 0.25f)
	{
		// Fades to full alpha over _time (0.25 seconds by default). The item table is faded only
		// when Setup supplied one.
		TweenAlpha.Begin(this.gameObject, _time, 1.0f);
		TweenAlpha.Begin(m_FadePanel.gameObject, _time, 1.0f);

		if (ItemTable != null)
		{
			ItemTable.Show(_time);
		}
	}

	/// <summary>
	/// 非表示
	/// </summary>
	public void Hide(float _time = 0.25f)
	{
		// Mirrors Show and fades to zero alpha. The objects stay active, so they are only made
		// transparent.
		TweenAlpha.Begin(this.gameObject, _time, 0.0f);
		TweenAlpha.Begin(m_FadePanel.gameObject, _time, 0.0f);

		if (ItemTable != null)
		{
			ItemTable.Hide(_time);
		}
	}

	#endregion // メソッド郡

	#region イベントコールバック.

	/// <summary>
	/// [ 探索する ] がクリックされた時に呼ばれます.
	/// </summary>
	/// <param name="_obj"> クリックされたオブジェクト. </param>
	private void OnSearchPoint(GameObject _obj)
	{
		// Does nothing when no handler is assigned. The clicked object is not used.
		if(OnSearchPointEvent != null)
		{
			OnSearchPointEvent();
		}
	}

	/// <summary>
	/// [ 戻る ] がクリックされた時に呼ばれます.
	/// </summary>
	/// <param name="_obj"> クリックされたオブジェクト. </param>
	private void OnBackButtonClick(GameObject _obj)
	{
		// Does nothing when no handler is assigned.
		if (OnBackButtonEvent != null)
		{
			OnBackButtonEvent();
		}
	}

	#endregion // イベントコールバック.
}
