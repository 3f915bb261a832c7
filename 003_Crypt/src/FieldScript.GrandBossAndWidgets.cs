/*
 * Drives the field screen's hand-offs to and from sub-screens: returning from a player meeting,
 * entering camp, running field object commands, the grand boss ticket menu and encounter, and the
 * hourly world shuffle refresh. It also holds field helpers for widget alpha fading, map icon
 * alpha offsets, touch hit testing on field buttons, and effect and model loading. Coroutines here
 * coordinate through shared flags. The ticket menu's OnEnd callback starts the coroutine that
 * tears the menu down and waits on m_is_create_grand_boss. CreateWorldShufflePoint waits for
 * m_is_recieve_world_shuffle_info, which RequestWorldShuffleInfo sets once shuffle data is present
 * or fetched.
 */
using UnityEngine;
using System;
using System.Collections;
using Net;

public partial class FieldScript : MenuManagerBase
{
	/// <summary>
	/// Tears down the meet-player view and restores the field. The player data stored under
	/// _point_name is always marked as item-sent. When _result is true, that player is also taken
	/// off the field and its get flag is cleared. Afterwards the field UI, fade, stamina prompts
	/// and BGM are restored, and Resume runs last.
	/// </summary>
	private void EndMeetPlayer( bool _result, FieldMeetPlayer _meet_player, string _point_name )
	{
		if( _meet_player != null )
		{
			UnityEngine.Object.Destroy(_meet_player.gameObject);
			if (m_player_hash_list != null && m_player_hash_list.ContainsKey(_point_name))
			{
				FieldPlayerData data = m_player_hash_list[_point_name];
				data.IsItemSend = true;
				// m_player_pos_info is keyed by the point name's string hash, not by the name
				// itself.
				var hash = _point_name.GetHashCode();
				m_player_pos_info[hash].m_item_get_flg = data.IsItemSend;
				if( _result )
				{
					// Destroy only takes effect at the end of the frame, so the object is detached
					// first to drop it from the hierarchy at once.
					data.transform.parent = null;
					m_player_hash_list.Remove(data.name);
					m_player_pos_info[hash].m_get_flg = false;
					UnityEngine.Object.Destroy( data.gameObject );
				}
			}
		}
		
		NoticeBanner.SwitchActiveLastState();
		
		MapManager.GetMainMap().SetActive( false );
		if( m_FieldRoot )
		{
			m_FieldRoot.SetActive( true );
		}
		if( m_StatusRoot )
		{
			m_StatusRoot.SetActive( true );
		}
		if( m_light_data )
		{
			m_light_data.enabled = true;
		}
		MenuMainStatus.EnableMenu();
		// This mask does not include FieldMain, so that menu's hidden state is left as it is here.
		MenuStateCtrl.ResetMenuStateHide(
			MenuStateCtrl.MenuMask.SubMenuMain | MenuStateCtrl.MenuMask.SubMenuMyChara | MenuStateCtrl.MenuMask.SubMenuProp |
			MenuStateCtrl.MenuMask.SubMenuMake | MenuStateCtrl.MenuMask.SubMenuMyHome | MenuStateCtrl.MenuMask.SubMenuBack |
			MenuStateCtrl.MenuMask.SubMenuReturn | MenuStateCtrl.MenuMask.SubMenuMakePuzzle | MenuStateCtrl.MenuMask.FieldCamp |
			MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal | MenuStateCtrl.MenuMask.FieldMenuSubShop |
			MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner
		);
		m_move_player.UpdatePlayerAnime();

		MenuFade.PlayFadeIn(false,1.0f,MenuFade.FadeDepth.Top,true);
		if (PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT)
		{
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA, 0);
		}
		// The stamina window appears when the player cannot afford the field battle stamina cost.
		if( !PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point, false) )
		{
			m_stamina_window.Show(0.3f);
		}
		SoundUtil.PlayBGM("bgm_field", 1.0f, 0f, 1.0f);
		
		GameManager.EnableUIControl();
		
		m_is_place_event_running = false;

		Resume();
	}

	/// <summary>
	/// All the work happens before the first yield, ending the scene with the current battle map id
	/// as main_map_id.
	/// </summary>
	private IEnumerator ToEnterCamp( EventParam _param )
	{
		print( "Camp" );
		if( m_stamina_window.IsShow )
		{
			m_stamina_window.Hide();
		}
		GameManager.DisableUIControl();	// UI操作不可

		ControlMessage.Close();

		DeleteRoute();

		ChangeSceneParam prm = new ChangeSceneParam();
		prm.next_scene   = 7;
		prm.main_map_id  = m_cur_btlmap_id;

		EndScene(prm);
		yield break;
	}
	
	/// <summary>
	/// Runs the command of the field object whose point matches the event object's name. UI control
	/// is locked while the command coroutine runs, and the handle is polled each frame. If the
	/// object has no command, or UI control is already disabled, movement continues instead.
	/// </summary>
	private IEnumerator ToFieldEvent( EventParam _param )
	{
		GDSFieldConfig.FieldObject fo = m_field_config.SearchObjectFromPoint(_param.m_obj.name);
		if( fo != null && fo.IsCmdExist() && GameManager.IsEnableUIControl() )
		{
			// コマンド実行
			GameManager.DisableUIControl();
			int handle = m_coroutiner.StartImmediate( fo.RunCmd() );
			while( m_coroutiner.IsExist( handle ) )
			{
				yield return null;
			}
			GameManager.EnableUIControl();
		}
		else
		{
			ContinueMoveInEvent(_param);
		}
		yield break;
	}

	/// <summary>
	/// Opens the ticket menu. The menu resource loads while the screen fades out, and both must
	/// finish before the menu is created. The resource is removed right after instantiation. Field
	/// events stay disabled until EndGrabossTicketMenu turns them back on. The stamina window's
	/// visibility is captured in is_show_stamina so the end handler can restore it.
	/// </summary>
	private IEnumerator ToEnterTicketMenu()
	{
		Debug.Log("TicketMenu");

		m_is_enable_field_event = false;
		MenuLayerManager.IncLayer();
		MenuResourceManager.LoadResource( "MenuGrabossTicket" );
		MenuFade.PlayFadeOut( false , MenuFade.FadeDepth.Bottom );
		while( MenuFade.IsPlaying() ){ yield return null; }

		while( !MenuResourceManager.IsLoadedResource("MenuGrabossTicket") ){ yield return null; }
		bool is_show_stamina = false;
		if( m_stamina_window.IsShow )
		{
			m_stamina_window.Hide( 0.0f );
			is_show_stamina = true;
		}
		m_menu_graboss_ticket = MenuResourceManager.CreateGameObject( "MenuGrabossTicket" ).GetComponent<FieldGrandBossTicketMenu>();
		MenuResourceManager.RemoveResource( "MenuGrabossTicket" );
		
		if (m_menu_graboss_ticket != null)
		{
			m_menu_graboss_ticket.transform.parent = this.transform.parent;
			MenuLayerManager.SetTagInHierarchy(m_menu_graboss_ticket.gameObject);
			
			if (m_map_monster != null)
			{
				// The (byte) cast keeps only the low 8 bits of the level, so a level of 300 would
				// arrive as 44.
				m_menu_graboss_ticket.SetCurGrabossInfo(m_map_monster.PlayerName, m_map_monster.MonsterParamId, (byte)m_map_monster.MonsterLv);
			}
			m_menu_graboss_ticket.SetLastShuffledAt( m_lastWorldShuffleTime );
			m_menu_graboss_ticket.Setup();
			// The lambda captures is_show_stamina, so the stamina window is re-shown only if it
			// was open when the menu was entered.
			m_menu_graboss_ticket.OnEnd = (_is_use_ticket,_use_ticket)=> {
				CoroutineInstance.StartCoroutine( EndGrabossTicketMenu(_is_use_ticket,_use_ticket,is_show_stamina) );
			};
		}
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.GrandBossTicket);
		ControlMessage.Close();

		if( m_FieldRoot ) { m_FieldRoot.SetActive( false ); }
		if( m_light_data ) { m_light_data.enabled = false; }
	}
	
	/// <summary>
	/// Undoes ToEnterTicketMenu in reverse: it destroys the menu, pops the layer and banner, and
	/// re-enables the field root and light. If a ticket was used, it creates the boss and yields
	/// each frame until m_is_create_grand_boss is true. Only then are field events re-enabled and
	/// the fade-in started.
	/// </summary>
	private IEnumerator EndGrabossTicketMenu( bool _is_use_ticket , Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo _use_ticket , bool _is_show_stamina )
	{
		if( m_menu_graboss_ticket != null )
		{
			UnityEngine.Object.Destroy(m_menu_graboss_ticket.gameObject);
			m_menu_graboss_ticket = null;
		}
		MenuLayerManager.DecLayer();
		NoticeBanner.PopBaseText();
		
		if( m_FieldRoot ) { m_FieldRoot.SetActive( true ); }
		if( m_light_data ) { m_light_data.enabled = true; }
		if( _is_show_stamina )
		{
			m_stamina_window.Show( 0.0f );
		}
		if( _is_use_ticket )
		{
			CreateNewGrandBoss(_use_ticket);
			while( !m_is_create_grand_boss )
			{
				yield return null;
			}
		}
		
		m_is_enable_field_event = true;
		
		MenuFade.PlayFadeIn( false , 1.0f , MenuFade.FadeDepth.Top , true );
	}

	/// <summary>
	/// Writes the ticket's boss into the first GrandBoss entry of the stored world shuffle objects,
	/// marks it Success and clears AppearGrandBossFlg. Later entries are left unchanged.
	/// CreateGrandBossPoint runs even when objects is null or holds no GrandBoss entry.
	/// </summary>
	private void CreateNewGrandBoss( Net.GrandBossStoredAction.ResponseParam_ticket_list.TicketInfo _use_ticket )
	{
		var objects = PlayDataManager.PlayerData.WorldShuffleInfo.objects;
		if( objects != null )
		{
			for (int i = 0, length = objects.Length; i < length; i++)
			{
				if (objects[i].type != Net.ApiCommonData.WorldShuffleObjectType.GrandBoss)
				{
					continue;
				}
				
				//このオブジェクトはAppに戻すとチケット利用ができてしまうので、必要なしの表記に戻す
				objects[i].status = Net.ApiCommonData.WorldShuffleObjectStatus.Success;
				objects[i].boss = _use_ticket.info;
				objects[i].boss.player_name = _use_ticket.info.player_name;
				PlayDataManager.PlayerData.AppearGrandBossFlg = false;
				break;
			}
		}
		
		CreateGrandBossPoint();
	}

	/// <summary>
	/// Handles touching the grand boss point. The encounter id comes from the map monster when one
	/// exists; otherwise a fixed id from MakeEncountID is used. Menus are hidden while
	/// RunGrandBossMenu runs. If that menu leaves m_field_grand_boss null, control returns to the
	/// field. Otherwise the battle transition runs: blur, battle map creation, fade-out, save, and
	/// scene change.
	/// </summary>
	private IEnumerator ToGrandBossEncout( EventParam _param )
	{
		print("GrandBossEncount");
		if( m_stamina_window.IsShow )
		{
			m_stamina_window.Hide();
		}

		ulong enc_id = GDSEncountConfig.MakeEncountID(101, 0, GDSEncountConfig.TYPE.GRAND_BOSS);

		if ( m_map_monster != null )
		{
			enc_id = m_map_monster.EncountID;
		}

		GameManager.DisableUIControl();	// UI操作不可
		ControlMessage.Close();

		MenuStateCtrl.SetMenuStateHide(
			MenuStateCtrl.MenuMask.SubMenuMain | MenuStateCtrl.MenuMask.SubMenuMyChara | MenuStateCtrl.MenuMask.SubMenuProp |
			MenuStateCtrl.MenuMask.SubMenuMake | MenuStateCtrl.MenuMask.SubMenuMyHome | MenuStateCtrl.MenuMask.SubMenuBack |
			MenuStateCtrl.MenuMask.SubMenuReturn | MenuStateCtrl.MenuMask.SubMenuMakePuzzle | MenuStateCtrl.MenuMask.FieldMain |
			MenuStateCtrl.MenuMask.FieldCamp | MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal |
			MenuStateCtrl.MenuMask.FieldMenuSubShop | MenuStateCtrl.MenuMask.FieldMenuSubTicket	| MenuStateCtrl.MenuMask.FieldMenuSubBanner
		);
		// Unity's bool conversion is also false for a destroyed object, unlike the plain null
		// check used for enc_id above.
		if( m_map_monster )
		{
			while( !m_map_monster.IsSetup ) { yield return null; }
		}
		yield return CoroutineInstance.StartCoroutine( RunGrandBossMenu(enc_id) );
		MenuStateCtrl.ResetMenuStateHide(
			MenuStateCtrl.MenuMask.SubMenuMain | MenuStateCtrl.MenuMask.SubMenuMyChara | MenuStateCtrl.MenuMask.SubMenuProp |
			MenuStateCtrl.MenuMask.SubMenuMake | MenuStateCtrl.MenuMask.SubMenuMyHome | MenuStateCtrl.MenuMask.SubMenuBack |
			MenuStateCtrl.MenuMask.SubMenuReturn | MenuStateCtrl.MenuMask.SubMenuMakePuzzle | MenuStateCtrl.MenuMask.FieldMain |
			MenuStateCtrl.MenuMask.FieldCamp | MenuStateCtrl.MenuMask.FieldMenuSubSearch | MenuStateCtrl.MenuMask.FieldMenuSubHeal |
			MenuStateCtrl.MenuMask.FieldMenuSubShop | MenuStateCtrl.MenuMask.FieldMenuSubTicket | MenuStateCtrl.MenuMask.FieldMenuSubBanner
		);

		// メニュー結果が戦闘開始以外
		if (m_field_grand_boss == null)
		{
			
			// スタミナウィンドウ表示
			// ExitMenuBattle()で表示できるかをチェックしているので、
			// そっちにあわせて表示する
			if( !PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_field_graboss_point,false) && _param.m_is_move_end )
			{
				// The window is shown only when the move has ended, matching the stamina check in
				// ExitMenuBattle.
				m_stamina_window.Show( 0.3f );
			}
			
			GameManager.EnableUIControl();

			ContinueMoveInEvent(_param);
		}
		else
		{
			ChangeSceneParam prm = new ChangeSceneParam();
			NowLoading.Show(false);
			// The blur is given the combined blur and fade time, so blur 1.0 s and fade 0.5 s
			// gives a 1.5 s blur, while the wait below covers only part of the blur time.
			yield return CoroutineInstance.StartCoroutine(StartBlur(_param.m_obj, m_FieldMenu.gameObject, m_field_grand_boss.BlurCamera,
						m_SecEnemyEncountBlur + m_SecEnemyEncountFade , BlurUIScript.BlurType.TresureEncount));

			//エンカウント演出を見せる
			yield return new WaitForSeconds(m_SecEnemyEncountBlur * BLUR_WAIT_TIMING_RATE);

			//マップを遷移
			MapManager.CreateMainMap(m_cur_area.grand_boss_btlmap_id);

			MenuFade.PlayFadeOut( false , m_SecEnemyEncountFade , MenuFade.FadeDepth.Top , true );
			// The save waits until both the fade and the blur have finished.
			while( MenuFade.IsPlaying() || MenuFade.IsBluring )
			{
				yield return null;
			}

			//セーブ
			PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);

			if (_param.m_is_save_route)
			{
				//ルートを保存
		        m_save_prev_route = ConvertButtonsToRouteNames(_param.m_move_buttons, _param.m_move_cnt);

		        //ルートのボタンに対する配列INDEX
		        m_save_prev_route_idx = _param.m_move_cnt + 1;
			}

			// GameObject.Find returns only active objects, so roots that are already inactive are
			// skipped.
			GameObject field_root = GameObject.Find("FieldRoot");
			if( field_root != null )
			{
				field_root.SetActive(false);
			}

			GameObject player_status = GameObject.Find("Menu_PlayerStatus");
			if( player_status != null )
			{
				player_status.SetActive(false);
			}

			GameObject place_root = GameObject.Find("PlaceRoot");
			if( place_root != null )
			{
				place_root.SetActive(false);
			}
			
			// Copies the current win state into the previous flag before the battle scene starts.
			PlayDataManager.PlayerData.IsPrevGrandBossWin = PlayDataManager.PlayerData.IsGrandBossWin;
			
			//戦闘マップシーンに遷移する
			prm.next_scene = 0;
			prm.point_id   = m_now_button.name;
			prm.SetEncountInfoFromResponse(m_field_grand_boss.BattleInfo);
		    // encount_id is assigned after SetEncountInfoFromResponse, so this value is the one
		    // prm carries.
		    prm.encount_id = enc_id;

			EndScene(prm);
		}
	}
	
	/// <summary>
	/// Returns true only when the map's can-visit local bit flag is set. For a null map, or when
	/// the flag is unset, it returns false. In the unset case, if flag info exists, the flag's
	/// special-condition button event is also executed.
	/// </summary>
	public bool InterruptEnterMap( GDSMapConfig.MapBase _map )
	{
		if( _map == null ) return false;
		
		bool result = true;
		string flag_id = _map.GetCanVisitFlagID();
		if( !PlayDataManager.FlagStatus.GetLocalBitFlag(flag_id) )
		{
			result = false;
			GDSFlagConfig.FlagInfo flag_info = GameDataManager.FlagConfig.SearchFlagInfo(
				GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, flag_id );
			if( flag_info != null )
			{
				ButtonInterruptManager.ButtonEvent _be =
					GDSFlagConfig.CreateSpecialCondButtonEvent( flag_info.local_info );
				ButtonInterruptManager.ExecuteEvent( _be );
			}
		}

		return result;
	}
	
	/// <summary>
	/// Advances quest phases for PRE_MAP_VISIT on the given map. If any updates result, event
	/// command calls are enabled until no quest script is running. With no updates, the coroutine
	/// ends at once.
	/// </summary>
	private IEnumerator UpdatePhasePreMapVisit(uint _map_id)
	{
		//入る前のマップイベント
		GDSQuestConfig.UpdateData[] upd_data = GameDataManager.QuestConfig.UpdatePhase( GDSQuestConfig.PPS_TYPE.PRE_MAP_VISIT, _map_id );
		if( upd_data != null && 0 < upd_data.Length )
		{
			//イベントコマンドを呼べるフラグをON
			RunCmdScript.SetEnableCallCmd(true);
			
			while( RunCmdScript.IsRun(RunCmdScript.Type.Quest) )
			{
				yield return null;
			}

			//イベントコマンドを呼べるフラグをOFF
			RunCmdScript.SetEnableCallCmd(false);
		}
	}
	
	/// <summary>
	/// Only the target maximum alpha is set here; the current alpha is left unchanged.
	/// </summary>
	private void SetVisibleMovePoint( bool _is_visible )
	{
		if( _is_visible )
		{
			m_move_point_max_alpha = 1.0f;
		}
		else
		{
			m_move_point_max_alpha = 0.0f;
		}
	}
	
	/// <summary>
	/// Steps an alpha by at most _add_fade per call. In Center mode it moves toward _max_func();
	/// otherwise it moves toward 0. The setter runs only when the value changes. For example, with
	/// alpha 0.3, max 1 and step 0.25, the result is 0.55. From 0.9 the result is Min(1.15, 1) = 1,
	/// and from 1 there is no call.
	/// </summary>
	private void UpdateWidgetAlpha( Action<float> _set_func , Func<float> _get_func , Func<float> _max_func ,
									float _add_fade , FieldMapScaller.IconScaleMode _scale_mode )
	{
		float alpha = _get_func();
		float max = _max_func();
		
		if( _scale_mode == FieldMapScaller.IconScaleMode.Center )
		{
			if( alpha < max )
			{
				float new_alpha = Mathf.Min( alpha + _add_fade , max );
				if( alpha != new_alpha )
				{
					_set_func( new_alpha );
				}
			}
			else
			{
				// Alpha at or above max steps down without going below max; at exactly max,
				// nothing is set.
				float new_alpha = Mathf.Max( alpha - _add_fade , max );
				if( alpha != new_alpha )
				{
					_set_func( new_alpha );
				}
			}
		}
		else
		{
			// Outside Center mode the target is always 0, so alpha 0.1 with step 0.25 becomes
			// Max(-0.15, 0) = 0.
			if( alpha > 0.0f )
			{
				float new_alpha = Mathf.Max( alpha - _add_fade , 0.0f );
				if( alpha != new_alpha )
				{
					_set_func( new_alpha );
				}
			}
			else
			{
				// Reached only when alpha is at or below 0: a negative alpha rises toward 0, and
				// exactly 0 leaves the setter uncalled.
				float new_alpha = Mathf.Min( alpha + _add_fade , 0.0f );
				if( alpha != new_alpha )
				{
					_set_func( new_alpha );
				}
			}
		}
	}
	
	/// <summary>
	/// Same fade with the maximum fixed at 1.0.
	/// </summary>
	private void UpdateWidgetAlpha( Action<float> _set_func , Func<float> _get_func ,
									float _add_fade , FieldMapScaller.IconScaleMode _scale_mode )
	{
		UpdateWidgetAlpha( _set_func , _get_func , ()=>{ return 1.0f; } , _add_fade , _scale_mode );
	}

	/// <summary>
	/// Looks up by GameObject name, searching object icons before map icons. A name present in both
	/// lists resolves to the object icon.
	/// </summary>
	public float MapIcon_GetOfsAlpha( string _icon_id )
	{
		foreach( FieldMapIcon icon in m_map_obj_icon_list )
		{
			if( icon.gameObject.name == _icon_id )
			{
				return icon.AlphaOfs;
			}
		}
		
		foreach( FieldMapIcon icon in m_map_icon_list )
		{
			if( icon.gameObject.name == _icon_id )
			{
				return icon.AlphaOfs;
			}
		}
		
		return 1.0f; // エラー時は1.0f
	}
	
	/// <summary>
	/// Uses the same search order as MapIcon_GetOfsAlpha; an unknown id changes nothing.
	/// </summary>
	public void MapIcon_SetOfsAlpha( string _icon_id , float _alpha )
	{
		foreach( FieldMapIcon icon in m_map_obj_icon_list )
		{
			if( icon.gameObject.name == _icon_id )
			{
				icon.AlphaOfs = _alpha;
				return;
			}
		}
		
		foreach( FieldMapIcon icon in m_map_icon_list )
		{
			if( icon.gameObject.name == _icon_id )
			{
				icon.AlphaOfs = _alpha;
				return;
			}
		}
		
		return;
	}
	
	/// <summary>
	/// Returns null for an empty name or when EffectManager creates nothing. The effect is placed
	/// at _position in _paent's local space and asked to auto-delete; the DontRequireReceiver
	/// option avoids an error when nothing handles the message. It is given the SpritePen layer and
	/// made to face the front camera.
	/// </summary>
	private GameObject CreateEffect( string _effect_name , Transform _paent , Vector3 _position )
	{
		if( String.IsNullOrEmpty(_effect_name) ) { return null; }
		
		GameObject eff = EffectManager.CreateGameObject( _effect_name , default(Vector3) , default(Quaternion) , default(Vector3) );
		
		if( eff != null )
		{
			eff.transform.parent = _paent;
			eff.transform.localPosition = _position;
			eff.SendMessage( "AutoDelete" , SendMessageOptions.DontRequireReceiver );
			eff.layer = m_SpritePen.gameObject.layer;
			
			// Only direct children get the layer; deeper descendants keep theirs.
			int child_count = eff.transform.childCount;
			for( int cnt = 0 ; cnt < child_count ; cnt++ )
			{
				Transform child = eff.transform.GetChild(cnt);
				if(child) { child.gameObject.layer = m_SpritePen.gameObject.layer; }
			}
			
			Billboard bill = GameManager.AddComponentNoDuplication<Billboard>(eff);
			if( bill != null )
			{
				bill.m_Transform = m_FrontCamera.transform;
			}
		}
		
		return eff;
	}

	/// <summary>
	/// Raycasts from the UI camera at the touch position and returns the nearest hit field button,
	/// or null when the ray hits nothing.
	/// </summary>
	public FieldButton CheckButtonTouch()
	{
		RaycastHit hit = new RaycastHit();

		var ui_cam = m_RaycastCamera.GetComponent<UICamera>();

		if (!MenuUtil.Raycast(ui_cam, InputTouch.mousePosition, ref hit))
		{
			return null;
		}

		// The hit transform is briefly moved to the hit point to read that point in its parent's
		// local space, then put back. The point is then matched against button local positions.
		Vector3 tmpLocal = hit.transform.localPosition;

		hit.transform.position = hit.point;
		Vector3 nowLocalPos = hit.transform.localPosition;

		hit.transform.localPosition = tmpLocal;

		return CheckHitButton(nowLocalPos);
	}

	/// <summary>
	/// Dragging is allowed only while the first touch lies inside the screen area.
	/// </summary>
	private bool OnEnableDraggablePanel( UIDraggablePanel _drag_panel )
	{
		return IsInterPosToScreen( InputTouch.GetTouchPos(0) );
	}
	
	/// <summary>
	/// In NGUI coordinates the screen spans x from 0 up to the width and y from 0 down to minus the
	/// height. With a 640x960 screen, (10,-5) is inside, but (10,0) and (640,-5) are outside.
	/// </summary>
	private bool IsInterPosToScreen( Vector2 _pos )
	{
		Vector2 screen_pos = NGUIUtilPos.ScreenPosToNGUIPos( m_UIRoot , _pos );
		if( screen_pos.x < 0			||
			screen_pos.y >= 0			||
			screen_pos.x >= Common.UI.ScreenSize.x	||
			screen_pos.y <= -Common.UI.ScreenSize.y )
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Treats each unlocked button as a circle whose radius is half its collider width and returns
	/// the closest button containing the point. The strict comparison keeps the earlier button on a
	/// tie. Returns null if no button contains the point.
	/// </summary>
	private FieldButton CheckHitButton( Vector3 _point )
	{
		FieldButton hit_button = null;
		float close_dist = float.MaxValue;
		
		foreach( FieldButton button in m_button_hash_list.Values )
		{
			if( button.IsControlLock )
			{
				continue;
			}

			float dist = Vector3.Distance( _point , button.transform.localPosition );
			float range = button.ColliderSize.x * 0.5f;
			if( dist < range &&
				dist < close_dist )
			{
				hit_button = button;
				close_dist = dist;
			}
		}

		return hit_button;
	}
	
	/// <summary>
	/// A 0.5 s animation in which the name plate's New marker grows from scale 1 toward 2 while its
	/// sprites and effect fade from alpha 1 toward 0.
	/// </summary>
	private IEnumerator ShowNamePlateKira( FieldNamePlate _name_plate )
	{
		return Common.Enumerator.TimeAnimation(
			(object param,float rate)=>{
			FieldNamePlate _np = param as FieldNamePlate;
			float scale_rate = Common.Math.LerpInc(1.0f,2.0f,rate);
			float alpha_rate = Common.Math.LerpInc(1.0f,0.0f,rate);
			_np.New.transform.localScale = new Vector3( scale_rate , scale_rate , scale_rate );
			_np.NewSprite.alpha = alpha_rate;
			_np.NewArrowSprite.alpha = alpha_rate;
			_np.NewEffect.renderer.material.color = new Color( 1.0f , 1.0f , 1.0f , alpha_rate );
		},_name_plate,0.5f,0.0f);
	}
	
	/// <summary>
	/// Only requests the loads; nothing here waits for them to finish.
	/// </summary>
	private void LoadEffect()
	{
		EffectManager.LoadResourceRequest( EFF_PEN_APPER , EffectManager.GROUP_ID.FIELD_EFF );
		EffectManager.LoadResourceRequest( EFF_BTN_TOUCH , EffectManager.GROUP_ID.FIELD_EFF );
		EffectManager.LoadResourceRequest( EFF_PICK_ITEM_ICON , EffectManager.GROUP_ID.FIELD_EFF );

		EffectManager.LoadResourceRequest( EFF_WARP_IN, EffectManager.GROUP_ID.FIELD_EFF );
		EffectManager.LoadResourceRequest( EFF_WARP_OUT, EffectManager.GROUP_ID.FIELD_EFF );
	}

	/// <summary>
	/// Loads effects for opened field objects one at a time, waiting for each before the next.
	/// _on_end runs after the last one.
	/// </summary>
	private IEnumerator LoadFieldObjectEffect( Action _on_end )
	{
		// 開放済みフィールドオブジェクトのエフェクトを読み込む
		foreach( var fo in GameDataManager.FieldConfig.ObjectList )
		{
			if( !fo.GetOpenCond() )  continue;
			if( String.IsNullOrEmpty(fo.effect_id) ) { continue; }

			EffectManager.LoadResourceRequest( fo.effect_id , EffectManager.GROUP_ID.FIELD_EFF );
			while( !EffectManager.IsLoadedResource(fo.effect_id) ){ yield return null; }
		}
		if (_on_end != null)
		{
			_on_end();
		}
	}

	/// <summary>
	/// Every opened object with a model shares the single FieldMoveObject resource, so it is loaded
	/// once, at the first match. _on_end runs even if nothing was loaded.
	/// </summary>
	private IEnumerator LoadFieldObjectModel( Action _on_end )
	{
		foreach( var fo in GameDataManager.FieldConfig.ObjectList )
		{
			if( !fo.GetOpenCond() )  continue;
			if( String.IsNullOrEmpty(fo.map_model_name) ) { continue; }
			
			MenuResourceManager.LoadResource( "FieldMoveObject" , (int)MenuResourceManager.Group.FieldMenu );
			while( !MenuResourceManager.IsLoadedResource("FieldMoveObject") ){ yield return null; }
			break;
		}
		if (_on_end != null)
		{
			_on_end();
		}
	}

	/// <summary>
	/// Waits for any fade to finish and for the screen to be faded in. The control message opens
	/// only when no auto destination point is set.
	/// </summary>
	private IEnumerator FadeInAndOpenControlMessage()
	{
		while( MenuFade.IsPlaying() ){ yield return null; }
		while( !MenuFade.IsFadeIn() ){ yield return null; }

		//会話メッセージを有効にする
		if (PlayDataManager.PlayerData.AutoDestPoint == 0)
		{
			ControlMessage.Setup( "control_message_field" , ControlMessage.DepthLevel.System , ControlMessage.ApperPos.BottomField, ControlMessage.ColorPresetType.Default );
			ControlMessage.Open();
		}
	}

	private bool PrevSceneIsNotEvent()
	{
		return SceneManager.Instance.PrevSceneName == "Title"
			|| SceneManager.Instance.PrevSceneName == "CharaMake"
			|| SceneManager.Instance.PrevSceneName == "Town" 
			|| SceneManager.Instance.PrevSceneName == "Dungeon";
	}

	/// <summary>
	/// Loads an NPC model. The caller's callback fires once the loader finishes, or straight away
	/// if loading fails. If LoadChara returns nothing, the callback receives null and null is
	/// returned. Otherwise motions load immediately from the extended motion name. When that name
	/// is empty, a default based on the character id is used, so id c01 loads c01_p000.prefab.
	/// </summary>
	private GameObject LoadNPCCharaModel( string _chara_id , Action<GameObject> _end_call_back )
	{
		// キャラ設定の調整
		string ext_anime_path = GameCharaLogic.GetCharaExtMotName(_chara_id);

		//キャラモデルの設置
		string path = GameDataManager.CharaData.SearchDataPath(_chara_id);
		
		GameObject player_data = CharaManager.LoadChara( _chara_id, path , ( GameObject _obj ,  bool _ret ) =>
				{
					if( _ret )
					{
						GameCharaLogic chara = _obj.GetComponent<GameCharaLogic>();

						if(chara == null) chara = _obj.AddComponent<GameCharaLogic>();

						CharaLoader loader = _obj.GetComponent<CharaLoader>();

						// The lambdas capture ext_anime_path itself, so if they run after the
						// default name is assigned below, they see that default.
						loader.AddFuncLoadEnd( ( GameObject _model , bool _is_create) =>
						{
							chara.ExtAnimeName = ext_anime_path;

							if( _end_call_back != null )
							{
								_end_call_back( _obj );
							}
						});
					}
					else
					{
						if( _end_call_back != null )
						{
							_end_call_back( _obj );
						}
					}
				});

		if (player_data == null)
		{
			if( _end_call_back != null )
			{
				_end_call_back( player_data );
			}
			
			return null;
		}

		GameCharaLogic game_chara = player_data.GetComponent<GameCharaLogic>();
		if (game_chara == null)
		{
			game_chara = player_data.AddComponent<GameCharaLogic>();
		}
		game_chara.ExtAnimeName = null;
		if (string.IsNullOrEmpty(ext_anime_path))
		{
			ext_anime_path = _chara_id + "_p000";
		}
		CharaManager.LoadCharaMotionFromFileName(game_chara, ext_anime_path+".prefab");
		
		return player_data;
	}

	/// <summary>
	/// Waits for the shuffle info, then builds the boss and item points. Player points are started
	/// without waiting, so m_is_create_world_shuffle_point becomes true before they finish.
	/// </summary>
	private IEnumerator CreateWorldShufflePoint()
	{
		m_is_create_world_shuffle_point = false;
		while( !m_is_recieve_world_shuffle_info )
		{
			yield return null;
		}
		
		CreateGrandBossPoint();
		CreateItemIconPoint();
		
		int npc_num = m_field_npc_icons == null ? 0 : m_field_npc_icons.Length;
		// Up to three slots are shared with NPCs, so 1 NPC icon leaves 2 player points and 3 leave
		// none.
		int player_num = 3 - npc_num;
		CoroutineInstance.StartCoroutine( CreateFieldPlayerPoint( player_num , false ) );
		
		m_is_create_world_shuffle_point = true;
	}
	
	/// <summary>
	/// Refetches shuffle info when the hour of the saved previous shuffle has ended or no seed is
	/// stored. For example, a previous time of 10:42 gives an end of 11:00, so at 11:05 the diff is
	/// negative and a request is made.
	/// </summary>
	private IEnumerator RequestWorldShuffleInfo()
	{
		SetupWorldShuffle( PlayDataManager.PlayerData.IsResumeBattle );
		if( PlayDataManager.PlayerData.IsResumeBattle )
		{
			PlayDataManager.PlayerData.IsResumeBattle = false;
		}
		
		// 1時間ごと
		UpdateWorldShuffleTime();
		
		m_is_recieve_world_shuffle_info = false;
		
		DateTime dtime = PlayDataManager.PlayerData.PrevWorldShuffleTime;
		DateTime prev_time = new DateTime( dtime.Year , dtime.Month , dtime.Day , dtime.Hour , 0 , 0 );
		DateTime to_time = prev_time.AddHours(1);
		
		TimeSpan diff = ( to_time - DateTime.Now );
		if( diff.Ticks <= 0 || String.IsNullOrEmpty(PlayDataManager.PlayerData.WorldShuffleInfo.seed) ) // goto地点が過ぎている場合
		{
			m_item_icon_info.Clear();
			m_player_pos_info.Clear();
			
			dtime = DateTime.Now;
			// The previous time is stored truncated to the start of the current hour.
			PlayDataManager.PlayerData.PrevWorldShuffleTime = new DateTime( dtime.Year , dtime.Month , dtime.Day , dtime.Hour , 0 , 0 );
			yield return CoroutineInstance.StartCoroutine( MenuGameDataUtil.NetRequestWorldShuffleInfo(
				( WorldShuffleStoredAction.ResponseParam_shuffle res , GrandBossStoredAction.ResponseParam_ticket_list _res_ticket)=>
				{
					if( res != null && res.is_ok )
					{
						PlayDataManager.PlayerData.WorldShuffleInfo = res.info;
					}
					else
					{
						NetTask.ShowMessageEx(false,NetTask.MessType.Retry);
					}
					// The flag is set even when the request fails, after the retry message has
					// been shown, so waiting code does not hang.
					m_is_recieve_world_shuffle_info = true;
				},false) );
			
			if (!String.IsNullOrEmpty(PlayDataManager.PlayerData.WorldShuffleInfo.seed))
			{
				//ワールドシャッフル(画面を開いてから現在の時刻に合わせて呼び出すが
				//1時間で消えるアイテムもあるので、正確さを上げる為、
				//前回ポップしてから何分かかかったを出しています
				TimeSpan diffCalc = DateTime.Now - PlayDataManager.PlayerData.PrevWorldShuffleTime;
				// Minutes is only the minute part of the span; since the previous time is the
				// start of this hour, 11:05 gives 5.
				GameManager.ShowPrevWorldShffleTime(diffCalc.Minutes,0f);
			}
		}
		else
		{
			m_is_recieve_world_shuffle_info = true;
		}

		// Covers a response callback that arrives after the request coroutine has returned.
		while( !m_is_recieve_world_shuffle_info )
		{
			yield return null;
		}
	}

	/// <summary>
	/// Sets the next shuffle time to the start of the next hour and the count to the remaining
	/// minute part plus one. At 10:42:30, for example, the next time is 11:00 and the count is 17 +
	/// 1 = 18.
	/// </summary>
	private void SetupWorldShuffle( bool _resume = false )
	{
		byte bit = (byte)PlayDataManager.FlagStatus.GetGlobalIntFlagByCRC(DEF_FLAG_CRC.GINT_WORLD_SHUFFLE_DATA, 0);
		DateTime dtime = DateTime.Now;
		m_nextWorldShuffleTime = new DateTime( dtime.Year , dtime.Month , dtime.Day , dtime.Hour , 0 , 0 );
		m_nextWorldShuffleTime = m_nextWorldShuffleTime.AddHours(1);
		m_shuffle_time_cnt = (m_nextWorldShuffleTime - dtime).Minutes + 1;

		// When the count is not positive, the end of the saved previous hour is used instead,
		// provided it has not yet passed.
		if( m_shuffle_time_cnt <= 0 )
		{
			DateTime dtime_tmp = PlayDataManager.PlayerData.PrevWorldShuffleTime;
			DateTime prev_time_tmp = new DateTime( dtime_tmp.Year , dtime_tmp.Month , dtime_tmp.Day , dtime_tmp.Hour , 0 , 0 );
			DateTime to_time_tmp = prev_time_tmp.AddHours(1);
			
			TimeSpan diff_tmp = ( to_time_tmp - DateTime.Now );
			if( diff_tmp.Ticks > 0 ) // goto地点が過ぎていない場合
			{
				m_shuffle_time_cnt = (to_time_tmp - DateTime.Now).Minutes;
				m_nextWorldShuffleTime = to_time_tmp;
				
				Debug.Log("[Use Save Data For World Shuffle Time]"+m_nextWorldShuffleTime);
			}
		}
		
		//バトルマップからとなる場合は常に裏シャッフル対象オブジェクトの再生成を行う(強制直帰)
		if(SceneManager.Instance != null && SceneManager.Instance.NowSceneState != null && SceneManager.Instance.NowSceneState.SceneName() == "Battle" && !_resume)
		{
			DateTime dtime_tmp = PlayDataManager.PlayerData.PrevWorldShuffleTime;
			DateTime prev_time_tmp = new DateTime( dtime_tmp.Year , dtime_tmp.Month , dtime_tmp.Day , dtime_tmp.Hour , 0 , 0 );
			DateTime to_time_tmp = prev_time_tmp.AddHours(1);
			
			TimeSpan diff_tmp = ( to_time_tmp - DateTime.Now );
			if( diff_tmp.Ticks <= 0 ) // goto地点が過ぎている場合
			{
				m_shuffle_time_cnt = 0;
				m_nextWorldShuffleTime = System.DateTime.Now;
				PlayDataManager.PlayerData.PrevWorldShuffleTime = m_nextWorldShuffleTime;
			}
		}
		Debug.Log("[Next World Shuffle Time]"+m_nextWorldShuffleTime+"\n[Now Time]"+System.DateTime.Now);
	}

}
