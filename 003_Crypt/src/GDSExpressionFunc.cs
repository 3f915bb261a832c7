/*
 * Exposes game state to the GDSExpression script evaluator through methods that all take the same
 * three parameters: a result slot, an argument count and an argument array. Each method reads its
 * inputs from _argv, usually only after checking _argc, then queries the static PlayDataManager
 * stores (flags, quests, inventory, player, dungeon and phase status) or the Unity scene. It
 * writes one bool, int or uint into _return through SetValue. Missing arguments mostly yield false
 * or 0 instead of throwing. The class keeps no state of its own, so calls can come in any order.
 */
using System;
using UnityEngine;
using Common;


//--------------------------------------------------------
// GDSプログラム用処理メソッドクラス
//--------------------------------------------------------
public class GDSExpressionFunc
{
	//----------------------------
	// メソッド
	//----------------------------
	public GDSExpressionFunc()
	{
	}
	// グローバルビットフラグ取得
	public void GetGlobalBitFlag(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// The first argument is read as an unsigned CRC key; with no arguments the result stays
		// false, and false is also passed as the second argument of the lookup.
		bool flg = false;
		if(_argc > 0) {
			flg = PlayDataManager.FlagStatus.GetGlobalBitFlagByCRC(_argv[0].GetValueU32(), false);
		}
		_return.SetValue(flg);
	}
	// グローバルINTフラグ取得
	public void GetGlobalIntFlag(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// Same pattern as the bit flag, but the result is an int and 0 is both the no-argument
		// result and the value passed as the lookup's second argument.
		int num = 0;
		if(_argc > 0) {
			num = PlayDataManager.FlagStatus.GetGlobalIntFlagByCRC(_argv[0].GetValueU32(), 0);
		}
		_return.SetValue(num);
	}
	// ローカルビットフラグ取得
	public void GetLocalBitFlag(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		bool flg = false;
		if(_argc > 0) {
			flg = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(_argv[0].GetValueU32(), false);
		}
		_return.SetValue(flg);
	}
	// Public/Local共通のビットフラグ取得
	public void GetBitFlag(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		bool flg = false;
		if(_argc > 0) {
			flg = PlayDataManager.FlagStatus.GetBitFlagByCRC(_argv[0].GetValueU32(), false);
		}
		_return.SetValue(flg);
	}
	// クエスト進捗値取得
	public void GetQuestPhase(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// The result stays 0 both when no argument is given and when GetBaseStatus returns null,
		// so a script cannot tell an unknown quest from one at phase 0.
		uint phase = 0;
		if(_argc > 0) {
			uint	crc = _argv[0].GetValueU32();
			GDDQuestStatus.BaseStatus		base_status = PlayDataManager.QuestStatus.GetBaseStatus(crc);
			if(base_status != null) {
				phase = base_status.PhaseNo;
			}
		}
		_return.SetValue(phase);
	}
	// 内因／外因発生状況の取得
	public void IsClearPurpose(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		bool is_clear = false;
		// Needs three arguments (quest id, phase, purpose number); with fewer, or when the quest
		// is not active, the result is false.
		if(_argc >= 3) {
			uint						quest_id    = _argv[0].GetValueU32();
			int							phase       = _argv[1].GetValueS32();
			int							purpose_no  = _argv[2].GetValueS32();
			GDDQuestStatus.ActiveStatus	active_status = PlayDataManager.QuestStatus.SearchActiveStatus(quest_id);
			if(active_status != null) {
				// If the active quest is at phase 3, asking about phase 2 gives true whatever the
				// purpose, phase 3 gives the result of GetPurposeClear(purpose_no), and phase 4
				// gives false.
				is_clear = ((phase < active_status.phase_no) || ((phase == active_status.phase_no) && active_status.GetPurposeClear(purpose_no)));
			}
		}
		_return.SetValue(is_clear);
	}
	// クエスト進行中チェック
	public void IsActiveQuest(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		bool is_active = false;
		if(_argc > 0) {
			// True only while the quest has an active status.
			is_active = (PlayDataManager.QuestStatus.SearchActiveStatus(_argv[0].GetValueU32()) != null);
		}
		_return.SetValue(is_active);
	}
	// アクティブクエストでの内因／外因の達成必要数の取得
	public void GetPurposeCount(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		int count = 0;
		// Needs two arguments: the quest id and the signed index passed to GetKeyCount; a quest
		// without an active status gives 0.
		if(_argc >= 2) {
			GDDQuestStatus.ActiveStatus	active_status = PlayDataManager.QuestStatus.SearchActiveStatus(_argv[0].GetValueU32());
			if(active_status != null) {
				count = active_status.GetKeyCount(_argv[1].GetValueS32());
			}
		}
		_return.SetValue(count);
	}
	// 所持アイテムの取得
	public void GetItemNum(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		uint	num = 0;
		if(_argc > 0) {
			uint	crc = _argv[0].GetValueU32();
			// The inventory count is returned as a uint; with no argument it is 0.
			num = PlayDataManager.InventoryStatus.GetItemNum(crc);
		}
		_return.SetValue(num);
	}

