/*
 * Loads camp action scenes from a script asset, each with a camera look-at, three character
 * postings and one other object, together with their animation names. Rows with a nonzero id start
 * a scene, and rows with id 0 add more animation names to the scene last started, found again
 * through m_pre_id. Names collect in each Posting's TempData lists during parsing. Build then
 * turns them into arrays, drops the lists of the three postings and picks a random starting
 * animation for each.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GDSCampAction : GDSBase
{
	public class CampActionData
	{
		/// <summary>
		/// RIDE_ENABLE is bit 0 of attribute_bit; MAX evaluates to 16, the bit width of that short.
		/// </summary>
		public enum ATTRIBUTE_BIT
		{
			RIDE_ENABLE,
			
			NUM			= RIDE_ENABLE		+ 1,
			MAX			= NUM				+ 15,
		};

		public class TempData
		{
			public List<string> ent = new List<string>();
			public List<string> ptc = new List<string>();
			public List<string> idl = new List<string>();
		}
	

		public class Posting
		{
			public string  	name;
			public Vector3 	position;
			public float  	angle_y;
			public float	idle_start;
			
			public string[] entory_anime;
			public string[] practice_anime;
			public string[] idle_anime;

			/// <summary>
			/// -1 means no animation has been chosen, and the matching property then returns an
			/// empty string.
			/// </summary>
			private int	entory_index	= -1;
			private int	practice_index	= -1;
			private int	idle_index		= -1;

			public TempData	temp_data = new TempData();


			public int RandomizeEntoryAnime()
			{
				if ( entory_anime == null || entory_anime.Length == 0 )
					return entory_index = -1;
				
				// The int overload of Random.Range excludes the upper bound, so the index runs
				// from 0 to Length-1.
				return entory_index = UnityEngine.Random.Range( 0, entory_anime.Length );
			}

			public int RandomizePracticeAnime()
			{
				if ( practice_anime == null || practice_anime.Length == 0 )
					return practice_index = -1;
				
				return practice_index = UnityEngine.Random.Range( 0, practice_anime.Length );
			}
			
			public int RandomizeIdleAnime()
			{
				if ( idle_anime == null || idle_anime.Length == 0 )
					return idle_index = -1;
				
				return idle_index = UnityEngine.Random.Range( 0, idle_anime.Length );
			}

			/// <summary>
			/// Uses one index for both lists so the entry and practice animations stay paired; on
			/// null lists, an empty practice list or unequal lengths it returns false and leaves
			/// both indexes as they were.
			/// </summary>
			public bool RandomizeEnotyAndPracticeAnime()
			{
				if ( entory_anime == null || practice_anime == null || practice_anime.Length == 0 || practice_anime.Length != entory_anime.Length ) return false;

				int index = UnityEngine.Random.Range( 0, practice_anime.Length );

				entory_index	= index;
				practice_index	= index;
				return true;
			}


			public string entoryAnime
			{
				get{ return entory_index == -1 ? string.Empty : entory_anime[entory_index]; }
			}
			
			public string practiceAnime
			{
				get{ return practice_index == -1 ? string.Empty : practice_anime[practice_index]; }
			}
			
			public string idleAnime
			{
				get{ return idle_index == -1 ? string.Empty : idle_anime[idle_index]; }
			}
			
		}

	
		public uint   id;
		public uint   mot_id;
		public string map_pattern;
		public Vector3 lookat_position;
		public Vector2 lookat_rotatin;
		public float lookat_zoom;
		public short attribute_bit = 0;
		
		public Posting other_obj = new Posting();
		public Posting[] posting = new Posting[]{ new Posting(), new Posting(), new Posting() };

		public bool ride_enable { get{ return !( ( attribute_bit & (1<<(int)ATTRIBUTE_BIT.RIDE_ENABLE) ) == 0 ); } }

		public Posting this[int i]{ get{ return posting[ i ]; } }
	};

	private Collection<CampActionData> m_main_data = new Collection<CampActionData>();
	
	private uint m_pre_id;

	public GDSCampAction()
	{
	}

	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( CAMP_ACTION_DATA_LIST_BEG ),		// キャンプパターンデータリストの始まり
		new ScriptInterpreter.Tag( CAMP_ACTION_DATA ),			// キャンプパターンデータ
		
	};

	
	public CampActionData GetData( int _id )
	{
		return m_main_data.Search( _id );
	}

	// 構築
	override public void Build( byte[] _asset_bytes )
	{
		Clear();
		
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );

		foreach ( CampActionData data in m_main_data )
		{
			if ( data == null ) continue;

			for ( int i = 0; i < 3; ++i )
			{
				data[i].entory_anime	= data[i].temp_data.ent.ToArray();
				data[i].practice_anime	= data[i].temp_data.ptc.ToArray();
				data[i].idle_anime		= data[i].temp_data.idl.ToArray();
				data[i].temp_data		= null;

				data[i].RandomizeEntoryAnime();
				data[i].RandomizeIdleAnime();
				data[i].RandomizePracticeAnime();
			}

			// The other object only has practice names, and its temp_data is kept.
			data.other_obj.practice_anime	= data.other_obj.temp_data.ptc.ToArray();
			data.other_obj.RandomizePracticeAnime();
		}
	}

	
	override public void Clear()
	{
		m_main_data.Clear();
		
	}
	
	static private ScriptInterpreter.Result CAMP_ACTION_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.Failure;
		int camp_action_num = _args[0].IntValue;
		// A count of zero or less skips Setup, and the handler still succeeds.
		if ( camp_action_num > 0 )
		{
			GDSCampAction inst = (GDSCampAction)_param;
			inst.m_main_data.Setup( camp_action_num );
		}
		
		return ScriptInterpreter.Result.Success;
	}
	
	static private ScriptInterpreter.Result CAMP_ACTION_DATA( object _param, ScriptArg[] _args )
	{
		// A full row has 40 columns: 10 for id, motion, map pattern, look-at position, rotation x
		// and y, zoom and the ride flag; 8 per posting (position, angle, idle start and three
		// names); and 6 for the other object.
		if( _args.Length < 40 ) return ScriptInterpreter.Result.Failure;
		GDSCampAction inst = (GDSCampAction)_param;

		CampActionData tmp_data = new CampActionData();

		int offset = 0;
		uint id = (uint)_args[ offset++ ].IntValue;

		// Only a nonzero id updates m_pre_id, so any run of continuation rows extends the same
		// scene.
		if ( id != 0 )
		{
			//id
			tmp_data.id = id;
			inst.m_pre_id = tmp_data.id;
			
			//motion_id
			tmp_data.mot_id						= (uint)_args[ offset++ ].IntValue;
			
			//map_pattern
			tmp_data.map_pattern				= _args[ offset++ ].StringValue;
			
			//lookat_pos
			tmp_data.lookat_position.x			= _args[ offset++ ].FloatValue;
			tmp_data.lookat_position.y			= _args[ offset++ ].FloatValue;
			tmp_data.lookat_position.z			= _args[ offset++ ].FloatValue;
			
			//lookat_rotation
			tmp_data.lookat_rotatin.x			= _args[ offset++ ].FloatValue;
			tmp_data.lookat_rotatin.y			= _args[ offset++ ].FloatValue;
			tmp_data.lookat_zoom				= _args[ offset++ ].FloatValue;
			
			//attribute bit
			if ( _args[ offset++ ].BoolValue ) tmp_data.attribute_bit |= 1 << (int)CampActionData.ATTRIBUTE_BIT.RIDE_ENABLE;
			//Posting
			for ( int i = 0; i < 3; ++i )
			{
				//position
				tmp_data.posting[i].position.x		= _args[ offset++ ].FloatValue;
				tmp_data.posting[i].position.y		= _args[ offset++ ].FloatValue;
				tmp_data.posting[i].position.z		= _args[ offset++ ].FloatValue;
				tmp_data.posting[i].angle_y			= _args[ offset++ ].FloatValue;
				tmp_data.posting[i].idle_start		= _args[ offset++ ].FloatValue;

				string str = _args[ offset++ ].StringValue;
				if ( !string.IsNullOrEmpty( str ) ) tmp_data.posting[i].temp_data.ent.Add( str );

				str = _args[ offset++ ].StringValue;
				if ( !string.IsNullOrEmpty( str ) ) tmp_data.posting[i].temp_data.ptc.Add( str );
				
				str = _args[ offset++ ].StringValue;
				if ( !string.IsNullOrEmpty( str ) ) tmp_data.posting[i].temp_data.idl.Add( str );
			}
			
			//other obj
			tmp_data.other_obj.name				= _args[ offset++ ].StringValue;
			string ptc = _args[ offset++ ].StringValue;
			if ( !string.IsNullOrEmpty( ptc ) )
				tmp_data.other_obj.temp_data.ptc.Add( ptc );
			tmp_data.other_obj.position.x		= _args[ offset++ ].FloatValue;
			tmp_data.other_obj.position.y		= _args[ offset++ ].FloatValue;
			tmp_data.other_obj.position.z		= _args[ offset++ ].FloatValue;
			tmp_data.other_obj.angle_y			= _args[ offset++ ].FloatValue;

			// Stored under its id, which is also how continuation rows find it again through
			// m_pre_id.
			inst.m_main_data.Add( (int)tmp_data.id, tmp_data );
		}
		else
		{
			// If no scene exists under m_pre_id, as when the first row has id 0, the row is
			// skipped and still reported as a success.
			CampActionData action_data = inst.m_main_data.Search( (int)inst.m_pre_id );
			if ( action_data != null )
			{
				// Continuation rows use the full-row layout but read only posting names: offset 10
				// skips the header, and each +5 skips position, angle and idle start, so names are
				// read at 15 to 17, 23 to 25 and 31 to 33, and the other-object columns are
				// ignored.
				offset = 10;
				for ( int i = 0; i < 3 ; ++i )
				{
					offset += 5;
					
					string str = _args[ offset++ ].StringValue;
					if ( !string.IsNullOrEmpty( str ) ) action_data.posting[i].temp_data.ent.Add( str );

					str = _args[ offset++ ].StringValue;
					if ( !string.IsNullOrEmpty( str ) ) action_data.posting[i].temp_data.ptc.Add( str );
		
					str = _args[ offset++ ].StringValue;
					if ( !string.IsNullOrEmpty( str ) ) action_data.posting[i].temp_data.idl.Add( str );
				}
			}
		}

		return ScriptInterpreter.Result.Success;
	}

}
