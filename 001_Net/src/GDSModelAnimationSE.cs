using UnityEngine;

/// <summary>
/// Model animation SE information data.
/// </summary>
public class GDSModelAnimationSE : GDSBase
{
	/// <summary>
	/// Animation SE.
	/// </summary>
	public class  AnimationSE
	{
		/// <summary>
		/// Animation name.
		/// </summary>
		public string		anim_name = string.Empty;

		/// <summary>
		/// SE identifier.
		/// </summary>
		public uint			id;
	}

	/// <summary>
	/// Model animation SE.
	/// </summary>
	public class ModelAnimeSeInfo
	{
		/// <summary>
		/// Model name.
		/// </summary>
		public string		model_name = string.Empty;
		
		/// <summary>
		/// Animation SE.
		/// </summary>
		public AnimationSE	anim_se;
		
		/// <summary>
		/// Category identifier.
		/// </summary>
		public int			category;
	}
	
	/// <summary>
	/// Model animation SE.
	/// </summary>
	private ModelAnimeSeInfo	m_last_data;	
	
	int index;
	/// <summary>
	/// Model animation SE of list table.
	/// </summary>
	private Collection<ModelAnimeSeInfo>			m_model_anime_se_data_table	= new Collection<ModelAnimeSeInfo>();

	/// <summary>
	/// Gets the list collection.
	/// </summary>
	/// <value>The collection.</value>
	public Collection<ModelAnimeSeInfo> ModelAnimeSeList 
	{ 
		get 
		{ 
			return m_model_anime_se_data_table; 
		} 
	}
	
	/// <summary>
	/// Script tag.
	/// </summary>
	private static readonly ScriptInterpreter.Tag[]	SM_TAG_TABLE =
	{
		new ScriptInterpreter.Tag( _DATA_LIST_BEG ) ,
		new ScriptInterpreter.Tag( _DATA ) ,
		new ScriptInterpreter.Tag( _DATA_ANIMATION_SE ) ,
	};

	/// <summary>
	/// Build the specified _asset_bytes.
	/// </summary>
	public override void Build(byte[] _asset_bytes)
	{
		m_model_anime_se_data_table.Clear();

		// The index is the running table key, so entries are numbered 0, 1, 2, ... in script order
		// for each Build.
		index = 0;

		ScriptInterpreter.Parse(_asset_bytes, this, SM_TAG_TABLE);
	}

	/// <summary>
	/// Clear collection.
	/// </summary>
	public override void Clear()
	{
		m_model_anime_se_data_table.Clear();
	}

	/// <summary>
	/// Data search. 
	/// </summary>
	public ModelAnimeSeInfo SearchData(string _model_name, string _anime_name, int category = 0 )
	{
		foreach ( ModelAnimeSeInfo data in m_model_anime_se_data_table )
		{
			// This is a linear scan, and the first entry that matches model, animation and
			// category wins.
			if ( data.model_name == _model_name && data.anim_se.anim_name == _anime_name && data.category == category )
			{
				return data;
			}
		}

		return null;
	}

	/// <summary>
	/// Search se id.
	/// </summary>
	public int SearchSeId(string _model_name, string _anime_name, int category = 0)
	{
		ModelAnimeSeInfo info = SearchData(_model_name, _anime_name, category);
		if(info == null)
		{
			// 0 means "not found", so an SE id of 0 cannot be told apart from a missing entry.
			return 0;
		}
		return (int)info.anim_se.id;
	}

	/// <summary>
	/// Model animation SE list get begin.
	/// </summary>
	private static ScriptInterpreter.Result _DATA_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}
		
		GDSModelAnimationSE gds = (GDSModelAnimationSE)_param;
		
		gds.m_model_anime_se_data_table.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Model animation SE data.
	/// </summary>
	private static ScriptInterpreter.Result _DATA(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSModelAnimationSE gds = (GDSModelAnimationSE)_param;
		ModelAnimeSeInfo info = new ModelAnimeSeInfo();

		info.model_name = _args[ 0 ].StringValue;
		info.category = _args[1].IntValue;

		// A record is only held here until the next animation-SE tag completes it. If a second
		// model record comes first, the earlier one is overwritten and dropped.
		gds.m_last_data = info;

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Animation SE data.
	/// </summary>
	private static ScriptInterpreter.Result _DATA_ANIMATION_SE(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSModelAnimationSE gds = (GDSModelAnimationSE)_param;
		if(gds.m_last_data == null)
		{
			// An animation-SE tag with no model record before it is rejected.
			return ScriptInterpreter.Result.Failure;
		}
		
		gds.m_last_data.anim_se = new AnimationSE();
		gds.m_last_data.anim_se.anim_name = _args[0].StringValue;
		gds.m_last_data.anim_se.id = (uint)_args[1].IntValue;
		
		gds.m_model_anime_se_data_table.Add(gds.index, gds.m_last_data);
		// Clearing this means each model record takes exactly one SE line; a second SE line in a
		// row fails.
		gds.m_last_data = null;
		gds.index++;

		return ScriptInterpreter.Result.Success;
	}
}
