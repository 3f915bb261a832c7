/*
 * Loads the turtle race table (turtles, orders, odds and lots) from a script asset and answers
 * lookups on it. Build clears all four collections and hands the bytes to ScriptInterpreter, which
 * calls the static tag handlers with this instance as their parameter; each handler checks its
 * argument count, fills one entry and adds it keyed by its id or number. An order's id packs one
 * Status digit per turtle, and it names one single-odds table, one chain-odds table and a lot
 * table. Odds and lot rows each hold MutchNum (20) rates, one per ordered pair of distinct
 * turtles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Crypt = CryptUtility;

/// <summary>
/// かめレーステーブル.
/// </summary>
public class GDSTurtleRace : GDSBase
{
	/// <summary>
	/// レースの亀さん状態.
	/// </summary>
	public enum Status
	{
		None = 0,	/// 無し.
		Good,		/// 調子いい.
		Bad,		/// 調子良くない.
		Normal,		/// 普通.
	}

	/// <summary>
	/// オッズのタイプ.
	/// </summary>
	public enum OddsType
	{
		Single = 0,	//!< 単勝.
		Chain,		//!< 連勝.
	}

	/// <summary>
	/// かめ保持クラス.
	/// </summary>
	public class Turtle
	{
		/// <summary>
		/// Fields of the nested types are held in Crypt wrapper objects, and the public properties
		/// read and write through their Value.
		/// </summary>
		private Crypt.cuint c_id = new Crypt.cuint(0);
		private Crypt.cstring c_name_id = new Crypt.cstring(string.Empty);
		private Crypt.cstring c_model_id = new Crypt.cstring(string.Empty);
		private Crypt.cushort c_lv = new Crypt.cushort(0);
		private Crypt.cstring c_pers_id = new Crypt.cstring(string.Empty);

		/// <summary>
		/// ID.
		/// </summary>
		public uint id
		{
			get { return c_id.Value; }
			set { c_id.Value = value; }
		}
		/// <summary>
		/// 名前のシステムテキストID.
		/// </summary>
		public string name_id
		{
			get { return c_name_id.Value; }
			set { c_name_id.Value = value; }
		}
		/// <summary>
		/// 亀の名前.
		/// </summary>
		public string name
		{
			// Resolved through the system text table on every read; nothing is cached here.
			get { return GameDataManager.SystemText.SearchTextString(this.name_id); }
		}
		/// <summary>
		/// モデル.
		/// </summary>
		public string model_id
		{
			get { return c_model_id.Value; }
			set { c_model_id.Value = value; }
		}
		/// <summary>
		/// レベル.
		/// </summary>
		public ushort lv
		{
			get { return c_lv.Value; }
			set { c_lv.Value = value; }
		}
		/// <summary>
		/// 基本の性質のシステムテキストID.
		/// </summary>
		public string pers_id
		{
			get { return c_pers_id.Value; }
			set { c_pers_id.Value = value; }
		}
		/// <summary>
		/// 亀の基本の性質.
		/// </summary>
		public string pers_name
		{
			get { return GameDataManager.SystemText.SearchTextString(this.pers_id); }
		}
	}

	/// <summary>
	/// 注文（？）.
	/// </summary>
	public class Order
	{
		private Crypt.cuint c_id = new Crypt.cuint(0);
		private Crypt.cushort c_odds_single_no = new Crypt.cushort(0);
		private Crypt.cushort c_odds_chain_no = new Crypt.cushort(0);
		private Crypt.cuint c_lot_tbl_id = new Crypt.cuint(0);

		/// <summary>
		/// ID.
		/// </summary>
		public uint id
		{
			get { return c_id.Value; }
			set { c_id.Value = value; }
		}
		/// <summary>
		/// 単勝テーブルのID.
		/// </summary>
		public ushort odds_single_no
		{
			get { return c_odds_single_no.Value; }
			set { c_odds_single_no.Value = value; }
		}
		/// <summary>
		/// 連勝テーブルのID.
		/// </summary>
		public ushort odds_chain_no
		{
			get { return c_odds_chain_no.Value; }
			set { c_odds_chain_no.Value = value; }
		}
		/// <summary>
		/// かめレース抽選テーブルのID.
		/// </summary>
		public uint lot_tbl_id
		{
			get { return c_lot_tbl_id.Value; }
			set { c_lot_tbl_id.Value = value; }
		}
		/// <summary>
		/// 亀さんの状態を取得.
		/// </summary>
		public Status GetTurtleStatus( int _idx )
		{
			// Out-of-range indexes give None instead of reading a digit that belongs to no turtle.
			if( _idx < 0 || _idx >= GDSTurtleRace.TurtleNum ){
				return Status.None;
			}
			// Reads one decimal digit of id, with turtle 0 as the leftmost of five, the reverse of
			// CreateOrderID; e.g. id 12321 and _idx 1 give 12321 / 1000 = 12, and 12 % 10 = 2,
			// which is Bad.
			return (Status)((id / (int)Mathf.Pow( 10.0f, ( GDSTurtleRace.TurtleNum - 1 ) - _idx ) % 10) );
		}
	}

	/// <summary>
	/// オッズ.
	/// </summary>
	public class Odds
	{
		private Crypt.cushort c_no = new Crypt.cushort( 0 );
		/// <summary>
		/// Sized to MutchNum, matching the 20 rates ODDS_INFO reads after the number.
		/// </summary>
		private Crypt.cArray< Crypt.cfloat, float > c_rates = new Crypt.cArray<Crypt.cfloat, float>( MutchNum );

		/// <summary>
		/// No.
		/// </summary>
		public ushort no
		{
			get { return c_no.Value; }
			set { c_no.Value = value; }
		}
		/// <summary>
		/// レートリスト.
		/// </summary>
		public Crypt.cArray< Crypt.cfloat, float > rates
		{
			get { return c_rates; }
		}
		/// <summary>
		/// 種類.
		/// </summary>
		public OddsType type
		{
			// Numbers of 100 and up count as chain odds and lower ones as single odds, e.g. 105 is
			// Chain and 5 is Single.
			get { return no / 100 > 0 ? OddsType.Chain : OddsType.Single; }
		}
	}

	/// <summary>
	/// くじ.
	/// </summary>
	public class Lot
	{
		private Crypt.cuint c_id = new Crypt.cuint( 0 );
		/// <summary>
		/// Lot rates are stored as fractions, because LOT_INFO divides the script values by 100.
		/// </summary>
		private Crypt.cArray< Crypt.cfloat, float > c_rates = new Crypt.cArray<Crypt.cfloat, float>( MutchNum );

		/// <summary>
		/// ID.
		/// </summary>
		public uint id
		{
			get { return c_id.Value; }
			set { c_id.Value = value; }
		}
		/// <summary>
		/// レートリスト.
		/// </summary>
		public Crypt.cArray< Crypt.cfloat, float > rates
		{
			get { return c_rates; }
		}
	}

	/// <summary>
	/// かめの数.
	/// </summary>
	public const int TurtleNum = 5;
	/// <summary>
	/// オッズ・くじのマッチ数.
	/// </summary>
	public const int MutchNum = 20;
	/// <summary>
	/// 単勝オッズのパターン数.
	/// </summary>
	public const int OddsSingleNum = 5;
	/// <summary>
	/// 連勝オッズのパターン数.
	/// </summary>
	public const int OddsChainNum = 25;
	/// <summary>
	/// 単勝オッズの開始インデックス.
	/// </summary>
	public const int OddsSingleBeginIdx = 0;
	/// <summary>
	/// 連勝オッズの開始インデックス.
	/// </summary>
	public const int OddsChainBeginIdx = 5;
	/// <summary>
	/// 単勝自身へのオッズの開始インデックス.
	/// </summary>
	public static readonly int[] OddsRateBeginIdx = new int[]{ 0, 4, 8, 12, 16 };
	/// <summary>
	/// くじのレートの開始インデックス.
	/// </summary>
	public static readonly int[] LotRateBeginIdx = new int[]{ 0, 4, 8, 12, 16 };

	/// <summary>
	/// Each collection is filled by its _INFO handler under the key that the Search methods below
	/// look up.
	/// </summary>
	private Collection< Turtle > m_TurtleList = new Collection<Turtle>();
	private Collection< Order > m_OrderList = new Collection<Order>();
	private Collection< Odds > m_OddsList = new Collection<Odds>();
	private Collection< Lot > m_LotList = new Collection<Lot>();

	/// <summary>
	/// Set from outside through CurrentOrder; Clear drops it along with the lists it came from.
	/// </summary>
	private Order m_CurrentOrder = null;

	/// <summary>
	/// 亀リスト.
	/// </summary>
	public Turtle[] TurtleList
	{
		get { return m_TurtleList.Array; }
	}
	/// <summary>
	/// 注文リスト.
	/// </summary>
	public Order[] OrderList
	{
		get { return m_OrderList.Array; }
	}
	/// <summary>
	/// オッズリスト.
	/// </summary>
	public Odds[] OddsList
	{
		get { return m_OddsList.Array; }
	}
	/// <summary>
	/// くじリスト.
	/// </summary>
	public Lot[] LotList
	{
		get { return m_LotList.Array; }
	}
	/// <summary>
	/// 現在の注文.
	/// </summary>
	public Order CurrentOrder
	{
		get { return m_CurrentOrder; }
		set { m_CurrentOrder = value; }
	}

	/// <summary>
	/// スクリプト読み込み用タグリスト.
	/// </summary>
	private static readonly ScriptInterpreter.Tag[] sm_tag =
	{
		new ScriptInterpreter.Tag( TURTLE_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( TURTLE_INFO ),
		new ScriptInterpreter.Tag( ORDER_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( ORDER_INFO ),
		new ScriptInterpreter.Tag( ODDS_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( ODDS_INFO ),
		new ScriptInterpreter.Tag( LOT_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( LOT_INFO ),
	};

	/// <summary>
	/// 単純オッズのインデックスを連勝オッズのインデックスに変換します.
	/// </summary>
	public static bool GetIdxToChain( int _idx, out int _1st, out int _2nd )
	{
		// Both outputs stay 0 when the index is not found.
		_1st = 0;
		_2nd = 0;

		// Walks ordered pairs of distinct turtles in row order, counting only pairs where i
		// differs from j, which gives 5 × 4 = 20 slots; e.g. _idx 3 gives (1,5) and _idx 4 gives
		// (2,1).
		int get_idx = 0;
		for( int i = 0; i < GDSTurtleRace.TurtleNum; i++ ){
			for( int j = 0; j < GDSTurtleRace.TurtleNum; j++ ){
				if( i == j ){
					continue;
				}
				if( get_idx == _idx ){
					// The outputs are one-based turtle numbers.
					_1st = i + 1;
					_2nd = j + 1;
					return true;
				}
				get_idx++;
			}
		}
		// Negative indexes or indexes of 20 and up match no pair and return false.
		return false;
	}

	/// <summary>
	/// 注文ＩＤを作成.
	/// </summary>
	public static uint CreateOrderID( Status _status1, Status _status2, Status _status3, Status _status4, Status _status5 )
	{
		// Packs five status values as decimal digits, first turtle highest; e.g. Good, Bad,
		// Normal, Bad, Good gives 12321.
		uint ret = 0;

		ret += (uint)_status1 * 10000;
		ret += (uint)_status2 * 1000;
		ret += (uint)_status3 * 100;
		ret += (uint)_status4 * 10;
		ret += (uint)_status5 * 1;

		return ret;
	}

	/// <summary>
	/// 亀を検索.
	/// </summary>
	public Turtle SearchTurtle( uint _id )
	{
		// The uint id is cast to int to match the key used when the turtle was added.
		return m_TurtleList.Search( (int)_id );
	}
	/// <summary>
	/// 注文を検索.
	/// </summary>
	public Order SearchOrder( uint _id )
	{
		return m_OrderList.Search( (int)_id );
	}

	/// <summary>
	/// 最もいいオッズを取得します.
	/// </summary>
	public bool GetTopOdds( Order _order, OddsType _type, out int _idx, out float _rate )
	{
		// Starts at -1 and 0 so only a rate above zero is taken.
		_idx = -1;
		_rate = 0.0f;

		ushort no;
		if( _type == OddsType.Single ){
			no = _order.odds_single_no;
		}else{
			no = _order.odds_chain_no;
		}

		Odds odds = SearchOdds( no );
		if( odds == null ){
			// False only when the order's odds number has no table; a table whose rates are all
			// zero or less still returns true, with _idx -1.
			return false;
		}

		for( int i = 0; i < odds.rates.Length; i++ ){
			float rate = (float)odds.rates[i];
			// The strict comparison keeps the first index when several rates tie for the top.
			if( rate > _rate ){
				_rate = rate;
				_idx = i;
			}
		}
		return true;
	}
	/// <summary>
	/// オッズレート取得.
	/// </summary>
	public float GetOddsRate( Order _order, OddsType _type, uint _1st, uint _2nd = 0 )
	{
		if( _type == OddsType.Single ){
			Odds odds = SearchOdds( _order.odds_single_no );
			if( odds != null ){
				// Reads the start of each row of four, so single odds are stored at the slots 0, 4,
				// 8, 12, 16.
				return odds.rates[ _1st * ( TurtleNum - 1 ) ];
			}
		}else{
			Odds odds = SearchOdds( _order.odds_chain_no );
			if( odds != null ){
				// Row of four per first turtle; the second index drops by one when above the first
				// because a turtle cannot follow itself, e.g. _1st=1,_2nd=3 reads rates[6].
				return odds.rates[ _1st * ( TurtleNum - 1 ) + ( _2nd > _1st ? _2nd-1 : _2nd ) ];
			}
		}
		return 0.0f;
	}

	/// <summary>
	/// オッズＮｏを指定して検索.
	/// </summary>
	public Odds SearchOdds( ushort _no )
	{
		// Odds are keyed by their no, not by a separate id.
		return m_OddsList.Search( (int)_no );
	}
	/// <summary>
	/// オッズリストを取得.
	/// </summary>
	public Odds[] CollectOddsList( OddsType _type )
	{
		List< Odds > result = new List<Odds>();
		// Keeps the order of the stored array; an empty array comes back when no odds match.
		foreach( var odds in m_OddsList.Array ){
			if( odds.type != _type ){
				continue;
			}
			result.Add( odds );
		}
		return result.ToArray();
	}

	/// <summary>
	/// くじを検索.
	/// </summary>
	public Lot SearchLot( uint _id )
	{
		return m_LotList.Search( (int)_id );
	}


	public override void Build( Byte[] _asset_bytes )
	{
		// Clearing first means a second Build replaces the data rather than adding to it.
		Clear();

		ScriptInterpreter.Parse( _asset_bytes, this, sm_tag );
	}

	public override void Clear()
	{
		m_TurtleList.Clear();
		m_OrderList.Clear();
		m_OddsList.Clear();
		m_LotList.Clear();
		// Reset as well, so no order from the previous data stays selected.
		m_CurrentOrder = null;
	}

	private static ScriptInterpreter.Result TURTLE_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		// Each _LIST_BEG handler passes its first argument, the entry count, to Setup on its
		// collection.
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		gds.m_TurtleList.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result TURTLE_INFO( object _param, ScriptArg[] _args )
	{
		// Needs id, name text id, model id, level and personality text id, in that order.
		if( _args.Length < 5 ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		Turtle turtle = new Turtle();
		turtle.id        = (uint)   _args[0].IntValue;
		turtle.name_id   =          _args[1].StringValue;
		turtle.model_id  =          _args[2].StringValue;
		// The cast to ushort keeps only the low 16 bits of a larger script value.
		turtle.lv        = (ushort) _args[3].IntValue;
		turtle.pers_id   =          _args[4].StringValue;
		gds.m_TurtleList.Add( (int)turtle.id, turtle );
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result ORDER_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		gds.m_OrderList.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result ORDER_INFO( object _param, ScriptArg[] _args )
	{
		// Needs the order id, the single and chain odds numbers and the lot table id.
		if( _args.Length < 4 ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		Order order = new Order();
		order.id              = (uint)   _args[0].IntValue;
		order.odds_single_no  = (ushort) _args[1].IntValue;
		order.odds_chain_no   = (ushort) _args[2].IntValue;
		order.lot_tbl_id      = (uint)   _args[3].IntValue;
		gds.m_OrderList.Add( (int)order.id, order );
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result ODDS_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		gds.m_OddsList.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result ODDS_INFO( object _param, ScriptArg[] _args )
	{
		// One odds number plus MutchNum (20) rates, so 21 arguments.
		if( _args.Length < 21 ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		Odds odds = new Odds();
		odds.no        = (ushort)_args[0].IntValue;
		for( int i = 0; i < MutchNum; i++ ){
			odds.rates[i] = _args[i+1].FloatValue;
		}
		// Keyed by no, the value SearchOdds and the order's odds numbers refer to.
		gds.m_OddsList.Add( odds.no, odds );
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result LOT_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		gds.m_LotList.Setup( _args[0].IntValue );
		return ScriptInterpreter.Result.Success;
	}
	private static ScriptInterpreter.Result LOT_INFO( object _param, ScriptArg[] _args )
	{
		// One lot id plus MutchNum (20) rates, as for odds.
		if( _args.Length < 21 ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSTurtleRace gds = (GDSTurtleRace)_param;
		Lot lot = new Lot();
		lot.id = (uint)_args[0].IntValue;
		for( int i = 0; i < MutchNum; i++ ){
			// Script values are percentages, e.g. 25 is stored as 0.25.
			lot.rates[i] = _args[i+1].FloatValue / 100.0f;
		}
		gds.m_LotList.Add( (int)lot.id, lot );
		return ScriptInterpreter.Result.Success;
	}
}
