/*
 * Loads the battle command table from a tagged script asset and answers lookups on it during
 * battle. Build hands the bytes to ScriptInterpreter, which calls the static tag handlers in file
 * order. The two count tags allocate shared status effect and use case arrays. Each BTL_CMD_DATA
 * tag creates a command and makes it the current one. The STEFF, USE_CASE, ATTR and COND_ATTR tags
 * that follow either append to the shared arrays or set flags on that current command. Each
 * command then refers to its slices of the shared arrays by start index and count, and the
 * instance helpers read those slices back to get targets and effect ids.
 */
using System;
using UnityEngine;

public class GDSBtlCmd : GDSBase
{
	////////////////////////////////
	// 値の定義
	////////////////////////////////
	public enum CHARA
	{
		/// <summary>
		/// GetBtlCmdCharaType takes this value from the digits above the ten-millions place of a
		/// command id, and BTL_CMD_DATA stores it from its third argument.
		/// </summary>
		NONE = 0,
		PLAYER,		// プレイヤー
		ENEMY,		// 敵
		BOSS,		// ボス
		SYSTEM,		// システム

		NUM,
	};

	public enum TYPE
	{
		/// <summary>
		/// GetBtlCmdType takes this value from the millions digit of a command id, and BTL_CMD_DATA
		/// stores it from its fourth argument. It also indexes the per-type fallback cache used
		/// during Build, which has NUM slots.
		/// </summary>
		NONE = 0,
		ATTACK,			// 通常攻撃
		SKILL,			// スキル
		SPECIAL,		// 必殺技
		ITEM,			// アイテム
		FORTUNE,		// 運勢
		CRYSTAL,		// 宝石
		COMBO,			// コンボ

		NUM,
	};

	public enum TARGET
	{
		/// <summary>
		/// Each status effect tag gives this value as its first argument, and GetMainTarget and
		/// GetSubTarget return it.
		/// </summary>
		NONE = 0,

		SELF,			// 自分自身
		PARTY,			// 自分の仲間
		ENEMY,			// 自分の敵
		PARTY_ALL,		// 自分の仲間たち
		ENEMY_ALL,		// 自分の敵たち
		PARTY_RANGE,	// 自分の仲間たち Range
		ENEMY_RANGE,	// 自分の敵たち Range
		ALL_CHARA,		// イベント用

		NUM,
	}

	public enum ATTR
	{
		NONE = 0,


		/// <summary>
		/// Bit positions match argument positions of BTL_CMD_DATA_ATTR: a true first argument sets
		/// FORCE_HIT and a true second sets DANGER. BTL_CMD_DATA_COND_ATTR picks one of them by its
		/// 1-based number.
		/// </summary>
		FORCE_HIT		= 1 << 0,	// 絶対に命中する
		DANGER			= 1 << 1,	// 必殺技

		//END
	}

	public enum COND_ATTR_COND_TYPE
	{
		NONE = 0,

		/// <summary>
		/// Value 1 is the 1-based number that BTL_CMD_DATA_COND_ATTR turns into mask bit 0, which
		/// is the only condition IsCondAttrCond tests.
		/// </summary>
		TARGET_STEFF,

		//END
	}

	////////////////////////////////
	// メンバ.
	////////////////////////////////
	public GDSBase.Collection<GDSBtlCmd.Data> DataList
	{
		get { return m_dataList; }
	}
	/// <summary>
	/// Keyed by cmdId and filled row by row by BTL_CMD_DATA; Setup is called on it once after
	/// parsing ends.
	/// </summary>
	private GDSBase.Collection<GDSBtlCmd.Data> m_dataList = new GDSBase.Collection<GDSBtlCmd.Data>();

	/// <summary>
	/// Shared table of every command's status effects; a command's entries are stEff[stEffIdx]
	/// through stEff[stEffIdx + stEffNum - 1].
	/// </summary>
	public StEff[] stEff{
		get{ return m_stEff;}
	}
	/// <summary>
	/// Shared table of use cases; a command's entries run from useCase[useCaseIdx] for useCaseNum
	/// slots.
	/// </summary>
	public UseCase[] useCase{
		get{ return m_useCase;}
	}

	/// <summary>
	/// One command row. Its values sit in Crypt wrappers and are reached only through the
	/// properties below. stEffIdx/stEffNum and useCaseIdx/useCaseNum index the outer object's
	/// shared arrays, not anything held in this object.
	/// </summary>
	public class Data
	{
		private Crypt.cuint m_chara_type = new Crypt.cuint(0);	// 戦闘CharaType
		private Crypt.cuint m_type = new Crypt.cuint(0);		// 戦闘Type

