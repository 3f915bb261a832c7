/*
 * Holds per-quest conversation data loaded from a script asset and picks which conversation
 * applies now. Build clears the tables and runs ScriptInterpreter over the bytes with the s_tag
 * handlers. QUEST_TALK sets the current quest (m_TmpLastQuestTalk), and the TALK_INFO and TALK_NPC
 * handlers fill that quest's talk list and NPC array, so those tags must follow their quest tag.
 * SelectCurrentTalk looks up the quest by id and returns its first talk whose phase window, NPC
 * slice and condition all match.
 */
using System;



// -------------------------------------------------
// クエスト会話情報
// -------------------------------------------------
public class GDSQuestTalk : GDSBase
{
	// =============================================
	// class
	// =============================================

	public class QuestTalk
	{
		// ---------------------------------------------
		// member variable
		// ---------------------------------------------

		public uint				quest_id;		//!< クエストID
		/// <summary>
		/// A flat NPC array shared by all talks of the quest. Each TalkInfo addresses its
		/// participants as the slice from npc_idx to npc_idx + npc_num.
		/// </summary>
		public TalkNpc[]		npc_List;		//!< NPC

		/// <summary>
		/// Keyed by talk_id through TalkInfo.key.
		/// </summary>
		public Collection<TalkInfo>		talk_list = new Collection<TalkInfo>();	//!< 会話情報リスト




		// ---------------------------------------------
		// accessor
		// ---------------------------------------------

		// Collection用
		public int			key				{ get{ return (int)this.quest_id; } }
		public TalkInfo[]	TalkList		{ get{ return this.talk_list.Array; } }



		// ---------------------------------------------
		// function
		// ---------------------------------------------

		// 会話情報の検索.
		public TalkInfo SearchTalk(uint _talk_id)
		{
			return this.talk_list.Search((int)_talk_id);
		}

		// 現在のフェイズに該当する会話の取得.
		public TalkInfo SelectCurrentTalk(byte _quest_phase, GDSQuestConfig.NPC_TYPE _npc_type)
		{
			// Talks are tried in array order and the first match wins, so earlier entries take
			// priority over later overlapping ones.
			foreach(TalkInfo talk in TalkList){
				// A start phase of 0 sets no lower bound; otherwise the quest phase must reach it.
				if(talk.start_phase_no > 0		&&
				   _quest_phase < talk.start_phase_no){
					continue;
				}
				// The end phase is exclusive, and 0 means no upper bound; for example, start 2 and
				// end 4 match phases 2 and 3. The one exception is phase 255 with end 255, which
				// is let through.
				if(!(_quest_phase == 255 && talk.end_phase_no == 255)		&&	// クリア状態に置けるのは、クリア状態だけ
				    talk.end_phase_no > 0		&&
				   _quest_phase >= talk.end_phase_no){
					continue;
				}


				// Exclusive end of this talk's NPC slice; npc_idx 2 with npc_num 3 covers indices
				// 2, 3 and 4.
				int		end_idx = talk.npc_idx + talk.npc_num;

				// NPC種別確認.
				if(SearchNpc(_npc_type, talk.npc_idx, end_idx) == null){
					continue;
				}


				// 発動条件確認.
				if(GameDataManager.Expression.Calc(talk.valid_cond)){
					if(!GameDataManager.Expression.GetResult(0)){
						continue;
					}
				}

				return talk;
			}

			return null;
		}



		// npc情報の構築開始.
		public bool SetupNpc(int _num, ref int _cnt)
		{
			// Allocates the array and resets the caller's counter, which AddNpc then advances.
			// While building, that counter is m_TmpNpcCnt.
			npc_List = new TalkNpc[_num];
			_cnt = 0;
			return true;
		}

		// npc情報の追加.
		public bool AddNpc(TalkNpc _type, ref int _cnt)
		{
			// Returns false without storing when no array was set up or it is already full, so
			// surplus NPC entries are dropped.
			if(npc_List == null || _cnt >= npc_List.Length){ return false; }

			npc_List[_cnt++] = _type;
			return true;
		}

		// npc情報の取得.
		public TalkNpc GetNpc(int _idx)
		{
			// Null for an index past the end, or when no array exists.
			if(npc_List == null || _idx >= npc_List.Length){ return null; }

			return npc_List[_idx];
		}

