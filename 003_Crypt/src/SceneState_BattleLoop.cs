/*
 * Runs battles back to back in a loop. A MonoBehaviour clears the main map and queues an empty hub
 * state once. The hub's UpdateScene sets up the next battle and queues a battle state that points
 * back to the hub. The battle state's RequestEndScene returns to that same hub instance, so the
 * cycle repeats.
 */
using UnityEngine;

public class SceneState_BattleLoop : MonoBehaviour
{
    private bool is_update_once = false;

    void Start()
    {
    }

    void Update()
    {
        // Runs only on the first Update, so the hub is queued a single time.
        if(!is_update_once)
        {
            MapManager.ClearMainMap();
            SceneManager.ReserveNextScene(new BlSceneState_Empty());
            is_update_once = true;
        }
    }
}

public class BlSceneState_Empty : ISceneState
{
    private bool is_end_load = false;
    private bool is_load_scene = false;
    private int battle_num = 0;

    public override string SceneName()
    {
        return "BattleLoop_Empty";
    }

    public override void OnLoadScene()
    {
        // The main map is created only when none exists, so returning to the hub keeps the
        // existing map.
        is_end_load = true;
        NoticeBanner.SwitchActive(false, false, false);
        if(MapManager.GetMainMap() == null)
        {
            MapManager.CreateMainMap("mf00010");
        }
    }

    public override bool BeginScene()
    {
        // The scene change happens once per instance. Because the battle state returns to this
        // same object, later visits skip it and BeginScene completes at once.
        if(is_load_scene == false)
        {
            SceneLoader.ChangeSceneParam param = new SceneLoader.ChangeSceneParam();
            param.DefaultSetting();
            SceneManager.ChangeScene(SceneManager.SceneType.Title, param);
            is_load_scene = true;
        }
        return is_end_load;
    }

    /// <summary>
    /// This runs only while no transition is pending, so exactly one battle is queued per visit to
    /// this state.
    /// </summary>
    public override void UpdateScene()
    {
        BattleManager.SetupParam param = new BattleManager.SetupParam();
        // Enemy types cycle by battle count. For example, counts 0, 1, 2 and 3 give ZAKO,
        // ZAKOBOSS, BOSS and ZAKO again.
        if(battle_num % 3 == 0)
        {
            param.EnemyType = global::BattleManager.ENEMY_TYPE.ZAKO;
        }
        else if (battle_num % 3 == 1)
        {
            param.EnemyType = global::BattleManager.ENEMY_TYPE.ZAKOBOSS;
        }
        else
        {
            param.EnemyType = global::BattleManager.ENEMY_TYPE.BOSS;
        }
        battle_num++;
        BattleManager.SetupBattleParam(param);
        SceneManager.ReserveNextScene(new BlSceneState_Battle() { LastScene = this });
    }
}


public class BlSceneState_Battle : ISceneState
{
    private bool is_end_load = false;
    private bool is_load_scene = false;
    private ISceneState last_scene = null;

    public ISceneState LastScene
    {
        set { last_scene = value; }
        get { return last_scene; }
    }

    public override string SceneName()
    {
        return "BattleLoop_Battle";
    }

    public override void OnLoadScene()
    {
        is_end_load = true;
        NoticeBanner.SwitchActive(false, false, false);
    }

    public override bool BeginScene()
    {
        if (is_load_scene == false)
        {
            SceneLoader.ChangeSceneParam param = new SceneLoader.ChangeSceneParam();
            param.DefaultSetting();
            SceneManager.ChangeScene(SceneManager.SceneType.Battle, param);
            is_load_scene = true;
        }
        return is_end_load;
    }

    public override void RequestEndScene(GameObject go, System.Object obj)
    {
        // Returns to the hub instance that queued this battle, so its battle_num and load flags
        // carry over.
        SceneManager.ReserveNextScene(LastScene);
    }
}
