/*
 * Holds character-creation master data (parts, presets, colors and voices) loaded from a script
 * asset, and answers lookups by id or by sex, body and part filters. Build clears every table and
 * then has ScriptInterpreter.Parse walk the asset, calling the handlers listed in sm_tag with this
 * instance as the parameter. Each *_LIST_BEG handler sizes a table from its count, and each entry
 * handler adds one record keyed by its id. Color data is nested: a COLOR tag registers a ColorInfo
 * and remembers it in m_last_color_info, so the COLOR_DATA_LIST_BEG and COLOR_DATA tags that
 * follow fill that entry and must come after it. Ids pack decimal fields (sex, body, part kind and
 * number), which the static helpers and the Sex/Body getters split apart with / and %.
 */
using UnityEngine;
using System.Collections.Generic;
using System;



/// <summary>
/// キャラメイク情報
/// </summary>
public class GDSCharaMake : GDSBase
{
    /// <summary>
    /// 性別情報
    /// </summary>
    public enum SexType : sbyte
    {
        /// <summary>
        /// These numeric values are the digits packed into part, preset and voice ids, so changing
        /// them changes how existing ids decode; 0 is the "no sex" value.
        /// </summary>
        None    = 0,
        Man     = 1,
        Woman   = 2,
        // 呼び出し側の別名.
        NONE = None, NULL = None, MAN = Man, MALE = Man, BOY = Man, WOMAN = Woman, FEMALE = Woman,
    };


    /// <summary>
    /// 体型情報
    /// </summary>
    public enum BodyType : sbyte
    {
        /// <summary>
        /// Each value occupies the thousands digit of a part id and the hundreds digit of a preset
        /// id, so it must stay within 0-9.
        /// </summary>
        None    = 0,
        Small   = 1,
        Normal  = 2,
        Big     = 3,
        // 呼び出し側の別名.
        SMALL = Small, SLIM = Small, NORMAL = Normal, BASE = Normal, Large = Big, LARGE = Big, FAT = Big,
    };


    /// <summary>
    /// パーツ情報
    /// </summary>
    public enum PartsType : sbyte
    {
        /// <summary>
        /// The value sits in the hundreds digit of a part id (for example Eye = 4 gives x x 4 x x),
        /// so it must stay within 0-9.
        /// </summary>
        None    = 0,
        Hair    = 1,
        Outline = 2,
        Brow    = 3,
        Eye     = 4,
        Mouth   = 5,
        Special = 6,
        // 呼び出し側の別名.
        HAIR = Hair, OUTLINE = Outline, BROW = Brow, EYE = Eye, MOUTH = Mouth, SPECIAL = Special,
    };


    /// <summary>
    /// パーツ情報
    /// </summary>
    public class PartsInfo
    {
        /// <summary>
        /// id( sex + body + parts + no )
        /// </summary>
        private Crypt.cuint     c_id            = new Crypt.cuint(0);
        /// <summary>
        /// The id packs sex*10000 + body*1000 + part*100 + number, and the getters below split it
        /// apart; for example 21305 decodes to Woman, Small, Brow, No 5.
        /// </summary>
        public  uint            m_id            { get { return c_id.Value; } set { c_id.Value = value; } }

        /// <summary>
        /// パーツ本体モデルナンバー
        /// </summary>
        private Crypt.cushort   c_model_no      = new Crypt.cushort(0);
        /// <summary>
        /// The model number of the part itself; together with m_special_no, a value of 0 here marks
        /// the "nothing" part.
        /// </summary>
        public  ushort          m_model_no      { get { return c_model_no.Value; } set { c_model_no.Value = value; } }

        /// <summary>
        /// スペシャルパーツモデルナンバー
        /// </summary>
        private Crypt.cushort   c_special_no    = new Crypt.cushort(0);
        /// <summary>
        /// A nonzero value makes IsSpecialParts true; it is set from the third argument of a
        /// CHARA_MAKE_PARTS tag.
        /// </summary>
        public  ushort          m_special_no    { get { return c_special_no.Value; } set { c_special_no.Value = value; } }

        /// <summary>
        /// アイコン用テクスチャ管理番号
        /// </summary>
        private Crypt.cuint     c_icon_id       = new Crypt.cuint(0);
        /// <summary>
        /// When this is 0, IconName builds a five-digit name from the same sex, part and number
        /// with the body forced to Small, so every body shape shares that icon.
        /// </summary>
        public  uint            m_icon_id       { get { return c_icon_id.Value; } set { c_icon_id.Value = value; } }

