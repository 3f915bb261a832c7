/*
 * Holds the turtle race tables loaded from an asset: turtles, race result orders, odds tables, lot
 * tables and race commentary data, each in a Collection keyed by id. Build clears everything and
 * lets ScriptInterpreter.Parse drive the static handlers; each list header sizes a collection and
 * each row adds one entry. Commentary rows must come as RACE_INFO, then its data list header, then
 * its data rows, linked through m_TempLastRace. Betting helpers map the 20 ordered pairs of
 * distinct turtles to table slots, and an order's id packs one status digit per turtle.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


//! カメレース
public class GDSTurtleRace : GDSBase
{
	public enum OddsType
	{
		Single				//!< 単勝
		, Chain				//!< 複勝
	};

	public enum Status
	{
		None		//!< 未評価.
		, Good		//!< 上位候補.
		, Bad		//!< 下位候補.
		, Normal	//!< 僅差.
	};

	public const int TurtleNum		 = 5;					//!< 亀の数.
	/// <summary>
	/// Ordered pairs of distinct turtles, 5 × 4 = 20, which is also the length of every odds and
	/// lot table.
	/// </summary>
	public const int MutchNum		 = 20;					//!< 組み合わせ数.
	public const int OddsSingleNum	 = 5;					//!< オッズ表のサイズ(単勝).
	public const int OddsChainNum	 = 25;					//!< オッズ表のサイズ(複勝).
	public const int OddsSingleBeginIdx = 0;				//!< オッズ表開始点(単勝).
	public const int OddsChainBeginIdx  = 5;				//!< オッズ表開始点(複勝).
	/// <summary>
	/// Evaluates to 0, 4, 8, 12, 16: the first slot of each first-place turtle's row of four.
	/// </summary>
	public static readonly int[] OddsRateBeginIdx = { 0																	//!< オッズ表開始点(複勝).
													, MutchNum/TurtleNum*1
													, MutchNum/TurtleNum*2
													, MutchNum/TurtleNum*3
													, MutchNum/TurtleNum*4};
	/// <summary>
	/// Holds the same values as OddsRateBeginIdx, written out as literals.
	/// </summary>
	public static readonly int[] LotRateBeginIdx = {0
												,4
												,8
												,12
												,16};

	private Collection<Turtle>				m_TurtleList = new Collection<Turtle>();
	private Collection<Order>				m_OrderList  = new Collection<Order>();
	private Collection<Odds>				m_OddsList   = new Collection<Odds>();
	private Collection<Lot>					m_LotList    = new Collection<Lot>();
	private Collection<Race>				m_RaceList	 = new Collection<Race>();
	
	private Order							m_CurrentOrder;		//!< 製作中レース.

	public Turtle[] TurtleList {
		get{ return m_TurtleList.Array; }
	}
	
	public Order[] OrderList {
		get{ return m_OrderList.Array; }
	}
	
	public Odds[] OddsList {
		get{ return m_OddsList.Array; }
	}
	
	public Lot[] LotList {
		get{ return m_LotList.Array; }
	}

	public Race[] RaceList {
		get{ return m_RaceList.Array; }
	}

	public Order CurrentOrder {
		get{ return m_CurrentOrder; }
		set{ m_CurrentOrder = value; }
	}

	//! 組み合わせの番号を配当率から計算する.
	public static bool GetIdxToChain( int _idx, out int _1st, out int _2nd )
	{
		// Walks i and j over the turtles in order, skipping i == j and counting slots: idx 0 gives
		// 1st 1 and 2nd 2, idx 3 gives 1 and 5, idx 4 gives 2 and 1. Any idx outside 0 to 19
		// returns false with both outputs 0.
		_1st = _2nd = 0;
		int count = 0;
		for( int i=0; i<TurtleNum; ++i ) {
			for( int j=0; j<TurtleNum; ++j ) {
				// 同士部分.
				if( i == j ) continue;

				// 合致すれば順位を返す.
				if( count == _idx ) {
					_1st = i + 1;
					_2nd = j + 1;
					return true;
				}
				count++;
			}
		}

		// ここに来たら該当する配列なし.
		return false;
	}

	public static uint CreateOrderID( Status _status1, Status _status2, Status _status3, Status _status4, Status _status5 )
	{
		// Each status becomes one decimal digit with the first turtle highest: Good, Bad, Normal,
		// None, Good gives 12301. Order.GetTurtleStatus reads the digits back.
		uint id = 0;
		id += (uint)(int)_status1 * 10000;				// 1桁目.
		id += (uint)(int)_status2 * 1000;				// 2桁目.
		id += (uint)(int)_status3 * 100;				// 3桁目.
		id += (uint)(int)_status4 * 10;					// 4桁目.
		id += (uint)(int)_status5 * 1;					// 5桁目.
		return id;
	}
	
	//! カメデータの取得.
	public Turtle SearchTurtle( uint _id )
	{
		return m_TurtleList.Search( (int)_id );
	}
	
	//! レース結果データの取得.
	public Order SearchOrder( uint _id )
	{
		return m_OrderList.Search( (int)_id );
	}

	//! 最も配当の高い下馬を取得.
	public bool GetTopOdds( Order _order, OddsType _type, out int _idx, out float _rate )
	{
		_idx  = -1;
		_rate = 0f;

		// 使用するオッズ表の番号を取得.
		ushort no = 0;
		// Any type other than Single uses the chain table.
		switch( _type ) {
		case OddsType.Single:	no = _order.odds_single_no;	break;
		default:				no = _order.odds_chain_no;	break;
		}
		Odds odds = SearchOdds( no );
		if( odds == null ) {
			// A missing table leaves _idx at -1 and _rate at 0.
			return false;
		}

		// レートの最大を検索.
		int num = odds.rates.Length;
		for( int i=0; i<num; ++i ) {
			float rate = odds.rates[ i ];
			// Strictly greater keeps the earliest index on ties; if no rate is above 0, _idx stays
			// -1 yet the method still returns true.
			if( rate > _rate ) {
				_rate = rate;
				_idx  = i;
			}
		}

		return true;
	}

	//! 一発配当倍率を取得.
	public float GetOddsRate( Order _order, OddsType _type, uint _1st, uint _2nd = 0 )
	{
		switch( _type ) {
		case OddsType.Single:
			{
				// ここのみ0オリジン.
				Odds odds = SearchOdds( _order.odds_single_no );
				if( odds != null ) {
					// Index is _1st × 4, the start of each row of four (0, 4, 8, 12, 16), the slots
					// OddsRateBeginIdx gives and the bet screen lists.
					return odds.rates[ _1st * (TurtleNum - 1) ];
				}
			}
			break;
		default:
			{
				Odds odds = SearchOdds( _order.odds_chain_no );
				// Example: _1st 1 and _2nd 3 give 4 + 2 = 6, the slot GetIdxToChain maps to 1st 2
				// and 2nd 4 in its one-based numbering, so both turtle numbers here are
				// zero-based.
				if( odds != null ) {

					// Row stride is TurtleNum - 1 (4), matching the rows of 4 entries in GetIdxToChain.
					// _2nd is shifted down by one when above _1st, which skips the diagonal.
					return odds.rates[ _1st * (TurtleNum - 1) + ((_2nd > _1st)? _2nd - 1 : _2nd ) ];
				}
			}
			break;
		}

		// Reached when the order's table is not found.
		return 0f;
	}

	//! オッズ表の取得.
	public Odds SearchOdds( ushort _no )
	{
		return m_OddsList.Search( _no );
	}

	//! オッズ表リストを取得.
	public Odds[] CollectOddsList( OddsType _type )
	{
		List<Odds> work = new List<Odds>();

		// Keeps the collection's order; each table's type comes from its number, as Odds.type
		// shows.
		for( int i=0; i<m_OddsList.Array.Length; ++i ) {
			if( m_OddsList.Array[ i ].type == _type ) {
				work.Add( m_OddsList.Array[ i ] );
			}
		}

		return work.ToArray();
	}

	//! 抽選表の取得.
	public Lot SearchLot( uint _id )
	{
		return m_LotList.Search( (int)_id );
	}

	//! 実況情報の取得.
	public Race SearchRace( uint _id )
	{
		return m_RaceList.Search( (int)_id );
	}

	//! 構築.
	public override void Build( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, sm_tag );
		// Drops the build pointer so the last race is not held after parsing.
		m_TempLastRace = null;
	}
	
	//! クリア.
	public override void Clear()
	{
		m_TurtleList.Clear();
		m_OrderList.Clear();
		m_OddsList.Clear();
		m_LotList.Clear();
		m_RaceList.Clear();
		// CurrentOrder is set from outside this class and is dropped here along with the lists.
		m_CurrentOrder = null;
		m_TempLastRace = null;
	}

	// 以下は構築で使う関数群.
	private static readonly ScriptInterpreter.Tag[] sm_tag = {
		// カメリスト.
		new ScriptInterpreter.Tag( TURTLE_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( TURTLE_INFO ),

		// レース結果表.
		new ScriptInterpreter.Tag( ORDER_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( ORDER_INFO ),

		// オッズ表.
		new ScriptInterpreter.Tag( ODDS_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( ODDS_INFO ),

		// 抽選表.
		new ScriptInterpreter.Tag( LOT_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( LOT_INFO ),

		// 戦況データ配列.
		new ScriptInterpreter.Tag( RACE_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( RACE_INFO ),
		new ScriptInterpreter.Tag( RACE_INFO_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( RACE_INFO_DATA ),
	};

	private static ScriptInterpreter.Result TURTLE_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		((GDSTurtleRace)_param).m_TurtleList.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result TURTLE_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 5 ) {
			return ScriptInterpreter.Result.Failure;
		}
		Turtle info     = new Turtle();
		info.id         = (uint)  _args[0].IntValue;
		// name_id and pers_id hold CRC values from the sheet; Turtle.name and pers_name look them
		// up in SystemText on each read.
		info.name_id    = _args[1].CRCValue;
		info.model_id   = _args[2].StringValue;
		info.lv         = (ushort)_args[3].IntValue;
		info.pers_id    = _args[4].CRCValue;
		((GDSTurtleRace)_param).m_TurtleList.Add( (int)info.id, info );
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result ORDER_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		((GDSTurtleRace)_param).m_OrderList.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result ORDER_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 4 ) {
			return ScriptInterpreter.Result.Failure;
		}
		Order info        = new Order();
		// The id also serves as the status code that GetTurtleStatus decodes digit by digit.
		info.id           = (uint)  _args[0].IntValue;
		info.odds_single_no = (ushort)_args[1].IntValue;
		info.odds_chain_no = (ushort)_args[2].IntValue;
		info.lot_tbl_id   = (uint)  _args[3].IntValue;
		((GDSTurtleRace)_param).m_OrderList.Add( (int)info.id, info );
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result ODDS_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		((GDSTurtleRace)_param).m_OddsList.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result ODDS_INFO( object _param, ScriptArg[] _args )
	{
		// Needs one table number plus MutchNum (20) rates.
		if( _args.Length < 21 ) {
			return ScriptInterpreter.Result.Failure;
		}
		Odds info = new Odds();
		info.no = (ushort)_args[0].IntValue;
		for( int i=0; i<MutchNum; ++i ) {
			info.rates[i] = _args[i+1].FloatValue;
		}
		((GDSTurtleRace)_param).m_OddsList.Add( info.no, info );
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result LOT_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		((GDSTurtleRace)_param).m_LotList.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result LOT_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 21 ) {
			return ScriptInterpreter.Result.Failure;
		}
		Lot info = new Lot();
		info.id = (uint)_args[0].IntValue;
		for( int i=0; i<MutchNum; ++i ) {
			// Each sheet value is divided by 100, so 25 is stored as 0.25.
			info.rates[i] = _args[i+1].FloatValue / 100.0f;
		}
		((GDSTurtleRace)_param).m_LotList.Add( (int)info.id, info );
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result RACE_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		((GDSTurtleRace)_param).m_RaceList.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}

	// メインのSSを保持する.
	Race m_TempLastRace;
	private static ScriptInterpreter.Result RACE_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		Race data = new Race();
		// Read as unsigned, then cast to int for the collection key.
		data.id = _args[ 0 ].UIntValue;
		gds.m_RaceList.Add( (int)data.id, data );

		// ポインタを保持し、次のループで使用する.
		gds.m_TempLastRace = data;

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result RACE_INFO_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;

		// A data header with no preceding RACE_INFO fails the parse.
		if( gds.m_TempLastRace == null ) {
			return ScriptInterpreter.Result.Failure;
		}
		
		// Slots start null and are filled by RACE_INFO_DATA at index no - 1.
		gds.m_TempLastRace.data_list = new Race.KeyData[ _args[0].IntValue ];

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result RACE_INFO_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ) {
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		if( gds.m_TempLastRace == null || 
			gds.m_TempLastRace.data_list == null ) {
			return ScriptInterpreter.Result.Failure;
		}
		
		// 何要素存在するかを計算.
		int num = _args.Length - 1;
		Race.KeyData info = new Race.KeyData();
		info.no = (ushort)_args[ 0 ].UIntValue;
		info.rates = new Crypt.cArray<Crypt.cfloat, float>( num );

		for( int i=0; i<num; ++i ) {
			info.rates[ i ] = (float)_args[ i+1 ].FloatValue;
		}

		// no is one-based, so no 1 fills slot 0; a later row with the same no replaces the earlier
		// one.
		gds.m_TempLastRace.data_list[ info.no - 1] = info;
		
		return ScriptInterpreter.Result.Success;
	}

	// カメ(属性.
	public class Turtle {
		/// <summary>
		/// Each value lives in a Crypt wrapper, and the properties below read and write it through
		/// .Value.
		/// </summary>
		private Crypt.cuint    c_id        = new Crypt.cuint   ( 0 );
		private Crypt.cuint    c_name_id   = new Crypt.cuint   ( 0 );
		private Crypt.cstring  c_model_id  = new Crypt.cstring ( string.Empty );
		private Crypt.cushort  c_lv        = new Crypt.cushort ( 0 );
		private Crypt.cuint    c_pers_id   = new Crypt.cuint   ( 0 );

		public uint id {
			get{ return c_id.Value; } set{ c_id.Value = value; }
		}
		public uint name_id {
			get{ return c_name_id.Value; } set{ c_name_id.Value = value; }
		}
		public string name {
			// Looked up on every read; nothing is cached.
			get{ return GameDataCommon.SystemText.SearchTextString( name_id ); }
		}
		public string model_id {
			get{ return c_model_id.Value; } set{ c_model_id.Value = value; }
		}
		public ushort lv {
			get{ return c_lv.Value; } set{ c_lv.Value = value; }
		}
		public uint pers_id {
			get{ return c_pers_id.Value; } set{ c_pers_id.Value = value; }
		}
		public string pers_name {
			get{ return GameDataCommon.SystemText.SearchTextString( pers_id ); }
		}
	}

	//! レース結果表.
	public class Order {
		private Crypt.cuint    c_id        = new Crypt.cuint   ( 0 );
		private Crypt.cushort  c_odds_single_no = new Crypt.cushort( 0 );
		private Crypt.cushort  c_odds_chain_no = new Crypt.cushort( 0 );
		private Crypt.cuint    c_lot_tbl_id = new Crypt.cuint   ( 0 );

		public uint id {
			get{ return c_id.Value; } set{ c_id.Value = value; }
		}
		public ushort odds_single_no {
			get{ return c_odds_single_no.Value; } set{ c_odds_single_no.Value = value; }
		}
		public ushort odds_chain_no {
			get{ return c_odds_chain_no.Value; } set{ c_odds_chain_no.Value = value; }
		}
		public uint lot_tbl_id {
			get{ return c_lot_tbl_id.Value; } set{ c_lot_tbl_id.Value = value; }
		}

		public Status GetTurtleStatus( int _idx )
		{
			if( _idx < 0 || _idx >= TurtleNum ) {
				return Status.None;
			}

			// Extracts digit _idx counting from the left of a five-digit id: for 12301, _idx 1
			// gives 12301 / 1000 = 12, then 12 % 10 = 2, which is Bad. Indexes outside 0 to 4
			// return None.
			return (Status)(int)(id/(int)Mathf.Pow(10,(TurtleNum-1)-_idx)%10);
		}
	};

	//! オッズ表.
	public class Odds {
		private Crypt.cushort  c_no        = new Crypt.cushort( 0 );
		/// <summary>
		/// Fixed at MutchNum (20) slots, one per ordered pair.
		/// </summary>
		private Crypt.cArray<Crypt.cfloat ,float>  c_rates = new Crypt.cArray<Crypt.cfloat, float>( MutchNum );
		
		public ushort no {
			get{ return c_no.Value; } set{ c_no.Value = value; }
		}
		public Crypt.cArray<Crypt.cfloat ,float> rates {
			get{ return c_rates; }
		}

		public OddsType type {
			// Table numbers 100 and above count as chain and those below 100 as single: 105 is
			// Chain, 7 is Single.
			get{ return no/100 > 0 ? OddsType.Chain : OddsType.Single; }
		}
	}
	
	//! 抽選表.
	public class Lot {
		private Crypt.cuint    c_id        = new Crypt.cuint   ( 0 );
		/// <summary>
		/// Uses the same 20-slot layout as Odds, holding the divided values from LOT_INFO.
		/// </summary>
		private Crypt.cArray<Crypt.cfloat, float>  c_rates = new Crypt.cArray<Crypt.cfloat, float>( MutchNum );
		public uint id {
			get{ return c_id.Value; } set{ c_id.Value = value; }
		}
		public Crypt.cArray<Crypt.cfloat ,float> rates {
			get{ return c_rates; }
		}
	};

	//! レース結果実況データ(演出シート).
	public class Race {
		//! レースの実況情報.
		public class KeyData {
			public Crypt.cushort  c_no        = new Crypt.cushort( 0 );					//!< プレイしている順位(ユーザーが選択した順位でなければここには当たらない).
			public Crypt.cArray<Crypt.cfloat ,float> c_rates;								//!< 取り敢えず全部float.
			public ushort no {
				get{ return c_no.Value; } set{ c_no.Value = value; }
			}
			public Crypt.cArray<Crypt.cfloat, float> rates{
				get{ return c_rates; }
				set{ c_rates = value; }
			}
		}
		
		private Crypt.cuint    c_id = new Crypt.cuint( 0 );

		/// <summary>
		/// Sized by RACE_INFO_DATA_LIST_BEG and null until that header is parsed.
		/// </summary>
		public KeyData[] data_list;

		public uint id {
			get{ return c_id.Value; } set{ c_id.Value = value; }
		}
	}
}
