/// <summary>
/// Loads balloon definitions for three location kinds from a script asset and answers lookups on
/// them. Build clears the three tables, then ScriptInterpreter.Parse calls the tag callbacks in
/// sm_tag with this object as _param. A list-start tag sizes a table, and each balloon tag creates
/// an entry keyed by its id and remembers it in m_TempLastBalloon. The icon-list and icon tags that
/// follow fill that entry's icon_list in order through m_TempLastBalloonIndex. A balloon id's
/// millions part names its location, so SearchBalloon picks the table from the id alone, while the
/// FromAttach searches scan a table for a matching key and GetBestIcon picks an icon by its
/// condition.
/// </summary>
public class GDSBalloonConfig : GDSBase
{
	/// <summary>
	/// Set by each balloon tag and read by the icon tags that follow it; Build resets it after
	/// parsing so no balloon stays referenced.
	/// </summary>
	private GDSBalloonConfig.BalloonBase	m_TempLastBalloon		= null;
	/// <summary>
	/// Next free slot in m_TempLastBalloon.icon_list; each icon-list-start tag resets it to 0.
	/// </summary>
	private int								m_TempLastBalloonIndex	= 0;

	/// <summary>
	/// Each table holds balloons both by (int)id for Search and in an array in file order for the
	/// FromAttach scans and the List properties.
	/// </summary>
	private Collection<TownBalloon> m_town_balloon_table = new Collection<TownBalloon>();
	private Collection<FieldBalloon> m_field_balloon_table = new Collection<FieldBalloon>();
	private Collection<DungeonBalloon> m_dungeon_balloon_table = new Collection<DungeonBalloon>();
	public GDSBalloonConfig()
	{
	}

	//--------------------------------------------------
	//地点
	public enum LOCATION
	{
		/// <summary>
		/// Values match the millions part of a balloon id, so 1 is town, 2 field and 3 dungeon.
		/// </summary>
		TOWN = 1,
		FIELD,
		DUNGEON,
	}

	public static LOCATION GetBalloonLocation(uint _balloon_id)
	{
		// Integer division drops the lower six digits: id 2000015 gives 2, FIELD. Ids below
		// 1000000, or 4000000 and up, give values outside the named members.
		return (LOCATION)(_balloon_id / 1000000u);
	}

	public BalloonBase SearchBalloon(uint _id)
	{
		LOCATION loc = GetBalloonLocation(_id);

		switch(loc)
		{
		case LOCATION.TOWN:
			return SearchTownBalloon(_id);

		case LOCATION.FIELD:
			return SearchFieldBalloon(_id);

		case LOCATION.DUNGEON:
			return SearchDungeonBalloon(_id);
		}

		// Any location outside the three named members ends here without touching a table.
		return null;
	}

	//指定のIDの情報を取得する
	public TownBalloon SearchTownBalloon(uint _id)
	{
		// The id gets the same (int) cast the build callbacks use when adding, so the keys match
		// even for ids above int.MaxValue.
		return m_town_balloon_table.Search((int)_id);
	}

	public FieldBalloon SearchFieldBalloon(uint _id)
	{
		return m_field_balloon_table.Search((int)_id);
	}

	public DungeonBalloon SearchDungeonBalloon(uint _id)
	{
		return m_dungeon_balloon_table.Search((int)_id);
	}

	//--------------------------------------------------
	// 建物アタッチャーからの検索

	//[Server] 建物IDで情報取得
	public TownBalloon SearchTownBalloonFromAttach(uint _key)
	{
		// A balloon whose file entry gave no key keeps the default 0, so a zero key is refused
		// rather than matching such balloons.
		if(_key == 0u)
		{
			return null;
		}
		// Linear scan in file order; the first balloon with that key wins.
		foreach(TownBalloon info in m_town_balloon_table)
		{
			if(info.key == _key)
			{
				return info;
			}
		}
		return null;
	}

	//[Server] 地点IDで情報取得
	public FieldBalloon SearchFieldBalloonFromAttach(string _point)
	{
		// A field balloon's key is compared with the CRC32 of the point name, so the name is
		// hashed first; a zero hash is refused like a zero building key.
		uint point_id = CRC.CRC32(_point);
		if(point_id == 0u)
		{
			return null;
		}
		foreach(FieldBalloon dat in m_field_balloon_table)
		{
			if(dat.key == point_id)
			{
				return dat;
			}
		}
		return null;
	}

