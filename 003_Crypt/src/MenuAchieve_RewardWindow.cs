/*
 * Plays the reward sequence for one achievement: Setup stores the achievement id and its detail
 * list and hides the status panel, then RunWindow starts a coroutine that fades the background in
 * and handles each detail in turn. For each detail an optional network coroutine decides whether
 * the reward is shown, and GetRewardItem then fills a one-entry status panel, lays out one icon
 * per reward unit, waits for a touch message window to close, stores the icons and tears
 * everything down. IsRunWindow is true from the start of the sequence until the background has
 * faded out again. Setup must run before RunWindow, because the sequence iterates the stored
 * detail list.
 */
using UnityEngine;
using System.Collections;
using Common;

// 報酬情報ウィンドウ.
public class MenuAchieve_RewardWindow : MonoBehaviour
{
	/// <summary>
	/// The supplied coroutine must invoke the callback for each detail, or the sequence keeps
	/// waiting for it; passing false skips that detail's reward.
	/// </summary>
	public delegate IEnumerator NetResponce( uint _ach_id, uint _detail_id, System.Action< bool > _responseCallBack );
	
	[SerializeField] GameObject      m_reward_status_parent;
	[SerializeField] MenuAchieve_PanelC m_reward_status_info;
	[SerializeField] GameObject		 m_reward_logo;
	[SerializeField] UIPanel		 m_bg_panel;
	[SerializeField] UIPanel		 m_front_panel;
	
	
	uint m_achieve_id;
	GDSAchieveConfig.AchieveDetail[] m_achieve_detail_list;
	bool m_is_run_window = false;

	/// <summary>
	/// When left null, every detail counts as accepted and no request is made.
	/// </summary>
	NetResponce m_connect_delegate = null;

	Coroutiner m_coroutiner = new Coroutiner();
	public bool IsRunWindow
	{
		get
		{
			return m_is_run_window;
		}
	}

	public NetResponce RequestItemResponce
	{
		set
		{
			m_connect_delegate = value;
		}
	}
	
	public void Setup( uint _achieve_id, GDSAchieveConfig.AchieveDetail[] _achieve_detail_list )
	{
		m_achieve_id = _achieve_id;
		m_achieve_detail_list = _achieve_detail_list;

		// Starts the background at alpha 0, the same as the fade tween's from value.
		m_bg_panel.alpha = 0;

		m_reward_status_info.gameObject.SetActive( false );
	}

	public void RunWindow()
	{
		StartCoroutine( SeqRunWindow() );
	}

	IEnumerator SeqRunWindow()
	{
		m_is_run_window = true;

		TweenAlpha bg_alpha = Common.Utility.AddComponentNoDuplication< TweenAlpha >( m_bg_panel.gameObject );
		
		bg_alpha.from = 0.0f;
		bg_alpha.to = 1.0f;
		bg_alpha.duration = 0.3f;

		// Rewards only begin after the fade-in time has passed.
		yield return new WaitForSeconds( ( bg_alpha.duration ) );

		foreach( GDSAchieveConfig.AchieveDetail _achieve_detail in m_achieve_detail_list )
		{
			bool is_ok = true;

			if( m_connect_delegate != null )
			{
				bool is_net_end = false;

				// The lambda sets both flags, and the loop below polls is_net_end once per frame
				// until the callback has run.
				StartCoroutine( m_connect_delegate( m_achieve_id, _achieve_detail.id, ( bool x ) => 
				{
					is_net_end = true;
					is_ok = x;
				} ) );

				while( is_net_end == false )
				{
					yield return null;
				}
			}
			
			if( is_ok == true )
			{
				bool is_get_item_end = false;

				// Waiting here means the details are shown strictly one after another.
				StartCoroutine( GetRewardItem( _achieve_detail, () =>
				{
					is_get_item_end = true;
				} ) );

				while( is_get_item_end == false )
				{
					yield return null;
				}
			}
		}

		// Playing in reverse fades the background from 1 back to 0.
		bg_alpha.Play( false );

		yield return new WaitForSeconds( bg_alpha.duration );

		m_is_run_window = false;
	}

