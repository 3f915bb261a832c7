/*
 * Runs the game's scene state machine on one MonoBehaviour and wraps the SceneLoader singleton
 * with static helpers that do nothing when no loader exists. A state is queued with
 * ReserveNextScene. Each LateUpdate then polls the current state's EndScene and the queued state's
 * BeginScene, latching each once it returns true. When both are done, or a forced move is
 * requested, it calls EndSceneNow and BeginSceneNow and swaps the states. While nothing is queued,
 * the current state's UpdateScene runs every frame. The private OnLoadScene and OnWakeupScene
 * handlers forward to the queued state, and OnSleepScene and OnUnloadScene forward to the current
 * one.
 */
using UnityEngine;

public class SceneManager : MonoBehaviour
{
    #region SERIALIZE

    #endregion

    #region PRIVATE_MEMBER

    private ISceneState m_now_scene_state;
    /// <summary>
    /// A non-null value means a transition is in progress. ReserveNextScene refuses new requests
    /// until the swap clears it.
    /// </summary>
    private ISceneState m_next_scene_state;

    private string m_prev_scene_name;

    /// <summary>
    /// These latch the results of EndScene and BeginScene for the pending transition, and every
    /// successful reservation resets them to false.
    /// </summary>
    private bool m_is_end_seq_now_scene;
    private bool m_is_end_seq_next_scene;
    /// <summary>
    /// Set only by EndMovingSceneForce while a transition is pending, and cleared when the swap
    /// happens.
    /// </summary>
    private bool m_is_force_moving_scene;

    #endregion

    #region PROPERTY

    static private SceneManager s_instance = null;
    static public SceneManager Instance
    {
        get { return s_instance; }
    }

    public ISceneState NowSceneState
    {
        get { return m_now_scene_state; }
        private set { m_now_scene_state = value; }
    }

    private ISceneState NextSceneState
    {
        get { return m_next_scene_state; }
        set { m_next_scene_state = value; }
    }

    public string PrevSceneName
    {
        get { return m_prev_scene_name; }
        set { m_prev_scene_name = value; }
    }

    public SceneManager.SceneType StartSceneType
    {
        set { m_start_scene_type = value; }
        get { return m_start_scene_type; }
    }

    #endregion

    #region PRIVATE_METHOD

    void Awake()
    {
        // A second SceneManager leaves the first as Instance. The static helpers write only to
        // Instance, so the duplicate's own state fields stay null and its LateUpdate does nothing.
        if (Instance != null)
        {
            // 重複しているので
            return;
        }
        s_instance = this;
    }

    void LateUpdate()
    {
        if (Instance == null)
        {
            return;
        }

        if (NextSceneState != null)
        {
            // Each side is polled every frame until it first returns true, and is not called again
            // for this transition. When there is no current state, ending counts as already done.
            if (m_is_end_seq_now_scene == false)
            {
                m_is_end_seq_now_scene = NowSceneState != null ? NowSceneState.EndScene() : true;
            }

            if (m_is_end_seq_next_scene == false)
            {
                m_is_end_seq_next_scene = NextSceneState.BeginScene();
            }

            // A forced move swaps even when one side has not finished. BeginScene is still called
            // once this frame if it had not yet latched.
            if ((m_is_end_seq_now_scene && m_is_end_seq_next_scene) || m_is_force_moving_scene)
            {
                if (NowSceneState != null)
                {
                    NowSceneState.EndSceneNow();
                    // PrevSceneName is captured from the outgoing state before the swap overwrites
                    // NowSceneState.
                    PrevSceneName = NowSceneState.SceneName();
                }
                NextSceneState.BeginSceneNow();
                NowSceneState = NextSceneState;
                // Clearing the queued state lets UpdateScene run on the new state from the next
                // frame and allows the next reservation.
                NextSceneState = null;
                m_is_force_moving_scene = false;
            }
        }
        else
        {
            if (NowSceneState != null)
            {
                // UpdateScene runs only while no transition is queued, so a state stops updating
                // as soon as it or anything else reserves a next scene.
                NowSceneState.UpdateScene();
            }
        }
    }

    static public bool IsMovingScene()
    {
        if (Instance == null)
        {
            return false;
        }

        // True from a successful ReserveNextScene until the LateUpdate that performs the swap.
        return Instance.NextSceneState != null ? true : false;
    }


    static public void ClearRegistScene()
    {
        if(SceneLoader.Instance == null) {
            return;
        }

        SceneLoader.Instance.ClearRegistScene();
    }


    static public void RegistScene(SceneManager.SceneType type, string scene_path, string prefab_name, string asset_bundle_path)
    {
        if(SceneLoader.Instance == null) {
            return;
        }

        SceneLoader.Instance.RegistScene((int)type, scene_path, prefab_name, asset_bundle_path);
    }



    static public GameObject GetActiveSceneRootGameObject() {
        if(SceneLoader.Instance == null) {
            return null;
        }

        return SceneLoader.Instance.CurrentSceneGameObject;
    }

    static public Transform GetActiveSceneRootTransform() {
        if(SceneLoader.Instance == null) {
            return null;
        }

        return SceneLoader.Instance.CurrentSceneGameObject != null ?
               SceneLoader.Instance.CurrentSceneGameObject.transform :
               null;
    }

    static public bool ReserveNextScene(ISceneState scene)
    {
        if (Instance == null)
        {
            return false;
        }

        // Only one pending transition is allowed. A second request before the swap returns false
        // and its state is dropped.
        if (Instance.NextSceneState != null)
        {
            return false;
        }
        Instance.NextSceneState = scene;
        Instance.m_is_force_moving_scene = false;
        Instance.m_is_end_seq_now_scene = false;
        Instance.m_is_end_seq_next_scene = false;
        // Command script calls are disabled whenever a new transition is reserved.
        RunCmdScript.SetEnableCallCmd(false);
        return true;
    }