	// パーティ人数の取得
	public void GetPartyNum(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// Ignores its arguments and returns the whole party size, slot 0 included.
		_return.SetValue(PlayDataManager.PlayerData.PartyNum);
	}

//--------------------------------------------------------
// ギルドシーン用
//--------------------------------------------------------
	// 名声レベルの取得
	public void GetFameLv(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// FameLv is cast to int so the script receives an int value.
		_return.SetValue((int)PlayDataManager.PlayerData.PlayerStatus.FameLv);
	}


//--------------------------------------------------------
// お屋敷シーン用
//--------------------------------------------------------
	// 人気レベルの取得
	public void GetPopularLv( GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv )
	{
		byte	lv = 0;
		if(_argc > 0) {
			// The argument is passed as an unsigned value to GetPopularLv, and the byte result is
			// widened to int; no argument gives 0.
			lv = PlayDataManager.PlayerData.GetPopularLv(_argv[0].GetValueU32());
		}
		_return.SetValue((int)lv);
	}
	// 職業レベルの取得
	public void GetJobLv(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		byte	lv = 0;
		// With an argument it reads one JobLv entry by index; with none it goes to the else branch
		// and returns the highest job level instead.
		if(_argc > 0) {
			uint	idx = _argv[0].GetValueU32();
			// idx comes straight from the script; one outside JobLv gives 0.
			if(idx < PlayDataManager.PlayerData.PlayerStatus.JobLv.Length) {
				lv = PlayDataManager.PlayerData.PlayerStatus.JobLv[idx];
			}
		}
		else {
			lv = PlayDataManager.PlayerData.PlayerStatus.HighestJobLv;			// 「よっつめの扉」用に職業レベルを最大に返す
		}
		_return.SetValue((int)lv);
	}
	// 職業レベルの取得
	public void GetJobLvByIdx(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// Unlike GetJobLv, a call without arguments returns before SetValue, so _return keeps
		// whatever value it held before the call.
		if(_argc <= 0) {
			return;
		}

		int lv = 0;
		// The index is read as signed, so a negative value fails the range check and the result is
		// 0.
		int arg = _argv[0].GetValueS32();
		// arg is compared with the JobLv bounds.
		if(arg >= 0 && arg < PlayDataManager.PlayerData.PlayerStatus.JobLv.Length) {
			lv = PlayDataManager.PlayerData.PlayerStatus.JobLv[arg];
		}
		_return.SetValue(lv);
	}
	// 採取レベルの取得
	public void GetGatherLv(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		byte	lv = 0;
		if(_argc > 0) {
			// The argument is cast to PickingType and true is passed as the second argument;
			// without arguments the highest gather level is returned instead.
			lv =  PlayDataManager.PlayerData.PlayerStatus.GetGatherLv((PickingManager.PickingType)((int)_argv[0].GetValueU32()), true);
		}
		else {
			lv = PlayDataManager.PlayerData.PlayerStatus.HighestGatherLv;
		}
		_return.SetValue((int)lv);
	}
	// 採取レベル取得(インデックス指定)
	public void GetGatherLvByIdx(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		byte lv = 0;
		// With no argument this returns without setting _return; otherwise it does the same lookup
		// as GetGatherLv's one-argument branch.
		if(_argc <= 0) {
			return;
		}
		lv =  PlayDataManager.PlayerData.PlayerStatus.GetGatherLv((PickingManager.PickingType)((int)_argv[0].GetValueU32()), true);
		_return.SetValue((int)lv);
	}
	// 錬金レベルの取得
	public void GetMakeLv(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		byte	lv = 0;
		if(_argc > 0) {
			// Same shape as GetGatherLv, with the argument cast to MakeType and read through
			// GetCreateLv.
			lv =  PlayDataManager.PlayerData.PlayerStatus.GetCreateLv(((PuzzleManager.MakeType)((int)_argv[0].GetValueU32())), true);
		}
		else {
			lv = PlayDataManager.PlayerData.PlayerStatus.HighestCreateLv;
		}
		_return.SetValue((int)lv);
	}
	// 錬金レベル取得(インデックス指定)
	public void GetMakeLvByIdx(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		byte lv = 0;
		// With no argument _return is left unset, as in GetGatherLvByIdx.
		if(_argc <= 0) {
			return;
		}
		lv =  PlayDataManager.PlayerData.PlayerStatus.GetCreateLv(((PuzzleManager.MakeType)((int)_argv[0].GetValueU32())), true);
		_return.SetValue((int)lv);
	}
	// 錬金石ランクの取得
	public void GetStoneRank(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// StoneLv is widened to int before being returned.
		_return.SetValue((int)PlayDataManager.PlayerData.StoneLv);
	}

//--------------------------for lucky monster---------------------------
	public void IsClearDungeonRank(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		bool ret = false;

		if(_argc >= 1){
			DungeonState ds = PlayDataManager.DungeonStatus.GetDungeonState(_argv[0].GetValueU32());
			if(ds != null)
			{
				// Only rank 1 is checked, and the result is true only when the dungeon state
				// exists, that rank exists and it has been cleared once.
				DungeonState.Rank rank = ds.SearchRank(1);
				if(rank != null) {
					if( rank.IsClearedOnce ) {
						ret = true;
					}
				}
			}
		}

		_return.SetValue(ret);
	}

