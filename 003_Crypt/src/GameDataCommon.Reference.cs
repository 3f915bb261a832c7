
/// <summary>
/// 汎用ＧＤＳ: tables and play data shared through static references. Kept apart from the enums
/// in GameDataCommon.cs so that the enums do not depend on the table classes.
/// </summary>
public partial class GameDataCommon
{
	//------------------------------------------------------------
	// 共通参照 (GameDataManager / PlayDataManager が設定する)
	//------------------------------------------------------------
	public static GDSText SystemText;
	public static GDSText CharaText;
	public static GDSText BattleText;
	public static GDSExpression Expression;
	public static GDSSoundData SoundData;
	public static GDSCharaConfig CharaConfig;
	public static GDSCharaBtlCmd CharaBattleCommand;
	public static GDSEffectBtlCmd EffectBattleCommand;
	public static GDSBtlStEff BattleStEffect;
	public static GDSOutSideParam OutSideParam;
	public static GDSRideConfig RideConfig;
	public static GDSMapData MapData;
	public static GDSText PrincessText;
	public static GDSText TitleText;
	public static GDSAchieveConfig AchieveConfig;
	public static GDSText ItemText;
	public static GDSAchieveTitleConfig AchieveTitleConfig;
	public static GDSBannerConfig BannerConfig;
	public static GDSStEffData SteffData;
	public static GDSDungeonConfig DungeonConfig;

	public static IGDDInventoryStatus InventoryStatus;
	public static IGDDFlagStatus FlagStatus;
	public static IGDDDungeonStatus DungeonStatus;

	public static int BTL_ATTACK_STATUS_NUM;
	public static int DROP_ITEM_TOTAL_NUM;
}
