/*
 * Holds character, monster, growth-curve and per-level cap tables read from a tagged script asset,
 * and derives level-dependent stats from them. Build hands the bytes to ScriptInterpreter with
 * s_tag, whose static callbacks receive this object as _param and fill four keyed collections; a
 * *_LIST_BEG tag sizes a collection before its records are added. Record tags (CHARA_PARAM,
 * MONSTER_PARAM) remember their record in a temp field, so the tags that follow can attach
 * equipment, skills, job stone and command lists to it. At runtime CharaParam and MonsterParam
 * blend between an initial and a maximum value, and the rate comes from the shared growth-pattern
 * table reached through GameDataManager.CharaParam.
 */
using UnityEngine;

//----------------------------------------------------
// GDSCharaParam
// （キャラクター及びモンスターのデータ）
//----------------------------------------------------
public class GDSCharaParam : GDSBase
{
	//--------------
	// 定数
	public enum BTL_BASE_STATUS
	{
		HP = 0,		// HP
		MP,			// MP
		STR,		// 力
		MND,		// 心
		DEX,		// 器用さ
		QUI,		// 機敏さ
		DEF,		// 守備力
		AGI,		// 素早さ
		/// <summary>
		/// NUM counts the entries above (8) and sizes every per-base-stat array through
		/// BTL_BASE_STATUS_NUM, so new stats must go before it.
		/// </summary>
		NUM,
	};

	// 戦闘ステータス
	public enum BTL_STATUS
	{
		HP = 0,	// HP
		MP,		// MP
		ATK,	// 攻撃力
		DEF,	// 守備力
		MAG,	// 魔力
		AGI,	// 素早さ
		/// <summary>
		/// NUM (6) sizes BtlStatus, the monster stat arrays and CharaParamCap.btl_sts;
		/// CHR_PARAM_CAP_PARAM relies on HP and MP being the first two entries.
		/// </summary>
		NUM,
	};

	// 生産パラメータ
	public enum CREATE_STATUS
	{
		CP = 0,		// 生産時間
		GP,			// 生産成功度
		CRE,		// クリエイト値
		GAT,		// ガッツ
		/// <summary>
		/// NUM (4) sizes the production-stat arrays and part of the CHARA_PARAM argument block.
		/// </summary>
		NUM,
	};

	// 対アイテム（装備）相性
	public enum EQUIP_APTITUDE
	{
		NORMAL = 0,	// 相性は普通
		MAIN,		// ♥相性あり
		SUB,		// ♥♥相性あり
	};

	// 状態異常
	public enum STATUS_AILMENT
	{
		NONE = 0,		// 正常
		POISON = 1,	// 毒
		SLEEP,			// 眠り
		PARALYSIS,	// 麻痺
		CONFUSION,// 混乱
		DARK,			// 暗闇
		/// <summary>
		/// NUM is 6 because it counts NONE, so STATUS_AILMENT_DATA_NUM is 6 - 1 = 5 data entries,
		/// POISON through DARK.
		/// </summary>
		NUM,
		DATA_TOP = POISON, //敵モンスターデータは１から始まる
	};


	// 状態異常
	public enum STATUS_DAMAGE_LV
	{
		/// <summary>
		/// Monster data stores these as signed bytes and casts them straight to this enum.
		/// </summary>
		HIGHEST = 2,		// 最も効きやすい
		HIGH = 1,			// 効きやすい
		NORMAL = 0,			// 普通
		LOW = -1,			// 効きにくい
		LOWEST = -2,		// 最も効きにくい
		INVINCIBLE = -3,	// 効かない
	};


	//初期装備
	public enum INIT_EQIP_SLOT
	{
		MAIN_WEAPON = 0,	// メイン武器
		SUB_WEAPON,			// サブ武器
		CRYSTAL,			// 水晶
		SKILL,				// スキル石
		/// <summary>
		/// NUM (4) is both the argument count CHARA_PARAM_INIT_EQUIP requires and the size of
		/// CharaParam.init_equip.
		/// </summary>
		NUM,
	}

	/// <summary>
	/// Used as the top level for battle-stat growth; the rate formulas divide by MONSTER_LV_MAX - 1
	/// = 98.
	/// </summary>
	public const byte MONSTER_LV_MAX = 99;		// モンスターのレベル最大値

	//--------------
	// データ集合クラス
	public class BtlStatus<TValue>
	{
		/// <summary>
		/// The named properties below are views onto this array by enum index, so writing Hp and
		/// writing val[0] change the same slot.
		/// </summary>
		public TValue[] val = new TValue[BTL_STATUS_NUM];

		public TValue Hp { get { return val[(int)BTL_STATUS.HP]; } set { val[(int)BTL_STATUS.HP] = value; } }
		public TValue Mp { get { return val[(int)BTL_STATUS.MP]; } set { val[(int)BTL_STATUS.MP] = value; } }
		public TValue Atk { get { return val[(int)BTL_STATUS.ATK]; } set { val[(int)BTL_STATUS.ATK] = value; } }
		public TValue Def { get { return val[(int)BTL_STATUS.DEF]; } set { val[(int)BTL_STATUS.DEF] = value; } }
		public TValue Mag { get { return val[(int)BTL_STATUS.MAG]; } set { val[(int)BTL_STATUS.MAG] = value; } }
		public TValue Agi { get { return val[(int)BTL_STATUS.AGI]; } set { val[(int)BTL_STATUS.AGI] = value; } }
	};

	public class CreateStatus<TValue>
	{
		/// <summary>
		/// Same layout as BtlStatus, indexed by CREATE_STATUS.
		/// </summary>
		public TValue[] val = new TValue[CREATE_STATUS_NUM];

		public TValue Cp { get { return val[(int)CREATE_STATUS.CP]; } set { val[(int)CREATE_STATUS.CP] = value; } }
		public TValue Gp { get { return val[(int)CREATE_STATUS.GP]; } set { val[(int)CREATE_STATUS.GP] = value; } }
		public TValue Cre { get { return val[(int)CREATE_STATUS.CRE]; } set { val[(int)CREATE_STATUS.CRE] = value; } }
		public TValue Gat { get { return val[(int)CREATE_STATUS.GAT]; } set { val[(int)CREATE_STATUS.GAT] = value; } }
	};

	//------------------
	// スキル選述データ
	public struct LearnSkill
	{
		/// <summary>
		/// Both values sit in Crypt wrappers, and the public properties below read and write them
		/// through Value.
		/// </summary>
		private Crypt.cbyte		c_lv;
		private Crypt.cuint		c_item_id;

		public LearnSkill(byte _lv, uint _item_id)
		{
			c_lv = new Crypt.cbyte(_lv);
			c_item_id = new Crypt.cuint(_item_id);
		}

		public byte lv { get { return c_lv.Value; } set { c_lv.Value = value; } }
		public uint item_id { get { return c_item_id.Value; } set { c_item_id.Value = value; } }
		/// <summary>
		/// An item id of 0 marks an empty entry, and CHARA_PARAM_LEARN_SKILL drops such pairs while
		/// loading.
		/// </summary>
		public bool IsNull { get { return (item_id == 0); } }
	};

