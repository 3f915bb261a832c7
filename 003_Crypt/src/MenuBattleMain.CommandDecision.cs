/*
 * Runs the battle menu's command medals: it picks the command each new medal shows, judges a
 * player's flick toward an enemy or combo target, and queues the resulting throw.
 * EventCallbackSetCommand hands out the next command and cool time, taking entries from
 * m_NextDrawingMedalInfo first; SetDecideCommand adds to that queue when a thrown medal is bounced
 * back. EventCallbackDecideCommand checks CheckIsAcceptCommand, sorts the flick by angle, picks a
 * target and passes it to SetDecideCommand, which starts ThrowMedalAnime coroutines. Skill and
 * item medals instead start coroutines that hold m_IsCheckingMedalThrow, the same flag
 * CheckIsAcceptCommand reads. Throw records and flying-medal records are kept in linked lists
 * keyed by handles that go up by one each time.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;


public partial class MenuBattleMain
{
	// ------------------------------------------------------------------------

	/// 指定ターゲットに対し
	/// _time_limit秒の間攻撃無効状態にする
	public void SetTimeLimitProhibitAttackTarget(int _enm_idx, float _time_limit, System.Action _dlg = null, System.Action _attack_dlg = null)
	{
		System.Collections.Generic.List<MenuBattleMedalTarget> target_list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		// An index at or past the end of the enemy list returns with no effect and no log.
		if(target_list.Count <= _enm_idx)
		{
			return;
		}
		MenuBattleMedalTarget trg = target_list[_enm_idx];
		if(trg == null)
		{
			Debug.LogError("SetThreeTarget:trg is not found.");
			return;
		}

		trg.SetTargetStateTimeLimitProhibitAttack(_time_limit);
		trg.ResetMedal();
		// The two delegates overwrite whatever was stored for this enemy index, so passing null
		// clears an earlier callback. RemoveAttackMedalInfo runs last, after the target has been
		// put in the prohibit state.
		m_MedalPurposeDelegate[_enm_idx] = _dlg;
		m_MedalProhibitAttackDelegate[_enm_idx] = _attack_dlg;
		RemoveAttackMedalInfo();
	}

	// ------------------------------------------------------------------------

	/// <summary>ターゲットのノードのフレーム(スプライト)をリセットする.</summary>
	private void EventCallbackResetTargetFrame(MenuBattleMedalTargetNode _node)
	{
		// In fever mode this returns before the null check, so a null node is not logged during
		// fever.
		if(IsFeverMode)
		{
			// フィーバー中なら何もしない
			return;
		}

		if(_node == null)
		{
			Debug.LogError("EventCallbackResetTargetFrame:_node is not found.");
			return;
		}
		// The child lookup sits between ActiveTemporary and ResetActiveTemporary. Unity's
		// GetComponentInChildren skips inactive objects by default, so the node's active state at
		// that moment decides whether the draw component is found.
		_node.SetSpriteSetFrame(TargetCircle);
		_node.ActiveTemporary();
		// ノードのグラフィックのスケールを戻す.
		MenuBattleTargetDraw td = _node.SpriteFrame.GetComponentInChildren<MenuBattleTargetDraw>();
		if(td != null)
		{
			td.SetScaleSmall();
			td.SwitchShowOuter(false);
		}
		_node.ResetActiveTemporary();
	}

	/// <summary> 指定ターゲットの、ターゲット部位フレームを切り替える. </summary>
	private void ChangeTargetNodeFrameCircle(MenuBattleMedalTarget _trg, int _node_idx)
	{
		if(_trg == null)
		{
			Debug.LogError("ChangeTargetNodeFrameCircle:target is not found.");
			return;
		}
		MenuBattleMedalTargetNode node = _trg.GetTargetNode(_node_idx);
		node.SetSpriteSetFrame(TargetCircle);
		node.ActiveTemporary();
		// ノードのグラフィックのスケールを戻す.
		MenuBattleTargetDraw td = node.SpriteFrame.GetComponentInChildren<MenuBattleTargetDraw>();
		if(td != null)
		{
			td.SetScaleSmall();
			td.SwitchShowOuter(false);
		}
		node.ResetActiveTemporary();
	}
	/// <summary>
	/// Same steps as ChangeTargetNodeFrameCircle, but it uses the fever frame and shows the outer
	/// ring instead of hiding it.
	/// </summary>
	private void ChangeTargetNodeFrameCircleFever(MenuBattleMedalTarget _trg, int _node_idx)
	{
		if(_trg == null)
		{
			Debug.LogError("ChangeTargetNodeFrameCircleFever:target is not found.");
			return;
		}
		MenuBattleMedalTargetNode node 
        = _trg.GetTargetNode(_node_idx);
		node.SetSpriteSetFrame(TargetCircleFever);
		node.ActiveTemporary();
		// ノードのグラフィックのスケールを戻す.
		MenuBattleTargetDraw td = node.SpriteFrame.GetComponentInChildren<MenuBattleTargetDraw>();
		if(td != null)
		{
			td.SetScaleSmall();
			td.SwitchShowOuter(true);
		}
		node.ResetActiveTemporary();
	}

	/// <summary>
	/// Unlike the two variants above, this never calls SwitchShowOuter, so the outer ring keeps
	/// whatever state it had.
	/// </summary>
	private void ChangeTargetNodeFrameCircleIn(MenuBattleMedalTarget _trg, int _node_idx)
	{
		if(_trg == null)
		{
			Debug.LogError("ChangeTargetNodeFrameCircleIn:target is not found.");
			return;
		}

		MenuBattleMedalTargetNode node = _trg.GetTargetNode(_node_idx);
		node.SetSpriteSetFrame(TargetCircleIn);
		node.ActiveTemporary();
		// ノードのグラフィックのスケールを戻す.
		MenuBattleTargetDraw td = node.SpriteFrame.GetComponentInChildren<MenuBattleTargetDraw>();
		if(td != null)
		{
			td.SetScaleSmall();
		}
		node.ResetActiveTemporary();
	}

	// ------------------------------------------------------------------------

	/// <summary>
	/// コマンドを選択し直す際のコールバック
	/// </summary>
	private MenuBattleMedalTable.CmndSetParam EventCallbackSetCommand()
	{
		MenuBattleMedalTable.CmndSetParam ret = new MenuBattleMedalTable.CmndSetParam();
		// m_NextCoolTime is the default delay. A queued entry with a non-negative time replaces
		// it. A prohibit_cmnd of 0 means nothing is blocked unless CheckProhibitLot sets it below.
		ret.time = m_NextCoolTime;  
		ret.prohibit_cmnd = 0;		// 禁止コマンドはなし
		// フィーバー中はフィーバー用ダイアログのみを生成する
		if(IsFeverMode)
		{
			// During fever any queued redraws are thrown away and every medal becomes Combo.
			m_NextDrawingMedalInfo.Clear();
			ret.cmnd = (int)CmndMedal.Combo;
			return ret;
		}



		// リストに入っている物があればそれをセットする
		if(m_NextDrawingMedalInfo.Count > 0)
		{
			// The queue works first in, first out. A queued entry returns before the event-battle,
			// fairy and status filters below, so a bounced command comes back unchanged. Example:
			// an entry {Skill, 0.6} gives cmnd Skill with time 0.6 and is then removed.
			LinkedListNode<DrawNextMedalInfo> info = m_NextDrawingMedalInfo.First;
			ret.cmnd = info.Value.DrawingMedalNext;
			// 更新時間が負でなければ勲章発生時間を調整
			if(info.Value.DrawingMedalNextTime >= 0)
			{
				ret.time = info.Value.DrawingMedalNextTime;
			}
			m_NextDrawingMedalInfo.RemoveFirst();
			return ret;
		}

		bool first = false;

		// リストが空の場合できるだけ前回と違う物を選択する
		ret.cmnd = m_drawing_medal.UpdateLotteryNumber(first);


		// ターン戦闘モード以外のイベント戦闘では回復アイテム、妖精コマンドを出さない
		if( BattleManager.IsEventBattle() )
		{
			// Event battles run first, so there a Fairy result becomes Attack before the fairy-pop
			// check below can change it to Heal.
			if( (int)CmndMedal.Heal == ret.cmnd || (int)CmndMedal.Fairy == ret.cmnd )
			{
				ret.cmnd = (int)CmndMedal.Attack;
			}
		}

		// 妖精勲章を表示しない場合は置き換える
		if(!EnableFairyMedalPop && (int)CmndMedal.Fairy == ret.cmnd)
		{
			ret.cmnd = (int)CmndMedal.Heal;
		}

		// 状態変化確認(キャラクターデータ引き出し)
		BattleChara[] all_charactor = BattleManager.GetActiveBattleCharaAll(false);
		// If the character array is null, the filtered lottery result is returned with no status
		// checks.
		if(null == all_charactor)
		{
			return ret;
		}
		// For each character, the four CheckProhibitLot calls run in order and each overwrites
		// prohibit_cmnd when its flag is set, so the last matching flag of the last flagged
		// character decides it. Example: NO_BOOST_MANA on a Fairy result sets prohibit to fairy
		// and cmnd to heal. A later HEAL_DISABLE then sets prohibit to heal, and cmnd stays heal
		// because the replacement is also heal.
		foreach(BattleChara elem in all_charactor)
		{
			if(null == elem)
			{
				continue;
			}
			BattleCharaData data = BattleManager.GetBattleData(elem.charaId);
			// This skips a character when none of the four handled flags is set.
			if(0UL == (data.SteffFlag & (0UL
						| (ulong)BattleCharaDataBase.STEFF.NO_BOOST_MANA
						| (ulong)BattleCharaDataBase.STEFF.HEAL_DISABLE
						| (ulong)BattleCharaDataBase.STEFF.SKILL_DISABLE
						| (ulong)BattleCharaDataBase.STEFF.NO_CALL
						)))
			{
				continue;
			}

			// 妖精禁止
			CheckProhibitLot(data.SteffFlag,
					   BattleCharaDataBase.STEFF.NO_BOOST_MANA,
					   BattleIconType.fairy,
					   BattleIconType.heal,
					   ref ret);

			// 回復禁止
			CheckProhibitLot(data.SteffFlag,
					   BattleCharaDataBase.STEFF.HEAL_DISABLE,
					   BattleIconType.heal,
					   BattleIconType.heal,
					   ref ret);

			// アイテム禁止
			CheckProhibitLot(data.SteffFlag,
								BattleCharaDataBase.STEFF.SKILL_DISABLE,
								BattleIconType.heal,
								BattleIconType.heal,
								ref ret);

			// スキル禁止
			CheckProhibitLot(data.SteffFlag,
					   BattleCharaDataBase.STEFF.NO_CALL,
					   BattleIconType.skill,
					   BattleIconType.heal,
					   ref ret);

		}
		return ret;
	}

	private bool CheckProhibitLot(
		ulong		_chara_steff,
		BattleCharaDataBase.STEFF _check_steff,
		BattleIconType 	_prohibit_type,
		BattleIconType 	_change_type,
		ref MenuBattleMedalTable.CmndSetParam _prm
	){
		// Returns false and leaves _prm untouched when the flag is clear.
		if( (_chara_steff & (ulong)_check_steff) == 0 )
		{
			return false;
		}
		_prm.prohibit_cmnd = (int)_prohibit_type;
		// The command number and BattleIconType are compared as plain integers, and only a command
		// equal to the prohibited type is replaced.
		_prm.cmnd = _prm.cmnd == (int)_prohibit_type ? (int)_change_type : _prm.cmnd;
		return true;
	}

	/// <summary>プレイヤーの正当性判定.</summary>
	private bool	EventCallbackDecideCommand(MenuBattleMedal _medal, int _no, Vector2 _pos, Vector2 _delta)
	{
		// A true result means the flick was used, either as a cancel or as an accepted throw.
		if(!CheckIsAcceptCommand())
		{
			return false;
		}

		// 逆向きの場合をチェック.
		float deltaAngle = Mathf.Abs(Mathf.Atan2(_delta.x, _delta.y));
		if(deltaAngle > 2.35f)
		{
			// キャンセルコマンド.
			PlaySERemoveMedal();
			// ターンタイム短縮
			if ( DebugParamPlugins.IsEnableBattleTurnMode && !IsCombo)
			BattleManager.UpdateTurnTime(0.2f);
			ResetMenuBreakTime();
			return true;
		}

		// 横方向を外す.
		if(deltaAngle > 1.14f)
		{
			return false;
		}

		// コマンド情報の取得.
		MenuBattleMedalTable.MedalInfo medal_info = m_MedalTableCmnd.GetMedalInfo(_no);
		int medal_tbl_idx = m_MedalTableCmnd.SearchBattleMedalInfoIndex(_medal);
		// The break timer is reset only once the flick counts as a forward throw.
		ResetMenuBreakTime();


		//--------------------------------------
		// コンボ攻撃ではない場合
		//--------------------------------------
		if(!IsCombo)
		{
			// ターゲットリストから回避コマンドを取得
			List<MenuBattleMedalTarget> target_list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
			// ターゲットが存在しない場合
			if(target_list.Count < 1)
			{
				return false;
			}

			// 番号順に並び変え (角度順に近くなる)
			List<MenuBattleMedalTarget> target_list_sorted = new List<MenuBattleMedalTarget>();
			// Insertion sort by TargetPos.x, smallest first, skipping dead targets. A target whose
			// x equals an existing one goes after it, so ties keep list order.
			foreach(MenuBattleMedalTarget trg in target_list)
			{
				// 消されたターゲットは、比較対象に含めない
				if(!trg.IsAlive)
				{
					continue;
				}
				
				// 並び替えリストが空なら
				if(target_list_sorted.Count == 0)
				{
					// 追加
					target_list_sorted.Add(trg);
					continue;
				}
				int		insert_idx	= -1;
				// 並び替えリストに対し現在の場所よりも左だったら、最初に出来た場所に挿入
				for(int i = 0;i < target_list_sorted.Count;i++)
				{
					if(trg.TargetPos.x >= target_list_sorted[i].TargetPos.x)
					{
						continue;
					}
					// 最初にアイテム番号が見つかった場所に挿入
					insert_idx = i;
					break;
				}
				if(insert_idx >= 0)
				{
					target_list_sorted.Insert(insert_idx, trg);
				}
				else
				{
					target_list_sorted.Add(trg);
				}
			}

			// 生存しているターゲットが存在しない場合
			if(target_list_sorted.Count < 1)
			{
				return false;
			}

			// 回避対象番号を求めるルーチン.
			int target_idx = 0;
			// The flick angle dlt (counterclockwise from +x) is compared with boundaries halfway
			// between the angles from _pos to neighbouring sorted targets. The loop stops at the
			// first boundary the flick is at or above. With three or more targets, the first and
			// last boundaries are pulled toward the outer targets. Example: target angles 2.0,
			// 1.5, 1.0 give boundaries 1.833 and 1.167, so dlt 1.8 selects index 1.
			if(target_list_sorted.Count >= 2)
			{
				float	dlt		= Mathf.Atan2(_delta.y, _delta.x);
				float	prev_ang= Mathf.Atan2(target_list_sorted[0].TargetPos.y - _pos.y, target_list_sorted[0].TargetPos.x - _pos.x);
				for(int i = 1;i < target_list_sorted.Count;i ++)
				{
					float next_ang = Mathf.Atan2(target_list_sorted[i].TargetPos.y - _pos.y, target_list_sorted[i].TargetPos.x - _pos.x);
					float	median = (prev_ang + next_ang) * 0.5f;
					// 3人以上で先頭、終端の場合
					if(target_list_sorted.Count >= 3)
					{
						// 先頭で線分より回転角が大きい場合
						if(i == 1)
						{
							median = (2 * median + prev_ang) / 3;
						}
						// 最終で線分より回転角が小さい場合
						if(i == target_list_sorted.Count -1)
						{
							median = (2 * median + next_ang) / 3;
						}
					}

					if(dlt >= median)
					{
						break;
					}
					target_idx ++;
					prev_ang = next_ang;
				}
			}

			return (SetDecideCommand(medal_info, target_list_sorted[target_idx], _no, _pos, _delta, medal_tbl_idx));
		}
		else
		{//--------------------------------------
			// コンボ攻撃の場合
			//--------------------------------------
			// コンボターゲット.
			List<MenuBattleMedalTarget> target_list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Combo);
			MenuBattleMedalTarget target_md			= null;
			// best_dot starts at 0, so only a combo target less than 90 degrees from the flick direction
			// (positive dot product) can be chosen. The one most aligned with the flick wins, and
			// a flick away from all of them returns false.
			float	best_dot							= 0.0f;
			foreach(MenuBattleMedalTarget trg in target_list)
			{
				if(!trg.IsAlive)
				{
					continue;
				}
				// ダイアログ対象が 投げる方向 に存在していない場合非処理.
				Vector2	dir = (new Vector2(trg.transform.localPosition.x, trg.transform.localPosition.y) - _pos).normalized;
				float	dot = Vector2.Dot(dir, _delta.normalized);
				if(dot > best_dot)
				{
					best_dot			= dot;
					target_md	= trg;
				}
			}
			if(target_md != null)
			{
				return (SetDecideCommand(medal_info, target_md, _no, _pos, _delta, medal_tbl_idx));
			}
		}
		// Reached only when no live combo target lies within 90 degrees of the flick.
		return false;
	}

	// ------------------------------------------------------------------------

	/// <summary>プレイヤーの正当性判定.(スキルボタン)</summary>
	private bool	EventCallbackDecideSkillCommand(MenuBattleMedal _medal, int _no)
	{
		// Only Skill and Heal medals pass. The coroutine is started and true is returned at once,
		// before any menu appears.
		if(!CheckIsAcceptCommand())
		{
			return false;
		}
		MenuBattleMedalTable.MedalInfo medal_info = m_MedalTableCmnd.GetMedalInfo(_no);


		// スキルボタンかどうか.
		if( (medal_info.medal_no != (int)CmndMedal.Skill) && (medal_info.medal_no != (int)CmndMedal.Heal) )
		{
			return false;
		}

		ResetMenuBreakTime();

		if( medal_info.medal_no == (int)CmndMedal.Skill)
			m_coroutine.Start(SetSkillCommand(medal_info) );
		else
			m_coroutine.Start(SetHealCommand(medal_info) );

		return true;

	}

	/// <summary>スキルコマンド選択ルーチン.</summary>
	private IEnumerator		SetSkillCommand(MenuBattleMedalTable.MedalInfo _medal_info)
	{
		// チェック中に勲章が投入された場合
		while(m_IsCheckingMedalThrow)
		{
			// フィーバー予告されていたら処理を抜ける.
			if(IsFeverModeReady)
			{
				// Leaving while waiting because fever is announced means this coroutine never sets
				// m_IsCheckingMedalThrow.
				yield break;
			}
			yield return null;
		}

		while(IsPlaySteal || IsDropFever)
		{
			yield return null;
		}

		// Setting the flag makes CheckIsAcceptCommand refuse throws until the flag is cleared on
		// each exit path below.
		m_IsCheckingMedalThrow = true;

		// 攻撃可能キャラクターがいなくなったら処理を抜ける.
		if(BattleManager.GetActiveCharaNum(false) <= 0)
		{
			// With no active character, the thrown-medal count is reset to zero as well.
			m_MedalThrowNum = 0;
			m_IsCheckingMedalThrow = false;
			yield break;
		}

		// コンボならば処理を抜ける.
		if(IsCombo)
		{
			m_IsCheckingMedalThrow = false;
			yield break;
		}

		// セレクト画面を表示.
		yield return m_coroutine.StartChild(
			SelectMenuSkill(), 
			delegate ()
			{
				// エラー停止が起きた場合の処理.
				Debug.LogError("Select Menu is Abort");
				// StartChild's delegate runs only if the selection screen aborts. It hides the
				// skill panel, clears the flag, stops the skill movie and hides the throw
				// background.
				m_PanelSkill.gameObject.SetActive(false);
				m_IsCheckingMedalThrow = false;
				if(MovieUseSkill != null)
				{
					MovieUseSkill.Stop();
				}
				if(MovieTexUseSkill != null)
				{
					MovieTexUseSkill.gameObject.SetActive(false);
				}
				AnimeThrowMedalBG.gameObject.SetActive(false);
			}
		);

		m_IsCheckingMedalThrow = false;
	}

	/// <summary>アイテムコマンド選択ルーチン</summary>
	private IEnumerator		SetHealCommand(MenuBattleMedalTable.MedalInfo _medal_info)
	{
		// チェック中に勲章が投入された場合
		while(m_IsCheckingMedalThrow)
		{
			// フィーバー予告されていたら処理を抜ける.
			if(IsFeverModeReady)
			{
				yield break;
			}
			yield return null;
		}

		// 盗む演出中はなにもしない
		while(IsPlaySteal || IsDropFever)
		{
			yield return null;
		}

		// Same sequence as SetSkillCommand, but for the item menu.
		m_IsCheckingMedalThrow = true;

		// 攻撃可能キャラクターがいなくなったら処理を抜ける.
		if(BattleManager.GetActiveCharaNum(false) <= 0)
		{
			m_MedalThrowNum = 0;
			m_IsCheckingMedalThrow = false;
			yield break;
		}

		// コンボならば処理を抜ける.
		if(IsCombo)
		{
			m_IsCheckingMedalThrow = false;
			yield break;
		}

		// セレクト画面を表示.
		yield return m_coroutine.StartChild(
			ShowMenuPlayerStatus(), 
			delegate ()
			{
				// エラー停止が起きた場合の処理.
				Debug.LogError("Item Menu is Abort");
				m_PanelItem.gameObject.SetActive(false);
				// On abort the item menu also drops player-target highlighting and sets the
				// attention index back to -1.
				ResetPlayerTargetAttention();
				m_IsShowTargetPlayer = false;
				m_SelectMenuItemAttensionPlayer = -1;
				m_IsCheckingMedalThrow = false;
				if(MovieUseItem != null)
				{
					MovieUseItem.Stop();
				}
				if(MovieTexUseItem != null)
				{
					MovieTexUseItem.gameObject.SetActive(false);
				}
				AnimeThrowMedalBG.gameObject.SetActive(false);
			}
		);

		m_IsCheckingMedalThrow = false;
	}

	// ------------------------------------------------------------------------

	/// <summary>勲章が投げれるかどうかチェック.</summary>
	private bool	CheckIsAcceptCommand()
	{
		// 投げれる勲章が残ってなければ.
		if(m_MedalThrowNum >= 3 || m_IsCheckingMedalThrow)
		{
			// Throws are refused once m_MedalThrowNum reaches 3, or while a skill or item
			// coroutine holds the checking flag.
			return false;
		}
		return true;
	}



	/// <summary>攻撃コマンドの追加.</summary>
	private uint CreateThrowMedalInfo(byte _attack_id, MenuBattleMedalTarget.TargetTypes _trg_type, int _trg_id, int _medal_no, bool _force_first = false)
	{
		// The handle goes up before use, so each call returns a value one above the previous call.
		// m_MedalThrowNum is only logged here, not changed.
		m_hdlThrowMedal ++;
		MedalThrowInfo mti = new MedalThrowInfo();
		mti.hdl			= m_hdlThrowMedal;
		mti.chara_id	= _attack_id;
		mti.target_type	= _trg_type;
		mti.target_id	= _trg_id;
		mti.cmnd_no		= _medal_no;
		mti.sub_cmnd_no	= -1;
		// メニュー入力用のダイアログによる場合は、通常キューの先頭に入力する。
		if ( _force_first )
			m_MedalThrowList2.AddFirst(mti);
		else
			m_MedalThrowList2.AddLast(mti);
		Debug.Log ("[MEDAL_THROW_NUM]" + m_MedalThrowNum + "[COMMAND]" + (CmndMedal)_medal_no);

		return m_hdlThrowMedal;

	}
	/// <summary>情報を検索する.</summary>
	private MedalThrowInfo	SearchThrowMedalInfo(uint _hdl)
	{
		// A linear search that returns the first record with the handle, or null if none matches.
		LinkedListNode<MedalThrowInfo> medalThrowInfo = m_MedalThrowList2.First;
		while(medalThrowInfo != null)
		{
			MedalThrowInfo mti = medalThrowInfo.Value;
			medalThrowInfo = medalThrowInfo.Next;
			if(_hdl != mti.hdl)
			{
				continue;
			}
			return mti;
		}
		return null;
	}

	/// <returns>
	/// true:決定コマンド投げ入れ成功 / false:決定失敗
	/// </returns>
	private bool	SetDecideCommand(MenuBattleMedalTable.MedalInfo medal_info, MenuBattleMedalTarget trg, int _no, Vector2 _pos, Vector2 _delta, int _medal_tbl_idx)
	{
		// The attacker is read before any check, so it is fetched even when the throw is refused.
		byte			attacker_chara_no = BattleManager.GetAttackerCharaID();

		// 予告が出ていたら何もできない
		if(IsFeverModeReady)
		{
			return false;
		}

		// フィーバー中のコマンド生成はプレイアブルキャラクターの数に依存させる
		// フィーバー中なら内容は常にコンボにする.
		if(IsFeverMode)
		{
			// 妖精フィーバーは禁止.
			if(_no == (int)CmndMedal.Fairy)
			{
				return false;
			}
			m_coroutine.Start(ThrowMedalAnime(medal_info, attacker_chara_no, trg, m_MedalThrowNum, _pos, _delta, _medal_tbl_idx, false, true, false));
		}
		// フィーバー予測が出ていなかったら、通常処理に
		else if(!IsFeverModeSent)
		{
			bool accept_medal		= false;
			// A target in Normal state, or a Heal medal outside a combo, takes the normal path.
			// Anything else goes to part-targeting below.
			bool sus_point			= ((int)trg.GetTargetState() == (int)MenuBattleMedalTarget.TargetState.Normal) || (_no == (int)CmndMedal.Heal && !IsCombo);
			if(sus_point)
			{
				int	next_op_chara_no	= BattleManager.GetAttackerCharaIndex();
				long	mp					= m_menu_playerstatus.GetMP(next_op_chara_no);
				// For Skill, chk_mp becomes true if any one skill's cost fits the current MP.
				// Index 0 reads m_MedalTableSkill, 1 and 2 read GetMedalTableSkill, and 3 or
				// higher leaves it false. Example: MP 20 with costs 30 and 15 finds 15 and accepts
				// the medal.
				if(medal_info.medal_no == (int)CmndMedal.Skill)
				{
					bool					chk_mp	= false;
					if(next_op_chara_no == 0)
					{
						int num = m_MedalTableSkill.GetSkillNum();
						for(int i = 0;i < num;i++)
						{
							MenuBattleSkillSelect.SkillInfo info = m_MedalTableSkill.GetSkillInfo(i);
							if((long)info.consume_mp > mp)
							{
								continue;
							}
							chk_mp = true;
							break;
						}
					}
					else if(next_op_chara_no < 3)
					{
						MenuBattleSkillSelect skill_select = GetMedalTableSkill((uint)next_op_chara_no);
						int num = skill_select.GetSkillNum();
						for(int i = 0;i < num;i++)
						{
							MenuBattleSkillSelect.SkillInfo info = skill_select.GetSkillInfo(i);
							if((long)info.consume_mp > mp)
							{
								continue;
							}
							chk_mp = true;
							break;
						}
					}
					if(!chk_mp)
					{
						accept_medal		= true;
					}
				}
				else if(medal_info.medal_no == (int)CmndMedal.Special)
				{
					bool					chk_mp	= false;
					BattleCharaData data = BattleManager.GetBattleData(BattleManager.GetCharaId(false, (uint)next_op_chara_no));
					if(data != null)
					{
						uint cmnd_id			= data.CrystalMagCmdID;
						GDSBtlCmd.Data crystal	= BattleManager.SearchBtlCmdData(cmnd_id);
						if(crystal != null)
						{
							chk_mp	= (mp >= crystal.mpCost);
						}
						else
						{
							chk_mp	= true;
						}
					}
					if(!chk_mp)
					{
						accept_medal		= true;
					}
				}

				// Heal preloads the auto-heal hit effect so it is resident before the throw
				// resolves.
				if(medal_info.medal_no == (int)CmndMedal.Heal)
				{
					// 確定演出のヒット演出に画面効果があるので、画面効果をロードしておく
					GDSBtlCmd.Data cmnd_data = BattleManager.SearchBtlCmdData(DEF_BTL_CMD_DEF.SYSTEM_AUTO_HEAL);
					GDSEffectBtlCmd.Data effect_cmnd_data = cmnd_data.effectBtlCmd;
					if( null != effect_cmnd_data && null != effect_cmnd_data.hit )
					{
						string name = effect_cmnd_data.hit.GetEffectName( GameDataCommon.ELEMENT.NONE );
						if( !EffectManager.IsLoadedResource( name ) )
						{
							EffectManager.LoadResourceRequest( name, EffectManager.GROUP_ID.COMMAND_EFF, null );
							BattleManager.AddLoadEffectName( name );
						}
					}
				}

				// An affordable medal needs the target's time span to be enabled. While
				// IsSpecialMedalThrow is set, the throw is refused outright.
				if(!accept_medal && trg.IsEnableMedalTimeSpan)
				{
					if (IsSpecialMedalThrow)
					{
						return false;
					}
					
					m_coroutine.Start(ThrowMedalAnime(medal_info, attacker_chara_no, trg, m_MedalThrowNum, _pos, _delta, _medal_tbl_idx, false, false, false, IsSpecialMedalThrow));
				}
				else
				{
					// The bounce path queues the same command with a 0.6 delay, so
					// EventCallbackSetCommand gives it back on the next medal.
					DrawNextMedalInfo info = new DrawNextMedalInfo();
					info.DrawingMedalNext = _no;
					info.DrawingMedalNextTime = 0.6f;
					m_NextDrawingMedalInfo.AddLast(info);
					m_coroutine.Start(ThrowMedalAnime(medal_info, attacker_chara_no, trg, m_MedalThrowNum, _pos, _delta, _medal_tbl_idx, false, false, true, false));
				}
			}
			else
			{
				// 部位狙い判定モード
				// コンボではアイテムは受け付けない
				if(trg.TargetType == MenuBattleMedalTarget.TargetTypes.Combo && _no == (int)CmndMedal.Heal)
				{
					return false;
				}
				bool		medal_hit_acc		= true;
				// 指定の部位だったらOK
				medal_hit_acc = trg.CheckPurposeMedal(medal_info.parts_name) && trg.IsEnableMedalTimeSpan;
				// 判定NGならば勲章を消す
				if(trg.TargetType == MenuBattleMedalTarget.TargetTypes.Enemy && !medal_hit_acc)
				{
					DrawNextMedalInfo info = new DrawNextMedalInfo();
					info.DrawingMedalNext = _no;
					info.DrawingMedalNextTime = 0.6f;
					m_NextDrawingMedalInfo.AddLast(info);
				}
				else if(trg.TargetType == MenuBattleMedalTarget.TargetTypes.Combo)
				{
					int node_idx = trg.GetNonPartNode();
					// The counter is not reset in this method. Counts 1 to 3 queue nothing, and
					// every combo throw from the fourth on queues a redraw.
					++m_ComboMedalThrowCnt;
					// 投げたら割り込み表示
					if(m_ComboMedalThrowCnt > 3)
					{
						DrawNextMedalInfo info = new DrawNextMedalInfo();
						info.DrawingMedalNext = _no;
						info.DrawingMedalNextTime = 0.6f;
						m_NextDrawingMedalInfo.AddLast(info);
					}
				}
				m_coroutine.Start(ThrowMedalAnime(medal_info, attacker_chara_no, trg, m_MedalThrowNum, _pos, _delta, _medal_tbl_idx, true, false, false, false));
			}
		}
		else
		{
			return false;
		}
		// Reached only when a ThrowMedalAnime coroutine has been started.
		return true;
	}

	/// <summary>攻撃対象に向かう勲章のリスト追加.</summary>
	private uint CreateFlyToMedalInfo(CmndMedal _medal_type)
	{
		// Each flying medal gets a new handle, one above the last, which RemoveFlyToMedalInfo
		// later uses to find it.
		m_FlyToTargetMedalHdl ++;
		FlyToTargetMedalInfo info = new FlyToTargetMedalInfo();
		info.hdl		= m_FlyToTargetMedalHdl;
		info.MedalType	= _medal_type;
		m_FlyToTargetMedalInfo.AddLast(info);

		return m_FlyToTargetMedalHdl;
	}

	/// <summary>攻撃回避の中でリストから消す.</summary>
	private bool RemoveFlyToMedalInfo(uint _hdl)
	{
		// ターゲットが無ければ
		if(m_FlyToTargetMedalInfo.Count <= 0)
		{
			// 処理なし
			return false;
		}

		// The iterator moves on before the match is removed, and only the first record with the
		// handle is removed.
		LinkedListNode<FlyToTargetMedalInfo> flying_medal = m_FlyToTargetMedalInfo.First;
		while(flying_medal != null)
		{
			// イテレーターをあらかじめ進め、消す対象を決めておく.
			FlyToTargetMedalInfo fmi = flying_medal.Value;
			flying_medal = flying_medal.Next;
			if(fmi.hdl != _hdl)
			{
				continue;
			}

			m_FlyToTargetMedalInfo.Remove(fmi);
			return true;
		}


		return false;
	}

	/// <summary>指定のメダルが攻撃ターゲットに向かっているかどうか</summary>
	private bool IsFlyToMedal(CmndMedal _medal_type)
	{
		// True as soon as any medal of the given type is still in the flying list.
		LinkedListNode<FlyToTargetMedalInfo> flying_medal = m_FlyToTargetMedalInfo.First;
		while(flying_medal != null)
		{
			FlyToTargetMedalInfo fmi = flying_medal.Value;
			flying_medal = flying_medal.Next;

			if(fmi.MedalType != _medal_type)
			{
				continue;
			}

			return true;
		}
		return false;
	}
}