	IEnumerator GetRewardItem( GDSAchieveConfig.AchieveDetail _achieve_detail, System.Action _end_call_back )
	{
		// The panel's Setup takes an array, so a single entry describes this detail, with now and
		// next set to the same param.
		MenuAchieve_Panel.AchieveInfo[] achieve_info_list = new MenuAchieve_Panel.AchieveInfo[ 1 ];
		achieve_info_list[ 0 ].id = m_achieve_id;
		achieve_info_list[ 0 ].frame_rank = _achieve_detail.rank;
		achieve_info_list[ 0 ].detail_id = _achieve_detail.id;
		achieve_info_list[ 0 ].now_param = achieve_info_list[ 0 ].next_param = (int)_achieve_detail.param;
		achieve_info_list[ 0 ].is_show_check = true;
		
		string reward_item_name = string.Empty;
		
		// A positive name id uses that text directly; otherwise the name is built from the first
		// reward item only, e.g. a count of 3 gives the item name followed by "<NUM>3".
		if( _achieve_detail.reward_item_name_id > 0 )
		{
			reward_item_name = GameDataCommon.SystemText.SearchTextString( _achieve_detail.reward_item_name_id );
		}
		else
		{
			GDSAchieveConfig.AchieveDetail.RewardItem[] _reward_item_list = _achieve_detail.GetRewardItemArray();

			GDSAchieveConfig.AchieveDetail.RewardItem reward_item = _reward_item_list[ 0 ];
			
			GDSItemConfig.BaseInfo ret_base_info = GameDataManager.ItemConfig.SearchAll( reward_item.item_id );
			
			reward_item_name += MenuUtil.GetWindowMenuItemName( ret_base_info, 0, false );
			
			if( GDSItemConfig.IsRecipeItem( reward_item.item_id ) == true )
			{
				reward_item_name += GameDataManager.SystemText.SearchText( "sys_msg_get_recipe_footer" ).m_text;
			}
			
			reward_item_name += "<NUM>" + reward_item.item_num;
		}
		
		achieve_info_list[ 0 ].reward_item_name = reward_item_name;
		
		m_reward_status_info.Setup( -1, achieve_info_list );
		// The scale is set to 0.5 before activation so the panel matches the bounce tween's from
		// value.
		m_reward_status_parent.transform.localScale = new Vector3( 0.5f, 0.5f, 0.5f );
		
		m_reward_status_info.gameObject.SetActive( true );
		
		TweenScale tween_scale = Common.Utility.AddComponentNoDuplication< TweenScale >( m_reward_status_parent );
		
		tween_scale.from = new Vector3( 0.5f, 0.5f, 0.5f );
		tween_scale.to = new Vector3( 1.0f, 1.0f, 1.0f );
		tween_scale.duration = 0.75f;
		tween_scale.method = UITweener.Method.BounceIn;
		tween_scale.Play( true );

		// メッセージ表示.
		while( MenuResourceManager.IsLoadedResourceAll() == false )
		{
			yield return null;
		}

		PrizeInBag prizeInBag = MenuResourceManager.CreateGameObject< PrizeInBag >( "PrizeInBag" );
		Common.Utility.ResetTransform( prizeInBag.gameObject.transform, this.transform );
		prizeInBag.transform.localPosition = Vector3.left * 1000;
		prizeInBag.SetDepth( PrizeInBag.CameraDepth.NMQ );

		GDSAchieveConfig.AchieveDetail.RewardItem[] reward_items = _achieve_detail.GetRewardItemArray();

		// Each reward is expanded into one id per unit, so A×2 and B×1 give [A, A, B].
		System.Collections.Generic.List< uint > itemId2s = new System.Collections.Generic.List< uint >();
		
		for( int i = 0; i < reward_items.Length; ++i )
		{
			uint itemId		= reward_items[i].item_id;

			for( int j = 0; j < reward_items[i].item_num; ++j )
			{
				itemId2s.Add( itemId );
			}
		}
		
		// Icons sit 100 apart, centred on x 320 at y -568. With 3 icons on a screen at least 300
		// wide, x is 220, 320 and 420. When the row is wider than the screen, the step shrinks:
		// for 8 icons on a 640-wide screen, gapAmg is 160, gapAmgM is 210/7 = 30 and mx is 105, so
		// x is 75 + 70i, running from 75 to 565.
		Vector2[]	iconPoss	= new Vector2[itemId2s.Count];
		
		int nItem = itemId2s.Count;
		
		float gap0333 = 100.0f;
		
		bool isGap		= ( nItem * gap0333 > Common.UI.ScreenSize.x );
		
		float gapAmg	= isGap ? ( nItem * gap0333 - Common.UI.ScreenSize.x ) : 0;
		
		float gapAmgM	= isGap ? ( gapAmg + gap0333 * 0.5f ) / ( nItem - 1 ) : 0;
		
		float mx		= isGap ? gapAmg * 0.5f + gap0333 * 0.25f : 0;
		
		for( int i = 0; i < nItem; ++i )
		{
			iconPoss[i] = new Vector2( 320.0f + mx  - gap0333 * ( nItem - 1 ) * 0.5f + ( gap0333 * i - i * gapAmgM ), -568 );
		}
		
		// Waits until the icon animation has finished.
		yield return StartCoroutine( prizeInBag.ViewItemIconArray( iconPoss, new Vector3( 100, 100 ), itemId2s.ToArray(), 0.2f, new Vector3( 320, -568 ) ) );

		MenuTouchWaitWindow window = MenuResourceManager.CreateGameObject< MenuTouchWaitWindow >( "TouchWaitWindow" );
		Common.Utility.ResetTransform( window.gameObject.transform, this.transform );
		window.gameObject.transform.localPosition = Vector3.right * 1000;

		string window_message_format = GameDataCommon.SystemText.SearchTextString( "achieve_menu_reward_message" );

		GDSAchieveTitleConfig.AchieveTitleInfo achieve_title_info = GameDataCommon.AchieveTitleConfig.GetData( (int)_achieve_detail.title_id );

		string get_achieve_title_name = achieve_title_info.GetText();

		window.ResetParam();
		window.IsAutoResize = true;
		window.Win.transform.localPosition = new Vector3( 320, -940 );
		window.WinSpr.transform.localScale = new Vector3( 568, 100 );
		// The format string gets the achievement title name and the reward text as its two
		// arguments.
		window.WinText.text = string.Format( window_message_format, get_achieve_title_name, GetRewardItemWindowName( _achieve_detail, reward_item_name ) );
		window.SetupAutoResize();

		StartCoroutine( window.Show() );

		// Waits until the message window is no longer showing.
		while( window.IsShow == true )
		{
			yield return null;
		}

		// The icons are animated into this transform before the objects are destroyed.
		yield return StartCoroutine( prizeInBag.PlayStoringItemSpriteArray( transform ) );

		if( window != null )
		{
			Destroy(window.gameObject);
		}
		if( prizeInBag != null )
		{
			Destroy(prizeInBag.gameObject);
		}
		
		// Removes the scale tween added above.
		if( tween_scale != null )
		{
			Destroy( tween_scale );
		}
		
		m_reward_status_info.gameObject.SetActive( false );
		
		MenuMainStatus.UpdateMainStatusMenu( true );
		
		yield return new WaitForSeconds( 0.1f );
		
		// Calling back lets SeqRunWindow move on to the next detail.
		if( _end_call_back != null )
		{
			_end_call_back();
		}
	}

