/*
 * Builds the request arguments for one server-side stored script that reads or deletes a player's
 * game data, and parses what it returns, wrapped as a NetAction whose action name is always
 * "execute". The constructor fixes which of three operations runs. The args property turns the
 * matching request object into a "name"/"key"/"args" dictionary. ResponseCallback routes the
 * returned JSON either to ParseGameData, which fills the fields for one GameDataType, or to
 * ParseGameDataField, which answers narrow queries for quests, one dungeon, item lists, charge
 * status or a princess. Both parsers fill nested response structs in place through ref parameters,
 * and hand shared shapes to ApiCommonData and to the dungeon, item and rank-key helpers lower
 * down. Request and response classes come in pairs, and each branch casts m_requestParam to the
 * request class of its action, so the constructor must be given that class.
 */
using System;
using System.Collections.Generic;
using libgss;
using GameDataType = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType;

namespace Net
{
    /// <summary>
    /// ゲーム内データを保存する
    /// </summary>
    public class GameDataStoredAction : NetAction
    {
        //=============================================
        //=============================================
        #region 列挙体、内部クラス定義
        //=============================================
        //=============================================
        public enum ActionName
        {
            /// <summary>
            /// Each member's ToString() is sent as the "key" argument, so renaming a member changes
            /// the value the server receives; delete_game_data sends no "args" entry at all.
            /// </summary>
            delete_game_data,           //!< データの削除  
            /// <summary>
            /// Also carries sub-typed reads: when sub_type is not none, the args property sends
            /// get_gamedata_by_field as the key, while ResponseCallback still parses the reply with
            /// ParseGameData because m_actionName stays get_gamedata_by_name.
            /// </summary>
            get_gamedata_by_name,       //!< ユーザデータ取得(フィールド指定してGET)
            /// <summary>
            /// Takes a RequestParam_get_gamedata_by_field; both the request path strings and the
            /// response parsing for this action are chosen by its GameDataFieldType.
            /// </summary>
            get_gamedata_by_field
        }

        /// <summary>
        /// Has no fields; for this action the args property sends only the script name and the key.
        /// </summary>
        public class RequestParam_delete_game_data : NetAction.RequestParam
        {
        }

        /// <summary>
        /// レスポンス：データの削除
        /// </summary>
        public class ResponseParam_delete_game_data : ActionResult.Response
        {
        }

        /// <summary>
        /// リクエスト：ユーザデータ取得(フィールド指定してGET)パラメータ
        /// </summary>
        public class RequestParam_get_gamedata_by_name : NetAction.RequestParam
        {
            /// <summary>
            /// データ種別
            /// </summary>
            public RequestParam_get_gamedata_by_name.GameDataType game_data_type;
            /// <summary>
            /// サブ種別
            /// </summary>
            public RequestParam_get_gamedata_by_name.GameDataSubType sub_type;
	
            /// <summary>
            /// Narrows a get_gamedata_by_name read to one member of the chosen data type: the args
            /// property appends the member name after a dot, e.g. game_data_type progress_status
            /// with level_up_status sends "progress_status.level_up_status".
            /// </summary>
            public enum GameDataSubType
            {
                /// <summary>
                /// The zero value, so it is the default for a new request; with none the bare data
                /// type name is sent under the get_gamedata_by_name key.
                /// </summary>
                none = 0,
                /// <summary>
                /// Members 1 to 7 are appended verbatim to the field path, so each name has to
                /// match a key that sits under the chosen data type in the server's data.
                /// </summary>
                level_up_status = 1,
                turtle_race = 2,
                boost_effect = 3,
                battle_encounter_info = 4,
                dungeon_progress = 5,
                den_progress = 6,
                skilltip = 7,
                /// <summary>
                /// Adds no suffix; instead two fixed item paths are sent in front of the bare data
                /// type name, making three path entries in all.
                /// </summary>
                charge_common_item = 8,
            }

            /// <summary>
            /// データ種類
            /// </summary>
            public enum GameDataType
            {
                /// <summary>
                /// Member names double as the request field path and as the selector in
                /// ParseGameData's switch, which has a case for every member, so each name has to
                /// match a server field name.
                /// </summary>
                invitation_code,    //!< 招待コード
                /// <summary>
                /// Read from the top-level "gold" key as an int.
                /// </summary>
                gold,               //!< 所持金
                /// <summary>
                /// Fills the equipment array and vehicle, not a field named after this member.
                /// </summary>
                equipment,          //!< 装備品情報	
                /// <summary>
                /// Parsed by Parse_CommonItem from the whole response object into common_item.
                /// </summary>
                common_item,        //!< 一般アイテム	
                /// <summary>
                /// Parsed from the nested "content" object, after the target field is reset to
                /// default.
                /// </summary>
                content,            //!< プレイヤＰＣ情報	
                /// <summary>
                /// Parsed into avatar_info; this is the only type for which a missing object makes
                /// ParseGameData return false.
                /// </summary>
                avatar_information, //!< アバター情報
                gender,             //!< キャラクターの性別情報
                /// <summary>
                /// Fills fellows_list, which is set to null when the array is empty.
                /// </summary>
                fellows,            //!< お仲間情報
                /// <summary>
                /// Parsed from the whole response object rather than from a nested key.
                /// </summary>
                charge_item,        //!< 課金ストアアイテム	
                /// <summary>
                /// Fills stamina, max_stamina, stamina_recovery_time and daimaseki_cd.
                /// </summary>
                behavior_status,    //!< 行動ポイント	
                /// <summary>
                /// Parsed from the nested "quest_status" object, and its entry count is written to
                /// the Unity log.
                /// </summary>
                quest_status,       //!< 受注クエスト情報
                /// <summary>
                /// Fills card_status, fairy_coin_consume_total and item_extra_frame_list.
                /// </summary>
                card_status,        //!< カードステータス
                /// <summary>
                /// The "world_shuffle" object is passed to its parser even when absent.
                /// </summary>
                world_shuffle,      //!< 世界シャッフル情報
                /// <summary>
                /// Parsed into job_status.
                /// </summary>
                battle_job,         //!< 前衛後衛
                bar_message,        //!< たのしいバー: 
                /// <summary>
                /// Fills the LoginBonus struct, whose two times arrive as Unix-second strings.
                /// </summary>
                login_bonus,        //!< ログインボーナス
                /// <summary>
                /// Read from the top level of the response, not from a nested "progress_status"
                /// object.
                /// </summary>
                progress_status,    //!< 進行度
                /// <summary>
                /// Stored as the raw JSON text of the whole response, as battle_skill is.
                /// </summary>
                field_status,       //!< フィールド状態
                dungeon_status,     //!< ダンジョン状態
                /// <summary>
                /// Looked up through a one-element key path and parsed into production_job.
                /// </summary>
                production_job,     //!< 工房ジョブ情報   
                gather_skill,       //!< 採取スキル      
                battle_skill,       //!< 戦闘スキル      
                /// <summary>
                /// Parsed into npc_content only when the "npc_content" object is present.
                /// </summary>
                npc_content,        //!< 友人PCのパーティー情報
                /// <summary>
                /// Here parsed from the whole response, while the by-field query reads a nested
                /// "charge_status" object.
                /// </summary>
                charge_status,      //!< 課金情報
                /// <summary>
                /// Stored in age_code.
                /// </summary>
                age_cd,             //!< 年代コード
                princess_status,		//!< お姫様状態部
                /// <summary>
                /// Only the object's keys are used, each parsed as an int id.
                /// </summary>
                achievement,        //!< 達成条件
                /// <summary>
                /// Becomes a dictionary of per-store parallel key and value arrays.
                /// </summary>
                condition_store,    //!< 条件ストア
                /// <summary>
                /// Parsed into client_context only when present.
                /// </summary>
                client_context,     //!< クライアントコンテキスト
            }
        }

        /// <summary>
        /// レスポンス：ユーザデータ取得(フィールド指定してGET)パラメータ
        /// </summary>
        public class ResponseParam_get_gamedata_by_name : ActionResult.Response
        {
            /// <summary>
            /// 招待コード.
            /// </summary>
            public string invitation_code = string.Empty;
            /// <summary>
            /// 所持金.			
            /// </summary>
            public int gold;
            /// <summary>
            /// 装備品情報			
            /// </summary>
            public ApiCommonData.EquipmentInfo[] equipment;
            /// <summary>
            /// 乗り物種別
            /// </summary>
            public uint vehicle;
            /// <summary>
            /// プレイヤＰＣ情報			
            /// </summary>
            public ApiCommonData.PlayerContentInfo content;
            /// <summary>
            /// 課金ストアアイテム	
            /// </summary>
            public ApiCommonData.ChargeItem charge_item;
            /// <summary>
            /// アイテム
            /// </summary>
            public CommonItemInfo common_item;
            /// <summary>
            /// 課金情報
            /// </summary>
            public ApiCommonData.ChargeStatus charge_status;

            /// <summary>
            /// アバター情報
            /// </summary>
            public ApiCommonData.AvatartInfo avatar_info;
            /// <summary>
            /// 年代コード
            /// </summary>
            public int age_code;
            /// <summary>
            /// 性別情報
            /// </summary>
            public int gender;
            /// <summary>
            /// お仲間情報
            /// </summary>
            public ApiCommonData.NPCInfo[] fellows_list;
            /// <summary>
            /// 所持行動ポイント
            /// </summary>
            public int stamina;         
            /// <summary>
            /// 行動ポイントの最大値
            /// </summary>
            public int max_stamina;
            /// <summary>
            /// 前回の行動ポイント回復時間
            /// </summary>
            public System.DateTime stamina_recovery_time;
            /// <summary>
            /// 前回の大魔石移動したときのエリアコード
            /// </summary>
            public string daimaseki_cd;
            /// <summary>
            /// カードステータス
            /// </summary>
            public ApiCommonData.CardStatus card_status;
            /// <summary>
            /// フェアリーコイン総消費数
            /// </summary>
            public int fairy_coin_consume_total;
            /// <summary>
            /// アイテム拡張枠番号
            /// </summary>
            public int[] item_extra_frame_list;
            /// <summary>
            /// 世界シャッフル情報
            /// </summary>
            public ApiCommonData.WorldShuffleInfo world_shuffle;
            /// <summary>
            /// 職業情報
            /// </summary>
            public ApiCommonData.JobStatus job_status;
            /// <summary>
            /// たのしいバー: メッセージ
            /// </summary>
            public string bar_message;
            /// <summary>
            /// ログインボーナス情報 
            /// </summary>
            public LoginBonus login_bonus;

            /// <summary>
            /// プレイヤクラール進行度情報
            /// </summary>
            public ProgressStatus progress_status;

            /// <summary>
            /// クエストステータス
            /// </summary>
            public ApiCommonData.QuestStatus quest_status;

            /// <summary>
            /// フィールド情報
            /// </summary>
            public string field_status;

            /// <summary>
            /// ダンジョン状態
            /// </summary>
            public DungeonStatus dungeon_status;

