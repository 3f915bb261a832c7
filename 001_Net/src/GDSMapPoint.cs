/*
 * Loads a navigation graph of points, lines and intermediate route positions from script asset
 * bytes and answers lookups on it. Build parses the bytes through ScriptInterpreter with tag
 * handlers that size and fill three tables, each keyed by the hash of an entry's name. It then
 * walks every line and replaces the stored end-point and route names with references found in the
 * point and route tables. After that, a line can map one of its ends to the other and list its
 * positions in walk order starting from either end. Line members that read m_route_points depend
 * on Build having run.
 */
using System;
using UnityEngine;

/// <summary>
/// マップ通行ポイントデータクラス
/// </summary>
public class GDSMapPoint : GDSBase
{
	/// <summary>
	/// 通行ポイント
	/// </summary>
	public class Point
	{
		/// <summary>
		/// String.GetHashCode of m_name. This is the key under which POINT_DATA adds the point to
		/// its table.
		/// </summary>
		public int m_name_hash;
		/// <summary>
		/// CRC32 of the same name, stored alongside the hash but not used as a table key.
		/// </summary>
		public uint m_name_crc;
		public string m_name = string.Empty;		// ID
		public Vector2 m_pos = Vector2.zero;		// 座標
	}

	/// <summary>
	/// 通行ライン
	/// </summary>
	public class Line
	{
		public int m_name_hash;
		public uint m_name_crc;
		/// <summary>
		/// Filled by Build from m_routes, in the same order.
		/// </summary>
		public Route[] m_route_points;
		private static readonly int FROM_IDX = 0;
		private static readonly int TO_IDX = 1;

		public string m_name = string.Empty;			// ID
		/// <summary>
		/// Two point names at FROM_IDX and TO_IDX. Build resolves each one into m_connect_points at
		/// the same index.
		/// </summary>
		public string[] m_connect = new string [2];		// 接続ポイント(通行ポイントデータクラスの名前で入る)
		/// <summary>
		/// Starts as an empty array, so a line with no route arguments resolves to zero route
		/// points.
		/// </summary>
		public string[] m_routes = new string[0];		// 誘導経路リスト情報(誘導経路データクラスの名前で入る)
		public Point[] m_connect_points = new Point[2];	// 接続ポイント実体情報
		
		public int PointNum {
			get {
				// Counts the two ends plus every route point; for example, three routes give 5.
				return m_connect_points.Length + m_route_points.Length;		// 自身の両端のポイントと経路の個数
			}
		}
		
		/// <summary>
		/// 指定したポイントに対する接続相手のポイントを取得します
		/// </summary>
		public Point GetConnectTarget(Point _from_point)
		{
			// Compares by reference. Given either end, it returns the other end; null or a point
			// that is neither end gives null.
			if( _from_point == null ) return null;
			
			if( m_connect_points[FROM_IDX] == _from_point) {
				return m_connect_points[TO_IDX];
			}
			else if( m_connect_points[TO_IDX] == _from_point) {
				return m_connect_points[FROM_IDX];
			}
			return null;
		}
		
		/// <summary>
		/// 指定したポイントから数えて、n番目の座標を返します
		/// </summary>
		public Vector2 GetPointIndex(Point _from_point, int _idx)
		{
			// Index 0 is the end the walk starts from. Any _from_point that is not the FROM end is
			// treated as the TO end in every branch below.
			if( _idx == 0 ) {
				if( _from_point == m_connect_points[FROM_IDX] ) {
					return m_connect_points[FROM_IDX].m_pos;
				}
				else {
					return m_connect_points[TO_IDX].m_pos;
				}
			}
			else if( _idx == m_route_points.Length + 1) {
				if( _from_point == m_connect_points[FROM_IDX] ) {
					return m_connect_points[TO_IDX].m_pos;
				}
				else {
					return m_connect_points[FROM_IDX].m_pos;
				}
			}
			else if(_idx > 0 && _idx <= m_route_points.Length) {
				if( _from_point == m_connect_points[FROM_IDX] ) {
					int _check_idx = _idx - 1;
					return m_route_points[_check_idx].m_pos;
				}
				else {
					// Walking from the TO end reverses the route order. With 3 routes, index 1
					// maps to route 2 and index 3 maps to route 0.
					int _check_idx = (m_route_points.Length - 1) - (_idx - 1);
					return m_route_points[_check_idx].m_pos;
				}
			}
			// A negative index or one above route count + 1 returns the zero vector.
			return Vector2.zero;	// エラー
		}
		
