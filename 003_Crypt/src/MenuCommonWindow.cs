/*
 * Sizes a sliced window sprite to fit its content plus margins, then places the window and its
 * child widgets. Start derives a minimum size from the sprite's slice border and records the pivot
 * that the later steps switch on. It then optionally resizes and moves the content root,
 * optionally centres the window horizontally, and finally aligns the content widgets to the
 * resulting window width.
 */
using UnityEngine;

public class MenuCommonWindow : MonoBehaviour
{
	//-----------------------------------------------------------------
	// member
	
	// text用の構造体
	private struct TextSetting
	{
		public string	text;	///< テキスト
		public UIFont	font;	///< 使用フォント
		public Color	color;	///< 反映カラー
		public Vector2	size;	///< テキストボックス(領域)のサイズ
	}

	[SerializeField]
	private UISprite m_Window;

	[SerializeField]
	private Transform m_ContentRoot;

	/// <summary>
	/// MoveCenter repositions this transform, not the window sprite itself.
	/// </summary>
	[SerializeField]
	private Transform m_Parts;
	
	/// <summary>自動リサイズを有効にしているか</summary>
	[SerializeField]
	private bool		m_AutoResize;
	
	/// <summary>センタリング有効にしているか</summary>
	[SerializeField]
	private bool		m_Centering;

	/// <summary>サイズに合わせて使用するもの</summary>
	private UIWidget.Pivot	m_pivot;

	/// <summary>コンテンツのサイズ</summary>
	private Bounds			m_contents_bounds;

	/// <summary>余白</summary>
	[SerializeField]
	private Vector4		m_Blank = Vector4.zero;

	/// <summary>スケールの最小値</summary>
	private Vector3		m_min_scale = Vector3.one;

	// accessor
	// -------------------------------------------------------
	public UISprite Window{ get{ return m_Window; } }
	public Transform ContentRoot{ get{ return m_ContentRoot; } }

	/// <summary>余白</summary>
	public Vector4 Blank{ get { return m_Blank; } set{ m_Blank = value; } }

	/// <summary>コンテンツのサイズに合わせて自動でリサイズを行っているか</summary>
	public bool IsAutoResize{ get { return m_AutoResize; } set { m_AutoResize = value; } }

	/// <summary>ウィンドウを中央寄せしているか</summary>
	public bool Centering{ get { return m_Centering; } set { m_Centering = value; } }

	// -------------------------------------------------------
	// ceremony
	// Use this for initialization
	void Start ()
	{
		var slice = m_Window.border;																// Sliceの設定か取れる
		// The size never drops below the slice borders: a border of (10,12,10,12) gives a minimum
		// of (20,24,1).
		m_min_scale = new Vector3(slice.x+slice.z, slice.y+slice.w, 1f);			// スケールの最低値を決めている（Sliceのサイズ）
		// The pivot is read once here; the resize and alignment methods use this stored value.
		if( m_Window ){ m_pivot = m_Window.pivot; }

		if(IsAutoResize){
			AutoResize();
		}

		if(Centering){
			// 中央に寄せる
			MoveCenter();
		}
		SetContentsPosition();
	}

	//-----------------------------------------------------------------
	// member

	/// <summary>
	/// コンテンツサイズに合わせて自動でリサイズ
	/// </summary>
	public void AutoResize()
	{
		if(!m_Window || !m_ContentRoot){ return; }

		// Bounds are measured relative to the content root across all of its widgets.
		m_contents_bounds = NGUIMath.CalculateRelativeWidgetBounds(
			m_ContentRoot);
		Vector3 window_scale = m_contents_bounds.size;
		// Blank x and z add to width, y and w to height: content 200x100 with blank (10,8,10,8)
		// gives 220x116.
		window_scale += new Vector3(m_Blank.x + m_Blank.z, m_Blank.y + m_Blank.w, 0f);
	
		// Each axis keeps the larger of the measured size and the slice minimum.
		m_Window.transform.localScale = Vector3.Max(m_min_scale, window_scale);			// 各座標の大きなほうがVectorに入る

		MoveContentRoot();
	}