            /// <summary>
            /// 工房ジョブ情報
            /// </summary>
            public ApiCommonData.ProductionJobInfo production_job;

            /// <summary>
            /// 採取スキル
            /// </summary>
            public ApiCommonData.GatherSkill gather_skill;

            /// <summary>
            /// 戦闘スキル
            /// </summary>
            public string battle_skill;

            /// <summary>
            /// 友人PC情報
            /// </summary>
            public ApiCommonData.NPCInfo npc_content;

            /// <summary>
            /// クライアントコンテキスト
            /// </summary>
            public ApiCommonData.ClientContextInfo client_context;

            /// <summary>
            /// お姫様状態
            /// </summary>
            public ApiCommonData.PrincessStatus princess_status;

            /// <summary>
            /// 達成条件
            /// </summary>
            public int[] achievement;

            /// <summary>
            /// 条件ストア
            /// </summary>
            public Dictionary<string, ConditionStore> condition_store;



            /// <summary>
            /// 共通アイテム情報
            /// </summary>
            public struct CommonItemInfo
            {
                /// <summary>
                /// 道具袋
                /// </summary>
                public ApiCommonData.ItemInfo pouch;

                /// <summary>
                /// 保管所
                /// </summary>
                public ApiCommonData.ItemInfo strage;

                /// <summary>
                /// 貴重品
                /// </summary>
                public ApiCommonData.ItemImportant[] important;

                /// <summary>
                /// レシピリスト
                /// </summary>
                public ApiCommonData.ItemRecipe[] recipe;
            }

            /// <summary>
            /// どの条件がどんな値で保存されているか取得
            /// </summary>
            public struct ConditionStore
            {
                /// <summary>
                /// 条件のキーの一覧
                /// </summary>
                public string[] keys;
                /// <summary>
                /// 条件の値の一覧
                /// </summary>
                public int[] values;
            }

            /// <summary>
            /// ログインボーナス情報
            /// </summary>
            public struct LoginBonus
            {
                /// <summary>
                /// 最終受領月
                /// </summary>
                public int last_received_days;

                /// <summary>
                /// 最終受領時刻
                /// </summary>
                public System.DateTime last_received_at;

                /// <summary>
                /// 最終SNSボーナス受領時刻
                /// </summary>
                public System.DateTime last_sns_bonus_received_at;
            }

            /// <summary>
            /// ダンジョン状態
            /// </summary>
            public struct DungeonStatus
            {
                /// <summary>
                /// ダンジョン進行状況
                /// </summary>
                public ApiCommonData.Dungeon[] dungeons;
            }

            /// <summary>
            /// プレイヤのクリア進行度情報
            /// </summary>
            public struct ProgressStatus
            {
                /// <summary>
                /// 訪問済みタウン
                /// </summary>
                public VisitedTown[] visited_town;

                /// <summary>
                /// タウン進行状況
                /// </summary>
                public ApiCommonData.TownStatus town_status;

                /// <summary>
                /// 名誉度進行状況
                /// </summary>
                public ApiCommonData.FameStatus fame_status;

                /// <summary>
                /// 戦闘エンカウント情報
                /// </summary>
                public ApiCommonData.BattleEncounterInfo battle_encounter_info;

                /// <summary>
                /// 訪れたわすれな亭のコード
                /// </summary>
                public string recent_location;

                /// <summary>
                /// ダンジョン進行状況
                /// </summary>
                public ApiCommonData.DungeonProgress dungeon_progress;

                /// <summary>
                /// 道しるべの小石進行状況
                /// </summary>
                public ApiCommonData.DungeonProgress dungeon_pointer_stone;

                /// <summary>
                /// モンスター牢獄
                /// </summary>
                public ApiCommonData.MonsterDenFloorInfo den_progress;

                /// <summary>
                /// 採取時エンカウント情報
                /// </summary>
                public GatherEncounter gather_encounter;

                /// <summary>
                /// カメレースの進行状況
                /// </summary>
                public TurtleRace turtle_race;

                /// <summary>
                /// プレイヤLvUp進行情報
                /// </summary>
                public LevelupStatus level_up_status;

                /// <summary>
                /// 宝箱出現による進行情報
                /// </summary>
                public TrBoxStatus treasure_box_status;

                /// <summary>
                /// 戦争開戦条件情報
                /// </summary>
                public RankBossReward rank_boss_reward;

                /// <summary>
                /// 各種ブースト効果
                /// </summary>
                public BoostEffect boost_effect;

                /// <summary>
                /// 武力ルート補正ポイント
                /// </summary>
                public int force_drop_point;

                /// <summary>
                /// Built from the keys of the "visited_town" object: each key becomes town_cd, and
                /// its value, read as Unix seconds, becomes visited_at.
                /// </summary>
                public struct VisitedTown
                {
                    /// <summary>
                    /// タウンコード
                    /// </summary>
                    public string town_cd;
                    /// <summary>
                    /// 訪問日時
                    /// </summary>
                    public System.DateTime visited_at;
                }

                /// <summary>
                /// 採取時エンカウント情報
                /// </summary>
                public struct GatherEncounter
                {
                    /// <summary>
                    /// 採取ポイント
                    /// </summary>
                    public string gather_cd;

                    /// <summary>
                    /// ステータスリスト
                    /// </summary>
                    public int[] status;

                    /// <summary>
                    /// クリア確定数
                    /// </summary>
                    public int clear_count;
                }

                /// <summary>
                /// カメレースの進行状況
                /// </summary>
                public struct TurtleRace
                {
                    /// <summary>
                    /// レース開催日
                    /// </summary>
                    public string date;
                    /// <summary>
                    /// ID結合文字列
                    /// </summary>
                    public string turtle_list_id;
                    /// <summary>
                    /// カメ情報
                    /// </summary>
                    public ApiCommonData.TurtleInfo[] turtle_list;
                    /// <summary>
                    /// 勝率オッズ情報
                    /// </summary>
                    public ApiCommonData.TurtleWinOddsInfo[] odds_s;
                    /// <summary>
                    /// 人気オッズ情報
                    /// </summary>
                    public ApiCommonData.TurtleExactaOddsInfo[] odds_w;
                    /// <summary>
                    /// ベッティング情報
                    /// </summary>
                    public ApiCommonData.TurtleRaceResultInfo result;
                    /// <summary>
                    /// 全制覇時連勝数
                    /// </summary>
                    public int win_count;
                    /// <summary>
                    /// ベット時刻
                    /// </summary>
                    public long betted_at;
                }

                /// <summary>
                /// プレイヤLvUp進行情報
                /// </summary>
                public struct LevelupStatus
                {
                    /// <summary>
                    /// 職業
                    /// </summary>
                    public ApiCommonData.JobType job;
                    /// <summary>
                    /// 現在の経験値
                    /// </summary>
                    public uint current_exp;
                    /// <summary>
                    /// 現在のレベル
                    /// </summary>
                    public int current_level;
                    /// <summary>
                    /// 今回獲得した経験値
                    /// </summary>
                    public int getting_exp;
                    /// <summary>
                    /// 今回獲得したスキルポイント
                    /// </summary>
                    public int getting_skilltip;
                    /// <summary>
                    /// レベルアップしたか
                    /// </summary>
                    public bool level_up;
                    /// <summary>
                    /// 取得指定した職業の持つexp
                    /// </summary>
                    public uint exp;
                    /// <summary>
                    /// スキルポイント
                    /// </summary>
                    public int skilltip;
                    /// <summary>
                    /// レベル
                    /// </summary>
                    public int level;
                    /// <summary>
                    /// HP
                    /// </summary>
                    public int hp;
                    /// <summary>
                    /// MP
                    /// </summary>
                    public int mp;
                }

                /// <summary>
                /// 宝箱出現による進行情報
                /// </summary>
                public struct TrBoxStatus
                {
                    /// <summary>
                    /// 出現アイテムが設置されているLocationID
                    /// </summary>
                    public int location_id;
                    /// <summary>
                    /// 宝箱のランク
                    /// </summary>
                    public int rank;
                    /// <summary>
                    /// 宝箱のランダムアウトプットID
                    /// </summary>
                    public int object_id;
                }

                /// <summary>
                /// 開戦条件情報
                /// </summary>
                public struct RankBossReward
                {
                    /// <summary>
                    /// Filled only when the progress data has a "rank_boss_reward" object;
                    /// otherwise it stays default(DateTime).
                    /// </summary>
                    public DateTime cleared_at;
                    /// <summary>
                    /// Kept as the raw string from the response, with no time conversion.
                    /// </summary>
                    public string receipt_at;
                }

                /// <summary>
                /// 各種ブースト効果
                /// </summary>
                public struct BoostEffect
                {
                    /// <summary>
                    /// Filled only when boost_effect has a "divination" object; unlike the other
                    /// two boosts, its presence is tested with a null check rather than
                    /// JSONHelper.IsAvailable.
                    /// </summary>
                    public struct Divination
                    {
                        public int enemy_group;
                        /// <summary>
                        /// Converted by DataUtil.ToDateTime from a string, not from Unix seconds as
                        /// the login bonus times are.
                        /// </summary>
                        public DateTime start_at;
                    }
                    /// <summary>
                    /// Keeps its previous values when the response has no divination entry.
                    /// </summary>
                    public Divination divination;

                    /// <summary>
                    /// The shared shape of the devils_coin and princess_command boosts, each read
                    /// from a same-named object with "duration" and "start_at" keys.
                    /// </summary>
                    public struct BoostTime
                    {
                        /// <summary>
                        /// Read with JSONHelper.GetInt from the boost's "duration" key.
                        /// </summary>
                        public int duration;
                        public DateTime start_at;
                    }
                    /// <summary>
                    /// Left unchanged when "devils_coin" is unavailable.
                    /// </summary>
                    public BoostTime devils_coin;
                    /// <summary>
                    /// Left unchanged when "princess_command" is unavailable.
                    /// </summary>
                    public BoostTime princess_command;
                }
            }
        }

        /// <summary>
        /// リクエスト：ユーザデータ取得(フィールド指定してGET)パラメータ
        /// </summary>
        public class RequestParam_get_gamedata_by_field : NetAction.RequestParam
        {
            /// <summary>
            /// ゲームデータの種類
            /// </summary>
            public RequestParam_get_gamedata_by_field.GameDataFieldType gamedata_field_type;

            /// <summary>
            /// 特定のクエストの状態を問い合わせるための情報
            /// </summary>
            public RequestParam_get_gamedata_by_field.ReqQuestStatusInfo[] quest;

            /// <summary>
            /// ダンジョンの状態を問い合わせるための情報
            /// </summary>
            public RequestParam_get_gamedata_by_field.ReqDungeonStatusInfo dungeon;

            /// <summary>
            /// ユーザー保有アイテム問い合わせ情報
            /// </summary>
            public RequestParam_get_gamedata_by_field.ReqCommonItemInfo common_item;

