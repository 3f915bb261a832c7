/*
 * Static debug switches for other code to read, plus two properties that forward to MenuAlert.
 */
using UnityEngine;

/// <summary>
/// デバッグ用パラメータ
/// </summary>
public class DebugParamPlugins
{
	public static bool MapNewUse = true;
    public static bool MapPointLock = true;

    //!デバッグ用に曜日を切り替え可能にするフラグ
	public static int DebugDayOfWeek = 0;
    public static bool IsEnableBattleTurnMode = true;
    public static string[] FieldPointNameList = new string[]{};
	
	//ここからデバッグパネル変数
	//警告バルーン有効か？
	public static bool AlertEnable
	{
		get
		{
			return MenuAlert.IsActive;
		}
		set
		{
			MenuAlert.IsActive = value;
		}
	}
	//警告バルーンをクリアしちゃう
	public static bool AlertClear
	{
		get
		{
			// Reads true once MenuAlert has no text. Setting true calls ClearText; setting false
			// does nothing.
			return MenuAlert.TextNum == 0;
		}
		set
		{
			if( value )
			{
				MenuAlert.ClearText();
			}
		}
	}
}
