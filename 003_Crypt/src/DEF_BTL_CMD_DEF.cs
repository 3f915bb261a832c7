/*
 * Defines battle command IDs as int constants with no behaviour of their own. Each ID has eight
 * digits, read as a two-digit family, a three-digit group and a three-digit index, and each name
 * repeats its group and index. For example, 12002003 is family 12, group 002, index 003, named
 * PLAYER_SKILL_002003. By name, family 11 and 12 are player attacks and skills, 14 items, 16
 * crystal skills, 17 combos, 21 and 22 monster attacks and skills, and 31 and 32 boss attacks and
 * skills. Families 41 to 45 cover poison damage, guard and skill-state commands, fevers, guard
 * break, retry and fortunes. NUM is 301, far below every ID value, so it is not a bound on them.
 */
using UnityEngine;

public class DEF_BTL_CMD_DEF
{
	/// <summary>
	/// UNKNOWN and INVALID are both 0, so a comparison against either matches both; no command ID
	/// in this class uses 0.
	/// </summary>
	public const int UNKNOWN = 0x0;
	
	// 戦闘コマンド：無効
	public const int INVALID = 0x0;
	
	//プレイヤー通常攻撃(コンボなし)
	public const int PLAYER_ATTACK = 11000001;
	/// <summary>
	/// Groups 001 to 008 each hold one attack at index 001; for example, 11003001 is family 11,
	/// group 003, index 001.
	/// </summary>
	public const int PLAYER_ATTACK_001001 = 11001001;
	public const int PLAYER_ATTACK_002001 = 11002001;
	public const int PLAYER_ATTACK_003001 = 11003001;
	public const int PLAYER_ATTACK_004001 = 11004001;
	public const int PLAYER_ATTACK_005001 = 11005001;
	public const int PLAYER_ATTACK_006001 = 11006001;
	public const int PLAYER_ATTACK_007001 = 11007001;
	public const int PLAYER_ATTACK_008001 = 11008001;
	// プレイヤースキル
	// 戦士
	public const int PLAYER_SKILL_000001 = 12000001;
	/// <summary>
	/// Group 000 uses indexes 001 to 009 here, plus indexes 019 to 069 near the end of the class. A
	/// new group-000 skill must avoid both sets, because a duplicate value compiles but makes two
	/// names equal.
	/// </summary>
	public const int PLAYER_SKILL_000002 = 12000002;
	public const int PLAYER_SKILL_000003 = 12000003;
	public const int PLAYER_SKILL_000004 = 12000004;
	public const int PLAYER_SKILL_000005 = 12000005;
	public const int PLAYER_SKILL_000006 = 12000006;
	public const int PLAYER_SKILL_000007 = 12000007;
	public const int PLAYER_SKILL_000008 = 12000008;
	public const int PLAYER_SKILL_000009 = 12000009;
	
	/// <summary>
	/// Group 001 has no heading of its own and sits between the group-000 and group-002 blocks,
	/// using the same 12, 001, index layout.
	/// </summary>
	public const int PLAYER_SKILL_001001 = 12001001;
	public const int PLAYER_SKILL_001002 = 12001002;
	public const int PLAYER_SKILL_001003 = 12001003;
	public const int PLAYER_SKILL_001004 = 12001004;
	// 魔法使い
	public const int PLAYER_SKILL_002001 = 12002001;
	/// <summary>
	/// Groups 002, 003 and 004 each run from index 001 to 004 in the same layout.
	/// </summary>
	public const int PLAYER_SKILL_002002 = 12002002;
	public const int PLAYER_SKILL_002003 = 12002003;
	public const int PLAYER_SKILL_002004 = 12002004;
	
	
	// クレリック
	public const int PLAYER_SKILL_003001 = 12003001;
	public const int PLAYER_SKILL_003002 = 12003002;
	public const int PLAYER_SKILL_003003 = 12003003;
	public const int PLAYER_SKILL_003004 = 12003004;
	
