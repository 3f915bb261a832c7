/*
 * Runs the low-stamina window: a message panel explaining the shortage and a choice panel of
 * coin-priced heal buttons. Setup hides all three panels, fills the price labels from outside
 * parameters and sets the message. Show fades the message in and Hide fades everything out. Fade
 * cross-fades between the message and the choice panels and spawns or ends the coin effect, while
 * HealStaminaAction hides the window, sends the heal request and refreshes the status display.
 * Coroutines started on m_coroutiner only advance when this component's Update calls MoveNext.
 */
using UnityEngine;
using System.Collections;

public class MenuStaminaWindow : MonoBehaviour
{
    [SerializeField] private UIPanel m_front_panel = null;//!< [フロント]パネル
    [SerializeField] private UIPanel m_back_panel = null;//!< [バック]パネル.
    [SerializeField] private UIPanel m_less_stamina_panel = null;//!< スタミナ不足表示用パネル
    [SerializeField] private UILabel m_less_stamina_message = null;//!< 表示メッセージ
    [SerializeField] private BoxCollider m_stamina_heal_button_col = null;//!< スタミナ回復ボタン
    [SerializeField] private UILabel m_stamina_heal_ten_label = null;//!< スタミナ10回復リテキスト
    [SerializeField] private UILabel m_stamina_heal_single_coin_num = null;//!< 単独ボタンの値段
    [SerializeField] private UILabel m_stamina_heal_all_coin_num = null;//!< 全回復ボタンの値段
    [SerializeField] private Camera m_stamina_camera = null;//!< 拡大カメラ
    [SerializeField] private Camera m_select_camera = null;//!< セレクトカメラ
    
    public enum MESSAGE_TYPE{
		NORMAL = 0,//!< 通常の不足メッセージ
		INTO_DUNGEON,//!< ダンジョン突入
		INTO_GURAND_BOSS,//!< グランドボス突入
		DISABLE_GO_TO_NEXT_FLOOR,//!< フロア進行
    }
    
    
    
    public enum Depth{
		Default,//!< [初期状態]
		Field,//!< [木箱]
    }
    
    
    /// <summary>
    /// Drives Fade and HealStaminaAction; it is stepped once per frame from Update.
    /// </summary>
    private Coroutiner m_coroutiner = new Coroutiner();//!< コルーチナー
    /// <summary>
    /// Coin effect created when the choice panel is shown; Fade ends it when the choice panel is
    /// hidden again.
    /// </summary>
    private GameObject m_obj_fairy_coin = null;//!< effect
    
    // Resourcesから読み込む際のファイル名.
	static public readonly string	MENU_NAME_FAIRY_COIN = "FairyCoin";
    
    
    private bool m_is_show = false;
    public bool IsShow{get{return m_is_show;} }//!< 表示しているか
    
    
	private MESSAGE_TYPE m_message_type;
    public MESSAGE_TYPE MessageType{get{return m_message_type;} }//!< 表示しているメッセージタイプ
    
    /**
	 *  いろいろ設定.
	 */
    public void Setup( MESSAGE_TYPE _message_type ){
    	m_less_stamina_panel.alpha = 0;
    	m_front_panel.alpha = 0;
    	m_back_panel.alpha = 0;
	    m_stamina_heal_ten_label.text = string.Format(GameDataManager.SystemText.SearchTextString("stamina_ten_heal_button"), GameDataManager.OutSideParam.Param.heal_stamina_point_fairy_coin);
		m_stamina_heal_single_coin_num.text = GameDataManager.OutSideParam.Param.delta_fairy_coin_heal_stamina_single.ToString();
		m_stamina_heal_all_coin_num.text =  GameDataManager.OutSideParam.Param.delta_fairy_coin_heal_stamina_all.ToString();
		ChangeText ( _message_type );
    }
    
    // Update is called once per frame
	void Update ()
	{
		m_coroutiner.MoveNext();
	}
    
    /**
	 *  テキスト変更.
	 */
    public void ChangeText( MESSAGE_TYPE _message_type ){
    	// Tags are indexed by the enum's integer value, so their order must match MESSAGE_TYPE:
    	// NORMAL picks the first and DISABLE_GO_TO_NEXT_FLOOR the fourth.
    	string[] tag={"stamina_less_message_normal"
					, "stamina_less_message_into_dangeon"
					, "stamina_less_message_into_grand_boss"
					, "stamina_less_message_in_dangeon_floor"
					};
    	m_message_type = _message_type;
    	
	    m_less_stamina_message.text = GameDataManager.SystemText.SearchTextString(tag[(int)_message_type]);
    }
    