		private Crypt.cuint m_cmd_id = new Crypt.cuint(0);
		private Crypt.cuint m_cmd_txt_id = new Crypt.cuint(0);
		private Crypt.cuint m_mp_cost = new Crypt.cuint(0);
		private Crypt.cuint m_attr = new Crypt.cuint(0);
		private Crypt.cfloat m_hit_range = new Crypt.cfloat(0.0f);
		private Crypt.cuint m_spec_use_prob = new Crypt.cuint(0);
		private Crypt.cuint m_base_cmd_id = new Crypt.cuint(0);
		private Crypt.cuint m_attack_num = new Crypt.cuint(0);
		private Crypt.cuint m_st_eff_idx = new Crypt.cuint(0);
		private Crypt.cbyte m_st_eff_num = new Crypt.cbyte(0);
		private Crypt.cint m_use_rank = new Crypt.cint( 0);
		private Crypt.cuint m_use_case_idx = new Crypt.cuint(0);
		private Crypt.cbyte m_use_case_num = new Crypt.cbyte(0);

		private Crypt.cuint m_cond_attr_attr = new Crypt.cuint(0);
		private Crypt.cuint m_cond_attr_cond_type = new Crypt.cuint(0);

		/// <summary>
		/// Stays null unless BTL_CMD_DATA_COND_ATTR got more than two arguments; IsCondAttrCond
		/// reads only element 0.
		/// </summary>
		public Crypt.cArray<Crypt.cint,int> condAttrCondParam;

		/// <summary>
		/// BTL_CMD_DATA sets this to the base command's data, or a same-type fallback, or an empty
		/// Data, so Build never leaves it null.
		/// </summary>
		public GDSCharaBtlCmd.Data charaBtlCmd;
		/// <summary>
		/// First looked up by cmdId; if that lookup gives null, the first status effect tag retries
		/// with that effect's id, so this may still be null afterward.
		/// </summary>
		public GDSEffectBtlCmd.Data effectBtlCmd;

		public GDSBtlCmd.CHARA charaType
		{
			get
			{
				return (CHARA)m_chara_type.Value;
			}
			set
			{
				m_chara_type.Value = (uint)value;
			}
		}
		public GDSBtlCmd.TYPE type
		{
			get
			{
				return (TYPE)m_type.Value;
			}
			set
			{
				m_type.Value = (uint)value;
			}
		}
		public uint cmdId
		{
			get
			{
				return m_cmd_id.Value;
			}
			set
			{
				m_cmd_id.Value = value;
			}
		}
		public uint cmdTextId
		{
			get
			{
				return m_cmd_txt_id.Value;
			}
			set
			{
				m_cmd_txt_id.Value = value;
			}
		}
		public uint mpCost
		{
			get
			{
				return m_mp_cost.Value;
			}
			set
			{
				m_mp_cost.Value = value;
			}
		}
		public uint attr
		{
			get
			{
				return m_attr.Value;
			}
			set
			{
				m_attr.Value = value;
			}
		}
		public float hitRange
		{
			get
			{
				return m_hit_range.Value;
			}
			set
			{
				m_hit_range.Value = value;
			}
		}
		public uint specUseProb
		{
			get
			{
				return m_spec_use_prob.Value;
			}
			set
			{
				m_spec_use_prob.Value = value;
			}
		}
		/// <summary>
		/// Equals cmdId when the asset gave 0.
		/// </summary>
		public uint baseCmdId
		{
			get
			{
				return m_base_cmd_id.Value;
			}
			set
			{
				m_base_cmd_id.Value = value;
			}
		}
		public uint attackNum
		{
			get
			{
				return m_attack_num.Value;
			}
			set
			{
				m_attack_num.Value = value;
			}
		}
		public uint stEffIdx
		{
			get
			{
				return m_st_eff_idx.Value;
			}
			set
			{
				m_st_eff_idx.Value = value;
			}
		}
		public byte stEffNum
		{
			get
			{
				return m_st_eff_num.Value;
			}
			set
			{
				m_st_eff_num.Value = value;
			}
		}
		public int useRank
		{
			get
			{
				return m_use_rank.Value;
			}
			set
			{
				m_use_rank.Value = value;
			}
		}
		public uint useCaseIdx
		{
			get
			{
				return m_use_case_idx.Value;
			}
			set
			{
				m_use_case_idx.Value = value;
			}
		}
		public byte useCaseNum
		{
			get
			{
				return m_use_case_num.Value;
			}
			set
			{
				m_use_case_num.Value = value;
			}
		}
		public uint condAttr
		{
			get
			{
				return m_cond_attr_attr.Value;
			}
			set
			{
				m_cond_attr_attr.Value = value;
			}
		}
		public uint condAttrCondType
		{
			get
			{
				return m_cond_attr_cond_type.Value;
			}
			set
			{
				m_cond_attr_cond_type.Value = value;
			}
		}

