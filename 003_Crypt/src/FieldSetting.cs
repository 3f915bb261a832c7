/*
 * Inspector-set field settings that expose the starting stage ID and the name plate table, both
 * read-only from code.
 */
using UnityEngine;

/// <summary>
/// フィールドの設定
/// </summary>
public class FieldSetting : MonoBehaviour
{
	//! スタート時のステージ番号.
	[SerializeField] private string m_StartID = "pf01_0060";
    /// <summary>
    /// Empty by default rather than null.
    /// </summary>
    [SerializeField]private FieldScript.NamePlateInfo[] m_NamePlate =  new FieldScript.NamePlateInfo[]{};


    /// <summary>
    /// スタート時のステージ番号
    /// </summary>
    public string StartID
    {
        get { return m_StartID; }
    }

    /// <summary>
    /// 名前プレートデータテーブル
    /// </summary>
    public FieldScript.NamePlateInfo[] NamePlateTable
    {
        get { return m_NamePlate; }
    }
}
