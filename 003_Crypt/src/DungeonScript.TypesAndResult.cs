/*
 * Holds the nested data types and coroutines that the dungeon menu uses to stage scene changes,
 * results and course screens. ChangeSceneParam carries the settings for a scene change, and its
 * SetEncountInfoFromResponse turns a battle-encounter response into enemy, drop, boost, roulette
 * and bonus-drop data for BattleManager. The coroutines run the result screen, the route lottery,
 * the entry sequence and course icon updates, and they share m_dug_state, m_coroutiner and the
 * rank panel alpha. The IsEncount* and IsPick* predicates match the Func<GameObject, bool>
 * signature that EncountEvent stores. SendRequestBattleInfo picks an encounter request type from
 * the current point and course, and it stores the reply in BattleInfo.
 */
using System;
using System.Collections;
using UnityEngine;

// ダンジョン
public partial class DungeonScript : MenuManagerBase
{
	// ボス戦出撃前イベントとしてだします
	private class PreBossBattleEventInfo
	{
		/// <summary>
		/// Defaults to an empty string, not null.
		/// </summary>
		public string event_id = string.Empty;
	}

	// Waitのワンライナー
	private IEnumerator Wait(float _wait_time){ yield return new WaitForSeconds(_wait_time);}

	// 経過時間を渡すタイプのWait
	private IEnumerator WaitSec(float _sec, Func<bool> _skip_func=null, Action _onAbort=null ){
		// Runs Common.Enumerator.Wait as a child of m_coroutiner, passing the skip predicate and
		// abort callback through, and returns whatever StartChild returns so the caller can yield
		// on it.
		return m_coroutiner.StartChild( Common.Enumerator.Wait( _sec, _skip_func ), _onAbort  );
	}

	/// <summary>
	/// Settings for a scene change; need_encount_in_event starts true while every other flag starts
	/// false.
	/// </summary>
	public class ChangeSceneParam
	{
		public int next_scene = 0;						// 遷移先のシーン
		public int picking_type = 0;
		public uint picking_lv = 0;
		public	string main_map_id = string.Empty;
		public string pre_boss_btl_evt_id = string.Empty;
		public bool need_encount_in_event = true;
		public	ulong				encount_id = 0;
		public	bool				is_reset_haunt = false;
		public	bool				is_boss_eocount = false;
		public	bool				is_gold_root = false;
		public	bool				is_mimic = false;
		public	bool				is_event_boss_battle = false;
		public	Action		action = null;

