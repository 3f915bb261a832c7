/// <summary>
/// ランダムクエスト関連設定
/// </summary>
using System.Collections.Generic;

#if UNITY_EDITOR
	using System.Linq;		// Select のため
#endif

public class GDSRandomQuestConfig : GDSBase
{
	//------------------------------------------------------------------------
	public class RankData
	{
		private Crypt.cbyte		c_rank			= new Crypt.cbyte( 0 );

		private Crypt.cbyte		c_pps_num		= new Crypt.cbyte( 0 );
		private Crypt.cint		c_pps_idx		= new Crypt.cint( 0 );

		public byte rank		{ get{ return c_rank.Value; } set{ c_rank.Value = value; } }
		public byte pps_num		{ get{ return c_pps_num.Value; } set{ c_pps_num.Value = value; } }
		public int  pps_idx		{ get{ return c_pps_idx.Value; } set{ c_pps_idx.Value = value; } }

	}
	//------------------------------------------------------------------------
	public class TypeData
	{
		private Crypt.cbyte		c_type			= new Crypt.cbyte( 0 );
		private Crypt.cbyte		c_sub_type		= new Crypt.cbyte( 0 );

		public RankData[] rank_data_list;

		public GDSQuestConfig.PPS_TYPE type		{ get{ return (GDSQuestConfig.PPS_TYPE)c_type.Value; } set{ c_type.Value = (byte)value; } }
		public byte sub_type					{ get{ return c_sub_type.Value; } set{ c_sub_type.Value = value; } }

		public bool SetupRankData( int _num, ref int _cnt )
		{
			rank_data_list = new RankData[_num];

			_cnt = 0;

			return true;
		}
		public bool AddRankData( RankData _data, ref int _cnt )
		{
			if( rank_data_list == null || _cnt >= rank_data_list.Length )
			{
				return false;
			}

			rank_data_list[_cnt++] = _data;

			return true;

		}

		public RankData SearchRankData( byte _rank )
		{
			if( rank_data_list == null )
			{
				return null;
			}

			RankData data = null;

			foreach( RankData check_data in rank_data_list )
			{
				if( check_data == null )
				{
					continue;
				}

				if( check_data.rank > _rank )
				{
					break;
				}

				data = check_data;

			}

			return data;

		}

	}
	//------------------------------------------------------------------------
	public class QuestData
	{
		private Crypt.cuint		c_npc_id		= new Crypt.cuint( 0 );

		public TypeData[]	type_data_list;

		public uint npc_id	{ get{ return c_npc_id.Value; } set{ c_npc_id.Value = value; } }

		public int key		{ get{ return (int)npc_id; } }

		public bool SetupTypeData( int _num, ref int _cnt )
		{
			type_data_list	= new TypeData[_num];

			_cnt = 0;

			return true;
		}
		public bool AddTypeData( TypeData _data, ref int _cnt )
		{
			if( type_data_list == null || _cnt >= type_data_list.Length )
			{
				return false;
			}

			type_data_list[_cnt++] = _data;

			return true;

		}
	}
	//------------------------------------------------------------------------
	public class Purpose
	{
		private Crypt.cuint		c_parent_quest_id	= new Crypt.cuint( 0 );

		private Crypt.cArray<Crypt.cuint,uint>	c_param_list;

		public uint parent_quest_id	{ get{ return c_parent_quest_id.Value; } set{ c_parent_quest_id.Value = value; } }

		public Crypt.cArray<Crypt.cuint,uint>	param_list	{ get{ return c_param_list; } }

		public void SetupParamList( int _num )
		{
			c_param_list	= new Crypt.cArray<Crypt.cuint,uint>( _num );
		}

	}
	//------------------------------------------------------------------------
	public struct ItemInfo
	{
		private Crypt.cuint		c_id;
		private Crypt.cbyte		c_num;

		public ItemInfo( uint _id, byte _num )
		{
			c_id	= new Crypt.cuint( _id );
			c_num	= new Crypt.cbyte( _num );
		}
		public uint id	{ get{ return c_id.Value; } set{ c_id.Value = value; } }
		public byte num	{ get{ return c_num.Value; } set{ c_num.Value = value; } }
	}
	//------------------------------------------------------------------------
	public class Reward
	{
		private Crypt.cuint		c_id			= new Crypt.cuint( 0 );

