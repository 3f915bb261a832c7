/*
 * Loads banner entries from a script asset into a table keyed by id and lets callers filter them
 * by a runtime condition. Build clears the table and hands BANNER_INFO_LIST_BEG and BANNER_INFO to
 * ScriptInterpreter.Parse; the first sizes the table, the second builds one Banner per entry. A
 * banner's id carries its Type in the millions part and a variant number below it, and its three
 * loosely typed param slots are read through typed accessors.
 */
using System.Collections.Generic;

public class GDSBannerConfig : GDSBase
{
	private Collection<Banner>	m_banner_table	= new Collection<Banner>();

	public GDSBannerConfig()
	{}

	//--------------------------------------------------
	public enum Type
	{
		None = 0,
		ShowOnly,		// 表示のみ
		Webview,		// WebView表示（URL）
		FairyShop,		// 妖精店START
		SceneChange,	// シーン移行
		WebviewWithInvitationCode,	// WebView表示（URL＋招待コード）
	}

	public class Banner
	{
		public string		file_name;
		public byte[]		cond	= null;
		/// <summary>
		/// Three slots filled in order by BANNER_INFO, each a Crypt.cstring or Crypt.cint depending
		/// on the argument's kind; the accessors return a fallback when a slot holds the other
		/// kind.
		/// </summary>
		public object[]		param	= new object[3];

		//------
		private Crypt.cuint		c_id	= new Crypt.cuint(0u);

		public uint id
		{
			set
			{
				c_id.Value = value;
			}

			get
			{
				return c_id.Value;
			}
		}

		public uint var
		{
			get
			{
				return GetBannerVar(id);
			}
		}

		public Type type
		{
			get
			{
				return GetBannerType(id);
			}
		}

		public int web_type
		{
			get
			{
				const int param_idx = 0;
				// web_type and map_id both read slot 0, so which one applies depends on the
				// banner's type.
				if(param_idx < param.Length && param[param_idx] != null && param[param_idx].GetType() == typeof(Crypt.cint))
				{
					return ((Crypt.cint)param[param_idx]).Value;
				}
				return 0;
			}
		}

		public uint map_id
		{
			get
			{
				const int param_idx = 0;
				if(param_idx < param.Length && param[param_idx] != null && param[param_idx].GetType() == typeof(Crypt.cint))
				{
					return (uint)((Crypt.cint)param[param_idx]).Value;
				}
				return 0u;
			}
		}

		public string url
		{
			get
			{
				const int param_idx = 1;
				if(param_idx < param.Length && param[param_idx] != null && param[param_idx].GetType() == typeof(Crypt.cstring))
				{
					return ((Crypt.cstring)param[param_idx]).Value;
				}
				return string.Empty;
			}
		}

		public string test_url
		{
			get
			{
				const int param_idx = 2;
				if(param_idx < param.Length && param[param_idx] != null && param[param_idx].GetType() == typeof(Crypt.cstring))
				{
					return ((Crypt.cstring)param[param_idx]).Value;
				}

				// A missing or non-string third slot falls back to url.
				return url;
			}
		}

		public bool enable
		{
			get
			{
				// A missing condition, or one whose evaluation fails, leaves the banner enabled;
				// only a successful evaluation with a false first result hides it.
				if(cond != null && GameDataCommon.Expression.Calc(cond))
				{
					return GameDataCommon.Expression.GetResult(0);
				}

				return true;
			}
		}
	}

	//--------------------------------------------------
	public static uint GetBannerVar(uint _id)
	{
		// Example: id 2000005 gives var 5 here and Type 2, Webview, in GetBannerType.
		return _id % 1000000u;
	}

	public static Type GetBannerType(uint _id)
	{
		return (Type)(_id / 1000000u);
	}

	public Banner SearchBanner(uint _id)
	{
		return m_banner_table.Search((int)_id);
	}

	public Banner[] GetEnableBannerList()
	{
		// Conditions are evaluated on each call, so the result can differ between calls; table
		// order is kept.
		List<Banner> list = new List<Banner>(m_banner_table.Count);
		foreach(Banner info in m_banner_table)
		{
			if(info.enable)
			{
				list.Add(info);
			}
		}
		return list.ToArray();
	}

	public Banner[] BannerList
	{
		get { return m_banner_table.Array; }
	}

	//--------------------------------------------------
	public override void Clear()
	{
		m_banner_table.Clear();
	}

	//--------------------------------------------------
	public override void Build(byte[] _asset_bytes)
	{
		Clear();

		ScriptInterpreter.Parse(_asset_bytes, this, sm_tag);
	}

	//--------------------------------------------------

	private static readonly ScriptInterpreter.Tag[] sm_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(BANNER_INFO_LIST_BEG),
		new ScriptInterpreter.Tag(BANNER_INFO),
	};

	//--------------------------------------------------
	//バナー一括
	
	private static ScriptInterpreter.Result BANNER_INFO_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
			return ScriptInterpreter.Result.Failure;

		((GDSBannerConfig)_param).m_banner_table.Setup(_args[0].IntValue);
		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result BANNER_INFO(object _param, ScriptArg[] _args)
	{
		// Six arguments are required: id, three params, file name and condition, so every idx
		// check below passes.
		if(_args.Length < 6)
			return ScriptInterpreter.Result.Failure;

		int idx = 0;
		Banner banner = new Banner();

		//id
		if(idx < _args.Length)
		{
			banner.id = _args[idx++].UIntValue;
		}

		//param
		for(int i = 0; i < banner.param.Length; ++i)
		{
			if(idx < _args.Length)
			{
				if(_args[idx].IsString)
				{
					banner.param[i] = new Crypt.cstring(_args[idx].StringValue);
				}
				else
				{
					banner.param[i] = new Crypt.cint(_args[idx].IntValue);
				}
				++idx;
			}
		}

		//file_name
		if(idx < _args.Length)
		{
			banner.file_name = _args[idx++].StringValue;
		}

		//cond
		if(idx < _args.Length)
		{
			banner.cond = GDSExpression.Decode(_args[idx++].StringValue);
		}

		((GDSBannerConfig)_param).m_banner_table.Add((int)banner.id, banner);

		return ScriptInterpreter.Result.Success;
	}
}
