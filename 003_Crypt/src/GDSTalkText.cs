/*
 * Parses dialogue lines from a script asset and stores them in one flat array, with a table that
 * maps each talk ID to a start offset and line count. The static Load helpers store the wanted
 * talk ID and NPC ID on the shared instance and then ask for an async load. Build runs the
 * interpreter with the tag handlers below; they keep only the blocks that match those IDs, or
 * every block whose NPC ID matches in load-all mode, and fill a temporary list. The accessors then
 * read the slice for the current talk ID. SetTalkID must be called before Build, and Build sets
 * both IDs back to zero afterwards.
 */
using System.Collections;
using System.Collections.Generic;

using TagFunc = ScriptInterpreter.TagFunc;
using Result = ScriptInterpreter.Result;

/*==========================================================================*/
/*!
  ゲーム内データ：トーク情報
*/
/*==========================================================================*/
public class GDSTalkText : GDSBase
{
	//=========================================================================
	// 定数
	//=========================================================================
	public enum DATA_TYPE
	{
		/// <summary>
		/// The Load helpers cast these values to uint and pass them as the path mode.
		/// </summary>
		QUEST,
		NPC,
		COMMON,
		PRINCESS,
		FIELD,
	}

	public enum TALKER_TYPE
	{
		/// <summary>
		/// The talker value comes from talker_type, or from talker_id when that is non-zero.
		/// </summary>
		NONE,		////< なし（システムメッセージ）
		SELF,		////< 自分
		PLAYER,		////< プレイヤー
		QUEST_REQUEST,	////< 依頼人
		QUEST_MEMBER1,	////< クエストメンバー１
		QUEST_MEMBER2,	////< クエストメンバー２
		QUEST_MEMBER3,	////< クエストメンバー３
		QUEST_MEMBER4,	////< クエストメンバー４
		QUEST_MEMBER5,	////< クエストメンバー５
		QUEST_REPORTED,	////< 報告者

		NUM,

		/// <summary>
		/// NPC_BEGIN equals PLAYER (2), which is the offset that TalkText.NPCType subtracts.
		/// </summary>
		NPC_BEGIN = PLAYER,	////< NPCを数値ではなく直接指定できるように
	}

	//=========================================================================
	// クラス
	//=========================================================================
	public class TalkText
	{
		/// <summary>
		/// This is the choice branch a line belongs to; GetNextTalkText only returns lines whose
		/// sel equals the requested one.
		/// </summary>
		public short						sel = 0;
		public short						talker_type = 0;
		/// <summary>
		/// When this is non-zero it replaces talker_type in TalkerType.
		/// </summary>
		public uint							talker_id = 0;
		public short						talker_face = 0;
		public string						text = string.Empty;
		/// <summary>
		/// Stays null unless command tags follow this line; RunTalkCmd skips lines where it is
		/// null.
		/// </summary>
		public GDSRunCmd.CallInfo[]			cmd_list = null;

		public TALKER_TYPE TalkerType
		{
			get
			{
				// For example, talker_type 3 with talker_id 0 gives QUEST_REQUEST, while talker_id
				// 5 gives the value 5 whatever the type is.
				return (0 < talker_id) ? (TALKER_TYPE)talker_id : (TALKER_TYPE)talker_type;
			}
		}

		public GDSQuestConfig.NPC_TYPE NPCType
		{
			get
			{
				// Shifts down by NPC_BEGIN; for example, talker_type 3 gives NPC_TYPE value 1.
				return (GDSQuestConfig.NPC_TYPE)talker_type - 2;
			}
		}

		public GDSCharaConfig.CHARA_FACE TalkerFace
		{
			get
			{
				return (GDSCharaConfig.CHARA_FACE)talker_face;
			}
		}
	}

	public class IndexInfo
	{
		/// <summary>
		/// This is the offset into m_TalkTextList of the first line that TALK_SET recorded for the
		/// ID.
		/// </summary>
		public int							index = 0;
		/// <summary>
		/// Counts the TALK_TEXT lines built while this ID was the last enabled one.
		/// </summary>
		public int							num = 0;
	}

	//=========================================================================
	// メンバ変数
	//=========================================================================
	private TalkText[]						m_TalkTextList = null;
	/// <summary>
	/// Entries are added only by TALK_SET during Build and are emptied by Clear.
	/// </summary>
	private Dictionary<uint, IndexInfo>		m_IndexTable = new Dictionary<uint, IndexInfo>();
	/// <summary>
	/// The talk ID is both the filter for the next Build and the key the accessors read; Build sets
	/// it back to 0.
	/// </summary>
	private uint							m_TalkID = 0;
	private uint							m_NpcID = 0;
	/// <summary>
	/// Build saves this flag and restores it around Clear, so the value set by LoadAllTalk survives
	/// the rebuild.
	/// </summary>
	private bool							m_IsLoadTalkAll = false;

