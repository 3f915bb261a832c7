/*
 * Runs the grand-boss phase telops, the queue of pending medal throws, and the saving and
 * restoring of battle-menu state for a resumed battle. Each phase telop sets its text from
 * system-text lookups, starts a slide and a two-step tween, and fills a party-name telop from
 * per-phase party status. Pending throws live in the linked list m_MedalThrowList2. The reset
 * helpers prune that list, and SaveResumeMenuData writes it under nested base tags together with
 * the medal table, draw remains, items, target states, combo and fever flags. LoadResumeMenuData
 * rebuilds targets with their callbacks, item counts, the medal table and draw remains, and
 * m_resume_first limits it to one run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class MenuBattleMain : MonoBehaviour {

	/// <summary>
	/// One pending medal throw: handle, acting character, target kind and id, command number and
	/// sub command. SaveResumeMenuData writes it field by field, and the roulette resume fills
	/// sub_cmnd_no after the roulette ends.
	/// </summary>
	public class MedalThrowInfo {
		public uint								hdl;
		public int								chara_id;
		public MenuBattleMedalTarget.TargetTypes target_type;
		public int								target_id;
		public int								cmnd_no;
		public int								sub_cmnd_no;

		public MedalThrowInfo(){}
	}

	/// <summary>
	/// _phase is zero-based, so the label shows _phase + 1. Any phase at or past max - 1 swaps in
	/// the final-phase text instead; with a maximum of 3, phase 2 shows the final text.
	/// </summary>
	public void PlayPhaseTelop(int _phase, Action _action = null) {
		TelopPhase.gameObject.SetActive(true);

		if (TelopPhaseLabel != null) {
			TelopPhaseLabel.text = string.Format(GameDataManager.SystemText.SearchTextString("battle_telop_grand_boss_phase"), _phase + 1);
			if (_phase >= BattleManager.GetGrandBossPhaseMaxNum() - 1) {
				TelopPhaseLabel.text = GameDataManager.SystemText.SearchTextString("battle_telop_grand_boss_final_phase");
			}
			BattleCharaData data = BattleManager.GetBattleData(BattleManager.GetCharaId(true, 0));
			// The skill title is looked up by charaDataId * 100 of the character returned by
			// GetCharaId(true, 0), together with the phase.
			TelopPhaseTitleLabel.text = GameDataManager.GrandBossConfig.SearchPhaseSkillName(data.charaDataId * 100, _phase);
		}
		MenuSlideInOut slide = TelopPhase.GetComponent<MenuSlideInOut>();
		if (slide != null) {
			slide.PlayAnime();
		}
		MenuCommonAnimation anime = TelopPhase.GetComponentInChildren<MenuCommonAnimation>();
		if (anime != null) {
			anime.PlayListIndex = 0;
			anime.Delay = 0.0f;
			anime.RefreshTween();
			// The tween runs in two steps. List 0 plays at once, and when it completes the
			// callback switches to list 1 with a 1-second delay and hands OnCompeteFunc to
			// _action. So _action fires after the second tween, not the first.
			anime.OnCompeteFunc = () => {
				anime.PlayListIndex = 1;
				anime.Delay = 1.0f;
				anime.RunTween();
				anime.OnCompeteFunc = _action;
			};
		}

		// The previous phase's party is fetched only from phase 1 on; for phase 0 PrevPartyStatus
		// stays null.
		GDDCharaStatus[] PartyStatus = PlayDataManager.PlayerData.GetGrandBossPartyStatus((uint)_phase);
		GDDCharaStatus[] PrevPartyStatus = null;
		if (_phase > 0) {
			PrevPartyStatus = PlayDataManager.PlayerData.GetGrandBossPartyStatus((uint)(_phase - 1));
		}

		TelopGrandBossPartyName.gameObject.SetActive(true);
		MenuBattleTelopPartyName party_telop = TelopGrandBossPartyName.GetComponent<MenuBattleTelopPartyName>();
		if (party_telop != null) {
			// Phase 0 shows 3 names; later phases show 5. Entries 0 to 2 come from the previous
			// party and entries 3 and 4 from PartyStatus[i - 2], so i = 3 reads PartyStatus[1] and
			// i = 4 reads PartyStatus[2].
			int num = _phase == 0 ? 3 : 5;
			MenuBattleTelopPartyName.SetupParam[] param = new MenuBattleTelopPartyName.SetupParam[num];
			for (int i = 0; i < num; i++) {
				if (PrevPartyStatus != null && PartyStatus != null) {
					if (i < 3) {
						param[i].player_name = PrevPartyStatus[i].Name;
						param[i].job = PrevPartyStatus[i].CurJobID;
					} else {
						param[i].player_name = PartyStatus[i - 2].Name;
						param[i].job = PartyStatus[i - 2].CurJobID;
					}
				} else if (PartyStatus != null) {
					param[i].player_name = PartyStatus[i].Name;
					param[i].job = PartyStatus[i].CurJobID;
				} else {
					Debug.LogError("*****[Grand Boss Telop Error]Party Status is Null!!!!!!");
					param[i].player_name = "デカウス(仮)" + i.ToString("00");
					param[i].job = GameDataCommon.JOB.NONE;
				}
			}
			bool is_first_phase = _phase == 0;
			// The start position, the Setup mode and the Play mode all follow is_first_phase, so
			// the first phase enters from a different point than later ones.
			party_telop.FromPos = is_first_phase ? new Vector3(800f, 204f, 0f) : new Vector3(480f, -56f, 0f);
			party_telop.Setup(param, is_first_phase);
			party_telop.Play(is_first_phase);
		}
	}

	public void PlayPhaseTotalDamageTelop(int _phase_total_damage, int _enemy_max_hp, Action _action = null) {
		TelopPhaseTotalDamage.gameObject.SetActive(true);

		if (TelopPhaseTotalDamageLabel != null) {
			// The rate is an integer percentage truncated by integer division. For example, 4500
			// damage against 12000 max HP gives 450000 / 12000 = 37.
			TelopPhaseTotalDamageLabel.text = string.Format(GameDataManager.SystemText.SearchTextString("grand_boss_phase_performance_rate"), _phase_total_damage * 100 / _enemy_max_hp);
			Debug.Log("[PHASE_TOTAL_DAMAGE]" + _phase_total_damage);
			Debug.Log("[MAX_HP]" + _enemy_max_hp);
		}
		MenuSlideInOut slide = TelopPhaseTotalDamage.GetComponent<MenuSlideInOut>();
		if (slide != null) {
			slide.PlayAnime();
		}
		MenuCommonAnimation anime = TelopPhaseTotalDamage.GetComponentInChildren<MenuCommonAnimation>();
		if (anime != null) {
			anime.PlayListIndex = 0;
			anime.Delay = 0.0f;
			anime.RefreshTween();
			// The same two-step tween as the phase telop, so _action runs after the second tween
			// completes.
			anime.OnCompeteFunc = () => {
				anime.PlayListIndex = 1;
				anime.Delay = 1.0f;
				anime.RunTween();
				anime.OnCompeteFunc = _action;
			};
		}
	}

	public void ShowGrandBossTelop() {
		TelopGrandBoss.SetActive(true);
	}
	public void HideGrandBossTelop() {
		TelopGrandBoss.SetActive(false);
	}

	//===========
	// リマイン時間
	public void SetRemineBattleTime(int _time) {
		// RemineTimeCount may be unassigned, and then the time is dropped.
		if (RemineTimeCount != null) {
			RemineTimeCount.SetTime(_time);
		}
	}

	//==========================================
	void SwitchAttachPlayerStatus(bool is_attach) {

		// The status panel is tied to ChildPanel, 316 units up, at a depth one below the first
		// child Camera's depth.
		Camera camera = this.GetComponentInChildren<Camera>();

		m_menu_playerstatus.LinkPanel = ChildPanel;
		m_menu_playerstatus.LinkPanelOffset = new Vector3(0.0f, 316.0f, 0.0f);
		m_menu_playerstatus.LinkPanelDepth = camera.depth - 1.0f;
	}

	//==========================================
	public void 
	SetRecastJustTime() {
		// Restarts the recast countdown from its maximum and sets the minimum to the same value.
		// It also clears the throw count and resets the break timer. IsEnableJustTime stays false
		// until RecastJustSystemTime drops to 0 or below again.
		RecastJustSystemTime = RecastJustSystemTimeMax;
		RecastJustSystemTimeMin = RecastJustSystemTimeMax;
		
		m_MedalThrowNum = 0;

		ResetMenuBreakTime();
	}

	public bool
	IsEnableJustTime() {
		
		// All four conditions must hold: countdown expired, main panel shown, no combo in progress
		// and no exclusive menu running.
		bool is_panel_show		= MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleManuMainPanel) == MenuStateCtrl.MenuState.Show;
		return (RecastJustSystemTime <= 0f && is_panel_show && IsCombo==false && IsRunningExcludeMenu==false);
	}
	public void
	SetMoneyBonus(bool _flg) {
		// The bonus setters do nothing when BonusTab is unassigned.
		if (BonusTab == null) { return; }
		BonusTab.MoneyBonus = _flg;
	}
	public void
	SetItemBonus(bool _flg) {
		if (BonusTab == null) { return; }
		BonusTab.ItemBonus = _flg;	
	}
	public void
	ResetReserveMedalInfo(byte _charaId) {
		// Next is read before Remove so the walk can go on after the node is unlinked.
		// LinkedList.Remove(T) drops the first node holding that same object.
		LinkedListNode<MedalThrowInfo> ch = m_MedalThrowList2.First;
		while(ch!=null) {

			MedalThrowInfo medal_th_info = ch.Value;
			ch = ch.Next;

			if (medal_th_info.chara_id == _charaId) {
				m_MedalThrowList2.Remove(medal_th_info);
				// The throw count is set to 0, not decremented, as soon as any entry of this
				// character is removed.
				m_MedalThrowNum=0;
			}
		}
	}
		
	public void
	RemoveAttackMedalInfo() {
		LinkedListNode<MedalThrowInfo> ch = m_MedalThrowList2.First;
		while(ch!=null) {

			MedalThrowInfo medal_th_info = ch.Value;
			ch = ch.Next;

			// Only entries with command numbers 0, 2 and 3 are dropped; others, such as the 4 used
			// by the roulette resume, stay queued.
			if (medal_th_info.cmnd_no == 0 || medal_th_info.cmnd_no == 2 || medal_th_info.cmnd_no == 3) {
				m_MedalThrowList2.Remove(medal_th_info);
			}
		}
	}
	
	/////////////
	public void
	SaveResumeMenuData() {

		// Each PushBaseTag is paired with a PopBaseTag. This outer Menu tag stays open until the
		// final pop, so every section below is nested under it.
		SaveData.PushBaseTag("[Battle][Menu]");

		SaveData.PushBaseTag("[Battle][Menu][Medal]");
		
		SaveData.SaveValueInt("[MedalThrowNum]", m_MedalThrowNum);
		SaveData.SaveValueUInt("[MedalThrowHdlNum]", m_hdlThrowMedal);
		SaveData.PushBaseTag("[Battle][Menu][MedalThrowInfo]");
		// The length is written before the entries, and each entry is keyed by its position,
		// starting at 0.
		SaveData.SaveValueInt("[Length]", m_MedalThrowList2.Count);
		
		int idx = 0;
		LinkedListNode<MedalThrowInfo> ch = m_MedalThrowList2.First;
		while(ch!=null) {
			SaveData.PushBaseTag("[Battle][Menu][MedalThrowInfo][" + idx + "]");	
			MedalThrowInfo throw_info = ch.Value;
			ch = ch.Next;
			
			SaveData.SaveValueUInt("[Handle]", throw_info.hdl);
			SaveData.SaveValueInt("[CharaID]", throw_info.chara_id);
			SaveData.SaveValueInt("[TargetID]", throw_info.target_id);
			SaveData.SaveValueInt("[TargetType]", (int)throw_info.target_type);
			SaveData.SaveValueInt("[CmndNo]", throw_info.cmnd_no);
			SaveData.SaveValueInt("[SubCmndNo]", throw_info.sub_cmnd_no);
			SaveData.PopBaseTag();
			idx++;
		}
		SaveData.PopBaseTag();
		
		SaveData.PopBaseTag();		//Medal

		// A second Menu tag, closed after the MedalRemain block, wraps the medal table and the
		// draw remains.
		SaveData.PushBaseTag("[Battle][Menu]");
		
		int[] save_medal_no = new int[m_MedalTableCmnd.MedalNum];
		for (int i = 0; i < m_MedalTableCmnd.MedalNum; i++) {

			MenuBattleMedalTable.BattleMedalInfo medal_info = m_MedalTableCmnd.GetBattleMedalInfo(i);

			int medal_no = medal_info.info.medal_no;
			// When a backup exists, its medal number is saved in place of the current one.
			if (medal_info.info_backup != null) {
				medal_no = medal_info.info_backup.medal_no;
			}
			save_medal_no[i] = medal_no;
		}
		SaveData.SaveValueIntArray("[MedalTable]", save_medal_no);

		SaveData.PushBaseTag("[Battle][Menu][MedalRemain]");
		
		// Each draw-rate entry is saved as icon type plus remaining count; loading matches them
		// back by type, not by index.
		SaveData.SaveValueInt("[Length]", m_drawing_medal.DrawRate.Length);

		for (int i = 0; i < m_drawing_medal.DrawRate.Length; i++) {
			SaveData.PushBaseTag("[Battle][Menu][MedalRemain][" + i + "]");
			SaveData.SaveValueInt("[Type]", (int)m_drawing_medal.DrawRate[i].icon);
			SaveData.SaveValueInt("[RemainNum]", m_drawing_medal.DrawRate[i].remain_num);
			SaveData.PopBaseTag();
		}
		SaveData.PopBaseTag();
		SaveData.PopBaseTag();
		
		SaveData.PushBaseTag("[Battle][Menu][Item]");

		int item_num = m_MedalTableItem.GetItemInfoNum();
		SaveData.SaveValueInt("[Length]", item_num);
		
		for (int i = 0; i < item_num; i++) {
			SaveData.PushBaseTag("[Battle][Menu][Item][" + i + "]");

			MenuBattleItemSelect.ItemInfo item_info = m_MedalTableItem.GetItemInfo(i);
			SaveData.SaveValueInt("[ItemID]", item_info.item_id);
			SaveData.SaveValueInt("[FirstRemineNum]", (int)item_info.first_remain_num);
			SaveData.SaveValueInt("[RemineNum]", (int)item_info.remain_num);
			
			SaveData.PopBaseTag();
		}
	
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][Menu][GuardTrg]");
		
		// Two passes are made over the enemy targets. The first counts MultiPurpose targets for
		// Length; the second writes them with indexes 0..n-1, so the indexes stay gapless even
		// when null or other targets are skipped.
		int saveCnt = 0;
		List<MenuBattleMedalTarget>target_lst = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		foreach( MenuBattleMedalTarget SaveTarget in target_lst) {
			if (SaveTarget == null) { continue; }
			if (SaveTarget.GetTargetState() == MenuBattleMedalTarget.TargetState.MultiPurpose) {
				saveCnt++;
			}
		}
		
		SaveData.SaveValueInt("[Length]", saveCnt);
		saveCnt = 0;
		
		foreach(MenuBattleMedalTarget SaveTarget in target_lst) {
			if (SaveTarget == null) { continue; }
			if (SaveTarget.GetTargetState() == MenuBattleMedalTarget.TargetState.MultiPurpose) {
				SaveData.PushBaseTag("[Battle][Menu][GuardTrg][" + saveCnt + "]");
				SaveData.SaveValueInt("[TargetID]", SaveTarget.TargetID);
				SaveData.SaveValueFloat("[TimeLimitRemain]", SaveTarget.PurposeTimeLimitRemain);				
				SaveData.SaveValueFloat("[TimeLimit]", SaveTarget.PurposeTimeLimit);				
				// Exactly three purpose medals per target are saved, matching the three
				// purposeMedal entries the loader reads.
				int[] medal = new int[3];
				for (int i = 0; i < 3; i++) {
					CmndMedal		medal_no	= SaveTarget.GetTargetInfoMedal(i);
					medal[i] = (int)medal_no;
				}
				SaveData.SaveValueIntArray("[PurposeMedal]", medal);
				SaveData.SaveValueBoolArray("[PurposeSuccess]", SaveTarget.GetSuccessPurpose());
				SaveData.PopBaseTag();
				saveCnt++;
			}
		}
		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][Menu][TimeLimitTrg]");
		
		int limitCnt = 0;
		List<MenuBattleMedalTarget>limit_list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		foreach(MenuBattleMedalTarget LimitTarget in limit_list) {
			if (LimitTarget == null) { continue; }
			// The same two-pass count-then-write as the guard targets. A target with both flags is
			// stored as ATTACK, because that check comes first.
			if (LimitTarget.IsTimeLimitAttack || LimitTarget.IsTimeLimitProhibitAttack) {
				limitCnt++;
			}
		}
		
		SaveData.SaveValueInt("[Length]", limitCnt);
		limitCnt=0;
		
		foreach(MenuBattleMedalTarget LimitTarget in limit_list) {
			if (LimitTarget == null) {continue;}
			if (LimitTarget.IsTimeLimitAttack == true || LimitTarget.IsTimeLimitProhibitAttack) {

				SaveData.PushBaseTag("[Battle][Menu][TimeLimitTrg][" + limitCnt + "]");
				
				SaveData.SaveValueInt("[TargetID]", LimitTarget.TargetID);
				SaveData.SaveValueFloat("[TimeLimitRemain]", LimitTarget.PurposeTimeLimitRemain);
				SaveData.SaveValueFloat("[TimeLimit]", LimitTarget.PurposeTimeLimit);
				
				if (LimitTarget.IsTimeLimitAttack) {
					SaveData.SaveValueByte("[TimeLimitType]", (byte)LIMIT_TYPE.ATTACK);
				} else {
					SaveData.SaveValueByte("[TimeLimitType]", (byte)LIMIT_TYPE.PROHIBITATTACK);
				}
			
				SaveData.SaveValueString("[TelopCmdName]", LimitTarget.TimeLimitAtkCmd);

				// The end command is taken from the battle data of the target's character. The
				// loader puts it back into NowSpecialWaitEndCmd and queues it when the target
				// completes.
				BattleCharaData p_data = BattleManager.GetBattleData(BattleManager.GetCharaId(true, (uint)LimitTarget.TargetID));
				SaveData.SaveValueUInt("[EndCmdId]", p_data.NowSpecialWaitEndCmd);
				
				SaveData.PopBaseTag();
				limitCnt++;
			}
		}
		SaveData.PopBaseTag();
		
		SaveData.PushBaseTag("[Battle][Menu][ComboTrg]");

		SaveData.SaveValueBool("[ComboFlg]", IsCombo);
		List<MenuBattleMedalTarget> combo_list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Combo);
		// Only the first combo target is written, together with m_ComboTargetIdx.
		if (IsCombo == true) {
			MenuBattleMedalTarget combo = combo_list[0];
			SaveData.PushBaseTag("[Battle][Menu][ComboTrg][" + 0 + "]");
			SaveData.SaveValueInt("[TargetIdx]", m_ComboTargetIdx);
			SaveData.SaveValueFloat("[TimeLimitRemain]", combo.PurposeTimeLimitRemain);
			SaveData.SaveValueFloat("[TimeLimit]", combo.PurposeTimeLimit);
			SaveData.SaveValueInt("[SetMedalNum]", combo.GetSuccessNum());
			int[] medal = new int[3];
			for (int i = 0; i < 3; i++) {
				CmndMedal medal_no = combo.GetTargetInfoMedal(i);
				medal[i] = (int)medal_no;
			}
			SaveData.SaveValueIntArray("[SetMedalArray]", medal);
			SaveData.PopBaseTag();
		}

		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Battle][Menu][AttackFever]");
		// The three fever flags and the fever amount are saved as they stand.
		SaveData.SaveValueBool("[AttackFeverReady]", IsFeverModeReady);
		SaveData.SaveValueBool("[AttackFever]", IsFeverMode);
		SaveData.SaveValueBool("[AttackFeverSent]", IsFeverModeSent);
		SaveData.SaveValueInt("[FeverAmount]", FeverAmount);
		SaveData.PopBaseTag();
		
		SaveData.PopBaseTag();		//Menu
	}
	
	/////////////
	public void
	LoadResumeMenuData(BattleResumeData.BattleMenuData _menu_data) {
		
		// Once m_resume_first is set, later calls return at once; nothing in this method clears
		// it.
		if (m_resume_first == true) { return; }
		m_resume_first = true;
		
		// ガード対象の再構成
		BattleResumeData.GuardTargetInfo[] guardInfoArray = _menu_data.guardInfoArray;
		if (guardInfoArray != null) {

			List<MenuBattleMedalTarget> target_lst = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
			foreach(BattleResumeData.GuardTargetInfo guard_info in guardInfoArray) {
				
				foreach(MenuBattleMedalTarget p_data in target_lst) {
					
					// Saved entries are matched to live targets by TargetID, and the inner loop
					// stops at the first match. A saved entry with no matching target is skipped.
					if (guard_info.target_id == p_data.TargetID) {

						byte charaId = BattleManager.GetCharaId(true, (uint)guard_info.target_id);
						BattleCharaData data = BattleManager.GetBattleData(charaId);

						// The target is rebuilt from the three saved medals and the time limit,
						// with the fourth argument taken from a SteffFlag bit test. On completion
						// the callback clears guard mode, zeroes nextActTime, queues the guard-end
						// command and flags the character.
						SetThreeTarget(guard_info.target_id,
						 new CmndMedal[]{	(CmndMedal)guard_info.purposeMedal[0], 
											(CmndMedal)guard_info.purposeMedal[1], 
											(CmndMedal)guard_info.purposeMedal[2]}, 
						guard_info.timeLimit, 
						(data.SteffFlag&128ul)!=0ul,
						/* ターゲット達成後コールバック処理 */
						() => {
							BattleChara p_battle_chara = BattleManager.GetBattleChara(charaId);
			
							data.ClearGuardMode();
							data.nextActTime = 0.0f;
							data.hdlTask = BattleManager.AddEventCommand(data.charaId, data.GetRunGuardEndCommand(), 
							                                             0, false);
							p_battle_chara.IsReserveGuardEndCommand = true;
						});
						
						// The saved limit and remaining time are applied after the target is set
						// up.
						p_data.SetResumeData(guard_info.timeLimit, guard_info.timeLimitRemine);
					
						break;
					}
				}
			}
		}
		// 強制実行対象の再構成
		BattleResumeData.TimelimitTargetInfo[] timeLimInfoArray = _menu_data.timeLimitInfoArray;
		if (timeLimInfoArray != null) {

			List<MenuBattleMedalTarget> target_lst = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
			foreach(BattleResumeData.TimelimitTargetInfo timeLimInfo in timeLimInfoArray) {

				foreach(MenuBattleMedalTarget p_data in target_lst) {
			
					if (timeLimInfo.target_id == p_data.TargetID) {
						
						byte charId = BattleManager.GetCharaId(true, (uint)timeLimInfo.target_id);
						BattleCharaData data = BattleManager.GetBattleData(charId);

						// The end command id is restored before either branch, because both
						// completion callbacks queue it.
						data.NowSpecialWaitEndCmd = timeLimInfo.endCmdId;

						if (timeLimInfo.type == LIMIT_TYPE.ATTACK) {
							// Both branches set nextActTime to 15 while the target is pending; the
							// completion callbacks set it back to 0.
							data.nextActTime = 15f;

							uint cmdId = timeLimInfo.endCmdId;

							// 攻撃コマンドの取得
							GDSBtlCmd.Data cmdData = GameDataManager.BattleCommand.SearchBtlCmdData(cmdId);
							
							// cmdData is looked up once and captured, so its danger flag feeds
							// both the target setup and the command queued later.
							SetTimeLimitAttackTarget(timeLimInfo.target_id, timeLimInfo.timeLimit,timeLimInfo.cmdName,cmdData.IsDanger(),
								/* ターゲット達成後コールバック処理 */
								() => {
									data.ClearTimeLimitAttackMode();
									//次のゲージは0から貯まる（ほんのわずかに時間がたってるけど･･･）
									data.nextActTime = 0.0f;

									//攻撃開始
									uint target_cmd = timeLimInfo.endCmdId;
									data.hdlTask = BattleManager.AddEventCommand(data.charaId,target_cmd, 0, cmdData.IsDanger());
									BattleChara p_battle_chara = BattleManager.GetBattleChara(data.charaId);
									p_battle_chara.IsResereveWaitEndCommand = true;
								});
						} else {
							data.nextActTime = 15f;

							// The prohibit branch takes two callbacks. The first calls
							// ClearProhibitAttackMode(true). The second clears the mode, plays the
							// time-up sound and queues the end command with its own danger lookup.
							// It reserves a guard end only when the SteffFlag bits tested with 6
							// are all clear.
							SetTimeLimitProhibitAttackTarget(timeLimInfo.target_id,timeLimInfo.timeLimit,
															/* 達成前コールバック処理 */
															() => {
																data.ClearProhibitAttackMode(true);
															},
															/* 達成後コールバック処理 */
															() => {
																data.ClearProhibitAttackMode();
																data.nextActTime = 0.0f;
																// カウントアップ音
																SoundManager.Play(SND_TYP.SE, SNDID_TARGETMEDAL_TIMEUP);

																//エンド攻撃開始
																uint target_cmd = timeLimInfo.endCmdId;
																GDSBtlCmd.Data cmdData = GameDataManager.BattleCommand.SearchBtlCmdData(target_cmd);
																data.hdlTask = BattleManager.AddEventCommand(data.charaId,	target_cmd, 
																	0, cmdData.IsDanger());

																//特殊死亡じゃない場合、自分を防御モードに戻す
																if ((data.SteffFlag&6ul)==0ul){
																	BattleChara p_battle_chara = BattleManager.GetBattleChara(data.charaId);
																	p_battle_chara.IsReserveGuardEndCommand = true;
																}
															});
						}
					
						p_data.SetResumeData(timeLimInfo.timeLimit, timeLimInfo.timeLimitRemine);
						break;
					}
				}
			}
		}

		// 道具情報の再構成
		if (_menu_data.itemInfoArray != null && _menu_data.itemInfoArray.Length > 0) {
			// Item counts are restored by item id, not by position.
			foreach(BattleResumeData.ItemInfo iteminfo in _menu_data.itemInfoArray) {
				m_MedalTableItem.SetResumeItemInfo(iteminfo.item_id, iteminfo.first_remine_num, iteminfo.remine_num);
			}
		}

		// メダルテーブルの再構成
		if (_menu_data.medalTable != null) {
			m_MedalTableCmnd.SetMedalTableAll((int[])_menu_data.medalTable);
		}

		// ルーレットの内容の再構成
		if (_menu_data.medalRemain != null) {
			//メダル残数

			foreach (BattleResumeData.MedalRemain medalInfo in _menu_data.medalRemain) {
				// Remaining counts are matched by icon type. Types with no draw-rate entry (idx <
				// 0) are skipped, and draw-rate entries missing from the save keep their current
				// counts.
				int idx = m_drawing_medal.SearchDrawRateIndex((BattleIconType)medalInfo.Type);
				if (idx < 0) { continue; }
				m_drawing_medal.DrawRate[idx].remain_num = medalInfo.RemainNum;
			}
		}
	}

	public void ResumeRoulette(byte _attack_id, int _trg_id) {

		List<MenuBattleMedalTarget> target_lst = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		foreach(MenuBattleMedalTarget trg in target_lst) {

			if (trg.TargetID == _trg_id) {
				// The first enemy target with that id starts the coroutine; if none matches, only
				// an error is logged.
				m_coroutine.Start(ReumeRoulette_Coroutine(_attack_id, trg));
				return;
			}
		}
		Debug.LogError("Resume Error!! This Target ID is Invalid!!!!!");
	}
	IEnumerator ReumeRoulette_Coroutine(byte _attack_id, MenuBattleMedalTarget _trg) {

		// m_IsCheckingMedalThrow stays true for the whole roulette and is cleared either at the
		// end or in the abort handler.
		m_IsCheckingMedalThrow = true;
		
		// A throw with command number 4 is created, and the list's last node is taken as its entry
		// so the roulette result can be written into it.
		uint medal_hdl = CreateThrowMedalInfo( _attack_id, _trg.TargetType, _trg.TargetID, 4, false);
		MedalThrowInfo throwInfo = m_MedalThrowList2.Last.Value;
		// For example, x = 2 stays 2, while x = 1 becomes 0.
		System.Action<int> GetResultRouletteFairy = (int x) => {
			throwInfo.sub_cmnd_no = (x==1) ? 0 : x;				// x = 0, 2, 3  1 は ROULLETE_VALUE_EMPTY（つまり命令なし）
		};
				
		// バトルコマンドの結果取得コールバック
		yield return m_coroutine.StartChild(RouletteFairy(_trg, GetResultRouletteFairy), 
		                                    () => { 
													// On abort the exclusive-menu and throw-check flags
													// are cleared, and the roulette is stopped and
													// hidden.
													Debug.LogError("Roulette Menu is Abort");
													
													//やめた
													IsRunningExcludeMenu = false;
													
													m_IsCheckingMedalThrow = false;
													ChildRouletteFairy.GetComponent<BattleRoulette>().AbortRoulette();
													ChildRouletteFairy.SetActive(false);
		});
		
		m_IsCheckingMedalThrow = false;
	}

	public void 
	ReumeSteal(int _trg_idx) {
		
		BattleManager.CommandData cmd = new BattleManager.CommandData();

		// The battle menu is disabled and no-act states are cleared before the steal runs as a
		// forced FORTUNE_STEAL command.
		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenu);
		BattleManager.ClearAllNoActSteff();
		cmd.commandId = DEF_BTL_CMD_DEF.FORTUNE_STEAL;

		IsPlaySteal = true;
		
		// The roulette result is recorded as (_trg_idx, 2) before the command runs.
		BattleManager.SetResultRoulleteInfo(_trg_idx, 2);
		cmd.force = true;

		BattleManager.RunPlayerCommand(cmd);
	}
	
	public void
	PhaseResetMenu() {
		// Clears the medal table and its positions, turns off panel clipping, and empties the
		// throw queue and count. It also clears both menu flags and then moves the timeline to the
		// current phase.
		m_MedalTableCmnd.ResetMedalTable();
		m_MedalTableCmnd.ResetMedalPosForChangePanel();
		m_PanelCmnd.clipping = UIDrawCall.Clipping.None;
		m_MedalThrowNum = 0;
		m_MedalThrowList2.Clear();
		this.m_IsCheckingMedalThrow = false;
		IsRunningExcludeMenu = false;
		
		// タイムライン更新
		m_menu_timeline.UpdatePhase(0, BattleManager.GetGrandBossPhase());
	}

	public void ResetMenuBreakTime() {
		if (MenuBreakTime != null) {
			MenuBreakTime.Reset();
		}
	}

	private void
	UpdateEscapeSwitch() {
		// The escape button is only disabled here when escape is not allowed; nothing in this
		// method re-enables it.
		if (BattleManager.IsEnableEscape() == false) {
			MenuCommonButton button = ButtonAvoid.GetComponent<MenuCommonButton>();
			if (button != null) {
            button.SetStateDisableButton();	//ボタンを押せなくする
			}
		}
	}
	
	private void
	ReleaseEscapeSwitch() {
		// Hides the escape button object outright instead of disabling it.
		ButtonAvoid.SetActive(false);
	}
	
	private void
	ReleaseShuffleSwitch() {
		ButtonShuffle.SetActive(false);
	}
}
