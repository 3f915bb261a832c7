/*
 * Restores a suspended battle and builds enemy data, drop results and the opening battle state.
 * Start runs first: when resume data exists it clears the battle save, copies the saved setup,
 * flags and experience, then creates event lists, party, the battle-data array and BGM before
 * handing off to SetupCoroutine. UpdateResumeData later writes the saved per-character values,
 * queued commands, reserved events, time events, roulette state and retry cost back into that
 * array and the menus. CreateEnemyStatus fills one enemy slot of the same array from encounter
 * data, and DecideDropItem draws the drop items for one chosen enemy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



//=============================================================================
/*!
 *	@brief	バトル戦闘中枢
 */
//=============================================================================
public partial class BattleManager : MonoBehaviour
{
	private void UpdateResumeData()
	{
		// Nothing is restored unless resume data exists and the save was taken after battle play
		// had started.
		if (m_resumeData == null)
		{
			return;
		}
		if (!m_resumeData.StartBattlePlay)
		{
			return;
		}

		m_currentCharaId = (byte)m_resumeData.CurrentCharaId;

		// i indexes btlCharaData in step with m_btlData, so every path through the loop, including
		// skipped slots, must advance it exactly once.
		int i = 0;
		BattleResumeData.BattleCharaData[] btlCharaData = m_resumeData.BtlCharaData;
		foreach (BattleCharaData cd in m_btlData)
		{
			if (cd == null) { ++i; continue; }
			// A disabled saved slot leaves the live character as it was built; only enabled slots
			// overwrite it.
			if (!btlCharaData[i].Enable)
			{
				++i;
				continue;
			}
			cd.Hp = btlCharaData[i].Hp;
			cd.Mp = btlCharaData[i].Mp;
			cd.nextActTime = btlCharaData[i].NextActTime;
			cd.joinMidWay = btlCharaData[i].JoinMidWay;
			cd.isDelete = btlCharaData[i].IsDelete;
			cd.SteffFlag = btlCharaData[i].SteffFlag;
			// The saved flag is written to both SteffFlag and ApplyNowFrameSteffFlg, so both hold
			// the same value right after a resume.
			cd.ApplyNowFrameSteffFlg = btlCharaData[i].SteffFlag;
			cd.CopyNowStsRateArray(btlCharaData[i].m_nowStsRateEffArray);
			cd.CopyNowStepStsRateArray(btlCharaData[i].m_nowStepupStsRateEffArray);
			cd.CopyNowStepAddRateArray(btlCharaData[i].m_nowStepupAddRateArray);
			cd.CopyNowStepSpanArray(btlCharaData[i].m_nowStepupSpanArray);
			cd.ForceSkillGuard = btlCharaData[i].ForceSkillGuard;
			cd.actIntervalRate = btlCharaData[i].NowActInterbalRate;
			cd.SteffPoisonApplyRate = btlCharaData[i].NowSteffPoisonRate;
			cd.SetAITableCmdTable(btlCharaData[i].AITableIdx, btlCharaData[i].AITableCmdIdx); 

			uint idx = (uint)GetCharaIndex(cd.charaId);

			// Party members update the player status menu by party index; enemies update the enemy
			// status menu, which also takes MaxHp for the HP display.
			if (!IsEnemy(cd.charaId))
			{
				m_menuPlayerStatus.SetSteffFlg(GetCharaIndex(cd.charaId), cd.SteffFlag);
				m_menuPlayerStatus.SetHP((int)idx, cd.Hp);
				m_menuPlayerStatus.SetMP((int)idx, cd.Mp);
			}
			else
			{
				m_menuEnemyStatus.UpdateEnemySteffFlg(idx, cd.SteffFlag, 0);
				m_menuEnemyStatus.UpdateEnemyHP(idx, cd.Hp, cd.MaxHp, true);
			}

			BattleChara btlChara = GetBattleChara(cd.charaId);
			if (btlChara != null)
			{
				btlChara.gameObject.SetActive(true);
				// Saved positions are used only if the result phase had not begun; otherwise the
				// character stays where it was placed and keeps only its height.
				if (!m_resumeData.StartBattleResult)
				{
					Vector3 pos = Vector3.zero;
					pos.x = btlCharaData[i].PosX;
					pos.z = btlCharaData[i].PosZ;
					btlChara.transform.position = pos;
				}
				int flagStatus = (int)btlCharaData[i].FlagStatus;
				// The live death state wins over the saved flag: a dead character is forced to
				// DEATH, and a living one saved as DEATH is set back to NORMAL.
				if (cd.isDeath) { flagStatus = (int)BattleChara.FLAG.DEATH; }
				else {
					if (flagStatus == (int)BattleChara.FLAG.DEATH) { flagStatus = (int)BattleChara.FLAG.NORMAL; } }

				btlChara.SetFlagStatus((BattleChara.FLAG)flagStatus);
				btlChara.DownState = btlCharaData[i].DownState;
				btlChara.SteffFlag = btlCharaData[i].SteffFlag;
			}
			++i;
		}
		// Camera position, rotation and length are restored only before the result phase; the
		// length is stored in the z scale, and SetNoInterp is called once the transform is set.
		if (!m_resumeData.StartBattleResult)
		{
			m_btlCamera.transform.position = m_resumeData.CameraRefPos;
			m_btlCamera.transform.eulerAngles = m_resumeData.CameraRefRot;
			m_btlCamera.transform.localScale = new Vector3(1.0f, 1.0f, m_resumeData.CameraLength);
			m_btlCamera.SetNoInterp(true);
		}

		if (!m_resumeData.StartBattleResult)
		{
			BattleResumeData.RunCmdInfo[] runCmdInfoData = m_resumeData.RunCmdInfoData;
			if (runCmdInfoData != null)
			{
				foreach (BattleResumeData.RunCmdInfo ri in runCmdInfoData)
				{
					// A steal command still in progress locks the battle menu and forces the steal
					// flag, then falls through to be queued again like any other command.
					if (ri.CmdId == DEF_BTL_CMD_DEF.FORTUNE_STEAL)
					{
						MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenu);
						m_menuBattleIcon.ForceStealFlg();
					}
					else if (ri.CmdId == DEF_BTL_CMD_DEF.SYSTEM_RETRY)
					{
						// A retry command is replayed straight away: its effect is loaded and
						// played, PlayHit runs if PlayEffectInvoke returns false, and the continue
						// keeps it out of the event queue while m_waitRetryRevival is set.
						GDSBtlCmd.Data data = SearchBtlCmdData(DEF_BTL_CMD_DEF.SYSTEM_RETRY);
						LoadCommandEffect(data, GameDataCommon.ELEMENT.NONE);
						RunCmdInfo cmd_info = CreateRunCmdInfo(null, 0, data);
						if (!PlayEffectInvoke(null, null, cmd_info))
						{
							PlayHit(0, 0, cmd_info);
						}
						m_waitRetryRevival = true;
						continue;
					}
					else if (ri.CmdId == DEF_BTL_CMD_DEF.SKILL_TIMELIMIT_ATTACK || ri.CmdId == DEF_BTL_CMD_DEF.SKILL_PROHIBIT_ATTACK)
					{
						// Time-limit and prohibit attacks first mark the actor's special wait end
						// command, then are queued again below.
						BattleCharaData charaData = GetBattleData((byte)ri.CharaId);
						charaData.CheckAndSetCmdSpecialWaitEndCmd(ri.CmdId);
					}

					uint hdl = AddEventCommand((byte)ri.CharaId, ri.CmdId, (byte)ri.TargetId);
					// For enemy actors the new command handle is stored in hdlTask, tying the
					// enemy to the queued task.
					if (IsEnemy((byte)ri.CharaId))
					{
						var targetData = GetBattleData((byte)ri.CharaId);
						targetData.hdlTask = hdl;
					}
				}
			}
		}

