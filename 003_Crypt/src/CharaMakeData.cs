/*
 * Holds one character's appearance settings: sex, body type, six part numbers, four color indices,
 * four face-part offsets and a voice number. Each value sits in a Crypt field and is reached only
 * through a matching property. Values come in from a preset, from network avatar info or from save
 * data, and Save writes them under the same tags that Load reads back. The derived accessors
 * combine the stored numbers with sex and body type through GDSCharaMake to build part and voice
 * IDs. They then look those IDs up in GameDataManager.CharaMake to produce model name strings and
 * colors.
 */
using System;
using UnityEngine;
using Crypt;


/// <summary>
/// Equality is defined only through the == and != operators at the end, which compare all seventeen
/// stored values.
/// </summary>
public struct CharaMakeData {
	/// <summary>
	/// Fixed sample look: a boy with a normal body, part number 1 for every part, skin/hair/eye/lip
	/// color indices 3/5/2/1, zero offsets and voice 1. Because this is a static readonly struct
	/// field, calling Reset or SetPreset directly on it changes only a temporary copy, so copy it
	/// into a local first.
	/// </summary>
	static public readonly CharaMakeData DummyData = new CharaMakeData {
		m_sex_type			= (byte)GDSCharaMake.SexType	.BOY			,
		m_body_type			= (byte)GDSCharaMake.BodyType	.NORMAL			,
		m_parts_hair		= 1												,
		m_parts_outline		= 1												,
		m_parts_brow		= 1												,
		m_parts_eye			= 1												,
		m_parts_mouth		= 1												,
		m_parts_special		= 1												,
		m_color_skin		= 3												,
		m_color_hair		= 5												,
		m_color_eye			= 2												,
		m_color_lip			= 1												,
		m_offset_brow_x		= 0												,
		m_offset_brow_y		= 0												,
		m_offset_eye_x		= 0												,
		m_offset_eye_y		= 0												,
		m_voice_no			= 1												,
	};

	/// <summary>
	/// Backing storage for the public properties below. Besides those properties, only Reset
	/// touches these fields, and it replaces each one with a new instance built from 0.
	/// </summary>
	private Crypt.cbyte		c_sex_type				;
	private Crypt.cbyte		c_body_type				;
	private Crypt.cushort	c_parts_hair			;
	private Crypt.cushort	c_parts_outline			;
	private Crypt.cushort	c_parts_brow			;
	private Crypt.cushort	c_parts_eye				;
	private Crypt.cushort	c_parts_mouth			;
	private Crypt.cushort	c_parts_special			;
	private Crypt.cbyte		c_color_skin			;
	private Crypt.cbyte		c_color_hair			;
	private Crypt.cbyte		c_color_eye				;
	private Crypt.cbyte		c_color_lip				;
	private Crypt.cshort	c_offset_brow_x			;
	private Crypt.cshort	c_offset_brow_y			;
	private Crypt.cshort	c_offset_eye_x			;
	private Crypt.cshort	c_offset_eye_y			;
	private Crypt.cushort	c_voice_no				;
	
	// プロパティアクセサ.
	public byte m_sex_type			{ get { return c_sex_type			.Value; } set{ c_sex_type			.Value = value; } }
	public byte m_body_type			{ get { return c_body_type			.Value; } set{ c_body_type			.Value = value; } }
	public ushort m_parts_hair		{ get { return c_parts_hair			.Value; } set{ c_parts_hair			.Value = value; } }
	public ushort m_parts_outline	{ get { return c_parts_outline		.Value; } set{ c_parts_outline		.Value = value; } }
	public ushort m_parts_brow		{ get { return c_parts_brow			.Value; } set{ c_parts_brow			.Value = value; } }
	public ushort m_parts_eye		{ get { return c_parts_eye			.Value; } set{ c_parts_eye			.Value = value; } }
	public ushort m_parts_mouth		{ get { return c_parts_mouth		.Value; } set{ c_parts_mouth		.Value = value; } }
	public ushort m_parts_special	{ get { return c_parts_special		.Value; } set{ c_parts_special		.Value = value; } }
	public byte m_color_skin		{ get { return c_color_skin			.Value; } set{ c_color_skin			.Value = value; } }
	public byte m_color_hair		{ get { return c_color_hair			.Value; } set{ c_color_hair			.Value = value; } }
	public byte m_color_eye			{ get { return c_color_eye			.Value; } set{ c_color_eye			.Value = value; } }
	public byte m_color_lip			{ get { return c_color_lip			.Value; } set{ c_color_lip			.Value = value; } }
	/// <summary>
	/// The offsets are kept as raw shorts; the BrowOffset and EyeOffset float properties further
	/// down scale them to roughly -1..1.
	/// </summary>
	public short m_offset_brow_x	{ get { return c_offset_brow_x		.Value; } set{ c_offset_brow_x		.Value = value; } }
	public short m_offset_brow_y	{ get { return c_offset_brow_y		.Value; } set{ c_offset_brow_y		.Value = value; } }
	public short m_offset_eye_x		{ get { return c_offset_eye_x		.Value; } set{ c_offset_eye_x		.Value = value; } }
	public short m_offset_eye_y		{ get { return c_offset_eye_y		.Value; } set{ c_offset_eye_y		.Value = value; } }
	public ushort m_voice_no		{ get { return c_voice_no			.Value; } set{ c_voice_no			.Value = value; } }