	/// <summary>
	/// ウィンドウをセンタリングする
	/// </summary>
	public void MoveCenter()
	{
		if(!m_Window) { return; }

		Vector3 window_pos = m_Parts.transform.localPosition;

		switch(m_pivot)
		{
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.BottomLeft:
			{
				Vector3 window_scale = m_Window.gameObject.transform.localScale;
				const float percentage = 0.5f;		// 何％寄せるか
				Vector2 screen_size = Common.UI.ScreenSize;
				// For a left pivot, the window's left edge is set to half the free width: screen
				// 1136 and window 400 give x = 368.
				window_pos.x = percentage * (screen_size.x - window_scale.x);
				break;
			}
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.Center:
			case UIWidget.Pivot.Bottom:
			{
				// For a centred pivot, the window's centre is placed at the screen's half width.
				window_pos.x = Common.UI.ScreenHalf.x;
				break;
			}
			case UIWidget.Pivot.TopRight:
			case UIWidget.Pivot.Right:
			case UIWidget.Pivot.BottomRight:
			{
				Vector3 window_scale = m_Window.gameObject.transform.localScale;
				// For a right pivot, the right edge is placed half a window past the middle: 568 +
				// 0.5 * 400 = 768.
				window_pos.x = Common.UI.ScreenHalf.x + 0.5f * window_scale.x;
				break;
			}

			default: break;
		}
		
		m_Parts.transform.localPosition = window_pos;
	}

	/// <summary>
	/// コンテンツサイズに合わせてコンテンツ位置を調整
	/// </summary>
	public void MoveContentRoot()
	{
		if(m_ContentRoot)
		{
			// Middle pivots keep x or y at 0 here; only Blank.x and Blank.y are used as offsets.
			Vector3 root_pos = new Vector3(0f, 0f, -1f);	// Z方向に手前にコンテンツ表面を寄せる
			switch(m_pivot)
			{
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Left:
				case UIWidget.Pivot.BottomLeft:
					root_pos.x = m_Blank.x;
					break;
				
				case UIWidget.Pivot.TopRight:
				case UIWidget.Pivot.Right:
				case UIWidget.Pivot.BottomRight:
					root_pos.x = -m_Blank.x;
					break;

				default: break;
			}

			switch(m_pivot)
			{
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.TopRight:
					root_pos.y = -m_Blank.y;
					break;
	
				case UIWidget.Pivot.BottomLeft:
				case UIWidget.Pivot.Bottom:
				case UIWidget.Pivot.BottomRight:
					root_pos.y = m_Blank.y;
					break;

				default: break;
			}
			m_ContentRoot.transform.localPosition = root_pos;
		}
	}
	private void SetContentsPosition()
	{
		// Read after AutoResize, so the resized width is used.
		Vector3 window_scale = m_Window.gameObject.transform.localScale;
		// ボタンなど、位置調整が必要な要素を対応するピボットに移動
		UIWidget[] widgets = m_ContentRoot.GetComponentsInChildren<UIWidget>();
		foreach(var contents in widgets)
		{
			Vector3 contents_pos = contents.gameObject.transform.localPosition;
			switch(contents.pivot)
			{
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.Center:
				case UIWidget.Pivot.Bottom:
				{
					contents_pos.x = 0f;		//  中心に移動
					break;
				}
				case UIWidget.Pivot.TopRight:
				case UIWidget.Pivot.Right:
				case UIWidget.Pivot.BottomRight:
				{
					// Adds to the existing x, so running this alignment a second time would shift
					// these widgets again.
					contents_pos.x += window_scale.x;		// 幅の分だけ右に移動
					break;
				}
				default: break;

			}

			// Position更新
			contents.gameObject.transform.localPosition = contents_pos;
		}
	}
}
