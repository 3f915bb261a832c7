/*
 * Starts an automatic player move to a given point as a field event. Begin returns false until the
 * field script reports started and no menu fade is playing, then launches MovePlayerAuto on the
 * field script's coroutine host. Loop and End return true at once, so the event does not wait for
 * the move to finish.
 */
using UnityEngine;
using System;

//============================================================
//  自動移動
//============================================================
public class FieldEventAutoMove : FieldEvent
{
    private FieldScript m_field_script;
    private string m_point = string.Empty;
    private Action<bool> m_move_end_callback;
    private int m_wait_frame;

    //============================================================
    //  public functions
    //============================================================
    public FieldEventAutoMove(FieldScript _script, string _point_hash, Action<bool> _move_end_callback) : base(FieldEvent.TYPE.AUTO_MOVE)
    {
        m_field_script = _script;
        m_point = _point_hash;
        m_move_end_callback = _move_end_callback;
    }

    //============================================================
    //  private functions
    //============================================================
    protected override bool Begin()
    {
        if ( !m_field_script.IsStarted )
        {
            return false;
        }

        if ( MenuFade.IsPlaying() )
        {
            return false;
        }

        // The end callback goes straight to MovePlayerAuto; this class never invokes it itself, so
        // that callback is the only place the move's result arrives.
        m_field_script.Coroutine.StartCoroutine(m_field_script.MovePlayerAuto(m_point, m_move_end_callback));
        return true;
    }

    protected override bool Loop()
    {
        return true;
    }

    protected override bool End()
    {
        return true;
    }
}