		// 種別で      NPC情報を探す.
		private TalkNpc SearchNpc(GDSQuestConfig.NPC_TYPE _npc_type, int _bgn_idx, int _end_idx)
		{
			// Null slots, left when fewer NPCs were added than declared, are skipped.
			for(int i = _bgn_idx; i < _end_idx; i++){
				TalkNpc	npc = GetNpc(i);
				if(npc == null){ continue; }
				if(npc.type == _npc_type){ return npc; }
			}

			return null;
		}
	}





	/// <summary>
	/// One NPC slot of a quest, holding only the NPC kind matched in SelectCurrentTalk.
	/// </summary>
	public class TalkNpc
	{
		// ---------------------------------------------
		// member variable
		// ---------------------------------------------

		public GDSQuestConfig.NPC_TYPE type;	//!< 会話対象種別
	}





	/// <summary>
	/// One conversation definition, keyed by talk_id in its quest's talk list.
	/// </summary>
	public class TalkInfo
	{
		// ---------------------------------------------
		// member variable
		// ---------------------------------------------

		public uint				talk_id;			//!< 会話ID

		public bool				one_word;			//!< 一言かどうか

		public short			npc_idx;			//!< 会話参加NPC先頭インデックス
		public short			npc_num;			//!< 会話参加NPC総数


		public byte				start_phase_no;		//!< 開始条件クエストフェイズ番号
		public byte				end_phase_no;		//!< 終了条件クエストフェイズ番号

		/// <summary>
		/// Decoded by GDSExpression.Decode at load time and evaluated through
		/// GameDataManager.Expression in SelectCurrentTalk.
		/// </summary>
		public byte[]			valid_cond;			//!< 発動条件(コンパイル済み)


		// ---------------------------------------------
		// accessor
		// ---------------------------------------------

		// Collection用
		public int			key				{ get{ return (int)this.talk_id; } }
	}







	// =============================================
	// member variable
	// =============================================

	private Collection<QuestTalk>	m_QuestTalkList = new Collection<QuestTalk>();

	/// <summary>
	/// The quest that TALK_INFO and TALK_NPC tags attach to during Build. While it is null, those
	/// tags store nothing.
	/// </summary>
	private QuestTalk		m_TmpLastQuestTalk;
	/// <summary>
	/// Fill position in that quest's NPC array, reset by TALK_NPC_LIST_BEG.
	/// </summary>
	private int				m_TmpNpcCnt;



	// =============================================
	// accessor
	// =============================================

	public QuestTalk[]				QuestTalkList		{ get{ return this.m_QuestTalkList.Array; } }


	// =============================================
	// function
	// =============================================

	public QuestTalk SearchQuestTalk(uint _quest_id)
	{
		return this.m_QuestTalkList.Search((int)_quest_id);
	}

	// クエストの現在会話情報の取得.
	public TalkInfo SelectCurrentTalk(uint _quest_id, byte _quest_phase, GDSQuestConfig.NPC_TYPE _npc_type)
	{
		QuestTalk	talk_info = SearchQuestTalk(_quest_id);
		if(talk_info == null){ return null; }

		return talk_info.SelectCurrentTalk(_quest_phase, _npc_type);
	}



