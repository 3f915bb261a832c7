/*
 * Shows a character's status screen, with main, growth and three equipment panels on a vertically
 * scrolled page set. The mode decides which buttons appear: title change, party in, party out or
 * rune check. BuildMenu must run first: it fills Param with the player when none is given, creates
 * the prefabs the mode needs and calls InitStatus to fill the panels and buttons. LateUpdate
 * follows the scroll, moving the page marker, toggling the arrows and creating equipment panels
 * when first reached. Button handlers open the party check window, the yes/no dismissal window or
 * the title change screen. They report back to MyChara, and fade out before ending the menu.
 */
using UnityEngine;
using System.Collections;
using System;

public class MenuMyCharaStatusScript : MonoBehaviour
{
	private const string	MENU_RES_YES_NO_WIN		= "YesNoWindow";					// Yes/Noウィンドウ.
	private const string	MENU_RES_MAIN_STATUS		= "MainMenuMyCharaMainStatus";		// キャラステータス（名前とか経験値とか）.
	private const string	MENU_RES_PARTY_CHECK	= "MainMenuMyCharaStatusPartyCheck";// パーティ加入確認画面.
	private const string	MENU_RES_TITLE_CHANGE	= "MainMenuTitleChange";			// 二つ名変更.


	/// <summary>
	/// InitStatus picks the visible buttons from this value: Player shows title change, Friend and
	/// PartyOut show party out and rune check, PartyIn shows party in and rune check, StatusCheck
	/// shows only rune check.
	/// </summary>
	[Serializable]
	public enum	Mode{
		Player,		// プレイヤー自分見る.
		Friend,		// 仲間の情報見る.
		PartyIn,	// パーティに入れる画面.
		PartyOut,	// パーティから外す画面.
		StatusCheck,// ステータスみるだけ画面.(装備、二つ名変更なし)
	};


	[SerializeField]
	private Mode			m_Mode;				// 入れ替わるモード.

	public MenuMyChara MyChara{ get; set; }				// 親.

	public MyCharaParam Param { get; set; }


	/// <summary>
	/// Null whenever Param is null, which InitStatus treats as an empty screen.
	/// </summary>
	public GDDCharaStatus CharaStatus{ get{ return ( Param != null ) ? Param.m_chara_status : null; } }

	/// <summary>
	/// Used three ways: shown as the cost label, passed as HireMoney, and given to
	/// MenuCharaApproach.GetEnableTypeS to decide AddEnable.
	/// </summary>
	public int PartyMoney{ get; set; }			// パーティに入れるのに必要なお金.
	public int PartyInYesSE{ get; set; }		// パーティに加入するYesを押した時のSE.
	public string PartyInMessage{ get; set; }	// パーティに加入した時のメッセージ.
	public Action<bool>	PartyInPreFinish{ get; set; }	// パーティに加入する時のコールバック.

	private MenuMyCharaMainStatus m_main_status;
	public MenuMyCharaMainStatus MainStatus{
		get{ return m_main_status; }
	}

	[SerializeField]
	private MenuMyCharaGrowStatus	m_GrowStatus;
	public MenuMyCharaGrowStatus GrowStatus{ 
		get{ return m_GrowStatus; } 
	}
	[SerializeField]
	private MenuMyCharaEquipStatus	m_Equip1Status;
	[SerializeField]
	private MenuMyCharaEquipStatus	m_Equip2Status;
	[SerializeField]
	private MenuMyCharaEquipStatus	m_Equip3Status;
	[SerializeField]
	private GameObject				m_ArrowUDParent;
	[SerializeField]
	private UISprite[]				m_ArrowUD;

	[SerializeField]
	private MenuThrowContents		m_ScrollFlick;
	[SerializeField]
	private MenuDrag				m_ScrollDrag;
	/// <summary>
	/// Number of scroll pages used to hide the down arrow on the last page; InitStatus sets it to 0
	/// when there is no character.
	/// </summary>
	[SerializeField]
	private int						m_PageNum = 4;
	[SerializeField]
	private GameObject				m_PageParent;
	[SerializeField]
	private GameObject				m_PageNow;
	[SerializeField]
	private GameObject				m_MainStatusParent;
	[SerializeField]
	private GameObject				m_CommonButtonParent;
	[SerializeField]
	private GameObject				m_TitleChangeButton;
	[SerializeField]
	private GameObject				m_PartyInButton;
	[SerializeField]
	private GameObject				m_PartyOutButton;
	[SerializeField]
	private GameObject				m_RuneCheckButton;

