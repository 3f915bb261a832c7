/*
 * Parses material animation script text into a MaterialAnime by handing ScriptInterpreter a table
 * of tag handlers that all write into one WorkParam. The tags build a nested structure in order:
 * ANIME_BEGIN opens an object/material entry, DATA_BEGIN opens an animated property, DATA adds
 * keyframes, and DATA_END and ANIME_END move the pending keyframes and properties into the most
 * recently opened entry. MOTION_NAME and STEP_TIME fill motion settings. The target is written
 * only when ScriptInterpreter.Parse reports success.
 */
using System.Collections.Generic;

using UnityEngine;

public class MaterialAnimeParser : MonoBehaviour
{
	// マテリアルアニメ用タグテーブル.
	private static ScriptInterpreter.Tag[] m_anime_tag_table =
	{
	    new ScriptInterpreter.Tag( MOTION_NAME ),
	    new ScriptInterpreter.Tag( STEP_TIME ),
		new ScriptInterpreter.Tag( ANIME_BEGIN ),
		new ScriptInterpreter.Tag( ANIME_END ),
		new ScriptInterpreter.Tag( DATA_BEGIN ),
		new ScriptInterpreter.Tag( DATA_END ),
		new ScriptInterpreter.Tag( DATA ),
	};

	/// <summary>
	/// Parse state passed to every handler through the object parameter; the pending lists carry
	/// data from keyframes up to objects until the matching end tag.
	/// </summary>
	private class WorkParam
	{
		public	string[]	m_motion_chain_names;	// モーションチェイン名.
		public	float[]	m_cut_key_frame;		// モーションチェインカットキーフレーム.
		/// <summary>
		/// Object entries opened by ANIME_BEGIN; ANIME_END fills in the last one.
		/// </summary>
		public	List<MaterialAnime.ObjectData>	m_object_data_list = new List<MaterialAnime.ObjectData>();	// オブジェクトデータリスト.
		/// <summary>
		/// Properties opened since the last ANIME_END; moved into the current object and cleared
		/// there.
		/// </summary>
		public	List<MaterialAnime.AnimeData>	m_anime_data_list = new List<MaterialAnime.AnimeData>();	// アニメデータリスト.
		/// <summary>
		/// Keyframes added since the last DATA_END; moved into the current property and cleared
		/// there.
		/// </summary>
		public	List<MaterialAnime.FrameData>	m_frame_data_list = new List<MaterialAnime.FrameData>();	// フレームデータリスト.
	    public List<MaterialAnime.MotionData> m_motion_data_list = new List<MaterialAnime.MotionData>(); // モーションデータリスト.
	    /// <summary>
	    /// Defaults used when no MOTION_NAME or STEP_TIME tag appears.
	    /// </summary>
	    public string m_motion_name = "stand";                    // モーション名
	    public float m_step_time = 1.0f;                       // STEP時間

	    /// <summary>
	    /// Copies only the object and motion lists; properties or keyframes whose end tag never
	    /// came are left out.
	    /// </summary>
	    public void SetResult(MaterialAnime _material_anime)
		{
			_material_anime.ObjectList = m_object_data_list.ToArray();
			_material_anime.MotionName = m_motion_name;
			_material_anime.StepTime = m_step_time;
		    _material_anime.MotionList = m_motion_data_list.ToArray();
		}
	}

	/// <summary>
	/// マテリアルアニメの解析.
	/// </summary>
	public static bool Parse( string _anime_text, MaterialAnime _material_anime )
	{
		// A fresh WorkParam per call, so nothing carries over between parses and the target stays
		// untouched when parsing fails.
		WorkParam  work = new WorkParam();
		if( !ScriptInterpreter.Parse( _anime_text, work, m_anime_tag_table ) ) return false;
		work.SetResult( _material_anime );
		
		return true;
	}

	/// <summary>
	/// アニメ中間補間タイプ取得.
	/// </summary>
	private static MaterialAnime.AnimeData.Interp GetInterp(string _val)
	{
		// Unrecognized strings fall back to Linear, the same as "LINEAR".
		switch(_val){
			case "LINEAR":
				return MaterialAnime.AnimeData.Interp.Linear;
			case "NONE":
				return MaterialAnime.AnimeData.Interp.None;
			default:
				return MaterialAnime.AnimeData.Interp.Linear;
		}
	}

