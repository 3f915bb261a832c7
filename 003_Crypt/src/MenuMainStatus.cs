/*
 * Keeps one persistent status bar with its own camera: party HP/MP bars, gold, fairy coins,
 * stamina and a status card badge, updated through static methods that act on the single instance.
 * The first instance reparents under GameManager.globalObject when it exists, stores its child
 * camera at depth CAMERA_DEPTH and becomes the instance. Once a camera is stored, any later copy
 * reactivates the stored instance and destroys itself. Start fills every widget from
 * PlayDataManager.PlayerData; each frame Update requests stamina healing while stamina is below
 * 10000 and refreshes the stamina display.
 */
using UnityEngine;
using System;
using Net;

public class MenuMainStatus : MonoBehaviour {

	private static MenuMainStatus s_Instance = null;
	/// <summary>
	/// Awake's duplicate check tests this field, not s_Instance.
	/// </summary>
	private static Camera s_MenuCamera = null;


	//
    // インスペクタで登録するオブジェクト
    //

    [SerializeField] private MenuCommonBar[] m_HPBar;
    /// <summary>
    /// Indexed by party slot. SetActiveHPMP indexes both arrays unchecked, and UpdateMainStatusMenu
    /// walks slots up to m_HPBar.Length, so m_MPBar needs at least as many entries.
    /// </summary>
    [SerializeField] private MenuCommonBar[] m_MPBar;
	[SerializeField] private UILabel m_Gold;
	/// <summary>
	/// Optional second gold label that always gets the same text as m_Gold.
	/// </summary>
	[SerializeField] private UILabel m_GoldShw;
	[SerializeField] private UILabel m_FairyCoin;
	[SerializeField] private MenuCommonBar m_StaminaBar;
	[SerializeField] private UILabel m_StaminaParam;
	[SerializeField] private UILabel m_HealStaminaTime;
	[SerializeField] private GameObject m_Offset;
	[SerializeField] private GameObject m_StatusCardNode;
	[SerializeField] private UISprite m_StatusCardSprite;

	/// <summary>
	/// Applied to the camera in Awake; SetDepth can change the camera later.
	/// </summary>
	public static int CAMERA_DEPTH = 41;
	
	//
    // 初期化
    //

	void Awake(){
		if( s_MenuCamera != null ) {
			if( s_Instance != null ) s_Instance.gameObject.SetActive( true );
			// Destroyed at once inside Awake, so the copy never runs Start or Update.
			DestroyImmediate( this.gameObject );
			return;
		}
		
		if( GameManager.globalObject != null ) this.transform.parent = GameManager.globalObject.transform;
		
		s_MenuCamera = this.gameObject.GetComponentInChildren<Camera>();
		s_MenuCamera.depth = CAMERA_DEPTH;
		
		s_Instance = this;
	}
    
	void Start()
	{
		// Passes true for _not_anim on the first fill.
		UpdateMainStatusMenu(true);
	}

	public static bool IsExistInstance {
		get{
			return ( s_Instance != null );
		}
	}

    //
    // スタミナの回復要求と表示更新
    //
	void Update()
	{
		var rPlayer = PlayDataManager.PlayerData;

		// 10000 is treated as the stamina maximum here and in UpdateMainStatusMenu; the request is
		// made only below it, with the hourly amount from OutSideParam.
		if(rPlayer.StaminaPoint < 10000){
			int HealStaminaPoint = GameDataManager.OutSideParam.Param.heal_stamina_point_in_hour;
			rPlayer.HealStaminaRequest(HealStaminaPoint);
		}
		
		// プレイヤーデータからスタミナ表示を更新する
		UpdateStamina(PlayDataManager.PlayerData.StaminaPoint, 10000, PlayDataManager.PlayerData.NextStaminaHealTime, false);
	}

	//
	// メニュー処理止める
	//
	public static void DisableMenu()
	{
		// Deactivating the instance's GameObject also stops its Update, so stamina healing
		// requests stop too.
		if( s_Instance != null ) s_Instance.gameObject.SetActive(false);
	}
	
	//
	// メニュー処理
	//
	public static void EnableMenu()
	{
		if( s_Instance != null ) s_Instance.gameObject.SetActive(true);
	}

	//
	// メニュー起動状態チェック
	//
	public static bool IsEnableMenu()
	{
		// activeSelf reflects this object's own flag, not whether its parents are active.
		if( s_Instance != null ) return s_Instance.gameObject.activeSelf;
		return false;
	}

