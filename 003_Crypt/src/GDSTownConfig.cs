/*
 * Loads towns and the spots placed on each town's map from script asset bytes. Parse handles tags
 * in file order: the list tag sizes the town collection, and each town tag adds a town and makes
 * it the current one in m_TmpLastTown. A spot-list tag allocates that town's spot array and resets
 * the shared counter m_TmpSpotCnt, and each spot tag then appends to the current town, so spots
 * belong to the most recent town tag. Spot x positions are shifted one screen width per page, and
 * a town's page_num grows to the highest page its spots use. Lookups find towns by map id or by a
 * spot id, and spots by type or id.
 */
using UnityEngine;

public class GDSTownConfig : GDSBase
{
	///-------------------------------------------
	/**
	*	スポットの種別
	*/
	public enum SPOT_TYPE {
		/// <summary>
		/// Default type of a new Spot until the spot tag sets one.
		/// </summary>
		NONE = -1,
			
		CASTLE = 0,
		FRIEND,
		QUEST,
		HOTEL,
		BAZAAR,

		TURTLE,		//研究所（陸ガメ）
		MUSHROOM,	//研究所（キノコ）
		AUCTION,	//研究所（オークション）
		RARE_METAL,	//研究所（レアメタル）

		PRESENT,	//プレゼントBOX
		DUEL,		//闘技場
		CASINO,		//カジノ
		FORTUNE,	//うらないやさん
		PRINCESS,	//おひめさま
		JOB,		//しょくぎょう
		PREV_LIFE,	//前世キャラ
		MY_HOME,	//私の家
		GUILD,		//ギルド
		LOT,		//区画
		MANSION,	//屋敷

		MAX,
		
		/// <summary>
		/// TURTLE is 5 and PRESENT is 9, so the range covers 5 to 9 inclusive and INSTITUTION_NUM
		/// is 9 - 5 + 1 = 5.
		/// </summary>
		INSTITUTION_BGN = TURTLE,	//研究所の開始
		INSTITUTION_END = PRESENT,	//研究所の終了
		INSTITUTION_NUM = INSTITUTION_END - INSTITUTION_BGN + 1
	}

	public static bool IsInstituteSpot( SPOT_TYPE _spot )
	{
		// Inclusive at both ends, so PRESENT (9) counts as inside the range.
		return (int)SPOT_TYPE.INSTITUTION_BGN <= (int)_spot && (int)_spot <= (int)SPOT_TYPE.INSTITUTION_END;
	}

	public class Spot
	{
		public uint			map_id;
		public SPOT_TYPE	type    = SPOT_TYPE.NONE;
		public byte			type_sub;
		public bool			sub_spot;
		public string		sprite_name		= string.Empty;
		public Vector2		pos	     = Vector2.zero;
	}

	public class Town
	{
		public uint		map_id;
		public int		page_num   = 1;
		public Spot[]	spot_array;

		public int key
		{
			get{ return (int)map_id; }
		}

		/// <summary>
		/// Replaces any existing array and resets the caller's counter through ref; it always
		/// returns true.
		/// </summary>
		public bool SetupSpot( int _num, ref int _cnt )
		{
			this.spot_array = new Spot[ _num];
			_cnt = 0;
			return true;
		}

		public bool AddSpot( Spot _spot, ref int _cnt )
		{
			// Spots arriving before SetupSpot or after the array is full are not stored;
			// TOWN_INFO_SPOT does not check this result.
			if( spot_array == null || _cnt >= spot_array.Length ){
				return false;
			}
			this.spot_array[ _cnt ++ ] = _spot;
			return true;
		}

		public Spot GetSpot(int _idx)
		{
			if (spot_array == null || _idx >= spot_array.Length)
			{
				return null;
			}
			return spot_array[_idx];
		}

		public Spot SearchSpot( SPOT_TYPE _type )
		{
			// A town with no spot list has a null spot_array and finds nothing.
			if( this.spot_array == null ){
				return null;
			}
			// Returns the first spot of that type in array order.
			foreach( var t in this.spot_array ){
				if( t.type == _type ){
					return t;
				}
			}
			return null;
		}

		public Spot SearchSpot( uint _spot_id )
		{
			if( this.spot_array == null ){
				return null;
			}
			foreach( var t in this.spot_array ){
				if( t.map_id == _spot_id ){
					return t;
				}
			}
			return null;
		}

		public int GetSpotIdx(SPOT_TYPE _type)
		{
			// Returns 0 both when the first spot matches and when no spot matches, so the result
			// alone does not tell these apart.
			int n = 0;
			int total = this.SpotCnt;
			for (int i = 0; i < total; ++i)
			{
				if (this.spot_array[i].type == _type)
				{
					n = i;
					break;
				}
			}
			return n;
		}

