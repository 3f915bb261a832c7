/*
 * Builds the request arguments for quest actions and parses the server's replies to them, through
 * the NetAction base: accepting, completing and updating a quest, and changing one quest's phase.
 * The constructor stores the action and a request object. The args getter casts that request
 * object to the RequestParam_* class for the action without checking, so the two must match.
 * Receive, complete and update call the QuestRubyStoredScript stored script under action
 * "execute", keyed by the enum name. Phase update calls the "update" action on GameData with
 * dotted attribute paths. ResponseCallback creates the matching ResponseParam_* object and stamps
 * success and error code onto it.
 */
using System.Collections.Generic;
using libgss;
using Net;
using UnityEngine;

namespace Net
{
	public class QuestStoredAction : NetAction 
	{
		// 各クエストのアクション名
		public enum ActionName
		{
			/// <summary>
			/// These member names are sent verbatim as the script "key" through ToString in args,
			/// so renaming one changes which server script is asked to run.
			/// </summary>
			quest_receive,	// クエスト受諾
			quest_complete,	// クエストクリア
			quest_update,	// クエストアップデート
			quest_phase_update,  // クエストフェーズアップデート
		}

		private ActionName	m_actionName = ActionName.quest_receive;

		/// <summary>
		/// _req may be omitted, but every action except the default branch casts it and reads its
		/// fields in args, so a null request fails with a NullReferenceException when args is read.
		/// </summary>
		public QuestStoredAction( ActionName _action_name, RequestParam _req = null ) : base()
		{
			m_actionName	= _action_name;
			m_requestParam	= _req;
		}

		public override string actionName
		{
			get
			{
				// quest_phase_update時はExecScriptでは無く、judge/updateのアクションを呼ぶ
				if (m_actionName == ActionName.quest_phase_update) {
					// Every other action goes through the stored-script "execute" call.
					return "update";
				}

				return "execute";
			}
		}

