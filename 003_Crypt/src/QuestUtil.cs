/*
 * Static helpers for quest progress. They judge from player levels whether a quest can be
 * discovered or accepted, and build item and destination lists from the active and base quest
 * statuses. They also build fallback and to-do messages and send server requests as coroutines.
 * ReserveRequest queues a request and disables save flushing; RequestAccept, RequestComplete and
 * RequestUpdate send the queued requests later and call SaveData.EnableFlush on their normal
 * finishing paths. CheckUpdatablePhase finds quests whose key purposes are complete, syncs and
 * advances them locally, then sends the update, returning to the title on failure. Coroutines are
 * stepped by hand with MoveNext loops.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class QuestUtil
{
	//=========================================================================
	/* 定数 */
	//-------------------------------------------------------------------------
	private static readonly int CAN_OPEN_LV_DIFF = -2;	// クエスト発見に必要な能力値差分
	//-------------------------------------------------------------------------
	private static readonly string TODO_COMMON_EXPLAIN_TEXT_ID					// Todoメッセージ共通説明文ID
	= "todo_common_explain";
	private static readonly string TODO_COMMON_TEXT_ID_FORMAT					// Todoメッセージ共通IDフォーマット
	= "todo_{0}_{1:D3}";
	//=========================================================================

	/// <summary>
	/// フェーズ開始時コマンドの実行
	/// </summary>
	/// <returns> 0以外：実行コマンド数 </returns>
	public static uint RunPhaseBgnCmd( uint _quest_id, bool _immediately=false )
	{
		// Looks the quest up by id and delegates to the overload below. An unknown id reaches it
		// as null and yields 0.
		return RunPhaseBgnCmd( GameDataManager.QuestConfig.SearchQuestConfig(_quest_id), _immediately );
	}

	/// <summary>
	/// フェーズ開始時コマンドの実行
	/// </summary>
	/// <returns> 0以外：実行コマンド数 </returns>
	public static uint RunPhaseBgnCmd( GDSQuestConfig.QuestBase _quest, bool _immediately=false )
	{
		if (_quest == null) return 0;

		// The phase comes from the player's saved status, not the config, so the commands run are
		// those of the phase the player is currently in.
		GDDQuestStatus.BaseStatus st = PlayDataManager.QuestStatus.GetBaseStatus( _quest.id );
		if (st == null) return 0;

		int ph_idx = _quest.SearchPhaseIdx( st.PhaseNo );
		GDSQuestConfig.Phase ph = _quest.GetPhase( ph_idx );
		if (ph == null) return 0;

		// The return counts the phase's begin commands only when RunCmdScript.Run reports that it
		// started them. A phase with three begin commands gives 3, otherwise 0.
		bool is_evnet = RunCmdScript.Run( ph.bgn_cmd_list, RunCmdScript.Type.Quest, _quest.id, _immediately );
		return (uint) (is_evnet ? ph.bgn_cmd_list.Length : 0);
	}

	/// <summary>
	/// 進行管理クエスト情報の更新
	/// </summary>
	public static IEnumerator UpdatePhaseAndRunCmd( bool _end_active, GDSQuestConfig.PPS_TYPE _type, bool _is_check_phase, params object[] _params )
	{
		//------------------------------------------------
		// フェーズ切り替えチェック
		//------------------------------------------------
		if (_is_check_phase) {
			// The callback from CheckUpdatablePhase is the only sign that the check has finished,
			// so its iterator is stepped once per frame until the callback fires.
			bool is_end = false;
			IEnumerator itr = CheckUpdatablePhase(
				delegate(GDSQuestConfig.UpdateData[] x) {
					is_end = true;
				});
			while (!is_end)
			{
				itr.MoveNext();
				yield return null;
			}
		}

		//------------------------------------------------
		// 更新実行
		//------------------------------------------------
		GameDataManager.QuestConfig.UpdatePhase( _type, _params );

		//------------------------------------------------
		// イベント起動
		//------------------------------------------------
		RunCmdScript.SetEnableCallCmd(true);
		//--------------------
		while (RunCmdScript.IsRun(RunCmdScript.Type.Quest))
		{
			// Command calling is switched on after the phase update, then this waits each frame
			// until no quest-type command is running. Only then is the switch set to _end_active,
			// so passing false leaves commands disabled afterwards.
			yield return null;
		}
		//--------------------
		RunCmdScript.SetEnableCallCmd(_end_active);
	}

	/// <summary>
	/// クエスト結果の表示
	/// </summary>
	public static IEnumerator ShowQuestResult()
	{
		// Nothing is shown unless a result was reserved. The result is copied out and the
		// reservation cleared before waiting for other UI.
		if (!PlayDataManager.QuestStatus.IsReservedQuestResult) {
			yield break;
		}

		MenuBattleResult.ResultInfo result =
			PlayDataManager.QuestStatus.GetQuestResult();
		PlayDataManager.QuestStatus.ClearQuestResult();
		//----------------
		// バグ報告と重なったら、バグ報告終了まで待つ
		MenuBug menu_bug = UnityEngine.Object.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		// Waits while the bug-report menu is busy, a tutorial plays or the common UI is showing.
		// The menu is looked up once before the loop, so a bug-report menu created during the wait
		// is not checked.
		while ((menu_bug != null && menu_bug.IsRunningBusy)
			   || MenuTutorial.IsPlaying()
			   || MenuCommonUI.IsShowing
		) {
			yield return null;
		}
		//----------------
		IEnumerator itr = MenuBattleResult.ShowFameResult(result);
		// Steps the fame result display to completion, one step per frame.
		while(itr.MoveNext())
			yield return null;
	}

	/// <summary>
	/// クエストが発見できるか？
	/// </summary>
	public static bool CanOpen(GDSQuestConfig.Quest _quest)
	{
		//-------- 開始可能条件チェック
		if (GameDataManager.Expression.Calc(_quest.open_cond) && !GameDataManager.Expression.GetResult(0)) return false;
		//-------- 受諾条件チェック
		if (_quest.accept_cond != null) foreach (GDSQuestConfig.AcceptCond ac in _quest.accept_cond) {
			// The open condition above rejects only when Calc succeeds and result 0 is false; if
			// Calc returns false, the condition is not applied. Each accept condition then blocks
			// discovery only when missed by more than CAN_OPEN_LV_DIFF. With level 10 required, a
			// player at 8 gives -2 and still passes, while a player at 7 gives -3 and is rejected.
			int out_lv_diff = 0;
			if (!CheckAcceptCond(ac, out out_lv_diff) && out_lv_diff < CAN_OPEN_LV_DIFF) return false;
		}

		// With a null accept list, only the open condition decides.
		return true;
	}

	/// <summary>
	///	クエストの受諾条件用チェック
	/// </summary>
	public static bool CheckAcceptCond( GDSQuestConfig.Quest _quest )
	{
		// A null quest is never acceptable, while a quest with no accept conditions always is.
		if (_quest == null) return false;

		if (_quest.accept_cond == null) return true;

		bool is_ok = true;

		// Every condition is evaluated with &= instead of returning at the first failure, and the
		// result is true only when all are met.
		foreach( GDSQuestConfig.AcceptCond ac in _quest.accept_cond)
		{
			int out_lv_diff = 0;
			is_ok &= CheckAcceptCond(ac, out out_lv_diff);
		}

		return is_ok;
	}

	/// <summary>
	///	抹の受諾条件用チェック
	/// </summary>
	public static bool CheckAcceptCond( GDSQuestConfig.AcceptCond _ac )
	{
		// Convenience overload that discards the level difference.
		int tmp = 0;
		return CheckAcceptCond(_ac, out tmp);
	}

	/// <summary>
	///	クエストの受諾条件用チェック
	/// </summary>
	public static bool CheckAcceptCond( GDSQuestConfig.AcceptCond _ac, out int _out_lv_diff )
	{
		// NONE always passes with a difference of 0.
		if (_ac.type == GDSQuestConfig.ACCEPT_COND_TYPE.NONE){
			_out_lv_diff = 0;
			return true;
		}

		int lv = 0;
		GDSQuestConfig.ACCEPT_COND_TYPE type = GDSQuestConfig.ACCEPT_COND_TYPE.NONE;
		int idx = 0;

		// Range types such as PRODUCT_BGN..PRODUCT_END collapse into one TYPE_ value plus an index
		// inside that group. The switch below casts the index to the matching enum.
		ConvAcceptCondTypeToSomeTypeIdx( _ac.type, out type, out idx );

		switch( type )
		{
		case GDSQuestConfig.ACCEPT_COND_TYPE.FAME:
			lv = PlayDataManager.PlayerData.PlayerStatus.FameLv;
			break;

		case GDSQuestConfig.ACCEPT_COND_TYPE.ANY_JOB:
			// ANY_JOB uses the highest level among jobs from GLT up to but not including GLT_MAX,
			// so one job at the required level is enough.
			for (GameDataCommon.JOB i = GameDataCommon.JOB.GLT; i < GameDataCommon.JOB.GLT_MAX; i++) {
				int tmp = PlayDataManager.PlayerData.PlayerStatus.GetJobLv(i);
				lv = Mathf.Max(lv, tmp);
			}
			break;

		case GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_PRODUCT:
			lv = PlayDataManager.PlayerData.PlayerStatus.GetCreateLv((PuzzleManager.MakeType) idx, true );
			break;

		case GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_PICK:
			lv = PlayDataManager.PlayerData.PlayerStatus.GetGatherLv((PickingManager.PickingType) idx, true);
			break;
		case GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_JOB:
			lv = PlayDataManager.PlayerData.PlayerStatus.GetJobLv((GameDataCommon.JOB)idx);
			break;

		// Types without a case keep lv at 0, so they pass only when the required level is 0 or
		// less.
		default:
			break;
		}

		// Zero or positive means the requirement is met. Fame level 12 against a required 10 gives
		// 2 and returns true.
		_out_lv_diff = lv - _ac.lv;

		return  _out_lv_diff >= 0;
	}
	
	/// <summary>
	/// 汎用ACCEPT_COND_TYPE⇒種別別ACCEPT_COND_TYPE+IDX変換
	/// </summary>
	public static void ConvAcceptCondTypeToSomeTypeIdx(GDSQuestConfig.ACCEPT_COND_TYPE _type, out GDSQuestConfig.ACCEPT_COND_TYPE _out_type, out int _out_idx ) 
	{
		// Both bounds are inclusive. PRODUCT_BGN+3 becomes TYPE_PRODUCT with index 3, and PICK
		// types map the same way from PICK_BGN.
		if (_type >= GDSQuestConfig.ACCEPT_COND_TYPE.PRODUCT_BGN && _type <= GDSQuestConfig.ACCEPT_COND_TYPE.PRODUCT_END) {
			_out_type = GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_PRODUCT;
			_out_idx = (int)_type - (int)GDSQuestConfig.ACCEPT_COND_TYPE.PRODUCT_BGN;
		}
		else if (_type >= GDSQuestConfig.ACCEPT_COND_TYPE.PICK_BGN && _type <= GDSQuestConfig.ACCEPT_COND_TYPE.PICK_END) {
			_out_type = GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_PICK;
			_out_idx = (int)_type - (int)GDSQuestConfig.ACCEPT_COND_TYPE.PICK_BGN;
		}
		else if (_type >= GDSQuestConfig.ACCEPT_COND_TYPE.JOB_BGN && _type <= GDSQuestConfig.ACCEPT_COND_TYPE.JOB_END) {
			_out_type = GDSQuestConfig.ACCEPT_COND_TYPE.TYPE_JOB;
			// Job indices are offset by GLT so they line up with JOB values; a type two past
			// JOB_BGN maps to GLT+2.
			_out_idx = (int)_type - (int)GDSQuestConfig.ACCEPT_COND_TYPE.JOB_BGN + (int)GameDataCommon.JOB.GLT;
		}
		else {
			// Types outside every range, such as FAME and ANY_JOB, pass through unchanged with
			// index 0.
			_out_type = _type;
			_out_idx = 0;
		}
	}

	/// <summary>
	///	クエストクリア済みか？
	/// </summary>
	public static bool IsClearQuest(uint _id)
	{
		GDDQuestStatus.BaseStatus st = PlayDataManager.QuestStatus.GetBaseStatus(_id);
		// A quest with no saved status counts as not cleared.
		return st != null ? st.is_cleared : false;
	}
	
	/// <summary>
	/// 報告先IDの取得
	/// （受諾中のクエストでなければ0を返却）
	/// </summary>
	public static uint GetReportDestinationID( uint _id )
	{
		// 探している人がクエストを有しているか
		GDDQuestStatus.ActiveStatus ac_st = PlayDataManager.QuestStatus.SearchActiveStatus(_id);
		// Both the active and the base status are required, so a quest that is not currently
		// accepted gives 0.
		GDDQuestStatus.BaseStatus bs_st = PlayDataManager.QuestStatus.GetBaseStatus(_id);
		if (bs_st == null || ac_st == null) return 0;

		// The quest's own map is the answer unless the reporting NPC differs from the requesting
		// one.
		uint 	map_id = ac_st.Quest.map_id;
		// The two SearchNpc results are compared by reference.
		bool 	d_chk = (ac_st.Quest.SearchNpc(GDSQuestConfig.NPC_TYPE.REQUEST) != ac_st.Quest.SearchNpc(
				GDSQuestConfig.NPC_TYPE.REPORTED));
		
		// 報告先が存在する場合は目的地を設定
		if (d_chk) {
			int phase_idx = ac_st.Quest.SearchPhaseIdx(bs_st.PhaseNo);
			GDSQuestConfig.Phase phase_dt = ac_st.Quest.GetPhase(phase_idx);
			
			if ( phase_dt != null )
			{
				// Each uncleared purpose of the current phase overwrites map_id, so the last one
				// wins. With purpose 0 cleared and purposes 1 and 2 open, the map of purpose 2 is
				// returned. If all are cleared, the quest map stays.
				for (int i = 0; i < phase_dt.PurposeCnt; i++) {
					// 既にクリアした項目は処理をスキップ
					if ( ac_st.pps_clear[i] ) continue;

					GDSQuestConfig.Purpose pps = phase_dt.GetPurpose(i);
					if ( pps != null ) {
						map_id = pps.map_id;
					}
				}
			}
		}
		return map_id;
	}

	/// <summary>
	/// ビュー目的地IDリストの取得
	/// </summary>
	public static uint[] GetViewDestinationsID( uint _quest_id, bool _key_only, GDSQuestConfig.Phase quest_phase = null, bool _ignore_key_pps = false )
	{
		// An unknown quest id gives an empty array, not null.
		List<uint> destinations = new List<uint>();
		GDSQuestConfig.QuestBase base_quest = GameDataManager.QuestConfig.SearchQuestConfig( _quest_id );
		if ( base_quest == null )
		{
			return destinations.ToArray();
		}

		foreach( GDSQuestConfig.Phase phase in base_quest.phase_array )
		{
			if ( phase == null || phase.pps_array == null )
			{
				continue;
			}

			// When a phase is passed, only that exact Phase object contributes; the check is by
			// reference.
			if ( quest_phase != null && quest_phase != phase )
			{
				continue;
			}

			foreach( GDSQuestConfig.Purpose pps in phase.pps_array )
			{
				// Passing both _key_only and _ignore_key_pps filters out every purpose and gives
				// an empty result.
				if ( pps == null || ( _key_only && ! pps.is_key ) )
				{
					continue;
				}

				if ( _ignore_key_pps && pps.is_key )
				{
					continue;
				}

				uint map_id = pps.view_map_id;

				// Obtain purposes point at where the item is obtained when the item config has
				// that information, otherwise at the purpose's view map.
				if ( pps.type == GDSQuestConfig.PPS_TYPE.OBTAIN )
				{
					GDSItemConfig.BaseInfo itemInfo = GameDataManager.ItemConfig.SearchAll( pps.item_id );
					if ( itemInfo != null && itemInfo.obtain_info != null )
					{
						map_id = itemInfo.obtain_info.map_id;
					}
				}

				// Map id 0 is dropped. Duplicate maps from different purposes are kept in order.
				if ( map_id != 0 )
				{
					destinations.Add( map_id );
				}
			}
		}

		return destinations.ToArray();
	}

	/// <summary>
	/// 受諾中クエストのアイテムリストを生成
	/// </summary>
	public static Dictionary<uint, uint> CreateQuestItemList()
	{
		// Keys are item ids, and values are the amounts still tied up across every accepted
		// quest's current key purpose set.
		Dictionary<uint, uint> q_items = new Dictionary<uint, uint>();

		foreach (GDDQuestStatus.ActiveStatus s in PlayDataManager.QuestStatus.ActiveStatusList) {
			if (s == null || s.Quest == null) continue;
			GDSQuestConfig.QuestBase q = s.Quest;

			// Only the key purpose set selected in this active status is examined.
			int key_pps_set_idx = s.key_pps_set_idx;
			int key_pps_num = q.GetKeyPurposeNum(key_pps_set_idx);

			for (int i = 0; i < key_pps_num; i++) {
				GDSQuestConfig.Purpose pps = q.GetKeyPurpose(key_pps_set_idx, i);
				if (pps == null) continue;
				
				byte def = 0;
				
				// 目的別処理
				if (pps.type == GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT) {
					// 獲得討伐なら、達成済みの個数
					def = s.GetKeyCount(i);
				} else if (pps.type == GDSQuestConfig.PPS_TYPE.TRANSPORT) {
					// 輸送なら、未達成なら１，達成済みなら０
					def = s.GetKeyCount(i) < 1 ? (byte)1 : (byte)0;
				} else {
					continue;
				}

				// A zero contribution, such as a transport already delivered, adds no entry, so
				// every listed item has a positive count.
				if ( def == 0 )
				{
					continue;
				}
				
				// アイテムIDを加算
				uint item_id = pps.item_id;
				// Counts from different quests add up, so two undelivered transports of the same
				// item give 2.
				if (q_items.ContainsKey(item_id)) {
					q_items[item_id] += def;
				} else {
					q_items.Add(item_id, def);
				}
				
				Debug.Log("item_id : " + item_id + " / item_cnt : " + q_items[item_id]);
			}
		}
		
		return q_items;
	}

	/// <summary>
	/// 進行クエスト隠し項目アイテムリストを生成
	/// </summary>
	public static Dictionary<uint, uint> CreateHideItemList()
	{
		// Keys are story item ids required by production key purposes, and values are the summed
		// param_val.
		Dictionary<uint, uint> q_items = new Dictionary<uint, uint>();
		
		Dictionary<uint, GDDQuestStatus.BaseStatus> quest_list = PlayDataManager.QuestStatus.QuestStatusList;
		
		foreach (KeyValuePair<uint, GDDQuestStatus.BaseStatus> item in quest_list) {
			
			// ストーリーで探しているカテゴリ以外は除外
			//	※ビックリマークにかかわらず、このメソッドで取る＝隠し項目扱いは、ストーリーだけ
			GDSQuestConfig.QuestBase q_dt = GameDataManager.QuestConfig.SearchQuestConfig(item.Key);
			if (q_dt == null || q_dt.category != GDSQuestConfig.CATEGORY.STORY) continue;

			// 生産１、かつ文字列かつ進今中クエストでなければ除外
			if (GDSQuestConfig.GetQuestType(item.Key) != GDSQuestConfig.TYPE.PRODUCT)		continue;
			// Only statuses whose PhaseType, read as an int, is 255 or more are kept.
			if ((int)item.Value.PhaseType < 255)		continue;

			// pps数によらず、keyで報告フェーズを作る前提で決めた
			for (int i = 0; i < q_dt.GetKeyPurposeNum(0); i++) {
				// Key purpose set 0 is always used here, not a set taken from the status.
				GDSQuestConfig.Purpose pps = q_dt.GetKeyPurpose(0, i);
				if (pps == null || pps.type != GDSQuestConfig.PPS_TYPE.PRODUCT) continue;
				if (GDSItemConfig.GetCategory(pps.item_id) != GDSItemConfig.CATEGORY.IMPORTANT) continue;
				if (GDSItemConfig.GetType(pps.item_id) != GDSItemConfig.TYPE.STORY_ITEM) continue;
				
				// Two matching purposes with the same item add their counts together.
				q_items[pps.item_id] = (q_items.ContainsKey(pps.item_id) ? q_items[pps.item_id] : 0) + pps.param_val;
				// The log prints this purpose's own count, not the running total.
				Debug.Log("item_id : " + pps.item_id + " / item_cnt : " + pps.param_val);
			}
		}
		return q_items;
	}

	public static uint CountQuestItemNum(uint _item_id) 
	{
		// Rebuilds the whole quest item dictionary on every call. Returns the entry for the item,
		// or 0 when no accepted quest needs it.
		Dictionary<uint, uint> list = CreateQuestItemList();
		foreach (KeyValuePair<uint, uint> items in list) {
			if (items.Key == _item_id) {
				return items.Value;
			}
		}

		return 0;
	}

	public static uint GetNowQuestPriBall() 
	{
		// Returns 1 while the quest with this fixed id is active, and 0 otherwise.
		GDDQuestStatus.ActiveStatus act = PlayDataManager.QuestStatus.SearchActiveStatus(10100080);
		if (act != null) {
			return 1;
		}

		return 0;
	}

	public static uint[] SearchObtainHuntItem(uint _enemy_id)
	{
		// Collects the distinct item ids that defeating this enemy can still advance, across
		// active obtain-hunt quests.
		List<uint> hunt_item_list = new List<uint>();
		
		foreach (GDDQuestStatus.ActiveStatus a_st in PlayDataManager.QuestStatus.ActiveStatusList) {
			if (a_st == null) continue;

			GDSQuestConfig.QuestBase q = GameDataManager.QuestConfig.SearchQuestConfig(a_st.quest_id);
			if (q == null || q.type != GDSQuestConfig.TYPE.OBTAIN_HUNT) continue;

			uint pps_idx = 0;

			// Walks the key purpose set selected by the status. pps_idx is the position checked
			// with IsClearCurKeyPurpose, so cleared purposes add nothing.
			foreach (GDSQuestConfig.Purpose kp in q.key_pps_array[a_st.key_pps_set_idx]) {
				if (kp == null) continue;
				// An item already listed is not added again, so the array has no duplicates.
				if (kp.enemy_id == _enemy_id && !a_st.IsClearCurKeyPurpose((int) pps_idx) &&
					!hunt_item_list.Contains(kp.item_id)) {
					hunt_item_list.Add(kp.item_id);
				}
				pps_idx++;
			}
		}

		return hunt_item_list.ToArray();
	}

	/// <summary>
	/// 受諾中の受集クエスト達成条件アイテムのリストを取得
	/// </summary>
	public static Dictionary<uint, uint> GetRequestItemAll()
	{
		// Sums, per item id, the TargetNum of every progress entry found for each key purpose of
		// the active obtain quests.
		Dictionary<uint, uint> list = new Dictionary<uint, uint>();
		
		foreach (GDDQuestStatus.ActiveStatus s in PlayDataManager.QuestStatus.ActiveStatusList) {
			if (s == null || s.Quest.type != GDSQuestConfig.TYPE.OBTAIN) continue;
			
			GDSQuestConfig.QuestBase q = s.Quest;
			
			int n = q.GetKeyPurposeNum(s.key_pps_set_idx);
			for (int i = 0; i < n; i++) {

				GDSQuestConfig.Purpose pps = q.GetKeyPurpose(s.key_pps_set_idx, i);
				if (pps == null) continue;
				
				GDSQuestConfig.PurposeProgress[] pp_list = GameDataManager.QuestConfig.SearchPurposeProgress(
					GDSQuestConfig.TYPE.OBTAIN, pps, false, true);
				if (pp_list == null) continue;
					
				uint item_id = pps.item_id;
				
				foreach (GDSQuestConfig.PurposeProgress pp in pp_list) {
					if (pp == null) continue;
					
					// The entry is created at 0 only when a non-null progress entry exists, so
					// items without progress data do not appear.
					if (!list.ContainsKey(item_id)) {
						list.Add(pps.item_id, 0);
					}
					list[item_id] += pp.TargetNum;
				}
			}
		}
		
		return list;
	}
	
	/// <summary>
	/// クエスト終了＆進行中のメッセージ取得
	/// </summary>
	public static void GetOneWordMessage( uint _quest_id, bool _is_clear, ref string _text, ref GDSCharaConfig.CHARA_FACE _face )
	{
		// On an unknown quest, the caller's text and face are left unchanged.
		GDSQuestConfig.QuestBase q = GameDataManager.QuestConfig.SearchQuestConfig(_quest_id);
		if (q == null) return ;
		
		// Random-category quests keep the caller's text and only set the face to GLAD.
		if (q.category != GDSQuestConfig.CATEGORY.RANDOM) {
			
			GDSQuestConfig.Quest qt = q as GDSQuestConfig.Quest;
			
			string m_id		= null;
			int    m_sub_id = 0;
			
			//---------------------------------------------
			// 選択したクエストから、各メッセージを選択
			//---------------------------------------------
			if (_is_clear) {
				// A clear uses the complete message and its sub id; otherwise the accept message
				// is used.
				m_id = qt.complete_msg_text_id;
				m_sub_id = GDSQuestConfig.Quest.MSG_TEXT_SUB_ID_COMPLETE;
			}
			else {
				m_id = qt.accept_msg_text_id;
				m_sub_id = GDSQuestConfig.Quest.MSG_TEXT_SUB_ID_ACCEPT;
			}

			//---------------------------------------------
			// メッセージＩＤから表示メッセージ取得
			//---------------------------------------------
			
			string m_chk_text = GameDataManager.QuestText.SearchTextString(m_id, m_sub_id);
			// Text and face are replaced only when the lookup gives non-empty text. The face comes
			// from complete_msg_sprite_type in both the clear and the accept case.
			if (!string.IsNullOrEmpty(m_chk_text)) {
				_text = m_chk_text;
				_face = qt.complete_msg_sprite_type;
			}
		}
		else
		{
			_face = GDSCharaConfig.CHARA_FACE.GLAD;
		}
	}

	/// <summary>
	/// 所定メッセージが存在しないときには、
	/// 自動で生成した説明文をセットする
	/// </summary>
	public static void SetNoMessageText(
		GDSQuestConfig.QuestBase _quest,
		UILabel _dest_label,
		bool _is_clear = false,	// クリアフラグ
		bool _use_footer = true,	// フッターを使用するフラグ
		bool _use_map_base = false	// マップ名を訪問先基底にするフラグ
	)
	{
		// Nothing is written when the quest or label is missing, when phase 0 or its first purpose
		// is missing, or when the quest type has no fallback message.
		if ( _quest == null || _dest_label == null )
			return;

		//-------------
		GDSQuestConfig.Phase qph = _quest.GetPhase( 0 );
		if( qph == null ) return;
		
		// The first purpose of phase 0 supplies the <PPS_CHR>, <PPS_ENM> and <PPS_MAP> tags,
		// whatever phase the player is in.
		GDSQuestConfig.Purpose pps = qph.GetPurpose(0);
		if( pps == null ) return;
		
		//-------------
		string no_msg_id = null;
		switch (_quest.type) {
		case GDSQuestConfig.TYPE.OBTAIN_HUNT:
			no_msg_id = "quest_no_msg_win_obtain_hunt";
			break;
		case GDSQuestConfig.TYPE.OBTAIN:
			no_msg_id = "quest_no_msg_win_obtain";
			break;
		case GDSQuestConfig.TYPE.HUNT:
			no_msg_id = "quest_no_msg_win_hunt";
			break;
		case GDSQuestConfig.TYPE.PRODUCT:
			no_msg_id = "quest_no_msg_win_product";
			break;
		case GDSQuestConfig.TYPE.TRANSPORT:
			no_msg_id = "quest_no_msg_win_transport";
			break;
		default:
			return ;
		}
		
		string footer_text = null;
		if (_is_clear) {
			// A cleared quest uses the _end variant and never gets the footer, so a cleared hunt
			// quest looks up quest_no_msg_win_hunt_end.
			no_msg_id += "_end";
		} else if ( _use_footer ) {
			footer_text = GameDataManager.SystemText.SearchTextString("quest_no_msg_win_check_quest_card");
		}
		
		// A null footer concatenates as an empty string, leaving just the base message.
		string common_text = GameDataManager.SystemText.SearchTextString(no_msg_id) + footer_text;
		
		//
		// 文字列置き換え
		//
		UILabelReplaceTag replace_tag = GameManager.AddComponentNoDuplication<UILabelReplaceTag>(_dest_label.gameObject);
		// Each tag is registered with a delegate that resolves the name when ReplaceTag runs. A
		// missing NPC, map, character or monster yields null for that tag.
		replace_tag.AddReplace(
			"<CHR_NAME>",
			delegate(UILabel.ReplaceTagData x) {
				GDSQuestConfig.Npc npc_data = _quest.SearchNpc(GDSQuestConfig.NPC_TYPE.REQUEST);
				if( npc_data == null ) return( null );

				GDSCharaConfig.CharaBase cb_dt = GameDataManager.CharaConfig.SearchCharaBase( npc_data.chara_id );
				return( cb_dt == null ? null : cb_dt.GetName() );
			}
		);
		replace_tag.AddReplace(
			"<REQ_MAP>",
			delegate(UILabel.ReplaceTagData x) {
				// With _use_map_base, the base map of the quest map is named instead of the map
				// itself.
				uint q_map_id = _use_map_base ? GDSMapConfig.GetMapBaseID( _quest.map_id ) : _quest.map_id;
				GDSMapConfig.MapBase mp_dt = GameDataManager.MapConfig.SearchMapBase( q_map_id );
				return( mp_dt == null ? null : mp_dt.GetName() );
			}
		);
		replace_tag.AddReplace(
			"<PPS_CHR>",
			delegate(UILabel.ReplaceTagData x) {
				GDSCharaConfig.CharaBase cb_dt = GameDataManager.CharaConfig.SearchCharaBase( pps.chara_id );
				return( cb_dt == null ? null : cb_dt.GetName() );
			}
		);
		replace_tag.AddReplace(
			"<PPS_ENM>",
			delegate(UILabel.ReplaceTagData x) {
				GDSCharaConfig.MonsterBase mn_dt = GameDataManager.CharaConfig.SearchMonsterBase( pps.enemy_id );
				return( mn_dt == null ? null : mn_dt.GetName() );
			}
		);
		replace_tag.AddReplace(
			"<PPS_MAP>",
			delegate(UILabel.ReplaceTagData x) {
				return( pps.GetDestinationName( _use_map_base ) );
			}
		);

		// <PPS_TRG>
		string target_text = string.Empty;
		// <PPS_TRG> is built now, not lazily. Each purpose of phase 0 goes on its own line,
		// followed by <NUM> and its count when param_val is above 0. Purposes A with 3 and B with
		// 0 give A<NUM>3, a line break, then B.
		int n = qph.PurposeCnt;
		for (int i = 0; i < n; i++) {
			GDSQuestConfig.Purpose pps_target = qph.GetPurpose(i);
			if( pps_target == null ) continue;
			
			if (i > 0) target_text += "\n"; // 振り出し要素用改行
			
			// 目的毎の目的語を加算
			target_text += pps_target.GetTargetName();

			// パラメータがある場合には、目的語＋個数の書式で固定
			if (pps_target.param_val > 0) target_text += "<NUM>" + pps_target.param_val;
		}

		replace_tag.AddReplace(
			"<PPS_TRG>",
			delegate(UILabel.ReplaceTagData x) {
				return target_text;
			} );
		
		// 文字列置き換え実行
		_dest_label.SetCallbackReplaceTag(replace_tag.CallbackReplaceTag);
		// The label's tag callback is set before ReplaceTag, so the delegates registered above
		// fill in the text.
		_dest_label.text = _dest_label.ReplaceTag( common_text );
	}
	
	/// <summary>
	/// Todoメッセージを所得する
	/// </summary>
	public static string[] SearchTodoMessageTextNow()
	{
		// 現在実行しているストーリークエストの文字列を取得
		// ストーリークエを実行していない場合はnullを返答

		GDDQuestStatus.ActiveStatus st = PlayDataManager.QuestStatus.ActiveStoryChild;
		// A story child quest takes precedence over its parent. With neither active, the result is
		// null.
		if (st == null) st = PlayDataManager.QuestStatus.ActiveStoryParent;

		string[] message = null;

		if( st != null )
		{
			// The phase number is narrowed to a byte to fit the to-do text id format.
			message = SearchTodoMessageText( st.quest_id, (byte)st.phase_no );
		}

		return message;
	}

	/// <summary>
	/// Todoメッセージを所得する
	/// </summary>
	public static string[] SearchTodoMessageText( uint _quest_id, byte _phase_no )
	{
		// Todoメッセージを所得
		string quest_todo_text_id = string.Format( TODO_COMMON_TEXT_ID_FORMAT, _quest_id, _phase_no );
		// With no to-do text for this quest and phase, the result is null even if the common
		// explanation exists.
		string quest_todo_text = GameDataManager.QuestText.SearchTextString( quest_todo_text_id );

		string[] message = null;
		
		if( !string.IsNullOrEmpty( quest_todo_text ) )
		{
			// Todoメッセージの共通説明文を取得
			string todo_common_explain = GameDataManager.QuestText.SearchTextString( TODO_COMMON_EXPLAIN_TEXT_ID );

			// 使用できるメッセージ（説明文、Todo文言）を格納
			if( !string.IsNullOrEmpty( todo_common_explain ) )
			{
				// The common explanation, when present, comes first and the quest's to-do text
				// last.
				message  = new string[ 2 ]{ todo_common_explain, quest_todo_text };
			}
			else
			{
				message  = new string[ 1 ]{ quest_todo_text };
			}
		}

		return message;
	}

	/// <summary>
	/// Todoメッセージを表示する
	/// </summary>
	public static void ShowTodoMessage( Action _on_end )
	{
		// Todoメッセージを取得
		string[] message = SearchTodoMessageTextNow();

		// Todoメッセージ表示フラグ
		bool is_show_message = false;
		if( message != null )
		{
			// 表示メッセージを格納
			int message_size = message.Length;
			for( int i = 0; i < message_size; i++ )
			{
				string message_n = message[ i ];

				if( string.IsNullOrEmpty( message[ i ] ) )
				{
					continue;
				}

				// Each non-empty message opens its own common window. Only the last one carries
				// _on_end, which is called when that window closes.
				MenuCommonUI.WindowParam param = null;
				
				// メッセージが最後尾のとき、決定ボタンで呼び出し元に戻る。
				if( i == message_size - 1 )
				{
					param = new MenuCommonUI.WindowParam();
					param.on_closed_window = _on_end;
				}

				MenuCommonUI.ShowWindow( MenuCommonUI.WindowType.Common, message_n, param );

				is_show_message = true;

				// The flag is cleared whenever at least one message is shown.
				PlayDataManager.QuestStatus.IsShowTodoMessageFlag = false;
			}
		}

		// Todoメッセージがないとき
		if( ! is_show_message )
		{
			// With nothing shown, the continuation runs at once, so the caller still gets _on_end.
			_on_end();
		}
	}

	// リクエストを予約
	public static void ReserveRequest(GDDQuestStatus.RequestInfo.Type _type, GDSQuestConfig.QuestBase _quest) {
		// Reserving a request also stops save flushing. Request and the internal RequestUpdate
		// turn it back on when they finish.
		PlayDataManager.QuestStatus.AddRequest(_type, _quest);
		// データ更新時、ここで保存禁止
		SaveData.DisableFlush();
	}
	
	public static void ReserveRequest(GDDQuestStatus.RequestInfo.Type _type, uint _id) {
		// An unknown id is passed on as a null quest.
		ReserveRequest(_type, GameDataManager.QuestConfig.SearchQuestConfig(_id));
	}
	
	// リクエストの予約個数を所得
	public static int GetReserveRequestNum() {
		return PlayDataManager.QuestStatus.RequestList.Length;
	}
	// リクエストの予約個数を指定タイプから所得
	public static int GetReserveRequestNum(GDDQuestStatus.RequestInfo.Type _type) {
		int c = 0;
		GDDQuestStatus.RequestInfo[] rq = PlayDataManager.QuestStatus.RequestList;
		
		foreach(GDDQuestStatus.RequestInfo r in rq)	{
			// Null entries are skipped, and only the given type is counted.
			if (r != null && r.type == _type) c++;
		}
		return c;
	}
	
	// 予約中の受諾リクエスト送信
	public static IEnumerator RequestAccept(Action<bool> _on_response) {
		GDSQuestConfig.QuestBase[] quest = PlayDataManager.QuestStatus.GetRequestArray(GDDQuestStatus.RequestInfo.Type.Receive);
		// Sends every reserved receive request. The iterator is returned directly, so nothing runs
		// until the caller steps it.
		return RequestAccept(GDDQuestStatus.RequestInfo.Type.Receive, quest, _on_response);
	}
	public static IEnumerator RequestAccept(uint _id, Action<bool> _on_response) {
		GDSQuestConfig.QuestBase[] quest = new GDSQuestConfig.QuestBase[]{GameDataManager.QuestConfig.SearchQuestConfig(_id)};
		// Type None sends a single quest and removes no reserved request afterwards.
		IEnumerator itr = RequestAccept(GDDQuestStatus.RequestInfo.Type.None, quest, _on_response);
		while(itr.MoveNext()) {
			yield return null;
		}
	}
	
	// 予約中の受諾リクエスト送信（内部用）
	private static IEnumerator RequestAccept(GDDQuestStatus.RequestInfo.Type _type, GDSQuestConfig.QuestBase[] _quest_list, Action<bool> _on_response) {
		// 各クエスト毎の処理
		Func<GDSQuestConfig.QuestBase, Action<bool>, IEnumerator> on_request =
			delegate(GDSQuestConfig.QuestBase x, Action<bool> res) {
				// トラッキングデータの更新
				// 受付処理
				Net.QuestStoredAction.RequestParam_quest_receive param = new Net.QuestStoredAction.RequestParam_quest_receive();
				// Parameters are built when the iterator is created, and Request creates all
				// iterators before running any.
				GnUtil.BuildQuestReceiveParam(x, ref param);

				IEnumerator receive_itr = null;

				// Random-category quests are received together with a quest update built for that
				// one quest. Other quests use the plain receive call.
				if (x.category != GDSQuestConfig.CATEGORY.RANDOM) {
					receive_itr = MenuGameDataUtil.QuestReceive(param, delegate(bool y) {
						res(y);
					});
				}
				else {
					Net.QuestStoredAction.RequestParam_quest_update[] param_u = null;
					GnUtil.BuildQuestUpdateParam(new GDSQuestConfig.QuestBase[]{ x }, ref param_u, false);

					receive_itr = MenuGameDataUtil.QuestReceiveUpdate(param, param_u,
						                                delegate(bool y) {
							res(y);
						});
				}

				return receive_itr;
			};
		
		// リクエスト処理
		IEnumerator itr = Request(_type, _quest_list, on_request, _on_response);
		while(itr.MoveNext()) {
			yield return null;
		}
	}

	// 予約中の達成リクエスト送信
	public static IEnumerator RequestComplete(Action<bool> _on_response) {
		GDSQuestConfig.QuestBase[] quest = PlayDataManager.QuestStatus.GetRequestArray(GDDQuestStatus.RequestInfo.Type.Complete);
		return RequestComplete(GDDQuestStatus.RequestInfo.Type.Complete, quest, _on_response);
	}
	
	public static IEnumerator RequestComplete(uint _id, Action<bool> _on_response) {
		GDSQuestConfig.QuestBase[] quest = new GDSQuestConfig.QuestBase[]{GameDataManager.QuestConfig.SearchQuestConfig(_id)};
		IEnumerator itr = RequestComplete(GDDQuestStatus.RequestInfo.Type.None, quest, _on_response);
		while(itr.MoveNext()) {
			yield return null;
		}
	}
	
	// 予約中の達成リクエスト送信（内部用）
	public static IEnumerator RequestComplete(GDDQuestStatus.RequestInfo.Type _type, GDSQuestConfig.QuestBase[] _quest_list, Action<bool> _on_response) {
		// A null or empty list reports success at once, without touching flushing or the request
		// list.
		if (_quest_list == null || _quest_list.Length <= 0) {
			_on_response(true);
			yield break;
		}
		
		// 各クエスト毎の処理
		Func<GDSQuestConfig.QuestBase, Action<bool>, IEnumerator> on_request =
			delegate(GDSQuestConfig.QuestBase x, Action<bool> res) {
				Net.QuestStoredAction.RequestParam_quest_complete param = new Net.QuestStoredAction.RequestParam_quest_complete();
				GnUtil.BuildQuestCompleteParam(x, ref param);
				
				// The base map of the quest's map is sent with the completion request.
				uint g_map_id = GDSMapConfig.GetMapBaseID(x.map_id);
				// トラッキングデータの更新 + 達成リクエスト
				return MenuGameDataUtil.QuestComplete(x, param, g_map_id, delegate(bool y) {
					res(y);
				});
			};
		
		// 受注登録リクエスト
		IEnumerator itr = Request(_type, _quest_list, on_request, _on_response);
		while(itr.MoveNext()) {
			yield return null;
		}
		
		// After completion, reserved update requests for these quests are dropped whatever the
		// result, and the gold display is refreshed.
		foreach(GDSQuestConfig.QuestBase quest in _quest_list) {
			if (quest == null) continue;
			PlayDataManager.QuestStatus.RemoveRequest(GDDQuestStatus.RequestInfo.Type.Update, quest.id);
		}

		MenuMainStatus.UpdateGold( PlayDataManager.PlayerData.Money );
	}
	
	// 予約中の更新
	public static IEnumerator RequestUpdate() {
		// Runs only when update requests are reserved. If sending fails, the game returns to the
		// title.
		if (QuestUtil.GetReserveRequestNum(GDDQuestStatus.RequestInfo.Type.Update) > 0) {
			bool response = true;
			IEnumerator itr = RequestUpdate(delegate(bool x) {
				response = x;
			});
			
			while(itr.MoveNext()) {
				yield return null;
			}
			
			// 更新失敗時
			if (!response) {
				IEnumerator itr_return = MenuGameDataUtil.ReturnToTitle();
				
				while(itr_return.MoveNext()) {
					yield return null;
				}
			}
		}
	}
	
	// クエストＡＰＩ発行
	
	// 予約中の更新
	public static IEnumerator RequestUpdate(Action<bool> _on_response, bool _cancel=false) {
		// _cancel sends the reserved retire requests instead of the update requests.
		GDDQuestStatus.RequestInfo.Type type = _cancel ? GDDQuestStatus.RequestInfo.Type.Retire : GDDQuestStatus.RequestInfo.Type.Update;
		System.Collections.Generic.List<GDSQuestConfig.QuestBase> request_list = new System.Collections.Generic.List<GDSQuestConfig.QuestBase>(
			PlayDataManager.QuestStatus.GetRequestArray(type));
		
		IEnumerator itr = RequestUpdate(request_list.ToArray(), _on_response, type);
		while(itr.MoveNext()) {
			yield return null;
		}
	}

	// 特定のクエストの予約中リクエスト送信
	public static IEnumerator RequestUpdate(uint _quest_id, Action<bool> _on_response, bool _cancel=false)
	{
		GDDQuestStatus.RequestInfo.Type req_type
			= _cancel ? GDDQuestStatus.RequestInfo.Type.Retire
			: GDDQuestStatus.RequestInfo.Type.Update;
		
		// Wraps one quest in an array. An unknown id gives a null entry, which the internal
		// routine skips.
		GDSQuestConfig.QuestBase[] reqest = new GDSQuestConfig.QuestBase[]{GameDataManager.QuestConfig.SearchQuestConfig(_quest_id)};
		
		IEnumerator itr = RequestUpdate(reqest, _on_response, req_type);
		while(itr.MoveNext()) {
			yield return null;
		}
	}

	// 予約中の更新（内部用）
	private static IEnumerator RequestUpdate(GDSQuestConfig.QuestBase[] _quest_list, Action<bool> _on_response, GDDQuestStatus.RequestInfo.Type req_type) {
		// When quest update requests are disabled, this reports success and leaves flushing and
		// the reserved requests as they are.
		if (!PlayDataManager.IsEnableQuestUpdateRequest) {
			_on_response(true);
			yield break;
		}
		
		// An empty list reports success and re-enables flushing.
		if (_quest_list.Length <= 0) {
			_on_response(true);
			// フラッシュを再開＆全部終わったので保存指示
			SaveData.EnableFlush();
			yield break;
		}

		bool is_cancel = req_type == GDDQuestStatus.RequestInfo.Type.Retire;

		// 当該クエストがない場合は受諾中のクエストを除く
		List<GDSQuestConfig.QuestBase> req_que_list = new List<GDSQuestConfig.QuestBase>();
		foreach (GDSQuestConfig.QuestBase q in _quest_list) {
			if (q == null) continue;
			// Updates are sent only for quests that are still active, while retire requests keep
			// every non-null quest.
			if (!is_cancel && PlayDataManager.QuestStatus.SearchActiveStatus(q.id) == null) continue;
			req_que_list.Add(q);
		}
		
		// If every quest was filtered out, this removes the reserved requests, enables flush and
		// returns success.
		if (req_que_list.Count <= 0) {
			PlayDataManager.QuestStatus.RemoveRequest(req_type);
			_on_response(true);
			SaveData.EnableFlush();
			yield break;
		}

		// リクエストとレスポンスを並列
		bool is_end_a = false; // 遅延ローカル変数にしていたので、新規部分は後追加なので新たな変数で対応
		bool is_end_b = false; // 遅延ローカル変数にしていたので、新規部分は後追加なので新たな変数で対応
		bool is_ok_a = true;
		bool is_ok_b = true;
		bool is_ok = true;

		// クエストタイプに応じてドキュメント分割
		List<GDSQuestConfig.QuestBase> req_que_list_nm = new List<GDSQuestConfig.QuestBase>();
		List<GDSQuestConfig.QuestBase> req_que_list_ph = new List<GDSQuestConfig.QuestBase>();
		foreach (GDSQuestConfig.QuestBase req_que in req_que_list) {
			// Random-category quests go through the quest update call and all others through the
			// phase update call, so the two groups are sent as separate requests.
			if (req_que.category == GDSQuestConfig.CATEGORY.RANDOM) {
				req_que_list_nm.Add(req_que);
			} else {
				req_que_list_ph.Add(req_que);
			}
		}
		GDSQuestConfig.QuestBase[] req_que_nm = req_que_list_nm.ToArray();
		GDSQuestConfig.QuestBase[] req_que_ph = req_que_list_ph.ToArray();

		// リクエスト用トラッキングデータの作成
		Net.QuestStoredAction.RequestParam_quest_update[] req_qu = null;
		Net.QuestStoredAction.RequestParam_quest_phase_update[] req_ph = null;
		GnUtil.BuildQuestUpdateParam(req_que_nm, ref req_qu, is_cancel);
		GnUtil.BuildQuestUpdatePhaseParam(req_que_ph, ref req_ph, is_cancel);

		IEnumerator itr_resp_nm = null;
		// An empty group counts as already finished and successful, so the wait below depends only
		// on the other group.
		if (req_qu == null || req_qu.Length <= 0) {
			( (System.Action)( () => {
				is_end_a = true;
				is_ok_a = true;
			} ))();
		} else {
			itr_resp_nm = MenuGameDataUtil.QuestUpdate(req_qu,
			    delegate(bool x) {
				is_ok_a &= x;
				is_end_a = true;
		        });
		}
		IEnumerator itr_resp_ph = null;
		if (req_ph == null || req_ph.Length <= 0) {
			( (System.Action)( () => {
				is_end_b = true;
				is_ok_b = true;
			} ))();
		} else {
			itr_resp_ph = MenuGameDataUtil.QuestUpdate(req_ph,
			    delegate(bool x) {
				is_ok_b &= x;
				is_end_b = true;
			});
		}
		// Both request iterators are stepped in the same frame until each has called back, so the
		// two groups run side by side.
		while (!is_end_a || !is_end_b)
		{
			if (itr_resp_nm != null) itr_resp_nm.MoveNext();
			if (itr_resp_ph != null) itr_resp_ph.MoveNext();
			yield return null;
		}

		// Reserved requests of this type are removed only when both groups succeeded. Flushing is
		// re-enabled either way.
		is_ok = is_ok_a & is_ok_b;
		
		if (is_ok) {
			PlayDataManager.QuestStatus.RemoveRequest(req_type);
		}
		
		if( _on_response != null ) {
			_on_response(is_ok);
		}
		
		// フラッシュを再開＆全部終わったので保存指示
		SaveData.EnableFlush();
	}

	// リクエスト送信共通処理
	private static IEnumerator Request(GDDQuestStatus.RequestInfo.Type _type, GDSQuestConfig.QuestBase[] _quest_list, Func<GDSQuestConfig.QuestBase, Action<bool>, IEnumerator> _on_request, Action<bool> _on_response) {
		// response starts true and each quest's callback ANDs into it, so one failure fails the
		// whole call.
		bool response = true;
		int req_num = _quest_list.Length;

		// 各クエストのリクエストを生成
		IEnumerator[] itr_list = new IEnumerator[req_num];
		// All iterators are created first, then run one after another; each quest starts only when
		// the previous one has finished.
		for (int i = 0; i < req_num; i++) {
			itr_list[i] = _on_request(_quest_list[i], delegate(bool x) {
				response &= x;
			});
		}

		// 順番に実行
		for (int i = 0; i < req_num; i++) {
			while (itr_list[i].MoveNext()) {
				yield return null;
			}
		}

		// Type None means the quests did not come from the reserved list, so nothing is removed.
		if (response && _type != GDDQuestStatus.RequestInfo.Type.None) {
			PlayDataManager.QuestStatus.RemoveRequest(_type);
		}

		if (_on_response != null) {
			_on_response(response);
		}

		// フラッシュを再開＆全部終わったので保存指示
		SaveData.EnableFlush();
	}
	
	// 条件アイテム取得
	public static IEnumerator GetConditionItem(MenuTalk.ItemResult[] _itm, Action<bool> _on_response) {
		// An empty item list reports success immediately.
		if (_itm == null || _itm.Length <= 0) {
			_on_response(true);
			yield break;
		}
		
		bool is_ok = true;
		
		foreach (MenuTalk.ItemResult itm in _itm) {
			if (itm == null) continue;
			
			Net.ActionTask net_task = new Net.ActionTask();
			Net.ItemStoredAction.RequestParam_get_condition_item param =
				new Net.ItemStoredAction.RequestParam_get_condition_item();
			// The item id is sent as its decimal string.
			param.item_inf.item_cd = "" + itm.item_id;
			param.item_inf.num = itm.val;
			
			// Each item is a separate network task, awaited before the next one is registered. The
			// overall result is the AND of all responses.
			int task_id = NetTask.Regist(
				Net.ActionApi.ItemStored_get_condition_item(param),
				new NetTask.GameDataType[]{NetTask.GameDataType.ConditionStore});
			
			while(!NetTask.IsDone(task_id)) {
				yield return null;
			}
			
			Net.ItemStoredAction.ResponseParam_get_condition_item response =
				Net.ActionApi.ItemStored_get_condition_itemResponse( NetTask.GetResult(task_id) );
			is_ok &= response.is_ok;
			
			NetTask.Unregist(task_id);
		}
		
		if (_on_response != null) {
			_on_response(is_ok);
		}
	}

	/// <summary>
	/// 達成チェック情報の更新
	/// </summary>
	public static IEnumerator CheckUpdatablePhase( System.Action<GDSQuestConfig.UpdateData[]> _on_end, bool _skip_sync=false )
	{

		//-------------------------------------------------------
		// 達成状況をチェックして、フェーズ切り替え可能なクエストを取得
		// これは目的の判定もあるので、リクエストを投げる前にやる
		//--------------------
		GDSQuestConfig.UpdateData[] dummy = null;	
		// The first pass only checks: it finds quests with completed update purposes without
		// applying the phase update, and ends with a null result when there are none.
		uint[] update_list = QuestUtil.GetUpdatableQuest(true, ref dummy);
		if (update_list == null || update_list.Length <= 0)
		{
			if (_on_end != null) {
				_on_end( null );
			}

			yield break;
		}

		//-------------------------------------------------------
		// 達成状況を全部チェックして、フェーズ更新リクエストを送信
		//--------------------
		if( !_skip_sync ){
			// Syncs those quests' status with the server unless _skip_sync is set, waiting for the
			// task to finish.
			int task_id = MenuGameDataUtil.SyncQuestStatus(update_list);
			while (!NetTask.IsDone(task_id))
			{
				yield return null;
			}
		}

		//-------------------------------------------------------
		// フェーズ更新
		//--------------------
		GDSQuestConfig.UpdateData[] upd_data = null;	
		// The second pass applies the phase update and returns the quests that actually cleared,
		// which can differ from the first list.
		update_list = QuestUtil.GetUpdatableQuest(false, ref upd_data);
		int uq_num = update_list == null ? 0 : update_list.Length;

		if( 0 < uq_num )
		{
			// クエストＩＤ⇒クエストIFとしてクエストアップデート用のリクエストを送信
			GDSQuestConfig.QuestBase[] quest_list = new GDSQuestConfig.QuestBase[ uq_num ];
			for( int i = 0; i < uq_num; i++ ) quest_list[ i ] = GameDataManager.QuestConfig.SearchQuestConfig( update_list[ i ] );

			bool is_end = false, is_ok = false;
			// Sends the update for those quests through the internal routine, stepping it each
			// frame until it calls back.
			IEnumerator itr = QuestUtil.RequestUpdate(
				quest_list, 
				delegate(bool x)
			{
				is_end = true;
				is_ok = x;
			}
				,GDDQuestStatus.RequestInfo.Type.Update );
			
			while( !is_end ) {
				itr.MoveNext();
				yield return null;
			}

			if( ! is_ok ){
				// On failure, the coroutine keeps stepping the return-to-title iterator every
				// frame and never reaches _on_end.
				IEnumerator itr_rtn = MenuGameDataUtil.ReturnToTitle(); 
				while( true ){
					itr_rtn.MoveNext();
					yield return null;
				}
			}
		}

		//-------------------------------------------------------
		// 終了処理
		//--------------------
		if( _on_end != null ) {
			// The caller receives the update data from the second pass, which can be null.
			_on_end( upd_data );
		}
		
	}

	/// <summary>
	/// 進行中クエストの内、クリア済みになっているものをリストアップ
	/// とともに、クエストごとの達成済みかのフラグを更新
	/// </summary>
	private static uint[] GetUpdatableQuest( bool _check_only, ref GDSQuestConfig.UpdateData[] _upd_data )
	{
		// クリアしたクエストリストを初期化
		List<uint> clqst = new List<uint>();

		// 各クエストの各目的の達成クリア状況を更新
		foreach( GDDQuestStatus.ActiveStatus quest in PlayDataManager.QuestStatus.ActiveStatusList )
		{
			if( quest == null || quest.Quest == null ) continue;
			
			// 箱＝祭祀のクエストでは無い型の場合はキー目的を更新する処理が不要なのでスキップ
			// また暗黙の了解として「ハンター→受集」のみのデータは無い
			GDSQuestConfig.QuestBase quest_dt = quest.Quest;
			// Only hunt, obtain-hunt and production quests have their key purpose progress
			// refreshed and their phase advanced here.
			if( quest_dt.type != GDSQuestConfig.TYPE.HUNT && quest_dt.type != GDSQuestConfig.TYPE.OBTAIN_HUNT && quest_dt.type != GDSQuestConfig.TYPE.PRODUCT ) continue;
			
			// 箱＝祭祀のクエストの場合はひとまず現在のＤＢの値を読み込む
			if( quest_dt.type == GDSQuestConfig.TYPE.PRODUCT ) {
				for (int i = 0; i < quest_dt.GetKeyPurposeNum( quest.key_pps_set_idx ); ++i) {
					GDSQuestConfig.Purpose kp = quest_dt.GetKeyPurpose(quest.key_pps_set_idx, i);
					if (kp != null) {
						// Production counts come from current item amounts and are capped at 255
						// to fit the byte counter, so 300 items store 255.
						int cnt = GDSQuestConfig.CheckProductNum(kp.item_id);
						quest.SetKeyCount((byte) Mathf.Min(cnt, 255), i);						
					}
				} // end for
			}


			// CheckにないのでExecのほうで書いた処理を転記
			if( quest.IsClearCurKeyPurposeAll ) {
				// When all current key purposes are clear, phases are scanned from last to first.
				// The first one with a hunt, obtain-hunt or production purpose and a number above
				// the current phase becomes the new phase. With phases 1, 2 and 3, current phase 1
				// and hunt purposes in 2 and 3, the quest jumps to 3.
				for( int pno = quest_dt.GetPhaseNum() - 1; 0 <= pno; --pno ) {
				
					bool is_phk = false;
					
					GDSQuestConfig.Phase ph_dt = quest_dt.GetPhase( pno );
					if( ph_dt != null ) {
						for( int j = 0, n = ph_dt.PurposeCnt; j < n; ++j ) {
							GDSQuestConfig.Purpose pp_dt = ph_dt.GetPurpose( j );
							if( pp_dt != null ) {
								if( pp_dt.type == GDSQuestConfig.PPS_TYPE.HUNT || pp_dt.type == GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT || pp_dt.type == GDSQuestConfig.PPS_TYPE.PRODUCT ) {
									if( quest.phase_no < ph_dt.no ) {
										// カレントフェーズ登録情報を一旦削除
										GDSQuestConfig.DeleteCurrentPhaseEvent( quest_dt.id );

										// フェーズを先に進める。ストゥア＆ステータスに投げる前のローカル設定＝更新は別で起きるからここで行う
										GDDQuestStatus.BaseStatus st = PlayDataManager.QuestStatus.GetBaseStatus( quest_dt.id );
										// The phase is advanced locally before anything is sent,
										// and every purpose of the new phase is then marked as set
										// up in the active status.
										st.PhaseNo = ph_dt.no;

										// さらにキー目的全部設定
										quest.SetupPurposeClear( (byte) ph_dt.PurposeCnt, ph_dt.no );

										is_phk = true;
										break;
									}
								}
							}
						}
					}
					
					if( is_phk ) break;
					
				}
			}
		}
		// foreach（各クエストの各目的の達成クリア状況を更新） end


		// パラメータ設定（フェーズ更新に必要なのは目的の中でも箱＝祭祀だけ、でローカルで目的更新したので
		//　渡すのはユーザーがアップデートしたやつだけで十分な関数を用意した
		if( _check_only ) {
			// Both passes change the local state above; _check_only only chooses between searching
			// the UPDATE data and applying it.
			_upd_data = GameDataManager.QuestConfig.SearchUpdatePhase( GDSQuestConfig.PPS_TYPE.UPDATE );
		}else{
			_upd_data = GameDataManager.QuestConfig.UpdatePhase( GDSQuestConfig.PPS_TYPE.UPDATE );
		}

		// No update data gives null, which CheckUpdatablePhase treats like an empty list.
		if( _upd_data == null ) return null;
		foreach( GDSQuestConfig.UpdateData qst in _upd_data ) {
			if( qst != null && qst.is_clear ) {
				// Only cleared entries are returned, each quest id once.
				if( ! clqst.Contains( qst.quest.id ) ) clqst.Add( qst.quest.id );
			}
		}

		// クエストＩＤのリストを返す
		return clqst.ToArray();
	}

}
