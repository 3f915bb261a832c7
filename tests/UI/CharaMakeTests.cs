using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Character making: CharaMakeScript joins CharaMakeLogic to its screen, and the logic runs the
// making pages as loops behind its buttons. CharaMakeLogic's Start builds the model, map and
// windows from asset bundles, which the engine stand-in does not load, so the scene here is held
// at Start's first wait (the previous scene still loading) and given its windows and menu
// character as Start would, with the pages under test registered as Start registers them.
public class CharaMakeTests
{
	/// <summary>A page that only records that the making flow reached it.</summary>
	class Reached : MainMenuLoopBase
	{
		public bool Started;
		public override void OnStart() { Started = true; }
	}

	static CharaMakeLogic Open()
	{
		EngineLoop.Reset();
		MenuCommonButton.s_prevent_send_message_span_click = 0f;
		if (GameDataManager.Instance == null) {
			new GameDataManager();
		}
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		GameDataManager.SystemText.Build(ParamBin.Make(
			new object[] { "TEXT_INFO", "cm_name_unknown", 0, "???" },
			new object[] { "TEXT_INFO", "cm_regist_name", 0, "Name" },
			new object[] { "TEXT_INFO", "cm_name_input", 0, "Enter a name" },
			new object[] { "TEXT_INFO", "sys_ok", 1, "OK" }));
		CharaMakeLogic.MenuMode = CharaMakeLogic.Mode.Normal;
		new GameObject("SceneLauncher").AddComponent<SceneLauncher>();

		GameObject root = new GameObject("CharaMake");
		root.SetActive(false);
		CharaMakeScript script = Prefab.Fill(root.AddComponent<CharaMakeScript>());
		foreach (GameObject button in new[] { script.m_ButtonOk, script.m_ButtonFinish, script.m_ButtonPrev, script.m_ButtonNext, script.m_ButtonCheckYes, script.m_ButtonCheckNo }) {
			button.AddComponent<MenuCommonButton>().Object = root;
			button.AddComponent<BoxCollider>();
			Wiring.Child(button, "Label").AddComponent<UILabel>();
		}
		script.m_SideArrow.gameObject.SetActive(false);      // as Start's SetDragEnable(false) leaves it
		root.SetActive(true);
		CharaMakeLogic logic = root.GetComponent<CharaMakeLogic>();
		Wiring.Set(logic, "m_touch_win", Prefab.Make<MenuTouchWaitWindow>("TouchWaitWindow"));
		// The menu character's model and camera come from asset bundles: its object stays asleep.
		GameObject chara = new GameObject("MainMenuChara");
		chara.SetActive(false);
		Wiring.Set(logic, "m_main_menu_chara", Prefab.Fill(chara.AddComponent<MainMenuChara>()));
		return logic;
	}

