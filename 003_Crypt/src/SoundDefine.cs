
/// <summary>
/// サウンドIDの定義.
/// The ids are the ones the rune screen gives its buttons: setting a rune clicks with 20010 and
/// the clear entry with 20020.
/// </summary>
public static class SoundDefine
{
	/// <summary>
	/// 合図の効果音.
	/// </summary>
	public enum SIGNAL_SE
	{
		MENU_ITEM_ENCHANT_SET	= 20010,	// ルーンをセット
		MENU_ITEM_ENCHANT_OFF	= 20020,	// ルーンを外す
	}
}
