/*
 * Defines mount data and the per-type camera and speed parameters, both loaded from one script
 * asset. A mount item id packs two numbers: the three digits above the last give the RideType, and
 * the last digit gives the variation, which GetRideType and GetRideVariation unpack. Build clears
 * state and parses. RIDE_DATA_DATA adds a RideData keyed by item id and remembers it so the next
 * skill line fills its RideSkill, while RIDE_PARAM_DATA_PARAM adds a RideParam keyed by
 * GetRideParamKey. A RideData finds its RideParam through the global GameDataCommon.RideConfig,
 * using its own type and ParamVariation.
 */
using UnityEngine;

/// <summary>
/// 騎乗データの定義を管理
/// </summary>
public class GDSRideConfig : GDSBase
{
	/// <summary>
	/// 騎乗の種類
	/// </summary>
	public enum RideType
	{
		Invalid = -1,
		None,		// 非騎乗
		Turtle,
		Horse,
		Dragon,
		Max,
	}
	
	/// <summary>
	/// 乗り物用アイテムIDから変身系タイプを取得する
	/// </summary>
	public static RideType GetRideType( uint _mount_item_id )
	{
		// Drops the last digit and keeps the next three, so item 10021 gives 1002 % 1000 = 2,
		// which is Horse. The cast does not check range, so a result of 4 or more gives a RideType
		// value with no named member.
		return (RideType)( ( _mount_item_id / 10 ) % 1000 );
	}
	
	/// <summary>
	/// 乗り物用アイテムIDから変身系バリエーション番号を取得する
	/// </summary>
	public static uint GetRideVariation( uint _mount_item_id )
	{
		// The last decimal digit, so variations run from 0 to 9; item 10021 gives 1.
		return _mount_item_id % 10;
	}

	/// <summary>
	/// 乗り物全データ取得
	/// </summary>
	/// <returns> 乗り物データリスト </returns>
	public RideData[] RideDataList
	{
		get{ return m_RideDataList.Array; }
	}
	
	/// <summary>
	/// 乗り物パラメータ一覧
	/// </summary>
	public RideParam[] RideParamList
	{
		get { return m_RideParamList.Array; }
	}

	/// <summary>
	/// 乗り物データ検索
	/// </summary>
	/// <param name="_mount_item_id"> 検索キー </param>
	/// <returns> 乗り物データ返却 </returns>
	public RideData SearchRideData( uint _mount_item_id )
	{
		return m_RideDataList.Search( _mount_item_id );
	}
	
	/// <summary>
	/// Linear scan that compares the built resource name, so ModelId 12345 matches "vc012345". It
	/// returns the first match in list order, or null.
	/// </summary>
	public RideData SearchRideData( string _model_id )
	{
		foreach(RideData one in RideDataList)
		{
			if( one.GetModelName() == _model_id ) return one;
		}
		return null;
	}
	
	/// <summary>
	/// 乗り物パラメーター
	/// </summary>
	/// <param name="_ride_type"> 騎乗種類 </param>
	/// <param name="_ride_variation"> 変身バリエーション番号 </param>
	public RideParam SearchRideParam( RideType _ride_type, uint _ride_variation = 0 )
	{
		// Uses the same packed key the loader stored with, so type and variation must exactly
		// match a RIDE_PARAM_DATA_PARAM line; the default variation 0 finds the base entry.
		RideParam param = m_RideParamList.Search( GetRideParamKey( _ride_type, _ride_variation ) );
		return param;
	}

	/// <summary>
	/// 乗り物パラメータ
	/// </summary>
	public class RideParam
	{
		public RideType	RideObjType;			// 騎乗系タイプ
		public uint		ParamVariation;			// バリエーション番号
		public Vector3	MyCharaCameraPos;		// カメラユニットの座標オフセット
		public Vector3	MyCharaCameraRot;		// カメラユニットの回転オフセット
		public float	FieldModeScale;			// 通常移動の移動速度・カメラ速度のパラメータを倍にする
	}
	
	/// <summary>
	/// スキルタイプ
	/// </summary>
	public enum RideSkillType : int
	{
		None,
		AfterBtlHeal,	// 戦闘後に自動回復する
		BeforeBtlAttak,	// 戦闘前に自動で先制攻撃する
	};

	/// <summary>
	/// スキルによる挙動任せ値
	/// </summary>
	public class RideSkill
	{
		/// <summary>
		/// Holds the skill type in a Crypt.cint wrapper, and SkillType converts it to and from the
		/// enum.
		/// </summary>
		Crypt.cint			c_skill_type;	// 挙動システムのタイプ

		public object[]	param;			// 挙動システムによって変える共通パラメータ
		public RideSkillType SkillType 		{ get { return (RideSkillType)c_skill_type.Value; } set { c_skill_type.Value = (int)value; } }
		/// <summary>
		/// Each getter returns a zero-like default for a null slot and otherwise casts the slot to
		/// the wrapper that ChageArgToCrypt made for that argument's type. The index must therefore
		/// point at an argument of the matching kind; GetParamFloat on an int slot throws
		/// InvalidCastException.
		/// </summary>
		public int GetParamInt( int _idx )	{ return param[_idx] == null ? 0    : ((Crypt.cint)param[_idx]).Value; }
		public float GetParamFloat( int _idx )	{ return param[_idx] == null ? 0.0f : ((Crypt.cfloat)param[_idx]).Value; }
		public string GetParamString( int _idx ){ return param[_idx] == null ? string.Empty  : ((Crypt.cstring)param[_idx]).Value; }
		public object GetParamObject( int _idx ){ return param[_idx]; }
	}

