/*
 * Holds one combatant's battle figures: level, HP and MP, the four core stats, command damage,
 * resistances, added effects, drop items and per-stat multipliers. Almost every numeric value sits
 * in a Crypt wrapper field and is read or written only through a public property's Value access,
 * so callers never touch the wrappers. The nested classes are small records gathered into the
 * public arrays further down. Array-backed properties copy incoming data into arrays created with
 * the object and skip null input. The only shared state is this object's own fields, and no call
 * order is required.
 */
using UnityEngine;

public class BattleStatus
{
	/// <summary>
	/// Pairs a type with a parameter; both are fixed by the constructor and exposed read-only.
	/// </summary>
	public class DamageUpMonster
	{
		private Crypt.cint m_type = new Crypt.cint(0);
		private Crypt.cint m_pamra = new Crypt.cint(0);
		
		public DamageUpMonster(int _type,int _param)
		{
			m_type.Value = _type;
			m_pamra.Value = _param;
		}
		
		public int type { get { return m_type.Value; } }
		public int param { get { return m_pamra.Value; } }
	}

	/// <summary>
	/// Same shape as DamageUpMonster, kept as a separate type so the two arrays cannot be mixed up.
	/// </summary>
	public class EquipSkill
	{
		private Crypt.cint m_type = new Crypt.cint(0);
		private Crypt.cint m_pamra = new Crypt.cint(0);
		
		public EquipSkill(int _type,int _param)
		{
			m_type.Value = _type;
			m_pamra.Value = _param;
		}
		
		public int type { get { return m_type.Value; } }
		public int param { get { return m_pamra.Value; } }
	}

	public class DamageUpDungeon
	{
		private Crypt.cint m_map_id = new Crypt.cint(0);
		private Crypt.cint m_type = new Crypt.cint(0);
		private Crypt.cint m_param = new Crypt.cint(0);
		private Crypt.cint m_level = new Crypt.cint(0);

		/// <summary>
		/// The argument order (type, param, map id, level) differs from the field order above, so
		/// calls must follow this signature and not the field layout.
		/// </summary>
		public DamageUpDungeon(int _type,int _param,int _map_id,int _level)
		{
			m_type.Value = _type;
			m_param.Value = _param;
			m_map_id.Value = _map_id;
			m_level.Value = _level;
		}

		public int map_id { get { return m_map_id.Value; } }
		public int type { get { return m_type.Value; } }
		/// <summary>
		/// param and level can be changed after construction, while map_id and type stay fixed.
		/// </summary>
		public int param { 
			get { return m_param.Value;}
			set{m_param.Value = value;}
		}
		public int level { 
			get { return m_level.Value;}
			set{m_level.Value = value;}
		}
	}

	/// <summary>
	/// Groups the base damage values with their rank, damage and attack rates, each kept twice:
	/// once for the physical path and once with a Mag prefix. Every field starts at zero, so
	/// anything not set reads back as 0 or 0f.
	/// </summary>
	public class BaseDamageInfo
	{
	public	BaseDamageInfo()
		{}
		private Crypt.cint	c_base_damage = new Crypt.cint(0);
		private	Crypt.cint	c_mag_base_damage = new Crypt.cint(0);
		private	Crypt.cfloat c_rank_rate = new Crypt.cfloat(0f);
		private Crypt.cfloat c_dmg_rate = new Crypt.cfloat(0f);
		private Crypt.cfloat c_atk_rate = new Crypt.cfloat(0f);
		private Crypt.cfloat c_mag_rank_rate = new Crypt.cfloat(0f);
		private Crypt.cfloat c_mag_dmg_rate = new Crypt.cfloat(0f);
		private Crypt.cfloat c_mag_atk_rate = new Crypt.cfloat(0f);

		public int   AtkBaseDamage
		{
			get{return c_base_damage.Value;}
			set{c_base_damage.Value = value;}
		}
		public int   MagAtkBaseDamage
		{
			get{return c_mag_base_damage.Value;}
			set{c_mag_base_damage.Value = value;}
		}
		public float RankRate
		{
			get{return c_rank_rate.Value;}
			set{c_rank_rate.Value = value;}
		}
		public float DmgRate
		{
			get{return c_dmg_rate.Value;}
			set{c_dmg_rate.Value = value;}
		}
		public float AtkRate
		{
			get{return c_atk_rate.Value;}
			set{c_atk_rate.Value = value;}
		}
		public float MagRankRate
		{
			get{return c_mag_rank_rate.Value;}
			set{c_mag_rank_rate.Value = value;}
		}
		public float MagDmgRate
		{
			get{return c_mag_dmg_rate.Value;}
			set{c_mag_dmg_rate.Value = value;}
		}
		public float MagAtkRate
		{
			get{return c_mag_atk_rate.Value;}
			set{c_mag_atk_rate.Value = value;}
		}
	}
	/// <summary>
	/// Links a skill id to an sbyte rate. The rate can only be -128 to 127, so a larger int has to
	/// be narrowed by the caller before it reaches the constructor.
	/// </summary>
	public class AntiSkillParam
	{
		private Crypt.cint  c_id = new Crypt.cint(0);
		private Crypt.csbyte c_rate = new Crypt.csbyte(0);

