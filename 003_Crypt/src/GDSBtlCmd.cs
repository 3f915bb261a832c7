/*
 * Holds battle command definitions loaded from a tag script, keeping numeric fields in Crypt
 * wrappers. Build clears the object and runs ScriptInterpreter over the asset. The count tags size
 * two shared arrays, one of status effects and one of use cases. Each BTL_CMD_DATA line adds a
 * Data entry and makes it m_lastData. The STEFF and USE_CASE lines that follow append to the
 * shared arrays and record a start index and count on that last Data. Lookups then go from a
 * command id to its Data, and from the Data's stEffIdx into the shared StEff array.
 */
using UnityEngine;


//----------------------------------------------------
// @class	GDSBtlCmd
// @brief	戦闘コマンドのゲームデータ
//----------------------------------------------------
public class GDSBtlCmd : GDSBase
{
	/// <summary>
	/// One status effect slot of a command: its target, effect id, the resolved effect data, and up
	/// to four extra parameters held as Crypt wrappers.
	/// </summary>
	public class StEff
	{
		public GDSBtlStEff.Data stEff = null;
		public object[] param = null;

		private Crypt.cint m_target_type = new Crypt.cint(0);
		private Crypt.cuint m_st_eff_id = new Crypt.cuint(0);

		public TARGET trgType
		{
			get{ return (GDSBtlCmd.TARGET)m_target_type.Value; }
			set{ m_target_type.Value = (int)value; }
		}
		public uint stEffId
		{
			get{ return m_st_eff_id.Value; }
			set{ m_st_eff_id.Value = value; }
		}

		/// <summary>
		/// param stays null when the script line had only two arguments, so these getters need
		/// extra parameters to be present. A non-null entry of a different wrapper type makes the
		/// cast throw.
		/// </summary>
		public int GetParamInt( int _idx ){
			return( param[_idx] != null ) ? ((Crypt.cint)param[_idx]).Value : 0;
		}
		public float GetParamFloat( int _idx ){
			return( param[_idx] != null ) ?((Crypt.cfloat)param[_idx]).Value : 0;
		}
		public string GetParamString( int _idx ){
			return ( param[_idx] != null ) ? ((Crypt.cstring)param[_idx]).Value : null;
		}
		public object GetParamObject( int _idx ){
			return param[_idx];
		}
		/// <summary>
		/// Stores the value as given, without wrapping it, so the typed getters can read it back
		/// only if Type is the matching Crypt wrapper.
		/// </summary>
		public void SetParam<Type>( int _idx, Type _param ){
			param[_idx] = _param;
		}
	}

	/// <summary>
	/// One use-case record: a case number, a parameter wrapped like the StEff parameters, and a
	/// rank change count.
	/// </summary>
	public class UseCase
	{
		public uint case_no;
		public object param;
		public int change_rank_num;
	}

	public enum CHARA
	{
		NONE = 0,	// なし
		PLAYER,		// プレイヤー
		ENEMY,		// エネミー
		BOSS,		// ボス
		SYSTEM,		// システム
		NUM
	};

	public enum TARGET
	{
		NONE = 0,			// ターゲットなし
		SELF,				// 自身
		PARTY,				// 味方１体
		ENEMY,				// 敵１体
		PARTY_ALL,			// 味方全員
		ENEMY_ALL,			// 敵全員
		PARTY_RANGE,		// 味方範囲
		ENEMY_RANGE,		// 敵範囲
		ALL_CHARA,			// 戦場のキャラ全員
		NUM
	}	
	
	public enum TYPE
	{
		NONE = 0,	// なし
		ATTACK,		// 通常攻撃
		SKILL,		// スキル
		SPECIAL,	// 必殺技
		ITEM,		// アイテム
		FORTUNE,	// 運命力発動
		CRYSTAL,	// クリスタル
		COMBO,		//ｺﾝﾎﾞ
		NUM
	};
	
	/// <summary>
	/// One battle command. The pairs stEffIdx/stEffNum and useCaseIdx/useCaseNum address runs in
	/// the owning GDSBtlCmd's shared StEff and UseCase arrays.
	/// </summary>
	public class Data
	{
		public GDSCharaBtlCmd.Data				charaBtlCmd = null;
		public GDSEffectBtlCmd.Data				effectBtlCmd = null;

