/*
 * Runs the dungeon floor sequence. MovePlayer walks the player to the current point while it
 * drives the camera, fades and skip handling, then either runs the point's event coroutine or
 * rebuilds the floor through SceneEventEnd and CreateFloor. CreateFloor spawns a random haunt
 * add-on pattern, replaces the floor icons using the course state and shuffles the
 * m_MoveTargetList positions that CreateFloorIcon later reads. The other members switch screen
 * roots, build route-name labels, play route unlock effects and request scene changes. The
 * scene-change requests set m_is_scene_end, which MovePlayer and RunEvent check before they
 * re-enable UI control.
 */
using UnityEngine;
using System.Collections;

public partial class DungeonScript : MenuManagerBase
{
    /// <summary>プレイヤー移動</summary>
    public IEnumerator MovePlayer(GameObject _obj, EncountEventType _event_type)
    {
        // UI input stays disabled for the whole sequence and is re-enabled at the end only if no
        // scene change was requested meanwhile.
        GameManager.DisableUIControl();

        //渋滞防止
        MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.FieldCamp
            | MenuStateCtrl.MenuMask.FieldMenuSubSearch
            | MenuStateCtrl.MenuMask.FieldMenuSubHeal
            | MenuStateCtrl.MenuMask.FieldMenuSubShop
            | MenuStateCtrl.MenuMask.FieldMenuSubTicket
            | MenuStateCtrl.MenuMask.FieldMenuSubBanner
        );

        //イベントタイプを取得
        var encount_event = GetEvent( _event_type );
        // The background sprite is looked up before moving because, in the branch with no event, a
        // null sprite skips both the fade-out and the later fade-in.
        var bg_trans = m_SearchBGRoot.transform.FindChild( "BackGround" );
        var bg_spr = ( bg_trans != null ) ? bg_trans.GetComponent<UISprite>() : null;

        //矢印と星を消す
        m_controller.CallEvent( "FadeArrow", 0.0f, 0.25f );
        m_DungeonPlace.ShowArrow( 0, -1 );
        
        //レアモン発見モーション切り替え
        var mot_name = "run200";
        // The first branch wins: with no event, or an event that moves on, the run is run100 even
        // for Mine or Exit. Mine and Exit otherwise walk with wlk100. Any other stopping event
        // keeps run200.
        if( encount_event == null || encount_event.m_is_move_next == true )
        {
            mot_name = "run100";
        }
        else if( _event_type == EncountEventType.Mine
            ||  _event_type == EncountEventType.Exit
        )
        {
            mot_name = "wlk100";
        }

        m_Player.MoveAnime = mot_name;
        // Only run200 uses motion position, and the same flag goes to the player and to
        // MoveStateSetup.
        var use_motion_pos = ( mot_name == "run200" ) ? true : false;
        m_Player.GetComponentInChildren<Animation>().CrossFade( m_Player.MoveAnime, 0.2f );
        m_Player.IsUseMotionPosition = use_motion_pos;

        //プレイヤーの位置を現在地に
        var course = m_dug_state.CurrentCourse;
        var place_idx = course.GetPlaceIndex( course.CurrentPointId );
        // The place marker moves to the current point over 3 seconds, the same full duration the
        // loop below measures move_rate against.
        m_DungeonPlace.MoveCurrent( place_idx, course.CurrentPoint.PlaceSubIndex, 3.0f );

        //レアモン発見演出待ちかどうか判定
        var move_time_max = 3.0f;
        // This is the same test that picked run200. A stopping event other than Mine or Exit ends
        // the walk early, for example after 2.4 seconds when m_MoveEndRateDiscover is 0.8.
        if( encount_event != null
            && encount_event.m_is_move_next == false
            && _event_type != EncountEventType.Mine
            && _event_type != EncountEventType.Exit
        )
        {
            move_time_max = 3.0f * m_MoveEndRateDiscover;
        }
        
        //報酬移動タイプ切り替え
        m_MoveTargetPosRate = 1.0f;
        if( _event_type == EncountEventType.Mine
            || _event_type == EncountEventType.Exit
        )
        {
            m_MoveTargetPosRate = 0.5f;
        }
        
        //キャラの向きを進行方向に
        var chara = CharaPlayer.GetComponentInChildren<EditChara>();
        // Clearing the look target lets the character face the travel direction. It is set back to
        // m_loopFloorParam.m_target after the sequence.
        if( chara ) chara.LookAtPos = null;

        //移動中は足音再生
        var foot_se_current = CharaManager.IsEnableFootSE();
        // The previous footstep setting is saved here and restored once the character stands
        // again.
        CharaManager.SetEnableFootSE( true );
        
        //足跡とか
        m_controller.CallEvent( "MoveStateSetup", use_motion_pos );

        //移動
        m_controller.CallEvent( "SetState", DungeonLoopFloor.State.Move, DungeonLoopFloor.State.Move );
        // The skip window is closed by EndSkipControl after the loop. While skipping is active,
        // the fade-out starts at once.
        GameManager.StartSkipControl( 0.75f );
        m_is_moving = true;

        //フェードアウトのフラグを先に取得しておく
        bool is_fade_out = true;
        // break_time counts consecutive seconds the player is blocked by a building and returns to
        // zero on any frame that is not blocked.
        var break_time = 0.0f;