	// リセット.
	public void Reset() {
		// Every field is replaced with a new instance constructed from 0, without going through
		// the property setters.
		c_sex_type			= new Crypt.cbyte(0);
		c_body_type			= new Crypt.cbyte(0);
		c_parts_hair		= new Crypt.cushort(0);
		c_parts_outline		= new Crypt.cushort(0);
		c_parts_brow		= new Crypt.cushort(0);
		c_parts_eye			= new Crypt.cushort(0);
		c_parts_mouth		= new Crypt.cushort(0);
		c_parts_special		= new Crypt.cushort(0);
		c_color_skin		= new Crypt.cbyte(0);
		c_color_hair		= new Crypt.cbyte(0);
		c_color_eye			= new Crypt.cbyte(0);
		c_color_lip			= new Crypt.cbyte(0);
		c_offset_brow_x		= new Crypt.cshort(0);
		c_offset_brow_y		= new Crypt.cshort(0);
		c_offset_eye_x		= new Crypt.cshort(0);
		c_offset_eye_y		= new Crypt.cshort(0);
		c_voice_no			= new Crypt.cushort(0);
	}
	// 見本設定.
	public void SetPreset( GDSCharaMake.PresetInfo _preset ) {
		// A null preset leaves every value unchanged. A preset sets only the six parts, the four
		// colors and the voice; sex, body type and the four offsets keep their current values.
		if ( _preset == null ){
			return;
		}
		m_parts_hair		=  _preset.m_hair_no		;
		m_parts_outline		=  _preset.m_outline_no		;
		m_parts_brow		=  _preset.m_brow_no		;
		m_parts_eye			=  _preset.m_eye_no			;
		m_parts_mouth		=  _preset.m_mouth_no		;
		m_parts_special		=  _preset.m_special_no		;
		m_color_skin		=  _preset.m_clr_skin_no	;
		m_color_hair		=  _preset.m_clr_hair_no	;
		m_color_eye			=  _preset.m_clr_eye_no		;
		m_color_lip			=  _preset.m_clr_lip_no		;
		m_voice_no			=  _preset.m_voice_no		;
	}
	

	// ネットで読み込んだアバター情報に変換する.
	public void SetByNetInfo( int _gender, Net.ApiCommonData.AvatartInfo _avatar_info ) {
		// The network field names differ from the local ones: face_type fills the outline part,
		// skin_type the skin color and lip_type the lip color. Each value is narrowed with an
		// explicit cast. Under unchecked arithmetic an out-of-range integer keeps only its low
		// bits, so 65537 cast to ushort gives 1.
		m_sex_type			= (byte)_gender							;
		m_body_type			= (byte)_avatar_info.body_type			;
		m_parts_hair		= (ushort)_avatar_info.hair_type		;
		m_parts_outline		= (ushort)_avatar_info.face_type		;
		m_parts_brow		= (ushort)_avatar_info.eyebrow_type		;
		m_parts_eye			= (ushort)_avatar_info.eye_type			;
		m_parts_mouth		= (ushort)_avatar_info.mouth_type		;
		m_parts_special		= (ushort)_avatar_info.special_type		;
		m_color_skin		= (byte)_avatar_info.skin_type			;
		m_color_hair		= (byte)_avatar_info.hair_color_type	;
		m_color_eye			= (byte)_avatar_info.eye_color_type		;
		m_color_lip			= (byte)_avatar_info.lip_type			;
		m_offset_brow_x		= (short)_avatar_info.brow_offset_x		;
		m_offset_brow_y		= (short)_avatar_info.brow_offset_y		;
		m_offset_eye_x		= (short)_avatar_info.eye_offset_x		;
		m_offset_eye_y		= (short)_avatar_info.eye_offset_y		;
		m_voice_no			= (ushort)_avatar_info.voice			;
	}
	
