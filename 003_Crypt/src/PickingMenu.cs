/*
 * Drives the picking mini-game menu, showing the skill icon and name, an animated GP gauge, an
 * experience gauge and the item table, and running the search, return and fairy-coin flows.
 * Outside code first calls SetMenuStartParam, which loads the item table window. Start's coroutine
 * waits for that window, then slides in the top menu and fades in the bottom one. Opening the top
 * menu animates the GP gauge from zero up to the held value. Button handlers run coroutines that
 * set busy flags, which IsEnablePicking checks, and they report the player's choices to the
 * picking manager object through SendMessage.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ミニゲームのオブジェクトを管理するクラス.
/// </summary>
public class PickingMenu : MonoBehaviour
{
	/// <summary>
	/// 探すボタンができなくなるカウント.
	/// </summary>
	private const int ENABEL_SEARCH_NUM = 3;

	/// <summary>
	/// メニュー名（妖精の手）.
	/// </summary>
	public static readonly string MENU_NAME_FAIRY_AID = "FairyAid";

	/// <summary>
	/// gpが1や2のとき補正を入れるために使っている.
	/// </summary>
	private int m_gp_now = 0;

	/// <summary>
	/// now_gpを保持しておくコンテナ.
	/// </summary>
	private int m_gp_now_n;

	/// <summary>
	/// gpの上限値.
	/// </summary>
	private int m_gp_max;

	/// <summary>
	/// gpメーターの幅.
	/// </summary>
	private float m_gp_meter_width;
	
	/// <summary>
	/// 消費gpの量.
	/// </summary>
	private int m_consume_gp_value;

	/// <summary>
	/// 経験値メーターの幅.
	/// </summary>
	private float m_exp_meter_width;
	
	/// <summary>
	/// メニュー上部オブジェクト.
	/// </summary>
	[SerializeField]
	private GameObject m_menu_top;
	
	/// <summary>
	/// メニュー下部オブジェクト.
	/// </summary>
	[SerializeField]
	private GameObject m_menu_bottom;
	
	/// <summary>
	/// ジェム残ラベル.
	/// </summary>
	[SerializeField]
	private UILabelGradation m_gp_now_label;

	/// <summary>
	/// gpの上限ラベル.
	/// </summary>
	[SerializeField]
	private UILabelGradation m_gp_max_label;

	/// <summary>
	/// gpメーター.
	/// </summary>
	[SerializeField]
	private GameObject m_gp_meter;
	
	/// <summary>
	/// 現在の経験値ラベル.
	/// </summary>
	[SerializeField]
	private UILabelGradation m_exp_now_label;

	/// <summary>
	/// 次のレベルの経験値ラベル.
	/// </summary>
	[SerializeField]
	private UILabelGradation m_exp_next_label;

	/// <summary>
	/// スキルレベルのラベル.
	/// </summary>
	[SerializeField]
	private UILabelGradation m_skill_level_label;

	/// <summary>
	/// 経験値メーター.
	/// </summary>
	[SerializeField]
	private GameObject m_exp_meter;
	
	/// <summary>
	/// 帯状の黒いゲームオブジェクト.
	/// </summary>
	[SerializeField]
	private GameObject m_cover;
	
	/// <summary>
	/// 捜索ボタンのオブジェクト.
	/// </summary>
	[SerializeField]
	private GameObject m_search_button;
	
	/// <summary>
	/// 捜索ボタンの下に出るgp量を表示するラベル.
	/// </summary>
	[SerializeField]
	private UILabelGradation m_search_button_label;
	
	/// <summary>
	/// 画面戻るボタンのオブジェクト.
	/// </summary>
	[SerializeField]
	private GameObject m_cancel_button;
	
	/// <summary>
	/// テロップのオブジェクト.
	/// </summary>
	[SerializeField]
	private GameObject m_telop;
	
	/// <summary>
	/// テロップの下に出るラベル.
	/// </summary>
	[SerializeField]
	private UILabel m_telop_txt;
	
	/// <summary>
	/// YesNoウィンドウのプレハブ.
	/// </summary>
	[SerializeField]
	private MenuYesNoWindow m_yes_no_window;

	/// <summary>
	/// 上部メニュー．象限情報(アイコン・マス目・スキル名).
	/// </summary>
	[SerializeField]
	private GameObject m_pick_info_menu;

	/// <summary>
	/// 残である情報．マス目.
	/// </summary>
	[SerializeField]
	private GameObject m_remine_pick_num;

	/// <summary>
	/// 残である情報．アイテム.
	/// </summary>
	[SerializeField]
	private GameObject m_remine_item_num;

	/// <summary>
	/// 制覇アイコンのUISprite.
	/// </summary>
	[SerializeField]
	private UISprite m_pick_icon;

	/// <summary>
	/// 象限の名前ラベル.
	/// </summary>
	[SerializeField]
	private UILabelGradation m_pick_skill_name;

	/// <summary>
	/// 制覇情報．残りマス目 スプライト.
	/// </summary>
	[SerializeField]
	private UISprite m_remaining_num_sprite;
	
	/// <summary>
	/// ピッキングマネージャーのゲームオブジェクト.
	/// </summary>
	[SerializeField]
	private GameObject m_picking_manager;
	
	/// <summary>
	/// 左のアイコンの取得チェックスプライト.
	/// </summary>
	[SerializeField]
	private GameObject m_get_check0;
	
	/// <summary>
	/// 右のアイコンの取得チェックスプライト.
	/// </summary>
	[SerializeField]
	private GameObject m_get_check1;
	
	/// <summary>
	/// アイテム取得でタッチ出来なくする透明なパネル.
	/// </summary>
	[SerializeField]
	private GameObject m_check_panel;

	/// <summary>
	/// 決め失敗５０％のラベル.
	/// </summary>
	[SerializeField]
	private UILabelGradation m_failed_per_label;
	
	/// <summary>
	/// メニューのアルファをフェードがかった情報.
	/// </summary>
	private TweenAlpha m_tween_alpha;

	/// <summary>
	/// アイテムのテーブル.
	/// </summary>
	private uint[] m_item_tabale;

	/// <summary>
	/// 下部メニューのアイテムテーブル表示ウィンドウオブジェクト.
	/// </summary>
	private MenuCommonItemTable m_item_table_window_object;

	/// <summary>
	/// 探した回数.
	/// </summary>
	private int m_search_num = 0;

	/// <summary>
	/// 探す際に消費するgp.
	/// </summary>
	private int m_search_gp;

	/// <summary>
	/// ボタンの無効化制御フラグ(コルーチンを使った挙動用).
	/// </summary>
	private bool m_is_disable_touch_button;
	
	/// <summary>
	/// 妖精の手のプレハブ.
	/// </summary>
	private GameObject m_obj_fairy_aid;
	
	/// <summary>
	/// 妖精の手のインタラプトのフラグ.
	/// </summary>
	private bool m_is_play_fairy_menu;
	
	/// <summary>
	/// あるのコール用のフラグ.
	/// </summary>
	private bool m_is_play_add_remine = false;
	
	/// <summary>
	/// 捜索処理のフラグ.
	/// </summary>
	private bool m_is_play_search;
	
	/// <summary>
	/// リターン時の処理フラグ.
	/// </summary>
	private bool m_is_play_return;
	
	/// <summary>
	/// 捜索を押下時に捜索できるかどうか.
	/// </summary>
	private bool m_enable_search = true;

	/// <summary>
	/// 妖精コインを使用できるかどうか.
	/// </summary>
	private bool m_enalbe_fairy_coin = true;

	/// <summary>
	/// アイコンの表示制御.
	/// </summary>
	private readonly string[] ICON_NAME =
	{
		"material_fell", "material_rock", "material_dig", "material_light",
	};

	/// <summary>
	/// メニューが操作可能かどうか判定する.
	/// </summary>
	public bool IsEnablePicking
	{
		// Picking is allowed only while touch has not been disabled by CloseBottomMenu and no
		// search, return, add-count window or fairy-coin menu is running; each of those flows sets
		// its own flag while it runs.
		get{
			return !m_is_disable_touch_button &&
				!m_is_play_search &&
				!m_is_play_return &&
				!m_is_play_add_remine &&
				!m_is_play_fairy_menu;
		}
	}
	
	/// <summary>
	/// 初回処理.
	/// </summary>
	void Awake()
	{
		// The full meter widths are kept here as the 100% values, because SetMenuStartParam later
		// shrinks the GP meter and the full width could not be read back from it afterwards.
		m_gp_meter_width = m_gp_meter.transform.localScale.x;
		m_exp_meter_width = m_exp_meter.transform.localScale.x;
	}

	/// <summary>
	/// 最初の更新処理前に行う処理.
	/// </summary>
	void Start()
	{
		// フェードをかける.
		m_tween_alpha = GetComponent<TweenAlpha>();
		// Reset rewinds the tween before playing forward, so the menu fades in from the tween's
		// start value.
		m_tween_alpha.Reset();
		m_tween_alpha.Play(true);
		
		// Opening is deferred because the item table window is loaded asynchronously by
		// SetMenuStartParam.
		StartCoroutine(OpenMenuWhenReady());
	}

	/// <summary>
	/// アイテムテーブルの生成を待ってからメニューを開く.
	/// </summary>
	/// <returns>コルーチン.</returns>
	private IEnumerator OpenMenuWhenReady()
	{
		// Polls once per frame; the field is only assigned in CreateItemTable, so without a
		// SetMenuStartParam call the menu never opens.
		while (m_item_table_window_object == null) {
			yield return null;
		}
		// Top then bottom: OpenTopMenu ends by starting the gauge fill, and OpenBottomMenu reads
		// the item table, which is known to exist at this point.
		OpenTopMenu();
		OpenBottomMenu();
	}

	/// <summary>
	/// メニューの表示に必要なパラメータをセットアップする.
	/// </summary>
	/// <param name="_type">ピッキングの判別用のタイプ列挙体.</param>
	/// <param name="_gp_now">現在の所持ジェム.</param>
	/// <param name="_gp_max">ジェムの総所持限界.</param>
	/// <param name="_remaining_num">残りのマス目数.</param>
	/// <param name="_gp_consume">マス目を開拓する消費ジェム.</param>
	/// <param name="_search_gp_consume">捜索を行う場合の消費ジェム.</param>
	/// <param name="_exp_now">現在の経験値.</param>
	/// <param name="_exp_next">次のレベルまでの経験値.</param>
	/// <param name="_skill_lv">スキルのレベル.</param>
	/// <param name="_item_table">アイテム一覧.</param>
	/// <param name="_failed_percent">アイテムの取得に失敗する確立.</param>
	public void SetMenuStartParam(PickingManager.PickingType _type,
									int _gp_now, int _gp_max,
									int _remaining_num,
									int _gp_consume, int _search_gp_consume,
									int _exp_now, int _exp_next,
									int _skill_lv,
									uint[] _item_table,
									int _failed_percent)
	{
		// The scale is saved and restored around the sprite change, so assigning a new sprite name
		// leaves the icon at its prefab size.
		Vector3 before_scale = m_pick_icon.transform.localScale;
		// The picking type is used as an index into ICON_NAME, so only types 0 to 3 have an icon.
		m_pick_icon.spriteName = ICON_NAME[(int)_type];
		m_pick_icon.transform.localScale = before_scale; // スプライト判別でサイズが公のため.

		// The skill name comes from the system text entry picking_skill_name at the same type
		// index.
		m_pick_skill_name.text = GameDataManager.SystemText.SearchTextString("picking_skill_name", (int)_type);
		
		// 上部メニューの設定.
		m_gp_max = _gp_max;
		
		// 下部メニューのgp現在値/最大値ゲージ設定.
		// GPがない状態から表示して行きます.
		m_gp_now_n = _gp_now;
		// The displayed GP starts at zero and the meter at a near-zero width; the target kept in
		// m_gp_now_n is reached later by the 0.6 second gauge animation started when the top menu
		// finishes opening.
		m_gp_now = 0;
		m_gp_meter.transform.localScale = new Vector3(0.001f, m_gp_meter.transform.localScale.y);
		
		// 下部メニューの経験値の現在値/合計値ゲージ設定.
		m_exp_now_label.text = _exp_now.ToString();
		m_exp_next_label.text = _exp_next.ToString();
		m_skill_level_label.text = _skill_lv.ToString();
		// Meter width is the experience ratio times the full width; for example, 30 of 120 with a
		// full width of 200 gives 50.
		float meter_x = _exp_now * m_exp_meter_width / _exp_next;
		// A zero width hides the meter instead of giving it a zero scale.
		if (meter_x > 0f) {
			m_exp_meter.gameObject.SetActive(true);
			m_exp_meter.transform.localScale = new Vector3(meter_x, m_exp_meter.transform.localScale.y, 1f);
		} else {
			m_exp_meter.gameObject.SetActive(false);
		}

		// 残りのマス目の数と消費量.
		m_remaining_num_sprite.spriteName = "y_" + _remaining_num.ToString();
		
		// Only the max label is written here; the current GP label is filled in by the gauge
		// animation.
		m_gp_max_label.text = _gp_max.ToString();
		m_consume_gp_value = _gp_consume;
		
		// 捜索時にゲット出来た場合はセットアップが変更になる.
		m_search_gp = _search_gp_consume;
		// The search cost is only shown on the label; nothing is deducted here.
		m_search_button_label.text = m_search_gp.ToString();
		
		// なんかしらの確率値.
		m_failed_per_label.text = string.Format(GameDataManager.SystemText.SearchTextString("pick_failed_percent"), _failed_percent.ToString());
		
		// アイテムのテーブル生成.
		if (m_item_table_window_object == null) {
			// The table window is created only once, so later calls update labels and gauges but
			// keep the first item table.
			StartCoroutine(CreateItemTable(_item_table));
		}
	}
	
	/// <summary>
	/// アイテム一覧作成処理.
	/// </summary>
	/// <param name="_item_table">アイテムテーブル.</param>
	/// <returns>コルーチン.</returns>
	private IEnumerator CreateItemTable(uint[] _item_table)
	{
		// Starts an asynchronous load of the ItemTableWindow prefab; the loop below waits one
		// frame at a time until it is ready.
		MenuResourceManager.LoadResource(
		"ItemTableWindow", 
		0);
		
		while (!MenuResourceManager.IsLoadedResource("ItemTableWindow")) {
			yield return null;
		}
		
		GameObject item_table = MenuResourceManager.CreateGameObject("ItemTableWindow");
		
		// The window is parented under the top info menu with a reset transform, so it moves with
		// that menu's slide.
		Common.Utility.ResetTransform(item_table.transform, m_pick_info_menu.transform);
		
		// The raw table is kept for SetItemCheck, which compares item IDs against its first two
		// entries.
		m_item_tabale = _item_table;
		// Assigning this field releases OpenMenuWhenReady; because no yield follows, the rest of
		// this setup finishes before that coroutine can resume.
		m_item_table_window_object = item_table.GetComponent<MenuCommonItemTable>();
		m_item_table_window_object.Setup(_item_table, 0);
		
		// 座標調整.
		m_item_table_window_object.SetWindowPos(new Vector3(320f, -185f));
		m_item_table_window_object.SetLineHeadPosX(70f);
		m_item_table_window_object.SetActiveArrow(0, false); // 矢印を消す.
		m_item_table_window_object.SetActiveArrow(1, false); // 矢印を消す.

		m_item_table_window_object.SetTreIconSprite(0, 0);
		m_item_table_window_object.SetTreIconSprite(1, 0);
		
		// The loaded resource is released once the instance exists; the instance itself stays in
		// the scene.
		MenuResourceManager.RemoveResource("ItemTableWindow");
	}

	/// <summary>
	/// メニューを閉じる処理(外部または継承して使用.
	/// </summary>
	public void CloseMenu()
	{
		// Only deactivates the menu object, and coroutines running on it stop with it.
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// 上部メニューを開く.
	/// </summary>
	public void OpenTopMenu()
	{
		// Does nothing until the item table exists; it shows the table together with the check
		// panel and slides the top menu in, and that slide ends by animating the GP gauge.
		if (m_item_table_window_object != null) {
			m_item_table_window_object.IsBanItemStatus = false;
			m_item_table_window_object.Show(0.3f);
			m_check_panel.SetActive(true);
			StartCoroutine(ChangeTop_Coroutine(true));
		}
	}

	/// <summary>
	/// 上部メニューを閉じる処理.
	/// </summary>
	public void CloseTopMenu()
	{
		// Hides the table at once with a zero fade and slides the top menu out; the top menu
		// object is deactivated when the slide ends.
		if (m_item_table_window_object != null) {
			m_item_table_window_object.Hide(0f);
			m_check_panel.SetActive(false);
			StartCoroutine(ChangeTop_Coroutine(false));
		}
	}
	
	/// <summary>
	/// 下部メニューを開く.
	/// ジェムとかの各座標位置を見て変更する関数が呼ばれます.
	/// </summary>
	public void OpenBottomMenu()
	{
		// Reads the item table without a null check, relying on it already existing, as it does
		// when reached from OpenMenuWhenReady or PlayReturn.
		if (m_menu_bottom != null) {
			m_item_table_window_object.IsBanItemStatus = false;
			// Clearing this flag re-enables IsEnablePicking and the return button.
			m_is_disable_touch_button = false;
			
			m_remine_item_num.SetActive(true);
			m_cancel_button.SetActive(true);
			
			m_search_button.SetActive(true);
			
			m_menu_bottom.SetActive(true);
			// The search button's enabled or greyed look is reapplied once the fade-in ends.
			StartCoroutine(ChangeAlphaBottom_Coroutine(true));
		}
	}
	
	/// <summary>
	/// 下部メニューを閉じる.
	/// ジェムとかの各座標位置を見て変更する関数が呼ばれます.
	/// </summary>
	public void CloseBottomMenu()
	{
		if (m_menu_bottom != null) {
			// Picking and the return button are blocked immediately, before the fade-out finishes;
			// the bottom object is deactivated when the fade ends.
			m_is_disable_touch_button = true;
			m_item_table_window_object.IsBanItemStatus = true;
			StartCoroutine(ChangeAlphaBottom_Coroutine(false));
		}
	}
	
	/// <summary>
	/// 像限情報のタッチを無効にし、非表示にする.
	/// </summary>
	public void CloseTopItemTable()
	{
		// Unlike CloseTopMenu, this fades the table out over 0.2 seconds and leaves the top menu
		// itself in place.
		if (m_item_table_window_object != null) {
			m_item_table_window_object.IsBanItemStatus = true;
			m_item_table_window_object.Hide(0.2f);
			m_check_panel.SetActive(false);
		}
	}
	
	/// <summary>
	/// 残り数を設定する.
	/// </summary>
	/// <param name="_num">マス目の残り数.</param>
	public void SetRemainingNum(int _num)
	{
		// Sprite names follow the pattern y_ plus the count, so 7 gives y_7.
		m_remaining_num_sprite.spriteName = "y_" + _num.ToString();
	}
	
	/// <summary>
	/// ピッキングの取得判定を受けた場合にチェックマークを表示する.
	/// </summary>
	/// <param name="_item_id">アイテムID.</param>
	public void SetItemCheck(int _item_id)
	{
		// An ID of 0 is ignored.
		if (_item_id == 0) {
			return;
		}
		
		int idx = 0;
		
		// idx ends at the position of the first of the first two table entries that matches, or at
		// 2 when neither matches, in which case no check mark is shown; for example, a table
		// starting {101, 205} with ID 205 gives idx 1 and the right-hand check. This needs the
		// table stored by CreateItemTable.
		for (int i = 0; i < 2; i++) {
			if (m_item_tabale[i] == _item_id) {
				break;
			} else {
				idx++;
			}
		}
		
		if (idx == 0) {
			m_get_check0.SetActive(true);
		} else if (idx == 1) {
			m_get_check1.SetActive(true);
		}
	}
	
	/// <summary>
	/// ゲージの画像幅を変化させる座標を取得する.
	/// </summary>
	/// <param name="_gp">現在の保有gp.</param>
	/// <param name="_frame">変化させる時間.</param>
	public void SetGpPoint(int _gp, float _frame = 0.3f)
	{
		// GP保持用.
		m_gp_now_n = _gp;
		
		// The target is clamped to the range 0 to m_gp_max; with a max of 100, an input of 120
		// becomes 100 and -5 becomes 0.
		if (m_gp_max <= m_gp_now_n) {
			m_gp_now_n = m_gp_max;
		} else if (m_gp_now_n <= 0) {
			m_gp_now_n = 0;
		}

		// The animation runs on the difference from the currently displayed value, so an unchanged
		// value starts nothing.
		if (m_gp_now_n != m_gp_now) {
			StartCoroutine(GPMeterAnime(m_gp_now_n - m_gp_now, _frame));
		}
	}
	
	/// <summary>
	/// ゲージを変化させるアニメーション処理.
	/// </summary>
	/// <param name="_gp_delta">変化するgp値.</param>
	/// <param name="_frame_limit">変化にかける時間.</param>
	/// <returns>コルーチン用.</returns>
	private IEnumerator GPMeterAnime(int _gp_delta, float _frame_limit = 0.3f)
	{
		// gpあたりのゲージの幅を取る.
		float width_par_gp = m_gp_meter_width / m_gp_max;
		
		// 変化ゲージ幅を取る.
		float width_delta = _gp_delta * width_par_gp;
		
		// 最終フレーム時間.
		float nCntFrame = 0f;
		
		// ゲージ座標を取る.
		int now = m_gp_now;
		// With a full width of 200 and a max of 100, each GP is worth 2 units, so a delta of 30
		// widens the meter by 60 over the run; the start scale and displayed GP are captured once,
		// and each frame interpolates from them.
		Vector3 scale = m_gp_meter.transform.localScale;
		
		// フレーム消化になり次第ループ終了.
		while (nCntFrame < _frame_limit) {
			// WIDTH_DELTA量だけゲージを増減させる.
			m_gp_meter.transform.localScale = scale + new Vector3(width_delta, 0f, 0f) * (nCntFrame / _frame_limit);
			// Time is advanced after the scale is set, so inside the loop the scale never reaches
			// the full delta; the final value is applied after the loop.
			nCntFrame += Time.deltaTime;
			// 表示座標量の更新
			m_gp_now = now + (int)(_gp_delta * (nCntFrame / _frame_limit));
			m_gp_now_label.text = m_gp_now.ToString();
			yield return null;
		}
		
		// 万が一ゲージが超えて表示してしまった時の対処.
		m_gp_meter.transform.localScale = scale + new Vector3(width_delta, 0f, 0f);
		// The final width is clamped to between 0.001 and the full width.
		if (m_gp_meter.transform.localScale.x >= m_gp_meter_width) {
			m_gp_meter.transform.localScale = new Vector3(m_gp_meter_width, scale.y, scale.z);
		} else if (m_gp_meter.transform.localScale.x <= 0f) {
			m_gp_meter.transform.localScale = new Vector3(0.001f, scale.y, scale.z); // 0にならないようにします.
		}
		// Ends on the clamped target held in m_gp_now_n, which may have changed while this ran.
		m_gp_now = m_gp_now_n;
		m_gp_now_label.text = m_gp_now.ToString();
	}
	
	/// <summary>
	/// 捜索ボタンを操作可能にするかどうか.
	/// </summary>
	/// <param name="_active">ボタンの操作可不可フラグ.</param>
	public void SetActiveSearchButton(bool _active)
	{
		UIWidget[] widgets = m_search_button.GetComponentsInChildren<UIWidget>();
		
		// Once the search limit is reached, the request is ignored and the button keeps the grey
		// tint PlaySelectSearch gave it.
		if (m_search_num >= ENABEL_SEARCH_NUM) {
			m_enable_search = false;
			return;
		}

		// OnButtonClickSearch reads this flag; a half-grey tint marks the disabled state and white
		// marks the enabled one.
		m_enable_search = _active;
		
		Color alpha = _active ? new Color(1f, 1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f, 1f);

		foreach (UIWidget w in widgets) {
			w.color = alpha;
		}
	}
	
	/// <summary>
	/// ジェムが最低限の量になった時のボタン押下後に実行される処理.
	/// </summary>
	public void OpenFinishBottomMenu()
	{
		// Closes the bottom menu, fades in the telop and shows the cover, then starts the
		// fairy-coin flow.
		if (m_menu_bottom != null) {
			CloseBottomMenu();
			
			m_telop.gameObject.SetActive(true);
			TweenAlphaChild tween_alpha = m_telop.GetComponent<TweenAlphaChild>();
			if (tween_alpha) {
				// Reset comes before Play so the telop fade starts from its beginning each time
				// this runs.
				tween_alpha.Reset();
				tween_alpha.Play(true);
			}
			m_cover.gameObject.SetActive(true);
			
			StartCoroutine(RunFairyCoinMenu());
		}
	}
	
	/// <summary>
	/// 妖精の手メニューを実行する.
	/// </summary>
	/// <returns>コルーチン.</returns>
	private IEnumerator RunFairyCoinMenu()
	{
		// The flag keeps IsEnablePicking false from the start of the 0.5 second delay until the
		// player answers the fairy menu.
		m_is_play_fairy_menu = true;
		yield return new WaitForSeconds(0.5f);
		
		MenuResourceManager.LoadResource(MENU_NAME_FAIRY_AID, 0);
		while (!MenuResourceManager.IsLoadedResource(MENU_NAME_FAIRY_AID)) {
			yield return null; // ロード完了まで待つ.
		}
		m_obj_fairy_aid = MenuResourceManager.CreateGameObject(MENU_NAME_FAIRY_AID);
		// The resource is released as soon as one instance exists.
		MenuResourceManager.RemoveResource(MENU_NAME_FAIRY_AID); // メニューが閉じる前に破棄.

		if (m_obj_fairy_aid) {
			// Parented to this menu with zero position and unit scale so it follows the menu's
			// layout.
			m_obj_fairy_aid.transform.parent = transform;
			m_obj_fairy_aid.transform.localPosition = Vector3.zero;
			m_obj_fairy_aid.transform.localScale = Vector3.one;
			
			MenuFairyAid aid = m_obj_fairy_aid.GetComponent<MenuFairyAid>();
			if (aid) {
				aid.Notice = GameDataManager.SystemText.SearchTextString("fairy_aid_notice_picking", 0);	// 表示メッセージ.
				aid.CoinNum = 1;												// 消費コイン.
				aid.OfsWindow = new Vector3(0f, 32f, 0f);						// 画面のオフセット.
				aid.OfsButton = new Vector3(0f, 16f, 0f);						// ボタンのオフセット.
				aid.IsCencelEnable = false;										// キャンセルの可不可.
				
				// 妖精の手を開く処理.
				aid.Play((x, y) => {
					// 妖精の手のプレハブを消す.
					Destroy(m_obj_fairy_aid);
					
					// 他のボタンを出す.
					m_telop.gameObject.SetActive(false);
					m_cover.gameObject.SetActive(false);
					
					// x is the player's answer: yes spends one fairy coin, disables further
					// fairy-coin use and sends OnButtonSelectCoin to the manager; no sends
					// OnButtonCancel to end normally.
					if (x) {
						// コインを消費して未完了にします.
						m_cancel_button.SetActive(true);
						GameManager.DecFairyCoin(1);
						m_enalbe_fairy_coin = false;
						m_picking_manager.SendMessage("OnButtonSelectCoin", SendMessageOptions.DontRequireReceiver);
					} else {
						// 自然に終了させる.
						m_picking_manager.SendMessage("OnButtonCancel", SendMessageOptions.DontRequireReceiver);
					}
					
					// This flag is cleared only here, inside the callback, so picking stays
					// blocked while the fairy menu is open.
					m_is_play_fairy_menu = false;
				}, false);
			}
		}
	}

	/// <summary>
	/// NGワードを押した時に実行される処理.
	/// </summary>
	/// <param name="go">押したボタンのプレイヤー(Unity側が規定してるため消すと実行されません).</param>
	private void OnButtonClickFinish(GameObject go)
	{
		// NG画像のタッチを拒否.
		m_telop.gameObject.SetActive(false);
		m_cover.gameObject.SetActive(false);
		
		// 制覇画面に戻った場合は、ジェムを使用するかどうか聞く.
		m_picking_manager.SendMessage("OnButtonFinish", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// 目盛りを1つ増やすボタンを押した場合に実行される処理.
	/// </summary>
	/// <param name="go">押したボタンのプレイヤー(Unity側が規定してるため消すと実行されません).</param>
	private void OnButtonClickSelect(GameObject go)
	{
		// 妖精の手は押せないように.
		if (PlayDataManager.PlayerData.FairyCoin <= 0) {
			// With no fairy coins left, the button does nothing.
			return;
		}
		
		// ウィンドウが出てない時はのみ.
		if (!m_is_play_add_remine) {
			// The flag check keeps a second confirmation window from opening while one is already
			// shown.
			StartCoroutine(PlayAddRemine());
		}
	}
	
	/// <summary>
	/// 目盛を増やせる時に実行されるウィンドウ表示と処理.
	/// </summary>
	/// <returns>コルーチン.</returns>
	private IEnumerator PlayAddRemine()
	{
		// Set first so IsEnablePicking reports busy for the whole life of the window.
		m_is_play_add_remine = true;
		MenuYesNoWindow window = Instantiate(m_yes_no_window) as MenuYesNoWindow;
		window.gameObject.SetActive(true);
		
		// 下メニューを閉じる.
		CloseBottomMenu();
		
		// サーチテキスト置き場.
		window.WinText.text = GameDataManager.SystemText.SearchTextString("picking_add_remine_window");
		
		// Waits until the player answers; the result is read before the window is destroyed.
		yield return StartCoroutine(window.ShowWindow());

		// 選択が決定したらウィンドウを破棄.
		bool nResult = window.Result;
		DestroyImmediate(window.gameObject);
		
		// On yes, the telop and cover are hidden and the manager receives OnButtonSelectCoin, with
		// no coin deducted here, unlike the fairy-aid path; on no, the finish telop and fairy menu
		// are shown again.
		if (nResult) {
			m_telop.gameObject.SetActive(false);
			m_cover.gameObject.SetActive(false);
			
			m_cancel_button.SetActive(true);
			m_picking_manager.SendMessage("OnButtonSelectCoin", SendMessageOptions.DontRequireReceiver);
		} else {
			OpenFinishBottomMenu();
		}
		
		
		m_is_play_add_remine = false;
	}
	
	/// <summary>
	/// Write-only; PlaySelectSearch never clears m_is_play_search, so this setter is the only place
	/// that can set it back to false.
	/// </summary>
	public bool IsPlaySearch
	{
		set{
			m_is_play_search = value;
		}
	}
	
	/// <summary>
	/// 捜索を行った場合の処理.
	/// </summary>
	/// <param name="go">押したボタンのプレイヤー(Unity側が規定してるため消すと実行されません).</param>
	private void OnButtonClickSearch(GameObject go)
	{
		// 捜索を連打を防ぐ必要がある.
		if (IsEnablePicking) {
			// ボタンの状態を見る.
			if (!m_enable_search) {
				return;
			}
			
			// 捜索をできない時は無効化.
			if (m_search_num >= ENABEL_SEARCH_NUM) {
				return;
			}
			
			// 捜索のコルーチンが終了するまで制覇画面の操作を拒否.
			m_is_play_search = true;
			StartCoroutine(PlaySelectSearch());
		}
	}
	
	/// <summary>
	/// 捜索ボタンを押した時のコルーチン.
	/// </summary>
	/// <returns>コルーチン.</returns>
	private IEnumerator PlaySelectSearch()
	{
		// 捜索結果を呼んでだす.
		bool result = Random.Range(0, 100) <= 30;
		
		// The result comes from Random.Range(0, 100) <= 30; over the integer range 0 to 99, that
		// succeeds for 31 of the 100 values.
		CloseBottomMenu();
		
		// エフェクト生成.
		string eff_name = result ? "eo040000" : "eo040010";
		// Waits until the effect matching the result is loaded; success and failure use different
		// effect names.
		while (!EffectManager.IsLoadedResource(eff_name)) {
			yield return null;
		}
		
		// Only successful searches count toward ENABEL_SEARCH_NUM; after the third success, the
		// button is greyed and disabled for the rest of this menu's life.
		if (result) {
			// 一定回数成功で捜索が使えなくなる.
			m_search_num++;
			
			if (m_search_num >= ENABEL_SEARCH_NUM) {
				// 該当のボタンを暗くする.
				UIWidget[] widgets = m_search_button.GetComponentsInChildren<UIWidget>();
				foreach (UIWidget w in widgets) {
					w.color = new Color(0.5f, 0.5f, 0.5f, 1f);
				}
				
				m_enable_search = false;
			}
		}
		
		// The result is passed as the message argument, and the search flag stays set after this.
		m_picking_manager.SendMessage("OnButtonSelectSearch", result, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// リターンボタンを押下した場合の処理.
	/// </summary>
	/// <param name="go">押したボタンのプレイヤー(Unity側が規定してるため消すと実行されません).</param>
	private void OnButtonClickReturn(GameObject go)
	{
		// Ignored while a return window is already running or while touch is disabled by
		// CloseBottomMenu.
		if (!m_is_play_return && !m_is_disable_touch_button) {
			StartCoroutine(PlayReturn());
		}
	}
	
	/// <summary>
	/// リターンボタンを押下した場合のコルーチン.
	/// </summary>
	/// <returns>コルーチン.</returns>
	private IEnumerator PlayReturn()
	{
		m_is_play_return = true;
		
		Debug.Log("this point in");

		MenuYesNoWindow window = Instantiate(m_yes_no_window) as MenuYesNoWindow;
		// Unlike the window in PlayAddRemine, this one is parented under the picking manager
		// object.
		window.gameObject.transform.parent = m_picking_manager.gameObject.transform;
		window.gameObject.SetActive(true);
		
		// 下メニューを閉じる.
		CloseBottomMenu();
		
		// サーチテキスト置き場.
		window.WinText.text = GameDataManager.SystemText.SearchTextString("picking_push_return_message");
		
		yield return StartCoroutine(window.ShowWindow());
		
		// 選択が決定したらウィンドウを破棄.
		bool nResult = window.Result;
		DestroyImmediate(window.gameObject);

		// On yes, the manager receives OnButtonClickReturn and the bottom menu stays closed; on
		// no, the bottom menu is reopened.
		if (nResult) {
			// 戻るボタンに伴う処理.
			m_picking_manager.SendMessage("OnButtonClickReturn", SendMessageOptions.DontRequireReceiver);
		} else {
			OpenBottomMenu();
		}
		
		m_is_play_return = false;
	}

	/// <summary>
	/// ジェム消費量が全回復時に実行される処理.
	/// </summary>
	/// <param name="_end_func">終了がNOのみ.</param>
	public void PlayGPLessEndMenu(System.Func<IEnumerator> _end_func)
	{
		// Builds one CoroutineTask from EndStart, chains onto it the enumerator returned by
		// _end_func, and runs it as a single coroutine; _end_func itself is called here, when the
		// chain is built.
		CoroutineTask task = new CoroutineTask(EndStart());
		task = task.ContinuousTask(_end_func());
		StartCoroutine(task);
	}
	
	/// <summary>
	/// MessageWindowを利用して終了メッセージを表示する.
	/// </summary>
	/// <returns>コルーチン.</returns>
	private IEnumerator EndStart()
	{
		// プレハブ化がせってい.
		MenuResourceManager.LoadResource("MessageWindow",
		0);
		
		// Waits one frame at a time for the MessageWindow prefab to finish loading.
		while (!MenuResourceManager.IsLoadedResource("MessageWindow")) {
			yield return null;
		}
		
		// プレハブを生成する.
		GameObject window = MenuResourceManager.CreateGameObject("MessageWindow");

		MenuMessageWindow mes_win = window.GetComponent<MenuMessageWindow>();

		// コルーチン関数なら自動でプレハブを削除してくれる.
		if (mes_win != null) {
			mes_win.IsAutoDelete = true;
			mes_win.WinText.text = GameDataManager.SystemText.SearchTextString("picking_less_gp_finish");
			// Waiting on ShowWindow keeps the chained end function from starting until that
			// coroutine finishes; if the component is missing, EndStart ends at once.
			yield return StartCoroutine(mes_win.ShowWindow(false));
		}
	}
	
	/// <summary>
	/// フェードかけてボタンを閉じる処理.
	/// </summary>
	/// <param name="_forward">trueは表示.</param>
	/// <returns>コルーチン.</returns>
	private IEnumerator ChangeAlphaBottom_Coroutine(bool _forward)
	{		
		// フェードの秒数を取得する.
		TweenAlphaChild child_alpha = m_menu_bottom.GetComponent<TweenAlphaChild>();
		// A zero-duration play plus Reset puts the tween at its start, then the real duration is
		// restored and played, so the fade restarts from its beginning even if an earlier fade was
		// midway; ChangeTop_Coroutine uses the same pattern.
		float nDurder = child_alpha.duration;
		
		// 変化は一瞬でするようにする.
		child_alpha.duration = 0f;
		child_alpha.Play(_forward);
		child_alpha.Reset();
		
		// 表示情報を戻して実行する.
		child_alpha.duration = nDurder;
		child_alpha.Play(_forward);
		
		// メニューを閉じる or 捜索ボタン判定に必要な時間を待機.
		yield return new WaitForSeconds(nDurder);
		
		// 変化後.
		if (_forward) {
			// After the fade-in, the search button tint is reapplied from m_enable_search; after
			// the fade-out, the bottom object is deactivated.
			SetActiveSearchButton(m_enable_search);
		} else {
			m_menu_bottom.SetActive(false);
		}
	}
	
	/// <summary>
	/// フェードかけてボタンを表示させる処理.
	/// </summary>
	/// <param name="_forward">trueは表示.</param>
	/// <returns>コルーチン.</returns>
	private IEnumerator ChangeTop_Coroutine(bool _forward)
	{
		
		// フェードの秒数を取得する.
		TweenPosition pos_info = m_pick_info_menu.GetComponent<TweenPosition>();
		// The saved duration is also how long the coroutine waits before toggling the top menu
		// object.
		float nDurder = pos_info.duration;
		
		// 変化は一瞬でするようにする.
		pos_info.duration = 0f;
		pos_info.Play(_forward);
		pos_info.Reset();
		
		// 表示情報を戻して実行する.
		pos_info.duration = nDurder;
		pos_info.Play(_forward);
		
		// メニューを閉じる or 捜索ボタン判定に必要な時間を待機.
		yield return new WaitForSeconds(nDurder);
		
		// The top menu is activated or deactivated only after the slide ends.
		m_menu_top.gameObject.SetActive(_forward);

		// Opening animates the GP gauge from the displayed value to the held target over 0.6
		// seconds; this is what fills the gauge from zero on the first open.
		if (_forward) {
			// ゲージコルーチン.
			StartCoroutine(GPMeterAnime(m_gp_now_n - m_gp_now, 0.6f));
		}
	}
}