		public string GetCmdName()
		{
			// cmdTextId is zero-padded to eight digits before the lookup, so 123 searches for
			// "00000123". The method returns null when no noun matches.
			GDSText.Noun text_noun = GameDataCommon.BattleText.SearchNoun(cmdTextId.ToString("00000000"));
			if (text_noun != null)
			{
				return text_noun.m_text;
			}

			return null;
		}

		/// <summary>
		/// True if any bit of _attr is set in attr; with a combined mask such as FORCE_HIT |
		/// DANGER, one set bit is enough.
		/// </summary>
		public bool IsAttr(ATTR _attr)
		{
			return (attr & (uint)_attr)!=0;
		}

		/// <summary>
		/// 絶対命中か
		/// </summary>
		public bool IsForceHit()
		{
			return IsAttr(ATTR.FORCE_HIT);
		}

		/// <summary>
		/// 必殺技か
		/// </summary>
		public bool IsDanger()
		{
			return IsAttr(ATTR.DANGER);
		}

		/// <summary>
		/// 属性が特定の状態異常にかかっている時絶対命中か
		/// </summary>
		public bool IsCondAttrForceHit( ulong _trg_steff )
		{
			// Both parts must hold: condAttr has FORCE_HIT, and the target's status mask meets the
			// condition. Example: arguments (1, 1, 5) give condAttr 1, condAttrCondType 1 and
			// param [5]; a _trg_steff of 0x20 has bit 5 set, so the result is true, while 0x10
			// gives false.
			if( IsCondAttr( ATTR.FORCE_HIT ) && IsCondAttrCond( _trg_steff ) )
			{
				return true;
			}

			return false;
		}
		private bool IsCondAttr(ATTR _attr)
		{
			return (condAttr & (uint)_attr)!=0;
		}
		private bool IsCondAttrCond( ulong _trg_steff = 0 )
		{
			// Only condition bit 0 (TARGET_STEFF) is tested; any other condition type yields
			// false.
			if( ( condAttrCondType & (1<<0) ) != 0 )
			{
				if( condAttrCondParam == null || condAttrCondParam.Length <= 0 )
				{
					return false;
				}

				// condAttrCondParam[0] is a bit number within the target's 64-bit status mask.
				if( ( _trg_steff & ((ulong)1<<condAttrCondParam[0]) ) != 0 )
				{
					return true;
				}
			}

			return false;
		}
	};

	/// <summary>
	/// One status effect entry: target kind, effect id, resolved effect data and up to four extra
	/// parameters taken from the tag.
	/// </summary>
	public class StEff
	{
		private Crypt.cint m_target_type = new Crypt.cint(0);	// ターゲットタイプ
		private Crypt.cuint m_st_eff_id = new Crypt.cuint(0);	// ステータスエフェクトID
		public GDSBtlStEff.Data stEff;
		/// <summary>
		/// Null when the tag had only two arguments; otherwise it is sized to the full argument
		/// count, and only indexes 0 to 3 are filled, from arguments 2 to 5.
		/// </summary>
		public object[] param;
		public TARGET trgType
		{
			get
			{
				return (TARGET)m_target_type.Value;
			}
			set
			{
				m_target_type.Value = (int)value;
			}
		}
		public uint stEffId
		{
			get
			{
				return m_st_eff_id.Value;
			}
			set
			{
				m_st_eff_id.Value = value;
			}
		}

		/// <summary>
		/// Casts the stored object to Crypt.cint, so the entry must come from an Int argument; any
		/// other wrapper throws InvalidCastException. A null entry reads as 0.
		/// </summary>
		public int GetParamInt(int _idx)
		{
			return param[_idx] != null ? ( (Crypt.cint)param[_idx] ).Value : 0;
		}

