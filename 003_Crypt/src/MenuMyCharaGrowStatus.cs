/*
 * Fills the growth page of the character status menu from a GDDCharaStatus. UpdateParametor writes
 * six base stats with their job aptitude, eight battle-job gauges, four crafting gauges and four
 * gathering gauges into serialized display arrays. Awake first calls Setup on every gauge entry,
 * so Awake must run before UpdateParametor. When _lv_sync is set, the stat getters are asked for
 * level-synced values.
 */
using UnityEngine;
	
	
	
	
	

public class MenuMyCharaGrowStatus : MonoBehaviour
{
	public enum BaseStatus
	{
		Str = 0,
		Vit = 1,
		Int = 2,
		Men = 3,
		Agi = 4,
		Tec = 5,
		
		Num = 6,
	}
	
	//SimpleStatus
	[SerializeField]
	private MenuMyCharaUtility.SimpleStatus[] m_BaseStatus;
	
	public enum BattleType
	{
		Soldier		= 0,
		Mage		= 1,
		Thief		= 2,
		Bard		= 3,
		Kight		= 4,
		Sorcerer	= 5,
		Tamer		= 6,
		Prophet		= 7,
		
		Num			= 8,
	}
	
	//LevelGageStatus
	[SerializeField]
	private MenuMyCharaUtility.LevelGageStatus[] m_BattleStatus;
	
	public enum CreateType
	{
		Smithy	= 0,
		Alchemy	= 1,
		Craft	= 2,
		Magic	= 3,
		
		Num		= 4,
	}
	
	//LevelGageStatus
	[SerializeField]
	private MenuMyCharaUtility.LevelGageStatus[] m_CreateStatus;
	
	public enum GatherType
	{
		Mine	= 0,
		Dig		= 1,
		Cut		= 2,
		Mag		= 3,
		
		Num		= 4,
	}
	
