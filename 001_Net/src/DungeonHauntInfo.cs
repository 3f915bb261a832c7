/*
 * Describes one haunt dungeon entry: an enable flag, area id, stone level and object key held in
 * Crypt wrapper fields, plus a DungeonState. Setup fills all of these in one call and seeds the
 * state. The clear count is not stored here; it is read and written through
 * GameDataCommon.DungeonStatus under the current area id and stone level.
 */
using UnityEngine;

public class DungeonHauntInfo
{
    private Crypt.cbool c_is_enable = new Crypt.cbool(false);
    private Crypt.cuint c_area_id  = new Crypt.cuint(0);
    /// <summary>
    /// Stone level starts at 1, so GetName's text index is 0 before Setup.
    /// </summary>
    private Crypt.cbyte c_stone_lv = new Crypt.cbyte(1);
    private Crypt.cuint c_obj_key  = new Crypt.cuint(0);
    private DungeonState m_state   = new DungeonState();
    private bool m_is_enable
	{
		get{ return c_is_enable.Value; }
		set{ c_is_enable.Value = value; }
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
	private uint m_obj_key
	{
		get{ return c_obj_key.Value; }
		set{ c_obj_key.Value = value; }
	}
    public bool IsEnable
	{
		get{ return m_is_enable; }
		set{ m_is_enable = value; }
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
	public string GetName()
	{
    	// Byte minus one is computed as int and clamped at 0: area 12 at level 3 looks up
    	// "haunt_a0012" index 2, and level 0 also gives index 0.
    	return GameDataCommon.SystemText.SearchTextString("haunt_a" + m_area_id.ToString("d4"), Mathf.Max(m_stone_lv - 1, 0));
	}
	public uint ObjKey
	{
		get{ return m_obj_key; }
		set{ m_obj_key = value; }
	}
    /// <summary>
    /// Looked up again on every get and set, so changing AreaId or StoneLv switches which stored
    /// count this reads and writes.
    /// </summary>
    public uint ClearNum 
	{ 
		get{ return GameDataCommon.DungeonStatus.GetDungeonHauntClearInfo(m_area_id, m_stone_lv).ClearNum; }
		set
		{
			GameDataCommon.DungeonStatus.GetDungeonHauntClearInfo(m_area_id, m_stone_lv).ClearNum = value;
		}
	}
    public DungeonState State 
	{ 
		get{ return m_state; } 
		set { m_state = value;}
	}
    /// <summary>
    /// Sets IsEnable to true on each call; the seed only goes to the state, not to any field here.
    /// </summary>
    public void Setup(uint _area_id, byte _stone_lv, uint _obj_key, int _seed)
    {
        m_is_enable = true;
        m_area_id   = _area_id;
        m_stone_lv  = _stone_lv;
        m_obj_key   = _obj_key;
        m_state.SetupHaunt(_seed);
    }
}