	// レンジャー
	public const int PLAYER_SKILL_004001 = 12004001;
	/// <summary>
	/// Player skills stop at group 004; no higher group is declared in family 12.
	/// </summary>
	public const int PLAYER_SKILL_004002 = 12004002;
	public const int PLAYER_SKILL_004003 = 12004003;
	public const int PLAYER_SKILL_004004 = 12004004;
	
	// プレイヤーアイテム
	public const int PLAYER_ITEM_000001 = 14000001; 	// 回復薬小
	/// <summary>
	/// Items all use family 14 and group 000, with the index equal to the name's last digits; for
	/// example, 14000002 is PLAYER_ITEM_000002.
	/// </summary>
	public const int PLAYER_ITEM_000002 = 14000002; 	// 回復薬中
	public const int PLAYER_ITEM_000003 = 14000003; 	// 回復薬大
	public const int PLAYER_ITEM_000004 = 14000004; 	// 魔力回復薬小
	public const int PLAYER_ITEM_000005 = 14000005; 	// 魔力回復薬中
	public const int PLAYER_ITEM_000006 = 14000006; 	// 魔力回復薬大
	public const int PLAYER_ITEM_000007 = 14000007; 	// 毒消し薬
	public const int PLAYER_ITEM_000008 = 14000008; 	// 麻痺・睡眠・眠気取り薬
	/// <summary>
	/// Index 009 is skipped here and declared at the end of the block; const order has no effect,
	/// so IDs need not appear in numeric order.
	/// </summary>
	public const int PLAYER_ITEM_000010 = 14000010; 	// 爆弾指輪
	public const int PLAYER_ITEM_000011 = 14000011; 	// 爆弾腕輪
	public const int PLAYER_ITEM_000012 = 14000012; 	// 特攻服
	public const int PLAYER_ITEM_000013 = 14000013; 	// ザックの指輪
	public const int PLAYER_ITEM_000014 = 14000014; 	// 石化治し薬
	public const int PLAYER_ITEM_000015 = 14000015; 	// 石化治しの塵
	public const int PLAYER_ITEM_000016 = 14000016; 	// 気力回復薬
	public const int PLAYER_ITEM_000017 = 14000017; 	// 小人が儲かる銅貨
	/// <summary>
	/// Declared out of sequence, but its value still follows the 14, 000, index pattern, filling
	/// the gap between 000008 and 000010.
	/// </summary>
	public const int PLAYER_ITEM_000009 = 14000009; 	// 鎮火剤
	
	// 幸運フィーバー
	public const int FORTUNE_FEVER = 45000001;
	// 強奪フィーバー
	public const int FORTUNE_STEAL = 45000002;
	// 爆発フィーバー
	public const int FORTUNE_BARAMAKI = 45000003;
	
	// プレイヤー結晶スキル
	public const int PLAYER_CRYSTAL_000001 = 16000001;
	/// <summary>
	/// Crystal skills use family 16 and group 000, with indexes 001 to 010 and no gaps.
	/// </summary>
	public const int PLAYER_CRYSTAL_000002 = 16000002;
	public const int PLAYER_CRYSTAL_000003 = 16000003;
	public const int PLAYER_CRYSTAL_000004 = 16000004;
	public const int PLAYER_CRYSTAL_000005 = 16000005;
	public const int PLAYER_CRYSTAL_000006 = 16000006;
	public const int PLAYER_CRYSTAL_000007 = 16000007;
	public const int PLAYER_CRYSTAL_000008 = 16000008;
	public const int PLAYER_CRYSTAL_000009 = 16000009;
	public const int PLAYER_CRYSTAL_000010 = 16000010;	
	
	// プレイヤーコンボスキル
	public const int PLAYER_COMBO_000001 = 17000001;
	/// <summary>
	/// Combos use family 17 and group 000, with indexes 001 to 021.
	/// </summary>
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
	/// Family 42 holds four group-000 commands, indexes 001 to 004, named after guard and
	/// attack-restriction states.
	/// </summary>
	public const int SKILL_GUARD = 42000001;
	public const int SKILL_NOT_ENOUGH_MP = 42000002;
	public const int SKILL_TIMELIMIT_ATTACK = 42000003;
	public const int SKILL_PROHIBIT_ATTACK = 42000004;
	/// <summary>
	/// Shares family 43 with ATTACK_FEVER below but uses group 001 instead of 000, so the two
	/// differ only in the middle digits.
	/// </summary>
	public const int SKILL_GUARD_BREAK = 43001001;	// 攻撃スキル：ガードブレイク
	