	//=========================================================================
	// 関数
	//=========================================================================
	public TalkText[] TalkTextList
	{
		get
		{
			// In single-talk mode Build has set m_TalkID back to 0, which is normally not a key in
			// the table, so the whole array is returned; that array already holds only the
			// filtered talk.
			if(m_IndexTable.ContainsKey(m_TalkID))
			{
				// リストにインデックスの情報とトーク配列数がある場合
				var tmp_index = m_IndexTable[m_TalkID];
				var ret = new TalkText[tmp_index.num];
				// Returns a new array; changing it does not change the stored list.
				System.Array.Copy(m_TalkTextList, tmp_index.index, ret, 0, tmp_index.num);
				return ret;
			}
			return m_TalkTextList;
		}
	}

	public int TalkTextCnt
	{
		get
		{
			if(m_IndexTable.ContainsKey(m_TalkID))
			{
				// リストにインデックスの情報とトーク配列数がある場合
				return m_IndexTable[m_TalkID].num;
			}
			// Before any Build the list is null, so the count is 0.
			return (null != m_TalkTextList) ? m_TalkTextList.Length : 0;
		}
	}

	public TalkText GetTalkText(uint _idx)
	{
		// _idx counts from the start of the current talk, not from the start of the whole array.
		if(_idx >= TalkTextCnt)
		{
			return null;
		}
		// CurTalkIndex is 0 in single-talk mode, so there _idx indexes the array directly.
		return m_TalkTextList[CurTalkIndex + _idx];
	}

	public bool IsLoadTalkAll
	{
		get
		{
			return m_IsLoadTalkAll;
		}
	}

	public int CurTalkIndex
	{
		get
		{
			// Outside load-all mode the array holds only one talk, so that talk starts at offset
			// 0.
			if(!m_IsLoadTalkAll || !m_IndexTable.ContainsKey(m_TalkID))
			{
				return 0;
			}
			return m_IndexTable[m_TalkID].index;
		}
	}

	public void SetTalkID(uint _talk_id, uint _npc_id = 0)
	{
		m_TalkID = _talk_id;
		m_NpcID  = _npc_id;
	}

	public TalkText GetNextTalkText(ref uint _idx, ref uint _sel)
	{
		uint now_index = (uint)CurTalkIndex;
		for(uint i = _idx + 1; i < TalkTextCnt; ++i)
		{
			var text = m_TalkTextList[now_index + i];
			if(text.sel == _sel)
			{
				_idx = i;
				return m_TalkTextList[now_index + i];
			}
		}
		return null;
	}

	public IndexInfo SearchIndexInfo(uint _talk_id)
	{
		if(m_IndexTable.ContainsKey(_talk_id))
		{
			return m_IndexTable[_talk_id];
		}
		return null;
	}