	//------------------
	// 成長タイプ
	public struct GrowthParam
	{
		/// <summary>
		/// An id of 0 means no growth pattern (see IsNull and SearchGrowthParam); type picks the
		/// curve formula in CalcRate, and prm_a to prm_c are its cubic coefficients.
		/// </summary>
		private Crypt.cbyte		c_id;
		private Crypt.cbyte		c_type;
		private Crypt.cfloat	c_prm_a;
		private Crypt.cfloat	c_prm_b;
		private Crypt.cfloat	c_prm_c;

		/// <summary>
		/// Only the id is required; the defaults give type 0 with zero coefficients, which is the
		/// form SearchGrowthParam returns for id 0.
		/// </summary>
		public GrowthParam(byte _id, byte _type = 0, float _prm_a = 0.0f, float _prm_b = 0.0f, float _prm_c = 0.0f)
		{
			c_id = new Crypt.cbyte(_id);
			c_type = new Crypt.cbyte(_type);
			c_prm_a = new Crypt.cfloat(_prm_a);
			c_prm_b = new Crypt.cfloat(_prm_b);
			c_prm_c = new Crypt.cfloat(_prm_c);
		}

		public byte id { get { return c_id.Value; } set { c_id.Value = value; } }
		public byte type { get { return c_type.Value; } set { c_type.Value = value; } }
		public float prm_a { get { return c_prm_a.Value; } set { c_prm_a.Value = value; } }
		public float prm_b { get { return c_prm_b.Value; } set { c_prm_b.Value = value; } }
		public float prm_c { get { return c_prm_c.Value; } set { c_prm_c.Value = value; } }

		public bool IsNull { get { return (id == 0); } }
		/// <summary>
		/// GDSCharaParam stores the pattern under this key, so the byte ids in growth_btl_sts and
		/// growth_create_sts find it directly.
		/// </summary>
		public int key { get { return id; } }

		// 成長度合い取得
		// return:成長度合い（Lvに合った分威力倍率）　最小基準値(Lv 1) = 0.0, 最大基準値(Lv 99) = 1.0(+α)
		public float CalcRate(int _lv, int _max_lv)
		{
			float ret = 0.0f;
			// Type 0 measures distance from the top level: var is 1 at level 1 and 0 at _max_lv,
			// the loop builds prm_c*var + prm_b*var^2 + prm_a*var^3, and the result is 1 minus
			// that, so _max_lv maps to 1.0 and level 1 maps to 1 - (a+b+c). Example with a=b=0,
			// c=1 and max 99: level 50 gives var 49/98 = 0.5 and a rate of 0.5.
			if (type == 0) {
				float var = (_max_lv - _lv) / (float)(_max_lv - 1);
				float var_rate = var;
				Vector3 prm = new Vector3(prm_a, prm_b, prm_c);
				// Vector3's indexer maps 0, 1 and 2 to x, y and z, so counting down from 2 pairs
				// prm_c with the first power of var, prm_b with the second and prm_a with the
				// third.
				for (int i = 2; i >= 0; i--)
				{
					ret += prm[i] * var_rate;
					var_rate *= var;
				}
				ret = 1.0f - ret;
			} else if (type == 1) {
				float var = (_lv - 1) / (float)(_max_lv - 1);
				float var_rate = var;
				Vector3 prm = new Vector3(prm_a, prm_b, prm_c);
				for (int i = 2; i >= 0; i--)
				{
					ret += prm[i] * var_rate;
					var_rate *= var;
				}
			}
			return ret;
		}
	};

	//------------------
	// キャラクターデータ
	public class CharaParam
	{
		//------------------
		// データ
		private Crypt.cuint					c_id = new Crypt.cuint(0);
		/// <summary>
		/// Per base stat, these arrays hold the value at level 1 (init), the value at the top level
		/// (max) and the growth-pattern id that shapes the curve between them; all three are
		/// indexed by BTL_BASE_STATUS.
		/// </summary>
		private Crypt.cArray<Crypt.cushort, ushort>	c_init_btl_sts = new Crypt.cArray<Crypt.cushort, ushort>(BTL_BASE_STATUS_NUM);
		private Crypt.cArray<Crypt.cushort, ushort>	c_max_btl_sts = new Crypt.cArray<Crypt.cushort, ushort>(BTL_BASE_STATUS_NUM);
		private Crypt.cArray<Crypt.cbyte, byte>	c_growth_btl_sts = new Crypt.cArray<Crypt.cbyte, byte>(BTL_BASE_STATUS_NUM);
		/// <summary>
		/// The same triple for production stats, indexed by CREATE_STATUS.
		/// </summary>
		private Crypt.cArray<Crypt.cushort, ushort>	c_init_create_sts = new Crypt.cArray<Crypt.cushort, ushort>(CREATE_STATUS_NUM);
		private Crypt.cArray<Crypt.cushort, ushort>	c_max_create_sts = new Crypt.cArray<Crypt.cushort, ushort>(CREATE_STATUS_NUM);
		private Crypt.cArray<Crypt.cbyte, byte>	c_growth_create_sts = new Crypt.cArray<Crypt.cbyte, byte>(CREATE_STATUS_NUM);
		/// <summary>
		/// Item ids per INIT_EQIP_SLOT, filled by CHARA_PARAM_INIT_EQUIP.
		/// </summary>
		private Crypt.cArray<Crypt.cuint, uint>	c_init_equip = new Crypt.cArray<Crypt.cuint, uint>(INIT_EQIP_SLOT_NUM);
		/// <summary>
		/// Null until a CHARA_PARAM_LEARN_SKILL tag follows this record; after that it is trimmed
		/// to the non-empty entries, so it holds 0 to 4 elements.
		/// </summary>
		public LearnSkill[]		learn_skill_list;
		private Crypt.cuint		c_job_stone_id = new Crypt.cuint(0);

		//読み出し
		public uint					id 				{ get { return c_id.Value; }  set { c_id.Value = value; } }
		public Crypt.cArray<Crypt.cushort, ushort>	init_btl_sts	{ get { return c_init_btl_sts; } }
		public Crypt.cArray<Crypt.cushort, ushort>	max_btl_sts		{ get { return c_max_btl_sts; } }
		public Crypt.cArray<Crypt.cbyte, byte>	growth_btl_sts	{ get { return c_growth_btl_sts; } }
		public Crypt.cArray<Crypt.cushort, ushort>	init_create_sts	{ get { return c_init_create_sts; } }
		public Crypt.cArray<Crypt.cushort, ushort>	max_create_sts	{ get { return c_max_create_sts; } }
		public Crypt.cArray<Crypt.cbyte, byte>	growth_create_sts	{ get { return c_growth_create_sts; } }
		public Crypt.cArray<Crypt.cuint, uint>		init_equip	{ get { return c_init_equip; } }
		public uint					job_stone_id 	{ get { return c_job_stone_id.Value; }  set { c_job_stone_id.Value = value; } }

		/// <summary>
		/// The key is the id, which job_id also reads as the job enum value, so
		/// SearchCharaParam(JOB) and SearchCharaParam(uint) find the same record.
		/// </summary>
		public int key { get { return (int)id; } }

		//------------------
		// アクセス
		public GameDataCommon.JOB	job_id { get { return (GameDataCommon.JOB)(int)id; } }
		/// <summary>
		/// Resolved through GetJobName, so it is null when the system text has no entry for the
		/// job.
		/// </summary>
		public string job_name { get { return  GetJobName(job_id); } }

