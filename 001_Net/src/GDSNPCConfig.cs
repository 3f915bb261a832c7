/*
 * Loads NPC placement data from a tag script, and at run time answers which NPC entry and which
 * screen positions apply. Build clears old data and hands the bytes to ScriptInterpreter.Parse,
 * which calls the static tag handlers in script order. The handlers share state through the m_Tmp
 * fields: a list-begin tag sizes an array, and the item tags that follow fill it through a shared
 * counter. The NPC handlers and the position handlers each need their parent tag before their
 * child tags. At run time, Npc.CalcAppearCond picks an entry, and SearchAppearPos maps its
 * appear_type to positions.
 */
using UnityEngine;


public class GDSNPCConfig : GDSBase
{
	//================================================================
	// 定数.
	//----------------------------------------------------------------
	/** NPC情報 */
	public class Npc
	{
		/** 登場させるスクリプトID一覧 */
		public Appear[] appear_array;

		/** キャラクターID */
		public uint chara_id;

		/// <summary>
		/// Key under which m_NpcList stores and finds this NPC: the character ID cast to int,
		/// matching the cast in SearchNpcConfig.
		/// </summary>
		public int key { get { return (int)chara_id; } }

		public GDSCharaConfig.CharaBase GetCharaBase()
		{
			// Returns whatever the character table holds for chara_id, so GetName and
			// GetSpritePath return null when that lookup gives null.
			return GameDataCommon.CharaConfig.SearchCharaBase( chara_id );
		}

		public string GetName()
		{
			var chara_base = GetCharaBase();
			if( chara_base == null ){ return null; }

			return chara_base.GetName();
		}

		public string GetSpritePath( GDSCharaConfig.CHARA_FACE _face )
		{
			var chara_base = GetCharaBase();
			if( chara_base == null ){ return null; }

			return chara_base.GetSpritePath( _face );
		}

		/// <summary>
		/// Allocates room for _num entries and resets the caller's counter to zero, so later
		/// AddAppear calls fill the array from index 0; any earlier array is replaced.
		/// </summary>
		public bool SetupAppear( int _num, ref int _cnt )
		{
			appear_array = new Appear[_num];
			_cnt = 0;
			return true;
		}

		public bool AddAppear( Appear _info, ref int _cnt )
		{
			// Rejects the entry when no array was set up or the declared count is already reached;
			// such an entry is not stored.
			if( appear_array == null || _cnt >= appear_array.Length ){ return false; }
			appear_array[_cnt++] = _info;
			return true;
		}

		public Appear GetAppear( int _idx )
		{
			// Returns null when the index is at or past the end, or when no array exists.
			if( appear_array == null || _idx >= appear_array.Length ){ return null; }
			return appear_array[_idx];
		}

		/// <summary>
		/// Returns the first entry in array order whose condition passes, or null when there are no
		/// entries or none pass.
		/// </summary>
		public Appear CalcAppearCond()
		{
			if( appear_array == null || appear_array.Length <= 0 ){ return null; }

			foreach( var appear in appear_array ){
				// An entry is taken either when Calc returns false for its condition bytes or
				// when, after evaluation, result slot 0 reads true.
				if( !GameDataCommon.Expression.Calc( appear.valid_cond ) || GameDataCommon.Expression.GetResult( 0 ) )
				{
					return appear;
				}
			}

			return null;
		}
	}
	//................................................................
	/** 登場させるスクリプトID */
	public class Appear
	{
		/** 登場位置 */
		public int appear_type;

		/** 登場条件 */
		public byte[] valid_cond = null;
	}
	//================================================================
	/** 座標のタイプとPOSITION座標の対応 */
	public class AppearPos
	{
		public int appear_type;

		public Vector2[] pos;
		
		public bool IsFixPosition()
		{
			// Types from 100 upward are fixed positions; for example, 100 and 1000 both count as
			// fixed.
			return appear_type >= 100;
		}
		
		public static bool IsFixPosition( int _type )
		{
			return _type >= 100;
		}
		
		public static bool IsImportantNPC( int _type )
		{
			// Important NPC types are the fixed types from 100 to 999, so 1000 is fixed but not
			// important.
			return _type >= 100 && _type <= 999;
		}
		
		public bool IsImportantNPC()
		{
			return appear_type >= 100 && appear_type <= 999;
		}
		
		public int PosCount
		{
			get{ return pos != null ? pos.Length : 0; }
		}
		
		public bool SetupPos( int _num, ref int _cnt )
		{
			pos = new Vector2[_num];
			_cnt = 0;
			return true;
		}
		
