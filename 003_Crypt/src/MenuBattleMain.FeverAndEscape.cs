/*
 * Handles several battle-menu tasks: throwing item medals onto player targets, entering and
 * leaving fever mode, the retry menu, the escape confirmation, the fairy roulette, the steal
 * window and sliding the command panel in and out. Most sequences run as tasks on m_coroutine and
 * talk to each other through shared flags such as m_IsFlyHealIcon, wait_select_item, IsFeverMode,
 * IsFeverModeReady, m_RunningMenuRetry and m_open_state. Fever starts once AddFeverGaugePoint
 * fills the gauge and sets IsFeverModeReady. StartFeverEventIn then runs FeverEventIn, and
 * EndFeverEvent reverts the UI and launches FeverEventOut for the audio. ShowRetryMenu aborts
 * every running task, so it also ends fever if its UI is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MenuBattleMain : MonoBehaviour
{
	// イベント通知なりメッセージ送信なり
	// カスタム
	private bool EventCallbackDecideItem(int _no, Vector2 _icon_pos, Vector2 _pos, Vector2 _delta, UISprite _spr, bool _click, uint _medal_hdl)
	{

		// Rejects a new item while an earlier medal is still in flight (m_IsFlyHealIcon is set
		// before the flight starts and cleared when it ends) or when no player target row is
		// shown.
		if (m_IsFlyHealIcon || !m_IsShowTargetPlayer) return false;

		string item_id = null;

		MenuBattleItemSelect.ItemInfo info = m_MedalTableItem.GetItemInfo(_no);
		if (info == null) return false;

		// Formats the id as nine zero-padded digits, so 123 becomes "000000123".
		item_id = info.item_id.ToString("d09");
		if (string.IsNullOrEmpty(item_id)) return false;

		// consume_info is used without a null check, so every item reaching here must have a
		// consume entry.
		GDSItemConfig.ConsumeInfo consume_info = GameDataManager.ItemConfig.SearchConsume((uint)info.item_id);
		GDSItemConfig.EffectInfo effect_info = consume_info.SearchEffect(GDSItemConfig.EFFECT_TYPE.LIMIT_BATTLE_USE);
		if (effect_info != null)
		{
			// Uses so far are first_remain_num minus remain_num. With a limit of 2, starting at 5
			// and now at 3, two are used and 2 <= 2, so the item is refused with the disabled
			// sound.
			if (effect_info.param_val <= (info.first_remain_num - info.remain_num))
			{
				PlaySeDisableControlMedal();
				return false;
			}
		}
		
		// プレイヤー対象リスト取得
		List<MenuBattleMedalTarget> player_list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Player);

		MenuBattleMedalTarget trg = null;
		float last = 0f;
		bool reverse = false;
		// For a swipe, the target is the alive player, valid for this item, whose direction from
		// _pos best matches _delta. The first pass keeps only targets on the same horizontal side
		// as the swipe (distance.x*_delta.x >= 0). If nothing is found, a second pass drops that
		// side test. The break below limits the loop to these two passes.
		if (!_click)
		{
			// 軌道線から求める
			while (trg == null)
			{
				foreach (var item in player_list)
				{
					if (!item.IsAlive) continue;

					// 有効なアイテムかチェック
					if (!CheckEffectiveItemForPlayer(item.TargetID, info.item_id)) continue;

					// 方向からターゲット判定
					Vector2 distance = new Vector2(item.transform.localPosition.x, item.transform.localPosition.y) - _pos;

					if (!reverse)
					{
						if (distance.x*_delta.x < 0f) continue;
					}

					float dot = Vector2.Dot(distance.normalized, _delta.normalized);

					// Score is dot squared, scaled by 0.95 for any TargetID other than 1, so ID 1
					// wins near-ties: dot 0.9 on ID 1 scores 0.81, while dot 0.92 on ID 2 scores
					// 0.8464*0.95, about 0.804.
					float dot_pow = dot * dot * ((item.TargetID == 1) ? (1.0f) : (0.95f));

					// 正ならそちらの方向を向いていて近い
					if (dot > 0f && dot_pow > last)
					{
						// ただし射線の延長 & 遠い場合も移動中に当たる可能性があるのでやめる
						last = dot_pow;
						trg = item;
					} 
				}

				if (reverse) break;
				reverse = true;
			}
		}
		else
		{
			// 視線から求める
			trg = player_list[m_SelectMenuItemAttensionPlayer];
		}
		
		// プレイヤー全体の場合は再度決定
		GDSBtlCmd.Data cmd_data = BattleManager.GetBtlCmd().SearchBtlCmdData(consume_info.GetBtlCmd());
		// The main target of the item's battle command decides whether the target picked above is
		// replaced.
		GDSBtlCmd.TARGET trg_cmd = BattleManager.GetBtlCmd().GetMainTarget(cmd_data);

		// For SELF commands the target is recomputed, but only when at least one alive player
		// accepts the item; otherwise trg keeps its earlier value, which may be null.
		if (trg_cmd == GDSBtlCmd.TARGET.SELF)
		{
			// 対象対象のキャラが切り替わるまでスキップ
			int count = 0;
			
			// スキップしたかどうか（無駄な処理をなくす用）.
			bool check_skip = false;
			
			// 一人以外生きてない状態で対象全体を真ん中の人物にしないようにするための判定
			foreach(var temp in player_list)
			{
				if (!temp.IsAlive) continue;
				if (!CheckEffectiveItemForPlayer(temp.TargetID, info.item_id)) continue;
					
				check_skip = true;
				break;    
			}
	
			if(check_skip)
			{
				var list = player_list;
				foreach (var item in list)
				{
					// 有効なアイテムかチェック	
					if (!CheckEffectiveItemForPlayer(item.TargetID, info.item_id)) continue;
					
					if (!item.IsAlive) continue;
					count++;
				}
				// Takes the middle by count, but the index is into the full player_list, not into
				// the filtered players. Three qualifying players give index 1, one gives index 0.
				trg = player_list[count/2];
			}
		}

		if (trg != null)
		{
			// Creates a throw record for the shown player (index plus one, cast to byte) and fills
			// in the item id and target through the handle it returns.
			uint medal_th = CreateThrowMedalInfo((byte)(m_ShowTargetPlayerIndex + 1), trg.TargetType, trg.TargetID, 1, false);
			MedalThrowInfo mti = SearchThrowMedalInfo(medal_th);
			if (mti != null)
			{
				mti.sub_cmnd_no = info.item_id;
				mti.target_type = trg.TargetType;
				mti.target_id = trg.TargetID;
			}
		}
		else
		{
			// エフェクトが出ないけど大丈夫
			PlaySeDisableControlMedal();
			// Reached when neither swipe pass found an eligible player; no flight animation starts
			// and the caller gets false.
			return false;
		}

		// メダル飛行
		CoroutineTask throw_medal_anime = new CoroutineTask(ThrowMedalAnimeSub(_spr, _icon_pos, trg)).OnComplete((x) =>{

			// Runs after the flight. For SELF commands the medal icon goes on every alive player,
			// without the item-validity check used above; otherwise it goes only on trg.
			UISprite spr = info.sprite;

			if (spr != null)
			{
				if (trg_cmd == GDSBtlCmd.TARGET.SELF)
				{
					// 自分の生きているキャラ全体に設置
					foreach (var temp in player_list)
					{
						if (!temp.IsAlive) continue;
						temp.SetMedal(spr.atlas, spr.spriteName, CmndMedal.Attack);
						PlayEffectAttachMedal(temp.gameObject, Vector3.zero);
						temp.VanishingNode(false);
					}
					SoundManager.Play(SND_TYP.SE, MenuBattleSoundDefine.MEDAL_IN);
				}
				else
				{
					trg.SetMedal(spr.atlas, spr.spriteName, CmndMedal.Attack);
					PlayEffectAttachMedal(trg.gameObject, Vector3.zero);
					SoundManager.Play(SND_TYP.SE, MenuBattleSoundDefine.MEDAL_IN);
					trg.VanishingNode(false);
				}
			}

			// Re-enables item selection and clears the in-flight flag, reopening the gate at the
			// top of this method.
			wait_select_item = true;
			m_IsFlyHealIcon = false;
		});

		// Set before the flight starts, so a second decision during the flight is rejected at the
		// top.
		m_IsFlyHealIcon = true;

		// The second handler repeats the flag reset and VanishingNode on trg, so the flags are
		// cleared on that path too.
		m_coroutine.StartChild(throw_medal_anime, () =>{
			wait_select_item = true;
			m_IsFlyHealIcon = false;
			trg.VanishingNode(false);
		});

		// True tells the caller the item was accepted and a flight started.
		return true;
	}

	// イベント通知なりメッセージ送信なり
	// カスタム
	private void EventCallbackCancelItem(uint _medal_hdl)
	{
		// Sets command, sub command and target to -1 so the throw record no longer holds a
		// selection.
		MedalThrowInfo mti = SearchThrowMedalInfo(_medal_hdl);
		if (mti != null)
		{
			mti.cmnd_no = -1;
			mti.sub_cmnd_no = -1;
			mti.target_id = -1;
		}

		// Only in the debug turn mode does a cancel advance turn time by 0.2 and restart the break
		// timer.
		if (DebugParamPlugins.IsEnableBattleTurnMode)
		{
			BattleManager.UpdateTurnTime(0.2f);
			ResetMenuBreakTime();
		}

		wait_select_item = true;

		PlaySeDisableControlMedal();
	}

	/// <summary>
	/// フィーバーイベント.
	/// </summary>
	public void StartFeverEventIn()
	{
		// Wraps the entry sequence as a task; EndFeverEvent is the handler passed with it to
		// m_coroutine.
		CoroutineTask feverIn = new CoroutineTask(FeverEventIn())
			.OnComplete((x) =>
				{
				});

		m_coroutine.Start(feverIn, () =>
			{
				EndFeverEvent();
			});
	}

	private IEnumerator FeverEventIn()
	{
		IsFeverMode = true;
		// m_is_ferver_in stays true for the whole entry sequence and is cleared only after the
		// last telop step.
		m_is_ferver_in = true;

		// BGM停止.
		SoundManager.FadeVolumeBGM(0f, 0.5f);
		// フェードが終了するまで待機する.
		while (SoundManager.IsFadingVolumeBGM())
		{
			// Waits frame by frame until the BGM fade to zero (0.5 seconds) finishes, so the
			// jingle starts on silence.
			yield return null;
		}

		// ジングル再生.
		SoundManager.Play(SND_TYP.SE, 30280);

		// BGM再生.
		int bgm_id = GameDataManager.SoundData.SearchBGMID("bgm_btl_attack_fever");
		// The handle is kept so FeverEventOut or FeverEventOutImmediate can stop the fever track
		// later.
		m_FaverJingle = SoundManager.InterruptBGM(bgm_id);

		m_MedalTableCmnd.MedalAllRefresh(true);
		m_menu_playerstatus.SetAllPlayerActive();

		// The medal throw count restarts at zero for the fever period.
		m_MedalThrowNum = 0;

		// 共通UIをフィーバー状態に変更.
		ChangeInterfaceForFeverMode();

		List<MenuBattleMedalTarget> trg_list;
		trg_list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);

		// For each enemy target, its slot in m_MedalPurposeDelegate is cleared when the array is
		// long enough; the length guard avoids going past the end when there are fewer slots than
		// targets.
		for (int i=0; i<trg_list.Count; ++i)
		{
			// メダル投げている対象クリア.
			if (m_MedalPurposeDelegate != null && i < m_MedalPurposeDelegate.Length)
			{
				m_MedalPurposeDelegate[i] = null;
			}

			MenuBattleMedalTarget trg = trg_list[i];

			trg.SetTargetStateFever();
		
			int node_num = trg.GetTargetNodeNum();
			for (int node_idx=0; node_idx<node_num; ++node_idx)
			{
				// Node 0 gets the fever frame; every other node gets the normal frame.
				if (node_idx == 0)
				{
					// コアメダル枠
					ChangeTargetNodeFrameCircleFever(trg, node_idx);

					MenuBattleMedalTargetNode node = trg.GetTargetNode(node_idx);
					if (node != null)
					{
						// The node is made active for a moment because GetComponentInChildren
						// skips inactive objects by default; ResetActiveTemporary then restores
						// its state.
						node.ActiveTemporary();
						MenuCommonAnimation canm = node.GetComponentInChildren<MenuCommonAnimation>();
						if(canm != null)
						{
							canm.InitializeParam();
						}
						node.ResetActiveTemporary();
					}
				}
				else
				{
					// 通常メダル枠
					ChangeTargetNodeFrameCircle(trg, node_idx);
				}
			}
		}

		// コンボ中の場合、解除
		if (IsCombo)
		{
			// Ends a running combo and reports it through AddEventCombo(true).
			IsCombo = false;
			BattleManager.AddEventCombo(true);
		}
		
		// The telop is shown for three steps in order (appear, show for 0.2, disappear over 0.5),
		// and each child handler hides it again.
		FeverStartTelop.gameObject.SetActive(true);

		// フィーバー突入演出
		yield return m_coroutine.StartChild(FeverStartTelop.ApperTelop(), () =>
		{
			FeverStartTelop.gameObject.SetActive(false);
		});

		// The fever message opens at the top at system depth, between the telop's appear and show
		// steps.
		ControlMessage.Setup( "control_message_attack_fever", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.Top );
		ControlMessage.SetSmallSizeFont();
		ControlMessage.Open();

		// フィーバー突入演出
		yield return m_coroutine.StartChild(FeverStartTelop.Show(0.2f), () =>
		{
			FeverStartTelop.gameObject.SetActive(false);
		});
		
		// フィーバー突入演出
		yield return m_coroutine.StartChild(FeverStartTelop.DisapperTelop(0.5f), () =>
		{
			FeverStartTelop.gameObject.SetActive(false);
		});

		m_is_ferver_in = false;
	}
	
	// フィーバー終了処理.
	private IEnumerator FeverEventOut()
	{
		// Closes the fever message and plays the end sound, then stops the jingle with a 2-second
		// fade and waits until it stops before dropping the handle.
		ControlMessage.Close();

		SoundManager.Play(SND_TYP.SE, 30380);

		if (m_FaverJingle != null)
		{
			m_FaverJingle.Stop(2f);
			while (m_FaverJingle.IsPlaying())
			{
				yield return null;
			}
			m_FaverJingle = null;
		}

		// バトルリザルトに飛ばない場合、フィーバー終了を検知してBGMの音量を戻す.
		if (!BattleManager.IsRegistBattleResultTask())
		{
			// Restores BGM volume (fade to 1 over 0.5) only when no battle result task is
			// registered and the boss kill camera is not playing.
			if (!BattleManager.IsPlayBossKillCamera())
			{
				SoundManager.FadeVolumeBGM(1f, 0.5f);
			}
		}
	}

	// フィーバー終了処理.
	public void FeverEventOutImmediate()
	{
		// Same ending as FeverEventOut but without yielding: the jingle stops at once and BGM
		// volume fades back over 2 seconds with no result or camera check.
		ControlMessage.Close();
		
		SoundManager.Play(SND_TYP.SE, 30380);
		
		if (m_FaverJingle != null)
		{
			m_FaverJingle.Stop(0);
			m_FaverJingle = null;
		}
		
		// BGM音量をフェードインをかけて戻す.
		SoundManager.FadeVolumeBGM(1f, 2.0f);
	}

	private void ChangeInterfaceForFeverMode()
	{
		// Swaps every command frame sprite to its "_fev" variant and restarts the cover tween from
		// list index 0 with alpha 0. RevertInterfaceFromFeverMode undoes each change.
		FeverSpriteBG.spriteName = "cmd_bg_fev";

		if (FeverSpriteBGCober != null)
		{
			MenuCommonAnimation ma = FeverSpriteBGCober.gameObject.GetComponent<MenuCommonAnimation>();
			
			if (ma != null)
			{
				ma.PlayListIndex = 0;
				ma.RunTween();
			}
			
			FeverSpriteBGCober.alpha = 0f;
		}

		FeverSpriteBarFrame.spriteName = "fev_frame_fev";

		foreach (UISprite fc in FeverSpriteFrame)
		{
			fc.spriteName = "cmd_frame0_fev";
		}

		foreach (UISprite fc in FeverSpriteFrameCorner)
		{
			fc.spriteName = "cmd_frame1_fev";
		}

		// GetComponent is used without a null check, so BarFeverGauge must carry a UISprite.
		UISprite spr = BarFeverGauge.gameObject.GetComponent<UISprite>();
		spr.spriteName = "bar_base";
		spr.color = Color.red;
		FeverColorAnimeState = 0;

		// These two toggles also serve as the fever-UI test in ShowRetryMenu and
		// RetryMenuCallback.
		FeverTextNot.SetActive(false);
		FeverTextNow.SetActive(true);

	}

	private void RevertInterfaceFromFeverMode()
	{
		// Mirror of ChangeInterfaceForFeverMode: normal sprite names, the cover tween stopped, and
		// the gauge set to "fev_gage" in white.
		FeverSpriteBG.spriteName = "cmd_bg";
		
		if (FeverSpriteBGCober != null)
		{
			MenuCommonAnimation ma = FeverSpriteBGCober.gameObject.GetComponent<MenuCommonAnimation>();

			if (ma != null)
			{
				ma.StopTween();
			}

			FeverSpriteBGCober.alpha = 0f;
		}
		
		FeverSpriteBarFrame.spriteName = "fev_frame";
		
		foreach (UISprite fc in FeverSpriteFrame)
		{
			fc.spriteName = "cmd_frame0";
		}
		
		foreach (UISprite fc in FeverSpriteFrameCorner)
		{
			fc.spriteName = "cmd_frame1";
		}

		UISprite spr = BarFeverGauge.gameObject.GetComponent<UISprite>();
		spr.spriteName = "fev_gage";
		spr.color = Color.white;

		FeverTextNot.SetActive(true);
		FeverTextNow.SetActive(false);
	}

	public void AddFeverGaugePoint()
	{
		// No gauge gain during fever, while fever is ready or sent, or while drop fever is
		// flagged.
		if (IsFeverMode || IsFeverModeReady || IsFeverModeSent || IsDropFever) return;

		// The product is cast to int, dropping the fraction: FeverAdd 10 at rate 1.5 adds 15, and
		// at rate 0.25 adds 2.
		FeverAmount += (int)(FeverAdd * FeverAddRate);

		// The gauge is clamped to FeverMax. If the readiness conditions fail, it stays full and
		// each later call adds, clamps and checks again.
		if (FeverAmount >= FeverMax)
		{
			FeverAmount = FeverMax;

			// 条件が揃っている場合、フィーバー準備に移行
			if (
				(!IsCombo) &&
				(!IsSpecialMedalThrow) &&
				(!BattleManager.IsChangePhase()) &&
				(BattleManager.GetActiveCharaNum(true ) > 0) &&
				(BattleManager.GetActiveCharaNum(false) > 0)
			    )
			{
				// Clearing IsFeverModeSent lets the new ready state be picked up as not yet sent.
				IsFeverModeReady  = true;
				IsFeverModeSent   = false;
			}
		}
	}

	public void SetFeverGaugePoint(int _point)
	{
		// Sets the gauge directly, without clamping to FeverMax or checking readiness.
		FeverAmount = _point;
	}
	public void EndFeverEvent()
	{
		// Clears the gauge and the fever and sent flags, refreshes medals, reverts the UI, and
		// returns every enemy node to its normal frame.
		FeverAmount = 0;
		IsFeverMode = false;
		IsFeverModeSent = false;

		m_MedalTableCmnd.MedalAllRefresh(true);
		m_MedalThrowNum = 0;
		// 共通UIを通常状態に変更.
		RevertInterfaceFromFeverMode();
		m_menu_playerstatus.ResetAllPlayerActive();

		List<MenuBattleMedalTarget> trg_list = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		for (int i=0; i<trg_list.Count; ++i)
		{
			MenuBattleMedalTarget trg = trg_list[i];

			trg.SetTargetStateNormal();

			int node_num = trg.GetTargetNodeNum();
			for (int node_idx=0; node_idx<node_num; ++node_idx)
			{
				ChangeTargetNodeFrameCircle(trg, node_idx);
			}
		}

		FeverStartTelop.gameObject.SetActive(false);

		// 終了演出
		CoroutineTask feverOut = new CoroutineTask(FeverEventOut()).OnComplete((x) =>
		{
		});
		// The audio fade-out runs as its own task, so EndFeverEvent returns without waiting for
		// it.
		m_coroutine.Start(feverOut);
	}

	public void SetFeverAddRate(float _rate)
	{
		// This rate multiplies every gain in AddFeverGaugePoint.
		FeverAddRate = _rate;
		Debug.Log("FeverAddRate:" + FeverAddRate);
	}

	public void SetFeverTimeRate(float _rate)
	{
		FeverTimeRate = _rate;
	}

	public void ShowRetryMenu(Action<bool> _dlg, bool _is_time_over = false, bool _is_no_fairy_menu = false)
	{
		// Disables the battle menu and aborts every task on m_coroutine, including any medal
		// flight or fever entry in progress.
		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenuAll);
		if( MenuTutorial.IsShowingTutorialText() ){
			MenuTutorial.HideTutorialText();
		}
		// コルーチンを止める.
		m_coroutine.AbortAll();
		// Fever is detected from the UI text toggles, so it is ended only if the fever UI was
		// actually applied.
		if (!FeverTextNot.activeSelf && FeverTextNow.activeSelf)
		{
			// フィーバータイムを終了。
			EndFeverEvent();
		}

		// リトライメニューを開いた時点での投げられたメダルはリセット.
		this.m_MedalThrowNum = 0;
		m_IsCheckingMedalThrow = false;

		// While this is true, RouletteFairy exits early; RetryMenuCallback clears it.
		m_RunningMenuRetry = true;

		// コールバック設定
		m_RetryCallback = _dlg;
		// リトライメニューへ通知を設定.
		m_MenuRetry.ActionReturn = RetryMenuCallback;
		// 使用アイテムの情報を反映.
		m_MenuRetry.ItemUseInfo = null;

		// リトライメニュー表示.
		m_MenuRetry.Show(_is_time_over, _is_no_fairy_menu);
	}

	private void RetryMenuCallback(bool _is_retry)
	{
		// If a battle result task is registered, the method returns here and m_RetryCallback is
		// not called.
		m_RunningMenuRetry = false;

		if (BattleManager.IsRegistBattleResultTask())
			return;

		if (_is_retry)
		{
			if (!FeverTextNot.activeSelf && FeverTextNow.activeSelf)
			{
				// フィーバータイムを終了。
				EndFeverEvent();
			}

			// A retry costs 5 fairy coins, counts one retry and re-enables the battle menu; the
			// choice is then passed to the stored callback either way.
			PlayDataManager.PlayerData.DecFairyCoin(5);
			BattleManager.AddRetryNum();

			MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenuAll);
		}

		// コールバック
		m_RetryCallback( _is_retry );
	}

	private void ExecAoid()
	{
		// The escape window opens only when escape is allowed, the battle menu is shown and the
		// false side of GetActiveCharaNum still has active characters; otherwise the disabled
		// sound plays.
		if (BattleManager.IsEnableEscape() &&
		    MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleMenuAll) == MenuStateCtrl.MenuState.Show &&
		    BattleManager.GetActiveCharaNum(false) > 0)
		{
			m_coroutine.Start(EscapeChoice(), () => { });
		}
		else
		{
			SoundManager.Play(SND_TYP.SE, MenuBattleSoundDefine.DISABLE_CONTROL_MEDAL);
		}

	}

	private IEnumerator EscapeChoice()
	{
		// 逃げるアイテムのレール展開中は、
		// 観測中断時間を更新しない.
		ResetMenuBreakTime();

		// m_isShowEscapeWindow stays true from here until the window is gone and the menu state is
		// set.
		this.m_isShowEscapeWindow = true;

		MenuResourceManager.LoadResource("YesNoWindow");
		while (!MenuResourceManager.IsLoadedResource("YesNoWindow"))
			yield return null;

		GameObject windowObject = MenuResourceManager.CreateGameObject("YesNoWindow");
		MenuYesNoWindow window = windowObject.GetComponent<MenuYesNoWindow>();

		// The window is placed under this object's parent rather than under the panel itself.
		windowObject.transform.parent = base.transform.parent;

		window.WinText.text = GameDataManager.SystemText.SearchTextString("battle_escape_window_message");
		window.YesText.text = GameDataManager.SystemText.SearchTextString("battle_escape_window_yes");
		window.NoText.text = GameDataManager.SystemText.SearchTextString("battle_escape_window_no");

		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenuAll);

		bool bAbort = false;
		// The child handler destroys the window and sets bAbort, which ends the polling loop and
		// forces the "no" path.
		IEnumerator etor = m_coroutine.StartChild(window.ShowWindow(), () =>
		{
			GameObject.DestroyImmediate(windowObject);
			
			bAbort = true;
		});

		// メニューの表示と同時にこれをやっているとき
		// PLAYERチームが全滅したら風月メニューは強制閉鎖される.
		// その時の処理.
		while (!bAbort)
		{
			// The window is also abandoned when the false-side character count drops to zero while
			// it is open.
			if (BattleManager.GetActiveCharaNum(false) <= 0)
			{
				bAbort = true;
				break;
			}
			yield return null;
			// After each frame, a null enumerator or a null Current ends the wait and is treated
			// as the window having finished.
			if( etor == null || etor.Current == null){
				break;
			}
		}

		bool result = false;

		// Only a wait that was not aborted reads the player's answer; otherwise result stays
		// false.
		if (!bAbort)
		{
			// 中断通知を行な答えでもメニュー自体は一回は終了させてください.
			result = window.Result;
		}

		GameObject.DestroyImmediate(windowObject);

		if (result)
		{
			SoundManager.Play(SND_TYP.SE, 30400);

			if (this.EventListener != null && !string.IsNullOrEmpty(this.EventCallbackAvoidBattle))
			{
				// DontRequireReceiver means nothing is reported if no receiver has a method with
				// that name.
				this.EventListener.SendMessage(EventCallbackAvoidBattle,
				                               SendMessageOptions.DontRequireReceiver);
			}

			MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenuAll);
		}
		else
		{
			// A "no" answer or an abort shows and re-enables the battle menu; a "yes" answer keeps
			// it disabled.
			MenuStateCtrl.SetMenuStateShowAndEnable(MenuStateCtrl.MenuMask.BattleMenuAll);
		}


		this.m_isShowEscapeWindow = false;
	}

	public void SwitchActiveIconAvoid(bool _active, GameObject _go = null)
	{
		// Uses _go when given, otherwise the object named "avoid_icon"; returns quietly if neither
		// exists or no UISprite is found under it.
		Transform trans = (_go != null ) ? _go.transform : null;

		if (trans == null )
		{
			GameObject avoid_btn = GameObject.Find("avoid_icon");
			
			if (avoid_btn != null)
			{
				trans = avoid_btn.transform;
			}

			if (trans == null)
			{
				return;
			}			
		}

		UISprite spr = trans.gameObject.GetComponentInChildren<UISprite>();
		if (spr == null)
		{
			return;
		}

		// Active gives alpha 0.5 and inactive gives 0.1.
		spr.alpha = (_active == true) ? (0.5f) : (0.1f);
	}

	private IEnumerator RouletteFairy(MenuBattleMedalTarget _trg, Action<int> _dlg)
	{
		// The early exits here and below return without calling _dlg.
		if (ChildRouletteFairy == null)
			yield break;

		// The roulette is held back while fever is active or ready, with m_IsCheckingMedalThrow
		// kept false on each frame until fever clears.
		while (IsFeverMode || IsFeverModeReady)
		{
			m_IsCheckingMedalThrow = false;

			yield return null;
		}

		// フィーバータイムに移行する可能性があるので、ルーレット抽選の戻りタイミングだけ調整しておく.
		if (!m_IsCheckingMedalThrow)
		{
			m_IsCheckingMedalThrow = true;
		}

		if (BattleManager.GetActiveCharaNum(true) <= 0)
			yield break;

		if (m_RunningMenuRetry)
			yield break;
		
		// 戦闘継続用セーブデータ用に状態保存.
		BattleManager.SetRouletteState(BattleManager.SaveRouletteType.PLAY_ROULETTE, _trg.TargetID);
	
		// フェアリールーレット
		IsRunningExcludeMenu = true;
		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleManuMainPanel);

		BattleManager.AddEventFairyRoulette(false, 0);

		ChildRouletteFairy.SetActive(true);
		m_MedalTableCmnd.ResetMedalPosForChangePanel();

		MenuResourceManager.LoadResource("MenuBattleDropFever");

		while (!MenuResourceManager.IsLoadedResource("MenuBattleDropFever"))
			yield return null;

		if( MenuTutorial.IsShowingTutorialText() ){
			MenuTutorial.HideTutorialText();
		}
		
		int  rlt_type = 0;
		bool is_end   = false;

		Net.BattleEncounterStoredAction.RequestParam_battle_result result;
		result = BattleManager.GetResultInfoForNetwork();

		// The cookie roulette is used only when the result uses a cookie and either a roulette was
		// already set this battle or fairy medal pop is off.
		bool is_cookie = result.is_use_cookie && ( m_count_set_fairy_roulette > 0 || !m_is_enable_fairy_medal_pop );

		// 1st クッキー　2nd ノーマル.
		BattleManager.SetupParam.ENC_ROULETTE_INFO.RouletteInfo roulette_info;

		roulette_info = is_cookie ? RoulleteInfo.cookie : RoulleteInfo.normal;

		// The pattern values are 1-based and become 0-based, with 0 as the floor: pattern[0] 3
		// gives 2, and 0 gives 0. stop_zone 2 gives stop_block 10.
		int pattern    = Mathf.Max(0, roulette_info.pattern[0] - 1);
		int stop_zone  = Mathf.Max(0, roulette_info.pattern[1] - 1);
		int stop_block = stop_zone * 5;
		
		// pattern		= 0〜2.
		// stoopblock	= 10,20,30.
		// block.		= 0,1,2.
				
		// ストップブロック抽選表.		10, 20,30.
		int[][][] STOP_BLOCK_TABLE = {
			new int[][] {new int[] { 45, 25,30}, new int[]{25,15,60}, new int[]{10,10,80}}, // S1
			new int[][] {new int[] { 60, 20,20}, new int[]{35,15,50}, new int[]{20,10,70}}, // S2
			new int[][] {new int[] { 80, 10,10}, new int[]{50,10,40}, new int[]{35, 5,60}}, // S3
		};
		
		// Copies pattern[1..3] and turns each 1 into 0, so {1,2,3} becomes {0,2,3}.
		int[] stop_block_type = new int[]
		{
			roulette_info.pattern[1],			
			roulette_info.pattern[2],			
			roulette_info.pattern[3]			
		};

		int len = stop_block_type.Length;
		for( int i = 0; i < len; i++ )
		{
			if(stop_block_type[i] == 1){
				stop_block_type[i] = 0;
			}
		}
		
		// Each row is {100, then entries 1 and 2 of the first inner array of the matching table
		// group}, giving {100,25,30}, {100,20,20} and {100,10,10}.
		int[][] COMP_SIZE = {
		   new int[] {100, STOP_BLOCK_TABLE[0][0][1], STOP_BLOCK_TABLE[0][0][2]},
		   new int[] {100, STOP_BLOCK_TABLE[1][0][1], STOP_BLOCK_TABLE[1][0][2]},
		   new int[] {100, STOP_BLOCK_TABLE[2][0][1], STOP_BLOCK_TABLE[2][0][2]}
		};
		
		// pattern picks one of these three rows, so pattern[0] must not exceed 3 because only the
		// lower bound is clamped.
		CommonRoulette.RouletteComponent[][] rult_component =  {
			new CommonRoulette.RouletteComponent[] {
				new CommonRoulette.RouletteComponent(0 /* ハズレ */, COMP_SIZE[0][0], false, true, 0 /* SE */, CommonRoulette.TargetColor.Blue, false),
				new CommonRoulette.RouletteComponent(2 /* 1枚 */, COMP_SIZE[0][1], false, false, 0 /* SE */, CommonRoulette.TargetColor.Yellow, false),
				new CommonRoulette.RouletteComponent(3 /* 3枚 */, COMP_SIZE[0][2], true, false, 0 /* SE */, CommonRoulette.TargetColor.Pink, true)
			},
			new CommonRoulette.RouletteComponent[] {
				new CommonRoulette.RouletteComponent(0 /* ハズレ */, COMP_SIZE[1][0], false, true, 0 /* SE */, CommonRoulette.TargetColor.Blue, false),
				new CommonRoulette.RouletteComponent(2 /* 1枚 */, COMP_SIZE[1][1], false, false, 0 /* SE */, CommonRoulette.TargetColor.Yellow, false),
				new CommonRoulette.RouletteComponent(3 /* 3枚 */, COMP_SIZE[1][2], true, false, 0 /* SE */, CommonRoulette.TargetColor.Pink, true)
			},
			new CommonRoulette.RouletteComponent[] {
				new CommonRoulette.RouletteComponent(0 /* ハズレ */, COMP_SIZE[2][0], false, true, 0 /* SE */, CommonRoulette.TargetColor.Blue, false),
				new CommonRoulette.RouletteComponent(2 /* 1枚 */, COMP_SIZE[2][1], false, false, 0 /* SE */, CommonRoulette.TargetColor.Yellow, false),
				new CommonRoulette.RouletteComponent(3 /* 3枚 */, COMP_SIZE[2][2], true, false, 0 /* SE */, CommonRoulette.TargetColor.Pink, true)
			}
		};
		
		int coin_num = PlayDataManager.PlayerData.FairyCoinNum;
		int coin_pattern = 1;
		
		BattleRoulette btl_roult = ChildRouletteFairy.GetComponent<BattleRoulette>();
		// Limited battles disable the fairy coin button.
		if(BattleManager.IsLimitedBattle()){
			btl_roult.SetDisableFairyCoinButton();
		}
	
		int free_coin    = PlayDataManager.PlayerData.FairyCoinInfo.free;
		int charge_coin  = PlayDataManager.PlayerData.FairyCoinInfo.charge;
		int premium_coin = PlayDataManager.PlayerData.FairyCoinInfo.premium;
		
		// The first callback stores the result type and end flag. The second maps the coin count
		// (3 to pattern 2, 5 to pattern 3, anything else to 1) and writes it into the cookie or
		// normal result.
		btl_roult.StartRoulette(rult_component[pattern],
			(int x, bool y) => { rlt_type = x; is_end = y; },
			stop_block_type,
			(int _coin_num) => {
			
				coin_num = _coin_num;
				coin_pattern = 1;
				if (coin_num == 3)
				{
					coin_pattern = 2;
				}
				else if (coin_num == 5)
				{
					coin_pattern = 3;
				}
				if(is_cookie)
				{
					result.roulette_cookie.coin_pattern = coin_pattern;
				}
				else
				{
					result.roulette_normal.coin_pattern = coin_pattern;
				}
				// フェアリーコインの情報をバトルセーブ用に保存する.
				BattleManager.SetRouletteCoinNum(coin_num);
				// For example, 5 coins give coin_pattern 3, so the saved state is
				// roulette_info.pattern[3] cast to SaveRouletteType.
				BattleManager.SetRouletteState((BattleManager.SaveRouletteType)(roulette_info.pattern[coin_pattern]), -1);			
				
				// The count is saved and also feeds the is_cookie test on the next roulette.
				++m_count_set_fairy_roulette;
				
				BattleManager.SetRouletteNum(m_count_set_fairy_roulette);
			});
		
		// Waits until the roulette reports its end.
		while (is_end == false)
		{
			yield return null;
		}
		IsRunningExcludeMenu = false;

		// Removes the last medal set on the target that triggered the roulette.
		_trg.CancelLastSetMedal();

		ChildRouletteFairy.SetActive(false);
		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.BattleManuMainPanel);

		// Reports the final result type and then hands it to the caller's callback.
		BattleManager.AddEventFairyRoulette(true, rlt_type);
		// コールバック
		_dlg(rlt_type);
	}

	public void SetStateDropFever()
	{
		// While set, AddFeverGaugePoint adds nothing.
		IsDropFever = true;

	}

	public void ResetStateDropFever()
	{
		IsDropFever = false;
	}

	public IEnumerator PlaySteal(BattleChara _chara, uint _item_id)
	{
		// Without a steal window nothing runs, and IsPlaySteal is left unchanged.
		if (StealWindow == null)
			yield break;

		StealWindow.gameObject.SetActive(true);

		// The obtain telop is shown only when SetOtainItem reports true.
		if (SetOtainItem(_item_id, 1) == true)
			ShowObtainTelop(0.5f);

		// Waits for the window to finish opening at the character's waist before re-enabling the
		// menu and automatic move and command.
		yield return StartCoroutine(StealWindow.OpenWindow(_chara.WaistTransform.position, _item_id, GetComponent<NGUIUtilScalableUIRoot>()));

		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenu);
		BattleManager.SetAutoEnableMoveAndCommand(true);

		StealWindow.gameObject.SetActive(false);

		IsPlaySteal = false;
	}

	public void OpenPanel( bool is_no_anime = false )
	{
		// Opens only from the Closed state; calls in any other state are ignored.
		if(m_open_state != OpenState.Closed){
			return;
		}
		
		ChildPanel.SetActive( true );
		
		if (FeverSpriteBGCober != null)
		{
			FeverSpriteBGCober.alpha = 0f;
		}
		
		MenuStateCtrl.SetMenuStateShowAndEnable(MenuStateCtrl.MenuMask.BattleMenuAll);

		// A grand boss phase above zero resets the menu for that phase before the panel moves.
		if(BattleManager.GetGrandBossPhase() > 0){
			PhaseResetMenu();
		}
		
		// Without animation the panel jumps to the origin and becomes Opened at once.
		if( is_no_anime ){
			m_open_state = OpenState.Opened;
			ChildPanel.transform.localPosition = new Vector3(0f,0f,0f);
			return ;
		}
		
		// Opening lasts until the 0.3-second ease-in tween from the current position to the origin
		// finishes.
		m_open_state = OpenState.Opening;
		TweenPosition tp =  GameManager.AddComponentNoDuplication<TweenPosition>( ChildPanel );

		tp.method = UITweener.Method.EaseIn;
		tp.style  = UITweener.Style.Once;
		tp.delay  = 0.0f;
		tp.from   = ChildPanel.transform.localPosition;
		tp.to     = new Vector3(0f,0f,0f);
		tp.duration = is_no_anime ? 0.0f : 0.3f;
		tp.Reset();
		tp.enabled  = true;
		tp.onFinished = (x)=>
		{
			m_open_state = OpenState.Opened;
		};
	}
	
	public void ClosePanel( bool is_no_anime = false , bool is_hide_all  = false)
	{
        // Closes only from the Opened state.
        if( m_open_state != OpenState.Opened){
            return ;
        }

		
        MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.BattleMenuAll);			
		if( is_no_anime ){
			ChildPanel.SetActive( false );
		}
		
		// With is_hide_all, running tasks are aborted at once instead of only when the slide ends.
		if(is_hide_all){
			m_coroutine.AbortAll();
		}
		
		if( is_no_anime ){
            m_open_state = OpenState.Closed;
			// The hidden y is -256-16 = -272 normally, or -256-172-16 = -444 when is_hide_all is
			// set.
			ChildPanel.transform.localPosition = new Vector3( 0f,-256f-(!is_hide_all ? 0f : 172f)-16f,0f );
			return ;
		}
		
		// Closing lasts until the 0.3-second slide finishes.
		m_open_state = OpenState.Closing;
		
		TweenPosition tp =  GameManager.AddComponentNoDuplication<TweenPosition>( ChildPanel );

		tp.method = UITweener.Method.EaseIn;
		tp.style  = UITweener.Style.Once;
		tp.delay  = 0.0f;
		tp.from   = ChildPanel.transform.localPosition;
		tp.to     = new Vector3( 0f,-256f-(!is_hide_all ? 0f : 172f)-16f,0f );
		tp.duration = is_no_anime ? 0.0f : 0.3f;
		tp.Reset();
		tp.enabled  = true;
		tp.onFinished = (x)=>
		{
            m_open_state = OpenState.Closed;
            ChildPanel.SetActive( false );
            // Every animated close aborts all tasks when it finishes, whether or not is_hide_all
            // was set.
            m_coroutine.AbortAll();
		};
	}

    public void  WaitPanelEvent( bool b_wait )
    {
        m_is_wait_event = b_wait;
    }


}
