/*
 * Runs the top screen of the royal room as a small state machine kept in m_state. LoopStart picks
 * the first state from its parameters: a heal or item result talk (TalkAction), the one-time entry
 * talk (InTalk), or direct free play (Free). OnUpdate hides the top menu during TalkAction,
 * DivideEnd and InTalk, and runs UpdateFree only in Free. The button and drag handlers also act
 * only in Free, so any running talk, dialog or network wait blocks input until a completion lambda
 * sets m_state back to Free. In Free, a double tap plays a reaction, and a pinch or the slider
 * sets the camera zoom rate. A drag on the character either rotates it or slides the camera.
 */
using System.Collections;
using UnityEngine;

public class MenuRoyalRoomLoopTop : MenuRoyalRoomLoop
{
    /// <summary>
    /// Only Free accepts input and runs UpdateFree. Every other value marks a talk, dialog or
    /// transition that is still running.
    /// </summary>
    public enum State
    {
        None,
        InTalk,
        Free,
        Reaction,
        TalkAction,
        Divide,
        DivideEnd,
        Talk,
        Secret,
        End,
    }

    /// <summary>
    /// Seconds the character must stay in the stand motion before the idle motion is played.
    /// </summary>
    private const float IDLING_TIME = 15.0f;
    public const string IDLING_MOT = "idl100";
    public const string STAND_MOT = "std010";

    /// <summary>
    /// Counts down in seconds, and only while STAND_MOT is playing (see UpdateFree).
    /// </summary>
    private float m_idling_wait = IDLING_TIME;
    private State m_state = State.None;
    /// <summary>
    /// Accumulated yaw of the character. Drags multiply into it, and UpdateFree writes it to
    /// CharaRot each Free frame, so the rotation persists between drags.
    /// </summary>
    private Quaternion m_chara_rot = Quaternion.identity;
    private SelectBehavior m_behavior = SelectBehavior.None;

    /// <summary>
    /// Set on the first frame with two or more touches, so the pinch area is tested once per
    /// gesture rather than every frame.
    /// </summary>
    private bool m_is_pintch_init = false;
    /// <summary>
    /// True only if the pinch began inside the pinch area. It stays false for the rest of a gesture
    /// that began outside.
    /// </summary>
    private bool m_is_pintch_enable = false;
    private bool m_is_slider_press = false;
    /// <summary>
    /// Cleared on each new press, so the first drag event after touch-down is skipped instead of
    /// rotating the character.
    /// </summary>
    private bool m_is_drag_first = false;
    private float m_save_camera_zoom_rate = 0.0f;
    private float m_save_camera_slide_rate = 0.0f;
    /// <summary>
    /// Cleared only when the entry talk is chosen. A first entry with a heal or item behavior
    /// leaves it true, so the entry talk plays on the next plain entry.
    /// </summary>
    private bool m_is_first = true;
    /// <summary>
    /// Cooldown in seconds after a reaction, during which double taps are ignored.
    /// </summary>
    private float m_tap_wait_time = 0.0f;

    //-----------------------------------------------
    public override void OnUpdate()
    {
        base.OnUpdate();

        // The top menu is hidden while a scripted talk runs or after a divide succeeds. In every
        // other state, Free included, it is shown again each frame.
        if (m_state == State.TalkAction ||
            m_state == State.DivideEnd ||
            m_state == State.InTalk)
        {
            SetVisibleTopMenu(false, false);
        }
        else
        {
            SetVisibleTopMenu(true, false);
        }

        if (m_state == State.Free)
        {
            UpdateFree();
        }
    }

    //-----------------------------------------------
    public override void OnButtonPress(MenuCommonButton.PressInfo _press)
    {
        // Presses outside Free are ignored, so slider and drag state cannot change while a talk or
        // dialog runs.
        if (m_state != State.Free)
        {
            return;
        }

        switch (_press.m_game_object.name)
        {
            case "CharaCollision":
                if (_press.m_is_pressed == true)
                {
                    m_is_drag_first = false;
                }
                break;

            case "slider":
                // Mirrors the pressed flag. UpdateFree drives the zoom from the touch position
                // only while this is true.
                m_is_slider_press = _press.m_is_pressed;
                break;
        }
    }