	public void IsLuckyMonsterBeginEnable(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// ラッキーモンスターが登場している?
		TownPlaza	plaza = GameObject.FindObjectOfType(typeof(TownPlaza)) as TownPlaza;

		// The Unity object-to-bool conversion gives false both for a missing plaza and for a
		// destroyed one.
		_return.SetValue(plaza ? plaza.IsLuckyMonsterBeginEnable : false);
	}

	public void IsLuckyMonsterOn(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// The window lasts one hour from __FORTUNE_TIME, and the debug offset is subtracted like
		// extra elapsed time. For a fortune time of 10:00 with no offset, at 10:30 ts is 30
		// minutes, giving true; at 11:00 ts is 0, giving false.
		TimeSpan ts = PlayDataManager.__FORTUNE_TIME + new TimeSpan(1,0,0) - DateTime.Now - DebugParam.LuckyMonsterTimeOfs;

		_return.SetValue(ts.Ticks > 0);
	}
//-------------------------------------------------------------------------


//--------------------------for 受付---------------------------
	public void IsReciveRewardEnable(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		_return.SetValue(PlayDataManager.PlayerData.Reward.IsEnable());
	}
	public void GetLearnedRuneNum(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		uint num = 0;

		// Builds a fresh skill-rune aggregate on every call, skips entries whose item_info is not
		// a RuneInfo, and counts the runes that IsLockSkillRune reports as not locked.
		GDDInventoryAggregate		agg = new GDDInventoryAggregate();
		agg.Make(GDDInventoryAggregate.INVAGG_TYPE.SKILL_RUNE);
		foreach (GDDInventoryAggregate.Data idt in agg.DataList) {
			GDSItemConfig.RuneInfo		rune_info = idt.item_info as GDSItemConfig.RuneInfo;
			if(rune_info == null) {
				continue;
			}
			if( ! MenuUtil.IsLockSkillRune(rune_info)) {
				++ num;
			}
		}
		_return.SetValue(num);
	}

	public void GetPartyNum_NotEventNPC(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		uint num = 0;

		// Starts at 1, so slot 0 is never counted, and members whose PlayerID matches any of the
		// four listed IDs are skipped. With PartyNum 4 and slot 2 holding "100002", slots 1 and 3
		// are counted and the result is 2.
		for(int i = 1;i < PlayDataManager.PlayerData.PartyNum;i++) {
			if(PlayDataManager.PlayerData.PartyStatus[i].PlayerID == "100001" ||
			   PlayDataManager.PlayerData.PartyStatus[i].PlayerID == "100002" ||
			   PlayDataManager.PlayerData.PartyStatus[i].PlayerID == "100003" ||
			   PlayDataManager.PlayerData.PartyStatus[i].PlayerID == "100004") {
			}
			else {
				num++;
			}
		}
		_return.SetValue(num);
	}
	
	/// <summary>
	/// アイテムバンクにあるアイテム数を取得.
	/// </summary>
	/// <param name="_return"></param>
	/// <param name="_argc"></param>
	/// <param name="_argv"></param>
	public void GetItemBankNum(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		uint num = 0;
		// Bank items are the sum of the normal and equipment bank category counts, cast to uint.
		int normal_num = PlayDataManager.InventoryStatus.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.BANK_NORMAL);
		int equip_num = PlayDataManager.InventoryStatus.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.BANK_EQUIP);
		num = (uint)(normal_num + equip_num);
		_return.SetValue(num);
	}
//-------------------------------------------------------------------------


//--------------------------for 亀レース---------------------------
	public void GetTurtleRaceWinNum(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		uint num = 0;

		// Returns the stored turtle race clear count and ignores its arguments.
		num = PlayDataManager.PlayerData.TurtleClearNum;
		_return.SetValue(num);
	}
	public void IsEndTurtleRace(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		_return.SetValue(PlayDataManager.PlayerData.Turtle.IsEndRace());
	}
//-------------------------------------------------------------------------

