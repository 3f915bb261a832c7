/*
 * Loads flag definitions from a script asset and answers lookups on them. Build clears the four
 * flag collections and runs ScriptInterpreter.Parse with this instance as the parameter. Parse
 * calls the static tag handlers listed in s_tag, which fill the collections and the recover list.
 * They also fill the LocalExt of the most recent flag through m_TmpBuildParam, which exists only
 * while Build runs. Afterwards flags are found by ID or CRC, CalcRecoverFlag writes global bit
 * flags whose recover condition holds, and LocalExt.CheckCond tests a local flag's quest,
 * expression and special conditions against play data; static helpers turn lock and unlock message
 * types into text IDs and window parameters.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// グローバルフラグ、ローカルフラグ.
/// </summary>
public class GDSFlagConfig : GDSBase
{
	// スクリプトタグ.
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(GLOBAL_BIT_FLAG_LIST_BEG),			// グローバルビットフラグリスト宣言.
		new ScriptInterpreter.Tag(GLOBAL_BIT_FLAG),						// グローバルビットフラグ.
		new ScriptInterpreter.Tag(GLOBAL_INT_FLAG_LIST_BEG),			// グローバル整数フラグリスト宣言.
		new ScriptInterpreter.Tag(GLOBAL_INT_FLAG),						// グローバル整数フラグ.
		new ScriptInterpreter.Tag(GLOBAL_TIME_FLAG_LIST_BEG),			// グローバル時間フラグリスト宣言.
		new ScriptInterpreter.Tag(GLOBAL_TIME_FLAG),					// グローバル時間フラグ.

		new ScriptInterpreter.Tag(LOCAL_BIT_FLAG_LIST_BEG),				// ローカルビットフラグリスト宣言.
		new ScriptInterpreter.Tag(LOCAL_BIT_FLAG),						// ローカルビットフラグ.
		new ScriptInterpreter.Tag(LOCAL_BIT_FLAG_QUEST_COND_LIST_BEG),	// ローカルビットフラグのクエスト条件リスト宣言.
		new ScriptInterpreter.Tag(LOCAL_BIT_FLAG_QUEST_COND),			// ローカルビットフラグのクエスト条件.
		new ScriptInterpreter.Tag(LOCAL_BIT_FLAG_SPECIAL_COND),			// ローカルビットフラグの特殊条件.
		new ScriptInterpreter.Tag(LOCAL_BIT_FLAG_MESSAGE),				// ローカルビットフラグのメッセージ.

		new ScriptInterpreter.Tag(FLAG_RECOVER_FLAG_LIST_BEG),			// フラグ復元宣言.
		new ScriptInterpreter.Tag(FLAG_RECOVER_FLAG),					// フラグ復元.
	};

	/// <summary>
	/// フラグリストを返す.
	/// </summary>
	public FlagInfo[] GlobalBitFlagList
	{
		get
		{
			return m_GlobalBitFlagList.Array;
		}
	}

	/// <summary>
	/// フラグリストを返す.
	/// </summary>
	public FlagInfo[] GlobalIntFlagList
	{
		get
		{
			return m_GlobalIntFlagList.Array;
		}
	}

	/// <summary>
	/// フラグリストを返す.
	/// </summary>
	public FlagInfo[] GlobalTimeFlagList
	{
		get
		{
			return m_GlobalTimeFlagList.Array;
		}
	}

	/// <summary>
	/// フラグリストを返す.
	/// </summary>
	public FlagInfo[] LocalBitFlagList
	{
		get
		{
			return m_LocalBitFlagList.Array;
		}
	}

	/// <summary>
	/// フラグリカバーリストを返す.
	/// </summary>
	public FlagRecover[] FlagRecoverList
	{
		get
		{
			// ToArray returns a new array, so changes to the returned array do not reach
			// m_FlagRecoverList.
			return m_FlagRecoverList.ToArray();
		}
	}

	/// <summary>
	/// ロックメッセージ ID テンプレート.
	/// </summary>
	private static readonly string LOCK_MSG_TEXT_ID_TMPL = "lock_msg_";

	/// <summary>
	/// アンロックメッセージ ID テンプレート.
	/// </summary>
	private static readonly string UNLOCK_MSG_TEXT_ID_TMPL = "unlock_msg_";

	/// <summary>
	/// 指定のフラグリストを返す.
	/// </summary>
	private Collection2<FlagInfo> GetFlagList( FLAG_TYPE _type )
	{
		// Each FLAG_TYPE maps to its own collection. NUM, or any value outside the four, yields
		// null, which the searches treat as not found and the tag handlers as INVALID.
		switch( _type ) {
		case FLAG_TYPE.GLOBAL_BIT:	return m_GlobalBitFlagList;
		case FLAG_TYPE.GLOBAL_INT:	return m_GlobalIntFlagList;
		case FLAG_TYPE.GLOBAL_TIME:	return m_GlobalTimeFlagList;
		case FLAG_TYPE.LOCAL_BIT:	return m_LocalBitFlagList;
		}
		return null;
	}

	/// <summary>
	/// フラグ復元リストを返す.
	/// </summary>
	private List<FlagRecover> GetFlagRecoverList()
	{
		// Returns the live list, not a copy, so the recover tag handlers add to it directly.
		return m_FlagRecoverList;
	}

	/// <summary>
	/// フラグ情報サーチ.
	/// </summary>
	public FlagInfo SearchFlagInfo( FLAG_TYPE _type, string _id )
	{
		Collection2<FlagInfo> collection = GetFlagList( _type );
		// An unknown type gives null here instead of an exception.
		if ( collection == null ) return null;
		return collection.Search( _id );
	}

	/// <summary>
	/// フラグ情報サーチ.
	/// </summary>
	public FlagInfo SearchFlagInfoByCRC( FLAG_TYPE _type, uint _id_crc )
	{
		Collection2<FlagInfo> collection = GetFlagList( _type );
		if ( collection == null ) return null;
		// Only flags added with a nonzero CRC can be found this way.
		return collection.SearchByCRC( _id_crc );
	}

	/// <summary>
	/// フラグインデックスサーチ.
	/// </summary>
	public int SearchFlagIndex( FLAG_TYPE _type, string _id )
	{
		FlagInfo info = SearchFlagInfo( _type, _id );
		// -1 means no such flag. The index comes from the script's second argument, so it need not
		// match the flag's position in the collection.
		return ( info != null ) ? info.index : -1;
	}

	/// <summary>
	/// フラグインデックスサーチ.
	/// </summary>
	public int SearchFlagIndexByCRC( FLAG_TYPE _type, uint _id_crc )
	{
		FlagInfo info = SearchFlagInfoByCRC( _type, _id_crc );
		return ( info != null ) ? info.index : -1;
	}

	/// <summary>
	/// リカバーフラグの状態を再計算.
	/// </summary>
	public void CalcRecoverFlag()
	{
		// Entries are applied in list order, so a later entry for the same ID is applied after an
		// earlier one.
		foreach( FlagRecover recover in m_FlagRecoverList ) {
			// Calc must succeed and result 0 must be true. If Calc fails the entry is skipped,
			// which is the reverse of CheckCond, where a failed Calc lets the check go on.
			if ( GameDataManager.Expression.Calc( recover.valid_cond ) && 
				 GameDataManager.Expression.GetResult( 0 ) ) {
				// The ID must name a declared global bit flag, and entries for unknown IDs are
				// ignored. Only the sign of the index is used.
				int idx = SearchFlagIndex( FLAG_TYPE.GLOBAL_BIT, recover.id );
				if ( idx >= 0 ) {
					PlayDataManager.FlagStatus.SetGlobalBitFlag( recover.id, recover.value );
				}
			}
		}
	}

	/// <summary>
	/// ビルド.
	/// </summary>
	public override void Build( byte[] _asset_bytes )
	{
		// Clear runs first so that a rebuild does not add to the flags of an earlier asset.
		Clear();

		// The handlers read m_TmpBuildParam without a null check, so they only work while Parse
		// runs inside Build.
		m_TmpBuildParam = new TmpBuildParam();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		m_TmpBuildParam = null;

		// テーブル確認.
		FlagInfo[] arr = m_LocalBitFlagList.Array;
	}

	/// <summary>
	/// クリア.
	/// </summary>
	public override void Clear()
	{
		// Each Collection2.Clear also empties that collection's CRC table.
		m_GlobalBitFlagList.Clear();
		m_GlobalIntFlagList.Clear();
		m_GlobalTimeFlagList.Clear();
		m_LocalBitFlagList.Clear();
	}

	/// <summary>
	/// 構築時の一時パラメータ.
	/// </summary>
	private TmpBuildParam m_TmpBuildParam;

	/// <summary>
	/// フラグリスト.
	/// </summary>
	private Collection2<FlagInfo> m_GlobalBitFlagList = new Collection2<FlagInfo>();

	/// <summary>
	/// フラグリスト.
	/// </summary>
	private Collection2<FlagInfo> m_GlobalIntFlagList = new Collection2<FlagInfo>();

	/// <summary>
	/// フラグリスト.
	/// </summary>
	private Collection2<FlagInfo> m_GlobalTimeFlagList = new Collection2<FlagInfo>();

	/// <summary>
	/// フラグリスト.
	/// </summary>
	private Collection2<FlagInfo> m_LocalBitFlagList = new Collection2<FlagInfo>();

	/// <summary>
	/// フラグ復元リスト.
	/// </summary>
	private List<FlagRecover> m_FlagRecoverList = new List<FlagRecover>();

	/// <summary>
	/// フラグリスト宣言の共通処理.
	/// </summary>
	private static ScriptInterpreter.Result _FLAG_BASE_LIST_BEG( FLAG_TYPE _type, object _param, ScriptArg[] _args )
	{
		// Argument 0 is the declared count. A count of zero or less skips Setup.
		if ( _args.Length < 1 ) return ScriptInterpreter.Result.INVALID;

		// _param is the instance that Build passed to Parse.
		GDSFlagConfig config = (GDSFlagConfig)_param;
		Collection2<FlagInfo> list = config.GetFlagList( _type );
		if ( list == null ) return ScriptInterpreter.Result.INVALID;

		int num = _args[0].IntValue;
		if ( num > 0 ) {
			list.Setup( num );
		}

		return ScriptInterpreter.Result.CONTINUE;
	}

	/// <summary>
	/// フラグの共通処理.
	/// </summary>
	private static ScriptInterpreter.Result _FLAG_BASE( FLAG_TYPE _type, object _param, ScriptArg[] _args )
	{
		// The arguments are: 0 the ID, 1 the index, optional 2 the CRC, and from 3 the local
		// extension's value and encoded expression.
		if ( _args.Length < 2 ) return ScriptInterpreter.Result.INVALID;

		GDSFlagConfig config = (GDSFlagConfig)_param;
		Collection2<FlagInfo> list = config.GetFlagList( _type );
		if ( list == null ) return ScriptInterpreter.Result.INVALID;

		FlagInfo info = new FlagInfo();
		info.id		= _args[0].StringValue;
		info.index	= _args[1].IntValue;
		if ( _args.Length > 2 ) {
			// A CRC of 0 means the flag gets no entry in the CRC table.
			info.id_crc	= (uint)_args[2].IntValue;
		}
		if ( _args.Length > 3 ) {
			// Only flags with more than three arguments get a LocalExt. Every other flag keeps
			// local_info null.
			info.local_info		= new LocalExt();
			info.local_info.val	= _args[3].IntValue;
			info.local_info.cond	= GDSExpression.Decode( _args[4].StringValue );
		}
		// This is set for every flag. A flag without the extension therefore resets LastLocalExt
		// to null, and the quest, special and message tags that follow are ignored until the next
		// extended flag.
		config.m_TmpBuildParam.LastLocalExt = info.local_info;

		// The key is the hash of the ID. Add reports failure through its result, which is not
		// checked here, and it registers the CRC only when the base add succeeds.
		list.Add( info.key, info.id_crc, info );

		return ScriptInterpreter.Result.CONTINUE;
	}

	/// <summary>
	/// グローバルビットフラグリスト宣言.
	/// </summary>
	private static ScriptInterpreter.Result GLOBAL_BIT_FLAG_LIST_BEG( object _param, ScriptArg[] _args )
	{
		// Each s_tag entry refers to one of these handlers, and each handler passes its own
		// FLAG_TYPE to the shared code.
		return _FLAG_BASE_LIST_BEG( FLAG_TYPE.GLOBAL_BIT, _param, _args );
	}

	/// <summary>
	/// グローバルビットフラグ.
	/// </summary>
	private static ScriptInterpreter.Result GLOBAL_BIT_FLAG( object _param, ScriptArg[] _args )
	{
		return _FLAG_BASE( FLAG_TYPE.GLOBAL_BIT, _param, _args );
	}

	/// <summary>
	/// グローバル整数フラグリスト宣言.
	/// </summary>
	private static ScriptInterpreter.Result GLOBAL_INT_FLAG_LIST_BEG( object _param, ScriptArg[] _args )
	{
		return _FLAG_BASE_LIST_BEG( FLAG_TYPE.GLOBAL_INT, _param, _args );
	}

	/// <summary>
	/// グローバル整数フラグ.
	/// </summary>
	private static ScriptInterpreter.Result GLOBAL_INT_FLAG( object _param, ScriptArg[] _args )
	{
		return _FLAG_BASE( FLAG_TYPE.GLOBAL_INT, _param, _args );
	}

	/// <summary>
	/// グローバル時間フラグリスト宣言.
	/// </summary>
	private static ScriptInterpreter.Result GLOBAL_TIME_FLAG_LIST_BEG( object _param, ScriptArg[] _args )
	{
		return _FLAG_BASE_LIST_BEG( FLAG_TYPE.GLOBAL_TIME, _param, _args );
	}

	/// <summary>
	/// グローバル時間フラグ.
	/// </summary>
	private static ScriptInterpreter.Result GLOBAL_TIME_FLAG( object _param, ScriptArg[] _args )
	{
		return _FLAG_BASE( FLAG_TYPE.GLOBAL_TIME, _param, _args );
	}

	/// <summary>
	/// ローカルビットフラグリスト宣言.
	/// </summary>
	private static ScriptInterpreter.Result LOCAL_BIT_FLAG_LIST_BEG( object _param, ScriptArg[] _args )
	{
		return _FLAG_BASE_LIST_BEG( FLAG_TYPE.LOCAL_BIT, _param, _args );
	}

	/// <summary>
	/// ローカルビットフラグ.
	/// </summary>
	private static ScriptInterpreter.Result LOCAL_BIT_FLAG( object _param, ScriptArg[] _args )
	{
		return _FLAG_BASE( FLAG_TYPE.LOCAL_BIT, _param, _args );
	}

	/// <summary>
	/// ローカルビットフラグのクエスト条件リスト宣言.
	/// </summary>
	private static ScriptInterpreter.Result LOCAL_BIT_FLAG_QUEST_COND_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if ( _args.Length < 1 ) return ScriptInterpreter.Result.INVALID;

		// The count sizes the quest condition array of the last extended flag and resets
		// QuestCondCnt to 0, so the QUEST_COND tags that follow fill it from slot 0.
		int num = _args[0].IntValue;
		if ( num > 0 ) {
			GDSFlagConfig config = (GDSFlagConfig)_param;
			if ( config.m_TmpBuildParam.LastLocalExt != null ) {
				config.m_TmpBuildParam.LastLocalExt.SetupQuestCond( num, ref config.m_TmpBuildParam.QuestCondCnt );
			}
		}

		return ScriptInterpreter.Result.CONTINUE;
	}

	/// <summary>
	/// ローカルビットフラグのクエスト条件.
	/// </summary>
	private static ScriptInterpreter.Result LOCAL_BIT_FLAG_QUEST_COND( object _param, ScriptArg[] _args )
	{
		// The arguments are the begin quest ID, begin phase, end quest ID and end phase. Each
		// phase is cast to byte.
		if ( _args.Length < 4 ) return ScriptInterpreter.Result.INVALID;

		GDSFlagConfig config = (GDSFlagConfig)_param;
		if ( config.m_TmpBuildParam.LastLocalExt != null ) {
			QuestCond cond = new QuestCond();
			cond.bgn_quest_id = (uint)_args[0].IntValue;
			cond.bgn_phase    = (byte)_args[1].IntValue;
			cond.end_quest_id = (uint)_args[2].IntValue;
			cond.end_phase    = (byte)_args[3].IntValue;

			// Each call stores at QuestCondCnt and advances it. With a declared count of 2, a
			// third condition is dropped, and so is any condition added when no list was declared.
			config.m_TmpBuildParam.LastLocalExt.AddQuestCond( cond, ref config.m_TmpBuildParam.QuestCondCnt );
		}
		return ScriptInterpreter.Result.CONTINUE;
	}

	/// <summary>
	/// ローカルビットフラグの特殊条件.
	/// </summary>
	private static ScriptInterpreter.Result LOCAL_BIT_FLAG_SPECIAL_COND( object _param, ScriptArg[] _args )
	{
		if ( _args.Length < 3 ) return ScriptInterpreter.Result.INVALID;

		GDSFlagConfig config = (GDSFlagConfig)_param;
		if ( config.m_TmpBuildParam.LastLocalExt != null ) {
			// Argument 0 is the type and every remaining argument becomes a uint parameter. Three
			// arguments, for example, give a param_array of two entries.
			config.m_TmpBuildParam.LastLocalExt.special_cond.type = (SPECIAL_COND_TYPE)_args[0].IntValue;
			int num = _args.Length - 1;
			// special_cond is a struct field reached through a class reference, so these calls
			// change the stored value in place.
			config.m_TmpBuildParam.LastLocalExt.special_cond.SetupParam( num );
			for( int i=0; i<num; i++ ) {
				config.m_TmpBuildParam.LastLocalExt.special_cond.SetParam( i, (uint)_args[i+1].IntValue );
			}

			// Sets lock text for this condition type, with no unlock message and no target. A
			// MESSAGE tag that comes later overwrites these fields.
			config.m_TmpBuildParam.LastLocalExt.message = new Message( 
				config.m_TmpBuildParam.LastLocalExt.special_cond.type, UNLOCK_MSG_TYPE.NONE, LOCK_TARGET_TYPE.NONE );
		}
		return ScriptInterpreter.Result.CONTINUE;
	}

	/// <summary>
	/// ローカルビットフラグのメッセージ.
	/// </summary>
	private static ScriptInterpreter.Result LOCAL_BIT_FLAG_MESSAGE( object _param, ScriptArg[] _args )
	{
		if ( _args.Length < 1 ) return ScriptInterpreter.Result.INVALID;

		GDSFlagConfig config = (GDSFlagConfig)_param;
		if ( config.m_TmpBuildParam.LastLocalExt != null ) {
			SPECIAL_COND_TYPE lock_msg = (SPECIAL_COND_TYPE)_args[0].IntValue;
			// A lock type of NONE (0) means the special condition's type is used instead.
			if ( lock_msg == SPECIAL_COND_TYPE.NONE ) {
				lock_msg = config.m_TmpBuildParam.LastLocalExt.special_cond.type;
			}

			config.m_TmpBuildParam.LastLocalExt.message.lock_message_type   = lock_msg;
			config.m_TmpBuildParam.LastLocalExt.message.unlock_message_type = (UNLOCK_MSG_TYPE)_args[1].IntValue;
			// A third argument sets the lock target. Arguments from index 3 on are kept as raw
			// values, so five arguments give a param_array of two entries.
			if ( _args.Length >= 3 ) {
				config.m_TmpBuildParam.LastLocalExt.message.lock_target_type	= (LOCK_TARGET_TYPE)_args[2].IntValue;
				int num = _args.Length - 3;
				if ( num > 0 ) {
					config.m_TmpBuildParam.LastLocalExt.message.SetupParam( num );
					for( int i=0; i<num; i++ ) {
						// Value keeps the script value's own type. BuildUnlockMessage later
						// converts these values with Convert.ToUInt32 or with int casts.
						config.m_TmpBuildParam.LastLocalExt.message.SetParam( i, _args[3+i].Value );
					}
				}
			}
		}
		return ScriptInterpreter.Result.CONTINUE;
	}

	/// <summary>
	/// フラグ復元リスト宣言.
	/// </summary>
	private static ScriptInterpreter.Result FLAG_RECOVER_FLAG_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if ( _args.Length < 1 ) return ScriptInterpreter.Result.INVALID;

		GDSFlagConfig config = (GDSFlagConfig)_param;
		List<FlagRecover> list = config.GetFlagRecoverList();
		if ( list == null ) return ScriptInterpreter.Result.INVALID;

		int num = _args[0].IntValue;
		if ( num > 0 ) {
			list = new List<FlagRecover>( num );
		}

		return ScriptInterpreter.Result.CONTINUE;
	}

	/// <summary>
	/// フラグ復元.
	/// </summary>
	private static ScriptInterpreter.Result FLAG_RECOVER_FLAG( object _param, ScriptArg[] _args )
	{
		// The arguments are: 0 the global bit flag ID, 1 the encoded condition, and optional 2 the
		// value, which is true when omitted.
		if ( _args.Length < 2 ) return ScriptInterpreter.Result.INVALID;

		GDSFlagConfig config = (GDSFlagConfig)_param;
		List<FlagRecover> list = config.GetFlagRecoverList();
		if ( list == null ) return ScriptInterpreter.Result.INVALID;
		
		FlagRecover recover = new FlagRecover();
		recover.id			= _args[0].StringValue;
		recover.valid_cond	= GDSExpression.Decode( _args[1].StringValue );
		recover.value		= true;
		if ( _args.Length > 2 ) {
			recover.value		= _args[2].BoolValue;
		}
		
		// Entries keep script order, which is the order CalcRecoverFlag applies them in.
		list.Add( recover );
		
		return ScriptInterpreter.Result.CONTINUE;
	}

	/// <summary>
	/// 特殊条件一覧ボタンイベントを生成.
	/// </summary>
	public static ButtonInterruptManager.ButtonEvent CreateSpecialCondButtonEvent(
		GDSFlagConfig.LocalExt _local_ext )
	{
		// Every returned event opens a message window. Its text comes from system text ID
		// lock_msg_ followed by the lock type in five digits, e.g. POPULAR_RANK (3) gives
		// lock_msg_00003.
		ButtonInterruptManager.ButtonEvent event_data = new ButtonInterruptManager.ButtonEvent();
		event_data.type = ButtonInterruptManager.TYPE.MESSAGE_WIN;

		string msg_id = LOCK_MSG_TEXT_ID_TMPL + ( (int)_local_ext.message.lock_message_type ).ToString( "D5" );

		switch ( _local_ext.message.lock_message_type ) {
		case SPECIAL_COND_TYPE.POPULAR_RANK:
			// 人気ランク.
			event_data.OnBuildWinText = 
				( UILabel _text, UILabelReplaceTag _rep ) => 
				{
					// <FAM_R> gets parameter 1, the same required level that CheckCond compares
					// against.
					_rep.AddReplace( "<FAM_R>", ((int)_local_ext.special_cond.param_array[1]).ToString() );
				};
			break;

		case SPECIAL_COND_TYPE.EXTRA_HOLIDAY:
			// 臨時休日.
			event_data.OnBuildWinText = 
				( UILabel _text, UILabelReplaceTag _rep ) => 
				{
					// Parameter 0 is a map base ID. If the ID is not found, <SPOT_NAME> is left
					// unreplaced.
					GDSMapConfig.MapBase base_data = GameDataManager.MapConfig.SearchMapBase(
						_local_ext.special_cond.param_array[0] );
					if ( base_data != null ) {
						_rep.AddReplace( "<SPOT_NAME>", base_data.GetName() );
					}
				};
			break;

		case SPECIAL_COND_TYPE.JOB_LEVEL:
			// ジョブレベル.
			event_data.OnBuildWinText = 
				( UILabel _text, UILabelReplaceTag _rep ) => 
				{
					_rep.AddReplace( "<JOB_LV>", _local_ext.special_cond.param_array[0].ToString() );
				};
			break;

		// NO_MESSAGE gives null, so callers must handle a missing event. Other types without a
		// case still get the window, with no replacements.
		case SPECIAL_COND_TYPE.NO_MESSAGE:
			// メッセージ無し.
			return null;
		}

		// The text is looked up now. The lambdas above run only when the window builds its text,
		// and they read _local_ext as it is at that time.
		string msg_text = GameDataManager.SystemText.SearchTextString( msg_id );
		event_data.param = new object[]{ msg_text };

		return event_data;
	}

	/// <summary>
	/// アンロックメッセージ表示処理構築.
	/// </summary>
	public static MenuCommonUI.WindowParam BuildUnlockMessage(
		UNLOCK_MSG_TYPE _type, object[] _param, ref string _text, ref MenuCommonUI.WindowType _win_type )
	{
		// NONE gives null and leaves _text and _win_type untouched.
		if ( _type == UNLOCK_MSG_TYPE.NONE ) return null;

		MenuCommonUI.WindowParam param = new MenuCommonUI.WindowParam();
		// replace_text stays null when parameters are missing or a lookup fails. The window
		// parameter is still returned, with no <Pnn> replacements.
		string[] replace_text = null;

		switch ( _type ) {
		case UNLOCK_MSG_TYPE.RELEASE_TEXT_ID:
			// 開放：テキスト ID.
			if ( _param == null || _param.Length < 1 ) break;
			replace_text = new string[]{
				GameDataManager.SystemText.SearchTextString( (string)_param[0] )
			};
			break;

		case UNLOCK_MSG_TYPE.RELEASE_DUNGEON_RANK:
			// 開放：ダンジョンランク.
			if ( _param == null || _param.Length < 2 ) break;
			// Parameter 0 is a map base ID and parameter 1 a rank, giving the map name as <P01>
			// and the rank as <P02>.
			GDSMapConfig.MapBase map_data = GameDataManager.MapConfig.SearchMapBase( System.Convert.ToUInt32( _param[0] ) );
			if ( map_data != null ) {
				replace_text = new string[]{
					map_data.GetName(), 
					System.Convert.ToUInt32( _param[1] ).ToString()
				};
			}
			break;

		case UNLOCK_MSG_TYPE.RELEASE_LEVEL_CAP:
			// 開放：レベルキャップ.
			if ( _param == null || _param.Length < 2 ) break;
			// Both parameters must be boxed ints, or the unboxing cast throws. Parameter 0 is the
			// job and parameter 1 selects the level cap, whose min and max fill <P02> and <P03>.
			GDDCharaStatus.LevelCap level_cap = GDDCharaStatus.GetJobLvCap( (int)_param[1] );
			replace_text = new string[]{
				GDSCharaParam.GetJobName( (GameDataCommon.JOB)(int)_param[0] ),
				level_cap.min.ToString(),
				level_cap.max.ToString()
			};
			break;

		case UNLOCK_MSG_TYPE.UNLOCK_MAP:
		case UNLOCK_MSG_TYPE.UNLOCK_SPOT:
		case UNLOCK_MSG_TYPE.UNLOCK_SHOP:
		case UNLOCK_MSG_TYPE.UNLOCK_DUG_LOT:
			// アンロック：マップ、スポット、ホテルショップ、分譲地.
			if ( _param == null || _param.Length < 1 ) break;
			// Parameter 0 is passed through GetMapBaseID, and that map base's name is <P01>. For
			// UNLOCK_SPOT the raw ID is also looked up and its name fills <P02>; every other type
			// leaves <P02> empty.
			GDSMapConfig.MapBase tmp_data = GameDataManager.MapConfig.SearchMapBase(
				GDSMapConfig.GetMapBaseID( System.Convert.ToUInt32( _param[0] ) ) );
			if ( tmp_data != null ) {
				replace_text = new string[]{
					tmp_data.GetName(), 
					""
				};
				if ( _type == UNLOCK_MSG_TYPE.UNLOCK_SPOT ) {
					GDSMapConfig.MapBase spot_data = GameDataManager.MapConfig.SearchMapBase(
						System.Convert.ToUInt32( _param[0] ) );
					if ( spot_data != null ) {
						replace_text[1] = spot_data.GetName();
					}
				}
			}
			break;

		// Types without a case give null, as NONE does.
		default:
			return null;
		}

		// The window type is chosen by the ranges RELEASE_BGN..RELEASE_END and
		// UNLOCK_BGN..UNLOCK_END. A type in neither range leaves _win_type as the caller passed
		// it.
		if ( _type >= UNLOCK_MSG_TYPE.RELEASE_BGN &&
			 _type <= UNLOCK_MSG_TYPE.RELEASE_END ) {
			_win_type = MenuCommonUI.WindowType.Release;
		}
		else if ( _type >= UNLOCK_MSG_TYPE.UNLOCK_BGN &&
				  _type <= UNLOCK_MSG_TYPE.UNLOCK_END ) {
			_win_type = MenuCommonUI.WindowType.UnLock;
		}
		// For example, UNLOCK_MAP (1001) reads text ID unlock_msg_01001.
		_text = GameDataManager.SystemText.SearchTextString( CreateUnlockTextID( _type ) );

		param.on_replace_tag = 
			( UILabel _label, UILabelReplaceTag _rep ) => 
			{
				if ( replace_text != null ) {
					for( int i=0; i<replace_text.Length; i++ ) {
						// Tags are numbered from 1 and padded to two digits, so index 0 replaces
						// <P01> and index 1 replaces <P02>.
						_rep.AddReplace( "<P" + ( i + 1 ).ToString( "D2" ) + ">", replace_text[i] );
					}
				}
			};

		return param;
	}

	/// <summary>
	/// アンロックテキスト ID 作成.
	/// </summary>
	private static string CreateUnlockTextID( UNLOCK_MSG_TYPE _type )
	{
		// Uses the same five-digit format as the lock message IDs.
		return UNLOCK_MSG_TEXT_ID_TMPL + ( (int)_type ).ToString( "D5" );
	}

	/// <summary>
	/// ローカルフラグの条件.
	/// </summary>
	public struct QuestCond
	{
		/// <summary>
		/// Each value is held in a Crypt wrapper and exposed through a property of its plain type.
		/// </summary>
		private Crypt.cuint c_bgn_quest_id;
		private Crypt.cuint c_end_quest_id;
		private Crypt.cbyte c_bgn_phase;
		private Crypt.cbyte c_end_phase;

		public uint bgn_quest_id { get { return c_bgn_quest_id.Value; } set { c_bgn_quest_id.Value = value; } }
		public uint end_quest_id { get { return c_end_quest_id.Value; } set { c_end_quest_id.Value = value; } }
		public byte bgn_phase { get { return c_bgn_phase.Value; } set { c_bgn_phase.Value = value; } }
		public byte end_phase { get { return c_end_phase.Value; } set { c_end_phase.Value = value; } }
	}

	/// <summary>
	/// その他条件タイプ.
	/// </summary>
	public enum SPECIAL_COND_TYPE
	{
		/// <summary>
		/// Scripts cast integers to these values, and lock text IDs contain the number, so
		/// renumbering changes both.
		/// </summary>
		NONE              = 0,		// なし.
		CAN_CHANGE_JOB    = 1,		// 転職可能になるまで.
		HAVE_MY_HOUSE     = 2,		// マイハウスを持つまで.
		POPULAR_RANK      = 3,		// 指定人気ランク.
		JOB_LEVEL         = 4,		// ジョブレベル.
		CAN_JOIN_HERO     = 5,		// ヒーロー加入できる.
		CAN_RIDE          = 6,		// 騎獣に乗れる.
		CAN_DUG_LOT       = 7,		// 分譲地が空いている.

		NO_MESSAGE        = 1001,	// メッセージ無し.
		DISABLE           = 1002,	// 使用不可.
		NO_ENTRY          = 1003,	// 進入不可.
		EXTRA_HOLIDAY     = 1004,	// マップ or スポットの臨時休日.
	}

	/// <summary>
	/// アンロック・ロック解除タイプ.
	/// </summary>
	public enum UNLOCK_MSG_TYPE
	{
		NONE				= 0,

		RELEASE_TEXT_ID		= 1,	// テキスト ID.
		RELEASE_DUNGEON_RANK = 2,	// ダンジョンランク.
		RELEASE_LEVEL_CAP	= 3,	// レベルキャップ.
		/// <summary>
		/// These are aliases that bound the ranges BuildUnlockMessage tests to choose the window
		/// type.
		/// </summary>
		RELEASE_BGN			= RELEASE_TEXT_ID,
		RELEASE_END			= RELEASE_LEVEL_CAP,

		UNLOCK_MAP			= 1001,	// マップ解放.
		UNLOCK_SPOT			= 1002,	// スポット解放.
		UNLOCK_SHOP			= 1003,	// ホテルショップ解放.
		UNLOCK_DUG_LOT		= 1004,	// 分譲地解放.
		UNLOCK_BGN			= UNLOCK_MAP,
		UNLOCK_END			= UNLOCK_SHOP,
	}

	/// <summary>
	/// ロックターゲットタイプ.
	/// </summary>
	public enum LOCK_TARGET_TYPE
	{
		/// <summary>
		/// Cast from argument 2 of a MESSAGE tag.
		/// </summary>
		NONE		= 0,
		MAP			= 1,
		SPOT		= 2,
		HOTEL_SHOP	= 3,
		SYSTEM		= 4,
		LEVEL_CAP	= 5,
	}


	/// <summary>
	/// その他条件.
	/// </summary>
	public struct SpecialCond
	{
		/// <summary>
		/// c_param_array starts null, so param_array is null until SetupParam runs. CheckCond tests
		/// for that before it reads any parameter.
		/// </summary>
		public SpecialCond( SPECIAL_COND_TYPE _type )
		{
			c_type			= new Crypt.cshort( (short)_type );
			c_param_array	= null;
		}

		/// <summary>
		/// その他条件タイプ.
		/// </summary>
		public SPECIAL_COND_TYPE type
		{
			get { return (SPECIAL_COND_TYPE)c_type.Value; }
			// Stored as short, which holds every declared value, the largest being 1004.
			set { c_type.Value = (short)value; }
		}

		/// <summary>
		/// その他条件パラメータ.
		/// </summary>
		public Crypt.cArray<Crypt.cuint, uint> param_array
		{
			get { return c_param_array; }
		}
		private Crypt.cshort c_type;
		private Crypt.cArray<Crypt.cuint, uint> c_param_array;

		/// <summary>
		/// その他条件パラメータセットアップ.
		/// </summary>
		public void SetupParam( int _num )
		{
			// Replaces any earlier parameters.
			c_param_array = new Crypt.cArray<Crypt.cuint,uint>( _num );
		}

		/// <summary>
		/// その他条件パラメータセット.
		/// </summary>
		public void SetParam( int _idx, uint _param )
		{
			// Indexes out of range are ignored instead of throwing. SetupParam must have run
			// first.
			if ( _idx < 0 || _idx >= c_param_array.Length ) return;
			c_param_array[_idx] = _param;
		}
	}

	/// <summary>
	/// メッセージ.
	/// </summary>
	public struct Message
	{
		public Message( SPECIAL_COND_TYPE _cond_type, UNLOCK_MSG_TYPE _msg_type, LOCK_TARGET_TYPE _trg_type ) {
			lock_message_type	= _cond_type;
			unlock_message_type	= _msg_type;
			lock_target_type	= _trg_type;
			// param_array stays null until SetupParam gives it room.
			param_array			= null;
		}
		public void SetupParam( int _num )
		{
			param_array = new object[_num];
		}
		public void SetParam( int _idx, object _param )
		{
			if ( _idx < 0 || _idx >= param_array.Length ) return;
			param_array[_idx] = _param;
		}
		public string GetLockMessageID()
		{
			// Gives the same ID that CreateSpecialCondButtonEvent builds, e.g. CAN_RIDE (6) gives
			// lock_msg_00006.
			return LOCK_MSG_TEXT_ID_TMPL + ( (int)lock_message_type ).ToString( "D5" );
		}

		public SPECIAL_COND_TYPE	lock_message_type;
		public UNLOCK_MSG_TYPE		unlock_message_type;
		public LOCK_TARGET_TYPE		lock_target_type;
		public object[]			param_array;
	}

	/// <summary>
	/// ローカルフラグのオプション照会情報.
	/// </summary>
	public class LocalExt
	{
		/// <summary>
		/// cond holds decoded expression bytes. quest_cond is sized by SetupQuestCond and filled by
		/// AddQuestCond through a counter the caller owns.
		/// </summary>
		private Crypt.cint c_val = new Crypt.cint( 0 );

		public int val { get { return c_val.Value; } set { c_val.Value = value; } }

		public byte[]			cond;
		public QuestCond[]		quest_cond;
		/// <summary>
		/// Starts as NONE, which CheckCond lets pass through its default case.
		/// </summary>
		public SpecialCond		special_cond = new SpecialCond( SPECIAL_COND_TYPE.NONE );
		public Message			message;

		public bool SetupQuestCond( int _num, ref int _cnt )
		{
			// Replaces any earlier array and resets the caller's counter to 0. The result is
			// always true.
			quest_cond	= new QuestCond[_num];
			_cnt = 0;
			return true;
		}

		public bool AddQuestCond( QuestCond _cond, ref int _cnt )
		{
			// Gives false when no array was set up or the array is full. The counter advances only
			// on success.
			if ( quest_cond == null || _cnt >= quest_cond.Length ) return false;

			quest_cond[_cnt++] = _cond;
			return true;
		}

		/// <summary>
		/// 条件確認.
		/// </summary>
		public bool CheckCond()
		{
			// まずクエスト条件を照合.
			if ( quest_cond != null ) {
				GDDQuestStatus qst_status = PlayDataManager.QuestStatus;

				// Quest conditions pass if any one entry holds. An entry fails when its begin
				// quest has a status with a phase below bgn_phase, or its end quest has a status
				// with a phase above end_phase. A quest without status does not fail it. E.g.
				// bgn_phase 2 with the begin quest at phase 1 fails, while the begin quest at 3
				// and the end quest at 5 with end_phase 5 holds.
				bool find_hit = false;
				foreach( QuestCond qst_cond in quest_cond ) {
					GDDQuestStatus.BaseStatus bgn = qst_status.GetBaseStatus( qst_cond.bgn_quest_id );
					if ( bgn != null && bgn.PhaseNo < qst_cond.bgn_phase ) continue;

					GDDQuestStatus.BaseStatus end = qst_status.GetBaseStatus( qst_cond.end_quest_id );
					if ( end != null && end.PhaseNo > qst_cond.end_phase ) continue;

					find_hit = true;
					break;
				}

				// A quest list where no entry holds fails the whole check. A null quest_cond skips
				// this stage.
				if ( ! find_hit ) return false;
			}


			// compを実行して判定.
			if ( GameDataManager.Expression.Calc( cond ) ) {
				if ( ! GameDataManager.Expression.GetResult( 0 ) ) return false;
			}


			// The special condition is the last stage, and its result becomes the method's result.
			bool result = false;
			switch ( special_cond.type ) {
			// These types, CAN_JOIN_HERO, and any type without a case, such as NONE, pass with no
			// further test.
			case SPECIAL_COND_TYPE.DISABLE:
				// 使用不可.
				result = true;
				break;

			case SPECIAL_COND_TYPE.CAN_CHANGE_JOB:
				// 転職可能になるまで.
				result = true;
				break;

			case SPECIAL_COND_TYPE.HAVE_MY_HOUSE:
				// マイハウスを持つまで.
				result = true;
				break;

			case SPECIAL_COND_TYPE.NO_ENTRY:
				// 進入不可.
				result = true;
				break;

			case SPECIAL_COND_TYPE.POPULAR_RANK:
			case SPECIAL_COND_TYPE.EXTRA_HOLIDAY:
				// 人気ランク or 臨時休日.
				result = false;
				// Both types use the same test. It needs map base ID in parameter 0 and the
				// required level in parameter 1, and missing parameters or an unknown map fail it.
				if ( special_cond.param_array == null || special_cond.param_array.Length < 2 ) break;
				GDSMapConfig.MapBase base_data = GameDataManager.MapConfig.SearchMapBase( special_cond.param_array[0] );
				if ( base_data == null ) break;

				byte fam_lv = PlayDataManager.PlayerData.GetPopularLv( base_data.map_base_id );
				// Equal or above passes: a required level of 3 with a current level of 3 holds.
				result = fam_lv >= special_cond.param_array[1];
				break;

			case SPECIAL_COND_TYPE.JOB_LEVEL:
				// ジョブレベル.
				result = false;
				// param[0] is the job level, as the lock message shows it.
				if ( special_cond.param_array == null || special_cond.param_array.Length < 1 ) break;
				// The comparison is strict: with parameter 4, a highest job level of 4 fails and 5
				// passes.
				result = PlayDataManager.PlayerData.PlayerStatus.HighestJobLv > special_cond.param_array[0];
				break;

			case SPECIAL_COND_TYPE.CAN_JOIN_HERO:
				// ヒーロー加入できる.
				result = true;
				break;

			case SPECIAL_COND_TYPE.CAN_RIDE:
				// 騎獣に乗れる.
				result = false;
				GDDInventoryAggregate agg = new GDDInventoryAggregate();
				agg.MakeImportantAgg(
					GDSItemConfig.CATEGORY.IMPORTANT, GDSItemConfig.TYPE.RIDE );
				// Passes when the aggregate of important ride items has at least one entry.
				if ( agg.DataList.Length > 0 ) {
					result = true;
				}
				break;

			case SPECIAL_COND_TYPE.CAN_DUG_LOT:
				// 分譲地が空いている.
				result = false;
				// Parameter 0 is a dungeon ID. The check passes only if that dungeon's state
				// exists and IsOpenLot is true.
				if ( special_cond.param_array == null || special_cond.param_array.Length < 1 ) break;
				DungeonState dungeon = PlayDataManager.DungeonStatus.GetDungeonState( special_cond.param_array[0] );
				if ( dungeon != null && dungeon.IsOpenLot() ) {
					result = true;
				}
				break;

			default:
				result = true;
				break;
			}

			return result;
		}
	}

	/// <summary>
	/// フラグタイプ.
	/// </summary>
	public enum FLAG_TYPE
	{
		GLOBAL_BIT = 0,
		GLOBAL_INT = 1,
		GLOBAL_TIME = 2,
		LOCAL_BIT = 3,
		/// <summary>
		/// NUM counts the four types, and GetFlagList returns null for it.
		/// </summary>
		NUM,
	}

	/// <summary>
	/// フラグ情報.
	/// </summary>
	public class FlagInfo
	{
		/// <summary>
		/// id starts empty, id_crc starts at 0 (no CRC entry) and index at 0. key is the hash of
		/// id, so it is meaningful only once id is set.
		/// </summary>
		private Crypt.cstring c_id = new Crypt.cstring( string.Empty );
		private Crypt.cuint c_id_crc = new Crypt.cuint( 0 );
		private Crypt.cint c_index = new Crypt.cint( 0 );

		/// <summary>
		/// フラグ ID を取得.
		/// </summary>
		public string id{ get{ return c_id.Value; } set{ c_id.Value = value; } }

		/// <summary>
		/// フラグ ID CRC を取得.
		/// </summary>
		public uint id_crc{ get{ return c_id_crc.Value; } set{ c_id_crc.Value = value; } }

		/// <summary>
		/// フラグの配列番号を取得.
		/// </summary>
		public int index{ get{ return c_index.Value; } set{ c_index.Value = value; } }

		/// <summary>
		/// キーを取得.
		/// </summary>
		public int key{ get{ return id.GetHashCode(); } }

		/// <summary>
		/// ローカル拡張情報.
		/// </summary>
		public LocalExt local_info = null;
	}

	/// <summary>
	/// コレクション拡張.
	/// </summary>
	public class Collection2<TValue> : Collection<TValue>
	{
		/// <summary>
		/// CRC でサーチする.
		/// </summary>
		public TValue SearchByCRC( uint _crc )
		{
			// A missing CRC gives default(TValue), which is null for reference types such as
			// FlagInfo.
			if ( ! m_crc_table.ContainsKey( _crc ) ) return default( TValue );
			return (TValue)m_crc_table[_crc];
		}

		/// <summary>
		/// クリアする.
		/// </summary>
		public new void Clear()
		{
			// This Clear hides the base one with new, so a call through a Collection<TValue>
			// reference empties only the base and leaves the CRC table filled.
			m_crc_table.Clear();
			base.Clear();
		}

		/// <summary>
		/// 要素追加.
		/// </summary>
		public bool Add( int _name, uint _crc, TValue _value )
		{
			// CRC 0 is never stored, so SearchByCRC(0) always misses. Hashtable.Add throws
			// ArgumentException if a second value uses a CRC already stored.
			bool result = base.Add( _name, _value );
			if ( result && _crc > 0 ) {
				m_crc_table.Add( _crc, _value );
			}
			return result;
		}

		// CRC テーブル.
		private Hashtable m_crc_table = new Hashtable();
	}

	/// <summary>
	/// フラグ復元情報.
	/// </summary>
	public struct FlagRecover
	{
		private Crypt.cstring c_id;
		private Crypt.cArray<Crypt.cbyte,byte> c_valid_cond;
		private Crypt.cbool c_value;

		public string id{ get{ return c_id.Value; } set{ c_id.Value = value; } }
		public byte[] valid_cond{
			get{
				// Each read returns a new copy, so changing the returned bytes does not change the
				// stored condition.
				byte[] arr = new byte[c_valid_cond.Length];
				c_valid_cond.CopyTo( arr, Crypt.CArrayCopyMode.CheckSize );
				return arr;
			}
			// Each assignment wraps the given bytes in a new cArray.
			set{ c_valid_cond = new Crypt.cArray<Crypt.cbyte,byte>( value ); }
		}
		public bool value{ get{ return c_value.Value; } set{ c_value.Value = value; } }
	}

	/// <summary>
	/// 構築時に一時的に使用するパラメータ.
	/// </summary>
	public class TmpBuildParam
	{
		/// <summary>
		/// LastLocalExt is the LocalExt of the latest flag tag, or null if that flag had none.
		/// QuestCondCnt is the fill position that SetupQuestCond and AddQuestCond share.
		/// </summary>
		public LocalExt LastLocalExt;
		public int QuestCondCnt;
	}
}