		/// 線長さ取得
		public float	Length
		{
			get
			{
				// Straight distance between the two ends only; route points in between are not
				// included.
				return Vector2.Distance( m_connect_points[FROM_IDX].m_pos, m_connect_points[TO_IDX].m_pos);
			}
		}
	}

	/// <summary>
	/// 誘導経路
	/// </summary>
	public class Route
	{
		public int m_name_hash;
		public uint m_name_crc;
		public string m_name = string.Empty;			// ID
		public Vector2 m_pos = Vector2.zero;		// 座標
	}
	
	// ポイントのリスト
	private Collection<Point> m_point_table = new Collection<Point>();
	public Collection<Point> Points
	{
		get {
			return m_point_table;
		}
	}
	
	
	// ラインのリスト
	private Collection<Line> m_line_table = new Collection<Line>();
	public Collection<Line> Lines
	{
		get {
			return m_line_table;
		}
	}

	// 経路のリスト
	private Collection<Route> m_route_table = new Collection<Route>();
	public Collection<Route> Routes
	{
		get {
			return m_route_table;
		}
	}
	
	/// <summary>
	/// スクリプト解釈
	/// </summary>
	private static readonly ScriptInterpreter.Tag[]
		sm_tag_table =
	{
		new ScriptInterpreter.Tag( POINT_NUM			) ,
		new ScriptInterpreter.Tag( POINT_DATA			) ,
		new ScriptInterpreter.Tag( LINE_NUM				) ,
		new ScriptInterpreter.Tag( LINE_DATA			) ,
		new ScriptInterpreter.Tag( ROUTE_NUM			) ,
		new ScriptInterpreter.Tag( ROUTE_DATA			) ,
	};
	
	/// <summary>
	/// ポイント取得
	/// </summary>
	public Point[]	PointList
	{
		get
		{
			return m_point_table.Array;
		}
	}

/// <summary>
	/// データサーチ。
	/// </summary>
	public Point SearchPoint(string _name)
	{
		return m_point_table.Search(_name); ;
	}

	/// <summary>
	/// データサーチ。
	/// </summary>
	public Point SearchPoint(int _name)
	{
		// Expects the key used when the point was added, which is the m_name_hash value.
		return m_point_table.Search(_name);;
	}
	
	/// ライン情報
	public Line[] LineList
	{
		get
		{
			return m_line_table.Array;
		}
	}
	
	/// <summary>
	/// データサーチ。
	/// </summary>
	public Line SearchLine(string _name)
	{
		return m_line_table.Search(_name);
	}

	/// <summary>
	/// データサーチ。
	/// </summary>
	public Line SearchLine(int _name)
	{
		return m_line_table.Search(_name);
	}
	
	/// 経路情報
	public Route[] RouteList
	{
		get
		{
			return m_route_table.Array;
		}
	}
	
	/// <summary>
	/// データサーチ。
	/// </summary>
	public Route SearchRoute(string _name)
	{
		return m_route_table.Search(_name);
	}
	
	/// <summary>
	/// データサーチ。
	/// </summary>
	public Route SearchRoute(int _name)
	{
		return m_route_table.Search(_name);
	}	
	
	/// <summary>
	/// 引数として指定したポイントそれぞれと繋がっているラインを検索します。
	/// </summary>
	public Line SearchLine(Point _point1, Point _point2)
	{
		// Linear scan over all lines that returns the first line whose ends are these two points.
		// Argument order does not matter, because GetConnectTarget accepts either end.
		if( _point1 == null ) return null;
		if( _point2 == null ) return null;
		
		Line[] _tmplines = m_line_table.Array;
		
		for(int i=0; i<_tmplines.Length; i++) {
			Point _tmppoint = _tmplines[i].GetConnectTarget( _point1 );
			
			if( _tmppoint == _point2 ) {
				return _tmplines[i];
			}
		}
		
		return null;
	}
	/// <summary>
	/// Lists the positions along the line joining two points in walk order from _from_point, with
	/// both ends included. Returns null when no line connects the two points.
	/// </summary>
	private Vector2[] GetPointListFromLine(Point _from_point, Point _to_point)
	{
		// 途中の通行ラインを検索
		Line _check_line = SearchLine( _from_point, _to_point);
		if( _check_line == null) {
			return null;
		}
		
		// 指定ライン上、両端含めたポイントリストを返します
		Vector2[] _result = new Vector2[ _check_line.PointNum ];
		if( _result == null ) {
			return null;
		}
		
		for(int i = 0; i < _check_line.PointNum; i++) {
			// For a line with 2 routes walked from its FROM end, this yields the FROM end, route
			// 0, route 1, then the TO end.
			_result[i] = _check_line.GetPointIndex( _from_point, i );
		}
		
		return _result;
	}
	
