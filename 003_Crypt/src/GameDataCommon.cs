using UnityEngine;

/// <summary>
/// 汎用ＧＤＳ.
/// </summary>

public partial class GameDataCommon
{
	//エレメント
	public enum ELEMENT
	{
		NONE = 0,		//無属性
		FIRE,			//【炎】
		ICE,			//【氷】
		THUNDER,		//【雷】
		WIND,			//【風】
		WATER,			//【水】
		NUM,			//数

		DATA_TOP = FIRE,
	}

	//性別
	public enum GENDER
	{
		NONE = 0,		//無
		MALE,			//男
		FEMALE,			//女
		UNISEXED,		//兼用
	}	

	//ステータス効果
	public enum STATS_EFF
	{
		NONE = 0x00,

		//状態異常
		POISON,			//毒
		SLEEP,			//睡眠
		PARALYSIS,		//麻痺
		CONFUSION,		//混乱
		DARK,			//暗黒

		NUM,			//数

		/// <summary>
		/// Fixed at 0x20 apart from NUM so more ailments can be added below it; ALL_STATS_EFF is
		/// 0x1F.
		/// </summary>
		RANDOM_STATS_EFF = 0x20,						//状態異常ランダム
		ALL_STATS_EFF = (RANDOM_STATS_EFF-1),			//状態異常全部
	
		DATA_TOP = POISON,

		/// <summary>
		/// Aliases share values with other members, so a switch cannot list both names.
		/// </summary>
		DISABLE_SKILL = DARK,
		DISABLE_HEAL = NUM,
	}

	//職業
	public enum JOB
	{
		NONE = 0,		//無
		SOLDIER,		//兵
 		MAGE,			//魔
		THIEF,			//盗
		BARD,			//隠
		NUM,			//数

		DATA_TOP = SOLDIER,

		// 呼び出し側の別名 (job01 warrior, job02 magician, job03 thief, job04 minstrel)
		NULL = NONE, MAX = NUM, GLT = DATA_TOP, GLT_MAX = NUM,
		WARRIOR = SOLDIER, Warrior = SOLDIER, FIGHTER = SOLDIER,
		MAGICIAN = MAGE, Magician = MAGE, WIZARD = MAGE,
		Thief = THIEF, MINSTREL = BARD, Minstrel = BARD,
	}

	//ギルド
	public enum GUILD
	{
		NONE = 0,		//無
		UNIT,			//ユニット
		KINGDOM_SOLDIERS,//王国軍
		NOMADS_ALLIANCE,	//遊牧民連合
		MYSTIC_ATELIER,	//謎の工房
		MERCHANT,		//商人
		METAL_HUNTERS,	//メタル・ハンターズ
		PRIVATE_ARMY,	//私設部隊
		NUM,			//数

		DATA_TOP = UNIT,
	}
	
	public static int ELEMENT_NUM { get { return (int)ELEMENT.NUM;}}
	/// <summary>
	/// Counts only real entries, leaving out NONE; for ELEMENT this is 6 - 1 = 5.
	/// </summary>
	public static int ELEMENT_DATA_NUM { get { return (int)ELEMENT.NUM - (int)ELEMENT.DATA_TOP;}}
	public static int STATS_EFF_NUM { get { return (int)STATS_EFF.NUM;}}
	public static int STATS_EFF_DATA_NUM { get { return (int)STATS_EFF.NUM - (int)STATS_EFF.DATA_TOP;}}
	public static int JOB_NUM { get { return (int)JOB.NUM;}}
	public static int JOB_DATA_NUM { get { return (int)JOB.NUM - (int)JOB.DATA_TOP;}}
	public static int GUILD_NUM { get { return (int)GUILD.NUM;}}
	public static int GUILD_DATA_NUM { get { return (int)GUILD.NUM - (int)GUILD.DATA_TOP;}}
	public static int STS_RANK_PARAM_NUM { get { return (int)STS_RANK_PARAM.NUM;}}

	//ステータスランク
	public enum STS_RANK_PARAM
	{
		ATK = 0,
		DEF,
		MAG_ATK,
		MAG_DEF,

		NUM,
	}

	//採集の種類 (PickingManager.PickingType と同じ並び)
	public enum PickingType
	{
		None = -1,
		Cut,			//樵
		Mine,			//採掘
		Dig,			//発掘
		MagicShine,		//魔法光掘り
	}

	//曜日 (1:日曜 ～ 7:土曜)
	public enum DAY_OF_WEEK
	{
		NONE = 0,
		SUN,
		MON,
		TUE,
		WED,
		THU,
		FRI,
		SAT,

		NULL = NONE,
	}

	public static System.DayOfWeek GetSystemDayOfWeek(DAY_OF_WEEK _day)
	{
		return (System.DayOfWeek)((int)_day - (int)DAY_OF_WEEK.SUN);
	}
}
