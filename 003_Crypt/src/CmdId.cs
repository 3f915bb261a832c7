/// <summary>
/// AI とコマンドテーブルで特別扱いするバトルコマンドのID(DEF_BTL_CMD_DEF の値).
/// </summary>
public enum CmdId : uint
{
	CMD_GUARD				= DEF_BTL_CMD_DEF.SKILL_GUARD,				// ガード
	CMD_PARRY				= DEF_BTL_CMD_DEF.SKILL_RED_GUARD,			// 受け流し(赤ガード)
	CMD_CALL				= DEF_BTL_CMD_DEF.SYSTEM_SKILL_000005,		// 仲間呼び
	CMD_CALLSP				= DEF_BTL_CMD_DEF.SYSTEM_SKILL_000006,		// 仲間呼び(特殊)
	CMD_AI_TARGET			= DEF_BTL_CMD_DEF.SYSTEM_CHANGE_AI_TABLE,	// AIテーブル変更指示
	CMD_SPECIAL_WAIT		= DEF_BTL_CMD_DEF.SKILL_TIMELIMIT_ATTACK,	// 特殊行動: 時間制限攻撃
	CMD_SPECIAL_PROHIBIT	= DEF_BTL_CMD_DEF.SKILL_PROHIBIT_ATTACK,	// 特殊行動: 攻撃禁止
	CMD_ESCAPE				= DEF_BTL_CMD_DEF.INVALID,					// 逃げる(テーブルに逃げるコマンドは無い)
}