            /// <summary>
            /// 課金情報
            /// </summary>
            public RequestParam_get_gamedata_by_field.ReqChargeStatusInfo charge_status;

            /// <summary>
            /// お姫様状態
            /// </summary>
            public ReqPrincessStatus princess_status;

            /// <summary>
            /// ゲームデータ種類
            /// </summary>
            public enum GameDataFieldType
            {
                /// <summary>
                /// Member names are the first segment of every path CreateJSONFromGameDataField
                /// builds, e.g. "quest_status.12", and the selector of ParseGameDataField's switch.
                /// </summary>
                quest_status,
                dungeon_status,
                common_item,
                charge_status,
                princess_status,
            }
            /// <summary>
            /// クエスト状態取得引数用
            /// </summary>
            public struct ReqQuestStatusInfo
            {
                /// <summary>
                /// An id of 0 is skipped both when building the request and when parsing the reply,
                /// so the matching response slot stays default.
                /// </summary>
                public uint quest_id;
            }
            /// <summary>
            /// ダンジョン情報取得引数用
            /// </summary>
            public struct ReqDungeonStatusInfo
            {
                /// <summary>
                /// Sent as the second path segment and used as the lookup key under
                /// "dungeon_status" in the reply; ParseGameDataField also converts it to map_id
                /// with ToLocaionId.
                /// </summary>
                public string map_cd;
                /// <summary>
                /// An optional third path segment; null or empty leaves it out, and the reply
                /// parser does not use it.
                /// </summary>
                public string rank;

                /// <summary>
                /// ダンジョンIDを文字列に変換して格納する
                /// </summary>
                /// <param name="_location_id">ダンジョンID</param>
                public void SetupLocationID(int _location_id)
                {
                    // Turns a numeric dungeon id into the code string that the request path and
                    // the reply lookup both use, and clears rank so that the whole dungeon is
                    // requested.
                    this.map_cd = ApiCommonData.DataUtil.ToFullDungeonCode(_location_id);
                    this.rank = string.Empty;
                }
            }

            /// <summary>
            /// アイテム取得時のリスト種類指定用
            /// </summary>
            public struct ReqCommonItemInfo
            {
                /// <summary>
                /// Each listed type adds one path under common_item, so listing a type twice sends
                /// its path twice.
                /// </summary>
                public enum Type
                {
                    /// <summary>
                    /// Mapped to the path "common_item.pouch.equipment" in
                    /// CreateJSONFromGameDataField.
                    /// </summary>
                    PouchEquipment = 0,     //!< 道具袋：装備品以外
                    /// <summary>
                    /// Mapped to "common_item.pouch".
                    /// </summary>
                    PouchAll = 1,           //!< 道具袋：装備品も含めて全部
                    /// <summary>
                    /// Mapped to "common_item.important", an object of item code keys and counts.
                    /// </summary>
                    Important = 2,          //!< 貴重品
                    /// <summary>
                    /// Mapped to "common_item.recipe_list", which Parse_CommonItem reads as an
                    /// array of item code strings.
                    /// </summary>
                    RecipeList = 3,         //!< レシピリスト
                }

                /// <summary>
                /// Null or empty adds no paths, so the args array is sent empty.
                /// </summary>
                public Type[] type_list;
            }

            /// <summary>
            /// 課金情報
            /// </summary>
            public struct ReqChargeStatusInfo
            {
                /// <summary>
                /// all sends the bare "charge_status" path; any other member is appended, giving
                /// "charge_status.purchased_one_time_products".
                /// </summary>
                public enum Type
                {
                    all,                //!<全て
                    purchased_one_time_products,            //!<購入済みの消費アイテム
                }
                /// <summary>
                /// Defaults to all, the zero value, when left unset.
                /// </summary>
                public Type type;
            }

            /// <summary>
            /// お姫様状態
            /// </summary>
            public struct ReqPrincessStatus
            {
                /// <summary>
                /// お姫様ID
                /// </summary>
                public uint princess_id;
            }
        }
        /// <summary>
        /// クエスト状態取得
        /// </summary>
        public class ResponseParam_get_gamedata_by_field : ActionResult.Response
        {
            /// <summary>
            /// クエスト情報
            /// </summary>
            public ApiCommonData.QuestStatus.QuestInfo[] quest_inf;
            /// <summary>
            /// ダンジョン情報
            /// </summary>
            public ApiCommonData.Dungeon dungeon_inf;
            /// <summary>
            /// アイテム情報
            /// </summary>
            public ResponseParam_get_gamedata_by_name.CommonItemInfo common_item;
            /// <summary>
            /// 課金情報
            /// </summary>
            public ApiCommonData.ChargeStatus charge_status;
            /// <summary>
            /// お姫様状態
            /// </summary>
            public ApiCommonData.PrincessStatus princess_status;
        }
        #endregion

    /// <summary>
    /// 実行するアクション
    /// </summary>
    private ActionName m_actionName;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="_action_name"></param>
    /// <param name="_req"></param>
    public GameDataStoredAction(ActionName _action_name, NetAction.RequestParam _req = null)
    {
        // The action name selects both the args branch and the ResponseCallback branch. _req may
        // be null for delete_game_data, and get_gamedata_by_field turns a null request into a null
        // args object, but get_gamedata_by_name reads the request's fields and needs a
        // RequestParam_get_gamedata_by_name.
        m_actionName = _action_name;
        // Stored in m_requestParam, which the args getter and ResponseCallback cast back to the
        // concrete request class of this action.
        m_requestParam = _req;
    }

    /// <summary>
    /// アクション名
    /// </summary>
    public override string actionName
    {
        get
        {
            // Every operation goes through the same "execute" action; the operation itself is
            // chosen by the "name" and "key" arguments that args builds.
            return "execute";
        }
    }

    /// <summary>
    /// リクエスト引数
    /// </summary>
    public override Dictionary<string, JSONObject> args
    {
        get
        {
            // A new dictionary is built on each read, so changes made to the request object after
            // construction show up in the next read.
            var args_dict = new Dictionary<string, JSONObject>();
            // The script name is fixed for all three operations; only "key" and "args" vary.
            args_dict.Add("name", new JSONObject("GameDataRubyStoredScript"));

            switch (m_actionName)
            {
            case ActionName.get_gamedata_by_name:
                {
                    // Uses as, so a request of another class yields null and the next line throws
                    // NullReferenceException.
                    var req_inf = m_requestParam as RequestParam_get_gamedata_by_name;
                    // A sub-typed read goes to the server's by-field handler: sub_type none sends
                    // the key "get_gamedata_by_name", while for example level_up_status sends
                    // "get_gamedata_by_field".
                    if (req_inf.sub_type == RequestParam_get_gamedata_by_name.GameDataSubType.none)
                    {
                        args_dict.Add("key", new JSONObject(m_actionName.ToString()));
                    }
                    else
                    {
                        args_dict.Add("key", new JSONObject(ActionName.get_gamedata_by_field.ToString()));
                    }

                    // The args value is a JSON array of dotted field paths; this branch always
                    // adds at least one path, the type name alone or the type name with a suffix.
                    var field_json = new JSONObject();
                    string field_name = req_inf.game_data_type.ToString();
                    if (req_inf.sub_type != RequestParam_get_gamedata_by_name.GameDataSubType.none)
                    {
                        // charge_common_item adds the two fixed item paths first and leaves
                        // field_name without a suffix, so the array holds three entries, e.g. the
                        // two literals followed by "common_item" when game_data_type is
                        // common_item.
                        if (req_inf.sub_type == RequestParam_get_gamedata_by_name.GameDataSubType.charge_common_item)
                        {
                            field_json.add("common_item.important.060300031");
                            field_json.add("common_item.pouch.consumption.020200041");
                        }
                        else
                        {
                            // Example: game_data_type progress_status with sub_type turtle_race
                            // gives "progress_status.turtle_race".
                            field_name += "." + req_inf.sub_type.ToString();
                        }
                    }
                    field_json.add(field_name);
                    args_dict.Add("args", field_json);
                }
                break;
            case ActionName.get_gamedata_by_field:
                {
                    // For by-field reads the key is the action name itself.
                    args_dict.Add("key", new JSONObject(m_actionName.ToString()));
                    // A direct cast: null passes through and makes CreateJSONFromGameDataField
                    // return JSONObject.NullObject, while a request of another class throws
                    // InvalidCastException.
                    var req_field_inf = (RequestParam_get_gamedata_by_field)m_requestParam;
                    var field_json = CreateJSONFromGameDataField(req_field_inf);
                    args_dict.Add("args", field_json);
                }
                break;
            default:
                // delete_game_data sends only the script name and the key, with no "args" entry.
                args_dict.Add("key", new JSONObject(m_actionName.ToString()));
                break;
            }

            return args_dict;
        }
    }

    /// <summary>
    /// レスポンス受信時の処理
    /// </summary>
    /// <param name="_json"></param>
    /// <returns></returns>
    public override ActionResult ResponseCallback(JSONObject _json)
    {
        // The outcome is returned as an ActionResult whose responses object is created by the
        // branch for the current action.
        ActionResult result = new ActionResult();
        bool is_ok = true;
        NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
        // error_code starts as is_ok and IsOKCheck may overwrite it through ref; its boolean
        // result stays the final is_ok only for delete_game_data, because the two read branches
        // replace is_ok below.
        is_ok = ActionApi.IsOKCheck(_json, ref error_code);

        switch (m_actionName)
        {
        // Nothing is read from the delete reply; only the is_ok and error_code written after the
        // switch carry information.
        case ActionName.delete_game_data:
            {
                var res_inf = new ResponseParam_delete_game_data();
                result.responses = res_inf;
            }
            break;
        case ActionName.get_gamedata_by_name:
            {
                // IsOKCheck's result is replaced here by ParseGameData's, which is false only for
                // a missing avatar_information object; error_code still holds what IsOKCheck
                // wrote.
                is_ok = true;
                var res_inf = new ResponseParam_get_gamedata_by_name();
                // Only game_data_type matters to parsing; sub_type does not, so a sub-typed read
                // fills the same response fields as a full read of that type.
                var req_inf = m_requestParam as RequestParam_get_gamedata_by_name;
                is_ok = ParseGameData(_json, res_inf, req_inf.game_data_type);
                result.responses = res_inf;
            }
            break;
        case ActionName.get_gamedata_by_field:
            {
                // For by-field reads is_ok ends up true whatever IsOKCheck returned, because
                // ParseGameDataField reports no status; error_code is the only status from
                // IsOKCheck that reaches the result.
                is_ok = true;
                var res_field_inf = new ResponseParam_get_gamedata_by_field();
                var req_field_inf = (RequestParam_get_gamedata_by_field)m_requestParam;
                // The response is a class, so although it is passed by ref, the fields are filled
                // on the same object that is assigned to result.responses on the next line.
                ParseGameDataField(_json, req_field_inf, ref res_field_inf);
                result.responses = res_field_inf;
            }
            break;
        default:
            break;
        }

        // These writes need result.responses to be set, which each of the three ActionName
        // branches does.
        result.responses.is_ok = is_ok;
        result.responses.error_code = error_code;
        return result;
    }

