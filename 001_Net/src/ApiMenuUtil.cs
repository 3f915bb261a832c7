/*
 * Static helpers that turn item and character values into inline icon tags and sprite names for
 * menus; unlisted values give an empty string, except gender, which falls back to the male sprite.
 */
using UnityEngine;

// メニュー汎用ユーティリティ
public class ApiMenuUtil
{
	public static string GetQualityText(uint _quality)
	{
		// Only values 1 to 5 produce a tag, e.g. 3 gives "<ico_qua3>".
		switch (_quality)
		{
		case 1:
		case 2:
		case 3:
		case 4:
		case 5:
			return "<ico_qua" + _quality + ">";
		default:
			return string.Empty;
		}
	}
	public static string GetPlusText(int _plus, byte _rare_rank)
	{
		if (_plus >= 1 && _plus <= 3)
		{
			string prefix = "<ico_plus" + _plus;
			// The rank picks the suffix, so plus 2 at rank 2 gives "<ico_plus2sr>"; any unlisted
			// rank leaves no suffix, giving "<ico_plus2>".
			switch (_rare_rank)
			{
			case 1: prefix += "r"; break;
			case 2: prefix += "sr"; break;
			case 3: prefix += "ur"; break;
			case 4: prefix += "ur"; break;	// 雑誌で使う用
			}
			prefix += ">";

			return prefix;
		}

		return string.Empty;
	}

	public static string GetGenderSpriteName(GameDataCommon.GENDER _gender)
	{
		switch (_gender)
		{
		case GameDataCommon.GENDER.MALE: return "ico_sex01";
		case GameDataCommon.GENDER.FEMALE: return "ico_sex02";
		default: return "ico_sex01";	// 不正な値は男固定としておく
		}
	}

	public static string GetAttrIconString(GameDataCommon.ELEMENT _attr)
	{
		switch (_attr)
		{
		case GameDataCommon.ELEMENT.FIRE: return "element_fire";
		case GameDataCommon.ELEMENT.ICE: return "element_ice";
		case GameDataCommon.ELEMENT.THUNDER: return "element_thunder";
		case GameDataCommon.ELEMENT.WIND: return "element_wind";
		case GameDataCommon.ELEMENT.WATER: return "element_water";
		}

		return string.Empty;
	}
}
