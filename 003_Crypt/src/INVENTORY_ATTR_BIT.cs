/// <summary>
/// Bit flags for inventory features that can be combined with bitwise OR. DEFAULT turns on only the
/// reservation feature.
/// </summary>
public enum INVENTORY_ATTR_BIT : int
{
	NONE				= 0,
	USE_RESERVE			= (1<<0),		// 予約処理を使用する
	USE_SUB_CATEGORY	= (1<<1),		// サブカテゴリ機能を使用する
	
	DEFAULT				= USE_RESERVE,
}
