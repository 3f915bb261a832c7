/*
 * Loads the princess-mode configuration from an asset script and serves lookups over it. Build
 * clears the current tables, creates a TmpBuildParam, and hands the bytes to
 * ScriptInterpreter.Parse, which calls the static handlers listed in s_tag with this object as
 * _param. Each list-begin handler sizes a collection and each item handler builds one entry.
 * Nested handlers (command rows, act sets, act data, secret story rows) attach to the last parent
 * that TmpBuildParam recorded, so in the script every parent tag must come before its child tags.
 * Afterwards the Search and Get methods find entries by id, and the nested data classes call
 * GameDataManager for text, character data, expressions and player status.
 */
using System;
using UnityEngine;

//----------------------------------------------------------------------------
// プリンセスモード設定.
//----------------------------------------------------------------------------
public class GDSPrincessConfig : GDSBase {

	/// <summary>
	/// Action identifiers stored as uint in CmdData.act_id, CmdData.act_sub_id and ActSet.act_id,
	/// and used as the key of ActInfo.act_set_list. CMD02 onward count up from CMD01, so CMD16 is
	/// 26. Unnamed values such as 6 to 10 can still arrive through the casts in the parse handlers.
	/// </summary>
	public enum ACT_TYPE
	{
		NONE = 0,

		// プリンセス演出
		ADD = 1,
		REMOVE = 2,
		REACT = 3,
		LVUP = 4,
		ROOMIN = 5,
		CMD01 = 11,		// CMD_TBLのsub_idに対応
		CMD02,
		CMD03,
		CMD04,
		CMD05,
		CMD06,
		CMD07,
		CMD08,
		CMD09,
		CMD10,
		CMD11,
		CMD12,
		CMD13,
		CMD14,
		CMD15,
		CMD16,
	}

	/// <summary>
	/// Category encoded in the thousands part of a princess id and read back by GetType. For
	/// example, id 2005 gives 2, which is PRINCE. Values 4 to 8 have no name but can still be
	/// produced by the cast.
	/// </summary>
	public enum TYPE
	{
		PRINCESS = 1,
		PRINCE = 2,
		COLLABO = 3,
		EVENT = 9,
	}

	/// <summary>
	/// Kind of effect held in CmdData.Effect. It is stored in a Crypt.cbyte, so only the low 8 bits
	/// of a value survive the cast.
	/// </summary>
	public enum EFF_TYPE
	{
		NONE = 0,
		HEAL_HP = 1,					// 一定値回復
		HEAL_MP = 2,
		HEAL_HPMP = 3,
		ADD_ITEM = 4,					// アイテム付与
	}

	/// <summary>
	/// One princess entry built by PRINCESS_INFO and stored in m_DataList under key, which is id
	/// cast to int. Each scalar field sits in a Crypt wrapper and is reached only through its
	/// property's Value get and set.
	/// </summary>
	public class Data
	{
		private			Crypt.cuint			c_id									= new Crypt.cuint( 0 );
		private			Crypt.cuint			c_full_name_id							= new Crypt.cuint( 0 );
		private			Crypt.cuint			c_cv_name_id							= new Crypt.cuint( 0 );
		private			Crypt.cuint			c_chara_id								= new Crypt.cuint( 0 );
		private			Crypt.cstring		c_model_id								= new Crypt.cstring( string.Empty );
		private			Crypt.cstring		c_icon_id								= new Crypt.cstring( string.Empty );
		private			Crypt.cstring		c_voice_id								= new Crypt.cstring( string.Empty );
		private			Crypt.cuint			c_cmd_tbl_id							= new Crypt.cuint( 0 );
		private			Crypt.cuint			c_param_id								= new Crypt.cuint( 0 );		// 移動先

		/// <summary>
		/// Condition bytes produced by GDSExpression.Decode in PRINCESS_INFO and evaluated by
		/// IsOpen.
		/// </summary>
		public			byte[]				open_cond;													// 解放条件

		public uint id
		{
			set { c_id.Value = value; }
			get { return c_id.Value; }
		}

		public uint full_name_id
		{
			set { c_full_name_id.Value = value; }
			get { return c_full_name_id.Value; }
		}

		public uint cv_name_id
		{
			set { c_cv_name_id.Value = value; }
			get { return c_cv_name_id.Value; }
		}

		public uint chara_id
		{
			set { c_chara_id.Value = value; }
			get { return c_chara_id.Value; }
		}

		public string model_id
		{
			set { c_model_id.Value = value; }
			get { return c_model_id.Value; }
		}

		public string icon_id
		{
			set { c_icon_id.Value = value; }
			get { return c_icon_id.Value; }
		}

		public string voice_id
		{
			set { c_voice_id.Value = value; }
			get { return c_voice_id.Value; }
		}

		public uint cmd_tbl_id
		{
			set { c_cmd_tbl_id.Value = value; }
			get { return c_cmd_tbl_id.Value; }
		}

		public uint param_id
		{
			set { c_param_id.Value = value; }
			get { return c_param_id.Value; }
		}


		public int key
		{
			get { return ( int )id; }
		}

		/// <summary>
		/// Last three decimal digits of id through GetVar. For example, id 2005 gives 5.
		/// </summary>
		public uint no
		{
			get { return GetVar( id ); }
		}

		/// <summary>
		/// Category from the thousands part of id through GetType. For example, id 2005 gives
		/// TYPE.PRINCE.
		/// </summary>
		public TYPE type
		{
			get { return GDSPrincessConfig.GetType( id ); }
		}

		public GDSCharaConfig.CharaBase GetCharaBase()
		{
			// Looks up the character by chara_id. The result can be null, so GetName and
			// GetSpritePath check for null and then return null themselves.
			return GameDataManager.CharaConfig.SearchCharaBase( chara_id );
		}