		/// <summary>
		/// One-based: 0 means no enemy in ecount_enemys carries the drop item, and N means
		/// ecount_enemys[N-1].
		/// </summary>
		public int drop_item_enemy_idx = 0;				// EOカウント敵のドロップアイテム持ち敵Idx
		public BattleManager.SetupParam.ENC_ENEMY_INFO[] ecount_enemys = null;
		public BattleManager.SetupParam.ENC_DROP_ITEM_INFO[] ecount_items = null;
		public BattleManager.SetupParam.ENC_TUDURA_ITEM_INFO ecount_tudura_item = null;
		public BattleManager.SetupParam.ENC_BOOST_MULTI_INFO ecount_boosts = null;
		public BattleManager.SetupParam.ENC_ROULETTE_INFO ecount_fairy_roulette;
		public BattleManager.BonusDropItem ecount_bonus_drop = null;
		// 遭遇情報セット用
		public void SetEncountInfoFromResponse( Net.BattleEncounterStoredAction.ResponseParam_battle_info _info )
		{
			// On a null or failed response nothing is written, so values from an earlier call stay
			// in place.
			if( _info == null || _info.is_ok == false )
				return;

			// 敵情報 ---------------------------------------------------------------------------
			if( _info.battle_encounter_info.enemy_group != null )
			{
				// An unknown pattern gives -1 and ends the method here, which also leaves the
				// boosts, drops, roulette, bonus drop and LuckyPower untouched.
				int iPatten = _info.battle_encounter_info.enemy_pattern.group_pattern;
				int idx = Net.ApiCommonData.GetEnemyGroupPatternIndex( iPatten );
				if( idx == -1 )
					return;

				// The table row's length is the enemy count, and each row entry indexes into
				// enemy_group.
				int num = Net.ApiCommonData.EnemyGroupPatternTable[idx].Length;
				// Reset so that only the first matching slot is recorded by the check below.
				drop_item_enemy_idx = 0;	
				ecount_enemys = new BattleManager.SetupParam.ENC_ENEMY_INFO[num];
				for( int i = 0; i < num; ++i )
				{
					ecount_enemys[i] = new BattleManager.SetupParam.ENC_ENEMY_INFO();
					int idx_temp = Net.ApiCommonData.EnemyGroupPatternTable[idx][i];

					// item_drop is compared one-based against the table entry. For example,
					// item_drop 3 with row {0,2,2} gives idx_temp 2 at i=1, so drop_item_enemy_idx
					// becomes 2; i=2 also matches, but the 0 >= check now fails.
					if( ( ( _info.battle_encounter_info.enemy_pattern.item_drop - 1 ) == idx_temp ) && ( 0 >= drop_item_enemy_idx ) )
					{
						drop_item_enemy_idx = i + 1;
						print($"[Enemy Idx]{idx_temp}" + $":[DropItem Idx]{drop_item_enemy_idx}");
					}

					// enemy_group is indexed by the table value, not by i, so one group entry
					// fills several slots when a row repeats a value.
					ecount_enemys[i].enemy_param_id = _info.battle_encounter_info.enemy_group[idx_temp].enemy_cd;
					ecount_enemys[i].lv			  = _info.battle_encounter_info.enemy_group[idx_temp].lv;

				}
			}

			// Rebuilt on every successful response, even when enemy_group is null.
			ecount_boosts = new BattleManager.SetupParam.ENC_BOOST_MULTI_INFO();
			ecount_boosts.exp = _info.battle_encounter_info.boost_multiply.exp;
			ecount_boosts.item = _info.battle_encounter_info.boost_multiply.item;
			ecount_boosts.gold = _info.battle_encounter_info.boost_multiply.gold;

			// ドロップ情報 ---------------------------------------------------------------------
			ecount_items = new BattleManager.SetupParam.ENC_DROP_ITEM_INFO[3];
			// The three drop slots have a fixed order: 0 is s_rare_lot, 1 is rare_lot and 2 is
			// normal_lot.
			ecount_items[0] = new BattleManager.SetupParam.ENC_DROP_ITEM_INFO();
			ecount_items[0].lot_set_no	= _info.battle_encounter_info.drop_lotset.s_rare_lot.lotset;	// ドロップアイテム抽選セット番号10件リスト 
			ecount_items[0].kind		= _info.battle_encounter_info.drop_lotset.s_rare_lot.kind;		// ドロップアイテム抽選種別 

			ecount_items[1] = new BattleManager.SetupParam.ENC_DROP_ITEM_INFO();
			ecount_items[1].lot_set_no	= _info.battle_encounter_info.drop_lotset.rare_lot.lotset;		// ドロップアイテム抽選セット番号10件リスト 
			ecount_items[1].kind		= _info.battle_encounter_info.drop_lotset.rare_lot.kind;		// ドロップアイテム抽選種別 

			ecount_items[2] = new BattleManager.SetupParam.ENC_DROP_ITEM_INFO();
			ecount_items[2].lot_set_no	= _info.battle_encounter_info.drop_lotset.normal_lot.lotset;
			ecount_items[2].kind		= _info.battle_encounter_info.drop_lotset.normal_lot.kind;


			// Only one tsudura entry is carried, holding an item code and a count.
			ecount_tudura_item		= new BattleManager.SetupParam.ENC_TUDURA_ITEM_INFO();
			ecount_tudura_item.item_id	= _info.battle_encounter_info.drop_lotset.tsudura_log.drop_item_cd;	// ドロップアイテムコード
			ecount_tudura_item.num		= _info.battle_encounter_info.drop_lotset.tsudura_log.num;			// ドロップアイテム獲得数


			// フェアリールーレット----------------------------------------------------------------
			ecount_fairy_roulette.normal.pattern = new Crypt.cArray<Crypt.cint, int>( _info.battle_encounter_info.faily_roulette.normal.pattern );
			// Each row of the jagged array is wrapped in its own cArray. When drop_fever is null,
			// normal.drop_fever is not reassigned and keeps its prior value.
			int[][] n_drop = _info.battle_encounter_info.faily_roulette.normal.drop_fever;
			if( n_drop != null )
			{
				ecount_fairy_roulette.normal.drop_fever = new Crypt.cArray<Crypt.cint, int>[n_drop.Length];
				for( int i = 0; i < n_drop.Length; ++i )
				{
					ecount_fairy_roulette.normal.drop_fever[i] = new Crypt.cArray<Crypt.cint, int>(n_drop[i]);
				}
			}

			// Cleared first, so a response without a fortune-cookie pattern leaves it null;
			// cookie.drop_fever is only assigned when both pattern and drop_fever exist.
			ecount_fairy_roulette.cookie.pattern = null;
			if( _info.battle_encounter_info.faily_roulette.fortune_cookie.pattern != null )
			{
				ecount_fairy_roulette.cookie.pattern = new Crypt.cArray<Crypt.cint, int>( _info.battle_encounter_info.faily_roulette.fortune_cookie.pattern );
				if( _info.battle_encounter_info.faily_roulette.fortune_cookie.drop_fever != null )
				{
					var tmp = new Crypt.cArray<Crypt.cint, int>[_info.battle_encounter_info.faily_roulette.fortune_cookie.drop_fever.Length];
					for( int i = 0; i < _info.battle_encounter_info.faily_roulette.fortune_cookie.drop_fever.Length; ++i )
					{
						tmp[i] = new Crypt.cArray<Crypt.cint, int>(_info.battle_encounter_info.faily_roulette.fortune_cookie.drop_fever[i]);
					}
					ecount_fairy_roulette.cookie.drop_fever = tmp;
				}
			}

			// ボーナスドロップ情報
			if(
				( _info.battle_encounter_info.dungeon_rank_reward.item_id != 0 ) ||
				( _info.battle_encounter_info.dungeon_route_reward.item_id != 0 )
			)
			{
				// Created only when at least one reward has a nonzero item_id; otherwise
				// ecount_bonus_drop keeps its prior value, which is null by default.
				ecount_bonus_drop = new BattleManager.BonusDropItem();

				if( _info.battle_encounter_info.dungeon_route_reward.item_id != 0 )
				{
					ecount_bonus_drop.CourceClearBonus = new BattleManager.ItemInfo[1];
					ecount_bonus_drop.CourceClearBonus[0].item_id = _info.battle_encounter_info.dungeon_route_reward.item_id;
					ecount_bonus_drop.CourceClearBonus[0].item_num = _info.battle_encounter_info.dungeon_route_reward.num;
				}
				if( _info.battle_encounter_info.dungeon_rank_reward.item_id != 0 )
				{
					ecount_bonus_drop.RankClearBonus = new BattleManager.ItemInfo[1];
					ecount_bonus_drop.RankClearBonus[0].item_id = _info.battle_encounter_info.dungeon_rank_reward.item_id;
					ecount_bonus_drop.RankClearBonus[0].item_num = _info.battle_encounter_info.dungeon_rank_reward.num;
				}
			}

			// Writes straight into shared player data, which is a side effect beyond this object.
			PlayDataManager.PlayerData.LuckyPower	 = _info.battle_encounter_info.force_drop_point;	// ドロップアイテム抽選に使用する運気値
		}
	}