		private GrowthParam GetBtlGrowthParam(BTL_BASE_STATUS _param_type)
		{
			// Looks up this stat's pattern id in the shared table held by
			// GameDataManager.CharaParam, so growth patterns must be loaded before rates are
			// computed; id 0 yields an empty pattern.
			return GameDataManager.CharaParam.SearchGrowthParam(growth_btl_sts[(int)_param_type]);
		}
		private GrowthParam GetCreateGrowthParam(CREATE_STATUS _param_type)
		{
			return GameDataManager.CharaParam.SearchGrowthParam(growth_create_sts[(int)_param_type]);
		}


		//------------------
		// （レベル考慮した）算出

		// キャラパラメータ算出
		public ushort CalcBtlStatus(BTL_BASE_STATUS _param_type, byte _lv)
		{
			// An index at or past NUM returns 0 and does not read outside the arrays.
			int enum_idx = (int)_param_type;
			if (enum_idx >= BTL_BASE_STATUS_NUM)
			{
				return 0;
			}
			float rate = 0.0f;
			// Level 0 leaves rate at 0, so the initial value comes back. Without a growth pattern
			// the rate is linear in level: level 50 gives 49/98 = 0.5. Only the top end is
			// clamped, so levels above 99 stay at the maximum value.
			if (_lv > 0)
			{
				GrowthParam growth_param = GetBtlGrowthParam(_param_type);
				if (!growth_param.IsNull) {
					rate = growth_param.CalcRate(_lv, MONSTER_LV_MAX);
				} else {
					rate = (_lv-1) / (float)(MONSTER_LV_MAX-1);
				}
				if (rate > 1.0f) rate = 1.0f;
			}

			float init_val = init_btl_sts[enum_idx];
			float max_val = max_btl_sts[enum_idx];

			// Linear blend from init to max, rounded to the nearest integer: init 100, max 1000
			// and rate 0.5 give 550.
			float ans = init_val + (max_val - init_val) * rate;
			return (ushort)Mathf.Round(ans);
		}

		// 生産パラメータ算出
		public ushort CalcCreateStatus(CREATE_STATUS _param_type, ushort _lv, ushort _max_lv)
		{
			// Follows the same scheme as CalcBtlStatus, except that the top level comes from the
			// caller's _max_lv and not from MONSTER_LV_MAX, which lets callers choose the
			// production level cap.
			int enum_idx = (int)_param_type;
			if (enum_idx >= CREATE_STATUS_NUM)
			{
				return 0;
			}
			float rate = 0.0f;
			if (_lv > 0)
			{
				GrowthParam growth_param = GetCreateGrowthParam(_param_type);
				if (!growth_param.IsNull) {
					rate = growth_param.CalcRate(_lv, _max_lv);
				} else {
					rate = (_lv-1) / (float)(_max_lv-1);
				}
				if (rate > 1.0f) rate = 1.0f;
			}
			float init_val = init_create_sts[enum_idx];
			float max_val = max_create_sts[enum_idx];
			float ans = init_val + (max_val - init_val) * rate;
			return (ushort)Mathf.Round(ans);
		}
	};

	//------------------
	// モンスターデータ
	public class MonsterParam
	{
		//------------------
		// データ
		private Crypt.cuint							c_id = new Crypt.cuint(0);
		/// <summary>
		/// Battle stats are int here, not ushort as for characters, and are indexed by BTL_STATUS
		/// and not by BTL_BASE_STATUS.
		/// </summary>
		private Crypt.cArray<Crypt.cint, int>		c_init_btl_sts = new Crypt.cArray<Crypt.cint, int>(BTL_STATUS_NUM);
		private Crypt.cArray<Crypt.cint, int>		c_max_btl_sts = new Crypt.cArray<Crypt.cint, int>(BTL_STATUS_NUM);
		private Crypt.cArray<Crypt.cbyte, byte>	c_growth_btl_sts = new Crypt.cArray<Crypt.cbyte, byte>(BTL_STATUS_NUM);
		/// <summary>
		/// Five element levels; GetElementDamageLv reads them at element value minus 1.
		/// </summary>
		private Crypt.cArray<Crypt.csbyte, sbyte>		c_element_damage_lv = new Crypt.cArray<Crypt.csbyte, sbyte>(5);
		/// <summary>
		/// Ailment levels starting at POISON; GetAbnormalDamageLv reads them at ailment value minus
		/// 1.
		/// </summary>
		private Crypt.cArray<Crypt.csbyte, sbyte>		c_abnormal_damage_lv = new Crypt.cArray<Crypt.csbyte, sbyte>(STATUS_AILMENT_DATA_NUM);
		/// <summary>
		/// BTL_ATTACK_STATUS_NUM + 1 = 5 entries, filled in order by MONSTER_PARAM.
		/// </summary>
		private Crypt.cArray<Crypt.cbyte, byte>	c_atk_sts_damage_lv = new Crypt.cArray<Crypt.cbyte, byte>(BTL_ATTACK_STATUS_NUM + 1);
		private Crypt.cArray<Crypt.cfloat, float>	c_sts_rank = new Crypt.cArray<Crypt.cfloat, float>(4);	// 命中力・エレメント・回避力・クリティカル
		/// <summary>
		/// Top-level counterpart of sts_rank; CalcBtlStatusRank blends linearly between the two.
		/// </summary>
		private Crypt.cArray<Crypt.cfloat, float>	c_max_sts_rank = new Crypt.cArray<Crypt.cfloat, float>(4);
		// 行動間隔
		private Crypt.cfloat						c_next_act_time = new Crypt.cfloat(0.0f);
		// ガード関係
		private Crypt.cint							c_guard_use_rank = new Crypt.cint(0);
		private Crypt.cfloat						c_guard_wait_time = new Crypt.cfloat(0.0f);
		// 行動パターン
		private Crypt.cuint							c_ai_table_id = new Crypt.cuint(0);
		// 通常攻撃設定
		private Crypt.cArray<Crypt.cuint, uint>		c_normal_btlcmd_list;	// ガード無しパターン
		/// <summary>
		/// These two lists and c_add_monster_list start null and are created only by their Setup
		/// methods; the Get methods and Cnt properties treat null as empty.
		/// </summary>
		private Crypt.cArray<Crypt.cuint, uint>		c_guard_btlcmd_list;	// ガードありパターン
		// 経験値パターン
		private Crypt.cushort						c_exp_type = new Crypt.cushort(0);
		// 味方増援設定
		private Crypt.cArray<Crypt.cuint, uint>		c_add_monster_list;
		
		/// <summary>
		/// One entry of the wait list that MONSTER_PARAM_WAIT_CMD builds, one entry for each triple
		/// of script arguments: type, command id and hp_param.
		/// </summary>
		public class SpecialWaitCmnd
		{
			private Crypt.cint			type = new Crypt.cint(0);
			private Crypt.cuint			end_cmnd = new Crypt.cuint(0);
			private Crypt.cint			hp_param = new Crypt.cint(0);
			public int Type
			{
				get { return type.Value; }
				set { type.Value = value; }
			}
			public uint EndCmnd
			{
				get { return end_cmnd.Value; }
				set { end_cmnd.Value = value; }
			}
			public int HpParam
			{
				get { return hp_param.Value; }
				set { hp_param.Value = value; }
			}
		};

		/// <summary>
		/// Null until a MONSTER_PARAM_WAIT_CMD tag follows this monster record.
		/// </summary>
		public SpecialWaitCmnd[]	special_wait_cmd;	// 特殊待機CMND

