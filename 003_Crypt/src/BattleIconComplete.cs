/*
 * Carries the result of an icon battle as a single selected index.
 */
using UnityEngine;

// ============================
// アイコンバトル結果データ.
// ============================
public struct BattleIconComplete
{
	public int select_index;
}
