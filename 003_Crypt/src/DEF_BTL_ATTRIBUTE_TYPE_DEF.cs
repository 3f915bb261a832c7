using UnityEngine;

public class DEF_BTL_ATTRIBUTE_TYPE_DEF
{
	/// <summary>
	/// UNKNOWN, INVALID and NONE all equal 0, so a stored 0 cannot tell them apart; NUM counts
	/// values 0 to 5.
	/// </summary>
	public const int UNKNOWN = 0x0;
	
	// 属性：無効
	public const int INVALID = 0x0;
	
	// 属性：無し
	public const int NONE = 0x0;

	// 属性：火
	public const int FIRE = 0x1;

	// 属性：氷
	public const int ICE = 0x2;
	
	// 属性：雷
	public const int THUNDER = 0x3;
	
	// 属性：風
	public const int WIND = 0x4;
	
	// 属性：水
	public const int WATER = 0x5;

	// 属性：最大数
	public const int NUM = 0x6;
}