	[SerializeField]
	private UIPanel					m_PanelPartyCheck;
	[SerializeField]
	private GameObject				m_PartyCheckParent;

	[SerializeField]
	private GameObject				m_CommonBackParent;

	[SerializeField]
	private GameObject[]			m_PageParentList;

	/// <summary>
	/// Created in BuildMenu only for the modes that use them; the title change screen is created
	/// later in StartChangeTitle.
	/// </summary>
	private	MenuMyCharaStatusPartyCheckWindow	m_party_check_win;
	private MenuYesNoWindow							m_yes_no_win;
	private TitleChangeScript						m_title_change;
	public EasyCapCtx CaptureCtx { get; set; }
	/// <summary>
	/// Slot removed by the party out button and the first index of the layout shift that follows.
	/// </summary>
	public int PartyIndex { get; set; }

	public MenuMyCharaStatusScript.Mode MenuMode { 
		get { return m_Mode; } 
		set { m_Mode = value; } 
	}

	// Use this for initialization
	void Awake ()
	{
		// Clearing these makes LateUpdate build each equipment panel on demand instead of using
		// any assigned in the scene.
		m_Equip1Status = null;
		m_Equip2Status = null;
		m_Equip3Status = null;
	}
	
	// Use this for initialization
	IEnumerator Start ()
	{
		// Setup happens in BuildMenu, not here.
		yield break;
	}

	/// <summary>
	/// Each window prefab is loaded, waited for, instantiated and then its resource is removed
	/// right away, so this class keeps no resource loaded except the title change one.
	/// </summary>
	public IEnumerator BuildMenu()
	{
		if( Param == null ){
			Param = new MyCharaParam();
			Param.m_chara_status = PlayDataManager.PlayerData.PlayerStatus;
		}

		// ウィンドウプレハブ読み込み.
		if( MenuMode == Mode.Friend || MenuMode == Mode.PartyOut ){
			// Yes/Noウィンドウ.
			if( this.m_yes_no_win == null ){
				// The yes/no window is needed only where the party out button can appear.
				MenuResourceManager.LoadResource( MENU_RES_YES_NO_WIN, 0 );
				while( MenuResourceManager.IsLoadedResource( MENU_RES_YES_NO_WIN ) == false ){
					yield return null;
				}
				this.m_yes_no_win = MenuResourceManager.CreateGameObject( MENU_RES_YES_NO_WIN ).GetComponent<MenuYesNoWindow>();
				Common.Utility.ResetTransform( m_yes_no_win.transform, this.transform.parent );
				MenuResourceManager.RemoveResource( MENU_RES_YES_NO_WIN );
			}
		}
		// キャラステータス.
		if (this.m_main_status == null && this.m_main_status == null) 
		{
			MenuResourceManager.LoadResource( MENU_RES_MAIN_STATUS, 0 );
			while( MenuResourceManager.IsLoadedResource( MENU_RES_MAIN_STATUS ) == false ){
				yield return null;
			}
			this.m_main_status = MenuResourceManager.CreateGameObject( MENU_RES_MAIN_STATUS ).GetComponent<MenuMyCharaMainStatus>();
			Common.Utility.ResetTransform( m_main_status.transform, this.m_MainStatusParent.transform );
			MenuResourceManager.RemoveResource( MENU_RES_MAIN_STATUS );
		}
		// パーティ加入確認.
		if( MenuMode == Mode.PartyIn && this.m_party_check_win == null ){
			MenuResourceManager.LoadResource( MENU_RES_PARTY_CHECK, 0 );
			while( MenuResourceManager.IsLoadedResource( MENU_RES_PARTY_CHECK ) == false ){
				yield return null;
			}
			this.m_party_check_win = MenuResourceManager.CreateGameObject( MENU_RES_PARTY_CHECK ).GetComponent<MenuMyCharaStatusPartyCheckWindow>();
			Common.Utility.ResetTransform( m_party_check_win.transform, this.m_PartyCheckParent.transform );
			MenuResourceManager.RemoveResource( MENU_RES_PARTY_CHECK );
		}
		// 二つ名変更.
		if( Mode.Player == MenuMode && this.m_title_change == null ){
			// Only starts loading here; StartChangeTitle waits for it and instantiates on the
			// first button press.
			MenuResourceManager.LoadResource( MENU_RES_TITLE_CHANGE, 0 );
		}

		// Scroll returns to the first page each time the menu is built.
		m_ScrollDrag.Object.transform.localPosition = Vector3.zero;
		m_ScrollDrag.ResetTarget();

		InitStatus();
	}

