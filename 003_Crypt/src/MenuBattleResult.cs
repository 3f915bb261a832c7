/*
 * Plays the animated result screen for battles and other activities: experience gauges with
 * level-up telops, quest and bonus item reveals, dice choice buttons, and fame and popularity
 * gains with a town banner. Each public View method positions the telops and then starts a
 * coroutine on m_coroutiner, which Update steps every frame, so nothing advances while the object
 * is inactive. ViewGettingExp is the shared core: it reads current and next-level experience for
 * an ExpType, animates the gauge one level at a time while committing experience to the player
 * status, then waits for a touch and fades out. Callers poll IsEnd, and the Skip button sets
 * IsSkip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// メニュー バトルリザルト.
/// </summary>
public class MenuBattleResult : MonoBehaviour
{

	//----------------------------------------------
	[System.Serializable]
	public class LevelUpWindowParts
	{
		/// <summary>
		/// Inspector-assigned widgets for the character level-up window. BuildLevelUpMsg fills
		/// CharaName, CharaNameMsg and LevelNum, and ViewGettingExp uses Window's local position as
		/// the fallback spot for the touch-wait icon when m_next_icon_pos is zero.
		/// </summary>
		public UISprite					Window		= null;				///< 枠
		public UILabel					CharaName	= null;				///< キャラ名
		public UILabel					CharaNameMsg= null;				///< キャラ名文章
		public UILabel					LevelMsg	= null;				///< レベル文章
		public UILabel					LevelNum	= null;				///< レベル数
	}
	[System.Serializable]
	public class PickLevelUpWindowParts
	{
		/// <summary>
		/// Inspector-assigned widgets filled by BuildPickLevelUpMsg; PickSkillName and PickSkillMsg
		/// are laid side by side and centred as a pair.
		/// </summary>
		public UISprite					Window			= null;				///< 枠
		public UILabel					PickSkillName	= null;				///< 採取スキル名
		public UILabel					PickSkillMsg	= null;				///< 採取スキル名'の'
		public UILabel					PickLevelMsg	= null;				///< レベル文章
		public UILabel					PickLevelNum	= null;				///< レベル数
	}
	[System.Serializable]
	public class MakeLevelUpWindowParts
	{
		/// <summary>
		/// Inspector-assigned widgets filled by BuildMakeLevelUpMsg, with the same centring of the
		/// name label and the message label that follows it.
		/// </summary>
		public UISprite					Window			= null;				///< 枠
		public UILabel					MakeSkillName	= null;				///< 生成スキル名
		public UILabel					MakeSkillMsg	= null;				///< 生成スキル名'の'
		public UILabel					MakeLevelMsg	= null;				///< レベル文章
		public UILabel					MakeLevelNum	= null;				///< レベル数
	}
	[System.Serializable]
	public class LearnSkillWindowParts
	{
		public UISprite					Window						= null;	///< 枠
		public UILabel					SkillName					= null;	///< スキル名
		public UILabel					SkillNameFooter				= null;	///< スキル名文章
	}
	[System.Serializable]
	public class DropItemWindowParts
	{
		/// <summary>
		/// Msg receives the text built by the Build*DropItemMsg methods, and Window is stretched 32
		/// units vertically for each line beyond the first; Window's position also places the
		/// touch-wait icon in the drop coroutines.
		/// </summary>
		public UISprite					Window			= null;				///< 枠
		public UILabel					Msg				= null;				///< メッセージ
	}

	//----------------------------------------------
	[System.Serializable]
	public class BattleResultParameter
	{
		/// <summary>
		/// Durations in seconds. The inspector copy in m_param is never changed here; Awake clones
		/// it into m_param_work, and only that clone is zeroed by Skip.
		/// </summary>
		public float					SecLevelupWait		= 1.0f;			///< レベルアップ演出の待ち時間
		public float					SecFadeinWindow		= 0.3f;			///< フェードイン処理時間
		public float					SecFadeoutWindow	= 0.3f;			///< フェードアウト処理時間
		public float					SecGaugeMove		= 1.0f;			///< 経験値ゲージの変動時間

		/// <summary>
		/// Copy constructor used by Awake, so a later Skip call changes the working copy and leaves
		/// the inspector values intact for the next Copy.
		/// </summary>
		public BattleResultParameter(BattleResultParameter _source){ Copy(_source); }
		public void Copy(BattleResultParameter _source)
		{
			SecLevelupWait		= _source.SecLevelupWait;
			SecFadeinWindow		= _source.SecFadeinWindow;
			SecFadeoutWindow	= _source.SecFadeoutWindow;
			SecGaugeMove		= _source.SecGaugeMove;
		}
		/// <summary>
		/// SecFadeinWindow is left as it is. The gauge animations read m_param_work.SecGaugeMove,
		/// so after Skip they are started with a zero duration and land at their end value at once.
		/// </summary>
		public void Skip()
		{
			SecLevelupWait		= 0.0f;
			SecFadeoutWindow	= 0.0f;
			SecGaugeMove		= 0.0f;
		}
	}


	//----------------------------------------------
	public const string EFFECT_CLACKER = "eo002400";						// クラッカーのエフェクト名
	/// <summary>
	/// Prefab resource for the drop telop. ViewBattleResult loads it explicitly, the drop
	/// coroutines wait for it to finish loading, and m_TelopDropItem is created from it on first
	/// use.
	/// </summary>
	private const string BATTLE_RESULT_TELOP = "MenuBattleResultTelop";		// テロップResource名

	/// <summary>
	/// Sprite names handed to MenuSlideInOut.SetUISprite to choose which banner art the drop telop
	/// slides in with.
	/// </summary>
	private const string TELOP_SPLITE_NAME_QUEST = "telop_questdrop";
	private const string TELOP_SPLITE_NAME_COURSE_CLEAR = "telop_courseclear";
	private const string TELOP_SPLITE_NAME_RANK_CLEAR = "telop_rankclear";

	/// <summary>
	/// Prefab resource for this whole screen, loaded and instantiated by ShowFameResult.
	/// </summary>
	public const string RES_BATTLE_RESULT_NAME = "MenuBattleResult";

	/// <summary>
	/// Prefab resources created on demand: the bag that lays out and stores drop icons, and the
	/// touch-wait arrow shown under the drop window.
	/// </summary>
	private const string RES_PRIZE_IN_BAG = "PrizeInBag";
	private const string RES_NEXT_ICON = "NextIcon";

	private const int SE_ID_LEVELUP		= 30285;	// レベルアップSE
	private const int SE_ID_EXP_COUNT	= 30190;	// 経験値加算中SE
	private const int SE_ID_RESULT_EXP	= 30191;	// 経験値加算SE
	private const int SE_ID_DROP_TELOP	= 20212;	// ドロップテロップSE


	/// <summary>
	/// The gathering members occupy 1 to 4 and the crafting members 5 to 8 so that subtracting
	/// Picking_Bgn or Make_Bgn yields a zero-based index; for example Mine (2) minus Picking_Bgn
	/// (1) gives 1 and Alchemy (6) minus Make_Bgn (5) gives 1. Range checks use the _Bgn and _End
	/// aliases, so a new member inside a range needs the matching _End moved as well.
	/// </summary>
	public enum ExpType
	{
		Normal = 0,

		Picking_Bgn = 1,
		Cut = Picking_Bgn,		///< 採取：伐採
		Mine = 2,				///< 採取：採掘
		Dig = 3,				///< 採取：発掘
		MagicShine = 4,			///< 採取：魔力採取
		Picking_End = MagicShine,
		
		Make_Bgn = 5,
		Smithy = Make_Bgn,		///< 生成：鍛冶
		Alchemy = 6,			///< 生成：錬金
		Craft = 7,				///< 生成：細工
		Magic = 8,				///< 生成：魔法
		Make_End = Magic,
		
		Fame = 9,				///< 名声
	}

	/// <summary>
	/// Template instantiated once per ViewGettingExp run to wait for the player's touch before the
	/// fade-out.
	/// </summary>
	[SerializeField] protected MenuNextIcon				m_MenuNextIcon			= null;
	/// <summary>
	/// Root of the experience display: SetupExp shows it, ViewItemResult moves it vertically,
	/// ViewPrincessLevelUp hides it, the exp flow fades it out, and its parent hosts the lazily
	/// created drop telop.
	/// </summary>
	[SerializeField] protected GameObject				m_ExpNull				= null;
	/// <summary>
	/// Screen position of the touch-wait icon. Vector3.zero means fall back to the level-up
	/// window's position; ViewBarResult, ViewItemResult and ViewFameResult set it, while the
	/// battle, picking and make entry points leave whatever value it already has.
	/// </summary>
	protected Vector3				m_next_icon_pos			= Vector3.zero;
	//----------------------------------------------
	[SerializeField] protected UILabelGradation			m_TelopBonus		= null;	///< ボーナステロップ
	[SerializeField] protected MenuCommonNumber			m_NumberExpGot		= null;	///< 取得経験値
	[SerializeField] protected GameObject				m_ParentExpGot		= null;
	/// <summary>
	/// The gauge's local x scale is the fill: Awake records the full width and UpdateExpGauge
	/// tweens the scale to width × current / required.
	/// </summary>
	[SerializeField] protected GameObject				m_ExpGauge			= null;	///< 経験値ゲージ
	[SerializeField] protected MenuCommonNumber			m_NumberExpNow		= null;	///< 今回も経験値
	[SerializeField] protected MenuCommonNumber			m_NumberExpMax		= null;	///< レベルアップ経験値
	/// <summary>
	/// Both telops are repositioned by the View methods through their TweenPosition from/to values
	/// and replayed by ViewTelop.
	/// </summary>
	[SerializeField] protected GameObject				m_TelopLevelUp		= null;	///< レベルアップ テロップ
	[SerializeField] protected GameObject				m_TelopLevelType	= null;	///< タイプ ラベル
	[SerializeField] protected GameObject				m_IconLevelType		= null;	///< タイプ アイコン
	[SerializeField] protected GameObject				m_LabelLevelType	= null;	///< タイプ 名前付きでの表示用
	[SerializeField] protected GameObject				m_WindowLevelUp		= null;	///< レベルアップ 枠
	[SerializeField] protected GameObject				m_WindowPickLevelUp	= null;	///< 採取レベルアップ 枠
	[SerializeField] protected GameObject				m_WindowMakeLevelUp	= null;	///< 生成レベルアップ 枠
	[SerializeField] protected LevelUpWindowParts		m_WindowLevelUpParts		= null;
	[SerializeField] protected PickLevelUpWindowParts	m_WindowPickLevelUpParts	= null;
	[SerializeField] protected MakeLevelUpWindowParts	m_WindowMakeLevelUpParts	= null;

	/// <summary>
	/// Template passed to ResultSkillTipPopup.PlayStatusPopup when a gathering, crafting or fame
	/// level rises; job level-ups do not spawn it.
	/// </summary>
	[SerializeField] protected ResultSkillTipPopup		m_TemplateSkillTipPop		= null;
	//----------------------------------------------
	[SerializeField] protected GameObject					m_TelopDropItem			= null;		///< クエスト ドロップ品 テロップ
	[SerializeField] protected GameObject					m_WindowDropItem		= null;		///< クエスト ドロップ品 枠
	[SerializeField] protected DropItemWindowParts			m_WindowDropItemParts	= null;
	//----------------------------------------------
	[SerializeField] protected BattleResultParameter		m_param				= null;		///< バトルリザルト演出用パラメータ
	//----------------------------------------------
	[SerializeField] protected GameObject					m_BtnSkip			= null;		///< Skipボタン有効化：リザルトまで飛ぶ
    /// <summary>
    /// Container for the dice buttons. When it is unassigned the buttons are neither shown nor
    /// hidden, yet ViewBattleResult still waits for a dice choice.
    /// </summary>
    [SerializeField]
    protected GameObject                m_BtnDiceNull = null;


    /// <summary>
    /// Guaranteed-rarity buttons, made visible only when the player's lucky power is at maximum.
    /// </summary>
    [SerializeField] protected GameObject   m_BtnSuperGetSRare;
    [SerializeField] protected GameObject   m_BtnSuperGetNRare;

    /// <summary>
    /// Start stores each button's local position as its PushPos.
    /// </summary>
    [SerializeField]
    protected MenuCommonButton  m_CmnBtnPlayDice;
    [SerializeField]
    protected MenuCommonButton  m_CmnBtnSkipDice;

    //----------------------------------------------
    [SerializeField] protected GameObject					m_BannerObject		= null;		///< 名声用：バナー用パネル
	[SerializeField] protected GameObject					m_PopularGaugeObject	= null;		///< 名声　：人気度パネル
	[SerializeField] protected GameObject					m_PopularMeter		= null;		///< 名声　：人気度ゲージ
	[SerializeField] protected UIPanel						m_BackPanel			= null;		///< 演出用UI背景枠
	//----------------------------------------------
	protected bool						m_is_end				= false;		///< 演出終了フラグ
	/// <summary>
	/// Raised by the Skip button and cleared only by Reset; every wait in this class that checks
	/// IsSkip ends early once it is set.
	/// </summary>
	protected bool						m_is_skip				= false;		///< Skipフラグ
	/// <summary>
	/// Raised on the first level-up and not cleared by Reset, so it stays true for later runs on
	/// the same instance and keeps the level-up telop fade-out active.
	/// </summary>
	protected bool						m_is_lvup				= false;		///< レベルアップフラグ
	/// <summary>
	/// Set by the dice button handlers or by a "yes" in the guaranteed-get dialog; ViewBattleResult
	/// loops until it is true.
	/// </summary>
	protected bool                      m_is_decided_dice_type  = false;        ///< ダイス再生
	/// <summary>
	/// Raised after the touch-wait icon in ViewGettingExp; the fame banner stays visible until then
	/// and fades out afterwards.
	/// </summary>
	protected bool						m_finalize_flag			= false;		///< 名声でバナー表示している間ウェイトさせるフラグ
	//----------------------------------------------
	protected Coroutiner				m_coroutiner			= null;		///< コルーチン管理
	/// <summary>
	/// Full-scale x of the exp gauge captured in Awake, before any tween changes the scale.
	/// </summary>
	protected float						m_exp_gauge_width		= 0.0f;			///< 経験値の横幅
	/// <summary>
	/// Full-scale size of the popularity meter captured in Awake; the width scales the fill and the
	/// height is kept for every tween.
	/// </summary>
	protected float						m_popular_gauge_width	= 0.0f;			///< 人気度の横幅
	protected float						m_popular_gauge_height	= 0.0f;			///< 人気度の高さ
	/// <summary>
	/// Working copy of m_param that Skip zeroes; refreshed from m_param at the start of every
	/// ViewGettingExp.
	/// </summary>
	protected BattleResultParameter		m_param_work			= null;			///< 実際使用するパラメータ
	/// <summary>
	/// While true, Update plays the counting sound every frame in which the gauge's TweenScale is
	/// enabled. SetupExp clears it so the silent initial placement of the gauge makes no sound.
	/// </summary>
	protected bool                      m_is_add_exp            = false;        ///< 経験値増加フラグ

    //--------------------------------------------------
    protected DropDiceManager.PlayType  m_dice_state;
    public DropDiceManager.PlayType DicePlayType
    {
        get
        {
            return m_dice_state;
        }
    }

    //----------------------------------------------
    public  uint    BonusType { get; set; }

    private int m_exp;
    public int EXP
    {
        set
        {
            m_exp = value;
        }
    }

    /// <summary>
    /// Polled by callers such as ShowFameResult to know when the current result flow has finished.
    /// </summary>
    public bool IsEnd
    {
        get
        {
            return m_is_end;
        }
    }

    /// <summary>
    /// Read by every skippable wait in this class, not only by the gauge loops.
    /// </summary>
    public bool IsSkip
    {
        get
        {
            return m_is_skip;
        }
    }

    /// <summary>
    /// True once any level-up has occurred on this instance.
    /// </summary>
    public bool IsLvUp
    {
        get
        {
            return m_is_lvup;
        }
    }

    //----------------------------------------------
    public  System.Action   OnPreDice { get; set; }
    /// <summary>
    /// Invoked by ViewTelop each time a telop with a TweenPosition is replayed, which includes the
    /// exp bonus telop as well as the level-up telops.
    /// </summary>
    public  System.Action   OnShowLvUpTelop { get; set; }
    /// <summary>
    /// Gate for the dice and guaranteed-get buttons: when set and returning false the click is
    /// ignored; when null every click is accepted.
    /// </summary>
    public  System.Func< bool > CanNextButton { get; set; }

    // -------------------------------------------
    protected bool                      m_is_limited_battle;

    //--------------------------------------------------
    void Awake()
	{
		// Scales are read here, before any tween runs, so they represent the full-size gauge and
		// meter.
		if(m_ExpGauge)
		{
			m_exp_gauge_width = m_ExpGauge.transform.localScale.x;
		}
		if(m_PopularMeter != null)
		{
			m_popular_gauge_width	= m_PopularMeter.transform.localScale.x;
			m_popular_gauge_height	= m_PopularMeter.transform.localScale.y;
		}
		// Cloned so that Skip mutates only the working copy.
		m_param_work = new BattleResultParameter(m_param);
		m_coroutiner = new Coroutiner();
		FontSetup.RebuildFont(gameObject);
        // Starts hidden; since Update and therefore the coroutiner only run while active, a caller
        // must activate the object (as ShowFameResult does) before a View method makes progress.
        gameObject.SetActive(false);
	}

    void Start()
    {
        // Records the buttons' current local positions as their PushPos.
        m_CmnBtnPlayDice.PushPos = m_CmnBtnPlayDice.transform.localPosition;
        m_CmnBtnSkipDice.PushPos = m_CmnBtnSkipDice.transform.localPosition;
    }

    //--------------------------------------------------
    /// <summary>
    /// TweenAlphaのコールバック関数 経験値を振る
    /// </summary>
    void OnFinishedFadeinExp()
	{
		// Callback from a TweenAlpha: replays the pop-in animation of the obtained-exp number
		// using the value SetupExp already placed in it.
		if(!m_NumberExpGot){ return; }
		PopupNumber(m_NumberExpGot, m_NumberExpGot.Number);
	}
    /// <summary>通常Dice再生ボタンのハンドルメソッド</summary>
    void OnBtnPlayDiceClick()
    {
        // Picking normal play marks the choice as decided, which releases the wait loop in
        // ViewBattleResult_Coroutine.
        if( CanNextButton != null && CanNextButton.Invoke() == false )
            return;
        m_dice_state = DropDiceManager.PlayType.Normal;
        m_is_decided_dice_type = true;
    }
    /// <summary>Dice再生スキップボタンのハンドルメソッド</summary>
    void OnBtnDontPlayDiceClick()
    {
        if( CanNextButton != null && CanNextButton.Invoke() == false )
            return;
        // Chooses not to watch the dice; ViewBattleResult then ends without waiting for the dice
        // simulation.
        m_dice_state = DropDiceManager.PlayType.Skip_Tsudura;
        m_is_decided_dice_type = true;

    }
    /// <summary>SRare確定取得ボタンのハンドルメソッド</summary>
    void OnBtnSuperGetSRareClick()
    {
        if( CanNextButton != null && CanNextButton.Invoke() == false )
            return;
        // Both guaranteed-get handlers route through a confirmation dialog instead of setting the
        // dice state directly.
        ShowSuperGetDialog(DropDiceManager.PlayType.Skip_SRare);
    }

    /// <summary>Rare確定取得ボタンのハンドルメソッド</summary>
    void OnBtnSuperGetRareClick()
    {
        if( CanNextButton != null && CanNextButton.Invoke() == false )
            return;
        ShowSuperGetDialog(DropDiceManager.PlayType.Skip_NRare);
    }

    /// <summary>
    /// レア度をダイアログで表示する
    /// </summary>
    void ShowSuperGetDialog( DropDiceManager.PlayType _play_type )
    {
        // In a limited battle only a message window appears; the dice state is untouched, so the
        // battle result keeps waiting for another choice.
        if(m_is_limited_battle){
            MenuCommonUI.ShowWindow(
                MenuCommonUI.WindowType.Common, 
                GameDataManager.SystemText.SearchTextString("battle_result_msg_super_get_disable"), 
                null );
        }else{
            var param   = new MenuCommonUI.WindowParam();
            // Darkens the background behind the yes/no window.
            param.on_create_window = (x)=>{
                ((MenuYesNoWindow)x).IsUseBackDark = true;
            };

            param.on_replace_tag = (x, y)=>{
                // The rarity text uses index 1 for the SRare choice and 0 otherwise, while the
                // reward table lookup below uses the opposite order: element 0 for SRare and
                // element 1 for NRare, so ElementList needs at least two entries.
                int index = ( _play_type == DropDiceManager.PlayType.Skip_SRare ) ? 1 : 0;
                string rare_text = GameDataManager.SystemText.SearchTextString("itm_sta_rare", index );
                y.AddReplace("<RARE>", rare_text );

                // Stays empty when no MenuCommonItemTable exists in the scene, in which case
                // <ITEM> is replaced with an empty string.
                string item_name    = string.Empty;
                MenuCommonItemTable menu = GameObject.FindObjectOfType<MenuCommonItemTable>();
                if( menu != null ){

                    int                   item_index   = ( _play_type == DropDiceManager.PlayType.Skip_SRare ) ? 0 : 1;
                    MenuCommonItemTable.Element  element      = menu.ElementList[ item_index ];
                    if( element != null ){
                        // Builds the item name, the literal <NUM> tag and the count as one string
                        // for the <ITEM> placeholder.
                        item_name  = MenuUtil.GetMenuItemName( GameDataManager.ItemConfig.SearchAll( element.m_item_id ) )
                                    + "<NUM>" + element.m_item_num.ToString();
                    }
                }

                y.AddReplace("<ITEM>", item_name );
            };
            // The result object is cast to bool; "yes" commits the chosen dice mode, releases the
            // wait loop and spends the lucky power by setting it to 0, while "no" changes nothing
            // and the screen keeps waiting.
            param.on_result = (x)=>{
                if( (bool)x )
                {
                    m_dice_state            = _play_type;
                    m_is_decided_dice_type  = true;

                    //---
                    PlayDataManager.PlayerData.LuckyPower   = 0;
                }
            };

            MenuCommonUI.ShowWindow(
                MenuCommonUI.WindowType.YesNo, 
                GameDataManager.SystemText.SearchTextString("battle_result_msg_super_get"),
                param );
        }
    }


    /// <summary>
    /// Skipボタン押下時のハンドルメソッド.
    /// </summary>
    void OnSkipButtonClick()
	{
		// Besides raising the flag, zeroes the working gauge and wait durations so the gauge
		// animations still to be started finish instantly.
		m_is_skip = true;
		m_param_work.Skip();
	}
    /// <summary>
    /// The Coroutiner's completion callback also sets m_is_end, in addition to the coroutine's own
    /// final assignment.
    /// </summary>
    public void ViewBattleResult(int _get_exp, BattleManager.QuestDropItem[] _item_id_array, BattleManager.GrandBossItem _grand_boss_item, BattleManager.BonusDropItem _bonus_drop_item, bool _is_limited_battle)
	{
		m_coroutiner.Start(ViewBattleResult_Coroutine(_get_exp, _item_id_array, _grand_boss_item, _bonus_drop_item, _is_limited_battle), ()=>{ m_is_end = true; });
	}
    private IEnumerator ViewBattleResult_Coroutine(int _get_exp, BattleManager.QuestDropItem[] _item_id_array, BattleManager.GrandBossItem _grand_boss_item, BattleManager.BonusDropItem _bonus_drop_item, bool _is_limited_battle)
	{
		m_is_end = false;
		m_is_limited_battle = _is_limited_battle;

		// In dungeon battles the gained experience is also added to the dungeon's running total
		// before the animation starts.
		if(BattleManager.GetBattleType() == BattleManager.BTL_TYPE.DUNGEON)
		{
			PlayDataManager.DungeonStatus.DungeonResult.TotalExp += (uint)_get_exp;
		}
		{
			// The telop resource is loaded when any drop or bonus may be shown and removed below
			// under the same condition; the drop coroutines wait for it to finish loading.
			if( _item_id_array != null || _bonus_drop_item != null )
			{
				//BATTLE_RESULT_TELOP: Processingのマニフェスト走査データに載らないので明示的にロードする
				MenuResourceManager.LoadResource(BATTLE_RESULT_TELOP, 0);
			}
			//----------------------------------------------
			ResultInfo info = new ResultInfo();
			info.get_exp = _get_exp;
			info.is_battle = true;
			// Experience comes first, as job experience for the current job (ExpType.Normal with
			// JOB.NONE).
			yield return m_coroutiner.StartChild(ViewGettingExp(info));
		}
		// ドロップ
		if(_item_id_array != null)
		{
			// Quest drops are revealed one quest entry at a time before any bonus rewards.
			yield return m_coroutiner.StartChild(ViewDropItem_Coroutine(_item_id_array));
		}
		if(_bonus_drop_item != null)
		{
			//コースクリア報酬
			if(_bonus_drop_item.CourceClearBonus != null)
			{
				// Course clear and rank clear bonuses each get their own telop sprite and message
				// text id.
				yield return m_coroutiner.StartChild(ViewBonusDropItem_Coroutine(_bonus_drop_item.CourceClearBonus, TELOP_SPLITE_NAME_COURSE_CLEAR, "battle_result_msg_cource_clear_drop"));
			}
			//ランククリア報酬
			if(_bonus_drop_item.RankClearBonus != null)
			{
				yield return m_coroutiner.StartChild(ViewBonusDropItem_Coroutine(_bonus_drop_item.RankClearBonus, TELOP_SPLITE_NAME_RANK_CLEAR, "battle_result_msg_rank_clear_drop"));
			}
		}
		if(_item_id_array != null || _bonus_drop_item != null) {
			MenuResourceManager.RemoveResource(BATTLE_RESULT_TELOP);
		}

        //----------------------------------------------------
        if( OnPreDice != null )
            OnPreDice();

        //------------------
        // ダイスボタンを表示して、ダイスボタンの押下を待つ
        if( m_BtnDiceNull )
        {
            // The guaranteed-get buttons are shown only while the player's lucky power is at
            // maximum.
            m_BtnDiceNull.SetActive( true );

            //---
            bool is_show_super_get_btn = PlayDataManager.PlayerData.IsLuckyPowerMax;
            m_BtnSuperGetSRare.SetActive( is_show_super_get_btn );
            m_BtnSuperGetNRare.SetActive( is_show_super_get_btn );
        }

        // The dice tutorial text, if any, finishes before the wait for a choice begins.
        yield return m_coroutiner.StartChild(MenuTutorial.ShowTutorialText_Coroutine(MenuTutorial.MESSAGE_TYPE.DICE_TBOX_SELECT));
        // UI control is re-enabled every frame while waiting so the dice buttons stay clickable
        // even if something else disables input.
        while( m_is_decided_dice_type == false )
        {
            if( GameManager.IsEnableUIControl() == false )
                GameManager.EnableUIControl();

            yield return null;
        }


        if( m_BtnDiceNull )
        {
            m_BtnDiceNull.SetActive( false );
        }
        // Only normal dice play waits for the dice simulation; every skip mode ends the result at
        // once.
        if( m_dice_state == DropDiceManager.PlayType.Normal )
        {
            yield return m_coroutiner.StartChild( WaitDiceSimulation() );
        }

        m_is_end = true;
	}
    /// <summary>
    /// Returns at once when no simulation exists or it is not playing dice; otherwise waits until
    /// the simulation reports its end.
    /// </summary>
    IEnumerator WaitDiceSimulation() {
        while( DropDiceSimulation.GetSimulation() != null
            && DropDiceSimulation.GetSimulation().IsPlayDice == true
            && DropDiceSimulation.GetSimulation().IsSimulationEnd() == false )
        {
            yield return null;
        }

    }


    /// <summary>
    /// Job result variant: moves the obtained-exp block to _exp_got_y and shifts both telop tweens
    /// so their end points sit at the given height. For example, with from.y -100, to.y 0 and
    /// _lvup_telop_y -200, the tween becomes from -300 to -200, keeping its 100-unit travel.
    /// </summary>
    public void ViewBarResult(int _get_exp, GameDataCommon.JOB _job_id, float _exp_got_y, float _lvup_telop_y, Vector3 _next_icon_pos)
	{
		Vector3 pos = m_ParentExpGot.transform.localPosition;
		pos.y = _exp_got_y;
		m_ParentExpGot.transform.localPosition = pos;

		TweenPosition tween_pos = m_TelopLevelUp.GetComponent<TweenPosition>();
		// レベルアップテロップ
		if(tween_pos)
		{
			float diff = tween_pos.to.y - tween_pos.from.y;
			pos = tween_pos.from;
			pos.y = _lvup_telop_y - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = _lvup_telop_y;
			tween_pos.to = pos;
		}
		tween_pos = m_TelopLevelType.GetComponent<TweenPosition>();
		// レベルアップタイプテロップ
		if(tween_pos)
		{
			float diff = tween_pos.to.y - tween_pos.from.y;
			// The type telop lands 115 units below the level-up telop; continuing the example, it
			// tweens from -415 to -315.
			float telopY = _lvup_telop_y - 115;
			pos = tween_pos.from;
			pos.y = telopY - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = telopY;
			tween_pos.to = pos;
		}

		//----------------------------------------------
		m_next_icon_pos = _next_icon_pos;
		//----------------------------------------------
		m_coroutiner.Start(ViewBarResult_Coroutine(_get_exp, _job_id), ()=>{ m_is_end = true; });
	}
    /// <summary>
    /// Shows job experience for _job; is_battle is set false here, unlike the battle flow.
    /// </summary>
    private IEnumerator ViewBarResult_Coroutine(int _get_exp, GameDataCommon.JOB _job_id)
	{
		m_is_end = false;
		//----------------------------------------------
		ResultInfo info = new ResultInfo();
		info.get_exp = _get_exp;
		info.is_battle = false;
		yield return m_coroutiner.StartChild(ViewGettingExp(info, ExpType.Normal, _job_id));
		//----------------------------------------------
		m_is_end = true;
	}


    /// <summary>
    /// Starts the gathering or crafting exp flow; the caller passes an ExpType within the matching
    /// range.
    /// </summary>
    public void ViewPickingResult(int _get_exp, ExpType _exp_type)
	{
		m_coroutiner.Start(ViewPickingResult_Coroutine(_get_exp, _exp_type), ()=>{ m_is_end = true; });
	}
    private IEnumerator ViewPickingResult_Coroutine(int _get_exp, ExpType _exp_type)
	{
		m_is_end = false;
		//----------------------------------------------
		ResultInfo info = new ResultInfo();
		info.get_exp = _get_exp;
		yield return m_coroutiner.StartChild(ViewGettingExp(info, _exp_type));
		//----------------------------------------------
		m_is_end = true;
	}


    /// <summary>
    /// Clears only the end and skip flags; level-up, dice, finalize and working-parameter state are
    /// kept.
    /// </summary>
    public void Reset()
	{
		m_is_end	= false;
		m_is_skip	= false;
	}


    /// <summary>
    /// Same telop repositioning as ViewBarResult but without setting m_next_icon_pos, so the icon
    /// position comes from earlier calls or the level-up window.
    /// </summary>
    public void ViewMakeResult(int _get_exp, ExpType _exp_type, float _exp_got_y, float _lvup_telop_y)
	{
		Vector3 pos = m_ParentExpGot.transform.localPosition;
		pos.y = _exp_got_y;
		m_ParentExpGot.transform.localPosition = pos;

		TweenPosition tween_pos = m_TelopLevelUp.GetComponent<TweenPosition>();
		// レベルアップテロップ
		if(tween_pos)
		{
			float diff = tween_pos.to.y - tween_pos.from.y;
			pos = tween_pos.from;
			pos.y = _lvup_telop_y - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = _lvup_telop_y;
			tween_pos.to = pos;
		}
		tween_pos = m_TelopLevelType.GetComponent<TweenPosition>();
		// レベルアップタイプテロップ
		if(tween_pos)
		{
			float diff = tween_pos.to.y - tween_pos.from.y;
			float telopY = _lvup_telop_y - 115;
			pos = tween_pos.from;
			pos.y = telopY - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = telopY;
			tween_pos.to = pos;
		}
		//----------------------------------------------
		m_coroutiner.Start(ViewMakeResult_Coroutine(_get_exp, _exp_type), ()=>{ m_is_end = true; });
	}
    private IEnumerator ViewMakeResult_Coroutine(int _get_exp, ExpType _exp_type)
	{
		m_is_end = false;
		//----------------------------------------------
		ResultInfo info = new ResultInfo();
		info.get_exp = _get_exp;
		yield return m_coroutiner.StartChild(ViewGettingExp(info, _exp_type));
		//----------------------------------------------
		m_is_end = true;
	}


    /// <summary>
    /// Like ViewBarResult but also moves m_ExpNull to the vertical offset _exp_offset; it reuses
    /// ViewBarResult_Coroutine, so it shows job experience.
    /// </summary>
    public void ViewItemResult(int _get_exp, GameDataCommon.JOB _job_id, float _exp_got_y, float _lvup_telop_y, float _exp_offset, Vector3 _next_icon_pos)
	{
		Vector3 pos = m_ParentExpGot.transform.localPosition;
		pos.y = _exp_got_y;
		m_ParentExpGot.transform.localPosition = pos;
		m_ExpNull.transform.localPosition = new Vector3( m_ExpNull.transform.localPosition.x ,_exp_offset , m_ExpNull.transform.localPosition.z);

		TweenPosition tween_pos = m_TelopLevelUp.GetComponent<TweenPosition>();
		// レベルアップテロップ
		if(tween_pos)
		{
			float diff = tween_pos.to.y - tween_pos.from.y;
			pos = tween_pos.from;
			pos.y = _lvup_telop_y - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = _lvup_telop_y;
			tween_pos.to = pos;
		}
		tween_pos = m_TelopLevelType.GetComponent<TweenPosition>();
		// レベルアップタイプテロップ
		if(tween_pos)
		{
			float diff = tween_pos.to.y - tween_pos.from.y;
			float telopY = _lvup_telop_y - 115;
			pos = tween_pos.from;
			pos.y = telopY - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = telopY;
			tween_pos.to = pos;
		}

		//----------------------------------------------
		m_next_icon_pos = _next_icon_pos;
		//----------------------------------------------
		m_coroutiner.Start(ViewBarResult_Coroutine(_get_exp, _job_id), ()=>{ m_is_end = true; });
	}


    /// <summary>
    /// Fame variant: positions the telops, fixes the touch-wait icon at (320, -1000), fades in the
    /// backing panel, and runs the exp coroutine and the banner coroutine side by side on the
    /// Coroutiner.
    /// </summary>
    public void ViewFameResult(ResultInfo _info, float _exp_got_y, float _lvup_telop_y, float _banner_y)
	{
		Vector3 pos = m_ParentExpGot.transform.localPosition;
		pos.y = _exp_got_y;
		m_ParentExpGot.transform.localPosition = pos;

		TweenPosition tween_pos = m_TelopLevelUp.GetComponent<TweenPosition>();
		// レベルアップテロップ
		if(tween_pos)
		{
			float diff = tween_pos.to.y - tween_pos.from.y;
			pos = tween_pos.from;
			pos.y = _lvup_telop_y - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = _lvup_telop_y;
			tween_pos.to = pos;
		}
		tween_pos = m_TelopLevelType.GetComponent<TweenPosition>();
		// レベルアップタイプテロップ
		if(tween_pos)
		{
			float diff = tween_pos.to.y - tween_pos.from.y;
			float telopY = _lvup_telop_y - 115;
			pos = tween_pos.from;
			pos.y = telopY - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = telopY;
			tween_pos.to = pos;
		}
		//----------------------------------------------
		m_next_icon_pos = new Vector3(320.0f, -1000.0f);
		//----------------------------------------------
		FadeinWidgets(m_BackPanel.gameObject, m_param.SecFadeinWindow);
		//----------------------------------------------
		m_coroutiner.Start(ViewFameResult_Coroutine(_info, ExpType.Fame), ()=>{ m_is_end = true; });
		// The banner coroutine has no completion callback, so IsEnd depends only on the exp
		// coroutine; the banner starts fading out once m_finalize_flag is raised, which happens
		// before the exp flow's final fade-out wait.
		m_coroutiner.Start(ViewFameBanner_Coroutine(_info.map_id, _banner_y));
	}
    private IEnumerator ViewFameResult_Coroutine(ResultInfo _info, ExpType _exp_type)
	{
		m_is_end = false;
		//----------------------------------------------
		yield return m_coroutiner.StartChild(ViewGettingExp(_info, _exp_type));
		//----------------------------------------------
		m_is_end = true;
	}
    /// <summary>
    /// Loads the town banner atlas, stretches the banner across the screen, fades it in, holds it
    /// until m_finalize_flag, then plays the alpha tweens in reverse. If the map or any needed
    /// component is missing it yields one frame and ends.
    /// </summary>
    private IEnumerator ViewFameBanner_Coroutine(uint _map_id, float _banner_y)
	{
		GDSMapConfig.MapBase map = GameDataManager.MapConfig.SearchMapBase(_map_id);

		//----------------------------------------------
		m_BannerObject.SetActive(true);
		UISprite town_sprite = m_BannerObject.GetComponentInChildren<UISprite>();
		UILabelGradation town_label = m_BannerObject.GetComponentInChildren<UILabelGradation>();
		TweenAlpha[] tweens = m_BannerObject.GetComponentsInChildren<TweenAlpha>();
		if( map != null && town_sprite != null && town_label != null && tweens != null )
		{
			// Waits for the atlas asset, takes its UIAtlas component, then frees the load handle.
			int banner_handle = AssetLoader.LoadRequest(GameDataManager.MapConfig.GetBannerAtlasPath(map, string.Empty), null, 10);
			while(!AssetLoader.IsDone(banner_handle)) { yield return null; }
			GameObject banner_object = AssetLoader.GetAsset<GameObject>(banner_handle);
			UIAtlas ui_atlas = banner_object.GetComponent<UIAtlas>();
			AssetLoader.Delete(banner_handle);
			//---
			Vector3 bunner_pos = m_BannerObject.transform.localPosition;
			m_BannerObject.transform.localPosition = new Vector3(bunner_pos.x, _banner_y, bunner_pos.z);
			town_sprite.atlas = ui_atlas;
			town_sprite.spriteName = GameDataManager.MapConfig.GetBannerName(map);
			// Alpha starts at 0 so the TweenAlpha components fade the banner in.
			town_sprite.alpha = 0;
			town_sprite.MakePixelPerfect();
			town_sprite.MarkAsChangedLite();
			//---
			Vector3 sprite_scale = town_sprite.transform.localScale;
			Vector2 screen       = Common.UI.ScreenSize;
			// The banner's x scale is set to the screen width so it spans the whole screen.
			town_sprite.transform.localScale = new Vector3(screen.x, sprite_scale.y, sprite_scale.x);
			//---
			town_label.text = map.GetName();
			town_label.alpha = 1.0f;
			town_label.MarkAsChangedLite();

			//----------------------------------------------
			foreach(TweenAlpha tween in tweens)
			{
				// Fade-in and fade-out durations come from m_param, so Skip does not shorten them.
				tween.duration = m_param.SecFadeinWindow;
				tween.Play(true);
			}
			yield return null;
			//----------------------------------------------
			Debug.Log("FameResult Waiting Touch(Banner) BGN");
			while(!m_finalize_flag) { yield return null; }
			Debug.Log("FameResult Waiting Touch(Banner) END");
			//----------------------------------------------
			foreach(TweenAlpha tween in tweens)
			{
				tween.duration = m_param.SecFadeoutWindow;
				tween.Play(false);
			}
		}
		else
		{
			yield return null;
		}
	}


    /// <summary>
    /// Coroutine driven by the caller, not by m_coroutiner: it waits for the effect resource,
    /// activates this object with the exp area hidden, shows the level-up telops with the given
    /// level, holds them for 2 seconds, fades them over 0.25 seconds, waits 0.3 seconds, removes
    /// the effect and then invokes _dlg.
    /// </summary>
    public IEnumerator ViewPrincessLevelUp(int _now_flv, float _lvup_telop_y, System.Action _dlg = null)
	{
		EffectManager.LoadResourceRequest(EFFECT_CLACKER, EffectManager.GROUP_ID.NONE);
		while(!EffectManager.IsLoadedResource(EFFECT_CLACKER)) { yield return null; }
		//----------------------------------------------
		SoundManager.Play(SND_TYP.SE, SE_ID_LEVELUP);

		//----------------------------------------------
		gameObject.SetActive(true);
		m_ExpNull.gameObject.SetActive(false);
		// レベルアップテロップ
		TweenPosition tween_pos = m_TelopLevelUp.GetComponent<TweenPosition>();
		if(tween_pos)
		{
			// The position read here is replaced immediately; only the tween's from/to values are
			// changed, as in the other View methods.
			Vector3 pos = m_TelopLevelUp.transform.localPosition;
			float diff = tween_pos.to.y - tween_pos.from.y;
			pos = tween_pos.from;
			pos.y = _lvup_telop_y - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = _lvup_telop_y;
			tween_pos.to = pos;
		}
		// レベルアップタイプテロップ
		tween_pos = m_TelopLevelType.GetComponent<TweenPosition>();
		if(tween_pos)
		{
			Vector3 pos = m_TelopLevelType.transform.localPosition;
			float diff = tween_pos.to.y - tween_pos.from.y;
			float telopY = _lvup_telop_y - 115;
			pos = tween_pos.from;
			pos.y = telopY - diff;
			tween_pos.from = pos;
			pos = tween_pos.to;
			pos.y = telopY;
			tween_pos.to = pos;
		}
		//----------------------------------------------
		ViewTelop(m_TelopLevelUp);
		UILabel type_text = m_TelopLevelType.GetComponent<UILabel>();
		string lv_label = GameDataManager.SystemText.SearchTextString("battle_result_level_telop");
		string flv_name = GameDataManager.SystemText.SearchTextString("royal_flv_up");
		// The type telop text is the level name, the level label text and the new level number
		// joined together.
		type_text.text = flv_name + lv_label + _now_flv;
		ViewTelop(m_TelopLevelType);
		PlayLvUpEffect(m_TelopLevelUp.transform);

		float wait = 2.0f;
		while(wait > 0.0f)
		{
			wait -= Time.deltaTime;
			yield return null;
		}

		// These fades run through MonoBehaviour.StartCoroutine, so they do not depend on Update
		// stepping m_coroutiner.
		StartCoroutine(FadeWidgets(m_TelopLevelType, 1.0f, 0.0f, 0.25f));
		StartCoroutine(FadeWidgets(m_TelopLevelUp, 1.0f, 0.0f, 0.25f));

		wait = 0.3f;
		while(wait > 0.0f)
		{
			wait -= Time.deltaTime;
			yield return null;
		}

		EffectManager.RemoveResource(EFFECT_CLACKER, -1);

		//----------------------------------------------
		if(_dlg != null) { _dlg(); }
	}


    /// <summary>
    /// Core exp animation shared by every flow. It reads the current and next-level exp for _type,
    /// optionally shows the bonus telop, fills the fame popularity meter, then loops: add up to the
    /// gap to the next level, animate, commit to player status, and on a level-up show telops and
    /// re-read the new requirement. Afterwards it waits for a touch, fades everything and shows any
    /// job-cap tutorial.
    /// </summary>
    private IEnumerator ViewGettingExp(ResultInfo _info, ExpType _type = ExpType.Normal, GameDataCommon.JOB _job = GameDataCommon.JOB.NONE)
	{
		int battle_get_exp = _info.get_exp;
		//----------------------------------------------
		if(m_BtnSkip) { m_BtnSkip.SetActive(true); }
		Debug.Log("Effect Claccker is load");
		EffectManager.LoadResourceRequest(EFFECT_CLACKER, EffectManager.GROUP_ID.NONE);
		Debug.Log("Effect Claccker is loaded");
		//----------------------------------------------
		PickingManager.PickingType  pick_type	= (PickingManager.PickingType)(_type - ExpType.Picking_Bgn);
		PuzzleManager.MakeType      make_type	= (PuzzleManager.MakeType)(_type - ExpType.Make_Bgn);
		GDDCharaStatus player_status	= PlayDataManager.PlayerData.PlayerStatus;
		//----------------------------------------------
		UISprite	exp_type_icon	= m_IconLevelType.GetComponent<UISprite>();
		UILabel		exp_type_text	= m_LabelLevelType.GetComponent<UILabel>();
		// Only the fame branch writes a text label; the others show an icon named after the kind
		// and index.
		exp_type_text.text = string.Empty;
		int prev_exp = 0;
		int next_exp = 0;
		if(_type == ExpType.Normal) 									// ジョブ
		{
			next_exp = (int)player_status.GetJobNextExp(_job);
			prev_exp = (int)player_status.GetJobNowExp(_job, (uint)next_exp);
			// With JOB.NONE the icon uses the current job id; otherwise the requested job id.
			exp_type_icon.spriteName = "exp_job0" + (int)(_job == GameDataCommon.JOB.NONE ? player_status.CurJobID : _job);
		}
		else if(ExpType.Picking_Bgn <= _type && _type <= ExpType.Picking_End)	// 採取
		{
			next_exp = (int)player_status.GetGatherNextExp(pick_type);
			prev_exp = (int)player_status.GetGatherNowExp(pick_type, (uint)next_exp);
			// The index is shifted by one, so the first gathering kind (index 0) maps to the
			// sprite suffix 1.
			exp_type_icon.spriteName = "exp_gat0" + ((int)pick_type + 1);
		}
		else if(ExpType.Make_Bgn <= _type && _type <= ExpType.Make_End)			// 生成
		{
			next_exp = (int)player_status.GetCreateNextExp(make_type);
			prev_exp = (int)player_status.GetCreateNowExp(make_type, (uint)next_exp);
			exp_type_icon.spriteName = "exp_cre0" + ((int)make_type + 1);
		}
		else if(_type == ExpType.Fame)
		{
			// Fame reads its starting point from _info instead of player status and hides the kind
			// icon.
			next_exp = (int)player_status.CalcFameNextExp(0, (byte)_info.prev_lv);
			prev_exp = _info.prev_exp;
			exp_type_text.text = GameDataManager.SystemText.SearchTextString("mysta_base_fame");
			m_IconLevelType.SetActive(false);
		}
		// Places the gauge at the starting exp with no animation and loads the obtained amount
		// into its number.
		SetupExp(battle_get_exp, prev_exp, next_exp);

        //-----------------------------------------------------
        m_param_work.Copy(m_param);
        // With the ExpBonus bit, the bonus telop plays and the flow waits until its TweenPosition
        // disables itself at the end of the tween, or until skip.
        if( (BonusType & (uint)BattleManager.ResultBonusType.ExpBonus) > 0 )
        {
            ViewTelop( m_TelopBonus.gameObject );
            //----------------------------------------------
            var tween_pos   = m_TelopBonus.GetComponent<TweenPosition>();
            while( IsSkip == false && tween_pos != null && tween_pos.enabled == true )
            {
                yield return null;
            }
        }

		// The obtained-exp block fades in, and the flow waits that long unless skipping.
		FadeinWidgets(m_NumberExpGot.transform.parent.gameObject, m_param.SecFadeinWindow);
		if(!IsSkip)
		{
			yield return m_coroutiner.StartChild(WaitSeconds(m_param.SecFadeinWindow));
		}
		//----------------------------------------------
		// 名声だけアレンジ
		if(_type == ExpType.Fame)
		{
			m_PopularGaugeObject.SetActive(true);
			//----------------------------------------------
			UILabelGradation name = m_PopularGaugeObject.GetComponentInChildren<UILabelGradation>();
			if(name!=null)
			{
				name.text = GameDataManager.SystemText.SearchTextString("town_plaza_fame_rank") + _info.prev_pop_lv;
			}
		}
		//----------------------------------------------
		// 人気経験値変動
		if(_type == ExpType.Fame)
		{
			//----------------------------------------------
			uint add_exp				= (uint) _info.get_pop_exp;							// アニメーションが必要な加算済み経験値
			// A required amount of 0 ends the loop below, so a level with no further requirement
			// stops the meter.
			uint lv_up_exp				= GDDPlayerData.CalcPopularNextExp(_info.map_id, (byte)_info.prev_pop_lv);		// レベルアップに必要な経験値
			uint sum_exp				= (uint) _info.prev_pop_exp;						// アニメーションで加算した経験値
			byte lv						= (byte) _info.prev_pop_lv;							// レベル
			//----------------------------------------------
			GameManager.StartSkipControl(0.0f, null, false);
			// Walks the popularity gain across level boundaries. Example: required 100, already
			// 70, gain 50: the first pass animates 70 to 100, leaving 20 with sum 0 and the level
			// raised; if the next requirement is 150, the second pass animates 0 to 20 and breaks.
			while(lv_up_exp > 0)
			{
				if(lv_up_exp <= sum_exp + add_exp)
				{
					// add_expをやり切る
					if(!IsSkip)
					{
						bool is_end = false;
						SetupPopularGauge(lv_up_exp - sum_exp, sum_exp, lv_up_exp, m_param_work.SecGaugeMove, ()=>{ is_end = true; });
						bool is_time_down = false;
						while(!is_end)
						{
							// The first time skip control is active the meter's tween duration is
							// cut to a quarter, once per pass.
							if(!is_time_down && GameManager.IsSkippingControl())
							{
								UITweener tween = m_PopularMeter.GetComponent<UITweener>();
								if(tween != null) { tween.duration *= 0.25f; }
								is_time_down = true;
							}
							if(IsSkip) { break; } else { yield return null; }
						}
					}
					// Carries the leftover gain to the next level and resets the meter to empty.
					add_exp		-= lv_up_exp - sum_exp;
					sum_exp		 = 0;
					lv			+= 1;
					lv_up_exp	 = GDDPlayerData.CalcPopularNextExp(_info.map_id, lv);
					UILabelGradation name = m_PopularGaugeObject.GetComponentInChildren<UILabelGradation>();
					if(name!=null)
					{
						name.text = GameDataManager.SystemText.SearchTextString("town_plaza_fame_rank") + lv;
					}
					// upメッセージ
					PlayLvUpEffect(m_TelopLevelUp.transform);
					UILabel type_text = m_TelopLevelType.GetComponent<UILabel>();
					string lv_label = GameDataManager.SystemText.SearchTextString("battle_result_level_telop");
					string pop_name = GameDataManager.SystemText.SearchTextString("mysta_base_popular");
					type_text.text = pop_name + lv_label + lv;
					ViewTelop(m_TelopLevelType);
					ViewTelop(m_TelopLevelUp);
					SoundManager.Play(SND_TYP.SE, SE_ID_LEVELUP);
				}
				else
				{
					// add_expをやり切る
					if(!IsSkip)
					{
						bool is_end = false;
						SetupPopularGauge(add_exp, sum_exp, lv_up_exp, m_param_work.SecGaugeMove, ()=>{ is_end = true; });
						bool is_time_down = false;
						while(!is_end)
						{
							if(!is_time_down && GameManager.IsSkippingControl())
							{
								UITweener tween = m_PopularMeter.GetComponent<UITweener>();
								if(tween != null) { tween.duration *= 0.25f; }
								is_time_down = true;
							}
							if(IsSkip) { break; } else { yield return null; }
						}
					}
					// The gain sound plays only when the final partial fill was not skipped.
					if(!IsSkip)
					{
						SoundManager.Play(SND_TYP.SE, SE_ID_RESULT_EXP);
					}
					break;
				}
				GameManager.EndSkipControl();
			}
			//----------------------------------------------
			if(m_PopularMeter != null)
			{
				// The meter scale is also set directly, since the tween may have been skipped.
				// Continuing the example, the fill is width × 20 / 150; a zero requirement leaves
				// a near-zero width instead of dividing by zero.
				float width = 0.0001f;
				if(lv_up_exp > 0) { width = m_popular_gauge_width * (sum_exp + add_exp) / lv_up_exp; }
				Vector3 popular_gauge_scale	 = new Vector3(width, m_popular_gauge_height, 1.0f);
				m_PopularMeter.transform.localScale = popular_gauge_scale;//モニタへの表示はずらして進めるので仮表示
			}
		}

		//----------------------------------------------
		// 実クラスの経験値変動
		int add_battle_exp	= 0;																// 加算予定経験値
		int remain_exp		= battle_get_exp;													// 残り経験値
		//----------------------------------------------
		int now_lv = 0;		// 現在のジョブLVを取得
		if(_type == ExpType.Normal)
		{
			// The level shown on the telop starts from the level before the gain and is
			// incremented on each level-up.
			now_lv = _job == GameDataCommon.JOB.NONE ? player_status.CurJobLv : player_status.GetJobLv(_job);
		}
		else if(ExpType.Picking_Bgn <= _type && _type <= ExpType.Picking_End)
		{
			now_lv = player_status.GetGatherLv(pick_type);
		}
		else if(ExpType.Make_Bgn <= _type && _type <= ExpType.Make_End)
		{
			now_lv = player_status.GetCreateLv(make_type);
		}
		else if(_type == ExpType.Fame)
		{
			now_lv = _info.prev_lv;
		}

		//----------------------------------------------
		GameManager.StartSkipControl(0.0f, null, true);
		bool is_se_play = false;
		ResultSkillTipPopup skill_tip = null;
		// A next-level requirement of 0 stops the loop, leaving any remaining exp unanimated.
		// Example: at 80 of 100 with 50 gained, the first pass adds 20 and levels up; if the next
		// requirement is 120, the second pass adds the remaining 30 and the loop ends at 30 of
		// 120.
		while(remain_exp > 0 && next_exp > 0)
		{
			// The amount is capped at the gap to the next level so each pass fills at most one
			// level.
			add_battle_exp = Mathf.Min(remain_exp, next_exp - prev_exp);	// 加算した結果レベルを上げる分がなければ追加量をそのまま足す
			remain_exp = remain_exp - add_battle_exp;						// 加算した結果レベルを上げる分があれば上げる分だけ足す
			//----------------------------------------------
			m_is_add_exp = true;
			// Returns the number counter's animation component, which the wait below polls.
			MenuCommonNumberCountAnime count_anime = UpdateExpGauge(prev_exp, add_battle_exp, next_exp, m_param_work.SecGaugeMove);
			//----------------------------------------------
			bool is_time_down = false;
			while(!IsSkip && (count_anime != null && count_anime.IsNowPlaying))
			{
				if(!is_time_down && GameManager.IsSkippingControl())
				{
					// The first time skip control is seen, both the counter and the gauge tween
					// are shortened to a quarter of their remaining duration, once per pass.
					count_anime.Dulation *= 0.25f;
					UITweener tween = m_ExpGauge.GetComponent<UITweener>();
					if(tween != null) { tween.duration *= 0.25f; }
					is_time_down = true;
				}
				yield return null;
			}

			bool is_lvup = false;
			// Skill chips are sampled before the exp is committed so the difference afterwards
			// gives the chips granted by this level-up.
			int skill_chip = PlayDataManager.PlayerData.SkillChip;
			if(_type == ExpType.Normal)
			{
				// Committing exp to the player status happens here, after the animation, and its
				// return value reports a level-up.
				is_lvup = player_status.AddJobExp((uint)add_battle_exp, _job);
			}
			else if(ExpType.Picking_Bgn <= _type && _type <= ExpType.Picking_End)
			{
				is_lvup = player_status.AddGatherExp(pick_type, (uint)add_battle_exp);
			}
			else if(ExpType.Make_Bgn <= _type && _type <= ExpType.Make_End)
			{
				is_lvup = player_status.AddCreateExp(make_type, (uint)add_battle_exp);
			}
			else if(_type == ExpType.Fame)
			{
				// Fame does not change player status here; a level-up is inferred when this pass
				// filled the whole gap, either because exp remains or because the amount equalled
				// the gap.
				is_lvup = remain_exp > 0 || (add_battle_exp == (next_exp - prev_exp));
			}

			//----------------------------------------------
			if(is_lvup)
			{
				m_is_lvup = true;
				//----------------------------------------------
				// LvupのアナウンスSE再生&テロップ表示
				is_se_play = true;
				if(!IsSkip)
				{
					SoundManager.Play(SND_TYP.SE, SE_ID_LEVELUP);
					is_se_play = false;
				}
				//----------------------------------------------
				int skill_chip2 = PlayDataManager.PlayerData.SkillChip;
				//----------------------------------------------
				ViewTelop(m_TelopLevelUp);
				UILabel type_text = m_TelopLevelType.GetComponent<UILabel>();
				string lv_label = GameDataManager.SystemText.SearchTextString("battle_result_level_telop");
				if(_type == ExpType.Normal)
				{
					int job_id = (int)(_job == GameDataCommon.JOB.NONE ? player_status.CurJobID : _job);
					string job_name = GameDataManager.SystemText.SearchTextString("job_0"+job_id);
					//----------------------------------------------

					type_text.text = job_name + lv_label + (++now_lv);
				}
				else if(ExpType.Picking_Bgn <= _type && _type <= ExpType.Picking_End)
				{
					string job_name = GameDataManager.SystemText.SearchTextString("picking_type_name", (int)pick_type);
					type_text.text = job_name + lv_label + (++now_lv);
				}
				else if(ExpType.Make_Bgn <= _type && _type <= ExpType.Make_End)
				{
					string job_name = GameDataManager.SystemText.SearchTextString("make_pzl_skill_name", (int)make_type);
					type_text.text = job_name + lv_label + (++now_lv);
				}
				else if(_type == ExpType.Fame)
				{
					string job_name = GameDataManager.SystemText.SearchTextString("mysta_base_fame");
					type_text.text = job_name + lv_label + (++now_lv);
				}
				ViewTelop(m_TelopLevelType);
				PlayLvUpEffect(m_TelopLevelUp.transform);
				if(m_NumberExpGot && m_NumberExpGot.transform.parent)
				{
					// On a level-up the obtained-exp number and the bonus telop are hidden so the
					// telops are not covered.
					m_NumberExpGot.transform.parent.gameObject.SetActive(false);
                    m_TelopBonus.gameObject.SetActive( false );
				}

				//----------------------------------------------
				int add_skill_chip_num = skill_chip2 - skill_chip;
				// Job level-ups only pause briefly; other kinds pop a skill-tip with the chip
				// difference at (320, -732).
				if(_type == ExpType.Normal)		// ジョブだけスキルはリザルトの後に流れる
				{
					yield return m_coroutiner.StartChild(WaitSeconds(0.1f));
				}
				else
				{
					skill_tip = ResultSkillTipPopup.PlayStatusPopup(m_TemplateSkillTipPop, new Vector3(320.0f, -808.0f, 0.0f) + Vector3.up * 76.0f, add_skill_chip_num);
				}
				
				//----------------------------------------------
				if(_type == ExpType.Normal) { next_exp = (int)player_status.GetJobNextExp(_job); }										// ジョブ
				else if(ExpType.Picking_Bgn <= _type && _type <= ExpType.Picking_End) { next_exp = (int)player_status.GetGatherNextExp(pick_type); }	// 採取
				else if(ExpType.Make_Bgn <= _type && _type <= ExpType.Make_End) { next_exp = (int)player_status.GetCreateNextExp(make_type); }			// 生成
				else if(_type == ExpType.Fame) { next_exp = (int)player_status.CalcFameNextExp(0, (byte)now_lv); }										// 名声
				{
					// The new level starts from 0; when nothing remains and not skipping, the
					// gauge is redrawn empty at once.
					prev_exp = 0;
					if(next_exp > 0)
					{
						add_battle_exp = 0;
						if(!IsSkip && remain_exp == 0)
						{
							m_is_add_exp = true;
							UpdateExpGauge(prev_exp, add_battle_exp, next_exp, 0);
						}
					}
				}
			}
		}
		GameManager.EndSkipControl();
		//----------------------------------------------
		if(IsSkip || remain_exp > 0)
		{
			// At a job cap the gauge is drawn full by using the requirement of the level below the
			// current job level as both current and required amount.
			if(next_exp == 0 && _type == ExpType.Normal)
			{
				next_exp = (int)player_status.CalcJobNextExp((int)player_status.CurJobID, (byte)(player_status.CurJobLv - 1));
				prev_exp = next_exp;
				add_battle_exp = 0;
			}
			m_is_add_exp = true;
			UpdateExpGauge(prev_exp, add_battle_exp, next_exp, 0);

			if(is_se_play)
			{
				// LvupのアナウンスSE再生&テロップ表示
				SoundManager.Play(SND_TYP.SE, SE_ID_LEVELUP);
			}
		}


		//----------------------------------------------
		// リザルト終了
		MenuNextIcon next_icon = Instantiate(m_MenuNextIcon) as MenuNextIcon;
		if(next_icon)
		{
			next_icon.transform.parent = gameObject.transform.parent;
			// A zero position means no caller supplied one, so the level-up window's position is
			// used.
			next_icon.Position = m_next_icon_pos == Vector3.zero ? m_WindowLevelUpParts.Window.transform.localPosition : m_next_icon_pos;
			Debug.Log("FameResult Waiting Touch BGN");
			yield return m_coroutiner.StartChild(next_icon.Play());
			Debug.Log("FameResult Waiting Touch END");
		}
		// Releases the fame banner coroutine to fade out.
		m_finalize_flag = true;
		//----------------------------------------------
		if(_type == ExpType.Fame)
		{
			FadeoutWidgets(m_PopularGaugeObject, m_param.SecFadeinWindow);
		}
		FadeoutWidgets(m_ExpNull, m_param.SecFadeoutWindow);
		//----------------------------------------------
		if(m_is_lvup)
		{
			// Uses m_is_lvup, which persists across runs on the same instance, to decide whether
			// the level-up telops need fading.
			FadeoutWidgets(m_TelopLevelUp, m_param.SecFadeoutWindow);
			FadeoutWidgets(m_TelopLevelType, m_param.SecFadeoutWindow);
			if(skill_tip != null) { skill_tip.gameObject.SetActive(false); }
		}
		//----------------------------------------------
		if(_type == ExpType.Normal)
		{
			// Builds the id of a job-cap tutorial message as 9000 + 100 × cap index + job id; for
			// example cap index 2 and job 3 give 9203, formatted with four digits into the flag
			// name. It is shown and awaited only if that flag exists.
			int local_flag_idx	= 9000 + 100 * GDDPlayerData.GetJobLvCapIdx((byte)now_lv) + (int)player_status.CurJobID;
			int flag_cnt		= GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, "tutrial_msg_" + local_flag_idx.ToString("D4"));
			if(0 <= flag_cnt)
			{
				MenuTutorial.ShowTutorialText((MenuTutorial.MESSAGE_TYPE)(local_flag_idx), 0.3f);
				while(MenuTutorial.IsShowingTutorialText())
				{
					yield return null;
				}
			}
		}

		//----------------------------------------------
		Debug.Log("FameResult Waiting Fadeout BGN");
		//----------------------------------------------
		yield return m_coroutiner.StartWaitForSeconds(m_param.SecFadeoutWindow);
		//----------------------------------------------
		Debug.Log("FameResult Waiting Fadeout END");
		EffectManager.RemoveResource(EFFECT_CLACKER, -1);
		if(m_BtnSkip != null) { m_BtnSkip.SetActive(false); }
		// Runs after the effect is removed and the skip button hidden, as the last step of every
		// exp flow.
		PlayDataManager.FlagStatus.UpdateLocalFlag(false);
	}


    /// <summary>
    /// ドロップアイテムアイコンの配置座標（個数別）
    /// </summary>
    private static Vector2[][] CreateIconPosArrays()
	{
		return new Vector2[][]
		{
			new Vector2[] { new Vector2(320.0f, -140.0f) },
			new Vector2[] { new Vector2(280.0f, -140.0f), new Vector2(360.0f, -140.0f) },
			new Vector2[] { new Vector2(320.0f, -100.0f), new Vector2(260.0f, -180.0f), new Vector2(380.0f, -180.0f) },
		};
	}


    /// <summary>
    /// A single icon is drawn at 150 units, two or more at 100.
    /// </summary>
    private static Vector3 GetIconScale(int _item_num)
	{
		return _item_num <= 1 ? new Vector3(150.0f, 150.0f, 1.0f) : new Vector3(100.0f, 100.0f, 1.0f);
	}


    /// <summary>
    /// For each quest entry: show the telop, lay out that entry's icons, show the message window,
    /// wait for a touch, fade out, and animate the icons into the bag. An empty array shows
    /// nothing.
    /// </summary>
    private IEnumerator ViewDropItem_Coroutine(BattleManager.QuestDropItem[] _item_id_array)
	{
		if(_item_id_array.Length <= 0) { yield break; }
		//----------------------------------------------
		MenuResourceManager.LoadResource(RES_PRIZE_IN_BAG, 0);
		// Waits for the telop resource that ViewBattleResult loaded; the bag resource requested
		// just above is awaited later.
		while(!MenuResourceManager.IsLoadedResource(BATTLE_RESULT_TELOP)) { yield return null; }
		if(m_TelopDropItem == null)
		{
			// Created under m_ExpNull's parent with a reset transform, then reused by later drop
			// reveals.
			m_TelopDropItem = MenuResourceManager.CreateGameObject(BATTLE_RESULT_TELOP);
			m_TelopDropItem.transform.parent = m_ExpNull.transform.parent;
			GameManager.ResetTransform(m_TelopDropItem.transform);
		}
		//----------------------------------------------
		// テロップ
		m_TelopDropItem.SetActive(true);
		MenuSlideInOut telop_anime = m_TelopDropItem.GetComponent<MenuSlideInOut>();
		telop_anime.SetUISprite(TELOP_SPLITE_NAME_QUEST);
		SoundManager.Play(SND_TYP.SE, SE_ID_DROP_TELOP);
		telop_anime.PlayAnime();
		while(telop_anime.isPlayingAnime) { yield return null; }
		//----------------------------------------------
		Vector2[][] icon_pos_arrays = CreateIconPosArrays();
		while(!MenuResourceManager.IsLoadedResource(RES_PRIZE_IN_BAG)) { yield return null; }
		//----------------------------------------------
		foreach(BattleManager.QuestDropItem quest_item in _item_id_array)
		{
			PrizeInBag prize = MenuResourceManager.CreateGameObject<PrizeInBag>(RES_PRIZE_IN_BAG);
			if(prize != null)
			{
				// Each quest entry's drop count chooses its layout, so each entry holds one to
				// three items.
				int icon_count = quest_item.drop_item_id_array.Length;
				yield return m_coroutiner.StartChild(prize.ViewItemIconArray(icon_pos_arrays[icon_count - 1], GetIconScale(icon_count), quest_item.drop_item_id_array, 0.1f, new Vector3(320.0f, -140.0f)));
			}
			//----------------------------------------------
			// ドロップ品のウィンドウ
			BuildDropItemMsg(quest_item);
			FadeinWidgets(m_WindowDropItem, m_param.SecFadeinWindow);
			//----------------------------------------------
			// タッチ待ち
			MenuResourceManager.LoadResource(RES_NEXT_ICON, 0);
			while(!MenuResourceManager.IsLoadedResource(RES_NEXT_ICON)) { yield return null; }
			MenuNextIcon next_icon = MenuResourceManager.CreateGameObject(RES_NEXT_ICON).GetComponent<MenuNextIcon>();
			if(next_icon)
			{
				next_icon.transform.parent = gameObject.transform.parent;
				next_icon.Position = m_WindowDropItemParts.Window.transform.localPosition;
				yield return m_coroutiner.StartChild(next_icon.Play());
			}
			//----------------------------------------------
			FadeoutWidgets(m_TelopDropItem, m_param.SecFadeoutWindow);
			FadeoutWidgets(m_WindowDropItem, m_param.SecFadeoutWindow);
			//----------------------------------------------
			// 袋にしまう演出
			bool is_stored = false;
			// Started without yield; the callback flag is polled so the loop only continues after
			// the icons are stored.
			m_coroutiner.StartChild(prize.PlayStoringItemSpriteArray(gameObject.transform.parent, null, 0.3f, false, ()=>{ is_stored = true; }));
			while(!is_stored) { yield return null; }
			// Icon textures are released after each entry so they do not accumulate across quest
			// entries.
			IconManager.UnloadRequestTextureAll();
		}
		//----------------------------------------------
		if(MenuResourceManager.IsLoadedResource(RES_PRIZE_IN_BAG))
		{
			MenuResourceManager.RemoveResource(RES_PRIZE_IN_BAG);
		}
	}


    /// <summary>
    /// Same reveal as quest drops but for a bonus list shown all at once, with the telop sprite and
    /// message id chosen by the caller. A null or empty list shows nothing.
    /// </summary>
    private IEnumerator ViewBonusDropItem_Coroutine(BattleManager.ItemInfo[] _item_info, string _telop_splite_name, string _window_sys_text_id)
	{
		if(_item_info == null || _item_info.Length <= 0) { yield break; }
		//----------------------------------------------
		MenuResourceManager.LoadResource(RES_PRIZE_IN_BAG, 0);
		while(!MenuResourceManager.IsLoadedResource(BATTLE_RESULT_TELOP)) { yield return null; }
		if(m_TelopDropItem == null)
		{
			m_TelopDropItem = MenuResourceManager.CreateGameObject(BATTLE_RESULT_TELOP);
			m_TelopDropItem.transform.parent = m_ExpNull.transform.parent;
			GameManager.ResetTransform(m_TelopDropItem.transform);
		}
		//----------------------------------------------
		// テロップ
		m_TelopDropItem.SetActive(true);
		MenuSlideInOut telop_anime = m_TelopDropItem.GetComponent<MenuSlideInOut>();
		telop_anime.SetUISprite(_telop_splite_name);
		SoundManager.Play(SND_TYP.SE, SE_ID_DROP_TELOP);
		telop_anime.PlayAnime();
		while(telop_anime.isPlayingAnime) { yield return null; }
		//----------------------------------------------
		Vector2[][] icon_pos_arrays = CreateIconPosArrays();
		while(!MenuResourceManager.IsLoadedResource(RES_PRIZE_IN_BAG)) { yield return null; }
		//----------------------------------------------
		int total_num = 0;
		// Each ItemInfo counts item_num times, so {A ×2, B ×1} totals 3 and expands to [A, A, B],
		// using the three-icon layout.
		foreach(BattleManager.ItemInfo info in _item_info)
		{
			total_num += (int)info.item_num;
		}
		PrizeInBag prize = MenuResourceManager.CreateGameObject<PrizeInBag>(RES_PRIZE_IN_BAG);
		if(prize != null)
		{
			// 個数分アイテムIDを並べる
			uint[] item_id_array = new uint[total_num];
			int write_idx = 0;
			foreach(BattleManager.ItemInfo info in _item_info)
			{
				for(uint cnt = 0; cnt < info.item_num; ++cnt)
				{
					item_id_array[write_idx++] = info.item_id;
				}
			}
			yield return m_coroutiner.StartChild(prize.ViewItemIconArray(icon_pos_arrays[total_num - 1], GetIconScale(total_num), item_id_array, 0.1f, new Vector3(320.0f, -140.0f)));
		}
		//----------------------------------------------
		// ドロップ品のウィンドウ
		BuildBonusDropItemMsg(_item_info, _window_sys_text_id);
		FadeinWidgets(m_WindowDropItem, m_param.SecFadeinWindow);
		//----------------------------------------------
		// タッチ待ち
		MenuResourceManager.LoadResource(RES_NEXT_ICON, 0);
		while(!MenuResourceManager.IsLoadedResource(RES_NEXT_ICON)) { yield return null; }
		MenuNextIcon next_icon = MenuResourceManager.CreateGameObject(RES_NEXT_ICON).GetComponent<MenuNextIcon>();
		if(next_icon)
		{
			next_icon.transform.parent = gameObject.transform.parent;
			next_icon.Position = m_WindowDropItemParts.Window.transform.localPosition;
			yield return m_coroutiner.StartChild(next_icon.Play());
		}
		//----------------------------------------------
		FadeoutWidgets(m_TelopDropItem, m_param.SecFadeoutWindow);
		FadeoutWidgets(m_WindowDropItem, m_param.SecFadeoutWindow);
		//----------------------------------------------
		// 袋にしまう演出
		bool is_stored = false;
		m_coroutiner.StartChild(prize.PlayStoringItemSpriteArray(gameObject.transform.parent, null, 0.3f, false, ()=>{ is_stored = true; }));
		while(!is_stored) { yield return null; }
		IconManager.UnloadRequestTextureAll();
		//----------------------------------------------
		if(MenuResourceManager.IsLoadedResource(RES_PRIZE_IN_BAG))
		{
			MenuResourceManager.RemoveResource(RES_PRIZE_IN_BAG);
		}
	}


    /// <summary>
    /// Grand boss variant: uses the existing m_TelopDropItem without creating it, shows one icon
    /// per item entry regardless of its count, and returns early when there is no boss item or
    /// neither items nor money.
    /// </summary>
    private IEnumerator ViewGraBossDropItem_Coroutine(BattleManager.GrandBossItem _gra_boss_item)
	{
		if(_gra_boss_item == null) { yield break; }
		if(_gra_boss_item.item_info == null && _gra_boss_item.drop_money == 0) { yield break; }
		//----------------------------------------------
		MenuResourceManager.LoadResource(RES_PRIZE_IN_BAG, 0);
		//----------------------------------------------
		// テロップ
		m_TelopDropItem.SetActive(true);
		MenuSlideInOut telop_anime = m_TelopDropItem.GetComponent<MenuSlideInOut>();
		telop_anime.SetUISprite("telop_graboss");
		SoundManager.Play(SND_TYP.SE, SE_ID_DROP_TELOP);
		telop_anime.PlayAnime();
		while(telop_anime.isPlayingAnime) { yield return null; }
		//----------------------------------------------
		Vector2[][] icon_pos_arrays = CreateIconPosArrays();
		while(!MenuResourceManager.IsLoadedResource(RES_PRIZE_IN_BAG)) { yield return null; }
		//----------------------------------------------
		PrizeInBag prize = MenuResourceManager.CreateGameObject<PrizeInBag>(RES_PRIZE_IN_BAG);
		if(prize != null)
		{
			int icon_count = _gra_boss_item.item_info.Length;
			uint[] item_id_array = new uint[icon_count];
			for(int i = 0; i < item_id_array.Length; ++i)
			{
				item_id_array[i] = _gra_boss_item.item_info[i].item_id;
			}
			yield return m_coroutiner.StartChild(prize.ViewItemIconArray(icon_pos_arrays[icon_count - 1], GetIconScale(icon_count), item_id_array, 0.1f, new Vector3(320.0f, -140.0f)));
		}
		//----------------------------------------------
		// ドロップ品のウィンドウ
		BuildGrandBossDropItemMsg(_gra_boss_item);
		FadeinWidgets(m_WindowDropItem, m_param.SecFadeinWindow);
		//----------------------------------------------
		// タッチ待ち
		MenuResourceManager.LoadResource(RES_NEXT_ICON, 0);
		while(!MenuResourceManager.IsLoadedResource(RES_NEXT_ICON)) { yield return null; }
		MenuNextIcon next_icon = MenuResourceManager.CreateGameObject(RES_NEXT_ICON).GetComponent<MenuNextIcon>();
		if(next_icon)
		{
			next_icon.transform.parent = gameObject.transform.parent;
			next_icon.Position = m_WindowDropItemParts.Window.transform.localPosition;
			yield return m_coroutiner.StartChild(next_icon.Play());
		}
		//----------------------------------------------
		FadeoutWidgets(m_TelopDropItem, m_param.SecFadeoutWindow);
		FadeoutWidgets(m_WindowDropItem, m_param.SecFadeoutWindow);
		//----------------------------------------------
		// 袋にしまう演出
		bool is_stored = false;
		m_coroutiner.StartChild(prize.PlayStoringItemSpriteArray(gameObject.transform.parent, null, 0.3f, false, ()=>{ is_stored = true; }));
		while(!is_stored) { yield return null; }
		IconManager.UnloadRequestTextureAll();
		//----------------------------------------------
		if(MenuResourceManager.IsLoadedResource(RES_PRIZE_IN_BAG))
		{
			MenuResourceManager.RemoveResource(RES_PRIZE_IN_BAG);
		}
	}


    /// <summary>
    /// Shows the exp area, draws the gauge at its starting point with no sound or animation, and
    /// shifts the obtained-number block left by half its digit width to centre it. Example: 3
    /// digits of size 20 with padding 4 give a width of 72 and a shift of 36; the shift adds to the
    /// current position.
    /// </summary>
    private void SetupExp(int _get_exp, int _now_exp, int _lvup_exp)
	{
		if(m_ExpNull) { m_ExpNull.SetActive( true );}
		//----------------------------------------------
		m_is_add_exp = false;
		UpdateExpGauge(_now_exp, 0, _lvup_exp, 0.0f);
		//----------------------------------------------
		if(m_NumberExpGot)
		{
			m_NumberExpGot.Number = _get_exp;
			if(m_NumberExpGot.transform.parent)
			{
				int keta = MenuCommonNumber.GetDigitLength(_get_exp);
				int width = (int)(keta * (m_NumberExpGot.Size.x + m_NumberExpGot.Padding.x));
				m_NumberExpGot.transform.parent.localPosition += Vector3.left * 0.5f * width;
			}
		}
	}


    /// <summary>
    /// Tweens the gauge from width × now / required to width × (now + gain) / required; with width
    /// 400, now 30, gain 20 and required 100 that is 120 to 200. A zero requirement keeps the
    /// current x for both ends.
    /// </summary>
    private MenuCommonNumberCountAnime UpdateExpGauge(int _now_exp, int _get_exp, int _lvup_exp, float _sec)
	{
		int next_exp = _now_exp + _get_exp;
		//----------------------------------------------
		if(m_ExpGauge)
		{
			Vector3 gauge_scale = m_ExpGauge.transform.localScale;
			Vector3 from = new Vector3(_lvup_exp > 0 ? m_exp_gauge_width * _now_exp / _lvup_exp : gauge_scale.x , gauge_scale.y, gauge_scale.z);
			Vector3 to   = new Vector3(_lvup_exp > 0 ? m_exp_gauge_width *  next_exp / _lvup_exp : gauge_scale.x , gauge_scale.y, gauge_scale.z);

			TweenScale tween_scale = m_ExpGauge.GetComponent<TweenScale>();
			if(!tween_scale)
			{
				// Creates the tween only when the gauge has none; the settings below apply either
				// way, and Reset restarts it.
				tween_scale = TweenScale.Begin(m_ExpGauge, _sec, to);
			}
			// The starting scale is clamped to at least 0.1 on every axis.
			tween_scale.from		= Vector3.Max(from, 0.1f * Vector3.one);
			tween_scale.duration	= _sec;
			tween_scale.to			= to;
			tween_scale.ignoreTimeScale = false;
			tween_scale.enabled		= true;
			tween_scale.Reset();
		}
		//----------------------------------------------
		if(m_NumberExpNow)
		{
			// The counter is first set to the current value instantly, then counts to the new
			// value over _sec; a zero _sec sets it instantly.
			CountNumber(m_NumberExpNow, _now_exp, 0.0f, 0);
			CountNumber(m_NumberExpNow,  next_exp, _sec, 0);

			Transform parent = m_NumberExpNow.transform.parent;
			if(parent && m_NumberExpMax)
			{
				int keta = MenuCommonNumber.GetDigitLength(_lvup_exp);
				// The current-exp block is offset left by the width of the required value's digits
				// so the two numbers line up.
				parent.localPosition = new Vector3(keta * -(m_NumberExpMax.Size.x + m_NumberExpMax.Padding.x),0.0f,0.0f);
			}
		}
		if(m_NumberExpMax)
		{
			CountNumber(m_NumberExpMax, _lvup_exp, 0.0f, 0);
		}
		// Needs m_NumberExpNow to be assigned.
		return m_NumberExpNow.GetComponent<MenuCommonNumberCountAnime>();
	}
    /// <summary>
    /// Tweens the popularity meter from now / required to (now + gain) / required of its full
    /// width; the caller keeps _lvup_exp above zero. Without a meter the end callback runs at once
    /// so waits on it do not hang.
    /// </summary>
    private void SetupPopularGauge(uint _get_exp, uint _now_exp, uint _lvup_exp, float _second, System.Action _on_end = null)
	{
		if(m_PopularGaugeObject != null) { m_PopularGaugeObject.SetActive( true ); }
		//----------------------------------------------
		uint next_exp = _now_exp + _get_exp;
		//----------------------------------------------
		TweenScale tween_scale = null;
		if(m_PopularMeter != null)
		{
			Vector3 gauge_scale	 = new Vector3(0.1f, m_popular_gauge_height, m_PopularMeter.transform.localScale.z);
			Vector3 from = new Vector3(m_popular_gauge_width * _now_exp / _lvup_exp, gauge_scale.y, gauge_scale.z);
			Vector3 to   = new Vector3(m_popular_gauge_width * next_exp / _lvup_exp, gauge_scale.y, gauge_scale.z);
			tween_scale = TweenScale.Begin(m_PopularMeter, _second, to);
			tween_scale.from		= Vector3.Max(from, 0.1f * Vector3.one);
			tween_scale.duration	= _second;
			tween_scale.to			= to;
			// The end callback fires when the tween finishes and sets the waiter's flag.
			tween_scale.onFinished	= delegate(UITweener x) { if(_on_end != null) { _on_end(); } };
			tween_scale.Reset();
		}
		else
		{
			if(_on_end != null) { _on_end(); }
		}
	}


    /// <summary>
    /// Centres the name and the message that follows it as one block on the screen: with a name
    /// width of 100 and message width of 60, the name starts at half-screen minus 80 and the
    /// message 100 units later. Returns early if the parts or labels are missing.
    /// </summary>
    private void BuildLevelUpMsg(string _chara_name, int _level)
	{
		if(m_WindowLevelUpParts == null) { return; }
		//----------------------------------------------
		UILabel chara_name = m_WindowLevelUpParts.CharaName;
		if(!chara_name) { return; }
		//----------------------------------------------
		UILabel chara_name_msg = m_WindowLevelUpParts.CharaNameMsg;
		if(!chara_name_msg) { return; }
		//----------------------------------------------
		if(chara_name != null && _chara_name != null)
		{
			// キャラ名の設定
			chara_name.text = _chara_name;
			//----------------------------------------------
			// キャラ名の位置を調整
			float name_width = chara_name.transform.localScale.x			* chara_name.relativeSize.x;
			float  msg_width = chara_name_msg.transform.localScale.x		* chara_name_msg.relativeSize.x;
			//----------------------------------------------
			Vector3 pos = chara_name.transform.localPosition;
			pos.x = Common.UI.ScreenHalf.x - 0.5f * (name_width + msg_width);
			chara_name.transform.localPosition = pos;
			//----------------------------------------------
			if(chara_name_msg)
			{
				pos.x += name_width;
				chara_name_msg.transform.localPosition = pos;
			}
		}
		//----------------------------------------------
		// レベルの設定
		if(m_WindowLevelUpParts.LevelNum)
		{
			m_WindowLevelUpParts.LevelNum.text = _level.ToString();
		}
	}
    /// <summary>
    /// Same centring as BuildLevelUpMsg for the gathering skill window.
    /// </summary>
    private void BuildPickLevelUpMsg(string _skill_name, int _level)
	{
		if(m_WindowPickLevelUpParts == null) { return; }
		//----------------------------------------------
		UILabel chara_name = m_WindowPickLevelUpParts.PickSkillName;
		if(!chara_name) { return; }
		//----------------------------------------------
		UILabel chara_name_msg = m_WindowPickLevelUpParts.PickSkillMsg;
		if(!chara_name_msg) { return; }
		//----------------------------------------------
		if(chara_name != null && _skill_name != null)
		{
			// スキル名の設定
			chara_name.text = _skill_name;
			//----------------------------------------------
			// スキル名の位置を調整
			float name_width = chara_name.transform.localScale.x			* chara_name.relativeSize.x;
			float  msg_width = chara_name_msg.transform.localScale.x		* chara_name_msg.relativeSize.x;
			//----------------------------------------------
			Vector3 pos = chara_name.transform.localPosition;
			pos.x = Common.UI.ScreenHalf.x - 0.5f * (name_width + msg_width);
			chara_name.transform.localPosition = pos;
			//----------------------------------------------
			if(chara_name_msg)
			{
				pos.x += name_width;
				chara_name_msg.transform.localPosition = pos;
			}
		}
		//----------------------------------------------
		// レベルの設定
		if(m_WindowPickLevelUpParts.PickLevelNum)
		{
			m_WindowPickLevelUpParts.PickLevelNum.text = _level.ToString();
		}
	}
    /// <summary>
    /// Same centring as BuildLevelUpMsg for the crafting skill window.
    /// </summary>
    private void BuildMakeLevelUpMsg(string _skill_name, int _level)
	{
		if(m_WindowMakeLevelUpParts == null) { return; }
		//----------------------------------------------
		UILabel chara_name = m_WindowMakeLevelUpParts.MakeSkillName;
		if(!chara_name) { return; }
		//----------------------------------------------
		UILabel chara_name_msg = m_WindowMakeLevelUpParts.MakeSkillMsg;
		if(!chara_name_msg) { return; }
		//----------------------------------------------
		if(chara_name != null && _skill_name != null)
		{
			// スキル名の設定
			chara_name.text = _skill_name;
			//----------------------------------------------
			// スキル名の位置を調整
			float name_width = chara_name.transform.localScale.x			* chara_name.relativeSize.x;
			float  msg_width = chara_name_msg.transform.localScale.x		* chara_name_msg.relativeSize.x;
			//----------------------------------------------
			Vector3 pos = chara_name.transform.localPosition;
			pos.x = Common.UI.ScreenHalf.x - 0.5f * (name_width + msg_width);
			chara_name.transform.localPosition = pos;
			//----------------------------------------------
			if(chara_name_msg)
			{
				pos.x += name_width;
				chara_name_msg.transform.localPosition = pos;
			}
		}
		//----------------------------------------------
		// レベルの設定
		if(m_WindowMakeLevelUpParts.MakeLevelNum)
		{
			m_WindowMakeLevelUpParts.MakeLevelNum.text = _level.ToString();
		}
	}


    /// <summary>
    /// Counts duplicate ids so each distinct item takes one line, with the count shown only when
    /// above one. The window grows 32 units per distinct id beyond the first, added to its current
    /// scale.
    /// </summary>
    private void BuildDropItemMsg(BattleManager.QuestDropItem _item_id_array)
	{
		if(m_WindowDropItemParts == null) { return; }
		//----------------------------------------------
		UILabel msg = m_WindowDropItemParts.Msg;
		if(!msg) { return; }
		//----------------------------------------------
		UISprite window = m_WindowDropItemParts.Window;
		if(!window) { return; }
		//----------------------------------------------
		Dictionary<uint, int> item_id_num_pair = new Dictionary<uint, int>();
		//----------------------------------------------
		foreach(uint item_id in _item_id_array.drop_item_id_array)
		{
			if(item_id_num_pair.ContainsKey(item_id))
			{
				item_id_num_pair[item_id]++;
			}
			else
			{
				item_id_num_pair.Add(item_id, 1);
			}
		}
		//----------------------------------------------
		window.transform.localScale = window.transform.localScale + Vector3.up * 32.0f * (item_id_num_pair.Count - 1);
		//----------------------------------------------
		string msg_ = string.Empty;
		GDSItemConfig config = GameDataManager.ItemConfig;
		int index = 0;
		string item_num_format = GameDataManager.SystemText.SearchTextString("sys_item_num");
		foreach(uint item_id in item_id_num_pair.Keys)
		{
			GDSItemConfig.BaseInfo item = config.SearchAll(item_id);
			if(item != null)
			{
				if(index != 0) { msg_ += "\n"; }
				//----------------------------------------------
				string item_msg = string.Format(item_num_format, GameDataManager.SystemText.SearchTextString("sys_item_rare_color", item.rare_rank), MenuUtil.GetWindowMenuItemName(item), item_id_num_pair[item_id]);
				// A single item uses the rarity colour tag and name directly instead of the count
				// format.
				if(item_id_num_pair[item_id] == 1)
				{
					item_msg = GameDataManager.SystemText.SearchTextString("sys_item_rare_color", item.rare_rank) + MenuUtil.GetWindowMenuItemName(item);
				}
				msg_ += item_msg;
				index++;
			}
		}
		// The final text combines the quest title and the item lines through the quest drop
		// format.
		msg.text = string.Format(GameDataManager.SystemText.SearchTextString("battle_result_msg_quest_drop"), _item_id_array.quest_title, msg_);
	}


    /// <summary>
    /// Builds one line per boss item entry; the message text variant 0 includes the dropped money
    /// and variant 1 is used when no money dropped.
    /// </summary>
    private void BuildGrandBossDropItemMsg(BattleManager.GrandBossItem _item_id_array)
	{
		if(m_WindowDropItemParts == null) { return; }
		//----------------------------------------------
		UILabel msg = m_WindowDropItemParts.Msg;
		if(!msg) { return; }
		//----------------------------------------------
		UISprite window = m_WindowDropItemParts.Window;
		if(!window) { return; }
		//----------------------------------------------
		window.transform.localScale = window.transform.localScale + Vector3.up * 32.0f * (_item_id_array.item_info.Length - 1);
		//----------------------------------------------
		string msg_ = string.Empty;
		GDSItemConfig config = GameDataManager.ItemConfig;
		int index = 0;
		string item_num_format = GameDataManager.SystemText.SearchTextString("sys_item_num");
		foreach(BattleManager.GrandBossItem.ItemInfo info in _item_id_array.item_info)
		{
			GDSItemConfig.BaseInfo item = config.SearchAll(info.item_id);
			if(item != null)
			{
				if(index != 0) { msg_ += "\n"; }
				//----------------------------------------------
				string item_msg = string.Format(item_num_format, GameDataManager.SystemText.SearchTextString("sys_item_rare_color", item.rare_rank), MenuUtil.GetWindowMenuItemName(item), info.item_num);
				if(info.item_num == 1)
				{
					item_msg = GameDataManager.SystemText.SearchTextString("sys_item_rare_color", item.rare_rank) + MenuUtil.GetWindowMenuItemName(item);
				}
				msg_ += item_msg;
				index++;
			}
		}
		if(_item_id_array.drop_money > 0)
		{
			msg.text = string.Format(GameDataManager.SystemText.SearchTextString("battle_result_msg_graboss_drop", 0), msg_, _item_id_array.drop_money);
		}
		else
		{
			msg.text = string.Format(GameDataManager.SystemText.SearchTextString("battle_result_msg_graboss_drop", 1), msg_);
		}
	}


    /// <summary>
    /// Builds one line per bonus entry, using the count format only when item_num is not 1, and
    /// wraps the lines in the caller's message text.
    /// </summary>
    private void BuildBonusDropItemMsg(BattleManager.ItemInfo[] _info, string _win_msg_text_id)
	{
		if(m_WindowDropItemParts == null) { return; }
		//----------------------------------------------
		UILabel msg = m_WindowDropItemParts.Msg;
		if(!msg) { return; }
		//----------------------------------------------
		UISprite window = m_WindowDropItemParts.Window;
		if(!window) { return; }
		//----------------------------------------------
		window.transform.localScale = window.transform.localScale + Vector3.up * 32.0f * (_info.Length - 1);
		//----------------------------------------------
		string msg_ = string.Empty;
		GDSItemConfig config = GameDataManager.ItemConfig;
		int index = 0;
		string item_num_format = GameDataManager.SystemText.SearchTextString("sys_item_num");
		foreach(BattleManager.ItemInfo info in _info)
		{
			GDSItemConfig.BaseInfo item = config.SearchAll(info.item_id);
			if(item != null)
			{
				if(index != 0) { msg_ += "\n"; }
				//----------------------------------------------
				string item_msg = string.Format(item_num_format, GameDataManager.SystemText.SearchTextString("sys_item_rare_color", item.rare_rank), MenuUtil.GetWindowMenuItemName(item), info.item_num);
				if(info.item_num == 1)
				{
					item_msg = GameDataManager.SystemText.SearchTextString("sys_item_rare_color", item.rare_rank) + MenuUtil.GetWindowMenuItemName(item);
				}
				msg_ += item_msg;
				index++;
			}
		}
		msg.text = string.Format(GameDataManager.SystemText.SearchTextString(_win_msg_text_id), msg_);
	}


    /// <summary>
    /// Returns the existing component of type T or adds one, so repeated calls never stack
    /// duplicates.
    /// </summary>
    private static T AddComponentCheckNoDuplication<T>(GameObject go) where T : Component
	{
		T acnd = go.GetComponent<T>();
		if(acnd == null) { acnd = go.AddComponent<T>(); }
		return acnd;
	}


    /// <summary>
    /// Waits up to _sec of scaled time and ends early once skipping.
    /// </summary>
    private IEnumerator WaitSeconds(float _sec)
	{
		float time = 0.0f;
		while (time < _sec && !IsSkip)
		{
			time += Time.deltaTime;
			yield return null;
		}
	}


    /// <summary>
    /// Activates the telop and restarts its TweenPosition; the OnShowLvUpTelop callback only runs
    /// when the telop has such a tween.
    /// </summary>
    private void ViewTelop(GameObject _telop_object)
	{
		if(!_telop_object) { return; }
		//----------------------------------------------
		_telop_object.SetActive(true);
		TweenPosition tween_pos = _telop_object.GetComponent<TweenPosition>();
		if(!tween_pos) { return; }
		//----------------------------------------------
		tween_pos.enabled = true;
		tween_pos.Reset();

        if( OnShowLvUpTelop != null )
            OnShowLvUpTelop();
    }


    /// <summary>
    /// Runs through MonoBehaviour.StartCoroutine, so the burst waits for the effect resource
    /// independently of the flow that triggered it.
    /// </summary>
    private void PlayLvUpEffect(Transform _trans_parent)
	{
		StartCoroutine(PlayLvUpEffect_Coroutine(_trans_parent));
	}


    private IEnumerator PlayLvUpEffect_Coroutine(Transform _trans_parent)
	{
		while(!EffectManager.IsLoadedResource(EFFECT_CLACKER)) { yield return null; }
		GameObject eff = EffectManager.CreateGameObject(EFFECT_CLACKER);
		if(eff)
		{
			// The effect is parented beside the telop and every child is moved to the telop's
			// layer so the same UI camera renders it.
			eff.transform.parent = _trans_parent.parent;
			eff.layer = _trans_parent.gameObject.layer;
			foreach(Transform trans in eff.GetComponentsInChildren<Transform>())
			{
				trans.gameObject.layer = eff.layer;
			}
			eff.transform.localPosition = new Vector3(320.0f, -568.0f);
			// Rotated 180 degrees about the y axis and placed at a fixed point with a uniform 200
			// scale.
			eff.transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
			eff.transform.localScale    = new Vector3(200.0f, 200.0f, 200.0f);
		}
	}


    private void FadeinWidgets(GameObject _game_object, float _fade_sec)
	{
		m_coroutiner.Start(FadeWidgets(_game_object, 0.0f, 1.0f, _fade_sec));
	}


    private void FadeoutWidgets(GameObject _game_object, float _fade_sec)
	{
		m_coroutiner.Start(FadeWidgets(_game_object, 1.0f, 0.0f, _fade_sec));
	}


    /// <summary>
    /// Collects the widgets on the object and its children and lerps all their alpha each frame.
    /// The loop runs at least one frame; with a zero duration the ratio is infinite, Lerp clamps,
    /// and the target alpha is applied on the first frame.
    /// </summary>
    private IEnumerator FadeWidgets(GameObject _game_object, float _from_alpha, float _to_alpha, float _fade_sec)
	{
		if(!_game_object) { yield break; }
		//----------------------------------------------
		_game_object.SetActive(true);
		//----------------------------------------------
		UIWidget my_widget	  = _game_object.GetComponent<UIWidget>();
		UIWidget[] child_widgets = _game_object.GetComponentsInChildren<UIWidget>();
		UIWidget[] all_widgets;
		if(my_widget)
		{
			all_widgets = new UIWidget[child_widgets.Length + 1];
			all_widgets[child_widgets.Length] = my_widget;
		}
		else
		{
			all_widgets = new UIWidget[child_widgets.Length];
		}
		// Child widgets fill the front of the array, and the object's own widget, when present,
		// takes the last slot.
		System.Array.Copy(child_widgets, all_widgets, child_widgets.Length);
		//----------------------------------------------
		float time = 0.0f;
		do
		{
			time += Time.deltaTime;
			float rat = time / _fade_sec;
			float alpha = Mathf.Lerp(_from_alpha, _to_alpha, rat);
			for(int i=0; i<all_widgets.Length; ++i)
			{
				all_widgets[i].alpha = alpha;
			}
			yield return null;
		}
		while(time < _fade_sec);
		//----------------------------------------------
	}


    /// <summary>
    /// Sets the digit count for the target, ensures exactly one count-animation component, and
    /// either animates to the value over _sec or, for zero, sets the number and redraws at once.
    /// </summary>
    private static void CountNumber(MenuCommonNumber _number, int _num, float _sec, int _snd_id)
	{
		if(!_number) { return; }
		//----------------------------------------------
		_number.Digit = MenuCommonNumber.GetDigitLength(_num);
		MenuCommonNumberCountAnime mcnca = MenuBattleResult.AddComponentCheckNoDuplication<MenuCommonNumberCountAnime>(_number.gameObject);
		mcnca.ToNumber  = _num;
		mcnca.Dulation  = _sec;
		mcnca.SECount   = _snd_id;

		if(_sec > 0.0f)
		{
			_number.ExecuteAnimetion();
		}
		else
		{
			_number.Number = _num;
			_number.UpdateNumberIcon(true);
		}
	}


    /// <summary>
    /// Sets the value immediately and then plays the number's animation.
    /// </summary>
    private static void PopupNumber(MenuCommonNumber _number, int _num)
	{
		if(!_number) { return; }
		//----------------------------------------------
		_number.Digit  = MenuCommonNumber.GetDigitLength(_num);
		_number.Number = _num;
		_number.UpdateNumberIcon(true);
		_number.ExecuteAnimetion();
	}


    private void Update()
	{
		// The only place m_coroutiner advances, one step per frame.
		if(m_coroutiner != null) { m_coroutiner.MoveNext(); }
		//----------------------------------------------
		TweenScale tween_scale = m_ExpGauge.GetComponent<TweenScale>();
		//----------------------------------------------
		if(tween_scale != null && tween_scale.enabled && m_is_add_exp)
		{
			// The counting sound is requested every frame while the gauge tween runs after an exp
			// add.
			SoundManager.Play(SND_TYP.SE, SE_ID_EXP_COUNT);
		}
	}


    /// <summary>
    /// Standalone fame result: saves and disables UI control, loads and instantiates this screen,
    /// runs ViewFameResult at fixed heights, drops the resource once instantiated, waits for IsEnd,
    /// destroys the instance and restores the saved UI control state.
    /// </summary>
    public static IEnumerator ShowFameResult(ResultInfo _info)
	{
		bool enable = GameManager.IsEnableUIControl();
		GameManager.DisableUIControl();
		MenuResourceManager.LoadResource(MenuBattleResult.RES_BATTLE_RESULT_NAME);
		while(!MenuResourceManager.IsLoadedResource(MenuBattleResult.RES_BATTLE_RESULT_NAME)) { yield return null; }
		MenuBattleResult menu_result = MenuResourceManager.CreateGameObject<MenuBattleResult>(MenuBattleResult.RES_BATTLE_RESULT_NAME);//プレハブ結果画面に
		menu_result.gameObject.SetActive(true);
		menu_result.ViewFameResult(_info, -672.0f, -200.0f, -432.0f);
		MenuResourceManager.RemoveResource(MenuBattleResult.RES_BATTLE_RESULT_NAME);
		while(!menu_result.IsEnd) { yield return null; }
		Destroy(menu_result.gameObject);
		GameManager.SetEnableUIControl(enable);
	}


    /// <summary>
    /// Value type, so assignments and parameters copy it; SetFameResult must be called on the
    /// variable that is later passed on.
    /// </summary>
    public struct ResultInfo
	{
		public ExpType exp_type;//スキルタイプ（ジョブ、採集、合成、名声）
		public int prev_lv;//ジョブ：マイルームのレベル、採集：採集レベル、合成：ギルドレベル、名声：公爵領や伯爵領のレベル
		public int now_lv;//現在のレベル（固定）
		public int prev_exp;//前回の経験値
		public int get_exp;//獲得経験値
		public GameDataCommon.JOB job;//現在の職業種別（マイルーム版だけ？）
		public bool is_battle;//戦闘でのジョブアップか（マイルーム版だけ？）
		public uint map_id;//獲得経験値を得たマップのID
		public int prev_pop_lv;//前回の領地レベル
		public int now_pop_lv;//今回の領地レベル（固定）
		public int prev_pop_exp;//前回の領地の経験値
		public int get_pop_exp;//領地で獲得した経験値

        public void Reset()
		{
			this.exp_type			= ExpType.Normal;
			this.prev_lv			= 0;
			this.now_lv				= 0;
			this.prev_exp			= 0;
			this.get_exp			= 0;
			this.job				= GameDataCommon.JOB.NONE;
			this.is_battle			= false;
			this.map_id				= 0;
			this.prev_pop_lv		= 0;
			this.now_pop_lv			= 0;
			this.prev_pop_exp		= 0;
			this.get_pop_exp		= 0;
		}

        /// <summary>
        /// True only for a fame result on a town map with some popularity or fame gain.
        /// </summary>
        public bool IsValidFameResult()
		{
			return this.exp_type == ExpType.Fame && GDSMapConfig.GetMapType(this.map_id) == GDSMapConfig.MAP_TYPE.TOWN && (this.get_pop_exp != 0 || this.get_exp != 0);
		}


        /// <summary>
        /// Reads the player's current popularity and fame as the "previous" values, so it must run
        /// before the new totals are written to player data. Gains are the new sums minus the
        /// current sums: a current popularity total of 500 and a new total of 650 give get_pop_exp
        /// 150.
        /// </summary>
        public void SetFameResult(uint _map_id, int _new_pop_exp_sum, int _pop_lv, int _new_fame_exp_sum, int _fame_lv)
		{
			this.Reset();
			this.exp_type			= ExpType.Fame;
			this.map_id				= _map_id;
			//----------------------------------------------
			this.prev_pop_lv		= PlayDataManager.PlayerData.GetPopularLv(_map_id);
			this.now_pop_lv			= _pop_lv;
			this.prev_pop_exp		= (int)PlayDataManager.PlayerData.GetPopularNowExp(_map_id);
			int prev_pop_exp_sum	= (int)PlayDataManager.PlayerData.CalcPopularExpSum(_map_id);
			this.get_pop_exp		= _new_pop_exp_sum - prev_pop_exp_sum;
			//----------------------------------------------
			this.prev_lv			= PlayDataManager.PlayerData.PlayerStatus.FameLv;
			this.now_lv				= _fame_lv;
			this.prev_exp			= (int)PlayDataManager.PlayerData.PlayerStatus.GetFameNowExp();
			this.get_exp			= _new_fame_exp_sum - (int)PlayDataManager.PlayerData.PlayerStatus.CalcFameExpSum(true);
		}
	}

}
