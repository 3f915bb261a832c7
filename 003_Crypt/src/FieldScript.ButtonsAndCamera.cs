/*
 * Routes taps, presses and drags on the field map to player movement, riding, camp, encounter and
 * camera actions. Name plates and the scroll layer forward their input to the map icon they belong
 * to. Clicks end in MovePlayerFromButton, which checks locks, taps on the current point, item
 * overflow and the route, then either warps or walks the player. The shared flags m_is_move_lock,
 * m_is_auto_moving, m_is_camera_moving, m_hit_btn and m_is_map_drag decide whether a tap starts a
 * move, stops one or is ignored. The camera coroutines move the view a step each frame and turn
 * off the drag collider while they run.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class FieldScript : MenuManagerBase
{
	//マップ上のボタンの押された/離された
	private void OnMapIconButtonClick( UnityEngine.GameObject _obj )
	{
		//フィールドイベント処理中か?
		if(FieldEvent.IsStackEvent(FieldEvent.TYPE.UPDATE_PHASE))
		{
			// Returning while an update-phase field event is stacked keeps taps from starting a
			// move until that event has been handled.
			return;
		}

		//自動でルート/編成画面に戻る中ならそもそも通らないよ
		if(m_is_auto_moving){ return; }

		//移動を止める処理
		if(m_is_move_lock)
		{
			//★ プレイヤーが設置物(プレイヤーと同じ階層で揺動)と重なったら止まらないのでカメラまでリセット
			if(!m_move_player.IsMoving){ m_is_camera_lerp_pen_cansel = true; }
			//移動中なら止める
			else{ m_is_move_cansel = true; if( m_is_auto_moving ) { PlayDataManager.PlayerData.AutoDestPoint = 0; m_is_auto_moving = false;} }
		}
		else
		{
			// DestinationPlaceName is cleared first. A point that is not a place, or whose place
			// or map base lookup fails, then leaves it empty instead of keeping the previous
			// destination.
			DestinationPlaceName = string.Empty;
			//なんか移動できるときはポイントの名称(場所名)を取得させる
			string name = _obj.transform.parent.name;
			// The point is looked up by the parent's name because the clicked collider object sits
			// one level below the object named after the point id.
			GDSFieldConfig.Point point = GameDataManager.FieldConfig.SearchPoint( name );
			if(point != null && point.is_place)
			{
				GDSFieldConfig.Place place = m_field_config.SearchPlace(point.id);
				if(place != null)
				{
					GDSMapConfig.MapBase map_base = GameDataManager.MapConfig.SearchMapBase(place.map_id);
					if(map_base != null) { DestinationPlaceName = map_base.GetName(); }
				}
			}

			// The touch pattern is read here, before the coroutine starts, so OnNamePlateClick can
			// reset m_is_touch_name_plate right after this call. Manual taps never force a warp.
			CoroutineInstance.StartCoroutine(MovePlayerFromButton(_obj, m_is_touch_name_plate ? TouchPattern.NamePlate : TouchPattern.Button, false));
		}
	}
	//マップ上のボタンがヒットした
	private void OnMapIconButtonPress( MenuCommonButton.PressInfo _info )
	{
		// Press and drag are passed on to the drag panel, so a gesture that starts on an icon
		// still scrolls the map. DontRequireReceiver keeps the call silent if no component handles
		// it.
		m_DragPanelContent.SendMessage( "OnPress", _info.m_is_pressed, SendMessageOptions.DontRequireReceiver );
	}
	//マップ上のボタンがドラッグされた
	private void OnMapIconButtonDrag( MenuCommonButton.DragInfo _info )
	{
		m_DragPanelContent.SendMessage( "OnDrag", _info.m_delta, SendMessageOptions.DontRequireReceiver );
	}
	
	
	//プレイヤー位置センタリングボタンが押された
	private void OnCameraCenterClick( UnityEngine.GameObject _obj )
	{
		if(!m_is_camera_moving)
		{
			// m_is_camera_moving stops a second camera coroutine from starting while one runs,
			// since both would set the view position every frame.
			CoroutineInstance.StartCoroutine(MoveCameraToPlayer(m_CameraReturnMoveCoef));
		}
	}
	//カメラズームボタンが押された
	private void OnCameraZoomClick( UnityEngine.GameObject _obj )
	{
		//フィールドマップズームインSE
		if(m_MapScaller.NowScale < m_MapScaller.GetTapScale())
		{
			// The current scale, compared with the tap target scale, picks the sound: a smaller
			// current scale means this tap zooms in, anything else zooms out.
			SoundUtil.PlaySE("se_fld_zoom_in");
		}
		//フィールドマップズームアウトSE
		else
		{
			SoundUtil.PlaySE("se_fld_zoom_out");
		}
		// The zoom pivots on the centre of the screen.
		m_MapScaller.MoveTapScale( m_MapScaller.GetTapScale(), Common.UI.ScreenHalf );
	}
	
	//騎乗ボタンが押された
	private void OnRideClick( UnityEngine.GameObject _obj )
	{
		if(m_move_player == null) { return; }
		if(m_move_player.IsLoadAttachRideChara) { return; }	//連打対策
		if(m_is_ride_connect_network) { return; }
		// The flag is set before the request and cleared in both the success and failure branches
		// of the callback. Further taps are ignored until the server answers.
		m_is_ride_connect_network = true;

		//退場
		bool is_ride = PlayDataManager.PlayerData.IsRide;
		// The current ride state chooses the request: a riding player sends get-off, anyone else
		// sends ride-on.
		if(is_ride)
		{
			CoroutineInstance.StartCoroutine(
				MenuGameDataUtil.RequestGetOffToNetwork( (res) =>
			{
				if(res != null && res.is_ok){
					m_move_player.DetachRideChara();
					// Local state changes only after the server confirms, so a failed request
					// leaves the ride model and RideType as they were.
					PlayDataManager.PlayerData.RideType = GDSRideConfig.RideType.None;
				}
				else{
					//失敗したら再通信
					NetTask.ShowMessageEx( false, NetTask.MessType.Retry);
				}

				m_is_ride_connect_network = false;

			}));
		}
		//搭乗
		else
		{
			CoroutineInstance.StartCoroutine(
				MenuGameDataUtil.RequestRideOnToNetwork( (res) =>
			{
				if(res != null && res.is_ok)
				{
					//はずして、つける
					m_move_player.DetachRideChara();
					// Detaching before attaching keeps a single ride model on the player. The
					// mount item sets both the model and RideType.
					m_move_player.AttachRideChara( PlayDataManager.PlayerData.MountItem, null);
					PlayDataManager.PlayerData.RideType = GDSRideConfig.GetRideType( PlayDataManager.PlayerData.MountItem );
				}
				else
				{
					//失敗したら再通信
					NetTask.ShowMessageEx( false, NetTask.MessType.Retry);
				}

				m_is_ride_connect_network = false;

			}));
		}
	}

	//キャンプボタンが押された
	private void OnCampClick(  )
	{
		// The flag is raised before the coroutine starts. WarpPlayer reads it to decide whether to
		// show the stamina window again.
		m_is_place_event_running = true;
		CoroutineInstance.StartCoroutine(ToEnterCamp(EventParam.GetCurrentParam(m_now_button.gameObject)));
	}
	//敵探索ボタンが押された
	private void OnSearchEncount(  )
	{
		// At or below the threshold the tutorial hint is shown, but the search still goes ahead.
		if(PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT)
		{
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
		}

		// When DeltaStaminaEvent returns false, the stamina window is shown and no encounter
		// starts.
		if(!DeltaStaminaEvent(PlaceEventType.BattleEncount))
		{
			m_stamina_window.Show(0.3f);
			return;
		}
		m_is_place_event_running = true;
		CoroutineInstance.StartCoroutine(ToBattleEncout(EventParam.GetCurrentParam(m_now_button.gameObject)));
	}
	//チケットが押された
	private void OnTicketClick(  )
	{
		// The ticket menu starts with no event-stack or move-lock check of its own.
		CoroutineInstance.StartCoroutine(ToEnterTicketMenu());
	}
	//ダンジョン攻略中のダンジョンへ移動する
	private void OnReturnDungeon()
	{
		//フィールドイベント処理中か?
		if(FieldEvent.IsStackEvent(FieldEvent.TYPE.UPDATE_PHASE))
		{
			return;
		}
		
		//点IDを取得
		string point_id = GameDataManager.FieldConfig.GetPointID( PlayDataManager.DungeonStatus.ContinueDungeonId, true );
		
		//返せない場合は即抜け
		if(string.IsNullOrEmpty(point_id))
		{
			// An empty id means the dungeon being continued has no point on this field, so nothing
			// happens.
			return;
		}
		
		var button = m_button_hash_list[point_id];
		if(button == null)
		{
			return;
		}
		
		var menu_button = button.GetComponentInChildren<MenuCommonButton>();
		if(menu_button == null)
		{
			return;
		}
		
		// TouchPattern.None skips the tap effect, and the true flag forces a warp even to a point
		// not yet visited.
		CoroutineInstance.StartCoroutine(MovePlayerFromButton(menu_button.gameObject, TouchPattern.None, true));
	}

	//ドラッグドロップを透過
	private void OnMapScrollPress(MenuCommonButton.PressInfo _info)
	{
		if(_info.m_is_pressed)
		{
			// The button under the touch is stored at press time. The release and any drags then
			// go to that same button even if the finger moves off it.
			m_hit_btn = CheckButtonTouch();
			if(m_hit_btn != null)
			{
				m_hit_btn.BroadcastMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			if(m_hit_btn != null)
			{
				m_hit_btn.BroadcastMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			}
		}
		// Releasing clears the drag flag, which OnMoveCanselClick reads to tell a tap from a
		// scroll.
		if(!_info.m_is_pressed){ m_is_map_drag = false; }
	}
	private void OnMapScrollDrag(MenuCommonButton.DragInfo _info)
	{
		if (m_hit_btn != null)
		{
			m_hit_btn.BroadcastMessage("OnDrag", _info.m_delta, SendMessageOptions.DontRequireReceiver);
		}
		// Any drag marks the gesture as a scroll, and that suppresses the click in
		// OnMoveCanselClick.
		m_is_map_drag = true;
	}
	//当たり判定承認
	private void OnMoveCanselClick(UnityEngine.GameObject _obj)
	{
		if (m_is_auto_moving) { return; }

		if (!m_is_move_lock)
		{
			// A click is sent only if the press hit a button, the finger did not drag, and the
			// button under the release has the same name as the pressed one.
			if(m_hit_btn != null && !m_is_map_drag)
			{
				FieldButton button = CheckButtonTouch();
				if(button != null && m_hit_btn.name == button.name)
				{
					m_hit_btn.BroadcastMessage("OnClick", SendMessageOptions.DontRequireReceiver );
				}
			}
		}
		else
		{
			//★ プレイヤーが設置物(プレイヤーと同じ階層で揺動)と重なったら止まらないのでカメラまでリセット
			if(!m_move_player.IsMoving){ m_is_camera_lerp_pen_cansel = true; }
			//移動中なら止める
			else{ m_is_move_cansel = true; if( m_is_auto_moving ) { PlayDataManager.PlayerData.AutoDestPoint = 0; m_is_auto_moving = false;} }
		}
	}

	//ネームプレートのボタンが押された/離された
	private void OnNamePlateClick( UnityEngine.GameObject _obj )
	{
		// The plate's grandparent name is the key into m_name_plate_hash_list. The plate's Id then
		// finds the map button it labels.
		FieldNamePlate name_plate = m_name_plate_hash_list[_obj.transform.parent.parent.name];
		if(name_plate == null)
		{
			return;
		}
		
		//ネームプレ―トがついているボタンのゲームオブジェクトを取得
		var button = m_button_hash_list[name_plate.Id];
		if(button == null)
		{
			return;
		}

		MenuCommonButton menu_button = button.gameObject.GetComponentInChildren<MenuCommonButton>();
		if(menu_button == null)
		{
			return;
		}

		// The touch pattern is chosen inside the call, before any coroutine yields, so resetting
		// the flag right afterwards does not change it.
		m_is_touch_name_plate = true;
		OnMapIconButtonClick(menu_button.gameObject);
		m_is_touch_name_plate = false;
	}
	
	//ネームプレートのボタンがヒットした
	private void OnNamePlatePress( MenuCommonButton.PressInfo _info )
	{
		FieldNamePlate name_plate = m_name_plate_hash_list[_info.m_game_object.transform.parent.parent.name];
		if(name_plate == null)
		{
			return;
		}
		
		//ネームプレ―トがついているボタンのゲームオブジェクトを取得
		var button = m_button_hash_list[name_plate.Id];
		if(button == null)
		{
			return;
		}

		MenuCommonButton menu_button = button.gameObject.GetComponentInChildren<MenuCommonButton>();
		if(menu_button == null)
		{
			return;
		}

		// A new PressInfo that points at the map button replaces the plate's object, so the press
		// acts as if the icon itself were pressed.
		MenuCommonButton.PressInfo info = new MenuCommonButton.PressInfo();
		info.m_is_pressed = _info.m_is_pressed;
		info.m_game_object = menu_button.gameObject;
		
		OnMapIconButtonPress(info);
	}
	
	//ネームプレートのボタンがドラッグされた
	private void OnNamePlateDrag( MenuCommonButton.DragInfo _info )
	{
		FieldNamePlate name_plate = m_name_plate_hash_list[_info.m_game_object.transform.parent.parent.name];
		if(name_plate == null)
		{
			return;
		}
		
		//ネームプレ―トがついているボタンのゲームオブジェクトを取得
		var button = m_button_hash_list[name_plate.Id];
		if(button == null)
		{
			return;
		}

		MenuCommonButton menu_button = button.gameObject.GetComponentInChildren<MenuCommonButton>();
		if(menu_button == null)
		{
			return;
		}

		// As with presses, the drag delta is sent on as though it came from the icon.
		MenuCommonButton.DragInfo info = new MenuCommonButton.DragInfo();
		info.m_delta = _info.m_delta;
		info.m_game_object = menu_button.gameObject;
		
		OnMapIconButtonDrag(info);
	}
	
	/// <summary>
	/// 移動を再開
	/// </summary>
	public void ResumeMove( bool _is_stamina_window )
	{
		// Nothing resumes while a move holds the lock. Otherwise the field menu is enabled again
		// and the saved route is replayed.
		if(!m_is_move_lock)
		{
			MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.FieldMenu);
			m_FieldMenu.ShowCameraZoom();

			if(_is_stamina_window)
			{
				m_stamina_window.Show(0.3f);
			}

			MovePlayerFromSaveRoute();
		}
	}

	/// <summary>
	/// 移動を再開しない
	/// </summary>
	public void CancelResumeMove()
	{
		//続かない
		m_save_prev_route = null;

		//移動再開予告前の変な表示を直す
		m_move_player.PlayRotationCenter();
		// The road line is faded out and the reference dropped, so a later move does not reuse it.
		if(m_road_line_obj != null)
		{
			RoadFadeOut(m_road_line_obj);
			m_road_line_obj = null;
		}
		//メニュー非表示以外は戻す
		m_is_move_cansel = true;
		IsHideRoute = false;
	}
	
	/// <summary>
	/// カメラをプレイヤーに戻す
	/// </summary>
	public void MoveCameraToPlayerEx( bool _skip=false , bool _force=false)
	{
		// _force starts a new camera coroutine even when one is already running.
		if(!m_is_camera_moving || _force)
		{
			CoroutineInstance.StartCoroutine(MoveCameraToPlayer(m_CameraReturnMoveCoef, _skip));
		}
	}

	/// <summary>
	/// カメラをプレイヤーに戻す
	/// </summary>
	private IEnumerator MoveCameraToPlayer( float _move_coef, bool _skip=false )
	{
		// The player's position is read when this method is called, not on each frame, so the
		// camera heads for where the player was at that moment.
		return MoveCameraToPos( m_move_player.transform.localPosition, _move_coef, _skip );
	}
	
	/// <summary>
	/// カメラをポジションに戻す
	/// </summary>
	private IEnumerator MoveCameraToPos( UnityEngine.Vector3 _pos, float _move_coef, bool _skip=false )
	{
		// m_is_camera_moving and the drag collider are set here and restored only after the loop
		// ends.
		m_is_camera_moving = true;
		
		//操作無効
		BoxCollider collider = m_DragPanelContent.gameObject.collider as BoxCollider;
		// With the drag panel's collider off, touch scrolling is blocked while the camera moves.
		if(collider != null) { collider.enabled = false; }
		
		while(true)
		{
			float scale = m_MapScaller.NowScale;
			UnityEngine.Vector3 pos = m_MapScaller.GetViewPos();
			// The target is scaled by the current zoom and worked out again every frame, so
			// zooming during the move still lands on the right spot.
			UnityEngine.Vector3 view = CalcViewPos(_pos*scale, scale);
			
			float len = UnityEngine.Vector3.Distance(pos, view);
			//2以下で完了
			if(len < 2.0f)
			{
				// Within 2 units the view snaps exactly onto the target, which ends a lerp that
				// would otherwise only approach it.
				m_MapScaller.SetViewPosDirect(view);
				break;
			}
			
			//60fpsにあった補完
			float frame_rate = ((UnityEngine.Time.deltaTime * 30.0f));
			// deltaTime*30 is about 0.5 at 60 fps and 1.0 at 30 fps, so the speed per second stays
			// about the same. With _move_coef 0.2 at 60 fps, t is 0.1 and each frame covers 10% of
			// the remaining distance.
			UnityEngine.Vector3 lerp = UnityEngine.Vector3.Lerp(pos, view, _move_coef*frame_rate);

			m_MapScaller.SetViewPosDirect(lerp);
			
			SpringPanel spring = m_MapScaller.gameObject.GetComponent<SpringPanel>();
			// The SpringPanel is turned off at each step so it does not pull the view back against
			// the scripted move.
			if(spring != null){ spring.enabled = false; }
			
			// With _skip the loop runs in a single frame. Each pass still closes part of the gap
			// until it is under 2 units.
			if(!_skip) { yield return null; }
		}
		//操作有効
		if(collider != null) { collider.enabled = true; }
		
		m_is_camera_moving = false;
	}
	
	/// <summary>
	/// カメラを目的地に移動する
	/// </summary>
	public void MoveCameraToDestination( uint[] _map_ids )
	{
		CoroutineInstance.StartCoroutine(MoveCameraToDestination(m_CameraReturnMoveCoef, _map_ids));
	}
	
	/// <summary>
	/// カメラを目的地に移動する
	/// </summary>
	private IEnumerator MoveCameraToDestination( float _move_coef, uint[] _map_ids, bool _skip=false )
	{
		m_is_camera_moving = true;
		
		//操作無効
		BoxCollider collider = m_DragPanelContent.gameObject.collider as BoxCollider;
		if(collider != null) { collider.enabled = false; }
		
		foreach(uint map_id in _map_ids)
		{
			// Each map id becomes a point id. A point missing from m_map_point skips the while
			// loop but still gets the pause below.
			string point_id = GameDataManager.FieldConfig.GetPointID(map_id, true);
			
			var mp = m_map_point.SearchPoint(point_id);
			
			while (mp != null)
			{
				float scale = m_MapScaller.NowScale;
				UnityEngine.Vector3 pos = m_MapScaller.GetViewPos();
				UnityEngine.Vector3 view = CalcViewPos(mp.m_pos * scale, scale);
				
				float len = UnityEngine.Vector3.Distance(pos, view);
				//2以下で完了
				if(len < 2.0f)
				{
					m_MapScaller.SetViewPosDirect(view);
					break;
				}
				
				//60fpsにあった補完
				float frame_rate = ((UnityEngine.Time.deltaTime * 30.0f));
				UnityEngine.Vector3 lerp = UnityEngine.Vector3.Lerp(pos, view, _move_coef*frame_rate);

				m_MapScaller.SetViewPosDirect(lerp);
				
				SpringPanel spring = m_MapScaller.gameObject.GetComponent<SpringPanel>();
				if(spring != null){ spring.enabled = false; }
				
				if(!_skip) { yield return null; }
			}

			// After each point the coroutine waits _move_coef seconds, the same value that sets
			// the lerp speed.
			yield return new WaitForSeconds(_move_coef);
		}
		
		//最後にプレイヤーにスプリングで戻す
		yield return CoroutineInstance.StartCoroutine(MoveCameraToPlayer(_move_coef));

		//操作有効
		if(collider != null) { collider.enabled = true; }
		
		m_is_camera_moving = false;
	}
	
	/// <summary>
	/// カメラを目的地に移動する
	/// </summary>
	public void MoveCameraToDestinationPoint( string[] _point_ids , Action _call_back_end )
	{
		// Each point is held for a fixed 3 seconds. The callback runs after the camera has
		// returned to the player.
		CoroutineInstance.StartCoroutine(MoveCameraToDestinationPoint(m_CameraReturnMoveCoef, 3.0f, _point_ids, _call_back_end));
	}
	
	/// <summary>
	/// カメラを目的地に移動する
	/// </summary>
	private IEnumerator MoveCameraToDestinationPoint( float _move_coef, float _wait_duration, string[] _point_ids, Action _call_back_end=null, bool _skip=false )
	{
		m_is_camera_moving = true;
		
		//操作無効
		BoxCollider collider = m_DragPanelContent.gameObject.collider as BoxCollider;
		if(collider != null) { collider.enabled = false; }
		
		foreach(string point_id in _point_ids)
		{
			// Missing points are skipped but still cost one wait of _wait_duration.
			var mp = m_map_point.SearchPoint(point_id);
			
			while (mp != null)
			{
				float scale = m_MapScaller.NowScale;
				UnityEngine.Vector3 pos = m_MapScaller.GetViewPos();
				UnityEngine.Vector3 view = CalcViewPos(mp.m_pos * scale, scale);
				
				float len = UnityEngine.Vector3.Distance(pos, view);
				//2以下で完了
				if(len < 2.0f)
				{
					m_MapScaller.SetViewPosDirect(view);
					break;
				}
				
				//60fpsにあった補完
				float frame_rate = ((UnityEngine.Time.deltaTime * 30.0f));
				UnityEngine.Vector3 lerp = UnityEngine.Vector3.Lerp(pos, view, _move_coef*frame_rate);

				m_MapScaller.SetViewPosDirect(lerp);
				
				SpringPanel spring = m_MapScaller.gameObject.GetComponent<SpringPanel>();
				if(spring != null){ spring.enabled = false; }
				
				if(!_skip) { yield return null; }
			}
			
			yield return new WaitForSeconds(_wait_duration);
		}
		
		//最後にプレイヤーにスプリングで戻す
		yield return CoroutineInstance.StartCoroutine(MoveCameraToPlayer(_move_coef));

		//コールバック
		if(_call_back_end != null){ _call_back_end(); }

		//操作有効
		if(collider != null) { collider.enabled = true; }
		
		// The flag is cleared last, after the callback has run, so callback code still sees the
		// camera as moving.
		m_is_camera_moving = false;
	}

	/// <summary>
	/// ボタンからプレイヤーが移動
	/// </summary>
	private IEnumerator MovePlayerFromButton( UnityEngine.GameObject _game_object, TouchPattern _touch_pattern, bool _is_fource_warp )
	{
		//containerとスケールで参照先が変わるから
		UnityEngine.GameObject prev_object = m_now_button.gameObject;
		// The clicked object is a child of the button, so its parent, named after the point id, is
		// used for lookups and for comparison with the current button.
		UnityEngine.GameObject game_object = _game_object.transform.parent.gameObject;

		//ロックポイントは移動させない
		uint local_bit_crc = 0;
		GDSFieldConfig.Point point = m_field_config.SearchPoint(game_object.name);
		if(point != null){ local_bit_crc = point.SearchLockLocalBitCRC(); }

		// A non-zero lock bit CRC marks a locked point. The event for its opening condition runs
		// and the coroutine ends without moving.
		bool isLock = (local_bit_crc != 0);
		if(isLock)
		{
			//状態取得
			GDSFlagConfig.FlagInfo info = GameDataManager.FlagConfig.SearchFlagInfoByCRC(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, local_bit_crc);
			if(info!=null)
			{
				//開く条件のフィールドイベントを返す
				ButtonInterruptManager.ButtonEvent evt = GDSFlagConfig.CreateSpecialCondButtonEvent(info.local_info);
				ButtonInterruptManager.ExecuteEvent(evt);
			}

			//ロック黙らせ専用SE
			SoundUtil.PlaySE("se_fld_point_touch");

			yield break;
		}

		//動けなくなったときなどにid対策で移動しないでイベント判定
		if(prev_object == game_object)
		{
			//フィールド点ロックあけ及び、やりなおし時の音
			if(!_is_fource_warp)
			{
				// Tapping the current point runs its events again in place, so a stuck player can
				// retrigger them without moving. Forced warps skip the sound.
				SoundUtil.PlaySE("se_fld_point_touch");
			}
			//点クリック時のフィールドイベントチェック
			var event_param = EventParam.GetCurrentParam(game_object);

			yield return CoroutineInstance.StartCoroutine(EventCheck(event_param));
			yield break;
		}

		//スタミナが少ないか
		if( PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT )
		{
			MenuTutorial.ShowTutorialText( MenuTutorial.MESSAGE_TYPE.STAMINA );
		}

		//スタミナウィンドウ入れっぱなしの場合は一度消す
		if( m_stamina_window.IsShow )
		{
			// A stamina window left open with a message other than normal is switched back to the
			// normal message and shown again.
			if(m_stamina_window.MessageType != MenuStaminaWindow.MESSAGE_TYPE.NORMAL)
			{
				m_stamina_window.Setup( MenuStaminaWindow.MESSAGE_TYPE.NORMAL );
				m_stamina_window.Show(0.3f);
			}
		}

		// A non-zero AutoDestPoint means an auto move is under way, so a message that does not
		// close itself stays open.
		if(PlayDataManager.PlayerData.AutoDestPoint != 0)
		{
			//オートマッピング中を表示する
			ControlMessage.Setup("control_message_auto_moving", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.MakePuzzle, ControlMessage.ColorPresetType.Default);
			ControlMessage.OpenNotClose();
		}

		//アイテムオーバーフローする場合は移動しない
		bool isShowOverMessage = false;
		// CheckItemOver returns whether the over-limit dialog opened. Its callback clears the
		// local flag when the dialog closes, and the loop below checks that flag every frame.
		isShowOverMessage = GameManager.CheckItemOver( GameDataManager.SystemText.SearchTextString("sys_item_over") ,delegate()
			{
				isShowOverMessage = false;
			}
		);

		if( isShowOverMessage )
		{
			//ダイアログが出終わったらFalseにしてくれる
			while(isShowOverMessage)
			{
				yield return null;
			}

			//オートマッピング系を強制で終わらせる
			if(m_is_auto_moving) { PlayDataManager.PlayerData.AutoDestPoint = 0; m_is_auto_moving = false; }

			//移動しない
			yield break;
		}

		//点に紐付く場所IDを取得
		uint map_id = m_field_config.GetPlaceMapID(point.id);
		//点の種類を取得するためにgdsのマップベースを取得
		GDSMapConfig.MapBase map_base = m_map_config.SearchMapBase(map_id);

		//検索が無いときは止める
		if(m_search == null){ yield break; }

		// The route comes back as button names from the current point to the target. A null or
		// empty route ends without moving.
		string[] route_keys = m_search.Search(prev_object.GetComponent<FieldButton>().name , game_object.GetComponent<FieldButton>().name);
		if (route_keys == null || route_keys.Length == 0)
		{
			yield break;
		}
		
		//どの経路で動いていいかも
		FieldButton[] route_buttons = new FieldButton[route_keys.Length];
		for (int i = 0; i < route_keys.Length; i++)
		{
			route_buttons[i] = m_button_hash_list[route_keys[i]];
		}

		//ルート表示アニメーションの状態初期化
		m_route_anim_rat = 0.0f;

		//移動方法を決める変数
		MoveParam move_param = MoveParam.GetDefault();
		// Visited towns, or any forced warp, use WarpPlayer. Every other case walks the route from
		// index 0.
		move_param.m_touch_pattern = _touch_pattern;
		
		
		//訪問済み場所はワープ移動に
		if((map_base != null && map_base.point_type == GDSMapConfig.POINT_TYPE.TOWN && map_base.IsVisit()) || _is_fource_warp)
		{
			//ワープ移動
			yield return CoroutineInstance.StartCoroutine(WarpPlayer(game_object, route_buttons, move_param));
		}
		//未知の地点は通常移動
		else
		{
			yield return CoroutineInstance.StartCoroutine(Move(route_buttons, game_object, 0, move_param));
		}
	}

	/// <summary>
	/// セーブしていた場所から移動を再開
	/// </summary>
	private void MovePlayerFromSaveRoute()
	{
		// The saved route must hold at least one name. The resume index is clamped to 0..Length-1,
		// so a saved index of 7 on a 5-point route resumes at 4.
		if(m_save_prev_route == null || m_save_prev_route.Length == 0){ return; }
		
		FieldButton[] route_buttons = new FieldButton[m_save_prev_route.Length];
		if(route_buttons == null){ return; }

		for (int i = 0; i < route_buttons.Length; i++)
		{
			route_buttons[i] = m_button_hash_list[m_save_prev_route[i]];
		}
		CoroutineInstance.StartCoroutine(Move(route_buttons, route_buttons[route_buttons.Length - 1].gameObject, Common.Math.Limit<int>(m_save_prev_route_idx, 0, route_buttons.Length-1),  MoveParam.GetDefault()));
	}

	/// <summary>
	/// プレイヤーを目的地へワープ移動する
	/// </summary>
	private IEnumerator WarpPlayer( UnityEngine.GameObject _game_object, FieldButton[] _route_buttons, MoveParam _move_param )
	{
		FieldButton prev_button = m_now_button;

		//移動ロック開始
		m_is_move_lock = true;

		//移動中に変更
		m_is_moving = true;

		//ルートアニメーション初期化
		m_route_anim_rat = 0f;

		//移動終了予告演出の初期化
		m_is_camera_lerp_pen_cansel = false;

		//次の地点
		m_target_button = _route_buttons[_route_buttons.Length-1];

		//移動中にいじる禁止メニュー
		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain |
					MenuStateCtrl.MenuMask.SubMenuMyChara |
					MenuStateCtrl.MenuMask.SubMenuProp |
					MenuStateCtrl.MenuMask.SubMenuMake |
					MenuStateCtrl.MenuMask.SubMenuMyHome |
					MenuStateCtrl.MenuMask.SubMenuBack |
					MenuStateCtrl.MenuMask.SubMenuReturn |
					MenuStateCtrl.MenuMask.SubMenuMakePuzzle |
					MenuStateCtrl.MenuMask.FieldCamp |
					MenuStateCtrl.MenuMask.FieldMenuSubSearch |
					MenuStateCtrl.MenuMask.FieldMenuSubHeal |
					MenuStateCtrl.MenuMask.FieldMenuSubShop |
					MenuStateCtrl.MenuMask.FieldMenuSubTicket |
					MenuStateCtrl.MenuMask.FieldMenuSubBanner );
		
		//移動開始時にウィンドウが出ていたら隠す
		bool stamina_window_is_show = m_stamina_window != null && m_stamina_window.IsShow;
		// Whether the window was showing is stored before hiding it, so it can be restored after
		// the warp unless a place event has started.
		if(m_stamina_window != null){ m_stamina_window.Hide(); }
		
		//ボタンのエフェクトを呼び出す
		Coroutine tch_col = null;
		if(_move_param.m_touch_pattern != TouchPattern.None)
		{
			tch_col = CoroutineInstance.StartCoroutine(ButtonTouchEffect(_game_object, _move_param.m_touch_pattern));
		}

		/*------------------------------------------------------
		リソースが揃うまで待つ
		------------------------------------------------------*/
		//ワープエフェクトのローディングを待つ
		while( !EffectManager.IsLoadedResource( EFF_WARP_IN ) ){ yield return null; }
		// Both warp effect resources must be loaded before WarpEffect creates them.
		while( !EffectManager.IsLoadedResource( EFF_WARP_OUT ) ){ yield return null; }
		
		/*------------------------------------------------------
		フィールドフェーズアップデートの確認処理
		------------------------------------------------------*/
		bool is_check_end = false;
		bool is_done_quest_phase_check = false;
		
		// The callback sets is_done_quest_phase_check once any updatable phase has a non-zero
		// run_cmd_num. It then sets is_check_end, which the loop below waits for.
		m_coroutiner.Start(QuestUtil.CheckUpdatablePhase((GDSQuestConfig.UpdateData[] _updatable) =>
			{
				if(_updatable != null)
				{
					foreach( GDSQuestConfig.UpdateData i in _updatable )
					{
						//１個でも条件達成してるフェーズ更新があれば終わり
						if(is_done_quest_phase_check){ break; }
						is_done_quest_phase_check |= (i.run_cmd_num!=0);
					}
				}
				is_check_end = true;
			},
			false
		));
		
		//終わるまで待つ
		while(!is_check_end)
		{
			yield return null;
		}
		

		/*------------------------------------------------------
		移動先を表示させる
		------------------------------------------------------*/
		SetVisibleMovePoint(true);
		
		/*------------------------------------------------------
		シーンデータ更新
		------------------------------------------------------*/
		//目的地アイコンイベントの場合
		bool is_rsv_cancel = false;

		//フィールドフェーズアップデートで止まる場所を探す
		for(int idx = 0; idx < _route_buttons.Length; idx++)
		{
			// The first route button that stops for a phase update becomes the target, so the warp
			// can end before the tapped point.
			is_rsv_cancel = IsUpdateQuestEventButton(_route_buttons[idx].name, is_done_quest_phase_check);
			if (is_rsv_cancel)
			{
				m_target_button = _route_buttons[idx];
				break;				
			}
		}

		//シーンの現在地点情報更新
		SetNowPoint(m_target_button);
		
		//シーンの訪問情報更新
		SetPointVisited(m_target_button.name, true, false);
		
		//演出メインが始まるまで少し待つ
		for( int i = 0; i < ARROW_DEPTH; ++i ) { yield return null; }

		/*------------------------------------------------------
		カメラ移動とワープエフェクトを同時に開始
		------------------------------------------------------*/
		//カメラフォーカス移動開始
		Coroutine cam_col = CoroutineInstance.StartCoroutine(MoveCameraToPos(_game_object.transform.localPosition, m_CameraCahraFocusMoveCoef * 0.5F));
		//ワープエフェクト開始
		Coroutine eff_col = CoroutineInstance.StartCoroutine(WarpEffect());

		// Nearby buttons are refreshed only after the new current point has been set above.
		UpdateAroundButton();
		
		//移動中を解除
		m_is_moving = false;

		//全部終わるのを待つ
		yield return tch_col;
		// Yielding each started Coroutine waits for the touch effect, camera and warp effect to
		// finish. A null tch_col only waits one frame.
		yield return cam_col;
		yield return eff_col;
		
		//小キャラ出現SE
		SoundUtil.PlaySE("se_fld_move_end");
		
		
		/*------------------------------------------------------
		フィールドイベントを取得
		------------------------------------------------------*/
		if(is_rsv_cancel)
		{
			// A phase-update stop queues a POINT_VISIT update keyed by the CRC32 of the current
			// button name, in place of the usual event check. Any auto move ends here.
			FieldEvent.AddEvent(new FieldEventUpdatePhase(GDSQuestConfig.PPS_TYPE.POINT_VISIT, CRC.CRC32(m_now_button.name)));
			is_done_quest_phase_check = false;

			//目的地アイコンクリックイベントなのでもう止める
			if(m_is_auto_moving) { PlayDataManager.PlayerData.AutoDestPoint = 0; m_is_auto_moving = false; }
		}
		else
		{
			// Otherwise the point's normal events run, carrying the move's stamina-check setting.
			FieldScript.EventParam event_param = EventParam.GetCurrentParam(_game_object);
			event_param.m_is_stamina_check = _move_param.m_is_check_stamina;
			yield return CoroutineInstance.StartCoroutine(EventCheck(event_param));
		}


		/*------------------------------------------------------
		ロックしたUIを解除
		------------------------------------------------------*/

		//移動ロック終了
		m_is_move_lock = false;

		//スタミナ表示が出ていたら戻す
		if(m_stamina_window != null && stamina_window_is_show && (!m_is_place_event_running)){ m_stamina_window.Show(0.3f); }
		
		//ロックしたUIを解除
		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain |
					MenuStateCtrl.MenuMask.SubMenuMyChara |
					MenuStateCtrl.MenuMask.SubMenuProp |
					MenuStateCtrl.MenuMask.SubMenuMake |
					MenuStateCtrl.MenuMask.SubMenuMyHome |
					MenuStateCtrl.MenuMask.SubMenuBack |
					MenuStateCtrl.MenuMask.SubMenuReturn |
					MenuStateCtrl.MenuMask.SubMenuMakePuzzle |
					MenuStateCtrl.MenuMask.FieldCamp |
					MenuStateCtrl.MenuMask.FieldMenuSubSearch |
					MenuStateCtrl.MenuMask.FieldMenuSubHeal |
					MenuStateCtrl.MenuMask.FieldMenuSubShop |
					MenuStateCtrl.MenuMask.FieldMenuSubTicket |
					MenuStateCtrl.MenuMask.FieldMenuSubBanner );
		
		yield break;
	}
	
	/// <summary>
	/// ワープエフェクト
	/// </summary>
	private IEnumerator WarpEffect()
	{
		//エフェクトのオフセット
		var offset = new Vector3(0.0f,18.0f,0.0f);
		EditChara edit_chara = m_move_player.GetComponentInChildren<EditChara>();
		// The vertical offset scales with the character height, so a charaHeight of 1.5 gives 27.
		if(edit_chara != null) { offset.y *= edit_chara.charaHeight; }
		
		//ワープインの再生
		GameObject eff_in = EffectManager.CreateGameObject(EFF_WARP_IN, Vector3.zero, default(Quaternion), Vector3.zero);
		eff_in.transform.parent = m_FieldEffectParent.transform;
		// The effect is parented first and then given the player's world position. The offset is
		// then added in the parent's local units.
		eff_in.transform.position = m_move_player.transform.position;
		eff_in.transform.localPosition += offset;
		eff_in.transform.localScale = Vector3.one * 40.0f;
		eff_in.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
		foreach( Transform trans in eff_in.GetComponentsInChildren<Transform>(true))
		{
			// Every child, inactive ones included, is put on the effect parent's layer, so the
			// whole effect draws with that layer.
			trans.gameObject.layer = m_FieldEffectParent.layer;
		}
		
		//プレイヤーがワープエフェクトで隠れるの待ち
		yield return new WaitForSeconds(0.1f);

		//プレイヤーを画面外へ
		m_move_player.transform.localPosition = new Vector3(5000.0f,5000.0f,0.0f);
		
		//ワープアウトの再生
		GameObject eff_out = EffectManager.CreateGameObject(EFF_WARP_OUT, Vector3.zero, default(Quaternion), Vector3.zero);
		eff_out.transform.parent = m_FieldEffectParent.transform;
		// The warp-out appears at the target button, which may be a phase-update stop rather than
		// the tapped point.
		eff_out.transform.position = m_target_button.transform.position;
		eff_out.transform.localPosition += offset;
		eff_out.transform.localScale = Vector3.one * 40.0f;
		eff_out.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
		foreach( Transform trans in eff_out.GetComponentsInChildren<Transform>(true))
		{
			trans.gameObject.layer = m_FieldEffectParent.layer;
		}
		
		// The player is placed on the target only after this wait, once the warp-out effect is
		// already playing.
		yield return new WaitForSeconds(0.3f);

		//プレイヤー表示
		m_move_player.transform.localPosition = m_target_button.transform.localPosition;
	}
}