	void LateUpdate()
	{
		// Rounded scroll page drives the marker: round_move 2 puts it at y -80.
		int round_move = Mathf.RoundToInt( m_ScrollDrag.NowRoundMove.y );
		Vector3	now_rot = new Vector2( 0, round_move * -40 );
		if( m_PageNow.transform.localPosition != now_rot )	m_PageNow.transform.localPosition = new Vector3( now_rot.x, now_rot.y );

		if( CharaStatus != null && MyChara != null ){
			float move = m_ScrollDrag.NowMove.y;
			// Equip panels are built lazily as scrolling reaches them; move 0.3 builds panel index
			// 0 under page list entry 1.
			if( move >= 0.1f && m_Equip1Status == null ){
				// The else-if chain builds at most one panel per frame, so a jump to move 2.5
				// builds the first panel, then the second next frame, then the third.
				SetupStatusPanel( m_PageParentList[1], 0, ref m_Equip1Status );
			}else if( move >= 1.1f && m_Equip2Status == null ){
				SetupStatusPanel( m_PageParentList[2], 1, ref m_Equip2Status );
			}else if( move >= 2.1f && m_Equip3Status == null ){
				SetupStatusPanel( m_PageParentList[3], 2, ref m_Equip3Status );
			}
		}

		// With m_PageNum 4, the up arrow shows on pages 1 to 3 and the down arrow on pages 0 to 2.
		bool up_enable = round_move > 0;
		if( m_ArrowUD[0].gameObject.activeSelf != up_enable )	m_ArrowUD[0].gameObject.SetActive( up_enable );
		bool down_enable = round_move < m_PageNum - 1;
		if( m_ArrowUD[1].gameObject.activeSelf != down_enable )	m_ArrowUD[1].gameObject.SetActive( down_enable );
	}


	private void OnChangeTitle(GameObject go)
	{
		// While a story event runs, only the lock message is shown.
		if( PlayDataManager.IsRunningTalkEventFlg ) {
			GameManager.ShowTalkLockMessage ();
			return;
		}
		StartCoroutine( StartChangeTitle() );
	}

	private IEnumerator StartChangeTitle()
	{
		// UI control stays off until the final callback passed to Show runs.
		GameManager.DisableUIControl();

		if( this.m_title_change == null ){
			// Relies on the load BuildMenu started in Player mode.
			while( MenuResourceManager.IsLoadedResource( MENU_RES_TITLE_CHANGE ) == false ){
				yield return null;
			}
			m_title_change = MenuResourceManager.CreateGameObject( MENU_RES_TITLE_CHANGE ).GetComponentInChildren<TitleChangeScript>();
			while( m_title_change.IsInitialized == false ){
				yield return null;
			}
			// The screen's parent object is moved under this object's grandparent.
			if( m_title_change.transform.parent && transform.parent.parent != null ){
				Common.Utility.ResetTransform( m_title_change.transform.parent, transform.parent.parent );
			}
			MenuResourceManager.RemoveResource( MENU_RES_TITLE_CHANGE );

			// Set once at creation: when the title screen starts hiding, this menu is reshown and
			// the main status refreshed with the possibly new title.
			m_title_change.OnHideStartTitleChange = ()=>{
				this.transform.parent.gameObject.SetActive( true );
				this.m_main_status.UpdateParametor( CharaStatus, CaptureCtx, false );
			};
		}

		// This menu's parent is hidden while the title screen is up.
		Action final = ()=>{
			this.transform.parent.gameObject.SetActive( false );
			GameManager.EnableUIControl();
		};

		m_title_change.Show( CharaStatus, CaptureCtx, final );
	}


