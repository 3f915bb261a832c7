using Net;

/// <summary>
/// メニュー：アイテム（レジェンドループ表示）.
/// </summary>
public class MenuItemLoopLegend : MenuItemIconLoop
{
    /// <summary>
    /// 初期化.
    /// </summary>
    public override void OnSetup()
    {
        // Sets the category before base setup, which may read it.
        m_item_agg_type = DefMenuItemScript.ITEM_INVAGG_TYPE.LEGEND;

        base.OnSetup();
    }
}
