/*
 * Drives a looping horizontal banner carousel that reuses a fixed set of NGUI panel nodes for any
 * number of banner images. The property component creates it, assigns Property and sends OnAwake;
 * Start finds the UI root and shader; Setup then supplies the banner list and builds one page icon
 * per banner. Press, drag and click messages feed a shared scroll position, drag delta and pending
 * glide amount. Each LateUpdate applies these, snaps toward a node boundary, repositions and clips
 * every node, assigns each node a banner by a virtual sequence number, and lights the centred
 * banner's page icon.
 */
using System.Collections.Generic;
using UnityEngine;

// ScrollBanner制御
// 振り分けの都合指定しておいたほうがいい努力値
// ※1080でテストした値
//		ClipSize = new Vector2(368, 96);
//		Softness = new Vector2(14, 1);
//		NodeWidth = 272;
public class MenuScrollBanner : MonoBehaviour
{
	private MenuScrollBannerProperty main;		// メインプロパティ
	private float m_scroll_pos;					// スクロール座標
	private int m_cur_idx;						// 現ページ番号
	private float m_scroll_page;				// ページ数
	private float m_drag_delta;					// ドラッグ量
	private float m_amount;						// 移動量
	/// <summary>
	/// Seconds left until the next automatic scroll; each drag and each auto scroll resets it.
	/// </summary>
	private float m_wait_time;					// 自動スクロールまでの時間
	/// <summary>
	/// Absolute drag distance gathered while pressed; it is cleared on every unpressed frame and
	/// compared with ClickAmount to tell a drag from a tap.
	/// </summary>
	private float m_drag_num;					// ドラッグ量

	private UIRoot m_ui_root;
	private Element[] m_elem_list;				// バナー情報リスト
	private PageIcon[] m_page_icon_list;		// ページアイコン情報リスト
	private Shader m_shader;					// シェーダー
	private bool m_is_press;
	/// <summary>
	/// A per-frame copy of the node list, sorted by SeqNo only to find the centred node.
	/// </summary>
	private Node[] m_work_list;					// リスト順番

	[System.Serializable]
	public class Node
	{
		public UIPanel Panel;
		public UITexture Texture;
		public UILabel Label;
		[HideInInspector]
		public int PageIndex;	// 画像順番
		[HideInInspector]
		public int SeqNo;		// 仮想連番
		[HideInInspector]
		public Element Elem = new Element();
	}

	private System.Action<int, Element, GameObject> m_click_callback;
	public System.Action<int, Element, GameObject> ClickCallback
	{
		set { m_click_callback = value; }
		get { return m_click_callback; }
	}

	private System.Func<bool> m_ctrl_check_callback;	// 操作できるか判定するコールバック
	public System.Func<bool> CtrlCheckCallback
	{
		set { m_ctrl_check_callback = value; }
		get { return m_ctrl_check_callback; }
	}

	public bool IsControlEnable
	{
		get
		{
			if (m_ctrl_check_callback != null && !m_ctrl_check_callback()) { return false; }
			return true;
		}
	}

	// 自動スクロールの有効設定
	public bool IsEnableAutoScroll
	{
		set { main.IsEnableAutoScroll = value; }
		get { return main.IsEnableAutoScroll; }
	}

	// バナー情報
	public class Element
	{
		public Texture2D                  texture;
		public GDSBannerConfig.Banner banner;
	}

	// プロパティ設定
	public MenuScrollBannerProperty Property
	{
		set { this.main = value; }
	}

	// 生成直後（１回のみ）
	private void OnAwake()
	{
		// Reached through SendMessage from the property's Awake after Property has been assigned,
		// so main is already set here.
		m_wait_time = main.AutoScrollSpanTime;
		m_work_list = new Node[main.NodeList.Length];
	}

	// Use this for initialization
	void Start ()
	{
		m_ui_root = NGUIUtilPos.GetUIRootGameObject(gameObject).GetComponent<UIRoot>();
		m_shader = ShaderBank.Find("Unlit/Transparent Colored", false);
	}

