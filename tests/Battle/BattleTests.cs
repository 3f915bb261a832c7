using UnityEngine;
using Xunit;

// The battle's own rules: a command's effect on a target (BattleStatusEffect) from a command and
// fighters built in the test, the command roll, the task queue that carries a battle from start to
// result, and the drop dice's prize.
public class BattleTests
{
	// A fighter as CreateBattleCharaData builds one: status rates reset by the equip-skill setup.
	static BattleCharaData Fighter(byte _charaId, ushort _atk, ushort _def, int _hp)
	{
		BattleStatus status = new BattleStatus();
		BattleEquipSkill.InitBtlStatusSkillParam(ref status);
		status.Atk = _atk;
		status.Def = _def;
		status.Hp = _hp;
		status.DamageInfo = new BattleStatus.BaseDamageInfo();
		status.DamageInfo.AtkBaseDamage = 0;    // no random base part: damage is (atk*2 - def)*1
		status.DamageInfo.AtkRate = 2f;
		status.DamageInfo.DmgRate = 1f;
		BattleCharaData data = new BattleCharaData();
		data.m_baseStatus = status;
		data.charaId = _charaId;
		data.Hp = _hp;
		return data;
	}

	// Runs one status effect of a command with its table parameters as the battle does.
	static BattleStatusEffect.Result Run(string _script, uint _attr, BattleCharaData _actor, BattleCharaData _reactor, params int[] _param)
	{
		GDSBtlCmd.Data cmd = new GDSBtlCmd.Data();
		cmd.type = GDSBtlCmd.TYPE.ATTACK;
		cmd.attr = _attr;
		GDSBtlCmd.StEff stEff = new GDSBtlCmd.StEff();
		stEff.stEff = new GDSBtlStEff.Data();
		stEff.stEff.scriptName = _script;
		stEff.param = System.Array.ConvertAll(_param, v => (object)new Crypt.cint(v));
		BattleStatusEffect.Info info = new BattleStatusEffect.Info();
		info.result = new BattleStatusEffect.Result();
		info.cmdData = cmd;
		info.stEff = stEff;
		info.actor = _actor;
		info.reactor = _reactor;
		Assert.True(BattleStatusEffect.InvokeStatusEffect(ref info));
		return info.result;
	}

	const uint FORCE_HIT = (uint)GDSBtlCmd.ATTR.FORCE_HIT;
	const byte ENEMY_1 = 0x11;
	const byte PLAYER_1 = 1;

	[Fact]
	public void EnemyAttackDealsRankFormulaDamage()
	{
		BattleCharaData enemy = Fighter(ENEMY_1, 100, 0, 500);
		BattleCharaData player = Fighter(PLAYER_1, 0, 50, 1000);
		BattleStatusEffect.Result result = Run("BtlStEffHpDamage", FORCE_HIT, enemy, player, 0, 100, -1000);
		Assert.Equal(150, result.hpDamage);                 // (100*2 - 50) * 100%
		Assert.False(result.isCritical || result.isGuard || result.isMiss || result.isDeath);

		// The command rate scales it and a sure critical doubles it: 150 * 50% * 2.
		Assert.Equal(150, Run("BtlStEffHpDamage", FORCE_HIT, enemy, player, 0, 50, 100).hpDamage);
	}

	[Fact]
	public void TargetsShieldMakesItsGuardSureAndHalvesTheDamage()
	{
		BattleCharaData enemy = Fighter(ENEMY_1, 100, 0, 500);
		BattleCharaData player = Fighter(PLAYER_1, 0, 50, 1000);
		enemy.m_baseStatus.Agi = 100;                        // a sure hit roll: 100 agility against 1
		player.m_baseStatus.Agi = 1;
		player.isEnableGuard = true;
		player.m_baseStatus.shieldRate = 100;                // guard chance 30% + 100%
		BattleStatusEffect.Result result = Run("BtlStEffHpDamage", 0, enemy, player, 0, 100, -1000);
		Assert.True(result.isGuard);
		Assert.Equal(75, result.hpDamage);

		// A command that forces its hit cannot be guarded.
		Assert.False(Run("BtlStEffHpDamage", FORCE_HIT, enemy, player, 0, 100, -1000).isGuard);
	}

