/*
 * Runs command lists in separate categories (Quest, Talk, Recovery) through one MonoBehaviour
 * instance that the static methods forward to, most of them doing nothing or returning false when
 * no instance exists. Run either starts a list at once or appends it to its category's queue. Each
 * frame, Update advances every category's coroutines, and LateUpdate calls Step, which turns each
 * idle category's whole queue into one coroutine via GameDataManager.RunCmd.CallCmd.
 * SetEnableCallCmd gates Step and the IsRun query, but not immediate runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RunCmdScript : MonoBehaviour
{
    public enum Type
    {
        Quest,
        Talk,
        Recovery,

        Num,	// 最大数

    }

    /// <summary>
    /// スキップフラグ(会話)
    /// </summary>
    public static bool IsSkipTalkTextFlg { get; set; }

    //--------------------------------
    class CmdSet
    {
        /// <summary>
        /// Holds the running command coroutine for one category, alongside the calls still waiting
        /// to be started.
        /// </summary>
        public Coroutiner m_Coroutiner = new Coroutiner();
        public List<GDSRunCmd.CallInfo> m_CmdQue = new List<GDSRunCmd.CallInfo>();
        public CmdSet() { }
        public void Clear()
        {
            m_CmdQue.Clear();
        }
        public void AbortAll()
        {
            m_CmdQue.Clear();
            m_Coroutiner.AbortAll();
        }
        public void Update()
        {
            m_Coroutiner.MoveNext();
        }
        public void Step()
        {
            if (0 < m_Coroutiner.Count)
            {   // 実行中なら、コマンドの実体は既にコルーチンに乗っており、追加場所などはない
                return;
            }

            if (0 < m_CmdQue.Count)
            {	// コマンド追加
                // The queue is copied to an array before Clear empties the list, so the coroutine
                // keeps the batch. For example, three calls queued while idle start together as
                // one coroutine, and calls queued later wait until Count returns to zero.
                m_Coroutiner.Start(GameDataManager.RunCmd.CallCmd(m_Coroutiner, m_CmdQue.ToArray()));
                // ソースデータのクリア
                Clear();
            }
        }
        public bool IsRun()
        {
            return 0 < m_Coroutiner.Count;
        }
        public int GetStayingCmdNum()
        {
            return m_CmdQue.Count;
        }
    }

    private bool m_bReserved = false;
    /// <summary>
    /// One CmdSet per category, indexed by the enum value cast to int. Num only sizes the array and
    /// is not itself a category.
    /// </summary>
    private CmdSet[] m_cmdSetArray = new CmdSet[(int)Type.Num];

    private static RunCmdScript sm_instance = null;
    private bool                m_bEnableCallCmd = true;

    public static void AbortAll()
    {
        if (sm_instance == null)
        {
            return;
        }
        sm_instance.__AbortAll();
    }

    // 実行ユニットを外部から追加
    public static bool Run( GDSRunCmd.CallInfo[] _info_list, Type _type, System.Object _publisher, bool _immediately = false )
    {
        if (sm_instance == null)
        {
            return false;
        }
        return sm_instance._Run( _info_list , _type , _publisher , _immediately );
    }
    public static void Step()
    {
        if (sm_instance == null)
        {
            return;
        }
        sm_instance._Step();
    }
    public static bool IsRun( Type _type )
    {
        if (sm_instance == null)
        {
            return false;
        }
        return sm_instance._IsRun(_type);
    }
    /// <summary>
    /// Ends at once if execution is disabled, because IsRun then reports false even while a
    /// coroutine exists.
    /// </summary>
    public static IEnumerator IsRun_Coroutine(Type _type)
    {
        while (IsRun(_type))
        {
            yield return null;
        }
    }
    /// <summary>
    /// Unlike IsRun, this ignores the enable flag and reports only whether the category's
    /// coroutiner has work.
    /// </summary>
    public static bool IsRunCmdSet(Type _type)
    {
        if (sm_instance == null)
        {
            return false;
        }
        return sm_instance._IsRunCmdSet(_type);
    }

    /// <summary>
    /// 予約中のコマンド数を取得します.
    /// </summary>
    /// <param name="_type"></param>
    /// <returns></returns>
    public static int GetStayingCmdNum(Type _type)
    {
        return sm_instance.__GetStayingCmdNum( _type );
    }

    /// <summary>
    /// コマンドの実行を無効にする
    /// </summary>
    /// <param name="_enable"></param>
    public static void SetEnableCallCmd(bool _enable)
    {
        if (sm_instance == null) return;

        sm_instance.m_bEnableCallCmd = _enable;
        // Re-enabling steps immediately, so queued calls start without waiting for the next
        // LateUpdate.
        if(_enable == true)
        {
            Step();
        }    
    }
    public static bool GetEnableCallCmd() {
        return (sm_instance != null)? sm_instance.m_bEnableCallCmd : false;
    }

    /// <summary>
    /// Enables execution, waits until the category is idle, then leaves execution set to
    /// _end_active. Passing false keeps later queued calls waiting until something enables
    /// execution again.
    /// </summary>
    public static IEnumerator Run_Coroutine( Type _type,bool _end_active )
    {
        // コマンドの実行開始
        SetEnableCallCmd(true);

        while (IsRun(_type))
        {
            yield return null;
        }

        // コマンドの実行終了
        SetEnableCallCmd(_end_active);
    }


    //--------------------------------
    private void _Clear()
    {
        foreach( CmdSet set in m_cmdSetArray )
        {
            // ソースデータのクリア
            set.Clear();
        }
        m_bReserved = false;
    }
    private void __AbortAll()
    {
        foreach (CmdSet set in m_cmdSetArray)
        {
            set.AbortAll();
        }
        m_bReserved = false;
    }
    private bool _Run( GDSRunCmd.CallInfo[] _info_list , Type _type , System.Object _publisher , bool _immediately )
    {
        if( _info_list == null )
        {
            return false;
        }

        // 発行者を登録
        foreach (var info in _info_list)
        {
            // Each call is stamped with its publisher before it is queued or run.
            info.publisher = _publisher;
        }

        CmdSet set = m_cmdSetArray[(int)_type];
        // The immediate path skips both the queue and the enable flag, and advances the new
        // coroutine once within this call instead of waiting for the next Update.
        if ( _immediately == true )
        {	// 即実行ならキューを介さずに実行
            set.m_Coroutiner.Start(GameDataManager.RunCmd.CallCmd(set.m_Coroutiner, _info_list));
            set.Update();
        } else {
            // 待ち行列に追加
            foreach (var info in _info_list)
            {
                set.m_CmdQue.Add(info);
                m_bReserved = true;
            }
        }
        return true;
    }
    private void _Step()
    {
        // While disabled, Run still accepts calls, so they accumulate in the queues until Step is
        // allowed to run.
        if (m_bEnableCallCmd == false)
        {
            return;
        }
        foreach (CmdSet set in m_cmdSetArray)
        {
            set.Step();
        }
    }
    private bool _IsRun( Type _type )
    {
        // Reports false whenever execution is disabled, even if a coroutine is still pending.
        return m_bEnableCallCmd && m_cmdSetArray[(int)_type].IsRun();
    }
    private bool _IsRunCmdSet(Type _type)
    {
        return m_cmdSetArray[(int)_type].IsRun();
    }
    private int __GetStayingCmdNum(Type _type)
    {
        return m_cmdSetArray[(int)_type].GetStayingCmdNum();
    }

    private void Awake()
    {
        // Only the first instance becomes the shared one; later instances do not replace it.
        if( sm_instance != null )
        {
            return;
        }
        sm_instance = this;
        for( int index = 0 ; index < m_cmdSetArray.Length ; index++ )
        {
            // The CmdSets exist only after this point, and static calls made before Awake find no
            // instance.
            m_cmdSetArray[index] = new CmdSet();
        }
    }
    private void Update()
    {
        // Unity runs Update before LateUpdate in each frame, so a batch started by Step in
        // LateUpdate first advances in the next frame's Update.
        foreach( CmdSet centry in m_cmdSetArray)
        {
            centry.Update();
        }
    }

    private void LateUpdate()
    {
        Step();
    }
}