	/// <summary>The name page, current, with the page it hands on to registered under _next.</summary>
	static CharaMakeLogic OpenName(CharaMakeLogic.Mode _mode, CharaMakeLogic.Loop _next, out Reached _reached)
	{
		CharaMakeLogic logic = Open();
		CharaMakeLogic.MenuMode = _mode;
		CharaMakeLoopName name = Wiring.Get<CharaMakeLoopName>(logic, "m_loop_name");
		_reached = new Reached();
		logic.LoopController.AddLoop((int)CharaMakeLogic.Loop.Name, name);
		logic.LoopController.AddLoop((int)_next, _reached);
		name.CharaMakeSetup(logic);
		logic.LoopController.Setup();
		logic.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Name);
		EngineLoop.Run(30);
		return logic;
	}

	[Fact]
	public void NameIsRefusedUntilOneIsTypedAndThenGoesOnToTheJob()
	{
		var errors = new List<string>();
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
		Application.logMessageReceived += log;
		Reached job;
		CharaMakeLogic logic = OpenName(CharaMakeLogic.Mode.Normal, CharaMakeLogic.Loop.Job, out job);
		Assert.Equal("???", logic.MainChara.CharaName);

		logic.SendMessage("OnFinishButtonClick", logic.gameObject);     // nothing typed
		EngineLoop.Run(30);
		Assert.Equal("Enter a name", logic.TouchWin.WinText.text);

		logic.SendMessage("OnInputTextDone", "Aya");
		logic.SendMessage("OnInputTextDone", "");                      // typed, then emptied
		Assert.Equal("???", logic.MainChara.CharaName);
		logic.SendMessage("OnFinishButtonClick", logic.gameObject);
		EngineLoop.Run(30);
		Assert.False(job.Started);
		Assert.Equal((int)CharaMakeLogic.Loop.Name, logic.LoopController.CurrentLoopId);

		logic.SendMessage("OnInputTextDone", "Aya");
		logic.SendMessage("OnFinishButtonClick", logic.gameObject);
		bool on = EngineLoop.RunUntil(() => job.Started, 60);
		Application.logMessageReceived -= log;
		Assert.True(errors.Count == 0, string.Join("\n----\n", new HashSet<string>(errors)));
		Assert.True(on);
		Assert.Equal("Aya", logic.MainChara.CharaName);
	}

	[Fact]
	public void RemakeShowsTheCurrentNameAndGoesFromTheNameStraightToTheCheck()
	{
		if (PlayDataManager.Instance == null) {
			new PlayDataManager();
		}
		PlayDataManager.PlayerData.PlayerStatus.Name = "Mio";
		Reached check;
		CharaMakeLogic logic = OpenName(CharaMakeLogic.Mode.Remake, CharaMakeLogic.Loop.MakeCheck, out check);
		Assert.Equal("Mio", logic.MainChara.CharaName);

		logic.SendMessage("OnInputTextDone", "Rin");
		logic.SendMessage("OnFinishButtonClick", logic.gameObject);
		Assert.True(EngineLoop.RunUntil(() => check.Started, 60));
		Assert.Equal("Rin", logic.MainChara.CharaName);
	}

	[Fact]
	public void ChoicesAreKeptForEachSexAndBodyAndComeBackWithThem()
	{
		CharaMakeLogic logic = Open();
		WorkingSets(logic);

		logic.SetLoopValU(CharaMakeLogic.Loop.Job, (uint)GameDataCommon.JOB.MAGE);
		logic.SetLoopValU(CharaMakeLogic.Loop.FaceSelectEye, 5);
		logic.SetLoopValU(CharaMakeLogic.Loop.ColorSelectHair, 4);
		logic.SetupLoopParam(GDSCharaMake.SexType.FEMALE, GDSCharaMake.BodyType.SLIM);
		Assert.Equal((uint)GDSCharaMake.SexType.FEMALE, logic.GetLoopValU(CharaMakeLogic.Loop.Sex));
		Assert.Equal(1u, logic.GetLoopValU(CharaMakeLogic.Loop.Job));
		Assert.Equal(0u, logic.GetLoopValU(CharaMakeLogic.Loop.ColorSelectHair));
		logic.SetLoopValU(CharaMakeLogic.Loop.ColorSelectHair, 7);

		logic.SetupLoopParam(GDSCharaMake.SexType.MALE, GDSCharaMake.BodyType.FAT);
		CharaMakeData made = logic.GetLoopMakeData();
		Assert.Equal((uint)GameDataCommon.JOB.MAGE, logic.GetLoopValU(CharaMakeLogic.Loop.Job));
		Assert.Equal(GDSCharaMake.CreatePartsID(GDSCharaMake.SexType.MALE, GDSCharaMake.BodyType.FAT, GDSCharaMake.PartsType.EYE, 5), logic.GetLoopValU(CharaMakeLogic.Loop.FaceSelectEye));
		Assert.Equal(4, made.m_color_hair);
		Assert.Equal((byte)GDSCharaMake.BodyType.FAT, made.m_body_type);
	}

	// One parameter row with its starting equipment for each of the four jobs.
	internal static void JobParams(int _mage_weapon = 10002)
	{
		var rows = new List<object[]> { new object[] { "CHARA_PARAM_LIST_BEG", 4 } };
		for (int job = 1; job <= 4; ++job) {
			var prm = new object[38];
			prm[0] = "CHARA_PARAM";
			prm[1] = job;
			for (int i = 2; i < prm.Length; ++i) {
				prm[i] = 1;
			}
			rows.Add(prm);
			rows.Add(new object[] { "CHARA_PARAM_INIT_EQUIP", job == (int)GameDataCommon.JOB.MAGE ? _mage_weapon : 10000 + job, 0, 0, 0 });
		}
		GameDataManager.CharaParam.Build(ParamBin.Make(rows.ToArray()));
	}

	// The six working sets of sex and body, and the first one (man, big) current, as Start makes them.
	static void WorkingSets(CharaMakeLogic logic)
	{
		var table = Wiring.Get<CharaMakeLogic.LoopParam[][]>(logic, "m_loop_data_table");
		foreach (GDSCharaMake.SexType sex in new[] { GDSCharaMake.SexType.MALE, GDSCharaMake.SexType.FEMALE }) {
			foreach (GDSCharaMake.BodyType body in new[] { GDSCharaMake.BodyType.BASE, GDSCharaMake.BodyType.FAT, GDSCharaMake.BodyType.SLIM }) {
				CharaMakeData data = new CharaMakeData();
				data.Reset();
				data.SetPreset(GameDataManager.CharaMake.GetDefaultPresset(sex, body));
				data.m_sex_type = (byte)sex;
				data.m_body_type = (byte)body;
				table[(int)sex][(int)body] = new CharaMakeLogic.LoopParam(data, 1);
			}
		}
		Wiring.Get<Stack<CharaMakeLogic.LoopParam>>(logic, "m_loop_data_stack").Push(table[(int)GDSCharaMake.SexType.MALE][(int)GDSCharaMake.BodyType.FAT]);
	}

	/// <summary>
	/// Open with the game data the pages list (two female-big eyes, two hair colours, the four jobs),
	/// the six working sets with man-big current, and every page registered and set up as Start does.
	/// </summary>
	static CharaMakeLogic OpenPages()
	{
		CharaMakeLogic logic = Open();
		GameDataManager.SystemText.Build(ParamBin.Make(
			new object[] { "TEXT_INFO", "cm_check_end", 0, "Make this character?" },
			new object[] { "TEXT_INFO", "job_02", 0, "Mage" },
			new object[] { "TEXT_INFO", "cm_job_02", 1, "Casts spells" },
			new object[] { "TEXT_INFO", "sys_ok", 1, "OK" }));
		// Woman-big: part 1 of each kind and a second eye, her preset of part and colour 1, two colours of each kind.
		var make = new List<object[]> { new object[] { "CHARA_MAKE_PARTS_LIST_BEG", 7 } };
		for (GDSCharaMake.PartsType kind = GDSCharaMake.PartsType.Hair; kind <= GDSCharaMake.PartsType.Special; ++kind) {
			make.Add(new object[] { "CHARA_MAKE_PARTS", (int)GDSCharaMake.CreatePartsID(GDSCharaMake.SexType.FEMALE, GDSCharaMake.BodyType.FAT, kind, 1), 1, 0, 0, 0 });
		}
		make.Add(new object[] { "CHARA_MAKE_PARTS", (int)GDSCharaMake.CreatePartsID(GDSCharaMake.SexType.FEMALE, GDSCharaMake.BodyType.FAT, GDSCharaMake.PartsType.Eye, 2), 2, 0, 0, 0 });
		make.Add(new object[] { "CHARA_MAKE_PRESET_LIST_BEG", 1 });
		make.Add(new object[] { "CHARA_MAKE_PRESET", 2301, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, "preset" });
		make.Add(new object[] { "CHARA_MAKE_COLOR_LIST_BEG", 4 });
		for (GDSCharaMake.ColorType kind = GDSCharaMake.ColorType.Skin; kind <= GDSCharaMake.ColorType.Lip; ++kind) {
			make.Add(new object[] { "CHARA_MAKE_COLOR", (int)kind });
			make.Add(new object[] { "CHARA_MAKE_COLOR_DATA_LIST_BEG", 2 });
			make.Add(new object[] { "CHARA_MAKE_COLOR_DATA", 1, 10, 20, 30, 0 });
			make.Add(new object[] { "CHARA_MAKE_COLOR_DATA", 2, 40, 50, 60, 0 });
		}
		GameDataManager.CharaMake.Build(ParamBin.Make(make.ToArray()));
		// The model's skeleton is listed; its asset is not there.
		GameDataManager.CharaParts.Build(ParamBin.Make(new object[] { "CHARA_PARTS_PARTS", "cb0000", "Chara/cb0000_##" }));
		JobParams();

		WorkingSets(logic);

		// The game's managers the pages use: the item icons' loader and the character manager that holds the model.
		new GameObject("GameManager").AddComponent<GameManager>();
		Prefab.Make<TextureUIHelper>("TextureUIHelper");
		new GameObject("CharaManager").AddComponent<CharaManager>();
		// The item frame and the tab rows as the screen holds them, each tab naming its page as Start does.
		CharaMakeScript script = logic.GetComponent<CharaMakeScript>();
		script.m_AtlasCharaMakeWin.spriteList.Add(new UIAtlas.Sprite { name = "cm_sel_off", outer = new Rect(0f, 0f, 180f, 108f) });
		script.m_PosList = System.Array.ConvertAll(System.Enum.GetNames(typeof(CharaMakeLogic.Pos)), n => Wiring.Child(script.gameObject, n));
		UIDraggablePanel drag = script.m_DragPanel.gameObject.AddComponent<UIDraggablePanel>();
		drag.horizontalScrollBar = Wiring.Child(drag.gameObject, "ScrollBar").AddComponent<UIScrollBar>();
		Wiring.Child(script.m_JobWin, "Text").AddComponent<UILabel>();
		foreach (UIPanel panel in new[] { script.m_MakeCheckWindowPanel, script.m_MakeCheckIconPanel, script.m_MakeCheckEnd1Panel }) {
			MenuCommonAnimation anim = Wiring.Child(panel.gameObject, "Anim").AddComponent<MenuCommonAnimation>();
			Wiring.Set(anim, "m_AutoStartOnEnable", false);
			Wiring.Set(anim, "m_PlayList", new[] { MenuCommonAnimation.AnimationType.ExpandFadeIn01, MenuCommonAnimation.AnimationType.ReductionFadeOut01 });
		}
		Prefab.Fill(script.m_SideArrow);
		foreach (string side in new[] { "m_ArrowL", "m_ArrowR" }) {
			GameObject button = Wiring.Child(script.m_SideArrow.gameObject, side);
			button.AddComponent<BoxCollider>();
			Wiring.Set(script.m_SideArrow, side, new MenuSideArrow.Arrow { m_Button = button.AddComponent<MenuCommonButton>(), m_Sprite = button.AddComponent<UISprite>() });
		}
		script.m_MakeCheckIconPosList = System.Array.ConvertAll(new string[13], n => new GameObject("IconPos"));
		MainMenuCommon.TabSet common = Tabs(script.m_CommonTab, CharaMakeLogic.Loop.Sex, 6);
		MainMenuCommon.TabSet face = Tabs(script.m_FaceTab, CharaMakeLogic.Loop.FaceSelectOutline, 5);
		MainMenuCommon.TabSet color = Tabs(script.m_ColorTab, CharaMakeLogic.Loop.ColorSelectSkin, 4);
		MainMenuCommon.TabSet move = Tabs(script.m_MoveTab, CharaMakeLogic.Loop.FaceMoveEyebrow, 2);
		for (CharaMakeLogic.Loop id = CharaMakeLogic.Loop.Sex; id < CharaMakeLogic.Loop.Num; ++id) {
			CharaMakeLoop loop = Wiring.Get<CharaMakeLoop>(logic, "m_loop_" + System.Text.RegularExpressions.Regex.Replace(id.ToString(), "(?<=.)([A-Z])", "_$1").ToLower());
			logic.LoopController.AddLoop((int)id, loop);
			loop.CharaMakeSetup(logic, id <= CharaMakeLogic.Loop.Voice ? common : id >= CharaMakeLogic.Loop.MakeCheck || id < CharaMakeLogic.Loop.FaceSelectOutline ? null
				: id <= CharaMakeLogic.Loop.FaceSelectSpecial ? face : id <= CharaMakeLogic.Loop.ColorSelectLip ? color : move);
		}
		logic.LoopController.Setup();
		logic.MainChara.SetupEditChara();
		return logic;
	}

	static MainMenuCommon.TabSet Tabs(MainMenuCommon.TabSet _set, CharaMakeLogic.Loop _first, int _num)
	{
		_set.m_Tabs = new MainMenuCommon.TabObj[_num];
		for (int i = 0; i < _num; ++i) {
			GameObject tab = new GameObject("Tab" + (_first + i));
			new GameObject("Button").AddComponent<MenuCommonButton>().transform.parent = tab.transform;
			_set.m_Tabs[i] = new MainMenuCommon.TabObj { m_Parent = tab, m_Param = _first + i };
		}
		return _set;
	}

	/// <summary>Clicks the current page's item button with the given id.</summary>
	static void ClickItem(CharaMakeLogic _logic, uint _id)
	{
		CharaMakeItem item = System.Array.Find(Object.FindObjectsOfType<CharaMakeItem>(), i => i.Id == _id);
		_logic.SendMessage("OnItemButtonClick", item.gameObject);
		EngineLoop.Run(30);
	}

	[Fact]
	public void SexFaceColourAndJobAreChosenOnTheirPagesAndShownOnTheCheck()
	{
		var errors = new List<string>();
		Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
		Application.logMessageReceived += log;
		CharaMakeLogic logic = OpenPages();
		logic.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Sex, false);
		logic.UpdateChara();
		EngineLoop.Run(30);
		ClickItem(logic, (uint)GDSCharaMake.SexType.Woman);
		Assert.Equal((uint)GDSCharaMake.SexType.FEMALE, logic.GetLoopValU(CharaMakeLogic.Loop.Sex));
		Assert.Equal((uint)GDSCharaMake.BodyType.FAT, logic.GetLoopValU(CharaMakeLogic.Loop.Body));

		logic.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectEye, false);
		EngineLoop.Run(30);
		uint eye = GDSCharaMake.CreatePartsID(GDSCharaMake.SexType.FEMALE, GDSCharaMake.BodyType.FAT, GDSCharaMake.PartsType.EYE, 2);
		ClickItem(logic, eye);
		Assert.Equal(eye, logic.GetLoopValU(CharaMakeLogic.Loop.FaceSelectEye));
		Assert.False(Wiring.Get<CharaMakeLoopFaceSelectEye>(logic, "m_loop_face_select_eye").IsUserEventLock);   // the model's update ended, its asset missing

		logic.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.ColorSelectHair, false);
		EngineLoop.Run(30);
		ClickItem(logic, 2);
		Assert.Equal(2, logic.GetLoopMakeData().m_color_hair);

		logic.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Job, false);
		EngineLoop.Run(30);
		ClickItem(logic, (uint)GameDataCommon.JOB.MAGE);
		Assert.Equal("Casts spells", logic.GetComponent<CharaMakeScript>().m_JobWin.GetComponentInChildren<UILabel>().text);
		logic.SendMessage("OnFinishButtonClick", logic.gameObject);
		bool on = EngineLoop.RunUntil(() => logic.LoopController.CurrentLoopId == (int)CharaMakeLogic.Loop.MakeCheck, 120);
		EngineLoop.Run(60);
		Assert.True(on);
		logic.SendMessage("OnFinishButtonClick", logic.gameObject);
		bool asked = EngineLoop.RunUntil(() => logic.FinalCheckLabel.text != "" && logic.MakeCheckEnd1Panel.alpha == 1f, 300);     // the last question shown
		Application.logMessageReceived -= log;
		Assert.True(errors.Count == 0, string.Join("\n----\n", new HashSet<string>(errors)));
		Assert.True(asked);
		Assert.Equal("Make this character?", logic.FinalCheckLabel.text);
		Assert.Equal("Mage", logic.MainChara.JobName);
		Assert.Equal(13, logic.GetComponent<CharaMakeScript>().m_MakeCheckIconNull.transform.childCount);
	}

	// A transform weapon looks like the weapon of the job that wears it, so the job page previews
	// a job's starting weapon for that job.
	[Fact]
	public void ChosenJobPreviewsItsStartingWeaponAsThatJobWearsIt()
	{
		CharaMakeLogic logic = OpenPages();
		const int ORB = 49900002;      // weapon, transform type
		JobParams(ORB);
		GameDataManager.ItemConfig.Build(ParamBin.Make(
			new object[] { "ITEM_EQUIP_LIST_BEG", 1 },
			new object[] { "ITEM_EQUIP", ORB, "name_orb", "desc_orb", 1, 1, 1, 0, 0, 100, 50, 1,
				"we0002", 0, 0, 0, 0, 0, 7, 0, 0, 10, 0, 0, 0, 0, 0, 0 }));
		logic.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Job, false);
		EngineLoop.Run(30);
		ClickItem(logic, (uint)GameDataCommon.JOB.MAGE);
		Assert.Equal(CharaManager.WeaponCategory.Staff, CharaManager.GetMainChara(0).wepCategory);
		// The model's loads end here, so no request or build is left for the tests after this one.
		Assert.True(EngineLoop.RunUntil(() => AssetLoader.GetLoadNum() == 0 && !CharaMakeUtility.IsCharaLoadingAll, 300));
	}

	[Fact]
	public void EachColourOfTheColourPageOpensItsOwnPage()
	{
		CharaMakeLogic logic = OpenPages();
		logic.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Sex, false);
		logic.UpdateChara();
		EngineLoop.Run(30);
		ClickItem(logic, (uint)GDSCharaMake.SexType.Woman);     // the woman-big set, whose colours are listed
		for (uint i = 0; i < 4; ++i) {
			logic.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Color, false);
			EngineLoop.Run(30);
			ClickItem(logic, i);      // skin, hair, eye, lip
			EngineLoop.Run(30);
			Assert.Equal((int)CharaMakeLogic.Loop.ColorSelectSkin + (int)i, logic.LoopController.CurrentLoopId);
		}
	}

	[Fact]
	public void PartyMemberRemadeOnAnotherSkeletonTakesItsOwnSlotAndLeavesThePlayer()
	{
		CharaMakeLogic logic = OpenPages();
		EditChara player = CharaManager.GetMainChara(0);
		GDDCharaStatus member = PlayDataManager.PlayerData.PartyStatus[1];
		member.CharaMake = new CharaMakeData { m_sex_type = (byte)GDSCharaMake.SexType.MALE, m_body_type = (byte)GDSCharaMake.BodyType.FAT };
		EditChara old_member = CharaMakeUtility.GetMainChara(1);
		member.CharaMake = new CharaMakeData { m_sex_type = (byte)GDSCharaMake.SexType.FEMALE, m_body_type = (byte)GDSCharaMake.BodyType.FAT };

		CharaMakeUtility.CreateMainChara(1);
		EngineLoop.Run(5);
		Assert.True(CharaManager.GetMainChara(1) != null);
		Assert.NotSame(old_member, CharaManager.GetMainChara(1));
		Assert.Same(player, CharaManager.GetMainChara(0));
		Assert.True(player != null);      // not destroyed
	}

	// The made character, sent as the check page sends it, comes back through the save-data fetch,
	// which runs to its end (its later stages read the new character's crafting, gathering and
	// progress data).
	[Fact]
	public void MadeCharacterComesBackThroughTheSaveDataFetch()
	{
		using (ServerFixture server = new ServerFixture()) {
			TitleScreenTests.OpenScene(server);
			Net.AvatarStoredAction.RequestParam_update_avatar avatar = new Net.AvatarStoredAction.RequestParam_update_avatar();
			avatar.char_name = "Aoi";
			avatar.job = Net.ApiCommonData.JobType.Witch;
			int task = NetTask.Regist(Net.ActionApi.AvatarStored_update_avatar(avatar));
			Assert.True(NetScene.RunUntil(() => NetTask.IsDone(task)));
			Assert.True(Net.ActionApi.AvatarStored_update_avatarResponse(NetTask.GetResult(task)).is_ok);

			GnGetSaveData fetch = new GnGetSaveData();
			fetch.InitGetAllSaveData();
			PlayDataManager.NetworkSystemData.svGamedataSync = 0;     // a full fetch, as on a new device
			IEnumerator run = fetch.GetAllSaveData();
			var errors = new List<string>();
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
			Application.logMessageReceived += log;
			bool ended = NetScene.RunUntil(() => !run.MoveNext());
			Application.logMessageReceived -= log;
			Assert.True(errors.Count == 0, string.Join("\n----\n", new HashSet<string>(errors)));
			Assert.True(ended);
			Assert.False(fetch.HasError);
			Assert.Equal("Aoi", PlayDataManager.PlayerData.PlayerStatus.Name);
			Assert.Equal(GameDataCommon.JOB.MAGE, PlayDataManager.PlayerData.PlayerStatus.CurJobID);
			Assert.Equal(1, PlayDataManager.PlayerData.PlayerStatus.JobLv[GDDCharaStatus.GetJobIndex(GameDataCommon.JOB.MAGE)]);
			Assert.Equal(PlayDataManager.NetworkSystemData.gdkey, PlayDataManager.PlayerData.PlayerStatus.PlayerID);     // set at its last stage
			Assert.Equal(GDDPlayerData.STAMINA_MAX, PlayDataManager.PlayerData.StaminaPoint);     // full, as the server starts it
		}
	}
}
