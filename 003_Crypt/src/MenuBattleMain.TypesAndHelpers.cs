/*
 * Holds the battle menu's enums, small structs and helpers for the player-status item panel, medal
 * attachment, telop animations and character resume. ShowMenuPlayerStatus opens the item panel and
 * runs one pass per frame, highlighting the players an item would target. It stops when
 * wait_select_item becomes true or the battle state ends the loop. FlyMedalItemBefore and
 * ItemUsedLost set that flag, and the skill helpers set wait_select_skill the same way. Telop
 * helpers chain tweens through OnCompeteFunc callbacks, and the resume helpers clear a character's
 * mode and queue an event command through BattleManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// バトルメニュー
/// </summary>
public partial class MenuBattleMain : MonoBehaviour
{
	// 列挙

	/// <summary>
	/// プレイヤー
	/// </summary>
	public enum BATTLE_PLATFORM
	{
		/// <summary>
		/// SmartPhone is pinned to 0 and the rest follow in declared order, so any stored integer
		/// value depends on this order.
		/// </summary>
		SmartPhone = 0,
		PS4,
		WiiU,
		XBoxOne,
		PSVita,
	}

	/// <summary>
	/// コマンド メダル
	/// </summary>
	public enum CmndMedal
	{
		/// <summary>
		/// Attack is 0 and the others count up in order; the medal helpers here only ever pass
		/// Attack.
		/// </summary>
		Attack = 0,
		Heal,
		Skill,
		Special,
		Fairy,
		Combo,
		FeverAttack,
		GuardBreak,
	}

	/// <summary>
	/// 時間制限ターゲットの種類(バトルセーブの [TimeLimitType])
	/// </summary>
	private static class LIMIT_TYPE
	{
		public const int ATTACK = 0;			// 時間内に攻撃
		public const int PROHIBITATTACK = 1;	// 時間内は攻撃禁止
	}

	/// <summary>
	/// MenuOpenState
	/// </summary>
	private enum OpenState
	{
		Closed,
		Opening,
		Opened,
		Closing,
	}


	// クラス、構造体

	/// <summary>
	/// メダル飛ばし
	/// </summary>
	private struct FlyToTargetMedalInfo
	{
		public uint hdl;	// メダル飛ばし演出用ハンドル
		public CmndMedal MedalType;
	}


	/// <summary>
	/// アイテム選択
	/// </summary>
	private struct ItemPriorityCheck
	{
		public int item_id;		// 選択されたアイテムID
		public bool need_blink;	// blink実行
		/// <summary>
		/// Player slot indices compared against 0..PlayerCount-1; it must be non-null whenever
		/// item_id &gt; 0 and need_blink are set, because the wait loop iterates it then.
		/// </summary>
		public List<int> players_idx;	// blink対象プレイヤー
	}

	// デリゲート

	//		ゲームフローコルーチン起動
	// (_prm, _dlg)：選択時のコールバック関数(callback)とパラメータ(IMenuManager.ModeSelectParam)

	private delegate void MenuActionSelectDelegate(int _sel, bool _end);

	/// <summary>
	/// モードセレクトアクションのデリゲート
	/// </summary>
	private delegate IEnumerator MenuActionDelegater(MenuActionSelectParam _prm, MenuActionSelectDelegate _dlg);


	// 構造体

	/// <summary>
	/// メダル生成情報
	/// </summary>
	private struct DrawNextMedalInfo
	{
		public int	DrawingMedalNext;
		public float	DrawingMedalNextTime;
	}

	private struct MenuActionSelectParam
	{
		public int	 medal_num;
		public bool	 chara_slot_show_all;
		public bool  is_skill_panel;
		public bool  is_show_num;
		public MenuActionSelectItemParam[]	item_list;
	}
	private struct MenuActionSelectItemParam
	{
		public int remain_num;
		public string parts_name;
		public string parts_desc;
	}


	/// <summary>
	/// プレイヤステータスのメニュー表示
	/// </summary>
	/// <returns></returns>
	private IEnumerator ShowMenuPlayerStatus()
	{
		// If there is no attacker data or any bit of mask 6 is set in SteffFlag, the coroutine
		// ends before touching any panel state.
		byte PlayerID = BattleManager.GetAttackerCharaID();
		BattleCharaData data = BattleManager.GetBattleData(PlayerID);
		if (data == null || (data.SteffFlag & 6UL) > 0UL)
		{
			yield break;
		}

		// AlphaClip, the active item panel and the disabled menu state all stay in effect while
		// the menu is open and are undone in the last lines of this method.
		m_PanelCmnd.clipping = UIDrawCall.Clipping.AlphaClip;
		m_PanelItem.gameObject.SetActive(true);
		MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleManuMainPanel);

		m_MedalTableItem.ResetBeforeShow();
		m_IsShowTargetPlayer = true;
		ResetPlayerTargetAttention();
		m_MedalTableCmnd.ResetMedalPosForChangePanel();

		List<MenuBattleMedalTarget> _PlayerList = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Player);
		// The target list is indexed up to PlayerCount, so it must hold at least that many
		// entries.
		for (int j = 0; j < m_menu_playerstatus.PlayerCount; j++)
		{
			MenuBattleMedalTarget trg = _PlayerList[j];
			trg.ResetShowAttention();
		}

		// The completion callback drops the counter to 0, so the wait below resumes on the first
		// frame after the opening tween finishes.
		int run_anime_cnt = 1;
		MenuCommonAnimation _animeOpen = m_PanelItem.gameObject.GetComponent<MenuCommonAnimation>();
		_animeOpen.PlayListIndex = 0;
		_animeOpen.OnCompeteFunc = () => { run_anime_cnt--; };
		_animeOpen.RunTween();

		while (0 < run_anime_cnt)
		{
			yield return null;
		}

		// Example: the background lands at (0, 876, -90), 10 above and 10 in front of the movie at
		// (0, 866, -100).
		Vector3 POS_PLAER_MSG_BASE = new Vector3(0, 866, -100);
		AnimeThrowMedalBG.transform.localPosition = POS_PLAER_MSG_BASE + new Vector3(0, 10, 10);
		AnimeThrowMedalBG.gameObject.SetActive(true);
		MenuCommonAnimation _anime = AnimeThrowMedalBG.gameObject.GetComponent<MenuCommonAnimation>();
		_anime.PlayListIndex = 0;
		_anime.RunTween();

		if (MovieUseItem != null)
		{
			// The movie texture is created once and kept in the field, so later openings reuse it.
			if (MovieTexUseItem == null)
			{
				MovieTexUseItem = MovieManager.CreateRequestUITexture(MovieUseItem, ChildExtraPanel, MovieManager.SCALE.SCREEN_SIZE, MovieManager.DIR.DOWN);
				MovieTexUseItem.pivot = UIWidget.Pivot.TopLeft;
				MovieTexUseItem.depth = 80;    // 手持ちメダルの前面・アイコンの背面
				MovieTexUseItem.transform.localPosition = POS_PLAER_MSG_BASE;

			}
			if (MovieTexUseItem != null && MovieUseItem != null)
			{
				MovieTexUseItem.gameObject.SetActive(true);
				// Starting at alpha 0 and then copying the background's alpha each frame makes the
				// movie fade in with the background tween.
				MovieTexUseItem.alpha = 0.0f;
				MovieUseItem.Play();

			}

		}

		// Besides an item choice, the loop also ends on a menu retry, fever mode, the attacker's
		// death, or no active characters.
		wait_select_item = false;
		while (wait_select_item == false
			&& !m_RunningMenuRetry
			&& (!IsFeverMode)
			&& (data != null && !(data.isDeath))
			&& BattleManager.GetActiveCharaNum(false) > 0
		)
		{
			if (MovieTexUseItem != null)
			{
				MovieTexUseItem.alpha = AnimeThrowMedalBG.alpha;
			}
			// Reset every frame; when several indices are chosen the last one wins, e.g.
			// players_idx {0, 2} leaves 2.
			m_SelectMenuItemAttensionPlayer = -1;
			ItemPriorityCheck _IPC = CheckUsingItemPriority();
			if (_IPC.item_id > 0 && _IPC.need_blink)
			{
				bool bItemTarget = m_MedalTableItem.SetAttentionItem(_IPC.item_id);
				if (bItemTarget)
				{
					_PlayerList = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Player);
					for (int n = 0; n < m_menu_playerstatus.PlayerCount; n++)
					{
						bool isChoice = false;
						foreach (int x in _IPC.players_idx)
						{
							if (x == n)
							{
								isChoice = true;
								break;
							}
						}

						MenuBattleMedalTarget trg = _PlayerList[n];
						trg.SwitchShowAttention(isChoice);
						if (isChoice)
						{
							m_SelectMenuItemAttensionPlayer = n;
						}
					}
				}
			}
			else
			{
				// No item needing a blink this frame, so item and player highlights are cleared.
				m_MedalTableItem.EndAttentionAnime();
				ResetPlayerTargetAttention();
			}

			//スキル、アイテムイメージ動画再生
			if (MovieUseItem != null && !MovieUseItem.IsPlaying())
			{
				// Restarting whenever playback stops keeps the movie looping while the panel is
				// open.
				MovieUseItem.Play();
			}
			yield return null;
		}

		if (MovieTexUseItem != null && MovieUseItem != null)
		{
			MovieUseItem.Stop();
			MovieTexUseItem.gameObject.SetActive(false);
		}

		// List index 1 plays the background's closing tween; it is not waited on.
		_anime.PlayListIndex = 1;
		_anime.RunTween();

		// 演出中はメダル接続ラインを提示させない
		List<MenuBattleMedalTarget> _PlayerList2 = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Player);
		for (int j = 0; j < m_menu_playerstatus.PlayerCount; j++)
		{
			MenuBattleMedalTarget trg = _PlayerList2[j];
			trg.SwitchShowAttention(false);
		}

		ResetPlayerTargetAttention();

		m_IsShowTargetPlayer = false;
		m_MedalTableItem.ResetInitialPosition();

		// The same counter pattern now waits for the item panel's closing tween.
		run_anime_cnt = 1;
		_animeOpen.PlayListIndex = 1;
		_animeOpen.OnCompeteFunc = () => { run_anime_cnt--; };
		_animeOpen.RunTween();

		while (0 < run_anime_cnt)
		{
			yield return null;
		}

		// Once the close has finished, everything changed on opening is restored.
		AnimeThrowMedalBG.gameObject.SetActive(false);
		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.BattleManuMainPanel);
		m_PanelCmnd.clipping = UIDrawCall.Clipping.None;
		m_PanelItem.gameObject.SetActive(false);
		m_SelectMenuItemAttensionPlayer = -1;
	}

	/// <summary>
	/// スキルを選択した際のメダルを飛ばす処理
	/// </summary>
	private void FlyMedalSkillBefore(CoroutineTask _task, MenuBattleMedalTarget trg, MenuBattleSkillSelect.SkillInfo skill_info)
	{
		if (trg == null)
		{
			// A null target does nothing, so wait_select_skill stays unchanged.
			return;
		}

		//メダルのスプライト保存
		UISprite _sprite_atlas = skill_info.sprite;
		if (_sprite_atlas != null)
		{
			// With no sprite the medal is not set, but the effect, sound and node change still
			// run.
			trg.SetMedal(_sprite_atlas.atlas, _sprite_atlas.spriteName, CmndMedal.Attack);
		}

		//再利用エフェクト
		PlayEffectAttachMedal(trg.gameObject, Vector3.zero, null);
		SoundManager.Play(SND_TYP.SE, MenuBattleSoundDefine.MEDAL_IN, 1.0f, 0, 0);

		//消滅ノードに上げる。
		trg.VanishingNode(false);
		// Sets the skill wait flag, as SkillAfter also does.
		wait_select_skill = true;

		if (trg.IsTimeLimitProhibitAttack)
		{
			// A target under the prohibit-attack time limit reports that it was attacked.
			EventCallbackAttackProhibitAttack(trg.TargetID);	// 禁止行動の攻撃を行った
		}
	}

	/// <summary>
	/// スキルを選択した際に色々後処理を行う。
	/// </summary>
	private void SkillAfter(MenuBattleMedalTarget trg)
	{
		// Clears the icon flight flag and marks the skill as chosen.
		is_fly_skill_icon = false;
		wait_select_skill = true;

		//消滅ノードに上げる。
		trg.VanishingNode(false);

		//発射装置を消滅させる
		foreach (Transform n in m_lineParent.GetComponentsInChildren<Transform>())
		{
			// GetComponentsInChildren also returns m_lineParent itself, so it is destroyed too if
			// it is named "Line".
			if (n.gameObject.name == "Line")
			{
				UnityEngine.Object.Destroy(n.gameObject);
			}
		}
	}

	/// <summary>
	/// アイテムを選択した際のメダルを飛ばす処理②
	/// </summary>
	private void FlyMedalItemBefore(CoroutineTask _task, MenuBattleItemSelect.ItemInfo item_info, GDSBtlCmd.TARGET trg_cmd, List<MenuBattleMedalTarget> player_list, MenuBattleMedalTarget trg)
	{
		//メダルのスプライト保存
		UISprite _sprite_atlas = item_info.sprite;

		// A null sprite skips every medal, effect and sound, but the flags below are still set, so
		// the status menu loop still ends.
		if (_sprite_atlas != null)
		{
			// With target PARTY_ALL, every living player target gets the medal, the effect and the node
			// change, and the sound is played only once. Otherwise only trg is handled, and trg
			// must not be null.
			if (trg_cmd == GDSBtlCmd.TARGET.PARTY_ALL)
			{
				foreach (MenuBattleMedalTarget _trg in player_list)
				{
					if (_trg.IsAlive == false)
					{
						continue;
					}
					_trg.SetMedal(_sprite_atlas.atlas, _sprite_atlas.spriteName, CmndMedal.Attack);

					//プレイヤーターゲットにメダルを入れてエフェクト表示
					PlayEffectAttachMedal(_trg.gameObject, Vector3.zero, null);
					_trg.VanishingNode(false);
				}
				//再利用エフェクト
				SoundManager.Play(SND_TYP.SE, MenuBattleSoundDefine.MEDAL_IN, 1.0f, 0, 0);
			}
			else
			{
				trg.SetMedal(_sprite_atlas.atlas, _sprite_atlas.spriteName, CmndMedal.Attack);

				//プレイヤーターゲットにメダルを入れてエフェクト表示
				PlayEffectAttachMedal(trg.gameObject, Vector3.zero, null);

				//再利用エフェクト
				SoundManager.Play(SND_TYP.SE, MenuBattleSoundDefine.MEDAL_IN, 1.0f, 0, 0);

				//消滅ノードに上げる。
				trg.VanishingNode(false);
			}
		}
		// This flag ends the wait loop in ShowMenuPlayerStatus.
		wait_select_item = true;
		m_IsFlyHealIcon = false;
	}

	/// <summary>
	/// なにかを使用してアイテムが消滅した時に色々後処理を行う
	/// </summary>
	private void ItemUsedLost(MenuBattleMedalTarget trg)
	{
		// Same flag changes as after an item flight, without a medal; trg must not be null.
		wait_select_item = true;
		m_IsFlyHealIcon = false;
		trg.VanishingNode(false);
	}

	/// <summary>
	/// テロップ削除
	/// </summary>
	private void DestroyTelop(GameObject telop)
	{
		UnityEngine.Object.Destroy(telop);
	}

	/// <summary>
	/// 討伐対象出現演出
	/// </summary>
	private void StartTelopHuntTarget(MenuCommonAnimation _anime, GameObject telop, uint _progress_num, uint _target_num, BattleCharaData _chara_data, Vector3 pos, System.Action _end_action = null)
	{
		// The telop's closing tween starts after a 1 second delay; the callback below runs when it
		// completes.
		_anime.PlayListIndex = 1;
		_anime.Delay = 1.0f;
		_anime.RunTween();

		_anime.OnCompeteFunc = () =>
		{
			// Example: progress 3 of 3 on a lucky monster gives two lines, the rate text formatted
			// with 2 and then the clear text; 2 of 3 on a lucky monster gives only the rate line.
			if ( _progress_num == _target_num || _chara_data.isLuckyMonter == true )
			{
				// When neither case holds, no clear telop is made and _end_action is never called.
				GameObject telop_clear = CreateHuntTelop(pos);
				UILabelGradation _label = telop_clear.GetComponentInChildren<UILabelGradation>();
				if (_label != null)
				{
					string st = string.Empty;
					if( _progress_num == _target_num && _chara_data.isLuckyMonter == true )
					{
						st += string.Format( GameDataManager.SystemText.SearchTextString("battle_telop_exp_rate"), 2 ) + "\n";
						st += GameDataManager.SystemText.SearchTextString("battle_telop_hunt_target_clear");
					}
					else if( _progress_num == _target_num )
					{
						st += GameDataManager.SystemText.SearchTextString("battle_telop_hunt_target_clear");
					}
					else if( _chara_data.isLuckyMonter == true )
					{
						st += string.Format( GameDataManager.SystemText.SearchTextString("battle_telop_exp_rate"), 2 );
					}

					_label.text = st;
				}

				MenuCommonAnimation anime_clear = telop_clear.GetComponent<MenuCommonAnimation>();
				if( anime_clear != null )
				{
					anime_clear.RunTween();
					// Chain: the opening tween plays, then the closing tween with no delay, then
					// the clear telop is destroyed and _end_action runs.
					anime_clear.OnCompeteFunc = () => 
					{
						anime_clear.PlayListIndex = 1;
						anime_clear.Delay = 0.0f;
						anime_clear.RunTween();
						anime_clear.OnCompeteFunc = () => 
						{
							UnityEngine.Object.Destroy(telop_clear);
							if( _end_action != null )
							{
								_end_action();
							}
						};
					};
				}
			}
			// The first telop is destroyed as soon as its tween completes, whether or not a clear
			// telop was made.
			UnityEngine.Object.Destroy(telop);
		};
	}

	/// <summary>
	/// 討伐対象出現演出
	/// </summary>
	private void StartTelopHuntTarget(MenuCommonAnimation _anime, GameObject telop, System.Action _end_action = null)
	{
		// This overload always destroys the telop and then calls _end_action when the tween
		// completes, with no delay.
		_anime.PlayListIndex = 1;
		_anime.Delay = 0.0f;
		_anime.RunTween();

		_anime.OnCompeteFunc = () => 
		{
			UnityEngine.Object.Destroy(telop);
			if( _end_action != null )
			{
				_end_action();
			}
		};
	}

	/// <summary>
	/// 自動復帰発動
	/// </summary>
	private void StartAutoRecoverEffect(byte charaId, BattleCharaData data)
	{
		BattleChara chara = BattleManager.GetBattleChara(charaId);
		data.ClearGuardMode( false );
		// Zeroing nextActTime lets the queued guard-end command run without waiting for a charge;
		// hdlTask keeps the command's handle.
		data.nextActTime = 0.0f;
		data.hdlTask = BattleManager.AddEventCommand(data.charaId, data.GetRunGuardEndCommand(), 0, false);

		//キャラ側で待機を行わせる。
		chara.IsReserveGuardEndCommand = true;
		//手番終了の情報は明示的に終了させる必要無し
	}
	private void StartProhibitAttackResume(BattleCharaData data)
	{
		// 解除
		data.ClearProhibitAttackMode(true);
	}
	private void EndProhibitAttackResume(BattleCharaData data, BattleResumeData.TimelimitTargetInfo timeLimInfo)
	{
		{// 解除時！
			// 解除
			data.ClearProhibitAttackMode(false);
			data.nextActTime = 0.0f;

			// 再利用の解除SE
			SoundManager.Play(SND_TYP.SE, SNDID_TARGETMEDAL_TIMEUP, 1.0f, 0, 0);

			// チャージを待たずに攻撃させる。	// 攻撃演出がSTEFF_CHG中だったので、そこを抜けるために入れた
			uint uiEndHash = timeLimInfo.endCmdId;
			// The command is looked up only to read IsDanger for the queued end command.
			GDSBtlCmd.Data _cmd = GameDataManager.BattleCommand.SearchBtlCmdData(uiEndHash);
			data.hdlTask = BattleManager.AddEventCommand(data.charaId, uiEndHash, 0, _cmd.IsDanger());
			//ガード中じゃなければここで入力をする。ガード時はガードの解除を待つ必要が有る
			//ガードはアイテム使用後すぐ解除されるので、待たない。
			if( ( data.SteffFlag & 6UL ) == 0UL )
			{
				BattleChara _btl_chara = BattleManager.GetBattleChara( data.charaId );
				// Set only when no bit of mask 6 is set in SteffFlag.
				_btl_chara.IsReserveGuardEndCommand = true;
				//CharaResume機能を使用した復帰の手番はCharaResume終了後行われる為、
				//キャラが待機していると、複数手番入力の原因につながるので
				//キャラに条件フラグを入れといて、入力条件になったら待機するようにした
			}
		}
	}
	private void StartTimeLimitAttackResume(BattleCharaData data, BattleResumeData.TimelimitTargetInfo timeLimInfo, GDSBtlCmd.Data cmdData)
	{
		{//タイムオーバー
		 // タイムオーバー時

			data.ClearTimeLimitAttackMode(false);
			data.nextActTime = 0.0f;

			// チャージを待たずに攻撃させる。	// 攻撃演出がSTEFF_CHG中だったので、そこを抜けるために入れた
			uint time_over_atk = timeLimInfo.endCmdId;
			data.hdlTask = BattleManager.AddEventCommand(data.charaId, time_over_atk, 0, cmdData.IsDanger());
			BattleChara _btl_chara = BattleManager.GetBattleChara( data.charaId );
			_btl_chara.IsResereveWaitEndCommand = true;
			//CharaResume機能を使用した復帰の手番はCharaResume終了後行われる為、
			//キャラが待機していると、複数手番入力の原因につながるので
			//キャラに条件フラグを入れといて、入力条件になったら待機するようにした
		}
	}
}
