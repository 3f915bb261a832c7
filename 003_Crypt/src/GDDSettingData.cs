/*
 * Holds the user settings (age rating, BGM and SE volume, graphics quality and two system flags),
 * each kept in a Crypt wrapper object and exposed through a typed property that reads and writes
 * its Value. Save writes every setting under the "[SettingData]" base tag along with a version
 * string, and Load reads the same keys back through the same properties. Both push the base tag
 * first and pop it before returning, so the tag scope stays balanced for whatever SaveData call
 * follows.
 */
using Crypt;

//====================================================================================
/*!
  @brief	セーブデータ
*/
//====================================================================================
public class GDDSettingData
{
    //================================================================
    // 定数
    //================================================================

    //--------------------------------------------------------
    /*!
      @brief 設定独自のバージョン番号
    */
    //--------------------------------------------------------
    public static readonly string SETTING_SAVE_VERSION = "1.00";

    //--------------------------------------------------------
    /*!
      @brief 音量関係初期値
    */
    //--------------------------------------------------------
    public const float    SOUND_BGM_VOL_INIT = 1.0f; 
    public const float    SOUND_SE_VOL_INIT = 1.0f;

    //--------------------------------------------------------
    /*!
      @brief 年齢制限種別
    */
    //--------------------------------------------------------
    public enum AgeConfigType
    {
        /// <summary>
        /// None is the value held before any age choice is made, since the backing field starts at
        /// -1. The other members count up from 0 in declaration order, so Light is stored as 4.
        /// </summary>
        None = -1,
        Free = 0,   //!<全年齢
        HighSchool, //!<高校生以上 15歳以上
        School, //!<小学生以上  12歳以上 
        Kids,    //!<未就学児以上 
        Light,   //!<ライト (軽め) 
    }

    //--------------------------------------------------------
    /*!
      @brief 設定グラフィックの種類
    */
    //--------------------------------------------------------
    public enum GraphicConfigType
    {
        Low = 0,
        Middle,
        High,
    }
    
    //================================================================
    // 設定変数
    //================================================================

    private cint   c_age_config = new cint(-1);
    /// <summary>
    /// Converts between the enum and the stored int by plain casts, so the saved number is the
    /// member's underlying value; for example, School is kept as 2.
    /// </summary>
    public AgeConfigType AgeConfig
    {
        get { return (AgeConfigType)c_age_config.Value; }
        set { c_age_config.Value = (int)value; }
    }

    private cfloat c_sound_bgm_vol = new cfloat(SOUND_BGM_VOL_INIT);
    public  float SoundBGM_Vol
    {
        get { return c_sound_bgm_vol.Value; }
        set { c_sound_bgm_vol.Value = value; }
    }
    
    private cfloat c_sound_se_vol = new cfloat(SOUND_SE_VOL_INIT);
    public  float SoundSE_Vol
    {
        get { return c_sound_se_vol.Value; }
        set { c_sound_se_vol.Value = value; }
    }
    
    /// <summary>
    /// Graphics quality starts at High, which is stored as 2.
    /// </summary>
    private cint  c_graphic_config = new cint((int)GraphicConfigType.High);
    public GraphicConfigType GraphicConfig
    {
        get { return (GraphicConfigType)c_graphic_config.Value; }
        set { c_graphic_config.Value = (int)value; }
    }

    private cbool c_system_princess_word = new cbool(true);
    public  bool SysPrincessWord_Flag 
    {
        get { return c_system_princess_word.Value; }
        set { c_system_princess_word.Value = value; }
    }

    private cbool c_system_grand_boss_auto_res = new cbool(true);
    public bool SysGroundBossAutoRes_Flag
    {
        get { return c_system_grand_boss_auto_res.Value; }
        set { c_system_grand_boss_auto_res.Value = value; }
    }


    //================================================================
    /*!
      @brief コンストラクタ
    */
    //================================================================
    public GDDSettingData()
    {
        // Runs after the field initializers, so the volume and flag wrappers are created twice
        // during construction. Age and graphics keep their initializer values, -1 and High.
        Reset();
    }

    //================================================================
    /*!
      @brief リセット処理
    */
    //================================================================
    public void Reset()
    {
        // Each of these settings gets a new wrapper rather than an assignment to Value. Both
        // volumes go back to 1.0 and both flags to true.
        c_sound_bgm_vol         = new cfloat(SOUND_BGM_VOL_INIT);
        c_sound_se_vol          = new cfloat(SOUND_SE_VOL_INIT);
        c_system_princess_word  = new cbool(true);
        c_system_grand_boss_auto_res = new cbool(true);
    }

    //================================================================
    /*!
      @brief セーブ処理
    */
    //================================================================
    public void Save()
    {
        // Every key below is written relative to this base tag, and the PopBaseTag at the end must
        // pair with it.
        SaveData.PushBaseTag("[SettingData]");

        // 設定独自のバージョン番号
        SaveData.SaveValueString("[SettingSaveVersion]", SETTING_SAVE_VERSION);

        // 年齢設定
        SaveData.SaveValueInt("[AgeType]", (int)AgeConfig);

        // Enum settings are written as their int values. Each key string here must match the one
        // in Load exactly, or the value will not be found again.
        SaveData.SaveValueFloat("[Snd][BGM]", SoundBGM_Vol);
        SaveData.SaveValueFloat("[Snd][SE]", SoundSE_Vol);
        SaveData.SaveValueInt("[Sys][Graphic]", (int)GraphicConfig);

        SaveData.SaveValueBool("[Sys][PrincessWord]", SysPrincessWord_Flag);

        SaveData.SaveValueBool("[Sys][GBossRes]", SysGroundBossAutoRes_Flag);

        SaveData.PopBaseTag();

    }

    //================================================================
    /*!
      @brief ロード処理
    */
    //================================================================
    public void Load()
    {
        SaveData.PushBaseTag("[SettingData]");

        //--------------------------------------------------------
        // 設定独自のバージョン番号を確認
        // (存在しない場合はロードしない）
        //--------------------------------------------------------

        string settingSaveVersion = SaveData.LoadValueString("[SettingSaveVersion]");
        // Only the presence of the version string is checked, not its value. When it is missing,
        // every setting keeps its current value, and the tag is popped before the early return so
        // the earlier push stays balanced.
        if( string.IsNullOrEmpty(settingSaveVersion) ==  true )
        {
            SaveData.PopBaseTag();
            return;
        }

        // Loaded values are assigned through the properties, so they replace whatever the
        // constructor, Reset or earlier setters stored.
        AgeConfig = (AgeConfigType)SaveData.LoadValueInt("[AgeType]");

        SoundBGM_Vol = SaveData.LoadValueFloat("[Snd][BGM]");
        SoundSE_Vol = SaveData.LoadValueFloat("[Snd][SE]");
        GraphicConfig = (GraphicConfigType)SaveData.LoadValueInt("[Sys][Graphic]");

        SysPrincessWord_Flag = SaveData.LoadValueBool("[Sys][PrincessWord]");

        SysGroundBossAutoRes_Flag = SaveData.LoadValueBool("[Sys][GBossRes]");

        SaveData.PopBaseTag();
    }
}
