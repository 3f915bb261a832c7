/// <summary>
/// Plays a one-off character effect sequence in the royal room, chosen by main.EffectMode. In
/// Divide mode it fades in, plays a REMOVE talk act and closes the menu. In Revival mode it shows a
/// GUI-layer effect animation through an extra camera, with the princess's name and CV labels, then
/// plays an ADD talk act and a tutorial message, and fades out. LoopStart hides the top menu,
/// applies the talk camera rates and may pause the BGM before handing control to EffectDivide or
/// EffectRevival through LoopCoroutine. Each of those ends by calling End and main.EndMenu; LoopEnd
/// does nothing.
/// </summary>
public class MenuRoyalRoomLoopEffect : MenuRoyalRoomLoop
{
  public override void OnSetup()
  {
    base.OnSetup();
  }

  protected override System.Collections.IEnumerator LoopStart(
    object[] _params)
  {
    // Any non-empty parameter array selects the two-argument overload of SetVisibleTopMenu; null
    // and empty arrays both use the one-argument form.
    if (_params != null && _params.Length > 0)
      MenuRoyalRoomLoop.SetVisibleTopMenu(false, false);
    else
      MenuRoyalRoomLoop.SetVisibleTopMenu(false);
    // Without a UserParam the BGM always fades out; with one, its enable_bgm_fadeout_effect_bgn
    // flag decides.
    bool enableBgmFadeOut = true;
    if (MenuRoyalRoomLoop.main.UserParam != null)
    {
      MenuRoyalRoomLoop.main.CommonMenuRoot.SetActive(false);
      MenuMainStatus.DisableMenu();
      enableBgmFadeOut = MenuRoyalRoomLoop.main.UserParam.enable_bgm_fadeout_effect_bgn;
    }
    // Copies the talk camera rates and forces a camera update, so the character is framed for
    // talking before either effect starts.
    this.m_chara.CameraZoomRate = MenuRoyalRoomLoop.main.TalkCameraZoomRate;
    this.m_chara.CameraSlideRate = MenuRoyalRoomLoop.main.TalkCameraSlideRate;
    this.m_chara.IsCameraFourceUpdate = true;
    if (enableBgmFadeOut)
      SoundManager.PauseBGM(true, 0.5f);
    // Revival mode comes only with a UserParam (EffectMode is Divide without one). Both effects
    // must be loaded before EffectRevival creates them.
    if (MenuRoyalRoomLoop.main.EffectMode == MenuRoyalRoomLoopEffect.Mode.Revival && !MenuRoyalRoomLoop.main.UserParam.is_skip_revive_eff)
    {
      EffectManager.LoadResourceRequest("eo002500", EffectManager.GROUP_ID.NONE);
      EffectManager.LoadResourceRequest("eo002520", EffectManager.GROUP_ID.NONE);
      // Waits for each requested resource in turn, so both are ready before EffectRevival calls
      // CreateGameObject on them.
      while (!EffectManager.IsLoadedResource("eo002500"))
        yield return null;
      while (!EffectManager.IsLoadedResource("eo002520"))
        yield return null;
    }
    if (MenuRoyalRoomLoop.main.EffectMode == MenuRoyalRoomLoopEffect.Mode.Divide)
    {
      MenuFade.PlayFadeIn();
      while (MenuFade.IsPlaying())
        yield return null;
      // Divide waits for its own fade-in here, while Revival starts at once and fades in itself
      // after setting up its extra camera.
      this.LoopCoroutine(this.EffectDivide());
    }
    else if (MenuRoyalRoomLoop.main.EffectMode == MenuRoyalRoomLoopEffect.Mode.Revival)
      this.LoopCoroutine(this.EffectRevival());
  }

  protected override System.Collections.IEnumerator LoopEnd()
  {
    yield break;
  }

