/*
 * Runs the battle's event queue once per frame through UpdateEvent. Requests come in through the
 * static AddEvent* wrappers, which reach the one live instance through m_this. Player-side CMD and
 * CHARA_CHANGE requests wait in ReserveEventList, and UpdateEvent releases them into m_eventList a
 * batch at a time; every other request goes straight into m_eventList. Each frame the queued
 * events are handled by type, and then m_eventList is emptied. Command events create a RunCmdInfo
 * whose handle later HIT events carry back in param0. Status-effect events add or clear timed
 * effects in m_timeEventManager, and when a timer expires it queues the matching clear event
 * through the same path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class BattleManager : MonoBehaviour
{
	/// <summary>
	/// イベント更新
	/// </summary>
	private void UpdateEvent()
	{
		// Set when a reserved CHARA_CHANGE is released this frame; the CHARA_DEATH handler reads
		// it so that it does not queue a second character change.
		bool bPlayerCmdRequest = false;		// PC/NPCのコマンド回数の受け取り
		// Set when a forced event, or any event during attack fever, jumps the reserve queue; it
		// pauses the auto-enable countdown below for that frame.
		bool bPlayNextEvent = false;		// 直ちに次のイベントを再生する

		// 予約したのイベント
		{
			// Only the head of the reserve queue is examined, so at most one decision is made per
			// frame; held events simply stay for the next frame.
			var itr = ReserveEventList.First;

			if (itr != null)
			{
				EVENT ev = itr.Value;

				// A forced head, or any head during attack fever, is released alone and at once,
				// whatever its type and whoever owns it.
				if (ev.force == true || IsAttackFever())
				{
					m_eventList.AddLast(ev);
					itr = itr.Next;
					ReserveEventList.RemoveFirst();
					bPlayNextEvent = true;
				}
				else if (ev.type == (byte)EVENT_TYPE.CHARA_CHANGE)
				{
					// 予約に残っているキャラチェンジイベント
					BattleChara chara = GetBattleChara(m_currentCharaId);
					// By default a reserved character change goes through. The current character
					// only blocks it while it still has an action reserved.
					bool add = true;

					if (ev.force == false &&
						chara != null &&
						chara.IsReserveAction(true) == true)
					{
						// アクションが残っている
						add = false;

						if (itr.Next != null)
						{
							// A blocked change is still released when four things hold: the
							// character has nothing left reserved under IsReserveAction(false), at
							// most one is counted by GetActiveCharaNum(false), the playing action
							// has chargeCount 0 or 1, and the event right behind is the same
							// character's same command id. In that case the change and the
							// following command both proceed.
							if (chara.IsReserveAction(false) == false)
							{
								// チャージが残っている場合は特別処理
								// もう一度コマンドが入るかもしれないので、タイムアウトを引き伸ばす

								// １体
								if (GetActiveCharaNum(false) <= 1)
								{
									if (chara.playAction != null && chara.playAction.cmdData != null)
									{
										if (chara.playAction.chargeCount < 2)
										{
											// 再選択可能なコマンド
											EVENT eveBtlCmd = itr.Next.Value;

											if (eveBtlCmd.charaId == m_currentCharaId	&&
												chara.playAction.cmdData.cmdId == eveBtlCmd.param0)
											{
												// そのまま実行
												add = true;
											}
										}
									}
								}
							}
						}
					}

					// When released, the change leaves the reserve queue. Because itr is advanced
					// first, it still points at the next reserved node.
					if (add == true)
					{
						m_eventList.AddLast(ev);
						itr = itr.Next;
						ReserveEventList.RemoveFirst();
						bPlayerCmdRequest = true;
					}
				}
				else if (IsEnableCommand())
				{
					// The head belongs to the character in control, so that character's events are
					// moved as one batch, stopping at the first CHARA_CHANGE or at another
					// character's event. For example, [CMD(A), CMD(A), CHG, CMD(B)] with A current
					// moves both CMD(A) and leaves [CHG, CMD(B)].
					if (ev.charaId == m_currentCharaId)
					{
						// 連続するイベントなので、イベントを繋げる
						while (itr != null)
						{
							ev = itr.Value;

							if (ev.type == (byte)EVENT_TYPE.CHARA_CHANGE)
							{
								// キャラチェンを区切りにする
								break;
							}

							if (ev.charaId == m_currentCharaId)
							{
								m_eventList.AddLast(ev);
								itr = itr.Next;
								ReserveEventList.RemoveFirst();
							}
							else
							{
								break;
							}
						}
					}
					else
					{
						// 予約されていたイベントのキャラと行動可能なキャラは違うので、間に操作割り込みイベントを入れる
						EVENT command = new EVENT();
						// The head belongs to a character not in control, so a CHARA_CHANGE is
						// pushed in front of it. A later frame releases that change before the
						// other character's commands.
						command.type = (byte)EVENT_TYPE.CHARA_CHANGE;

						ReserveEventList.AddFirst(command);
					}
				}
			}
		}

		// The countdown runs only while time updates are enabled and nothing was forced this
		// frame. For example, 0.5 seconds at a deltaTime of 0.02 reaches zero on the 25th counting
		// frame. At that point move and command are re-enabled and the value is clamped to 0,
		// which stops further counting.
		if (m_fAutoEnableMoveAndCommandWaitTime > 0.0f && isEnableUpdateTime && bPlayNextEvent == false)
		{
			m_fAutoEnableMoveAndCommandWaitTime -= Time.deltaTime;

			if (m_fAutoEnableMoveAndCommandWaitTime <= 0.0f)
			{
				SetEnableMove(true);
				SetEnableCommand(true);
				m_fAutoEnableMoveAndCommandWaitTime = 0.0f;
			}
		}

		// 発動中イベント
		{
			// Each event in m_eventList is dispatched by its type. itr is moved on before the
			// handler runs, so the walk continues from whichever node followed the current one at
			// that moment.
			var itr = m_eventList.First;

			while (itr != null)
			{
				EVENT ev = itr.Value;

				itr = itr.Next;

				switch ((EVENT_TYPE)ev.type)
				{
					case EVENT_TYPE.CMD:            // PC/NPCの攻撃(主にコマンド攻撃)
						{
							// For CMD, charaId is the actor and param0 is the command id given to
							// AddEventCommand.
							BattleCharaData btlCharaData = GetBattleData(ev.charaId);

							// No command runs while either side has no active characters or the
							// actor carries NO_ACT. An enemy instead has its next action time set
							// again, and with turn mode on a player under NO_ACT ends the turn.
							if ((GetActiveCharaNum(true) <= 0) ||
								(GetActiveCharaNum(false) <= 0) ||
								(btlCharaData.SteffFlag & (ulong)BattleCharaDataBase.STEFF.NO_ACT) != 0)
							{
								// 行動不可

								if (IsEnemy(ev.charaId) == true)
								{
									BattleCharaData btlData = GetBattleData(ev.charaId);

									// 次のアクションを設定しなおし
									btlData.SetNextActTime();
								}
								else if (DebugParamPlugins.IsEnableBattleTurnMode)
								{
									if ((btlCharaData.SteffFlag & (ulong)BattleCharaDataBase.STEFF.NO_ACT) != 0)
									{
										// ターンを強制的に終了する
										UpdateTurnTime(1.0f);
									}
								}
							}
							else
							{
								byte targetId = ev.targetId;
								// An unknown command id drops the event with no other effect.
								GDSBtlCmd.Data cmdData = SearchBtlCmdData(ev.param0);
								if (cmdData == null)
								{
									break;
								}

								// ターゲットを再抽選
								if (btlCharaData.isGuardBreaker == false && btlCharaData.isStealer == false && (btlCharaData.SteffFlag & (ulong)BattleCharaDataBase.STEFF.CONFUSION) != 0)
								{
									// Confusion picks a random target among every active character
									// on both sides except the actor. Guard breakers and stealers
									// are exempt. A confused player's command is replaced with the
									// weapon category's basic attack, while a confused enemy keeps
									// its own command.
									BattleChara[] playerBtlCharaAll = GetActiveBattleCharaAll(true);
									BattleChara[] enemyBtlCharaAll = GetActiveBattleCharaAll(false);
									List<byte> candidatesId = new List<byte>();

									if (playerBtlCharaAll != null)
									{
										foreach (BattleChara btlChara in playerBtlCharaAll)
										{
											if (ev.charaId != btlChara.charaId)
											{
												candidatesId.Add(btlChara.charaId);
											}
										}
									}

									if (enemyBtlCharaAll != null)
									{
										foreach (BattleChara btlChara in enemyBtlCharaAll)
										{
											if (ev.charaId != btlChara.charaId)
											{
												candidatesId.Add(btlChara.charaId);
											}
										}
									}

									if (candidatesId.Count > 0)
									{
										targetId = candidatesId[RandRange(0, candidatesId.Count)];
										if (IsEnemy(ev.charaId) == false)
										{
											cmdData = SearchBtlCmdData(ChangeCommandIDForWeapon((uint)btlCharaData.WepCategory, DEF_BTL_CMD_DEF.PLAYER_ATTACK));
										}
									}
								}

								BattleCharaData target = null;
								// The command's main target type and main status effect decide
								// below whether the given targetId is kept, dropped or searched
								// for again.
								GDSBtlCmd.TARGET main_target = m_btlCmd.GetMainTarget(cmdData);
								GDSBtlStEff.TYPE main_steff = m_btlCmd.GetMainStatusEffectType(cmdData);

								if (targetId != 0)
								{
									// Commands that hit a whole side or everyone ignore the given
									// target, so targetId becomes 0.
									if (main_target == GDSBtlCmd.TARGET.PARTY_ALL ||
										main_target == GDSBtlCmd.TARGET.ENEMY_ALL ||
										main_target == GDSBtlCmd.TARGET.ALL_CHARA)
									{
										// 一応クリア
										targetId = 0;
									}
									else
									{
										target = GetBattleData(targetId);

										// A missing target, or a dead one, is dropped unless the
										// command revives. A revival command may keep a dead
										// target.
										if (target == null || (target.isDeath == true && main_steff != GDSBtlStEff.TYPE.REVIVAL))
										{
											// NULLか死亡済みの場合のみコマンドが変わらない限りは別ターゲットを再検索する
											targetId = 0;
										}
									}
								}

								if (targetId == 0)
								{
									// For ENEMY-targeted commands a fresh target comes from
									// GetTargetCharaId. If none is found, or the result is missing
									// or dead for a non-revival command, the command is dropped,
									// and an enemy actor also has hdlTask reset to 0.
									if (main_target == GDSBtlCmd.TARGET.ENEMY)
									{
										// 攻撃対象を再検索
										targetId = GetTargetCharaId(ev.charaId);

										// 対象が存在しない
										if (targetId == 0)
										{
											break;
										}

										// 対象が死亡している
										target = GetBattleData(targetId);
										if (target == null || (target.isDeath == true && main_steff != GDSBtlStEff.TYPE.REVIVAL))
										{
											if (IsEnemy(ev.charaId) == true)
											{
												//ターゲットいないので、とりあえず判定キャンセル
												btlCharaData.hdlTask = 0;
											}

											break;
										}
									}
									else if (main_target == GDSBtlCmd.TARGET.SELF && IsEnemy(ev.charaId) == true && main_steff == GDSBtlStEff.TYPE.REVIVAL)
									{
										// 敵が蘇生魔法で自分がターゲットの時はターゲットを変える
										BattleCharaData[] array_bcd = m_this.m_btlData;

										// An enemy's self-targeted revival goes to the first dead
										// enemy other than itself in m_btlData order.
										foreach (BattleCharaData bcd in array_bcd)
										{
											if (bcd != null)
											{
												if (IsEnemy(bcd.charaId) == true)
												{
													if (bcd.charaId != ev.charaId)
													{
														if (bcd.isDeath == true)
														{
															targetId = bcd.charaId;

															break;
														}
													}
												}
											}
										}

										// 死んだ敵がいなかったら自分自身
										if (targetId == 0)
										{
											// With no dead ally found, the reviving enemy targets
											// itself. Target types not handled above keep targetId
											// 0.
											targetId = ev.charaId;
										}
									}
								}

								// A dead actor runs nothing. The command's effects are loaded
								// before the action starts.
								if (btlCharaData.isDeath == false)
								{
									// コマンドのエフェクトを先にロードしておく
									LoadCommandEffect(cmdData, btlCharaData.AttackElement);

									BattleChara chara = GetBattleChara(ev.charaId);
									if (chara != null)
									{
										// The action is played as forced when the event was forced
										// or attack fever is running. A zero handle means no
										// action started, and then no RunCmdInfo is created.
										uint hdlAction = chara.PlayAction(cmdData, GetBattleChara(targetId), ev.force || IsAttackFever());
										if (hdlAction != 0)
										{
											// RunCmdInfo作成
											RunCmdInfo runCmdInfo = CreateRunCmdInfo(chara, targetId, cmdData);

											// アクションのハンドル記憶
											runCmdInfo.hdlAction = hdlAction;

											// カウント延長が出来るように、コマンド時間の終了を記憶する
											BattleChara.Action act = chara.GetAction(hdlAction);
											// The action and its RunCmdInfo point at each other by
											// handle, so later code can go from either one to the
											// other.
											act.runCmdHdl = runCmdInfo.hdl;
										}
									}
								}
							}
						}
						break;

					case EVENT_TYPE.HIT:            // PC/NPCの攻撃の命中
						{
							// For HIT, param0 is the RunCmdInfo handle from AddEventHit. If it no
							// longer resolves, the hit is dropped.
							RunCmdInfo runCmdInfo = SearchRunCmdInfo(ev.param0);
							if (runCmdInfo == null)
							{
								break;
							}

							// param1 is AddEventHit's effect flag. With flag 0 and a real actor
							// the hit goes through the action path; a set flag, or charaId 0,
							// calls PlayHit with explicit actor and target.
							if (ev.param1 == 0 && ev.charaId != 0)
							{
								PlayActionHit(runCmdInfo);
							}
							else
							{
								PlayHit(ev.charaId, ev.targetId, runCmdInfo);
							}
						}
						break;

					case EVENT_TYPE.CHARA_DEATH:    // PC/NPC死亡
						{
							GameObject obj = GetBattleObject(ev.charaId);

							// Death is handled only while the character's object is still active.
							// Hiding it further down makes repeat death events for an erased
							// character do nothing.
							if (obj != null && obj.activeInHierarchy == true)
							{
								BattleCharaData btlDeathData = GetBattleData(ev.charaId);
								// isDelete is also what ends the wait loop in CoroutineCharaChange
								// for this character.
								btlDeathData.isDelete = true;

								// 何かやっていた場合はキャンセルして死亡モーションへ
								BattleChara btlDeathChara = obj.GetComponent<BattleChara>();
								// Pending actions are cleared, and every status flag is zeroed on
								// both the view and the data. Removing the character's timed
								// events stops poison ticks and expiry callbacks for the dead
								// character.
								btlDeathChara.ClearAction(true);

								btlDeathChara.SteffFlag = 0;
								btlDeathChara.DestroyStAbnormalEffectAll();

								btlDeathData.SteffFlag = 0;
								btlDeathData.ApplyNowFrameSteffFlg = 0;
								m_timeEventManager.RemoveCharaEvent(ev.charaId);

								// This branch tests the dying character, as the later branches do.
								if (IsEnemy(ev.charaId) == false)
								{
									m_menuPlayerStatus.SetSteffFlg(GetCharaIndex(ev.charaId), 0);
								}
								else
								{
									m_menuEnemyStatus.UpdateEnemySteffFlg((uint)GetCharaIndex(ev.charaId), 0, 0);
								}

								if (IsEnemy(btlDeathChara.charaId) == false)
								{
									// A dead player's queued events are purged from the reserve
									// queue, and back-to-back CHARA_CHANGE entries left by the
									// purge are merged. For example, with A dying, [CHG, CMD(A),
									// CHG, CMD(B)] becomes [CHG, CMD(B)].
									LinkedListNode<EVENT> itrCharaChange = ReserveEventList.First;
									EVENT eventBefore = null;

									while (itrCharaChange != null)
									{
										EVENT eventReserve = itrCharaChange.Value;
										var itrNext = itrCharaChange.Next;

										if (eventReserve.type == (byte)EVENT_TYPE.CHARA_CHANGE)
										{
											if (eventBefore != null && eventBefore.type == eventReserve.type)
											{
												// 無駄なのでチャラチェンジ除去
												ReserveEventList.Remove(itrCharaChange);
											}
											else
											{
												eventBefore = eventReserve;
											}
										}

										if (eventReserve.charaId == ev.charaId)
										{
											ReserveEventList.Remove(itrCharaChange);
										}
										else
										{
											eventBefore = eventReserve;
										}

										itrCharaChange = itrNext;
									}

									// When the dead player was in control and no change was
									// released this frame, the reserve queue is made to start with
									// a CHARA_CHANGE, adding one only if the head is not already a
									// change.
									if (GetCurrentCharaID() == btlDeathData.charaId)
									{
										if (bPlayerCmdRequest == false)
										{
											itrCharaChange = ReserveEventList.First;
											if (itrCharaChange == null || itrCharaChange.Value.type != (byte)EVENT_TYPE.CHARA_CHANGE)
											{
												EVENT command = new EVENT();
												command.type = (byte)EVENT_TYPE.CHARA_CHANGE;

												ReserveEventList.AddFirst(command);
											}
										}
									}
								}

								// Characters flagged isDeathNotErase stay visible and active. Only
								// the others get the death effect and are hidden.
								if (btlDeathData.isDeathNotErase == false)
								{
									// 死亡演出
									PlayDeathEffect(btlDeathChara);
									if (btlDeathData.isHuntTarget == false && btlDeathData.isLuckyMonter == true)
									{
										m_menuBattleIcon.PlayHuntLuckyMonsterTelop(btlDeathData.charaId, null);
									}
									obj.SetActive(false);
								}

								if (IsEnemy(ev.charaId) == true)
								{
									if (btlDeathData.joinMidWay == false)
									{
										// Kills are tallied per charaDataId, with each victim's
										// level added. Enemies that joined midway are left out.
										if (m_huntCntList.ContainsKey(btlDeathData.charaDataId) == false)
										{
											HuntEnemyData cnt_data = new HuntEnemyData();
											cnt_data.Add(btlDeathData.Lv);

											m_huntCntList.Add(btlDeathData.charaDataId, cnt_data);
										}
										else
										{
											m_huntCntList[btlDeathData.charaDataId].Add(btlDeathData.Lv);
										}
									}

									if (GetBattleType() == BTL_TYPE.DUNGEON)
									{
										PlayDataManager.DungeonStatus.DungeonResult.EnemyCnt += 1;
									}

									m_menuEnemyStatus.UpdateEnemyHPShow((uint)GetCharaIndex(ev.charaId), false);

									// When this count reaches zero, all timed events are deleted
									// and the quest phase is moved to BTL_WIN. Saving is
									// re-allowed outside event battles.
									if (GetEnableCharaNum(true) <= 0)
									{
										// 敵全滅
										m_timeEventManager.DeleteAll();

										// 戦闘結果のフェイズ更新
										GDSQuestConfig.UpdateData[] updateAIList	= GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.BTL_WIN, m_encountID);
										
										if (!IsEventBattle()) {
											SaveData.EnableFlush();		// セーブ許可
										}

										uint cmdRunNum = 0;
										// The run_cmd_num values of every updated phase are
										// summed. In an event battle a positive sum force-ends the
										// battle. A boss that did not join midway and is a hunt
										// target or lucky monster first shows its clear telop, and
										// the result task is registered in the telop's callback.
										// In every other case the result task is registered at
										// once.
										foreach (GDSQuestConfig.UpdateData data in updateAIList) {
											cmdRunNum += data.run_cmd_num;
										}

										// 演出実行中であれば
										if (m_is_event_battle && cmdRunNum > 0)
										{
											StartCoroutine(ForceEnd(BattleResult.FORCE_END));
										}
										else if (btlDeathData.isBoss && btlDeathData.joinMidWay == false &&
											(btlDeathData.isHuntTarget == true || btlDeathData.isLuckyMonter == true))
										{
											// 討伐/LUCKYモンスターのボスの場合
											// 討伐クリアメダル獲得演出
											m_menuBattleIcon.PlayHuntClearBossTelop(btlDeathData.isHuntTarget, btlDeathData.isLuckyMonter, () =>
											{
												RegistBattleResultTask();
											});
										}
										else
										{
											// それ以外は終了
											RegistBattleResultTask();
										}
									}
								}
								else
								{
									// 戦っていた実績には影響を与えない
									m_menuBattleIcon.ResetReserveMedalInfo(ev.charaId);

									// When no player side remains, the BGM is paused, a dungeon
									// game over is counted and the BTL_LOSE phase is applied. A
									// positive run_cmd_num sum force-ends the battle as a loss;
									// otherwise the retry menu opens.
									if (GetEnableCharaNum(false) <= 0)
									{
										SoundManager.PauseBGM(true, 2.0f);

										if (GetBattleType() == BTL_TYPE.DUNGEON)
										{
											PlayDataManager.DungeonStatus.DungeonResult.GameOverCnt += 1;
										}

										// 戦闘結果のフェイズ更新
										GDSQuestConfig.UpdateData[]  updateAIList = GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.BTL_LOSE, m_encountID);
										
										if (!IsEventBattle()) {
											SaveData.EnableFlush();		// セーブ許可
										}

										uint cmdRunNum = 0;
										foreach(GDSQuestConfig.UpdateData data in updateAIList) {
											cmdRunNum += data.run_cmd_num;
										}

										// 演出実行中であれば
										if (cmdRunNum > 0)
										{
											StartCoroutine(ForceEnd(BattleResult.FORCE_LOSE));
										}
										else
										{
											StartRetryMenu();
										}
									}
								}
							}
						}
						break;

					case EVENT_TYPE.ESCAPE:
						{
							// Escape is ignored once no active enemies remain.
							if (GetActiveCharaNum(false) <= 0)
							{
								// 敵らがいない
								break;
							}

							// Escaping ends any running combo and attack fever tasks, adds the
							// escape task, freezes time updates and commands, and records ESCAPE
							// as the battle result.
							m_isPlayingEscape = true;

							if (m_btlTaskCombo != null)
							{
								m_btlTaskCombo.IsEnd = true;
								m_btlTaskCombo = null;
								m_isPlayingCombo = false;
							}
							
							if (m_btlTaskAttackFever != null)
							{
								m_btlTaskAttackFever.IsEnd = true;
								m_btlTaskAttackFever = null;
							}

							// 逃げるタスク追加			
							BattleTask task = new BattleTaskEscape();			
							BattleTask.AddTask(task);


							m_enableUpdateTime = false;
							SetEnableCommand(false);

							GDDPlayerData playerData = PlayDataManager.PlayerData;
							playerData.BattleResult = BattleResult.ESCAPE;

							// 逃げた場合は進んだ事にならないので、１つ戻す
							if (GetBattleType() == BTL_TYPE.DUNGEON)
							{
								if (IsEnableEscape() == true)
								{
									DungeonState dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState; 
									
									if (dungeonState != null)
									{
										dungeonState.CurrentCourse.RevertPrevPoint();
									}

									// In a dungeon where escape is allowed, the course steps back
									// one point and the stored encounter seed is written back.
									playerData.BattleEncountSeed = m_battle_encount_seed;
								}
							}
						}
						break;

					case EVENT_TYPE.STATUS_EFF:			// ステータス変更
						{
							BattleCharaData btlStEffTarget = GetBattleData(ev.targetId);
							BattleChara btlStEffTargetChara = GetBattleChara(ev.targetId);
							// Rebuilds the 64-bit status flag that AddEventStatusEffect split into
							// two halves. For example, param0 5 and param1 0x200 give
							// 0x0000000500000200.
							ulong steff = (ulong)ev.param0 << 32 | ev.param1;
							// Bit 0 of charaId carries AddEventStatusEffect's end flag: 1 clears
							// the effect, 0 applies it.
							bool isClear = ((ev.charaId & 1) != 0);

							//キャラがすでにやられている場合は無視
							if (btlStEffTargetChara.GetFlagStatus() == BattleChara.FLAG.DEATH)
							{
								break;
							}

							// Nothing changes when the target is already dead.
							if (isClear == false)			// 付与
							{
								// Only one timer exists per target and flag. A repeated apply
								// calls Reset(0.0f) on the found timer instead of adding a second
								// one.
								BattleTimeEvent stepRateEvent = m_timeEventManager.Find(ev.targetId, (BattleCharaDataBase.STEFF)steff);

								if (stepRateEvent == null)
								{
									// 持続時間イベント
									BattleTimeEvent.TimeAction addRateAction = null;

									// 時間
									float time = 0.0f;

									BattleCharaData btlData = GetBattleData(ev.targetId);

									// 時間
									BattleCharaDataBase.SteffInfo steff_info = btlStEffTarget.GetSteffInfo(steff);

									// The duration comes from the stored status info when its
									// limit is positive; otherwise it stays 0 unless a branch
									// below sets it.
									if (steff_info != null && steff_info.timeLimit > 0.0f)
									{
										time = steff_info.timeLimit;
									}

									// 毒の継続ダメージ処理
									if ((steff & (ulong)BattleCharaDataBase.STEFF.POISON) > 0)
									{
										// Poison deals one tick each time the elapsed time passes
										// a whole second. For example, prev_time 2.98 and time_cnt
										// 3.01 give 3 > 2.98, so it ticks; the next frame, with
										// prev_time 3.01 and time_cnt 3.03, does not. Each tick
										// uses its own temporary RunCmdInfo, which is deleted
										// after the hit.
										addRateAction = delegate (int id, float time_cnt, float time_limit, float prev_time)
										{
											// 1秒単位で処理をする
											int int_time_cnt = (int)(time_cnt);

											// 整数秒をまたいだ場合
											if(int_time_cnt <= time_cnt && int_time_cnt > prev_time)
											{
												if (btlData.isDeath == false)
												{
													GDSBtlCmd.Data cmdData = SearchBtlCmdData(DEF_BTL_CMD_DEF.SYSTEM_POISON_DAMAGE);
													RunCmdInfo runCmdInfo = CreateRunCmdInfo(GetBattleChara(ev.targetId), ev.targetId, cmdData);
													PlayHit(ev.targetId, ev.targetId, runCmdInfo);

													SoundManager.Play(SND_TYP.SE, 40512, 1.0f);

													DeleteRunCmdInfo(runCmdInfo);
												}
											}
										};
									}
									else if((steff & 0x1E00ul) > 0 || (steff & 0x1E000ul) > 0)
									{
										// キャストした時のステフがかかっている限り持続出来るようにする
										bool isBuff = ((steff & 0x1E00ul) != 0);
										// The first mask test decides isBuff. The slot count is
										// the first of four flags starting at ST_ATK_UP or
										// ST_ATK_DOWN that is set; if none is set, count ends at
										// 4.
										ulong addRateFlag = (isBuff) ? (ulong)BattleCharaDataBase.STEFF.ST_ATK_UP : (ulong)BattleCharaDataBase.STEFF.ST_ATK_DOWN;
										int count = 0;

										// バフ、デバフ2分割でも４つ目までしか対応しない
										for(count = 0; count < 4; count ++)
										{
											// For example, a buff whose steff holds ST_ATK_UP
											// shifted left by 2 stops with count 2.
											if((steff & (addRateFlag << count)) > 0)
											{
												// この辺りで検索出来た
												break;
											}
										}

										// 時間をキャストしたバフ、デバフに合わせる
										time = btlStEffTarget.GetReserveStsRateLimitTime(count, isBuff);

										// 予約時の強化倍率を設定
										btlStEffTarget.SetNowStsRateForReserve(count, isBuff);
									}
									else if((steff & 0xF00000000ul) > 0)
									{
										// ステップ計算(ステフの情報通り)

										// バフ、デバフ2分割でも４つ目までしか対応しない
										int count = 0;
										for(count = 0; count < 4; count ++)
										{
											// The step group finds its slot the same way, starting
											// from ST_ATK_STEP_UP. The captured count is later
											// used by the per-frame delegate.
											if((steff & ((ulong)BattleCharaDataBase.STEFF.ST_ATK_STEP_UP << count)) > 0)
											{
												// この辺りで検索出来た
												break;
											}
										}

										// 持続時間
										time = btlStEffTarget.GetNowStsStepTime(count);

										// While the target lives, each frame raises the step rate
										// for the slot and sends the flags to the enemy status
										// menu with the rate minus one.
										addRateAction = delegate (int id, float time_cnt, float time_limit, float prev_time)
										{
											// ターゲットを取得
											BattleCharaData chara_data = GetBattleData((byte)id);

											if (chara_data.isDeath == false)
											{
												// ステップ増加
												chara_data.AddNowStsStepRate(count, time_cnt);

												// ステフメニュー更新用ステフ倍率代入
												uint rate = (uint)chara_data.GetNowStsStepRate(count);

												m_menuEnemyStatus.SetEnemySteffFlgVersion((uint)GetCharaIndex((byte)id), chara_data.SteffFlag, rate - 1);
											}
									
										};
									}
									else if((steff & 0x78000000000ul) > 0)
									{
										// バフデバフリセット時のトリックロックを解除
										m_menuBattleIcon.ForceMedalReflesh(false);
									}

									// When the timer expires, the end callback queues a clear
									// event for the same target and flag. That event then runs the
									// clear branch below on a later pass.
									stepRateEvent = new BattleTimeEvent(time, ev.targetId, BattleTimeEvent.EVENT_TYPE.STEFF, delegate (int id)
									{
										AddEventStatusEffect(ev.targetId, true, (BattleCharaDataBase.STEFF)steff);
									}, addRateAction, 0.0f, (BattleCharaDataBase.STEFF)steff);
						
									m_timeEventManager.AddEvent(stepRateEvent);
								}
								else
								{
									// すでに時間がある
									// 時間を更新して、何もしない
									stepRateEvent.Reset(0.0f);
								}
							}
							else					// 解除
							{
								// 効果時間を0にして時間解除
								m_timeEventManager.RemoveCharaEvent(ev.targetId, (BattleCharaDataBase.STEFF)steff);

								// ステップ計算は解除
								if((steff & 0xF00000000ul) > 0)
								{
									// ステップ計算
									// バフ、デバフ2分割でも４つ目までしか対応しない
									int count = 0;
									// Clearing removes the timer first. Only the first matching
									// group is then reset, and the order tested is step, buff or
									// debuff, next-action-time, then poison. After that the stored
									// info is removed and the flag bits are cleared from
									// SteffFlag.
									for(count = 0; count < 4; count ++)
									{
										if((steff & ((ulong)BattleCharaDataBase.STEFF.ST_ATK_STEP_UP << count)) > 0)
										{
											// この辺りで検索出来た
											break;
										}
									}

									// ステップ解除
									btlStEffTarget.ClearStsStepRate(count);
								}
								else if((steff & 0x1E00ul) > 0 || (steff & 0x1E000ul) > 0)
								{
									// バフデバフに乗っかっているリザーブを解除
									bool isBuff = ((steff & 0x1E00ul) != 0);
									// The reserve rate on the found buff or debuff slot is zeroed,
									// and the current rate is recomputed from it.
									ulong addRateFlag = (isBuff) ? (ulong)BattleCharaDataBase.STEFF.ST_ATK_UP : (ulong)BattleCharaDataBase.STEFF.ST_ATK_DOWN;
									int count = 0;

									// バフ、デバフ2分割でも４つ目までしか対応しない
									for(count = 0; count < 4; count ++)
									{
										if((steff & (addRateFlag << count)) > 0)
										{
											// この辺りで検索出来た
											break;
										}
									}

									// リザーブの倍率を解除
									btlStEffTarget.SetReserveStsRate(count, isBuff, (byte)0, 0.0f);

									// 予約時の強化倍率を設定
									btlStEffTarget.SetNowStsRateForReserve(count, isBuff);
								}
								else if((steff & (ulong)BattleCharaDataBase.STEFF.NEXT_ACT_TIME_UP) > 0)
								{
									// 行動増加倍率リセット
									btlStEffTarget.ClearActTimeRate();
								}
								else if((steff & (ulong)BattleCharaDataBase.STEFF.POISON) > 0)
								{
									// 毒ステフを解除する時は、倍率もリセット
									btlStEffTarget.SteffPoisonApplyRate = -1.0f;
								}

								// ステフ設定リストから削除
								btlStEffTarget.RemoveSteffInfo(steff);

								// フラグを戻す
								btlStEffTarget.SteffFlag &= ~steff;
							}

							// Whether it applied or cleared, the target's current SteffFlag is
							// pushed to the player or enemy status menu.
							if (IsEnemy(ev.targetId) == false)
							{
								m_menuPlayerStatus.SetSteffFlg(GetCharaIndex(ev.targetId), btlStEffTarget.SteffFlag);
							}
							else
							{
								m_menuEnemyStatus.UpdateEnemySteffFlg((uint)GetCharaIndex(ev.targetId), btlStEffTarget.SteffFlag, 0);
							}
						}
						break;

					case EVENT_TYPE.TIME_OVER:	// タイムオーバー
						{
							// Time over does nothing once either side is wiped out.
							if (GetActiveCharaNum(true) <= 0 || GetActiveCharaNum(false) <= 0)
							{
								// プレイヤー全滅
								// 敵全滅
								// どちらでも何もしない
								break;
							}

							// 動作停止
							SetEnableMove(false);
							SetEnableCommand(false);

							// グランドボス戦で、最終フェーズより前の場合は次のフェーズへ
							if (IsGrandBossBattle() && GetGrandBossPhase() < GetGrandBossPhaseMaxNum() - 1)
							{
								// In a grand boss battle, time over moves on to the next phase,
								// except in the last one. For example, with 3 phases, phases 0 and
								// 1 advance and phase 2 counts as a loss.
								ChangeGrandBossPhase();
							}
							else
							{
								// If the loss phase update runs quest commands in an event battle,
								// the battle is force-ended as a loss and the retry menus below
								// are skipped.
								GDSQuestConfig.UpdateData[] updateAIList = GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.BTL_LOSE, m_encountID);
								if (IsEventBattle())
								{
									// 「機会0(試練0)」(負けてもOK)にして、フラグ立つか見てみる
									uint cmdRunNum = 0;

									foreach (GDSQuestConfig.UpdateData data in updateAIList)
									{
										cmdRunNum += data.run_cmd_num;
									}

									// フラグ立ったら抜ける
									if (cmdRunNum > 0)
									{
										StartCoroutine(ForceEnd(BattleResult.FORCE_LOSE));
										break;
									}
								}

								// 死亡ゲームオーバー
								if (m_enemyType == ENEMY_TYPE.BOSS || m_enemyType == ENEMY_TYPE.ZAKOBOSS)
								{
									// Against a boss, the menu's callback always records LOSE and
									// returns to town, whatever _retry is.
									m_menuBattleIcon.ShowRetryMenu((bool _retry) =>
									{
										GDDPlayerData playerData	= PlayDataManager.PlayerData;
										playerData.BattleResult		= BattleResult.LOSE;
										SoundManager.StopBGM();
										StartCoroutine(DeadEndReturnTown());
									}, true, false);

									// 戦闘フィクスは、中断出来ない
								}
								else
								{
									// Against other enemies, the callback runs the escape steps,
									// including the dungeon step-back. Unlike the ESCAPE event, it
									// does not end an attack fever task.
									m_isPlayingEscape = true;
									m_menuBattleIcon.ShowRetryMenu((bool _retry) =>
									{
										if (m_btlTaskCombo != null)
										{
											m_btlTaskCombo.IsEnd = true;
											m_btlTaskCombo = null;
											m_isPlayingCombo = false;
										}

										// 逃げるタスク追加			
										BattleTask task = new BattleTaskEscape();			
										BattleTask.AddTask(task);

										m_enableUpdateTime = false;
										SetEnableCommand(false);

										GDDPlayerData playerData = PlayDataManager.PlayerData;
										playerData.BattleResult = BattleResult.ESCAPE;

										// 逃げた場合は進んだ事にならないので、１つ戻す
										if (GetBattleType() == BTL_TYPE.DUNGEON)
										{
											if (IsEnableEscape() == true)
											{
												DungeonState dungeonState = PlayDataManager.DungeonStatus.CurrentDungeonState;

												if (dungeonState != null)
												{
													dungeonState.CurrentCourse.RevertPrevPoint();
												}

												playerData.BattleEncountSeed = m_battle_encount_seed;
											}
										}
									}, true, false);
								}
							}
						}
						break;

					case EVENT_TYPE.CHARA_CHANGE:   // 操作キャラ変更
						{
							if (GetActiveCharaNum(true) > 0)
							{
								// The coroutine receives the character in control when the change
								// is handled, not when it was queued.
								StartCoroutine(CoroutineCharaChange(m_currentCharaId, ev.force));
							}
						}
						break;

					case EVENT_TYPE.DROP_FEVER:		// ドロップフィーバー
						{
							// DROP_FEVER toggles: the first event starts the task, and the next
							// one, while m_btlTaskDropFever is set, drops the reference and clears
							// the saved roulette state.
							if (m_btlTaskDropFever == null)
							{
								// 通常と高級で抽選テーラーを変える
								BattleManager.SetupParam.ENC_ROULETTE_INFO.RouletteInfo roulette_info = s_setupParam.encount_roulette.normal;

								// With a cookie in use, the cookie table is chosen unless fairy
								// medal pop is enabled and the fairy roulette count is at most 1.
								// In that case the normal table stays.
								if(m_btlResultInfo.is_use_cookie)
								{
									// 通常パターンの方でも場合分けを行います
									if(!m_menuBattleIcon.EnableFairyMedalPop || GetFairyRouletteCount() > 1)
									{
										roulette_info = s_setupParam.encount_roulette.cookie;
									}
									else
									{
										roulette_info = s_setupParam.encount_roulette.normal;
									}
								}

								int[][] drop_fever_roulette = null;

								if (roulette_info.drop_fever != null)
								{
									// The jagged drop table is copied element by element, so the
									// task gets arrays separate from s_setupParam. A null table is
									// passed on as null.
									drop_fever_roulette = new int[roulette_info.drop_fever.Length][];

									for (int source_cnt = 0; source_cnt < roulette_info.drop_fever.Length; source_cnt++)
									{
										drop_fever_roulette[source_cnt] = new int[roulette_info.drop_fever[source_cnt].Length];

										for (int target_cnt = 0; target_cnt < drop_fever_roulette[source_cnt].Length; target_cnt++)
										{
											drop_fever_roulette[source_cnt][target_cnt] = roulette_info.drop_fever[source_cnt][target_cnt];
										}
									}
								}

								// charaId is the player and targetId the enemy, as given to
								// AddEventDropFever. The enemy's level and drop list feed the
								// task.
								m_btlTaskDropFever = new BattleTaskDropFever(GetBattleChara(ev.charaId), GetBattleChara(ev.targetId), m_btlCamera.GetComponentInChildren<Camera>(), m_menuDropFever, m_menuEnemyStatus, m_menuBattleIcon, GetBattleData(ev.targetId).Lv, GetBattleData(ev.targetId).m_baseStatus.DropItemList, drop_fever_roulette);
								BattleTask.AddTask(m_btlTaskDropFever);

								SoundManager.Play(SND_TYP.SE, SE_DROP_FEVER_HIT, 1.0f);
							}
							else
							{
								m_btlTaskDropFever = null;
								SetRouletteState(SaveRouletteType.NONE);
							}
						}
						break;

					case EVENT_TYPE.FAIRY_ROULETTE:	// 妖精ルーレット
						{
							// 妖精ルーレットする時は、カウントを進めない
							ClearAllNoActSteff();

							// Both start and end clear every NO_ACT effect. param0 0 marks the
							// start, which locks move and command.
							if (ev.param0 == 0)
							{
								SetEnableMove(false);
								SetEnableCommand(false);
								m_isPlayingFairyRoulette = true;
							}
							else
							{
								// イベント戦ドロップ、リスクの場合は操作を進ませない
								if (ev.param1 != (uint)RouletteType.EVENT && ev.param1 != (uint)RouletteType.RISK)
								{
									// When the roulette ends, its type is in param1. Types other
									// than EVENT and RISK call SetAutoEnableMoveAndCommand(true);
									// EVENT and RISK keep controls locked.
									SetAutoEnableMoveAndCommand(true);
								}
								else
								{
									// まだ操作できないように
									SetEnableCommand(false);
									SetEnableMove(false);
								}

								m_isPlayingFairyRoulette = false;
							}
						}
						break;

					case EVENT_TYPE.ATTACK_FEVER:	// アタックフィーバー
						{
							// param0 0 starts a new attack fever task; any other value ends the
							// current one, if there is one.
							if (ev.param0 == 0)
							{
								m_btlTaskAttackFever = new BattleTaskAttackFever(m_menuPlayerStatus.gameObject, m_menuBattleIcon);
								BattleTask.AddTask(m_btlTaskAttackFever);
							}
							else
							{
								if (m_btlTaskAttackFever != null)
								{
									m_btlTaskAttackFever.IsEnd = true;
									m_btlTaskAttackFever = null;
								}
							}
						}
						break;

					case EVENT_TYPE.COMBO:	// コンボ
						{
							// AddEventCombo always queues forced, so combo events go to the front
							// of m_eventList. Starting a combo clears NO_ACT effects.
							if (ev.param0 == 0)		// コンボスタート
							{
								m_isPlayingCombo = true;
								// コンボバトルする時は、カウントを進めない
								ClearAllNoActSteff();

								m_btlTaskCombo = new BattleTaskCombo(m_menuPlayerStatus.gameObject, m_menuBattleIcon);
								BattleTask.AddTask(m_btlTaskCombo);
							}
							else
							{
								if (m_btlTaskCombo != null)
								{
									m_btlTaskCombo.IsEnd = true;
									m_btlTaskCombo = null;
								}

								m_isPlayingCombo = false;
							}
						}
						break;
				}
			}
		}

		// 発動したイベントは削除
		m_eventList.Clear();
	}

	//==========================================================
	// キャラチェンジ処理のコルーチン
	//==========================================================
	
	private IEnumerator CoroutineCharaChange(byte _currentId, bool _force)
	{
		// Waits until the given character has finished acting, then hands control to the next
		// player character. The wait ends early if the character is hidden, deleted, or all
		// players are gone.
		byte charaId = _currentId;
		BattleChara btlChara = GetBattleChara(charaId);
		BattleCharaData btlData = GetBattleData(charaId);

		// 現在行動中のキャラがいれば、停止を待つ
		if (btlChara != null && btlData != null)
		{
			// Sampled before the wait; only a character that was acting at the start gets the
			// extra 0.5 seconds after its action ends.
			bool bNowAction = btlChara.IsReserveAction(true);

			// アクション中
			while (true)
			{
				if (btlChara.gameObject.activeInHierarchy == false)
				{
					// 非アクティブになっている
					break;
				}

				if (btlData.isDelete == true)
				{
					// 削除中
					break;
				}

				if (GetActiveCharaNum(true) <= 0)
				{
					// 全滅
					break;
				}

				// The wait also keeps going while control has already moved to someone else, so it
				// ends through the checks above.
				if (m_currentCharaId == charaId && btlChara.IsReserveAction(true) == false)
				{
					// 行動終了
					break;
				}

				yield return null;
			}

			if (bNowAction == true)
			{
				// 少しだけ待つ
				yield return new WaitForSeconds(0.5f);
			}
		}

		// The next character is found from the one passed in, not from whoever is current now.
		// Control moves only when that is a different character.
		if (GetActiveCharaNum(true) > 0)
		{
			// ガードブレイカーはのフラグは次に変わる
			byte nextCharaId = GetNextCharaId(charaId, true);
			// Guard breaker and stealer flags reset on the outgoing character at each change, so
			// they only last for that character's turn.
			btlData.isGuardBreaker = false;
			btlData.isStealer = false;

			// 次のプレイヤーを操れるように
			if (nextCharaId != m_currentCharaId)
			{
				ChangeNextChara(nextCharaId);
			}
		}
	}

	/// <summary>
	/// Builds an EVENT and queues it. A forced event goes to the front of its list and any other to
	/// the back. The return value is that list's count after the insert, not an event id.
	/// </summary>
	private uint AddEvent(EVENT_TYPE _type, byte _charaId, byte _targetId, uint _param0, uint _param1, bool _force = false)
	{
		EVENT ev = new EVENT();
		ev.type = (byte)_type;
		ev.charaId = _charaId;
		ev.targetId = _targetId;
		ev.param0 = _param0;
		ev.param1 = _param1;

		// Everything goes to m_eventList except player-side CMD and CHARA_CHANGE, which are
		// reserved and released by UpdateEvent.
		LinkedList<EVENT> evtList = m_eventList;

		if (IsEnemy(_charaId) == false)
		{

			// PC/NPCのイベントはTIME_EVENT外で処理する
			if (_type == EVENT_TYPE.CMD || _type == EVENT_TYPE.CHARA_CHANGE)
			{
				evtList = ReserveEventList;

				if (_type == EVENT_TYPE.CHARA_CHANGE)
				{
					if (ev.force == false)
					{
						// キャラチェンジイベントの場合
						byte nextCharaId = m_nextCharaId;
						// A queued character change moves m_nextCharaId on from its current value,
						// using GetNextCharaId with false.
						m_nextCharaId = GetNextCharaId(nextCharaId, false);
					}
				}
			}
		}

		if (_force == true)
		{
			ev.force = true;

			evtList.AddFirst(ev);
		}
		else
		{
			evtList.AddLast(ev);
		}

		return (uint)evtList.Count;
	}

	/// <summary>
	/// The command id travels in param0, which the CMD handler looks up with SearchBtlCmdData.
	/// </summary>
	public static uint AddEventCommand(byte _charaId, uint _cmdId, byte _targetId = 0, bool _force = false)
	{
		return m_this.AddEvent(EVENT_TYPE.CMD, _charaId, _targetId, _cmdId, 0, _force);
	}

	/// <summary>
	/// param0 carries the RunCmdInfo handle, and param1 is 1 when _effect is set, which sends the
	/// hit to PlayHit.
	/// </summary>
	public static uint AddEventHit(byte _charaId, byte _targetId = 0, uint _hdlCmdInfo = 0, bool _effect = false)
	{
		return m_this.AddEvent(EVENT_TYPE.HIT, _charaId, _targetId, _hdlCmdInfo, (uint)(_effect == true ? 1 : 0));
	}
	/// <summary>
	/// The CHARA_DEATH handler ignores a character whose object is already inactive.
	/// </summary>
	public static uint AddEventCharaDeath(byte _charaId)
	{
		return m_this.AddEvent(EVENT_TYPE.CHARA_DEATH, _charaId, 0, 0, 0);
	}

	public void AddEventEscape()
	{
		// Escape is queued only while player characters are active, and under the character
		// currently in control.
		if (GetActiveCharaNum(true) > 0)
		{
			AddEvent(EVENT_TYPE.ESCAPE, m_currentCharaId, 0, 0, 0);
		}
	}

	/// <summary>
	/// A change carries charaId 0. It is reserved, and forced changes bypass the reserve hold
	/// checks.
	/// </summary>
	public static uint AddEventCharaChange(bool _force = false)
	{
		return m_this.AddEvent(EVENT_TYPE.CHARA_CHANGE, 0, 0, 0, 0, _force);
	}

	/// <summary>
	/// param0 is 1 for the end event, and param1 carries the roulette type read when the roulette
	/// ends.
	/// </summary>
	public static uint AddEventFairyRoulette(bool _bEnd, int _type = 0)
	{
		return m_this.AddEvent(EVENT_TYPE.FAIRY_ROULETTE, 0, 0, (uint)(_bEnd == true ? 1 : 0), (uint)_type);
	}
	
	/// <summary>
	/// The player goes in as charaId and the enemy as targetId; the DROP_FEVER handler reads both
	/// as characters.
	/// </summary>
	public static uint AddEventDropFever(byte _palyerId, byte _enemyId)
	{
		return m_this.AddEvent(EVENT_TYPE.DROP_FEVER, _palyerId, _enemyId, 0, 0);
	}

	/// <summary>
	/// param0 0 starts the attack fever and 1 ends it.
	/// </summary>
	public static uint AddEventAttackFever(bool _bEnd)
	{
		return m_this.AddEvent(EVENT_TYPE.ATTACK_FEVER, 0, 0, (uint)(_bEnd == true ? 1 : 0), 0);
	}

	/// <summary>
	/// Time over is resolved by the TIME_OVER handler, which skips it if either side is already
	/// wiped out.
	/// </summary>
	public static uint AddEventTimeOver()
	{
		return m_this.AddEvent(EVENT_TYPE.TIME_OVER, 0, 0, 0, 0);
	}

	public static uint AddEventStatusEffect(byte _targetCharaIdx, bool _bEnd, BattleCharaDataBase.STEFF _steff)
	{
		// The 64-bit flag is split into its high half in param0 and its low half in param1, with
		// the end flag in charaId. The STATUS_EFF handler joins them back together.
		uint param0 = (uint)((ulong)_steff >> 32);

		return m_this.AddEvent(EVENT_TYPE.STATUS_EFF, (byte)(_bEnd == true ? 1 : 0), _targetCharaIdx, param0, (uint)_steff);
	}

	/// <summary>
	/// Combo events are always forced, so both start and end jump to the front of m_eventList.
	/// </summary>
	public static uint AddEventCombo(bool _bEnd)
	{
		return m_this.AddEvent(EVENT_TYPE.COMBO, 0, 0, (uint)(_bEnd == true ? 1 : 0), 0, true);
	}

	public static void PlayFootSE(BattleChara _chara, CharaMotEvent.FOOT_TYPE _type)
	{
		// A footstep can arrive when no battle instance exists; it is then ignored.
		if (m_this == null)
		{
			return;
		}

		// Characters at least 3.0 tall use the second footstep sound and others the first. For
		// example, a height of 2.9 picks m_seFootId[0].
		int seId = ((_chara.charaHeight >= 3.0f) == true) ? m_this.m_seFootId[1] : m_this.m_seFootId[0];	// 足音SEを区別
		// An id of 0 or below plays nothing. A played sound is placed at the character's position.
		if (seId > 0)
		{
			SoundData seData = SoundManager.Play(SND_TYP.SE, seId, 1.0f);
			if (seData != null)
			{
				seData.SetPos(_chara.transform.position);
			}
		}
	}
}