		if (!m_resumeData.StartBattleResult)
		{
			BattleResumeData.ReserveEvent[] reserveEventData = m_resumeData.ReserveEventData;
			if (reserveEventData != null)
			{
				foreach (BattleResumeData.ReserveEvent re in reserveEventData)
				{
					BattleManager.EVENT ev = new BattleManager.EVENT();
					ev.type = (byte)re.Type;
					ev.charaId = (byte)re.CharaId;
					ev.targetId = (byte)re.TargetId;
					ev.param0 = re.Param0;
					ev.param1 = re.Param1;
					ev.force = re.Force;
					// A reserved command event whose param0 is the steal command locks the menu
					// the same way as a running steal before it is appended.
					if (ev.type == (int)EVENT_TYPE.CMD && ev.param0 == DEF_BTL_CMD_DEF.FORTUNE_STEAL)
					{
						MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenu);
						m_menuBattleIcon.ForceStealFlg();
					}
					m_reserveEventList.AddLast(ev);
				}
			}
		}

		//Time Eevent
		BattleResumeData.BattleTimeEventData[] timeEventData = m_resumeData.TimeEventData;
		// Time events are rebuilt with new delegates, because only their type, status flags,
		// limits and spent time are saved.
		if (timeEventData != null)
		{
			List< BattleTimeEvent > saveEventList = new List< BattleTimeEvent >();
			foreach (BattleResumeData.BattleTimeEventData data in timeEventData)
			{
				BattleTimeEvent.CompleteAction complete_func = null;
				BattleTimeEvent.TimeAction cond_func = null;

				if (data.Type == BattleTimeEvent.EVENT_TYPE.TIME_OVER)
				{
					complete_func = delegate(int chara_id) {
							AddEventTimeOver();
						};
					cond_func = delegate(int chara_id, float spend_time, float time_limit, float prev_time) {
							// Both times are cut to whole seconds before subtracting; with limit
							// 300 and 245.7 spent, rl is 55, which is at most 60 and is shown, and
							// negative values are clamped to 0.
							int rl = (int)time_limit - (int)spend_time;
							if (rl <= 60)
							{
								rl = rl <= 0 ? 0 : rl;
								m_this.m_menuBattleIcon.SetRemineBattleTime(rl);
							}
						};
				}
				else if (data.Type == BattleTimeEvent.EVENT_TYPE.FORCE_ATTACK)
				{
					//強制攻撃
					complete_func = delegate(int chara_id) {
						// The forced attack condition delegate is empty, so this event acts only
						// when its time runs out.
						AddEventCommand((byte)chara_id, 32001099u, 0);
					};
					cond_func = delegate(int chara_id, float spend_time, float time_limit, float prev_time) {
						};
				}
				else
				{
					//状態異常
					complete_func = delegate(int chara_id) {
						AddEventStatusEffect((byte)chara_id, true, (BattleCharaDataBase.STEFF)data.Steff);
					};
					// Poison is tested first, so a poison event uses the per-second damage tick
					// even if other flag bits are also set.
					if ((data.Steff & (ulong)BattleCharaDataBase.STEFF.POISON) > 0)
					{
						cond_func = delegate(int chara_id, float spend_time, float time_limit, float prev_time) {
							//1秒ごと
							int crd_spend_time = (int)spend_time;
							// The whole-second value must pass prev_time for a tick to fire: prev
							// 2.9 and spent 3.1 give 3 and fire once, while prev 3.1 and spent 3.4
							// do not fire again.
							if (crd_spend_time <= spend_time && crd_spend_time > prev_time)
							{
								BattleCharaData crd = GetBattleData((byte)chara_id);
								if (!crd.isDeath)
								{
									GDSBtlCmd.Data debuff_btlCmd = SearchBtlCmdData(DEF_BTL_CMD_DEF.SYSTEM_POISON_DAMAGE);
									RunCmdInfo runCmdInfo = CreateRunCmdInfo(
										GetBattleChara((byte)chara_id), (byte)chara_id, debuff_btlCmd);

									PlayHit((byte)chara_id, (byte)chara_id, runCmdInfo);
									// The temporary command info is deleted right after PlayHit,
									// so each tick creates and releases its own.
									DeleteRunCmdInfo(runCmdInfo);
								}
							}
						};
					}
					else if ((data.Steff & 0xF00000000ul) > 0)
					{
						//能力強化、弱体
						int target = 0;
						// The four flags from ST_ATK_STEP_UP upward are tested in order, and the
						// first one set becomes the stat index target; if none is set, target
						// stays 0.
						for (int n = 0; n < 4; ++n)
						{
							if ((data.Steff & BattleCharaData.GetSteffFlag(
								BattleCharaDataBase.STEFF.ST_ATK_STEP_UP) << n) > 0)
							{
								target = n;
								break;
							}
						}

						cond_func = delegate(int id, float time_cnt, float time_limit, float prev_time) {
							//自身の行動減少率を適用した時間ごと
							BattleCharaData crd = GetBattleData((byte)id);

							if (!crd.isDeath){
								crd.AddNowStsStepRate(target, time_cnt);
								uint step = (uint)crd.GetNowStsStepRate(target);
								// The enemy menu gets the current step minus one along with the
								// flags; a dead character's step is left unchanged.
								m_menuEnemyStatus.UpdateEnemySteffFlg(
									(uint)GetCharaIndex((byte)id), crd.SteffFlag, step-1);
							}
						};
					}
				}

				BattleTimeEvent be = new BattleTimeEvent(
					data.TimeLimit, data.CharaId
					, data.Type, complete_func, cond_func
					, data.SpendTime, (BattleCharaDataBase.STEFF)data.Steff);

				// The saved handle replaces the one given at construction, so handles held
				// elsewhere, such as m_timeOverEventHdl, still match.
				be.Handle = data.Handle;

				if (data.Type == BattleTimeEvent.EVENT_TYPE.TIME_OVER)
				{
					m_timeOverEventHdl = be.Handle;
				}

				saveEventList.Add(be);
			}
			// The saved handle counter is passed along with the list, so the manager continues
			// handle numbering from it.
			m_timeEventManager.SetResumeTimeEventList(
				saveEventList, m_resumeData.m_timeEventHdlNum);
		}

		BattleResumeData.RouletteResult rouletteResult = m_resumeData.m_RouletteResult;
		m_btlResultInfo.throw_gold = rouletteResult.throw_gold;
		m_btlResultInfo.is_use_cookie = rouletteResult.is_use_cookie;
		m_btlResultInfo.roulette_normal = rouletteResult.roulette_normal;
		m_btlResultInfo.roulette_cookie = rouletteResult.roulette_cookie;

		BattleResumeData.RouletteInfo rouletteInfo = m_resumeData.m_RouletteInfo;
		//ルーレット中は停止より前にゴールドが消費されている
		PlayDataManager.PlayerData.DecFairyCoin(rouletteInfo.rouletteCoinNum);

		if (rouletteInfo.rouletteState != (int)SaveRouletteType.NONE)
		{
			//ルーレットの回数
			m_menuBattleIcon.FairyRouletteCount = rouletteInfo.rouletteNum;

			// Each saved roulette state re-enters its own flow: play resumes the wheel, throw
			// money re-runs the forced spend command, and steal and drop fever disable movement
			// and commands first.
			switch ((SaveRouletteType)rouletteInfo.rouletteState)
			{
				case SaveRouletteType.PLAY_ROULETTE:
					m_menuBattleIcon.ResumeRoulette(GetCurrentCharaID(), rouletteInfo.rouletteTarget);
				break;
				case SaveRouletteType.THROW_MONEY:
				{
					CommandData data = new CommandData();
					data.commandId = DEF_BTL_CMD_DEF.FORTUNE_BARAMAKI;
					SetResultRoulleteInfo(rouletteInfo.rouletteTarget, 1);
					data.force = true;
					RunPlayerCommand(data);
					break;
				}
				case SaveRouletteType.STEAL:
					SetEnableMove(false);
					SetEnableCommand(false);
					m_menuBattleIcon.ReumeSteal(rouletteInfo.rouletteTarget);
					break;
				case SaveRouletteType.DROP_FEVER:
					SetEnableMove(false);
					SetEnableCommand(false);
					m_menuBattleIcon.SetStateDropFever();
					ClearAllNoActSteff();
					AddEventDropFever(GetAttackerCharaID(), GetCharaId(true, (uint)rouletteInfo.rouletteTarget));
					SetResultRoulleteInfo(rouletteInfo.rouletteTarget, 3);
				break;
			}
		}

		m_saveRetryNum = m_resumeData.m_retryNum.Value;
		// Each resume charges five coins per retry plus five; with m_saveRetryNum 2 this is (2 +
		// 1) * 5 = 15.
		PlayDataManager.PlayerData.DecFairyCoin((m_saveRetryNum + 1)*5);

		// A non-negative m_prevDefeatMoney, restored in Start, means the battle had already been
		// lost, so the result is set to LOSE and End is called at once.
		if (m_prevDefeatMoney >= 0)
		{
			PlayDataManager.PlayerData.BattleResult = BattleManager.BattleResult.LOSE;
			End();
		}

		m_btlResultMoney = m_resumeData.CurMoney;
	}

	//-------------------------------------------------------------------------
	/*!
	 *	@brief	敵ステータス生成
	 */
	//-------------------------------------------------------------------------
	private static bool CreateEnemyStatus(uint _index, CreateCharaData data)
	{
		// Returns false and leaves the slot untouched when the encounter entry, its param info or
		// its base info is null.
		if (data == null || data.paramInfo == null || data.baseInfo == null)
		{
			return false;
		}

		BattleCharaData charaData = new BattleCharaData();
		// Enemy slots come after the party in m_btlData, offset by BTL_MEMBER_NUM.
		m_this.m_btlData[_index + BTL_MEMBER_NUM] = charaData;
		BattleStatus status = new BattleStatus();
		charaData.charaDataId = data.baseInfo.id;
		// Enemy ids set bit 16 and add the one-based index: index 0 gives 17 and index 2 gives 19.
		charaData.charaId = (byte)(16u | (_index + 1u));
		status.lv = (ushort)data.lv;
		status.name = data.baseInfo.GetName();
		// Bosses are marked on the target icon and keep their body after death; all others get the
		// normal target icon.
		if (data.isBoss)
		{
			m_this.m_menuBattleIcon.SetEnemyTargetIsBoss((int)_index, IsGrandBossBattle());
			status.isBoss = true;
			status.isDeathNotErase = true;
		}
		else
		{
			m_this.m_menuBattleIcon.SetEnemyTargetIsZeko((int)_index);
		}

		status.Hp = data.paramInfo.CalcBtlStatus(GDSCharaParam.BTL_STATUS.HP, data.lv);
		status.Mp = data.paramInfo.CalcBtlStatus(GDSCharaParam.BTL_STATUS.MP, data.lv);
		status.Atk = (ushort)data.paramInfo.CalcBtlStatus(GDSCharaParam.BTL_STATUS.ATK, data.lv);
		status.Def = (ushort)data.paramInfo.CalcBtlStatus(GDSCharaParam.BTL_STATUS.DEF, data.lv);
		status.Mag = (ushort)data.paramInfo.CalcBtlStatus(GDSCharaParam.BTL_STATUS.MAG, data.lv);
		status.Agi = (ushort)data.paramInfo.CalcBtlStatus(GDSCharaParam.BTL_STATUS.AGI, data.lv);
		status.AtkRank = (float)data.paramInfo.CalcBtlStatusRank(GameDataCommon.STS_RANK_PARAM.ATK, data.lv);
		status.DefRank = (float)data.paramInfo.CalcBtlStatusRank(GameDataCommon.STS_RANK_PARAM.DEF, data.lv);
		status.MagAtkRank = (float)data.paramInfo.CalcBtlStatusRank(GameDataCommon.STS_RANK_PARAM.MAG_ATK, data.lv);
		status.MagDefRank = (float)data.paramInfo.CalcBtlStatusRank(GameDataCommon.STS_RANK_PARAM.MAG_DEF, data.lv);

		GDSBtlDamageParam damageParam = GameDataManager.BattleDamageParam;
		BattleStatus.BaseDamageInfo damageInfo = new BattleStatus.BaseDamageInfo();
		// Physical and magic damage bases and coefficients are looked up once from the ranks and
		// stored with the status.
		damageInfo.AtkBaseDamage = (int)damageParam.GetBaseDamage(status.AtkRank, false);
		damageInfo.RankRate = damageParam.GetRankCoeff(status.AtkRank);
		damageInfo.DmgRate = damageParam.GetDmgCoeff(status.AtkRank);
		damageInfo.AtkRate = damageParam.GetAtkCoeff(status.AtkRank);
		damageInfo.MagAtkBaseDamage = (int)damageParam.GetBaseDamage(status.MagAtkRank, false);
		damageInfo.MagRankRate = damageParam.GetRankCoeff(status.MagAtkRank);
		damageInfo.MagDmgRate = damageParam.GetDmgCoeff(status.MagAtkRank);
		damageInfo.MagAtkRate = damageParam.GetAtkCoeff(status.MagAtkRank);
		status.DamageInfo = damageInfo;

		status.AntiAttribute = data.paramInfo.element_damage_lv;
		status.AntiStEff = data.paramInfo.abnormal_damage_lv;
		status.AntiAtkSts = data.paramInfo.atk_sts_damage_lv;
		status.actIntervalTime = data.paramInfo.next_act_time;
		status.isBigMonster = data.baseInfo.is_big;

		if (data.dropItemList != null)
		{
			uint[] dropIds = new uint[data.dropItemList.Length];
			for (int n = 0; n < data.dropItemList.Length; n++)
			{
				dropIds[n] = data.dropItemList[n].item_id;
			}
			status.DropItemList = dropIds;
		}
		if (data.paramInfo.add_monster_list != null)
		{
			status.AddMonsterList = data.paramInfo.add_monster_list;
		}

		//ハント対象か
		status.isHuntTarget = false;
		// The hunt search is keyed on monster id, the encounter's location id and level, and the
		// enemy level.
		GDSQuestConfig.UpdateData[] updateList = GameDataManager.QuestConfig.SearchUpdatePhase(
			GDSQuestConfig.PPS_TYPE.HUNT,
			new object[] {
				data.baseInfo.id,
				(byte)1,
				GDSEncountConfig.GetEncountLocationID(m_this.m_encountID),
				GDSEncountConfig.GetEncountLocationLv(m_this.m_encountID),
				(ushort)data.lv });
		if (updateList != null)
		{
			foreach (GDSQuestConfig.UpdateData update in updateList)
			{
				// Once any hunt purpose is found, later update entries are skipped.
				if (update == null || status.isHuntTarget)
				{
					continue;
				}
				foreach (GDSQuestConfig.Purpose purpose in update.progress_pps_array)
				{
					if (purpose == null || purpose.type != GDSQuestConfig.PPS_TYPE.HUNT)
					{
						continue;
					}
					status.isHuntTarget = true;
					// The progress list is added only once per monster id, so several enemies of
					// one kind share a single dictionary entry.
					if (!m_this.m_huntQuestProgressList.ContainsKey(data.baseInfo.id))
					{
						PurposeList purposeList = new PurposeList();
						purposeList.now_index = 0;
						purposeList.progressList = GameDataManager.QuestConfig.SearchPurposeProgress(
							GDSQuestConfig.TYPE.HUNT, data.baseInfo.id, true);
						m_this.m_huntQuestProgressList.Add(data.baseInfo.id, purposeList);
						break;
					}
				}
			}
		}

		//ラッキーモンスター
		status.isLuckyMonster = PlayDataManager.__FORTUNE_LUCKY_MONSTER == data.baseInfo.monster_type;
		if (status.isLuckyMonster)
		{
			// The fortune lasts one hour from __FORTUNE_TIME; the monster counts as lucky only
			// while that hour has time left, and then a bit is set in m_btlResultBonus.
			TimeSpan remain = PlayDataManager.__FORTUNE_TIME + new TimeSpan(1, 0, 0) - DateTime.Now;
			status.isLuckyMonster &= remain.Ticks > 0;
			if (status.isLuckyMonster)
			{
				m_this.m_btlResultBonus |= 2u;
			}
		}
		status.MedamaMonster = data.medama_lv;

		//コマンド
		int normalCnt = data.paramInfo.NormalBtlCmdCnt;
		int guardCnt = data.paramInfo.GuardBtlCmdCnt;
		// The array holds all normal and guard commands plus one slot for the guard skill appended
		// at the end; zero ids are skipped and leave no entry.
		BattleCharaDataBase.CMD[] cmds = new BattleCharaDataBase.CMD[normalCnt + guardCnt + 1];
		int cmdIdx = 0;
		if (normalCnt > 0)
		{
			foreach (uint cmdId in data.paramInfo.normal_btlcmd_list)
			{
				if (cmdId == 0)
				{
					continue;
				}
				GDSBtlCmd.Data cmdData = GameDataManager.BattleCommand.SearchBtlCmdData(cmdId);
				// Use rank sets the weight: rank 0 gives 40, 1 gives 30, 2 gives 20, and rank 3
				// would give 10 but is lowered to 5.
				uint rate = (uint)(40 - 10 * cmdData.useRank);
				if (rate == 10)
				{
					rate = 5;
				}
				cmds[cmdIdx++] = new BattleCharaDataBase.CMD(cmdId, rate);
			}
		}
		if (guardCnt > 0)
		{
			foreach (uint cmdId in data.paramInfo.guard_btlcmd_list)
			{
				if (cmdId == 0)
				{
					continue;
				}
				// Guard list commands get weight 0, so their use is left to the guard skill entry
				// and guard timing rather than the weighted pick.
				cmds[cmdIdx++] = new BattleCharaDataBase.CMD(cmdId, 0);
			}
		}
		// The guard skill weight follows the same scale: guard_use_rank 1 gives 30 and rank 3
		// gives 5.
		uint guardRate = (uint)(data.paramInfo.guard_use_rank == 3 ? 5 : 40 - 10 * data.paramInfo.guard_use_rank);
		cmds[cmdIdx++] = new BattleCharaDataBase.CMD(DEF_BTL_CMD_DEF.SKILL_GUARD, guardRate);
		charaData.SetupCommand(cmds, true);
		charaData.guardWaitTime = data.paramInfo.guard_wait_time;

		if (data.paramInfo.SpecialWaitBtlCmdCnt > 0)
		{
			int specialCnt = data.paramInfo.SpecialWaitBtlCmdCnt;
			BattleCharaDataBase.SPECIAL_WAIT_CMD[] specialCmds = new BattleCharaDataBase.SPECIAL_WAIT_CMD[specialCnt];
			for (int n = 0; n < specialCnt; n++)
			{
				GDSCharaParam.MonsterParam.SpecialWaitCmnd special = data.paramInfo.GetSpecialWaitCmd(n);
				specialCmds[n] = new BattleCharaDataBase.SPECIAL_WAIT_CMD(special.Type, special.EndCmnd, special.HpParam);
			}
			charaData.SetupSpecialWaitCommand(specialCmds);
		}

		if (data.paramInfo.ai_table_id > 0)
		{
			GDSBtlAITableData.AITableDataList aiTable = GameDataManager.BattleAITableData.SearchAITableData(data.paramInfo.ai_table_id);
			charaData.SetupAITableDataList(aiTable);
			// The AI table position starts at 0, 0; UpdateResumeData later overwrites it with the
			// saved indices.
			charaData.SetAITableCmdTable(0, 0);
		}

		charaData.m_baseStatus = status;
		charaData.Hp = status.Hp;

		//初回行動時間
		float initActTime = 3.0f + 1.5f * _index;
		GDSOutSideParam outSideParam = GameDataManager.OutSideParam;
		if (outSideParam != null)
		{
			// When OutSideParam exists, its value for this index, such as
			// "battle_enemy_init_act_time_2", replaces the default 3.0 + 1.5 * index (6.0 for
			// index 2), and 0.0 is used if no such key is found.
			initActTime = outSideParam.GetParam<float>("battle_enemy_init_act_time_" + _index, false, 0.0f);
		}
		charaData.nextActTime = initActTime;

		int dispLv = status.lv;
		if (IsBattleForceLose() || IsGrandBossBattle())
		{
			// A level of -1 is passed to the name display for forced-lose and grand boss battles.
			dispLv = -1;
		}

		charaData.ClearSteffInfoAll();
		charaData.ClearStsStepRateAll();
		charaData.ClearActTimeRate();

		m_this.m_menuEnemyStatus.UpdateEnemyNameLv(_index, status.name, dispLv, m_this.m_label_atlas);
		m_this.m_menuEnemyStatus.UpdateEnemySteffFlg(_index, 0, 0);
		return true;
	}

	//-------------------------------------------------------------------------
	/*!
	 *	@brief	ドロップアイテム決定
	 */
	//-------------------------------------------------------------------------
	private void DecideDropItem()
	{
		int enemyNum = m_createEnemyData.Length;
		// Random.Range with int bounds excludes the upper one, so any enemy index from 0 to
		// enemyNum - 1 may be chosen.
		int dropIndex = UnityEngine.Random.Range(0, enemyNum);
		// A one-based item_idx within range overrides the random pick: item_idx 2 chooses index 1.
		if (s_setupParam.item_idx > 0 && s_setupParam.item_idx <= m_createEnemyData.Length)
		{
			dropIndex = s_setupParam.item_idx - 1;
		}

		GDSEncountConfig.ItemData[] itemList = (m_createEnemyData[dropIndex] != null) ? m_createEnemyData[dropIndex].dropItemList : null;
		if (itemList == null || itemList.Length <= 0)
		{
			return;
		}

		// The global generator is reseeded from the clock only for the three drop lots, and the
		// previous seed is put back afterwards.
		int prevSeed = UnityEngine.Random.seed;
		UnityEngine.Random.seed = (int)DateTime.Now.ToBinary();
		// Rare kinds are stored one-based and are passed zero-based to LotDropItem, while the
		// normal lot is always given -1.
		int sRareKind = s_setupParam.srare_item_info.kind - 1;
		int rareKind = s_setupParam.rare_item_info.kind - 1;
		GDSEncountConfig.ItemData sRareItem = GDSEncountConfig.LotDropItem(itemList, GDSEncountConfig.DROP_ITEM.TYPE_SUPER_RARE, sRareKind);
		GDSEncountConfig.ItemData rareItem = GDSEncountConfig.LotDropItem(itemList, GDSEncountConfig.DROP_ITEM.TYPE_RARE, rareKind);
		GDSEncountConfig.ItemData normalItem = GDSEncountConfig.LotDropItem(itemList, GDSEncountConfig.DROP_ITEM.TYPE_NORMAL, -1);
		UnityEngine.Random.seed = prevSeed;

		GDDPlayerData playerData = PlayDataManager.PlayerData;
		m_dropItemList = new DropItem();
		m_dropItemList.item_s_rare = new ItemInfo(sRareItem.item_id, sRareItem.item_num, playerData.CheckRankingTarget(sRareItem.item_id));
		m_dropItemList.item_rare = new ItemInfo(rareItem.item_id, rareItem.item_num, playerData.CheckRankingTarget(rareItem.item_id));
		m_dropItemList.item_normal = new ItemInfo(normalItem.item_id, normalItem.item_num, playerData.CheckRankingTarget(normalItem.item_id));

		if (IsGrandBossBattle())
		{
			int money = 0;
			GrandBossItem.ItemInfo[] bossItems = null;
			if (s_setupParam.encount_grandboss_drop != null)
			{
				if (s_setupParam.encount_grandboss_drop.item != null && s_setupParam.encount_grandboss_drop.item.Length > 0)
				{
					bossItems = new GrandBossItem.ItemInfo[s_setupParam.encount_grandboss_drop.item.Length];
					int n = 0;
					foreach (SetupParam.ENC_GRANDBOSS_DROP.DropItem dropItem in s_setupParam.encount_grandboss_drop.item)
					{
						// Grand boss items are copied in list order, with n kept in step with the
						// foreach.
						bossItems[n].item_id = dropItem.c_item_id.Value;
						bossItems[n].item_num = dropItem.c_num.Value;
						n++;
					}
				}
				money = (int)s_setupParam.encount_grandboss_drop.money;
			}
			// The grand boss reward is named after the enemy chosen by dropIndex, and money is 0
			// when no grand boss drop is set.
			m_grandBossItem = new GrandBossItem(m_createEnemyData[dropIndex].baseInfo.GetName(), bossItems, money);
		}

		if (s_setupParam.encount_bonus_drop != null)
		{
			m_bonusDrop = s_setupParam.encount_bonus_drop;
		}
	}

	//-------------------------------------------------------------------------
	/*!
	 *	@brief	開始
	 */
	//-------------------------------------------------------------------------
	private void Start()
	{
		TrialReset.FadeIn(0.5f);
		GDDPlayerData playerData = PlayDataManager.PlayerData;

		//中断データから復帰
		if (m_resumeData != null)
		{
			// On resume the battle save is cleared first and s_setupParam is replaced, so all
			// setup below reads the restored encounter.
			SaveData.Clear(SaveData.SaveType.Battle, true);
			s_setupParam = m_resumeData.m_setupParam;
			PlayDataManager.PlayerData.BattleEncountSeed = m_resumeData.EncountSeed;

			DungeonState dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;
			if (dungeonState != null)
			{
				if (m_resumeData.DungeonInfoData.Enable)
				{
					PlayDataManager.DungeonStatus.LastEncountID = s_setupParam.encount_id;
					dungeonState.CurrentPointId = (byte)m_resumeData.DungeonInfoData.PointId;
					dungeonState.CurrentPoint.EncountIndex = (byte)m_resumeData.DungeonInfoData.EncountIndex;
					dungeonState.CurrentPoint.IsEncountOpened = m_resumeData.DungeonInfoData.IsEncountOpened;
					dungeonState.CurrentPoint.PlaceSubIndex = (byte)m_resumeData.DungeonInfoData.PlaceSubIndex;
				}
			}

			// These progress flags decide which phases UpdateResumeData and the later battle flow
			// restore or skip.
			m_startBattlePlay = m_resumeData.StartBattlePlay;
			m_startBattleResult = m_resumeData.StartBattleResult;
			m_startThrowDropDice = m_resumeData.StartThrowDropDice;
			m_endResultNetwork = m_resumeData.EndResultNetwork;
			m_endEnemyNetwork = m_resumeData.EndEnemyNetwork;
			m_endQuestNetwork = m_resumeData.EndQuestNetwork;
			m_prevDefeatMoney = m_resumeData.PrevDefeatMoney;
			m_getResultReward = m_resumeData.GetResultReward;
			m_dropDiceSpots = m_resumeData.DiceSpots;
			m_normalDiceSpot = m_resumeData.NormalDiceSpot;
			m_dicePlayType = (DropDiceManager.PlayType)m_resumeData.DicePlayType;
			m_dropDiceChanceForce = (DropDiceManager.ChanceForce)m_resumeData.DropDiceChanceForce;
			m_dropDiceChangeFaceForce = (DropDiceManager.ChangeFaceForce)m_resumeData.DropDiceChangeFaceForce;
			PlayDataManager.PlayerData.ProgLvUpStatus.getting_exp = m_resumeData.GettingExp;
			PlayDataManager.PlayerData.ProgLvUpStatus.current_exp = (uint)m_resumeData.CurExp;
			PlayDataManager.PlayerData.ProgLvUpStatus.exp = (uint)m_resumeData.NextExp;
			m_encountID = s_setupParam.encount_id;
			m_enemyType = s_setupParam.EnemyType;

			// A saved grand boss party and phase are used only when the restored setup is a grand
			// boss battle and the saved party is present.
			if (IsGrandBossBattle() && m_resumeData.GrandBossPartyStatus != null)
			{
				playerData.BtlGrandBossPartyStatus = m_resumeData.GrandBossPartyStatus;
				playerData.BtlGrandBossPhasePartyStatusIndex = m_resumeData.GrandBossPartyIndex;
				m_grandBossPhase = m_resumeData.GrandBossPhase;
				m_grandBossPhaseMaxNum = m_resumeData.GrandBossPhaseMaxNum;
			}
		}

		m_btlType = (BTL_TYPE)s_setupParam.btl_type;
		m_first_guard_flg = true;
		m_btlCmd = GameDataManager.BattleCommand;
		m_eventList = new LinkedList< EVENT >();
		m_reserveEventList = new LinkedList< EVENT >();
		m_attackFeverReserveEventList = new LinkedList< EVENT >();
		m_runCmdInfoList = new List<RunCmdInfo>();

		m_cameraCtrl = new GameObject("CameraCtrl");
		m_cameraCtrl.transform.parent = transform.root;

		m_encountID = s_setupParam.encount_id;
		m_enemyType = s_setupParam.EnemyType;

		//グランドボス戦のパーティ
		if (IsGrandBossBattle())
		{
			// The grand boss party is taken for the current phase, and main characters from slot 1
			// upward are rebuilt from it; slot 0 is not replaced here.
			m_currentPartyStatus = playerData.GetGrandBossPartyStatus((uint)GetGrandBossPhase());
			if (m_currentPartyStatus != null)
			{
				for (uint n = 1; n < GetPartyNum(); n++)
				{
					EditChara chara = CharaMakeUtility.CreateChara(
						"MainChara" + n.ToString("00"), m_currentPartyStatus[n], (Action)null, CharaMakeUtility.LoadMode.Default);
					CharaManager.SetMainChara(n, chara);
				}
			}
		}

		// Without a grand boss party, the regular party is copied into a new array, so changes to
		// the array itself do not alter the player's list.
		if (m_currentPartyStatus == null && playerData.PartyNum > 0)
		{
			m_currentPartyStatus = new GDDCharaStatus[playerData.PartyNum];
			for (int n = 0; n < playerData.PartyNum; n++)
			{
				m_currentPartyStatus[n] = playerData.PartyStatus[n];
			}
		}

		// The battle-data array is created here with all slots empty; party and enemy slots are
		// filled later, and UpdateResumeData skips any left null.
		m_btlData = new BattleCharaData[BTL_ALL_NUM];
		m_huntCntList = new Dictionary<uint, HuntEnemyData>();
		m_huntQuestProgressList = new Dictionary<uint, PurposeList>();
		m_btlResultInfo = new Net.BattleEncounterStoredAction.RequestParam_battle_result();

		//BGM
		m_soundSetName = string.Empty;
		// The sound set name combines the place and the enemy type: a dungeon boss or zako-boss
		// battle loads "BGM_BATTLE_DUG_BOSS".
		if (GetBattleType() == BTL_TYPE.DUNGEON)
		{
			m_soundSetName = "BGM_BATTLE_DUG_";
		}
		else
		{
			m_soundSetName = "BGM_BATTLE_FIELD_";
		}
		if (GetEnemyType() == ENEMY_TYPE.BOSS || GetEnemyType() == ENEMY_TYPE.ZAKOBOSS)
		{
			m_soundSetName += "BOSS";
		}
		else
		{
			m_soundSetName += "NORMAL";
		}
		SoundManager.LoadSoundSet(m_soundSetName);

		if (IsGrandBossBattle())
		{
			// Grand boss battles also load every extra sound sheet listed in the outside
			// parameters.
			foreach (string qsheet in GameDataManager.OutSideParam.Param.grand_boss_sound_qsheet)
			{
				SoundManager.LoadSoundSet(qsheet);
			}
		}

		UpdateTurnDeleteTime();
		// Setup continues in SetupCoroutine once the lists, data array and sounds above are ready.
		StartCoroutine(SetupCoroutine());
	}
}
