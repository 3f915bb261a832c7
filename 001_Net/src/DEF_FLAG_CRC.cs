/*
 * Defines named 32-bit unsigned keys for four flag groups (FLAG_BIT, FLAG_INT, FLAG_TIME and
 * FLAG_LBIT), each in its own region. Each region opens with a pair of int zero entries for
 * unknown and invalid and closes with an int count. The class has only const members, so it holds
 * no state and callers need no call order; they read the keys as compile-time values. Each group's
 * NUM equals the number of uint constants listed in that group, its DUMMY entry included. The
 * three groups that have a DUMMY entry share one value for it. No listed key is zero, so the zero
 * entries never match a real key.
 */
using UnityEngine;

/// <summary>
/// Every member is a public const, which C# copies into each referencing caller at compile time, so
/// changing a value here takes effect in other assemblies only after they are rebuilt.
/// </summary>
public class DEF_FLAG_CRC
{
#region FLAG_BIT
	/// <summary>
	/// UNKNOWN and INVALID are typed int while the keys are uint; a constant int 0 converts
	/// implicitly to uint, so either can be compared with or stored in a uint key without a cast.
	/// </summary>
	public const int GBIT_UNKNOWN = 0;
	/// <summary>
	/// INVALID equals UNKNOWN, so no value test can tell the two apart; code that checks for one
	/// also matches the other.
	/// </summary>
	public const int GBIT_INVALID = 0;
	/// <summary>
	/// GBIT_DUMMY has the same value as GINT_DUMMY and GTIME_DUMMY, so a key with that value does
	/// not by itself show which group it came from; the group has to be known from context.
	/// </summary>
	public const uint GBIT_DUMMY = 1341452863u;
	/// <summary>
	/// Keys follow no numeric order: GBIT_GAME_START and the next entry differ by 11439376, so a
	/// key cannot serve as an index or a range bound.
	/// </summary>
	public const uint GBIT_GAME_START = 2907319296u;
	public const uint GBIT_ENABLE_BTL_LOSE_TALK = 2895879920u;
	public const uint GBIT_TRIAL_JUMP = 1671042103u;
	/// <summary>
	/// The MAP_VISIT entries use the same map suffixes as the LBIT_MAP_OPEN entries but with other
	/// values: T01010100 is 2358087712 here and 2316203061 as LBIT_MAP_OPEN. A key from one group
	/// therefore cannot stand in for the other.
	/// </summary>
	public const uint GBIT_MAP_VISIT_T01010100 = 2358087712u;
	public const uint GBIT_MAP_VISIT_T01020100 = 3408784112u;
	public const uint GBIT_MAP_VISIT_T01030100 = 4132291392u;
	public const uint GBIT_MAP_VISIT_T01040100 = 1148002128u;
	public const uint GBIT_MAP_VISIT_T01050100 = 2030909152u;
	public const uint GBIT_MAP_VISIT_T01060100 = 1051544624u;
	public const uint GBIT_MAP_VISIT_D01011100 = 2565977396u;
	public const uint GBIT_MAP_VISIT_D01021100 = 3746680804u;
	public const uint GBIT_MAP_VISIT_D01031100 = 3794921044u;
	public const uint GBIT_MAP_VISIT_D01031200 = 3765917709u;
	public const uint GBIT_MAP_VISIT_D01041100 = 1343306308u;
	public const uint GBIT_MAP_VISIT_D01051100 = 1836127220u;
	public const uint GBIT_MAP_VISIT_D01071100 = 397492372u;
	public const uint GBIT_MAP_VISIT_D01081100 = 2514605893u;
	public const uint GBIT_MAP_VISIT_D01091100 = 2827091701u;
	/// <summary>
	/// T01010200 is declared among the D entries rather than with the other T entries; declaration
	/// order has no effect on the values or on GBIT_NUM.
	/// </summary>
	public const uint GBIT_MAP_VISIT_T01010200 = 2395680377u;
	public const uint GBIT_MAP_VISIT_D01062100 = 946128586u;
	public const uint GBIT_MAP_VISIT_D01112100 = 1092143487u;
	public const uint GBIT_MAP_VISIT_D01112200 = 1130264358u;
	public const uint GBIT_MAP_VISIT_D01061100 = 718367012u;
	public const uint GBIT_MAP_VISIT_D01061200 = 681039741u;
	public const uint GBIT_MAP_VISIT_T01030200 = 4094393625u;
	/// <summary>
	/// SKILL_RUNE_GET entries fall into blocks by the middle digits of the suffix: 0800, 0803,
	/// 0804, 0805 and 0806. The step between neighbours is not constant; the first three differ by
	/// minus 38178359 and then plus 29514185. As a result, no key can be computed from the one
	/// beside it.
	/// </summary>
	public const uint GBIT_SKILL_RUNE_GET_080000101 = 3663701870u;
	public const uint GBIT_SKILL_RUNE_GET_080000201 = 3625523511u;
	public const uint GBIT_SKILL_RUNE_GET_080000301 = 3655037696u;
	public const uint GBIT_SKILL_RUNE_GET_080000401 = 3700712837u;
	public const uint GBIT_SKILL_RUNE_GET_080000501 = 3713404850u;
	public const uint GBIT_SKILL_RUNE_GET_080000601 = 3742413291u;
	public const uint GBIT_SKILL_RUNE_GET_080000701 = 3738360796u;
	public const uint GBIT_SKILL_RUNE_GET_080000801 = 3582893281u;
	public const uint GBIT_SKILL_RUNE_GET_080000901 = 3561813718u;
	public const uint GBIT_SKILL_RUNE_GET_080300101 = 1556862400u;
	public const uint GBIT_SKILL_RUNE_GET_080300201 = 1586326425u;
	public const uint GBIT_SKILL_RUNE_GET_080300301 = 1599013294u;
	public const uint GBIT_SKILL_RUNE_GET_080300401 = 1509955371u;
	public const uint GBIT_SKILL_RUNE_GET_080400101 = 1104078200u;
	public const uint GBIT_SKILL_RUNE_GET_080400201 = 1133009697u;
	public const uint GBIT_SKILL_RUNE_GET_080400301 = 1112158486u;
	public const uint GBIT_SKILL_RUNE_GET_080400401 = 1191520147u;
	public const uint GBIT_SKILL_RUNE_GET_080500101 = 2324838109u;
	public const uint GBIT_SKILL_RUNE_GET_080500201 = 2295629956u;
	public const uint GBIT_SKILL_RUNE_GET_080500301 = 2299978419u;
	public const uint GBIT_SKILL_RUNE_GET_080500401 = 2354705462u;
	public const uint GBIT_SKILL_RUNE_GET_080600101 = 201737331u;
	public const uint GBIT_SKILL_RUNE_GET_080600201 = 239139370u;
	public const uint GBIT_SKILL_RUNE_GET_080600301 = 260214813u;
	public const uint GBIT_SKILL_RUNE_GET_080600401 = 181241496u;
	public const uint GBIT_SKILL_RUNE_GET_080600501 = 185593007u;
	/// <summary>
	/// The TUTRIAL_MSG entries are not declared in ascending order. 0017 follows 0015, MAKE_PUZZLE
	/// sits between 0017 and 0018, 9101 to 9104 come before 0045, and 0001 to 0003 close the block.
	/// </summary>
	public const uint GBIT_TUTRIAL_MEDAL_THROW = 1598110662u;
	public const uint GBIT_TUTRIAL_EQUIP = 478801252u;
	public const uint GBIT_TUTRIAL_MSG_0004 = 2862847766u;
	public const uint GBIT_TUTRIAL_MSG_0005 = 3718555520u;
	public const uint GBIT_TUTRIAL_MSG_0006 = 1152251450u;
	public const uint GBIT_TUTRIAL_MSG_0007 = 866829996u;
	public const uint GBIT_TUTRIAL_MSG_0008 = 2736118589u;
	public const uint GBIT_TUTRIAL_MSG_0009 = 3558009771u;
	public const uint GBIT_TUTRIAL_MSG_0010 = 3033883214u;
	public const uint GBIT_TUTRIAL_MSG_0011 = 3285340888u;
	public const uint GBIT_TUTRIAL_MSG_0012 = 1524302690u;
	public const uint GBIT_TUTRIAL_MSG_0013 = 769405940u;
	public const uint GBIT_TUTRIAL_MSG_0014 = 3015222871u;
	public const uint GBIT_TUTRIAL_MSG_0015 = 3300890305u;
	public const uint GBIT_TUTRIAL_MSG_0017 = 716306413u;
	public const uint GBIT_TUTRIAL_MAKE_PUZZLE = 1944033068u;
	public const uint GBIT_TUTRIAL_MSG_0018 = 3121539708u;
	public const uint GBIT_TUTRIAL_MSG_0019 = 3439975146u;
	public const uint GBIT_TUTRIAL_MSG_0020 = 2683842957u;
	public const uint GBIT_TUTRIAL_MSG_0021 = 3909026075u;
	public const uint GBIT_TUTRIAL_MSG_0023 = 116482103u;
	public const uint GBIT_TUTRIAL_MSG_0024 = 2559964564u;
	public const uint GBIT_TUTRIAL_MSG_0025 = 4019373314u;
	public const uint GBIT_TUTRIAL_MSG_0026 = 1989907640u;
	public const uint GBIT_TUTRIAL_MSG_0027 = 27042862u;
	public const uint GBIT_TUTRIAL_MSG_0028 = 2435037631u;
	public const uint GBIT_TUTRIAL_MSG_0029 = 3861154089u;
	public const uint GBIT_TUTRIAL_MSG_0030 = 2263023820u;
	public const uint GBIT_TUTRIAL_MSG_0031 = 4058263642u;
	public const uint GBIT_TUTRIAL_MSG_0032 = 1760387552u;
	public const uint GBIT_TUTRIAL_MSG_0033 = 535449974u;
	public const uint GBIT_TUTRIAL_MSG_0034 = 2173617365u;
	public const uint GBIT_TUTRIAL_MSG_0035 = 4136236099u;
	public const uint GBIT_TUTRIAL_MSG_0036 = 1870702073u;
	public const uint GBIT_TUTRIAL_MSG_0037 = 411538799u;
	public const uint GBIT_TUTRIAL_MSG_0038 = 2285406462u;
	public const uint GBIT_TUTRIAL_MSG_0039 = 4282366056u;
	public const uint GBIT_TUTRIAL_MSG_0040 = 3382875659u;
	public const uint GBIT_TUTRIAL_MSG_0041 = 3198527133u;
	public const uint GBIT_TUTRIAL_MSG_0042 = 665646887u;
	public const uint GBIT_TUTRIAL_MSG_0043 = 1353435057u;
	public const uint GBIT_TUTRIAL_MSG_0044 = 3469693458u;
	/// <summary>
	/// The 91xx entries share one flat list with the 00xx entries; nothing here separates them, and
	/// all of them count toward GBIT_NUM.
	/// </summary>
	public const uint GBIT_TUTRIAL_MSG_9101 = 2785232420u;
	public const uint GBIT_TUTRIAL_MSG_9102 = 1057626014u;
	public const uint GBIT_TUTRIAL_MSG_9103 = 1208821512u;
	public const uint GBIT_TUTRIAL_MSG_9104 = 3597251243u;
	public const uint GBIT_TUTRIAL_MSG_0045 = 3116917380u;
	/// <summary>
	/// These three low-numbered message keys come last in the block; their position changes
	/// nothing, but moving an entry to another region would change two NUM counts.
	/// </summary>
	public const uint GBIT_TUTRIAL_MSG_0001 = 3670631321u;
	public const uint GBIT_TUTRIAL_MSG_0002 = 1136669219u;
	public const uint GBIT_TUTRIAL_MSG_0003 = 885457589u;
	/// <summary>
	/// ACHIEVEMENT_CLEAR entries are ordinary GBIT keys, with the same type and counting as every
	/// other entry in this region.
	/// </summary>
	public const uint GBIT_ACHIEVEMENT_CLEAR_CHAPTER01 = 3590074813u;
	public const uint GBIT_ACHIEVEMENT_CLEAR_CHAPTER02 = 1291149319u;
	public const uint GBIT_ACHIEVEMENT_CLEAR_CHAPTER03 = 1005736081u;
	public const uint GBIT_ACHIEVEMENT_CLEAR_BOSS01 = 2800400401u;
	public const uint GBIT_ACHIEVEMENT_CLEAR_BUTTLE01 = 3754394412u;
	public const uint GBIT_ACHIEVEMENT_CLEAR_MAKE01 = 1703547927u;
	public const uint GBIT_ACHIEVEMENT_CLEAR_QUEST01 = 2627335212u;
	public const uint GBIT_ACHIEVEMENT_CLEAR_JOB01 = 3628247140u;
	public const uint GBIT_ACHIEVEMENT_CLEAR_DUNGEON01 = 2579054086u;
	public const uint GBIT_ACHIEVEMENT_CLEAR_TURTLE01 = 3007994013u;
	/// <summary>
	/// The IS_FIRST entries are plain GBIT keys, and their values bear no arithmetic relation to
	/// each other.
	/// </summary>
	public const uint GBIT_IS_FIRST_EQUIP_CHANGE = 1797560226u;
	public const uint GBIT_IS_FIRST_VISITED_CASTLE = 2215353965u;
	public const uint GBIT_IS_FIRST_DUNGEON_ROUTE_CREATE = 132571029u;
	/// <summary>
	/// GBIT_DUMMY_DUNGEON_RANK_OPEN is a separate key from GBIT_DUMMY, with its own value
	/// 3892060992, and counts toward GBIT_NUM.
	/// </summary>
	public const uint GBIT_DUMMY_DUNGEON_RANK_OPEN = 3892060992u;
	/// <summary>
	/// GBIT_NUM is 116, the number of uint keys from GBIT_DUMMY through
	/// GBIT_DUMMY_DUNGEON_RANK_OPEN; the two int zero entries are not counted. It is a count, not
	/// the largest key, so it cannot bound key values. Adding or removing a uint key in this region
	/// needs this number changed to match.
	/// </summary>
	public const int GBIT_NUM = 116;
#endregion
#region FLAG_INT
	/// <summary>
	/// FLAG_INT repeats the FLAG_BIT layout: the int zero pair, a DUMMY key, the real keys, then a
	/// count.
	/// </summary>
	public const int GINT_UNKNOWN = 0;
	public const int GINT_INVALID = 0;
	public const uint GINT_DUMMY = 1341452863u;
	/// <summary>
	/// GINT_DATA_VER_ALL and GINT_WORLD_SHUFFLE_DATA are the only keys in this group besides
	/// GINT_DUMMY.
	/// </summary>
	public const uint GINT_DATA_VER_ALL = 4207146723u;
	public const uint GINT_WORLD_SHUFFLE_DATA = 2889439771u;
	/// <summary>
	/// GINT_NUM is 3: GINT_DUMMY plus the two keys above it.
	/// </summary>
	public const int GINT_NUM = 3;
#endregion
#region FLAG_TIME
	/// <summary>
	/// FLAG_TIME uses the same layout, and its DUMMY again equals the other DUMMY values.
	/// </summary>
	public const int GTIME_UNKNOWN = 0;
	public const int GTIME_INVALID = 0;
	public const uint GTIME_DUMMY = 1341452863u;
	public const uint GTIME_STAMINA_HEAL = 274273496u;
	public const uint GTIME_WARLOCK_COIN = 3984509780u;
	public const uint GTIME_BOOST_MUSHROOM = 2018891364u;
	public const uint GTIME_FORTUNE = 2138826255u;
	public const uint GTIME_TOWN_TURTLE = 1181840164u;
	public const uint GTIME_TOWN_MUSHROOM = 414374271u;
	public const uint GTIME_TOWN_AUCTION = 3490648394u;
	public const uint GTIME_TOWN_RARE_METAL = 434104260u;
	public const uint GTIME_TOWN_PRESENT = 4082584270u;
	public const uint GTIME_TOWN_REWARD_RECIVE = 233640190u;
	public const uint GTIME_TOWN_REWARD_SUBDUE = 1025045292u;
	/// <summary>
	/// The NPC_SHUFFLE suffixes 1010103, 1020103, 1030103, 1040101, 1050105 and 1060101 also appear
	/// on LBIT_TOWN_SPOT_ENABLE keys, but with different values. For example, 1010103 is 2285883510
	/// here and 3369522635 there, so the two cannot be swapped.
	/// </summary>
	public const uint GTIME_NPC_SHUFFLE_1010103 = 2285883510u;
	public const uint GTIME_NPC_SHUFFLE_1020103 = 3483347622u;
	public const uint GTIME_NPC_SHUFFLE_1030103 = 4076831510u;
	public const uint GTIME_NPC_SHUFFLE_1040101 = 2932948522u;
	public const uint GTIME_NPC_SHUFFLE_1050105 = 2497500035u;
	public const uint GTIME_NPC_SHUFFLE_1060101 = 3557911882u;
	/// <summary>
	/// GTIME_WORLD_SHUFFLE_REMINE shares part of its name with GINT_WORLD_SHUFFLE_DATA and the LBIT
	/// world shuffle keys, yet each has its own value in its own group.
	/// </summary>
	public const uint GTIME_WORLD_SHUFFLE_REMINE = 2801406115u;
	public const uint GTIME_JIBANYAN_PRE_TALK_TIME = 1072713515u;
	/// <summary>
	/// GTIME_NUM is 20: GTIME_DUMMY plus the nineteen keys from GTIME_STAMINA_HEAL through the last
	/// entry before this count.
	/// </summary>
	public const int GTIME_NUM = 20;
#endregion
#region FLAG_LBIT
	/// <summary>
	/// Unlike the other three groups, FLAG_LBIT has no DUMMY key, so its count covers only real
	/// keys.
	/// </summary>
	public const int LBIT_UNKNOWN = 0;
	public const int LBIT_INVALID = 0;
	/// <summary>
	/// MAIN_MENU_ENABLE numbers 100 to 106, 200 to 202 and 300 to 302 are declared here, while 107
	/// to 109 and 203 sit near the end of the region, so the set is split across two places.
	/// </summary>
	public const uint LBIT_MAIN_MENU_ENABLE_100 = 2518397338u;
	public const uint LBIT_MAIN_MENU_ENABLE_101 = 3776741644u;
	public const uint LBIT_MAIN_MENU_ENABLE_102 = 2014695606u;
	public const uint LBIT_MAIN_MENU_ENABLE_103 = 252895264u;
	public const uint LBIT_MAIN_MENU_ENABLE_104 = 2440459651u;
	public const uint LBIT_MAIN_MENU_ENABLE_105 = 3866182933u;
	public const uint LBIT_MAIN_MENU_ENABLE_106 = 2138576047u;
	public const uint LBIT_MAIN_MENU_ENABLE_200 = 2489126851u;
	public const uint LBIT_MAIN_MENU_ENABLE_201 = 3814342485u;
	public const uint LBIT_MAIN_MENU_ENABLE_202 = 2052288239u;
	public const uint LBIT_MAIN_MENU_ENABLE_300 = 2510251508u;
	public const uint LBIT_MAIN_MENU_ENABLE_301 = 3801634146u;
	public const uint LBIT_MAIN_MENU_ENABLE_302 = 2073101528u;
	/// <summary>
	/// The BAG_BUTTON keys, like every LBIT entry, are plain uint constants whose values are
	/// neither ordered nor contiguous.
	/// </summary>
	public const uint LBIT_BAG_BUTTON_BAG = 2502116244u;
	public const uint LBIT_BAG_BUTTON_MYCHARA = 3804350278u;
	public const uint LBIT_BAG_BUTTON_PURPOSE = 2383334439u;
	public const uint LBIT_BAG_BUTTON_MAKE = 3975893278u;
	public const uint LBIT_BAG_BUTTON_MYHOME = 2348775873u;
	/// <summary>
	/// LBIT_IS_ENABLE_WORLD_SHUFFLE and LBIT_IS_ENABLE_WORLD_SHUFFLE_PLAY, declared further down,
	/// are separate keys with values 3602833424 and 2912012696.
	/// </summary>
	public const uint LBIT_IS_ENABLE_WORLD_SHUFFLE = 3602833424u;
	public const uint LBIT_UNLOCK_SYS_GROUND_BOSS = 4197798960u;
	public const uint LBIT_UNLOCK_SYS_RIDE = 4038601630u;
	public const uint LBIT_UNLOCK_SYS_GREAT_MAGIC_STONE = 2095693817u;
	public const uint LBIT_UNLOCK_SYS_PRIZE = 3234292225u;
	public const uint LBIT_UNLOCK_SYS_LOT = 3850867531u;
	public const uint LBIT_UNLOCK_SYS_TURTOISE_RACE = 3913149745u;
	public const uint LBIT_UNLOCK_SYS_WONDER_MUSHROOM = 3447086296u;
	public const uint LBIT_UNLOCK_SYS_AUCTION = 3435718926u;
	public const uint LBIT_UNLOCK_SYS_MYSTERY_FIREPLACE = 159580991u;
	public const uint LBIT_UNLOCK_SYS_TRIBUTE = 4029755963u;
	public const uint LBIT_UNLOCK_SYS_GAMAZON = 4056455260u;
	public const uint LBIT_UNLOCK_SYS_FORTUNE = 1834482322u;
	public const uint LBIT_IS_ENABLE_WORLD_SHUFFLE_PLAY = 2912012696u;
	public const uint LBIT_IS_GRAND_BOSS_OPEN = 1971009204u;
	public const uint LBIT_UNLOCK_SYS_CAMP = 2853246334u;
	public const uint LBIT_IS_ENABLE_CAMP = 3274087759u;
	/// <summary>
	/// The four LEVEL_CAP keys differ only in the JOB number of their names, and their values give
	/// no way to derive one from another.
	/// </summary>
	public const uint LBIT_UNLOCK_LEVEL_CAP_JOB_01_01 = 3690619439u;
	public const uint LBIT_UNLOCK_LEVEL_CAP_JOB_02_01 = 3377450433u;
	public const uint LBIT_UNLOCK_LEVEL_CAP_JOB_03_01 = 1911794340u;
	public const uint LBIT_UNLOCK_LEVEL_CAP_JOB_04_01 = 3961819677u;
	/// <summary>
	/// LBIT_MAP_OPEN lists the same map suffixes as GBIT_MAP_VISIT except T01030200, which has only
	/// a visit key.
	/// </summary>
	public const uint LBIT_MAP_OPEN_T01010100 = 2316203061u;
	public const uint LBIT_MAP_OPEN_T01010200 = 2286471788u;
	public const uint LBIT_MAP_OPEN_T01020100 = 3450736357u;
	public const uint LBIT_MAP_OPEN_T01030100 = 4040042325u;
	public const uint LBIT_MAP_OPEN_T01040100 = 1122958149u;
	public const uint LBIT_MAP_OPEN_T01050100 = 2140066549u;
	public const uint LBIT_MAP_OPEN_T01060100 = 942581797u;
	public const uint LBIT_MAP_OPEN_D01011100 = 2658292001u;
	public const uint LBIT_MAP_OPEN_D01021100 = 3654429681u;
	public const uint LBIT_MAP_OPEN_D01031100 = 3836871233u;
	public const uint LBIT_MAP_OPEN_D01031200 = 3874798616u;
	public const uint LBIT_MAP_OPEN_D01041100 = 1452465745u;
	public const uint LBIT_MAP_OPEN_D01051100 = 1811085281u;
	public const uint LBIT_MAP_OPEN_D01071100 = 288531585u;
	public const uint LBIT_MAP_OPEN_D01081100 = 2472686416u;
	public const uint LBIT_MAP_OPEN_D01091100 = 2919373536u;
	public const uint LBIT_MAP_OPEN_D01062100 = 1055335135u;
	public const uint LBIT_MAP_OPEN_D01112100 = 1201352042u;
	public const uint LBIT_MAP_OPEN_D01112200 = 1172149043u;
	public const uint LBIT_MAP_OPEN_D01061100 = 743607601u;
	public const uint LBIT_MAP_OPEN_D01061200 = 773075816u;
	/// <summary>
	/// The POINT_OPEN suffixes are not in numeric order, and 0660, 0870 and 0610 have _1 and _2
	/// variants, each its own key. 0610 appears only in its variant forms.
	/// </summary>
	public const uint LBIT_POINT_OPEN_PF01_0450 = 3795473333u;
	public const uint LBIT_POINT_OPEN_PF01_0250 = 3870764807u;
	public const uint LBIT_POINT_OPEN_PF01_0350 = 3883222320u;
	public const uint LBIT_POINT_OPEN_PF01_0430 = 3026252851u;
	public const uint LBIT_POINT_OPEN_PF01_0630 = 3085181021u;
	public const uint LBIT_POINT_OPEN_PF01_0640 = 4171609754u;
	public const uint LBIT_POINT_OPEN_PF01_0710 = 2215651560u;
	public const uint LBIT_POINT_OPEN_PF01_0520 = 2897850181u;
	public const uint LBIT_POINT_OPEN_PF01_0660 = 3398685720u;
	public const uint LBIT_POINT_OPEN_PF01_0870 = 3642148947u;
	public const uint LBIT_POINT_OPEN_PF01_0990 = 1180143594u;
	public const uint LBIT_POINT_OPEN_PF01_0660_1 = 780212057u;
	public const uint LBIT_POINT_OPEN_PF01_0660_2 = 3079161571u;
	public const uint LBIT_POINT_OPEN_PF01_0870_1 = 688770653u;
	public const uint LBIT_POINT_OPEN_PF01_0870_2 = 2953093095u;
	public const uint LBIT_POINT_OPEN_PF01_0610_1 = 3008770016u;
	public const uint LBIT_POINT_OPEN_PF01_0610_2 = 710901338u;
	/// <summary>
	/// LBIT_TOWN_SUB_SPOT_ENABLE_HERO stands apart from the numbered TOWN_SPOT_ENABLE keys that
	/// follow it.
	/// </summary>
	public const uint LBIT_TOWN_SUB_SPOT_ENABLE_HERO = 3486491042u;
	/// <summary>
	/// TOWN_SPOT_ENABLE keys run from 1010101 to 1060110, then 10102xx and 10302xx. Some spots also
	/// have a _SHOP key, and 1010205 additionally has _03, _04 and _05 keys, each a separate value.
	/// </summary>
	public const uint LBIT_TOWN_SPOT_ENABLE_1010101 = 651736295u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010102 = 3218203997u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010103 = 3369522635u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010104 = 1454522472u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010105 = 565539070u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010106 = 3099337028u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010107 = 3485143506u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010108 = 1594100803u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1020101 = 1635307063u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1020101_SHOP = 1389928980u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1020102 = 4168195981u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1020103 = 2406919963u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1020104 = 286407352u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1020105 = 1712654894u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1020106 = 4280048532u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1020107 = 2283498242u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030101 = 1545136007u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030102 = 3306272317u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030103 = 2987820715u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030104 = 745673480u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030105 = 1534403486u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030105_SHOP = 646679356u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030106 = 3262935588u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030107 = 3044754098u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1040101 = 3996662679u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1040102 = 1999727149u;
	/// <summary>
	/// At 3562171 this is the smallest key in the file and still above zero, so the int zero
	/// entries stay distinct from every listed key.
	/// </summary>
	public const uint LBIT_TOWN_SPOT_ENABLE_1040103 = 3562171u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1040104 = 2656227096u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1040104_SHOP = 252396512u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1040105 = 3914727310u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1040106 = 1885122100u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1040107 = 123444898u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1050101 = 3545764391u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1050102 = 1246839709u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1050103 = 1029075723u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1050103_SHOP = 4258011238u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1050104 = 2738022056u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1050105 = 3560298046u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1050106 = 1295812484u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1050107 = 976992018u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060101 = 2499307767u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060102 = 233912653u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060103 = 2062944731u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060104 = 3834813560u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060105 = 2476059886u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060106 = 178060628u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060107 = 2107362754u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060108 = 3978612819u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060109 = 2586042565u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1060110 = 4209273120u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010201 = 614337214u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010202 = 3180813060u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010203 = 3398462354u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010205 = 603180711u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010205_SHOP = 2901499106u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010205_03 = 1439561178u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010205_04 = 3416875129u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1010205_05 = 3165540591u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030201 = 1583241694u;
	public const uint LBIT_TOWN_SPOT_ENABLE_1030202 = 3344369764u;
	/// <summary>
	/// There are eleven UNLOCK_DUG_LOT keys, one per suffix from 1011100 to 1091100, with 1031200
	/// and 1061200 as second entries beside 1031100 and 1061100.
	/// </summary>
	public const uint LBIT_UNLOCK_DUG_LOT_1011100 = 601097123u;
	public const uint LBIT_UNLOCK_DUG_LOT_1021100 = 1685354867u;
	public const uint LBIT_UNLOCK_DUG_LOT_1031100 = 1494503619u;
	public const uint LBIT_UNLOCK_DUG_LOT_1031200 = 1532161690u;
	public const uint LBIT_UNLOCK_DUG_LOT_1041100 = 3946089683u;
	public const uint LBIT_UNLOCK_DUG_LOT_1051100 = 3595871587u;
	public const uint LBIT_UNLOCK_DUG_LOT_1061100 = 2448744371u;
	public const uint LBIT_UNLOCK_DUG_LOT_1061200 = 2477941226u;
	public const uint LBIT_UNLOCK_DUG_LOT_1071100 = 2895443459u;
	public const uint LBIT_UNLOCK_DUG_LOT_1081100 = 784622034u;
	public const uint LBIT_UNLOCK_DUG_LOT_1091100 = 329533538u;
	/// <summary>
	/// Tutorial quest progress and completion are separate keys: QUEST02 has both a progressing and
	/// a complete key, while QUEST01 has only a progressing one.
	/// </summary>
	public const uint LBIT_IS_PROGRESSING_TUTORIAL_QUEST01 = 2376813886u;
	public const uint LBIT_IS_PROGRESSING_TUTORIAL_QUEST02 = 346168452u;
	public const uint LBIT_IS_COMPLETE_TUTORIAL_QUEST02 = 2301847202u;
	public const uint LBIT_IS_ENABLE_DAIMASEKI_CANCEL = 1072967082u;
	/// <summary>
	/// MAP_UNLOCK_VISIT covers three D map suffixes, each with a value different from both the
	/// MAP_VISIT and the MAP_OPEN key for that suffix. For D01011100 these are 2049652700,
	/// 2565977396 and 2658292001.
	/// </summary>
	public const uint LBIT_MAP_UNLOCK_VISIT_D01011100 = 2049652700u;
	public const uint LBIT_MAP_UNLOCK_VISIT_D01021100 = 1032539404u;
	public const uint LBIT_MAP_UNLOCK_VISIT_D01061100 = 3356224460u;
	/// <summary>
	/// These MAIN_MENU_ENABLE entries continue the 100 and 200 series begun at the top of the
	/// region.
	/// </summary>
	public const uint LBIT_MAIN_MENU_ENABLE_107 = 142550073u;
	public const uint LBIT_MAIN_MENU_ENABLE_108 = 2562734504u;
	public const uint LBIT_MAIN_MENU_ENABLE_109 = 4022798654u;
	public const uint LBIT_MAIN_MENU_ENABLE_203 = 223633017u;
	/// <summary>
	/// LBIT_GAME_START_CHECK is a different key from GBIT_GAME_START, 2542728416 against
	/// 2907319296, and belongs to the LBIT group.
	/// </summary>
	public const uint LBIT_GAME_START_CHECK = 2542728416u;
	/// <summary>
	/// LBIT_NUM is 161, the count of uint keys from LBIT_MAIN_MENU_ENABLE_100 through
	/// LBIT_GAME_START_CHECK. With no DUMMY here, every counted entry is a real key, and the number
	/// must be kept matched to the list whenever entries change.
	/// </summary>
	public const int LBIT_NUM = 161;
#endregion
}
