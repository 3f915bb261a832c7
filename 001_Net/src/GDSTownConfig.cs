/*
 * Loads the per-map table of town spots from a parsed asset and answers lookups over it. Build
 * clears all state, then ScriptInterpreter.Parse calls the static tag handlers in file order. A
 * list header sizes the town collection, each TOWN_INFO adds a Town and makes it current in
 * m_TmpLastTown, and the following spot header and spot rows fill that town's array through the
 * shared counter m_TmpSpotCnt. Spot rows therefore attach to whichever town came last, and the
 * pointer and counter are reset once parsing ends. Lookups go by map id, by spot type or by spot
 * id.
 */
using UnityEngine;

//! 街上の施設設定
public class GDSTownConfig : GDSBase
{
	/// <summary>
	/// SPOTタイプ.
	/// </summary>
	public enum SPOT_TYPE {
		/// <summary>
		/// Values run from NONE = -1, with CASTLE at 0 and later members counting up, so TURTLE is
		/// 5 and PRESENT is 9, the range the INSTITUTION bounds below cover.
		/// </summary>
		NONE	= -1,		// 無効値
		CASTLE	= 0,		// 城
		FRIEND,				// 友達	
		QUEST,				// クエスト
		HOTEL,				// ホテル(休憩施設)
		BAZAAR,				// バザー
		TURTLE,				// カメレース
		MUSHROOM,			// グルタン
		AUCTION,			// アイテムオークション
		RARE_METAL,			// レアメタル
		PRESENT,			// プレゼント
		DUEL,				// 吉田城(デュエル)
		CASINO,				// カジノ
		FORTUNE,			// 占い
		PRINCESS,			// プリンセス
		JOB,				// 職場(ジョブインスティチュート)
		PREV_LIFE,			// 前世の記憶(パストライフ)
		MY_HOME,			// マイホーム
		GUILD,				// ギルド
		LOT,				// コネ宝くじ
		MANSION,			// バトルマンション.
		STUDIO,				// スタジオ.

		// 街の中の場所 (呼び出し側の名前).
		TOWN, CASTLE_INSIDE, CASTLE_EVENT, CHURCH, GUIDE, ITEM_SHOP, WEAPON_SHOP, ARMOR_SHOP, ACCESSORY_SHOP,
		INN, POST_OFFICE, DECIDE, CENTER, MAIN, DORM, BAR_SP, BAR_REVIVAL, VISIT, TRADE, SQUARE, REVIVAL,
		EXCHANGE_SHOP, ACH_TITLE, RANKING, GALLERY, TRIBUTE, TRIBUTE_EV, ORACLE, MOCO, TRANSFER, FESTA,
		COMMU_CENTER, HIVE, LOTTERY_ROULETTE, Dungeon,

		/// <summary>
		/// MAX takes the value after Dungeon; the aliases and bounds below have explicit values and
		/// do not shift it.
		/// </summary>
		MAX,

		// 呼び出し側の別名.
		NULL = NONE, PLAZA = QUEST, POST = FRIEND, UTAGEBAR = FRIEND, HEAL = HOTEL, SHOP = BAZAAR,
		TURTLE_RACE = TURTLE, FORTUNE_TELLING = FORTUNE, LOT_LOADER = LOT, KAGEMAIMAI = TURTLE,

		// 施設の定義(0オリジン).
		INSTITUTION_BGN = 5,	// 施設開始.
		INSTITUTION_END	= 9,	// 施設終了.
		/// <summary>
		/// Evaluates to 9 - 5 + 1 = 5 institutions.
		/// </summary>
		INSTITUTION_NUM	= (INSTITUTION_END - INSTITUTION_BGN + 1),	// 施設の数.
	};

	public static bool IsInstituteSpot( SPOT_TYPE _spot )
	{
		// True for 5 through 9 inclusive, TURTLE to PRESENT; NONE and every town-location member
		// fall outside.
		return ((int)SPOT_TYPE.INSTITUTION_BGN <= (int)_spot) && ((int)_spot <= (int)SPOT_TYPE.INSTITUTION_END);
	}