		public AntiSkillParam(int _id,sbyte _param)
		{
			c_id.Value = _id;
			c_rate.Value = _param;
		}
		public int skill_id
		{
			get{return c_id.Value;}
			set{c_id.Value = value;}
		}
		public sbyte rate
		{
			get{return c_rate.Value;}
			set{c_rate.Value = value;}
		}
	}

	/// <summary>
	/// Level and the four core stats are ushort (0 to 65535), while HP and MP use int.
	/// </summary>
	private Crypt.cushort 	m_lv = new Crypt.cushort(0);
	
	private Crypt.cint 		m_hp = new Crypt.cint(0);
	private Crypt.cint 		m_mp = new Crypt.cint(0);
	private Crypt.cushort 	m_atk = new Crypt.cushort(0);
	private Crypt.cushort 	m_def = new Crypt.cushort(0);
	private Crypt.cushort 	m_mag = new Crypt.cushort(0);
	private Crypt.cushort 	m_agi = new Crypt.cushort(0);
	
	private Crypt.cint		m_weapon_category = new Crypt.cint(0);
	
	/// <summary>
	/// Unlike the other arrays, this one is not created here and stays null until AddMonsterList is
	/// assigned.
	/// </summary>
	private Crypt.cArray<Crypt.cuint, uint>		m_add_monster_list;
	
	/// <summary>
	/// Attribute and status-effect arrays hold five sbyte entries each, so values can be negative
	/// as well as positive.
	/// </summary>
	private Crypt.cArray<Crypt.csbyte, sbyte>	m_anti_attribute  = new Crypt.cArray<Crypt.csbyte, sbyte>(5);
	private Crypt.cArray<Crypt.csbyte, sbyte>	m_anti_st_eff     = new Crypt.cArray<Crypt.csbyte, sbyte>(5);
	/// <summary>
	/// Sized one larger than BTL_ATTACK_STATUS_NUM.
	/// </summary>
	private Crypt.cArray<Crypt.cbyte, byte>		m_anti_atk_sts    = new Crypt.cArray<Crypt.cbyte, byte>(GameDataCommon.BTL_ATTACK_STATUS_NUM+1);
	
	private Crypt.cArray<Crypt.csbyte, sbyte>	m_add_attribute  = new Crypt.cArray<Crypt.csbyte, sbyte>(5);
	private Crypt.cArray<Crypt.csbyte, sbyte>	m_add_st_eff     = new Crypt.cArray<Crypt.csbyte, sbyte>(5);
	private Crypt.cfloat m_act_interval_time = new Crypt.cfloat(0f);		//コマンド上昇
	private Crypt.cuint m_crystal_mag_cmd = new Crypt.cuint(0);				//クリスタル暴走時の魔法選択
	private Crypt.cuint	m_steff_time_long_flg = new Crypt.cuint(0);			//バッドステータスの継続時間を長くするフラグ
	private Crypt.cuint	m_atk_steff_flg = new Crypt.cuint(0);				//バッドステータス効果付与率アップフラグ
	
	private Crypt.cint		m_absorb_hp = new Crypt.cint(0);				//HP吸収
	private Crypt.cint		m_absorb_mp = new Crypt.cint(0);				//MP吸収
	private Crypt.cint		m_critical_rate = new Crypt.cint(0);			//クリティカル率アップ
	private Crypt.cint		m_shield_rate = new Crypt.cint(0);				//盾ガードバトル開始時発動率
	private Crypt.cint		m_heal_up_rate = new Crypt.cint(0);			//魔法回復量up
	private Crypt.cint		m_skill_up_rate = new Crypt.cint(0);		//スキル発動率up
	private	Crypt.cint		m_endure_one_hp_rate = new Crypt.cint(0);	//ピンチ時ストレスマッハ発動率
	
	private Crypt.cArray<Crypt.cuint, uint>	m_drop_item_list = new Crypt.cArray<Crypt.cuint, uint>(GameDataCommon.DROP_ITEM_TOTAL_NUM);	//ドロップしたアイテムのID
	
