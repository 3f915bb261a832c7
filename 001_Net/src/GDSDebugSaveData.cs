using UnityEngine;

/**
 * デバッグセーブデータ
 */
public class GDSDebugSaveData : GDSBase
{
    
}
