///------------------------------------------------------------------------------
/// <summary>
/// サブ画面用汎用背景
/// </summary>
///------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// サブ画面用汎用背景
/// </summary>
public class MenuCommonBG : MonoBehaviour
{
    ///==========================================================================
    public enum Depth : int
    {
        Default = 0,
    }

    ///==========================================================================
    private struct StackInfo
    {
        public bool visible;
        public Depth depth;
    }

    ///==========================================================================
    static MenuCommonBG sm_this = null;

    /// <summary>
    /// The state used at start-up and by Reset: hidden at Default depth.
    /// </summary>
    private readonly static StackInfo sm_default = new StackInfo()
    {
        visible = false,
        depth   = Depth.Default,
    };

    [SerializeField]
    private Camera m_Camera = null;

    [SerializeField]
    private UIPanel m_Panel = null;

    [SerializeField]
    private UITexture m_Texture = null;

    /// <summary>
    /// Saved states for PushState/PopState; m_cur_info is what the next push saves.
    /// </summary>
    private Stack<StackInfo> m_stack = new Stack<StackInfo>();

    private StackInfo m_cur_info = new StackInfo();
    ///==========================================================================

    ///==========================================================================
    void Awake()
    {
        // Only the first instance registers and initialises; later instances are left as they are.
        if (sm_this == null)
        {
            sm_this = this;
            Init();
        }
    }

    void OnDestroy()
    {
        if (sm_this == this)
        {
            sm_this = null;
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    void Init()
    {
        SetState(sm_default.visible, sm_default.depth);
        // Pushes the hidden default as a base entry, leaving one entry on the stack.
        PushState(false, Depth.Default);
    }

    ///==========================================================================
    static public void SetState(bool _is_visible, Depth _depth)
    {
        if (sm_this == null)
        {
            return;
        }

        sm_this.m_cur_info = new StackInfo()
        {
            visible = _is_visible,
            depth   = _depth,
        };

        Common.Utility.SetActive(sm_this, _is_visible);

        sm_this.m_Camera.depth = (int)_depth; 
    }

    /// <returns>スタック層</returns>
    static public int PushState()
    {
        if (sm_this == null)
        {
            return 0;
        }

        return PushState(sm_this.m_cur_info.visible, sm_this.m_cur_info.depth);
    }

    /// <returns>スタック層</returns>
    static public int PushState(bool _is_visible, Depth _depth)
    {
        if (sm_this == null)
        {
            return 0;
        }

        // The returned size is taken before the push. Right after Init it returns 1 and leaves two
        // entries, and PopState(1) then restores the state from before the push.
        int layer = sm_this.m_stack.Count;
        sm_this.m_stack.Push(sm_this.m_cur_info);
        SetState(_is_visible, _depth);

        return layer;
    }

    /// <summary>
    /// ポップ
    /// </summary>
    static public void PopState(int _layer = -1)
    {
        if (sm_this == null)
        {
            return;
        }

        if (sm_this.m_stack.Count == 0)
        {
            return;
        }

        // A negative _layer pops one entry; otherwise entries are popped until _layer remain, and
        // each popped state is applied in turn.
        Action func = () =>
        {
            StackInfo info = sm_this.m_stack.Pop();
            SetState(info.visible, info.depth);
        };
        if (_layer < 0)
        {
            func();
        }
        else
        {
            while (_layer < sm_this.m_stack.Count)
            {
                func();
            }
        }
    }

    static public void Reset()
    {
        if (sm_this == null)
        {
            return;
        }

        // Rebuilds the same single-entry stack that Init creates.
        sm_this.m_stack.Clear();

        SetState(sm_default.visible, sm_default.depth);
        PushState(false, Depth.Default);
    }
    ///==========================================================================
}
