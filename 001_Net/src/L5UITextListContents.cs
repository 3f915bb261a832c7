/*
 * Stores an identifier string, an arbitrary data object and an indent flag on its GameObject as
 * plain auto-properties, with no logic of its own.
 */
using UnityEngine;


/************************************************************************
 *
 *   描画コンテンツデータ
 *
 *
 ************************************************************************/
public class L5UITextListContents : MonoBehaviour
{
    public string ContentsID
    {
        set;
        get;
    }

    public object ContentsData
    {
        set;
        get;
    }
    
    public bool UseIndent
    {
        set;
        get;
    }
}
