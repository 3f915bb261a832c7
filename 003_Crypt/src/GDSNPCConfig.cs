/*
 * Loads NPC data from a parsed script asset into two keyed tables: one of NPCs, each with an
 * ordered list of appearance entries and their conditions, and one of appearance position sets
 * keyed by appearance type. Build clears both tables, lets ScriptInterpreter.Parse call the static
 * tag handlers with this instance as _param, then drops the build temporaries. The handlers depend
 * on line order: a list-begin line sizes the next container, an entry line creates an item and
 * remembers it in an m_Tmp field, and later child lines attach to whatever item was remembered
 * last. At run time CalcAppearCond picks an appearance by evaluating conditions through
 * GameDataManager.Expression.
 */
using UnityEngine;
using System;

/// <summary>
/// NPC情報系データ
/// </summary>
public class GDSNPCConfig : GDSBase
{
	/// <summary>
	/// One way an NPC can appear; valid_cond holds the bytes GDSExpression.Decode produced from the
	/// script string, and stays null when no condition line follows the appear line.
	/// </summary>
	public class Appear
	{
		public int appear_type;
		public byte[] valid_cond;
	}

	public class Npc
	{
		public uint chara_id;
		public Appear[] appear_array;

		/// <summary>
		/// Key under which the NPC is stored and looked up; chara_id is cast to int, and
		/// SearchNpcConfig applies the same cast so both sides agree.
		/// </summary>
		public int key { get { return (int)chara_id; } }

		public GDSCharaConfig.CharaBase GetCharaBase ()
		{
			return GameDataManager.CharaConfig.SearchCharaBase (chara_id);
		}

		public string GetName ()
		{
			GDSCharaConfig.CharaBase chara_base_data = GetCharaBase ();
			// Returns null, not an empty string, when GameDataManager.CharaConfig has no entry for
			// chara_id.
			return (chara_base_data != null ? chara_base_data.GetName () : null);
		}

		public string GetSpritePath (GDSCharaConfig.CHARA_FACE _face)
		{
			GDSCharaConfig.CharaBase chara_base_data = GetCharaBase ();
			return (chara_base_data != null ? chara_base_data.GetSpritePath (_face) : null);
		}

		/// <summary>
		/// Allocates a fresh array of _num empty slots, discarding any earlier appearances, and
		/// resets the caller-owned counter that AddAppear advances; it always reports success.
		/// </summary>
		public bool SetupAppear (int _num, ref int _cnt)
		{
			appear_array = new Appear[_num];
			_cnt = 0;
			return true;
		}

		/// <summary>
		/// Stores into the next slot and advances _cnt; returns false without storing when
		/// SetupAppear was never called or all slots are filled, e.g. with 2 slots the third call
		/// fails.
		/// </summary>
		public bool AddAppear (Appear _info, ref int _cnt)
		{
			if (appear_array == null || _cnt >= appear_array.Length) {
				return false;
			}

			appear_array [_cnt++] = _info;
			return true;
		}

		public Appear GetAppear (int _idx)
		{
			if (appear_array == null || _idx >= appear_array.Length) {
				return null;
			}

			return appear_array [_idx];
		}

		/// <summary>
		/// Walks the appearances in array order and returns the first that is not ruled out: an
		/// entry is skipped only when Expression.Calc succeeds on its condition and result 0 is
		/// false. For conditions that evaluate to false, true, true, the second entry is returned;
		/// null comes back when the array is missing, empty, or every entry is ruled out.
		/// </summary>
		public Appear CalcAppearCond ()
		{
			if (appear_array == null || appear_array.Length <= 0) {
				return null;
			}

			foreach (Appear appear in appear_array) {
				if (GameDataManager.Expression.Calc (appear.valid_cond) == true && GameDataManager.Expression.GetResult (0) == false) {
					continue;
				}
				return appear;
			}

			return null;
		}
	}

	/// <summary>
	/// A set of screen positions for one appearance type, filled from NPC_APPEAR_INFO_POS lines
	/// with x already shifted by screen number and y negated.
	/// </summary>
	public class AppearPos
	{
		public int		appear_type;
		public Vector2[] pos;