	/// <summary>
	/// 乗り物のデータ
	/// </summary>
	public class RideData
	{
		Crypt.cuint		c_mount_item_id	= new Crypt.cuint( 0 );	// キーになるアイテムIDです。必ずユニークになるように。
		Crypt.cuint		c_ride_name_id	= new Crypt.cuint( 0 );	// 乗り物登録名ID
		Crypt.cuint		c_model_id		= new Crypt.cuint( 0 );	// モデルID
		Crypt.cstring	c_model_icon_id	= new Crypt.cstring( null );	// アイコンID
		Crypt.cbool		c_is_show_icon	= new Crypt.cbool( false );		// アイテムを持ってなくても図鑑に表示するかどうか。
		Crypt.cfloat	c_speed_rate	= new Crypt.cfloat( 0.0f );		// 移動速度補正値
		Crypt.cuint		c_se_name_id	= new Crypt.cuint( 0 );	// 足音用PostSEName（SEを切る必要がなければ0で）
		Crypt.cuint		c_param_val		= new Crypt.cuint( 0 );	// パラメータ変奏番号

		public uint MountItemID				{ get { return c_mount_item_id.Value; } set { c_mount_item_id.Value = value; } }
		public uint RideNameId				{ get { return c_ride_name_id.Value; } set { c_ride_name_id.Value = value; } }
		public uint ModelId					{ get { return c_model_id.Value;     } set { c_model_id.Value     = value; } }
		
		public string ModelIconId			{ get { return c_model_icon_id.Value; } set { c_model_icon_id.Value = value; } }
		public bool IsShowIconNoItem		{ get { return c_is_show_icon.Value;  } set { c_is_show_icon.Value  = value; } }
		public float SpeedRate				{ get { return c_speed_rate.Value;    } set { c_speed_rate.Value    = value; } }
		public uint FootSeNameId			{ get { return c_se_name_id.Value;    } set { c_se_name_id.Value    = value; } }
		public uint ParamVariation			{ get { return c_param_val.Value;     } set { c_param_val.Value     = value; } }

		public RideSkill RideSkillData;		// スキルによる挙動任せ値

		/// <summary>
		/// 乗り物タイプ
		/// </summary>
		public RideType RideType		{ get { return GetRideType( MountItemID ); } }

		/// <summary>
		/// 変身系バリエーション番号
		/// </summary>
		public uint RideVariation		{ get{ return GetRideVariation( MountItemID ); } }

		/// <summary>
		/// リソース名（ファイル名）の取得.
		/// </summary>
		public string GetModelName()
		{
			// Zero-padded to six digits, so ModelId 123 gives "vc000123".
			return "vc" + ModelId.ToString( "000000" );
		}

		/// <summary>
		/// モーション名取得
		/// </summary>
		public string GetModelMotionName()
		{
			// Integer division rounds the model id down to its thousand, so ModelId 12345 gives
			// 12000 and "vc012000". Every model in one thousand block therefore shares a motion
			// set.
			uint anim_id = ( ModelId / 1000 ) * 1000; 
			return "vc" + anim_id.ToString( "000000" );
		}

		/// <summary>
		/// 騎乗パラメーター取得
		/// </summary>
		public RideParam GetRideParam()
		{
			// Goes through the global GameDataCommon.RideConfig rather than the instance that
			// loaded this record. It pairs the type taken from the item id with ParamVariation,
			// not with RideVariation.
			return GameDataCommon.RideConfig.SearchRideParam( RideType, ParamVariation );
		}
	}

	#region PROTECTED
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( RIDE_DATA_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( RIDE_DATA_DATA ),
		new ScriptInterpreter.Tag( RIDE_DATA_DATA_SKILL_DATA ),
		new ScriptInterpreter.Tag( RIDE_PARAM_DATA_PARAM_LIST_BEG ),
		new ScriptInterpreter.Tag( RIDE_PARAM_DATA_PARAM ),
	};

	/// <summary>
	/// Passes the first argument to Setup as the list size.
	/// </summary>
	private static ScriptInterpreter.Result RIDE_DATA_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		GDSRideConfig sel = ( GDSRideConfig )_param;
		sel.m_RideDataList.Setup( _args[ 0 ].IntValue );

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Reads eight values in order: item id, name id, model id, icon id string, show-without-item
	/// flag, speed rate, footstep sound id and parameter variation.
	/// </summary>
	private static ScriptInterpreter.Result RIDE_DATA_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		RideData data = new RideData();
		