    /// <summary>
    /// レスポンスJson解析(データ種類指定)
    /// </summary>
    /// <param name="_json"></param>
    /// <param name="_out_res"></param>
    /// <param name="_type"></param>
    /// <returns></returns>
    public static bool ParseGameData(JSONObject _json, ResponseParam_get_gamedata_by_name _out_res, RequestParam_get_gamedata_by_name.GameDataType _type)
    {
        // Switches on the requested data type and writes only the fields of that type into
        // _out_res, leaving every other field as it was. It returns false only when the
        // avatar_information object is missing, and true for every other type, even when that
        // type's keys are absent from the reply.
        bool res = true;
        // An alias of _out_res; the response is a class, so writes through it reach the caller's
        // object.
        ResponseParam_get_gamedata_by_name _res_inf = _out_res;

        switch (_type)
        {
        //--- 招待コード
        case GameDataType.invitation_code:
            {
                // The code is kept only if it parses as a 32-bit int: "12345" stays, while "A12",
                // an empty string or a number above int.MaxValue becomes string.Empty.
                _res_inf.invitation_code = JSONHelper.GetString(_json, "invitation_code");
                int code = 0;
                if (!int.TryParse(_res_inf.invitation_code, out code)) {
                    _res_inf.invitation_code = string.Empty;
                }
            }
            break;

        //--- 所持金
        case GameDataType.gold:
            {
                _res_inf.gold = JSONHelper.GetInt(_json, "gold");
            }
            break;

        //--- 装備品情報
        case GameDataType.equipment:
            {
                // When "equipment" is absent, equipment and vehicle keep their earlier values,
                // null and 0 on a new response.
                JSONObject equipment_json = _json.get("equipment");
                if (equipment_json != null) {
                    // Five slots are allocated, but the loop fills indices 0 to 3 for job values 1
                    // to 4, so the slot at index 4 stays default.
                    _res_inf.equipment = new ApiCommonData.EquipmentInfo[5];
                    for (int job_index = 1; job_index < 5; job_index++) {
                        ApiCommonData.JobType job_type = (ApiCommonData.JobType)job_index;
                        // The slot is reset before the lookup, so a job missing from the JSON
                        // leaves an empty EquipmentInfo rather than stale data.
                        _res_inf.equipment[job_index - 1] = default(ApiCommonData.EquipmentInfo);
                        // Each job's object is found by the label LabeledEnum gives the JobType,
                        // not by its enum name or number.
                        JSONObject job_json = equipment_json.get(LabeledEnum.ToLabel(job_type));
                        if (job_json == null) {
                            continue;
                        }
                        ApiCommonData.ParseEquipmentInfoMine(job_json, ref _res_inf.equipment[job_index - 1]);
                    }
                    // vehicle lives inside the equipment object, so it is read only when that
                    // object exists.
                    _res_inf.vehicle = (uint)JSONHelper.GetInt(equipment_json, "vehicle");
                }
            }
            break;

        //--- プレイヤＰＣ情報
        case GameDataType.content:
            {
                JSONObject player_content_json = _json.get("content");
                // Reset to default before parsing, so a new read keeps no fields from an earlier
                // content read on the same response object.
                _res_inf.content = default(ApiCommonData.PlayerContentInfo);
                ApiCommonData.ParsePlayerContentInfo(player_content_json, ref _res_inf.content);
            }
            break;

        //--- 課金ストアアイテム
        case GameDataType.charge_item:
            {
                _res_inf.charge_item = default(ApiCommonData.ChargeItem);
                // Parsed from the whole reply object rather than from a nested "charge_item" key.
                ApiCommonData.ParseChargeItemInfo(_json, ref _res_inf.charge_item);
            }
            break;

        //--- 一般アイテム
        case GameDataType.common_item:
            {
                // Parse_CommonItem returns at once for an unavailable object, so in that case the
                // reset leaves an empty CommonItemInfo.
                _res_inf.common_item = default(ResponseParam_get_gamedata_by_name.CommonItemInfo);
                Parse_CommonItem(_json, ref _res_inf.common_item);
            }
            break;

        //--- 行動ポイント
        case GameDataType.behavior_status:
            {
                // All four behavior values are read from the top level of the reply.
                _res_inf.stamina = JSONHelper.GetInt(_json, "stamina");
                _res_inf.max_stamina = JSONHelper.GetInt(_json, "max_stamina");
                string recovery_time = JSONHelper.GetString(_json, "stamina_recovery_time");
                // The recovery time arrives as a string and is converted by DataUtil.ToDateTime,
                // not read as Unix seconds.
                _res_inf.stamina_recovery_time = ApiCommonData.DataUtil.ToDateTime(recovery_time);
                // The key is "daimaseki", without the _cd ending of the field.
                _res_inf.daimaseki_cd = JSONHelper.GetString(_json, "daimaseki");
            }
            break;

        //--- お仲間情報
        case GameDataType.fellows:
            {
                JSONObject fellows_json = _json.get("fellows");
                if (fellows_json != null) {
                    // An empty fellows array sets fellows_list to null rather than to a
                    // zero-length array, while a missing "fellows" key leaves the field untouched.
                    int fellows_count = JSONHelper.GetArrayCount(fellows_json);
                    if (fellows_count > 0) {
                        _res_inf.fellows_list = new ApiCommonData.NPCInfo[fellows_count];
                        for (int i = 0; i < fellows_count; i++) {
                            // Each element is parsed in place into its array slot through ref.
                            ApiCommonData.ParseNPCInfo(JSONHelper.GetJSONObjectInArray(fellows_json, i), ref _res_inf.fellows_list[i]);
                        }
                    } else {
                        _res_inf.fellows_list = null;
                    }
                }
            }
            break;

        //--- アバター情報
        case GameDataType.avatar_information:
            {
                JSONObject avatar_json = _json.get("avatar_information");
                // The missing-object case is the only path in ParseGameData that returns false;
                // avatar_info then stays unchanged.
                if (avatar_json != null) {
                    ApiCommonData.ParseAvatarInfo(avatar_json, ref _res_inf.avatar_info);
                } else {
                    res = false;
                }
            }
            break;

        //--- 年代コード
        case GameDataType.age_cd:
            {
                _res_inf.age_code = JSONHelper.GetInt(_json, "age_cd");
            }
            break;

        //--- 性別情報
        case GameDataType.gender:
            {
                _res_inf.gender = JSONHelper.GetInt(_json, "gender");
            }
            break;

        //--- 受注クエスト情報
        case GameDataType.quest_status:
            {
                JSONObject quest_status_json = _json.get("quest_status");
                if (quest_status_json != null) {
                    // Writes the entry count of the quest_status object to the Unity console on
                    // every quest read.
                    UnityEngine.Debug.Log("#### OBJ_COUNT: " + quest_status_json.arraySize.ToString());
                    ApiCommonData.ParseQuestStatus(quest_status_json, ref _res_inf.quest_status);
                }
            }
            break;

        //--- カードステータス
        case GameDataType.card_status:
            {
                JSONObject card_status_json = _json.get("card_status");
                if (card_status_json != null) {
                    // The status arrives as an int and is cast straight to CardStatus, so any int
                    // the server sends is stored as is.
                    _res_inf.card_status = (ApiCommonData.CardStatus)JSONHelper.GetInt(card_status_json, "status");
                    _res_inf.fairy_coin_consume_total = JSONHelper.GetInt(card_status_json, "total");
                    // A four-element array is allocated whenever card_status exists, and it stays
                    // all zeros if "extra_frame" is unavailable.
                    _res_inf.item_extra_frame_list = new int[4];
                    JSONObject extra_frame_json = JSONHelper.GetJSONObject(card_status_json, "extra_frame");
                    if (JSONHelper.IsAvailable(extra_frame_json)) {
                        for (int frame_index = 0; frame_index < 4; frame_index++) {
                            ApiCommonData.ItemExtraFrameType frame_type = (ApiCommonData.ItemExtraFrameType)frame_index;
                            // Frames are keyed by ItemExtraFrameType member names for values 0 to
                            // 3, so frame_index 2 reads the key named by (ItemExtraFrameType)2.
                            _res_inf.item_extra_frame_list[frame_index] = JSONHelper.GetInt(extra_frame_json, frame_type.ToString());
                        }
                    }
                }
            }
            break;

        //--- 世界シャッフル情報
        case GameDataType.world_shuffle:
            {
                JSONObject world_shuffle_json = _json.get("world_shuffle");
                // The object is handed to ParseWorldShuffleInfo without a presence check, as
                // battle_job is below.
                ApiCommonData.ParseWorldShuffleInfo(world_shuffle_json, ref _res_inf.world_shuffle);
            }
            break;

        //--- 前衛後衛
        case GameDataType.battle_job:
            {
                JSONObject battle_job_json = _json.get("battle_job");
                // battle_job fills the job_status field; there is no field named battle_job.
                ApiCommonData.ParseJobStatus(battle_job_json, ref _res_inf.job_status);
            }
            break;

        //--- たのしいバー
        case GameDataType.bar_message:
            {
                _res_inf.bar_message = JSONHelper.GetString(_json, "bar_message");
            }
            break;

        //--- ログインボーナス
        case GameDataType.login_bonus:
            {
                // last_received_days is an int, while the two times that follow are strings
                // holding Unix seconds.
                _res_inf.login_bonus.last_received_days = JSONHelper.GetInt(_json, "last_received_days");
                string received_at = JSONHelper.GetString(_json, "last_received_at");
                // An empty or missing value leaves last_received_at at default(DateTime); a
                // non-numeric one parses to 0 and becomes the Unix epoch through FromUnixTime.
                if (!string.IsNullOrEmpty(received_at)) {
                    long unix_time = 0;
                    long.TryParse(received_at, out unix_time);
                    _res_inf.login_bonus.last_received_at = ApiCommonData.DataUtil.FromUnixTime(unix_time);
                }
                // Reuses received_at for the SNS bonus time, with the same handling of empty and
                // non-numeric values.
                received_at = JSONHelper.GetString(_json, "last_sns_bonus_received_at");
                if (!string.IsNullOrEmpty(received_at)) {
                    long sns_unix_time = 0;
                    long.TryParse(received_at, out sns_unix_time);
                    _res_inf.login_bonus.last_sns_bonus_received_at = ApiCommonData.DataUtil.FromUnixTime(sns_unix_time);
                }
            }
            break;

        //--- 進行度
        case GameDataType.progress_status:
            // The whole reply is treated as the progress object, so every key below is expected at
            // the top level; the blocks that follow are independent, and each skips its part when
            // its key is missing.
            JSONObject progress_status_json = _json;

            {
                JSONObject visited_town_json = progress_status_json.get("visited_town");
                // Requires a non-null, available object whose LitJson type is not None before
                // asking for its keys.
                if (visited_town_json != null && visited_town_json.available && visited_town_json.jsonData.GetJsonType() != LitJson.JsonType.None) {
                    string[] town_keys = visited_town_json.Keys;
                    if (town_keys != null && visited_town_json.available && town_keys.Length > 0) {
                        // One slot per key is allocated first; a key whose value is empty leaves
                        // its slot default, with town_cd null.
                        _res_inf.progress_status.visited_town = new ResponseParam_get_gamedata_by_name.ProgressStatus.VisitedTown[town_keys.Length];
                        for (int i = 0; i < town_keys.Length; i++) {
                            string visited_at = JSONHelper.GetString(visited_town_json, town_keys[i]);
                            if (!string.IsNullOrEmpty(visited_at)) {
                                long unix_time = 0;
                                // A non-numeric visit time parses to 0 and yields the Unix epoch
                                // rather than skipping the town.
                                long.TryParse(visited_at, out unix_time);
                                _res_inf.progress_status.visited_town[i].town_cd = town_keys[i];
                                _res_inf.progress_status.visited_town[i].visited_at = ApiCommonData.DataUtil.FromUnixTime(unix_time);
                            }
                        }
                    }
                }
            }

            {
                JSONObject town_status_json = progress_status_json.get("town_status");
                // town_status, fame_status and both dungeon progress fields go to their
                // ApiCommonData parsers even when their keys are missing.
                ApiCommonData.ParseTownStatus(town_status_json, ref _res_inf.progress_status.town_status);

                JSONObject fame_status_json = progress_status_json.get("fame_status");
                ApiCommonData.ParseFameStatus(fame_status_json, ref _res_inf.progress_status.fame_status);

                JSONObject dungeon_progress_json = progress_status_json.get("dungeon_progress");
                ApiCommonData.ParseDungeonProgress(dungeon_progress_json, ref _res_inf.progress_status.dungeon_progress);

                JSONObject pointer_stone_json = progress_status_json.get("dungeon_pointer_stone");
                // dungeon_pointer_stone has the same shape as dungeon_progress and is parsed by
                // the same helper.
                ApiCommonData.ParseDungeonProgress(pointer_stone_json, ref _res_inf.progress_status.dungeon_pointer_stone);

                JSONObject den_progress_json = progress_status_json.get("den_progress");
                // den_progress, battle_encounter_info and recent_location, unlike the four above,
                // are read only when present.
                if (den_progress_json != null) {
                    ApiCommonData.ParseMonsterDenFloorInfo(den_progress_json, ref _res_inf.progress_status.den_progress);
                }

                JSONObject encounter_json = progress_status_json.get("battle_encounter_info");
                if (encounter_json != null) {
                    ApiCommonData.Parse_ProgressStatus_BattleEncounterInfo(encounter_json, ref _res_inf.progress_status.battle_encounter_info);
                }

                JSONObject recent_location_json = progress_status_json.get("recent_location");
                if (recent_location_json != null) {
                    _res_inf.progress_status.recent_location = recent_location_json.toString();
                }
            }

            {
                JSONObject rank_boss_reward_json = progress_status_json.get("rank_boss_reward");
                if (rank_boss_reward_json != null) {
                    // cleared_at is read from the key "cleared_at" inside the
                    // rank_boss_reward object; a missing or non-numeric value converts from Unix
                    // time 0.
                    string cleared_at = JSONHelper.GetString(rank_boss_reward_json, "cleared_at");
                    long unix_time = 0;
                    long.TryParse(cleared_at, out unix_time);
                    _res_inf.progress_status.rank_boss_reward.cleared_at = ApiCommonData.DataUtil.FromUnixTime(unix_time);
                    _res_inf.progress_status.rank_boss_reward.receipt_at = JSONHelper.GetString(rank_boss_reward_json, "receipt_at");
                }
            }

            {
                JSONObject boost_effect_json = progress_status_json.get("boost_effect");
                if (boost_effect_json != null) {
                    // Each boost is optional and parsed on its own; a missing boost keeps its
                    // earlier duration and start time.
                    JSONObject divination_json = boost_effect_json.get("divination");
                    if (divination_json != null) {
                        _res_inf.progress_status.boost_effect.divination.enemy_group = JSONHelper.GetInt(divination_json, "enemy_group");
                        string start_at = JSONHelper.GetString(divination_json, "start_at");
                        _res_inf.progress_status.boost_effect.divination.start_at = ApiCommonData.DataUtil.ToDateTime(start_at);
                    }

                    JSONObject devils_coin_json = boost_effect_json.get("devils_coin");
                    // devils_coin and princess_command are tested with JSONHelper.IsAvailable
                    // rather than the plain null check used for divination.
                    if (JSONHelper.IsAvailable(devils_coin_json)) {
                        _res_inf.progress_status.boost_effect.devils_coin.duration = JSONHelper.GetInt(devils_coin_json, "duration");
                        string start_at = JSONHelper.GetString(devils_coin_json, "start_at");
                        _res_inf.progress_status.boost_effect.devils_coin.start_at = ApiCommonData.DataUtil.ToDateTime(start_at);
                    }

                    JSONObject princess_command_json = boost_effect_json.get("princess_command");
                    if (JSONHelper.IsAvailable(princess_command_json)) {
                        _res_inf.progress_status.boost_effect.princess_command.duration = JSONHelper.GetInt(princess_command_json, "duration");
                        string start_at = JSONHelper.GetString(princess_command_json, "start_at");
                        _res_inf.progress_status.boost_effect.princess_command.start_at = ApiCommonData.DataUtil.ToDateTime(start_at);
                    }
                }
            }

            {
                // Despite its name, turtle_list holds the "turtle_race" object: date, win_count
                // and betted_at come from it directly, the race data from its "result" child and
                // the bet from its "bet" child.
                JSONObject turtle_list = progress_status_json.get("turtle_race");

                if( turtle_list != null ) {
                    _res_inf.progress_status.turtle_race.date = JSONHelper.GetString( turtle_list, "date" );
                    var result_list = turtle_list.get("result");

                    if( result_list != null ) {
                        // turtle_list_id is read from inside "result", not from the race object
                        // itself.
                        _res_inf.progress_status.turtle_race.turtle_list_id  = JSONHelper.GetString( result_list , "turtle_list_id" );

                        // Turtle info has to be parsed before the win odds, because
                        // ParseTurtleWinOddsInfo is handed the freshly filled turtle_list.
                        ApiCommonData.ParseTurtleInfo( result_list , ref _res_inf.progress_status.turtle_race.turtle_list );

                        ApiCommonData.ParseTurtleWinOddsInfo( result_list , _res_inf.progress_status.turtle_race.turtle_list , ref _res_inf.progress_status.turtle_race.odds_s );

                        ApiCommonData.ParseTurtleExactaOddsInfo( result_list , ref _res_inf.progress_status.turtle_race.odds_w );
                    }

                    var bet_list = turtle_list.get("bet");

                    if( bet_list != null ) {
                        // The betting result is parsed only when a "bet" object exists; otherwise
                        // result keeps its earlier value.
                        ApiCommonData.ParseTurtleRaceResultInfo( bet_list , ref _res_inf.progress_status.turtle_race.result );
                    }

                    _res_inf.progress_status.turtle_race.win_count = JSONHelper.GetInt( turtle_list , "win_count" );
                    // betted_at is read with GetInt and widened into the long field.
                    _res_inf.progress_status.turtle_race.betted_at = JSONHelper.GetInt( turtle_list , "betted_at" );
                }
            }

            // Gather encounter data is read only when its object is present; status is read as an
            // int array.
            var gather_encounter = progress_status_json.get("gather_encounter");

            if( gather_encounter != null) {
                _res_inf.progress_status.gather_encounter.gather_cd = JSONHelper.GetString(gather_encounter, "gather_cd");
                _res_inf.progress_status.gather_encounter.clear_count = JSONHelper.GetInt(gather_encounter, "clear_count");
                _res_inf.progress_status.gather_encounter.status = JSONHelper.GetIntArray(gather_encounter, "status");
            }

            {
                var level_up = progress_status_json.get("level_up_status");

                // Level-up data is applied only when the object has a non-empty "job"; otherwise
                // none of its fields change.
                if( level_up != null ) {
                    string job  = JSONHelper.GetString(level_up, "job");

                    if( !string.IsNullOrEmpty( job ) ) {
                        // The job string is mapped back to JobType through its label, the reverse
                        // of the ToLabel used for equipment.
                        _res_inf.progress_status.level_up_status.job = LabeledEnum.ToEnum<ApiCommonData.JobType>( job );

                        string current_exp = JSONHelper.GetString(level_up, "current_exp");

                        // Experience values come as strings and are parsed as uint; a failed parse
                        // sets the field to 0, since TryParse always writes its out argument.
                        uint.TryParse(current_exp, out _res_inf.progress_status.level_up_status.current_exp);

                        _res_inf.progress_status.level_up_status.current_level = JSONHelper.GetInt(level_up, "current_level");
                        _res_inf.progress_status.level_up_status.getting_exp = JSONHelper.GetInt(level_up, "getting_exp");
                        _res_inf.progress_status.level_up_status.getting_skilltip = JSONHelper.GetInt(level_up, "getting_skilltip");
                        _res_inf.progress_status.level_up_status.level_up = JSONHelper.GetBool(level_up, "level_up");

                        string exp = JSONHelper.GetString(level_up, "exp");

                        uint.TryParse(exp, out _res_inf.progress_status.level_up_status.exp);

                        _res_inf.progress_status.level_up_status.level = JSONHelper.GetInt(level_up, "level");
                        _res_inf.progress_status.level_up_status.skilltip = JSONHelper.GetInt(level_up, "skilltip");

                        // hp and mp live in a nested "status" object and keep their earlier values
                        // when it is missing.
                        var status = level_up.get("status");

                        if( status != null ) {
                            _res_inf.progress_status.level_up_status.hp = JSONHelper.GetInt(status, "hp");
                            _res_inf.progress_status.level_up_status.mp = JSONHelper.GetInt(status, "mp");
                        }
                    }
                }
            }

            {
                // location_id is cleared first so that a reply with no box reports 0; rank and
                // object_id are not cleared and keep their earlier values in that case.
                _res_inf.progress_status.treasure_box_status.location_id = 0;

                // The progress object is walked by index, and the first element that holds a
                // "box_cd" key is taken as the box.
                int box_count = JSONHelper.GetArrayCount( progress_status_json ); // 宝箱は複数種類が別々に登録される仕様

                for( int i = 0; i < box_count; i++ ) {
                    var trbox = JSONHelper.GetJSONObjectInArray( progress_status_json , i );

                    if( trbox != null && trbox.contains( "box_cd" ) ) {

                        string map_cd = JSONHelper.GetString( trbox , "map_cd" );
                        string area_cd = JSONHelper.GetString( trbox , "area_cd" );

                        string dungeon_cd = JSONHelper.GetString( trbox , "dungeon_cd" );

                        // Null dungeon and rank codes become empty strings so that the
                        // concatenation and the length checks below work.
                        if( dungeon_cd == null ) {
                            dungeon_cd = string.Empty;
                        }

                        string rank_cd = JSONHelper.GetString( trbox , "rank_cd" );

                        if( rank_cd == null ) {
                            rank_cd = string.Empty;
                        }

                        int location_id = 0;

                        // map_cd, area_cd and dungeon_cd are joined with no separator; the joined
                        // code is converted only when a dungeon code exists.
                        string mapareadungeoncd = map_cd + area_cd + dungeon_cd;

                        if( !string.IsNullOrEmpty( dungeon_cd ) ) {
                            location_id = ApiCommonData.DataUtil.ToLocaionId( mapareadungeoncd );
                        } else {
                            // Without a dungeon code, only the map and area codes decide the id,
                            // through ToAreaID, cast to int.
                            location_id = ( int )ApiCommonData.DataUtil.ToAreaID( map_cd , area_cd );
                        }
                        
                        int rank = 0;

                        // Needs at least three characters; for example "E05R01" gives 5 from its
                        // digits plus 100 for the leading E, 105 in all, and digits that do not
                        // parse leave rank at 0.
                        if( !string.IsNullOrEmpty( rank_cd ) && rank_cd.Length >= 3 ) {
                            // rank_cdの2〜3番目がレベル帯 ( W01R01 => 01 )
                            int.TryParse( rank_cd.Substring( 1 , 2 ) , out rank );

                            // 先頭の文字がEならレベル帯+100してやる
                            if( string.Compare( rank_cd.Substring( 0 , 1 ) , "E" ) == 0 ) {
                                rank += 100;
                            }
                        }
						
                        int object_id = JSONHelper.GetInt(trbox, "object_id");

                        // Only the first matching box is written, and the break below ends the
                        // scan, so later boxes in the array are ignored.
                        _res_inf.progress_status.treasure_box_status.location_id = location_id;
                        _res_inf.progress_status.treasure_box_status.rank = rank;
                        _res_inf.progress_status.treasure_box_status.object_id = object_id;

                        // 最初に見つかったところに宝箱が出現中
                        break;
                    }
                }
            }

            _res_inf.progress_status.force_drop_point = 0;
            // The zero written on the line above is always replaced by this read.
            _res_inf.progress_status.force_drop_point = JSONHelper.GetInt(progress_status_json, "force_drop_point");

            break;

        //--- フィールド状態
        case GameDataType.field_status:
            {
                // field_status keeps the whole reply serialized back to JSON text rather than
                // parsed fields; battle_skill below does the same.
                _res_inf.field_status = _json.toJson();
            }
            break;

        //--- ダンジョン状態
        case GameDataType.dungeon_status:
            {
                JSONObject dungeon_status_json = _json.get("dungeon_status");
                if (dungeon_status_json != null) {
                    // Parse_DungeonStatus allocates one Dungeon per key of this object.
                    Parse_DungeonStatus(dungeon_status_json, ref _res_inf.dungeon_status);
                }
            }
            break;

        //--- 工房ジョブ情報
        case GameDataType.production_job:
            {
                // GetJSONObjectByKeyArray is given a one-element path, so it looks up
                // "production_job" at the top level; gather_skill below uses the same lookup.
                var production_job_json = JSONHelper.GetJSONObjectByKeyArray( _json , new string[]{ "production_job" } );
                ApiCommonData.ParseProductionJob( production_job_json, ref _res_inf.production_job );
            }
            break;

        //--- 採取スキル情報
        case GameDataType.gather_skill:
            {
                var gather_json = JSONHelper.GetJSONObjectByKeyArray( _json , new string[]{ "gather_skill" } );
                ApiCommonData.ParseGatherSkill( gather_json, ref _res_inf.gather_skill );
            }
            break;

        //--- 戦闘スキル情報
        case GameDataType.battle_skill:
            {
                _res_inf.battle_skill = _json.toJson();
            }
            break;

        //--- 友人PC情報
        case GameDataType.npc_content:
            {
                JSONObject content_json = _json.get("npc_content");
                if (content_json != null) {
                    ApiCommonData.ParseNPCInfo(content_json, ref _res_inf.npc_content);
                }
            }
            break;

        //--- 課金情報
        case GameDataType.charge_status:
            {
                // Parsed from the whole reply, whereas ParseGameDataField reads a nested
                // "charge_status" object.
                ApiCommonData.ParseChargeStatus(_json, ref _res_inf.charge_status);
            }
            break;

        //--- クライアント端末のコンテキスト
        case GameDataType.client_context:
            {
                JSONObject client_context_json = _json.get("client_context");
                if (client_context_json != null) {
                    ApiCommonData.ParseClientContextInfo(client_context_json, ref _res_inf.client_context);
                }
            }
            break;

        //--- お姫様状態
        case GameDataType.princess_status:
            {
                var princess_status_json = _json.get("princess_status");
                // Passed on without a presence check, unlike client_context above.
                ApiCommonData.ParsePrincessStatus(princess_status_json, ref _res_inf.princess_status);
            }
            break;

        //--- 達成済み条件
        case GameDataType.achievement:
            {
                JSONObject achievement_json = _json.get("achievement");
                if (achievement_json != null && achievement_json.available) {
                    // Only the keys of the achievement object are used: each is parsed as an int
                    // id and its value is ignored, so keys "3" and "17" give [3, 17], and a
                    // non-numeric key becomes 0.
                    string[] keys = achievement_json.Keys;
                    // No keys leaves achievement unchanged, null on a new response.
                    if (keys != null && keys.Length > 0) {
                        _res_inf.achievement = new int[keys.Length];
                        for (int i = 0; i < keys.Length; i++) {
                            int id = 0;
                            int.TryParse(keys[i], out id);
                            _res_inf.achievement[i] = id;
                        }
                    }
                }
            }
            break;

        //--- 　条件ストア
        case GameDataType.condition_store:
            {
                JSONObject condition_store_json = _json.get("condition_store");
                if (condition_store_json != null && condition_store_json.available) {
                    // The dictionary is created whenever condition_store exists, so an empty
                    // object yields an empty dictionary rather than null.
                    _res_inf.condition_store = new Dictionary<string, ResponseParam_get_gamedata_by_name.ConditionStore>();

                    string[] store_names = condition_store_json.Keys;
                    if (store_names != null && store_names.Length > 0) {
                        for (int i = 0; i < store_names.Length; i++) {
                            ResponseParam_get_gamedata_by_name.ConditionStore store;
                            store = new ResponseParam_get_gamedata_by_name.ConditionStore();

                            // Each store is looked up by its own name inside condition_store.
                            JSONObject store_json = JSONHelper.GetJSONObject(condition_store_json, store_names[i]);

                            if (store_json != null && store_json.available) {
                                // keys and values are parallel arrays: values[i] is the int stored
                                // under keys[i] in that store.
                                string[] store_keys = store_json.Keys;

                                store.keys = new string[store_keys.Length];
                                store.values = new int[store_keys.Length];

                                for (int store_index = 0; store_index < store_keys.Length; store_index++) {
                                    store.keys[store_index] = store_keys[store_index];
                                    store.values[store_index] = JSONHelper.GetInt(store_json, store.keys[store_index]);
                                }
                            }
                            else {
                                // A store whose value is not an available object is still added,
                                // with both arrays null.
                                store.keys = null;
                                store.values = null;
                            }

                            _res_inf.condition_store.Add(store_names[i], store);
                        }
                    }
                }
            }
            break;

        }
        
        return res;
    }


