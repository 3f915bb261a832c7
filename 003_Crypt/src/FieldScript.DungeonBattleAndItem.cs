/*
 * Runs three field-map actions as coroutines on the shared FieldScript state: entering a dungeon
 * point, starting an encounter battle, and entering an item point. Each one checks the tapped
 * point and may ask a yes/no question through the shared m_yes_no_win. It may also call the server
 * through MenuGameDataUtil coroutines, which hand back a success flag and a response through
 * callbacks. On success it fills a ChangeSceneParam and calls EndScene. Otherwise it resumes the
 * interrupted move with ContinueMoveInEvent or stops it with CanselMoveInEvent, and puts back any
 * menu state it disabled.
 */
using Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class FieldScript : MenuManagerBase
{
    #region Coroutine

    /// <summary>
    /// ダンジョンに入場
    /// </summary>
    private IEnumerator ToEnterDungeon(EventParam _param, uint _map_id)
    {
        // A _map_id of 0 means the map is looked up from the tapped point and the player must
        // confirm entry; a nonzero id skips both confirmation dialogs.
        bool is_check_enter = _map_id == 0;
        string point_id = m_now_button.name;
        // The event belongs to a point other than the currently selected button, so the move
        // simply carries on without trying to enter anything.
        if (point_id != _param.m_obj.name)
        {
            ContinueMoveInEvent(_param);
            yield break;
        }

        GDSMapConfig map_config = GameDataManager.MapConfig;
        // For example, a _map_id of 0 takes the id configured for point_id, while a _map_id of 12
        // is used as given.
        uint map_id = (_map_id == 0) ? m_field_config.GetPlaceMapID(point_id) : _map_id;
        GDSMapConfig.MapBase map = map_config.SearchMapBase(map_id);
        // An id with no map entry is treated like a non-entry point, and the move continues.
        if (map == null)
        {
            ContinueMoveInEvent(_param);
            yield break;
        }

        // Locked dungeons show a message, wait for the player to advance past the next icon, and
        // then cancel the move rather than continue it. This happens before any menu is disabled,
        // so there is nothing to restore.
        if (PlayDataManager.PlayerData.DungeonLockList.ContainsKey(map_id))
        {
            m_MessageWindow.SetActive(true);
            Common.Enumerator.RunEnumerator(Common.Enumerator.WidgetFade<UIWidget>(m_MessageWindow, 0f, 0f, 0f));

            UILabel label = m_MessageWindow.GetComponentInChildren<UILabel>();
            UISprite window = m_MessageWindow.GetComponentInChildren<UISprite>();

            label.text = GameDataManager.SystemText.SearchTextString("field_menu_resigned_lock_dungeon");

            // One frame passes so that the activated window and its new label text are in place
            // before the fade-in starts.
            yield return null;
            yield return CoroutineInstance.StartCoroutine(Common.Enumerator.WidgetFade<UIWidget>(m_MessageWindow, 1f, 0.25f, 0f));

            MenuNextIcon next_icon = MenuResourceManager.CreateGameObject<MenuNextIcon>("NextIcon");
            if (next_icon != null)
            {
                next_icon.gameObject.SetActive(true);

                // The icon sits below the window's local position by half the sprite's Y scale;
                // with a scale of 146, the offset is -73.
                Vector3 next_icon_pos = m_MessageWindow.transform.localPosition + new Vector3(0f, -(window.transform.localScale.y * 0.5f));
                yield return CoroutineInstance.StartCoroutine(next_icon.Play(base.gameObject.transform.parent, next_icon_pos, null));
            }

            m_MessageWindow.SetActive(false);
            CanselMoveInEvent(_param);
            yield break;
        }

        // This early exit also comes before any menu state changes, and it neither continues nor
        // cancels the move.
        if (DebugParam.IsTrial && DebugParam.IsEquipChange == false)
        {
            ControlMessage.Setup("control_message_trial_chara_equip", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.Top, ControlMessage.ColorPresetType.Default);
            ControlMessage.Open();
            yield break;
        }

        int hdl = -1;
        bool is_sel_no = false;
        bool is_movable = true;

        // is_bug is true when this whole group of masks already reports ShowButDisable. In that
        // case the group is neither disabled here nor reset at the end, so menus disabled by
        // something else stay disabled. FieldMenu is disabled and later reset in every case.
        bool is_bug = (MenuStateCtrl.GetMenuState(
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
            ) == MenuStateCtrl.MenuState.ShowButDisable);

        if (!is_bug)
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
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.FieldMenu);


        ControlMessage.Close();

        // The window's visibility is remembered so that a refused entry can show it again.
        bool is_show_stamina_window = m_stamina_window.IsShow;
        m_stamina_window.Hide();

        bool is_stroy_haunt = (map.point_type == GDSMapConfig.POINT_TYPE.STORY_HAUNT);
        // This is only a first guess. A rank response received below overrides is_continue
        // according to whether the server reports saved progress.
        bool is_continue = (map.point_type == GDSMapConfig.POINT_TYPE.DUNGEON && PlayDataManager.DungeonStatus.ContinueDungeonId == map_id);

        string name_str = map.GetName();
        string info_str = GameDataManager.SystemText.SearchTextString("field_menu_dug_in");

        if(is_check_enter)
        {
            // 入りますか？
            m_yes_no_win.ResetParam();
            // These fixed position and scale values are reused by the item-point dialog.
            m_yes_no_win.Window.transform.localPosition = new Vector3(320, -728, 0);
            m_yes_no_win.WinSpr.transform.localScale = new Vector3(468, 146, 1);
            m_yes_no_win.WinText.text = name_str + "\n" + info_str;
            // Yes turns off the window's fade-out. No sets is_sel_no, which at the end chooses
            // ContinueMoveInEvent instead of CanselMoveInEvent.
            m_yes_no_win.ClickEvent = (bool b) => {
                if (b)
                { m_yes_no_win.IsUseFadeOut = false; }
                else
                { is_sel_no = true; }
            };
            yield return CoroutineInstance.StartCoroutine(m_yes_no_win.ShowWindow());

            if (m_yes_no_win.Result && PlayDataManager.DungeonStatus.ContinueDungeonId != 0 && is_continue == false)
            {
                m_yes_no_win.ResetParam();
                m_yes_no_win.Window.transform.localPosition = new Vector3(320, -728, 0);
                m_yes_no_win.IsAutoResize = true;
                m_yes_no_win.WinText.text = GameDataManager.SystemText.SearchTextString("field_menu_dug_in_wrn");
                m_yes_no_win.ClickEvent = (bool b) => {
                    if (b)
                    {
                       m_yes_no_win.IsUseFadeOut = false;
                       is_sel_no = false;
                    }
                    else
                    { is_sel_no = true; }
                };
                yield return CoroutineInstance.StartCoroutine(m_yes_no_win.ShowWindow());
            }

            is_movable = m_yes_no_win.Result;
        }

        if (is_movable)
        {
            // InterruptEnterMap can still veto entry after the player agreed.
            is_movable = this.InterruptEnterMap(map);
        }

        // Stamina is checked only for maps flagged is_dungeon. Regular dungeons only test the
        // field-battle cost and show the stamina window if it is short. Story haunts test the
        // route-in cost, and deduct it through DeltaStaminaDungeonIn(true) when it is sufficient
        // or when _param turns checking off.
        if (is_movable 
            && map.is_dungeon)
        {
            if (is_stroy_haunt == false)
            {
                if (_param.m_is_stamina_check == true)
                {
                    is_movable = PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point);
                    if (!is_movable)
                    {
                        m_stamina_window.Setup(MenuStaminaWindow.MESSAGE_TYPE.INTO_DUNGEON);
                        m_stamina_window.Show();
                    }
                }
            }
            else
            {
                // ストーリーの怪ダンジョン
                if (_param.m_is_stamina_check == true
                    && !PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.delta_stamina_point_dungeon_route_in))
                {
                    is_movable = false;
                    m_stamina_window.Setup(MenuStaminaWindow.MESSAGE_TYPE.INTO_DUNGEON);
                    m_stamina_window.Show();
                }
                else
                {
                    DeltaStaminaDungeonIn(true);
                }
            }
        }

        // ダンジョン進入可能
        if (is_movable) 
        {
            // 魔法書の容量オーバー確認
            bool is_show_over_message = false;
            // CheckItemOver reports whether it opened the over-capacity message. Its close
            // callback clears the flag, so the loop below waits frame by frame until the player
            // dismisses it.
            is_show_over_message = GameManager.CheckItemOver(GameDataManager.SystemText.SearchTextString("sys_item_over"), () => { is_show_over_message = false; });
            if (is_show_over_message)
            {
                while(is_show_over_message)
                {
                    yield return null;
                }

                AssetLoader.Delete(hdl);
                // An over-capacity result stops the move and restores the same menu masks that the
                // end of this method restores.
                CanselMoveInEvent(_param);

                // 不具合の再発防止
                if (is_bug == false)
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
                MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.FieldMenu);
                yield break;
            }
        }

		// 入場前のフェイズ更新
        yield return m_coroutiner.StartChildImmediate(UpdatePhasePreMapVisit(map.map_base_id));


        // 入場へ
        DungeonState.Rank[] rank_list = null;
        if (is_movable) 
        { 
            // 攻略記録送信
            bool result = false;
            DungeonOpenStoredAction.ResponseParam_get_rank rank = null;
            // The callback copies both values out of the request. rank is checked on its own,
            // because a response object can arrive even when result is false.
            yield return CoroutineInstance.StartCoroutine(MenuGameDataUtil.SendDungeonGetRankCoroutine(map_id,
                (bool b, DungeonOpenStoredAction.ResponseParam_get_rank x) => { result = b; rank = x; }));

            if (!result) 
            {
                is_movable = false;
            }

            
            if (rank != null) 
            {
                // An empty dungeon_cd means a fresh start: rank_info becomes rank_list and
                // is_continue is forced off. Otherwise progress is resumed from the server values.
                if (string.IsNullOrEmpty(rank.dungeon_progress.dungeon_cd))
                {
                    // 最初からだったら
                    if (GnUtil.DungeonConvertRankInfo(rank.rank_info, ref rank_list, is_stroy_haunt) == false)
                    {
                        is_movable = false;
                        UnityEngine.Debug.LogError("Rank List Convert Error !!");
                    }
                    is_continue = false;
                }
                else 
                {
                    // 続きからだったら
                    PlayDataManager.DungeonStatus.CurrentScreen = DungeonState.Screen.Search;
                    PlayDataManager.DungeonStatus.CurrentRankId = GnUtil.GetRankIDFromNetRankCD(rank.dungeon_progress.rank_cd);
                    // Negative route or floor numbers are clamped to 0 before the byte cast; for
                    // example, a route_number of -1 gives course 0.
                    PlayDataManager.DungeonStatus.CurrentCourseId = (byte)Mathf.Max(rank.dungeon_progress.route_number, 0);
                    PlayDataManager.DungeonStatus.CurrentPointId = (byte)Mathf.Max(rank.dungeon_progress.floor_number, 0);
                    PlayDataManager.NetworkSystemData.updatedAssetReBattle = true;
                    is_continue = true;
                }

                // くじ引き情報更新
                GDDDungeonStatus.LotInfo lot_info = PlayDataManager.DungeonStatus.GetLotInfo(map_id);
                if (lot_info != null)
                {
                    lot_info.last_lot = rank.last_lot_by_fairy_coin;
                    lot_info.plactice_num = (uint)rank.lot_count_by_fairy_coin;
                }
            }

            // After the retry message closes, is_movable stays false, so control falls through to
            // the refusal branch at the end.
            if (is_movable == false) 
            {
                NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
                while(NetTask.IsShowMessageEx())
                {
                    yield return null;
                }
            }
        }

        if (is_continue == false) 
        {
            // Only a fresh-start story haunt with a converted rank list fetches a route. The route
            // is written into rank_list[0].
            if (is_stroy_haunt && rank_list != null) {
                // 最初からかつストリーの怪なら
                DungeonOpenStoredAction.ResponseParam_get_route route = null;
                if (is_movable) { 
                    bool result = false;
                    yield return CoroutineInstance.StartCoroutine(MenuGameDataUtil.SendDungeonGetRouteCoroutine(map_id, 1,
                        (bool b, DungeonOpenStoredAction.ResponseParam_get_route x) => { result = b; route = x; }));

                    if (!result)
                    {
                        is_movable = false;
                    }

                    // A missing route response counts as a conversion failure, as does a failed
                    // conversion.
                    if (route == null || GnUtil.DungeonConvertRouteInfo(route.route_info, ref rank_list[0], is_stroy_haunt) == false)
                    {
                        is_movable = false;
                        UnityEngine.Debug.LogError("Route List Convert Error !!");
                    }

                    if (is_movable == false) 
                    {
                        NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
                        while (NetTask.IsShowMessageEx())
                        {
                            yield return null;
                        }
                    }
                }


                // ストリーの怪なら
                // 直前のセーブ設定フロアがあるか調査
                if (is_movable && route != null ) { 
                    int route_idx = -1;
                    bool result = false;

                    // The first Boss entry in the route array selects the floor to request. If
                    // there is no Boss entry, no floor is fetched and rank_list keeps only the
                    // route data.
                    for (int i = 0; i < route.route_info.route_array.Length; i++)
                    {
                        if (route.route_info.route_array[i] == ApiCommonData.DungeonRouteInfo.RouteType.Boss)
                        {
                            route_idx = i;
                            break;
                        }
                    }

                    if (route_idx >= 0)
                    {
                        DungeonOpenStoredAction.ResponseParam_get_floor floor = null;
                        yield return CoroutineInstance.StartCoroutine(MenuGameDataUtil.SendDungeonGetFloorCoroutine(map_id, 1, route_idx,
                            (bool b, DungeonOpenStoredAction.ResponseParam_get_floor x) => { result = b; floor = x; }));

                        if (!result)
                        {
                            is_movable = false;
                        }

                        // The floor data fills the first course of the first rank, which is the
                        // same entry the route conversion wrote.
                        if (GnUtil.DungeonConvertFloorInfo(floor, ref rank_list[0].CourseList[0]) == false)
                        {
                            is_movable = false;
                            UnityEngine.Debug.LogError("Floor List Convert Error !!");
                        }
                    }

                    if (is_movable == false) 
                    {
                        NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
                        while (NetTask.IsShowMessageEx())
                        {
                            yield return null;
                        }
                    }
                }
            }
        }

        


        if (is_movable) 
        {
            // An auto-move that targeted this map is finished once entry starts, so the
            // destination is cleared.
            if (PlayDataManager.PlayerData.AutoDestPoint == map.id)
            {
                PlayDataManager.PlayerData.AutoDestPoint = 0;
            }

            // UI input stays disabled from here, because each branch below ends in EndScene.
            GameManager.DisableUIControl();
            // On the first visit to an open map, the name plate sparkle plays when the plate has a
            // New marker, followed by a 0.5 second pause. The map is then marked visited.
            if (map.IsOpen() && map.IsVisit() == false)
            {
                // Name plates are keyed by the button name plus "_np".
                FieldNamePlate np = m_name_plate_hash_list.ContainsKey(m_now_button.name + "_np") ? m_name_plate_hash_list[m_now_button.name + "_np"] : null;
                if (np != null && np.New != null)
                {
                    yield return CoroutineInstance.StartCoroutine(ShowNamePlateKira(np));
                    yield return new WaitForSeconds(0.5f);
                }
            }
            map.SetVisit(true);

            if (rank_list != null)
            {
                // The dungeon state is created on demand and receives the converted ranks. On the
                // resume path rank_list is null, so any existing ranks are kept.
                DungeonState ds = PlayDataManager.DungeonStatus.GetDungeonState(map_id);
                if (ds == null)
                {
                    ds = new DungeonState();
                    PlayDataManager.DungeonStatus.SetDungeonState(map_id, ds);
                }
                ds.RankList = rank_list;
            }

            // There are three transitions. A resume only fades out. A fresh regular dungeon loads
            // its banner and plays the banner-in animation. Any other fresh entry blurs, fades,
            // and sets up a story haunt.
            if (is_continue) { 
                SoundManager.PauseBGM(true);
                TrialReset.FadeOut();
                SoundUtil.PlaySE("se_fld_enter_dungeon", 1f, 0f, 0f);
                yield return new WaitForSeconds(0.3f);
                MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
                while(MenuFade.IsPlaying()) 
                {
                    yield return null;
                }
                ChangeSceneParam prm = new ChangeSceneParam();
                prm.next_scene = (int)MsSceneState_Field.NEXT_SCENE.TO_DUNGEON;
                prm.point_id = point_id;
                prm.map_id = map_id;
                // On resume, dug_type is Default only for DUNGEON points; every other point type
                // becomes StoryHaunt.
                prm.dug_type = map.point_type == GDSMapConfig.POINT_TYPE.DUNGEON ? DungeonType.Default : DungeonType.StoryHaunt;
                // 遷移
                EndScene(prm);
            } else if (map.point_type == GDSMapConfig.POINT_TYPE.DUNGEON) {
                // The banner atlas is loaded asynchronously and polled every frame. The handle is
                // deleted once the UIAtlas component has been taken from the loaded object.
                hdl = AssetLoader.LoadRequest(map_config.GetBannerAtlasPath(map), null, ARROW_DEPTH);
                while(AssetLoader.IsDone(hdl) == false) 
                {
                    yield return null;
                }

                GameObject atlas_obj = AssetLoader.GetAsset<GameObject>(hdl);
                UIAtlas atlas = atlas_obj.GetComponent<UIAtlas>();
                AssetLoader.Delete(hdl);

                Banner.SetActive(true); 
                Banner.Setup(Banner.MenuType.Dungeon, atlas, map_config.GetBannerName(map), name_str, null);

                yield return null;
                SoundUtil.PlaySE("se_fld_enter_dungeon", 1f, 0f, 0f);
                yield return new WaitForSeconds(0.3f);
                SoundManager.PauseBGM(true);
                TrialReset.FadeOut();
                MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
                while(MenuFade.IsPlaying())   
                {
                    yield return null;
                }

                //バナー表示開始待ちのSleep
                yield return new WaitForSeconds(0.15f);
                // The scene change waits until the banner-in animation has finished.
                yield return CoroutineInstance.StartCoroutine(Banner.BannerIn());
                // 遷移
                ChangeSceneParam prm = new ChangeSceneParam();
                prm.next_scene = (int)MsSceneState_Field.NEXT_SCENE.TO_DUNGEON;
                prm.point_id = point_id;
                prm.map_id = map_id;
                prm.dug_type = DungeonType.Default;
                // 遷移
                EndScene(prm);
            } else {
                SoundManager.PauseBGM(true);
                TrialReset.FadeOut();
                yield return CoroutineInstance.StartCoroutine(this.StartBlur(_param.m_obj, m_SecTreasureEncountBlur, BlurUIScript.BlurType.TresureEncount));
                // The wait is m_SecEnemyEncountBlur scaled by BLUR_WAIT_TIMING_RATE. The fade loop
                // below then waits for both the fade and the blur to stop.
                yield return new WaitForSeconds(m_SecEnemyEncountBlur * BLUR_WAIT_TIMING_RATE);
                MenuFade.PlayFadeOut(false, m_SecEnemyEncountFade, MenuFade.FadeDepth.Top, true);
                while(MenuFade.IsPlaying() || MenuFade.IsBluring) 
                {
                    yield return null;
                }

                if (PlayDataManager.DungeonStatus.GetDungeonState(map_id) == null)
                {
                    PlayDataManager.DungeonStatus.SetDungeonState(map_id, new DungeonState());
                }
                // The state is fetched again after it is created on demand, so SetupStoryHaunt
                // always has an instance. rank_list here may be null if no fresh-start ranks were
                // converted.
                PlayDataManager.DungeonStatus.GetDungeonState(map_id).SetupStoryHaunt(rank_list);
                ChangeSceneParam prm = new ChangeSceneParam();
                prm.next_scene = (int)MsSceneState_Field.NEXT_SCENE.TO_DUNGEON;
                prm.point_id = point_id;
                prm.map_id = map_id;
                prm.dug_type = DungeonType.StoryHaunt;
                EndScene(prm);
            }
        } else {
            // is_sel_no false means entry was blocked by stamina, the server, an interrupt or a
            // cancelled dialog. That path cancels the move and shows the stamina window if it was
            // open or stamina is short. An explicit No continues the move and only restores the
            // window if it was open. Both paths end any auto-move.
            if (is_sel_no == false) 
            {
                if (is_show_stamina_window || !PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_field_battle_point)) {
                    m_stamina_window.Show();
                }
                CanselMoveInEvent(_param);

                if (m_is_auto_moving == true)
                {
                    PlayDataManager.PlayerData.AutoDestPoint = 0;
                    m_is_auto_moving = false;
                }
            } 
            else 
            {
                if (is_show_stamina_window)
                {
                    m_stamina_window.Show();
                }
                ContinueMoveInEvent(_param);

                if (m_is_auto_moving == true)
                {
                    PlayDataManager.PlayerData.AutoDestPoint = 0;
                    m_is_auto_moving = false;
                }
            }
        }

        // 不具合の再発防止
        if (is_bug == false) 
        {
            // This also runs after EndScene, because calling EndScene does not end the coroutine.
            // The masks disabled earlier are released on every path that gets past the dialogs.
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
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.FieldMenu);



        // The control message is closed again, since the steps above may have opened one.
        ControlMessage.Close();
    }


    /// <summary>
    /// エンカウントへ
    /// </summary>
    private IEnumerator ToBattleEncout(EventParam _param)
    {
        // The treasure box parameters are taken once and cleared, so a later encounter cannot
        // reuse mimic settings.
        bool is_mimic = false;
        Prize.TBOX_TYPE tbox_type = Prize.TBOX_TYPE.NORMAL;
        if ( m_treasurebox_param != null )
        {
            is_mimic = m_treasurebox_param.is_mimic;
            tbox_type = m_treasurebox_param.box_type;
            m_treasurebox_param = null;
        }

        GameManager.DisableUIControl();
        ChangeSceneParam prm = new ChangeSceneParam();
        bool is_end = false;
        bool is_net_connection = false;
        NetErrorCode.ErrorCode error = NetErrorCode.ErrorCode.default_erorr;

        ControlMessage.Close();
        NowLoading.Show(false);
        // The field camera is the default. A mimic with a treasure box uses the box's camera, and
        // a field grand boss overrides both.
        UnityEngine.Camera blur_camera = m_FieldCamera;
        if (is_mimic && m_treasurebox != null)
        {
            blur_camera = m_treasurebox.TreasureCamera;
        }


        if (m_field_grand_boss != null )
        {
            blur_camera = m_field_grand_boss.BlurCamera;
        }

        // The blur lasts for the blur time plus the fade time. The next wait uses only the scaled
        // blur time, so the map is created while the blur is still running.
        yield return CoroutineInstance.StartCoroutine(StartBlur(_param.m_obj, m_FieldMenu.gameObject, blur_camera, m_SecEnemyEncountBlur + m_SecEnemyEncountFade, BlurUIScript.BlurType.TresureEncount));
        yield return new WaitForSeconds(m_SecEnemyEncountBlur * BLUR_WAIT_TIMING_RATE);

		// マップ生成
		MapManager.CreateMainMap(m_cur_area.btlmap_id);

        MenuFade.PlayFadeOut(false, m_SecEnemyEncountFade, MenuFade.FadeDepth.Top, true);
        while(MenuFade.IsPlaying() || MenuFade.IsBluring) 
        {
            yield return null;
        }

        if (is_mimic == false 
            && m_is_encount_grand_boss == false)
        {
            // The request is started without yield, so saving and route bookkeeping run while it
            // is pending. Its completion callback sets is_end, which the loop below waits on.
            CoroutineInstance.StartCoroutine(MenuGameDataUtil.RequestEncountInfo((int)m_cur_area.area_id, ApiCommonData.EncountEventType.Normal, (BattleEncounterStoredAction.ResponseParam_battle_info response) => { prm.SetEncountInfoFromResponse(response); }
                                   , (bool x, NetErrorCode.ErrorCode _error) => { is_net_connection = x; is_end = true; error = _error; }));
        }
        else
        {
            // Mimic and grand-boss battles use battle info that is already held instead of calling
            // the server. When that info exists, they mark the request as finished successfully
            // right away.
            if (m_mimic_battle_info != null)
            {
                prm.SetEncountInfoFromResponse(m_mimic_battle_info);
                is_net_connection = true;
                is_end = true;
            }

            if ( m_field_grand_boss != null 
                && m_field_grand_boss.BattleInfo != null)
            {
                prm.SetEncountInfoFromResponse(m_field_grand_boss.BattleInfo);
                is_net_connection = true;
                is_end = true;
            }
        }

        PlayDataManager.Save();
        if (_param.m_is_save_route)
        {
            // The route up to this step is stored for resuming after battle. For example, an
            // m_move_cnt of 2 stores index 3.
            m_save_prev_route = ConvertButtonsToRouteNames(_param.m_move_buttons, _param.m_move_cnt);
            m_save_prev_route_idx = _param.m_move_cnt + 1;
        }

        // Only non-mimic encounters wait for the request and handle its failure. A mimic goes
        // straight on to the scene change.
        if (!is_mimic)
        {
            while (is_end == false)
            {
                yield return null;
            }

            // On a failed request, the network message is shown and closed, then the UI and screen
            // are restored and the battle is abandoned. The stamina window appears only for a
            // stamina_shortage error on a move that is not saving its route.
            if (is_net_connection == false)
            {
                NetTask.ShowMessageEx(true);
                while (NetTask.IsShowMessageEx())
                {
                    yield return null;
                }
                GameManager.EnableUIControl();
                MenuFade.PlayFadeIn(false, m_SecEnemyEncountFade, MenuFade.FadeDepth.Top, true);
                NowLoading.Hide(false);
                if (PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT)
                {
                    MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
                }

				if( error == NetErrorCode.ErrorCode.stamina_shortage
						&& _param.m_is_save_route == false
				)
				{
					m_stamina_window.Show();
				}

                yield break;
            }
        }

        // These roots are found by name and hidden before the scene changes; a root that is
        // missing is skipped.
        GameObject field_root = GameObject.Find("FieldRoot");
        if (field_root != null) { field_root.SetActive(false); }

        GameObject player_status = GameObject.Find("Menu_PlayerStatus");
        if (player_status != null) { player_status.SetActive(false); }

        GameObject place_root = GameObject.Find("PlaceRoot");
        if (place_root != null) { place_root.SetActive(false); }

        // 遷移
        prm.next_scene = (int)MsSceneState_Field.NEXT_SCENE.TO_BATTLE;
        prm.point_id = m_now_button.name;

        if (m_cur_area != null)
        {
            // A normal encounter id is built from the area, the player's StoneLv and the ZAKO
            // type. A mimic replaces it with an id that uses the box type.
            prm.encount_id = GDSEncountConfig.MakeEncountID(m_cur_area.area_id, PlayDataManager.PlayerData.StoneLv, GDSEncountConfig.TYPE.ZAKO);
        }

        //MIMIC
        if (is_mimic == true)
        {
            prm.encount_id = GDSEncountConfig.MakeMimicEncountID(m_cur_area.area_id, PlayDataManager.PlayerData.StoneLv, tbox_type);
        }

        // The encounter randomness is updated before the transition to battle.
        UpdateEncountRandom();

        EndScene(prm);
        yield break;
    }

    #endregion

    #region フィールドタップイベント

    #region フィールドアイテムイベント

    
    private IEnumerator ToEnterItemPoint(EventParam _param)
    {
        FieldScript.ItemIconPointInfo point_info;
        FieldItemIcon item;
        bool result;
        int message_idx;
        bool is_sel_no;

        print("EnterItemPoint");

        // An object name that is not in the item table ends the coroutine without resuming or
        // cancelling the move.
        if (!this.m_item_hash_list.ContainsKey(_param.m_obj.name))
        {
            yield break;
        }

        else
        {
            item = this.m_item_hash_list[_param.m_obj.name];
            // The point info is looked up by the hash code of the item icon's name.
            point_info = FieldScript.m_item_icon_info[item.name.GetHashCode()];

            // Monster nests skip confirmation and go straight to dispatch.
            if (!item.IsItemType(FieldItemIcon.ItemType.MonsterNest))
            {
                //希少：魔法書 取りに行きますか？
                //採取：魔法書 行きますか？
                //わからない：魔法書 行きますか？
                result = true;
                is_sel_no = false;
                // Item types with a value of 3 or more share message 2; for example, type 1 uses
                // message 1 and type 4 uses message 2.
                message_idx = ((int)item.GetItemType() >= 3 ? 2 : (int)item.GetItemType());

                m_yes_no_win.ResetParam();
                m_yes_no_win.Window.transform.localPosition = new Vector3(320f, -728f, 0f);
                m_yes_no_win.WinSpr.transform.localScale = new Vector3(468f, 146f, 1f);
                m_yes_no_win.WinText.text = GameDataManager.SystemText.SearchTextString("field_menu_item_point_in", message_idx);
                m_yes_no_win.ClickEvent = delegate(bool b)
                {
                    if (b)
                    { m_yes_no_win.IsUseFadeOut = false; }
                    else
                    { is_sel_no = true; }
                };
                yield return CoroutineInstance.StartCoroutine(m_yes_no_win.ShowWindow());

                result = m_yes_no_win.Result;

                if (result)
                {
                    //採取と希少は、はいで行くと無条件でスタミナを消費する(NGにしたらスタミナ消費せず終了して行ける)
                    if (item.IsItemType(FieldItemIcon.ItemType.Question) && item.GetTypeParam() == 0
                        || item.IsItemType(FieldItemIcon.ItemType.Treasure))
                    {
                        if (!DeltaStaminaPointField())
                        {
							CanselMoveInEvent(_param);
                            yield break;
                        }
                    }
                }
                else
                {
                    // A closed dialog without an explicit No cancels the move, while a No
                    // continues it. Both clear m_is_place_event_running.
                    if (!is_sel_no)
                    {
						CanselMoveInEvent(_param);
                        m_is_place_event_running = false;
                        yield break;
                    }
                    ContinueMoveInEvent(_param);
                    m_is_place_event_running = false;
                    yield break;
                }
            }

            //typeによって、シーンが分岐
            GameManager.DisableUIControl();

            if (item.IsItemType(FieldItemIcon.ItemType.Treasure))
            {
                yield return CoroutineInstance.StartCoroutine(ToTreasureBoxEncout(_param, point_info));
            }

            else if (item.IsItemType(FieldItemIcon.ItemType.Picking))
            {
                yield return CoroutineInstance.StartCoroutine(ToEnterPicking(_param));
            }

            else if (item.IsItemType(FieldItemIcon.ItemType.MonsterNest))
            {
                yield return CoroutineInstance.StartCoroutine(ToEnterMonsterNest(_param, item));
            }

            else if (item.IsItemType(FieldItemIcon.ItemType.Question))
            {
                int item_param = item.GetTypeParam();

                // A Question point picks its scene from the parameter: 0 is a treasure box, 1 is
                // picking, and 2 is a monster nest. Any other value starts nothing.
                switch (item_param)
                {
                    case 0:
                        yield return CoroutineInstance.StartCoroutine(ToTreasureBoxEncout(_param, point_info));
                        break;

                    case 1:
                        yield return CoroutineInstance.StartCoroutine(ToEnterPicking(_param));
                        break;

                    case 2:
                        yield return CoroutineInstance.StartCoroutine(ToEnterMonsterNest(_param, item));
                        break;

                    default:
                        break;
                }
            }

        }

        // This is reached only after dispatch. Every earlier exit returns before UI input was
        // disabled.
        GameManager.EnableUIControl();
        yield break;
    }
    #endregion
    #endregion
}
