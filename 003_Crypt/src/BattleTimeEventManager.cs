/*
 * Provides per-character timers for battle. A BattleTimeEvent counts elapsed time toward a limit
 * and calls an optional per-tick action with the new and previous counts. Once the limit is
 * reached, it clamps the count and calls its completion action. BattleTimeEventManager owns the
 * live list, gives each added event a handle from a running counter, ticks every event from
 * Update, and drops events that complete or whose character has died. Events can be found or
 * removed by handle, character, type or STEFF value, and the list and counter can be taken out and
 * put back to rewind a turn.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// バトルの経過処理を行う
/// </summary>
public class BattleTimeEvent
{
    public delegate void CompleteAction(int _chara_id);
    /// <summary>
    /// Receives the character id, the count after this tick, the limit and the count before this
    /// tick, so a handler can tell when a threshold was crossed between two ticks.
    /// </summary>
    public delegate void TimeAction(int _chara_id, float _spend_time, float _time_limit, float _prev_time);

    public enum EVENT_TYPE
    {
        TIME_OVER = 0x00000000,
        STEFF = 0x00000001,
        FORCE_ATTACK = 0x00000020,
    }


    /// <summary>
    /// The elapsed time; Loop clamps it to m_time_limit once the limit is reached.
    /// </summary>
    private float m_time_cnt;
    private float m_time_limit;
    private int m_chara_id = -1;
    private uint m_handle;
    /// <summary>
    /// While this is false, Loop returns false without advancing the count; Pause and Play switch
    /// it.
    /// </summary>
    private bool m_update_flg = true;
    private EVENT_TYPE m_event_type;
    /// <summary>
    /// When this is false, reaching the limit still ends the event but the completion action is
    /// skipped; Stop sets it.
    /// </summary>
    private bool m_is_action_complete = true;
    private CompleteAction m_complete_action;
    private TimeAction m_time_action;



    /// <summary>
    /// Matched by the STEFF overloads of Find and RemoveCharaEvent; Loop checks it only for STEFF
    /// events holding BIND.
    /// </summary>
    private BattleCharaDataBase.STEFF m_steff;

    /// <summary>
    /// 生成
    /// </summary>
    public BattleTimeEvent(float _time_limit, int _chara_id, EVENT_TYPE _type, CompleteAction _complete_action, TimeAction _time_action = null, float _time_cnt = 0, BattleCharaDataBase.STEFF _steff = 0)
    {
        m_time_cnt = _time_cnt;
        m_time_limit = _time_limit;
        m_chara_id = _chara_id;
        m_event_type = _type;
        m_complete_action = _complete_action;
        m_time_action = _time_action;
        m_steff = _steff;
    }

    /// <summary>キャラID</summary>
    public int CharaID { get { return m_chara_id; } }

    /// <summary>ハンドル</summary>
    public uint Handle { get { return m_handle; } set { m_handle = value; } }

    /// <summary>このイベントのタイプ</summary>
    public EVENT_TYPE TimeEventType { get { return m_event_type; } set { m_event_type = value; } }

    /// <summary>このイベントのタイムリミット</summary>
    public float TimeLimit { get { return m_time_limit; } set { m_time_limit = value; } }

    /// <summary>ループする</summary>
    public bool IsLoop { get { return m_update_flg; } set { m_update_flg = value; } }

    /// <summary>アクションが終了しているか</summary>
    public bool IsActionComplete { get { return m_is_action_complete; } set { m_is_action_complete = value; } }

    /// <summary>金縛り状態</summary>
    public BattleCharaDataBase.STEFF Steff { set { m_steff = value; } get { return m_steff; } }

    /// <summary>
    /// 経過処理
    /// </summary>
    public bool Loop(float _deltaTime)
    {
        if (!m_update_flg)
            return false;

        //処理中の時間は測定しない フレームンYにする
        if (m_event_type == EVENT_TYPE.TIME_OVER && BattleManager.IsActiveTurn() ||
            m_event_type == EVENT_TYPE.STEFF && m_steff == BattleCharaDataBase.STEFF.BIND)
        {
            // For TIME_OVER events while a turn is active, and for STEFF events holding BIND,
            // Unity's frame delta replaces the caller's delta. These events therefore advance in
            // frame time whatever value Update passed in.
            _deltaTime = Time.deltaTime;
        }

        float old_time = m_time_cnt;
        m_time_cnt += _deltaTime; //経過時間

        if (m_time_action != null)
            m_time_action(m_chara_id, m_time_cnt, m_time_limit, old_time);

        // Example: limit 3.0, count 2.9 and delta 0.2 give 3.1, which is clamped to 3.0. The
        // completion action then runs, and returning true tells the manager to remove the event.
        if (m_time_cnt >= m_time_limit)
        {
            m_time_cnt = m_time_limit;

            if (m_complete_action != null && m_is_action_complete)
                m_complete_action(CharaID);

            return true;
        }
        return false;
    }

    /// <summary>
    /// リセット
    /// </summary>
    public void Reset(float _reset_time_cnt = 0)
    {
        m_time_cnt = _reset_time_cnt;
    }

    /// <summary>
    /// 経過時間を返す
    /// </summary>
    public float SpendTime()
    {
        return m_time_cnt;
    }

    /// <summary>
    /// イベントのポーズ
    /// </summary>
    public void Pause()
    {
        m_update_flg = false;
    }

    /// <summary>
    /// イベントを開始する
    /// </summary>
    public void Play()
    {
        m_update_flg = true;
    }

    /// <summary>
    /// イベント終了予約
    /// </summary>
    public void Stop(bool _is_action_complete = true)
    {
        // Stop does not finish the event by itself. The next Loop sees the count at the limit and
        // completes the event, unless the event is paused.
        m_time_cnt = m_time_limit;
        m_is_action_complete = _is_action_complete;
    }
}

/// <summary>
/// Owns the list of running time events and the handle counter. Events leave the list when Loop
/// reports completion, or when they are removed by handle or by character.
/// </summary>
public class BattleTimeEventManager
{
    /// <summary>このバトルのハンドル番号</summary>
    private uint m_eventHdlCount = 0;

    /// <summary>現在のイベントリスト</summary>
    List<BattleTimeEvent> m_battleTaskEvent = new List<BattleTimeEvent>();

    /// <summary>
    /// 生成
    /// </summary>
    public BattleTimeEventManager()
    {

    }

    /// <summary>
    /// イベントを追加する
    /// </summary>
    public uint AddEvent(BattleTimeEvent _event)
    {
        m_battleTaskEvent.Add(_event);
        // The counter is incremented before it is used, so handles issued here start at 1 and
        // count up until SetResumeTimeEventList replaces the counter.
        m_eventHdlCount++;
        _event.Handle = m_eventHdlCount;
        return m_eventHdlCount;
    }

    /// <summary>
    /// イベントをまわす
    /// </summary>
    public void Update(float _time)
    {
        // Walking backwards lets the current event be removed without skipping the next one.
        for (int loop = m_battleTaskEvent.Count - 1; loop >= 0; loop--)
        {
            // 途中でキャラクターが死亡したか
            if (loop >= m_battleTaskEvent.Count)
            {
                // An event's actions can remove several events from the list, which can leave the
                // index past the end; the rest of this pass is then skipped.
                break;
            }
            // The event is held, not looked up again, as its own actions may remove others and
            // shift the list.
            BattleTimeEvent time_event = m_battleTaskEvent[loop];
            // CharaID is cast to byte for the lookup, and the death check below runs only for ids
            // above 0.
            byte chara_id = (byte)time_event.CharaID;


            if (time_event.Loop(_time))
            {
                m_battleTaskEvent.Remove(time_event);
            }
            else if (time_event.CharaID > 0 && BattleManager.GetBattleChara(chara_id).isDeath)
            {
                //キャラが死んだらイベント終了処理する
                time_event.Stop();
                // Stop only sets the count to the limit. The event is removed right away without
                // another Loop, so its completion action is not called here.
                m_battleTaskEvent.Remove(time_event);
            }
        }
    }

    /// <summary>
    /// 全ての削除予約をする
    /// </summary>
    public void DeleteAll()
    {
        // Empties the list at once. The handle counter is kept, so later handles continue from it.
        m_battleTaskEvent.Clear();
    }

    /// <summary>
    /// イベントを探す
    /// </summary>
    public BattleTimeEvent Find(uint _handle)
    {
        // List.Find returns the first match, or null when nothing matches.
        BattleTimeEvent event_data = m_battleTaskEvent.Find(x => (x.Handle == _handle) ? true : false);
        return event_data;
    }

    /// <summary>
    /// イベントを探す
    /// </summary>
    public BattleTimeEvent Find(int _chara_id)
    {
        // Returns only the first event for this character; FindAll returns all of them when a
        // character has several.
        BattleTimeEvent event_data = m_battleTaskEvent.Find(x => (x.CharaID == _chara_id) ? true : false);
        return event_data;
    }

    /// <summary>
    /// イベントを探す(複数件)
    /// </summary>
    public BattleTimeEvent[] FindAll(int _chara_id)
    {
        // Returns an empty array when nothing matches.
        return m_battleTaskEvent.FindAll(x => (x.CharaID == _chara_id) ? true : false).ToArray();
    }

    /// <summary>
    /// イベントを探す
    /// </summary>
    public BattleTimeEvent Find(int _chara_id, BattleTimeEvent.EVENT_TYPE _type)
    {
        BattleTimeEvent event_data = m_battleTaskEvent.Find(x => (x.CharaID == _chara_id && x.TimeEventType == _type) ? true : false);
        return event_data;
    }

    /// <summary>
    /// イベントを探す（金縛り専用）
    /// </summary>
    public BattleTimeEvent Find(int _chara_id, BattleCharaDataBase.STEFF _steff)
    {
        BattleTimeEvent event_data = m_battleTaskEvent.Find(x => (x.CharaID == _chara_id && x.Steff == _steff) ? true : false);
        return event_data;
    }

    /// <summary>
    /// イベントを削除する
    /// </summary>
    public void RemoveEvent(uint _hdl)
    {
        for (int loop = m_battleTaskEvent.Count - 1; loop >= 0; loop--)
        {
            if (m_battleTaskEvent[loop].Handle == _hdl)
            {
                // Removes only the first match found from the end, then stops.
                m_battleTaskEvent.Remove(m_battleTaskEvent[loop]);
                break;
            }
        }
    }

    /// <summary>
    /// キャラIDのイベントを削除する
    /// </summary>
    public void RemoveCharaEvent(int _chara_id)
    {
        // Unlike RemoveEvent, this removes every matching event; the backward walk keeps the
        // indices valid after each removal.
        for (int loop = m_battleTaskEvent.Count - 1; loop >= 0; loop--)
        {
            if (m_battleTaskEvent[loop].CharaID == _chara_id)
            {
                m_battleTaskEvent.Remove(m_battleTaskEvent[loop]);
            }
        }
    }

    /// <summary>
    /// キャラIDのイベントを削除する
    /// </summary>
    public void RemoveCharaEvent(int _chara_id, BattleTimeEvent.EVENT_TYPE _type)
    {
        for (int loop = m_battleTaskEvent.Count - 1; loop >= 0; loop--)
        {
            if (m_battleTaskEvent[loop].CharaID == _chara_id && m_battleTaskEvent[loop].TimeEventType == _type)
            {
                m_battleTaskEvent.Remove(m_battleTaskEvent[loop]);
            }
        }
    }

    /// <summary>
    /// キャラIDのイベントを削除する
    /// </summary>
    public void RemoveCharaEvent(int _chara_id, BattleCharaDataBase.STEFF _steff)
    {
        for (int loop = m_battleTaskEvent.Count - 1; loop >= 0; loop--)
        {
            if (m_battleTaskEvent[loop].CharaID == _chara_id && m_battleTaskEvent[loop].Steff == _steff)
            {
                m_battleTaskEvent.Remove(m_battleTaskEvent[loop]);
            }
        }
    }

    /// <summary>
    /// リストを取得する（ターンの巻き戻し用）
    /// </summary>
    public List<BattleTimeEvent> GetBattleTimeEventList()
    {
        // Returns the manager's own list field, so changes the caller makes to it change this
        // manager's events.
        return m_battleTaskEvent;
    }

    /// <summary>
    /// ハンドル番号を取得する（ターンの巻き戻し用）
    /// </summary>
    public uint GetBattleTimeEventHandleNum()
    {
        return m_eventHdlCount;
    }

    /// <summary>
    /// リストを再設定する（ターンの巻き戻し用）
    /// </summary>
    public void SetResumeTimeEventList(List<BattleTimeEvent> _resume_time_list, uint _hdl_num)
    {
        // The given list becomes the live list as it is, and the counter is restored so that new
        // handles continue after the saved ones.
        m_battleTaskEvent = _resume_time_list;
        m_eventHdlCount = _hdl_num;
    }
}