	private void OnChangeNextMenu( GameObject go )
	{		
		if( MyChara != null ){
			MyChara.OnChangeCharaView( Param );
		}
	}

	// メニュー終了処理.
	private void OnEndMyCharaMenu( GameObject go )
	{
		StartCoroutine( EndMyCharaMenu() );
	}

	// ルーンチェック.
	private void OnRuneCheckClick( GameObject go )
	{
		if( MyChara != null ){
			MyChara.OnChangeRuneCheck( Param );
		}
	}

	// パーティに入れる.
	private void OnPartyInClick( GameObject go )
	{
		// Restores buttons and hides the check panel on either answer; only a yes ends the menu
		// through OnPartyIn.
		Action<bool> OnFinish = (bool x) => {
			OnChangeVisibleButton( true );
			// プレイヤーステータス行ける.
			if( MenuMode != Mode.Player )	m_main_status.SetViewEnable( true );

			m_PanelPartyCheck.gameObject.SetActive( false );

			if (x == true) {
				OnPartyIn();
			}
		};

		// ストーリー中に押されたらだめ.
		if( PlayDataManager.IsRunningTalkEventFlg ) {
			// Returns before any button or panel is changed, so nothing needs restoring.
			GameManager.ShowTalkLockMessage ();
			return;
		}

		// ボタンが押せないように.
		OnChangeVisibleButton( false );
		m_main_status.SetViewEnable( false );
		m_PanelPartyCheck.gameObject.SetActive( true );

		// All settings must be in place before PlayShow, since Show reads them as it runs.
		m_party_check_win.AddEnable = MenuCharaApproach.GetEnableTypeS( PartyMoney, Param.m_chara_status.CurJobLv, Param.m_chara_status.PlayerID );
		m_party_check_win.PartyOutPosition = new Vector3( 0f, 0f, -100f );
		m_party_check_win.PartyOutParent = m_PanelPartyCheck.transform.parent;
		m_party_check_win.TouchWaitMessage = this.PartyInMessage;
		m_party_check_win.CharaStatus = Param.m_chara_status;
		m_party_check_win.HireMoney = PartyMoney;
		m_party_check_win.LabelUseNum.text = PartyMoney.ToString();
		m_party_check_win.SEYes = PartyInYesSE;
		m_party_check_win.LabelHaveNum.text = PlayDataManager.PlayerData.Money.ToString();
		m_party_check_win.OnFinish = OnFinish;
		m_party_check_win.OnPreFinish = PartyInPreFinish;
		// 開く.
		m_party_check_win.PlayShow();
	}