		public override Dictionary<string,JSONObject> args
		{
			get
			{
				Dictionary<string, JSONObject> param = new Dictionary<string, JSONObject>();

				// フェーズ更新
				if (m_actionName == ActionName.quest_phase_update) {
					// Phase update returns from this block with "name" and "attrs" only, so it
					// never gets the "key", "args" or signature added below.
					RequestParam_quest_phase_update args	= (RequestParam_quest_phase_update)m_requestParam;

					param.Add("name", new JSONObject("GameData"));

					// 指定したクエストのフェーズのみ更新する（ノードのマージ）
					string scheme = "quest_status." + args.quest_cd.ToString() + ".phase";
					JSONObject phase = new JSONObject();
					phase.set("phase_no", args.phase_no);

					JSONObject node = new JSONObject();
					node.set(scheme, phase);

					// クエストステータスも指定された場合は更新する
					string statusScheme = "quest_status." + args.quest_cd.ToString() + ".status";
					// None means "leave the status alone"; any other state is written as its enum
					// name under "quest_status.<cd>.status" in the same attrs node.
					if (args.state != ApiCommonData.QuestState.None)
					{
						node.set(statusScheme, new JSONObject(args.state.ToString()));			
					}

					param.Add("attrs", node);
					return param;
				}

				// 通常処理
				param.Add("name", new JSONObject("QuestRubyStoredScript"));
				// The enum name picks the script entry point, for example "quest_receive".
				param.Add("key", new JSONObject(m_actionName.ToString()));

				JSONObject args_json = new JSONObject();
				switch( m_actionName )
				{
					case ActionName.quest_receive:
					{
						RequestParam_quest_receive args = (RequestParam_quest_receive)m_requestParam;

						args_json.set( "quest_cd",args.quest_cd );

						// Non-NMQ quests skip this whole block and send only quest_cd plus the
						// signature.
						if (args.type == ApiCommonData.QuestType.NMQ)
						{
							args_json.set( "quest_type",(int)args.quest_type);
							args_json.set( "combat_level",args.combat_level );

							// クエスト発生場所
							if (!string.IsNullOrEmpty(args.town_cd))
							{
								args_json.set( "town_cd",args.town_cd );
							}
							if (!string.IsNullOrEmpty(args.quest_destination.town_cd))
							{
								args_json.set( "quest_destination",args.quest_destination.town_cd );
							}

							// スキルレベル情報
							if (args.skill_level != null && args.skill_level.Length > 0 )
							{
						   		// Either branch sets skill_level, so the key is present on every
						   		// NMQ receive; only its value differs, an empty object when skill
						   		// entries exist and JSON null when there are none.
						   		JSONObject skill_level = new JSONObject();
					        	
								// args.skill_levelはランダムでないので送らない。
					        	
						   		args_json.set( "skill_level",skill_level );
							}
							else
							{
								// データ式に渡す為に送っておく。
								args_json.set( "skill_level",JSONObject.NullObject );	
							}

						   	// 納品クエストの場合、目的をセットする
						   	if (args.quest_type == ApiCommonData.QuestPurposeType.Delivery)
						   	{
								//  行き先をセットする
						   		args.quest_goal = new ApiCommonData.QuestPurpose[] 
								{
									new ApiCommonData.QuestPurpose { 
										// The delivery goal replaces whatever quest_goal held.
										// Both purposes fill only item fields, so the loop below
										// sends them as item entries under keys "2" and "3",
										// because it adds one to purpose_index.
										purpose_index 	= 1, 
										ig_item_id 		= args.delivery_item.item_cd.ToString(),
										ig_num 			= args.delivery_item.num,
									},
									new ApiCommonData.QuestPurpose { 
										purpose_index 	= 2, 
										ig_item_id 		= args.delivery_target.ToString(),
										ig_num 			= 1,
									},
								};
							}

						   	// fame_level is sent for every NMQ receive, including delivery quests.
						   	args_json.set( "fame_level", args.fame_level);

						   	JSONObject quest_goal = new JSONObject();
						   	// quest_goal must be non-null here for every NMQ receive; only
						   	// Delivery quests get it filled in above.
						   	for(int k=0; k<args.quest_goal.Length; k++ )
						   	{
						   		JSONObject json = new JSONObject();
						   		ApiCommonData.QuestPurpose purpose = args.quest_goal[k];

						   		// 討伐
						   		if( !string.IsNullOrEmpty(purpose.de_enemy_cd) )
						   		{
						   			json.set( "enemy_cd",purpose.de_enemy_cd );
						   			json.set( "num",purpose.de_num );

						   			// A de_location of zero or less means no place is attached.
						   			// Below 1000 it goes under "field", otherwise under "dungeon";
						   			// for example 250 is a field and 1200 a dungeon. Both are
						   			// encoded together with de_rank.
						   			if (purpose.de_location > 0)
						   			{
										// 討伐場所情報が存在。
						   				string addKey = string.Empty;
						   				if (purpose.de_location < 1000)
						   				{
										 	// フィールドへ飛ばす
						   					addKey = "field";
											json.set( addKey,ApiCommonData.DataUtil.ToLocationCodeWithRank(purpose.de_location, purpose.de_rank) );
						   				}
						   				else
						   				{
         									// ダンジョンへ飛ばす
											addKey = "dungeon";
											json.set( addKey,ApiCommonData.DataUtil.ToLocationCodeWithRank(purpose.de_location, purpose.de_rank) );

						   				}								
						   			}
						   		}
						   		// 納品
						   		else
						   		{
						   			json.set( "type",purpose.ig_item_type.ToString() );
						   			// int.Parse throws on an id that is null or not numeric, so
						   			// every item purpose on this path needs a numeric ig_item_id;
						   			// the complete path below uses TryParse instead.
						   			json.set( "id",ApiCommonData.DataUtil.ToItemcd( (uint)int.Parse(purpose.ig_item_id) ) ) ;
						   			json.set( "num",purpose.ig_num );
						   		}

						   		// Keys are one-based strings: purpose_index 0 is sent as "1".
						   		quest_goal.set( ( purpose.purpose_index + 1 ).ToString(),json );
						   	}

						   	args_json.set( "quest_goal",quest_goal );
					   	}
					}
					break;

					// Update sends the quest's whole current record under "content", leaving out
					// fields that are None, null or empty.
					case ActionName.quest_update:
					{
						RequestParam_quest_update args = (RequestParam_quest_update)m_requestParam;
						args_json.set( "quest_cd",args.info.quest_cd );

						JSONObject json_content = new JSONObject();

						JSONObject json_phase = new JSONObject();
						json_phase.set( "phase_no",args.info.phase.phase_no );
						
						if( args.info.state != ApiCommonData.QuestState.None )
						{
							json_content.set( "status",args.info.state.ToString() );
						}

						if( args.info.quest_type != ApiCommonData.QuestPurposeType.None )
						{
							json_content.set( "quest_type",(int)args.info.quest_type );
						}

						if( args.info.type != ApiCommonData.QuestType.None)
						{
							// The quest type is sent as the index from QuestTypeToIndex rather
							// than its name.
							json_content.set( "quest_kind",ApiCommonData.DataUtil.QuestTypeToIndex( args.info.type ) );
						}

						// achieved is sent only when it has entries, while to_defeat below is sent
						// whenever it is non-null, even if empty.
						if (args.info.achieved != null && args.info.achieved.Length > 0) 
						{
							json_content.set( "achieved",ApiCommonData.QuestPurposeListToJson( args.info.achieved ) ) ;
						}

						if( args.info.to_defeat != null )
						{
							json_content.set("to_defeat", ApiCommonData.QuestPurposeListToJson(args.info.to_defeat));
						}

						if( args.info.type == ApiCommonData.QuestType.NMQ )
						{
							json_content.set("cl", args.info.combat_level);
							// Null town codes become empty strings, so both keys are present for
							// every NMQ update.
							json_content.set("quest_destination", args.info.quest_destination.town_cd ?? string.Empty);
							json_content.set("quest_place_cd", args.info.town_cd ?? string.Empty);

							json_content.set( "quest_goal",ApiCommonData.QuestPurposeListToJson( args.info.quest_goal ) );
							json_content.set( "sl",JSONObject.NullObject );	// データ式に渡す

							// Without nmq_info the phase carries only phase_no, and fame_level is
							// not sent.
							if (args.info.phase.nmq_info != null)
							{
								json_content.set("fame_level", args.info.phase.nmq_info.fame_level);

								json_phase.set( "base_level",args.info.phase.nmq_info.base_level ) ;
								json_phase.set( "requester_cd",args.info.phase.nmq_info.requester_cd.ToString() ) ;
	
								ApiCommonData.QuestBonus[] reward = args.info.phase.nmq_info.reward;
								if( reward != null )
								{
									json_phase.set( "reward",ApiCommonData.QuestBonusListToJson( reward ) );
								}
									
								ApiCommonData.QuestBonus[] bonus = args.info.phase.nmq_info.bonus;
								if( bonus != null )
								{
									json_phase.set( "bonus",ApiCommonData.QuestBonusListToJson( bonus) );
								}

								// Enemy item ids are sent as a plain JSON array of ints under
								// "enemy_item".
								int[] itemlist = args.info.phase.nmq_info.enemy_get_item_list;
								if ( itemlist != null )
								{
									var jsons = new JSONObject();
									foreach( int value in itemlist )
									{
										jsons.add( value );
									}
									json_phase.set("enemy_item",jsons);
								}
							}
						}

						// json_phase is attached only after all optional phase fields have been
						// set.
						json_content.set( "phase",json_phase );

						args_json.set( "content",json_content );
					}

					break;

					case ActionName.quest_complete:
					{
						RequestParam_quest_complete args = (RequestParam_quest_complete)m_requestParam;

						args_json.set("quest_cd", args.quest_cd);

				    	// Each purpose becomes a defeat entry (enemy_cd, num, optional field or
				    	// dungeon) or an item entry. The arraySize check at the end of the loop
				    	// keeps only entries that received fields, keyed by purpose_index + 1.
				    	if( args.achievement != null ){
							JSONObject achievement = new JSONObject();
							foreach( var purpose in args.achievement )
							{
								JSONObject json = new JSONObject();

								if( !string.IsNullOrEmpty(purpose.de_enemy_cd) )
								{
									json.set( "enemy_cd",purpose.de_enemy_cd );
									json.set( "num",purpose.de_num );
									if (purpose.de_location > 0)
						   			{
										// 討伐場所情報が存在。
						   				string addKey = string.Empty;
						   				if (purpose.de_location < 1000)
						   				{
										 	// フィールドへ飛ばす
						   					addKey = "field";
											json.set( addKey,ApiCommonData.DataUtil.ToLocationCodeWithRank(purpose.de_location,purpose.de_rank) ) ;
						   				}
						   				else
						   				{
         									// ダンジョンへ飛ばす
											addKey = "dungeon";
											json.set( addKey,ApiCommonData.DataUtil.ToLocationCodeWithRank(purpose.de_location,purpose.de_rank) ) ;
						   				}								
						   			}
								}
								else if( !string.IsNullOrEmpty(purpose.ig_item_id) )
								{
									int item_id = 0;
									// TryParse leaves item_id at 0 when the text is not a number,
									// so a bad id is sent as ToItemcd(0) instead of throwing.
									int.TryParse(purpose.ig_item_id, out item_id);
									json.set( "type",purpose.ig_item_type.ToString() );
									json.set( "id",ApiCommonData.DataUtil.ToItemcd((uint)item_id) ) ;
									json.set( "num",purpose.ig_num );
								}
					
								if( json.arraySize != 0 )
								{
									achievement.set( ( purpose.purpose_index + 1 ).ToString(),json );
								}
					
					    	}
							// When no entry was kept, JSON null is sent in place of an empty
							// object.
							if( achievement.arraySize == 0 )
					    	{
					    		achievement = JSONObject.NullObject;
					    	}
							args_json.set( "achievement",achievement );
							// For NMQ the same achievement object is also sent as quest_goal.
							if (args.type == ApiCommonData.QuestType.NMQ)
							{
								// NMQの場合、納品が使用されるので、同じように設定する。
								args_json.set( "quest_goal",achievement ); 
							}
				    	}


				    	// Each reward is either gold, sent as type "Gold" with the gold amount, or
				    	// an item with its enum type name, converted id and count. Keys are
				    	// bonus_index + 1, so index 0 becomes "1".
				    	if( args.reward != null ){
							JSONObject reward = new JSONObject();
							foreach( var bonus in args.reward )
							{
								JSONObject json = new JSONObject();
								if( bonus.type == ApiCommonData.QuestBonusType.Gold )
								{
									json.set( "type","Gold" ) ;
									json.set( "num",bonus.gold );
								}
								else
								{
									json.set( "type",bonus.type.ToString() );
									json.set( "id",ApiCommonData.DataUtil.ToItemcd((uint)bonus.item_id) ) ;
									json.set( "num",bonus.item_num );
								}
								reward.set( ( bonus.bonus_index + 1 ).ToString(),json );
					    	}
							args_json.set( "reward",reward );
				    	}
				    	
						// A requester_cd of zero or less is left out; a positive one is sent as a
						// string.
						if (args.requester_cd > 0)
						{
							args_json.set( "requester_cd", args.requester_cd.ToString());
						}

						// Bonuses use the same shape and key scheme as rewards.
						if( args.bonus != null ){
							JSONObject bonus = new JSONObject();
							foreach( var openbonus in args.bonus )
							{
								JSONObject json = new JSONObject();
								if( openbonus.type == ApiCommonData.QuestBonusType.Gold )
								{
									json.set( "type","Gold" ) ;
									json.set( "num",openbonus.gold );
								}
								else
								{
									json.set( "type",openbonus.type.ToString() );
									json.set( "id",ApiCommonData.DataUtil.ToItemcd((uint)openbonus.item_id) ) ;
									json.set( "num",openbonus.item_num );
								}
								bonus.set( ( openbonus.bonus_index + 1 ).ToString(),json );
					    	}
							args_json.set( "bonus",bonus );
				    	}

						// クエストで増加する名声値
						args_json.set("reputation", args.reputation);
					}
					break;

					default:
						args_json = JSONObject.NullObject;
						break;
				}
				// 署名として、現在の時刻をTickで送る
				args_json.set( "signature",System.DateTime.Now.Ticks.ToString() );
				// The args object sits beside "name" and "key", and it ends with the local clock's
				// tick count set just above as "signature".
				param.Add("args",args_json);
				return param;
			}
		}

