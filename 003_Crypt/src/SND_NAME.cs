/// <summary>
/// ルーレットで鳴らすSEのID(名前の数字がそのままID).
/// </summary>
public static class SND_NAME
{
	public const int SE1_20010_DECIDE	= 20010;	// 決定
	public const int SE1_30100_TICK		= 30100;	// ルーレットの針が進む
	public const int SE1_30440_COIN		= 30440;	// コイン
}
