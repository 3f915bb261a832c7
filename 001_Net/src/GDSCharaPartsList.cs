/*
 * Holds character part definitions read from a tagged script asset, and turns a part name into an
 * asset path for a given skeleton and part slot. Build clears the list and runs ScriptInterpreter
 * over the bytes with SM_TAG_TABLE. BASE_PATH stores the shared path prefix. Each PARTS tag adds a
 * PartsInfo and remembers it as the last part, and FLAG and HEAD_SCALE tags change that remembered
 * part, so they must come after a PARTS tag. At lookup, SearchParts finds an entry, ConvPartsPath
 * fills the skeleton and slot placeholders, and GetPartsSkeletonId picks the skeleton number,
 * which an optional static delegate can override.
 */
using UnityEngine;

using System;

public class GDSCharaPartsList : GDSBase {
	/// <summary>
	/// When no delegate overrides it, a skeleton's enum value is the number written into asset
	/// paths as two digits. For example, ChildMan gives "50".
	/// </summary>
	public enum SkeletonType{
		None,			// なし
		NormalMan	= 10,	// 大人男
		NormalWoman	= 20,	// 大人女
		MachoMan	= 30,	// マッチョ男
		MachoWoman	= 40,	// マッチョ女
		ChildMan	= 50,	// こども男
		ChildWoman	= 60,	// こども女
	};

	//========================================================
	public enum PartsType{
		// 0は検索時にIDが付与されているかわからないので名前で検索をかける用の判定
		None 		= 0,

		/// <summary>
		/// Values repeat across the face, body and accessory groups (Face, Head and Accessory1 are
		/// all 10), so they compare equal and the number alone does not tell the groups apart. The
		/// number is the two-digit suffix that SearchParts appends and the text that replaces "**"
		/// in a path.
		/// </summary>
		Face		= 10,
		Hair		= 20,
		Brow		= 30,
		Eye			= 40,
		Mouth		= 50,
		FaceExt1	= 60,

		Head		= 10,

		Body		= 20,
		Arm			= 30,
		Leg			= 40,
		Foot		= 50,

		Accessory1	= 10,
		Accessory2	= 20,
		Accessory3	= 30,
		Accessory4	= 40,

	};

	/// <summary>
	/// Equals the 15 non-None entries of PartsType: six face, five body and four accessory.
	/// </summary>
	public static int PartsNum	= 15;

	//========================================================
	private string	m_basePath;
	//========================================================
	public class PartsInfo{
		/// <summary>
		/// The bit positions match the FLAG tag arguments: argument 0 sets HEAD_SCALE and argument
		/// 1 sets ERASE_FACE.
		/// </summary>
		public enum FLAG{
			NONE		= 0,
			HEAD_SCALE	= 1<<0,
			ERASE_FACE	= 1<<1,	// 顔のみの切り替え時にパーツの表示["パーツ名:顔イベント値"](for レイドドリル)
		};

	 	public string		name;
	 	private string		path;

	 	/// <summary>
	 	/// Holds a colour unpacked from the PARTS tag. An alpha of 0 means no colour was given, and
	 	/// that is what IsEnableColor0 and IsEnableColor1 test.
	 	/// </summary>
	 	public Color32		color0;
	 	public Color32		color1;

	 	public uint		flag;
		/// <summary>
		/// Holds two scale vectors, both (1,1,1) until a HEAD_SCALE tag overwrites them. Whether
		/// they apply is kept separately, in the HEAD_SCALE bit.
		/// </summary>
		public Vector3[]	headScale;

		public bool IsEnableColor0(){ return this.color0.a > 0; }
		public bool IsEnableColor1(){ return this.color1.a > 0; }

		public string GetBasePath()				{ return this.path; }
		public void	  SetBasePath( string _path )	{ this.path = _path; }

		public bool IsFlag( FLAG _flag ){ return (flag & (uint)_flag) != 0; }
		/// <summary>
		/// Sets or clears only the bits in _flag and leaves every other bit of flag unchanged.
		/// </summary>
		public void SetFlag( FLAG _flag, bool _enable ){
			if( _enable ){	flag |=  (uint)_flag;	}
			else		{	flag &= ~(uint)_flag;	}
		}