		/// <summary>
		/// IsOKCheck decides success and fills error_code first; each case then builds its own
		/// response object, and the shared is_ok and error_code are written onto it at the end.
		/// </summary>
		public override ActionResult ResponseCallback( JSONObject _json )
		{
			ActionResult result = new ActionResult();
			bool success = true;

			NetErrorCode.ErrorCode error_code = NetErrorCode.ErrorCode.is_ok;
			success = ActionApi.IsOKCheck( _json, ref error_code );
			switch(m_actionName)
			{
				case ActionName.quest_receive:
				{
					ResponseParam_quest_receive response_param = new ResponseParam_quest_receive();
					// 特に無し。

					result.responses = response_param;
				}
				break;
				case ActionName.quest_complete:
				{
					ResponseParam_quest_complete response_param = new ResponseParam_quest_complete();

					// The reply's "status" string is parsed into QuestState. After the reply is
					// read, success is replaced by whether that status differs from None, so for
					// quest_complete is_ok follows the status alone, while error_code still comes
					// from IsOKCheck.
					response_param.status = ApiCommonData.DataUtil.EnumParse<ApiCommonData.QuestState>(JSONHelper.GetString (_json, "status"));
					ApiCommonData.ParseFameStatus (_json.get ("fame_status") ,ref response_param.fame_status);
					var town_data = _json.get ("town_status");
					// town_data is a struct field of the response class, so its members are
					// assigned in place on the response object.
					response_param.town_data.reputation_exp = JSONHelper.GetInt (town_data, "reputation_exp");
					response_param.town_data.reputation_level = JSONHelper.GetInt (town_data, "reputation_level");

					result.responses = response_param;


					// クエストタイプが予期しないものだったのでエラーに。
					success = !(response_param.status == ApiCommonData.QuestState.None) ;
				}
				break;
				case ActionName.quest_update:
				{
					ResponseParam_quest_update response_param = new ResponseParam_quest_update();
					result.responses = response_param;
				}
				break;

				case ActionName.quest_phase_update:
				{
					ResponseParam_quest_phase_update response_param = new ResponseParam_quest_phase_update();
					result.responses = response_param;
				}
				break;
			}

			result.responses.is_ok 			= success;
			result.responses.error_code 		= error_code;
			return result;
		}