        /// <summary>
        /// アイテム番号
        /// </summary>
        private Crypt.cuint     c_item_id       = new Crypt.cuint(0);
        /// <summary>
        /// 0 means no item is needed; otherwise IsEnableParts requires the player to hold at least
        /// one of this item.
        /// </summary>
        public  uint            m_item_id       { get { return c_item_id.Value; } set { c_item_id.Value = value; } }


        /// <summary>
        /// 性別情報
        /// </summary>
        public  SexType         Sex             { get { return (SexType)(m_id / 10000); } }

        /// <summary>
        /// 体型情報
        /// </summary>
        public  BodyType        Body            { get { return (BodyType)((m_id % 10000) / 1000); } }

        /// <summary>
        /// パーツ情報
        /// </summary>
        public  PartsType       Parts           { get { return (PartsType)((m_id % 1000) / 100); } }

        /// <summary>
        /// パーツ番号
        /// </summary>
        public  uint            No              { get { return m_id % 100; } }

        /// <summary>
        /// アイコン用テクスチャ名
        /// </summary>
        public  string          IconName        { get { return (m_icon_id != 0) ? (m_icon_id.ToString("d5")) : (CreatePartsID(Sex, BodyType.Small, Parts, No).ToString("d5")); } }

        /// <summary>
        /// スペシャルパーツかどうか
        /// </summary>
        public  bool            IsSpecialParts  { get { return (m_special_no != 0); } }

        /// <summary>
        /// 何も無しなパーツかどうか
        /// </summary>
        public  bool            IsNothingParts  { get { return (m_special_no == 0) && (m_model_no == 0); } }

        /// <summary>
        /// 装備可能かどうか
        /// </summary>
        public  bool            IsEnableParts
        {
            // Decides whether the part can be selected, based only on the item id and the current
            // inventory.
            get
            {
                // Parts that have no linked item are always available.
                if (m_item_id == 0) { return true; }
                // Linked parts become available as soon as the inventory count for the item is
                // nonzero.
                return (GameDataCommon.InventoryStatus.GetItemNum(m_item_id) != 0);
            }
        }
    };


    /// <summary>
    /// プリセット情報
    /// </summary>
    public class PresetInfo
    {
        /// <summary>
        /// ID( sex + body + no )
        /// </summary>
        private Crypt.cuint     c_id            = new Crypt.cuint(0);
        /// <summary>
        /// Preset ids use one digit less than part ids: sex*1000 + body*100 + Var, so 2305 decodes
        /// to Woman, Big, Var 5.
        /// </summary>
        public  uint            m_id            { get { return c_id.Value; } set { c_id.Value = value; } }

        /// <summary>
        /// ヘアー番号
        /// </summary>
        private Crypt.cushort   c_hair_no       = new Crypt.cushort(0);
        /// <summary>
        /// The part and color numbers are stored as they were read from the asset;
        /// CHARA_MAKE_PRESET narrows each int argument with a cast, so out-of-range values wrap
        /// instead of failing.
        /// </summary>
        public  ushort          m_hair_no       { get { return c_hair_no.Value; } set { c_hair_no.Value = value; } }

        /// <summary>
        /// オーラ番号
        /// </summary>
        private Crypt.cushort   c_outline_no    = new Crypt.cushort(0);
        public  ushort          m_outline_no    { get { return c_outline_no.Value; } set { c_outline_no.Value = value; } }

        /// <summary>
        /// 眉番号
        /// </summary>
        private Crypt.cushort   c_brow_no       = new Crypt.cushort(0);
        public  ushort          m_brow_no       { get { return c_brow_no.Value; } set { c_brow_no.Value = value; } }

        /// <summary>
        /// 眼番号
        /// </summary>
        private Crypt.cushort   c_eye_no        = new Crypt.cushort(0);
        public  ushort          m_eye_no        { get { return c_eye_no.Value; } set { c_eye_no.Value = value; } }

        /// <summary>
        /// 口番号
        /// </summary>
        private Crypt.cushort   c_mouth_no      = new Crypt.cushort(0);
        public  ushort          m_mouth_no      { get { return c_mouth_no.Value; } set { c_mouth_no.Value = value; } }

        /// <summary>
        /// スペシャル番号
        /// </summary>
        private Crypt.cushort   c_special_no    = new Crypt.cushort(0);
        public  ushort          m_special_no    { get { return c_special_no.Value; } set { c_special_no.Value = value; } }

        /// <summary>
        /// 肌色番号
        /// </summary>
        private Crypt.cbyte     c_clr_skin_no   = new Crypt.cbyte(0);
        /// <summary>
        /// The four color indices are bytes, so only the low 8 bits of each asset argument are
        /// kept.
        /// </summary>
        public  byte            m_clr_skin_no   { get { return c_clr_skin_no.Value; } set { c_clr_skin_no.Value = value; } }

