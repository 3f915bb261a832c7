using Net;

/// <summary>
/// メニュー：アイテム（全てループ表示）.
/// </summary>
public class MenuItemLoopAll : MenuItemIconLoop
{
	/// <summary>
	/// 初期化.
	/// </summary>
	public override void	OnSetup()
	{
		// Sets the category before base setup, which may read it.
		m_item_agg_type	= DefMenuItemScript.ITEM_INVAGG_TYPE.ALL;

		base.OnSetup();
	}
}
