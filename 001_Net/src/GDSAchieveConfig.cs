/*
 * Builds the achievement configuration from a script asset and answers lookups and text queries
 * against it. Build clears both collections, creates a TmpBuildParam, runs ScriptInterpreter.Parse
 * with the tag handlers in sm_tag, then drops the TmpBuildParam. Each static handler receives this
 * config as _param and uses the TmpBuildParam to remember the record it created most recently, so
 * tags must come in order: an achievement before its child or detail-list tag, a detail list
 * before its details, and a detail before its reward array. Stored values live in Crypt wrapper
 * fields behind plain properties. Achievement text is built by replacing tags in system text with
 * names looked up from GameDataCommon text tables.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Crypt;

public class GDSAchieveConfig : GDSBase
{
    /// <summary>
    /// Stored in Achievement as a byte, so BEST_ONLY reads back as 0 and ALL_DETAIL as 1.
    /// </summary>
    public enum ACHIEVE_ICON_VIEW  // @enum_add
    {
        BEST_ONLY,
        ALL_DETAIL,
        /// <summary>
        /// ON and BANNER_MENU_SHOW_ONLY_COMPLETED share the value 1 with ALL_DETAIL, so a switch
        /// can only use one of these names, and ToString on the value may return any of them.
        /// </summary>
        ON = ALL_DETAIL, BANNER_MENU_SHOW_ONLY_COMPLETED = ALL_DETAIL,  // 呼び出し側での別名
    }

    /// <summary>
    /// Stored in Achievement as a ushort. The numbering has gaps, so a value read from data may
    /// fall outside the named members and still cast without error.
    /// </summary>
    public enum ACHIEVE_PURPOSE  // @enum_add
    {
        NONE = 0,
        BATTLE_WIN = 1,			// バトル回数。
        MONSTER_TYPE_BATTLE_WIN = 2,      // 指定の部族のモンスター討伐。
        MONSTER_BATTLE_WIN = 3,         // グランボスS討伐。 param => BossID

        JOB_MONSTER_BATTLE_WIN = 0xA,         // 狩人のモンスター討伐。
        JOB_LEVEL = 0xB,        // 狩人レベル。
        JOB_GRANDBOSS_BATTLE_WIN = 0xC, // 狩人のグランボス討伐。

        GATHER_LEVEL = 0xD,        // 素材採取レベル。
        CREATE_LEVEL = 0xE,           // クラフトレベル。

        MERGE = 0xf,                // 合成数。
        COMPOSITION = 0x10,               // 合成主スキル個数。

        CATEGORY_WEAPON_MERGE = 0x11,                // 作成回数(装備：武器。
        CATEGORY_ARMOR_MERGE = 0x12,                // 作成回数(装備：防具。
        JACK_MERGE = 0x13,                // 作成回数(道具。

        UNKNOWN_20 = 0x14,       // ダンジョン踏破回数。
        HAUNT_CLEAR = 0x15,         // 魔物幽霊船踏破回数。
        HAUNT_BUY_JACK = 0x16,       // 周回回数。

        GET_NORMAL_DROP = 0x1e,         // ノーマルレアドロップ。
        GET_RARE_DROP = 0x1f,           // レアドロップ。
        GET_SRARE_DROP = 0x20,          // スーパーレアドロップ。

        FAME_LEVEL = 0x28,                // 名声。
        HAVE_MONEY = 0x29,                // 所持金。
        HAVE_ON_SKILL_RUNE = 0x2A,      // スキル内宝珠取得。param => 宝珠ID
        HAVE_ON_ABILITY_RUNE = 0x2B,    // パッシブ内宝珠取得
        HAVE_RECIPE = 0x2C,              // レシピ入手

        HAVE_IMPORTANT = 0x2d,                // キャラ練習。
        HURE_PARTY = 0x3c,              // 猟団員スカウト。
        HAVE_FRIEND_NUM = 0x3d,              // フレンド申請。
        PRESENT_PRINCESS = 0x3e,             // プレゼント贈答回数。
        RESSURECTION_PRINCESS = 0x3f,             // プレゼント姫ID
        RESSURECTION_PRINCE = 0x40,              // プレゼント王子ID
        RECIVE_REWARD = 0x50,               // 報酬受取り数
		TURTLE_RACE = 0x51,			// かめレースすごいかめ５％当
		PLAY_FORTUNE = 0x52,				// εーΣ(･_･；)占ったでやんす
		TERMINAL = 0x53,				// ようこそ村

		// 呼び出し側での別名
		LOGIN = NONE, ENEMY_FAMILY_WIN = MONSTER_TYPE_BATTLE_WIN, SPECIFIC_ENEMY_WIN = MONSTER_BATTLE_WIN,
		/// <summary>
		/// Each alias repeats an existing value, so a default Achievement, with purpose 0, reads as
		/// both NONE and LOGIN, and a switch may name only one member per value.
		/// </summary>
		SPECIFIC_JOB_BOSS_WIN = JOB_MONSTER_BATTLE_WIN, UPDATE_JOB_LV = JOB_LEVEL, NEW_GRAND_BOSS_WIN_SPECIFIC_JOB = JOB_GRANDBOSS_BATTLE_WIN,
		UPDATE_GATHER_LV = GATHER_LEVEL, UPDATE_CREATE_LV = CREATE_LEVEL, LEVEL_UP_CREATE = CREATE_LEVEL, MARGE = MERGE, SINGLE_COMPO_BP = COMPOSITION,
		SINGLE_PRODUCTION_WEAPON = CATEGORY_WEAPON_MERGE, SINGLE_PRODUCTION_ARMOR = CATEGORY_ARMOR_MERGE, EQUIP_NUMBER = JACK_MERGE,
		DUNGEON_RANK_CLEAR = UNKNOWN_20, MONSTERDEN_ALL_CLEAR = HAUNT_CLEAR, FORMED_FLOOR_ARREGEN = HAUNT_BUY_JACK,
		COMMON_WIN = GET_NORMAL_DROP, RARE_WIN = GET_RARE_DROP, SRARE_WIN = GET_SRARE_DROP, UPDATE_FAME_LV = FAME_LEVEL, GOLD_POSSESSION = HAVE_MONEY,
		ABILITY_ACQUISITION = HAVE_ON_ABILITY_RUNE, ABILITY_RUNE_GET = HAVE_ON_ABILITY_RUNE, RECIPE_GET = HAVE_RECIPE, RIDE_GET = HAVE_IMPORTANT,
		PURPOSE_60 = HURE_PARTY, FRIEND_POINT = HAVE_FRIEND_NUM, FRIEND_EXPERIENCE = PRESENT_PRINCESS,
		PURPOSE_80 = RECIVE_REWARD, PURPOSE_81 = TURTLE_RACE, FORTUNE_TELLING = PLAY_FORTUNE,
    }

    /// <summary>
    /// One entry of the simple achievement list, filled by EASY_ACHIEVE_DATA and given parent IDs
    /// by a following EASY_ACHIEVE_DATA_CHILD tag.
    /// </summary>
    public class EasyAchieve
    {
        public uint id { get { return c_id.Value; } set { c_id.Value = value; } }
        Crypt.cuint c_id = new Crypt.cuint(0);

        public uint quest_id { get { return c_quest_id.Value; } set { c_quest_id.Value = value; } }
        Crypt.cuint c_quest_id = new Crypt.cuint(0);

        public int phase { get { return c_phase.Value; } set { c_phase.Value = value; } }
        Crypt.cint c_phase = new Crypt.cint(0);

        /// <summary>
        /// Set only during Build, and only for entries with phase 0. It counts the phase-0 entries
        /// since the last entry with a nonzero phase. For phases 1,0,0,2,0 it becomes 0,0,1,0,0,
        /// and entries with a nonzero phase keep the default 0.
        /// </summary>
        public int phase_index { get { return c_phase_index.Value; } set { c_phase_index.Value = value; } }
        Crypt.cint c_phase_index = new Crypt.cint(0);

        /// <summary>
        /// Starts as an empty array. EASY_ACHIEVE_DATA_CHILD replaces it with the nonzero IDs from
        /// its arguments.
        /// </summary>
        public Crypt.cArray<Crypt.cuint, uint> parents { get { return c_parents; } set { c_parents = value; } }
        Crypt.cArray<Crypt.cuint, uint> c_parents = new Crypt.cArray<Crypt.cuint, uint>(0);

        public string icon_name { get { return c_icon_name.Value; } set { c_icon_name.Value = value; } }
        public Crypt.cstring c_icon_name = new Crypt.cstring(string.Empty);

        /// <summary>
        /// Filled from the fifth and sixth arguments of EASY_ACHIEVE_DATA.
        /// </summary>
        public Vector2 pos = Vector2.zero;
    }

    /// <summary>
    /// One tier of an Achievement. It is stored in the owner's detail_list by ACHIVE_DATA_DETAIL,
    /// and its reward items are attached afterwards by ACHIVE_DATA_DETAIL_REWARD_ITEM_ARRAY.
    /// </summary>
    public class AchieveDetail
    {
        public class RewardItem
        {
            public uint item_id { get { return c_item_id.Value; } set { c_item_id.Value = value; } }
            Crypt.cuint c_item_id = new Crypt.cuint(0);

            public uint item_num { get { return c_item_num.Value; } set { c_item_num.Value = value; } }
            Crypt.cuint c_item_num = new Crypt.cuint(0);
        }



        public ushort id { get { return c_id.Value; } set { c_id.Value = value; } }
        Crypt.cushort c_id = new Crypt.cushort(0);

        public byte rank { get { return c_rank.Value; } set { c_rank.Value = value; } }
        Crypt.cbyte c_rank = new Crypt.cbyte(0);

        /// <summary>
        /// Per-tier value substituted into &lt;COUNT&gt;, &lt;GOLD&gt;, &lt;ITEM&gt;, &lt;RANK&gt;,
        /// &lt;BOSS&gt; and &lt;LEVEL&gt; by Achievement.ReplaceTagWithDetail.
        /// </summary>
        public uint param { get { return c_param.Value; } set { c_param.Value = value; } }
        Crypt.cuint c_param = new Crypt.cuint(0);

        public string icon_name { get { return c_icon_name.Value; } set { c_icon_name.Value = value; } }
        Crypt.cstring c_icon_name = new Crypt.cstring(string.Empty);

        public uint title_id { get { return c_title_id.Value; } set { c_title_id.Value = value; } }
        Crypt.cuint c_title_id = new Crypt.cuint(0);

        public uint reward_item_name_id { get { return c_reward_item_name_id.Value; } set { c_reward_item_name_id.Value = value; } }
        Crypt.cuint c_reward_item_name_id = new Crypt.cuint(0);

        public void SetRewardItemArray(AchieveDetail.RewardItem[] _item_array) { c_reward_item_array = _item_array; }
        /// <summary>
        /// Logs an error when no reward array was ever attached, but still returns null, so callers
        /// must check for null.
        /// </summary>
        public AchieveDetail.RewardItem[] GetRewardItemArray() 
        {
            if (c_reward_item_array == null) {
                Debug.LogError("[Error]Reward Item Is Error!!!");
            }
            return c_reward_item_array;
        }
        AchieveDetail.RewardItem[] c_reward_item_array = null;


        /// <summary>
        /// A nonzero reward_item_name_id is used as a direct system text ID. At zero, the name is
        /// composed from the first reward item only: its ID is padded to nine digits, so item 1234
        /// becomes "name_000001234". The sys_item_num format then receives the rare colour text as
        /// {0}, the item name as {1} and the count as {2}.
        /// </summary>
        public string GetRewardItemName()
        {
            string value = string.Empty;
            if (c_reward_item_name_id.Value == 0)
            {
                // Without any reward item there is nothing to name, so the result is an empty
                // string.
                if (c_reward_item_array == null || c_reward_item_array.Length == 0) { return string.Empty; }
                AchieveDetail.RewardItem item = c_reward_item_array[0];

                string item_begin_string = "name_" + item.item_id.ToString("000000000");
                string item_rare_string = GameDataCommon.SystemText.SearchTextString("sys_item_rare_color");
                string item_name_string = GameDataCommon.ItemText.SearchNounString(item_begin_string);
                string item_num_string = GameDataCommon.SystemText.SearchTextString("sys_item_num");
                value = string.Format(item_num_string, item_rare_string, item_name_string, item.item_num);
            }
            else
            {
                value = GameDataCommon.SystemText.SearchTextString(c_reward_item_name_id.Value);
            }

            return value;
        }
    }

    /// <summary>
    /// A full achievement: a purpose and its param, the text IDs shared by all tiers, and the tier
    /// list in detail_list.
    /// </summary>
    public class Achievement
    {
        public uint id { get { return c_id.Value; } set { c_id.Value = value; } }
        Crypt.cuint c_id = new Crypt.cuint(0);

        public uint list_id { get { return c_list_id.Value; } set { c_list_id.Value = value; } }
        Crypt.cuint c_list_id = new Crypt.cuint(0);
        public ACHIEVE_PURPOSE purpose { get { return (ACHIEVE_PURPOSE)c_purpose.Value; } set { c_purpose.Value = (ushort)value; } }
        Crypt.cushort c_purpose = new Crypt.cushort(0);

        public ushort variation { get { return c_variation.Value; } set { c_variation.Value = value; } }
        Crypt.cushort c_variation = new Crypt.cushort(0);

        public uint param { get { return c_param.Value; } set { c_param.Value = value; } }
        Crypt.cuint c_param = new Crypt.cuint(0);

        public uint purpose_text_id { get { return c_purpose_text_id.Value; } set { c_purpose_text_id.Value = value; } }
        Crypt.cuint c_purpose_text_id = new Crypt.cuint(0);

        public uint detail_text_id { get { return c_detail_text_id.Value; } set { c_detail_text_id.Value = value; } }
        Crypt.cuint c_detail_text_id = new Crypt.cuint(0);

        public ACHIEVE_ICON_VIEW icon_view { get { return (ACHIEVE_ICON_VIEW)c_icon_view.Value; } set { c_icon_view.Value = (byte)value; } }
        Crypt.cbyte c_icon_view = new Crypt.cbyte(0);

        /// <summary>
        /// Stays null until ACHIVE_DATA_DETAIL_LIST_BEG gives a positive size. Its length is the
        /// declared size, not the number of detail tags actually read.
        /// </summary>
        public AchieveDetail[] detail_list;

        /// <summary>
        /// Linear scan that returns the first tier with a matching id. It returns null when the
        /// list is null or nothing matches.
        /// </summary>
        public AchieveDetail SearchDetail(uint _id)
        {
            if (this.detail_list != null)
            {
                foreach (var detail in detail_list)
                {
                    if (detail.id == _id) { return detail; }
                }
            }

            return null;
        }

        /// <summary>
        /// Only purpose-level tags are replaced here, using the achievement's own param.
        /// </summary>
        public string GetPurposeText()
        {
            GDSText text = GameDataCommon.SystemText;
            string purpose_text = text.SearchTextString(this.purpose_text_id);
            return ReplaceTag(purpose_text, (int)param);
        }

        /// <summary>
        /// All tiers share detail_text_id. Only the tier's param changes the result, and an unknown
        /// tier ID gives an empty string.
        /// </summary>
        public string GetDetailText(uint _detail_id)
        {
            AchieveDetail detail = SearchDetail(_detail_id);
            if (detail == null) { return string.Empty; }

            GDSText text = GameDataCommon.SystemText;
            string detail_text = text.SearchTextString(this.detail_text_id);
            return ReplaceTagWithDetail(detail_text, (int)param, (int)detail.param);
        }

        /// <summary>
        /// Every tag is replaced whatever the purpose, and each lookup runs even when its tag is
        /// absent, because Replace evaluates its argument first. For param 3, &lt;JOB&gt; uses
        /// "job_03" and &lt;DUNGEON&gt; uses "map_d00000003".
        /// </summary>
        string ReplaceTag(string _purpose_text, int _param)
        {
            GDSText text = GameDataCommon.SystemText;
            _purpose_text = _purpose_text.Replace("<TYPE>", text.SearchTextString("monster_type", _param));     // モンスター分類
            _purpose_text = _purpose_text.Replace("<JOB>", text.SearchTextString("job_" + _param.ToString("00")));                  // 狩人の種類
            _purpose_text = _purpose_text.Replace("<PICKING>", text.SearchTextString("picking_type_name", _param));         // 採取の種類。
            _purpose_text = _purpose_text.Replace("<MAKE>", text.SearchTextString("make_pzl_skill_name", _param));          // 作成カテゴリ。
            _purpose_text = _purpose_text.Replace("<WEAPON>", text.SearchTextString("itm_sta_info_weapon", _param));         // 武器の種類。
            _purpose_text = _purpose_text.Replace("<DUNGEON>", text.SearchTextString("map_d" + _param.ToString("00000000"))); // ダンジョン。
            _purpose_text = _purpose_text.Replace("<PURPOSE_PARAM_LEVEL>", _param.ToString());             // パラメータをそのまま埋め込む。

            return _purpose_text;
        }

        /// <summary>
        /// Purpose tags are replaced first with _purpose_param. Every detail tag then uses
        /// _detail_param. With 42, &lt;ITEM&gt; looks up "name_000000042" in item text,
        /// &lt;BOSS&gt; looks up "name_0000042" in chara text, and &lt;COUNT&gt;, &lt;GOLD&gt;,
        /// &lt;RANK&gt; and &lt;LEVEL&gt; become "42".
        /// </summary>
        public string ReplaceTagWithDetail(string _purpose_text, int _purpose_param, int _detail_param)
        {
            GDSText text = GameDataCommon.SystemText;
            GDSText item_text = GameDataCommon.ItemText;
            GDSText chara_text = GameDataCommon.CharaText; 

            _purpose_text = ReplaceTag(_purpose_text, _purpose_param);

            _purpose_text = _purpose_text.Replace("<COUNT>", _detail_param.ToString());     // 討伐数目標
            _purpose_text = _purpose_text.Replace("<GOLD>", _detail_param.ToString());      // 資金目標
            _purpose_text = _purpose_text.Replace("<ITEM>", item_text.SearchNounString("name_" + _detail_param.ToString("000000000")));      // アイテムID
            _purpose_text = _purpose_text.Replace("<RANK>", _detail_param.ToString());      // 作成レアリティ
            _purpose_text = _purpose_text.Replace("<BOSS>", chara_text.SearchNounString("name_" + _detail_param.ToString("0000000")));   // ボスモンスターID
            _purpose_text = _purpose_text.Replace("<LEVEL>", _detail_param.ToString());     // レベルまで（レベル）
            return _purpose_text;
        }
    }


    /// <summary>
    /// Non-null only while Build runs. Every handler dereferences it, so they rely on being called
    /// from inside Parse.
    /// </summary>
    private TmpBuildParam m_TmpBuildParam = null;

    /// <summary>
    /// Keyed by EasyAchieve.id cast to int. Sized by EASY_ACHIEVE_DATA_LIST_BEG before entries are
    /// added.
    /// </summary>
    private GDSBase.Collection<EasyAchieve> m_EasyAchieveList = new GDSBase.Collection<EasyAchieve>();
    public EasyAchieve[] EasyAchieveList { get { return m_EasyAchieveList.Array; } }

    /// <summary>
    /// Keyed by Achievement.id cast to int. Setup runs only when the declared count is positive.
    /// </summary>
    private GDSBase.Collection<Achievement> m_AchievementList = new Collection<Achievement>();
    public Achievement[] AchievementList { get { return m_AchievementList.Array; } }

    /// <summary>
    /// Handler table passed to ScriptInterpreter.Parse. Each handler gets this config as _param and
    /// returns Failure when given too few arguments.
    /// </summary>
    private static readonly ScriptInterpreter.Tag[] sm_tag = new ScriptInterpreter.Tag[] 
	{ 
        new ScriptInterpreter.Tag(EASY_ACHIEVE_DATA_LIST_BEG),
        new ScriptInterpreter.Tag(EASY_ACHIEVE_DATA),
        new ScriptInterpreter.Tag(EASY_ACHIEVE_DATA_CHILD),
        new ScriptInterpreter.Tag(ACHIVE_DATA_LIST_BEG),
        new ScriptInterpreter.Tag(ACHIVE_DATA),
        new ScriptInterpreter.Tag(ACHIVE_DATA_DETAIL_LIST_BEG),
        new ScriptInterpreter.Tag(ACHIVE_DATA_DETAIL),
        new ScriptInterpreter.Tag(ACHIVE_DATA_DETAIL_REWARD_ITEM_ARRAY),
    };

    /// <summary>
    /// Packs an achievement and a tier into one ID. For achievement 12 and tier 3: 100000000 + 1200
    /// + 3 = 100001203. A round trip through GetAchieveID and GetDetailID needs the tier below 100
    /// and the achievement below 1000000.
    /// </summary>
    public static uint GetServerAchieveID(uint _achieve_id, uint _detail_id)
    {
        return 100000000u + (_achieve_id * 100) + _detail_id;
    }
    public static uint GetAchieveID(uint _server_id)
    {
        // Drops the tier digits, then the leading 1. For 100001203: /100 gives 1000012, and
        // %1000000 gives 12.
        return (_server_id / 100) % 1000000;
    }
    public static uint GetDetailID(uint _server_id)
    {
        // Keeps the last two digits: 100001203 gives 3.
        return _server_id % 100;
    }

    /// 検索
    public EasyAchieve SearchEasyAchieve(uint _id) { return m_EasyAchieveList.Search((int)_id); }
    public Achievement SearchAchievement(uint _id) { return m_AchievementList.Search((int)_id); }
    public AchieveDetail SearchAchieveDetail(uint _id, uint _detail_id)
    {
        Achievement achieve = SearchAchievement(_id);
        return (achieve != null) ? achieve.SearchDetail(_detail_id) : null;
    }

    public override void Clear()
    {
        m_EasyAchieveList.Clear();
        m_AchievementList.Clear();
    }

    /// <summary>
    /// Clearing first lets a second Build replace the data instead of adding to it. A fresh
    /// TmpBuildParam makes the phase counter and the last-record pointers start from zero and null.
    /// </summary>
    public override void Build(byte[] _asset_bytes)
    {
        this.Clear();
        m_TmpBuildParam = new TmpBuildParam();
        ScriptInterpreter.Parse(_asset_bytes, this, sm_tag);
        m_TmpBuildParam = null;
    }


    /// <summary>
    /// The first argument is the entry count handed to the collection's Setup.
    /// </summary>
    private static ScriptInterpreter.Result EASY_ACHIEVE_DATA_LIST_BEG(System.Object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }
        ((GDSAchieveConfig)_param).m_EasyAchieveList.Setup(_args[0].IntValue);
        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// Arguments in order: id, quest_id, phase, icon_name, pos.x, pos.y. Because six are required,
    /// the index guards below always pass, and any extra arguments are ignored.
    /// </summary>
    private static ScriptInterpreter.Result EASY_ACHIEVE_DATA(System.Object _param, ScriptArg[] _args)
    {
        if (_args.Length < 6) { return ScriptInterpreter.Result.Failure; }

        
        GDSAchieveConfig achieve = ((GDSAchieveConfig)_param);
        int index = 0;

        EasyAchieve easy_achieve = new EasyAchieve();

        /// 基本
        if (index < _args.Length) { easy_achieve.id = _args[index++].UIntValue; }
        if (index < _args.Length) { easy_achieve.quest_id = _args[index++].UIntValue; }
        if (index < _args.Length) { easy_achieve.phase = _args[index++].IntValue; }
        if (index < _args.Length) { easy_achieve.icon_name = _args[index++].StringValue; }
        if (index < _args.Length) { easy_achieve.pos.x = _args[index++].FloatValue; }
        if (index < _args.Length) { easy_achieve.pos.y = _args[index++].FloatValue; }

        // A nonzero phase restarts the counter, so the next run of phase-0 entries is numbered
        // from 0.
        if (easy_achieve.phase != 0)
        {
            achieve.m_TmpBuildParam.PhaseIndex = 0;
        }
        else
        {
            easy_achieve.phase_index = achieve.m_TmpBuildParam.PhaseIndex++;
        }

        achieve.m_EasyAchieveList.Add((int)easy_achieve.id, easy_achieve);
        // Remembered so that a following EASY_ACHIEVE_DATA_CHILD tag attaches its parents to this
        // entry.
        achieve.m_TmpBuildParam.LastEasyAchieve = easy_achieve;
        return ScriptInterpreter.Result.Success;
    }

    
    /// <summary>
    /// Needs a preceding EASY_ACHIEVE_DATA. At most four parent IDs are read and zeros are dropped,
    /// so arguments 5,0,7 give parents {5,7}. A repeated tag replaces the parents instead of adding
    /// to them.
    /// </summary>
    private static ScriptInterpreter.Result EASY_ACHIEVE_DATA_CHILD(System.Object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }

        GDSAchieveConfig achieve = ((GDSAchieveConfig)_param);
        if (achieve.m_TmpBuildParam.LastEasyAchieve == null) { return ScriptInterpreter.Result.Failure; }

        List<uint> list = new List<uint>();
        int index = 0;

        if (index < _args.Length) { list.Add(_args[index++].UIntValue); }
        if (index < _args.Length) { list.Add(_args[index++].UIntValue); }
        if (index < _args.Length) { list.Add(_args[index++].UIntValue); }
        if (index < _args.Length) { list.Add(_args[index++].UIntValue); }

        list.RemoveAll(x => x == 0);

        // 格納。
        achieve.m_TmpBuildParam.LastEasyAchieve.parents = new cArray<cuint, uint>(list.ToArray());
        return ScriptInterpreter.Result.Success;
    }

    private static ScriptInterpreter.Result ACHIVE_DATA_LIST_BEG(System.Object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }

        int size = _args[0].IntValue;
        // A count of zero or less skips Setup but still counts as success.
        if (size > 0) { ((GDSAchieveConfig)_param).m_AchievementList.Setup(size); }
        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// Eight arguments in order: id, list_id, purpose, variation, param, purpose_text_id,
    /// detail_text_id, icon_view. Variation is narrowed to ushort.
    /// </summary>
    private static ScriptInterpreter.Result ACHIVE_DATA(System.Object _param, ScriptArg[] _args)
    {
        if (_args.Length < 8) { return ScriptInterpreter.Result.Failure; }

        int index = 0;

        Achievement achieve = new Achievement();
        achieve.id = _args[index++].UIntValue;
        achieve.list_id = _args[index++].UIntValue;
        achieve.purpose = (ACHIEVE_PURPOSE)_args[index++].IntValue;
        achieve.variation = (ushort)_args[index++].IntValue;
        achieve.param = _args[index++].UIntValue;
        achieve.purpose_text_id = _args[index++].UIntValue;
        achieve.detail_text_id = _args[index++].UIntValue;
        achieve.icon_view = (ACHIEVE_ICON_VIEW)_args[index++].IntValue;

        GDSAchieveConfig custom = ((GDSAchieveConfig)_param);
        custom.m_AchievementList.Add((int)achieve.id, achieve);
        // Remembered so that the detail-list, detail and reward tags that follow attach to this
        // achievement.
        custom.m_TmpBuildParam.LastAchievement = achieve;

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// Uses the achievement from the last ACHIVE_DATA. A size of zero or less leaves detail_list
    /// untouched and does not reset the slot counter.
    /// </summary>
    private static ScriptInterpreter.Result ACHIVE_DATA_DETAIL_LIST_BEG(System.Object _param, ScriptArg[] _args)
    {
        if (_args.Length < 1) { return ScriptInterpreter.Result.Failure; }

        int size = _args[0].IntValue;
        if (size > 0)
        {
            GDSAchieveConfig custom = ((GDSAchieveConfig)_param);
            custom.m_TmpBuildParam.LastAchievement.detail_list = new AchieveDetail[size];
            custom.m_TmpBuildParam.AchievementDetailIndex = 0;
        }

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// Six arguments in order: id, rank, param, icon_name, title_id, reward_item_name_id. Each
    /// detail goes into the next free slot, in the order the tags appear.
    /// </summary>
    private static ScriptInterpreter.Result ACHIVE_DATA_DETAIL(System.Object _param, ScriptArg[] _args)
    {
        if (_args.Length < 6) { return ScriptInterpreter.Result.Failure; }

        AchieveDetail detail = new AchieveDetail();

        int index = 0;
        detail.id = (ushort)_args[index++].IntValue;
        detail.rank = (byte)_args[index++].IntValue;
        detail.param = _args[index++].UIntValue;
        detail.icon_name = _args[index++].StringValue;
        detail.title_id = _args[index++].UIntValue;
        detail.reward_item_name_id = _args[index++].UIntValue;

        GDSAchieveConfig custom = ((GDSAchieveConfig)_param);
        // Post-increment: after storing, the counter equals the number of tiers stored, which is
        // why the reward handler reads the counter minus one.
        int detail_index = custom.m_TmpBuildParam.AchievementDetailIndex++;
        custom.m_TmpBuildParam.LastAchievement.detail_list[detail_index] = detail;

        return ScriptInterpreter.Result.Success;
    }

    /// <summary>
    /// Reads the arguments as (item_id, item_num) pairs and needs at least five pairs. Pairs with
    /// item ID 0 are skipped, so 101,2,0,0,205,1,0,0,0,0 gives rewards 101×2 and 205×1.
    /// </summary>
    private static ScriptInterpreter.Result ACHIVE_DATA_DETAIL_REWARD_ITEM_ARRAY(System.Object _param, ScriptArg[] _args)
    {
        if (_args.Length < 10) { return ScriptInterpreter.Result.Failure; }

        // それぞれの詰めるデータは二つずつ。
        List<AchieveDetail.RewardItem> list = new List<AchieveDetail.RewardItem>();
        for (int i = 0; i < _args.Length; i += 2)
        {
            uint item_id = _args[i].UIntValue;
            uint item_num = _args[i + 1].UIntValue;

            if (item_id != 0)
            {
                AchieveDetail.RewardItem reward = new AchieveDetail.RewardItem();
                reward.item_id = item_id;
                reward.item_num = item_num;
                list.Add(reward);
            }
        }

        GDSAchieveConfig custom = ((GDSAchieveConfig)_param);

        // 最後に格納したデータインデックスを取得。
        int last_detail_index = custom.m_TmpBuildParam.AchievementDetailIndex - 1;

        // エラー処理。
        if (last_detail_index < 0)
        {
            Debug.LogError("[Error]Achieve Reward Item Data Is Array Index Over");
            return ScriptInterpreter.Result.Failure;
        }

        // Attaches the rewards to the most recently stored tier. A second reward tag for the same
        // tier replaces the first array.
        AchieveDetail detail = custom.m_TmpBuildParam.LastAchievement.detail_list[last_detail_index];
        detail.SetRewardItemArray(list.ToArray());

        return ScriptInterpreter.Result.Success;
    }


    /// <summary>
    /// Shared cursor state for the static handlers during one Parse. It records the last records
    /// created and the running phase and detail counters.
    /// </summary>
    class TmpBuildParam
    {
        public EasyAchieve LastEasyAchieve = null;
        public int PhaseIndex = 0;

        public Achievement LastAchievement = null;
        public int AchievementDetailIndex = 0;
    }
}
