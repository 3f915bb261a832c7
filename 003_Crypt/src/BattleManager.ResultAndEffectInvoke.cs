/*
 * Handles the end of a battle: it places enemy HP widgets on screen, loads and removes
 * victory-pose effects, registers the result task on a win, and runs the retry-or-game-over flow
 * after a wipe. Command effects are driven through RunCmdInfo records. PlayEffectStart schedules a
 * command's start effect once its resource is ready, using GetCommandTarget to pick targets.
 * PlayActionHit calls PlayEffectInvoke, which spawns the invoke effect through PlayCommandEffect,
 * and falls back to PlayHit when no effect carries the hit. Shared battle state (reserve event
 * lists, combo and fever tasks, the time-over event) is cleared by both RegistBattleResultTask and
 * StartRetryMenu.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public partial class BattleManager : MonoBehaviour {

  //エフェクトの終了を監視して、終了したら終わるようにする
  private IEnumerator ShowEffectCoroutine( string _effName, float _delay = 0f, Action<GameObject> _callback = null)
  {
    // A zero or negative delay skips the wait, so the effect is created on the same frame the
    // coroutine starts.
    if( _delay > 0f )
    {
      yield return new WaitForSeconds( _delay);
    }
    //カメラフォーカスのエフェクト
    GameObject circleEff = EffectManager.CreateGameObject( m_strEffCircle, Vector3.zero, default(Quaternion), Vector3.zero);

    if( circleEff != null)
    {
      // DontRequireReceiver keeps a prefab without an AutoDelete handler from raising an error.
      circleEff.SendMessage( "AutoDelete",  SendMessageOptions.DontRequireReceiver);
    }

    if( _callback != null)
    {
      // The callback receives the created object, which is null if creation returned nothing.
      _callback.Invoke( circleEff);
    }
  }

  private void UpdateEnemyStatusPos( bool _bUpdateHP)
  {
    // With no enemy array there is nothing to position.
    if (m_btlEnemy == null) {
      return;
    }

    // ngnui converts lengths and screen positions into the scalable UI root's space.
    NGUIUtilScalableUIRoot ngnui = m_menuEnemyStatus.GetComponent<NGUIUtilScalableUIRoot>();
    for (int i = 0; i < m_btlEnemy.GetLength(0); ++i)
    {
      // Enemy battle data follows the player members in m_btlData, so enemy i is read at index i +
      // BTL_MEMBER_NUM.
      BattleCharaData cData = m_btlData[i + BTL_MEMBER_NUM];
      BattleChara btlChara  = m_btlEnemy[i].GetComponent<BattleChara>();

      if( btlChara == null)
      { 
        continue;
      }

      Vector3 worldPos      = AspectCamera.WorldToScreenPoint( m_btlEnemy[i].transform.position);

      // The anchor is shifted right by 40 and up by 80 per unit of charaHeight, so the HP bar
      // clears taller enemies; both offsets pass through ConvAdjustmentLen first.
      worldPos.x           += ngnui.ConvAdjustmentLen( 40.0f);
      worldPos.y           += ngnui.ConvAdjustmentLen( 80.0f * btlChara.charaHeight);
      // Dividing by the screen size gives the 0..1 coordinates ConvScreenPos takes, e.g. x 960 on
      // a 1920-wide screen becomes 0.5.
      worldPos.x           /= (float)Screen.width;
      worldPos.y           /= (float)Screen.height;

      Vector2 statusCursolPos = ngnui.ConvScreenPos( worldPos.x, worldPos.y);

      // While a camera animation plays, x is pushed to -10000, which moves the HP widget off
      // screen instead of hiding it.
      if( m_btlCamera.IsPlayAnime())
      {
        statusCursolPos.x = -10000.0f;
      }
      
      // The position is updated on every call, but the HP value only when _bUpdateHP is set.
      m_menuEnemyStatus.UpdateEnemyHPPosition( (uint)i, statusCursolPos);

      if( _bUpdateHP)
      {
        m_menuEnemyStatus.UpdateEnemyHP( (uint)i, cData.Hp, cData.MaxHp, false);
      }
      // Dead enemies have their HP display hidden, and their target marker is no longer moved.
      m_menuEnemyStatus.UpdateEnemyHPShow( (uint)i, cData.isDeath == false);

      if( !cData.isDeath )
      {
        m_menuBattleIcon.UpdateEnemyTarget( i, statusCursolPos);
      }
    }
  }

  /// <summary>
  /// 勝利ポーズのエフェクト読み込み
  /// </summary>
	public static void LoadWinEffect(CharaManager.WeaponCategory _wepCategory, int _no, EffectManager.GROUP_ID _groupId = EffectManager.GROUP_ID.COMMAND_EFF) {

		
		// Ten suffixes (0-9) are probed, and only names found in EffectData are requested. For
		// example, category 2, _no 0 and i 3 build "eb080" + "2" + "1" + "3" = "eb080213".
		for (int i = 0; i < 10; ++i )
		{
			String effectName = "eb080" + (int)_wepCategory + (_no + 1);
			effectName += i;
			if(GameDataManager.EffectData.SearchData(effectName) != null)
			{
				EffectManager.LoadResourceRequest(effectName, _groupId);
			}
		}
	}

    /// <summary>
    /// 勝利ポーズのエフェクト削除（削除タイミングはバトルシーン破棄後のため分けて読ぶ。破棄→削除は重すぎるため）
    /// </summary>
	  public static void DestroyWinEffect(CharaManager.WeaponCategory _wepCategory, int _no) {
		// Tagged effects are gathered once and matched against the same names LoadWinEffect
		// builds, plus the "(Clone)" suffix Unity gives instantiated objects.
		GameObject[] effCategory = GameObject.FindGameObjectsWithTag("Effect");
		// 1回の読み込み上限が分からないのでたくさん読み込む。
		for (int i = 0; i < 10; ++i) {
			var targetNo = _no + 1;
			string targetName = "eb080" + (int)_wepCategory + targetNo.ToString();
			targetName += i;
			foreach (GameObject eff in effCategory) {
				// Entries destroyed earlier in this pass compare equal to null under Unity's
				// object equality, so they are skipped.
				if (eff != null) {
					if (eff.name == targetName + "(Clone)") {
						GameObject.DestroyImmediate(eff);
					}
				}
			}
		}
	}

  public static void DestroyWinEffectAll()
  {
    GameObject[] effCategory = GameObject.FindGameObjectsWithTag("Effect");

    foreach (GameObject eff in effCategory) {
      if (eff != null) {
        // Every tagged effect whose name contains the prefix is removed, whatever its category or
        // number.
        if ( eff.name.Contains("eb080")) {
          GameObject.DestroyImmediate(eff);
        }
      }
    }
	}

  public static void SetupEventWinMotion( int[] _motIndex, bool _loadEffect = true)
  {
    // winMotNo refers to the caller's array, so the chosen motion numbers are written straight
    // back into _motIndex.
    int[] winMotNo = _motIndex;
    //プレイヤーのmotNo情報をセットアップ
    for (uint i = 0; i < 3; ++i)
    {
      // Up to three main characters are processed; an empty slot keeps its existing entry.
      EditChara player = CharaManager.GetMainChara( i);
      if( player == null)
      {
        continue;
      }

      // With integer arguments the upper bound is exclusive, so the roll is 1, 2 or 3.
      int randomMotNo = UnityEngine.Random.Range( 1, 4);
      bool isUnique;

      int targetResult;
      do
      {
        // The motion number is the weapon category times ten plus the roll, e.g. category 2 and
        // roll 3 give 23.
        targetResult  = randomMotNo + ((int)player.wepCategory * 10);
        isUnique = true;
        for (int j = 0; j < 3; ++j)
        {
          if(j == i)
          {
            continue;
          }

          // Non-positive entries count as unassigned and are not compared.
          if(winMotNo[j] <= 0)
          {
            continue;
          }

          if(winMotNo[j] == targetResult)
          {
            // On a clash with another member the roll cycles 1→2→3→1, and the check starts again.
            randomMotNo = ( randomMotNo % 3 ) + 1;
            isUnique = false;
            break;
          }
        }
      }while( !isUnique);

      winMotNo[i] = targetResult;

      //エフェクト読み込んでおく
      LoadWinEffect( player.wepCategory, randomMotNo - 1);
    }
  }

  // リザルト遷移
  private void RegistBattleResultTask()
  {
    // The flag limits the body to one run per battle.
    if( m_registBattleResultTask)
    {
      return;
    }

    // 終了した
    m_registBattleResultTask = true;

    // リザルト（画面の表示）が始まっているかどうか
    bool bResultStart = true;
    // Unless resume data shows dice throwing had already begun, the result menu is loaded and the
    // result starts fresh. Otherwise the saved dice state is restored and the result is flagged as
    // already started.
    if( m_resumeData == null || !m_resumeData.StartThrowDropDice )
    {
      // リザルトメニューのロード
      MenuResourceManager.LoadResource( "MenuBattleResult", 0 );
      bResultStart = false;
    }
    else
    {
      m_startBattleResult = true;
      m_startThrowDropDice = true;

      m_dropDiceChanceForce   = (DropDiceManager.ChanceForce)m_resumeData.DropDiceChanceForce;
      m_dropDiceChangeFaceForce = (DropDiceManager.ChangeFaceForce)m_resumeData.DropDiceChangeFaceForce;
      m_dropDiceSpots         = m_resumeData.DiceSpots;
      m_normalDiceSpot        = m_resumeData.NormalDiceSpot;
      m_dicePlayType          = (DropDiceManager.PlayType)m_resumeData.DicePlayType;
    }

    // Pending, fever and timed events and the running command infos are dropped, so nothing fires
    // after victory.
    m_reserveEventList.Clear();
    m_attackFeverReserveEventList.Clear();
    m_timeEventManager.DeleteAll();
    m_runCmdInfoList.Clear();

    // バトル終了（リザルト最終結果）
    PlayDataManager.PlayerData.BattleResult = BattleResult.WIN;

    // コンボ演出を強制的に終了
    m_isPlayingCombo = false;

    // フェアリールーレット演出を強制終了
    m_isPlayingFairyRoulette = false;

    m_menuBattleIcon.FinalizeMenu();

    // Combo and fever tasks are ended and released, matching the flags cleared above.
    if( m_btlTaskCombo != null)
    {
      m_btlTaskCombo.IsEnd = true;
      m_btlTaskCombo = null;
    }
    if( m_btlTaskAttackFever != null)
    {
      m_btlTaskAttackFever.IsEnd = true;
      m_btlTaskAttackFever = null;
    }
    
    uint bonusType=m_btlResultBonus;
    int exp=m_btlResultExp;
    // 回転割合
    int rate = 1;
    if( (bonusType & 1u) > 0 ) rate++;
    if( (bonusType & 2u) > 0 ) rate++;
    if( (bonusType & 4u) > 0 ) rate++;
    if( (bonusType & 8u) > 0 ) rate++;
    if( s_setupParam.encount_boost.exp > 1) rate = s_setupParam.encount_boost.exp;

    // The drop dice manager receives the raw bonus bits, and the gold boost as its rate.
    m_dropDice.GetComponent<DropDiceManager>().BonusType = bonusType;
    m_dropDice.GetComponent<DropDiceManager>().BonusRate = (uint)s_setupParam.encount_boost.gold;
    
    exp *= rate;

    // ■経験値再抽選の処理

    // レベル獲得状態
    GDDCharaStatus charaStatus = PlayDataManager.PlayerData.PlayerStatus;

    // 獲得経験値で仮に計算する
    Debug.Log("Network Get Exp:"+PlayDataManager.PlayerData.ProgLvUpStatus.getting_exp);
    GDDPlayerData.LevelUpStatus lvupStatus = PlayDataManager.PlayerData.ProgLvUpStatus;
    
    // exp is recomputed as the level-up status exp minus the summed exp of the current job; this
    // value goes to the result task.
    exp = (int)lvupStatus.exp - (int)PlayDataManager.PlayerData.PlayerStatus.GetJobExpSum((int)charaStatus.CurJobID, true);

    // 上がる経験値が雑魚狩りのHPを上回った場合に、キャラを１人が獲得するように変更
    byte selectJoinCharacter = 1;
    // Only in ZAKO battles where the next-level requirement exceeds exp is the reporter drawn from
    // 1..PartyNum; otherwise character 1 reports.
    if( m_enemyType == ENEMY_TYPE.ZAKO && charaStatus.CurJobNowNextExp > exp )
    {
      selectJoinCharacter = (byte)UnityEngine.Random.Range( 1, PlayDataManager.PlayerData.PartyNum+1);
    }

    // レベルアップ報告パーティとして選択されたキャラ
    BattleChara btlCharaLvUpAuthority = GetBattleChara( selectJoinCharacter);
    // m_currentCharaId follows the chosen reporter.
    m_currentCharaId = btlCharaLvUpAuthority.charaId;

    // 残っているかもしれないので消しておく
    if( m_effCircle != null)
    {
      m_effCircle = null;
    }
    
    // 勝利モーション再生
    if( m_resumeData == null || !m_resumeData.StartThrowDropDice )
    {
      // When a battle event is enabled, this random pose is skipped and the event branch below
      // sets up the motion instead.
      if( !IsEnableBattleEvent(true) ) {
        int motNo = RandRange( 0, 3);
        //どうせ１人のキャラが報告するので、先に指定
        btlCharaLvUpAuthority.WinCharaMotionNo = motNo;

        // 勝利ポーズ（先駆けカメラで再生）
        bool resultLoad = CharaManager.LoadCameraWinMotion( m_btlCamera, btlCharaLvUpAuthority.WepCategory, btlCharaLvUpAuthority.GetComponent<EditChara>().skeletonType, 
                                                            ( GameObject _ed, bool _res)=>
                                                            { 
                                                                // The load callback records success or failure on
                                                                // the camera's IsAnimeLoaded, provided the object
                                                                // has a BattleCamera.
                                                                BattleCamera cam = _ed.GetComponent<BattleCamera>();
                                                                if( cam != null)
                                                                {
                                                                    cam.IsAnimeLoaded = _res;
                                                                }
                                                            });

        //エフェクト読み込み。リザルトの最終ポーズで表示
        LoadWinEffect( btlCharaLvUpAuthority.WepCategory, motNo);
      }
    }

    // 受け取ったレベル情報から表示を作るクラスへ
    BattleTaskResult resultTask = new BattleTaskResult(m_menuRoot, m_dropDiceRoot, m_menuBattleIcon, btlCharaLvUpAuthority, m_btlCamera.gameObject, exp, bonusType, bResultStart);
    resultTask.delayTime = m_resultMotDelayTime;

    if( m_resumeData == null || !m_resumeData.StartThrowDropDice )
    {
      if( IsEnableBattleEvent(true) ) {
        // The event name grows by 10 per party member, e.g. a party of 2 gives 150 and
        // "ev02_0150".
        uint winMotNo = (uint)(130 + GetPartyNum() * 10);
        resultTask.EventName = "ev02_" + winMotNo.ToString("0000");
        //mot指定で使う場合
        SetupEventWinMotion( resultTask.EventMotIndex);
      }
    }

    BattleTask.AddTask( resultTask);

    // 流れているBGMをフェードアウトする
    SoundData bgmData = SoundManager.GetBGM();
    if (bgmData != null) {
        // The current BGM fades out over half a second.
        bgmData.Stop(0.5f);
    }

    // UIを閉じる
    m_menuEnemyStatus.ClosePanel();

    // カメラアクション無効
    SetLockCamera( true);
  }
  //バトルの再攻略メニュー呼び出し前に、必要な処理をまとめておく
  private void StartRetryMenu() {
    // Either pending flag means a retry flow is already under way, so repeat calls return early.
    if (m_waitRetryRevival)
      return;
    if (m_waitRetryMenu)
      return;

    //全ての予約イベントを排除
    m_reserveEventList.Clear();
    m_attackFeverReserveEventList.Clear();
    //ボスバトルでない時はタイムイベントも排除
    if(!IsGrandBossBattle())
      m_timeEventManager.RemoveEvent(m_timeOverEventHdl);
    // フェアリールーレット演出を終了
    m_isPlayingFairyRoulette = false;
    
    //全滅演出では、最初に振ってたダイスやチェインゲージ UIを削除一括で行う
    m_menuBattleIcon.FinalizeMenu();
	
    if(m_btlTaskCombo != null)
    {
      m_btlTaskCombo.IsEnd = true;
      m_btlTaskCombo = null;
      m_isPlayingCombo = false;
    }
    if(m_btlTaskAttackFever != null)
    {
      m_btlTaskAttackFever.IsEnd = true;
      m_btlTaskAttackFever = null;
    }
    if(m_btlTaskDropFever != null)
    {
      m_btlTaskDropFever = null;
    }

    bool bExecRetry = IsLimitedBattle();
    
    SetEnableMove( false);
    SetEnableCommand( false);

    // 攻撃エフェクト
    GDSBtlCmd.Data cmdData = SearchBtlCmdData( DEF_BTL_CMD_DEF.SYSTEM_RETRY);//通常攻撃
    LoadCommandEffect( cmdData, GameDataCommon.ELEMENT.NONE);
    // リトライ選択UI表示に変更
    m_waitRetryMenu = true;
    // m_waitRetryMenu stays true until this callback runs, which blocks re-entry in the meantime.
    m_menuBattleIcon.ShowRetryMenu( ( bool _retry)=>
    {
    m_waitRetryMenu = false;

    if( _retry)
    {
      // ボスを倒した時のカメラ演出再生を中止する
      m_isPlayBossKillCamera = false;

      // 攻撃エフェクト演出の前に、方向指定があればその向きに向くようにカメラ設定を決定する
      m_btlCamera.SetLookAtBtlChara( null);

      // 攻撃エフェクト演出
      RunCmdInfo runCmdInfo = CreateRunCmdInfo( null, 0, cmdData);
      // If the invoke effect cannot play (no data, or not loaded), the hit is applied directly
      // with ids 0.
      if( !PlayEffectInvoke( null, null, runCmdInfo))
      {
        PlayHit( 0, 0, runCmdInfo);
      }

      // タップ最後に「エフェクト表示に戻っちゃうので音のみ停止
      SoundManager.PauseBGM(false, 2.0f);

      // └大攻撃ボタンが膨張したまま戻ってこないのでアプリで補正
      m_menuBattleIcon.FeverEventOutImmediate();

      // -1 means no preserved time. For grand boss battles the old event's elapsed time is read
      // before removal and handed to SetTimeOverEvent.
      float time = -1.0f;
      if( IsGrandBossBattle())
      {
        BattleTimeEvent ev = m_timeEventManager.Find(m_timeOverEventHdl);
        if(ev != null)
        {
          time = ev.SpendTime();
        }
        m_timeEventManager.RemoveEvent( m_timeOverEventHdl);
      }

      // タイムオーバーイベント再設定
      SetTimeOverEvent( time);

      //　最大コンテニューしたので、カウントダウン以外はデフォルト値にもどす
      MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.BattleManuMainPanel);
      SetAutoEnableMoveAndCommand( true);

    } else {

      // プレイデータのバトル結果をまける
      GDDPlayerData playData = PlayDataManager.PlayerData;
      // Declining the retry records a loss, stops the BGM and returns to town through the
      // coroutine.
      playData.BattleResult = BattleResult.LOSE;

      // BGMを止める
      SoundManager.StopBGM( 0.0f);

      // ゲームオーバー
      StartCoroutine( DeadEndReturnTown());
    }
    }, false, bExecRetry);
  }

  /// <summary>
  /// 全ての行動をクリアする
  /// </summary>
  private void ClearAllAction(bool _withEnemy, bool _force = true) {
    // プレイヤーのキャラを取得する
    foreach (GameObject obj in m_btlPlayer) {
      // Every player is cleared; enemies are cleared only when _withEnemy is set.
      BattleChara btlChara = obj.GetComponent<BattleChara>();
      if (btlChara != null) {
        btlChara.ClearAction( _force);
      }
    }

    if( _withEnemy)
    {
      // 敵のキャラを取得する
      foreach (GameObject obj in m_btlEnemy) {
        BattleChara btlChara = obj.GetComponent<BattleChara>();
        if (btlChara != null) {
          btlChara.ClearAction( _force);
        }
      }
    }
  }

  /// <summary>
  /// エフェクトが再生中かをコールバックで返す
  /// </summary>
  private IEnumerator CoroutinePlayEffect( GameObject _eff, System.Action<GameObject, bool> _func)
  {
    // bHit latches true if the effect reported a hit on any frame while it was alive.
    bool bHit = false;

    BattleEffect btlEff = _eff.GetComponent<BattleEffect>();
    // Polls once per frame until the object is destroyed or deactivated.
    while( _eff != null && _eff.activeInHierarchy)
    {
      if( btlEff != null)
      {
        bHit |= btlEff.IsHit;
      }
      yield return null;
    }

    // The callback runs before Destroy, so an effect that only went inactive is still passed as a
    // live object.
    _func( _eff, bHit);
    
    // エフェクトを破棄
    if( _eff != null)
    {
      Destroy( _eff);
    }
  }

  /// <summary>
  /// エフェクトを開始
  /// </summary>
  public static bool PlayEffectStart( BattleChara _chara, BattleChara _trgChara, uint _hdlCmdInfo)
  {
    // Returns false when the handle has no info or the command has no start effect. True means the
    // effect was scheduled, not yet shown.
    RunCmdInfo targetInfo = SearchRunCmdInfo( _hdlCmdInfo);
    if( targetInfo == null)
    {
      return false;
    }

    GDSBtlCmd.Data cmdData = targetInfo.cmdData;
    GDSEffectBtlCmd.Data effCmd = cmdData.effectBtlCmd;
    if( effCmd != null && effCmd.start != null)
    {
      GDSEffectBtlCmd.Effect eff = effCmd.start;

      // The wait is scaled by animation speed, e.g. startTime 0.6 at speed 2 waits 0.3 s; a zero
      // or negative speed leaves it unscaled.
      float waitSec = effCmd.start.startTime;
      if( 0.0f < _chara.GetPlayAnimeSpeed())
      {
        waitSec /= _chara.GetPlayAnimeSpeed();
      }

      //スタート時のエフェクトを再生
      m_this.StartCoroutine(m_this.WaitTimeCallbackCoroutine( waitSec,
        ()=>{
              // This is the ready condition. An effect not registered with EffectManager counts as
              // ready at once; a registered one is waited on until loaded.
              if( !EffectManager.IsResourceContains( eff.effectName)) {
                // 誰かが参照しているものでない限りは読み込まずに終了
                return true;
              }

              if( !EffectManager.IsLoadedResource( eff.effectName)) {
                return false;
              }

              // 読み込み終了
              return true;
            },
        ()=>{
              // ターゲット取得
              BattleChara[] btlTarget = GetCommandTarget( _chara, _trgChara, cmdData, false);

              // エフェクト発生（ターゲットに対して）
              GameObject[] effectGameObject = PlayCommandEffectToTarget( _chara, btlTarget, cmdData, false, eff);

              // The spawned start effects are stored on the command info.
              targetInfo.effStartObj = effectGameObject;
            }));

      return true;
    }
    return false;
  }

  private bool PlayEffectInvoke( BattleChara _btlChara, BattleChara _trgChara, RunCmdInfo _info)
  {
    if( _info == null) {
      return false;
    }

    // The retry flag is reset on each call and set again only when the effect is registered but
    // still loading; PlayActionHit uses it to call again later.
    _info.retryInvokeEffect = false;

    GDSBtlCmd.Data cmdData = _info.cmdData;
    // An existing hit effect means the invoke already ran for this info.
    if( _info.effHitObj != null) {
      return false;
    }

    if( cmdData == null || cmdData.effectBtlCmd == null || cmdData.effectBtlCmd.invoke == null) {
      return false;
    }

    // m_callbackHit forwards a hit to AddEventHit with attacker and target ids, using 0 when
    // either is missing.
    m_callbackHit = (_eff, _chara) => 
        {
          BattleEffect be = _eff.GetComponent<BattleEffect>();
          // ヒットのスキル発動ロジックへ渡す
          AddEventHit( _btlChara != null ? _btlChara.charaId : (byte)0,
                       be.TargetChara != null ? be.TargetChara.charaId : (byte)0,
                       _info.hdl, true);
        };

    // The attacker's element picks the effect-name variant; it stays NONE without an attacker or
    // its data.
    GameDataCommon.ELEMENT attackElement = GameDataCommon.ELEMENT.NONE;
    if( _btlChara != null)
    {
      BattleCharaData attackCharaData = GetBattleData( _btlChara.charaId);
      if( attackCharaData != null)
      {
        attackElement = attackCharaData.AttackElement;
      }
    }

    string effId  = cmdData.effectBtlCmd.invoke.GetEffectName( attackElement);
    if( EffectManager.GetResource( effId) == null)
    {
      if( EffectManager.IsResourceContains( effId) && !EffectManager.IsLoadedResource( effId))
      {
        _info.retryInvokeEffect = true;
      }

      return false;
    }

    // エフェクトを再生
    // エフェクト発生
    _info.effHitObj = PlayCommandEffect( _btlChara, _trgChara, cmdData);

    // エフェクトを設定（当たるまではゲームオブジェクトを返してほしいので、返ってくるときは複数返ってくる事がある）
    if( _info.effHitObj != null) {
      // ターゲット全員を確保できるだけの容量を確保
      BattleEffect[] arrayTargetObjects = new BattleEffect[ _info.effHitObj.Length];
      // Non-null BattleEffect components are packed to the front of the array, and countNotNull is
      // their count.
      int countNotNull = 0;

      foreach( GameObject effectObject in _info.effHitObj ) {
        if( effectObject == null ) {
          continue;
        }

        BattleEffect hitEffect = effectObject.GetComponent<BattleEffect>();
        if(hitEffect == null) {
          continue;
        }

        arrayTargetObjects[ countNotNull] = hitEffect;
        countNotNull ++;
      }

      if( countNotNull > 0 ) {
        // 1つもらっても自身のみだった場合や、Nullは2回目の呼び出しがある可能性があるのと
        // 混雑してしまうのを防ぐために、返ってきたのが一個のみだった場合は無視させる
        if( countNotNull > 1 || arrayTargetObjects[ 0].TargetChara != null ) {
          // Hitしちゃったパターンへ切り替え
          BattleManager.RunCmdInfo.Target[] targetArray = new BattleManager.RunCmdInfo.Target[ countNotNull ];

          for( int count = 0; count < countNotNull; ++count ) {
            targetArray[ count].effHitObj = arrayTargetObjects[ count];
            targetArray[ count].trgChara = arrayTargetObjects[ count].TargetChara;
          }
          _info.target = targetArray;
        }
      }

      // True once any effect objects come back, even if no per-target list was built.
      return true;
    }
    
    return false;
  }

  private void PlayActionHit( RunCmdInfo _info)
  {
    BattleChara btlChara = _info.btlChara;
    BattleChara.Action action = btlChara.GetAction( _info.hdlAction);

    BattleChara trgChar = null;
    // ターゲット
    if( action != null)
    {
      trgChar = action.trgObj;
    }
    else
    {
      // ターゲット設定
      trgChar = GetBattleChara( _info.targetId);
    }

    // The invoke is tried on the first call and again on each later call while retryInvokeEffect
    // stays set.
    if( !_info.callInvokeEffect || _info.retryInvokeEffect ) {
      _info.callInvokeEffect = true;

      // エフェクト用のInvoke処理
      if( PlayEffectInvoke( btlChara, trgChar, _info)) {
        // When IsEffectHit is true, the generic PlayHit below is skipped.
        if( _info.IsEffectHit) {
          return;
        }
      } else {
        if( _info.retryInvokeEffect ) {
          if( _info.IsEffectHit) {
            return;
          }
        }
      }
    }

    // エフェクト制御のInvokeが無かった場合に、従来のＨｉｔ演出を実施する 

    // ヒットのスキル発動ロジックへ渡す
    PlayHit( btlChara.charaId, trgChar != null ? trgChar.charaId : (byte)0, _info);
  }
  public static BattleChara[] GetCommandTarget( BattleChara _btlChara, BattleChara _trgBtlChara, GDSBtlCmd.Data _cmdData, bool _debugKill=false, bool _main=true)
  {
    if( _cmdData == null)
    {
      return null;
    }

    // By default targets are players with id base 0; an enemy attacker switches to enemies with
    // base 16. Ids are base + slot + 1, so enemy slot 0 is id 17.
    bool bTrgEnemy = false;
    byte trgTypeId = 0;
    // ターゲットの相手側を取得
    GameObject[] objTrgs = m_this.m_btlPlayer; 
    if( _btlChara != null && IsEnemy( _btlChara.charaId))
    {
      bTrgEnemy = true;
      objTrgs = m_this.m_btlEnemy;
      trgTypeId = 16;
    }

    // ターゲットと数を決定
    BattleChara[] listTrgChara = null;
    // _main chooses between the command's main and sub target kind.
    GDSBtlCmd.TARGET targetEnum = _main ? GetBtlCmd().GetMainTarget( _cmdData) : GetBtlCmd().GetSubTarget( _cmdData);
    if( targetEnum == GDSBtlCmd.TARGET.NONE)
    {
      return null;
    }

    // ステータス効果が蘇生かどうか
    GDSBtlStEff.TYPE stEffType = GetBtlCmd().GetMainStatusEffectType( _cmdData);
    // Revival commands target dead characters. A nonzero int param 2 on the status effect lets
    // both dead and living qualify.
    bool IsTrgDead = stEffType == GDSBtlStEff.TYPE.REVIVAL;
    bool IsReviveAction = false;
    if( IsTrgDead)
    {
      IsReviveAction = GetBtlCmd().stEff[_cmdData.stEffIdx].GetParamInt( 2) != 0;
    }

    // ターゲットが決定できた場合に、リストをターゲットごとに作成するようにしておく
    int exeCount = 0;

    switch( targetEnum)
    {
      case GDSBtlCmd.TARGET.ALL_CHARA:
        // Sized for everyone; slots left unfilled stay null, since this case does not resize.
        listTrgChara = new BattleChara[ m_this.m_btlPlayer.Length + m_this.m_btlEnemy.Length];

        // プレイヤーの対象メンバーを加える
        trgTypeId    = 0;
        objTrgs      = m_this.m_btlPlayer;
        for( int trgCount=0; trgCount<objTrgs.Length; trgCount++ )
        {
          BattleCharaData playerBattleData = GetBattleData( (byte)(trgTypeId+(byte)(trgCount+1)));
          if( playerBattleData != null && (playerBattleData.isDeath == IsTrgDead || IsReviveAction) )
          {
            listTrgChara[exeCount] = objTrgs[trgCount].GetComponent<BattleChara>();
            exeCount++;
          }
        }

        // エネミーの対象メンバーを加える
        trgTypeId    = 16;
        objTrgs      = m_this.m_btlEnemy; 
        for( int trgCount=0; trgCount<objTrgs.Length; trgCount++ )
        {
          BattleCharaData playerBattleData = GetBattleData( (byte)(trgTypeId+(byte)(trgCount+1)));
          if( playerBattleData != null && (playerBattleData.isDeath == IsTrgDead || IsReviveAction) )
          {
            listTrgChara[exeCount] = objTrgs[trgCount].GetComponent<BattleChara>();
            exeCount++;
          }
        }
        break;
      // PARTY_ALL switches to the side opposite the attacker's own, then shares the PARTY code.
      // Plain PARTY keeps the attacker's side.
      case GDSBtlCmd.TARGET.PARTY_ALL:
        if( bTrgEnemy)
        {
          objTrgs      = m_this.m_btlPlayer; 
          trgTypeId    = 0;
        }
        else
        {
          objTrgs      = m_this.m_btlEnemy; 
          trgTypeId    = 16;
        }
        goto case GDSBtlCmd.TARGET.PARTY;
      case GDSBtlCmd.TARGET.PARTY:
        listTrgChara = new BattleChara[ objTrgs.Length];

        for( int trgCount=0; trgCount<objTrgs.Length; trgCount++ )
        {
          // 対象のキャラの状態が死亡の場合は対象から外す（ダメージを与えれないキャラだと、既に確定効果が千日手になるので）
          BattleCharaData playerBattleData = GetBattleData( (byte)(trgTypeId+(byte)(trgCount+1)));
          // The retry system command takes every slot, whatever its death state.
          if( (playerBattleData != null && (playerBattleData.isDeath == IsTrgDead || IsReviveAction)) 
            || _cmdData.cmdId == DEF_BTL_CMD_DEF.SYSTEM_RETRY)
          {
            listTrgChara[exeCount] = objTrgs[trgCount].GetComponent<BattleChara>(); 
            exeCount++;
          }
        }

        // The array is trimmed to the filled count.
        if( exeCount < objTrgs.Length)
        {
          Array.Resize( ref listTrgChara, exeCount);
        }
        break;
      case GDSBtlCmd.TARGET.SELF:
        listTrgChara    = new BattleChara[1];
        listTrgChara[0] = _btlChara;
        break;

      // Any other target kind returns the given target alone, which may be null.
      default:
        listTrgChara    = new BattleChara[1];
        listTrgChara[0] = _trgBtlChara;
        break;
    }

    return listTrgChara;
  }
}
