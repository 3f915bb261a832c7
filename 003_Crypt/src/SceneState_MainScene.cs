/*
 * Startup scene script. It prepares the screen, waits until no object named MAIN exists, then
 * starts the login and asset-download connection. Once that finishes, it applies saved settings
 * and queues the title state. Update enforces the order: first the one-time login start, then on a
 * later frame the hand-off to SceneManager. The download menu is wired up through GnLogin events
 * when the menu object arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneState_MainScene : MonoBehaviour {

    /// <summary>
    /// Set only by the connection task's OnComplete callback, and read in Update.
    /// </summary>
    bool is_forward_next = false;

    /// <summary>
    /// ゲーム開始前は不要なので、Update内で削除されます
    /// </summary>
    [SerializeField]
    GameObject StartupLogo;

    [SerializeField]
    bool IsTrial = false;

    void Start()
    {
        BlackBoard.EnableBlackBoardPanel();
        NoticeBanner.SwitchActive(false, false, false);
        MenuMainStatus.DisableMenu();
        SceneLoader.Instance.CurrentSceneGameObject = null; // 先に取得しておかないと、不要なものも消えていってしまう。

        // 前回の名残を止める
        SoundData bgm = SoundManager.GetBGM();
        if(bgm != null) {
            bgm.Stop();
        }

        SaveData.DisableSave();
        return;
    }

    /// <summary>
    /// Set right after OnCompleteAnimation so the login start runs once.
    /// </summary>
    bool m_is_logined;
    private DownLoad Download { get; set; }
    void Update() {
        if (m_is_logined == false) {
            // A cached MAIN that has since been destroyed compares equal to null under Unity's
            // overload, so the search runs again. Login starts on the first frame no MAIN is
            // found.
            if (m_MAIN == null) {
                m_MAIN = GameObject.Find("MAIN");
            }
            if (m_MAIN == null) {
                OnCompleteAnimation();
                m_is_logined = true;
            }
        }
        // Runs once the connection task has completed. Disabling this component below keeps the
        // block from repeating.
        if (is_forward_next) {
            PlayDataManager.SettingData.Load();
            GameManager.QualitySetting(PlayDataManager.GraphicConfig);
            SoundManager.SetMasterVolume(SND_CATEGORY.BGM, PlayDataManager.SoundBGM_Vol);
            SoundManager.SetMasterVolume(SND_CATEGORY.SE, PlayDataManager.SoundSE_Vol);
            SoundManager.SetMasterVolume((SND_CATEGORY)(-1), PlayDataManager.SoundSE_Vol);

            // The title state is queued only after settings are loaded and the quality and volume
            // settings are applied.
            SceneManager.ReserveNextScene(new MsSceneState_Title());
            this.enabled = false;

            if(StartupLogo != null)
            {
                // The logo is destroyed only if the current scene object is null at this point.
                // Either way the reference is dropped.
                if (SceneLoader.Instance.CurrentSceneGameObject == null)
                {
                    Object.DestroyImmediate(StartupLogo);
                }
                StartupLogo = null;
            }
        }
    }

    GameObject m_MAIN;
    private GameObject m_Prefab_Download = null;

    void OnCompleteAnimation()
    {
        // The startup logo becomes the current scene object while the connection runs.
        SceneLoader.Instance.CurrentSceneGameObject = StartupLogo;

        // 通信ロード開始
        GnLogin gn_login = new GnLogin();
        gn_login.InitStartupConnection();
        gn_login.OnLoadDownloadMenu += GnLogin.LoadSceneDownLoad;
        gn_login.OnSetupDownloadMenu += (Net.AssetDownloader.ProgressInfo progInfo, System.Object obj) =>
        {
            // Only the first call with a usable DownLoad component wires the events. If the passed
            // object has no DownLoad component, Download stays null and a later call tries again.
            if (Download == null)
            {
                m_Prefab_Download = obj as UnityEngine.GameObject;
                this.Download = (m_Prefab_Download != null) ? m_Prefab_Download.GetComponentInChildren<DownLoad>() : null;
                if (this.Download != null)
                {
                    gn_login.IsReadyDownloadMenu += Download.IsReady;

                    gn_login.OnStartAssetDownload += Download.StartDownload;
                    gn_login.OnUpdateAssetDownload += Download.UpdateDownload;
                    gn_login.OnEndAssetDownload += Download.EndDownload;

                    gn_login.OnStartAssetUnpack += Download.StartInstall;
                    gn_login.OnUpdateAssetUnpack += Download.UpdateInstall;
                    gn_login.OnEndAssetUnpack += Download.EndInstall;

                    gn_login.OnError += Download.Error;
                    // Once the menu is wired, LoadSceneDownLoad is unsubscribed, so the download
                    // menu is not loaded a second time.
                    gn_login.OnLoadDownloadMenu -= GnLogin.LoadSceneDownLoad;
                    Download.ReadyShowMenu = true;
                }
            }
        };

        // 体験版処理
        if (PlayDataManager.HasSaveData(true))
        {
            PlayDataManager.Load(PlayDataManager.SAVE_MODE.PROROGUE_EDIT);
            // Runs once per save, because fromProrogue is set and saved. Later starts skip the
            // network data reset and ResetUDKey.
            if (PlayDataManager.NetworkSystemData.fromProrogue == false)
            {
                PlayDataManager.NetworkSystemData.Reset();
                PlayDataManager.NetworkSystemData.fromProrogue = true;
                PlayDataManager.NetworkSystemData.Save();

                PlayDataManager.NetworkSystemDataSecondary.ResetUDKey();
                PlayDataManager.NetworkSystemDataSecondary.Save();
            }
        }

        // The fade coroutine runs first, then StartupConnection, and only after both does
        // is_forward_next let Update move on to the title.
        CoroutineTask task = new CoroutineTask(FadeToBlackCamera())
            .ContinuousTask(gn_login.StartupConnection())
            .OnComplete(x =>
            {
                is_forward_next = true;
            });
        StartCoroutine(task);
    }

    private IEnumerator FadeToBlackCamera()
    {
        // Ends immediately, so the task goes straight on to StartupConnection.
        yield break;
    }
    
}