		public string GetName()
		{
			GDSCharaConfig.CharaBase cbase = GetCharaBase();
			return cbase != null ? cbase.GetName() : null;
		}

		public string GetFullName()
		{
			// full_name_id holds the CRCValue of the script argument, so the text is found by that
			// hashed key.
			return GameDataManager.PrincessText.SearchNounString( full_name_id );
		}

		public string GetCVName()
		{
			return GameDataManager.PrincessText.SearchNounString( cv_name_id );
		}

		public string GetSpritePath( GDSCharaConfig.CHARA_FACE _face = GDSCharaConfig.CHARA_FACE.NORMAL )
		{
			GDSCharaConfig.CharaBase cbase = GetCharaBase();
			return cbase != null ? cbase.GetSpritePath( _face ) : null;
		}

		public GDSPrincessConfig.Param GetParam()
		{
			// Camera parameters come from m_ParamList of the PrincessConfig held by
			// GameDataManager, keyed by param_id.
			return GameDataManager.PrincessConfig.SearchParam( param_id );
		}

		/// <summary>
		/// Returns false only when Calc reports a condition and result slot 0 is false. If Calc
		/// returns false, the entry counts as open.
		/// </summary>
		public bool IsOpen()
		{
			// 開放条件の設定があるか
			if( GameDataManager.Expression.Calc( open_cond ) ) {
				// 条件を満たしていなければ非表示にする
				if( !GameDataManager.Expression.GetResult( 0 ) ) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// One selectable command row, built by PRINCESS_CMD_TBL_DATA and stored in its CmdTbl. It
	/// carries two effect blocks: eff, exposed through eff_*, and first_eff, exposed through
	/// first_eff_*.
	/// </summary>
	public class CmdData
	{
		private			Crypt.cuint			c_sub_id								= new Crypt.cuint( 0 );
		private			Crypt.cuint			c_title_id								= new Crypt.cuint( 0 );
		private			Crypt.cbyte			c_need_flv								= new Crypt.cbyte( 0 );
		private			Crypt.cushort		c_fp									= new Crypt.cushort( 0 );
		private			Crypt.cuint			c_act_id								= new Crypt.cuint( 0 );
		private			Crypt.cuint			c_act_sub_id							= new Crypt.cuint( 0 );

		/// <summary>
		/// Holds the type, parameter and amount of one effect. The fields are public so CmdData's
		/// properties can reach their Value directly.
		/// </summary>
		public class Effect
		{
			public			Crypt.cbyte			c_eff_type							= new Crypt.cbyte( 0 );
			public			Crypt.cuint			c_eff_param							= new Crypt.cuint( 0 );
			public			Crypt.cuint			c_eff_num							= new Crypt.cuint( 0 );
		}

		public			Effect				eff										= new Effect();
		public			Effect				first_eff								= new Effect();

		public uint sub_id
		{
			set { c_sub_id.Value = value; }
			get { return c_sub_id.Value; }
		}

		public uint title_id
		{
			set { c_title_id.Value = value; }
			get { return c_title_id.Value; }
		}

		public byte need_flv
		{
			set { c_need_flv.Value = value; }
			get { return c_need_flv.Value; }
		}

		public ushort fp
		{
			set { c_fp.Value = value; }
			get { return c_fp.Value; }
		}

		public EFF_TYPE eff_type
		{
			// Narrowed to byte on store and widened back to EFF_TYPE on read.
			set { eff.c_eff_type.Value = ( byte )value; }
			get { return ( EFF_TYPE )eff.c_eff_type.Value; }
		}

		public uint eff_param
		{
			set { eff.c_eff_param.Value = value; }
			get { return eff.c_eff_param.Value; }
		}

		public uint eff_num
		{
			set { eff.c_eff_num.Value = value; }
			get { return eff.c_eff_num.Value; }
		}

		public EFF_TYPE first_eff_type
		{
			set { first_eff.c_eff_type.Value = ( byte )value; }
			get { return ( EFF_TYPE )first_eff.c_eff_type.Value; }
		}

		public uint first_eff_param
		{
			set { first_eff.c_eff_param.Value = value; }
			get { return first_eff.c_eff_param.Value; }
		}

		public uint first_eff_num
		{
			set { first_eff.c_eff_num.Value = value; }
			get { return first_eff.c_eff_num.Value; }
		}

		public ACT_TYPE act_id
		{
			// Stored as uint. The enum is only reapplied on read, so unnamed numbers survive a
			// round trip.
			set { c_act_id.Value = ( uint )value; }
			get { return ( ACT_TYPE )c_act_id.Value; }
		}

		public ACT_TYPE act_sub_id
		{
			set { c_act_sub_id.Value = ( uint )value; }
			get { return ( ACT_TYPE )c_act_sub_id.Value; }
		}

		// 選択肢テキスト取得
		public string GetTitleText( uint _princess_id )
		{
			// 個別設定を優先してテキストを探す
			GDSText.Text text = GameDataManager.PrincessText.SearchText( title_id, ( int )_princess_id );
			// The first search passes the princess id as the second argument, so a text set for
			// that princess wins over the shared one.
			if( text != null ) {
				return text.m_text;
			}
			// 条件指定なしのテキストのみ
			text = GameDataManager.PrincessText.SearchText( title_id );
			// Falls back to the title text without a princess-specific entry. Returns null when
			// neither search finds text.
			if( text != null ) {
				return text.m_text;
			}
			return null;
		}

		// 入手済みのコマンドか
		public bool IsOpen( byte _flv )
		{
			// Open when the required level is at most the given level. For example, need_flv 3
			// with _flv 3 is open and with _flv 2 is not; need_flv 0 is open at any level.
			return need_flv <= _flv;
		}

		public ActSet GetActSet( uint _prinsess_id, int _cmd_idx )
		{
			// 初回のみの場合初回かどうかで再生モーションを変える
			if( act_sub_id != ACT_TYPE.NONE ) {
				// When act_sub_id is set, the player's first use of this command (sub_id) plays
				// act_id and later uses play act_sub_id. SearchActSet returns null if the princess
				// or the act set is missing.
				if( PlayDataManager.PlayerData.GetPrincessStatus( _prinsess_id ).IsCommandFirst( ( int )sub_id ) ) {
					return GameDataManager.PrincessConfig.SearchActSet( _prinsess_id, act_id );
				} else {
					return GameDataManager.PrincessConfig.SearchActSet( _prinsess_id, act_sub_id );
				}
			} else {
				// Without a sub action, act_id plays every time.
				return GameDataManager.PrincessConfig.SearchActSet( _prinsess_id, act_id );
			}
		}
	}

	/// <summary>
	/// A command table keyed by tbl_id. Its cmd_list is sized by SetupCmdData and filled in order
	/// by AddCmdData, with the caller holding the fill counter.
	/// </summary>
	public class CmdTbl
	{
		private			Crypt.cuint			c_tbl_id								= new Crypt.cuint( 0 );

		public			CmdData[]			cmd_list;										// 選択肢リスト

		public uint tbl_id
		{
			set { c_tbl_id.Value = value; }
			get { return c_tbl_id.Value; }
		}

		public int key
		{
			get { return ( int )tbl_id; }
		}

		// 選択肢リストを作成
		public bool SetupCmdData( int _num, ref int _cnt )
		{
			// Replaces any earlier list and resets the caller's counter to 0, so rows added before
			// this call are discarded. Always returns true.
			cmd_list = new CmdData[ _num ];
			_cnt = 0;
			return true;
		}

		// 選択肢を登録
		public bool AddCmdData( CmdData _data, ref int _cnt )
		{
			// Returns false and drops the row when the list was never set up or is already full.
			// For example, with a size of 3 and _cnt at 3, the fourth row is dropped.
			if( cmd_list == null || _cnt >= cmd_list.Length ) {
				return false;
			}
			// Stores at the current count, then advances the caller's counter by one.
			cmd_list[ _cnt++ ] = _data;
			return true;
		}

		// 指定の選択肢データを取得
		public CmdData GetCmdData( int _idx )
		{
			// Returns null when the list is absent or _idx is at or past its end.
			if( cmd_list == null || _idx >= cmd_list.Length ) {
				return null;
			}
			return cmd_list[ _idx ];
		}
	}

	/// <summary>
	/// One playable line of an act set: a hashed story text id and a talk id.
	/// </summary>
	public class ActData
	{
		private			Crypt.cuint			c_story_text_id							= new Crypt.cuint( 0 );
		private			Crypt.cuint			c_talk_id								= new Crypt.cuint( 0 );

		public uint story_text_id
		{
			set { c_story_text_id.Value = value; }
			get { return c_story_text_id.Value; }
		}

		public uint talk_id
		{
			set { c_talk_id.Value = value; }
			get { return c_talk_id.Value; }
		}

		public string GetStoryText()
		{
			return GetText( story_text_id );
		}
		/// <summary>
		/// Hashes the string with CRC.CRC32 and looks up the text under that uint key.
		/// </summary>
		public static string GetText( string _text_id )
		{
			return GetText( CRC.CRC32( _text_id ) );
		}
		public static string GetText( uint _text_id )
		{
			GDSText.Text text = GameDataManager.PrincessText.SearchText( _text_id );
			// Returns null when PrincessText has no text for the key.
			if( text == null ) {
				return null;
			}

			return text.m_text;
		}
	}

	/// <summary>
	/// The group of alternative ActData entries for one ACT_TYPE. It is filled by SetupActData and
	/// AddActData in the same way CmdTbl is filled.
	/// </summary>
	public class ActSet
	{
		private			Crypt.cuint			c_act_id								= new Crypt.cuint( 0 );

		public			ActData[]			act_list;										// 選択肢リスト

		public ACT_TYPE act_id
		{
			set { c_act_id.Value = ( uint )value; }
			get { return ( ACT_TYPE )c_act_id.Value; }
		}

		public int key
		{
			get { return ( int )act_id; }
		}

		// 選択肢リストを作成
		public bool SetupActData( int _num, ref int _cnt )
		{
			// Replaces any earlier list and resets the caller's counter to 0.
			act_list = new ActData[ _num ];
			_cnt = 0;
			return true;
		}

		// 選択肢を登録
		public bool AddActData( ActData _data, ref int _cnt )
		{
			// Returns false and drops the entry when there is no list or the list is full.
			if( act_list == null || _cnt >= act_list.Length ) {
				return false;
			}
			act_list[ _cnt++ ] = _data;
			return true;
		}

		// 指定の選択肢データを取得
		public ActData GetActData( int _idx )
		{
			if( act_list == null || _idx >= act_list.Length ) {
				return null;
			}
			return act_list[ _idx ];
		}

		// ランダム取得
		public ActData LotActData()
		{
			// Returns null for a missing or empty list.
			if( act_list == null || act_list.Length <= 0 ) {
				return null;
			}
			int idx = 0;
			// UnityEngine.Random.Range with int bounds excludes the upper bound, so a length of 3
			// yields 0, 1 or 2. A single entry skips the random call and always returns index 0.
			if( act_list.Length > 1 ) {
				idx = UnityEngine.Random.Range( 0, act_list.Length );
			}
			return act_list[ idx ];
		}
	}

	/// <summary>
	/// All act sets for one princess, keyed in act_set_list by ACT_TYPE cast to int. The whole
	/// ActInfo is stored in m_ActInfoList under princess_id.
	/// </summary>
	public class ActInfo
	{
		private			Crypt.cuint			c_princess_id							= new Crypt.cuint( 0 );
		public			GDSBase.Collection< ActSet > act_set_list					= new GDSBase.Collection<ActSet>();

		public uint princess_id
		{
			set { c_princess_id.Value = value; }
			get { return c_princess_id.Value; }
		}

		public int key
		{
			get { return ( int )princess_id; }
		}

		public ActSet SearchActSet( ACT_TYPE _act_id )
		{
			return act_set_list.Search( ( int )_act_id );
		}
	}

	/// <summary>
	/// One affection level row from PRINCESS_FLV_INFO. Rows sit in m_LvDataList in script order.
	/// </summary>
	public class LvData {
		private			Crypt.cbyte			c_flv									= new Crypt.cbyte( 0 );			// 好感度レベル
		private			Crypt.cuint			c_need_com								= new Crypt.cuint( 0 );			// 必要な累計品評ポイント
		private			Crypt.cuint			c_max_fp								= new Crypt.cuint( 0 );			// HP,MPマックスの増加量

		public byte flv
		{
			set { c_flv.Value = value; }
			get { return c_flv.Value; }
		}

		public uint need_com
		{
			set { c_need_com.Value = value; }
			get { return c_need_com.Value; }
		}

		public uint max_fp
		{
			set { c_max_fp.Value = value; }
			get { return c_max_fp.Value; }
		}
	}

	/// <summary>
	/// One secret scene row of a SecretStoryTbl, built by PRINCESS_SECRET_STORY_TBL_DATA.
	/// </summary>
	public class SecretStoryData
	{
		private			Crypt.cuint			c_sub_id								= new Crypt.cuint( 0 );			// テーブル上のID
		private			Crypt.cuint			c_talk_id								= new Crypt.cuint( 0 );			// SceneTalkId
		private			Crypt.cuint			c_title_id								= new Crypt.cuint( 0 );			// タイトルテキスト
		private			Crypt.cbyte			c_need_lv								= new Crypt.cbyte( 0 );			// 必要レベル

		public uint sub_id
		{
			set { c_sub_id.Value = value; }
			get { return c_sub_id.Value; }
		}

		public uint talk_id
		{
			set { c_talk_id.Value = value; }
			get { return c_talk_id.Value; }
		}

		public uint title_id
		{
			set { c_title_id.Value = value; }
			get { return c_title_id.Value; }
		}

		public byte need_flv
		{
			// The property named need_flv is backed by c_need_lv.
			set { c_need_lv.Value = value; }
			get { return c_need_lv.Value; }
		}

		// 解放レベルが指定レベル以下か
		public bool IsOpen( byte _flv )
		{
			// Same comparison as CmdData.IsOpen. For example, need_flv 5 opens at _flv 5 and
			// above.
			return need_flv <= _flv;
		}

		// 選択肢テキスト取得
		public string GetTitleText( uint _princess_id )
		{
			// 個別設定を優先してテキストを探す
			GDSText.Text text = GameDataManager.PrincessText.SearchText( title_id, ( int )_princess_id );
			if( text != null ) {
				return text.m_text;
			}
			// 条件指定なしのテキストのみ
			text = GameDataManager.PrincessText.SearchText( title_id );
			if( text != null ) {
				return text.m_text;
			}
			return null;
		}
	}

	/// <summary>
	/// Secret scene rows for one princess id, stored in m_SecretStoryTblList under that id.
	/// SECRET_STORY_COMMON_DATA_ID names the id used for shared data.
	/// </summary>
	public class SecretStoryTbl
	{
		private			Crypt.cuint			c_princess_id							= new Crypt.cuint( 0 );			// プリンセスID

		public			SecretStoryData[]	secret_story_list;												// 隠しシーンデータリスト

		public uint princess_id
		{
			set { c_princess_id.Value = value; }
			get { return c_princess_id.Value; }
		}

		public int key
		{
			get { return ( int )princess_id; }
		}

		// リスト作成
		public bool SetupData( int _num, ref int _cnt )
		{
			// Replaces the list and resets the caller's counter. A count of 0 creates an empty
			// array.
			secret_story_list = new SecretStoryData[ _num ];
			_cnt = 0;
			return true;
		}

		// 追加
		public bool AddData( SecretStoryData _data, ref int _cnt )
		{
			// Returns false and drops the row when there is no list or the list is full.
			if( secret_story_list == null || _cnt >= secret_story_list.Length ) {
				return false;
			}
			secret_story_list[ _cnt++ ] = _data;
			return true;
		}

		// 指定の選択肢データを取得
		public SecretStoryData GetData( int _idx )
		{
			// Returns null when the list is absent or _idx is at or past its end.
			if( secret_story_list == null || _idx >= secret_story_list.Length ) {
				return null;
			}
			return secret_story_list[ _idx ];
		}

		// リスト内の隠しシーンデータの数を取得
		public int GetDataNum()
		{
			// Reports the allocated length, not how many AddData calls succeeded. Unfilled slots
			// stay null.
			if( secret_story_list == null ) {
				return 0;
			}
			return secret_story_list.Length;
		}
	}

	/// <summary>
	/// Camera settings for one parameter id, keyed in m_ParamList by id. Its fields are plain
	/// public values, not Crypt wrappers.
	/// </summary>
	public class Param
	{
		public			uint				id										= 0;

		public			Vector3				cam_far_pos								= Vector3.zero;
		public			Vector3				cam_far_ref								= Vector3.zero;
		public			Vector3				cam_near_pos							= Vector3.zero;
		public			Vector3				cam_near_ref							= Vector3.zero;
		public			float				slide_rate_max							= 1.0f;
		public			float				slide_rate_min							= 0.0f;

		public			Vector3				cam_near_pos_secret						= Vector3.zero;
	}

	// CustomBuild中に扱う一時的なパラメータ
	private class TmpBuildParam {
		/// <summary>
		/// Last* fields hold the most recently parsed parent so child tags attach to it. The
		/// counters are passed by ref to the Setup and Add methods, which reset and advance them.
		/// </summary>
		public			CmdTbl				LastCmdTbl								= null;
		public			ActInfo				LastActInfo								= null;
		public			ActSet				LastActSet								= null;
		public			SecretStoryTbl		LastSecretStoryTbl						= null;
		public			int					CmdDataCnt								= 0;
		public			int					ActDataCnt								= 0;
		public			int					LvDataCnt								= 0;
		public			int					SecretStoryDataCnt						= 0;
	};

	//------------------------------------------------------------------------
	// メンバ変数.
	//------------------------------------------------------------------------
	private			LvData				m_MaxLvData									= null;
	/// <summary>
	/// Non-null only while Build runs. Handlers that read it depend on being called from inside
	/// Build.
	/// </summary>
	private			TmpBuildParam		m_TmpBuildParam								= null;
    private         Collection< Data >  m_DataList                                  = new Collection< Data >();    //!< データリスト
	private			Collection< CmdTbl >
										m_CmdTblList								= new Collection<CmdTbl>();
	private			Collection< ActInfo >
										m_ActInfoList								= new Collection<ActInfo>();
	private			Collection< SecretStoryTbl >
										m_SecretStoryTblList						= new Collection<SecretStoryTbl>();
	private			Collection< Param > m_ParamList									= new Collection< Param >();
	/// <summary>
	/// Starts empty and is replaced by PRINCESS_FLV_INFO_LIST_BEG. GetLvData indexes it by level
	/// minus one, and SearchLvData walks it expecting need_com to rise along the array.
	/// </summary>
	private			LvData[]			m_LvDataList								= new LvData[ 0 ];

	//------------------------------------------------------------------------
	// アクセス.
	//------------------------------------------------------------------------

	public static readonly uint			SECRET_STORY_COMMON_DATA_ID					= 1;		// 共通設定: SecretStoryTblの共通データにデータがあるときに使用する

	/// <summary>
	/// Remainder after dividing by 1000. For example, 1023 gives 23.
	/// </summary>
	public static uint GetVar( uint _id )
	{
		return _id % 1000;
	}

	/// <summary>
	/// Integer quotient by 1000 cast to TYPE. For example, 1023 gives PRINCESS and 9001 gives
	/// EVENT.
	/// </summary>
	public static GDSPrincessConfig.TYPE GetType( uint _id )
	{
		return ( GDSPrincessConfig.TYPE )( _id / 1000 );
	}

    /// <summary>
    /// Each accessor exposes the collection's Array property or, for LvDataList, the field itself.
    /// </summary>
    public Data[] DataList							                                { get { return m_DataList.Array; } }	//!< データリスト
	public CmdTbl[] CmdTblList														{ get { return m_CmdTblList.Array; } }
	public ActInfo[] ActInfoList													{ get { return m_ActInfoList.Array; } }
	public LvData[] LvDataList														{ get { return m_LvDataList; } }
	public SecretStoryTbl[] SecretStoryTblList										{ get { return m_SecretStoryTblList.Array; } }
	public LvData MaxLvData                                                         { get { return m_MaxLvData; } }			//!< 最大レベルデータ

	//------------------------------------------------------------------------
	/*!
     * @brief   データ検索.
     * @return   指定IDの検索結果
     * @param    _id     プリンセスID
    */
	//------------------------------------------------------------------------
    public Data SearchData( uint _princess_id ) { return m_DataList.Search( ( int )_princess_id ); }

	//------------------------------------------------------------------------
	/*!
	 * @brief   コマンドテーブル検索.
	 * @return   指定IDの検索結果
	 * @param    _id     コマンドテーブルID
	*/
	//------------------------------------------------------------------------
	public CmdTbl SearchCmdTbl( uint _tbl_id ) { return m_CmdTblList.Search( ( int )_tbl_id ); }

	//------------------------------------------------------------------------
	/*!
	 * @brief   再生データ検索.
	 * @return   指定IDの検索結果
	 * @param    _id     プリンセスID
	*/
	//------------------------------------------------------------------------
	public ActInfo SearchActInfo( uint _princess_id ) { return m_ActInfoList.Search( ( int )_princess_id ); }

	//------------------------------------------------------------------------
	/*!
	 * @brief   再生データ検索.
	 * @return   指定IDの検索結果
	 * @param    _princess_id     プリンセスID
	 * @param    _act_id          動作再生ID
	*/
	//------------------------------------------------------------------------
	public ActSet SearchActSet( uint _princess_id, ACT_TYPE _act_id )
	{
		// Two-step lookup: first the princess's ActInfo, then the act set inside it. Returns null
		// if either step finds nothing.
		ActInfo info = SearchActInfo( _princess_id );
		if( info == null ) {
			return null;
		}
		return info.SearchActSet( _act_id );
	}

	//------------------------------------------------------------------------
	/*!
	 * @brief   隠しシーンデータ検索.
	 * @return   指定IDの検索結果
	 * @param    _princess_id     プリンセスID
	*/
	//------------------------------------------------------------------------
	public SecretStoryTbl SearchSecretStoryTbl( uint _princess_id )
	{
		return m_SecretStoryTblList.Search( ( int )_princess_id );
	}

	//------------------------------------------------------------------------
	/*!
	 * @brief   好感度データ取得.
	 * @param    _flv     解放レベル
	*/
	//------------------------------------------------------------------------
	public LvData GetLvData( byte _flv )
	{
		// Levels start at 1. For example, _flv 1 reads index 0, and _flv 0 gives -1 and returns
		// null, as does any level past the end.
		int idx = _flv - 1;
		if( idx < 0 || idx >= m_LvDataList.Length ) {
			return null;
		}
		return m_LvDataList[ idx ];
	}

	//------------------------------------------------------------------------
	/*!
	 * @brief   解放レベル検索.
	 * @param    _com     必要累計品評
	*/
	//------------------------------------------------------------------------
	public LvData SearchLvData( uint _com )
	{
		// Keeps the last row whose need_com is at most _com and stops at the first row that needs
		// more. For example, with need_com 0, 100 and 300, _com 150 returns the second row and
		// _com 300 returns the third. Returns null when the first row already needs more or the
		// list is empty.
		LvData result = null;
		foreach( LvData data in m_LvDataList ) {
			if( _com < data.need_com ) {
				break;
			}
			result = data;
		}
		return result;
	}

	//------------------------------------------------------------------------
	/*!
	 * @brief   追加データ検索.
	 * @return   検索結果
	 * @param    _id     ID
	*/
	//------------------------------------------------------------------------
	public Param SearchParam( uint _id ) { return m_ParamList.Search( ( int )_id ); }

	/*===========================================================*/
	/*!
	 * @brief	次のレベルまでに必要な品評数
	 * @return  品評数
	 * @param   _lv			レベル					
	 */
	/*===========================================================*/
	public uint GetNeedComNum( byte _lv ) {
		// Goes through GameDataManager.PrincessConfig instead of this instance. Returns the
		// need_com stored on level _lv, or 0 when the level is out of range.
		LvData lvdata = GameDataManager.PrincessConfig.GetLvData( _lv );
		return ( lvdata != null ) ? lvdata.need_com : 0;
	}
	
	//------------------------------------------------------------------------
	/*!
     * @brief   データ生成.
     * @param    _asset_bytes アセットバイナリ
    */
	//------------------------------------------------------------------------
    public override void Build( byte[] _asset_bytes )
	{
		// Clear runs first so a rebuild does not mix old and new entries in the keyed collections.
		Clear();

		m_TmpBuildParam = new TmpBuildParam();
		// Parse calls the handler of each tag in s_tag with this object as _param.
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		// Dropped after parsing, so the Last* references and counters do not outlive the build.
		m_TmpBuildParam = null;
	}

	//------------------------------------------------------------------------
	/*!
	 * @brief   初期化.
	*/
	//------------------------------------------------------------------------
	public override void Clear()
	{
		// m_LvDataList is left as is here. It is replaced only when a later FLV list-begin tag
		// carries a positive count.
		m_DataList.Clear();
		m_CmdTblList.Clear();

		// Each ActInfo's inner act_set_list is cleared before the outer list drops the ActInfo
		// objects themselves.
		foreach( ActInfo info in m_ActInfoList ) {
			info.act_set_list.Clear();
		}
		m_ActInfoList.Clear();
		m_SecretStoryTblList.Clear();
		m_ParamList.Clear();

		m_MaxLvData = null;
	}

    /// <summary>
    /// Handler table passed to ScriptInterpreter.Parse. Each data kind has a list-begin handler
    /// that sizes its storage and an item handler that adds one entry.
    /// </summary>
    private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag( PRINCESS_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_INFO ),

		new ScriptInterpreter.Tag( PRINCESS_CMD_TBL_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_CMD_TBL ),

		new ScriptInterpreter.Tag( PRINCESS_CMD_TBL_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_CMD_TBL_DATA ),

		new ScriptInterpreter.Tag( PRINCESS_ACT_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_ACT_INFO ),

		new ScriptInterpreter.Tag( PRINCESS_ACT_INFO_SET_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_ACT_INFO_SET ),

		new ScriptInterpreter.Tag( PRINCESS_ACT_INFO_SET_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_ACT_INFO_SET_DATA ),

		new ScriptInterpreter.Tag( PRINCESS_FLV_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_FLV_INFO ),

		new ScriptInterpreter.Tag( PRINCESS_SECRET_STORY_TBL_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_SECRET_STORY_TBL ),

		new ScriptInterpreter.Tag( PRINCESS_SECRET_STORY_TBL_DATA_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_SECRET_STORY_TBL_DATA ),

		new ScriptInterpreter.Tag( PRINCESS_PARAM_INFO_LIST_BEG ),
		new ScriptInterpreter.Tag( PRINCESS_PARAM_INFO )
	};

	/// <summary>
	/// List-begin handlers check that an argument exists. A count of zero or less leaves the
	/// collection without Setup.
	/// </summary>
	private static ScriptInterpreter.Result PRINCESS_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }
		int num = _args[ 0 ].IntValue;
		if( num > 0 )
		{
			GDSPrincessConfig data = ( GDSPrincessConfig )_param;
			data.m_DataList.Setup( num );
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_INFO( object _param, ScriptArg[] _args )
	{
		// Needs at least 10 arguments in the order they are read below. Fewer gives FAILED and
		// adds no entry.
		if( _args.Length < 10 ) { return ScriptInterpreter.Result.FAILED; }

		Data data = new Data();

		data.id = _args[ 0 ].UIntValue;
		// Name and voice-actor ids are read as CRCValue, which matches the keys that
		// SearchNounString receives.
		data.full_name_id = _args[ 1 ].CRCValue;
		data.cv_name_id = _args[ 2 ].CRCValue;
		data.chara_id = _args[ 3 ].UIntValue;
		data.model_id = _args[ 4 ].StringValue;
		data.icon_id = _args[ 5 ].StringValue;
		data.voice_id = _args[ 6 ].StringValue;
		data.cmd_tbl_id = _args[ 7 ].UIntValue;
		// The condition text is turned into bytes once here, and IsOpen evaluates those bytes
		// later.
		data.open_cond = GDSExpression.Decode( _args[ 8 ].StringValue );
		data.param_id = _args[ 9 ].UIntValue;

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
		// Stored under key, which is id cast to int, and found later by SearchData.
		gds.m_DataList.Add( data.key, data );
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_CMD_TBL_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }
		int num = _args[ 0 ].IntValue;
		if( num > 0 )
		{
			GDSPrincessConfig data = ( GDSPrincessConfig )_param;
			data.m_CmdTblList.Setup( num );
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_CMD_TBL( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }

		CmdTbl data = new CmdTbl();

		// The table id is read with IntValue and cast to uint.
		data.tbl_id = ( uint )_args[ 0 ].IntValue;

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
		gds.m_CmdTblList.Add( data.key, data );
		// Recorded so that the CMD_TBL_DATA_LIST_BEG and CMD_TBL_DATA tags after it fill this
		// table.
		gds.m_TmpBuildParam.LastCmdTbl = data;
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_CMD_TBL_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }
		int num = _args[ 0 ].IntValue;
		if( num > 0 )
		{
			GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
			// With no current table, the count is ignored.
			if( gds.m_TmpBuildParam.LastCmdTbl != null ) {
				gds.m_TmpBuildParam.LastCmdTbl.SetupCmdData( num, ref gds.m_TmpBuildParam.CmdDataCnt );
			}
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_CMD_TBL_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 12 ) { return ScriptInterpreter.Result.FAILED; }

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;

		// Rows that arrive before any table are skipped, yet the handler still returns SUCCESS.
		if( gds.m_TmpBuildParam.LastCmdTbl != null )
		{
			CmdData data = new CmdData();
			data.sub_id = ( uint )_args[ 0 ].IntValue;
			data.title_id = _args[ 1 ].CRCValue;
			data.need_flv = ( byte )_args[ 2 ].IntValue;
			data.fp = ( ushort )_args[ 3 ].IntValue;
			data.eff_type = ( EFF_TYPE )_args[ 4 ].IntValue;
			data.eff_param = ( uint )_args[ 5 ].IntValue;
			data.eff_num = ( uint )_args[ 6 ].IntValue;
			data.first_eff_type = ( EFF_TYPE )_args[ 7 ].IntValue;
			data.first_eff_param = ( uint )_args[ 8 ].IntValue;
			data.first_eff_num = ( uint )_args[ 9 ].IntValue;
			data.act_id = ( ACT_TYPE )_args[ 10 ].IntValue;
			data.act_sub_id = ( ACT_TYPE )_args[ 11 ].IntValue;

			// The return value of AddCmdData is not checked, so a row past the declared count is
			// silently not stored.
			gds.m_TmpBuildParam.LastCmdTbl.AddCmdData( data, ref gds.m_TmpBuildParam.CmdDataCnt );
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_ACT_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }
		int num = _args[ 0 ].IntValue;
		if( num > 0 )
		{
			GDSPrincessConfig data = ( GDSPrincessConfig )_param;
			data.m_ActInfoList.Setup( num );
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_ACT_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }

		ActInfo data = new ActInfo();

		data.princess_id = ( uint )_args[ 0 ].IntValue;

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
		gds.m_ActInfoList.Add( data.key, data );
		// Later ACT_INFO_SET tags attach to this princess's act set list.
		gds.m_TmpBuildParam.LastActInfo = data;
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_ACT_INFO_SET_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }
		int num = _args[ 0 ].IntValue;
		if( num > 0 )
		{
			GDSPrincessConfig data = ( GDSPrincessConfig )_param;
			if( data.m_TmpBuildParam.LastActInfo != null ) {
				// Sizes the act set collection of the current ActInfo only.
				data.m_TmpBuildParam.LastActInfo.act_set_list.Setup( num );
			}
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_ACT_INFO_SET( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;

		if( gds.m_TmpBuildParam.LastActInfo != null )
		{
			ActSet data = new ActSet();
			data.act_id = ( ACT_TYPE )_args[ 0 ].IntValue;

			// Stored under the act type cast to int so that ActInfo.SearchActSet can find it.
			gds.m_TmpBuildParam.LastActInfo.act_set_list.Add( data.key, data );
			// Recorded so the following ACT_INFO_SET_DATA rows fill this set.
			gds.m_TmpBuildParam.LastActSet = data;
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_ACT_INFO_SET_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }
		int num = _args[ 0 ].IntValue;
		if( num > 0 )
		{
			GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
			if( gds.m_TmpBuildParam.LastActSet != null ) {
				// Resets ActDataCnt through ref so numbering starts at 0 for this set.
				gds.m_TmpBuildParam.LastActSet.SetupActData( num, ref gds.m_TmpBuildParam.ActDataCnt );
			}
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_ACT_INFO_SET_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ) { return ScriptInterpreter.Result.FAILED; }

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;

		if( gds.m_TmpBuildParam.LastActSet != null )
		{
			ActData data = new ActData();
			// The story text id is kept as a CRCValue and later resolved by ActData.GetText.
			data.story_text_id = _args[ 0 ].CRCValue;
			data.talk_id = ( uint )_args[ 1 ].IntValue;

			gds.m_TmpBuildParam.LastActSet.AddActData( data, ref gds.m_TmpBuildParam.ActDataCnt );
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_FLV_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }
		int num = _args[ 0 ].IntValue;
		if( num > 0 )
		{
			GDSPrincessConfig data = ( GDSPrincessConfig )_param;
			// The array is replaced and the counter reset. Entries are then written in script
			// order.
			data.m_LvDataList = new LvData[ num ];
			data.m_TmpBuildParam.LvDataCnt = 0;
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_FLV_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 3 ) { return ScriptInterpreter.Result.FAILED; }

		LvData data = new LvData();

		data.flv = ( byte )_args[ 0 ].IntValue;
		data.need_com = ( uint )_args[ 1 ].IntValue;
		data.max_fp = ( uint )_args[ 2 ].IntValue;

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;

		// Writes at the running counter and then advances it. This needs a preceding FLV
		// list-begin tag with enough room.
		gds.m_LvDataList[ gds.m_TmpBuildParam.LvDataCnt++ ] = data;

		// 最大レベル
		if( gds.m_MaxLvData == null || data.flv > gds.m_MaxLvData.flv ) {
			gds.m_MaxLvData = data;
		}

		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_SECRET_STORY_TBL_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }
		int num = _args[ 0 ].IntValue;
		if( num > 0 )
		{
			GDSPrincessConfig data = ( GDSPrincessConfig )_param;
			data.m_SecretStoryTblList.Setup( num );
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_SECRET_STORY_TBL( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }

		SecretStoryTbl tbl = new SecretStoryTbl();
		// Unlike the other handlers, the table is created with no check on a running build's
		// parent.
		tbl.princess_id = ( uint )_args[ 0 ].IntValue;

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
		gds.m_TmpBuildParam.LastSecretStoryTbl = tbl;
		// Keyed by princess_id cast to int, which SearchSecretStoryTbl uses.
		gds.m_SecretStoryTblList.Add( ( int )gds.m_TmpBuildParam.LastSecretStoryTbl.princess_id, tbl );
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_SECRET_STORY_TBL_DATA_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
		SecretStoryTbl tbl = gds.m_TmpBuildParam.LastSecretStoryTbl;
		if( tbl != null ) {
			// The count is passed on with no positivity check, so 0 creates an empty list and
			// GetDataNum returns 0.
			tbl.SetupData( _args[ 0 ].IntValue, ref gds.m_TmpBuildParam.SecretStoryDataCnt );
		}

		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_SECRET_STORY_TBL_DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 4 ) { return ScriptInterpreter.Result.FAILED; }

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
		SecretStoryTbl tbl = gds.m_TmpBuildParam.LastSecretStoryTbl;
		if( tbl != null )
		{
			SecretStoryData data = new SecretStoryData();
			data.sub_id = ( uint )_args[ 0 ].IntValue;
			data.talk_id = ( uint )_args[ 1 ].IntValue;
			// The title id is a CRCValue, resolved through PrincessText in GetTitleText.
			data.title_id = _args[ 2 ].CRCValue;
			data.need_flv = ( byte )_args[ 3 ].IntValue;

			// A row that does not fit is dropped without error because the return value is not
			// checked.
			tbl.AddData( data, ref gds.m_TmpBuildParam.SecretStoryDataCnt );
		}
		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_PARAM_INFO_LIST_BEG( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) { return ScriptInterpreter.Result.FAILED; }

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
		// Unlike the other list-begin handlers, the count goes to Setup without a positivity
		// check.
		gds.m_ParamList.Setup( _args[ 0 ].IntValue );

		return ScriptInterpreter.Result.SUCCESS;
	}

