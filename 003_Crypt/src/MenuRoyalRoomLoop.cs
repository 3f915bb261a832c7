/// <summary>
/// Runs the royal room menu as a set of loop states that share one static main script, which
/// SetMainScript must set before any other member runs. MainStart loads the princess's data, talk
/// text, windows, face texture, model and sounds, waits for all of them, sets up the camera and
/// enters the first loop; MainEnd pops the BGM and releases what is left. Subclass loops override
/// LoopStart and LoopEnd. ChangeLoop runs the current loop's LoopEnd, hands parameters to the
/// target loop and then switches the controller. Static helpers play talk scenes, level-up results
/// with release telops, camera zooms and top-menu visibility.
/// </summary>
public class MenuRoyalRoomLoop : MainMenuLoopBase
{
	/// <summary>
	/// Values are used as controller loop indices: ChangeLoop casts them to int, and MainStart
	/// enters 3 (Effect) or 0 (Top) by number.
	/// </summary>
	public enum Loop
	{
		Top = 0,
		TalkSelect = 1,
		SecretSelect = 2,
		Effect = 3
	}

	public enum SelectBehavior
	{
		None = 0,
		Back = 1,
		HpHeal = 2,
		MpHeal = 3,
		HpMpHeal = 4,
		ItemGet = 5
	}

	/// <summary>
	/// Camera rates saved by CharaCameraZoomIn and restored by CharaCameraZoomOut; being static
	/// they are shared by every loop, and a second zoom-in before a zoom-out overwrites them with
	/// the talk rates.
	/// </summary>
	private static float sm_save_camera_zoom_rate;

	private static float sm_save_camera_slide_rate;

	protected static MenuRoyalRoomScript main = null;

	protected MenuRoyalRoomChara m_chara;

	/// <summary>
	/// Set by ChangeLoop before LoopEnd starts, so a LoopEnd override can see which loop comes
	/// next.
	/// </summary>
	protected Loop m_next_loop;

	/// <summary>
	/// Written onto the target loop instance by ChangeLoop just before the controller switches;
	/// OnStart passes it to LoopStart once and then clears it.
	/// </summary>
	private object[] m_params;

	public static void SetMainScript(MenuRoyalRoomScript _main)
	{
		main = _main;
	}

