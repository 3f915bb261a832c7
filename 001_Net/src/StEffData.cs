/*
 * Loads status-effect tables from a tagged script asset and keys every entry by a single bit, 1
 * shifted left by the effect id, so that ids can be combined into ulong masks.
 * ScriptInterpreter.Parse calls the static handlers in script order. Each top-level data tag
 * creates a record and keeps it in a temporary field, and the nested tags after it fill in that
 * same record. There are two tables: effect parameters with icon info, and check records holding
 * clear and disable masks. CheckDisableFlag and GetClearFlag read the second table using a bit key
 * and a mask of the effects now active.
 */
using UnityEngine;

/// <summary>
/// StatusEffectのサンプルパラメーター
/// </summary>
public class GDSStEffData : GDSBase {

    #region 列挙体
    public enum IconBGColor
    {
        /// <summary>
        /// Green is value 0, so it is the color of a default IconInfo.
        /// </summary>
        Green, //!< いいかんじに強化
        Red, //!< なんかよわくなっちゃった
    }
    #endregion

    #region クラス
    /// <summary>
    /// StatusEffectのパラメータ構造クラス
    /// </summary>
    public class StEffData
    {
        public int id;
        public float limit_time;  //!< 持続時間
        /// <summary>
        /// Holds the arguments after the first two. It stays null when only two are given.
        /// </summary>
        public float[] param;
        public IconInfo icon_info; //!< バフデバフアイコンに乗るテキスト
    }

    /// <summary>
    /// StatusEffect状態差異クラス
    /// </summary>
    public class SteffCheckFlg
    {
        /// <summary>
        /// このバフデバフがあったらこの効果は実行しない
        /// </summary>
        public ulong DisableFlg;

        /// <summary>
        /// このバフデバフがあったら消す
        /// </summary>
        public ulong ClearFlg;
    }

    public struct IconInfo
    {
        /// <summary>
        /// バフデバフアイコンに乗るテキスト
        /// </summary>
        public string icon_name;

        /// <summary>
        /// バフデバフアイコンの背景色
        /// </summary>
        public IconBGColor icon_bg_color;

        /// <summary>
        /// バフデバフ詳細リストに表示するテキスト
        /// </summary>
        public string[] icon_big_name;
    }
    #endregion

    #region 変数
    /// <summary>
    /// The most recent record read. ST_EFF_PARAM_DATA_ICON_INFO writes into it.
    /// </summary>
    private StEffData m_tmpLastSteffData;

    /// <summary>
    /// 状態チェック構造体（一時格納場所）
    /// </summary>
    private SteffCheckFlg m_tmpLastCheckFlg;

    /// <summary>
    /// バフデバフ効果のリスト（一つのデータの中にバフとデバフのデータが複数入っている）
    /// </summary>
    private Collection<StEffData, ulong> m_dataList = new Collection<StEffData, ulong>();

    /// <summary>
    /// バフデバフの状態チェックのリスト（一つのデータの中にバフとデバフのデータが複数入っている）
    /// </summary>
    private  Collection<SteffCheckFlg, ulong> m_steffChcekDataList = new Collection<SteffCheckFlg, ulong>();

    /// <summary>
    /// BuffEffectパラメータ配列を囲っているタグ
    /// </summary>
    private static readonly ScriptInterpreter.Tag[] s_tag =
    {
		//start
		new ScriptInterpreter.Tag(ST_EFF_PARAM_DATA_LIST_BEG),
		new ScriptInterpreter.Tag(ST_EFF_PARAM_DATA),
			new ScriptInterpreter.Tag(ST_EFF_PARAM_DATA_ICON_INFO),
		new ScriptInterpreter.Tag(ST_EFF_DIS_AND_CLEAR_DATA),
			new ScriptInterpreter.Tag(ST_EFF_DIS_AND_CLEAR_DATA_CLEAR),
			new ScriptInterpreter.Tag(ST_EFF_DIS_AND_CLEAR_DATA_DISABLE),
    };

    public Collection<StEffData, ulong> DataList
    {
        get { return m_dataList; }
    }
    #endregion