		/***************************************************************************************************/
		// データ形式

 		// 受注

		public class RequestParam_quest_receive : NetAction.RequestParam
		{
			/// <summary>
			/// Only NMQ takes the extra receive fields and the quest_goal loop; other types send
			/// just quest_cd.
			/// </summary>
			public ApiCommonData.QuestType type;
		   	public string quest_cd;
		   	public ApiCommonData.QuestPurposeType quest_type;
		   	public int combat_level;
		   	public ApiCommonData.QuestSkillInfo[] skill_level;
		   	/// <summary>
		   	/// Overwritten in args when quest_type is Delivery.
		   	/// </summary>
		   	public ApiCommonData.QuestPurpose[] quest_goal;
		   	public ApiCommonData.QuestDestination quest_destination;
		   	public int fame_level;	// クエスト受注時の名声ランク
			public string town_cd;	// NMQ発生場所の街コード
			/// <summary>
			/// delivery_item and delivery_target are read only when quest_type is Delivery, and
			/// become goal purposes 1 and 2.
			/// </summary>
			public ApiCommonData.ItemConsume delivery_item; // 納品する物
			public int delivery_target;	// 納品先
		}

		public class ResponseParam_quest_receive : ActionResult.Response
		{
		}

		// クリア報告

		public class RequestParam_quest_complete : NetAction.RequestParam
		{
			/// <summary>
			/// Used only to decide whether achievement is mirrored as quest_goal.
			/// </summary>
			public ApiCommonData.QuestType type;	// クエストタイプ
		   	public string quest_cd;
		   	public ApiCommonData.QuestPurpose[] achievement;
		   	public ApiCommonData.QuestBonus[] reward;
		   	/// <summary>
		   	/// Sent only when greater than zero.
		   	/// </summary>
		   	public int requester_cd;
		   	public ApiCommonData.QuestBonus[] bonus;
		   	public int reputation;	// クエストで得られる名声
		}

		public class ResponseParam_quest_complete : ActionResult.Response
		{
			public ApiCommonData.QuestState status;      // 結果.
			public struct TownData
			{
				public int reputation_exp;
				public int reputation_level;
			}
			public TownData town_data;
			public ApiCommonData.FameStatus fame_status; // 名声ステータス
		}

		// クエスト更新

		public class RequestParam_quest_update : NetAction.RequestParam
		{
			public ApiCommonData.QuestStatus.QuestInfo info;
		}

		public class ResponseParam_quest_update : ActionResult.Response
		{
		}


		// クエストフェーズ更新
		public class RequestParam_quest_phase_update : NetAction.RequestParam
		{
			/// <summary>
			/// An int here, unlike the string quest_cd of receive and complete; it is turned into
			/// text for the attribute path.
			/// </summary>
			public int quest_cd;
			public int phase_no;
			/// <summary>
			/// None leaves the server-side status unchanged.
			/// </summary>
			public ApiCommonData.QuestState state;
		}

		public class ResponseParam_quest_phase_update : ActionResult.Response
		{
		}
	}
}
