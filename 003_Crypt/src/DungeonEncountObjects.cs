using UnityEngine;

// ダンジョンの配置物. DungeonScript は触れたオブジェクトに付いているこれらの印でエンカウントの種類を決める.

/// <summary>敵とのエンカウントを起こす配置物.</summary>
public class DungeonEnemyEncount : MonoBehaviour
{
}

/// <summary>宝箱の配置物.</summary>
public class DungeonTreasure : MonoBehaviour
{
}

/// <summary>採掘エンカウントを起こす配置物.</summary>
public class DungeonMineEncount : MonoBehaviour
{
}

/// <summary>姫とのエンカウントを起こす配置物.</summary>
public class DungeonPrincess : MonoBehaviour
{
}

/// <summary>採掘ポイントの配置物.</summary>
public class DungeonMine : MonoBehaviour
{
}
