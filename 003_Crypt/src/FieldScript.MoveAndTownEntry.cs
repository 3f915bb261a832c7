/*
 * Moves the field character along map lines, steers the camera, and handles entering towns, spots
 * and dungeons. Route coordinates are built per line and smoothed with a spline. Arrows and
 * "around" flags mark the lines and buttons that touch the current point. The movement coroutine
 * drives m_move_player frame by frame, follows it with the camera, and signals completion through
 * m_is_move_end and m_is_moving. Town entry asks for confirmation, reports the visit, then fades
 * out and ends the scene; otherwise it restores the menus and cancels or continues the move.
 * m_now_button.name is the current point ID and serves as a lookup key throughout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class FieldScript : MenuManagerBase {

	//! ラインごとの座標配列を生成
	Vector2[][] CreateLineArray( GDSMapPoint.Line[] _lines, GDSMapPoint.Point _from )
	{
		// Lines are walked in order, and cur_pnt advances to the point each line leads to, so the
		// next line is ordered from where the previous one ended.
		int					line_num	= _lines.Length;
		Vector2[][]			line_array	= new Vector2[line_num][];
		GDSMapPoint.Point	cur_pnt		= _from;
		for( int i = 0; i < line_num; i++ )
		{
			GDSMapPoint.Line line	= _lines[i];
			// Each line has room for its two connect points plus every route point; for example, 3
			// route points give 5 entries before interpolation.
			line_array[i]			= new Vector2[ line.m_route_points.Length + 2 ];
			line_array[i][0]		= line.m_connect_points[0].m_pos;

			// Ends excluded, the relay count drives GetPointIndex, which reads the line's point at
			// index j+1 counted from cur_pnt's side.
			int route_num			= line.PointNum - 2;
			if( _from != null )
			{
				// 出発点からの向きで中継点を並べる
				for( int j = 0; j < route_num; j++ )
				{
					line_array[i][j+1]	= line.GetPointIndex( cur_pnt, j+1 );
				}
			}
			else
			{
				// With no start point, route points are copied in their stored order.
				for( int j = 0; j < line.m_route_points.Length; j++ )
				{
					line_array[i][j+1]	= line.m_route_points[j].m_pos;
				}
			}

			line_array[i][ line_array[i].Length-1 ]	= line.m_connect_points[1].m_pos;
			// The raw points are replaced by the subdivided curve that Spline.Interpolate returns
			// for m_RoadDivision, so the final array length comes from that call.
			line_array[i]	= Spline.Interpolate( line_array[i], m_RoadDivision );
			// GetConnectTarget yields the point this line reaches from cur_pnt; it becomes the
			// start for the next line.
			cur_pnt			= line.GetConnectTarget( cur_pnt );
		}

		return line_array;
	}

	//! 分岐マージンの更新
	void UpdateArrowObject()
	{
	}

	//! 分岐マージンを集めたオブジェクト生成・配置
	void CreateArrowObject()
	{
		// 32 is the fallback spacing when btn_fld_point1 is missing from the atlas; otherwise that
		// sprite's outer width sets how far each arrow sits from the current button.
		float	width	= 32;
		var	atlas = m_FieldAtlas.GetSprite("btn_fld_point1");
		if(atlas != null)
		{
			width = atlas.outer.width;
		}

		List<UISprite>	new_obj_list	= new List<UISprite>();

		// とりあえずオブジェクトの要素へアクセスするため、フィールドにあるすべてのポイントから検索
		GDSMapPoint.Point pnt_now		= m_map_point.SearchPoint( m_now_button.name ); //!< 現在地ポイント
		// One arrow parent is made for each line touching the current point (non-null
		// GetConnectTarget), so a point with three lines gets three arrows.
		foreach( GDSMapPoint.Line line in m_map_point.LineList )
		{
			if( line.GetConnectTarget( pnt_now ) != null )
			{
				// 中継ライン存在
				GameObject parent_obj = new GameObject( "ArrowParent" );
				if( parent_obj == null )
				{
					return;
				}

				parent_obj.transform.parent	= m_ArrowObjectNull.transform;
				parent_obj.layer			= m_ArrowObjectNull.layer;

				// The point at index PointNum-1, counted from pnt_now, gives the heading for this
				// arrow.
				Vector2 next_pnt_plus			= line.GetPointIndex( pnt_now, line.PointNum-1 );	//!< それっぽい位置座標（どう向いてるかポイント）

				Vector2 arrow_base_pos			= pnt_now.m_pos;			//!< 現在地のポジション
				Vector2 arrow_edge_pos			= next_pnt_plus;			//!< 方向のポジション

				// 中継座標同士でどのぐらい差があるか？
				Vector2 dir_vec = (arrow_edge_pos - arrow_base_pos).normalized;

				// Vector2.Angle only returns 0 to 180, so the sign of dir_vec.y picks the
				// half-turn. Up (0,1) gives 90, and offset_y -1 turns it into 270. Down (0,-1)
				// stays 90, right is 180 and left is 0.
				float offset_y	= -dir_vec.y;

				float arrow_angle	= Vector2.Angle( -Vector2.right, dir_vec );	//!< 矢印オブジェクトが回転する角度
				if( offset_y < 0.0f )
				{
					arrow_angle = 360.0f - arrow_angle;
				}

				Vector3	pos_offset	= dir_vec;								//!< 表示位置コントロール用
				Vector3	rot_offset	= new Vector3( 0, 0, arrow_angle );		//!< 矢印に対するRotOffset
				Vector3	scl_offset	= Vector3.one;

				// -135度 ～ -315度 ( 135度 ～ 315度 ) を反転対象にします
				if( arrow_angle >= 135.0f && arrow_angle < 315.0f )
				{
					// 回転させて色々向きが狂うので反転対象の時は逆補正
					scl_offset.x = -scl_offset.x;
					rot_offset.z += 180.0f;
				}

				
				// World position snaps to the button first. The local position is then pushed out
				// by width along dir_vec plus the arrow root's own local offset; for example,
				// width 32 and dir (0,1) move it 32 units up.
				parent_obj.transform.position		= m_now_button.transform.position;
				parent_obj.transform.localPosition	+= ((width) * pos_offset) + m_ArrowObjectNull.transform.localPosition;
				parent_obj.transform.localRotation	= Quaternion.Euler( rot_offset );
				parent_obj.transform.localScale		= scl_offset;

				// シャドー生成
				GameObject shadow_obj = this.CreateImageObject<UISprite>( parent_obj, "Shadow", m_FieldAtlas, SPRITE_ARROW_SHADOW );
				if( shadow_obj )
				{
					UISprite shadow_spr = shadow_obj.GetComponent<UISprite>();
					if( shadow_spr )
					{
						shadow_spr.depth = ARROW_DEPTH;
					}

					// Setting a Unity parent keeps world position. Adding (5,-5) while under the
					// unrotated root therefore keeps the shadow offset out of the arrow's rotation
					// and mirroring before it moves back under parent_obj.
					shadow_obj.transform.parent			= m_ArrowObjectNull.transform;
					shadow_obj.transform.localPosition	+= new Vector3( 5, -5, 0 );
					shadow_obj.transform.parent			= parent_obj.transform;

					new_obj_list.Add( shadow_obj.GetComponent<UISprite>() );
				}

				// メイン生成
				GameObject obj = this.CreateImageObject<UISprite>( parent_obj, "Arrow", m_FieldAtlas, SPRITE_ARROW );
				if( obj )
				{
					UISprite sprite = obj.GetComponent<UISprite>();
					if( sprite )
					{
						// One depth above the shadow so the arrow draws over it.
						sprite.depth = (ARROW_DEPTH+1);
					}

					new_obj_list.Add( obj.GetComponent<UISprite>() );
				}
			}
		}

		// Shadow then arrow sprite are stored per line in creation order, so two entries per line
		// when both sprites are created.
		m_arrow_sprites = new_obj_list.ToArray();
	}

	//! 分岐マージンの削除
	void DeleteArrowObject()
	{
		if( !m_ArrowObjectNull )
		{
			return;
		}

		// Unity's Destroy takes effect at frame end, so childCount stays fixed during this loop
		// and each child is visited.
		for( int i = 0; i < m_ArrowObjectNull.transform.childCount; i++ )
		{
			Transform child = m_ArrowObjectNull.transform.GetChild( i );
			if( child )
			{
				Destroy( child.gameObject );
			}
		}

		m_arrow_sprites = null;
	}

	//! 現在位置ポイントへ行ける分岐路は開ける
	void UpdateAroundButton()
	{
		// All flags are cleared first so only the current point and its direct neighbours end up
		// marked.
		foreach( var item in m_field_buttons )
		{
			item.IsAround	= false;
		}

		GDSMapPoint.Point pnt_now		= m_map_point.SearchPoint( m_now_button.name ); //!< 現在地ポイント
		foreach( GDSMapPoint.Line line in m_map_point.LineList )
		{
			var connect_pnt = line.GetConnectTarget( pnt_now );
			if( connect_pnt != null )
			{
				// Buttons are looked up by the connected point's name; entries that come back null
				// are skipped.
				var btn = m_button_hash_list[ connect_pnt.m_name ];
				if( btn != null )
				{
					btn.IsAround	= true;
				}
			}
		}

		if( m_now_button != null )
		{
			m_now_button.IsAround	= true;
		}
	}

	//! 現在地ポイントにフィールドプレイヤーが有れば移動させ、無ければ戻して行く
	void UpdateFieldPlayer()
	{
		if( m_player_hash_list == null )
		{
			return;
		}

		// Players on other points return to their own buttons; the one on the current point, if
		// still standing on the button, is moved aside.
		foreach( FieldPlayerData player in m_player_hash_list.Values )
		{
			if( player == null )
			{
				continue;
			}

			if( player.name != m_now_button.name )
			{
				player.ReturnButton();
			}
			else
			{
				// 現在位置に居る
				if( player.IsOnButton )
				{
					// Rotating Vector3.right by 90 degrees about z gives (0,1,0), so put_pos is 50
					// units straight above the button.
					var offset_vec	= Quaternion.AngleAxis( 90, Vector3.forward ) * Vector3.right;
					var put_pos		= m_now_button.transform.localPosition + offset_vec.normalized * 50;

					player.SetMove( put_pos );
				}
			}
		}
	}

	//! 現在地ポイントに魔王一団が有れば退かす
	void UpdateGrandBoss()
	{
		if( m_map_monster )
		{
			if( m_map_monster.IsSetup && m_move_player != null )
			{
				// Squared distance lets the 10*10 test compare against 10 units without a square
				// root.
				float diff = ( m_map_monster.transform.localPosition - m_move_player.transform.localPosition ).sqrMagnitude;

				if( m_map_monster.name != m_now_button.name )
				{
					m_map_monster.MoveReturnButton();
				}
				else
				{
					if( m_map_monster.IsOnButton && diff <= 10*10 )
					{
						// 135 degrees is the up-left diagonal. The distance scales with
						// CharaWidth; for example, CharaWidth 0.41 gives 55*(0.5/0.5) = 55 units.
						var offset_vec	= Quaternion.AngleAxis( 135, Vector3.forward ) * Vector3.right;
						var put_pos		= m_now_button.transform.localPosition + offset_vec.normalized * ( 55 * (( m_map_monster.CharaWidth + 0.09f ) / 0.5f ));

						m_map_monster.MoveLeaveButton( put_pos );
					}
				}
			}
		}
	}
	
	//! キャラ移動・アニメーション
	IEnumerator MoveAnimetion( GameObject _obj, Vector3[] _points, FieldButton[] _route_buttons, int _move_cnt, int _move_num, bool _is_event, bool _is_move_last, PlaceEventType _event_type, bool _is_rsv_cancel )
	{
		bool is_event_or_last		= ( _is_event || _is_move_last );

		// Route points are resampled by m_StepLength before being handed to Move.
		Vector3[]	conv_points		= ConvertPointList( _points, m_StepLength );
		// カメラがキャラ位置へ追従するかどうか
		bool		is_camera_lerp	= true;
		// A drag in an earlier segment leaves m_is_lerp_cansel set, so later segments start
		// without camera follow.
		if( m_is_lerp_cansel )
		{
			is_camera_lerp = false;
		}
		float lerp_cansel_time = 0.0f;

		UIDraggablePanel draggable	= m_MapScaller.gameObject.GetComponent<UIDraggablePanel>();		// カメラのPositionコントロール前提
		bool			 is_first	= true;

		// True only for the final segment; for example, _move_cnt 2 with _move_num 3.
		bool			is_move_last	= ( _move_cnt >= ( _move_num - 1 ));
		bool			is_canseled		= false;

		m_move_player.Move( conv_points, is_move_last, is_event_or_last );

		// is_canseled makes this run at most once per call, whether triggered by the skip flag
		// mid-move or by _is_rsv_cancel afterwards. It also resets m_target_button to the current
		// button.
		System.Action on_cancel = () => {
			m_move_player.IsMoveCut	= m_is_move_cansel;
			SetVisibleMovePoint( false );
			if( m_road_line_obj != null )
			{
				RoadFadeOut( m_road_line_obj );
				m_road_line_obj	= null;
			}

			foreach( FieldButton pnt in _route_buttons )
			{
				pnt.MaxBrightAlpha = 0.0f;
			}

			is_canseled		= true;
			m_target_button	= m_now_button;
		};

		while( m_move_player.IsMoving )
		{
			// Dragging the map stops follow for this segment and for later ones through
			// m_is_lerp_cansel.
			if( m_is_map_drag )
			{
				is_camera_lerp			= false;
				m_is_lerp_cansel		= true;
			}

			// 移動スキップが有効になった瞬間に即座に移動のモーションをキャンセルする
			if( m_is_move_cansel && !is_canseled )
			{
				on_cancel();
			}

			// While following, drag momentum and the SpringPanel are switched off so only
			// CameraLerp positions the view.
			if( is_camera_lerp )
			{
				// プレイヤー移動中
				draggable.dragEffect		= UIDraggablePanel.DragEffect.None;
				SpringPanel	spring			= m_MapScaller.gameObject.GetComponent<SpringPanel>();
				if( spring != null )
				{
					spring.enabled = false;
				}
			}
			else
			{
				draggable.dragEffect		= UIDraggablePanel.DragEffect.MomentumAndSpring;
			}

			if( is_camera_lerp )
			{
				CameraLerp( m_move_player.transform.position );
				lerp_cansel_time			= 0.0f;
			}
			else
			{
				// The timer counts only undragged time while follow is off, and restarts whenever
				// the user drags.
				if( m_is_map_drag == true )
					lerp_cansel_time = 0.0f;
				else
					lerp_cansel_time += Time.deltaTime;
			}

			// After m_CameraLerpCanselTime idle seconds, follow resumes if the character is inside
			// the play rectangle. Otherwise automatic resumption is switched off.
			if( m_is_camera_cansel_enable && lerp_cansel_time >= m_CameraLerpCanselTime )
			{
				if( IsCheckCharaInScreen() )
				{
					is_camera_lerp		= true;
					m_is_lerp_cansel	= false;
				}
				else
				{
					print( "Camera Lerp Cansel" );
					m_is_camera_cansel_enable	= false;
				}
			}

			// Runs once at the halfway step; for example, step 5 of StepMax 10.
			if( is_first && m_move_player.StepCount >= m_move_player.StepMax / 2 )
			{
				// 最後の移動の中間時点
				if( is_move_last )
				{
					// 移動完了のポイントは切り替える
					SetVisibleMovePoint( false );
				}

				// 外周ボタンの解除
				UpdateAroundButton();

				is_first	= false;
			}

			yield return null;
		}

		if( _is_rsv_cancel && !is_canseled )
		{
			on_cancel();
		}

		draggable.dragEffect		= UIDraggablePanel.DragEffect.MomentumAndSpring;
		
		// Only an event stop, the last segment, or a cut move finishes movement here. Intermediate
		// segments leave m_is_moving untouched.
		if( is_event_or_last || m_move_player.IsMoveCut )
		{
			if( _event_type != PlaceEventType.BattleEncount )
			{
				// 移動完了キャラクター演出
				SoundUtil.PlaySE( "se_fld_move_end" );
				m_move_player.PlayRotationCenter();
			}

			SetVisibleMovePoint( false );
			if( m_road_line_obj != null )
			{
				if( is_move_last )
				{
					RoadFadeOut( m_road_line_obj );
					m_road_line_obj	= null;
				}
			}

			m_save_prev_route	= null;
			m_save_prev_route_idx	= -1;
			this.IsHideRoute	= false;
			m_is_move_end		= true;
			m_is_moving			= false;
		}
	}

	//! キャラクタ背景位置のディスプレイ内判定
	bool IsCheckCharaInScreen()
	{
		// Screen pixels are converted to UI units, then y is flipped to count from the top. For
		// example, pixel x 540 on a 1080-wide screen with UI width 640 gives 320.
		// m_CameraDragPlaySize holds min x,y in x,y and max x,y in z,w.
		Vector3	cast_pos	= m_FrontCamera.WorldToScreenPoint( m_move_player.transform.position );
		Vector2 pos_rate	= new Vector2( cast_pos.x / Screen.width, cast_pos.y / Screen.height );
		Vector2 now_pos		= Vector2.Scale( pos_rate, Common.UI.ScreenSize );
		now_pos.y			= -( now_pos.y - Common.UI.ScreenSize.y );

		if( now_pos.x >= m_CameraDragPlaySize.x && now_pos.y >= m_CameraDragPlaySize.y && now_pos.x < m_CameraDragPlaySize.z && now_pos.y < m_CameraDragPlaySize.w )
		{
			return true;
		}

		return false;
	}

	//! 中期状態イベントの移動キャンセル
	void CanselMoveInEvent( EventParam _param )
	{
		if( m_road_line_obj != null )
		{
			RoadFadeOut( m_road_line_obj );
			m_road_line_obj	= null;
		}
	}

	//! 中期状態イベントの移動キャンセルの中断
	void ContinueMoveInEvent( EventParam _param )
	{
		// m_is_move_end is cleared so movement can go on. When the event does not end the move,
		// the route is hidden.
		m_is_move_end	= false;
		if( _param.m_is_move_end == false )
		{
			// 中途のイベントで移動終了じゃない時は
			this.IsHideRoute	= true;
		}
	}


	//! カメラのペンによるLerpコントロール
	IEnumerator CameraLerpPen( float _finished_wait=0.5f )
	{
		// Dragging is disabled while the camera follows m_cur_route_pos. Once m_route_anim_rat
		// reaches 1, it waits _finished_wait seconds before re-enabling.
		// m_is_camera_lerp_pen_cansel ends the wait early.
		UIDraggablePanel draggable	= m_MapScaller.gameObject.GetComponent<UIDraggablePanel>();		// カメラのPositionコントロール前提
		draggable.enabled			= false;
		draggable.dragEffect		= UIDraggablePanel.DragEffect.None;
		SpringPanel	spring			= m_MapScaller.gameObject.GetComponent<SpringPanel>();
		if( spring != null )
		{
			spring.enabled = false;
		}

		float	finished_wait	= _finished_wait;
		while( finished_wait > 0.0f )
		{
			if( m_is_camera_lerp_pen_cansel )
			{
				break;
			}

			if( m_route_anim_rat < 1.0f )
			{
				CameraLerp( m_cur_route_pos );
			}
			else
			{
				finished_wait -= Time.deltaTime;
			}

			yield return null;
		}

		draggable.dragEffect		= UIDraggablePanel.DragEffect.MomentumAndSpring;
		draggable.enabled			= true;
	}

	//! カメラLerp
	void CameraLerp( Vector3 _target )
	{
		// Unlike IsCheckCharaInScreen, y is not flipped here; the view is only nudged when the
		// target leaves a box of m_CameraAttachPlaySize centred on ScreenHalf.
		Vector3	cast_pos	= m_FrontCamera.WorldToScreenPoint( _target );
		Vector2 pos_rate	= new Vector2( cast_pos.x / Screen.width, cast_pos.y / Screen.height );
		Vector2 now_pos		= Vector2.Scale( pos_rate, Common.UI.ScreenSize );

		Vector2 base_pos	= (Vector2)m_MapScaller.GetViewPos();
		Vector2 attach_pos	= Vector2.zero;
		
		// 移動しているキャラを中心点に移動させる（指定したサイズが境界線、ここの調整数値をキーに今回の移動を調整する）
		float attach_x_min	= ( Common.UI.ScreenHalf.x - ( m_CameraAttachPlaySize.x * 0.5f ) );
		float attach_x_max 	= ( Common.UI.ScreenHalf.x + ( m_CameraAttachPlaySize.x * 0.5f ) );
		float attach_y_min	= ( Common.UI.ScreenHalf.y - ( m_CameraAttachPlaySize.y * 0.5f ) );
		float attach_y_max 	= ( Common.UI.ScreenHalf.y + ( m_CameraAttachPlaySize.y * 0.5f ) );

		// attach_pos is how far the target sits outside the box. For example, ScreenHalf.x 320 and
		// box width 200 give [220,420], and now_pos.x 100 gives 120.
		if( now_pos.x < attach_x_min )
		{
			attach_pos.x = attach_x_min - now_pos.x;
		}

		if( now_pos.y < attach_y_min )
		{
			attach_pos.y = attach_y_min - now_pos.y;
		}

		if( now_pos.x > attach_x_max )
		{
			attach_pos.x = attach_x_max - now_pos.x;
		}

		if( now_pos.y > attach_y_max )
		{
			attach_pos.y = attach_y_max - now_pos.y;
		}

		// 座標移動量を元に合わせる
		float	attach_time = Time.deltaTime * 30.0f;
		attach_pos	= Vector2.Lerp( Vector2.zero, attach_pos, 0.15f * attach_time );	
		attach_pos	= Vector2.Min( Vector2.Max( attach_pos, -Common.UI.ScreenHalf ), Common.UI.ScreenHalf );

		// 指定領域に収めるように移動させる
		m_MapScaller.SetViewPosDirect( base_pos + attach_pos );
	}

	//! フィールドボタン上のアニメーション
	IEnumerator ButtonAnimation( FieldButton _button, TouchPattern _touch_pattern )
	{
		// For a name plate, the tween's own scale is multiplied into the window's scale each
		// frame, then restored. For the button body, a copy of m_ButtonTween offsets the position
		// and is destroyed afterwards.
		if( _touch_pattern == TouchPattern.NamePlate )
		{
			// ネームプレートのタッチ
			FieldNamePlate	name_plate	= m_name_plate_hash_list[ _button.name + "_np" ];
			if( name_plate == null )
			{
				yield break;
			}
	
			GameObject	obj			= name_plate.Window;
			Vector3		scale		= obj.transform.localScale;

			m_TweenNamePlate.Reset();
			m_TweenNamePlate.Play( true );

			while( m_TweenNamePlate.enabled )
			{
				obj.transform.localScale = Vector3.Scale( scale, m_TweenNamePlate.transform.localScale );
	
				yield return null;
			}
	
			obj.transform.localScale = scale;
		}
		else if( _touch_pattern == TouchPattern.Button ) 
		{
			// 本体のタッチ
			Vector3			pos		= _button.gameObject.transform.localPosition;
			TweenPosition	tween	= Instantiate( m_ButtonTween ) as TweenPosition;
			tween.style				= UITweener.Style.Once;

			tween.Play( true );
			while( tween.enabled )
			{
				_button.gameObject.transform.localPosition	= pos + tween.position;
				// Moving the button by transform alone needs this mark so the sprite is redrawn
				// each frame.
				_button.MaxSprite.MarkAsChangedLite();

				yield return null;
			}

			Destroy( tween.gameObject );
			_button.gameObject.transform.localPosition	= pos;
			_button.MaxSprite.MarkAsChangedLite();
		}
	}

	//! 町へ
	IEnumerator ToEnterTown( EventParam _param )
	{
		string point_id				= m_now_button.name;
		// Events for another point just let the move continue.
		if( point_id != _param.m_obj.name )
		{
			ContinueMoveInEvent( _param );
			yield break;
		}

		// 町へ入るイベント
		GDSMapConfig		map_config		= GameDataManager.MapConfig;
		uint				map_id			= m_field_config.GetPlaceMapID( point_id );
		GDSMapConfig.MapBase	map			= map_config.SearchMapBase( map_id );
		if( map == null )
		{
			ContinueMoveInEvent( _param );
			yield break;
		}

		ControlMessage.Close();

		// If these menus already report ShowButDisable, they are left alone here and not reset at
		// the end, so only states disabled by this call are restored.
		bool	is_bug	= ( MenuStateCtrl.GetMenuState( 
				MenuStateCtrl.MenuMask.SubMenuMain |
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
				MenuStateCtrl.MenuMask.FieldMenuSubBanner
			) ==  MenuStateCtrl.MenuState.ShowButDisable );

		if( !is_bug )
		{
			MenuStateCtrl.SetMenuStateDisable(
				MenuStateCtrl.MenuMask.SubMenuMain |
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
				MenuStateCtrl.MenuMask.FieldMenuSubBanner
			);
		}

		MenuStateCtrl.SetMenuStateDisable( MenuStateCtrl.MenuMask.FieldMenu );

		int		hdl_bnr			= -1;
		bool	is_sel_no		= false;


		// 入るか確認
		string	name_str		= map.GetName();
		string	info_str		= GameDataManager.SystemText.SearchTextString( "field_menu_town_in" );
		bool	is_show_stamina_window	= m_stamina_window.IsShow;
		if( is_show_stamina_window )
		{
			m_stamina_window.Hide();
		}

		// YesNoウィンドウの確認
		if( !m_is_auto_moving )
		{
			m_yes_no_win.ResetParam();
			m_yes_no_win.Window.transform.localPosition	= new Vector3( 320, -728, 0 );
			m_yes_no_win.WinSpr.transform.localScale	= new Vector3( 468, 146, 1 );
			m_yes_no_win.WinText.text					= 	name_str + "\n" + info_str;
			// Yes turns off the window's fade-out. No sets is_sel_no, which later picks
			// ContinueMoveInEvent over CanselMoveInEvent.
			m_yes_no_win.ClickEvent						= (bool b)=>
			{
				if( b )
				{
					m_yes_no_win.IsUseFadeOut = false;
				}
				else
				{
					// 入らないのでキャンセル
					is_sel_no = true;
				}
			};


			yield return CoroutineInstance.StartCoroutine( m_yes_no_win.ShowWindow() );
		}

		bool	is_movable		= ( m_is_auto_moving ? true : m_yes_no_win.Result );
		if( is_movable )
		{
			// InterruptEnterMap can still veto entry after a yes.
			is_movable = InterruptEnterMap( map );
		}
		
		// 入る前処理
		yield return m_coroutiner.StartChildImmediate( UpdatePhasePreMapVisit( map.map_base_id ), null );
		
		if( is_movable )
		{
            bool	result	= false;
            bool	is_wait	= true;
            // 訪問報告、とりあえずストマップだけ非同期させる（同期だとデータ読み込みする間待たされるので）
            yield return m_coroutiner.Start( MenuGameDataUtil.SendTownVisitCoroutine( map_id, ( bool b )=> { result = b; is_wait = false; } ) );
            // The callback sets is_wait, so this loop waits for the visit report's answer even
            // after the started coroutine returns.
            while( is_wait )
            {
                yield return null;
            }

			if( result == false )
			{
				// IO失敗 ( 訪問報告的なアレで )
				is_movable	= false;
			}
		}


		if( is_movable )
		{
			GameManager.DisableUIControl();

			// Only an open but unvisited map plays the name plate effect before being marked
			// visited.
			if( map.IsOpen() && !map.IsVisit() )
			{
				// 初めてここに入るなら
				var np	= m_name_plate_hash_list[ m_now_button.name + "_np" ];
				if( np != null && np.New != null )
				{
					yield return CoroutineInstance.StartCoroutine( ShowNamePlateKira( np ) );
					yield return new WaitForSeconds( 0.5f );
				}
			}

			map.SetVisit( true );

			// 入る場所のバナー取得
			hdl_bnr					= AssetLoader.LoadRequest( map_config.GetBannerAtlasPath( map ), null, ARROW_DEPTH );
			// The banner atlas handle is freed once its UIAtlas component has been taken.
			while( !AssetLoader.IsDone( hdl_bnr ) )
			{
				yield return null;
			}

			var atlas_bnr_obj		= AssetLoader.GetAsset<GameObject>( hdl_bnr );
			var atlas_bnr			= atlas_bnr_obj.GetComponent<UIAtlas>();
			AssetLoader.Delete( hdl_bnr );



			// バナー表示
			Banner.SetActive( true );
			Banner.Setup( Banner.MenuType.Town,
						  atlas_bnr,
						  map_config.GetBannerName( map ),
						  name_str,
						  null );


			yield return null; // バナーのアクティブ化がフレーム跨ぐのでここで待つ
			SoundUtil.PlaySE( "se_fld_enter_town" );


			// フェードアウトとBGMのフェードを同時降下
			SoundManager.PauseBGM( true );
			TrialReset.FadeOut( 0.001f );
			MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
			while( MenuFade.IsPlaying() )
			{
				yield return null;
			}

			yield return new WaitForSeconds( 0.15f );
			yield return CoroutineInstance.StartCoroutine( Banner.BannerIn() );

			// The two callbacks hide and show the banner around the sub-asset download.
			yield return CoroutineInstance.StartCoroutine( GnLogin.DownloadSubAsset(
				delegate
				{
					Banner.SetActive( false );
				},
				delegate
				{
					Banner.SetActive( true );
				}
			));

			// The scene change carries the current point and map IDs.
			var	prm					= new ChangeSceneParam();
			prm.next_scene			= 1;
			prm.point_id			= point_id;
			prm.map_id				= map_id;
			EndScene( prm );
		}
		else
		{
			// スタミナポイントが少なければ警告バルーンを表示
			if( PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT )
			{
				MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
			}

			if( is_show_stamina_window )
			{
				m_stamina_window.Show( 0.3f );
			}

			
			// Without an explicit No (a veto, failed report, or unvisitable case) the road fades
			// out. An explicit No lets the move go on.
			if( !is_sel_no )
			{
				CanselMoveInEvent( _param );
			}
			else
			{
				ContinueMoveInEvent( _param );
			}

			if( m_is_auto_moving )
			{
				// Failing to enter clears the auto-move destination and flag.
				PlayDataManager.PlayerData.AutoDestPoint = 0;
				m_is_auto_moving	= false;
			}
		}


		// FieldMenu was disabled unconditionally above, so it is always reset.
		MenuStateCtrl.ResetMenuStateDisable( MenuStateCtrl.MenuMask.FieldMenu );

		if( !is_bug )
		{
			MenuStateCtrl.ResetMenuStateDisable(
				MenuStateCtrl.MenuMask.SubMenuMain |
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
				MenuStateCtrl.MenuMask.FieldMenuSubBanner
			);
		}
	}

	//! 遺跡へ入る
	public IEnumerator EnterSpot( uint _map_id )
	{
		// 現在ポイントと入る場所のポイントIDが違うなら、経路が存在するか？
		string	cur_pnt_id		= m_now_button.name;
		// The target point comes from the map's base ID; an empty ID means the spot has no point,
		// and nothing happens.
		string	trg_pnt_id		= GameDataManager.FieldConfig.GetPointID( GDSMapConfig.GetMapBaseID( _map_id ), true );

		if( string.IsNullOrEmpty( trg_pnt_id ) )
		{
			// ポイント設定されていない
			yield break;
		}

		// From a different point, entry requires m_search to find a non-empty route.
		if( cur_pnt_id != trg_pnt_id )
		{
			// 違った場所に居る
			string[] route_keys = m_search.Search( cur_pnt_id, trg_pnt_id );
			if( route_keys == null || route_keys.Length == 0 )
			{
				// 居た場所と現在座標の途中経路が無い
				yield break;
			}
		}



		// ここに入ることができるので、条件を調べる。
		if( Town3Script.IsSpotLock( _map_id ) )
		{
			// ロックされているので入れません
			yield break;
		}


		// 入ることに確定
		GameManager.DisableUIControl();
		MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
		while( MenuFade.IsPlaying() )
		{
			yield return null;
		}

		// The scene change passes the current point, not the spot's point.
		var	prm						= new ChangeSceneParam();
		prm.next_scene				= 8;
		prm.point_id				= cur_pnt_id;
		prm.map_id					= _map_id;
		EndScene( prm );
	}

	//! ダンジョンへ入る
	public IEnumerator EnterDungeon( uint _map_id, System.Action _dlg )
	{
		// The flag brackets the dungeon coroutine, and _dlg runs only after it and the flag reset
		// finish.
		m_is_place_event_running = true;
		yield return CoroutineInstance.StartCoroutine( ToEnterDungeon( EventParam.GetCurrentParam( m_now_button.gameObject ), _map_id ) );
		m_is_place_event_running	= false;
		if( _dlg != null )
		{
			_dlg();
		}
	}

	IEnumerator ToEnterDungeon( EventParam _param )
	{
		// The single-argument form forwards with map ID 0.
		return ToEnterDungeon( _param, 0 );
	}
}