    /// <summary>
    /// バフデバフ効果を検索
    /// </summary>
    /// <param name="_id"></param>
    /// <returns></returns>
    public StEffData SearchStEffData(ulong _id)
    {
        // The key is the bit, not the raw id. To find id 3, pass 1 << 3, which is 8.
        return m_dataList.Search(_id);
    }

    /// <summary>
    /// 状態チェックのデータを何も覚えないで探す。
    /// 基本はClearFlgやDisableFlgにアクセスできればいいので。
    /// </summary>
    /// <param name="_id"></param>
    /// <returns></returns>
    public SteffCheckFlg SearchStEffCheckFlg(ulong _id)
    {
       return m_steffChcekDataList.Search(_id);
    }

    /// <summary>
    /// バフデバフアイコンの情報を検索
    /// </summary>
    /// <param name="_id"></param>
    /// <returns></returns>
    public IconInfo SearchSteffIconData(ulong _id)
    {
        // A default IconInfo comes back when the key is missing, with null strings and the Green
        // color.
        StEffData steff_data = this.SearchStEffData(_id);
        if (steff_data == null)
        {
            return new IconInfo();
        }
        return steff_data.icon_info;
    }


    /// <summary>
    /// バフが現在かかっているかどうかのチェック
    /// </summary>
    /// <param name="_id"></param>
    /// <param name="_now_steff"></param>
    /// <returns></returns>
    public bool CheckDisableFlag(ulong _id, ulong _now_steff)
    {
        // A missing check record means nothing disables the effect.
        SteffCheckFlg steff_data = SearchStEffCheckFlg(_id);
        if (steff_data == null)
        {
            return false;
        }
        // True when any disable bit is in the active mask. For example, DisableFlg 0b1010 and
        // _now_steff 0b0010 give true.
        return((steff_data.DisableFlg & _now_steff) != 0);
    }

    /// <summary>
    /// 状態クリアフラグを取得
    /// </summary>
    /// <param name="_id"></param>
    /// <returns></returns>
    public ulong GetClearFlag(ulong _id)
    {
        SteffCheckFlg steff_data = SearchStEffCheckFlg(_id);
        if (steff_data == null)
        {
            return 0;
        }
        // Returns 0 when the record is missing, so no effects are cleared.
        return (steff_data.ClearFlg);
    }


    /// <summary>
    /// データビルド
    /// </summary>
    /// <param name="_asset_bytes"></param>
    public override void Build(byte[] _asset_bytes)
    {
        // Only the effect list is cleared here. Its Setup is called from the LIST_BEG tag during
        // the parse, not afterwards.
        m_dataList.Clear();

        ScriptInterpreter.Parse(_asset_bytes, this, s_tag);
    }

    /// <summary>
    /// データクリア
    /// </summary>
    public override void Clear()
    {
        m_dataList.Clear();
    }


    /// <summary>
    /// BuffEffectパラメータ配列の始まりを知らせるタグの読み込み
    /// </summary>
    /// <param name="_param"></param>
    /// <param name="_args"></param>
    /// <returns></returns>
    private static ScriptInterpreter.Result ST_EFF_PARAM_DATA_LIST_BEG(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1)
        {
            return ScriptInterpreter.Result.Failure;
        }