    //-----------------------------------------------
    public override void OnButtonClick(GameObject _obj)
    {
        if (m_state != State.Free)
        {
            // Outside Free a click does nothing and also plays no click sound.
            _obj.GetComponent<MenuCommonButton>().IsDisableClickSE = true;
            return;
        }

        switch (_obj.name)
        {
            //---------------------------
            case "BackButton":
                // Leaving Free first makes every later click, press and drag return early while
                // the menu closes.
                m_state = State.End;
                MenuRoyalRoomLoop.main.EndMenu();
                break;

            //---------------------------
            case "btn_skill":
                m_state = State.Talk;
                base.ChangeLoop(MenuRoyalRoomLoop.Loop.TalkSelect);
                break;

            //---------------------------
            case "btn_secret":
                m_state = State.Secret;
                base.ChangeLoop(MenuRoyalRoomLoop.Loop.SecretSelect);
                break;

            //---------------------------
            case "btn_divide2":
                // Divide keeps input blocked while the yes/no dialog is open. ResultDivideCheck
                // returns to Free on a no.
                m_state = State.Divide;
                ShowDivideCheck();
                break;
        }
    }

    //-----------------------------------------------
    public override void OnButtonDrag(MenuCommonButton.DragInfo _drag)
    {
        if (m_state != State.Free)
        {
            return;
        }

        switch (_drag.m_game_object.name)
        {
            //---------------------------
            case "CharaCollision":
                {
                    if (m_is_drag_first == false)
                    {
                        m_is_drag_first = true;
                    }
                    else
                    {
                        // Each axis is clamped to ±UIMaxDelta, then scaled by the UI root's adjust
                        // ratio, which limits how far one fast swipe can rotate.
                        Vector2 delta = _drag.m_delta;
                        delta.x = Mathf.Clamp(delta.x, -MenuRoyalRoomLoop.main.UIMaxDelta, MenuRoyalRoomLoop.main.UIMaxDelta);
                        delta.y = Mathf.Clamp(delta.y, -MenuRoyalRoomLoop.main.UIMaxDelta, MenuRoyalRoomLoop.main.UIMaxDelta);
                        delta *= NGUIUtilPos.GetAdjustRation(MenuRoyalRoomLoop.main.CharaUIRoot);

                        // The drag angle in degrees, from -180 to 180. Drags within 45° of
                        // horizontal rotate the character, and the rest slide the camera. Exact
                        // ±45 and ±135 fall to the slide branches. For example, delta (10, 3)
                        // gives about 16.7°, so it rotates.
                        float dir = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

                        bool is_r_z = false;
                        bool is_r_y = false;
                        if (dir < 45.0f && dir > -45.0f)
                        {
                            is_r_z = true;
                        }
                        else if (dir > 135 || dir < -135)
                        {
                            is_r_z = true;
                        }
                        else if (dir >= 45.0f && dir <= 135)
                        {
                            is_r_y = true;
                        }
                        else if (dir <= -45.0f && dir >= -135)
                        {
                            is_r_y = true;
                        }

                        if (is_r_z == true)
                        {
                            // Rotates about world up by the scaled horizontal delta, taken in
                            // degrees and negated. With an adjust ratio of 1, a delta.x of 10
                            // turns the character -10°. Multiplying on the left applies the new
                            // turn after the stored one.
                            m_chara_rot = Quaternion.AngleAxis(-delta.x, Vector3.up) * m_chara_rot;
                        }
                        if (is_r_y == true)
                        {
                            // The break leaves the switch, so vertical drags do nothing unless the
                            // zoom rate is at least 0.3. At 0.2 the slide rate does not change.
                            if (m_chara.CameraZoomRate < 0.3f)
                            {
                                break;
                            }
                            // Uses the raw delta.y rather than the clamped one, scaled by the
                            // adjust ratio and divided by CONTROL_HEIGHT, then clamped to the
                            // range 0 to 1.
                            m_chara.CameraSlideRate += (NGUIUtilPos.GetAdjustRation(main.CharaUIRoot) * _drag.m_delta.y / MainMenuChara.CONTROL_HEIGHT);
                            m_chara.CameraSlideRate = Mathf.Clamp01(m_chara.CameraSlideRate);
                        }
                    }
                }
                break;
        }
    }