		public bool IsFixPosition ()
		{
			// Types of 100 or more count as fixed-position; the static overload applies the same
			// threshold to a bare type number.
			return (appear_type >= 100);
		}

		public static bool IsFixPosition (int _type)
		{
			return (_type >= 100);
		}

		public int PosCount {
			get {
				return (pos != null ? pos.Length : 0);
			}
		}

		public bool SetupPos (int _num, ref int _cnt)
		{
			pos = new Vector2[_num];
			_cnt = 0;
			return true;
		}

		/// <summary>
		/// Same fill rule as Npc.AddAppear: writes at _cnt and advances it, returning false when
		/// unallocated or full.
		/// </summary>
		public bool AddAppear (Vector2 _pos, ref int _cnt)
		{
			if (pos == null || _cnt >= pos.Length) {
				return false;
			}

			pos [_cnt++] = _pos;
			return true;
		}

		public Vector2 GetAppear (int _idx)
		{
			// Out-of-range or unallocated lookups give Vector2.zero, so a caller cannot tell a
			// missing point from a stored origin point.
			if (pos == null || _idx >= pos.Length) {
				return Vector2.zero;
			}

			return pos [_idx];
		}
	}


	/// <summary>
	/// Build temporaries: the NPC, appearance and position set most recently created by the parser,
	/// plus the fill counters their Add methods advance. Cleared after each build so nothing still
	/// points at the last parsed entries.
	/// </summary>
	private Npc      m_TmpLastNpc;
	private Appear   m_TmpLastAppear;
	private int      m_TmpAppearCnt;
	
	private AppearPos m_TmpLastAppearPos;
	private int      m_TmpAppearPosCnt;
	
	//NPC一覧情報
	private Collection<Npc>	m_NpcList = new Collection<Npc>();
	
	//NPC出現位置情報
	private Collection<AppearPos>	m_AppearList = new Collection<AppearPos>();


	public GDSNPCConfig()
	{
	}
	
	public Npc[] NpcList
	{
		get {
			return m_NpcList.Array;
		}
	}
	
	public AppearPos[] NpcAppearList
	{
		get {
			return m_AppearList.Array;
		}
	}
	
	//--------------------------------------------------------------
	// スクリプトパース用テーブル
	//--------------------------------------------------------------
	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag(NPC_INFO_LIST_BEG),
		new ScriptInterpreter.Tag(NPC_INFO),
		new ScriptInterpreter.Tag(NPC_INFO_APPEAR_LIST_BEG),
		new ScriptInterpreter.Tag(NPC_INFO_APPEAR),
		new ScriptInterpreter.Tag(NPC_INFO_APPEAR_COND),
		
