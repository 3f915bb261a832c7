/*
 * Keeps a table of named tuning values loaded from a script pack and answers typed reads of them.
 * It converts between int, float and string, and between single values and arrays. Build clears
 * the state and runs ScriptInterpreter over the bytes with two tag handlers: one records a
 * declared parameter count, the other stores each value under the CRC32 of its name and appends
 * repeated names into an array. GetParam hashes the requested name, checks that the type is
 * supported, unwraps the stored Crypt value and hands it to GetCastData, returning the caller's
 * default when the name is absent. Properties on this class read this table by their own getter
 * name; those on the nested OutSideParam make the same call on GameDataCommon.OutSideParam with
 * non-zero fallbacks.
 */
using UnityEngine;

using DataNameDic = System.Collections.Generic.Dictionary<uint, string>;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// 外部パラメータ.
/// </summary>
public class GDSOutSideParam : GDSBase
{
    /// <summary>
    /// Element type of an entry, fixed by the first value seen for a name; it selects which Crypt
    /// wrapper the stored object is cast back to on every read.
    /// </summary>
    private enum ValueType : int
    {
        String = 0,
        Int = 1,
        Float = 2,
    }
    
    /// <summary>
    /// One table entry: while is_array is false, data holds a single Crypt.cint, Crypt.cfloat or
    /// Crypt.cstring matching type; once a second value arrives for the same name it holds a
    /// Crypt.cArray of that element type and is_array is true.
    /// </summary>
    private class Data
    {
        public ValueType type;
        public bool is_array;
        public object data;
    }