        GDSStEffData database = (GDSStEffData)_param;
        // Passes the tag's first integer to Setup before any entries are added.
        database.m_dataList.Setup(_args[0].IntValue);

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// バフデバフ効果の読み込みだお
    /// </summary>
    /// <param name="_param"></param>
    /// <param name="_args"></param>
    /// <returns></returns>
    private static ScriptInterpreter.Result ST_EFF_PARAM_DATA(object _param, ScriptArg[] _args)
    {
        if (_args.Length < 2)
        {
            return ScriptInterpreter.Result.Failure;
        }

        StEffData data = new StEffData();

        data.id = _args[0].IntValue;

        // A negative id marks an unused kind. It succeeds without adding an entry and makes the
        // unlisted data the target for icon info.
        if (data.id < 0)
        {//付けない種別だった
            ((GDSStEffData)_param).m_tmpLastSteffData = data;
            return ScriptInterpreter.Result.Success;
        }

        // Parameters start at the third argument. For example, five arguments give three values.
        data.limit_time = _args[1].FloatValue;
        if (_args.Length > 2)
        {
            int length = _args.Length - 2;
            data.param = new float[length];
            for (int i = 0; i < length; i++)
            {
                data.param[i] = _args[i + 2].FloatValue;
            }
        }

        // Filled with defaults so entries without an ICON_INFO tag still have icon info.
        data.icon_info = new IconInfo();

        // For example, id 3 gives key 8. C# uses only the low 6 bits of the shift count for a
        // ulong, so id 64 gives key 1.
        ulong tbl_id = (ulong)1 << data.id;
        GDSStEffData database = (GDSStEffData)_param;
        database.m_dataList.Add(tbl_id, data);
        database.m_tmpLastSteffData = data;

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// バフデバフのアイコンに表示する情報保存
    /// </summary>
    /// <param name="_param"></param>
    /// <param name="_args"></param>
    /// <returns></returns>
    private static ScriptInterpreter.Result ST_EFF_PARAM_DATA_ICON_INFO(object _param, ScriptArg[] _args)
    {
        // The name and color are required. Any further arguments become the detail-list names.
        if (_args.Length < 2)
        {
            return ScriptInterpreter.Result.Failure;
        }

        GDSStEffData database = (GDSStEffData)_param;
        StEffData data = database.m_tmpLastSteffData;

        if (data == null)
        {
            return ScriptInterpreter.Result.Failure;
        }

        IconInfo info = new IconInfo();

        info.icon_name = _args[0].StringValue;
        // The integer is cast without a range check, so values other than 0 and 1 give unnamed
        // IconBGColor values.
        info.icon_bg_color = (IconBGColor)_args[1].IntValue;

        if (_args.Length > 2)
        {//デバフの種類名リストが定義されていた場合
            int big_length = _args.Length - 2;
            info.icon_big_name = new string[big_length];
            for (int n = 0; n < big_length; n++)
            {
                info.icon_big_name[n] = _args[n + 2].StringValue;
            }
        }

        // Replaces the whole icon info of the last record read.
        data.icon_info = info;

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// 状態クリア・チェック情報保存
    /// </summary>
    /// <param name="_param"></param>
    /// <param name="_args"></param>
    /// <returns></returns>
    private static ScriptInterpreter.Result ST_EFF_DIS_AND_CLEAR_DATA(object _param, ScriptArg[] _args)
    {
        // Starts a check record with both masks at zero, stored under the bit of its first
        // argument.
        SteffCheckFlg data = new SteffCheckFlg();

        ulong id = ((ulong)1 << _args[0].IntValue);

        GDSStEffData database = (GDSStEffData)_param;
        database.m_steffChcekDataList.Add(id, data);
        // The CLEAR and DISABLE tags that follow add bits to this record, so they must come after
        // it.
        database.m_tmpLastCheckFlg = data;

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// クリア設定
    /// </summary>
    /// <param name="_param"></param>
    /// <param name="_args"></param>
    /// <returns></returns>
    private static ScriptInterpreter.Result ST_EFF_DIS_AND_CLEAR_DATA_CLEAR(object _param, ScriptArg[] _args)
    {
        GDSStEffData database = (GDSStEffData)_param;
        SteffCheckFlg data = database.m_tmpLastCheckFlg;

        // Each argument sets one bit. For example, 5 sets 32, and 70 is masked to 6, which sets
        // 64.
        for (int i = 0; i < _args.Length; i++)
        {
            data.ClearFlg |= (((ulong)1) << (_args[i].IntValue & ((1 << 6) - 1)));
        }

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// このバフデバフがあったらスペシャルの発動しない（バフデバフ効果が起動しない）ように。
    /// </summary>
    /// <param name="_param"></param>
    /// <param name="_args"></param>
    /// <returns></returns>
    private static ScriptInterpreter.Result ST_EFF_DIS_AND_CLEAR_DATA_DISABLE(object _param, ScriptArg[] _args)
    {
        GDSStEffData database = (GDSStEffData)_param;
        SteffCheckFlg data = database.m_tmpLastCheckFlg;

        // Adds disable bits with the same 6-bit masking. CheckDisableFlag tests these bits against
        // the active mask.
        for (int i = 0; i < _args.Length; i++)
        {
            data.DisableFlg |= (((ulong)1) << (_args[i].IntValue & ((1 << 6) - 1)));
        }

        return ScriptInterpreter.Result.Success;
    }
}
