/// <summary>
/// Gives battle commands fixed int IDs, so other code can store, compare or switch on a command by
/// number. Most values follow one digit layout: the first two digits set the kind of command, the
/// next three the group and the last three the entry, so PLAYER_SKILL_003002 is 12003002. Every
/// member is a C# const, so its value is compiled into each caller, and changing one means
/// rebuilding those callers. Declaration order carries no meaning; only the values do.
/// </summary>
public class DEF_BTL_CMD_DEF
{
	/// <summary>
	/// UNKNOWN and INVALID share the value 0, so no comparison can tell them apart, and a switch
	/// with a case label for each would fail to compile as a duplicate label.
	/// </summary>
	public const int UNKNOWN = 0;
	public const int INVALID = 0;
	/// <summary>
	/// The base player attack sits in group 000. The variants below keep prefix 11 and put the
	/// variant number in the middle three digits, so PLAYER_ATTACK_004001 is 11, 004, 001, that is
	/// 11004001.
	/// </summary>
	public const int PLAYER_ATTACK = 11000001;
	public const int PLAYER_ATTACK_001001 = 11001001;
	public const int PLAYER_ATTACK_002001 = 11002001;
	public const int PLAYER_ATTACK_003001 = 11003001;
	public const int PLAYER_ATTACK_004001 = 11004001;
	public const int PLAYER_ATTACK_005001 = 11005001;
	public const int PLAYER_ATTACK_006001 = 11006001;
	public const int PLAYER_ATTACK_007001 = 11007001;
	public const int PLAYER_ATTACK_008001 = 11008001;
	/// <summary>
	/// Player skills use prefix 12. Group 000 holds entries 1 to 9, and groups 001 to 004 each hold
	/// four entries, so PLAYER_SKILL_002003 is 12002003.
	/// </summary>
	public const int PLAYER_SKILL_000001 = 12000001;
	public const int PLAYER_SKILL_000002 = 12000002;
	public const int PLAYER_SKILL_000003 = 12000003;
	public const int PLAYER_SKILL_000004 = 12000004;
	public const int PLAYER_SKILL_000005 = 12000005;
	public const int PLAYER_SKILL_000006 = 12000006;
	public const int PLAYER_SKILL_000007 = 12000007;
	public const int PLAYER_SKILL_000008 = 12000008;
	public const int PLAYER_SKILL_000009 = 12000009;
	public const int PLAYER_SKILL_001001 = 12001001;
	public const int PLAYER_SKILL_001002 = 12001002;
	public const int PLAYER_SKILL_001003 = 12001003;
	public const int PLAYER_SKILL_001004 = 12001004;
	public const int PLAYER_SKILL_002001 = 12002001;
	public const int PLAYER_SKILL_002002 = 12002002;
	public const int PLAYER_SKILL_002003 = 12002003;
	public const int PLAYER_SKILL_002004 = 12002004;
	public const int PLAYER_SKILL_003001 = 12003001;
	public const int PLAYER_SKILL_003002 = 12003002;
	public const int PLAYER_SKILL_003003 = 12003003;
	public const int PLAYER_SKILL_003004 = 12003004;
	public const int PLAYER_SKILL_004001 = 12004001;
	public const int PLAYER_SKILL_004002 = 12004002;
	public const int PLAYER_SKILL_004003 = 12004003;
	public const int PLAYER_SKILL_004004 = 12004004;
	/// <summary>
	/// Player items use prefix 14, all in group 000. Entries run 1 to 17 and then 101 to 106, so
	/// the values cannot serve as dense array indices without a lookup.
	/// </summary>
	public const int PLAYER_ITEM_000001 = 14000001;
	public const int PLAYER_ITEM_000002 = 14000002;
	public const int PLAYER_ITEM_000003 = 14000003;
	public const int PLAYER_ITEM_000004 = 14000004;
	public const int PLAYER_ITEM_000005 = 14000005;
	public const int PLAYER_ITEM_000006 = 14000006;
	public const int PLAYER_ITEM_000007 = 14000007;
	public const int PLAYER_ITEM_000008 = 14000008;
	public const int PLAYER_ITEM_000010 = 14000010;
	public const int PLAYER_ITEM_000011 = 14000011;
	public const int PLAYER_ITEM_000012 = 14000012;
	public const int PLAYER_ITEM_000013 = 14000013;
	public const int PLAYER_ITEM_000014 = 14000014;
	public const int PLAYER_ITEM_000015 = 14000015;
	public const int PLAYER_ITEM_000016 = 14000016;
	public const int PLAYER_ITEM_000017 = 14000017;
	public const int PLAYER_ITEM_000101 = 14000101;
	public const int PLAYER_ITEM_000102 = 14000102;
	public const int PLAYER_ITEM_000103 = 14000103;
	public const int PLAYER_ITEM_000104 = 14000104;
	public const int PLAYER_ITEM_000105 = 14000105;
	public const int PLAYER_ITEM_000106 = 14000106;
	/// <summary>
	/// Declared after the 101-series entries but valued 14000009, between PLAYER_ITEM_000008 and
	/// PLAYER_ITEM_000010. The position of a const in the class has no effect on its value.
	/// </summary>
	public const int PLAYER_ITEM_000009 = 14000009;
	/// <summary>
	/// The three fortune commands share prefix 45 and take consecutive entries 1 to 3 in group 000.
	/// </summary>
	public const int FORTUNE_FEVER = 45000001;
	public const int FORTUNE_STEAL = 45000002;
	public const int FORTUNE_BARAMAKI = 45000003;
	/// <summary>
	/// Crystal commands use prefix 16, with ten consecutive entries from 16000001 to 16000010.
	/// </summary>
	public const int PLAYER_CRYSTAL_000001 = 16000001;
	public const int PLAYER_CRYSTAL_000002 = 16000002;
	public const int PLAYER_CRYSTAL_000003 = 16000003;
	public const int PLAYER_CRYSTAL_000004 = 16000004;
	public const int PLAYER_CRYSTAL_000005 = 16000005;
	public const int PLAYER_CRYSTAL_000006 = 16000006;
	public const int PLAYER_CRYSTAL_000007 = 16000007;
	public const int PLAYER_CRYSTAL_000008 = 16000008;
	public const int PLAYER_CRYSTAL_000009 = 16000009;
	public const int PLAYER_CRYSTAL_000010 = 16000010;
	/// <summary>
	/// Combo commands use prefix 17, with twenty-one consecutive entries from 17000001 to 17000021.
	/// </summary>
	public const int PLAYER_COMBO_000001 = 17000001;
	public const int PLAYER_COMBO_000002 = 17000002;
	public const int PLAYER_COMBO_000003 = 17000003;
	public const int PLAYER_COMBO_000004 = 17000004;
	public const int PLAYER_COMBO_000005 = 17000005;
	public const int PLAYER_COMBO_000006 = 17000006;
	public const int PLAYER_COMBO_000007 = 17000007;
	public const int PLAYER_COMBO_000008 = 17000008;
	public const int PLAYER_COMBO_000009 = 17000009;
	public const int PLAYER_COMBO_000010 = 17000010;
	public const int PLAYER_COMBO_000011 = 17000011;
	public const int PLAYER_COMBO_000012 = 17000012;
	public const int PLAYER_COMBO_000013 = 17000013;
	public const int PLAYER_COMBO_000014 = 17000014;
	public const int PLAYER_COMBO_000015 = 17000015;
	public const int PLAYER_COMBO_000016 = 17000016;
	public const int PLAYER_COMBO_000017 = 17000017;
	public const int PLAYER_COMBO_000018 = 17000018;
	public const int PLAYER_COMBO_000019 = 17000019;
	public const int PLAYER_COMBO_000020 = 17000020;
	public const int PLAYER_COMBO_000021 = 17000021;
	/// <summary>
	/// The 42 group holds guard, MP, time-limit, prohibit, horse-attack, system-skill, red-guard
	/// and auto-heal commands with entries 1 to 10. Read their values rather than their line order.
	/// </summary>
	public const int SKILL_GUARD = 42000001;
	public const int SKILL_NOT_ENOUGH_MP = 42000002;
	public const int SKILL_TIMELIMIT_ATTACK = 42000003;
	public const int SKILL_PROHIBIT_ATTACK = 42000004;
	/// <summary>
	/// SKILL_GUARD_BREAK does not follow the 42 sequence around it. Its value 43001001 shares
	/// prefix 43 with ATTACK_FEVER (43000001) but lies in group 001.
	/// </summary>
	public const int SKILL_GUARD_BREAK = 43001001;
	/// <summary>
	/// SKILL_HORSE_ATTACK_01 takes entry 5, right after SKILL_PROHIBIT_ATTACK. The 01 in its name
	/// is not part of the digit layout.
	/// </summary>
	public const int SKILL_HORSE_ATTACK_01 = 42000005;
	/// <summary>
	/// The number in the name SYSTEM_SKILL_000005 does not match its value, 42000006, and
	/// SYSTEM_SKILL_000006 is 42000007. For these two names, the usual layout cannot turn the name
	/// into the ID.
	/// </summary>
	public const int SYSTEM_SKILL_000005 = 42000006;
	public const int SYSTEM_SKILL_000006 = 42000007;
	public const int SKILL_RED_GUARD = 42000008;
	public const int SKILL_RED_GUARD_BREAK = 42000009;
	public const int SYSTEM_AUTO_HEAL = 42000010;
	/// <summary>
	/// Reflect commands use prefix 53 with entries 1 to 4: two reflect kinds, then a break command
	/// for each in the same order.
	/// </summary>
	public const int REFLECT_ATTACK = 53000001;
	public const int REFLECT_MAGIC = 53000002;
	public const int REFLECT_ATTACK_BREAK = 53000003;
	public const int REFLECT_MAGIC_BREAK = 53000004;
	/// <summary>
	/// SYSTEM_RETRY is the only command under prefix 44.
	/// </summary>
	public const int SYSTEM_RETRY = 44000001;
	public const int ATTACK_FEVER = 43000001;
	/// <summary>
	/// These two system values use entries 099 and 999 in group 000 of prefixes 41 and 40, well
	/// above the low entries where the other groups start.
	/// </summary>
	public const int SYSTEM_POISON_DAMAGE = 41000099;
	public const int SYSTEM_CHANGE_AI_TABLE = 40000999;
	/// <summary>
	/// A second run of player skills under prefix 12, group 000, whose entries step by ten from 19
	/// to 69. They do not collide with entries 1 to 9 declared earlier.
	/// </summary>
	public const int PLAYER_SKILL_000019 = 12000019;
	public const int PLAYER_SKILL_000029 = 12000029;
	public const int PLAYER_SKILL_000039 = 12000039;
	public const int PLAYER_SKILL_000049 = 12000049;
	public const int PLAYER_SKILL_000059 = 12000059;
	public const int PLAYER_SKILL_000069 = 12000069;
	/// <summary>
	/// Monster attacks use prefix 21: a base attack in group 000, then entry 001 in each of groups
	/// 001 to 025. For example, MONSTER_ATTACK_017001 is 21017001.
	/// </summary>
	public const int MONSTER_ATTACK = 21000001;
	public const int MONSTER_ATTACK_001001 = 21001001;
	public const int MONSTER_ATTACK_002001 = 21002001;
	public const int MONSTER_ATTACK_003001 = 21003001;
	public const int MONSTER_ATTACK_004001 = 21004001;
	public const int MONSTER_ATTACK_005001 = 21005001;
	public const int MONSTER_ATTACK_006001 = 21006001;
	public const int MONSTER_ATTACK_007001 = 21007001;
	public const int MONSTER_ATTACK_008001 = 21008001;
	public const int MONSTER_ATTACK_009001 = 21009001;
	public const int MONSTER_ATTACK_010001 = 21010001;
	public const int MONSTER_ATTACK_011001 = 21011001;
	public const int MONSTER_ATTACK_012001 = 21012001;
	public const int MONSTER_ATTACK_013001 = 21013001;
	public const int MONSTER_ATTACK_014001 = 21014001;
	public const int MONSTER_ATTACK_015001 = 21015001;
	public const int MONSTER_ATTACK_016001 = 21016001;
	public const int MONSTER_ATTACK_017001 = 21017001;
	public const int MONSTER_ATTACK_018001 = 21018001;
	public const int MONSTER_ATTACK_019001 = 21019001;
	public const int MONSTER_ATTACK_020001 = 21020001;
	public const int MONSTER_ATTACK_021001 = 21021001;
	public const int MONSTER_ATTACK_022001 = 21022001;
	public const int MONSTER_ATTACK_023001 = 21023001;
	public const int MONSTER_ATTACK_024001 = 21024001;
	public const int MONSTER_ATTACK_025001 = 21025001;
	/// <summary>
	/// Boss attacks use prefix 31 with entry 001 in each group. Group 010 also has entry 002, and
	/// group 801 stands far above the rest at 31801001.
	/// </summary>
	public const int BOSS_ATTACK_001001 = 31001001;
	public const int BOSS_ATTACK_002001 = 31002001;
	public const int BOSS_ATTACK_003001 = 31003001;
	public const int BOSS_ATTACK_004001 = 31004001;
	public const int BOSS_ATTACK_005001 = 31005001;
	public const int BOSS_ATTACK_006001 = 31006001;
	public const int BOSS_ATTACK_007001 = 31007001;
	/// <summary>
	/// Groups 012 and 013 are declared between 007 and 008, but their values still follow their
	/// group numbers.
	/// </summary>
	public const int BOSS_ATTACK_012001 = 31012001;
	public const int BOSS_ATTACK_013001 = 31013001;
	public const int BOSS_ATTACK_008001 = 31008001;
	public const int BOSS_ATTACK_009001 = 31009001;
	public const int BOSS_ATTACK_010001 = 31010001;
	public const int BOSS_ATTACK_010002 = 31010002;
	public const int BOSS_ATTACK_011001 = 31011001;
	public const int BOSS_ATTACK_014001 = 31014001;
	public const int BOSS_ATTACK_015001 = 31015001;
	public const int BOSS_ATTACK_016001 = 31016001;
	public const int BOSS_ATTACK_801001 = 31801001;
	/// <summary>
	/// Monster skills use prefix 22. Group 000 has two entries and groups 001 to 025 have between
	/// one and six each, so MONSTER_SKILL_014006 splits as 22, 014, 006.
	/// </summary>
	public const int MONSTER_SKILL_000001 = 22000001;
	public const int MONSTER_SKILL_000002 = 22000002;
	public const int MONSTER_SKILL_001001 = 22001001;
	public const int MONSTER_SKILL_001002 = 22001002;
	public const int MONSTER_SKILL_001003 = 22001003;
	public const int MONSTER_SKILL_001004 = 22001004;
	public const int MONSTER_SKILL_001005 = 22001005;
	public const int MONSTER_SKILL_002001 = 22002001;
	public const int MONSTER_SKILL_002002 = 22002002;
	public const int MONSTER_SKILL_002003 = 22002003;
	public const int MONSTER_SKILL_002004 = 22002004;
	public const int MONSTER_SKILL_002005 = 22002005;
	public const int MONSTER_SKILL_003001 = 22003001;
	public const int MONSTER_SKILL_003002 = 22003002;
	public const int MONSTER_SKILL_003003 = 22003003;
	public const int MONSTER_SKILL_003004 = 22003004;
	public const int MONSTER_SKILL_003005 = 22003005;
	public const int MONSTER_SKILL_003006 = 22003006;
	public const int MONSTER_SKILL_004001 = 22004001;
	public const int MONSTER_SKILL_004002 = 22004002;
	public const int MONSTER_SKILL_004003 = 22004003;
	public const int MONSTER_SKILL_004004 = 22004004;
	public const int MONSTER_SKILL_004005 = 22004005;
	public const int MONSTER_SKILL_005001 = 22005001;
	public const int MONSTER_SKILL_005002 = 22005002;
	public const int MONSTER_SKILL_005003 = 22005003;
	public const int MONSTER_SKILL_005004 = 22005004;
	public const int MONSTER_SKILL_005005 = 22005005;
	public const int MONSTER_SKILL_006001 = 22006001;
	public const int MONSTER_SKILL_006002 = 22006002;
	public const int MONSTER_SKILL_006003 = 22006003;
	public const int MONSTER_SKILL_006004 = 22006004;
	public const int MONSTER_SKILL_007001 = 22007001;
	public const int MONSTER_SKILL_007002 = 22007002;
	public const int MONSTER_SKILL_007003 = 22007003;
	public const int MONSTER_SKILL_007004 = 22007004;
	public const int MONSTER_SKILL_008001 = 22008001;
	public const int MONSTER_SKILL_008002 = 22008002;
	public const int MONSTER_SKILL_008003 = 22008003;
	public const int MONSTER_SKILL_008004 = 22008004;
	public const int MONSTER_SKILL_008005 = 22008005;
	public const int MONSTER_SKILL_009001 = 22009001;
	public const int MONSTER_SKILL_009002 = 22009002;
	public const int MONSTER_SKILL_009003 = 22009003;
	public const int MONSTER_SKILL_009004 = 22009004;
	public const int MONSTER_SKILL_010001 = 22010001;
	public const int MONSTER_SKILL_010002 = 22010002;
	public const int MONSTER_SKILL_010003 = 22010003;
	public const int MONSTER_SKILL_010004 = 22010004;
	public const int MONSTER_SKILL_010005 = 22010005;
	public const int MONSTER_SKILL_011001 = 22011001;
	public const int MONSTER_SKILL_011002 = 22011002;
	public const int MONSTER_SKILL_011003 = 22011003;
	public const int MONSTER_SKILL_011004 = 22011004;
	public const int MONSTER_SKILL_011005 = 22011005;
	public const int MONSTER_SKILL_012001 = 22012001;
	public const int MONSTER_SKILL_012002 = 22012002;
	public const int MONSTER_SKILL_012003 = 22012003;
	public const int MONSTER_SKILL_012004 = 22012004;
	public const int MONSTER_SKILL_013001 = 22013001;
	public const int MONSTER_SKILL_013002 = 22013002;
	public const int MONSTER_SKILL_013003 = 22013003;
	public const int MONSTER_SKILL_013004 = 22013004;
	public const int MONSTER_SKILL_013005 = 22013005;
	public const int MONSTER_SKILL_014001 = 22014001;
	public const int MONSTER_SKILL_014002 = 22014002;
	public const int MONSTER_SKILL_014003 = 22014003;
	public const int MONSTER_SKILL_014004 = 22014004;
	public const int MONSTER_SKILL_014005 = 22014005;
	public const int MONSTER_SKILL_014006 = 22014006;
	public const int MONSTER_SKILL_015001 = 22015001;
	public const int MONSTER_SKILL_015002 = 22015002;
	public const int MONSTER_SKILL_015003 = 22015003;
	public const int MONSTER_SKILL_015004 = 22015004;
	public const int MONSTER_SKILL_015005 = 22015005;
	public const int MONSTER_SKILL_016001 = 22016001;
	public const int MONSTER_SKILL_016002 = 22016002;
	public const int MONSTER_SKILL_016003 = 22016003;
	public const int MONSTER_SKILL_016004 = 22016004;
	public const int MONSTER_SKILL_016005 = 22016005;
	public const int MONSTER_SKILL_017001 = 22017001;
	public const int MONSTER_SKILL_017002 = 22017002;
	public const int MONSTER_SKILL_017003 = 22017003;
	public const int MONSTER_SKILL_017004 = 22017004;
	public const int MONSTER_SKILL_018001 = 22018001;
	public const int MONSTER_SKILL_018002 = 22018002;
	public const int MONSTER_SKILL_018003 = 22018003;
	public const int MONSTER_SKILL_018004 = 22018004;
	public const int MONSTER_SKILL_018005 = 22018005;
	public const int MONSTER_SKILL_019001 = 22019001;
	public const int MONSTER_SKILL_019002 = 22019002;
	public const int MONSTER_SKILL_019003 = 22019003;
	public const int MONSTER_SKILL_019004 = 22019004;
	/// <summary>
	/// Group 020 has a single entry, 22020001.
	/// </summary>
	public const int MONSTER_SKILL_020001 = 22020001;
	public const int MONSTER_SKILL_021001 = 22021001;
	public const int MONSTER_SKILL_021002 = 22021002;
	public const int MONSTER_SKILL_021003 = 22021003;
	public const int MONSTER_SKILL_021004 = 22021004;
	public const int MONSTER_SKILL_021005 = 22021005;
	public const int MONSTER_SKILL_022001 = 22022001;
	public const int MONSTER_SKILL_022002 = 22022002;
	public const int MONSTER_SKILL_022003 = 22022003;
	public const int MONSTER_SKILL_022004 = 22022004;
	public const int MONSTER_SKILL_022005 = 22022005;
	public const int MONSTER_SKILL_023001 = 22023001;
	public const int MONSTER_SKILL_023002 = 22023002;
	public const int MONSTER_SKILL_023003 = 22023003;
	public const int MONSTER_SKILL_023004 = 22023004;
	public const int MONSTER_SKILL_023005 = 22023005;
	public const int MONSTER_SKILL_023006 = 22023006;
	public const int MONSTER_SKILL_024001 = 22024001;
	public const int MONSTER_SKILL_024002 = 22024002;
	public const int MONSTER_SKILL_024003 = 22024003;
	public const int MONSTER_SKILL_024004 = 22024004;
	public const int MONSTER_SKILL_024005 = 22024005;
	public const int MONSTER_SKILL_024006 = 22024006;
	public const int MONSTER_SKILL_025001 = 22025001;
	public const int MONSTER_SKILL_025002 = 22025002;
	public const int MONSTER_SKILL_025003 = 22025003;
	public const int MONSTER_SKILL_025004 = 22025004;
	/// <summary>
	/// Boss skills use prefix 32 and use the same groups as the boss attacks, 001 to 016 and 801.
	/// In their consecutive runs, each group has two to nine entries.
	/// </summary>
	public const int BOSS_SKILL_001001 = 32001001;
	public const int BOSS_SKILL_001002 = 32001002;
	public const int BOSS_SKILL_001003 = 32001003;
	public const int BOSS_SKILL_001004 = 32001004;
	public const int BOSS_SKILL_001005 = 32001005;
	public const int BOSS_SKILL_001006 = 32001006;
	public const int BOSS_SKILL_001007 = 32001007;
	public const int BOSS_SKILL_001008 = 32001008;
	public const int BOSS_SKILL_001009 = 32001009;
	public const int BOSS_SKILL_002001 = 32002001;
	public const int BOSS_SKILL_002002 = 32002002;
	public const int BOSS_SKILL_002003 = 32002003;
	public const int BOSS_SKILL_002004 = 32002004;
	public const int BOSS_SKILL_002005 = 32002005;
	public const int BOSS_SKILL_002006 = 32002006;
	public const int BOSS_SKILL_002007 = 32002007;
	public const int BOSS_SKILL_002008 = 32002008;
	public const int BOSS_SKILL_003001 = 32003001;
	public const int BOSS_SKILL_003002 = 32003002;
	public const int BOSS_SKILL_003003 = 32003003;
	public const int BOSS_SKILL_003004 = 32003004;
	public const int BOSS_SKILL_003005 = 32003005;
	public const int BOSS_SKILL_003006 = 32003006;
	public const int BOSS_SKILL_003007 = 32003007;
	public const int BOSS_SKILL_003008 = 32003008;
	public const int BOSS_SKILL_004001 = 32004001;
	public const int BOSS_SKILL_004002 = 32004002;
	public const int BOSS_SKILL_004003 = 32004003;
	public const int BOSS_SKILL_004004 = 32004004;
	public const int BOSS_SKILL_004005 = 32004005;
	public const int BOSS_SKILL_004006 = 32004006;
	public const int BOSS_SKILL_004007 = 32004007;
	public const int BOSS_SKILL_004008 = 32004008;
	public const int BOSS_SKILL_005001 = 32005001;
	public const int BOSS_SKILL_005002 = 32005002;
	public const int BOSS_SKILL_005003 = 32005003;
	public const int BOSS_SKILL_005004 = 32005004;
	public const int BOSS_SKILL_005005 = 32005005;
	public const int BOSS_SKILL_005006 = 32005006;
	public const int BOSS_SKILL_005007 = 32005007;
	public const int BOSS_SKILL_005008 = 32005008;
	public const int BOSS_SKILL_005009 = 32005009;
	public const int BOSS_SKILL_006001 = 32006001;
	public const int BOSS_SKILL_006002 = 32006002;
	public const int BOSS_SKILL_006003 = 32006003;
	public const int BOSS_SKILL_007001 = 32007001;
	public const int BOSS_SKILL_007002 = 32007002;
	/// <summary>
	/// As with the boss attacks, groups 012 and 013 are declared before group 008.
	/// </summary>
	public const int BOSS_SKILL_012001 = 32012001;
	public const int BOSS_SKILL_012002 = 32012002;
	public const int BOSS_SKILL_013001 = 32013001;
	public const int BOSS_SKILL_013002 = 32013002;
	public const int BOSS_SKILL_013003 = 32013003;
	public const int BOSS_SKILL_008001 = 32008001;
	public const int BOSS_SKILL_008002 = 32008002;
	public const int BOSS_SKILL_008003 = 32008003;
	public const int BOSS_SKILL_008004 = 32008004;
	public const int BOSS_SKILL_008005 = 32008005;
	public const int BOSS_SKILL_008006 = 32008006;
	public const int BOSS_SKILL_008007 = 32008007;
	public const int BOSS_SKILL_008008 = 32008008;
	public const int BOSS_SKILL_009001 = 32009001;
	public const int BOSS_SKILL_009002 = 32009002;
	public const int BOSS_SKILL_009003 = 32009003;
	public const int BOSS_SKILL_009004 = 32009004;
	public const int BOSS_SKILL_009005 = 32009005;
	public const int BOSS_SKILL_009006 = 32009006;
	public const int BOSS_SKILL_009007 = 32009007;
	public const int BOSS_SKILL_010001 = 32010001;
	public const int BOSS_SKILL_010002 = 32010002;
	public const int BOSS_SKILL_010003 = 32010003;
	public const int BOSS_SKILL_010004 = 32010004;
	public const int BOSS_SKILL_010005 = 32010005;
	public const int BOSS_SKILL_010006 = 32010006;
	public const int BOSS_SKILL_010007 = 32010007;
	public const int BOSS_SKILL_011001 = 32011001;
	public const int BOSS_SKILL_011002 = 32011002;
	public const int BOSS_SKILL_011003 = 32011003;
	public const int BOSS_SKILL_011004 = 32011004;
	public const int BOSS_SKILL_011005 = 32011005;
	public const int BOSS_SKILL_011006 = 32011006;
	public const int BOSS_SKILL_011007 = 32011007;
	public const int BOSS_SKILL_014001 = 32014001;
	public const int BOSS_SKILL_014002 = 32014002;
	public const int BOSS_SKILL_014003 = 32014003;
	public const int BOSS_SKILL_014004 = 32014004;
	public const int BOSS_SKILL_014005 = 32014005;
	public const int BOSS_SKILL_014006 = 32014006;
	public const int BOSS_SKILL_014007 = 32014007;
	public const int BOSS_SKILL_014008 = 32014008;
	public const int BOSS_SKILL_015001 = 32015001;
	public const int BOSS_SKILL_015002 = 32015002;
	public const int BOSS_SKILL_015003 = 32015003;
	public const int BOSS_SKILL_015004 = 32015004;
	public const int BOSS_SKILL_015005 = 32015005;
	public const int BOSS_SKILL_015006 = 32015006;
	public const int BOSS_SKILL_015007 = 32015007;
	public const int BOSS_SKILL_015008 = 32015008;
	public const int BOSS_SKILL_016001 = 32016001;
	public const int BOSS_SKILL_016002 = 32016002;
	public const int BOSS_SKILL_016003 = 32016003;
	public const int BOSS_SKILL_016004 = 32016004;
	public const int BOSS_SKILL_016005 = 32016005;
	public const int BOSS_SKILL_016006 = 32016006;
	public const int BOSS_SKILL_016007 = 32016007;
	/// <summary>
	/// Group 801 matches BOSS_ATTACK_801001 and has three consecutive entries.
	/// </summary>
	public const int BOSS_SKILL_801001 = 32801001;
	public const int BOSS_SKILL_801002 = 32801002;
	public const int BOSS_SKILL_801003 = 32801003;
	/// <summary>
	/// Entry 099 in groups 001 and 013 sits apart from those groups' consecutive entries, which
	/// stop at 009 and 003.
	/// </summary>
	public const int BOSS_SKILL_001099 = 32001099;
	public const int BOSS_SKILL_013099 = 32013099;
	/// <summary>
	/// NUM is 391, the number of names declared above, counting UNKNOWN and INVALID separately even
	/// though both are 0. It is a plain literal, so adding or removing a command leaves it
	/// unchanged until it is edited. It cannot bound an array indexed by these values, which reach
	/// 32801003.
	/// </summary>
	public const int NUM = 391;
}
