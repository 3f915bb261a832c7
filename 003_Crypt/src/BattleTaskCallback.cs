/*
 * Wraps three optional delegates as the Begin, Loop and End phases of a battle task and passes on
 * each phase's boolean result; a null delegate makes that phase report true.
 */
using System;
using UnityEngine;

public class BattleTaskCallback : BattleTask
{
    Func<bool> m_callbackBegin;
    Func<bool> m_callbackLoop;
    Func<bool> m_callbackEnd;

    public BattleTaskCallback(Func<bool> _cbBegin, Func<bool> _cbLoop, Func<bool> _cbEnd)
        : base(TYPE.CALLBACK)
    {
        m_callbackBegin = _cbBegin;
        m_callbackLoop = _cbLoop;
        m_callbackEnd = _cbEnd;
    }

    protected override bool Begin()
    {
        if (m_callbackBegin != null)
            return m_callbackBegin();
        return true;
    }

    protected override bool Loop()
    {
        if (m_callbackLoop != null)
            return m_callbackLoop();
        return true;
    }

    protected override bool End()
    {
        if (m_callbackEnd != null)
            return m_callbackEnd();
        return true;
    }
}