	//[Server] ダンジョンIDとランクで情報取得
	public DungeonBalloon SearchDungeonBalloonFromAttach(uint _dungeon, uint _rank)
	{
		// Both the dungeon id in key and the rank in key_sub must match; rank 0 is accepted, only
		// a zero dungeon id is refused.
		if(_dungeon == 0u)
		{
			return null;
		}
		foreach(DungeonBalloon data in m_dungeon_balloon_table)
		{
			if(data.key == _dungeon && data.key_sub == _rank)
			{
				return data;
			}
		}
		return null;
	}

	//--------------------------------------------------
	public class IconBase
	{
		/// <summary>
		/// Condition bytes from GDSExpression.Decode; null makes the icon unconditional.
		/// </summary>
		public byte[] cond = null;
		public string icon_name = string.Empty;
	}
	public class TownIcon : IconBase
	{
	}
	public class FieldIcon : IconBase
	{
	}
	public class DungeonIcon : IconBase
	{
	}
	public class BalloonBase
	{
		/// <summary>
		/// Order gives priority in GetBestIcon. At build time this is a subtype array such as
		/// TownIcon[], and slots no icon tag reached stay null.
		/// </summary>
		public IconBase[] icon_list = null;

		/// <summary>
		/// id and key are held only in these Crypt.cuint wrappers and are read and written through
		/// their Value.
		/// </summary>
		private Crypt.cuint	c_id = new Crypt.cuint(0u);
		private Crypt.cuint c_key = new Crypt.cuint(0u);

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

		public uint key
		{
			set
			{
				c_key.Value = value;
			}

			get
			{
				return c_key.Value;
			}
		}

		public LOCATION location
		{
			get
			{
				return GetBalloonLocation(id);
			}
		}

		/// <summary>
		/// Returns the first non-null icon whose cond is null or evaluates true, so list order
		/// decides priority; null when the list is missing or no condition passes.
		/// </summary>
		public IconBase GetBestIcon()
		{
			if(icon_list != null)
			{
				foreach(var icon in icon_list)
				{
					if(icon == null)
					{
						continue;
					}

					if(icon.cond == null)
					{
						return icon;
					}

					// An icon counts only when Calc succeeds and its first result is true; a
					// failed evaluation moves on to the next icon.
					if(GameDataCommon.Expression.Calc(icon.cond) && GameDataCommon.Expression.GetResult(0))
					{
						return icon;
					}
				}
			}

			return null;
		}
	}
	public class TownBalloon : BalloonBase
	{
		/// <summary>
		/// Hides rather than overrides the base method, so it runs only through a TownBalloon-typed
		/// reference; the as cast gives null if the chosen icon is not a TownIcon.
		/// </summary>
		public new TownIcon GetBestIcon()
		{
			return base.GetBestIcon() as TownIcon;
		}
	}
	public class FieldBalloon : BalloonBase
	{
		public new FieldIcon GetBestIcon()
		{
			return base.GetBestIcon() as FieldIcon;
		}
	}
	public class DungeonBalloon : BalloonBase
	{
		/// <summary>
		/// Dungeon rank, read from the third argument of a dungeon balloon tag and matched by
		/// SearchDungeonBalloonFromAttach.
		/// </summary>
		private Crypt.cuint c_key_sub = new Crypt.cuint(0u);

		public uint key_sub
		{
			set
			{
				c_key_sub.Value = value;
			}

			get
			{
				return c_key_sub.Value;
			}
		}

		public new DungeonIcon GetBestIcon()
		{
			return base.GetBestIcon() as DungeonIcon;
		}
	}

	public TownBalloon[] TownBalloonList
	{
		// Returns the collection's own array in file order; trailing slots stay null if fewer
		// balloons than the declared count were read.
		get { return m_town_balloon_table.Array; }
	}
	public FieldBalloon[] FieldBalloonList
	{
		get { return m_field_balloon_table.Array; }
	}
	public DungeonBalloon[] DungeonBalloonList
	{
		get { return m_dungeon_balloon_table.Array; }
	}

	//--------------------------------------------------
	public override void Clear()
	{
		// Leaves the build temporaries alone; Build resets them after parsing.
		m_town_balloon_table.Clear();
		m_field_balloon_table.Clear();
		m_dungeon_balloon_table.Clear();
	}

	//--------------------------------------------------
	public override void Build(byte[] _asset_bytes)
	{
		// Clearing first keeps a rebuild from adding ids already in the tables, which
		// Hashtable.Add would reject with an exception.
		Clear();

		// Runs the tag callbacks below in asset order with this instance as _param.
		ScriptInterpreter.Parse(_asset_bytes, this, sm_tag);

		ClearBuildTemp();
	}

	private void ClearBuildTemp()
	{
		m_TempLastBalloon = null;
		m_TempLastBalloonIndex = 0;
	}