	/// <summary>
	/// With a non-zero name id, this lists every reward item found in the item config on its own
	/// line as name, optional recipe footer, "&lt;NUM&gt;" and count, and skips items that are not
	/// found. Otherwise it returns the name it was given.
	/// </summary>
	string GetRewardItemWindowName( GDSAchieveConfig.AchieveDetail _achieve_detail, string _reward_name )
	{
		string reward_item_name = string.Empty;

		GDSAchieveConfig.AchieveDetail.RewardItem[] _reward_item_list = _achieve_detail.GetRewardItemArray();

		if( _achieve_detail.reward_item_name_id != 0 )
		{
			foreach( GDSAchieveConfig.AchieveDetail.RewardItem reward_item in _reward_item_list )
			{
				GDSItemConfig.BaseInfo ret_base_info = GameDataManager.ItemConfig.SearchAll( reward_item.item_id );
			
				if( ret_base_info == null )
				{
					continue;
				}
				
				if( string.IsNullOrEmpty( reward_item_name ) == false )
				{
					reward_item_name += "\n";
				}
			
				reward_item_name += MenuUtil.GetWindowMenuItemName( ret_base_info, 0, false );

				if( GDSItemConfig.IsRecipeItem( reward_item.item_id ) == true )
				{
					reward_item_name += GameDataManager.SystemText.SearchText( "sys_msg_get_recipe_footer" ).m_text;
				}
				
				reward_item_name += "<NUM>" + reward_item.item_num;
			}
		}
		else
		{
			reward_item_name = _reward_name;
		}

		return reward_item_name;
	}
}
