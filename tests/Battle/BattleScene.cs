using System.Collections.Generic;
using UnityEngine;

// The battle scene as the game reaches it: the managers kept from the game's start, the battle's
// tables in the game's format, the prefabs its menus are made from, and SCENE_Battle.
static class BattleScene
{
	public const uint PLAYER_ATTACK = DEF_BTL_CMD_DEF.PLAYER_ATTACK;   // the attack medal's command
	public const uint ENEMY_BITE = 21000001;
	public const uint MONSTER = 20010000;          // param id: base id 200100, level row 00
	const int HP_DAMAGE = 1;


	/// <summary>The battle's tables: commands and their effects, damage coefficients, the enemy, the job, the encounter.</summary>
	public static readonly ulong ENCOUNT = GDSEncountConfig.MakeEncountID(1, 1, GDSEncountConfig.TYPE.ZAKO);

	public static void Tables()
	{
		if (BattleManager.SearchBtlCmdData(ENEMY_BITE) != null) {
			return;                                             // the tables add: they are built once
		}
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
		GameDataManager.BattleDamageParam.Build(ParamBin.Make(
			new object[] { "RANK_DAMAGE_DATA_LIST_BEG", 1 },
			new object[] { "RANK_DAMAGE_DATA", 0, 0, 0, 1f, 2f, 1f },
			new object[] { "DAMAGE_COEFF_DATA_LIST_BEG", 4 },
			new object[] { "DAMAGE_COEFF_DATA", "base_damage", 0, 0 },
			new object[] { "DAMAGE_COEFF_DATA", "atk_coeff", 0, 2 },
			new object[] { "DAMAGE_COEFF_DATA", "add_atk_coeff", 0, 0 },
			new object[] { "DAMAGE_COEFF_DATA", "damage_coeff", 0, 3 }));

		// The job (id 1): hp, mp, str, mnd, dex, qui, def, agi as init/max/growth, then the crafting stats.
		var job = new List<object> { "CHARA_PARAM", 1 };
		foreach (int v in new[] { 400, 30, 75, 10, 10, 10, 20, 50, 1, 1, 1, 1 }) {
			job.AddRange(new object[] { v, v, 0 });
		}
		// The enemy: hp, mp, atk, def, mag, agi as init/max/growth, ranks, elements, ailments, attack
		// stats, then act time, guard rank, guard wait, AI table, exp type.
		var monster = new List<object> { "MONSTER_PARAM", (int)MONSTER };
		foreach (int v in new[] { 500, 0, 100, 0, 0, 50 }) {
			monster.AddRange(new object[] { v, v, 0 });
		}
		for (int i = 0; i < 8; i++) monster.Add(0f);
		for (int i = 0; i < 5 + GDSCharaParam.STATUS_AILMENT_DATA_NUM; i++) monster.Add(0);
		for (int i = 0; i <= GDSCharaParam.BTL_ATTACK_STATUS_NUM; i++) monster.Add(100);
		monster.AddRange(new object[] { 1f, 0, 0f, 0, 0 });
		GameDataManager.CharaParam.Build(ParamBin.Make(
			new object[] { "CHARA_PARAM_LIST_BEG", 1 },
			job.ToArray(),
			new object[] { "MONSTER_PARAM_LIST_BEG", 1 },
			monster.ToArray(),
			new object[] { "MONSTER_PARAM_NORMAL_CMD", (int)ENEMY_BITE }));
		GameDataManager.CharaConfig.Build(ParamBin.Make(
			new object[] { "MONSTER_BASE_LIST_BEG", 1 },
			new object[] { "MONSTER_BASE", (int)(MONSTER / 100), "slime", "slime_desc", 0, "m001" }));

		GameDataManager.CharaData.Build(ParamBin.Make(
			new object[] { "CHARA_DATA_DATA_LIST_BEG", 2 },
			new object[] { "CHARA_DATA_BASE_PATH", "Chara/" },
			new object[] { "CHARA_DATA_DATA", "m001", "m001.prefab" },
			new object[] { "CHARA_DATA_DATA", "i00201", "i00201.prefab" }));      // the money bag

		GameDataManager.CharaParts.Build(ParamBin.Make(
			new object[] { "CHARA_PARTS_BASE_PATH", "Chara/" },
			new object[] { "CHARA_PARTS_PARTS", "cb0000", "cb##_**" }));

		// The encounter: one table, its one enemy at level 1 with no drops.
		var data = new List<object> { "ENCOUNT_TABLE_DATA", (int)MONSTER, 1, 1f };
		for (int i = 0; i < 16 * 2 + 5; i++) data.Add(0);
		GameDataManager.EncountConfig.Build(ParamBin.Make(
			new object[] { "ENCOUNT_TABLE_LIST_BEG", 1 },
			new object[] { "ENCOUNT_TABLE", (int)(ENCOUNT >> 32), (int)(uint)ENCOUNT },
			new object[] { "ENCOUNT_TABLE_DATA_LIST_BEG", 1 },
			data.ToArray()));
	}

