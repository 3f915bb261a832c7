using UnityEngine;

/// <summary>
/// 属性種別
/// </summary>
public class DEF_BTL_ATTRIBUTE_TYPE_DEF
{
	/// <summary>
	/// UNKNOWN, INVALID and NONE all share 0, so a stored 0 cannot tell them apart.
	/// </summary>
	public const int UNKNOWN	= 0x0;	//! 不明な属性
	public const int INVALID	= 0x0;	//! 属性なし
	public const int NONE		= 0x0;	//! 属性なし
	public const int FIRE		= 0x1;	//! 炎属性
	public const int ICE		= 0x2;	//! 氷属性
	public const int THUNDER	= 0x3;	//! 雷属性
	public const int WIND		= 0x4;	//! 風属性
	public const int WATER		= 0x5;	//! 水属性
	/// <summary>
	/// NUM is 6 and counts 0 through 5, including the shared zero.
	/// </summary>
	public const int NUM		= 0x6;	//! 属性種別数
}
