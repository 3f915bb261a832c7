/*
 * Runs the battle menu's medal-target UI: a floating remaining-medal counter shown over the
 * current attacker, and three lists of medal targets (player, enemy, combo). The targets are
 * created as siblings of ChildPanel and found by TargetID or by list position through
 * GetMedalTargetList. SetThreeTarget and SetTimeLimitAttackTarget arm an enemy target and store a
 * completion delegate per enemy index in m_MedalPurposeDelegate. The time-limit handlers wired
 * onto each target fire that delegate once, either at once or when a telop tween completes, then
 * return the target to its normal state with circle frames. Combo state (IsCombo,
 * m_ComboTargetIdx, the throw counters) is shared by these handlers and cleared the same way by
 * ResetComboTarget and the combo timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// バトルメニュー
/// </summary>
public partial class MenuBattleMain : MonoBehaviour
{
	//--------------------

	/// <summary>
	/// 残りメダル数表示の更新
	/// </summary>
	private void UpdateRemainMedalNum()
	{
		// 開閉中ならスルー
		if (m_open_state != OpenState.Opened)
		{
			// Whenever the menu is not in the Opened state, the counter is hidden at once rather
			// than tweened out. The recast countdown further down is skipped, so no recast time
			// elapses meanwhile.
			if (SpriteRemainMedalNum.activeSelf)
			{
				SpriteRemainMedalNum.SetActive(false);
			}
			return;
		}

		// キャラが1人以下ならスルー
		if (1 >= BattleManager.GetActiveCharaNum(false))
		{
			// Same instant hide, applied when at most one active character is counted.
			if (SpriteRemainMedalNum.activeSelf)
			{
				SpriteRemainMedalNum.SetActive(false);
			}
			return;
		}

		// スプライトのアニメーションコンポーネント
		MenuCommonAnimation anim_remain_medal = SpriteRemainMedalNum.GetComponent<MenuCommonAnimation>();

		// アニメーション再生中は変わらない
		if (anim_remain_medal.IsRunning)
		{
			// Returning while any tween runs keeps the show and hide tweens from being
			// interrupted. The recast countdown below also pauses for that time.
			return;
		}

		// 非表示処理するかどうか
		bool del_flg = false;

		// 個別メニューのチェック
		MenuStateCtrl.MenuState ret = MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleMenuAll);
		// The counter is wanted only when every battle sub-menu reports Hide, an attacker index
		// exists (non-negative) and fever mode is off. Any other case goes to the hide path.
		if (ret == MenuStateCtrl.MenuState.Hide
			&& BattleManager.GetAttackerCharaIndex() >= 0
			&& !IsFeverMode
			)
		{
			// メダル位置の調整
			float ofs = (BattleManager.GetAttackerCharaIndex() - 1) * 152; // 仮データ

			// X steps 152 units per attacker index, centred on index 1: index 0 gives 168, index 1
			// gives 320, index 2 gives 472. Y is fixed at 408 and z is kept. The position is
			// applied only on the first-show path.
			RemainMedalNumPos = new Vector3(320 + ofs, 408, SpriteRemainMedalNum.transform.localPosition.z);
			
			// 非表示中だったら表示
			if (!SpriteRemainMedalNum.activeSelf)
			{
				// First-show path: activate the counter, snap it to the computed position and play
				// tween list entry 2 from the start.
				SpriteRemainMedalNum.SetActive(true);

				SpriteRemainMedalNum.transform.localPosition = RemainMedalNumPos;

				if (anim_remain_medal.IsRunning)
				{
					anim_remain_medal.StopTween();
				}
				anim_remain_medal.PlayListIndex = 2;
				anim_remain_medal.RunTween();

				// Clearing OnCompeteFunc drops the deactivate callback left by an earlier hide
				// tween, so the show tween's completion cannot hide the counter again.
				anim_remain_medal.OnCompeteFunc = null;


				// Remembering the attacker lets the visible branch detect a change of attacker. It
				// then hides the counter so it reappears at the new position.
				m_attacker_last_index = BattleManager.GetAttackerCharaIndex();

				MenuCommonNumber num = SpriteRemainMedalNum.GetComponentInChildren<MenuCommonNumber>();

				// Remaining count is 3 minus the medals thrown, e.g. one throw shows 2.
				num.Number = 3 - m_MedalThrowNum;

				num.UpdateNumber();

				// Every UIFilledSprite child named "ArrowRed" is filled to the remaining recast
				// fraction, e.g. 1.5 s left of 3 s fills it to 0.5.
				UIFilledSprite[] list =  SpriteRemainMedalNum.GetComponentsInChildren<UIFilledSprite>();
				if (list != null)
				{
					for (int i = 0; i < list.Length; ++i)
					{
						if (list[i].name == "ArrowRed")
						{
							list[i].fillAmount = RecastJustSystemTime / RecastJustSystemTimeMax;
						}
					}
				}

				// The ready effect starts hidden on show. The countdown below turns it on only
				// when the recast reaches zero.
				if (SpriteRemainMedalEffect.gameObject.activeSelf)
				{
					SpriteRemainMedalEffect.gameObject.SetActive(false);
				}
				
				// サウンド.
				SoundManager.Play(SND_TYP.SE, 30048);
			}
			else
			{
				// プレイヤーが変更された
				if (m_attacker_last_index != BattleManager.GetAttackerCharaIndex())
				{
					// A new attacker index queues the hide tween. After that tween deactivates the
					// counter, a later call takes the first-show path at the new position.
					del_flg = true;
				}

				// 数値の更新
				MenuCommonNumber num = SpriteRemainMedalNum.GetComponentInChildren<MenuCommonNumber>();

				// While visible, the number is only lowered, never raised. A second throw turns 2
				// into 1, but a drop in m_MedalThrowNum shows only after the counter is shown
				// again.
				if (num.Number > 3 - m_MedalThrowNum)
				{
					num.Number = 3 - m_MedalThrowNum;
					num.UpdateNumber();
				}

				UIFilledSprite[] list = SpriteRemainMedalNum.GetComponentsInChildren<UIFilledSprite>();
				if (list != null)
				{
					for (int i = 0; i < list.Length; ++i)
					{
						if (list[i].name == "ArrowRed")
						{
							list[i].fillAmount = RecastJustSystemTime / RecastJustSystemTimeMax;
						}
					}
				}
			}

			// リキャスト
			float tick = Time.deltaTime;
			// RecastJustSystemTimeMin is lowered by the same frame delta and acts as a floor that
			// RecastJustSystemTime is clamped up to. Both run down together.
			if (RecastJustSystemTime > 0.0f)
			{
				RecastJustSystemTimeMin -= tick;
				RecastJustSystemTime -= Time.deltaTime;
				if (RecastJustSystemTime < RecastJustSystemTimeMin)
				{
					RecastJustSystemTime = RecastJustSystemTimeMin;
				}
				// On reaching zero, both values are zeroed and the ready effect plays once from
				// reset; its onFinished handler disables and hides it. Because the outer check
				// needs a positive time, this fires once per recast.
				if (RecastJustSystemTime <= 0.0f)
				{
					RecastJustSystemTime = 0.0f;
					RecastJustSystemTimeMin = 0.0f;

					SpriteRemainMedalEffect.gameObject.SetActive(true);

					SpriteRemainMedalEffect.enabled = true;

					SpriteRemainMedalEffect.Reset();
					SpriteRemainMedalEffect.Play(true);
					SpriteRemainMedalEffect.onFinished = delegate(UITweener x)
					{
						SpriteRemainMedalEffect.enabled = false;
						SpriteRemainMedalEffect.gameObject.SetActive(false);
					};
				}
			}
		}
		else
		{
			// 非表示予約
			del_flg = true;

		}

		// 非表示処理
		if (del_flg && SpriteRemainMedalNum.activeSelf)
		{
			// プレイヤーの位置を変えたときに出しなおす
			if (anim_remain_medal.PlayListIndex != 3)
			{
				// PlayListIndex 3 is the hide tween. Checking for it stops the hide from being
				// restarted on every call while it plays. Its completion callback deactivates the
				// counter, and the index stays 3 until the show path sets 2.
				SpriteRemainMedalEffect.gameObject.SetActive(false);

				anim_remain_medal.PlayListIndex = 3;
				anim_remain_medal.RefreshTween();
				anim_remain_medal.OnCompeteFunc = delegate
				{
					SpriteRemainMedalNum.SetActive(false);
				};
			}
		}
	}

	//--------------------

	/// <summary>
	/// ターゲットを追加
	/// </summary>
	private MenuBattleMedalTarget RegistMedalTarget(MenuBattleMedalTarget.TargetTypes _type)
	{
		// Without ChildPanel there is no parent to attach to, so no target is made and the Regist
		// callers stop.
		if (ChildPanel == null)
		{
			return null;
		}

		// Each target object hangs under ChildPanel's parent at local origin and unit scale. It
		// gets its own UIPanel next to the MenuBattleMedalTarget component.
		Transform par_trans = ChildPanel.transform.parent;

		List<MenuBattleMedalTarget> list = GetMedalTargetList(_type);
		// The list's current count becomes the name suffix. The first enemy target is "<ChildPanel
		// name>_trg0", so names repeat across the three types.
		int medal_num = list.Count;

		GameObject go = new GameObject();
		go.name = ChildPanel.name + "_trg" + medal_num;
		go.layer = BATTLE_GUI_LAYER;

		Transform go_trans = go.transform;
		go_trans.parent = par_trans;
		go_trans.localPosition = Vector3.zero;
		go_trans.localScale = Vector3.one;

		// ターゲットオブジェクト
		MenuBattleMedalTarget target = GameManager.AddComponentNoDuplication<MenuBattleMedalTarget>(go);

		// パネル
		GameManager.AddComponentNoDuplication<UIPanel>(go);

		// Adding to the type list is what makes the target reachable by SearchMedalTarget and by
		// list position in the callbacks. List position equals creation order per type.
		list.Add(target);

		return target;
	}
	//----------------------

	/// <summary>
	/// プレイヤー用のターゲットを追加
	/// </summary>
	/// <param name="_player_num">プレイヤーの人数</param>
	public void RegistPlayerTarget(int _player_num)
	{
		// ターゲットを作成
		for (int i = 0; i < _player_num; i++)
		{
			// ターゲットのオブジェクトを作成
			MenuBattleMedalTarget target = RegistMedalTarget(MenuBattleMedalTarget.TargetTypes.Player);
			// A failed creation ends the loop; player targets created before it stay registered.
			if (target == null)
			{
				return;
			}
			// ターゲットタイプを成否
			target.TargetType = MenuBattleMedalTarget.TargetTypes.Player;
			// ターゲットIDを成否
			target.TargetID = i;

			// ターゲットの座標を指定
			target.TargetPos = new Vector2(i * 213 + 45, 301);

			//ターゲットノードを作成
			target.CreateTargetNode(1);

			// ターゲット線を作成
            target.CraeteTargetLine(m_atlas_icon_go.GetComponent<UIAtlas>(), "medal_frame_line");

			// ターゲットのSetting
			MenuBattleMedalTargetNode target_node = target.GetTargetNode(0);
			// Each player target has one node at x = 45 + 213*i, y = 301 (45, 258 and 471 for
			// three players). Its frame uses the TargetSquare sprite set with the outer drawing
			// switched off.
			if (null != target_node)
			{
				target_node.SetSpriteSetFrame(TargetSquare);

				MenuBattleTargetDraw draw = target_node.SpriteFrame.GetComponentInChildren<MenuBattleTargetDraw>();
				if (null != draw)
				{
					draw.SwitchShowOuter(false);
				}
			}
		}
	}

	/// <summary>
	/// 敵用のターゲットを追加
	/// </summary>
	public void RegistEnemyTarget(int _idx)
	{
		// ターゲットのオブジェクトを作成
		MenuBattleMedalTarget target = RegistMedalTarget(MenuBattleMedalTarget.TargetTypes.Enemy);
		if (target == null)
		{
			return;
		}
		// ターゲットタイプを成否
		target.TargetType = MenuBattleMedalTarget.TargetTypes.Enemy;
		// SearchMedalTarget matches this TargetID, but the time-limit callbacks and SetThreeTarget
		// index the enemy list by position. The two agree only when enemies are registered as 0,
		// 1, 2… in order.
		target.TargetID = _idx;
		
		// ターゲットの座標を指定
		target.TargetPos = Vector2.zero;

		//ターゲットノードを作成
		target.CreateTargetNode(3);

		// ターゲット線を作成
		target.CraeteTargetLine(m_atlas_icon_go.GetComponent<UIAtlas>(), "medal_frame_line");

		// Enemy targets start at the origin in the normal state with three nodes;
		// UpdateEnemyTarget moves them afterwards.
		target.SetTargetStateNormal();

		// ターゲットゲージのオブジェクトを指定
		target.SetGaugeSprite(TargetGauge);
		// 攻撃時ターゲットゲージのオブジェクトを指定
		target.SetAttackGaugeSprite(TargetAttackGauge);

		// ターゲットゲージのオフセットを指定
		target.GaugeOffset = new Vector2(-72, 64);
		// The attack gauge uses a slightly different offset from the normal gauge.
		target.GaugeOffsetAttack = new Vector2(-70, 50);

		// チェック用デリゲート
		target.CheckCallbackEnableCount = CheckCallbackEnableCountEnemy;

		// ターゲットテロップのオブジェクト
		if (null != TargetTelop)
		{
			// Telops are attached only when their objects exist, so targets also work without
			// them.
			target.SetMultiTelop(TargetTelop);
		}
		if (null != TargetAttackTelop)
		{
			target.SetWaitAttackTelop(TargetAttackTelop);
		}

		// 時間経過用デリゲート
		target.EventTimeLimie = EventCallbackTimeLimit;
		// The handlers wired here get the target's id. Each returns false while
		// IsRunningExcludeMenu holds and true otherwise, including when nothing is pending.
		target.EventTimeLimitAttack = EventCallbackTimeLimitAttack;
		target.EventTimeLimitNoAttack = EventCallbackTimeLimitProhibitAttack;

		// ターゲットの見た目をなくす
		for (int i = 0; i < 3; i++)
		{
			// All three nodes switch to circle frames, so no medal shows until SetThreeTarget
			// assigns medals.
			ChangeTargetNodeFrameCircle(target, i);
		}
	}

	/// <summary>
	/// コンボ用のターゲットを追加
	/// </summary>
	public void RegistComboTarget(int _idx)
	{
		MenuBattleMedalTarget target = RegistMedalTarget(MenuBattleMedalTarget.TargetTypes.Combo);
		if (target == null)
		{
			return;
		}
		// ターゲットタイプを成否
		target.TargetType = MenuBattleMedalTarget.TargetTypes.Combo;
		target.TargetID = _idx;

		// The combo target sits at a fixed (320, 600) at double scale instead of following a
		// character.
		target.gameObject.transform.localPosition = new Vector2(320.0f, 600.0f);
		target.gameObject.transform.localScale = target.gameObject.transform.localScale * 2;

		//ターゲットノードを作成
		target.CreateTargetNode(3);

		// ターゲット線を作成
		target.CraeteTargetLine(m_atlas_icon_go.GetComponent<UIAtlas>(), "medal_frame_line");

		target.SetGaugeSprite(TargetComboGauge);
		target.GaugeOffset = new Vector2(-72, 64);
		
		// It is armed at creation in the multi-purpose state with a 0.05 limit and red guard off,
		// the same call SetThreeTarget uses with caller values.
		target.SetTargetStateMultiPurpose(0.05f, false);

		if (null != TargetTelop)
		{
			target.SetMultiTelop(TargetTelop);
		}

		// Counting on combo targets is blocked only by tutorial text, not by the menu, combo or
		// steal checks used for enemies.
		target.CheckCallbackEnableCount = delegate()
			{
				return !MenuTutorial.IsShowingTutorialText();
			};

		// タイムアウトイベント
		target.EventTimeLimie = EventCallbackTimeLimitCombo;

		// ターゲットの見た目をなくす
		for (int i = 0; i < 3; i++)
		{
			ChangeTargetNodeFrameCircle(target, i);
		}
	}

	/// <summary>
	/// 敵ターゲットの座標を更新
	/// </summary>
	public void UpdateEnemyTarget(int _idx, Vector2 _pos)
	{
		MenuBattleMedalTarget trg = SearchMedalTarget(_idx, MenuBattleMedalTarget.TargetTypes.Enemy);
		if (trg == null)
		{
			return;
		}
		// The caller's y is shifted by 1136 before SetPos, e.g. (100, -500) becomes (100, 636).
		// KeepAlive is set on every update.
		trg.SetPos(new Vector2(_pos.x, 1136 + _pos.y));
		trg.KeepAlive = true;
	}
	/// <summary>
	/// 敵ターゲットがボスかどうか
	/// </summary>
	public void SetEnemyTargetIsBoss(int _idx, bool _is_grand_boss)
	{
		// Both boss and zako setters do nothing when no enemy target has this id. Otherwise they
		// set IsBoss and switch the timeline display for the same index.
		MenuBattleMedalTarget trg = SearchMedalTarget(_idx, MenuBattleMedalTarget.TargetTypes.Enemy);
		if (trg == null)
		{
			return;
		}
		trg.IsBoss = true;
		// ゼコを隠して、ボスを表示
		m_menu_timeline.SetBOSS(_idx, _is_grand_boss);
	}
	/// <summary>
	/// 敵ターゲットがザコかどうか
	/// </summary>
	public void SetEnemyTargetIsZeko(int _idx)
	{
		MenuBattleMedalTarget trg = SearchMedalTarget(_idx, MenuBattleMedalTarget.TargetTypes.Enemy);
		if (trg == null)
		{
			return;
		}
		trg.IsBoss = false;
		// ゼコを表示して、ボスを隠す
		m_menu_timeline.SetZeko(_idx);
	}

    /// <summary>
    /// ターゲットが表示可能かどうか敵
    /// </summary>
    private bool CheckCallbackEnableCountEnemy()
    {
        // Enemy targets count only while no excluded menu runs, no tutorial text shows, no combo
        // is active and no steal plays.
        return !IsRunningExcludeMenu && !MenuTutorial.IsShowingTutorialText() && !IsCombo && !IsPlaySteal;
    }

    /// <summary>
    /// IDと座標のタイプからターゲットを探索
    /// </summary>
    private MenuBattleMedalTarget SearchMedalTarget(int _id, MenuBattleMedalTarget.TargetTypes _type)
    {
        // Linear search by TargetID in the type's list; the first match wins and null means none.
        List<MenuBattleMedalTarget> list = GetMedalTargetList(_type);
        foreach (MenuBattleMedalTarget target in list)
        {
            if (target.TargetID == _id)
            {
                return target;
            }
        }
        return null;
    }

	/// <summary>
	/// タイプにあったリストを返す
	/// </summary>
	private List<MenuBattleMedalTarget> GetMedalTargetList(MenuBattleMedalTarget.TargetTypes _type)
    {
		// Every type other than Enemy and Combo, Player included, shares m_MedalTargetList.
		if (MenuBattleMedalTarget.TargetTypes.Enemy == _type)
		{
			return m_MedalTargetListEnemy;
		}
		else if (MenuBattleMedalTarget.TargetTypes.Combo == _type)
		{
			return m_MedalTargetListCombo;
		}
		else
		{
        	return m_MedalTargetList;
		}
    }

    /// <summary>
    /// 過去に飛ばしたメダルを消去する
    /// </summary>
    private void ClearMedalTarget()
    {
		// ターゲットリスト
		List<MenuBattleMedalTarget> list_enemy = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		// Medals are reset on all three lists, skipping null entries, and the thrown-medal list is
		// then emptied.
		if (null != list_enemy)
		{
			foreach (MenuBattleMedalTarget target in list_enemy)
			{
				if (target == null)
				{
					continue;
				}
				target.ResetMedal();
			}
		}

		// ターゲットリスト
		List<MenuBattleMedalTarget> list_player = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Player);
		if (null != list_player)
		{
			foreach (MenuBattleMedalTarget target in list_player)
			{
				if (target == null)
				{
					continue;
				}
				target.ResetMedal();
			}
		}

		// コンボ
		List<MenuBattleMedalTarget> list_comb = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Combo);
		if (null != list_comb)
		{
			foreach (MenuBattleMedalTarget target in list_comb)
			{
				if (target == null)
				{
					continue;
				}
				target.ResetMedal();
			}
		}

        // 飛ばしたメダル
        m_MedalThrowList2.Clear();
	}

	/// <summary>
	/// 敵ターゲットを基本の状態に戻す
	/// </summary>
	public void SetNormalEnemyMedalTarget()
	{
        // ターゲットリスト
        List<MenuBattleMedalTarget> list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		if (null != list)
		{
			foreach (MenuBattleMedalTarget target in list)
			{
				if (target == null)
				{
					continue;
				}
				target.SetTargetStateNormal();
			}
		}
	}

    /// <summary>
    /// コンボターゲットをリセット
    /// </summary>
    public void ResetComboTarget()
    {
        // Each combo target loses its medals and goes back to circle frames. The combo state is
        // then cleared: index -1, IsCombo and IsComboComplete false, checking flag off and throw
        // count 0.
        List<MenuBattleMedalTarget> lt = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Combo);
        foreach (MenuBattleMedalTarget target in lt)
        {
            target.ResetMedal();

            int node_num = target.GetTargetNodeNum();
            for (int i = 0; i < node_num; i++)
            {
                ChangeTargetNodeFrameCircle(target, i);
            }
        }

        m_ComboTargetIdx = -1;

        BattleManager.AddEventCombo(true);
        IsCombo = false;

        IsComboComplete = false;

        m_IsCheckingMedalThrow = false;
        m_ComboMedalThrowCnt = 0;
    }

    /// <summary>
    /// ターゲットライン上を走る紙飛行機を敵の強さに応じて生成するヴァージョン
    /// 時間付き
    /// </summary>
    /// <param name="_index">対象キャラのインデックス</param>
    /// <param name="_time_limit_sec">計測帯秒数</param>
    /// <param name="is_red_guard">赤ガードフラグ</param>
    /// <param name="_dlg">目標達成のデリゲート</param>
    public void SetThreeTargetForEnemy(int _index, float _time_limit_sec, bool is_red_guard, Action _dlg)
    {
        // Candidates are the medal numbers from the command table whose value is below 4 and is
        // not Heal, kept in table order.
        int medal_num = m_MedalTableCmnd.MedalNum;
        List<CmndMedal> list = new List<CmndMedal>();
        for (int i = 0; i < medal_num; ++i)
        {
            CmndMedal type = (CmndMedal)m_MedalTableCmnd.GetBattleMedalInfo(i).info.medal_no;
            if (type != CmndMedal.Heal && (int)type < 4)
            {
                list.Add(type);
            }
        }
        CmndMedal[] purpose = new CmndMedal[3];
        // With three or fewer candidates they fill the slots in order, and each empty slot gets a
        // random pick from Attack, Skill, Special. For example, [Skill] gives [Skill, r1, r2], and
        // picks may repeat.
        if (list.Count <= 3)
        {
            // メダルが指定数以下なら足りない分は汎用メダルを用意
            CmndMedal[] lack_medal = new CmndMedal[]
            {
                CmndMedal.Attack,
                CmndMedal.Skill,
                CmndMedal.Special
            };
            for (int i = 0; i < 3; ++i)
            {
                purpose[i] = (i < list.Count) ? list[i] : lack_medal[BattleManager.RandRange(0, 3)];
            }
        }
        else
        {
            // With four or more candidates, three distinct list positions are drawn by rejection:
            // a draw equal to one already taken is retried. The -1 starting values never match a
            // drawn position.
            int[] get_medal_idx = new int[] { -1, -1, -1 };
            for (int i = 0; i < 3;)
            {
                int new_idx = BattleManager.RandRange(0, list.Count);
                bool already_got = false;
                foreach (int idx in get_medal_idx)
                {
                    if (idx == new_idx)
                    {
                        already_got = true;
                        break;
                    }
                }
                if (already_got)
                {
                    continue;
                }
                get_medal_idx[i] = new_idx;
                ++i;
            }
            for (int i = 0; i < 3; ++i)
            {
                purpose[i] = list[get_medal_idx[i]];
            }
        }
        // Hands the chosen three medals to SetThreeTarget along with the caller's limit, guard
        // flag and delegate.
        SetThreeTarget(_index, purpose, _time_limit_sec, is_red_guard, _dlg);
    }

    /// <summary>
    /// ターゲットライン上を走る紙飛行機を敵の強さに応じて生成するヴァージョン
    /// 時間付き
    /// </summary>
    /// <param name="_enemy_id">生成する敵ID</param>
    private bool EventCallbackTimeLimit(int _enemy_id)
    {
        if (IsRunningExcludeMenu)
        {
            return false;
        }

        // Acts only when a purpose delegate is pending for this enemy index; the enemy list is
        // indexed by the same number.
        if (m_MedalPurposeDelegate != null && m_MedalPurposeDelegate[_enemy_id] != null)
        {
			SoundManager.Play(SND_TYP.SE, SNDID_TARGETMEDAL_TIMEUP);

			// ターゲットリスト
			List<MenuBattleMedalTarget> list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);

            // 該当ターゲットのインデックスあたりで
            if (list.Count <= _enemy_id)
            {
                return true;
            }
			// ターゲットを取得
			MenuBattleMedalTarget target = list[_enemy_id];
			if (target == null)
			{
				return true;
			}

            // スプライトのアニメーションコンポーネント
            MenuCommonAnimation anim_remain_medal = TelopCounter.GetComponent<MenuCommonAnimation>();
            if (anim_remain_medal == null)
            {
                return true;
            }

            // The counter telop is placed at the target's TargetPos with the counter message.
            // m_IsCheckingMedalThrow stays true until the telop tween completes.
            TelopCounter.SetActive(true);
			TelopCounter.transform.localPosition = new Vector3(target.TargetPos.x, target.TargetPos.y, TelopCounter.transform.localPosition.z);
            UILabelGradation label_telop = TelopCounter.gameObject.GetComponentInChildren<UILabelGradation>();
            if (label_telop != null)
            {

                label_telop.text = GameDataManager.SystemText.SearchTextString("battle_telop_counter_message");
            }

            m_IsCheckingMedalThrow = true;

            anim_remain_medal.InitializeParam();
            // On completion the telop hides and the pending delegate runs once and is cleared. The
            // target is looked up again by index and returned to normal with circle frames.
            anim_remain_medal.OnCompeteFunc = delegate
            {
                m_IsCheckingMedalThrow = false;
                TelopCounter.SetActive(false);

                m_MedalPurposeDelegate[_enemy_id]();
                m_MedalPurposeDelegate[_enemy_id] = null;

                List<MenuBattleMedalTarget> enemy_targets = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
                if (null == enemy_targets || enemy_targets.Count <= _enemy_id)
                {
                    return;
                }

                MenuBattleMedalTarget enemy_target = enemy_targets[_enemy_id];
                if (enemy_target == null)
                {
                    return;
                }
                enemy_target.SetTargetStateNormal();

                int node_num = enemy_target.GetTargetNodeNum();
                for (int i = 0; i < node_num; i++)
                {
                    ChangeTargetNodeFrameCircle(enemy_target, i);
                }
            };

            anim_remain_medal.RunTween();

            return true;
        }

        return true;
    }
	/// <summary>
	/// ターゲットのゲージが機能しないメダルを飛ばしたときに使う
	/// 時間付き
	/// </summary>
	public bool ClearTimeLimitTarget(int _enemy_id)
	{
		// Drops the pending delegate without calling it, then resets the target to normal with
		// circle frames. Returns false when there is no target at that index.
		m_MedalPurposeDelegate[_enemy_id] = null;

		// ターゲットリスト
		List<MenuBattleMedalTarget> list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		if (null == list || list.Count <= _enemy_id)
        {
            return false;
        }

		// 該当ターゲットのインデックスあたりで
		MenuBattleMedalTarget target = list[_enemy_id];
		if(target == null){
			Debug.LogError("EventCallbackTimeLimit:trg is not found.");
			return false;
		}
		target.SetTargetStateNormal();
		
		int node_num = target.GetTargetNodeNum();
		for (int i = 0; i < node_num; i++)
		{
			ChangeTargetNodeFrameCircle(target, i);
		}

		return true;
	}

    /// <summary>
    /// コンボのターゲットを現在の状態に戻す（時間経過）
    /// </summary>
    private bool EventCallbackTimeLimitCombo(int _trg_id)
    {
        // The combo timeout does nothing after the combo completed or when no combo is active.
        // Otherwise it plays the time-up sound and clears the combo target at _trg_id.
        if (IsComboComplete)
        {
            return true;
        }

        if (IsCombo == false)
        {
            return true;
        }
		SoundManager.Play(SND_TYP.SE, SNDID_TARGETMEDAL_TIMEUP);

        List<MenuBattleMedalTarget> lt = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Combo);
        if (lt.Count <= _trg_id)
        {
            return true;
        }

        MenuBattleMedalTarget tg = lt[_trg_id];

        tg.ResetMedal();

        int node_num = tg.GetTargetNodeNum();
        for (int i = 0; i < node_num; i++)
        {
            ChangeTargetNodeFrameCircle(tg, i);
        }

        m_ComboTargetIdx = -1;

        // ターン制なら行動時間を1秒減らす
        if (DebugParamPlugins.IsEnableBattleTurnMode)
        {
            BattleManager.UpdateTurnTime(1.0f);
            ResetMenuBreakTime();
        }

        // Same combo cleanup as ResetComboTarget, except that IsComboComplete is left alone; it is
        // already false to get here.
        BattleManager.AddEventCombo(true);
        IsCombo = false;

        m_IsCheckingMedalThrow = false;
        m_ComboMedalThrowCnt = 0;

        return true;
    }

    /// <summary>
    /// ターゲットのゲージが機能しないメダルを飛ばしたときに使う
    /// 時間付き
    /// 
    /// 失敗しました
    /// </summary>
    private bool EventCallbackTimeLimitAttack(int _enemy_id)
    {
        // Follows the same flow as EventCallbackTimeLimit; only the telop text differs, using the
        // out-break message key.
        if(IsRunningExcludeMenu)
        {
            return false;
        }

        if (m_MedalPurposeDelegate != null && m_MedalPurposeDelegate[_enemy_id] != null)
        {
			SoundManager.Play(SND_TYP.SE, SNDID_TARGETMEDAL_TIMEUP);

			// ターゲットリスト
			List<MenuBattleMedalTarget> list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);

            // 該当ターゲットのインデックスあたりで
            if (list.Count <= _enemy_id)
            {
                return true;
            }
			// ターゲットを取得
			MenuBattleMedalTarget target = list[_enemy_id];
			if (target == null)
			{
				return true;
			}

            // スプライトのアニメーションコンポーネント
            MenuCommonAnimation anim_remain_medal = TelopCounter.GetComponent<MenuCommonAnimation>();
            if (anim_remain_medal == null)
            {
                return true;
            }

            TelopCounter.SetActive(true);
			TelopCounter.transform.localPosition = new Vector3(target.TargetPos.x, target.TargetPos.y, TelopCounter.transform.localPosition.z);
            UILabelGradation label_telop = TelopCounter.gameObject.GetComponentInChildren<UILabelGradation>();
            if (label_telop)
            {

                label_telop.text = GameDataManager.SystemText.SearchTextString("battle_telop_out_break_message");
            }

            m_IsCheckingMedalThrow = true;

            anim_remain_medal.InitializeParam();
            anim_remain_medal.OnCompeteFunc = delegate
            {
                m_IsCheckingMedalThrow = false;
                TelopCounter.SetActive(false);

                m_MedalPurposeDelegate[_enemy_id]();
                m_MedalPurposeDelegate[_enemy_id] = null;

                List<MenuBattleMedalTarget> enemy_targets = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
                if (null == enemy_targets || enemy_targets.Count <= _enemy_id)
                {
                    return;
                }

                MenuBattleMedalTarget enemy_target = enemy_targets[_enemy_id];
                if (enemy_target == null)
                {
                    return;
                }
                enemy_target.SetTargetStateNormal();

                int node_num = enemy_target.GetTargetNodeNum();
                for (int i = 0; i < node_num; i++)
                {
                    ChangeTargetNodeFrameCircle(enemy_target, i);
                }
            };

            anim_remain_medal.RunTween();

            return true;

        }

        return true;

    }

    /// <summary>
    /// 攻撃禁止セルを使ったとき
    /// </summary>
    private bool EventCallbackTimeLimitProhibitAttack(int _enemy_id)
    {
        if (IsRunningExcludeMenu)
        {
            return false;
        }

        if (m_MedalPurposeDelegate != null && m_MedalPurposeDelegate[_enemy_id] != null)
        {
			// Unlike the other timeouts, this one plays the success sound and fires the delegate
			// at once, with no telop and no change to m_IsCheckingMedalThrow.
			SoundManager.Play(SND_TYP.SE, SNDID_TARGETMEDAL_SUCCESS_ALL);

			m_MedalPurposeDelegate[_enemy_id]();
			m_MedalPurposeDelegate[_enemy_id] = null;
			
			// ターゲットリスト
			List<MenuBattleMedalTarget> enemy_targets = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
			if (null == enemy_targets || enemy_targets.Count <= _enemy_id)
			{
				return true;
			}

			MenuBattleMedalTarget enemy_target = enemy_targets[_enemy_id];
			if (enemy_target == null)
			{
				return true;
			}
			enemy_target.SetTargetStateNormal();

			int node_num = enemy_target.GetTargetNodeNum();
			for (int i = 0; i < node_num; i++)
			{
				ChangeTargetNodeFrameCircle(enemy_target, i);
			}
        }

        return true;

    }

    /// <summary>
    /// ダメージセルを使って攻撃ができなかったとき
    /// </summary>
    private bool EventCallbackAttackProhibitAttack(int _enemy_id)
    {
        if (IsRunningExcludeMenu)
        {
            return false;
        }

        // Uses the separate m_MedalProhibitAttackDelegate array, but otherwise matches the attack
        // timeout: telop, then delegate, then reset.
        if (m_MedalProhibitAttackDelegate != null && m_MedalProhibitAttackDelegate[_enemy_id] != null)
        {
			SoundManager.Play(SND_TYP.SE, SNDID_TARGETMEDAL_TIMEUP);

			// ターゲットリスト
			List<MenuBattleMedalTarget> list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);

            // 該当ターゲットのインデックスあたりで
            if (list.Count <= _enemy_id)
            {
                return true;
            }
			// ターゲットを取得
			MenuBattleMedalTarget target = list[_enemy_id];
			if (target == null)
			{
				return true;
			}

            // スプライトのアニメーションコンポーネント
            MenuCommonAnimation anim_remain_medal = TelopCounter.GetComponent<MenuCommonAnimation>();
            if (anim_remain_medal == null)
            {
                return true;
            }

            TelopCounter.SetActive(true);
			TelopCounter.transform.localPosition = new Vector3(target.TargetPos.x, target.TargetPos.y, TelopCounter.transform.localPosition.z);
            UILabelGradation label_telop = TelopCounter.gameObject.GetComponentInChildren<UILabelGradation>();
            if (label_telop != null)
            {
                label_telop.text = GameDataManager.SystemText.SearchTextString("battle_telop_out_break_message");
            }

            m_IsCheckingMedalThrow = true;

            anim_remain_medal.InitializeParam();
            anim_remain_medal.OnCompeteFunc = delegate
            {
                m_IsCheckingMedalThrow = false;
                TelopCounter.SetActive(false);

                m_MedalProhibitAttackDelegate[_enemy_id]();
                m_MedalProhibitAttackDelegate[_enemy_id] = null;

                List<MenuBattleMedalTarget> enemy_targets = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
                if (null == enemy_targets || enemy_targets.Count <= _enemy_id)
                {
                    return;
                }

                MenuBattleMedalTarget enemy_target = enemy_targets[_enemy_id];
                if (enemy_target == null)
                {
                    return;
                }
                enemy_target.SetTargetStateNormal();

                int node_num = enemy_target.GetTargetNodeNum();
                for (int i = 0; i < node_num; i++)
                {
                    ChangeTargetNodeFrameCircle(enemy_target, i);
                }
            };

            anim_remain_medal.RunTween();

            return true;

        }

        return true;
    }

	/// <summary>
	/// ターゲットライン上を走る紙飛行機を敵の強さに応じて生成するヴァージョン
	/// 時間付き
	/// </summary>
	/// <param name="_enm_idx">対象の敵のインデックス</param>
	/// <param name="_purpose">生成する紙飛行機3つ</param>
	/// <param name="_time_limit">計測帯秒数</param>
	/// <param name="_dlg">目標達成のデリゲート</param>
	public void SetThreeTarget(int _enm_idx, CmndMedal[] _purpose, float _time_limit, bool _is_red_guard, Action _dlg = null)
    {
		// ターゲットリスト
		List<MenuBattleMedalTarget> list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);

		// An index past the enemy list ends the call quietly; a null entry logs an error.
		if (list.Count <= _enm_idx)
		{
			return;
		}

		// ターゲットを取得
		MenuBattleMedalTarget target = list[_enm_idx];
		if (target == null)
		{
			Debug.LogError("SetThreeTarget:trg is not found.");
			return;
		}

		byte enm_char_id = BattleManager.GetCharaId(true, (uint)_enm_idx);
		BattleCharaData char_data = BattleManager.GetBattleData(enm_char_id);

		// The target is armed with the limit and guard flag, its old medals are cleared, and the
		// new delegate replaces any pending one for this index.
		target.SetTargetStateMultiPurpose(_time_limit, _is_red_guard);
		target.ResetMedal();

		m_MedalPurposeDelegate[_enm_idx] = _dlg;

		// Maps a medal's medal_no to its frame sprite suffix, e.g. 0 gives "medal_frame1" and 2
		// gives "medal_frame5". So medal_no must be 0–4.
		int[] frame_array = new int[] { 1, 2, 5, 4, 3 };

		for (int i = 0; i < _purpose.Length; i++)
		{
			ChangeTargetNodeFrameCircle(target, i);

			var cmnd = _purpose[i];
			// For each slot i, node i gets a circle frame, the medal is added in order, and node
			// i's frame sprite is chosen from the medal's number.
			var info = m_MedalTableCmnd.GetMedalInfo((int)cmnd);

			target.SetMedal(m_atlas_icon_go.GetComponent<UIAtlas>(), info.parts_name, cmnd);

			target.SetFrameSpriteParts(i, "medal_frame" + frame_array[info.medal_no]);
		}

		// ★テロップ表示
		var chara = BattleManager.GetBattleChara(enm_char_id);
		if (chara != null)
		{
			PlaySoundEffectGuardTelop(chara.WaistTransform.position);

    		NGUIUtilScalableUIRoot parent = GetComponent<NGUIUtilScalableUIRoot>();
			// The telop anchor is the character's screen point lowered by 40 × charaHeight (after
			// ConvAdjustmentLen), then divided by screen size into 0–1. On a 1080×1920 screen,
			// (540, 960) becomes (0.5, 0.5) before ConvScreenPos; y is negated when applied.
			Vector3 truepos = AspectCamera.WorldToScreenPoint(chara.transform.position);
			truepos.y -= parent.ConvAdjustmentLen(40 * chara.charaHeight);	// ★ y座標固定
			truepos.x /= UnityEngine.Screen.width;
			truepos.y /= UnityEngine.Screen.height;

			var pos = parent.ConvScreenPos(truepos.x, truepos.y);

            MenuCommonAnimation anim_remain_medal = TelopGurad.GetComponent<MenuCommonAnimation>();

			TelopGurad.SetActive(true);
			TelopGurad.transform.localPosition = new Vector3(pos.x, -pos.y, TelopGurad.transform.localPosition.z);
            anim_remain_medal.InitializeParam();
            // The guard telop hides itself when its tween finishes.
            anim_remain_medal.OnCompeteFunc = delegate
            {
                TelopGurad.SetActive(false);
            };
            anim_remain_medal.RunTween();
		}
	}

    /// <summary>
    /// ターゲットの時間が来たときに出現する攻撃指定目標
    /// </summary>
    public void SetTimeLimitAttackTarget(int _enm_idx, float _time_limit, string _cmd_name, bool _death_trap, Action _dlg = null)
    {
        // ターゲットリスト
        List<MenuBattleMedalTarget> list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);

        if (list.Count <= _enm_idx)
        {
            return;
        }

        // ターゲットを取得
        MenuBattleMedalTarget target = list[_enm_idx];
        if (target == null)
        {
            Debug.LogError("SetThreeTarget:trg is not found.");
            return;
        }

        // セッティング
        target.SetTargetStateTimeLimitAttack(_time_limit, _cmd_name, _death_trap);

        // Sets the time-limit attack state, then clears medals and stores the delegate; unlike
        // SetThreeTarget, no medals are assigned.
        target.ResetMedal();

        m_MedalPurposeDelegate[_enm_idx] = _dlg;
    }
}
