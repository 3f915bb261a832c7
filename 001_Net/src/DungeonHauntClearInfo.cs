/*
 * Holds a clear count for one area and stone level, with each value kept in a Crypt wrapper field
 * and read or written through its Value by plain properties.
 */
using UnityEngine;

public class DungeonHauntClearInfo
{
    private Crypt.cuint c_clear_num = new Crypt.cuint(0);
    private Crypt.cuint c_area_id   = new Crypt.cuint(0);
    private Crypt.cbyte c_stone_lv  = new Crypt.cbyte(0);
	private uint m_clear_num
	{
		get{ return c_clear_num.Value; }
		set{ c_clear_num.Value = value; }
	}
	private uint m_area_id
	{
		get{ return c_area_id.Value; }
		set{ c_area_id.Value = value; }
	}
	private byte m_stone_lv
	{
		get{ return c_stone_lv.Value; }
		set{ c_stone_lv.Value = value; }
	}
	public uint AreaId
	{
		get{ return m_area_id; }
		set{ m_area_id = value; }
	}
	public byte StoneLv
	{
		get{ return m_stone_lv; }
		set{ m_stone_lv = value; }
	}
    /// <summary>
    /// Area id fills the high 32 bits and stone level the low bits, so area 3 at level 2 gives
    /// 0x0000000300000002; the clear count plays no part.
    /// </summary>
    public ulong Key
	{ 
		get{ return ((ulong)m_area_id << 32) | m_stone_lv; } 
	}
	public uint ClearNum
	{
		get{ return m_clear_num; }
		set{ m_clear_num = value; }
	}
}
