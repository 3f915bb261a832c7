/*
 * Resolves one hit of a battle command against its targets and plays the feedback for it, as one
 * part of the partial BattleManager class. PlayHit picks the command data and target lists. It
 * then walks the command's status-effect entries in runs that share a trigger type, invokes each
 * entry per target, and writes the resulting HP, MP and status flags into the target's
 * BattleCharaData. From each result it drives the helpers below: damage popups, hunt telops, enemy
 * spawns, guard and time-limit timers, hit effects and kill cameras. State shared with the rest of
 * the class includes m_nextCharaId, the running damage totals, m_isPlayBossKillCamera and
 * Time.timeScale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleManager : MonoBehaviour
{
    //--------------------------------------------------
    // 攻撃処理
    /// <summary>
    /// 攻撃演出
    /// </summary>
    /// <param name="_charaId">パーティメンバーIdまたは敵の配列番号[3～7]</param>
    /// <param name="_targetId">ターゲットのパーティメンバーIdまたは敵の配列番号[3～7]</param>
    /// <param name="_cmdInfo">コマンド実行情報</param>
    private void PlayHit(byte _charaId, byte _targetId, RunCmdInfo _cmdInfo)
    {
        // Command data normally comes from _cmdInfo; it stays null only when the caller passed
        // none.
        GDSBtlCmd.Data cmdData = null;
        if (_cmdInfo != null)
        {
            cmdData = _cmdInfo.cmdData;
        }

        byte charaId = _charaId;
        bool isGuard_ex = false;

        // A call with _charaId 0 and no command data is the forced finishing attack (isGuard_ex).
        // It borrows the PLAYER_ATTACK data, and the per-target code below overrides the result
        // with lethal damage. This path writes into _cmdInfo, so it requires a non-null _cmdInfo.
        if (_charaId == 0 && cmdData == null)
        {
            cmdData = SearchBtlCmdData(DEF_BTL_CMD_DEF.PLAYER_ATTACK);
            isGuard_ex = true;

            // モンスター側のガード失敗終了攻撃
            if (_targetId == 0 || IsEnemy(_targetId))
            {
                charaId = m_currentCharaId;
            }
            else
            {
                charaId = 17;
            }

            // Storing the data and hitNum here lets the hitCount check further down allow exactly
            // attackNum hits per target.
            _cmdInfo.cmdData = cmdData;
            _cmdInfo.hitNum = cmdData.attackNum;
        }

        BattleChara currentBattleChara = null;
        bool isLose = false;
        bool isForceLose = false;

        BattleChara battleChara = GetBattleChara(charaId);
        BattleCharaData battleData = GetBattleData(charaId);
        bool isEnemy = IsEnemy(charaId);

        BattleChara[] targetDataArray = null;
        BattleChara[] subTargetDataArray = null;

        // When an effect hit object already picked a specific target, only that character is hit
        // and no sub targets exist. Otherwise GetCommandTarget builds the main list (true) and the
        // sub-target list (false).
        if (_cmdInfo.effHitObj != null && _targetId != 0 && isGuard_ex == false)
        {
            BattleChara targetChara = GetBattleChara(_targetId);
            if (targetChara != null)
            {
                targetDataArray = new BattleChara[] { targetChara };
            }
        }
        else
        {
            targetDataArray = GetCommandTarget(battleChara, GetBattleChara(_targetId), cmdData, isGuard_ex, true);
            subTargetDataArray = GetCommandTarget(battleChara, GetBattleChara(_targetId), cmdData, isGuard_ex, false);
        }

        // With no main targets the hit does nothing further.
        if (targetDataArray == null)
        {
            return;
        }

        // Once no party member is active, an enemy-type command whose main effect is BAD_EFFECT
        // has no visible outcome, so it is dropped here.
        if (GetActiveCharaNum(false) <= 0 && cmdData.charaType == GDSBtlCmd.CHARA.ENEMY)
        {
            // プレイヤーが倒れた状態で毒で倒れた敵はスキップ
            if (GetBtlCmd().GetMainStatusEffectType(cmdData) == GDSBtlStEff.TYPE.BAD_EFFECT)
            {
                return;
            }
        }

        // Hpが0で生き返った
        if (cmdData.cmdId == DEF_BTL_CMD_DEF.SYSTEM_RETRY)
        {
            m_waitRetryRevival = false;
        }

        // The target table is built only once per RunCmdInfo. Later hits of the same command reuse
        // it, so hitCount accumulates across calls.
        if (_cmdInfo.target == null) { 
            SetupRunCmdInfoTarget(_cmdInfo, targetDataArray, subTargetDataArray);
        }

        int searchStefIdx = 0;

        // ターゲットごとにステータス異常効果を一斉に適用する
        while (searchStefIdx < cmdData.stEffNum)
        {
            int startSteffIdx = searchStefIdx;

            // タイミングごとに処理を分ける
            for(; searchStefIdx < cmdData.stEffNum; ++searchStefIdx)
            {
                GDSBtlCmd.StEff nextStEff = m_btlCmd.stEff[cmdData.stEffIdx + searchStefIdx];
                if (nextStEff.trgType != m_btlCmd.stEff[cmdData.stEffIdx + startSteffIdx].trgType) {
                    break;
                }
            }

            bool isSubTarget = false;
            BattleChara[] trgDataArray = targetDataArray;
            // Only a run that starts at entry 0 uses the main targets; every later run goes to the
            // sub-target list.
            if (startSteffIdx > 0)
            {
                trgDataArray = subTargetDataArray;
                isSubTarget = true;
            }

            // totalDamage restarts per run and sums hpDamage over that run's targets. The absorb
            // rates below read the sum reached so far.
            int totalDamage = 0;

            foreach (BattleChara targetChara in trgDataArray)
            {
                if (targetChara == null) {
                    continue;
                }

                // A target missing from the table, or already hit hitNum times, is logged and
                // skipped. With hitNum 3, a fourth call for the same target lands here.
                int targetIndex = _cmdInfo.SearchTargetIndex(targetChara.charaId);
                if (targetIndex < 0 || _cmdInfo.target[targetIndex].hitCount >= _cmdInfo.hitNum)
                {
                    Debug.LogError("*****[ERROR] PlayHit() OverHitCount TargetId[" + targetChara.charaId + "]");
                    continue;
                }

                // ターゲットのデータ
                BattleCharaData targetData = GetBattleData(targetChara.charaId);

                bool isTargetEnemy = IsEnemy(targetChara.charaId);

                // A fresh Result per target and run collects whatever the invoked effects decide.
                BattleStatusEffect.Result result = new BattleStatusEffect.Result();
                result.isSubTarget = isSubTarget;


                BattleStatusEffect.Info statusInfo = new BattleStatusEffect.Info();
                statusInfo.result = result;
                statusInfo.cmdData = cmdData;
                statusInfo.actor = battleData;
                statusInfo.reactor = targetData;
                statusInfo.cmdInfo = _cmdInfo;

                // The effects of the run run in order on one shared Info passed by ref, so each
                // effect sees what the earlier ones wrote into the result.
                for (int i = startSteffIdx; i < searchStefIdx; ++i){
                    statusInfo.stEff = m_btlCmd.stEff[cmdData.stEffIdx + i];
                    BattleStatusEffect.InvokeStatusEffect(ref statusInfo);
                }

                // PlayDamageHit reads cmdApplySteffFlag to choose a hit effect from these flags.
                result.cmdApplySteffFlag |= result.applySteffFlag;

                // The last allowed hit on this target is flagged through isLastHit.
                _cmdInfo.target[targetIndex].hitCount++;
                if (_cmdInfo.target[targetIndex].hitCount >= _cmdInfo.hitNum)
                {
                    result.isLastHit = true;
                }

                bool isDefenseMagic = false;

                // The forced attack ignores the effects' outcome: 99999 critical, lethal damage.
                // During a phase change the damage becomes Hp-1 instead, so a target with Hp 500
                // takes 499 and stays at 1.
                if (isGuard_ex)
                {
                    result.isDamage = true;
                    result.hpDamage = 99999;
                    result.isCritical = true;
                    result.isDeath = true;
                    result.isNoEffect = false;
                    result.isNoPopDamage = false;
                    result.isMiss = false;
                    result.isGuard = false;

                    if (IsChangePhase())
                    {
                        result.hpDamage = targetData.Hp - 1;
                        result.isDeath = false;
                    }
                }

                if (result.isDamage)
                {
                    // ゼクの指輪
                    if (battleData != null && battleData.isEquipZackRing || targetData.isEquipZackRing)
                    {
                        result.hpDamage = result.hpDamage - result.hpDamage % 10;
                        result.mpDamage = result.mpDamage - result.mpDamage % 10;

                        // 1桁になるダメージを受けたときに倒れなくする
                        if (result.isDeath && result.hpDamage < targetData.Hp)
                        {
                            result.isDeath = false;
                        }
                    }

                    // ゼクの指輪EX
                    if (targetData.isEquipZackRingEx)
                    {
                        // The divisor is 10 to the power (digit count capped at 3, minus 1), up to
                        // 100. For example, 4567 becomes 4500, 56 becomes 50 and 7 stays 7. MP
                        // damage uses the divisor derived from HP damage.
                        int damageDigitNum = Mathf.Min(result.hpDamage.ToString().Length, 3) - 1;

                        result.hpDamage = result.hpDamage - result.hpDamage % (int)Mathf.Pow(10, damageDigitNum);
                        result.mpDamage = result.mpDamage - result.mpDamage % (int)Mathf.Pow(10, damageDigitNum);

                        // 1桁になるダメージを受けたときに倒れなくする
                        if (result.isDeath && result.hpDamage < targetData.Hp)
                        {
                            result.isDeath = false;
                        }
                    }

                    // A hit of at least 30% of MaxHp counts as big. With MaxHp 1000, damage of 300
                    // or more qualifies.
                    float percentage = (float)result.hpDamage / (float)targetData.MaxHp;
                    if (percentage >= 0.3f)
                    {
                        result.isDamageBig = true;
                    }

                    // ガードブレイカー
                    if (targetData.isGuardBreaker || battleData != null && battleData.isStealer)
                    {
                        result.isDamageBig = false;
                    }
                }

                // GetActiveCharaNum(true) counts enemies, so this checks the side opposite to the
                // target. When that side has no active characters left, the target cannot die:
                // positive damage becomes Hp-1, leaving it at 1 HP.
                if (result.isDeath && GetActiveCharaNum(!isTargetEnemy) <= 0)
                {
                    result.isDeath = false;

                    if (result.hpDamage > 0)
                    {
                        result.hpDamage = targetData.Hp - 1;
                    }
                }

                // ダメージを与えるか回復をする
                if (isGuard_ex ||
                     (result.isDamage && result.isMiss == false && targetChara.isNoDamage == false && isDefenseMagic == false) ||
                     result.isHeal || result.isMpHeal)
                {
                    if (result.hpDamage != 0)
                    {
                        // New HP is Hp minus hpDamage, clamped to [0, MaxHp]; negative damage
                        // heals. For example, Hp 100, damage -50 and MaxHp 120 give 120.
                        // totalDamage adds the unclamped hpDamage.
                        int tmpHp = targetData.Hp;
                        tmpHp -= result.hpDamage;

                        if (tmpHp < 0)
                        {
                            tmpHp = 0;
                        }
                        else if (tmpHp > targetData.MaxHp)
                        {
                            tmpHp = targetData.MaxHp;
                        }

                        targetData.Hp = tmpHp;

                        totalDamage += result.hpDamage;
                    }

                    // MP follows the same rule, clamped to [0, MaxMp].
                    if (result.mpDamage != 0)
                    {
                        int tmpMp = targetData.Mp;
                        tmpMp -= result.mpDamage;

                        if (tmpMp < 0)
                        {
                            tmpMp = 0;
                        }
                        else if (tmpMp > targetData.MaxMp)
                        {
                            tmpMp = targetData.MaxMp;
                        }

                        targetData.Mp = tmpMp;
                    }

                    // 倒れた
                    if (result.isDeath)
                    {
                        targetChara.ClearAction();

                        targetChara.SteffFlag = 0;

                        targetChara.DestroyStAbnormalEffectAll();

                        targetData.SteffFlag = 0;

                        targetData.ApplyNowFrameSteffFlg = 0;

                        if (IsEnemy(targetData.charaId) == false)
                        {
                            m_menuPlayerStatus.SetSteffFlg(GetCharaIndex(targetData.charaId), 0);
                        }
                        else
                        {
                            m_menuEnemyStatus.UpdateEnemySteffFlg((uint)GetCharaIndex(targetData.charaId), 0);
                        }

                        // まだカーソルがあっていない場合には次のキャラに移動する
                        if (m_nextCharaId == targetChara.charaId)
                        {
                            m_nextCharaId = GetNextCharaId(m_nextCharaId);
                        }
                    }
                    else if (result.isRevival) // 蘇生
                    {
                        targetData.isDelete = false;

                        if (IsEnemy(targetData.charaId)) // 敵なら
                        {
                            GameObject createEnemyChara = GetBattleObject(targetData.charaId);


                            // ダミーオブジェクトがあるはずなのでアクティブを戻すだけ
                            createEnemyChara.SetActive(true);
                            uint createIndex = (uint)GetCharaIndex(targetData.charaId);

                            // 敵のステータスを作り直し
                            CreateEnemyStatus(createIndex, m_createEnemyData[createIndex]);

                            targetData.joinMidWay = true;

                            // 戦闘している敵のステータスの座標をセットし直し
                            UpdateEnemyStatusPos(true);
                        }
                    }
                }

                // Bits in mask 384UL start the guard timer, and RED_GUARD selects its variant.
                // Clearing those bits instead reschedules the target's next action. The apply test
                // comes first, so the clear branch runs only when none of those bits were applied.
                if ((result.applySteffFlag & 384UL) > 0)
                {
                    SetEnemeyGuardState(battleChara, battleData, (result.applySteffFlag & (ulong)BattleCharaDataBase.STEFF.RED_GUARD) > 0);
                }
                else if((result.clearSteffFlag & 384UL) > 0)
                {
                    targetData.SetNextActTime();
                }

                // Applying TIME_LIMIT_ATTAK starts its countdown. Clearing it reschedules the
                // target, resets NowSpecialWaitEndCmd and removes the time-limit marker from the
                // icon UI.
                if ((result.applySteffFlag & (ulong)BattleCharaDataBase.STEFF.TIME_LIMIT_ATTAK) > 0)
                {
                    SetEnemeyTimeLimitAttackState(battleChara, battleData);
                }
                else if ((result.clearSteffFlag & (ulong)BattleCharaDataBase.STEFF.TIME_LIMIT_ATTAK) > 0)
                {
                    targetData.SetNextActTime();
                    targetData.NowSpecialWaitEndCmd = 0;
                    m_menuBattleIcon.ClearTimeLimitTarget(GetCharaIndex(targetData.charaId));
                }

                // PROHIBIT_ATTACK follows the same apply/clear pattern and uses the same icon
                // marker clear.
                if ((result.applySteffFlag & (ulong)BattleCharaDataBase.STEFF.PROHIBIT_ATTACK) > 0)
                {
                    SetEnemeyProhibitAttackState(battleChara, battleData);
                }
                else if ((result.clearSteffFlag & (ulong)BattleCharaDataBase.STEFF.PROHIBIT_ATTACK) > 0)
                {
                    targetData.SetNextActTime();
                    targetData.NowSpecialWaitEndCmd = 0;
                    m_menuBattleIcon.ClearTimeLimitTarget(GetCharaIndex(targetData.charaId));
                }

                // Flags are applied before cleared, so a flag in both masks ends up cleared. For
                // example, apply 0b101 with clear 0b001 adds 0b100, and ApplyNowFrameSteffFlg
                // becomes 0b100. The view's flags then mirror the data.
                targetData.SteffFlag |= result.applySteffFlag;
                targetData.SteffFlag &= ~result.clearSteffFlag;
                targetData.ApplyNowFrameSteffFlg = (result.applySteffFlag & ~result.clearSteffFlag);

                targetChara.SteffFlag = targetData.SteffFlag;

                // Shown damage is capped at the target's Hp as it stands after the update above.
                // Damage to the party feeds m_playerTotalDamage, and its ratio to m_playerTotalHp
                // drives the party damage notification.
                if (result.isDamage && isTargetEnemy == false)
                {
					int dispDamage = result.hpDamage;
					if (targetData.Hp < dispDamage) {
						dispDamage = targetData.Hp;
					}

					m_playerTotalDamage += (uint)dispDamage;
                    float percentage = (float)m_playerTotalDamage / (float)m_playerTotalHp;

                    m_menuBattleIcon.BattleNortifyPartyAccumulatedDamage(percentage);
                }
                else if(result.isDamage)
				{
					int dispDamage = result.hpDamage;
					if (targetData.Hp < dispDamage) {
						dispDamage = targetData.Hp;
					}

					m_enemyTotalDamage += (uint)dispDamage;

                    // In a grand boss battle, damage to enemies is also summed per phase.
                    if(IsGrandBossBattle())
                    {
                        m_this.m_grandBossPhaseDamage += dispDamage;
                    }
                }

                // 吸収
                if (result.absorbHpRate > 0)
                {
                    _cmdInfo.absorbHp += (uint)(totalDamage * result.absorbHpRate);
                }
                else if (result.absorbMpRate > 0)
                {
                    _cmdInfo.absorbMp += (uint)(totalDamage * result.absorbMpRate);
                }

                // 反射ダメージ
                if (result.reflectHpDamage > 0) 
                {
                    _cmdInfo.reflectDamage = (uint)result.reflectHpDamage;
                    _cmdInfo.reflectDamage = (uint)Mathf.Clamp(_cmdInfo.reflectDamage, 0, 9999);
                }

                // A boss killed by this hit is remembered for the boss kill camera after the loop.
                bool isBoss = targetData.isBoss;
                if (result.isDeath && isBoss)
                {
                    currentBattleChara = targetChara;
                }

                uint trgCharaIndex = (uint)GetCharaIndex(targetChara.charaId);

                // The popup is skipped for misses, no-pop results and targets flagged isNoDamage.
                if (result.isDamage || result.isHeal || result.isMpHeal)
                {
                    if (result.isNoPopDamage == false && result.isMiss == false && targetChara.isNoDamage == false && isDefenseMagic == false)
                    {
                        PlayDamagePop(isTargetEnemy, trgCharaIndex, targetChara, result);
                    }
                }

                // カメラ揺れ
                if (!IsEnemy(targetData.charaId) && result.isDamage)
                {
                    float shakePower = (float)result.hpDamage / (float)targetData.MaxHp * 3.0f;
                    if (shakePower >= 1.0f)
                    {
                        shakePower = 1.0f;
                    }

                    m_btlCamera.Shake(1.5f * shakePower);
                }

                // Miss
                if (result.isMiss)
                {
                    m_menuBattleIcon.PlayMissTelop(targetChara);
                }

                // フィーバーゲージ
                bool isPoisonDamage = (_cmdInfo != null) ? _cmdInfo.cmdData.cmdId == DEF_BTL_CMD_DEF.SYSTEM_POISON_DAMAGE : false;
                if (isTargetEnemy && result.isDamage && !isPoisonDamage)
                {
                    if (_cmdInfo == null || (_cmdInfo != null && !_cmdInfo.isAddAtkFever))
                    {
                        m_menuBattleIcon.AddFeverGaugePoint();
                        _cmdInfo.isAddAtkFever = true;
                    }
                }

                // ステータスウィンドウのHP更新
                if (isTargetEnemy)
                {
                    m_menuEnemyStatus.UpdateEnemyHP(trgCharaIndex, targetData.Hp, targetData.MaxHp, false);

                    PlayHuntTelop(targetData, result);

                    // 敵が誰も残っていなかったら
                    if (GetActiveCharaNum(true) <= 0)
                    {
						if (m_diceSimulation != null && !m_startThrowDropDice){
							m_diceSimulation.StartSimulation();
						}

                        BattleTask.DeleteTaskAll(false);
                        ClearAllAction(false);
                        isLose = true;
                    }
                }
                else
                {
                    // When the last party member falls, tasks are cleared and m_nextCharaId
                    // returns to the current actor. The player kill camera plays unless a kill
                    // camera is already running.
                    m_menuPlayerStatus.SetHP((int)trgCharaIndex, targetData.Hp);
                    m_menuPlayerStatus.SetMP((int)trgCharaIndex, targetData.Mp);

                    // プレイヤーパーティが誰も残っていなかったら
                    if (GetActiveCharaNum(false) <= 0)
                    {
                        BattleTask.DeleteTaskAll(false);
                        ClearAllAction(false);

                        m_nextCharaId = m_currentCharaId;

                        if (m_isPlayBossKillCamera == false && targetChara != null)
                        {
                            // プレイヤー死亡カメラ
                            PlayPlayerKillCamera(targetChara);
                        }
                    }
                }

                // The shield telop appears only when an enemy's attack is guarded by a party
                // member.
                if(isEnemy && !isTargetEnemy && result.isGuard)
                {
                    m_menuBattleIcon.PlayShieldGuardTelop(targetChara);
                }

                // ぬすむ
                if (cmdData.cmdId == DEF_BTL_CMD_DEF.FORTUNE_STEAL)
                {
                    if (GetBattleType() == BTL_TYPE.DUNGEON)
                    {
                        PlayDataManager.DungeonStatus.DungeonResult.NormalItemCnt += 1;
                    }

                    AddBtlResultItemList(new ItemInfo(result.getItemId, 1, 0));

                    StartCoroutine(m_menuBattleIcon.PlaySteal(targetChara, result.getItemId));

					battleData.isStealer = false;
                }

                // The hit effect plays on the target unless a monster was spawned, in which case
                // it plays on the new enemy.
                BattleChara createChara = targetChara;

                // モンスター追加
                if (result.createMonsterId != 0 && result.isMiss == false)
                {
                    BattleChara addChara = AddEnemy((byte)targetData.Lv, ref result);
                    if (addChara != null)
                    {
                        createChara = addChara;
                    }
                }

				// メダルスポーン
				if (result.selectMedal >= 0){
					m_menuBattleIcon.LotForceNextMedal(result.selectMedal);
				}

                // ヒットエフェクト再生
                PlayHitEffect(cmdData, battleChara, createChara, result);


                // クエスト攻略＞フェイズクリア判定(敵残り HP が指定％以下)
                if (IsEnemy(targetData.charaId))
                {
                    float pointTypeValue = (float) targetData.Hp / (float) targetData.MaxHp;

                    GDSQuestConfig.UpdateData[] updateDatas = GameDataManager.QuestConfig.UpdatePhase(
                        GDSQuestConfig.PPS_TYPE.HP_UNDER_ENM,   // クエスト攻略フェイズクリアタイプ(敵残り HP が指定％以下)
                        new object[] { pointTypeValue, targetData.charaDataId }                 // ポイントタイプ別の引数
                    );

                    foreach (GDSQuestConfig.UpdateData d in updateDatas) {
                        isForceLose |= (d.run_cmd_num > 0);
                    }
                }
            }
        }

        // The boss kill camera needs both the enemy side wiped and a boss killed in this call. It
        // also ends any running combo.
        if (isLose && currentBattleChara != null)
        {
            if (m_isPlayBossKillCamera == false)
			{
                StartCoroutine(PlayBossKillCamera(currentBattleChara));

                // コンボ演出中に倒されたらコンボを強制的に終了させる
                if (m_btlTaskCombo != null)
                {
                    m_btlTaskCombo.IsEnd = true;
                    m_btlTaskCombo = null;
                    m_isPlayingCombo = false;
                }
            }
        }

        // クエスト攻略＞フェイズクリア判定(味方残り HP が指定％以下)
        if(!IsEnemy(_targetId))
        {
            int allHp = 0;
            int allMaxHp = 0;
            for(int i=0; i<GetPartyNum(); ++i)
            {
                BattleCharaData data = GetBattleData(GetCharaId(false, (uint)i));
                allHp += data.Hp;
                allMaxHp += data.MaxHp;
            }
            float pointTypeValue = (float) allHp / (float) allMaxHp;

            GDSQuestConfig.UpdateData[] updateDatas = GameDataManager.QuestConfig.UpdatePhase(
                GDSQuestConfig.PPS_TYPE.HP_UNDER_PTY,   // クエスト攻略フェイズクリアタイプ(味方残り HP が指定％以下)
                new object[] { pointTypeValue }             // ポイントタイプ別の引数
            );
            foreach(GDSQuestConfig.UpdateData d in updateDatas) {
                isForceLose |= (d.run_cmd_num > 0);
            }
        }

        // The forced loss starts only after every target and quest check has been processed.
        if (isForceLose) {
            StartCoroutine(ForceEnd(BattleResult.FORCE_LOSE));
        }
    }

    private void SetEnemeyGuardState(BattleChara _btlChara, BattleCharaData _btlData, bool _is_red_guard = false)
    {
        // The enemy's next action is held back by 5 plus its guard wait. When the UI countdown
        // ends, the callback leaves guard mode, zeroes the wait and queues the guard-end command,
        // marking it as reserved on the view.
        _btlData.nextActTime = 5 + _btlData.guardWaitTime;
        m_menuBattleIcon.SetThreeTargetForEnemy(GetCharaIndex(_btlData.charaId), _btlData.guardWaitTime, _is_red_guard, () =>
            {
                _btlData.ClearGuardMode();
                _btlData.nextActTime = 0;
				_btlData.hdlTask = AddEventCommand(_btlData.charaId, _btlData.GetRunGuardEndCommand(), 0);
				_btlChara.IsReserveGuardEndCommand = true;
            });

        // m_first_guard_flg lets the guard-break message appear only once.
        if (m_first_guard_flg) {
            // ガードブレークは全体で一回
            ControlMessage.Setup("control_message_guard_break", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.Top, ControlMessage.ColorPresetType.Default);
            ControlMessage.SetFontSize(37.0f);
            ControlMessage.Open();

            m_first_guard_flg = false;
        }
    }

    private void SetEnemeyTimeLimitAttackState(BattleChara _btlChara, BattleCharaData _btlData)
    {
        // The action delay is 15: the 10-unit countdown given to the UI plus 5.
        _btlData.nextActTime = 10 + 5;

        uint cmdId = _btlData.GetRunSpecialWaitEndCommand();

        var cmdData = GameDataManager.BattleCommand.SearchBtlCmdData(cmdId);

		// A danger command resets the fever gauge to 0 as soon as the countdown starts.
		if (cmdData.IsDanger())
        {
            m_menuBattleIcon.SetFeverGaugePoint(0);
        }

		m_menuBattleIcon.SetTimeLimitAttackTarget(GetCharaIndex(_btlData.charaId), 10, cmdData.GetCmdName(), cmdData.IsDanger(), () =>
		{
			_btlData.ClearTimeLimitAttackMode();
			_btlData.nextActTime = 0;

			// The command id is read again when the countdown ends, while IsDanger still comes
			// from the cmdData looked up at setup.
			uint cmd_id = _btlData.GetRunSpecialWaitEndCommand();

			_btlData.hdlTask = AddEventCommand(_btlData.charaId, cmd_id, 0, cmdData.IsDanger());
			_btlChara.IsResereveWaitEndCommand = true;
		});
    }

    private void SetEnemeyProhibitAttackState(BattleChara _btlChara, BattleCharaData _btlData)
    {
        // The delay matches the time-limit attack: 15 for a 10-unit countdown. Pending party
        // attacks are cancelled first.
        _btlData.nextActTime = 10 + 5;

        // 攻撃コマンド予約をキャンセルする
        RemoveAttackCmdEvent();

        m_menuBattleIcon.SetTimeLimitProhibitAttackTarget(GetCharaIndex(_btlData.charaId), 10, () => 
        {
            // The first callback clears the mode with true, which the existing comment marks as
            // switching to the failure command.
            _btlData.ClearProhibitAttackMode(true); // 失敗コマンドへ設定

        }, 
        () => {

            // The second callback clears the mode, plays a sound and queues the special wait-end
            // command. It reserves the guard-end command only when the character is not flagged
            // NO_ACT.
            _btlData.ClearProhibitAttackMode();
            _btlData.nextActTime = 0; // 行動時間リセット
            SoundManager.Play(SND_TYP.SE, 30291);

            // 全滅するかガード解除まで相手の行動に割り込んで失敗コマンドを再生
            uint cmdId = _btlData.GetRunSpecialWaitEndCommand();
            GDSBtlCmd.Data cmdData = GameDataManager.BattleCommand.SearchBtlCmdData(cmdId);
            _btlData.hdlTask = AddEventCommand(_btlData.charaId, cmdId, 0, cmdData.IsDanger());

            // リアクションをしていなければ、ガード解除終了コマンドも再生する
            if ((_btlChara.SteffFlag & (ulong)BattleCharaDataBase.STEFF.NO_ACT) == 0) {
                _btlChara.IsReserveGuardEndCommand = true;
            }
        });
    }

    /// <summary>
    /// 攻撃コマンド予約のキャンセルを行う
    /// </summary>
    void RemoveAttackCmdEvent()
    {
        // The next node is saved before a possible removal, so removing the current node does not
        // break the walk.
        LinkedListNode<BattleManager.EVENT> node = ReserveEventList.First;

        while (node != null)
        {
            var data = node.Value;

            LinkedListNode<BattleManager.EVENT> removeNode = node;

            node = node.Next;

            // Every DROP_FEVER event is removed. Party CMD events are removed only if their
            // command type is ATTACK or COMBO, and unknown command ids are kept.
            if (data.type == (byte)BattleManager.EVENT_TYPE.DROP_FEVER)
            {
                ReserveEventList.Remove(removeNode);
            }
            else if (data != null && data.type == (byte)BattleManager.EVENT_TYPE.CMD && !IsEnemy(data.charaId))
            {
                GDSBtlCmd.Data cmdData = SearchBtlCmdData(data.param0);

                if (cmdData == null) {
                    continue;
                }

                if (cmdData.type == GDSBtlCmd.TYPE.ATTACK ||
                    cmdData.type == GDSBtlCmd.TYPE.COMBO)
                {
                    ReserveEventList.Remove(removeNode);
                }
            }
        }

        // The actions of all active party characters are cleared as well.
        BattleChara[] battleCharaArray = GetActiveBattleCharaAll(false);

        foreach (var chara in battleCharaArray)
        {
            chara.ClearAction();
        }
    }

    private void PlayDamagePop(
        bool _isEnemy,
        uint _charaIndex,
        BattleChara _trgChara,
        BattleStatusEffect.Result _result
    )
    {
		// The popup is anchored above the target: its screen position is raised by charaHeight×60
		// in scaled units, then converted to menu coordinates.
		NGUIUtilScalableUIRoot scalableUIRoot = m_menuEnemyStatus.GetComponent<NGUIUtilScalableUIRoot>();

        Vector3 screenPos = AspectCamera.WorldToScreenPoint( _trgChara.transform.position);
		screenPos.y += scalableUIRoot.ConvAdjustmentLen(_trgChara.charaHeight * 60.0f);

		Vector2 menuPos = scalableUIRoot.ConvScreenPosByPos(
			screenPos.x,
			screenPos.y);

        // Menu y is capped at -150, so the popup never sits higher than that.
        if (menuPos.y > -150)
        {
            menuPos.y = -150;
        }

        // An MP-only change shows the MP amount, with isMpHeal as the heal marker; anything else
        // shows HP. Math.Abs is used because heals are stored as negative damage.
        if (_result.mpDamage != 0 && _result.hpDamage == 0)
        {
            int absDamage = Math.Abs(_result.mpDamage);
            m_menuEnemyStatus.StartPopupDamage(_isEnemy, _charaIndex, false, absDamage, menuPos, _result.isCritical, _result.isMpHeal);
        }
        else
        {
            int absDamage = Math.Abs(_result.hpDamage);
            m_menuEnemyStatus.StartPopupDamage(_isEnemy, _charaIndex, _result.isHeal, absDamage, menuPos, _result.isCritical, false);
        }

        // ダメージを受けたときに味方のキャラを少し震えさせる
        if (_isEnemy == false && _result.isHeal == false && _result.isMpHeal == false)
        {
            m_menuPlayerStatus.PlayDamageShake((int)_charaIndex, (uint)Math.Abs(_result.hpDamage), _result.isCritical);
        }
    }

    private void PlayHuntTelop(BattleCharaData _trgData, BattleStatusEffect.Result _result)
    {
        // A telop appears only when a hunt target that is not a boss dies.
        if (_result.isDeath == false)
        {
            return;
        }

        // ボス、もしくはハント対象以外ならテロップ非表示
        if (_trgData.isBoss || _trgData.isHuntTarget == false)
        {
            return;
        }

        // Without a progress entry, the kill shows as 1/1.
        if (m_huntQuestProgressList.ContainsKey(_trgData.charaDataId) == false)
        {
            m_menuBattleIcon.PlayHuntClearTelop(_trgData, 1, 1);
            return;
        }
        else
        {
            PurposeList purposeList = m_huntQuestProgressList[_trgData.charaDataId];

            int progressIndex = purposeList.now_index;

            bool isValidIdx = (progressIndex < purposeList.progressList.Length);

            GDSQuestConfig.PurposeProgress progressValue = (isValidIdx) ? purposeList.progressList[progressIndex] : null;

            // The current entry shows ProgressNum+1 out of TargetNum, and now_index advances when
            // this kill completes it. For example, 2/3 shows 3/3 and moves the index on.
            if (progressValue != null && progressValue.ProgressNum < progressValue.TargetNum)
            {
                m_menuBattleIcon.PlayHuntClearTelop(_trgData, progressValue.ProgressNum + 1, progressValue.TargetNum);

                if (progressValue.ProgressNum + 1 == progressValue.TargetNum)
                {
                    purposeList.now_index++;
                }
            }

            // Every unfinished entry, not only the current one, is incremented for this kill.
            foreach (var purpose in purposeList.progressList)
            {
                if (purpose.ProgressNum < purpose.TargetNum)
                {
                    purpose.ProgressNum++;
                }
            }
        }
    }

    private BattleChara AddEnemy(byte _create_lv, ref BattleStatusEffect.Result _result)
    {
        BattleChara addedChara = null;
        bool isCreateEnemy = false;
        // Only the first enemy slot that is empty or deleted is tried. Its data sits at
        // i+BTL_MEMBER_NUM, after the party members.
        for (int i = 0; i < m_btlEnemy.GetLength(0); i++)
        {
            BattleCharaData currentEnemyData = m_btlData[i + BTL_MEMBER_NUM];

            // 戦闘に存在していない場合
            if (currentEnemyData == null || currentEnemyData != null && currentEnemyData.isDelete == true)
            {
                // 追加する敵を登録
                BattleManager.CreateCharaData createEnemy = CreateEnemyCharaData(_result.createMonsterId, _create_lv, false);
                if (createEnemy == null)
                {
                    // Any creation failure stops the search without adding an enemy; a failed
                    // status build also destroys the new object.
                    break;
                }

                // 敵オブジェクトを生成
                GameObject createEnemyChara = CreateChara(createEnemy, m_this.m_enemyPos[i]);
                if (createEnemyChara == null)
                {
                    break;
                }

                // 敵を生成できなかったら消去する
                if (CreateEnemyStatus((uint)i, createEnemy) == false)
                {
                    Destroy(createEnemyChara);
                    break;
                }

                // 前回戦ったやつを消去する
                if (m_btlEnemy[i] != null)
                {
                    // The previous object in the slot is destroyed before it is replaced.
                    Destroy(m_btlEnemy[i]);
                }

                m_btlEnemy[i] = createEnemyChara;
                SetupBattleChara(GetCharaId(true, (uint)i), createEnemyChara);

                // 戦闘している敵のステータスの座標をセットし直し
                UpdateEnemyStatusPos(true);

                // currentEnemyData may be null when the slot was empty, so it is read again here
                // after CreateEnemyStatus and SetupBattleChara have put the data in place.
                currentEnemyData = m_btlData[i + BTL_MEMBER_NUM];
                currentEnemyData.joinMidWay = true;

                isCreateEnemy = true;

                addedChara = createEnemyChara.GetComponent<BattleChara>();

                break;
            }
        }

        // isMiss is set to whether an enemy was created, overwriting the effect's value.
        _result.isMiss = isCreateEnemy;

        return addedChara;
    }

    private IEnumerator PlayBossKillCamera(BattleChara _btlChara)
    {
        // Setting this flag stops PlayHit from starting a second kill camera.
        m_isPlayBossKillCamera = true;

        m_btlCamera.SetLookAtBtlChara(_btlChara);

        SoundManager.Play(SND_TYP.SE, SE_DROP_FEVER_HIT);
        SoundManager.FadeVolumeBGM(0.0f, 1.0f);

        m_menuFade.SetRate(1.0f);

        yield return null;

        // Time slows to 0.1 one frame after the first flash. m_resetTimeScale with
        // m_waitResetTimeScale 1.0 asks other code to restore it later.
        Time.timeScale = 0.1f;
        m_resetTimeScale = true;
        m_waitResetTimeScale = 1.0f;

        yield return null;
        yield return null;

        // Fade lengths are scaled by Time.timeScale. WaitForSeconds uses scaled time, so at
        // timeScale 0.1 the 0.15 wait lasts 1.5 real seconds.
        m_menuFade.FadeOut(0.2f * Time.timeScale);

        yield return new WaitForSeconds(0.15f);

        SoundManager.Play(SND_TYP.SE, SE_DROP_FEVER_HIT);
        m_menuFade.SetRate(1.0f);

        yield return null;

        m_menuFade.FadeOut(0.2f * Time.timeScale);

        yield return new WaitForSeconds(0.75f);

        SoundManager.Play(SND_TYP.SE, 30420);
        m_menuFade.SetRate(1.0f);

        yield return null;

        m_menuFade.FadeOut(0.3f * Time.timeScale);

        yield return new WaitForSeconds(0.3f * Time.timeScale);
    }

    private void PlayPlayerKillCamera(BattleChara _btlChara)
    {
        // This sets the same flag as the boss camera, so neither kill camera can start while the
        // other is running.
        m_isPlayBossKillCamera = true;

        m_btlCamera.SetLookAtBtlChara(_btlChara);

        // Slow motion starts immediately here, with a longer 1.5 reset wait than the boss camera.
        Time.timeScale = 0.1f;
        m_resetTimeScale = true;
        m_waitResetTimeScale = 1.5f;

        SoundManager.Play(SND_TYP.SE, SE_DROP_FEVER_HIT);
        SoundManager.FadeVolumeBGM(0.0f, 1.0f);
    }

    private void PlayDamageHit(BattleStatusEffect.Result _result,
        BattleChara _btlChara,
        BattleChara _trgChara,
        GDSBtlCmd.Data _cmdData,
        GDSEffectBtlCmd.Data _effData,
        GDSEffectBtlCmd.Effect _effHit)
    {
        // Hit effect priority: guard, then attack element, then the first set status bit in the
        // order 1, 2, 4, 8, 16.
        string hitName = _effHit.effectName;

        if (_result.isGuard)
        {
            hitName = m_strEffGuard;
        }
        else if (_result.attackElement != GameDataCommon.ELEMENT.NONE)
        {
            // ELEMENT.NONE is excluded above, so the element value minus 1 indexes
            // m_strEffHitElement.
            hitName = m_strEffHitElement[(int)_result.attackElement - 1];
        }
        else
        {
            ulong steffFlag = _result.cmdApplySteffFlag;

            if ((steffFlag & 1UL) > 0)     // 拘束
            {
                hitName = m_strEffHitElement[5];
            }
            else if ((steffFlag & 2UL) > 0)     // 沈黙
            {
                hitName = m_strEffHitElement[6];
            }
            else if ((steffFlag & 4UL) > 0)  // 毒
            {
                hitName = m_strEffHitElement[7];
            }
            else if ((steffFlag & 8UL) > 0)  // 眠り
            {
                hitName = m_strEffHitElement[8];
            }
            else if ((steffFlag & 16UL) > 0)  // 魅了
            {
                hitName = m_strEffHitElement[9];
            }
        }

        string critName = null;

        GDSEffectBtlCmd.Effect effCrit = null;
        // A critical hit takes priority. Otherwise a reflect-break effect plays when this hit
        // cleared a reflect flag the target held before, with attack reflect checked before magic
        // reflect.
        if (_result.isCritical) 
        {
            critName = m_strEffCritical;
        }
        else if ((_result.clearSteffFlag & (ulong)BattleCharaDataBase.STEFF.REFLECT_ATTACK) > 0 &&
                (_trgChara.PrevStEffFlg & (ulong)BattleCharaDataBase.STEFF.REFLECT_ATTACK) > 0)
        {
            critName = m_strEffHitElement[13];
            var effData = GameDataManager.EffectBattleCommand.SearchBtlCmd(DEF_BTL_CMD_DEF.REFLECT_ATTACK_BREAK);
            if (effData != null) {
                effCrit = effData.hit;
            }
        }
        else if ((_result.clearSteffFlag & (ulong)BattleCharaDataBase.STEFF.REFLECT_MAGIC) > 0 &&
                (_trgChara.PrevStEffFlg & (ulong)BattleCharaDataBase.STEFF.REFLECT_MAGIC) > 0)
        {
            critName = m_strEffHitElement[14];
            var effData = GameDataManager.EffectBattleCommand.SearchBtlCmd(DEF_BTL_CMD_DEF.REFLECT_MAGIC_BREAK);
            if (effData != null) {
                effCrit = effData.hit;
            }
        }

        // Each non-null effect object returned is registered as a hit effect.
        var objArray = PlayCommandEffectToTarget(_btlChara, new BattleChara[] { _trgChara },
            _cmdData, true, _effHit,
            hitName, critName, effCrit);
        if (objArray != null) {
            foreach (var eff in objArray) {
                if (eff != null) {
                    AddHitEffect(eff);
                }
            }
        }
    }
}