	/// ビルド
	public override void Build(byte[] _asset_bytes)
	{
		// All three tables are cleared before parsing so a rebuild starts from empty tables.
		m_point_table.Clear();
		m_line_table.Clear();
		m_route_table.Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, sm_tag_table);
		
		// Line(通行可能ライン)のポイントデータの接続
		Line[]	_lines = m_line_table.Array;
		// Names are resolved only after parsing finishes, so a line may reference points and
		// routes declared later in the asset.
		foreach( Line _line in _lines)
		{
			for( int i = 0; i < _line.m_connect.Length; i++)
			{
				// データのルックアップテーブルへの参照を接続
				_line.m_connect_points[i] = m_point_table.Search(_line.m_connect[i]);
			}
			
			// Sized to m_routes so that PointNum and GetPointIndex see one slot per route name.
			_line.m_route_points = new Route[ _line.m_routes.Length ];
			if( _line.m_route_points != null ) {
				for( int i = 0; i < _line.m_routes.Length; i++) {
					_line.m_route_points[i] = m_route_table.Search(_line.m_routes[i]);
				}
			}
		}
	}
	
	/// 破棄
	public override void Clear()
	{
		m_point_table.Clear();
		m_line_table.Clear();
		m_route_table.Clear();
	}
	
	/// ポイント数指定
	private static ScriptInterpreter.Result POINT_NUM(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// パラメータ取得
		GDSMapPoint gds = (GDSMapPoint)_param;
		gds.m_point_table.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	/// ポイント情報
	private static ScriptInterpreter.Result POINT_DATA(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 3)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// パラメータ取得
		GDSMapPoint gds = (GDSMapPoint)_param;
		Point point = new Point();

		// データ情報アドレス取得
		point.m_name = _args[0].StringValue;
		// The table key is the name's hash, so callers of the int Search overloads must pass this
		// value.
		point.m_name_hash = point.m_name.GetHashCode();
		point.m_name_crc = CRC.CRC32 (_args[0].StringValue);		
		point.m_pos.x = _args[1].FloatValue;
		point.m_pos.y = _args[2].FloatValue;
		
		// リストに登録
		gds.m_point_table.Add( point.m_name_hash, point );

		return ScriptInterpreter.Result.Success;
	}

	/// ここからライン
	/// ライン数指定
	private static ScriptInterpreter.Result LINE_NUM(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// パラメータ取得
		GDSMapPoint gds = (GDSMapPoint)_param;
		gds.m_line_table.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	/// ライン情報
	private static ScriptInterpreter.Result LINE_DATA(object _param, ScriptArg[] _args)
	{
		// Requires the line name and both end-point names; any further arguments are route names.
		if (_args.Length < 3)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		// パラメータ取得
		GDSMapPoint gds = (GDSMapPoint)_param;
		Line line = new Line();

		// データ情報アドレス取得
		line.m_name = _args[0].StringValue;
		line.m_name_hash = line.m_name.GetHashCode();
		line.m_name_crc = CRC.CRC32 (_args[0].StringValue);		
		line.m_connect = new string [] {_args[1].StringValue, _args[2].StringValue};
		
		if( _args.Length > 3 )
		{
			// For example, 6 arguments give 3 route names, read from indexes 3 to 5.
			int	_nums = _args.Length - 3;
			line.m_routes = new string[ _nums ];
			for(int i = 0; i < _nums; i++)
			{
				line.m_routes[i] = _args[ i + 3 ].StringValue;
			}
		}
		
		// リストに登録
		gds.m_line_table.Add( line.m_name_hash, line );

		return ScriptInterpreter.Result.Success;
	}
	
	
	/// ここから経路
	/// 経路数指定
	private static ScriptInterpreter.Result ROUTE_NUM(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// パラメータ取得
		GDSMapPoint gds = (GDSMapPoint)_param;
		gds.m_route_table.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	/// 経路情報
	private static ScriptInterpreter.Result ROUTE_DATA(object _param, ScriptArg[] _args)
	{
		// Requires name, x and y, in that order.
		if (_args.Length < 3)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// パラメータ取得
		GDSMapPoint gds = (GDSMapPoint)_param;
		Route route = new Route();

		// データ情報アドレス取得
		route.m_name = _args[0].StringValue;
		route.m_name_hash = route.m_name.GetHashCode();
		route.m_name_crc = CRC.CRC32 (_args[0].StringValue);		
		route.m_pos.x= _args[1].FloatValue;
		route.m_pos.y = _args[2].FloatValue;
		
		// リストに登録
		gds.m_route_table.Add( route.m_name_hash, route );

		return ScriptInterpreter.Result.Success;
	}	
}