		public ItemInfo[]		item_list;

		public uint id			{ get{ return c_id.Value; } set{ c_id.Value = value; } }

		public int key			{ get{ return (int)id; } }

		public uint npc_id		{ get{ return id/100;} }			// MakeID で決める
		public byte fame_rank	{ get{ return (byte)(id%100); } }	// MakeID で決める

		public static uint MakeID( uint _npc_id, byte _fame_rank )
		{
			return _npc_id*100+_fame_rank;
		}
	}

	//------------------------------------------------------------------------
	public class MapOpen
	{
		public uint			map_id;
		public byte[]		open_cond;

		public int key		{ get{ return (int)map_id; } }
	}

	//------------------------------------------------------------------------
	// 取得系
	//------------------------------------------------------------------------
	public QuestData[]	QuestDataList		{ get{ return m_QuestDataList.Array; } }
	public Purpose[]	PurposeList			{ get{ return m_PurposeList; } }
	public Reward[]		MainRewardList		{ get{ return m_MainRewardList.Array; } }
	public Reward[]		SubRewardList		{ get{ return m_SubRewardList.Array; } }
	public MapOpen[]	MapOpenList			{ get{ return m_MapOpenList.Array; } }

#if UNITY_EDITOR
	public TypeData[] GetDefTypeDataList( GDSQuestConfig.PPS_TYPE _type )
	{
		var matched_list = m_QuestDataList.Array.Select(x => x.type_data_list.FirstOrDefault(y => y.type == _type)).Where(type_data => type_data != null).ToArray();
		return matched_list;
	}
#endif
	
	public bool SetupPurpose( int _num, ref int _cnt )
	{
		m_PurposeList	= new Purpose[_num];

		_cnt = 0;

		return true;
	}
	public bool AddPurpose( Purpose _data, ref int _cnt )
	{
		if( m_PurposeList == null || _cnt >= m_PurposeList.Length )
		{
			return false;
		}

		m_PurposeList[_cnt++] = _data;

		return true;
	}
	public Purpose GetPurpose( int _idx )
	{
		if( m_PurposeList == null || _idx >= m_PurposeList.Length )
		{
			return null;
		}

		return m_PurposeList[_idx];
	}

	// NPC ID でクエストデータを検索
	public QuestData SearchQuestData( uint _npc_id )
	{
		return m_QuestDataList.Search((int)_npc_id);
	}

	public Reward SearchMainReward( byte _fame_rank )
	{
		uint	id = Reward.MakeID( 0, _fame_rank );
		return m_MainRewardList.Search((int)id);
	}
	public Reward SearchSubReward( uint _npc_id, byte _fame_rank )
	{
		uint	id = Reward.MakeID( _npc_id, _fame_rank );
		return m_SubRewardList.Search((int)id);
	}


	//------------------------------------------------------------------------
	// このマップがクエストに向かない状態かチェック
	public bool IsQuestMapOpen( uint _map_id )
	{
		MapOpen data = m_MapOpenList.Search((int)_map_id);
		if( data == null )
		{
			return true;
		}

		// 開放条件あり
		if( GameDataManager.Expression.Calc(data.open_cond) )
		{
			if( !GameDataManager.Expression.GetResult(0) )
			{
				return false;
			}
		}

		return true;

	}


	//------------------------------------------------------------------------
	// クエスト抽選結果
	public class RsltLotRandomQuest
	{
		public uint									npc_id;
		public GDSQuestConfig.PPS_TYPE				pps_type;
		public Purpose[]							pps_info;
		public uint									reward_money;
		public uint									reward_rank;
		public int									reward_idx;
		public int									bonus_idx;
		public ItemInfo[]							reward_item_list;
		public byte									need_job_lv;
	}

