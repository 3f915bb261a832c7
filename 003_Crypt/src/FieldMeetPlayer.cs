/*
 * Stages an encounter with another player's character on the field. It builds a copy of the
 * character from a status record, sweeps the camera toward it and may grant a randomly drawn item
 * over the network. It then opens an approach menu that can add the character to the party.
 * Initialize resets state, starts loading three menu resources, hides the main map, places the
 * camera and starts building the character. Play, which the caller runs as a coroutine, shows the
 * root and drives __Play through a private Coroutiner that Update advances each frame. It then
 * reports through OnPlayEnd whether the character joined. FadeIn and FadeOut separately tween a
 * solid black overlay.
 */
using UnityEngine;
using System.Collections;
using System;

public class FieldMeetPlayer : MonoBehaviour
{
	/// <summary>
	/// Resource keys for MenuResourceManager. Initialize starts loading them, and __Play and
	/// SendItem poll for them and remove them after use.
	/// </summary>
	private const string CHARA_APPROACH					= "CharaApproach";
	private const string TOUCH_WAIT_WINDOW				= "TouchWaitWindow";
	private const string PRIZE_IN_BAG					= "PrizeInBag";
	// ============================================================================================
	[SerializeField]
	private GameObject					m_MeetPlayerRoot		= null;
	[SerializeField]
	private Camera						m_camera			= null;
	[SerializeField]
	private Transform					m_TransCameraInit	= null;
	[SerializeField]
	private Transform					m_TransCameraTo		= null;
	[SerializeField]
	private Transform					m_PlayerTrans		= null;
	[SerializeField]
	private UITexture					m_FadeTexture		= null;
	[SerializeField]
	private GameObject					m_effShadow			= null;
	// ============================================================================================
	public GameObject					MeetPlayerRoot		{ get {return m_MeetPlayerRoot;} }
	public Camera						PlayCamera			{ get {return m_camera;} }
	public bool							IsPlaying			{ get {return m_is_playing;} }
	public bool							IsFading			{ get {return m_is_fading;} }
	/// <summary>
	/// Initialize clears this, so assign the callback after Initialize. It receives m_result when
	/// Play ends.
	/// </summary>
	public Action<bool>					OnPlayEnd			{ get;set; }
	// ============================================================================================
	private void OnDestroy()
	{

	}

	private void Awake()
	{
		if( m_FadeTexture )
		{
			// A 1x1 white texture tinted black gives a solid black overlay. Alpha starts at 0
			// (clear), and Fade tweens it between 0 and 1.
			Texture2D tex = new Texture2D( 1, 1 );
			tex.SetPixel( 0, 0, Color.white );
			tex.Apply();
			m_FadeTexture.mainTexture = tex;
			m_FadeTexture.color = Color.black;
			m_FadeTexture.alpha = 0;
		}
	}
	// ============================================================================================
	private Coroutiner			m_coroutiner		= new Coroutiner();
	// ============================================================================================
	private void Update()
	{
		m_coroutiner.MoveNext();
	}

	public void Initialize( EditChara _chara, GDDCharaStatus _status, bool _item_send, string _message )
	{
		// Removes the previous character object before a new one is built. It also turns the scene
		// renderer off, and it is turned back on further down in this method.
		ReleaseResource();

		OnPlayEnd = null;
		m_result = false;
		
		// Only starts the loads; __Play and SendItem wait on IsLoadedResource before creating the
		// objects.
		MenuResourceManager.LoadResource( TOUCH_WAIT_WINDOW, 0 );
		MenuResourceManager.LoadResource( CHARA_APPROACH, 0 );
		MenuResourceManager.LoadResource( PRIZE_IN_BAG, 0 );
		
		// メインのマップのみOK
		m_map = MapManager.GetMainMap();
		// The main map may be absent. When present, it is reset to its identity transform and
		// hidden until __Play reactivates it.
		if( m_map )
		{
			m_map.transform.localPosition = Vector3.zero;
			m_map.transform.localRotation = Quaternion.identity;
			m_map.transform.localScale = Vector3.one;
			m_map.SetActive( false );
		}

		// カメラ設定
		m_camera.transform.position = m_TransCameraInit.position;
		// The camera starts at the initial transform, the starting point of the sweep in __Play.
		m_camera.transform.rotation = m_TransCameraInit.rotation;

		m_is_item_send = _item_send;
		m_message = _message;

		// カメラのフォーカス位置変更
		WFPostEffect wfpe = m_camera.GetComponent<WFPostEffect>();
		if( wfpe )
		{
			wfpe.DoFParam.focalTransform = m_PlayerTrans;
		}
		
		// シーンレンダラーON
		AspectCamera ac = m_camera.GetComponent<AspectCamera>();
		if( ac )
		{
			ac.ActiveSceneRenderer = true;
		}

		m_status = _status;
		// Runs as a plain Unity coroutine, apart from m_coroutiner; __Play waits on m_load_player
		// until the character is ready.
		StartCoroutine( CoroutineUpdatePlayer( _status ) );
	}

