/*
 * Adds an area-name banner to the end of a game scene state's exit. CheckShowBanner is called when
 * the next state is chosen, and it arms the banner only when that state's SceneName is Field.
 * SceneManager then polls EndScene until it returns true. Each call loads the banner atlas if
 * needed, sets up the banner name and text, and starts the slide-in, so the scene change waits
 * until that setup is done.
 */
using UnityEngine;

public class MsSceneState_FieldBanner : MsSceneState_GameScene
{
    /// <summary>
    /// Defaults to true, so EndScene finishes at once until CheckShowBanner or InitBanner clears
    /// it.
    /// </summary>
    protected bool is_banner_load = true;
    protected bool is_banner_init = false;
    protected bool is_banner_delay = false;
    protected int banner_handle = -1;

    /// <summary>
    /// Selects the atlas path, the banner name and the text key. For example, 1 gives the key
    /// "map_f" + "01" = "map_f01".
    /// </summary>
    protected int field_id = 1;

    public void InitBanner()
    {
        is_banner_load = false;
        is_banner_init = false;
        is_banner_delay = false;
        banner_handle = -1;
        field_id = 1;
    }

    public override bool EndScene()
    {
        //エリア外に出た場合
        if(is_banner_load)
        {
           return true;
        }

        //プレハブ使用はファイル数削減用
        if (Banner.BannerSprite.atlas == null && banner_handle < 0)
        {
            banner_handle = AssetLoader.LoadRequest(GameDataManager.MapConfig.GetBannerAtlasPath(field_id), null, 10);
        }
        else if (Banner.BannerSprite.atlas != null)
        {
            UIAtlas atlas = Banner.BannerSprite.atlas;
            Banner.SetActive(true);
            Banner.Setup(Banner.MenuType.Field, atlas, GameDataManager.MapConfig.GetBannerName(field_id), GameDataManager.SystemText.SearchTextString("map_f" + field_id.ToString("d2")));
            // The optional 0.25 second delay applies only on this cached-atlas path. The freshly
            // loaded path below always slides in at once.
            if (is_banner_delay)
            {
                GameManager.Instance.StartCoroutine(Common.Enumerator.DelayCall(() =>
                {
                    GameManager.Instance.StartCoroutine(Banner.BannerIn());
                }, 0.25f));
            }
            else
            {
                GameManager.Instance.StartCoroutine(Banner.BannerIn());
            }
            is_banner_init = true;
        }
        if (!is_banner_init && banner_handle >= 0 && AssetLoader.IsDone(banner_handle))
        {
            GameObject banner = AssetLoader.GetAsset<GameObject>(banner_handle);
            UIAtlas atlas = banner.GetComponent<UIAtlas>();
            // The load entry is deleted once the atlas component has been taken from the prefab.
            AssetLoader.Delete(banner_handle);
            if (atlas != null)
            {
                Banner.SetActive(true);
                Banner.Setup(Banner.MenuType.Field, atlas, GameDataManager.MapConfig.GetBannerName(field_id), GameDataManager.SystemText.SearchTextString("map_f" + field_id.ToString("d2")));
                GameManager.Instance.StartCoroutine(Banner.BannerIn());
            }
            // This is marked done even when the prefab has no UIAtlas, so the banner is skipped
            // rather than holding the scene change forever.
            is_banner_init = true;
        }
        return is_banner_init;
    }

    /// <summary>
    /// バナーの出すか判定し,状態を切り替える
    /// </summary>
    /// <param name="_scene">遷移先シーン</param>
    /// <param name="_is_delay">遅延を作るか</param>
    public void CheckShowBanner(ISceneState _scene, bool _is_delay = false)
    {
        if (_scene == null || _scene.SceneName() != "Field")
        {
            is_banner_load = true;
        }
        else
        {
            is_banner_load = false;
        }

        is_banner_delay = _is_delay;
    }
}
