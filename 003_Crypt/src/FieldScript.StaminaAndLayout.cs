/*
 * Runs the field map screen. BuildMap creates point buttons, map icons, name plates and
 * field-object records from the config data. SetPlayerPos and SetViewPos place the player marker
 * and scroll the map so a layout position sits at the screen centre. DeltaStaminaEvent decides
 * whether a place event is free, refused at zero stamina, or charged the field cost with a riding
 * discount. SceneStateSetup, SceneStateStart and EndScene handle resuming and leaving: they queue
 * FieldEvent entries, redraw a saved route and reset menu state. All of these share m_now_button,
 * m_save_prev_route and the name-keyed lookup tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 探索
/// </summary>
public partial class FieldScript : MenuManagerBase
{
	// ================================================================
	#region etc
	// ================================================================

	/// ============================================================
	/// <summary>ボタンタッチエフェクト生成</summary>
	/// <param name="_game_object"></param>
	/// <param name="_touch_pattern"></param>
	/// <returns></returns>
	/// ============================================================
	private System.Collections.IEnumerator ButtonTouchEffect( GameObject _game_object, TouchPattern _touch_pattern )
	{
		// The button animation runs as its own coroutine, so this sequence does not wait for it.
		// The touch effect is spawned under the button's parent at the button's local position, so
		// it appears on top of the button.
		SoundUtil.PlaySE( "se_fld_point_touch" );
		CoroutineInstance.StartCoroutine( ButtonAnimation( _game_object.GetComponent<FieldButton>(), _touch_pattern ) );
		GameObject eff_touch = CreateEffect( EFF_BTN_TOUCH, _game_object.transform.parent, _game_object.transform.localPosition );
		if( eff_touch )
		{
			// Halves the scale the effect was created with, on every axis.
			eff_touch.transform.localScale = 0.5f * eff_touch.transform.localScale;
			Animation anime = eff_touch.animation;
			// The coroutine ends only when the effect's legacy Animation stops playing, so a
			// caller yielding on it waits for the effect. If the effect has no Animation, or it
			// gets destroyed, the loop exits at once.
			while( anime && anime.isPlaying )
			{
				yield return null;
			}
		}
	}

	/// ============================================================
	/// <summary>クエスト用イベントボタン更新チェック</summary>
	/// <param name="_button_name"></param>
	/// <returns></returns>
	/// ============================================================
	private bool IsUpdateQuestEventButton( string _button_name, bool _is_done_quest_phase_check )
	{
		// Phase updates are looked up by the CRC32 of the button's name under the POINT_VISIT
		// type. The name therefore has to match the point key used in the quest data.
		GDSQuestConfig.UpdateData[] datas = GameDataManager.QuestConfig.SearchUpdatePhase( GDSQuestConfig.PPS_TYPE.POINT_VISIT, CRC.CRC32( _button_name ) );
		// Returns true when at least one update exists, or when the caller passes true in the
		// flag. A null or empty result with the flag false gives false.
		return ( ( datas != null && datas.Length > 0 ) || _is_done_quest_phase_check );
	}

	#endregion

	// ================================================================
	#region イベント
	// ================================================================

	/// ============================================================
	/// <summary>スタミナ残量表示ウィンドウの表示</summary>
	/// ============================================================
	public void ShowStaminaWindow()
	{
		// The guard keeps repeated calls from restarting the 0.3 second show while the window is
		// already visible.
		if( !m_stamina_window.IsShow )
		{
			m_stamina_window.Show( 0.3f );
		}
	}

	// ================================================================
	#region スタミナ減少処理
	// ================================================================

	/// ============================================================
	/// <summary>フィールドイベントスタミナ減少処理</summary>
	/// <param name="_place_event"></param>
	/// ============================================================
	public bool DeltaStaminaEvent( PlaceEventType _place_event )
	{
		// These three event types pass before the stamina check, so they are allowed even when
		// stamina is zero.
		switch( _place_event )
		{
		case PlaceEventType.EnterTown:
		case PlaceEventType.GrandBossBattleEncount:
		case PlaceEventType.FieldEvent:
			return true;
		}

		GDDPlayerData player_data = PlayDataManager.PlayerData;

		// When stamina is zero or below, every event type not handled above is refused.
		if( player_data.StaminaPoint <= 0 )
		{
			return false;
		}

		// These types need stamina above zero but are not charged in this method.
		switch( _place_event )
		{
		case PlaceEventType.EnterDungeon:
		case PlaceEventType.EnterItemPoint:
		case PlaceEventType.MeetFieldPlayer:
			return true;
		}

		// Every other type, including None from EventCheckType, is charged the field cost. The
		// result of the stamina request becomes the method's result.
		return DeltaStaminaPointField();
	}

	/// ============================================================
	/// <summary>フィールドイベントスタミナ減少処理</summary>
	/// ============================================================
	private bool DeltaStaminaPointField()
	{
		// The parameter is scaled by 100 before it is charged. For example, a parameter of 2 gives
		// a cost of 200.
		int lost_stamina
		= 100 * GameDataManager.OutSideParam
		  .Param
		  .delta_stamina_point_field_battle_point;

		// Riding cuts the cost to three quarters. Multiplying before dividing keeps integer
		// precision, and the result truncates: 200 becomes 150, and 150 becomes 450 / 4 = 112.
		if( PlayDataManager.PlayerData.IsRide )
		{
			lost_stamina
			= lost_stamina * 3 / 4;
		}

		return PlayDataManager.PlayerData
			   .DeltaStaminaRequest( lost_stamina );
	}

	/// ============================================================
	/// <summary>ダンジョンイベントスタミナ減少処理</summary>
	/// <param name="_is_story_hount"></param>
	/// ============================================================
	private bool DeltaStaminaDungeonIn( bool _is_story_hount = false )
	{
		// Works like the field cost, but reads the dungeon-entry parameter directly from
		// OutSideParam rather than through Param.
		int lost_stamina
		= 100 * GameDataManager.OutSideParam
				.delta_stamina_point_dungeon_in;

		// The riding discount applies only when the flag is false. With the flag true, the rider
		// pays the full cost.
		if(
			(
				PlayDataManager.PlayerData.IsRide
			)
			&&
			(
				!_is_story_hount
			)
		)
		{
			lost_stamina
			= lost_stamina * 3 / 4;
		}

		return PlayDataManager.PlayerData
			   .DeltaStaminaRequest( lost_stamina );
	}

	#endregion

	// ================================================================
	#region イベント種類判定
	// ================================================================

	/// ============================================================
	/// <summary>場所イベント種類判定</summary>
	/// <param name="_param"></param>
	/// <returns></returns>
	/// ============================================================
	private PlaceEventType EventCheckType( EventParam _param )
	{
		// The order of m_event_list sets the priority. The first entry whose check function
		// returns true decides the type, and later matches are never tested.
		foreach (
			PlaceEvent internal_event in m_event_list
		)
		{
			if( internal_event.m_check_func(_param) )
			{
				return internal_event.m_event_type;
			}
		}

		// Returned when no check matches. DeltaStaminaEvent treats this value like any other
		// charged event.
		return PlaceEventType.None;
	}

	// ================================================================
	#endregion

	#endregion

	// ================================================================
	#region 移動ルート描画
	// ================================================================

	/// ============================================================
	/// <summary>ルート描画フェードアウト</summary>
	/// <param name="_line"></param>
	/// ============================================================
	private void RoadFadeOut( Liner _line )
	{
		// TimeAnimation calls the first lambda with progress over m_RoadFadeTime. The last lambda
		// runs when the fade ends and removes the line.
		CoroutineInstance.StartCoroutine
		(
			Common.Enumerator.TimeAnimation
			(
				(p, r) =>
				{
					// r is the progress from 0 to 1, so val runs from 1 down to 0. At r = 0.25,
					// val is 0.75.
					float val = Mathf.Lerp( 1.0f, 0.0f, r );
					// Alpha is the product of three values: the fade value, the configured
					// maximum, and the x position of m_TweenRoadAlpha, which acts as an outside
					// multiplier. For example, at val 0.5, maximum 0.8 and x 1, alpha is 0.4.
					_line.alpha
					= val * m_road_line_max_alpha
					  * m_TweenRoadAlpha.transform.localPosition.x;
					// Only the first child Liner copies the parent's alpha. Further children are
					// left as they are.
					if( _line.transform.childCount > 0 )
					{
						var child = _line.transform.GetChild( 0 );
						if( child )
						{
							var line = child.GetComponent<Liner>();
							if( line )
							{
								line.alpha = _line.alpha;
							}
						}
					}
				},
				null,
				m_RoadFadeTime,
				0.0f,
				(p)=>
				{
					// The line may already have been destroyed by DeleteRoute during the fade.
					// Unity's null check keeps the callback from touching a destroyed object.
					if( _line )
					{
						GameObject.Destroy( _line.gameObject );
					}
				}
			)
		);
	}

	/// ============================================================
	/// <summary>ルート描画フェードアウト</summary>
	/// <param name="_lines"></param>
	/// ============================================================
	private void RoadFadeOut( Liner[] _lines )
	{
		if( m_road_line_obj == null )
		{
			return;
		}
		foreach( Liner line in m_road_line_obj )
		{
			RoadFadeOut( line );
		}
	}

	/// ============================================================
	/// <summary>ルートオブジェクトの強制削除</summary>
	/// ============================================================
	private void DeleteRoute()
	{
		// A null list means no route is drawn, so there is nothing to remove.
		if( m_road_line_obj == null )
		{
			return;
		}
		foreach( Liner line in m_road_line_obj )
		{
			GameObject.Destroy( line.gameObject );
		}
		// Destroy is deferred to the end of the frame. Clearing the list stops later calls from
		// reaching those objects again.
		m_road_line_obj = null;
	}

	// ================================================================
	#endregion

	// ================================================================
	#region エフェクト生成

	/// ============================================================
	/// <summary>背景ブラーの生成シーケンス</summary>
	/// <param name="_obj"></param>
	/// <param name="_duration"></param>
	/// <param name="_blur_type"></param>
	/// <returns></returns>
	/// ============================================================
	private System.Collections.IEnumerator StartBlur( GameObject _obj, float _duration, BlurUIScript.BlurType _blur_type )
	{
		// The instance overload supplies the field menu as the object hidden during capture and
		// the field camera as the capture source.
		return StartBlur( _obj, m_FieldMenu.gameObject, m_FieldCamera, _duration, _blur_type );
	}

	/// ============================================================
	/// <summary>背景ブラーの生成シーケンス</summary>
	/// <param name="_obj"></param>
	/// <param name="_duration"></param>
	/// <param name="_blur_type"></param>
	/// <returns></returns>
	/// ============================================================
	public static System.Collections.IEnumerator StartBlur( GameObject _obj, GameObject _active_obj, Camera _capture_camera, float _duration, BlurUIScript.BlurType _blur_type )
	{
		// Hides the menu before the capture, so the menu is not part of the blurred image.
		if( _active_obj )
		{
			_active_obj.SetActive( false );
		}
		CameraCapture camera_cap = CameraCapture.Begin( _capture_camera, 1, false, false );
		if( camera_cap )
		{
			// When the capture has no texture yet, one is created at the camera's pixel size. The
			// RGB565 format stores no alpha.
			if( !camera_cap.CaptureTexture )
			{
				int width  = Mathf.RoundToInt( _capture_camera.pixelWidth );
				int height = Mathf.RoundToInt( _capture_camera.pixelHeight );
				camera_cap.CreateRenderTexture( width, height, 8, RenderTextureFormat.RGB565, RenderTextureReadWrite.Default );
			}
			if( camera_cap.CaptureTexture )
			{
				// Waits frame by frame until the capture reports done. When no texture could be
				// made, there is no wait at all.
				while( !camera_cap.IsCaptured )
				{
					yield return null;
				}
			}
		}
		// When Begin returns no capture, the blur is skipped but the hidden object is still shown again.
		SoundUtil.PlaySE( "se_fld_encount_blur" );

		// ブラーフェードイン < なぜか逆
		if( camera_cap )
		{
			MenuFade.PlayBlurFadeOut( camera_cap.CaptureTexture, _duration, _blur_type, MenuFade.FadeDepth.Top );
		}
		if( _active_obj )
		{
			_active_obj.SetActive( true );
		}
		// The method leaves BGM paused after starting the blur and showing the hidden object
		// again.
		SoundManager.PauseBGM( true );
	}

	#endregion

	// ================================================================
	#region ボタン判定
	// ================================================================

	/// ============================================================
	/// <summary>地点アイコンの場所を示す地点か</summary>
	/// <param name="_obj"></param>
	/// <returns></returns>
	/// ============================================================
	private bool IsPlacePoint( GameObject _obj )
	{
		// A point counts as a place when the field config holds a place entry under the
		// GameObject's name.
		return ( m_field_config.SearchPlace( _obj.name ) != null );
	}

	/// ============================================================
	/// <summary>イベントが発生する地点か</summary>
	/// <param name="_obj"></param>
	/// <returns></returns>
	/// ============================================================
	private bool IsEventPoint( GameObject _obj )
	{
		// The field object is looked up by the point's name. The point counts only when that
		// object exists and has at least one command.
		GDSFieldConfig.FieldObject field_obj
		= m_field_config.SearchObjectFromPoint( _obj.name );

		return
		(
			( field_obj != null )
			&&
			( field_obj.IsCmdExist() )
		);
	}

	/// ============================================================
	/// <summary>カスタムコンポーネントアイコンの場所を示す地点か</summary>
	/// <param name="_obj"></param>
	/// <returns></returns>
	/// ============================================================
	private bool IsItemPoint( GameObject _obj )
	{
		// A null table means no item icons exist, and is treated as "not an item point".
		if(
			(
				( m_item_hash_list != null )
				&&
				( m_item_hash_list.ContainsKey( _obj.name ) )
			)
		)
		{
			return true;
		}

		return false;
	}

	/// ============================================================
	/// <summary>コントロールプレイヤーのアイコンの場所を示す地点か</summary>
	/// <param name="_obj"></param>
	/// <returns></returns>
	/// ============================================================
	private bool IsPlayerPoint( GameObject _obj )
	{
		if(
			(
				( m_player_hash_list != null )
				&&
				( m_player_hash_list.ContainsKey( _obj.name ) )
			)
		)
		{
			return true;
		}

		return false;
	}

	/// ============================================================
	/// <summary>長期型イベントモンスターのアイコンの場所を示す地点か</summary>
	/// <param name="_obj"></param>
	/// <returns></returns>
	/// ============================================================
	private bool IsGrandBossMonsterPoint( GameObject _obj )
	{
		// Matches by GameObject name against the single m_map_monster. When no monster is on the
		// map, every point gives false.
		if(
			(
				( m_map_monster != null )
				&&
				( m_map_monster.name == _obj.name )
			)
		)
		{
			return true;
		}

		return false;
	}

	/// ============================================================
	/// <summary>カスタムコンポーネントを全て取得したか</summary>
	/// <returns></returns>
	/// ============================================================
	private bool IsItemAllGet()
	{
		foreach (
			ItemIconPointInfo val in m_item_icon_info.Values
		)
		{
			if( val.m_get_flg )
			{
				return false;
			}
		}
		return true;
	}

	#endregion

	// ================================================================
	#region レイアウト描画
	// ================================================================

	/// ============================================================
	/// <summary>表示座標のセット</summary>
	/// <param name="_position"></param>
	/// <param name="_scale"></param>
	/// ============================================================
	public void SetViewPos( Vector3 _position, float _scale )
	{
		// The panel offset is (ScreenHalf.x, -ScreenHalf.y) minus the position, which puts the
		// position at the screen centre. For example, with ScreenHalf (480, 320) and position
		// (100, -50), the value passed is (380, -370, -z).
		m_MapScaller.SetMapPanelPos
		(
			new Vector3
			(
				Common.UI.ScreenHalf.x,
				-Common.UI.ScreenHalf.y
			)
			-
			_position,
			_scale
		);
	}

	/// ============================================================
	/// <summary>表示座標のセット</summary>
	/// <param name="_position"></param>
	/// <param name="_scale"></param>
	/// ============================================================
	public Vector3 CalcViewPos( Vector3 _position, float _scale )
	{
		// Uses the same offset as SetViewPos but only asks the scaler for the resulting panel
		// position. Nothing moves.
		return m_MapScaller.CalcMapPanelPos
		(
			new Vector3
			(
				Common.UI.ScreenHalf.x,
				-Common.UI.ScreenHalf.y
			)
			-
			_position,
			_scale
		);
	}

	/// ============================================================
	/// <summary>表示座標の位置をレイアウト座標からリセット</summary>
	/// ============================================================
	private void ResetViewPos()
	{
		// The button's layout position is multiplied by the current scale because SetViewPos takes
		// a scaled position. m_now_button must be set before this call.
		SetViewPos
		(
			m_now_button.gameObject.transform.localPosition
			*
			m_MapScaller.NowScale,
			m_MapScaller.NowScale
		);
	}

	/// ============================================================
	/// <summary>ボタンの配列を取得</summary>
	/// <param name="_from_object"></param>
	/// <param name="_target_object"></param>
	/// <returns></returns>
	/// ============================================================
	private Vector3[] GetPointList(
		FieldButton _from_object,
		FieldButton _target_object
	)
	{
		// Returns null when no line joins the two buttons.
		GDSMapPoint.Line line
		= GetLine( _from_object, _target_object );

		if( line != null )
		{
			// The from point is passed with each index 0 to PointNum - 1, so the line's points are
			// read relative to the starting point.
			GDSMapPoint.Point point
			= m_map_point.SearchPoint( _from_object.name );
			Vector3[] p_list = new Vector3[line.PointNum];
			for( int i = 0 ; i < line.PointNum ; ++i )
			{
				p_list[i] = (Vector3)line.GetPointIndex( point, i );
			}
			return p_list;
		}
		return null;
	}

	/// ============================================================
	/// <summary>ラインを取得</summary>
	/// <param name="_from_object"></param>
	/// <param name="_target_object"></param>
	/// <returns></returns>
	/// ============================================================
	private GDSMapPoint.Line GetLine(
		FieldButton _from_object,
		FieldButton _target_object
	)
	{
		GDSMapPoint.Point from_point
		= m_map_point.SearchPoint( _from_object.name );
		GDSMapPoint.Point target_point
		= m_map_point.SearchPoint( _target_object.name );
		return m_map_point.SearchLine( from_point, target_point );
	}

	/// ============================================================
	/// <summary>ラインを取得</summary>
	/// <param name="_buttons"></param>
	/// <returns></returns>
	/// ============================================================
	private GDSMapPoint.Line[] GetLines( FieldButton[] _buttons )
	{
		// At least two buttons are needed to form a segment. Null or a single button returns null.
		if( _buttons == null || _buttons.Length <= 1 )
		{
			return null;
		}

		// n buttons give n - 1 segments. For example, A, B, C gives A-B and B-C. An entry is null
		// when two neighbouring buttons are not connected.
		int num = _buttons.Length - 1;
		GDSMapPoint.Line[] lines = new GDSMapPoint.Line[num];

		for( int i = 0 ; i < num ; ++i )
		{
			lines[i] = GetLine( _buttons[i], _buttons[i + 1] ); 
		}
		return lines;
	}

	/// ============================================================
	/// <summary>ポイントIDからプレイヤーの位置を移動</summary>
	/// <param name="_point_id"></param>
	/// ============================================================
	public void SetPlayerPos( string _point_id )
	{
		// A null or empty id does not move the player. It only re-centres the view on the marker's
		// current position.
		if( String.IsNullOrEmpty( _point_id ) )
		{
			if( m_move_player != null )
			{
				SetViewPos(
					m_move_player.transform.localPosition
					* m_MapScaller.NowScale,
					m_MapScaller.NowScale
				);
			}
		}
		else
		{
			string check_name = _point_id;

			// GameObject.Find looks up an active object by name anywhere in the scene. If no point
			// is found, nothing changes.
			GameObject obj = GameObject.Find( check_name );
			if( obj == null )
			{
				return;
			}

			// Moves the marker to the point's local position. Both share the map parent's
			// coordinate space.
			m_move_player.transform.localPosition
			= obj.transform.localPosition;

			// SetNowPoint must run first, because everything after it reads m_now_button. Setting
			// the target equal to the current point leaves no pending move, and the point is then
			// marked visited before the surrounding buttons, arrows and icons are refreshed.
			SetNowPoint( obj.GetComponent<FieldButton>() );
			m_target_button = m_now_button;
			SetPointVisited
			(
				m_now_button.name,
				true,
				true
			);
			UpdateAroundButton();
			UpdateArrowObject();
			UpdateMapIcon( true );
		}
	}

	/// ============================================================
	/// <summary>ポイントIDからプレイヤーの位置を移動</summary>
	/// <param name="_obj_id"></param>
	/// ============================================================
	public void SetPlayerPos( int _obj_id )
	{
		string pos_name = string.Empty;
		// A linear scan that takes the first entry with a matching network object id.
		foreach( PlayerPointInfo pos_info in m_player_pos_info.Values )
		{
			if( pos_info.m_net_obj_id == _obj_id )
			{
				pos_name = pos_info.m_name;
				break;
			}
		}

		GameObject obj = GameObject.Find( pos_name );
		if( obj == null )
		{
			return;
		}

		// From here on the steps match the string overload: move the marker, set the current and
		// target point, mark it visited, and refresh.
		m_move_player.transform.localPosition
		= obj.transform.localPosition;

		SetNowPoint( obj.GetComponent<FieldButton>() );
		m_target_button = m_now_button;
		SetPointVisited
		(
			m_now_button.name,
			true,
			true
		);
		UpdateAroundButton();
		UpdateArrowObject();
		UpdateMapIcon( true );
	}

	/// ============================================================
	/// <summary>プレイヤーの座標を取得</summary>
	/// <returns></returns>
	/// ============================================================
	public string GetPlayerPos()
	{
		// Returns an empty string when no current point is set.
		if( m_now_button == null )
		{
			return string.Empty;
		}
		return m_now_button.name;
	}

	/// ============================================================
	/// <summary>ポイントの状態を取得・設定</summary>
	/// ============================================================
	public PointState[] PointStateList
	{
		get
		{
			// The getter copies the table's values into a new array, so resizing or reordering
			// that array does not change the table. The element order follows the table's
			// enumeration.
			PointState[] states
			= new PointState[ m_point_state_table.Count ];

			if( states == null )
			{
				return null;
			}

			m_point_state_table.Values.CopyTo( states, 0 );

			return states;
		}
		set
		{
			// The setter always clears the table first, so passing null leaves it empty. Each
			// state is then added under its m_id.
			m_point_state_table.Clear();

			if( value == null )
			{
				return;
			}

			foreach( PointState state in value )
			{
				m_point_state_table.Add(state.m_id,state);
			}
		}
	}

	private string[] ConvertButtonsToRouteNames
	(
		FieldButton[] _buttons,
		int _idx
	)
	{
		if( _buttons == null )
		{
			return null;
		}
		if( _idx >= _buttons.Length - 1 )
		{
			return null;
		}

		int start_index = 0;

		var r = new string[_buttons.Length - start_index];
		if( r == null || r.Length == 0 )
		{
			return null;
		}
		for( int i = start_index ; i < _buttons.Length ; i++ )
		{
			r[i - start_index] = _buttons[i].name;
		}
		return r;
	}

	/// ============================================================
	/// <summary>Scene再開時の変数初期化</summary>
	/// ============================================================
	public void SceneStateSetup()
	{
		// Point states are refreshed before the view is re-centred on m_now_button. The start flag
		// stays false until SceneStateStart finishes.
		UpdatePointStateAll();
		ResetViewPos();

		m_is_start_scene_state = false;
	}

	/// ============================================================
	/// <summary>Scene再開時の変数初期化</summary>
	/// ============================================================
	public void SceneStateStart()
	{
		GameManager.EnableUIControl();

		// The control message is queued only when all three hold: the previous scene was not an
		// event, no lose talk is pending, and no auto destination is set (0).
		if(
			(
				PrevSceneIsNotEvent()
			)
			&&
			(
				!PlayDataManager.PlayerData.IsEnableLoseTalk
			)
			&&
			(
				PlayDataManager.PlayerData.AutoDestPoint == 0
			)
		)
		{
			FieldEvent.AddEvent
			(
				new FieldEventControlMessage( this )
			);
		}

		// Returning to camp opens the camp instead of the resume path. The flag is cleared
		// afterwards, so this happens only once.
		if( m_return_camp )
		{
			OnCampClick();
			m_return_camp = false;
		}
		else
		{
			// 再開メニューの処理
			Resume();

			if( m_is_start_fadein )
			{
				MenuFade.PlayFadeIn
				(
					false,
					MenuFade.FadeDepth.Bottom
				);
			}

			// If the quest has a point-visit update for the current point, the phase update is
			// queued with that point's CRC32, and any automatic movement stops.
			if(
				IsUpdateQuestEventButton
				(
					m_now_button.name,
					false
				)
			)
			{
				FieldEvent.AddEvent
				(
					new FieldEventUpdatePhase
					(
						GDSQuestConfig.PPS_TYPE.POINT_VISIT,
						CRC.CRC32( m_now_button.name )
					)
				);

				if( m_is_auto_moving )
				{
					// Clearing the saved destination and the local flag together stops automatic
					// movement in both the saved data and this screen.
					PlayDataManager.PlayerData.AutoDestPoint = 0;
					m_is_auto_moving = false;
				}
			}

			// Raises the shared static click interval to at least 0.11. A larger value already set
			// is kept.
			if( MenuCommonButton.s_prevent_send_message_span_click < 0.11f )
			{
				MenuCommonButton.s_prevent_send_message_span_click
				= 0.11f;
			}
		}

		// Set last, so the flag becomes true only after all the steps above have run.
		m_is_start_scene_state = true;
	}

	/// ============================================================
	/// <summary>画面遷移の処理</summary>
	/// <param name="_param"></param>
	/// ============================================================
	public void EndScene( object _param )
	{
		// The marker's ride type is saved to player data before the scene ends.
		PlayDataManager.PlayerData.RideType
		= m_move_player.RideObjectType;

		SceneManager.RequestEndScene( gameObject, _param );
		// Clears the disabled state for every submenu and field submenu mask listed here, so they
		// do not stay locked into the next scene.
		MenuStateCtrl.ResetMenuStateDisable(
			  MenuStateCtrl.MenuMask.SubMenuMain
			| MenuStateCtrl.MenuMask.SubMenuMyChara
			| MenuStateCtrl.MenuMask.SubMenuProp
			| MenuStateCtrl.MenuMask.SubMenuMake
			| MenuStateCtrl.MenuMask.SubMenuMyHome
			| MenuStateCtrl.MenuMask.SubMenuBack
			| MenuStateCtrl.MenuMask.SubMenuReturn
			| MenuStateCtrl.MenuMask.SubMenuMakePuzzle
			| MenuStateCtrl.MenuMask.FieldCamp
			| MenuStateCtrl.MenuMask.FieldMenuSubSearch
			| MenuStateCtrl.MenuMask.FieldMenuSubHeal
			| MenuStateCtrl.MenuMask.FieldMenuSubShop
			| MenuStateCtrl.MenuMask.FieldMenuSubTicket
			| MenuStateCtrl.MenuMask.FieldMenuSubBanner
		);
		// Input is locked and every queued field event is deleted before the end flag is set.
		GameManager.DisableUIControl();

		FieldEvent.DeleteEventAll( true );

		m_is_end_scene = true;
	}

	/// ============================================================
	/// <summary>EventCheck で"処理中"ステータスにしたものを戻す</summary>
	/// ============================================================
	private void Resume()
	{
		// The route is hidden whenever a saved previous route exists, and its moving-route maximum
		// alpha is then zero.
		IsHideRoute = IsResumeMenuShow();
		if( IsHideRoute )
		{
			m_move_max_alpha = 0.0f;
		}

		// Quest result and quest clear are queued first. The unlock message follows only when one
		// is reserved, and CheckResumeMenu may then add the resume event.
		FieldEvent.AddEvent( new FieldEventQuestResult() );
		FieldEvent.AddEvent( new FieldEventQuestClear() );

		if( PlayDataManager.FlagStatus.IsReservedUnlockMessage() )
		{
			FieldEvent.AddEvent( new FieldEventUnlock() );
		}

		CheckResumeMenu();
	}

	/// ============================================================
	/// <summary>再開メニュー表示</summary>
	/// ============================================================
	private void CheckResumeMenu()
	{
		if( IsResumeMenuShow() )
		{
			List<FieldButton> buttons = new List< FieldButton >();

			// Rebuilds the route from the saved point names. Null buttons are skipped, so the
			// drawn route can be shorter than the saved one.
			foreach( string name in m_save_prev_route )
			{
				FieldButton button = m_button_hash_list[ name ];
				if( button != null )
				{
					buttons.Add( button );
				}
			}

			// Draws the saved route, disables the field menu so the map cannot be used, and hands
			// the menu, tween and stamina window to FieldEventResume.
			CreateRouteLineObject( buttons.ToArray() );

			// マップのコントロールをOFFに
			MenuStateCtrl.SetMenuStateDisable(
				MenuStateCtrl.MenuMask.FieldMenu
			);

			// フィールド移動後の処理を登録
			FieldEvent.AddEvent
			(
				new FieldEventResume
				(
					this,
					m_FieldMenu,
					m_TweenRoadAlpha,
					m_stamina_window
				)
			);
		}
		else
		{
			// With no saved route, the player marker's rotation is reset to identity.
			m_move_player.Rotation = Quaternion.identity;
		}
	}

	/// ============================================================
	/// <summary>再開メニュー判定</summary>
	/// ============================================================
	private bool IsResumeMenuShow()
	{
		// A null or empty saved route means there is no resume menu.
		return ( m_save_prev_route != null && m_save_prev_route.Length > 0 );
	}

	// ================================================================
	#region ルート情報
	// ================================================================

	/// ============================================================
	/// <summary>ルートの接続判定</summary>
	/// <param name="_key1"></param>
	/// <param name="_key2"></param>
	/// <returns></returns>
	/// ============================================================
	private bool RouteCheckConnect
	(
		string _key1,
		string _key2,
		out float _cost
	)
	{
		// _cost stays -1 on every false return. It is set to the line's length only when both
		// points and a line between them exist.
		_cost = -1.0f;

		GDSMapPoint.Point point1
		= m_map_point.SearchPoint( _key1 );
		if( point1 == null )
		{
			return false;
		}

		GDSMapPoint.Point point2
		= m_map_point.SearchPoint( _key2 );
		if( point2 == null )
		{
			return false;
		}

		GDSMapPoint.Line line
		= m_map_point.SearchLine( point1, point2 );
		if( line == null )
		{
			return false;
		}

		_cost = line.Length;

		return true;
	}

	/// ============================================================
	/// <summary>ルートの有効判定</summary>
	/// <param name="_key"></param>
	/// <returns></returns>
	/// ============================================================
	private bool RouteCheckEnable( string _key )
	{
		// A button showing a lock sprite is sealed and fails at once. After that, the place's map
		// must be open. A place whose map base is not found is treated as enabled.
		FieldButton button = m_button_hash_list[ _key ];

		// 封印チェック
		if( button.LockSprite != null )
		{
			return false;
		}

		// マップ開放チェック
		uint map_id
		= m_field_config.GetPlaceMapID( _key );
		GDSMapConfig.MapBase map_base
		= m_map_config.SearchMapBase( map_id );
		if( map_base != null )
		{
			if( !map_base.IsOpen() )
			{
				return false;
			}
		}

		return true;
	}

	#endregion

	/// ============================================================
	/// <summary>マップの生成</summary>
	/// ============================================================
	private void BuildMap()
	{
		//現在のボタンデータ、ピンデータ削除
		FieldButton[] buttons
		= m_MapObjectNull.GetComponentsInChildren<FieldButton>();
		// DestroyImmediate removes the old objects at once. New buttons with the same names are
		// then not confused with old ones by GameObject.Find later in this method.
		for( int i = 0 ; i < buttons.Length ; ++i )
		{
			GameObject.DestroyImmediate( buttons[i].gameObject );
		}
		FieldIcon[] icons
		= m_MapObjectNull.GetComponentsInChildren<FieldIcon>();
		for( int i = 0 ; i < icons.Length ; ++i )
		{
			GameObject.DestroyImmediate( icons[i].gameObject );
		}

		FieldItemIcon[] item_icons
		= m_MapItemObjectNull.GetComponentsInChildren<FieldItemIcon>();
		for( int i = 0 ; i < item_icons.Length ; ++i )
		{
			GameObject.DestroyImmediate( item_icons[i].gameObject );
		}

		// アタッチボタン使用状態のリセット
		FieldButton.ResetButtonAlpha();

		//ダンジョン配置ボタン生成
		GDSMapPoint.Point[] pointlist
		= m_map_point.PointList;

		// One button is made for each map point that also has a field config point. Map points
		// without one are skipped.
		foreach( GDSMapPoint.Point one_point in pointlist )
		{
			GDSFieldConfig.Point one_field_point
			= GameDataManager.FieldConfig
			  .SearchPoint( one_point.m_name_hash );
			if( one_field_point == null )
			{
				continue;
			}

			FieldButton.Attribute attr
			= FieldButton.Attribute.Normal;

			// Each lock entry reads its local bit flag by CRC. If any entry has lock_type 100 with
			// the flag not set, the button becomes Barrier, and no later entry turns it back to
			// Normal.
			for
			(
				int i = 0 ;
				i < one_field_point.lock_local_bit_crc.Length ;
				++i
			)
			{
				bool check
				= !PlayDataManager.FlagStatus
				   .GetLocalBitFlagByCRC
				   (
					   one_field_point.lock_local_bit_crc[i],
					   true
				   );
				if(
					(
						one_field_point.lock_type[i] == 100
					)
					&&
					(
						check
					)
				)
				{
				  attr = FieldButton.Attribute.Barrier;
				}
			}

			CreateButton
			(
				m_MapObjectNull,
				one_point.m_name,
				one_point.m_pos,
				attr
			);
		}

		List< FieldMapIcon > mapb_icons
		= new List<FieldMapIcon>();

		// マップのマップオブジェクト表示
		foreach( GDSFieldConfig.Point point in GameDataManager.FieldConfig.PointList )
		{
			GDSFieldConfig.Place place
			= GameDataManager.FieldConfig.SearchPlace( point.id );
			if(
				place == null
				|| place.map_id == 0
				|| string.IsNullOrEmpty( place.map_icon_name )
			)
			{
				continue;
			}

			string icon_name = place.map_icon_name;

			// The icon's y is negated to turn the config's downward y into the map's upward y.
			GameObject go
			= CreateMapIcon
			(
				m_MapIconNull,
				point.id,
				new Vector3( place.map_icon_pos.x, - place.map_icon_pos.y ),
				place.map_icon_size,
				icon_name
			);
			// CreateMapIcon always adds a FieldMapIcon, so this GetComponent finds one.
			mapb_icons.Add( go.GetComponent<FieldMapIcon>() );
		}

		m_map_icon_list
		= mapb_icons.ToArray();

		// フィールド開始点
		m_StartNull
		= GameObject.Find( "pf01_0010" );

		// The quest status change flag is reset each time the map is built.
		PlayDataManager.IsQuestStatusChangeMenu = false;

		// フィールド進行中クエストの目的地情報取得
		PlayDataManager.QuestDestinationInfo client_quest_info
		= PlayDataManager.CurrentQuestDestInfo( true );

		// フィールドネームプレート生成
		m_name_plate_hash_list
		= new Dictionary<string, FieldNamePlate>();

		// A name plate needs three things: a place, a map point and a map base. Points missing any
		// of them are skipped.
		foreach( GDSFieldConfig.Point point in m_field_config.PointList )
		{
			// フィールド情報からフィールド名を取得
			GDSFieldConfig.Place place
			= m_field_config.SearchPlace( point.id );
			if( place == null )
			{
				continue;
			}

			// マップ配置情報からマップボタン座標を取得
			GDSMapPoint.Point map_point
			= m_map_point.SearchPoint( point.id );
			if( map_point == null )
			{
				continue;
			}

			GDSMapConfig.MapBase map_config
			= GameDataManager.MapConfig
			  .SearchMapBase( place.map_id );
			if( map_config == null )
			{
				continue;
			}

			GameObject name_obj
			= CreateNamePlate
			(
				map_point.m_name,
				place,
				map_config.GetName(),
				map_point.m_pos,
				place.name_offset,
				client_quest_info
			);

			// ネームオブジェクト生成のステータスを見て通知もお気に入り表示も無い場合は生成自体を行っていない
			if( name_obj == null )
			{
				continue;
			}

			var name_plate = name_obj.GetComponent<FieldNamePlate>();
			// Plates are keyed by the name of the GameObject that CreateNamePlate returns.
			m_name_plate_hash_list.Add
			(
				name_plate.name,
				name_plate
			);
		}

		//マップのフィールドオブジェクト表示
		m_field_obj_info
		= new Dictionary<uint, FieldObjectInfo>();

		List< FieldMapIcon > map_obj_icons
		= new List<FieldMapIcon>();

		List< FieldNpcIcon > npc_icons
		= new List<FieldNpcIcon>();

		GDSFieldConfig.FieldObject[] field_objects
		= GameDataManager.FieldConfig.ObjectList;

		// Null entries and objects whose open condition fails are skipped. CreateFieldObjectInfo
		// appends any icons it creates to the two lists passed by ref.
		foreach( GDSFieldConfig.FieldObject field_object in field_objects )
		{
			if( field_object == null )
			{
				continue;
			}

			if( !field_object.GetOpenCond() )
			{
				continue;
			}

			FieldObjectInfo obj_info
			= CreateFieldObjectInfo
			(
				field_object,
				client_quest_info,
				ref map_obj_icons,
				ref npc_icons
			);

			// Each field object's info is stored under its id.
			m_field_obj_info.Add( field_object.id, obj_info ); 
		}

		// フィールドオブジェクトアイコン配列の取得
		m_map_obj_icon_list
		= map_obj_icons.ToArray();

		// フィールドオブジェクトネームプレート配列の取得
		m_field_npc_icons
		= npc_icons.ToArray();

		// ネームプレートデータの配列取得
		m_field_name_plates
		= new FieldNamePlate[m_name_plate_hash_list.Count];
		// The plate array follows the enumeration order of m_name_plate_hash_list.
		m_name_plate_hash_list.Values
		.CopyTo( m_field_name_plates, 0 );
	}
	
	/// ============================================================
	/// <summary>ボタン生成</summary>
	/// <param name="_parent_object"></param>
	/// <param name="_name"></param>
	/// <param name="_pos"></param>
	/// <returns></returns>
	/// ============================================================
	private GameObject CreateButton(
		GameObject _parent_object,
		string _name,
		Vector3 _pos,
		FieldButton.Attribute _attr
	)
	{
		// Every point button gets this fixed collider size, whatever its sprite.
		Vector3 balloon_sprite_size
		= new Vector3( 69f, 69f, 0.0f );

		GameObject obj
		= MenuLayoutParts.CreateChild
		  (
			  _name,
			  _parent_object,
			  _parent_object.layer
		  );
		if( obj == null )
		{
			return null;
		}

		// The button is placed at the map point and scaled by m_ButtonScale on x and y only.
		obj.transform.localPosition = _pos;
		obj.transform.localScale
		= new Vector3( m_ButtonScale, m_ButtonScale, 1.0f);

		GameObject m_obj_sprite
		= CreateImageObject<UISprite>
		  (
			  obj,
			  "ButtonM",
			  m_FieldAtlas,
			  "fld_point1"
		  );
		if( m_obj_sprite != null )
		{
			// The main sprite is tagged only when it was created.
			m_obj_sprite.tag = "FieldButtonM";
		}

		// ガイドカーソル用ボタン
		GameObject s_root
		= MenuLayoutParts.CreateChild
		  (
			  "ButtonS",
			  obj,
			  obj.layer
		  );

		// The guide cursor child is tagged, scaled and offset separately from the main sprite. The
		// offset's y is negated like the other layout values.
		s_root.tag = "FieldButtonS";

		s_root.transform.localScale
		= new Vector3
		  (
			m_ButtonSScale,
			m_ButtonSScale,
			1.0f
		  );

		s_root.transform.localPosition
		= new Vector3
		  (
			m_ButtonSOffset.x,
			-m_ButtonSOffset.y
		  );

		//ガイドカーソル用ボタン描画
		string spr_name = "btn_fld_point1";
		// Barrier points use a different sprite. The same sprite name is used for all four button
		// states, so pressing does not change the look.
		if( _attr == FieldButton.Attribute.Barrier )
		{
			spr_name = "fld_magic";
		}

		GameObject s_spr = CreateImageObject<UISprite>
		(
			s_root,
			_name + "_spr",
			m_FieldAtlas,
			spr_name
		);

		// ボタンの設定
		UIImageButton s_button
		= s_root.AddComponent<UIImageButton>();

		MenuCommonButton s_common
		= s_root.AddComponent<MenuCommonButton>();

		// Set to true on the guide-cursor button.
		s_common.IgnoreExlucdeClick = true;

		s_root.AddComponent<MenuCommonObject>();

		s_button.enabled = true;
		s_button.target = s_spr.GetComponent<UISprite>();
		s_button.normalSprite   = spr_name;
		s_button.hoverSprite    = spr_name;
		s_button.pressedSprite  = spr_name;
		s_button.disabledSprite = spr_name;

		s_common.enabled = true;
		// Clicks are sent to OnMapIconButtonClick on this screen's GameObject. Press and drag have
		// no handler.
		s_common.Object = gameObject;
		s_common.MethodName = "OnMapIconButtonClick";
		s_common.PressMethodName = string.Empty;
		s_common.DragMethodName = string.Empty;
		s_common.IsControlLock = false;
		s_common.IsButtonLock = false;
		s_common.PushOffset = Vector2.zero;

		FieldButton field_button
		= obj.AddComponent<FieldButton>();
		// The FieldButton component goes on the root object, while the click handling sits on the
		// ButtonS child.
		field_button.ColliderSize = balloon_sprite_size;
		field_button.MaxBrightAlpha = 0f;
		field_button.Attr = _attr;

		return obj;
	}

	/// ============================================================
	/// <summary>マップアイコン生成</summary>
	/// <param name="_parent"></param>
	/// <param name="_point_id"></param>
	/// <param name="_pos"></param>
	/// <param name="_size"></param>
	/// <param name="_sprite_name"></param>
	/// <returns></returns>
	/// ============================================================
	private GameObject CreateMapIcon( 
		GameObject _parent,
		string _point_id,
		Vector3 _pos,
		Vector3 _size,
		string _sprite_name
	)
	{
		// Sprites get a fixed scale of 72 on x and y, whatever the icon size.
		Vector3 sprite_scale = new Vector3( 72.0f, 72.0f, 1.0f );

		GameObject map_object
		= MenuLayoutParts.CreateChild
		  (
			  "icn_" + _point_id,
			  _parent,
			  _parent.layer
		  );
		MenuLayoutParts.CreateButton
		(
			map_object,
			map_object.layer,
			m_MapIconAtlas,
			_sprite_name,
			_sprite_name,
			1,
			null,
			gameObject
		);
		// The image button is removed, so MenuCommonButton handles clicks and the sprite no longer
		// swaps.
		GameObject.Destroy( map_object.GetComponent<UIImageButton>() );

		MenuCommonButton common
		= map_object.GetComponent<MenuCommonButton>();
		common.MethodName       = "OnMapIconClick";
		common.PressMethodName  = "OnMapIconPress";
		common.DragMethodName   = "OnMapIconDrag";
		common.MenuMask
		= new[] { MenuStateCtrl.MenuMask.FieldPoint };
		common.EventType        = MenuStatusEvent.EventType.Ctrl;

		UISprite sprite = map_object.GetComponentInChildren<UISprite>();
		sprite.pivot = UIWidget.Pivot.Center;
		// The sprite is centred at (w/2, -0.375h), and the collider below uses the same centre
		// with the full size. For example, a size of (100, 80) puts both at (50, -30).
		sprite.transform.localPosition
		= new Vector3( _size.x * 0.5f, - ( _size.y * 0.75f ) * 0.5f, 1.0f );
		sprite.transform.localScale = sprite_scale;

		BoxCollider box = map_object.collider as BoxCollider;
		box.center = new Vector3( _size.x * 0.5f, - ( _size.y * 0.5f ) * 0.75f, 0.0f );
		box.size = _size;

		// Layout y is scaled by 0.75 to match the flattened icon placement. For example, (200,
		// -400) becomes (200, -300).
		map_object.transform.localPosition
		= Vector3.Scale( _pos, new Vector3( 1.0f, 0.75f, 1.0f ) );

		FieldMapIcon fmi = map_object.AddComponent< FieldMapIcon >();
		// The icon keeps the point id for use by its click handlers.
		fmi.Id = _point_id;

		return map_object;
	}

	/// ============================================================
	/// <summary>マップオブジェクトアイコン生成</summary>
	/// <param name="_parent"></param>
	/// <param name="_obj_id"></param>
	/// <param name="_point_id"></param>
	/// <param name="_pos"></param>
	/// <param name="_size"></param>
	/// <param name="_sprite_name"></param>
	/// <returns></returns>
	/// ============================================================
	private GameObject CreateMapObjIcon
	(
		GameObject _parent,
		uint _obj_id,
		string _point_id,
		Vector3 _pos,
		Vector3 _size,
		string _sprite_name
	)
	{
		var sprite_scale = new Vector3( 72.0f, 72.0f, 1.0f );

		GameObject map_object
		= MenuLayoutParts.CreateChild
		  (
			  "obj_icn_" + _obj_id,
			  _parent,
			  _parent.layer
		  );
		// Looks for the sprite in the stone atlas first and falls back to the map icon atlas.
		UIAtlas atlas
		=
		(
			m_StoneAtlas.GetSprite( _sprite_name ) != null
		)
		? m_StoneAtlas
		: m_MapIconAtlas;
		MenuLayoutParts.CreateButton
		(
				map_object,
				map_object.layer,
				atlas,
				_sprite_name,
				_sprite_name,
				1,
				null,
				this.gameObject
		);
		GameObject.Destroy( map_object.GetComponent<UIImageButton>() );

		var common
		= map_object.GetComponent<MenuCommonButton>();
		common.MethodName = "OnMapIconClick";
		common.PressMethodName = "OnMapIconPress";
		common.DragMethodName = "OnMapIconDrag";
		common.MenuMask
		= new [] { MenuStateCtrl.MenuMask.FieldPoint };
		common.EventType = MenuStatusEvent.EventType.Ctrl;

		var sprite = map_object.GetComponentInChildren<UISprite>();
		sprite.pivot = UIWidget.Pivot.Center;
		sprite.transform.localPosition
		= new Vector3( _size.x * 0.5f, - ( _size.y * 0.75f ) * 0.5f, 1.0f );
		sprite.transform.localScale = sprite_scale;

		var box = map_object.collider as BoxCollider;
		box.center
		= new Vector3
		  (
			  _size.x * 0.5f,
			  - ( _size.y * 0.5f ) * 0.75f, 0.0f
		  );
		box.size = _size;

		// Uses the same 0.75 y scaling as CreateMapIcon, so object icons line up with place icons.
		map_object.transform.localPosition
		= Vector3.Scale( _pos, new Vector3( 1.0f, 0.75f, 1.0f ) );

		var fmi
		= map_object.AddComponent< FieldMapIcon >();
		// The point id, not the object id, is stored. The object id appears only in the GameObject
		// name.
		fmi.Id = _point_id;

		return map_object;
	}

	#endregion
}
