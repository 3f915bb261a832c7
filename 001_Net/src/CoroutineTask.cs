/*
 * Wraps an IEnumerator so it can be stepped as one. Any exception thrown by the routine is logged
 * and kept in Error rather than passed on, and the OnComplete callback runs when the routine ends
 * or fails. ContinuousTask chains a new task behind this one: the new task forwards MoveNext and
 * Current to its parent until the parent finishes, then runs its own routine. Abort clears
 * Routine, so the next MoveNext returns false without calling OnComplete.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 任意の Task を IEnumerator の形で実行するクラスです。
/// </summary>
public class CoroutineTask : IEnumerator
{
    private CoroutineTask m_ParentTask;

    private Action<CoroutineTask> m_OnComplete;

    private object m_Current;

    public CoroutineTask(IEnumerator _enum)
    {
        Routine = _enum;
        m_Current = null;
    }

    /// <summary>
    ///   処理中に例外が発生した場合、Error にセットされます。
    /// </summary>
    public Exception Error { get; private set; }

    /// <summary>
    ///   コルーチン化するタスク本体です。
    /// </summary>
    public IEnumerator Routine { get; private set; }

    public object Current
    {
        get { return (m_ParentTask != null) ? m_ParentTask.Current : m_Current; }
    }

    public bool MoveNext()
    {
        if (Routine == null)
        {
            return false;
        }

        bool result = false;

        // While a parent is set, a step only advances the parent. It returns true even on the step
        // where the parent finishes, so the own routine starts on the following call.
        if (m_ParentTask != null)
        {
            result = m_ParentTask.MoveNext();

            if (!result)
            {
                if (m_ParentTask.Error != null)
                {
                    Error = m_ParentTask.Error;
                }

                m_ParentTask = null;
            }

            // A parent error ends this task at once; its own routine never runs.
            if (Error != null)
            {
                if (m_OnComplete != null)
                {
                    m_OnComplete.Invoke(this);
                }

                return false;
            }

            return true;
        }

        try
        {
            result = Routine.MoveNext();

            if (result && Routine.Current != null)
            {
                m_Current = Routine.Current;
            }
            else
            {
                m_Current = null;
            }
        }
        catch (System.Exception e)
        {
            // The exception ends the task; OnComplete is still invoked below with Error set.
            Debug.LogException(e);

            Error = e;
            result = false;
            m_Current = null;
        }

        if (!result && m_OnComplete != null)
        {
            m_OnComplete.Invoke(this);
        }

        return result;
    }

    public void Reset()
    {
        if (m_ParentTask != null)
        {
            m_ParentTask.Reset();
        }
        Routine.Reset();
    }

    public CoroutineTask OnComplete(Action<CoroutineTask> _action)
    {
        m_OnComplete = _action;
        return this;
    }

    public void ResetOnComple()
    {
        m_OnComplete = null;
    }

    public CoroutineTask ContinuousTask(IEnumerator _task)
    {
        // The caller must run the returned task, not this one, to get both routines in sequence.
        return new CoroutineTask(_task) { m_ParentTask = this };
    }

    /// <summary>
    /// 走ってるコルーチンをキル
    /// </summary>
    public void Abort()
    {
        // MoveNext checks Routine first, so a chained parent also stops being advanced.
        Routine = null;
    }
}