		/// <summary>
		/// Needs a Crypt.cfloat made from a Float argument; a null entry reads as 0.
		/// </summary>
		public float GetParamFloat(int _idx)
		{
			return param[_idx] != null ? ( (Crypt.cfloat)param[_idx] ).Value : 0.0f;
		}

		/// <summary>
		/// Needs a Crypt.cstring made from a String argument; a null entry reads as null.
		/// </summary>
		public string GetParamString(int _idx)
		{
			return param[_idx] != null ? ( (Crypt.cstring)param[_idx] ).Value : null;
		}

		public object GetParamObject(int _idx)
		{
			return param[_idx];
		}

		/// <summary>
		/// Stores _param as given, without wrapping; the typed getters cast what they find, so they
		/// can read only a Crypt wrapper of the matching kind.
		/// </summary>
		public void SetParam<Type>( int _idx,Type _param )
		{
			param[_idx] = _param;
		}
	}
	/// <summary>
	/// One row from BTL_CMD_USE_CASE: a case number, one wrapped parameter and a rank change count.
	/// </summary>
	public class UseCase
	{
		public uint case_no;
		public object param;

		public int change_rank_num;
	}

	/// <summary>
	/// BTL_CMD_STEFF_NUM allocates this array, and m_stEffNum is its next free slot, so the count
	/// tag must come before any status effect tag.
	/// </summary>
	private GDSBtlCmd.StEff[] m_stEff;
	private uint m_stEffNum;
	/// <summary>
	/// BTL_CMD_USE_CASE_NUM allocates this array, and m_useCaseNum is its next free slot.
	/// </summary>
	private GDSBtlCmd.UseCase[] m_useCase;
	private uint m_useCaseNum;

	/// <summary>
	/// The command created by the latest BTL_CMD_DATA. The STEFF, USE_CASE, ATTR and COND_ATTR tags
	/// change it, so they must follow their command's BTL_CMD_DATA.
	/// </summary>
	private GDSBtlCmd.Data m_lastData;
	/// <summary>
	/// Per-TYPE fallback for charaBtlCmd; it is non-null only while Build parses.
	/// </summary>
	private GDSCharaBtlCmd.Data[] m_typeBaseCharaData;


	/// <summary>
	/// Command ids pack four fields in decimal: id = (charaType * 10 + type) * 1,000,000 + category
	/// * 1000 + index. Example: 12,005,007 / 10,000,000 = 1, which is PLAYER.
	/// </summary>
	public static GDSBtlCmd.CHARA GetBtlCmdCharaType( uint _cmdId )
	{
		return (CHARA)( _cmdId / (10 * 1000 * 1000) );
	}

	/// <summary>
	/// Uses the millions digit: 12,005,007 / 1,000,000 = 12, and 12 % 10 = 2, which is SKILL.
	/// </summary>
	public static GDSBtlCmd.TYPE GetBtlCmdType( uint _cmdId )
	{
		return (TYPE)( ( _cmdId / (1 * 1000 * 1000) ) % 10 );
	}

	/// <summary>
	/// Example: 12,005,007 / 1000 = 12,005, and 12,005 % 1000 = 5.
	/// </summary>
	public static uint GetBtlCmdCategory( uint _cmdId )
	{
		return ( _cmdId / 1000 ) % 1000;
	}

	/// <summary>
	/// The last three digits, so 7 for 12,005,007.
	/// </summary>
	public static uint GetBtlCmdIndex( uint _cmdId )
	{
		return _cmdId % 1000;
	}

	/// <summary>
	/// Inverse of the four getters: (1, 2, 5, 7) gives 12 * 1,000,000 + 5000 + 7 = 12,005,007. It
	/// round-trips only while type is below 10 and category and index are below 1000; larger values
	/// spill into higher fields.
	/// </summary>
	public static uint GetBtlCmdId( uint _charaType, uint _type, uint _category, uint _index )
	{
		return ( ( _charaType * 10 + _type ) * 1000 * 1000 ) + ( _category * 1000 ) + _index;
	}

	public GDSBtlCmd.Data SearchBtlCmdData(uint _cmdId)
	{
		return m_dataList.Search((int)_cmdId);
	}