        /// <summary>
        /// ヘアー色番号
        /// </summary>
        private Crypt.cbyte     c_clr_hair_no   = new Crypt.cbyte(0);
        public  byte            m_clr_hair_no   { get { return c_clr_hair_no.Value; } set { c_clr_hair_no.Value = value; } }

        /// <summary>
        /// 目色番号
        /// </summary>
        private Crypt.cbyte     c_clr_eye_no    = new Crypt.cbyte(0);
        public  byte            m_clr_eye_no    { get { return c_clr_eye_no.Value; } set { c_clr_eye_no.Value = value; } }

        /// <summary>
        /// 唇色番号
        /// </summary>
        private Crypt.cbyte     c_clr_lip_no    = new Crypt.cbyte(0);
        public  byte            m_clr_lip_no    { get { return c_clr_lip_no.Value; } set { c_clr_lip_no.Value = value; } }

        /// <summary>
        /// ボイス番号
        /// </summary>
        private Crypt.cushort   c_voice_no      = new Crypt.cushort(0);
        /// <summary>
        /// A voice number taken from argument 11 of the preset tag.
        /// </summary>
        public  ushort          m_voice_no      { get { return c_voice_no.Value; } set { c_voice_no.Value = value; } }

        /// <summary>
        /// 名前文字列テーブルID
        /// </summary>
        private Crypt.cstring   c_name_id       = new Crypt.cstring(string.Empty);
        /// <summary>
        /// A key into the system text table that PresetName resolves when m_name is empty.
        /// </summary>
        public  string          m_name_id       { get { return c_name_id.Value; } set { c_name_id.Value = value; } }
        
        /// <summary>
        /// 名前
        /// </summary>
        private Crypt.cstring   c_name          = new Crypt.cstring(string.Empty);
        /// <summary>
        /// Works as a cache for PresetName: the getter fills it from m_name_id on first read, and
        /// as long as it stays null or empty, each later read repeats the lookup.
        /// </summary>
        public  string          m_name          { get { return c_name.Value; } set { c_name.Value = value; } }


        /// <summary>
        /// 性別情報
        /// </summary>
        public  SexType         Sex             { get { return (SexType)(m_id / 1000); } }

        /// <summary>
        /// 体型情報
        /// </summary>
        public  BodyType        Body            { get { return (BodyType)((m_id % 1000) / 100); } }

        /// <summary>
        /// バージョン番号
        /// </summary>
        public  uint            Var             { get { return m_id % 100; } }

        /// <summary>
        /// プリセット名
        /// </summary>
        public  string          PresetName      { get { if(string.IsNullOrEmpty(m_name)) { m_name = GameDataCommon.SystemText.SearchTextString(m_name_id); } return m_name; } }
    };


    /// <summary>
    /// カラー情報タイプ
    /// </summary>
    public enum ColorType : sbyte
    {
        /// <summary>
        /// The value, cast to sbyte, is the key under which CHARA_MAKE_COLOR registers a ColorInfo
        /// and SearchColor finds it.
        /// </summary>
        None    = 0,
        Skin    = 1,
        Hair    = 2,
        Eye     = 3,
        Lip     = 4,
        // 呼び出し側の別名 (口の色は唇の色).
        SKIN = Skin, HAIR = Hair, EYE = Eye, LIP = Lip, MOUTH = Lip,
    };


    /// <summary>
    /// カラー情報
    /// </summary>
    public class ColorInfo
    {
        /// <summary>
        /// カラー情報を表すデータ
        /// </summary>
        public class ColorData
        {
            /// <summary>
            /// カラー情報管理id
            /// </summary>
            private Crypt.cuint     c_id            = new Crypt.cuint(0);
            /// <summary>
            /// Matched by SearchColorData with a linear scan within one ColorInfo, so ids only need
            /// to be unique within their color type.
            /// </summary>
            public  uint            m_id            { get { return c_id.Value; } set { c_id.Value = value; } }

            /// <summary>
            /// カラー情報
            /// </summary>
            private Crypt.cuint     c_color         = new Crypt.cuint(0xFF);
            /// <summary>
            /// The color is packed as R in the top byte down to A in the low byte; the default 0xFF
            /// decodes to opaque black (0,0,0,255), and (0x12,0x34,0x56,0xFF) is stored as
            /// 0x123456FF.
            /// </summary>
            public  Color32         m_color         { get { uint color = c_color.Value; byte r = (byte)((color >>24) & 0xFF); byte g = (byte)((color >>16) & 0xFF); byte b = (byte)((color >>8) & 0xFF); byte a = (byte)((color >>0) & 0xFF); return new Color32(r, g, b, a); }
                                                      // The setter builds the same RGBA layout that the
                                                      // getter unpacks, so any Color32 round-trips
                                                      // exactly.
                                                      set { uint color = 0; color |= ((uint)value.r << 24); color |= ((uint)value.g << 16); color |= ((uint)value.b <<8); color |= value.a; c_color.Value = color; } }