	//LevelGageStatus
	[SerializeField]
	private MenuMyCharaUtility.LevelGageStatus[] m_GatherStatus;
	
	
	void Awake()
	{
		int length;
		
		length = m_BattleStatus.Length;
		for( int i = 0; i < length; ++i )	{ m_BattleStatus[ i ].Setup(); }
		
		length = m_CreateStatus.Length;
		for( int i = 0; i < length; ++i )	{ m_CreateStatus[ i ].Setup(); }
		
		length = m_GatherStatus.Length;
		for( int i = 0; i < length; ++i )	{ m_GatherStatus[ i ].Setup(); }
	}

	
	void OnEnable()
	{
	}
	
	
	public void UpdateParametor( GDDCharaStatus _chara_status,  bool _lv_sync = false )
	{
		uint[] simple_status = new uint[]
		{
			_chara_status.GetStr(true, false, _lv_sync, false),
			_chara_status.GetMnd(true, false, _lv_sync, false),
			_chara_status.GetDef(true, false, _lv_sync, false),
			_chara_status.GetDex(true, false, _lv_sync, false),
			_chara_status.GetQui(true, false, _lv_sync, false),
			_chara_status.GetAgi(true, false, _lv_sync, false)
		};
		
		// The order here must match simple_status above, because index i pairs a shown value with
		// the stat whose aptitude is looked up for the current job.
		GDSCharaParam.BTL_BASE_STATUS[] base_status = new GDSCharaParam.BTL_BASE_STATUS[]
		{
			GDSCharaParam.BTL_BASE_STATUS.STR,	// ちから
			GDSCharaParam.BTL_BASE_STATUS.MND,	// いのち
			GDSCharaParam.BTL_BASE_STATUS.DEF,	// かしこさ
			GDSCharaParam.BTL_BASE_STATUS.DEX,	// 精神
			GDSCharaParam.BTL_BASE_STATUS.QUI,	// きようさ
			GDSCharaParam.BTL_BASE_STATUS.AGI	// すばやさ
		};
		
		//装備品や成長補正が入ったステータス取得
		for( int i = 0; i < (int)BaseStatus.Num; ++i )
		{
			// The loop runs BaseStatus.Num (six) times, so m_BaseStatus needs at least six
			// entries.
			m_BaseStatus[ i ].SetStatus( simple_status[ i ] );
			m_BaseStatus[ i ].SetAptitude( GDSCharaParam.GetAptitude( _chara_status.CurJobID, base_status[ i ] ) );
		}
		
		for( int i = 0; i < (int)BattleType.Num; ++i )
		{
			// Only the first four battle entries map to jobs. Index i shows JOB value i + 1, so
			// index 0 is JOB 1 and index 3 is JOB 4, and its level comes from JobLv[i]. A level of
			// 0 greys the entry out.
			if( i < 4 )
			{
				GameDataCommon.JOB job_id = (GameDataCommon.JOB)(i + 1);
				
				string sprite = MenuUtil.GetJobSpriteName( job_id );
				string name = GDSCharaParam.GetJobName( job_id );
				uint level = _chara_status.JobLv[ i ];
				uint now_exp = _chara_status.GetJobNowExp( job_id );
				uint next_exp = _chara_status.GetJobNextExp( job_id );

				m_BattleStatus[ i ].SetStatus( sprite, name, level, now_exp, next_exp );
				m_BattleStatus[ i ].SetDisable( level == 0 );
			}
			else
			{
				// Indices 4 to 7 show a placeholder: the NONE job sprite, an unknown-job text,
				// zero level and experience, hidden values and a disabled state.
				string sprite = MenuUtil.GetJobSpriteName( GameDataCommon.JOB.NONE );
				string name = GameDataManager.SystemText.SearchTextString( "mysta_job_unkown" );

				m_BattleStatus[ i ].SetStatus( sprite, name, 0, 0, 0 );
				m_BattleStatus[ i ].SetHideStatus( true );
				m_BattleStatus[ i ].SetDisable( true, true );
			}
			
			// Highlights the entry whose index equals the current job index, so a match is only
			// possible when that index is below eight.
			m_BattleStatus[ i ].SetCurrent( i == _chara_status.CurJobIndex );
		}

		PuzzleManager.MakeType[] c_list = new PuzzleManager.MakeType[]
		{
			PuzzleManager.MakeType.Smithy, PuzzleManager.MakeType.Alchemy, PuzzleManager.MakeType.Craft, PuzzleManager.MakeType.Magic
		};
		// The count is fixed at four, so both c_list and m_CreateStatus need four entries.
		for( int i = 0; i < 4; ++i )
		{
			PuzzleManager.MakeType c_type = c_list[ i ];
			string sprite = MenuUtil.GetCreateSpriteName( c_type );
			// Crafting names are looked up by loop position, while gathering names below use the
			// numeric value of the picking type.
			string name = GameDataManager.SystemText.SearchTextString( "make_pzl_skill_name", i );
			uint level = _chara_status.GetCreateLv( c_type, true );
			uint now_exp = _chara_status.GetCreateNowExp( c_type );
			uint next_exp = _chara_status.GetCreateNextExp( c_type );

			// This method never marks crafting or gathering gauges as current; only a battle entry
			// can be highlighted.
			m_CreateStatus[ i ].SetCurrent( false );
			m_CreateStatus[ i ].SetStatus( sprite, name, level, now_exp, next_exp );
			m_CreateStatus[ i ].SetDisable( level == 0 );
		}
		
		PickingManager.PickingType[] g_list = new PickingManager.PickingType[]
		{
			PickingManager.PickingType.Mine, PickingManager.PickingType.Dig, PickingManager.PickingType.Cut, PickingManager.PickingType.MagicShine
		};
		for( int i = 0; i < 4; ++i )
		{
			PickingManager.PickingType g_type = g_list[ i ];
			string sprite = MenuUtil.GetGatherSpriteName( g_type );
			string name = GameDataManager.SystemText.SearchTextString( "picking_type_name", (int)g_type );
			uint level = _chara_status.GetGatherLv( g_type, true );
			uint now_exp = _chara_status.GetGatherNowExp( g_type );
			uint next_exp = _chara_status.GetGatherNextExp( g_type );

			m_GatherStatus[ i ].SetCurrent( false );
			m_GatherStatus[ i ].SetStatus( sprite, name, level, now_exp, next_exp );
			m_GatherStatus[ i ].SetDisable( level == 0 );
		}
	}
}