	/// <summary>
	/// Target of the command's first status effect entry.
	/// </summary>
	public GDSBtlCmd.TARGET GetMainTarget( GDSBtlCmd.Data _data )
	{
		return stEff[_data.stEffIdx].trgType;
	}
	/// <summary>
	/// Returns the last entry's target when the command has two or more entries and that target
	/// differs from the first one's; otherwise NONE. Example: ENEMY then SELF gives SELF, and ENEMY
	/// then ENEMY gives NONE. Entries between the first and the last are not looked at.
	/// </summary>
	public GDSBtlCmd.TARGET GetSubTarget( GDSBtlCmd.Data _data )
	{
		if( _data.stEffNum <= 1 )
		{
			return GDSBtlCmd.TARGET.NONE;
		}

		GDSBtlCmd.TARGET trg_type = stEff[_data.stEffIdx + _data.stEffNum - 1].trgType;
		if( stEff[_data.stEffIdx].trgType == trg_type )
		{
			return GDSBtlCmd.TARGET.NONE;
		}

		return trg_type;
	}

	public uint GetMainStatusEffectId( GDSBtlCmd.Data _data )
	{
		return stEff[_data.stEffIdx].stEffId;
	}
	/// <summary>
	/// Unknown effect ids get an empty Data in BTL_CMD_STEFF, so this usually reports that Data's
	/// type; the NONE branch covers a missing one.
	/// </summary>
	public GDSBtlStEff.TYPE GetMainStatusEffectType( GDSBtlCmd.Data _data )
	{
		GDSBtlStEff.Data data = stEff[_data.stEffIdx].stEff;
		if( data != null )
		{
			return data.type;
		}

		return GDSBtlStEff.TYPE.NONE;
	}

	/// <summary>
	/// The per-type fallback array exists only for the parse and is released afterward; Setup runs
	/// once, after every row has been added.
	/// </summary>
	public override void Build(byte[] _asset_bytes)
	{
		Clear();

		m_typeBaseCharaData = new GDSCharaBtlCmd.Data[ (int)GDSBtlCmd.TYPE.NUM ];
		// Lookups into the other battle tables happen inside this call, so they see whatever those
		// tables hold at this moment.
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		m_typeBaseCharaData = null;

		m_dataList.Setup();
	}

