/*
 * Saves the running battle into SaveData as tagged key/value entries so it can be resumed, reloads
 * saved resume data, and builds the enemy side of a battle from encounter configuration. Saving
 * writes the flags and setup parameters first. Only once battle play has started does it add
 * per-character state, camera, pending commands, reserved and timed events, roulette and retry
 * state. Enemy creation runs in two stages: CreateEnemyCharaData resolves the encounter list,
 * enemy type, total exp and BGM into fields shared across the partial class. CreateChara then
 * loads each model and parents it under an enemy position slot.
 */
using UnityEngine;
using System;

public partial class BattleManager : MonoBehaviour
{
	void __SaveBattle(){
		// The resume flag is raised before any value is written. Each PushBaseTag is given a full
		// tag path and must be matched by a PopBaseTag before the next group is written.
		m_saveResumeData = true;
		SaveData.SaveValueBool("[Start]", m_startBattlePlay);
		SaveData.SaveValueBool("[Result]", m_startBattleResult);
		SaveData.SaveValueBool("[ThrowDropDice]", m_startThrowDropDice);
		SaveData.SaveValueBool("[EndResultNetwork]", m_endResultNetwork);
		SaveData.SaveValueBool("[EndEnemyNetwork]", m_endEnemyNetwork);
		SaveData.SaveValueBool("[EndQuestNetwork]", m_endQuestNetwork);
		SaveData.SaveValueInt("[PrevDefeatMoney]", m_prevDefeatMoney);
		SaveData.SaveValueBool("[GetResultReward]", m_getResultReward);
		SaveData.SaveValueInt("[DropDiceChanceForce]",(int)m_dropDiceChanceForce);
		SaveData.SaveValueInt("[DropDiceChangeFaceForce]",(int)m_dropDiceChangeFaceForce);
		// A null dice-spot array is written as an empty array, so the key is always present for
		// the loader.
		SaveData.SaveValueUIntArray("[DiceSpots]",m_dropDiceSpots??new uint[0]);
		SaveData.SaveValueInt("[NormalDiceSpot]",m_normalDiceSpot);
		SaveData.SaveValueInt("[DicePlayType]",(int)m_dicePlayType);
		SaveData.SaveValueString("[Map]",MapManager.GetMainMap().name);
		SaveData.SaveValueInt("[CurrentCharaID]", m_currentCharaId);
		SaveData.SaveValueBool("[AttackFerver]",IsAttackFever());
		SaveData.SaveValueInt("[EncountSeed]",m_battle_encount_seed);
		SaveData.SaveValueUInt("[CurrentExp]", PlayDataManager.PlayerData.ProgLvUpStatus.current_exp);
		SaveData.SaveValueInt("[GettingExp]", PlayDataManager.PlayerData.ProgLvUpStatus.getting_exp);
		SaveData.SaveValueUInt("[NextExp]", PlayDataManager.PlayerData.ProgLvUpStatus.exp);
		SaveData.SaveValueInt("[Money]", m_btlResultMoney);

		//s_setupParamの保存
		SaveData.PushBaseTag("[Battle][SetupParam]");
		{
			// The 64-bit encounter id is split into two uints, high half first. For example,
			// 0x0000000100000002 is stored as {1, 2}.
			ulong encount_id = m_encountID;
			uint[] ids = new uint[]{(uint)(encount_id>>32),(uint)encount_id};
			SaveData.SaveValueUIntArray("[EncountId]",ids);
			SaveData.SaveValueInt("[BtlType]",s_setupParam.btl_type);
			SaveData.SaveValueInt("[EnemyType]",s_setupParam.enemy_type);
			SaveData.SaveValueUInt("[BtlAttr]",s_setupParam.btl_attr);
			SaveData.SaveValueInt("[ItemIdx]",s_setupParam.item_idx);
			SaveData.SaveValueBool("[NeedEncountInEvent]",s_setupParam.need_encount_in_event);
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][SetupParam][EnemyInfo]");
		{
			// Length is written as 0 when there is no enemy list, so a reader can loop over Length
			// without a separate null check.
			SaveData.SaveValueInt("[Length]",s_setupParam.encount_enemys!=null?s_setupParam.encount_enemys.Length:0);
			if(s_setupParam.encount_enemys!=null){
				for(int i = 0;i<s_setupParam.encount_enemys.Length;i++){
					var item = s_setupParam.encount_enemys[i];
					// Each enemy gets its own indexed tag, 0 to Length-1, holding its param id and
					// level.
					SaveData.PushBaseTag("[Battle][SetupParam][EnemyInfo]["+i+"]");
					{
						SaveData.SaveValueInt("[EnemyParamId]",item.enemy_param_id);
						SaveData.SaveValueInt("[Lv]",item.lv);
					}
					SaveData.PopBaseTag();
				}
			}
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][SetupParam][SrareItemInfo]");
		{
			SaveData.SaveValueInt("[LotSetNo]",s_setupParam.srare_item_info.lot_set_no);
			SaveData.SaveValueInt("[Kind]",s_setupParam.srare_item_info.kind);
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][SetupParam][RareItemInfo]");
		{
			SaveData.SaveValueInt("[LotSetNo]",s_setupParam.rare_item_info.lot_set_no);
			SaveData.SaveValueInt("[Kind]",s_setupParam.rare_item_info.kind);
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][SetupParam][NormalItemInfo]");
		{
			SaveData.SaveValueInt("[LotSetNo]",s_setupParam.normal_item_info.lot_set_no);
			SaveData.SaveValueInt("[Kind]",s_setupParam.normal_item_info.kind);
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][SetupParam][TsuduraItemInfo]");
		{
			SaveData.SaveValueInt("[ItemId]",s_setupParam.tudura_info.item_id);
			SaveData.SaveValueInt("[Num]",s_setupParam.tudura_info.num);
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][SetupParam][BoostMultiInfo]");
		{
			SaveData.SaveValueInt("[Exp]",s_setupParam.encount_boost.exp);
			SaveData.SaveValueInt("[Gold]",s_setupParam.encount_boost.gold);
			SaveData.SaveValueInt("[Item]",s_setupParam.encount_boost.item);
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][SetupParam][NormalRouletteInfo]");
		{
			// The roulette pattern is stored under the "[Exp]" key. Drop-fever rows are only
			// written when a pattern exists, each row as its own int array keyed "[i][DropFever]".
			// DropFeverLength is absent when drop_fever is null.
			if(s_setupParam.encount_roulette.normal.pattern!=null){
				SaveData.SaveValueIntArray("[Exp]",s_setupParam.encount_roulette.normal.pattern);
				if(s_setupParam.encount_roulette.normal.drop_fever!=null){
					int dropFeverLength = s_setupParam.encount_roulette.normal.drop_fever.Length;
					SaveData.SaveValueInt("[DropFeverLength]",dropFeverLength);
					for(int i = 0;i<dropFeverLength;i++)
						SaveData.SaveValueIntArray("["+i+"][DropFever]",s_setupParam.encount_roulette.normal.drop_fever[i]);
				}
			}
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][SetupParam][CookieRouletteInfo]");
		{
			if(s_setupParam.encount_roulette.cookie.pattern!=null){
				SaveData.SaveValueIntArray("[Exp]",s_setupParam.encount_roulette.cookie.pattern);
				if(s_setupParam.encount_roulette.cookie.drop_fever!=null){
					int dropFeverLength = s_setupParam.encount_roulette.cookie.drop_fever.Length;
					SaveData.SaveValueInt("[DropFeverLength]",dropFeverLength);
					for(int i = 0;i<dropFeverLength;i++)
						SaveData.SaveValueIntArray("["+i+"][DropFever]",s_setupParam.encount_roulette.cookie.drop_fever[i]);
				}
			}
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][SetupParam][DungeonBonusDrop]");
		{
			// Course and rank bonus lengths and entries are written only for the arrays that
			// exist. A missing array leaves its length key unwritten.
			if(s_setupParam.encount_bonus_drop!=null){
				if(s_setupParam.encount_bonus_drop.CourceClearBonus!=null){
					SaveData.SaveValueInt("[CourseBonusLength]",s_setupParam.encount_bonus_drop.CourceClearBonus.Length);
					var i = 0;
					foreach(var item in s_setupParam.encount_bonus_drop.CourceClearBonus){
						SaveData.SaveValueUInt("[CourseBonus]["+i+"][ItemID]",item.item_id);
						SaveData.SaveValueUInt("[CourseBonus]["+i+"][ItemNum]",item.item_num);
						i++;
					}
				}
				if(s_setupParam.encount_bonus_drop.RankClearBonus!=null){
					SaveData.SaveValueInt("[RankBonusLength]",s_setupParam.encount_bonus_drop.RankClearBonus.Length);
					var i = 0;
					foreach(var item in s_setupParam.encount_bonus_drop.RankClearBonus){
						SaveData.SaveValueUInt("[RankBonus]["+i+"][ItemID]",item.item_id);
						SaveData.SaveValueUInt("[RankBonus]["+i+"][ItemNum]",item.item_num);
						i++;
					}
				}
			}
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][Dungeon]");
		{
			var dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;
			// The dungeon block is enabled only when a current dungeon state exists and the battle
			// type is DUNGEON. Enable is written either way so the loader can branch on it.
			bool enabled = dungeonState!=null && GetBattleType()==BTL_TYPE.DUNGEON;
			SaveData.SaveValueBool("[Enable]",enabled);
			if(enabled){
				SaveData.SaveValueInt("[PointId]",dungeonState.CurrentPointId);
				SaveData.SaveValueInt("[EncountIndex]",dungeonState.CurrentPoint.EncountIndex);
				SaveData.SaveValueBool("[IsEncountOpened]",dungeonState.CurrentPoint.IsEncountOpened);
				SaveData.SaveValueInt("[PlaceSubIndex]",dungeonState.CurrentPoint.PlaceSubIndex);
			}
		}
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][GrandBoss]");
		{
			bool enabled = IsGrandBossBattle();
			SaveData.SaveValueBool("[Enable]",enabled);
			if(enabled){
				SaveData.SaveValueInt("[Phase]",GetGrandBossPhase());
				SaveData.SaveValueInt("[PhaseMaxNum]",GetGrandBossPhaseMaxNum());
				var playerData = PlayDataManager.PlayerData;
				var partyStatus = playerData.BtlGrandBossPartyStatus;
				// Each party status saves itself under a tag like "[Battle][GrandBoss][Party0]",
				// with no bracket between "Party" and the index.
				SaveData.SaveValueInt("[PartyNum]",partyStatus.Length);
				for(var i = 0;i<partyStatus.Length;i++){
					partyStatus[i].Save("[Battle][GrandBoss][Party"+i+"]");
				}
				SaveData.SaveValueUIntArray("[PartyIndex]",playerData.BtlGrandBossPhasePartyStatusIndex);
			}
		}
		SaveData.PopBaseTag();
		// Before battle play has started, only the flags and setup parameters above are saved.
		// Character, camera, command and event state is written only for a battle in progress.
		if(!m_startBattlePlay)
			return;
		int saveIndex = 0;
		SaveData.PushBaseTag("[Battle][CharaData]");
		// Length counts every slot of m_btlData, including null ones. Each slot writes Enable, so
		// null slots keep the saved indices aligned with the array.
		SaveData.SaveValueInt("[Length]",m_btlData.Length);
		SaveData.PopBaseTag();
		foreach(var item in m_btlData){
			SaveData.PushBaseTag("[Battle][CharaData]["+(saveIndex)+"]");
			saveIndex++;
			SaveData.SaveValueBool("[Enable]",item!=null);
			if(item!=null){
				SaveData.SaveValueInt("[CharaId]",item.charaId);
				SaveData.SaveValueInt("[Hp]",item.Hp);
				SaveData.SaveValueInt("[Mp]",item.Mp);
				SaveData.SaveValueFloat("[NextActTime]",item.nextActTime);
				SaveData.SaveValueBool("[JoinMidWay]",item.joinMidWay);
				SaveData.SaveValueBool("[IsDelete]",item.isDelete);

				// The 64-bit status-effect flag is split into low and high 32-bit halves. For
				// example, 0x0000000500000003 is saved as L=3, H=5.
				SaveData.SaveValueUInt("[SteffFlag][L]",(uint)item.SteffFlag);
				SaveData.SaveValueUInt("[SteffFlag][H]",(uint)(item.SteffFlag>>32));
				SaveData.SaveValueByteArray("[SteffStsRate]",item.NowStsRateEffArray);
				SaveData.SaveValueFloatArray("[SteffStepupStsRate]",item.NowStepStsRateEffArray);
				SaveData.SaveValueFloatArray("[SteffStepupAddRate]",item.NowStepStsAddRateArray);
				SaveData.SaveValueFloatArray("[SteffStepupSpan]",item.NowStepStsUpSpanArray);

				SaveData.SaveValueBool("[ForceSkillGuard]",item.ForceSkillGuard);
				SaveData.SaveValueFloat("[PoisonApplyRate]",item.SteffPoisonApplyRate);
				SaveData.SaveValueFloat("[NextTimeRate]",item.actIntervalRate);
				SaveData.SaveValueInt("[AITableIdx]",item.AITableIndex);
				SaveData.SaveValueInt("[AITableCmdIdx]",item.AITableCmdIndex);
				
				// The scene character may be missing even when its data exists, so CharaEnable
				// records that. Only the X and Z of the position are kept.
				var battleChara = GetBattleChara(item.charaId);
				SaveData.SaveValueBool("[CharaEnable]",battleChara!=null);
				if(battleChara!=null){
					var pos = battleChara.transform.position;
					SaveData.SaveValueFloat("[PosX]",pos.x);
					SaveData.SaveValueFloat("[PosZ]",pos.z);
					SaveData.SaveValueInt("[FlagStatus]",(int)battleChara.GetFlagStatus());
					SaveData.SaveValueBool("[DownState]",battleChara.DownState);
				}
			}
			SaveData.PopBaseTag();
		}
		SaveData.PushBaseTag("[Battle][Camera]");
		{
			// The camera is captured as Euler rotation and world position, plus localScale.z
			// stored under "[Length]".
			SaveData.SaveValueFloat("[RotX]",m_btlCamera.transform.eulerAngles.x);
			SaveData.SaveValueFloat("[RotY]",m_btlCamera.transform.eulerAngles.y);
			SaveData.SaveValueFloat("[RotZ]",m_btlCamera.transform.eulerAngles.z);
			SaveData.SaveValueFloat("[RefX]",m_btlCamera.transform.position.x);
			SaveData.SaveValueFloat("[RefY]",m_btlCamera.transform.position.y);
			SaveData.SaveValueFloat("[RefZ]",m_btlCamera.transform.position.z);
			SaveData.SaveValueFloat("[Length]",m_btlCamera.transform.localScale.z);
		}
		SaveData.PopBaseTag();
		saveIndex = 0;
		foreach(var item in m_runCmdInfoList){
			// Only commands that are not enemy hits already in progress are written. The saved
			// index saveIndex counts only written entries, so the indices stay contiguous from 0 even
			// when some are skipped.
			if(!(item.hitNum>0 && item.btlChara!=null && IsEnemy(item.btlChara.charaId))){
				SaveData.PushBaseTag("[Battle][RunCmdInfo]["+saveIndex+"]");
					// The Unity object check treats a missing or destroyed btlChara as false, in
					// which case CharaId is saved as 0.
					SaveData.SaveValueInt("[CharaId]",item.btlChara?item.btlChara.charaId:0);
					SaveData.SaveValueUInt("[CmdId]",item.cmdData.cmdId);
					SaveData.SaveValueInt("[TargetId]",item.targetId);
					SaveData.SaveValueInt("[ChargeCount]",(int)item.chargeCount);
				SaveData.PopBaseTag();
				saveIndex++;
			}
		}
		// Length is written after the loop because the number of skipped commands is known only
		// then. For example, with three commands and the middle one skipped, entries 0 and 1 are
		// saved and Length is 2.
		SaveData.PushBaseTag("[Battle][RunCmdInfo]");
		SaveData.SaveValueInt("[Length]",saveIndex);
		SaveData.PopBaseTag();
		SaveData.PushBaseTag("[Battle][ReserveEvent]");
		SaveData.SaveValueInt("[Length]",m_reserveEventList.Count);
		saveIndex = 0;
		// The reserved events form a linked list walked from First via Next, so the saved indices
		// keep list order.
		for(var item = m_reserveEventList.First;item!=null;item = item.Next){
			var evt = item.Value;
			SaveData.PushBaseTag("[Battle][ReserveEvent]["+saveIndex+"]");
				SaveData.SaveValueInt("[Type]",evt.type);
				SaveData.SaveValueInt("[CharaId]",evt.charaId);
				SaveData.SaveValueInt("[TargetId]",evt.targetId);
				SaveData.SaveValueUInt("[Param0]",evt.param0);
				SaveData.SaveValueUInt("[Param1]",evt.param1);
				SaveData.SaveValueBool("[Force]",evt.force);
			SaveData.PopBaseTag();
			saveIndex++;
		}
		SaveData.PopBaseTag();
		//一回BattleTimeEventManagerのメンバ。
		SaveData.PushBaseTag("[Battle][TimeEvent]");
		var eventList = m_timeEventManager.GetBattleTimeEventList();
		// The handle counter is saved apart from the list, so the loader can restore handle
		// numbering alongside the events.
		SaveData.SaveValueInt("[HandleNum]",(int)m_timeEventManager.GetBattleTimeEventHandleNum());
		SaveData.SaveValueInt("[Length]",eventList.Count);
		saveIndex = 0;
		foreach(var item in eventList){
			// The post-increment inside the tag string numbers entries from 0 in iteration order.
			SaveData.PushBaseTag("[Battle][TimeEvent]["+(saveIndex++)+"]");
				SaveData.SaveValueUInt("[Handle]",item.Handle);
				SaveData.SaveValueInt("[CharaID]",item.CharaID);
				SaveData.SaveValueInt("[Type]",(int)item.TimeEventType);
				// Steff is widened to ulong and split into low and high halves, as with SteffFlag
				// above.
				SaveData.SaveValueUInt("[Steff][L]",(uint)(ulong)item.Steff);
				SaveData.SaveValueUInt("[Steff][H]",(uint)((ulong)item.Steff>>32));
				// TimeCount holds the elapsed time returned by SpendTime(), saved next to
				// TimeLimit.
				SaveData.SaveValueFloat("[TimeCount]",item.SpendTime());
				SaveData.SaveValueFloat("[TimeLimit]",item.TimeLimit);
				SaveData.SaveValueBool("[IsLoop]",item.IsLoop);
				SaveData.SaveValueBool("[IsActionComplete]",item.IsActionComplete);
			SaveData.PopBaseTag();
		}
		SaveData.PopBaseTag();

