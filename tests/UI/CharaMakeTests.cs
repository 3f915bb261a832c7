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
		// The six working sets and the first one (man, big), as Start makes them.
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
}