	// SPOT定義.
	public class Spot
	{
		public SPOT_TYPE type	   = SPOT_TYPE.NONE;
		public uint map_id;
		public int type_sub;			// クエストでは使用していない(-1で初期化される)
		public string sprite_name  = string.Empty;

		// SPOT配置用の座標.
		public Vector2			pos = Vector2.zero;
		// 副施設かどうかのフラグ.
		public bool				sub_spot = false;
	}
	
	// MAP毎の施設リスト
	public class Town
	{
		public uint map_id;
		public Spot[] spot_array;
		public int page_num = 1;

		public int key {
			get{ return (int)map_id; }
		}
	
		public bool SetupSpot( int _num, ref int _cnt )
		{
			spot_array = new Spot[_num];
			// Resets the caller's shared counter so the next AddSpot writes slot 0; the new array
			// starts with every entry null.
			_cnt = 0;
			return true;
		}

		public bool AddSpot( Spot _spot, ref int _cnt )
		{
			// Refuses when no array was allocated or every declared slot is filled, so rows beyond
			// the declared count are dropped.
			if( spot_array == null ||
				_cnt >= spot_array.Length ) {
				return false;
			}

			spot_array[ _cnt++ ] = _spot;
			return true;
		}	

		public Spot GetSpot( int _idx )
		{
			if( spot_array == null ||
				_idx >= spot_array.Length ) {
				return null;
			}
			return spot_array[ _idx ];
		}

		public Spot SearchSpot( SPOT_TYPE _type )
		{
			// Finds nothing if SetupSpot was never called, since spot_array is then null; returns
			// the first match only.
			if( spot_array == null ) {
				return null;
			}
			foreach( Spot tmp_spot in spot_array ) {
				if( tmp_spot.type == _type ) {
					return tmp_spot;
				}
			}
			return null;
		}

		public Spot SearchSpot( uint _spot_id )
		{
			if( spot_array == null ) {
				return null;
			}
			foreach( Spot tmp_spot in spot_array ) {
				if( tmp_spot.map_id == _spot_id ) {
					return tmp_spot;
				}
			}
			return null;
		}

		public int GetSpotIdx( SPOT_TYPE _type )
		{
			// A match at index 0 and no match both return 0.
			int ret_idx = 0;

			// 見付からない場合は一番最初のページ
			int i_max = SpotCnt;
			for( int i = 0; i < i_max; ++i ) {
				Spot tmp_spot = spot_array[ i ];
				if( tmp_spot.type == _type ) {
					ret_idx = i;
					break;
				}
			}

			return ret_idx;
		}


		public int SpotCnt {
			// This is the capacity declared in SetupSpot, not the number of spots actually added.
			get{ return (spot_array != null)? spot_array.Length : 0; }
		}
	}

	Town m_TmpLastTown      = null;
	int m_TmpSpotCnt;
	Collection<Town> m_TownList	= new Collection<Town>();

	public Town[] TownList {
		get{ return m_TownList.Array; }
	}

	// シート名から.
	public Town SearchTown( uint _map_id )
	{
		return m_TownList.Search( (int)_map_id );
	}
	// 施設のIDから.
	public Town SearchTownFromSpot( uint _spot_id )
	{
		// Linear scan over every town and its spots; returns the first town holding a spot whose
		// map_id equals the id.
		foreach( Town tmp_town in m_TownList.Array ) {
			if( tmp_town.spot_array != null ) {
				foreach( Spot tmp_spot in tmp_town.spot_array ) {
					if( tmp_spot.map_id == _spot_id ) {
						return tmp_town;
					}
				}
			}
		}
		return null;
	}