        //移動
        while( m_move_time < move_time_max )
        {
            //ちゃんと30FPS間隔で累積させる
            var frame_rate = ( Time.deltaTime * 30.0f );

            // The progress is measured against the full 3-second move, not move_time_max. For
            // example, 1.5 seconds gives 0.5, which is compared with m_MoveFadeoutBeginRate.
            var move_rate = m_move_time / ( 3.0f );
            
            //カメラを通常時の向きにする
            m_CameraAngle = Common.Math.LerpAngle( m_CameraAngle, Vector3.zero, 0.1f * frame_rate );

            //移動中のカメラ建物衝突を許可
            if( CharaPlayer.IsPlayerBuilding == false )
            {
                // m_move_time is a field, not a local. It is capped at 3 and reset to 0 by
                // SceneEventEnd, so the time advances only while the player is not blocked.
                m_move_time = Mathf.Min( m_move_time + Time.deltaTime, 3.0f );
                break_time = 0.0f;
            }
            else
            {
                break_time += Time.deltaTime;
                Debug.Log( "break_time=" + break_time + ", IsPlayerBuilding=" + CharaPlayer.IsPlayerBuilding );
                // After 5 blocked seconds the move is forced to its end, and the fade-out is
                // started if it has not started yet.
                if( break_time >= 5.0f )
                {
                    m_move_time = move_time_max;
                    if( is_fade_out == true )
                    {
                        MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
                        is_fade_out = false;
                    }
                    break;
                }
            }
            
            //レアモン発見モーション用
            if( m_Player.GetComponentInChildren<Animation>().IsPlaying( m_Player.MoveAnime ) == false )
            {
                // If the move clip stopped playing, it is restarted so the character keeps
                // animating until the loop exits.
                m_Player.GetComponentInChildren<Animation>().Play( m_Player.MoveAnime );
            }
            
            //レアモン発見演出直前でフェードアウト開始
            if( is_fade_out == true )
            {
                // The fade starts once progress passes the threshold, or immediately while a skip
                // is in progress.
                if( move_rate >= m_MoveFadeoutBeginRate
                    || GameManager.IsSkippingControl() == true
                )
                {
                    MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
                    is_fade_out = false;
                }
            }

            //フェードアウト消えでシーケンス強制終了
            if( MenuFade.IsFadeOut() == true )
            {
                // The walk also ends as soon as the fade-out is complete, so a skip shortens the
                // move to the length of the fade.
                break;
            }

            yield return null;
        }
        m_is_moving = false;
        // The stored camera angle is matched to the player's final rotation, so later lerps start
        // from the way the player is facing.
        m_CameraAngle = m_Player.transform.localRotation.eulerAngles;

        //シーケンススキップ終了
        GameManager.EndSkipControl();
        m_controller.CallEvent( "SetState", DungeonLoopFloor.State.Stay, DungeonLoopFloor.State.Move );

        //レアモン発見演出時はちょっと溜める
        if( encount_event != null && encount_event.m_is_move_next == false )
        {
            // Only events that do not move on get the extra pause before the fade.
            yield return new WaitForSeconds( m_MoveEndDiscoverWait );
        }

        //マップ立ち位置でフェードアウトがまだだったら
        if( is_fade_out == true )
        {
            // This guarantees a fade-out has begun on every path before the fixed 0.3-second wait.
            MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
            is_fade_out = false;
        }

        //フェードアウト完了待ち
        yield return new WaitForSeconds( 0.3f );

        //待機アニメーションへ戻す
        m_Player.GetComponentInChildren<Animation>().CrossFade( m_Player.StandAnime );
        m_Player.IsUseMotionPosition = false;

        //足音再生を戻す
        CharaManager.SetEnableFootSE( foot_se_current );
        
        //静止状態に戻す
        m_controller.CallEvent( "SetState", DungeonLoopFloor.State.Stay, DungeonLoopFloor.State.Stay );

