/*
 * Runs IEnumerator-based coroutines by hand: each call to MoveNext advances every running,
 * unpaused coroutine by one step. A coroutine that yields another IEnumerator waits until that
 * child reports finished. The start methods hand out integer ids, which Abort, Pause, Resume and
 * IsExist use to find a coroutine. While a MoveNext or AbortAll pass walks the list, adds and
 * removes are queued as delegates and applied after the pass, removals first, so the list never
 * changes mid-iteration. CoroutinerEnumrator is the handle a coroutine yields to wait on another
 * coroutine of the same instance.
 */
using System.Collections;
using System.Collections.Generic;

// コルーチンを実行させるクラス
public class Coroutiner
{
    // enumrator + 停止時に呼び出されるdelegate
    class EnumratorItem
    {
        public IEnumerator Enumrator { get; set; }       // 実行するEnumrator;
        public IEnumerator ChildEnumrator { get; set; }  // Child Enumrator StopをCall時に伝播させる;
        public System.Action OnAbort { get; set; }       // 停止時に呼ばれるdelegate;
        public int EnumratorID { get; set; }             // Abort用のEnumratorID;
        public bool Pause { get; set; }                  // Pause中であるかどうかを保持するFlag;
        public bool RemoveReserved { get; set; }         // Removeが予約Callされているかどうかを保持するFlag;
    }
	
    List<EnumratorItem> m_EnumItemList;  // 実行しているEnumrator;
    int m_GenerateID;      // 発行するAbort用識別ID;  
    bool m_isNowMoveNext;        // InternalMoveNext中かどうかFlag;
    event System.Action m_deleteAtEnd; // InternalMoveNext中に保持しているList::Removeを予約するdelegate;
    event System.Action m_addAtEnd;    // InteranlMoveNext中に保持しているList::Addを予約するdelegate;

    public Coroutiner()
    {
        // Ids start at 1, so StartImmediate can return 0 to mean the enumerator finished on its
        // first step and was never registered.
        m_GenerateID = 1;
        m_EnumItemList = new List<EnumratorItem>();
    }

    public int Count { get { return m_EnumItemList.Count; } }

    // StartCoroutine;
    public int Start(IEnumerator _enumrator)
    {
        return Start(_enumrator, null);
    }

    // StartCoroutine + 停止時に呼び出されるdelegateを指定可能;
    public int Start(IEnumerator _enumrator, System.Action _onAbort)
    {
        var item = StartCoroutine(_enumrator, _onAbort);
        return item.EnumratorID;
    }

    // 即時実行開始する Start;
    public int StartImmediate(IEnumerator _enumrator, System.Action _onAvort)
    {
        // The first step runs right away, before any MoveNext; an enumerator that ends on that
        // step is not registered at all.
        if (!_enumrator.MoveNext())
        {
            return 0;
        }
        var item = StartCoroutine(_enumrator, _onAvort);
        // The value of that first yield becomes the child, so the next MoveNext waits on it just
        // as if it had been yielded during a normal step.
        item.ChildEnumrator = _enumrator.Current as IEnumerator;
        return item.EnumratorID;
    }

    // 子Enumerator で Coroutine を実行する(Abortを外部から行える);
    public IEnumerator StartChild(IEnumerator _enumrator, System.Action _onAbort)
    {
        // A parent coroutine can yield the returned handle: its Current stays non-null while this
        // coroutine is in the list, so the parent waits until it ends or is aborted.
        var item = StartCoroutine(_enumrator, _onAbort);
        return new CoroutinerEnumrator(this, item.EnumratorID);
    }

    // 子Enumerator で Coroutine を即時実行する(Abortを外部から行える);
    public IEnumerator StartChildImmediate(IEnumerator _enumrator, System.Action _onAbort)
    {
        if (!_enumrator.MoveNext())
        {
            // Returns null when the enumerator ends on its first step; a parent that yields null
            // simply continues on the next MoveNext.
            return null;
        }
        var item = StartCoroutine(_enumrator, _onAbort);
        item.ChildEnumrator = _enumrator.Current as IEnumerator;
        return new CoroutinerEnumrator(this, item.EnumratorID);
    }