	/// <summary>
	/// UI references and position for one course button. ShowIcon finds it in m_course_table by the
	/// GameObject's name, and CourseLock matches m_id against the current rank's courses.
	/// </summary>
	[Serializable]
	public class CourseInfo
	{
		public byte			m_id					= 0;
		public string		m_name					= string.Empty;
		public Vector2		m_pos					= Vector2.zero;
		public GameObject	m_game_object			= null;
		public MenuCommonButton m_button			= null;
		public BoxCollider	m_collider				= null;
		public UIImageButton m_image_button			= null;
		public UISprite		m_button_sprite			= null;
		public UISprite		m_check					= null;
		public UILabel		m_text_label			= null;
		public UISprite		m_ques_sprite		    = null;
		public bool			m_reserve_show_clear	= false;

		public CourseInfo(byte _id, string _name, Vector2 _pos)
		{
			m_id = _id;
			m_name = _name;
			m_pos = _pos;
		}
	}
	[Serializable]
	public class RankInfo {
		public byte					m_id	= 0;
		public DungeonLankButton	m_btn	= null;
		public DungeonLankButton.Lock m_lock;
	}

	/// <summary>
	/// Shows the dungeon result screen, waits for it to finish, then tears it down and restores the
	/// banner depth, boost preset and camera depth. tmp_depth stays -1 when there is no camera, and
	/// the restore is then skipped.
	/// </summary>
	public IEnumerator PlayDungeonResult()
	{
		Banner.SetDepthLevel(Banner.DepthLevel.Status);
		MenuBoost.SetPreset(MenuBoost.Preset.Dungeon);

		Camera	camera	= m_RouteNameRoot.GetComponentInChildren<Camera>();
		float	tmp_depth	= -1f;
		if(camera){
			tmp_depth	= camera.depth;
			// Raised for the duration of the result screen and restored near the end.
			camera.depth	= 42f;
		}

		// リザルト画面
		MenuResourceManager.LoadResource("DungeonResult");
		// Polls one frame at a time until the resource is loaded.
		while (MenuResourceManager.IsLoadedResource("DungeonResult") == false)
		{	// 読み込み中
			yield return null;
		}
		DungeonResult dungeon_result = MenuResourceManager.CreateGameObject<DungeonResult>("DungeonResult");
		dungeon_result.transform.parent = transform.parent;
		// The loaded resource is released once the instance exists.
		MenuResourceManager.RemoveResource("DungeonResult");

		Common.Utility.SetActive(dungeon_result, true);

		GDDDungeonStatus dug_sts = PlayDataManager.DungeonStatus;

		// 名前
		string dungeonName = string.Empty;
		// Normal dungeons and story haunts take their name from the current map; other haunts use
		// the haunt's own name.
		if (IsNormalDungeon || IsStoryHaunt)
		{
			dungeonName = m_cur_map.GetName();
		}
		else {
			dungeonName = dug_sts.DungeonHaunt.GetName();
		}

		// 現在ランク名
		dungeonName += GameDataManager.SystemText.SearchTextString("dug_menu_result_rank");
		// The rank level number follows the localized rank label.
		dungeonName += m_dug_state.CurrentRank.Lv.ToString();

		dungeon_result.SetDungeonName(dungeonName);

		// 評価
		dungeon_result.SetAssess(DungeonResult.ResultType.ASSESS, 1);

		// クエスト達成数
		dungeon_result.SetNumber(DungeonResult.ResultType.CLEAR, (int)dug_sts.DungeonResult.ClearCnt);
		// 討伐数
		dungeon_result.SetNumber(DungeonResult.ResultType.KILL, (int)dug_sts.DungeonResult.EnemyCnt);
		// ゲームオーバー数
		dungeon_result.SetNumber(DungeonResult.ResultType.LOSE, (int)dug_sts.DungeonResult.GameOverCnt);
		// 経験値
		dungeon_result.SetNumber(DungeonResult.ResultType.EXP, (int)dug_sts.DungeonResult.TotalExp);
		// ゴールド
		dungeon_result.SetNumber(DungeonResult.ResultType.GOLD, (int)dug_sts.DungeonResult.TotalMoney);
		// アイテム取得数
		dungeon_result.SetNumber(DungeonResult.ResultType.ITEM, dug_sts.DungeonResult.NormalItemCnt);
		// 別枠アイテム
		dungeon_result.SetSum(DungeonResult.ResultType.ITEM,	dug_sts.DungeonResult.RareItemCnt);

		// Teardown waits for the result screen's Play coroutine to finish.
		yield return StartCoroutine(dungeon_result.Play());

		// Unity's Destroy takes effect at the end of the frame, so a frame is yielded before the
		// banner and boost settings are restored.
		dungeon_result.SetAlpha(0f);
		UnityEngine.Object.Destroy( dungeon_result.gameObject );
		yield return null;

		Banner.SetDepthLevel(Banner.DepthLevel.Menu);
		MenuBoost.SetPreset(MenuBoost.Preset.DungeonTop);

		if(camera){
			camera.depth = tmp_depth;
		}

		// The totals are cleared only after the screen has shown them.
		dug_sts.ResetDungeonResult();

		yield break;
	}

