/*
 * Keeps one persistent scene object that holds game-wide services, and reaches it from static
 * members through s_this. Awake registers the first instance, destroys any later duplicate,
 * creates the data managers and keeps the manager and a global object across scene loads. Start
 * then waits for the HTTP client component, installs it in libgss and loads the network settings.
 * Update runs per-frame housekeeping: the asset loader, the click-prevention and skip timers, the
 * boost end time, and a back-key handler that raycasts to find the frontmost visible cancel-style
 * button and simulates a click on it. Most static helpers read instance fields without a null
 * check, so they need Awake to have run. Resuming from sleep is a coroutine that moves through
 * sleepState and gives up when nextSleepState signals a new sleep request.
 */
using Common;
using libgss;
using static Net.ApiCommonData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// ゲームマネージャ
/// ゲーム全体に渡る機能を提供する。
/// </summary>
public class GameManager : MonoBehaviour
{
    // ========================================================
    /// <summary>
    /// ゲームマネージャのインスタンスを取得する
    /// </summary>
    public static GameManager Instance { get { return s_this; } }
    /// <summary>
    /// Set only by the first Awake. Each static accessor below reads instance state through it, so
    /// calls made before Awake get null; some of them return a default, and others throw.
    /// </summary>
    private static GameManager s_this = null;

    // ========================================================
    /// <summary>
    /// サーバー情報
    /// </summary>
    public static string HTTP_CONFIG_SERVER
    {
        // Every server property reads the first entry of httpServers, so that list must be filled
        // before any of them is used.
        get { return GDDNetworkSystemData.httpServers[0].config_server; }
    }

    public static string HTTP_DEVICE_TYPE
    {
        get { return "2"; }
    }

    /// <summary>
    /// リソース取得用のバージョン
    /// </summary>
    public static string HTTP_CLIENT_VERSION
    {
        get
        {
            string result = PF_HTTP_CLIENT_VERSION;

            bool server_ver = GDDNetworkSystemData.httpServers[0].version_split_hyphen;

            // When the server entry's version_split_hyphen flag is set, dots become hyphens, so
            // "1.2.3" becomes "1-2-3". Otherwise the raw version from PF_HTTP_CLIENT_VERSION is
            // returned unchanged.
            return server_ver ? result.Replace(".", "-") : result;
        }
    }

    /// <summary>
    /// リソース取得用のバージョン(【.】を【-】に変換しない)
    /// </summary>
    public static string PF_HTTP_CLIENT_VERSION
    {
        get { return GDDNetworkSystemData.httpServers[0].version; }
    }

    /// <summary>
    /// SSLログインが必要かどうか
    /// </summary>
    public static bool HTTP_SSL_LOGIN
    {
        get { return GDDNetworkSystemData.httpServers[0].need_ssl_login; }
    }

    public static bool IsHTTPPFPublic()
    {
        // Reports the server's need_ssl_login flag only on release network builds. Every other
        // build gets false, whatever the server entry says.
        if (libgss.Network.instance.isRelease)
        {
            return GDDNetworkSystemData.httpServers[0].need_ssl_login;
        }

        return false;
    }

    public static string HTTP_APKEY_DEV
    {
        get
        {
            // Whenever IsHTTPPFPublic is true this yields the same string as HTTP_APKEY_PUB. So on
            // a release build whose server needs SSL login, both key properties agree.
            return IsHTTPPFPublic() ?
                HTTP_APKEY_PUB : "YOUR_DEV_API_KEY";
        }
    }
    public static string HTTP_APKEY_PUB
    {
        get
        {
            return "YOUR_PUBLIC_API_KEY";
        }
    }

    /// <summary>
    /// グローバル管理用ゲームオブジェクトを取得する
    /// </summary>
    public static GameObject globalObject
    {
        // Returns null instead of throwing when no manager exists yet.
        get { return Instance != null ? Instance.m_globalObject : null; }
    }
    private GameObject m_globalObject = null;

    /// <summary>
    /// This is static, so it is shared with duplicate instances that Awake destroys.
    /// GooglePlayUtility.Initialize therefore runs at most once per process.
    /// </summary>
    private static bool s_initialized_googleplay = false;

    private UICtrlManager m_UICtrlManager = null;
    /// <summary>
    /// These fields hold the skip window. Enable opens the window, flag records that a tap
    /// happened, delay ignores taps briefly after opening, and func runs once when the tap is
    /// accepted.
    /// </summary>
    private bool m_is_skip_enable = false;
    private bool m_is_skip_flag = false;
    private float m_skip_delay = 0f;
    private System.Action m_skip_func = null;

    private bool m_is_show_status_card = false;

    [SerializeField]
    private MenuTrophy m_MenuTrophy = null;

    [SerializeField]
    private GameObject m_NetLoading = null;

    [SerializeField]
    private MenuGlobalProperty m_MenuProp = null;
    /// <summary>
    /// This is the default number of seconds during which taps are ignored after StartSkipControl.
    /// It keeps the touch that started a sequence from skipping it at once.
    /// </summary>
    public const float DefaultSkipSpeed = 0.25f;

    /// <summary>
    /// 前フレーム加算時間
    /// </summary>
    private float m_last_real_time = 0f;
    /// <summary>
    /// Seconds left before the back key may fire again. Update counts it down and sets it to
    /// MenuCommonButton.PREVENT_EVENT_TIME after each simulated click.
    /// </summary>
    private float m_prevent_android_back_click = 0f;

    /// <summary>
    /// Objects registered for DestroyObjectsOnReturnTitle. An entry may already be destroyed by
    /// then; such entries are skipped.
    /// </summary>
    private List<GameObject> m_destroy_objs_on_return_title = new List<GameObject>();

    // ========================================================

    [SerializeField]
    private UtHttpClient m_HttpClient;
    [SerializeField]
    private TestHttpClient m_HttpClientTest;

    /// <summary>
    /// Sleeping and Sleep are the way down, and Resuming leads back to None. The current state and
    /// the next requested state are held separately, so a coroutine can notice a new request that
    /// arrives while it waits.
    /// </summary>
    public enum SleepState
    {
		None,
		Sleeping,
		Sleep,
		Resuming,
	}
	// アプリスリープ状態
	private SleepState m_SleepState = SleepState.None;
	// 何処から来たのかを検討しているステータス
	private SleepState m_NextSleepState = SleepState.None;
	[SerializeField]
	private UIPanel m_sleepFadePanel = null;
	/// <summary>
	/// A 1x1 black texture created in Awake and owned by this component. OnDestroy releases it.
	/// </summary>
	private Texture2D m_sleepFadeTexture = null;

