/*
 * Gives static access to one ResourceManager, which lives on a GameObject that persists across
 * scenes and is created on first use. Each load or remove first looks the name up in
 * GameDataManager.MenuData. A name with no entry is refused on load. An entry flagged
 * is_stationary is not reloaded once present and is never removed. Update polls each frame until
 * the menu data reports IsBuilt, then queues every stationary entry once under Group.Stationary.
 * CreateGameObject returns a clone of a loaded resource, so callers never get the shared source
 * object itself.
 */
using UnityEngine;

/// <summary>
/// Static front over a single ResourceManager. Every static method goes through Instance, which
/// makes the manager object when none has run Awake yet.
/// </summary>
public class MenuResourceManager : MonoBehaviour {
    private static MenuResourceManager m_this = null;

    // The scene holds no manager object, so the first static call makes one.
    private static MenuResourceManager Instance
    {
        get
        {
            // AddComponent on an active object runs the new component's Awake immediately, and
            // that Awake sets m_this, so the return below already sees the new instance.
            if (m_this == null)
            {
                GameObject obj = new GameObject("MenuResourceManager");
                // Keeps the ResourceManager and its loaded resources alive through scene loads.
                DontDestroyOnLoad(obj);
                obj.AddComponent<MenuResourceManager>();
            }
            return m_this;
        }
    }

    public enum Group
    {
        Stationary = -1,
        FieldMenu = 1
    }
    private ResourceManager m_resMngr;
    private bool m_is_stationary_loaded = false;
    private static int[] m_common_atlas_list;

    private void Awake()
    {
        // Any later MenuResourceManager leaves m_this alone and adds no ResourceManager, so only
        // the first instance's manager serves the static calls.
        if (m_this == null)
        {
            m_this = this;
            m_resMngr = gameObject.AddComponent<ResourceManager>();
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
        // The flag only turns true once LoadStationay finds non-null menu data, so the stationary
        // load runs a single time.
        if( m_is_stationary_loaded == false )
        {
            if( GameDataManager.MenuData.IsBuilt )
            {
                m_is_stationary_loaded = LoadStationay();         
            }
        }
    }

    /// <summary>
    /// Returns false for an unregistered name and true for a stationary resource that is already
    /// present. Otherwise it returns the result of the manager's request; _groupId tags the load so
    /// RemoveResourceGroup can clear it later.
    /// </summary>
    public static bool LoadResource(string _name, int _groupId = 0)
    {
        Log.PrintMenu("[MenuManager] Load：" + _name);

        GDSMenuData.MenuDataInfo info = Instance.SearchMenuDataInfo(_name);
        if (info != null) 
        { 
            //常駐アイテムは、一回でもロードできていたらロードしない
            if( info.is_stationary && (GetResource(_name) != null))
            {
                Log.PrintMenu("NoLoad：'" + _name + "' is Stationary");
                return true;
            }
        }
        //登録がない場合は警告
        else
        {
            Log.PrintMenu("Found Resource：'" + _name);
            return false;
        }
       

        return Instance.m_resMngr.LoadResourceRequest(_name, _groupId, GameDataManager.DataType.MenuData);
    }

    public static void RemoveResource(string _name)
    {
        Log.PrintMenu("[MenuManager] Remove：" + _name);

        GDSMenuData.MenuDataInfo info = Instance.SearchMenuDataInfo(_name);
        if (info != null)
        {
            //常駐アイテムは削除しない
            if (info.is_stationary)
            {
                Log.PrintMenu("NoRemove：'" + _name + "' is Stationary");
                return;
            }
        }

        // Unlike LoadResource, a name with no menu data entry still reaches the manager here.
        Instance.m_resMngr.RemoveResource(_name);
    }

    public static void RemoveResourceGroup( int _groupId )
    {
        Instance.m_resMngr.ClearResourceGroup( _groupId );
    }

    public static bool IsLoadedResource(string _name)
    {
        return Instance.m_resMngr.IsResourceLoad(_name);
    }

    public static bool IsLoadedResourceAll()
    {
        return Instance.m_resMngr.IsResourceAllLoad();
    }

    public static GameObject GetResource(string _name)
    {
        return Instance.m_resMngr.GetResource(_name);
    }
    //生成
    public static GameObject CreateGameObject(string _name)
    {
        GameObject src = GetResource(_name);
        if( src == null)
        {
            return null;
        }

        GameObject obj = Instantiate(src) as GameObject;

        return obj;
    }
    //生成
    public static T CreateGameObject<T>(string _name) where T : Component
    {
        GameObject obj = CreateGameObject(_name);
        // Null either when the resource isn't loaded or when the clone lacks a T component.
        return obj != null ? obj.GetComponent<T>() : null;
    }

    bool LoadStationay()
    {
        GDSMenuData data = GameDataManager.MenuData;
        if (data == null)
        {
            return false;
        }

        foreach (GDSMenuData.MenuDataInfo info in data.MenuDataList)
        {
            if (info.is_stationary)
            {
                // The results of individual loads are ignored; the method reports true as soon as
                // menu data exists. Group.Stationary (-1) keeps these apart from numbered groups
                // such as FieldMenu.
                LoadResource(info.name, (int)Group.Stationary);
            }
        }

        return true;
    }

    GDSMenuData.MenuDataInfo SearchMenuDataInfo( string _name )
    {
        GDSMenuData data = GameDataManager.MenuData;
        if (data == null)
        {
            return null;
        }
        return data.SearchData(_name);
    }

    
}
