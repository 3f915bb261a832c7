/// <summary>
/// メニュー共通定義
/// </summary>
public class MenuDefs
{
	/// <summary>
	/// 品ぞろえを特別に作るショップのID (ShopLineup.Build)
	/// </summary>
	public enum eSHOP_ID : uint
	{
		SHOP_PIECE	= ShopUtil.MECOMARS_SHOP_ID,				// かけらの交換所 (品ぞろえは設定のまま)
		SHOP_LEGEND	= 20,		// 伝説の報酬 (TownRewardList.TOWN_REWARD_SHOP_ID, 品ぞろえはサーバーの報酬リスト)
	}
}
