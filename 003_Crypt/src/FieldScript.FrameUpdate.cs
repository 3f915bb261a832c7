/*
 * Per-frame driver for the field map screen, written as one part of the FieldScript partial class.
 * Update runs the logic: it advances the shared coroutine, locks or unlocks groups of menus around
 * field events and auto movement, refreshes quest name plates, decides whether the stamina window
 * stays open, and tracks multi-touch to block drag scrolling. LateUpdate then refreshes the
 * visuals (icon and route fades, name plate pushing, player, boss and NPC models) and may queue a
 * world shuffle event. Both return early until m_is_started is set, and while a map reset or
 * m_is_change_daimaseki is in progress. The remaining methods track the current point, count down
 * encounters, test screen-space boxes and pass map icon input on to the matching field button.
 */
using UnityEngine;
using System;

public partial class FieldScript : MenuManagerBase {
  void Update () {
    if( m_is_started == false ){
      return;
    }
    if( m_is_reset_map == true )	{
      return;
    }
    if( m_is_change_daimaseki == true ){
      return;
    }

    // Advances the shared coroutine by exactly one step for each frame that gets past the three
    // guards above.
    m_coroutiner.MoveNext();

    // While a grand boss appearance event is queued, the menus are disabled. The combined state
    // test stops this from being applied again once the group reads ShowButDisable. FieldPoint is
    // disabled as well, even though it is not part of the test mask.
    if( FieldEvent.IsStackEvent( FieldEvent.TYPE.GRAND_BOSS_APPER ) == true
        && MenuStateCtrl.GetMenuState(
          MenuStateCtrl.MenuMask.SubMenuMain
          | MenuStateCtrl.MenuMask.SubMenuMyChara
          | MenuStateCtrl.MenuMask.SubMenuProp
          | MenuStateCtrl.MenuMask.SubMenuMake
          | MenuStateCtrl.MenuMask.SubMenuMyHome
          | MenuStateCtrl.MenuMask.SubMenuBack
          | MenuStateCtrl.MenuMask.SubMenuReturn
          | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
          | MenuStateCtrl.MenuMask.FieldMain
          | MenuStateCtrl.MenuMask.FieldCamp
          | MenuStateCtrl.MenuMask.FieldMenuSubSearch
          | MenuStateCtrl.MenuMask.FieldMenuSubHeal
          | MenuStateCtrl.MenuMask.FieldMenuSubShop
          | MenuStateCtrl.MenuMask.FieldMenuSubTicket
          | MenuStateCtrl.MenuMask.FieldMenuSubBanner
        ) != MenuStateCtrl.MenuState.ShowButDisable ){
      //大変身開始
      //大変身中は操作できないように
      MenuStateCtrl.SetMenuStateDisable(
        MenuStateCtrl.MenuMask.SubMenuMain
        | MenuStateCtrl.MenuMask.SubMenuMyChara
        | MenuStateCtrl.MenuMask.SubMenuProp
        | MenuStateCtrl.MenuMask.SubMenuMake
        | MenuStateCtrl.MenuMask.SubMenuMyHome
        | MenuStateCtrl.MenuMask.SubMenuBack
        | MenuStateCtrl.MenuMask.SubMenuReturn
        | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
        | MenuStateCtrl.MenuMask.FieldMain
        | MenuStateCtrl.MenuMask.FieldPoint
        | MenuStateCtrl.MenuMask.FieldCamp
        | MenuStateCtrl.MenuMask.FieldMenuSubSearch
        | MenuStateCtrl.MenuMask.FieldMenuSubHeal
        | MenuStateCtrl.MenuMask.FieldMenuSubShop
        | MenuStateCtrl.MenuMask.FieldMenuSubTicket
        | MenuStateCtrl.MenuMask.FieldMenuSubBanner
      );
    }
    
    // FieldEvent.Update only runs when field events are enabled. Once it returns true with no
    // events left, any menus left disabled are restored and UI control is handed back.
    if( m_is_enable_field_event &&  FieldEvent.Update() && FieldEvent.eventNum <= 0 ) {
      if( MenuStateCtrl.GetMenuState(
          MenuStateCtrl.MenuMask.SubMenuMain
          | MenuStateCtrl.MenuMask.SubMenuMyChara
          | MenuStateCtrl.MenuMask.SubMenuProp
          | MenuStateCtrl.MenuMask.SubMenuMake
          | MenuStateCtrl.MenuMask.SubMenuMyHome
          | MenuStateCtrl.MenuMask.SubMenuBack
          | MenuStateCtrl.MenuMask.SubMenuReturn
          | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
          | MenuStateCtrl.MenuMask.FieldMain
          | MenuStateCtrl.MenuMask.FieldCamp
          | MenuStateCtrl.MenuMask.FieldMenuSubSearch
          | MenuStateCtrl.MenuMask.FieldMenuSubHeal
          | MenuStateCtrl.MenuMask.FieldMenuSubShop
          | MenuStateCtrl.MenuMask.FieldMenuSubTicket
          | MenuStateCtrl.MenuMask.FieldMenuSubBanner
        ) == MenuStateCtrl.MenuState.ShowButDisable ){
          MenuStateCtrl.ResetMenuStateDisable(
            MenuStateCtrl.MenuMask.SubMenuMain
            | MenuStateCtrl.MenuMask.SubMenuMyChara
            | MenuStateCtrl.MenuMask.SubMenuProp
            | MenuStateCtrl.MenuMask.SubMenuMake
            | MenuStateCtrl.MenuMask.SubMenuMyHome
            | MenuStateCtrl.MenuMask.SubMenuBack
            | MenuStateCtrl.MenuMask.SubMenuReturn
            | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
            | MenuStateCtrl.MenuMask.FieldMain
            | MenuStateCtrl.MenuMask.FieldPoint
            | MenuStateCtrl.MenuMask.FieldCamp
            | MenuStateCtrl.MenuMask.FieldMenuSubSearch
            | MenuStateCtrl.MenuMask.FieldMenuSubHeal
            | MenuStateCtrl.MenuMask.FieldMenuSubShop
            | MenuStateCtrl.MenuMask.FieldMenuSubTicket
            | MenuStateCtrl.MenuMask.FieldMenuSubBanner
          );
      }
      GameManager.EnableUIControl();
    }
    
    // The flag is consumed here: plates receive the current quest destination, the sub menu
    // refreshes, and the flag is cleared so this work runs once per change.
    if( PlayDataManager.IsQuestStatusChangeMenu ) {
      if( this.m_field_name_plates != null ) {
        PlayDataManager.QuestDestinationInfo info = PlayDataManager.CurrentQuestDestInfo( true );
        foreach( FieldNamePlate name_plate in this.m_field_name_plates ) {
          name_plate.UpdateQuest( info );
        }
      }
      m_field_menu_sub.UpdateState();
      PlayDataManager.IsQuestStatusChangeMenu = false;
    }

    //下の方でやろうとしたが取得できなかった場合があり、安全のためupdateで取得
    if(m_edit_chara == null) {
      // Retried every frame until a component is found; UpdateNamePlatePos returns early while
      // this is still null.
      m_edit_chara = m_move_player.GetComponentInChildren<EditChara>();
    }

    // is_stamina_stop decides whether the stamina window may stay open. When it ends up false, a
    // window that is showing is hidden further down.
    bool is_stamina_stop = false;
    GDDPlayerData player = PlayDataManager.PlayerData;
    GDSOutSideParam.OutSideParam oparam = GameDataManager.OutSideParam.Param;
    
    // The checks in this block only run when stamina is short for entering a dungeon route. Item
    // icons are looked up by the hash of the current point name, so the dictionary must be keyed
    // with the same string hash.
    if(player.IsEnableStaminaPoint( GameDataManager.OutSideParam.delta_stamina_point_dungeon_route_in ) == false ) {
      string cur_point_name = player.CurMapPoint;

      if( string.IsNullOrEmpty(cur_point_name) == false && m_item_icon_info != null ) {
        int key = cur_point_name.GetHashCode();
        if( m_item_icon_info.ContainsKey(key) == true ) {
          ItemIconPointInfo info = m_item_icon_info[key];
          if( info != null ) {
             // True only for an icon of type 5, or of type 6 with m_param 2, and only when
             // m_get_flg is set.
             is_stamina_stop = (
               ( info.m_icon_type == 5 ) || 
               ( info.m_icon_type == 6 && info.m_param == 2 )
             ) && info.m_get_flg;
          }
        }
      }

      uint map_id = m_field_config.GetPlaceMapID(PlayDataManager.PlayerData.CurMapPoint);
      GDSMapConfig.MapBase mapbase = m_map_config.SearchMapBase(map_id);
      // A story haunt point keeps the window open whatever the icon check decided.
      if( mapbase != null && mapbase.point_type == GDSMapConfig.POINT_TYPE.STORY_HAUNT ) {
        is_stamina_stop = true;
      }
      
      GDSFieldConfig.FieldObject field_object = m_field_config.SearchObjectFromPoint( PlayDataManager.PlayerData.CurMapPoint );
      // This is a plain assignment. When the point's field object meets its open condition, the
      // result becomes whether that object is ENTER_SELECT, replacing what the icon and map checks
      // set.
      if( field_object != null && field_object.GetOpenCond() == true ) {
        is_stamina_stop = (field_object.type == GDSFieldConfig.OBJECT_TYPE.ENTER_SELECT);
      }

    }

    // Independent of the block above: lacking stamina for a field battle point keeps the window
    // open in every case.
    if( player.IsEnableStaminaPoint(oparam.delta_stamina_point_field_battle_point) == false ) {
      is_stamina_stop = true;
    }

    // The grand boss cost only counts when the current button is the map monster's, matched by
    // GameObject name.
    if( player.IsEnableStaminaPoint(oparam.delta_stamina_point_field_graboss_point) == false
        && (m_map_monster != null && m_now_button.name == m_map_monster.name ) ) {
        is_stamina_stop = true;
    }

    if( is_stamina_stop == false && m_stamina_window != null && m_stamina_window.IsShow == true ) {
      m_stamina_window.Hide();
    }

    if( GameManager.IsEnableUIControl() == true ) {
      int touch_count = InputTouch.GetTouchCount();
      // The lock engages at two or more touches and releases only once every finger lifts, so
      // going from two touches to one stays locked. Touches are only sampled while UI control is
      // enabled.
      if( m_is_scroll_lock == false && touch_count >= 2 ) {
        m_is_scroll_lock = true;
      } else if( m_is_scroll_lock == true && touch_count <= 0 ) {
        m_is_scroll_lock = false;
      }
    }

    //スワイプ・ピンチの処理をマルチタッチ中に行わないようにする
    if( m_DragPanelContent != null ) {
      // Drag panel scrolling stays off for as long as the lock holds.
      m_DragPanelContent.enabled = ( m_is_scroll_lock == false );
    }

    // This only switches the ride button on once a mount item exists; it is never switched off
    // here.
    if( m_FieldMenu.IsRideButtonActive == false 
        && PlayDataManager.PlayerData.MountItem > 0 ) {
      m_FieldMenu.IsRideButtonActive = true;
    }
    
    // During auto movement the sub menus and the field sub menus are disabled, while FieldMain and
    // FieldPoint are left as they are.
    if( (m_is_auto_moving == true)
      && ( MenuStateCtrl.GetMenuState(
          MenuStateCtrl.MenuMask.SubMenuMain
          | MenuStateCtrl.MenuMask.SubMenuMyChara
          | MenuStateCtrl.MenuMask.SubMenuProp
          | MenuStateCtrl.MenuMask.SubMenuMake
          | MenuStateCtrl.MenuMask.SubMenuMyHome
          | MenuStateCtrl.MenuMask.SubMenuBack
          | MenuStateCtrl.MenuMask.SubMenuReturn
          | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
          | MenuStateCtrl.MenuMask.FieldMain
          | MenuStateCtrl.MenuMask.FieldCamp
          | MenuStateCtrl.MenuMask.FieldMenuSubSearch
          | MenuStateCtrl.MenuMask.FieldMenuSubHeal
          | MenuStateCtrl.MenuMask.FieldMenuSubShop
          | MenuStateCtrl.MenuMask.FieldMenuSubTicket
          | MenuStateCtrl.MenuMask.FieldMenuSubBanner
        ) != MenuStateCtrl.MenuState.ShowButDisable ) ) {
        //リダイレクト中は操作できないように
      MenuStateCtrl.SetMenuStateDisable(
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
    }

  }

  void LateUpdate () {
    if( m_is_started == false ){
      return;
    }
    if( m_is_reset_map == true )  {
      return;
    }
    if( m_is_change_daimaseki == true ){
      return;
    }

    // Unity runs LateUpdate after every Update, so these visual refreshes, in this fixed order,
    // see this frame's input and menu state.
    UpdateMapIcon( false );
    UpdateNamePlatePos();
    
    UpdateWorldShuffleTime();
    
    UpdateFieldPlayer();
    
    UpdateGrandBoss();
    
    UpdateFieldObjModel();
    
    ShowRankingPullMsg();

    SetAutoMoveEvent();
    
    // A world shuffle is queued only when all of these hold: the event queue is empty, no place
    // event is running, the player is not moving, the start scene state is reached, the battle
    // search menu is closed, field events are enabled, and the stop_ui group is not disabled.
    // stop_ui leaves out FieldCamp and FieldPoint.
    if( FieldEvent.eventNum <= 0 ) {
      MenuStateCtrl.MenuMask stop_ui = MenuStateCtrl.MenuMask.SubMenuMain
          | MenuStateCtrl.MenuMask.SubMenuMyChara
          | MenuStateCtrl.MenuMask.SubMenuProp
          | MenuStateCtrl.MenuMask.SubMenuMake
          | MenuStateCtrl.MenuMask.SubMenuMyHome
          | MenuStateCtrl.MenuMask.SubMenuBack
          | MenuStateCtrl.MenuMask.SubMenuReturn
          | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
          | MenuStateCtrl.MenuMask.FieldMain
          | MenuStateCtrl.MenuMask.FieldMenuSubSearch
          | MenuStateCtrl.MenuMask.FieldMenuSubHeal
          | MenuStateCtrl.MenuMask.FieldMenuSubShop
          | MenuStateCtrl.MenuMask.FieldMenuSubTicket
          | MenuStateCtrl.MenuMask.FieldMenuSubBanner;
      bool is_event_start = ( m_is_place_event_running == false
                             && m_is_moving == false
                             && m_is_start_scene_state == true
                             && m_field_menu_sub.IsShowBattleSearchMenu == false
                              && m_is_enable_field_event == true
                           );
      if( m_shuffle_flg == true && is_event_start == true
          && MenuStateCtrl.GetMenuState( stop_ui ) != MenuStateCtrl.MenuState.ShowButDisable ) {
        FieldEvent.AddEvent( new FieldEventWorldShuffle( new FieldEventWorldShuffle.ShuffleEvent( EventWorldShuffle ) ) );
      }
    }
  }
    
  void UpdateMapIcon ( bool _is_quick ) {

    FieldMapScaller.IconScaleMode scale_mode = m_MapScaller.ScaleMode;

    // ratio is this frame's fade step. With m_IconFadeTime at 0.5 and 60 fps it is about 0.033, so
    // a full fade takes 30 frames; _is_quick uses 1 so that a single call finishes any fade.
    float ratio = Time.deltaTime / m_IconFadeTime;

    if( _is_quick ) {
      ratio = 1.0f;
    }
    
    // m_move_max_alpha moves toward 0 while routes are hidden and toward 1 otherwise, clamped to
    // that range. Buttons, name plates and the main road line use it as their alpha ceiling.
    if( IsHideRoute == true ) {
      m_move_max_alpha = Mathf.Max( m_move_max_alpha - ratio, 0.0f );
    } else {
      m_move_max_alpha = Mathf.Min( m_move_max_alpha + ratio, 1.0f );
    }

    Quaternion rotate_icon;
    Quaternion rotate = m_FrontCamera.transform.rotation;

    // Only the camera's pitch is kept, so icons tilt with the camera but never turn about the
    // other axes.
    rotate_icon = Quaternion.Euler( rotate.eulerAngles.x, 0, 0 );
  
    if( m_field_buttons != null ) {
      FieldButton.UpdateButtonAlpha( ratio, m_move_max_alpha, scale_mode );
      foreach( FieldButton button in m_field_buttons ) {
        button.UpdateButton( ratio, scale_mode, m_ButtonColliderScale, rotate_icon, m_now_button );
      }
    }
    
    if( m_field_item_icons != null ) {
      FieldItemIcon.UpdateIconAlpha( ratio, scale_mode );
      foreach( FieldItemIcon icon in m_field_item_icons ) {
        icon.UpdateIcon( rotate_icon );
      }
    }     
    
    if( m_field_name_plates != null ) {
      foreach( FieldNamePlate name_plate in m_field_name_plates ) {
        FieldNamePlate plate = name_plate;
        plate.UpdatePos( m_CharaCamera );
        // UpdateWidgetAlpha receives a setter and a getter for the widget's alpha and, in this
        // overload, a source for its ceiling. The per-iteration copy gives each lambda its own
        // plate.
        UpdateWidgetAlpha( ( float a ) => plate.Alpha = a
                         ,  () => plate.Alpha
                          , () => { return m_move_max_alpha; }
                          , ratio, scale_mode              
                         );

      }
    }

    if( m_map_icon_list != null ) {
      foreach( FieldMapIcon map_icon in m_map_icon_list ) {
        FieldMapIcon icon = map_icon;
        // Map icons and arrows use the overload without a ceiling source.
        UpdateWidgetAlpha( ( float a ) => icon.Alpha = a
                         ,  () => icon.Alpha
                         , ratio, scale_mode              
                         );
      }
    }

    if(m_map_obj_icon_list != null) {
      foreach(FieldMapIcon map_icon in m_map_obj_icon_list) {
        // Object icons are locked in every scale mode except Center.
        map_icon.IsLock = !(scale_mode == FieldMapScaller.IconScaleMode.Center);
      }
    }

    //レイアウト崩してもいいため、移動できるプレートもアルファ値をいじるだけにする
    if( m_MovePointSprite != null ) {
      UpdateWidgetAlpha( ( float a ) => m_MovePointSprite.alpha = a
                       ,  () => m_MovePointSprite.alpha
                      , () => { return m_move_point_max_alpha; }
                       , ratio, scale_mode              
                       );
    }

    if( m_arrow_sprites != null ) {
      foreach( UISprite arrow in m_arrow_sprites ) {
        // Unity's bool conversion skips arrows that are null or destroyed.
        if( arrow == false ) { continue; }
        UpdateWidgetAlpha( (float a) => arrow.alpha = a
                         , () => arrow.alpha
                         , ratio, scale_mode );
      }
    }

    if( m_RoadObject ) {
      Liner liner = m_RoadObject.GetComponent<Liner>();
      if( liner ) {
        UpdateWidgetAlpha( (float a) => liner.alpha = a
                         , () => liner.alpha
                        , () => { return m_move_max_alpha; }
                         , ratio, scale_mode );
        // The road line's alpha after this frame's fade is stored in m_road_line_max_alpha.
        m_road_line_max_alpha = liner.alpha;
      }

      if( m_road_line_obj != null ) {
        foreach( var line in m_road_line_obj ) {
          Liner route = line;
          if( route != null ) {
            // Route lines and the pen take their ceiling from the x of a tween object's local
            // position, so animating that transform drives their fade.
            UpdateWidgetAlpha( (float a) => route.alpha = a
                             , () => route.alpha
                             , () => { return m_TweenRoadAlpha.transform.localPosition.x; }
                             , ratio, scale_mode
                             );
          }
        }
      }

      if( true == m_SpritePen && m_SpritePen.gameObject.activeSelf  ) {
        UpdateWidgetAlpha( (float a) => m_SpritePen.alpha = a
                         , () => m_SpritePen.alpha
                         , () => { return m_TweenPenAlpha.transform.localPosition.x; }
                         , ratio, scale_mode );
        m_SpritePen.transform.rotation = rotate_icon;
      }
    }
    
    if( m_turtle_race != null ) {
      // The turtle race is driven by the device's local clock, not by game time.
      m_turtle_race.UpdateTurtleRace( DateTime.Now, rotate_icon );
    }
  }
  
  void UpdateNamePlatePos () {
    if( m_target_button == null ) { return; }
    
    if( m_edit_chara == null ) {
      return;
    }
    
    // Step sizes scale with frame time: at 60 fps moveSpeed is 0.5 and fMovePower is 1.0 per
    // frame.
    float moveSpeed = Time.deltaTime * 30.0f; // 名プレ移動単位
    float fMovePower = moveSpeed * 2;         // 名プレプレが重なった時のお互い押しあう力

    //スクリーンからｙ向きユニットの長さを取る
    float pixel_px = Common.UI.ScreenSize.y / Screen.height;
    
    //スクリーンの余白を取る
    float space_px = ( Screen.width - pixel_px * Common.UI.ScreenSize.x ) * 0.5f;

    // Screen x values are shifted by space_px and then multiplied by adjust_ratio, so the
    // character box and the plate boxes are compared in one coordinate space.
    float adjust_ratio = NGUIUtilPos.GetAdjustRation( m_UIRoot );

    Transform charaTransform = m_edit_chara.transform; // キャラ

    Vector3 pos = charaTransform.localPosition;
    Vector2 scale = Vector2.Scale( (Vector2)m_edit_chara.transform.localScale, new Vector2( 1.0f, 1.2f ) );

    // キャラとの確認をする名プレ
    // スクリーン座標でキャラ上の名プレが押し下げられる処理
    // キャラに最も近い名プレを見つけます
    float min_dist = float.MaxValue;
    FieldNamePlate chara_name_plate = null;

    // Distance is measured from the field button that has the plate's Id, not from the plate
    // itself, and the closest one wins. With no plates the method returns just below.
    foreach( FieldNamePlate name_plate in m_field_name_plates ) {
      float dist = (
        Vector3.Distance( m_button_hash_list[ name_plate.Id ].transform.position, m_edit_chara.transform.position )
      );
      if( dist < min_dist ) {
        min_dist = dist;
        chara_name_plate = name_plate;
      }
    }

    if( chara_name_plate == null ) { return; }
    
    // 最も近い名プレ見つかった
    // キャラのスクリーン座標取得 キャラ分の矩形にしていたが名プレと同じ座標系に変更するために、ア調子を座標に使わないことに変更
    Vector2 ltChara = CalcScreenPos( m_CharaCamera, charaTransform, pos + new Vector3(  - scale.x * 0.5f,  scale.y * 2.0f ) );
    Vector2 rbChara = CalcScreenPos( m_CharaCamera, charaTransform, pos + new Vector3(    scale.x * 0.5f,  0.0f ) );

    // Swaps so that lt holds the smaller x and y, which IsIntersectBox relies on.
    if( ltChara.x > rbChara.x ) {
      float tmp = rbChara.x;
      rbChara.x = ltChara.x;
      ltChara.x = tmp;
    }

    if( ltChara.y > rbChara.y ) {
      float tmp = rbChara.y;
      rbChara.y = ltChara.y;
      ltChara.y = tmp;
    }
    
    ltChara.x -= space_px;
    rbChara.x -= space_px;

    ltChara *= adjust_ratio;
    rbChara *= adjust_ratio;

    // The debug sprites show the two boxes only when m_IsDebugShowLMAndNPCollision is set; y is
    // negated back for the UI.
    if( m_TestSprite1 != null ) { m_TestSprite1.gameObject.SetActive( m_IsDebugShowLMAndNPCollision ); }
    if( m_TestSprite2 != null ) { m_TestSprite2.gameObject.SetActive( m_IsDebugShowLMAndNPCollision ); }
    
    if( m_TestSprite1 != null && m_IsDebugShowLMAndNPCollision == true ) {
      Vector2 middle = ( Vector2.Lerp( ltChara, rbChara, 0.5f ) );
      m_TestSprite1.transform.localPosition = new Vector3( middle.x, -middle.y );
      m_TestSprite1.transform.localScale = new Vector3( rbChara.x - ltChara.x, rbChara.y - ltChara.y, 1.0f );
    }
    
    if( m_field_name_plates != null ) {
      foreach( FieldNamePlate name_plate in m_field_name_plates ) {
        Transform nameTransform = name_plate.transform;
        Vector2 half = name_plate.NamePlateSize * 0.5f;

        // 名プレがキャラに被さってしまった時の処理
        Vector3 namePlatePos = ( nameTransform.localPosition );
        int state = 0; // 0 変化なし / 1 押し上げ  / -1 押し下げ
        
        // Only the nearest plate is tested for overlap. Every other plate keeps state 0 and drifts
        // back to zero below.
        if( chara_name_plate.Id == name_plate.Id ) {
          Vector2 ltNamePlate = CalcScreenPos( m_NamePlateCamera, nameTransform, namePlatePos + new Vector3(  - half.x,  half.y ) );
          Vector2 rbNamePlate = CalcScreenPos( m_NamePlateCamera, nameTransform, namePlatePos + new Vector3(    half.x,  - half.y ) );
          
          ltNamePlate.x -= space_px;
          rbNamePlate.x -= space_px;

          ltNamePlate *= adjust_ratio;
          rbNamePlate *= adjust_ratio;
          
          if( m_TestSprite2 != null ) {
            m_TestSprite2.gameObject.SetActive( m_IsDebugShowLMAndNPCollision );
            if( m_IsDebugShowLMAndNPCollision == true ) {
              Vector2 middle = ( Vector2.Lerp( ltNamePlate, rbNamePlate, 0.5f ) );
              m_TestSprite2.transform.localPosition = new Vector3( middle.x, -middle.y );
              m_TestSprite2.transform.localScale = new Vector3( rbNamePlate.x - ltNamePlate.x, rbNamePlate.y - ltNamePlate.y, 1.0f );
            }
          }
          
          if( IsIntersectBox( ltChara, rbChara, ltNamePlate, rbNamePlate ) == true ) {
            
            // キャラと名プレの被さり面積が大きい又は犠牲高さが大きいほうを選択し相手方向に移動ようとする
            Vector2 intersection = (Vector2)Vector3.Lerp( ltChara, rbChara, 0.8f );
            float height_top_dif    = Mathf.Sqrt( ( intersection.y - ltNamePlate.y ) * ( intersection.y - ltNamePlate.y ) );
            float height_bottom_dif = Mathf.Sqrt( ( intersection.y - rbNamePlate.y ) * ( intersection.y - rbNamePlate.y ) );
            
            if( height_top_dif > height_bottom_dif ) {
              state = 1;            
            } else {
              state = -1;
            }
          }
        }
        
        // 結果を元へオフセットポジションに反映させる
        MenuCommonObject obj = name_plate.gameObject.GetComponent<MenuCommonObject>();
        // The result goes into MenuCommonObject.OffsetPosition; the plate's own local position is
        // not written.
        Vector3 offset = obj.OffsetPosition;
        
        if( state != 0 ) {
          // 重ならなくなる限界まで移動できて、残りの距離によりスピードを変えながら動かす
          offset.y += state * fMovePower;
          offset.y = Common.Math.Limit( offset.y, -40.0f, 40.0f );
        } else if( chara_name_plate.Id == name_plate.Id ) {
          // 名寄リが左右にキャラの横面より大きいかどうかチェックして
          // どっかに引っかかるならオフセットポジションを元へ戻す
          float move_power = Mathf.Sign( offset.y ) * fMovePower;
          Vector2 checkLtNamePlate = CalcScreenPos( m_NamePlateCamera, nameTransform, namePlatePos + new Vector3(  - half.x,  half.y - move_power ) );
          Vector2 checkRbNamePlate = CalcScreenPos( m_NamePlateCamera, nameTransform, namePlatePos + new Vector3(    half.x,  - half.y - move_power ) );

          checkLtNamePlate.x -= space_px;
          checkRbNamePlate.x -= space_px;

          checkLtNamePlate *= adjust_ratio;
          checkRbNamePlate *= adjust_ratio;

          if( IsIntersectBox( ltChara, rbChara, checkLtNamePlate, checkRbNamePlate ) == false ) {
            if( offset.y != 0 ) {
              offset.y -= move_power;
            }
            // Offsets under 1 snap to zero, because a fraction smaller than one step would
            // otherwise be overshot every frame.
            if( Mathf.Abs( offset.y ) < 1 ) {
              offset.y = 0;
            }
          }
        } else {
          // Plates that are not the nearest one ease back to zero without any overlap check.
          if( offset.y != 0 ) {
            offset.y -= Mathf.Sign( offset.y ) * fMovePower;
          }
          if( Mathf.Abs( offset.y ) < 1 ) {
            offset.y = 0;
          }
        }
        
        obj.OffsetPosition = offset;
      }
    }
  }
  
  /// <summary>
  /// _pos is in the parent's local space. The transform is moved there only long enough to read its
  /// world position and is then restored, so the call leaves it unchanged. y is flipped so that it
  /// grows downward, matching the boxes above.
  /// </summary>
  Vector2 CalcScreenPos( Camera _camera, Transform _trans, Vector3 _pos ) {
    Vector3 origin = _trans.localPosition;
    
    _trans.localPosition = _pos;
    
    Vector3 world_pos = _trans.position;
    
    _trans.localPosition = origin;
    
    Vector2 pos = _camera.WorldToScreenPoint( world_pos );
    
    // スクリーン座標系ではy値が上下逆転してしまうので、スクリーンの対象（縦）幅を引くことによって
    // スクリーン座標の向きに調整する
    pos.y = Screen.height - pos.y;
    
    return pos;
  }
  
  Vector2 CalcWorldPos( Camera _camera, Transform _trans, Vector3 _pos ) {
    // Converts _pos with the camera's ScreenToWorldPoint and keeps only x and y.
    return (Vector2)_camera.ScreenToWorldPoint( _pos );
  }
  
  bool IsIntersectBox( Vector2 tl1, Vector2 rb1, Vector2 tl2, Vector2 rb2 ) {
    // Inclusive overlap test for boxes whose top-left is not greater than their bottom-right on
    // either axis. Boxes that only share an edge count as intersecting, for example one ending at
    // x 100 and another starting at x 100.
    if( tl1.x <= rb2.x && rb1.x >= tl2.x && tl1.y <= rb2.y && rb1.y >= tl2.y ) {
      return true;
    }
    return false;
    
  }

  void UpdateMove() {
    // Counts down one step per call, stops at zero, and prints the remaining count each call.
    if( m_encount_move_count > 0 ) {
      m_encount_move_count--;
    }
    print( "Next Encount[" + m_encount_move_count + "]" );
  }
  
  public void UpdateEncountRandom() {
    // A positive ENC_RATE_UP skill value moves both bounds down by 2, each floored at 1; any other
    // value moves them up by 2. Unity's integer Random.Range excludes the max, so min 3 and max 8
    // yield 3 to 7, while with the skill they become 1 and 6 and yield 1 to 5.
    m_encount_move_min = GameDataManager.OutSideParam.fld_encount_move_min;
    m_encount_move_max = GameDataManager.OutSideParam.fld_encount_move_max;
    GDSItemConfig.EquipSkill skill = PlayDataManager.PlayerData.PlayerStatus.SearchEquipSkill( DEF_ESKILL_TYPE.ENC_RATE_UP );// キャラ戦闘中、敵エンカウント率減少
    if( skill != null ) {
      if( skill.param_val > 0 ) {
        m_encount_move_min -= 2;
        m_encount_move_max -= 2;

        if( m_encount_move_min <= 1 ) {
          m_encount_move_min = 1;
        }
        if( m_encount_move_max <= 1 ) {
          m_encount_move_max = 1;
        }
      } else {
        m_encount_move_min += 2;
        m_encount_move_max += 2;
      }
    }
    
    m_encount_move_count = UnityEngine.Random.Range( m_encount_move_min, m_encount_move_max );
  }

  /// <summary>
  /// The old button is refreshed at full step through SetButtonState(false) while m_now_button
  /// still refers to it. SetButtonState does nothing when passed true. The new point is then stored
  /// and the area recalculated.
  /// </summary>
  void SetNowPoint( FieldButton _point ) {
    if( m_now_button != null ) {
      SetButtonState( m_now_button, false );
    }
    if( _point != null ) {
      SetButtonState( _point, true );
    }
    m_now_button = _point;
    UpdateFieldArea();
  }
  
  void UpdateFieldArea() {
    if( m_now_button == null ) { return; }
    
    GDSFieldConfig.Point pt = GameDataManager.FieldConfig.SearchPoint( m_now_button.name );
    if( pt == null ) { return; }
    // A missing current area counts as id 0, so a point in area 0 leaves m_cur_area null. An
    // unchanged area returns early without touching m_cur_btlmap_id.
    uint cur_area_id = ( m_cur_area != null ) ? m_cur_area.area_id : 0;
    if( cur_area_id == pt.area_id ) { return; }
    
    m_cur_area = GameDataManager.AreaConfig.SearchArea( pt.area_id );
    if( m_cur_area == null ) {
      Debug.LogError( "[ERROR] field point area (point:" + m_now_button.name + ", area:" + pt.area_id + ")" );
      return;
    }

    //ステキーは基本的にアナザーしようしない
    m_cur_btlmap_id = m_cur_area.btlmap_id;
    // The point's own btlmap_id, when it is set, replaces the area's default.
    if( string.IsNullOrEmpty(pt.btlmap_id) == false ) {
      m_cur_btlmap_id = pt.btlmap_id;
    }

  }
  
  void SetButtonState( FieldButton _button, bool _is_lock ) {
    if( _is_lock == false ) {
      // The same button update that UpdateMapIcon uses, with ratio 1 so the fade completes at
      // once.
      Quaternion rotate_icon = Quaternion.Euler( m_FrontCamera.transform.rotation.eulerAngles.x, 0, 0 );
      FieldButton.UpdateButtonAlpha( 1.0f, m_move_max_alpha, m_MapScaller.ScaleMode );
      _button.UpdateButton( 1.0f, m_MapScaller.ScaleMode, m_ButtonColliderScale, rotate_icon, m_now_button );
    }
  }
  
  void UpdateFieldObjModel() {
    if( m_move_player == null || m_field_npc_icons == null ) { return; }
    foreach( FieldNpcIcon npc in m_field_npc_icons ) {
      if( npc == null ) { continue; }
      // Each NPC model is positioned from the player transform and the current button's transform
      // and name.
      npc.UpdateModelPos( m_move_player.transform, m_now_button.transform, m_now_button.name);
    }
  }

  void OnMapIconClick( GameObject _obj ) {
    // Map icon clicks, presses and drags are rerouted to the field button whose Id matches the
    // icon. The MenuCommonButton under that button becomes the event's object, and any missing
    // link ends the call without action.
    FieldMapIcon map_icon = _obj.GetComponent<FieldMapIcon>();
    if( map_icon == null ) { return; }
    if( map_icon.Id == null || m_button_hash_list.ContainsKey( map_icon.Id ) == false ) { return; }
    FieldButton button = m_button_hash_list[map_icon.Id];
    
    if( button == null ) { return; }
    
    MenuCommonButton mcb = button.gameObject.GetComponentInChildren<MenuCommonButton>();
    if( mcb == null ) { return; }
    
    OnMapIconButtonClick( mcb.gameObject );
  }
  
  void OnMapIconPress( MenuCommonButton.PressInfo _press ) {
    FieldMapIcon map_icon = _press.m_game_object.GetComponent<FieldMapIcon>();
    if( map_icon == null ) { return; }
    if( map_icon.Id == null || m_button_hash_list.ContainsKey( map_icon.Id ) == false ) { return; }
    FieldButton button = m_button_hash_list[map_icon.Id];
    
    if( button == null ) { return; }
    
    MenuCommonButton mcb = button.gameObject.GetComponentInChildren<MenuCommonButton>();
    if( mcb == null ) { return; }
    
    // A fresh PressInfo is built so that only the target object changes, while the pressed flag is
    // carried over.
    MenuCommonButton.PressInfo info = new MenuCommonButton.PressInfo();
    info.m_game_object = mcb.gameObject;
    info.m_is_pressed = _press.m_is_pressed;

    OnMapIconButtonPress( info );
  }
  
  void OnMapIconDrag( MenuCommonButton.DragInfo _drag ) {
    FieldMapIcon map_icon = _drag.m_game_object.GetComponent<FieldMapIcon>();
    if( map_icon == null ) { return; }
    if( map_icon.Id == null || m_button_hash_list.ContainsKey( map_icon.Id ) == false ) { return; }
    FieldButton button = m_button_hash_list[map_icon.Id];
    
    if( button == null ) { return; }
    
    MenuCommonButton mcb = button.gameObject.GetComponentInChildren<MenuCommonButton>();
    if( mcb == null ) { return; }

    // Likewise, a fresh DragInfo keeps the drag delta and swaps in the button's object.
    MenuCommonButton.DragInfo info = new MenuCommonButton.DragInfo();
    info.m_game_object = mcb.gameObject;
    info.m_delta = _drag.m_delta;

    OnMapIconButtonDrag( info );
  }

}