	public void ReleaseResource()
	{
		if( m_shadow )
		{
			UnityEngine.Object.Destroy( m_shadow );
			m_shadow = null;
		}

		if( m_playerObject )
		{
			// This also destroys a character that was kept after a PartyIn result, once Initialize
			// runs again.
			UnityEngine.Object.Destroy( m_playerObject );
			m_playerObject = null;
		}

		AspectCamera ac = m_camera.GetComponent<AspectCamera>();
		if( ac )
		{
			ac.ActiveSceneRenderer = false;
		}
	}

	private bool m_is_playing = false;
	private bool m_is_fading = false;
	private bool m_is_item_send = false;
	private GameObject m_playerObject = null;
	private GameObject m_playerMenuObject = null;
	private bool m_result = false;
	private GameObject m_map = null;
	private GameObject m_shadow = null;
	private GDDCharaStatus m_status = null;
	private string m_message = null;
	private SoundData m_bgm_data = null;

	/// <summary>
	/// Set to false when CoroutineUpdatePlayer starts and to true only after the character is fully
	/// set up.
	/// </summary>
	private bool m_load_player = false;

	public IEnumerator Play( float _sec_camera_move )
	{
		// __Play sets this back to false at its end.
		m_is_playing = true;

		// 表示開始
		m_MeetPlayerRoot.SetActive( true );
		
		int id = m_coroutiner.Start(__Play(_sec_camera_move));
		// Play cannot finish until m_coroutiner has run __Play to completion.
		while(m_coroutiner.IsExist(id))
		{
			yield return null;
		}

		if(OnPlayEnd!=null)
		{
			OnPlayEnd(m_result);
		}
	}
	
	
	public IEnumerator __Play( float _sec_camera_move )
	{
		if( m_map )
		{
			m_map.SetActive( true );
		}
		
		// Reactivating the map and then waiting for the character keeps the later steps from
		// touching a null m_playerObject.
		while( m_load_player == false )
		{
			yield return null;
		}
		
		MapManager.EnableLight( m_map );
		
		while( MenuResourceManager.IsLoadedResource( CHARA_APPROACH ) != true )
		{
			yield return null;
		}
		
		GameObject approach = MenuResourceManager.CreateGameObject( CHARA_APPROACH );
		Common.Utility.ResetTransform( approach.transform, base.transform.parent );
		
		MenuCharaApproach menu = approach.GetComponentInChildren<MenuCharaApproach>();
		MenuResourceManager.RemoveResource( CHARA_APPROACH );
		
		float time = 0.0f;
		// Time is advanced before the yield and applied after it. Example: with 2 seconds and
		// 0.5-second frames, the passes use rat 0.25, 0.5, 0.75, 1.0 and then 1.25 before the loop
		// exits.
		while( time <= _sec_camera_move )
		{
			time += Time.deltaTime;
			
			yield return null;
			
			float rat = time / _sec_camera_move;
			m_camera.transform.position = Common.Math.LerpDec( m_TransCameraInit.position, m_TransCameraTo.position, rat );
			m_camera.transform.rotation = Common.Math.SLerpInc( m_TransCameraInit.rotation, m_TransCameraTo.rotation, rat );
		}

		MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );

		GameManager.EnableUIControl();
		
		// The new BGM starts only after any running BGM volume fade has finished.
		while( SoundManager.IsFadingVolumeBGM() == true )
		{
			yield return null;
		}
		m_bgm_data = SoundManager.Play( SND_TYP.BGM, 11010, 1.0f, 0, 0 );

		// The item is granted only when Initialize received _item_send as false.
		if( m_is_item_send != true )
		{
			// ネット通信命令
			yield return m_coroutiner.StartChild( SendItem(), ()=> { return; } );
		}
		
