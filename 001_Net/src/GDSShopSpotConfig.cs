/*
 * Loads shop-spot entries into a collection keyed by id, one entry per SHOP_SPOT_INFO record.
 * Build clears the collection and then parses the asset, and SearchInfo looks an entry up by the
 * same int-cast id used when adding.
 */
using System;

public class GDSShopSpotConfig : GDSBase {
	/// <summary>
	/// Sets both the length of each entry's tab_type array and the number of tab arguments read per
	/// record.
	/// </summary>
	public const int	SHOP_SPOT_TAB_MAX = 5;

	// 設定情報
	public class Info {
		private Crypt.cuint		c_id				= new Crypt.cuint(0);
		private Crypt.cuint		c_chara_id			= new Crypt.cuint(0);
		private Crypt.cuint		c_item_id			= new Crypt.cuint(0);
		private Crypt.cstring	c_talk_text_id		= new Crypt.cstring(string.Empty);
		private	Crypt.cstring	c_btn_text_id		= new Crypt.cstring(string.Empty);
		private Crypt.cstring	c_title_file_name	= new Crypt.cstring(string.Empty);
		private Crypt.cuint		c_title_scale_x		= new Crypt.cuint(0);
		private Crypt.cuint		c_title_scale_y		= new Crypt.cuint(0);
		// タブ種類情報
		private Crypt.cArray< Crypt.cuint, uint >	c_tab_type = new Crypt.cArray<Crypt.cuint, uint>( SHOP_SPOT_TAB_MAX );

		public uint id { get{ return this.c_id.Value; } set{ this.c_id.Value = value; } }
		public string talk_text_id { get{ return this.c_talk_text_id.Value; } set{ this.c_talk_text_id.Value = value; } }
		public string btn_text_id { get{ return this.c_btn_text_id.Value; } set{ this.c_btn_text_id.Value = value; } }
		public uint chara_id { get{ return this.c_chara_id.Value; } set{ this.c_chara_id.Value = value; } }
		public uint item_id { get{ return this.c_item_id.Value; } set{ this.c_item_id.Value = value; } }
		public string title_file_name { get{ return this.c_title_file_name.Value; } set{ this.c_title_file_name.Value = value; } }
		public uint title_scale_x { get{ return this.c_title_scale_x.Value; } set{ this.c_title_scale_x.Value = value; } }
		public uint title_scale_y { get{ return this.c_title_scale_y.Value; } set{ this.c_title_scale_y.Value = value; } }
		public Crypt.cArray< Crypt.cuint, uint >	tab_type { get{ return this.c_tab_type; } }

		/// <summary>
		/// The same key is used when the handler adds an entry and when SearchInfo looks one up, so
		/// the two casts must stay identical.
		/// </summary>
		public int key { get{ return (int)this.id; } }
	}
	// エントリ配列
	private	Collection<Info>	m_DataList = new Collection<Info>();
	public Info[]	DataList{	get{ return this.m_DataList.Array; } }

	// データをパースして構築
	public override void Build(byte[] _asset_bytes){
		Clear();
		ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
	}
	// 全てのデータをクリア
	public override void Clear(){
		this.m_DataList.Clear();
	}

	//-----------------------------------------------.
	// コマンド.
	//-----------------------------------------------.
	private static ScriptInterpreter.Result SHOP_SPOT_INFO(object _param, ScriptArg[] _args){
		// Thirteen arguments are required: eight fixed fields followed by SHOP_SPOT_TAB_MAX (5)
		// tab types.
		if(_args.Length < 13){ return ScriptInterpreter.Result.Failure; }
		// Running argument index; the field reads below must match the order of values in each
		// record.
		int work_index = 0;
		Info info;

		// 設定.
		info = new Info();
		info.id					= (uint)_args[work_index++].IntValue;
		info.chara_id			= (uint)_args[work_index++].IntValue;
		info.item_id			= (uint)_args[work_index++].IntValue;
		info.talk_text_id		= _args[work_index++].StringValue;
		info.btn_text_id		= _args[work_index++].StringValue;
		info.title_file_name	= _args[work_index++].StringValue;
		info.title_scale_x		= (uint)_args[work_index++].IntValue;
		info.title_scale_y		= (uint)_args[work_index++].IntValue;
		// Reads arguments 8 through 12 into tab slots 0 through 4.
		for( int i = 0; i < SHOP_SPOT_TAB_MAX; i++)
		{
			info.tab_type[i]	= (uint)_args[ work_index++ ].IntValue;
		}

		var self = (GDSShopSpotConfig)_param;
		// The entry is added under its id; the Clear in Build empties the collection beforehand,
		// so entries from an earlier build do not remain.
		self.m_DataList.Add( info.key, info );

		return ScriptInterpreter.Result.Success;
	}

	//============================================================================.
	// ユーティリティ.
	//============================================================================.
	/** 情報検索. */
	public Info SearchInfo( uint _id )
	{
		// Casts the uint id to int so it matches the key used by the handler when adding.
		return this.m_DataList.Search( (int)_id );
	}

	//-----------------------------------------------.
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag(SHOP_SPOT_INFO),
	};
}