		//読み出し
		public uint id				{ get { return c_id.Value; }  set { c_id.Value = value; } }
		public Crypt.cArray<Crypt.cint, int> init_btl_sts		{ get { return c_init_btl_sts; } }
		public Crypt.cArray<Crypt.cint, int>	max_btl_sts		{ get { return c_max_btl_sts; } }
		public Crypt.cArray<Crypt.cbyte, byte>	growth_btl_sts	{ get { return c_growth_btl_sts; } }
		public Crypt.cArray<Crypt.csbyte, sbyte>	element_damage_lv	{ get { return c_element_damage_lv; } }
		public Crypt.cArray<Crypt.csbyte, sbyte>	abnormal_damage_lv	{ get { return c_abnormal_damage_lv; } }
		public Crypt.cArray<Crypt.cbyte, byte> atk_sts_damage_lv { get { return c_atk_sts_damage_lv; } }
		public Crypt.cArray<Crypt.cfloat, float> sts_rank	{ get { return c_sts_rank; } }
		public Crypt.cArray<Crypt.cfloat, float> max_sts_rank	{ get { return c_max_sts_rank; } }
		public Crypt.cArray<Crypt.cuint, uint>		normal_btlcmd_list	{ get { return c_normal_btlcmd_list; } }
		public Crypt.cArray<Crypt.cuint, uint>		guard_btlcmd_list	{ get { return c_guard_btlcmd_list; } }
		public float next_act_time	{ get { return c_next_act_time.Value; }  set { c_next_act_time.Value = value; } }
		public int guard_use_rank	{ get { return c_guard_use_rank.Value; }  set { c_guard_use_rank.Value = value; } }
		public float guard_wait_time	{ get { return c_guard_wait_time.Value; }  set { c_guard_wait_time.Value = value; } }
		public uint ai_table_id		{ get { return c_ai_table_id.Value; }  set { c_ai_table_id.Value = value; } }
		public ushort exp_type		{ get { return c_exp_type.Value; }  set { c_exp_type.Value = value; } }
		public Crypt.cArray<Crypt.cuint, uint>	add_monster_list	{ get { return c_add_monster_list; } }

		public int key { get { return (int)id; } }

		//------------------
		// アクセス
		public uint base_id { get { return (id/100); } }
		/// <summary>
		/// The id packs a base id and a two-digit variation: 12345 gives base_id 123 and variation
		/// 45. Reinforcement ids are stored with variation 0 (see AddAddMonsterList).
		/// </summary>
		public uint variation { get { return (id%100); } }

		public STATUS_DAMAGE_LV GetElementDamageLv(GameDataCommon.ELEMENT _type)
		{
			// Element values 1 to 5 map to slots 0 to 4; 0 or anything higher returns NORMAL and
			// is not used as an index.
			int idx = (int)_type - 1;
			if (idx < 0 || idx >= 5) return STATUS_DAMAGE_LV.NORMAL;
			return (STATUS_DAMAGE_LV)element_damage_lv[idx];
		}

		public STATUS_DAMAGE_LV GetAbnormalDamageLv(STATUS_AILMENT _type)
		{
			// POISON (1) reads slot 0 and DARK (5) reads slot 4; NONE gives index -1 and returns
			// NORMAL.
			int idx = (int)_type - 1;
			if (idx < 0 || idx >= abnormal_damage_lv.Length) return STATUS_DAMAGE_LV.NORMAL;
			return (STATUS_DAMAGE_LV)abnormal_damage_lv[idx];
		}

		// 通常行動コマンド取得
		public bool SetupNormalBtlCmd(int _num, ref int _cnt)
		{
			// The three id lists and the wait list share one pattern. Setup allocates a fixed
			// capacity and resets the caller's cursor. Add writes at the cursor and advances it,
			// and returns false before Setup or once the list is full. A second Setup call drops
			// earlier entries.
			c_normal_btlcmd_list = new Crypt.cArray<Crypt.cuint, uint>(_num);
			_cnt = 0;
			return true;
		}
		public bool AddNormalBtlCmd(uint _id, ref int _cnt)
		{
			if (normal_btlcmd_list == null || _cnt >= normal_btlcmd_list.Length)
			{
				return false;
			}
			c_normal_btlcmd_list[_cnt++] = _id;
			return true;
		}
		public uint GetNormalBtlCmd(int _idx)
		{
			// When the list is missing or the index is at or past its end, the result is 0, so 0
			// also stands for no command.
			if (normal_btlcmd_list == null || _idx >= normal_btlcmd_list.Length)
			{
				return 0;
			}
			return normal_btlcmd_list[_idx];
		}
		public int NormalBtlCmdCnt
		{
			// Reports the capacity given to Setup, not the number of Add calls that succeeded.
			get { return normal_btlcmd_list == null ? 0 : normal_btlcmd_list.Length; }
		}
		// ガード行動コマンド取得
		public bool SetupGuardBtlCmd(int _num, ref int _cnt)
		{
			c_guard_btlcmd_list = new Crypt.cArray<Crypt.cuint, uint>(_num);
			_cnt = 0;
			return true;
		}
		public bool AddGuardBtlCmd(uint _id, ref int _cnt)
		{
			if (c_guard_btlcmd_list == null || _cnt >= c_guard_btlcmd_list.Length)
			{
				return false;
			}
			// Writes at the cursor and then advances it, the same as the ++ form in the other Add
			// methods.
			c_guard_btlcmd_list[_cnt] = _id;
			_cnt += 1;
			return true;
		}
		public uint GetGuardBtlCmd(int _idx)
		{
			if (guard_btlcmd_list == null || _idx >= guard_btlcmd_list.Length)
			{
				return 0;
			}
			return guard_btlcmd_list[_idx];
		}
		public int GuardBtlCmdCnt
		{
			get { return guard_btlcmd_list == null ? 0 : guard_btlcmd_list.Length; }
		}
		// 味方増援設定取得
		public bool SetupAddMonsterList(int _num, ref int _cnt)
		{
			c_add_monster_list = new Crypt.cArray<Crypt.cuint, uint>(_num);
			_cnt = 0;
			return true;
		}
		public bool AddAddMonsterList(uint _id, ref int _cnt)
		{
			if (c_add_monster_list == null || _cnt >= c_add_monster_list.Length)
			{
				return false;
			}
			// Stores the id multiplied by 100, so a script value of 123 is kept as 12300, in the
			// same form as MonsterParam.id with variation 0.
			c_add_monster_list[_cnt++] = (_id*100);
			return true;
		}
		public uint GetAddMonsterList(int _idx)
		{
			if (add_monster_list == null || _idx >= add_monster_list.Length)
			{
				return 0;
			}
			return add_monster_list[_idx];
		}
		public int AddMonsterListCnt
		{
			get { return add_monster_list == null ? 0 : add_monster_list.Length; }
		}