	/// <summary>
	/// Shows the retry error and waits until it closes. It then shows the stamina tutorial text
	/// when stamina is at or below MenuTutorial.STAMINA_POINT, and the stamina window when the
	/// stored error is stamina_shortage; both can appear.
	/// </summary>
	public IEnumerator ShowRunError()
	{
		NetTask.ShowMessageEx(false, NetTask.MessType.Retry);

		while (NetTask.IsShowMessageEx())
		{
			yield return null;
		}

		if (PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT)
		{
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
		}
		//スタミナが足らなかったとき
		if (NetReciveEncountErr == NetErrorCode.ErrorCode.stamina_shortage)
		{
			StaminaWindow.Show();
		}

		yield break;
	}

	/// <summary>
	/// Fades the rank panel out over 0.30 s, hides the bug menu, runs the lot loader until it
	/// reports its end, then fades the panel back in and re-enables UI control.
	/// </summary>
	public IEnumerator ShowDungeonLot()
	{
		bool is_playing_out = true;
		MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.SubMenu);
		// TimeAnimation drives r from 0 to 1. Its completion callback clears is_playing_out, which
		// ends the wait loop below.
		m_coroutiner.Start(Common.Enumerator.TimeAnimation((object p, float r) =>
		{
			m_LankBtnPanel.alpha = Mathf.Lerp(1f, 0f, r);
			m_RankScrollBar.alpha = m_LankBtnPanel.alpha;
			m_lot_panel_alpha = m_LankBtnPanel.alpha;
		}, null, 0.30f, 0f, (p) => is_playing_out = false));
		while (is_playing_out) { yield return null; }