		public bool enableHeadScale	{
			get { return IsFlag( FLAG.HEAD_SCALE ); }
			set { SetFlag( FLAG.HEAD_SCALE, value ); }
		}

		// フラグが有効になっていた場合、顔のみの切り替え時に対象パーツの頭イベント値("パーツ名:顔イベント値")を少し動かせば
		// 表示状態になる（アクセサリの姿勢制御時のチラつき対応用）
		public bool enableEraseFace	{
			get { return IsFlag( FLAG.ERASE_FACE ); }
			set { SetFlag( FLAG.ERASE_FACE, value ); }
		}

		/// <summary>
		/// These operators let code write if(info) or !info as a null test, as SearchParts does
		/// with if(parts).
		/// </summary>
		public static bool operator true(  PartsInfo _info ){ return _info != null; }
		public static bool operator false( PartsInfo _info ){ return _info == null; }
		public static bool operator !( PartsInfo _info ){ return _info == null; }
	};
	//========================================================
	private PartsInfo	  m_lastParts;
	//========================================================
	private Collection<PartsInfo> m_partsList = new Collection<PartsInfo>();
	//========================================================

	private static Func<SkeletonType,string,uint> m_funcGetPartsSkeletonId = null;

	public GDSCharaPartsList(){}

	public string basePath{
		get { return m_basePath; }
	}

	public Collection<PartsInfo> partsList{
		get { return m_partsList; }
	}

	/// <summary>
	/// The delegate is static, so one delegate serves every instance. GetPartsSkeletonId asks it
	/// first.
	/// </summary>
	public static System.Func<SkeletonType,string,uint> FuncGetPartsSkeletonId{
		get { return m_funcGetPartsSkeletonId; }
		set { GDSCharaPartsList.m_funcGetPartsSkeletonId = value; }
	}

	/// <summary>
	/// A set delegate that returns non-zero wins. Otherwise accessory parts (second letter 'e') map
	/// MachoWoman to NormalWoman and ChildWoman to ChildMan, and any other case returns the enum
	/// value itself. For example, MachoWoman with no delegate gives 20 for an accessory name and 40
	/// for a face part.
	/// </summary>
	public static uint GetPartsSkeletonId( SkeletonType _type, string _partsName )
	{
		if( m_funcGetPartsSkeletonId != null ){
			var id = m_funcGetPartsSkeletonId( _type, _partsName );
			if( id != 0 ){
				return id;
			}
		}

		if( IsAccessoryParts( _partsName ) ){
			if( _type == SkeletonType.MachoWoman ){
				_type = SkeletonType.NormalWoman;
			}else if( _type == SkeletonType.ChildWoman ){
				_type = SkeletonType.ChildMan;
			}
		}

		return (uint)_type;
	}

	/// <summary>
	/// Only MachoWoman is remapped, to NormalWoman. Unlike GetPartsSkeletonId, this leaves
	/// ChildWoman unchanged.
	/// </summary>
	public static SkeletonType GetMotionSkeletonType( SkeletonType _type ){
		if( _type == SkeletonType.MachoWoman )
		{
			_type = SkeletonType.NormalWoman;
		}
		return _type;
	}

	/// <summary>
	/// A part name is classified by its first two characters: 'c', then 'f', 'b' or 'e'. These
	/// checks read indexes 0 and 1, so a non-null name needs at least two characters.
	/// </summary>
	public static bool IsEditParts( string _partsName ){
		return _partsName != null && _partsName[0] == 'c' && (_partsName[1] == 'f' || _partsName[1] == 'b' || _partsName[1] == 'e');
	}
	/// <summary>
	/// Unlike IsEditParts, these three checks look only at the second character.
	/// </summary>
	public static bool IsFaceParts( string _partsName ){
		return _partsName != null && _partsName[1] == 'f';
	}
	public static bool IsBodyParts( string _partsName ){
		return _partsName != null && _partsName[1] == 'b';
	}
	public static bool IsAccessoryParts( string _partsName ){
		return _partsName != null && _partsName[1] == 'e';
	}

