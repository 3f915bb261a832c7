/*
 * Runs the floor-exploration loop of a dungeon screen: it handles taps on quest, mine and exit
 * icons, camera drags and the side arrows, and each frame moves the player character and the
 * camera toward their targets. A quest tap saves the current point, points the course at the
 * tapped icon, starts the request that fits the event, and waits on result flags held by m_main.
 * On a failed result it rolls the point back; otherwise it marks the event opened and starts the
 * move. CharaUpdate runs the character and camera updates while MoveTime is under 3, and both read
 * one shared UpdateParam and the State values set by SetState and the side-arrow handler.
 * UpdateArrow projects floor icons through the back camera to decide which side arrows show, and
 * which off-screen icons OnSideArrowClick turns toward.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DungeonLoopFloor : DungeonLoopBase
{
	/// <summary>
	/// キャラクターの状態
	/// </summary>
	private State m_chara_state;
	/// <summary>
	/// Camera state machine. Auto eases toward m_camera_target, Move follows the character's
	/// heading, and Stay leaves the angle to drags.
	/// </summary>
	private State m_camera_state;
	/// <summary>
	/// Parsed from the tapped icon's name and used as an index into MoveTargetList; CharaUpdate
	/// does nothing while it is out of that array's range.
	/// </summary>
	private int m_encount_idx;

	/// <summary>
	/// キャラクターの目標値
	/// </summary>
	private float m_chara_target;
	/// <summary>
	/// Turn speed in degrees per second for the Auto character state: 90 when started from Stay, or
	/// scaled by the side-arrow handler.
	/// </summary>
	private float m_chara_speed;
	/// <summary>
	/// カメラの目標値
	/// </summary>
	private float m_camera_target;

	/// <summary>
	/// キャラ更新時の情報
	/// </summary>
	private UpdateParam m_update_param = new UpdateParam();

	/// <summary>
	/// アクションポイント表示
	/// </summary>
	private float[] m_arrows_alpha = new float[]
	{
		1f, 1f
	};

	/// <summary>
	/// Multiplier applied to both arrow alphas in OnUpdate; FadeArrow animates it so both arrows
	/// can fade together.
	/// </summary>
	private float m_arrow_panel_alpha = 1f;

	/// <summary>
	/// カメラ回転時の近くのポイント
	/// </summary>
	private Transform m_near_target_l = null;
	/// <summary>
	/// Filled by UpdateArrow with the off-screen icon nearest the view on each side; null means
	/// OnSideArrowClick ignores that side.
	/// </summary>
	private Transform m_near_target_r = null;

	/// <summary>
	/// カメラ自動回転中のタッチ停止確認
	/// </summary>
	private bool m_touch_stop_check;

	/// <summary>
	/// セットアップ
	/// </summary>
	public override void OnSetup()
	{
		// Base setup runs first, so the colliders are enabled on an initialised base; UpdateArrow
		// later turns each one on or off.
		base.OnSetup();
		m_main.MovePointArrowsCollider[0].enabled = true;
		m_main.MovePointArrowsCollider[1].enabled = true;
	}

	/// <summary>
	/// ループ構築時処理
	/// </summary>
	public override void OnLoopBuild(bool _is_scene_start)
	{
		// Passes the scene-start flag through to the search setup before the loop starts.
		base.OnLoopBuild(_is_scene_start);
		// サーチがなければ準備
		Common.Enumerator.RunEnumerator(m_main.SearchSetup(_is_scene_start));
	}

	/// <summary>
	/// ループ開始
	/// </summary>
	public override void OnLoopStart(bool _is_scene_start)
	{
		base.OnLoopStart(_is_scene_start);
		
		m_main.SetMapLightType(LightData.LightDataType.Default, true);

		// 帰還ボタン
		Banner.SetActive(false);

		// 行き止まる通路の描画
		m_main.StartRouteCleared(true);
		
		// キャラクターの回転
		m_main.CharaPlayer.transform.localRotation = Quaternion.Euler(0, m_main.CameraAngle.y, 0);
		// フェードイン
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		// トライアルリセットのフェードで光を出す演出
		TrialReset.FadeIn(0.5f);

		// Coming back from a battle adds nothing here; entering a non-normal dungeon from the
		// field also plays the route-name telop.
		if (SceneManager.Instance.PrevSceneName == "Battle") 
		{
			// バトル終了
		}
		else if ((SceneManager.Instance.PrevSceneName == "Field") && (!m_main.IsNormalDungeon)) 
		{
			// ルート名出現演出
			m_main.Coroutine.Start(ShowRouteNameTelop());
		}

		// 行き止まり以外は帰還に戻るボタンを表示
		if (!m_main.State.CurrentCourse.IsCleared)
		{	// 通路表示
			// Only an uncleared course fades its route in and shows the camp button; a cleared
			// course hides the button.
			m_main.Coroutine.Start(m_main.RouteFadeIn());
			// キャンプ移
			m_main.ShowCampButton(true);
		}
		else
		{
			m_main.ShowCampButton(false);
		}
	}

	/// <summary>
	/// バックボタンクリック
	/// </summary>
	public void OnBackButtonClick(GameObject _obj)
	{
		// 戻り値用
		m_main.StartCoroutine(m_main.BackCourseSelect(true));
	}

	/// <summary>
	/// クエストアイコンクリック
	/// </summary>
	public void OnQuesClick(DungeonFloorIcon _icon)
	{
		// Runs as a coroutine on m_main so the sequence can wait across frames for network results
		// and windows.
		m_main.StartCoroutine(SeqOnQuesClick(_icon));
	}

	/// <summary>
	/// クエストアイコンクリック
	/// </summary>
	private IEnumerator SeqOnQuesClick(DungeonFloorIcon _icon)
	{
		// The item-over check comes before any state change, so an abort here leaves the course
		// untouched.
		if (GameManager.CheckItemOver(GameDataManager.SystemText.SearchTextString("sys_item_over")))
		{
			yield break;
		}

		// スタミナが底をついていたら中断
		if (PlayDataManager.PlayerData.StaminaPoint <= MenuTutorial.STAMINA_POINT)
		{
			// チュートリアル
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.STAMINA);
		}

		// Without enough stamina, shows the stamina window if it is not already open and aborts.
		// The tutorial text shown just above does not abort by itself; the check below stops the
		// sequence while that text is showing.
		if (!PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_dungeon_battle_point))
		{
			// 所持スタミナウィンドウ
			if ((m_main.StaminaWindow != null) && (!m_main.StaminaWindow.IsShow))
			{
				m_main.StaminaWindow.Show(0.3f);
			}
			yield break;
		}

		// チュートリアルメッセージ表示中なら何もしない
		if (MenuTutorial.IsShowingTutorialText())
		{
			yield break;
		}
		
		// 操作不能
		GameManager.DisableUIControl();

		// セーブポイント保存
		DungeonState.Course course = m_main.State.CurrentCourse;
		// Captured before CurrentPointId changes, so a failed request or a non-moving event can
		// put the course back on its original point.
		byte save_pt_id = course.CurrentPointId;
		DungeonState.Point save_pt = course.CurrentPoint;
		
		// 目的地のセット
		DungeonState.Point point = course.SearchPoint(_icon.Id);
		// When no point matches the icon's Id, the course stays on its current point and the steps
		// below act on that point.
		if (point != null)
		{
			course.CurrentPointId = point.Id;
		}

		// Keeps the destination point's previous EncountIndex so a failed request can restore it.
		byte i = course.CurrentPoint.EncountIndex;

		// 現在値取得
		m_encount_idx = int.Parse(_icon.name);
		// The icon name must parse as an integer, or int.Parse throws. The byte cast keeps only
		// the low 8 bits, so a name of "3" stores 3, while "260" would store 4.
		course.CurrentPoint.EncountIndex = (byte)m_encount_idx;

		// 現在位置, 目的の位置, 発生したイベント
		m_main.SelectEncountEvent = m_main.CheckEvent(_icon.gameObject);
		
		// ピック情報
		PickingManager.PickingType picking_type = PickingManager.PickingType.None;
		
		// ピッキングにかかる距離表示用
		int travel_dist = 100;
		// Every event except mining requests a stamina change of travel_dist times the per-battle
		// cost; with a cost of 2 that is 200.
		if (m_main.SelectEncountEvent != DungeonScript.EncountEventType.MineEncount)
		{
			// スタミナ減少
			PlayDataManager.PlayerData.DeltaStaminaRequest(travel_dist * GameDataManager.OutSideParam.Param.delta_stamina_point_dungeon_battle_point);
		}

		// ネット情報を初期化
		m_main.IsNetReciveEncountEnd = false;
		m_main.IsNetReciveEncountOk = false;
		// Flags are reset before any request starts, so the wait loop below cannot read a result
		// from an earlier tap.
		m_main.NetReciveEncountErr = NetErrorCode.ErrorCode.default_erorr;

		// Each branch ends by setting IsNetReciveEncountEnd. Princess and default set both flags
		// at once; the others set them from a callback when their coroutine reports back.
		switch (m_main.SelectEncountEvent)
		{
			case DungeonScript.EncountEventType.MineEncount:
				{
					// A normal dungeon asks for a route gather with map, pick type,
					// event-or-normal type and rank; a haunt dungeon asks with the den key, area
					// and stone level held in DungeonHaunt.
					if(!m_main.IsHauntDungeon)
					{
						Net.GatherStoredAction.DungeonGatherInfo param = new Net.GatherStoredAction.DungeonGatherInfo();

						param.dungeon_id       = (int)m_main.MapId;
						param.picking_type     = (Net.ApiCommonData.PickingType)m_main.State.CurrentCourse.EncountPickType;	// ピッキング種類
						param.dungeon_type	   = (m_main.State.CurrentRank.IsEvent) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
						param.rank			   = m_main.State.CurrentRank.Id;

						// 通信開始
						m_main.StartCoroutine(PickingManager.RequestDicePickDungeonRouteOnNetwork(
							param, (Net.GatherStoredAction.ResponseParam_dice_dungeon_route_gather res) =>
						{
							// 結果保存
							m_main.GatherInfo = res.encount_info;
							// Assigned inside the callback, so the captured local is only
							// meaningful after the response arrives.
							picking_type = (PickingManager.PickingType)res.encount_info.picking_type;
							
							bool is_enableEnter = PickingManager.IsEnableEnterPicking((byte)m_main.GetPickPointLv(picking_type), picking_type);
							
							// ピッキングスタミナ消費確認
							if (PickingManager.IsEnablePickingType(picking_type) && is_enableEnter)
							{
								// The stamina display appears only when the pick type is enabled
								// and entry is allowed at the current point level. Dividing by 100
								// cancels travel_dist, so the shown amount equals the per-battle
								// cost.
								GameManager.ShowDecStamina(travel_dist * GameDataManager.OutSideParam.Param.delta_stamina_point_dungeon_battle_point / 100);
							}

							// 通信終了
							m_main.IsNetReciveEncountOk = (res != null) && res.is_ok;
							m_main.IsNetReciveEncountEnd = true;
						}));
					}
					else
					{
						DungeonHauntInfo haunt_info = PlayDataManager.DungeonStatus.DungeonHaunt;

						// 通信開始
						m_main.StartCoroutine(PickingManager.RequestDicePickMonsterDenOnNetwork(
							(int)haunt_info.ObjKey, (int)haunt_info.AreaId, haunt_info.StoneLv, (Net.GatherStoredAction.ResponseParam_dice_monsters_den_gather res) =>
						{
							// 結果保存
							m_main.GatherInfo = res.encount_info;
							picking_type = (PickingManager.PickingType)res.encount_info.picking_type;
							
							bool is_enableEnter = PickingManager.IsEnableEnterPicking((byte)m_main.GetPickPointLv(picking_type), picking_type);
							
							// ピッキングスタミナ消費確認
							if (PickingManager.IsEnablePickingType(picking_type) && is_enableEnter)
							{
								GameManager.ShowDecStamina(travel_dist * GameDataManager.OutSideParam.Param.delta_stamina_point_dungeon_battle_point / 100);
							}

							// 通信終了
							m_main.IsNetReciveEncountOk = (res != null) && res.is_ok;
							m_main.IsNetReciveEncountEnd = true;
						}));
					}
				}
				break;
			case DungeonScript.EncountEventType.TreasureBoxEncount:
				// The box state becomes Encounted whatever success value the callback reports.
				m_main.StartCoroutine(m_main.SetupTreasureParam(
					(x) => { m_main.IsNetReciveEncountOk = x; m_main.IsNetReciveEncountEnd = true; PlayDataManager.DungeonStatus.TreasureBoxState = GDDDungeonStatus.TBoxState.Encounted; }));
				break;
			case DungeonScript.EncountEventType.BattleEncount:
				// A battle request also records the error code it returns.
				m_main.StartCoroutine(m_main.SendRequestBattleInfo(
					(b, _error_code) => { m_main.IsNetReciveEncountOk = b; m_main.IsNetReciveEncountEnd = true; m_main.NetReciveEncountErr = _error_code; }));
				break;
			case DungeonScript.EncountEventType.PrincessEncount:
				{
					m_main.IsNetReciveEncountEnd = true;
					m_main.IsNetReciveEncountOk = true;
				}
				break;
			default:
				m_main.IsNetReciveEncountEnd = true;
				m_main.IsNetReciveEncountOk = true;
				break;
		}
		// 処理続行確認
		if ((m_main.SelectEncountEvent == DungeonScript.EncountEventType.BattleEncount) || 
			(m_main.SelectEncountEvent == DungeonScript.EncountEventType.TreasureBoxEncount) ||
			(m_main.SelectEncountEvent == DungeonScript.EncountEventType.MineEncount))
		{	// 通信完了待ち
			while (!m_main.IsNetReciveEncountEnd) yield return null;
			// Only battle, treasure and mine events check the result. Other events wait under the
			// loading indicator instead, but their flags were set synchronously above, so that
			// wait ends at once.
			GameManager.DisableNetLoading();

			// On failure both the encounter index and the point id go back to their saved values
			// before the error window is shown.
			if (!m_main.IsNetReciveEncountOk)
			{
				// エンカウント番号を戻す
				course.CurrentPoint.EncountIndex = i;
				course.CurrentPointId = save_pt_id;

				// エラーウィンドウ
				bool is_tch_end = false;
				// The completion callback raises the flag; the loop below holds the sequence until
				// the error window is done.
				base.LoopCoroutine(m_main.ShowRunError(), () => { is_tch_end = true; });
				while (!is_tch_end) yield return null;
				// 戻ってきたときに操作できるように
				GameManager.EnableUIControl();
				// UI control is restored before leaving, since it was disabled earlier in this
				// sequence.
				yield break;
			}
		}
		else
		{
			GameManager.EnableNetLoading();
			while (!m_main.IsNetReciveEncountEnd) yield return null;
			GameManager.DisableNetLoading();
		}

		// Read after the point switch, so this is the encounter type of the tapped destination.
		DungeonEncountType encount = course.CurrentPoint.Encount;
		// 現在イベントを消化済みに
		course.CurrentPoint.IsEncountOpened = true;

		// 移動した後に進行方向別の空間から選ぶ場合
		if (DungeonUtility.IsMoveEncount(encount))
		{
			// Only encounter types that pick their space after the move need a sub index here.
			course.SetupPlaceSubIndex();
		}

		// A null event falls through to the else branch and is treated like a move-next event.
		DungeonScript.EncountEvent encount_data = m_main.GetEvent(m_main.SelectEncountEvent);

		// 次の進む特殊マスではなかったら進んだ先を元に戻す
		if ((encount_data != null) && !encount_data.m_is_move_next)
		{
			// An event that does not advance returns the course to the point saved before the tap.
			course.CurrentPointId = save_pt.Id;
		}
		else	// 移動した先が進む特殊マスの場合
		{
			// 戦闘マスのeventindexの許可
			int[] list = course.CurrentPoint.BattleEncountIndexList;
			for (int k = 0; k < list.Length; k++)
			{
				int e_idx = list[k];
				// Each entry of BattleEncountIndexList is an index into EncountOpenedList, so
				// every battle slot listed for the new point is marked opened.
				course.CurrentPoint.EncountOpenedList[e_idx] = true;
			}
		}

		// 自分のアイコンを更新
		EventIconSetting(_icon.Type);

		// ゴールド探索
		bool is_goldp = course.IsEnterGoldPoint(m_main.State.CurrentPointId);
		// The gold telop plays only for a battle encounter on a gold point.
		if ((is_goldp) && (m_main.SelectEncountEvent == DungeonScript.EncountEventType.BattleEncount))
		{
			m_main.StartCoroutine(PlayEnterGoldTelop());
		}
		
		// 実行後の処理を行う
		if (ControlMessage.IsShowing)
		{
			ControlMessage.CloseAlpha();
		}

		// クエストのチェック
		if (course.CurrentPoint.Encount == DungeonEncountType.BossEncount)
		{	// クエスト実行完了フラグ
			// A boss encounter first runs the pre-boss quest phase with map, rank and course type,
			// and waits for it to finish before moving.
			bool is_cmpc = false;
			// クエスト実行（進行クエストのみのチェック）
			MainMenuCoroutineerResult result = base.LoopCoroutine(QuestUtil.UpdatePhaseAndRunCmd(false, GDSQuestConfig.PPS_TYPE.PRE_DGN_BOSS_BTL, false,
				new object[]
				{
					m_main.MapId,
					m_main.State.CurrentRankId,
					(int)course.CourseType
				}), () => { is_cmpc = true; });
			// 操作不能
			while (!is_cmpc) yield return null;
		}
		
		// プレイヤー動作処理
		GameManager.EnableUIControl();
		// Control returns before the move starts; PlayerMove reads the icon object and event type
		// from its params in that order.
		PlayerMove(_icon.gameObject, m_main.SelectEncountEvent);
	}

	/// <summary>
	/// 採取アイコンクリック
	/// </summary>
	public void OnMineClick(DungeonFloorIcon _icon)
	{
		// Unlike a quest tap, there is no stamina, item or network check here. Passing false sends
		// the gather-clear request in SeqRunMineEvent.
		DungeonState.Course course = m_main.State.CurrentCourse;

		// 現在値取得
		m_encount_idx = int.Parse(_icon.name);
		course.CurrentPoint.EncountIndex = (byte)m_encount_idx;


		// 現在位置, 目的の位置, 発生したイベント
		DungeonScript.EncountEventType encount = m_main.CheckEvent(_icon.gameObject);
		// The params order (target, event, is_encount) is what SeqRunMineEvent reads as indexes 0,
		// 1 and 2.
		CheckMineEvent( _icon.gameObject, encount, false);

		// 自分のアイコンを更新
		EventIconSetting(_icon.Type);
	}

	/// <summary>
	/// 出口アイコンクリック
	/// </summary>
	public void OnExitClick(DungeonFloorIcon _icon)
	{
		// 現在値取得
		m_encount_idx = int.Parse(_icon.name);

		// 現在位置, 目的の位置, 発生したイベント
		DungeonScript.EncountEventType encount = m_main.CheckEvent(_icon.gameObject);
		// Passing true means SeqRunMineEvent sends no request. A yes/no confirmation comes first
		// here.
		CheckExitEvent(_icon.gameObject, encount, true);
	}
	
	public void OnSideArrowClick(bool _right)
	{
		// 向かう先が記録されていない場合
		if (_right && m_near_target_r == null) return;
		if (!_right && m_near_target_l == null) return;

		// 変化先を設定
		m_camera_target = CalcAutoRotateTarget(_right);
		// Setting Auto makes _CameraUpdate ease toward the target from the next update.
		m_camera_state = State.Auto;

		// キャラクターの追従もセット
		float sabun = Mathf.DeltaAngle(m_main.CharaPlayer.transform.localEulerAngles.y, m_camera_target);
		// The character turns only if its yaw is off by more than the threshold. Speed scales with
		// the gap: with a threshold of 30 and a gap of 60, the speed is 90·60/30 = 180 degrees per
		// second.
		if (Mathf.Abs(sabun) > m_main.loopFloorParam.m_chara_threshold)
		{
			m_chara_target = m_camera_target;
			m_chara_speed = 90 * Mathf.Abs(sabun) / m_main.loopFloorParam.m_chara_threshold;
			m_chara_state = State.Auto;
			
			// A positive signed gap picks the right-turn motion, otherwise the left one;
			// _CharaUpdate plays it once.
			m_update_param.motion = (sabun > 0) ? "tnr100" : "tnl100";

			// ターン中は視線を前にもどしておく
			EditChara edchr = m_main.CharaPlayer.GetComponentInChildren<EditChara>();
			if (edchr)
			{
				// Clears the look-at point so the head faces forward during the turn; the Auto
				// branch sets it again when the turn ends.
				edchr.LookAtPos = null;
			}
		}
	}
	/// <summary>
	/// Reads the target yaw by pointing the camera parent at the target, then moves 7 degrees back
	/// toward the current view and restores the original angles. For example, a right target at yaw
	/// 100 gives 93.
	/// </summary>
	private float CalcAutoRotateTarget(bool _right)
	{
		Transform cam = m_main.CameraParent.transform;
		Transform target = _right ? m_near_target_r : m_near_target_l;

		var ang_save = cam.localEulerAngles;
		cam.LookAt(target);
		var ang = cam.localEulerAngles.y;
		const float ADJUST_ANGLE = 7f;
		if (_right)
		{
			ang -= ADJUST_ANGLE;
		}
		else
		{
			ang += ADJUST_ANGLE;
		}
		// Restoring here keeps the camera from jumping; the real rotation comes later through
		// CameraAngle.
		cam.localEulerAngles = ang_save;
		return ang;
	}

	public void OnCameraDrag(MenuCommonButton.DragInfo _drag)
	{
		UIRoot root = Common.Utility.GetComponentParent<UIRoot>(_drag.m_game_object);
		float adjust_rate = NGUIUtilPos.GetAdjustRation(root);
		// The drag delta is scaled for the UI root and the camera rate, then divided by 10 below,
		// so 50 units of scaled drag turn 5 degrees.
		Vector2 sabun = _drag.m_delta * adjust_rate * m_main.loopFloorParam.m_camera_ctrl_rate;

		// 角度を求める
		float vert_ang = (m_main.CameraAngle.x - (sabun.y / 10)) % 360;
		// C# % keeps the sign, so the pitch is reduced but may be negative before the clamp holds
		// it to the vertical limits.
		vert_ang = Mathf.Clamp(vert_ang, m_main.CameraVierticalLimiteMin, m_main.CameraVierticalLimiteMax);

		// Adding 360 before % keeps the yaw in [0, 360) for small drags: a yaw of 10 dragged by
		// -30 gives (10 - 30 + 360) % 360 = 340.
		float hori_ang = (m_main.CameraAngle.y + (sabun.x / 10) + 360) % 360;

		// 設定
		m_main.CameraAngle = new Vector3( vert_ang, hori_ang, m_main.CameraAngle.z);
		// Arrows are recomputed after every drag because the view direction changed.
		UpdateArrow();
	}

	/// <summary>
	/// 帰還ウィンドウの設定用
	/// </summary>
	public void OnDungeonReturnClick(GameObject _obj)
	{
		// 戻り値用
		switch (_obj.name)
		{
			// The button object's name selects the return type; any other name gives None.
			case "btn_return":
				m_main.DungeonReturnType = DungeonScript.ReturnType.Continue;
				break;
			case "btn_giveup":
				m_main.DungeonReturnType = DungeonScript.ReturnType.Resigned;
				break;
			case "btn_can":
				m_main.DungeonReturnType = DungeonScript.ReturnType.Cansel;
				break;
			default:
				m_main.DungeonReturnType = DungeonScript.ReturnType.None;
				break;
		}
	}

	public void SetVisibleMenu(bool _visible)
	{
		// Only forwards the flag to m_main's search menu.
		m_main.SetVisibleSearchMenu(_visible);
	}

	/// <summary>
	/// 所持マスに合わせたイベントアイコンの表示セット
	/// </summary>
	private void EventIconSetting(DungeonFloorIcon.IconType _floor_icon_type)
	{
		switch (_floor_icon_type)
		{
			case DungeonFloorIcon.IconType.Ques:
			case DungeonFloorIcon.IconType.Box:
			case DungeonFloorIcon.IconType.Mine:
				// The cast relies on Ques, Box and Mine having the same numeric values in both
				// enums.
				DungeonEventIconRoot.IconType type = (DungeonEventIconRoot.IconType)_floor_icon_type;
				m_main.EventIconRoot.ReserveCheckAnime(type);
				break;
			default:
				// Other icon types play the show animation instead of the check animation.
				m_main.EventIconRoot.ReserveShowAnime(true);
				break;
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		// スタミナ足りない場合の表示
		if (PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.Param.delta_stamina_point_dungeon_battle_point)
			&& (m_main.StaminaWindow != null)
			&& m_main.StaminaWindow.IsShow)
		{
			// Closes the stamina window as soon as stamina is enough again.
			m_main.StaminaWindow.Hide();
		}

		// Scales steps to a 30 fps basis. At 60 fps, deltaTime ≈ 0.0167 gives a ratio of 0.5, so
		// alpha moves 0.1 per frame and a full fade takes about 0.17 s.
		float ratio = Time.deltaTime * 30.0f;

		// アクションポイント表示
		UISprite[] actions = m_main.MovePointArrows;
		// Exactly two arrows: index 0 is left and 1 is right, matching UpdateArrow.
		for (int i = 0; i < 2; ++i)
		{
			// The per-side visibility is multiplied by the panel fade, so either one can hide an
			// arrow.
			float target = m_arrows_alpha[i] * m_arrow_panel_alpha;
			if (actions[i].alpha < target)
			{
				actions[i].alpha += 0.20000002f * ratio;
				// Clamping stops the step from overshooting the target and flickering around it.
				actions[i].alpha = Mathf.Min(actions[i].alpha, target);
			}
			else if (actions[i].alpha > target)
			{
				actions[i].alpha -= 0.20000002f * ratio;
				actions[i].alpha = Mathf.Max(actions[i].alpha, target);
			}
		}

	}

	// キャラクター関連更新
	public void CharaUpdate(float _frame_rate)
	{
		// 経路がリセットされたら含めてワープする
		DungeonState.Course course = m_main.State.CurrentCourse;
		// No course, or a route reset, skips the whole update, including the broadcast below.
		if (course == null || course.IsRouteReset)
			return;

		if (m_encount_idx < 0 || m_encount_idx >= m_main.MoveTargetList.Length)
			return;

		// 座標
		Vector3 target_pos = m_main.MoveTargetList[m_encount_idx].transform.localPosition * m_main.MoveTargetPosRate;
		
		if (m_update_param == null) return;
		// A negative frame rate is replaced by 1000, which drives the clamped Lerp factors below
		// to 1, so position and angles snap to their targets.
		m_update_param.frame_rate = (_frame_rate < 0.0f) ? 1000.0f : _frame_rate;
		// Maps MoveTime from 0 to 3 onto a move rate of 0 to 1.
		m_update_param.move_rate = m_main.MoveTime / 3.0f;
		m_update_param.pos_ary = new Vector3[]
		{
			m_main.BaseMovePos,
			target_pos
		};

		// 動的に更新
		if (m_main.MoveTime < 3.0f)
		{
			// Character and camera move only while MoveTime is under 3; after that only the
			// broadcast keeps running.
			_CharaUpdate(m_update_param);
			_CameraUpdate(m_update_param);
		}

		// 連動子供も呼び出し処理
		m_main.SearchPartsRoot.BroadcastMessage("UpdateSync", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// キャラクターアップデート
	/// </summary>
	private void _CharaUpdate(UpdateParam _param)
	{
		float frame_rate = _param.frame_rate;
		float move_rate = _param.move_rate;
		Vector3[] pos_ary = _param.pos_ary;

		MenuMovePlayer chara_player = m_main.CharaPlayer;
		// Passing Distance and Lerp lets the helper place a point along the start-to-target path
		// by move_rate.
		Vector3 target_pos = Common.Math.LerpArray(
			pos_ary,
			Vector3.Distance,
			Vector3.Lerp,
			move_rate);	// 経過時間に応じて移動位置が変わる
		// By default the yaw is unchanged; each state may replace it.
		float target_ang = chara_player.transform.localEulerAngles.y;
		switch (m_chara_state)
		{
		case State.Stay:
			// In Stay, the character starts turning at a fixed 90 degrees per second once the
			// camera yaw leaves the threshold band.
			float sabun = Mathf.DeltaAngle(chara_player.transform.localEulerAngles.y, m_main.CameraAngle.y);

			if (Mathf.Abs(sabun) > m_main.loopFloorParam.m_chara_threshold)
			{
				// 状態を遷移
				m_chara_state = State.Auto;
				m_chara_target = m_main.CameraAngle.y;
				m_chara_speed = 90f;

				m_update_param.motion = (sabun > 0) ? "tnr100" : "tnl100";
			}
			break;
		case State.Auto:
			// 視線の方向を調べて、キャラクターの進行方向を求める
			m_chara_target = m_main.CameraParent.transform.localEulerAngles.y;

			float ang = Mathf.MoveTowardsAngle(chara_player.transform.localEulerAngles.y, m_chara_target, m_chara_speed * Time.deltaTime);
			target_ang = ang;
			// The turn ends only when the yaw is within 0.1 degrees and the camera has also
			// stopped; otherwise Auto continues.
			if (Mathf.Abs(Mathf.DeltaAngle(target_ang, m_chara_target)) < 0.1f &&
				m_camera_state == State.Stay)
			{	// 停止状態に遷移
				m_chara_state = State.Stay;
				m_chara_target = 0;
				
				// Returns to the standing motion and looks at the configured target again.
				m_update_param.motion = "std010";

				// 視線調整
				EditChara edchr = m_main.CharaPlayer.GetComponentInChildren<EditChara>();
				if (edchr)
				{
					edchr.LookAtPos = m_main.loopFloorParam.m_target;
				}
			}
			break;
		case State.Move:
			// Move heads along the step from last frame's point to this one.
			Vector3 pos = m_update_param.pos_dummy;
			float cur_ang = chara_player.transform.localRotation.eulerAngles.y;
			float move_ang = 0;
			
			if (Vector3.Distance(pos, target_pos) > 0)
			{
				Vector3 vec = target_pos - pos;
				// For a step of (0,0,1), Atan2(1, 0) = 90, so the heading is 0. For (1,0,0),
				// Atan2(0, -1) = 180, so the heading is 90, matching Unity's yaw for +x.
				move_ang = Mathf.Atan2(vec.z, - vec.x) * Mathf.Rad2Deg - 90;
			}

			// A lerp factor of 0.2·frame_rate above 1 is clamped, giving an immediate turn.
			target_ang = Mathf.LerpAngle(cur_ang, move_ang, 0.2f * frame_rate);
			break;
		default:
			break;
		}

		// 設定
		if (!m_update_param.use_motion_pos)	// モーションからの座標を使う場合は動かさない
		{	// 通常の動かし方
			// With motion positions on, the transform is left to the animation and only pos_dummy
			// advances.
			chara_player.transform.localPosition = target_pos;
		}

		// Stored every frame so the next Move step measures its heading from this point.
		m_update_param.pos_dummy = target_pos;
		chara_player.transform.localRotation = Quaternion.Euler(0, target_ang, 0);

		// キャラクターアニメーション変更
		if (m_update_param.motion != null)
		{
			// The motion is consumed by setting it to null, so each request cross-fades once.
			chara_player.MoveAnime = m_update_param.motion;
			m_update_param.motion = null;

			Animation anime = chara_player.GetComponentInChildren<Animation>();
			if (anime)
			{
				anime.CrossFade(chara_player.MoveAnime, 0.2f);
			}
		}
	}

	/// <summary>
	/// カメラアップデート
	/// </summary>
	private void _CameraUpdate(UpdateParam _param)
	{
		float frame_rate = _param.frame_rate;
		float move_rate = _param.move_rate;
		Camera back_camera = m_main.BackCamera;
		GameObject parent = m_main.CameraParent;
		Vector3 target_pos = Vector3.zero;

		// カメラ親の更新
		if (m_update_param.use_motion_pos)
		{
			// キャラクターから座標を出す
			Transform target_transform = m_main.CharaPlayer.TransformGbl;
			if (target_transform != null)
			{
				target_pos = target_transform.position;
			}
		}
		else
		{
			// 座標はモーションからのものを使用しない
			target_pos = m_main.CharaPlayer.transform.position;
		}
		
		// 移動率によって、カメラのセンターが変更
		float rate = CalcCameraPosRate(move_rate);
		// The centre moves from the character's position toward the scaled one as the move nears
		// its end, plus a fixed offset.
		Vector3 target_camera_pos = rate * target_pos + m_main.CameraParentOffsetPos;
		
		switch (m_camera_state)
		{
		case State.Stay:
			break;
		case State.Auto:
			// Each Auto frame closes 1/m_camera_speed_param of the remaining gap; with a parameter
			// of 10 and 50 degrees left, it turns 5.
			float vert_ang = m_main.CameraAngle.x;
			float hori_ang = parent.transform.localEulerAngles.y;

			// 視線を左右端に向ける
			vert_ang += Mathf.DeltaAngle(parent.transform.localEulerAngles.x, m_main.CameraVierticalDefault) / m_main.loopFloorParam.m_camera_speed_param;
			hori_ang += Mathf.DeltaAngle(parent.transform.localEulerAngles.y, m_camera_target) / m_main.loopFloorParam.m_camera_speed_param;

			// 設定
			m_main.CameraAngle = new Vector3(vert_ang, hori_ang, m_main.CameraAngle.z);
			UpdateArrow();

			// 到着したら終了
			bool next = false;
			// Arrival is a horizontal gap under 0.1 degrees.
			if (Mathf.Abs(Mathf.DeltaAngle(hori_ang, m_camera_target)) < 0.1f)
			{
				next = true;
			}

			// キー操作無効の場合
			if (m_touch_stop_check)
			{	// タッチを押したら終了
				// The first Auto frame only arms the check, so the tap that started the rotation
				// cannot stop it; any touch after that ends it.
				if (InputTouch.GetTouchCount() > 0)
				{

					next = true;
				}
			}
			else
			{	// タッチ取得を所持
				m_touch_stop_check = true;
			}

			// 状態遷移
			if (next)
			{
				// Stopping clears the target and disarms the touch check for the next rotation.
				m_camera_state = State.Stay;
				m_camera_target = 0;
				m_touch_stop_check = false;
			}
			break;
		case State.Move:
			// 移動先の視線に調整
			float adjust = m_main.loopFloorParam.m_camera_adjust_speed;
			float hori = parent.transform.localRotation.eulerAngles.y;
			float hori_target = 0;

			// In Move, the camera yaw steps toward the character's yaw at the adjust speed, in
			// degrees per second.
			hori_target = Mathf.MoveTowardsAngle(hori, m_main.CharaPlayer.transform.localEulerAngles.y, adjust * Time.deltaTime);

			float vert = parent.transform.localEulerAngles.x;
			float vert_target = Mathf.MoveTowardsAngle(vert, m_main.CameraAngle.x, adjust * Time.deltaTime);

			// 設定
			m_main.CameraAngle = new Vector3(vert_target, hori_target, m_main.CameraAngle.z);
			break;
		default:
			break;
		}

		// Position follows with a factor of frame_rate·MoveCameraLerpRate, clamped to 1 by
		// Vector3.Lerp.
		parent.transform.position = Vector3.Lerp(parent.transform.position, target_camera_pos, frame_rate * m_main.MoveCameraLerpRate);
		// Roll is always 0; CameraAngle.z is carried along but not applied here.
		parent.transform.localRotation =  Quaternion.Euler(m_main.CameraAngle.x, m_main.CameraAngle.y, 0);

		// カメラの位置を設定
		back_camera.transform.localPosition = m_main.CameraOffsetPos;
		// The back camera sits at a fixed local offset and is aimed at the parent's position each
		// frame.
		back_camera.transform.LookAt(parent.transform.position);

	}

	/// <summary>
	/// 移動開始時の値のセットアップ
	/// </summary>
	public void MoveStateSetup(bool _use_motion_pos)
	{
		// 最初の位置
		m_update_param.pos_dummy = m_main.CharaPlayer.transform.localPosition;

		// モーション位置使用の設定
		m_update_param.use_motion_pos = _use_motion_pos;
	}

	/// <summary>
	/// 移動開始直前の値にセットアップ
	/// </summary>
	public void SetState(State _chara, State _camera)
	{
		// Sets both state machines in one call before a move begins.
		m_chara_state = _chara;
		m_camera_state = _camera;
	}

	/// <summary>
	/// 距離と係数から
	/// </summary>
	private float CalcCameraPosRate(float _rate)
	{
		// 係数
		Vector2 val = m_main.CameraEndMoveRate;
		// Returns 1 until the rate passes val.x, then lerps toward val.y. With val = (0.5, 0) and
		// a rate of 0.75, t = 0.5 and the result is 0.5.
		if (_rate > val.x)
		{
			return Mathf.Lerp(1.0f, val.y, (_rate - val.x) / (1.0f - val.x));
		}
		return 1.0f;
	}

	/// <summary>
	/// アクションポイントの表示を外部から弄る用
	/// </summary>
	public void FadeArrow(float _target, float _time)
	{
		// Captures the starting alpha so the animation runs from the value at call time to
		// _target.
		float save_alpha = m_arrow_panel_alpha;
		m_main.Coroutine.Start(Common.Enumerator.TimeAnimation((object p, float r) =>
		{	// アニメーション
			m_arrow_panel_alpha = Mathf.Lerp(save_alpha, _target, r);
		}, null, _time, 0, null, null));
	}
	
	public void UpdateArrow()
	{
		bool is_left = false;
		bool is_right = false;

		// 移動位置の矢印設定

		// 射影空間の情報
		Matrix4x4 proj_matrix = m_main.BackCamera.projectionMatrix * m_main.BackCamera.worldToCameraMatrix;
		// The camera's forward vector in world space, compared below with each icon position.
		Vector3 forward = m_main.BackCamera.transform.rotation * new Vector3(0, 0, 1);

		// 通路の検査
		DungeonFloorIcon[] ary = m_main.BackCharaRoot.GetComponentsInChildren<DungeonFloorIcon>();
		// 存在しない場合 = ールド上タッチで動いた場合
		if (ary == null || ary.Length == 0)
		{
			// Without any icons, both arrows are hidden and their colliders disabled; the near
			// targets keep their earlier values because clearing comes after this return.
			m_arrows_alpha[0] = 0f;
			m_arrows_alpha[1] = 0f;
			m_main.MovePointArrowsCollider[0].enabled = false;
			m_main.MovePointArrowsCollider[1].enabled = false;
			return;
		}

		// サインを求める用(表示方向用)
		float l_saji = float.MaxValue;
		float r_saji = float.MaxValue;

		// 左右の最も近いポイントを探す用
		m_near_target_r = null;
		m_near_target_l = null;

		int moveEncSubIdx  = m_main.State.CurrentPoint.PlaceSubIndex;
		// Stays -1 when no icon is on screen; if several are, the last one in the loop is used.
		int moveTargetIdx = -1;

		foreach (DungeonFloorIcon icon in ary)
		{
			// 座標
			Vector3 v = icon.transform.localPosition;

			// 型変換
			Vector4 new_v = (Vector4)v;
			// With w = 1 the vector is treated as a point, so the combined projection-view matrix
			// applies its translation.
			new_v.w = 1;

			// スクリーン座標
			Vector4 scr_pos = proj_matrix * new_v;
			// The perspective divide gives normalised coordinates; an |x| at or beyond
			// m_out_screen_rate counts as off-screen, and so does an icon behind the view.
			scr_pos /= scr_pos.w;

			// 指定座標との座標の内積 ( 負なら背後にある )
			float dot = Vector3.Dot(forward, v);

			// 指定座標との座標の外積 ( 負なら 0~180度 / 正なら 180から360度の範囲にある )
			Vector3 cross = Vector3.Cross(forward, v.normalized);

			// サイン（ずれ幅）
			float saji = Vector3.Angle(forward, v);

			// 画面外かどうか
			if (Mathf.Abs(scr_pos.x) >= m_main.loopFloorParam.m_out_screen_rate || dot < 0)
			{	// 外部ポイントの場合
				// With forward (0,0,1) and an icon at (1,0,0), the cross product's y is 1, so
				// non-negative y means the right side.
				if (cross.y >= 0)     // 右方向指定
				{
					is_right = true;

					// 指定位置との差がないか
					if (Mathf.Abs(saji) < r_saji)
					{
						m_near_target_r = icon.transform;
						r_saji = Mathf.Abs(saji);
					}
				}
				else                  // 左方向指定
				{
					is_left = true;

					// 指定位置との差がないか
					if (Mathf.Abs(saji) < l_saji)
					{
						m_near_target_l = icon.transform;
						l_saji = Mathf.Abs(saji);
					}
				}
			}
			else
			{	// 画面内に位置
				// Icon positions are treated as directions from the local origin, and the last
				// on-screen icon supplies the sub id.
				moveTargetIdx = icon.SubId;
			}
		}

		// 表示を通す
		if (is_left)
		{
			m_arrows_alpha[0] = 1f;
			m_main.MovePointArrowsCollider[0].enabled = true;
		}
		else
		{
			m_arrows_alpha[0] = 0f;
			m_main.MovePointArrowsCollider[0].enabled = false;
		}
		if (is_right)
		{
			m_arrows_alpha[1] = 1f;
			m_main.MovePointArrowsCollider[1].enabled = true;
		}
		else
		{
			m_arrows_alpha[1] = 0;
			m_main.MovePointArrowsCollider[1].enabled = false;
		}

		// プレイヤーの移動についての矢印を制御
		m_main.Place.ShowArrow(moveEncSubIdx, moveTargetIdx);
	}


	private void PlayerMove(params object[] _param)
	{
		// The params come from the quest sequence: index 0 is the icon object and index 1 is the
		// boxed event type.
		GameObject target = (GameObject)_param[0];
		DungeonScript.EncountEventType encount = (DungeonScript.EncountEventType)(int)_param[1];
		// クエストアイコンのアニメーション
		DungeonFloorIcon dungeon_icon = target.GetComponent<DungeonFloorIcon>();
		// The icon plays its vanish animation while the move coroutine starts alongside it.
		dungeon_icon.PlayVanish();
		// キャラクター移動
		m_main.StartCoroutine(m_main.MovePlayer(target, encount));
	}

	/// <summary>
	/// 採取実行時のイベント / 実行可能か確認
	/// </summary>
	private void CheckMineEvent(params object[] _param)
	{
		// Forwards the params unchanged; no condition is checked here.
		RunMineEvent(_param);
	}

	/// <summary>
	/// 採取決定時のイベント
	/// </summary>
	private IEnumerator SeqRunMineEvent(object[] _param)
	{
		GameObject target = (GameObject)_param[0];
		DungeonFloorIcon dungeon_icon = target.GetComponent<DungeonFloorIcon>();

		// スタミナを消費するマスの場合とそうでない場合を分ける
		bool is_encount = (bool)_param[2];

		// 操作不能
		GameManager.DisableUIControl();
		// Only calls with is_encount false send a request first, and those reset the shared result
		// flags.
		if (!is_encount)
		{
			// 事前の通信
			m_main.IsNetReciveEncountEnd = false;
			m_main.IsNetReciveEncountOk = false;
			m_main.NetReciveEncountErr = NetErrorCode.ErrorCode.default_erorr;
			if(!m_main.IsHauntDungeon)
			{
				Net.GatherStoredAction.DungeonGatherInfo param = new Net.GatherStoredAction.DungeonGatherInfo();

				param.dungeon_id   = (int)m_main.MapId;
				// Uses the course's PickType, whereas the quest sequence uses EncountPickType.
				param.picking_type = (Net.ApiCommonData.PickingType)m_main.State.CurrentCourse.PickType;	// ピッキング種類
				param.dungeon_type = (m_main.State.CurrentRank.IsEvent) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
				param.rank		   = m_main.State.CurrentRank.Id;

				// 通信開始
				m_main.StartCoroutine(PickingManager.RequestDicePickDungeonClearOnNetwork(
					param, (Net.GatherStoredAction.ResponseParam_dice_route_clear_gather res) =>
				{
					m_main.IsNetReciveEncountOk = (res != null) && res.is_ok;
					m_main.IsNetReciveEncountEnd = true;
					// The error code falls back to the default when there is no response.
					m_main.NetReciveEncountErr = (res != null) ? res.error_code : NetErrorCode.ErrorCode.default_erorr;
				}));
			}
			else
			{
				DungeonHauntInfo haunt_info    = PlayDataManager.DungeonStatus.DungeonHaunt;
				m_main.StartCoroutine(PickingManager.RequestDicePickMonsterDenOnNetwork(
					(int)haunt_info.ObjKey, (int)haunt_info.AreaId, haunt_info.StoneLv, (Net.GatherStoredAction.ResponseParam_dice_monsters_den_gather res) =>
				{
					m_main.IsNetReciveEncountOk = (res != null) && res.is_ok;
					m_main.IsNetReciveEncountEnd = true;
					m_main.NetReciveEncountErr = (res != null) ? res.error_code : NetErrorCode.ErrorCode.default_erorr;
				}));
			}
		}

		// 採取アイコンのアニメーション
		dungeon_icon.PlayMineVanish();

		// キャラクター移動
		DungeonScript.EncountEventType encount = (DungeonScript.EncountEventType)(int)_param[1];
		// The move starts without waiting for the request; the result stays in m_main's flags.
		m_main.StartCoroutine(m_main.MovePlayer(target, encount));
		yield break;
	}

	/// <summary>
	/// 採取実行時のイベント/実処理
	/// </summary>
	private void RunMineEvent(object[] _param)
	{
		// Runs through the base loop coroutine with no completion callback.
		base.LoopCoroutine(SeqRunMineEvent(_param), null);
	}

	/// <summary>
	/// クエストポイントへの到着チェック
	/// </summary>
	private void CheckExitEvent(params object[] _param)
	{
		m_main.YesNoWin.ResetParam();
		if (!m_main.IsNormalDungeon)
		{
			// A non-normal dungeon uses the haunt confirmation text; a normal one uses the course
			// text.
			m_main.YesNoWin.WinText.text = GameDataManager.SystemText.SearchTextString("dug_menu_haunt_confirm_mine");
		}
		else
		{
			m_main.YesNoWin.WinText.text = GameDataManager.SystemText.SearchTextString("dug_menu_course_confirm_mine");
		}

		// Choosing yes turns off the window's fade-out, so the mine sequence begins without it.
		m_main.YesNoWin.ClickEvent = (b) =>
		{
			if (b)
			{
				// フェードを抑止
				m_main.YesNoWin.IsUseFadeOut = false;
			}
		};
		base.LoopCoroutine(m_main.YesNoWin.ShowWindow(), () =>
		{
			if (m_main.YesNoWin.Result)
			{
				// The mine sequence runs only after the window closes with a yes result.
				RunMineEvent(_param);
			}
		});
	}

	/// <summary>
	/// 更新パラメーター
	/// </summary>
	private class UpdateParam
	{
		/// <summary>
		/// 処理にかけた時間
		/// </summary>
		public float frame_rate;

		/// <summary>
		/// Share of the 3-second move elapsed, from 0 to 1, used by both the path lerp and
		/// CalcCameraPosRate.
		/// </summary>
		public float move_rate;

		/// <summary>
		/// モーション関連
		/// </summary>
		public string motion;

		/// <summary>
		/// 座標の配列
		/// </summary>
		public Vector3[] pos_ary;

		/// <summary>
		/// 座標のダミー
		/// </summary>
		public Vector3 pos_dummy;

		/// <summary>
		/// モーションからの座標を使用する可否
		/// </summary>
		public bool use_motion_pos;
	}

	/// <summary>
	/// Hides the gold telop at zero alpha and disables its tweens, so PlayEnterGoldTelop can
	/// restart them from the beginning.
	/// </summary>
	public void IniteEnterGoldTelop()
	{
		UISprite telop = m_main.loopFloorParam.m_EnterGoldTelop;
		Common.Utility.SetActive(telop, false);
		telop.alpha = 0f;
		TweenAlpha tween_alpha = telop.GetComponent<TweenAlpha>();
		if (tween_alpha != null)
		{
			tween_alpha.enabled = false;
		}
		TweenScale tween_scale = telop.GetComponent<TweenScale>();
		if (tween_scale != null)
		{
			tween_scale.enabled = false;
		}
	}

	private IEnumerator PlayEnterGoldTelop()
	{
		UISprite telop = m_main.loopFloorParam.m_EnterGoldTelop;
		// A zero wait still pushes activation to a later frame.
		yield return new WaitForSeconds(0.0f);
		Common.Utility.SetActive(telop, true);
		TweenAlpha tween_alpha = telop.GetComponent<TweenAlpha>();
		if (tween_alpha)
		{
			(tween_alpha as UITweener).Reset();
			// Each tween is reset before it is enabled, so it replays from its start.
			tween_alpha.enabled = true;
		}
		TweenScale tween_scale = telop.GetComponent<TweenScale>();
		if (tween_scale)
		{
			(tween_scale as UITweener).Reset();
			tween_scale.enabled = true;
		}
		yield return new WaitForSeconds(0.75f);
		// The sound plays 0.75 s after the telop starts.
		SoundUtil.PlaySE("se_dug_intr_gold_route", 1f, 0f, 0f);
		yield break;
	}
	
	/// <summary>
	/// ルート名表示のテロップ演出
	/// </summary>
	private IEnumerator ShowRouteNameTelop()
	{
		// テロップのリソース読み込み
		GameObject telop = MenuResourceManager.CreateGameObject("TelopRoot");
		if (telop == null)
		{
			// A missing resource ends the telop silently.
			yield break;
		}

		// 親オブジェクトに
		telop.transform.parent = m_main.transform.parent;
		
		// ウィンドウのコンポーネントを取得
		UIPanel panel = telop.GetComponentInChildren<UIPanel>();
		if (panel == null)
		{
			yield break;
		}

		// 座標
		Vector3 pos_in   = new Vector3(m_main.HauntTelopMove, m_main.HauntTelopOffsetY, 0);
		Vector3 pos_zero = new Vector3(0.0f,                  m_main.HauntTelopOffsetY, 0);
		// The panel slides in from +HauntTelopMove to 0, then out to -HauntTelopMove, at a fixed
		// height.
		Vector3 pos_out  = new Vector3(-m_main.HauntTelopMove, m_main.HauntTelopOffsetY, 0);
		panel.transform.localPosition = pos_in;

		// アルファ
		panel.alpha = 0f;

		// データからアトラス設定
		DoorEvent.TelopParam param = new DoorEvent.TelopParam();
		param.m_type = DoorEvent.TelopType.ROUTE;
		param.m_sub_type = (int)m_main.State.CurrentCourse.NormalRouteType;
		// The route type of the current course selects the telop image.
		DoorEvent.SetupTelop(param, m_main.TelopAtlas, telop);

		// Waits one frame after setup, then for any screen fade, so the telop is not hidden behind
		// the fade-in.
		yield return null;

		// フェード終了まで待機
		while (MenuFade.IsPlaying()) yield return null;

		// 表示する処理
		bool is_in = false;

		// The show lasts 0.75 s in, holds 1 s, then takes 0.75 s out, about 2.5 s in all plus a
		// few frames.
		m_main.Coroutine.Start(Common.Enumerator.TimeAnimation((object p, float r) =>
		{
			panel.alpha = Common.Math.LerpDec(0.0f, 1.0f, r);
			panel.transform.localPosition = Common.Math.LerpDec(pos_in, pos_zero, r);
		}, null, 0.75f, 0,
			(object p) => 
		{
			is_in = true;
		}, null));

		while(!is_in) yield return null;

		// 1秒まってもう一回移動してから消す
		bool is_wait = true;
		m_main.Coroutine.Start(Common.Enumerator.DelayCall(() => { is_wait = false; }, 1f));
		while (is_wait) yield return null;

		// 消し
		bool is_out = false;
		m_main.Coroutine.Start(Common.Enumerator.TimeAnimation((object p, float r) =>
		{
			panel.alpha = Common.Math.LerpInc(1.0f, 0.0f, r);
			panel.transform.localPosition = Common.Math.LerpInc(pos_zero, pos_out, r);
		}, null, 0.75f, 0,
			(object p) =>
		{
			is_out = true;
		}, null));

		while (!is_out) yield return null;
		// One extra frame passes after the fade-out before the object is destroyed.
		yield return null;

		// 実体を削除
		UnityEngine.Object.Destroy(telop);
	}
	
	/// <summary>
	/// 採取の失敗処理
	/// </summary>
	public IEnumerator FailureMineEvent(DungeonFloorIcon _icon, PickingManager.PickingType _type = PickingManager.PickingType.None, int _point_lv = 0)
	{
		// Control stays disabled through the save, both fades and the scene-event end, and is
		// restored before the message window.
		GameManager.DisableUIControl();

		// セーブ
		PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL);

		bool is_wait = true;
		
		// A 0.25 s pause before the icon vanishes; the same pause follows after the scene event
		// ends.
		base.LoopCoroutine(Common.Enumerator.DelayCall(() => { is_wait = false; }, 0.25f), null);
		while (is_wait) yield return null;
		
		// 採取獲得後のアニメーション
		_icon.PlayVanish();
		
		// フェードアウト
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while (MenuFade.IsPlaying()) yield return null;
		// Called while the screen is fully faded out.
		m_main.SceneEventEnd();

		
		is_wait = true;
		base.LoopCoroutine(Common.Enumerator.DelayCall(() => { is_wait = false; }, 0.25f), null);
		while (is_wait) yield return null;
		
		// フェードイン
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		while (MenuFade.IsPlaying()) yield return null;
		GameManager.EnableUIControl();

		// おまけのウィンドウ
		bool is_tch_end = false;
		m_main.TchWaitWin.ResetParam();
		m_main.TchWaitWin.IsAutoResize = true;

		// With no pick type, a fixed system message is shown; otherwise the level-limit text for
		// that type is formatted with _point_lv and _point_lv - 3 as its two arguments.
		if (_type == PickingManager.PickingType.None)
		{
			m_main.TchWaitWin.WinText.text = GameDataManager.SystemText.SearchTextString("dug_menu_mine_msg", 6);
		}
		else
		{
			string error_message = GameDataManager.SystemText.SearchTextString("picking_lv_limit_message", (int)_type);

			error_message = System.String.Format(error_message, _point_lv, _point_lv - 3);

			m_main.TchWaitWin.WinText.text = error_message;
		}

		// The sequence ends only after the player dismisses the window.
		base.LoopCoroutine(m_main.TchWaitWin.Show(), () => { is_tch_end = true; });
		while (!is_tch_end) yield return null;
	}

	/// <summary>
	/// 更新状態
	/// </summary>
	public enum State
	{
		/// <summary>
		/// Stay waits for input, Move follows the path, and Auto turns toward a target; both state
		/// machines use these values.
		/// </summary>
		Stay = 0,
		Move = 1,
		Auto = 2,
	}
}
