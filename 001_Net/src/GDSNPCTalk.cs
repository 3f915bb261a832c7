/*
 * Loads, from a tag script, the talk entries for each NPC and picks the talk that applies now.
 * Build clears the table and parses the bytes with the four static handlers. NPC_TALK creates an
 * NPC's list and makes it current in m_TmpLastNPCTalk. The TALK_INFO_LIST.BEG and TALK_INFO tags
 * that follow size and fill that list. At run time, SelectCurrentTalk finds the NPC by ID and
 * returns its first talk whose condition passes.
 */
using UnityEngine;


public class GDSNPCTalk : GDSBase
{
	//================================================================
	// 定数.
	//----------------------------------------------------------------
	/** 会話の種類 */
	public enum TalkType
	{
		Normal = 0,		// 通常.
		Once,			// 一度のみ.
		Special,		// 特別会話（合言葉など）
		Exchange,		// 手紙ゲットキー合言葉会話
	};
	//................................................................
	/** 会話メッセージ情報 */
	public class TalkInfo
	{
		/** 会話ID */
		public uint   talk_id;
		
		/** メッセージタイプ */
		public TalkType  talk_type;
			
		/** 表示条件 */
		public byte[] valid_cond = null;
		
		/// <summary>
		/// True only for the Once type.
		/// </summary>
		public bool one_word{ get{ return talk_type == TalkType.Once; } }
		
		/// <summary>
		/// Key inside the NPC's talk_list, used by SearchTalk with the same int cast.
		/// </summary>
		public int key { get{ return (int)talk_id; } }
	}
	//................................................................
	/** NPCの会話リスト */
	public class NPCTalk
	{
		/** NPCのコード */
		public uint   npc_id;

		/** 会話情報 */
		public Collection<TalkInfo> talk_list = new Collection<TalkInfo>();
		
		public int key { get{ return (int)npc_id; } }

		public TalkInfo[] TalkList { get{ return talk_list.Array; } }

		public TalkInfo SearchTalk( uint _talk_id )
		{
			return talk_list.Search( (int)_talk_id );
		}
		
		public TalkInfo SelectCurrentTalk()
		{
			// Takes talks in the order TalkList returns them, of any type, and returns the first
			// one that passes. An entry passes when Calc returns false or result slot 0 reads
			// true. Null is returned when nothing passes.
			foreach( TalkInfo info in TalkList ){
				if( !GameDataCommon.Expression.Calc( info.valid_cond ) || GameDataCommon.Expression.GetResult( 0 ) )
				{
					return info;
				}
			}
			
			return null;
		}

		public TalkInfo SelectSpecialTalk()
		{
			foreach( TalkInfo info in TalkList ){
				// Only Special talks are tested here, with the same pass rule as
				// SelectCurrentTalk.
				if( info.talk_type != TalkType.Special ){ continue; }
				
				if( !GameDataCommon.Expression.Calc( info.valid_cond ) || GameDataCommon.Expression.GetResult( 0 ) )
				{
					return info;
				}
			}
			
			return null;
		}
	}
	//================================================================
	/** NPCの会話リスト */
	private Collection<NPCTalk> m_NPCTalkList = new Collection<NPCTalk>();
	public NPCTalk[] NPCTalkList { get{ return m_NPCTalkList.Array; } }
	/** ビルド中の最後のNPC会話 */
	private NPCTalk m_TmpLastNPCTalk;
	
	/**
	 * リストから会話情報の検索.
	 */
	public NPCTalk SearchNPCTalk( uint _npc_id )
	{
		return m_NPCTalkList.Search( (int)_npc_id );
	}
	
	//----------------------------------------------------------------
	/**
	 * 現在の会話情報の選択.
	 */
	public TalkInfo SelectCurrentTalk( uint _npc_id )
	{
		NPCTalk talk = SearchNPCTalk( _npc_id );
		// An unknown NPC ID gives null rather than an error.
		if( talk == null ){ return null; }
		
		return talk.SelectCurrentTalk();
	}

	//----------------------------------------------------------------
	/**
	 * ビルド実行
	 */
	public override void Build( byte[] _asset_bytes )
	{
		// Clears before parsing, so a rebuild starts from an empty table and no parent talk.
		Clear();
		
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		
		ClearBuildTemp();
	}
	/**
	 * データの解放
	 */
	public override void Clear()
	{
		m_NPCTalkList.Clear();
		ClearBuildTemp();
	}

	/**
	 * ビルド中に使用した作業用メモリの解放
	 */
	private void ClearBuildTemp()
	{
		m_TmpLastNPCTalk = null;
	}
	
	//================================================================
	// パーサー用.
	//----------------------------------------------------------------
	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( NPC_TALK_LIST_BEG  ),
		new ScriptInterpreter.Tag( NPC_TALK           ),
		new ScriptInterpreter.Tag( TALK_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( TALK_INFO          ),
	};
	//................................................................
	/** NPC_TALK_LIST.BEG */
	static ScriptInterpreter.Result NPC_TALK_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		int num = _args[0].IntValue;
		if( num > 0 )
		{
			GDSNPCTalk self = (GDSNPCTalk)_param;
			// A count of zero or less leaves the list without Setup.
			self.m_NPCTalkList.Setup( num );
		}
		return ScriptInterpreter.Result.Success;
	}

	/** NPC_TALK */
	static ScriptInterpreter.Result NPC_TALK( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		
		NPCTalk item = new NPCTalk();
		item.npc_id = (uint)_args[0].IntValue;

		GDSNPCTalk self = (GDSNPCTalk)_param;
		self.m_NPCTalkList.Add( item.key, item );
		self.m_TmpLastNPCTalk = item;

		return ScriptInterpreter.Result.Success;
	}
	
	/** TALK_INFO_LIST.BEG */
	static ScriptInterpreter.Result TALK_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		int num = _args[0].IntValue;
		if( num > 0 )
		{
			GDSNPCTalk self = (GDSNPCTalk)_param;
			if( self.m_TmpLastNPCTalk != null )
			{
				// Sizes the talk list of the last NPC_TALK. The tag is ignored when no NPC_TALK
				// came before it.
				self.m_TmpLastNPCTalk.talk_list.Setup( num );
			}
		}
		return ScriptInterpreter.Result.Success;
	}
	
	/** TALK_INFO */
	static ScriptInterpreter.Result TALK_INFO( object _param, ScriptArg[] _args )
	{
		// Needs an ID and a type. A third argument, if present, is the condition.
		if( _args.Length < 2 ){ return ScriptInterpreter.Result.Failure; }
		
		GDSNPCTalk self = (GDSNPCTalk)_param;
		if( self.m_TmpLastNPCTalk != null )
		{
			TalkInfo item = new TalkInfo();
			item.talk_id   = (uint)_args[0].IntValue;
			// The int goes straight into TalkType: 0 Normal, 1 Once, 2 Special, 3 Exchange.
			item.talk_type = (TalkType)_args[1].IntValue;
			if( _args.Length > 2 )
			{
				// Without a third argument, valid_cond stays null.
				item.valid_cond = GDSExpression.Decode( _args[2].StringValue );
			}
			
			// The talk goes into the last NPC's list. A talk that arrives before any NPC_TALK is
			// not stored.
			self.m_TmpLastNPCTalk.talk_list.Add( item.key, item );
		}
		return ScriptInterpreter.Result.Success;
	}
	
	//================================================================
}