	public static void UpdateHP( int _index, int _hp, int _max_hp, bool _not_anim )
	{
		if( s_Instance == null ) return;

		if( s_Instance.m_HPBar == null ) return;
		// An index at or beyond the array length is ignored.
		if( s_Instance.m_HPBar.Length <= _index ) return;
		if( s_Instance.m_HPBar[_index] == null ) return;
		
		s_Instance.m_HPBar[_index].SetValue( _hp, _max_hp, _not_anim );
        s_Instance.m_HPBar[_index].UpdateBar();
	}
	
	public static void UpdateMP( int _index, int _hp, int _max_hp, bool _not_anim )
	{
		if( s_Instance == null ) return;

		if( s_Instance.m_MPBar == null ) return;
		if( s_Instance.m_MPBar.Length <= _index ) return;
		if( s_Instance.m_MPBar[_index] == null ) return;
		
		s_Instance.m_MPBar[_index].SetValue( _hp, _max_hp, _not_anim );
        s_Instance.m_MPBar[_index].UpdateBar();
	}
	
	public static void SetActiveHPMP( int _index, bool _active )
	{
		// Unlike UpdateHP and UpdateMP, this has no checks: the instance, both arrays and the
		// index must all be valid.
		s_Instance.m_HPBar[_index].gameObject.SetActive(_active);
		s_Instance.m_MPBar[_index].gameObject.SetActive(_active);
	}
	
	public static void UpdateGold( int _gold )
	{
		if( s_Instance == null ) return;
		
		if( s_Instance.m_Gold == null ) return;
		
		var rString = _gold.ToString();
		
		s_Instance.m_Gold.text = rString;
		//影
		if( s_Instance.m_GoldShw != null ) s_Instance.m_GoldShw.text = rString;
	}
	
	public static void UpdateFairyCoin( int _coins )
	{
		if( s_Instance == null ) return;
		
		if( s_Instance.m_FairyCoin == null ) return;
		
		var rString = _coins.ToString();
		
		s_Instance.m_FairyCoin.text = rString;
	}
	
	public static void UpdateStamina( int _stamina, int _max_stamina, DateTime _heal_time, bool _not_anim )
	{
		if( s_Instance == null ) return;
		
		if( s_Instance.m_StaminaBar == null ) return;

		string StaminaParam = GameDataManager.SystemText.SearchTextString("stamina_now_max_param");
        // Shows values divided by 100 with integer division: 2550 of 10000 shows as 25 and 100 in
        // the text format looked up by key.
        s_Instance.m_StaminaParam.text = string.Format(StaminaParam, _stamina / 100, _max_stamina / 100);

        // The countdown shows only when a heal time is set and stamina is at most 5% of the
        // maximum: 500 or less for 10000.
        if (_heal_time != DateTime.MinValue && _stamina <= _max_stamina * 0.05f)
        {
			s_Instance.m_HealStaminaTime.gameObject.SetActive(true);
			
			TimeSpan ts = _heal_time - System.DateTime.Now;
			string NextStaminaHealTime = GameDataManager.SystemText.SearchTextString("stamina_next_heal_time");
            // Only the Minutes and Seconds parts of the span are shown, so hours drop out: 1h 02m
            // 05s shows 02 and 05. A heal time already past gives values such as -05.
            s_Instance.m_HealStaminaTime.text = string.Format(NextStaminaHealTime, string.Format("{0:D2}", ts.Minutes), string.Format("{0:D2}", ts.Seconds));
        }
        else if (s_Instance.m_HealStaminaTime.gameObject.activeSelf)
        {
            s_Instance.m_HealStaminaTime.gameObject.SetActive(false);
        }

		s_Instance.m_StaminaBar.SetValue( _stamina, _max_stamina, _not_anim );
        s_Instance.m_StaminaBar.UpdateBar();
	}
	
	public static void UpdateStatusCard( ApiCommonData.CardStatus _card_status )
	{
		// Each listed card status shows the node with its own sprite. Any other value hides the
		// node. s_Instance is not checked here.
		switch(_card_status){
		case ApiCommonData.CardStatus.Silver: //シルバーカード
			s_Instance.m_StatusCardNode.gameObject.SetActive(true);
			s_Instance.m_StatusCardSprite.spriteName = "status_silver";
			break;
		case ApiCommonData.CardStatus.Gold: //ゴールドカード			
			s_Instance.m_StatusCardNode.gameObject.SetActive(true);
			s_Instance.m_StatusCardSprite.spriteName = "status_gold";
			break;
		case ApiCommonData.CardStatus.Platina: //プラチナカード
			s_Instance.m_StatusCardNode.gameObject.SetActive(true);
			s_Instance.m_StatusCardSprite.spriteName = "status_platinum";
			break;
		case ApiCommonData.CardStatus.Black: //ブラックカード
			s_Instance.m_StatusCardNode.gameObject.SetActive(true);
			s_Instance.m_StatusCardSprite.spriteName = "status_black";
			break;
		case ApiCommonData.CardStatus.Diamond: //ダイヤモンドカード
			s_Instance.m_StatusCardNode.gameObject.SetActive(true);
			s_Instance.m_StatusCardSprite.spriteName = "status_diamond";
			break;
		case ApiCommonData.CardStatus.Wonder: //ワンダーカード
			s_Instance.m_StatusCardNode.gameObject.SetActive(true);
			s_Instance.m_StatusCardSprite.spriteName = "status_wonder";
			break;
		default: //ノーマル(CardStatus.NORMAL)
			s_Instance.m_StatusCardNode.gameObject.SetActive(false);
			break;
		}
	}