	// システム：リトライ
	public const int SYSTEM_RETRY = 44000001;
	
	// プレイヤー/モンスター通常攻撃フィーバー
	public const int ATTACK_FEVER = 43000001;

	/// <summary>
	/// Family 41, group 000, index 099; it is the only family-41 ID in this class.
	/// </summary>
	public const int SYSTEM_POISON_DAMAGE = 41000099;

	//スキルキャンセルを追加したのでコマンドも追加
	public const int PLAYER_SKILL_000019 = 12000019;
	/// <summary>
	/// Indexes 019, 029 and so on up to 069 stay clear of PLAYER_SKILL_000001 to 000009 in the same
	/// group.
	/// </summary>
	public const int PLAYER_SKILL_000029 = 12000029;
	public const int PLAYER_SKILL_000039 = 12000039;
	public const int PLAYER_SKILL_000049 = 12000049;
	public const int PLAYER_SKILL_000059 = 12000059;
	public const int PLAYER_SKILL_000069 = 12000069;

	
	// モンスター通常攻撃
	public const int MONSTER_ATTACK = 21000001;
	/// <summary>
	/// Monster attacks mirror the player layout in family 21: group 000, plus one index-001 entry
	/// per group up to group 025.
	/// </summary>
	public const int MONSTER_ATTACK_001001 = 21001001;
	public const int MONSTER_ATTACK_002001 = 21002001;
	public const int MONSTER_ATTACK_003001 = 21003001;
	public const int MONSTER_ATTACK_004001 = 21004001;
	public const int MONSTER_ATTACK_005001 = 21005001;
	public const int MONSTER_ATTACK_006001 = 21006001;
	public const int MONSTER_ATTACK_007001 = 21007001;
	public const int MONSTER_ATTACK_008001 = 21008001;
	public const int MONSTER_ATTACK_009001 = 21009001;
	//ボス
	public const int MONSTER_ATTACK_010001 = 21010001;
	/// <summary>
	/// Groups 010 to 025 come after a boss heading but stay in family 21, unlike the raid boss
	/// attacks below, which use family 31.
	/// </summary>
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
	//大型ボス(レイドボス)
	public const int BOSS_ATTACK_001001 = 31001001;
	/// <summary>
	/// Family 31 uses groups 001 to 007 and then jumps to 012 and 013; the family-32 boss skills
	/// below use the same group numbers.
	/// </summary>
	public const int BOSS_ATTACK_002001 = 31002001;
	public const int BOSS_ATTACK_003001 = 31003001;
	public const int BOSS_ATTACK_004001 = 31004001;
	public const int BOSS_ATTACK_005001 = 31005001;
	public const int BOSS_ATTACK_006001 = 31006001;
	public const int BOSS_ATTACK_007001 = 31007001;
	//ボス
	public const int BOSS_ATTACK_012001 = 31012001;
	public const int BOSS_ATTACK_013001 = 31013001;
	