		MenuBug bug = FindObjectOfType<MenuBug>();
		Common.Utility.SetActive(bug, false);

		SetupRouteName(true, 0.25f, GameDataManager.SystemText.SearchTextString("dug_route_lot"),true,0);
		bool is_loop = true;
		Common.Utility.SetActive(m_LotLoader, true);
		// The end handler is set before Build, so the loop below has a way to exit.
		m_LotLoader.OnLotEnd = () => is_loop = false;
		m_LotLoader.LottingHideRoot = m_RouteNameRoot;
		m_LotLoader.Build();

		while (is_loop){yield return null;}

		Common.Utility.SetActive(m_LotLoader, false);
		Common.Utility.SetActive(bug, true);

		ChangeRouteNameVisible(false, 0.25f);

		bool is_playing_in = true;
		MenuStateCtrl.ResetMenuStateHide(MenuStateCtrl.MenuMask.SubMenu);
		m_coroutiner.Start(Common.Enumerator.TimeAnimation((object p, float r) =>
		{
			m_LankBtnPanel.alpha = Mathf.Lerp(0f, 1f, r);
			m_RankScrollBar.alpha = m_LankBtnPanel.alpha;
			m_lot_panel_alpha = m_LankBtnPanel.alpha;
		}, null, 0.30f, 0f, (p) => is_playing_in = false));
		while (is_playing_in) { yield return null; }
		// UI control is enabled only after the fade-in has finished.
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Does nothing for a cleared course. Otherwise it dims the button sprite and label to 0.4 RGB
	/// while keeping their alpha, and disables the collider. Sprite and label may be null, but
	/// m_collider must be set.
	/// </summary>
	public IEnumerator CourseLock(CourseInfo _info)
	{
		DungeonState.Course state = m_dug_state.CurrentRank.SearchCourse( _info.m_id );

		if (state.IsCleared) { yield break; }

		if (_info.m_button_sprite != null)
		{
			Color c			= _info.m_button_sprite.color;
			c.r = 0.4f;
			c.g = 0.4f;
			c.b = 0.4f;
			_info.m_button_sprite.color = c;
		}

		if (_info.m_text_label != null)
		{
			Color c		= _info.m_text_label.color;
			c.r = 0.4f;
			c.g = 0.4f;
			c.b = 0.4f;
			_info.m_text_label.color = c;
		}

		_info.m_collider.enabled = false;

		yield break;
	}