	/// <summary>
	/// タグ設定処理：モーションチェイン名（objファイルと一緒に出力される情報）.
	/// </summary>
	private static ScriptInterpreter.Result MOTION_NAME( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.ERRORBREAK;

		WorkParam	param = (WorkParam)_param;

		// Each MOTION_NAME appends its own MotionData and also overwrites the single MotionName,
		// so with two tags MotionName ends up as the second.
		param.m_motion_name = _args[0].StringValue;

	    MaterialAnime.MotionData data = new MaterialAnime.MotionData();

		data.m_motion_name = _args[0].StringValue;

		// The start frame is optional and stays at MotionData's default when omitted.
		if( _args.Length > 1 ){
			data.m_start_frame = _args[1].FloatValue;
	    }

	    param.m_motion_data_list.Add(data);

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// タグ設定処理：モーションチェインステップ時間（objファイルと一緒に出力される情報).
	/// </summary>
	private static ScriptInterpreter.Result STEP_TIME( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.ERRORBREAK;

		WorkParam	param = (WorkParam)_param;

		param.m_step_time = _args[0].FloatValue;

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// タグ設定処理：アニメ情報開始.
	/// @anime_begin ["object"] "material"
	/// </summary>
	private static ScriptInterpreter.Result ANIME_BEGIN( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.ERRORBREAK;

		WorkParam	param = (WorkParam)_param;

		MaterialAnime.ObjectData	data = new MaterialAnime.ObjectData();
		// One argument is the material name alone with an empty object name; with two, the first
		// is the object and the second the material.
		if( _args.Length < 2 ){
			data.m_object_name = string.Empty;
			data.m_material_name = _args[0].StringValue;
		}else{
			data.m_object_name = _args[0].StringValue;
			data.m_material_name = _args[1].StringValue;
		}

		param.m_object_data_list.Add( data );

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// タグ設定処理：アニメ情報終了.
	/// @anime_end
	/// </summary>
	private static ScriptInterpreter.Result ANIME_END( object _param, ScriptArg[] _args )
	{
		WorkParam	param = (WorkParam)_param;

		if( param.m_object_data_list.Count == 0 ){
			return ScriptInterpreter.Result.ERRORBREAK;
		}

		// Attaches to the last opened object, replacing any list it already had if ANIME_END
		// appears twice.
		MaterialAnime.ObjectData	data = param.m_object_data_list[param.m_object_data_list.Count-1];

		data.m_anime_data_list = param.m_anime_data_list.ToArray();

		param.m_anime_data_list.Clear();

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// タグ設定処理：データ情報開始.
	/// @data_begin type [index] LINEAR/NONE
	/// </summary>
	private static ScriptInterpreter.Result DATA_BEGIN( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ) return ScriptInterpreter.Result.ERRORBREAK;

		WorkParam	param = (WorkParam)_param;

		MaterialAnime.AnimeData	data = new MaterialAnime.AnimeData();

		string type_str = _args[0].StringValue;
		// The type sets how many values each keyframe carries: ALPHA 1, COLOR 3, UV pairs 2,
		// single U or V 1. Texture types need an index as the second argument, which moves the
		// optional interpolation name to the third; when absent, m_interp keeps AnimeData's
		// default. Unknown types abort.
		switch( type_str ){
		case "ALPHA":
			data.m_type = MaterialAnime.AnimeType.Alpha;
			data.m_value_num = 1;
			if( _args.Length >= 2 ) data.m_interp = GetInterp(_args[1].StringValue);
			break;
		case "COLOR":
			data.m_type = MaterialAnime.AnimeType.Color;
			data.m_value_num = 3;
			if( _args.Length >= 2 ) data.m_interp = GetInterp(_args[1].StringValue);
			break;
		case "TEXP_UV":
			if( _args.Length < 2 ) return ScriptInterpreter.Result.ERRORBREAK;
			data.m_type = MaterialAnime.AnimeType.TexUVOfs;
			data.m_proj_idx = _args[1].IntValue;
			data.m_value_num = 2;
			if( _args.Length >= 3 ) data.m_interp = GetInterp(_args[2].StringValue);
			break;
		case "TEXP_U":
			if( _args.Length < 2 ) return ScriptInterpreter.Result.ERRORBREAK;
			data.m_type = MaterialAnime.AnimeType.TexUOfs;
			data.m_proj_idx = _args[1].IntValue;
			data.m_value_num = 1;
			if( _args.Length >= 3 ) data.m_interp = GetInterp(_args[2].StringValue);
			break;
		case "TEXP_V":
			if( _args.Length < 2 ) return ScriptInterpreter.Result.ERRORBREAK;
			data.m_type = MaterialAnime.AnimeType.TexVOfs;
			data.m_proj_idx = _args[1].IntValue;
			data.m_value_num = 1;
			if( _args.Length >= 3 ) data.m_interp = GetInterp(_args[2].StringValue);
			break;
		case "TEXS_UV":
			if( _args.Length < 2 ) return ScriptInterpreter.Result.ERRORBREAK;
			data.m_type = MaterialAnime.AnimeType.TexUVScl;
			data.m_proj_idx = _args[1].IntValue;
			data.m_value_num = 2;
			if( _args.Length >= 3 ) data.m_interp = GetInterp(_args[2].StringValue);
			break;
		case "TEXS_U":
			if( _args.Length < 2 ) return ScriptInterpreter.Result.ERRORBREAK;
			data.m_type = MaterialAnime.AnimeType.TexUScl;
			data.m_proj_idx = _args[1].IntValue;
			data.m_value_num = 1;
			if( _args.Length >= 3 ) data.m_interp = GetInterp(_args[2].StringValue);
			break;
		case "TEXS_V":
			if( _args.Length < 2 ) return ScriptInterpreter.Result.ERRORBREAK;
			data.m_type = MaterialAnime.AnimeType.TexVScl;
			data.m_proj_idx = _args[1].IntValue;
			data.m_value_num = 1;
			if( _args.Length >= 3 ) data.m_interp = GetInterp(_args[2].StringValue);
			break;	
		default:
			return ScriptInterpreter.Result.ERRORBREAK;
		}

		param.m_anime_data_list.Add( data );

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// タグ設定処理：データ情報終了.
	/// @data_end
	/// </summary>
	private static ScriptInterpreter.Result DATA_END( object _param, ScriptArg[] _args )
	{
		WorkParam	param = (WorkParam)_param;

		if( param.m_anime_data_list.Count == 0 ){
			return ScriptInterpreter.Result.ERRORBREAK;
		}

		// Frames go to the property from the most recent DATA_BEGIN.
		MaterialAnime.AnimeData	data = param.m_anime_data_list[param.m_anime_data_list.Count-1];

		data.m_frame_list = param.m_frame_data_list.ToArray();

		param.m_frame_data_list.Clear();

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// タグ設定処理：データ.
	/// @data frame, values
	/// </summary>
	private static ScriptInterpreter.Result DATA( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 2 ) return ScriptInterpreter.Result.ERRORBREAK;

		WorkParam	param = (WorkParam)_param;

		if( param.m_anime_data_list.Count == 0 ){
			return ScriptInterpreter.Result.ERRORBREAK;
		}

		MaterialAnime.AnimeData	anime_data = param.m_anime_data_list[param.m_anime_data_list.Count-1];
		// Needs a frame plus at least value-count values: for COLOR, "10, 1, 0.5, 0" gives frame
		// 10 and values [1, 0.5, 0], while three arguments fail; extra arguments are ignored.
		if( _args.Length < anime_data.m_value_num + 1 ) return ScriptInterpreter.Result.ERRORBREAK;
		MaterialAnime.FrameData	data = new MaterialAnime.FrameData();

		data.m_frame = _args[0].FloatValue;
		data.m_value = new float[anime_data.m_value_num];
		if( data.m_value == null ){
			return ScriptInterpreter.Result.ERRORBREAK;
		}

		for( int i=0; i<anime_data.m_value_num; i++ ){
			data.m_value[i] = _args[i+1].FloatValue;
		}

		// Kept pending until the next DATA_END, which assigns them to whichever property is last
		// at that time.
		param.m_frame_data_list.Add( data );

		return ScriptInterpreter.Result.SUCCESS;
	}
	
}