	// ランダムクエスト抽選
	public RsltLotRandomQuest LotRandomQuest( uint _npc_id )
	{
		//--------------------------------------------------
		// NPC のランダムクエストデータを探す
		//--------------------------------------------------
		QuestData		q_data	= SearchQuestData(_npc_id);
		if( q_data == null || q_data.type_data_list == null )
		{
			return null;
		}

		//--------------------------------------------------
		// できるクエストをタイプで数する
		//--------------------------------------------------
		List<GDSQuestConfig.PPS_TYPE>		type_list	= new List<GDSQuestConfig.PPS_TYPE>();

		foreach( TypeData type in q_data.type_data_list )
		{
			if( type_list.Contains(type.type) )
			{
				continue;
			}

			type_list.Add(type.type);
		}

		// そもそもクエスト無し
		if( type_list.Count <= 0 )
		{
			return null;
		}

		//--------------------------------------------------
		// その中でランダムでタイプを決め
		// さらにランダムレベルも決定しておく
		//--------------------------------------------------
		GDSQuestConfig.PPS_TYPE	rnd_type	= type_list[UnityEngine.Random.Range(0, type_list.Count)];

		byte[]	rnd_lv	= new byte[5];
		int idx = 0;
		rnd_lv[idx++] = PlayDataManager.PlayerData.PlayerStatus.CurJobLv;

		if( rnd_type == GDSQuestConfig.PPS_TYPE.OBTAIN )
		{
			for( int i = 0; i < 4; i++ )
			{
				rnd_lv[idx++] = PlayDataManager.PlayerData.PlayerStatus.GetGatherLv((PickingManager.PickingType)i, true);
			}
		}
		else if( rnd_type == GDSQuestConfig.PPS_TYPE.PRODUCT )
		{
			for( int i = 0; i < 4; i++ )
			{
				rnd_lv[idx++] = PlayDataManager.PlayerData.PlayerStatus.GetCreateLv((PuzzleManager.MakeType)i, true);
			}
		}

		int rnd_lv_range = UnityEngine.Random.Range( 0, GameDataManager.OutSideParam.Param.random_quest_lv_range + 1 );
		for( int i = 0; i < 5; i++ )
		{
			if( rnd_lv[i] <= 0 )
			{
				continue;
			}
			int lv	= rnd_lv[i] - rnd_lv_range;
			rnd_lv[i] = (lv < 1) ? (byte)1 : (byte)lv;
		}

		byte	min_need_rank	= 255;

		//--------------------------------------------------
		// 目的リストを作る
		//--------------------------------------------------
		List<UnityEngine.Vector3>	pps_list	= new List<UnityEngine.Vector3>();

		foreach( TypeData type in q_data.type_data_list )
		{
			if( type.type != rnd_type )
			{
				continue;
			}

			RankData	rank_data = type.SearchRankData(rnd_lv[type.sub_type]);
			if( rank_data == null )
			{
				continue;
			}

			bool		rank_ok	= false;

			int			pps_idx = rank_data.pps_idx;
			for( int i = 0; i < rank_data.pps_num; i++, pps_idx++ )
			{
				Purpose	 purpose = GetPurpose(pps_idx);
				if( purpose == null )
				{
					continue;
				}

				//--------------------------------------------------
				// できる条件成立チェック
				//--------------------------------------------------
				// 作成条件
					// 親クエスト
				if( purpose.parent_quest_id > 0 )
				{
					GDDQuestStatus.BaseStatus b_status = PlayDataManager.QuestStatus.GetBaseStatus(purpose.parent_quest_id);
					if( b_status != null )
					{
						if( !b_status.is_cleared )
						{
							continue;
						}
					}
				}
				// クエストタイプ別
				uint	map_id	= 0;
				uint	map_rank	= 0;
				switch( type.type )
				{
				case GDSQuestConfig.PPS_TYPE.OBTAIN_HUNT:
					map_id	 = (purpose.param_list.Length > 3)?purpose.param_list[3]:0;
					map_rank = (purpose.param_list.Length > 4)?purpose.param_list[4]:0;
					break;
				case GDSQuestConfig.PPS_TYPE.OBTAIN:
					uint	item_id	= (purpose.param_list.Length > 0)?purpose.param_list[0]:0;

					// 同じアイテムを取得するクエストは出ないようチェック
					if( pps_list.Exists( x => {
						Purpose	 check_pps = GetPurpose((int)x.x);
						if( check_pps == null )
						{
							return false;
						}
						if( check_pps.param_list.Length <= 0 )
						{
							return false;
						}

						if( check_pps.param_list[0] == item_id )
						{
							return true;
						}

						return false;

					} ) )
					{
						continue;
					}

					GDSItemConfig.BaseInfo	i_data	= GameDataManager.ItemConfig.SearchAll( item_id );
					if( i_data != null )
					{
						if( i_data.obtain_info != null )
						{
							map_id		= i_data.obtain_info.map_id;
							map_rank	= i_data.obtain_info.map_rank;
						}
					}


					break;
				case GDSQuestConfig.PPS_TYPE.HUNT:
					map_id	 = (purpose.param_list.Length > 2)?purpose.param_list[2]:0;
					map_rank = (purpose.param_list.Length > 3)?purpose.param_list[3]:0;
					break;

				case GDSQuestConfig.PPS_TYPE.TRANSPORT:
					map_id	 = (purpose.param_list.Length > 1)?purpose.param_list[1]:0;
					break;
				}
				// [.3] オブジェクトID だった場合もマップID化する
				uint	map_base_id = GDSMapConfig.GetMapBaseID(map_id);
				// マップが解放条件が立っていない場合は出さない
				if( !IsQuestMapOpen(map_base_id) )
				{
					continue;
				}
				GDSMapConfig.MapBase	m_data	= GameDataManager.MapConfig.SearchMapBase(map_base_id);
				if( m_data != null )
				{
					// 親エリアマップの解放条件が立っていない場合は出さない
					if( !IsQuestMapOpen(m_data.area_id) )
					{
						continue;
					}
					// まだ開放していないマップの場合は出さない
					if( !m_data.IsOpen() )
					{
						continue;
					}
					// ダンジョン指定有りの場合は、ダンジョンランクも開放しているか
					if( m_data.is_dungeon && map_rank > 1 )
					{
						// ランクダンジョン所持チェック
						DungeonState	d_status = PlayDataManager.DungeonStatus.GetDungeonState( map_id );
						if( d_status == null )
						{
							continue;
						}
						DungeonState.Rank d_rank = d_status.SearchRank((byte)(map_rank-1));
						if( d_rank == null )
						{
							continue;
						}
						if( !d_rank.IsClearedOnce )
						{
							continue;
						}

					}
				}

				pps_list.Add( new UnityEngine.Vector3( pps_idx, type.sub_type, rank_data.rank ) );

				rank_ok = true;

			}
			if( rank_ok && min_need_rank > rank_data.rank )
			{
				min_need_rank = rank_data.rank;
			}
		}

		// 目的が一個もでなかった
		if( pps_list.Count <= 0 )
		{
			return null;
		}

		RsltLotRandomQuest	rslt	= new RsltLotRandomQuest();
		rslt.npc_id		= _npc_id;
		rslt.pps_type	= rnd_type;

		//--------------------------------------------------
		// 目的の数を決定
		//--------------------------------------------------
		int			target_num	= 1;
		// 輸送の時は常に１個
		if( rnd_type != GDSQuestConfig.PPS_TYPE.TRANSPORT )
		{
			float[]	target_num_prob = { 40.0f , 40.0f ,20.0f };

			GDSBase.DataLot<int>	lot = new DataLot<int>();
			for( int i = 0; i < target_num_prob.Length; i++ )
			{
				lot.Add( i, target_num_prob[i] );
			}
			target_num = lot.Lot() + 1;
			// 採取でランクが低い場合は２個以上の目的
			if( rnd_type == GDSQuestConfig.PPS_TYPE.OBTAIN && 6 <= min_need_rank && min_need_rank < 16 )
			{
				if( target_num < 2 )
				{
					target_num = 2;
				}
			}
		}
		// 上限調整
		if( target_num > pps_list.Count )
		{
			target_num = pps_list.Count;
		}

		rslt.pps_info	= new GDSRandomQuestConfig.Purpose[target_num];

		//--------------------------------------------------
		// 目的からランダムで選ぶ
		//--------------------------------------------------
		byte	target_fame_rank	= 0;	// 目的の成功条件の最大名声ランク
		for( int i = 0; i < target_num; i++ )
		{
			UnityEngine.Vector3	data = pps_list[UnityEngine.Random.Range(0, pps_list.Count)];

			int			target_idx		= (int)data.x;
			int			target_sub_type	= (int)data.y;
			byte		target_lv		= (byte)data.z;

			rslt.pps_info[i] = GetPurpose(target_idx);

			// 採取の場合のみ
			// 対象によっては、ジョブレベルを必要とする
			if( target_sub_type == 0 )
			{
				if( target_lv > rslt.need_job_lv )
				{
					rslt.need_job_lv = target_lv;
				}
			}

			if( target_lv > target_fame_rank )
			{
				target_fame_rank = target_lv;
			}

			// ダブり防止
			pps_list.Remove(data);

			if( pps_list.Count <= 0 )
			{
				break;
			}

		}

		//--------------------------------------------------
		// プレイヤーの最大ランクを超えている場合
		// 報酬名声増減ランクは下げる
		// クリア実績はそのままのものが使われる
		//--------------------------------------------------
		if( target_fame_rank > PlayDataManager.PlayerData.PlayerStatus.FameLv )
		{
			target_fame_rank = PlayDataManager.PlayerData.PlayerStatus.FameLv;
		}

		byte reward_rank = (byte)((target_fame_rank-1)/5+1);
		rslt.reward_money	= (uint)(5*(reward_rank-1)+1)*(uint)GameDataManager.OutSideParam.Param.random_quest_reward_base_money;
		rslt.reward_rank	= reward_rank;

		//--------------------------------------------------
		// 報酬は初回クリア報酬と達成報酬をランダムで１個づつ
		//--------------------------------------------------
		List<ItemInfo>	reward_item_list = new List<ItemInfo>();

		// 初回クリア報酬
		//--------------------------------------------------
		Reward	m_reward	= SearchMainReward(reward_rank);
		if( m_reward != null )
		{
			if( m_reward.item_list != null )
			{
				rslt.reward_idx = UnityEngine.Random.Range(0, m_reward.item_list.Length);
				reward_item_list.Add( m_reward.item_list[rslt.reward_idx] );
			}
		}

		// 達成報酬
		//--------------------------------------------------
		Reward	s_reward	= SearchSubReward(_npc_id, reward_rank);
		if( s_reward != null )
		{
			if( s_reward.item_list != null )
			{
				rslt.bonus_idx = UnityEngine.Random.Range(0, s_reward.item_list.Length);
				reward_item_list.Add( s_reward.item_list[rslt.bonus_idx] );
			}
		}

		if( reward_item_list.Count > 0 )
		{
			rslt.reward_item_list = reward_item_list.ToArray();
		}

		return rslt;
	}

