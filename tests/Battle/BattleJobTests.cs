using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The battle: a fight from BattleManager's own start (BattleScene) won through the battle menu's
// commands, and the rules it runs on: an ailment's chance, the combo table, fleeing.
[Collection("Net")]
public class BattleJobTests
{
	const uint ENEMY_BITE = BattleScene.ENEMY_BITE;

	static void BuildTables()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		BattleScene.Tables();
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

	/// <summary>A medal of the kind flicked up at the enemy, as the command table hands a flick to the battle menu.</summary>
	static bool Throw(MenuBattleMedalTable _table, MenuBattleMain.CmndMedal _kind)
	{
		for (int i = 0; i < _table.MedalNum; i++) {
			MenuBattleMedalTable.BattleMedalInfo medal = _table.GetBattleMedalInfo(i);
			if (medal.info.medal_no == (int)_kind) {
				return _table.EventDecideCommand(medal.medal, (int)_kind, Vector2.zero, Vector2.up);
			}
		}
		return false;
	}

	// From BattleManager's own start: its setup builds the fighters from the tables, the start
	// tasks run, attack medals thrown through the battle menu hit the enemy for the damage its
	// status gives until it falls and the battle is won, the result menu goes on to the drop dice,
	// the thrown dice hand the result on to the server, and the money they win ends the battle.
	[Fact]
	public void BattleFromItsOwnStartIsWonByTheMenusCommands()
	{
		using (ServerFixture server = new ServerFixture()) {
			EngineLoop.Reset();
			Random.InitState(7);                             // the dice land the same way each run
			NetScene.Login(server.Url);
			var errors = new List<string>();
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
			Application.logMessageReceived += log;
			try {
				BattleManager battle = BattleScene.Open();
				PlayDataManager.PlayerData.PartyStatus[0].NowHp = 100;       // the party comes in hurt
				Assert.True(EngineLoop.RunUntil(() => BattleManager.IsEndLoadEnemy && BattleTask.taskTop == null, 300));
				BattleCharaData[] fighters = Wiring.Get<BattleCharaData[]>(battle, "m_btlData");     // made by its setup
				Assert.Equal(400, fighters[0].MaxHp);               // the job table's HP
				Assert.Equal(100, fighters[0].Hp);
				Assert.Equal(500, fighters[3].MaxHp);               // the enemy table's HP
				Assert.Equal(BattleManager.BTL_TYPE.NORMAL, BattleManager.GetBattleType());   // an ordinary battle, no attributes
				Assert.Equal(0u, BattleManager.GetBattleAttr());

				MenuBattleMedalTable table = Object.FindObjectOfType<MenuBattleMedalTable>();
				var hits = new List<int>();
				int last = fighters[3].Hp, frames = 0;
				Assert.True(EngineLoop.RunUntil(() => {
					if (fighters[3].Hp != last) {
						hits.Add(last - fighters[3].Hp);
						last = fighters[3].Hp;
					}
					if (BattleManager.GetActiveCharaNum(true) > 0 && ++frames % 10 == 0) {
						Assert.True(Throw(table, MenuBattleMain.CmndMedal.Attack));
					}
					return PlayDataManager.PlayerData.BattleResult == BattleManager.BattleResult.WIN;
				}, 3000));
				Assert.Equal(200, hits[0]);                          // the hit the job's strength gives against defence 0
				Assert.True(fighters[3].isDeath);

				// The result: the result menu counts the experience, a tap on its next icon goes on,
				// and the drop dice are offered.
				MenuBattleResult result = null;
				Assert.True(EngineLoop.RunUntil(() => {
					foreach (MenuNextIcon icon in Object.FindObjectsOfType<MenuNextIcon>()) {
						icon.SendMessage("OnButtonClick", icon.gameObject);
					}
					result = Object.FindObjectOfType<MenuBattleResult>();
					return result != null && Wiring.Get<GameObject>(result, "m_BtnDiceNull").activeSelf;
				}, 600));

				// The dice: the play button throws the first two, which settle on the dice field; the
				// button for the last die has the fairy hand the result on: the fighter's HP, with half
				// its maximum back after a win, goes to the stand-in server, which keeps it, and its
				// answer lets the fairy throw on.
				Wiring.Get<MenuCommonButton>(result, "m_CmnBtnPlayDice").SendMessage("OnClick");
				Assert.True(EngineLoop.RunUntil(() => {
					foreach (MenuNextIcon icon in Object.FindObjectsOfType<MenuNextIcon>()) {
						icon.SendMessage("OnButtonClick", icon.gameObject);
					}
					foreach (MenuCommonButton button in Object.FindObjectsOfType<MenuCommonButton>()) {
						// tapped once the dice wait for the last one, as the button shows only then
						if (button.MethodName == "OnThrowButtonClick" && button.Object.GetComponent<DropDiceManager>().State == DropDiceManager.DropDiceState.ThrowLastDice) {
							button.SendMessage("OnClick");
						}
					}
					return Wiring.Get<bool>(battle, "m_endResultNetwork");
				}, 900));
				Assert.Equal(DropDiceFairy.EndCode.Success, Wiring.Get<DropDiceFairy.EndCode>(Object.FindObjectOfType<DropDiceFairy>(), "m_net_work_end"));
				LitJson.JsonData kept = LitJson.JsonMapper.ToObject(System.IO.File.ReadAllText(server.AssetsDir + ".store.json"))["players"][0];
				Assert.Equal(300, (int)kept["data"]["GameData"]["content"]["hp"]);

				// The prize: the dice show money, the bag drops and its window counts the money up
				// until its next icon is tapped; the battle then ends, storing the fighter's HP back
				// in the party and adding the money.
				int money = PlayDataManager.PlayerData.Money;
				Assert.True(EngineLoop.RunUntil(() => {
					foreach (MenuNextIcon icon in Object.FindObjectsOfType<MenuNextIcon>()) {
						icon.SendMessage("OnButtonClick", icon.gameObject);
					}
					return PlayDataManager.PlayerData.Money != money;
				}, 1800));
				Assert.Equal(300, PlayDataManager.PlayerData.PartyStatus[0].NowHp);
				uint[] thrown = Object.FindObjectOfType<DropDiceManager>().SpotArray;
				Assert.Equal(thrown, Wiring.Get<uint[]>(battle, "m_dropDiceSpots"));   // the dice sent to the server
				Assert.Equal((int)(thrown[0] + thrown[1] + thrown[2]) * 1, BattleManager.GetBtlResultMoney());   // times the gold boost, 1
				Assert.Equal(money + BattleManager.GetBtlResultMoney(), PlayDataManager.PlayerData.Money);
				Assert.Empty(errors);
			} finally {
				Application.logMessageReceived -= log;
			}
		}
	}