		if( menu != null )
		{
			MenuCharaApproach.CharaInfo parameter = new MenuCharaApproach.CharaInfo();
			parameter.m_edit_chara = m_playerObject.GetComponent<EditChara>();
			parameter.m_chara_status = m_status;
			parameter.m_message = m_message;
			// 金額を得る
			parameter.m_money = m_status.CalcHireMoney( false );
			parameter.m_motion_name = "std010";
			
			// 待機状態でキャラinit
			m_playerObject.transform.localPosition = Vector3.down * 1000.0f;
			menu.MenuCharaPos = Vector3.down * 1000.0f;
			
			menu.CameraDepth = 10;
			
			bool is_end = false;
			MenuMyChara.Result charaResult = MenuMyChara.Result.Default;
			// The menu reports its result through this callback, which sets locals captured by the
			// wait loop below.
			menu.OnEnd = (MenuMyChara.Result _result, int _idx)=>
			{
				charaResult = _result;
				is_end = true;
			};
			
			menu.SetCharaInfo( parameter );
			while( menu.IsCharaSetupNow == true )
			{
				yield return null;
			}
			
			// UIを開く
			menu.Open();
			
			while( is_end == false )
			{
				yield return null;
			}
			
			// PartyIn keeps the character and sets m_result. Any other result puts the character
			// back at the player mark in its idle pose until it is destroyed after the fades.
			if( charaResult == MenuMyChara.Result.PartyIn )
			{
				// メンバーに加わるので削除しない
				m_result = true;
			}
			else
			{
				m_playerObject.transform.position = m_PlayerTrans.position;
				m_playerObject.transform.rotation = m_PlayerTrans.rotation;
				m_playerObject.transform.localScale = Vector3.one;
				m_playerObject.GetComponent<EditChara>().ChangeEnableShadow( false, false );
				m_playerObject.SetActive( true );
				m_playerObject.animation.Play("std010");
			}

			UnityEngine.Object.Destroy( approach );
		}
		
		GameManager.DisableUIControl();
		
		// The order matters: wait for any running fade, then until the screen is in the fade-in
		// state, and only then start the blur fade-in and the 1-second fade-out.
		while( MenuFade.IsPlaying() == true )
		{
			yield return null;
		}
		
		while( MenuFade.IsFadeIn() == false )
		{
			yield return null;
		}
		
		MenuFade.PlayBlurFadeIn( false, MenuFade.FadeDepth.Bottom );
		MenuFade.PlayFadeOut( false, 1.0f, MenuFade.FadeDepth.Bottom, true );
		
		while( MenuFade.IsPlaying() == true )
		{
			yield return null;
		}

		// The BGM is faded out over 1 second, and the coroutine waits until it has actually
		// stopped.
		if( m_bgm_data != null )
		{
			m_bgm_data.Stop( 1.0f );

			while( m_bgm_data.IsPlaying() == true )
			{
				yield return null;
			}
			m_bgm_data = null;
		}

		// Only a character that joined the party survives past the end of the sequence.
		if( m_result == false )
		{
			UnityEngine.Object.Destroy( m_playerObject );
			m_playerObject = null;
		}