	// パーティから外す.
	private void OnPartyOutClick( GameObject go )
	{
		// Runs when the yes/no window closes; x is the answer.
		MenuYesNoWindow.OnEndEvent OnEnd = (bool x) => {
			OnChangeVisibleButton( true );
			m_main_status.SetViewEnable( true );
			// The back panel stays up only after a yes in PartyOut mode, covering the screen while
			// the menu ends.
			m_CommonBackParent.SetActive( MenuMode == Mode.PartyOut && x );
			if( x == false )	return;

			// Control stays off until RemovePartyMember reports back.
			GameManager.DisableUIControl();

			// キャラ削除処理.
			Action<bool> func = (bool b)=>{
				// A failed removal only restores control and leaves the layout as it was.
				GameManager.EnableUIControl();
				if( b == false )	return;

				// 元の位置に.
				m_ScrollDrag.Object.transform.localPosition = Vector3.zero;
				m_ScrollDrag.ResetTarget();

				// キャラレイアウト移動.
				for( int i = PartyIndex; i < 2; i++ ){
					// With PartyIndex 0 this calls ChangeMainCharaIndex(0,1) then (1,2); with
					// PartyIndex 2 it calls nothing.
					CharaManager.ChangeMainCharaIndex( (uint)i, (uint)( i + 1 ) );
				}
				// キャラ破棄.
				for( int i = PlayDataManager.PlayerData.PartyNum; i < 3; i++ ){
					// Destroys the main characters from PartyNum up to slot 2: a party count of 2
					// destroys slot 2 only.
					CharaManager.DestroyMainChara( (uint)i, true );
				}
				
				// PartyWindowの更新.
				if( MyChara != null ){
					MyChara.OnUpdateCharaStatus();
				}

				// Refreshes panels and buttons for the current Param after removal.
				InitStatus();
				
				// 解雇ならば終了.
				if( MenuMode == Mode.PartyOut ){
					OnPartyOut();
				}
			};

			// 削除.
			StartCoroutine( MenuGameDataUtil.RemovePartyMember( PartyIndex, func ) );
		};

		// ストーリー中に押されたらだめ.
		if( PlayDataManager.IsRunningTalkEventFlg ) {
			GameManager.ShowTalkLockMessage ();
			return;
		}

		// ボタンが押せないように.
		OnChangeVisibleButton( false );
		m_main_status.SetViewEnable( false );
		m_CommonBackParent.SetActive( true );
		// The system text's <NAME> placeholder is replaced by the character's name.
		m_yes_no_win.WinText.text = GameDataManager.SystemText.SearchTextString( "mysta_partyout_msg" ).Replace( "<NAME>", this.CharaStatus.Name );
		m_yes_no_win.EndEvent = OnEnd;
		// 開く.
		StartCoroutine( m_yes_no_win.ShowWindow() );
	}


	// パーティに入る.
	private void OnPartyIn()
	{
		// MenuResult is set before the fade so MyChara can read it when EndMyCharaMenu runs.
		if( MyChara != null ){
			MyChara.MenuResult = MenuMyChara.Result.PartyIn;
		}
		StartCoroutine( EndMyCharaMenu() );
	}

	// パーティから外す.
	private void OnPartyOut()
	{
		if( MyChara != null ){
			MyChara.MenuResult = MenuMyChara.Result.PartyOut;
		}
		StartCoroutine( EndMyCharaMenu() );
	}

	// ボタンの表示切り替え.
	private void OnChangeVisibleButton( bool _is_show )
	{
		// The arrows on MyChara follow the buttons only in Player and Friend modes.
		m_CommonButtonParent.SetActive( _is_show );
		if( MyChara != null 				&& 
			MenuMode != Mode.PartyIn 		&& 
			MenuMode != Mode.PartyOut 		&& 
			MenuMode != Mode.StatusCheck
		){
			MyChara.IsArrowEnable = _is_show;
		}
	}

