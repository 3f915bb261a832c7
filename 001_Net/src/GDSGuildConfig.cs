/*
 * Loads guild entries from a script asset into a collection keyed by guild ID. Build clears the
 * collection and runs ScriptInterpreter.Parse over the tag table. In that table,
 * GUILD_INFO_LIST_BEG passes the declared count to Setup, each GUILD_INFO adds one entry, and
 * GUILD_INFO_LIST_END maps to _DUMMY_FUNC. SearchGuild and GuildList read the result.
 */
using UnityEngine;



using GUILD = GameDataCommon.GUILD;

/// <summary>
/// ゲームデータスクリプト:ギルドコンフィグ
/// </summary>
public class GDSGuildConfig : GDSBase
{
    /// <summary>
    /// ギルド情報
    /// </summary>
    public class GuildInfo
    {
        public ushort   id;
        public string   name_id;
        string name;
        public ushort   parts_no;
        public string bg_file_name;

        public GUILD GetID()
        {
            return (GUILD)id;
        }

        /// <summary>
        /// Whenever name_id is set, the name is looked up again on each call and overwrites the
        /// cached field. With an empty name_id it returns the stored name, which is null on a new
        /// entry.
        /// </summary>
        public string GetName()
        {
            if ( !string.IsNullOrEmpty( name_id ) )
            {
                name = GameDataCommon.SystemText.SearchTextString( name_id );
            }
            return name;
        }
    }

    /// <summary>
    /// ギルド情報取得
    /// </summary>
    public GuildInfo[] GuildList { get { return m_GuildList.Array; } }

    static readonly ScriptInterpreter.Tag[] sm_tag = {
		new ScriptInterpreter.Tag(GUILD_INFO_LIST_BEG),
		new ScriptInterpreter.Tag(GUILD_INFO),
        new ScriptInterpreter.Tag("GUILD_INFO_LIST_END", _DUMMY_FUNC),

	};

    Collection<GuildInfo>		m_GuildList = new Collection<GuildInfo>();
	
    /// <summary>
    /// ギルド情報検索
    /// </summary>
	public GuildInfo SearchGuild( GUILD _id )
	{
		// The enum is cast to int to match the ushort id used as the key in GUILD_INFO.
		return m_GuildList.Search((int)_id);
	}

    /// <summary>
    /// 構築.
    /// </summary>
    public override void Build( byte[] _asset_bytes )
    {
		Clear();

		ScriptInterpreter.Parse( _asset_bytes, this, sm_tag );
    }

    // クリアー
    public override void Clear()
    {
        m_GuildList.Clear();
    }

    /// <summary>
    /// ギルド情報リストの設定開始処理
	/// GUILD_INFO_LIST_BEG( num )
    /// </summary>
    static ScriptInterpreter.Result GUILD_INFO_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if ( _args.Length < 1 )	return ScriptInterpreter.Result.Failure;
        
        GDSGuildConfig _this = _param as GDSGuildConfig;

        int list_num = _args[ 0 ].IntValue;

        _this.m_GuildList.Setup( list_num );

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// ギルド情報の設定.
	/// GUILD_INFO( id, name_id, parts_no, bg_file_name )
    /// </summary>
    static ScriptInterpreter.Result GUILD_INFO(object _param, ScriptArg[] _args)
    {
        // Takes four arguments in fixed order: id, name_id, parts_no and bg_file_name. Any extra
        // arguments are ignored.
        if ( _args.Length < 4 )	return ScriptInterpreter.Result.Failure;
        
        GDSGuildConfig _this = _param as GDSGuildConfig;

        GuildInfo   data = new GuildInfo();
        
        data.id             = (ushort)_args[ 0 ].IntValue;
        data.name_id        = _args[ 1 ].StringValue;
        data.parts_no       = (ushort)_args[ 2 ].IntValue;
        data.bg_file_name   = _args[ 3 ].StringValue;

        _this.m_GuildList.Add( data.id, data );

        return ScriptInterpreter.Result.Success;
    }
}