    EnumratorItem StartCoroutine(IEnumerator _enumrator, System.Action _onAbort)
    {
        var item = new EnumratorItem();
        // Each start gets the next id in sequence, even when the add itself is deferred, so the
        // caller holds the id before the item is in the list.
        item.EnumratorID = m_GenerateID++;
        item.Enumrator = _enumrator;
        item.ChildEnumrator = null;
        item.Pause = false;
        item.OnAbort = _onAbort;

        // List::add中に起因するException を避ける;
        if (m_isNowMoveNext)
        {
            m_addAtEnd += () => { m_EnumItemList.Add(item); };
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
        // foreach中にRemoveされないよう、削除は末尾でまとめて行う;
        bool is_start_delegate = StartStackDelegate();
        foreach (var e in m_EnumItemList)
        {
            Abort(e);
        }
        if (is_start_delegate)
        {
            EndStackDelegate();
            ExecDelegate();
        }
    }

    void Abort(EnumratorItem _e)
    {
        // RemoveReserved stops an item that was already aborted or finished during this pass from
        // running its OnAbort callback a second time.
        if (_e != null && !_e.RemoveReserved)
        {
            if (_e.OnAbort != null)
            {
                _e.OnAbort(); // callback
            }
            if (_e.ChildEnumrator != null)
            {
                // Child付きならChildも停止する;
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
    /// Pausing leaves the item in the list, so IsExist stays true and a parent waiting on its
    /// handle keeps waiting.
    /// </summary>
    public void Pause(int _id)
    {
        SwitchPause(_id, true);
    }

    public void PuaseAll()
    {
        foreach (var e in m_EnumItemList)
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
        foreach (var e in m_EnumItemList)
        {
            SwitchPause(e, false);
        }
    }

    void SwitchPause(int _id, bool _pause)
    {
        SwitchPause(FindEnumratorItem(_id), _pause);
    }

    void SwitchPause(EnumratorItem e, bool _pause)
    {
        if (e != null)
        {
            e.Pause = _pause;
        }
    }

    void Remove(EnumratorItem _e)
    {
        // Inside a pass the removal is queued once and marked with RemoveReserved, which also
        // makes the current pass skip the item.
        if (m_isNowMoveNext)
        {
            if (!_e.RemoveReserved)
            {
                m_deleteAtEnd += () => { m_EnumItemList.Remove(_e); };
                _e.RemoveReserved = true;
            }
        }
        else
        {
            m_EnumItemList.Remove(_e);
        }
    }

    //
    // delegate関係
    //
    bool StartStackDelegate()
    {
        // A nested call does not take over the flag, so only the outermost caller ends the pass
        // and flushes the queued delegates.
        if (m_isNowMoveNext)
        {
            return false;
        }

        m_isNowMoveNext = true;
        return true;
    }

    void EndStackDelegate()
    {
        m_isNowMoveNext = false;
    }

    void ExecDelegate()
    {
        // Deletes run before adds, and each event is cleared after firing so every queued action
        // runs once.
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

    // Child用Enumerator, 対象のCoroutineが終了するとCurrentがnullになる;
    public class CoroutinerEnumrator : IEnumerator
    {
        Coroutiner m_coroutine;
        int m_enumrator_id;

        public CoroutinerEnumrator(Coroutiner _c, int _i)
        {
            m_coroutine = _c;
            m_enumrator_id = _i;
        }

        public int EnumratorID { get { return m_enumrator_id; } }

        public object Current
        {
            get
            {
                // 実行中なら自身を返し、終了していればnull;
                return m_coroutine.IsExist(m_enumrator_id) ? this:null;
            }
        }

        /// <summary>
        /// Reports no elements; the handle is only polled through Current by Coroutiner.MoveNext.
        /// </summary>
        public bool MoveNext() { return false; }
        public void Reset() { }
    }

    public bool IsExist(int _id)
    {
        return (FindEnumratorItem(_id) != null);
    }

    /// <summary>
    /// Linear search by id; items still queued for adding are not in the list yet.
    /// </summary>
    EnumratorItem FindEnumratorItem(int _id)
    {
        foreach (var item in m_EnumItemList)
        {
            if (item.EnumratorID == _id)
            {
                return item;
            }
        }
        return null;
    }

    //
    // 毎フレーム呼び出して各Coroutineを進める;
    //
    public void MoveNext()
    {
        // Start/EndのDeleageActionを行うと、List::removeが末端で処理されるため List foreachで例外が起こらなくなる;
        StartStackDelegate();
        {
            foreach (var item in m_EnumItemList)
            {
                // Paused items are skipped entirely, so neither their step nor their child check
                // runs; items removed earlier in this pass are skipped too.
                if (item.Pause || item.RemoveReserved)
                {
                    continue;
                }
                if (item.ChildEnumrator != null)
                {
                    // A null Current means the child has finished, as a CoroutinerEnumrator
                    // reports once its target leaves the list; the child is dropped and the parent
                    // steps in this same pass.
                    if (item.ChildEnumrator.Current == null)
                    {
                        item.ChildEnumrator = null;
                    }
                    else
                    {
                        continue;
                    }
                }
                // A finished enumerator is removed, and because the pass is still iterating the
                // removal is queued.
                if (!item.Enumrator.MoveNext())
                {
                    Remove(item);
                    continue;
                }
                // A yielded value that is not an IEnumerator leaves no child after the as-cast, so
                // the coroutine just continues on the next call.
                if (item.Enumrator.Current != null)
                {
                    // ネストの処理を行う;
                    item.ChildEnumrator = item.Enumrator.Current as IEnumerator;
                }
            }
        }
        EndStackDelegate();
        ExecDelegate();
    }

    //
    // Helper系
    //
    
    // 指定秒数待つ;
    public static IEnumerator WaitForSeconds(float _sec)
    {
        // Time.deltaTime is subtracted after each resume; with 0.5 s and 0.2 s frames it yields
        // three times (0.5, 0.3, 0.1, then -0.1 ends), and zero or negative input yields nothing.
        while (_sec > 0)
        {
            yield return null;
            _sec -= UnityEngine.Time.deltaTime;
        }
    }

    public IEnumerator StartWaitForSeconds(float _sec)
    {
        // Runs WaitForSeconds as a child coroutine and returns its handle, so a coroutine of this
        // instance can yield it to wait.
        return StartChild(WaitForSeconds(_sec), null);
    }
}