	// ステータスパネル初期化.
	private void InitStatus()
	{
		// お先に真っ暗.
		if( CharaStatus == null ){
			// スクロールを止める.
			m_ScrollDrag.MaxMove = Vector2.zero;
			// With no character, scrolling is locked and every panel and button is hidden.
			m_PageNum = 0;

			m_PageParent.SetActive( false );

			// 数値系削除.
			m_main_status.SetMenuHide( true );
			m_main_status.SetMenuWinHide( true );
			// Main status moves to y -312 when shown alone.
			m_main_status.gameObject.transform.localPosition = new Vector3(0, -312);
			m_GrowStatus.gameObject.SetActive( false );
			// 装備ステータス.
			if( m_Equip1Status != null )	m_Equip1Status.gameObject.SetActive( false );
			if( m_Equip2Status != null )	m_Equip2Status.gameObject.SetActive( false );
			if( m_Equip3Status != null )	m_Equip3Status.gameObject.SetActive( false );

			// ボタン関連.
			m_TitleChangeButton.gameObject.SetActive( false );
			m_PartyInButton.gameObject.SetActive( false );
			m_PartyOutButton.gameObject.SetActive( false );
			m_RuneCheckButton.gameObject.SetActive( false );
		}else{
			// The Friend flag is passed to both status panels; equipment panels not built yet are
			// filled in later by SetupStatusPanel.
			m_main_status.UpdateParametor( CharaStatus, CaptureCtx, (MenuMode == Mode.Friend) );
			m_GrowStatus.UpdateParametor( CharaStatus, ( MenuMode == Mode.Friend ) );
			if( m_Equip1Status != null )	m_Equip1Status.UpdateParametor( 0, CharaStatus );
			if( m_Equip2Status != null )	m_Equip2Status.UpdateParametor( 1, CharaStatus );
			if( m_Equip3Status != null )	m_Equip3Status.UpdateParametor( 2, CharaStatus );

			// プレイヤー.
			if( MenuMode == Mode.Player ){
				m_TitleChangeButton.gameObject.SetActive( true );
				m_PartyInButton.gameObject.SetActive( false );
				m_PartyOutButton.gameObject.SetActive( false );
				m_RuneCheckButton.gameObject.SetActive( false );
			// 他キャラ.
			}else if( MenuMode == Mode.Friend ){
				m_main_status.SetViewEnable( true );
				m_main_status.OnCharaView = OnCharaView;

				m_TitleChangeButton.gameObject.SetActive( false );
				m_PartyInButton.gameObject.SetActive( false );
				m_PartyOutButton.gameObject.SetActive( true );
				m_RuneCheckButton.gameObject.SetActive( true );
			}else if( MenuMode == Mode.PartyIn ){
				m_main_status.SetViewEnable( true );
				m_main_status.OnCharaView = OnCharaView;

				m_TitleChangeButton.gameObject.SetActive( false );
				m_PartyInButton.gameObject.SetActive( true );
				m_PartyOutButton.gameObject.SetActive( false );
				m_RuneCheckButton.gameObject.SetActive( true );
			}else if( MenuMode == Mode.PartyOut ){
				m_main_status.SetViewEnable( true );
				m_main_status.OnCharaView = OnCharaView;

				m_TitleChangeButton.gameObject.SetActive( false );
				m_PartyInButton.gameObject.SetActive( false );
				m_PartyOutButton.gameObject.SetActive( true );
				m_RuneCheckButton.gameObject.SetActive( true );
			}else if( MenuMode == Mode.StatusCheck ){
				m_main_status.SetViewEnable( true );
				m_main_status.OnCharaView = OnCharaView;

				m_TitleChangeButton.gameObject.SetActive( false );
				m_PartyInButton.gameObject.SetActive( false );
				m_PartyOutButton.gameObject.SetActive( false );
				m_RuneCheckButton.gameObject.SetActive( true );
			}
		}
	}

	// キャラ見る画面.
	private void OnCharaView()
	{
		if( MyChara != null ){
			MyChara.OnChangeCharaView( Param );
		}
	}


	/// <summary>
	/// Input is locked and the fade must finish before MyChara ends the menu.
	/// </summary>
	private IEnumerator EndMyCharaMenu()
	{
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut( true, MenuFade.FadeDepth.Top );
		while( MenuFade.IsFadeOut() == false ){ 
			yield return null;
		}
		if( MyChara != null ){
			MyChara.EndMyCharaMenu();
		}
	}

	// ステータスパネル作成.
	private void SetupStatusPanel( GameObject _parent, int _no, ref MenuMyCharaEquipStatus _status )
	{
		// Does nothing if the panel already exists or its data or prefab is missing.
		if( MyChara == null || MyChara.MenuStatusPanel == null || CharaStatus == null || _status != null )	return;

		GameObject panel = Instantiate( MyChara.MenuStatusPanel ) as GameObject;
		Common.Utility.ResetTransform( panel.transform, _parent.transform );

		// パネルの表示が収まるよう数を調整.
		int count = 4;
		// Slots run four per panel: panel 0 gets 0 to 3, panel 1 gets 4 to 7, panel 2 gets only 8
		// to 10.
		if( _no >= 2 ){
			count = 3;
		}
		int[] list = new int[count];
		for( int i = 0; i < list.Length; i++ ){
			list[i] = i + _no * 4;
		}
		// インデックスとパーツのパネルを設定/更新.
		_status = panel.GetComponent<MenuMyCharaEquipStatus>();
		_status.EquipSlotIndexList = list;
		_status.UpdateParametor( _no, CharaStatus );
	}
}
