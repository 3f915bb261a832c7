using System.Collections;
using UnityEngine;
using Xunit;

// The character screens (runes, equipment, status and the two companions) page with the arrows:
// each step hands the menu's loop controller the neighbouring page, wrapping round the five.
[Collection("Menus")]
public class CharaScreenTests
{
	[Fact]
	public void ArrowsStepThroughTheFivePagesWrappingRound()
	{
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		MenuMyChara menu = Prefab.Make<MenuMyChara>("MainMenuMyChara");
		try
		{
			string[] fields = { "m_loop_rune", "m_loop_equip", "m_loop_status", "m_loop_friend1", "m_loop_friend2" };
			MyCharaLoop[] pages = new MyCharaLoop[fields.Length];
			for (int i = 0; i < fields.Length; i++)
			{
				pages[i] = Wiring.Get<MyCharaLoop>(menu, fields[i]);
				menu.Controller.AddLoop(i, pages[i]);
			}
			foreach (MyCharaLoop page in pages) { page.LoopSetup(menu); }
			MyCharaLoop rune = pages[(int)MenuMyChara.SubMenu.Rune];
			Assert.Equal(MenuMyChara.SubMenu.Rune, rune.ShowMenuID);

			rune.OnChangeNextMenu(-1);
			rune.OnUpdate();
			Assert.Equal((int)MenuMyChara.SubMenu.Friend2, menu.Controller.CurrentLoopId);

			rune.OnChangeNextMenu(1);
			rune.OnUpdate();
			Assert.Equal((int)MenuMyChara.SubMenu.Equip, menu.Controller.CurrentLoopId);
			Assert.Equal((int)MenuMyChara.SubMenu.Friend2, menu.Controller.PrevLoopId);
		}
		finally
		{
			menu.gameObject.SetActive(false);		// its Start (the resource loading) is not run here
		}
	}

	const uint HELM = 50100001;          // an armour piece for the head: DEF +7
	const uint CRE_RUNE = 90100001;      // an ability rune: CRE +5 (skill type 9)