  private void End()
  {
    // Uses the same condition as the loading step in LoopStart, so resources are removed only when
    // they were requested.
    if (MenuRoyalRoomLoop.main.EffectMode == MenuRoyalRoomLoopEffect.Mode.Revival && !MenuRoyalRoomLoop.main.UserParam.is_skip_revive_eff)
    {
      EffectManager.RemoveResource("eo002500", -1);
      EffectManager.RemoveResource("eo002520", -1);
    }
    MenuMainStatus.EnableMenu();
    MenuMainStatus.PlayAnimeIn(0.25f);
    // Defaults to true without a UserParam, so the BGM paused in LoopStart resumes over 3 seconds
    // unless the parameter turns this off.
    bool isBgmFadeinEffectEnd = MenuRoyalRoomLoop.main.UserParam != null ? MenuRoyalRoomLoop.main.UserParam.enable_bgm_fadein_effect_end : true;
    if (!isBgmFadeinEffectEnd)
      return;
    SoundManager.PauseBGM(false, 3f);
  }

  private System.Collections.IEnumerator EffectDivide()
  {
    GDSPrincessConfig.ActSet actSet = GameDataManager.PrincessConfig.SearchActSet(MenuRoyalRoomLoop.main.PrincessData.id, GDSPrincessConfig.ACT_TYPE.REMOVE);
    bool is_act = true;
    // The completion callback clears is_act, which ends the wait loop below once the talk act has
    // finished.
    this.LoopCoroutine(MenuRoyalRoomLoop.ActionTalk(actSet.LotActData(), null), () => is_act = false);
    while (is_act)
      yield return null;
    this.End();
    MenuRoyalRoomLoop.main.EndMenu();
  }

