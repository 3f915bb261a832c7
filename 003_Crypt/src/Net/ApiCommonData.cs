/*
 * Holds the data shapes the client exchanges with its game server, and the static routines that
 * move them between libgss JSONObject trees and those structs. Each Parse method takes a
 * JSONObject and a ref target and fills fields through JSONHelper getters; most return early and
 * leave the target as it was when the input is null, unavailable or empty. Composite parsers such
 * as ParseNPCInfo, ParseRankProgressInfo and ParseGatherEncountInfo hand each nested object to a
 * narrower parser. The CreateJSON and ToJson methods run the other way, and most of them drop a
 * key whose source array is empty. DataUtil converts between the server's string codes (nine-digit
 * item codes, map, area, dungeon, rank and gather codes) and the client's integers and enums. Most
 * types are structs, so parsers write through ref paths and array elements rather than through
 * local copies.
 */
using System;
using UnityEngine;
using libgss;

namespace Net
{
	//API ログで検索する場合のキーワード
	// : a-common-data
	public partial class ApiCommonData
	{
        /// <summary>
        /// Row count of EnemyGroupPatternTable, and the upper bound GetEnemyGroupPatternIndex
        /// accepts for a one-based server index, so table and check stay in step when this value
        /// changes.
        /// </summary>
        public const int EnemyGroupPatternNum = 6;

		/// <summary>
		/// Empty constructor; the members here are constants, statics and nested types, so an
		/// instance carries no state of its own.
		/// </summary>
		public ApiCommonData(){}

        /// <summary>
        /// Six rows, indexed 0 to 5, which is exactly the range GetEnemyGroupPatternIndex returns
        /// for valid input. Rows 0 and 3 are zero-filled arrays of length 3 and 2, while the others
        /// list explicit values, for example row 2 is {0, 1, 2}.
        /// </summary>
        public static int[][] EnemyGroupPatternTable = new int[EnemyGroupPatternNum][] { 
            /* 0 */new int[3],
            /* 1 */new int[] {0, 0, 1},
            /* 2 */new int[] {0, 1, 2},
            /* 3 */new int[2],
            /* 4 */new int[] {0, 1},
            /* 5 */new int[] {0}
        };

		#region QuestStatus

        /// <summary>
        /// クエスト状態管理構造体
        /// </summary>
        public struct QuestStatus
        {
            /// <summary>
            /// Filled by ParseQuestStatus with one entry per numeric key of the quest object; stays
            /// null when the object has no numeric keys.
            /// </summary>
            public QuestInfo[] quest_info_list;

            /// <summary>
            /// クエスト情報構造体
            /// </summary>
            public struct QuestInfo
            {
                /// <summary>
                /// Set from the JSON key the quest was stored under, not from a field inside the
                /// quest object.
                /// </summary>
                public string quest_cd;
                public int clear_count;
                /// <summary>
                /// phase_no comes from the nested "phase.phase_no" value; nmq_info inside it is
                /// only built when a "phase" object exists.
                /// </summary>
                public QuestPhase phase;
                public QuestState state;
                /// <summary>
                /// Category read from "quest_kind" through DataUtil.IndexToQuestType, so a server
                /// value of 0 becomes NMQ; when the key is missing it is None.
                /// </summary>
                public QuestType type;
                /// <summary>
                /// Goal category cast straight from the integer "quest_type"; GetDeliveryInfo only
                /// works when this equals Delivery.
                /// </summary>
                public QuestPurposeType quest_type;
                /// <summary>
                /// to_defeat, achieved and quest_goal are parsed the same way by
                /// ParseQuestPurposeList and stay null when the server sends no entries.
                /// </summary>
                public QuestPurpose[] to_defeat;
                public QuestPurpose[] achieved;
                /// <summary>
                /// Read from the short key "cl".
                /// </summary>
                public int combat_level;
                public QuestSkillInfo[] skill_level;
                public QuestDestination quest_destination;
                public QuestPurpose[] quest_goal;
                /// <summary>
                /// For NMQ quests this comes from "quest_place_cd"; for every other type it comes
                /// from "town_cd".
                /// </summary>
                public string town_cd;
                /// <summary>
                /// Parsed with DataUtil.ToDateTime, so an empty or unreadable value yields
                /// DateTime.MinValue rather than an exception.
                /// </summary>
                public DateTime update_at;

                // 運送情報
                public DeliveryInfo GetDeliveryInfo()
                {
                    // Builds delivery details from the goal list: null unless this is a Delivery
                    // quest with at least two goals, the first goal being the item to carry and
                    // the second naming the receiving NPC.
                    if (quest_type != QuestPurposeType.Delivery) return null;
                    if (quest_goal == null) return null;
                    if (quest_goal.Length < 2) return null;
                    // item is a struct field, so its members can be set directly without
                    // constructing it first.
                    DeliveryInfo info = new DeliveryInfo();
                    info.town_cd = quest_destination.town_cd;
                    // The item id arrives as a string; a value that does not parse leaves item_cd
                    // at 0.
                    int.TryParse(quest_goal[0].ig_item_id, out info.item.item_cd);
                    info.item.num = quest_goal[0].ig_num;
                    // The second goal's ig_item_id holds the target NPC number rather than an
                    // item; unparsable text gives 0.
                    int.TryParse(quest_goal[1].ig_item_id, out info.target_npc);
                    return info;
                }

                /// <summary>
                /// 運送クエスト情報構造体
                /// </summary>
                public class DeliveryInfo
                {
                    /// <summary>
                    /// Taken from quest_destination, not from the quest's own town_cd.
                    /// </summary>
                    public string town_cd;
                    public int target_npc;
                    /// <summary>
                    /// Item code and count taken from the first goal entry.
                    /// </summary>
                    public ItemConsume item;
                };
            };
        };

        /// <summary>
        /// クエストフェーズ構造体
        /// </summary>
        public struct QuestPhase
        {
            /// <summary>
            /// Current phase number, read from "phase" then "phase_no" in one key path.
            /// </summary>
            public int phase_no;

            /// <summary>
            /// Reference type, so QuestPhase.nmq_info stays null unless ParseQuestInfo finds a
            /// "phase" object, which it does for any quest type, not only NMQ.
            /// </summary>
            public class NMQBonusInfo
            {
                public int base_level;
                public int requester_cd;
                public QuestBonus[] reward;
                /// <summary>
                /// reward and bonus are both filled by ParseQuestBonusList and keep their one-based
                /// JSON keys as zero-based bonus_index values.
                /// </summary>
                public QuestBonus[] bonus;
                /// <summary>
                /// Integer array read from the phase object's "enemy_item" key.
                /// </summary>
                public int[] enemy_get_item_list;
                /// <summary>
                /// Read from the quest object's "fame_level", not from inside "phase".
                /// </summary>
                public int fame_level;
            };

            public NMQBonusInfo nmq_info;
        };

        /// <summary>
        /// クエスト報酬構造体
        /// </summary>
        public struct QuestBonus
        {
            /// <summary>
            /// Decides which fields hold data: for Gold only gold is set, for every other type
            /// item_id and item_num are set and gold stays 0.
            /// </summary>
            public QuestBonusType type;
            /// <summary>
            /// Zero-based; ParseQuestBonusList subtracts 1 from the JSON key and
            /// QuestBonusListToJson adds it back, so key "1" maps to 0 and back to "1".
            /// </summary>
            public int bonus_index;
            public int gold;
            public int item_id;
            public int item_num;
        };

        /// <summary>
        /// クエスト目的リスト情報構造体
        /// </summary>
        public struct QuestPurpose
        {
            /// <summary>
            /// Zero-based position from the one-based JSON key, e.g. key "3" becomes 2;
            /// QuestPurposeListToJson adds 1 again when writing.
            /// </summary>
            public int purpose_index;
            /// <summary>
            /// Enemy code for defeat goals. QuestPurposeListToJson treats an entry as an enemy goal
            /// only when this is non-empty, otherwise it writes the ig_ fields.
            /// </summary>
            public string de_enemy_cd;
            /// <summary>
            /// de_num and ig_num are both read from the same "num" key, so after parsing they hold
            /// the same count.
            /// </summary>
            public int de_num;
            public ItemMasterType ig_item_type;
            /// <summary>
            /// Kept as the server's string; GetDeliveryInfo and other readers parse it to an
            /// integer when needed.
            /// </summary>
            public string ig_item_id;
            public int ig_num;

            /// <summary>
            /// Copies every field from _src into _dst through refs, so the caller's array slot is
            /// updated in place; string members share the same instances.
            /// </summary>
            static public void Copy(ref QuestPurpose _dst, ref QuestPurpose _src)
            {
                _dst.purpose_index = _src.purpose_index;
                _dst.de_enemy_cd = _src.de_enemy_cd;
                _dst.de_num = _src.de_num;
                _dst.ig_item_type = _src.ig_item_type;
                _dst.ig_item_id = _src.ig_item_id;
                _dst.ig_num = _src.ig_num;
            }

            /// <summary>
            /// Parsed by exact member name with DataUtil.EnumParse, so any unknown or missing
            /// "type" becomes Item (0).
            /// </summary>
            public enum ItemMasterType
            {
                Item = 0,
                Equipment = 1,
                ImportantItem = 2,
            };
        };

        /// <summary>
        /// クエスト目的地構造体
        /// </summary>
        public struct QuestDestination
        {
            /// <summary>
            /// Filled from the quest object's "quest_destination" string.
            /// </summary>
            public string town_cd;
        };

        /// <summary>
        /// クエスト技能情報構造体
        /// </summary>
        public struct QuestSkillInfo
        {
            /// <summary>
            /// Holds a SkillType value, whose numbering skips from 4 to 11 between gathering and
            /// crafting skills.
            /// </summary>
            public SkillType type;
            public int level;
        };

		/// <summary>
		/// 町の状態
		/// </summary>
		public struct TownStatus
		{
			/// <summary>
			/// One entry per key of the town object, in key order.
			/// </summary>
			public Data[] data;

			public struct Data
			{
				/// <summary>
				/// The JSON key itself, not a field inside the town entry.
				/// </summary>
				public string town_cd;
				public int reputation_exp;
				public int reputation_level;
			};
		};

		/// <summary>
		/// 名声状態
		/// </summary>
		public struct FameStatus
		{
			public int exp;
			public int level;
		};

		/// <summary>
		/// 結果の経験値情報
		/// </summary>
		public struct ResultExpInfo
		{
			/// <summary>
			/// Filled from "job" as a plain integer, not through the JobType label conversion used
			/// elsewhere.
			/// </summary>
			public int job;
			public int gain_exp;
			public int exp;
			public int level;
			/// <summary>
			/// Derived in ParseResultExpInfo from gain_exp alone: true whenever gain_exp is
			/// nonzero; no level comparison takes place.
			/// </summary>
			public bool levelup;
		};

		#region クエスト enum

		/// <summary>
		/// クエスト状態
		/// </summary>
		public enum QuestState
		{
			/// <summary>
			/// Lower-case member names match the server's "status" strings because EnumParse is
			/// case-sensitive; an unmatched string becomes None.
			/// </summary>
			None = 0,
			started,
			cleared,
			cancelled,
		};

		/// <summary>
		/// クエスト種別
		/// </summary>
		public enum QuestType
		{
			/// <summary>
			/// The server's quest_kind 0 is mapped to NMQ, and NMQ is written back as 0, by the
			/// DataUtil index helpers; None here only appears when "quest_kind" is absent.
			/// </summary>
			None = 0,
			Story,
			Normal,
			NMQ,
		}

		/// <summary>
		/// クエスト目的種別
		/// </summary>
		public enum QuestPurposeType
		{
			/// <summary>
			/// Cast directly from the integer "quest_type" without validation, so out-of-range
			/// numbers produce unnamed values.
			/// </summary>
			None = 0,
			GetItemFromEnemy = 1,
			GetItem = 2,
			DefeatEnemy = 3,
			CreateItem = 4,
			Delivery = 5,
		};

		/// <summary>
		/// クエスト報酬種別
		/// </summary>
		public enum QuestBonusType
		{
			/// <summary>
			/// Gold is 0, so an unreadable bonus "type" string parsed by EnumParse defaults to a
			/// gold bonus.
			/// </summary>
			Gold = 0,
			Item = 1,
			Equipment = 2,
			ImportantItem = 3,
			RecipeItem = 4,
			RuneOfPassiveSkill = 5,
		};

        #endregion
        #endregion


		#region AvatartInfo

