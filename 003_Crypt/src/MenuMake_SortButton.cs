/*
 * Runs a sort-choice popup for the lunchbox making screen. Menu events open it under a given
 * object and size its backing and clip panel for the entry count. A conveyor then builds and
 * destroys one prefab button per entry through the AddSortButton and RemoveSortButton callbacks.
 * Each button's click comes back to this object with a sort group and an offset, which CloseMenu
 * turns into a text for the matching label. OpenMenu must run before the conveyor adds buttons,
 * because it sets m_sort_btn_list and m_label_txt_idx.
 */
using UnityEngine;
using System;

/// <summary>
/// 弁当作成場画面（常設UI） ソートボタン
/// </summary>
public class MenuMake_SortButton : MenuManagerBase {

	[SerializeField]
	private UnityEngine.Object	m_prefab_sort_btn = null;		// ソートボタンのプレハブ
	
	[SerializeField]
	private MenuCommonConveyor	m_sort_btn_conveyer = null;		// ソートボタン用コンベア
	[SerializeField]
	private UIPanel	m_sort_btn_panel			= null;			// ソートボタン用コンベアのパネル

	[SerializeField]
	private GameObject	m_sort_btn_base			= null;			// ソートボタン用の下地
	[SerializeField]
	private GameObject	m_cover					= null;			// カバー

	[SerializeField]
	private GameObject	m_arw_u					= null;			// ソートボタン用の上下スクロールマーク
	[SerializeField]
	private GameObject	m_arw_d					= null;

	[SerializeField]
	private UILabel[]	m_label_list			= null;			// ソートボタンのラベルリスト

	[SerializeField]
	private BoxCollider m_cancel_button			= null;			// キャンセルボタン

	private GameObject[]	m_sort_btn_list = null;		// ソートボタンオブジェクトリスト
	/// <summary>
	/// Text-table index of the first entry. Groups come in hundreds, so 200 is group 1, because
	/// AddSortButton sends idx / 100 - 1.
	/// </summary>
	private int				m_label_txt_idx;			// どのソート項目を選択したかを識別するインデックス
	private int				m_btn_num;					// ボタンの数
	/// <summary>
	/// Scroll position at which the last row is visible. Update compares the conveyor's y with it
	/// to hide the down arrow.
	/// </summary>
	private float			m_panel_buttom;				// パネル下端座標


	/// <summary>
	/// 初期化＆イベント関数登録
	/// </summary>
	protected override void Awake() {
		base.Awake();
		// BuildMenu only forwards to OPEN_MENU_PRE, so both lookups end in OpenMenu for this
		// object.
		m_fnc_table.Add(MenuEventManager.EventType.BUILD_MENU, this.BuildMenu);				// メニュー構築
		m_fnc_table.Add(MenuEventManager.EventType.OPEN_MENU_PRE, this.OpenMenu);			// オープン直前
		m_fnc_table.Add(MenuEventManager.EventType.CLOSE_MENU_PRE, this.CloseMenu);			// クローズ直前
		m_fnc_table.Add(MenuEventManager.EventType.CLOSE_MENU_PST, this.CloseMenuEnd);		// クローズ直後
	}

	void Start() {
		// Starts hidden. OpenMenu shows it and CloseMenuEnd hides it again.
		this.gameObject.SetActive(false);
	}

	void Update() {
		if(m_sort_btn_conveyer) {
			// Arrows appear only with more than five entries: up is hidden at y 0 (the top), and
			// down is hidden once y reaches m_panel_buttom.
			m_arw_u.SetActive( (m_btn_num > 5) && (m_sort_btn_conveyer.m_PanelPosOnVirtualAreaLast.y != 0.0f) );
			m_arw_d.SetActive( (m_btn_num > 5) && (m_sort_btn_conveyer.m_PanelPosOnVirtualAreaLast.y != m_panel_buttom) );
		}
	}

