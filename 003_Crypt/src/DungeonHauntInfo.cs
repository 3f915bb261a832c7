/*
 * Describes one haunt entry by its area ID, stone level and scene object key, plus an enable flag
 * and a DungeonState. Setup fills these values, enables the entry and then prepares the state for
 * a haunt. The entry stores no clear count of its own: ClearNum reads and writes the per-area,
 * per-level record in PlayDataManager.DungeonStatus. GetName builds a text lookup from the area ID
 * and stone level.
 */
using UnityEngine;
using Crypt;

public class DungeonHauntInfo
{
    #region メンバ変数
    /// <summary>
    /// The four values sit in Crypt wrapper types and are reached only through the private
    /// properties below, so the public properties never touch the wrappers directly.
    /// </summary>
    cbool c_is_enable = new cbool(false);  ///< 有効無効
    cuint c_area_id = new cuint(0);        ///< エリアＩＤ
    /// <summary>
    /// Stone level starts at 1, which maps to text index 0 in GetName.
    /// </summary>
    cbyte c_stone_lv = new cbyte(1);       ///< 封石Lv
    cuint c_obj_key = new cuint(0);        ///< オブジェクトキー値（シーンの切り替えの親判定に使用）

    DungeonState m_state = new DungeonState();   ///< 状態
    #endregion


    #region 公開変数
    /// <summary>
    /// 有効無効
    /// </summary>
    bool m_is_enable
    {
        get{ return c_is_enable.Value; }
        set{ c_is_enable.Value = value; }
    }
    /// <summary>
    /// エリアＩＤ
    /// </summary>
    uint m_area_id
    {
        get{ return c_area_id.Value; }
        set{ c_area_id.Value = value; }
    }
    /// <summary>
    /// 封石Lv
    /// </summary>
    byte m_stone_lv
    {
        get{ return c_stone_lv.Value; }
        set{ c_stone_lv.Value = value; }
    }
    /// <summary>
    /// オブジェクトキー値（シーンの切り替えの親判定に使用）
    /// </summary>
    uint m_obj_key
    {
        get{ return c_obj_key.Value; }
        set{ c_obj_key.Value = value; }
    }
    
    /// <summary>
    /// 有効か
    /// </summary>
    public bool IsEnable{
        get { return m_is_enable; }
        set { m_is_enable = value; }
    }
    /// <summary>
    /// エリアＩＤ
    /// </summary>
    public uint AreaId {
        get { return m_area_id; }
        set { m_area_id = value; }
    }
    /// <summary>
    /// 封石Ｌｖ
    /// </summary>
    public byte StoneLv {
        get { return m_stone_lv; }
        set { m_stone_lv = value; }
    }
    /// <summary>
    /// 名前を取得
    /// </summary>
    public string GetName(){
        // The key pads the area ID to four digits, e.g. area 12 gives "haunt_a0012". The byte is
        // promoted to int, so level 0 gives -1 and is clamped to index 0, the same index as level
        // 1.
        return GameDataManager.SystemText
            .SearchTextString("haunt_a" + m_area_id.ToString("d4"),
                              Mathf.Max(m_stone_lv-1, 0));
    }
    /// <summary>
    /// オブジェクトキー値（シーンの切り替えの親判定に使用）
    /// </summary>
    public uint ObjKey{
        get { return m_obj_key; }
        set { m_obj_key = value; }
    }
    /// <summary>
    /// クリア数
    /// </summary>
    public uint ClearNum {
        // The setter assigns to the object the lookup returns, and DungeonHauntClearInfo is a
        // class, so the new count lands on that returned instance.
        get { return PlayDataManager.DungeonStatus.GetDungeonHauntClearInfo(m_area_id, m_stone_lv).ClearNum; }
        set { PlayDataManager.DungeonStatus.GetDungeonHauntClearInfo(m_area_id, m_stone_lv).ClearNum = value; }
    }
    /// <summary>
    /// 状態
    /// </summary>
    public DungeonState State {
        get { return m_state; }
        set { m_state = value; }
    }


    /// <summary>
    /// 情報セットアップ
    /// </summary>
    /// <param name="_area_id">エリアＩＤ</param>
    /// <param name="_stone_lv">封石Ｌｖ</param>
    /// <param name="_obj_key">シーンインフォキー</param>
    public void Setup(uint _area_id, byte _stone_lv, uint _obj_key)
    {
        m_is_enable = true;
        m_area_id = _area_id;
        m_stone_lv = _stone_lv;
        m_obj_key = _obj_key;

        // Runs after the fields are set, so the state is prepared once the entry is already
        // enabled.
        m_state.SetupHaunt();   ///<ステータス構築
    }
    #endregion
}
