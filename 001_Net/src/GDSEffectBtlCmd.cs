/**
 * エフェクトバトルコマンドデータ
 */
public class GDSEffectBtlCmd : GDSBase
{
    /**
     * スケール列挙
     */
    public enum SCALE
    {
        NONE, //!< 何もしない
        PLAYER, //!< プレイヤー基準
        TARGET, //!< ターゲット基準
        MIN, //!< 小さい方

        NUM,
    }

    /**
     * 角度列挙
     */
    public enum ROT
    {
        DEFAULT, //!< デフォルト
        PLAYER, //!< プレイヤー向き
        TARGET, //!< ターゲット向き

        NUM,
    }

    /**
     * 座標列挙
     */
    public enum POS
    {
        DEFAULT, //!< デフォルト
        P_GROUND, //!< プレイヤー足元
        T_GROUND, //!< ターゲット足元
        P_CENTER, //!< プレイヤー中央
        T_CENTER, //!< ターゲット中央
        P_MIN_CENTER, //!< プレイヤー中央（小さい方）
        T_MIN_CENTER, //!< ターゲット中央（小さい方）
        
        NUM,
    }

    /**
     * オフセット列挙
     */
    public enum OFFSET
    {
        NONE, //!< オフセットなし
        WIDTH, //!< キャラクターの幅を考慮
        WAIST, //!< キャラクターの腰の位置を考慮
        
        NUM,
    }

    /**
     * エフェクト情報
     */
    public class Effect
    {
        /// <summary>
        /// May contain '#' placeholders, which GetEffectName replaces.
        /// </summary>
        public string effectName; //!< エフェクトの名前
        public SCALE scale; //!< エフェクトの基準スケール
        public ROT rot; //!< エフェクトの基準角度
        public POS pos; //!< エフェクトの基準座標
        public OFFSET offset; //!< エフェクトの位置のオフセット
        public bool attach; //!< エフェクトの対象にアタッチするか
        public bool all; //!< エフェクトを全員が再生するか
        public float startTime; //!< エフェクトの再生開始時間

        /**
         * エフェクト名を取得
         */
        public string GetEffectName(GameDataCommon.ELEMENT _element)
        {
            // Each '#' becomes the character '0' plus the element's integer value. For example,
            // element 3 turns "a#b" into "a3b".
            return effectName.Replace('#', (char)('0' + (int)_element));
        }

        /**
         * コピー処理
         */
        public void Copy(Effect _eff)
        {
            // Copies from this instance into _eff, so the argument is the destination.
            _eff.effectName = effectName;
            _eff.scale = scale;
            _eff.rot = rot;
            _eff.offset = offset;
            _eff.attach = attach;
            _eff.all = all;
            _eff.startTime = startTime;
        }

        /// <summary>
        /// True for the player-side positions. DEFAULT counts as player-side only when _isHit is
        /// false.
        /// </summary>
        public bool IsPlayerPos(bool _isHit)
        {
            return (pos == POS.P_CENTER || pos == POS.P_GROUND || pos == POS.P_MIN_CENTER
                || (!_isHit && pos == POS.DEFAULT));
        }
    }

    /// <summary>
    /// One record per EFFECT_BTL_CMD_DATA tag. The four Effect slots stay null unless their tags
    /// follow it.
    /// </summary>
    public class Data
    {
        /**
         * データ
         */
        public uint id; //!< ID
        public uint steffId; //!< StEffテーブル上書き用のID
        public Effect start; //!< 開始
        public Effect invoke; //!< 発動
        public Effect hit; //!< 命中
        public Effect bullet; //!< 射出

        public bool hasHit; //!< 命中演出があるか
        public bool withNormalHitEffect; //!< 通常命中演出を再生

    }

    /**
     * 通常命中エフェクトを取得
     */
    public static Effect GetNormalHit(Data _data, Effect _baseHit)
    {
        // Builds a new effect from _baseHit and leaves _baseHit unchanged. Placement then comes
        // from the first of hit, bullet or invoke that is present.
        Effect seffect = new Effect();
        _baseHit.Copy(seffect);

        if (_data.hit != null)
        {
            seffect.scale = _data.hit.scale;
            seffect.rot = _data.hit.rot;
            seffect.pos = _data.hit.pos;
            seffect.offset = _data.hit.offset;
        }
        else if (_data.bullet != null)
        {
            // For a bullet, only the scale is taken, and the position is forced to the target's
            // center.
            seffect.scale = _data.bullet.scale;
            seffect.pos = POS.T_CENTER;
        }
        else if (_data.invoke != null)
        {
            // Invoke placement is used only when it is target-side. Otherwise the values copied
            // from the base hit stay.
            if (_data.invoke.pos == POS.T_CENTER
                || _data.invoke.pos == POS.T_GROUND
                || _data.invoke.pos == POS.T_MIN_CENTER)
            {
                seffect.scale = _data.invoke.scale;
                seffect.pos = _data.invoke.pos;
            }
        }

        return seffect;
    }

    /**
     * バトルコマンド検索
     */
    public Data SearchBtlCmd(uint _id)
    {
        // An entry whose id was 0 is stored under its steffId, so it is found by passing that
        // steffId here.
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
        Clear();

        ScriptInterpreter.Parse(_asset_bytes, this, s_tag);

        // Setup runs after every handler has added its entries.
        m_dataList.Setup();
    }
    private static readonly ScriptInterpreter.Tag[] s_tag =
    {
        new ScriptInterpreter.Tag("EFFECT_BTL_CMD_DATA_LIST_BEG", NO_DATA),
        new ScriptInterpreter.Tag("EFFECT_BTL_CMD_DATA", EFFECT_BTL_CMD_DATA),
        new ScriptInterpreter.Tag("EFFECT_BTL_CMD_DATA_START", EFFECT_BTL_CMD_DATA_START),
        new ScriptInterpreter.Tag("EFFECT_BTL_CMD_DATA_INVOKE", EFFECT_BTL_CMD_DATA_INVOKE),
        new ScriptInterpreter.Tag("EFFECT_BTL_CMD_DATA_BULLET", EFFECT_BTL_CMD_DATA_BULLET),
        new ScriptInterpreter.Tag("EFFECT_BTL_CMD_DATA_HIT", EFFECT_BTL_CMD_DATA_HIT),
    };

