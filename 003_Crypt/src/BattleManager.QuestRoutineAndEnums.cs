/*
 * Runs the quest-phase update as a hand-written coroutine, and declares the enums and constants
 * the battle code shares. The routine asks UpdateQuestPhase which quests need a fresh status and
 * fetches those through a NetTask. It then reapplies phase updates locally and re-enables save
 * flushing. Unless m_endQuestNetwork is already set, it waits for QuestUtil.RequestUpdate before
 * invoking the end callback. All of its work goes through the static BattleManager.m_this
 * instance, and m_endQuestNetwork on that instance decides whether the closing server request is
 * made.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public partial class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Yields null whenever it has to wait, so a caller stepping it once per frame keeps polling
    /// the status task and the request callback.
    /// </summary>
    private sealed class QuestPhaseUpdateRoutine : IEnumerator, IDisposable, IEnumerator<object>
    {
        internal bool m_isPhaseUpdated;
        internal uint[] m_updateQuestIds;
        internal List<uint> m_activeQuestIds;
        internal int m_taskId;
        internal bool m_isRequestDone;
        internal System.Action m_endCallback;
        /// <summary>
        /// 0 means not started, 1 means polling the status task, 2 means waiting for
        /// OnRequestUpdate, and -1 means running or finished; MoveNext clears it to -1 first, so a
        /// step that sets no new state ends the routine.
        /// </summary>
        internal int m_state;
        internal object m_current;
        internal System.Action m_initialEndCallback;

        object IEnumerator<object>.Current
        {
            [DebuggerHidden]
            get
            {
                return this.m_current;
            }
        }

        object IEnumerator.Current
        {
            [DebuggerHidden]
            get
            {
                return this.m_current;
            }
        }

        public bool MoveNext()
        {
            int state = this.m_state;
            this.m_state = -1;
            // Each helper either sets m_state and returns true to yield, or falls straight into
            // the next helper, so one MoveNext can run several stages when nothing has to wait.
            switch (state)
            {
                case 0:
                    if (this.BeginPhaseUpdate())
                    {
                        return this.WaitQuestStatus();
                    }
                    return this.EndPhaseUpdate();
                case 1:
                    return this.WaitQuestStatus();
                case 2:
                    return this.WaitRequestUpdate();
                default:
                    return false;
            }
        }

        // Returns true when the quest status has to be fetched from the server.
        private bool BeginPhaseUpdate()
        {
            this.m_isPhaseUpdated = false;
            // The pass with true returns the ids whose status must be refreshed; m_isPhaseUpdated
            // is passed by ref so that pass can set it.
            this.m_updateQuestIds = BattleManager.m_this.UpdateQuestPhase(true, ref this.m_isPhaseUpdated, 0u);
            if (this.m_updateQuestIds.Length <= 0)
            {
                // With nothing to fetch, a pass with false applies the phase locally; if it
                // reports no update, marking the quest network as ended makes EndPhaseUpdate skip
                // RequestUpdate.
                bool isUpdated = false;
                BattleManager.m_this.UpdateQuestPhase(false, ref isUpdated, 0u);
                if (!isUpdated)
                {
                    BattleManager.m_this.m_endQuestNetwork = true;
                }
                return false;
            }
            // The active quest ids are snapshotted before the fetch, skipping null slots;
            // WaitQuestStatus later removes the fetched ids, so only the unfetched ones remain.
            this.m_activeQuestIds = new List<uint>();
            GDDQuestStatus.ActiveStatus[] activeList = PlayDataManager.QuestStatus.ActiveStatusList;
            for (int i = 0; i < activeList.Length; i++)
            {
                GDDQuestStatus.ActiveStatus status = activeList[i];
                if (status != null)
                {
                    this.m_activeQuestIds.Add(status.quest_id);
                }
            }
            Net.ActionTask task = new Net.ActionTask();
            NetTaskData.SetTaskQuestStatus_GetField(task, this.m_updateQuestIds, true);
            this.m_taskId = NetTask.Regist(task, null, false, 0u);
            return true;
        }

        private bool WaitQuestStatus()
        {
            if (!NetTask.IsDone(this.m_taskId))
            {
                this.m_current = null;
                this.m_state = 1;
                return true;
            }
            // A fetched quest advances its phase only if its refreshed status reports every
            // current key purpose cleared, and either way it leaves the snapshot; for example,
            // fetched {5} and active {5, 7} leave 7 for the next loop.
            foreach (uint questId in this.m_updateQuestIds)
            {
                GDDQuestStatus.ActiveStatus status = PlayDataManager.QuestStatus.SearchActiveStatus(questId);
                if (status != null && status.IsClearCurKeyPurposeAll)
                {
                    bool isUpdated = false;
                    BattleManager.m_this.UpdateQuestPhase(false, ref isUpdated, questId);
                }
                this.m_activeQuestIds.Remove(questId);
            }
            // Quests that were active but not fetched are each re-evaluated against the local
            // status.
            foreach (uint questId in this.m_activeQuestIds)
            {
                bool isUpdated = false;
                BattleManager.m_this.UpdateQuestPhase(false, ref isUpdated, questId);
            }
            this.m_isPhaseUpdated = true;
            return this.EndPhaseUpdate();
        }

        private bool EndPhaseUpdate()
        {
            // Flushing is re-enabled on both paths here, including when no fetch happened.
            SaveData.EnableFlush();
            if (!BattleManager.m_this.m_endQuestNetwork)
            {
                this.m_isRequestDone = false;
                // m_isRequestDone is cleared before the request starts, so WaitRequestUpdate waits
                // for this request's callback.
                BattleManager.m_this.StartCoroutine(QuestUtil.RequestUpdate(new System.Action<bool>(this.OnRequestUpdate), false));
                return this.WaitRequestUpdate();
            }
            return this.Finish();
        }

        private bool WaitRequestUpdate()
        {
            if (!this.m_isRequestDone)
            {
                this.m_current = null;
                this.m_state = 2;
                return true;
            }
            return this.Finish();
        }

        private bool Finish()
        {
            if (this.m_endCallback != null)
            {
                this.m_endCallback();
            }
            // This is set after the callback, so any later MoveNext returns false at once.
            this.m_state = -1;
            return false;
        }

        [DebuggerHidden]
        public void Dispose()
        {
            // This only jumps to the finished state; nothing here cancels a registered net task or
            // a started request.
            this.m_state = -1;
        }

        [DebuggerHidden]
        public void Reset()
        {
            throw new NotSupportedException();
        }

        internal void OnRequestUpdate(bool _success)
        {
            // The network is marked ended on both outcomes. On failure m_isRequestDone stays
            // false, so the routine keeps yielding in state 2 while the game returns to the title.
            BattleManager.m_this.m_endQuestNetwork = true;
            if (_success)
            {
                this.m_isRequestDone = true;
                return;
            }
            BattleManager.m_this.StartCoroutine(MenuGameDataUtil.ReturnToTitle());
        }
    }

    private enum BOSS_HP_STATE
    {
        HEALTH,
        INJURY,
        PINCH
    }

    public enum BTL_ATTR
    {
        NONE,
        GOLD_ROUTE,
        LIMITED_BTL,
        HIGH_LVBOSS = 4
    }

    public enum BTL_TYPE
    {
        NORMAL,
        DUNGEON
    }

    public enum BattleResult
    {
        NONE,
        WIN,
        ESCAPE,
        LOSE,
        FORCE_LOSE,
        FORCE_END
    }

    public enum CHARA_ID
    {
        INDEX_MASK = 3,
        ENEMY_FLAG = 16
    }

    public enum ENEMY_TYPE
    {
        DEFAULT,
        ZAKO,
        ZAKOBOSS,
        BOSS,
        AUTO
    }

    public enum EVENT_TYPE
    {
        NONE,
        CMD,
        HIT,
        CHARA_DEATH,
        ESCAPE,
        CHARA_CHANGE,
        DROP_FEVER,
        FAIRY_ROULETTE,
        ATTACK_FEVER,
        TIME_OVER,
        STATUS_EFF,
        COMBO,
        NUM
    }

    public enum EffHitElement
    {
        Fire,
        Ice,
        Thunder,
        Wind,
        Water,
        Poison,
        Sleep,
        Paralysis,
        Confusion,
        Dark,
        StatusUp,
        StatusDown,
        PerfectGuard,
        ReflectAtkClear,
        ReflectMagClear,
        Num
    }

    /// <summary>
    /// These are int copies of NUM; TOTAL 6 is PARTY 3 plus ENEMY 3.
    /// </summary>
    public const int BTL_MEMBER_NUM = (int)NUM.PARTY;
    public const int BTL_ENEMY_NUM = (int)NUM.ENEMY;
    public const int BTL_ALL_NUM = (int)NUM.TOTAL;

    public enum NUM
    {
        PARTY = 3,
        ENEMY = 3,
        TOTAL = 6,
        END_REQUEST = 2
    }

    private struct PurposeList
    {
        public int now_index;
        public GDSQuestConfig.PurposeProgress[] progressList;
    }

    public enum ResultBonusType
    {
        Normal,
        GoldRouteBonus = 1,
        LuckyMonsterBonus = 2,
        GoldBonus = 3,
        DevilCoinBonus = 4,
        BoostMushroomBonus = 8,
        ExpBonus = 15
    }

    /// <summary>
    /// 妖精ルーレットの種類(AddEventFairyRoulette の _type). イベント戦ドロップとリスクは結果の後も操作を進ませない.
    /// </summary>
    public enum RouletteType
    {
        NORMAL,
        EVENT,
        RISK
    }

    /// <summary>
    /// メダルから出す予約済みのコマンド.
    /// </summary>
    public enum ReservedCommandId : uint
    {
        Okosama = DEF_BTL_CMD_DEF.PLAYER_ATTACK,            // 通常攻撃
        Tume = DEF_BTL_CMD_DEF.SKILL_RED_GUARD_BREAK,       // 赤ガード(精神統一)を破る
        GuardBreakOkosama = DEF_BTL_CMD_DEF.ATTACK_FEVER    // アタックフィーバー
    }

    public enum SaveRouletteType
    {
        NONE,
        THROW_MONEY,
        STEAL,
        DROP_FEVER,
        PLAY_ROULETTE
    }
}
