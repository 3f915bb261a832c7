using Net;

/// <summary>
/// メニュー：アイテム（装備）.
/// </summary>
public class MenuItemLoopEquip : MenuItemIconLoop
{
}
