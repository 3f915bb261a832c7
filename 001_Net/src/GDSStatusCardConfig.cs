/// <summary>
/// ステータスカード設定.
/// </summary>
public class GDSStatusCardConfig : GDSBase
{
	/// <summary>
	/// Index into StatusCardInfo's parameter array; Num is not a parameter but the count (7) that
	/// sizes the array.
	/// </summary>
	public enum ParamType
	{
		Coin = 0,
		ConsumeHave,
		ConsumeCharge,
		EquipHave,
		EquipCharge,
		Friend,
		UsedCoin,
		Num,
	};

	public const int FAIRY_PIECE_MAX_RATE = 5;

	/// <summary>
	/// ステータスカード情報.
	/// </summary>
	public class StatusCardInfo {
		private Crypt.cint c_id = new Crypt.cint( 0 );
		/// <summary>
		/// One slot for each ParamType before Num; each named property reads or writes its own
		/// slot.
		/// </summary>
		private Crypt.cint[] c_param = new Crypt.cint[ (int)ParamType.Num ];

		public int			id{ get{ return this.c_id.Value; } set{ this.c_id.Value = value; } }
		public int			coin_max{ get { return this.c_param[ (int)ParamType.Coin ].Value; } set { this.c_param[ (int)ParamType.Coin ].Value = value; } }
		public int			consume_have_max{ get { return this.c_param[ (int)ParamType.ConsumeHave ].Value; } set { this.c_param[ (int)ParamType.ConsumeHave ].Value = value; } }
		public int			consume_charge_max{ get { return this.c_param[ (int)ParamType.ConsumeCharge ].Value; } set { this.c_param[ (int)ParamType.ConsumeCharge ].Value = value; } }
		public int			equip_have_max{ get { return this.c_param[ (int)ParamType.EquipHave ].Value; } set { this.c_param[ (int)ParamType.EquipHave ].Value = value; } }
		public int			equip_charge_max{ get { return this.c_param[ (int)ParamType.EquipCharge ].Value; } set { this.c_param[ (int)ParamType.EquipCharge ].Value = value; } }
		public int			friend_max{ get { return this.c_param[ (int)ParamType.Friend ].Value; } set { this.c_param[ (int)ParamType.Friend ].Value = value; } }
		public int			used_coin{ get { return this.c_param[ (int)ParamType.UsedCoin ].Value; } set { this.c_param[ (int)ParamType.UsedCoin ].Value = value; } }

		/// <summary>
		/// Returns 0 for any type outside Coin through UsedCoin, for example Num or a cast value
		/// such as (ParamType)9.
		/// </summary>
		public int GetParam( ParamType _type ) { return _type >= 0 && _type < ParamType.Num ? this.c_param[ (int)_type ].Value : 0; }
	}

	/// <summary>
	/// ステータス情報リスト.StatusCardInfo
	/// </summary>
	private Collection<StatusCardInfo> m_statusCardInfoTable = new Collection<StatusCardInfo>();
	/// <summary>
	/// Returns the collection itself, so changes made through it affect this config.
	/// </summary>
	public Collection<StatusCardInfo>	StatusCardInfoList
	{
		get
		{
			return this.m_statusCardInfoTable;
		}
	}

	/// <summary>
	/// Set to true after parsing in Build, whatever the parse result, and reset only by Clear.
	/// </summary>
	public bool IsBuilt { get; private set; }

	public override void Build( byte[] _asset_bytes)
	{
		// データを一旦全クリア
		this.m_statusCardInfoTable.Clear();

		// Handlers receive this instance as _param and fill the table that was just emptied.
		ScriptInterpreter.Parse( _asset_bytes, this, SM_TAG_TABLE );

		this.IsBuilt = true;
	}

	/** 全てのデータをクリア */
	public override void Clear(){
		this.m_statusCardInfoTable.Clear();
		this.IsBuilt = false;
	}

	public StatusCardInfo SearchStatusCardInfo(int _id)
	{
		return this.m_statusCardInfoTable.Search( _id );
	}

	public int GetParam( int _id, ParamType _type )
	{
		StatusCardInfo tmpInfo = SearchStatusCardInfo( _id );
		// Returns 0 both when no card has this id and when the type is out of range.
		return tmpInfo != null ? tmpInfo.GetParam( _type ) : 0;
	}

	//======================================================.

	/**
	 *  ステータスカード情報リスト
	 */
	private static ScriptInterpreter.Result STATUS_CARD_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSStatusCardConfig gds = (GDSStatusCardConfig)_param;

		// Setup gets the announced count before any card is added.
		gds.m_statusCardInfoTable.Setup( _args[ 0 ].IntValue );

		return ScriptInterpreter.Result.Success;
	}

	/**
	 *  ステータスカード情報
	 */
	private static ScriptInterpreter.Result STATUS_CARD_INFO( object _param, ScriptArg[] _args )
	{
		// Needs eight arguments: the id, then the seven parameters in ParamType order.
		if( _args.Length < 8 )
		{
			return ScriptInterpreter.Result.Failure;
		}

		StatusCardInfo info = new StatusCardInfo();
		info.id = _args[ 0 ].IntValue;
		info.coin_max = _args[ 1 ].IntValue;
		info.consume_have_max = _args[ 2 ].IntValue;
		info.consume_charge_max = _args[ 3 ].IntValue;
		info.equip_have_max = _args[ 4 ].IntValue;
		info.equip_charge_max = _args[ 5 ].IntValue;
		info.friend_max = _args[ 6 ].IntValue;
		info.used_coin = _args[ 7 ].IntValue;
		
		GDSStatusCardConfig gds = (GDSStatusCardConfig)_param;
		// Keyed by the card id, which SearchStatusCardInfo and GetParam use for lookup.
		gds.m_statusCardInfoTable.Add( info.id, info );

		return ScriptInterpreter.Result.Success;
	}
	//------

	private static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( STATUS_CARD_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( STATUS_CARD_INFO ),
	};
}