	private static ScriptInterpreter.Result PRINCESS_PARAM_INFO( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 15 ) { return ScriptInterpreter.Result.FAILED; }

		// Arguments are consumed in sequence: id, far position xyz, far reference xyz, near
		// position xyz, near reference xyz, slide maximum, slide minimum, then secret near
		// position xyz.
		int index = 0;
		Param data = new Param();

		data.id = _args[ index++ ].UIntValue;

		data.cam_far_pos.x = _args[ index++ ].FloatValue;
		data.cam_far_pos.y = _args[ index++ ].FloatValue;
		data.cam_far_pos.z = _args[ index++ ].FloatValue;

		data.cam_far_ref.x = _args[ index++ ].FloatValue;
		data.cam_far_ref.y = _args[ index++ ].FloatValue;
		data.cam_far_ref.z = _args[ index++ ].FloatValue;

		data.cam_near_pos.x = _args[ index++ ].FloatValue;
		data.cam_near_pos.y = _args[ index++ ].FloatValue;
		data.cam_near_pos.z = _args[ index++ ].FloatValue;

		data.cam_near_ref.x = _args[ index++ ].FloatValue;
		data.cam_near_ref.y = _args[ index++ ].FloatValue;
		data.cam_near_ref.z = _args[ index++ ].FloatValue;

		data.slide_rate_max = _args[ index++ ].FloatValue;
		data.slide_rate_min = _args[ index++ ].FloatValue;

		data.cam_near_pos_secret.x = _args[ index++ ].FloatValue;
		data.cam_near_pos_secret.y = _args[ index++ ].FloatValue;
		data.cam_near_pos_secret.z = _args[ index++ ].FloatValue;

		GDSPrincessConfig gds = ( GDSPrincessConfig )_param;
		// Stored under id cast to int. Data.GetParam finds it through param_id.
		gds.m_ParamList.Add( ( int )data.id, data );
		return ScriptInterpreter.Result.SUCCESS;
	}

}