	public static bool IsWoman( SkeletonType _type ){
		return _type == SkeletonType.NormalWoman || _type == SkeletonType.MachoWoman || _type == SkeletonType.ChildWoman;
	}

	/// <summary>
	/// When a slot is given, the lookup first tries the name plus the slot as two digits; for
	/// example, "xyz" with Eye looks up "xyz40". If that is absent, or no slot was given, the bare
	/// name is searched.
	/// </summary>
	public PartsInfo SearchParts( string _name, PartsType _partsType = PartsType.None )
	{
		if( _partsType != PartsType.None )
		{
			var name = _name + ((uint)_partsType).ToString( "00" );
			var parts = m_partsList.Search( name );
			if( parts ){
				return parts;
			}
		}

		return m_partsList.Search( _name );
	}

	/// <summary>
	/// A null entry gives null. Otherwise the call passes on the entry's name and its own base
	/// path.
	/// </summary>
	public string ConvPartsPath( PartsInfo _info, SkeletonType _skeleton, PartsType _partsType ){
		if( _info == null ){ return null; }
		return this.ConvPartsPath( _skeleton, _partsType, _info.name, _info.GetBasePath() );
	}
	/// <summary>
	/// "##" in the part path becomes the two-digit skeleton id and "**" becomes the two-digit slot
	/// number, then the list-wide m_basePath is put in front. For example, "p##_**" with
	/// NormalWoman, Hair and no delegate becomes m_basePath + "p20_20".
	/// </summary>
	public string ConvPartsPath( SkeletonType _skeleton, PartsType _partsType, string _partsName, string _partsBasePath )
	{
		var path = _partsBasePath;
		path = path.Replace( "##", GDSCharaPartsList.GetPartsSkeletonId( _skeleton, _partsName ).ToString( "00" ) );
		path = path.Replace( "**", ((uint)_partsType).ToString( "00" ) );
		return m_basePath + path;
	}
	/// <summary>
	/// The slot is used twice: it picks the suffixed entry and it fills "**". With PartsType.None,
	/// "**" becomes "00".
	/// </summary>
	public string SearchPartsPath( string _name, SkeletonType _skeleton, PartsType _partsType = PartsType.None ){
		PartsInfo parts = this.SearchParts( _name, _partsType );
		if( parts == null ){ return null; }
	
		return ConvPartsPath( parts, _skeleton, _partsType );
	}

