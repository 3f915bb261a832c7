/*
 * Turns thrown battle medals into battle commands, runs the skill-selection panel and picks
 * consumable items by priority rules. Thrown medals are queued as MedalThrowInfo entries, and
 * CheckMedal takes the head of m_MedalThrowList2 and dispatches on its cmnd_no. Skill throws come
 * from EventCallbackDecideSkill while the SelectMenuSkill coroutine waits, and the
 * wait_select_skill and is_fly_skill_icon flags connect the two. CompleteCombo sets
 * IsComboComplete before it calls CheckMedal, so the queued combo medal runs as a combo attack.
 * CheckUsingItemPriority and CheckEffectiveItemForPlayer both test players against the priority
 * table through CheckCondition.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public partial class MenuBattleMain : MonoBehaviour
{
	/// <summary>
	/// Coroutine that plays the combo telop, queues the combo command and clears combo state
	/// afterwards. IsComboComplete stays true until after CheckMedal at the end, so that call takes
	/// the combo-complete branch of the cmnd_no 5 case.
	/// </summary>
	IEnumerator CompleteCombo(byte _attckerId, MenuBattleMedalTarget _trg, int _throw_index)
	{
		IsComboComplete = true;
		UInt32 medalid = (UInt32)_trg.GetSetMedalIdForCombo();
		int cmd_id = 0;
		// A medal id of 65536 maps straight to PLAYER_COMBO_000021. Every other id is looked up in
		// the combo command table.
		if(medalid == 65536u)
		{
			cmd_id = DEF_BTL_CMD_DEF.PLAYER_COMBO_000021;
		}
		else
		{
			cmd_id = (int)GameDataManager.BattleComboCmd.SearchCmdData(medalid);
		}
		// Queues a throw entry with 5, the value CheckMedal's combo branch tests in cmnd_no. The
		// combo command id goes into sub_cmnd_no, which that branch runs as the command.
		UInt32 hdl = CreateThrowMedalInfo(_attckerId, _trg.TargetType, _trg.TargetID, 5, true);
		MedalThrowInfo info = SearchThrowMedalInfo(hdl);
		info.sub_cmnd_no = cmd_id;
		TelopComboSkill.SetActive(true);
		MenuSlideInOut menu = TelopComboSkill.gameObject.GetComponent<MenuSlideInOut>();
		GDSBtlCmd.Data data = BattleManager.GetBtlCmd().SearchBtlCmdData((UInt32)cmd_id);

        if (TelopComboSkillLabel != null) {
            TelopComboSkillLabel.text = data.GetCmdName();
        }
		menu.PlayAnime();
		SoundManager.Play(SND_TYP.SE, Constants.SE.SYS_COMBO_WORD, 1f, 0f, 0f);
		yield return m_coroutine.StartWaitForSeconds(0.4f);
		// Noun key is the command text id plus 1000000, padded to eight digits. For example,
		// cmdTextId 42 gives 1000042 and the key "01000042".
		GDSText.Noun text = GameDataManager.BattleText.SearchNoun((data.cmdTextId + 1000000u).ToString("00000000"));
		if(text != null)
		{
			TelopComboSkillOutLineLabel.text = text.m_text;
		}

		// Plays a clone of the outline telop so the template stays untouched. The clone runs tween
		// list 0, then list 1 after a 0.2 s delay, and destroys itself when the second tween
		// completes.
		GameObject telop = Instantiate (TelopComboSkillOutLine) as GameObject;
		telop.transform.parent = TelopComboSkillOutLine.transform.parent;
		telop.transform.localPosition = TelopComboSkillOutLine.transform.localPosition;
		telop.transform.localRotation = TelopComboSkillOutLine.transform.localRotation;
		telop.transform.localScale = TelopComboSkillOutLine.transform.localScale;
		telop.SetActive (true);
		MenuCommonAnimation anime = telop.GetComponent<MenuCommonAnimation>();
		anime.PlayListIndex = 0;
		anime.RunTween();
		anime.OnCompeteFunc =() =>{
			anime.PlayListIndex = 1;
			anime.Delay = 0.2f;
			anime.RunTween();
			anime.OnCompeteFunc = () =>{
				anime.StopTween();
				if(telop)
				{
					Destroy(telop);
				}
			};
		};
		// Medals and target frames are reset only after the slide-in telop finishes.
		while(menu.isPlayingAnime)
		{
			yield return null;
		}
		_trg.ResetMedal();
		int node_num = _trg.GetTargetNodeNum();
		for(int node_idx = 0; node_idx < node_num ; ++node_idx) 
		{
			ChangeTargetNodeFrameCircle(_trg,node_idx);
		}

		//メダル演出のリセット
		CheckMedal();
		m_ComboMedalThrowCnt = 0;
		IsComboComplete      = false;
		Debug.Log ("Combo is Finish!!:" + IsComboComplete);
	} 

	/// <summary>
	/// Consumes at most one queued throw per call, from the head of m_MedalThrowList2, and turns it
	/// into a BattleManager command. Several paths return early without running a command. A busy
	/// combo leaves the entry in the queue, so a later call retries it. Invalid entries, unknown
	/// items and any cmnd_no without a case, such as the -1 set by EventCallbackCancelSkill, are
	/// logged and dropped.
	/// </summary>
	private void CheckMedal()
	{
		if(m_MedalThrowList2.Count<=0)
		{
			return;
		}
		BattleManager.CommandData data = new BattleManager.CommandData();
		var node = m_MedalThrowList2.First;
		if(node==null)
		{
			return;
		}

		MedalThrowInfo info = node.Value;
		Debug.Log ("[CheckMedal][CMD:" + node.Value.cmnd_no + "][SUB_CMD:"+node.Value.sub_cmnd_no + "]");
		// 0 runs the reserved Okosama command and 3 runs the attacker's CrystalMagCmdID. If no
		// battle data is found for the attacker, commandId keeps its default.
		if(info.cmnd_no == 0)
		{
			data.commandId = (UInt32)BattleManager.ReservedCommandId.Okosama;
		}else if(info.cmnd_no == 3)
		{
			int idx = BattleManager.GetAttackerCharaIndex();
			BattleCharaData targetData = BattleManager.GetBattleData( BattleManager.GetCharaId(false,(UInt32)idx));
			if(targetData != null)
			{
				data.commandId = targetData.CrystalMagCmdID;
			}
		}else if(info.cmnd_no == 1)
		{

			// For 1, sub_cmnd_no is an item id. A consumable item is forced with its battle
			// command, and PLAYER_ITEM_000009 also sets the network result's is_use_cookie flag.
			GDSItemConfig.ConsumeInfo itemInfo = GameDataManager.ItemConfig.SearchConsume((UInt32)info.sub_cmnd_no);
			if(itemInfo != null)
			{
				if(itemInfo.GetBtlCmd() == DEF_BTL_CMD_DEF.PLAYER_ITEM_000009)
				{
					BattleManager.GetResultInfoForNetwork().is_use_cookie = true;
				}
				data.commandId = itemInfo.GetBtlCmd();
				data.force = true;
			}
			else
			{
				// SYSTEM_AUTO_HEAL is not an item, so it gets its own path. It targets the active
				// player with the lowest Hp/MaxHp and returns without counting toward
				// m_MedalThrowNum.
				if(info.sub_cmnd_no == DEF_BTL_CMD_DEF.SYSTEM_AUTO_HEAL)
				{
					data.commandId = (UInt32)info.sub_cmnd_no;
					data.force = true;
					BattleManager.CommandData healData = data;

					//HP一番低い人を全快
					BattleChara[] active_chara = BattleManager.GetActiveBattleCharaAll(false);
					if(active_chara == null)
					{
						return;
					}

					BattleCharaData healTarget = null;
					float dwHpRed = 1;
					foreach(BattleChara chara in active_chara)
					{
						BattleCharaData param = BattleManager.GetBattleData(chara.charaId);
						float hprate = (float)param.Hp/(float)param.MaxHp;

						// The first character is always taken and later ones replace it only when
						// strictly lower, so ties keep the earlier one. For example, rates 0.5,
						// 0.3, 0.3 pick the second character.
						if(healTarget == null || hprate<dwHpRed)
						{
							healTarget = param;
							dwHpRed = hprate;
						}
						    
					}
					if(healTarget == null)
					{
						return;
					}
					healData.targetIndex = BattleManager.GetCharaIndex(healTarget.charaId);

					BattleManager.RunPlayerCommandAutoHeal(healData);
					m_MedalThrowList2.RemoveFirst();
					return;
				}

				Debug.LogError("### MEDAL THROW ERROR: item not found.:" + (UInt32)info.sub_cmnd_no);
				m_MedalThrowList2.RemoveFirst ();
				return;
			}
		}else if(info.cmnd_no == 2)
		{
			// 2 is a skill throw. The command comes from sub_cmnd_no and the acting player is
			// forced from chara_id.
			data.forcePlayerIndex = BattleManager.GetCharaIndex((byte)info.chara_id);
			data.commandId = (UInt32)info.sub_cmnd_no;
		}else if(info.cmnd_no == 4)
		{
			// For 4, sub_cmnd_no is the roulette result. 0 scatters, 2 steals and disables the
			// battle menu, and 3 starts drop fever. The result info records 0 as 1, and other
			// values as given.
			int get_type = info.sub_cmnd_no;
			if(get_type == 0)
			{
				data.commandId = DEF_BTL_CMD_DEF.FORTUNE_BARAMAKI;
				BattleManager.SetRouletteState(BattleManager.SaveRouletteType.NONE,-1);
			}
			else if(get_type == 2)
			{
				MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenu);
				BattleManager.ClearAllNoActSteff();
				data.commandId = DEF_BTL_CMD_DEF.FORTUNE_STEAL;
				IsPlaySteal = true;
				BattleManager.SetRouletteState(BattleManager.SaveRouletteType.NONE,-1);
			}
			else if(get_type == 3)
			{
				SetStateDropFever();
				BattleManager.ClearAllNoActSteff();
				BattleManager.AddEventDropFever(BattleManager.GetAttackerCharaID(),BattleManager.GetCharaId(true,(UInt32)info.target_id));
			}
			BattleManager.SetResultRoulleteInfo(info.target_id,get_type==0?1:get_type);
			data.force = true;
		}else if(info.cmnd_no == 7)
		{
			///ガード解除
			data.commandId = DEF_BTL_CMD_DEF.SKILL_GUARD_BREAK;
			data.force = true;
			// For 7, the guard break sets isGuardClearWait on the enemy target. When bit 128 of
			// its SteffFlag is set, the reserved Tume command is run instead of SKILL_GUARD_BREAK.
			BattleCharaData param = BattleManager.GetBattleData(BattleManager.GetCharaId(true,(UInt32)info.target_id));
			if(param != null)
			{
				//ガード抜き中はガードクリアする
				param.isGuardClearWait = true;
				//精神統一中はツメを使う
				if((param.SteffFlag & 128UL) != 0)
				{
					data.commandId = (UInt32)BattleManager.ReservedCommandId.Tume;
				}
			}
			TelopGuardBreak.gameObject.SetActive(true);
			SoundManager.Play(SND_TYP.SE, Constants.SE.SYS_BREAK, 1f, 0f, 0f);

		}else if(info.cmnd_no == 6)
		{
			data.commandId = (UInt32)BattleManager.ReservedCommandId.GuardBreakOkosama;
		}else if(info.cmnd_no == 5)
		{
			// A combo attack runs only after CompleteCombo has set IsComboComplete and the entry
			// carries a command. The target saved when the combo started overrides the entry's
			// target and is then cleared to -1.
			if(IsComboComplete && info.sub_cmnd_no != -1)
			{
				int combo_cmd_id = info.sub_cmnd_no;
				data.commandId = (UInt32)combo_cmd_id;
				data.force = true;
				if( m_ComboTargetIdx >= 0 ) {
					info.target_id = m_ComboTargetIdx;
				}
				//リセット
				m_ComboTargetIdx = -1;

                BattleManager.AddEventCombo(true);
				IsCombo = false;
				Debug.Log ("COMBO ATTAK!:" + data.commandId);
			}
			else
			{
				// The first combo medal only arms the combo target for 10 and remembers the enemy
				// index. No command runs for it. While a combo is armed or completing, the entry
				// stays queued.
				if(IsCombo==false 
				   && IsComboComplete==false)
				{
					List<MenuBattleMedalTarget> trgList = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Combo);
					trgList[0].SetupCombo();
					trgList[0].SetTargetStateMultiPurpose(10f);

                    BattleManager.AddEventCombo(false);
					m_ComboTargetIdx = info.target_id;
					IsCombo = true;
					m_MedalThrowList2.RemoveFirst();
				}
				else
				{
					Debug.Log ("Combo Wait Act");
				}
				return;
			}
		}else
		{
			Debug.LogError("### MEDAL THROW ERROR");
			m_MedalThrowList2.RemoveFirst ();
			return;
		}

		// Both target types use target_id directly as the target index.
		if(info.target_type == MenuBattleMedalTarget.TargetTypes.Enemy)
		{
			data.targetIndex = info.target_id;
		}
		else
		{
			data.targetIndex = info.target_id;
		}

		m_MedalThrowList2.RemoveFirst ();
		++m_MedalThrowNum;
		// Every third consumed medal also queues a character change. Forced commands get the
		// change event before the command, and other commands get it after. The counter then
		// returns to 0.
		if(m_MedalThrowNum >= 3)
		{
			if(data.force)
			{
				BattleManager.AddEventCharaChange(false);
				BattleManager.RunPlayerCommand(data);
			}
			else
			{
				BattleManager.RunPlayerCommand(data);
				BattleManager.AddEventCharaChange(false);
			}
			m_MedalThrowNum =0;
		}
		else
		{
			BattleManager.RunPlayerCommand(data);
		}
	}
	/// <summary>
	/// Maps a party slot to its party command, using battle data id _index+1. A negative index
	/// gives 0, and a character with no party command falls back to ID_ONE_MORE_SLASH.
	/// </summary>
	private int SelectPartySkillCmd(int _index)
	{
		if(_index <0)
		{
			return 0;
		}
		BattleCharaData param = BattleManager.GetBattleData((byte)(_index+1));
		UInt32 cmd_id = param.GetRunPartyCommand();
		if(cmd_id == 0)
		{
			cmd_id = (UInt32)Constants.BTLCMD.ID_ONE_MORE_SLASH;
		}
		return (int)cmd_id;
	}
	private int SelectHealCmd()
	{

		UInt32 cmdId = (UInt32)Constants.BTLCMD.ID_CONCENTRATE_HEAL_LEAF;
		return (int)cmdId;
	}
	
	/// <summary>
	/// Queues a forced draw of the given medal type, shown after 0.6 s, and refreshes the command
	/// table by the matching name. Valid types are 0 to 5, and any other index throws on the name
	/// array.
	/// </summary>
	public void LotForceNextMedal(int _select_medal_type)
	{
		string[] name =
		{
			"cmd_attack",
			"cmd_heal",
			"cmd_skill",
			"cmd_special",
			"cmd_fairy",
            "cmd_combo"
		};

		DrawNextMedalInfo info = new DrawNextMedalInfo();
		info.DrawingMedalNext     = _select_medal_type;
		info.DrawingMedalNextTime = 0.6f;
		m_NextDrawingMedalInfo.AddLast(info);

        m_MedalTableCmnd.MedalRandomChangeRefresh(name[_select_medal_type]);
	}

	public void ForceMedalReflesh(bool _force = false)
	{
		m_MedalTableCmnd.MedalAllRefresh(_force);
	}

	public bool IsOpenSelectWindow()
	{
		// Returns true while either wait_select_skill or wait_select_item is still false.
		return (wait_select_skill==false | wait_select_item==false);
	}
	/// <summary>
	/// Coroutine that shows the skill panel for the current attacker and waits for a skill throw, a
	/// cancel or a battle state that ends the choice. It then plays the panel out and restores the
	/// command panel.
	/// </summary>
	private IEnumerator SelectMenuSkill()
	{
		m_PanelCmnd.clipping = UIDrawCall.Clipping.AlphaClip;
		m_PanelSkill.gameObject.SetActive(true);

        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleManuMainPanel);

		//メダル位置を元に戻しておく(テーブルを廃止して本来のテーブルを表示するため位置が崩れている)
		m_MedalTableCmnd.ResetMedalPosForChangePanel();

		m_ShowTargetPlayerIndex = BattleManager.GetAttackerCharaIndex();
		MenuBattleSkillSelect skill_select = m_MedalTableSkill;
		m_MedalTableSkill2.gameObject.SetActive(false);
		m_MedalTableSkill3.gameObject.SetActive(false);
		// Attacker index 1 uses the second table and 2 uses the third. Every other index, 0
		// included, keeps the first table.
		if( m_ShowTargetPlayerIndex == 1 ) {
			skill_select = m_MedalTableSkill2;
			m_MedalTableSkill.gameObject.SetActive(false);
			m_MedalTableSkill3.gameObject.SetActive(false);
		}
		else if( m_ShowTargetPlayerIndex == 2 ) {
			skill_select = m_MedalTableSkill3;
			m_MedalTableSkill.gameObject.SetActive(false);
			m_MedalTableSkill2.gameObject.SetActive(false);
		}
		skill_select.gameObject.SetActive(true);
		skill_select.ResetBeforeShow();
		m_TableSkillBackButton.Object = skill_select.gameObject;

		// wait_count is decremented by the tween's completion callback, so the loop holds the
		// coroutine until the slide-in tween has finished.
		int wait_count = 1;
		MenuCommonAnimation canm = m_PanelSkill.gameObject.GetComponent<MenuCommonAnimation>();
		canm.PlayListIndex = 0;
		canm.OnCompeteFunc = () =>
		{
			--wait_count;
		};
		canm.RunTween();
		while(wait_count > 0) yield return null;

		Vector3 ANIME_THROW_SKILL_POS = new Vector3(0f, 866f, -100f);

		AnimeThrowMedalBG.transform.localPosition = ANIME_THROW_SKILL_POS + new Vector3(0,10f,10f);
		AnimeThrowMedalBG.gameObject.SetActive(true);
		MenuCommonAnimation canm_bg = AnimeThrowMedalBG.gameObject.GetComponent<MenuCommonAnimation>();
		canm_bg.PlayListIndex = 0;
		canm_bg.RunTween();

		//スキルを投げる際、演出用動画を追加
		if((MovieUseSkill != null) && (MovieTexUseSkill == null)) {
			MovieTexUseSkill = MovieManager.CreateRequestUITexture(MovieUseSkill, ChildExtraPanel, MovieManager.SCALE.MOVIE_SIZE, MovieManager.DIR.DOWN);
			MovieTexUseSkill.pivot = UIWidget.Pivot.TopLeft;
			MovieTexUseSkill.depth = 80;
			MovieTexUseSkill.transform.localPosition = ANIME_THROW_SKILL_POS;
		}

		if((MovieUseSkill != null) && (MovieTexUseSkill != null)) {
			MovieTexUseSkill.gameObject.SetActive(true);
			MovieUseSkill.Play();
		}


		wait_select_skill = false;

		byte chara_id = BattleManager.GetCharaId(false,(UInt32)m_ShowTargetPlayerIndex);
		BattleCharaData attacker_data = BattleManager.GetBattleData(chara_id);
		//グランドボスで注意が必要なスキルスロットにアイコンを出す
		if(BattleManager.IsGrandBossBattle() == true && m_MedalTableCmnd.IsSkillMedalAttention == true) {
			// In a grand boss fight, the phase table is keyed by the enemy's charaDataId times
			// 100. Each rune id of the current phase marks the matching skill slot with an
			// attention icon.
			BattleCharaData enemy_param = BattleManager.GetBattleData(BattleManager.GetCharaId(true,0));
			GDSGrandBossConfig.Phase phase = GameDataManager.GrandBossConfig.SearchPhase( enemy_param.charaDataId * 100u );
			if(phase != null && phase.data_list != null) {
				GDSGrandBossConfig.Phase.Data phase_data = phase.data_list[BattleManager.GetGrandBossPhase()];
				foreach( uint rune_id in phase_data.rune_list ) {
					skill_select.SetAttentionItem((int)rune_id);
				}
			}
		}
		// Waits until a skill is thrown or cancelled, a retry starts, no active player remains,
		// fever mode begins or the attacker is missing or dead. The movie is restarted whenever it
		// stops.
		while(wait_select_skill==false && m_RunningMenuRetry == false && BattleManager.GetActiveCharaNum(false)>0 && IsFeverMode==false && attacker_data!=null && attacker_data.isDeath == false )
		{
			if((MovieUseSkill != null) && (MovieUseSkill.IsPlaying() == false)) {
				MovieUseSkill.Play();
			}
			yield return null;
		}

		if( (MovieUseSkill != null) && (MovieTexUseSkill != null) ) {
			MovieUseSkill.Stop();
			MovieTexUseSkill.gameObject.SetActive(false);
		}

		canm_bg.PlayListIndex = 1;
		canm_bg.RunTween();

		int no_selectable_player = -1;
		if( m_ShowTargetPlayerIndex != 0 ) {
			no_selectable_player = BattleManager.GetAttackerCharaIndex();
		}

		// Setting the index to -1 makes EventCallbackDecideSkill reject any further throws once
		// the panel is closing.
		m_ShowTargetPlayerIndex = -1;
		skill_select.ResetInitialPosition();

		wait_count = 1;
		canm.PlayListIndex = 1;
		canm.OnCompeteFunc = () =>
		{
			--wait_count;
		};
		canm.RunTween();
		while(wait_count > 0) yield return null;

		AnimeThrowMedalBG.gameObject.SetActive(false);

		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.BattleManuMainPanel);
		m_PanelCmnd.clipping = UIDrawCall.Clipping.None;
		m_PanelSkill.gameObject.SetActive(false);
		is_fly_skill_icon = false;
	}


	/// <summary>
	/// Drag handler for a skill medal in the open table. It returns true only when a throw toward a
	/// living enemy has been queued. Clicks, a throw already in flight, a closed table, a missing
	/// slot and too little MP all return false.
	/// </summary>
	private bool EventCallbackDecideSkill(int _no,Vector2 _pos,Vector2 _delta,UISprite _spr,bool _click,UInt32 _medal_hdl)
	{
		if(is_fly_skill_icon == true || m_ShowTargetPlayerIndex < 0)
		{
			return false;
		}
		//クリックされたかどうか
		if(_click == true)
		{
			return false;
		}

		//ターゲットの絞り込み
		MenuBattleSkillSelect select_skill = GetMedalTableSkill((uint)m_ShowTargetPlayerIndex);
		MenuBattleSkillSelect.SkillInfo skill_info = select_skill.GetSkillInfo(_no);
		if(skill_info == null)
		{
			return (false);
		}
		//スキルMPが不足してるならメダル投げ出せないよ
		if(skill_info.consume_mp > m_menu_playerstatus.GetMP(m_ShowTargetPlayerIndex))
		{
			PlaySeDisableControlMedal();
			return false;
		}


		string name = null;
		name = skill_info.item_id.ToString("d09");
		if(string.IsNullOrEmpty(name))
		{
			return false;
		}

		List<MenuBattleMedalTarget> trgList = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		MenuBattleMedalTarget trg = null;
		float min = 0f;
		// Picks the living enemy whose direction from the release point best matches the drag. The
		// score is the dot product of the two unit vectors, and only positive scores can win. For
		// example, with a drag of (0,1), a target straight up scores 1 and one at 45 degrees about
		// 0.707. Targets at 90 degrees or more are never chosen.
		foreach(MenuBattleMedalTarget target in trgList)
		{
			if(!target.IsAlive)	continue;

			Vector2 dist = new Vector2(target.transform.localPosition.x,target.transform.localPosition.y) - _pos;
			float dot = Vector2.Dot(dist.normalized,_delta.normalized);
			if(dot > min)
			{
				min             = dot;
				trg             = target;
			}
		}
		if(trg == null)
		{
			return false;
		}


		// Queues a skill throw, type 2, for battle data id index+1. Its sub_cmnd_no carries the
		// skill's command id, which CheckMedal's case 2 runs.
		UInt32 medal_hdl = CreateThrowMedalInfo((byte)(m_ShowTargetPlayerIndex+1),trg.TargetType,trg.TargetID,2); 
		MedalThrowInfo info = SearchThrowMedalInfo(medal_hdl);
		if(info != null)
		{
			info.sub_cmnd_no = (int)skill_info.command_id;
		}
		is_fly_skill_icon = true;
		// When the line animation completes, the target shows the skill medal and effects. Setting
		// wait_select_skill ends SelectMenuSkill's wait, and targets with a time-limit prohibit
		// react to the attack.
		CoroutineTask task = new CoroutineTask(ViewThrowMedalLine(_pos,_delta,(byte)trg.TargetID,trg.TargetType,false,2)).OnComplete(
			(x) =>
			{
				if(trg == null)
				{
					return;
				}
				UISprite sprite = skill_info.sprite;
				if(sprite != null)
				{
					trg.SetMedal(sprite.atlas, sprite.spriteName, CmndMedal.Attack);
				}
				PlayEffectAttachMedal (trg.gameObject, Vector3.zero);
				SoundManager.Play(SND_TYP.SE, Constants.SE.SYS_MEDAL_POP, 1f, 0f, 0f);
				trg.VanishingNode (false);
				wait_select_skill = true;
				if(trg.IsTimeLimitProhibitAttack == true)
				{
					EventCallbackAttackProhibitAttack(trg.TargetID);
				}
			}
		);
		// Runs after the child coroutine ends. It clears the fly flag so new throws are accepted,
		// ends the wait again and removes every leftover child object named "Line".
		m_coroutine.StartChild(task, () =>{
			is_fly_skill_icon = false;
			wait_select_skill = true;
			trg.VanishingNode (false);
			
			//演出に残された線を削除する
			UILines[] allChildren = m_lineParent.GetComponentsInChildren<UILines>();
			foreach(UILines child in allChildren){
				if(child.gameObject.name == "Line")
				{
					Destroy(child.gameObject);
				}
			}
		});

		return true;
	}
	
	/// <summary>
	/// Moves the sprite toward the target at 3600 units per second, measuring from the sprite
	/// position offset by _pos. When the remaining distance fits in one frame's step, it moves the
	/// rest and stops. At 60 fps the step is 60, so a distance of 100 takes one step of 60 and then
	/// one of 40.
	/// </summary>
	private IEnumerator ThrowMedalAnimeSub(UISprite _spr,Vector2 _pos,MenuBattleMedalTarget _trg)
	{
		if(_spr==null)
		{
			yield break;
		}

		bool is_state_end = false;
		while(is_state_end==false)
		{
			if(_spr==null)
			{
				yield break;
			}

			Vector3 lpos = _spr.transform.localPosition + new Vector3(_pos.x,_pos.y,0);
			Vector2 ndist = _trg.TargetPos - new Vector2(lpos.x,lpos.y);
			float upd = 3600f*Time.deltaTime;
			float delta = ndist.magnitude;
			if(Mathf.Abs(delta) > upd)
			{
				delta = upd * ((delta>0)? 1:-1);
			}
			else
			{
				is_state_end = true;
			}
			_spr.transform.localPosition = _spr.transform.localPosition + new Vector3(ndist.x,ndist.y,0).normalized*delta ;
			yield return null;
		}
	}

	/// <summary>
	/// Marks the throw entry with -1 for command, sub command and target, so CheckMedal drops it
	/// through its error branch. Clearing the flags ends SelectMenuSkill's wait and accepts new
	/// throws.
	/// </summary>
	private void EventCallbackCancelSkill(UInt32 _medal_hdl)
	{
		MedalThrowInfo info = SearchThrowMedalInfo ( _medal_hdl);
		if(info!=null)
		{
			info.cmnd_no     = -1;
			info.sub_cmnd_no = -1;
			info.target_id   = -1;
		}

		if(DebugParamPlugins.IsEnableBattleTurnMode == true) 
		{
			BattleManager.UpdateTurnTime(0.2f);
			ResetMenuBreakTime();
		}

		//ウェイトを消す
		wait_select_skill = true;
		is_fly_skill_icon = false;
		PlaySeDisableControlMedal();
	}


	/// <summary>
	/// Returns 0 when the item id is unknown or the item is not a consumable. Otherwise it returns
	/// the consumable's battle command.
	/// </summary>
	private int GetCommandIDFromItemID(int _item_id)
	{
		GDSItemConfig.BaseInfo itemInfo = GameDataManager.ItemConfig.SearchAll((UInt32)_item_id);
		if(itemInfo == null)
		{
			return 0;
		}

		GDSItemConfig.ConsumeInfo consumeInfo = itemInfo as GDSItemConfig.ConsumeInfo;
		if(consumeInfo == null)
		{
			return 0;
		}

		return (int)consumeInfo.GetBtlCmd();
	}

	/// <summary>
	/// Walks the priority table in order and returns the first item that is in stock, has consume
	/// data and suits at least one party member. Members already holding a reserved target command
	/// for that item's first effect value are skipped. If no item qualifies, item_id stays 0 and
	/// the player list is empty.
	/// </summary>
	private ItemPriorityCheck CheckUsingItemPriority()
	{
		ItemPriorityCheck ret = new ItemPriorityCheck();
		ret.item_id = 0;
		ret.players_idx = new List<int>();
		//設定上、先のアイテムから順に評価
		GDSBtlItemPriority.ItemPriorityInfo[] data = GameDataManager.BattleItemPriority.ItemPriorityInfoArray;
		foreach(GDSBtlItemPriority.ItemPriorityInfo info in data)
		{
			//アイテムが見つからなかったらパス
			MenuBattleItemSelect.ItemInfo mbInfo = m_MedalTableItem.SearchItemInfo((UInt32)info.item_id);
			if(mbInfo == null || mbInfo.remain_num <=0)
			{
				continue;
			}

			//アイテム情報のコマンドに有効なデータがなかったらパス
			GDSItemConfig.ConsumeInfo itemInfo = GameDataManager.ItemConfig.SearchConsume((UInt32)info.item_id);
			if(itemInfo == null)
			{
				continue;
			}

			//対象のプレイヤーごとに有効かどうか調査
			int[] thresholds = new int[16];
			for(int j = 0; j < 16;j++)
			{
				thresholds[j] = -1;
			}
			GDDPlayerData pdata = PlayDataManager.PlayerData;
			for(int i = 0; i < pdata.PartyNum; i++)
			{
				bool ret_chk = true;
				bool is_group = false;
				if(BattleManager.IsExistReserveTargetCommand(itemInfo.effect_array[0].param_val,i,false))
				{
					continue;
				}
				//一つでも条件にそぐわないものがあったら、そいつはお呼びでない
				for(int j = 0; info.conds != null && j < info.conds.Length; j++)
				{
					ret_chk = CheckCondition(info.conds[j].type,i,info.conds[j].value);
					if(ret_chk == false)
					{
						break;
					}
					//個別条件の場合は別処理
					else if(info.conds[j].type == GDSBtlItemPriority.ItemPriorityCondType.HP_LEAST)
					{
						is_group = true;
						BattleCharaData target_param = BattleManager.GetBattleData(BattleManager.GetCharaId(false,(UInt32)i));
						if(target_param == null)
						{
							break;
						}
						int target_hp_rate = Mathf.FloorToInt((float)target_param.Hp*100f/(float)target_param.MaxHp);

						//同じループで2つ条件をセットされていた場合
						if(thresholds[j] < 0 || thresholds[j] > target_hp_rate)
						{
							thresholds[j] = target_hp_rate;
						}
						else
						{
							ret_chk = false;
							break;
						}
					}
					else if(info.conds[j].type == GDSBtlItemPriority.ItemPriorityCondType.MP_LEAST)
					{
						is_group = true;
						BattleCharaData target_param = BattleManager.GetBattleData(BattleManager.GetCharaId(false,(UInt32)i));
						if(target_param == null)
						{
							break;
						}
						int target_mp_rate = Mathf.FloorToInt((float)target_param.Mp*100f/(float)target_param.MaxMp);

						//同じループで2つ条件をセットされていた場合
						if(thresholds[j] < 0 || thresholds[j] > target_mp_rate)
						{
							thresholds[j] = target_mp_rate;
						}
						else
						{
							ret_chk = false;
							break;
						}
					}
					else if(info.conds[j].type == GDSBtlItemPriority.ItemPriorityCondType.DEAD)
					{
						// ret.item_id is non-zero here only when an earlier player already matched
						// this same item, so a DEAD condition picks at most one fallen player.
						if(ret.item_id != 0)
						{
							ret_chk = false;
							break;
						}
					}
					else if(info.conds[j].type == GDSBtlItemPriority.ItemPriorityCondType.PARTY_HP_LESS_THAN)
					{
						int total_hp = 0;
						int total_max_hp = 0;
						for(int total_idx=0;total_idx<pdata.PartyNum;total_idx++){
							byte char_id = BattleManager.GetCharaId(false,(UInt32)total_idx);
							BattleCharaData target_param = BattleManager.GetBattleData(char_id);
							if(target_param == null)
							{
								break;
							}
							total_hp += target_param.Hp;
							total_max_hp += target_param.MaxHp;
						}
						BattleCharaData use_target_param = BattleManager.GetBattleData(BattleManager.GetCharaId(false,(UInt32)i));
						if(use_target_param.isDeath)
						{
							ret_chk = false;
							break;
						}
						// The party-wide rate is the same for every player, so only the first
						// living player to reach this check is accepted. Later players fail the
						// strict comparison.
						int target_total_hp = Mathf.FloorToInt((float)total_hp*100f/(float)total_max_hp);

						//全体HPが一番の人に掛けるべ異もの
						if(thresholds[j] < 0 || thresholds[j] > target_total_hp)
						{
							thresholds[j] = target_total_hp;
						}
						else
						{
							ret_chk = false;
							break;
						}
					}
					else if(info.conds[j].type == GDSBtlItemPriority.ItemPriorityCondType.PARTY_MP_LESS_THAN)
					{
						int total_mp = 0;
						int total_max_mp = 0;
						for(int total_idx=0;total_idx<pdata.PartyNum;total_idx++){
							byte char_id = BattleManager.GetCharaId(false,(UInt32)total_idx);
							BattleCharaData target_param = BattleManager.GetBattleData(char_id);
							if(target_param == null)
							{
								break;
							}
							total_mp += target_param.Mp;
							total_max_mp += target_param.MaxMp;
						}
						BattleCharaData use_target_param = BattleManager.GetBattleData(BattleManager.GetCharaId(false,(UInt32)i));
						if(use_target_param.isDeath)
						{
							ret_chk = false;
							break;
						}
						int target_total_mp = Mathf.FloorToInt((float)total_mp*100f/(float)total_max_mp);

						//全体MPが一番の人に掛けるべ異もの
						if(thresholds[j] < 0 || thresholds[j] > target_total_mp)
						{
							thresholds[j] = target_total_mp;
						}
						else
						{
							ret_chk = false;
							break;
						}
					}
				}
				if(ret_chk == false)
				{
					continue;
				}
				// Group conditions replace the list with the single best player. Other matches are
				// added alongside earlier ones.
				if(is_group == true)
				{
					ret.item_id = info.item_id;
					ret.need_blink = info.need_blink;
					ret.players_idx.Clear();
					ret.players_idx.Add(i);
				}else{
					ret.item_id = info.item_id;
					ret.need_blink = info.need_blink;
					ret.players_idx.Add(i);
				}
			}
			if(ret.item_id > 0)
			{
				break;
			}
		}

		return ret;
	}
	/// <summary>
	/// Tests one priority condition for a party slot. HP and MP rates are floored percentages.
	/// Party-wide and least-type conditions always pass here, because the caller decides them.
	/// Unknown types pass, and a slot with no battle data fails.
	/// </summary>
	private bool CheckCondition(GDSBtlItemPriority.ItemPriorityCondType _type,int _index,int[] _value)
	{
		bool ret = true;

		byte char_id = BattleManager.GetCharaId(false,(UInt32)_index);
		BattleCharaData param = BattleManager.GetBattleData(char_id);
		if(param == null)
		{
			return false;
		}

		if(_type == GDSBtlItemPriority.ItemPriorityCondType.HP_LESS_THAN)
		{
			float hprate = (float)param.Hp*100f/(float)param.MaxHp;
			// Passes only for a living member whose floored rate is below the threshold. For
			// example, Hp 49 of 100 passes a value of 50, while Hp 50 fails.
			if(Mathf.FloorToInt(hprate) >= _value[0] || param.isDeath == true)
			{
				ret = false;
			}
		}
		else if(_type == GDSBtlItemPriority.ItemPriorityCondType.MP_LESS_THAN)
		{
			float mprate = (float)param.Mp*100f/(float)param.MaxMp;
			if(Mathf.FloorToInt(mprate) >= _value[0] || param.isDeath == true)
			{
				ret = false;
			}
		}
		else if(_type == GDSBtlItemPriority.ItemPriorityCondType.PARTY_MP_LESS_THAN)
		{
		}
		else if(_type == GDSBtlItemPriority.ItemPriorityCondType.PARTY_HP_LESS_THAN)
		{
		}
		else if(_type == GDSBtlItemPriority.ItemPriorityCondType.HP_LEAST)
		{
		}
		else if(_type == GDSBtlItemPriority.ItemPriorityCondType.MP_LEAST)
		{
		}
		else if(_type == GDSBtlItemPriority.ItemPriorityCondType.DEAD)
		{
			if(param.isDeath == false)
			{
				ret = false;
			}
		}else if(_type == GDSBtlItemPriority.ItemPriorityCondType.STEFF_POISON)
		{
			// Each status condition checks one SteffFlag bit: 1 poison, 4 paralysis, 16 confusion,
			// 8 sleep and 2 dark. It fails when that bit is clear.
			if(param!=null && ((param.SteffFlag & 1UL) == 0))
			{
				ret = false;
			}
		}else if(_type == GDSBtlItemPriority.ItemPriorityCondType.STEFF_PARALYSIS)
		{
			if(param!=null && ((param.SteffFlag & 4UL) == 0))
			{
				ret = false;
			}
		}else if(_type == GDSBtlItemPriority.ItemPriorityCondType.STEFF_CONFUSION)
		{
			if(param!=null && ((param.SteffFlag & 16UL) == 0))
			{
				ret = false;
			}
		}else if(_type == GDSBtlItemPriority.ItemPriorityCondType.STEFF_SLEEP)
		{
			if(param!=null && ((param.SteffFlag & 8UL) == 0))
			{
				ret = false;
			}
		}else if(_type == GDSBtlItemPriority.ItemPriorityCondType.STEFF_DARK)
		{
			if(param!=null && ((param.SteffFlag & 2UL) == 0))
			{
				ret = false;
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Returns true if any priority entry for this item either has no conditions or has all of them
	/// pass for the player. Entries that share the item id are tried in order until one matches.
	/// </summary>
	private bool CheckEffectiveItemForPlayer(int _index,int _item_id)
	{
		bool ret = false;

		GDSBtlItemPriority.ItemPriorityInfo[] data = GameDataManager.BattleItemPriority.ItemPriorityInfoArray;
		foreach(GDSBtlItemPriority.ItemPriorityInfo info in data)
		{
			//アイテムが見つかったら
			if(info.item_id != _item_id)
			{
				continue;
			}

			//条件がなかったら有効なアイテム
			if(info.conds == null)
			{
				ret = true;
				break;
			}

			//対象プレイヤーがすべての条件にマッチするか確認させます
			ret = true; 
			for(int i = 0; i < info.conds.Length; i++)
			{
				bool ret_chk = CheckCondition(info.conds[i].type,_index,info.conds[i].value);
				if(ret_chk == false)
				{
					ret = false;
					break;
				}
			}

			//マッチしたやつがいたら、止める
			if(ret == true)
			{
				break;
			}
		}

		return ret;
	}

	/// <summary>
	/// Clears the attention mark on the first PlayerCount player targets. This relies on the target
	/// list having at least that many entries.
	/// </summary>
	private void ResetPlayerTargetAttention()
	{
		List<MenuBattleMedalTarget> trgList = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Player);
		for(int i = 0; i < m_menu_playerstatus.PlayerCount; i++)
		{
			MenuBattleMedalTarget target = trgList[i];
			target.SwitchShowAttention(false);
		}
	}
}