		m_is_playing = false;
	}

	public void FadeIn( float _sec )
	{
		// A target alpha of 0 clears the overlay, and FadeOut's target of 1 makes it fully black.
		StartCoroutine( Fade( _sec, 0 ) );
	}

	public void FadeOut( float _sec )
	{
		StartCoroutine( Fade( _sec, 1 ) );
	}

	private IEnumerator Fade( float _sec, float _alpha )
	{
		// Unity's bool conversion is false for a missing or destroyed texture, so no tween starts.
		if( m_FadeTexture == false )
			yield break;

		m_MeetPlayerRoot.SetActive( true );

		TweenAlpha tween_alpha = TweenAlpha.Begin( m_FadeTexture.gameObject, _sec, _alpha );
		m_is_fading = true;
		while( tween_alpha.enabled == true )
		{
			yield return null;
		}
		m_is_fading = false;
		// The TweenAlpha component is removed once it has finished, and m_is_fading is true only
		// while the tween runs.
		UnityEngine.Object.Destroy( tween_alpha );
	}
	
	private IEnumerator CoroutineUpdatePlayer( GDDCharaStatus _status )
	{
		m_load_player = false;
	
		if( m_playerObject != null )
		{
			UnityEngine.Object.Destroy( m_playerObject );
			m_playerObject = null;
		}

		// The copy is built from the status record, and setup waits until its drawing resources
		// have loaded.
		EditChara copyPlayer = CharaMakeUtility.CreateChara( "FieldPlayer_CopyMan", _status, ()=>{return;}, CharaMakeUtility.LoadMode.CharaMake  );
		while( copyPlayer.IsDrawWaitLoading == true )
		{
			yield return null;
		}

		copyPlayer.ChangeEnableShadow( false, false );
		CharaManager.SetupCircleShadow( copyPlayer );

		// 影
		CircleShadow cs = copyPlayer.gameObject.GetComponent<CircleShadow>();
		if( cs != null )
		{
			// The circle shadow follows the "c_gbl" transform when the hierarchy has one, and the
			// character root otherwise.
			Transform parent = GameCharaLogic.Search<Transform>( copyPlayer.transform.GetComponentsInChildren<Transform>(), "c_gbl" );
			if( parent == null )
			{
				parent = copyPlayer.transform;
			}
			cs.Parent = parent;
		}
		copyPlayer.transform.parent = GameManager.globalObject.transform;

		CharaParts[] characlass = copyPlayer.GetComponentsInChildren<CharaParts>();
		foreach( var c in characlass )
		{
			c.isUpdateColor = false;
		}

		CharaManager.ChangeWeaponAttach( copyPlayer, false );
		
		// レイヤー名で指定
		int layer = LayerMask.NameToLayer("Default");
		copyPlayer.gameObject.layer = layer;
		Transform[] child = copyPlayer.gameObject.GetComponentsInChildren<Transform>();
		foreach( Transform c in child )
		{
			c.gameObject.layer = layer;
		}
		
		m_playerObject = copyPlayer.gameObject;
		m_playerObject.transform.position = m_PlayerTrans.position;
		m_playerObject.transform.rotation = m_PlayerTrans.rotation;
		m_playerObject.transform.localScale = Vector3.one;
		m_playerObject.SetActive( true );
		m_playerObject.animation.Play("std010");

		m_load_player = true;
	}

	private IEnumerator SendItem()
	{
		// A drawn ID of 0 means no item, and nothing is sent or shown.
		uint item_id = GameDataManager.FieldConfig.LotItemID();
		if( item_id == 0 )
		{
			yield break;
		}
		
		Net.ItemStoredAction.RequestParam_get_condition_item param = new Net.ItemStoredAction.RequestParam_get_condition_item();
		param.item_inf.item_cd = item_id.ToString();
		param.item_inf.num = 1;
		int task_id = NetTask.Regist( Net.ActionApi.ItemStored_get_condition_item( param ) );
		while( NetTask.IsDone( task_id ) == false )
		{
			yield return null;
		}
		
		Net.ItemStoredAction.ResponseParam_get_condition_item response = Net.ActionApi.ItemStored_get_condition_itemResponse( NetTask.GetResult( task_id ) );
		// On a failed response the item is not added and no window appears.
		if( response.is_ok != true )
		{
			yield break;
		}
		
		// The local inventory is updated only after the server accepted the request for one of the
		// item.
		PlayDataManager.InventoryStatus.AddItem( item_id, 1, ADD_ITEM_ATTR_BIT.NONE );

		while( MenuResourceManager.IsLoadedResource( TOUCH_WAIT_WINDOW ) == false || MenuResourceManager.IsLoadedResource( PRIZE_IN_BAG ) == false )
		{
			yield return null;
		}
		
		GameObject touchWaitWindow = MenuResourceManager.CreateGameObject( TOUCH_WAIT_WINDOW );
		GameObject prizeInBag = MenuResourceManager.CreateGameObject( PRIZE_IN_BAG );

		if( touchWaitWindow && prizeInBag )
		{
			MenuTouchWaitWindow window = touchWaitWindow.GetComponent<MenuTouchWaitWindow>();
			PrizeInBag prizeBag = prizeInBag.GetComponent<PrizeInBag>();

			if( window ){
				GDSItemConfig.ConsumeInfo itemInfo = GameDataManager.ItemConfig.SearchConsume(item_id);
				string windowText = GameDataManager.SystemText.SearchTextString("field_menu_get_item_from_player");
				// The window text is formatted with the character's name and the item's display
				// name.
				window.WinText.text = string.Format(windowText, m_status.Name, MenuUtil.GetWindowMenuItemName(itemInfo, 0, false));

				// The item icon appears 200 units above the window. The sequence then waits 0.5
				// seconds, shows the window, plays the storing animation and waits 2 seconds
				// before the window is destroyed.
				StartCoroutine(prizeBag.ViewItemIcon((Vector2)(window.Win.transform.localPosition + new Vector3(0f, 200f, 0f)), new Vector3(100f, 100f, 1f), item_id));

				yield return m_coroutiner.StartWaitForSeconds(0.5f);
				yield return m_coroutiner.StartChild(window.Show(),()=>{return;});

				StartCoroutine(prizeBag.PlayStoringItemSprite(this.transform));
				yield return m_coroutiner.StartWaitForSeconds(2f);
			}

			UnityEngine.Object.Destroy( touchWaitWindow );
		}
		MenuResourceManager.RemoveResource( TOUCH_WAIT_WINDOW );
		MenuResourceManager.RemoveResource( PRIZE_IN_BAG );
	}
}