    //-----------------------------------------------
    public override void OnSetup()
    {
        // Copies the camera framing values from main into the character controller. Zoom and slide
        // start at 0, and a forced camera update is requested before Setup binds the character
        // logic, camera and UI root.
        base.OnSetup();

        //---
        m_chara.CameraPos = MenuRoyalRoomLoop.main.CameraZoomFromPos;
        m_chara.CameraRef = MenuRoyalRoomLoop.main.CameraZoomFromRef;
        m_chara.CameraZoomFromPos = MenuRoyalRoomLoop.main.CameraZoomFromPos;
        m_chara.CameraZoomFromRef = MenuRoyalRoomLoop.main.CameraZoomFromRef;
        m_chara.CameraHightRateMax = MenuRoyalRoomLoop.main.CameraHightRateMax;
        m_chara.CameraHightRateMin = MenuRoyalRoomLoop.main.CameraHightRateMin;
        m_chara.CameraDistanceOffset = MenuRoyalRoomLoop.main.CameraDistanceOffset;
        m_chara.CameraZoomToRef = MenuRoyalRoomLoop.main.CameraZoomToRef;
        m_chara.CameraZoomRate = 0.0f;
        m_chara.CameraSlideRate = 0.0f;
        m_chara.IsCameraFourceUpdate = true;

        //---
        m_chara.Setup(MenuRoyalRoomLoop.main.MainChara.GetComponent<GameCharaLogic>(), MenuRoyalRoomLoop.main.MainCamera, MenuRoyalRoomLoop.main.CharaUIRoot);

        //---
        m_idling_wait = IDLING_TIME;

        //---
        MenuRoyalRoomLoop.main.LabelCharaName.text = MenuRoyalRoomLoop.main.CharaBase.GetName();
    }

    //-----------------------------------------------
    protected override IEnumerator LoopStart(params object[] _params)
    {
        // The parameter layout is [0] a SelectBehavior. For heal or item results, [1] is a
        // payload, [2] is ActData and [3] is CmdData, as cast in RunTalkAction. With no
        // parameters, the behavior is None.
        m_behavior = SelectBehavior.None;
        if (_params != null && _params.Length > 0)
        {
            m_behavior = (SelectBehavior)_params[0];
        }

        // Heal and item results take priority over the entry talk. The camera zooms in and the
        // menu is hidden before the fade, so the talk starts already framed.
        if (m_behavior == SelectBehavior.HpHeal ||
            m_behavior == SelectBehavior.MpHeal ||
            m_behavior == SelectBehavior.HpMpHeal ||
            m_behavior == SelectBehavior.ItemGet)
        {
            m_state = State.TalkAction;

            CharaCameraZoomIn(0.0f);

            SetVisibleTopMenu(false, true);
            m_chara.IsCameraFourceUpdate = true;
        }
        else if (m_is_first == true)
        {
            m_is_first = false;
            m_state = State.InTalk;

            CharaCameraZoomIn(0.0f);

            SetVisibleTopMenu(false, true);
            m_chara.IsCameraFourceUpdate = true;
        }
        else
        {
            m_state = State.Free;
        }

        // The talk begins only after the fade-in finishes. UpdateParam refreshes the menu values
        // first.
        MenuRoyalRoomLoop.main.TopMenuRoot.SetActive(true);
        MenuRoyalRoomLoop.main.UpdateParam();
        MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);

        while (MenuFade.IsPlaying() == true)
        {
            yield return null;
        }

