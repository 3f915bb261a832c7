/*
 * Holds the clear count for one haunt area at one stone level, with a combined key built from both
 * values.
 */
using UnityEngine;

public class DungeonHauntClearInfo {
    #region メンバ変数
    uint m_clear_num;
    uint m_area_id;
    byte m_stone_lv;
    #endregion


    #region 公開関数
    public uint AreaId {
        get { return m_area_id; }
        set { m_area_id = value; }
    }
    public byte StoneLv {
        get { return m_stone_lv; }
        set { m_stone_lv = value; }
    }
    /// <summary>
    /// Area ID fills the upper 32 bits and stone level the low 8, e.g. area 5, level 3 gives
    /// 0x0000000500000003.
    /// </summary>
    public ulong Key{ get{ return ((ulong)AreaId<<32) | StoneLv; } }
    public uint ClearNum {
        get { return m_clear_num; }
        set { m_clear_num = value; }
    }
    #endregion
}