	//------------------------------------------------------------------------------
	// 毎フレーム
	//------------------------------------------------------------------------------
	private void LateUpdate()
	{
		if (m_elem_list == null) { return; }

		// 自動スクロール制御
		if (main.IsEnableAutoScroll)
		{
			m_wait_time -= Time.deltaTime;
			if (m_wait_time <= 0)
			{
				// Each auto scroll moves one node to the left in two parts. With NodeWidth 272 and
				// the default scales, 54.4 is applied at once through the drag delta and 272 more
				// glides in through m_amount.
				m_drag_delta = -(main.NodeWidth * main.AutoScrollDeltaScale);
				m_amount = -(main.NodeWidth * main.AutoScrollAmountScale);
				m_wait_time = main.AutoScrollSpanTime;
			}
		}

		m_scroll_pos += m_drag_delta;
		m_drag_delta = 0;

		// スクロールの上限値と下限値の補正
		int NODE_NUM = main.NodeList.Length;
		int ELEM_NUM = m_elem_list.Length;

		// Keeps the scroll position within three full banner cycles either way, e.g. 272 × 4
		// banners × 3 = 3264.
		float WIDTH_MAX = main.NodeWidth * ELEM_NUM * 3f;
		if (m_scroll_pos < -WIDTH_MAX)
		{
			m_scroll_pos += WIDTH_MAX;
		}
		else if (m_scroll_pos > WIDTH_MAX)
		{
			m_scroll_pos -= WIDTH_MAX;
		}
		// 移動
		float DIFF = m_amount * main.AmountCoef;
		if (!m_is_press)
		{
			m_scroll_pos += DIFF;
			m_drag_num = 0;
		}
		m_amount -= DIFF;
		// 端の補正
		if (!m_is_press)
		{
			// Eases toward the nearest multiple of NodeWidth: at 300 with width 272 the target is
			// 272, and one step with coefficient 0.2 gives 294.4.
			float move_pos = Mathf.Round(m_scroll_pos / main.NodeWidth) * main.NodeWidth;
			m_scroll_pos = Mathf.Lerp(m_scroll_pos, move_pos, main.StopLerpCoef);
		}

		float now_scroll_pos = m_scroll_pos;
		float page = now_scroll_pos / main.NodeWidth;
		for (int idx = 0; idx < NODE_NUM; idx++)
		{
			Node cur_node = main.NodeList[idx];
			// 作業リスト
			m_work_list[idx] = cur_node;

			// 位置計算
			float pos_idx = (page + idx + 1) % NODE_NUM;
			if (pos_idx < NODE_NUM) { pos_idx += NODE_NUM; }
			if (pos_idx > NODE_NUM) { pos_idx -= NODE_NUM; }
			Vector3 add_pos = Vector3.zero;
			add_pos.x = (pos_idx - NODE_NUM / 2 - 1) * main.NodeWidth;

			// 座標とクリップ範囲
			if (cur_node.Panel.transform.localPosition != add_pos)
			{
				cur_node.Panel.transform.localPosition = add_pos;
			}
			Vector4 clip_range = new Vector4(-add_pos.x, -add_pos.y,
				main.ClipSize.x, main.ClipSize.y);
			if (cur_node.Panel.clipRange != clip_range)
			{
				cur_node.Panel.clipRange = clip_range;
			}
			if (cur_node.Panel.clipping != main.Clipping)
			{
				cur_node.Panel.clipping = main.Clipping;
			}
			if (cur_node.Panel.clipSoftness != main.Softness)
			{
				cur_node.Panel.clipSoftness = main.Softness;
			}

			// 画像情報
			// 0を基準に画像順番と画像番号算出
			int pat_number = idx + NODE_NUM * Mathf.RoundToInt(-(page + idx - 2f) / NODE_NUM) - 2;
			// Wraps the virtual number into 0..ELEM_NUM-1, negatives included: with four banners,
			// -1 gives 3, and -5 gives 4 - 1 - (4 % 4) = 3.
			int elem_idx = 0;
			if (pat_number >= 0)
			{
				elem_idx = pat_number % ELEM_NUM;
			}
			else if (pat_number > -ELEM_NUM)
			{
				elem_idx = ELEM_NUM + pat_number;
			}
			else
			{
				elem_idx = ELEM_NUM - 1 - (Mathf.Abs(pat_number + 1) % ELEM_NUM);
			}

			// 値セット
			cur_node.SeqNo = pat_number;
			cur_node.PageIndex = elem_idx;
			cur_node.Elem = m_elem_list[elem_idx];
				
			// ラベル変更
			if (cur_node.Label != null)
			{
				// 表示文字列設定
				string next_text = pat_number.ToString();
				if (cur_node.Label.text != next_text)
				{
					cur_node.Label.text = next_text;
					cur_node.Label.MarkAsChangedLite();
				}
			}

			// テクスチャ変更
			if (cur_node.Texture.mainTexture != cur_node.Elem.texture)
			{
				cur_node.Texture.mainTexture = cur_node.Elem.texture;
				cur_node.Texture.MarkAsChangedLite();
			}
			// シェーダーの設定
			if (cur_node.Texture.shader != m_shader)
			{
				cur_node.Texture.shader = m_shader;
			}

		}

		// パネルで画面内を判断しているので、奥から順に並び変えて上位に表示する。
		System.Array.Sort(m_work_list, (x, y)=>x.SeqNo - y.SeqNo);
		m_cur_idx = m_work_list[2].PageIndex;

		// ページアイコンにページ数反映
		for (int idx = 0; idx < m_page_icon_list.Length; idx++)
		{
			bool is_enabled = (idx == m_cur_idx);
			UISprite now_sprite = m_page_icon_list[idx].SpriteNow;
			if (now_sprite.enabled != is_enabled)
			{
				Common.Utility.SetEnabled(now_sprite, is_enabled);
				now_sprite.MarkAsChangedLite();
			}
		}
	}

	//------------------------------------------------------------------------------
	// タップコールバック
	//------------------------------------------------------------------------------
	private void OnPress(object[] _params)
	{
		// The second parameter is the pressed flag; while it is true, LateUpdate neither glides
		// nor snaps.
		m_is_press = (bool)_params[1];
	}

