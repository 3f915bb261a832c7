/*
 * Scene state for the god dice step. BeginScene starts the GodDice scene once, with a BGM fade-out
 * and no fade-in. It is ready once OnLoadScene has run and the scene's SceneLauncher reports
 * loaded. RequestEndScene then always moves on to an event state.
 */
using UnityEngine;

public class MsSceneState_GodDice : MsSceneState_GameScene
{
    private bool is_end_load = false;
    private bool is_load_scene = false;

    public override string SceneName()
    {
        return "GodDice";
    }

    public override void OnLoadScene()
    {
        base.OnLoadScene();
        is_end_load = true;
        MenuMainStatus.DisableMenu();
        // The base class has just pushed a boost preset, and this sets it to None for this scene.
        MenuBoost.SetPreset(MenuBoost.Preset.None);
        NoticeBanner.SwitchActive(false, false, false);
    }

    public override bool BeginScene()
    {
        if (is_load_scene == false)
        {
            SceneLoader.ChangeSceneParam param = new SceneLoader.ChangeSceneParam();
            param.DefaultSetting();
            param.is_need_fade_in = false;
            // Unlike the character-creation and title states, this change also fades out the
            // current BGM.
            param.is_need_bgm_fade_out = true;

            SceneManager.ChangeScene(SceneManager.SceneType.GodDice, param);
            is_load_scene = true;
            SaveData.EnableSave();
        }

        bool is_scene_load = false;
        GameObject root = SceneManager.GetActiveSceneRootGameObject();
        if (root != null)
        {
            SceneLauncher sceneLauncher = root.GetComponentInChildren<SceneLauncher>();

            if (sceneLauncher != null && sceneLauncher.IsLoaded)
            {
                is_scene_load = true;
            }
        }
        return is_end_load && is_scene_load;
    }

    public override void RequestEndScene(GameObject go, System.Object obj)
    {
        TitleScript.ChangeSceneParam prm = obj as TitleScript.ChangeSceneParam;
        ISceneState next_scene = null;
        // The event state receives the game start scene as its LastScene. That scene is built from
        // play data at this moment by MsSceneState_Title.CreateGameStartScene.
        next_scene = new MsSceneState_Event();
        ((MsSceneState_Event)next_scene).LastScene = MsSceneState_Title.CreateGameStartScene();
        if (next_scene != null)
        {
            SceneManager.ReserveNextScene(next_scene);
        }
    }

    public enum NEXT_SCENE
    {
        TO_TOWN = 0,
    }
}