		private Crypt.cuint m_chara_type = new Crypt.cuint(0);
		private Crypt.cuint m_type = new Crypt.cuint(0);
		private Crypt.cuint m_cmd_id = new Crypt.cuint(0);
		private Crypt.cuint m_cmd_txt_id = new Crypt.cuint(0);
		private Crypt.cuint m_mp_cost = new Crypt.cuint(0);
		private Crypt.cuint m_attr = new Crypt.cuint(0);
		private Crypt.cfloat m_hit_range = new Crypt.cfloat(0.0f);
		private Crypt.cuint m_base_cmd_id = new Crypt.cuint(0);
		private Crypt.cuint m_attack_num = new Crypt.cuint(0);
		private Crypt.cuint m_st_eff_idx = new Crypt.cuint(0);
		private Crypt.cbyte m_st_eff_num = new Crypt.cbyte(0);
		private Crypt.cint m_use_rank = new Crypt.cint(0);
		private Crypt.cuint m_use_case_idx = new Crypt.cuint(0);
		private Crypt.cbyte m_use_case_num = new Crypt.cbyte(0);

		// コマンドを使用できるキャラ
		public CHARA charaType
		{
			get{ return (GDSBtlCmd.CHARA)m_chara_type.Value; }
			set{ m_chara_type.Value = (uint)value; }
		}
		// 戦闘コマンドの情報
		public TYPE type
		{
			get{ return (GDSBtlCmd.TYPE)m_type.Value; }
			set{ m_type.Value = (uint)value; }
		}
		public uint cmdId
		{
			get{ return m_cmd_id.Value; }
			set{ m_cmd_id.Value = value; }
		}
		public uint cmdTextId
		{
			get{ return m_cmd_txt_id.Value; }
			set{ m_cmd_txt_id.Value = value; }
		}
		public uint mpCost
		{
			get{ return m_mp_cost.Value; }
			set{ m_mp_cost.Value = value; }
		}
		public uint attr
		{
			get{ return m_attr.Value; }
			set{ m_attr.Value = value; }
		}
		public float hitRange
		{
			get{ return m_hit_range.Value; }
			set{ m_hit_range.Value = value; }
		}
		public uint baseCmdId
		{
			get{ return m_base_cmd_id.Value; }
			set{ m_base_cmd_id.Value = value; }
		}
		public uint attackNum
		{
			get{ return m_attack_num.Value; }
			set{ m_attack_num.Value = value; }
		}
		public uint stEffIdx
		{
			get{ return m_st_eff_idx.Value; }
			set{ m_st_eff_idx.Value = value; }
		}
		public byte stEffNum 
		{
			get{ return m_st_eff_num.Value; }
			set{ m_st_eff_num.Value = value; }
		}

		public int useRank
		{
			get{ return m_use_rank.Value; }
			set{ m_use_rank.Value = value; }
		}

		public uint useCaseIdx
		{
			get{ return m_use_case_idx.Value; }
			set{ m_use_case_idx.Value = value; }
		}
		public byte useCaseNum
		{
			get{ return m_use_case_num.Value; }
			set{ m_use_case_num.Value = value; }
		}
		
		public string GetCmdName(){
			// The text id is formatted as eight zero-padded digits, so 1234 becomes "00001234";
			// null is returned when no noun matches.
			GDSText.Noun noun = GameDataManager.BattleText.SearchNoun( cmdTextId.ToString("00000000") );
			if( noun != null ){
				return noun.m_text;
			}
			return null;
		}

	}