    /**
	 *  表示.
	 */
    public void Show( float _fade_time = 0.3f ){
    	//操作ロック.
    	m_stamina_heal_button_col.enabled =false;
    	// The heal button stays unclickable until the message fade finishes and the onFinished
    	// handler enables it again.
    	TweenAlpha tween = TweenAlpha.Begin(m_less_stamina_panel.gameObject, _fade_time, 1.0f );
    	tween.Play( true );
    	//演出終了時操作ロック解除
		tween.onFinished = ( UITweener _tween) => {
			m_stamina_heal_button_col.enabled =true;
		};
		m_is_show = true;
    }
    
    /**
	 *  非表示.
	 */
    public void Hide(){
    	//操作ロック.
    	m_stamina_heal_button_col.enabled =false;
    	// Fades the choice and message panels to 0 over 0.3 seconds.
    	m_coroutiner.Start( Fade(0, 0, 1.0f, 0.3f) );
    	m_is_show = false;
    }
    
    /**
	 *  非表示.
	 */
    public void Hide( float _fade_time ){
    	//操作ロック.
    	m_stamina_heal_button_col.enabled =false;
    	m_coroutiner.Start( Fade(0, 0, 1.0f, _fade_time) );
    	m_is_show = false;
    }
    
    
    
    private void OnHealStaminaClick( GameObject _go ){
    	//操作ロック.
    	m_stamina_heal_button_col.enabled =false;
    	// Shows the choice panels and fades the message out.
    	m_coroutiner.Start( Fade( 1, 0, 0 ) );
    }
    
    private void OnReturnClick( GameObject _go ){
    	// Hides the choice panels and brings the message back, which re-enables the heal button
    	// when that fade ends.
    	m_coroutiner.Start( Fade( 0, 1, 1 ) );
    }
    
	/**
	 *  フェード.
	 */
	private IEnumerator Fade(float _choice_dst, float _less_dst,float _others_dst, float _fade_time = 0.3f ){
		//選択ボタンなら演出を表示する.
		if( _choice_dst > 0 ){
    		// The coin effect is loaded and waited on frame by frame before it is instantiated;
    		// the loaded resource is removed right after instantiation.
    		MenuResourceManager.LoadResource( MENU_NAME_FAIRY_COIN, 0);
			while( ! MenuResourceManager.IsLoadedResource( MENU_NAME_FAIRY_COIN ) )	{
				yield return null;
			}
			
			
			m_obj_fairy_coin = MenuResourceManager.CreateGameObject( MENU_NAME_FAIRY_COIN );

			// 読込完了したのでResourceAPIで読み込んだファイルを消す.
			MenuResourceManager.RemoveResource( MENU_NAME_FAIRY_COIN );
			
			//表示
			if(m_obj_fairy_coin)
			{
				m_obj_fairy_coin.transform.parent		= m_front_panel.transform;
				m_obj_fairy_coin.transform.localPosition= new Vector3(0f, 85f, 0f);
				m_obj_fairy_coin.transform.localScale	= Vector3.one;
				
				MenuFairyCoin coin = m_obj_fairy_coin.GetComponent<MenuFairyCoin>();
				if( coin )
				{
					coin.Play();
				}
			}
		}
		else if( m_obj_fairy_coin ) {
			// When the choice panel fades out, a coin effect left from an earlier show is ended at
			// once.
			MenuFairyCoin coin = m_obj_fairy_coin.GetComponent<MenuFairyCoin>();
			if(coin) {
					//強制終了
					coin.End( true );
			}
		}
    	
    	TweenAlpha tween_front = TweenAlpha.Begin(m_front_panel.gameObject, _fade_time, _choice_dst);
    	tween_front.Play( true );

    	TweenAlpha tween_back = TweenAlpha.Begin(m_back_panel.gameObject, _fade_time, _choice_dst);
    	tween_back.Play( true );
    	
    	//フェード
    	MenuCommonButtonFairyCoin[] btns = m_front_panel.GetComponentsInChildren<MenuCommonButtonFairyCoin>( );
    	// Each fairy-coin button under the front panel is told to hide; on a fade-out a timer also
    	// releases that button's action lock and global UI control once the fade time has passed.
    	// The timer runs through StartCoroutine, not m_coroutiner.
    	if( btns != null &&btns.Length > 0){
    		foreach (MenuCommonButtonFairyCoin btn in btns) {
				btn.OnHide();
				if( 0 >= _choice_dst ){
					//操作ロックタイマ
					StartCoroutine( WaitEndAndReturnEnableControl( btn, _fade_time ) );
				}
			}
    	}
    	
    	
    	//文字フェード
		//操作ロック.
    	m_stamina_heal_button_col.enabled =false;
    	TweenAlpha tween = TweenAlpha.Begin(m_less_stamina_panel.gameObject, _fade_time,  _less_dst);
    	//演出終了時操作ロック解除
		tween.onFinished = ( UITweener _tween) => {
			// The heal button is re-enabled only when the message fades fully in; fading it to 0
			// leaves the button locked.
			m_stamina_heal_button_col.enabled =  _less_dst == 1.0f;
		};
    	tween.Play( true );
	}
	
	
	