    /// <summary>
    /// リクエストJsonのフィールド指定文字列を作成
    /// </summary>
    /// <param name="_req_field_inf"></param>
    /// <returns></returns>
    public static JSONObject CreateJSONFromGameDataField(RequestParam_get_gamedata_by_field _req_field_inf)
    {
        // Builds the JSON array of dotted paths sent as "args" for by-field reads, one path per
        // requested item, each starting with the GameDataFieldType name; a null request returns
        // JSONObject.NullObject instead of an array.
        if (_req_field_inf == null)
        {
            return JSONObject.NullObject;
        }

        var field_json = new JSONObject();

        switch (_req_field_inf.gamedata_field_type)
        {
        case RequestParam_get_gamedata_by_field.GameDataFieldType.quest_status:
            {
                var quest_req_inf = _req_field_inf.quest;
                // Example: quest ids 5, 0 and 12 give "quest_status.5" and "quest_status.12";
                // quest_id is a uint, so the <= 0 test only skips 0.
                if (quest_req_inf != null && quest_req_inf.Length > 0)
                {
                    for (int i = 0; i < quest_req_inf.Length; i++)
                    {
                        var quest_id = quest_req_inf[i].quest_id;
                        if (quest_id <= 0) { continue; }
                        var tmp_str = _req_field_inf.gamedata_field_type.ToString() + ".";
                        tmp_str += quest_id.ToString();
                        field_json.add(tmp_str);
                    }
                }
            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status:
            {
                // Builds exactly one path, "dungeon_status." followed by map_cd, then "." and rank
                // when rank is set; a null map_cd leaves just "dungeon_status.".
                var tmp_str = _req_field_inf.gamedata_field_type.ToString() + ".";
                tmp_str += _req_field_inf.dungeon.map_cd;
                if (!string.IsNullOrEmpty(_req_field_inf.dungeon.rank))
                {
                    tmp_str += "." + _req_field_inf.dungeon.rank;
                }
                field_json.add(tmp_str);
            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.common_item:
            {
                if (_req_field_inf.common_item.type_list != null
                    && _req_field_inf.common_item.type_list.Length > 0)
                {
                    // A Type value outside the four cases leaves tmp_str as "common_item." with
                    // nothing after the dot, and that path is still added.
                    foreach (var type in _req_field_inf.common_item.type_list)
                    {
                        string tmp_str = _req_field_inf.gamedata_field_type.ToString() + ".";
                        switch (type)
                        {
                        case RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type.PouchAll:
                            tmp_str += "pouch";
                            break;
                        case RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type.PouchEquipment:
                            tmp_str += "pouch.equipment";
                            break;
                        case RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type.Important:
                            tmp_str += "important";
                            break;
                        case RequestParam_get_gamedata_by_field.ReqCommonItemInfo.Type.RecipeList:
                            tmp_str += "recipe_list";
                            break;
                        }
                        field_json.add(tmp_str);
                    }
                }
            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.charge_status:
            {
                var tmp_str = _req_field_inf.gamedata_field_type.ToString();
                // Only a type other than all adds a suffix, e.g. purchased_one_time_products gives
                // "charge_status.purchased_one_time_products".
                if (RequestParam_get_gamedata_by_field.ReqChargeStatusInfo.Type.all != _req_field_inf.charge_status.type)
                {
                    tmp_str += "." + _req_field_inf.charge_status.type.ToString();
                }
                field_json.add(tmp_str);
            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.princess_status:
            {
                var tmp_str = _req_field_inf.gamedata_field_type.ToString();
                // A princess_id of 0 requests the bare "princess_status" path, while for example 3
                // gives "princess_status.3".
                if (_req_field_inf.princess_status.princess_id > 0)
                {
                    tmp_str += "." + _req_field_inf.princess_status.princess_id.ToString();
                }
                field_json.add(tmp_str);
            }
            break;
        }

        // In the quest and item cases the array can come back empty, when every id is 0 or no
        // types are listed.
        return field_json;
    }

    /// <summary>
    /// レスポンスJson解析(フィールド指定)
    /// </summary>
    /// <param name="_json"></param>
    /// <param name="_req_field_inf"></param>
    /// <param name="_res_field_inf"></param>
    public static void ParseGameDataField(JSONObject _json, RequestParam_get_gamedata_by_field _req_field_inf, ref ResponseParam_get_gamedata_by_field _res_field_inf)
    {
        // Fills only the response field that matches the request's field type; nothing is written
        // when the JSON is null or unavailable or the request is null.
        if (null == _json || false == _json.available)
        {
            return;
        }
        if (null == _req_field_inf)
        {
            return;
        }

        switch (_req_field_inf.gamedata_field_type)
        {
        case RequestParam_get_gamedata_by_field.GameDataFieldType.quest_status:
            {
                bool is_no_reset_quest = false;
                JSONObject only_quest_status_json = _json.get("quest_status");
                // Parsing is skipped when the quest_status object is missing or the request lists
                // no quests; the |= gathers both conditions into one flag.
                is_no_reset_quest |= null == only_quest_status_json;

                var quest_req_inf = _req_field_inf.quest;
                is_no_reset_quest |= null == quest_req_inf || !(quest_req_inf.Length > 0);

                if (!is_no_reset_quest)
                {
                    // The response array matches the request array one to one, so quest_inf[i]
                    // answers quest[i]; slots for id 0 or for ids missing from the reply stay
                    // default.
                    _res_field_inf.quest_inf = new ApiCommonData.QuestStatus.QuestInfo[_req_field_inf.quest.Length];
                    for (int i = 0; i < _res_field_inf.quest_inf.Length; i++)
                    {
                        uint quest_id = _req_field_inf.quest[i].quest_id;
                        if (quest_id <= 0) { continue; }

                        // Each quest is found by its decimal id string, the same form
                        // CreateJSONFromGameDataField put in the request path.
                        JSONObject quest_id_json = only_quest_status_json.get(quest_id.ToString());
                        if (null != quest_id_json)
                        {
                            // quest_cd is set before ParseQuestInfo fills the rest of the same
                            // slot.
                            _res_field_inf.quest_inf[i].quest_cd = quest_id.ToString();
                            ApiCommonData.ParseQuestInfo(quest_id_json, ref _res_field_inf.quest_inf[i]);
                        }
                    }
                }
            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status:
            {
                var dungeon_status_json = _json.get("dungeon_status");
                if (null != dungeon_status_json)
                {
                    // The dungeon is found under its map_cd key alone; the requested rank is not
                    // used, so every rank in the returned object is parsed.
                    JSONObject dungeon_json = dungeon_status_json.get(_req_field_inf.dungeon.map_cd);
                    if (null != dungeon_json)
                    {
                        // map_id comes from the request's map_cd, not from the reply.
                        _res_field_inf.dungeon_inf.map_id = ApiCommonData.DataUtil.ToLocaionId(_req_field_inf.dungeon.map_cd);
                        Parse_DungeonStatus_Dungeon(dungeon_json, ref _res_field_inf.dungeon_inf);
                    }
                }
            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.common_item:
            {
                JSONObject common_item_json = _json.get("common_item");

                // Passed on even when absent; Parse_CommonItem returns at once for an unavailable
                // object.
                Parse_CommonItem(common_item_json, ref _res_field_inf.common_item);
            }
            break;

        case RequestParam_get_gamedata_by_field.GameDataFieldType.charge_status:
            {
                JSONObject charge_status_json = _json.get("charge_status");
                // Read from the nested "charge_status" key, unlike ParseGameData, which uses the
                // whole object.
                ApiCommonData.ParseChargeStatus(charge_status_json, ref _res_field_inf.charge_status);
            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.princess_status:
            {
                JSONObject princess_status_json = _json.get("princess_status");
                // Read from the nested "princess_status" key, the same key ParseGameData uses for
                // this data.
                ApiCommonData.ParsePrincessStatus(princess_status_json, ref _res_field_inf.princess_status);
            }
            break;
        }

        return;
    }
    /// <summary>
    /// レスポンスJson解析(フィールド指定)
    /// </summary>
    /// <param name="_json"></param>
    /// <param name="_req_field_inf"></param>
    /// <param name="_res_field_inf"></param>
    public static void ParseGameDataFieldMock(JSONObject _json, RequestParam_get_gamedata_by_field _req_field_inf, ref ResponseParam_get_gamedata_by_field _res_field_inf)
    {
        if (null == _json || false == _json.available)
        {
            return;
        }
        if (null == _req_field_inf)
        {
            return;
        }

        switch (_req_field_inf.gamedata_field_type)
        {
        case RequestParam_get_gamedata_by_field.GameDataFieldType.quest_status:
            {

            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status:
            {

            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.common_item:
            {
            }
            break;

        case RequestParam_get_gamedata_by_field.GameDataFieldType.charge_status:
            {
            }
            break;
        case RequestParam_get_gamedata_by_field.GameDataFieldType.princess_status:
            {
            }
            break;
        }

        return;
    }

    /// <summary>
    /// ダンジョン状態
    /// </summary>
    /// <param name="_json"></param>
    /// <param name="_status"></param>
    public static void Parse_DungeonStatus(JSONObject _json, ref ResponseParam_get_gamedata_by_name.DungeonStatus _status)
    {
        // Turns an object keyed by dungeon code into one Dungeon per key: the key gives map_id
        // through ToLocaionId, and its value is parsed by Parse_DungeonStatus_Dungeon. If a guard
        // fails, dungeons stays unchanged.
        if (!JSONHelper.IsAvailable(_json)) { return; }
        if (!_json.IsObject) { return; }
        // arraySize serves as the entry count of the object; zero entries return without
        // allocating.
        if (_json.arraySize <= 0) { return; }
        
        _status.dungeons = new ApiCommonData.Dungeon[_json.arraySize];

        // key毎にダンジョン解析     例）　W01_E01
        string[] keys = _json.Keys;
        for (int i = 0; i < _status.dungeons.Length; i++)
        {
            var locaion_id = ApiCommonData.DataUtil.ToLocaionId(keys[i]);
            _status.dungeons[i].map_id = locaion_id;

            // Key i and element i have to refer to the same entry, because the map id comes from
            // Keys[i] while the data comes from the i-th element.
            Parse_DungeonStatus_Dungeon(JSONHelper.GetJSONObjectInArray(_json, i), ref _status.dungeons[i]);
        }
    }
    /// <summary>
    /// ダンジョン状態 ダンジョン
    /// </summary>
    /// <param name="_json"></param>
    /// <param name="_dungeon"></param>
    public static void Parse_DungeonStatus_Dungeon(JSONObject _json, ref ApiCommonData.Dungeon _dungeon)
    {
        // Parses one dungeon object, whose keys are "retry_wait", "dungeon_lotset" and one key per
        // rank beginning with R for normal or E for event; keys of any other form are ignored by
        // the loop.
        if (!JSONHelper.IsAvailable(_json)) { return; }
        if (!_json.IsObject) { return; }
        if (_json.arraySize <= 0) { return; }

        // retry_wait is read before the key scan, which then classifies "retry_wait" as None,
        // because the rank check is case-sensitive and looks for an uppercase R.
        _dungeon.retry_wait = JSONHelper.GetInt(_json, "retry_wait");

        // key一覧取得
        string[] keys = _json.Keys;

        // dungeon_lotset以外なら、ランク情報
        List<string> exist_rank_key_list = new List<string>();
        // The three lists are filled together, so index i holds the key, id and type of the same
        // rank.
        List<int> exist_rank_id_list = new List<int>();
        List<ApiCommonData.Dungeon.Rank.Type> exist_rank_type_list = new List<ApiCommonData.Dungeon.Rank.Type>();

        for (int i = 0; i < _json.arraySize; i++)
        {
            var rank_type = GetDungeonRankTypeFromKeyName(keys[i]);
            if (rank_type != ApiCommonData.Dungeon.Rank.Type.None) {
                exist_rank_key_list.Add(keys[i]);
                exist_rank_id_list.Add(GetDungeonRankIdFromKeyName(keys[i]));
                exist_rank_type_list.Add(rank_type);
            }
            else if (keys[i] == "dungeon_lotset") {
                // The lot set is parsed as soon as its key is met, so it is filled even when the
                // dungeon has no ranks.
                Parse_DungeonStatus_Dungeon_LotSet(_json.get(keys[i]), ref _dungeon.lot_set);
            }
        }

        if (exist_rank_key_list.Count <= 0)
        {
            // No rank keys leaves ranks unchanged, null on a new Dungeon.
            return;
        }

        // ranks keeps the order in which the keys were met, e.g. keys R01, dungeon_lotset and E02
        // give ranks Normal 1 and Event 2.
        _dungeon.ranks = new ApiCommonData.Dungeon.Rank[exist_rank_key_list.Count];

        // ランク毎に情報解析
        for (int i = 0; i < _dungeon.ranks.Length; i++)
        {
            _dungeon.ranks[i].id = exist_rank_id_list[i];
            _dungeon.ranks[i].type = exist_rank_type_list[i];
            // Each rank is read from the key saved for it, not by position, so skipped keys do not
            // shift the data.
            Parse_DungeonStatus_Dungeon_Rank(_json.get(exist_rank_key_list[i]), ref _dungeon.ranks[i]);
        }
    }

    /// <summary>
    /// ダンジョン状態 ランク
    /// </summary>
    /// <param name="_json"></param>
    /// <param name="_rank"></param>
    public static void Parse_DungeonStatus_Dungeon_Rank(JSONObject _json, ref ApiCommonData.Dungeon.Rank _rank)
    {
        // Fills one rank's counters and, when present, its progress, route and floor blocks;
        // missing sub-objects leave their fields as they were.
        if (!JSONHelper.IsAvailable(_json)) { return; }
        if (!_json.IsObject) { return; }
        if (_json.arraySize <= 0) { return; }

        _rank.first_clear_at = JSONHelper.GetString(_json, "first_clear_at");
        _rank.perfect_bonus_count = JSONHelper.GetInt(_json, "perfect_bonus_count");
        _rank.clear_count = JSONHelper.GetInt(_json, "clear_count");
        _rank.rank_status = JSONHelper.GetInt(_json, "rank_status");
        // The progress counters are read only when "rank_progress" exists; route data sits one
        // level deeper under "route_info".
        JSONObject temp_json = _json.get("rank_progress");
        if (temp_json != null)
        {
            _rank.rank_progress.kill_count = JSONHelper.GetInt(temp_json, "kill_count");
            _rank.rank_progress.defeat_count = JSONHelper.GetInt(temp_json, "defeat_count");
            _rank.rank_progress.give_up_count = JSONHelper.GetInt(temp_json, "give_up_count");
            _rank.rank_progress.continue_count = JSONHelper.GetInt(temp_json, "continue_count");
            _rank.rank_progress.escape_count = JSONHelper.GetInt(temp_json, "escape_count");
            _rank.rank_progress.gain_exp = JSONHelper.GetInt(temp_json, "gain_exp");
            _rank.rank_progress.gain_gold = JSONHelper.GetInt(temp_json, "gain_gold");
            _rank.rank_progress.total_item_count = JSONHelper.GetInt(temp_json, "total_item_count");
            _rank.rank_progress.total_rare_item_count = JSONHelper.GetInt(temp_json, "total_rare_item_count");
            {
                JSONObject route_info_json = temp_json.get("route_info");
                if (route_info_json != null) {
                    long seed = 0;
                    // Seeds arrive as strings and are parsed as long; a failed parse gives 0.
                    long.TryParse( JSONHelper.GetString( route_info_json, "route_seed" ) , out seed );
                    _rank.rank_progress.route_info.route_seed = seed;
                    // route_array, route_status_array and route_progress are read as separate int
                    // arrays from the same route object.
                    _rank.rank_progress.route_info.route_array = JSONHelper.GetIntArray(route_info_json, "route_array");
                    _rank.rank_progress.route_info.route_status_array = JSONHelper.GetIntArray(route_info_json, "route_status_array");
                    _rank.rank_progress.route_info.route_progress = JSONHelper.GetIntArray(route_info_json, "route_progress");

                    // ルートクリアの採取情報
                    {
                        // Route-clear gather data has the same keys as the progress gather
                        // encounter, plus a "statuses" array.
                        JSONObject route_clear_gather_json = route_info_json.get("route_clear_gather");

                        if(route_clear_gather_json != null) {
                            _rank.rank_progress.route_info.route_clear_gather.gather_cd = JSONHelper.GetString(route_clear_gather_json, "gather_cd");
                            _rank.rank_progress.route_info.route_clear_gather.status = JSONHelper.GetIntArray(route_clear_gather_json, "status");
                            _rank.rank_progress.route_info.route_clear_gather.clear_count = JSONHelper.GetInt(route_clear_gather_json, "clear_count");
                            _rank.rank_progress.route_info.route_clear_gather.statuses = JSONHelper.GetIntArray(route_clear_gather_json, "statuses");
                        }
                    }
                    // 生成フロア情報
                    {
                        JSONObject floor_info_json = route_info_json.get("floor_info");
                        if (floor_info_json != null) {
                            long floor_seed = 0;
                            long.TryParse( JSONHelper.GetString( floor_info_json, "floor_seed" ) , out floor_seed );

                            _rank.rank_progress.route_info.floor_info.floor_seed = floor_seed;

                            JSONObject floor_array_json = floor_info_json.get("floor_array");

                            if (JSONHelper.IsAvailable(floor_array_json) && floor_array_json.IsArray && floor_array_json.arraySize > 0)
                            {
                                // Each row holds four ints and rows are indexed by floor, so a row
                                // that is unavailable stays all zeros.
                                int[,] floor_array = new int[floor_array_json.arraySize, 4];

                                for (int i = 0; i < floor_array_json.arraySize; i++)
                                {
                                    JSONObject content_json = floor_array_json.get(i);
                                    if (!JSONHelper.IsAvailable(content_json))
                                    {
                                        // 取得に失敗していたら何もしない
                                        continue;
                                    }
                                    floor_array[i, 0] = JSONHelper.GetInt(content_json, 0);
                                    floor_array[i, 1] = JSONHelper.GetInt(content_json, 1);
                                    floor_array[i, 2] = JSONHelper.GetInt(content_json, 2);
                                    floor_array[i, 3] = JSONHelper.GetInt(content_json, 3);

                                    // The same array is assigned for every available row, so
                                    // floor_array is set once any row parses and stays unchanged
                                    // if none does.
                                    _rank.rank_progress.route_info.floor_info.floor_array = floor_array;
                                }
                            }

                            JSONObject floor_progress_json = floor_info_json.get("floor_progress");

                            if (JSONHelper.IsAvailable(floor_progress_json) && floor_progress_json.IsArray && floor_progress_json.arraySize > 0)
                            {
                                // Progress rows have three columns and are filled and assigned the
                                // same way as floor_array.
                                int[,] floor_progress = new int[floor_progress_json.arraySize, 3];

                                for (int i = 0; i < floor_progress_json.arraySize; i++)
                                {
                                    JSONObject content_json = floor_progress_json.get(i);
                                    if (!JSONHelper.IsAvailable(content_json))
                                    {
                                        // 取得に失敗していたら何もしない
                                        continue;
                                    }
                                    floor_progress[i, 0] = JSONHelper.GetInt(content_json, 0);
                                    floor_progress[i, 1] = JSONHelper.GetInt(content_json, 1);
                                    floor_progress[i, 2] = JSONHelper.GetInt(content_json, 2);

                                    _rank.rank_progress.route_info.floor_info.floor_progress = floor_progress;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// ダンジョン状態 抽選セット
    /// </summary>
    /// <param name="_json"></param>
    /// <param name="_lotset"></param>
    public static void Parse_DungeonStatus_Dungeon_LotSet(JSONObject _json, ref ApiCommonData.Dungeon.LotSet _lotset)
    {
        // Only the "by_fairy_coin" object is read; its updated_at string holds Unix seconds,
        // converted with FromUnixTimeJP.
        if (!JSONHelper.IsAvailable(_json)) { return; }
        if (!_json.IsObject) { return; }
        if (_json.arraySize <= 0) { return; }

        // ダンジョン開始時にダイスした情報
        JSONObject by_ticket_json = JSONHelper.GetJSONObject(_json, "by_fairy_coin");
        if (by_ticket_json != null && by_ticket_json.available)
        {
            _lotset.by_fairy_coin.dairy_count = JSONHelper.GetInt(by_ticket_json, "dairy_count");
            string updated_at = JSONHelper.GetString(by_ticket_json, "updated_at");
            if (!string.IsNullOrEmpty(updated_at)) {
                long unix_time = long.MinValue;
                // update_at changes only when the string parses; a missing or non-numeric value
                // keeps the earlier time.
                if (long.TryParse(updated_at, out unix_time)) {
                    _lotset.by_fairy_coin.update_at = ApiCommonData.DataUtil.FromUnixTimeJP(unix_time);
                }
            }
        }
    }

    /// <summary>
    /// 保有アイテム情報解析
    /// </summary>
    /// <param name="_json"></param>
    /// <param name="_common_item"></param>
    public static void Parse_CommonItem(JSONObject _json, ref ResponseParam_get_gamedata_by_name.CommonItemInfo _common_item)
    {
        // Fills the pouch, storage, important and recipe parts from one common_item object; each
        // part is handled on its own, so a missing important or recipe part keeps its earlier
        // value.
        if (!JSONHelper.IsAvailable(_json)) { return; }

        // お道具袋
        ApiCommonData.ParseItemInfo(_json.get("pouch"), ref _common_item.pouch);

        // 保管所
        ApiCommonData.ParseItemInfo(_json.get("storage"), ref _common_item.strage);

        // 貴重品
        var important_json = _json.get("important");
        // Important items come as an object that maps item code keys to counts, e.g. {"101": 3}
        // gives item_cd 101 and num 3.
        if (null != important_json
            && null != important_json.Keys
            && important_json.Keys.Length > 0)
        {
            var keys = important_json.Keys;

            _common_item.important = new ApiCommonData.ItemImportant[keys.Length];

            for (int i = 0; i < keys.Length; i++)
            {
                ApiCommonData.ItemImportant i_rec;
                i_rec = new ApiCommonData.ItemImportant();
                // int.Parse throws FormatException on a non-numeric key, unlike the TryParse used
                // for recipe codes.
                i_rec.item_cd = int.Parse(keys[i]);
                i_rec.num = JSONHelper.GetInt(important_json, keys[i]);
                _common_item.important[i] = i_rec;
            }
        }

        // レシピリスト
        var recipe_list_json = _json.get("recipe_list");
        if (recipe_list_json != null
            && recipe_list_json.IsArray
            && recipe_list_json.arraySize > 0)
        {
            // The recipe list is an array of code strings; each becomes an ItemRecipe whose num is
            // always 1, and a code that does not parse becomes 0.
            _common_item.recipe = new ApiCommonData.ItemRecipe[recipe_list_json.arraySize];
            for (int i = 0; i < recipe_list_json.arraySize; i++)
            {
                string code_str = JSONHelper.GetString(recipe_list_json, i);
                int.TryParse(code_str, out _common_item.recipe[i].item_cd);
                _common_item.recipe[i].num = 1;
            }
        }
    }

    /// <summary>
    /// ダンジョン状態 ダンジョンランクキー情報から該当Keyのダンジョンランクの種類を取得
    /// </summary>
    /// <param name="_key_name"></param>
    /// <returns></returns>
    public static ApiCommonData.Dungeon.Rank.Type GetDungeonRankTypeFromKeyName(string _key_name)
    {
        // Classifies a key by its first character only: "R01" is Normal and "E02" is Event, while
        // null, empty or anything else, lowercase r included, is None.
        if (null == _key_name || _key_name.Length < 1)
        {
            return ApiCommonData.Dungeon.Rank.Type.None;
        }

        if (_key_name[0] == 'R')
        {
            return ApiCommonData.Dungeon.Rank.Type.Normal;
        }
        if (_key_name[0] == 'E')
        {
            return ApiCommonData.Dungeon.Rank.Type.Event;
        }

        return ApiCommonData.Dungeon.Rank.Type.None;
    }

    /// <summary>
    /// ダンジョン状態 ダンジョンランクキー情報から該当Keyのダンジョンランクのidを取得
    /// </summary>
    /// <param name="_key_name"></param>
    /// <returns></returns>
    public static int GetDungeonRankIdFromKeyName(string _key_name)
    {
        // Strips R and E from both ends and parses the rest: "R01" gives 1 and "E12" gives 12,
        // while a null key or a remainder that is not a number gives 0.
        if (null == _key_name)
        {
            return 0;
        }

        //R/Eのどちらかしかない想定
        char[] trimChars = { 'R', 'E' };
        // Trim removes these characters from both ends in any mix, so "RE5" also gives 5.
        string trimStr = _key_name.Trim(trimChars);
        int id = 0;
        int.TryParse(trimStr, out id);
        return id;
    }
    }
}