	//------------------------------------------------------------------------
	// impl GDSBase
	//------------------------------------------------------------------------
	public override void Build( byte[] _asset_bytes )
	{
		Clear();

		m_TmpBuildParam = new TmpBuildParam();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		m_TmpBuildParam = null;
	}
	// （データクリア
	public override void Clear()
	{
		m_QuestDataList.Clear();
		m_PurposeList	= null;
		m_MainRewardList.Clear();
		m_SubRewardList.Clear();
		m_MapOpenList.Clear();
	}

	//------------------------------------------------------------------------
	// 変数
	//------------------------------------------------------------------------
	private Collection<QuestData>		m_QuestDataList			= new Collection<QuestData>();
	private Purpose[]					m_PurposeList			= null;
	private Collection<Reward>			m_MainRewardList		= new Collection<Reward>();
	private Collection<Reward>			m_SubRewardList			= new Collection<Reward>();
	private Collection<MapOpen>			m_MapOpenList			= new Collection<MapOpen>();

	//------------------------------------------------------------------------
	// バイナリビルド処理タグ群
	//------------------------------------------------------------------------
	private class TmpBuildParam
	{
		public QuestData	LastQuest;
		public TypeData		LastType;
		public int			TypeCnt;
		public int			RankCnt;

		public int			PpsCnt;
	}

