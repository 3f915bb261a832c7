/**
 * キャラクターバトルコマンドデータ
 */
public class GDSCharaBtlCmd : GDSBase
{
    /**
     * データ
     */
    public class Data
    {
        public uint id; //!< ID
        public string motNameStart; //!< [モーション名]バトル開始演出に使用するモーション
        public string motNameStart2; //!< [モーション名]バトル開始演出に使用するモーション2
        public string motNameMoveIn; //!< 移動モーション名イン
        /// <summary>
        /// Filled by the ACT tag with one name per argument, in script order.
        /// </summary>
        public string[] motNameAct; //!< 攻撃モーション名
        public string motNameMoveOut; //!< 移動モーション名アウト

        public bool moveInMotRate = false; //!< モーションに合わせた演出を行う
        public bool playCameraAnime = false; //!< カメラアニメを再生する

        /// <summary>
        /// Defaults to true, unlike the move-in flag. Each flag is replaced when its MOVE_IN or
        /// MOVE_OUT tag is read.
        /// </summary>
        public bool moveOutMotRate = true; //!< モーションに合わせた演技を行う

        /// <summary>
        /// CHARA_BTL_CMD_DATA overwrites both -1 defaults, reading them from its second and fourth
        /// arguments.
        /// </summary>
        public float motActInterp = -1; //!< モーションアクションの補間時間
        public float attackRange = -1; //!< 攻撃射程

    }

    /**
     * 各処理タイプ
     */
    public enum TYPE
    {
        NONE,
        DAMAGE,
        BAD_EFFECT,
        GOOD_EFFECT,
        ABNORMAL,
        HEAL,

        NUM,
    }
    
    /**
     * バトルコマンド検索
     */
    public Data SearchBtlCmd(uint _id)
    {
        // Uses the same uint-to-int cast as the Add in CHARA_BTL_CMD_DATA, so a lookup uses the
        // same key the entry was stored under.
        return m_dataList.Search((int)_id);
    }
    
    /**
     * その他
     */
    private Data m_lastData = null;
    private Collection<Data> m_dataList = new Collection<Data>();
    public Collection<Data> DataList
    {
        get { return m_dataList; }
    }

    /**
     * ビルド
     */
    public override void Build(byte[] _asset_bytes)
    {
        // Clear runs before parsing and Setup runs after it, so Setup sees every entry the
        // handlers added.
        Clear();

        ScriptInterpreter.Parse(_asset_bytes, this, s_tag);

        m_dataList.Setup();
    }
    private static readonly ScriptInterpreter.Tag[] s_tag =
    {
        new ScriptInterpreter.Tag("CHARA_BTL_CMD_DATA_LIST_BEG", NO_DATA),
        new ScriptInterpreter.Tag("CHARA_BTL_CMD_DATA", CHARA_BTL_CMD_DATA),
        new ScriptInterpreter.Tag("CHARA_BTL_CMD_DATA_ACT_START", CHARA_BTL_CMD_DATA_ACT_START),
        new ScriptInterpreter.Tag("CHARA_BTL_CMD_DATA_ACT_MOVE_IN", CHARA_BTL_CMD_DATA_ACT_MOVE_IN),
        new ScriptInterpreter.Tag("CHARA_BTL_CMD_DATA_ACT_ACT", CHARA_BTL_CMD_DATA_ACT_ACT),
        new ScriptInterpreter.Tag("CHARA_BTL_CMD_DATA_ACT_MOVE_OUT", CHARA_BTL_CMD_DATA_ACT_MOVE_OUT),
    };
    
    //何も無い場合（生成しないとnullが返る為）
    private static ScriptInterpreter.Result NO_DATA(object _param, ScriptArg[] _args)
    {
        return ScriptInterpreter.Result.Success;
    }
    
    /// <summary>
    /// Reads the arguments in a fixed order: id, interpolation time, camera-anime flag, attack
    /// range. The new record is stored under its id and becomes m_lastData.
    /// </summary>
    private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1)
        {
            return ScriptInterpreter.Result.Failure;
        }

        Data data = new Data();

        data.id = (uint)_args[0].IntValue;

        data.motActInterp = _args[1].FloatValue;

        // Any nonzero integer counts as true. For example, 2 turns the camera animation on.
        data.playCameraAnime = _args[2].IntValue == 0 ? false : true;
        data.attackRange = _args[3].FloatValue;

        // データリストに追加
        GDSCharaBtlCmd database = (GDSCharaBtlCmd)_param;
        database.m_dataList.Add((int)data.id, data);

        // The ACT_* tags that follow change m_lastData, so they must come after their data tag.
        // Otherwise they fill in the wrong record.
        database.m_lastData = data;

        return ScriptInterpreter.Result.Success;
    }
    /// <summary>
    /// The first argument is the start motion. The second is stored only when present, otherwise
    /// motNameStart2 is left untouched.
    /// </summary>
    private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA_ACT_START(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1)
        {
            return ScriptInterpreter.Result.Failure;
        }

        GDSCharaBtlCmd database = (GDSCharaBtlCmd)_param;

        database.m_lastData.motNameStart = _args[0].StringValue;

        if (_args.Length >= 2)
        {
            database.m_lastData.motNameStart2 = _args[1].StringValue;
        }

        return ScriptInterpreter.Result.Success;
    }
    private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA_ACT_MOVE_IN(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1)
        {
            return ScriptInterpreter.Result.Failure;
        }

        GDSCharaBtlCmd database = (GDSCharaBtlCmd)_param;

        database.m_lastData.motNameMoveIn = _args[0].StringValue;

        // A nonzero second argument turns on moveInMotRate.
        database.m_lastData.moveInMotRate = _args[1].IntValue == 0 ? false : true;

        return ScriptInterpreter.Result.Success;
    }
    private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA_ACT_ACT(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1)
        {
            return ScriptInterpreter.Result.Failure;
        }

        GDSCharaBtlCmd database = (GDSCharaBtlCmd)_param;

        // The array is sized to the argument count. For example, three arguments give three names
        // in the same order.
        string[] names = new string[_args.Length];
        for (int index = 0; index < _args.Length; index++)
        {
            names[index] = _args[index].StringValue;
        }
        database.m_lastData.motNameAct = names;

        return ScriptInterpreter.Result.Success;
    }
    private static ScriptInterpreter.Result CHARA_BTL_CMD_DATA_ACT_MOVE_OUT(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1)
        {
            return ScriptInterpreter.Result.Failure;
        }

        GDSCharaBtlCmd database = (GDSCharaBtlCmd)_param;

        database.m_lastData.motNameMoveOut = _args[0].StringValue;

        // A nonzero second argument keeps moveOutMotRate true. Zero turns it off.
        database.m_lastData.moveOutMotRate = _args[1].IntValue == 0 ? false : true;

        return ScriptInterpreter.Result.Success;
    }
}
