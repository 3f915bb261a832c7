/*
 * Holds one combatant's battle figures: level, HP, MP, the four base stats, rank multipliers,
 * element and status-effect tables, drops and assorted rates. Almost every number sits in a Crypt
 * wrapper (cint, cushort, cfloat, cuint, or a cArray of them) and is reached only through a
 * property that reads or writes its Value, so callers use plain types while the field keeps the
 * wrapper. Array properties return a cast plain array. On set they ignore null and pass the new
 * array to CopyFrom in CheckSize mode, targeting an array whose length was fixed when the object
 * was built. The nested classes follow the same pattern, and the empty constructor leaves every
 * null-initialised reference field null.
 */
using UnityEngine;

public class BattleStatus
{
	public const int SPECIAL_SKILL_PARAM = 9;

	Crypt.cushort m_lv = new Crypt.cushort(0);
	/// <summary>
	/// lv and the four base stats use cushort, so each holds 0 to 65535; a caller assigning an int
	/// needs an explicit cast, which wraps when unchecked.
	/// </summary>
	public ushort lv { get { return m_lv.Value; } set { m_lv.Value = value; } }

	Crypt.cint m_hp = new Crypt.cint(0);
	/// <summary>
	/// Hp and Mp are signed and the setter stores whatever it is given, so any floor or ceiling
	/// must be applied by the caller.
	/// </summary>
	public int Hp { get { return m_hp.Value; } set { m_hp.Value = value; } }

	Crypt.cint m_mp = new Crypt.cint(0);
	public int Mp { get { return m_mp.Value; } set { m_mp.Value = value; } }

	Crypt.cushort m_atk = new Crypt.cushort(0);
	public ushort Atk { get { return m_atk.Value; } set { m_atk.Value = value; } }

	Crypt.cushort m_def = new Crypt.cushort(0);
	public ushort Def { get { return m_def.Value; } set { m_def.Value = value; } }

	Crypt.cushort m_mag = new Crypt.cushort(0);
	public ushort Mag { get { return m_mag.Value; } set { m_mag.Value = value; } }

	Crypt.cushort m_agi = new Crypt.cushort(0);
	public ushort Agi { get { return m_agi.Value; } set { m_agi.Value = value; } }

	/// <summary>
	/// Kept as an int and exposed as CharaManager.WeaponCategory only through wepCategory, which
	/// casts both ways.
	/// </summary>
	Crypt.cint m_weapon_category = new Crypt.cint(0);

	/// <summary>
	/// Element tables get ELEMENT_DATA_NUM slots and status-effect tables STATS_EFF_DATA_NUM slots,
	/// so an index valid in the anti table of a pair is valid in the add table too.
	/// </summary>
	Crypt.cArray<Crypt.csbyte, sbyte> m_anti_attribute = new Crypt.cArray<Crypt.csbyte, sbyte>(GameDataCommon.ELEMENT_DATA_NUM);
	Crypt.cArray<Crypt.csbyte, sbyte> m_anti_st_eff = new Crypt.cArray<Crypt.csbyte, sbyte>(GameDataCommon.STATS_EFF_DATA_NUM);
	Crypt.cArray<Crypt.csbyte, sbyte> m_add_attribute = new Crypt.cArray<Crypt.csbyte, sbyte>(GameDataCommon.ELEMENT_DATA_NUM);
	Crypt.cArray<Crypt.csbyte, sbyte> m_add_st_eff = new Crypt.cArray<Crypt.csbyte, sbyte>(GameDataCommon.STATS_EFF_DATA_NUM);
	Crypt.cfloat m_act_interval_time = new Crypt.cfloat(0);
	Crypt.cuint m_crystal_mag_cmd = new Crypt.cuint(0);
	Crypt.cuint m_steff_time_long_flg = new Crypt.cuint(0);
	Crypt.cuint m_atk_steff_flg = new Crypt.cuint(0);
	
	Crypt.cint m_absorb_hp = new Crypt.cint(0);
	Crypt.cint m_absorb_mp = new Crypt.cint(0);
	Crypt.cint m_critical_rate = new Crypt.cint(0);
	Crypt.cint m_shield_rate = new Crypt.cint(0);
	Crypt.cint m_heal_up_rate = new Crypt.cint(0);
	Crypt.cint m_skill_up_rate = new Crypt.cint(0);
	Crypt.cint m_endure_one_hp_rate = new Crypt.cint(0);
	