	////////////////////////////////
	// タグ
	////////////////////////////////
	private static readonly ScriptInterpreter.Tag[] s_tag =	{
		new ScriptInterpreter.Tag("BTL_CMD_STEFF_NUM", BTL_CMD_STEFF_NUM),					// 発生したステータスエフェクトの数
		new ScriptInterpreter.Tag("BTL_CMD_USE_CASE_NUM", BTL_CMD_USE_CASE_NUM),					// 使い方情報の数

		new ScriptInterpreter.Tag("BTL_CMD_DATA_LIST_BEG", NO_DATA),

		new ScriptInterpreter.Tag("BTL_CMD_DATA", BTL_CMD_DATA),					// 1データ

		new ScriptInterpreter.Tag("BTL_CMD_DATA_STEFF0", BTL_CMD_DATA_STEFF0),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_STEFF1", BTL_CMD_DATA_STEFF1),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_STEFF2", BTL_CMD_DATA_STEFF2),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_USE_CASE0", BTL_CMD_DATA_USE_CASE0),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_USE_CASE1", BTL_CMD_DATA_USE_CASE1),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_ATTR", BTL_CMD_DATA_ATTR),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_COND_ATTR", BTL_CMD_DATA_COND_ATTR),

		new ScriptInterpreter.Tag("BTL_CMD_DATA_LIST_END", NO_DATA),
	};

	/// <summary>
	/// Accepts the list begin and end markers without doing anything.
	/// </summary>
	private static ScriptInterpreter.Result NO_DATA( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Allocates the shared status effect table with the given length and resets the fill position
	/// to 0.
	/// </summary>
	private static ScriptInterpreter.Result BTL_CMD_STEFF_NUM( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBtlCmd inst = (GDSBtlCmd)_param;

		inst.m_stEff = new GDSBtlCmd.StEff[_args[0].IntValue];
		inst.m_stEffNum = 0;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Allocates the shared use case table with the given length and resets the fill position to 0.
	/// </summary>
	private static ScriptInterpreter.Result BTL_CMD_USE_CASE_NUM( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBtlCmd inst = (GDSBtlCmd)_param;

		inst.m_useCase = new GDSBtlCmd.UseCase[_args[0].IntValue];
		inst.m_useCaseNum = 0;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Builds one StEff from its arguments (target, effect id, then up to four optional parameters)
	/// and appends it at m_stEffNum. Only the STEFF0/1/2 tags call it, and they then record the
	/// entry on the current command.
	/// </summary>
	private static ScriptInterpreter.Result BTL_CMD_STEFF( object _param, ScriptArg[] _args )
	{
	    // 引数の数をチェック.
	    if( _args.Length < 2 )
	    {
	        return ScriptInterpreter.Result.Failure;
	    }

		// データクラスを生成.
		GDSBtlCmd.StEff data = new GDSBtlCmd.StEff();

		// 引数から各メンバに転送.
		data.trgType = (GDSBtlCmd.TARGET)_args[0].IntValue;
		data.stEffId = (uint)_args[1].IntValue;

		int args_size = _args.GetLength(0);
		if( args_size > 2 )
		{
			data.param = new object[args_size];
			// Arguments 2 to 5 become param[0] to param[3], each wrapped by ChageArgToCrypt.
			data.param[0] = ChageArgToCrypt(_args[2]);
			if( args_size > 3 )
			{
				data.param[1] = ChageArgToCrypt(_args[3]);
				if( args_size > 4 )
				{
					data.param[2] = ChageArgToCrypt(_args[4]);
					if( args_size > 5 )
					{
						data.param[3] = ChageArgToCrypt(_args[5]);
					}
				}
			}
		}

		// An unknown effect id gets an empty Data, so stEff is not null for later reads such as
		// GetMainStatusEffectType.
		data.stEff = GameDataCommon.BattleStEffect.SearchBtlStEff( data.stEffId );
		if( data.stEff == null )
		{
			data.stEff = new GDSBtlStEff.Data();
		}

		// 設定.
		GDSBtlCmd inst = (GDSBtlCmd)_param;

		// Writing past the allocated length throws, so BTL_CMD_STEFF_NUM must count every status
		// effect tag.
		uint idx = inst.m_stEffNum;
		inst.m_stEff[idx] = data;
		inst.m_stEffNum++;

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result BTL_CMD_USE_CASE( object _param, ScriptArg[] _args )
	{
	    // 引数の数をチェック.
	    if( _args.Length < 1 )
	    {
	        return ScriptInterpreter.Result.Failure;
	    }

		// データクラスを生成.
		GDSBtlCmd.UseCase data = new GDSBtlCmd.UseCase();

		// 引数から各メンバに転送.
		data.case_no = (uint)_args[0].IntValue;
		// Argument 1 is the parameter and argument 2 the rank change count.
		data.param = ChageArgToCrypt(_args[1]);
		data.change_rank_num = _args[2].IntValue;

		// 設定.
		GDSBtlCmd inst = (GDSBtlCmd)_param;

		// Appends at the next free slot, so BTL_CMD_USE_CASE_NUM must count every use case tag.
		uint idx = inst.m_useCaseNum;
		inst.m_useCase[idx] = data;
		inst.m_useCaseNum++;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Int, Float and String arguments are wrapped in the matching Crypt type, which the StEff
	/// getters cast back; any other kind is stored as its raw Value.
	/// </summary>
	private static object ChageArgToCrypt( ScriptArg _arg )
	{
		switch( _arg.Type )
		{
		case ScriptArg.ArgType.Int:	 return new Crypt.cint(    _arg.IntValue    );
		case ScriptArg.ArgType.Float:  return new Crypt.cfloat(  _arg.FloatValue  );
		case ScriptArg.ArgType.String: return new Crypt.cstring( _arg.StringValue );
		default: return _arg.Value;
		}
	}

	/// <summary>
	/// Argument order: command id, text id, chara type, type, MP cost, hit range, special use
	/// probability, two ignored values, base command id, attack count, use rank.
	/// </summary>
	private static ScriptInterpreter.Result BTL_CMD_DATA( object _param, ScriptArg[] _args )
	{
		// 引数の数をチェック.
		if( _args.Length < 9 )
		{
		    return ScriptInterpreter.Result.Failure;
		}

		GDSBtlCmd inst = (GDSBtlCmd)_param;

		// データクラスを生成.
		GDSBtlCmd.Data data = new GDSBtlCmd.Data();

		// 引数から各メンバに転送.
		uint now = 0;
		data.cmdId = (uint)_args[now++].IntValue;
		data.cmdTextId = (uint)_args[now++].IntValue;
		data.charaType = (GDSBtlCmd.CHARA)_args[now++].IntValue;
		data.type = (GDSBtlCmd.TYPE)_args[now++].IntValue;
		data.mpCost = (uint)_args[now++].IntValue;
		data.hitRange = _args[now++].FloatValue;
		// A negative hit range is clamped to 0.
		if( data.hitRange < 0.0f )
		{
			data.hitRange = 0.0f;
		}
		data.specUseProb = (uint)_args[now++].IntValue;
		now++;
		now++;
		data.baseCmdId = (uint)_args[now++].IntValue;
		if( data.baseCmdId == 0 )
		{
			// なければ自分自身を登録
			data.baseCmdId = data.cmdId;
		}
		data.attackNum = (uint)_args[now++].IntValue;
		data.useRank = _args[now++].IntValue;

		// 基本データ設定
		data.charaBtlCmd = GameDataCommon.CharaBattleCommand.SearchBtlCmd( data.baseCmdId );
		// Resolution order: data for baseCmdId; otherwise the first data found earlier for a
		// command of the same type; otherwise an empty Data. Which fallback applies therefore
		// depends on row order in the asset.
		if( data.charaBtlCmd == null )
		{
			data.charaBtlCmd = inst.m_typeBaseCharaData[ (int)data.type ];
			if( data.charaBtlCmd == null )
			{
				// 見つからない場合は空データ
				data.charaBtlCmd = new GDSCharaBtlCmd.Data();
			}
		}
		else
		{
			// 初めて見つけたのを封入
			if( inst.m_typeBaseCharaData[ (int)data.type ] == null )
			{
				// type must be below TYPE.NUM to index this cache.
				inst.m_typeBaseCharaData[ (int)data.type ] = data.charaBtlCmd;
			}
		}

		// May be null here; the first status effect tag retries the lookup with its effect id.
		data.effectBtlCmd = GameDataCommon.EffectBattleCommand.SearchBtlCmd(data.cmdId);

		inst.m_dataList.Add( (int)data.cmdId, data);

		// The per-command tags that follow attach to this row.
		inst.m_lastData = data;

		return ScriptInterpreter.Result.Success;
	}
	/// <summary>
	/// Records on the current command the entry that BTL_CMD_STEFF just appended, which sits at
	/// stEffIdx + stEffNum before the increment. Example: with 3 entries already stored, STEFF0
	/// sets stEffIdx to 3, appends at 3 and raises stEffNum to 1; STEFF1 then appends at 4 and
	/// raises it to 2.
	/// </summary>
	private static ScriptInterpreter.Result BTL_CMD_DATA_STEFF(object _param, ScriptArg[] _args)
	{
		// 引数の数をチェック.
		if( _args.Length < 2 )
		{
		    return ScriptInterpreter.Result.Failure;
		}

		GDSBtlCmd inst = (GDSBtlCmd)_param;

		GDSBtlCmd.Data data = inst.m_lastData;

		if( data == null )
		{
			// エラー.
		    return ScriptInterpreter.Result.Failure;
		}

		GDSBtlCmd.StEff[] steffs = inst.m_stEff;

		// ステータスエフェクトIDエフェクトチェック
		if( data.effectBtlCmd == null )
		{
			// Runs only while no effect data has been found: the first entry whose id finds one
			// fills it, and later entries leave it alone.
			data.effectBtlCmd = GameDataCommon.EffectBattleCommand.SearchBtlCmd( steffs[data.stEffIdx + data.stEffNum].stEffId );
		}

		// カウントアップ
		data.stEffNum++;

		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result BTL_CMD_DATA_STEFF0(object _param, ScriptArg[] _args)
	{
	    // 最後に使用されたデータを取得.
		GDSBtlCmd.Data data = ((GDSBtlCmd)_param).m_lastData;

		if( data == null )
		{
			// エラー.
		    return ScriptInterpreter.Result.Failure;
		}

		// マスター設定.
		GDSBtlCmd inst = (GDSBtlCmd)_param;

		// STEFF0 opens a new run at the table's current fill point, and STEFF1 and STEFF2 extend
		// it, so no other command's effects may be stored in between.
		data.stEffIdx = inst.m_stEffNum;
		data.stEffNum = 0;

		// 発生ステータスエフェクト情報設定
		if( BTL_CMD_STEFF(_param, _args) == ScriptInterpreter.Result.Failure )
		{
			return ScriptInterpreter.Result.Failure;
		}
		return BTL_CMD_DATA_STEFF(_param, _args);
	}

	private static ScriptInterpreter.Result BTL_CMD_DATA_STEFF1(object _param, ScriptArg[] _args)
	{
		// 発生ステータスエフェクト情報設定
		if( BTL_CMD_STEFF(_param, _args) == ScriptInterpreter.Result.Failure )
		{
			return ScriptInterpreter.Result.Failure;
		}
		return BTL_CMD_DATA_STEFF(_param, _args);
	}
	private static ScriptInterpreter.Result BTL_CMD_DATA_STEFF2(object _param, ScriptArg[] _args)
	{
		// 発生ステータスエフェクト情報設定
		if( BTL_CMD_STEFF(_param, _args) == ScriptInterpreter.Result.Failure )
		{
			return ScriptInterpreter.Result.Failure;
		}
		return BTL_CMD_DATA_STEFF(_param, _args);
	}

	private static ScriptInterpreter.Result BTL_CMD_DATA_USE_CASE0(object _param, ScriptArg[] _args)
	{
	    // 最後に使用されたデータを取得.
		GDSBtlCmd.Data data = ((GDSBtlCmd)_param).m_lastData;

		if( data == null )
		{
			// エラー.
		    return ScriptInterpreter.Result.Failure;
		}

		// マスター設定.
		GDSBtlCmd inst = (GDSBtlCmd)_param;

		// USE_CASE0 starts the command's run in the shared use case table. useCaseNum is reset
		// here and raised by USE_CASE0 and USE_CASE1 for each entry stored.
		data.useCaseIdx = inst.m_useCaseNum;
		data.useCaseNum = 0;

		// 使い方情報設定
		if( BTL_CMD_USE_CASE(_param, _args) == ScriptInterpreter.Result.Failure )
		{
			return ScriptInterpreter.Result.Failure;
		}
		data.useCaseNum++;
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result BTL_CMD_DATA_USE_CASE1(object _param, ScriptArg[] _args)
	{
		// 使い方情報設定
		if( BTL_CMD_USE_CASE(_param, _args) == ScriptInterpreter.Result.Failure )
		{
			return ScriptInterpreter.Result.Failure;
		}
		GDSBtlCmd.Data data = ((GDSBtlCmd)_param).m_lastData;
		if( data != null )
		{
			// The row is stored even when no command is current; it is then just not counted on
			// any command.
			data.useCaseNum++;
		}
		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Each true argument i sets bit i of attr, wrapping past bit 31. Example: (false, true) sets
	/// bit 1, so IsDanger is true and IsForceHit false. Bits are only added, so repeated tags
	/// accumulate.
	/// </summary>
	private static ScriptInterpreter.Result BTL_CMD_DATA_ATTR(object _param, ScriptArg[] _args)
	{
	    // 最後に使用されたデータを取得.
		GDSBtlCmd.Data data = ((GDSBtlCmd)_param).m_lastData;

		if( data == null )
		{
			// エラー.
		    return ScriptInterpreter.Result.Failure;
		}

		int attr_num = _args.Length;
		for( int i=0; i<attr_num; i++ )
		{
			if( _args[i].BoolValue )
			{
				data.attr |= ((uint)1) << (i & 31);
			}
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result BTL_CMD_DATA_COND_ATTR(object _param, ScriptArg[] _args)
	{
	    // 最後に使用されたデータを取得.
		GDSBtlCmd.Data data = ((GDSBtlCmd)_param).m_lastData;

		if( data == null )
		{
			// エラー.
		    return ScriptInterpreter.Result.Failure;
		}

		// Both numbers are 1-based bit positions; 0 or a negative value fails.
		if( _args[0].IntValue <= 0 || _args[1].IntValue <= 0 )
		{
			return ScriptInterpreter.Result.Failure;
		}
		// Example: arguments (1, 1) give condAttr 1 (FORCE_HIT) and condAttrCondType 1 (bit 0).
		// Unlike BTL_CMD_DATA_ATTR, this replaces the value instead of adding to it.
		data.condAttr = ((uint)1) << ( _args[0].IntValue - 1);
		data.condAttrCondType = ((uint)1) << ( _args[1].IntValue - 1);

		// Arguments after the first two are copied into condAttrCondParam; when there are none, it
		// stays as it was.
		int cond_param_num = _args.Length - 2;
		if( cond_param_num <= 0 )
		{
			return ScriptInterpreter.Result.Success;
		}
		data.condAttrCondParam = new Crypt.cArray<Crypt.cint,int>( cond_param_num );
		for( int i=0; i<cond_param_num; i++ )
		{
			data.condAttrCondParam[i] = _args[2 + i].IntValue;
		}

		return ScriptInterpreter.Result.Success;
	}
}