	//--------------------------------------------------
	// BALLOON_BASE_*はコールバック コリア版のXML作成ツールが親クラスのタグで作成するため、直接渡した部分と親に当たる部分に分けています
	
	private static ScriptInterpreter.Result BALLOON_BASE_INFO(object _param, ScriptArg[] _args, BalloonBase _balloon, ref int _idx)
	{
		// Reads id then key from _idx onward and advances it, so the caller can keep reading
		// further arguments; a missing argument leaves the field at 0.
		if(_idx < _args.Length)
		{
			_balloon.id = _args[_idx++].UIntValue;
		}

		if(_idx < _args.Length)
		{
			_balloon.key = _args[_idx++].UIntValue;
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Same pattern for icons: name first, then the condition string decoded into bytes.
	/// </summary>
	private static ScriptInterpreter.Result BALLOON_ICON_BASE_INFO(object _param, ScriptArg[] _args, IconBase _icon, ref int _idx)
	{
		if(_idx < _args.Length)
		{
			_icon.icon_name = _args[_idx++].StringValue;
		}

		if(_idx < _args.Length)
		{
			_icon.cond = GDSExpression.Decode(_args[_idx++].StringValue);
		}

		return ScriptInterpreter.Result.Success;
	}

	/// <summary>
	/// Indentation shows nesting: a list start, then for each balloon its info tag, its icon-list
	/// start and its icons.
	/// </summary>
	private static readonly ScriptInterpreter.Tag[] sm_tag = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(TOWN_BALLOON_INFO_LIST_BEG),

		new ScriptInterpreter.Tag(TOWN_BALLOON_INFO),

			new ScriptInterpreter.Tag(TOWN_BALLOON_INFO_ICON_LIST_BEG),

				new ScriptInterpreter.Tag(TOWN_BALLOON_INFO_ICON),

		new ScriptInterpreter.Tag(FIELD_BALLOON_INFO_LIST_BEG),

		new ScriptInterpreter.Tag(FIELD_BALLOON_INFO),

			new ScriptInterpreter.Tag(FIELD_BALLOON_INFO_ICON_LIST_BEG),

				new ScriptInterpreter.Tag(FIELD_BALLOON_INFO_ICON),

		new ScriptInterpreter.Tag(DUNGEON_BALLOON_INFO_LIST_BEG),

		new ScriptInterpreter.Tag(DUNGEON_BALLOON_INFO),

			new ScriptInterpreter.Tag(DUNGEON_BALLOON_INFO_ICON_LIST_BEG),

				new ScriptInterpreter.Tag(DUNGEON_BALLOON_INFO_ICON),
	};

	//--------------------------------------------------
	//①街
	
	private static ScriptInterpreter.Result TOWN_BALLOON_INFO_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = ((GDSBalloonConfig)_param);

		// Preallocates the array with the declared count, so each following balloon fills the next
		// slot in order.
		_this.m_town_balloon_table.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result TOWN_BALLOON_INFO(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = (GDSBalloonConfig)_param;

		int idx = 0;

		TownBalloon	balloon = new TownBalloon();

		BALLOON_BASE_INFO(_param, _args, balloon, ref idx);

		// Added before its icons are read; the icons go into this same object afterwards, so the
		// table entry sees them.
		_this.m_town_balloon_table.Add((int)balloon.id, balloon);

		//メモリ削減の為。
		//今回のツールではアイコンタグはここまでに連続しているのでこの先まで持っていないで破棄する。
		_this.m_TempLastBalloon = balloon;

		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------
	private static ScriptInterpreter.Result TOWN_BALLOON_INFO_ICON_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = (GDSBalloonConfig)_param;

		if(_this.m_TempLastBalloon == null)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// A TownIcon[] stored in an IconBase[] field, so by array covariance only TownIcon objects
		// can be put into it, which is what TownBalloon.GetBestIcon's cast expects.
		_this.m_TempLastBalloon.icon_list = new TownIcon[_args[0].IntValue];

		_this.m_TempLastBalloonIndex = 0;

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result TOWN_BALLOON_INFO_ICON(object _param, ScriptArg[] _args)
	{
		// Two arguments are required, name and condition, so every icon gets both.
		if(_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = (GDSBalloonConfig)_param;
		// Fails when no balloon came before, its icon list was never started, or more icons arrive
		// than declared: with a list of 2, the third icon tag sees index 2 >= 2.
		if(_this.m_TempLastBalloon == null || _this.m_TempLastBalloon.icon_list == null || _this.m_TempLastBalloonIndex >= _this.m_TempLastBalloon.icon_list.Length)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int idx = 0;

		TownIcon icon = new TownIcon();

		BALLOON_ICON_BASE_INFO(_param, _args, icon, ref idx);

		_this.m_TempLastBalloon.icon_list[_this.m_TempLastBalloonIndex++] = icon;

		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------
	//②フィールド
	
	private static ScriptInterpreter.Result FIELD_BALLOON_INFO_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = ((GDSBalloonConfig)_param);

		_this.m_field_balloon_table.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result FIELD_BALLOON_INFO(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = (GDSBalloonConfig)_param;

		int idx = 0;

		FieldBalloon balloon = new FieldBalloon();

		BALLOON_BASE_INFO(_param, _args, balloon, ref idx);

		// Same flow as the town tag; the key read here is what SearchFieldBalloonFromAttach
		// compares with a point name's CRC32.
		_this.m_field_balloon_table.Add((int)balloon.id, balloon);

		//メモリ削減の為。
		//今回のツールではアイコンタグはここまでに連続しているのでこの先まで持っていないで破棄する。
		_this.m_TempLastBalloon = balloon;

		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------
	private static ScriptInterpreter.Result FIELD_BALLOON_INFO_ICON_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = (GDSBalloonConfig)_param;

		if(_this.m_TempLastBalloon == null)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// Typed FieldIcon[] so FieldBalloon.GetBestIcon's cast succeeds; the same last-balloon and
		// index rules as the town icon list apply.
		_this.m_TempLastBalloon.icon_list = new FieldIcon[_args[0].IntValue];

		_this.m_TempLastBalloonIndex = 0;

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result FIELD_BALLOON_INFO_ICON(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = (GDSBalloonConfig)_param;
		if(_this.m_TempLastBalloon == null || _this.m_TempLastBalloon.icon_list == null || _this.m_TempLastBalloonIndex >= _this.m_TempLastBalloon.icon_list.Length)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int idx = 0;

		FieldIcon icon = new FieldIcon();

		BALLOON_ICON_BASE_INFO(_param, _args, icon, ref idx);

		_this.m_TempLastBalloon.icon_list[_this.m_TempLastBalloonIndex++] = icon;

		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------
	//③ダンジョン
	
	private static ScriptInterpreter.Result DUNGEON_BALLOON_INFO_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = ((GDSBalloonConfig)_param);

		_this.m_dungeon_balloon_table.Setup(_args[0].IntValue);

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result DUNGEON_BALLOON_INFO(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = (GDSBalloonConfig)_param;

		int idx = 0;

		DungeonBalloon balloon = new DungeonBalloon();

		BALLOON_BASE_INFO(_param, _args, balloon, ref idx);

		// サブキー
		if(idx < _args.Length)
		{
			// Third argument, taken from where BALLOON_BASE_INFO left idx, after id and key.
			balloon.key_sub = _args[idx++].UIntValue;
		}

		_this.m_dungeon_balloon_table.Add((int)balloon.id, balloon);

		//メモリ削減の為。
		//今回のツールではアイコンタグはここまでに連続しているのでこの先まで持っていないで破棄する。
		_this.m_TempLastBalloon = balloon;

		return ScriptInterpreter.Result.Success;
	}

	//--------------------------------------------------
	private static ScriptInterpreter.Result DUNGEON_BALLOON_INFO_ICON_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = (GDSBalloonConfig)_param;

		if(_this.m_TempLastBalloon == null)
		{
			return ScriptInterpreter.Result.Failure;
		}

		// DungeonIcon[] matches the cast in DungeonBalloon.GetBestIcon.
		_this.m_TempLastBalloon.icon_list = new DungeonIcon[_args[0].IntValue];

		_this.m_TempLastBalloonIndex = 0;

		return ScriptInterpreter.Result.Success;
	}

	private static ScriptInterpreter.Result DUNGEON_BALLOON_INFO_ICON(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 2)
		{
			return ScriptInterpreter.Result.Failure;
		}

		GDSBalloonConfig _this = (GDSBalloonConfig)_param;
		// Same three guards as the town icon tag: a balloon, a started list and a free slot.
		if(_this.m_TempLastBalloon == null || _this.m_TempLastBalloon.icon_list == null || _this.m_TempLastBalloonIndex >= _this.m_TempLastBalloon.icon_list.Length)
		{
			return ScriptInterpreter.Result.Failure;
		}

		int idx = 0;

		DungeonIcon icon = new DungeonIcon();

		BALLOON_ICON_BASE_INFO(_param, _args, icon, ref idx);

		_this.m_TempLastBalloon.icon_list[_this.m_TempLastBalloonIndex++] = icon;

		return ScriptInterpreter.Result.Success;
	}
}