	//------------------------------------------------------------------------------
	// バナーをタップした時のコールバック
	//------------------------------------------------------------------------------
	private void OnClick(object[] _params)
	{
		if (m_elem_list == null) { return; }

		// コントロールチェック
		if (!IsControlEnable) { return; }

		// ドラッグ操作した場合は判定しない。
		if (m_drag_num >= main.ClickAmount) { return; }

		GameObject target_go = (GameObject)_params[0];

		// Node GameObjects must be named by their index in NodeList or int.Parse throws. The
		// reported index and banner are the ones assigned in the last LateUpdate.
		int idx = int.Parse(target_go.name);
		Node node = main.NodeList[idx];

		if (m_click_callback != null) { m_click_callback(node.PageIndex, m_elem_list[node.PageIndex], node.Panel.gameObject); }
	}

	//------------------------------------------------------------------------------
	// ドラッグコールバック
	//------------------------------------------------------------------------------
	private void OnDrag(object[] _params)
	{
		if (m_elem_list == null) { return; }

		// コントロールチェック
		if (!IsControlEnable) { return; }

		GameObject target_go = (GameObject)_params[0];
		Vector2 scr_pos = (Vector2)_params[1];

		// スクリーン座標⇒NGUIUI座標に変換する係数
		scr_pos *= NGUIUtilPos.GetAdjustRation(m_ui_root);

		// The drag is applied once at the next LateUpdate and is also added to the glide, which
		// only moves the position on unpressed frames.
		m_drag_delta = scr_pos.x * main.DragScale;
		m_amount += m_drag_delta;

		m_drag_num += Mathf.Abs(m_drag_delta);

		// まってた時間クリア
		m_wait_time = main.AutoScrollSpanTime;
	}

	//------------------------------------------------------------------------------
	// 切り替え直後の設定
	//------------------------------------------------------------------------------
	public void Setup(Element[] _element_list)
	{
		// Can be called again to switch banner lists; it rebuilds the page icons, and LateUpdate
		// reassigns the shader to any node whose shader differs.
		m_elem_list = _element_list;

		// シェーダー設定
		for (int idx = 0; idx < main.NodeList.Length; idx++)
		{
			main.NodeList[idx].Texture.shader = m_shader;
		}

		// ページアイコン
		SetupPageIcon();
	}

	//------------------------------------------------------------------------------
	// ページアイコン
	//------------------------------------------------------------------------------
	void SetupPageIcon()
	{
		// 一度初期化
		List<GameObject> destroy_list = new List<GameObject>();
		// Only active children are destroyed, so inactive children under PageParent are kept
		// across repeated setups.
		foreach (Transform prev_child in main.PageParent.transform)
		{
			if (prev_child.gameObject.activeSelf)
			{
				destroy_list.Add(prev_child.gameObject);
			}
		}
		foreach (GameObject prev_icon in destroy_list)	// ページアイコンの複製分を削除
		{
			DestroyImmediate(prev_icon);
		}
		destroy_list.Clear();
		
		// アイコン格納コンテナ
		m_page_icon_list = new PageIcon[m_elem_list.Length];

		// アイコンを順番に生成して配置する
		for (int idx = 0; idx < m_elem_list.Length; idx++)
		{
			// 複製して、成型
			PageIcon icon_obj = PageIcon.Clone(main.IconTemplate, main.PageParent);

			// 位置調整
			icon_obj.Parent.name = idx.ToString();
			// Icons sit in a row 40 apart, starting at x 17 and y -220; for example, the third
			// icon is at x 97.
			icon_obj.Parent.transform.localPosition = new Vector3(17 + idx * 40, -220);

			// デフォルト設定
			Common.Utility.SetEnabled(icon_obj.SpriteNow, false);

			// テクスチャ変更
			icon_obj.SpriteNow.MarkAsChangedLite();
			icon_obj.SpriteBg.MarkAsChangedLite();

			// コンテマに格納
			m_page_icon_list[idx] = icon_obj;
		}
	}

	[System.Serializable]
	public class PageIcon
	{
		public GameObject Parent;
		public UISprite SpriteBg;
		public UISprite SpriteNow;

		/// <summary>
		/// Instantiates the template root, attaches it under the given parent and activates it,
		/// then finds the copied sprites by the template sprites' names.
		/// </summary>
		public static PageIcon Clone(PageIcon _template, GameObject _parent)
		{
			PageIcon ret = new PageIcon();

			//---------------------------------------------
			// 複製
			//---------------------------------------------
			ret.Parent = GameObject.Instantiate(_template.Parent) as GameObject;

			//---------------------------------------------
			// 調整
			//---------------------------------------------
			// 位置調整
			Common.Utility.ResetTransform(ret.Parent.transform, _parent.transform);
			Common.Utility.SetActive(ret.Parent, true);

			// レイアウトと、データ割当て
			ret.SpriteBg = Common.Utility.FindComponentChildren<UISprite>(_template.SpriteBg.name, ret.Parent);
			ret.SpriteNow = Common.Utility.FindComponentChildren<UISprite>(_template.SpriteNow.name, ret.Parent);

			return ret;
		}
	}
}