		new ScriptInterpreter.Tag(NPC_APPEAR_INFO_LIST_BEG),
		new ScriptInterpreter.Tag(NPC_APPEAR_INFO),
		new ScriptInterpreter.Tag(NPC_APPEAR_INFO_POS_LIST_BEG),
		new ScriptInterpreter.Tag(NPC_APPEAR_INFO_POS),
	};
	
	
	public Npc SearchNpcConfig( uint _id )
	{
		return m_NpcList.Search( (int)_id );
	}

	public AppearPos SearchAppearPos( int _type )
	{
		return m_AppearList.Search( _type );
	}

	public override void Build( byte[] _asset_bytes )
	{
		// Clearing first means a rebuild replaces the old tables instead of adding to them.
		Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		ClearBuildTemp();
	}
	
	/// <summary>
	/// 破棄
	/// </summary>
	public override void Clear()
	{
		m_NpcList.Clear();
		m_AppearList.Clear();
		ClearBuildTemp();
	}
	
	private void ClearBuildTemp()
	{
		m_TmpLastNpc = null;
		m_TmpLastAppear = null;
		m_TmpAppearCnt = 0;
		m_TmpLastAppearPos = null;
		m_TmpAppearPosCnt = 0;
	}

	//--------------------------------------------------------------
	//解析処理
	//--------------------------------------------------------------
	private static ScriptInterpreter.Result NPC_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		// A count of zero or less skips Setup, leaving the table as Clear left it.
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		
		int num = _args[0].IntValue;
		if (num > 0) {
			GDSNPCConfig this_ = (GDSNPCConfig)_param;
			this_.m_NpcList.Setup(num);
		}
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result NPC_INFO( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;

		Npc info = new Npc();
		info.chara_id = (uint)_args[0].IntValue;
		GDSNPCConfig this_ = (GDSNPCConfig)_param;
		// Remembering the new NPC is what lets the following appear-list lines attach to it;
		// appear lines that come before any NPC line are ignored.
		this_.m_NpcList.Add( info.key, info );
		this_.m_TmpLastNpc = info;
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result NPC_INFO_APPEAR_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		
		int num = _args[0].IntValue;
		if (num > 0) {
			GDSNPCConfig this_ = (GDSNPCConfig)_param;
			if (this_.m_TmpLastNpc != null) {
				// Resets m_TmpAppearCnt, so each NPC's appearances are counted from slot 0.
				this_.m_TmpLastNpc.SetupAppear(num, ref this_.m_TmpAppearCnt);
			}
		}
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result NPC_INFO_APPEAR( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		
		GDSNPCConfig this_ = (GDSNPCConfig)_param;
		if (this_.m_TmpLastNpc != null) {
			Appear info = new Appear();
			info.appear_type = _args[0].IntValue;
			// The Add result is not checked here; appear lines beyond the declared count are not
			// stored in the array.
			this_.m_TmpLastNpc.AddAppear( info, ref this_.m_TmpAppearCnt );
			this_.m_TmpLastAppear = info;
		}
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result NPC_INFO_APPEAR_COND( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		
		GDSNPCConfig this_ = (GDSNPCConfig)_param;

		if (this_.m_TmpLastAppear != null) {
			// The condition attaches to the most recent appear line; a second condition line for
			// the same appear replaces the first.
			this_.m_TmpLastAppear.valid_cond = GDSExpression.Decode( _args[0].StringValue );
		}
		return ScriptInterpreter.Result.Success;
	}



	
	private static ScriptInterpreter.Result NPC_APPEAR_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		
		int num = _args[0].IntValue;
		if (num > 0) {
			GDSNPCConfig this_ = (GDSNPCConfig)_param;
			this_.m_AppearList.Setup(num);
		}
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result NPC_APPEAR_INFO( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;
		
		AppearPos info = new AppearPos();
		info.appear_type	= _args[0].IntValue;
		GDSNPCConfig this_ = (GDSNPCConfig)_param;
		// Keyed by appearance type, which is the key SearchAppearPos looks up.
		this_.m_AppearList.Add( info.appear_type, info );
		this_.m_TmpLastAppearPos = info;
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result NPC_APPEAR_INFO_POS_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 1) return ScriptInterpreter.Result.Failure;

		int num = _args[0].IntValue;
		if (num > 0) {
			GDSNPCConfig this_ = (GDSNPCConfig)_param;
			if( this_.m_TmpLastAppearPos != null ){
				this_.m_TmpLastAppearPos.SetupPos(num, ref this_.m_TmpAppearPosCnt);
			}
		}
		
		return ScriptInterpreter.Result.Success;
	}
	
	private static ScriptInterpreter.Result NPC_APPEAR_INFO_POS( object _param, ScriptArg[] _args )
	{
		if (_args.Length < 3) return ScriptInterpreter.Result.Failure;

		GDSNPCConfig this_ = (GDSNPCConfig)_param;
		if( this_.m_TmpLastAppearPos != null ){
			Vector2		pos = new Vector2();
			int			screen = _args[0].IntValue;
			// Screens are numbered from 1: screen 1 adds no offset, while screen 3 with a
			// ScreenSize.x of 960 and an x of 100 gives 100 + 960 * 2 = 2020. y is negated, so 50
			// becomes -50.
			pos.x = _args[1].FloatValue + Common.UI.ScreenSize.x* (screen-1);
			pos.y = -_args[2].FloatValue;
			this_.m_TmpLastAppearPos.AddAppear( pos, ref this_.m_TmpAppearPosCnt );
		}
		return ScriptInterpreter.Result.Success;
	}
}
