/*
 * Drives the battle screen's presentation layer: the start window with enemy names, the
 * battle-start sequence with a one-time medal-throw tutorial, pass-through calls to the
 * obtained-item list, fairy roulette rate nudges, medal effects and sound effects, floating
 * sound-effect telops, and hunt-target telops. Timed work runs as coroutines, either through
 * m_coroutine or Unity's StartCoroutine, and this class reads and writes shared fields between
 * calls. m_is_anim_btlstart blocks overlapping start sequences, m_sound_effect_num caps how many
 * hit telops are live, and m_start_boss_death_se_telop allows one boss-retreat telop at a time.
 * m_clearCharaID stops a character getting a second hunt telop, and m_TelopHuntArray holds start
 * telops until EndShowStartTargetTelop plays and clears them. The item-list calls do nothing until
 * the list reports IsSetupped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// バトルメイン　画面操作クラス
/// </summary>
public partial class MenuBattleMain : MonoBehaviour
{
	/// <summary>
	/// 開始時モンスター名設定
	/// </summary>
	/// <param name="_enm_names"></param>
	public void SetupStartWindow(string[] _enm_names)
	{
		if(null != ChildPanelBattleStartWindow)
		{
			// The boss-name flag passed to the window is true when either the grand boss check or
			// the show-boss-name check is true.
			ChildPanelBattleStartWindow.SetupMessage(_enm_names, BattleManager.IsGrandBossBattle() || BattleManager.IsShowBossName());
		}
	}

	/// <summary>
	/// 設定アイテムリストオブジェクトSETUP
	/// </summary>
	/// <param name="_item_id_array">SETUPするアイテムのID配列</param>
	public void SetupObtainItemList(uint[] _item_id_array)
	{
		if(null != m_obtainItemList)
		{
			// The IDs are set and the list is built at once; this is the only item-list call here
			// that does not first check IsSetupped.
			m_obtainItemList.SetupItemID(_item_id_array);
			m_obtainItemList.BuildTargetItem();
		}
	}

	/// <summary>
	/// グランドボス用セットアップ
	/// </summary>
	public void SetupGrandBossMenu()
	{
		RemineTimeCount.SetText("battle_phase_remine_time_message");
	}

	/// <summary>
	/// 開始時モンスター名表示
	/// </summary>
	/// <param name="duration"></param>
	/// <param name="delay"></param>
	public void ShowEnemyName(float duration, float delay = 0.0f)
	{
		// Only schedules the coroutine, so the caller returns before the window appears.
		m_coroutine.Start(ShowEnemyNameWindow(duration, delay));
	}

	/// <summary>
	/// 開始時モンスター名消去
	/// </summary>
	public void CloseEnemyName()
	{
		if(null == ChildPanelBattleStartWindow){
			return;
		}
		// m_is_show_start_window is true only between ViewWindow and the timed hide in
		// ShowEnemyNameWindow, so an early close hides only a window that is actually up.
		if(m_is_show_start_window){
			ChildPanelBattleStartWindow.HideWindow();
		}
	}

	/// <summary>
	/// モンスター名表示処理
	/// </summary>
	/// <param name="duration">何秒間表示しておくか</param>
	/// <param name="delay">遅延時間</param>
	private IEnumerator ShowEnemyNameWindow(float duration, float delay) 
	{
		if(null == ChildPanelBattleStartWindow){
			yield break;
		}

		// The delay is counted down by frame time, for example 0.5 s at 60 fps is about 30 frames;
		// zero or a negative delay skips the loop and shows the window on the first run.
		while(delay > 0.0f)
		{
			delay -= Time.deltaTime;
			yield return null;
		}
		// ウィンドウ表示
		ChildPanelBattleStartWindow.ViewWindow();
		m_is_show_start_window = true;

		// The display time is counted the same way; the window then hides itself and clears the
		// shown flag, even if CloseEnemyName already hid it.
		while(duration > 0.0f)
		{
			duration -= Time.deltaTime;
			yield return null;
		}
		ChildPanelBattleStartWindow.HideWindow();
		m_is_show_start_window = false;
	}

	/// <summary>
	/// バトル開始アニメージョン
	/// </summary>
	/// <param name="delay">遅延実行時間</param>
	/// <param name="_on_end_dlg">終了通知</param>
	/// <param name="_is_no_anime">スタートアニメ無効か</param>
	public void ShowAnimeBattleStart(float delay = 0.0f, Action _on_end_dlg = null, bool _is_no_anime = false)
	{
		// Re-entry guard: a second call made while a start sequence is running is dropped along
		// with its callback; the flag is cleared near the end of AnimeBattleStart.
		if(m_is_anim_btlstart){
			return;
		}
		m_is_anim_btlstart = true;
		m_coroutine.Start(AnimeBattleStart(delay, _on_end_dlg, _is_no_anime));
	}

	/// <summary>
	/// バトル開始アニメーション
	/// </summary>
	/// <param name="delay">遅延実行時間</param>
	/// <param name="_dlg">終了通知</param>
	/// <param name="_is_no_anime">スタートアニメ無効か</param>
	private IEnumerator AnimeBattleStart(float delay, Action _dlg, bool _is_no_anime) 
	{
		// The animated path closes the menu and the timeline and may play the tutorial; the
		// no-anime path opens them instead. Both paths end by clearing the guard, calling the
		// callback and re-enabling the main panel.
		if(!_is_no_anime)
		{
			//------- バトルスタートアニメ

			MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleManuMainPanel);
			// 遅延描画
			while(delay > 0.0f)
			{
				// The main panel is disabled before this delay loop, so the player cannot press
				// the menu while the delay runs.
				delay -= Time.deltaTime;
				yield return null;
			}

			OpenPanel(false);					//メニュー閉じる
			m_menu_timeline.OpenPanel(false);	//タイムライン閉じる

			// Waits until m_open_state has left Opening before the tutorial starts.
			while(m_open_state == OpenState.Opening){
				yield return null;
			}

			//======================
			//メダル投げSEプレイ
			//======================
			if(!PlayDataManager.FlagStatus.GetGlobalBitFlagByCRC(DEF_FLAG_CRC.GBIT_TUTRIAL_MEDAL_THROW, false) && MovieThrowMedal != null)//CRC
			{
				//再生フラッグ設定
				PlayDataManager.FlagStatus.SetGlobalBitFlagByCRC(DEF_FLAG_CRC.GBIT_TUTRIAL_MEDAL_THROW, true);//CRC

				//---- ポップアップ部分

				PopThrowMedal.gameObject.SetActive(true);
				// The popup is reached only when the medal-throw flag is unset and MovieThrowMedal
				// exists; the flag is set just above, before anything plays, so a later call finds
				// it set.
				PopThrowMedal.pivot = UIWidget.Pivot.Center;
				PopThrowMedal.MakePixelPerfect();
				// The popup is centered, sized pixel-perfect and moved to a fixed local position
				// before its tween starts from index 0.
				PopThrowMedal.transform.localPosition = new Vector3(320f, 610, -500);

				MenuCommonAnimation pop_anm = PopThrowMedal.gameObject.GetComponent<MenuCommonAnimation>();
				pop_anm.InitializeParam();
				pop_anm.PlayListIndex = 0;//ポップアップインデックス
				pop_anm.RunTween();

				// 次へアイコン
				NextIcon.SetActive(true);
				MenuNextIcon next_icon = NextIcon.GetComponent<MenuNextIcon>();

				Vector3 pop_pos = PopThrowMedal.transform.localPosition;
				Vector3 pop_half_scale = PopThrowMedal.transform.localScale*0.5f;

				// The icon sits to the right of the popup and below it, in a space offset by 1136.
				// Example: pos (320,610) and scale (200,100) give half (100,50), so x = 320+100+48
				// = 468 and y = -(1136-(610-50))-48 = -624.
				next_icon.PositionWithoutOffset = new Vector3 (pop_pos.x + pop_half_scale.x + 48f	// 48は半分のアイコン大きさ+8pixel
																, -(1136f - (pop_pos.y - pop_half_scale.y)) - 48f
																, pop_pos.z);

				//アイコン再生終了待ち
				yield return m_coroutine.StartChild(next_icon.Play());

				//効果音
				SoundManager.Play( SND_TYP.SE
								 , MenuUtil.SOUND_ID_OK
								 , 1f, 0f, 0f);

				// This runs after the next icon's Play has finished, because it was awaited
				// through StartChild, and after the OK sound; list index 1 plays the popup's
				// return tween.
				pop_anm.PlayListIndex = 1;//アニメーション戻りインデックス
				pop_anm.RunTween();
				// The popup is hidden only after the return tween stops running.
				while(pop_anm.IsRunning){
					yield return null;
				}

				PopThrowMedal.gameObject.SetActive(false);

				//---------

				//アニメ部分
				Vector3 ANIME_THROW_MEDAL_POS = new Vector3(0, 246, -100);

				// The background sits (0,10,10) from the movie position, which puts it at
				// (0,256,-90).
				AnimeThrowMedalBG.transform.localPosition = ANIME_THROW_MEDAL_POS + new Vector3(0, 10, 10);
				AnimeThrowMedalBG.gameObject.SetActive(true);

				MenuCommonAnimation canm = AnimeThrowMedalBG.gameObject.GetComponent<MenuCommonAnimation>();
				canm.PlayListIndex = 0;
				canm.RunTween();

				if(MovieThrowMedal != null)
				{
					//ムービーテクスチャ生成
					MovieTexThrowMedal = MovieManager.CreateRequestUITexture( MovieThrowMedal
																			, ChildExtraPanel
																			, MovieManager.SCALE.SCREEN_SIZE
																			, MovieManager.DIR.RIGHT
																			);
					MovieTexThrowMedal.pivot = UIWidget.Pivot.TopLeft;
					// Depth 80 orders the movie texture among the widgets of ChildExtraPanel.
					MovieTexThrowMedal.depth = 80;

					MovieTexThrowMedal.transform.localPosition = ANIME_THROW_MEDAL_POS;

					//ムービー再生開始
					MovieThrowMedal.Play();

					//終了待ち
					while((MovieThrowMedal.IsPlaying() && !MovieThrowMedal.IsEnd())){
						yield return null;
					}

					//終了したら消す
					UnityEngine.Object.Destroy(MovieThrowMedal.gameObject);
					// The movie object and its UI texture are both destroyed once playback stops.
					UnityEngine.Object.Destroy(MovieTexThrowMedal.gameObject);
				}

				// The background's closing tween (index 1) is started but not waited on; the
				// coroutine goes on to finish at once.
				canm.PlayListIndex = 1;
				canm.RunTween();
			}
			//------- ここまで
		}
		else
		{
			OpenPanel(true);					//メニュー開く
			m_menu_timeline.OpenPanel(true);	//タイムライン開く

			while(m_open_state == OpenState.Opening){
				yield return null;
			}

			// Even without the animation, the tutorial flag is marked as seen, so a later animated
			// start does not show it.
			if(!PlayDataManager.FlagStatus.GetGlobalBitFlagByCRC(DEF_FLAG_CRC.GBIT_TUTRIAL_MEDAL_THROW, false)){//CRC
				//再生フラッグ設定
				PlayDataManager.FlagStatus.SetGlobalBitFlagByCRC(DEF_FLAG_CRC.GBIT_TUTRIAL_MEDAL_THROW, true);//CRC
			}
		}

		// 開戦アニメーション終了
		m_is_anim_btlstart = false;

		// コールバック
		if(_dlg != null)
		{
			// The guard was cleared just before this call, so the callback can itself start a new
			// sequence through ShowAnimeBattleStart. The delegate is then nulled, so it is called
			// at most once.
			_dlg();
			_dlg = null;
		}

		//メニュー押せるようにする
		MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.BattleManuMainPanel);
	}

	/// <summary>
	/// 取得欄オブジェクト構築
	/// - 出現待機状態の生成
	/// </summary>
	public void ShowBuildItemList()
	{
		// Rebuilds the list's target items only after a successful setup.
		if(null != m_obtainItemList && m_obtainItemList.IsSetupped)
		{
			m_obtainItemList.BuildTargetItem();
		}
	}

	/// <summary>
	/// 取得欄オブジェクト表示
	/// </summary>
	/// <param name="_show_time"></param>
	public void ShowObtainItemList(float _show_time)
	{
		if(null != m_obtainItemList && m_obtainItemList.IsSetupped)
		{
			m_obtainItemList.ShowTargetItem(_show_time);
		}
	}

	/// <summary>
	/// ターゲットとなるアイテムを取得して取得表示直前の数値にする
	/// </summary>
	/// <param name="_item_id"></param>
	/// <param name="_num"></param>
	/// <returns></returns>
	public bool SetOtainItem(uint _item_id, uint _num = 1)
	{
		if (null != m_obtainItemList && m_obtainItemList.IsSetupped)
		{
			// Returns the list's own result; false when the list is missing or not set up.
			return m_obtainItemList.SetObtainedItemID(_item_id, _num);
		}

		return false;
	}

	/// <summary>
	/// 獲得済みアイテムの獲得数を0に戻す
	/// </summary>
	public void ReSetOtainItemNum()
	{
		if (null != m_obtainItemList && m_obtainItemList.IsSetupped)
		{
			m_obtainItemList.ReSetObtainedItemNum();
		}
	}

	/// <summary>
	/// バトルの報酬画面処理
	/// </summary>
	/// <param name="_show_time"></param>
	public void ShowObtainTelop(float _show_time)
	{
		// Forwards the show time with a second argument of 0.0f.
		if(null != m_obtainItemList && m_obtainItemList.IsSetupped)
		{
			// 吹き出しのみ表示
			m_obtainItemList.ShowObtainTelop(_show_time, 0.0f);
		}
	}

	/// <summary>
	/// 取得欄オブジェクト結果構築
	/// </summary>
	public void BuildResultItemList()
	{
		// 取得欄を結果に変更する
		if(null != m_obtainItemList && m_obtainItemList.IsSetupped)
		{
			m_obtainItemList.BuildResultItem();
		}
	}

	/// <summary>
	/// 取得欄オブジェクト結果表示
	/// </summary>
	/// <param name="_show_time"></param>
	public void ShowResultItemList(float _show_time)
	{
		if(null != m_obtainItemList && m_obtainItemList.IsSetupped)
		{
			m_obtainItemList.ShowResultItem(_show_time);
		}
	}

	/// <summary>
	/// SETUPされていたらtrue
	/// </summary>
	/// <returns></returns>
	public bool IsSetuppedItemListObject()
	{
		// On the true branch IsSetupped is returned again, so the result is simply whether the
		// list exists and is set up.
		return (null != m_obtainItemList && m_obtainItemList.IsSetupped) ? m_obtainItemList.IsSetupped : false;
	}

	/// <summary>
	/// 結果状態で構築されていたらtrue
	/// </summary>
	/// <returns></returns>
	public bool IsBuiltResultItemListObject()
	{
		// False when there is no list or it is not set up, whatever IsBuiltResult would be.
		return (null != m_obtainItemList && m_obtainItemList.IsSetupped) ? m_obtainItemList.IsBuiltResult : false;
	}

	/// <summary>
	/// アイテムリストを表示中だったらtrue
	/// </summary>
	/// <returns></returns>
	public bool IsShowingItemListObject()
	{
		// False when there is no list or it is not set up.
		return (null != m_obtainItemList && m_obtainItemList.IsSetupped) ? m_obtainItemList.IsShowing : false;
	}

	/// <summary>
	/// ObtainItemListの指定時間を指定するときの比率を取得
	/// (_show_time = 全体の時間)
	/// </summary>
	/// <returns></returns>
	public float GetObtainItemListShowSec(float _show_time)
	{
		// Returns 0 seconds when the list is missing or not set up, so callers get no time from an
		// unready list.
		return (null != m_obtainItemList && m_obtainItemList.IsSetupped) ? m_obtainItemList.GetAnimationTime(_show_time) : 0.0f;
	}

	/// <summary>
	/// バトルスタートアニメーション終了フラグ
	/// </summary>
	/// <returns></returns>
	public bool IsEndAnimeBattleStart()
	{
		// True both before any start sequence runs and after one has finished.
		return !m_is_anim_btlstart;
	}
	/// <summary>
	/// ビクトリーアニメ
	/// </summary>
	public void PlayMenuVictory()
	{
		if(null != m_menuBattleVictory){
			m_menuBattleVictory.gameObject.SetActive(true);
		}
	}
	//-------------------------------------
	// フェアリー
	//-------------------------------------
	public void BattleNortifyTurnEnd(int _turn)
	{
		// From turn 8 on (an int compared with 8f), the fairy icon's adjust rate becomes 3.0 while
		// the roulette count is below FairyExecLimit; turn 7 does nothing.
		if(_turn >= 8f && m_count_set_fairy_roulette < FairyExecLimit)
		{
			m_drawing_medal.SetAdjustRate(BattleIconType.fairy, 3.0f);
		}
	}

	public void BattleNortifyPartyAccumulatedDamage(float _dmg_rate)
	{
		// Only a rate strictly above 1.0 triggers, so exactly 1.0 leaves the rate alone; the same
		// roulette-count limit applies.
		if(_dmg_rate > 1.0f && m_count_set_fairy_roulette < FairyExecLimit)
		{
			m_drawing_medal.SetAdjustRate(BattleIconType.fairy, 3.0f);
		}
	}

	//-------------------------------------
	// エフェクト
	//-------------------------------------
	public void PlayEffectTouchIcon(GameObject prnt, Vector3 v)
	{
		// The effect is created at the origin and later re-parented, then positioned in local
		// space.
		GameObject eff = EffectManager.CreateGameObject(EffMedalTouchName, Vector3.zero, new Quaternion(), Vector3.zero);

		if(eff == null){
			Debug.LogError("Error!:" + EffMedalTouchName);
			return;
		}
		//カメラが向ければいいのでBillboardに設定
		Billboard billboard = eff.GetComponent<Billboard>();
		if(billboard != null){
			// With a Billboard present, it is pointed at the panel camera's transform.
			billboard.m_Transform = m_PanelCamera.transform;
		}

		eff.layer = BATTLE_GUI_LAYER;
		// Only direct children are moved to the GUI layer; deeper descendants keep their layer,
		// unlike SetSoundEffectTelop, which walks every descendant.
		for (int i=0; i<eff.transform.childCount; i++) {
			Transform child = eff.transform.GetChild (i);
			child.gameObject.layer = BATTLE_GUI_LAYER;
		}

		eff.transform.parent        = prnt.transform;
		// Pulled 50 units toward negative z from the requested point and turned 180 degrees about
		// the up axis.
		eff.transform.localPosition = v - new Vector3(0, 0, 50);
		eff.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
		// The z scale is 0, which flattens the effect on its z axis.
		eff.transform.localScale    = new Vector3(160, 160, 0);
		eff.SetActive(true);

		// Asks the object to delete itself; DontRequireReceiver means no error if nothing handles
		// AutoDelete.
		eff.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
	}

	public void PlayEffectAttachMedal(GameObject prnt, Vector3 v,EffectAnimation.OnDeleteDelegate dlgt = null)
	{
		// Same creation, billboard and layer steps as the touch effect, but with no z offset and
		// no scale override.
		GameObject eff = EffectManager.CreateGameObject(EffMedalAttachName, Vector3.zero, new Quaternion(), Vector3.zero);
		
		if(eff == null){
			Debug.LogError("Error!:" + EffMedalAttachName);
			return;
		}
		//カメラが向ければいいのでBillboardに設定
		Billboard billboard = eff.GetComponent<Billboard>();
		if(billboard != null){
			billboard.m_Transform = m_PanelCamera.transform;
		}

		eff.layer = BATTLE_GUI_LAYER;
		for (int i=0; i<eff.transform.childCount; i++) {
			Transform child = eff.transform.GetChild (i);
			child.gameObject.layer = BATTLE_GUI_LAYER;
		}

		eff.transform.parent        = prnt.transform;
		eff.transform.localPosition = v;
		eff.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
		eff.SetActive(true);
		
		var effect_animation = eff.GetComponent<EffectAnimation>();
		if(effect_animation != null){
			// dlgt is passed to AutoDelete only when an EffectAnimation exists; otherwise it is
			// never handed on.
			effect_animation.AutoDelete(dlgt);
		}
	}

	public static void PlayEffectAttachMedalStatic(GameObject prnt, Vector3 v, EffectAnimation.OnDeleteDelegate dlgt = null)
	{
		// Static access goes through Instance, so it needs a live instance.
		Instance.PlayEffectAttachMedal(prnt, v, dlgt);
	}

	public void PlayEffectAttachPurposeMedal(GameObject prnt, Vector3 v,EffectAnimation.OnDeleteDelegate dlgt = null)
	{
		// Identical to PlayEffectAttachMedal apart from the effect name.
		GameObject eff = EffectManager.CreateGameObject(EffMedalPurposeAttachName, Vector3.zero, new Quaternion(), Vector3.zero);
		
		if(eff == null){
			Debug.LogError("Error!:" + EffMedalPurposeAttachName);
			return;
		}
		//カメラが向ければいいのでBillboardに設定
		Billboard billboard = eff.GetComponent<Billboard>();
		if(billboard != null){
			billboard.m_Transform = m_PanelCamera.transform;
		}

		eff.layer = BATTLE_GUI_LAYER;
		for (int i=0; i<eff.transform.childCount; i++) {
			Transform child = eff.transform.GetChild (i);
			child.gameObject.layer = BATTLE_GUI_LAYER;
		}

		eff.transform.parent        = prnt.transform;
		eff.transform.localPosition = v;
		eff.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
		eff.SetActive(true);
		
		var effect_animation = eff.GetComponent<EffectAnimation>();
		if(effect_animation != null){
			effect_animation.AutoDelete(dlgt);
		}
	}

	//-------------------------------------
	public void PlaySERemoveMedal()
	{
		// Plays at volume 1 with the two trailing arguments at 0.
		SoundManager.Play(  SND_TYP.SE
						  , MenuBattleSoundDefine.REMOVE_MEDAL
						  , 1f, 0f, 0f);
	}

	public static void PlaySERemoveMedalStatic()
	{
		Instance.PlaySERemoveMedal();
	}

	public void PlaySeShakeTouchMedal()
	{
		int id = MenuBattleSoundDefine.MEDAL_PICKUP;
		// A sound ID of 0 means no sound is played.
		if(id == 0){
			return;
		}
		SoundManager.Play(  SND_TYP.SE
						  , id
						  , 1f, 0f, 0f);
	}
	/// <summary>
	/// Static wrapper over the instance method, like the other *Static methods here.
	/// </summary>
	public static void PlaySeShakeTouchMedalStatic()
	{
		Instance.PlaySeShakeTouchMedal();
	}

	public void PlaySeDisableControlMedal()
	{
		// Same playback settings as the other medal sounds.
		SoundManager.Play(  SND_TYP.SE
						  , MenuBattleSoundDefine.DISABLE_CONTROL_MEDAL
						  , 1f, 0f, 0f);
	}
	public static void PlaySeDisableControlMedalStatic()
	{
		Instance.PlaySeDisableControlMedal();
	}


	//-------------------------------------
	public void PlayShieldGuardTelop(BattleChara _chara)
	{
		// The telop is skipped when the telop object, the character or the scalable UI root is
		// missing.
		if(TelopShieldGuard == null){
			return;
		}
		if(_chara == null){
			return;
		}

		NGUIUtilScalableUIRoot nsuir = gameObject.GetComponent<NGUIUtilScalableUIRoot>();
		if(nsuir == null){
			return;
		}

		// The character's waist is converted to UI screen space; its y is then offset by 1136 when
		// the telop is placed.
		Vector2 spos = (Vector2)GameManager.UIScalableWorldToScreenPos( nsuir,  _chara.WaistTransform.position);
		
		MenuCommonAnimation mca = TelopShieldGuard.GetComponent<MenuCommonAnimation>();
		TelopShieldGuard.SetActive(true);
		TelopShieldGuard.transform.localPosition = new Vector3(spos.x, 1136+spos.y, TelopShieldGuard.transform.localPosition.z);
		mca.InitializeParam();
		// Completion hides the telop again so it can be reused on the next guard.
		mca.OnCompeteFunc = () => {
			if(TelopShieldGuard != null){
				TelopShieldGuard.SetActive(false);
			}
		};
		mca.RunTween();
	}

	//-------------------------------------
	public void PlayMissTelop(BattleChara _chara)
	{
		if(TelopMiss == null){
			return;
		}

		NGUIUtilScalableUIRoot nsuir = gameObject.GetComponent<NGUIUtilScalableUIRoot>();

		// Placed the same way as the shield telop, from the character's waist.
		Vector2 spos = (Vector2)GameManager.UIScalableWorldToScreenPos( nsuir,  _chara.WaistTransform.position);

		MenuCommonAnimation mca = TelopMiss.GetComponent<MenuCommonAnimation>();

		TelopMiss.SetActive(true);

		TelopMiss.transform.localPosition = new Vector3(spos.x, 1136+spos.y, TelopMiss.transform.localPosition.z);
		
		mca.InitializeParam();
		// The shared telop object is hidden on completion so it can be reused.
		mca.OnCompeteFunc = () => {
			TelopMiss.SetActive(false);
		};
		mca.RunTween();

		//SEも
		SoundManager.Play(  SND_TYP.SE
						  , 30080
						  , 1f, 0f, 0f);
	}

	public void PlayMPShotageTelop(int _index)
	{
		if(TelopMPShorage == null){
			return;
		}

		TelopMPShorage.SetActive(true);
		MenuCommonAnimation mca = TelopMPShorage.GetComponent<MenuCommonAnimation>();
		// x steps by 213 per index: 0 gives 107, 1 gives 320, 2 gives 533; y is fixed at 384.
		TelopMPShorage.transform.localPosition = new Vector3(107+_index*213, 384f, TelopMPShorage.transform.localPosition.z);
		
		mca.InitializeParam();
		mca.OnCompeteFunc = () => {
			TelopMPShorage.SetActive(false);
		};
		// A running tween is stopped first, so a repeated shortage restarts the animation.
		if(mca.IsRunning){
			mca.StopTween();
		}
		mca.RunTween();
	}

	/// <summary>
	/// SEテロッププレイ
	/// </summary>
	/// <param name="_pos"></param>
	/// <param name="_is_enemy"></param>
	/// <param name="_is_critical"></param>
	/// <param name="_is_guard_break"></param>
	public void PlaySoundEffectTelop(Vector3 _pos, bool _is_enemy = false, bool _is_critical = false, bool _is_guard_break = false)
	{
		if(TelopSoundEffect == null)
		{
			return;
		}

		//上限以上は出させない
		if(m_sound_effect_num >= m_sound_effect_max_num){
			return;
		}

		// 必ずこれらは必ずデカテロップを出す
		bool is_big = false;
		// Critical hits, fever mode and guard breaks always use the big style.
		if( _is_critical == true
		||  IsFeverMode  == true
		||  _is_guard_break == true ){
			is_big = true;
		}

		int start_value = 0;
		if(is_big == true)
		{
			start_value = 5;
		}

		int end_value = 0;
		if(is_big == true)
		{
			end_value = 7;
		}
		else
		{
			end_value = 4;
		}

		// The integer Random.Range excludes the upper bound: normal telops pick 0-3, big ones 5-6.
		// For example, rnd 2 makes the name "eb070200".
		int rnd = UnityEngine.Random.Range(start_value, end_value);
		string name = "eb070"+rnd+"00";

		GameObject sound_effect = SetSoundEffectTelop(_pos, name, _is_enemy, is_big);
		if(sound_effect != null)
		{
			// スクリーン外に出ない様に調整
			Vector3 pos = sound_effect.transform.localPosition;

			//------------
			// テロップを周辺にランダムで配置させる
			//------------

			// 配置バラつき
			pos += (Vector3.up + Vector3.left*UnityEngine.Random.Range(-1f,1f))*100f;


			// 左側に動かせるだけ動かす
			if(pos.x < 100)
			{
				// Before this clamp, pos was raised by 100 and shifted sideways by up to ±100; x
				// is then held in [100, manualWidth-100], e.g. [100,540] for a width of 640.
				pos.x = 100f;
			}

			// 右側
			NGUIUtilScalableUIRoot nguiuisr = gameObject.GetComponent<NGUIUtilScalableUIRoot>();
			float screen_width = nguiuisr.manualWidth;
			if(pos.x > (screen_width - 100))
			{
				pos.x = screen_width - 100f;
			}

			// 座標反映
			sound_effect.transform.localPosition = pos;

			// SE加算
			m_sound_effect_num++;

			// The decrement runs through Unity's StartCoroutine, not m_coroutine, and only when a
			// telop was actually created.
			StartCoroutine(WaitEndEffect(0.3f));

			BattleManager.AddHitSeEffect(sound_effect);
		}
	}

	/// <summary>
	/// エフェクトが終了したらSE加算リストから外す
	/// </summary>
	/// <returns></returns>
	private IEnumerator WaitEndEffect(float _time)
	{
		yield return new WaitForSeconds(_time);

		m_sound_effect_num--;
	}

	/// <summary>
	/// ボス撤退演出のテロップ
	/// </summary>
	/// <param name="_pos"></param>
	/// <param name="_wait_time"></param>
	public void PlaySoundEffectBossDeathTelop(Vector3 _pos, float _wait_time, Action _end_action = null)
	{
		if(m_start_boss_death_se_telop == false)
		{
			// Only one boss-retreat telop runs at a time; the flag stays set until EffectEndWait
			// finishes.
			m_start_boss_death_se_telop = true;

			string effect_name = "eb070700";
			// auto_delete is false for this telop, and the sideways margin below is 300 instead of
			// 100.
			GameObject sound_effect = SetSoundEffectTelop(_pos, effect_name, false, false, false);
			if(sound_effect != null)
			{
				// スクリーン外に出ない様に調整
				Vector3 pos = sound_effect.transform.localPosition;

				if(pos.x < 300)
				{
					pos.x = 300f;
				}

				NGUIUtilScalableUIRoot nguiuisr = gameObject.GetComponent<NGUIUtilScalableUIRoot>();
				float screen_width = nguiuisr.manualWidth;
				if(pos.x > (screen_width - 300))
				{
					pos.x = screen_width - 300f;
				}

				// 座標反映
				sound_effect.transform.localPosition = pos;
			}

			// The end wait and callback are scheduled even when the telop could not be created.
			StartCoroutine(EffectEndWait(_wait_time, _end_action));
		}
	}

	private IEnumerator EffectEndWait(float _wait_time, Action _end_action)
	{
		// 撤退演出待ち
		yield return new WaitForSeconds(_wait_time);

		// フェード程度終了ウェイト
		float time = 0f;
		// Adds about one more second of frame time after the requested wait.
		while(time < 1.0f)
		{
			time += Time.deltaTime;
			yield return null;
		}


		if(_end_action != null)
		{
			_end_action();
		}

		// The flag is cleared only after the callback has run, so a new retreat telop can start
		// from then on.
		m_start_boss_death_se_telop = false;
	}

	/// <summary>
	/// ガードテロップ「ガードー！」
	/// </summary>
	/// <param name="_pos"></param>
	public void PlaySoundEffectGuardTelop(Vector3 _pos)
	{
		if(TelopSoundEffect == null)
		{
			return;
		}

		string effect_name = "eb070800";
		// Always uses enemy colors and the normal size, and does not count toward the hit-telop
		// cap.
		SetSoundEffectTelop(_pos, effect_name, true, false);
	}

	/// <summary>
	/// SEテロップ設定処理
	/// </summary>
	/// <param name="_pos"></param>
	/// <param name="_effect_name"></param>
	/// <param name="_is_enemy"></param>
	/// <param name="_big_flg"></param>
	/// <returns></returns>
	private GameObject SetSoundEffectTelop(Vector3 _pos, string _effect_name, bool _is_enemy, bool _big_flg, bool auto_delete = true)
	{
		//------------------
		// テロップの調整
		//------------------
		NGUIUtilScalableUIRoot nguiuisr = gameObject.GetComponent<NGUIUtilScalableUIRoot>();
		Vector3 nguiui_screen_point = Vector3.zero;
		// The world position is projected through AspectCamera into screen pixels.
		nguiui_screen_point = AspectCamera.WorldToScreenPoint(_pos);

		// 端末補正適応
		float adjust = NGUIUtilPos.GetAdjustRation(GetComponent<UIRoot>());

		// 座標調整
		float screen_width = nguiuisr.manualWidth;
		float screen_height = nguiuisr.manualHeight;
		// Width of the screen not covered by the UI at the device's height; for example, Screen
		// 1280x720 and UI 640x1136 give 1280 - 640*(720/1136) ≈ 874.4, halved to ≈ 437.2 per side.
		float sBase = UnityEngine.Screen.width - screen_width*(UnityEngine.Screen.height/screen_height);	// 描画できていない領域（左右それぞれ半分ずつ）
		sBase *= 0.5f;
		nguiui_screen_point = ( nguiui_screen_point - new Vector3(sBase, 0, 0) ) * adjust;

		// テロップのましろや緑色の左右の分だけ大きさ調整。機械的に数値は決めてあるもの
		float size_adjust = 50f*(_big_flg==true?2.0f:1.7f);

		// ランダムでバラバラに表示させるようにぐらつき加算
		nguiui_screen_point.x += size_adjust*UnityEngine.Random.Range(-0.25f,0.25f);
		// size_adjust is 100 for big telops and 85 otherwise; each axis gets up to a quarter of it
		// as random jitter, e.g. ±25 for big.
		nguiui_screen_point.y += size_adjust*UnityEngine.Random.Range(-0.25f,0.25f);

		// スクリーン外に出ない様に調整
		if(nguiui_screen_point.x < size_adjust)
		{
			// Only x is clamped, to [size_adjust, manualWidth-size_adjust]; y is not limited.
			nguiui_screen_point.x = size_adjust;
		}

		// スクリーン外に出ない様に調整
		if(nguiui_screen_point.x > (screen_width - size_adjust))
		{
			nguiui_screen_point.x = screen_width - size_adjust;
		}

		// EffectFont襠ｫUIWidget.depthがあるため、-2→TelopMissに重なっており再生エラーが発生する、恐らく-10辺りから安全
		nguiui_screen_point.z = -11f;

		//--------- エフェクト生成
		GameObject sound_effect = EffectManager.CreateGameObject(_effect_name, auto_delete, nguiui_screen_point, new Quaternion(), Vector3.zero);
		
		// When creation fails, null is returned and every caller here skips the positioning work.
		if(sound_effect != null)
		{
			// エフェクトファイル重いので、色を設定して再利用しています。これは仕様だーい
			Color color_first_gradation;
			Color color_second_gradation;

			// Enemy telops get a red-to-orange gradient and others blue-to-light-cyan, set on the
			// shared effect's EffectFont instead of using separate assets.
			if(_is_enemy == true)
			{
				color_first_gradation = new Color(1f, 0f, 0f);
				color_second_gradation = new Color(1f, 0.7254902f, 0f);
			}
			else
			{
				color_first_gradation = new Color(0f, 0.3921569f, 1f);
				color_second_gradation = new Color(0.4705882f, 1f, 1f);
			}

			EffectFont sound_effect_font = sound_effect.GetComponent<EffectFont>();
			if(sound_effect_font != null)
			{
				sound_effect_font.SetGradationColor(color_first_gradation, color_second_gradation);
			}

			// TelopSoundEffect serves only as the parent anchor and as the existence check in the
			// public callers.
			sound_effect.transform.parent = TelopSoundEffect.transform.parent;
			sound_effect.layer = BATTLE_GUI_LAYER;

			// GetComponentsInChildren includes the root and all descendants, so the whole
			// hierarchy ends up on the GUI layer.
			Transform[] telop_sound_effect_children = sound_effect.GetComponentsInChildren<Transform>();
			foreach(var child in telop_sound_effect_children)
			{
				child.gameObject.layer = BATTLE_GUI_LAYER;
			}

			// The position is applied after re-parenting, so the adjusted screen point is read in
			// the parent's local space.
			sound_effect.transform.localPosition = nguiui_screen_point;
			sound_effect.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);

			// The scale uses the same size_adjust as the margins: 100 or 85 on x and y, 1 on z.
			sound_effect.transform.localScale = new Vector3(size_adjust,size_adjust,1f);
		}
		return sound_effect;
	}

	//-------------------------------------

	/// <summary>
	/// ハントターゲットテロップ設定
	/// </summary>
	public void SetupStartTargetTelop(byte _chara_id, bool _is_hunt_target, bool _is_lucky_monster, int _medama_flg = 0)
	{
		// ハントターゲットテロップ追加
		GameObject hunt_telop_obj = GameObject.Instantiate(TelopHuntTarget) as GameObject;
		// Each call clones the TelopHuntTarget template under the same parent and resets its local
		// transform.
		hunt_telop_obj.transform.parent = TelopHuntTarget.transform.parent;
		hunt_telop_obj.transform.localPosition = Vector3.zero;
		hunt_telop_obj.transform.localScale = Vector3.one;
		hunt_telop_obj.transform.localRotation = Quaternion.identity;

		// セットアップ
		MenuTelopHuntTarget menu_telop_hunt_target = hunt_telop_obj.GetComponent<MenuTelopHuntTarget>();
		// Setup receives the character ID, this object's scalable UI root and the hunt, lucky and
		// medama flags.
		menu_telop_hunt_target.Setup(_chara_id, GetComponent<NGUIUtilScalableUIRoot>(), _is_hunt_target, _is_lucky_monster, _medama_flg);

		// 配列に保持
		m_TelopHuntArray.Add(hunt_telop_obj);
	}

	/// <summary>
	/// ハントターゲットテロップを一斉に再生＋削除処理予約
	/// </summary>
	public void EndShowStartTargetTelop()
	{
		// Every pending telop plays its tween and destroys itself on completion; the list is
		// cleared so the next batch starts empty.
		foreach(GameObject telop in m_TelopHuntArray)
		{
			// テロップ削除処理
			MenuCommonAnimation menu_common_anime = telop.GetComponent<MenuCommonAnimation>();
			menu_common_anime.RunTween();
			menu_common_anime.OnCompeteFunc = () => {
				Destroy(telop);
			};
		}

		m_TelopHuntArray.Clear();
	}

	/// <summary>
	/// テロップ ハントotoの再生
	/// </summary>
	/// <param name="_chara_data"></param>
	/// <param name="_progress_num"></param>
	/// <param name="_target_num"></param>
	/// <param name="_end_action"></param>
	public void PlayHuntClearTelop(BattleCharaData _chara_data, uint _progress_num, uint _target_num, Action _end_action = null)
	{
		byte chara_id = _chara_data.charaId;

		// m_clearCharaID is created on first use and shared with PlayHuntLuckyMonsterTelop, so a
		// character gets at most one of either telop.
		if(m_clearCharaID != null){
			foreach(var id in m_clearCharaID){
				if(id == chara_id){
					return;
				}
			}
		}else{
			m_clearCharaID = new List<byte>();
		}
		m_clearCharaID.Add(chara_id);

		// The telop is anchored at the character's head.
		Vector3 pos = BattleManager.GetBattleChara(chara_id).HeadTransform.position;

		GameObject telop = CreateHuntTelop(pos);
		if(telop == null){
			return;
		}
		UILabelGradation label = telop.GetComponentInChildren<UILabelGradation>();
		if(label != null){
			string text = string.Empty;
			text += GameDataManager.SystemText.SearchTextString ("battle_telop_hunt_target_hunt");
			// The second line fills the count template with progress and target, e.g. 2 and 5.
			text += "\n" + string.Format(GameDataManager.SystemText.SearchTextString ("battle_telop_hunt_target_num"), _progress_num, _target_num);
			label.text = text;
		}

		//アニメ開始
		MenuCommonAnimation anim = telop.GetComponent<MenuCommonAnimation>();
		if(anim == null){
			return;
		}
		anim.RunTween();
		// Completion destroys the cloned telop, then calls the optional callback.
		anim.OnCompeteFunc = () => {
			UnityEngine.Object.Destroy(telop);
			if(_end_action != null){
				_end_action();
			}
		};
	}

	/// <summary>
	/// テロップ オポァオ甌ヘホ（オポァオ甌ヘ５　ヒハソネホネヒ）
	/// </summary>
	/// <param name="_chara_id"></param>
	/// <param name="_end_action"></param>
	public void PlayHuntLuckyMonsterTelop(byte _chara_id, Action _end_action = null)
	{
		byte chara_id = _chara_id;

		if(m_clearCharaID != null){
			foreach(var id in m_clearCharaID){
				if(id == chara_id){
					return;
				}
			}
		}else{
			m_clearCharaID = new List<byte>();
		}
		// Uses the same per-character check as PlayHuntClearTelop.
		m_clearCharaID.Add(chara_id);

		Vector3 pos = BattleManager.GetBattleChara(chara_id).HeadTransform.position;
		GameObject telop = CreateHuntTelop(pos);

		UILabelGradation label = telop.GetComponentInChildren<UILabelGradation>();
		if(label != null)
		{
			string msg = GameDataManager.SystemText.SearchTextString ("battle_telop_exp_rate");
			// The template is filled with LuckyMonsterManager.EXP_MAGNI.
			msg = string.Format(msg, LuckyMonsterManager.EXP_MAGNI);
			label.text = msg;
		}

		MenuCommonAnimation anime = telop.GetComponent<MenuCommonAnimation>();
		anime.RunTween();
		// The tween is chained: the first entry plays, then index 1 with no delay, and only after
		// that the telop is destroyed and the callback runs.
		anime.OnCompeteFunc = () => {
			anime.PlayListIndex = 1;
			anime.Delay = 0f;
			anime.RunTween();
			anime.OnCompeteFunc = () => {
				UnityEngine.Object.Destroy(telop);
				if(_end_action != null){
					_end_action();
				}
			};
		};
	}

	/// <summary>
	/// ハントテロップCREATE
	/// </summary>
	/// <param name="_pos"></param>
	private GameObject CreateHuntTelop(Vector3 _pos)
	{
		GameObject telop = GameObject.Instantiate(TelopHuntTargetClear) as GameObject;
		if(telop == null){
			return null;
		}
		telop.transform.parent = TelopHuntTargetClear.transform.parent;
		telop.transform.localScale = Vector3.one;
		telop.transform.localRotation = Quaternion.identity;

		//------------------
		// テロップの調整
		//------------------
		Vector3 SPos = GameManager.UIScalableWorldToScreenPos( gameObject.GetComponent<NGUIUtilScalableUIRoot>(), _pos + Vector3.up * 1f );
		// The point is lifted one world unit before projection, and x is held in [45,
		// Screen.width-45].
		SPos.x = (SPos.x<=45f)?45f:SPos.x;
		SPos.x = (SPos.x>=Screen.width-45f)?Screen.width-45f:SPos.x;
		// y is offset by 1136 as in the other telops, and z is left at 0.
		telop.transform.localPosition = new Vector3(SPos.x, 1136+SPos.y);

		telop.SetActive(true);

		return telop;
	}

	/// <summary>
	/// テロップ ハントotoの再生(ボス用)
	/// </summary>
	/// <param name="_is_hunt"></param>
	/// <param name="_is_lucky_monster"></param>
	/// <param name="_action"></param>
	public void PlayHuntClearBossTelop(bool _is_hunt, bool _is_lucky_monster, Action _action = null)
	{
		// テロップ再生
		TelopHuntTargetClearBoss.SetActive(true);
		MenuTelopHuntBoss menu_telop_hunt_boss = TelopHuntTargetClearBoss.GetComponent<MenuTelopHuntBoss>();
		// The boss telop is set up with fixed 1 and 1 values plus the hunt and lucky flags.
		menu_telop_hunt_boss.Setup(1, 1, _is_hunt, _is_lucky_monster);

		//アニメ開始
		MenuCommonAnimation anime = TelopHuntTargetClearBoss.GetComponent<MenuCommonAnimation>();
		anime.RunTween();
		menu_telop_hunt_boss.Play();
		// After the first tween, index 1 plays after a 1.0 s delay, and its completion is handed
		// straight to _action; this method does not deactivate the telop.
		anime.OnCompeteFunc = () => {
			anime.PlayListIndex = 1;
			anime.Delay = 1.0f;
			anime.RunTween();
			anime.OnCompeteFunc = _action;
		};
	}
}