	public IEnumerator DungeonIn()
	{
		GameManager.DisableUIControl();

		// バナー表示
		// まだ表示してなかったら
		// ダンジョン情報で初期化されたタイミングで表示します
		if (Banner.IsActive== false) {
			// Runs only when the banner is not yet active, which is the same condition under which
			// the banner is brought in below.
			MenuFade.PlayFadeOut(true, 0, MenuFade.FadeDepth.Top);
		}
		yield return new WaitForSeconds(0.5f);
		GameManager.DisableUIControl();

		if (Banner.IsActive == false)
		{
			Banner.SetActive(true);
			yield return StartCoroutine(Banner.BannerIn());
		}
		Banner.SmallTextPos = new Vector3(25, -22, -10f);

		yield return StartCoroutine(Banner.BannerOut());

		// シーンイン
		// メニューフェードインより、クエストトドーがやや前に来るように
		TrialReset.FadeIn();

		// クエストのトドー通知
		if (PlayDataManager.QuestStatus.IsShowTodoMessageFlag)
		{
			bool is_end = false;
			QuestUtil.ShowTodoMessage(() => is_end = true);
			while (is_end == false)
			{
				yield return null;
			}
		}

		// When m_temp_clear_countup is 0 or more, UI control stays disabled and the fade's
		// completion callback starts ShowPerfectCompOnce instead.
		if (m_temp_clear_countup < 0)
		{	// 完全踏破後はフォンさんのチュートリアルあり
			GameManager.EnableUIControl();
		}

		// 画面のフェードイン
		m_coroutiner.Start(Common.Enumerator.TimeAnimation((object p, float r) =>
		{
			m_LankBtnPanel.alpha = Mathf.Lerp(0f, 1f, r);
			m_RankScrollBar.alpha = m_LankBtnPanel.alpha;
			m_lot_panel_alpha = m_LankBtnPanel.alpha;
		}, null, 0.25f, 0f, (p) => { if (m_temp_clear_countup >= 0) { StartCoroutine(ShowPerfectCompOnce()); } }));

	}
	/// <summary>
	/// Plays the completion meter increment, waits 1 s, then leaves the dungeon with
	/// ReturnType.Escape.
	/// </summary>
	private IEnumerator ShowPerfectCompOnce()
	{
		yield return StartCoroutine(PlayCompMeterIncrement());
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(ToLeaveDungeon(ReturnType.Escape));
	}

	/// <summary>
	/// The object's name is both the m_course_table key and a course id parsed as a byte, so a
	/// non-numeric name throws. The wait lasts as long as the first TweenScale found in the
	/// object's children, so one must exist.
	/// </summary>
	private IEnumerator ShowIcon(GameObject _obj)
	{
		CourseInfo info = m_course_table[_obj.name];
		info.m_button_sprite.alpha = 1f;
		if (info.m_ques_sprite != null)
		{
			info.m_ques_sprite.alpha = 1f;
		}

		CoroutineTask task = new CoroutineTask(Wait(_obj.GetComponentInChildren<TweenScale>().duration));
		task = task.OnComplete((CoroutineTask x) =>
		{
			// After the tween, the scale is forced to one. The label shows only for opened
			// courses, and a cleared course hides the label and fades its check mark in over 0.2
			// s.
			_obj.transform.localScale = Vector3.one;
			DungeonState.Course course = m_dug_state.CurrentRank.SearchCourse(byte.Parse(_obj.name));
			if (course.IsOpened) { info.m_text_label.alpha = 1f; }
			else { info.m_text_label.alpha = 0f; }

			if (course.IsCleared)
			{
				info.m_text_label.alpha = 0f;
				StartCoroutine(Common.Enumerator.WidgetFade<UISprite>(info.m_check.gameObject, 1f, 0.2f, 0f, null));
			}
		});
		yield return StartCoroutine(task);
	}

	/// <summary>
	/// Pairs an encounter type with a predicate that decides whether it applies and a coroutine
	/// that plays its scene, plus flags for a scene change and for moving on.
	/// </summary>
	public class EncountEvent
	{
		public EncountEventType		m_event_type;
		public Func<GameObject, bool> m_check_func		= null;
		public Func<GameObject, IEnumerator> m_secence_func	= null;
		/// <summary>
		/// Both flags default to true, but the constructor always overwrites them.
		/// </summary>
		public bool		        m_is_scene_change	= true;
		public bool			    m_is_move_next		= true;

		public EncountEvent(EncountEventType _type, bool _is_scene_change, bool _is_move_next, Func<GameObject, bool> _check_func, Func<GameObject, IEnumerator> _secence_func)
		{
			m_event_type = _type;
			m_is_scene_change = _is_scene_change;// シーン遷移が有るイベントかどうか
			m_is_move_next = _is_move_next;
			m_check_func = _check_func;
			m_secence_func = _secence_func;
		}
	}

	[Serializable]
	public class LoopFloorParam
	{
		public Transform	m_target				= null;
		public float		m_max_rate				= 0f;
		public UISprite		m_EnterGoldTelop		= null;
		public float		m_chara_threshold		= 45f;
		public float		m_camera_speed_param	= 3f;
		public float		m_camera_ctrl_rate		= 2f;
		public float		m_camera_adjust_speed	= 5f;
		public float		m_out_screen_rate		= 1f;
	}