	static readonly ScriptInterpreter.Tag[] s_tag = {
		new ScriptInterpreter.Tag( TOWN_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( TOWN_INFO ),
		new ScriptInterpreter.Tag( "TOWN_INFO_LIST_END", _DUMMY_FUNC ),
		new ScriptInterpreter.Tag( TOWN_INFO_SPOT_LIST_BEG ),
		new ScriptInterpreter.Tag( TOWN_INFO_SPOT ),
		new ScriptInterpreter.Tag( "TOWN_INFO_SPOT_LIST_END", _DUMMY_FUNC ),
	};
	
	public override void Build( byte[] _asset_bytes )
	{
		// Clearing first keeps a rebuild from adding to towns left over from an earlier asset.
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		// Drops the last-town pointer and counter so no build state outlives parsing.
		ClearBuildTemp();
	}

	public override void Clear()
	{
		m_TownList.Clear();
		ClearBuildTemp();
	}

	void ClearBuildTemp()
	{
		m_TmpLastTown = null;
		m_TmpSpotCnt = 0;
	}

	static ScriptInterpreter.Result TOWN_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		// 要素数取得
		int count = _args[ 0 ].IntValue;
		// A zero or negative count leaves the collection unsized.
		if( count > 0 ) {
			GDSTownConfig gds = (GDSTownConfig)_param;
			gds.m_TownList.Setup( count );
		}

		return ScriptInterpreter.Result.Success;
	}

	static ScriptInterpreter.Result TOWN_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		// データ構築
		Town info = new Town();
		info.map_id = (uint)_args[ 0 ].IntValue;

		// テーブルに追加
		GDSTownConfig gds = (GDSTownConfig)_param;
		gds.m_TownList.Add( info.key, info );
		// Remembered so the spot header and rows that follow land in this town.
		gds.m_TmpLastTown = info;

		return ScriptInterpreter.Result.Success;
	}

	static ScriptInterpreter.Result TOWN_INFO_SPOT_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		// 要素数取得
		int count = _args[ 0 ].IntValue;
		if( count > 0 ) {
			GDSTownConfig gds = (GDSTownConfig)_param;
			if (gds.m_TmpLastTown != null)
			{
				// If the count is zero or no town came before, that town's array stays null and
				// AddSpot refuses its spot rows.
				gds.m_TmpLastTown.SetupSpot( count, ref gds.m_TmpSpotCnt );
			}
		}

		return ScriptInterpreter.Result.Success;
	}

	static ScriptInterpreter.Result TOWN_INFO_SPOT( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 8 ) {
			return ScriptInterpreter.Result.Failure;
		}

		GDSTownConfig gds = (GDSTownConfig)_param;
		if (gds.m_TmpLastTown != null)
		{
			// データ構築.
			Spot info   = new Spot();
			info.map_id = (uint)_args[ 0 ].IntValue;
			info.type   = (SPOT_TYPE)_args[ 1 ].IntValue;
			info.type_sub     = _args[ 2 ].IntValue;
			info.sprite_name  = _args[ 3 ].StringValue;

			int pos_page_no = _args[ 4 ].IntValue;

			// ページ数が１×画面サイズの場合は、そのまま。
			// X方向だけページの場合は、座標を補正。
			info.pos.x = (float)_args[ 5 ].FloatValue + ((Common.UI.ScreenSize.x) * (pos_page_no - 1));
			// The sheet's y value is stored negated.
			info.pos.y = -(float)_args[ 6 ].FloatValue;
			info.sub_spot  = _args[ 7].BoolValue;

			// データ追加.
			gds.m_TmpLastTown.AddSpot( info, ref gds.m_TmpSpotCnt );
			
			// ページ数の更新.
			if (gds.m_TmpLastTown.page_num < pos_page_no) {
				// page_num ends as the highest page any of the town's spots uses, and stays 1 if
				// none goes past page 1.
				gds.m_TmpLastTown.page_num = pos_page_no;
			}
		}
		
		return ScriptInterpreter.Result.Success;
	}
}