	// プレイヤーデータの情報からステータスメニューを更新する
	public static void UpdateMainStatusMenu( bool _not_anim = false )
	{
		if( s_Instance == null ) return;
        // Party
		int PartyNum = PlayDataManager.PlayerData.PartyNum;
        // The first PartyNum slots are shown and filled from PartyStatus, and the loop below hides
        // the remaining HP/MP slots. PartyNum must not exceed the number of bars.
        for (int i = 0; i < PartyNum; ++i)
        {
			SetActiveHPMP( i, true );

			var rParty = PlayDataManager.PlayerData.PartyStatus[i];
			UpdateHP( i, rParty.NowHp, rParty.MaxHp, _not_anim );
			UpdateMP( i, rParty.NowMp, rParty.MaxMp, _not_anim );
        }
		for (int i = PartyNum; i < s_Instance.m_HPBar.Length; ++i)
        {
			SetActiveHPMP( i, false );
        }
        // Money
        UpdateGold(PlayDataManager.PlayerData.MoneyNum);
        // FairyCoin
        UpdateFairyCoin(PlayDataManager.PlayerData.FairyCoinNum);
        // Stamina
        UpdateStamina(PlayDataManager.PlayerData.StaminaPoint, 
			10000, PlayDataManager.PlayerData.NextStaminaHealTime, _not_anim);
		// Status
        UpdateStatusCard((ApiCommonData.CardStatus)PlayDataManager.PlayerData.StatusCard);
	}

	//
	// メニュー表示
	//
	public static void PlayAnimeIn( float _time = 0.25f )
	{
		if( s_Instance == null ) return;
		if( s_Instance.m_Offset == null ) return;

		// Slides m_Offset back to zero over _time with ease-in; PlayAnimeOut moves it down 92
		// units with ease-out.
		var rAnim = TweenPosition.Begin( s_Instance.m_Offset, _time, Vector3.zero );
		rAnim.method = UITweener.Method.EaseIn;
	}

	//
	// メニュー非表示
	//
	public static void PlayAnimeOut( float _time = 0.25f )
	{
		if( s_Instance == null ) return;
		if( s_Instance.m_Offset == null ) return;

		var rAnim = TweenPosition.Begin( s_Instance.m_Offset, _time, new Vector3( 0.0f, -92.0f ) );
		rAnim.method = UITweener.Method.EaseOut;
	}

	//
	// トランジションチェック
	//
	public static bool IsPlayInAnime {
		get{
			if( s_Instance == null ) return false;
			if( s_Instance.m_Offset == null ) return false;

			var rAnim = s_Instance.m_Offset.GetComponent<UITweener>();
			if( rAnim == null ) return false;

			// Both directions use the same tweener component, so the direction is told apart by
			// its easing method while it is enabled.
			return rAnim.enabled && rAnim.method == UITweener.Method.EaseIn;
		}
	}

	//
	// トランジションチェック
	//
	public static bool IsPlayOutAnime {
		get{
			if( s_Instance == null ) return false;
			if( s_Instance.m_Offset == null ) return false;

			var rAnim = s_Instance.m_Offset.GetComponent<UITweener>();
			if( rAnim == null ) return false;

			return rAnim.enabled && rAnim.method == UITweener.Method.EaseOut;
		}
	}

	//
	// アニメのリセット
	//
	public static void ResetAnime()
	{
		if( s_Instance == null ) return;
		if( s_Instance.m_Offset == null ) return;

		// Removes any tweener and snaps m_Offset home. Unity's Destroy takes effect at the end of
		// the frame, so the IsPlay checks may still see the tweener in the same frame.
		if( s_Instance.m_Offset.GetComponent<UITweener>() != null ) Destroy( s_Instance.m_Offset.GetComponent<UITweener>() );

		s_Instance.m_Offset.transform.localPosition = Vector3.zero;
	}

	//
	// メインステータスメニューを操作するカメラの深度値操作
	//
	public static void SetDepth( int _depth )
	{
		// Changes only the camera; CAMERA_DEPTH keeps its value.
		if( s_MenuCamera != null ) s_MenuCamera.depth = _depth;
	}
}