	// ========================================================
	private void Awake()
	{
		// A second GameManager, for example from a scene that contains one loading again, destroys
		// its own game object. It returns before touching any shared state.
		if (s_this != null)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
		    Multilingual.SetCurrentLanguageCountryCodeBySystemParam();

            //meta専用QualityLevel設定
            if (IsSystemLowMemory())
            {
                // On devices with 1024 MB or less, switches to the first quality level named
                // "TexHalf" other than the current one. If there is no such level,
                // shadowless_level keeps the current index and the same level is simply reapplied.
                int current_level = QualitySettings.GetQualityLevel();
                int shadowless_level = current_level;
                string[] level_names = QualitySettings.names;
                for (int cnt = 0; cnt < level_names.Length; ++cnt)
                {
                    if (cnt == current_level)
                        continue;
            
                    if (level_names[cnt] == "TexHalf")
                    {
                        shadowless_level = cnt;
                        break;
                    }
                }
                Debug.Log("ChangeQualityLevel[" + level_names[current_level] + "] >> [" + level_names[shadowless_level] + "]");
                QualitySettings.SetQualityLevel(shadowless_level);
            }

			// ゲームマネージャは複数こないほうがよいためにはりぼてをない
			s_this = this;

			// コントローラの初期化
			m_UICtrlManager = new UICtrlManager();
			m_UICtrlManager.Initialize();

			// メニュー管理送信管理処理の除外関数設定
			MenuControlSenderManager.ExcludeFunc = (GameObject obj) =>
			{
				// The exclusion ignores the object it is given and only asks
				// MenuCommonButton.IsExcludeButton.
				return MenuCommonButton.IsExcludeButton();
			};

			// グローバル管理用のゲームオブジェクトを作る
			m_globalObject = new GameObject("GlobalObject");

			// このゲームオブジェクト自体は消さない
			DontDestroyOnLoad(gameObject);
			// The global object is a separate root object, so it needs its own DontDestroyOnLoad
			// call to survive scene changes alongside the manager.
			DontDestroyOnLoad(m_globalObject);
		}

        // AddComponentNoDuplication reuses an existing UILabelReplaceTag if one is already
        // attached. The "<WBR>" handler is then registered on it as a common replacement.
        UILabelReplaceTag replace_tag = AddComponentNoDuplication<UILabelReplaceTag>(gameObject);
        replace_tag.IsCommon = true;
        replace_tag.AddReplace("<WBR>", CallbackFontReplaceWbr);

		// イニシャライズがまだならGooglePlay系の初期化を行う
		if (!s_initialized_googleplay)
		{
			GooglePlayUtility.Initialize();

			s_initialized_googleplay = true;
		}

		// The panel is switched on briefly because GetComponentInChildren skips inactive children
		// by default. It is then hidden again until resume shows it.
		if (m_sleepFadePanel != null)
		{
			m_sleepFadePanel.gameObject.SetActive(true);
			UITexture sleep_texture = m_sleepFadePanel.GetComponentInChildren<UITexture>();
			if (sleep_texture != null)
			{
				m_sleepFadeTexture = new Texture2D(1, 1);
				m_sleepFadeTexture.SetPixel(0, 0, Color.black);
				m_sleepFadeTexture.Apply();

				sleep_texture.mainTexture = m_sleepFadeTexture;
			}
			m_sleepFadePanel.gameObject.SetActive(false);
		}

		// The constructed objects are not stored here. The Start calls below rely on the
		// constructors having set the Instance properties.
		if (GameDataManager.Instance == null)
		{
			new GameDataManager();
		}
		if (PlayDataManager.Instance == null)
		{
			new PlayDataManager();
			// Both Start calls run only when PlayDataManager was missing. If a PlayDataManager
			// already existed, GameDataManager.Start is not called here, even if GameDataManager
			// was just created.
			GameDataManager.Instance.Start();
			PlayDataManager.Instance.Start();
		}

