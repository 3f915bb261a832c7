/*
 * Loads character sound-effect data from a script asset and answers lookups that map a model and
 * an animation to an SE id or to a cue sheet name. Build clears the state and hands the bytes to
 * ScriptInterpreter, which calls the static tag functions in the order the tags appear. First a
 * list-begin tag sizes the flat AnimationSE array, and each entry tag appends one row to it. Then
 * per-model CharaSeInfo records are added, and each following REF tag gives the latest record a
 * slice (start index and count) of that array. Lookups try the exact model name first, then a base
 * name whose branch suffix is replaced by "00".
 */
using UnityEngine;
using System;


/// <summary>
/// スクリプトデータシートキャラクターSE用処理.
/// </summary>
public class GDSCharaSE :
	GDSBase
{

	/// <summary>
	/// One row of the flat animation table; SearchData matches a row on anim_name and category
	/// together.
	/// </summary>
	public class AnimationSE {

		public string anim_name    = string.Empty;  /// アニメーション名
		public uint   id           = 0;             /// SE_ID
		public int    category     = 0;
	};

	/// <summary>
	/// Per-model record whose data_idx and data_num select a contiguous range of m_animation_se_tbl
	/// for SearchData to scan.
	/// </summary>
	public class CharaSeInfo {
		public string model_name = string.Empty;	// モデル名
		public string cue_sheet;	// キューシート名. 指定なしならデフォルト名を使用
		public int    data_idx;  /// アニメーションSEテーブル列先頭のインデックス
		public int    data_num;  /// アニメーションSEテーブル列の個数

		public string key
		{
			get { return model_name; }
		}
	};

	// スクリプトタグテーブル
	static readonly ScriptInterpreter.Tag[] SM_TAG_TABLE = {
		new ScriptInterpreter.Tag(CHARA_SE_ANIMATION_SE_LIST_BEG),
		new ScriptInterpreter.Tag(CHARA_SE_ANIMATION_SE          ),
		new ScriptInterpreter.Tag("CHARA_SE_ANIMATION_SE_LIST_END", GDSBase._DUMMY_FUNC),
		new ScriptInterpreter.Tag(CHARA_SE_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(CHARA_SE_DATA         ),
		new ScriptInterpreter.Tag(CHARA_SE_DATA_REF_ANIMATION_SE         ),
		new ScriptInterpreter.Tag("CHARA_SE_DATA_LIST_END",       GDSBase._DUMMY_FUNC),
	};

	AnimationSE[]                     m_animation_se_tbl;			// アニメーションSEアレイ
	/// <summary>
	/// Number of filled slots, which is also the next write index.
	/// </summary>
	int								  m_anime_se_cnt;          /// アニメーションSEテーブル数
	// モデルとアニメーションSE情報テーブル
	Collection<CharaSeInfo>			  m_model_anime_se_data_table = new Collection<CharaSeInfo>();
	/// <summary>
	/// Set by CHARA_SE_DATA and reset to null by CHARA_SE_DATA_REF_ANIMATION_SE, so a REF tag
	/// applies only to the most recent model record, and a second REF with no new DATA tag between
	/// them fails.
	/// </summary>
	CharaSeInfo					      m_last_data;					///最後に入れたデータ

	public Collection<CharaSeInfo> CharaSeInfoList
	{
		get { return m_model_anime_se_data_table; }
	}

	public override void Build(byte[] _asset_bytes) {
		m_model_anime_se_data_table.Clear();
		m_animation_se_tbl = null;
		// Parse calls the tag functions with this instance as _param, which is why each of them
		// casts _param back to GDSCharaSE.
		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}

	/// <summary>
	/// Only the model table is emptied; the animation array and its count stay as they are.
	/// </summary>
	public override void Clear() {
		m_model_anime_se_data_table.Clear();
	}

	/// <summary>
	/// アニメーションSEテーブルを作成する
	/// </summary>
	public bool SetupAnimeSETable(int _table_num) {
		// Replaces any earlier table; later entries fill it from index 0.
		m_animation_se_tbl = new AnimationSE[_table_num];
		m_anime_se_cnt = 0;

		return true;
	}
	/// <summary>
	/// アニメーションSEテーブルを登録する
	/// </summary>
	public bool AddAnimeSETable(AnimationSE _se_info) {
		if (m_animation_se_tbl == null) { return false; }
		// Entries past the declared size are rejected, and CHARA_SE_ANIMATION_SE then logs an
		// error and fails.
		if (m_anime_se_cnt >= m_animation_se_tbl.Length) { return false; }

		m_animation_se_tbl[m_anime_se_cnt] = _se_info;
		m_anime_se_cnt++;

		return true;
	}

	/// <summary>
	/// モデル名を基礎モデル名に変換す.
	/// モデル名は基本 (02 桁).(04 桁)(02 桁).(枝番号) で構成される.
	/// ここから枝番をトルと基礎モデル名になる.
	/// </summary>
	/// <param name="_name">モデル名.</param>
	/// <returns>枝無しモデル名 / NULL, 基礎名作れない.</returns>
	public static string GetCharaBaseName(string _name) {
		// Example: "ab123456" (8 characters, no underscore) gives "ab1234" + "00" = "ab123400". A
		// name of six characters or fewer, or one containing '_', gives null.
		if ((_name.Length > 6) && (_name.IndexOf('_') < 0)) {
			return _name.Substring(0, 6) + "00";
		}
		return null;
	}

	/// <summary>
	/// キャラクターのデフォルトサウンドセット名を取得します.
	/// </summary>
	/// <param name="_name">キャラクターモデル名.</param>
	/// <returns>サウンドセット名</returns>
	public static string GetDefaultCharaSoundSetName(string _name)
	{
		// When the base name is null, the C# concatenation treats it as empty and the result is
		// just "SE_".
		return "SE_" + GetCharaBaseName(_name);
	}

	public CharaSeInfo SearchSeInfo(string _model_name)
	{
		CharaSeInfo info = m_model_anime_se_data_table.Search(_model_name);
		if (info == null) {
			string base_name = GetCharaBaseName(_model_name);
			// The second search is skipped when the base name equals the input, since that name
			// has already been searched.
			if ((base_name != null) && (_model_name != base_name)) {
				info = m_model_anime_se_data_table.Search(base_name);
			}
		}
		return info;
	}

	/// <summary>
	/// キャラクターのサウンドセット名を取得します.
	/// </summary>
	/// <param name="_name">キャラクター名.</param>
	/// <returns>サウンドセット名</returns>
	public string GetCharaSoundSetName(string _name, bool _useDefaultName = true)
	{
		CharaSeInfo info = SearchSeInfo(_name);
		if (info != null) {
			if (! string.IsNullOrEmpty(info.cue_sheet)) {
				return info.cue_sheet;
			}
			// Uses the matched record's model name, which is the base name when the fallback
			// search found it.
			return GetDefaultCharaSoundSetName(info.model_name);
		}
		return GDSCharaSE.GetDefaultCharaSoundSetName( _name);
	}

	public AnimationSE SearchData(string _model_name, string _anime_name, int category=0) {
		CharaSeInfo info = SearchSeInfo(_model_name);
		if (info != null) {
			// The range comes straight from the REF tag. A record that got no REF tag keeps
			// data_num 0 and scans nothing.
			for (int ii=info.data_idx; ii<info.data_idx+info.data_num; ii++) {
				// The first row matching both name and category wins.
				if ((m_animation_se_tbl[ii].anim_name == _anime_name) && (m_animation_se_tbl[ii].category == category)) {
					return m_animation_se_tbl[ii];
				}
			}
		}
		return null;
	}

	public int SearchSeId(string _model_name, string _anime_name, int category=0) {
		AnimationSE data = SearchData( _model_name, _anime_name, category);
		// 0 means not found; the uint id is cast to int.
		if (data == null) { return 0; }
		return (int)data.id;
	}

	public int SearchSeId(string _anime_name, CharaManager.WeaponCategory _weapon_category)
	{
		string model_name = string.Empty;
		// The model name is a fixed prefix plus the weapon's motion id, and the lookup uses the
		// default category 0.
		model_name = "cb000000_p" + CharaManager.GetWeaponMotId(_weapon_category);	// モーションも武器種別.

		return SearchSeId(model_name, _anime_name);
	}

	/// <summary>
	/// キャラSETテーブルを作るタグ関数
	/// </summary>
	static ScriptInterpreter.Result CHARA_SE_ANIMATION_SE_LIST_BEG(object _param, ScriptArg[] _args)
	{
		// The single argument is the number of animation rows to allocate.
		if (_args.Length < 1) { return ScriptInterpreter.Result.FAILED; }

		GDSCharaSE gds_skill = (GDSCharaSE)_param;
		gds_skill.SetupAnimeSETable(_args[0].IntValue);
		return ScriptInterpreter.Result.COMPLETE;
	}

	/// <summary>
	/// キャラSEテーブルの中身を作るタグ関数
	/// </summary>
	static ScriptInterpreter.Result CHARA_SE_ANIMATION_SE(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 3) { return ScriptInterpreter.Result.FAILED; }

		GDSCharaSE gds_skill = (GDSCharaSE)_param;

		AnimationSE info = new AnimationSE();
		info.anim_name = _args[0].StringValue;
		// The script's integer is reinterpreted as uint.
		info.id = (uint)_args[1].IntValue;
		info.category = _args[2].IntValue;

		if (!gds_skill.AddAnimeSETable(info)) {
			Debug.LogError("Failed: AddSeTable is Faild");
			return ScriptInterpreter.Result.FAILED;
		}

		return ScriptInterpreter.Result.COMPLETE;
	}

	/// <summary>
	/// キャラSEデータテーブルを作るタグ関数
	/// </summary>
	static ScriptInterpreter.Result CHARA_SE_DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) { return ScriptInterpreter.Result.FAILED; }

		GDSCharaSE gds_skill = (GDSCharaSE)_param;
		// The first argument is passed to the model table's Setup before any CHARA_SE_DATA records
		// are added.
		gds_skill.m_model_anime_se_data_table.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.COMPLETE;
	}

	/// <summary>
	/// キャラSEテーブルデータを作るタグ関数
	/// </summary>
	static ScriptInterpreter.Result CHARA_SE_DATA(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 1) { return ScriptInterpreter.Result.FAILED; }

		GDSCharaSE gds_skill = (GDSCharaSE)_param;

		CharaSeInfo info = new CharaSeInfo();
		info.model_name = _args[0].StringValue;
		// The cue sheet is optional. When it is absent it stays null, and GetCharaSoundSetName
		// falls back to the default "SE_" name.
		if ( _args.Length > 1 ) {
			info.cue_sheet = _args[1].StringValue;
		}
		gds_skill.m_last_data = info;
		// The record is keyed by model_name through key, which is the name SearchSeInfo searches
		// for.
		gds_skill.m_model_anime_se_data_table.Add(gds_skill.m_last_data.key, gds_skill.m_last_data);

		return ScriptInterpreter.Result.COMPLETE;
	}

	/// <summary>
	/// キャラSEテーブルデータとアニメーションのまひも付けるタグ関数
	/// </summary>
	static ScriptInterpreter.Result CHARA_SE_DATA_REF_ANIMATION_SE(object _param, ScriptArg[] _args)
	{
		if (_args.Length < 2) { return ScriptInterpreter.Result.FAILED; }

		GDSCharaSE gds_skill = (GDSCharaSE)_param;
		if (gds_skill.m_last_data == null) { return ScriptInterpreter.Result.FAILED; }

		// The arguments are the start index and the row count in the animation table.
		gds_skill.m_last_data.data_idx = _args[0].IntValue;
		gds_skill.m_last_data.data_num = _args[1].IntValue;
		gds_skill.m_last_data = null;

		return ScriptInterpreter.Result.COMPLETE;
	}
};
