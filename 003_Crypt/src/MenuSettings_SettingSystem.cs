/*
 * System tab loop: it builds the setting rows from the inspector prefab list, finds sliders and
 * buttons among them by SettingItemType, and binds them to stored volume, graphics and SNS values.
 * Toggle clicks flip a stored value and redraw the button. SNS connect runs a token-based
 * authorization flow (request token, verifier, access token) in an off-screen web view on this
 * loop's own runners, which OnUpdate advances. Disconnecting or connecting successfully registers
 * a server update of the SNS tokens and marks save data dirty, so the menu saves network data on
 * close. Leaving the tab destroys any leftover web view or authorization object.
 */
using UnityEngine;
using System.Collections;

public partial class MenuSettings
{
	public class MenuSettingSytemTabLoop
		:	MenuSettings.MenuSettingTabLoop
	{
		/// <summary>
		/// Sprite names for on and off button art, and text ids for toggle labels. The SNS labels
		/// read sub id 0 or 1 of the given text id.
		/// </summary>
		private const string			TOGGLE_BTN_ON_TEXTUR_NAME		= "win_select";
		private const string			TOGGLE_BTN_OFF_TEXTUR_NAME		= "win_select_dc";
		private const string			TOGGLE_BTN_ON_TXT_ID			= "setting_system_on";
		private const string			TOGGLE_BTN_OFF_TXT_ID			= "setting_system_off";
		private const string			GRAPHIC_TOGGLE_BTN_TXT_ID		= "setting_graphic";
		private const string			TOGGLE_BTN_CONNECT_TXT_ID		= "setting_btn_connect";
		private const string			TOGGLE_BTN_DISP_TXT_ID			= "setting_btn_disp";
		private const string			TOGGLE_BTN_ON_OFF_TXT_ID		= "setting_btn_on_off";

		private const string			MENU_RES_WEBVIEW		= "WebView";

		/// <summary>
		/// m_coroutiner runs the authorization flow, and m_coroutiner2 shows the result window
		/// inside it. Both advance only in OnUpdate.
		/// </summary>
		private Coroutiner				m_coroutiner				= new Coroutiner();
		private Coroutiner				m_coroutiner2				= new Coroutiner();
		private UISlider				m_sound_bgm;
		private UISlider				m_sound_se;
		private UISlider				m_graphic;
		private MenuCommonButton		m_graphic_button;
		private MenuCommonButton		m_cache_clear_button;
		private MenuCommonButton		m_sns_disp_button;
		private MenuCommonButton		m_sns_day_reward_button;
		private MenuCommonButton		m_sns_twitter_button;
		private MenuCommonButton		m_sns_facebook_button;
		private SnsAutho				m_sns_autho;
		private MenuWebViewScript		m_web_view;

		/// <summary>
		/// Created row data, indexed like m_setting_item_array. A slot stays null until the
		/// conveyor adds that row.
		/// </summary>
		protected	MenuSettings.SettingItemData[]		m_setting_item_list;

		public MenuSettingSytemTabLoop()
		{

		}

		
		public override void OnSetup()
		{
			m_tab_type	= TabType.SettingSystem;

			// Rows are built before ResetMenuItems so the first lookups can find created controls.
			this.OnRebuildItem();
			this.ResetMenuItems();

			base.OnSetup();
		}
		public override void OnStart()
		{
			m_main.SetActiveMaskButton( Loop.SettingSystem, true );
			
			base.OnStart();
		}
		public override void OnEnd()
		{
			// Destroys anything left by an interrupted authorization, so the next connect starts
			// with no web view or authorization object.
			if( m_web_view )
			{
				Object.Destroy( m_web_view.gameObject );
				m_web_view = null;
			}
			if( m_sns_autho )
			{
				Object.Destroy( m_sns_autho.gameObject );
				m_sns_autho = null;
			}
			m_main.SetActiveMaskButton( Loop.SettingSystem, false );
		}
		public override void OnUpdate()
		{
			// If this loop stops updating, the authorization flow and its result window pause.
			m_coroutiner.MoveNext();
			m_coroutiner2.MoveNext();
			base.OnUpdate();
		}

		private void OnRebuildItem()
		{
			// Rebinds the setting conveyor, clears its reset callback and sizes the list to the
			// prefab array before refreshing it.
			m_main.m_setting_conveyer.CallbackFuncAddObject		= AddItemList;
			m_main.m_setting_conveyer.CallbackFuncRemoveObject	= RemoveItemList;
			m_main.m_setting_conveyer.CallbackFuncResetObject	= null;
			m_main.m_setting_conveyer.Reset( false, false );

			this.m_setting_item_list	= new SettingItemData[m_main.m_setting_item_array.Length];
			m_main.m_setting_conveyer.ObjectNum = this.m_setting_item_list.Length;
			m_main.m_setting_conveyer.ForceUpdate();
		}

		/// <summary>
		/// Instantiates the prefab for _idx, parents it under the conveyor slot, routes its button
		/// to the menu object and records the instance with its type. ResetMenuItems runs after
		/// each add, so controls in rows added later still get bound.
		/// </summary>
		private void AddItemList( int _idx, Transform _tras )
		{
			if(		m_main.m_setting_item_array	== null				||
					m_main.m_setting_item_array.Length	<= _idx	)
			{
				return;
			}
			GameObject obj_item = Object.Instantiate( m_main.m_setting_item_array[_idx].m_Obj ) as GameObject;
			if( obj_item )
			{
				// コンベアの親オブジェクトを設定
				obj_item.transform.parent		= _tras;
				obj_item.transform.localPosition= Vector3.zero;
				obj_item.transform.localScale	= Vector3.one;
				obj_item.SetActive( true );

				MenuCommonButton		_item_button = obj_item.GetComponentInChildren<MenuCommonButton>();
				if( _item_button )
				{
					_item_button.Object						= m_main.gameObject;
					_item_button.gameObject.AddComponent<MenuCommonConveyorContents>();
				}
				this.m_setting_item_list[_idx]				= new SettingItemData();
				this.m_setting_item_list[_idx].m_Obj		= obj_item;
				this.m_setting_item_list[_idx].m_Type		= m_main.m_setting_item_array[_idx].m_Type;
				this.ResetMenuItems();
			}
		}
		/// <summary>
		/// Destroys the created row object and clears its slot. Out-of-range indices and a null
		/// list are ignored.
		/// </summary>
		private void RemoveItemList( int _idx, Transform _tras )
		{
			if(		m_main.m_setting_item_array	== null				||
					_idx						< 0					||
					m_main.m_setting_item_array.Length	<= _idx	)
			{
				return;
			}
			if( this.m_setting_item_list == null )
			{
				return;
			}
			if( m_setting_item_list[_idx]	!= null )
			{
				Object.Destroy( m_setting_item_list[_idx].m_Obj );
				this.m_setting_item_list[_idx]	= null;
			}
		}
		/// <summary>
		/// Returns the first created row with the given type, skipping empty slots, or null when
		/// none matches.
		/// </summary>
		private SettingItemData SearchItemDataList( SettingItemType _item_type )
		{
			for( int idx = 0; idx < m_setting_item_list.Length; idx++ )
			{
				if( m_setting_item_list[idx] == null )
				{
					continue;
				}
				if( m_setting_item_list[idx].m_Type == _item_type )
				{
					return m_setting_item_list[idx];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the cached component when one is set. Otherwise it searches the matching row's
		/// children, giving null if that row has not been created.
		/// </summary>
		private T GetMenuItemFromList<T>( SettingItemType _item_type, T _item_old ) where T : Component
		{
			if( _item_old != null )
			{
				return _item_old;
			}

			SettingItemData item = SearchItemDataList( _item_type );
			if( item == null )
			{
				return null;
			}

			return item.m_Obj.GetComponentInChildren<T>();
		}

		/// <summary>
		/// Fills each control field from the created rows, then rebinds the sliders, graphics
		/// button and SNS buttons from stored values.
		/// </summary>
		private void ResetMenuItems()
		{
			this.m_sound_bgm					= GetMenuItemFromList<UISlider>			( SettingItemType.BGMSlider			, this.m_sound_bgm );
			this.m_sound_se						= GetMenuItemFromList<UISlider>			( SettingItemType.SESlider			, this.m_sound_se );
			this.m_graphic_button				= GetMenuItemFromList<MenuCommonButton>	( SettingItemType.GraphicQuality	, this.m_graphic_button );
			this.m_cache_clear_button			= GetMenuItemFromList<MenuCommonButton>	( SettingItemType.CasheClear		, this.m_cache_clear_button );
			this.m_sns_disp_button				= GetMenuItemFromList<MenuCommonButton>	( SettingItemType.ShowSNSWindow		, this.m_sns_disp_button );
			this.m_sns_day_reward_button			= GetMenuItemFromList<MenuCommonButton>	( SettingItemType.ShowSNSDayPrize	, this.m_sns_day_reward_button );
			this.m_sns_twitter_button			= GetMenuItemFromList<MenuCommonButton>	( SettingItemType.TwitterConnect	, this.m_sns_twitter_button );
			this.m_sns_facebook_button			= GetMenuItemFromList<MenuCommonButton>	( SettingItemType.FaceBookConnect	, this.m_sns_facebook_button );

			this.SoundBgmSliderSetup();
			this.SoundSeSliderSetup();
			this.GraphicToggleButtonSetup();
			this.SNSButtonSetup();
		}

		private void SoundBgmSliderSetup()
		{
			if( m_sound_bgm	== null )
			{
				return;
			}
			// The slider starts at the stored BGM volume, and each change writes the value back to
			// play data and to the BGM master volume.
			m_sound_bgm.sliderValue	= PlayDataManager.SoundBGM_Vol;
			m_sound_bgm.onValueChange	+= OnValueChangeSound;
		}
		public void OnValueChangeSound( float val )
		{
			PlayDataManager.SoundBGM_Vol	= val;
			SoundManager.SetMasterVolume( SND_CATEGORY.BGM, val );
		}
		private void SoundSeSliderSetup()
		{
			if( m_sound_se	== null )
			{
				return;
			}
			// The slider starts at the stored SE volume, and OnValueChangeSe writes changes back.
			m_sound_se.sliderValue	= PlayDataManager.SoundSE_Vol;
			m_sound_se.onValueChange	+= OnValueChangeSe;
		}
		/// <summary>
		/// SE volume also drives category 0, which no named category uses (NoChange).
		/// </summary>
		public void OnValueChangeSe( float val )
		{
			PlayDataManager.SoundSE_Vol	= val;
			SoundManager.SetMasterVolume( SND_CATEGORY.SE, val );
			SoundManager.SetMasterVolume( (SND_CATEGORY)0, val );
		}
		private void GraphicSliderSetup()
		{
			if( m_graphic	== null )
			{
				return;
			}
			m_graphic.sliderValue	= ConvertSliderGraphicTypeToValue( PlayDataManager.GraphicConfig );
			m_graphic.onValueChange	+= OnValueChangeGraphic;
		}
		public void OnValueChangeGraphic( float val )
		{
			PlayDataManager.GraphicConfig	= ConvertSliderValueToGraphicType( val );
		}
		/// <summary>
		/// Maps a slider value to a quality level by rounding value divided by step width. With 3
		/// steps the width is 0.5, so 0.6 gives round(1.2) = 1. A value of zero or below gives Low.
		/// With no slider bound the result is High, and with one step or fewer the width is 0.125.
		/// </summary>
		private GDDSettingData.GraphicConfigType ConvertSliderValueToGraphicType( float _val)
		{
			GDDSettingData.GraphicConfigType	result	= GDDSettingData.GraphicConfigType.High;
			if( m_graphic == null )
			{
				return result;
			}

			int		step_num	= m_graphic.numberOfSteps;
			float	step_width	= ( step_num > 1 ) ? ( 1.0f / ( step_num - 1 ) ) : ( 0.125f );
			if( _val > 0.0f )
			{
				float	work	= Mathf.Round( _val / step_width );
				result			= ( GDDSettingData.GraphicConfigType )( int )( work );
			}
			else
			{
				result			= GDDSettingData.GraphicConfigType.Low;
			}
			return result;
		}
		/// <summary>
		/// Inverse mapping: step width times the enum's integer value. For example, value 2 with 3
		/// steps gives 1.0. The result is 0 when no slider is bound.
		/// </summary>
		private float ConvertSliderGraphicTypeToValue( GDDSettingData.GraphicConfigType _tyep )
		{
			float	result		= 0.0f;
			if( m_graphic == null )
			{
				return result;
			}

			int		step_num	= m_graphic.numberOfSteps;
			float	step_width	= ( step_num > 1 ) ? ( 1.0f / ( step_num - 1 ) ) : ( 0.125f );
			result = step_width * ( int )_tyep;

			return result;
		}

		private void GraphicToggleButtonSetup()
		{
			if( m_graphic_button	== null )
			{
				return;
			}

			// On low-memory devices or without shadow support, graphics is forced to Low and the
			// button is disabled and dimmed.
			if( GameManager.IsSystemLowMemory()	||
				!SystemInfo.supportsShadows		)
			{
				PlayDataManager.GraphicConfig	= GDDSettingData.GraphicConfigType.Low;
				MenuUtil.ButtonAction( m_graphic_button, false );
				MenuUtil.SetLightDown( m_graphic_button.gameObject, true );
			}

			GDDSettingData.GraphicConfigType	conf_type	= PlayDataManager.GraphicConfig;

			UILabelGradation lbl	= m_graphic_button.GetComponentInChildren<UILabelGradation>();
			if( lbl != null )
			{
				// The label shows the graphic text row at the config's integer value.
				lbl.text = GameDataManager.MenuSettingText.SearchTextString( GRAPHIC_TOGGLE_BTN_TXT_ID, ( int )conf_type );
			}
		}
		public override void OnGraphicToggleBtnClick( GameObject _obj )
		{
			this.GraphicConfigChange();
			this.GraphicToggleButtonSetup();
		}
		private void GraphicConfigChange()
		{
			// Cycles the stored integer 0, 1, 2, 0. Any value above 2 after the increment wraps to
			// 0.
			int		work	= ( int )PlayDataManager.GraphicConfig;
			++work;
			if( work > 2 )
			{
				work = 0;
			}
			PlayDataManager.GraphicConfig	= ( GDDSettingData.GraphicConfigType )work;
		}

		public override void OnCacheClearBtnClick()
		{
			// A new window is created for each click instead of reusing m_yn_win.
			MenuYesNoWindow	yn	= MenuResourceManager.CreateGameObject<MenuYesNoWindow>( YN_WIN_NAME );
			if( yn == null )
			{
				return;
			}
			// 最前面に持ってくる
			MenuLayerManager.IncLayer( true, yn.gameObject );
			yn.transform.parent		= m_main.transform;
			yn.IsUseBackDark		= true;
			yn.IsAutoResize			= true;
			yn.WinText.text			= GameDataManager.SystemText.SearchTextString( "setting_system_cache_clear_win_msg" );
			// Yes reserves a save, saves network data and starts ToTitle on this loop's coroutine.
			// The raised layer is released whichever button is pressed.
			yn.EndEvent		= delegate( bool y )
			{
				if( y == true )
				{
					PlayDataManager.NetworkSystemData.saveReserve	= true;
					PlayDataManager.NetworkSystemData.Save();
					base.LoopCoroutine(m_main.ToTitle(),null);
				}
				// 最前面のレイヤー解除
				MenuLayerManager.DecLayer();
			};
			base.LoopCoroutine( yn.ShowWindow(), null );
		}
		/// <summary>
		/// The label text and all four sprite states follow the stored flag, and MakePixelPerfect
		/// resizes the child sprite to its new art.
		/// </summary>
		private void PrincessToggleBtnSetup()
		{
			if( m_main.m_Obj.m_PrincessButton	== null )
			{
				return;
			}
			bool	flag	= PlayDataManager.SysPrincessWord_Flag;
			string			sprite_name	= (flag)?( TOGGLE_BTN_ON_TXT_ID ):( TOGGLE_BTN_OFF_TXT_ID );
			UILabelGradation lbl	= m_main.m_Obj.m_PrincessButton.GetComponentInChildren<UILabelGradation>();
			if( lbl != null )
			{
				lbl.text			= GameDataManager.MenuSettingText.SearchTextString( sprite_name );
			}
			
			sprite_name		= (flag)?( TOGGLE_BTN_ON_TEXTUR_NAME ):( TOGGLE_BTN_OFF_TEXTUR_NAME );
			UIImageButton	up_button	= m_main.m_Obj.m_PrincessButton.GetComponent<UIImageButton>();
			if( up_button )
			{
				up_button.normalSprite		= sprite_name;
				up_button.pressedSprite		= sprite_name;
				up_button.hoverSprite		= sprite_name;
				up_button.disabledSprite	= sprite_name;
				
				UISprite		spr	= up_button.GetComponentInChildren<UISprite>();
				if( spr != null )
				{
					spr.spriteName		= sprite_name;
					spr.MakePixelPerfect();
				}
			}
		}
		public override void OnPrincessToggleBtnClick( GameObject _obj )
		{
			PlayDataManager.SysPrincessWord_Flag	= !PlayDataManager.SysPrincessWord_Flag;
			PrincessToggleBtnSetup();
		}
		/// <summary>
		/// Same layout as the princess button, driven by SysGroundBossAutoRes_Flag.
		/// </summary>
		private void GBOssToggleBtnSetup()
		{
			if( m_main.m_Obj.m_BossButton	== null )
			{
				return;
			}
			bool	flag	= PlayDataManager.SysGroundBossAutoRes_Flag;
			string			sprite_name	= (flag)?( TOGGLE_BTN_ON_TXT_ID ):( TOGGLE_BTN_OFF_TXT_ID );
			UILabelGradation lbl	= m_main.m_Obj.m_BossButton.GetComponentInChildren<UILabelGradation>();
			if( lbl != null )
			{
				lbl.text			= GameDataManager.MenuSettingText.SearchTextString( sprite_name );
			}
			
			sprite_name		= (flag)?( TOGGLE_BTN_ON_TEXTUR_NAME ):( TOGGLE_BTN_OFF_TEXTUR_NAME );
			UIImageButton	up_button	= m_main.m_Obj.m_BossButton.GetComponent<UIImageButton>();
			if( up_button )
			{
				up_button.normalSprite		= sprite_name;
				up_button.pressedSprite		= sprite_name;
				up_button.hoverSprite		= sprite_name;
				up_button.disabledSprite	= sprite_name;
				
				UISprite		spr	= up_button.GetComponentInChildren<UISprite>();
				if( spr != null )
				{
					spr.spriteName		= sprite_name;
					spr.MakePixelPerfect();
				}
			}
		}
		public override void OnGBOssToggleBtnClick( GameObject _obj )
		{
			PlayDataManager.SysGroundBossAutoRes_Flag	= !PlayDataManager.SysGroundBossAutoRes_Flag;
			GBOssToggleBtnSetup();
		}

		private void SNSButtonSetup()
		{
			GDDNetworkSystemData	nsys	= PlayDataManager.NetworkSystemData;

			// Value 0 shows the on sprite. Value 1 means off for the display and daily buttons and
			// not connected for the SNS account buttons.
			__SetSNSButtonView( this.m_sns_disp_button		, TOGGLE_BTN_DISP_TXT_ID	, ( nsys.snsShowOff )						? ( 1 ) : ( 0 ) );
			__SetSNSButtonView( this.m_sns_day_reward_button	, TOGGLE_BTN_ON_OFF_TXT_ID	, ( nsys.snsDailyOffCheck )					? ( 1 ) : ( 0 ) );
			__SetSNSButtonView( this.m_sns_twitter_button	, TOGGLE_BTN_CONNECT_TXT_ID	, ( nsys.snsIsTwitterAuthorized() )			? ( 0 ) : ( 1 ) );
			__SetSNSButtonView( this.m_sns_facebook_button	, TOGGLE_BTN_CONNECT_TXT_ID	, ( nsys.snsIsFacebookAuthorized() )		? ( 0 ) : ( 1 ) );
		}

		public override void OnSnsShowDispBtnClick( GameObject _obj )
		{
			GDDNetworkSystemData	nsys	= PlayDataManager.NetworkSystemData;
			nsys.snsShowOff					= !( nsys.snsShowOff );
			__SetSNSButtonView( this.m_sns_disp_button		, TOGGLE_BTN_DISP_TXT_ID	, ( nsys.snsShowOff )						? ( 1 ) : ( 0 ) );

			// Marks save data dirty so EndMenu saves network data on close.
			m_main.UpdateSaveData();
		}
		public override void OnSnsDayRewardBtnClick( GameObject _obj )
		{
			GDDNetworkSystemData	nsys	= PlayDataManager.NetworkSystemData;
			nsys.snsDailyOffCheck			= !( nsys.snsDailyOffCheck );
			__SetSNSButtonView( this.m_sns_day_reward_button	, TOGGLE_BTN_ON_OFF_TXT_ID	, ( nsys.snsDailyOffCheck )					? ( 1 ) : ( 0 ) );

			m_main.UpdateSaveData();
		}
		public override void OnTwitterConnectBtnClick( GameObject _obj )
		{
			GDDNetworkSystemData	nsys	= PlayDataManager.NetworkSystemData;
			// Connected: clears the tokens, redraws the button as not connected, marks save data
			// dirty and registers a server update. Input is re-enabled here because the
			// confirmation routine left it disabled after Yes. Not connected: starts the
			// authorization coroutine instead.
			if( nsys.snsIsTwitterAuthorized() )
			{
				nsys.snsResetTwitter();
				__SetSNSButtonView( this.m_sns_twitter_button		, TOGGLE_BTN_CONNECT_TXT_ID	, 1 );

				m_main.UpdateSaveData();
				{
					int		net_task_id	= 0;
					Net.ActionTask to_server			= new Net.ActionTask();
					Net.CommonAction.RequestParam_common_update_field	request	= new Net.CommonAction.RequestParam_common_update_field();
					request.datas = GDDNetworkSystemData.CreateJSONDataSNSToken();
					NetTask.NoAssetCheckOnce			= true;
					NetTask.NoSaveSyncFlag				= true;
					// The callback reads net_task_id through the closure, so it sees the id that
					// Regist assigns on the next line.
					to_server.Add( Net.ActionApi.CommonAction_common_update_field( request ), ( x, y ) =>
					{
						// ネット処理タスクの登録を解除
						NetTask.Unregist( net_task_id );
					} );
					net_task_id	= NetTask.Regist( to_server );
				}

				GameManager.EnableUIControl();
			}
			else
			{
				this.StartSnsAuthorize( _obj, SnsType.Twitter );
			}
		}

		public override void OnFaceBookConnectBtnClick( GameObject _obj )
		{
			GDDNetworkSystemData	nsys	= PlayDataManager.NetworkSystemData;
			// Facebook counterpart of the Twitter handler, with the same disconnect and connect
			// paths.
			if( nsys.snsIsFacebookAuthorized() )
			{
				nsys.snsResetFacebook();
				__SetSNSButtonView( this.m_sns_facebook_button		, TOGGLE_BTN_CONNECT_TXT_ID	, 1 );

				m_main.UpdateSaveData();
				{
					int		net_task_id	= 0;
					Net.ActionTask to_server			= new Net.ActionTask();
					Net.CommonAction.RequestParam_common_update_field	request	= new Net.CommonAction.RequestParam_common_update_field();
					request.datas = GDDNetworkSystemData.CreateJSONDataSNSToken();
					NetTask.NoAssetCheckOnce			= true;
					NetTask.NoSaveSyncFlag				= true;
					to_server.Add( Net.ActionApi.CommonAction_common_update_field( request ), ( x, y ) =>
					{
						// ネット処理タスクの登録を解除
						NetTask.Unregist( net_task_id );
					} );
					net_task_id	= NetTask.Regist( to_server );
				}

				GameManager.EnableUIControl();
			}
			else
			{
				this.StartSnsAuthorize( _obj, SnsType.Facebook );
			}

		}
		/// <summary>
		/// A negative flag disables and dims the button and then uses its absolute value, so -1
		/// gives a disabled button with text row 1 and the off sprite. Zero or a positive flag
		/// re-enables and undims it.
		/// </summary>
		private void __SetSNSButtonView( MenuCommonButton _btn, string _text_id, int _on_flg = 0 )
		{
			if( _btn == null )
			{
				return;
			}
			if( _on_flg < 0 )
			{
				MenuUtil.ButtonAction( _btn, false );
				MenuUtil.SetLightDown( _btn.gameObject, true );
				_on_flg = -_on_flg;
			}
			else
			{
				MenuUtil.ButtonAction( _btn, true );
				MenuUtil.SetLightDown( _btn.gameObject, false );
			}

			UILabelGradation	lbl	= _btn.GetComponentInChildren<UILabelGradation>();
			if( lbl != null )
			{
				lbl.text		= GameDataManager.MenuSettingText.SearchTextString( _text_id, _on_flg );
			}
			
			string		sprite_name	= ( _on_flg == 0 ) ? ( TOGGLE_BTN_ON_TEXTUR_NAME ) : ( TOGGLE_BTN_OFF_TEXTUR_NAME );
			UIImageButton	up_button	= _btn.GetComponent<UIImageButton>();
			if( up_button )
			{
				up_button.normalSprite		= sprite_name;
				up_button.pressedSprite		= sprite_name;
				up_button.hoverSprite		= sprite_name;
				up_button.disabledSprite	= sprite_name;
				
				UISprite		spr	= up_button.GetComponentInChildren<UISprite>();
				if( spr != null )
				{
					spr.spriteName		= sprite_name;
					spr.MakePixelPerfect();
				}
			}
		}
		
		public enum SnsType
		{
			Twitter		= 0,
			Facebook	= 1,
		}
		private void StartSnsAuthorize( GameObject _obj, SnsType _type )
		{
			m_coroutiner.Start( this._StartSnsAuthorize( _obj, _type ) );
		}
		private IEnumerator _StartSnsAuthorize( GameObject _obj, SnsType _type )
		{
			// Input stays disabled for the whole flow, except while a result window is shown.
			// Every exit path re-enables it.
			GameManager.DisableUIControl();
			
			if( m_web_view )
			{
				Debug.Log( "## WebView Remains" );
				
				Object.Destroy( m_web_view.gameObject );
				m_web_view = null;
			}
			if( m_sns_autho )
			{
				Debug.Log( "## SysAutho Remains" );
				
				Object.Destroy( m_sns_autho.gameObject );
				m_sns_autho = null;
			}
			bool	authorized	= false;
			
			MenuWebViewScript.Type	web_type	= MenuWebViewScript.Type.None;
			switch( _type )
			{
			case SnsType.Twitter:
				web_type					= MenuWebViewScript.Type.Twitter;
				// The authorization component is reused when the clicked object already carries
				// one; otherwise it is added to that object.
				SnsAuthoTwitter	sns_autho_tw	= _obj.GetComponent<SnsAuthoTwitter>();
				if( sns_autho_tw == null )
				{
					sns_autho_tw	= _obj.AddComponent<SnsAuthoTwitter>();
				}
				sns_autho_tw.Setup( MenuShareSNS.TWITTER_CONSUMER_KEY, MenuShareSNS.TWITTER_CONSUMER_SECRET, MenuShareSNS.REDIRECT_URL );
				m_sns_autho	= sns_autho_tw;
				Debug.Log( "## Authorize Twitter" );
				break;
			case SnsType.Facebook:
				web_type						= MenuWebViewScript.Type.Facebook;
				SnsAuthoFacebook	sns_autho_fb	= _obj.GetComponent<SnsAuthoFacebook>();
				if( sns_autho_fb == null )
				{
					sns_autho_fb	= _obj.AddComponent<SnsAuthoFacebook>();
				}
				sns_autho_fb.Setup( MenuShareSNS.FACEBOOK_APP_ID, MenuShareSNS.FACEBOOK_APP_SECRET, MenuShareSNS.FACEBOOK_SCOPE, MenuShareSNS.REDIRECT_URL );
				m_sns_autho	= sns_autho_fb;
				Debug.Log( "## Authorize Facebook" );
				break;
			}

			#region bugfix #23100 MenuWebViewScript is empty
			// This block runs only when the SnsType matched one of the two cases above.
			if( m_sns_autho != null )
			{
				MenuResourceManager.LoadResource( MENU_RES_WEBVIEW, 0 );
				
				while( !MenuResourceManager.IsLoadedResource( MENU_RES_WEBVIEW ) )
				{
					yield return null;
				}
				m_web_view									= MenuResourceManager.CreateGameObject	<MenuWebViewScript>( MENU_RES_WEBVIEW );
				MenuResourceManager.RemoveResource( MENU_RES_WEBVIEW );

				// If the web view cannot be created, the authorization component is destroyed and
				// the flow ends with input enabled.
				if( m_web_view == null )
				{
					Object.Destroy( m_sns_autho );
					m_sns_autho		= null;
					GameManager.EnableUIControl();
					yield break;
				}

				// 画面外へ退避
				Vector3	pos		= m_web_view.transform.position;
				// Moves the view 10000 units to the right while the request token is fetched.
				pos.x			+= 10000.0f;
				m_web_view.transform.position	= pos;

				NowLoading.Show(true);
				// Requests a token and waits until the authorization coroutine ends, with the
				// loading indicator shown meanwhile.
				m_sns_autho.ActivateRequestToken();
				yield return null;
				while( !m_sns_autho.IsCoroutineEnd() )
				{
					yield return null;
				}
				NowLoading.Hide(true);

				if( m_sns_autho.IsSuccess() )
				{
					Debug.Log( "## WebView Ready" );
					
					// 最前面に持ってくる
					MenuLayerManager.IncLayer( true, m_web_view.gameObject );
					
					// authorizing means the redirect passed the verifier and an access-token
					// request started. close means the view should close once that request ends.
					// closed means the view reported it finished.
					bool	authorizing		= false;
					bool	close			= false;
					bool	closed			= false;
					m_web_view.GETQuery	= m_sns_autho.GetCertificationURLQuary();
					// Each navigation URL is handed to SetVerifier, and only a URL it accepts
					// starts the access-token request.
					m_web_view.EventCallback	= delegate( string _url )
					{
						// 取得 URI からリダイレクト URL の情報を取得
						System.Uri uri = new System.Uri( _url );
						string redirectURL = uri.ToString();
						Debug.Log("## Connect URL:" + redirectURL);
						
						// Verifier から検証
						if ( m_sns_autho.SetVerifier( redirectURL ) )
						{
							Debug.Log ("## OauthAccessSuccess");
							// トークンを要求
							NowLoading.Show(true);
							m_sns_autho.ActivateAccessToken ();
							authorizing = true;
							close	= true;
						}
					};
					Debug.Log( "## WebView Open" );
					
					m_web_view.Open( web_type, delegate(){ Debug.Log( "## WebView Finished" ); closed = true; } );
					
					yield return null;
					
					// Waits until the view closes by itself, or until the verifier was accepted
					// and the access-token coroutine has ended.
					while( closed == false && ( close == false || m_sns_autho.IsCoroutineEnd() == false ) )
					{
						yield return null;
					}
					NowLoading.Hide(true);
					// If the view is still open, it is closed and awaited before being destroyed.
					if( closed == false )
					{
						m_web_view.Close();
						while( closed == false )
						{
							yield return null;
						}
					}

					// Authorized only if the verifier step began and the final IsSuccess holds.
					// Closing the view before that leaves authorized false.
					if( authorizing )
					{
						authorized = m_sns_autho.IsSuccess();
					}

					MenuLayerManager.DecLayer();
					Object.Destroy( m_web_view.gameObject );
					m_web_view	= null;
				}

				// -------------------------------------
				if( m_main.m_tw_win == null )
				{
					if( MenuResourceManager.IsLoadedResource( "TouchWaitWindow" ) == false )
					{
						yield return null;
					}
					GameObject	obj	= MenuResourceManager.CreateGameObject( "TouchWaitWindow" );
					if( obj )
					{
						m_main.m_tw_win				= obj.GetComponent<MenuTouchWaitWindow>();
						obj.transform.parent		= null;
					}				
				}
				
				
				// Stores both tokens in network data, redraws the button from the new state and
				// registers a token update with the server.
				if( authorized )
				{
					// 認証に成功した場合、アクセストークンを取得 ( セッション中保存 )
					GDDNetworkSystemData	nsys	= PlayDataManager.NetworkSystemData;
					
					switch( _type )
					{
					case SnsType.Twitter:
						nsys.snsTwitterAccessToken	= m_sns_autho.GetAccessToken ();
						nsys.snsTwitterAccessSecret	= m_sns_autho.GetAccessSecret ();
						__SetSNSButtonView( this.m_sns_twitter_button	, TOGGLE_BTN_CONNECT_TXT_ID	, ( nsys.snsIsTwitterAuthorized() )			? ( 0 ) : ( 1 ) );
						break;
					case SnsType.Facebook:
						nsys.snsFacebookAccessToken	= m_sns_autho.GetAccessToken ();
						nsys.snsFacebookAccessSecret	= m_sns_autho.GetAccessSecret ();
						__SetSNSButtonView( this.m_sns_facebook_button	, TOGGLE_BTN_CONNECT_TXT_ID	, ( nsys.snsIsFacebookAuthorized() )		? ( 0 ) : ( 1 ) );
						break;
					}

					int		net_task_id				= 0;
					Net.CommonAction.RequestParam_common_update_field	req		= new Net.CommonAction.RequestParam_common_update_field();
					req.datas = GDDNetworkSystemData.CreateJSONDataSNSToken();
					NetTask.NoAssetCheckOnce			= true;
					NetTask.NoSaveSyncFlag				= true;
					net_task_id = NetTask.Regist( Net.ActionApi.CommonAction_common_update_field( req ) );
					
					
					if( m_main.m_tw_win != null )
					{
						m_main.m_tw_win.ResetParam();
						m_main.m_tw_win.IsAutoResize = true;
						m_main.m_tw_win.WinText.text = GameDataManager.SystemText.SearchTextString( "sns_menu_authorized" );
						
						// ネタ要素：Wait状態でトグル操作を行うと表示順序で描画されなくなる
						GameManager.EnableUIControl();
						
						// Input is enabled only while the result window is shown, then disabled
						// again until the flow ends.
						yield return m_coroutiner2.Start( m_main.m_tw_win.Show() );
						
						GameManager.DisableUIControl();
					}
					
					// Waits for the server task when Regist returned a positive id, then
					// unregisters it.
					if( net_task_id > 0 )
					{
						while( !NetTask.IsDone( net_task_id ) )
						{
							yield return null;
						}
						// ネット処理タスクの登録を解除
						NetTask.Unregist( net_task_id );
						net_task_id	= 0;
					}

					m_main.UpdateSaveData();
				}
				else if( m_main.m_tw_win != null )
				{
					m_main.m_tw_win.ResetParam();
					m_main.m_tw_win.IsAutoResize = true;
					// A non-negative result selects an error text row, which is formatted with the
					// error code string. A negative result shows the suspended message.
					if((int)m_sns_autho.GetResult() >= 0 )
					{
						m_main.m_tw_win.WinText.text = string.Format( GameDataManager.SystemText.SearchTextString( "sns_menu_error",(int)m_sns_autho.GetResult() ), m_sns_autho.GetErrorCodeString() );
					}
					else
					{
						m_main.m_tw_win.WinText.text = GameDataManager.SystemText.SearchTextString( "sns_menu_suspend" );
					}
					
					// ネタ要素：Wait状態でトグル操作を行うと表示順序で描画されなくなる
					GameManager.EnableUIControl();
					
					yield return m_coroutiner2.Start( m_main.m_tw_win.Show() );
					
					GameManager.DisableUIControl();
				}
				
				// The authorization component is destroyed after every attempt, so the next
				// connect gets or adds a fresh one.
				Object.Destroy( m_sns_autho );
				m_sns_autho		= null;
			}
			#endregion

			GameManager.EnableUIControl();
			
			yield return null;
		}

		public override void OnSettingDefaultBtnClick()
		{
			// Restores defaults (both flags on, both volumes 1.0, graphics High) and redraws every
			// control. GraphicToggleButtonSetup still forces Low on devices that fail its memory
			// or shadow test.
			PlayDataManager.SettingData.SysPrincessWord_Flag		= true;
			PlayDataManager.SettingData.SysGroundBossAutoRes_Flag	= true;
			PlayDataManager.SettingData.SoundBGM_Vol				=   1.0f;
			PlayDataManager.SettingData.SoundSE_Vol					=   1.0f;
			PlayDataManager.SettingData.GraphicConfig				= GDDSettingData.GraphicConfigType.High;

			this.GraphicToggleButtonSetup();
			this.SNSButtonSetup();
			this.GBOssToggleBtnSetup();
			this.PrincessToggleBtnSetup();
			if( m_sound_bgm	!= null )
			{
				m_sound_bgm.sliderValue	= PlayDataManager.SoundBGM_Vol;
			}
			if( m_sound_se	!= null )
			{
				m_sound_se.sliderValue	= PlayDataManager.SoundSE_Vol;
			}
			if( m_graphic	!= null )
			{
				m_graphic.sliderValue	= ConvertSliderGraphicTypeToValue( PlayDataManager.GraphicConfig );
			}
		}
	}
}