		//MenuBattleMain
		m_menuBattleIcon.SaveResumeMenuData();
		//ルーレット用退避
		SaveData.PushBaseTag("[Battle][Roulette]");
			SaveData.SaveValueInt("[RouletteState]", (int)m_saveRouletteType);
			SaveData.SaveValueInt("[RouletteTarget]", m_saveRouletteTarget);
			SaveData.SaveValueInt("[RouletteNum]", m_saveRouletteNum);
			SaveData.SaveValueInt("[RouletteCoinNum]", m_saveRouletteCoinNum);
		SaveData.PopBaseTag();
		// Result information is built from the current battle state, and its normal and cookie
		// roulette fields are stored under separate tags.
		Net.BattleEncounterStoredAction.RequestParam_battle_result p = GetResultInfoForNetwork();

		SaveData.PushBaseTag("[Battle][ResultRoulette]");
			SaveData.SaveValueBool("[IsCookie]", p.is_use_cookie);
			SaveData.SaveValueInt("[ThrowGold]", p.throw_gold);
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][ResultRoulette][NormalRoulette]");
			SaveData.SaveValueInt("[EnemyCD]", p.roulette_normal.enemy_cd);
			SaveData.SaveValueInt("[EnemyLv]", p.roulette_normal.enemy_level);
			SaveData.SaveValueInt("[CoinPattern]", p.roulette_normal.coin_pattern);
			SaveData.SaveValueInt("[TouchCount]", p.roulette_normal.touch_count);
			SaveData.SaveValueInt("[Action]", p.roulette_normal.action);
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][ResultRoulette][CookieRoulette]");
			SaveData.SaveValueInt("[EnemyCD]", p.roulette_cookie.enemy_cd);
			SaveData.SaveValueInt("[EnemyLv]", p.roulette_cookie.enemy_level);
			SaveData.SaveValueInt("[CoinPattern]", p.roulette_cookie.coin_pattern);
			SaveData.SaveValueInt("[TouchCount]", p.roulette_cookie.touch_count);
			SaveData.SaveValueInt("[Action]", p.roulette_cookie.action);
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][Retry]");			//リトライ
			SaveData.SaveValueInt( "[RetryNum]", m_saveRetryNum );
		SaveData.PopBaseTag();
	}
	public static bool LoadBattle(string _version){
		// m_resumeData is cleared first, so a failed load leaves it null and returns false. On
		// success, network system data is checked and saved before the new resume data is stored.
		m_resumeData = null;
		BattleResumeData resume = new BattleResumeData();
		if(resume.Load(_version)){
			PlayDataManager.NetworkSystemData.CheckAndSave(true);
			m_resumeData = resume;
			return true;
		}
		return false;
	}

	// 敵の作成
	private static GameObject CreateChara(
		CreateCharaData data,
		Transform _parent)
	{
		// Returns null when the request or either of its param and base infos is missing.
		if (data == null || data.paramInfo == null || data.baseInfo == null) {
			return null;
		}


		string modelName = data.baseInfo.model_data_name;
		string soundResName = GameDataManager.CharaData.SearchDataPath(modelName);
		// The callback adds GameCharaLogic and CharaNullPosCollector only if absent. It fills
		// showName only when unset, turns shadows off for non-boss enemies, and then sets up the
		// circle shadow.
		GameObject obj = CharaManager.LoadChara(modelName, soundResName, (_obj, _error) =>
																				{
			                     GameCharaLogic charaLogic = _obj.GetComponent<GameCharaLogic>();
																					if (charaLogic == null) {
																						charaLogic = _obj.AddComponent<GameCharaLogic>();
																					}
																					if(charaLogic.showName == null){
																						charaLogic.showName = data.baseInfo.GetName();
																					}

																					CharaNullPosCollector charaNullPosCollector = _obj.GetComponent<CharaNullPosCollector>();
																					if (charaNullPosCollector == null) {
																						charaNullPosCollector = _obj.AddComponent<CharaNullPosCollector>();
																					}
				// ザコ敵は影をなくす（たまに影点滅現象があるため）
																					if (data.isBoss == false) {
																						charaLogic.ChangeEnableShadow(false);
																					}
				// 足元影設置
																					CharaManager.SetupCircleShadow(charaLogic);
		});

		// A null result from LoadChara yields null. Otherwise the object is tagged, parented and
		// given a zero local position and identity rotation, so it sits exactly at the slot
		// transform.
		if (obj == null) {
			return null;
		}
		obj.tag = "Enemy";
		obj.transform.parent = _parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		obj.AddComponent<CharaMotEvent>();

		return obj;
	}
	/// <summary>
	/// Places enemies into m_enemyPos slots. Two enemies start at slot 1, so they use slots 1 and
	/// 2. Any other count starts at slot 0, so three enemies use slots 0, 1 and 2.
	/// </summary>
	private GameObject[] CreateChara(CreateCharaData[] _data) {
		// Returns null for a null or empty request array.
		if (_data == null || _data.Length <= 0) {
			return null;
		}
		GameObject[] btlObj = new GameObject[_data.Length];
		int count = 0;
		int totalNum = _data.Length;
		int listCount = 0;
		if (totalNum == 2) {
			listCount = 1;	
		}
		
		foreach (CreateCharaData data in _data) {
			GameObject obj = CreateChara(data, m_enemyPos[listCount + count]);
			// A failed creation, including a null entry, is skipped without advancing count. The
			// next enemy takes its slot and trailing array entries stay null. For example, with
			// three enemies where the second fails, the result is {A, C, null}, with C at slot 1.
			if (obj == null) {
				continue;
			}

			btlObj[count] = obj;
			++count;
		}
		return btlObj;
	}

	/// <summary>
	/// Looks up the monster param and then its base config, returning null if either lookup fails.
	/// The result is a boss if the base config or the caller says so. Its exp comes from CalcExp
	/// for the given level and encounter type.
	/// </summary>
	private static CreateCharaData CreateEnemyCharaData(uint _monParaId, byte _lv, bool _isBoss, GDSEncountConfig.ItemData[] _dropItemList = null, GDSEncountConfig.TYPE _encType = GDSEncountConfig.TYPE.UNKNOWN, int _medama_lv = 0) {
		GDSCharaParam.MonsterParam paramInfo = GameDataManager.CharaParam.SearchMonsterParam(_monParaId);
		if (paramInfo == null) {
			return null;
		}

		GDSCharaConfig.MonsterBase baseInfo = GameDataManager.CharaConfig.SearchMonsterBase(paramInfo.base_id);
		if (baseInfo == null) {
			return null;
		}

		return new CreateCharaData
		{
			paramInfo = 		paramInfo,
			baseInfo = 			baseInfo,
			lv = 				_lv,
			isBoss =			baseInfo.is_boss || _isBoss,
			exp = 				(int)paramInfo.CalcExp(_lv, _encType),
			dropItemList = 		_dropItemList,
			medama_lv = 		_medama_lv,
		};
	}

	private CreateCharaData[] CreateEnemyCharaData() {
		// The encounter id and enemy type are copied from the static setup parameters before the
		// encounter is looked up.
		m_encountID = s_setupParam.encount_id;

		m_enemyType = s_setupParam.EnemyType;

		GDSEncountConfig.RsltLotEncount lotEncount = GameDataManager.EncountConfig.LotEncount(m_encountID, false);
		// With no lot result, a fixed fallback list is built at level 1 based on the enemy type.
		// AUTO is first replaced by m_defEnemyType.
		if (lotEncount == null) {
			if (m_enemyType == ENEMY_TYPE.AUTO) {
                m_enemyType = m_defEnemyType;
            }
			
			uint[] paramIdArray = null;
			switch (m_enemyType) {
				case ENEMY_TYPE.ZAKO:
					paramIdArray = new uint[]{20010000U, 20020000U, 20030000U};
					break;
				case ENEMY_TYPE.ZAKOBOSS:
					paramIdArray = new uint[]{20210000U};
					break;
				case ENEMY_TYPE.BOSS:
					paramIdArray = new uint[]{30010000U};
					break;
				default:
					paramIdArray = new uint[]{30010000U, 20010000U, 20020000U};
					break;
			}

			byte lv = 1;
			lotEncount = new GDSEncountConfig.RsltLotEncount();
			lotEncount.encount_list = new GDSEncountConfig.EncountData[paramIdArray.Length];
			for (int i = 0; i < paramIdArray.Length; ++i) {
				lotEncount.encount_list[i] = new GDSEncountConfig.EncountData() {
					param_id = paramIdArray[i],
					param_lv = lv,
				};
			}
		} else if (s_setupParam.encount_enemys != null) {
			// When the lot exists and the setup lists explicit enemies, each enemy is looked up in
			// the encounter config. Only if every lookup succeeds does this list replace the
			// lot's. For example, with three enemies and the second not found, the loop breaks and
			// the lot's own list is kept.
			bool correctEnemy = true;
			int encountNum = s_setupParam.encount_enemys.Length;
			GDSEncountConfig.EncountData[] encountEnemys = new GDSEncountConfig.EncountData[encountNum];
			for(int i = 0; i < encountNum; ++i) {
				encountEnemys[i] = GameDataManager.EncountConfig.SearchEncountDataFromEnemy(m_encountID
					, (uint)s_setupParam.encount_enemys[i].enemy_param_id
					, (byte)s_setupParam.encount_enemys[i].lv);

				if (encountEnemys[i] == null) {
					correctEnemy = false;
					break;
				}
			}

			if (correctEnemy) {
				lotEncount.encount_list = encountEnemys;
			}
		}

		// An AUTO type defaults to ZAKO. It becomes a boss type only for a boss battle with a
		// non-empty list: BOSS for BIG_BOSS, GRAND_BOSS and QUEST encounters, and ZAKOBOSS for any
		// other.
		if (m_enemyType == ENEMY_TYPE.AUTO) {
			// サーバーの結果から戦闘種別を判定する
			m_enemyType = ENEMY_TYPE.ZAKO;
			GDSEncountConfig.TYPE encountType = GDSEncountConfig.GetEncountType(m_encountID);
			if (lotEncount.is_boss_btl && lotEncount.encount_list.Length > 0) {
				if (encountType == GDSEncountConfig.TYPE.BIG_BOSS ||
					encountType == GDSEncountConfig.TYPE.GRAND_BOSS ||
					encountType == GDSEncountConfig.TYPE.QUEST) {
					m_enemyType = ENEMY_TYPE.BOSS;
				} else {
					m_enemyType = ENEMY_TYPE.ZAKOBOSS;
				}
			}
		}

		//モード設定
		m_btlType = s_setupParam.BtlType;
		m_btlAttr = s_setupParam.btl_attr;

		// The encounter seed is kept in a field that __SaveBattle writes as "[EncountSeed]".
		m_battle_encount_seed = lotEncount.encount_seed;

		m_bgmNo = 0;
		GDSEncountConfig.TYPE encKind = GDSEncountConfig.GetEncountType(m_encountID);

		// The array is sized to the full list. Entries whose data fails stay null at the end, and
		// CreateChara skips those nulls.
		CreateCharaData[] charaData = new CreateCharaData[lotEncount.encount_list.Length];
		m_btlResultExp = 0;

		// エンカウントデータ取得
		int charaCount = 0;
        GDDPlayerData playerData = PlayDataManager.PlayerData;
		// isFirstBoss is cleared after the first successful enemy. For a ZAKOBOSS or BOSS battle,
		// only that first enemy is forced to be a boss. Later ones are bosses only if their base
		// config says so.
		bool isFirstBoss = (m_enemyType == ENEMY_TYPE.ZAKOBOSS ||
							m_enemyType == ENEMY_TYPE.BOSS);

		foreach (GDSEncountConfig.EncountData enemyInfo in lotEncount.encount_list) 
		{
			CreateCharaData data = CreateEnemyCharaData(enemyInfo.param_id, 
															enemyInfo.param_lv, 
															isFirstBoss,
															enemyInfo.drop_item_list, 
															encKind,
				                                            (int)playerData.CheckRankingTarget(enemyInfo.param_id));

			if (data == null) {
				continue;
			}

			charaData[charaCount++] = data;
			m_btlResultExp += data.exp;
			isFirstBoss = false;

			// Any created enemy flagged as a high-level boss sets the HIGH_LVBOSS bit on
			// m_btlAttr, which was reset from the setup parameters above.
			if (enemyInfo.IsHighLvBoss) {
				m_btlAttr |= (uint)BTL_ATTR.HIGH_LVBOSS;
			}

			// The battle BGM comes from the first created enemy with a nonzero bgm_no. Later
			// values are ignored.
			if (enemyInfo.bgm_no > 0 && m_bgmNo == 0) {
				m_bgmNo = (int)enemyInfo.bgm_no;
			}
		}

		return charaData;
	}

	private GameObject[] CreateEnemyChara() {
		// Builds the enemy data first, which also sets the shared encounter, type, exp and BGM
		// fields, and then creates the models from it.
		return CreateChara(CreateEnemyCharaData());
	}
}
