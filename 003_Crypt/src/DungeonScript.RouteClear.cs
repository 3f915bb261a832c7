/*
 * Drives the dungeon screen's end-of-route and rank-clear flow as coroutines on DungeonScript.
 * When a route ends, RouteClear or RouteComplete build two telop captions and hand them to
 * ClearEvent, which waits for the fade, plays sound and telops, updates haunt clear counts and,
 * for a route clear, starts the post-clear mining routine. ViewLankButton tears down the course
 * screen and chains rank setup, the clear stamp, the perfect-clear meter and next-rank opening in
 * one sequence. Those steps share m_temp_clear_rank and m_temp_clear_countup, each reset to -1 by
 * the step that consumes it so it plays only once. CreateCourse builds each course button hidden,
 * and ReleaseCourseIcon later reveals its real type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;

public partial class DungeonScript : MenuManagerBase
{
    /// <summary>
    /// Destroys every spawned course object and replaces each list entry with a new CourseInfo
    /// built from only its id, name and position. This drops the button, sprite and label
    /// references that CreateCourse stored. Nothing is waited on, so the coroutine finishes on its
    /// first step.
    /// </summary>
    public IEnumerator SelectEnd()
    {
        for (int i = 0; i < m_course_list.Length; i++)
        {
            if (m_course_list[i].m_game_object != null)
            {
                UnityEngine.Object.Destroy(m_course_list[i].m_game_object);
            }
            // The entry is rebuilt even when its object was already null, so every slot is left in
            // the same bare state.
            m_course_list[i] = new CourseInfo(m_course_list[i].m_id, m_course_list[i].m_name, m_course_list[i].m_pos);
        }
        m_course_table.Clear();
        yield break;
    }

    /// <summary>
    /// Unlike SelectEnd, this fades the course widgets out before destroying them and leaves the
    /// list entries as they are.
    /// </summary>
    public IEnumerator DeleteSelect()
    {
        foreach (var info in m_course_list)
        {
            // Both the sprite and the label widgets are faded to 0 over 0.3 seconds, and the wait
            // below matches that duration so the objects are not destroyed mid-fade.
            StartCoroutine(Common.Enumerator.WidgetFade<UISprite>(info.m_game_object, 0f, 0.3f, 0f, null));
            StartCoroutine(Common.Enumerator.WidgetFade<UILabel>(info.m_game_object, 0f, 0.3f, 0f, null));
        }

        yield return new WaitForSeconds(0.3f);

        foreach (var info in m_course_list)
        {
            // The Unity bool conversion is false for both null and already-destroyed objects, so a
            // second call does not destroy anything twice.
            if (info.m_game_object)
            {
                GameObject.Destroy(info.m_game_object);
            }
        }

        m_course_table.Clear();
    }

    /// <summary>
    /// Returns the field view from search mode. It snaps the camera animation back to the floor
    /// clip, removes the search-only objects, hides the player and the field sub-menus, and clears
    /// the boss flag. The parameter is not read here.
    /// </summary>
    public IEnumerator SearchEnd(bool _is_reset)
    {
        if (m_camera_anime != null)
        {
            var anime = m_camera_anime.GetComponentInChildren<UnityEngine.Animation>();
            if (anime != null)
            {
                // A fade time of 0 with StopAll switches to the floor clip at once instead of
                // blending.
                anime.CrossFade(CAM_ANIME_FLOOR, 0f, PlayMode.StopAll);
            }

            m_BackCamera.GetComponent<CameraAnime>().enabled = true;
        }

        var floor_icons = m_CharaMenuRoot.GetComponentsInChildren<DungeonFloorIcon>();

        foreach (var icon in floor_icons)
        {
            if (icon != null)
            {
                Destroy(icon.gameObject);
            }
        }

		// Destroying children while enumerating the transform works because Unity defers Destroy
		// to the end of the frame, so the child list does not change during the loop.
		foreach (Transform trans in m_SearchBGRoot.transform)
        {
            if (trans != null)
            {
				Destroy(trans.gameObject);
            }
        }

        Utility.SetActive(m_Player, false);
        Utility.SetActive(m_PlayerSprite, false);
        Utility.SetActive(m_field_menu_sub, false);
        MenuStateCtrl.SetMenuStateDisable(
            MenuStateCtrl.MenuMask.FieldCamp |
            MenuStateCtrl.MenuMask.FieldMenuSubSearch |
            MenuStateCtrl.MenuMask.FieldMenuSubHeal |
            MenuStateCtrl.MenuMask.FieldMenuSubShop |
            MenuStateCtrl.MenuMask.FieldMenuSubTicket |
            MenuStateCtrl.MenuMask.FieldMenuSubBanner
            );

        this.ShowCampButton(false);
        m_is_boss_cleared = false;

        yield break;
    }

    /// <summary>
    /// Leaves the course screen for the rank screen after a clear and plays every rank result in
    /// order. It returns early if either rank root is missing. When a clear count-up was pending,
    /// it leaves the dungeon at the end. Otherwise it shows a guide message and gives control back.
    /// </summary>
    public IEnumerator ViewLankButton()
    {
        if (!m_LankRoot || !m_LankBtnPanel)
        {
            yield break;
        }

        if (this.StaminaWindow != null && this.StaminaWindow.IsShow)
        {
            this.StaminaWindow.Hide();
        }

        ChangeRouteNameVisible(false, 0.5f);

        // Both flags are captured before the sequence starts, because PlayClearTelop and
        // PlayCompMeterIncrement reset m_temp_clear_rank and m_temp_clear_countup to -1 partway
        // through.
        bool rank_clear = m_temp_clear_countup >= 0;

        // Next-rank opening is considered only for a real, non-event rank, and m_temp_clear_rank
        // >= 0 is checked first so the byte cast never sees -1.
        bool check_next = m_temp_clear_rank >= 0 &&
                               m_dug_state.SearchRank((byte)m_temp_clear_rank) != null &&
                               m_dug_state.SearchRank((byte)m_temp_clear_rank).IsEvent == false;

        // The steps are passed to StartTask as one ordered sequence: fade out the course parts,
        // tear down the courses, switch to the rank screen, set up the ranks, fade in the rank
        // panel, then play the clear stamp, the meter count-up and the next-rank opening.
        // SyncStateRank is guarded by a predicate that holds only when no count-up is pending.
        yield return StartCoroutine(
            StartTask(
            ControlLock(true),
            Common.Enumerator.TimeAnimation(
                (p, r) =>
                {
                    var a = Mathf.Lerp(1f, 0f, r);
                    this.m_SelectPartsRoot.alpha = a;
                },
                null, 0.25f, 0f, null, null),
            SelectEnd(),
            ChangeScreenActive(DungeonState.Screen.COURSE, false),
            CheckIf(
            () => { return !rank_clear; },
                SyncStateRank()),
            ChangeScreenActive(DungeonState.Screen.LANK, true),
            ChangeScreenState(DungeonState.Screen.LANK),
            RankSetup(),
            Common.Enumerator.TimeAnimation(
                (p, r) =>
                {
                    m_LankBtnPanel.alpha = Mathf.Lerp(0f, 1f, r);
                    m_RankScrollBar.alpha = m_LankBtnPanel.alpha;
                    // The scroll bar and m_lot_panel_alpha copy the panel alpha each frame so all
                    // three fade in together.
                    m_lot_panel_alpha = m_LankBtnPanel.alpha;
                },
                null, 0.25f, 0f, null, null),
            PlayClearTelop(),
            PlayCompMeterIncrement(),
            OpenNextRank(check_next),
            UpdateLocalBit()
            )
        );

        // UI control is disabled here in both branches, and only the message branch turns it back
        // on.
        GameManager.DisableUIControl();
        if (!rank_clear)
        {
            ControlMessage.Setup("control_message_dungeon_rank", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.Top, ControlMessage.ColorPresetType.Default);
            ControlMessage.Open();
            GameManager.EnableUIControl();
        }
        else
        {
            // Holds for one second after the meter so it stays visible before the escape return
            // starts.
            yield return new WaitForSeconds(1f);

            StartCoroutine(ToLeaveDungeon(ReturnType.Escape));
        }
    }

    public void HideChara()
    {
    }

    /// <summary>
    /// There is no yield in this method, so UpdateLocalFlag runs at the moment UpdateLocalBit() is
    /// called. In ViewLankButton that happens while the StartTask arguments are being built, before
    /// any step runs. Only the returned unlock-message enumerator is deferred.
    /// </summary>
    public IEnumerator UpdateLocalBit()
    {
        PlayDataManager.FlagStatus.UpdateLocalFlag();
        return PlayDataManager.FlagStatus.ShowReservedUnlockMessage_Coroutine();
    }

    /// <summary>
    /// Stamps the clear mark onto the cleared rank's button when m_temp_clear_rank is set. The
    /// index is read and reset first, then both tweens, the sound and the button's own clear
    /// animation run. It finishes when the button reports its tween done.
    /// </summary>
    public IEnumerator PlayClearTelop()
    {
        if (m_temp_clear_rank < 0)
        {
            yield break;
        }

        State.UpdateRankLock();

        // The table is indexed before the field is reset to -1, so later calls in the same
        // sequence skip the stamp.
        var info = m_rank_table[(byte)m_temp_clear_rank];
        m_temp_clear_rank = -1;
        var ofs = new UnityEngine.Vector3(m_LankConveyor.m_PanelPosOnVirtualArea.x, m_LankConveyor.m_PanelPosOnVirtualArea.y);
        // The button position is local to the scrolling conveyor, so the panel's virtual-area
        // offset is added, plus 32 units to the right. For example, a button at (100, 50) with an
        // offset of (10, -20) puts the mark at (142, 30).
        m_LankClearNull.transform.localPosition = info.m_btn.Position + ofs + new Vector3(32f, 0f, 0f);
        var tween_scale = m_LankClearNull.GetComponent<TweenScale>();
        var tween_alpha = m_LankClearNull.GetComponent<TweenAlpha>();
        tween_scale.Reset();
        tween_alpha.Reset();
        var skip_speed = 0.25f;
        // On skip, both tween durations are multiplied by 0.25. A 0.8 second scale tween becomes
        // 0.2 seconds.
        Action skip_func = () =>
        {
            tween_scale.duration *= skip_speed;
            tween_alpha.duration *= skip_speed;
        };
        GameManager.StartSkipControl(0f, skip_func);
        tween_scale.Play(true);
        tween_alpha.Play(true);
        SoundUtil.PlaySE("se_dug_rank_clear");
        bool is_wait = true;

        if (is_wait)
        {
			// Waits for the longer of the two tweens, so neither is cut short. This wait can be
			// skipped.
			yield return GameManager.WaitForSecondsWithSkip(Mathf.Max(tween_scale.duration, tween_alpha.duration));
		}

        if (is_wait)
        {
			yield return GameManager.WaitForSecondsWithSkip(0.5f);
			// This last 0.25 second pause uses a plain wait, so it still runs when the player
			// skips.
			yield return new WaitForSeconds(0.25f);
        }

        var fade_time = 0.25f;
        var speed_rate = 1f;
        // The fade runs on m_coroutiner, alongside the button's clear animation below, instead of
        // blocking this coroutine.
        m_coroutiner.Start(Common.Enumerator.TimeAnimation(
            (p, r) =>
            {
                if (GameManager.IsSkippingControl())
                    speed_rate = skip_speed;
                // Once skipping starts, r is divided by 0.25, so the fade reaches 0 four times
                // sooner. At r = 0.1 the alpha is Lerp(1, 0, 0.4) = 0.6. The end test below uses
                // the same scaled value.
                m_LankClearSprite.alpha = Mathf.Lerp(1f, 0f, r / speed_rate);
            },
            null,
            fade_time,
            0f,
            (p) =>
            {
                m_LankClearSprite.alpha = 0f;
            },
            (p, r) => { return (r / speed_rate) >= 1f; }
        ));

        var isFinish = false;
		UITweener.OnFinished finishFunc = (x) => { isFinish = true; };
        info.m_btn.PlayClear(finishFunc);
        SoundManager.Play(SND_TYP.SE, SE_MEDAL_POPUP);
        // Frame-polls until the button's tween callback fires. EndSkipControl only runs after
        // that, pairing the StartSkipControl call above.
        while (!isFinish)
        {
            yield return null;
        }

        GameManager.EndSkipControl();
    }

    /// <summary>
    /// Advances the perfect-clear meter on the cleared rank's button. When the count reaches 8, it
    /// grants the completion item and requests the bonus from the server. On success the meter is
    /// reset to 0. On failure the game returns to the title.
    /// </summary>
    public IEnumerator PlayCompMeterIncrement()
    {
        if (m_temp_clear_countup < 0)
        {
            yield break;
        }

        // Skip control starts before the early-return checks, so the null-rank exit below leaves
        // it running.
        GameManager.StartSkipControl(0.25f, null, true);

        var waiting = true;
        var rank_info = m_rank_table[(byte)m_temp_clear_countup];
        m_temp_clear_countup = -1;
        var rank = m_dug_state.SearchRank(rank_info.m_id);

        if (rank == null)
        {
            yield break;
        }

        // The callback clears the local flag, and the loop below polls it each frame until the
        // meter animation reports done.
        rank_info.m_btn.SetClearCount(
            rank.PerfClearCount,
            1,
            (obj) =>
            {
                waiting = false;
            });

        while (waiting)
        {
            yield return null;
        }

        GameManager.EndSkipControl();

        // Eight or more perfect clears count as complete. A count of 7 plays only the meter step,
        // and 8 or more continues into the bonus branch.
        var is_comp = rank.PerfClearCount >= 8;

        if (is_comp)
        {
            m_PerfectComp.AddCompItem();
            // BonusCount is raised locally before the server request is sent.
            rank.BonusCount += 1;

            var result = false;
            var is_wait = true;
            Net.DungeonOpenStoredAction.ResponseParam_get_perfect_complete_bonus response = null;
            // The bonus request runs on m_coroutiner in parallel with the completion animation.
            // The callback records success, the response and the end of waiting.
            m_coroutiner.Start(
                MenuGameDataUtil.SendDungeonGetBonusCoroutine(
                    m_cur_map_id,
                    m_dug_state.CurrentRankId,
                    (b, x) =>
                    {
                        result = b;
                        is_wait = false;
                        response = x;
                    }
                )
            );

            if (m_PerfectComp != null)
            {
				PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.FORMED_FLOOR_ARREGEN, new object[0]);
				yield return StartCoroutine(m_PerfectComp.PlayPerfectCompGet());
                // The response wait sits inside this block, so the result check below depends on
                // the animation path having run.
                while (is_wait)
                {
                    yield return null;
                }
            }

            if (!result)
            {
                StartCoroutine(MenuGameDataUtil.ReturnToTitle());
                // Parks this coroutine forever so the rest of the ViewLankButton sequence never
                // runs while the title return takes over.
                while (true)
                {
                    yield return null;
                }
            }

            rank.PerfClearCount = 0;
            // Redraws the meter at the reset count of 0, passing 2 as the second argument with no
            // completion callback.
            rank_info.m_btn.SetClearCount(
                rank.PerfClearCount,
                2,
                null);
        }
    }

    /// <summary>
    /// Plays the next-rank telop and the button's open-area animation. This happens only when the
    /// caller allowed it, the next rank exists in m_rank_table, is unlocked, and its lock type is
    /// not FRAME. Any other case ends quietly.
    /// </summary>
    public IEnumerator OpenNextRank(bool _check_next)
    {
        if (!_check_next)
        {
            yield break;
        }

        var next_rank = m_dug_state.GetNextRank();

        if (next_rank == null || !m_rank_table.ContainsKey(next_rank.Id))
        {
            yield break;
        }

        DungeonScript.RankInfo next_info = null;

        if (next_rank != null && !next_rank.IsLock && next_rank.RankLockType() != GDSDungeonCommon.RANK_LOCK_TYPE.FRAME)
        {
            next_info = m_rank_table[next_rank.Id];
        }

        if (next_info == null)
        {
            yield break;
        }

        var telopInfo = new DungeonTelop.TelopInfo[]{
            m_ClearTelop.CreateTelop("telop", m_DungeonCommonAtlas, "dug_clear_next", null),
        };
        SoundManager.Play(SND_TYP.SE, SE_NEXT_RANK_OPEN);
        yield return StartCoroutine(PlayClearTelop(telopInfo, false, null));
        yield return StartCoroutine(next_info.m_btn.PlayOpenArea());
    }

    /// <summary>
    /// Picks caption sprites for a single route clear and starts ClearEvent with _route_clear set,
    /// so it goes on to the mining routine. The top caption depends on course type. The bottom
    /// caption says complete when every course in the current rank is cleared.
    /// </summary>
    public void RouteClear()
    {
        print("[DungeonScript]RouteClear");
        var clearName = string.Empty;
        var clear = string.Empty;

        switch (m_dug_state.CurrentCourse.CourseType)
        {
            case DungeonCourseType.Gold:
                clearName = "dug_clear_gold";
                break;
            case DungeonCourseType.Boss:
                clearName = "dug_clear_boss";
                break;
            default:
                clearName = "dug_clear_route";
                break;
        }

        // Outside a normal dungeon the course type is ignored, and the plain route caption is
        // always used.
        if (!this.IsNormalDungeon)
        {
            clearName = "dug_clear_route";
        }

        bool isLast = true;

        // A rank with an empty course list leaves isLast true, so it shows the complete caption.
        foreach (var course in m_dug_state.CurrentRank.CourseList)
        {
            if (course.IsCleared == false)
            {
                isLast = false;
                break;
            }
        }

        if (isLast)
        {
            clear = "dug_clear_complete";
        }
        else
        {
            clear = "dug_clear";
        }

        // Element order matters: index 0 is the upper line and index 1 the lower, as positioned
        // below.
        var telopInfo = new DungeonTelop.TelopInfo[]{
            m_ClearTelop.CreateTelop("telop1", m_DungeonCommonAtlas, clearName, null),
            m_ClearTelop.CreateTelop("clear", m_DungeonCommonAtlas, clear, null)
        };

        if (!this.IsNormalDungeon)
        {
            telopInfo = new DungeonTelop.TelopInfo[]{
                m_ClearTelop.CreateTelop("telop", m_DungeonCommonAtlas, "mon_clear_route", null),
                m_ClearTelop.CreateTelop("clear", m_DungeonCommonAtlas, "dug_clear", null)
            };
        }

        // Places the two captions 40 units above and below centre, 80 units apart.
        telopInfo[0].PositionAll = new Vector3(0f, 40f, 0f);
        telopInfo[1].PositionAll = new Vector3(0f, -40f, 0f);

        print("ClearEvent(telopInfo, true, false)");
        StartCoroutine(ClearEvent(telopInfo, true, false));
    }

    /// <summary>
    /// Plays the route-complete captions with _is_all_clear set, so ClearEvent plays the all-clear
    /// jingle and waits for it. It then hides the field menus and returns to course selection.
    /// </summary>
    public IEnumerator RouteComplete()
    {
        print("[DungeonScript]RouteComplete");
        var telopInfo = new DungeonTelop.TelopInfo[]{
            m_ClearTelop.CreateTelop("telop", m_DungeonCommonAtlas, "dug_clear_route", null),
            m_ClearTelop.CreateTelop("clear", m_DungeonCommonAtlas, "dug_clear_complete", null)
        };

        if (!this.IsNormalDungeon)
        {
            telopInfo = new DungeonTelop.TelopInfo[]{
                m_ClearTelop.CreateTelop("telop", m_DungeonCommonAtlas, "mon_clear_route", null),
                m_ClearTelop.CreateTelop("clear", m_DungeonCommonAtlas, "dug_clear_complete", null)
            };
        }

        print("StartCoroutine(ClearEvent(info, false, true));");
        telopInfo[0].PositionAll = new Vector3(0f, 40f, 0f);
        telopInfo[1].PositionAll = new Vector3(0f, -40f, 0f);
        // Unlike RouteClear, this call blocks, so the menu change and return happen only after the
        // whole clear event ends.
        yield return StartCoroutine(ClearEvent(telopInfo, false, true));

        if (!this.IsNormalDungeon)
        {
            MenuStateCtrl.SetMenuStateHide(
                MenuStateCtrl.MenuMask.FieldCamp |
                MenuStateCtrl.MenuMask.FieldMenuSubSearch |
                MenuStateCtrl.MenuMask.FieldMenuSubHeal |
                MenuStateCtrl.MenuMask.FieldMenuSubShop |
                MenuStateCtrl.MenuMask.FieldMenuSubTicket |
                MenuStateCtrl.MenuMask.FieldMenuSubBanner
                );
            yield return StartCoroutine(BackCourseSelect(false));
        }
        else
        {
            MenuStateCtrl.SetMenuStateHide(
                MenuStateCtrl.MenuMask.FieldCamp |
                MenuStateCtrl.MenuMask.FieldMenuSubSearch |
                MenuStateCtrl.MenuMask.FieldMenuSubHeal |
                MenuStateCtrl.MenuMask.FieldMenuSubShop |
                MenuStateCtrl.MenuMask.FieldMenuSubTicket |
                MenuStateCtrl.MenuMask.FieldMenuSubBanner
                );
            yield return StartCoroutine(BackCourseSelect(false));
        }
    }

    /// <summary>
    /// Shared presentation for a clear. It resets lighting, hides the field menus, waits for the
    /// fade, picks the sound and plays the telop. It then shows any reserved quest result and
    /// splits by _route_clear. The route-clear path updates haunt counts and starts the mining
    /// routine. The other path only restores menus and, in normal dungeons, UI control.
    /// </summary>
    public IEnumerator ClearEvent(DungeonTelop.TelopInfo[] _telopInfo, bool _route_clear = false, bool _is_all_clear = false)
    {
		print("[DungeonScript]ClearEvent");
		print("[Control]" + GameManager.IsEnableUIControl());
		SetMapLightType(LightData.LightDataType.Default, true);
        MenuStateCtrl.SetMenuStateHide(
				MenuStateCtrl.MenuMask.FieldCamp |
                MenuStateCtrl.MenuMask.FieldMenuSubSearch |
                MenuStateCtrl.MenuMask.FieldMenuSubHeal |
                MenuStateCtrl.MenuMask.FieldMenuSubShop |
                MenuStateCtrl.MenuMask.FieldMenuSubTicket |
                MenuStateCtrl.MenuMask.FieldMenuSubBanner
                );

		// Control is disabled again on every frame of the wait, not just once.
		while (!MenuFade.IsFadeIn())
		{
			GameManager.DisableUIControl();
			yield return null;
		}
		//フェード待ちのために無効化が解かれていた場合の対策
		GameManager.DisableUIControl();

        SoundData data = null;
        Func<bool> wait_func = null;

        // Only the all-clear case sets wait_func, so that telop stays up while the interrupting
        // jingle is playing. The other branches pass null.
        if (_is_all_clear)
        {
            SoundManager.Play(SND_TYP.SE, SE_SHOUT);
            data = SoundManager.InterruptBGM(SE_ROUTE_COMP_ALL, 0f);
            wait_func = () =>
            {
                return data.IsPlaying();
            };
        }
        else if (!this.IsNormalDungeon)
        {
            data = SoundManager.InterruptBGM(SE_LANK_COMP, 0f);
        }
        else
        {
            SoundManager.Play(SND_TYP.SE, SE_ROUTE_COMP);
        }

        print("StartCoroutine(PlayClearTelop(_telopInfo))");
        yield return StartCoroutine(PlayClearTelop(_telopInfo, false, wait_func));

		// A quest result reserved during the route is shown after the telop and before any haunt
		// result.
		if (PlayDataManager.QuestStatus.IsReservedQuestResult)
		{
			yield return StartCoroutine(QuestUtil.ShowQuestResult());
		}

        if (_route_clear)
        {
            if (this.IsHauntDungeon)
            {
                // The haunt clear total is raised first and then copied into the result data, so
                // PlayDungeonResult shows the new count. For example, 4 becomes 5 for both fields.
                PlayDataManager.DungeonStatus.DungeonHaunt.ClearNum += 1;
                PlayDataManager.DungeonStatus.DungeonResult.ClearCnt = PlayDataManager.DungeonStatus.DungeonHaunt.ClearNum;
                yield return StartCoroutine(PlayDungeonResult());
            }
            else if (this.IsStoryHaunt)
            {
                m_dug_state.CurrentRank.AddClearCount();
                yield return StartCoroutine(PlayDungeonResult());
            }

            // The interrupting jingle, if any, is faded out over 0.5 seconds before the menus
            // return.
            if (data != null)
            {
                data.Stop(0.5f);
            }
            print("m_coroutiner.Start(RouteClearMineSearch());");
            MenuStateCtrl.ResetMenuStateHide(
                MenuStateCtrl.MenuMask.FieldCamp |
                MenuStateCtrl.MenuMask.FieldMenuSubSearch |
                MenuStateCtrl.MenuMask.FieldMenuSubHeal |
                MenuStateCtrl.MenuMask.FieldMenuSubShop |
                MenuStateCtrl.MenuMask.FieldMenuSubTicket |
                MenuStateCtrl.MenuMask.FieldMenuSubBanner
                );
            // StartImmediate is used here instead of the StartCoroutine calls above. In this
            // branch UI control is not re-enabled, which leaves that to the mining routine.
            m_coroutiner.StartImmediate(RouteClearMineSearch());
        }
        else
        {
            if (data != null)
            {
                data.Stop(0.5f);
            }

			// Outside normal dungeons UI control stays disabled after this coroutine ends.
			if (this.IsNormalDungeon)
			{
				GameManager.EnableUIControl();
			}

            MenuStateCtrl.ResetMenuStateHide(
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
    /// ルートクリア後の採掘 (進行は RouteClearMineSearchRoutine.MoveNext).
    /// </summary>
    private IEnumerator RouteClearMineSearch()
    {
        // A hand-written enumerator object is returned instead of an iterator. owner gives it
        // access to this instance.
        return new RouteClearMineSearchRoutine { owner = this };
    }

    /// <summary>
    /// Overload that takes prebuilt captions. It plays the clear sound and waits for m_ClearTelop
    /// to finish them. The skip flag and wait function are passed through unchanged.
    /// </summary>
    public IEnumerator PlayClearTelop(
        DungeonTelop.TelopInfo[] _info,
        bool _is_skip_continue = false,
        System.Func<bool> _wait_func = null
    )
    {
        SoundManager.Play(SND_TYP.SE, SE_ROUTE_CLEAR);
        yield return StartCoroutine(m_ClearTelop.Play(_info, _is_skip_continue, _wait_func));
    }

    /// <summary>
    /// Caches the map id, the map config and the map base looked up from it. GetCourseName reads
    /// the cached values, so this must run before any course is built.
    /// </summary>
    public void SetDungeon(uint _map_id)
    {
        m_cur_map_id = _map_id;
        m_map_config = GameDataManager.MapConfig;
        m_cur_map = m_map_config.SearchMapBase(_map_id);
    }

    /// <summary>
    /// Sets which roots are visible for the screen, then runs ChangeScreenState to completion
    /// synchronously. LANK and COURSE share the same layout. SEARCH shows the back root only when a
    /// map is loaded. Other screen values change no visibility.
    /// </summary>
    public void SetScreenState(DungeonState.Screen _state)
    {
        if (_state == DungeonState.Screen.LANK)
        {
            Utility.SetActive(m_BackRoot, true);
            Utility.SetActive(m_CharaRoot, false);
            Utility.SetActive(m_SearchRoot, false);
            Utility.SetActive(m_ClearSearchRoot, false);
            Utility.SetActive(m_SelectRoot, true);
            Utility.SetActive(m_CharaMenuRoot, false);
        }
        else if (_state == DungeonState.Screen.COURSE)
        {
            Utility.SetActive(m_BackRoot, true);
            Utility.SetActive(m_CharaRoot, false);
            Utility.SetActive(m_SearchRoot, false);
            Utility.SetActive(m_ClearSearchRoot, false);
            Utility.SetActive(m_SelectRoot, true);
            Utility.SetActive(m_CharaMenuRoot, false);
        }
        else if (_state == DungeonState.Screen.SEARCH)
        {
            Utility.SetActive(m_BackRoot, m_map != null);
            Utility.SetActive(m_CharaRoot, true);
            Utility.SetActive(m_SearchRoot, true);
            Utility.SetActive(m_ClearSearchRoot, true);
            Utility.SetActive(m_SelectRoot, false);
            Utility.SetActive(m_CharaMenuRoot, true);
        }

        Common.Enumerator.RunEnumerator(ChangeScreenState(_state));
    }

    /// <summary>
    /// The extra-name key is the course type's numeric value plus one, as text. A type whose value
    /// is 2 looks up "3".
    /// </summary>
    public string GetCourseName(DungeonCourseType _type)
    {
        return m_map_config.GetExtraName(m_cur_map, ((int)_type + 1).ToString());
    }

    /// <summary>
    /// Builds one course button under m_SelectPartsRoot. The hierarchy has a button, a press check
    /// mark, a question sprite, an optional gradient label and two tweens that drive the root. The
    /// button first shows the Normal sprite and the label starts invisible, so the course type
    /// stays hidden until ReleaseCourseIcon. The created parts are stored back into _info.
    /// </summary>
    public GameObject CreateCourse(CourseInfo _info, int _layer, GameObject _parent, int _idx)
    {
        var game_object = MenuLayoutParts.CreateChild(_info.m_name, m_SelectPartsRoot.gameObject, _layer);
        // The layout Y is negated, so course positions are given with Y growing downward.
        game_object.transform.localPosition = new Vector3(_info.m_pos.x, -_info.m_pos.y, 0f);
        var button_object = MenuLayoutParts.CreateChild("Button", game_object, _layer);
        MenuLayerManager.SetTagInHierarchy(button_object);


        var c = m_dug_state.CurrentRank.SearchCourse(_info.m_id);

        string sprite_name = GetCourseName(DungeonCourseType.Normal);
        MenuLayoutParts.CreateButton(
            button_object,
            _layer,
            m_dungeon_atlas,
            sprite_name,
            sprite_name,
            0,
            MenuUtil.SOUND_ID_OK,
            base.gameObject
            );

        var com_button = button_object.GetComponent<MenuCommonButton>();
        com_button.MethodName = "OnCourseButtonClick";
        com_button.PressMethodName = "OnCourseButtonPress";
        com_button.PushOffset = new Vector2(0f, 5f);
        // The button reacts only while the DungeonMenuSelect menu state is active.
        com_button.MenuMask = new MenuStateCtrl.MenuMask[1]{MenuStateCtrl.MenuMask.DungeonMenuSelect};
        com_button.EventType = MenuStatusEvent.EventType.Ctrl;
        _info.m_button = com_button;
        _info.m_button_sprite = button_object.GetComponentInChildren<UISprite>();
        _info.m_collider = button_object.GetComponent<BoxCollider>();
        _info.m_image_button = button_object.GetComponent<UIImageButton>();
        var check_scale = new GameObject("CheckScale");
        check_scale.transform.parent = game_object.transform;
        check_scale.transform.localPosition = Vector3.zero;
        check_scale.transform.localRotation = Quaternion.identity;
        check_scale.transform.localScale = Vector3.one;
        var check_object = MenuLayoutParts.CreateChild("Check", check_scale, _layer);
        var check_sprite = MenuLayoutParts.CreateSprite(
            check_object,
            m_DungeonCommonAtlas,
            UIWidget.Pivot.Center,
            "dug_chk",
            1
            );
        check_sprite.alpha = 0f;
        check_object.transform.localPosition = new Vector3(0f, 0f, -5f);
        // The check sprite is registered as the press-offset target, so it moves 5 units with the
        // button when pressed.
        com_button.OffsetData.m_Transform = check_sprite.transform;
        com_button.OffsetData.m_Move = com_button.PushOffset;
        _info.m_check = check_sprite;
        var ques_object = MenuLayoutParts.CreateChild("Ques", game_object, _layer);
        var ques_sprite = MenuLayoutParts.CreateSprite(
            ques_object,
            m_DungeonCommonAtlas,
            UIWidget.Pivot.Center,
            "dug_qu2",
            1
            );
        ques_object.transform.localPosition = new Vector3(0f, 0f, -5f);
        var ques_sync = ques_object.AddComponent<SyncTransform>();
        // The question mark follows the button position, including its press offset.
        ques_sync.SyncPosition = com_button.transform;
        _info.m_ques_sprite = ques_sprite;
        var text_string = string.Empty;
        var top_color = Color.white;
        var bottom_color = Color.white;

		// The rank's clear count decides both the "×n" suffix and the label scale. It applies only
		// to Gold and Boss courses; other types keep an empty label.
		int repeat = (int)m_dug_state.CurrentRank.ClearCount;

        switch (c.CourseType)
        {
            case DungeonCourseType.Gold:
				text_string = GameDataManager.SystemText.SearchTextString("dug_menu_course_gold");

				if (repeat > 0)
				{
					// For example, a clear count of 3 appends "×3" to the localized course text.
					string repeatStr = "×" + repeat;
					text_string += repeatStr;
				}

                // Each special course type gets its own top and bottom gradient colours for the
                // label.
                top_color = new Color32(0xff, 0xc3, 0x05, 0xff);
                bottom_color = new Color32(0xf6, 0xfb, 0x67, 0xff);
                break;
            case DungeonCourseType.Boss:
				text_string = GameDataManager.SystemText.SearchTextString("dug_menu_course_boss");

				if (repeat > 0)
				{
					string repeatStr = "×" + repeat;
					text_string += repeatStr;
				}

                top_color = new Color32(0xff, 0x00, 0x00, 0xff);
				bottom_color = new Color32(0xff, 0x8b, 0x00, 0xff);
                break;
            default:
                break;
        }

        var text_object = MenuLayoutParts.CreateChild("Text", game_object, _layer);
        var text_label = text_object.AddComponent<UILabelGradation>();
        text_label.font = m_KafuTechnoStdFont;
        text_label.text = text_string;
        text_label.TopColor = top_color;
        text_label.BottomColor = bottom_color;
        text_label.effectStyle = UILabelGradation.EffectGradation.Outline;
        text_label.effectDistance = new Vector3(3f, 3f);
        text_label.effectColor = new Color32(0x2e, 0x08, 0x02, 0xff);
        text_label.depth = 0;
        text_label.pivot = UIWidget.Pivot.Center;
        text_label.alpha = 0f;
        text_object.transform.localPosition = new Vector3(0f, -33f, -3f);
        
		// A label with a repeat suffix is drawn at scale 25 instead of 30, to make room for the
		// longer text.
		if (repeat > 0)
		{
			text_object.transform.localScale = new Vector3(25f, 25f, 1f);
		}
		else
		{
			text_object.transform.localScale = new Vector3(30f, 30f, 1f);
		}

		var text_sync = text_object.AddComponent<SyncTransform>();
        text_sync.SyncPosition = button_object.transform;
        _info.m_text_label = text_label;
        // The popup scale and course position tweens are copied from prefabs into separate
        // objects. The SyncTransform below makes the course root follow them.
        var tween_scale = UnityEngine.Object.Instantiate(m_tween_popup) as TweenScale;
        tween_scale.transform.parent = game_object.transform;
        tween_scale.transform.localPosition = Vector3.zero;
        tween_scale.transform.localRotation = Quaternion.identity;
        tween_scale.transform.localScale = Vector3.one;
        var tween_pos = UnityEngine.Object.Instantiate(m_TweenCourse) as TweenPosition;
        tween_pos.transform.parent = game_object.transform;
        tween_pos.transform.localPosition = Vector3.zero;
        tween_pos.transform.localRotation = Quaternion.identity;
        tween_pos.transform.localScale = Vector3.one;
        // Integer division staggers courses in groups of three. Indices 0 to 2 get no delay, and 3
        // to 5 get a quarter of the duration. With a 0.4 second duration, course 4 starts after
        // 0.1 seconds.
        tween_pos.delay = (float)(_idx / 3) * tween_pos.duration / 4f;
        var sync_trans = game_object.AddComponent<SyncTransform>();
        sync_trans.SyncPosition = tween_pos.transform;
        sync_trans.SyncScale = tween_scale.transform;
        return game_object;
    }

    /// <summary>
    /// Reveals a course's real type. All four image-button states and the sprite are swapped to the
    /// type's sprite. The label is made visible, and the question mark is destroyed and its
    /// reference cleared so a repeat call skips it.
    /// </summary>
    public void ReleaseCourseIcon(DungeonScript.CourseInfo _info)
    {
        var data = m_dug_state.CurrentRank.SearchCourse(_info.m_id);
        var sprite_name = GetCourseName(data.CourseType);
        var image_button = _info.m_button.gameObject.GetComponent<UIImageButton>();
        image_button.normalSprite = sprite_name;
        image_button.hoverSprite = sprite_name;
        image_button.pressedSprite = sprite_name;
        image_button.disabledSprite = sprite_name;
        _info.m_button_sprite.spriteName = sprite_name;
        // MakePixelPerfect resizes the sprite to the new sprite's native size, since type sprites
        // can differ from the Normal one.
        _info.m_button_sprite.MakePixelPerfect();

        if (_info.m_text_label != null)
        {
            _info.m_text_label.alpha = 1f;
        }
        if (_info.m_ques_sprite != null)
        {
            GameObject.Destroy(_info.m_ques_sprite.gameObject);
            _info.m_ques_sprite = null;
        }

        // This runs after the label was shown above, so a cleared course ends with its label
        // hidden.
        if (data.IsCleared && _info.m_text_label != null)
        {
            _info.m_text_label.alpha = 0f;
        }
    }
}