    public static void RequestEndScene(GameObject go, System.Object obj = null)
    {
        if (Instance == null)
        {
            return;
        }
        if (Instance.NowSceneState == null)
        {
            return;
        }
        Instance.NowSceneState.RequestEndScene(go, obj);
    }

    private void AddListenerObjectForChangeSceneParam(ref SceneLoader.ChangeSceneParam prm)
    {
        // The array grows by one for the manager. For example, two existing load listeners give a
        // length of 3, with copies at 0 and 1 and the manager at 2, and a null list gives just the
        // manager.
        int add_load_len = (prm.goListenerLoad != null ? prm.goListenerLoad.Length : 0) + 1;
        GameObject[] add_load_lst = new GameObject[add_load_len];

        if(prm.goListenerLoad != null) {
            int i = 0;
            foreach(GameObject go in prm.goListenerLoad) {
                add_load_lst[i++] = go;
            }
        }

        // The manager's GameObject is always appended last, after any caller-supplied listeners.
        add_load_lst[add_load_len - 1] = Instance.gameObject;

        int add_unload_len = (prm.goListenerUnload != null ? prm.goListenerUnload.Length : 0) + 1;
        GameObject[] add_unload_lst = new GameObject[add_unload_len];

        if(prm.goListenerUnload != null) {
            int i = 0;
            foreach(GameObject go in prm.goListenerUnload) {
                add_unload_lst[i++] = go;
            }
        }

        add_unload_lst[add_unload_len - 1] = Instance.gameObject;

        prm.goListenerLoad   = add_load_lst;
        prm.goListenerUnload = add_unload_lst;
    }

    /// <summary>
    /// With no SceneLoader this reports loading as complete, so callers do not wait forever.
    /// </summary>
    static public bool IsCompleteLoadScene() {
        if(SceneLoader.Instance == null) {
            return true;
        }

        return SceneLoader.Instance.IsSceneLoadCompleated;
    }

    static public void SetAllowCreateScene() {
        if(SceneLoader.Instance == null) {
            return;
        }

        SceneLoader.Instance.SetAllowCreateScene();
    }

    #endregion

    #region PUBLIC_METHOD

    /// <summary>
    /// ChangeScene, CallScene and EndScene all append the manager as a listener before handing the
    /// parameter to SceneLoader. CallScene differs from ChangeScene only by passing true as the
    /// third argument.
    /// </summary>
    static public void ChangeScene(SceneManager.SceneType type, SceneLoader.ChangeSceneParam prm)
    {
        if(SceneLoader.Instance == null) {
            return;
        }

        Instance.AddListenerObjectForChangeSceneParam(ref prm);
        SceneLoader.Instance.ChangeCurrentScene((int)type, prm);

        return;
    }

    static public void CallScene(SceneManager.SceneType type, SceneLoader.ChangeSceneParam prm) {
        if(SceneLoader.Instance == null) {
            return;
        }

        Instance.AddListenerObjectForChangeSceneParam(ref prm);
        SceneLoader.Instance.ChangeCurrentScene((int)type, prm, true);

        return;
    }

    static public void EndScene(SceneLoader.ChangeSceneParam prm)
    {
        if(SceneLoader.Instance == null) {
            return;
        }

        Instance.AddListenerObjectForChangeSceneParam(ref prm);
        SceneLoader.Instance.PopLastScene(prm);
    }



    static public void EndAllSleepScene()
    {
        if(SceneLoader.Instance == null) {
            return;
        }

        SceneLoader.Instance.PopAllScene();
        return;
    }



    /// <summary>
    /// This has an effect only while a transition is pending. The next LateUpdate then swaps even
    /// if EndScene or BeginScene has not returned true.
    /// </summary>
    static public void EndMovingSceneForce()
    {
        if(SceneLoader.Instance == null) {
            return;
        }
        if (IsMovingScene() == false)
        {
            return;
        }
        Instance.m_is_force_moving_scene = true;
        return;
    }

    #endregion



    #region PRIVATE_METHOD

    void OnLoadScene()
    {
        // Load and wakeup go to the queued state, because NowSceneState is swapped only after
        // BeginScene completes. States such as character creation rely on this to set the
        // is_end_load flag that their BeginScene waits on.
        if (NextSceneState != null)
        {
            NextSceneState.OnLoadScene();
        }
    }

    void OnWakeupScene()
    {
        if (NextSceneState != null)
        {
            NextSceneState.OnWakeupScene();
        }
    }

    void OnSleepScene()
    {
        // Sleep and unload go to the state still current, before the swap.
        if (NowSceneState != null)
        {
            NowSceneState.OnSleepScene();
        }
    }

    void OnUnloadScene()
    {
        if (NowSceneState != null)
        {
            NowSceneState.OnUnloadScene();
        }
    }

    #endregion

    #region DEFINE

	[System.Serializable]
	public enum SceneType
	{
        Title,
        CharaMake,
        Town,
        Field,
		Battle,
		Dungeon,
		Picking,
        TrialEnd,
		GodDice,
		Restart,
		Event,
		Camp,
    }

    #endregion

    #region MEMBER

    /// <summary>
    /// スタートのシーンの設定用
    /// </summary>
    private SceneManager.SceneType m_start_scene_type = SceneType.Town;

    #endregion MEMBER
}
