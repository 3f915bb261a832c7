using Net;

/// <summary>
/// メニュー：アイテム（大切なもの表示 - 手に入れるとき用）.
/// 通常のインベントリの大切なものレイヤーだと、
/// コンフィグ的に存在しないアイテムも含まれているため、
/// 大切なもの内で、さらにコンフィグに存在するものだけ抜き出したもの
/// </summary>
public class MenuItemLoopShopImportant : MenuItemIconLoop
{
	/// <summary>
	/// 初期化.
	/// </summary>
	public override void	OnSetup()
	{
		// Uses the filtered important list of items that exist in the config, set before base
		// setup reads it.
		m_item_agg_type	= DefMenuItemScript.ITEM_INVAGG_TYPE.SHOP_IMPORTANT;

		base.OnSetup();
	}
}