	// モンスター攻撃スキル
	//ビビッとカリヤ
	public const int MONSTER_SKILL_000001 = 22000001;
	/// <summary>
	/// Family 22 monster skills use group 000 here and then one group per heading, with indexes
	/// counting from 001 within each group. Groups 001 to 025 match those of the family-21 attacks.
	/// </summary>
	public const int MONSTER_SKILL_000002 = 22000002;
	// スライム
	public const int MONSTER_SKILL_001001 = 22001001;
	public const int MONSTER_SKILL_001002 = 22001002;
	public const int MONSTER_SKILL_001003 = 22001003;
	public const int MONSTER_SKILL_001004 = 22001004;
	public const int MONSTER_SKILL_001005 = 22001005;
	// カリヤ
	public const int MONSTER_SKILL_002001 = 22002001;
	public const int MONSTER_SKILL_002002 = 22002002;
	public const int MONSTER_SKILL_002003 = 22002003;
	public const int MONSTER_SKILL_002004 = 22002004;
	public const int MONSTER_SKILL_002005 = 22002005;
	// モルドラ
	public const int MONSTER_SKILL_003001 = 22003001;
	public const int MONSTER_SKILL_003002 = 22003002;
	public const int MONSTER_SKILL_003003 = 22003003;
	public const int MONSTER_SKILL_003004 = 22003004;
	public const int MONSTER_SKILL_003005 = 22003005;
	public const int MONSTER_SKILL_003006 = 22003006;
	// バジリスク
	public const int MONSTER_SKILL_004001 = 22004001;
	public const int MONSTER_SKILL_004002 = 22004002;
	public const int MONSTER_SKILL_004003 = 22004003;
	public const int MONSTER_SKILL_004004 = 22004004;
	public const int MONSTER_SKILL_004005 = 22004005;
	// キメラ
	public const int MONSTER_SKILL_005001 = 22005001;
	public const int MONSTER_SKILL_005002 = 22005002;
	public const int MONSTER_SKILL_005003 = 22005003;
	public const int MONSTER_SKILL_005004 = 22005004;
	public const int MONSTER_SKILL_005005 = 22005005;
	// メドゥサ
	public const int MONSTER_SKILL_006001 = 22006001;
	public const int MONSTER_SKILL_006002 = 22006002;
	public const int MONSTER_SKILL_006003 = 22006003;
	public const int MONSTER_SKILL_006004 = 22006004;
	// リザードマン
	public const int MONSTER_SKILL_007001 = 22007001;
	public const int MONSTER_SKILL_007002 = 22007002;
	public const int MONSTER_SKILL_007003 = 22007003;
	public const int MONSTER_SKILL_007004 = 22007004;
	// アークデーモン
	public const int MONSTER_SKILL_008001 = 22008001;
	/// <summary>
	/// Indexes restart at 001 in every group, so only the group digits separate 22007001 from
	/// 22008001.
	/// </summary>
	public const int MONSTER_SKILL_008002 = 22008002;
	public const int MONSTER_SKILL_008003 = 22008003;
	public const int MONSTER_SKILL_008004 = 22008004;
	public const int MONSTER_SKILL_008005 = 22008005;
	// ビビッとロビン
	public const int MONSTER_SKILL_009001 = 22009001;
	public const int MONSTER_SKILL_009002 = 22009002;
	public const int MONSTER_SKILL_009003 = 22009003;
	public const int MONSTER_SKILL_009004 = 22009004;
	// 大グモ
	public const int MONSTER_SKILL_010001 = 22010001;
	public const int MONSTER_SKILL_010002 = 22010002;
	public const int MONSTER_SKILL_010003 = 22010003;
	public const int MONSTER_SKILL_010004 = 22010004;
	public const int MONSTER_SKILL_010005 = 22010005;
	// ミーミルップ
	public const int MONSTER_SKILL_011001 = 22011001;
	public const int MONSTER_SKILL_011002 = 22011002;
	public const int MONSTER_SKILL_011003 = 22011003;
	public const int MONSTER_SKILL_011004 = 22011004;
	public const int MONSTER_SKILL_011005 = 22011005;
	// フレッシュ
	public const int MONSTER_SKILL_012001 = 22012001;
	public const int MONSTER_SKILL_012002 = 22012002;
	public const int MONSTER_SKILL_012003 = 22012003;
	public const int MONSTER_SKILL_012004 = 22012004;
	// デッドリー
	public const int MONSTER_SKILL_013001 = 22013001;
	public const int MONSTER_SKILL_013002 = 22013002;
	public const int MONSTER_SKILL_013003 = 22013003;
	public const int MONSTER_SKILL_013004 = 22013004;
	public const int MONSTER_SKILL_013005 = 22013005;
	// 百眼の巨人
	public const int MONSTER_SKILL_014001 = 22014001;
	public const int MONSTER_SKILL_014002 = 22014002;
	public const int MONSTER_SKILL_014003 = 22014003;
	public const int MONSTER_SKILL_014004 = 22014004;
	public const int MONSTER_SKILL_014005 = 22014005;
	/// <summary>
	/// A group may hold more than five indexes; this group and groups 003, 023 and 024 run to 006.
	/// </summary>
	public const int MONSTER_SKILL_014006 = 22014006;
	// デュラハン
	public const int MONSTER_SKILL_015001 = 22015001;
	public const int MONSTER_SKILL_015002 = 22015002;
	public const int MONSTER_SKILL_015003 = 22015003;
	public const int MONSTER_SKILL_015004 = 22015004;
	public const int MONSTER_SKILL_015005 = 22015005;
	// モルドラの呪い
	public const int MONSTER_SKILL_016001 = 22016001;
	public const int MONSTER_SKILL_016002 = 22016002;
	public const int MONSTER_SKILL_016003 = 22016003;
	public const int MONSTER_SKILL_016004 = 22016004;
	public const int MONSTER_SKILL_016005 = 22016005;
	// レッドテューン
	public const int MONSTER_SKILL_017001 = 22017001;
	public const int MONSTER_SKILL_017002 = 22017002;
	public const int MONSTER_SKILL_017003 = 22017003;
	public const int MONSTER_SKILL_017004 = 22017004;
	// デスアラクネ
	public const int MONSTER_SKILL_018001 = 22018001;
	public const int MONSTER_SKILL_018002 = 22018002;
	public const int MONSTER_SKILL_018003 = 22018003;
	public const int MONSTER_SKILL_018004 = 22018004;
	public const int MONSTER_SKILL_018005 = 22018005;
	// 女王シリィ
	public const int MONSTER_SKILL_019001 = 22019001;
	public const int MONSTER_SKILL_019002 = 22019002;
	public const int MONSTER_SKILL_019003 = 22019003;
	public const int MONSTER_SKILL_019004 = 22019004;
	// あくましんかん
	public const int MONSTER_SKILL_020001 = 22020001;
	// 鱗鰭のヴィグラス
	public const int MONSTER_SKILL_021001 = 22021001;
	/// <summary>
	/// Groups after 020 keep the same layout; group 020 above declares only index 001.
	/// </summary>
	public const int MONSTER_SKILL_021002 = 22021002;
	public const int MONSTER_SKILL_021003 = 22021003;
	public const int MONSTER_SKILL_021004 = 22021004;
	public const int MONSTER_SKILL_021005 = 22021005;
	// 赤眼の夫ヒョード
	public const int MONSTER_SKILL_022001 = 22022001;
	public const int MONSTER_SKILL_022002 = 22022002;
	public const int MONSTER_SKILL_022003 = 22022003;
	public const int MONSTER_SKILL_022004 = 22022004;
	public const int MONSTER_SKILL_022005 = 22022005;
	// 黒の剣を持つ男
	public const int MONSTER_SKILL_023001 = 22023001;
	public const int MONSTER_SKILL_023002 = 22023002;
	public const int MONSTER_SKILL_023003 = 22023003;
	public const int MONSTER_SKILL_023004 = 22023004;
	public const int MONSTER_SKILL_023005 = 22023005;
	public const int MONSTER_SKILL_023006 = 22023006;
	// 波のハイドラ
	public const int MONSTER_SKILL_024001 = 22024001;
	public const int MONSTER_SKILL_024002 = 22024002;
	public const int MONSTER_SKILL_024003 = 22024003;
	public const int MONSTER_SKILL_024004 = 22024004;
	public const int MONSTER_SKILL_024005 = 22024005;
	public const int MONSTER_SKILL_024006 = 22024006;
	//ラグズ
	public const int MONSTER_SKILL_025001 = 22025001;
	/// <summary>
	/// Group 025 is the last monster-skill group, matching MONSTER_ATTACK_025001.
	/// </summary>
	public const int MONSTER_SKILL_025002 = 22025002;
	public const int MONSTER_SKILL_025003 = 22025003;
	public const int MONSTER_SKILL_025004 = 22025004;
	// 大型ボス(レイド)
	// たまげし王ベルサンドラ
	public const int BOSS_SKILL_001001 = 32001001;
	/// <summary>
	/// Family 32 boss skills use groups 001 to 007 and 012 to 013; group 001 also holds index 099,
	/// declared at the end of the class apart from its other entries.
	/// </summary>
	public const int BOSS_SKILL_001002 = 32001002;
	public const int BOSS_SKILL_001003 = 32001003;
	public const int BOSS_SKILL_001004 = 32001004;
	public const int BOSS_SKILL_001005 = 32001005;
	public const int BOSS_SKILL_001006 = 32001006;
	public const int BOSS_SKILL_001007 = 32001007;
	public const int BOSS_SKILL_001008 = 32001008;
	// 極悪ナルシー
	public const int BOSS_SKILL_002001 = 32002001;
	public const int BOSS_SKILL_002002 = 32002002;
	public const int BOSS_SKILL_002003 = 32002003;
	public const int BOSS_SKILL_002004 = 32002004;
	public const int BOSS_SKILL_002005 = 32002005;
	public const int BOSS_SKILL_002006 = 32002006;
	public const int BOSS_SKILL_002007 = 32002007;
	// グネラバ
	public const int BOSS_SKILL_003001 = 32003001;
	public const int BOSS_SKILL_003002 = 32003002;
	public const int BOSS_SKILL_003003 = 32003003;
	public const int BOSS_SKILL_003004 = 32003004;
	public const int BOSS_SKILL_003005 = 32003005;
	public const int BOSS_SKILL_003006 = 32003006;
	public const int BOSS_SKILL_003007 = 32003007;
	// カグラバチ
	public const int BOSS_SKILL_004001 = 32004001;
	public const int BOSS_SKILL_004002 = 32004002;
	public const int BOSS_SKILL_004003 = 32004003;
	public const int BOSS_SKILL_004004 = 32004004;
	public const int BOSS_SKILL_004005 = 32004005;
	public const int BOSS_SKILL_004006 = 32004006;
	/// <summary>
	/// Groups 002 to 005 each run to index 007, while group 001 runs to 008.
	/// </summary>
	public const int BOSS_SKILL_004007 = 32004007;
	// 悪神フォモール
	public const int BOSS_SKILL_005001 = 32005001;
	public const int BOSS_SKILL_005002 = 32005002;
	public const int BOSS_SKILL_005003 = 32005003;
	public const int BOSS_SKILL_005004 = 32005004;
	public const int BOSS_SKILL_005005 = 32005005;
	public const int BOSS_SKILL_005006 = 32005006;
	public const int BOSS_SKILL_005007 = 32005007;
	// 自らを神と名乗る男
	public const int BOSS_SKILL_006001 = 32006001;
	public const int BOSS_SKILL_006002 = 32006002;
	/// <summary>
	/// Groups 006 and 007 are shorter, with three and two indexes.
	/// </summary>
	public const int BOSS_SKILL_006003 = 32006003;
	// 破滅のアーク
	public const int BOSS_SKILL_007001 = 32007001;
	public const int BOSS_SKILL_007002 = 32007002;
	// ボス
	// アゼル
	public const int BOSS_SKILL_012001 = 32012001;
	/// <summary>
	/// Groups 012 and 013 continue family 32 after the gap from 008 to 011.
	/// </summary>
	public const int BOSS_SKILL_012002 = 32012002;
	// 故郷を想う狩人
	public const int BOSS_SKILL_013001 = 32013001;
	public const int BOSS_SKILL_013002 = 32013002;
	public const int BOSS_SKILL_013003 = 32013003;
	
	//リターン攻撃待機中のカルキ
	public const int BOSS_SKILL_001099 = 32001099;
	// 最大
	public const int NUM = 301;
};
