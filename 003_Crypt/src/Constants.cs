/// <summary>
/// バトル画面で使う固定の値.
/// </summary>
public static class Constants
{
	/// <summary>
	/// システムSE: サウンドデータから名前で引く(無い時は 0 で鳴らない).
	/// </summary>
	public static class SE
	{
		/// <summary>
		/// These are properties, not constants: every read calls SearchSEID again, so the id
		/// follows whatever sound data is loaded at the time of the read.
		/// </summary>
		public static int SYS_COMBO_WORD	{ get { return GameDataManager.SoundData.SearchSEID("se_sys_combo_word"); } }
		public static int SYS_BREAK			{ get { return GameDataManager.SoundData.SearchSEID("se_sys_break"); } }
		public static int SYS_MEDAL_POP		{ get { return GameDataManager.SoundData.SearchSEID("se_sys_medal_pop"); } }
	}

	/// <summary>
	/// メダルから出すバトルコマンド.
	/// </summary>
	public static class BTLCMD
	{
		/// <summary>
		/// These are compile-time copies of DEF_BTL_CMD_DEF values, so they can serve as switch
		/// case labels.
		/// </summary>
		public const int ID_ONE_MORE_SLASH			= DEF_BTL_CMD_DEF.PLAYER_ATTACK;		// パーティコマンドが無い時の追加攻撃
		public const int ID_CONCENTRATE_HEAL_LEAF	= DEF_BTL_CMD_DEF.SYSTEM_AUTO_HEAL;		// 回復メダルの回復
	}
}
