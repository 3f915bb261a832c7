using Net;

/// <summary>
/// メニュー：アイテム（消耗品ループ表示）.
/// </summary>
public class MenuItemLoopConsume : MenuItemIconLoop
{
	/// <summary>
	/// 初期化.
	/// </summary>
	public override void	OnSetup()
	{
		// Sets the category before base setup, which may read it.
		m_item_agg_type	= DefMenuItemScript.ITEM_INVAGG_TYPE.RECOVER;
		base.OnSetup();
	}
}