	// =============================================
	// override function
	// =============================================

	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first drops tables from an earlier build. Clearing the temps afterwards keeps
		// no reference to the last quest once parsing ends.
		Clear();

		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);

		ClearBuildTemp();
	}

	override public void Clear()
	{
		this.m_QuestTalkList.Clear();

		ClearBuildTemp();
	}




	// =============================================
	// private function
	// =============================================

	private void ClearBuildTemp()
	{
		this.m_TmpLastQuestTalk	= null;
		this.m_TmpNpcCnt		= 0;
	}



	// =============================================
	// tag
	// =============================================

	private static readonly ScriptInterpreter.Tag[]	s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(QUEST_TALK_LIST_BEG),
		new ScriptInterpreter.Tag(QUEST_TALK),
		new ScriptInterpreter.Tag("QUEST_TALK_LIST_END", _DUMMY_FUNC),

		new ScriptInterpreter.Tag(TALK_INFO_LIST_BEG),
		new ScriptInterpreter.Tag(TALK_INFO),
		new ScriptInterpreter.Tag("TALK_INFO_LIST_END", _DUMMY_FUNC),

		new ScriptInterpreter.Tag(TALK_NPC_LIST_BEG),
		new ScriptInterpreter.Tag(TALK_NPC),
		new ScriptInterpreter.Tag("TALK_NPC_LIST_END", _DUMMY_FUNC),
	};




	//**
	private static ScriptInterpreter.Result QUEST_TALK_LIST_BEG(object _param, ScriptArg[] _args)
	{
		// Only a positive count is passed to Setup.
		if(_args.Length < 1){ return ScriptInterpreter.Result.ARGV_FEW; }

		int			num = _args[0].IntValue;

		if(num > 0){
			GDSQuestTalk			dat = (GDSQuestTalk)_param;

			dat.m_QuestTalkList.Setup(num);
		}

		return ScriptInterpreter.Result.SUCCESS;
	}


	//**
	private static ScriptInterpreter.Result QUEST_TALK(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1){ return ScriptInterpreter.Result.ARGV_FEW; }

		QuestTalk		talk_info = new QuestTalk();

		talk_info.quest_id	= (uint)_args[0].IntValue;

		GDSQuestTalk			dat = (GDSQuestTalk)_param;

		// Becomes the current quest for the talk and NPC tags that follow.
		dat.m_QuestTalkList.Add(talk_info.key, talk_info);
		dat.m_TmpLastQuestTalk = talk_info;


		return ScriptInterpreter.Result.SUCCESS;
	}




	//**
	private static ScriptInterpreter.Result TALK_INFO_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1){ return ScriptInterpreter.Result.ARGV_FEW; }

		int			num = _args[0].IntValue;

		if(num > 0){
			GDSQuestTalk			dat = (GDSQuestTalk)_param;

			if(dat.m_TmpLastQuestTalk != null){
				dat.m_TmpLastQuestTalk.talk_list.Setup(num);
			}
		}

		return ScriptInterpreter.Result.SUCCESS;
	}


	//**
	private static ScriptInterpreter.Result TALK_INFO(object _param, ScriptArg[] _args)
	{
		// Expects seven arguments: talk id, one-word flag, NPC start index, NPC count, start
		// phase, end phase and the encoded condition string.
		if(_args.Length < 7){ return ScriptInterpreter.Result.ARGV_FEW; }

		GDSQuestTalk	dat = (GDSQuestTalk)_param;

		if(dat.m_TmpLastQuestTalk != null){
			TalkInfo		talk_info = new TalkInfo();

			talk_info.talk_id		= (uint)_args[0].IntValue;

			talk_info.one_word		= _args[1].BoolValue;
			talk_info.npc_idx		= (short)_args[2].IntValue;
			talk_info.npc_num		= (short)_args[3].IntValue;

			talk_info.start_phase_no= (byte)_args[4].IntValue;
			talk_info.end_phase_no	= (byte)_args[5].IntValue;

			talk_info.valid_cond	= GDSExpression.Decode(_args[6].StringValue);

			dat.m_TmpLastQuestTalk.talk_list.Add(talk_info.key, talk_info);
		}

		return ScriptInterpreter.Result.SUCCESS;
	}




	//**
	private static ScriptInterpreter.Result TALK_NPC_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1){ return ScriptInterpreter.Result.ARGV_FEW; }

		int			num  = _args[0].IntValue;

		if(num > 0){
			GDSQuestTalk	dat = (GDSQuestTalk)_param;

			if(dat.m_TmpLastQuestTalk != null){
				// Passes the build counter by ref, so the following TALK_NPC tags fill from index
				// 0.
				dat.m_TmpLastQuestTalk.SetupNpc(num, ref dat.m_TmpNpcCnt);
			}
		}

		return ScriptInterpreter.Result.SUCCESS;
	}


	//**
	private static ScriptInterpreter.Result TALK_NPC(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1){ return ScriptInterpreter.Result.ARGV_FEW; }

		GDSQuestTalk	dat = (GDSQuestTalk)_param;

		if(dat.m_TmpLastQuestTalk != null){
			TalkNpc		info = new TalkNpc();

			info.type = (GDSQuestConfig.NPC_TYPE)_args[0].IntValue;

			// A false return from AddNpc is not passed on, and the tag still reports SUCCESS.
			dat.m_TmpLastQuestTalk.AddNpc(info, ref dat.m_TmpNpcCnt);
		}


		return ScriptInterpreter.Result.SUCCESS;
	}
}