		// 特殊待機CMND
		public bool SetupSpecialWaitCmnd(int _num, ref int _cnt)
		{
			special_wait_cmd = new SpecialWaitCmnd[_num];
			_cnt = 0;
			return true;
		}
		public bool AddSpecialWaitCmnd(int _type, uint _id, int _param, ref int _cnt)
		{
			if (special_wait_cmd == null || _cnt >= special_wait_cmd.Length)
			{
				return false;
			}
			// Each slot gets a new object, so no two entries share state.
			special_wait_cmd[_cnt] = new SpecialWaitCmnd();
			special_wait_cmd[_cnt].Type = _type;
			special_wait_cmd[_cnt].EndCmnd = _id;
			special_wait_cmd[_cnt].HpParam = _param;
			_cnt++;
			return true;
		}
		public SpecialWaitCmnd GetSpecialWaitCmd(int _idx)
		{
			if (special_wait_cmd == null || _idx >= special_wait_cmd.Length)
			{
				// The result is null, not an empty entry, when the index is at or past the end.
				return null;
			}
			return special_wait_cmd[_idx];
		}
		public int SpecialWaitBtlCmdCnt
		{
			// Capacity from SetupSpecialWaitCmnd, counted the same way as the other Cnt
			// properties.
			get { return special_wait_cmd == null ? 0 : special_wait_cmd.Length; }
		}

		//------------------
		// （レベル考慮した）算出

		private GrowthParam GetBtlGrowthParam(BTL_STATUS _param_type)
		{
			// Uses the shared growth table, the same as the character version; id 0 yields an
			// empty pattern.
			return GameDataManager.CharaParam.SearchGrowthParam(growth_btl_sts[(int)_param_type]);
		}

		public int CalcBtlStatus(BTL_STATUS _param_type, byte _lv)
		{
			int enum_idx = (int)_param_type;
			if (enum_idx >= BTL_STATUS_NUM)
			{
				return 0;
			}
			float rate = 0.0f;
			// Same rate rule as CharaParam.CalcBtlStatus, always measured against MONSTER_LV_MAX.
			if (_lv > 0)
			{
				GrowthParam growth_param = GetBtlGrowthParam(_param_type);
				if (!growth_param.IsNull) {
					rate = growth_param.CalcRate(_lv, MONSTER_LV_MAX);
				} else {
					rate = (_lv-1) / (float)(MONSTER_LV_MAX-1);
				}
				if (rate > 1.0f) rate = 1.0f;
			}
			
			float init_val = init_btl_sts[enum_idx];
			float max_val = max_btl_sts[enum_idx];
			
			// RoundToInt returns an int, so unlike the character version the result is not
			// narrowed to ushort.
			return Mathf.RoundToInt(init_val + (max_val - init_val) * rate);
		}

		// 特殊（命中、回避など）ステータス計算
		public ushort CalcBtlStatusRank(GameDataCommon.STS_RANK_PARAM _rank_pram, byte _lv)
		{
			int enum_idx = (int)_rank_pram;
			// Four rank slots, in the order noted on c_sts_rank; any higher index returns 0.
			if (enum_idx >= 4)
			{
				return 0;
			}
			float rate = 0;
			if (_lv > 0)
			{
				// Growth patterns play no part here and the rate is always linear: level 50 gives
				// 0.5, so a rank of 10 rising to 30 becomes 20.
				rate = (_lv-1) / (float)(MONSTER_LV_MAX-1);
				if (rate > 1.0f) rate = 1.0f;
			}
			
			float init_val = (float)sts_rank[enum_idx];
			float max_val = (float)max_sts_rank[enum_idx];
			
			float ans = init_val + (max_val - init_val) * rate;
			return (ushort)Mathf.Round(ans);
		}

		// 経験値取得
		public uint CalcExp(byte _lv, GDSEncountConfig.TYPE _enc_type)
		{
			// The four values are the coefficients of a cubic in level, highest power first.
			// boss_rate holds three multipliers that both exp_type and the encounter type use.
			Vector4 exp_prm = new Vector4(0.00003f, -0.0154f, 2.3338f, 47.682f);
			float[] boss_rate = new float[] { 1.5f, 2.0f, 5.0f };

			//経験値ランクが0はEXPが入らないように！
			if (exp_type <= 0) return 0u;

			float ret = 0.0f;
			float lv_x = 1.0f;
			// Computes d + c*lv + b*lv^2 + a*lv^3 by walking the vector from its last component.
			// For level 1 this is 47.682 + 2.3338 - 0.0154 + 0.00003 = 50.00043.
			for(int i=3; i>=0; i--)
			{
				ret += exp_prm[i] * lv_x;
				lv_x *= _lv;
			}
			// Rounds to the nearest multiple of 5: (50.00043 + 2.5) / 5 = 10.5, truncated to 10,
			// gives 50.
			ret = (uint)((ret + 2.5f)/5.0f) * 5.0f;

			// exp_type 2, 3 and 4 pick boss_rate slots 0 to 2 and round up; type 1 or any type
			// above 4 leaves the value unscaled. Example: type 2 turns 50 into 75.
			if ((exp_type - 2) >= 0 && (exp_type - 2) < boss_rate.Length)
			{
				ret = Mathf.CeilToInt(ret * boss_rate[exp_type-2]);
			}

			float rate = 1;
			// The encounter type adds a second multiplier on top of the first: 75 in a NORMAL_BOSS
			// encounter becomes 112.5, and the final cast truncates that to 112.
			switch (_enc_type)
			{
			case GDSEncountConfig.TYPE.NORMAL_BOSS:
			case GDSEncountConfig.TYPE.GOLD_BOSS:
			case GDSEncountConfig.TYPE.DEN_BOSS:
				rate = boss_rate[0]; break;
			case GDSEncountConfig.TYPE.BIG_BOSS:
			case GDSEncountConfig.TYPE.QUEST:
				rate = boss_rate[1]; break;
			case GDSEncountConfig.TYPE.GRAND_BOSS:
				rate = boss_rate[2]; break;
			default:
				break;
			}

			ret *= rate;

			return (uint)ret;
		}
	};

	//------------------
	// キャラクター経験値テーブル
	public class CharaParamCap
	{
		//------------------
		// データ
		private Crypt.cuint								c_id = new Crypt.cuint(0);
		/// <summary>
		/// One row per level, holding the base stats and the battle stats a character has at lv.
		/// </summary>
		private Crypt.cushort								c_lv = new Crypt.cushort(0);
		private Crypt.cArray<Crypt.cushort, ushort>		c_btl_base_sts = new Crypt.cArray<Crypt.cushort, ushort>(BTL_BASE_STATUS_NUM);
		private Crypt.cArray<Crypt.cushort, ushort>		c_btl_sts = new Crypt.cArray<Crypt.cushort, ushort>(BTL_STATUS_NUM);

		//読み出し
		public uint id			{ get { return c_id.Value; }  set { c_id.Value = value; } }
		public ushort lv		{ get { return c_lv.Value; }  set { c_lv.Value = value; } }
		public Crypt.cArray<Crypt.cushort, ushort>		btl_base_sts	{ get { return c_btl_base_sts; } }
		public Crypt.cArray<Crypt.cushort, ushort>		btl_sts	{ get { return c_btl_sts; } }

		/// <summary>
		/// Rows are keyed by lv, not by id, so SearchLvCapCharaParam looks them up by level.
		/// </summary>
		public int key { get { return lv; } }

		//------------------
		// アクセス

		public ushort GetBtlBaseStatus(BTL_BASE_STATUS _type)
		{
			// No range check is made here; the enum value must be below NUM.
			return c_btl_base_sts[(int)_type];
		}
		public ushort GetBtlStatus(BTL_STATUS _type)
		{
			return c_btl_sts[(int)_type];
		}
	};