    /// <summary>
    /// Typed view whose getters read parameters from GameDataCommon.OutSideParam by their own name
    /// and return the listed fallback when the entry is absent. Build replaces this instance and
    /// Clear sets it to null.
    /// </summary>
    public class OutSideParam
    {
        /// <summary>
        /// GetCurrentMethod inside a getter yields the accessor name with a "get_" prefix, e.g.
        /// "get_delta_stamina_point_field_battle_point"; passing true makes GetParam drop those
        /// four characters, so renaming a property changes which entry it reads.
        /// </summary>
        public int delta_stamina_point_field_battle_point  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 1); } }
        public int delta_stamina_point_field_graboss_point  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 30); } }
        public int delta_stamina_point_dungeon_battle_point  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 2); } }
        public int heal_stamina_point_in_hour  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 10); } }
        public int heal_stamina_point_fairy_coin  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 20); } }
        public int heal_stamina_minitue  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 60); } }
        public int lvup_skillchip_bonus  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 2); } }
        public int random_quest_reward_base_money  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 50); } }
        public int random_quest_lv_range  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 8); } }
        public int battle_defeat_delta_money  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 100); } }
        public int delta_stamina_point_camp_heal  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 20); } }
        public int delta_fairy_coin_heal_stamina_single  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 1); } }
        public int delta_fairy_coin_heal_stamina_all  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 7); } }
        public int equip_skill_status_limit  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 30); } }
        public int letter_box_max  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 20); } }
        public int reset_skill_fairy_coin_num  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 10); } }
        public int bag_extend_fairy_coin_num  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 10); } }
        public int add_member_base_money  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 50); } }
        public int bar_shuffle_disable_second  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 180); } }
        public int bag_extend_num  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 5); } }
        public int bag_extend_max  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 10); } }
        /// <summary>
        /// A missing entry gives a fresh ten-element zero array; a stored single value comes back
        /// as a one-element array, so the length follows the data, not this default.
        /// </summary>
        public int[] pick_faild_percent  { get { return GameDataCommon.OutSideParam.GetParam<int[]>(MethodBase.GetCurrentMethod().Name, true, new int[10]); } }
        public float text_speed_slow  { get { return GameDataCommon.OutSideParam.GetParam<float>(MethodBase.GetCurrentMethod().Name, true, 20.0f); } }
        public int style_change_money  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 200); } }
        /// <summary>
        /// Fallback is three zeros; an entry with a different number of values yields an array of
        /// that length instead.
        /// </summary>
        public float[] not_read_letter_color  { get { return GameDataCommon.OutSideParam.GetParam<float[]>(MethodBase.GetCurrentMethod().Name, true, new float[3]); } }
        /// <summary>
        /// Fallback is a one-element array whose only element is null.
        /// </summary>
        public string[] grand_boss_sound_qsheet  { get { return GameDataCommon.OutSideParam.GetParam<string[]>(MethodBase.GetCurrentMethod().Name, true, new string[1]); } }
        /// <summary>
        /// The fallback {25, 50} is allocated anew on each read that finds no entry.
        /// </summary>
        public int[] equip_skill_dungeon_killer  { get { return GameDataCommon.OutSideParam.GetParam<int[]>(MethodBase.GetCurrentMethod().Name, true, new int[2] {25, 50}); } }
        public int equip_skill_dungeon_killer_level_limit  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 2); } }
        public int equip_skill_monster_killer_rate_limit  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 50); } }
        public int equip_skill_other_rate_limit  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 50); } }
        public int equip_skill_other_max_limit  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 50); } }
        public int equip_skill_attack_fever_max_limit  { get { return GameDataCommon.OutSideParam.GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 20); } }
    }

    // パラメータテーブル.
    private OutSideParam m_out_side_param = new OutSideParam ();
    /// <summary>
    /// Keyed by CRC32 of the parameter name, and the names themselves are not kept, so the store in
    /// OUT_SIDE_PARAM_DATA2 and every read must hash exactly the same string.
    /// </summary>
    private Dictionary< uint, Data >	m_data_table = new Dictionary< uint, Data >();

    /// <summary>
    /// These fall back to 0, or null for arrays, so a missing entry cannot be told apart from a
    /// stored zero.
    /// </summary>
    public int fld_encount_move_min { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_encount_move_max { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_player_base_speed { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_pen_move_pix_per_sec { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_camera_lerp_coef { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_player_speed_rate_turtle { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_player_speed_rate_hourse { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_player_speed_rate_nightmare { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_player_speed_rate_dragon { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_turtle_race_jump_min { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fld_turtle_race_jump_max { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int delta_stamina_point_dungeon_in { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int delta_stamina_point_dungeon_resign_point { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int delta_stamina_point_dungeon_route_in { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int lucky_power_max { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    /// <summary>
    /// The int is cast to uint, so a stored negative wraps, e.g. -1 reads as 4294967295 in an
    /// unchecked context.
    /// </summary>
    public uint revive_priball_num { get { return (uint)GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    /// <summary>
    /// The byte cast keeps only the low eight bits in an unchecked context, e.g. a stored 300 reads
    /// as 44 (300 - 256).
    /// </summary>
    public byte graboss_ticket_use_limit { get { return (byte)GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int fade_time_rate { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    /// <summary>
    /// Null when the entry is absent, so callers must test for null before indexing.
    /// </summary>
    public int[] pick_faild_percent { get { return GetParam<int[]>(MethodBase.GetCurrentMethod().Name, true, null); } }
    public string[] grand_boss_sound_qsheet { get { return GetParam<string[]>(MethodBase.GetCurrentMethod().Name, true, null); } }
    public int dug_lot_fairy_coin_num { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int dug_lot_item_money_num { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }
    public int dug_lot_practice_count_num { get { return GetParam<int>(MethodBase.GetCurrentMethod().Name, true, 0); } }

    /// <summary>
    /// パラメータアクセッサ.
    /// </summary>
    public OutSideParam Param
    {
        // Build replaces this reference and Clear nulls it, so a reference held across a rebuild
        // points at the old view.
        get { return m_out_side_param; }
    }

    /// <summary>
    /// パラメータ数アクセッサ.
    /// </summary>
    public int ParamNum
    {
        // Comes from the list-begin tag, not from counting the table, and Clear does not reset it,
        // so it can differ from the number of stored entries.
        get { return m_param_num; }
    }


    /// <summary>
    /// パラメータ取得.
    /// </summary>
    public TValue GetParam<TValue>( string _name, bool _is_without_get = false, TValue _default = default(TValue) )
    {
        // Property getters pass true to strip the four-character "get_" prefix; the untyped
        // overload does the lookup and conversion and the result is cast to TValue.
        return (TValue)(GetParam(typeof(TValue), (_is_without_get) ? _name.Substring(4) : _name, _default));
    }

    /// <summary>
    /// パラメータ取得.
    /// </summary>
    public object GetParam(Type _type, string _name, object _default = null)
    {
        // Same hash the loader applied to the name argument when storing.
        uint crc = CRC.CRC32(_name);

        // An unsupported type logs an error and yields the default; a missing name yields the
        // default silently.
        if(!IsSupportType(_type) || !m_data_table.ContainsKey(crc))
        {
            return _default;
        }

        Data data = m_data_table[crc];

        // Four paths follow: single stored and single requested converts directly; single stored
        // and array requested wraps one element; array stored and single requested takes the first
        // element; array to array converts element by element.
        if(!data.is_array)
        {
            switch (data.type)
            {
            case ValueType.Int:
                {
                    // A single stored value asked for as an array comes back as a new one-element
                    // array, e.g. stored int 7 read as float[] gives {7f}.
                    if(_type.IsArray)
                    {
                        if(_type == typeof(int[]))
                        {
                            return new int[]{ (int)GetCastData(((Crypt.cint)data.data).Value, typeof(int)) };
                        }
                        else if(_type == typeof(float[]))
                        {
                            return new float[]{ (float)GetCastData(((Crypt.cint)data.data).Value, typeof(float)) };
                        }
                        else if(_type == typeof(string[]))
                        {
                            return new string[]{ (string)GetCastData(((Crypt.cint)data.data).Value, typeof(string)) };
                        }
                    }
                    return GetCastData(((Crypt.cint)data.data).Value, _type);
                }

            // Float entries read as int truncate toward zero in GetCastData, e.g. 2.9 gives 2.
            case ValueType.Float:
                {
                    if(_type.IsArray)
                    {
                        if(_type == typeof(int[]))
                        {
                            return new int[]{ (int)GetCastData(((Crypt.cfloat)data.data).Value, typeof(int)) };
                        }
                        else if(_type == typeof(float[]))
                        {
                            return new float[]{ (float)GetCastData(((Crypt.cfloat)data.data).Value, typeof(float)) };
                        }
                        else if(_type == typeof(string[]))
                        {
                            return new string[]{ (string)GetCastData(((Crypt.cfloat)data.data).Value, typeof(string)) };
                        }
                    }
                    return GetCastData(((Crypt.cfloat)data.data).Value, _type);
                }

            // String entries read as numbers are parsed, and text that does not parse becomes 0,
            // e.g. "abc" read as int[] gives {0}.
            case ValueType.String:
                {
                    if(_type.IsArray)
                    {
                        if(_type == typeof(int[]))
                        {
                            return new int[]{ (int)GetCastData(((Crypt.cstring)data.data).Value, typeof(int)) };
                        }
                        else if(_type == typeof(float[]))
                        {
                            return new float[]{ (float)GetCastData(((Crypt.cstring)data.data).Value, typeof(float)) };
                        }
                        else if(_type == typeof(string[]))
                        {
                            return new string[]{ (string)GetCastData(((Crypt.cstring)data.data).Value, typeof(string)) };
                        }
                    }
                    return GetCastData(((Crypt.cstring)data.data).Value, _type);
                }
            }
        }
        else
        {
            switch (data.type)
            {
            case ValueType.Int:
                {
                    // The cArray is turned into a plain int[] before indexing or conversion.
                    int[] array = (int[])((Crypt.cArray<Crypt.cint, int>)data.data);
                    if(!_type.IsArray)
                    {
                        // A scalar read of an array entry returns only its first element, e.g.
                        // stored {3, 5} read as int gives 3.
                        return GetCastData(array[0], _type);
                    }
                    // Array reads go through GetCastData, which converts each element when the
                    // element types differ.
                    return GetCastData(array, _type);
                }
            case ValueType.Float:
                {
                    float[] array = (float[])((Crypt.cArray<Crypt.cfloat, float>)data.data);
                    if(!_type.IsArray)
                    {
                        return GetCastData(array[0], _type);
                    }
                    return GetCastData(array, _type);
                }
            case ValueType.String:
                {
                    string[] array = (string[])((Crypt.cArray<Crypt.cstring, string>)data.data);
                    if(!_type.IsArray)
                    {
                        return GetCastData(array[0], _type);
                    }
                    return GetCastData(array, _type);
                }
            }
        }

        // Reached only when data.type holds none of the three listed ValueType values.
        return _default;
    }

    private object GetCastData(object _data, Type _cast_type)
    {
        // Null input is returned as null whatever the target type.
        if(_data == null)
        {
            return null;
        }

        Type data_type = _data.GetType();

        // 同じなのでキャストの必要なし
        if(data_type == _cast_type)
        {
            // Matching types return the same object unchanged, with no copy made here.
            return _data;
        }

        // 素のキャスト.
        if(data_type == typeof(int) && _cast_type == typeof(float))
        {
            // Widening to float can round large ints; above 2^24 not every int is representable,
            // e.g. 16777217 becomes 16777216.
            return (float)((int)_data);
        }
        else if(data_type == typeof(int) && _cast_type == typeof(string))
        {
            return ((int)_data).ToString();
        }
        if(data_type == typeof(float) && _cast_type == typeof(int))
        {
            // The cast truncates toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
            return (int)((float)_data);
        }
        else if(data_type == typeof(float) && _cast_type == typeof(string))
        {
            return ((float)_data).ToString();
        }
        if(data_type == typeof(string) && _cast_type == typeof(int))
        {
            // TryParse sets result to 0 on failure, so unparseable text such as "abc" reads as 0
            // instead of throwing.
            int result = 0;
            int.TryParse((string)_data, out result);
            return result;
        }
        else if(data_type == typeof(string) && _cast_type == typeof(float))
        {
            float result = 0.0f;
            float.TryParse((string)_data, out result);
            return result;
        }

        // 配列のキャスト.
        if(data_type == typeof(int[]) && _cast_type == typeof(float[]))
        {
            int[] data_array = (int[])_data;
            float[] out_data = new float[data_array.Length];
            for(int i = 0; i < data_array.Length; ++i)
            {
                // Each element is widened implicitly from int to float.
                out_data[i] = data_array[i];
            }
            return out_data;
        }
        else if(data_type == typeof(int[]) && _cast_type == typeof(string[]))
        {
            int[] data_array = (int[])_data;
            string[] out_data = new string[data_array.Length];
            for(int i = 0; i < data_array.Length; ++i)
            {
                out_data[i] = data_array[i].ToString();
            }
            return out_data;
        }
        if(data_type == typeof(float[]) && _cast_type == typeof(int[]))
        {
            float[] data_array = (float[])_data;
            int[] out_data = new int[data_array.Length];
            for(int i = 0; i < data_array.Length; ++i)
            {
                // Each element is truncated toward zero like the scalar case.
                out_data[i] = (int)data_array[i];
            }
            return out_data;
        }
        else if(data_type == typeof(float[]) && _cast_type == typeof(string[]))
        {
            float[] data_array = (float[])_data;
            string[] out_data = new string[data_array.Length];
            for(int i = 0; i < data_array.Length; ++i)
            {
                out_data[i] = data_array[i].ToString();
            }
            return out_data;
        }
        if(data_type == typeof(string[]) && _cast_type == typeof(int[]))
        {
            string[] data_array = (string[])_data;
            int[] out_data = new int[data_array.Length];
            for(int i = 0; i < data_array.Length; ++i)
            {
                // TryParse writes straight into the output slot and leaves 0 on failure, e.g.
                // {"4", "x"} gives {4, 0}.
                int.TryParse(data_array[i], out out_data[i]);
            }
            return out_data;
        }
        else if(data_type == typeof(string[]) && _cast_type == typeof(float[]))
        {
            string[] data_array = (string[])_data;
            float[] out_data = new float[data_array.Length];
            for(int i = 0; i < data_array.Length; ++i)
            {
                float.TryParse(data_array[i], out out_data[i]);
            }
            return out_data;
        }

        // Any pairing not handled above returns the input unconverted.
        return _data;
    }

    /// <summary>
    /// Counts the values stored under a name: 0 when absent, 1 for a single value, otherwise the
    /// array length, e.g. a name given three times gives 3. No type check is made here.
    /// </summary>
    public int  GetParamNum(string _name)
    {
        uint crc = CRC.CRC32(_name);
        if(!m_data_table.ContainsKey(crc))
        {
            return 0;
        }

        Data data = m_data_table[crc];

        if(!data.is_array)
        {
            return 1;
        }

        switch (data.type)
        {
        case ValueType.Int:
            return ((Crypt.cArray<Crypt.cint, int>)data.data).Length;
        case ValueType.Float:
            return ((Crypt.cArray<Crypt.cfloat, float>)data.data).Length;
        case ValueType.String:
            return ((Crypt.cArray<Crypt.cstring, string>)data.data).Length;
        default:
            return 0;
        }
    }


    // スクリプトコマンドテーブル
    static readonly ScriptInterpreter.Tag[]   SM_TAG_TABLE = new ScriptInterpreter.Tag[]{
        new ScriptInterpreter.Tag( OUT_SIDE_PARAM_DATA_LIST_BEG ),
        new ScriptInterpreter.Tag( OUT_SIDE_PARAM_DATA ),
    };
    /// <summary>
    /// パックからデータを読み込んで出力アセットを構築.
    /// </summary>
    public override void Build( byte[] _asset_bytes )
    {
        // Clear empties the table and nulls the typed view, so a new OutSideParam must be created
        // before parsing for Param to be non-null afterwards.
        Clear();
        m_out_side_param = new OutSideParam();
        // Passes this as the handler argument, which is why the static tag handlers cast _param
        // back to GDSOutSideParam.
        ScriptInterpreter.Parse( _asset_bytes, this, SM_TAG_TABLE );
    }


    /// <summary>
    /// Leaves m_param_num as it is; only the table, the typed view and the remembered last name are
    /// reset.
    /// </summary>
    public override void Clear()
    {
        m_data_table.Clear();
        m_out_side_param = null;
        // Resetting this makes a leading blank name in the next parse fall back to 0 instead of to
        // a name from the earlier data.
        m_temp_last_param_name = 0;
    }

    /// <summary>
    /// Set only by the list-begin tag handler.
    /// </summary>
    int m_param_num = 0;
    /// <summary>
    /// CRC of the most recently stored name, reused when a data tag's name hashes to 0.
    /// </summary>
    uint m_temp_last_param_name = 0;
    string  m_tmpLastParamName = string.Empty;

    /// <summary>
    /// Needs at least one argument; the first, read as an int, is recorded as the declared
    /// parameter count.
    /// </summary>
    static private ScriptInterpreter.Result OUT_SIDE_PARAM_DATA_LIST_BEG( object _param, ScriptArg[] _args )
    {
        if( _args.Length < 1 )
        {
            return ScriptInterpreter.Result.Failure;
        }

        GDSOutSideParam self = (GDSOutSideParam)_param;
        self.m_param_num = _args[0].IntValue;
        return ScriptInterpreter.Result.Success;
    }
    /// <summary>
    /// The data tag is handled by OUT_SIDE_PARAM_DATA2 with the same arguments.
    /// </summary>
    static private ScriptInterpreter.Result OUT_SIDE_PARAM_DATA( object _param, ScriptArg[] _args )
    {
        return OUT_SIDE_PARAM_DATA2(_param, _args);
    }
    
    /// <summary>
    /// The generic parameter named Type shadows System.Type here. The method grows the array to
    /// index + 1 when it is too short (e.g. length 2 with index 4 gives length 5, slots 2 and 3
    /// defaulted), stores value there and returns the array, which may be a new object, so callers
    /// must keep the returned reference.
    /// </summary>
    static Type[] GetArray< Type >( object _obj, int index, object value )
    {
        Type[] array = _obj as Type[];
        if( array.Length <= index )
            Array.Resize( ref array, index + 1 );
        array[index] = (Type)value;

        return array;
    }

    /// <summary>
    /// Generic convenience form that checks typeof(TValue).
    /// </summary>
    public bool IsSupportType<TValue>()
    {
        return IsSupportType(typeof(TValue));
    }
    
    /// <summary>
    /// Accepts only int, float, string and their arrays; the uint and byte properties request int
    /// and cast afterwards for that reason.
    /// </summary>
    public bool IsSupportType(Type _type)
    {
        if( _type == typeof(int) ||
            _type == typeof(float) ||
            _type == typeof(string) ||
            _type == typeof(int[]) ||
            _type == typeof(float[]) ||
            _type == typeof(string[]))
        {
            return true;
        }

        // Logged on each call with an unsupported type, since GetParam checks before every lookup.
        Debug.LogError("Unsupported Type => " + _type);
        return false;
    }

    // パラメータをセット
    static private ScriptInterpreter.Result OUT_SIDE_PARAM_DATA2( object _param, ScriptArg[] _args )
    {
        // Expects a name, an index and a value; fewer than three arguments fails this step of the
        // parse.
        if( _args.Length < 3 )
        {
            return ScriptInterpreter.Result.Failure;
        }

        GDSOutSideParam self = (GDSOutSideParam)_param;

        uint name = _args[0].CRCValue;
        int index = _args[1].IntValue;

        // A name hashing to 0 continues the previous name, so following data tags can add array
        // elements without repeating it.
        if(name == 0)
        {
            name = self.m_temp_last_param_name;
        }

        self.m_temp_last_param_name = name;

        Data data = new Data();
        ValueType value_type = ValueType.String;
        // An existing entry keeps its first element type, and each later value is read with that
        // type's accessor (IntValue, FloatValue or StringValue) whatever its own argument type.
        if(self.m_data_table.ContainsKey(name))
        {
            data = self.m_data_table[name];
            value_type = data.type;
        }
        else
        {
            // The entry is added before it is filled; the switch below fills the same object
            // through this reference.
            self.m_data_table.Add(name, data);

            // The type is inferred from the value argument, and anything that is neither Int nor
            // Float is kept as String.
            if(_args[2].Type == ScriptArg.ArgType.Int)
            {
                value_type = ValueType.Int;
            }
            else if(_args[2].Type == ScriptArg.ArgType.Float)
            {
                value_type = ValueType.Float;
            }
            else
            {
                value_type = ValueType.String;
            }
        }

        switch(value_type)
        {
        case ValueType.Int:
            {
                data.type = ValueType.Int;
                // The first value for a name is stored as a single cint.
                if(data.data == null)
                {
                    data.data = new Crypt.cint(_args[2].IntValue);
                }
                else if(data.is_array)
                {
                    // From the third value on, the elements are copied out, the array grows by
                    // one, the new value is appended and a new cArray replaces the old, e.g. {1,
                    // 2} plus 3 gives {1, 2, 3}.
                    Crypt.cArray<Crypt.cint, int> crypt = (Crypt.cArray<Crypt.cint, int>)data.data;
                    int[] array = (int[])crypt;
                    Array.Resize(ref array, crypt.Length + 1);
                    array[array.Length - 1] = _args[2].IntValue;
                    data.data = new Crypt.cArray<Crypt.cint, int>(array);
                }
                else
                {
                    // The second value promotes the single value to a two-element cArray, old
                    // value first, and sets is_array.
                    var tmp = new Crypt.cArray<Crypt.cint, int>(2);
                    tmp[0] = ((Crypt.cint)data.data).Value;
                    tmp[1] = _args[2].IntValue;
                    data.data = tmp;
                    data.is_array = true;
                }
                break;
            }
        case ValueType.Float:
            {
                data.type = ValueType.Float;
                // Same three stages as the Int case, using cfloat and FloatValue.
                if(data.data == null)
                {
                    data.data = new Crypt.cfloat(_args[2].FloatValue);
                }
                else if(data.is_array)
                {
                    Crypt.cArray<Crypt.cfloat, float> crypt = (Crypt.cArray<Crypt.cfloat, float>)data.data;
                    float[] array = (float[])crypt;
                    Array.Resize(ref array, crypt.Length + 1);
                    array[array.Length - 1] = _args[2].FloatValue;
                    data.data = new Crypt.cArray<Crypt.cfloat, float>(array);
                }
                else
                {
                    var tmp = new Crypt.cArray<Crypt.cfloat, float>(2);
                    tmp[0] = ((Crypt.cfloat)data.data).Value;
                    tmp[1] = _args[2].FloatValue;
                    data.data = tmp;
                    data.is_array = true;
                }
                break;
            }
        default:
            {
                // Covers String entries with the same three stages, using cstring and StringValue.
                data.type = ValueType.String;
                if(data.data == null)
                {
                    data.data = new Crypt.cstring(_args[2].StringValue);
                }
                else if(data.is_array)
                {
                    Crypt.cArray<Crypt.cstring, string> crypt = (Crypt.cArray<Crypt.cstring, string>)data.data;
                    string[] array = (string[])crypt;
                    Array.Resize(ref array, crypt.Length + 1);
                    array[array.Length - 1] = _args[2].StringValue;
                    data.data = new Crypt.cArray<Crypt.cstring, string>(array);
                }
                else
                {
                    var tmp = new Crypt.cArray<Crypt.cstring, string>(2);
                    tmp[0] = ((Crypt.cstring)data.data).Value;
                    tmp[1] = _args[2].StringValue;
                    data.data = tmp;
                    data.is_array = true;
                }
                break;
            }
        }
        // Any call with at least three arguments reports success.
        return ScriptInterpreter.Result.Success;
    }
}