	// The item table as the game data holds it: one helm and one ability rune.
	static void Items()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		PlayDataManager.DeleteInstance();		// a fresh inventory and party for each test
		new PlayDataManager();
		GameDataManager.ItemConfig.Build(ParamBin.Make(
			new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
			new object[] { "ITEM_EQUIP", (int)HELM, "name_helm", "desc_helm", 1, 1, 1, 0, 0, 100, 50, 1,
				"helm", 0, 0, 0, 0, 0, 7, 0, 0, 10, 0, 0, 0, 0, 0, 0 },
			new object[] { "ITEM_RUNE_LIST_BEG", 1 },
			new object[] { "ITEM_RUNE", (int)CRE_RUNE, "name_rune", "desc_rune", 1, 1, 1, 0, 0, 100, 50, 2 },
			new object[] { "ITEM_RUNE_SKILL", 9, 5 }));
	}

	// Equipment change: the screen puts the item on through MenuUtil.SetEquipCharaStatus, which
	// reports how each status moves and leaves the item worn.
	[Fact]
	public void EquippingAnItemRaisesItsStatusAndReportsTheChange()
	{
		Items();
		GDDPlayerData player = PlayDataManager.PlayerData;
		GDDCharaStatus status = player.PlayerStatus;
		INVENTORY_HANDLE helm = PlayDataManager.InventoryStatus.AddItem(HELM)[0];
		int def = status.CalcBtlRsltDef();
		int[] diff = new int[6];
		int[] max = new int[4];

		MenuUtil.SetEquipCharaStatus(GDDCharaStatus.EQUIUP_PARTS.HEAD, helm, diff, max);

		Assert.Equal(helm.key, player.CurEquipHandle.equip_slot[(int)GDDCharaStatus.EQUIUP_PARTS.HEAD].key);
		Assert.Equal(def + 7, status.CalcBtlRsltDef());
		Assert.Equal(7, diff[1]);
		Assert.Equal(7, max[1]);
		player.RemoveEquip(GDDCharaStatus.EQUIUP_PARTS.HEAD);
	}

	// Runes: an ability rune set in a slot adds its skill's status, and cleared again takes it off.
	[Fact]
	public void AbilityRuneSetAddsItsStatusAndClearedTakesItOff()
	{
		Items();
		GDDPlayerData player = PlayDataManager.PlayerData;
		GDDCharaStatus status = player.PlayerStatus;
		INVENTORY_HANDLE rune = PlayDataManager.InventoryStatus.AddItem(CRE_RUNE)[0];
		int cre = status.GetCre();

		player.SetAbility(status.AbilityNum, rune, true);
		Assert.Equal(cre + 5, status.GetCre());
		int[] diff = new int[6];
		MenuUtil.SetEquipCharaStatus(GDDCharaStatus.EQUIUP_PARTS.HEAD, PlayDataManager.InventoryStatus.AddItem(HELM)[0], diff, null);
		Assert.Equal(0, diff[4]);		// the equipment screen's change leaves the rune's CRE on both sides
		player.RemoveEquip(GDDCharaStatus.EQUIUP_PARTS.HEAD);
		Assert.Equal(rune.key, player.CurEquipHandle.ability_slot[0].key);

		player.RemoveAbility(0, true);
		Assert.Equal(cre, status.GetCre());
		Assert.True(player.CurEquipHandle.ability_slot[0].IsNull);
		Assert.Equal(0, status.AbilityNum);
	}

	// A skill rune not yet learned is not set by the rune screen (which does not open it).
	[Fact]
	public void UnlearnedSkillRuneIsNotSet()
	{
		if (GameDataManager.Instance == null) { new GameDataManager(); }
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		const uint SKILL_RUNE = 80100001;
		GameDataManager.ItemConfig.Build(ParamBin.Make(
			new object[] { "ITEM_RUNE_LIST_BEG", 1 },
			new object[] { "ITEM_RUNE", (int)SKILL_RUNE, "name_skill", "desc_skill", 1, 1, 1, 0, 0, 100, 50, 1 }));
		GameDataManager.FlagConfig.Build(ParamBin.Make(
			new object[] { "GLOBAL_BIT_FLAG_LIST_BEG", 1 },
			new object[] { "GLOBAL_BIT_FLAG", "skill_rune_get_080100001", 5 }));
		GameDataManager.ItemConfig.SearchRune(SKILL_RUNE).SetLearned(false);
		GDDPlayerData player = PlayDataManager.PlayerData;
		INVENTORY_HANDLE rune = PlayDataManager.InventoryStatus.AddItem(SKILL_RUNE)[0];
		int slot = player.PlayerStatus.SkillNum;

		player.SetSkill(slot, rune, false);

		Assert.NotEqual(rune.key, player.CurEquipHandle.skill_slot[slot].key);
		Assert.Equal(slot, player.PlayerStatus.SkillNum);
	}

	// Party in and out: a member joins at the end of the party; one who leaves is dropped and the
	// members after close up.
	[Fact]
	public void MemberJoinsAndLeavesTheParty()
	{
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		GDDPlayerData player = PlayDataManager.PlayerData;
		player.PartyNum = 1;
		GDDCharaStatus ann = player.CreateCharaStatus("Ann", GameDataCommon.JOB.NONE);
		GDDCharaStatus bob = player.CreateCharaStatus("Bob", GameDataCommon.JOB.NONE);

		Assert.True(player.AddPartyMember(ann));
		Assert.True(player.AddPartyMember(bob));
		Assert.Equal(3, player.PartyNum);
		Assert.True(player.IsExistPartyMember(ann.PlayerID));

		Assert.True(player.RemovePartyMember(1));
		Assert.Equal(2, player.PartyNum);
		Assert.Same(bob, player.PartyStatus[1]);
		Assert.False(player.IsExistPartyMember(ann.PlayerID));
		player.PartyNum = 1;
	}

	// The party holds three, and the player at its head never leaves it.
	[Fact]
	public void FullPartyTakesNoOneAndThePlayerCannotLeave()
	{
		if (PlayDataManager.Instance == null) { new PlayDataManager(); }
		GDDPlayerData player = PlayDataManager.PlayerData;
		player.PartyNum = 3;

		Assert.False(player.AddPartyMember(player.CreateCharaStatus("Cid", GameDataCommon.JOB.NONE)));
		Assert.False(player.RemovePartyMember(0));
		Assert.Equal(3, player.PartyNum);
		player.PartyNum = 1;
	}

	// Hiring: a bar NPC hired for its wage joins the party the Fellows sync rebuilds from the
	// server, the wage taken off the gold read back; once hired, the hire window finds it there.
	[Fact]
	public void BarNpcHiredJoinsThePartyForItsWage()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			ItemUseTests.MakeCharacter();            // the player heads the party
			string data = "players." + libgss.Network.instance.playerId + ".data.";
			server.Keep(data + "BarNpcs", "[{\"player_id\":\"p2\",\"content\":{\"char_name\":\"Rin\",\"job\":\"warrior\",\"level\":5},\"equipment\":{}}]");
			Net.CommonAction.RequestParam_common_update_field gold = new Net.CommonAction.RequestParam_common_update_field();
			gold.update_field = "gold";
			gold.value = 1000;
			Assert.True(NetScene.Run(Net.ActionApi.CommonAction_common_update_field(gold)).success);
			GameObject go = new GameObject("TownBar");
			go.SetActive(false);                 // the bar's scene is not built here
			int task = NetTask.Regist(Net.ActionApi.BarStored_pickup_npc(new Net.BarStoredAction.RequestParam_pickup_npc()));
			Assert.True(NetScene.RunUntil(() => NetTask.IsDone(task)));
			GDDCharaStatus rin = ((TownBar.NetReceiveCharaData[])Wiring.Call(go.AddComponent<TownBar>(), "BuildReceiveData", task))[0].m_status;
			NetTask.Unregist(task);
			int wage = rin.CalcHireMoney(false);
			Assert.Equal(250, wage);             // 50 a level

			bool hired = false;
			IEnumerator hire = MenuGameDataUtil.AddPartyMember(rin, wage, x => hired = x);
			Assert.True(NetScene.RunUntil(() => !hire.MoveNext()));
			Assert.True(hired);
			Assert.Equal(2, PlayDataManager.PlayerData.PartyNum);
			Assert.Equal("p2", PlayDataManager.PlayerData.PartyStatus[1].PlayerID);
			Assert.Equal(750, PlayDataManager.PlayerData.Money);
			Assert.Equal(MenuCharaApproach.AddEnableType.AlreadyExist, MenuCharaApproach.GetEnableTypeS(wage, rin.CurJobLv, rin.PlayerID));
		}
	}

	// A hire the server refuses (the NPC is not in the bar): after the server's message it is
	// reported as failed, and no one joins.
	[Fact]
	public void HireTheServerRefusesIsReportedAsFailed()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			ItemUseTests.MakeCharacter();
			GDDCharaStatus rin = PlayDataManager.PlayerData.CreateCharaStatus("Rin", GameDataCommon.JOB.NONE);
			rin.PlayerID = "p2";
			rin.PartyCharaType = GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER_NPC;

			bool hired = true;
			IEnumerator hire = MenuGameDataUtil.AddPartyMember(rin, 0, x => hired = x);
			Assert.True(NetScene.RunUntil(() => !hire.MoveNext() || NetScene.TapError()));
			Assert.True(NetScene.RunUntil(() => !hire.MoveNext()));
			Assert.False(hired);
			Assert.Equal(1, PlayDataManager.PlayerData.PartyNum);
		}
	}

	// Dismissal the server refuses (the companion holds rewards not yet received): after the
	// server's message no farewell or friend request shows, the companion stays and is not out.
	[Fact]
	public void DismissalTheServerRefusesKeepsTheCompanion()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			ItemUseTests.MakeCharacter();
			server.Keep("players." + libgss.Network.instance.playerId + ".data.GameData.fellows", "[{\"player_id\":\"p2\",\"rewards\":[1]}]");
			GDDCharaStatus rin = PlayDataManager.PlayerData.CreateCharaStatus("Rin", GameDataCommon.JOB.NONE);
			rin.PlayerID = "p2";
			rin.PartyCharaType = GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER_NPC;
			Assert.True(PlayDataManager.PlayerData.AddPartyMember(rin));
			GameObject shelf = new GameObject("Prefabs");
			shelf.SetActive(false);
			Prefab.Fill(Prefab.Loaded(shelf, "YesNoWindow").AddComponent<MenuYesNoWindow>());
			Prefab.Fill(Prefab.Loaded(shelf, "TouchWaitWindow").AddComponent<MenuTouchWaitWindow>());
			MenuPartyOut menu = new GameObject("PartyOut").AddComponent<MenuPartyOut>();
			menu.ObjSet.m_TopBlackBoard_T = new GameObject("TopBlackBoard_T");
			menu.ObjSet.m_Offsets = new Transform[0];
			menu.ObjSet.m_Colliders = new Collider[0];
			bool out_member = false;
			menu.m_OnOutMember = () => out_member = true;

			Wiring.Call(menu, "OnOutMemberClick_1");
			MenuYesNoWindow ask = null;
			Assert.True(NetScene.RunUntil(() => (ask = Object.FindObjectOfType<MenuYesNoWindow>()) != null && ask.IsShow));
			ask.OnButtonClick(ask.Yes);
			Assert.True(NetScene.RunUntil(NetScene.TapError));
			Assert.True(NetScene.RunUntil(() => !menu.ObjSet.m_TopBlackBoard_T.activeSelf));
			Assert.False(out_member);
			Assert.Equal(2, PlayDataManager.PlayerData.PartyNum);
			Assert.Same(rin, PlayDataManager.PlayerData.PartyStatus[1]);
			PlayDataManager.PlayerData.PartyNum = 1;
			// The menus' stationary load that the windows' resource manager queued runs to its end
			// (the scene has no GameManager of its own to run it), so none is left for the next test.
			new GameObject("GameManager").AddComponent<GameManager>();
			Assert.True(NetScene.RunUntil(() => AssetLoader.GetLoadNum() == 0));
		}
	}

	// Runes: learning one spends its skill chips on the server, from which the count is read back;
	// one that costs more than is left is refused and spends nothing.
	[Fact]
	public void LearningARuneSpendsItsSkillChips()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			string job = "players." + libgss.Network.instance.playerId + ".data.GameData.battle_job";
			server.Keep(job, "{\"skilltip\":10}");
			server.Keep("rune_skilltips", "{\"80000901\":4,\"80000902\":7}");
			bool learned = false;

			IEnumerator learn = MenuGameDataUtil.SendRunLearnRune(80000901, x => learned = x);
			Assert.True(NetScene.RunUntil(() => !learn.MoveNext()));
			Assert.True(learned);
			Assert.Equal(6, PlayDataManager.PlayerData.SkillChip);
			Assert.Equal(6, (int)server.Held(job + ".skilltip"));

			learn = MenuGameDataUtil.SendRunLearnRune(80000902, x => learned = x);
			Assert.True(NetScene.RunUntil(() => !learn.MoveNext()));
			Assert.False(learned);
			Assert.Equal(6, PlayDataManager.PlayerData.SkillChip);
			Assert.Equal(6, (int)server.Held(job + ".skilltip"));
		}
	}

	// The battle job read back: a sword rune on the general (anchor) list stays learned, though
	// the open warrior's runes, swords among them, are first reset.
	[Fact]
	public void AnAnchorRuneReadBackStaysLearned()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			const uint SWORD_RUNE = 80300101;    // a skill rune of type 3, the warrior's swords
			GameDataManager.ItemConfig.Build(ParamBin.Make(
				new object[] { "ITEM_RUNE_LIST_BEG", 1 },
				new object[] { "ITEM_RUNE", (int)SWORD_RUNE, "name_rune", "desc_rune", 1, 1, 1, 0, 0, 100, 50, 2 }));
			GameDataManager.FlagConfig.Build(ParamBin.Make(
				new object[] { "GLOBAL_BIT_FLAG_LIST_BEG", 1 },
				new object[] { "GLOBAL_BIT_FLAG", "skill_rune_get_080300101", 6 }));
			server.Keep("players." + libgss.Network.instance.playerId + ".data.GameData.battle_job",
				"{\"status\":{\"warrior\":{\"level\":1,\"exp\":\"0\"}},\"rune\":{\"learned\":{\"active\":{\"general\":[\"80300101\"]}}}}");

			Net.ActionTask read = new Net.ActionTask();
			NetTaskData.SetTaskBattleJob(read);
			int task = Net.TaskPlayer.RegistTask(read);
			Assert.True(NetScene.RunUntil(() => Net.TaskPlayer.IsEndTask(task)));
			Assert.True(GameDataManager.ItemConfig.SearchRune(SWORD_RUNE).IsLearned());
		}
	}

	// The status panel of a character it draws from its make data (no capture handed over):
	// loading until the model is built and captured.
	[Fact]
	public void StatusPanelBuildingItsPortraitReportsLoading()
	{
		Items();
		EngineLoop.Reset();
		new GameObject("GameManager").AddComponent<GameManager>();
		CharaManager charas = new GameObject("CharaManager").AddComponent<CharaManager>();
		GameObject light = new GameObject("MenuLight");		// the scene's capture light
		light.SetActive(false);
		Wiring.Set(charas, "m_resMenuLight", light);
		new GameObject("EasyCapture").AddComponent<EasyCapture>();	// takes the portrait once the model has loaded
		GameDataManager.CharaParts.Build(ParamBin.Make(new object[] { "CHARA_PARTS_PARTS", "cb0000", "Chara/cb0000_##" }));
		GameDataManager.GuildConfig.Build(ParamBin.Make(new object[] { "GUILD_INFO_LIST_BEG", 1 }, new object[] { "GUILD_INFO", 0, "guild_none", 0, "" }));
		GameObject go = new GameObject("MainStatus");
		go.SetActive(false);
		MenuMyCharaMainStatus panel = go.AddComponent<MenuMyCharaMainStatus>();
		Wiring.Set(panel, "m_PointStatusList", new MenuMyCharaUtility.PointStatus[(int)MenuMyCharaMainStatus.PointType.Num]);
		Wiring.Set(panel, "m_BaseStatusList", new MenuMyCharaUtility.SimpleStatus[(int)MenuMyCharaMainStatus.BaseType.Num]);
		Prefab.Fill(panel, 2);
		foreach (MenuMyCharaUtility.PointStatus point in Wiring.Get<MenuMyCharaUtility.PointStatus[]>(panel, "m_PointStatusList")) {
			Wiring.Set(point, "m_SpriteNowVal", System.Array.ConvertAll(new int[4], n => new GameObject("Digit").AddComponent<UISprite>()));
		}
		go.SetActive(true);

		panel.UpdateParametor(PlayDataManager.PlayerData.PlayerStatus);
		Assert.True(panel.IsLoading);
		// The model loads and is captured: no request or build is left for the tests after this one.
		Assert.True(EngineLoop.RunUntil(() => !panel.IsLoading, 300));
		Assert.False(CharaMakeUtility.IsCharaLoadingAll);
		Assert.Equal(0, AssetLoader.GetLoadNum());
	}
}