            /// <summary>
            /// アイテム番号
            /// </summary>
            private Crypt.cuint     c_item_id         = new Crypt.cuint(0);
            /// <summary>
            /// 0 means the color is free; any other value ties its availability to the inventory.
            /// </summary>
            public  uint            m_item_id         { get { return c_item_id.Value; } set { c_item_id.Value = value; } }

            /// <summary>
            /// 装備可能かどうか
            /// </summary>
            public  bool            IsEnableColor
            {
                // Uses the same rule as PartsInfo.IsEnableParts.
                get
                {
                    // A color with no linked item can always be chosen.
                    if (m_item_id == 0) { return true; }
                    // Otherwise the player needs a nonzero count of the linked item.
                    return (GameDataCommon.InventoryStatus.GetItemNum(m_item_id) != 0);
                }
            }

            /// <summary>
            /// カラー無しかどうか
            /// </summary>
            public  bool            IsColorNone     { get { return (m_color.a == 0); } }

        };
        /// <summary>
        /// Allocated by CHARA_MAKE_COLOR_DATA_LIST_BEG with the declared length and null until
        /// then; slots are filled in asset order, and m_color_num tracks how many are filled.
        /// </summary>
        public ColorData[]      m_color_list;


        /// <summary>
        /// 色情報タイプ
        /// </summary>
        private Crypt.csbyte    c_type          = new Crypt.csbyte((sbyte)ColorType.None);
        /// <summary>
        /// Stored as an sbyte; the setter casts the enum, and the getter casts it back without
        /// checking that the value is a defined member.
        /// </summary>
        public  ColorType       m_type          { get { return (ColorType)c_type.Value; } set { c_type.Value = ((sbyte)value); } }

        /// <summary>
        /// 色情報配列数
        /// </summary>
        private Crypt.cuint     c_color_num     = new Crypt.cuint(0);
        /// <summary>
        /// During loading this is the index of the next free slot in m_color_list; once loading
        /// finishes, it is the number of entries written.
        /// </summary>
        public  uint            m_color_num     { get { return c_color_num.Value; } set { c_color_num.Value = value; } }
    };


    /// <summary>
    /// ボイス情報
    /// </summary>
    public class VoiceInfo
    {
        /// <summary>
        /// ID( sex + id )
        /// </summary>
        private Crypt.cuint     c_id            = new Crypt.cuint(0);
        /// <summary>
        /// Voice ids pack sex*100 + number; Sex uses only the hundreds digit, so 205 decodes to
        /// Woman, No 5.
        /// </summary>
        public  uint            m_id            { get { return c_id.Value; } set { c_id.Value = value; } }

        /// <summary>
        /// ボイス番号
        /// </summary>
        private Crypt.cushort   c_voice_no      = new Crypt.cushort(0);
        /// <summary>
        /// The voice number from the second argument of CHARA_MAKE_VOICE, kept apart from the
        /// number packed into m_id.
        /// </summary>
        public  ushort          m_voice_no      { get { return c_voice_no.Value; } set { c_voice_no.Value = value; } }


        /// <summary>
        /// 性別情報
        /// </summary>
        public  SexType         Sex             { get { return (SexType)((m_id %  1000) / 100); } }

        /// <summary>
        /// ボイス番号
        /// </summary>
        public  uint            No              { get { return m_id % 100; } }
    };


    /// <summary>
    /// パーツIDを作成する
    /// </summary>
    public static uint CreatePartsID(SexType _sex_type, BodyType _body_type, PartsType _parts_type, uint _no)
    {
        // Reverses the decoding used by PartsInfo: (Woman, Small, Eye, 7) gives 20000 + 1000 + 400
        // + 7 = 21407. The decoders only round-trip when _no is below 100.
        return (uint)((sbyte)_sex_type * 10000) + (uint)((sbyte)_body_type * 1000) + (uint)((sbyte)_parts_type * 100) + _no;
    }


    /// <summary>
    /// パーツIDからパーツナンバーを取得する
    /// </summary>
    public static uint GetPartsNo(uint _id)
    {
        // The two low decimal digits; 21407 gives 7.
        return (_id % 100);
    }


    /// <summary>
    /// パーツIDからボディの種類を取得
    /// </summary>
    public static BodyType GetPartsBody(uint _id)
    {
        // The thousands digit after removing the sex part; 21407 gives 1 (Small).
        return (BodyType)((sbyte)((_id % 10000) / 1000));
    }