	// 便利関数
	private bool IsEncountBattle(GameObject _obj)
	{
		// Every encounter predicate ignores _obj and returns false on a cleared course. This one
		// accepts both BattleEncount and BossEncount.
		DungeonState.Point p = m_dug_state.CurrentPoint;
		if (m_dug_state.CurrentCourse.IsCleared){return false;}

		if (p.Encount==DungeonEncountType.BattleEncount || p.Encount == DungeonEncountType.BossEncount) { return true; }
		return false;
	}
	private bool IsEncountHauntBattle(GameObject _obj)
	{
		// Unlike IsEncountBattle, a BossEncount point returns false here.
		DungeonState.Point p = m_dug_state.CurrentPoint;
		if (m_dug_state.CurrentCourse.IsCleared){return false;}

		if (p.Encount == DungeonEncountType.BattleEncount) { return true; }
		return false;
	}
	private bool IsEncountPickingBattle(GameObject _obj)
	{
		// True only for a MineEncount point on an uncleared course.
		DungeonState.Point p = m_dug_state.CurrentPoint;
		if (m_dug_state.CurrentCourse.IsCleared){return false;}

		if (p.Encount == DungeonEncountType.MineEncount) { return true; }
		return false;
	}
	private bool IsEncountSearch(GameObject _obj)
	{
		// True only for a TrapEncount point on an uncleared course.
		DungeonState.Point p = m_dug_state.CurrentPoint;
		if (m_dug_state.CurrentCourse.IsCleared) { return false; }

		if (p.Encount==DungeonEncountType.TrapEncount) { return true; }
		return false;
	}
	private bool IsPickPopupPoint(GameObject _obj) {
		// Inverted from the encounter predicates: it requires a cleared course, and the object
		// name is parsed as the int index passed to IsPickPopup.
		if (!m_dug_state.CurrentCourse.IsCleared) { return false; }

		if (m_dug_state.CurrentCourse.IsPickPopup(int.Parse(_obj.name))) {

			return true;
		}
		return false;
	}
	private bool IsPickListOver(GameObject _obj) {
		if (!m_dug_state.CurrentCourse.IsCleared) { return false; }
		// True when the name's index is past the pick list. For example, with PickList.Length 3,
		// name "3" gives true and name "2" gives false.
		if (m_dug_state.CurrentCourse.PickList.Length <= int.Parse(_obj.name)) {
			return true;
		}
		return false;
	}

	public class PosInfo
	{
		public int m_idx = 0;
		public Vector3 m_pos = Vector3.zero;
	}

	/// <summary>
	/// Each callback parses its response into its own field, m_sync_res_prog or m_sync_res_dug.
	/// </summary>
	private void OnGetGamedataByName(Net.ActionResult res, object prm) { m_sync_res_prog = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(res); }
	private void OnGetGamedataByField(Net.ActionResult res, object prm) { m_sync_res_dug = Net.ActionApi.GameDataStored_get_gamedata_by_fieldResponse(res); }

	/// <summary>
	/// Sets the current dungeon's screen to LANK and flags every non-null course of every non-null
	/// rank with IsRouteReset. A null rank list is skipped, but the seed is still reset.
	/// </summary>
	public static void ResetDungeonCourcePoint( uint _map_id ) {
		DungeonState dugs = PlayDataManager.DungeonStatus.CurrentDungeonState;
		dugs.CurrentScreen = DungeonState.Screen.LANK;

		DungeonState.Rank[]	sts	= dugs.RankList;
		if( sts != null ) {
			foreach ( DungeonState.Rank r in sts ) {
				if ( r == null ||	r.CourseList == null )
					continue;
				foreach ( DungeonState.Course t in r.CourseList ) {
					if ( t == null )
						continue;
					t.IsRouteReset = true;
				}
			}
		}
		GDDPlayerData	_gdd	= PlayDataManager.PlayerData;
		_gdd.BattleEncountSeed	= GDSEncountConfig.INVALID_RAND_SEED;	//  クリア時に遭遇情報を取りなおすようにする
	}