	/// <summary>Puts a built prefab where the menu loader keeps a loaded one, under an inactive holder as an asset is.</summary>
	static T Asset<T>(GameObject _holder, string _name, System.Action<T> _parts = null, System.Action<T> _after = null) where T : Component
	{
		GameObject go = Prefab.Loaded(_holder, _name);
		T component = go.AddComponent<T>();
		if (_parts != null) {
			_parts(component);
		}
		Prefab.Fill(component, 3);
		if (_after != null) {
			_after(component);
		}
		UIFont font = Wiring.Child(go, "Font").AddComponent<UIFont>();
		foreach (UILabel label in go.GetComponentsInChildren<UILabel>(true)) {
			label.font = label.font ?? font;                  // every label of a prefab has its font
		}
		return component;
	}

	static void Sprites(UIAtlas _atlas, params string[] _names)
	{
		foreach (string name in _names) {
			_atlas.spriteList.Add(new UIAtlas.Sprite { name = name, outer = new Rect(0f, 0f, 116f, 116f) });
		}
	}

	/// <summary>
	/// Each die is a rigid box, side by side above the dice field's floor (the field's collider). A
	/// simulated die records its own throw, first and second stage, for the shown die to replay.
	/// </summary>
	static void Dice(Component _dice, bool _simulated)
	{
		RollOfDice[] dice = _dice.GetComponentsInChildren<RollOfDice>(true);
		for (int i = 0; i < dice.Length; i++) {
			dice[i].gameObject.AddComponent<Rigidbody>();
			dice[i].gameObject.AddComponent<BoxCollider>();
			dice[i].transform.localPosition = new Vector3(2f * i - 2f, 2f, _simulated ? 4f : 0f);
			if (_simulated) {
				PostureCapture capture = dice[i].m_posture_capture = dice[i].gameObject.AddComponent<PostureCapture>();
				Wiring.Set(capture, "m_capture_index_num", 2);
				var list = System.Array.CreateInstance(typeof(PostureCapture).GetNestedType("CapObj", System.Reflection.BindingFlags.NonPublic), 1);
				list.SetValue(System.Activator.CreateInstance(list.GetType().GetElementType(), true), 0);
				Wiring.Set(list.GetValue(0), "m_src", dice[i].gameObject);
				Wiring.Set(capture, "m_init_object_list", list);
			}
		}
		BoxCollider floor = Wiring.Get<GameObject>(_dice, "m_collider").AddComponent<BoxCollider>();
		floor.size = new Vector3(20f, 1f, 20f);
		floor.center = new Vector3(0f, -0.5f, 0f);
	}

	static GameObject Panel(Component _menu, string _name)
	{
		GameObject panel = Wiring.Child(_menu.gameObject, _name);
		panel.AddComponent<UIPanel>();
		return Wiring.Child(panel, "Table");
	}

	/// <summary>Puts a built model where the asset loader keeps a loaded file.</summary>
	static void Model(GameObject _holder, string _path, string _name)
	{
		GameObject model = Prefab.Asset(_holder, _path, _name);
		model.AddComponent<GameCharaLogic>();
		model.AddComponent<Animation>();
		Wiring.Child(Wiring.Child(model, "c_gbl"), "c_c1");      // the skeleton: its root and waist
	}

