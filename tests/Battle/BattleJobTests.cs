using System.Linq;
using UnityEngine;
using Xunit;

// A battle's exchange to its result. BattleManager's own setup (Start) makes its menus from the
// MenuPlayerStatus and MenuBattleMain prefabs, which are not built, so the fight runs through the
// parts the battle joins: the manager (its state and rules), the command and status-effect tables
// built from the game's data format, the fighters' command choice and BattleStatusEffect, with the
// hits landed on the fighters as PlayHit lands them; fleeing runs the battle's own escape task.
[Collection("EngineLoop")]
public class BattleJobTests
{
	const uint PLAYER_ATTACK = 12000001;     // the command a fighter without skills gets
	const uint ENEMY_BITE = 21000001;
	const int HP_DAMAGE = 1;

	static void BuildTables()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		if (BattleManager.SearchBtlCmdData(PLAYER_ATTACK) != null) { return; }    // the tables add, they are built once
		GameDataManager.BattleStEffect.Build(ParamBin.Make(
			new object[] { "BTL_STATUS_EFFECT_DATA_LIST_BEG", 1 },
			new object[] { "BTL_STATUS_EFFECT_DATA", HP_DAMAGE, (int)GDSBtlStEff.TYPE.DAMAGE, "BtlStEffHpDamage" }));
		// Each command: id, text, side, type, mp, range, special rate, -, -, base id, hits, rank;
		// then its effect: target, effect id, element, attack rate %, critical rate (none).
		GameDataManager.BattleCommand.Build(ParamBin.Make(
			new object[] { "BTL_CMD_STEFF_NUM", 2 },
			new object[] { "BTL_CMD_DATA_LIST_BEG", 2 },
			new object[] { "BTL_CMD_DATA", (int)PLAYER_ATTACK, 0, (int)GDSBtlCmd.CHARA.PLAYER, (int)GDSBtlCmd.TYPE.ATTACK, 0, 1f, 0, 0, 0, 0, 1, 0 },
			new object[] { "BTL_CMD_DATA_STEFF0", (int)GDSBtlCmd.TARGET.ENEMY, HP_DAMAGE, 0, 150, -100 },
			new object[] { "BTL_CMD_DATA", (int)ENEMY_BITE, 0, (int)GDSBtlCmd.CHARA.ENEMY, (int)GDSBtlCmd.TYPE.ATTACK, 0, 1f, 0, 0, 0, 0, 1, 0 },
			new object[] { "BTL_CMD_DATA_STEFF0", (int)GDSBtlCmd.TARGET.PARTY, HP_DAMAGE, 0, 100, -100 },
			new object[] { "BTL_CMD_DATA_LIST_END" }));
		// A party member's hit: (atk * 2 - def) * 3 * 2/3, with no random base part.
		GameDataManager.BattleDamageParam.Build(ParamBin.Make(
			new object[] { "DAMAGE_COEFF_DATA_LIST_BEG", 4 },
			new object[] { "DAMAGE_COEFF_DATA", "base_damage", 0, 0 },
			new object[] { "DAMAGE_COEFF_DATA", "atk_coeff", 0, 2 },
			new object[] { "DAMAGE_COEFF_DATA", "add_atk_coeff", 0, 0 },
			new object[] { "DAMAGE_COEFF_DATA", "damage_coeff", 0, 3 }));
	}

	static BattleCharaData Fighter(byte _charaId, ushort _atk, ushort _def, ushort _agi, int _hp, params BattleCharaDataBase.CMD[] _cmds)
	{
		BattleStatus status = new BattleStatus();
		BattleEquipSkill.InitBtlStatusSkillParam(ref status);
		status.Atk = _atk;
		status.AtkMain = _atk;
		status.Def = _def;
		status.Agi = _agi;
		status.Hp = _hp;
		status.AntiAtkSts = Enumerable.Repeat((byte)100, GameDataCommon.BTL_ATTACK_STATUS_NUM + 1).ToArray();
		status.DamageInfo = new BattleStatus.BaseDamageInfo();
		status.DamageInfo.AtkRate = 2f;                      // an enemy's hit: atk * 2 - def
		status.DamageInfo.DmgRate = 1f;
		BattleCharaData data = new BattleCharaData();
		data.m_baseStatus = status;
		data.charaId = _charaId;
		data.Hp = _hp;
		data.SetupCommand(_cmds, true);
		return data;
	}

	// One hit of a command on a target: its effects in table order, then the HP change.
	static BattleStatusEffect.Result Hit(uint _cmdId, BattleCharaData _actor, BattleCharaData _target)
	{
		GDSBtlCmd.Data cmd = BattleManager.SearchBtlCmdData(_cmdId);
		BattleStatusEffect.Info info = new BattleStatusEffect.Info();
		info.result = new BattleStatusEffect.Result();
		info.cmdData = cmd;
		info.actor = _actor;
		info.reactor = _target;
		for (int i = 0; i < cmd.stEffNum; i++)
		{
			info.stEff = GameDataManager.BattleCommand.stEff[cmd.stEffIdx + i];
			BattleStatusEffect.InvokeStatusEffect(ref info);
		}
		if (info.result.isDamage && !info.result.isMiss)
		{
			_target.Hp = Mathf.Clamp(_target.Hp - info.result.hpDamage, 0, _target.MaxHp);
		}
		return info.result;
	}

	// The battle scene's manager with its menu, holding one fighter a side in its slots.
	static void Scene(BattleCharaData _player, BattleCharaData _enemy)
	{
		EngineLoop.Reset();
		BuildTables();
		new GameObject("SaveData").AddComponent<SaveData>();         // kept across scenes by the game's start
		GameObject menu = new GameObject("MenuBattleMain");
		menu.SetActive(false);
		BattleManager battle = new GameObject("SCENE_Battle").AddComponent<BattleManager>();
		Wiring.Set(battle, "m_menuBattleIcon", menu.AddComponent<MenuBattleMain>());
		Wiring.Set(battle, "m_btlData", new[] { _player, null, null, _enemy, null, null });
		var hunts = typeof(BattleManager).GetField("m_huntQuestProgressList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		hunts.SetValue(battle, System.Activator.CreateInstance(hunts.FieldType));     // made by its Start
		battle.gameObject.SetActive(false);                  // awake, but its own setup (Start) is not run
	}

	[Fact]
	public void PlayersCommandsDefeatTheEnemyAndTheBattleIsWon()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		BattleCharaData player = Fighter(1, 75, 20, 50, 400, new BattleCharaDataBase.CMD(PLAYER_ATTACK, 100));
		BattleCharaData enemy = Fighter(0x11, 100, 0, 50, 500, new BattleCharaDataBase.CMD(ENEMY_BITE, 100));
		Scene(player, enemy);
		Assert.Equal(1u, BattleManager.GetActiveCharaNum(true));

		// The player's command: 75 atk through the party formula at the command's 150%.
		Assert.Equal(PLAYER_ATTACK, player.GetRunCommand());
		Assert.Equal(450, Hit(PLAYER_ATTACK, player, enemy).hpDamage);
		Assert.Equal(50, enemy.Hp);

		// The enemy answers with the command its table picks: 100 * 2 - 20.
		uint reply = enemy.GetRunCommand();
		Assert.Equal(ENEMY_BITE, reply);
		Assert.Equal(180, Hit(reply, enemy, player).hpDamage);
		Assert.Equal(220, player.Hp);

		// The next command is lethal: the enemy dies and none is left standing.
		BattleStatusEffect.Result last = Hit(player.GetRunCommand(), player, enemy);
		Assert.True(last.isDeath);
		Assert.True(enemy.isDeath);
		Assert.Equal(0u, BattleManager.GetActiveCharaNum(true));
		Assert.Equal(1u, BattleManager.GetActiveCharaNum(false));
	}

	// An ailment's chance falls by a third for each stack the target already has: a sure poison
	// takes at first and fails on a target holding three, though the command still marks it.
	[Fact]
	public void EachPoisonStackCutsTheChanceByAThird()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		BattleCharaData enemy = Fighter(0x11, 100, 0, 50, 500);
		BattleCharaData player = Fighter(1, 75, 20, 50, 400);
		Scene(player, enemy);
		GameDataManager.StEffectData.Build(ParamBin.Make(
			new object[] { "ST_EFF_PARAM_DATA_LIST_BEG", 1 },
			new object[] { "ST_EFF_PARAM_DATA", 0, 10f }));      // poison, 10 seconds
		GDSBtlCmd.StEff poison = new GDSBtlCmd.StEff();
		poison.stEff = new GDSBtlStEff.Data();
		poison.stEff.scriptName = "BtlStEffAbnormal";
		poison.param = new object[] { new Crypt.cint(0), new Crypt.cint(100), new Crypt.cint(0), new Crypt.cint(0) };
		const ulong POISON = 1;

		BattleStatusEffect.Info info = new BattleStatusEffect.Info { result = new BattleStatusEffect.Result(), cmdData = BattleManager.SearchBtlCmdData(ENEMY_BITE), stEff = poison, actor = enemy, reactor = player };
		BattleStatusEffect.InvokeStatusEffect(ref info);
		Assert.Equal(POISON, info.result.applySteffFlag);
		Assert.Equal(1, player.GetSteffCnt(0));

		player.SetSteffCnt(0, 3);
		info.result = new BattleStatusEffect.Result();
		BattleStatusEffect.InvokeStatusEffect(ref info);
		Assert.Equal(0UL, info.result.applySteffFlag);
		Assert.Equal(POISON, info.result.cmdApplySteffFlag);
	}

	// A completed combo target names its medals by count, whatever order they were thrown in, and
	// the combo table built in another order finds the command for them.
	[Fact]
	public void ComboMedalsInAnyOrderPickTheTablesCommand()
	{
		EngineLoop.Reset();
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		GameDataManager.BattleComboCmd.Build(ParamBin.Make(
			new object[] { "BTL_COMBO_CMD_DATA_LIST_BEG", 1 },
			new object[] { "BTL_COMBO_CMD_DATA", (int)MenuBattleMain.CmndMedal.Skill, (int)MenuBattleMain.CmndMedal.Attack, (int)MenuBattleMain.CmndMedal.Attack, 17000005 }));
		MenuBattleMedalTarget target = new GameObject("ComboTarget").AddComponent<MenuBattleMedalTarget>();
		target.TargetType = MenuBattleMedalTarget.TargetTypes.Combo;   // as the menu opens a combo
		target.CreateTargetNode(3);
		target.SetTargetStateMultiPurpose(10f);
		target.SetupCombo();
		target.SetMedal(null, "attack", MenuBattleMain.CmndMedal.Attack);
		Assert.Equal(-1, target.GetSetMedalIdForCombo());           // not complete yet
		target.SetMedal(null, "skill", MenuBattleMain.CmndMedal.Skill);
		target.SetMedal(null, "attack", MenuBattleMain.CmndMedal.Attack);
		Assert.Equal(17000005u, GameDataManager.BattleComboCmd.SearchCmdData((uint)target.GetSetMedalIdForCombo()));
	}

	// Fleeing: the escape task gives the flight half a second of frames, then ends the battle,
	// which hands the fighters' HP back to the party; one who fell stands up again with 1 HP.
	[Fact]
	public void FleeingEndsTheBattleAndTheFallenStandWithOneHp()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		BattleCharaData player = Fighter(1, 75, 20, 50, 400);
		Scene(player, Fighter(0x11, 100, 0, 50, 500));
		GDDPlayerData playerData = PlayDataManager.PlayerData;
		playerData.PartyNum = 1;                             // the player alone
		GDDCharaStatus member = playerData.PartyStatus[0];
		player.Hp = 0;
		playerData.BattleResult = BattleManager.BattleResult.ESCAPE;

		BattleTask.DeleteTaskAll(true);
		BattleTask.AddTask(new BattleTaskEscape());
		Assert.True(EngineLoop.RunUntil(() => { BattleTask.Update(); return BattleTask.taskTop == null; }, 120));
		Assert.Equal(1, member.NowHp);
	}
}
