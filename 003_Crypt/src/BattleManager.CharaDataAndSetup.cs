/*
 * Builds each party member's battle data and runs the battle scene's setup sequence.
 * CreateBattleCharaData turns a member's status into a BattleCharaData holding stats, damage
 * coefficients, weapon element, crystal command and a weighted command list. RegistBattleCharaData
 * stores that data in m_btlData and, for players, pushes it to the player status menu.
 * UpdateEquipSkillStatus then attaches the aggregated equipment skills. SetupCoroutine calls these
 * in that order, after waiting for scene and character loading; it then creates menus and enemies,
 * queues the start-up battle tasks, loads the map and characters, and waits on AssetLoader before
 * loading effects, icons and voices.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Net;
using ELEMENT = GameDataCommon.ELEMENT;

/// <summary>
/// バトルマネージャー.
/// </summary>
public partial class BattleManager : MonoBehaviour
{
	/// <summary>
	/// バトルキャラデータ生成.
	/// </summary>
	/// <returns>The battle chara data.</returns>
	private BattleCharaData CreateBattleCharaData(byte _charaId, GDDCharaStatus _status)
	{
		// The status getters below receive the inverse of IsGrandBossBattle() as their flag, so
		// every grand boss battle reads these values with that flag set to false.
		BattleCharaData btlData = new BattleCharaData();
		BattleStatus baseStatus = new BattleStatus();
		btlData.charaId = _charaId;

		// 基本ステータス.
		baseStatus.name = _status.Name;
		baseStatus.lv = (ushort)_status.GetCurJobLvWithLvSync(!IsGrandBossBattle());
		baseStatus.Hp = (int)_status.GetMaxHp(!IsGrandBossBattle());
		baseStatus.Mp = (int)_status.GetMaxMp(!IsGrandBossBattle());
		baseStatus.Atk = _status.CalcBtlRsltAtk(false, !IsGrandBossBattle(), false);
		baseStatus.Def = _status.CalcBtlRsltDef(false, !IsGrandBossBattle(), false);
		baseStatus.Mag = _status.CalcBtlRsltMag(false, !IsGrandBossBattle(), false);
		baseStatus.Agi = _status.CalcBtlRsltAgi(false, !IsGrandBossBattle(), false);
		baseStatus.AtkRank = _status.GetAtkRank();
		baseStatus.DefRank = _status.GetDefRank();
		baseStatus.MagAtkRank = _status.GetMagAtkRank();
		baseStatus.MagDefRank = _status.GetMagDefRank();
		baseStatus.AtkMain = _status.CalcBtlRsltAtkMain(false, !IsGrandBossBattle(), false);
		// Unlike the other Calc calls, AtkSub always passes true and AtkSkill always passes false
		// as the second argument, so neither of these changes with the grand boss check.
		baseStatus.AtkSub = _status.CalcBtlRsltAtkSub(false, true, false);
		baseStatus.AtkSkill = _status.CalcBtlRsltAtkSkill(false, false, false);
		baseStatus.AtkMainType = _status.GetAtkMainType();
		baseStatus.AtkSubType = _status.GetAtkSubType();
		baseStatus.jobId = _status.CurJobID;
		// Ends up true only when the status reports level sync against the player's highest job
		// level and the battle is not a grand boss battle.
		baseStatus.isLvSync = _status.IsLvSyncStatus(PlayDataManager.PlayerData.PlayerStatus.HighestJobLv) && !IsGrandBossBattle();

		// ダメージ計算用の基本情報.
		GDSBtlDamageParam damageParam = GameDataManager.BattleDamageParam;
		BattleStatus.BaseDamageInfo damageInfo = new BattleStatus.BaseDamageInfo();
		// The four physical fields are looked up by AtkRank and the four magic fields by
		// MagAtkRank. DefRank and MagDefRank are not used here.
		damageInfo.AtkBaseDamage = (int)damageParam.GetBaseDamage(baseStatus.AtkRank, true);
		damageInfo.RankRate = damageParam.GetRankCoeff(baseStatus.AtkRank);
		damageInfo.DmgRate = damageParam.GetDmgCoeff(baseStatus.AtkRank);
		damageInfo.AtkRate = damageParam.GetAtkCoeff(baseStatus.AtkRank);
		damageInfo.MagAtkBaseDamage = (int)damageParam.GetBaseDamage(baseStatus.MagAtkRank, true);
		damageInfo.MagRankRate = damageParam.GetRankCoeff(baseStatus.MagAtkRank);
		damageInfo.MagDmgRate = damageParam.GetDmgCoeff(baseStatus.MagAtkRank);
		damageInfo.MagAtkRate = damageParam.GetAtkCoeff(baseStatus.MagAtkRank);
		baseStatus.DamageInfo = damageInfo;

		// Passed by ref, so anything the call writes into baseStatus is kept when baseStatus is
		// stored into btlData further down.
		BattleEquipSkill.InitBtlStatusSkillParam(ref baseStatus);

		// 武器の属性.
		baseStatus.AttackElement = ELEMENT.NONE;
		// Equip slot 0 is read as the weapon. The element stays NONE if the slot is empty, if no
		// equip entry is found for the current job, or if that entry has no element.
		GDDCharaStatus.EquipItemStatus weapon = _status.EquipSlot[0];
		if (weapon != null)
		{
			GDSItemConfig.EquipInfo weaponInfo = GameDataManager.ItemConfig.SearchEquip(weapon.item_id, _status.CurJobID);
			if (weaponInfo != null && weaponInfo.element_type != ELEMENT.NONE)
			{
				baseStatus.AttackElement = weaponInfo.element_type;
			}
		}

		// クリスタル魔法コマンド.
		GDDCharaStatus.EquipItemStatus crystal = _status.EquipSlot[2];
		// This default command id is kept when slot 2 is empty or its equip lookup for the current
		// job fails.
		uint crystalCmdId = 16000001u;
		if (crystal != null)
		{
			GDSItemConfig.EquipInfo crystalInfo = GameDataManager.ItemConfig.SearchEquip(crystal.item_id, _status.CurJobID);
			if (crystalInfo != null)
			{
				crystalCmdId = crystalInfo.GetBtlCmd();
			}
		}
		baseStatus.crystalMagCmdId = crystalCmdId;
		baseStatus.isDeathNotErase = true;

		btlData.m_baseStatus = baseStatus;
		// Current HP and MP are capped at the computed maximums. For example, max HP 500 with
		// NowHp 620 gives 500, and NowHp 300 stays 300.
		btlData.Hp = Mathf.Min(baseStatus.Hp, (int)_status.NowHp);
		btlData.Mp = Mathf.Min(baseStatus.Mp, (int)_status.NowMp);

		// コマンド設定.
		int skillNum = _status.SkillNum;
		BattleCharaDataBase.CMD[] cmds;
		if (skillNum >= 1)
		{
			cmds = new BattleCharaDataBase.CMD[skillNum];
			uint[] skillSlot = (uint[])_status.SkillSlot;
			for (int i = 0; i < skillNum; i++)
			{
				// A rune that is not found leaves cmds[i] unassigned, but the array keeps its full
				// skillNum length.
				GDSItemConfig.RuneInfo rune = GameDataManager.ItemConfig.SearchRune(skillSlot[i]);
				if (rune != null)
				{
					GDSBtlCmd.Data cmdData = SearchBtlCmdData(rune.GetBtlCmd());
					// The weight falls as useRank rises: useRank 0 gives 40, 1 gives 30, 2 gives
					// 20 and 3 gives 10. At useRank 4 the result is 0, which is raised to 1 so the
					// command keeps a nonzero weight.
					uint rate = (uint)(40 - 10 * cmdData.useRank);
					if (rate == 0u)
					{
						rate = 1u;
					}
					cmds[i] = new BattleCharaDataBase.CMD(cmdData.cmdId, rate);
				}
			}
		}
		else
		{
			// With no skills, the character gets a single fallback command with weight 100.
			cmds = new BattleCharaDataBase.CMD[1];
			cmds[0] = new BattleCharaDataBase.CMD(12000001u, 100u);
		}
		// The step rates, status effect info and action time rate are cleared after the commands
		// are installed, so the returned data starts with none of them set.
		btlData.SetupCommand(cmds, true);
		btlData.ClearStsStepRateAll();
		btlData.ClearSteffInfoAll();
		btlData.ClearActTimeRate();
		return btlData;
	}

	/// <summary>
	/// バトルキャラデータ登録.
	/// </summary>
	private void RegistBattleCharaData(BattleCharaData _btlData, bool _updateFaceTex = false)
	{
		// GetCharaIndex gives a per-side index. Players are stored at that index, and enemies at
		// that index plus BTL_MEMBER_NUM, so m_btlData holds all players first and then all
		// enemies.
		int index = GetCharaIndex(_btlData.charaId);
		if (!IsEnemy(_btlData.charaId))
		{
			m_btlData[index] = _btlData;
			// Only players update the status menu. The face texture is refreshed only when asked
			// for; SetupCoroutine calls this method without the flag, so it stays false there.
			m_menuPlayerStatus.UpdateName(index, _btlData.Name);
			m_menuPlayerStatus.UpdateJob(index, _btlData.JobID);
			if (_updateFaceTex)
			{
				m_menuPlayerStatus.UpdateFaceTex(index, true);
			}
			m_menuPlayerStatus.SetLV(index, _btlData.Lv);
			m_menuPlayerStatus.SetLvSync(index, _btlData.IsLvSync);
			m_menuPlayerStatus.SetHP(index, _btlData.Hp);
			m_menuPlayerStatus.SetMaxHP(index, _btlData.m_baseStatus.Hp);
			m_menuPlayerStatus.SetMP(index, _btlData.Mp);
			m_menuPlayerStatus.SetMaxMP(index, _btlData.m_baseStatus.Mp);
		}
		else
		{
			// For example, enemy index 1 lands at slot BTL_MEMBER_NUM + 1.
			m_btlData[index + BTL_MEMBER_NUM] = _btlData;
		}
	}

	/// <summary>
	/// 装備スキルをバトルステータスに適用.
	/// </summary>
	private void UpdateEquipSkillStatus()
	{
		// Must run after every party member has been registered, because GetBattleData looks up
		// the data stored by RegistBattleCharaData. Party position i maps to GetCharaId(false, i).
		// For a member with skills, EquipSkillList is replaced and each skill is also registered
		// through SetEquipSkillForBtlData. A member with no skills keeps its existing list.
		GDSItemConfig.EquipSkill[] skills = null;
		for (int i = 0; i < m_currentPartyStatus.Length; i++)
		{
			GDDCharaStatus charaStatus = m_currentPartyStatus[i];
			skills = charaStatus.AggEquipSkill(true);
			if (skills != null && skills.Length > 0)
			{
				byte charaId = GetCharaId(false, (uint)i);
				BattleCharaData data = GetBattleData(charaId);
				BattleStatus baseStatus = data.m_baseStatus;
				baseStatus.EquipSkillList = new BattleStatus.EquipSkill[skills.Length];
				int index = 0;
				foreach (GDSItemConfig.EquipSkill skill in skills)
				{
					baseStatus.EquipSkillList[index++] = new BattleStatus.EquipSkill(skill.base_type, skill.param_val);
					BattleEquipSkill.SetEquipSkillForBtlData(charaId, skill);
				}
			}
		}

		// パーティ全体の装備スキルは先頭キャラに付ける.
		skills = GDDCharaStatus.AggEquipSkillPT(m_currentPartyStatus, m_currentPartyStatus.Length, true);
		// Party-wide skills are attached to position 0. If the leader already has its own skills,
		// the party skills are appended after them: for example, 2 own skills plus 3 party skills
		// resize the list to 5, and the party skills fill slots 2 to 4.
		if (skills != null && skills.Length > 0)
		{
			byte leaderId = GetCharaId(false, 0u);
			BattleCharaData leaderData = GetBattleData(leaderId);
			BattleStatus leaderStatus = leaderData.m_baseStatus;
			if (leaderStatus.EquipSkillList == null)
			{
				leaderStatus.EquipSkillList = new BattleStatus.EquipSkill[skills.Length];
				int index = 0;
				foreach (GDSItemConfig.EquipSkill skill in skills)
				{
					leaderStatus.EquipSkillList[index++] = new BattleStatus.EquipSkill(skill.base_type, skill.param_val);
				}
			}
			else
			{
				int index = leaderStatus.EquipSkillList.Length;
				// Array.Resize allocates a larger array, copies the existing entries into it and
				// assigns the new array back to the field through ref.
				Array.Resize<BattleStatus.EquipSkill>(ref leaderStatus.EquipSkillList, leaderStatus.EquipSkillList.Length + skills.Length);
				foreach (GDSItemConfig.EquipSkill skill in skills)
				{
					leaderStatus.EquipSkillList[index++] = new BattleStatus.EquipSkill(skill.base_type, skill.param_val);
				}
			}
			// Registration runs once after either branch has built the list, so both the new-array
			// path and the append path register the same party skills.
			foreach (GDSItemConfig.EquipSkill skill in skills)
			{
				BattleEquipSkill.SetEquipSkillForBtlData(leaderId, skill);
			}
		}
	}

	/// <summary>
	/// Coroutine of setup.
	/// </summary>
	/// <returns>The setup coroutine.</returns>
	private IEnumerator SetupCoroutine()
	{
		// ロード画面終了指示.
		MenuFade.PlayFadeOut(true, 0.0f, MenuFade.FadeDepth.Top, true);

		//CharaManager が完成するのを待つ
		SceneLauncher launcher = UnityEngine.Object.FindObjectOfType(typeof(SceneLauncher)) as SceneLauncher;
		// When a SceneLauncher exists, the coroutine waits for it to finish loading, and then
		// waits for CharaManager in every case.
		if (launcher != null)
		{
			while (!launcher.IsLoaded)
			{
				yield return null;
			}
		}
		while (!CharaManager.IsLoadedCharaManager )
		{
			yield return null;
		}

		// プレイヤーステータス.
		m_menuPlayerStatus = MenuResourceManager.CreateGameObject<MenuPlayerStatus>("MenuPlayerStatus");
		m_menuPlayerStatus.gameObject.name = "Menu_PlayerStatus";

		// バトルメニュー.
		GameObject objMenu = MenuResourceManager.CreateGameObject("MenuBattleMain");
		m_menuBattleIcon = objMenu.GetComponent<MenuBattleMain>();
		m_menuBattleIcon.SetupObject(this.gameObject, GameObject.Find("GUIObject"));
		// The timeline component is taken from the same object that carries MenuBattleMain.
		m_menuEnemyStatus = m_menuBattleIcon.GetComponent<MenuBattleTimeline>();

		// 親子関係リンク.
		m_menuBattleIcon.gameObject.transform.parent = m_menuRoot.transform;
		// Both menus are parented under m_menuRoot.
		m_menuPlayerStatus.gameObject.transform.parent = m_menuRoot.transform;

		// フェードメニュー取得.
		m_menuFade = m_menuPlayerStatus.GetComponentInChildren<MenuBattleFade>();

		// UnloadUnusedとその後のGC云々で.
		MenuResourceManager.RemoveResource("MenuPlayerStatus");
		MenuResourceManager.RemoveResource("MenuBattleMain");

		// Any LabelAtlas left from an earlier setup is destroyed before a new one is added, so the
		// components do not stack on SCENE_Battle.
		if (m_label_atlas)
		{
			Destroy(m_label_atlas);
			m_label_atlas = null;
		}

		{ // ラベルアトラス生成
			// The atlas is created only if FontCmnWin with a UIFont and SCENE_Battle are all
			// found. If any is missing, m_label_atlas stays null.
			GameObject go = GameObject.Find("FontCmnWin");
			if (go != null) {
				UIFont font = go.GetComponent<UIFont>();
				if (font != null) {
					GameObject parent = GameObject.Find("SCENE_Battle");
					if (parent) {
						m_label_atlas = parent.AddComponent<LabelAtlas>();
						m_label_atlas.Setup(parent, "EnemyName", 1024, font, Color.white, UILabel.Effect.Outline, 1.0f, 1.0f, Color.black, true);
					}
				}
			}
		}

		// 操作出来るメダルが無い場合はポップを無効化.
		if (s_setupParam.encount_roulette.normal.pattern == null ||
		    s_setupParam.encount_roulette.normal.pattern[0] == 0)
		{
			m_menuBattleIcon.EnableFairyMedalPop = false;
		}

		// ルーレットデータ送る.
		m_menuBattleIcon.SetupRouleteParam(s_setupParam.encount_roulette);
		m_is_show_boss_name = s_setupParam.is_show_boss_name;
		m_is_event_battle = s_setupParam.is_event_battle;
		// プレイデータ取得.
		GDDPlayerData playerData = PlayDataManager.PlayerData;

		// 敵キャラ生成.
		m_createEnemyData = CreateEnemyCharaData();

		// ボス戦闘ＢＧＭ再生(必要な場合のみ.
		if ( m_bgmNo <= 0 && GetEnemyType() == ENEMY_TYPE.BOSS
		     && !IsGrandBossBattle())
		{
			// Boss BGM is chosen only when no BGM number is set, the enemy type is BOSS and this
			// is not a grand boss battle. It is started and then paused at once, which leaves it
			// in m_boss_bgm without playing.
			int boss_bgm_id =  GameDataManager.SoundData.SearchBGMID("bgm_btl_boss");
			m_this.m_boss_bgm = SoundManager.Play(SND_TYP.BGM, boss_bgm_id, 1.0f, 0, 0);
			SoundManager.PauseBGM(true, 0.0f);
		}

		// 生成したエネミーのステータスのセットアップ.
		playerData.BattleResult = BattleResult.NONE;

		// Each member's data is built and registered, and m_playerTotalHp adds up every member's
		// MaxHp.
		GDDCharaStatus[] status = GetPartyStatus();
		for (int playerNo = 0; playerNo < GetPartyNum(); ++playerNo)
		{
			BattleCharaData btlData = CreateBattleCharaData(GetCharaId(false, (uint)playerNo), status[playerNo]);
			RegistBattleCharaData(btlData);

			m_playerTotalHp += (uint)btlData.MaxHp;
		}

		// An entry stays null when CreateEnemyStatus returns false for that enemy. Otherwise it
		// reads as the name plus " Lv" and the level, for example "Name Lv12". It becomes just the
		// name in force-lose, grand boss or show-boss-name battles.
		string[] enemyName = new string[m_createEnemyData.Length];
		for(int i=0; i<m_createEnemyData.Length; ++i) {
			if(CreateEnemyStatus((uint)i, m_createEnemyData[i])) {
				enemyName[i] = m_createEnemyData[i].baseInfo.GetName() + " Lv" + m_createEnemyData[i].lv;
				if(IsBattleForceLose() || IsGrandBossBattle() || IsShowBossName())
				{
					enemyName[i] = m_createEnemyData[i].baseInfo.GetName();
				}
			}
		}

		//-----------バトル参加時のみ装備スキル適用-------------------
		UpdateEquipSkillStatus();

		m_menuPlayerStatus.SetupPlayerNum(GetPartyNum());
		m_menuPlayerStatus.EnableAutoUpdate = true;
		m_menuBattleIcon.SetupStartWindow(enemyName);

		if(IsBattleAttr(BTL_ATTR.GOLD_ROUTE)) {
			// GOLD_ROUTE sets bit 0. The money bonus is shown when bit 0 or bit 1 is set, which is
			// what the mask 3 checks.
			m_btlResultBonus |= 1u;
		}
		m_menuBattleIcon.SetMoneyBonus((m_btlResultBonus & 3u) != 0);

		// プレイヤーステータスメニュー更新.
		m_menuBattleIcon.UpdatePlayerStateuMenu();

		if(IsGrandBossBattle()) {
			m_menuBattleIcon.SetupGrandBossMenu();
			// Setting need_encount_in_event here makes the encounter-in-event task get queued
			// further down.
			s_setupParam.need_encount_in_event = true;
		}

		GDSQuestConfig.UpdateData[] upd_array = GameDataManager.QuestConfig.UpdatePhase( GDSQuestConfig.PPS_TYPE.BTL_BGN, m_encountID ); //# クエスト / 欠片集め
		if ( !IsEventBattle() ) {
			SaveData.EnableFlush();
		}

		// cmd_num adds up the quest commands to run at battle start. A value of zero decides
		// whether the start tasks play BGM themselves, and a positive value is what queues
		// BattleTaskQuestEvent.
		uint cmd_num = 0;
		foreach( var upd_data in upd_array ){
			cmd_num += upd_data.run_cmd_num;
		}

		// バトル開始指示.
		bool bSkip = true;
		bool isPrevBattlePlayerStartEvent = false;
		// The start tasks are queued only when there is no resume data or the resumed battle has
		// not started play. Otherwise bSkip stays true and is passed to BattleTaskStart.
		if(m_resumeData == null || !m_resumeData.StartBattlePlay)
		{
		// バトル開始前ダイアログ表示.
		if(IsEnableBattleEvent(false) && !s_setupParam.disable_boss_event)
		{
			// Random.Range with int arguments excludes the max, so the offset is 0 or 20. A party
			// of two or more gives "ev02_0110" or "ev02_0130", and a solo player gives "ev02_0100"
			// or "ev02_0120".
			int evNumber = GetPartyNum() > 1 ? 110: 100;
			evNumber += UnityEngine.Random.Range(0, 2) * 20;
			string btlEvent = "ev02_" + evNumber.ToString("0000");
			BattleTaskEvent task = new BattleTaskEvent(m_btlCamera, btlEvent);
			BattleTask.AddTask(task);
			// Whenever a pre-battle event or an encounter-in-event task is queued, enemy character
			// creation is held back until after the player setup further down.
			isPrevBattlePlayerStartEvent = true;
		}
		bSkip = false;

		// A DoorEvent clone under the global object selects the door event task. Otherwise the
		// encounter-in-event task, if needed, and the start event task are queued.
		Transform doorEvent = GameManager.globalObject.transform.FindChild("DoorEvent(Clone)");
		if(doorEvent)
		{
			BattleTaskDoorEvent task = new BattleTaskDoorEvent(
				m_menuBattleIcon, doorEvent.gameObject,
				m_btlCamera.GetComponentInChildren<Camera>(),
				cmd_num==0,
				m_createEnemyData[0].baseInfo.GetName(),
				0);
			BattleTask.AddTask(task);
		}
		else
		{
			bool isPlayBGM = (cmd_num == 0);
		    if(s_setupParam.need_encount_in_event) {
				BattleTaskEncountInEvent.SetupParam param = new BattleTaskEncountInEvent.SetupParam();
				// Grand boss battles also pass players 2 and 3 and the battle menu; otherwise the
				// menu is null.
				param.m_player = GetBattleChara(1/*Player*/);
				if(IsGrandBossBattle())
				{
					param.m_player2 = GetBattleChara(2/*Player2*/);
					param.m_player3 = GetBattleChara(3/*Player3*/);
				}
				param.m_camera = m_btlCamera;
				param.m_menu_fade = m_menuFade;
				param.m_menu = IsGrandBossBattle() ? m_menuBattleIcon : null;
				param.m_isPlayBGM = isPlayBGM;
			    BattleTaskEncountInEvent encount_task = new BattleTaskEncountInEvent(param);

				BattleTask.AddTask(encount_task);
				isPrevBattlePlayerStartEvent = true;
		    }
		    // イベントバトルコンポーネント登録.
			BattleTaskStartEvent task = new BattleTaskStartEvent(m_btlCamera, m_btlCameraStartPos, m_menuBattleIcon, isPlayBGM);
			BattleTask.AddTask(task);
		}
	}

		// クエスト付随のイベント.
		if ( cmd_num > 0 ) {
			// The last argument tells the quest event task whether this is a resumed battle that
			// had already started play.
			BattleTask.AddTask(new BattleTaskQuestEvent(m_btlCamera, m_btlCamera.GetComponentInChildren<Camera>(), m_resumeData != null && m_resumeData.StartBattlePlay));
		}

		Action load_effect = null;
    	var rideData = PlayDataManager.PlayerData.GetRideData();
	    if(PlayDataManager.PlayerData.IsRide && rideData != null &&
	       rideData.RideSkillData.SkillType == GDSRideConfig.RideSkillType.BeforeBtlAttak)
	    {
    		// This delegate is only built when the player rides a mount whose skill type is
    		// BeforeBtlAttak. It reads the command id from parameter 0 and loads that command's
    		// effect. It is handed to BattleTaskStart, which decides when to run it.
    		load_effect = delegate {
				uint cmdId = (uint)(rideData != null ? rideData.RideSkillData.GetParamInt(0) : 0);
				if(cmdId > 0) {
					GDSBtlCmd.Data cmdData = GameDataManager.BattleCommand.SearchBtlCmdData(cmdId);
					if(cmdData != null) {
						LoadCommandEffect(cmdData, ELEMENT.NONE);
					}
				}
			};
	    }

		BattleTaskStart start = new BattleTaskStart(
		    m_menuBattleIcon, m_btlCamera.GetComponentInChildren<Camera>(), 0.67f, 0.0f,
			s_setupParam.dlg_start, bSkip,
			load_effect);
		BattleTask.AddTask(start);

        // ドロップアイテムダイスを振る.
	    DecideDropItem();
		// The drop items are decided before the dice coroutine that presents them is started.
		StartCoroutine(m_this.CreateDropDice());

		// 特殊ロード演出が存在する場合はマップを持ち出さずに読み込む
		if(m_resumeData != null && m_resumeData.m_mapName != null)
		{
			// A resumed battle with a map name loads that map fresh. Its load callback queues the
			// "<animation name>_battle" clip.
			m_this.m_objBtlMap = MapManager.CreateMainMap(m_resumeData.MapName, true, delegate{
				GameObject go = MapManager.GetMainMap();
				if( go != null )
				{
					var anime = go.GetComponent<Animation>();
					if( anime != null )
					{
						anime.PlayQueued( anime.name + "_battle" );
					}
				}
			});
		}
		else
		{
			// バトルマップロード.
		if ( MapManager.GetMainMap() == null ){
			// When no main map exists, the default map is picked by battle type. Otherwise the
			// existing map is reused and re-activated if it is hidden.
			string btlmap_id = m_defBtlMapID[(int)GetBattleType()];
			m_this.m_objBtlMap = MapManager.CreateMainMap( btlmap_id, true, null );
		} else {
			m_this.m_objBtlMap = MapManager.GetMainMap();
			if( ! MapManager.GetMainMap().activeSelf ){
				m_this.m_objBtlMap.SetActive( true );
			}
		}
	}

	{
		// Enemy creation happens here only when no start event was queued; otherwise it is
		// deferred.
		if(!isPrevBattlePlayerStartEvent)
		{
			// バトルキャラ生成.
			m_btlEnemy = CreateChara(m_createEnemyData);
		}
	}

	// メインキャラ生成
	uint charaNum = GetPartyNum();
	for (uint i=0; i<charaNum; i++) {
			// Each party slot's main character is created, reusing the existing skeleton type if
			// one is present, or None otherwise.
			EditChara edit = CharaManager.CreateMainChara(
			i,
			( CharaManager.GetMainChara( i ) != null ) ? CharaManager.GetMainChara( i ).skeletonType : GDSCharaPartsList.SkeletonType.None,
			true/* _isLoop */,
			-1,
			null );
	}

	yield return null;	// 解放されたキャラクタ（メインキャラクタ）が削除されるまで待ちます。

	MenuFade.PlayFadeOut( true, 0.0f, MenuFade.FadeDepth.Top, true );	// 第２引数はフェード終了までの時間

	MenuBoost.SetPreset( MenuBoost.Preset.Battle );
	MenuBoost.SetVisible( false, false );	// メインメニュー上ではブーストは非表示

	// 念のためロード終了まで待つ.
	while (AssetLoader.GetLoadNum() > 0)
	{
		yield return null;
	}
	// Setup also waits for pending captures, not only asset loads.
	while (EasyCapture.WaitCaptureNum > 0)
	{
		yield return null;
	}

	{
		if(!isPrevBattlePlayerStartEvent)
		{
			// m_isEndLoadEnemy is set here only on the early path; the deferred path sets it after
			// a later load wait.
			m_btlEnemy = SetupBattleChara("Enemy", 16, m_btlEnemy);
			m_isEndLoadEnemy = true;
		}
	}

	m_btlPlayer = SetupPlayerChara("Player", 0);
	m_lightData = LightData.GetLightData();
	if(m_lightData)
	{
		// The current depth of field values are saved to m_saveDofParam before near and nearest
		// are overridden for battle, so the originals are still available.
		m_saveDofParam.aperture = m_lightData.DOFParam.aperture;
		m_saveDofParam.focalSize = m_lightData.DOFParam.focalSize;
		m_saveDofParam.nearest = m_lightData.DOFParam.nearest;
		m_saveDofParam.near = m_lightData.DOFParam.near;
		m_saveDofParam.intensity = m_lightData.DOFParam.intensity;
		m_lightData.DOFParam.near = 3f;
		m_lightData.DOFParam.nearest = 0f;
		m_lightData.SetUpdateFlagPostEff();
	}

	// バトルマップのステータス拾ってくる
	if( m_this.m_objBtlMap != null ){
		Animation anime = m_this.m_objBtlMap.GetComponent<Animation>();
		// The battle clip is queued only if the map's animation has it. MapBattleInfo is added to
		// the map when it is missing there, or added to this manager's own object when there is no
		// map.
		if( anime != null && anime.GetClip(anime.name+"_battle") != null)
		{
			anime.PlayQueued( anime.name+"_battle" );
		}
		MapBattleInfo mapInfo = m_this.m_objBtlMap.GetComponent<MapBattleInfo>();
		if ( mapInfo == null){
			mapInfo = m_this.m_objBtlMap.AddComponent<MapBattleInfo>();
		}
		m_this.m_mapBtlInfo = mapInfo;
	} else {
		m_this.m_mapBtlInfo = m_this.gameObject.AddComponent<MapBattleInfo>();
	}

	UpdateEnemyStatusPos(true);

	// アタックモードに入る.
	yield return null;
	PlayCharaFaceAnimePlayer(GameCharaLogic.FaceType.Angry);

	// マップの表示を切り替え
	MapManager.EnableLightAll();
	// 未使用リソースをアンロード
	AssetLoader.UnloadUnUsedAssetsForce();

	// This is the deferred path: enemies are created and set up only after the map, the players
	// and lighting are ready.
	if(isPrevBattlePlayerStartEvent)
	{
		// バトルキャラ生成.
		m_btlEnemy = CreateChara(m_createEnemyData);
		m_btlEnemy = SetupBattleChara("Enemy", 16, m_btlEnemy);
	}

	m_btlResultInfo.player_lv      = PlayDataManager.PlayerData.PlayerStatus.CurJobLv;
	m_btlResultInfo.is_dungeon     = GetBattleType() == BTL_TYPE.DUNGEON && ! PlayDataManager.DungeonStatus.DungeonHaunt.IsEnable;
	m_btlResultInfo.location_id    = (int)GDSEncountConfig.GetEncountLocationID(m_this.m_encountID);
	m_btlResultInfo.rank_id         = GDSEncountConfig.GetEncountLocationLv(m_this.m_encountID);

	UpdateResumeData();

	// Gathers the item ids to show as obtainable. The first pass takes items from each enemy's
	// OBTAIN_HUNT quest phases and skips id 0. The second pass adds enemy drops that match
	// m_questItemIDArray. Contains keeps each id only once: if two enemies both drop quest item 7,
	// it appears once.
	List<uint> obtain_item_list = new List<uint>();

	int enemy_num = ( m_createEnemyData != null ) ? m_createEnemyData.Length : 0;
	for ( int ei=0; ei<enemy_num; ei++ ){
		BattleManager.CreateCharaData enemy_data = m_createEnemyData[ei];
		if ( ( enemy_data == null ) || ( enemy_data.baseInfo == null ) ) continue;

	    //# クエスト / 確率発見 -->
		GDSQuestConfig.UpdateData[] upd_data = GameDataManager.QuestConfig.SearchUpdatePhase(
		                   GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT,
		                   enemy_data.baseInfo.id,
		                   (byte)1,
		                   GDSEncountConfig.GetEncountLocationID(m_this.m_encountID),
		                   GDSEncountConfig.GetEncountLocationLv(m_this.m_encountID),
		                   (ushort)enemy_data.lv);
		if(upd_data != null){
			foreach( var ud in upd_data ){
				if ( ud == null ) continue;
				foreach( var pps in ud.progress_pps_array ){
					if ( pps == null ) continue;
					uint id = pps.item_id;
					if ( ( id != 0 ) && ( ! obtain_item_list.Contains( id ) ) ){
						obtain_item_list.Add( id );
					}
				}
			}
		}
		//# <--
	}

	int quest_item_num = ( m_questItemIDArray != null ) ? m_questItemIDArray.Length : 0;
	for ( int qi=0; qi<quest_item_num; qi++){
		uint item_id = m_questItemIDArray[qi];
	    //# クエスト / 断片確率発見
		for ( int ei=0; ei<enemy_num; ei++ ){
			BattleManager.CreateCharaData enemy_data = m_createEnemyData[ei];
			if ( ( enemy_data == null ) || ( enemy_data.dropItemList == null ) ) continue;
			foreach( var item_data in enemy_data.dropItemList ){
				uint drop_item_id = item_data.item_id;
				if ( ( item_id == drop_item_id ) && ( ! obtain_item_list.Contains( drop_item_id ) ) ){
					obtain_item_list.Add( drop_item_id );
				}
			}
		}
	}
	m_obtainItemIDArray = obtain_item_list.ToArray();
	m_menuBattleIcon.SetupObtainItemList( m_obtainItemIDArray );

	// セットアップ終了.
	m_isEndSetup = true;

	yield return null;
	// On the deferred path, loads are awaited again before the enemy is marked as loaded.
	if(isPrevBattlePlayerStartEvent)
	{
	// 念のためロード終了まで待つ.
	while (AssetLoader.GetLoadNum() > 0)
	{
		yield return null;
	}
		m_isEndLoadEnemy = true;

		yield return null;
	}

	// 念のためロード終了まで待つ.
	while (AssetLoader.GetLoadNum() > 0)
	{
		yield return null;
	}

	// 使用するエフェクトを読み込み追加する.
	LoadEffect();

 	// 使用するアイコンを読み込む
    m_menuBattleIcon.LoadIcon();

    // ロード終了待ち
    yield return null;

 	// 念のためロード終了まで待つ.
	while (AssetLoader.GetLoadNum() > 0)
	{
		yield return null;
	}

    // Unused assets are unloaded only after the effect and icon loads have finished.
    AssetLoader.UnloadUnUsedAssets();

    // A voice set is loaded only for characters that exist and do not have one yet.
    for(uint i=0; i<charaNum; i++) {
		EditChara edit = CharaManager.GetMainChara(i);
		if(edit == null) {
			continue;
		}

		if(edit.VoiceSoundSet == null) {
		    CharaManager.LoadCharaVoice(edit, edit.VoiceIndex);
		}
    }
}
}