	private void OnStaminaHealFullClick(GameObject _go)
	{
		// The window is hidden before the checks, so a click with too few coins or full stamina
		// still closes it.
		Hide();
		
		//お金が足りなければ弾く.
		if( PlayDataManager.PlayerData.FairyCoin < GameDataManager.OutSideParam.Param.delta_fairy_coin_heal_stamina_all ) {
			return;
		}
		
		//スタミナ回復最大.
		if ( PlayDataManager.PlayerData.StaminaPoint >= 10000 )	{
			return;
		}
		
		
		// Heals up to the cap of 10000: at 9400 stamina the heal amount is 600.
		m_coroutiner.Start( HealStaminaAction( 10000 - PlayDataManager.PlayerData.StaminaPoint, GameDataManager.OutSideParam.Param.delta_fairy_coin_heal_stamina_all ) );
			
	}
	
	
	private void OnStaminaHeal10Click(GameObject _go)
	{
		Hide();
		
		//お金が足りなければ弾く.
		if( PlayDataManager.PlayerData.FairyCoin < GameDataManager.OutSideParam.Param.delta_fairy_coin_heal_stamina_single ) {
			return;
		}
		
		//スタミナ回復最大.
		if ( PlayDataManager.PlayerData.StaminaPoint >= 10000 )	{
			return;
		}
		
		// Heals the configured amount for the single price; the coin check above uses the same
		// single price.
		m_coroutiner.Start( HealStaminaAction( GameDataManager.OutSideParam.Param.heal_stamina_point_fairy_coin, GameDataManager.OutSideParam.Param.delta_fairy_coin_heal_stamina_single ) );
	}
	
	
	
	private IEnumerator HealStaminaAction( int _heal_val, int _delta_fairy_coin )
	{
		// UI input stays blocked for the whole sequence: fade-out, request and status refresh.
		GameManager.DisableUIControl();
		
		yield return m_coroutiner.StartChild( Fade(0, 0, 1.0f, 0.3f ), null );

		
		{// HTTP通信
			bool is_end = false;
			// The recover type comes from the coin cost alone. A cost equal to the full-heal price
			// sends All; any other cost sends Single.
			Net.ApiCommonData.StaminaRecoverType type = _delta_fairy_coin == GameDataManager.OutSideParam.Param.delta_fairy_coin_heal_stamina_all ? Net.ApiCommonData.StaminaRecoverType.All : Net.ApiCommonData.StaminaRecoverType.Single;
			yield return m_coroutiner.StartChild( MenuGameDataUtil.SendStaminaHealCoroutine( type, _delta_fairy_coin, (bool _is_ok) => { is_end = true; } ), null );

			// The callback sets is_end whatever _is_ok is, so a failed request still continues to
			// the sound and status refresh below.
			while ( ! is_end ) {
				yield return null;
			}
		}
		
		// Plays a sound effect, refreshes the main status menu, then re-enables the UI control
		// disabled at the start.
		SoundManager.Play(SND_TYP.SE, 41060, 1.0f, 0.0f, 0.0f);
		MenuMainStatus.UpdateMainStatusMenu(false);
		GameManager.EnableUIControl();
	}
	
	private void OnOtherWindowFadeInFnc()
	{
		// Fades the front panel from 1 to 0 over 0.2 seconds; setting from restarts the fade at
		// full opacity.
		TweenAlpha tween = TweenAlpha.Begin(m_front_panel.gameObject, 0.2f, 0.0f);
		if (tween) {
			tween.from = 1.0f;
			tween.Play(true);
		}
	}
	
	private void OnOtherWindowFadeOutFnc(bool _result)
	{
		// The front panel fades back in only when _result is false; on true it stays hidden.
		if (!_result) {
			TweenAlpha tween = TweenAlpha.Begin(m_front_panel.gameObject, 0.2f, 1.0f);
			if (tween) {
				tween.from = 0.0f;
				tween.Play(true);
			}
		}
	}
	
	/**
	 * 操作ロック解除
	 */
	private IEnumerator WaitEndAndReturnEnableControl( MenuCommonButtonFairyCoin _btn, float _time)
	{
		yield return new WaitForSeconds(_time);

		//ロック解除
		if (_btn.IsActionLock) {
			_btn.IsActionLock = false;
			GameManager.EnableUIControl();
		}
	}
	
	public void SetDepth(Depth _depth)
	{
		switch (_depth)
		{
		case Depth.Default:
			// The select camera stays at depth 40 in both settings, above the stamina camera;
			// Field only raises the stamina camera from 9 to 10.
			m_stamina_camera.depth = 9;
			m_select_camera.depth = 40;
			break;

		case Depth.Field:
			m_stamina_camera.depth = 10;
			m_select_camera.depth = 40;
			break;
		}
	}
}