        if (m_state == State.TalkAction)
        {
            // In TalkAction, _params must hold at least four entries, or this indexing throws.
            RunTalkAction(_params[1], (GDSPrincessConfig.ActData)_params[2], (GDSPrincessConfig.CmdData)_params[3]);
        }
        else if (m_state == State.InTalk)
        {
            // Looks up the ROOMIN act set for the current princess id, and talks with the ActData
            // that LotActData returns.
            GDSPrincessConfig.ActSet act_set = GameDataManager.PrincessConfig.SearchActSet(main.PrincessData.id, GDSPrincessConfig.ACT_TYPE.ROOMIN);
            LoopCoroutine(RunInTalk(act_set.LotActData()));
        }
    }

    //-----------------------------------------------
    protected override IEnumerator LoopEnd()
    {
        // After a successful divide, LoopEnd skips the fade-out and leaves TopMenuRoot active.
        if (m_state == State.DivideEnd)
        {
            yield break;
        }

        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);

        while (MenuFade.IsPlaying() == true)
        {
            yield return null;
        }

        MenuRoyalRoomLoop.main.TopMenuRoot.SetActive(false);
    }

    //-----------------------------------------------
    private void UpdateFree()
    {
        // Elapsed time in frames at 30 per second. At 30 fps it is 1, so the slider lerp below
        // moves the button halfway each frame. At 60 fps it moves a quarter each frame.
        float time = Time.deltaTime * 30.0f;

        //---
        if (m_idling_wait <= 0.0f)
        {
            // When the countdown expires, the idle motion plays and the countdown resets. The
            // early return also skips rotation, input and slider placement for that frame.
            m_chara.RunCommand(MenuRoyalRoomChara.Command.CharaAction, IDLING_MOT);
            m_idling_wait = IDLING_TIME;
            return;
        }
        else
        {
            // The countdown runs only while STAND_MOT plays. Any other motion raises it to at
            // least 5 s, so 2 s left becomes 5 s, while 12 s stays 12 s. While the idle motion
            // plays, it holds.
            if (m_chara.animation != null &&
                m_chara.animation.IsPlaying(IDLING_MOT) == false)
            {
                if (m_chara.animation.IsPlaying(STAND_MOT) == true)
                {
                    m_idling_wait -= Time.deltaTime;
                }
                else
                {
                    m_idling_wait = Mathf.Max(m_idling_wait, 5.0f);
                }
            }
        }
        m_chara.CharaRot = m_chara_rot;

        //---
        if (GameManager.IsEnableUIControl() == true)
        {
            // A double tap counts only after the cooldown has run out and only inside the tap
            // area. While the cooldown runs, it is decremented and floored at 0 instead.
            if (m_tap_wait_time <= 0.0f)
            {
                int tap_count = InputTouch.GetTapCount(0);
                if (tap_count >= 2)
                {
                    Debug.Log("Tap : " + tap_count);
                    if (IsIntersectTouch(MenuRoyalRoomLoop.main.TapLeftTop, MenuRoyalRoomLoop.main.TapRightBottom, InputTouch.GetTouchPos(0)) == true && m_chara != null)
                    {
                        // The state changes before the reaction starts. The return skips pinch,
                        // slider and button placement for this frame.
                        m_state = State.Reaction;
                        RunReaction();
                        return;
                    }
                }
            }
            else
            {
                m_tap_wait_time = Mathf.Max(m_tap_wait_time - Time.deltaTime, 0.0f);
            }


            if (InputTouch.GetTouchCount() >= 2)
            {
                if (m_is_pintch_init == false)
                {
                    // The pinch centre is tested against the pinch area only once, when the
                    // gesture starts.
                    if (IsIntersectTouch(MenuRoyalRoomLoop.main.PintchLeftTop, MenuRoyalRoomLoop.main.PintchRightBottom, InputTouch.GetPinchCenterPos()) == true)
                    {
                        m_is_pintch_enable = true;
                    }
                    m_is_pintch_init = true;
                }

                if (m_is_pintch_enable == true)
                {
                    float pinch = InputTouch.GetPinchInOut();
                    // Each unit of pinch changes the zoom by 0.012, so a pinch of 10 adds 0.12,
                    // clamped to the range 0 to 1.
                    m_chara.CameraZoomRate = Mathf.Clamp01(m_chara.CameraZoomRate + (pinch * 0.02f * 0.6f));
                }
            }
            else
            {
                // Dropping below two touches ends the gesture, so the next pinch tests the area
                // again.
                m_is_pintch_enable = false;
                m_is_pintch_init = false;
            }

            if (m_is_slider_press == true && InputTouch.GetTouchCount() > 0)
            {
                Vector2 screen_pos = InputTouch.GetTouchPos(0);
                Vector2 ngui_pos = NGUIUtilPos.ScreenPosToNGUIPos(MenuRoyalRoomLoop.main.CharaUIRoot, screen_pos);
                // The touch position is smoothed toward the current button position by the
                // frame-scaled factor, which gives the button some lag.
                ngui_pos = Vector2.Lerp(MenuRoyalRoomLoop.main.SpriteSlideButton.transform.localPosition, ngui_pos, 0.5f * time);

                // The bar reference point is its local position offset by half its scale in x and
                // minus half its scale in y. The button's travel is SlideBerLength centred on that
                // point's y.
                Vector2 bar_pos = MenuRoyalRoomLoop.main.SpriteSlideBer.transform.localPosition
                    + Vector3.Scale(MenuRoyalRoomLoop.main.SpriteSlideBer.transform.localScale, new Vector3(0.5f, -0.5f));
                float half_length = MenuRoyalRoomLoop.main.SlideBerLength * 0.5f;

                float pos_y = Mathf.Clamp(ngui_pos.y, bar_pos.y - half_length, bar_pos.y + half_length);

                // Maps the clamped y to the range 0 to 1, bottom to top. With a length of 200 and
                // bar y 0, the range is -100 to 100, and y 50 gives (50 + 100) / 200 = 0.75.
                float slide = (pos_y - bar_pos.y + half_length) / MenuRoyalRoomLoop.main.SlideBerLength;

                // Assigned after the pinch, so a held slider overrides any pinch on the same
                // frame.
                m_chara.CameraZoomRate = slide;
            }
        }

        // Clamped every Free frame, whichever input changed the rate.
        m_chara.CameraZoomRate = Mathf.Clamp01(m_chara.CameraZoomRate);

        //---
        float length = MenuRoyalRoomLoop.main.SlideBerLength * 0.5f;
        Vector2 bar_pos_out = MenuRoyalRoomLoop.main.SpriteSlideBer.transform.localPosition
            + Vector3.Scale(MenuRoyalRoomLoop.main.SpriteSlideBer.transform.localScale, new Vector3(0.5f, -0.5f));
        float x = bar_pos_out.x;
        float y = Mathf.Clamp(bar_pos_out.y + length - (1.0f - m_chara.CameraZoomRate) * MenuRoyalRoomLoop.main.SlideBerLength, bar_pos_out.y - length, bar_pos_out.y + length);

        MenuRoyalRoomLoop.main.SpriteSlideButton.transform.localPosition = new Vector3(x, y, -5.0f);
    }

    //-----------------------------------------------
    private static bool IsIntersectTouch(Vector2 _lt, Vector2 _rb, Vector2 _scr_pos)
    {
        // Works in NGUI space, with y decreasing downward. The left and top edges count as inside,
        // and the right and bottom edges do not.
        Vector2 pos = NGUIUtilPos.ScreenPosToNGUIPos(MenuRoyalRoomLoop.main.CharaUIRoot, _scr_pos);

        if (pos.x >= _lt.x && pos.x < _rb.x && pos.y <= _lt.y && pos.y > _rb.y)
        {
            return true;
        }

        return false;
    }

    //-----------------------------------------------
    private void ShowDivideCheck()
    {
        MenuRoyalRoomLoop.main.YesNoWin.ResetParam();
        MenuRoyalRoomLoop.main.YesNoWin.IsUseBackDark = true;
        // The confirmation text is the system string with <CHR_NAME> replaced by the princess
        // name. The dialog's Result is read only in the completion lambda.
        MenuRoyalRoomLoop.main.YesNoWin.WinText.text = GameDataManager.SystemText.SearchTextString("revive_btn_leave").Replace("<CHR_NAME>", MenuRoyalRoomLoop.main.PrincessData.GetName());
        LoopCoroutine(MenuRoyalRoomLoop.main.YesNoWin.ShowWindow(), () => ResultDivideCheck(MenuRoyalRoomLoop.main.YesNoWin.Result));
    }

    //-----------------------------------------------
    private void ResultDivideCheck(bool _result)
    {
        // A no answer just reopens free play.
        if (_result == false)
        {
            m_state = State.Free;
            return;
        }

        m_state = State.Divide;
        // A yes answer keeps input blocked as Divide while the breakup request is sent.
        LoopCoroutine(ResponceDivideCheck());
    }

    //-----------------------------------------------
    private IEnumerator ResponceDivideCheck()
    {
        bool is_wait = true;
        bool result = false;
        // The request's callback clears is_wait and stores the outcome, and this coroutine polls
        // that flag each frame.
        LoopCoroutine(MenuGameDataUtil.SendPrincessBreakup(
            (b) =>
            {
                is_wait = false;
                result = b;
            })
        );

        while (is_wait == true)
        {
            yield return null;
        }

        if (result == true)
        {
            // On success the player's princess id is set to 0. DivideEnd hides the menu and makes
            // LoopEnd skip its fade before the loop change to Effect and Top. On failure, free
            // play resumes.
            PlayDataManager.PlayerData.PrincessID = 0;
            m_state = State.DivideEnd;

            CharaCameraZoomIn(0.25f);

            ChangeLoop(Loop.Effect, Loop.Top);
        }
        else
        {
            m_state = State.Free;
        }
    }

    //-----------------------------------------------
    private void RunTalkAction(object _param, GDSPrincessConfig.ActData _act_data, GDSPrincessConfig.CmdData _cmd_data)
    {
        // One completion for every branch: zoom the camera back out and return to Free.
        System.Action end_callback = () =>
        {
            CharaCameraZoomOut(0.25f);
            m_state = State.Free;
        };

        //---
        if (m_behavior == SelectBehavior.HpHeal ||
            m_behavior == SelectBehavior.MpHeal ||
            m_behavior == SelectBehavior.HpMpHeal)
        {
            LoopCoroutine(StatusHeal(_param, _act_data, _cmd_data), end_callback);
        }
        else if (m_behavior == SelectBehavior.ItemGet)
        {
            LoopCoroutine(ItemGet(_param, _act_data, _cmd_data), end_callback);
        }
        else
        {
            LoopCoroutine(ActionTalk(_act_data), end_callback);
        }
    }

    //-----------------------------------------------
    private void RunReaction()
    {
        GDSPrincessConfig.ActSet act_set = GameDataManager.PrincessConfig.SearchActSet(main.PrincessData.id, GDSPrincessConfig.ACT_TYPE.REACT);
        // The REACT act set supplies the line. Afterwards a 0.5 s tap cooldown starts, so taps
        // made during the reaction cannot retrigger it at once.
        LoopCoroutine(ActionTalk(act_set.LotActData()), () =>
        {
            m_state = State.Free;
            m_tap_wait_time = 0.5f;
        });
    }

    //-----------------------------------------------
    private IEnumerator RunInTalk(GDSPrincessConfig.ActData _act_data)
    {
        // Runs the entry talk, then the room tutorial text, then zooms out. The state stays InTalk
        // until the end, so the top menu stays hidden throughout.
        bool is_end = false;
        LoopCoroutine(ActionTalk(_act_data), () => is_end = true);
        while (is_end == false)
        {
            yield return null;
        }

        bool is_tuto_end = false;
        LoopCoroutine(MenuTutorial.ShowTutorialText_Coroutine(MenuTutorial.MESSAGE_TYPE.ROYAL_ROOM, 0.3f), () => is_tuto_end = true);
        while (is_tuto_end == false)
        {
            yield return null;
        }

        //---
        CharaCameraZoomOut(0.25f);
        m_state = State.Free;
    }

    //-----------------------------------------------
    private IEnumerator ItemGet(object _param, GDSPrincessConfig.ActData _act_data, GDSPrincessConfig.CmdData _cmd_data)
    {
        // If _param is not an action-command response, the defaults of id 0 and count 1 remain. If
        // no item info is found, the coroutine ends before any talk.
        uint item_id = 0;
        uint num = 1;

        //---
        Net.PrincessStoredAction.ResponseParam_action_command res = _param as Net.PrincessStoredAction.ResponseParam_action_command;
        if (res != null)
        {
            item_id = res.cmd.arg_item.id;
            num = (uint)res.cmd.arg_item.num;
        }

        GDSItemConfig.BaseInfo item_info = GameDataManager.ItemConfig.SearchAll(item_id);
        if (item_info == null)
        {
            yield break;
        }

        //---
        bool is_talking = true;
        LoopCoroutine(ActionTalk(_act_data), () => is_talking = false);
        while (is_talking == true)
        {
            yield return null;
        }

        //---
        MenuResourceManager.LoadResource("PrizeInBag");
        while (MenuResourceManager.IsLoadedResource("PrizeInBag") == false)
        {
            yield return null;
        }
        var prize = MenuResourceManager.CreateGameObject<PrizeInBag>("PrizeInBag");
        MenuResourceManager.RemoveResource("PrizeInBag");
        prize.transform.parent = MenuRoyalRoomLoop.main.transform.parent;

        prize.SetDepth(PrizeInBag.CameraDepth.NMQ);
        IEnumerator itr = prize.ViewItemIcon(new Vector2(320.0f, -568.0f), new Vector3(150, 150, 1.0f), item_info.item_id);
        // The inner iterator is stepped once per frame, and the values it yields are not passed
        // on.
        while (itr.MoveNext())
        {
            yield return null;
        }

        //---
        MenuResourceManager.LoadResource("MenuGet");
        while (MenuResourceManager.IsLoadedResource("MenuGet") == false)
        {
            yield return null;
        }
        var menu_get = MenuResourceManager.CreateGameObject("MenuGet").GetComponent<MenuGet>();
        MenuResourceManager.RemoveResource("MenuGet");

        menu_get.transform.parent = MenuRoyalRoomLoop.main.transform.parent;
        menu_get.CameraDepth = MenuGet.Depth.NMQ;
        menu_get.ViewGotItemWindow(item_info.item_id, num);

        // Waits for the got-item window to finish, destroys it, then plays the icon's storing
        // animation.
        while (menu_get.IsEnd == false)
        {
            yield return null;
        }

        GameObject.Destroy(menu_get.gameObject);

        itr = prize.PlayStoringItemSprite(MenuRoyalRoomLoop.main.transform.parent);
        while (itr.MoveNext())
        {
            yield return null;
        }

        //---
        float time = 2.0f;
        while (time > 0.0f)
        {
            time -= Time.deltaTime;
            yield return null;
        }

        //---
        bool is_result = false;
        LoopCoroutine(ResultTalk(_cmd_data), () => { is_result = true; });
        while (is_result == false)
        {
            yield return null;
        }
    }

    //-----------------------------------------------
    private IEnumerator StatusHeal(object _param, GDSPrincessConfig.ActData _act_data, GDSPrincessConfig.CmdData _cmd_data)
    {
        // Per party member, [i, 0] is compared with MaxHp and [i, 1] with MaxMp. Setup receives
        // these values alongside the current statuses.
        int[,] hp_mp_list = _param as int[,];

        //---
        bool is_talking = true;
        LoopCoroutine(ActionTalk(_act_data), () => is_talking = false);
        while (is_talking == true)
        {
            yield return null;
        }

        //---
        MenuResourceManager.LoadResource("NextIcon");
        while (MenuResourceManager.IsLoadedResource("NextIcon") == false)
        {
            yield return null;
        }
        var next_icon = MenuResourceManager.CreateGameObject<MenuNextIcon>("NextIcon");
        next_icon.transform.parent = MenuRoyalRoomLoop.main.transform.parent;
        MenuResourceManager.RemoveResource("NextIcon");

        //---
        MenuResourceManager.LoadResource("MenuHeal");
        while (MenuResourceManager.IsLoadedResource("MenuHeal") == false)
        {
            yield return null;
        }
        var heal_win = MenuResourceManager.CreateGameObject<MenuHealWindow>("MenuHeal");
        Common.Utility.ResetTransform(heal_win.transform, main.HealRoot.transform);
        MenuResourceManager.RemoveResource("MenuHeal");

        // The window shows the first member below the relevant maximum, or member 0 if none is.
        // With HP values [100, 80] against maxima [100, 120], index 1 is chosen.
        int party_idx = 0;
        MenuHealWindow.Mode heal_mode = MenuHealWindow.Mode.HP;
        if (m_behavior == SelectBehavior.HpHeal)
        {
            for (int i = 0; i < PlayDataManager.PlayerData.PartyNum; ++i)
            {
                if (hp_mp_list[i, 0] < PlayDataManager.PlayerData.PartyStatus[i].MaxHp)
                {
                    party_idx = i;
                    break;
                }
            }
            heal_mode = MenuHealWindow.Mode.HP;
        }
        else if (m_behavior == SelectBehavior.MpHeal)
        {
            for (int i = 0; i < PlayDataManager.PlayerData.PartyNum; ++i)
            {
                if (hp_mp_list[i, 1] < PlayDataManager.PlayerData.PartyStatus[i].MaxMp)
                {
                    party_idx = i;
                    break;
                }
            }
            heal_mode = MenuHealWindow.Mode.MP;
        }
        else if (m_behavior == SelectBehavior.HpMpHeal)
        {
            for (int i = 0; i < PlayDataManager.PlayerData.PartyNum; ++i)
            {
                if (hp_mp_list[i, 0] < PlayDataManager.PlayerData.PartyStatus[i].MaxHp || hp_mp_list[i, 1] < PlayDataManager.PlayerData.PartyStatus[i].MaxMp)
                {
                    party_idx = i;
                    break;
                }
            }
            heal_mode = MenuHealWindow.Mode.HPMP;
        }
        else
        {
            yield break;
        }

        GDDCharaStatus status = PlayDataManager.PlayerData.PartyStatus[party_idx];

        heal_win.Setup(hp_mp_list[party_idx, 0], hp_mp_list[party_idx, 1], status.NowHp, status.NowMp, status.MaxHp, status.MaxMp);
        // Fades the telop panel in over 0.25 s while the heal window appears.
        TweenAlpha.Begin(main.PanelTelop.gameObject, 0.25f, 1.0f);

        bool is_showing = true;
        heal_win.Show(() => is_showing = false);
        while (is_showing == true)
        {
            yield return null;
        }

        // A half-second pause before the heal animation.
        float wait_time = 0.5f;
        while (wait_time > 0.0f)
        {
            wait_time -= Time.deltaTime;
            yield return null;
        }

        // Refreshes the main status menu, then plays the heal in the mode chosen above and waits
        // for it to finish.
        MenuMainStatus.UpdateMainStatusMenu(false);
        heal_win.Play(heal_mode, null);
        while (heal_win.IsPlaying == true)
        {
            yield return null;
        }

        bool is_show_next_icon = true;
        // The next icon is placed from the heal window's position and size, and the coroutine
        // waits for its Play to finish.
        next_icon.SetPositionFromPosSize(heal_win.HealParent.transform.localPosition, heal_win.SpriteWindow.transform.localScale);
        LoopCoroutine(next_icon.Play(), () => is_show_next_icon = false);
        while (is_show_next_icon == true)
        {
            yield return null;
        }

        // The telop fades out and the heal window hides and is destroyed before the result talk
        // runs.
        TweenAlpha.Begin(main.PanelTelop.gameObject, 0.25f, 0.0f);

        bool is_hiding = true;
        heal_win.Hide(() => is_hiding = false);
        while (is_hiding == true)
        {
            yield return null;
        }
        GameObject.Destroy(heal_win.gameObject);

        //---
        bool is_result = false;
        LoopCoroutine(ResultTalk(_cmd_data), () => { is_result = true; });
        while (is_result == false)
        {
            yield return null;
        }
    }
}
