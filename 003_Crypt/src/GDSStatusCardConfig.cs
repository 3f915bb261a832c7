 /// <summary>
 /// Holds status-card limits, one entry per card id, parsed from script asset bytes. Build empties
 /// the table and then parses with SM_TAG_TABLE: the list tag passes its declared count to Setup,
 /// and each entry tag builds a StatusCardInfo and adds it under its id. IsBuilt is set once Parse
 /// returns, and Clear empties the table and resets the flag. Lookups go through Search by id, and
 /// GetParam returns 0 when the id is not found or the ParamType is out of range.
 /// </summary>
 public class GDSStatusCardConfig : GDSBase
{
	public enum ParamType
	{
		Coin,
		ConsumeHave,
		ConsumeCharge,
		EquipHave,
		EquipCharge,
		Friend,
		UsedCoin,

		Num
	};

	public class StatusCardInfo
	{
		/// <summary>
		/// One slot per ParamType value below Num; the named properties index into it, so a new
		/// ParamType also needs a property and an argument assigned in STATUS_CARD_INFO.
		/// </summary>
		private Crypt.cint[] c_param = new Crypt.cint[(int)ParamType.Num];
		public int GetParam(ParamType _type)
		{
			// The unsigned cast turns negative values into very large ones, so this single
			// comparison rejects both values below 0 and values from Num up; e.g. (ParamType)(-1)
			// becomes 4294967295 and the result is 0.
			return (uint)_type < (uint)ParamType.Num ? c_param[(int)_type].Value : 0;
		}

		private Crypt.cint c_id = new Crypt.cint(0);
		public int id { get { return c_id.Value; } set { c_id.Value = value; } }
		public int coin_max { get { return c_param[(int)ParamType.Coin].Value; } set { c_param[(int)ParamType.Coin].Value = value; } }
		public int consume_have_max { get { return c_param[(int)ParamType.ConsumeHave].Value; } set { c_param[(int)ParamType.ConsumeHave].Value = value; } }
		public int consume_charge_max { get { return c_param[(int)ParamType.ConsumeCharge].Value; } set { c_param[(int)ParamType.ConsumeCharge].Value = value; } }
		public int equip_have_max { get { return c_param[(int)ParamType.EquipHave].Value; } set { c_param[(int)ParamType.EquipHave].Value = value; } }
		public int equip_charge_max { get { return c_param[(int)ParamType.EquipCharge].Value; } set { c_param[(int)ParamType.EquipCharge].Value = value; } }
		public int friend_max { get { return c_param[(int)ParamType.Friend].Value; } set { c_param[(int)ParamType.Friend].Value = value; } }
		public int used_coin { get { return c_param[(int)ParamType.UsedCoin].Value; } set { c_param[(int)ParamType.UsedCoin].Value = value; } }
	}

	private static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(STATUS_CARD_INFO_LIST_BEG),
		new ScriptInterpreter.Tag(STATUS_CARD_INFO),
	};

	Collection<StatusCardInfo> m_statusCardInfoTable = new Collection<StatusCardInfo>();
	public bool IsBuilt { get; private set; }

	public Collection<StatusCardInfo> StatusCardInfoList { get { return this.m_statusCardInfoTable; } }

	public override void Build(byte[] _asset_bytes)
	{
		this.m_statusCardInfoTable.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
		// Set as soon as Parse returns, without looking at how the individual tags fared.
		this.IsBuilt = true;
	}

	public override void Clear()
	{
		this.m_statusCardInfoTable.Clear();
		this.IsBuilt = false;
	}

	public StatusCardInfo SearchStatusCardInfo(int _id)
	{
		return this.m_statusCardInfoTable.Search(_id);
	}

	public int GetParam(int _id, ParamType _type)
	{
		var info = this.SearchStatusCardInfo(_id);
		return info != null ? info.GetParam(_type) : 0;
	}

	private static ScriptInterpreter.Result STATUS_CARD_INFO_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if( _args.Length < 1 )
		{
			return ScriptInterpreter.Result.Failure;
		}

		var config = (GDSStatusCardConfig)_param;
		// Receives the declared entry count before any entry is added.
		config.m_statusCardInfoTable.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result STATUS_CARD_INFO(object _param, ScriptArg[] _args)
	{
		// Expects the id followed by seven values in ParamType order, Coin through UsedCoin.
		if( _args.Length < 8 )
		{
			return ScriptInterpreter.Result.Failure;
		}

		var info					= new StatusCardInfo();
		info.id						= _args[0].IntValue;
		info.coin_max				= _args[1].IntValue;
		info.consume_have_max		= _args[2].IntValue;
		info.consume_charge_max		= _args[3].IntValue;
		info.equip_have_max			= _args[4].IntValue;
		info.equip_charge_max		= _args[5].IntValue;
		info.friend_max				= _args[6].IntValue;
		info.used_coin				= _args[7].IntValue;

		var config = (GDSStatusCardConfig)_param;
		// Keyed by info.id, which is the key SearchStatusCardInfo looks up.
		config.m_statusCardInfoTable.Add(info.id, info);
		return ScriptInterpreter.Result.Success;
	}

	public const int FAIRY_PIECE_MAX_RATE = 5;
}
