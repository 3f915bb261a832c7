/*
 * Runs the gathering mini-game scene. Start reads the encounter data that one of the static dice
 * requests stored. It sets up the map, camera, item icons, effects and the optional obtain-item
 * list, then arms DragChoice as the touch handler. A round runs DragChoice (pick an untouched
 * spot), then SetupTimingGuage, then OnButtonPressPicking and PlayPickAction, then
 * ToolAnimationEffect, which sends the action log to the server once the spot's HP reaches zero or
 * it breaks; SetResult and SetupResultMenu follow. The result callback then calls either
 * ResetPicking for another round or EndScene. GP, the per-spot result array, the two reserved item
 * IDs and the user action log are shared state that each step reads and rewrites in this order.
 * The static methods wrap the network calls made before and after the scene.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Net;
using Crypt;

/// <summary>
/// 採集管理
/// </summary>
public class PickingManager : MonoBehaviour {

	//-------------------------------------------------
	// Defind
	//-------------------------------------------------

	const int MINE_COUNT_LIMIT = 2;		//掘れる回数
	const uint DRAG_NUM = 3;			//エフェクトの種類
	/// <summary>
	/// Used as a modulus on the per-spot touch count in ToolAnimationEffect; at 1 every non-final
	/// hit plays the hit effect, and a value of 0 would divide by zero there.
	/// </summary>
	const uint DRAG_EFFECT_TIMING = 1;	//エフェクト再生を行うタイミング
	/// <summary>
	/// Size of both reserved-item arrays; REMINE_ITEM_MAX - m_remine_item_num gives the index of
	/// the next reserved item, e.g. 2 - 2 = 0 at the start and 2 - 1 = 1 after one item is taken.
	/// </summary>
	const int REMINE_ITEM_MAX = 2;		//拾えるアイテムの最大数
	const int OPEN_POINT_MAX = 3;		//調査リングの最大数
	/// <summary>
	/// Also the range of the break roll in PlayPickAction, where Random.Range(0, 100) is compared
	/// with m_failed_percent.
	/// </summary>
	const int PICK_POINT_HP = 100;		//掘るポイントのHP
	/// <summary>
	/// Spot slots are indexed 0..5 from the picking object's children named t_01 to t_06 (the
	/// name's digit minus one).
	/// </summary>
	const int TOUCH_PLACE_NUM = 6;		//置ける箇所

	//-------------------------------------------------
	// Inspector
	//-------------------------------------------------

	GameObject m_objMap = null;					//マップ
	/// <summary>
	/// Parent for the instantiated picking object and for the mining tool.
	/// </summary>
	[SerializeField] GameObject m_objRoot;		//採掘ルート
	[SerializeField] Camera m_camera;			//カメラ
	[SerializeField] Transform[] m_cameraStartTransforms; //カメラ移動のスタート位置
	[SerializeField] Transform[] m_cameraTransforms;	//カメラ移動の終了位置
	/// <summary>
	/// Used as the depth-of-field focal transform only when the type is Cut.
	/// </summary>
	[SerializeField] GameObject m_camera_fell_ref;	//伐採スチル用のカメラ参照先

	//UI
	[SerializeField] GameObject m_objPickCircle;	//調査リング
	/// <summary>
	/// Rings are created under this panel; its alpha is driven by CircleAlphaFade and by the reveal
	/// in ShowRemineItem.
	/// </summary>
	[SerializeField] UIPanel m_panelPickMenuRoot;	//採集メニューの親パネル
	[SerializeField] PickingResultManager m_ResultMenu;	//調査結果メニュー
	[SerializeField] GameObject m_pick_menu_root = null;//メニュー
	[SerializeField] PickingTimingGuage m_timing_guage = null;//採掘ボタンの位置を合わせるのに使う参照
	[SerializeField] PickTimingButton m_timing_button=null ;//採掘ボタン

	[SerializeField] PickNiceEffect m_nice_effect = null;	//ジャストエフェクト

	/// <summary>
	/// Indexed by spot number 0..5 in PlayRemineEffect and PlaySearchAction, and each entry's
	/// parent is used as the parent of smoke and search effects.
	/// </summary>
	[SerializeField] PickItem[] m_pick_remine_item;		//ポイント獲得したアイテム
	[SerializeField] PickingPerfectTelop m_perfect_telop= null;	//完全回収テロップ
	[SerializeField] PickingPerfectTelop m_search_telop= null;	//調査成功テロップ

	/// <summary>
	/// Shown when the break roll hits in PlayPickAction, and hidden again at Start and in the
	/// result-menu callback.
	/// </summary>
	[SerializeField] UISprite m_point_break_telop = null;			//ポイント枯渇テロップ

	//-------------------------------------------------
	// Enum
	//-------------------------------------------------

	/// <summary>
	/// 緑ポイントで抽選するアイテム
	/// </summary>
	[System.Serializable]
	public class PikingItemResult
	{
		/// <summary>
		/// 調査結果表
		/// </summary>
		public RESULT result;	
		/// <summary>
		/// Per-spot states: NO_PICK means untouched, SUCCESS means an item was taken, FAILD means
		/// the spot finished without an item, POINT_BREAK_FAILD means the break roll hit, and
		/// OPEN_FAILD marks a spot opened by a successful search. SUCCESS is the zero value, so an
		/// unset slot reads as SUCCESS.
		/// </summary>
		public enum RESULT
		{
			SUCCESS = 0,
			FAILD,
			POINT_BREAK_FAILD,
			OPEN_FAILD,
			NO_PICK,
		}
		
		/// <summary>
		/// アイテムの名前
		/// </summary>
		public string name;	
		
		/// <summary>
		/// アイテムのプロパティ
		/// </summary>
		cint m_item_id = new cint(0);
		public int item_id	{
			get{ return m_item_id.Value; }
			set{ m_item_id.Value = value; }
		}

		cint m_item_num = new cint(0);
		public int num {
			get { return m_item_num.Value; }
			set { m_item_num.Value = value; }
		}
	}

	/// <summary>
	/// 採集の種類
	/// </summary>
	public enum PickingType {
		/// <summary>
		/// The four concrete values, 0 to 3, index every per-type table in this class: SE and
		/// effect tables, tool paths, control messages, object name prefixes and tool item IDs.
		/// None and MAX_NUM must not reach those lookups.
		/// </summary>
		None = -1,
		Cut,			//樵
		Mine,			//採掘
		Dig,			//発掘
		MagicShine,		//魔法光掘り
		MAX_NUM,
	}

	/// <summary>
	/// 採集の種類
	/// </summary>
	[SerializeField] PickingType m_pickingType = PickingType.Mine;
	
	//-------------------------------------------------
	// Module
	//-------------------------------------------------

	private delegate void DRAG_FUNC(Vector2 _pos,Vector2 _delta);

	//-------------------------------------------------
	// Private
	//-------------------------------------------------

	DRAG_FUNC		m_drag_func;		//指ドラッグ関数
	/// <summary>
	/// Built by SetResult when a spot finishes and read by SetupResultMenu. ResetPicking ticks the
	/// item in the menu on SUCCESS and then clears it to null.
	/// </summary>
	PikingItemResult m_ResultParam;		//アイテム
	/// <summary>
	/// Finished spots. It is incremented in the result-menu callback, and the session ends once it
	/// reaches MINE_COUNT_LIMIT. LotFaildPoint also subtracts it from the slot count.
	/// </summary>
	int m_nCntMinePoint;				//ポイント掘り回数

	GameObject	m_now_res_pick_obj;
	GameObject	m_now_res_pick_tool_obj;

	/// <summary>
	/// Loaded only for Cut; CreatePickingObject uses it to replace each static tree child.
	/// </summary>
	GameObject m_tree_animation;		//きの枝リングアニメーション
	GameObject m_objPicking;			//調査対象
	/// <summary>
	/// Created on the first SetupTimingGuage call and reused afterwards, shown or hidden per spot.
	/// </summary>
	GameObject m_pick_tool;				//採集アイテム
	GameObject m_pick_tool_sub;			//採集アイテム（サブ）

	int		m_pick_se_id;				//採集SE

	//Object
	GameObject m_ui_root;				//反映させるUIルート
	/// <summary>
	/// Created by CreateTargetCircle with six slots; slots whose t_0 child is missing stay null.
	/// </summary>
	PickingCircle[] m_pick_circle;	//調査対象のリングUI
	PikingItemResult.RESULT[] m_is_picked_circle;	//調査対象0:ポイント獲得,1:ポイント獲得失敗,2:枯渇,3:調査失敗
	PickingMenu m_picking_menu;			//調査メニュー
	//獲得アイテム一覧メニュー
	ObtainItemList m_menu_obtain_item_list;
	
	//所持アイテム
	string m_pick_eff_name = string.Empty;						//エフェクトの名前
	const string MENU_OBTAIN_LIST_NAME = "ObtainItemList";		//獲得アイテム一覧メニューのリソース名
	/// <summary>
	/// Set through SetObtainTargetArray before Start runs; if it is null, Start skips building the
	/// obtain-item list.
	/// </summary>
	uint[] m_obtain_target_array = null;						//獲得対象のアイテムID

	
	/// <summary>
	/// Set while ToolAnimationEffect runs; OnTouch and OnButtonPressPicking ignore input until it
	/// is cleared.
	/// </summary>
	bool m_is_tool_anime;				//ツールアニメーション中
	/// <summary>
	/// Set by the return and finish buttons or by the result-menu callback; it blocks further input
	/// and a second EndScene.
	/// </summary>
	bool m_is_finidhed;					//終了
	/// <summary>
	/// OnTouch ignores touches while this is set; the coin and cancel handlers clear it.
	/// </summary>
	bool m_is_less_gp;					//GP不足中
	bool m_is_use_fairy_coin;			//妖精コイン使用

	/// <summary>
	/// Count of successful searches; LotFaildPoint subtracts it from the number of remaining slots.
	/// </summary>
	int m_open_point_num;				//調査回数

	/// <summary>
	/// NICE hits on the current spot. On a break it is forced to m_max_failed_pick_num, and
	/// ResetPicking sets it back to 0.
	/// </summary>
	int m_nice_cnt;
	/// <summary>
	/// m_max_pick_num, m_failed_percent and m_max_failed_pick_num are all written by
	/// CalcParamDelta.
	/// </summary>
	int m_max_pick_num;
	int m_failed_percent;
	int m_max_failed_pick_num;

	//DB
	culong m_item_table_id = new culong(0);
	ulong ItemTableID
	{
		get { return m_item_table_id.Value; }
		set { m_item_table_id.Value = value; }
	}
	
	//採掘ポイントLv
	cint m_picking_point_lv = new cint(10);
	
	public int PickPointLv {
		get { return m_picking_point_lv.Value; }
		set { m_picking_point_lv.Value = value; }
	}
	
	//static
	static PickingType s_pickingType = PickingType.None;	//貯めておくタイプ
	/// <summary>
	/// The static s_ fields hand values from the calling scene to this instance before Start runs.
	/// </summary>
	static culong s_item_table_id = new culong(0);			//貯めておくテーブルID
	static cint s_pick_point_lv = new cint(0);				//貯めておく調査ポイントLv
	static int PICKING_SUCCESS_PROBABILITY = 50;			//調査は成功するか
	/// <summary>
	/// Written by the dice requests after their callbacks have run. Start reads the picking type
	/// and the first two item-list entries from it, so one of these requests must finish before the
	/// scene starts.
	/// </summary>
	static ApiCommonData.GatherEncountInfo s_encountInfo;	//採集イベント情報
	static string s_map_name = string.Empty;
	static readonly int SE_APPEAR_REMINE_ITEM	= 20220;

	const int SE_FALL_TREE = 35045;
	/// <summary>
	/// Both SE tables are indexed by the PickingType value, in the order Cut, Mine, Dig,
	/// MagicShine.
	/// </summary>
	readonly int[]	SE_PICKING_ID				= { 35030, 35010, 35070, 35090 };
	readonly int[]	SE_PICKING_NICE_ID			= { 35040, 35020, 35080, 35100 };
	readonly int SE_PICKING_RESULT = 35000;
	static readonly float[] DELTA_GP_RATE = { 1.0f, 1.5f, 3.0f, 4.0f, 5.0f };

	const string EFF_PICK_RESULT = "eo001500";
	const string EFF_PICK_NICE = "eo001400";
	const string EFF_PICK_SMOKE = "eo000200";
	
	const string EFF_SEARCH_SUCCESS = "eo040000";
	const string EFF_SEARCH_FAILED = "eo040010";

	//エフェクトリソース名
	readonly string[]	EFFECT_NAME					= { "eo001100", "eo001000", "eo001200", "eo001300" };

	int m_picking_remain_max = 2;					//採掘アイテム最大回数
	/// <summary>
	/// Reset to 100 at Start and in ResetPicking. Each hit lowers it by m_point_hp_delta, or by
	/// twice that on a NICE hit, and it is floored at 0.
	/// </summary>
	int m_picking_hp = PICK_POINT_HP;					//採掘ポイントのHP

	/// <summary>
	/// Current GP, capped at m_gp_max whenever it is healed.
	/// </summary>
	cint m_gp = new cint(0);									//GP
	cint m_gp_max = new cint(0);								//小数点付きなのでInt
	/// <summary>
	/// Reserved items not yet handed out. SetResult lowers it on a success and PlayRemineEffect
	/// lowers it for each item it reveals; at 0 the session ends after the current result.
	/// </summary>
	int m_remine_item_num = REMINE_ITEM_MAX;			//アイテムのリポップ数

	cint choice_gp_delta_c = new cint(100);
	cint search_gp_delta_c = new cint(100);
	cint nice_heal_point_c = new cint(10);
	cint point_hp_delta_c = new cint(10);
	/// <summary>
	/// These four values are derived by CalcParamDelta from the point level, gather level and GP
	/// maximum.
	/// </summary>
	int m_choice_gp_delta { get { return choice_gp_delta_c.Value; } set { choice_gp_delta_c.Value = value; } }	//調査時に減るGP
	int m_search_gp_delta { get { return search_gp_delta_c.Value; } set { search_gp_delta_c.Value = value; } }	//調査時に減るGP
	int m_nice_heal_point { get { return nice_heal_point_c.Value; } set { nice_heal_point_c.Value = value; } }	//ジャスト時の回復量
	int m_point_hp_delta { get { return point_hp_delta_c.Value; } set { point_hp_delta_c.Value = value; } }		//ツルハシで削れるポイントの削れ量

	/// <summary>
	/// Filled in Start in a random order. SetResult may copy slot 0 into slot 1 so that the
	/// remaining slot holds the item not yet obtained.
	/// </summary>
	cArray<cuint, uint> m_reserve_item_array = new cArray<cuint, uint>(REMINE_ITEM_MAX);			//確保したアイテムのID
	cArray<cuint, uint> m_reserve_item_num_array = new cArray<cuint, uint>(REMINE_ITEM_MAX);		//獲得予定アイテムの数

	/// <summary>
	/// True while the player is choosing a spot. OnButtonSelectCoin uses it to decide between
	/// resuming the gauge and calling ResetPicking.
	/// </summary>
	bool m_is_choice_turn = true;		//選択ターンに切り替え
	/// <summary>
	/// Set to true each time a spot is chosen and cleared by any non-NICE hit. Its value is sent as
	/// the perfect flag and also grants the bonus GP.
	/// </summary>
	bool m_is_perfect = true;			//ジャストFLG
	/// <summary>
	/// Phase durations for the reveal; EndScene's skip callback shortens them.
	/// </summary>
	PickItem.ReminAnimationTime m_remine_time = new PickItem.ReminAnimationTime();
	
	/// <summary>
	/// Spot chosen in DragChoice; -1 when the last touch hit nothing.
	/// </summary>
	int m_choice_index = -1;			//押された箇所
	/// <summary>
	/// Hit count for each spot, used with DRAG_EFFECT_TIMING.
	/// </summary>
	uint[] m_touch_num_array = new uint[TOUCH_PLACE_NUM];				//置く回数

	/// <summary>
	/// Actions for the current spot, sent with the result request; cleared at Start and in
	/// ResetPicking.
	/// </summary>
	List<Net.GatherStoredAction.UserAction> m_user_action_array = new List<Net.GatherStoredAction.UserAction>();	//GatherStoredAction

	//-------------------------------------------------
	//スタートメソッド
	//-------------------------------------------------
	IEnumerator Start()
	{
		//ウィンドウ作成
		MenuLayerManager.PushScene(MenuLayerManager.SceneType.Picking);
		//シーン移動中のフェードを終了させる
		MenuFade.PlayFadeOut(false, 0.0f, MenuFade.FadeDepth.Bottom, true);
		TrialReset.FadeIn(0.5f);
		TrialReset.SpritePos = new Vector3(548.0f , -110.0f , 0.0f);

		//マップ参照
		m_objMap = MapManager.GetMainMap();

		// If no main map exists, a default map is created so the lookups that follow on m_objMap
		// have an object to work with.
		if(m_objMap == null){
			//エラーの場合デフォルトのマップを生成
			string map_name = "mf00010";

			//デフォルトのマップを作成（死なない保険
			m_objMap = MapManager.CreateMainMap(map_name ,true , null);

		}else{

			//非表示化してたら戻す
			if(m_objMap.activeSelf == false){
				m_objMap.SetActive(true);
			}
			
			//DOF OFF
			LightData[] light_datas = m_objMap.GetComponentsInChildren<LightData>();
			if (light_datas != null && light_datas.Length > 0) {
				foreach (LightData ld in light_datas) {
					ld.EnabledDOF = false;
				}
			}
		}

		// Local arrays; the ID array is also passed to the menu inside fade_out.
		uint[] item_id_array = new uint[REMINE_ITEM_MAX];
		uint[] item_num_array = new uint[REMINE_ITEM_MAX];

		//調査タイプ
		m_pickingType = (PickingType)s_encountInfo.picking_type;

		//	中身をセット
		item_id_array[0] = (uint)s_encountInfo.item_list.list[0].item_cd;
		// The first two entries of the encounter item list are read, so the stored encounter must
		// hold at least two.
		item_id_array[1] = (uint)s_encountInfo.item_list.list[1].item_cd;
		PickPointLv = s_pick_point_lv.Value;
		Debug.Log(s_encountInfo.item_list.list[0].item_cd + ":" + s_encountInfo.item_list.list[1].item_cd + ":" + this.PickPointLv);
		// A stored level of 0, for example from GetPickPointLv finding no table, is raised to 1
		// before CalcParamDelta uses it.
		if (PickPointLv == 0)
		{
			PickPointLv = 1;
		}


		//2種類からランダムに一つのアイテムをとる
		int nRand = Random.Range(0, 2);
		// The int overload of Random.Range excludes its upper bound, so nRand is 0 or 1. With 1
		// the reserved order becomes [second, first], and reserved slot 0 is the item matched or
		// revealed first.
		m_reserve_item_array[0] = item_id_array[nRand];
		m_reserve_item_array[1] = item_id_array[1 - nRand];
		m_reserve_item_num_array[0] = item_num_array[nRand];
		m_reserve_item_num_array[1] = item_num_array[1 - nRand];

		//各パラメータ初期化
		GDDCharaStatus chara_status = PlayDataManager.PlayerData.PlayerStatus;
		// The GP maximum must be set before CalcParamDelta, because that method reads m_gp_max.
		m_gp.Value = (int)chara_status.MaxGp;
		m_gp_max.Value = (int)chara_status.MaxGp;
		CalcParamDelta(this.PickPointLv, chara_status.GetGatherLv(m_pickingType), chara_status.GetGat());

		m_is_finidhed = false;
		m_is_less_gp = false;

		m_nCntMinePoint = 0;
		m_picking_hp = PICK_POINT_HP;
		m_user_action_array.Clear();

		m_point_break_telop.gameObject.SetActive(false);
		
		//獲得先が存在するかを確認する
		System.Collections.Generic.List<uint> item_ids_list = new List<uint>();
		// Builds the obtain-list IDs from the encounter table's drop lists.
		if (m_obtain_target_array != null) {
			GDSEncountConfig.EncountTable enc_config = GameDataManager.EncountConfig.SearchEncountTable(
					s_item_table_id.Value);
			if(enc_config != null){
				GDSEncountConfig.EncountData[] enc_datas = enc_config.data_list;
				for (int d = 0; d < enc_datas.Length; d++) {
					GDSEncountConfig.EncountData data = enc_datas[d];
					if (data == null || data.drop_item_list == null) {
						continue;
					}
					GDSEncountConfig.ItemData[] item_data_array = data.drop_item_list;
					for (int item = 0; item < item_data_array.Length; item++) {
						GDSEncountConfig.ItemData item_data = item_data_array[item];
						uint item_id = item_data.item_id;
						// Keeps only drop IDs that are also obtain targets, with no duplicates;
						// drops {5, 7, 5} with targets {5} give [5].
						if (System.Array.Exists(m_obtain_target_array, x => x == item_id) && !item_ids_list.Contains(item_id)) {
							item_ids_list.Add(item_id);
						}
					}
				}
			}
		}
		//獲得対象が存在する
		bool enable_item_comp = item_ids_list.Count > 0;
		// The obtain-item list resource is loaded and polled once per frame before it is
		// instantiated and parented under this object.
		if (enable_item_comp) {
			//獲得できるアイテムIDが存在するのでアイテム獲得一覧をロード
			MenuResourceManager.LoadResource(MENU_OBTAIN_LIST_NAME);
			while (!MenuResourceManager.IsLoadedResource(MENU_OBTAIN_LIST_NAME)) {
				yield return null;
			}
			
			//ロード終了
			m_menu_obtain_item_list = MenuResourceManager.CreateGameObject<ObtainItemList>(MENU_OBTAIN_LIST_NAME);
			if (m_menu_obtain_item_list != null) {
				Common.Utility.ResetTransform(m_menu_obtain_item_list.transform, transform);
				m_menu_obtain_item_list.SetupItemID(item_ids_list.ToArray());
				m_menu_obtain_item_list.BuildTargetItem();
			}
		}
		
		//ターゲットオブジェクトロード
		int pick_type = (int)m_pickingType;
		// Icon and effect load requests are issued before the loading-screen wait, so they can
		// progress during it.
		LoadResource(pick_type);

		SceneLauncher launcher = 
			FindObjectOfType(typeof(SceneLauncher)) as SceneLauncher;
		
		//First Load時以外はローディング画面中にロード状況とオブジェクトを作る
		if (launcher != null) {
			while (launcher.IsLoaded == false) {
				yield return null;
			}
		}
		
		//採集オブジェクト生成
		if (m_pickingType != PickingType.None && (int)PickingType.MAX_NUM > pick_type) {
			// CreatePickingObject fills m_objPicking, which the rings, hit tests and animations
			// all depend on.
			yield return StartCoroutine(CreatePickingObject(m_pickingType));
		}
		
		//UI Setup
		m_picking_menu = m_pick_menu_root.GetComponent<PickingMenu>();
		m_ui_root = NGUIUtilPos.GetUIRootGameObject(m_panelPickMenuRoot.gameObject);
		
		// Invoked from the camera's OnComplete when no obtain list is set up, and otherwise after
		// that list stops showing. It creates the rings, fills the menu, and finally arms
		// DragChoice.
		System.Action fade_out = delegate() {
			//ブーストメニューにプリセットを設定
			MenuBoost.PushPreset(MenuBoost.Preset.Picking);
			
			//ロード終了タイミングでオブジェクト側に反映する
			CreateTargetCircle("t_0");
			GDDCharaStatus status = PlayDataManager.PlayerData.PlayerStatus;
			
			m_picking_menu.gameObject.SetActive(true);
			// The remaining-attempts value is MINE_COUNT_LIMIT minus the finished spots, e.g. 2 -
			// 0 = 2 on entry.
			m_picking_menu.SetMenuStartParam(m_pickingType, m_gp.Value, m_gp_max.Value
			                                 , MINE_COUNT_LIMIT - m_nCntMinePoint
			                                 , m_choice_gp_delta, m_search_gp_delta
			                                 , (int)status.GetGatherNowExp(m_pickingType)
			                                 , (int)status.GetGatherNextExp(m_pickingType)
			                                 , status.GetGatherLv(m_pickingType)
			                                 , item_id_array
			                                 , m_failed_percent);
			// The search button is enabled only when GP covers the search cost; ResetPicking and
			// PlaySearchAction apply the same test.
			if (m_gp.Value < m_search_gp_delta)
			{
				m_picking_menu.SetActiveSearchButton(false);
			}else{
				m_picking_menu.SetActiveSearchButton(true);
			}

			// Indexed by pick_type in enum order: Cut, Mine, Dig, MagicShine.
			string[] type_str_list = { "control_message_picking_fell"
									 , "control_message_picking_mine"
				                                 , "control_message_picking_dig"
				                                 , "control_message_picking_mag_shine" };
			ControlMessage.Setup(type_str_list[pick_type], ControlMessage.DepthLevel.System, ControlMessage.ApperPos.Top, ControlMessage.ColorPresetType.Default);
			ControlMessage.SetSmallSizeFont();
			ControlMessage.Open();

			m_drag_func = DragChoice;
		};
		
		//CAMERAの起点を設定
		if (m_camera && m_cameraTransforms.Length > pick_type) {
			PickingCamera pickCamera = m_camera.GetComponent<PickingCamera>();
			pickCamera.CameraStartTrans = m_cameraStartTransforms[pick_type];
			pickCamera.CameraTargetTrans = m_cameraTransforms[pick_type];
			pickCamera.StartFlg = true;
			
			//遷移時のモーションが終了してからドラッグを有効にするか
			if (m_menu_obtain_item_list == null || m_menu_obtain_item_list.IsSetupped == false) {
				pickCamera.OnComplete = delegate() {
					//モーション終了で入力を有効にする
					fade_out.Invoke();
				};
			}
		}
		
		//ライト点灯
		MapManager.EnableLightAll();
		
		//BGM再生
		int sid = GameDataManager.SoundData.SearchBGMID("bgm_picking");
		SoundManager.Play(SND_TYP.BGM, sid);
		
		//入力関数
		m_drag_func = (x, y) => {};

		//フェードイン開始
		MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
		
		//フェードイン終了待ち
		while (MenuFade.IsPlaying()) {
			yield return null;
		}

		//獲得アイテムを表示する
		ShowObtainItemList(1.5f);
		
		//獲得アイテムが存在する場合
		if (IsShowingObtainItem()) {
			//獲得アイテム一覧が終了するまで待機
			while (IsShowingObtainItem()) {
				yield return null;
			}
			
			//カメラ入力が有効でないのでここで表示
			fade_out.Invoke();
		}
		
		// チュートリアル開始
		yield return StartCoroutine(MenuTutorial.ShowTutorialText_Coroutine(
			MenuTutorial.MESSAGE_TYPE.PICKING
			, 0.3f
		));
	}
	
	/// <summary>
	/// ResourceLoad
	/// </summary>
	void LoadResource(int _picking_idx)
	{
		//アイコンリソースを読み込む
		foreach (uint item_id in m_reserve_item_array) {
			//アイコンリソースを読み込む
			IconManager.LoadRequestTextureFromItem(item_id);
		}

		// Start passes the int value of m_pickingType, so _picking_idx must be 0 to 3.
		m_pick_se_id = SE_PICKING_ID[_picking_idx];		
		m_pick_eff_name = EFFECT_NAME[_picking_idx];
		// All effects go into the EVENT_EFF group, which EndScene frees in one call with
		// RemoveResourceGroup.
		EffectManager.LoadResourceRequest(m_pick_eff_name, EffectManager.GROUP_ID.EVENT_EFF);
		EffectManager.LoadResourceRequest(EFF_PICK_RESULT, EffectManager.GROUP_ID.EVENT_EFF);
		EffectManager.LoadResourceRequest(EFF_PICK_NICE, EffectManager.GROUP_ID.EVENT_EFF);
		EffectManager.LoadResourceRequest(EFF_PICK_SMOKE, EffectManager.GROUP_ID.EVENT_EFF);
	
		//必要そうなの見繕って追加
		EffectManager.LoadResourceRequest("eo002400", EffectManager.GROUP_ID.EVENT_EFF);
		EffectManager.LoadResourceRequest(EFF_SEARCH_SUCCESS, EffectManager.GROUP_ID.EVENT_EFF);
		EffectManager.LoadResourceRequest(EFF_SEARCH_FAILED, EffectManager.GROUP_ID.EVENT_EFF);
	}
	
	/// <summary>
	/// 終了処理
	/// </summary>
	/// <returns></returns>
	IEnumerator EndScene()
	{
		// The flag is set on both the success and the failure path, so the scene always leaves
		// once the exit response arrives.
		bool is_responce_end = false;
		
		//体力が0の状態で速攻で終了ボタンを押すと1秒かかるので早くする
		GameManager.StartSkipControl(0f, ()=>{
			//拾ったアイテム取るまでの時間が縮まる
			m_remine_time.appear_time	*= 0.3f;
			m_remine_time.display_time	*= 0.3f;
			m_remine_time.disappear_time	*= 0.3f;
			
		});
		
		// The exit request runs in parallel with the reveal, and its result is only awaited just
		// before the scene ends.
		StartCoroutine(RequestPickingExitOnNetwork(res => {
			if (res.is_ok) {
				is_responce_end = true;
			} else {
				//シーン移動
				NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
				is_responce_end = true;
			}
		}));
		
		//拾ったアイテムを表示する
		yield return StartCoroutine(ShowRemineItem());
		
		// The menu is hidden only after the leftover-item reveal has finished.
		m_pick_menu_root.SetActive(false);
		
		//スキップ制御終了
		GameManager.EndSkipControl();
		
		//アイテム獲得演出を表示させる
		ShowObtainItemResult(2.0f);
		
		//チケット表示待ち
		while (IsShowingObtainItem()) {
			yield return null;
		}
		
		//採掘場から出るまでの時間
		float end_wait_sec = 0.3f;
		
		//BGM停止
		SoundManager.StopBGM(1.5f);
		
		//フェード演出中に入力を受け付けないようにする
		GameManager.DisableUIControl();
		
		//テクスチャ読み込みの演出を待つ
		yield return new WaitForSeconds(end_wait_sec);
		
		//レスポンス待ち
		while( ! is_responce_end ){
			yield return null;
		}

		//シーンから抜け出す
		SceneManager.RequestEndScene(gameObject);

		
		// UI control is restored before resources are released and the scene is popped.
		GameManager.EnableUIControl();
		
		//リソース破棄
		foreach (uint item_id in m_reserve_item_array) {
			// Releases the icon textures that LoadResource requested for the two reserved items.
			IconManager.UnloadRequestTexture(item_id);
		}
		
		//エフェクトの削除
		EffectManager.RemoveResourceGroup(EffectManager.GROUP_ID.EVENT_EFF);
		
		//Unatlasのシェーダーに変更
		IconManager.SetUIAtlasShader("lv5Common/Texture Color Alpha For NGUI");
		
		//読み込んだテクスチャを破棄
		IconManager.UnloadRequestTextureAll();

		//ウィンドウ破棄
		MenuLayerManager.PopScene();
	}
	
	/// <summary>
	/// 再度調査するアイテムのポップアニメーション
	/// </summary>
	IEnumerator ShowRemineItem()
	{
		
		//排出アイテム数分loop
		if (m_pick_remine_item != null)
		{
			//排出アイテム数
			int remine_num = m_remine_item_num;
			// One context per reserved slot; the wait loop below reads slots 0 and 1.
			TexMergeCtx[] ctx = new TexMergeCtx[m_reserve_item_array.Length];

			// Loads icons for the unrevealed reserved slots only. With 2 left it loads indices 0
			// and 1; with 1 left it loads only index 1, so ctx[0] stays null.
			while (remine_num > 0)
			{
				//アイテムの位置
				int idx = REMINE_ITEM_MAX - remine_num;
				
				//Altasのシェーダーを変更
				IconManager.SetUIAtlasShader("lv5Common/Texture Color Alpha Kirakira For NGUI");
				
				//アイコン読み込み
				ctx[idx] = IconManager.LoadRequestTextureFromItem(m_reserve_item_array[idx]);
				
				remine_num--;
			}

			// Waits only on the contexts that were requested; a null slot counts as ready.
			while ( (ctx[0] != null && ctx[0].status != TextureMergeSystem.Status.Usable) ||
				(ctx[1] != null && ctx[1].status != TextureMergeSystem.Status.Usable) ){
				yield return null;
			}

			// Untouched rings are shown again before PlayRemineEffect assigns an item or an empty
			// result to each one.
			SetCircleActive();
			PlayRemineEffect(m_remine_time);
			
		}

		SoundManager.Play(SND_TYP.SE, SE_APPEAR_REMINE_ITEM);		//サウンド再生(景品が出る音)
		// The panel fades in over appear_time, holds for display_time, then fades out over
		// disappear_time.
		m_panelPickMenuRoot.alpha = 0;

		float time_cnt = 0;
		while (time_cnt < m_remine_time.appear_time)
		{
			time_cnt += Time.deltaTime;
			// Alpha is the elapsed fraction, e.g. 0.15 s into a 0.5 s appear gives 0.3.
			m_panelPickMenuRoot.alpha = time_cnt / m_remine_time.appear_time;

			yield return null;
		}
		m_panelPickMenuRoot.alpha = 1.0f;

		//長く表示する
		time_cnt = 0;
		while (time_cnt < m_remine_time.display_time)
		{
			time_cnt += Time.deltaTime;
			
			yield return null;
		}

		//消える途中は入力確立を落としてもいいか
		time_cnt = 0;
		while (time_cnt < m_remine_time.disappear_time)
		{
			time_cnt += Time.deltaTime;
			
			m_panelPickMenuRoot.alpha = 1.0f - (time_cnt / m_remine_time.disappear_time);
			yield return null;

		}

		m_panelPickMenuRoot.alpha = 0;

		//ピッキングリングを消す
		foreach (Transform trans in m_objPicking.transform)
		{
			string name = trans.name;
			if (name.Contains("t_0"))
			{
				// Ring index from the child name: "t_01" gives Substring(3) = "1", so index 0.
				int nIndex = int.Parse(name.Substring(3)) - 1;
				m_pick_circle[nIndex].SetDispFlg(false);
			}
		}

		// Each shown remine item is deactivated before the panel itself is turned off.
		foreach (PickItem remine in m_pick_remine_item){

			if (remine.gameObject.activeSelf){
				remine.gameObject.SetActive(false);
			}
		}
		
		m_panelPickMenuRoot.gameObject.SetActive(false);
	}

	//ポイント獲得とポイント獲得失敗抽選
	int[] LotFaildPoint(){

		//失敗カウント
		int failed_num = 0;
		// Counts spot states: FAILD and OPEN_FAILD count as failed, point_null_num counts SUCCESS
		// spots, and point_break_num counts breaks.
		int point_null_num =0;
		int point_break_num = 0;
		for(int idx = 0 ; idx < TOUCH_PLACE_NUM ; idx++){
			if(m_is_picked_circle[idx] == PikingItemResult.RESULT.FAILD || 
			   m_is_picked_circle[idx] == PikingItemResult.RESULT.OPEN_FAILD){
				failed_num++;
			}else if(m_is_picked_circle[idx] == PikingItemResult.RESULT.SUCCESS){
				point_null_num++;
			}else if(m_is_picked_circle[idx] == PikingItemResult.RESULT.POINT_BREAK_FAILD){
				point_break_num++;
			}
		}

		// Returns ordinal numbers counted over untouched spots; PlayRemineEffect reveals an empty
		// result at each listed ordinal. The list has 4 minus the failed count entries, e.g. one
		// FAILD spot gives 3 entries.
		int[] idx_list = new int[4 - failed_num];
		for(int loop = 0 ; loop < idx_list.Length ; loop++){

			// Slots still untouched: six minus finished spots minus opened spots.
			int rand_size = TOUCH_PLACE_NUM - (m_nCntMinePoint + m_open_point_num);
			// When the list fits, entries are 0, 1, 2 in order. Example: one FAILD spot, one
			// finished and none opened gives 3 entries against 6 - 1 = 5 slots, so [0, 1, 2].
			if(idx_list.Length <= rand_size){
				idx_list[loop] = loop;

				//確保している場外をランダムで正解か失敗にする
				if(point_break_num > 0 && point_null_num < 2 && Random.Range(0,2) == 1){
					idx_list[loop] = -1;
					point_null_num++;
				}

			}else{
				// Otherwise it draws random ordinals below rand_size and retries the same entry
				// (loop--) when the value is already in the list.
				int rand_idx = Random.Range(0,rand_size);
				bool is_check = true;
				foreach(int check in idx_list){
					if(check == rand_idx){
						is_check = false;
						break;
					}
				}

				if(is_check == false){
					loop--;
					continue;
				}

				idx_list[loop] = rand_idx;
			}
		}
		return idx_list;
	}

	//再度調査するアイテムのポップアニメーション
	void PlayRemineEffect(PickItem.ReminAnimationTime _time)
	{
		int num = 0;
		// num below counts the untouched spots in slot order and is compared against these
		// ordinals.
		int[] index_list = LotFaildPoint();

		for (int i = 0; i < TOUCH_PLACE_NUM; ++i){
			Transform objNull = FindPickObjNullTrans(i);

			Vector3 posV = CalcWindowPosPickPoint(objNull);
			Vector3 scale = new Vector3(100,100,1);
			// Untouched spot: it becomes empty if its ordinal is listed or if both reserved items
			// are already out; otherwise it reveals the next reserved item.
			if(m_is_picked_circle[i] == PikingItemResult.RESULT.NO_PICK){
				bool is_check = false;
				foreach(int index in index_list){
					if(num == index){
						is_check = true;
						break;
					}
				}
				int item_id = 0;
				int reserve_idx = REMINE_ITEM_MAX - m_remine_item_num;
				// Example: with [0, 1, 2] listed and 2 items left, untouched spots 0 to 2 are
				// empty, the fourth gets reserved[0] and the fifth gets reserved[1].
				if(is_check || reserve_idx >= REMINE_ITEM_MAX){
					if(m_pickingType != PickingType.Cut){

						// Empty spots play the object's ani_04 clip, except when the type is Cut.
						PlayPickObjAnime(3, i);
					}
					item_id = -1;
					// Empty spots use -1 as the item ID and a scale of 80 instead of 100.
					scale *= 0.8f;
				}else{
					item_id = (int)m_reserve_item_array[reserve_idx];
					m_remine_item_num--;
				}

				//煙エフェクト
				PlaySmokeEffect(m_pick_remine_item[i].transform.parent.gameObject, posV);

				StartCoroutine(m_pick_remine_item[i].PlayReminAnime(posV ,scale, item_id, _time));

				num++;
			}else if(m_is_picked_circle[i] != PikingItemResult.RESULT.OPEN_FAILD) {
				StartCoroutine(m_pick_remine_item[i].PlayResultTelop(posV ,_time,
				                              m_is_picked_circle[i] == PikingItemResult.RESULT.SUCCESS,
				                              m_is_picked_circle[i] == PikingItemResult.RESULT.POINT_BREAK_FAILD));
			}
		}
		
		
	}

	//指でドラッグされた時のイベント
	void OnTouch ( PickEventListener go )
	{
		// Touches are ignored while the scene is finishing, GP is short, the tool is animating, or
		// no handler is set.
		if ( m_pickingType == PickingType.None ){ return; }
		if ( m_is_finidhed ){ return; }	//終了しているとき受けつけない
		if ( m_is_less_gp ){ return; }
		if ( m_is_tool_anime ){ return; }
		// Vector3.zero converts to a zero Vector2 delta, which makes IsHitTarget use its
		// point-distance test.
		if (m_drag_func == null){ return; }

		//対象物をなぞったかどうか
		m_drag_func(go.LastTouchPos,Vector3.zero);

	}

	//指でなぞられた時のイベント
	void OnScratch ( PickEventListener go )
	{
	}

	//ボタンが押されたときのイベント
	void OnButtonPressPicking ( MenuCommonButton.PressInfo _info )
	{
		//調査終了
		if ( m_is_finidhed ){ return; }	//終了しているとき受けつけない
		// Acts on the press edge only, on the spot DragChoice last selected.
		if ( m_is_tool_anime ){ return; }
		if ( ! _info.m_is_pressed ){ return; }

		//対象物の情報を取得
		Transform		objNull = FindPickObjNullTrans(m_choice_index);
		
		//サウンド再生
		m_timing_button.PlayPushAnime();

		//ポインティングする
		PlayPickAction(objNull);
	}

	//終了ボタンが押された時
	void OnButtonClickReturn( )
	{

        // Prevents a second EndScene if return is pressed again.
        if (m_is_finidhed)
        {
			return;
		}
		
		//終了
		m_is_finidhed = true;
		
		//クローズメッセージ
		m_picking_menu.CloseTopMenu();
		
		//フェードアウト演出のあと
		StartCoroutine(EndScene());
	}
	
	//GPが足りない時妖精のコインの選択
	void OnButtonSelectCoin()
	{
		//コイン犠牲にしてGPアレーイ
		m_gp.Value = (int)PlayDataManager.PlayerData.PlayerStatus.MaxGp;
		
		//GP少な-いFALSE
		m_is_less_gp = false;
		
		//調査前だったらGP回復
		if (m_is_choice_turn != true)
		{
			//調査ボタン表示
			m_timing_button.ShowButton();

			// Mid-spot, the GP refill brings the gauge and button back so the same spot can be
			// continued.
			m_timing_guage.RetrySetup();
			m_picking_menu.SetGpPoint(m_gp.Value, 0.3f);

		}
		//調査前の選択画面だった時に呼ばれた場合は 各調査物のリングの点灯状態の初期化をする
		else
		{
			// During the choice turn, the refill restarts selection through ResetPicking.
			ResetPicking();
		}

		//妖精のコインを使用したGatherlActionList
		m_user_action_array.Add(Net.GatherStoredAction.UserAction.Coin);
		// The Coin entry is added after ResetPicking, whose Clear would otherwise remove it.
		m_is_use_fairy_coin = true;
	}
	
	//GPが足りない時キャンセルを選択
	void OnButtonCancel()
	{
		//GP少なFALSE
		m_is_less_gp = false;
		
		//初期化のために調査選択
		ResetPicking();
	}
	
	//GPがなくなった状態で終わるを選択した時
	void OnButtonFinish()
	{
		//終了フラグ
		if (m_is_finidhed)
		{
			return;
		}
		// Hides the tool, gauge and button; the GP-less end menu then runs EndScene as its
		// callback.
		m_is_finidhed = true;

		//いらないものを非表示へ
		if (m_pick_tool != null && m_pick_tool.activeSelf == true)
		{
			m_pick_tool.SetActive(false);
		}
		if (m_timing_button != null && m_timing_button.gameObject.activeSelf == true)
		{
			m_timing_guage.gameObject.SetActive(false);
			m_timing_button.gameObject.SetActive(false);
		}
		
		//GPゼロ状態での終了メニュー
		m_picking_menu.PlayGPLessEndMenu(EndScene);
	}
	
	//調査を実行するを選択した時
	void OnButtonSelectSearch(bool _result)
	{
		
		// The cost is deducted here; ResetPicking, Start and PlaySearchAction disable the search
		// button when GP is below it.
		m_gp.Value -= m_search_gp_delta;
		StartCoroutine(PlaySearchAction(_result));
	}

	//調査を実行する
	private IEnumerator PlaySearchAction(bool _result)
	{
		// Collects the indices of untouched spots and picks one at random; at least one untouched
		// spot is expected.
		int[] result_index = new int[m_is_picked_circle.Length];
		int num = 0;
		int idx = 0;
		foreach (PikingItemResult.RESULT res in m_is_picked_circle) {
			if (res == PikingItemResult.RESULT.NO_PICK) {
				result_index[num] = idx;
				num++;
			}
			idx++;
		}

		int choice_index = result_index[Random.Range(0, num)];
		PlaySearchEffect(_result, m_pick_remine_item[choice_index].transform.parent);

		// The state change waits 0.65 s after the search effect starts.
		yield return new WaitForSeconds(0.65f);
		if(_result){
			// A successful search marks the spot OPEN_FAILD, which removes it from selection and
			// from the reveal, and counts it in m_open_point_num.
			m_is_picked_circle[choice_index] = PikingItemResult.RESULT.OPEN_FAILD;

			m_open_point_num++;

			//ポイントの位置情報に成功or失敗を記録する	
			m_user_action_array.Add(Net.GatherStoredAction.UserAction.Open);
		}

		// The search button is disabled if the remaining GP no longer covers another search.
		if(m_gp.Value < m_search_gp_delta)
		{
			m_picking_menu.SetActiveSearchButton(false);
		}
		m_picking_menu.SetGpPoint(m_gp.Value, 0.3f);
		m_picking_menu.IsPlaySearch = false;
		m_picking_menu.OpenBottomMenu();
		yield return new WaitForSeconds(0.35f);

		//調査したアイテムのリングを消す
		if(_result){
			// The ring is removed 0.35 s later, with a smoke effect at the spot's window position.
			m_pick_circle[choice_index].SetDispFlg(false);

			Transform objNull = FindPickObjNullTrans(choice_index);
			Vector3 posV = CalcWindowPosPickPoint(objNull);

			//煙エフェクト
			PlaySmokeEffect(m_pick_remine_item[choice_index].transform.parent.gameObject, posV);
		}

	}

	private void DragChoice(Vector2 _pos,Vector2 _delta)
	{
		if( m_is_finidhed ){ return; }		//終了しているとき受けつけない
		// Selection is refused while the menu reports that picking is disabled.
		if (!m_picking_menu.IsEnablePicking) { return; } //ボタンを押した時のドラッグと同じだったら

		bool is_hit = false;
		foreach (Transform trans in m_objPicking.transform){
			string name = trans.name;
			if (name.Contains("t_0")){
				
				int index = int.Parse(name.Substring(3)) - 1;
				// Only untouched spots can be chosen; the first hit in child order wins.
				if(m_is_picked_circle[index] != PikingItemResult.RESULT.NO_PICK){
					continue;
				}
				
				if(IsHitTarget(_pos, _delta, trans.localPosition)){
					m_choice_index = index;
					is_hit = true;
					break;
				}
			}
		}
		
		// A miss resets the choice to -1 so that a stale index is not used.
		if(is_hit == false){
			m_choice_index = -1;
			return;
		}
		
		ControlMessage.Close();

		// All other rings are hidden and the gauge is set up after the chosen ring's scale
		// animation finishes.
		for (int loop = 0; loop < TOUCH_PLACE_NUM; loop++)
		{
			if (loop != m_choice_index)
			{
				m_pick_circle[loop].SetDispFlg(false);
			}
		}
		
		m_picking_menu.CloseBottomMenu();
		m_pick_circle[m_choice_index].PlaySelect();
		StartCoroutine(SetupTimingGuage(m_pick_circle[m_choice_index].ScaleAnimeDuration()));
		m_picking_menu.CloseTopItemTable();
		// Enters the mining turn, resets the perfect flag, logs Play, and switches dragging to a
		// no-op until ResetPicking.
		m_is_choice_turn = false;
		m_is_perfect = true;
		m_user_action_array.Add(Net.GatherStoredAction.UserAction.Play);

		//当たったとき抑制
		m_drag_func = (x,y) => {};

	}

	//調査を行う
	private void PlayPickAction ( Transform _null_trans ){

		// Relies on m_choice_index from DragChoice being a valid spot.
		int se_id = m_pick_se_id;
		string eff_name = m_pick_eff_name;
		string eff_name2 = null;

		//最大指置き回数
		m_touch_num_array[m_choice_index]++;

		// Break roll: Random.Range(0, 100) gives 0 to 99, so an m_failed_percent of 15 breaks on
		// 15 of 100 values, and 100 or more always breaks.
		bool bPointBreak = false;	//ポイントが枯渇したかどうか

		//数値より低いと出るようになっている
		if ((Random.Range(0, PICK_POINT_HP) < m_failed_percent || m_failed_percent >= PICK_POINT_HP))
		{
			bPointBreak = true;
			
			//枯渇テロップを出す
			m_point_break_telop.gameObject.SetActive(true);
			MenuShake shake = m_point_break_telop.GetComponent<MenuShake>();
			if (shake != null)
			{
				shake.PlayRandom(m_timing_guage.gameObject.transform.localPosition, false, 3.0f, 0.3f, 10.0f);
			}
			// This overwrites the Play action that DragChoice appended for this spot, so the
			// log keeps one entry per spot. The list must not be empty here.
			m_user_action_array[m_user_action_array.Count - 1] = Net.GatherStoredAction.UserAction.Failed;
			//SE変更
			se_id = 20220;
			// ToolAnimationEffect also sends m_max_failed_pick_num as the NICE count for a broken
			// spot.
			m_nice_cnt = m_max_failed_pick_num;
		}

		//ジャストをしたかどうかをチェック
		PickingTimingGuage.TimingValue timing_val = m_timing_guage.CheckHit();
		// A NICE hit counts only if the NICE effect template exists and the hit did not break.
		if (m_nice_effect && timing_val == PickingTimingGuage.TimingValue.NICE && !bPointBreak)
		{

			//ジャストをした位置にエフェクトを出現させる
			CreateNiceEffect(_null_trans);

			//HP回復
			m_gp.Value += m_nice_heal_point;
			// The heal is capped at the maximum, e.g. 195 + 10 with a maximum of 200 gives 200.
			if(m_gp.Value >= m_gp_max.Value){
				m_gp.Value = m_gp_max.Value;
			}
			m_picking_menu.SetGpPoint(m_gp.Value, 0.3f);

			se_id = SE_PICKING_NICE_ID[(int)m_pickingType];
			eff_name2 = EFF_PICK_RESULT;
			// A NICE hit removes twice the normal HP, e.g. 40 instead of 20, so the spot finishes
			// in fewer hits.
			m_picking_hp -= m_point_hp_delta * 2;

			m_nice_cnt++;
		}
		else{
			// Any other hit, a break included, clears the perfect flag.
			m_picking_hp -= m_point_hp_delta;
			m_is_perfect = false;
		}

		// HP is floored at 0 because ToolAnimationEffect maps 0 to the finishing animation.
		if(m_picking_hp <= 0){
			m_picking_hp = 0;
		}


		//ツルハシアニメーション
		//選択していたものを一度消す
		m_pick_circle[m_choice_index].PlayAttack();
		
		//ゲージを点滅させてドリルのアニメーションを見せる。
		m_timing_guage.PlayAttack();

		// The current perfect flag is passed by value, so later changes do not affect this
		// animation.
		StartCoroutine(ToolAnimationEffect(_null_trans, se_id, eff_name, eff_name2, m_is_perfect, bPointBreak));
	}
	
	/// <summary>
	/// 採集ツールのアニメーション
	/// </summary>
	private IEnumerator ToolAnimationEffect(	Transform objNull, 
												int _hit_se_id , 
							                    string _hit_eff_name , 
							                    string _hit_eff_name2 , 
							                    bool _perfect ,
						                        bool _failed)
	{
		//リクエスト終了用フラグ
		bool is_request_end = false;
		
		//採集結果格納用の変数
		int item_id = 0;
		int item_num = 0;
		// Base exp for the point level; it is reduced below on finish, then replaced by the
		// server's value on a successful response.
		int exp = (int)PlayDataManager.PlayerData.PlayerStatus.CalcGatherExp((byte)PickPointLv);
		int lv = PlayDataManager.PlayerData.PlayerStatus.GetGatherLv(m_pickingType);
		
		//採掘ポイントの残量 (0-1)
		float rate_pick_point_hp = (float)m_picking_hp / (float)PICK_POINT_HP;
		
		//1回叩いて削れる割合
		float one_pick_rate = 0.25f;
		
		//HPで何アニメーション目を選ぶか aniation -> [0, 1, 2] (sta_fin無し)
		uint anim_idx = (uint)((1.0f - rate_pick_point_hp) / one_pick_rate - 1.0f);
		
		//採掘終了
		bool is_finish = anim_idx >= 3 || _failed;
		
		//ツルハシが動作中であることを示す
		m_is_tool_anime = true;
		
		// anim_idx maps remaining HP to the object clip. HP 50 gives (0.5 / 0.25) - 1 = 1, HP 80
		// gives -0.2 which truncates to 0, and HP 0 gives 3, the finishing case. A break finishes
		// the spot at any HP.
		if (is_finish)
		{
			//採掘終了時
			int nice_cnt_for_exp = m_nice_cnt * 2 > m_max_pick_num ? m_max_pick_num : m_nice_cnt * 2;
			if (_failed)
			{
				nice_cnt_for_exp = m_max_failed_pick_num;
			}
			// Each unit below m_max_pick_num costs 5% of the exp, rounded up: 40 exp, maximum 5,
			// count 4 gives ceil(40 × 0.95) = 38.
			exp = Mathf.CeilToInt(exp * (1f - 0.05f * (m_max_pick_num - nice_cnt_for_exp)));
			
			//採掘終了通信
			StartCoroutine(RequestPickingResultOnNetwork(
				m_user_action_array.ToArray(),
				PlayDataManager.PlayerData.PlayerStatus.GetGat(),
 				_perfect,
				nice_cnt_for_exp,
				res => {
				//採集結果通信終了
				if (res.is_ok)
				{
					// The response's status list is indexed by the picking type.
					ApiCommonData.GatherSkill.Status info = res.gather_skill.status_list[(int)m_pickingType];

					item_id = res.item.item_cd;
					item_num = res.item.num;

					//経験値がMAXならそれが表示される
					exp = info.exp - (int)PlayDataManager.PlayerData.PlayerStatus.GetGatherExpSum((int)m_pickingType , true);
					lv = info.level;

					is_request_end = true;
				}
				else
				{
					//シーン移動
					NetTask.ShowMessageEx(false , NetTask.MessType.Retry);
					// On failure item_id stays 0, so SetResult records FAILD or POINT_BREAK_FAILD.
					is_request_end = true;
				}
			})
			);
		}

		//ツルハシアニメーション
		//選択していたものを消す
		Animation anime = null;
		PickingToolEvent tool_event = null;
		if (m_pick_tool != null){
			anime	   = m_pick_tool.GetComponent<Animation>();
			tool_event = m_pick_tool.GetComponent<PickingToolEvent>();
			
			if ( anime != null && tool_event != null )
			{
				// The attack clip plays once at double speed; the wait ends at the tool's attack
				// event or when the clip stops.
				anime["item-atk"].wrapMode = WrapMode.Once;
				anime["item-atk"].speed = 2;
				anime.Play("item-atk");

				while (anime.IsPlaying("item-atk") && tool_event.AttackFlg == false){
					
					yield return null;
				}
			}
		}
		
		//採掘物アイテムのアニメーション
		m_timing_guage.SetPointHP(rate_pick_point_hp);
		// The gauge and the object animation update when the tool strikes, not when it is pressed.
		PlayPickObjAnime( (int)anim_idx, m_choice_index );
		
		//採掘の場合は揺れる
		if ( m_pickingType == PickingType.Mine && ! is_finish )
		{
			// Only Mine shakes the camera, and only on non-finishing hits.
			PickingCamera pickCamera = m_camera.GetComponent<PickingCamera>();
			StartCoroutine(pickCamera.CameraShake(10.0f , 0.6f , 0.08f));
		}

		//採掘アイテムはカエーンと破壊エフェクトで中途と終了系のエフェクトが別々で入る
		if (! is_finish)
		{
			//ツルハシエフェクト
			if ( m_touch_num_array[m_choice_index] % DRAG_EFFECT_TIMING == 0 )
			{
				//エフェクト再生
				SuccessPickEffect( objNull, _hit_eff_name, _hit_eff_name2 , _hit_se_id);
			}
		}
		else
		{
			//ツルハシ削除
			if ( m_pick_tool != null ){
				// On finish the tool and the sub tool are hidden.
				anime.Stop("item-atk");
				m_pick_tool.SetActive(false);
				if(m_pick_tool_sub){
					m_pick_tool_sub.SetActive(false);
				}
			}
			
			//エフェクト再生
			if(!_failed){
				// A finished success plays the NICE effect and the result SE; Cut also plays the
				// tree-fall SE 0.2 s later.
				SuccessPickEffect( objNull, EFF_PICK_NICE, _hit_eff_name2, _hit_se_id);
				
				//サウンド再生
				SoundManager.Play( SND_TYP.SE, SE_PICKING_RESULT );
				
				if ( m_pickingType == PickingType.Cut ){
					//木が倒れる音
					StartCoroutine(RingFallTree(0.2f));
				}
			}else{
				FailedPickEffect( objNull, _hit_eff_name2, _hit_se_id );
			}
			
			//調査した対象物を消す
			m_pick_circle[m_choice_index].SetDispFlg(false);
			
			//終了のときゲージ、ボタンを消す
			m_timing_guage.gameObject.SetActive(false);
			// The ring, gauge and button are removed once the spot finishes.
			m_timing_button.gameObject.SetActive(false);
			
			//完全クリアか判定
			if(_perfect && !_failed)
			{
				// A perfect finish adds a quarter of m_choice_gp_delta, capped at the maximum,
				// e.g. 200 gives 50.
				m_gp.Value += (int) (m_choice_gp_delta * 0.25f);
				if(m_gp.Value >= m_gp_max.Value){
					m_gp.Value = m_gp_max.Value;
				}

				//完全クリアの場合ポップアップをだして加算分の演出を見せる
				yield return new WaitForSeconds(0.2f);
				StartCoroutine(m_perfect_telop.Play());

				yield return new WaitForSeconds(0.5f);
				m_picking_menu.SetGpPoint(m_gp.Value, 0.6f);

				yield return new WaitForSeconds(1.0f);
			}
			else{
				float[] time = {0.5f ,0.5f ,0.5f ,0.5f};
				// Non-perfect wait, indexed by type; every entry is 0.5 s.
				yield return new WaitForSeconds(time[(int)m_pickingType]);
			}
			
			// Waits for the result callback, which sets the flag on both outcomes.
			while(is_request_end == false){
				//結果待ち
				yield return null;
			}
			
			// SetResult must run first, because SetupResultMenu reads m_ResultParam.
			SetResult(item_id, item_num, _failed);
			SetupResultMenu(lv, exp, objNull,_failed);
			
		}
		
		//ツルハシアニメーション終了待ち
		if (anime != null && tool_event != null )
		{
			// Input stays blocked until the attack clip ends or the tool reports that it has
			// finished.
			while ( anime.IsPlaying( "item-atk" ) && tool_event.FinishFlg == false){
				yield return null;
			}
		}
		m_is_tool_anime = false;
		
	}
	
	//-------------------------------------------------
	//採集物オブジェクト管理
	//-------------------------------------------------
	/// <summary>
	/// 採集オブジェクト生成
	/// </summary>
	private IEnumerator CreatePickingObject(PickingType _pick_type)
	{
		//採取対象読み込み
		yield return StartCoroutine(LoadPickingObject(_pick_type));
		
		//生成
		m_objPicking = CreateGameObject(m_now_res_pick_obj, m_objRoot);
		
		//製作者指示:木が2段で落ちるのを直す
		if (_pick_type == PickingType.Cut)
		{
			//被写界深度の焦点を設定
			WFPostEffect effect = m_camera.GetComponent<WFPostEffect>();
			// Cut focuses depth of field on the tree-fall camera reference.
			effect.DoFParam.focalTransform = m_camera_fell_ref.transform;
			
			int nCnt = 0;
			// The index only advances on a non-tree child. A replaced child is unparented before
			// Destroy, which Unity defers, so the next child moves into the same index. New trees
			// are added at the end and skipped because of their "###" prefix.
			while (nCnt < m_objPicking.transform.childCount)
			{
				Transform trans = m_objPicking.transform.GetChild(nCnt);
				if (trans.gameObject.name.Contains("tree_0") && !trans.gameObject.name.Contains("###"))
				{
					//木のアニメーションがあるため置き換え
					GameObject tree = CreateGameObject(m_tree_animation, m_objPicking);
					// The animated tree copies the name (with the "###" marker) and the local
					// transform of the child it replaces.
					tree.name = "###" + trans.name;
					tree.transform.localPosition = trans.localPosition;
					tree.transform.localRotation = trans.localRotation;
					tree.transform.localScale = trans.localScale;
					trans.parent = null;
					Destroy(trans.gameObject);
				}
				else
				{
					nCnt++;
				}
				
			}
			
			foreach (Transform trans in m_objPicking.transform)
			{
				if (trans.gameObject.name.Contains("###"))
				{
					// Strips the three-character "###" marker once all replacements are done.
					trans.gameObject.name = trans.gameObject.name.Substring(3);
				}
			}
			
		}


	}
	
	/// <summary>
	/// 採取対象読み込み
	/// </summary>
	private IEnumerator LoadPickingObject(PickingType _pick_type)
	{
		// Counts outstanding loads; every request adds one and every callback subtracts one,
		// including on error, so the wait ends when all requests have reported.
		int load_num = 0;

		Debug.Log(m_objMap.name);
		string filePath = GameDataManager.MapData.GetPickingObjectPath(m_objMap.name , (int)_pick_type);
		AssetLoader.LoadRequest(filePath , (int _load_hdl , bool _is_error)=>{
			// On error the asset field is left unchanged.
			if(_is_error == true){
				AssetLoader.Delete(_load_hdl);
				load_num--;
				return;
			}
			m_now_res_pick_obj = AssetLoader.GetAsset<GameObject>(_load_hdl);
			AssetLoader.Delete(_load_hdl);
			load_num--;
		}, 10);
		load_num++;

		if (_pick_type == PickingType.Cut)
		{
			filePath = GameDataManager.MapData.GetPickingObjectPath(m_objMap.name , (int)_pick_type);
			// The Cut tree animation shares the object's path, with ".prefab" replaced by
			// "_tree.prefab".
			filePath = filePath.Replace(".prefab", "_tree.prefab");
			AssetLoader.LoadRequest(filePath , (int _load_hdl , bool _is_error)=>{
				if(_is_error == true){
					AssetLoader.Delete(_load_hdl);
					load_num--;
					return;
				}
				m_tree_animation = AssetLoader.GetAsset<GameObject>(_load_hdl);
				AssetLoader.Delete(_load_hdl);
				load_num--;
			}, 10);
			load_num++;
		}

		//採掘道具を読み込む
		string basePath = GameDataManager.MapData.basePathPick;
		// Tool prefab paths are indexed by type in enum order.
		string[] tool_path = { "i00501/i00501.prefab", "i00401/i00401.prefab", "i00601/i00601.prefab" , "i00701/i00701.prefab" };

		AssetLoader.LoadRequest(basePath + tool_path[(int)_pick_type] , (int _load_hdl , bool _is_error)=>{
			if(_is_error == true){
				AssetLoader.Delete(_load_hdl);
				load_num--;
				return;
			}
			m_now_res_pick_tool_obj = AssetLoader.GetAsset<GameObject>(_load_hdl);
			AssetLoader.Delete(_load_hdl);
			load_num--;
		}, 10);
		load_num++;

		while(load_num > 0){
			yield return null;
		} 
	}

	/// <summary>
	/// ツールをMAXのところでAnimator着ける
	/// </summary>
	/// <returns></returns>
	IEnumerator InitTools(){

		Animation anime = m_pick_tool.GetComponent<Animation>();
		anime["item-atk"].wrapMode = WrapMode.Once;

		// Rewinds, plays the attack clip for one frame, then stops it, so the tool takes its pose
		// from the clip before it is shown.
		anime.Rewind("item-atk");

		PlayMode now_play_mode = PlayMode.StopAll;
		anime.PlayQueued("item-atk" , QueueMode.PlayNow , now_play_mode);

		yield return null;

		anime.Stop("item-atk");

	}

	/// <summary>
	/// GUIを掘ったItemの上にセットアップする
	/// </summary>
	/// <param name="_time">待機時間</param>
	private IEnumerator SetupTimingGuage( float _time )
	{
		// Waits for the ring's scale animation before placing the gauge.
		yield return new WaitForSeconds(_time);

		Transform obj_null  = FindPickObjNullTrans(m_choice_index);
		// The gauge position skips the y conversion (false) that the other callers apply.
		Vector3 posV = CalcWindowPosPickPoint(obj_null, false);

		int picking_type = (int)m_pickingType;

		m_timing_guage.Setup( posV , 12.0f , picking_type , this.PickPointLv , m_failed_percent);

		m_timing_button.gameObject.SetActive(true);
		string BUTTON_LABEL = GameDataManager.SystemText.SearchTextString( "picking_timing_button_name" , picking_type);
		m_timing_button.Setup(BUTTON_LABEL);

		//ツルハシ
		if(m_pick_tool == null && m_now_res_pick_tool_obj != null){
			// The tool is created once and reused for every later spot.
			m_pick_tool = CreateGameObject(m_now_res_pick_tool_obj, m_objRoot);
		}
		if (m_pick_tool != null)
		{
			m_pick_tool.SetActive(true);
			StartCoroutine(InitTools());
			// The tool is moved to the chosen spot's t_0 position.
			m_pick_tool.transform.localPosition = obj_null.transform.localPosition;
		}
	}

	/// <summary>
	/// 木が落ちる時間）
	/// </summary>
	/// <returns></returns>
	private IEnumerator RingFallTree(float _time)
	{
		yield return new WaitForSeconds(_time);
		SoundManager.Play(SND_TYP.SE, SE_FALL_TREE);
	}

	/// <summary>
	/// 指定されたポイントに当たっているかを判定する
	/// </summary>
	/// <param name="_pos"></param>
	/// <param name="_delta"></param>
	/// <param name="obj_3d_pos"></param>
	/// <returns></returns>
	private bool IsHitTarget(Vector2 _pos,Vector2 _delta, Vector3 obj_3d_pos)
	{
		float sclH = m_ui_root.GetComponent<NGUIUtilScalableUIRoot>().manualHeight;
		// The hit radius is 100 UI units in pixels: a screen height of 1080 with a manualHeight of
		// 640 gives adjR 1.6875 and a radius of 168.75 pixels.
		float adjR = Screen.height / sclH;
		
		float offset = (100f * adjR);
		
		Vector3 pos3d = AspectCamera.WorldToScreenPointForPickking(obj_3d_pos);
		
		// a is the previous touch point, b is the current one, and d1 and d2 point from each of
		// them to the spot.
		Vector2 a = _pos - _delta;
		Vector2 b = _pos;
		
		Vector2 d1 = new Vector2(pos3d.x - a.x, pos3d.y - a.y);
		Vector2 d2 = new Vector2(pos3d.x - b.x, pos3d.y - b.y);
		
		Vector2 vec  = _delta;
		// With a zero delta the test is just whether either point lies within the radius of the
		// spot; the only caller shown, DragChoice through OnTouch, passes zero.
		if(vec == Vector2.zero){
			if(d1.x * d1.x + d1.y * d1.y <= offset * offset || d2.x * d2.x + d2.y * d2.y <= offset * offset){
				return true;
			}
			return false;
		}
		
		// The cross product divided by the stroke length gives the spot's distance from the
		// stroke's line; anything beyond the radius misses.
		float vpt    = Mathf.Abs(vec.x * d1.y - d1.x * vec.y);
		float vpdis  = vpt / vec.magnitude;
		
		// Opposite dot-product signs mean the spot projects between a and b, so a line within the
		// radius counts as a hit.
		if (vpdis > offset) return false;
		
		// このif文は任意的・・・
		if (Vector2.Dot(d1, vec) * Vector2.Dot(d2, vec) <= 0)
		{
			// Otherwise the spot must be near one of the two endpoints.
			return true;
		}
		
		// 点の近くを移動しているかを判定
		if (d1.x * d1.x + d1.y * d1.y <= offset * offset || d2.x * d2.x + d2.y * d2.y <= offset * offset)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// 結果ポップアップにデータをセットして表示させて
	/// </summary>
	/// <param name="_lv">採集Lv</param>
	/// <param name="_exp">経験値</param>
	/// <param name="_null_pos">対象の位置</param>
	/// <param name="_failed">失敗フラグ</param>
	private void SetupResultMenu(int _lv, int _exp ,Transform _null_pos, bool _failed)
	{
		//大事な盾を下げて技巧ポイントを見せる
		m_picking_menu.CloseTopMenu();
		// Hides the top menu and the boost menu so the result can be shown.
		MenuBoost.SetVisible(false, true);

		// Runs when the result menu closes: it counts the finished spot and ends the session at
		// MINE_COUNT_LIMIT or when no reserved items remain, else resets for the next spot.
		System.Action<CoroutineTask> call_back_func = delegate(CoroutineTask task)
		{
			m_point_break_telop.gameObject.SetActive(false);

			//判定終了後の挙動、ポイントの残数等
			if ( ! m_is_finidhed )
			{
				m_nCntMinePoint++;
				if ( m_nCntMinePoint >= MINE_COUNT_LIMIT  || m_remine_item_num <= 0 )
				{
					m_is_finidhed = true;
				}
			}
			
			if ( m_is_finidhed )
			{
				//終了処理
				StartCoroutine(EndScene());
			}
			else
			{
				//選択画面に戻す
				ResetPicking();
			}
		};
		
		//結果表示位置
		Vector3 posV = Vector3.zero;

		if ( m_ResultParam.result == PikingItemResult.RESULT.SUCCESS )
		{
			// Only a success places the result at the spot; other results use Vector3.zero.
			posV = CalcWindowPosPickPoint(_null_pos);
		}

		//結果を表示させる
		StartCoroutine
		(m_ResultMenu.PlayResult( m_ResultParam , m_pickingType , posV , m_remine_item_num , m_is_perfect , _exp ,
		                         _lv , call_back_func, m_menu_obtain_item_list , _failed ))	;
		
		//入力境界
		m_drag_func = (x,y) => {};
	}

	/// <summary>
	/// 終了メッセージウィンドウを表示してから終了する
	/// </summary>
	private IEnumerator ShowEndMessageWindow()
	{
		MenuResourceManager.LoadResource("TouchWaitWindow", 0);
		while (!MenuResourceManager.IsLoadedResource("TouchWaitWindow")) {
			yield return null;
		}

		// The window is parented under this object and sized before it is shown; EndScene starts
		// after the window closes.
		GameObject obj = MenuResourceManager.CreateGameObject("TouchWaitWindow");
		obj.transform.parent = transform;

		MenuTouchWaitWindow window = obj.GetComponent<MenuTouchWaitWindow>();
		((UILabel)window.WinText).text = GameDataManager.SystemText.SearchTextString("picking_end_message");
		window.WinSpr.transform.localScale = new Vector3(592.0f, 168.0f);
		window.IsUseFadeIn = true;
		window.IsUseFadeOut = true;

		yield return StartCoroutine(window.Show());

		StartCoroutine(EndScene());
	}

	/// <summary>
	/// 調査をリセットして頭からもう一度調査をさせる
	/// </summary>
	private void ResetPicking()
	{
		//アイテムアイコンの再テクスチャ設定
		IconManager.SetUIAtlasShader("lv5Common/Texture Color Alpha For NGUI");

		// A success ticks the item in the menu before the result is cleared.
		if (m_ResultParam != null && m_ResultParam.result == PikingItemResult.RESULT.SUCCESS){
			m_picking_menu.SetItemCheck(m_ResultParam.item_id);
		}
		
		m_ResultParam = null;
		
		// Only untouched rings return to view.
		SetCircleActive();

		//調査をする
		if (m_gp.Value < m_search_gp_delta)
		{
			m_picking_menu.SetActiveSearchButton(false);
		}else{
			m_picking_menu.SetActiveSearchButton(true);
		}

		m_ResultMenu.ResetAnimation();
		m_picking_menu.OpenTopMenu();
		m_picking_menu.OpenBottomMenu();
		MenuBoost.SetVisible(true, true);
		
		GDDCharaStatus chara_status = PlayDataManager.PlayerData.PlayerStatus;
		// Parameters are recomputed from the current player status, then the menu is refilled; the
		// remaining count is 2 minus the finished spots.
		CalcParamDelta(PickPointLv, chara_status.GetGatherLv(m_pickingType), chara_status.GetGat());
		m_gp_max.Value = (int)chara_status.MaxGp;

		m_picking_menu.SetMenuStartParam(m_pickingType, m_gp.Value, m_gp_max.Value
		                                 , 2 - m_nCntMinePoint
		                                 , m_choice_gp_delta, m_search_gp_delta
		                                 , (int)chara_status.GetGatherNowExp(m_pickingType)
		                                 , (int)chara_status.GetGatherNextExp(m_pickingType)
		                                 , chara_status.GetGatherLv(m_pickingType)
		                                 , null
		                                 , m_failed_percent);

		// A fresh spot: HP 100, empty action log, choice turn, NICE count 0 and DragChoice armed
		// again.
		m_picking_hp = PICK_POINT_HP;

		m_user_action_array.Clear();

		//選択タイミング
		m_is_choice_turn = true;

		m_nice_cnt = 0;

		m_drag_func = DragChoice;

	}
	
	/// <summary>
	/// 引数の内容で採掘ポイントのGPデルタ、必要最大タッチ回数を変更する
	/// </summary>
	/// <param name="_point_lv"></param>
	/// <param name="_gather_lv"></param>
	/// <param name="_tec"></param>
	private void CalcParamDelta(int _point_lv, int _gather_lv , ushort _tec)
	{
		//定義値を取得

		//採掘ポイントから見た採集lvの補正率
		float diff_lv		= (float)(_point_lv - _gather_lv)				/ 5f;
		//採掘ポイントから見た採集技巧補正
		float diff_1poind_a	= ((float)_point_lv * 25f) / (float)_tec;

		// Example: point level 10, gather level 5, tec 50 give diff_lv 1, diff_1poind_a 250 / 50 =
		// 5 and diff_failed 125 / 50 = 2.5.
		float diff_failed	= ((float)(_gather_lv * 25f)) / (float)_tec;

		//補正率の範囲制限
		diff_lv = Mathf.Max(Mathf.Min(diff_lv, 1f), -0.8f);
		
		//採掘ポイントから見た採集必要数
		diff_1poind_a = Mathf.Floor(Mathf.Max(Mathf.Min(diff_1poind_a, 10f), 1f));
		
		//算出値を代入
		this.m_choice_gp_delta = Mathf.RoundToInt(m_gp_max.Value * (1f + diff_lv) / 2f);
		// With a GP maximum of 200 and the example above: choice cost round(200 × 2 / 2) = 200,
		// search cost 100, heal 10, HP per hit 100 / 5 = 20, m_max_pick_num 5 and
		// m_max_failed_pick_num 2. diff_lv is clamped to [-0.8, 1], so a large level lead gives
		// round(200 × 0.2 / 2) = 20.
		this.m_search_gp_delta = Mathf.RoundToInt(this.m_choice_gp_delta / 2f);
		this.m_nice_heal_point = Mathf.RoundToInt(m_gp_max.Value * 0.05f);
		this.m_point_hp_delta = Mathf.RoundToInt(100 / diff_1poind_a);
		m_max_pick_num = (int)diff_1poind_a;
		m_max_failed_pick_num = Mathf.FloorToInt(Mathf.Max(Mathf.Min(diff_failed, 10f), 1f));
		// The level gap, clamped to [0, table length - 1], selects the break percentage; a gap of
		// 5 reads entry 5 if the table has at least six.
		int idx = Mathf.Min(Mathf.Max(_point_lv - _gather_lv, 0) , GameDataManager.OutSideParam.Param.pick_faild_percent.Length - 1);
		m_failed_percent = GameDataManager.OutSideParam.Param.pick_faild_percent[idx];
	}

	/// <summary>
	/// 獲得したアイテムが一覧に存在する場合、現在の獲得アイテムを元に表示させる
	/// </summary>
	/// <param name="_show_sec">表示されるまでの時間</param>
	private void ShowObtainItemList(float _show_sec)
	{
		// Each obtain-list helper does nothing unless the list exists and is set up.
		if (m_menu_obtain_item_list != null && m_menu_obtain_item_list.IsSetupped)
		{
			m_menu_obtain_item_list.ShowTargetItem(_show_sec);
		}
	}

	/// <summary>
	/// 獲得したアイテムを獲得一覧アイテムが存在した場合に入れる
	/// </summary>
	/// <param name="_item_id">アイテムID</param>
	/// <returns>true=正常に獲得できた,false=アイテム獲得一覧IDに登録がない</returns>
	private bool SetObtainItem(uint _item_id)
	{
		if (m_menu_obtain_item_list != null && m_menu_obtain_item_list.IsSetupped)
		{
			// Passes a count of 1 for the item.
			return m_menu_obtain_item_list.SetObtainedItemID(_item_id, 1/*獲得できるのは１回だけ*/);
		}
		return false;
	}

	/// <summary>
	/// 獲得アイテムが存在しない場合のテロップを表示する
	/// </summary>
	/// <param name="_show_sec">表示にかかる時間</param>
	private void ShowObtainTelop(float _show_sec)
	{
		if (m_menu_obtain_item_list != null && m_menu_obtain_item_list.IsSetupped)
		{
			m_menu_obtain_item_list.ShowObtainTelop(_show_sec, 0f);
		}
	}

	/// <summary>
	/// 獲得アイテムを表示する
	/// </summary>
	/// <param name="_show_sec">表示時間</param>
	private void ShowObtainItemResult(float _show_sec)
	{
		if (m_menu_obtain_item_list != null && m_menu_obtain_item_list.IsSetupped)
		{
			// The result items are built once, on first use, before they are shown.
			if (m_menu_obtain_item_list.IsBuiltResult == false)
			{
				m_menu_obtain_item_list.BuildResultItem();
			}
			m_menu_obtain_item_list.ShowResultItem(_show_sec);
		}
	}

	/// <summary>
	/// 獲得したアイテムを表示している途中ならば true, そうでなければ false
	/// </summary>
	/// <returns></returns>
	private bool IsShowingObtainItem()
	{
		if (m_menu_obtain_item_list != null)
		{
			// Without a list this reports false, so the callers' waits end at once.
			return m_menu_obtain_item_list.IsShowing;
		}
		return false;
	}
	/// <summary>
	/// ポイントの有効非表示化したリングの表示を元に戻す
	/// </summary>
	void SetCircleActive()
	{
		foreach (Transform trans in m_objPicking.transform)
		{
			string name = trans.name;
			if (name.Contains("t_0"))
			{
				int nIndex = int.Parse(name.Substring(3)) - 1;

				//タッチ済み
				if(m_is_picked_circle[nIndex] != PikingItemResult.RESULT.NO_PICK){
					continue;
				}
				m_pick_circle[nIndex].SetDispFlg(true);
			}
		}

	}

	void SuccessPickEffect(Transform _objNull, string _hit_eff_name, string _hit_eff_name2 , int _hit_se_id)
	{
		//エフェクト一つ目
		GameObject eff0 = CreateGameObject(EffectManager.GetResource(_hit_eff_name), _objNull.gameObject);
		
		//位置記録
		if (eff0 != null){
			// Dig effects are raised by one unit above the spot.
			if(m_pickingType == PickingType.Dig){
				eff0.transform.localPosition += Vector3.up;
			}
			// AutoDelete is sent with DontRequireReceiver, so an effect without that handler is
			// left as is.
			eff0.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
		}
		

		//エフェクト二つ目
		if ( _hit_eff_name2 != null )
		{
			// The second effect is created under the chosen ring so that it takes the ring's
			// layer, which is applied to all its children, and a local pose with a 180° turn.
			GameObject eff1 = CreateGameObject(EffectManager.GetResource(_hit_eff_name2), m_pick_circle[m_choice_index].gameObject);
			
			//エフェクトのlayerをmaskへ
			if (eff1 != null){
				int layer = eff1.transform.parent.gameObject.layer;
				eff1.layer = layer;
				
				Transform[] trans = eff1.GetComponentsInChildren<Transform>();
				foreach (Transform eff_Trans in trans) {
					eff_Trans.gameObject.layer = layer;
				}

				eff1.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
				eff1.transform.localScale = Vector3.one;
				eff1.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);

				// It is then moved up to the ring's parent; assigning parent keeps its world
				// placement.
				eff1.transform.parent = eff1.transform.parent.parent;

				
			}


		}

		//サウンド再生
		SoundManager.Play( SND_TYP.SE, _hit_se_id );

	}

	void FailedPickEffect(Transform _objNull, string _hit_eff_name, int _hit_se_id)
	{
		//エフェクト一つ目
		GameObject eff0 = CreateGameObject(EffectManager.GetResource (EFF_PICK_SMOKE), _objNull.gameObject);
		
		//位置記録
		if (eff0 != null){
			// The failure smoke uses the same Dig offset and AutoDelete as the success effect.
			if(m_pickingType == PickingType.Dig){
				eff0.transform.localPosition += Vector3.up;
			}
			eff0.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
		}
		
		//サウンド再生
		SoundManager.Play( SND_TYP.SE, _hit_se_id );
		
	}


	//調査したアイテムをアニメーションさせる
	void PlayPickObjAnime(int _anime_index, int _point_idx)
	{
		string[] PICK_OBJ_TOP_NAME = { "tree_0", "rock_0" , "ana_" , "makou_"};
		string[] PICK_OBJ_ANIME = { "ani_01", "ani_02" , "ani_03" , "ani_04"};
		Animation[] anime = m_objPicking.GetComponentsInChildren<Animation>();

		//アニメーション対象を探す
		foreach (Animation ani in anime)
		{
			// Finds the first animation on an object whose name has the type prefix and the spot
			// number, e.g. Mine spot 2 gives "rock_03". Indices 0 to 3 play ani_01 to ani_04.
			if (ani.gameObject.name.Contains(PICK_OBJ_TOP_NAME[(int)m_pickingType] + (_point_idx + 1)))
			{
				ani.Play(PICK_OBJ_ANIME[_anime_index]);
				break;
			}
		}
		
	}

	//煙エフェクト再生
	private void PlaySmokeEffect(GameObject _parent , Vector3 _pos)
	{
		// Smoke sits at the given window position with z -1, a 180° turn and a scale of 150.
		GameObject eff = CreateGameObject(EffectManager.GetResource(EFF_PICK_SMOKE), _parent);
		
		//位置記録
		if (eff != null){

			//イベント側で行った処理を追加してあげる
			SetEffectParam(_parent.transform, _parent.layer, new Vector3(_pos.x, _pos.y, -1.0f), new Vector3(0.0f, 180.0f, 0.0f), Vector3.one * 150.0f, ref eff);
		}

	}

	//ネオジマシン起動エフェクト再生
	void PlaySearchEffect(bool _result , Transform _parent)
	{
		string eff_path = _result ? EFF_SEARCH_SUCCESS : EFF_SEARCH_FAILED;

		//イベント側で行った処理を追加してあげる
		GameObject eff = EffectManager.CreateGameObject(eff_path, default(Vector3), default(Quaternion), default(Vector3));

		if (eff != null) {
			// Fixed local placement under the spot's parent, at scale (150, 150, 1).
			Vector3 local_pos = new Vector3(320, -568, -100.0f);
			//イベント側で行った処理を追加してあげる
			SetEffectParam(_parent, _parent.gameObject.layer, local_pos, new Vector3(0.0f, 180.0f, 0.0f), new Vector3(1.0f, 1.0f, 0.0f) * 150.0f + Vector3.forward, ref eff);

		}
	}
	
	/// <summary>
	/// 調査物のグローバル座標をNGUIのWindow座標に変換する
	/// </summary>
	/// <param name="_obj_null"></param>
	/// <returns></returns>
	Vector3 CalcWindowPosPickPoint(Transform _obj_null , bool _chage_height = true)
	{
		Vector3 posV = Vector3.zero;
		
		// The screen point has the black-bar width removed, then it is scaled into UI units by
		// adjR.
		float adjR = NGUIUtilPos.GetAdjustRation(m_ui_root.GetComponent<UIRoot>());
		
		float black_left_width = this.CalcBlackAreaWidth(m_ui_root);

		//対称物のグローバル座標をスクリーン座標に変換
		posV = AspectCamera.WorldToScreenPointForPickking(_obj_null.localPosition);
		
		//スクリーン座標の上下解釈の間違いを修正する
		if ( _chage_height ){
			// Screen y grows up from the bottom; this makes it a negative offset from the top: a
			// height of 1080 and y 800 give -280.
			posV.y = -( Screen.height - posV.y );
		}
		
		//調査ボタンの位置をリング出現位置で設定
		return ( posV - new Vector3(black_left_width, 0.0f, 0.0f) ) * adjR;

	}
	
	/// <summary>
	/// 調査物の３areaをTransformで探す
	/// </summary>
	/// <param name="_idx"></param>
	/// <returns></returns>
	Transform FindPickObjNullTrans(int _idx)
	{
		// The spot transform for index i is the child named "t_0" followed by i + 1, e.g. index 0
		// gives t_01.
		return m_objPicking.transform.Find("t_0" + (_idx + 1));
	}

	/// <summary>
	/// エフェクトの親、レイヤー、位置、回転、スケールを設定して自動削除させる
	/// </summary>
	void SetEffectParam(Transform _parent, int _layer, Vector3 _pos, Vector3 _rot, Vector3 _scale, ref GameObject _eff)
	{
		_eff.transform.parent = _parent;
		int layer = _layer;
		_eff.layer = layer;
		// GetComponentsInChildren includes the root, so every object in the effect gets the layer.
		foreach (Transform child in _eff.GetComponentsInChildren<Transform>()) {
			child.gameObject.layer = layer;
		}
		_eff.transform.localPosition = _pos;
		_eff.transform.localEulerAngles = _rot;
		_eff.transform.localScale = _scale;
		_eff.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
	}
	
	//=============================================================
	// Picking Utility Funcs
	//=============================================================
	
	//採集物に特有のpivotから現在座標を算出する
	private Vector3 LastPointWorldToScreenPos(PickingCamera _pick_camera , Vector3 _pos){
		Vector3 localPos = _pos;
		Vector3 retV = Vector3.zero;
		
		// The camera is moved to its target pose for the projection and then restored, so the
		// result matches the final view and the visible camera does not change.
		Vector3 buck_pos = _pick_camera.transform.localPosition;
		Quaternion buck_rot = _pick_camera.transform.localRotation;
		
		//パーティクルの変形はpivotを突き詰めるのでカメラとpivot平面上にあるもので向き正面を合わせに行く
		_pick_camera.transform.localPosition = _pick_camera.CameraTargetTrans.localPosition;
		_pick_camera.transform.localRotation = _pick_camera.CameraTargetTrans.localRotation;
		
		retV = AspectCamera.WorldToScreenPointForPickking(_pos);
		
		//ほんもののポジションを戻す
		_pick_camera.transform.localPosition = buck_pos;
		_pick_camera.transform.localRotation = buck_rot;
		
		return retV;
	}



	/// <summary>
	/// ジャストエフェクト作成
	/// </summary>
	private void CreateNiceEffect(Transform _null_trans)
	{
		Vector3 posV = CalcWindowPosPickPoint(_null_trans, false);
		// Clones the NICE effect template next to the template and plays it at the spot's window
		// position.
		GameObject eff = CreateGameObject(m_nice_effect.gameObject, m_nice_effect.transform.parent.gameObject);
		if (eff)
        {
			eff.transform.localScale = Vector3.one;
			PickNiceEffect comp = eff.GetComponent<PickNiceEffect>();
			comp.Setup(posV, 10.0f);
			comp.Play();
		}

	}

	/// <summary>
	///	結果を記録
	/// </summary>
	/// <param name="_item_cd">アイテムID</param>
	/// <param name="_num">アイテム数</param>
	/// <param name="_faild">失敗フラグ</param>
	/// <returns></returns>
	private bool SetResult( int _item_cd , int _num , bool _faild)
	{
		m_ResultParam = new PikingItemResult();
		
		//採掘アイテム
		GDSItemConfig.BaseInfo items = null;
		int num = 1;
		// An item code of 0 means no item, which leads to FAILD or POINT_BREAK_FAILD below.
		if (_item_cd != 0)
		{
			items = GameDataManager.ItemConfig.SearchAll((uint)_item_cd);
			num = _num;
			
			//残してあるアイテムの数を減らす
			if (m_reserve_item_array[REMINE_ITEM_MAX - m_remine_item_num] != (uint)_item_cd
			    && m_remine_item_num > 1)
			{
				// If the server returned the other reserved item, slot 0 is copied forward. With
				// [A, B] and 2 left, returning B gives [A, A]; after the decrement the next index
				// is 1, so A remains reserved.
				m_reserve_item_array[REMINE_ITEM_MAX - m_remine_item_num + 1]
					= m_reserve_item_array[REMINE_ITEM_MAX - m_remine_item_num];
			}
		}

		if (items != null && _faild == false)
		{
			//正解
			Debug.Log("PickingResultItem : " + items.GetName());
			m_ResultParam.result = PickingManager.PikingItemResult.RESULT.SUCCESS;
			m_ResultParam.name = MenuUtil.GetMenuItemName(items, 0, false, 1);
			m_ResultParam.num = num;
			m_ResultParam.item_id = (int)items.item_id;
			
			// Marks the spot, counts the item for the Dungeon reward when coming from that scene,
			// adds it to the inventory and uses up a reserved item.
			m_is_picked_circle[m_choice_index] = PikingItemResult.RESULT.SUCCESS;

			//DungeonReward用カウント
			if (SceneManager.Instance.PrevSceneName == "Dungeon")
			{
				PlayDataManager.DungeonStatus.DungeonResult.NormalItemCnt += (short)num;
			}

			//景品をインベントリに格納
			PlayDataManager.InventoryStatus.AddItem( (uint)_item_cd , (ushort)num , ADD_ITEM_ATTR_BIT.NONE );
			
			//残アイテム数を減らす
			m_remine_item_num--;
		}
		else if(_faild)
		{
			// A broken spot records no item and its own state, even if an item code came back.
			m_ResultParam.result = PickingManager.PikingItemResult.RESULT.POINT_BREAK_FAILD;
			m_ResultParam.name = string.Empty;
			m_ResultParam.num = 0;
			m_is_picked_circle[m_choice_index] = PikingItemResult.RESULT.POINT_BREAK_FAILD;
		}
		else
		{
			//不正解
			m_ResultParam.result = PickingManager.PikingItemResult.RESULT.FAILD;
			// A valid code that is not found, or a code of 0, counts as FAILD.
			m_ResultParam.name = string.Empty;
			m_ResultParam.num = 0;
			m_is_picked_circle[m_choice_index] = PikingItemResult.RESULT.FAILD;
		}

		return true;
	}
	
	/// <summary>
	/// GPが調査に足りているか
	/// </summary>
	/// <returns></returns>
	private bool CheckGPPoint()
	{
		// Uses the same threshold as the search-button checks.
		if (m_gp.Value >= m_search_gp_delta) {return true;}

		return false;
	}
	
	//子オブジェクトの位置情報を元にCanvas上の座標に変換する
	private float CalcBlackAreaWidth(GameObject _root){

		//座標調整差分を求める
		float width = m_ui_root.GetComponent<NGUIUtilScalableUIRoot>().manualWidth;
		float height = m_ui_root.GetComponent<NGUIUtilScalableUIRoot>().manualHeight;

		// Width of one side bar: 2400 × 1080 with manual 1136 × 640 gives (2400 - 1136 × 1.6875) /
		// 2 = 241.5.
		return (Screen.width - width * (Screen.height / height )) * 0.5f;
	}
	
	/// <summary>
	/// 円を作成
	/// </summary>
	/// <param name="_target_name_head">出現箇所のオブジェクト名の先頭</param>
	/// <returns></returns>
	private bool CreateTargetCircle(string _target_name_head)
	{
		int nCnt = 0;
		GameObject root = NGUIUtilPos.GetUIRootGameObject(m_panelPickMenuRoot.gameObject);
		float ref_scale = NGUIUtilPos.GetAdjustRation(root.GetComponent<UIRoot>());
		float black_left_width = this.CalcBlackAreaWidth(root);

		PickingCamera pickCamera = m_camera.GetComponent<PickingCamera>();
		// Both arrays are rebuilt with six slots. Slots without a matching child keep a null ring
		// and the enum's zero value, SUCCESS.
		m_pick_circle = new PickingCircle[6];
		m_is_picked_circle = new PikingItemResult.RESULT[6];


		foreach (Transform trans in m_objPicking.transform)
		{
			if (trans.name.Contains(_target_name_head))
			{
				// Projected with the camera at its target pose, then the black bar is removed and
				// the result scaled by ref_scale.
				Vector3 posV = LastPointWorldToScreenPos(pickCamera, trans.localPosition);

				//円生成
				GameObject obj = CreateGameObject(m_objPickCircle, m_panelPickMenuRoot.gameObject);
				obj.name = m_objPickCircle.name + (nCnt + 1);

				//位置合わせ

				obj.transform.localPosition = new Vector3(posV.x - black_left_width, posV.y) * ref_scale;
				obj.transform.localScale = Vector3.one * 149.0f;

				// The slot comes from the child's name, e.g. t_03 gives 2, so the arrays follow
				// names, not child order.
				nCnt = int.Parse(trans.name.Substring(3)) - 1;
				m_pick_circle[nCnt] = obj.GetComponent<PickingCircle>();
				m_is_picked_circle[nCnt] = PikingItemResult.RESULT.NO_PICK;
			}
		}
		
		
		// Rings start invisible and CircleAlphaFade ramps the panel to full opacity over 0.1 s.
		m_panelPickMenuRoot.alpha = 0;
		StartCoroutine(CircleAlphaFade());
		return true;
	}
	
	/// <summary>
	/// 調査リングをフェードインさせる
	/// </summary>
	private IEnumerator CircleAlphaFade(float _time = 0.1f)
	{
		float time = 0;
		while (time < _time)
		{
			// Linear fade, e.g. 0.05 s into 0.1 s gives an alpha of 0.5; it ends at exactly 1.
			m_panelPickMenuRoot.alpha = time / _time;
			time += Time.deltaTime;
			yield return null;
		}
		
		m_panelPickMenuRoot.alpha = 1;
	}
	
	/// <summary>
	/// 獲得対象のアイテムIDを設定
	/// </summary>
	public void SetObtainTargetArray(uint[] _item_id_array)
	{
		m_obtain_target_array = _item_id_array;
	}
	
	static GameObject CreateGameObject(GameObject _createObj, GameObject _parent)
	{
		if(_createObj == null){
			return null;
		}

		GameObject obj = Instantiate(_createObj) as GameObject;
		
		// With a parent, the clone is placed at the parent's origin with no rotation, keeping its
		// prefab scale; a null source returns null.
		if (obj != null && _parent != null)
		{
			obj.transform.parent = _parent.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
		}
		
		return obj;
	}
	
	//static
	//採集の場所を記録
	public static void SetPickingType(PickingType _type)
	{
		s_pickingType = _type;
	}

	//採掘ポイントのテーブルID
	public static void SetItemTable(ulong _table_id)
	{
		s_item_table_id.Value = _table_id;
	}

	//採掘ポイントのLv
	public static void SetPickPointLv(uint _lv)
	{
		s_pick_point_lv.Value = (int)_lv;
	}

	public static int PICKING_PROBABILITY
	{
		get { return PICKING_SUCCESS_PROBABILITY; }
		set { PICKING_SUCCESS_PROBABILITY = value; }
	}

	public static string MapName{
		get{ return s_map_name; }
		set{s_map_name = value; }
	}
	
	
	/// <summary>
	/// 採集の種類ごとに道具を所持しているか
	/// </summary>
	public static bool IsEnablePickingType(PickingType _type)
	{
		uint[] item_id_list = { 61200031, 61200011, 61200021 , 61200041 };
		// The ID list is indexed by the type's int value, so only Cut to MagicShine (0 to 3) are
		// valid; at least one of that item is required.
		bool is_enable = PlayDataManager.InventoryStatus.GetItemNum(item_id_list[(int)_type]) >= 1;
		return is_enable;
	}
	
	//採掘できるアイテムがあるかどうか
	public static bool IsEnablePicking()
	{
		return IsEnablePickingType(PickingType.Cut) ||
			   IsEnablePickingType(PickingType.Mine) ||
				IsEnablePickingType(PickingType.Dig) ||
				IsEnablePickingType(PickingType.MagicShine);
	}
	
	//採掘できるアイテムの一覧
	public static PickingType[] GetEnablePickingType()
	{
		List<PickingType> enable_list = new List<PickingType>();
		// Checks each concrete type from 0 up to MAX_NUM - 1 in enum order.
		for (int idx=0; idx < ((int)PickingType.MAX_NUM); idx++)
		{
			if (IsEnablePickingType((PickingType)idx))
			{
				enable_list.Add((PickingType)idx);
			}
		}
		return enable_list.ToArray();
	}
	
	//現在実行できる採集物があるかを返す
	public static bool IsEnableEnterPicking ( byte _lv, PickingType _type)
	{
		GDDCharaStatus chara_status = PlayDataManager.PlayerData.PlayerStatus;
		
		//条件をクリアしていた場合
		return true;
	}
	
	/// <summary>
	/// 採取結果をサーバに通知する
	/// </summary>
	/// <param name="_action_array">過去のプレーヤーの動きの記録</param>
	/// <param name="_gather_param">採集パラメータ</param>
	/// <param name="_is_perfect">完全回収</param>
	/// <param name="_nice_cnt">ジャスト回数</param>
	/// <param name="_responseCallBack">結果返却時にレスポンスを返すコールバック(Onnull)</param>
	/// <returns></returns>
	private IEnumerator RequestPickingResultOnNetwork(
		Net.GatherStoredAction.UserAction[] _action_array,
		int _gather_param,
		bool _is_perfect,
		int _nice_cnt,
		System.Action<Net.GatherStoredAction.ResponseParam_gather_result> _responseCallBack
		)
	
	{
		Net.ActionTask net_task = new ActionTask();
		int task_id = NetTask.Regist(Net.ActionApi.GatherStored_gather_result(
			new Net.GatherStoredAction.RequestParam_gather_result
			{
				user_actions = _action_array,
				gather_param = _gather_param,
				perfect		= _is_perfect,
				nice_count  = _nice_cnt
			})
		);
		
		// Polls the registered task once per frame until it is done.
		while ( ! NetTask.IsDone( task_id ) )
		{
			yield return null;
		}

		Net.GatherStoredAction.ResponseParam_gather_result response_result
			= Net.ActionApi.GatherStored_gather_resultResponse(NetTask.GetResult(task_id));
		
		if (_responseCallBack != null)
		{
			// The callback receives the decoded response before the task is unregistered.
			_responseCallBack(response_result);
		}
		
		NetTask.Unregist( task_id );
	}
	
	/// <summary>
	/// 採集ミニゲームから出るときにサーバに通知する.
	/// NetTaskを使いたいだけのタスクならこれを使うと効率良さそう
	/// </summary>
	/// <param name="_responseCallBack">結果通知で返ってきたレスポンス返却用のコールバック(Onnull)</param>
	/// <returns></returns>
	static public IEnumerator RequestPickingExitOnNetwork(
		System.Action<Net.GatherStoredAction.ResponseParam_exit_gather> _responseCallBack
		)
	{
		Net.ActionTask net_task = new ActionTask();
		Net.GatherStoredAction.RequestParam_exit_gather gather_exit = new Net.GatherStoredAction.RequestParam_exit_gather();
		
		int task_id = NetTask.Regist(Net.ActionApi.GatherStored_exit_gather(
			gather_exit
		));
		
		while ( ! NetTask.IsDone( task_id ) )
		{
			yield return null;
		}

		Net.GatherStoredAction.ResponseParam_exit_gather response_exit
			= Net.ActionApi.GatherStored_exit_gatherResponse(NetTask.GetResult( task_id ));
		
		if (response_exit != null
		    && response_exit.is_ok
		    && PlayDataManager.PlayerData.GetPrincessStatus(0) != null
		    )
		{

		}
		
		if (_responseCallBack != null)
		{
			_responseCallBack(response_exit);
		}
		
		NetTask.Unregist( task_id );
	}

	/// <summary>
	/// 採集終了通知のタスクを登録してタスクIDを返す
	/// </summary>
	/// <returns></returns>
	static public int RequestPickingExitTask()
	{
		Net.ActionTask net_task = new ActionTask();
		Net.GatherStoredAction.RequestParam_exit_gather gather_exit = new Net.GatherStoredAction.RequestParam_exit_gather();

		// Registers the exit request and returns its ID; the caller polls and unregisters it.
		int task_id = NetTask.Regist(Net.ActionApi.GatherStored_exit_gather(gather_exit));

		return task_id;
	}


	/// <summary>
	/// ダンジョンの経路番地イベントの採集サイコロの目を決める
	/// </summary>
	/// <param name="_info"></param>
	/// <param name="_responseCallBack"></param>
	/// <returns></returns>
	static public IEnumerator RequestDicePickDungeonRouteOnNetwork(
		Net.GatherStoredAction.DungeonGatherInfo _info,
		System.Action<Net.GatherStoredAction.ResponseParam_dice_dungeon_route_gather> _responseCallBack
		)
	{
		Net.ActionTask net_task = new ActionTask();
		
		// The dice requests register with the Stamina data type, and each stores the returned
		// encounter for the next scene's Start.
		int task_id = NetTask.Regist(Net.ActionApi.GatherStored_dice_dungeon_route_gather(
			new Net.GatherStoredAction.RequestParam_dice_dungeon_route_gather
			{
				info = _info
			}
			),new NetTask.GameDataType[]{NetTask.GameDataType.Stamina});
		
		while ( ! NetTask.IsDone( task_id ) )
		{
			yield return null;
		}

		Net.GatherStoredAction.ResponseParam_dice_dungeon_route_gather response_dice
			= Net.ActionApi.GatherStored_dice_dungeon_route_gatherResponse(NetTask.GetResult(task_id));
		
		// The callback runs before s_encountInfo is replaced, so it still sees the previous value.
		if (_responseCallBack != null)
		{
			_responseCallBack(response_dice);
		}
		//エンカウント情報を保存
		s_encountInfo = response_dice.encount_info;
		
		NetTask.Unregist( task_id );
	}
	
	/// <summary>
	/// サイコロで採集処理
	/// </summary>
	static public IEnumerator RequestDicePickFieldOnNetwork(
		int _area_id,
		int _obj_id,
		int _stone_lv,
		System.Action<Net.GatherStoredAction.ResponseParam_dice_field_gather> _responseCallBack
		)
	{
		Net.ActionTask net_task = new ActionTask();
		
		// Field dice request with area, object and stone level; encounter info is stored after the
		// callback.
		int task_id = NetTask.Regist(Net.ActionApi.GatherStored_dice_field_gather(
			new Net.GatherStoredAction.RequestParam_dice_field_gather
			{
				area_id = _area_id,
				object_id = _obj_id,
				stone_lv = _stone_lv,
			}
		),new NetTask.GameDataType[]{NetTask.GameDataType.Stamina});
		
		while ( ! NetTask.IsDone( task_id ) )
		{
			yield return null;
		}
		
		Net.GatherStoredAction.ResponseParam_dice_field_gather response_dice
			= Net.ActionApi.GatherStored_dice_field_gatherResponse(NetTask.GetResult(task_id));
		
		// As with the other dice requests, the callback runs before the encounter is stored.
		if (_responseCallBack != null)
		{
			_responseCallBack(response_dice);
		}
		//エンカウント情報を保存
		s_encountInfo = response_dice.encount_info;
		
		NetTask.Unregist( task_id );
	}
	
	/// <summary>
	/// サイコロでモンスター巣採集処理
	/// </summary>
	static public IEnumerator RequestDicePickMonsterDenOnNetwork(
		int _obj_id,
		int _area_id,
		int _stone_lv,
		System.Action<Net.GatherStoredAction.ResponseParam_dice_monsters_den_gather> _responseCallBack
		)
	{
		Net.ActionTask net_task = new ActionTask();
		
		// Monster-den request with the same fields and the same storing order.
		int task_id = NetTask.Regist(Net.ActionApi.GatherStored_dice_monsters_den_gather(
			new Net.GatherStoredAction.RequestParam_dice_monsters_den_gather
			{
				area_id = _area_id,
				object_id = _obj_id,
				stone_lv = _stone_lv
			}
		),new NetTask.GameDataType[]{NetTask.GameDataType.Stamina});
		
		while ( ! NetTask.IsDone( task_id ) )
		{
			yield return null;
		}

		Net.GatherStoredAction.ResponseParam_dice_monsters_den_gather response_dice
			= Net.ActionApi.GatherStored_dice_monsters_den_gatherResponse(NetTask.GetResult(task_id));
		
		if (_responseCallBack != null)
		{
			_responseCallBack(response_dice);
		}
		//エンカウント情報を保存
		s_encountInfo = response_dice.encount_info;
		
		NetTask.Unregist( task_id );
	}
	
	/// <summary>
	/// ダンジョンの経路番地イベントが終了した時の採集サイコロの目を決める
	/// </summary>
	/// <param name="_info"></param>
	/// <param name="_responseCallBack"></param>
	/// <returns></returns>
	static public IEnumerator RequestDicePickDungeonClearOnNetwork(
		Net.GatherStoredAction.DungeonGatherInfo _info,
		System.Action<Net.GatherStoredAction.ResponseParam_dice_route_clear_gather> _responseCallBack
		)
	{
		Net.ActionTask net_task = new ActionTask();
		
		// Route-clear dice request, registered without the Stamina data type.
		int task_id = NetTask.Regist(Net.ActionApi.GatherStored_dice_route_clear_gather(
			new Net.GatherStoredAction.RequestParam_dice_route_clear_gather
			{
				info = _info
			}
		));
		
		while ( ! NetTask.IsDone( task_id ) )
		{
			yield return null;
		}
		
		Net.GatherStoredAction.ResponseParam_dice_route_clear_gather response_dice
			= Net.ActionApi.GatherStored_dice_route_clear_gatherResponse(NetTask.GetResult(task_id));
		
		// The callback runs before the encounter info is stored.
		if (_responseCallBack != null)
		{
			_responseCallBack(response_dice);
		}
		//エンカウント情報を保存
		s_encountInfo = response_dice.encount_info;
		
		NetTask.Unregist( task_id );
	}
	
	
	/// <summary>
	/// ダンジョンの経路番地イベントが終了した時の採集情報を見る
	/// </summary>
	/// <param name="_info"></param>
	/// <param name="_responseCallBack"></param>
	/// <returns></returns>
	static public IEnumerator RequestPreparePickDungeonClearOnNetwork(
		Net.GatherStoredAction.DungeonGatherInfo _info,
		System.Action<Net.GatherStoredAction.ResponseParam_prepare_route_clear_gather> _responseCallBack
		)
	{
		Net.ActionTask net_task = new ActionTask();
		
		var request = new Net.GatherStoredAction.RequestParam_prepare_route_clear_gather();
		request.info = _info;
		int task_id = NetTask.Regist(Net.ActionApi.GatherStored_prepare_route_clear_gather(request));
		
		while (NetTask.IsDone(task_id) == false)
		{
			yield return null;
		}
		
		Net.GatherStoredAction.ResponseParam_prepare_route_clear_gather response_prepare
			= Net.ActionApi.GatherStored_prepare_route_clear_gatherResponse(NetTask.GetResult(task_id));
		if (response_prepare != null)
		{
			// An empty gather code records the popup type as None.
			if (!string.IsNullOrEmpty(response_prepare.route_info.route_clear_gather_inf.gather_cd))
			{
				PlayDataManager.DungeonStatus.PopupGatherType = (GameDataCommon.PickingType)ApiCommonData.DataUtil.ToPickingType(response_prepare.route_info.route_clear_gather_inf.gather_cd);
			}
			else
			{
				//採集情報がないのでとりあえずダミー情報を埋め込んでおく
				PlayDataManager.DungeonStatus.PopupGatherType = GameDataCommon.PickingType.None;
			}
			
			// The popup count is the number of statuses: 0 when there are none, capped at 3.
			PlayDataManager.DungeonStatus.PopupGatherNum = (uint)(response_prepare.route_info.route_clear_gather_inf.statuses != null ? response_prepare.route_info.route_clear_gather_inf.statuses.Length : 0);
			if(PlayDataManager.DungeonStatus.PopupGatherNum > 3){
				PlayDataManager.DungeonStatus.PopupGatherNum = 3;
			}
		}
		
		if (_responseCallBack != null)
		{
			_responseCallBack(response_prepare);
		}
		
		NetTask.Unregist(task_id);
	}
	
	/// <summary>
	/// エンカウントIDから調査ポイントLvを取得する
	/// </summary>
	public static uint GetPickPointLv(ulong _encount_id)
	{
		GDSEncountConfig conf = GameDataManager.EncountConfig;
		// Returns 0 when the config, the table or its data list is missing; Start raises a stored
		// 0 to 1.
		if (conf == null)
		{
			return 0;
		}
		
		GDSEncountConfig.EncountTable table = conf.SearchEncountTable(_encount_id);
		// Otherwise the first data entry's param_lv is used.
		if ((table == null) || (table.data_list == null) || (table.data_list.Length <= 0))
		{
			return 0;
		}
		
		//	イベントレベルが採集物のレベルに該当
		return table.data_list[0].param_lv;
	}
}
