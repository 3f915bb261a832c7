using Net;
using Net.CommonErrorType;

/// <summary>
/// メニュー：アイテム（装備）.
/// </summary>
public class MenuItemLoopEquip : MenuItemIconLoop
{
}