	/// <summary>The prefabs the battle's menus are made from, and the enemy's model.</summary>
	static void Prefabs()
	{
		GameObject holder = new GameObject("Assets");
		holder.SetActive(false);
		Model(holder, "Chara/m001.prefab", "m001");
		Model(holder, "Chara/i00201.prefab", "i00201");
		Asset<MenuPlayerStatus>(holder, "MenuPlayerStatus", status => {
			Prefab.Fill(Wiring.Child(status.gameObject, "Fade").AddComponent<MenuBattleFade>(), 2);
			Wiring.Child(status.gameObject, "Camera").AddComponent<Camera>();
			status.gameObject.AddComponent<UIRoot>();
		});
		// The command, skill and item tables each sit on a panel of their own.
		Asset<MenuBattleMain>(holder, "MenuBattleMain", main => {
			Prefab.Fill(main.gameObject.AddComponent<MenuBattleTimeline>(), 2);
			MenuBattleMedalTable table = Prefab.Fill(Panel(main, "PanelCmnd").AddComponent<MenuBattleMedalTable>(), 2);
			Sprites(Wiring.Get<UIAtlas>(table, "m_AtlasBattle"), "cmd_attack", "cmd_heal", "cmd_skill", "cmd_special", "cmd_fairy", "cmd_combo", "cmd_fev");
			Wiring.Set(main, "m_MedalTableCmnd", table);
			GameObject skill = Panel(main, "PanelSkill").transform.parent.gameObject;
			foreach (string name in new[] { "m_MedalTableSkill", "m_MedalTableSkill2", "m_MedalTableSkill3" }) {
				Wiring.Set(main, name, Prefab.Fill(Wiring.Child(skill, name).AddComponent<MenuBattleSkillSelect>(), 2));
			}
			main.gameObject.AddComponent<UIRoot>();
			main.gameObject.AddComponent<NGUIUtilScalableUIRoot>();
			Wiring.Child(main.gameObject, "Anchor").AddComponent<UIAnchor>();
			MenuBattleTimeline timeline = main.GetComponent<MenuBattleTimeline>();
			var bars = new GameObject[3];
			for (int i = 0; i < 3; i++) {
				bars[i] = Prefab.Fill(Wiring.Child(main.gameObject, "EnemyHP" + i).AddComponent<EnemyHPBar>(), 2).gameObject;
				Prefab.Fill(bars[i].AddComponent<MenuCommonBar>(), 2);
			}
			Wiring.Set(timeline, "m_EnemyHPObject", bars);
			Wiring.Set(main, "m_MedalTableItem", Prefab.Fill(Panel(main, "PanelItem").AddComponent<MenuBattleItemSelect>(), 2));
			GameObject icons = Wiring.Child(main.gameObject, "AtlasIcon");
			Sprites(icons.AddComponent<UIAtlas>(), "medal_frame_line");
			Wiring.Set(main, "m_atlas_icon_go", icons);
			Wiring.Child(main.gameObject, "Camera").AddComponent<Camera>();
		}, main => {
			foreach (string font in new[] { "FontCommon", "FontSkill" }) {
				Wiring.Get<UIFont>(main, font).gameObject.AddComponent<FontSetup>();
				Wiring.Get<UIFont>(main, font).dynamicFont = new Font();
			}
			GameObject name = Wiring.Get<GameObject>(Wiring.Get<MenuBattleStartWindow>(main, "ChildPanelBattleStartWindow"), "m_ObjEnemyName");
			Wiring.Child(name, "Label").AddComponent<UILabel>();
			Wiring.Child(name, "Triangle").AddComponent<UISprite>();
			Wiring.Set(main, "TexThrowLineTail", new Texture2D(16, 16));   // the throw line's texture
			foreach (string popup in new[] { "m_OriginalPopupObject", "m_OriginalPopupPlObject", "m_OriginalPopupPlRefObject", "m_OriginalPopupPlRefMpObject" }) {
				Prefab.Fill(Wiring.Get<GameObject>(main.GetComponent<MenuBattleTimeline>(), popup).AddComponent<MenuCommonNumber>(), 2);
			}
			foreach (string button in new[] { "ButtonAvoid", "ButtonShuffle" }) {
				Wiring.Get<GameObject>(main, button).AddComponent<MenuCommonAnimation>();
			}
			foreach (string tab in new[] { "m_tab01", "m_tab02" }) {          // each bonus tab slides in and sparkles
				GameObject go = Wiring.Get<UISprite>(Wiring.Get<MenuBonusTab>(main, "BonusTab"), tab).gameObject;
				go.AddComponent<TweenPosition>();
				go.AddComponent<KirakiraForNGUI>();
			}
		});
		Asset<DropDiceManager>(holder, "DropDice", null, dice => {
			Dice(dice, false);
			MenuCommonButton last = Wiring.Get<GameObject>(Wiring.Get<DropDiceUI>(dice, "m_UIRoot"), "m_diceButton").AddComponent<MenuCommonButton>();
			last.Object = dice.gameObject;                                   // throws the last die
			last.MethodName = "OnThrowButtonClick";
			// The fairy's motions: standing and walking loop; the throw lets the dice go halfway through.
			Animation motion = Wiring.Get<DropDiceFairy>(dice, "m_fairy").gameObject.AddComponent<Animation>();
			foreach (string name in new[] { "std100", "wlk100", "acc100", "acc120" }) {
				var clip = new AnimationClip { length = 1f, wrapMode = name[0] == 'a' ? WrapMode.Once : WrapMode.Loop };
				if (name == "acc100") {
					clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnMotEventThrowDice" });
				}
				motion.AddClip(clip, name);
			}
		});
		Asset<MenuFairyCoin>(holder, "FairyCoin");
		Prefab.Loaded(holder, "eb000100", typeof(EffectManager));     // a die's face fixed
		Asset<DropDiceSimulation>(holder, "DiceSimulation", null, dice => Dice(dice, true));
		Asset<MenuBattleResult>(holder, "MenuBattleResult", null, result => {
			var timing = (MenuBattleResult.BattleResultParameter)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MenuBattleResult.BattleResultParameter));
			timing.SecLevelupWait = timing.SecGaugeMove = 1f;             // the prefab's timings
			timing.SecFadeinWindow = timing.SecFadeoutWindow = 0.3f;
			Wiring.Set(result, "m_param", timing);
			Wiring.Get<ResultSkillTipPopup>(result, "m_TemplateSkillTipPop").gameObject.SetActive(false);   // a template, copied when shown
			Wiring.Get<GameObject>(result, "m_IconLevelType").AddComponent<UISprite>();
			Wiring.Get<GameObject>(result, "m_LabelLevelType").AddComponent<UILabel>();
			MenuCommonButton play = Wiring.Get<MenuCommonButton>(result, "m_CmnBtnPlayDice");   // the dice button calls its menu
			play.Object = result.gameObject;
			play.MethodName = "OnBtnPlayDiceClick";
		});
		// The prize: the chest or money bag, its got window and the bag it is stored in.
		Asset<Prize>(holder, "Prize");
		Asset<MenuGet>(holder, "MenuGet");
		Asset<PrizeInBag>(holder, "PrizeInBag");
		Asset<MenuNextIcon>(holder, "NextIcon");
	}

	/// <summary>
	/// The game's managers, the tables, the party of one, the prefabs and SCENE_Battle, with the
	/// encounter handed in as the field hands it.
	/// </summary>
	public static BattleManager Open()
	{
		new GameObject("SaveData").AddComponent<SaveData>();
		SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);
		if (GameDataManager.Instance == null) {
			new GameDataManager();
		}
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		NetScene.Tasks();
		GameObject root = new GameObject("GameManager");
		root.AddComponent<GameManager>();
		root.AddComponent<SoundManager>();
		new GameObject("CharaManager").AddComponent<CharaManager>();
		new GameObject("Effects").AddComponent<EffectManager>();
		Prefab.Make<MenuCommonUI>("MenuCommonUI");
		Prefab.Make<MenuTutorial>("MenuTutorial");
		Prefab.Make<EventManager>("EventManager");
		new GameObject("FontCmnWin").AddComponent<UIFont>().dynamicFont = new Font();   // the common window font

		// The field's map stays the main map through the battle.
		Wiring.Set(new GameObject("MapManager").AddComponent<MapManager>(), "m_mainMap", new GameObject("FieldMap"));
		Tables();
		GDDPlayerData player = PlayDataManager.PlayerData;
		player.PartyNum = 1;
		GDDCharaStatus member = player.PartyStatus[0];
		member.CurJobID = GameDataCommon.JOB.SOLDIER;     // the job table's id 1
		member.InitStatus(GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER);   // stats from the job table, HP and MP full
		Prefabs();
		// The player has read the dice choice's tutorial text before.
		GameDataManager.FlagConfig.Build(ParamBin.Make(
			new object[] { "GLOBAL_BIT_FLAG_LIST_BEG", 1 },
			new object[] { "GLOBAL_BIT_FLAG", "tutrial_msg_" + ((int)MenuTutorial.MESSAGE_TYPE.DICE_TBOX_SELECT).ToString("D4"), 1 }));
		PlayDataManager.FlagStatus.SetGlobalBitFlagByIndex(1, true);

		var enemy = new BattleManager.SetupParam.ENC_ENEMY_INFO { enemy_param_id = (int)MONSTER, lv = 1 };
		BattleManager.SetupParam setup = new BattleManager.SetupParam();
		setup.SetEncountInfo(ENCOUNT, new[] { enemy }, true);
		setup.SetBoostInfo(new BattleManager.SetupParam.ENC_BOOST_MULTI_INFO { exp = 1, gold = 1, item = 1 });   // no boost
		setup.tudura_info = new BattleManager.SetupParam.ENC_TUDURA_ITEM_INFO { item_id = 60300031, num = 1 };   // the money bag's item
		BattleManager.SetupBattleParam(setup);

		GameObject scene = new GameObject("SCENE_Battle");
		scene.SetActive(false);
		Wiring.Child(scene, "GUIObject");
		BattleManager battle = Prefab.Fill(scene.AddComponent<BattleManager>(), 2);
		GameObject camera = Wiring.Get<GameObject>(Wiring.Get<BattleCamera>(battle, "m_btlCamera"), "mainCamera");
		camera.AddComponent<Camera>();
		camera.AddComponent<AspectCamera>();
		camera.tag = "MainCamera";
		Wiring.Set(battle, "m_enemyPos", new[] { Wiring.Child(scene, "Enemy0").transform, Wiring.Child(scene, "Enemy1").transform, Wiring.Child(scene, "Enemy2").transform });
		scene.SetActive(true);
		return battle;
	}
}