	public static System.Collections.IEnumerator MainStart()
	{
		if (PlayDataManager.PlayerData.PrincessID == 9900)
		{
			PlayDataManager.PlayerData.PrincessID = 1001u;
		}
		main.PrincessData = GameDataManager.PrincessConfig.SearchData(PlayDataManager.PlayerData.PrincessID);
		// A nonzero princess_id in UserParam overrides the player's princess for this room only
		// and sets the Status boost preset; PlayerData.PrincessID is not changed by this branch.
		if (main.UserParam != null && main.UserParam.princess_id != 0)
		{
			main.PrincessData = GameDataManager.PrincessConfig.SearchData(main.UserParam.princess_id);
			MenuBoost.SetPreset(MenuBoost.Preset.Status);
		}
		// Must follow the override above, since it reads chara_id from the final PrincessData.
		main.CharaBase = GameDataManager.CharaConfig.SearchCharaBase(main.PrincessData.chara_id);
		main.MainPlane.material = new UnityEngine.Material(main.ShadowShader);
		main.MainPlane.material.SetColor("_ShadowColor", main.ShadowColor);
		// These loads are asynchronous; the IsLoadingGameData loop below is what waits for them.
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.PrincessText, new GameDataManager.MakePathExt());
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.PrincessNPCTalk, new GameDataManager.MakePathExt
		{
			mode = 2u
		});
		GDSTalkText.LoadAllTalk(GameDataManager.DataType.PrincessTalkText, main.PrincessData.chara_id, GDSTalkText.DATA_TYPE.PRINCESS);
		main.FaceCtx = TextureUIHelper.LoadRequestTexture(main.PrincessData.GetSpritePath());
		MenuResourceManager.LoadResource("YesNoWindow");
		MenuResourceManager.LoadResource("TouchWaitWindow");
		MenuResourceManager.LoadResource("CommonTalkNPC");
		MenuResourceManager.LoadResource("MenuBattleResult");
		MenuResourceManager.LoadResource("LineTalk");
		// Set by the load callback; the wait below needs both this flag and a non-null animation
		// component.
		bool is_chara_load = false;
		main.MainChara = CharaManager.LoadChara(main.PrincessData.model_id, delegate
		{
			is_chara_load = true;
		});
		main.MainChara.transform.parent = main.CharaRoot.transform;
		// Voice and BGM sets are loaded only when voice_id is non-empty, so BgmSound can still be
		// null when the BGM is played later.
		if (!string.IsNullOrEmpty(main.PrincessData.voice_id))
		{
			main.CharaVoice = SoundManager.LoadSoundSet(main.PrincessData.voice_id);
			main.BgmSound = SoundManager.LoadSoundSet("BGM6");
		}
		// Each loop yields one frame at a time until its load is done; the windows created below
		// need all resources loaded.
		while (GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}
		while (!MenuResourceManager.IsLoadedResourceAll())
		{
			yield return null;
		}
		while (main.FaceCtx.status == TextureUISystem.Status.Loading)
		{
			yield return null;
		}
		while (!is_chara_load || main.MainChara.animation == null)
		{
			yield return null;
		}
		// Each window's resource is removed once it has been instantiated. MenuBattleResult and
		// LineTalk are kept because PlayLevelUp and ActionTalk create them again on every use;
		// MainEnd removes them.
		main.YesNoWin = MenuResourceManager.CreateGameObject<MenuYesNoWindow>("YesNoWindow");
		main.YesNoWin.transform.parent = main.transform.parent;
		MenuResourceManager.RemoveResource("YesNoWindow");
		main.TchWaitWin = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
		main.TchWaitWin.transform.parent = main.transform.parent;
		MenuResourceManager.RemoveResource("TouchWaitWindow");
		main.CmnTalkNpc = MenuResourceManager.CreateGameObject<MenuCommonTalkNPC>("CommonTalkNPC");
		Common.Utility.ResetTransform(main.CmnTalkNpc.transform, main.PanelTopTalk.transform);
		main.CmnTalkNpc.transform.localPosition = new UnityEngine.Vector3(46f, -781f);
		main.CmnTalkNpc.gameObject.SetActive(false);
		MenuResourceManager.RemoveResource("CommonTalkNPC");
		main.CmnTalkNpc.CreateCharaIcon(main.FaceCtx);
		main.CmnTalkNpc.SetupName(main.CharaBase.GetName(), main.FontSkip);
		// OnSetup and the static helpers find this component with GetComponent, so they rely on
		// MainStart having reached this point.
		MenuRoyalRoomChara chara = main.MainChara.AddComponent<MenuRoyalRoomChara>();
		// Camera settings are copied to both main and the chara component, and only chara gets the
		// near position; with no param both keep their current values.
		if (main.PrincessData.GetParam() != null)
		{
			GDSPrincessConfig.Param param = main.PrincessData.GetParam();
			main.CameraZoomFromPos = param.cam_far_pos;
			main.CameraZoomFromRef = param.cam_far_ref;
			main.CameraZoomToRef = param.cam_near_ref;
			main.CameraHightRateMax = param.slide_rate_max;
			main.CameraHightRateMin = param.slide_rate_min;
			chara.CameraZoomFromPos = param.cam_far_pos;
			chara.CameraZoomFromRef = param.cam_far_ref;
			chara.CameraZoomToPos = param.cam_near_pos;
			chara.CameraZoomToRef = param.cam_near_ref;
			chara.CameraHightRateMax = param.slide_rate_max;
			chara.CameraHightRateMin = param.slide_rate_min;
		}
		main.Controller.Setup();
		// With UserParam set, the room goes straight to the Effect loop and the BGM switch below
		// is skipped.
		if (main.UserParam != null)
		{
			main.Controller.ChangeLoop(3);
			yield break;
		}
		int bgm_id = GameDataManager.SoundData.SearchBGMID("bgm_royalroom");
		// The BGM is pushed and replaced only when one is playing and its ID differs; otherwise
		// main.BGM stays null and MainEnd does no pop.
		if (SoundManager.GetBGM() != null && SoundManager.GetBGM().GetSoundID() != bgm_id)
		{
			SoundManager.PushBGM();
			while (SoundManager.IsPushing())
			{
				yield return null;
			}
			main.BGM = SoundManager.Play(SND_TYP.BGM, main.BgmSound, bgm_id);
		}
		main.Controller.ChangeLoop(0);
	}

	public static System.Collections.IEnumerator MainEnd()
	{
		// Pops only when MainStart pushed, which is exactly when main.BGM was assigned.
		if (main.BGM != null)
		{
			SoundManager.PopBGM();
			while (SoundManager.IsPoping())
			{
				yield return null;
			}
			main.BGM = null;
		}
		if (main.FaceCtx != null)
		{
			TextureUIHelper.UnloadRequestTexture(main.FaceCtx);
			main.FaceCtx = null;
		}
		if (main.CharaVoice != null)
		{
			SoundManager.UnloadSoundSet(main.CharaVoice);
			main.CharaVoice = null;
		}
		if (main.BgmSound != null)
		{
			SoundManager.UnloadSoundSet(main.BgmSound);
			main.BgmSound = null;
		}
		// Removes the two resources MainStart kept for repeated instantiation.
		MenuResourceManager.RemoveResource("MenuBattleResult");
		MenuResourceManager.RemoveResource("LineTalk");
		GameDataManager.ClearGameData(GameDataManager.DataType.PrincessText);
		GameDataManager.ClearGameData(GameDataManager.DataType.PrincessNPCTalk);
		GDSTalkText.ClearTalk(GameDataManager.DataType.PrincessTalkText);
	}

	/// <summary>
	/// Empty hooks for subclass loops to override.
	/// </summary>
	public virtual void OnButtonPress(MenuCommonButton.PressInfo _press)
	{
	}

	public virtual void OnButtonClick(UnityEngine.GameObject _obj)
	{
	}

	public virtual void OnButtonDrag(MenuCommonButton.DragInfo _drag)
	{
	}

	public override void OnSetup()
	{
		base.OnSetup();
		// Relies on MainStart having added this component to MainChara.
		m_chara = main.MainChara.GetComponent<MenuRoyalRoomChara>();
	}

	public override void OnStart()
	{
		// The completion callback clears m_params so one entry's arguments never carry into the
		// next entry of this loop.
		LoopCoroutine(LoopStart(m_params), delegate
		{
			m_params = null;
		});
	}

	/// <summary>
	/// Example: ChangeLoop(Loop.SecretSelect, x) stores SecretSelect, runs this loop's LoopEnd,
	/// then puts {x} on loop 2's m_params and switches to 2, whose OnStart passes it to LoopStart.
	/// </summary>
	protected virtual void ChangeLoop(Loop _loop, params object[] _params)
	{
		m_next_loop = _loop;
		LoopCoroutine(LoopEnd(), delegate
		{
			int type = (int)_loop;
			main.Controller.GetLoop<MenuRoyalRoomLoop>(type).m_params = _params;
			main.Controller.ChangeLoop(type);
		});
	}

	/// <summary>
	/// Default start and end do nothing and finish at once.
	/// </summary>
	protected virtual System.Collections.IEnumerator LoopStart(object[] _params)
	{
		yield break;
	}

	protected virtual System.Collections.IEnumerator LoopEnd()
	{
		yield break;
	}

	protected static System.Collections.IEnumerator ActionTalk(GDSPrincessConfig.ActData _act_data, System.Action _dlg = null)
	{
		return ActionTalk(_act_data.talk_id, _dlg);
	}

	/// <summary>
	/// Creates a LineTalk window under TopMenuRoot, lets _on_crete set it up before the text loads,
	/// links voice and motion events, fades in, plays until OnEnd, then destroys the window. _dlg
	/// runs on every exit path, so callers that start this with StartCoroutine wait on it.
	/// </summary>
	protected static System.Collections.IEnumerator ActionTalk(uint _talk_id, System.Action _dlg = null, System.Action<MenuTalk> _on_crete = null, MenuTalk.Type _talk_type = MenuTalk.Type.Front3D, MenuTalk.BackGroundType _bg_type = MenuTalk.BackGroundType.Default)
	{
		// Talks without index info end immediately. No window is created, but _dlg still runs.
		if (GameDataManager.PrincessTalkText.SearchIndexInfo(_talk_id) == null)
		{
			if (_dlg != null)
			{
				_dlg();
			}
			yield break;
		}
		MenuRoyalRoomChara chara = main.MainChara.GetComponent<MenuRoyalRoomChara>();
		MenuTalk.IsEnableMainStatus = true;
		MenuTalk menu_talk = MenuResourceManager.CreateGameObject<MenuTalk>("LineTalk");
		menu_talk.TalkMode = MenuTalk.Mode.Princess;
		menu_talk.SetTalkType(_talk_type);
		menu_talk.BGType = _bg_type;
		menu_talk.gameObject.SetActive(true);
		// The boost display is hidden only for Secret talks.
		menu_talk.IsVisibleBoost = _talk_type != MenuTalk.Type.Secret;
		menu_talk.transform.parent = main.TopMenuRoot.transform;
		if (_on_crete != null)
		{
			_on_crete(menu_talk);
		}
		menu_talk.Princess_LoadTalkText(main.PrincessData.chara_id, _talk_id);
		while (menu_talk.IsLoading)
		{
			yield return null;
		}
		menu_talk.OnPlayVoice = delegate(GDSTalkText.TalkText x, int y)
		{
			main.PlayVoice(y);
		};
		menu_talk.OnPlayCharaMotion = delegate(GDSTalkText.TalkText x, string y)
		{
			chara.RunCommand(MenuRoyalRoomChara.Command.CharaAction, y);
		};
		menu_talk.OnTalkBegin = menu_talk.TalkVoiceMotionEvent;
		// When the window is not ready after loading, the fade and talk are skipped, but the
		// window is still destroyed and _dlg still runs.
		if (menu_talk.IsReady)
		{
			MenuFade.PlayFadeIn(IsSimple: false, MenuFade.FadeDepth.Bottom);
			while (MenuFade.IsPlaying())
			{
				yield return null;
			}
			bool is_end = false;
			menu_talk.OnEnd = delegate
			{
				is_end = true;
			};
			menu_talk.Normal_StartTalk();
			while (!is_end)
			{
				yield return null;
			}
			// Only Secret talks fade out here; other types leave the fade state as it is.
			if (_talk_type == MenuTalk.Type.Secret)
			{
				MenuFade.PlayFadeOut(IsSimple: false, MenuFade.FadeDepth.Bottom);
				while (MenuFade.IsPlaying())
				{
					yield return null;
				}
			}
		}
		UnityEngine.Object.Destroy(menu_talk.gameObject);
		if (_dlg != null)
		{
			_dlg();
		}
	}

	/// <summary>
	/// UpdateParam may set IsLevelUp; if it does, the flag is cleared, the level-up is played, and
	/// then one LVUP talk picked by LotActData plays if that set exists. A secret unlock is checked
	/// in both the common table and this princess's table; a command unlock only under the common
	/// ID.
	/// </summary>
	protected static System.Collections.IEnumerator ResultTalk(GDSPrincessConfig.CmdData _cmd)
	{
		GDDPlayerData.PrincessStatus pri = PlayDataManager.PlayerData.GetPrincessStatus(main.PrincessData.id);
		main.UpdateParam();
		if (main.IsLevelUp)
		{
			main.IsLevelUp = false;
			bool is_release_secret = IsJustReleasedSecret(GDSPrincessConfig.SECRET_STORY_COMMON_DATA_ID, pri.flv) || IsJustReleasedSecret(main.PrincessData.id, pri.flv);
			bool is_release_command = IsJustReleasedCommand(GDSPrincessConfig.SECRET_STORY_COMMON_DATA_ID, pri.flv);
			bool is_end = false;
			main.StartCoroutine(PlayLevelUp(pri.flv, is_release_secret, is_release_command, delegate
			{
				is_end = true;
			}));
			// Waits at least one second as well as for the level-up: if it ends after 0.4 s the
			// loop still runs to 1 s, and if it takes 2 s the loop waits all 2 s.
			float wait_time = 1f;
			while (wait_time > 0f || !is_end)
			{
				wait_time -= UnityEngine.Time.deltaTime;
				yield return null;
			}
			GDSPrincessConfig.ActSet act_set = GameDataManager.PrincessConfig.SearchActSet(main.PrincessData.id, GDSPrincessConfig.ACT_TYPE.LVUP);
			if (act_set != null)
			{
				bool is_wait = true;
				main.StartCoroutine(ActionTalk(act_set.LotActData(), delegate
				{
					is_wait = false;
				}));
				while (is_wait)
				{
					yield return null;
				}
			}
		}
	}

	protected static System.Collections.IEnumerator PlayLevelUp(int _flv, bool _is_release_secret, bool _is_release_command, System.Action _on_end)
	{
		// Telop textures are requested only for the unlocks that apply; the wait below also needs
		// the MenuBattleResult resource that MainStart requested.
		TexUICtx secret_ctx = null;
		if (_is_release_secret)
		{
			secret_ctx = TextureUIHelper.LoadRequestTexture("Menu/MainMenu/RoyalRoom/telop_secret.png");
		}
		TexUICtx command_ctx = null;
		if (_is_release_command)
		{
			command_ctx = TextureUIHelper.LoadRequestTexture("Menu/MainMenu/RoyalRoom/telop_talk.png");
		}
		while ((secret_ctx != null && secret_ctx.status == TextureUISystem.Status.Loading) || (command_ctx != null && command_ctx.status == TextureUISystem.Status.Loading) || !MenuResourceManager.IsLoadedResource("MenuBattleResult"))
		{
			yield return null;
		}
		MenuBattleResult btl_rslt = MenuResourceManager.CreateGameObject<MenuBattleResult>("MenuBattleResult");
		btl_rslt.transform.parent = main.transform.parent;
		bool is_show_telop = true;
		// The release telop starts when the result screen raises OnShowLvUpTelop, and its end
		// clears is_show_telop.
		btl_rslt.OnShowLvUpTelop = delegate
		{
			ShowReleaseSecretTelop(secret_ctx, command_ctx, delegate
			{
				is_show_telop = false;
			});
		};
		bool is_show = true;
		main.StartCoroutine(btl_rslt.ViewPrincessLevelUp(_flv, -480f, delegate
		{
			is_show = false;
		}));
		// Leaves when both the telop and the level-up view have ended, or as soon as main's object
		// is inactive in the hierarchy; cleanup and _on_end follow either way.
		while ((is_show_telop || is_show) && main.gameObject.activeInHierarchy)
		{
			yield return null;
		}
		UnityEngine.Object.Destroy(btl_rslt.gameObject);
		if (secret_ctx != null)
		{
			TextureUIHelper.UnloadRequestTexture(secret_ctx);
		}
		if (command_ctx != null)
		{
			TextureUIHelper.UnloadRequestTexture(command_ctx);
		}
		if (_on_end != null)
		{
			_on_end();
		}
	}

	/// <summary>
	/// Tests equality, not &gt;=, so it is true only at the exact level that unlocks a story: with
	/// need_flv 5, level 5 gives true and level 6 gives false.
	/// </summary>
	protected static bool IsJustReleasedSecret(uint _princess_id, int _flv)
	{
		GDSPrincessConfig.SecretStoryTbl secretStoryTbl = GameDataManager.PrincessConfig.SearchSecretStoryTbl(_princess_id);
		if (secretStoryTbl == null)
		{
			return false;
		}
		GDSPrincessConfig.SecretStoryData[] secret_story_list = secretStoryTbl.secret_story_list;
		foreach (GDSPrincessConfig.SecretStoryData secretStoryData in secret_story_list)
		{
			if (secretStoryData != null && secretStoryData.need_flv == _flv)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Scans every command table in CmdTblList and is true if any command needs exactly _flv,
	/// skipping null tables, lists and entries.
	/// </summary>
	protected static bool IsJustReleasedCommand(uint _princess_id, int _flv)
	{
		GDSPrincessConfig.CmdTbl[] cmdTblList = GameDataManager.PrincessConfig.CmdTblList;
		if (cmdTblList == null)
		{
			return false;
		}
		GDSPrincessConfig.CmdTbl[] array = cmdTblList;
		foreach (GDSPrincessConfig.CmdTbl cmdTbl in array)
		{
			if (cmdTbl != null && cmdTbl.cmd_list != null)
			{
				GDSPrincessConfig.CmdData[] cmd_list = cmdTbl.cmd_list;
				foreach (GDSPrincessConfig.CmdData cmdData in cmd_list)
				{
					if (cmdData != null && cmdData.need_flv == _flv)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	protected static void ShowReleaseSecretTelop(TexUICtx _secret_ctx, TexUICtx _command_ctx, System.Action _on_end)
	{
		// With no usable texture, _on_end runs at once so PlayLevelUp's wait can finish.
		if ((_secret_ctx == null || _secret_ctx.status != TextureUISystem.Status.Usable) && (_command_ctx == null || _command_ctx.status != TextureUISystem.Status.Usable))
		{
			if (_on_end != null)
			{
				_on_end();
			}
			return;
		}
		bool is_under = false;
		if (_secret_ctx != null && _secret_ctx.status == TextureUISystem.Status.Usable)
		{
			// When both telops show, only the secret telop gets _on_end and the command telop is
			// placed under it; when only the command texture is usable, it gets _on_end at the top
			// position.
			ShowReleaseTelop(main.AnimReleaseTelopParent, main.AnimReleaseTelopBG, main.SpriteReleaseTelop.gameObject, _is_under: false, _secret_ctx, _on_end);
			is_under = true;
			_on_end = null;
		}
		if (_command_ctx != null && _command_ctx.status == TextureUISystem.Status.Usable)
		{
			ShowReleaseTelop(main.AnimReleaseCmdTelopParent, main.AnimReleaseCmdTelopBG, main.SpriteReleaseCmdTelop.gameObject, is_under, _command_ctx, _on_end);
		}
	}

	/// <summary>
	/// Two stages: the background grows in height from 0.1 to 110 while the parent slides from x
	/// 640 to 0; when that ends, after 0.7 s the background shrinks back and the parent slides on
	/// to -640. Then _on_end runs and the parent is hidden.
	/// </summary>
	protected static void ShowReleaseTelop(TweenPosition _parent, TweenScale _bg, UnityEngine.GameObject _telop, bool _is_under, TexUICtx _ctx, System.Action _on_end)
	{
		_parent.gameObject.SetActive(true);
		TextureUIHelper.CreateRequestNGUIObject(_ctx, _telop);
		SoundUtil.PlaySE("se_royalroom_telop");
		TweenScale twn_scl = _bg;
		twn_scl.from = new UnityEngine.Vector3(640f, 0.1f, 1f);
		twn_scl.to = new UnityEngine.Vector3(640f, 110f, 1f);
		twn_scl.delay = 0f;
		twn_scl.Reset();
		twn_scl.enabled = true;
		// An offset of -110 matches the 110 background height, so a second telop stacks just below
		// the first.
		float pos_y = ((!_is_under) ? 0f : (-110f));
		TweenPosition twn_pos = _parent;
		twn_pos.from = new UnityEngine.Vector3(640f, pos_y, 0f);
		twn_pos.to = new UnityEngine.Vector3(0f, pos_y, 0f);
		twn_pos.method = UITweener.Method.EaseInOut;
		twn_pos.delay = 0f;
		twn_pos.Reset();
		twn_pos.enabled = true;
		twn_pos.onFinished = delegate
		{
			twn_scl.from = twn_scl.to;
			twn_scl.to = new UnityEngine.Vector3(640f, 0.1f, 1f);
			twn_scl.delay = 0.7f;
			twn_scl.Reset();
			twn_scl.enabled = true;
			twn_pos.from = twn_pos.to;
			twn_pos.to = new UnityEngine.Vector3(-640f, pos_y, 0f);
			twn_pos.method = UITweener.Method.EaseInOut;
			twn_pos.delay = 0.7f;
			twn_pos.Reset();
			twn_pos.enabled = true;
			twn_pos.onFinished = delegate
			{
				if (_on_end != null)
				{
					_on_end();
				}
				_parent.gameObject.SetActive(false);
			};
		};
	}

	/// <summary>
	/// Saves the current rates in the statics, resets CharaRot, then eases toward the talk rates
	/// over _time seconds; a _time of zero or less sets the talk rates at once.
	/// </summary>
	protected static void CharaCameraZoomIn(float _time = 0.25f)
	{
		MenuRoyalRoomChara comp = main.MainChara.GetComponent<MenuRoyalRoomChara>();
		sm_save_camera_zoom_rate = comp.CameraZoomRate;
		sm_save_camera_slide_rate = comp.CameraSlideRate;
		comp.CharaRot = UnityEngine.Quaternion.identity;
		if (_time > 0f)
		{
			main.StartCoroutine(Common.Enumerator.TimeAnimation(delegate(object p, float r)
			{
				comp.CameraZoomRate = Common.Math.LerpDec(sm_save_camera_zoom_rate, main.TalkCameraZoomRate, r);
				comp.CameraSlideRate = Common.Math.LerpDec(sm_save_camera_slide_rate, main.TalkCameraSlideRate, r);
			}, null, _time));
			return;
		}
		comp.CameraZoomRate = main.TalkCameraZoomRate;
		comp.CameraSlideRate = main.TalkCameraSlideRate;
	}

	/// <summary>
	/// Starts from the rates current at call time and moves back to the values saved by the last
	/// CharaCameraZoomIn.
	/// </summary>
	protected static void CharaCameraZoomOut(float _time = 0.25f)
	{
		MenuRoyalRoomChara comp = main.MainChara.GetComponent<MenuRoyalRoomChara>();
		float zoom_rate = comp.CameraZoomRate;
		float slide_rate = comp.CameraSlideRate;
		comp.CharaRot = UnityEngine.Quaternion.identity;
		if (_time > 0f)
		{
			main.StartCoroutine(Common.Enumerator.TimeAnimation(delegate(object p, float r)
			{
				comp.CameraZoomRate = Common.Math.LerpDec(zoom_rate, sm_save_camera_zoom_rate, r);
				comp.CameraSlideRate = Common.Math.LerpDec(slide_rate, sm_save_camera_slide_rate, r);
			}, null, _time));
			return;
		}
		comp.CameraZoomRate = sm_save_camera_zoom_rate;
		comp.CameraSlideRate = sm_save_camera_slide_rate;
	}

	/// <summary>
	/// Shows or hides six top-menu parts together, and starts the main status in or out animation
	/// only when that animation is not already playing.
	/// </summary>
	protected static void SetVisibleTopMenu(bool _is_visible, bool _is_quick = false)
	{
		main.AnimeList.Status.Visible(_is_visible, _is_quick);
		main.AnimeList.Slider.Visible(_is_visible, _is_quick);
		main.AnimeList.BackButton.Visible(_is_visible, _is_quick);
		main.AnimeList.DivideButton.Visible(_is_visible, _is_quick);
		main.AnimeList.TalkButton.Visible(_is_visible, _is_quick);
		main.AnimeList.SecretButton.Visible(_is_visible, _is_quick);
		if (_is_visible)
		{
			if (!MenuMainStatus.IsPlayInAnime)
			{
				MenuMainStatus.PlayAnimeIn();
			}
		}
		else if (!MenuMainStatus.IsPlayOutAnime)
		{
			MenuMainStatus.PlayAnimeOut();
		}
	}
}