	//--------------
	// メンバ変数
	CharaParam				m_TmpLastCharaParam;
	/// <summary>
	/// These hold the record created most recently during parsing. Follow-up tags attach to it, and
	/// a tag that arrives before any record finds null, is skipped and still reports success.
	/// </summary>
	MonsterParam				m_TmpLastMonsterParam;

	/// <summary>
	/// Keyed collections filled by the callbacks; Setup(cnt) from a *_LIST_BEG tag comes before the
	/// Add calls.
	/// </summary>
	Collection<CharaParam>					m_CharaParamList = new Collection<CharaParam>();
	Collection<MonsterParam>				m_MonsterParamList = new Collection<MonsterParam>();
	Collection<GrowthParam>					m_GrowthParamList = new Collection<GrowthParam>();
	Collection<CharaParamCap>				m_CharaParamCapList = new Collection<CharaParamCap>();

	/// <summary>
	/// These properties expose the collections' arrays for iteration.
	/// </summary>
	public CharaParam[]				CharaParamList		{ get { return m_CharaParamList.Array; } }
	public MonsterParam[]			MonsterParamList	{ get { return m_MonsterParamList.Array; } }
	public GrowthParam[]				GrowthParamList	{ get { return m_GrowthParamList.Array; } }
	public CharaParamCap[]			CharaParamCapList	{ get { return m_CharaParamCapList.Array; } }