	/// <summary>
	/// Backs AtkRank, DefRank, MagAtkRank and MagDefRank at indexes 0 to 3 in that order, so
	/// changing a slot also changes which property reads it.
	/// </summary>
	private Crypt.cArray<Crypt.cfloat, float> m_sts_rank = new Crypt.cArray<Crypt.cfloat, float>(4);
	//コマンドダメージ
	private Crypt.cushort		m_atk_main = new Crypt.cushort(0);
	private Crypt.cushort		m_atk_sub  = new Crypt.cushort(0);
	private Crypt.cushort		m_atk_skill = new Crypt.cushort(0);
	private Crypt.cbyte			m_atk_main_type = new Crypt.cbyte(0);
	private Crypt.cbyte			m_atk_sub_type  = new Crypt.cbyte(0);
	
	/// <summary>
	/// The plain public fields in this class skip the Crypt wrappers and are read and written
	/// directly.
	/// </summary>
	public string name;
	public GameDataCommon.JOB jobId;
	public ushort lv
	{get {return m_lv.Value;}
		set {m_lv.Value = value;}
	}
	
	public int Hp
	{get {return m_hp.Value;}
		set {m_hp.Value = value;}
	}
	public int Mp
	{get {return m_mp.Value;}
		set {m_mp.Value = value;}
	}
	public ushort Atk
	{get {return m_atk.Value;}
		set {m_atk.Value = value;}
	}
	public ushort Def
	{get {return m_def.Value;}
		set {m_def.Value = value;}
	}
	public ushort Mag
	{get {return m_mag.Value;}
		set {m_mag.Value = value;}
	}
	public ushort Agi
	{get {return m_agi.Value;}
		set {m_agi.Value = value;}
	}
	//コマンドダメージ
	public ushort AtkMain
	{get {return m_atk_main.Value;}
		set {m_atk_main.Value = value;}
	}
	public ushort AtkSub
	{get {return m_atk_sub.Value;}
		set {m_atk_sub.Value = value;}
	}
	public ushort AtkSkill
	{get {return m_atk_skill.Value;}
		set {m_atk_skill.Value = value;}
	}
	public byte AtkMainType
	{get {return m_atk_main_type.Value;}
		set {m_atk_main_type.Value = value;}
	}
	public byte AtkSubType
	{get {return m_atk_sub_type.Value;}
		set {m_atk_sub_type.Value = value;}
	}
	
	public float actIntervalTime
	{
		get {return m_act_interval_time.Value;}
		set {m_act_interval_time.Value = value;}
	}
	
	public int wepCategory
	{
		get {return m_weapon_category.Value;}
		set {m_weapon_category.Value = value;}
	}
	
	public uint crystalMagCmdId
	{
		get {return m_crystal_mag_cmd.Value;}
		set {m_crystal_mag_cmd.Value = value;}
	}
	
