/*
 * Trial-end scene state: copies LaunchFirst to TrialEndScript, requests the TrialEnd scene with
 * default settings, and on end always goes to the title.
 */
using UnityEngine;

public class MsSceneState_TrialEnd : MsSceneState_GameScene
{
	bool is_end_load = false;
	bool is_load_scene = false;

	public bool LaunchFirst = false;

	public override string SceneName()
	{
		return "TrialEnd";
	}
	public override void OnLoadScene()
	{
		base.OnLoadScene();

		MenuMainStatus.DisableMenu();
		NoticeBanner.SwitchActive(false, false, false);
		MenuBoost.SetPreset(MenuBoost.Preset.None);

		is_end_load = true;
	}
	public override bool BeginScene()
	{
		// LaunchFirst must be set before the first BeginScene call, since it is copied only when
		// the scene change is requested.
		if (!is_load_scene)
		{
			//お試し版です的な画面だお
			TrialEndScript.IsLaunchFirst = LaunchFirst;

			SceneLoader.ChangeSceneParam pr_scene = new SceneLoader.ChangeSceneParam();
			pr_scene.DefaultSetting();

			SceneManager.ChangeScene(SceneManager.SceneType.TrialEnd, pr_scene);
			is_load_scene = true;
		}

		return is_end_load;
	}

	public override void RequestEndScene(GameObject go, object obj)
	{
		SceneManager.ReserveNextScene(new MsSceneState_Title());
	}
}