	// An attack rank between two rows of the damage table goes that share of the way to the next
	// row: rank 1.6 is 60% from the rank 1 row to the rank 2 row.
	[Fact]
	public void AFractionalRankInterpolatesTheDamageTable()
	{
		GDSBtlDamageParam table = new GDSBtlDamageParam();
		table.Build(ParamBin.Make(
			new object[] { "RANK_DAMAGE_DATA_LIST_BEG", 3 },
			new object[] { "RANK_DAMAGE_DATA", 0, 100, 100, 1f, 2f, 1f },
			new object[] { "RANK_DAMAGE_DATA", 1, 200, 200, 2f, 3f, 2f },
			new object[] { "RANK_DAMAGE_DATA", 2, 300, 300, 3f, 4f, 3f }));
		Assert.Equal(260u, table.GetBaseDamage(1.6f, true));
		Assert.Equal(2.6, table.GetDmgCoeff(1.6f), 3);
	}

	[Fact]
	public void PerfectGuardTakesNoPhysicalDamage()
	{
		BattleCharaData player = Fighter(PLAYER_1, 0, 50, 1000);
		player.SteffFlag = (ulong)BattleCharaDataBase.STEFF.ATK_PERFECT_GUARD;
		Assert.Equal(0, Run("BtlStEffHpDamage", FORCE_HIT, Fighter(ENEMY_1, 100, 0, 500), player, 0, 100, -1000).hpDamage);
	}

	[Fact]
	public void PerfectAvoidMissesMagicUnlessTheCommandForcesTheHit()
	{
		BattleCharaData player = Fighter(PLAYER_1, 0, 50, 1000);
		player.SteffFlag = (ulong)BattleCharaDataBase.STEFF.PERFECT_AVOID;
		BattleStatusEffect.Result result = Run("BtlStEffMagHpDamage", 0, Fighter(ENEMY_1, 100, 0, 500), player, 0, 100, -1000);
		Assert.True(result.isMiss);
		Assert.Equal(0, result.hpDamage);
	}

	[Fact]
	public void HealRestoresAShareOfMaxHpButMissesTheDead()
	{
		BattleCharaData player = Fighter(PLAYER_1, 0, 0, 1000);
		player.Hp = 100;
		BattleStatusEffect.Result healed = Run("BtlStEffHpHeal", 0, player, player, 30, 0);
		Assert.True(healed.isHeal);
		Assert.Equal(-300, healed.hpDamage);                 // healing is negative damage: 30% of 1000
		player.Hp = 0;
		Assert.True(Run("BtlStEffHpHeal", 0, player, player, 30, 0).isMiss);
	}

	[Fact]
	public void GuardBreakerIsLeftWithOneHpByALethalHit()
	{
		BattleCharaData player = Fighter(PLAYER_1, 0, 50, 100);
		player.isGuardBreaker = true;                        // deaths are off while it breaks a guard
		BattleStatusEffect.Result result = Run("BtlStEffHpDamage", FORCE_HIT, Fighter(ENEMY_1, 100, 0, 500), player, 0, 100, -1000);
		Assert.Equal(99, result.hpDamage);
		Assert.False(result.isDeath);
	}

	// Three up steps on attack, as a stat-up effect gives them when its turn comes.
	[Fact]
	public void ThreeUpStepsRaiseAttackByThreeQuarters()
	{
		BattleCharaData player = Fighter(PLAYER_1, 100, 0, 1000);
		player.SetReserveStsRate(0, true, 3, 3f);
		player.SetNowStsRateForReserve(0, true);
		Assert.Equal(1.75f, player.AtkRate);
		Assert.Equal(175, player.Atk);
	}

	[Fact]
	public void ManualGuardIsChosenOnceBeforeTheWeightedRoll()
	{
		BattleCharaData enemy = Fighter(ENEMY_1, 100, 0, 500);
		enemy.SetupCommand(new[] { new BattleCharaDataBase.CMD(DEF_BTL_CMD_DEF.PLAYER_ATTACK, 30), new BattleCharaDataBase.CMD(DEF_BTL_CMD_DEF.PLAYER_SKILL_000001, 70) });
		enemy.ForceSkillGuard = true;
		Assert.Equal((uint)DEF_BTL_CMD_DEF.SKILL_GUARD, enemy.GetRunCommand());
		Assert.False(enemy.ForceSkillGuard);
	}