        //シーン背景はレアモン戦以外ではフェードインを行わない
        if( encount_event != null )
        {
            // When an event exists, its coroutine takes over the rest of the scene, and the floor
            // rebuild in the else branch is not run here.
            yield return StartCoroutine( encount_event.m_secence_func( _obj ) );
        }
        else
        {
            // For BattleEncount, the fades depend on DebugParam.DungeonEnableMoveFade. For other
            // types they happen whenever the background sprite exists.
            var is_check = ( _event_type == EncountEventType.BattleEncount ) ? false : true;
            if( bg_spr != null )
            {
                if( is_check == false )
                {
                    if( DebugParam.DungeonEnableMoveFade == true )
                    {
                        MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
                    }
                }
                else
                {
                    MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
                }
            }

            //フロアアイコン削除
            yield return new WaitForSeconds( 0.3f );

            // Destroy takes effect at the end of the frame. CreateFloor, called from SceneEventEnd
            // below, removes any icons still present immediately before it builds new ones.
            var icons = m_FloorIconTemplate.transform.parent.GetComponentsInChildren<DungeonFloorIcon>();
            foreach ( var icon in icons )
            {
                Object.Destroy( icon.gameObject );
            }

            //シーン終了イベントのラップ
            SceneEventEnd();

            if( bg_spr != null )
            {
                if( is_check == false )
                {
                    if( DebugParam.DungeonEnableMoveFade == true )
                    {
                        // The fade-in mirrors the fade-out conditions above, so a screen is faded
                        // in only if it was faded out here.
                        yield return new WaitForSeconds( 0.25f );
                        MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Top );
                    }
                }
                else
                {
                    yield return new WaitForSeconds( 0.25f );
                    MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Top );
                }
            }
        }
        
        //立ち止まったのでレアモン状態からアイドル状態に変える
        if( chara )
        {
            // The character looks at the floor target again now that it has stopped.
            chara.LookAtPos = m_loopFloorParam.m_target;
        }

        if( m_is_scene_end == false )
        {
            GameManager.EnableUIControl();
        }
    }
    
    /// <summary>シーン終了イベント</summary>
    public void SceneEventEnd()
    {
        //移動時間を0に
        m_move_time = 0.0f;

        //移動中のメニュー描画が消えたままだと変なので戻す
        MenuStateCtrl.ResetMenuStateHide(MenuStateCtrl.MenuMask.FieldCamp
            | MenuStateCtrl.MenuMask.FieldMenuSubSearch
            | MenuStateCtrl.MenuMask.FieldMenuSubHeal
            | MenuStateCtrl.MenuMask.FieldMenuSubShop
            | MenuStateCtrl.MenuMask.FieldMenuSubTicket
            | MenuStateCtrl.MenuMask.FieldMenuSubBanner
        );

        //カメラ向きの周りランダムで生成
        m_CameraAngle = Vector3.zero;
        // The camera yaw is randomized from 0 to 360 through the current point's GetRandom, and
        // the pitch and roll stay at zero.
        m_CameraAngle.y = m_dug_state.CurrentCourse.CurrentPoint.GetRandom( 0, 360 );

        //キャラ向きを更新して
        m_Player.transform.localRotation = Quaternion.identity;
        // The rotation is reset to identity before CharaUpdate runs with -1. The player's yaw is
        // then taken from CameraAngle, so the character faces the new camera direction.
        m_controller.CallEvent( "CharaUpdate", -1.0f );
        m_Player.transform.localRotation = Quaternion.Euler( 0.0f, CameraAngle.y, 0.0f );

        //移動先位置を現在地に合わせる
        var course = m_dug_state.CurrentCourse;
        var place_idx = course.GetPlaceIndex( course.CurrentPointId );
        // The marker snaps with a duration of 0, unlike the 3-second move in MovePlayer. The
        // cleared state is then refreshed for the same course.
        m_DungeonPlace.MoveCurrent( place_idx, course.CurrentPoint.PlaceSubIndex, 0.0f );
        m_DungeonPlace.UpdateClear( course );
        
        //レアモン発見エフェクト後だった時のために直す
        var chara = m_Player.GetComponent<EditChara>();
        if( chara )
        {
            chara.ResetLookAt();
        }

        //フロアを生成
        CreateFloor();
        // The floor is built before the arrows are updated and shown. FadeArrow with 1 and 0 shows
        // them instantly, as the opposite of the 0 and 0.25 fade in MovePlayer.
        m_controller.CallEvent( "UpdateArrow" );

        //画面中央に移動矢印を表示させておく
        m_controller.CallEvent( "FadeArrow", 1.0f, 0.0f );

        //ゴールドテロップを初期化する
        m_controller.CallEvent( "IniteEnterGoldTelop" );

        //ルート表示
        SetRouteAlpha( 0.0f );
        // The route is made invisible at once, and its fade-in coroutine starts 0.5 seconds later
        // through m_coroutiner.
        m_coroutiner.Start( Common.Enumerator.DelayCall( ()=>{ 
            m_coroutiner.Start( RouteFadeIn() ); 
        }, 0.5f) );
    }

    /// <summary>固定イベント</summary>
    public IEnumerator RunEvent( GameObject _obj, EncountEventType _event_type )
    {
        // This works like MovePlayer without the movement. If no event exists for the type, it
        // only re-enables the UI, unless a scene change is pending.
        GameManager.DisableUIControl();

        //イベントを取得
        var place_event = GetEvent( _event_type );

        //イベント再生
        if( place_event != null )
        {
            yield return StartCoroutine( place_event.m_secence_func( _obj ) );
        }

        if( m_is_scene_end == false )
        {
            GameManager.EnableUIControl();
        }
    }
    //─────────────────────────────────────
    // ■ フロア関連
    //─────────────────────────────────────
   
    /// <summary>フロア生成</summary>
    public void CreateFloor()
    {
        //現在ルートの地形を取得
        var course = m_dug_state.CurrentCourse;
        print( course.CurrentPointId );

        //ハウントアドオン削除
        if( m_haunt_add_instance != null )
        {
            // The previous haunt add-on is destroyed immediately, so rebuilding a floor never
            // leaves two add-on roots.
            DestroyImmediate( m_haunt_add_instance );
            m_haunt_add_instance = null;
        }

        //ハウントアドオン生成
        if( m_haunt_add_res != null )
        {
            //ハウントオブジェクトのルート生成
            m_haunt_add_instance = new GameObject( m_haunt_add_res.name );
            m_haunt_add_instance.transform.parent = transform.parent;

            //移動パターン列挙
            var move_obj_list = new System.Collections.Generic.List<GameObject>();
            // Only direct children whose name contains "move" anywhere count as movement patterns.
            // Other children serve as templates.
            foreach ( Transform child in m_haunt_add_res.transform )
            {
                var index = child.name.IndexOf( "move" );
                if( index >= 0 )
                {
                    move_obj_list.Add( child.gameObject );
                }
            }

            //有効な移動パターンが1つ以上あったらどれかを生成
            if( move_obj_list.Count > 0 )
            {
                //どのパターンの物を生成するか決定
                var index = course.CurrentPoint.GetRandom( 0, move_obj_list.Count );
                // The index is used directly on the list, so this relies on GetRandom returning a
                // value below Count.
                foreach( Transform move_obj in move_obj_list[ index ].transform )
                {
                    //参照するテンプレートオブジェクトを名前から検索
                    var template = m_haunt_add_res.transform.Find( "" + move_obj.name[ 0 ] );
                    if( template == null ) continue;

                    //ハウントオブジェクトの生成
                    var create_obj = Instantiate(template.gameObject) as GameObject;
                    
                    //生成したオブジェクトに親の変形情報を適用
                    create_obj.transform.parent = m_haunt_add_instance.transform;
                    // The copy takes the marker's local position, rotation and scale under the new
                    // add-on root.
                    create_obj.transform.localPosition = move_obj.localPosition;
                    create_obj.transform.localRotation = move_obj.localRotation;
                    create_obj.transform.localScale = move_obj.localScale;
                }
            }
        }

        //フロアアイコンを削除
        var destroy_icons = m_FloorIconTemplate.transform.parent.GetComponentsInChildren<DungeonFloorIcon>();
        foreach ( var icon in destroy_icons )
        {
            // DestroyImmediate is used so that icon searches later in this frame no longer find
            // the old icons.
            Object.DestroyImmediate( icon.gameObject );
        }
        
        //クリア済みで、かつ、強制移動ルートだけ生成するかどうか判定
        if( course.IsCleared == true )
        {
            //配置アイコンを元の位置に戻す
            for( var i=0;i<m_MoveTargetList.Length; i++ )
            {
                // Positions are restored only up to the shorter of the two arrays.
                if( i >= m_BaseMoveToPosList.Length ) break;
                m_MoveTargetList[ i ].transform.localPosition = m_BaseMoveToPosList[ i ];
            }

            //ポップアップを生成
            var ques_idx = 0;
            // After this loop ques_idx equals PickList.Length. The exit door therefore takes the
            // next slot: with 3 picks, the door uses index 3 in m_MoveTargetList.
            for( ; ques_idx < course.PickList.Length; ques_idx++ )
            {
                if( course.PickType != GameDataCommon.PickingType.None && course.IsPickPopup( ques_idx ) == true )
                {
                    CreateFloorIcon( m_dug_state.CurrentPoint, ques_idx, DungeonEncountType.MineEncount );
                }
            }
            
            //ドアアイコン
            if( course.IsCompleted == false )
            {
                // The door is created only while the course is not completed.
                CreateFloorIcon( m_dug_state.CurrentPoint, ques_idx, DungeonEncountType.Exit );
            }

            //採取地アイコン生成
            if( course.PickType != GameDataCommon.PickingType.None )
            {
                CreateEventIconMine( course );
            }
        }
        else
        {
            //次の地点
            var point = course.SearchNextPoint( course.CurrentPointId );
            // When no next point exists, icons are laid out from the current point.
            if( point == null ) point = course.CurrentPoint;

            //配置アイコンの位置をランダムに変更
            var random_list = point.GetPopPointIndex( m_BaseMoveToPosList.Length );
            for( var i=0;i<random_list.Length; i++ )
            {
                // Entry i of m_MoveTargetList takes base position random_list[i]. The loop length
                // comes from random_list, so m_MoveTargetList needs at least that many entries.
                m_MoveTargetList[ i ].transform.localPosition = m_BaseMoveToPosList[ random_list[ i ] ];
            }

            //ドアアイコンを取得する
            var door_index = new System.Collections.Generic.List<PosInfo>();
            for( var i=0;i<point.EncountList.Length; i++ )
            {
                // Each encounter is classified, and for doors the slot index is kept with the
                // position so the positions can be swapped later.
                var icon_type = DungeonFloorIcon.GetIconType( m_dug_state.CurrentCourse, (DungeonEncountType)point.EncountList[ i ], i );
                if( icon_type == DungeonFloorIcon.IconType.Door )
                {
                    door_index.Add( new PosInfo(){ m_idx=i, m_pos=m_MoveTargetList[ i ].transform.localPosition } ); //座標と、検索用idxも格納
                }
            }
            
            //揃ったドアアイコンの並びを整える
            if( door_index.Count == 2 )
            {
                var pos0 = new Vector2( door_index[ 0 ].m_pos.x, door_index[ 0 ].m_pos.z ).normalized;
                var pos1 = new Vector2( door_index[ 1 ].m_pos.x, door_index[ 1 ].m_pos.z ).normalized;

                //2つのアイコンの角度を計測し、直線状にないかどうかチェックする
                var rot_q = Quaternion.Euler( 0.0f, 0.0f, -90.0f );
                // pos0 is turned 90 degrees clockwise before the comparison. For example, with
                // pos0 (1,0) the turned vector is (0,-1): a pos1 of (0,-1) gives 0 and the doors
                // swap, while (0,1) gives 180 and they stay. Vector2.Angle is unsigned, from 0 to
                // 180.
                var rot_v = Vector2.Angle( rot_q * pos0, pos1 );
                if( rot_v < 90.0f && rot_v > -90.0f )
                {
                    //直線状でなかったら位置を変えて直線状ににする
                    var old_pos = m_MoveTargetList[ door_index[ 0 ].m_idx ].transform.localPosition;
                    // The two door slots swap their local positions, so each door icon moves to
                    // the other door's spot.
                    m_MoveTargetList[ door_index[ 0 ].m_idx ].transform.localPosition = m_MoveTargetList[ door_index[ 1 ].m_idx ].transform.localPosition;
                    m_MoveTargetList[ door_index[ 1 ].m_idx ].transform.localPosition = old_pos;
                }
            }

            //ランダム地点配置
            for( var i=0;i<point.EncountList.Length; i++ )
            {
                // Floor icons are created only for encounters not yet opened.
                if( point.EncountOpenedList[ i ] == false )
                {
                    CreateFloorIcon( point, i, ( DungeonEncountType )point.EncountList[ i ] );
                }
            }
            
            //宝箱と疑問系アイコンを生成
            CreateEventIconBoxQue( point );
        }

        //マップライトタイプをデフォルトに
        SetMapLightType( LightData.LightDataType.Default, true );
    }

    /// <summary>フロアアイコン生成</summary>
    public void CreateFloorIcon( DungeonState.Point _point, int _idx, DungeonEncountType _encount )
    {
        //生成して位置を合わせる
        var floor_icon = Instantiate(m_FloorIconTemplate) as DungeonFloorIcon;
        Common.Utility.SetActive( floor_icon, true );
        // The icon is named after its slot index. _idx must be a valid index into
        // m_MoveTargetList.
        floor_icon.name = "" + _idx;
        floor_icon.Id = _point.Id;
        floor_icon.transform.parent = m_FloorIconTemplate.transform.parent;
        floor_icon.transform.localPosition = m_FloorIconTemplate.transform.localPosition;
        floor_icon.transform.localRotation = m_FloorIconTemplate.transform.localRotation;
        floor_icon.transform.localScale = m_FloorIconTemplate.transform.localScale;
        // The icon follows the target slot's transform, so moving a slot moves its icon.
        floor_icon.SyncTrans.SyncPosition = m_MoveTargetList[ _idx ].transform;
        floor_icon.QuesClickEvent = OnQuesClick;
        floor_icon.MineClickEvent = OnMineClick;
        floor_icon.DragEvent = OnCameraDrag;

        if( _encount == DungeonEncountType.Exit )
        {
            // For an exit, the question click handler is replaced with OnExitClick, while the mine
            // and drag handlers stay.
            floor_icon.QuesClickEvent = OnExitClick;
        }

        //案内矢印の位置を合わせて表示させる
        var effect_obj = EffectManager.CreateGameObject( ARROW_EFFECT );
        // The guide arrow effect sits under the same parent as the icons, so positions are in the
        // same local space.
        Common.Utility.ResetTransform( effect_obj.transform, m_FloorIconTemplate.transform.parent );
        floor_icon.ArrowEffect = effect_obj;

        //少しの間だけブラー描画で隠す為に移動先までの位置をブラー前半の移動量に清書しておく
        var move_pos = Vector3.zero;
        var dist_pos = m_MoveTargetList[ _idx ].transform.localPosition;
        // The arrow is placed part of the way from the parent origin to the slot. For example,
        // with a rate of 0.5 and a slot at (4,0,2), the arrow is at (2,0,1) and is then raised by
        // 0.5.
        var draw_pos = Vector3.Lerp( move_pos, dist_pos, BLUR_WAIT_TIMING_RATE );
        // A slot at the origin gives no direction, so the rotation is left unchanged.
        if( Vector3.Distance( move_pos, dist_pos ) > 0.0f )
        {
            //移動先へ向かうベクトル計算と、そのベクトルで進むための角度計算
            var vec = ( dist_pos - move_pos ).normalized;
            // This yaw turns forward toward vec. For example, vec (0,0,1) gives atan2(1,0) of 90,
            // minus 90, so 0, while vec (1,0,0) gives 180 minus 90, so 90.
            var rot = Mathf.Atan2( vec.z, - vec.x ) * Mathf.Rad2Deg - 90.0f;

            //案内矢印の向きを移動先へ回転させる
            effect_obj.transform.localRotation = Quaternion.Euler( 0.0f, rot, 0.0f );
            floor_icon.OffsetRot = new Vector3( 0.0f, rot, 0.0f );
        }

        effect_obj.transform.localPosition = draw_pos + new Vector3( 0.0f, 0.5f, 0.0f );

        //フロア番号とアイコンタイプをセットアップ
        floor_icon.Setup( m_dug_state.CurrentCourse, _encount, _idx );
        if( floor_icon.Type == DungeonFloorIcon.IconType.Door && _encount != DungeonEncountType.Exit )
        {
            // Doors other than the exit get a sub index computed from their slot.
            floor_icon.SubId = State.CurrentCourse.CalcPlaceSubIndex( _idx );
        }

        //ボス戦宝箱クリア済みで、ボスアイコンだったら、中身を隠したままにする
        //それ以外のボスアイコンだったら、ビックリを再生し、矢印は非表示
        if( m_is_boss_cleared == true )
        {
            //矢印を非表示にする
            var widgets = floor_icon.GetComponentsInChildren<UIWidget>();
            if( widgets != null )
            {
                foreach( var widget in widgets )
                {
                    widget.alpha = 0.0f;
                }
            }
        }
        else if( m_is_boss_cleared == false
            && floor_icon.Type == DungeonFloorIcon.IconType.Mine
        )
        {
            //採取地は移動先を指し示す
            Common.Utility.SetActive( effect_obj, true );
        }
        else if( _encount == DungeonEncountType.Exit )
        {
            //ドアアイコンは移動先を指し示す
            floor_icon.PlayPopup();
            Common.Utility.SetActive( effect_obj, true );
        }
        
        //座標を強制更新
        var sync = floor_icon.GetComponent<SyncTransform>();
        sync.UpdateSync();
    }
    
    /// <summary>宝箱とクエスチョンアイコン</summary>
    public void CreateEventIconBoxQue( DungeonState.Point _point )
    {
        //生成を行う必要があるアイコンを先に取得
        var list = new System.Collections.Generic.List< DungeonEventIconRoot.CreateInfo >();
        for( var i = 0; i < _point.EncountList.Length; i++ )
        {
            //対象のアイコンタイプ取得
            var icon_type = DungeonEventIconRoot.IconType.None;
            // Only TrapEncount encounters become boxes and only PrincessEncount encounters become question icons.
            // Other encounter types are skipped.
            if( ( DungeonEncountType )_point.EncountList[ i ] == DungeonEncountType.TrapEncount )
            {
                icon_type = DungeonEventIconRoot.IconType.Box;
            }
            else if( ( DungeonEncountType )_point.EncountList[ i ] == DungeonEncountType.PrincessEncount )
            {
                icon_type = DungeonEventIconRoot.IconType.Ques;
            }

            //アイコンタイプが無効は飛ばす
            if( icon_type == DungeonEventIconRoot.IconType.None )
            {
                continue;
            }

            //生成情報作成
            var create_info = new DungeonEventIconRoot.CreateInfo( icon_type, 0, _point.EncountOpenedList[ i ] );

            //生成情報リストに登録
            list.Add( create_info );
        }

        //アイコンを生成
        m_EventIconRoot.CreateIcons( list.ToArray() );

        //アニメーションしていない場合は表示
        if( m_EventIconRoot.IsAnimeReserved == false )
        {
            // The icons are shown directly only when no animation has been reserved on the root.
            m_EventIconRoot.ShowIcon();
        }
    }
    
    /// <summary>採取地アイコン</summary>
    public void CreateEventIconMine( DungeonState.Course _course )
    {
        //有効なアイコンの数を取得
        var enable_count = 0;
        // This counts the picks that are not in popup state.
        for( var i = 0; i < _course.PickList.Length; i++ )
        {
            if( _course.IsPickPopup( i ) == false )
            {
                enable_count++;
            }
        }

        //生成情報作成
        var create_infos = new DungeonEventIconRoot.CreateInfo[ _course.PickList.Length ];
        for( var i=0; i< create_infos.Length;i++ )
        {
            // The flag is positional, not per pick. For example, with 4 picks where picks 1 and 3
            // popped, enable_count is 2 and the flags are true, true, false, false.
            create_infos[ i ] = new DungeonEventIconRoot.CreateInfo( DungeonEventIconRoot.IconType.Mine, (int)_course.PickType, i < enable_count );
        }

        //アイコンを生成
        m_EventIconRoot.CreateIcons( create_infos );

        //アニメーションしていない場合は表示
        if( m_EventIconRoot.IsAnimeReserved == false )
        {
            m_EventIconRoot.ShowIcon();
        }
    }

    /// <summary>ルートアイコン切り替え</summary>
    public IEnumerator ChangeCourseIcon( GameObject _obj )
    {
        //ルート取得
        var state = m_dug_state.CurrentRank.SearchCourse( byte.Parse( _obj.name ) );

        //解放状態なら同じアイコンに終了
        if( state.IsOpened == true )
        {
            // The sound follows the current course's type rather than the clicked course.
            switch( m_dug_state.CurrentCourse.CourseType )
            {
                case DungeonCourseType.Boss: SoundManager.Play( SND_TYP.SE, SE_BOSS_ROUTE ); break;
                case DungeonCourseType.Gold: SoundManager.Play( SND_TYP.SE, SE_GOLD_ROUTE ); break;
                default: SoundManager.Play( SND_TYP.SE, SE_LEVEL_ROUTE ); break;
            }
            yield break;
        }

        //解放していない場合は煙エフェクトを生成して中継アイコンに切り替え
        var obj_effect = EffectManager.CreateGameObject( SMOKE_EFFECT );
        var offset = new Vector3( 0.0f, 0.0f, -10.0f );

        // The effect is placed in front of the icon by the z offset, flipped 180 degrees and
        // scaled up. All its children take the root's layer so the same camera renders them.
        obj_effect.transform.parent = m_SelectPartsRoot.transform;
        obj_effect.transform.localPosition = _obj.transform.localPosition + offset;
        obj_effect.transform.localRotation = Quaternion.Euler( 0.0f, 180.0f, 0.0f );
        obj_effect.transform.localScale = new Vector3( 240.0f, 240.0f, 240.0f );
        var child_transform_list = obj_effect.GetComponentsInChildren< Transform >();
        foreach( var trans in child_transform_list )
        {
            trans.gameObject.layer = m_SelectPartsRoot.gameObject.layer;
        }

        // DontRequireReceiver makes the message harmless if nothing handles AutoDelete. The wait
        // loop below ends only once the effect object is destroyed.
        obj_effect.SendMessage( "AutoDelete", SendMessageOptions.DontRequireReceiver );

        yield return new WaitForSeconds( 0.1f );

        // The icon is swapped 0.1 seconds into the smoke effect, using m_course_table keyed by the
        // object's name.
        ReleaseCourseIcon( m_course_table[ _obj.name ] );
        SoundManager.Play( SND_TYP.SE, SE_SMOKE_EFF );
            
        //エフェクト終了待ち
        while( obj_effect )
        {
            yield return null;
        }

        //ゲートが開く音=>ルートアイコンを探索する音へ
        var is_appear = false;
        var appear_se = -1;
        // Boss and Gold courses show the appear popup. Other courses only play the level sound
        // after 0.25 seconds.
        switch( m_dug_state.CurrentCourse.CourseType )
        {
            case DungeonCourseType.Boss: is_appear = true; appear_se = SE_BOSS_ROUTE; break;
            case DungeonCourseType.Gold: is_appear = true; appear_se = SE_GOLD_ROUTE; break;
            default: appear_se = SE_LEVEL_ROUTE; break;
        }

        if( is_appear == false )
        {
            yield return new WaitForSeconds( 0.25f );

            SoundManager.Play( SND_TYP.SE, appear_se );
            yield break;
        }
        else
        {
            Common.Utility.SetActive( m_appear_popup, true );
            var pop = m_appear_popup.GetComponent<ClearPopup>();
            if( pop )
            {
                pop.SetPopupPosition( _obj.transform.localPosition );

                if( appear_se != -1 )
                {
                    SoundManager.Play( SND_TYP.SE, appear_se ); 
                }

                pop.Play( ClearPopup.Type.APPEAR, null );

                // The popup stays active until it finishes playing and is then switched off.
                while( pop.IsPlaying == true )
                {
                    yield return null;
                }
            }
            Common.Utility.SetActive( m_appear_popup, false );
        }
    }
    
    /// <summary>シーン状態変化</summary>
    public IEnumerator ChangeScreenState( DungeonState.Screen _state )
    {
        // The screen's loop takes over (ChangeScreenRoutine sets the state's screen and changes the loop).
        new ChangeScreenRoutine { owner = this, _state = _state }.MoveNext();
        //選択画面へ諸々入れ替え
        if( _state == DungeonState.Screen.Select )
        {
            //位置とサイズを初期化
            yield return StartCoroutine( ResetSelectScreen() );
        }
    }

    /// <summary>中心地図・周辺マップを初期位置に戻す</summary>
    public IEnumerator ResetSelectScreen()
    {
        //スケールを最大にして、右下に配置しておく
        m_SelectPartsRoot.transform.localPosition = new Vector3( Common.UI.ScreenHalf.x, - Common.UI.ScreenHalf.y );
        m_SelectPartsRoot.transform.localScale = new Vector3( m_MaxZoomScale, m_MaxZoomScale, m_MaxZoomScale );
        m_SelectPartsRoot.alpha = 0.0f;
        yield break;
    }
    
    /// <summary>シーン状態変化</summary>
    public IEnumerator ChangeScreenActive( DungeonState.Screen _state, bool _is_active )
    {
        // Rank and Select share m_SelectRoot, and Search toggles three roots. Any other screen
        // toggles nothing but still starts the fade.
        switch( _state )
        {
            //階層・ルートを選択する画面
            case DungeonState.Screen.Rank:
            case DungeonState.Screen.Select:
                Common.Utility.SetActive( m_SelectRoot, _is_active );
                break;
            //フロアを見せる画面
            case DungeonState.Screen.Search:
                Common.Utility.SetActive( m_SearchRoot, _is_active );
                Common.Utility.SetActive( m_ClearSearchRoot, _is_active );
                Common.Utility.SetActive( m_CharaRoot, _is_active );
                break;
        }

        // A bottom-depth fade-out starts once the screen's roots are switched.
        MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
        yield break;
    }
    
    /// <summary>ルート名セットアップ</summary>
    public void SetupRouteName( bool _isVisible, float _fadeTime, string _text, bool _sub_title, byte _rank )
    {
        // Old labels are destroyed before the new ones are built, and the fade then starts from
        // the extreme set by _isVisible.
        DestroyRouteNameObj( m_RouteNamePartsRoot.gameObject );
        CreateRouteNameObj( m_RouteNamePartsRoot.gameObject, _text, _sub_title, _rank );
        ChangeRouteNameVisible( _isVisible, _fadeTime );
    }
    
    /// <summary>ルート名生成</summary>
    public void CreateRouteNameObj( GameObject _parent, string _text, bool _sub_title, byte _rank )
    {
        //共通定義
        var col = Color.white;
        var t_layer = _parent.layer;
        
        //ルート名の作成
        var text_base = MenuLayoutParts.CreateChild( "text", _parent, t_layer );
        text_base.transform.localPosition = Vector3.zero;
        text_base.transform.localRotation = Quaternion.identity;
        text_base.transform.localScale = Vector3.one;

        var map_text = text_base.AddComponent<UILabelGradation>();
        map_text.pivot = UIWidget.Pivot.Right;
        map_text.font = m_SkipStdFontSpacingY_8;
        map_text.text = _text;
        map_text.TopColor = col;
        map_text.BottomColor = col;
        map_text.effectStyle = UILabelGradation.EffectGradation.None;
        map_text.effectColor = Color.black;
        map_text.effectDistance = Vector2.one * 2.0f;
        map_text.effectDistanceShadow = Vector2.one * 5.0f;
        map_text.transform.localScale = new Vector3( 30.0f, 30.0f, 1.0f );

        //ダンジョン専用表示
        if( _rank != 0 )
        {
            map_text.pivot = UIWidget.Pivot.TopLeft;
            map_text.transform.localPosition = new Vector3( 32.0f, -96.0f, 0.0f );

            //消費スタミナ
            var costStr = string.Empty;
            // The stamina cost depends on the player's status card. If the rank is not found,
            // neither the icon nor the number is created.
            var mdQuest = GameDataManager.DungeonConfig.SearchRank( _rank );
            if( mdQuest != null )
            {
                costStr = mdQuest.GetUseStamina( PlayDataManager.PlayerData.StatusCard ).ToString();
            }

            //表示
            if( mdQuest != null )
            {
                var stamina_ico = MenuLayoutParts.CreateChild( "stamina_ico", _parent, t_layer );
                MenuLayoutParts.CreateSprite( stamina_ico, m_DungeonCommon2Atlas, UIWidget.Pivot.TopLeft, "ico_stamina", 0 );
                stamina_ico.transform.localPosition = new Vector3( 26.0f, -174.0f, 0.0f );
            }
       
            //表示
            if( string.IsNullOrEmpty( costStr ) == false )
            {
                var stamina_num = MenuLayoutParts.CreateChild( "font_stamina_num2", _parent, t_layer );

                var num = stamina_num.AddComponent<UILabelGradation>();
                num.pivot = UIWidget.Pivot.Center;
                num.font = m_KafuTechnoStdFont;
                num.text = costStr;
                num.TopColor = col;
                num.BottomColor = col;
                num.effectStyle = UILabelGradation.EffectGradation.Shadow;
                num.effectColor = new Color32( 0x1B, 0x1B, 0x1B, 0xFF );
                num.effectDistance = Vector2.one * 2.0f;
                num.transform.localPosition = new Vector3( 160.0f, -188.0f, 0.0f );
                num.transform.localScale = new Vector3( 24.0f, 24.0f, 1.0f );
            }
        }
        else
        {
            if( !_sub_title )
            {
                //サブタイトル出してなかったら
                map_text.pivot = UIWidget.Pivot.TopLeft;
                map_text.transform.localPosition = new Vector3( 23.0f, -57.0f, 0.0f );
                map_text.transform.localScale = new Vector3( 30.0f, 30.0f, 1.0f );
            }
            else
            {
                //サブタイトルあったら
                map_text.pivot = UIWidget.Pivot.TopLeft;
                map_text.transform.localPosition = new Vector3( 32.0f, -96.0f, 0.0f );
            }
        }
    }
    
    /// <summary>ルート名破棄</summary>
    public void DestroyRouteNameObj( GameObject _parent )
    {
        // Every object under the parent that carries a UIWidget is destroyed.
        // GetComponentsInChildren also includes the parent itself if it has one.
        var label_list = _parent.GetComponentsInChildren<UIWidget>();
        foreach( var child in label_list )
        {
            Destroy( child.gameObject );
        }
    }
    
    /// <summary>ルート名表示切り替え</summary>
    public void ChangeRouteNameVisible( bool _isVisible, float _fadeTime )
    {
        // from is always the opposite of to, so each call animates the whole range, either 0 to 1
        // or 1 to 0, whatever the panel's current alpha.
        var to = _isVisible == true ? 1.0f : 0.0f;
        var from = 1.0f - to;
        m_coroutiner.Start( Common.Enumerator.TimeAnimation( (p,      r) => { var a= ( UIPanel )p; var v = Mathf.Lerp( from, to, r ); a.alpha = v; }, 
            m_RouteNamePartsRoot, _fadeTime ) );
    }
    
    
    /// <summary>キャンプへ移動する手続き</summary>
    public IEnumerator ChangeSceneToCamp()
    {
        //キャンプシーンへ
        var prm = new ChangeSceneParam();
        prm.next_scene = 4;
        prm.main_map_id = m_main_map_id;
        SceneManager.RequestEndScene( gameObject, prm );
        // Setting m_is_scene_end keeps MovePlayer and RunEvent from re-enabling UI control after
        // this request.
        m_is_scene_end = true;
        yield break;
    }

    /// <summary>採取シーンへ移動する手続き</summary>
    public IEnumerator ChangeSceneToMine( PickingManager.PickingType _pickType )
    {
        //移動シーン前に少し溜めを入れる
        SoundManager.StopBGM( 1.5f );
        // The request waits until both the fade and the blur have finished, while the BGM fades
        // out over 1.5 seconds.
        MenuFade.PlayFadeOut( false, m_SecEnemyEncountFade, MenuFade.FadeDepth.Top, true );
        while ( MenuFade.IsPlaying() || MenuFade.IsBluring )
        {
            yield return null;
        }

        //シーンUIのステータスをONにして、シーン終了時遷移演出中もステータスが見えるようにしておく。
        Common.Utility.SetActive( SceneUIScript.Instance, true );

        //採取シーンへ
        var prm = new ChangeSceneParam();
        prm.next_scene = 2;
        prm.picking_type = (int)_pickType;
        // The pick level and encounter id are both resolved from the same picking type.
        prm.picking_lv = GetPickPointLv( _pickType );
        prm.encount_id = GetPickEncountId( _pickType );
        SceneManager.RequestEndScene( gameObject, prm );
        m_is_scene_end = true;
        yield break;
    }
    
    /// <summary>special値からID取得</summary>
    public ulong GetBattleEncountId( GDSEncountConfig.TYPE _encount_type )
    {
        //ハウントはハウントのエリアIDを、ダンジョンは解放されたサブマップのエリアIDを渡す
        if( IsHauntDungeon == true )
        {
            var haunt_info = PlayDataManager.DungeonStatus.DungeonHaunt;
            return GDSEncountConfig.MakeEncountID( haunt_info.AreaId, haunt_info.StoneLv, _encount_type );
        }
        return GDSEncountConfig.MakeEncountID( m_cur_map_id, m_dug_state.CurrentRank.Id, _encount_type );
    }
}
