/*
 * Loads map prefabs asynchronously under one persistent root, tracks the main map, and routes the
 * map's lighting to characters and map materials. The first instance registers itself in a static
 * field in Awake, and the whole static API goes through it, so it must exist before any call.
 * CreateMainMap reuses or strips the current root or makes a new one. LoadMap then starts
 * CoroutineLoadMap, which moves the prefab's children, animation clips and battle info onto that
 * root and runs a callback. SleepObject empties the map and records its name and running
 * animation, and ResumeObject reloads from that record.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapManager : MonoBehaviour
{

    /// <summary>
    /// Name-to-path table used by LoadMap and by the reuse check in CreateMainMap.
    /// </summary>
    private GDSMapData m_mapDataList;
    /// <summary>
    /// Parent of every map root, created under the global object.
    /// </summary>
    private GameObject m_mapDataRoot;
    private GameObject m_mainMap = null;
    /// <summary>
    /// False from the start of a load until CoroutineLoadMap finishes, and after Clear or
    /// ClearMainMap.
    /// </summary>
    private bool m_isLoadMap = false;
    /// <summary>
    /// Recorded by SleepObject; a non-null resume name also disables the reuse shortcut in
    /// CreateMainMap.
    /// </summary>
    private string m_resumeMapName = null;
    private string m_resumeMapAnime = null;
    /// <summary>
    /// Requested name of the main map, whereas the root's own name becomes the prefab's name after
    /// loading.
    /// </summary>
    private string m_mainMapKey = null;
    int m_coroutine_idx = 0;

    private static MapManager m_this;
    public static bool IsLoadMap {
        // Reads the registered instance, so it needs one to exist.
        get { return m_this.m_isLoadMap; }
    }

    void Awake() {
        //static Śܰ±½ –{”ۂ𔻒è‚·‚é
        if (m_this != null) {
            return;
        }
        m_this = this;

        // The global object must exist when the first instance wakes, since the map root is
        // parented to it.
        GameObject go = GameManager.globalObject;

        m_mapDataRoot = new GameObject("MainMap");
        m_mapDataRoot.transform.parent = go.transform;

        m_mapDataList = GameDataManager.MapData;
    }

    void OnDestroy() {
        //static Śܰ±½ –{”ۂ𔻒è‚·‚é
        if (m_this == this) {
            Clear();
            m_this = null;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public static void SleepObject() {
        GameObject handle = GetMainMap();
        if (handle == null) {
            return;
        }

        m_this.m_resumeMapAnime = null;
        Transform trans = handle.transform;
        // Children are copied into an array first because detaching them while walking GetChild
        // would shift the indices and skip objects.
        Transform[] transList = new Transform[trans.childCount];
        for (int idx = 0;idx < trans.childCount;idx++){
            transList[idx] = trans.GetChild(idx);
        }
        foreach(Transform t in transList) {
            t.parent = null;
            Destroy(t.gameObject);
        }

        Animation anim = handle.animation;
        if (anim != null) {
            // The first enabled state is remembered, then the Animation component is removed;
            // CoroutineLoadMap adds clips back on reload.
            foreach (AnimationState state in anim) {
                if (state.enabled) {
                    m_this.m_resumeMapAnime = state.name;
                    break;
                }
            }
            Destroy(anim);
        }
        // Setting the key arms ResumeObject, which does nothing while it is null.
        m_this.m_resumeMapName = m_this.m_mainMapKey;
    }

    public static void ResumeObject() {
        if (m_this.m_resumeMapName == null) {
            return;
        }

        // The current root's active state carries over to the reloaded map, defaulting to active
        // when no root exists.
        bool map_active = true;
        if (m_this.m_mainMap != null) {
            map_active = m_this.m_mainMap.activeInHierarchy;
        }
        // The callback runs after CoroutineLoadMap finishes, so the remembered animation plays on
        // the freshly loaded clips.
        CreateMainMap(m_this.m_resumeMapName, map_active, () => 
        {
            if (m_this.m_mainMap != null) {
                Animation map_anim = m_this.m_mainMap.animation;
                if (map_anim != null) {
                    if (m_this.m_resumeMapAnime != null) {
                        map_anim.Play(m_this.m_resumeMapAnime);
                    }
                }
            }
            m_this.m_resumeMapAnime = null;
        });
        // Cleared after the call, not before: while it is non-null, CreateMainMap skips its reuse
        // check and reloads even when the name matches.
        m_this.m_resumeMapName = null;
    }

    public static GameObject GetMainMap() {
        if (m_this == null || m_this.m_mainMap == null) {
            return null;
        }

        return m_this.m_mainMap;
    }

    public static GameObject CreateMainMap(string _name, bool _map_active = true, System.Action _on_finish_func = null)
    {
        GameObject obj = null;
        if (m_this.m_mainMap != null) {
            m_this.m_mainMap.gameObject.SetActive(_map_active);
            GDSMapData.MapDataInfo data = m_this.m_mapDataList.SearchData(_name);
            if (data != null && m_this.m_resumeMapName == null) {
                char[] sep = { '/', '.' };
                // The second-to-last segment is the file name without extension, compared with the
                // root's name, which CoroutineLoadMap set to the prefab name; for example
                // Maps/Crypt01.prefab splits into Maps, Crypt01 and prefab, and Crypt01 is
                // compared.
                string[] str_list = data.path.Split(sep);

                if (m_this.m_mainMap.name == str_list[str_list.Length - 2]) {
                    // Same map: no reload, lighting is reapplied if the map is active, and the
                    // callback runs at once.
                    if (_map_active) {
                        m_this.EnableLight();
                    }
                    if (_on_finish_func != null) {
                        _on_finish_func();
                    }
                    return m_this.m_mainMap;
                }
            }

            obj = m_this.m_mainMap;
            m_this.m_mainMap = null;
            Transform trans = obj.transform;
            Transform[] transList = new Transform[trans.childCount];
            for (int idx = 0; idx < trans.childCount; idx++) {
                transList[idx] = trans.GetChild(idx);
            }
            foreach (Transform t in transList) {
                t.parent = null;
                GameObject.Destroy(t.gameObject);
            }
            // Renaming the root lets an earlier load still in flight for another name notice, in
            // CoroutineLoadMap, that it was superseded.
            obj.name = _name;
        }
        else {
            // With no current root, every active map tagged Map is destroyed first.
            Clear();
        }
        m_this.m_isLoadMap = false;

        if (obj == null) {
            obj = m_this.CreateMap(_name, _on_finish_func);
        }
        else {
            // Fails only when the name has no path; the stripped root is then destroyed and the
            // main map stays null.
            if (!LoadMap(obj, _name, _on_finish_func)) {
                GameObject.DestroyImmediate(obj);
                return null;
            }
        }

        // Assigned while loading is still running, so callers get a root that stays empty until
        // the coroutine fills it; IsLoadMap reports when that has happened.
        m_this.m_mainMap = obj;
        m_this.m_mainMapKey = _name;
        if (m_this.m_mainMap == null) {
            return null;
        }

        // The tag makes the root visible to Clear and UpdateMapOutputColorIntensity.
        m_this.m_mainMap.tag = "Map";
        m_this.m_mainMap.SetActive(_map_active);
        if (_map_active) {
            m_this.EnableLight();
        }
        return m_this.m_mainMap;
    }

    public static void UpdateLightObject(GameObject _obj, LightData _lightData) {
        if (_lightData == null) {
            return;
        }
        Renderer[] rendererTable = _obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in rendererTable) {
            foreach (Material mtr in renderer.materials) {
                _lightData.UpdateMaterial(mtr);
            }
        }
    }
    public static void UpdateLight(LightData lightData) {
        // FindObjectsOfType returns only active characters; the second pass includes inactive ones
        // under the global object and their weapon objects, so active characters there are updated
        // twice.
        GameCharaLogic[] gameCharaLogic = GameObject.FindObjectsOfType(typeof(GameCharaLogic)) as GameCharaLogic[];
        foreach (GameCharaLogic gcl in gameCharaLogic) {
            gcl.UpdateLight(lightData);
        }

        gameCharaLogic = GameManager.globalObject.GetComponentsInChildren<GameCharaLogic>(true);
        foreach (GameCharaLogic gcl in gameCharaLogic) {
            gcl.UpdateLight(lightData);
            if (gcl.wepObj != null) {
                UpdateLightObject(gcl.wepObj, lightData);
            }
            if (gcl.wepObj2 != null) {
                UpdateLightObject(gcl.wepObj2, lightData);
            }
        }

        UpdateMapOutputColorIntensity(lightData.OutputColorIntensity);
    }

    public static void UpdateMapOutputColorIntensity(Color _intensity) {
        GameObject[] targets = GameObject.FindGameObjectsWithTag("Map");
        foreach (GameObject map in targets) {
            // Only maps with MaterialCopyComponent are touched; CoroutineLoadMap adds one to every
            // map it fills.
            MaterialCopyComponent copyMat = map.GetComponent<MaterialCopyComponent>();
            if (copyMat == null) {
                continue;
            }

            Renderer[] renderers = map.GetComponentsInChildren<Renderer>();
            for(int i = renderers.Length, j = 0;j < i;j++){
                // sharedMaterials edits the material assets themselves, so every renderer using
                // them picks up the colour.
                Material[] materialList = renderers[j].sharedMaterials;
                for (int k=0;k<materialList.Length; ++k) {
                    materialList[k].SetColor("_OutputColorIntensity", _intensity);
                }
            }
        }
    }

    public void EnableLight() {
        // Uses the registered instance, not this, so any instance gives the same result.
        if(m_this.m_mainMap != null) {
            LightData lightData = m_this.m_mainMap.GetComponentInChildren<LightData>();
            if(lightData != null) {
                UpdateLight(lightData);
            }
        }
    }

    public static void EnableLightAll() {
        m_this.EnableLight();
    }

    public static bool EnableLight(GameObject _map) {
        if (_map == null) {
            return false;
        }

        // Returns false for any object tagged Map, including the main map root.
        if (_map.tag == "Map") {
            return false;
        }

        LightData lightData = _map.GetComponentInChildren<LightData>();
        if (lightData == null) {
            return false;
        }

        // Unlike UpdateLight, weapons, inactive characters outside the global object, and map
        // colours are left unchanged; the LightData overload below does the same.
        GameCharaLogic[] gameCharaLogic = GameObject.FindObjectsOfType(typeof(GameCharaLogic)) as GameCharaLogic[];
        foreach (GameCharaLogic gcl in gameCharaLogic) {
            gcl.UpdateLight(lightData);
        }
        gameCharaLogic = GameManager.globalObject.GetComponentsInChildren<GameCharaLogic>();
        foreach (GameCharaLogic gcl in gameCharaLogic) {
            gcl.UpdateLight(lightData);
        }
        return true;
    }

    public static bool EnableLight(LightData _lightData) {
        if (_lightData == null) {
            return false;
        }

        GameCharaLogic[] gameCharaLogic = GameObject.FindObjectsOfType(typeof(GameCharaLogic)) as GameCharaLogic[];
        foreach (GameCharaLogic gcl in gameCharaLogic) {
            gcl.UpdateLight(_lightData);
        }
        gameCharaLogic = GameManager.globalObject.GetComponentsInChildren<GameCharaLogic>();
        foreach (GameCharaLogic gcl in gameCharaLogic) {
            gcl.UpdateLight(_lightData);
        }

        return true;
    }

    public static void SetLightType(GameObject _map, LightData.LightDataType _type) {
        if (_map == null) {
            return;
        }

        LightData[] list = _map.GetComponentsInChildren<LightData>();
        if (list != null) {
            foreach(LightData ld in list) {
                // Exactly the components whose type matches end up enabled; OnEnable marks a
                // light's post effect dirty and OnDisable drops its filter.
                bool is_enable = ld.LightType == _type ? true : false;
                if (ld.enabled != is_enable) {
                    ld.enabled = is_enable;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first match in hierarchy order among active objects, or null.
    /// </summary>
    public static LightData GetLightData(GameObject _map, LightData.LightDataType _type = LightData.LightDataType.Default) {
        if (_map == null) {
            return null;
        }

        LightData[] list = _map.GetComponentsInChildren<LightData>();
        if (list != null) {
            foreach (LightData ld in list) {
                if (ld.LightType == _type) {
                    return ld;
                }
            }
        }

        return null;
    }

    public static void SetCurrentLight(string _light_name) {
        if (m_this == null || m_this.m_mainMap == null ) {
            return;
        }
        // Candidates are the siblings of the first active LightData, so inactive siblings can be
        // selected too.
        LightData[] tmp_light_data = GetCurrentLightList();
        if (tmp_light_data == null || tmp_light_data.Length == 0) {
            return;
        }
        List<LightData> light_data = new List<LightData>(tmp_light_data);
        if (light_data.Count == 0) {
            return ;
        }
        // An unknown name leaves the current lights untouched.
        if (light_data.Exists(x => x.name == _light_name) == false) {
            return;
        }

        foreach (LightData ld in light_data) {
            // Only matching GameObjects stay active; with duplicate names, all matches are
            // activated and the last one processed pushes its lighting.
            bool is_flag = ld.name == _light_name;

            ld.gameObject.SetActive(is_flag);
            if (is_flag) {
                UpdateLight(ld);
            }
        }
    }

    public static void SetCurrentLight(LightData _light_data) {
        if (m_this == null || m_this.m_mainMap == null) {
            return;
        }
        LightData[] tmp_light_data = GetCurrentLightList();
        if (tmp_light_data == null || tmp_light_data.Length == 0) {
            return;
        }
        List<LightData> light_data = new List<LightData>(tmp_light_data);
        if(light_data.Count == 0){
            return ;
        }
        // Same flow as the name overload, but matched by reference.
        if (light_data.Exists(x => x == _light_data) == false) {
            return;
        }

        foreach (LightData ld in light_data) {
            bool is_flag = ld == _light_data;

            ld.gameObject.SetActive(is_flag);
            if (is_flag) {
                UpdateLight(ld);
            }
        }
    }
    public static LightData GetCurrentLight() {
        if (m_this == null || m_this.m_mainMap == null) {
            return null;
        }

        // The first active LightData in hierarchy order, whatever its type.
        LightData light_data = m_this.m_mainMap.GetComponentInChildren<LightData>();
        return light_data;
    }
    public static LightData[] GetCurrentLightList() {
        if (m_this == null || m_this.m_mainMap == null) {
            return null;
        }
        LightData light_data = m_this.m_mainMap.GetComponentInChildren<LightData>();
        if (light_data == null) {
            return null;
        }
        // Enumerating the parent transform includes inactive children; only components on direct
        // children count.
        Transform parent = light_data.transform.parent;

        List<LightData> list = new List<LightData>();

        foreach (Transform child in parent) {
            if (child.GetComponent<LightData>() == null) {
                continue;
            }

            list.Add(child.GetComponent<LightData>());
        }

        return list.ToArray();
    }

    public GameObject CreateMap(string _name, System.Action _on_finish_func = null) {
        // A new empty root named after the request, destroyed immediately if the name has no path.
        GameObject obj = new GameObject(_name);
        if (!LoadMap(obj, _name, _on_finish_func)) {
            GameObject.DestroyImmediate(obj);
            return null;
        }
        return obj;
    }
    public static bool LoadMap(GameObject _obj, string _name, System.Action _on_finish_func = null) {
        string path = m_this.m_mapDataList.SearchDataPath(_name);
        if (path == null) {
            return false;
        }

        _obj.transform.parent = m_this.m_mapDataRoot.transform;

        // True means the load started, not that it finished; completion shows through IsLoadMap
        // and the callback.
        m_this.StartCoroutine(m_this.CoroutineLoadMap(_obj, _name, path, _on_finish_func));
        Debug.Log("Success Load");
        return true;
    }

    IEnumerator CoroutineLoadMap(GameObject _obj, string _name, string _path, System.Action _on_finish_func = null)
    {
        // The name is captured now and compared after loading; if the root was renamed or
        // destroyed meanwhile, the asset is released and the callback never runs.
        string obj_name = _obj.name;
        if (GameManager.sleepState == GameManager.SleepState.Sleep || GameManager.sleepState == GameManager.SleepState.Sleeping) {
            m_resumeMapName = null;
            m_resumeMapAnime = null;
        }
        int hdl = AssetLoader.LoadRequest(_path, null, 10);
        while (!AssetLoader.IsDone(hdl)) yield return null;
        if (_obj == null || obj_name != _obj.name) {
            AssetLoader.Delete(hdl);
            yield break;
        }
        GameObject res = AssetLoader.GetAsset<GameObject>(hdl);
        if (res != null)
        {
            GameObject obj = Instantiate(res) as GameObject;

            _obj.name = res.name;
            int count = obj.transform.childCount;
            // Reparenting removes the child from obj, so index 0 always holds the next one; with 3
            // children, GetChild(0) is moved three times.
            for (int i = 0; i < count; i++)
            {
                Transform trans = obj.transform.GetChild(0);
                trans.parent = _obj.transform;
            }


            // Any existing MaterialCopyComponent is replaced, so each load gets a fresh one.
            MaterialCopyComponent mtr_copy = _obj.GetComponent<MaterialCopyComponent>();
            if (mtr_copy != null) {
                Destroy(mtr_copy);
            }
            mtr_copy = _obj.AddComponent<MaterialCopyComponent>();

            Animation anim = obj.GetComponent<Animation>();
            if (anim != null) {
                Animation create_obj_animation = _obj.GetComponent<Animation>();
                if (create_obj_animation == null) {
                    create_obj_animation = _obj.AddComponent<Animation>();
                }

                string animeName = null;
                // Every clip is copied; the last enabled state wins and plays if its clip arrived.
                foreach (AnimationState animState in anim) {
                    create_obj_animation.AddClip(animState.clip, animState.name);
                    if (animState.enabled) {
                        animeName = animState.name;
                    }
                }
                if (animeName != null) {
                    if (create_obj_animation.GetClip(animeName) != null) {
                        create_obj_animation.Play(animeName);
                    }
                }
            }

            MapBattleInfo baseInfo = _obj.GetComponent<MapBattleInfo>();
            MapBattleInfo btlInfo = obj.GetComponent<MapBattleInfo>();
            // Battle info follows the prefab: copied when present, removed from the root when the
            // prefab has none.
            if (btlInfo != null) {
                if (baseInfo == null) {
                    baseInfo = _obj.AddComponent<MapBattleInfo>();
                }
                baseInfo.Copy(btlInfo);
            } else if (baseInfo != null) {
                Destroy(baseInfo);
            }

            Destroy(obj);
        }
        AssetLoader.Delete(hdl);
        // Set even when the asset could not be read, and the callback still runs.
        m_isLoadMap = true;

        if (_on_finish_func != null) {
            _on_finish_func();
        }
    }

    public static void Clear() {
        // Only active maps are found; each is detached and destroyed within this call, children
        // first.
        GameObject[] mapTable = GameObject.FindGameObjectsWithTag("Map");
        foreach (GameObject map in mapTable) {
            Transform trans = map.transform;
            Transform[] transList = new Transform[trans.childCount];
            for (int idx = 0; idx < trans.childCount; idx++) {
                transList[idx] = trans.GetChild(idx);
            }
            foreach (Transform t in transList) {
                t.parent = null;
                GameObject.DestroyImmediate(t.gameObject);
            }

            trans.parent = null;
            GameObject.DestroyImmediate(map);
        }
        m_this.m_mainMap = null;
        m_this.m_isLoadMap = false;

        // Resume data is dropped only while sleepState is Sleep or Sleeping.
        if (GameManager.sleepState == GameManager.SleepState.Sleep || GameManager.sleepState == GameManager.SleepState.Sleeping) {
            m_this.m_resumeMapName = null;
            m_this.m_resumeMapAnime = null;
        }
    }

    public static void ClearMainMap() {
        if (m_this.m_mainMap != null) {
            GameObject obj = null;
            // Deactivated and detached first so it leaves the hierarchy at once, then its children
            // and the root are destroyed immediately.
            m_this.m_mainMap.gameObject.SetActive(false);
            m_this.m_mainMap.transform.parent = null;
            obj = m_this.m_mainMap;
            m_this.m_mainMap = null;
            Transform trans = obj.transform;
            Transform[] transList = new Transform[trans.childCount];
            for (int idx = 0; idx < trans.childCount; idx++) {
                transList[idx] = trans.GetChild(idx);
            }
            foreach (Transform t in transList) {
                t.parent = null;
                GameObject.DestroyImmediate(t.gameObject);
            }
            GameObject.DestroyImmediate(obj);
        }
        m_this.m_mainMap = null;
        m_this.m_isLoadMap = false;

        if (GameManager.sleepState == GameManager.SleepState.Sleep || GameManager.sleepState == GameManager.SleepState.Sleeping) {
            m_this.m_resumeMapName = null;
            m_this.m_resumeMapAnime = null;
        }
    }
}