	// スクリプトタグ
	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(CHARA_PARAM_LIST_BEG),
		new ScriptInterpreter.Tag(CHARA_PARAM),
		new ScriptInterpreter.Tag(CHARA_PARAM_INIT_EQUIP),
		new ScriptInterpreter.Tag(CHARA_PARAM_LEARN_SKILL),
		new ScriptInterpreter.Tag(CHARA_PARAM_JOB_STONE),
		new ScriptInterpreter.Tag(MONSTER_PARAM_LIST_BEG),
		new ScriptInterpreter.Tag(MONSTER_PARAM),
		new ScriptInterpreter.Tag(MONSTER_PARAM_NORMAL_CMD),
		new ScriptInterpreter.Tag(MONSTER_PARAM_GUARD_CMD),
		new ScriptInterpreter.Tag(MONSTER_PARAM_WAIT_CMD),
		new ScriptInterpreter.Tag(GROWTH_PARAM_LIST_BEG),
		new ScriptInterpreter.Tag(GROWTH_PARAM),
		new ScriptInterpreter.Tag(CHR_PARAM_CAP_PARAM_LIST_BEG),
		new ScriptInterpreter.Tag(CHR_PARAM_CAP_PARAM),
	};


	//--------------
	// アクセス メソッド
	public static string GetJobName(GameDataCommon.JOB _job_id)
	{
		// Builds a two-digit key from the job value, so 3 becomes "job_03"; the result is null
		// when the system text table has no such entry.
		string key = "job_" + ((int)_job_id).ToString("00");
		GDSText.Text rec = GameDataManager.SystemText.SearchText(key);
		return (rec == null)? null : rec.m_text;
	}
	public CharaParam SearchCharaParam(uint _param_id)
	{
		// Both overloads search by the same integer key, the record id.
		return m_CharaParamList.Search((int)_param_id);
	}
	public CharaParam SearchCharaParam(GameDataCommon.JOB _job_id)
	{
		return m_CharaParamList.Search((int)_job_id);
	}

	public MonsterParam SearchMonsterParam(uint _param_id)
	{
		return m_MonsterParamList.Search((int)_param_id);
	}

	public static bool IsBossMonster(uint _param_id)
	{
		// Integer division by 10000000 keeps only the digits above the lowest seven: 30012345
		// gives 3 and counts as a boss, while 29999999 gives 2.
		return ((_param_id/10000000) == 3);
	}

	public GrowthParam SearchGrowthParam(byte _id)
	{
		// Id 0 never reaches the table. It yields an all-zero pattern whose IsNull is true, which
		// sends CalcBtlStatus and CalcCreateStatus down the linear path.
		if (_id <= 0) return new GrowthParam(0, 0,0,0,0); //何も設定されてないので０を返す
		return m_GrowthParamList.Search(_id);
	}

	public CharaParamCap SearchLvCapCharaParam(uint _lv)
	{
		// Searches by level, matching CharaParamCap.key.
		return m_CharaParamCapList.Search((int)_lv);
	}


	public static EQUIP_APTITUDE GetAptitude(GameDataCommon.JOB _job_id, BTL_BASE_STATUS _base_status)
	{
		// Four jobs each name one MAIN and one SUB base stat, and every other job or stat is
		// NORMAL. For SOLDIER, STR gives MAIN, MND gives SUB and DEX gives NORMAL.
		switch (_job_id)
		{
		case GameDataCommon.JOB.SOLDIER:
			{
				if (_base_status == BTL_BASE_STATUS.STR) return EQUIP_APTITUDE.MAIN;
				else if (_base_status == BTL_BASE_STATUS.MND) return EQUIP_APTITUDE.SUB;
			}
			break;
		case GameDataCommon.JOB.MAGE:
			{
				if (_base_status == BTL_BASE_STATUS.MND) return EQUIP_APTITUDE.MAIN;
				else if (_base_status == BTL_BASE_STATUS.DEX) return EQUIP_APTITUDE.SUB;
			}
			break;
		case GameDataCommon.JOB.THIEF:
			{
				if (_base_status == BTL_BASE_STATUS.QUI) return EQUIP_APTITUDE.MAIN;
				else if (_base_status == BTL_BASE_STATUS.STR) return EQUIP_APTITUDE.SUB;
			}
			break;
		case GameDataCommon.JOB.BARD:
			{
				if (_base_status == BTL_BASE_STATUS.DEX) return EQUIP_APTITUDE.MAIN;
				else if (_base_status == BTL_BASE_STATUS.QUI) return EQUIP_APTITUDE.SUB;
			}
			break;

		}
		return EQUIP_APTITUDE.NORMAL;
	}

	public override void Build(byte[] _asset_bytes)
	{
		// Clear empties the character, monster and growth lists before parsing. s_tag then routes
		// each script tag to the static callback of the same name below, with this object as
		// _param.
		Clear();
		//---------------------------------
		// スクリプトライブラリ作成
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		// Drops the last-record pointers once parsing ends.
		ClearBuildTemp();
	}
	public override void Clear()
	{
		m_CharaParamList.Clear();
		m_MonsterParamList.Clear();
		m_GrowthParamList.Clear();
		ClearBuildTemp();
	}

	void ClearBuildTemp()
	{
		m_TmpLastCharaParam = null;
		m_TmpLastMonsterParam = null;
	}

	//----------------------------------------------
	// コールバック
	static ScriptInterpreter.Result CHARA_PARAM_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length  < 1)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		// A count of 0 or less skips Setup and still succeeds.
		int cnt = _args[0].IntValue;
		if (cnt > 0)
		{
			GDSCharaParam obj = (GDSCharaParam)_param;
			obj.m_CharaParamList.Setup(cnt);
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	// キャラクターパラメータセット
	public static int BTL_BASE_STATUS_NUM { get { return (int)BTL_BASE_STATUS.NUM; } }
	/// <summary>
	/// Counts the base stats that follow HP and MP; MonsterParam's atk_sts_damage_lv holds this
	/// count plus one.
	/// </summary>
	public static int BTL_ATTACK_STATUS_NUM { get { return 4; } } // HP,MP以外の差分（str,mnd,dex,qui）
	public static int BTL_STATUS_NUM { get { return (int)BTL_STATUS.NUM; } }
	public static int CREATE_STATUS_NUM { get { return (int)CREATE_STATUS.NUM; } }
	public static int STATUS_AILMENT_NUM { get { return (int)STATUS_AILMENT.NUM; } }
	/// <summary>
	/// 6 - 1 = 5, because the ailment arrays leave out NONE.
	/// </summary>
	public static int STATUS_AILMENT_DATA_NUM { get { return (int)STATUS_AILMENT.NUM - (int)STATUS_AILMENT.DATA_TOP; } } //状態異常のデータ配列数
	public static int INIT_EQIP_SLOT_NUM { get { return (int)INIT_EQIP_SLOT.NUM; } }

	static ScriptInterpreter.Result CHARA_PARAM(object _param, ScriptArg[] _args)
	{
		// Expects 1 + 8*3 + 4*3 = 37 arguments: the id, then an (initial, maximum, growth id)
		// triple per base stat, then the same triple per production stat, all in enum order.
		if (_args.Length  < (1 + BTL_BASE_STATUS_NUM*3 + CREATE_STATUS_NUM*3))
		{
			return ScriptInterpreter.Result.FAILED;
		}
		int arg_idx = 0;
		CharaParam prm = new CharaParam();
		prm.id = (uint)_args[arg_idx++].IntValue;
		for(int i=0; i<BTL_BASE_STATUS_NUM; i++)
		{
			prm.init_btl_sts[i] = (ushort)_args[arg_idx++].IntValue;
			prm.max_btl_sts[i] = (ushort)_args[arg_idx++].IntValue;
			prm.growth_btl_sts[i] = (byte)_args[arg_idx++].IntValue;
		}
		for(int i=0; i<CREATE_STATUS_NUM; i++)
		{
			prm.init_create_sts[i] = (ushort)_args[arg_idx++].IntValue;
			prm.max_create_sts[i] = (ushort)_args[arg_idx++].IntValue;
			prm.growth_create_sts[i] = (byte)_args[arg_idx++].IntValue;
		}
		GDSCharaParam obj = (GDSCharaParam)_param;
		// The record is stored under its id and then remembered, so the INIT_EQUIP, LEARN_SKILL
		// and JOB_STONE tags that follow fill it in.
		obj.m_CharaParamList.Add(prm.key, prm);
		obj.m_TmpLastCharaParam = prm;
		return ScriptInterpreter.Result.SUCCESS;
	}

	//初期装備のシーケンス
	//INIT_EQIP_SLOT参照
	//メイン武器　サブ武器　水晶　スキル石
	static ScriptInterpreter.Result CHARA_PARAM_INIT_EQUIP(object _param, ScriptArg[] _args)
	{
		if (_args.Length < INIT_EQIP_SLOT_NUM)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		GDSCharaParam obj = (GDSCharaParam)_param;
		// Without a preceding CHARA_PARAM the equipment is ignored, and the tag still succeeds.
		if (obj.m_TmpLastCharaParam != null)
		{
			int arg_idx = 0;
			for(int i=0; i<INIT_EQIP_SLOT_NUM; i++)
			{
				obj.m_TmpLastCharaParam.init_equip[i] = (uint)_args[arg_idx++].IntValue;
			}
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	static ScriptInterpreter.Result CHARA_PARAM_LEARN_SKILL(object _param, ScriptArg[] _args)
	{
		// Expects four (level, item id) pairs, which is 8 arguments.
		if (_args.Length  < 8)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		GDSCharaParam obj = (GDSCharaParam)_param;
		if (obj.m_TmpLastCharaParam != null)
		{
			int wrt_idx = 0;
			obj.m_TmpLastCharaParam.learn_skill_list = new LearnSkill[4];
			int arg_ofs = 0;
			for(int i=0; i<4; i++)
			{
				byte lv = (byte)_args[arg_ofs++].IntValue;
				uint item_id = (uint)_args[arg_ofs++].IntValue;
				// Empty pairs are skipped without leaving a gap, and Array.Resize then trims the
				// array to the number kept: item ids 5, 0, 7, 0 leave two entries.
				if (item_id == 0) continue;
				obj.m_TmpLastCharaParam.learn_skill_list[wrt_idx++] = new LearnSkill(lv, item_id);
			}
			System.Array.Resize(ref obj.m_TmpLastCharaParam.learn_skill_list, wrt_idx);
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	static ScriptInterpreter.Result CHARA_PARAM_JOB_STONE(object _param, ScriptArg[] _args)
	{
		if (_args.Length  < 1)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		GDSCharaParam obj = (GDSCharaParam)_param;
		if (obj.m_TmpLastCharaParam != null)
		{
			obj.m_TmpLastCharaParam.job_stone_id = (uint)_args[0].IntValue;
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	// モンスターパラメータリスト開始
	static ScriptInterpreter.Result MONSTER_PARAM_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length  < 1)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		int cnt = _args[0].IntValue;
		if (cnt > 0)
		{
			GDSCharaParam obj = (GDSCharaParam)_param;
			obj.m_MonsterParamList.Setup(cnt);
		}
		return ScriptInterpreter.Result.SUCCESS;
	}
	// モンスターパラメータ
	static ScriptInterpreter.Result MONSTER_PARAM(object _param, ScriptArg[] _args)
	{
		// Reads, in order: the id; init, max and growth id per BTL_STATUS; four sts_rank and four
		// max_sts_rank floats; five element levels; five ailment levels; five atk_sts_damage_lv
		// bytes; then next action time, guard rank, guard wait time, AI table id and exp type.
		if (_args.Length  < (2 + BTL_STATUS_NUM*3 + 5 + STATUS_AILMENT_DATA_NUM + 4))
		{
			return ScriptInterpreter.Result.FAILED;
		}
		int arg_idx = 0;
		MonsterParam prm = new MonsterParam();
		prm.id = (uint)_args[arg_idx++].IntValue;
		for(int i=0; i<BTL_STATUS_NUM; i++)
		{
			prm.init_btl_sts[i] = _args[arg_idx++].IntValue;
			prm.max_btl_sts[i] = _args[arg_idx++].IntValue;
			prm.growth_btl_sts[i] = (byte)_args[arg_idx++].IntValue;
		}
		for(int i=0; i<4; i++)
		{
			prm.sts_rank[i] = _args[arg_idx++].FloatValue;
		}
		for(int i=0; i<4; i++)
		{
			prm.max_sts_rank[i] = _args[arg_idx++].FloatValue;
		}
		for(int i=0; i<5; i++)
		{
			prm.element_damage_lv[i] = (sbyte)_args[arg_idx++].IntValue;
		}
		for(int i=0; i<STATUS_AILMENT_DATA_NUM; i++)
		{
			prm.abnormal_damage_lv[i] = (sbyte)_args[arg_idx++].IntValue;
		}
		for (int i = 0; i < BTL_ATTACK_STATUS_NUM+1; i++)
		{
			prm.atk_sts_damage_lv[i] = (byte)_args[arg_idx++].IntValue;
		}

		prm.next_act_time = _args[arg_idx++].FloatValue;
		prm.guard_use_rank = _args[arg_idx++].IntValue;
		prm.guard_wait_time = _args[arg_idx++].FloatValue;
		prm.ai_table_id = (uint)_args[arg_idx++].IntValue;
		prm.exp_type = (ushort)_args[arg_idx++].IntValue;


		// Any arguments after exp_type are reinforcement monster ids. The list is sized to exactly
		// that remainder, so every id fits.
		if (_args.Length > arg_idx)
		{
			int cnt = 0;
			prm.SetupAddMonsterList(_args.Length - arg_idx, ref cnt);
			for(; arg_idx < _args.Length;)
			{
				prm.AddAddMonsterList((uint)_args[arg_idx++].IntValue, ref cnt);
			}
		}
		GDSCharaParam obj = (GDSCharaParam)_param;
		// Remembered so the NORMAL_CMD, GUARD_CMD and WAIT_CMD tags that follow attach to this
		// monster.
		obj.m_MonsterParamList.Add(prm.key, prm);
		obj.m_TmpLastMonsterParam = prm;
		return ScriptInterpreter.Result.SUCCESS;
	}

	static ScriptInterpreter.Result MONSTER_PARAM_NORMAL_CMD(object _param, ScriptArg[] _args)
	{
		if (_args.Length  < (1))
		{
			return ScriptInterpreter.Result.FAILED;
		}
		GDSCharaParam obj = (GDSCharaParam)_param;
		if (obj.m_TmpLastMonsterParam != null)
		{
			int cnt = 0;
			// Every argument is a command id and the list is sized to the argument count, so a
			// later NORMAL_CMD for the same monster replaces the list and does not extend it.
			int num = _args.Length;
			obj.m_TmpLastMonsterParam.SetupNormalBtlCmd(num, ref cnt);
			for(int i=0; i<num; i++)
			{
				uint id = (uint)_args[i].IntValue;
				obj.m_TmpLastMonsterParam.AddNormalBtlCmd(id, ref cnt);
			}
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	static ScriptInterpreter.Result MONSTER_PARAM_GUARD_CMD(object _param, ScriptArg[] _args)
	{
		if (_args.Length  < (1))
		{
			return ScriptInterpreter.Result.FAILED;
		}
		GDSCharaParam obj = (GDSCharaParam)_param;
		if (obj.m_TmpLastMonsterParam != null)
		{
			int cnt = 0;
			int num = _args.Length;
			// Works the same way as the normal list: one id per argument, and a repeated tag
			// replaces the list.
			obj.m_TmpLastMonsterParam.SetupGuardBtlCmd(num, ref cnt);
			for(int i=0; i<num; i++)
			{
				uint id = (uint)_args[i].IntValue;
				obj.m_TmpLastMonsterParam.AddGuardBtlCmd(id, ref cnt);
			}
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	//成長パターンリスト開始
	static ScriptInterpreter.Result GROWTH_PARAM_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length  < 1)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		int cnt = _args[0].IntValue;
		if (cnt > 0)
		{
			GDSCharaParam obj = (GDSCharaParam)_param;
			obj.m_GrowthParamList.Setup(cnt);
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	//成長パターン
	static ScriptInterpreter.Result GROWTH_PARAM(object _param, ScriptArg[] _args)
	{
		if (_args.Length  < 5)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		int arg_idx = 0;
		GrowthParam prm;
		prm = new GrowthParam();
		// Built from a default struct and filled through the properties; the byte casts keep only
		// the low 8 bits of id and type.
		prm.id = (byte)_args[arg_idx++].IntValue;
		prm.type = (byte)_args[arg_idx++].IntValue;
		prm.prm_a = _args[arg_idx++].FloatValue;
		prm.prm_b = _args[arg_idx++].FloatValue;
		prm.prm_c = _args[arg_idx++].FloatValue;
		GDSCharaParam obj = (GDSCharaParam)_param;
		// Keyed by id so SearchGrowthParam can find it when CalcBtlStatus and CalcCreateStatus ask
		// for a pattern.
		obj.m_GrowthParamList.Add(prm.key, prm);
		return ScriptInterpreter.Result.SUCCESS;
	}

	//戦闘終了待ち時のコマンドデータ
	static ScriptInterpreter.Result MONSTER_PARAM_WAIT_CMD(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 3)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		// Arguments come as (type, command id, hp param) triples, and a count that is not a
		// multiple of 3 fails: 6 arguments give 2 entries, while 7 fail.
		if (_args.Length % 3 != 0)
		{
			return ScriptInterpreter.Result.FAILED;
		}

		GDSCharaParam obj = (GDSCharaParam)_param;
		if (obj.m_TmpLastMonsterParam != null)
		{
			//3つで１セットなのでそれぞれのセットの数を求める為に３で割る
			int nums = _args.Length / 3;

			obj.m_TmpLastMonsterParam.special_wait_cmd = new MonsterParam.SpecialWaitCmnd[nums];

			int cnt = 0;
			int num = _args.Length/3;
			obj.m_TmpLastMonsterParam.SetupSpecialWaitCmnd(num, ref cnt);
			// Each pass consumes one triple, and the loop ends exactly at the end because the
			// length is a multiple of 3.
			for(int i=0; i<_args.Length; )
			{
				int type = _args[i++].IntValue;
				uint id = (uint)_args[i++].IntValue;
				int param = _args[i++].IntValue;
				obj.m_TmpLastMonsterParam.AddSpecialWaitCmnd(type, id, param, ref cnt);
			}
		}
		return ScriptInterpreter.Result.SUCCESS;
	}



	//キャラクター経験値テーブルリスト開始
	static ScriptInterpreter.Result CHR_PARAM_CAP_PARAM_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length  < 1)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		int cnt = _args[0].IntValue;
		if (cnt > 0)
		{
			GDSCharaParam obj = (GDSCharaParam)_param;
			obj.m_CharaParamCapList.Setup(cnt);
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	//キャラクター経験値テーブル
	static ScriptInterpreter.Result CHR_PARAM_CAP_PARAM(object _param, ScriptArg[] _args)
	{
		if (_args.Length  < 5)
		{
			return ScriptInterpreter.Result.FAILED;
		}
		int arg_idx = 0;
		CharaParamCap prm = new CharaParamCap();
		// Reads id, lv and the 8 base stats, then ATK, DEF, MAG and AGI: 14 arguments in all.
		prm.id = (uint)_args[arg_idx++].IntValue;
		prm.lv = (ushort)_args[arg_idx++].IntValue;
		for(int j=0; j<BTL_BASE_STATUS_NUM; j++)
		{
			prm.btl_base_sts[j] = (ushort)_args[arg_idx++].IntValue;
		}
		prm.btl_sts[0] = prm.btl_base_sts[0];	// HPは最大HPにコピー
		prm.btl_sts[1] = prm.btl_base_sts[1];	// MPは最大MPにコピー
		// Starts at index 2 because HP and MP were just copied, so only the four remaining battle
		// stats come from arguments.
		for(int j=2; j<BTL_STATUS_NUM; j++)
		{
			prm.btl_sts[j] = (ushort)_args[arg_idx++].IntValue;
		}		
		GDSCharaParam obj = (GDSCharaParam)_param;
		obj.m_CharaParamCapList.Add(prm.key, prm);
		return ScriptInterpreter.Result.SUCCESS;
	}
}
