/*
 * Holds dungeon route entrances, each with an id and a list of 2D positions, read from a tagged
 * script asset. Build clears the data, then ScriptInterpreter walks s_tag. An entrance-list tag
 * sizes the entrance array, each entrance tag appends one Entrance and remembers it, and the
 * position tags that follow size and fill that remembered entrance's positions. Fixed-size arrays
 * are filled through counters passed by ref, and the counters and the remembered entrance are
 * reset after parsing. GetLockItemID maps a rank lock type to the item id that unlocks it.
 */
using UnityEngine;

/**
 * ダンジョンコモンデータ
 */
public class GDSDungeonCommon : GDSBase
{
	//===============================================================
	/** 経路種別 */
	public enum ROUTE_TYPE
	{
		UNKNOWN = -1,

		ALL = 0 ,
		NORMAL ,		// 通常
		GOLD ,			// 金
		BOSS ,			// ボス
	}

	/** 階層種別 */
	public enum FLOOR_TYPE
	{
		UNKNOWN = -1,

		ALL = 0 ,
		ZAKO ,				// 雑魚
		BOSS ,				// ボス
	}

	/** 段位ロック種別 (lock_type は byte なので NONE は設定されない) */
	public enum RANK_LOCK_TYPE
	{
		NONE = -1,			// 通常段位

		BLUE = 0 ,			// 青帯 (前の段位のクリアで解放、アイテムなし)
		RED ,				// 赤帯
		WHITE ,				// 白帯
		BLACK ,				// 黒帯
		BARRIER ,			// バリア装備者
		MAX ,

		FROM_FRONT_RANK = BLUE,
		FRAME = MAX,		// 段位でないロック (枠)
	}

	public const uint LOCK_ITEM_NAME_BASE = 61600001;

	/** 解放に必要なアイテムID (青帯はアイテムなしで 0) */
	public static uint GetLockItemID( RANK_LOCK_TYPE _lock_type )
	{
		// Blue needs no item. Other types step up from the base by 10 per enum value; for example,
		// RED (1) gives 61600011 and BARRIER (4) gives 61600041.
		if ( _lock_type == RANK_LOCK_TYPE.BLUE ) { return 0; }
		return LOCK_ITEM_NAME_BASE + ((uint)_lock_type * 10);
	}
	//===============================================================
	/**
	 * 経路データ
	 */
	public class Entrance
	{
		public uint id;
		public Vector2[] pos_array = new Vector2[0];

		// 位置配列のセットアップ
		public bool SetupPos( int _num, ref int _cnt )
		{
			// Replaces any earlier positions and resets the caller's counter, which AddPos then
			// advances.
			pos_array = new Vector2[ _num ];
			_cnt = 0;
			return true;
		}
		// 位置の追加
		public bool AddPos( Vector2 _vec, ref int _cnt )
		{
			// 追加不可
			if( pos_array == null || _cnt >= pos_array.Length){
				return false;
			}

			// Writes at the counter, then advances it. Once the array is full, further positions
			// are dropped and false is returned.
			pos_array[ _cnt++ ] = _vec;

			return true;
		}
		public Vector2 GetPos( int _idx )
		{
			// 取得不可
			if( pos_array == null || _idx >= pos_array.Length){
				// An index at or past the end gives (0,0) instead of throwing.
				return Vector2.zero;
			}

			return pos_array[ _idx ];

		}
	}
	//===============================================================
	// 経路の入り口一覧
	//===============================================================
	private Entrance[] m_EntranceList;
	// 経路の入り口リストを取得
	public Entrance[] EntranceList{ get{ return m_EntranceList; } }
	// 経路の入り口リスト数を取得
	public int EntranceCnt{ get{ return m_EntranceList.Length; } }
	// 経路の入り口リストのセットアップ
	public bool SetupEntrance( int _num, ref int _cnt )
	{
		// Replaces the whole array. AddEntrance fills it until _cnt reaches _num.
		m_EntranceList = new Entrance[ _num ];
		_cnt = 0;

		return true;
	}
	// 経路の入り口の追加
	public bool AddEntrance( Entrance _info, ref int _cnt )
	{
		// 不正なので登録しない
		if( m_EntranceList == null || _cnt >= m_EntranceList.Length){
			// When the list was never sized or is already full, the entrance is not stored.
			return false;
		}
		
		m_EntranceList[ _cnt++ ] = _info;
		
		return true;
	}
	// 経路情報を取得
	public Entrance GetEntrance( int _idx )
	{
		// 不正なので取得しない
		if( m_EntranceList == null || _idx >= m_EntranceList.Length){
			return null;
		}

		return m_EntranceList[ _idx ];
	}
	// 経路の入り口の検索
	public Entrance SearchEntrance( uint _id )
	{
		if( m_EntranceList != null ){
			foreach( Entrance ele in m_EntranceList ){
				// A linear scan that returns the first entrance with a matching id.
				if( ele.id == _id ){
					return ele;
				}
			}
		}
		return null;
	}