		public int SpotCnt
		{
			get { return this.spot_array != null ? this.spot_array.Length : 0; }
		}
	}

	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
		{
			new ScriptInterpreter.Tag( TOWN_INFO_LIST_BEG	),
			new ScriptInterpreter.Tag( TOWN_INFO	), 
			new ScriptInterpreter.Tag( "TOWN_INFO_LIST_END", _DUMMY_FUNC	), 
			new ScriptInterpreter.Tag( TOWN_INFO_SPOT_LIST_BEG	), 
			new ScriptInterpreter.Tag( TOWN_INFO_SPOT	), 
			new ScriptInterpreter.Tag( "TOWN_INFO_SPOT_LIST_END", _DUMMY_FUNC	), 
		};

	
	Collection <Town>	m_TownList = new Collection<Town>();
	/// <summary>
	/// Build-time cursor: the town that spot tags attach to, and the next free index in its spot
	/// array.
	/// </summary>
	Town				m_TmpLastTown = null;
	int					m_TmpSpotCnt;


	public Town[] TownList { get { return this.m_TownList.Array; } } 

	public Town SearchTown(uint _map_id)
	{
		return m_TownList.Search((int)_map_id);
	}

	/// <summary>
	/// Scans every town and each town's spots, and returns the first town holding that spot id.
	/// </summary>
	public Town SearchTownFromSpot( uint _spot_id)
	{
		foreach( var u in this.m_TownList.Array ){
			if (u.spot_array != null)
			{
				foreach (var t in u.spot_array)
				{
					if (t.map_id == _spot_id)
					{
						return u;
					}
				}				
			}
		}
		return null;
	}

	public override void Build ( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		ClearBuildTemp();
	}

	public override void Clear ()
	{
		this.m_TownList.Clear();
		ClearBuildTemp();
	}

	private void ClearBuildTemp ()
	{
		this.m_TmpLastTown = null;
		this.m_TmpSpotCnt  = 0;
	}
	
	private static ScriptInterpreter.Result TOWN_INFO_LIST_BEG ( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }

		int list_num = _args[ 0 ].IntValue;
		
		// A count of zero or less skips Setup.
		if( list_num > 0 ){
			GDSTownConfig config = (GDSTownConfig)_param;
			config.m_TownList.Setup( list_num );
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result TOWN_INFO ( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }

		Town town		= new Town();
        town.map_id     = (uint)_args[0].IntValue;

		GDSTownConfig config = (GDSTownConfig)_param;
		config.m_TownList.Add( town.key, town );
		// Becomes the target of the spot tags that follow.
		config.m_TmpLastTown = town;
		
		return ScriptInterpreter.Result.Success;
	}


	private static ScriptInterpreter.Result TOWN_INFO_SPOT_LIST_BEG ( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }

		int list_num = _args[ 0 ].IntValue;
		if( list_num > 0 ){
			GDSTownConfig config = (GDSTownConfig)_param;
			// A spot list that comes before any town tag is ignored.
			if( config.m_TmpLastTown != null ){
				config.m_TmpLastTown.SetupSpot( list_num, ref config.m_TmpSpotCnt );
			}
		}
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result TOWN_INFO_SPOT ( object _param, ScriptArg[] _args )
	{	
		// Arguments are the spot id, type, sub type, sprite name, page, x, y and the sub-spot
		// flag.
		if( _args.Length < 8 ){ return ScriptInterpreter.Result.Failure; }

		GDSTownConfig config = (GDSTownConfig)_param;
		
		if( config.m_TmpLastTown != null ){
			Spot item = new Spot();
			item.map_id        = (uint)_args[0].IntValue;
			item.type          = (SPOT_TYPE)_args[1].IntValue;
			// The byte cast keeps only the low 8 bits, so 300 becomes 44.
			item.type_sub      = (byte)_args[2].IntValue;
			item.sprite_name   = _args[3].StringValue;

			int page = _args[4].IntValue;
			// Page 1 adds nothing; if ScreenSize.x were 1280, x = 100 on page 3 would become 100 +
			// 2 × 1280 = 2660. Y is negated, so larger y values in the data sit lower.
			item.pos.x         = _args[5].FloatValue + Common.UI.ScreenSize.x * (page - 1);
			item.pos.y         = -_args[6].FloatValue;

			item.sub_spot = _args[7].BoolValue;

			config.m_TmpLastTown.AddSpot( item, ref config.m_TmpSpotCnt );

			// page_num starts at 1 and only ever grows, ending at the highest page of the town's
			// spots.
			if( config.m_TmpLastTown.page_num < page ){
				config.m_TmpLastTown.page_num = page;
			}
		}
		return ScriptInterpreter.Result.Success;
	}
}