	// アクセサ.
	public uint HairID {
		// The getter stores no ID. It rebuilds one on every call from the current sex, body type,
		// HAIR and the stored part number, so changing sex or body changes every part ID. The
		// setter keeps only the part number that GetPartsNo extracts; sex and body type are not
		// updated from the given ID.
		get{ return GDSCharaMake.CreatePartsID( (GDSCharaMake.SexType)m_sex_type, (GDSCharaMake.BodyType)m_body_type, GDSCharaMake.PartsType.HAIR		, m_parts_hair		); }
		set{ m_parts_hair		= (ushort)GDSCharaMake.GetPartsNo( value ); }
	}
	public uint OutlineID {
		// Same pattern as HairID. GetFaceModelId and SpecialModelId use this ID to find the face
		// outline that the other face parts are named against.
		get{ return GDSCharaMake.CreatePartsID( (GDSCharaMake.SexType)m_sex_type, (GDSCharaMake.BodyType)m_body_type, GDSCharaMake.PartsType.OUTLINE	, m_parts_outline	); }
		set{ m_parts_outline	= (ushort)GDSCharaMake.GetPartsNo( value ); }
	}
	public uint BrowID {
		get{ return GDSCharaMake.CreatePartsID( (GDSCharaMake.SexType)m_sex_type, (GDSCharaMake.BodyType)m_body_type, GDSCharaMake.PartsType.BROW		, m_parts_brow		); }
		set{ m_parts_brow		= (ushort)GDSCharaMake.GetPartsNo( value ); }
	}
	public uint EyeID {
		get{ return GDSCharaMake.CreatePartsID( (GDSCharaMake.SexType)m_sex_type, (GDSCharaMake.BodyType)m_body_type, GDSCharaMake.PartsType.EYE		, m_parts_eye		); }
		set{ m_parts_eye		= (ushort)GDSCharaMake.GetPartsNo( value ); }
	}
	public uint MouthID {
		get{ return GDSCharaMake.CreatePartsID( (GDSCharaMake.SexType)m_sex_type, (GDSCharaMake.BodyType)m_body_type, GDSCharaMake.PartsType.MOUTH	, m_parts_mouth		); }
		set{ m_parts_mouth		= (ushort)GDSCharaMake.GetPartsNo( value ); }
	}
	public uint SpecialID {
		get{ return GDSCharaMake.CreatePartsID( (GDSCharaMake.SexType)m_sex_type, (GDSCharaMake.BodyType)m_body_type, GDSCharaMake.PartsType.SPECIAL	, m_parts_special	); }
		set{ m_parts_special	= (ushort)GDSCharaMake.GetPartsNo( value ); }
	}
	public GDSCharaPartsList.SkeletonType GetSkeltonType() {
		// The skeleton type depends only on sex and body type, never on the part selections.
		return CharaMakeUtility.GetSkeletonType( (GDSCharaMake.SexType)m_sex_type, (GDSCharaMake.BodyType)m_body_type );
	}
	

