/*
 * Stores four distance limits for a map, set in the inspector and exposed read-only. MapManager's
 * loader copies them from a temporary prefab instance onto the persistent map root, which outlives
 * that instance.
 */
using UnityEngine;

/// <summary>
/// ‘Î–{î•ñ
/// </summary>
public class MapBattleInfo : MonoBehaviour {
    [SerializeField]
    private float m_maxMoveRangeForChara = 15.0f;           //ƒLƒƒƒ‰ˆÚ“®‹——£—p
    [SerializeField]
    private float m_maxMoveRangeForAttacker = 10.0f;        //ãŠèˆ—‚Èç‚Ì‹——£—p
    [SerializeField]
    private float m_maxMoveRangeForSub = 13.0f;             //»ˆÍ‚Â‚Ì—p
    [SerializeField]
    private float m_maxMoveRangeForCamera = 20.0f;          //ƒJƒƒ‰‚Ìæ“±‹——£

    /// <summary>
    /// Copies all four values field by field from a non-null source; nothing else on either
    /// component changes.
    /// </summary>
    public void Copy(MapBattleInfo _srcInfo) {
        m_maxMoveRangeForChara = _srcInfo.m_maxMoveRangeForChara;
        m_maxMoveRangeForAttacker = _srcInfo.m_maxMoveRangeForAttacker;
        m_maxMoveRangeForSub = _srcInfo.m_maxMoveRangeForSub;
        m_maxMoveRangeForCamera = _srcInfo.m_maxMoveRangeForCamera;
    }

    public float MaxMoveRangeForChara {
        get { return m_maxMoveRangeForChara; }
    }
    public float MaxMoveRangeForAttacker {
        get { return m_maxMoveRangeForAttacker; }
    }
    public float MaxMoveRangeForSub {
        get { return m_maxMoveRangeForSub; }
    }
    public float MaxMoveRangeForCamera {
        get { return m_maxMoveRangeForCamera; }
    }
}
