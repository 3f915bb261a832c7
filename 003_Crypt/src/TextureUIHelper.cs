/*
 * Exposes static calls that forward to a TextureUISystem component, added by the first instance of
 * this component to wake. That instance's GameObject is kept across scene loads. Calls made before
 * then return null or do nothing. Helpers turn item, character-making and ride data into icon
 * asset paths before forwarding.
 */
using UnityEngine;

public class TextureUIHelper : MonoBehaviour {

    public GameObject m_LoadingSprite;        // ロード中に表示するスプライト


    static TextureUISystem m_ui     = null;     // クラスでつかう

    static TextureUIHelper m_inst   = null;

    // Use this for initialization
    void Awake()
    {
        // Later instances remove only this component and leave their GameObject in place, so the
        // first instance stays the only one forwarding.
        if (null != m_inst)
        {
            Destroy(this);
            return;
        }
        m_inst = this;

        // Nguiをグローバルで使用可能にしておいてください
        DontDestroyOnLoad(this.gameObject);


        m_ui = gameObject.AddComponent<TextureUISystem>();
        // The placeholder sprite is handed over once here; later changes to this field are not
        // passed on.
        m_ui.m_LoadingSprite = m_LoadingSprite;
    }

    static public TexUICtx LoadRequestTexture(string _path)
    {
        if (m_ui != null)
        {
            return m_ui.LoadRequestTexture(_path);
        }
        return null;
    }

    static public TexUICtx DownloadCharaImageRequest(string _user_id)
    {
        if (m_ui != null)
        {
            return m_ui.DownloadCharaImageRequest(_user_id);
        }
        return null;
    }

    static public TexUICtx LoadRequestTextureFromItemInfo(GDSItemConfig.BaseInfo _item_info)
    {
        if (null != _item_info)
        {
            // The icon ID is padded to nine digits, so ID 1234 becomes Menu/Icon/itm000001234.png.
            return LoadRequestTexture("Menu/Icon/itm" + _item_info.GetIconID().ToString("d9") + ".png");
        }
        else
        {
            return null;
        }
    }

    static public TexUICtx LoadRequestTextureFromCharaMakeParts(GDSCharaMake.PartsInfo _parts_info)
    {
        if (null != _parts_info)
        {
            return LoadRequestTexture("Menu/CharaMakeIcon/" + _parts_info.IconName + ".png");
        }
        else
        {
            return null;
        }
    }

    static public TexUICtx LoadRequestTextureFromRideItem(uint _item_id)
    {
        GDSRideConfig.RideData rideData = GameDataManager.RideConfig.SearchRideData(_item_id);

        // An unknown ride ID still issues a request, with no icon name between the folder and the
        // extension.
        string iconFileName = null == rideData ? string.Empty : rideData.ModelIconId;

        return LoadRequestTexture("Menu/RideIcon/" + iconFileName + ".png");
    }

    static public void UnloadRequestTexture(string _path)
    {
        if (m_ui != null)
        {
            m_ui.UnloadRequestTexture(_path);
        }
    }

    static public void UnloadRequestTextureFromCharaMakeParts(uint _parts_id)
    {
        // A parts ID that finds no parts info unloads nothing.
        UnloadRequestTextureFromCharaMakeParts(GameDataManager.CharaMake.SearchParts(_parts_id));
    }

    static public void UnloadRequestTextureFromCharaMakeParts(GDSCharaMake.PartsInfo _parts_info)
    {
        if (null != _parts_info)
        {
            // The path is built as in LoadRequestTextureFromCharaMakeParts, so loading and
            // unloading name the same path.
            UnloadRequestTexture("Menu/CharaMakeIcon/" + _parts_info.IconName + ".png");
        }
    }

    static public void UnloadRequestTextureAll()
    {
        if (m_ui != null)
        {
            m_ui.UnloadRequestTextureAll();
        }
    }

    static public void UnloadRequestTexture(TexUICtx _ctx)
    {
        if (m_ui != null)
        {
            m_ui.UnloadRequestTexture(_ctx);
        }
    }

    static public UISprite CreateRequestNGUIObject(TexUICtx _ctx, string _obj_name, GameObject _parent, Vector3 _pos, Shader _shader=null, bool _enable_pixel_perfect = true)
    {
        if (m_ui != null)
        {
            return m_ui.CreateRequestNGUIObject(_ctx, _obj_name, _parent, _pos, _shader, _enable_pixel_perfect);
        }
        return null;
    }

    static public UISprite CreateRequestNGUIObject(TexUICtx _ctx, GameObject _extern_out_obj, Shader _shader=null, bool _enable_pixel_perfect = true)
    {
        if (m_ui != null)
        {
            return m_ui.CreateRequestNGUIObject(_ctx, _extern_out_obj, _shader, _enable_pixel_perfect);
        }
        return null;
    }

    static public void SetCacheNum(int _cache_num)
    {
        if (null != m_ui)
        {
            // Forwards the new cache size, and logs it only when the system exists.
            m_ui.SetCacheNum(_cache_num);
            Debug.Log("TextureUIHelper Change CacheNum = " + _cache_num);
        }
    }
}