	// 読み込むモデル名の取得.
	private string GetModelId( uint _parts_id ) {
		// Null means no model: either the ID is not in the chara-make table or the part is the
		// nothing part. Otherwise the name is "cf", then the model number padded to at least two
		// digits, then "01". Model number 7 gives "cf0701"; 123 gives "cf12301".
		GDSCharaMake.PartsInfo info = GameDataManager.CharaMake.SearchParts( _parts_id );
		return ((info!=null)&&(!info.IsNothingParts)) ? "cf"+info.m_model_no.ToString("d2")+"01" : null;
	}
	public GameDataCommon.GENDER GetGender() {
		// Gender is derived from sex type alone.
		return CharaMakeUtility.GetGender( (GDSCharaMake.SexType)m_sex_type );
	}
	// 顔パーツのモデル名.
	private string GetFaceModelId( uint _parts_id ) {
		// Face parts are named relative to the current outline, so both lookups must succeed. An
		// ordinary part joins the outline's and the part's model numbers, each padded to two
		// digits: outline 2 with part 5 gives "cf0205". A part flagged IsSpecialParts instead
		// returns the outline's own name from GetModelId, for example "cf0201".
		GDSCharaMake.PartsInfo outline	= GameDataManager.CharaMake.SearchParts( OutlineID );
		GDSCharaMake.PartsInfo parts	= GameDataManager.CharaMake.SearchParts( _parts_id );
		// 顔の輪郭が無ければ、見れないー.
		if ( (outline==null)||(parts==null)||(parts.IsNothingParts) ){
			return null;
		}
		// モデル名返す.
		return parts.IsSpecialParts ? GetModelId( OutlineID ) : "cf"+outline.m_model_no.ToString("d2")+parts.m_model_no.ToString("d2");
	}
	public string HairModelId {
		get{ return GetModelId( HairID ); }
	}
	public string OutlineModelId {
		// Passes SpecialID. Since GetFaceModelId looks up the outline itself, the result is the
		// outline's own "cfNN01" name when the special part is flagged special. Otherwise it is
		// "cf" followed by the outline number and the special part's model number.
		get{ return GetFaceModelId( SpecialID ); }
	}
	public string BrowModelId {
		get{ return GetFaceModelId( BrowID ); }
	}
	public string EyeModelId {
		get{ return GetFaceModelId( EyeID ); }
	}
	public string MouthModelId {
		get{ return GetFaceModelId( MouthID ); }
	}
	public string SpecialModelId {
		get{
			// A name is returned only when the special part exists, is not the nothing part and is
			// flagged special. Its suffix comes from m_special_no rather than m_model_no: outline
			// 4 with special number 2 gives "cf0402". Every other case gives null.
			GDSCharaMake.PartsInfo outline	= GameDataManager.CharaMake.SearchParts( OutlineID );
			GDSCharaMake.PartsInfo special	= GameDataManager.CharaMake.SearchParts( SpecialID );
			return ((outline!=null)&&(special!=null)&&(!special.IsNothingParts)&&(special.IsSpecialParts)) ? "cf"+outline.m_model_no.ToString("d2")+special.m_special_no.ToString("d2") : null;
		}
	}
	
	// 色アクセサ.
	public Color32 SkinColor {
		// Each color index is looked up under its own color type. An index with no entry yields
		// opaque black (0,0,0,255) instead of null; the same holds for the hair, eye and lip
		// colors below.
		get{ GDSCharaMake.ColorInfo.ColorData data = GameDataManager.CharaMake.SearchColorData( GDSCharaMake.ColorType.SKIN		, m_color_skin	); return ( data != null ) ? data.m_color : new Color32( 0,0,0, 255 ); }
	}
	public Color32 HairColor {
		get{ GDSCharaMake.ColorInfo.ColorData data = GameDataManager.CharaMake.SearchColorData( GDSCharaMake.ColorType.HAIR		, m_color_hair	); return ( data != null ) ? data.m_color : new Color32( 0,0,0, 255 ); }
	}
	public Color32 EyeColor {
		get{ GDSCharaMake.ColorInfo.ColorData data = GameDataManager.CharaMake.SearchColorData( GDSCharaMake.ColorType.EYE		, m_color_eye	); return ( data != null ) ? data.m_color : new Color32( 0,0,0, 255 ); }
	}
	public Color32 LipColor {
		get{ GDSCharaMake.ColorInfo.ColorData data = GameDataManager.CharaMake.SearchColorData( GDSCharaMake.ColorType.LIP		, m_color_lip	); return ( data != null ) ? data.m_color : new Color32( 0,0,0, 255 ); }
	}
	
	// アクセサ.
	public float BrowOffsetX {
		// The short is scaled by Int16.MaxValue (32767). Setting 0.25 stores RoundToInt(8191.75) =
		// 8192, which reads back as 8192/32767 ≈ 0.25003. Setting -1 stores -32767, so the setter
		// never produces -32768. Values beyond ±1 exceed the short range, and the cast wraps them.
		get{ return (float)m_offset_brow_x / Int16.MaxValue; }
		set{ m_offset_brow_x = (short)Mathf.RoundToInt( value * Int16.MaxValue ); }
	}
	public float BrowOffsetY {
		get{ return (float)m_offset_brow_y / Int16.MaxValue; }
		set{ m_offset_brow_y = (short)Mathf.RoundToInt( value * Int16.MaxValue ); }
	}
	public float EyeOffsetX {
		get{ return (float)m_offset_eye_x / Int16.MaxValue; }
		set{ m_offset_eye_x = (short)Mathf.RoundToInt( value * Int16.MaxValue ); }
	}
	public float EyeOffsetY {
		get{ return (float)m_offset_eye_y / Int16.MaxValue; }
		set{ m_offset_eye_y = (short)Mathf.RoundToInt( value * Int16.MaxValue ); }
	}
	public uint VoiceID {
		// The voice ID is built from sex type and voice number; body type takes no part.
		get{ return GDSCharaMake.CreateVoiceID( (GDSCharaMake.SexType)m_sex_type, m_voice_no ); }
	}
	