	//----------------------------------------------------
	// @fn		GetBtlCmdCharaType
	// @brief	戦闘コマンドのキャラ種別を取得
	//----------------------------------------------------
	public static GDSBtlCmd.CHARA GetBtlCmdCharaType(uint _cmdId){
		// Ids pack their fields as (charaType*10 + type)*1,000,000 + category*1000 + index. For
		// example, 12,003,004 / 10,000,000 = 1, the chara type.
		return (GDSBtlCmd.CHARA)(_cmdId / (10*1000*1000));
	}	
	//----------------------------------------------------
	// @fn		GetBtlCmdType
	// @brief	戦闘コマンドの種別を取得
	//----------------------------------------------------
	public static GDSBtlCmd.TYPE GetBtlCmdType(uint _cmdId){
		// 12,003,004 / 1,000,000 = 12, and 12 % 10 = 2, the type digit.
		return (GDSBtlCmd.TYPE)((_cmdId / (1000*1000))%10);
	}
	//----------------------------------------------------
	// @fn		GetBtlCmdCategory
	// @brief	戦闘コマンドのカテゴリを取得
	//----------------------------------------------------
	public static uint GetBtlCmdCategory(uint _cmdId){
		// 12,003,004 / 1000 = 12,003, and 12,003 % 1000 = 3.
		return (_cmdId / 1000)%1000;
	}	
	//----------------------------------------------------
	// @fn		GetBtlCmdIndex
	// @brief	戦闘コマンドのインデックスを取得
	//----------------------------------------------------
	public static uint GetBtlCmdIndex(uint _cmdId){
		// 12,003,004 % 1000 = 4.
		return (_cmdId)%1000;
	}
	//----------------------------------------------------
	// @fn		GetBtlCmdId
	// @brief	戦闘コマンドのIDを取得
	//----------------------------------------------------
	public static uint GetBtlCmdId(uint _charaType, uint _type, uint _category, uint _index){
		uint versize = 10;
		// Inverse of the getters above: (1*10 + 2)*1,000,000 + 3*1000 + 4 = 12,003,004. A round
		// trip needs type below 10, and category and index below 1000; otherwise the fields spill
		// into each other.
		return (_charaType*versize+_type)*1000*1000 + _category * 1000 + _index;
	}


	
	//----------------------------------------------------
	// @property	stEff
	// @brief		使用するステータス異常エフェクトID
	//----------------------------------------------------
	public StEff[] stEff{
		get{ return m_stEff; }
	}
	//----------------------------------------------------
	// @property	useCase
	// @brief		使用時の変化データ
	//----------------------------------------------------
	public UseCase[] useCase{
		get{ return m_useCase; }
	}
	
	/// <summary>
	/// Shared by all commands and filled in script order by BTL_CMD_STEFF, with m_stEffNum as the
	/// next free index.
	/// </summary>
	private StEff[]							m_stEff = null;
	private uint							m_stEffNum  = 0;
	/// <summary>
	/// Shared use-case array, filled the same way, with m_useCaseNum as the next free index.
	/// </summary>
	private UseCase[]						m_useCase  = null;
	private uint							m_useCaseNum  = 0;
	private Collection<Data>				m_dataList = new Collection<Data>();
	public Collection<Data> DataList{
		get{ return m_dataList; }
	}

	/// <summary>
	/// The most recent command read. The STEFF and USE_CASE tags attach to it, so they have to
	/// follow their BTL_CMD_DATA line.
	/// </summary>
	private Data m_lastData = null;

	/// <summary>
	/// Per-TYPE fallback chara command data, indexed by the TYPE value and alive only during Build.
	/// </summary>
	private GDSCharaBtlCmd.Data[] m_typeBaseCharaData = null;


