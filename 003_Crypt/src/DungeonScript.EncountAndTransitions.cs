/*
 * Builds encounter ids for the current dungeon and runs the coroutine chains that move between the
 * route select screen, a zoomed-in course and the door animation. Most lookups read shared state:
 * `m_cur_map_id`, `m_dug_state` (current rank, course and point) and, for haunt dungeons,
 * `PlayDataManager.DungeonStatus.DungeonHaunt`. Haunt dungeons pass area id and stone level where
 * normal dungeons pass map id and rank id. The transitions chain through `CoroutineTask`, and
 * `MenuFade` is polled until each fade ends. `DoorInOut` loads the door model through
 * `LoadDoorResource` and caches it in `m_route_door_res`. When no door model is loaded,
 * `DoorInOut` skips its whole animation.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class DungeonScript : MenuManagerBase
{
    /// <summary>
    /// Haunt dungeons always get 0 here. Other dungeons get the interrupt encounter looked up by
    /// current map id and current rank id.
    /// </summary>
    public ulong GetQuestBattleEncountId()
    {
        if (IsHauntDungeon) { return 0; }
        return GameDataManager.QuestConfig.SearchInterruptEncount(m_cur_map_id, m_dug_state.CurrentRankId);
    }

    /// <summary>
    /// The mimic encounter id comes from the same maker for both kinds of dungeon. A haunt dungeon
    /// feeds it area id and stone level, and any other dungeon feeds it map id and rank id.
    /// </summary>
    public ulong GetMimicBattleEncountId(Prize.TBOX_TYPE _tbox_type)
    {
        if (IsHauntDungeon)
        {
            DungeonHauntInfo dh_info = PlayDataManager.DungeonStatus.DungeonHaunt;
            return GDSEncountConfig.MakeMimicEncountID(dh_info.AreaId, dh_info.StoneLv, _tbox_type);
        }
        else
        {
            return GDSEncountConfig.MakeMimicEncountID(m_cur_map_id, m_dug_state.CurrentRank.Id, _tbox_type);
        }
    }

    /// <summary>
    /// Same haunt/normal split as the mimic lookup, but builds the treasure box encounter id for
    /// the given box type.
    /// </summary>
    public ulong GetTboxEncountId(Prize.TBOX_TYPE _tbox_type)
    {
        if (IsHauntDungeon)
        {
            DungeonHauntInfo dh_info = PlayDataManager.DungeonStatus.DungeonHaunt;
            return GDSEncountConfig.MakeTboxEncountID(dh_info.AreaId, dh_info.StoneLv, _tbox_type);
        }
        else
        {
            return GDSEncountConfig.MakeTboxEncountID(m_cur_map_id, m_dug_state.CurrentRank.Id, _tbox_type);
        }
    }

    /// <summary>
    /// Has no haunt branch: it always uses the current map id and rank id with the COMP_TBOX
    /// encounter type.
    /// </summary>
    public ulong GetCompEncountId()
    {
        return GDSEncountConfig.MakeEncountID(m_cur_map_id, m_dug_state.CurrentRank.Id, GDSEncountConfig.TYPE.COMP_TBOX);
    }

    /// <summary>
    /// Gathering encounter id for a picking type, using the same haunt/normal split as the box
    /// lookups.
    /// </summary>
    public ulong GetPickEncountId(PickingManager.PickingType _pick_type)
    {
        if (IsHauntDungeon)
        {
            DungeonHauntInfo dh_info = PlayDataManager.DungeonStatus.DungeonHaunt;
            return GDSEncountConfig.MakeGatherEncountID(dh_info.AreaId, dh_info.StoneLv, _pick_type);
        }
        else
        {
            return GDSEncountConfig.MakeGatherEncountID(m_cur_map_id, m_dug_state.CurrentRank.Id, _pick_type);
        }
    }
    /// <summary>
    /// Resolves the encounter id for the picking type, then reads its level through the overload
    /// below.
    /// </summary>
    public uint GetPickPointLv(PickingManager.PickingType _pick_type)
    {
        ulong encount_id = GetPickEncountId(_pick_type);
        return GetPickPointLv(encount_id);
    }
    /// <summary>
    /// Returns 0 in three cases: the encounter config isn't loaded, the id has no table, or the
    /// table has no rows. Otherwise it returns the first row's `param_lv`. For rows with levels 3
    /// then 5, the result is 3.
    /// </summary>
    public uint GetPickPointLv(ulong _encount_id)
    {
        if (GameDataManager.EncountConfig == null) return 0;
        GDSEncountConfig.EncountTable encount = GameDataManager.EncountConfig.SearchEncountTable(_encount_id);
        if (encount == null || encount.data_list == null || encount.data_list.Length <= 0) return 0;
        return encount.data_list[0].param_lv;
    }

    /// <summary>
    /// Builds the chain without starting it, so the caller must run the returned enumerator. In
    /// order it: zooms back out and shows route select, zooms into the current course through the
    /// door, plays pending clear popups, pauses on the mine for 1 s, waits for the return dialog
    /// answer, then enters the point screen.
    /// </summary>
    public IEnumerator ToMineEvent(GameObject _obj)
    {
        return new CoroutineTask(BackCourseSelect(true))
            .ContinuousTask(ZoomSelectScreenIn(true))
            .ContinuousTask(ClearPop())
            .ContinuousTask(FoundMine(true))
            .ContinuousTask(ShowReturnCheck())
            .ContinuousTask(ZoomSelectScreenOut(true));
    }

    /// <summary>
    /// Shorter mine path. It has no clear popups and no return dialog, pauses for 0.5 s, and ends
    /// with `ZoomSelectScreenOut(false)`, so it returns to the search control screen instead of the
    /// point screen.
    /// </summary>
    public IEnumerator ToMineEncount(GameObject _obj)
    {
        return new CoroutineTask(BackCourseSelect(true))
            .ContinuousTask(ZoomSelectScreenIn(true))
            .ContinuousTask(FoundMine(false))
            .ContinuousTask(ZoomSelectScreenOut(false));
    }

    /// <summary>
    /// Resets the move timer and gives the camera a random yaw between 0 and 360 from the current
    /// point. It then hides the route UI and goes back to route select without the zoom-out step.
    /// </summary>
    public IEnumerator ToExitEvent(GameObject _obj)
    {
        m_move_time = 0.0f;

        m_CameraAngle = Vector3.zero;
        m_CameraAngle.y = m_dug_state.CurrentCourse.CurrentPoint.GetRandom(0, 360);
        m_Player.transform.localRotation = Quaternion.identity;
        // The player is set to identity rotation before "CharaUpdate" runs, and the random yaw is
        // applied only after it.
        m_controller.CallEvent("CharaUpdate", -1.0f);
        m_Player.transform.localRotation = Quaternion.Euler(0.0f, CameraAngle.y, 0.0f);
        EditChara edit_status = m_Player.GetComponent<EditChara>();
        if (edit_status){
            edit_status.ResetLookAt();
        }
        
        m_controller.CallEvent("UpdateArrow");
        m_controller.CallEvent("FadeArrow", 1.0f, 0.0f);

        SetRouteAlpha(0.0f);

        yield return StartCoroutine(BackCourseSelect(false));

    }

    /// <summary>
    /// Blurs through the character camera unless the caller passes another camera. The work is
    /// handed to `FieldScript.StartBlur` with a null second argument.
    /// </summary>
    public IEnumerator StartBlur(GameObject _obj, float _duration, BlurUIScript.BlurType _blur_type, Camera _camera = null )
    {
        Camera camera = m_CharaCamera;
        if (_camera != null) camera = _camera;

        yield return StartCoroutine(FieldScript.StartBlur(_obj, null, camera, _duration, _blur_type));
    }


    /// <summary>
    /// Returns without doing anything when there is no map. Otherwise the map's active state is
    /// saved, the map is forced active for the switch, and the saved state is restored at the end,
    /// so callers see no change in activity.
    /// </summary>
    public void SetMapLightType(LightData.LightDataType _type, bool _set_random = false)
    {
        if (m_map == null) {
            return;
        }

        bool is_target_active = m_map.activeSelf;
        Common.Utility.SetActive(m_map, true);    // マップを有効にしてから切り替えないと処理が通らない

        // Only normal dungeons change which light is current: the current point's light name when
        // `_set_random` is set, or the default light otherwise. Other dungeons keep their current
        // light and only have the light type applied.
        if (IsNormalDungeon)
        {
            if (_set_random)
            {
                string point_light_name = m_dug_state.CurrentCourse.GetPointLightName(m_dug_state.CurrentPointId);

                MapManager.SetCurrentLight(point_light_name);
            }
            else
            {
                MapManager.SetCurrentLight(DungeonUtility.LIGHT_DATA_DEFAULT);
            }
        }

        MapManager.SetLightType(m_map, _type);
        Common.Utility.SetActive(m_map, is_target_active);
    }

    /// <summary>
    /// The first task is the root of the chain. Later null entries are skipped. A null or empty
    /// array finishes at once without yielding anything.
    /// </summary>
    public IEnumerator StartTask(params IEnumerator[] _tasks)
    {
        if( _tasks != null && _tasks.Length > 0 )
        {
            CoroutineTask task = new CoroutineTask(_tasks[0]);
            for( int idx = 1; idx < _tasks.Length; idx++ )
            {
                if( _tasks[idx] != null ) task = task.ContinuousTask(_tasks[idx]);
            }
            yield return StartCoroutine(task);
        }
    }

    /// <summary>
    /// Wraps the UI lock in a coroutine so it can sit inside a `StartTask` chain. It finishes in
    /// the same step it starts.
    /// </summary>
    public IEnumerator ControlLock( bool _is_lock )
    {
        if( _is_lock ) GameManager.DisableUIControl();
        else GameManager.EnableUIControl();
        yield break;
    }

    /// <summary>
    /// Plays a fade of length `m_FadeTime` at bottom depth and returns only after `MenuFade` stops
    /// playing.
    /// </summary>
    public IEnumerator PlayFade( bool _is_in )
    {
        if( _is_in )
        {
            MenuFade.PlayFadeIn(true, m_FadeTime, MenuFade.FadeDepth.Bottom, true);
        }
        else
        {
            MenuFade.PlayFadeOut(true, m_FadeTime, MenuFade.FadeDepth.Bottom, true);
        }
        while( MenuFade.IsPlaying() ) yield return null;
    }

    /// <summary>
    /// ルート選択画面を表示する.
    /// </summary>
    public IEnumerator ShowRouteSelect()
    {
        // The state field is updated before the screen state and screen activation, so code run by
        // those calls already reads `Select`.
        m_dug_state.CurrentScreen = DungeonState.Screen.Select;
        SetScreenState(DungeonState.Screen.Select);
        yield return StartCoroutine(ChangeScreenActive(DungeonState.Screen.Select, true));
    }

    /// <summary>
    /// 採掘ポイント発見: 背景カメラの自動アニメを止めて, 見つけた所を少しの間見せる.
    /// </summary>
    private IEnumerator FoundMine(bool _is_popup)
    {
        // The background camera's automatic animation is paused while the mine is shown: 1.0 s in
        // the popup case, 0.5 s otherwise. If the camera has no `CameraAnime`, it only waits.
        CameraAnime anime = m_BackCamera.GetComponent<CameraAnime>();
        if (anime != null) anime.enabled = false;
        yield return new WaitForSeconds(_is_popup ? 1.0f : 0.5f);
        if (anime != null) anime.enabled = true;
    }

    /// <summary>
    /// With `_is_check_back` set, the zoomed view is first undone through
    /// `ZoomSelectScreenOut(false)`. That step resets the select parts, plays the closing door and
    /// restores the search state. Route select is shown after that.
    /// </summary>
    public IEnumerator BackCourseSelect(bool _is_check_back)
    {
        if(_is_check_back) yield return StartCoroutine(ZoomSelectScreenOut(false));
        yield return StartCoroutine(ShowRouteSelect());
    }

    /// <summary>
    /// Resetting to `None` first keeps an earlier answer from ending the wait below at once. The
    /// wait ends only when `m_return_type` is changed away from `None`, and nothing in this method
    /// changes it.
    /// </summary>
    public IEnumerator ShowReturnCheck()
    {
        m_return_type = ReturnType.None;

        Common.Utility.SetActive(m_ReturnRoot, true);
        Common.Utility.SetActive(m_ReturnWindowNull, true);
        Common.Utility.SetActive(m_ReturnButtonNull, false);
        
        MenuCommonAnimation anim = m_ReturnWindowNull.GetComponent<MenuCommonAnimation>();

        UIPanel panel = m_ReturnRoot.GetComponentInChildren<UIPanel>();

        {//!< 開く
            // The open animation is list entry 0. Its completion callback clears the local flag,
            // and the loop below polls that flag each frame.
            bool is_loop = true;
            anim.PlayListIndex = 0;
            anim.OnCompeteFunc = () =>
            {
                is_loop = false;
            };
            anim.RefreshTween();
            
            // The panel is invisible for the one frame in which the tween restarts and visible
            // again after it.
            if ( panel != null )
            {
                panel.alpha = 0.0f;
                yield return null;
                panel.alpha = 1.0f;
            }
            
            while (is_loop)
            {
                yield return null;
            }
        }

        // The buttons appear, and UI control is enabled, only once the open animation has
        // finished.
        Common.Utility.SetActive(m_ReturnButtonNull, true);
        GameManager.EnableUIControl();
        while( m_return_type == ReturnType.None )
        {
            yield return null;
        }
        // UI control is locked again before the close animation. The coroutine therefore ends with
        // UI control disabled, and the caller must re-enable it.
        GameManager.DisableUIControl();
        Common.Utility.SetActive(m_ReturnButtonNull, false);

        {//!< 閉じる
            bool is_loop = true;
            // The close animation is list entry 1. It is waited on the same way as the open
            // animation.
            anim.PlayListIndex = 1;
            anim.OnCompeteFunc = () =>
            {
                is_loop = false;
            };
            anim.RefreshTween();
            while (is_loop)
            {
                yield return null;
            }
        }

        Common.Utility.SetActive(m_ReturnWindowNull, false);
        Common.Utility.SetActive(m_ReturnRoot, false);
    }
    
    /// <summary>
    /// Hides or un-hides the same fourteen menu masks in both branches: eight sub-menu masks and
    /// six field menu masks. Calling it with `true` undoes a call with `false`.
    /// </summary>
    public void SetVisibleSearchMenu(bool _visible)
    {
        Common.Utility.SetActive(m_SearchRoot, _visible);

        if (!_visible)
        {
            MenuStateCtrl.SetMenuStateHide(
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
        else
        {
            MenuStateCtrl.ResetMenuStateHide(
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

    /// <summary>
    /// Yields one frame before calling `_check`, so the condition is read when the chain reaches
    /// this step, not when the chain is built. A false check with no `_else` does nothing more.
    /// </summary>
    public IEnumerator CheckIf(System.Func<bool> _check, IEnumerator _if, IEnumerator _else = null)
    {
        yield return null;
        if(_check())
        {
            yield return StartCoroutine(_if);
        }
        else if(_else != null)
        {
            yield return StartCoroutine(_else);
        }
    }

    public IEnumerator ZoomSelectScreenIn(bool _is_in)
    {
        // Reserves the event icon show animation. `RouteInQues` later checks `IsAnimeReserved` and
        // plays it.
        m_EventIconRoot.EvtIconStatus.Reset();
        m_EventIconRoot.ReserveShowAnime(true);
        GameObject sel_obj = null;
        // The button of the current course is the zoom anchor. The loop stops at the first course
        // whose id matches, and the code below reads its transform without a null check.
        foreach(CourseInfo info in m_course_list)
        {
            if(info.m_id == m_dug_state.CurrentCourseId)
            {
                sel_obj = info.m_game_object;
                break;
            }
        }
        Vector2 pos = sel_obj.transform.localPosition;
        // Target point for the zoom: x is half the screen width, y is minus half the screen
        // height.
        Vector2 center = new Vector2(Common.UI.ScreenHalf.x, -Common.UI.ScreenHalf.y);

        yield return new WaitForSeconds(0.1f);

        // With `_is_in` false there is no zoom and no door: the screen only fades out and waits
        // for the fade to end.
        if (_is_in)
        {
            MenuFade.PlayFadeOut(false);
            float time = 0.0f;
            // Inside this branch `_is_in` is true, so `zoom_time` is `m_ZoomInTime` and `rate`
            // climbs from 0 to 1.
            float zoom_time = _is_in ? m_ZoomInTime : m_ZoomOutTime;
            while (time < zoom_time)
            {
                // Clamping makes the last frame land exactly on `zoom_time`, so the final pose
                // uses `rate` 1.
                time = Mathf.Min(time + Time.deltaTime, zoom_time);
                float rate = _is_in ? time / zoom_time : (zoom_time - time) / zoom_time;
                // Alpha stays at full until `rate` passes `m_ZoomAlphaStartRate`, then fades over
                // the remaining range. With a start rate of 0.5 and `rate` 0.75, `alpha_rate` is
                // 0.5 and alpha is 0.5.
                float alpha_rate = Mathf.Max((rate - m_ZoomAlphaStartRate) / (1.0f - m_ZoomAlphaStartRate), 0.0f);
                float scale = Common.Math.LerpInc(1.0f, m_MaxZoomScale, rate);
                float alpha = Mathf.Lerp(1.0f, 0.0f, alpha_rate);
                // The three matrices move the selected button to the origin, scale about it, then
                // move it to a point between its own position and the centre. The root's
                // translation is therefore `lerp_pos - scale * pos`, which keeps the button at
                // `lerp_pos`. For example, with `pos` (100, -50) and scale 2, the root sits at
                // `lerp_pos - (200, -100)`.
                Matrix4x4 mat_ofs = Matrix4x4.TRS(-pos, Quaternion.identity, Vector3.one);
                Matrix4x4 mat_scl = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1));
                Matrix4x4 mat_pos = Matrix4x4.TRS(Common.Math.LerpInc(pos, center, rate), Quaternion.identity, Vector3.one);
                Matrix4x4 mat_wld = mat_pos * mat_scl * mat_ofs;
                Vector3 trs_pos = mat_wld.GetColumn(3);
                m_SelectPartsRoot.transform.localPosition = trs_pos;
                m_SelectPartsRoot.transform.localScale = new Vector3(scale, scale,scale);
                m_SelectPartsRoot.alpha = alpha;
                // The back layer copies the select layer's transform and alpha every frame, so
                // both layers zoom as one.
                m_BackPartsRoot.transform.localPosition = m_SelectPartsRoot.transform.localPosition;
                m_BackPartsRoot.transform.localScale = m_SelectPartsRoot.transform.localScale;
                m_BackPartsRoot.alpha = m_SelectPartsRoot.alpha;
                yield return null;
            }


            DoorEvent.TelopParam param = new DoorEvent.TelopParam();
            DungeonCourseType course_type = m_dug_state.CurrentCourse.CourseType;
            // In a normal dungeon, Boss and Gold courses get their own telop. Every other course
            // type gets the route telop with `NormalRouteType` as sub type. Non-normal dungeons
            // always get the route telop with that sub type.
            if (IsNormalDungeon)
            {
                switch (course_type)
                {
                    case DungeonCourseType.Boss:
                    {
                        param.m_type = DoorEvent.TelopType.BOSS;
                    }
                    break;
                    case DungeonCourseType.Gold:
                    {
                        param.m_type = DoorEvent.TelopType.GOLD;
                    }
                    break;
                    default:
                    {
                        param.m_type = DoorEvent.TelopType.ROUTE;
                        param.m_sub_type = (int)m_dug_state.CurrentCourse.NormalRouteType;
                    }
                    break;
                }
            }
            else
            {
                param.m_type = DoorEvent.TelopType.ROUTE;
                param.m_sub_type = (int)m_dug_state.CurrentCourse.NormalRouteType;
            }
            ChangeRouteNameVisible(false, 0.0f);
            // The background camera and map stay off while the door plays. Afterwards the map is
            // relit with the current point's light before both are turned back on.
            if (m_map != null)
            {
                Common.Utility.SetActive(m_BackCamera, false);
                Common.Utility.SetActive(m_map, false);
            }
            yield return StartCoroutine(DoorInOut(true, param));
            if (m_map != null)
            {
                SetMapLightType(LightData.LightDataType.Default, true);
                Common.Utility.SetActive(m_BackCamera, true);
                Common.Utility.SetActive(m_map, true);


            }
        }
        else
        {
            MenuFade.PlayFadeOut(false);
            while (MenuFade.IsPlaying()) yield return null;
        }
    }

    public IEnumerator ZoomSelectScreenOut(bool _is_in)
    {
        // `true` enters the point screen after the zoom-in. `false` leaves the zoomed view through
        // the closing door and returns to the search control screen.
        if (_is_in)
        {
            SetScreenState(DungeonState.Screen.SelectPoint);
            SetupRouteName(true, 0.0f, GetRouteName(), false, 0);
			Banner.SetActive( false );
			MenuBoost.SetVisible( true, false );

            yield return null;              // CameraStatusが変換されるのを待つ
            CameraAnime cam_anime = m_BackCamera.GetComponent<CameraAnime>();
            if(cam_anime != null) cam_anime.CameraUpdate();             // 強制更新

            // Route UI starts hidden, the character is refreshed and the arrows fade in before the
            // screen itself fades in.
            SetRouteAlpha(0.0f);
            m_controller.CallEvent("CharaUpdate", -1.0f);
            m_controller.CallEvent("UpdateArrow");
            m_controller.CallEvent("FadeArrow", 1.0f, 0.0f);

            yield return new WaitForSeconds(0.5f);
            MenuFade.PlayFadeIn(false);
            while (MenuFade.IsPlaying()) yield return null;

			ControlMessage.Setup( "control_message_dungeon_map", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.Top, ControlMessage.ColorPresetType.Default );
			// When `IsSearchCtrlMessageNotClose` is true, the control message is opened in its
			// not-closable form. Otherwise it opens normally.
			if(IsSearchCtrlMessageNotClose()) {
				ControlMessage.OpenNotClose();
			} else {
				ControlMessage.Open();
			}
        }
        else
        {
            // Returns both part roots to position zero, unit scale and full alpha, undoing the
            // transform left by `ZoomSelectScreenIn`.
            m_SelectPartsRoot.transform.localPosition = Vector3.zero;
            m_SelectPartsRoot.transform.localScale = Vector3.one;
            m_SelectPartsRoot.alpha = 1.0f;
            m_BackPartsRoot.transform.localPosition = Vector3.zero;
            m_BackPartsRoot.transform.localScale = Vector3.one;
            m_BackPartsRoot.alpha = 1.0f;
            ChangeRouteNameVisible(false, 0.0f);
            DoorEvent.TelopParam param = new DoorEvent.TelopParam();
            DungeonCourseType course_type = m_dug_state.CurrentCourse.CourseType;
            // Unlike the zoom-in, the telop here depends only on course type, and the route telop
            // gets no sub type.
            switch (course_type)
            {
                case DungeonCourseType.Boss:
                    {
                        param.m_type = DoorEvent.TelopType.BOSS;
                    }
                    break;
                case DungeonCourseType.Gold:
                    {
                        param.m_type = DoorEvent.TelopType.GOLD;
                    }
                    break;
                default:
                    {
                        param.m_type = DoorEvent.TelopType.ROUTE;
                    }
                    break;
            }
            if (m_map != null)
            {
                Common.Utility.SetActive(m_BackCamera, false);
                Common.Utility.SetActive(m_map, false);
            }
            yield return StartCoroutine(DoorInOut(false, param));
            if (m_map != null)
            {
                // Going back to the map uses the Dungeon light type. `_set_random` is false, so a
                // normal dungeon returns to the default light.
                SetMapLightType(LightData.LightDataType.Dungeon, false);
                Common.Utility.SetActive(m_BackCamera, true);
                Common.Utility.SetActive(m_map, true);
            }
            int challenge_num = m_dug_state.CurrentRank.PerfClearCount;
            // On the map, the route name shows the rank name and passes the rank id, instead of
            // the course route name used on the point screen.
            SetupRouteName(true, 0.0f, m_dug_state.CurrentRank.GetRankName(m_cur_map_id), false, m_dug_state.CurrentRank.Id);

			Banner.SetActive( true );
			Banner.QuickShow();
			// Only the six field menu masks are un-hidden here. The sub-menu masks hidden by
			// `SetVisibleSearchMenu(false)` stay as they are.
			MenuStateCtrl.ResetMenuStateHide(
				MenuStateCtrl.MenuMask.FieldCamp |
				MenuStateCtrl.MenuMask.FieldMenuSubSearch |
				MenuStateCtrl.MenuMask.FieldMenuSubHeal |
				MenuStateCtrl.MenuMask.FieldMenuSubShop |
				MenuStateCtrl.MenuMask.FieldMenuSubTicket |
				MenuStateCtrl.MenuMask.FieldMenuSubBanner
			);
			MenuBoost.SetVisible( true, false );
            // The screen state becomes `SearchCtrl` before the fade-in, and the coroutine ends
            // once that fade has finished.
            SetScreenState(DungeonState.Screen.SearchCtrl);
            MenuFade.PlayFadeIn(false);
            while (MenuFade.IsPlaying()) yield return null;
        }
    }

    /// <summary>
    /// Fills a text template from the system text table with `string.Replace`, so a placeholder
    /// missing from the template leaves the text unchanged. Normal dungeons fill name, rank and
    /// course. A story haunt fills the current map name and the course. Other haunts take the name
    /// from the haunt info.
    /// </summary>
    public string GetRouteName()
    {
        if (IsNormalDungeon)
        {
            string ret = GameDataManager.SystemText.SearchTextString("dug_menu_floor_name");
            ret = ret.Replace("<DUG_NAME>", m_cur_map.GetName());
            ret = ret.Replace("<DUG_RANK>", m_dug_state.CurrentRank.GetRankName(m_cur_map_id));
            ret = ret.Replace("<DUG_LV>", m_dug_state.CurrentCourse.GetCourseName(m_dug_type));
            return ret;
        }
        else if(IsStoryHaunt)
        {
            string ret = GameDataManager.SystemText.SearchTextString("dug_menu_haunt_name");
            var di_hunt = PlayDataManager.DungeonStatus.DungeonHaunt;
            string cn = di_hunt.GetName();
            ret = ret.Replace("<DUG_NAME>", m_cur_map.GetName());
            ret = ret.Replace("<DUG_LV>", m_dug_state.CurrentCourse.GetCourseName(m_dug_type));
            return ret;
        }
        else
        {
            string ret = GameDataManager.SystemText.SearchTextString("dug_menu_haunt_name");
            var di_hunt = PlayDataManager.DungeonStatus.DungeonHaunt;
            string cn = di_hunt.GetName();
            ret = ret.Replace("<DUG_NAME>", cn);
            ret = ret.Replace("<DUG_LV>", m_dug_state.CurrentCourse.GetCourseName(m_dug_type));
            return ret;
        }
    }
    /// <summary>
    /// ダンジョン画面のデータ読み込み. 扉のリソースを読み込み, StartDungeonRun でランク/ルートの同期,
    /// 背景アトラス, プレイヤー, エフェクト, バナー, ベースマップとカメラを組んでから _dlg を呼ぶ.
    /// </summary>
    public IEnumerator LoadData(Action _dlg)
    {
        // The door resource is loaded first, and `_dlg` is handed on to `StartDungeonRun` rather
        // than called here.
        yield return StartCoroutine(LoadDoorResource(null));
        yield return StartCoroutine(StartDungeonRun(_dlg));
    }

    //リソース読み込み
    public IEnumerator LoadDoorResource(Action _dlg)
    {
        // The instantiated door is cached. Later calls, one per `DoorInOut`, only invoke the
        // callback and stop.
        if (m_route_door_res != null)
        {
            if (_dlg != null) _dlg();
            yield break;
        }

        string model_id = "md00011";
        // Only normal dungeons load a door. Other dungeons invoke the callback and stop, leaving
        // `m_route_door_res` null, and `DoorInOut` then skips its whole body.
        if (IsNormalDungeon)
        {
            model_id =  DungeonUtility.GetMapModelId(0, DungeonCourseType.Unkown, DungeonEncountType.None);
        }
        else
        {
            if (_dlg != null) _dlg();
            yield break;
        }

        string path = GDSDungeonConfig.GetMapResPath(model_id, "_door.prefab");
        // The loader handle is polled once per frame until the asset is ready.
        int hdl = AssetLoader.LoadRequest(path, null);
        while (!AssetLoader.IsDone(hdl))
        {
            yield return null;
        }
        GameObject model = AssetLoader.GetAsset<GameObject>(hdl);
        // The instance is parented to this object and kept inactive until `DoorInOut` turns it on.
        // The loader handle is deleted whether or not an asset came back.
        if (model != null)
        {
            m_route_door_res = UnityEngine.Object.Instantiate(model) as GameObject;
            m_route_door_res.transform.parent = this.gameObject.transform;
            Common.Utility.SetActive(m_route_door_res, false);
        }
        AssetLoader.Delete(hdl);

        // The callback runs on every path, including a failed load, so the wait in `DoorInOut`
        // always ends.
        if (_dlg != null) _dlg();

    }

    public IEnumerator DoorInOut(bool _isIn, DoorEvent.TelopParam _telopParam = null)
    {
        bool is_load_door = false;
        // Starts two loads side by side: the "DoorEvent" menu resource, and the door model through
        // `m_coroutiner`. The door load reports completion by setting the local flag. Both loads
        // must finish before the next step.
        MenuResourceManager.LoadResource("DoorEvent");
        m_coroutiner.Start(LoadDoorResource(() => { is_load_door = true; }));
        while( !MenuResourceManager.IsLoadedResource("DoorEvent") )
        {
            yield return null;
        }
        while(!is_load_door)
        {
            yield return null;
        }

        GameObject doorEventObj = MenuResourceManager.CreateGameObject("DoorEvent");
        // The resource is released right after one instance is created from it.
        MenuResourceManager.RemoveResource("DoorEvent");
        if (doorEventObj && m_route_door_res)
        {
            doorEventObj.transform.parent = this.transform;
            Common.Utility.SetActive(m_route_door_res, true);
            //パネルの位置を変動させ見えない位置に移動。
            doorEventObj.transform.localPosition = new Vector3(1000, doorEventObj.transform.localPosition.y);
            m_route_door_res.transform.localPosition = new Vector3(1000, m_route_door_res.transform.localPosition.y);

            DoorEvent doorEvent = doorEventObj.GetComponent<DoorEvent>();
            // Opening passes the telop atlas to the setup and also sets it directly. Closing sets
            // up without an atlas.
            if (_isIn)
            {
                doorEvent.SetupDoorEvent(m_route_door_res, DoorEvent.DoorAnimeType.OPEN, _telopParam, m_TelopAtlas);
                doorEvent.SetupTelopAtlas(m_TelopAtlas);
            }
            else
            {
                doorEvent.SetupDoorEvent(m_route_door_res, DoorEvent.DoorAnimeType.CLOSE, _telopParam);
            }
            doorEvent.EventStart();

            // The zoom transition screen is activated, the notice banner is switched off, and the
            // screen fades in over the door.
            yield return StartCoroutine(ChangeScreenActive(DungeonState.Screen.ZoomTransition, true));
            
            NoticeBanner.SwitchActive(false, true, false);

            MenuFade.PlayFadeIn(false);
            while (MenuFade.IsPlaying()) yield return null;

            // The wait ends when the door animation stops or when a skip is detected, whichever
            // comes first. `EventFinish` and `EndSkipControl` follow in either case.
            GameManager.StartSkipControl(0.75f);
            while (true)
            {
                if (!doorEvent.IsPlaying) break;
                if (GameManager.IsSkippingControl()) break;
                yield return null;
            }
            doorEvent.EventFinish(0.5f);
            GameManager.EndSkipControl();
            
            // The fade-out runs before waiting on `WaitFinish`, so the door is finished behind the
            // faded screen.
            MenuFade.PlayFadeOut(false);
            while (MenuFade.IsPlaying()) yield return null;

            while( !doorEvent.WaitFinish() ) yield return null;

            // After the transition screen is turned off, the banner returns to its last state and
            // the telop and event objects are destroyed.
            yield return StartCoroutine(ChangeScreenActive(DungeonState.Screen.ZoomTransition, false));
            
            NoticeBanner.SwitchActiveLastState();
            
            GameObject.Destroy(doorEvent.ObjTelop);
            GameObject.Destroy(doorEventObj);
            // The door is moved back to x 0 and hidden, which leaves the cached instance ready for
            // the next `DoorInOut`.
            m_route_door_res.transform.localPosition = new Vector3(0, doorEventObj.transform.localPosition.y);
            Common.Utility.SetActive(m_route_door_res, false);
        }
    }

    /// <summary>
    /// Waits for any fade to end, then starts `RouteInQues` without waiting for it, so this
    /// coroutine ends right away.
    /// </summary>
    public IEnumerator RouteFadeIn()
    {
        while( MenuFade.IsPlaying() ) yield return null;
        m_coroutiner.Start(RouteInQues());
    }
    
    public void SetRouteAlpha(float _alpha)
    {
        m_PositionParent.GetComponent<UIPanel>().alpha = _alpha;
        m_SearchPartsRoot.GetComponent<UIPanel>().alpha = _alpha;
    }
    
    public IEnumerator RouteInQues()
    {
        // Floor icon popups play only while the current course isn't cleared.
        if (!m_dug_state.CurrentCourse.IsCleared)
        {
            DungeonFloorIcon[] floor_icons = m_CharaMenuRoot.GetComponentsInChildren<DungeonFloorIcon>();
            if (floor_icons != null)
            {
                foreach (var icon in floor_icons)
                {
                    icon.PlayPopup();
                }
            }
        }
        // The reserved event icons are shown only after the control message has closed.
        while(ControlMessage.IsShowing)
        {
            yield return null;
        }

        if (m_EventIconRoot.IsAnimeReserved)
        {          
            m_EventIconRoot.ShowIcon();
        }


    }

    public IEnumerator ClearPop()
    {
        // Each course with `m_reserve_show_clear` set plays the clear popup and then the check
        // mark. Each course has its own skip control span.
        foreach(CourseInfo info in m_course_list)
        {
            if(info.m_reserve_show_clear)
            {
                GameManager.StartSkipControl(0.25f);
                Common.Utility.SetActive(m_clear_popup, true);
                ClearPopup pop = m_clear_popup.GetComponent<ClearPopup>();
                if(pop)
                {
                    Vector3 pos = info.m_game_object.transform.localPosition;
                    // The popup sits a quarter of the button sprite's outer height above the
                    // button. An 80-unit sprite puts it 20 units up.
                    pos += new Vector3(0.0f, info.m_button_sprite.GetAtlasSprite().outer.height / 4);
                    pop.SetPopupPosition(pos);
                    pop.Text = GameDataManager.SystemText.SearchTextString("dug_menu_popup_clear");
                    SoundManager.Play(SND_TYP.SE, SE_CLEAR_POPUP);
                    pop.Play(ClearPopup.Type.CLEAR, null);
                    // Detecting a skip ends the wait for the popup early.
                    while (pop.IsPlaying)
                    {
                        if( GameManager.IsSkippingControl() ) break;
                        yield return null;
                    }
                    yield return GameManager.WaitForSecondsWithSkip(0.25f);
                }

                float time = 0.0f;
                float check_time = 0.25f;
                float scale_big = 1.3f;
                float scale_small = 0.9f;
                float speed_rate = 1.0f;
                SoundManager.Play(SND_TYP.SE, SE_CLEAR_CHECK);
                while(time < check_time )
                {
                    // `speed_rate` divides the frame time. Once a skip is seen, it becomes 0.25
                    // and time runs four times faster, so the 0.25 s phase takes about 0.0625 s.
                    // `speed_rate` isn't reset, so the second phase also runs fast. In this phase
                    // the button greys to 0.4 and the check fades in, shrinking from 1.3 to 0.9.
                    time = Mathf.Min(time + Time.deltaTime / speed_rate, check_time);
                    if(GameManager.IsSkippingControl()) speed_rate = 0.25f;
                    float rate = time / check_time;
                    float button_rgb = Mathf.Lerp(1.0f, 0.4f, rate);
                    float check_alpha = Common.Math.LerpDec(0.0f, 1.0f, rate);
                    float check_scale = Common.Math.LerpInc(scale_big, scale_small, rate);
                    info.m_check.transform.parent.localScale = new Vector3(check_scale, check_scale, check_scale);
                    info.m_check.alpha = check_alpha;
                    info.m_button_sprite.color = new Color(button_rgb, button_rgb, button_rgb, 1.0f);
                    yield return null;
                }

                time = 0.0f;
                check_time = 0.1f;
                // Second phase: the check grows from 0.9 back to 1.0 over 0.1 s.
                while(time < check_time )
                {
                    time = Mathf.Min(time + Time.deltaTime / speed_rate, check_time);
                    float rate = time / check_time;
                    if (GameManager.IsSkippingControl()) speed_rate = 0.25f;
                    float check_scale = Common.Math.LerpInc(scale_small, 1.0f, rate);
                    info.m_check.transform.parent.localScale = new Vector3(check_scale, check_scale, check_scale);
                    yield return null;
                }
                yield return GameManager.WaitForSecondsWithSkip(0.25f);
                // The course's labels are hidden and its position tween is enabled.
                UILabel[] labels = info.m_game_object.GetComponentsInChildren<UILabel>();
                foreach(UILabel label in labels)
                {
                    label.alpha = 0.0f;
                }
                TweenPosition tween = info.m_game_object.GetComponentInChildren<TweenPosition>();
                if(tween != null)
                {
                    tween.enabled = true;
                }
                Common.Utility.SetActive(m_clear_popup, false);

                // Clearing the flag means each course's clear plays once.
                info.m_reserve_show_clear = false;
                
                GameManager.EndSkipControl();
            }
        }
    }

    /// <summary>
    /// 迷宮の入口が開く: 迷宮の結果を見せてから画面を戻す.
    /// </summary>
    public IEnumerator PlayOpenEntrance( bool _is_check_coin = true )
    {
        // The result display runs to its end before the fade-in starts.
        yield return StartCoroutine(PlayDungeonResult());
        MenuFade.PlayFadeIn(false);
        while (MenuFade.IsPlaying()) yield return null;
    }

    /// <summary>
    /// 迷宮の終わり: 少し待ってからフェードアウトし, フェードが終わるのを待つ.
    /// </summary>
    public IEnumerator PlayExplodeEntrance()
    {
        // The whole sequence lasts at least 3.9 s (1.5 + 1.4 + 1.0), plus any part of the fade
        // still playing after the 1.4 s wait.
        yield return new WaitForSeconds(1.5f);
        MenuFade.PlayFadeOut(false);
        // The waits line the fade up with the clear sound that is still playing.
        yield return new WaitForSeconds(1.4f);
        while (MenuFade.IsPlaying()) yield return null;
        yield return new WaitForSeconds(1.0f);
    }
}