    /// <summary>
    /// パーツIDから性別を取得
    /// </summary>
    public static SexType GetPartsSex(uint _id)
    {
        // Everything above the four low digits; 21407 gives 2 (Woman).
        return (SexType)((sbyte)(_id / 10000));
    }

    /// <summary>
    /// ボイスIDを作成する
    /// </summary>
    public static uint CreateVoiceID(SexType _sex_type, uint _no)
    {
        // (Man, 3) gives 100 + 3 = 103; GetVoiceSex and GetVoiceNo split the result back as long
        // as _no is below 100.
        return (uint)((sbyte)_sex_type * 100) + _no;
    }


    /// <summary>
    /// ボイスIDからボイスナンバーを取得する
    /// </summary>
    public static uint GetVoiceNo(uint _id)
    {
        // The two low digits; 103 gives 3.
        return (_id % 100);
    }


    /// <summary>
    /// ヴォイスIDから性別を取得
    /// </summary>
    public static SexType GetVoiceSex(uint _id)
    {
        // Reads only the hundreds digit, so any thousands digit in the id is ignored; 103 gives 1
        // (Man).
        return (SexType)((sbyte)((_id % 1000) / 100));
    }




    //! パーツテーブル
    private Collection<PartsInfo>   m_parts_table   = new Collection<PartsInfo>();
    /// <summary>
    /// Exposes the table's array, which CollectParts also scans.
    /// </summary>
    public  PartsInfo[]             PartsList       { get { return m_parts_table.Array; } }




    /// <summary>
    /// パーツ情報を取得する
    /// </summary>
    public PartsInfo SearchParts(uint _id)
    {
        // The parts table is keyed by the full packed id, so callers must pass an id built with
        // CreatePartsID rather than a bare part number.
        return m_parts_table.Search((int)_id);
    }


    /// <summary>
    /// 指定条件のパーツリストを取得する
    /// </summary>
    public PartsInfo[] CollectParts(SexType _sex_type, BodyType _body_type, PartsType _parts_type)
    {
        // Builds a new list on each call, so callers can keep the result.
        List<PartsInfo> list = new List<PartsInfo>();

        // A linear scan over every part, which keeps the matches in table order.
        foreach (PartsInfo info in m_parts_table.Array)
        {
            // All three decoded fields must match; a None argument only matches parts whose id has
            // 0 in that digit.
            if (info.Sex == _sex_type &&  info.Body == _body_type && info.Parts == _parts_type) { list.Add(info); }
        }

        // Returns an empty array rather than null when nothing matches.
        return list.ToArray();
    }




    //! プリセットテーブル
    private Collection<PresetInfo>  m_preset_table  = new Collection<PresetInfo>();
    public  PresetInfo[]            PresetList      { get { return m_preset_table.Array; } }




    /// <summary>
    /// プリセット情報を取得する
    /// </summary>
    public PresetInfo SearchPreset(uint _id)
    {
        // Keyed by the packed preset id (sex*1000 + body*100 + Var).
        return m_preset_table.Search((int)_id);
    }


    /// <summary>
    /// プリセット情報を取得する
    /// </summary>
    public PresetInfo[] GetPreset(SexType _sex_type, BodyType _body_type)
    {
        // Filters like CollectParts, but only on sex and body.
        List<PresetInfo> list = new List<PresetInfo>();

        // Scans through PresetList, so the results follow the table's array order.
        foreach (PresetInfo info in PresetList)
        {
            // Presets whose ids decode to the requested sex and body are kept, whatever their Var
            // digit.
            if (info.Sex == _sex_type && info.Body == _body_type) { list.Add(info); }
        }

        // Returns an empty array when no preset matches.
        return list.ToArray();
    }


    /// <summary>
    /// プリセット情報を取得する
    /// </summary>
    public PresetInfo GetDefaultPresset(SexType _sex_type, BodyType _body_type)
    {
        // The default is the first preset for this sex and body in table order, so the asset order
        // decides which one is chosen.
        PresetInfo[] presets = GetPreset(_sex_type, _body_type);
        // Returns null when there is no preset for the pair; GetPreset itself returns an empty
        // array, never null.
        return ((presets != null) && (presets.Length > 0)) ? (presets[0]) : (null);
    }




    //! ラストカラー情報登録
    private ColorInfo               m_last_color_info;


    //! カラー情報テーブル
    private Collection<ColorInfo>   m_color_table   = new Collection<ColorInfo>();
    /// <summary>
    /// The color table holds at most one ColorInfo per ColorType key.
    /// </summary>
    public  ColorInfo[]             ColorList       { get { return m_color_table.Array; } }


