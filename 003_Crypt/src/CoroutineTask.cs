/*
 * Wraps an IEnumerator so it can be handed to StartCoroutine while recording any exception it
 * throws and calling one completion callback when a step reports that it is finished.
 * ContinuousTask chains work: the returned task holds the current task in m_ParentTask, advances
 * it to its end while Current forwards its yields, and only then steps its own routine. An error
 * from the held task ends the outer task too. Abort clears the routine, so the next MoveNext
 * returns false without running the callback.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// コルーチンを再利用可能にしたクラス(このクラスはMonoBehaviorのStartCoroutineと一緒に利用してください。)
/// </summary>
public class CoroutineTask : IEnumerator
{
    /// <summary>
    /// この処理自体を子タスクとして持つ処理
    /// </summary>
    private CoroutineTask m_ParentTask;

    /// <summary>
    /// 完了時にコールバックする処理
    /// </summary>
    private Action<CoroutineTask> m_OnComplete;

    /// <summary>
    /// 現在の実行処理結果
    /// </summary>
    private object m_Current;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="_enum">実行処理</param>
    public CoroutineTask(IEnumerator _enum) {
        Routine = _enum;
        m_Current = null;
    }

    /// <summary>
    /// 例外が発生していた場合はその情報を保持しておく
    /// </summary>
    public Exception Error
    {
        get;
        private set;
    }

    /// <summary>
    /// 実行処理
    /// </summary>
    public IEnumerator Routine
    {
        get;
        private set;
    }

    /// <summary>
    /// 実行処理の現在を参照する
    /// </summary>
    public object Current
    {
        get
        {
            if(m_ParentTask != null)
            {
                return m_ParentTask.Current;
            }
            return m_Current;
        }
    }

    /// <summary>
    /// 処理
    /// </summary>
    public bool MoveNext()
    {
        if(Routine == null)
        {
            return false;
        }

        bool tmp_is_move_next = false;
        if (m_ParentTask != null)
        {// 子タスクが居た場合、子タスクの処理を進める

            // 子タスクを進める
            tmp_is_move_next = m_ParentTask.MoveNext();
            if (!tmp_is_move_next)
            {// 子タスクが終了していたらnullにする
                if(m_ParentTask.Error != null)
                {// エラーハンドル
                    Error = m_ParentTask.Error;
                }
                // Dropping the held task makes later calls step this task's own routine. The call
                // where the held task finished still returns true, so this task's own routine
                // starts one step later.
                m_ParentTask = null;
            }
            if (Error != null)
            {
                if (m_OnComplete != null)
                {
                    m_OnComplete(this);
                }
                return false;
            }
            return true;
        }

        // 実行処理を進める
        try
        {
            tmp_is_move_next = Routine.MoveNext();
            // A finished routine and a null yield both leave Current null, which a Unity coroutine
            // treats as waiting one frame.
            if (tmp_is_move_next && Routine.Current != null)
            {
                m_Current = Routine.Current;
            }
            else
            {
                m_Current = null;
            }
        }
        catch (Exception ex)
        {
            // 例外発生
            Debug.LogException(ex);
            // The exception is logged and kept in Error, and the task then ends as if the routine
            // had finished, so the callback still runs.
            Error = ex;

            tmp_is_move_next = false;
            m_Current = null;
        }

        if (!tmp_is_move_next && m_OnComplete != null)
        {
            m_OnComplete(this);
        }
        return tmp_is_move_next;
    }

    /// <summary>
    /// リセットをする
    /// </summary>
    public void Reset()
    {
        if (m_ParentTask != null)
        {
            m_ParentTask.Reset();
        }

        Routine.Reset();
    }

    /// <summary>
    /// 完了時コールバック
    /// </summary>
    /// <returns>自分への参照</returns>
    public CoroutineTask OnComplete(Action<CoroutineTask> _action)
    {
        m_OnComplete = _action;
        return this;
    }

    /// <summary>
    /// コールバック解除
    /// </summary>
    public void ResetOnComple()
    {
        m_OnComplete = null;
    }

    /// <summary>
    /// 親子タスクを構築するメソッド
    /// </summary>
    /// <param name="_task">子供処理</param>
    /// <returns>新規にコルーチンタスク</returns>
    public CoroutineTask ContinuousTask(IEnumerator _task)
    {
        return new CoroutineTask(_task) { m_ParentTask = this };
    }

    /// <summary>
    /// 中断
    /// </summary>
    public void Abort()
    {
        Routine = null;
    }

}