    //何も無い場合（生成しないとnullが返る為）
    private static ScriptInterpreter.Result NO_DATA(object _param, ScriptArg[] _args)
    {
        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// Needs four arguments: id, steffId, hasHit flag and normal-hit flag. Any nonzero flag value
    /// counts as true.
    /// </summary>
    private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 4)
        {
            return ScriptInterpreter.Result.Failure;
        }

        Data data = new Data();

        data.id = (uint)_args[0].IntValue;
        data.steffId = (uint)_args[1].IntValue;
        data.hasHit = _args[2].IntValue == 0 ? false : true;
        data.withNormalHitEffect = _args[3].IntValue != 0 ? true : false;

        // データリストに追加
        GDSEffectBtlCmd database = (GDSEffectBtlCmd)_param;

        // The key is id, or steffId when id is 0. For example, id 0 with steffId 12 gives key 12,
        // and both being 0 fails.
        int index = (int)data.id;
        if (index == 0)
        {
            index = (int)data.steffId;
        }

        if (index == 0)
        {
            return ScriptInterpreter.Result.Failure;
        }

        database.m_dataList.Add(index, data);

        // The START, INVOKE, BULLET and HIT tags that follow attach their effects to m_lastData.
        database.m_lastData = data;

        return ScriptInterpreter.Result.Success;
    }
    /// <summary>
    /// Shared parser for the four effect tags. Only the name is required. The other fields are read
    /// in a fixed order and stop at the last argument given, so omitted ones keep defaults. For
    /// example, two arguments set only the name and scale, and rot stays DEFAULT.
    /// </summary>
    private static Effect EFFECT_BTL_CMD_DATA_EFFECT(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1)
        {
            return null;
        }
        var eff = new GDSEffectBtlCmd.Effect();
        int cur = 0;
        eff.effectName = _args[cur++].StringValue;
        if (_args.Length > cur) eff.scale = (GDSEffectBtlCmd.SCALE)_args[cur++].IntValue;
        if (_args.Length > cur) eff.rot = (GDSEffectBtlCmd.ROT)_args[cur++].IntValue;
        if (_args.Length > cur) eff.pos = (GDSEffectBtlCmd.POS)_args[cur++].IntValue;
        if (_args.Length > cur) eff.offset = (GDSEffectBtlCmd.OFFSET)_args[cur++].IntValue;
        if (_args.Length > cur) eff.attach = (_args[cur++].IntValue == 0) ? false : true;
        if (_args.Length > cur) eff.all = (_args[cur++].IntValue == 0) ? false : true;
        // The value is divided by 30. For example, 45 becomes 1.5.
        if (_args.Length > cur) eff.startTime = _args[cur++].FloatValue / 30f;
        return eff;
    }
    private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA_START(object _param, ScriptArg[] _args)
    {
        Effect eff = EFFECT_BTL_CMD_DATA_EFFECT(_param, _args);
        if (eff == null)
        {
            return ScriptInterpreter.Result.Failure;
        }

        var database = (GDSEffectBtlCmd)_param;

        // Fails when no EFFECT_BTL_CMD_DATA tag has come before it.
        if (database.m_lastData == null)
        {
            return ScriptInterpreter.Result.Failure;
        }

        // Start effects always get all set to true, whatever the script gave.
        eff.all = true;
        database.m_lastData.start = eff;

        return ScriptInterpreter.Result.Success;
    }
    private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA_INVOKE(object _param, ScriptArg[] _args)
    {
        Effect eff = EFFECT_BTL_CMD_DATA_EFFECT(_param, _args);
        if (eff == null)
        {
            return ScriptInterpreter.Result.Failure;
        }

        var database = (GDSEffectBtlCmd)_param;
        if (database.m_lastData == null)
        {
            return ScriptInterpreter.Result.Failure;
        }
        database.m_lastData.invoke = eff;

        return ScriptInterpreter.Result.Success;
    }
    private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA_BULLET(object _param, ScriptArg[] _args)
    {
        Effect eff = EFFECT_BTL_CMD_DATA_EFFECT(_param, _args);
        if (eff == null)
        {
            return ScriptInterpreter.Result.Failure;
        }

        var database = (GDSEffectBtlCmd)_param;

        if (database.m_lastData == null)
        {
            return ScriptInterpreter.Result.Failure;
        }

        // The bullet's position and offset are forced to these values, replacing any from the
        // script.
        eff.pos = POS.P_CENTER;
        eff.offset = OFFSET.WIDTH;

        database.m_lastData.bullet = eff;

        return ScriptInterpreter.Result.Success;
    }
    private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA_HIT(object _param, ScriptArg[] _args)
    {
        Effect eff = EFFECT_BTL_CMD_DATA_EFFECT(_param, _args);
        if (eff == null)
        {
            return ScriptInterpreter.Result.Failure;
        }

        var database = (GDSEffectBtlCmd)_param;

        if (database.m_lastData == null)
        {
            return ScriptInterpreter.Result.Failure;
        }

        // A later HIT tag for the same record replaces this effect.
        database.m_lastData.hit = eff;

        return ScriptInterpreter.Result.Success;
    }
}