	[Fact]
	public void TasksRunOneAfterAnotherInQueueOrder()
	{
		BattleTask.DeleteTaskAll(true);
		var log = new System.Collections.Generic.List<string>();
		bool firstDone = false;
		BattleTask.AddTask(new BattleTaskCallback(() => { log.Add("1 begin"); return true; }, () => firstDone, () => { log.Add("1 end"); return true; }));
		BattleTask.AddTask(new BattleTaskCallback(() => { log.Add("2 begin"); return true; }, null, () => { log.Add("2 end"); return true; }));
		BattleTask.Update();
		Assert.Equal(new[] { "1 begin" }, log);                // the second waits while the first loops
		firstDone = true;
		BattleTask.Update();
		Assert.Equal(new[] { "1 begin", "1 end", "2 begin", "2 end" }, log);
		Assert.Null(BattleTask.taskTop);
	}

	[Fact]
	public void DropDicePrizeFollowsTheFaces()
	{
		var go = new GameObject("dice");
		go.SetActive(false);                                // judged without the dice scene
		DropDiceManager dice = go.AddComponent<DropDiceManager>();
		dice.NormalDropSpot = 4;
		Assert.Equal(DropDiceManager.PrizeType.SRareItem, dice.JudgeSpotResult(new[] { 1, 1, 1 }));
		Assert.Equal(DropDiceManager.PrizeType.RareItem, dice.JudgeSpotResult(new[] { 5, 5, 5 }));
		Assert.Equal(DropDiceManager.PrizeType.NormalItem, dice.JudgeSpotResult(new[] { 5, 5, 4 }));
		Assert.Equal(DropDiceManager.PrizeType.DoubleMoney, dice.JudgeSpotResult(new[] { 2, 3, 2 }));
		Assert.Equal(DropDiceManager.PrizeType.NormalItem, dice.JudgeSpotResult(new[] { 3, 4, 3 }));
		Assert.Equal(DropDiceManager.PrizeType.Money, dice.JudgeSpotResult(new[] { 1, 2, 3 }));
	}

	// Sets the flags on a status icon in a thread of its own: true when its search for the next
	// effect to show has ended within five seconds.
	static bool SearchEnds(System.Action _set)
	{
		System.Exception error = null;
		var search = new System.Threading.Thread(() => { try { _set(); } catch (System.Exception e) { error = e; } });
		search.IsBackground = true;                         // a search that never ends is left behind
		search.Start();
		bool ended = search.Join(5000);
		Assert.Null(error);
		return ended;
	}

	// The small icon shows a lowered attack beside a guard it never shows; the lowered attack
	// ends, and the search for the next icon ends with only the guard left.
	[Fact]
	public void StatusIconStopsSearchingWhenOnlyAHiddenEffectIsLeft()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		GameObject go = new GameObject("SteffIcon");
		Prefab.Fill(go.AddComponent<MenuBattleSteffIcon>(), 2);
		MenuBattleSteffIconToggle icon = go.AddComponent<MenuBattleSteffIconToggle>();
		icon.SetSteffFlg((ulong)(BattleCharaDataBase.STEFF.ST_ATK_DOWN | BattleCharaDataBase.STEFF.GUARD));
		Assert.True(SearchEnds(() => icon.SetSteffFlg((ulong)BattleCharaDataBase.STEFF.GUARD)));
	}

	// The big icon shows a reflected attack beside poison, which it never shows; the reflection
	// ends, and the search for the next icon ends with only the poison left.
	[Fact]
	public void BigStatusIconStopsSearchingWhenOnlyAHiddenEffectIsLeft()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		GameObject go = new GameObject("SteffIconBig");
		Prefab.Fill(go.AddComponent<MenuBattleSteffIconBig>(), 2);
		MenuBattleSteffIconBigToggle icon = go.AddComponent<MenuBattleSteffIconBigToggle>();
		icon.SetSteffFlg((ulong)(BattleCharaDataBase.STEFF.POISON | BattleCharaDataBase.STEFF.REFLECT_ATTACK));
		Assert.True(SearchEnds(() => icon.SetSteffFlg((ulong)BattleCharaDataBase.STEFF.POISON)));
	}
}