	/// <summary>
	/// Both handlers store the response in BattleInfo in the same way.
	/// </summary>
	private void OnGetBattleInfo(Net.BattleEncounterStoredAction.ResponseParam_battle_info info) { BattleInfo = info; }
	private void OnGetBattleInfoSub(Net.BattleEncounterStoredAction.ResponseParam_battle_info info) { BattleInfo = info; }
	// 遭遇情報取得要求(メニュー用)
	public IEnumerator SendRequestBattleInfo( Action<bool, NetErrorCode.ErrorCode> _onResponse ) {

		// Returns the request enumerator without running it, so the caller must start it. Haunt
		// requests pass the haunt AreaId and rank 0, and use DenBoss on a boss point and DenNormal
		// otherwise. The last argument is true when the point's place index is 0.
		if( IsHauntDungeon ) {
			Net.ApiCommonData.EncountEventType	_type	= global::Net.ApiCommonData.EncountEventType.DenNormal;
			if( m_dug_state.CurrentPoint.Encount == DungeonEncountType.BossEncount ) {
				_type	= global::Net.ApiCommonData.EncountEventType.DenBoss;
			}
			return MenuGameDataUtil.RequestEncountInfo(
				(int)PlayDataManager.DungeonStatus.DungeonHaunt.AreaId,
				m_dug_state.CurrentCourse.GetPlaceIndex( (m_dug_state.CurrentPointId) ),
				0,
				_type,
				( x ) => BattleInfo = x,
				_onResponse,
				 m_dug_state.CurrentCourse.GetPlaceIndex( m_dug_state.CurrentPointId ) == 0 );
		}
		else {
			// Non-haunt requests pass the current map id and rank id.
			Net.ApiCommonData.EncountEventType	_type	= global::Net.ApiCommonData.EncountEventType.Normal;
			if( m_dug_state.CurrentPoint.Encount == DungeonEncountType.BossEncount ) {
				// For a boss point, the course type picks the request type: a Boss course uses RankBoss,
				// a Gold course uses GoldBoss, and any other type uses SubBoss.
				if( m_dug_state.CurrentCourse.CourseType == DungeonCourseType.Boss ) {
					_type	= global::Net.ApiCommonData.EncountEventType.RankBoss;
				}
				else if( m_dug_state.CurrentCourse.CourseType == DungeonCourseType.Gold ) {
					_type	= global::Net.ApiCommonData.EncountEventType.GoldBoss;
				}
				else {
					_type	= global::Net.ApiCommonData.EncountEventType.SubBoss;
				}
			}

			return MenuGameDataUtil.RequestEncountInfo(
				(int)m_cur_map_id,
				m_dug_state.CurrentCourse.GetPlaceIndex( (m_dug_state.CurrentPointId) ),
				(int)m_dug_state.CurrentRankId,
				_type,
				( x ) => BattleInfo = x,
				_onResponse,
				 m_dug_state.CurrentCourse.GetPlaceIndex( m_dug_state.CurrentPointId ) == 0 );
		}
	}
	/// <summary>
	/// Returns false when the config, the rank or the player status is missing. Otherwise it
	/// compares levels: with lv_min 20, a HighestJobLv of 20 passes and 19 fails.
	/// </summary>
	private bool IsSatisfyRankLimitLv( byte _rank_id ) {
		GDSDungeonConfig _config	= GameDataManager.DungeonConfig;
		if( _config == null ) {
			return false;
		}
		GDSDungeonConfig.Rank _rank	= _config.SearchRank( _rank_id );
		if( _rank == null ) {
			return false;
		}
		GDDCharaStatus _chara		= PlayDataManager.PlayerData.PlayerStatus;
		if( _chara == null ) {
			return false;
		}
		return _chara.HighestJobLv >= _rank.lv_min;
	}

	public void SaveDungeonState() {
		// Haunt dungeons keep their state on DungeonHaunt, while others store it per map under
		// MapId.
		if( IsHauntDungeon )
		{
			PlayDataManager.DungeonStatus.DungeonHaunt.State = m_dug_state;// ゲームデータ・ステートをいじったのでセット
		}
		else
		{
			PlayDataManager.DungeonStatus.SetDungeonState( MapId, m_dug_state );					// ゲームデータ・ステートをいじったのでセット
		}
	}

	public void ShowCampButton( bool _is_show ) {
		// Toggles only the camp flag on the sub field menu.
		m_field_menu_sub.IsEnableCamp	= _is_show;
	}

/*****************************************
	捜索のメニュー非表示
****************************************/
private bool IsSearchCtrlMessageNotClose()
	{
		// True only while the first tutorial is in progress.
		if( PlayDataManager.DungeonStatus.IsProgressingTutorial_1() ) {
			return true;
		}

		return false;
	}
}
