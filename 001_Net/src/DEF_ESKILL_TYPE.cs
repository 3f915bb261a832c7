/// <summary>
/// Assigns int codes to skill effect types grouped by hundreds: the stat PLUS types at 1 to 16,
/// codes 101 to 542 between BTL_BGN and BTL_END, 601 to 605 after BTL_END, and _S forms above
/// 10000. In each element family, fire, ice, thunder, wind and water take last digits 1 to 5 and
/// ALL takes 6. The abnormal families do the same for poison through dark.
/// </summary>
public class DEF_ESKILL_TYPE
{
	public const int UNKNOWN = 0;
	public const int INVALID = 0;
	public const int HP_PLUS = 1;
	public const int MP_PLUS = 2;
	public const int ATK_PLUS = 5;
	public const int DEF_PLUS = 6;
	public const int MAG_PLUS = 7;
	public const int AGI_PLUS = 8;
	public const int CRE_PLUS = 9;
	public const int GAT_PLUS = 10;
	public const int BASE_STR_PLUS = 11;
	public const int BASE_MND_PLUS = 12;
	public const int BASE_DEX_PLUS = 13;
	public const int BASE_QUI_PLUS = 14;
	public const int BASE_DEF_PLUS = 15;
	public const int BASE_AGI_PLUS = 16;
	/// <summary>
	/// BTL_BGN (100) and BTL_END (600) lie below and above every code declared between them, which
	/// run from 101 to 542.
	/// </summary>
	public const int BTL_BGN = 100;
	public const int ELE_FIRE_REGIST = 101;
	public const int ELE_ICE_REGIST = 102;
	public const int ELE_THUNDER_REGIST = 103;
	public const int ELE_WIND_REGIST = 104;
	public const int ELE_WATER_REGIST = 105;
	public const int ELE_ALL_REGIST = 106;
	/// <summary>
	/// Each _PT code is its plain counterpart plus 50, so ELE_FIRE_REGIST 101 becomes 151 and
	/// ABN_POISON_REGIST 201 becomes 251. The POWER_PT codes 161 to 165 have no plain counterpart
	/// here.
	/// </summary>
	public const int ELE_FIRE_REGIST_PT = 151;
	public const int ELE_ICE_REGIST_PT = 152;
	public const int ELE_THUNDER_REGIST_PT = 153;
	public const int ELE_WIND_REGIST_PT = 154;
	public const int ELE_WATER_REGIST_PT = 155;
	public const int ELE_FIRE_POWER_PT = 161;
	public const int ELE_ICE_POWER_PT = 162;
	public const int ELE_THUNDER_POWER_PT = 163;
	public const int ELE_WIND_POWER_PT = 164;
	public const int ELE_WATER_POWER_PT = 165;
	public const int ABN_POISON_REGIST = 201;
	public const int ABN_SLEEP_REGIST = 202;
	public const int ABN_PARALYSIS_REGIST = 203;
	public const int ABN_CONFUSION_REGIST = 204;
	public const int ABN_DARK_REGIST = 205;
	public const int ABN_ALL_REGIST = 206;
	/// <summary>
	/// ADD codes are the matching REGIST code plus 10 and KEEP codes are plus 20, so poison runs
	/// 201, 211, 221.
	/// </summary>
	public const int ABN_POISON_ADD = 211;
	public const int ABN_SLEEP_ADD = 212;
	public const int ABN_PARALYSIS_ADD = 213;
	public const int ABN_CONFUSION_ADD = 214;
	public const int ABN_DARK_ADD = 215;
	public const int ABN_ALL_ADD = 216;
	public const int ABN_POISON_KEEP = 221;
	public const int ABN_SLEEP_KEEP = 222;
	public const int ABN_PARALYSIS_KEEP = 223;
	public const int ABN_CONFUSION_KEEP = 224;
	public const int ABN_DARK_KEEP = 225;
	public const int ABN_POISON_REGIST_PT = 251;
	public const int ABN_SLEEP_REGIST_PT = 252;
	public const int ABN_PARALYSIS_REGIST_PT = 253;
	public const int ABN_CONFUSION_REGIST_PT = 254;
	public const int ABN_DARK_REGIST_PT = 255;
	public const int ENEMY_HP_DOWN = 301;
	public const int ENEMY_MP_DOWN = 302;
	public const int ENEMY_ATK_DOWN = 303;
	public const int ENEMY_DEF_DOWN = 304;
	public const int ENEMY_MAG_DOWN = 305;
	public const int ENEMY_AGI_DOWN = 306;
	public const int FAIRY_DAMAGE_UP = 401;
	public const int NATURE_DAMAGE_UP = 402;
	public const int ARMOR_DAMAGE_UP = 403;
	public const int BEAST_DAMAGE_UP = 404;
	public const int MAJIN_DAMAGE_UP = 405;
	public const int DRAGON_DAMAGE_UP = 406;
	public const int INSECT_DAMAGE_UP = 407;
	public const int UNDEAD_DAMAGE_UP = 408;
	public const int GRABOSS_DAMAGE_UP = 409;
	public const int CRITICAL_RATE_UP = 501;
	public const int GUARD_RATE_UP = 502;
	public const int HEAL_PARAM_UP = 503;
	public const int SP_ATK_UP = 504;
	public const int ENDURE_RATE_UP = 506;
	public const int HP_ABSORB_RATE_UP = 507;
	public const int MP_ABSORB_RATE_UP = 508;
	public const int DAMAGE_ONE_DIGIT_ZERO = 509;
	public const int DAMAGE_UPON_ONE_DIGIT_ZERO = 510;
	public const int ATK_FEVER_UP = 511;
	public const int ATK_FEVER_KEEP = 512;
	public const int SKILL_REGIST = 520;
	public const int BTL_START_USE_COMMAND = 531;
	public const int DUNGEON_DAMAGE_UP_1 = 541;
	public const int DUNGEON_DAMAGE_UP_2 = 542;
	public const int BTL_END = 600;
	public const int ENC_RATE_UP = 601;
	public const int MAKE_TIME_PLUS = 603;
	public const int MAKE_QUALITY_PLUS = 604;
	public const int MATERIAL_EQUIPMENT = 605;
	/// <summary>
	/// Each _S code is its base code plus 10000: HP_PLUS 1 becomes 10001, ELE_ALL_REGIST 106
	/// becomes 10106, and CRITICAL_RATE_UP 501 becomes 10501.
	/// </summary>
	public const int HP_PLUS_S = 10001;
	public const int MP_PLUS_S = 10002;
	public const int ATK_PLUS_S = 10005;
	public const int DEF_PLUS_S = 10006;
	public const int MAG_PLUS_S = 10007;
	public const int ELE_ALL_REGIST_S = 10106;
	public const int CRITICAL_RATE_UP_S = 10501;
	public const int HEAL_PARAM_UP_S = 10503;
	public const int ENDURE_RATE_UP_S = 10506;
	public const int HP_ABSORB_RATE_UP_S = 10507;
	public const int SPECIAL_EXP_BONUS = 20001;
	/// <summary>
	/// NUM is the literal 97 and is far below the largest code, 20001, so it cannot bound an array
	/// indexed by these values.
	/// </summary>
	public const int NUM = 97;
}