	private TmpBuildParam		m_TmpBuildParam;
	
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{	
		new ScriptInterpreter.Tag( RANDOM_QUEST_LIST_BEG ),
		new ScriptInterpreter.Tag( RANDOM_QUEST ),
		new ScriptInterpreter.Tag( RANDOM_QUEST_TYPE ),
		new ScriptInterpreter.Tag( RANDOM_QUEST_TYPE_RANK ),

		new ScriptInterpreter.Tag( RANDOM_QUEST_PPS_LIST_BEG ),
		new ScriptInterpreter.Tag( RANDOM_QUEST_PPS ),

		new ScriptInterpreter.Tag( RANDOM_QUEST_MAIN_REWARD_LIST_BEG ),
		new ScriptInterpreter.Tag( RANDOM_QUEST_MAIN_REWARD ),

		new ScriptInterpreter.Tag( RANDOM_QUEST_SUB_REWARD_LIST_BEG ),
		new ScriptInterpreter.Tag( RANDOM_QUEST_SUB_REWARD ),
		
		new ScriptInterpreter.Tag( RANDOM_QUEST_MAP_OPEN_LIST_BEG ),
		new ScriptInterpreter.Tag( RANDOM_QUEST_MAP_OPEN ),
	};

	//------------------------------------------------------------------------
	// クエスト
	//------------------------------------------------------------------------
	private static ScriptInterpreter.Result RANDOM_QUEST_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		int			pps_num		= _args[0].IntValue;
		GDSRandomQuestConfig	q_config	= (GDSRandomQuestConfig)_param;
		if( pps_num > 0 )
		{
			q_config.m_QuestDataList.Setup( pps_num );
		}