	// ==== 異常なデータかどうか.
	// 値が無効.
	public bool IsEmpty { get{ return m_sex_type == (byte)GDSCharaMake.SexType.NONE; } }


	// セーブ.
	public void Save( string _block_name ) {
		// ベースタグ保存.
		SaveData.PushBaseTag( _block_name+"[CharaMake]" );
		// 性別.
		SaveData.SaveValueByte	( "[Sex]"			, m_sex_type			);
		// Load reads every tag here under the same base tag and with the same value width.
		// Renaming a tag (including the "[OffsBlow...]" spellings) or changing one side of a
		// Save/Load pair breaks the match with data written earlier. The same block name must be
		// passed to both methods.
		SaveData.SaveValueByte	( "[Body]"			, m_body_type			);
		// パーツ.
		SaveData.SaveValueUShort( "[Hair]"			, m_parts_hair			);
		SaveData.SaveValueUShort( "[Outline]"		, m_parts_outline		);
		SaveData.SaveValueUShort( "[Brow]"			, m_parts_brow			);
		SaveData.SaveValueUShort( "[Eye]"			, m_parts_eye			);
		SaveData.SaveValueUShort( "[Mouth]"			, m_parts_mouth			);
		SaveData.SaveValueUShort( "[Special]"		, m_parts_special		);
		// 色.
		SaveData.SaveValueByte	( "[ClrSkin]"		, m_color_skin			);
		SaveData.SaveValueByte	( "[ClrHair]"		, m_color_hair			);
		SaveData.SaveValueByte	( "[ClrEye]"		, m_color_eye			);
		SaveData.SaveValueByte	( "[ClrLip]"		, m_color_lip			);
		// パーツのオフセット.
		SaveData.SaveValueShort	( "[OffsBlowX]"		, m_offset_brow_x		);
		SaveData.SaveValueShort	( "[OffsBlowY]"		, m_offset_brow_y		);
		SaveData.SaveValueShort	( "[OffsEyeX]"		, m_offset_eye_x		);
		SaveData.SaveValueShort	( "[OffsEyeY]"		, m_offset_eye_y		);
		// ボイス.
		SaveData.SaveValueUShort( "[Voice]"			, m_voice_no			);
		// ベースタグを戻す.
		SaveData.PopBaseTag();
	}
	
	// ロード.
	public void Load( string _block_name ) {
		// ベースタグ保存.
		SaveData.PushBaseTag( _block_name+"[CharaMake]" );
		// 性別.
		m_sex_type			= SaveData.LoadValueByte	( "[Sex]"		);
		// Values are assigned through the properties in the same order and under the same tags
		// that Save writes.
		m_body_type			= SaveData.LoadValueByte	( "[Body]"		);
		// パーツ.
		m_parts_hair		= SaveData.LoadValueUShort	( "[Hair]"		);
		m_parts_outline		= SaveData.LoadValueUShort	( "[Outline]"	);
		m_parts_brow		= SaveData.LoadValueUShort	( "[Brow]"		);
		m_parts_eye			= SaveData.LoadValueUShort	( "[Eye]"		);
		m_parts_mouth		= SaveData.LoadValueUShort	( "[Mouth]"		);
		m_parts_special		= SaveData.LoadValueUShort	( "[Special]"	);
		// 色.
		m_color_skin		= SaveData.LoadValueByte	( "[ClrSkin]"	);
		m_color_hair		= SaveData.LoadValueByte	( "[ClrHair]"	);
		m_color_eye			= SaveData.LoadValueByte	( "[ClrEye]"	);
		m_color_lip			= SaveData.LoadValueByte	( "[ClrLip]"	);
		// パーツのオフセット.
		m_offset_brow_x		= SaveData.LoadValueShort	( "[OffsBlowX]"	);
		m_offset_brow_y		= SaveData.LoadValueShort	( "[OffsBlowY]"	);
		m_offset_eye_x		= SaveData.LoadValueShort	( "[OffsEyeX]"	);
		m_offset_eye_y		= SaveData.LoadValueShort	( "[OffsEyeY]"	);
		// ボイス.
		m_voice_no			= SaveData.LoadValueUShort	( "[Voice]"		);
		// デバッグ時もリップの色は0にしない.
		if ( m_color_lip <= 0 ){
			// A lip color of 0 read from the save is raised to 1; because the value is a byte, the
			// <= 0 test only catches 0. Only Load applies this rule: Save, SetPreset and
			// SetByNetInfo store whatever they are given.
			m_color_lip = 1;
		}
		
		// ベースタグを戻す.
		SaveData.PopBaseTag();
	}
	