    /// <summary>
    /// カラー情報を取得する
    /// </summary>
    public ColorInfo SearchColor(ColorType _type)
    {
        // Looks the color up by its type cast to sbyte, the same key CHARA_MAKE_COLOR registers
        // under.
        return m_color_table.Search((sbyte)_type);
    }


    /// <summary>
    /// カラーデータを取得する
    /// </summary>
    public ColorInfo.ColorData SearchColorData(ColorType _type, uint _id)
    {
        // Finds the ColorInfo for the type first, then searches that one's list.
        ColorInfo ci = SearchColor(_type);
        // An unknown type yields null instead of an exception.
        if (ci == null) { return null; }

        // A linear search that returns the first entry with the id; m_color_list is only set by
        // CHARA_MAKE_COLOR_DATA_LIST_BEG.
        foreach (ColorInfo.ColorData cd in ci.m_color_list) { if (cd.m_id == _id) { return cd; } }

        // Returns null when the type exists but no entry has that id.
        return null;
    }




    //! ボイステーブル
    private Collection<VoiceInfo>   m_voice_table   = new Collection<VoiceInfo>();
    /// <summary>
    /// Exposes the voice table's array, which GetVoiceList also uses.
    /// </summary>
    public  VoiceInfo[]             VoiceList       { get { return m_voice_table.Array; } }


    /// <summary>
    /// ボイス情報を取得する
    /// </summary>
    public VoiceInfo SearchVoiceInfo(uint _id)
    {
        // The voice table is keyed by the packed voice id, not by m_voice_no.
        return m_voice_table.Search((int)_id);
    }


    /// <summary>
    /// 指定条件のボイスリストを取得する
    /// </summary>
    public VoiceInfo[] GetVoiceList(SexType _type)
    {
        // None is treated as "all voices" and returns the table array directly instead of
        // filtering for sex 0.
        if (_type == SexType.None) { return m_voice_table.Array; }
         
        // For a specific sex, a new array is built so callers can keep it.
        List<VoiceInfo> list = new List<VoiceInfo>();

        // Walks the voice table in its array order.
        foreach (VoiceInfo info in m_voice_table.Array)
        {
            // Matches on the hundreds digit of each voice id.
            if ((info.Sex == _type)) { list.Add(info); }
        }

        // Returns an empty array when no voice has that sex.
        return list.ToArray();
    }




    /// <summary>
    /// クリア
    /// </summary>
    public override void Clear()
    {
        // Empties all four tables so that a rebuild never mixes old and new records.
        m_parts_table.Clear();
        m_preset_table.Clear();
        m_color_table.Clear();
        m_voice_table.Clear();

        // Dropping the last color means a COLOR_DATA tag that arrives before any COLOR tag fails
        // instead of attaching to stale data.
        m_last_color_info = null;
    }


    /// <summary>
    /// ビルド
    /// </summary>
    public override void Build(byte[] _asset_bytes)
    {
        // Clearing must come before parsing because the entry handlers only add records and never
        // remove them.
        Clear();

        // The parser calls each handler in sm_tag with this instance as _param; every handler
        // casts it back to GDSCharaMake.
        ScriptInterpreter.Parse(_asset_bytes, this, sm_tag);
    }





    // タグリスト
    static readonly ScriptInterpreter.Tag[] sm_tag = {
        new ScriptInterpreter.Tag(CHARA_MAKE_PARTS_LIST_BEG),           // パーツリスト開始
        new ScriptInterpreter.Tag(CHARA_MAKE_PARTS),                    // パーツ情報取得
        new ScriptInterpreter.Tag("CHARA_MAKE_PARTS_LIST_END", _DUMMY_FUNC),      // パーツリスト終了

        new ScriptInterpreter.Tag(CHARA_MAKE_PRESET_LIST_BEG),          // プリセットリスト開始
        new ScriptInterpreter.Tag(CHARA_MAKE_PRESET),                   // プリセット情報取得
        new ScriptInterpreter.Tag("CHARA_MAKE_PRESET_LIST_END", _DUMMY_FUNC),     // プリセットリスト終了

        new ScriptInterpreter.Tag(CHARA_MAKE_COLOR_LIST_BEG),           // カラーリスト開始
        new ScriptInterpreter.Tag(CHARA_MAKE_COLOR),                    // データ取得
        new ScriptInterpreter.Tag("CHARA_MAKE_COLOR_LIST_END", _DUMMY_FUNC),      // リスト終了

        new ScriptInterpreter.Tag(CHARA_MAKE_COLOR_DATA_LIST_BEG),      // カラーデータリスト開始
        new ScriptInterpreter.Tag(CHARA_MAKE_COLOR_DATA),               // カラーデータ情報取得
        new ScriptInterpreter.Tag("CHARA_MAKE_COLOR_DATA_LIST_END", _DUMMY_FUNC), // カラーデータリスト終了

        new ScriptInterpreter.Tag(CHARA_MAKE_VOICE_LIST_BEG),           // ボイスリスト開始
        new ScriptInterpreter.Tag(CHARA_MAKE_VOICE),                    // ボイス情報取得
        new ScriptInterpreter.Tag("CHARA_MAKE_VOICE_LIST_END", _DUMMY_FUNC)       // リスト終了

    };


