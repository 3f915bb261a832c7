/*
 * Loads the effect resources a battle needs, runs the battle's per-frame update, and answers
 * static questions about characters and the current battle. Update runs only after setup has
 * finished and while the battle is not paused. It calls the data, camera, menu, running-command,
 * event, task, status-effect, effect and sound updates in that fixed order, so later steps see
 * timers and flags already changed in the same frame. The static accessors reach the single
 * instance through m_this. Character ids carry the side in bit 0x10 and the slot plus one in the
 * low bits, and m_btlData stores players first with enemies from offset BTL_MEMBER_NUM. End writes
 * battle HP and MP back into the party, stops music, unloads textures and starts the end-of-battle
 * server request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PlayType = DropDiceManager.PlayType;
using System;
using System.Linq;

// 戦闘の進行などを管理するクラス
public partial class BattleManager : MonoBehaviour
{
	#region メソッド
	// エフェクト読み込み
	void LoadEffect()
	{
		// サークルエフェクトを読み込む
		if (m_strEffCircle != null) {
			// The circle effect is requested only when its name is set; every other request in
			// this method is made without a null check on the name.
			EffectManager.LoadResourceRequest (m_strEffCircle, EffectManager.GROUP_ID.COMMAND_EFF);
		}

		// メダルエフェクト
		EffectManager.LoadResourceRequest (m_menuBattleIcon.EffMedalTouchName, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (m_menuBattleIcon.EffMedalAttachName, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (m_menuBattleIcon.EffMedalPurposeAttachName, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (m_menuBattleIcon.EffMedalBeamName, EffectManager.GROUP_ID.COMMAND_EFF);

		// ダイスエフェクトを読み込む
		m_dropDice.SendMessage ("LoadResource");

		// All battle effects go into the COMMAND_EFF group.
		EffectManager.LoadResourceRequest (m_strEffHit, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (m_strEffGuard, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (m_strEffSkillInvoke, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (m_strEffSlash, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (m_strEffCritical, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (m_strEffDeath, EffectManager.GROUP_ID.COMMAND_EFF);
		// A literal effect name is requested here next to the named fields, in the same group.
		EffectManager.LoadResourceRequest ("eo001400", EffectManager.GROUP_ID.COMMAND_EFF);

		// テレサ用エフェクトを読み込んでおく
		EffectManager.LoadResourceRequest ("eb040000", EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest ("eb040100", EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest ("eb040200", EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest ("eb040300", EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest ("eb040400", EffectManager.GROUP_ID.COMMAND_EFF);

		// 盾エフェクトを読み込んでおく
		EffectManager.LoadResourceRequest (BattleChara.GuardEffName, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (BattleChara.RedGuardEffName, EffectManager.GROUP_ID.COMMAND_EFF);

		// リフレクトエフェクトを読み込んでおく
		EffectManager.LoadResourceRequest (BattleChara.ReflectAtkEffName, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (BattleChara.ReflectMagEffName, EffectManager.GROUP_ID.COMMAND_EFF);

		// チャージエフェクトを読み込んでおく
		EffectManager.LoadResourceRequest (BattleChara.ChargeEffName, EffectManager.GROUP_ID.COMMAND_EFF);
		EffectManager.LoadResourceRequest (BattleChara.ChargeUpEffName, EffectManager.GROUP_ID.COMMAND_EFF);

		//属性エフェクトを読み込んでおく
		foreach( string effName in m_strEffHitElement ){
			// Each name in the element hit array is requested; an empty array requests nothing.
			EffectManager.LoadResourceRequest(effName, EffectManager.GROUP_ID.COMMAND_EFF);	
		}

		//属性エフェクトを読み込んでおく
		foreach( string effName in m_strEffHitReflect ){
			EffectManager.LoadResourceRequest(effName, EffectManager.GROUP_ID.COMMAND_EFF);	
		}

		// 敵撃破用エフェクトを読み込んでおく
		for (int i = 0; i < 9; i++) {	// 00~08
			// Nine names are built by putting the digit i between a fixed prefix and suffix; for
			// example, i = 3 gives "eb070300".
			EffectManager.LoadResourceRequest ("eb070" + i + "00",	EffectManager.GROUP_ID.COMMAND_EFF);	
		}
	}

	/// <summary>
	/// Requests the effects of one battle command for up to four phases: start, invoke, bullet and
	/// hit. Only phases whose data is present are requested, and each name is also recorded through
	/// AddLoadEffectName.
	/// </summary>
	void LoadCommandEffect( GDSBtlCmd.Data _cmdData, GameDataCommon.ELEMENT _element = GameDataCommon.ELEMENT.NONE )
	{
		// A command with no effect data loads nothing.
		if (_cmdData.effectBtlCmd == null)
		{

			return;
		}

		string eff_name = null;


		if (_cmdData.effectBtlCmd.start != null)
		{

			// The element is passed so that the same command can resolve an element-specific
			// effect name; the default is ELEMENT.NONE.
			eff_name = _cmdData.effectBtlCmd.start.GetEffectName (_element);
			EffectManager.LoadResourceRequest (eff_name, EffectManager.GROUP_ID.COMMAND_EFF);
			AddLoadEffectName (eff_name);
		}

		if (_cmdData.effectBtlCmd.invoke != null)
		{

			eff_name = _cmdData.effectBtlCmd.invoke.GetEffectName (_element);

			EffectManager.LoadResourceRequest (eff_name, EffectManager.GROUP_ID.COMMAND_EFF);
			AddLoadEffectName (eff_name);
		}

		if (_cmdData.effectBtlCmd.bullet != null)
		{

			eff_name = _cmdData.effectBtlCmd.bullet.GetEffectName (_element);

			EffectManager.LoadResourceRequest (eff_name, EffectManager.GROUP_ID.COMMAND_EFF);
			AddLoadEffectName (eff_name);
		}

		if (_cmdData.effectBtlCmd.hit != null)
		{

			eff_name = _cmdData.effectBtlCmd.hit.GetEffectName (_element);

			EffectManager.LoadResourceRequest (eff_name, EffectManager.GROUP_ID.COMMAND_EFF);
			AddLoadEffectName (eff_name);
		}
	}

	/// <summary>
	/// エフェクトのリソースを返します.
	/// </summary>
	/// <returns>エフェクトのリソース</returns>
	/// <param name="_name">エフェクトの名前</param>
	public static GameObject GetEffectResource( string _name ){
		// Returns null when the manager instance is gone (Unity's destroyed-object check) or when
		// no name is given; otherwise the lookup is left to EffectManager.
		if(!m_this || _name == null)
			return null;

		return EffectManager.GetResource(  _name);
	}

	// バトル終了
	public static void End()
	{
		// プレイヤーデータのキャラ情報を設定
		GDDPlayerData playerData = PlayDataManager.PlayerData;
		// Once a slot fails the level check, every later slot also takes the full-recovery branch,
		// because this flag is never cleared.
		bool isGuestSkip = false;
		GDDCharaStatus[] partyStatus = playerData.PartyStatus;
		GDSRideConfig.RideData rideData = playerData.GetRideData ();

		// プレイヤー側
		int playerMax = playerData.PartyNum;
		// Party index i and m_btlData index i must refer to the same character, since players
		// occupy the front of m_btlData.
		for (int i = 0; i < playerMax; i++)
		{
			GDDCharaStatus chara = partyStatus[i];
			BattleCharaData charaData = m_this.m_btlData[i];
			// A slot is written back only when its battle level matches its current job level.
			// Level sync is applied except in grand boss battles.
			if( isGuestSkip == false && charaData.Lv == chara.GetCurJobLvWithLvSync( IsGrandBossBattle() == false ) )
			{
				// The maxima use the same grand-boss switch as the level check, so clamping and
				// healing below use the same level basis.
				ushort max_hp = chara.GetMaxHp( IsGrandBossBattle()==false );
				ushort max_mp = chara.GetMaxMp( IsGrandBossBattle()==false );
				// HPとMPを戦闘の結果に更新する
				if( IsGrandBossBattle() == false ){
					// In grand boss battles the HP and MP lost in battle are not written back, so
					// the stored values stay as they were before the battle.
					chara.NowHp = (ushort)charaData.Hp;
					chara.NowMp = (ushort)charaData.Mp;
				}

				// A loss restores full HP and MP. Any other result leaves the HP, but raises zero
				// HP to 1.
				if( playerData.BattleResult == BattleResult.LOSE ){
					chara.NowHp = max_hp;
					chara.NowMp = max_mp;
				}else if( chara.NowHp <= 0 ){
					//負けていないがHPが足りていないなら1に復帰させる
					chara.NowHp = 1;
				}

				// 相棒スキルが発動してたら、回復させる
				if ((rideData != null)
					&& (playerData.BattleResult == BattleResult.WIN) 
					&& (GetBattleType() == BTL_TYPE.NORMAL)
					&& (rideData.RideSkillData.SkillType == GDSRideConfig.RideSkillType.AfterBtlHeal))
				{
					// The parameter is stored multiplied by 100. For example, 30 becomes 0.3, and
					// with max HP 200 that heals 60 HP before clamping to the maximum.
					float healRate = rideData.RideSkillData.GetParamInt (0) / 100f;	// 100倍で数値が入ってる
					chara.NowHp += (ushort)(max_hp * healRate);
					if (chara.NowHp > max_hp)
					{
						chara.NowHp = max_hp;
					}
					chara.NowMp += (ushort)(max_mp * healRate);
					if (chara.NowMp > max_mp)
					{
						chara.NowMp = max_mp;
					}
				}

				// 戦闘終了後の半回復処理
				if (playerData.BattleResult == BattleResult.WIN || playerData.BattleResult == BattleResult.LOSE )
				{
					// A win or a loss then adds half of max HP, capped at the maximum. For
					// example, HP 40 of 100 becomes 90. After a loss HP is already full, so it
					// stays full. Other results skip this step.
					chara.NowHp = (ushort)Mathf.Min(chara.NowHp + (int)(max_hp * 0.5f), max_hp);
				}

			}else{
				// Full HP and MP recovery is used for mismatched slots instead of copying battle
				// values.
				chara.RecoverHpMp();
				// ゲストはスキップ
				isGuestSkip = true;
			}
		}

		// BGM停止
		SoundData bgm = SoundManager.GetBGM();
		if (bgm != null)
		{
			// The current BGM fades out over 0.3 in SoundData's units.
			bgm.Stop(0.3f);
		}

		// 登録されているテクスチャを破棄
		IconManager.UnloadRequestTextureAll();

		// クエスト進捗表示用の情報をクリアしておく
		m_this.m_huntQuestProgressList.Clear ();

		// サーバーリクエスト
		m_this.StartCoroutine(RequestBattleEndNetwork(null,PlayType.Skip_Tsudura));
		// The end flag is set as soon as the request coroutine starts, not when the request
		// finishes.
		m_this.m_IsEnd = true;
	}
	// バトル強制終了
	System.Collections.IEnumerator DeadEndReturnTown()
	{
		// Waits one frame before ending the battle.
		yield return null;
		End ();
	}

	//戦闘その場終了
	System.Collections.IEnumerator ForceEnd( BattleResult btl_rst )
	{
		// The result is set first, because End reads BattleResult to decide how HP and MP are
		// restored.
		PlayDataManager.PlayerData.BattleResult = btl_rst ;
		m_menuBattleIcon.FinalizeMenu ();	

		// Deleting all timed events keeps them from firing during the wait below.
		m_timeEventManager.DeleteAll ();

		// WaitForSeconds counts scaled time, so a changed Time.timeScale lengthens or shortens
		// this pause.
		yield return new WaitForSeconds (1.5f);

		//すぐにBGM落とす
		SoundManager.StopBGM (0f);
		// BGM is stopped at once before End, so there is no fade tail.
		End ();
	}

	/*!
	 * @brief タスクの更新.
	 */
	void UpdateTask ()
	{
		// The operation panel is re-enabled only when BattleTask.Update reports true and no tasks
		// remain.
		if(BattleTask.Update () == true && BattleTask.taskNum <= 0){
			//タスクが全て終了したので、操作画面表示
			m_menuBattleIcon.WaitPanelEvent(false);
		}
	}


	/*!
	 * @brief カメラの更新.
	 */
	void UpdateCamera ()
	{
		if ( m_bLockCamera ) {
			// While the camera is locked, SetMovePos(null, true) is repeated every frame; when
			// unlocked, this method does nothing.
			m_btlCamera.SetMovePos (null,true);
			return;
		}
	}
	
	/*!
	 * @brief データの更新(各データの情報に対しての更新)
	 */
	void UpdateData()
	{
		
		// Moves Time.timeScale back to 1 in real time. Dividing deltaTime by the scale recovers
		// unscaled seconds; for example, a scale of 0.5 with deltaTime 0.0083 gives about 0.0167.
		if( m_resetTimeScale == true ){
			float t_Val = UnityEngine.Time.timeScale;
			// The scale is clamped to 0.01 so that the division never divides by zero.
			if(t_Val <0.01f) t_Val = 0.01f;
			float t_Time =  Time.deltaTime / t_Val; 
			// A non-positive step falls back to one frame at 60 fps.
			if( t_Time <= 0 ) t_Time = 1.0f / 60.0f;

			// m_waitResetTimeScale is a real-time delay that must run out before the scale starts
			// to move.
			m_waitResetTimeScale -= t_Time;	// 0.5 timescaleの時1秒で進んで欲しい。

			if(m_waitResetTimeScale <= 0)
			{
				// The scale moves toward 1 from below or above by m_resetTimeScaleSpeed per real
				// second, then snaps to 1 and clears the flag. For example, 0.5 with speed 2 and a
				// step of 0.0167 gives about 0.533.
				if( t_Val < 1.0f){
                    t_Val += m_resetTimeScaleSpeed * t_Time;	//!< double_timter対応
                    if( t_Val >= 1.0f){
						t_Val = 1.0f;
						m_resetTimeScale = false;
					}
				}else{
					t_Val -= m_resetTimeScaleSpeed * t_Time;	//!< double_timter対応
					if( t_Val <= 1.0f){
						t_Val = 1.0f;
						m_resetTimeScale = false;
					}
				}

				UnityEngine.Time.timeScale = t_Val;
				// The delay is zeroed so that later frames keep adjusting without waiting again.
				m_waitResetTimeScale =0;
			}
		}

		bool bNextTurn = false;

		// イベント実行が無効かどうか
		bool bEventEnable = isEnableUpdateTime;
        // Timers and events stop when no player character is alive.
        if (GetActiveCharaNum(false) <= 0) {
            bEventEnable = false;
        }
		
		// The active-turn flag starts as the inverse of isEnableUpdateTime. Checks below can only
		// set it to true during this method.
		m_activeTurn = !isEnableUpdateTime;

		// 発動中のコマンドが残っていたらアクティブターンにしてアクションステート復帰を禁止
		if ( m_runCmdInfoList.Count > 0 || m_reserveEventList.Count > 0 ) {
			// Commands still running or events still reserved keep the turn active.
			m_activeTurn = true;
		}
		
		// Despite its name, this becomes true once some living player is neither paralyzed nor
		// asleep.
		bool bPlayerNoAct = false;	// プレイヤー側で行動できる対象がいるか

		// 各データを見て、値を更新する
		foreach (BattleCharaData charaData in m_btlData)
		{
			if( charaData == null ) {
				continue;
			}

			// 時間が無効でなければ行動待ち時間を減らす
			if ( bEventEnable ) {

				// バトルターンモードの場合は更新時間を制限
				if ( DebugParamPlugins.IsEnableBattleTurnMode == false || bPlayerNoAct == false ) {

					// Paralyzed or sleeping characters keep their wait time. Others lose scaled
					// deltaTime, floored at 0. In battle turn mode, entries later in the loop stop
					// once a player able to act has been found; because players come first, that
					// freezes enemy timers.
					if ( (charaData.SteffFlag & ((ulong)BattleCharaDataBase.STEFF.PARALYSIS )) == 0u && 
						(charaData.SteffFlag & ((ulong)BattleCharaDataBase.STEFF.SLEEP )) == 0u ) {
						// 減算しているので負の値にならないように調整
						float t_nextActTime = charaData.nextActTime;
						t_nextActTime -= Time.deltaTime;
						if( t_nextActTime < 0f )
						{
							t_nextActTime = 0f;
						}
						charaData.nextActTime = t_nextActTime;
					}
				}
			}

			// アタックフィーバー中は攻撃時間加速状態にする
			if ( IsAttackFever() )
			{
				// During attack fever, guard is cleared for everyone, and players also have their
				// no-action status cleared by slot index.
				charaData.ClearGuardMode();

				if( IsEnemy( charaData.charaId ) == false ){
					ClearNoActSteffIndex( (uint)GetCharaIndex( charaData.charaId ) );
				}
			}
			else
			{
				// A pending pose or animation swap keeps the turn active.
				if ( ( charaData.SteffFlag & ( (ulong)BattleCharaDataBase.STEFF.REQUEST_POSE_SWAP ) ) != 0u ||
				     ( charaData.SteffFlag & ( (ulong)BattleCharaDataBase.STEFF.REQUEST_ANIM_SWAP ) ) != 0u )
				{
					m_activeTurn = true;
				}
			}

            // 行動中のフラグをリセットする
            charaData.isPlayingAct = false;
            // 発動中のアクションが終わるまでは復帰させない
            BattleChara chara = GetBattleChara(charaData.charaId);
            if (chara != null)
            {
                BattleChara.FLAG flag = chara.GetFlagStatus();
                bool isFlagDeath = (flag == BattleChara.FLAG.DEATH);
                // When the view's death flag disagrees with the data, it is forced to match only
                // if no action, reaction or revival retry is still in flight; otherwise that
                // action is left to settle it.
                if (charaData.isDeath != isFlagDeath)
                {
                    if (chara.IsReserveAction(true) == false && chara.playAction == null && m_waitRetryRevival == false && chara.IsReserveReaction() == false )
                    {
                        // ここの通りは調査用の仕様にする
                        Debug.Log("*****[WARNING] BattleManager.UpdateData() Cancel Death Status BattleChara[" + chara.charaId + "] Death[" + charaData.isDeath + "]");
                        chara.SetFlagStatus(charaData.isDeath ? BattleChara.FLAG.DEATH : BattleChara.FLAG.NORMAL);
                    }
                }

                // isPlayingAct is reset for every entry each frame and set again only while an
                // attack action is playing.
                if (chara.playAction != null && chara.playAction.actType == BattleChara.TYPE.ATTACK ) {
                    charaData.isPlayingAct = true;
                    m_activeTurn = true;
                }
			
                // ステータスエフェクトフラグのコピー
                chara.SteffFlag = charaData.SteffFlag;
			}
	
			// 敵のみCTを回す
			if ( IsEnemy(charaData.charaId) ) {
				
				// CTが終了したか判定
				charaData.UpdateNextActTime();

                // After the demo has ended, a zero command at index 1 advances the enemy's turn
                // count, resets its wait time and draws a new command at random.
                if (charaData.GetCommand(1) == 0 && m_IsDemoEnd == true) {
                    charaData.AddTurnCount();
                    charaData.ResetWaitTime();
                    charaData.RandomCommand();
                }

                if (!charaData.isDeath && 0.0f >= charaData.nextActTime && charaData.IsSteffSleepStun() == false && charaData.IsSteffRequestSwap() == false)
                {
					bNextTurn = true;
				}

                // A command is sent only while events are enabled and the enemy is alive and
                // allowed to act. It also needs hdlTask to be 0, so each enemy has at most one
                // pending command.
                if (bEventEnable == true && charaData.isDeath == false && charaData.isEnableAct == true && charaData.hdlTask == 0 )
                {
                    // 強制命令
					bNextTurn = true;

                    bool is_send_cmd = false;
                    int send_cmd = 0;

                    // Priority runs BUFF_DURABLE_2_SKIP, then CHANGE_PAT_COM, then
                    // CHANGE_NORMAL_ATTACK, then the regular run command. Under the first flag, a
                    // normalAttackEventCmd of 0 or -1 sends command 0, and any other value is sent
                    // as it is.
                    if ((charaData.SteffFlag & (ulong)BattleCharaDataBase.STEFF.BUFF_DURABLE_2_SKIP) != 0)
                    {
                        int t_normal_cmd = (int)charaData.normalAttackEventCmd;
                        // 再行動を禁止
                        if ( t_normal_cmd != 0 ) {
                            if ( t_normal_cmd != -1 ) {
                                send_cmd = t_normal_cmd;
                            }
                            is_send_cmd = true;
                        } else{
                            is_send_cmd = true;
                        }
                    } else if ((charaData.SteffFlag & (ulong)BattleCharaDataBase.STEFF.CHANGE_PAT_COM) != 0)
                    {
                        // 強制チェンジパタン
                        is_send_cmd = true;
                        send_cmd = 42000001;
                    } else if ((charaData.SteffFlag & (ulong)BattleCharaDataBase.STEFF.CHANGE_NORMAL_ATTACK) != 0)
                    {
                        // 強制通常攻撃
                        is_send_cmd = true;
                        send_cmd = 42000008;
                    }

                    if (is_send_cmd == false)
                    {
                        // A zero run command sends nothing and leaves hdlTask at 0, so it is tried
                        // again next frame.
                        send_cmd = (int)charaData.GetRunCommand();
                        if (send_cmd != 0) {
                            is_send_cmd = true;
                        }
                    }

                    if (is_send_cmd == true) {
                        // 命令を送る
                        charaData.hdlTask = AddEventCommand(charaData.charaId,(uint)send_cmd);
                    }
				}
                // ガードブレイク命令を処理する
                if ((charaData.SteffFlag & (
                    (ulong)BattleCharaDataBase.STEFF.GUARD|
                    (ulong)BattleCharaDataBase.STEFF.RED_GUARD
                )) != 0u && charaData.isGuardClearWait==true )
                { 
                    // An enemy that is guarding and waiting for its guard to clear keeps the turn
                    // active while the living players are searched for a guard breaker.
                    m_activeTurn = true;
                    // 所属しているプレイヤーに対し、ガードブレイクしているかチェックする。
                    BattleChara[] activePlayers = GetActiveBattleCharaAll(false);
                    bool t_isGuardBreaker = false;
                    byte t_callerChara=0;
                    if (activePlayers != null) {
                        foreach (BattleChara player in activePlayers) {
                            BattleCharaData playerData = GetBattleData(player.charaId);
                            if (playerData != null && playerData.isGuardBreaker == true ) {
                                t_isGuardBreaker = true;
                                t_callerChara = player.charaId;
                                break;
                            }
                        }
                    }
                    // ガードブレイク判定
                    if (t_isGuardBreaker == false ) {
                        // With no guard breaker among the living players, the guard and its wait
                        // flag are cleared so the enemy is not left stuck.
                        Debug.LogError("Guard Break is not Exist!!!!!");
                        charaData.ClearGuardMode();
                        charaData.isGuardClearWait = false;
                    }
                }
			} else {
				if( charaData.isDeath == false ) {
					// A player counts as able to act when alive and neither paralyzed nor asleep.
					bPlayerNoAct |= ( charaData.SteffFlag & ( (ulong)BattleCharaDataBase.STEFF.PARALYSIS ) ) == 0u && 
									( charaData.SteffFlag & ( (ulong)BattleCharaDataBase.STEFF.SLEEP ) ) == 0u;
				}
			}
		}

		// With no player able to act, the turn is forced active.
		if ( bPlayerNoAct == false ) {
			m_activeTurn = true;
		}

		// 実時間でイベントタイマを減算させる
		if ( bEventEnable && m_timeEventManager != null) {
			// Normally event timers advance by scaled deltaTime. In turn mode they advance by
			// m_turnUpdateTime when a player can act, which freezes them if that value is 0.
			// Otherwise they advance by the larger of the two. m_turnUpdateTime is then consumed.
			float t_updateTime = Time.deltaTime;
			if ( DebugParamPlugins.IsEnableBattleTurnMode ) {
				if ( bPlayerNoAct || m_turnUpdateTime > Time.deltaTime ) {
					t_updateTime = m_turnUpdateTime;
				}
				m_turnUpdateTime = 0f;

				if ( bPlayerNoAct == false ) {
					// The menu receives deltaTime only while no player can act.
					m_menuBattleIcon.AddDeleteJustSystemTime(Time.deltaTime);
				}
			}
			m_timeEventManager.Update(t_updateTime);
		}
	}

	/*!
	 * @brief メニュー表示の更新.
	 */
	void UpdateMenu ()
	{
		// Nothing is drawn while the menu is disabled.
		if (m_enableMenu == false) {
			return;
		}

		UpdateEnemyStatusPos (false);

		for (int i = 0; i < BattleManager.BTL_ENEMY_NUM; i++) {
			// Enemy rows start at offset BTL_MEMBER_NUM in m_btlData.
			BattleCharaData charaData = m_btlData [BattleManager.BTL_MEMBER_NUM + i];
			if( charaData == null ) {continue;}
			// Progress is 1 minus nextActTime divided by 5. For example, 2 seconds left gives 0.6,
			// and 0 gives 1.
			m_menuEnemyStatus.UpdateEnemyAttackProgress(
				i
				,(charaData.isDeath == false)
                ,(1 - (charaData.nextActTime / 5.0f))
			);
		}
	}

	/*!
	 * @brief 発動中コマンドの更新.
	 */
	void UpdateRunCmdInfo ()
	{
		if( m_runCmdInfoList.Count <= 0 ){
			return;
		}
		
		// 逆順で回して、効果が終了してたら終了させる
		for (int i = m_runCmdInfoList.Count - 1; i >= 0; i--) {

			// Indexes that are no longer valid are skipped if the list shrank by more than one
			// entry in an earlier step.
			if( m_runCmdInfoList.Count <= i){
				continue;
			}
			RunCmdInfo cmdInfo = m_runCmdInfoList[i];

			bool bContinue = false;

			BattleChara chara = cmdInfo.btlChara;
			if( chara != null){
				// The entry stays alive while its character still owns the action handle.
				BattleChara.Action actData = chara.GetAction(cmdInfo.hdlAction);
				if( actData != null ){
					bContinue = true;
				}
			}

			if( cmdInfo.effHitObj == null ){
				// With no hit objects yet, the invoke effect plays either on a retry or once the
				// action is gone and the effect has not been called. A successful play keeps the
				// entry only when IsEffectHit is set; a failed play keeps it only on a retry with
				// IsEffectHit.
				if( cmdInfo.retryInvokeEffect || (cmdInfo.callInvokeEffect == false && bContinue == false ) ){	// Effectのみリトライでも可 && アクションはもうすでにいないキャラでも可
					cmdInfo.callInvokeEffect = true;

					if( PlayEffectInvoke( chara , GetBattleChara( cmdInfo.targetId ) , cmdInfo ) ){
						if( cmdInfo.IsEffectHit ){
							bContinue = true;
						}
					}else{
						if( cmdInfo.retryInvokeEffect && cmdInfo.IsEffectHit)
						{
							bContinue = true;
						}
					}
				}
			}else{
				// Once hit objects exist, the entry lives while IsEffectHit is set and any object
				// is still active in the hierarchy.
				if( cmdInfo.IsEffectHit ){
					foreach( GameObject obj in cmdInfo.effHitObj ){
						if( obj != null && obj.activeInHierarchy){
							bContinue = true;
							break;
						}
					}
				}
			}

			if( bContinue == false ){
				// The attack is ended before its entry is deleted.
				EndAttack( chara , cmdInfo );
				DeleteRunCmdInfo( cmdInfo );
			}
		}
	}

    /// <summary>
    /// Turns status-flag changes into status-effect events for each character.
    /// </summary>
    void UpdateStEffect() {
        foreach (BattleCharaData charaData in m_btlData) {
            if (charaData == null) {
                continue;
            }
            // イベントを追加する
            BattleChara t_chara =  GetBattleChara(charaData.charaId);
            if (t_chara != null) {
                ulong prev = t_chara.PrevStEffFlg;
                ulong now = t_chara.SteffFlag;
                // XOR gives the bits that changed. For example, prev 0110 and now 0011 give 0101:
                // bit 0 was added and bit 2 was removed.
                ulong disp = (now ^ prev);
                ulong now_disp = charaData.ApplyNowFrameSteffFlg;
                if (disp > 0uL || now_disp > 0uL) {
                    // These are the changed bits that are now set, meaning the newly added
                    // statuses.
                    ulong now_or_nowframe = (now & disp);
                    for (int i = 0; i < 64; i++)
                    {
                        ulong roll_flg = 1uL << i;
                        // 対象外
                        if ( (roll_flg & (ulong)BattleCharaDataBase.STEFF.ENEMY_SPECIAL_ACT) != 0uL ) {
                            continue;
                        }

                        // A newly set bit, or one applied this frame even if it was already set,
                        // raises an add event. A changed bit that is now clear raises a removal
                        // event.
                        if ((roll_flg & now_or_nowframe) > 0uL || (roll_flg & now_disp) > 0uL) {
                            AddEventStatusEffect( charaData.charaId , false , (BattleCharaData.STEFF)roll_flg );
                        } else if ((roll_flg & disp) > 0uL && (roll_flg & now_or_nowframe) == 0uL) {
                            AddEventStatusEffect(charaData.charaId, true, (BattleCharaData.STEFF)roll_flg);
                        }
                    }
                }
            }
            // The per-frame applied flags are cleared for every data entry, including entries with
            // no view.
            charaData.ApplyNowFrameSteffFlg = 0;
        }
    }

	
	/*!
	 * @brief エフェクトの更新.
	 */
	void UpdateEffect ()
	{
		// サークルエフェクト
		if (m_effCircle != null) {
			// DontRequireReceiver avoids an error when no receiver handles LiveRequest.
			m_effCircle.SendMessage ("LiveRequest", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/*!
	 * @brief サウンド関係の更新.
	 */
	void UpdateSound ()
	{
		if( !m_this ) {return;}
		// Sound is not updated at all during a forced loss.
		if( IsBattleForceLose() ){return;}

		// グランドボスの場合フェーズに応じてBGM更新
		if ( IsGrandBossBattle() && m_this.m_bgm != null) {
			// 両方逝ってしまったタイミングで音を切りたいのでEndで行っています
			if (GetActiveCharaNum(true) > 0 && GetActiveCharaNum(false) > 0) {
				// A zero death-trap BGM id turns off all grand-boss music switching. Switching
				// also happens only while both sides still have living characters.
				if ( BGM_GRAND_BOSS_DEATH_TRAP != 0) {

					int current_bgm_id = m_this.m_bgm.GetSoundID ();
					bool is_grand_boss_attention_death_trap = CheckGrandBossAttentionDeathTrap ();

					if (!is_grand_boss_attention_death_trap) {
						// The phase BGM is looked up by name with the phase plus one, so phase 0
						// looks up "bgm_btl_grand_boss_phase1".
						int phase_bgm_id = GameDataManager.SoundData.SearchBGMID ("bgm_btl_grand_boss_phase" + (m_grandBossPhase + 1));
						if (current_bgm_id != phase_bgm_id) {
							// Popping restores the BGM that was pushed when the death-trap music
							// started.
							SoundManager.PopBGM (0.3f, 0f);
							m_this.m_bgm = SoundManager.GetBGM ();
						}
					} else {
						if (current_bgm_id != BGM_GRAND_BOSS_DEATH_TRAP) {
							// The current BGM is pushed so that it can be popped back once the
							// warning ends.
							SoundManager.PushBGM (0f);
							m_this.m_bgm = SoundManager.Play (SND_TYP.BGM, BGM_GRAND_BOSS_DEATH_TRAP);
						}
					}
				}
			}
		}

		if( m_btlData != null && m_this.m_bgm != null ){
			foreach (BattleCharaData charaData in m_btlData) {
                if (charaData != null && charaData.isBoss == true && IsGrandBossBattle () == false ) {
					// prevState holds the boss HP state from the previous frame, so fades are issued
					// only when the state changes.
					BOSS_HP_STATE prevState = m_boss_hp_state;
					// At or below 0.33 of max HP the state is PINCH, at or below 0.66 it is
					// INJURY, and above that it is HEALTH. For example, 500 of 1000 gives INJURY.
					// With several boss entries, each one in turn overwrites the same shared
					// state.
					float current_rate = (float)charaData.Hp / (float)charaData.MaxHp;
					if ( current_rate <= 0.33f ) {
						m_boss_hp_state = BOSS_HP_STATE.PINCH;
					} else if (current_rate <= 0.66f) {
						m_boss_hp_state = BOSS_HP_STATE.INJURY;
					} else {
						m_boss_hp_state = BOSS_HP_STATE.HEALTH;
					}

					if (m_boss_hp_state != prevState ) {
						if (m_boss_hp_state == BOSS_HP_STATE.HEALTH ) {
							// Each state crossfades three AISAC controls over 3, raising one to 1
							// and lowering the other two to 0.
							m_this.m_bgm.FadeAISAC ((uint)AISAC.BTL_BGM_HP_HAGE, 1f, 3f);
							m_this.m_bgm.FadeAISAC ((uint)AISAC.BTL_BGM_HP_TAIHEN, 0f, 3f);
							m_this.m_bgm.FadeAISAC ((uint)AISAC.BTL_BGM_HP_PINCH, 0f, 3f);
						} else if (m_boss_hp_state == BOSS_HP_STATE.INJURY ) {
							m_this.m_bgm.FadeAISAC ((uint)AISAC.BTL_BGM_HP_HAGE, 0f, 3f);
							m_this.m_bgm.FadeAISAC ((uint)AISAC.BTL_BGM_HP_TAIHEN, 1f, 3f);
							m_this.m_bgm.FadeAISAC ((uint)AISAC.BTL_BGM_HP_PINCH, 0f, 3f);
						} else if( m_boss_hp_state == BOSS_HP_STATE.PINCH ) {
							m_this.m_bgm.FadeAISAC ((uint)AISAC.BTL_BGM_HP_HAGE, 0f, 3f);
							m_this.m_bgm.FadeAISAC ((uint)AISAC.BTL_BGM_HP_TAIHEN, 0f, 3f);
							m_this.m_bgm.FadeAISAC ((uint)AISAC.BTL_BGM_HP_PINCH, 1f, 3f);
						}
					}
				}
			}
		}
	}
	
	/*!
	 * @brief 更新.
	 */
	void Update ()
	{
		// Nothing updates until setup is finished, or while the battle is paused.
		if (m_isEndSetup == false || m_IsPause == true ) {
			return;
		}
	
		// 各データの更新
		UpdateData ();
	
		// カメラの更新
		UpdateCamera ();
	
		// UI表示の更新
		UpdateMenu ();
	
		// 発動中のコマンドの更新
		UpdateRunCmdInfo ();
		
		// イベント
		UpdateEvent();
		
		// タスクの更新
		UpdateTask();

        // ステータスエフェクトの更新
        UpdateStEffect();

		// エフェクトの更新
		UpdateEffect();

		// サウンドの更新
		UpdateSound ();
	}

	/*!
	 * @brief 遅延更新.
	 */
	void LateUpdate ()
	{
	}

    /// <summary>
    /// バトル制御オブジェクトを取得する。
    /// </summary>
	public static GameObject GetBattleManagerObject() {
        // Unity's object comparison also treats a destroyed manager as absent.
        if (m_this == false) {
            return null;
        }
		return m_this.gameObject;
	}

    /// <summary>
    /// 現在行動キャラを取得する
    /// </summary>
	public static byte GetCurrentCharaID() {
		return m_this.m_currentCharaId;
	}
    /// <summary>
    /// 現在行動キャラを設定する
    /// </summary>
	public static void SetCurrentCharaID(byte _charaId){
		m_this.m_currentCharaId = _charaId;
	}
    /// <summary>
    /// 攻撃対象キャラを取得する
    /// </summary>
	public static byte GetAttackerCharaID() {
		// Returns m_nextCharaId, the same field that SetAttackerCharaID writes.
		return m_this.m_nextCharaId;
	}
    /// <summary>
    /// 攻撃対象キャラを設定する
    /// </summary>
	public static void SetAttackerCharaID(byte _id){
        m_this.m_nextCharaId = _id;
    }
    /// <summary>
    /// 対象変更を設定する
    /// </summary>
    public static void SetReserveCharaChangeID(byte _id) {
        // The reserved target is kept in its own field, which the getters here do not read.
        m_this.m_reserveNextCharaId = _id;
    }
    /// <summary>
    /// 攻撃対象のキャラのIDを取得する。(プレイヤー:0~2 敵:0~2 アタックフィーバー:-1 どちらも取れない場合は-1）
    /// </summary>
    public static int GetAttackerCharaIndex() {
        // During attack fever no single target exists, so -1 is returned. An id of 0 also gives -1
        // through GetCharaIndex.
        if (IsAttackFever()) {
            return -1;
        }
        return GetCharaIndex(m_this.m_nextCharaId);
    }

	/// <summary>
	/// バトルイベントを行うかどうか.
	/// </summary>
	static bool IsEnableBattleEvent(bool _win = true)
	{
		// For a loss, only dungeon boss or grand boss battles qualify. After that, the enemy type
		// must be BOSS.
		if ( _win == false && IsDungeonBoss() == false && IsGrandBossBattle() == false) {
			return false;
		}
		return GetEnemyType() == ENEMY_TYPE.BOSS;
	}

	/// <summary>
	/// 逃げることが可能かどうか.
	/// </summary>
	public static bool IsEnableEscape()
	{
		// Escape is blocked for both BOSS and ZAKOBOSS.
		return GetEnemyType() != ENEMY_TYPE.BOSS && GetEnemyType() != ENEMY_TYPE.ZAKOBOSS;
	}
	
	/// <summary>
	/// 現在アタックフィーバー中かどうか.
	/// </summary>
	public static bool IsAttackFever()
	{
		// Attack fever lasts exactly as long as its task object exists.
		return m_this.m_btlTaskAttackFever != null;
	}

	/// <summary>
	/// 今のバトルが期間限定バトルかどうか
	/// </summary>
	/// <returns>期間限定バトルの場合true/それ以外はfalse</returns>
	public static bool IsLimitedBattle()
	{
		return IsBattleAttr (BTL_ATTR.LIMITED_BTL);
	}

	/// <summary>
	/// 期間限定バトルの説明を書いた妖精コインウィンドウのテキストID
	/// </summary>
	/// <returns>テキストID</returns>
	public static string LimitedBattleFairyCoinWindowTextId()
	{
		return "battle_limited_battle_window_message";
	}

	/// <summary>
	/// グランドボスバトルの説明を書いた妖精コインウィンドウのテキストID
	/// </summary>
	/// <returns>テキストID</returns>
	public static string GrandBossBattleFairyCoinWindowTextId()
	{
		return "battle_grand_boss_battle_window_message";
	}

	/// <summary>
	/// 今のバトルがグランドボスバトルかどうか
	/// </summary>
	/// <returns>グランドボスバトルの場合true/それ以外はfalse</returns>
	public static bool IsGrandBossBattle()
	{
		return GDSEncountConfig.GetEncountType( m_this.m_encountID ) == GDSEncountConfig.TYPE.GRAND_BOSS;
	}
	
	/// <summary>
	/// グランドボスがDeathTrapの行動を示唆しているか
	/// </summary>
	/// <returns><c>true</c> if is grand boss attention death trap; otherwise, <c>false</c>.</returns>
	public static bool CheckGrandBossAttentionDeathTrap() {
		// Checks the first enemy slot, id 0x11. Its phase table is found at charaDataId times 100;
		// for example, 12 gives 1200.
		BattleCharaData charaData = GetBattleData (GetCharaId( true , 0 ));
		GDSGrandBossConfig.Phase dataPhase = GameDataManager.GrandBossConfig.SearchPhase( charaData.charaDataId * 100 );

		if ( charaData == null || dataPhase == null || dataPhase.data_list == null ) 
		{
			return false;
		}
		
		// The phase list is indexed by the current grand boss phase.
		GDSGrandBossConfig.Phase.Data phase = dataPhase.data_list [GetGrandBossPhase()]; 
		if ( phase == null || phase.rune_list == null || phase.cond_attention == null) 
		{
			return false;
		}
		
		// The first matching condition returns true. WatiEndCmd needs the special-wait flag and a
		// matching wait-end command. EnemySteff tests bit number cond_param; for example, 5 tests
		// mask 0x20. An empty list returns false.
		foreach( GDSGrandBossConfig.Phase.CondAttention attention in phase.cond_attention ) {
			if( attention.cond_type == GDSGrandBossConfig.Phase.AttentionCondType.WatiEndCmd ) {
				// コマンド指定
				if( (charaData.SteffFlag & ( (ulong)BattleCharaDataBase.STEFF.NOW_SPECIAL_WAIT_CMD ) ) != 0 && 
					(int)charaData.NowSpecialWaitEndCmd == attention.cond_param 
					)  {
					return true;
				}
			} else if( attention.cond_type == GDSGrandBossConfig.Phase.AttentionCondType.EnemySteff ){
				// ステータスエフェクト
				ulong t_check_flg = ( 1uL << (int)attention.cond_param );
				if( (charaData.SteffFlag&t_check_flg) != 0 ){
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Gets the grand boss phase.
	/// </summary>
	/// <returns>The grand boss phase.</returns>
	public static int GetGrandBossPhase() {
		return m_this.m_grandBossPhase;
	}
	
	/// <summary>
	/// Gets the grand boss phase max number.
	/// </summary>
	/// <returns>The grand boss phase max number.</returns>
	public static int GetGrandBossPhaseMaxNum() {
		return m_this.m_grandBossPhaseMaxNum;
	}
	
	public static GrandBossItem GetGrandBossItem(){
		return m_this.m_grandBossItem;
	}

	public static bool IsShowBossName(){
		return m_this.m_is_show_boss_name;
	}

	public static BonusDropItem GetBonusDropItem(){
		return m_this.m_bonusDrop;
	}

	/// <summary>
	/// 除外タスク実行中かどうか.
	/// </summary>
	public static bool IsRunningExludeMenu ()
	{
		// 除外タスク実行中かどうか.
		if (m_this.m_menuBattleIcon == null) {
			return false;
		}
		return m_this.m_menuBattleIcon.IsRunningExcludeMenu;
	}

	/// <summary>
	/// NPC専用の判定.
	/// </summary>
	public static bool IsEnemy ( byte _charaId )
	{
		// Bit 0x10 marks enemies; for example, 0x12 is an enemy and 0x02 is a player.
		return (( _charaId & 0x10 ) != 0);
	}

	/// <summary>
	/// CharaIDからインデックス取得.
	/// </summary>
	public static int GetCharaIndex ( byte _charaId )
	{
		// Only the two low bits are used, minus one. For example, 0x12 gives 1 and 0x01 gives 0,
		// while low bits of 0 give -1.
		return (_charaId & 0x03) - 1;
	}

	/// <summary>
	/// CharaIDを取得する.
	/// </summary>
	public static byte GetCharaId ( bool _isEnemy , uint _index )
	{
		// The inverse of GetCharaIndex: enemy index 1 gives 2 | 16, which is 0x12.
		byte t_id = (byte)(_index + 1u);
		if( _isEnemy ){
			t_id |= (byte)16;
		}
		return t_id;
	}

	/// <summary>
	/// フェードバトル.
	/// </summary>
	public static MenuBattleFade GetMenuBattleFade ()
	{
		return m_this.m_menuFade;
	}

	/// <summary>
	/// ボスを倒すと表彰台に行けるタイプの地方分.
	/// </summary>
	public static bool IsDungeonBoss ()
	{
		// True only for dungeon battles against a BOSS or ZAKOBOSS enemy type.
		return ( m_this.m_btlType == BTL_TYPE.DUNGEON && ( m_this.m_enemyType == ENEMY_TYPE.BOSS || m_this.m_enemyType == ENEMY_TYPE.ZAKOBOSS ));
	}
	
	/// <summary>
	/// プレイヤーの移動座標取得.
	/// </summary>
	public static Transform GetCameraCtrlMovePos ()
	{
		return m_this.m_cameraCtrl.transform;
	}

	/// <summary>
	/// データの取得.
	/// </summary>
	public static BattleCharaData GetBattleData ( byte _charaId )
	{
		// The low nibble is the slot plus one, and 0 means no character. Enemies are shifted past
		// the player block before the minus one, so 0x02 maps to index 1 and 0x12 maps to
		// BTL_MEMBER_NUM + 1.
		byte t_offset = (byte)(_charaId & 0x0F);
		if( t_offset <= 0) return null;

		if( IsEnemy(_charaId) ){
			t_offset += BTL_MEMBER_NUM;
		}
		t_offset--;
		return m_this.m_btlData[t_offset];
	}

	public static GDSCharaConfig.MONSTER_TYPE GetEnemyMonsterType(byte _charaId){
		byte t_offset = (byte)(_charaId & 0x0F);

		// Player ids and ids with a zero slot return NONE.
		if( t_offset <= 0 || !IsEnemy(_charaId))  {
			return GDSCharaConfig.MONSTER_TYPE.NONE;
		}

		t_offset--;
		// Indexes m_createEnemyData directly by enemy slot, without the player offset.
		return m_this.m_createEnemyData[t_offset].baseInfo.monster_type;
	}
	
	/// <summary>
	/// BattleChara取得.
	/// </summary>
	public static BattleChara GetBattleChara ( byte _charaId )
	{
		GameObject t_obj = GetBattleObject( _charaId );
		if( t_obj ){
			return t_obj.GetComponent<BattleChara>();
		}else{
			return null;
		}
	}

	/// <summary>
	/// ゲームオブジェクト取得.
	/// </summary>
	public static GameObject GetBattleObject ( byte _charaId )
	{
		// A negative index, a missing array or an index past the array's end all return null.
		int t_index = GetCharaIndex(_charaId);
		if( t_index < 0){
			return null;
		}

		if( IsEnemy(_charaId) ){
			if( m_this.m_btlEnemy == null){
				return null;
			}
			if( t_index >= m_this.m_btlEnemy.Length ){
				return null;
			}
			return m_this.m_btlEnemy[t_index];
		}else{
			if( m_this.m_btlPlayer == null){
				return null;
			}
			if( t_index >= m_this.m_btlPlayer.Length ){
				return null;
			}
			return m_this.m_btlPlayer[t_index];
		}
	}

	/// <summary>
	/// 距離が一番近い生存者を取得する.
	/// </summary>
	public static byte SearchNearActiveCharaId ( bool _bEnemy , Vector3 _vPos )
	{
		// Selects either the player or the enemy range of m_btlData and the matching object array.
		uint t_start = 0;
		uint t_max = BTL_MEMBER_NUM;
		GameObject[] t_objList = m_this.m_btlPlayer;
		if( _bEnemy ){
			t_start = BTL_MEMBER_NUM;
			t_max = BTL_ENEMY_NUM;
			t_objList = m_this.m_btlEnemy;
		}
		byte t_charaId = 0;
		
		if( t_objList == null){
			return t_charaId;
		}
		
		// The range is capped at the array length, so a shorter array is not overrun.
		if( (long)t_max > t_objList.Length ){
			t_max = (uint)t_objList.Length;
		}
		
		// 一番近い敵を探す.
		float t_dist = 1000000000.0f;
		for( uint ii = 0 ; ii < t_max ; ii++ ){
			
			// A missing object is skipped, but a missing data entry ends the search.
			if( t_objList[ii] == null ){
				continue;
			}
			
			BattleCharaData t_bcData = m_this.m_btlData[t_start + ii];
			if( t_bcData == null ){
				break;
			}
			
			if(t_bcData.isDeath == false){
				
				Vector3 t_targetPos = t_objList[ii].transform.position;
				
				Vector3 t_distPos = t_targetPos - _vPos;
				
				// Squared distances are compared, which keeps the nearest choice without taking
				// square roots.
				float t_checkDist = t_distPos.sqrMagnitude;
				
				if( t_checkDist < t_dist){
					t_dist = t_checkDist;
					t_charaId = t_bcData.charaId;
				}
			}
		}
		// Returns 0 when no living candidate exists; GetBattleData treats that id as no character.
		return t_charaId;
	}

    /// <summary>
    /// Adjusts a character's horizontal move this frame so it does not pass into other collidable
    /// characters, sliding it along their edges instead.
    /// </summary>
    public static Vector3 UpdateCollision(BattleChara _chara, Vector3 _move) {
        // A dead character with no action in progress does not move.
        if ( _chara.isDeath && _chara.playAction == null ){
            return new Vector3();
        }
        if (_chara.IsEnableCollision == false)
        {
            return _move;
        }

        Vector3 t_charaPos = _chara.transform.position;

        // 判定自分を大きくする場合参照
        float t_charaWidth = _chara.charaWidth;

        byte t_resistTarget = 0;
        // プレイヤーの場合のみプレイヤー間の接触を無効にする
        if (IsEnemy(_chara.charaId) == false)
        {
            // A player performing an action halves its own collision width. It remembers the
            // action's target, which uses 0.75 of the full width instead.
            if (_chara.playAction != null){
                if (_chara.playAction.trgObj != null)
                {
                    t_resistTarget = _chara.playAction.trgObj.charaId;
                }
                t_charaWidth *= 0.5f;
            }
        }

        // 移動方向取得
        Vector3 t_moveXZ = _move.sqrMagnitude > 0 ? _move.normalized : new Vector3();

        // 移動距離取得
        float t_len = Vector3.Dot(t_moveXZ, _move);

        // 当たり判定対象者のキャッシュ
        BattleChara[] t_checkChara = new BattleChara[BTL_ALL_NUM];
        // Living, active, collidable characters other than the mover fill the cache from the
        // front, so the first null marks the end.
        int t_checkMax = 0;

        foreach (BattleCharaData t_target in m_this.m_btlData)
        {
            if (t_target == null || t_target.isDeath == true)
            {
                continue;
            }

            // 自分を除外する
            if (t_target.charaId == _chara.charaId) {
                continue;
            }

            BattleChara t_targetChara = GetBattleChara(t_target.charaId);
            if (t_targetChara != null && t_targetChara.gameObject.activeInHierarchy == true 
             && t_targetChara.IsEnableCollision == true)
            {
                t_checkChara[t_checkMax] = t_targetChara;
                ++t_checkMax;
            }
        }

        foreach (BattleChara t_target in t_checkChara)
        {
            if (t_target == null)
            {
                break;
            }

            float t_targetWidth = t_target.charaWidth;
            Vector3 t_targetPos = t_target.transform.position;
            Vector3 t_dist = t_targetPos - t_charaPos;
            t_dist.y = 0;
            float t_sqrMag = t_dist.sqrMagnitude;
            float t_check = t_charaWidth;

            //	行動対象なら判定幅を変える
            if (t_resistTarget == t_target.charaId)
            {
                t_check = _chara.charaWidth * 0.75f;
            }

            // 自身を中心とした判定、かつ本回フレームでの進行も含めて判定
            float t_checkWidth = t_targetWidth + t_len + t_check;
            // Broad check: a target is skipped when its horizontal distance is at least both
            // widths plus the move length. For example, widths 0.5 and 0.4 with a move of 0.1 skip
            // anything 1.0 or more away.
            if (t_sqrMag >= t_checkWidth * t_checkWidth)
            {
                // 通常のPC移動時
                continue;
            }

            t_checkWidth = t_targetWidth + t_check;
            // If the characters already overlap, the start position is pushed straight away from
            // the target to contact distance before the move is resolved.
            if (t_sqrMag < t_checkWidth * t_checkWidth)
            {
                // 現在のキャラと対象キャラが重なっていた場合、とりあえず後ろに移動する
                t_charaPos = t_checkWidth * t_dist.normalized * -1 + t_targetPos;

                t_dist = t_targetPos - t_charaPos;
                t_dist.y = 0;
                t_sqrMag = t_dist.sqrMagnitude;
            }

            // キャラ中心の距離を計算
            float t_targetDist = Vector3.Dot(t_dist, t_moveXZ);
            // A target behind the direction of movement is ignored.
            if (t_targetDist < 0)
            {
                // 接近してはいない為処理がパス
                continue;
            }

            // 今の移動より射程的に外だったらスルー
            if (t_targetDist >= t_len)
            {
                // 本フレームで触れずに済んだ状態

                // 計算はPC中央の為、キャラ最大値よりはみ出しても判定範囲に入る事がある。
                // 通常移動後のPC位置決定後、再度位置の計算を行う。

                // 現在キャラ接近位置取得
                Vector3 t_approachPos = t_moveXZ * t_len + t_charaPos;
                t_dist = t_targetPos - t_approachPos;
                t_dist.y = 0;
                // If the end point would still overlap the target, the end point is pushed out to
                // contact distance and the move is recomputed from it.
                if (t_dist.sqrMagnitude < t_checkWidth * t_checkWidth)
                {
                    t_approachPos = t_dist.normalized * -t_checkWidth + t_targetPos;

                    _move = t_approachPos - t_charaPos;
                    t_moveXZ = _move.normalized;
                    t_len = Vector3.Dot(t_moveXZ, _move);
                }

                continue;
            }

            // 射程内
            // 移動後の近接位置計算
            Vector3 t_toNextTargetPos = t_moveXZ * t_targetDist + t_charaPos;

            // 移動後接近位置から、移動後のキャラ中心を計算して補正をかける地点を決定する
            Vector3 t_moveDist = t_targetPos - t_toNextTargetPos;
            t_moveDist.y = 0;
            float t_sqrMove = t_moveDist.sqrMagnitude;
            // The path passes within contact distance of the target. The distance is cut back to
            // where the path first meets the contact circle, with a Pythagorean offset: radius 1
            // and a perpendicular gap of 0.6 give a root of 0.8.
            if (t_sqrMove < t_checkWidth * t_checkWidth)
            {
                // 交点計算
                float t_root = Mathf.Sqrt(t_checkWidth * t_checkWidth - t_sqrMove);

                t_targetDist -= t_root;

                // 減算した後の交点を計算
                Vector3 t_correctMovePos = t_moveXZ * t_targetDist + t_charaPos;

                float t_newLen = t_len - t_targetDist;

                // 移動後キャラ座標を取得
                Vector3 t_correctCharaDist = t_targetPos - t_correctMovePos;

                // The leftover length slides along the contact tangent. The component of the move
                // that points at the target is removed, and the result is normalized and scaled to
                // the remaining length.
                Vector3 t_slideMove = (t_moveXZ - (t_correctCharaDist.normalized * Vector3.Dot(t_correctCharaDist.normalized, t_moveXZ))).normalized * t_newLen;
                t_correctMovePos += t_slideMove;
                _move = t_correctMovePos - t_charaPos;
                _move.y = 0;
                t_moveXZ = _move.normalized;
                t_len = Vector3.Dot(t_moveXZ, _move);
            }
        }
        Vector3 t_endPos = t_moveXZ * t_len + t_charaPos;
        // The result is measured from the real transform position, so any overlap push-back is
        // part of the returned move. The y component is zeroed.
        Vector3 t_move = t_endPos - _chara.transform.position;
        t_move.y = 0;
        // 本フレームの移動を返却する
        return t_move;
    }
	
	// 生きてるキャラの人数を取得
	public static uint GetActiveCharaNum ( bool _bEnemy )
	{
		// Counts living characters on one side, stopping at the first empty data slot.
		uint t_charaNum = 0;
		uint t_start = 0;
		uint t_max = BTL_MEMBER_NUM;
		if( _bEnemy ){
			t_start = BTL_MEMBER_NUM;
			t_max = BTL_ENEMY_NUM;
		}
		for( uint ii = 0 ; ii < t_max ; ii++ ) {
			BattleCharaData t_charaData = m_this.m_btlData[t_start+ii];
			if( t_charaData == null ){
				break;
			}
			if( t_charaData.isDeath == false ){
				++t_charaNum;
			}
		}
		return t_charaNum;
	}
	#endregion
}