	//
	// 処理メインタグテーブル
	//
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[] {
		 new ScriptInterpreter.Tag( DUNGEON_ROUTE_ENTRANCE_LIST_BEG )
		,new ScriptInterpreter.Tag( DUNGEON_ROUTE_ENTRANCE )
		,new ScriptInterpreter.Tag( "DUNGEON_ROUTE_ENTRANCE_LIST_END" , GDSBase._DUMMY_FUNC )

		,new ScriptInterpreter.Tag( DUNGEON_ROUTE_ENTRANCE_POS_LIST_BEG )
		,new ScriptInterpreter.Tag( DUNGEON_ROUTE_ENTRANCE_POS )
		,new ScriptInterpreter.Tag( "DUNGEON_ROUTE_ENTRANCE_POS_LIST_END" , GDSBase._DUMMY_FUNC )
	};

	//
	// 更新
	//
	public override void Build( byte[] _asset_bytes )
	{
		this.Clear();
	
		// The handlers share state through m_TmpLastEntrance and the two counters, which
		// ClearBuildTemp resets once parsing ends.
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
	
		// 作業用データをクリア
		this.ClearBuildTemp();
	}

	public override void Clear()
	{
		m_EntranceList = null;

		this.ClearBuildTemp();
	}

	private void ClearBuildTemp()
	{
		m_TmpLastEntrance = null;
		m_TmpEntranceCnt = 0;
		m_TmpPosCnt = 0;
	}

	//
	// 経路入口の数
	//
	private static ScriptInterpreter.Result DUNGEON_ROUTE_ENTRANCE_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;

		int num = _args[ 0 ].IntValue;
		// With a count of zero or less the array is not created, so AddEntrance rejects every
		// entrance that follows.
		if( num > 0 )
		{
			GDSDungeonCommon tbl = ( GDSDungeonCommon )_param;
			tbl.SetupEntrance( num , ref tbl.m_TmpEntranceCnt );
		}
		return ScriptInterpreter.Result.Success;
	}
	//
	// 経路入口
	//
	private static ScriptInterpreter.Result DUNGEON_ROUTE_ENTRANCE( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;

		Entrance info = new Entrance();
		info.id = (uint)_args[ 0 ].IntValue;

		GDSDungeonCommon tbl = ( GDSDungeonCommon )_param;
		// The entrance is remembered even when AddEntrance rejects it, so its position tags still
		// fill it.
		tbl.AddEntrance( info, ref tbl.m_TmpEntranceCnt );

		// 最後に登録した情報を保持
		tbl.m_TmpLastEntrance = info;

		return ScriptInterpreter.Result.Success;
	}
	//
	// 経路入口位置の数
	//
	private static ScriptInterpreter.Result DUNGEON_ROUTE_ENTRANCE_POS_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;

		int num = _args[ 0 ].IntValue;
		if( num > 0 )
		{
			GDSDungeonCommon tbl = ( GDSDungeonCommon )_param;
			if( tbl.m_TmpLastEntrance != null ){
				// The position count sizes the position array; the entrance id is left as read.
				tbl.m_TmpLastEntrance.SetupPos( num , ref tbl.m_TmpPosCnt );
			}
		}
		return ScriptInterpreter.Result.Success;
	}
	//
	// 経路入口位置
	//
	private static ScriptInterpreter.Result DUNGEON_ROUTE_ENTRANCE_POS( object _param, ScriptArg[] _args )
	{
		// A position with no earlier entrance tag is ignored, and the handler still returns
		// Success.
		if( _args.Length < 2 ) return ScriptInterpreter.Result.Failure;

		GDSDungeonCommon tbl = ( GDSDungeonCommon )_param;

		if( tbl.m_TmpLastEntrance != null ){
			Vector2 pos;
			pos.x = _args[ 0 ].FloatValue;
			// The y coordinate is stored negated.
			pos.y = -_args[ 1 ].FloatValue;

			tbl.m_TmpLastEntrance.AddPos( pos , ref tbl.m_TmpPosCnt );
		}

		return ScriptInterpreter.Result.Success;
	}

	//===============================================================
	// 作業用
	//===============================================================
	// 最後に登録した経路入口
	private Entrance m_TmpLastEntrance;
	// 経路入口のカウンタ
	private int m_TmpEntranceCnt;
	// 経路入口位置のカウンタ
	private int m_TmpPosCnt;
}