	//=========================================================================
	// ビルド系
	//=========================================================================
	// タグ
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(TALK_SET),
		new ScriptInterpreter.Tag(TALK_SELECT),
		new ScriptInterpreter.Tag(TALK_CHARA),
		new ScriptInterpreter.Tag(TALK_FACE),
		new ScriptInterpreter.Tag(TALK_TEXT),
		new ScriptInterpreter.Tag(TALK_CMD_LIST_BEG),
		new ScriptInterpreter.Tag(TALK_CMD),
		new ScriptInterpreter.Tag("TALK_CMD_LIST_END", _DUMMY_FUNC),
	};

	// 作成用・一時領域
	private List<TalkText>	m_TmpTalkTextList		= new List<TalkText>();
	/// <summary>
	/// Holds the current sel, talker and face state between tags; TALK_TEXT copies it into each new
	/// line.
	/// </summary>
	private TalkText		m_TmpTalkText			= null;
	/// <summary>
	/// The most recently built line; command tags attach their commands to it.
	/// </summary>
	private TalkText		m_TmpLastTalkText		= null;
	/// <summary>
	/// The talk ID whose IndexInfo.num is increased by TALK_TEXT.
	/// </summary>
	private uint			m_TmpLastTalkID			= 0;
	/// <summary>
	/// True while the current TALK_SET block passes the talk ID and NPC ID filter; every handler
	/// ignores its tag while this is false.
	/// </summary>
	private bool			m_TmpEnableBuild		= false;
	/// <summary>
	/// A counter passed by ref to GDSRunCmd while command lists are being built.
	/// </summary>
	private int				m_TmpCmdCnt				= 0;

	// ビルド
	public override void Build(byte[] _asset_bytes)
	{
		// Clear sets the load-all flag to false, so the flag is saved here and restored
		// afterwards.
		bool tmp_is_load_all = m_IsLoadTalkAll;
		Clear();
		m_IsLoadTalkAll = tmp_is_load_all;

		// ビルド
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);

		// 固める
		m_TalkTextList = m_TmpTalkTextList.ToArray();

		// クリア
		ClearBuildTemp();
		// Both IDs go back to zero, so the Load helpers must set them again before the next Build.
		m_TalkID = 0;
		m_NpcID = 0;
	}

	// クリア
	public override void Clear()
	{
		m_TalkTextList = null;
		m_IndexTable.Clear();
		m_IsLoadTalkAll = false;
		ClearBuildTemp();
	}

	// クリア
	private void ClearBuildTemp()
	{
		m_TmpTalkTextList.Clear();
		m_TmpTalkText = null;
		m_TmpLastTalkText = null;
		m_TmpEnableBuild = false;
		m_TmpCmdCnt = 0;
		m_TmpLastTalkID = 0;
	}

	/*------------------------------------------------------------------------*/
	// タグ処理
	/*------------------------------------------------------------------------*/
	private static Result TALK_SET(System.Object _param, ScriptArg[] _args)
	{
		// The first argument is the talk ID; the second, optional argument is the NPC ID, which
		// defaults to 0.
		if(_args.Length < 1)
		{
			return Result.NG;
		}

		var tmp_text = (GDSTalkText)_param;
		var tmp_talk_id = (uint)_args[0].IntValue;
		var tmp_npc_id = 0u;
		if(_args.Length > 1)
		{
			tmp_npc_id = (uint)_args[1].IntValue;
		}

		// Example: with m_TalkID 10 and m_NpcID 0, the tag (10) enables the block but (10, 3) does
		// not. In load-all mode any talk ID passes, but the NPC ID must still match.
		tmp_text.m_TmpEnableBuild = ((tmp_text.m_TalkID == tmp_talk_id) || tmp_text.m_IsLoadTalkAll) 
									&& (tmp_text.m_NpcID == tmp_npc_id);

		if(tmp_text.m_TmpEnableBuild)
		{
			tmp_text.m_TmpLastTalkID = tmp_talk_id;
		}
		// If a talk ID appears again, the first offset is kept and later lines only add to num.
		if(tmp_text.m_TmpEnableBuild && !tmp_text.m_IndexTable.ContainsKey(tmp_talk_id))
		{
			// テーブルに持っていない場合はインデックス設定
			tmp_text.m_IndexTable.Add(
				tmp_talk_id,
				new IndexInfo{
					index	= tmp_text.m_TmpTalkTextList.Count,
				}
			);
		}

		// 一時情報
		if(null == tmp_text.m_TmpTalkText)
		{
			// Created only once and not reset by TALK_SET, so the sel and talker state carries
			// over into later blocks.
			tmp_text.m_TmpTalkText = new TalkText();
		}

		return Result.OK;
	}

	private static Result TALK_SELECT(System.Object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return Result.NG;
		}
		var tmp_text = (GDSTalkText)_param;

		if(tmp_text.m_TmpEnableBuild)
		{
			// Applies to every following TALK_TEXT until another TALK_SELECT.
			tmp_text.m_TmpTalkText.sel = (short)_args[0].IntValue;
		}

		return Result.OK;
	}

	private static Result TALK_CHARA(System.Object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return Result.NG;
		}
		var tmp_text = (GDSTalkText)_param;

		if(tmp_text.m_TmpEnableBuild)
		{
			tmp_text.m_TmpTalkText.talker_type = (short)_args[0].IntValue;
			// Cleared first, so a one-argument TALK_CHARA also removes an earlier talker_id
			// override.
			tmp_text.m_TmpTalkText.talker_id   = 0;
			if(_args.Length >= 2)
			{
				tmp_text.m_TmpTalkText.talker_id = (uint)_args[1].IntValue;
			}
		}

		return Result.OK;
	}

	private static Result TALK_FACE(System.Object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return Result.NG;
		}
		var tmp_text = (GDSTalkText)_param;

		if(tmp_text.m_TmpEnableBuild)
		{
			tmp_text.m_TmpTalkText.talker_face = (short)_args[0].IntValue;
		}

		return Result.OK;
	}

	private static Result TALK_TEXT(System.Object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return Result.NG;
		}
		var tmp_text = (GDSTalkText)_param;

		if(tmp_text.m_TmpEnableBuild)
		{
			// Copies the current state into a new line; after it is added, only talker_face goes
			// back to 0, while sel and the talker carry on.
			var tmp_talk = new TalkText();
			tmp_talk.sel			= tmp_text.m_TmpTalkText.sel;
			tmp_talk.talker_type	= tmp_text.m_TmpTalkText.talker_type;
			tmp_talk.talker_face	= tmp_text.m_TmpTalkText.talker_face;
			tmp_talk.talker_id		= tmp_text.m_TmpTalkText.talker_id;
			tmp_talk.text			= GDSText.ConvertString(_args[0].StringValue);

			// インデックス更新
			if(tmp_text.m_IndexTable.ContainsKey(tmp_text.m_TmpLastTalkID))
			{
				// Counts the line against the last enabled talk ID, so every line adds to that
				// ID's num.
				tmp_text.m_IndexTable[tmp_text.m_TmpLastTalkID].num++;
			}
			tmp_text.m_TmpTalkTextList.Add(tmp_talk);
			tmp_text.m_TmpLastTalkText = tmp_talk;

			// 選択肢以外は無効に
			tmp_text.m_TmpTalkText.talker_face = 0;
		}

		return Result.OK;
	}

	private static Result TALK_CMD_LIST_BEG(System.Object _param, ScriptArg[] _args)
	{
		var tmp_text = (GDSTalkText)_param;
		if(tmp_text.m_TmpEnableBuild && null != tmp_text.m_TmpLastTalkText)
		{
			// Ignored while the block is filtered out or before any line has been built.
			return GDSRunCmd._CALL_RUN_CMD_LIST_BEG(
						ref tmp_text.m_TmpLastTalkText.cmd_list, ref tmp_text.m_TmpCmdCnt,
						_param, _args
					);
		}
		return Result.OK;
	}

	private static Result TALK_CMD(System.Object _param, ScriptArg[] _args)
	{
		var tmp_text = (GDSTalkText)_param;
		if(tmp_text.m_TmpEnableBuild && null != tmp_text.m_TmpLastTalkText)
		{
			return GDSRunCmd._CALL_RUN_CMD(
						ref tmp_text.m_TmpLastTalkText.cmd_list, ref tmp_text.m_TmpCmdCnt,
						_param, _args
					);
		}
		return Result.OK;
	}

	/*------------------------------------------------------------------------*/
	// パス生成
	/*------------------------------------------------------------------------*/
	public static void LoadQuestTalk(GameDataManager.DataType _text_type, uint _quest_id, uint _talk_id)
	{
		// The ID is set before the load-all check, so an instance that already holds every talk
		// just switches its slice without reloading.
		GameDataManager.GetGameData<GDSTalkText>(_text_type).SetTalkID(_talk_id);
		// トーク全読み済み？
		if(GameDataManager.GetGameData<GDSTalkText>(_text_type).IsLoadTalkAll)
		{
			return;
		}

		// The language is always "ja" in every Load helper.
		var tmp_ext = new GameDataManager.MakePathExt{
			mode		= (uint)DATA_TYPE.QUEST,
			quest_id	= _quest_id,
			quest_ctgy	= (uint)GDSQuestConfig.GetCatergory(_quest_id),
			language	= "ja",
		};
		GameDataManager.LoadAsyncGameData(_text_type, tmp_ext);
	}

	public static void LoadNormalTalk(GameDataManager.DataType _text_type, uint _chara_id, uint _map_id, uint _talk_id)
	{
		GameDataManager.GetGameData<GDSTalkText>(_text_type).SetTalkID(_talk_id, _chara_id);
		// トーク全読み済み？
		if(GameDataManager.GetGameData<GDSTalkText>(_text_type).IsLoadTalkAll)
		{
			return;
		}
	
		GDSMapConfig.MapBase tmp_map = GameDataManager.MapConfig.SearchMapBase(_map_id);
		// When the map ID is unknown, nothing is loaded, but the talk ID and NPC ID stay set.
		if(null != tmp_map)
		{
			var tmp_ext = new GameDataManager.MakePathExt{
				mode		= (uint)DATA_TYPE.NPC,
				field_id	= tmp_map.field_id,
				map_id		= tmp_map.id,
				language	= "ja",
			};
			GameDataManager.LoadAsyncGameData(_text_type, tmp_ext);
		}
	}

	public static void LoadCommonTalk(GameDataManager.DataType _text_type, uint _chara_id, uint _talk_id)
	{
		GameDataManager.GetGameData<GDSTalkText>(_text_type).SetTalkID(_talk_id, _chara_id);
		// トーク全読み済み？
		if(GameDataManager.GetGameData<GDSTalkText>(_text_type).IsLoadTalkAll)
		{
			return;
		}

		var tmp_ext = new GameDataManager.MakePathExt{
			mode		= (uint)DATA_TYPE.COMMON,
			language	= "ja",
		};
		GameDataManager.LoadAsyncGameData(_text_type, tmp_ext);
	}

	public static void LoadPrincessTalk(GameDataManager.DataType _text_type, uint _chara_id, uint _talk_id)
	{
		GameDataManager.GetGameData<GDSTalkText>(_text_type).SetTalkID(_talk_id, _chara_id);
		// トーク全読み済み？
		if(GameDataManager.GetGameData<GDSTalkText>(_text_type).IsLoadTalkAll)
		{
			return;
		}

		var tmp_ext = new GameDataManager.MakePathExt{
			mode		= (uint)DATA_TYPE.PRINCESS,
			language	= "ja",
		};
		GameDataManager.LoadAsyncGameData(_text_type, tmp_ext);
	}

	public static void LoadFieldTalk(GameDataManager.DataType _text_type, uint _chara_id, uint _talk_id, uint _field_id)
	{
		GameDataManager.GetGameData<GDSTalkText>(_text_type).SetTalkID(_talk_id, _chara_id);
		// トーク全読み済み？
		if(GameDataManager.GetGameData<GDSTalkText>(_text_type).IsLoadTalkAll)
		{
			return;
		}

		var tmp_ext = new GameDataManager.MakePathExt{
			mode		= (uint)DATA_TYPE.FIELD,
			field_id	= _field_id,
			language	= "ja",
		};
		GameDataManager.LoadAsyncGameData(_text_type, tmp_ext);
	}

	public static void LoadAllTalk(GameDataManager.DataType _text_type, uint _chara_id, DATA_TYPE _data_type)
	{
		// Talk ID 0 is used here because, once load-all is set, TALK_SET ignores the talk ID and
		// filters only on the NPC ID.
		GameDataManager.GetGameData<GDSTalkText>(_text_type).SetTalkID(0, _chara_id);

		// トーク全読み込み
		GameDataManager.GetGameData<GDSTalkText>(_text_type).m_IsLoadTalkAll = true;

		var tmp_ext = new GameDataManager.MakePathExt{
			mode		= (uint)_data_type,
			language	= "ja",
		};
		GameDataManager.LoadAsyncGameData(_text_type, tmp_ext);
	}

	/*------------------------------------------------------------------------*/
	// クリア
	/*------------------------------------------------------------------------*/
	public static void ClearTalk(GameDataManager.DataType _text_type)
	{
		// Clears the data object for this type.
		GameDataManager.ClearGameData(_text_type);
	}

	/*------------------------------------------------------------------------*/
	// トークコマンドの実行
	/*------------------------------------------------------------------------*/
	public static IEnumerator RunTalkCmd(GameDataManager.DataType _text_type, uint _quest_id, uint _talk_id)
	{
		// The NPC ID is 0 here, and the load goes ahead even when the instance already holds every
		// talk.
		GameDataManager.GetGameData<GDSTalkText>(_text_type).SetTalkID(_talk_id);

		// トークを読んだことにして実行
		var tmp_ext = new GameDataManager.MakePathExt{
			quest_id	= _quest_id,
			quest_ctgy	= (uint)GDSQuestConfig.GetCatergory(_quest_id),
			language	= "ja",
		};
		// No mode is set on this path request, unlike the Load helpers.
		GameDataManager.LoadAsyncGameData(_text_type, tmp_ext);

		// 読込完了するまで待つ
		while(GameDataManager.IsLoadingGameData)
		{
			// Yields one frame at a time until the manager reports that loading has finished.
			yield return null;
		}

		// コマンド実行
		foreach(var tmp_talk in GameDataManager.GetGameData<GDSTalkText>(_text_type).TalkTextList)
		{
			// A null entry stops the walk through the remaining lines.
			if(null == tmp_talk)
			{
				break;
			}
			if(null == tmp_talk.cmd_list)
			{
				continue;
			}

			// Runs each line's command list in the order the lines appear in the talk.
			RunCmdScript.Run(tmp_talk.cmd_list, RunCmdScript.Type.Talk, null, true);
		}
	}
}