	/// <summary>
	/// The length is fixed here; DropItemList's setter copies into this array and never replaces
	/// it.
	/// </summary>
	Crypt.cArray<Crypt.cuint, uint> m_drop_item_list = new Crypt.cArray<Crypt.cuint, uint>(GDSEncountConfig.DROP_ITEM_TOTAL_NUM);
	
	/// <summary>
	/// One float per GameDataCommon.STS_RANK entry, read and written by AtkRank, DefRank,
	/// MagAtkRank and MagDefRank using the enum's int value as the index.
	/// </summary>
	Crypt.cArray<Crypt.cfloat, float> m_sts_rank = new Crypt.cArray<Crypt.cfloat, float>(GameDataCommon.STS_RANK_PARAM_NUM);
	
	Crypt.cArray<Crypt.cint, int> m_special_skill_param = new Crypt.cArray<Crypt.cint, int>(SPECIAL_SKILL_PARAM);
	
	/// <summary>
	/// Unlike most members, name is a plain field with no wrapper and starts null.
	/// </summary>
	public string name;

	/// <summary>
	/// Pairs a type with a parameter; both are set once in the constructor and exposed read-only.
	/// </summary>
	public class DamageUpMonster
	{
		Crypt.cint m_type = new Crypt.cint(0);
		Crypt.cint m_pamra = new Crypt.cint(0);
		
		public DamageUpMonster(int _type,int _param){
			m_type.Value = _type;
			m_pamra.Value = _param;
		}
	
		public int type { get { return m_type.Value; } }
		public int param { get { return m_pamra.Value; } }
	}
	
	public DamageUpMonster[] DmgUpMonsterList;

	/// <summary>
	/// Holds physical and magic damage inputs side by side: one int base damage and three float
	/// rates for each, all defaulting to 0.
	/// </summary>
	public class BaseDamageInfo
	{
		Crypt.cint c_base_damage = new Crypt.cint(0);
		Crypt.cint c_mag_base_damage = new Crypt.cint(0);
		Crypt.cfloat c_rank_rate = new Crypt.cfloat(0);	//攻撃倍率補正
		Crypt.cfloat c_dmg_rate = new Crypt.cfloat(0);	//連撃補正
		Crypt.cfloat c_atk_rate = new Crypt.cfloat(0);	//基礎攻撃力数値
		
		Crypt.cfloat c_mag_rank_rate = new Crypt.cfloat(0);	//攻撃倍率補正
		Crypt.cfloat c_mag_dmg_rate = new Crypt.cfloat(0);	//連撃補正
		Crypt.cfloat c_mag_atk_rate = new Crypt.cfloat(0);	//基礎攻撃力数値
		
		public int AtkBaseDamage { get { return c_base_damage.Value; } set { c_base_damage.Value = value; } }
		public int MagAtkBaseDamage { get { return c_mag_base_damage.Value; } set { c_mag_base_damage.Value = value; } }
		
		public float RankRate { get { return c_rank_rate.Value; } set { c_rank_rate.Value = value; } }
		public float DmgRate { get { return c_dmg_rate.Value; } set { c_dmg_rate.Value = value; } }
		public float AtkRate { get { return c_atk_rate.Value; } set { c_atk_rate.Value = value; } }
		
		public float MagRankRate { get { return c_mag_rank_rate.Value ; } set { c_mag_rank_rate.Value = value; } }
		public float MagDmgRate { get { return c_mag_dmg_rate.Value; } set { c_mag_dmg_rate.Value = value; } }
		public float MagAtkRate { get { return c_mag_atk_rate.Value; } set { c_mag_atk_rate.Value = value; } }
	}
	
	/// <summary>
	/// The BattleStatus constructor never creates this, so it stays null until other code assigns
	/// one.
	/// </summary>
	public BaseDamageInfo DamageInfo;
	
	public float actIntervalTime { get { return m_act_interval_time.Value; } set { m_act_interval_time.Value = value; } }

	public GameDataCommon.ELEMENT AttackElement;

	/// <summary>
	/// The int-to-enum cast does no validation, so an int with no matching member comes back as
	/// that raw number typed as the enum.
	/// </summary>
	public CharaManager.WeaponCategory wepCategory { get { return (CharaManager.WeaponCategory)m_weapon_category.Value; } set { m_weapon_category.Value = (int)value; } }