	/// <summary>
	/// The getter converts the cArray to uint[]. The setter copies into the array created with this
	/// object using CheckSize mode and does not swap the reference, so the field keeps its own
	/// array object. A null value is ignored and leaves the old contents in place.
	/// </summary>
	public uint[] DropItemList
	{ 
		get {return m_drop_item_list;}
		set { if(value != null){m_drop_item_list.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize);}}
	}
	
	/// <summary>
	/// Unlike DropItemList, the setter stores the given cArray reference itself, so the caller and
	/// this object share one instance.
	/// </summary>
	public Crypt.cArray<Crypt.cuint, uint> AddMonsterList
	{ 
		get {return m_add_monster_list;}
		set {m_add_monster_list = value;}
	}
	
	/// <summary>
	/// These arrays and DamageInfo start as null until they are assigned. Code that reads them has
	/// to allow for a missing list.
	/// </summary>
	public DamageUpMonster[]	DmgUpMonsterList;
	public DamageUpDungeon[]	DmgUpDungeonList;
	public AntiSkillParam[]		AntiSkillParamList;
	public EquipSkill[]			EquipSkillList;
	public BaseDamageInfo		DamageInfo;
	
	public GameDataCommon.ELEMENT		AttackElement;
	/// <summary>
	/// Plain uint with no wrapper, default 0.
	/// </summary>
	public uint	StartUseCommand;
	public bool	isDeathNotErase = false;
	public bool isBoss = false;
	public bool isBigMonster = false;
	public bool isHuntTarget = false;
	public bool isLuckyMonster = false;
	public int  MedamaMonster;		//メダマモンスターの場合、登録した魔法使いのID
	//コマンド上昇
	public int absorbHpRate
	{
		get{return m_absorb_hp.Value;}
		set{m_absorb_hp.Value = value;}
	}	//HP吸収
	public int absorbMpRate
	{
		get{return m_absorb_mp.Value;}
		set{m_absorb_mp.Value = value;}
	}	//MP吸収
	public int criticalRate
	{
		get{return m_critical_rate.Value;}
		set{m_critical_rate.Value = value;}
	}
	public int shieldRate
	{
		get{return m_shield_rate.Value;}
		set{m_shield_rate.Value = value;}
	}
	public int healUpRate
	{
		get{return m_heal_up_rate.Value;}
		set{m_heal_up_rate.Value = value;}
	}
	public int endureOneHpRate
	{
		get{return m_endure_one_hp_rate.Value;}
		set{m_endure_one_hp_rate.Value = value;}
	}
	public int skillUpRate
	{
		get{return m_skill_up_rate.Value;}
		set{m_skill_up_rate.Value = value;}
	}

	/// <summary>
	/// Each rank property reads or writes one fixed slot of m_sts_rank through its indexer rather
	/// than through a Value property.
	/// </summary>
	public float AtkRank
	{
		get{return m_sts_rank[0];}
		set{m_sts_rank[0] = value;}
	}
	public float DefRank
	{
		get{return m_sts_rank[1];}
		set{m_sts_rank[1] = value;}
	}
	public float MagAtkRank
	{
		get{return m_sts_rank[2];}
		set{m_sts_rank[2] = value;}
	}
	public float MagDefRank
	{
		get{return m_sts_rank[3];}
		set{m_sts_rank[3] = value;}
	}
	/// <summary>
	/// This and the four array properties below follow the DropItemList rule: a null assignment
	/// does nothing, and other input is copied into the existing five-entry or
	/// BTL_ATTACK_STATUS_NUM+1 array.
	/// </summary>
	public sbyte[] AtkStEff
	{
		get{return m_add_st_eff;}
		set{ if(value != null){m_add_st_eff.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize);}}
	}
	public uint AtkSteffFlg
	{
		get{return m_atk_steff_flg.Value;}
		set{m_atk_steff_flg.Value = value;}
	}
	public uint AtkLongSteffTimeFlg
	{
		get{return m_steff_time_long_flg.Value;}
		set{m_steff_time_long_flg.Value = value;}
	}
	public sbyte[] AntiStEff
	{
		get{return m_anti_st_eff;}
		set{ if(value != null){m_anti_st_eff.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize);}}
	}
	public sbyte[] AtkAttribute
	{
		get{return m_add_attribute;}
		set{ if(value != null){m_add_attribute.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize);}}
	}
	public sbyte[] AntiAttribute
	{
		get{return m_anti_attribute;}
		set{ if(value != null){m_anti_attribute.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize);}}
	}
	public byte[] AntiAtkSts
	{
		get{return m_anti_atk_sts;}
		set{ if(value != null){m_anti_atk_sts.CopyFrom(value, Crypt.CArrayCopyMode.CheckSize);}}
	}
	
	/// <summary>
	/// Stored in a Crypt.cbool, unlike the plain bool flags above; it starts false.
	/// </summary>
	private Crypt.cbool	m_is_lv_sync = new Crypt.cbool(false);
	public bool isLvSync
	{
		get{return m_is_lv_sync.Value;}
		set{m_is_lv_sync.Value = value;}
	}
	
	/// <summary>
	/// All six per-stat rates start at 1f, while every other wrapped number in this class starts at
	/// 0.
	/// </summary>
	private Crypt.cfloat	 m_hp_rate  = new Crypt.cfloat(1f);
	private Crypt.cfloat	 m_mp_rate  = new Crypt.cfloat(1f);
	private	Crypt.cfloat	 m_atk_rate = new Crypt.cfloat(1f);
	private Crypt.cfloat	 m_def_rate = new Crypt.cfloat(1f);
	private Crypt.cfloat	 m_mag_rate = new Crypt.cfloat(1f);
	private Crypt.cfloat	 m_agi_rate = new Crypt.cfloat(1f);

	public float HpRate{ 
		get{return m_hp_rate.Value;}
		set{m_hp_rate.Value = value;}
	}
	public float MpRate{ 
		get{return m_mp_rate.Value;}
		set{m_mp_rate.Value = value;}
	}
	public float AtkRate{ 
		get{return m_atk_rate.Value;}
		set{m_atk_rate.Value = value;}
	}
	public float DefRate{ 
		get{return m_def_rate.Value;}
		set{m_def_rate.Value = value;}
	}
	public float MagRate{ 
		get{return m_mag_rate.Value;}
		set{m_mag_rate.Value = value;}
	}
	public float AgiRate{ 
		get{return m_agi_rate.Value;}
		set{m_agi_rate.Value = value;}
	}
	
	/// <summary>
	/// Plain bools left at false unless set.
	/// </summary>
	public bool isEquipZackRing;
	public bool isEquipZackRingEx;
}
