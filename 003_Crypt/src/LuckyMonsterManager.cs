/// <summary>
/// ラッキーモンスター: 倒すと結果ボーナス(bit 2)が付き、経験値の倍率が 1 増える(単独なら 2 倍).
/// </summary>
public static class LuckyMonsterManager
{
	public const int EXP_MAGNI = 2;
}
