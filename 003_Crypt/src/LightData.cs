/*
 * Holds one lighting setup for a map and pushes it into rendering: shader colours and a cube map
 * per material, global fog and ambient light, a filter texture on the scene UI, and bloom and
 * depth-of-field values on the main camera's WFPostEffect. Awake tags the object so the static
 * GetLightData can find it. Start sends the setup to characters and to the camera. Update rewrites
 * fog and ambient every frame, but resends post-effect values only when the camera, the graphics
 * config or the dirty flag changes. MapManager chooses which instance is active and forwards its
 * colours.
 */
using UnityEngine;

public class LightData : MonoBehaviour {
    [System.Serializable]
    public enum LightDataType {
        Default,
        Dungeon,
    }

    //public LightData's field:
    [SerializeField]
    private LightDataType lightType =  LightDataType.Default;
    [SerializeField]
    private Cubemap cubeMap;
    [SerializeField]
    private Color32 rimColor = new Color32(128, 128, 128, 128);
    [SerializeField]
    private Color32 hemiSkyColor = new Color32(92, 92, 92, 255);
    [SerializeField]
    private Color32 hemiGroundColor = new Color32(32, 32, 32, 255);

    [SerializeField]
    private Color32 charaShadowColor = new Color32(127, 127, 127, 255);

    [SerializeField]
    private bool m_enablePostEffectData = false;
    [SerializeField]
    private bool m_enableFog = false;
    [SerializeField]
    private bool m_enableDOF = false;
    [SerializeField]
    private bool m_enableBloom = true;
    [SerializeField]
    private WFPostEffect.CommonParamemter m_postEffectCommonParam = new WFPostEffect.CommonParamemter();
    [SerializeField]
    private WFPostEffect.BloomAndSoftFocusParameter m_bloomParam = new WFPostEffect.BloomAndSoftFocusParameter();
    [SerializeField]
    private WFPostEffect.DoFParameter m_DOFParam = new WFPostEffect.DoFParameter();
    /// <summary>
    /// Starts at the enum's default value, so the first Update marks the post effect dirty if the
    /// current config differs.
    /// </summary>
    private GDDSettingData.GraphicConfigType m_preGraphType;
    /// <summary>
    /// Dirty flag, cleared only by a successful UpdatePostEffect; a missing camera or WFPostEffect
    /// makes Update retry every frame.
    /// </summary>
    private bool m_update_post_eff = true;
    [SerializeField]
    private Color m_fogColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    [SerializeField]
    private float m_fogStart = 50.0f;
    [SerializeField]
    private float m_fogEnd = 100.0f;
    [SerializeField]
    private Color m_ambientLight = new Color(0.5f, 0.5f, 0.5f, 1.0f);

    [SerializeField]
    private Color m_OutputColorIntensity = new Color(0.5f, 0.5f, 0.5f, 0.5f);

    [SerializeField]
    private Texture m_texFilter = null;

    /// <summary>
    /// Camera that last received values from Update; a different Camera.main triggers a resend.
    /// </summary>
    private Camera m_postEffectCamera = null;
    private SceneUIScript m_sceneUI = null;

    //public LightData's property:
    public bool EnabledBloom {
        get { return m_enableBloom; }
        set { m_enableBloom = value; }
    }

    public bool EnabledDOF {
        get { return m_enableDOF; }
        set { m_enableDOF = value; }
    }
    public WFPostEffect.DoFParameter DOFParam {
        get { return m_DOFParam; }
    }

    public LightDataType LightType {
        get { return lightType; }
        set { lightType = value; }
    }

    public Color OutputColorIntensity { get { return m_OutputColorIntensity; } }

    public Color32 RimColor {
        get { return rimColor; }
        set { rimColor = value; }
    }

    //MonoBehaviour's method:
    void Awake() {
        gameObject.tag = "Light";
    }

    void Start() {
        // Each character under the global object gets this setup once, at start.
        GameObject g = GameManager.globalObject;
        if (g) {
            GameCharaLogic[] charaLst = g.GetComponentsInChildren<GameCharaLogic>();
            foreach (GameCharaLogic chara in charaLst) {
                chara.UpdateLight(this);
            }
        }

        g = SceneManager.Instance.gameObject;
        m_sceneUI = g.GetComponentInChildren<SceneUIScript>();

        UpdatePostEffect(Camera.main);
        // Bloom is on for any graphics config above Low, and the result is mirrored into
        // DebugParam.
        m_enableBloom = PlayDataManager.GraphicConfig > GDDSettingData.GraphicConfigType.Low;
        DebugParam.PostEffectEnableBloom = m_enableBloom;
    }

    void OnEnable() {
        // Makes Update resend post-effect values after re-enabling, for example when
        // MapManager.SetLightType switches to this instance.
        SetUpdateFlagPostEff();
    }

    void OnDisable() {
        UpdateFilterTexture(null);
    }

    void OnDestroy() {
        UpdateFilterTexture(null);
    }