    /// <summary>
    /// CHARA_MAKE_PARTS_LIST_BEG
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_PARTS_LIST_BEG(object _param, ScriptArg[] _args)
    {
        // Requires a count argument; without one the tag fails and no table is set up.
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }

        // パーツ数
        int parts_num = _args[0].IntValue;
        ((GDSCharaMake)_param).m_parts_table.Setup(parts_num);

        // The parts table is now prepared for the CHARA_MAKE_PARTS entries that follow.
        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// CHARA_MAKE_PARTS
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_PARTS(object _param, ScriptArg[] _args)
    {
        // Needs id, model, special, icon and item id; any extra arguments are ignored.
        if (_args.Length < 5) { return ScriptInterpreter.Result.Failure; }
        
        // パーツ情報
        PartsInfo info      = new PartsInfo();
        // The arguments are read as ints and cast, so ids and numbers keep whatever bits the casts
        // allow.
        info.m_id           = (uint)_args[0].IntValue;
        info.m_model_no     = (ushort)_args[1].IntValue;
        info.m_special_no   = (ushort)_args[2].IntValue;
        info.m_icon_id      = (uint)_args[3].IntValue;
        // The record is registered under its packed id, the key that SearchParts looks up.
        info.m_item_id      = (uint)_args[4].IntValue;

        // テーブル登録
        ((GDSCharaMake)_param).m_parts_table.Add((int)info.m_id, info);

        // Each successful tag adds exactly one part.
        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// CHARA_MAKE_PRESET_LIST_BEG
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_PRESET_LIST_BEG(object _param, ScriptArg[] _args)
    {
        // Requires a preset count, which is used to set up the preset table.
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }

        // プリセット数
        int preset_num = _args[0].IntValue;
        ((GDSCharaMake)_param).m_preset_table.Setup(preset_num);

        // The CHARA_MAKE_PRESET entries that follow fill the table prepared here.
        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// CHARA_MAKE_PRESET
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_PRESET(object _param, ScriptArg[] _args)
    {
        // Needs all 13 fields in a fixed order: id, six part numbers, four color indices, voice
        // number and name id.
        if (_args.Length < 13) { return ScriptInterpreter.Result.Failure; }
        
        // プリセット情報
        PresetInfo info     = new PresetInfo();
        // The packed id becomes the preset's key in the table.
        info.m_id           = (uint)_args[0].IntValue;
        info.m_hair_no      = (ushort)_args[1].IntValue;
        info.m_outline_no   = (ushort)_args[2].IntValue;
        info.m_brow_no      = (ushort)_args[3].IntValue;
        info.m_eye_no       = (ushort)_args[4].IntValue;
        info.m_mouth_no     = (ushort)_args[5].IntValue;
        info.m_special_no   = (ushort)_args[6].IntValue;
        // Color indices are narrowed to byte here, keeping only the low 8 bits.
        info.m_clr_skin_no  = (byte)_args[7].IntValue;
        info.m_clr_hair_no  = (byte)_args[8].IntValue;
        info.m_clr_eye_no   = (byte)_args[9].IntValue;
        info.m_clr_lip_no   = (byte)_args[10].IntValue;
        info.m_voice_no     = (ushort)_args[11].IntValue;
        // Only the text id is stored; the display name is resolved later by PresetName.
        info.m_name_id      = _args[12].StringValue;

        // テーブル登録
        ((GDSCharaMake)_param).m_preset_table.Add((int)info.m_id, info);

        // Each successful tag adds one preset.
        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// CHARA_MAKE_COLOR_LIST_BEG
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_COLOR_LIST_BEG(object _param, ScriptArg[] _args)
    {
        // Requires the number of color types, which is used to set up the color table.
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }

        // カラー数
        int color_num = _args[0].IntValue;
        ((GDSCharaMake)_param).m_color_table.Setup(color_num);

        // CHARA_MAKE_COLOR tags are expected to follow.
        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// CHARA_MAKE_COLOR
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_COLOR(object _param, ScriptArg[] _args)
    {
        // Only the color type is read; the entries come from later COLOR_DATA tags.
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }
        
        // カラー情報
        ColorInfo info  = new ColorInfo();
        // The int is cast straight to ColorType, so values that are not defined members are stored
        // as they are.
        info.m_type     = (ColorType)_args[0].IntValue;

        // テーブル登録
        ((GDSCharaMake)_param).m_color_table.Add((sbyte)info.m_type, info);

        // カラーデータリスト登録用
        ((GDSCharaMake)_param).m_last_color_info = info;

        // Because this ColorInfo is now the target of the following data tags, each COLOR block
        // must be immediately followed by its own data list.
        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// CHARA_MAKE_COLOR_DATA_LIST_BEG
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_COLOR_DATA_LIST_BEG(object _param, ScriptArg[] _args)
    {
        // Requires the entry count for the current color.
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }
        
        // Attaches the list to the ColorInfo from the most recent CHARA_MAKE_COLOR tag.
        ColorInfo color = ((GDSCharaMake)_param).m_last_color_info;
        // A data list that comes before any COLOR tag fails.
        if (color == null) { return ScriptInterpreter.Result.Failure; }

        // The count declared here bounds how many COLOR_DATA entries can be stored; a later list
        // for the same color replaces this array.
        color.m_color_list  = new ColorInfo.ColorData[_args[0].IntValue];
        // Resets the write index so the entries fill the array from slot 0.
        color.m_color_num   = 0;

        // The following COLOR_DATA tags append to this array.
        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// CHARA_MAKE_COLOR_DATA
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_COLOR_DATA(object _param, ScriptArg[] _args)
    {
        // Needs id, r, g, b and item id.
        if (_args.Length < 5) { return ScriptInterpreter.Result.Failure; }
        
        // Entries are written into the ColorInfo most recently registered by CHARA_MAKE_COLOR.
        ColorInfo color = ((GDSCharaMake)_param).m_last_color_info;
        // Fails when no COLOR tag has been seen since the last Clear.
        if (color == null) { return ScriptInterpreter.Result.Failure; }

        // The entry id, which SearchColorData matches within this color type.
        uint    id          = (uint)_args[0].IntValue;
        // r, g and b are kept as ints so that a negative value can be detected before they are
        // narrowed.
        int     r           = _args[1].IntValue;
        int     g           = _args[2].IntValue;
        int     b           = _args[3].IntValue;
        // An item id of 0 makes the color always available.
        uint    item_id     = (uint)_args[4].IntValue;
        // The placeholder is overwritten by one of the two branches below.
        Color32 color32     = new Color32();
        // Any negative component marks a "no color" entry, stored as white with alpha 0, which
        // IsColorNone reports; otherwise the color is opaque, for example (10, 20, 30) becomes
        // (10, 20, 30, 255).
        if (r < 0 || g < 0 || b < 0) { color32 = new Color32(0xFF, 0xFF, 0xFF, 0x00); }
        else                         { color32 = new Color32((byte)r, (byte)g, (byte)b, 0xFF); }
        
        // The ColorData setter packs the Color32 into a single uint.
        ColorInfo.ColorData info    = new ColorInfo.ColorData();
        info.m_id                   = id;
        info.m_color                = color32;
        info.m_item_id              = item_id;

        // テーブル登録
        color.m_color_list[color.m_color_num++] = info;

        // Each successful tag fills one slot and advances m_color_num.
        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// CHARA_MAKE_VOICE_LIST_BEG
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_VOICE_LIST_BEG(object _param, ScriptArg[] _args)
    {
        // Requires the voice count, which is used to set up the voice table.
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }

        // ボイス数
        int voice_num = _args[0].IntValue;
        ((GDSCharaMake)_param).m_voice_table.Setup(voice_num);

        // CHARA_MAKE_VOICE entries are expected next.
        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// CHARA_MAKE_VOICE
    /// </summary>
    private static ScriptInterpreter.Result CHARA_MAKE_VOICE(object _param, ScriptArg[] _args)
    {
        // Needs the packed id and the voice number.
        if (_args.Length < 2) { return ScriptInterpreter.Result.Failure; }
        
        // ボイス情報
        VoiceInfo info      = new VoiceInfo();
        // The packed id (sex*100 + number) is both the key in the table and the source of
        // VoiceInfo.Sex.
        info.m_id           = (uint)_args[0].IntValue;
        // The voice number is stored separately from the number packed into the id.
        info.m_voice_no     = (ushort)_args[1].IntValue;

        // テーブル登録
        ((GDSCharaMake)_param).m_voice_table.Add((int)info.m_id, info);

        // Each successful tag adds one voice.
        return ScriptInterpreter.Result.Success;
    }
}