  private System.Collections.IEnumerator EffectRevival()
  {
    MenuMainStatus.DisableMenu();
    MenuRoyalRoomLoop.main.LabelFullName.text = MenuRoyalRoomLoop.main.PrincessData.GetFullName();
    // The CV label takes the "cvname" text and puts the princess's CV name in place of its
    // <PRI_CV_NAME> tag.
    MenuRoyalRoomLoop.main.LabelCVName.text = GameDataManager.PrincessText.SearchTextString("cvname").Replace("<PRI_CV_NAME>", MenuRoyalRoomLoop.main.PrincessData.GetCVName());
    // The CV panel is activated fully transparent and is faded to alpha 1 later, either after the
    // effect animation or straight away when the effect is skipped.
    MenuRoyalRoomLoop.main.PanelCV.alpha = 0.0f;
    MenuRoyalRoomLoop.main.PanelCV.gameObject.SetActive(true);
    GameChara gameChara = this.m_chara.GetComponent<GameChara>();
    // Falls back to 0 when the character has no GameChara, which places the second effect at
    // height 0.
    float charaHeight = gameChara != null ? gameChara.m_charaHeight : 0.0f;
    UnityEngine.Camera mainCamera = UnityEngine.Camera.main;
    // The clone of the main camera renders only the GUI layer and has a depth one higher than the
    // main camera, so it draws on top. Effects moved to the GUI layer therefore appear over the
    // scene. The clone is destroyed after the final fade-out.
    UnityEngine.Camera dummyCamera = UnityEngine.Object.Instantiate((UnityEngine.Object) mainCamera) as UnityEngine.Camera;
    if (dummyCamera != null)
    {
      dummyCamera.transform.parent = mainCamera.transform.parent;
      Common.Utility.CopyTransform(mainCamera.transform, dummyCamera.transform);
      dummyCamera.cullingMask = 1 << UnityEngine.LayerMask.NameToLayer("GUI");
      dummyCamera.depth = mainCamera.depth + 1f;
    }
    // Waits one frame after creating the extra camera before starting the fade-in.
    yield return null;
    MenuFade.PlayFadeIn();
    if (!MenuRoyalRoomLoop.main.UserParam.is_skip_revive_eff)
    {
      // The effect is created at the origin and then placed under the character's parent at a
      // fixed local offset.
      UnityEngine.GameObject eff_01 = EffectManager.CreateGameObject("eo002500", new UnityEngine.Vector3(), new UnityEngine.Quaternion(), new UnityEngine.Vector3());
      if (eff_01 != null)
      {
        eff_01.transform.parent = this.m_chara.transform.parent;
        eff_01.transform.localPosition = new UnityEngine.Vector3(0.0f, 1.32f, -5.68f);
        Common.Utility.ChangeLayerInChildrenAll(eff_01, UnityEngine.LayerMask.NameToLayer("GUI"));
        UnityEngine.Animation anm_01 = eff_01.animation;
        if (anm_01 != null)
        {
          // Plays "in" and waits for it to finish, then spawns the second effect. The loop below
          // waits while "loop" plays; its start is not shown in this code. Next it schedules the
          // CV panel fade-in after CVShowDelayTime and plays "out" until the animation stops.
          anm_01.Play("in");
          while (anm_01.IsPlaying("in"))
            yield return null;
          anm_01.wrapMode = UnityEngine.WrapMode.Once;
          UnityEngine.GameObject eff_02 = EffectManager.CreateGameObject("eo002520", new UnityEngine.Vector3(), new UnityEngine.Quaternion(), new UnityEngine.Vector3());
          if (eff_02 != null)
          {
            eff_02.transform.parent = this.m_chara.transform.parent;
            // Puts the second effect at half the character's height, for example a charaHeight of
            // 1.6 gives y = 0.8.
            eff_02.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.5f * charaHeight, -4f);
            Common.Utility.ChangeLayerInChildrenAll(eff_02, UnityEngine.LayerMask.NameToLayer("GUI"));
          }
          while (anm_01.IsPlaying("loop"))
            yield return null;
          this.LoopCoroutine(Common.Enumerator.DelayCall(() => TweenAlpha.Begin(MenuRoyalRoomLoop.main.PanelCV.gameObject, 0.25f, 1f), MenuRoyalRoomLoop.main.CVShowDelayTime));
          anm_01.Play("out");
          while (anm_01.isPlaying)
            yield return null;
        }
      }
    }
    else
      TweenAlpha.Begin(MenuRoyalRoomLoop.main.PanelCV.gameObject, 0.25f, 1f);
    GDSPrincessConfig.ActSet actData = GameDataManager.PrincessConfig.SearchActSet(MenuRoyalRoomLoop.main.PrincessData.id, GDSPrincessConfig.ACT_TYPE.ADD);
    bool is_act = true;
    this.LoopCoroutine(MenuRoyalRoomLoop.ActionTalk(actData.LotActData(), null), () => is_act = false);
    while (is_act)
      yield return null;
    TweenAlpha.Begin(MenuRoyalRoomLoop.main.PanelCV.gameObject, 0.25f, 0.0f);
    // Princess id 3001 gets its own first-revive tutorial message; every other case, including a
    // missing UserParam, gets the general one.
    if (MenuRoyalRoomLoop.main.UserParam != null && MenuRoyalRoomLoop.main.UserParam.princess_id == 3001U)
      MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.FIRST_REVIVE_JIBANYAN);
    else
      MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.FIRST_REVIVE_PRI);
    while (MenuTutorial.IsShowingTutorialText())
      yield return null;
    MenuFade.PlayFadeOut();
    while (MenuFade.IsPlaying())
      yield return null;
    // The extra camera is removed only after the fade-out, so the GUI layer stays visible until
    // the screen is covered.
    if (dummyCamera != null)
      UnityEngine.Object.Destroy(dummyCamera.gameObject);
    MenuMainStatus.EnableMenu();
    MenuRoyalRoomLoop.main.EndMenu();
    this.End();
  }

  /// <summary>
  /// Selects which sequence LoopStart runs; LoopStart runs nothing for any other value.
  /// </summary>
  public enum Mode
  {
    Revival,
    Divide,
  }
}