	//========================================================
	//========================================================
	public override void Clear()
	{
		m_partsList.Clear();
	}
	public override void Build( byte[] _asset_bytes )
	{
		// Clearing first means a rebuild replaces the earlier parts instead of merging with them.
		this.Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, SM_TAG_TABLE );
		// Setup runs once, after every PARTS entry has been added.
		m_partsList.Setup();
	}

	//========================================================
	//========================================================
	public static Color32 ConvUIntToColor( uint _color ){
		// Unpacks 0xRRGGBBAA, with the top byte as red and the lowest byte as alpha. For example,
		// 0xFF8000FF gives (255,128,0,255).
		return new Color32( (byte)(_color>>24), (byte)((_color>>16)&0xff), (byte)((_color>>8)&0xff), (byte)(_color&0xff) );
	}
	//========================================================
	//========================================================
	private static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( "CHARA_PARTS_BASE_PATH"		, BASE_PATH ),
		new ScriptInterpreter.Tag( "CHARA_PARTS_PARTS"			, PARTS ),
		new ScriptInterpreter.Tag( "CHARA_PARTS_PARTS_FLAG"		, FLAG ),
		new ScriptInterpreter.Tag( "CHARA_PARTS_PARTS_HEAD_SCALE", HEAD_SCALE ),
		new ScriptInterpreter.Tag( "CHARA_PARTS_PARTS_LIST_BEG"	, NO_DATA ),
	};

	/// <summary>
	/// Accepts the list-begin tag without reading its arguments.
	/// </summary>
	private static ScriptInterpreter.Result NO_DATA( object _param, ScriptArg[] _args ){
		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------------------------------------
	// ベースパス
	//--------------------------------------------------------------------------------
	private static ScriptInterpreter.Result BASE_PATH( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }

		var list		= (GDSCharaPartsList)_param;
		// Stored as given and put in front of every path by ConvPartsPath.
		list.m_basePath	= _args[0].StringValue;

		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------------------------------------
	// パーツデータ
	//--------------------------------------------------------------------------------
	private static ScriptInterpreter.Result PARTS( object _param, ScriptArg[] _args )
	{
		// Needs at least a name and a path. Arguments 3 and 4 are optional packed colours.
		if( _args.Length < 2 ){ return ScriptInterpreter.Result.Failure; }

		var list	= (GDSCharaPartsList)_param;
		var info	= new PartsInfo();

		info.name	  = _args[0].StringValue;
		info.SetBasePath( _args[1].StringValue );
		if(_args.Length >= 3)
		{
			uint color  = (uint)_args[2].IntValue;
			// Zero leaves the default colour, whose alpha is 0, so the colour counts as disabled.
			// A non-zero value with an alpha byte of 0, such as 0xFF000000, has its alpha raised
			// to 1 so that it still reports as set.
			if(color > 0)
			{
				info.color0 = GDSCharaPartsList.ConvUIntToColor(color);
				if(info.color0.a <= 0){ info.color0.a = 1; }
			}

			if(_args.Length >= 4)
			{
				color  = (uint)_args[3].IntValue;
				if(color > 0)
				{
					info.color1 = GDSCharaPartsList.ConvUIntToColor(color);
					if(info.color1.a <= 0){ info.color1.a = 1; }
				}
			}
		}

		info.enableHeadScale	= false;
		info.headScale	= new Vector3[]{ Vector3.one,Vector3.one };

		// The entry is keyed by name. FLAG and HEAD_SCALE tags that follow reach it through
		// m_lastParts.
		list.m_partsList.Add( info.name, info );
		list.m_lastParts = info;

		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------------------------------------
	// フラグ
	//--------------------------------------------------------------------------------
	private static ScriptInterpreter.Result FLAG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){ return ScriptInterpreter.Result.Failure; }

		var list	= (GDSCharaPartsList)_param;

		// Fails unless an earlier PARTS tag has set m_lastParts.
		if( list.m_lastParts == null ){
			return ScriptInterpreter.Result.Failure;
		}

		var info	= list.m_lastParts;

		// Each true argument i sets bit i, wrapping past 31. False arguments leave bits as they
		// are, so repeated FLAG tags can only add bits.
		for( int i = 0; i < _args.Length; i++ ){
			if( _args[i].BoolValue )	{
				info.flag	|=  (1u<<(i&31));
			}
		}

		return ScriptInterpreter.Result.Success;
	}
	//--------------------------------------------------------------------------------
	// 頭スケール
	//--------------------------------------------------------------------------------
	private static ScriptInterpreter.Result HEAD_SCALE( object _param, ScriptArg[] _args )
	{
		// Reads six floats: x, y and z of headScale[0], then x, y and z of headScale[1].
		if( _args.Length < 6 ){ return ScriptInterpreter.Result.Failure; }

		var list	= (GDSCharaPartsList)_param;

		if( list.m_lastParts == null ){
			return ScriptInterpreter.Result.Failure;
		}

		var info	= list.m_lastParts;

		// Array elements of a struct type are written in place, so headScale changes directly. Any
		// component that is zero or negative becomes 1; for example, (0.5,-1,2) is stored as
		// (0.5,1,2).
		for( int i = 0; i < 2; i++ )
		{
			info.headScale[ i ].x = _args[ 0+i*3 ].FloatValue;
			info.headScale[ i ].y = _args[ 1+i*3 ].FloatValue;
			info.headScale[ i ].z = _args[ 2+i*3 ].FloatValue;

			if( info.headScale[ i ].x <= 0 ){ info.headScale[i].x = 1; }
			if( info.headScale[ i ].y <= 0 ){ info.headScale[i].y = 1; }
			if( info.headScale[ i ].z <= 0 ){ info.headScale[i].z = 1; }
		}

		return ScriptInterpreter.Result.Success;
	}
}