	/// <summary>
	/// メニュー構築
	/// </summary>
	public MenuEventManager.EventResult BuildMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param) {
		// Passing this object as the action list routes OPEN_MENU_PRE back to OpenMenu here with
		// the same parameters.
		GameObject[] disableObj = { this.gameObject };

		MenuEventManager.ExecEvent(MenuEventManager.EventType.OPEN_MENU_PRE, _obj, disableObj, _sys_param, _user_param);
		return MenuEventManager.EventResult.END;
	}

	/// <summary>
	/// オープン直前処理
	/// </summary>
	public MenuEventManager.EventResult OpenMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param) {
		this.gameObject.SetActive(true);
		if(m_cover) {
			m_cover.SetActive(true);
		}

		if(m_cancel_button) {
			// The cancel collider stays off while the popup is open and is turned back on in
			// CloseMenu.
			m_cancel_button.enabled = false;
		}

		// 項目数
		m_btn_num = 5;

		// Expects user param 0 to be the first text index and param 1 the last. With fewer than
		// two params the count stays at five and m_label_txt_idx keeps its previous value.
		if(MenuEventManager.CheckParamNum(ref _user_param, 2)) {
			// 開始項目インデックス
			m_label_txt_idx = (int)_user_param[0];

			// 項目数取得
			m_btn_num = this.GetButtonNum(m_label_txt_idx, (int)_user_param[1]);
		}
		
		// 下地とパネルの配置
		if(m_sort_btn_base && m_sort_btn_panel) {
			this.transform.parent = _obj.transform;
			// Attaches the popup to the object that opened it, 48 units below its origin.
			this.transform.localPosition = new Vector3(0.0f, -48.0f, 0.0f);

			// ボタンの数で下地サイズ変える
			if(m_btn_num > 5) {
				m_sort_btn_base.transform.localScale = new Vector3(208.0f, 600.0f, 1.0f);
				// The 550-high clip window is centred at -275, so its top edge is at 0. The
				// five-or-fewer branch uses the same layout at 480 high.
				m_sort_btn_panel.clipRange = new Vector4( 91.0f, -275.0f, 182.0f, 550.0f);
				m_sort_btn_conveyer.PanelSize = new Vector2( 182.0f, 550.0f );
				m_arw_d.SetActive(true);
				m_arw_u.SetActive(false);
			}
			else {
				m_sort_btn_base.transform.localScale = new Vector3(208.0f, 526.0f, 1.0f);
				m_sort_btn_panel.clipRange = new Vector4( 91.0f, -240.0f, 182.0f, 480.0f);
				m_sort_btn_conveyer.PanelSize = new Vector2( 182.0f, 480.0f );
				m_arw_d.SetActive(false);
				m_arw_u.SetActive(false);
			}
		}

		// ボタンリストの長さ指定
		m_sort_btn_list = new GameObject[m_btn_num];

		// コンベアの項目追加・削除イベント登録
		if(m_sort_btn_conveyer) {	
			m_sort_btn_conveyer.CallbackFuncAddObject    = this.AddSortButton;
			m_sort_btn_conveyer.CallbackFuncRemoveObject = this.RemoveSortButton;

			// The callbacks are set before the reset and the new ObjectNum, so buttons built by
			// ForceUpdate go through AddSortButton with the new list.
			m_sort_btn_conveyer.Reset(false, false);
			m_sort_btn_conveyer.ObjectNum = m_btn_num;			
			m_sort_btn_conveyer.ForceUpdate();

			// Content height minus panel height, for example 80 × 8 − 550 = 90. The down arrow
			// hides once the conveyor's y equals this value.
			m_panel_buttom = (m_sort_btn_conveyer.m_ObjectSize.y * m_sort_btn_conveyer.m_ObjectGridY) - m_sort_btn_conveyer.PanelSize.y;
		}

		return MenuEventManager.EventResult.CONTINUE;
	}

	/// <summary>
	/// ソートボタン追加
	/// </summary>
	private void AddSortButton(int _idx, Transform _trns) {
		// Slots beyond the list are ignored. Only RemoveSortButton also rejects negative slots.
		if(_idx >= m_sort_btn_list.Length) {
			return;
		}

		// ソートボタン生成
		m_sort_btn_list[_idx] = Instantiate(m_prefab_sort_btn) as GameObject;

		if(m_sort_btn_list[_idx]) {
			// 親指定
			m_sort_btn_list[_idx].transform.parent        = _trns;
			m_sort_btn_list[_idx].transform.localPosition = Vector3.back;
			m_sort_btn_list[_idx].transform.localScale    = Vector3.one;

			// コンベアコンポーネント追加
			MenuCommonButton btn = m_sort_btn_list[_idx].GetComponentInChildren<MenuCommonButton>();
			if(btn) {
				// Adds the conveyor contents component to the child that holds the button.
				btn.gameObject.AddComponent<MenuCommonConveyorContents>();
			}

			// イベント指定（クリック→自メニュー）
			MenuEventReceiver evRec = m_sort_btn_list[_idx].GetComponentInChildren<MenuEventReceiver>();
			if(evRec) {
				evRec.AddActionObject(MenuEventManager.EventType.CLICK, this.gameObject);
				// Param 0 is the sort group and param 1 is the label offset from the base. For
				// example, base 200 and slot 6 give 1 and 210 − 200 = 10.
				evRec.SetUserParam(MenuEventManager.EventType.CLICK, 0, m_label_txt_idx / 100 - 1 );		// どのソートの選択肢がクリックされたか
				evRec.SetUserParam(MenuEventManager.EventType.CLICK, 1, this.GetButtonLabelIndex(m_label_txt_idx, _idx) - m_label_txt_idx );	// 選択したボタン
			}

			// ラベル設定
			UILabel label = m_sort_btn_list[_idx].GetComponentInChildren<UILabel>();
			if(label) {
				label.text = GameDataManager.SearchSystemTextString("make_menu_btn", this.GetButtonLabelIndex(m_label_txt_idx, _idx));
			}
		}
	}

	/// <summary>
	/// ソートボタン削除
	/// </summary>
	private void RemoveSortButton(int _idx, Transform _trns) {
		if(_idx < 0 || _idx >= m_sort_btn_list.Length) {
			return;
		}

		// 削除
		if(m_sort_btn_list[_idx] != null) {
			Destroy(m_sort_btn_list[_idx].gameObject);
			// Clearing the slot lets RemoveSortButton be called again for it without a second
			// Destroy.
			m_sort_btn_list[_idx] = null;
		}
	}

	/// <summary>
	/// クローズ直前処理
	/// </summary>
	public MenuEventManager.EventResult CloseMenu(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param) {
		// コントロールUI切る
		GameManager.DisableUIControl();

		if(m_cancel_button) {
			m_cancel_button.enabled = true;
		}

		if(MenuEventManager.CheckParamNum(ref _user_param, 2)) {
			// Reads the group and offset that AddSortButton attached to the clicked button.
			MenuMake_SubMake.SORT_FILTER sort_filter = (MenuMake_SubMake.SORT_FILTER)(int)_user_param[0];

			// 選択したラベルの内容に応じてソートボタンのテキスト切り替え
			if(m_label_list != null) {
				// Rebuilds the text index as (group + 1) × 100 + offset, so group 1 with offset 10
				// gives 210, the same text the clicked button showed.
				m_label_list[(int)sort_filter].text = GameDataManager.SearchSystemTextString("make_menu_btn", (((int)sort_filter+1) * 100) + (int)_user_param[1]);
			}
		}

		return MenuEventManager.EventResult.CONTINUE;
	}

	/// <summary>
	/// クローズ直後処理
	/// </summary>
	public MenuEventManager.EventResult CloseMenuEnd(GameObject _obj, ref GameObject[] _act_obj, ref object[] _sys_param, ref object[] _user_param) {
		if(m_cover) {
			m_cover.SetActive(false);
		}

		// 最後に非アクティブ
		this.gameObject.SetActive(false);

		return MenuEventManager.EventResult.CONTINUE;
	}

	/// <summary>
	/// ボタンの数
	/// </summary>
	private int GetButtonNum(int _bgn, int _end) {
		// Inclusive count: 200 to 213 gives 14, and group 200 then drops the four skipped indices
		// to get 10.
		int num = _end - _bgn + 1;
		if(_bgn == 200) {
			num -= 4;		// 料理ソートの料理名ソートだけ間を省いているので4を引いてあげる
		}

		return num;
	}

	/// <summary>
	/// ボタンのラベルになるテキストテーブルのインデックス取得
	/// </summary>
	private int GetButtonLabelIndex(int _base, int _ofs) {
		// For group 200, offsets above 5 skip four text indices, e.g. base 200 with offset 6 gives
		// 210, not 206; GetButtonNum subtracts the same four for group 200.
		return _base + _ofs + ((_base == 200 && _ofs > 5) ? 4 : 0);
	}
}