		/// <summary>
		/// Same bounded fill as Npc.AddAppear, over the pos array sized by SetupPos.
		/// </summary>
		public bool AddAppear( Vector2 _pos, ref int _cnt )
		{
			if( pos == null || _cnt >= pos.Length ){ return false; }
			pos[_cnt++] = _pos;
			return true;
		}
		
		public Vector2 GetAppear( int _idx )
		{
			// Out-of-range indexes and a missing array return Vector2.zero instead of throwing.
			if( pos == null || _idx >= pos.Length ){ return Vector2.zero; }
			return pos[_idx];
		}
	}
	//================================================================
	/** NPC一覧 */
	private Collection<Npc> m_NpcList = new Collection<Npc>();
	public Npc[] NpcList { get{ return m_NpcList.Array; } }
	
	/** 座標のタイプとPOSITION座標の対応 */
	private Collection<AppearPos> m_AppearList = new Collection<AppearPos>();
	public AppearPos[] NpcAppearList { get{ return m_AppearList.Array; } }
	
	/**
	 * キャラクターIDからキャラクター情報の取得.
	 */
	public Npc SearchNpcConfig( uint _id )
	{
		return m_NpcList.Search( (int)_id );
	}
	
	/**
	 * 座標のタイプから座標のタイプ情報の取得.
	 */
	public AppearPos SearchAppearPos( int _type )
	{
		return m_AppearList.Search( _type );
	}

	/**
	 * ビルド実行
	 */
	public override void Build( byte[] _asset_bytes )
	{
		// Clears first, so a rebuild never mixes old entries with new ones.
		Clear();

		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );

		// Drops the build-time references once parsing ends, so the last parsed items are not
		// held.
		ClearBuildTemp();
	}
	/**
	 * データの解放
	 */
	public override void Clear()
	{
		m_NpcList.Clear();
		m_AppearList.Clear();
		
		ClearBuildTemp();
	}

	/**
	 * ビルド中に使用した作業用メモリの解放
	 */
	private void ClearBuildTemp()
	{
		m_TmpLastNpc      = null;
		m_TmpLastAppear   = null;
		m_TmpAppearCnt    = 0;
		m_TmpLastAppearPos  = null;
		m_TmpAppearPosCnt = 0;
	}
	
	//================================================================
	// パーサー用.
	//----------------------------------------------------------------
	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( NPC_INFO_LIST_BEG        ),
		new ScriptInterpreter.Tag( NPC_INFO                 ),
		new ScriptInterpreter.Tag( NPC_INFO_APPEAR_LIST_BEG ),
		new ScriptInterpreter.Tag( NPC_INFO_APPEAR          ),
		new ScriptInterpreter.Tag( NPC_INFO_APPEAR_COND     ),

		new ScriptInterpreter.Tag( NPC_APPEAR_INFO_LIST_BEG     ),
		new ScriptInterpreter.Tag( NPC_APPEAR_INFO              ),
		new ScriptInterpreter.Tag( NPC_APPEAR_INFO_POS_LIST_BEG ),
		new ScriptInterpreter.Tag( NPC_APPEAR_INFO_POS          ),
	};
	
	//................................................................
	/** NPC_INFO_LIST.BEG */
	static ScriptInterpreter.Result NPC_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		// Every handler fails on too few arguments. A count of zero or less skips Setup on the
		// list.
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		int num = _args[0].IntValue;
		if( num > 0 )
		{
			GDSNPCConfig self = (GDSNPCConfig)_param;
			self.m_NpcList.Setup( num );
		}
		return ScriptInterpreter.Result.Success;
	}
	
	/** NPC_INFO */
	static ScriptInterpreter.Result NPC_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		
		Npc item = new Npc();
		item.chara_id      = (uint)_args[0].IntValue;

		GDSNPCConfig self = (GDSNPCConfig)_param;
		// The NPC is stored under its key and remembered as the parent for the appear tags that
		// follow.
		self.m_NpcList.Add( item.key, item );

		self.m_TmpLastNpc      = item;

		return ScriptInterpreter.Result.Success;
	}
	
	/** NPC_INFO_APPEAR_LIST.BEG */
	static ScriptInterpreter.Result NPC_INFO_APPEAR_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		int num = _args[0].IntValue;
		if( num > 0 )
		{
			GDSNPCConfig self = (GDSNPCConfig)_param;
			if( self.m_TmpLastNpc != null )
			{
				// Sizes the appear array of the last NPC and resets m_TmpAppearCnt. A count tag
				// seen before any NPC_INFO is ignored.
				self.m_TmpLastNpc.SetupAppear( num, ref self.m_TmpAppearCnt );
			}
		}
		return ScriptInterpreter.Result.Success;
	}
	
	/** NPC_INFO_APPEAR */
	static ScriptInterpreter.Result NPC_INFO_APPEAR( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		
		GDSNPCConfig self = (GDSNPCConfig)_param;
		if( self.m_TmpLastNpc != null )
		{
			// 要素の追加
			Appear appear = new Appear();
			appear.appear_type = _args[0].IntValue;
			// The return value is not checked, so an appear beyond the declared count is not
			// stored. It still becomes m_TmpLastAppear, and a COND tag after it lands on that
			// unstored object.
			self.m_TmpLastNpc.AddAppear( appear, ref self.m_TmpAppearCnt );
			
			self.m_TmpLastAppear = appear;
		}

		return ScriptInterpreter.Result.Success;
	}
	
	/** NPC_INFO_APPEAR.COND */
	static ScriptInterpreter.Result NPC_INFO_APPEAR_COND( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
	
		GDSNPCConfig self = (GDSNPCConfig)_param;
		if( self.m_TmpLastAppear != null )
		{
			// The condition string is decoded into the byte form that Expression.Calc reads in
			// CalcAppearCond.
			self.m_TmpLastAppear.valid_cond = GDSExpression.Decode( _args[0].StringValue );
		}

		return ScriptInterpreter.Result.Success;
	}
	
	/** NPC_APPEAR_INFO_LIST.BEG */
	static ScriptInterpreter.Result NPC_APPEAR_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		int num = _args[0].IntValue;
		if( num > 0 )
		{
			GDSNPCConfig self = (GDSNPCConfig)_param;
			self.m_AppearList.Setup( num );
		}
		return ScriptInterpreter.Result.Success;
	}
	
	/** NPC_APPEAR_INFO */
	static ScriptInterpreter.Result NPC_APPEAR_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		
		AppearPos item = new AppearPos();
		item.appear_type = _args[0].IntValue;

		GDSNPCConfig self = (GDSNPCConfig)_param;
		// Stored under appear_type, the same key SearchAppearPos uses.
		self.m_AppearList.Add( item.appear_type, item );

		self.m_TmpLastAppearPos = item;

		return ScriptInterpreter.Result.Success;
	}
	
	/** NPC_APPEAR_INFO_POS_LIST.BEG */
	static ScriptInterpreter.Result NPC_APPEAR_INFO_POS_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		int num = _args[0].IntValue;
		if( num > 0 )
		{
			GDSNPCConfig self = (GDSNPCConfig)_param;
			if( self.m_TmpLastAppearPos != null )
			{
				// Sizes the positions of the last AppearPos and resets m_TmpAppearPosCnt.
				self.m_TmpLastAppearPos.SetupPos( num, ref self.m_TmpAppearPosCnt );
			}
		}
		return ScriptInterpreter.Result.Success;
	}
	
	/** NPC_APPEAR_INFO_POS */
	static ScriptInterpreter.Result NPC_APPEAR_INFO_POS( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 3 ){ return ScriptInterpreter.Result.Failure; }
		
		GDSNPCConfig self = (GDSNPCConfig)_param;
		if( self.m_TmpLastAppearPos != null )
		{
			//----------------------------------------------------------------
			Vector2 pos = new Vector2();
			int screen = _args[0].IntValue;
			
			// Screen 1 adds no offset, and each later screen adds one screen width: with a width
			// of 1280, screen 2 and x 100 give 1380.
			pos.x = _args[1].FloatValue + Common.UI.ScreenSize.x * (screen-1);
			// The script's y is negated, so a script value of 50 becomes -50.
			pos.y = - _args[2].FloatValue;
			
			self.m_TmpLastAppearPos.AddAppear( pos, ref self.m_TmpAppearPosCnt );
		}

		return ScriptInterpreter.Result.Success;
	}
	//================================================================
	// ビルド時に使用する中間データ.
	//----------------------------------------------------------------
	Npc         m_TmpLastNpc       = null;
	/// <summary>
	/// Target of a following NPC_INFO_APPEAR.COND tag.
	/// </summary>
	Appear      m_TmpLastAppear    = null;
	/// <summary>
	/// Fill counter for the current NPC's appear array, passed by ref to SetupAppear and AddAppear.
	/// </summary>
	int         m_TmpAppearCnt     = 0;
	
	AppearPos   m_TmpLastAppearPos = null;
	/// <summary>
	/// Fill counter for the current AppearPos positions.
	/// </summary>
	int         m_TmpAppearPosCnt = 0;
	
	//================================================================
}