	// A battle saved for resuming keeps each status timer under its own flag: a poison timer comes
	// back from the saved battle as a poison timer.
	[Fact]
	public void AResumedBattlesStatusTimerKeepsItsFlag()
	{
		EngineLoop.Reset();
		BattleManager battle = BattleScene.Open();
		Assert.True(EngineLoop.RunUntil(() => BattleManager.IsEndLoadEnemy && BattleTask.taskTop == null, 300));
		const BattleCharaDataBase.STEFF POISON = BattleCharaDataBase.STEFF.POISON;
		Wiring.Get<BattleTimeEventManager>(battle, "m_timeEventManager").AddEvent(new BattleTimeEvent(10f, 1, BattleTimeEvent.EVENT_TYPE.STEFF, id => { }, null, 0f, POISON));
		SaveData.EnableSave();                              // as in play, after the login
		SaveData.BeginSave();                               // a save pass, as the game's save runs it
		BattleManager.SaveBattle(false);
		SaveData.EndSave(false);
		var resume = typeof(BattleManager).GetField("m_resumeData", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
		try {
			Assert.True(BattleManager.LoadBattle(""));
			BattleResumeData.BattleTimeEventData timer = BattleManager.GetResumeData().TimeEventData.Single(e => e.Type == BattleTimeEvent.EVENT_TYPE.STEFF);
			Assert.Equal((ulong)POISON, timer.Steff);
		} finally {
			resume.SetValue(null, null);                     // no later battle resumes this one
			SaveData.DisableSave();
		}
	}

	// A timer whose end clears another timer: the list shrinks under the timers' loop, the ended
	// timer and the cleared one go, and the third stays.
	[Fact]
	public void ATimerThatClearsAnotherAsItEndsLeavesTheRest()
	{
		BattleTimeEventManager timers = new BattleTimeEventManager();
		uint cleared = timers.AddEvent(new BattleTimeEvent(10f, -1, BattleTimeEvent.EVENT_TYPE.FORCE_ATTACK, id => { }));
		uint kept = timers.AddEvent(new BattleTimeEvent(10f, -1, BattleTimeEvent.EVENT_TYPE.FORCE_ATTACK, id => { }));
		timers.AddEvent(new BattleTimeEvent(1f, -1, BattleTimeEvent.EVENT_TYPE.FORCE_ATTACK, id => timers.RemoveEvent(cleared)));
		timers.Update(1f);
		Assert.Equal(new[] { kept }, timers.GetBattleTimeEventList().Select(e => e.Handle));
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

	// A thrown medal flies to a target given where the medal itself is placed: the top sprite's
	// goal is the target less the medal's place, on both axes.
	[Fact]
	public void AThrownMedalAimsAtItsTargetOnBothAxes()
	{
		EngineLoop.Reset();
		MenuBattleMedal medal = new GameObject("Medal").AddComponent<MenuBattleMedal>();
		medal.transform.localPosition = new Vector3(100f, 50f, 0f);
		medal.ThrowingMedal(new Vector2(100f, 250f));
		Assert.Equal(new Vector2(0f, 200f), medal.PosMedalTop);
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