	public uint crystalMagCmdId { get { return m_crystal_mag_cmd.Value; } set { m_crystal_mag_cmd.Value = value; } }
	/// <summary>
	/// Assigning null is ignored and keeps the old contents.
	/// </summary>
	public uint[] DropItemList { get { return (uint[])m_drop_item_list; } set { if (value != null) m_drop_item_list.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize); } }

	/// <summary>
	/// Unlike the other arrays, this one starts null and its setter swaps the reference, so the
	/// caller's cArray object itself is held here.
	/// </summary>
	Crypt.cArray<Crypt.cuint, uint> m_add_monster_list = null;
	public Crypt.cArray<Crypt.cuint, uint> AddMonsterList { get { return m_add_monster_list; } set { m_add_monster_list = value; } }

	public GDSItemConfig.EquipSkill[] EquipSkillList = null;
	
	public int absorbHpRate { get { return m_absorb_hp.Value; } set { m_absorb_hp.Value = value; } }
	public int absorbMpRate { get { return m_absorb_mp.Value; } set { m_absorb_mp.Value = value; } }
	public int criticalRate { get { return m_critical_rate.Value; } set { m_critical_rate.Value = value; } }
	public int shieldRate { get { return m_shield_rate.Value; } set { m_shield_rate.Value = value; } }
	public int healUpRate { get { return m_heal_up_rate.Value; } set { m_heal_up_rate.Value = value; } }
	public int endureOneHpRate { get { return m_endure_one_hp_rate.Value; } set { m_endure_one_hp_rate.Value = value; } }
	public int skillUpRate { get { return m_skill_up_rate.Value; } set { m_skill_up_rate.Value = value; } }
	public float AtkRank { get { return m_sts_rank[(int)GameDataCommon.STS_RANK.ATK]; } set { m_sts_rank[(int)GameDataCommon.STS_RANK.ATK] = value; } }
	public float DefRank { get { return m_sts_rank[(int)GameDataCommon.STS_RANK.DEF]; } set { m_sts_rank[(int)GameDataCommon.STS_RANK.DEF] = value; } }
	public float MagAtkRank { get { return m_sts_rank[(int)GameDataCommon.STS_RANK.MAG_ATK]; } set { m_sts_rank[(int)GameDataCommon.STS_RANK.MAG_ATK] = value; } }
	public float MagDefRank { get { return m_sts_rank[(int)GameDataCommon.STS_RANK.MAG_DEF]; } set { m_sts_rank[(int)GameDataCommon.STS_RANK.MAG_DEF] = value; } }
	/// <summary>
	/// AtkStEff reads and writes m_add_st_eff, and AtkAttribute below uses m_add_attribute, so the
	/// Atk and add names refer to the same tables.
	/// </summary>
	public sbyte[] AtkStEff { get { return (sbyte[])m_add_st_eff; } set { if ( value != null )m_add_st_eff.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize); } }
	public uint AtkSteffFlg { get { return m_atk_steff_flg.Value; } set { m_atk_steff_flg.Value = value; } }
	public uint AtkLongSteffTimeFlg { get { return m_steff_time_long_flg.Value; } set { m_steff_time_long_flg.Value = value; } }
	public sbyte[] AntiStEff { get { return (sbyte[])m_anti_st_eff; } set { if ( value != null )m_anti_st_eff.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize); } }
	public sbyte[] AtkAttribute { get { return (sbyte[])m_add_attribute; } set { if ( value != null )m_add_attribute.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize); } }
	public sbyte[] AntiAttribute { get { return (sbyte[])m_anti_attribute; } set { if ( value != null )m_anti_attribute.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize); } }

	/// <summary>
	/// These flags are plain bools that start false, outside the Crypt wrappers.
	/// </summary>
	public bool isDeathNotErase = false;

	public bool isBoss = false;
	public bool isBigMonster = false;
	public bool isHuntTarget = false;	// 討伐クエストの討伐対象フラグ
	public bool isLuckyMonster = false;	// ラッキーモンスターのフラグ
	
	public bool isEquipZackRing = false;	//ザックの指輪装備してます

	//スキル無効率
	public class AntiSkillParam
	{
		Crypt.cint c_id = new Crypt.cint(0);
		/// <summary>
		/// rate is an sbyte, so it ranges from -128 to 127, while the skill id is a full int.
		/// </summary>
		Crypt.csbyte c_rate = new Crypt.csbyte(0);

		public AntiSkillParam(int _id, sbyte _param)
		{
			c_id.Value = _id;
			c_rate.Value = _param;
		}
		
		public int skill_id { get { return c_id.Value; } set { c_id.Value = value; } }
		public sbyte rate { get { return c_rate.Value; } set { c_rate.Value = value; } }
	}
	
	public AntiSkillParam[] AntiSkillParamList;
	
	/// <summary>
	/// Does nothing itself: field initialisers have already created every wrapper at 0 and sized
	/// every cArray.
	/// </summary>
	public BattleStatus()
	{
	}
}