		// 時間計測用の変数を初期化
		m_last_real_time = Time.realtimeSinceStartup;
	}

    // ========================================================

    private IEnumerator Start()
    {
        // セーブの実体を設定
        SaveData.SetSaveImpl(new SaveValuePlayerPrefsPreview(), true);

        // Start is a coroutine, so it polls once per frame until the serialized client reference
        // is present before it wires up networking.
        while (m_HttpClient == null)
        {
            yield return null;
        }
        if (m_HttpClient != null)
        {
            // The libgss client singleton is reset and replaced with this component's
            // implementation before the network system data loads, so those loads go through it.
            libgss.HttpClient.resetInstance();
            libgss.HttpClient.setInstance(m_HttpClient.GetImplInstance());
            libgss.Network.instance.consumerSecret = "YOUR_CONSUMER_SECRET";
            
            if (PlayDataManager.NetworkSystemData != null)
            {
                PlayDataManager.NetworkSystemData.Load(null);
            }

            if (PlayDataManager.NetworkSystemDataSecondary != null)
            {
                PlayDataManager.NetworkSystemDataSecondary.Load(null);
            }
        }

        // Sets the global font rebuild callback first. SetupDynamicFontTextureRebuildCallback then
        // asks the named fonts to register for rebuild events.
        UIFont.texture_rebuild_callback = OnDynamicFontTextureRebuild;
        SetupDynamicFontTextureRebuildCallback();

        // セーブ保存時にバトルセーブを行うデリゲート
        SaveData.AddSaveEvent(() => { BattleManager.SaveBattle(true); }, SaveData.SaveMask.OnSleep);

        NoticeBanner.SetCheckStartBannerCallback(
            () =>
            {
                // Start banners are allowed only while no menu fade is playing and the screen is
                // not faded out.
                return !MenuFade.IsFadeOut() && !MenuFade.IsPlaying();
            }
        );
    }

    private void OnDestroy()
    {
        if (m_sleepFadeTexture != null)
        { 
            // Textures created at runtime are not freed with their owner, so the black sleep
            // texture from Awake is destroyed explicitly.
            Destroy(m_sleepFadeTexture); 
            m_sleepFadeTexture = null;
        }
    }
    
    /// <summary>
    /// 1024MB以下かどうか
    /// </summary>
    public static bool IsSystemLowMemory()
    {
        // systemMemorySize is in megabytes, and 0 means unknown and is treated as not low. For
        // example, 512 gives true, 2048 gives false and 0 gives false.
        return SystemInfo.systemMemorySize > 0 && SystemInfo.systemMemorySize <= 1024;
    }

    // ========================================================
    private void Update()
    {
        // アセットバンドルローダー管理
        AssetLoader.UpdateLoader();

		// 今フレームで加算された経過時間を求める
		float now_real_time = Time.realtimeSinceStartup;
		// Uses unscaled real time, so this timer keeps running while Time.timeScale is 0, as it is
		// during the resume fade.
		float real_time = now_real_time - m_last_real_time;
		m_last_real_time = now_real_time;

		// プッシュ防止時間はタイムスケールを無視して加算する
		if (MenuCommonButton.s_prevent_send_message_span_click > 0.0f)
		{
			// Each frame removes at most 0.1 s. After a 3 s stall, for example, the prevent span
			// shrinks by only 0.1 s on that frame.
			MenuCommonButton.s_prevent_send_message_span_click -= Mathf.Min(0.1f, real_time);
		}

		// スキップ処理
		if (m_is_skip_enable)
		{
			// Taps count only after the delay has reached zero. The first tap then sets the flag
			// and runs m_skip_func once, and later taps do nothing until a new StartSkipControl
			// clears the flag. The delay itself counts down with scaled Time.deltaTime, so it
			// stops while timeScale is 0.
			if (m_skip_delay <= 0f)
			{
				if (!m_is_skip_flag)
				{
					m_is_skip_flag = InputTouch.GetTapCount(0) > 0;

					if (m_is_skip_flag)
					{
						Log.PrintSystem("Run Skip", Log.Level.Default);

						if (m_skip_func != null)
						{
							m_skip_func();
						}
					}
				}
			}
			else
			{
				// 画面を触って即スキップを防止
				m_skip_delay = Mathf.Max(m_skip_delay - Time.deltaTime, 0f);
			}
		}

        // Publishes the later of the two boost end times as a one-element list. When neither time
        // is later than DateTime.MinValue, MinValue itself is published.
        DateTime datetime_boost = DateTime.MinValue;

        if (PlayDataManager.GetDateTime(PlayDataManager.DATE_TIME.WARLOCK_COIN) > datetime_boost)
            datetime_boost = PlayDataManager.GetDateTime(PlayDataManager.DATE_TIME.WARLOCK_COIN);

        if (PlayDataManager.GetDateTime(PlayDataManager.DATE_TIME.PRINCESS_CMD) > datetime_boost)
            datetime_boost = PlayDataManager.GetDateTime(PlayDataManager.DATE_TIME.PRINCESS_CMD);

        MenuBoost.TimeList = new DateTime[]
        {
            datetime_boost,
        };

        // Unlike the click-prevention span above, this cooldown uses scaled time.
        m_prevent_android_back_click = Mathf.Max(0f, m_prevent_android_back_click - Time.deltaTime);

        // Escape is the Android back key. It is handled only while menu control is enabled and the
        // cooldown has run out.
        if ( Input.GetKeyDown(KeyCode.Escape) && IsEnableUIControl() && m_prevent_android_back_click <= 0f )
        {
            // 現状タッチイベントが来てもおkなのでここに入って来る。
            // ボタンのタッチイベント処理に引っかからないためにここに留める

            Camera[] cameras = GameObject.FindObjectsOfType<Camera>();
            // Cameras are sorted by descending depth, so buttons under the frontmost camera are
            // tried first and the first accepted button ends the search.
            Array.Sort(cameras, CompareCameraDeapth);

            bool isBackKeyEvent = false;

            foreach (Camera cam in cameras)
            {
                MenuCommonButton[] page_objs = cam.GetComponentsInChildren<MenuCommonButton>();
                if (page_objs != null && page_objs.Length > 0)
                {
                    foreach (MenuCommonButton current_page in page_objs)
                    {
                        // A button qualifies only when its shadow base uses one of the two listed
                        // sprites and is fully opaque, enabled and active in the hierarchy. Its
                        // panel must also be fully opaque.
                        if(current_page.ShadowBase == null        || //Baseが無い
                            (current_page.ShadowBase.spriteName != "cansel" &&
                             current_page.ShadowBase.spriteName != "win_select_dc") || //Baseのファイル名が規定画像ではない
                             current_page.ShadowBase.alpha < 1f   || //BaseアルファがMax値ではない
                             current_page.ShadowBase.enabled == false      || //Baseのコンポーネントが有効ではない
                             current_page.ShadowBase.gameObject.activeInHierarchy == false || //Baseが描画されていない
                             current_page.ShadowBase.panel.alpha < 1f //35902 ポップアップの表示が遅い問題がある為修正
                            )
                            continue;
                        // For the "win_select_dc" sprite, the label text must be one of the listed
                        // cancel, close, back or no words, and buttons whose name starts with "#"
                        // are left out. A button with no UILabel passes this check.
                        if (current_page.ShadowBase.spriteName == "win_select_dc")
                        {
                            UILabel win_label = current_page.GetComponentInChildren<UILabel>();
                            if (win_label != null)
                            {
                                //キャンセル関連以外は除外
                                if (win_label.text != "キャンセル" && win_label.text != "閉じる" && win_label.text != "とじる"
                                    && win_label.text != "もどる" && win_label.text != "一覧にもどる" && win_label.text != "やめる" && win_label.text != "いいえ")
                                {
                                    continue;
                                }
                                //先頭に#がある場合除外
                                else if (current_page.name.Substring(0, 1) == "#")
                                {
                                    continue;
                                }
                            }
                        }
                        //最適化はポップアップのボタンの数は最大で2個なので問題ない

                        //まずは見えているかを検討
                        Vector3 ScreenPos = cam.WorldToScreenPoint(current_page.collider.bounds.center);

                        // The button centre is cast from each camera in depth order. The first
                        // camera whose ray meets a usable collider decides the result, and the
                        // break stops the search whether or not that collider is this button.
                        foreach (Camera collision_camera in cameras)
                        {
                            Ray ray = collision_camera.ScreenPointToRay(ScreenPos);

                            RaycastHit hit;
                            if (DetectCollision(ray, current_page.collider.bounds.center, out hit))
                            {
                                // ボタンのコリジョンと一致してるかどうか
                                if (hit.collider.gameObject.Equals(current_page.gameObject))
                                {
                                    // ただしシールドに当たるのはおかしいからnowLoadingシールドとか当たってる時は除外
                                    bool isPreventEvent = InputTouch.GetTouchCount() > 0 ||//タッチしている間は無効
                                        MenuCommonButton.s_prevent_send_message_span_click > 0f ||
                                        current_page.IsLock ||
                                        (current_page.MenuState != MenuStateCtrl.MenuState.Show && current_page.MenuState != MenuStateCtrl.MenuState.Lock) ||
                                        MenuFade.IsPlaying() || MenuFade.IsFadeOut() ||
                                        MenuLayerManager.IsObjectEnable(current_page.gameObject) == false
                                        ;
                                    if (!isPreventEvent)
                                    {
                                        current_page.ClickSimulate();
                                        m_prevent_android_back_click = MenuCommonButton.PREVENT_EVENT_TIME;
                                    }

                                    // This is set even when the click was prevented. A blocked
                                    // frontmost button therefore still consumes the key press, and
                                    // buttons further back are not tried.
                                    isBackKeyEvent = true;
                                }
                                break;
                            }
                        }
                        
                        if (isBackKeyEvent)
                            break;
                    }

                    if (isBackKeyEvent)
                        break;
                }
            }
        }
    }

    private int CompareCameraDeapth(Camera _a, Camera _b)
    {
        // Sorts in descending depth. For depths 5 and 1, compare(5, 1) returns (int)(1 - 5) = -4,
        // which puts the depth-5 camera first.
        return (int)(_b.depth - _a.depth);
    }

    bool DetectCollision(Ray _ray, Vector3 _col_center, out RaycastHit _hit)
    {
        bool isHit = false;

        // Casts up to 10000 units. A hit is rejected if its collider is disabled, if it sits under
        // a panel with alpha below 1, or if it lies outside a clipping panel's visible area. On
        // rejection the ray origin moves just past the hit's z and the ray is cast again. The
        // result is false once nothing more is hit.
        while (UnityEngine.Physics.Raycast(_ray, out _hit, 10000f))
        {
            bool resetRay = false;
            //それが見えているかを検討
            if (!_hit.collider.enabled)
            {
                resetRay = true;
            }

            // とにかくパネルは探す
            UIPanel panel = null;
            // The search starts at the collider's parent, so a UIPanel on the collider's own
            // object is never the one found.
            Transform parent_tr = _hit.collider.transform.parent;
            while (parent_tr != null)
            {
                panel = parent_tr.GetComponent<UIPanel>();

                if (panel != null)
                {
                    break;
                }

                parent_tr = parent_tr.parent;
            }

            // 一番手前のパネルアルファが１以下か
            // または見えているものではないか検討
            if (panel != null && panel.alpha < 1f)
            {
                resetRay = true;
            }

            // 見えているか
            if (panel != null && panel.clipping != UIDrawCall.Clipping.None && !panel.IsVisible(_col_center))
            {
                resetRay = true;
            }

            if(resetRay)
            {
                // もう１回引っかかるんかい
                Vector3 ray_pos = _ray.origin;
                // Only the z coordinate is advanced, which relies on the ray running along +z, as
                // a UI camera's ray does.
                ray_pos.z = _hit.point.z + 0.000001f; // 0.000001fは地味な調整
                _ray.origin = ray_pos;
            }
            else
            {
                isHit = true;
                break;
            }
        }

        return isHit;
    }

    /// <summary>
    /// UIコントロールを行えるようにする
    /// </summary>
    public static void EnableUIControl()
    {
        // Every UI-control helper here toggles or reads only the Menu control type in
        // UICtrlManager.
        UICtrlManager.EnableControl(ControlType.Menu);
    }

    /// <summary>
    /// UIコントロールを行えないようにする
    /// </summary>
    public static void DisableUIControl()
    {
        UICtrlManager.DisableControl(ControlType.Menu);
    }

    /// <summary>
    ///  UIコントロールを行えるかどうか設定する
    /// </summary>
    public static void SetEnableUIControl(bool _enable)
    {
        if (_enable)
        {
            UICtrlManager.EnableControl(ControlType.Menu);
        }
        else
        {
            UICtrlManager.DisableControl(ControlType.Menu);
        }
    }

    /// <summary>
    /// UIコントロールを行えるかどうか
    /// </summary>
    public static bool IsEnableUIControl()
    {
        return UICtrlManager.IsEnableControl(ControlType.Menu);
    }

    /// <summary>
    /// スキップのうけつけを開始する
    /// </summary>
    public static void StartSkipControl(float _start_delay = DefaultSkipSpeed, System.Action _skip_func = null, bool _is_skip_continue = false)
    {
        // Does nothing without an instance, or when DebugParam.EnableSkipFlag is off.
        if (s_this == null)
        {
            // 見失ったら動かなくてもいいね
            return;
        }

        if (!DebugParam.EnableSkipFlag)
        {
            return;
        }

        s_this.m_is_skip_enable = true;

        // With _is_skip_continue, the earlier tap flag and the remaining delay are kept, so a skip
        // that already fired stays fired. Only the callback is replaced, and it may be replaced
        // with null.
        if (!_is_skip_continue)
        {
            s_this.m_is_skip_flag = false;
            s_this.m_skip_delay = _start_delay;
        }

        s_this.m_skip_func = _skip_func;
    }

    /// <summary>
    /// スキップのうけつけを終了する
    /// </summary>
    public static bool EndSkipControl()
    {
        if (s_this == null)
        {
            // 見失ったら動かなくてもいいね
            return false;
        }

        s_this.m_is_skip_enable = false;
        // Returns whether a tap was accepted during the window. The flag stays set until a later
        // StartSkipControl call without continue clears it.
        return s_this.m_is_skip_flag;
    }

    /// <summary>
    /// スキップ中かどうかを取得する
    /// </summary>
    public static bool IsEnableSkipControl()
    {
        if (s_this == null)
        {
            // 見失ったら動かなくてもいいね
            return false;
        }

        return s_this.m_is_skip_enable;
    }

    /// <summary>
    /// スキップ中かどうかを取得する
    /// </summary>
    public static bool IsSkippingControl()
    {
        if (s_this == null)
        {
            // 見失ったら動かなくてもいいね
            return false;
        }

        // True only while the window is open and a tap has been accepted.
        return s_this.m_is_skip_enable && s_this.m_is_skip_flag;
    }

    /// <summary>
    /// スキップしたらおくる、待ち時間
    /// </summary>
    /// <param name="_time"></param>
    public static Coroutine WaitForSecondsWithSkip(float _time)
    {
        // Runs on the manager, with IsSkippingControl as the predicate given to
        // Common.Enumerator.Wait. It dereferences s_this, so it needs a manager to exist.
        return s_this.StartCoroutine(Common.Enumerator.Wait(_time, () => { return IsSkippingControl(); }));
    }

    /// <summary>
    /// 重複コンポーネントを持たないように処理を行いAddComponentする
    /// </summary>
    public static T AddComponentNoDuplication<T>(GameObject go) where T : Component
    {
        return Common.Utility.AddComponentNoDuplication<T>(go);
    }

    /// <summary>
    /// 重複コンポーネントを持たないように処理を行いAddComponentする
    /// アクティブ判定付き
    /// </summary>
    public static T AddComponentNoDuplicationCheckActive<T>(GameObject go) where T : Component
    {
        return Common.Utility.AddComponentNoDuplicationCheckActive<T>(go);
    }

    /// <summary>
    /// Transformのローカル姿勢を初期化する
    /// </summary>
    public static void ResetTransform(Transform _transform)
    {
        _transform.localPosition = Vector3.zero;
        _transform.localRotation = Quaternion.identity;
        _transform.localScale = Vector3.one;
    }

    /// <summary>
    /// ゲーム内で使う3Dの世界座標からスクリーン座標切換
    /// </summary>
    public static Vector3 UIScalableWorldToScreenPos(NGUIUtilScalableUIRoot _ui, Vector3 _world_pos)
    {
        Vector3 screen_pos = Vector3.zero;

        // 世界座標からスクリーン座標へと変換
        screen_pos = AspectCamera.WorldToScreenPoint(_world_pos);

        // Converts to NGUI UI coordinates. diff is the horizontal margin between the real screen
        // and the design size scaled to screen height. For a 2400x1080 screen and a 1280x720
        // design, 1280*1.5 = 1920, so diff = (2400 - 1920) / 2 = 240.
        float scaling = NGUIUtilPos.GetAdjustRation(_ui.GetComponent<UIRoot>());

        float width = _ui.manualWidth;
        float height = _ui.manualHeight;

        float diff = (Screen.width - (width * (Screen.height / height))) * 0.5f;

        // Measures y downward from the top edge as a negative value. For example, y = 1000 on a
        // 1080-high screen becomes -80. The position is then shifted left by diff and multiplied
        // by the adjust ratio.
        screen_pos.y = -(Screen.height - screen_pos.y);
        screen_pos = (screen_pos - new Vector3(diff, 0, 0)) * scaling;

        return screen_pos;
    }



    /// <summary>
    /// タイトルに戻る
    /// </summary>
    public static void ReturnToTitle()
    {
        // Clears pending net tasks, hides the loading icon and aborts running scripts before the
        // title scene is reserved, so none of them carries over.
        NetTask.ResetTask();
        DisableNetLoading();
        RunCmdScript.AbortAll();
		SceneManager.ReserveNextScene(new MsSceneState_Title());
    }

    /// <summary>
    /// タイトルに戻る時に破棄する追加オブジェクト
    /// </summary>
    public static void AddObjectDestroyOnReturnTitle(GameObject _obj)
    {
        // Instance is used without a null check, so the manager must exist before objects are
        // registered.
        Instance.m_destroy_objs_on_return_title.Add(_obj);
    }

    /// <summary>
    /// タイトルに戻る時に破棄する追加オブジェクト削除
    /// </summary>
    public static void RemoveObjectDestroyOnReturnTitle(GameObject _obj)
    {
        Instance.m_destroy_objs_on_return_title.Remove(_obj);
    }

    /// <summary>
    /// タイトルに戻る時に破棄する追加オブジェクトを破棄
    /// </summary>
    public static void DestroyObjectsOnReturnTitle()
    {
        foreach (GameObject obj in Instance.m_destroy_objs_on_return_title)
        {
            if (obj == null) continue;
            GameObject.Destroy(obj);
        }
        // The list is cleared after the loop, so a second call does not try to destroy the same
        // objects again.
        Instance.m_destroy_objs_on_return_title.Clear();
    }

    /// <summary>
    /// 名前入力で入力された名前のチェック
    /// </summary>
    /// <param name="_text">文字列(例：【xABc8４と　ｚ！あヶ㌧】＝「全角半角英数ひらがな漢字(半角記号と全角記号)」の文字列)</param>
    /// <param name="_max_len">_textをエラーにする時の文字列数を変更したい時</param>
    /// <param name="_empty_text">空エラーのメッセージをサーバーではなく専用画像で使いたい時</param>
    /// <param name="_long_text">文字列エラーのメッセージをサーバーではなく専用画像で使いたい時</param>
    /// <param name="_not_let_text">文字列エラーのメッセージをサーバーではなく専用画像で使いたい時</param>
    /// <param name="_fob_text">禁止入力エラーのメッセージをサーバーではなく専用画像で使いたい時</param>
    /// <returns>true:成功 false:失敗</returns>
    public static bool CheckInputText(string _text, int _max_len = -1, string _empty_text = null, string _long_text = null, string _not_let_text = null, string _fob_text = null)
    {
        // A negative _max_len, which is the default, uses the text's own length as the limit. A
        // value of 0 or more overrides it.
        int max_len = _text.Length;
        if (_max_len >= 0)
        {
            max_len = _max_len;
        }
        MenuUtil.CheckStringResult ret = MenuUtil.CheckSring(_text, max_len);

        // Each error returns false at once, while any popup runs on its own coroutine. The empty
        // and too-long errors show a popup only when a custom message is given, whereas the
        // no-letter and forbidden-word errors fall back to system text keys.
        if (ret == MenuUtil.CheckStringResult.Error_Empty)
        {//文字列の数が0(_textが空白か空文字)
            if (!string.IsNullOrEmpty(_empty_text))
            {
                s_this.StartCoroutine(s_this.ShowError(_empty_text));
            }
            return false;
        }
        else if (ret == MenuUtil.CheckStringResult.Error_TooLong)
        {//_textが指定文字数より長い
            if (!string.IsNullOrEmpty(_long_text))
            {
                s_this.StartCoroutine(s_this.ShowError(_long_text));
            }
            return false;
        }
        else if (ret == MenuUtil.CheckStringResult.Error_NoLetter)
        {//_textに半角の記号(空白)が含まれているので全角記号では無い文字が含まれている時

            if (!string.IsNullOrEmpty(_not_let_text))
            {
                s_this.StartCoroutine(s_this.ShowError(_not_let_text));
            }
            else
            {
                s_this.StartCoroutine(s_this.ShowError(GameDataManager.SystemText.SearchTextString("input_text_not_lat")));
            }

            return false;
        }
        else if (ret == MenuUtil.CheckStringResult.Error_ForbiddenWord)
        {
            // 禁止ワードに引っ掛かっています
            if (!string.IsNullOrEmpty(_fob_text))
            {
                s_this.StartCoroutine(s_this.ShowError(_fob_text));
            }
            else
            {
                s_this.StartCoroutine(s_this.ShowError(GameDataManager.SystemText.SearchTextString("input_text_fob")));
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// 半角文字を全角文字に変換
    /// </summary>
    /// <param name="_text"></param>
    /// <returns></returns>
    public static string ConvTextToWide(string _text)
    {
        //"!\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}"
        char[] widelist = "*！”＃＄％＆´（）＊＋、－．／**********：；＜＝＞？＠**************************［￥］＾＿｀**************************｛｜｝".ToCharArray();
        // The builder starts with room for 256 characters and grows as needed for longer input.
        System.Text.StringBuilder returntext = new System.Text.StringBuilder(256);
        char[] chararray = _text.ToCharArray();
        foreach (char text in chararray)
        {
            char number = text;

            // Characters from ' ' (32) through '}' (125) index widelist by their code minus 32, so
            // 'A' (65) reads index 33. A '*' entry leaves the character as it is, and characters
            // outside that range are copied unchanged.
            if (text >= ' ' && text <= '}')
            {
                int checknum = text - 32;

                if (widelist[checknum] != '*')
                {
                    number = widelist[checknum];
                }
            }
            returntext.Append(number);
            
        }

        return returntext.ToString();


    }

    /// <summary>
    /// エラーテキスト表示
    /// </summary>
    private IEnumerator ShowError(string _text, System.Action _on_complete_show = null)
    {
        // Remembers whether menu control was on and disables it while the window is shown. It is
        // turned back on only if it was on before, so a caller that had disabled control keeps it
        // disabled.
        bool ctrl = IsEnableUIControl();
        DisableUIControl();

        MenuResourceManager.LoadResource("TouchWaitWindow", 0);
        while (!MenuResourceManager.IsLoadedResource("TouchWaitWindow"))
        {
            yield return null;
        }

        MenuTouchWaitWindow win = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
        // The loaded resource is released as soon as the window object has been created from it.
        MenuResourceManager.RemoveResource("TouchWaitWindow");
        if (win == null)
        {
            yield break;
        }

        //ボタンが生成時に当たり判定にっぐによって中央になる為対応の為に少し待つ
        yield return null;

        yield return null;

        win.ResetParam();
        win.WinText.text = _text;
        win.IsUseDark = true;
        win.IsAutoResize = true;

        // Waits until win.Show finishes, then destroys the window and waits one more frame before
        // restoring control.
        yield return StartCoroutine(win.Show());

        Destroy(win.gameObject); 
        yield return null;

        if (ctrl)
        {
            EnableUIControl();
        }

        // The completion callback runs last, after control has been restored.
        if (_on_complete_show != null)
        {
            _on_complete_show();
        }
    }


    // ============================================

    /// <summary>
    /// アイテムオーバーチェック
    /// 引数で指定された文字列をエラー文章として表示する
    /// </summary>
    /// <returns>true:エラー false:エラーではない</returns>
    public static bool CheckItemOver(string _show_text, System.Action _on_complete_show = null)
    {
        // Returns true and starts the popup only when MenuUtil reports too many items, so the
        // caller can stop its own action.
        if (MenuUtil.IsItemOver())
        {
            s_this.StartCoroutine(s_this.ShowError(_show_text, _on_complete_show));
            return true;
        }
        return false;
    }

    public static void ShowTalkLockMessage(string _show_text = null, System.Action _on_complete_show = null)
    {
        // The system text key is the default message. Any non-null argument, even an empty string,
        // replaces it.
        string text = GameDataManager.SystemText.SearchTextString("sys_talk_lock");

        if (_show_text != null)
        {
            text = _show_text;
        }

        s_this.StartCoroutine(s_this.ShowError(text, _on_complete_show));
    }

    public static void ShowErrorMessage(string _show_text, System.Action _on_complete_show = null)
    {
        // As in ShowTalkLockMessage, a non-null _show_text replaces the default text looked up
        // from the system text key.
        string text = GameDataManager.SystemText.SearchTextString("sys_talk_lock");

        if (_show_text != null)
        {
            text = _show_text;
        }

        s_this.StartCoroutine(s_this.ShowError(text, _on_complete_show));
    }

    /// <summary>
    /// 精霊コインを消費して反映させる
    /// </summary>
    public static void DecFairyCoin(int _num)
    {
        // Deducts the coins first, then refreshes the status display with the player's new total.
        PlayDataManager.PlayerData.DecFairyCoin(_num);
        MenuMainStatus.UpdateFairyCoin(PlayDataManager.PlayerData.FairyCoin);
    }

    /// <summary>
    /// スタミナ減少のトロフィー表示
    /// </summary>
    public static void ShowDecStamina(int _point, float _delay = 0f)
    {
        string orgtext = GameDataManager.SystemText.SearchTextString("sys_dec_stamina");
        // Replaces <STAMINA> with the number; a point value of 5 puts "5" into the message. Unlike
        // ShowTrophy, this passes false as the last argument and does not check s_this.
        s_this.m_MenuTrophy.ShowTrophy(orgtext.Replace("<STAMINA>", _point.ToString()), _delay, false);
    }

    /// <summary>
    /// ワールドシャッフル時間のトロフィー表示
    /// </summary>
    public static void ShowPrevWorldShffleTime(int _time, float _delay = 0f)
    {
        string orgtext = GameDataManager.SystemText.SearchTextString("field_menu_world_shuffle_telop");
        // Replaces <TIME> in the telop text with _time before showing it.
        s_this.m_MenuTrophy.ShowTrophy(orgtext.Replace("<TIME>", _time.ToString()), _delay, true);
    }

    /// <summary>
    /// 汎用トロフィー表示
    /// </summary>
    public static void ShowTrophy(string _text, float _delay = 0f)
    {
        if (s_this == null)
        {
            return;
        }

        // Only this trophy helper returns quietly when no manager exists.
        s_this.m_MenuTrophy.ShowTrophy(_text, _delay, true);
    }

    /// <summary>
    /// ステータスカード レベルアップウィンドウを表示
    /// </summary>
    public IEnumerator _ShowUpgradeStatusCard(int _prev_status_card, int _next_status_card)
    {
        // The flag stays set for the whole load-and-show sequence. IsShowUpgradeStatusCard is
        // therefore true from this point until the window's Show coroutine ends.
        m_is_show_status_card = true;

        MenuResourceManager.LoadResource("StatusCardWindow", 0);
        while (!MenuResourceManager.IsLoadedResource("StatusCardWindow"))
        {
            yield return null;
        }

        MenuStatusCardWindow status_card_window = MenuResourceManager.CreateGameObject("StatusCardWindow").GetComponent<MenuStatusCardWindow>();
        MenuResourceManager.RemoveResource("StatusCardWindow");
        // IsAutoDelete is set on the window, so unlike ShowError this coroutine never destroys it.
        status_card_window.IsAutoDelete = true;
        yield return StartCoroutine(status_card_window.Show(_prev_status_card, _next_status_card));

        m_is_show_status_card = false;
    }

    /// <summary>
    /// ステータスカード レベルアップウィンドウを表示
    /// </summary>
    public static void ShowUpgradeStatusCard(int _prev_status_card, int _next_status_card)
    {
        // Refreshes the status display from the current player data before the window animation
        // starts.
        MenuMainStatus.UpdateStatusCard((CardStatus)PlayDataManager.PlayerData.StatusCard);

        s_this.StartCoroutine(s_this._ShowUpgradeStatusCard(_prev_status_card, _next_status_card));
    }

    /// <summary>
    /// ステータスカードウィンドウを表示中か
    /// </summary>
    public static bool IsShowUpgradeStatusCard()
    {
        return s_this.m_is_show_status_card;
    }

	/// <summary>
	/// 通信中アイコンを表示する
	/// </summary>
	public static void EnableNetLoading()
	{
		// Instance is used without a null check, and m_NetLoading must be assigned in the
		// inspector.
		Instance.m_NetLoading.SetActive(true);
	}

	/// <summary>
	/// 通信中アイコンを非表示にする
	/// </summary>
	public static void DisableNetLoading()
	{
		Instance.m_NetLoading.SetActive(false);
	}

	/// <summary>
	/// グローバルプロパティを取得
	/// </summary>
	public static MenuGlobalProperty MenuProperty
	{
		// Dereferences s_this, so it throws if no manager exists yet.
		get { return s_this.m_MenuProp; }
	}

	/// <summary>
	/// 現在のサーバー時刻を取得
	/// </summary>
	public static DateTime NowServerTimeGMT
	{
		// adjust_server_time is subtracted from UTC ticks, where one tick is 100 ns. For example,
		// an offset of 10,000,000 ticks puts server time one second behind the device clock.
		get { return new DateTime(DateTime.UtcNow.Ticks - GDDNetworkSystemData.adjust_server_time); }
	}

	/// <summary>
	/// 取得したサーバー時間をローカルにして吐く
	/// </summary>
	public static DateTime NowServerTime
	{
		// The GMT value has Unspecified kind, which ToLocalTime treats as UTC, so the result is
		// shifted by the device's time zone.
		get { return GameManager.NowServerTimeGMT.ToLocalTime(); }
	}

	private string CallbackFontReplaceWbr(UILabel.ReplaceTagData _tagData)
	{
		// The <WBR> tag becomes a line break only when the tag data has a positive width. A width
		// of zero or less drops the tag.
		if (_tagData.width <= 0)
		{
			return string.Empty;
		}

		return "\n";
	}

	/// <summary>
	/// 動的フォントのテクスチャリビルド時のコールバック設定
	/// </summary>
	private void SetupDynamicFontTextureRebuildCallback()
	{
		// Only fonts on objects with these two names are hooked up. Names that are not found, and
		// objects without a UIFont, are skipped.
		string[] font_obj_names = {
			"SkipStdFont",
			"SystemFont",
		};
		foreach (string font_obj_name in font_obj_names)
		{
			GameObject font_obj = GameObject.Find(font_obj_name);
			if (font_obj != null)
			{
				UIFont ui_font = font_obj.GetComponent<UIFont>();
				if (ui_font != null)
				{
					ui_font.SetupTextureRebuildCallback();
				}
			}
		}
	}
	private void OnDynamicFontTextureRebuild(Font _font)
	{
		// FindObjectsOfType returns only active labels. Labels without a font, or with a different
		// dynamic font, are skipped; the rest are marked changed so they rebuild their geometry.
		UILabel[] labels = FindObjectsOfType<UILabel>();
		if (labels == null)
		{
			return;
		}

		foreach (UILabel label in labels)
		{
			if (label.font == null)
			{
				continue;
			}
			if (label.font.dynamicFont != _font)
			{
				continue;
			}

			label.MarkAsChanged();
			label.InvisibleOnFontTextureRebuild();
		}
	}
    /// <summary>
    /// クオリティ設定を行います。
    /// </summary>
    public static void QualitySetting(GDDSettingData.GraphicConfigType _graphic_cfg)
    {
        // Strips the "ShadowOff" suffix from the current level name and adds it back when the
        // setting is at or below Low, then picks the level with that name. When no
        // name matches, the current level stays.
        string shadowless = "ShadowOff";
        string[] names = QualitySettings.names;
        int level = QualitySettings.GetQualityLevel();
        string currentname = names[level];
        //一旦シャドウoff部を消す
        currentname = currentname.Replace(shadowless, string.Empty);

        // Enum order matters here: settings at or below Middle set the DOF flag.
        bool postHigh = _graphic_cfg <= GDDSettingData.GraphicConfigType.Middle;
        //DOF設定
        WFPostEffect.ForceDisableDOF = postHigh;

        //シャドウoff設定
        bool current = _graphic_cfg <= GDDSettingData.GraphicConfigType.Low;

        currentname=(current)?currentname+shadowless:currentname;
          
        // The loop keeps the last index whose name matches. For example, a current "HighShadowOff"
        // with a Low setting becomes "High" and then "HighShadowOff" again, while a Middle setting
        // selects "High".
        for (int i = 0; i < names.Length; i++)
        {
            if (currentname.Equals(names[i]))
            {
                level = i;
            }
        }
        QualitySettings.SetQualityLevel(level);
    }

    /// <summary>
    /// アプリがバックグラウンドに移行・復帰した時
    /// </summary>
    IEnumerator OnApplicationPause(bool _pause_state)
    {
        // With the debug flag set, logs the pause change and waits one frame. Otherwise the
        // coroutine ends at once.
        if (DebugParam.EnableReleaseObjectOnSleep)
        {
			Log.PrintSystem("***** Start OnApplicationPause(" + _pause_state + ") " + DateTime.Now);
            // リソース解放処理を待つ
            yield return null;
        }
        yield break;

    }

    void OnApplicationQuit()
    {

    }

	public static SleepState sleepState
	{
		// Both static state properties dereference s_this, so they need a manager to exist.
		set { s_this.m_SleepState = value; }
		get { return s_this.m_SleepState; }
	}

	public static SleepState nextSleepState
	{
		set { s_this.m_NextSleepState = value; }
		get { return s_this.m_NextSleepState; }
	}

	public static void SleepObject(bool _fadeOut)
	{
	}

	private IEnumerator SleepingObject(bool _fadeOut)
	{
		Log.PrintSystem("***** Start SleepingObject() " + DateTime.Now);
        // スリープ中状態が解除されるのを待つ
        while (sleepState != SleepState.None) 
        {
            if (sleepState == SleepState.Sleep || sleepState == SleepState.Sleeping)
            {
                yield break;
            }
            if (nextSleepState == SleepState.None)
            {
                yield break;
            }
            yield return null;
        }
        // スリープ中に入る準備をする

        sleepState = SleepState.Sleeping;

		if (m_sleepFadePanel != null && _fadeOut)
		{
			InputTouch.GetInstance().enabled = false;
			m_sleepFadePanel.gameObject.SetActive(true);
			m_sleepFadePanel.alpha = 1.0f;
			Time.timeScale = 0.0f;
		}
		Log.PrintSystem("***** Exec SleepingObject() " + DateTime.Now);
		CharaManager.SleepObject();
		MapManager.SleepObject();
		SoundManager.SleepObject();
        AssetLoader.UnloadUnUsedAssetsNoLoading();
        System.GC.Collect();
        // スリープ状態に入る準備が完了
        sleepState = SleepState.Sleep;
		Log.PrintSystem("***** End SleepingObject() " + DateTime.Now);
	}
	public static void ResumeObject()
	{
        // Clears the pending request first. A resume is started only when the state is Sleeping or
        // Sleep, and the coroutine itself waits until Sleep is reached.
        s_this.m_NextSleepState = SleepState.None;
        if (sleepState == SleepState.None || sleepState == SleepState.Resuming)
        {
            return;
        }
        s_this.StartCoroutine(s_this.ResumingObject());
    }

    private IEnumerator ResumingObject()
	{
        Log.PrintSystem("***** Start ResumingObject() " + DateTime.Now);
        // スリープ状態を待つ
        while (sleepState != SleepState.Sleep) 
        {
            // While waiting for Sleep, gives up if the state falls back to None or Resuming, or if
            // a new sleep request arrives through nextSleepState.
            if (sleepState == SleepState.None || sleepState == SleepState.Resuming)
            {
                yield break;
            }
            if (nextSleepState == SleepState.Sleep)
            {
                yield break;
            }
            yield return null;
		}
		// スリープ状態解除開始
		sleepState = SleepState.Resuming;

		bool bStopTime = false;
		// If the fade panel is already showing, it is kept opaque and time is frozen during the
		// resume work. bStopTime records this, so timeScale is restored to 1 only on that path.
		if (m_sleepFadePanel != null && m_sleepFadePanel.gameObject.activeInHierarchy)
		{
			m_sleepFadePanel.gameObject.SetActive(true);
			m_sleepFadePanel.alpha = 1.0f;
			Time.timeScale = 0.0f;
			bStopTime = true;
		}
		// yield return null still advances frames while timeScale is 0, so these ten frames pass
		// even with time frozen.
		for (int i = 0; i < 10; ++i)
		{
			// １０フレーム待つ
			yield return null;
		}
		Log.PrintSystem("***** Exec ResumingObject() " + DateTime.Now);
		NowLoading.Show(false);
        CharaManager.ResumeObject();
		MapManager.ResumeObject();
		SoundManager.ResumeObject();
        yield return null;
        // CharaのRS復帰を待つ
        while (AssetLoader.IsNowLoading() || AssetLoader.GetLoadNum(false) > 0)
        {
            yield return null;
        }
        AssetLoader.UnloadUnUsedAssetsNoLoading();
		if (bStopTime)
		{
			Time.timeScale = 1.0f;
		}

        if (m_sleepFadePanel != null && m_sleepFadePanel.gameObject.activeInHierarchy)
        {
            InputTouch.GetInstance().enabled = true;
			// Fades out at 5 alpha per second of deltaTime, so from 1 it takes about 0.2 s. The
			// fade stops early if a new sleep request arrives, and the panel is then hidden.
			while (m_sleepFadePanel.alpha > 0.0f && nextSleepState == SleepState.None)
            {
                float alpha = m_sleepFadePanel.alpha;
                alpha -= Time.deltaTime * 5.0f;
                if (alpha <= 0.0f)
                {
                    m_sleepFadePanel.alpha = 0.0f;
					m_sleepFadePanel.alpha = alpha;
					break;
                }
                m_sleepFadePanel.alpha = alpha;
				yield return null;
            }
            m_sleepFadePanel.gameObject.SetActive(false);
        }
		// Back to the awake state, after which the loading display shown at the start of the
		// resume work is hidden.
		sleepState = SleepState.None;
		NowLoading.Hide(false);
		Log.PrintSystem("***** End ResumingObject() " + DateTime.Now);
	}
	private IEnumerator SleepSoundObject()
	{
		float count = SoundManager.GetSleepFadeInitTime();
        SoundManager.InitSleepSoundVolume();
		while (count > 0.0f)
		{
			SoundManager.SetMasterVolume(SND_CATEGORY.BGM, SoundManager.GetSleepSoundVolume(0) * (count / SoundManager.GetSleepFadeInitTime()));
			SoundManager.SetMasterVolume(SND_CATEGORY.SE, SoundManager.GetSleepSoundVolume(1) * (count / SoundManager.GetSleepFadeInitTime()));
			count -= Time.deltaTime;
			yield return null;
		}
        SoundManager.SetMasterVolume(SND_CATEGORY.BGM, 0.0f);
        SoundManager.SetMasterVolume(SND_CATEGORY.SE, 0.0f);
        yield return null;
    }
    private IEnumerator ResumeSoundObject()
	{
        float count = SoundManager.GetSleepFadeInitTime();
        while (count > 0.0f)
        {
			SoundManager.SetMasterVolume(SND_CATEGORY.BGM, SoundManager.GetSleepSoundVolume(0) * (1.0f - count / SoundManager.GetSleepFadeInitTime()));
			SoundManager.SetMasterVolume(SND_CATEGORY.SE, SoundManager.GetSleepSoundVolume(1) * (1.0f - count / SoundManager.GetSleepFadeInitTime()));
			count -= Time.deltaTime;
			yield return null;
        }
        SoundManager.SetMasterVolume(SND_CATEGORY.BGM, SoundManager.GetSleepSoundVolume(0));
        SoundManager.SetMasterVolume(SND_CATEGORY.SE, SoundManager.GetSleepSoundVolume(1));
        yield return null;
    }

    /// <summary>
    /// アチーブメントを開放する
    /// </summary>
    /// <param name="_acievement_type">Acievement_type</param>
    /// <param name="_flag_name">管理用フラグ名</param>
    static public IEnumerator UnlockAchievement(GooglePlayUtility.Achievement _acievement_type, string _flag_name)
    {
        Log.PrintSystem("[Achievement]Begin : " + _acievement_type + " / " + _flag_name);

        // Ends without doing anything when the player is not signed in, or when the flag shows the
        // achievement was already recorded.
        if (!GooglePlayUtility.IsAuthenticated)
        {
            yield break;
        }

        // 既読なら処理終了
        if (PlayDataManager.FlagStatus.GetGlobalBitFlag(_flag_name, false))
        {
            yield break;
        }

        // アチーブメントを達成したことを管理用のフラグを立てる
        GooglePlayUtility.UnlockAchievement(_acievement_type, (bool success) =>
        {
            // The flag is set and saved only when the unlock succeeds, so a failed unlock is tried
            // again on the next call.
            if (success)
            {
                PlayDataManager.FlagStatus.SetGlobalBitFlag(_flag_name, true);
                PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, false);
            }
        });

        // Keeps the coroutine running until GooglePlayUtility is no longer busy, so a caller that
        // yields on it waits for the unlock request.
        while (GooglePlayUtility.IsBusy)
        {
            yield return null;
        }

        Log.PrintSystem("[Achievement]End");
    }
}