//--------------------------for for beta---------------------------
	public void IsAppearDifferentDungeon(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		// Always returns false without reading its arguments.
		_return.SetValue(false);
	}
//-------------------------------------------------------------------------

//--------------------------for for girl helper---------------------------
	public void GetCompOrMergeNum(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		uint num = 0;

		// The composition or merge count is cast from the player data call to uint.
		num = (uint)PlayDataManager.PlayerData.GetCompoMakeNum();
		_return.SetValue(num);
	}
//-------------------------------------------------------------------------


//--------------------------for for landscape helper---------------------------
	public void IsChangedJob(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		bool	isEvent = false;
		// A null JobLv leaves the result false.
		if( PlayDataManager.PlayerData.PlayerStatus.JobLv != null ) {
			byte changed_num = 0;
		   
		    int   jobCnt = PlayDataManager.PlayerData.PlayerStatus.JobLv.Length;
		    // job starts at SOLDIER and is incremented once per pass, so the jobs checked follow
		    // the enum's declaration order.
		    GameDataCommon.JOB    job = GameDataCommon.JOB.SOLDIER;
		    
		    // Checks at most the first four jobs starting at SOLDIER, in enum order, and never
		    // more than JobLv holds. True as soon as two of them report a job change.
		    for (int i = 0; i < 4; i++) {
		      if (i >= jobCnt)
		        break;
		      
		      bool flg = PlayDataManager.PlayerData.IsJobChanged(job);
		      if (flg) {
		        changed_num++;
		        if (changed_num >= 2) {
		          isEvent = true;
		          break;
		        }
		      }
	    	job++;
	   	}
		}
		
		_return.SetValue(isEvent);
	}
//-------------------------------------------------------------------------
	

/////
	public void IsGlobalTimeFlagOver(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv) {
		// Takes three arguments: the time flag's CRC, then hours, then minutes; with fewer the
		// result is false.
		if (_argc < 3) {
			_return.SetValue(false);
			return;
		}
		System.DateTime time = PlayDataManager.FlagStatus.GetGlobalTimeFlagByCRC(_argv[0].GetValueU32());
		// True once the current time reaches the stored time plus the offset. For a stored time of
		// 09:00 with arguments 2 and 30, the deadline is 11:30, and at exactly 11:30 ts is 0,
		// which gives true.
		TimeSpan ts = time + new TimeSpan(_argv[1].GetValueS32(),_argv[2].GetValueS32(),0) - DateTime.Now ;
		_return.SetValue (ts.Ticks <= 0);
	}
//イベントフェーズ値の取得
	public void GetGenericPhaseFlg(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		byte	phase = 0;

		if(_argc > 0) {
			uint	evCrc = _argv[0].GetValueU32();

			// The byte phase is widened to int; with no argument it is 0.
			phase = PlayDataManager.GenericPhaseStatus.GetPhase(evCrc);
		}
		_return.SetValue((int)phase);
	}
//ランダム取得
	public void Random(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		bool	val = false;
		if( _argc >= 1 ){
			// The argument is a probability: 0.25 gives true about a quarter of the time, 1 or
			// more always gives true, and a negative value never does.
			val = UnityEngine.Random.Range(0.0f, 1.0f)<= _argv[0].GetValueF32();
		}
		_return.SetValue(val);
	}
	public void IsCheckDayOfTheWeek(GDSExpression.Value _return, int _argc, GDSExpression.Value[] _argv)
	{
		bool	ret = false;
		// The argument count is taken from the array length. The first argument is a day number,
		// and an optional second bool chooses which GetDayOfWeekWithLoginTime call is made; it
		// defaults to true.
		if( _argv.Length >= 1 ) {
			bool is_login_time = true;
			if (_argv.Length >= 2) {
				is_login_time = _argv [1].GetValueBool ();
			}
			DayOfWeek day_of_week = DayOfWeek.Sunday;
			if (is_login_time) {
				day_of_week = Common.Utility.GetDayOfWeekWithLoginTime (4);
			} else {
				day_of_week = Common.Utility.GetDayOfWeekWithLoginTime (0);
			}
			// Day numbers run from 1 for Sunday to 7 for Saturday, so 3 matches Tuesday; any other
			// number leaves the result false.
			switch(_argv[0].GetValueS32()){
			case 1: ret = day_of_week == DayOfWeek.Sunday;		break;
			case 2: ret = day_of_week == DayOfWeek.Monday;		break;
			case 3: ret = day_of_week == DayOfWeek.Tuesday;		break;
			case 4: ret = day_of_week == DayOfWeek.Wednesday;	break;
			case 5: ret = day_of_week == DayOfWeek.Thursday;	break;
			case 6: ret = day_of_week == DayOfWeek.Friday;		break;
			case 7: ret = day_of_week == DayOfWeek.Saturday;	break;
			}
		}
		_return.SetValue(ret);
	}
}
