/*
 * Runs the battle menu's medal-throw sequence as coroutines. ThrowMedalAnime first flies a line
 * from the drag point toward the target with ViewThrowMedalLine. It then runs a chain of rejection
 * checks, and most rejections end by drawing a return line with ViewThrowDownMedalLine. An
 * accepted throw either fills a node of a guard or combo frame (SetGuardMedal, SetComboMedal, then
 * CompleteGuard or CompleteCombo) or registers a thrown-medal record and chooses its sub-command.
 * The field m_IsCheckingMedalThrow is shared by concurrent throws: a throw waits while it is set,
 * sets it for its own checks, and clears it on each exit path after that, and ThrowMedalAnimeAbort
 * also clears it. Child coroutines run through m_coroutine.StartChild, whose second argument is
 * the cleanup run if the child is interrupted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class MenuBattleMain : MonoBehaviour
{
    // メダル投げ演出
    private IEnumerator ThrowMedalAnime(
        MenuBattleMedalTable.MedalInfo _info,           // メダル情報
        byte _attack_id,                                // 実行していたキャラ
        MenuBattleMedalTarget _trg,                     // ターゲットフレーム
        int _throw_index,                               // 何投目か
        Vector2 _throw_root,                            // 投擲位置
        Vector2 _throw_delta,                           // ドラッグの移動ベクトル
        int _medal_tbl_idx,                             // メダルテーブルのスロットID
        bool _is_multiple,                              // 複数投げの場合はコンボ、ガードに。
        bool _is_fever,                                 // フィーバーモード
        bool _is_mp_shotage,                          // MPが足りていない
        bool _is_pre_combo_throw = false                  // コンボ決定以前の投げメダル
        )
    {
        // Plays the touch effect at the drag start. Subtracting the panel's local position
        // expresses the point relative to m_PanelCmnd, and z is fixed at -100.
        PlayEffectTouchIcon(m_PanelCmnd.gameObject, new Vector3(_throw_root.x, _throw_root.y, -100f) - m_PanelCmnd.transform.localPosition);
        Debug.Log("#### THROW ROOT=>" + "(" + _throw_root.x.ToString("f2") + ", " + _throw_root.y.ToString("f2") + ")");
        // プレイヤー対象の場合
        bool is_target_player = (_info.medal_no == 1 && !_is_fever);
        // 投げ先ID
        byte target_id = (is_target_player) ? (byte)m_menu_playerstatus.ActivePlayer : (byte)_trg.TargetID;

        // ラインの無限出現防止用にターゲットが消えたかどうかを判定に加える
        MenuBattleMedalTarget.TargetTypes type = MenuBattleMedalTarget.TargetTypes.Player;
        // The target id comes from the active player when medal_no is 1 outside fever, and
        // otherwise from the frame's TargetID. The type defaults to Player, a Combo frame
        // overrides it, and any non-player target becomes Enemy.
        if (_trg.TargetType == MenuBattleMedalTarget.TargetTypes.Combo)
        {
            type = MenuBattleMedalTarget.TargetTypes.Combo;
            target_id = 0; // コンボの場合はIDの参照先配列長さが１の為Playerと同じ設定にして０を代入
        }
        else if (!is_target_player)
        {
            type = MenuBattleMedalTarget.TargetTypes.Enemy;
        }

        // A Combo or Fairy medal latches IsSpecialMedalThrow to true; nothing in this method sets
        // it back.
        if (_info.medal_no == (int)CmndMedal.Combo || _info.medal_no == (int)CmndMedal.Fairy)
        {
            // 必殺メダル投げ
            if (!IsSpecialMedalThrow)
            {
                IsSpecialMedalThrow = true;
            }
        }
        // The span state is captured before the flight line so the line can be drawn as disabled
        // and the throw stopped right after it.
        bool _is_disable_span = !_trg.IsEnableMedalTimeSpan; // 時間制限でメダルが投げれない
        // The fly-to record for this medal kind lives only while the line flies. It is removed
        // after the line finishes and also in the abort callback.
        uint hdl = CreateFlyToMedalInfo((CmndMedal)(_info.medal_no));
        yield return m_coroutine.StartChild(
                ViewThrowMedalLine(_throw_root, _throw_delta, target_id, type, _is_mp_shotage, _info.medal_no, _is_disable_span),
                () =>
                {   // 中断された場合 戦闘リセットは、戦闘データで行う
                    // On interruption, the record is dropped and every child named "Line" under
                    // m_lineParent is destroyed. ViewThrowMedalLine gives its line objects that
                    // name, and the aborted child would otherwise leave them in the scene.
                    RemoveFlyToMedalInfo(hdl);
                    Transform[] childTrans = m_lineParent.GetComponentsInChildren<Transform>();
                    foreach (Transform child in childTrans)
                    {
                        if (child.gameObject.name == "Line")
                            Destroy(child.gameObject);
                    }
                }
            );
        // This removal must happen before any of the early exits below, so every path after the
        // flight drops the record.
        RemoveFlyToMedalInfo(hdl);

        // MP不足、または時間制限でメダルを投げれない時
        if (_is_mp_shotage || _is_disable_span)
        {
            // MP shortage or a disabled span ends the throw with nothing registered.
            // ViewThrowMedalLine received these flags as _is_fault and _is_trg_disable and has
            // already chained its own return line.
            yield break;
        }

        // メダルが投げ不可の時
        if (!_trg.IsEnableMedalTimeSpan)
        {
            DrawNextMedalInfo info = new DrawNextMedalInfo();
            info.DrawingMedalNext = _info.medal_no;
            info.DrawingMedalNextTime = 0.3f;
            m_NextDrawingMedalInfo.AddLast(info);
            m_MedalTableCmnd.MedalChangeRefresh(_medal_tbl_idx);
            yield return m_coroutine.StartChild(
                    ViewThrowDownMedalLine(_throw_root, _throw_delta, target_id, type, true),  // 失敗時のライン表示停止しない
                    () =>
                    {   // 中断された場合

                    }
                );
            yield break;
        }

        // ON⇔OFFでのメダル投は出来ない
        if ((!_is_fever && IsFeverMode) || (_is_fever && !IsFeverMode))
        {
            // The fever state at drag time differs from the current one. A non-Fairy medal is
            // dropped and m_MedalThrowNum is reset to 0, while a Fairy medal continues and waits
            // for fever to end further down.
            if (_info.medal_no != (int)CmndMedal.Fairy)
            {
                m_MedalThrowNum = 0;
                yield break;
            }
        }

        // コンボ以前の複数メダル投げは出来ないようにする
        if (_is_pre_combo_throw)
        {
            // A throw flagged as made before the combo was decided only draws a return line and
            // stops.
            yield return m_coroutine.StartChild(
                    ViewThrowDownMedalLine(_throw_root, _throw_delta, target_id, type, true),  // 失敗時のライン表示停止しない
                    () =>
                    {   // 中断された場合

                    }
                );
            yield break;
        }

        // コンボが成立している場合はそれ以上投げれないように
        if ((type == MenuBattleMedalTarget.TargetTypes.Combo) && IsComboComplete)
        {
            // Once IsComboComplete is true, any further throw at the combo frame is turned back in
            // the same way.
            yield return m_coroutine.StartChild(
                    ViewThrowDownMedalLine(_throw_root, _throw_delta, target_id, type, true),  // 失敗時のライン表示停止しない
                    () =>
                    {   // 中断された場合

                    }
                );
            yield break;
        }

        // フィーバーメダルで無ければ判定
        if (!_is_fever)
        {
            // 両方のターゲットが完了している
            if (_is_multiple && _trg.GetTargetState() == MenuBattleMedalTarget.TargetState.Normal)
            {
                // A multiple throw at a frame already in Normal state ends quietly, with no return
                // line.
                yield break;
            }

            // A single throw at a MultiPurpose frame is promoted to a multiple throw when it
            // targets an enemy or a combo frame. It then fills a guard or combo node instead of
            // being treated as a standard throw.
            if (!_is_multiple && _trg.GetTargetState() == MenuBattleMedalTarget.TargetState.MultiPurpose)
            {
                // プレイヤーで無い or コンボの時
                if (!is_target_player || (_trg.TargetType == MenuBattleMedalTarget.TargetTypes.Combo))
                {
                    _is_multiple = true;
                }
            }
            if (_is_multiple) // ガード/コンボに
            {
                // Combo mode takes precedence over guard. SetComboMedal returns false when no free
                // node is left, and the medal then comes back as a return line.
                if ( IsCombo )
                {
                    if ( !SetComboMedal(_info, _trg) )
                    {
                        yield return m_coroutine.StartChild(
                                ViewThrowDownMedalLine(_throw_root, _throw_delta, target_id, type, true),  // 失敗時のライン表示停止しない
                                () =>
                                {   // 中断された場合

                                }
                            );
                        yield break;
                    }
                }
                else if ( _trg.TargetType == MenuBattleMedalTarget.TargetTypes.Enemy )
                {
                    // Reads the enemy's battle data by converting the frame's TargetID through
                    // GetCharaId with true.
                    BattleCharaData data = BattleManager.GetBattleData(
                            BattleManager.GetCharaId(true, (uint)(_trg.TargetID))
                        );
                    // The red-guard case needs bit 128 of SteffFlag and a frame that still allows
                    // medals by time span. In that case the guard telop is suppressed, and a
                    // failed guard fires the frame's time-limit event for that target instead.
                    bool is_enable_red_guard = ((data.SteffFlag & 128ul) > 0ul) && _trg.IsEnableMedalTimeSpan;
                    if ( !SetGuardMedal(_info, _trg, _throw_index, !is_enable_red_guard) )
                    {
                        if ( is_enable_red_guard )
                        {
                            _trg.EventTimeLimie(_trg.TargetID);
                        }
                        yield return m_coroutine.StartChild(
                                ViewThrowDownMedalLine(_throw_root, _throw_delta, target_id, type, true),  // 失敗時のライン表示停止しない
                                () =>
                                {   // 中断された場合

                                }
                            );
                        yield break;
                    }
                }
                else
                {
                    // A multiple throw at a player frame outside combo mode is given back. It
                    // queues the medal number with a time of 0.3 in m_NextDrawingMedalInfo,
                    // refreshes its table slot, and shows a return line.
                    DrawNextMedalInfo info = new DrawNextMedalInfo();
                    info.DrawingMedalNext = _info.medal_no;
                    info.DrawingMedalNextTime = 0.3f;
                    m_NextDrawingMedalInfo.AddLast(info);
                    m_MedalTableCmnd.MedalChangeRefresh(_medal_tbl_idx);
                    yield return m_coroutine.StartChild(
                            ViewThrowDownMedalLine(_throw_root, _throw_delta, target_id, type, true),  // 失敗時のライン表示停止しない
                            () =>
                            {   // 中断された場合

                            }
                        );
                    yield break;
                }
            }
            else // スタンダード/レステ
            {
                // SE(メダルの投入音)
                int se_id = MenuBattleSoundDefine.MEDAL_IN;
                // A player target gets the attach effect at the character's head in UI space. The
                // world position is raised by the character's height, projected to screen pixels,
                // and divided by the screen size to give 0..1. On a 1080x1920 screen, pixel (540,
                // 960) becomes (0.5, 0.5) before ConvScreenPos.
                if ( is_target_player )
                {
                    NGUIUtilScalableUIRoot ui = m_menu_timeline.GetComponent<NGUIUtilScalableUIRoot>();
                    Vector3 player_pos = BattleManager.GetPlayerPositionByIndex(target_id) + new Vector3(0f, BattleManager.GetPlayerHeightByIndex(target_id), 0f);
                    Vector3 vPos = AspectCamera.WorldToScreenPoint( player_pos );
                    vPos.x /= Screen.width;
                    vPos.y /= Screen.height;
                    Vector2 ui_pos = ui.ConvScreenPos(vPos.x, vPos.y);
                    PlayEffectAttachMedal( m_menu_timeline.ParentPanel, ui_pos );
                }
                else
                {
                    // A non-player frame shows the medal's part with an Attack icon kind, whatever
                    // the medal number. It animates node 0's frame and registers
                    // EventCallbackResetTargetFrame as the frame's reset callback.
                    _trg.SetMedal(m_atlas_icon_go.GetComponent<UIAtlas>(), _info.parts_name, CmndMedal.Attack);
                    ChangeTargetNodeFrameCircleIn(_trg, 0);
                    _trg.EventCallbackReset = EventCallbackResetTargetFrame;
                    PlayEffectAttachMedal(_trg.gameObject, Vector3.zero);
                }
                SoundManager.Play(SND_TYP.SE, se_id);
            }
        }
        else
        {
            // A fever throw skips every non-fever check. It plays the fever effect and sound and
            // registers a thrown-medal record with the fixed medal number 6 and false as the last
            // argument.
            PlayEffectAttachMedal(_trg.gameObject, Vector3.zero);                         // スロット付属エフェクト
            SoundManager.Play(SND_TYP.SE, MenuBattleSoundDefine.MEDAL_IN_FEVER_MODE);
            CreateThrowMedalInfo(_attack_id, _trg.TargetType, _trg.TargetID, 6, false);

            // フィーバーメダルのモーションをプレイ
            MenuCommonAnimation canm = _trg.GetComponentInChildren<MenuCommonAnimation>();
            // Replays list entry 0 of the frame's animation, but only when the frame has a
            // MenuCommonAnimation child.
            if (null != canm)
            {
                canm.PlayListIndex = 0;
                canm.RefreshTween();
            }

            // 共通のチェック部分に行かせない
            m_IsCheckingMedalThrow = false;
            // Clears the shared flag before leaving so other throws waiting in the loop below are
            // not held up.
            yield break;
        }

        // FeverモードON⇒OFF/OFF⇒ON待ち
        while (m_IsCheckingMedalThrow)
        {
            // Polls each frame while another throw holds the shared flag. If fever becomes ready
            // in the meantime, a non-Fairy medal is vanished and dropped.
            if (IsFeverModeReady && _info.medal_no != (int)CmndMedal.Fairy)
            {
                _trg.VanishingNode(false);
                yield break;
            }

            // Yields once per frame, so this throw resumes only after the other throw clears the
            // flag.
            yield return null;
        }

        // テロップが終わるまで待つ
        while (IsPlaySteal || IsDropFever)
        {
            // Holds the throw until the steal and fever-drop telops are no longer playing.
            yield return null;
        }

        // 従来のFever⇒メダル投げは追加１以外はNG
        if (_info.medal_no == (int)CmndMedal.Fairy)
        {
            // A Fairy medal vanishes at once and then waits until both fever mode and fever-ready
            // are off before its checks begin.
            _trg.VanishingNode(false);
            while (IsFeverMode || IsFeverModeReady)
            {
                yield return null;
            }
        }

        // メダル投げチェック開始
        m_IsCheckingMedalThrow = true;

        // 戦闘が終わっているのにメダルを投げれちゃ駄目や
        if (BattleManager.GetActiveCharaNum(false) <= 0 || BattleManager.GetActiveCharaNum(true) <= 0)
        {
            // 戦闘終了時はメダル投げ状態リセット
            m_MedalThrowNum = 0;
            // If either side has no active characters left, the throw count is reset and the flag
            // cleared so the finished battle accepts no more medals.
            m_IsCheckingMedalThrow = false;
            yield break;
        }

        // ターゲットを増やすのは複数回
        if (_is_multiple)
        {
            // 増やす時には追加も出来なくなる
            if (_trg.GetTargetState() == MenuBattleMedalTarget.TargetState.Normal)
            {
                // The frame may have gone back to Normal while this throw waited, for example
                // after CompleteGuard reset it. The medal is then discarded rather than added.
                m_IsCheckingMedalThrow = false;
                _trg.VanishingNode(false);
                yield break;
            }

            // 全て完了している時は成功
            if (_trg.IsComplete())
            {
                // Completion runs only when every node of the frame is filled; otherwise the medal
                // simply stays in its node. Each abort callback clears the flag because the normal
                // clear below would not run.
                if ( IsCombo )
                {
                    yield return m_coroutine.StartChild(
                            CompleteCombo(_attack_id, _trg, _throw_index),
                            () =>
                            {   // 中断された場合
                                m_IsCheckingMedalThrow = false;
                            }
                        );
                }
                else if ( _trg.TargetType == MenuBattleMedalTarget.TargetTypes.Enemy )
                {
                    yield return m_coroutine.StartChild(
                            CompleteGuard(_attack_id, _trg, _throw_index),
                            () =>
                            {   // 中断された場合
                                m_IsCheckingMedalThrow = false;
                            }
                        );
                }
            }

            // Common exit for all multiple throws, whether or not they completed the frame.
            m_IsCheckingMedalThrow = false;
            yield break;
        }

        // メダル情報
        uint medal_hdl = CreateThrowMedalInfo(_attack_id, _trg.TargetType, _trg.TargetID, _info.medal_no);
        // A single throw registers a record and fetches it back by handle so the branches below
        // can fill in its sub-command and target.
        MedalThrowInfo throwInfo = SearchThrowMedalInfo(medal_hdl);

        // サブ情報を決定
        if (_info.medal_no == (int)CmndMedal.Special)
        {
            // サブ情報がまだ未定
            throwInfo.sub_cmnd_no = SelectPartySkillCmd(BattleManager.GetCharaIndex(_attack_id));

            // チュートリアル：スキル
            MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.BTL_SKILL_MEDAL);
            // The shared flag stays set while the skill tutorial text is shown, so other throws
            // keep waiting until it closes.
            while (MenuTutorial.IsShowingTutorialText())
            {
                yield return null;
            }
        }
        else if (_info.medal_no == (int)CmndMedal.Heal)
        {
            // A heal record always targets player index 0 with type Player, whatever frame the
            // medal hit.
            int id = 0;
            throwInfo.sub_cmnd_no = SelectHealCmd();
            throwInfo.target_type = MenuBattleMedalTarget.TargetTypes.Player;
            throwInfo.target_id = id;
        }
        // ルーレット召還獣の起動
        else if (_info.medal_no == (int)CmndMedal.Fairy)
        {
            //メダル処理
            System.Action<int> GetResultRouletteFairy = (int x) =>
            {
                // The roulette result writes into the captured throwInfo. A result of 1 maps to
                // sub-command 0, and any other value is kept, so 3 stays 3.
                throwInfo.sub_cmnd_no = (x == 1 ? 0 : x);
            };

            // The abort callback undoes the roulette's side effects. It clears the menu-running
            // flag and the saved roulette state, vanishes the node, clears the shared flag, aborts
            // the roulette and hides its object.
            yield return m_coroutine.StartChild(
                        RouletteFairy(_trg, GetResultRouletteFairy),
                        () =>
                        {   // 処理が外部から中断された場合

                            // メニューが実行されていない
                            Debug.LogError("Roulette Menu is Abort");
                            IsRunningExcludeMenu = false;
                            BattleManager.SetRouletteState(BattleManager.SaveRouletteType.NONE);
                            _trg.VanishingNode(false);
                            m_IsCheckingMedalThrow = false;
                            ChildRouletteFairy.GetComponent<BattleRoulette>().AbortRoulette();
                            ChildRouletteFairy.SetActive(false);
                        }
                    );
        }
        else if (_info.medal_no == (int)CmndMedal.Combo)
        {
            // A Combo medal restarts the combo throw counter at 0.
            m_ComboMedalThrowCnt = 0;
        }

        // メダル消滅
        _trg.VanishingNode(false);

        // 判定終了
        m_IsCheckingMedalThrow = false;

        // 時間制限の場合の下限制限は、その場でディスペル、保護、回復、攻撃
        if (_trg.IsTimeLimitProhibitAttack)
        {
            // When the frame prohibits attacks by time limit, medal numbers 0 and 3 and the
            // Special medal end attacks on that target through EventCallbackAttackProhibitAttack.
            // This runs after the node has vanished and the flag has been cleared.
            if (_info.medal_no == 0 ||
                _info.medal_no == (int)CmndMedal.Special ||
                _info.medal_no == 3)
            {
                // もう攻撃はさせないで終了
                EventCallbackAttackProhibitAttack(_trg.TargetID);
            }
        }
    }

    /// <summary>
    /// Logs the abort and clears the shared flag, so throws waiting in ThrowMedalAnime's check loop
    /// can go on.
    /// </summary>
    private void ThrowMedalAnimeAbort() {
        Debug.LogError("ThrowMedal is Abort");
        m_IsCheckingMedalThrow = false;
    }

    // メダル投げに使用する直線を見えるようにする
    private IEnumerator ViewThrowMedalLine(
        Vector2 _throw_root,        // 投擲位置
        Vector2 _throw_delta,       // ドラッグの移動ベクトル
        byte _trgID,                // ターゲットのID
        MenuBattleMedalTarget.TargetTypes _target_type,   // メダル投げターゲット種別(プレイヤー/エネミー)
        bool _is_fault      = false,    // メダル投げミス
        int _medal_no       = 0,        // メダルの種類(Disable メダルの投げれない場合のみ使用)
        bool _is_trg_disable = false    // 使用条件が満たされていない
        )
    {
        AspectCamera aspect_camera = null;
        if ( Camera.main )
        {
            aspect_camera = Camera.main.GetComponent<AspectCamera>();
        }

        // The drag point becomes a screen point whose depth is one unit past the near clip plane,
        // so its world position sits just in front of the camera.
        Vector3 throw_root_screen_point = aspect_camera.CalcScreenPointWithoutAspectRect(_throw_root);
        throw_root_screen_point.z = aspect_camera.camera.nearClipPlane + 1f;

        // The fever line sound is chosen from the current IsFeverMode, not from the fever state
        // the medal was thrown in.
        int se_id = IsFeverMode ? MenuBattleSoundDefine.THROW_LINE_FEVER_MODE : MenuBattleSoundDefine.THROW_LINE;
        SoundManager.Play(SND_TYP.SE, se_id);

        // Only the drag direction matters here, not its length. A delta of (3,4) normalizes to
        // (0.6,0.8), and with m_spring (2,5) the result is (1.2,4.0).
        Vector2 throw_intensity = Vector2.Scale(_throw_delta.normalized, m_spring);
        Liner line = null;

        GameObject eff_medal_beam = null;
        float time = 0f;
        // The animation lasts 0.3 for a normal throw or 0.18 for a fault, and both are scaled by
        // 1.5 to 0.45 or 0.27.
        float anim_time = ((!_is_fault) ? 0.3f : 0.18f);
        anim_time *= 1.5f; // 全体的に長くする

        // The loop runs at least once to create the line, then once per frame until the Liner's
        // color animation ends. The endpoints are recomputed each frame so the line follows moving
        // characters.
        while (!line || line.IsAnimation)
        {
            Vector3 enemy_pos;
            if (_target_type == MenuBattleMedalTarget.TargetTypes.Player)
            {
                enemy_pos = BattleManager.GetPlayerPositionByIndex(_trgID);
            }
            else if (_target_type == MenuBattleMedalTarget.TargetTypes.Enemy)
            {
                enemy_pos = BattleManager.GetEnemyPositionByIndex(_trgID);

            }
            else
            {
                // A combo target has no character, so it is a point 10 units ahead of the main
                // camera.
                enemy_pos = Camera.main.transform.position + Camera.main.transform.rotation * Vector3.forward * 10f;
            }
            
            Vector3 throw_vec;
            Vector3 start_pos;
            Vector3 circle_pos;
            throw_vec.x = 0.0f;
            throw_vec.y = 0.0f;
            throw_vec.z = 0.0f;
            start_pos.x = 0.0f;
            start_pos.y = 0.0f;
            start_pos.z = 0.0f;
            circle_pos.x = 0.0f;
            circle_pos.y = 0.0f;
            circle_pos.z = 0.0f;

            // If there is no camera, no target list, or _trgID is not a valid index, start_pos and
            // circle_pos stay at zero and the curve forms around throw_vec alone.
            List<MenuBattleMedalTarget> trg_list = GetMedalTargetList(_target_type);
            // 投げられるか
            if ((aspect_camera != null) && (trg_list != null) && (trg_list.Count > _trgID))
            {
                start_pos = AspectCamera.ScreenToWorldPoint(throw_root_screen_point);
                if (_target_type == MenuBattleMedalTarget.TargetTypes.Player)
                {
                    // A player target ends at the character's head, its position raised by its
                    // height.
                    circle_pos = enemy_pos + new Vector3(0f, BattleManager.GetPlayerHeightByIndex(_trgID), 0f);
                }
                else
                {
                    // Other targets end at the frame's on-screen position, pushed to 70% of the
                    // camera-to-character distance. A character 20 units away gives a depth of 14.
                    Vector3 circle_screen_point = aspect_camera.CalcScreenPointWithoutAspectRect(trg_list[_trgID].transform.localPosition);
                    circle_screen_point.z = 0.7f * (enemy_pos - aspect_camera.transform.position).magnitude;
                    circle_pos = AspectCamera.ScreenToWorldPoint(circle_screen_point);
                }

                // The horizontal part of the intensity runs along the camera's right vector in the
                // XZ plane, and the vertical part goes straight to world y. The arc therefore
                // bends toward the drag direction as it looks on screen.
                Vector3 vec_horizon = aspect_camera.transform.right;
                throw_vec.x = vec_horizon.x * throw_intensity.x;
                throw_vec.y = throw_intensity.y;
                throw_vec.z = vec_horizon.z * throw_intensity.x;
            }

            // The control point is the midpoint shifted by throw_vec. Start (0,0,0), end (0,0,10)
            // and throw_vec (1,2,0) give center (1,2,5), and the spline through the three points
            // is split into m_line_division parts.
            Vector3 center = (start_pos + circle_pos) * 0.5f + throw_vec;

            Vector3[] points_intp =
                Spline.Interpolate(new Vector3[] { start_pos, center, circle_pos }, m_line_division);

            if (line == null)
            {
                // The line object is created only on the first pass; later passes just reshape it.
                GameObject obj_line = Liner.CreateObject<Vector3>(points_intp, TexThrowLineTail, m_width, m_lineShader, true);
                if (obj_line)
                {
                    // ライン情報生成
                    obj_line.name = "Line";
                    // The name "Line" and the parent m_lineParent are what ThrowMedalAnime's abort
                    // cleanup searches for. The parent's layer is copied so the line renders on
                    // the same layer.
                    obj_line.transform.parent = m_lineParent.transform;
                    obj_line.transform.localPosition = Vector3.zero;
                    obj_line.transform.localRotation = Quaternion.identity;
                    obj_line.transform.localScale = Vector3.one;
                    obj_line.layer = m_lineParent.layer;

                    line        = obj_line.GetComponent<Liner>();
                    Material[] materials    = line.materials;
                    Texture[] textures      = new Texture[]{ TexThrowLineTail, TexThrowLineBody, TexThrowLineHead };

                    // Materials are matched by index to the tail, body and head textures, in that
                    // order.
                    for (int i = 0; i < materials.Length; i++)
                    {
                        materials[i].SetTexture("_ColorTex0", textures[i]);
                    }

                    Color32 color_1st = new Color32(255, 255, 255, 255);
                    Color32 color_2nd = new Color32(000, 000, 000, 000);
                    Color32 color_bgn = new Color32(032, 032, 032, 000);//飛ぶラインは常に出現と消滅を繰り返すので、白からスタート、黒で終る
                    line.CreateSharingColorBuffer();
                    line.Vcolor = color_2nd;
                    // The color animates from opaque white to transparent black over anim_time,
                    // with one argument lowered from 1 to 0.6 for a fault. The vertex color call
                    // after it tints the line's start with a dark, transparent grey.
                    line.AnimChangeColor(color_1st, color_2nd, anim_time, 0.0f, (!_is_fault) ? 1f : 0.6f, 0.8f);
                    line.ChangeVertexColor(color_bgn, 0, 1, true);
                }

                // ビームエフェクト生成
                Mesh mesh = line.GetMesh;
                Vector3 init_pos = Vector3.zero;
                if (mesh)
                {
                    init_pos = mesh.vertices[0];
                }
                // The beam effect starts at the mesh's first vertex, or at the origin when there
                // is no mesh. Parenting it to the line makes it move in line space and be
                // destroyed with the line.
                eff_medal_beam = EffectManager.CreateGameObject(
                        EffMedalBeamName,
                        init_pos,
                        Quaternion.identity,
                        Vector3.zero
                    );
                if (eff_medal_beam)
                {
                    eff_medal_beam.transform.parent = obj_line.transform;
                    eff_medal_beam.transform.localPosition = init_pos;
                    eff_medal_beam.transform.localScale = Vector3.one;
                }
            }
            else
            {
                // Later frames rebuild the existing line's vertices from the new spline points at
                // the same width.
                line.UpdateVertices<Vector3>(points_intp, m_width);
            }

            // ビーム移動
            if (eff_medal_beam)
            {
                Mesh mesh = line.GetMesh;
                int vertex_num = mesh.vertices.Length;
                // The beam follows the fraction of anim_time that has passed. With 40 vertices and
                // time 0.225 of 0.45, rat is 0.5 and the index is 20. At rat 1 the index equals
                // the count, so the beam stays where it was last placed.
                float rat = Mathf.Min(time / anim_time, 1f);
                int now_idx = (int)(rat * vertex_num);
                if (now_idx < vertex_num)
                {
                    Vector3 pos = mesh.vertices[now_idx];
                    eff_medal_beam.transform.localPosition = pos;
                }
            }

            // Time advances after positioning, so the first frame puts the beam at vertex 0.
            time += Time.deltaTime;
            yield return null;
        }

        if (line)
        {
            // Destroying the line also removes the beam effect parented to it.
            Destroy(line.gameObject);
        }

        // The return line is started as a child but not awaited, so this coroutine ends while it
        // plays. Passing _is_trg_disable as _guard_return means the MP-shortage telop appears only
        // for a fault whose target was not disabled.
        if (_is_fault || _is_trg_disable)
        {
            // 戻り線
            m_coroutine.StartChild(ViewThrowDownMedalLine(_throw_root, _throw_delta, _trgID, _target_type, _is_trg_disable),
                () =>
                {   // 処理が外部から中断された場合

                }
            );
        }
    }
    /// <summary>
    /// Draws the return line from the target back to the drag point, using the same geometry as
    /// ViewThrowMedalLine but with the endpoints swapped, the lateral z part negated, and a fixed
    /// 0.18 timing. After the animation it may show the MP-shortage telop, always plays the
    /// disabled-control sound, and destroys the line. ThrowMedalAnime waits for it to finish, while
    /// ViewThrowMedalLine starts it without waiting.
    /// </summary>
    private IEnumerator ViewThrowDownMedalLine(
        Vector2 _throw_root,        // 投擲位置
        Vector2 _throw_delta,       // ドラッグの移動ベクトル
        byte _trgID,                // ターゲットのID
        MenuBattleMedalTarget.TargetTypes _target_type,   // メダル投げターゲット種別
        bool _guard_return = false    // ガードは演出をメダルから出る
        )
    {
        AspectCamera aspect_camera = null;
        if (Camera.main)
        {
            aspect_camera = Camera.main.GetComponent<AspectCamera>();
        }

        Vector3 throw_root_screen_point = aspect_camera.CalcScreenPointWithoutAspectRect(_throw_root);
        throw_root_screen_point.z = aspect_camera.camera.nearClipPlane + 1f;

        // The attacker index is read before the animation, and the telop at the end uses this
        // earlier value.
        int player_index = BattleManager.GetAttackerCharaIndex();

        // Always plays the normal line sound, even during fever.
        SoundManager.Play(SND_TYP.SE, MenuBattleSoundDefine.THROW_LINE);

        Vector2 throw_intensity = Vector2.Scale(_throw_delta.normalized, m_spring);
        Liner line = null;

        GameObject eff_medal_beam = null;
        float time = 0f;
        while (!line || line.IsAnimation)
        {
            Vector3 enemy_pos;
            if (_target_type == MenuBattleMedalTarget.TargetTypes.Player)
            {
                enemy_pos = BattleManager.GetPlayerPositionByIndex(_trgID);
            }
            else if (_target_type == MenuBattleMedalTarget.TargetTypes.Enemy)
            {
                enemy_pos = BattleManager.GetEnemyPositionByIndex(_trgID);

            }
            else
            {
                enemy_pos = Camera.main.transform.position + Camera.main.transform.rotation * Vector3.forward * 10f;
            }

            // 投擲位置から、対象位置に投げる
            Vector3 throw_vec = Vector3.zero;       // 投げ始めのベクトル
            Vector3 start_pos = Vector3.zero;       // 円周の出発位置
            Vector3 circle_pos = Vector3.zero;      // 円周の投げ先位置
            List<MenuBattleMedalTarget> trg_list = GetMedalTargetList(_target_type);
            if ((aspect_camera != null) && (trg_list != null) && (trg_list.Count() > _trgID))
            {
                start_pos = AspectCamera.ScreenToWorldPoint( throw_root_screen_point );
                if ( _target_type == MenuBattleMedalTarget.TargetTypes.Player )
                {
                    circle_pos = enemy_pos + new Vector3(0f, BattleManager.GetPlayerHeightByIndex(_trgID), 0f);
                }
                else
                {
                    Vector3 circle_screen_point = aspect_camera.CalcScreenPointWithoutAspectRect(trg_list[_trgID].transform.localPosition);
                    circle_screen_point.z = 0.7f * ( enemy_pos - aspect_camera.transform.position).magnitude;
                    circle_pos = AspectCamera.ScreenToWorldPoint( circle_screen_point );
                }

                Vector3 vec_horizon = aspect_camera.transform.right;
                throw_vec.x = vec_horizon.x * throw_intensity.x;
                throw_vec.y = throw_intensity.y;        // 円周の上下方向ベクトル
                // Unlike the forward line, the z part of the lateral offset is negated here.
                throw_vec.z = -vec_horizon.z * throw_intensity.x;// 円周の左右方向ベクトル
            }

            //対象からカメラへ投げる場合、逆になる
            Vector3 vt = start_pos;
            // The swap makes the curve run from the target to the drag point. The center is
            // computed after the swap and does not change, because the midpoint is symmetric.
            start_pos = circle_pos;
            circle_pos = vt;

            Vector3 center = (start_pos + circle_pos) * 0.5f + throw_vec;

            Vector3[] points_intp =
                Spline.Interpolate(new Vector3[] { start_pos, center, circle_pos }, m_line_division);

            // ビーム生成
            if (line == null)
            {
                GameObject obj_line = Liner.CreateObject<Vector3>(points_intp, TexThrowLineTail, m_width, m_lineShader, true);
                if (obj_line)
                {
                    obj_line.name = "Line";
                    obj_line.transform.parent = m_lineParent.transform;
                    obj_line.transform.localPosition = Vector3.zero;
                    obj_line.transform.localRotation = Quaternion.identity;
                    obj_line.transform.localScale = Vector3.one;
                    obj_line.layer = m_lineParent.layer;
                    line            = obj_line.GetComponent<Liner>();
                    Material[] materials    = line.materials;
                    Texture[] textures      = new Texture[]{ TexThrowLineTail, TexThrowLineBody, TexThrowLineHead };

                    for (int i = 0; i < materials.Length; i++)
                    {
                        materials[i].SetTexture("_ColorTex0", textures[i]);
                    }

                    Color32 color_1st = new Color32(255, 255, 255, 255);//戻りは白から→黒
                    Color32 color_2nd = new Color32(000, 000, 000, 000);
                    line.CreateSharingColorBuffer();
                    line.Vcolor = color_2nd;
                    // The timing is fixed at 0.18 and is not scaled by 1.5 as the forward line's
                    // is.
                    line.AnimChangeColor(color_1st, color_2nd, 0.18f, 0.4f, 1f, 0.8f);
                }

                // ビームエフェクト生成
                Mesh mesh = line.GetMesh;
                Vector3 init_pos = Vector3.zero;
                if (mesh)
                {
                    init_pos = mesh.vertices[0];
                }
                eff_medal_beam = EffectManager.CreateGameObject(
                        EffMedalBeamName,
                        init_pos,
                        Quaternion.identity,
                        Vector3.zero
                    );
                if (eff_medal_beam)
                {
                    // Parenting the beam to the line means it is destroyed with the line at the
                    // end.
                    eff_medal_beam.transform.parent = obj_line.transform;
                    eff_medal_beam.transform.localPosition = init_pos;
                    eff_medal_beam.transform.localScale = Vector3.one;
                }
            }
            else
            {
                line.UpdateVertices<Vector3>(points_intp, m_width);
            }

            // ビーム移動
            if (eff_medal_beam)
            {
                Mesh mesh = line.GetMesh;
                int vertex_num = mesh.vertices.Length;
                // The beam's progress uses the same fixed 0.18 as the color animation.
                float rat = Mathf.Min(time / 0.18f, 1f);
                int now_idx = (int)(rat * vertex_num);
                if (now_idx < vertex_num)
                {
                    Vector3 pos = mesh.vertices[now_idx];
                    eff_medal_beam.transform.localPosition = pos;
                }
            }

            time += Time.deltaTime;
            yield return null;
        }

        // MPが足りていない旨を表示
        if (BattleManager.GetAttackerCharaIndex() >= 0 && _guard_return == false)
        {
            // Shown only when an attacker exists (index 0 or more) and this is not a guard return.
            // It uses the index captured before the animation.
            PlayMPShotageTelop(player_index);
        }
        // ディセーブルな操作音再生
        PlaySeDisableControlMedal();

        if (line)
        {
            // The line is destroyed only after the telop and sound have been triggered.
            Destroy(line.gameObject);
        }
    }

    // ガードのセット(出来なければFALSEを返す)
    private bool SetGuardMedal(MenuBattleMedalTable.MedalInfo _info, MenuBattleMedalTarget _trg, int _throw_index, bool _is_guard_telop = true)
    {
        // A combo frame never accepts a guard medal.
        if ( _trg.TargetType == MenuBattleMedalTarget.TargetTypes.Combo )
        {
            // ガードは効かない
            return false;
        }

        // SetPurposeMedal returns the index of the node that took the part name, or a negative
        // value when no node can take it.
        int set_index = _trg.SetPurposeMedal(_info.parts_name);
        if ( set_index < 0 )
        {
            //セットするものがなければ失敗
            SoundManager.Play(SND_TYP.SE, SNDID_TARGETMEDAL_FAILED);

            // The guard telop is moved onto the frame, its tween is restarted, and it hides itself
            // when the tween completes. ThrowMedalAnime skips the telop in the red-guard case.
            if ( _is_guard_telop )
            {
                MenuCommonAnimation telop_ani = TelopGurad.GetComponent<MenuCommonAnimation>();
                TelopGurad.SetActive( true );
                TelopGurad.transform.localPosition = new Vector3( _trg.TargetPos.x, _trg.TargetPos.y, TelopGurad.transform.localPosition.z);
                telop_ani.InitializeParam();
                telop_ani.OnCompeteFunc = ()=>{
                    TelopGurad.SetActive( false );
                };
                telop_ani.RunTween();
            }

            return false;
        }

        MenuBattleMedalTargetNode node = _trg.GetTargetNode(set_index);
        PlayEffectAttachPurposeMedal(node.gameObject, Vector3.zero); // スロット付属エフェクト
        // The success sound depends on how many nodes are filled: 1 gives ONE, 2 gives TWO, and
        // any other count gives THREE.
        int n = _trg.GetSuccessNum();
        int snd_id = SNDID_TARGETMEDAL_SUCCESS_THREE;
        if ( n == 1 )
        {
            snd_id = SNDID_TARGETMEDAL_SUCCESS_ONE;
        }
        else if ( n == 2 )
        {
            snd_id = SNDID_TARGETMEDAL_SUCCESS_TWO;
        }
        SoundManager.Play(SND_TYP.SE, snd_id);
        // Animates the frame of the node that was just filled.
        ChangeTargetNodeFrameCircleIn(_trg, set_index);
        return true;
    }

    // コンボのセット(出来なければFALSEを返す)
    private bool SetComboMedal(MenuBattleMedalTable.MedalInfo _info, MenuBattleMedalTarget _trg)
    {
        // GetNonPartNode returns a free node index, or a negative value when the combo frame is
        // full.
        int set_index = _trg.GetNonPartNode();
        Debug.Log("Medal Part Index:"+set_index);
        if ( set_index < 0 )
        {
            return false;
        }

        MenuBattleMedalTargetNode node = _trg.GetTargetNode(set_index);
        PlayEffectAttachPurposeMedal(node.gameObject, Vector3.zero); // スロット付属エフェクト
        // Unlike the guard path, the combo path also sets the frame's medal icon, using the
        // medal's own kind.
        _trg.SetMedal(
            m_atlas_icon_go.GetComponent<UIAtlas>(),
            _info.parts_name,
            (CmndMedal)_info.medal_no
            );
        // The sound depends on the node index rather than a success count: index 0 gives ONE,
        // index 1 gives TWO, and any higher index gives THREE.
        int snd_id = SNDID_TARGETMEDAL_SUCCESS_THREE;
        if ( set_index == 0 )
        {
            snd_id = SNDID_TARGETMEDAL_SUCCESS_ONE;
        }
        else if ( set_index == 1 )
        {
            snd_id = SNDID_TARGETMEDAL_SUCCESS_TWO;
        }
        SoundManager.Play(SND_TYP.SE, snd_id);
        ChangeTargetNodeFrameCircleIn(_trg, set_index);
        return true;
    }

    // ガード成功
    private IEnumerator CompleteGuard(byte _attack_id, MenuBattleMedalTarget _trg, int _throw_index)
    {
        // Registers a GuardBreak record with false as the last argument and sets its sub-command
        // to -1.
        uint medal_hdl = CreateThrowMedalInfo(_attack_id, _trg.TargetType, _trg.TargetID, (int)(CmndMedal.GuardBreak), false);
        MedalThrowInfo info = SearchThrowMedalInfo(medal_hdl);
        info.sub_cmnd_no = -1;

        // ターゲットリセット
        yield return m_coroutine.StartWaitForSeconds(0.5f);
        _trg.ResetMedal();
        // Returning the frame to Normal makes later multiple throws at it take the discard path in
        // ThrowMedalAnime.
        _trg.SetTargetStateNormal();

        // ノードも1に戻す
        int node_num = _trg.GetTargetNodeNum();
        // Redraws the frame of every node so that none keeps its filled appearance.
        for (int node_idx = 0; node_idx < node_num; node_idx++)
        {
            ChangeTargetNodeFrameCircle(_trg, node_idx);
        }

        // CheckMedal runs last, after the frame has been fully reset.
        CheckMedal();
    }
}