	/// <summary>
	/// Maps script tag names to handlers. The list begin and end markers go to NO_DATA, which
	/// accepts them and does nothing.
	/// </summary>
	private static readonly ScriptInterpreter.Tag[] s_tag =
	{
		new ScriptInterpreter.Tag("BTL_CMD_STEFF_NUM",							BTL_CMD_STEFF_NUM),
		new ScriptInterpreter.Tag("BTL_CMD_USE_CASE_NUM",						BTL_CMD_USE_CASE_NUM),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_LIST_BEG",						NO_DATA),
		new ScriptInterpreter.Tag("BTL_CMD_DATA",								BTL_CMD_DATA),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_STEFF0",						BTL_CMD_DATA_STEFF0),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_STEFF1",						BTL_CMD_DATA_STEFF1),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_STEFF2",						BTL_CMD_DATA_STEFF2),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_USE_CASE0",						BTL_CMD_DATA_USE_CASE0),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_USE_CASE1",						BTL_CMD_DATA_USE_CASE1),
		new ScriptInterpreter.Tag("BTL_CMD_DATA_LIST_END",						NO_DATA),
		
	};

	//----------------------------------------------------
	// @fn		SearchBtlCmdData
	// @brief	戦闘コマンドデータ検索処理
	//----------------------------------------------------
	public Data SearchBtlCmdData(uint _cmdId){
		// The uint id is cast to int to match the key used by BTL_CMD_DATA.
		return m_dataList.Search((int)_cmdId);
	}

	//----------------------------------------------------
	// @fn		GetMainTarget
	// @brief	戦闘コマンドの主な効果対象の取得
	//----------------------------------------------------
	public TARGET GetMainTarget(GDSBtlCmd.Data _data)
	{
		// These methods read the command's first status effect, the one at stEffIdx in the shared
		// array.
		return stEff[_data.stEffIdx].trgType;
	}

	//----------------------------------------------------
	// @fn		GetMainStatusEffectId
	// @brief	戦闘エフェクトで発生する主なステータス
	//			異常エフェクトのID取得
	//----------------------------------------------------
	public uint GetMainStatusEffectId(GDSBtlCmd.Data _data)
	{
		return stEff[_data.stEffIdx].stEffId;
	}

	//----------------------------------------------------
	// @fn		GetMainStatusEffectType
	// @brief	戦闘エフェクトで発生する主なステータス
	//			異常エフェクトの種類を取得
	//----------------------------------------------------
	public GDSBtlStEff.TYPE GetMainStatusEffectType(GDSBtlCmd.Data _data)
	{
		GDSBtlStEff.Data stEff = this.stEff[_data.stEffIdx].stEff;
		if( stEff != null ){
			return stEff.type;
		}
		return GDSBtlStEff.TYPE.NONE;
	}

	//----------------------------------------------------
	// @fn		Build
	// @brief	データ構築
	//----------------------------------------------------
	override public void Build(byte[] _asset_bytes)
	{
		Clear();
		// Eight slots, one per TYPE value below NUM. The table lives only for this parse and is
		// dropped right after it.
		m_typeBaseCharaData = new GDSCharaBtlCmd.Data[8];
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
		m_typeBaseCharaData = null;
		// Setup runs once all BTL_CMD_DATA lines have been added.
		m_dataList.Setup();
	}

	private static ScriptInterpreter.Result NO_DATA( object _param, ScriptArg[] _args ){
		return ScriptInterpreter.Result.Success;
	}
	/// <summary>
	/// Allocates the shared effect array at the declared size and restarts the fill index. More
	/// effect lines than this count would index past the end of the array.
	/// </summary>
	private static ScriptInterpreter.Result BTL_CMD_STEFF_NUM( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		((GDSBtlCmd)_param).m_stEff = new StEff[_args[0].IntValue];
		((GDSBtlCmd)_param).m_stEffNum = 0;
		return ScriptInterpreter.Result.Success;
	}
	/// <summary>
	/// Does the same as the method above, for the use-case array.
	/// </summary>
	private static ScriptInterpreter.Result BTL_CMD_USE_CASE_NUM( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		((GDSBtlCmd)_param).m_useCase = new UseCase[_args[0].IntValue];
		((GDSBtlCmd)_param).m_useCaseNum = 0;
		return ScriptInterpreter.Result.Success;
	}

	//----------------------------------------------------
	// @fn		BTL_CMD_STEFF
	// @brief	戦闘コマンドデータステータス異常エフェクト
	//			読み込み関数／基底
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_CMD_STEFF( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ){ return ScriptInterpreter.Result.Failure; }
		StEff eff = new StEff();
		// Arguments 0 and 1 are the target and the effect id; arguments 2 to 5, when present,
		// become param[0] to param[3].
		eff.trgType = (GDSBtlCmd.TARGET)_args[0].IntValue;
		eff.stEffId = (uint)_args[1].IntValue;
		int max = _args.GetLength(0);
		if( max > 2 ){
			// The array is sized to the full argument count, so entries past index 3 stay null and
			// their getters return 0 or null.
			eff.param = new object[max];
			eff.param[0] = ChageArgToCrypt( _args[2] );
			if( max > 3 ){
				eff.param[1] = ChageArgToCrypt( _args[3] );
				if( max > 4 ){
					eff.param[2] = ChageArgToCrypt( _args[4] );
					if( max > 5 ){
						eff.param[3] = ChageArgToCrypt( _args[5] );
					}
				}
			}
		}
		
		// An unknown effect id gets an empty effect record, so stEff is never null after this
		// point.
		eff.stEff = GameDataManager.BattleStEffect.SearchBtlStEff(eff.stEffId);
		if( eff.stEff == null ){
			eff.stEff = new GDSBtlStEff.Data();
		}
		
		// Appends at the next free index and advances it.
		uint st_eff_num = ((GDSBtlCmd)_param).m_stEffNum;
		((GDSBtlCmd)_param).m_stEff[st_eff_num] = eff;
		((GDSBtlCmd)_param).m_stEffNum++;
		
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result BTL_CMD_USE_CASE( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }
		UseCase useCase = new UseCase();
		useCase.case_no = (uint)_args[0].IntValue;
		useCase.param = ChageArgToCrypt( _args[1] );
		useCase.change_rank_num = (int)_args[2].IntValue;

		GDSBtlCmd gdsBtlCmd = (GDSBtlCmd)_param;

		uint use_case_num = gdsBtlCmd.m_useCaseNum;
		gdsBtlCmd.m_useCase[use_case_num] = useCase;
		gdsBtlCmd.m_useCaseNum++;
		// Keeps the last command's use-case count in step with the entries appended for it.
		if( gdsBtlCmd.m_lastData != null ){ gdsBtlCmd.m_lastData.useCaseNum++; }

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Int, float and string arguments are wrapped in the matching Crypt type; any other type is
	/// returned as the raw value.
	/// </summary>
	private static object ChageArgToCrypt( ScriptArg _arg ){
		switch(_arg.Type){
		case ScriptArg.ArgType.Int:	return new Crypt.cint(_arg.IntValue);
		case ScriptArg.ArgType.Float:	return new Crypt.cfloat(_arg.FloatValue);
		case ScriptArg.ArgType.String:	return new Crypt.cstring(_arg.StringValue);
		default:						return _arg.Value;
		}
	}
	//----------------------------------------------------
	// @fn		BTL_CMD_DATA
	// @brief	戦闘コマンドデータ読み込み関数／基底
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_CMD_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 9 ){ return ScriptInterpreter.Result.Failure; }
		var gdsBtlCmd = (GDSBtlCmd)_param;
		Data data = new Data();
		
		uint idx = 0;
		// Fields are read by position: id, text id, chara type, type, mp cost, hit range,
		// attribute, one skipped argument, base id, attack count and use rank.
		data.cmdId			= (uint)_args[idx++].IntValue;
		data.cmdTextId		= (uint)_args[idx++].IntValue;
		data.charaType		= (CHARA)_args[idx++].IntValue;
		data.type			= (TYPE)_args[idx++].IntValue;
		data.mpCost			= (uint)_args[idx++].IntValue;
		data.hitRange		= (float)_args[idx++].FloatValue;
		// Negative hit ranges are clamped to zero.
		if(data.hitRange < 0){
			data.hitRange = 0f;
		}
		data.attr			= (uint)_args[idx++].IntValue;
		idx++;
		data.baseCmdId = (uint)_args[idx++].IntValue;
		// A base id of 0 means the command is its own base.
		if(data.baseCmdId == 0){
			data.baseCmdId = data.cmdId;
		}
		data.attackNum	= (uint)_args[idx++].IntValue;
		data.useRank	= (int)_args[idx++].IntValue;
		
		// Chara command data is looked up by base id. When it is missing, the first data found
		// earlier in this parse for the same TYPE is borrowed, or else an empty record is used, so
		// the fallback depends on line order.
		data.charaBtlCmd = GameDataManager.CharaBattleCommand.SearchBtlCmd( data.baseCmdId );
		if( data.charaBtlCmd == null ){
			data.charaBtlCmd = gdsBtlCmd.m_typeBaseCharaData[ (int)data.type ];
			if( data.charaBtlCmd == null ){
				data.charaBtlCmd = new GDSCharaBtlCmd.Data();
			}
		}else{
			if( gdsBtlCmd.m_typeBaseCharaData[ (int)data.type ] == null ){
				gdsBtlCmd.m_typeBaseCharaData[ (int)data.type ] = data.charaBtlCmd;
			}
		}
		
		// This may be null here; BTL_CMD_DATA_STEFF later fills it from a status effect's id.
		data.effectBtlCmd = GameDataManager.EffectBattleCommand.SearchBtlCmd( data.cmdId );

		// The entry is keyed by cmdId as an int, and it becomes the target of the STEFF and
		// USE_CASE lines that follow.
		gdsBtlCmd.m_dataList.Add((int)data.cmdId, data);
		gdsBtlCmd.m_lastData = data;
		return ScriptInterpreter.Result.Success;
	}
	//----------------------------------------------------
	// @fn		BTL_CMD_DATA_STEFF
	// @brief	戦闘コマンドデータステータス異常エフェクト
	//			読み込み関数／全共通
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_CMD_DATA_STEFF( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ){ return ScriptInterpreter.Result.Failure; }
		var gdsBtlCmd = (GDSBtlCmd)_param;
		Data data = gdsBtlCmd.m_lastData;
		if( data == null ){ return ScriptInterpreter.Result.Failure; }

		// The effect just appended sits at stEffIdx + stEffNum before the increment. For example,
		// stEffIdx 5 and stEffNum 0 read index 5, which BTL_CMD_STEFF has just written.
		var stEff = gdsBtlCmd.m_stEff;
		// Only the first effect whose id finds an effect command is used; once it is set, later
		// lines leave it alone.
		if( data.effectBtlCmd == null ){
			data.effectBtlCmd = GameDataManager.EffectBattleCommand.SearchBtlCmd(
				stEff[data.stEffIdx + data.stEffNum].stEffId
			);
		}
		data.stEffNum++;
		return ScriptInterpreter.Result.Success;
	}
	//----------------------------------------------------
	// @fn		BTL_CMD_DATA_STEFF0
	// @brief	戦闘コマンドデータステータス異常エフェクト
	//			読み込み関数／１つめ
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_CMD_DATA_STEFF0( object _param, ScriptArg[] _args )
	{
		Data data = ((GDSBtlCmd)_param).m_lastData;
		if( data == null ){ return ScriptInterpreter.Result.Failure; }
		
		// STEFF0 starts the command's run at the current shared count, so it has to come before
		// STEFF1 and STEFF2 for the same command.
		data.stEffIdx = ((GDSBtlCmd)_param).m_stEffNum;
		data.stEffNum = 0;
		if( BTL_CMD_STEFF( _param, _args ) == ScriptInterpreter.Result.Failure ){
			return ScriptInterpreter.Result.Failure;
		}

		return BTL_CMD_DATA_STEFF( _param, _args );
	}
	//----------------------------------------------------
	// @fn		BTL_CMD_DATA_STEFF1
	// @brief	戦闘コマンドデータステータス異常エフェクト
	//			読み込み関数／２つめ
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_CMD_DATA_STEFF1( object _param, ScriptArg[] _args )
	{
		// STEFF1 and STEFF2 only append, relying on the start index set by STEFF0.
		if( BTL_CMD_STEFF( _param, _args ) == ScriptInterpreter.Result.Failure ){
			return ScriptInterpreter.Result.Failure;
		}
		return BTL_CMD_DATA_STEFF( _param, _args );
	}
	//----------------------------------------------------
	// @fn		BTL_CMD_DATA_STEFF2
	// @brief	戦闘コマンドデータステータス異常エフェクト
	//			読み込み関数／３つめ
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_CMD_DATA_STEFF2( object _param, ScriptArg[] _args )
	{
		if( BTL_CMD_STEFF( _param, _args ) == ScriptInterpreter.Result.Failure ){
			return ScriptInterpreter.Result.Failure;
		}
		return BTL_CMD_DATA_STEFF( _param, _args );
	}
	//----------------------------------------------------
	// @fn		BTL_CMD_DATA_USE_CASE0
	// @brief	戦闘コマンドデータ使用時の変化データ
	//			読み込み関数／１つめ
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_CMD_DATA_USE_CASE0( object _param, ScriptArg[] _args )
	{
		Data data = ((GDSBtlCmd)_param).m_lastData;
		if( data == null ){ return ScriptInterpreter.Result.Failure; }
		
		// USE_CASE0 starts the run at the current shared count; USE_CASE1 then only appends.
		data.useCaseIdx = ((GDSBtlCmd)_param).m_useCaseNum;
		data.useCaseNum = 0;

		return BTL_CMD_USE_CASE( _param, _args );
	}
	//----------------------------------------------------
	// @fn		BTL_CMD_DATA_USE_CASE1
	// @brief	戦闘コマンドデータ使用時の変化データ
	//			読み込み関数／２つめ
	//----------------------------------------------------
	private static ScriptInterpreter.Result BTL_CMD_DATA_USE_CASE1( object _param, ScriptArg[] _args )
	{
		return BTL_CMD_USE_CASE( _param, _args );
	}
}