		return ScriptInterpreter.Result.OK;

	}

	private static ScriptInterpreter.Result RANDOM_QUEST( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 )
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		GDSRandomQuestConfig		q_config	= (GDSRandomQuestConfig)_param;

		QuestData	q_data	= new QuestData();
		q_data.npc_id			= (uint)_args[0].IntValue;

		int			type_num	= _args[1].IntValue;
		if( type_num > 0 )
		{
			q_data.SetupTypeData( type_num, ref q_config.m_TmpBuildParam.TypeCnt );
		}

		q_config.m_QuestDataList.Add( q_data.key, q_data );

		q_config.m_TmpBuildParam.LastQuest	= q_data;

		return ScriptInterpreter.Result.OK;
	}

	private static ScriptInterpreter.Result RANDOM_QUEST_TYPE( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 3 )
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		GDSRandomQuestConfig		q_config	= (GDSRandomQuestConfig)_param;
		if( q_config.m_TmpBuildParam.LastQuest != null )
		{
			TypeData	type_data	= new TypeData();
			type_data.type			= (GDSQuestConfig.PPS_TYPE)_args[0].IntValue;
			type_data.sub_type		= (byte)_args[1].IntValue;

			int			rank_num	= _args[2].IntValue;
			if( rank_num > 0 )
			{
				type_data.SetupRankData( rank_num, ref q_config.m_TmpBuildParam.RankCnt );
			}
			q_config.m_TmpBuildParam.LastQuest.AddTypeData( type_data, ref q_config.m_TmpBuildParam.TypeCnt );

			q_config.m_TmpBuildParam.LastType	= type_data;

		}

		return ScriptInterpreter.Result.OK;
	}

	private static ScriptInterpreter.Result RANDOM_QUEST_TYPE_RANK( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 3 )
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		GDSRandomQuestConfig		q_config	= (GDSRandomQuestConfig)_param;
		if( q_config.m_TmpBuildParam.LastType != null )
		{
			RankData	rank_data	= new RankData();
			rank_data.rank			= (byte)_args[0].IntValue;
			rank_data.pps_idx		= _args[1].IntValue;
			rank_data.pps_num		= (byte)_args[2].IntValue;

			q_config.m_TmpBuildParam.LastType.AddRankData( rank_data, ref q_config.m_TmpBuildParam.RankCnt );
		}

		return ScriptInterpreter.Result.OK;
	}

	//------------------------------------------------------------------------
	// 目的
	private static ScriptInterpreter.Result RANDOM_QUEST_PPS_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		int			pps_num		= _args[0].IntValue;
		GDSRandomQuestConfig	q_config	= (GDSRandomQuestConfig)_param;
		if( pps_num > 0 )
		{
			q_config.SetupPurpose( pps_num, ref q_config.m_TmpBuildParam.PpsCnt );
		}

		return ScriptInterpreter.Result.OK;

	}

	private static ScriptInterpreter.Result RANDOM_QUEST_PPS( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		int			idx = 0;

		Purpose	purpose = new Purpose();

		purpose.parent_quest_id		= (uint)_args[idx++].IntValue;
		int		param_num			= _args.Length-1;

		purpose.SetupParamList( param_num );
		
		for( int i = 0; i < param_num; i++ )
		{
			purpose.param_list[i]	= (uint)_args[idx++].IntValue;
		}

		GDSRandomQuestConfig	q_config	= (GDSRandomQuestConfig)_param;
		q_config.AddPurpose( purpose, ref q_config.m_TmpBuildParam.PpsCnt );

		return ScriptInterpreter.Result.OK;
	}

	//------------------------------------------------------------------------
	// リワード
	private static ScriptInterpreter.Result RANDOM_QUEST_MAIN_REWARD_LIST_BEG( object _param, ScriptArg[] _args )
	{
		GDSRandomQuestConfig	q_config	= (GDSRandomQuestConfig)_param;
		return _REWARD_LIST_BEG( q_config.m_MainRewardList, false, _param, _args );
	}

	private static ScriptInterpreter.Result RANDOM_QUEST_MAIN_REWARD( object _param, ScriptArg[] _args )
	{
		GDSRandomQuestConfig	q_config	= (GDSRandomQuestConfig)_param;
		return _REWARD( q_config.m_MainRewardList, false, _param, _args );
	}


	//------------------------------------------------------------------------
	private static ScriptInterpreter.Result RANDOM_QUEST_SUB_REWARD_LIST_BEG( object _param, ScriptArg[] _args )
	{
		GDSRandomQuestConfig	q_config	= (GDSRandomQuestConfig)_param;
		return _REWARD_LIST_BEG( q_config.m_SubRewardList, true, _param, _args );
	}

	private static ScriptInterpreter.Result RANDOM_QUEST_SUB_REWARD( object _param, ScriptArg[] _args )
	{
		GDSRandomQuestConfig	q_config	= (GDSRandomQuestConfig)_param;
		return _REWARD( q_config.m_SubRewardList, true, _param, _args );
	}

	//------------------------------------------------------------------------
	private static ScriptInterpreter.Result _REWARD_LIST_BEG( Collection<Reward> _list, bool _is_sub, object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		int			item_num		= _args[0].IntValue;
		if( item_num > 0 )
		{
			_list.Setup( item_num );
		}

		return ScriptInterpreter.Result.OK;

	}

	private static ScriptInterpreter.Result _REWARD( Collection<Reward> _list, bool _is_sub, object _param, ScriptArg[] _args )
	{
		if( _args.Length < (_is_sub?2:1) )
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		int			idx		= 0;
		uint		npc_id	= 0;
		if( _is_sub )
		{
			npc_id = (uint)_args[idx++].IntValue;
		}
		byte		fame_rank	= (byte)_args[idx++].IntValue;

		List<ItemInfo>	item_data_list	= new List<ItemInfo>();

		while( idx < _args.Length )
		{
			uint		item_id		= (uint)_args[idx++].IntValue;
			uint		item_num	= (uint)_args[idx++].IntValue;

			if( item_id == 0 )
			{
				continue;
			}
			
			ItemInfo	item_data	= new ItemInfo( item_id, (byte)item_num );

			item_data_list.Add( item_data );
		}

		Reward	r_data	= new Reward();
		r_data.id	= Reward.MakeID(npc_id,fame_rank);
		if( item_data_list.Count > 0 )
		{
			r_data.item_list	= item_data_list.ToArray();
		}

		_list.Add( r_data.key, r_data );

		return ScriptInterpreter.Result.OK;
	}
	
	//------------------------------------------------------------------------
	private static ScriptInterpreter.Result RANDOM_QUEST_MAP_OPEN_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 )
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		int			map_num		= _args[0].IntValue;
		if( map_num > 0 )
		{
			GDSRandomQuestConfig	q_config	= (GDSRandomQuestConfig)_param;
			q_config.m_MapOpenList.Setup( map_num );
		}

		return ScriptInterpreter.Result.OK;
	}

	private static ScriptInterpreter.Result RANDOM_QUEST_MAP_OPEN( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2)
		{
			return ScriptInterpreter.Result.PARAM_ERROR;
		}

		MapOpen	openData = new MapOpen();
		openData.map_id			= (uint)_args[0].IntValue;
		openData.open_cond		= GDSExpression.Decode( _args[1].StringValue );

		GDSRandomQuestConfig	m_config	= (GDSRandomQuestConfig)_param;
		m_config.m_MapOpenList.Add( openData.key, openData );

		return ScriptInterpreter.Result.OK;
	}

}