    void Update() {
        if (m_preGraphType != PlayDataManager.GraphicConfig) {
            m_update_post_eff = true;
            m_preGraphType = PlayDataManager.GraphicConfig;
        }
        if (m_enablePostEffectData) {
            Camera cam = Camera.main;
            // The camera is recorded even when the send fails; the still-set flag keeps retries
            // going.
            if (cam != m_postEffectCamera ||  m_update_post_eff) {
                UpdatePostEffect(cam);
                m_postEffectCamera = cam;
            }
        }

        if (m_texFilter) {
            UpdateFilterTexture(m_texFilter);
        }

        // These settings are global and rewritten every frame, so the last active LightData to
        // update in a frame decides fog and ambient.
        UpdateFog();
        UpdateAmbient();
    }

    //LightData's public method:
    public void UpdateRenderer(GameObject _obj){
        Renderer[] rendererTable = _obj.GetComponentsInChildren<Renderer>();
        foreach( Renderer renderer in rendererTable){
            // Renderer.materials hands out per-renderer material instances, so only this object's
            // renderers change.
            foreach( Material mtr in renderer.materials ) {
                UpdateMaterial(mtr);
            }
        }

    }

    public void UpdateMaterial(Material _mat){
        _mat.SetTexture("_CubeTex", cubeMap);
        _mat.SetColor("_RimColor", rimColor);
        _mat.SetColor("_SkyColor", hemiSkyColor);
        _mat.SetColor("_GroundColor", hemiGroundColor);
        _mat.SetColor("_ShadowColor", charaShadowColor);
    }

    public bool UpdatePostEffect(Camera _cam) {
        if (_cam == null) {
            return false;
        }

        WFPostEffect post_effect = _cam.GetComponent<WFPostEffect>();
        if (post_effect == null) {
            return false;
        }

        //PostEffectParam ‚ٍ̍XV
        post_effect.CommonParam.blurSpread = m_postEffectCommonParam.blurSpread;

        m_enableBloom = PlayDataManager.GraphicConfig > GDDSettingData.GraphicConfigType.Low;
        post_effect.EnableBloom = m_enableBloom;

        post_effect.BloomParam.screenBlendMode = m_bloomParam.screenBlendMode;
        post_effect.BloomParam.bloomIntensity = m_bloomParam.bloomIntensity;
        post_effect.BloomParam.bloomThreshhold = m_bloomParam.bloomThreshhold;
        post_effect.BloomParam.bloomThreshholdColor = m_bloomParam.bloomThreshholdColor;
        post_effect.BloomParam.softFocusOffsets = m_bloomParam.softFocusOffsets;
        post_effect.BloomParam.softFocusIntensity = m_bloomParam.softFocusIntensity;

        post_effect.EnableDoF = m_enableDOF;

        post_effect.DoFParam.intensity = m_DOFParam.intensity;
        post_effect.DoFParam.focalSize = m_DOFParam.focalSize;
        post_effect.DoFParam.zOffset = m_DOFParam.zOffset;
        post_effect.DoFParam.aperture = m_DOFParam.aperture;
        post_effect.DoFParam.nearest = m_DOFParam.nearest;
        post_effect.DoFParam.near = m_DOFParam.near;
        post_effect.DoFParam.far = m_DOFParam.far;
        post_effect.DoFParam.farthest = m_DOFParam.farthest;
        post_effect.DoFParam.drawCoC = m_DOFParam.drawCoC;

        m_update_post_eff = false;
        return true;
    }

    public void SetUpdateFlagPostEff() {
        m_update_post_eff = true;
    }

    public bool UpdateFog() {
        RenderSettings.fog = m_enableFog;
        // With fog off, only the switch changes and earlier colour and distances stay in
        // RenderSettings; when on, linear fog rises from m_fogStart to full at m_fogEnd, 50 to 100
        // by default.
        if (m_enableFog) {
            RenderSettings.fogColor = m_fogColor;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogStartDistance = m_fogStart;
            RenderSettings.fogEndDistance = m_fogEnd;
        }
        return true;
    }

    public bool UpdateAmbient() {
        RenderSettings.ambientLight = m_ambientLight;
        return true;
    }

    public void UpdateFilterTexture() {
        UpdateFilterTexture(m_texFilter);
    }

    public void UpdateFilterTexture(Texture _tex) {
        if (m_sceneUI) {
            // A null texture clears the filter only when this instance owns it, so disabling one
            // light leaves another light's filter alone; a non-null texture always takes
            // ownership. Before Start has found the scene UI, nothing happens.
            if (_tex != null || m_sceneUI.FilterLightData == this ) {
                m_sceneUI.FilterLightData = this;
                m_sceneUI.SetFilterTexture(_tex);
            }
        }
    }

    //LightData's public static method:
    public static LightData GetLightData() {
        // With several active objects tagged Light, only one is returned.
        GameObject lightObj = GameObject.FindGameObjectWithTag("Light");
        return lightObj != null ? lightObj.GetComponent<LightData>() : null;
    }
}
