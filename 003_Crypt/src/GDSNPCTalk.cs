/*
 * Holds per-NPC lists of talk entries parsed from a script asset and chooses which talk an NPC
 * should use now. Build clears the table and lets ScriptInterpreter.Parse run the static handlers
 * with this instance as _param; NPC_TALK remembers the NPC it created so the TALK_INFO lines after
 * it are added to that NPC's list. Selection walks an NPC's entries in stored order and tests each
 * condition through GameDataManager.Expression.
 */
using System;

/// <summary>
/// NPC会話制御データ
/// </summary>
public class GDSNPCTalk : GDSBase
{
	static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[] {
		new ScriptInterpreter.Tag( NPC_TALK_LIST_BEG),
		new ScriptInterpreter.Tag( NPC_TALK ),

		new ScriptInterpreter.Tag( TALK_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( TALK_INFO ),
	};

	public enum TalkType
	{
		Normal = 0,
		Once = 1,
		Special = 2,
	}

	public class TalkInfo
	{
		public UInt32		talk_id;
		public TalkType		talk_type;
		public byte[]		valid_cond;

		/// <summary>
		/// True only for the Once type; Normal and Special both give false.
		/// </summary>
		public bool	one_word { get { return (talk_type == TalkType.Once); } }
		public int	key { get { return (int)talk_id; } }
	}

	public class NPCTalk
	{
		public UInt32		npc_id;

		public Collection<TalkInfo> talk_list = new Collection<TalkInfo>();

		public int	key { get { return (int)npc_id; } }

		public TalkInfo[] TalkList {
			get {
				return talk_list.Array;
			}
		}

		public TalkInfo SearchTalk( uint _talk_id )
		{
			return talk_list.Search( (int)_talk_id );
		}

		/// <summary>
		/// 現在の会話データの取得
		/// </summary>
		/// <returns></returns>
		public TalkInfo SelectCurrentTalk()
		{
			// Returns the first entry not ruled out: an entry is skipped only when Calc succeeds
			// and result 0 is false, so an entry whose Calc fails is returned. For entries whose
			// conditions evaluate to false then true, the second is chosen; null means every entry
			// was ruled out or the list is empty.
			TalkInfo[] list = TalkList;
			foreach (TalkInfo info in list)
			{
				//会話条件判定無しは無条件に通過.
				if (GameDataManager.Expression.Calc(info.valid_cond) == true && GameDataManager.Expression.GetResult(0) == false)
				{
					continue;
				}
				return info;
			}
			return null;
		}

		/// <summary>
		/// 現在の特殊指定会話データの取得
		/// </summary>
		/// <returns></returns>
		public TalkInfo SelectSpecialTalk()
		{
			TalkInfo[] list = TalkList;
			foreach (TalkInfo info in list)
			{
				// Only Special entries are candidates here, whereas SelectCurrentTalk considers
				// entries of every type.
				if (info.talk_type != TalkType.Special)
				{
					continue;
				}
				//会話条件判定無しは無条件に通過.
				if (GameDataManager.Expression.Calc(info.valid_cond) == true && GameDataManager.Expression.GetResult(0) == false)
				{
					continue;
				}
				return info;
			}
			return null;
		}
	}

	private NPCTalk m_TmpLastNPCTalk;

	private Collection<NPCTalk> m_NPCTalkList = new Collection<NPCTalk>();


	public NPCTalk[] NPCTalkList
	{
		get {
			return m_NPCTalkList.Array;
		}
	}

	public NPCTalk SearchNPCTalk(uint _npc_id)
	{
		return m_NPCTalkList.Search((int)_npc_id);
	}

	/// <summary>
	/// 現在の会話データの取得
	/// </summary>
	/// <returns></returns>
	public TalkInfo SelectCurrentTalk(uint _npc_id)
	{
		NPCTalk npc_talk = SearchNPCTalk(_npc_id);
		if (npc_talk == null){
			return null;
		}

		// Returns null both when the NPC has no talk table and when none of its entries passes.
		return npc_talk.SelectCurrentTalk();
	}


	public override void Build( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		ClearBuildTemp();
	}
	
	public override void Clear()
	{
		m_NPCTalkList.Clear();
		ClearBuildTemp();
	}
	
	private void ClearBuildTemp()
	{
		m_TmpLastNPCTalk = null;
	}
	
	//--------------------------------------------------------------
	//解析処理
	//--------------------------------------------------------------
	private static ScriptInterpreter.Result NPC_TALK_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)  return ScriptInterpreter.Result.Failure;

		int num = _args[0].IntValue;
		if (num > 0){
			GDSNPCTalk this_ = (GDSNPCTalk)_param;
			this_.m_NPCTalkList.Setup(num);
		}
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result NPC_TALK(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)  return ScriptInterpreter.Result.Failure;

		NPCTalk info = new NPCTalk();
		info.npc_id = (UInt32)_args[0].IntValue;
		GDSNPCTalk this_ = (GDSNPCTalk)_param;
		this_.m_NPCTalkList.Add(info.key, info);
		this_.m_TmpLastNPCTalk = info;
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result TALK_INFO_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1)  return ScriptInterpreter.Result.Failure;

		int num = _args[0].IntValue;
		if (num > 0){
			GDSNPCTalk this_ = (GDSNPCTalk)_param;
			// A talk list line that comes before any NPC_TALK line is ignored, and so are the talk
			// lines that follow it.
			if( this_.m_TmpLastNPCTalk != null ){
				this_.m_TmpLastNPCTalk.talk_list.Setup(num);
			}
		}
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result TALK_INFO(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2)  return ScriptInterpreter.Result.Failure;

		GDSNPCTalk this_ = (GDSNPCTalk)_param;
		if( this_.m_TmpLastNPCTalk != null ){
			TalkInfo info = new TalkInfo();
			info.talk_id = (UInt32)_args[0].IntValue;
			info.talk_type = (TalkType)_args[1].IntValue;
			// Only the first two arguments are required; without the optional third, valid_cond
			// stays null.
			info.valid_cond = (_args.Length > 2) ? GDSExpression.Decode( _args[2].StringValue ) : null;
			this_.m_TmpLastNPCTalk.talk_list.Add( info.key, info );
		}
		return ScriptInterpreter.Result.Success;
	}

}