		int i = 0;
		data.MountItemID	= _args[ i++ ].UIntValue;
		data.RideNameId		= _args[ i++ ].UIntValue;
		data.ModelId		= _args[ i++ ].UIntValue;
		data.ModelIconId	= _args[ i++ ].StringValue;
		data.IsShowIconNoItem = _args[ i++ ].BoolValue;
		data.SpeedRate		= _args[ i++ ].FloatValue;
		data.FootSeNameId	= _args[ i++ ].UIntValue;
		data.ParamVariation	= _args[ i++ ].UIntValue;

		data.RideSkillData	= new RideSkill();		// 別のタイプで上書きされるまでは作業情報をクリアして None で終わる

		GDSRideConfig sel = ( GDSRideConfig )_param;
		// Keyed by the uint item id, which is the key SearchRideData(uint) looks up.
		sel.m_RideDataList.Add( data.MountItemID, data );
		
		// Kept so that a RIDE_DATA_DATA_SKILL_DATA line right after this one attaches to this
		// record.
		sel.m_TmpLastRideData = data;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Fills the skill of the latest RideData and fails if no data line has been read since Clear.
	/// The first argument is the skill type and the rest become param, so (1, 50, 0.5) gives
	/// AfterBtlHeal with param[0] a cint of 50 and param[1] a cfloat of 0.5. A second skill line
	/// for the same record replaces the first.
	/// </summary>
	private static ScriptInterpreter.Result RIDE_DATA_DATA_SKILL_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		GDSRideConfig sel = ( GDSRideConfig )_param;
		if( sel.m_TmpLastRideData == null ) {
			return ScriptInterpreter.Result.Failure;
		}

		RideSkill skill = sel.m_TmpLastRideData.RideSkillData;

		int index = 0;
		skill.SkillType = ( RideSkillType )_args[ index++ ].IntValue;
		skill.param = new object[ _args.Length - 1 ];
		for( int i = 1; i < _args.Length; ++i ) {
			skill.param[ i-1 ] = ChageArgToCrypt( _args[ i ] );
		}

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result RIDE_PARAM_DATA_PARAM_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		GDSRideConfig sel = ( GDSRideConfig )_param;
		sel.m_RideParamList.Setup( _args[ 0 ].IntValue );

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Reads nine values in order: type, variation, camera position x, y, z, camera rotation x, y,
	/// z, and field mode scale.
	/// </summary>
	private static ScriptInterpreter.Result RIDE_PARAM_DATA_PARAM( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) {
			return ScriptInterpreter.Result.Failure;
		}

		RideParam param = new RideParam();

		int index = 0;
		param.RideObjType			= ( RideType )_args[ index++ ].IntValue;
		param.ParamVariation		= _args[ index++ ].UIntValue;
		param.MyCharaCameraPos.x	= _args[ index++ ].FloatValue;
		param.MyCharaCameraPos.y	= _args[ index++ ].FloatValue;
		param.MyCharaCameraPos.z	= _args[ index++ ].FloatValue;
		param.MyCharaCameraRot.x	= _args[ index++ ].FloatValue;
		param.MyCharaCameraRot.y	= _args[ index++ ].FloatValue;
		param.MyCharaCameraRot.z	= _args[ index++ ].FloatValue;
		param.FieldModeScale		= _args[ index++ ].FloatValue;

		GDSRideConfig sel = ( GDSRideConfig )_param;
		// Stored under the packed key, so Horse with variation 1 is stored under 2001.
		sel.m_RideParamList.Add( GetRideParamKey( param.RideObjType, param.ParamVariation ), param );

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// スクリプト引数をICryptObjectに入れる
	/// </summary>
	private static object ChageArgToCrypt( ScriptArg _arg )
	{
		switch( _arg.Type ) {
			case ScriptArg.ArgType.Int:
				return new Crypt.cint( _arg.IntValue );
			case ScriptArg.ArgType.Float:
				return new Crypt.cfloat( _arg.FloatValue );
			case ScriptArg.ArgType.String:
				return new Crypt.cstring( _arg.StringValue );
			default:
				return _arg.Value;
		}
	}

	/// <summary>
	/// パラメータキーを取得します.
	/// </summary>
	private static int GetRideParamKey( RideType _ride_type, uint _ride_variation )
	{
		// Type times 1000 plus variation, so Dragon with variation 2 gives 3002. Keys stay
		// distinct only while the variation is below 1000.
		return (int)_ride_type * 1000 + (int)_ride_variation;
	}

	private Collection<RideData,uint>	m_RideDataList = new Collection<RideData, uint>();		// 乗り物のデータ
	private Collection<RideParam>		m_RideParamList = new Collection<RideParam>();			// 乗り物のパラメーター
	#endregion

	#region PUBLIC
	public override void Build( byte[] _asset_bytes )
	{
		Clear();

		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
	}

	/// <summary>
	/// Also drops the pending record, so a skill line at the start of the next build cannot land on
	/// old data.
	/// </summary>
	public override void Clear()
	{
		m_RideDataList.Clear();
		m_RideParamList.Clear();

		m_TmpLastRideData = null;	// ビルド時ワーク削除
	}
	#endregion

	private RideData	m_TmpLastRideData = null;	// ビルド時ワーク

}
