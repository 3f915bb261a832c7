/*
 * Runs IEnumerator routines by hand: each MoveNext call advances by one step every routine that is
 * not paused or marked for removal. A routine whose step yields an IEnumerator waits until that
 * child's Current becomes null; the child itself is not stepped here. Each routine gets an integer
 * ID used to pause, resume, abort or check it. Adds and removes made while the list is being
 * iterated are queued and applied after the loop, so the list is never changed inside its own
 * foreach. StartChild returns a CoroutinerEnumrator that stays non-null while its routine exists,
 * so a routine that yields it waits for that child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Coroutiner
{
    private List<EnumratorItem> m_EnumItemList;
    /// <summary>
    /// Routines started during iteration wait here until the loop ends; FindEnumratorItem searches
    /// this list too, so their IDs work at once.
    /// </summary>
    private List<EnumratorItem> m_TempRegistList;

    /// <summary>
    /// IDs begin at 1, so the 0 that StartImmediate returns for a routine that ended on its first
    /// step never names a live item.
    /// </summary>
    private int m_GenerateID;

    /// <summary>
    /// True while a loop over m_EnumItemList is running; Remove and StartCoroutine check it and
    /// defer their list changes.
    /// </summary>
    private bool m_isNowMoveNext = false;

    // 遅延して処理するデリゲート
    private event Action m_deleteAtEnd;
    /// <summary>
    /// ExecDelegate runs the queued removals before the queued additions.
    /// </summary>
    private event Action m_addAtEnd;

    public Coroutiner()
    {
        m_GenerateID = 1;
        m_EnumItemList = new List<EnumratorItem>();
        m_TempRegistList = new List<EnumratorItem>();
    }

    public int Count { get { return m_EnumItemList.Count; } }

    public int Start(IEnumerator _enumrator)
    {
        return Start(_enumrator, null);
    }

    public int Start(IEnumerator _enumrator, Action _onAbort)
    {
        EnumratorItem item = StartCoroutine(_enumrator, _onAbort);

        return item.EnumratorID;
    }

    public int StartImmediate(IEnumerator _enumrator, Action _onAvort = null)
    {
        // The first step runs now; a routine that ends on it is never registered.
        if (!_enumrator.MoveNext())
        {
            return 0;
        }

        EnumratorItem item = StartCoroutine(_enumrator, _onAvort);
        // The first yielded value becomes the child to wait on; a value that is not an IEnumerator
        // becomes null, so the routine steps again on the next MoveNext.
        item.ChildEnumrator = _enumrator.Current as IEnumerator;

        return item.EnumratorID;
    }

    public IEnumerator StartChild(IEnumerator _enumrator, Action _onAbort = null)
    {
        EnumratorItem item = StartCoroutine(_enumrator, _onAbort);

        // The returned handle is meant to be yielded by a parent routine so the parent waits for
        // this item.
        return new CoroutinerEnumrator(this, item.EnumratorID);
    }

    public IEnumerator StartChildImmediate(IEnumerator _enumrator, Action _onAbort = null)
    {
        if (!_enumrator.MoveNext())
        {
            return null;
        }

        EnumratorItem item = StartCoroutine(_enumrator, _onAbort);
        item.ChildEnumrator = _enumrator.Current as IEnumerator;

        return new CoroutinerEnumrator(this, item.EnumratorID);
    }

    private EnumratorItem StartCoroutine(IEnumerator _enumrator, Action _onAbort)
    {
        EnumratorItem item = new EnumratorItem();

        item.EnumratorID = m_GenerateID++;
        item.Enumrator = _enumrator;
        item.ChildEnumrator = null;
        item.Pause = false;
        item.OnAbort = _onAbort;

        if (m_isNowMoveNext)
        {
            m_TempRegistList.Add(item);
            // The Remove check means an item aborted before the loop ends never reaches the main
            // list.
            m_addAtEnd += () =>
            {
                if (m_TempRegistList.Remove(item))
                {
                    m_EnumItemList.Add(item);
                }
            };
        }
        else
        {
            m_EnumItemList.Add(item);
        }

        return item;
    }

    public void Abort(int _id)
    {
        Abort(FindEnumratorItem(_id));
    }

    public void AbortAll()
    {
        // AbortAll may also be called from inside MoveNext; only the call that set the flag
        // flushes the queues, and setting it here keeps Remove from changing the list during this
        // foreach.
        bool isMustCallEnd = StartStackDelegate();              // trueの場合は抜ける前に終了処理を行う

        foreach (EnumratorItem e in m_EnumItemList)
        {
            Abort(e);
        }

        if (isMustCallEnd)
        {
            EndStackDelegate();
            ExecDelegate();             // 外部でまわされるのを避けるためすれ終了後に実行するデリゲート実行
        }
    }

    private void Abort(EnumratorItem _e)
    {
        // Items already flagged for removal are skipped, so OnAbort runs at most once for an item
        // aborted earlier in the same pass.
        if (_e != null && !_e.RemoveReserved)
        {
            if (_e.OnAbort != null)
            {
                _e.OnAbort();
            }

            // A CoroutinerEnumrator child names another item, which is aborted too, recursively.
            // Any other IEnumerator child is simply dropped with its owner.
            if (_e.ChildEnumrator != null)
            {
                var child = _e.ChildEnumrator as CoroutinerEnumrator;

                if (child != null)
                {
                    Abort(child.EnumratorID);
                }
            }

            Remove(_e);
        }
    }

    /// <summary>
    /// 停止
    /// </summary>
    /// <param name="_id"></param>
    public void Pause(int _id)
    {
        SwitchPause(_id, true);
    }

    public void PuaseAll()
    {
        // Only items in the main list are paused; routines still waiting in m_TempRegistList are
        // not. ResumeAll and AbortAll likewise act only on the main list.
        foreach (EnumratorItem e in m_EnumItemList)
        {
            SwitchPause(e, true);
        }
    }

    public void Resume(int _id)
    {
        SwitchPause(_id, false);
    }

    public void ResumeAll()
    {
        foreach (EnumratorItem e in m_EnumItemList)
        {
            SwitchPause(e, false);
        }
    }

    private void SwitchPause(int _id, bool _pause)
    {
        SwitchPause(FindEnumratorItem(_id), _pause);
    }

    private void SwitchPause(EnumratorItem e, bool _pause)
    {
        if (e != null)
        {
            e.Pause = _pause;
        }
    }

    private void Remove(EnumratorItem _e)
    {
        // During iteration the item is flagged and its removal queued; otherwise it is removed
        // now.
        if (m_isNowMoveNext)
        {
            if (!_e.RemoveReserved)
            {
                m_deleteAtEnd += () =>
                {
                    m_EnumItemList.Remove(_e);
                };
                _e.RemoveReserved = true;

            }
        }
        else
        {
            m_EnumItemList.Remove(_e);
        }
        // Dropping it from the pending list also makes its queued add do nothing.
        m_TempRegistList.Remove(_e);
    }

    public bool IsExist(int _id)
    {
        return (FindEnumratorItem(_id) != null);
    }

    /// <summary>
    /// Items flagged for removal stay in the list until the flush, so IsExist stays true for them
    /// until the current pass ends.
    /// </summary>
    private EnumratorItem FindEnumratorItem(int _id)
    {
        foreach (EnumratorItem item in m_EnumItemList)
        {
            if (item.EnumratorID == _id)
            {
                return item;
            }
        }

        foreach (EnumratorItem item in m_TempRegistList)
        {
            if (item.EnumratorID == _id)
            {
                return item;
            }
        }

        return null;
    }

    public void MoveNext()
    {
        StartStackDelegate();

        foreach (EnumratorItem e in m_EnumItemList)
        {
            if (e.Pause || e.RemoveReserved)
            {
                continue;
            }

            if (e.ChildEnumrator != null)
            {
                // A null Current means the child has finished; a CoroutinerEnumrator returns null
                // once its ID is gone.
                if (e.ChildEnumrator.Current == null)
                {
                    e.ChildEnumrator = null;
                }
                else
                {
                    // 子が実行中ならば実行しない。
                    continue;
                }
            }

            // A finished routine is removed, deferred by the running flag.
            if (!e.Enumrator.MoveNext())
            {
                Remove(e);
            }
            else
            {
                // A yield of null just waits one call. A non-null value that is not an IEnumerator
                // gives a null child, so it also waits one call.
                if (e.Enumrator.Current != null)
                {
                    e.ChildEnumrator = e.Enumrator.Current as IEnumerator;
                }
            }
        }

        EndStackDelegate();
        ExecDelegate();              // 外部でまわされるのを避けるためすれ終了後に実行するデリゲート実行
    }

    private bool StartStackDelegate()
    {
        if (m_isNowMoveNext)
        {
            //既に実行中
            return false;
        }

        m_isNowMoveNext = true;
        return true;
    }
    private void EndStackDelegate()
    {
        m_isNowMoveNext = false;
    }
    private void ExecDelegate()
    {
        // Each queue is cleared after it runs, so its actions run once.
        if (m_deleteAtEnd != null)
        {
            m_deleteAtEnd();
            m_deleteAtEnd = null;
        }
        if (m_addAtEnd != null)
        {
            m_addAtEnd();
            m_addAtEnd = null;
        }
    }

    #region WaitForSeconds
    public static IEnumerator WaitForSeconds(float _sec)
    {
        // Counts down by scaled frame time, one yield per frame. A value of 0 or less ends without
        // yielding. Example: 0.05 s at 0.016 s per frame yields four times, going 0.034, 0.018,
        // 0.002, then -0.014.
        while (_sec > 0.0f)
        {
            yield return null;

            _sec -= Time.deltaTime;
        }
    }

    public IEnumerator StartWaitForSeconds(float _sec)
    {
        // The timer runs as its own item; yield the returned handle to wait on it.
        return StartChild(WaitForSeconds(_sec), null);
    }
    #endregion

    /// <summary>
    /// 別のコルーチン実行のために、Enumratorを作る
    /// </summary>
    public class CoroutinerEnumrator : IEnumerator
    {
        private Coroutiner m_coroutine;
        private int m_enumrator_id;

        public CoroutinerEnumrator(Coroutiner _c, int _i)
        {
            m_coroutine = _c;
            m_enumrator_id = _i;
        }

        public int EnumratorID
        {
            get { return m_enumrator_id; }
        }

        public object Current
        {
            // Non-null while the ID is in either list, including items flagged for removal; this
            // is what a waiting parent checks.
            get { return m_coroutine.IsExist(m_enumrator_id) ? this : null; }
        }

        public bool MoveNext()
        {
            // Always false: the owning Coroutiner steps the routine, not whoever holds this
            // handle.
            return false;
        }

        public void Reset()
        {
        }
    }


    /// <summary>
    /// Per-routine record: the routine, the child it waits on, its abort callback, its ID, and its
    /// pause and pending-removal flags.
    /// </summary>
    private class EnumratorItem
    {
        public EnumratorItem()
        { }

        public IEnumerator Enumrator { get; set; }

        public IEnumerator ChildEnumrator { get; set; }

        public Action OnAbort { get; set; }

        public int EnumratorID { get; set; }

        public bool Pause { get; set; }

        /// <summary>
        /// Set when a removal is queued during iteration; MoveNext and Abort skip items that have
        /// it.
        /// </summary>
        public bool RemoveReserved { get; set; }
    }
}