	// ==== オペレータ.
	static public bool operator == ( CharaMakeData _lhd, CharaMakeData _rhd ) {
		// Compares all seventeen values through their properties, so two instances are equal
		// exactly when every property value matches.
		return	(	( _lhd.m_sex_type			== _rhd.m_sex_type			)
				&&	( _lhd.m_body_type			== _rhd.m_body_type			)
				&&	( _lhd.m_parts_hair			== _rhd.m_parts_hair		)
				&&	( _lhd.m_parts_outline		== _rhd.m_parts_outline		)
				&&	( _lhd.m_parts_brow			== _rhd.m_parts_brow		)
				&&	( _lhd.m_parts_eye			== _rhd.m_parts_eye			)
				&&	( _lhd.m_parts_mouth		== _rhd.m_parts_mouth		)
				&&	( _lhd.m_parts_special		== _rhd.m_parts_special		)
				&&	( _lhd.m_color_skin			== _rhd.m_color_skin		)
				&&	( _lhd.m_color_hair			== _rhd.m_color_hair		)
				&&	( _lhd.m_color_eye			== _rhd.m_color_eye			)
				&&	( _lhd.m_color_lip			== _rhd.m_color_lip			)
				&&	( _lhd.m_offset_brow_x		== _rhd.m_offset_brow_x		)
				&&	( _lhd.m_offset_brow_y		== _rhd.m_offset_brow_y		)
				&&	( _lhd.m_offset_eye_x		== _rhd.m_offset_eye_x		)
				&&	( _lhd.m_offset_eye_y		== _rhd.m_offset_eye_y		)
				&&	( _lhd.m_voice_no			== _rhd.m_voice_no			)
				)? true : false;
	}
	
	/// <summary>
	/// Field-by-field negation of ==. It must list exactly the same properties; otherwise a == b
	/// and a != b could both be true or both be false.
	/// </summary>
	static public bool operator != ( CharaMakeData _lhd, CharaMakeData _rhd ) {
		return	(	( _lhd.m_sex_type			!= _rhd.m_sex_type			)
				||	( _lhd.m_body_type			!= _rhd.m_body_type			)
				||	( _lhd.m_parts_hair			!= _rhd.m_parts_hair		)
				||	( _lhd.m_parts_outline		!= _rhd.m_parts_outline		)
				||	( _lhd.m_parts_brow			!= _rhd.m_parts_brow		)
				||	( _lhd.m_parts_eye			!= _rhd.m_parts_eye			)
				||	( _lhd.m_parts_mouth		!= _rhd.m_parts_mouth		)
				||	( _lhd.m_parts_special		!= _rhd.m_parts_special		)
				||	( _lhd.m_color_skin			!= _rhd.m_color_skin		)
				||	( _lhd.m_color_hair			!= _rhd.m_color_hair		)
				||	( _lhd.m_color_eye			!= _rhd.m_color_eye			)
				||	( _lhd.m_color_lip			!= _rhd.m_color_lip			)
				||	( _lhd.m_offset_brow_x		!= _rhd.m_offset_brow_x		)
				||	( _lhd.m_offset_brow_y		!= _rhd.m_offset_brow_y		)
				||	( _lhd.m_offset_eye_x		!= _rhd.m_offset_eye_x		)
				||	( _lhd.m_offset_eye_y		!= _rhd.m_offset_eye_y		)
				||	( _lhd.m_voice_no			!= _rhd.m_voice_no			)
				)? true : false;
	}
}