		/// <summary>
		/// クライアント情報
		/// </summary>
		public struct AvatartInfo
		{
			/// <summary>
			/// Display name of the avatar; the remaining int fields are the client-side appearance
			/// codes produced by the Sv_ setters.
			/// </summary>
			public string char_name;
			/// <summary>
			/// Stored exactly as sent, with no conversion.
			/// </summary>
			public int voice;
			public int body_type;
			public int hair_type;
			public int face_type;
			public int eyebrow_type;
			public int eye_type;
			public int mouth_type;
			public int lip_type;
			public int special_type;
			public int skin_type;
			public int hair_color_type;
			public int eye_color_type;
			/// <summary>
			/// The four offset fields are copied from JSON without conversion, unlike the
			/// appearance codes.
			/// </summary>
			public int brow_offset_x;
			public int brow_offset_y;
			public int eye_offset_x;
			public int eye_offset_y;
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_body_type
			{
				// Unlike the other Sv_ setters, the body type is stored unchanged, without
				// ServerToLocal.
				set
				{
					body_type = value;
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_hair_type
			{
				// Write-only setter used by ParseAvatarInfo: the server code has its first digit
				// removed before storage, e.g. 1012 becomes 12.
				set
				{
					hair_type = ServerToLocal(value);
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_face_type
			{
				// Same conversion as Sv_hair_type, applied to the face code.
				set
				{
					face_type = ServerToLocal(value);
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_eyebrow_type
			{
				// Eyebrow code, leading digit dropped by ServerToLocal.
				set
				{
					eyebrow_type = ServerToLocal(value);
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_eye_type
			{
				// Eye code, leading digit dropped by ServerToLocal.
				set
				{
					eye_type = ServerToLocal(value);
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_mouth_type
			{
				// Mouth code, leading digit dropped by ServerToLocal.
				set
				{
					mouth_type = ServerToLocal(value);
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_lip_type
			{
				// Lip code, leading digit dropped by ServerToLocal.
				set
				{
					lip_type = ServerToLocal(value);
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_special_type
			{
				// Special part code, leading digit dropped by ServerToLocal.
				set
				{
					special_type = ServerToLocal(value);
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_skin_type
			{
				// Skin code, leading digit dropped by ServerToLocal.
				set
				{
					skin_type = ServerToLocal(value);
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_hair_color_type
			{
				// Hair colour code, leading digit dropped by ServerToLocal.
				set
				{
					hair_color_type = ServerToLocal(value);
				}
			}
			
			/// <summary>
			/// サーバーから変換して設定
			/// </summary>
			public int Sv_eye_color_type
			{
				// Eye colour code, leading digit dropped by ServerToLocal.
				set
				{
					eye_color_type = ServerToLocal(value);
				}
			}

            /// <summary>
            /// Removes the first character of the decimal text and parses the rest. For example
            /// 1005 gives "005" and returns 5, while a single-digit value such as 7 leaves an empty
            /// string, fails to parse and returns 0. A negative number loses only its minus sign,
            /// so -12 returns 12.
            /// </summary>
            public int ServerToLocal(int _parts)
            {
                if (string.IsNullOrEmpty(_parts.ToString())) return 0;
                // Substring(1) is valid because ToString of any int has at least one character.
                string str = _parts.ToString().Substring(1);
                int ret = 0;
                // Parsing the remaining digits drops leading zeros, so "005" becomes 5.
                if (int.TryParse(str, out ret))
                {
                    return ret;
                }
                return 0;
            }
		};

		#endregion //AvatartInfo


        #region EquipmentInfo

        /// <summary>
        /// 装備情報構造体
        /// </summary>
        public struct EquipItem
        {
            /// <summary>
            /// Numeric equipment code; 0 together with plus 0 and an empty id marks an unused slot.
            /// </summary>
            public int equip_cd;
            public int plus;
            /// <summary>
            /// Server-side instance id string. IsNullObject compares it to String.Empty, so a null
            /// id does not count as an empty slot.
            /// </summary>
            public string id;
            public int bp;
            /// <summary>
            /// Stays null when the server sent no "effects" array.
            /// </summary>
            public ItemEquipEffect[] effects;
            public string brand;
            public string player;

            /// <summary>
            /// Builds an empty-slot marker. Because the strings are set to String.Empty instead of
            /// left null, IsNullObject returns true for it, which a plain default(EquipItem) would
            /// not.
            /// </summary>
            public static EquipItem NullObject
            {
                get
                {
                    EquipItem item = new EquipItem();
                    item.id = String.Empty;
                    item.brand = String.Empty;
                    item.player = string.Empty;
                    return item;
                }
            }

            /// <summary>
            /// Returns a fresh array with one NullObject per EquipmentPart value below Num (12
            /// slots), so every slot reads as empty before any parsing.
            /// </summary>
            public static EquipItem[] Setup()
            {
                EquipItem[] item = new EquipItem[(int)EquipmentPart.Num];
                for (int i = 0; i < item.Length; ++i)
                {
                    item[i] = NullObject;
                }
                return item;
            }

            /// <summary>
            /// True only when equip_cd and plus are 0 and id is exactly String.Empty; a default
            /// struct has a null id and so returns false.
            /// </summary>
            public bool IsNullObject
            {
                get
                {
                    if (equip_cd == 0 &&
                    plus == 0 &&
                    id == String.Empty)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// 装備情報構造体
        /// </summary>
        public struct EquipmentInfo
        {
            /// <summary>
            /// Indexed by EquipmentPart: the parsers write slot i for part (EquipmentPart)i, up to
            /// EquipmentPart.Num.
            /// </summary>
            public EquipItem[] equip_list;

            /// <summary>
            /// Replaces the list with EquipItem.Setup, so every slot becomes an empty marker.
            /// </summary>
            public void Setup()
            {
                equip_list = EquipItem.Setup();
            }

            /// <summary>
            /// False when no list exists or when the slot chosen for the right hand is an empty
            /// marker; otherwise true.
            /// </summary>
            public bool IsOK
            {
                get
                {
                    if (equip_list == null) return false;
                    // Logs the right-hand equipment code each time the property is read.
                    Debug.Log(equip_list[(int)GDDCharaStatus.EQUIP_PARTS_CONV_TABLE[(int)EquipmentPart.right_hand]].equip_cd);
                    // The slot index is not the EquipmentPart value itself but the entry
                    // GDDCharaStatus.EQUIP_PARTS_CONV_TABLE holds for right_hand.
                    if (equip_list[(int)GDDCharaStatus.EQUIP_PARTS_CONV_TABLE[(int)EquipmentPart.right_hand]].IsNullObject) return false;
                    return true;
                }
            }
        }

        #endregion //EquipmentInfo


        #region ItemInfo

        /// <summary>
        /// アイテム消費構造体
        /// </summary>
        public struct ItemConsume
        {
            /// <summary>
            /// Numeric item code; serialised as a nine-digit string by DataUtil.ToItemcd.
            /// </summary>
            public int item_cd;
            public int num;

            /// <summary>
            /// Positional constructor so callers can build entries inline, e.g. new
            /// ItemConsume(123, 2).
            /// </summary>
            public ItemConsume(int _item_cd, int _num)
            {
                item_cd = _item_cd;
                num = _num;
            }
        }

        /// <summary>
        /// アイテム消費リスト構造体
        /// </summary>
        public struct ItemConsumeList
        {
            /// <summary>
            /// Null until the sized constructor or ParseItemConsumeList allocates it.
            /// </summary>
            public ItemConsume[] list;
            /// <summary>
            /// Allocates _size zeroed entries; each has item_cd 0 and num 0, so IsOK stays false
            /// until every slot is filled.
            /// </summary>
            public ItemConsumeList(int _size)
            {
                list = new ItemConsume[_size];
            }

            /// <summary>
            /// Builds one flat object whose keys are nine-digit item codes and whose values are
            /// counts, e.g. item 123 count 2 becomes "000000123": 2.
            /// </summary>
            public JSONObject ToJson()
            {
                JSONObject json = new JSONObject();
					foreach( ItemConsume _item in this.list ) {
						json.set( DataUtil.ToItemcd( (uint)_item.item_cd ), _item.num );
					}
					return json;
			}

            /// <summary>
            /// True when the list exists and has at least one entry; IsOK relies on it before
            /// looping.
            /// </summary>
            bool IsSafeList
            {
                get
                {
                    return (list != null && 0 < list.Length);
                }
            }

            /// <summary>
            /// True only for a non-empty list in which every entry has a nonzero code and count.
            /// For {(123,2),(456,0)} the second entry stops the loop and the result is false.
            /// </summary>
            public bool IsOK
            {
                get
                {
                    bool ret = false;
                    if (IsSafeList)
                    {
                        ret = true;
                        for (int i = 0; i < list.Length; ++i)
                        {
                            if (list[i].item_cd == 0 ||
                                list[i].num == 0)
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// アイテム装備構造体
        /// </summary>
        public struct ItemEquip
        {
            /// <summary>
            /// Numeric equipment code; serialised under "equip_cd" as a nine-digit string by
            /// CreateJSONFromItemEquip.
            /// </summary>
            public int equip_id;
            /// <summary>
            /// Server-assigned instance id string.
            /// </summary>
            public string id;
            public int plus;
            public int bp;
            /// <summary>
            /// When present, each effect's is_base flag decides which key pair
            /// CreateJSONFromItemEquip writes.
            /// </summary>
            public ItemEquipEffect[] effects;
            public string brand;
            public string player;

            /// <summary>
            /// Sets effects to null and brand and player to empty strings, so a constructed value
            /// serialises with empty strings rather than nulls.
            /// </summary>
            public ItemEquip(int _equip_id, string _id, int _plus, int _bp)
            {
                equip_id = _equip_id;
                id = _id;
                plus = _plus;
                bp = _bp;
                effects = null;
                brand = String.Empty;
                player = String.Empty;
            }

        }

        /// <summary>
        /// 装備効果構造体
        /// </summary>
        public struct ItemEquipEffect
        {
            /// <summary>
            /// True when the server sent a nonzero "type" value; false means the effect came from
            /// the "effect_type" key instead.
            /// </summary>
            public bool is_base;
            /// <summary>
            /// Either the "type" value or, when "type" is 0, the "effect_type" value.
            /// </summary>
            public int effect_type;
            /// <summary>
            /// Either "num" or, when "num" is 0, the "effect_num" value.
            /// </summary>
            public int effect_num;
        }

        /// <summary>
        /// 大事なアイテム構造体
        /// </summary>
        public struct ItemImportant
        {
            public int item_cd;
            public int num;

            /// <summary>
            /// Count defaults to 1 when omitted.
            /// </summary>
            public ItemImportant(int _item_cd, int _num = 1)
            {
                item_cd = _item_cd;
                num = _num;
            }
        }

        /// <summary>
        /// レシピアイテム構造体
        /// </summary>
        public struct ItemRecipe
        {
            public int item_cd;
            public int num;

            /// <summary>
            /// Count defaults to 1 when omitted.
            /// </summary>
            public ItemRecipe(int _item_cd, int _num = 1)
            {
                item_cd = _item_cd;
                num = _num;
            }
        }

        /// <summary>
        /// クエスト達成条件に用いるアイテム構造体
        /// ※サーバーの方に合わせて、アイテムコードを文字列で保持
        /// </summary>
        public struct ItemCondition
        {
            /// <summary>
            /// Stored as text because quest conditions compare against the server's string item
            /// ids.
            /// </summary>
            public string item_cd;
            public int num;

            public ItemCondition(int _item_cd, int _num = 1)
            {
                // "D9" pads to nine digits, e.g. 123 becomes "000000123", matching the format
                // DataUtil.ToItemcd produces.
                item_cd = _item_cd.ToString("D9");
                num = _num;
            }
        }

        #endregion //ItemInfo


        #region RuneEquipInfo

        /// <summary>
        /// ルーン装着情報
        /// </summary>
        public struct RuneEquipInfo
        {
            public RuneType type;
            public int rune_id;
            public int slot_idx;

            /// <summary>
            /// Positional constructor setting rune kind, rune id and equipment slot index together.
            /// </summary>
            public RuneEquipInfo(RuneType _type, int _rune_id, int _slot_idx)
            {
                type = _type;
                rune_id = _rune_id;
                slot_idx = _slot_idx;
            }
        }

        #endregion //RuneEquipInfo


        #region TurtleInfo

        /// <summary>
        /// カメレース競争情報構造体
        /// </summary>
        public struct TurtleInfo
        {
            /// <summary>
            /// Turtle identifier as the server sends it; also the key under which win odds are
            /// looked up.
            /// </summary>
            public string turtle_id;
            /// <summary>
            /// Integer form of TurtleRaceCondition, converted from the server label by
            /// ToTurtleRaceConditionToClient.
            /// </summary>
            public int condition;

            public TurtleInfo(string _turtle_id, int _condition, float _win_odds)
            {
                turtle_id = _turtle_id;
                condition = _condition;
            }
        }

			/// <summary>
			/// カメレース2連単情報構造体
			/// </summary>
			public struct TurtleExactaOddsInfo {
					/// <summary>
					/// Id of the turtle that must finish first in this pairing.
					/// </summary>
					public string turtle_id_1st;
					/// <summary>
					/// Id of the turtle that must finish second.
					/// </summary>
					public string turtle_id_2rd;
					/// <summary>
					/// Odds for the pair, parsed with the invariant culture from the third array
					/// slot.
					/// </summary>
					public float exacta_odds;

					public TurtleExactaOddsInfo( string _turtle_id_1st, string _turtle_id_2rd, float _win_odds ) {
							turtle_id_1st = _turtle_id_1st;
							turtle_id_2rd = _turtle_id_2rd;
							exacta_odds = _win_odds;
					}
			}

		/// <summary>
		/// カメレース勝利オッズ情報構造体
		/// </summary>
		public struct TurtleWinOddsInfo
		{
			/// <summary>
			/// Id of the turtle these odds belong to.
			/// </summary>
			public string turtle_id;
			/// <summary>
			/// Parsed with the invariant culture; 0 when the server has no odds for this id.
			/// </summary>
			public float win_odds;
		}

		/// <summary>
		/// カメレース結果情報構造体
		/// </summary>
		public struct TurtleRaceResultInfo
		{
			/// <summary>
			/// Only filled in the bet-record branch of ParseTurtleRaceResultInfo.
			/// </summary>
			public BetType bet_mode;
			public string turtle_id_1st_bet;
			/// <summary>
			/// Holds "0" when the bet list has just one entry, as for a single-winner bet.
			/// </summary>
			public string turtle_id_2nd_bet;
			public int bet_money;
			/// <summary>
			/// From "betted_at" via DataUtil.ToDateTime, so DateTime.MinValue when unreadable.
			/// </summary>
			public DateTime betted_time;
			public string turtle_id_1st;
			/// <summary>
			/// Holds "0" when the winners list has a single entry; empty when a remaining time is
			/// reported.
			/// </summary>
			public string turtle_id_2rd;
			/// <summary>
			/// Read from "winning_amount" in the result branch and from "amount" in the bet-record
			/// branch.
			/// </summary>
			public int winning_amount;
			public bool is_win;
			public int gold;
			/// <summary>
			/// Remaining time from "remain_time"; set to 0 when a race result is present.
			/// </summary>
			public int time;
		}

        #endregion //TurtleInfo


        /// <summary>
        /// Encounter data filled by Parse_ProgressStatus_BattleEncounterInfo; every nested struct
        /// stays zeroed when its JSON key is missing.
        /// </summary>
        public struct BattleEncounterInfo
        {
            public EnemyPattern enemy_pattern;
            public EnemyGroup[] enemy_group;
            public BoostMultiply boost_multiply;
            public DropLotset drop_lotset;
            public FailyRoulette faily_roulette;

            public struct EnemyPattern
            {
                /// <summary>
                /// Raw pattern number from the server; GetEnemyGroupPatternIndex converts values 1
                /// to 6 into a row of EnemyGroupPatternTable.
                /// </summary>
                public int group_pattern;
                public int item_drop;
                public int lot_num;
            };
            /// <summary>
            /// One entry per element of the "enemy_group" array, in array order.
            /// </summary>
            public struct EnemyGroup
            {
                public int enemy_cd;
                public int lv;
            };
            /// <summary>
            /// Boost multipliers for experience, gold and items, as integers.
            /// </summary>
            public struct BoostMultiply
            {
                public int exp;
                public int gold;
                public int item;
            };
            /// <summary>
            /// Three lottery settings of different rarity plus a drop log entry, each read through
            /// a two-key path.
            /// </summary>
            public struct DropLotset
            {
                public Lot s_rare_lot;
                public Lot rare_lot;
                public Lot normal_lot;
                public TsuduraLog tsudura_log;

                public struct Lot
                {
                    public int lotset;
                    public int kind;
                };
                /// <summary>
                /// master_name is read from the "type" key and drop_item_cd from "id".
                /// </summary>
                public struct TsuduraLog
                {
                    public string master_name;
                    public int drop_item_cd;
                    public int num;
                };
            };
            /// <summary>
            /// Two roulettes with the same shape, one under "normal" and one under
            /// "fortune_cookie".
            /// </summary>
            public struct FailyRoulette
            {
                public Roulette normal;
                public Roulette fortune_cookie;

                public struct Roulette
                {
                    /// <summary>
                    /// Integer array copied element by element from the JSON "pattern" array.
                    /// </summary>
                    public int[] pattern;
                    /// <summary>
                    /// Jagged array; a row stays null when its JSON element is not itself an array.
                    /// </summary>
                    public int[][] drop_fever;
                };
            };
        };


        /// <summary>
        /// Builds quest_info_list in two passes: the first counts keys that parse as integers so
        /// the array is sized exactly, the second fills it in key order, skipping the same
        /// non-numeric keys so the write index never overruns. Keys {"101","102","meta"} produce a
        /// two-element list. Nothing changes when the input is null, unavailable or holds no
        /// numeric keys.
        /// </summary>
        public static void ParseQuestStatus(JSONObject _json, ref QuestStatus _status)
        {
            if (_json == null || !_json.available) return;
            if (_json.arraySize <= 0) return;
            string[] keys = _json.Keys;
            if (keys == null || keys.Length <= 0) return;

            int inf_num = 0;
            for (int i = 0; i < keys.Length; ++i)
            {
                int num = 0;
                if (int.TryParse(keys[i], out num))
                {
                    ++inf_num;
                }
            }
            if (inf_num <= 0) return;

            _status.quest_info_list = new QuestStatus.QuestInfo[inf_num];
            int idx = 0;
            for (int i = 0; i < keys.Length; ++i)
            {
                int num = 0;
                if (!int.TryParse(keys[i], out num)) continue;
                JSONObject f = JSONHelper.GetJSONObjectByKeyArray(_json, keys[i]);

                // The quest code is the key itself and is set before ParseQuestInfo, which does
                // not touch quest_cd.
                _status.quest_info_list[idx].quest_cd = keys[i];
                // Passed by ref into the array element, so the struct in the list is filled in
                // place rather than a copy.
                ParseQuestInfo(f, ref _status.quest_info_list[idx]);
                ++idx;
            }
        }

        /// <summary>
        /// Fills one quest from its object: scalar fields first, then quest_kind decides the
        /// category and which key supplies town_cd, then the three purpose lists, and finally NMQ
        /// bonus data when a "phase" object exists. Returns without changes when the input is null
        /// or unavailable.
        /// </summary>
        public static void ParseQuestInfo(JSONObject _json, ref QuestStatus.QuestInfo _info)
        {
            if (_json == null || !_json.available) return;

            _info.clear_count = JSONHelper.GetInt(_json, "clear_count");

            // Two-key path; a missing "phase" gives whatever JSONHelper.GetInt returns for a null
            // object.
            _info.phase.phase_no = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(_json, "phase", "phase_no"));
            // The status string is matched by exact name against QuestState; anything else becomes
            // None.
            _info.state = DataUtil.EnumParse<QuestState>(JSONHelper.GetString(_json, "status"));

            _info.quest_type = (QuestPurposeType)JSONHelper.GetInt(_json, "quest_type");
            _info.combat_level = JSONHelper.GetInt(_json, "cl");
            _info.quest_destination.town_cd = JSONHelper.GetString(_json, "quest_destination");
            _info.update_at = DataUtil.ToDateTime(JSONHelper.GetString(_json, "update_at"));

            JSONObject quest_kind_obj = JSONHelper.GetJSONObjectByKeyArray(_json, "quest_kind");
            // A present quest_kind of 0 maps to NMQ through IndexToQuestType; an absent key gives
            // None.
            _info.type = quest_kind_obj != null ? DataUtil.IndexToQuestType(JSONHelper.GetInt(quest_kind_obj)) : QuestType.None;

            // The category must be known before town_cd is read, because NMQ stores its place
            // under a different key.
            if (_info.type == QuestType.NMQ)
            {
                _info.town_cd = JSONHelper.GetString(_json, "quest_place_cd");
            }
            else
            {
                _info.town_cd = JSONHelper.GetString(_json, "town_cd");
            }
            // Each list is replaced only when its JSON object has entries; otherwise the previous
            // array is left as it was.
            ParseQuestPurposeList(JSONHelper.GetJSONObjectByKeyArray(_json, "to_defeat"), ref _info.to_defeat);
            ParseQuestPurposeList(JSONHelper.GetJSONObjectByKeyArray(_json, "achieved"), ref _info.achieved);
            ParseQuestPurposeList(JSONHelper.GetJSONObjectByKeyArray(_json, "quest_goal"), ref _info.quest_goal);

            JSONObject phase_json = _json.get("phase");
            if (phase_json != null)
            {
                // Created for any quest that has a "phase" object, whatever its type.
                ApiCommonData.QuestPhase.NMQBonusInfo nmq = new ApiCommonData.QuestPhase.NMQBonusInfo();
                nmq.base_level = JSONHelper.GetInt(phase_json, "base_level");
                nmq.requester_cd = JSONHelper.GetInt(phase_json, "requester_cd");
                // Read from the quest object, not from inside "phase".
                nmq.fame_level = JSONHelper.GetInt(_json, "fame_level");
                ParseQuestBonusList(phase_json.get("reward"), ref nmq.reward);
                ParseQuestBonusList(phase_json.get("bonus"), ref nmq.bonus);
                // Integer array under the phase object's "enemy_item" key.
                nmq.enemy_get_item_list = JSONHelper.GetIntArray(phase_json, "enemy_item");
                _info.phase.nmq_info = nmq;
            }
        }

        /// <summary>
        /// Allocates one QuestPurpose per key and fills entry i from key i. Each one-based key
        /// becomes a zero-based purpose_index, e.g. "1" becomes 0. An entry whose object is null or
        /// unavailable is left default, so its purpose_index is 0. Returns without touching _list
        /// when there is nothing to read.
        /// </summary>
        public static void ParseQuestPurposeList(JSONObject _json, ref QuestPurpose[] _list)
        {
            if (_json == null || !_json.available) return;
            if (_json.arraySize <= 0) return;
            string[] keys = _json.Keys;
            if (keys == null || keys.Length <= 0) return;

            _list = new QuestPurpose[keys.Length];
            for (int i = 0; i < keys.Length; ++i)
            {
                JSONObject json = JSONHelper.GetJSONObjectByKeyArray(_json, keys[i]);

                if (json == null || !json.available) continue;

                // A non-numeric key leaves 0, which the next line turns into -1.
                int.TryParse(keys[i], out _list[i].purpose_index);
                --_list[i].purpose_index;
                _list[i].de_enemy_cd = JSONHelper.GetString(json, "enemy_cd");
                _list[i].de_num = JSONHelper.GetInt(json, "num");
                // Item goals carry their master type by name; unknown names become Item.
                _list[i].ig_item_type = DataUtil.EnumParse<QuestPurpose.ItemMasterType>(JSONHelper.GetString(json, "type"));
                _list[i].ig_item_id = JSONHelper.GetString(json, "id");
                // Same source key as de_num, so enemy and item goals both keep the count whichever
                // kind they are.
                _list[i].ig_num = JSONHelper.GetInt(json, "num");
            }
        }

        /// <summary>
        /// Inverse of ParseQuestPurposeList: each entry is written under key purpose_index + 1,
        /// with enemy fields when de_enemy_cd is non-empty and item fields otherwise. A null list
        /// gives an empty object.
        /// </summary>
        public static JSONObject QuestPurposeListToJson(QuestPurpose[] _list)
        {
            JSONObject json = new JSONObject();
            if (_list != null)
            {
                foreach (QuestPurpose t in _list)
                {
                    JSONObject t2 = new JSONObject();
                    if (!string.IsNullOrEmpty(t.de_enemy_cd))
                    {
                        t2.set("enemy_cd", t.de_enemy_cd);
                        t2.set("num", t.de_num);
                    }
                    else
                    {
                        t2.set("type", t.ig_item_type.ToString());
                        t2.set("id", t.ig_item_id);
                        t2.set("num", t.ig_num);
                    }

                    // One-based key, so purpose_index 0 is written as "1"; two entries with the
                    // same index share a key.
                    json.set((t.purpose_index + 1).ToString(), t2);
                }
            }
            return json;
        }

        /// <summary>
        /// Reads "type" by name first, because it decides which fields follow: Gold reads only
        /// "num" into gold, every other type reads "id" and "num" into item_id and item_num.
        /// </summary>
        public static void ParseQuestBonus(JSONObject _json, ref QuestBonus _bonus)
        {
            if (_json == null || !_json.available) return;
            _bonus.type = DataUtil.EnumParse<QuestBonusType>(JSONHelper.GetString(_json, "type"));
            if (_bonus.type == QuestBonusType.Gold)
            {
                _bonus.gold = JSONHelper.GetInt(_json, "num");
            }
            else
            {
                _bonus.item_id = JSONHelper.GetInt(_json, "id");
                _bonus.item_num = JSONHelper.GetInt(_json, "num");
            }
        }

        /// <summary>
        /// Allocates one bonus per key and fills entry i from key i, storing bonus_index as key
        /// minus one. Entries whose key is not a positive integer, or whose object is unavailable,
        /// remain default, which reads as a zero Gold bonus with index 0.
        /// </summary>
        public static void ParseQuestBonusList(JSONObject _json, ref QuestBonus[] _bonus_list)
        {
            if (_json == null || !_json.available) return;
            if (_json.arraySize <= 0) return;
            string[] keys = _json.Keys;
            if (keys == null || keys.Length <= 0) return;

            _bonus_list = new QuestBonus[keys.Length];
            for (int i = 0; i < keys.Length; ++i)
            {
                JSONObject f2 = JSONHelper.GetJSONObjectByKeyArray(_json, keys[i]);
                if (f2 == null || !f2.available) continue;
                int index = 0;
                int.TryParse(keys[i], out index);
                // Keys must be one-based; "0", negatives and non-numeric keys are skipped so
                // bonus_index never becomes negative.
                if (index <= 0) continue;
                _bonus_list[i].bonus_index = index - 1;
                ParseQuestBonus(f2, ref _bonus_list[i]);
            }
        }

        /// <summary>
        /// Writes the type name plus either the gold amount or a nine-digit item id and count, the
        /// reverse of ParseQuestBonus, e.g. Item 123 x2 becomes
        /// {"type":"Item","id":"000000123","num":2}.
        /// </summary>
        public static JSONObject QuestBonusToJson(QuestBonus _bonus)
        {
            JSONObject json = new JSONObject();
            if (_bonus.type == QuestBonusType.Gold)
            {
                json.set("type", "Gold");
                json.set("num", _bonus.gold);
            }
            else
            {
                json.set("type", _bonus.type.ToString());
                json.set("id", DataUtil.ToItemcd((uint)_bonus.item_id));
                json.set("num", _bonus.item_num);
            }
            return json;
        }

        /// <summary>
        /// Returns null, not an empty object, for a null list; otherwise keys each bonus under
        /// bonus_index + 1.
        /// </summary>
        public static JSONObject QuestBonusListToJson(QuestBonus[] _bonus_list)
        {
            if (_bonus_list == null) return null;
            JSONObject ret = new JSONObject();
            foreach (QuestBonus bonus in _bonus_list)
            {
                ret.set((bonus.bonus_index + 1).ToString(), QuestBonusToJson(bonus));
            }
            return ret;
        }

        /// <summary>
        /// One TownStatus.Data per key of the object, with the key used as town_cd. When a key's
        /// value is null that slot stays default. Nothing changes when JSONHelper.IsAvailable
        /// rejects the input.
        /// </summary>
        public static void ParseTownStatus(JSONObject _json, ref TownStatus _status)
        {
            if (!JSONHelper.IsAvailable(_json)) return;
            string[] keys = _json.Keys;
            if (keys != null && keys.Length > 0)
            {
                _status.data = new TownStatus.Data[keys.Length];
                for (int i = 0; i < keys.Length; ++i)
                {
                    JSONObject town_json = _json.get(keys[i]);
                    if (town_json != null)
                    {
                        _status.data[i].town_cd = keys[i];
                        _status.data[i].reputation_exp = JSONHelper.GetInt(town_json, "reputation_exp");
                        _status.data[i].reputation_level = JSONHelper.GetInt(town_json, "reputation_level");
                    }
                }
            }
        }

        /// <summary>
        /// 名声状態情報パース
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_status"></param>
        public static void ParseFameStatus(JSONObject _json, ref FameStatus _status)
        {
            // Leaves the target unchanged when the input is not available.
            if (!JSONHelper.IsAvailable(_json)) return;
            _status.exp = JSONHelper.GetInt(_json, "exp");
            _status.level = JSONHelper.GetInt(_json, "level");
        }

        /// <summary>
        /// 結果の経験値情報をパース
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_info"></param>
        public static void ParseResultExpInfo(JSONObject _json, ref ResultExpInfo _info)
        {
            // No availability check; every field comes straight from JSONHelper, and levelup is
            // derived from gain_exp alone.
            _info.job = JSONHelper.GetInt(_json, "job");
            _info.gain_exp = JSONHelper.GetInt(_json, "gain_exp");
            _info.exp = JSONHelper.GetInt(_json, "exp");
            _info.level = JSONHelper.GetInt(_json, "level");
            _info.levelup = !(JSONHelper.GetInt(_json, "gain_exp") == 0);
        }

        /// <summary>
        /// アバター情報のパース
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_avatar_info"></param>
        public static void ParseAvatarInfo(JSONObject _json, ref AvatartInfo _avatar_info)
        {
            // Name and voice come from the top level; appearance codes come from the nested
            // "avatar_cds" object and go through the Sv_ setters, so all but body_type lose their
            // leading digit. When "avatar_cds" is missing the appearance fields keep their
            // previous values.
            _avatar_info.char_name = JSONHelper.GetString(_json, "char_name");
            _avatar_info.voice = JSONHelper.GetInt(_json, "voice");

            JSONObject avatar_json = _json.get("avatar_cds");
            if (avatar_json != null)
            {
                _avatar_info.Sv_body_type = JSONHelper.GetInt(avatar_json, "body_type");
                _avatar_info.Sv_hair_type = JSONHelper.GetInt(avatar_json, "hair_type");
                _avatar_info.Sv_face_type = JSONHelper.GetInt(avatar_json, "face_type");
                _avatar_info.Sv_eyebrow_type = JSONHelper.GetInt(avatar_json, "eyebrow_type");
                _avatar_info.Sv_eye_type = JSONHelper.GetInt(avatar_json, "eye_type");
                _avatar_info.Sv_mouth_type = JSONHelper.GetInt(avatar_json, "mouth_type");
                _avatar_info.Sv_lip_type = JSONHelper.GetInt(avatar_json, "lip_type");
                _avatar_info.Sv_special_type = JSONHelper.GetInt(avatar_json, "special_type");
                _avatar_info.Sv_skin_type = JSONHelper.GetInt(avatar_json, "skin_type");
                _avatar_info.Sv_hair_color_type = JSONHelper.GetInt(avatar_json, "hair_color_type");
                _avatar_info.Sv_eye_color_type = JSONHelper.GetInt(avatar_json, "eye_color_type");
                _avatar_info.brow_offset_x = JSONHelper.GetInt(avatar_json, "brow_offset_x");
                _avatar_info.brow_offset_y = JSONHelper.GetInt(avatar_json, "brow_offset_y");
                _avatar_info.eye_offset_x = JSONHelper.GetInt(avatar_json, "eye_offset_x");
                _avatar_info.eye_offset_y = JSONHelper.GetInt(avatar_json, "eye_offset_y");
            }
        }

        /// <summary>
        /// 装備情報パースNPC
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_equip_array"></param>
        public static void ParseEquipmentInfoNPC(JSONObject _json, ref EquipmentInfo _equip_array)
        {
            // Replaces the list with default slots, then for each EquipmentPart name, e.g.
            // "right_hand", reads that key's object. Missing parts stay default (null strings),
            // and an effects array is read only when it is an available, non-empty array.
            _equip_array.equip_list = new EquipItem[(int)EquipmentPart.Num];
            for (int i = 0; i < (int)EquipmentPart.Num; ++i)
            {
                EquipmentPart parts = (EquipmentPart)i;
                // The JSON keys are the enum member names, so renaming an EquipmentPart member
                // changes which key is read.
                JSONObject eq = _json.get(parts.ToString());
                if (eq == null)
                {
                    continue;
                }

                _equip_array.equip_list[i].equip_cd = JSONHelper.GetInt(eq, "equip_cd");
                // Logs each part name with its parsed equipment code.
                Debug.Log(parts.ToString() + ":" + _equip_array.equip_list[i].equip_cd);
                _equip_array.equip_list[i].plus = JSONHelper.GetInt(eq, "plus");
                _equip_array.equip_list[i].brand = JSONHelper.GetString(eq, "brand");
                _equip_array.equip_list[i].player = JSONHelper.GetString(eq, "player");
                JSONObject equipments = eq.get("effects");
                if (equipments == null || !equipments.available || !equipments.IsArray)
                {
                    continue;
                }
                if (equipments.arraySize > 0)
                {
                    _equip_array.equip_list[i].effects = new ItemEquipEffect[equipments.arraySize];
                    for (int j = 0; j < equipments.arraySize; ++j)
                    {
                        JSONObject equip = equipments.get(j);
                        if (equip == null)
                        {
                            continue;
                        }
                        int type = JSONHelper.GetInt(equip, "type");
                        // An effect with type 0 is treated as an added effect whose kind sits
                        // under "effect_type"; a nonzero type marks a base effect.
                        // CreateJSONFromItemEquip writes the matching key pair.
                        if (type == 0)
                        {
                            _equip_array.equip_list[i].effects[j].is_base = false;
                            type = JSONHelper.GetInt(equip, "effect_type");
                        }
                        else
                        {
                            _equip_array.equip_list[i].effects[j].is_base = true;
                        }
                        int num = JSONHelper.GetInt(equip, "num");
                        // A count of 0 falls back to "effect_num", covering both key spellings.
                        if (num == 0)
                        {
                            num = JSONHelper.GetInt(equip, "effect_num");
                        }
                        _equip_array.equip_list[i].effects[j].effect_type = type;
                        _equip_array.equip_list[i].effects[j].effect_num = num;
                    }
                }
            }
        }

        /// <summary>
        /// 装備情報パースマイ
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_equip_array"></param>
        public static void ParseEquipmentInfoMine(JSONObject _json, ref EquipmentInfo _equip_array)
        {
            // Stores only the instance id string for each part, read from the key named after the
            // part; other fields stay default.
            _equip_array.equip_list = new EquipItem[(int)EquipmentPart.Num];
            for (int i = 0; i < (int)EquipmentPart.Num; ++i)
            {
                EquipmentPart parts = (EquipmentPart)i;
                _equip_array.equip_list[i].id = JSONHelper.GetString(_json, parts.ToString());
            }
        }

        /// <summary>
        /// 装備情報パース主人公
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_equip_array"></param>
        public static void ParseEquipmentInfoJob(JSONObject _json, ref EquipmentInfo _equip_array)
        {
            // Each part key that is missing becomes an EquipItem.NullObject, and an available part
            // object supplies code, id and plus. A present but unavailable object leaves the slot
            // default.
            _equip_array.equip_list = new EquipItem[(int)EquipmentPart.Num];
            for (int i = 0; i < (int)EquipmentPart.Num; ++i)
            {
                EquipmentPart parts = (EquipmentPart)i;
                JSONObject eq = _json.get(parts.ToString());
                if (eq == null)
                {
                    _equip_array.equip_list[i] = EquipItem.NullObject;
                }
                if (eq != null && eq.available)
                {
                    _equip_array.equip_list[i].equip_cd = JSONHelper.GetInt(eq, "equip_cd");
                    _equip_array.equip_list[i].id = JSONHelper.GetString(eq, "id");
                    _equip_array.equip_list[i].plus = JSONHelper.GetInt(eq, "plus");
                }
            }
        }


        /// <summary>
        /// プレイヤー情報パース
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_player_info"></param>
        public static void ParsePlayerContentInfo(JSONObject _json, ref PlayerContentInfo _player_info)
        {
            // Copies display and status values. The order matters: max_hp and max_mp are read
            // before hp and mp so they can serve as defaults when the current values are absent.
            _player_info.char_name = JSONHelper.GetString(_json, "char_name");
            // fame_level is taken from the server's "quest_level" key.
            _player_info.fame_level = JSONHelper.GetInt(_json, "quest_level");
            _player_info.max_hp = JSONHelper.GetInt(_json, "max_hp");
            if (_json.contains("hp"))
            {
                _player_info.hp = JSONHelper.GetInt(_json, "hp");
            }
            else
            {
                // Absent "hp" means a full bar, so hp equals max_hp.
                _player_info.hp = _player_info.max_hp;
            }
            _player_info.max_mp = JSONHelper.GetInt(_json, "max_mp");
            if (_json.contains("mp"))
            {
                _player_info.mp = JSONHelper.GetInt(_json, "mp");
            }
            else
            {
                _player_info.mp = _player_info.max_mp;
            }
            // Job label converted through LabeledEnum, e.g. "warrior" becomes JobType.Warrior.
            _player_info.job = LabeledEnum.ToEnum<JobType>(JSONHelper.GetString(_json, "job"));
            _player_info.level = JSONHelper.GetInt(_json, "level");
            _player_info.present_location = JSONHelper.GetString(_json, "present_location");
            _player_info.recent_location = JSONHelper.GetString(_json, "recent_location");
            _player_info.princess = JSONHelper.GetInt(_json, "princess");
            _player_info.princess_status = JSONHelper.GetString(_json, "princess_status");
        }

        /// <summary>
        /// ジョブ状態パース
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_job_status"></param>
        public static void ParseJobStatus(JSONObject _json, ref JobStatus _job_status)
        {
            // Reads skill points, per-job stats under "status", and rune data under "rune":
            // learned active runes per job, learned passive runes as one list, and equipped runes
            // per job. Per-job arrays are sized JobType.Num (5) and indexed by the job parsed from
            // each key label.
            _job_status.skill_tip = JSONHelper.GetInt(_json, "skilltip");

            JSONObject status = _json.get("status");
            if (status != null)
            {
                string[] keys = status.Keys;
                if (keys != null)
                {
                    // Sized for every job rather than for the keys present, so jobs missing from
                    // the JSON keep zeroed entries.
                    _job_status.job_param = new JobStatus.JobParam[(int)JobType.Num];
                    for (int i = 0; i < keys.Length; ++i)
                    {
                        JSONObject job = status.get(keys[i]);
                        // Converts the key label, e.g. "witch", into its enum; the enum's integer
                        // value is the array slot.
                        JobType type = LabeledEnum.ToEnum<JobType>(keys[i]);
                        int type_i = (int)type;
                        _job_status.job_param[type_i].level = JSONHelper.GetInt(job, "level");
                        _job_status.job_param[type_i].hp = JSONHelper.GetInt(job, "hp");
                        _job_status.job_param[type_i].mp = JSONHelper.GetInt(job, "mp");
                        string exp_str = JSONHelper.GetString(job, "exp");
                        // exp is sent as text and parsed as unsigned; unparsable text leaves 0.
                        uint.TryParse(exp_str, out _job_status.job_param[type_i].exp);
                    }
                }
            }

            JSONObject ability = _json.get("rune");
            if (ability != null)
            {
                JSONObject learned = ability.get("learned");
                if (learned != null)
                {
                    JSONObject active = learned.get("active");
                    if (active != null)
                    {
                        string[] keys = active.Keys;
                        if (keys != null && keys.Length > 0)
                        {
                            // One row per job; rows for jobs with no entries, or an empty array,
                            // stay null.
                            _job_status.job_rune.learned_active = new string[(int)JobType.Num][];
                            for (int i = 0; i < keys.Length; ++i)
                            {
                                JSONObject active_rune_arr = active.get(keys[i]);
                                if (active_rune_arr == null) continue;
                                int keys_in_len = JSONHelper.GetArrayCount(active_rune_arr);
                                if (keys_in_len <= 0) continue;
                                JobType t = LabeledEnum.ToEnum<JobType>(keys[i]);
                                int ti = (int)t;
                                _job_status.job_rune.learned_active[ti] = new string[keys_in_len];
                                for (int k = 0; k < keys_in_len; ++k)
                                {
                                    if (_job_status.job_rune.learned_active == null) continue;
                                    if (_job_status.job_rune.learned_active[ti] == null) continue;
                                    _job_status.job_rune.learned_active[ti][k] = JSONHelper.GetString(active_rune_arr, k);
                                }
                            }
                        }
                    }

                    JSONObject passive = learned.get("passive");
                    if (passive != null)
                    {
                        int keys_len = JSONHelper.GetArrayCount(passive);
                        // A flat list shared by all jobs, sized to the array count; a count of 0
                        // gives an empty array.
                        _job_status.job_rune.learned_passive = new string[keys_len];
                        for (int i = 0; i < keys_len; ++i)
                        {
                            if (_job_status.job_rune.learned_passive == null) continue;
                            _job_status.job_rune.learned_passive[i] = JSONHelper.GetString(passive, i);
                        }
                    }
                }

                JSONObject equip = ability.get("equip");
                if (equip != null)
                {
                    string[] keys = equip.Keys;
                    if (keys != null)
                    {
                        // One row per job for equipped active runes, indexed by the job label of
                        // each key.
                        _job_status.job_rune.equip_active = new string[(int)JobType.Num][];

                        for (int i = 0; i < keys.Length; ++i)
                        {
                            JobType jType = LabeledEnum.ToEnum<JobType>(keys[i]);
                            int jTypei = (int)jType;

                            JSONObject info = equip.get(keys[i]);

                            JSONObject active = info.get("active");
                            if (active != null && _job_status.job_rune.equip_active != null)
                            {
                                int keys_len = JSONHelper.GetArrayCount(active);
                                _job_status.job_rune.equip_active[jTypei] = new string[keys_len];
                                for (int j = 0; j < keys_len; ++j)
                                {
                                    if (_job_status.job_rune.equip_active == null) continue;
                                    _job_status.job_rune.equip_active[jTypei][j] = JSONHelper.GetString(active, j);
                                }
                            }
                            JSONObject passive = info.get("passive");
                            // Written only when equip_passive already refers to an array, because
                            // this method does not allocate it.
                            if (passive != null && _job_status.job_rune.equip_passive != null)
                            {
                                int keys_len = JSONHelper.GetArrayCount(passive);
                                _job_status.job_rune.equip_passive[jTypei] = new string[keys_len];
                                for (int j = 0; j < keys_len; ++j)
                                {
                                    if (_job_status.job_rune.equip_passive == null) continue;
                                    _job_status.job_rune.equip_passive[jTypei][j] = JSONHelper.GetString(passive, j);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// チャージアイテム情報パース
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_chargeitem_info"></param>
        public static void ParseChargeItemInfo(JSONObject _json, ref ChargeItem _chargeitem_info)
        {
            // Reads totals, then rebuilds the breakdown only when "fairy_coin_breakdown" is a
            // non-empty array. Each entry's origin is matched by name to FairyCoinType, so unknown
            // names count as free; null entries stay default.
            _chargeitem_info.fairy_coin = JSONHelper.GetInt(_json, "fairy_coin");
            _chargeitem_info.character_remake_ticket = JSONHelper.GetInt(_json, "character_remake_ticket");
            JSONObject fc = _json.get("fairy_coin_breakdown");
            if (fc != null && fc.IsArray && fc.arraySize > 0)
            {
                _chargeitem_info.fairy_coin_breakdown = new ChargeItem.FairyCoinInfo[fc.arraySize];
                for (int i = 0; i < fc.arraySize; ++i)
                {
                    JSONObject fitem = fc.get(i);
                    if (fitem == null)
                    {
                        continue;
                    }
                    string order_str = JSONHelper.GetString(fitem, "origin");
                    int amount = JSONHelper.GetInt(fitem, "amount");
                    _chargeitem_info.fairy_coin_breakdown[i].origin = DataUtil.EnumParse<ChargeItem.FairyCoinType>(order_str);
                    _chargeitem_info.fairy_coin_breakdown[i].amount = amount;
                }
            }
        }

        /// <summary>
        /// チャージ状態パース
        /// </summary>
        /// <param name="_json"></param>
        /// <param name="_charge_status"></param>
        public static void ParseChargeStatus(JSONObject _json, ref ChargeStatus _charge_status)
        {
            // Skips null or unavailable input. last_purchased_at is overwritten only when the
            // server sends a non-empty string, so an earlier value survives otherwise.
            if (_json == null || !_json.available) return;

            _charge_status.monthly_total = JSONHelper.GetInt(_json, "monthly_total");

            string last_purchased_at = JSONHelper.GetString(_json, "last_purchased_at");
            if (!String.IsNullOrEmpty(last_purchased_at))
            {
                _charge_status.last_purchased_at = DataUtil.ToDateTime(last_purchased_at);
            }

            _charge_status.last_task_cd = JSONHelper.GetString(_json, "last_task_cd");
        }

        /// <summary>
        /// NPC情報をパース
        /// </summary>
        /// <param name="_json">NPC情報</param>
        /// <param name="_npc_info">パースしたデータ格納先 [out]</param>
        public static void ParseNPCInfo(JSONObject _json, ref NPCInfo _npc_info)
        {
            // Decides the NPC type first: a non-empty "event_npc_id" marks an event NPC and
            // becomes player_id, otherwise "player_id" is used and the type is PlayerNPC. Each
            // nested block (content, avatar, equipment, jobs, skills) is parsed only when its key
            // exists, so absent blocks keep their previous contents.
            if (!JSONHelper.IsAvailable(_json)) return;

            _npc_info.player_id = JSONHelper.GetString(_json, "event_npc_id");
            if (!string.IsNullOrEmpty(_npc_info.player_id))
            {
                _npc_info.type = NPCType.EventNPC;
            }
            else
            {
                _npc_info.type = NPCType.PlayerNPC;
                _npc_info.player_id = JSONHelper.GetString(_json, "player_id");
            }

            _npc_info.gender = JSONHelper.GetInt(_json, "gender");

            // キャラ情報
            JSONObject content_json = _json.get("content");
            if (content_json != null)
            {
                ParsePlayerContentInfo(content_json, ref _npc_info.content_info);
            }

            // アバター情報
            JSONObject avatar_json = _json.get("avatar_information");
            if (avatar_json != null)
            {
                ParseAvatarInfo(avatar_json, ref _npc_info.avatar_info);
            }

            // 装備
            JSONObject equipment_json = _json.get("equipment");
            if (equipment_json != null)
            {
                ParseEquipmentInfoNPC(equipment_json, ref _npc_info.equip_info);
            }

            // 戦闘ジョブ
            JSONObject battle_job_json = _json.get("battle_job");
            if (battle_job_json != null)
            {
                ParseJobStatus(battle_job_json, ref _npc_info.battle_job);
            }

            // 生産ジョブ
            JSONObject production_job_json = _json.get("production_job");
            if (production_job_json != null)
            {
                ParseProductionJob(production_job_json, ref _npc_info.production_job);
            }

            // 採取スキル
            JSONObject gather_skill_json = _json.get("gather_skill");
            if (gather_skill_json != null)
            {
                ParseGatherSkill(gather_skill_json, ref _npc_info.gather_skill);
            }

            // 一言
            _npc_info.bar_message = JSONHelper.GetString(_json, "bar_message");
            _npc_info.level = JSONHelper.GetInt(_json, "level");
		}

		/// <summary>
		/// 所持NPC情報をパース
		/// </summary>
		/// <param name="_json">NPC情報</param>
		/// <param name="_my_npc_info">パースしたデータ格納先 [out]</param>
		static public void ParseMyNPCInfo( JSONObject _json, ref MyNPCInfo _my_npc_info ){
			// NPC情報
			JSONObject params_json = _json.get( "npc" );
			// Only parses the nested NPC when the "npc" key exists; the last introduction time is
			// copied as a raw string either way.
			if( params_json != null ){
				ParseNPCInfo( params_json, ref _my_npc_info.my_npc_info );
			}

			// 最終紹介日時
			_my_npc_info.last_introduced_at = JSONHelper.GetString( _json, "last_introduced_at" );
		}

		/// <summary>
		/// 雇用NPC情報をパース
		/// </summary>
		/// <param name="_json">NPC情報</param>
		/// <param name="_reward_info">パースしたデータ格納先 [out]</param>
		static public void ParseNPCHiredInfo( JSONObject _json, ref NPCHiredInfo _reward_info ){
			// Copies hire reward data, with timestamps kept as raw strings, then parses the nested
			// "npc" object; ParseNPCInfo itself returns early when that object is unavailable.
			if( !JSONHelper.IsAvailable( _json ) ) return;

			_reward_info.player_id = JSONHelper.GetString( _json, "player_id" );
			_reward_info.target_id = JSONHelper.GetString( _json, "target_id" );
			_reward_info.incoming_at = JSONHelper.GetString( _json, "incoming_at" );

			_reward_info.gold = JSONHelper.GetInt( _json, "gold" );
			_reward_info.exp = JSONHelper.GetInt( _json, "exp" );
			_reward_info.battle_count = JSONHelper.GetInt( _json, "battle_count" );
			_reward_info.job = LabeledEnum.ToEnum<JobType>( JSONHelper.GetString( _json, "job" ) );
			_reward_info.received_rewards_at = JSONHelper.GetString( _json, "received_rewards_at" );

			ParseNPCInfo( _json.get( "npc" ), ref _reward_info.npc );
		}

        /// <summary>
        /// ダンジョン旅人情報を取得
        /// </summary>
        /// <param name="_json">ダンジョンランク情報(旅人情報)永続情報</param>
        /// <param name="_rank_info">ダンジョンランク情報(旅人情報)永続情報 [out]</param>
        static public void ParseDungeonRankInfo(JSONObject _json, ref DungeonRankInfo _rank_info)
        {
            // The rank code is a type letter followed by digits: a leading 'E' marks an event
            // dungeon and anything else a normal one, and the digits after the first character
            // become the rank, e.g. "E05" gives Event and 5. Unparsable digits give rank 0.
            string rank_str = JSONHelper.GetString(_json, "dungeon_rank_cd");
            _rank_info.dungeon_type = (rank_str[0] == 'E') ? DungeonType.Event : DungeonType.Normal;
            int num = 0;
            int.TryParse(rank_str.Substring(1), out num);
            _rank_info.dungeon_rank = num;
            _rank_info.perfect_bonus_count = JSONHelper.GetInt(_json, "perfect_bonus_count");
            _rank_info.clear_count = JSONHelper.GetInt(_json, "clear_count");
        }

            //待受け実行時の進行情報を取得
		static public void ParseRankProgressInfo( JSONObject _json, ref DungeonStatusRankProgressInfo _rank_progress_info  ){

			// Copies the progress counters, then fills route_inf from "route_info" only when that
			// object exists.
			_rank_progress_info.kill_count = JSONHelper.GetInt( _json, "kill_count" );
			_rank_progress_info.defeat_count = JSONHelper.GetInt( _json, "defeat_count" );
			_rank_progress_info.give_up_count = JSONHelper.GetInt( _json, "give_up_count" );
			_rank_progress_info.continue_count = JSONHelper.GetInt( _json, "continue_count" );
			_rank_progress_info.escape_count = JSONHelper.GetInt( _json, "escape_count" );
			_rank_progress_info.gain_exp = JSONHelper.GetInt( _json, "gain_exp" );
			_rank_progress_info.gain_gold = JSONHelper.GetInt( _json, "gain_gold" );
			_rank_progress_info.total_item_count = JSONHelper.GetInt( _json, "total_item_count" );
			_rank_progress_info.total_rare_item_count = JSONHelper.GetInt( _json, "total_rare_item_count" );

			JSONObject _json_2 = _json.get( "route_info" );
			if( _json_2 != null ){
                ParseRouteInfo(_json_2, ref _rank_progress_info.route_inf);
			}
		}

        /// <summary>
        /// Reads route data from the object itself, then the clear-gather and floor blocks from
        /// their own keys when present. The route fields and these blocks all sit in the same
        /// "route_info" object.
        /// </summary>
        public static void ParseRouteInfo(JSONObject _json, ref RouteInfo _route_info)
        {
            ParseDungeonRouteInfo(_json, ref _route_info.dungeon_route_inf);
            JSONObject _json_2 = _json.get("route_clear_gather");
            if (_json_2 != null)
            {
                ParseRouteClearGatherInfo(_json_2, ref _route_info.route_clear_gather_inf);
            }

            _json_2 = _json.get("floor_info");
            if (_json_2 != null)
            {
                ParseDungeonFloorInfo(_json_2, ref _route_info.dungeon_floor_inf);
            }
        }

		/// <summary>
		/// route_seed is sent as a string and parsed as a long, 0 if unreadable. Each of the three
		/// arrays is rebuilt only when its key holds a non-empty array; otherwise the previous
		/// array is kept.
		/// </summary>
		static public void ParseDungeonRouteInfo( JSONObject _json, ref DungeonRouteInfo _route_info ){
			string s = JSONHelper.GetString( _json, "route_seed" );
            long.TryParse(s, out _route_info.route_seed);
			
			JSONObject _json_2 = _json.get( "route_array" );
			if( _json_2 != null && _json_2.IsArray && _json_2.arraySize > 0 ){
				_route_info.route_array = new DungeonRouteInfo.RouteType[_json_2.arraySize];
				for( int i = 0; i < _json_2.arraySize; ++ i ){
					// Integers are cast to RouteType without range checks; 1, 2 and 3 are the
					// named values.
					_route_info.route_array[ i ] = (DungeonRouteInfo.RouteType)( JSONHelper.GetInt( _json_2, i ) );
				}
			}
			
			_json_2 = _json.get( "route_status_array" );
			if( _json_2 != null && _json_2.IsArray && _json_2.arraySize > 0 ){
				_route_info.route_status_array = new bool[_json_2.arraySize];
				for( int i = 0; i < _json_2.arraySize; ++ i ){
					// Any nonzero integer counts as true.
					_route_info.route_status_array[ i ] = ( JSONHelper.GetInt( _json_2, i ) != 0 );
				}
			}
			
			_json_2 = _json.get( "route_progress" );
			if( _json_2 != null && _json_2.IsArray && _json_2.arraySize > 0 ){
				_route_info.route_progress = new DungeonRouteInfo.RouteProgressType[_json_2.arraySize];
				for( int i = 0; i < _json_2.arraySize; ++ i ){
					// Cast to RouteProgressType, whose named values run from 0 (Notyet) to 4
					// (Defeat).
					_route_info.route_progress[ i ] = (DungeonRouteInfo.RouteProgressType)( JSONHelper.GetInt( _json_2, i ) );
				}
			}
		}

		static public void ParseRouteClearGatherInfo( JSONObject _json, ref RouteClearGatherInfo _route_clear_gather_info ){
			// Copies the gather code and clear count, then the integer "status" array when it is
			// non-empty.
			_route_clear_gather_info.gather_cd = JSONHelper.GetString( _json, "gather_cd" );
			_route_clear_gather_info.clear_count = JSONHelper.GetInt( _json, "clear_count" );
			
			JSONObject _json_2 = _json.get( "status" );
			if( _json_2 != null && _json_2.IsArray && _json_2.arraySize > 0 ){
				_route_clear_gather_info.status = new int[_json_2.arraySize];
				for( int i = 0; i < _json_2.arraySize; ++ i ){
					_route_clear_gather_info.status[ i ] = JSONHelper.GetInt( _json_2, i );
				}
			}
		}
		
		//ダンジョンのフロア情報をパース
		static public void ParseDungeonFloorInfo( JSONObject _json, ref DungeonFloorInfo _floor_info ){
			// The seed arrives as a string and becomes a long, 0 if unreadable. floor_array and
			// floor_progress are both arrays of small inner arrays, one per floor cell, whose
			// positions are given by FloorElementType and FloorProgressElementType.
			string s = JSONHelper.GetString( _json, "floor_seed" );
            long.TryParse(s, out _floor_info.floor_seed);
			
			JSONObject _json_2 = _json.get( "floor_array" );
			if( _json_2 != null && _json_2.IsArray && _json_2.arraySize > 0 ){
				_floor_info.floor_array = new FloorElement[_json_2.arraySize];
				for( int i = 0; i < _json_2.arraySize; ++ i ){
					JSONObject _json_3 = _json_2.get( i );
					// Cells whose inner array is shorter than FloorElementType.num (4) are left
					// default, reading as all false.
					if( _json_3 != null && _json_3.IsArray && _json_3.arraySize >= (int)FloorElementType.num ){
						_floor_info.floor_array[i].exist_enemy =      ( JSONHelper.GetInt( _json_3, (int)FloorElementType.exist_enemy      ) != 0 );
						_floor_info.floor_array[i].exist_tresure_box =( JSONHelper.GetInt( _json_3, (int)FloorElementType.exist_tresure_box) != 0 );
						_floor_info.floor_array[i].exist_gather =     ( JSONHelper.GetInt( _json_3, (int)FloorElementType.exist_gather     ) != 0 );
						_floor_info.floor_array[i].is_gold_route =    ( JSONHelper.GetInt( _json_3, (int)FloorElementType.is_gold_route    ) != 0 );
					}
				}
			}
			
			_json_2 = _json.get( "floor_progress" );
			if( _json_2 != null && _json_2.IsArray && _json_2.arraySize > 0 ){
				_floor_info.floor_progress = new FloorProgressElement[_json_2.arraySize];
				for( int i = 0; i < _json_2.arraySize; ++ i ){
					JSONObject _json_3 = _json_2.get( i );
					// Cells with fewer than three values keep the default Notyet for every state.
					if( _json_3 != null && _json_3.IsArray && _json_3.arraySize >= (int)FloorProgressElementType.num ){
						_floor_info.floor_progress[i].enemy_state =    (FloorProgressElement.FloorProgressState)( JSONHelper.GetInt( _json_3, (int)FloorProgressElementType.enemy_state    ) );
						_floor_info.floor_progress[i].tresure_box_state=(FloorProgressElement.FloorProgressState)( JSONHelper.GetInt( _json_3, (int)FloorProgressElementType.tresure_box_state) );
						_floor_info.floor_progress[i].gather_state =   (FloorProgressElement.FloorProgressState)( JSONHelper.GetInt( _json_3, (int)FloorProgressElementType.gather_state   ) );
					}
				}
			}
		}

		//モンスターの巣のフロア情報をパース
		static public void ParseMonsterDenFloorInfo( JSONObject _json, ref MonsterDenFloorInfo _floor_info ){
			// Same cell layout as ParseDungeonFloorInfo but with literal indices 0 to 3 and 0 to
			// 2, which equal the FloorElementType and FloorProgressElementType values; the den
			// also carries its map, area, object, stone code and floor number.
			_floor_info.map_cd = JSONHelper.GetString( _json, "map_cd" );
			_floor_info.area_cd = JSONHelper.GetString( _json, "area_cd" );
			_floor_info.object_id = JSONHelper.GetInt( _json, "object_id" );
			_floor_info.daimaseki_cd = JSONHelper.GetString( _json, "daimaseki_cd" );
			_floor_info.floor_number = JSONHelper.GetInt( _json, "floor_number" );
			string s = JSONHelper.GetString( _json, "floor_seed" );
            long.TryParse(s, out _floor_info.floor_seed);
			
			JSONObject _json_2 = _json.get( "floor_array" );
			if( _json_2 != null && _json_2.IsArray && _json_2.arraySize > 0 ){
				_floor_info.floor_array = new FloorElement[_json_2.arraySize];
				for( int i = 0; i < _json_2.arraySize; ++ i ){
					JSONObject _json_3 = _json_2.get( i );
					if( _json_3 != null && _json_3.IsArray && _json_3.arraySize >= 4 ){
						_floor_info.floor_array[i].exist_enemy =       ( JSONHelper.GetInt( _json_3, 0 ) != 0 );
						_floor_info.floor_array[i].exist_tresure_box = ( JSONHelper.GetInt( _json_3, 1 ) != 0 );
						_floor_info.floor_array[i].exist_gather =      ( JSONHelper.GetInt( _json_3, 2 ) != 0 );
						_floor_info.floor_array[i].is_gold_route =     ( JSONHelper.GetInt( _json_3, 3 ) != 0 );
					}
				}
			}
			
			_json_2 = _json.get( "floor_progress" );
			if( _json_2 != null && _json_2.IsArray && _json_2.arraySize > 0 ){
				_floor_info.floor_progress = new FloorProgressElement[_json_2.arraySize];
				for( int i = 0; i < _json_2.arraySize; ++ i ){
					JSONObject _json_3 = _json_2.get( i );
					if( _json_3 != null && _json_3.IsArray && _json_3.arraySize >= 3 ){
						_floor_info.floor_progress[i].enemy_state =    (FloorProgressElement.FloorProgressState)( JSONHelper.GetInt( _json_3, 0 ) );
						_floor_info.floor_progress[i].tresure_box_state=(FloorProgressElement.FloorProgressState)( JSONHelper.GetInt( _json_3, 1 ) );
						_floor_info.floor_progress[i].gather_state =   (FloorProgressElement.FloorProgressState)( JSONHelper.GetInt( _json_3, 2 ) );
					}
				}
			}
		}

		/// <summary>
		/// NPC画像情報リストをサーバーのデータからパース
		/// </summary>
		/// <param name="_json">NPC画像情報リスト</param>
		/// <param name="_portrait_info">パースしたデータ格納先 [out]</param>
		static public void ParsePortraitInfoList( JSONObject _json, string[] player_ids, ref PortraitInfo[] _portrait_info  ){
			// Two passes over player_ids: the first counts ids with a non-empty portrait string so
			// the output is sized exactly, the second base64-decodes each such string into
			// PortraitInfo in id order. With ids {a,b,c} and only b present the result has one
			// entry. Nothing is assigned when no id has a portrait.
			if( player_ids != null && player_ids.Length > 0 ){
				int num = 0;
				for( int i = 0; i < player_ids.Length; ++ i ){
					string portrait = JSONHelper.GetString( _json, player_ids[i] );
					if( string.IsNullOrEmpty( portrait ) == false){
						++num;
					}
				}
				if( num > 0 ){
					_portrait_info = new PortraitInfo[ num ];
					int idx = 0;
					for (int i = 0; i < player_ids.Length; ++i) {
						string portrait = JSONHelper.GetString (_json, player_ids [i]);
						if (string.IsNullOrEmpty (portrait) == false) {
							PortraitInfo _pinfo = new PortraitInfo ();
							_pinfo.player_id = player_ids [i];
							// Convert.FromBase64String throws FormatException for text that is not
							// valid base64.
							_pinfo.portrait = System.Convert.FromBase64String (portrait);
							_portrait_info [idx] = _pinfo;
							++idx;
						}
					}
				}
			}
		}

        /// <summary>
        /// Bit flags choosing which parts CreateJSONFromClientContextInfo writes; values can be
        /// combined, e.g. EnemyDefeat | Vehicle is 17.
        /// </summary>
        [Flags]
        public enum ClientContextDataType
        {
            None = 0,
            EnemyDefeat = 1,
            CompositNum = 1 << 1,
            ProductInfo = 1 << 2,
            ItemSortInfo = 1 << 3,
            Vehicle = 1 << 4,

            /// <summary>
            /// All sets the low sixteen bits, which include every defined flag (1 to 16).
            /// </summary>
            All = 0xFFFF, // フラグ管理用型なのでALL指定は0xFFFFとする
        }

        /// <summary>
        /// クライアントが管理しているコンテキスト情報
        /// </summary>
        public struct ClientContextInfo
        {
            /// <summary>敵撃破情報</summary>
            public EnemyDefeatInfo[] enemy_defeat;

            /// <summary>複合数</summary>
            public int composit_num;

            /// <summary>複合情報</summary>
            public ProductInfo[] product_inf;

            /// <summary>アイテム並び順情報</summary>
            public ItemSortInfo item_pos_poach;

            /// <summary>乗り物アイテム情報</summary>
            public VehicleInfo vehicle_info;
        }

        /// <summary>
        /// クライアントが保持するコンテキスト情報からJSONを作成
        /// </summary>
        /// <param name="_cc_inf"></param>
        /// <param name="_set_flag"></param>
        /// <returns></returns>
        public static JSONObject CreateJSONFromClientContextInfo(ClientContextInfo _cc_inf, ClientContextDataType _set_flag = ClientContextDataType.All)
        {
            // Each flag present in _set_flag adds its key. The array-based parts are dropped when
            // their builder returns JSONObject.NullObject, which happens for null or empty arrays.
            // composit_num is written whenever its flag is set, even when it is 0.
            JSONObject json = new JSONObject();

            if ((_set_flag & ClientContextDataType.EnemyDefeat) != 0)
            {
                JSONObject arr_json = CreateJSONFromEnemyDefeatInfo(_cc_inf.enemy_defeat);
                if (arr_json != JSONObject.NullObject)
                {
                    json.set("enemy_defeat", arr_json);
                }
            }
            if ((_set_flag & ClientContextDataType.CompositNum) != 0)
            {
                json.set("composit_num", _cc_inf.composit_num);
            }
            if ((_set_flag & ClientContextDataType.ProductInfo) != 0)
            {
			    JSONObject arr_json = CreateJSONFromProductInfo(_cc_inf.product_inf);
			    if (arr_json != JSONObject.NullObject)
			    {
			        json.set("product_inf", arr_json);
			    }
			}
            if ((_set_flag & ClientContextDataType.ItemSortInfo) != 0)
            {
			    // CreateJSONFromItemSortInfo always builds a new object, so item_pos_poach is
			    // written even when all four lists are empty.
			    JSONObject obj_json = CreateJSONFromItemSortInfo(_cc_inf.item_pos_poach);
			    if (obj_json != JSONObject.NullObject)
			    {
			        json.set("item_pos_poach", obj_json);
			    }
			}
            if ((_set_flag & ClientContextDataType.Vehicle) != 0)
            {
			    JSONObject obj_json = CreateJSONFromVehicleItemInfo(_cc_inf.vehicle_info);
			    if (obj_json != JSONObject.NullObject)
			    {
			        json.set("vehicle_info", obj_json);
			    }
			}

			return json;
		}

		/// <summary>
		/// JSONを作成( 乗り物アイテム情報 )
		/// </summary>
		/// <param name="_vehicle_item_inf">乗り物アイテム情報</param>
		public static JSONObject CreateJSONFromVehicleItemInfo( VehicleInfo _vehicle_item_inf ){
			// Always writes "vehicle_item_cd", even when it is null.
			JSONObject json = new JSONObject();
			json.set( "vehicle_item_cd", _vehicle_item_inf.vehicle_item_cd );
			return json;
		}

		/// <summary>
		/// JSONを作成( 敵撃破情報 )
		/// </summary>
		/// <param name="_defeat_inf">敵撃破情報</param>
		public static JSONObject CreateJSONFromEnemyDefeatInfo( EnemyDefeatInfo[] _defeat_inf ){
			// Maps each enemy id to its defeat count; a null or empty array returns
			// JSONObject.NullObject so the caller can leave the key out.
			JSONObject json = new JSONObject();

			if( _defeat_inf != null && _defeat_inf.Length > 0 ){
				foreach( EnemyDefeatInfo defeat in _defeat_inf ) {
					json.set(defeat.enemy_id.ToString(), defeat.enemy_count);
				}
			}
			else {
				json = JSONObject.NullObject;
			}

			return json;
		}

		/// <summary>
		/// JSONを作成( 調合情報 )
		/// </summary>
		/// <param name="_product_inf">調合情報</param>
		public static JSONObject CreateJSONFromProductInfo( ProductInfo[] _product_inf ){
			// Maps each recipe id, as text, to its product count; a null or empty array returns
			// JSONObject.NullObject.
			JSONObject json = new JSONObject();
			if( _product_inf != null && _product_inf.Length > 0 ){
				foreach( ProductInfo product in _product_inf ) {
					json.set(product.recipe_id.ToString(), product.product_count);
				}
			}
			else {
				json = JSONObject.NullObject;
			}
			return json;
		}

		/// <summary>
		/// JSONを作成( 並び順情報 )
		/// </summary>
		/// <param name="_sort_inf">並び順情報</param>
		public static JSONObject CreateJSONFromItemSortInfo( ItemSortInfo _sort_inf ){
			// Adds each of the four lists only when its builder returned something other than
			// JSONObject.NullObject; the returned object itself is never NullObject.
			JSONObject json = new JSONObject();

			JSONObject item_json = CreateJSONFromSortInfoNormalItem( _sort_inf.recover );
			if( item_json != JSONObject.NullObject ){
				json.set( "recover", item_json );
			}

			item_json = CreateJSONFromSortInfoNormalItem( _sort_inf.material );
			if( item_json != JSONObject.NullObject ){
				json.set( "material", item_json );
			}

			JSONObject equip_json = CreateJSONFromSortInfoEquipItem( _sort_inf.weapon );
			if( equip_json != JSONObject.NullObject ){
				json.set( "weapon", equip_json );
			}

			equip_json = CreateJSONFromSortInfoEquipItem( _sort_inf.armor );
			if( equip_json != JSONObject.NullObject ){
				json.set( "armor", equip_json );
			}

			return json;
		}

		/// <summary>
		/// JSONを作成( 並び順情報 : 通常アイテム情報 )
		/// </summary>
		/// <param name="_sort_normal_inf">並び順情報 : 通常アイテム情報</param>
		public static JSONObject CreateJSONFromSortInfoNormalItem( SortInfoNormalItem[] _sort_normal_inf ){
			// Maps nine-digit item codes to counts, e.g. 123 x4 becomes "000000123": 4; empty
			// input gives JSONObject.NullObject.
			JSONObject json = new JSONObject();
			if( _sort_normal_inf != null && _sort_normal_inf.Length > 0 ){
				foreach( SortInfoNormalItem item in _sort_normal_inf ) {
					json.set(DataUtil.ToItemcd((uint)item.item_cd), item.item_num);
				}
			}
			else {
				json = JSONObject.NullObject;
			}
			return json;
		}

		/// <summary>
		/// JSONを作成( 並び順情報 : 装備アイテム情報 )
		/// </summary>
		/// <param name="_sort_equip_inf">並び順情報 : 装備アイテム情報</param>
		public static JSONObject CreateJSONFromSortInfoEquipItem( SortInfoEquipItem[] _sort_equip_inf ){
			// Builds a plain array of server guid strings in list order; empty input gives
			// JSONObject.NullObject.
			JSONObject json = new JSONObject();
			if( _sort_equip_inf != null && _sort_equip_inf.Length > 0 ){
				foreach( SortInfoEquipItem item in _sort_equip_inf ) {
					json.add(item.sv_guid);
				}
			}
			else {
				json = JSONObject.NullObject;
			}
			return json;
		}

		/// <summary>
		/// クライアントコンテキスト情報をパース
		/// </summary>
		/// <param name="_json">クライアントコンテキスト情報</param>
		/// <param name="_cc_inf">パースしたデータ格納先 [out]</param>
		static public void ParseClientContextInfo( JSONObject _json, ref ClientContextInfo _cc_inf ){

			// Mirror of CreateJSONFromClientContextInfo: each part is read from the same key name
			// when present. composit_num is always reassigned, so a missing key resets it through
			// JSONHelper.GetInt.
			JSONObject _json_2 = _json.get( "enemy_defeat" );
			if( _json_2 != null ){
                ParseEnemyDefeatInfo(_json_2, ref _cc_inf.enemy_defeat);
			}

            _cc_inf.composit_num = JSONHelper.GetInt( _json, "composit_num" );

			_json_2 = _json.get( "product_inf" );
			if( _json_2 != null ){
                ParseProductInfo(_json_2, ref _cc_inf.product_inf);
			}

			_json_2 = _json.get( "item_pos_poach" );
			if( _json_2 != null ){
                ParseItemSortInfo(_json_2, ref _cc_inf.item_pos_poach);
			}

			_json_2 = _json.get( "vehicle_info" );
			if( _json_2 != null ){
                ParseVehicleInfo(_json_2, ref _cc_inf.vehicle_info);
			}
		}

		/// <summary>
		/// 乗り物アイテム情報をパース
		/// </summary>
		/// <param name="_json">乗り物アイテム情報</param>
		/// <param name="_vehicle_inf">パースしたデータ格納先 [out]</param>
		static public void ParseVehicleInfo( JSONObject _json, ref VehicleInfo _vehicle_inf ){
			// Null input leaves the previous vehicle code in place.
			if( _json == null ) return;
            _vehicle_inf.vehicle_item_cd = JSONHelper.GetString(_json, "vehicle_item_cd");
		}

		/// <summary>
		/// 敵撃破情報をパース
		/// </summary>
		/// <param name="_json">敵撃破情報</param>
		/// <param name="_defeat_inf">パースしたデータ格納先 [out]</param>
		static public void ParseEnemyDefeatInfo( JSONObject _json, ref EnemyDefeatInfo[] _defeat_inf  ){
			// One entry per key, with the key as enemy id and its integer value as count. Unlike
			// the other list parsers, an object with no keys sets the array to null.
			string[] keys = _json.Keys;
			if( keys != null && keys.Length > 0 ){
				_defeat_inf = new EnemyDefeatInfo[ keys.Length ];
				for( int i = 0; i < keys.Length; ++i ){
					int value = JSONHelper.GetInt( _json, keys[i] );
					EnemyDefeatInfo defeat;
					defeat.enemy_id = keys[ i ];
					defeat.enemy_count = value;
					_defeat_inf[ i ] = defeat;
				}
			}else{
				_defeat_inf = null;
			}
		}
		
		/// <summary>
		/// 調合情報をパース
		/// </summary>
		/// <param name="_json">調合情報</param>
		/// <param name="_product_inf">パースしたデータ格納先 [out]</param>
		static public void ParseProductInfo( JSONObject _json, ref ProductInfo[] _product_inf  ){
			// One entry per key: the key parsed as recipe id (0 if non-numeric) and its value as
			// count. When there are no keys the existing array is kept.
			string[] keys = _json.Keys;
            int i;
            ProductInfo defeat;
            if (keys != null && keys.Length > 0)
            {
                _product_inf = new ProductInfo[keys.Length];
                for (i = 0; i < keys.Length; ++i)
                {
                    int value = JSONHelper.GetInt(_json, keys[i]);
                    int.TryParse(keys[i], out defeat.recipe_id);
                    defeat.product_count = value;
                    _product_inf[i] = defeat;
                }
            }
		}
		
		
		/// <summary>
		/// 並び順情報をパース
		/// </summary>
		/// <param name="_json">並び順情報</param>
		/// <param name="_product_inf">パースしたデータ格納先 [out]</param>
		static public void ParseItemSortInfo( JSONObject _json, ref ItemSortInfo _product_inf  ){
			// Each of the four sort lists is replaced only when its key exists.
			JSONObject _json_2 = _json.get( "recover" );
			if( _json_2 != null ){
				ParseSortInfoNormalItem( _json_2, ref _product_inf.recover );
			}
			
			_json_2 = _json.get( "material" );
			if( _json_2 != null ){
				ParseSortInfoNormalItem( _json_2, ref _product_inf.material );
			}
			
			_json_2 = _json.get( "weapon" );
			if( _json_2 != null ){
				ParseSortInfoEquipItem( _json_2, ref _product_inf.weapon );
			}
			
			_json_2 = _json.get( "armor" );
			if( _json_2 != null ){
				ParseSortInfoEquipItem( _json_2, ref _product_inf.armor );
			}
		}
		
		/// <summary>
		/// 並び順情報 : 通常アイテム情報をパース
		/// </summary>
		/// <param name="_json">並び順情報 : 通常アイテム情報</param>
		/// <param name="_sort_inf_normal">パースしたデータ格納先 [out]</param>
		static public void ParseSortInfoNormalItem( JSONObject _json, ref SortInfoNormalItem[] _sort_inf_normal  ){
			// Keys are item codes in text, e.g. "000000123" parses to 123, and values are counts;
			// an object without keys keeps the previous array.
			string[] keys = _json.Keys;
            int i;
            SortInfoNormalItem info;
			if( keys != null && keys.Length > 0 ){
				_sort_inf_normal = new SortInfoNormalItem[ keys.Length ];
				for( i = 0; i < keys.Length; ++i ){
					int value = JSONHelper.GetInt( _json, keys[i] );
					int.TryParse(keys[i], out info.item_cd);
					info.item_num = value;
					_sort_inf_normal[ i ] = info;
				}
			}
		}
		
		/// <summary>
		/// 並び順情報 : 装備アイテム情報をパース
		/// </summary>
		/// <param name="_json">並び順情報 : 装備アイテム情報</param>
		/// <param name="_sort_inf_equip">パースしたデータ格納先 [out]</param>
		static public void ParseSortInfoEquipItem( JSONObject _json, ref SortInfoEquipItem[] _sort_inf_equip  ){
			// Reads an array of guid strings; anything other than a non-empty array leaves the
			// target unchanged.
			if( _json != null && _json.IsArray && _json.arraySize > 0 ){
				_sort_inf_equip = new SortInfoEquipItem[ _json.arraySize ];
				for( int i = 0; i < _json.arraySize; ++i ){
					SortInfoEquipItem info;
					info.sv_guid = JSONHelper.GetString( _json, i );
					_sort_inf_equip[ i ] = info;
				}
			}
		}
		
		/// <summary>
		/// Converts the server's one-based pattern number to a row of EnemyGroupPatternTable: 1 to
		/// 6 give 0 to 5, while 0, negatives and anything above 6 give -1, which callers must check
		/// before indexing.
		/// </summary>
		static public int GetEnemyGroupPatternIndex( int _sv_index )
		{
			return 	( ( _sv_index <= 0 || _sv_index > ApiCommonData.EnemyGroupPatternNum )
						? -1
						: ( _sv_index - 1 ) );
		}

        public static void Parse_ProgressStatus_BattleEncounterInfo(
            JSONObject _json,
            ref BattleEncounterInfo _info)
        {
            // Requires an available JSON object, not an array. Each section below is read only
            // when its key exists, so missing sections keep their previous values.
            if (_json == null || !_json.available || !_json.IsObject) return;

            JSONObject json_enemy_pattern = _json.get("enemy_pattern");
            if (json_enemy_pattern != null)
            {
                _info.enemy_pattern.group_pattern = JSONHelper.GetInt(json_enemy_pattern, "group_pattern");
                _info.enemy_pattern.item_drop = JSONHelper.GetInt(json_enemy_pattern, "item_drop");
                _info.enemy_pattern.lot_num = JSONHelper.GetInt(json_enemy_pattern, "lot_num");
            }

            JSONObject json_array = _json.get("enemy_group");
            if (json_array != null && json_array.IsArray)
            {
                // Sized to the array even if it is empty, giving a zero-length array rather than
                // null.
                _info.enemy_group = new BattleEncounterInfo.EnemyGroup[json_array.arraySize];
                for (int i = 0; i < json_array.arraySize; ++i)
                {
                    _info.enemy_group[i].enemy_cd = JSONHelper.GetInt(JSONHelper.GetJSONObjectInArray(json_array, i), "enemy_cd");
                    _info.enemy_group[i].lv = JSONHelper.GetInt(JSONHelper.GetJSONObjectInArray(json_array, i), "lv");
                }
            }

            JSONObject json_boost = _json.get("boost_multiply");
            if (json_boost != null)
            {
                _info.boost_multiply.exp = JSONHelper.GetInt(json_boost, "exp");
                _info.boost_multiply.gold = JSONHelper.GetInt(json_boost, "gold");
                _info.boost_multiply.item = JSONHelper.GetInt(json_boost, "item");
            }

		    JSONObject json_drop = _json.get( "drop_lotset" );
		    if( json_drop != null ){
                // Each lot value is read through a two-key path, e.g. drop_lotset then
                // "s_rare_lot" then "lotset".
                _info.drop_lotset.s_rare_lot.lotset = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(json_drop, "s_rare_lot", "lotset"));
                _info.drop_lotset.s_rare_lot.kind = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(json_drop, "s_rare_lot", "kind"));
                _info.drop_lotset.rare_lot.lotset = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(json_drop, "rare_lot", "lotset"));
                _info.drop_lotset.rare_lot.kind = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(json_drop, "rare_lot", "kind"));
                _info.drop_lotset.normal_lot.lotset = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(json_drop, "normal_lot", "lotset"));
                _info.drop_lotset.normal_lot.kind = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(json_drop, "normal_lot", "kind"));
                _info.drop_lotset.tsudura_log.master_name = JSONHelper.GetString(JSONHelper.GetJSONObjectByKeyArray(json_drop, "tsudura_log", "type"));
                _info.drop_lotset.tsudura_log.drop_item_cd = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(json_drop, "tsudura_log", "id"));
                _info.drop_lotset.tsudura_log.num = JSONHelper.GetInt(JSONHelper.GetJSONObjectByKeyArray(json_drop, "tsudura_log", "num"));
		    }

		    JSONObject json_trouble = _json.get( "faily_roulette" );
		    if( json_trouble != null ){
			    JSONObject json_object = json_trouble.get( "normal" );
			    if( json_object != null ){
				    JSONObject json_obj = json_object.get( "pattern" );
				    if( json_obj != null && json_obj.IsArray ){
					    // pattern is copied element by element when "pattern" is an array;
					    // otherwise the previous array stays.
					    _info.faily_roulette.normal.pattern = new int[json_obj.arraySize];
					    for( int i = 0; i < json_obj.arraySize; ++ i ){
						    _info.faily_roulette.normal.pattern[i] = JSONHelper.GetInt( json_obj, i );
					    }
				    }
				    JSONObject json_obj2 = json_trouble.get( "drop_fever" );
				    if( json_obj2 != null && json_obj2.IsArray ){
					    _info.faily_roulette.normal.drop_fever = new int[json_obj2.arraySize][];
					    for( int i = 0; i < json_obj2.arraySize; ++ i ){
						    JSONObject json_drop_fever = JSONHelper.GetJSONObjectInArray( json_obj2, i );
						    if( json_drop_fever != null && json_drop_fever.IsArray ){
							    _info.faily_roulette.normal.drop_fever[i] = new int[json_drop_fever.arraySize];
							    for( int j = 0; j < json_drop_fever.arraySize; ++ j ){
								    _info.faily_roulette.normal.drop_fever[i][j] = JSONHelper.GetInt( json_drop_fever, j );
							    }
						    }
					    }
				    }
			    }
			
			    JSONObject json_cookie = json_trouble.get( "fortune_cookie" );
			    if( json_cookie != null ){
				    JSONObject json_obj = json_cookie.get( "pattern" );
				    if( json_obj != null && json_obj.IsArray ){
					    // Same pattern copy as the normal roulette, under "fortune_cookie".
					    _info.faily_roulette.fortune_cookie.pattern = new int[json_obj.arraySize];
					    for( int i = 0; i < json_obj.arraySize; ++ i ){
						    _info.faily_roulette.fortune_cookie.pattern[i] = JSONHelper.GetInt( json_obj, i );
					    }
				    }

				    JSONObject json_obj2 = json_trouble.get( "drop_fever" );
				    if( json_obj2 != null && json_obj2.IsArray ){
					    _info.faily_roulette.fortune_cookie.drop_fever = new int[json_obj2.arraySize][];
					    for( int i = 0; i < json_obj2.arraySize; ++ i ){
						    JSONObject json_drop_fever = JSONHelper.GetJSONObjectInArray( json_obj2, i );
						    if( json_drop_fever != null && json_drop_fever.IsArray ){
							    _info.faily_roulette.fortune_cookie.drop_fever[i] = new int[json_drop_fever.arraySize];
							    for( int j = 0; j < json_drop_fever.arraySize; ++ j ){
								    _info.faily_roulette.fortune_cookie.drop_fever[i][j] = JSONHelper.GetInt( json_drop_fever, j );
							    }
						    }
					    }
				    }
			    }
		    }
        }

        /// <summary>
        /// Copies seed, shuffle time and remaining time, then one WorldShuffleObjectInfo per
        /// element of "objects". The object array is replaced only when the count is positive; null
        /// elements stay default. An NPC block is parsed only when an object carries an "npc" key.
        /// </summary>
        public static void ParseWorldShuffleInfo(JSONObject _json, ref WorldShuffleInfo _info)
        {
            _info.seed = JSONHelper.GetString(_json, "seed");
            _info.last_shuffled_at = JSONHelper.GetString(_json, "last_shuffled_at");
            _info.remain_time = JSONHelper.GetInt(_json, "remain_time");

            JSONObject json_info_array = _json.get("objects");
            int info_num = JSONHelper.GetArrayCount(json_info_array);
            if (info_num > 0)
            {
                _info.objects = new WorldShuffleObjectInfo[info_num];
                for (int i = 0; i < info_num; ++i)
                {
                    JSONObject json_one_info = JSONHelper.GetJSONObjectInArray(json_info_array, i);
                    if (json_one_info == null) continue;
                    _info.objects[i] = new WorldShuffleObjectInfo();
                    _info.objects[i].id = JSONHelper.GetInt(json_one_info, "id");
                    // type and status are cast from integers without range checks.
                    _info.objects[i].type = (WorldShuffleObjectType)JSONHelper.GetInt(json_one_info, "type");
                    _info.objects[i].status = (WorldShuffleObjectStatus)JSONHelper.GetInt(json_one_info, "status");

                    JSONObject json_npc = json_one_info.get("npc");
                    if (json_npc != null)
                    {
                        ParseNPCInfo(json_npc, ref _info.objects[i].npc);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces _list with a new list sized to the key count. Each key is parsed as an item
        /// code (0 if non-numeric) and its value is the count, e.g. {"000000123":2} gives item 123
        /// x2. Input that is unavailable or has no keys leaves _list unchanged.
        /// </summary>
        public static void ParseItemConsumeList(JSONObject _json, ref ItemConsumeList _list)
        {
            if (JSONHelper.IsAvailable(_json))
            {
                string[] keys = _json.Keys;
                if (keys != null && keys.Length > 0)
                {
                    _list = new ApiCommonData.ItemConsumeList(keys.Length);
                    for (int i = 0; i < keys.Length; ++i)
                    {
                        int item_cd = 0;
                        int.TryParse(keys[i], out item_cd);
                        _list.list[i].item_cd = item_cd;
                        _list.list[i].num = JSONHelper.GetInt(_json, keys[i]);
                    }
                }
            }
        }

		/// <summary>
		/// 装備情報パース
		/// </summary>
		/// <param name="_json">装備情報</param>
		/// <param name="_item">パースしたデータ格納先 [out]</param>
		static public void ParseItemEquip( JSONObject _json, ref ItemEquip _item  ){
			// Copies the scalar fields, then rebuilds effects when "effects" is an available
			// array, using the same type and num fallbacks as ParseEquipmentInfoNPC. brand and
			// player are read last. Null or unavailable input changes nothing.
			if( _json == null || !_json.available ) return;

			_item.equip_id = JSONHelper.GetInt( _json, "equip_cd" );
			_item.id = JSONHelper.GetString( _json, "id" );
			_item.plus = JSONHelper.GetInt( _json, "plus" );
			_item.bp = JSONHelper.GetInt( _json, "bp" );
			
			JSONObject json_equip_list = _json.get( "effects" );
			if( json_equip_list != null && json_equip_list.available && json_equip_list.IsArray ){
				_item.effects = new ItemEquipEffect[json_equip_list.arraySize];
				for( int i = 0; i < json_equip_list.arraySize; ++i ){
					JSONObject json_equip = json_equip_list.get( i );
					if( json_equip == null ){
						continue;
					}
					int type = JSONHelper.GetInt( json_equip, "type" );
					if( type == 0 ){
						_item.effects[i].is_base = false;
						type = JSONHelper.GetInt( json_equip, "effect_type" );
					}else{
						_item.effects[i].is_base = true;
					}
					int num = JSONHelper.GetInt( json_equip, "num" );
					if( num == 0 ){
						num = JSONHelper.GetInt( json_equip, "effect_num" );
					}
					_item.effects[i].effect_type = type;
					_item.effects[i].effect_num = num;
				}
			}
			
			_item.brand = JSONHelper.GetString( _json, "brand" );
			_item.player = JSONHelper.GetString( _json, "player" );
		}
		
		/// <summary>
		/// アイテム情報
		/// </summary>
		/// <param name="_json">アイテム情報</param>
		/// <param name="_info">パースしたデータ格納先 [out]</param>
		static public void ParseItemInfo( JSONObject _json, ref ItemInfo _info ){
			// Reads consumable counts from the "consumption" object, keyed by item code, and
			// equipment from the "equipment" array through ParseItemEquip. Each part is replaced
			// only when present and non-empty; the other field is never written.
			if( _json == null || !_json.available ) return;
			
			JSONObject json_list = _json.get( "consumption" );
			if( json_list != null && json_list.IsObject && json_list.arraySize > 0 ){
				// The array is sized from arraySize while the loop runs over Keys.Length.
				_info.consume = new ItemConsume[json_list.arraySize];
				string[] keys = json_list.Keys;
				for( int i = 0; i < keys.Length; ++i ){
					// A null key leaves that slot as a zero item.
					if( keys[i] == null ) continue;
					ItemConsume cons;
					int.TryParse( keys[i], out cons.item_cd );
					cons.num = JSONHelper.GetInt( json_list, keys[i] );
					_info.consume[i] = cons;
				}
			}
			
			json_list = _json.get( "equipment" );
			if( json_list != null && json_list.IsArray && json_list.arraySize > 0 ){
				_info.equip = new ItemEquip[json_list.arraySize];
				for( int i = 0; i < _info.equip.Length; ++i ){
					JSONObject json_equip = JSONHelper.GetJSONObjectInArray( json_list, i );
					if( json_equip == null || !json_equip.available ){
						continue;
					}
					ParseItemEquip( json_equip, ref _info.equip[i] );
				}
			}
		}

        /// <summary>
        /// Inverse of ParseItemEquip: equip_cd is written as a nine-digit string, and each effect
        /// uses "type"/"num" when is_base is set and "effect_type"/"effect_num" otherwise. The
        /// "effects" key is only added when at least one effect was written.
        /// </summary>
        public static JSONObject CreateJSONFromItemEquip(ref ApiCommonData.ItemEquip _equip)
        {
			JSONObject equipJson = new JSONObject();
			equipJson.set( "equip_cd", DataUtil.ToItemcd( (uint)_equip.equip_id ) );
			equipJson.set( "id", _equip.id );
			equipJson.set( "plus", _equip.plus );
			equipJson.set( "bp", _equip.bp );
			
			JSONObject equipmentsJson = new JSONObject();
			if( _equip.effects != null ){
				int n = _equip.effects.Length;
				for( int i = 0; i < n; ++ i ){
					JSONObject equip = new JSONObject();
					if( _equip.effects[i].is_base ){
						equip.set( "type", _equip.effects[i].effect_type );
						equip.set( "num", _equip.effects[i].effect_num );
					}else{
						equip.set( "effect_type", _equip.effects[i].effect_type );
						equip.set( "effect_num", _equip.effects[i].effect_num );
					}
					equipmentsJson.add( equip );
				}
			}
			if( equipmentsJson.arraySize > 0 ){
				equipJson.set( "effects", equipmentsJson );
			}
			
			equipJson.set( "brand", _equip.brand );
			equipJson.set( "player", _equip.player );

			return equipJson;
		}

        /// <summary>
        /// Writes the nine-digit item code and amount; "consumption_params" is added only when a
        /// target player id exists, because an empty params object is dropped.
        /// </summary>
        public static libgss.JSONObject CreateJSONFromItemUseInfo(ref ApiCommonData.ItemUseInfo _info)
        {
			JSONObject infoJson = new JSONObject();
			
			infoJson.set( "item_cd", DataUtil.ToItemcd( (uint)_info.item_cd ) );
			infoJson.set( "amount", _info.num );

			JSONObject paramsJson = new JSONObject();
			if( _info.target_player_id != null ){
				paramsJson.set( "target_player_id", _info.target_player_id );
			}
			if( paramsJson.arraySize > 0 ){
				infoJson.set( "consumption_params", paramsJson );
			}

			return infoJson;
		}

        /// <summary>
        /// Adds "consumption" (nine-digit code to count) and "equipment" (array of owned ids) only
        /// for lists that are non-null and non-empty, so an empty modify request becomes {}.
        /// </summary>
        public static libgss.JSONObject CreateJSONFromItemModifyInfo(ref ApiCommonData.ItemModifyInfo _info)
        {
			JSONObject ret = new JSONObject();
			
			if( _info.consumption_list != null && 0 < _info.consumption_list.Length ){
				JSONObject _list = new JSONObject();
				foreach( ItemConsume _item in _info.consumption_list ) {
						_list.set( DataUtil.ToItemcd( (uint)_item.item_cd ), _item.num );
					}
				ret.set( "consumption", _list );
			}
			
			if( _info.equip_own_id_list != null && 0 < _info.equip_own_id_list.Length ){
				JSONObject _list = new JSONObject();
				foreach( string _own in _info.equip_own_id_list ) {
						_list.add( _own );
					}
				ret.set( "equipment", _list );
			}
			
			return ret;
		}

        public static void ParseShopItemInfo(JSONObject _json, ref ApiCommonData.ShopItemInfo _shop_item_info)
        {
			// kind is a label such as "equipment" converted through LabeledEnum.
			_shop_item_info.shop_cd = JSONHelper.GetInt( _json, "shop_cd" );
			_shop_item_info.kind =LabeledEnum.ToEnum<ItemKind>( JSONHelper.GetString( _json, "kind" ) );
			_shop_item_info.item_cd = JSONHelper.GetInt( _json, "item_cd" );
		}

        public static void ParseFriendInfo(JSONObject _json, ref ApiCommonData.FriendInfo _info)
        {
			// Copies friend profile fields; the job label is converted to JobType and last_login
			// is read as an integer from "last_login_at".
			_info.player_id = JSONHelper.GetString( _json, "player_id" );
			_info.name = JSONHelper.GetString( _json, "name" );
			_info.level = JSONHelper.GetInt( _json, "level" );
			_info.title = JSONHelper.GetString( _json, "title" );
			_info.job = LabeledEnum.ToEnum<JobType>( JSONHelper.GetString( _json, "job" ) );
			_info.quest_level = JSONHelper.GetInt( _json, "quest_level" );
			_info.last_login = JSONHelper.GetInt( _json, "last_login_at" );
			_info.bar_message = JSONHelper.GetString( _json, "bar_message" );
		}

		/// <summary>
		/// フレンド情報からフレンドを取得
		/// </summary>
        public static void ParseFriendshipInfo(JSONObject _json, ref ApiCommonData.FriendshipInfo _info)
        {
			// status_cd is cast from an integer to FriendState; the two timestamps become
			// DateTime.MinValue when unreadable.
			_info.requester_id = JSONHelper.GetString( _json, "requester_id" );
			_info.accepter_id = JSONHelper.GetString( _json, "accepter_id" );
			_info.status_cd = (FriendshipInfo.FriendState)JSONHelper.GetInt( _json, "status_cd" );
			_info.created_at = DataUtil.ToDateTime( JSONHelper.GetString( _json, "created_at" ) );
			_info.updated_at = DataUtil.ToDateTime( JSONHelper.GetString( _json, "updated_at" ) );
		}

		/// <summary>
		/// フレンドプレゼント情報からフレンドプレゼントを取得
		/// </summary>
        public static void ParseFriendPresentInfo(JSONObject _json, ref ApiCommonData.FriendPresentInfo _info)
        {
			// item_type decides how "item" is read: a consumable object contributes only its first
			// key and value, an equipment object goes through ParseItemEquip, and other kinds
			// leave both fields unchanged. Returns early when "item" is missing.
			if( _json == null || !_json.available ) return;

			_info.item_type = LabeledEnum.ToEnum<ItemKind>( JSONHelper.GetString( _json, "item_type" ) );
			JSONObject object_json = JSONHelper.GetJSONObjectByKeyArray( _json, "item" );
			if( object_json == null || !object_json.available ){
				return;
			}
			if( _info.item_type == ItemKind.Consumption ){
				string[] keys = object_json.Keys;
				if( keys != null && keys.Length > 0 ){
					int.TryParse( keys[0], out _info.consume.item_cd );
					_info.consume.num = JSONHelper.GetInt( object_json, keys[0] );
				}
			}else if( _info.item_type == ItemKind.Equipment ){
				ParseItemEquip( object_json, ref _info.equipment );
			}
		}

		/// <summary>
		/// カメレース競争情報をパース
		/// </summary>
		/// <param name="_json">動物レース永続データ</param>
		/// <param name="_turtle_info">カメ情報 [out]</param>
        public static void ParseTurtleInfo(JSONObject _json, ref TurtleInfo[] _turtle_info)
        {
			// Rebuilds the turtle list from "turtle_list" when it is a non-empty array; each entry
			// gets its id and its condition label converted to the client integer, e.g. "good"
			// becomes 1. Null elements stay default.
			JSONObject json_array = _json.get( "turtle_list" );
			if( json_array != null && json_array.IsArray && json_array.arraySize > 0 ){
				_turtle_info = new TurtleInfo[json_array.arraySize];
				for(int i = 0; i < _turtle_info.Length; ++i ){
					JSONObject json_array_in = JSONHelper.GetJSONObjectInArray( json_array, i );
					if( json_array_in == null ){
						continue;
					}

					TurtleInfo t_info;
					t_info.turtle_id = JSONHelper.GetString( json_array_in, "id" );
					string condition = JSONHelper.GetString( json_array_in, "condition" );
					t_info.condition = ToTurtleRaceConditionToClient( condition );
					_turtle_info[i] = t_info;
				}
			}
		}

		/// <summary>
		/// カメレース勝利オッズ情報をパース
		/// </summary>
		/// <param name="_json">動物レース永続データ</param>
		/// <param name="_turtle_info">カメ情報 [in]</param>
		/// <param name="_win_odds_info">カメ勝利オッズ情報 [out]</param>
        public static void ParseTurtleWinOddsInfo(JSONObject _json, TurtleInfo[] _turtle_info, ref TurtleWinOddsInfo[] _win_odds_info)
        {
			// Sized to the turtle list, not to the odds object: entry i looks up odds by turtle
			// i's id, so the output order always follows _turtle_info. Parsing uses the invariant
			// culture so "1.5" reads the same on every device; an unreadable value leaves 0.
			JSONObject json_array = _json.get( "odds_s" );
			if( _turtle_info != null && _turtle_info.Length > 0 ){
                int i;
                TurtleWinOddsInfo struct_in;
                _win_odds_info = new TurtleWinOddsInfo[_turtle_info.Length];
                for (i = 0; i < _win_odds_info.Length; ++i)
                {
					struct_in.turtle_id = _turtle_info[i].turtle_id;
					string str = JSONHelper.GetString( json_array, _turtle_info[i].turtle_id );
					float.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out struct_in.win_odds);
					_win_odds_info[i] = struct_in;
				}
			}
		}

		/// <summary>
		/// カメレース2連単オッズ情報をパース
		/// </summary>
		/// <param name="_json">動物レース永続データ</param>
		/// <param name="_turtle_exacta_info">カメ2連単オッズ情報 [out]</param>
        public static void ParseTurtleExactaOddsInfo(JSONObject _json, ref TurtleExactaOddsInfo[] _turtle_exacta_info)
        {
			// Each "odds_w" element is a three-slot array laid out by ExactaDataIndex: first id,
			// second id, odds.
			JSONObject json_array = _json.get( "odds_w" );
			if( json_array != null && json_array.IsArray && json_array.arraySize > 0 ){
				_turtle_exacta_info = new TurtleExactaOddsInfo[json_array.arraySize];
				for(int i = 0; i < _turtle_exacta_info.Length; ++i ){
					JSONObject json_array_in = json_array.get(i);
					if( json_array_in == null ){
						continue;
					}
					
					TurtleExactaOddsInfo t_info;
					t_info.turtle_id_1st = JSONHelper.GetString( json_array_in, (int)ExactaDataIndex.first_turtle_id );
					t_info.turtle_id_2rd = JSONHelper.GetString( json_array_in, (int)ExactaDataIndex.second_turtle_id );
					string w_odds_str = JSONHelper.GetString( json_array_in, (int)ExactaDataIndex.exacta_odds );
					// float.Parse with the invariant culture throws on missing or malformed text,
					// unlike the TryParse used for win odds.
					t_info.exacta_odds = float.Parse( w_odds_str, System.Globalization.CultureInfo.InvariantCulture );
					_turtle_exacta_info[i] = t_info;
				}
			}
		}

		/// <summary>
		/// カメレース競争情報永続状態作成用JSON作成
		/// </summary>
		/// <param name="_info">カメ情報</param>
		static public JSONObject CreateTurtleInfoJSON( TurtleInfo[] _info  ){
			// Builds an array of {"id", "condition"} objects, turning each condition integer back
			// into its label, the reverse of ParseTurtleInfo; null or empty input gives an empty
			// object.
			JSONObject json = new JSONObject();

			if( _info != null && _info.Length > 0 ){
				for( int i = 0; i < _info.Length; ++i ){
					JSONObject child_json = new JSONObject();
					child_json.set( "id", _info[i].turtle_id );
					string condition = ToTurtleRaceConditionFromClient( _info[i].condition );
					child_json.set( "condition", condition );
					json.add( child_json );
				}
			}

			return json;
		}

		/// <summary>
		/// カメレース勝利オッズ情報永続状態作成用JSON作成
		/// </summary>
		/// <param name="_info">カメ勝利オッズ情報</param>
		static public JSONObject CreateWinOddsInfoJSON( TurtleWinOddsInfo[] _info  ){
			// Maps each turtle id to its win odds, widened to double; the reverse of
			// ParseTurtleWinOddsInfo.
			JSONObject json = new JSONObject();
			
			if( _info != null && _info.Length > 0 ){
				for( int i = 0; i < _info.Length; ++i ){
					json.set( _info[i].turtle_id, (double)_info[i].win_odds );
				}
			}
			return json;
		}

		/// <summary>
		/// カメレース2連単オッズ情報永続状態作成用JSON作成
		/// </summary>
		/// <param name="_info">カメ2連単オッズ情報</param>
		static public JSONObject CreateExactaOddsInfoJSON( TurtleExactaOddsInfo[] _info  ){
			// Writes each pair as a three-element array in ExactaDataIndex order, so
			// ParseTurtleExactaOddsInfo can read it back.
			JSONObject json = new JSONObject();
			
			if( _info != null && _info.Length > 0 ){
				for( int i = 0; i < _info.Length; ++i ){
					JSONObject child_json = new JSONObject();
					child_json.add( _info[i].turtle_id_1st );
					child_json.add( _info[i].turtle_id_2rd );
					child_json.add( (double)_info[i].exacta_odds );
					json.add( child_json );
				}
			}
			return json;
		}

		/// <summary>
		/// Three cases decided by which keys exist: "remain_time" means the race has not finished,
		/// so result fields are cleared; "winning_amount" without it means a finished race; neither
		/// means a stored bet record. When both keys are present the remaining-time case wins.
		/// </summary>
		static public void ParseTurtleRaceResultInfo( JSONObject _json, ref TurtleRaceResultInfo _turtle_race_result_info )
        {
			if( _json.contains( "remain_time" ) || _json.contains( "winning_amount" ) ){
				if( _json.contains( "remain_time" ) ){
					_turtle_race_result_info.time = JSONHelper.GetInt( _json, "remain_time" );
					_turtle_race_result_info.turtle_id_1st = string.Empty;
					_turtle_race_result_info.turtle_id_2rd = string.Empty;
					_turtle_race_result_info.winning_amount = 0;
					_turtle_race_result_info.gold = 0;
				}else{
					_turtle_race_result_info.turtle_id_1st = JSONHelper.GetString( _json, "turtle1" );
					_turtle_race_result_info.turtle_id_2rd = JSONHelper.GetString( _json, "turtle2" );
					_turtle_race_result_info.winning_amount = JSONHelper.GetInt( _json, "winning_amount" );
					_turtle_race_result_info.gold = JSONHelper.GetInt( _json, "gold" );
					_turtle_race_result_info.time = 0;
				}
				
			}else{
				_turtle_race_result_info.time = JSONHelper.GetInt( _json, "remain_time" );
				_turtle_race_result_info.bet_mode =
						(BetType)( JSONHelper.GetInt( _json, "bet_mode" ) );
				_turtle_race_result_info.bet_money = JSONHelper.GetInt( _json, "bet_money" );
				_turtle_race_result_info.betted_time = DataUtil.ToDateTime( JSONHelper.GetString( _json, "betted_at" ) );
				_turtle_race_result_info.winning_amount = JSONHelper.GetInt( _json, "amount" );
				_turtle_race_result_info.is_win = JSONHelper.GetBool( _json, "win" );
				
				// bet_turtle holds one id for a win bet or two for an exacta; a single id fills
				// the second slot with "0".
				string[] s = JSONHelper.GetStringArray ( _json, "bet_turtle" );
				if( s != null ){
					_turtle_race_result_info.turtle_id_1st_bet = s[ 0 ];
					_turtle_race_result_info.turtle_id_2nd_bet = ( s.Length > 1 ) ? s[ 1 ] : "0";
				}

				// Same rule for the winners list: a single entry leaves the second place as "0".
				s = JSONHelper.GetStringArray ( _json, "winners" );
				if( s != null ){
					_turtle_race_result_info.turtle_id_1st = s[ 0 ];
					_turtle_race_result_info.turtle_id_2rd = ( s.Length > 1 ) ? s[ 1 ] : "0";
				}
			}
		}
		
		//生産ジョブ情報をパース
		static public void ParseProductionJob( JSONObject _json, ref ProductionJobInfo _product_job ){
			// The object's entries are keyed "1" to "n"; entry i is read from key i+1 and tagged
			// as ProductionJob i, so key "1" is IronBlacksmith. Missing keys leave zeroed entries.
			if( _json == null || !_json.available ) return;

            _product_job.status_list = new ProductionJobInfo.Status[_json.arraySize];
			for( int i = 0; i < _json.arraySize; ++ i ){
				JSONObject _json2 = JSONHelper.GetJSONObjectByKeyArray( _json, (i+1).ToString() );
				if( _json2 == null ){
					continue;
				}
				_product_job.status_list[i].type = (ProductionJob)i;
				_product_job.status_list[i].exp = JSONHelper.GetInt( _json2, "exp" );
				_product_job.status_list[i].level = JSONHelper.GetInt( _json2, "level" );
			}
		}

		/// <summary>
		/// Same layout as ParseProductionJob: key i+1 fills entry i tagged as PickingType i, so key
		/// "1" is Cut.
		/// </summary>
		static public void ParseGatherSkill( JSONObject _json, ref GatherSkill _gather_skill  ){
			if( _json == null || !_json.available ) return;
			
            _gather_skill.status_list = new GatherSkill.Status[_json.arraySize];
			for( int i = 0; i < _json.arraySize; ++ i ){
				JSONObject json2 = JSONHelper.GetJSONObjectByKeyArray( _json, (i+1).ToString() );
				if( json2 == null ){
					continue;
				}
				_gather_skill.status_list[i].type = (PickingType)i;
				_gather_skill.status_list[i].exp = JSONHelper.GetInt( json2, "exp" );
				_gather_skill.status_list[i].level = JSONHelper.GetInt( json2, "level" );
			}
		}

        /// <summary>
        /// Needs both a non-empty "place_type" label and a "place" object. The label picks the enum
        /// value, and only the matching sub-struct is filled; the other sub-structs keep their old
        /// contents.
        /// </summary>
        public static void ParseGatherEncountPlaceInfo(JSONObject _json, ref GatherEncountPlaceInfo _info)
        {
			if( _json == null || !_json.available ) return;

			string place_type_str = JSONHelper.GetString( _json, "place_type" );
			JSONObject place_json = _json.get( "place" );
			if( string.IsNullOrEmpty( place_type_str ) == false && place_json != null ){
				_info.place_type = LabeledEnum.ToEnum<GatherEncountPlaceInfo.GatherEncountPlaceType>( place_type_str );
				switch( _info.place_type ){
				case GatherEncountPlaceInfo.GatherEncountPlaceType.Field:{
						_info.field.object_id = JSONHelper.GetString( place_json, "object_id" );
						string seed_str = JSONHelper.GetString( place_json, "seed" );
						if( string.IsNullOrEmpty( seed_str ) == false ){
                            // The seed arrives as text and is parsed as a long; a non-numeric
                            // string leaves 0.
                            long.TryParse(seed_str, out _info.field.seed);
						}
					}
					break;
				case GatherEncountPlaceInfo.GatherEncountPlaceType.DungeonRoute:{
						JSONObject _json4 = place_json.get( "dungeon_progress" );
						if( _json4 != null ){
							// The full dungeon code is read from "dungeon_full_cd" into
							// dungeon_cd.
							_info.dungeon_route.dungeon_progress.dungeon_cd = JSONHelper.GetString( _json4, "dungeon_full_cd" );
							_info.dungeon_route.dungeon_progress.rank_cd = JSONHelper.GetString( _json4, "rank_cd" );
							_info.dungeon_route.dungeon_progress.route_number = JSONHelper.GetInt( _json4, "route_number" );
							_info.dungeon_route.dungeon_progress.floor_number = JSONHelper.GetInt( _json4, "floor_number" );
						}
					}
					break;
				case GatherEncountPlaceInfo.GatherEncountPlaceType.RouteClear:{
						JSONObject _json4 = place_json.get( "dungeon_progress" );
						if( _json4 != null ){
							_info.route_clear.dungeon_progress.dungeon_cd = JSONHelper.GetString( _json4, "dungeon_full_cd" );
							_info.route_clear.dungeon_progress.rank_cd = JSONHelper.GetString( _json4, "rank_cd" );
							_info.route_clear.dungeon_progress.route_number = JSONHelper.GetInt( _json4, "route_number" );
							_info.route_clear.dungeon_progress.floor_number = JSONHelper.GetInt( _json4, "floor_number" );
						}
						// Read from the place object, outside "dungeon_progress".
						_info.route_clear.clear_count = JSONHelper.GetInt( place_json, "clear_count" );
					}
					break;
				case GatherEncountPlaceInfo.GatherEncountPlaceType.MonstersDen:{
						_info.monsters_den.object_id = JSONHelper.GetString( place_json, "object_id" );
						_info.monsters_den.daimaseki_cd = JSONHelper.GetString( place_json, "daimaseki_cd" );
						_info.monsters_den.floor_number = JSONHelper.GetInt( place_json, "floor_number" );
					}
					break;
				}
			}
		}

        public static void ParseGatherEncountInfo(JSONObject _json, ref GatherEncountInfo _info)
        {
			// Gathers one gathering result: picking type, guaranteed items, scratch data,
			// drop-master keys, counters and finally the place. Null or unavailable input changes
			// nothing.
			if( _json == null || !_json.available ) return;

			// 採取地タイプ
			JSONObject object_json = JSONHelper.GetJSONObjectByKeyArray( _json, "drop_master", "key", "gather_cd" );
			string gather_cd_str = JSONHelper.GetString( object_json );
			// The gather code under drop_master.key.gather_cd decides the picking type through
			// ToPickingType, e.g. "50000200" gives Mine.
			_info.picking_type = DataUtil.ToPickingType( gather_cd_str );

			// 確定入手アイテム
			JSONObject json =_json.get( "items" );
			if( json != null && json.IsArray && json.arraySize > 0 ){
				_info.item_list.list = new ItemConsume[json.arraySize];
				for( int i = 0; i < json.arraySize; ++i ){
					JSONObject json_item = JSONHelper.GetJSONObjectInArray( json, i );
					if( json_item == null ){
						continue;
					}
					string id_str = JSONHelper.GetString( json_item, "id" );
					string num_str = JSONHelper.GetString( json_item, "num" );
					// Item id and count arrive as strings; unparsable text leaves 0.
					int.TryParse( id_str, out _info.item_list.list[i].item_cd );
					int.TryParse( num_str, out _info.item_list.list[i].num );
				}
			}
			
			// 当たり判定用の図形指定番号
			object_json = JSONHelper.GetJSONObjectByKeyArray( _json, "scratch_circles" );
			if( object_json != null && object_json.IsArray && object_json.arraySize > 0 ){
				_info.scratch_circles = new int[ object_json.arraySize ];
				for( int i = 0; i < object_json.arraySize; ++i ){
					_info.scratch_circles[i] = JSONHelper.GetInt( object_json, i );
				}
			}

			// 当たり判定のポインタ
			_info.scratch_pointer = JSONHelper.GetInt( _json, "scratch_pointer" );
			// point_lv is filled from the same "scratch_pointer" key as scratch_pointer.
			_info.point_lv = JSONHelper.GetInt( _json, "scratch_pointer" );

			// 採取アイテムのドロップ担当情報（タイトル用）
			JSONObject _json_2 = _json.get( "drop_master" );
			if( _json_2 != null ){
				// 担当名
				_info.drop_master.master_name = JSONHelper.GetString( _json_2, "master_name" );
				JSONObject _json_3 = _json_2.get( "key" );
				if( _json_3 != null ){
					// 担当するマップコード
					_info.drop_master.key_map_cd = JSONHelper.GetString( _json_3, "map_cd" );
					// 担当するエリアコード
					_info.drop_master.key_area_cd = JSONHelper.GetString( _json_3, "area_cd" );
					// 担当する採取地コード
					_info.drop_master.key_gather_cd = JSONHelper.GetString( _json_3, "gather_cd" );
					// 担当するダンジョンコード
					_info.drop_master.key_dungeon_cd = JSONHelper.GetString( _json_3, "dungeon_cd" );
					// 担当するダンジョンランクコード
					_info.drop_master.key_dungeon_rank_cd = JSONHelper.GetString( _json_3, "dungeon_rank_cd" );
					// 担当する大魔石コード
					_info.drop_master.key_daimaseki_cd = JSONHelper.GetString( _json_3, "daimaseki_cd" );
				}
			}

			
			// 使用GP
			_info.gp = _json.contains( "gp" ) ? JSONHelper.GetInt( _json, "gp" ) : 0;
			// 当たり回数
			_info.hit_count = _json.contains( "hit_count" ) ? JSONHelper.GetInt( _json, "hit_count" ) : 0;
			// ピクシーコイン消費数
			_info.used_fairy_coin = _json.contains( "used_fairy_coin" ) ? JSONHelper.GetInt( _json, "used_fairy_coin" ) : 0;
			// 探した回数
			_info.gather_count = _json.contains( "gather_count" ) ? JSONHelper.GetInt( _json, "gather_count" ) : 0;
			// 調べる行動回数
			_info.investigate_count = _json.contains( "investigate_count" ) ? JSONHelper.GetInt( _json, "investigate_count" ) : 0;
			
			// 採取地の情報
			ParseGatherEncountPlaceInfo( _json, ref _info.place );
		}

		/// <summary>
		/// カメレースのカメ状態定義をサーバ定義へ変換
		/// </summary>
		/// <param name="_turtle_condition">カメレースのカメ状態定義</param>
		static public string ToTurtleRaceConditionFromClient(int _turtle_condition ){
			// Casts the integer to TurtleRaceCondition and returns its label, e.g. 2 gives "bad".
			return LabeledEnum.ToLabel( (TurtleRaceCondition)_turtle_condition );
		}
		
		/// <summary>
		/// カメレースのカメ状態定義をクライアント定義へ変換
		/// </summary>
		/// <param name="_turtle_condition_str">カメレースのカメ状態定義</param>
		static public int ToTurtleRaceConditionToClient( string _turtle_condition_str ){
			// Looks up the enum member carrying the label, e.g. "normal" gives 3, and returns its
			// integer.
			return (int)LabeledEnum.ToEnum<TurtleRaceCondition>( _turtle_condition_str );
		}
			#region ChargeItem

			/// <summary>
			/// チャージアイテム構造体
			/// </summary>
			public struct ChargeItem
			{
				/// <summary>
				/// Total coin balance; the breakdown below splits it by origin.
				/// </summary>
				public int fairy_coin;
				public int character_remake_ticket;
				/// <summary>
				/// Null unless the server sent a non-empty "fairy_coin_breakdown" array.
				/// </summary>
				public FairyCoinInfo[] fairy_coin_breakdown;

				public struct FairyCoinInfo
				{
						public FairyCoinType origin;
						public int amount;
				};

				/// <summary>
				/// Matched by exact name; an unknown origin string parses to free (0).
				/// </summary>
				public enum FairyCoinType
				{
						free = 0,
						ios_bonus,
						android_bonus,
						ios,
						android,
				};
			};

			/// <summary>
			/// チャージアイテム商品情報
			/// </summary>
			public struct ChargeItemInfo
			{
				/// <summary>
				/// Store product identifier; item_cd and the amounts are unsigned.
				/// </summary>
				public string product_id;
				public uint item_cd;
				public string item_key;
				public uint item_amount;
				public uint bonus_item_amount;
			};

			/// <summary>
			/// チャージ状態
			/// </summary>
			public struct ChargeStatus
			{
				/// <summary>
				/// Monthly spending total as sent by the server.
				/// </summary>
				public int monthly_total;
				/// <summary>
				/// Left at its previous value when the server sends no purchase time.
				/// </summary>
				public DateTime last_purchased_at;
				public string last_task_cd;
			};

			#endregion //ChargeItem


		/// <summary>
		/// Static helpers converting the server's string codes, dates and item ids to client values
		/// and back; every method is static.
		/// </summary>
		public class DataUtil{
			/// <summary>
			/// UTC-kinded epoch shared by FromUnixTime and ToUnixTime, so both conversions use the
			/// same origin.
			/// </summary>
			private static readonly DateTime UnixEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

			//マップコードロケーションID
			//プレイヤーがいる場所情報からロケーションIDを求める
			static public int ToLocaionId( string _mapCode ){
				// Builds a numeric location id from a map code whose digits sit at positions 1-2,
				// 4-5 and 7-8. The dungeon number is offset by 10 so that dungeon 0 is still
				// nonzero. Tracing "M01A02D03": map 1, area 2, dungeon 3+10=13, giving 1000000 +
				// 20000 + 1300 = 1021300. Shorter codes give 0 for the missing parts.
				Debug.Log( _mapCode );
				int pre;
				// Requires at least three characters before reading positions 1 and 2; otherwise
				// the map number is 0.
				int mapNum = ( 3 <= _mapCode.Length && int.TryParse( _mapCode.Substring(1,2), out pre ) ) ? pre : 0;
				pre = 0;
				int areaNum = ( 6 <= _mapCode.Length && int.TryParse( _mapCode.Substring(4,2), out pre ) ) ? pre : 0;
				pre = 0;
				// With a nine-character code the result is at least 10, which ToDungeonCode undoes
				// by subtracting 10.
				int dungeonNum = ( 9 <= _mapCode.Length ) ? ( int.TryParse( _mapCode.Substring(7,2), out pre ) ? pre : 0 ) + 10 : 0;
				return ( mapNum * 1000000 ) + ( areaNum * 10000 ) + ( dungeonNum * 100 );
			}
			
			//ロケーションIDをフルダンジョンコードに変換
			static public string ToFullDungeonCode( int _location_id ){
				// Concatenates the three code helpers, e.g. 1021300 gives "M01" + "A02" + "D03" =
				// "M01A02D03", the reverse of ToLocaionId.
				return ToMapCode( _location_id ) + ToAreaCode( _location_id ) + ToDungeonCode( _location_id );
			}
			
			//ロケーションIDをマップコードに変換
			static public string ToMapCode( int _location_id ){
				// Handles two id shapes: a three-digit id such as 302 keeps the map in the
				// hundreds (giving "M03"), and a full id of 1000000 or more keeps it in the
				// millions. Ids between 1000 and 999999, and below 100, give an empty string.
				if( _location_id < 1000 && _location_id >= 100 ){
					int num = _location_id / 100;
					return "M" + num.ToString("00");
				}else if( _location_id >= 1000000 ){
					int num = _location_id / 1000000;
					return "M" + num.ToString("00");
				}
				return string.Empty;
			}
			
			//ロケーションIDをエリアコードに変換
			static public string ToAreaCode( int _location_id ){
				// For a three-digit id the area is the last two digits, e.g. 302 gives "A02"; for
				// a full id it is the ten-thousands pair, e.g. 1021300 gives 102 % 100 = "A02".
				if( _location_id < 1000 && _location_id >= 100 ){
					int num = _location_id % 100;
					return "A" + num.ToString("00");
				}else if( _location_id >= 1000000 ){
					int num = _location_id / 10000 % 100;
					return "A" + num.ToString("00");
				}
				return string.Empty;
			}

			/// <summary>
			/// Joins two codes into a three-digit area id: the digits after each prefix letter are
			/// parsed, e.g. "M03" and "A02" give 3*100 + 2 = 302. Codes of two characters or fewer
			/// count as 0.
			/// </summary>
			static public uint ToAreaID( string _map_cd, string _area_cd ){
				uint mapID = 0;
				if( _map_cd.Length > 2){
					uint.TryParse( _map_cd.Substring( 1, 2 ), out mapID );
				}
				uint areaCd = 0;
				if( _area_cd.Length > 2){
					uint.TryParse( _area_cd.Substring( 1, 2 ), out areaCd );
				}
				return ( mapID * 100 ) + areaCd;
			}
			
			//ロケーションIDをダンジョンコードに変換
			static public string ToDungeonCode( int _location_id ){
				// Only full ids of 1000000 or more carry a dungeon part: the hundreds pair minus
				// the offset 10 added by ToLocaionId, e.g. 1021300 gives 13 - 10 = "D03".
				if( _location_id >= 1000000 ){
					int num = ( _location_id / 100 % 100 ) - 10;
					return "D" + num.ToString("00");
				}
				return string.Empty;
			}
			
			//ダンジョンランクコード
			static public string ToDungeonRankCode( int _rank ){
				// Ranks of 100 or more become event codes and smaller ones normal codes, keeping
				// only the last two digits, e.g. 105 gives "E05" and 3 gives "R03".
				string ret = string.Empty;
				if( _rank >= 100){
					ret = "E";
				}else{
					ret = "R";
				}
				ret += ( _rank % 100 ).ToString("00");
				return ret;
			}

			//採取地コードを取得
			static public string ToGatherCode( PickingType _type ){
				// Gather codes step by 100 from a fixed base, with the enum value shifted by one:
				// Cut (0) gives 50000100 and MagicShine (3) gives 50000400.
				return ( 50000000 + ( 100 * ( (int)_type + 1 ) ) ).ToString();
			}

			//採集地コードから採取者のタイプを取得
			static public PickingType ToPickingType( string _gather_cd ){
				int n = 0;
				if( int.TryParse( _gather_cd, out n ) ){
					// Reverses ToGatherCode, e.g. 50000200 gives (200/100) - 1 = 1, which is Mine.
					int _type = ( ( n - 50000000 ) / 100 ) - 1;
							
					// Only values 0 to MagicShine are accepted; anything else, or non-numeric
					// text, returns None.
					if( _type >= 0 && _type <= (int)PickingType.MagicShine ){
						return (PickingType)( _type );
					}
				}
				return PickingType.None;
			}

			// 年齢コードから見た目年齢へ変換
			static public int ToAgeCodeFromClient( int _AgeConfigType  ){
				// Maps a client age setting to the server code in reverse order: 0 gives 4, 1
				// gives 3, 3 gives 1. Negative input is clamped to 0 first, and 4 or more falls
				// through to 4.
				int n = ( _AgeConfigType + 1 > 0 ) ? ( _AgeConfigType + 1 ) : 1;
				return ( 5 - n >0 ) ? 5 - n : 4;
			}
			
			/// <summary>
			/// Inverse of ToAgeCodeFromClient: code 4 gives 0 and code 1 gives 3. Codes of 0 or
			/// below are treated as 1, giving 3, and codes above 4 give 0.
			/// </summary>
			static public int ToAgeCodeToClient( int _age_cd  ){
				int ret = ( _age_cd - 1 >= 0 ) ? ( _age_cd - 1 ) : 0;
				return ( 3 - ret >= 0 ) ? 3 - ret : 0;
			}

			/// <summary>
			/// Parses with the current culture; when parsing fails TryParse sets the result to
			/// DateTime.MinValue rather than throwing.
			/// </summary>
			static public DateTime ToDateTime( string _time ){
				DateTime member;
				member = new DateTime();
				DateTime.TryParse( _time, out member );
				return member;
			}
			
			/// <summary>
			/// Parses the text, converts it to UTC (a value without a Kind is treated as
			/// device-local time), then adds nine hours. The result still carries DateTimeKind.Utc,
			/// so later conversions must not shift it again.
			/// </summary>
			static public DateTime ToDateTimeJP( string _time ){
				DateTime member;
				member = new DateTime();
				DateTime.TryParse( _time, out member );
				
				//タイムゾーンを日本時間に固定
                member = TimeZoneInfo.ConvertTimeToUtc(member) + new TimeSpan(9, 0, 0);

				return member;
			}

			/// <summary>
			/// アイテムIDからアイテムの種類を取得
			/// </summary>
			/// <param name="_item_id">アイテムID</param>
			/// <returns>アイテムの種類</returns>
			public static ItemKind ToItemKind( uint _item_id )
			{
				// The item kind is the id divided by ten million, e.g. 20000001 gives 2
				// (consumable), 45000000 gives 4 (equipment) and 230000000 gives 23 (important);
				// unlisted prefixes become Other.
				uint item_kind_id = _item_id / 10000000;
				ItemKind item_kind;
				switch( item_kind_id ){
					case 2: item_kind = ItemKind.Consumption; break;	// 消費系
					case 4:
					case 5: item_kind = ItemKind.Equipment; break;		// 装備品
					case 6: item_kind = ItemKind.Important; break;		// 大事なもの
						
					case 22:		// ~			// 大事なもの
					case 23:
					case 24:
					case 25:
					case 26:
					case 27: item_kind = ItemKind.Important; break;
					default: item_kind = ItemKind.Other; break;
				}
				
				return item_kind;
			}
			
			//アイテムコードを取得
			static public string ToItemcd( uint _item_id )
			{
				// Pads to nine digits, e.g. 123 gives "000000123"; ids with more digits are
				// written in full.
				return _item_id.ToString("000000000");
			}
			
			//大魔石コード
			static public string ToDaimasekiCode( int _daimaseki_level ){
				// Negative levels give an empty string; otherwise the level follows the prefix,
				// e.g. 3 gives "DM3".
				return ( 0 <= _daimaseki_level ) ? ("DM" + _daimaseki_level.ToString()) : string.Empty;
			}
			
			//大魔石コードの番号を取得
			static public int ToDaimasekiLevel( string _daimaseki_cd ){
				// Reads only the single character after the two-letter prefix, so "DM3" gives 3
				// and "DM12" gives 1; codes of two characters or fewer give 0.
				int num = 0;
				if( _daimaseki_cd.Length > 2 ){
					int.TryParse( _daimaseki_cd.Substring(2, 1), out num );
				}
				return num;
			}
			
			//クエスト種類をint値に変換
			static public int QuestTypeToIndex( QuestType _type ){
				// NMQ is sent as 0, so the other types keep their enum values: Story 1, Normal 2.
				// None is also 0 and therefore reads back as NMQ.
				if( _type == QuestType.NMQ ){
					return 0;
				}
				return (int)_type;
			}
			
			//int値からクエスト種類に変換
			static public QuestType IndexToQuestType( int _index ){
				// 0 maps to NMQ; other values are cast directly, so 3 also yields NMQ and unknown
				// numbers become unnamed values.
				if(_index == 0){
					return QuestType.NMQ;
				}
				return (QuestType)_index;
			}

			/// <summary>
			/// 文字列からenumへキャスト
			/// </summary>
			/// <param name="_str"></param>
			/// <returns></returns>
			public static T EnumParse<T>( string _str ) {
				// Wraps Enum.Parse, which is case-sensitive and also accepts numeric strings such
				// as "2". Null, empty or unmatched input throws inside Enum.Parse and falls back
				// to default(T), the zero member.
				T ret;
				try{
					ret = (T)System.Enum.Parse( typeof( T ), _str );
				}catch{
					ret = default(T);
				}
				return ret;
			}

			/// <summary>
			/// UnixTimestamp値から日時情報へ変換
			/// </summary>
			/// <param name="unixTime"></param>
			/// <returns></returns>
			public static DateTime FromUnixTime(long unixTime)
			{
				// Adds the seconds to the UTC epoch, so the result is a UTC DateTime; negative
				// values give times before the epoch.
				return UnixEpoch.AddSeconds(unixTime);
			}

			/// <summary>
			/// 日時情報からUnixTimestamp値へ変換
			/// </summary>
			/// <param name="dateTime"></param>
			/// <returns></returns>
			public static long ToUnixTime(DateTime dateTime)
			{
				// TotalSecondsがdoubleで返ってくるのでlongへ変換してリターンします
				dateTime = dateTime.ToUniversalTime();
				// A value with Kind Unspecified is treated as local time by ToUniversalTime;
				// fractional seconds are truncated toward zero.
				return (long)dateTime.Subtract(UnixEpoch).TotalSeconds;
			}
		}

		#region a-dungeon

		/// <summary>
		/// ダンジョン情報
		/// </summary>
		public struct Dungeon
		{
			/// <summary>
			/// Dungeon description whose ranks each carry a Progress block; the route and floor
			/// layout here uses integer arrays instead of the typed RouteInfo structs used by the
			/// parsers.
			/// </summary>
			public int map_id;
			public int retry_wait;
			public Rank[] ranks;
			
			public struct Rank
			{
				public int id;
				/// <summary>
				/// Dungeon.Rank.Type numbers Normal 0 and Event 1, unlike DungeonType, which uses 1
				/// and 2.
				/// </summary>
				public Type type;
				public string first_clear_at;
				public int perfect_bonus_count;
				public int clear_count;
				public int rank_status;
				public Progress rank_progress;

				public enum Type
				{
					None = -1,
					Normal = 0,
					Event = 1,
				};
				
				public struct Progress
				{
					public int kill_count;
					public int defeat_count;
					public int give_up_count;
					public int continue_count;
					public int escape_count;
					public int gain_exp;
					public int gain_gold;
					public int total_item_count;
					public int total_rare_item_count;
					public Route route_info;

					public struct Route
					{
						public long route_seed;
						public int[] route_array;
						public int[] route_status_array;
						public int[] route_progress;
						public ClearGather route_clear_gather;
						public Floor floor_info;
						
						public struct ClearGather
						{
							public string gather_cd;
							public int[] status;
							public int clear_count;
							public int[] statuses;
						}

						public struct Floor
						{
							public long floor_seed;
							/// <summary>
							/// Two-dimensional arrays, one row per floor cell.
							/// </summary>
							public int[,] floor_array;
							public int[,] floor_progress;
						}
					}
				}
			};
		}

		/// <summary>
		/// ダンジョン種別
		/// </summary>
		public enum DungeonType
		{
			/// <summary>
			/// ParseDungeonRankInfo chooses Event for codes starting with 'E' and Normal for all
			/// others.
			/// </summary>
			Normal = 1,
			Event = 2,
		};
			
		/// <summary>
		/// ダンジョン進行情報
		/// </summary>
		public struct DungeonProgress{
			/// <summary> ダンジョンコード </summary>
			public string dungeon_cd;
			/// <summary> ダンジョンランクコード </summary>
			public string rank_cd;
			/// <summary> ルート番号（1～99） </summary>
			public int route_number;
			/// <summary> フロア番号（1～99） </summary>
			public int floor_number;
		}

		/// <summary>
		/// ダンジョンランク情報(旅人情報)永続情報
		/// </summary>
		public struct DungeonRankInfo {
			/// <summary> ダンジョンランク </summary>
			public int dungeon_rank;

			/// <summary> ダンジョン種別 </summary>
			public DungeonType dungeon_type;

			/// <summary> 生存クリアボーナスカウント </summary>
			public int perfect_bonus_count;

			/// <summary> クリア回数 </summary>
			public int clear_count;
		};

		/// <summary>
		/// ダンジョンランク情報( 進行状況 )
		/// </summary>
		public struct DungeonStatusRankProgressInfo{
			/// <summary> 撃破回数 </summary>
			public int kill_count;

			/// <summary> 全滅回数 </summary>
			public int defeat_count;

			/// <summary> ギブアップ回数 </summary>
			public int give_up_count;

			/// <summary> コンティニュー回数 </summary>
			public int continue_count;

			/// <summary> 逃走回数 </summary>
			public int escape_count;

			/// <summary> 獲得経験値の累計 </summary>
			public int gain_exp;

			/// <summary> 獲得ゴールドの累計 </summary>
			public int gain_gold;

			/// <summary>
			/// 総獲得アイテムの累計
			/// </summary>
			public int total_item_count;

			/// <summary>
			/// 総獲得レアアイテムの累計
			/// </summary>
			public int total_rare_item_count;

			/// <summary>
			/// ルート進行情報
			/// </summary>
			public RouteInfo route_inf;
		};

		/// <summary>
		/// ルート情報
		/// </summary>
		public struct RouteInfo
		{
			/// <summary>
			/// ダンジョンルート情報
			/// </summary>
			public DungeonRouteInfo dungeon_route_inf;
			
			/// <summary>
			/// ルートクリア情報
			/// </summary>
			public RouteClearGatherInfo route_clear_gather_inf;
			
			/// <summary>
			/// フロア情報
			/// </summary>
			public DungeonFloorInfo dungeon_floor_inf;
		};

		/// <summary>
		/// ダンジョンルート情報
		/// </summary>
		public struct DungeonRouteInfo
		{
			/// <summary> ルート生成シード </summary>
			public long route_seed;
			
			/// <summary>
			/// Named values 1 to 3; ParseDungeonRouteInfo casts integers without checking range.
			/// </summary>
			public enum RouteType
			{
				Normal = 1,
				Gold = 2,
				Boss = 3,
			};
			/// <summary> 通常１、ゴールド２、ボス３ </summary>
			public RouteType[] route_array;

			/// <summary> ルート分岐のチェックフラグ </summary>
			public bool[] route_status_array;

			/// <summary>
			/// Named values 0 to 4, cast directly from the server's integers.
			/// </summary>
			public enum RouteProgressType
			{
				Notyet = 0,
				Progress = 1,
				Clear = 2,
				Giveup = 3,
				Defeat = 4,
			};
			/// <summary> ルート分岐の進行状況 </summary>
			public RouteProgressType[] route_progress;
		};

		/// <summary>
		/// ルートクリア情報
		/// </summary>
		public struct RouteClearGatherInfo
		{
			/// <summary> 採取コード情報 </summary>
			public string gather_cd;
			/// <summary> クリア回数 </summary>
			public int clear_count;
			/// <summary> 状態 </summary>
			public int[] status;
		};

		/// <summary>
		/// ダンジョンのフロア情報
		/// </summary>
		public struct DungeonFloorInfo{
			/// <summary>
			/// フロア生成シード
			/// </summary>
			public long floor_seed;
			/// <summary> 0:敵情報、1:宝箱情報、2:存在採取地情報、3:ゴールドルート情報 </summary>
			public FloorElement[] floor_array;
			/// <summary> フロアの進行状況 </summary>
			public FloorProgressElement[] floor_progress;
		}


		/// <summary>
		/// フロアマスの状態
		/// </summary>
		public struct FloorElement{
			/// <summary>
			/// The four flags are read from positions 0 to 3 of each cell array; a short cell
			/// leaves them all false.
			/// </summary>
			public bool exist_enemy;		//存在敵情報
			public bool exist_tresure_box;	//存在宝箱情報
			public bool exist_gather;		//存在採取情報
			public bool is_gold_route;		//ゴールドルート情報
		}
		/// <summary>
		/// Positions inside each floor cell array; num (4) is the minimum cell length
		/// ParseDungeonFloorInfo accepts.
		/// </summary>
		enum FloorElementType{
			exist_enemy = 0,
			exist_tresure_box,
			exist_gather,
			is_gold_route,
			num,
		}
		
		/// <summary>
		/// フロアマスの進行状態
		/// </summary>
		public struct FloorProgressElement{
			/// <summary>
			/// The three states come from positions 0 to 2 of each progress cell; a short cell
			/// leaves them at Notyet.
			/// </summary>
			public FloorProgressState enemy_state;		//敵の処理情報
			public FloorProgressState tresure_box_state;//宝箱の処理情報
			public FloorProgressState gather_state;		//採取地情報
			
			/// <summary>
			/// Notyet is 0, so a default or skipped cell reads as not yet handled.
			/// </summary>
			public enum FloorProgressState{
				Notyet = 0,
				Done,
				Avoid,
				Error,
			}
		}
		/// <summary>
		/// Positions inside each progress cell; num (3) is the minimum accepted cell length.
		/// </summary>
		enum FloorProgressElementType{
			enemy_state = 0,
			tresure_box_state,
			gather_state,
			num,
		}

		#endregion


		#region Daimaseki : a-daimaseki

		/// <summary>
		/// モンスターの巣のフロア情報
		/// </summary>
		public struct MonsterDenFloorInfo{
			/// <summary> マップコード </summary>
			public string	map_cd;
			/// <summary> エリアコード </summary>
			public string	area_cd;
			/// <summary> 配置オブジェクトのID </summary>
			public int		object_id;
			/// <summary> 大魔石コード </summary>
			public string	daimaseki_cd;
			/// <summary> フロア番号 </summary>
			public int		floor_number;

			/// <summary>
			/// フロア生成シード
			/// </summary>
			public long floor_seed;
			/// <summary> 0:敵情報、1:宝箱情報、2:存在採取地情報、3:ゴールドルート情報 </summary>
			public FloorElement[] floor_array;
			/// <summary> フロアの進行状況 </summary>
			public FloorProgressElement[] floor_progress;
		}

		#endregion //a-daimaseki


		#region Game

		/// <summary>
		/// NPC画像情報
		/// </summary>
		public struct PortraitInfo
		{
			/// <summary>
			/// NPC情報
			/// </summary>
			public string player_id;
			/// <summary>
			/// サイズ固定の画像データ
			/// </summary>
			public byte[] portrait;
		};

		#endregion //Game


		#region BattleJob

		/// <summary>
		/// 敵撃破情報
		/// </summary>
		public struct EnemyDefeatInfo{
			/// <summary> 撃破した敵の敵コード </summary>
			public string enemy_id;
			/// <summary> enemy_cdの種類を倒した合計数 </summary>
			public int enemy_count;
		};
		
		
		#endregion //BattleJob
		
		#region ProductionJob
		
		/// <summary>
		/// 調合情報
		/// </summary>
		public struct ProductInfo{
			/// <summary> 調合したアイテムのレシピコード </summary>
			public int recipe_id;
			/// <summary> recipe_idの種類を生産した合計数 </summary>
			public int product_count;
		};

		/// <summary>
		/// 生産ジョブ情報
		/// </summary>
		public struct ProductionJobInfo{
			/// <summary>
			/// Entry i comes from JSON key i+1 and is tagged as ProductionJob i.
			/// </summary>
			public Status[] status_list;

			public struct Status{
				public ProductionJob type;
				public int level;
				public int exp;
			};
		};
		
		
		#endregion //ProductionJob

		#region Gather

		/// <summary>
		/// 採取スキル情報
		/// </summary>
		public struct GatherSkill{
			/// <summary>
			/// Entry i comes from JSON key i+1 and is tagged as PickingType i.
			/// </summary>
			public Status[] status_list;

			public struct Status{
				public PickingType type;
				public int level;
				public int exp;
			};
		};

		/// <summary>
		/// 採取エンカウント情報
		/// </summary>
		public struct GatherEncountInfo{
			/// <summary>
			/// Derived from the drop master's gather code by DataUtil.ToPickingType; None when that
			/// code does not decode.
			/// </summary>
			public PickingType picking_type;
			/// <summary>
			/// Its list is only allocated when the server sends a non-empty "items" array.
			/// </summary>
			public ItemConsumeList item_list;
			public int[] scratch_circles;
			/// <summary>
			/// scratch_pointer and point_lv are both filled from the "scratch_pointer" key.
			/// </summary>
			public int scratch_pointer;
			public DropMaster drop_master;
			public GatherEncountPlaceInfo place;
			/// <summary>
			/// gp and the counters below are 0 when their key is absent.
			/// </summary>
			public int gp;
			public int hit_count;
			public int used_fairy_coin;
			public int gather_count;
			public int investigate_count;
			public int point_lv;

			public struct DropMaster{
				public string master_name;
				public string key_gather_cd;
				public string key_map_cd;
				public string key_area_cd;
				public string key_dungeon_cd;
				public string key_dungeon_rank_cd;
				public string key_daimaseki_cd;
			};
		};

		/// <summary>
		/// 採取地の情報
		/// </summary>
		public struct GatherEncountPlaceInfo{
			/// <summary>
			/// Chooses which of the four sub-structs below ParseGatherEncountPlaceInfo fills; the
			/// others are left untouched.
			/// </summary>
			public GatherEncountPlaceType place_type;
			/// <summary>
			/// Field places carry the placed object id and a seed parsed to long.
			/// </summary>
			public GatherEncountPlaceField field;
			public GatherEncountPlaceDungeonRoute dungeon_route;
			public GatherEncountPlaceMonstersDen monsters_den;
			public GatherEncountPlaceRouteClear route_clear;

			public struct GatherEncountPlaceDungeonRoute{
				public DungeonProgress dungeon_progress;
			};

			public struct GatherEncountPlaceField{
				public string object_id;
				public long seed;
			};

			public struct GatherEncountPlaceMonstersDen{
				public string object_id;
				public string daimaseki_cd;
				public int floor_number;
			};

			public struct GatherEncountPlaceRouteClear{
				public DungeonProgress dungeon_progress;
				public int clear_count;
			};

			/// <summary>
			/// Labels match the server's "place_type" strings, e.g. "dungeon_route" selects
			/// DungeonRoute.
			/// </summary>
			public enum GatherEncountPlaceType{
				[LabeledEnum("field")]
				Field = 0,
				[LabeledEnum("dungeon_route")]
				DungeonRoute = 1,
				[LabeledEnum("monsters_den")]
				MonstersDen = 2,
				[LabeledEnum("route_clear")]
				RouteClear = 3,
			};
		};

		#endregion //Gather
		
		#region Sort
		
		/// <summary>
		/// 並び順情報
		/// </summary>
		public struct ItemSortInfo{
			/// <summary>
			/// recover and material map item codes to counts, while weapon and armor list server
			/// guids; each list becomes its own key in the sort JSON.
			/// </summary>
			public SortInfoNormalItem[] recover;	//回復
			public SortInfoNormalItem[] material;	//素材
			public SortInfoEquipItem[] weapon;		//装備品
			public SortInfoEquipItem[] armor;		//装備品
		};
		
		/// <summary>
		/// 並び順情報 : 通常のアイテム情報
		/// </summary>
		public struct SortInfoNormalItem{
			/// <summary>
			/// Written as a nine-digit key by CreateJSONFromSortInfoNormalItem and read back by
			/// parsing that key.
			/// </summary>
			public int item_cd;	//消費アイテムの場合はアイテムコード、大事なものの場合は大事なものコード
			public int item_num;		//同じアイテムの合計数
		};
		
		/// <summary>
		/// 並び順情報 : 装備アイテム情報
		/// </summary>
		public struct SortInfoEquipItem{
			public string sv_guid;//サーバー側で付けるguid
		};

		/// <summary>
		/// 乗り物アイテム情報
		/// </summary>
		public struct VehicleInfo{
			/// <summary>
			/// Kept as the server's string code and written back unchanged under "vehicle_item_cd".
			/// </summary>
			public string vehicle_item_cd;
		};
		
		#endregion //Sort

        #region HireNPC

        public enum StaminaRecoverType
        {
            /// <summary>
            /// Labels give the server strings "single" and "all" for the two recovery modes.
            /// </summary>
            [LabeledEnum("single")]
            Single,	// ひとりだけ
            [LabeledEnum("all")]
            All,	// 全員
        };

        #endregion //HireNPC


        #region CommonData

		#region CommonData Enum

		/// <summary>
		/// 技能種別
		/// </summary>
		public enum SkillType
		{
			/// <summary>
			/// Gathering skills use 1 to 4 and crafting skills 11 to 14; these numbers differ from
			/// PickingType and ProductionJob, which start at 0.
			/// </summary>
			Lumberjack = 1,		//きこり
			Mining = 2,			//採掘
			Digging = 3,		//発掘
			MaglightGather = 4,	//魔光石
			Blacksmith = 11,	//アイアンブラック
			Alchemy = 12,		//錬金
			Craft = 13,			//細工
			MagForging = 14,	//魔法鍛冶
		};

		/// <summary>
		/// アイテム種別
		/// </summary>
		public enum ItemKind
		{
			/// <summary>
			/// Labels are the strings the server sends, e.g. "equipment"; LabeledEnum.ToEnum maps
			/// them back to these members.
			/// </summary>
			[LabeledEnum("consumption")]
			Consumption = 0,//回復品
			[LabeledEnum("equipment")]
			Equipment,		//装備品
			[LabeledEnum("other")]
			Other,			//その他
			[LabeledEnum("important")]
			Important,		//大事なもの

			/// <summary>
			/// Count of the real kinds (4); not a server value.
			/// </summary>
			Num,
		};
		
		/// <summary>
		/// NPC 種別
		/// </summary>
		public enum NPCType
		{
			/// <summary>
			/// ParseNPCInfo assigns PlayerNPC or EventNPC depending on whether an event NPC id is
			/// present.
			/// </summary>
			PlayerNPC = 0,	//プレイヤーNPC
			EventNPC,		//イベントNPC
			LegendNPC,		//伝説NPC
		};

		/// <summary>
		/// 装備部位
		/// </summary>
		public enum EquipmentPart{
			/// <summary>
			/// Member names are the JSON keys read by the equipment parsers, and values 0 to 11 are
			/// slot indices; None (-1) is outside every array.
			/// </summary>
			None = -1,
			right_hand = 0,	//右手
			left_hand,		//左手
			both_hands,		//両手
			helm,			//頭
			armor,			//衣装
			glove,			//手袋
			torso,			//腰
			foot,			//足元
			accessory1,		//アクセサリ1
			accessory2,		//アクセサリ2
			accessory3,		//アクセサリ3
			crystal,		//クリスタル
			/// <summary>
			/// Slot count (12) used to size every equipment list.
			/// </summary>
			Num,
		};
		
		/// <summary>
		/// ジョブ種別
		/// </summary>
		public enum JobType
		{
			/// <summary>
			/// Labels are the job strings in JSON keys and values; member values index per-job
			/// arrays.
			/// </summary>
			[LabeledEnum("general")]
			General = 0,	//一般人 general
			[LabeledEnum("warrior")]
			Warrior,		//戦士 warrior
			[LabeledEnum("witch")]
			Witch,			//魔女 witch
			[LabeledEnum("thieves")]
			Thieves,		//盗賊 thieves
			[LabeledEnum("bard")]
			Bard,			//吟遊詩人 bard
			
			/// <summary>
			/// Job count (5) used to size the per-job arrays in ParseJobStatus.
			/// </summary>
			Num
		};

		/// <summary>
		/// ルーン種別
		/// </summary>
		public enum RuneType{
			Skill = 0,		//スキル
			Ability,		//アビリティ
		};
		
		/// <summary>
		/// 採取種別
		/// </summary>
		public enum PickingType
		{
			/// <summary>
			/// Values 0 to 3 map to gather codes 50000100 to 50000400 through
			/// DataUtil.ToGatherCode; None (-1) marks an unrecognised code.
			/// </summary>
			None = -1,
			Cut = 0,	//きこり
			Mine,		//採掘
			Dig,		//発掘
			MagicShine,	//魔光石
		};
		
		/// <summary>
		/// 生産ジョブ
		/// </summary>
		public enum ProductionJob
		{
			/// <summary>
			/// Values 0 to 3 tag ProductionJobInfo entries by position; Num is the count.
			/// </summary>
			None = -1,
			IronBlacksmith = 0,	//アイアンブラック
			Alchemist,			//錬金
			Workmanship,		//細工
			MagicBlacksmith,	//魔法鍛冶
			Num,
		};

		/// <summary>
		/// カメレースのカメ状態定義
		/// </summary>
		public enum TurtleRaceCondition{
			/// <summary>
			/// Labels are the server's condition strings; the integer values are what
			/// TurtleInfo.condition stores.
			/// </summary>
			[LabeledEnum("none")]
			None = 0,
			[LabeledEnum("good")]
			Good = 1,
			[LabeledEnum("bad")]
			Bad = 2,
			[LabeledEnum("normal")]
			Normal = 3,
		}
		
		/// <summary>
		/// オッズ配列のインデックスの定義
		/// </summary>
		public enum ExactaDataIndex{
			/// <summary>
			/// Slot positions inside each exacta odds array; Num is the slot count.
			/// </summary>
			first_turtle_id = 0,
			second_turtle_id = 1,
			exacta_odds = 2,
			Num = 3,
		};

		/// <summary>
		/// ベット方法の定義
		/// </summary>
		public enum BetType{
			/// <summary>
			/// Cast from the integer "bet_mode" of a stored bet record.
			/// </summary>
			Win = 0,		//単勝
			Exacta = 1,		//2連単
			Num = 2
		}

		/// <summary>
		/// エンカウントタイプ
		/// </summary>
		public enum EncountEventType{
			/// <summary>
			/// Several names share a value (2 and 3 each appear twice), so casting an integer back
			/// to this enum cannot tell those names apart.
			/// </summary>
			Normal = 1,		//通常敵
			GrandBoss = 2,
			Den = 3,
			SubBoss = 2,	//サブボス
			RankBoss = 3,	//ランクボス
			TreasureBox = 4,//宝箱
			GoldBoss = 5,
			DenNormal = 6,	//モンスターの巣 雑魚
			DenBoss = 7,	//モンスターの巣 ボス
		};

        public enum CardStatus
        {
            /// <summary>
            /// Five tiers numbered 1 to 5, so 0 is not a named value.
            /// </summary>
            Economy = 1,
            Silver = 2,
            Gold = 3,
            Platina = 4,
            Black = 5,
        };
		
		/// <summary>
		/// 運勢種別
		/// </summary>
		public enum FortuneType
		{
			/// <summary>敵グループブースト</summary>
			BoostEnemyGroup,
			/// <summary>敵出現ブースト</summary>
			BoostEnemy,
		};
		
		/// <summary>
		/// 運勢エラー理由
		/// </summary>
		public enum FortuneErrorType
		{
			/// <summary>なし</summary>
			None,
			/// <summary>一日の制限</summary>
			DayLimit,
		};
		#endregion

		/// <summary>
		/// 運勢情報
		/// </summary>
		public struct FortuneInfo
		{
			/// <summary>
			/// Which fortune this is; param_int and param_string carry its argument.
			/// </summary>
			public FortuneType fortune_type;
			public int param_int;
			public string param_string;
			public DateTime start_at;
			/// <summary>
			/// None (0) means the fortune request succeeded.
			/// </summary>
			public FortuneErrorType error_type;
		};


		#region Job

		/// <summary>
		/// ジョブ状態情報
		/// </summary>
		public struct JobStatus{
			/// <summary>
			/// Indexed by JobType value and sized JobType.Num when filled from JSON.
			/// </summary>
			public JobParam[] job_param;
			/// <summary>
			/// Rune arrays grouped by learned/equipped and active/passive; the jagged ones are
			/// indexed by JobType.
			/// </summary>
			public JobRune job_rune;
			/// <summary> スキルポイント </summary>
			public int skill_tip;
			
			public struct JobParam
			{
				/// <summary> 現在のジョブレベル </summary>
				public int level;
				
				/// <summary> 現在のHP </summary>
				public int hp;
				
				/// <summary> 現在のMP </summary>
				public int mp;
				
				/// <summary> 現在の熟練度 </summary>
				public uint exp;
			};

			public struct JobRune
			{
				/// <summary> 覚えたアクティブルーン配列( JobTypeを添え字に使用 )</summary>
				public string[][] learned_active;

				/// <summary> 覚えたパッシブルーン配列</summary>
                public string[] learned_passive;

				/// <summary> 装備しているアクティブルーン配列 </summary>
				public string[][] equip_active;

				/// <summary> 装備しているパッシブルーン配列 </summary>
				public string[][] equip_passive;
			};
		};
		
		#endregion //Job
		
		#region Item

		/// <summary>
		/// Input for CreateJSONFromItemModifyInfo; each list becomes its own JSON key only when it
		/// has entries.
		/// </summary>
		public struct ItemModifyInfo {
			// 変更する消費アイテムリスト
			public ItemConsume[] consumption_list;
			// 変更する装備アイテムリスト
			public string[] equip_own_id_list;
		};
		
		public struct ItemUseInfo {
			// 消費するアイテム情報
			public int item_cd;
			/// <summary>
			/// Written under "amount" by CreateJSONFromItemUseInfo.
			/// </summary>
			public int num;
			// アイテム使用パラメータ情報
			public string target_player_id;
		};
		
		/// <summary>
		/// アイテム情報
		/// </summary>
		public struct ItemInfo
		{
			/// <summary>
			/// Filled from the "consumption" object, keyed by item code.
			/// </summary>
			public ItemConsume[] consume; // 消費アイテム
			/// <summary>
			/// Filled from the "equipment" array through ParseItemEquip.
			/// </summary>
			public ItemEquip[] equip; // 装備品
			public ItemOther[] other;	// その他
		};

		/// <summary>
		/// ショップアイテム情報
		/// </summary>
		public struct ShopItemInfo
		{
			public int shop_cd;
			/// <summary>
			/// Converted from the server label through LabeledEnum.
			/// </summary>
			public ItemKind kind;
			public int item_cd;
		};
		
		#endregion //Item

		#region Friend

		/// <summary>
		/// フレンド情報
		/// </summary>
		public struct FriendInfo
		{
			/// <summary>
			/// Identifier and display data copied from a friend entry.
			/// </summary>
			public string player_id;
			public string name;
			public int level;
			public string title;
			public JobType job;
			public int quest_level;
			/// <summary>
			/// Integer read from the server's "last_login_at" key.
			/// </summary>
			public int last_login;
			public string bar_message;
		};

		/// <summary>
		/// フレンドプレゼント情報
		/// </summary>
		public struct FriendPresentInfo
		{
			/// <summary>
			/// Selects which of consume or equipment ParseFriendPresentInfo fills.
			/// </summary>
			public ItemKind item_type;
			/// <summary>
			/// Holds only the first entry of the present's "item" object.
			/// </summary>
			public ItemConsume consume;
			public ItemEquip equipment;
		};

		/// <summary>
		/// フレンド関係情報
		/// </summary>
		public struct FriendshipInfo
		{
			public string requester_id;
			public string accepter_id;
			/// <summary>
			/// Cast from the integer "status_cd".
			/// </summary>
			public FriendState status_cd;
			public DateTime created_at;
			public DateTime updated_at;

			public enum FriendState
			{
				/// <summary>
				/// Values 1 to 7 cover pending requests from either side, friendship and blocks;
				/// None is 0.
				/// </summary>
				None = 0,
				ReqestRequester = 1,
				Friend = 2,
				Other = 3,
				ReqestAccepter = 4,
				BlockRequester = 5,
				BlockAccepter = 6,
				BlockMutual = 7,
			};
		};

		#endregion //Friend

		#region a-attribute
		
		/// <summary>
		/// 配置オブジェクト情報
		/// </summary>
		public struct WorldShuffleInfo{
			/// <summary> 生成シード情報 </summary>
			public string seed;
			/// <summary> 配置オブジェクト情報 </summary>
			public WorldShuffleObjectInfo[] objects;
			/// <summary> シャッフル最終日時(YYYYMMDDhhmmss) </summary>
			public string last_shuffled_at;
			/// <summary> 再シャッフルまでの残り時間 </summary>
			public int remain_time;
		
			/// <summary>
			/// True when seed holds text; parsed data without a "seed" value therefore reports
			/// itself unavailable.
			/// </summary>
			public bool IsAvailable {
				get { return ( seed!=null && seed!=string.Empty ); }
			}
		};

		/// <summary>
		/// 配置オブジェクト情報定義
		/// </summary>
		public struct WorldShuffleObjectInfo{
			/// <summary> オブジェクトID </summary>
			public int id;
			/// <summary> オブジェクト種別 </summary>
			public WorldShuffleObjectType type;
			/// <summary> オブジェクト状態 </summary>
			public WorldShuffleObjectStatus status;
			/// <summary> NPC情報（オブジェクト種別がNPCの時のみ） </summary>
			public NPCInfo npc;
		};
		
		/// <summary>
		/// Cast from each object's integer "type"; only Npc entries are expected to carry an "npc"
		/// block.
		/// </summary>
		public enum WorldShuffleObjectType
		{
			Treasure = 0,	// 宝
			Cut = 1,		// 採取：きこり
			Mine = 2,		// 採取：採掘
			Dig = 3,		// 採取：発掘
			MagicShine = 4,	// 採取：魔光石
			MonsterNest = 5,	// 巣
			Npc = 6,			// あの人
			Hero = 7,			// 訳あり旅人
			Question = 8,		// 謎
		};
		
		/// <summary>
		/// Cast from each object's integer "status".
		/// </summary>
		public enum WorldShuffleObjectStatus
		{
			NotEncount = 0,	// 未遭遇
			Success = 1,	// 成功
			Failure = 2,	// 失敗
		};
		#endregion
		#region NPC

		/// <summary>
		/// プレイヤー固有のパラメータ情報
		/// </summary>
		public struct PlayerContentInfo{
			public string player_id;
			/// <summary>
			/// Filled from the server's "quest_level" key.
			/// </summary>
			public int fame_level;
			/// <summary>
			/// When the server omits hp or mp, the parser sets them to max_hp or max_mp.
			/// </summary>
			public int hp;
			public int max_hp;
			public int mp;
			public int max_mp;
			public string present_location;
			public string recent_location;
			public int princess;
			public string princess_status;
			/// <summary>
			/// Converted from the job label, e.g. "bard" gives Bard.
			/// </summary>
			public JobType job;
			public string char_name;
			public int level;
		};
		
		/// <summary>
		/// NPC情報
		/// </summary>
		public struct NPCInfo{
			/// <summary>
			/// NPC種別
			/// </summary>
			public NPCType type;
			
			/// <summary>
			/// プレイヤーID ※PlayerNPCの場合: player_id, EventNPCの場合: event_npc_idから
			/// </summary>
			public string player_id;
			
			/// <summary>
			/// 性別
			/// </summary>
			public int gender;
			
			/// <summary>
			/// プレイヤー固有のパラメータ情報
			/// </summary>
			public PlayerContentInfo content_info;
			
			/// <summary>
			/// 装備情報
			/// </summary>
			public EquipmentInfo equip_info;
			
			/// <summary>
			/// アバター情報
			/// </summary>
			public AvatartInfo avatar_info;
			
			/// <summary>
			/// 戦闘ジョブ情報
			/// </summary>
			public JobStatus battle_job;
			
			/// <summary>
			/// 生産ジョブ情報
			/// </summary>
			public ProductionJobInfo production_job;
			
			/// <summary>
			/// 採取スキル
			/// </summary>
			public GatherSkill gather_skill;
			
			/// <summary>
			/// 一言
			/// </summary>
			public string bar_message;
			/// <summary>
			/// Top-level NPC level read after all nested blocks, separate from content_info.level.
			/// </summary>
			public int level;
		};

		/// <summary>
		/// Wraps an owned NPC with the time it was last introduced, stored as the raw server
		/// string.
		/// </summary>
		public struct MyNPCInfo
		{
			/// <summary>
			/// Filled by ParseNPCInfo only when the wrapper JSON has an "npc" key.
			/// </summary>
			public ApiCommonData.NPCInfo my_npc_info;	
			public string last_introduced_at;	
		};
		
		/// <summary>
		/// Hire reward record; timestamps stay raw strings and the nested NPC is parsed from "npc".
		/// </summary>
		public struct NPCHiredInfo
		{
			/// <summary> プレイヤID </summary>
			public string player_id;
			/// <summary> ターゲットID(NPCのプレーヤーID) </summary>
			public string target_id;
			/// <summary> 報酬受け取り日時 </summary>
			public string incoming_at;
			/// <summary> 獲得ゴールド </summary>
			public int gold;
			/// <summary> 獲得経験値 </summary>
			public int exp;
			/// <summary> 戦闘回数 </summary>
			public int battle_count;
			/// <summary> 戦闘ジョブ種別 </summary>
			public ApiCommonData.JobType job;
			/// <summary> 最終報酬受け取り日時 </summary>
			public string received_rewards_at;
			/// <summary> NPC情報 </summary>
			public NPCInfo npc;
		};
		
		#endregion
        #endregion //CommonData
	};
}
