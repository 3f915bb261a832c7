/*
 * Runs the character-creation step as a scene state. SceneManager polls BeginScene every frame,
 * and its first calls set the menu mode, start the scene load and request the NGWord game data. It
 * then reports ready only when three signals agree: OnLoadScene has run, no game data is loading,
 * and the scene's launcher is loaded. RequestEndScene picks the following state from LastScene or
 * from the passed parameter, and OnUnloadScene frees the NGWord data.
 */
using UnityEngine;

public class MsSceneState_CharaMake : MsSceneState_GameScene
{
    /// <summary>
    /// Set only in OnLoadScene, so BeginScene cannot report ready before the load hook has reached
    /// this state.
    /// </summary>
    private bool is_end_load = false;
    private bool is_load_scene = false;
    private bool is_gmd_load = false;
    private ISceneState last_scene = null;
    /// <summary>
    /// Copied into CharaMakeLogic.MenuMode on the first BeginScene call, so it must be set before
    /// the state starts its transition.
    /// </summary>
    private CharaMakeLogic.Mode m_mode;

    public CharaMakeLogic.Mode Mode
    {
        set { m_mode = value; }
        get { return m_mode; }
    }
    /// <summary>
    /// When non-null, RequestEndScene returns to this state and ignores the next-scene value in the
    /// parameter.
    /// </summary>
    public ISceneState LastScene
    {
        set { last_scene = value; }
        get { return last_scene; }
    }

    public override string SceneName()
    {
        return "CharaMake";
    }

    public override void OnLoadScene()
    {
        base.OnLoadScene();
        is_end_load = true;
        MenuMainStatus.DisableMenu();
        NoticeBanner.SwitchActive(false, false, false);
        NoticeBanner.SwitchActive(true, false, false);
        NoticeBanner.SetBaseText(NoticeBanner.MsgType.CharaMake);
    }

    public override bool BeginScene()
    {
        // Guarded so the scene change and EnableSave happen once, even though BeginScene is called
        // every frame until it returns true.
        if (is_load_scene == false)
        {
            CharaMakeLogic.MenuMode = m_mode;
            SceneLoader.ChangeSceneParam param = new SceneLoader.ChangeSceneParam();
            param.DefaultSetting();
            param.is_need_fade_in = false;
            SceneManager.ChangeScene(SceneManager.SceneType.CharaMake, param);
            is_load_scene = true;
            SaveData.EnableSave();
        }
        if(is_gmd_load == false)
        {
            GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NGWord);
            is_gmd_load = true;
        }

        bool is_div_load = false;
        // Waits until GameDataManager has no load in progress, which covers the NGWord request
        // issued above.
        if(GameDataManager.IsLoadingGameData == false)
        {
            is_div_load = true;
        }
        bool is_scene_load = false;
        // A missing root, a missing SceneLauncher or a launcher whose IsLoaded is false all keep
        // the transition waiting for another frame.
        GameObject root = SceneManager.GetActiveSceneRootGameObject();
        if(root != null)
        {
            SceneLauncher sceneLauncher = root.GetComponentInChildren<SceneLauncher>();

            if(sceneLauncher != null && sceneLauncher.IsLoaded)
            {
                is_scene_load = true;
            }
        }
        return is_end_load && is_div_load && is_scene_load;
    }

    public override void OnUnloadScene()
    {
        // Frees the NGWord data requested in BeginScene before the base class pops the shared menu
        // layers.
        GameDataManager.ClearGameData(GameDataManager.DataType.NGWord);
        base.OnUnloadScene();
    }

    public override void RequestEndScene(GameObject go, System.Object obj)
    {
        CharaMakeLogic.ChangeSceneParam prm = obj as CharaMakeLogic.ChangeSceneParam;
        ISceneState next_scene = null;
        TrialReset.FadeOut(0.001f);
        // A stored LastScene takes precedence, and in that case the parameter is not read.
        if (LastScene != null)
        {
            SceneManager.ReserveNextScene(LastScene);
        }
        else
        {
            // m_next_scene is compared as an int. 0 goes to the title and 2 to the town, while any
            // other value, 1 included, goes to the god dice state.
            if (prm.m_next_scene == (int)NEXT_SCENE.TO_TITLE)
            {
                next_scene = new MsSceneState_Title();
            }
            else if (prm.m_next_scene == (int)NEXT_SCENE.TO_TOWN)
            {
                next_scene = new MsSceneState_Town();
                // Under this debug flag the town is entered at the festa spot instead of its
                // default.
                if (DebugParam.IsJumpFesta)
                    ((MsSceneState_Town)next_scene).SpotType = GDSTownConfig.SPOT_TYPE.FESTA;
            }
            else
            {
                TrackingUtility.TrackStory(140);

                next_scene = new MsSceneState_GodDice();
            }
        }
        if (next_scene != null)
        {
            SceneManager.ReserveNextScene(next_scene);
        }
    }
    /// <summary>
    /// These values are matched against the int field m_next_scene of
    /// CharaMakeLogic.ChangeSceneParam, so TO_TITLE is 0, TO_GOD_DICE is 1 and TO_TOWN is 2.
    /// </summary>
    public enum NEXT_SCENE
    {
        TO_TITLE = 0,
        TO_GOD_DICE,
        TO_TOWN,
    }
}
