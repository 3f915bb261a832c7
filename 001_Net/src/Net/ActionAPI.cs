/*
 * Builds a typed action object for each server call and turns each finished ActionResult back into
 * the matching typed response. It also has helpers that judge whether a raw JSON reply means
 * success. Each builder pairs one action class with one of its ActionName values and the caller's
 * request parameters, and some builders also set noSync and noAssetCheck on the new object. Each
 * reader passes the ActionResult to GetResponse, which casts the stored response to the expected
 * type or substitutes a fresh object, so a reader never returns null. IsOK and IsOKCheck examine a
 * reply that may be a bare JSON string, and IsOKCheck maps failure text onto
 * NetErrorCode.ErrorCode through NetErrorCode.ErrorCodeList. A caller builds an action with one
 * method here and later reads its ActionResult with the reader whose name matches that builder.
 */
namespace Net
{
	/// <summary>
	/// Every member is static and the class keeps no fields, so builders, readers and checks can be
	/// called in any order. The only shared data they read is NetErrorCode.ErrorCodeList, used by
	/// IsOKCheck.
	/// </summary>
	public class ActionApi
	{
		// Response取得
		static private T GetResponse<T>(ActionResult _results)	where T : ActionResult.Response, new()
		{
			if (_results == null)
			{
				// エラー値取得
				T response_fail = new T();
				// 成功失敗：失敗
				response_fail.is_ok = false;
				// A null result still yields a usable object: a new T marked failed with the
				// default_erorr code. Callers can therefore test is_ok without first checking the
				// reader's return value for null.
				response_fail.error_code = NetErrorCode.ErrorCode.default_erorr;
				return response_fail;
			}
			
			T response = _results.responses as T;
			if (response == null)
			{
				// データ数が足りないときはセットされない。
				// エラー値取得
				response = new T();
				// This point is reached when responses is null or holds a Response subclass other
				// than T, because the as cast gives null instead of throwing. From a mismatched
				// response only is_ok is copied, so its error_code and payload are lost and the
				// other fields keep whatever new T() gives them. When responses is null, is_ok is
				// not touched at all.
				if (_results.responses != null)
					response.is_ok = _results.responses.is_ok;
			}
			return response;
		}
		
		/// <summary>
		/// Ignores its argument and returns false for every input, including null, so this method
		/// never classes any result as fatal.
		/// </summary>
		static public bool IsFatalError(ActionResult _results)
		{
			return false;
		}

		/// <summary>
		/// Only a bare JSON string is examined. Any other kind of value is taken as success without
		/// looking inside it. The method reads _json.IsString directly, so a null argument throws
		/// NullReferenceException.
		/// </summary>
		static public bool IsOK(libgss.JSONObject _json)
		{
			//戻り値の判定
			//文字列だったら。エラー通知の可能性あり
			if (_json.IsString)
			{
				// The target of the comparison includes the JSON quote characters. This relies on
				// the serialized form of a string value keeping its quotes, so a reply that was
				// the string OK serializes to the quoted text and matches.
				string json_str = libgss.JSONObject.ToJsonString(_json, (string)null);
				//OKなら通信成功
				return (string.Compare("\"OK\"", json_str) == 0);
			}
			// Reached for every non-string reply, so IsOK answers true whatever that reply
			// contains.
			return true;
		}

		/// <summary>
		/// Uses the same success rule as IsOK, except that a null or empty serialized string also
		/// counts as success. On failure it also reports which error code matched. It writes
		/// _error_cd on every call: -1 cast to ErrorCode on success, otherwise the first matching
		/// table entry's code, or default_erorr when no entry matches.
		/// </summary>
		static public bool IsOKCheck(libgss.JSONObject _json, ref NetErrorCode.ErrorCode _error_cd)
		{
			// Starts as success, so a non-string reply skips the whole check and goes straight to
			// the final assignment with true.
			bool result = true;
			// Fallback code that stays in place when a failed string reply matches no entry of
			// ErrorCodeList.
			NetErrorCode.ErrorCode error_cd = NetErrorCode.ErrorCode.default_erorr;

			//戻り値の判定
			//文字列だったら。エラー通知の可能性あり
			if (_json.IsString)
			{
				// The reply succeeds if its serialized form is exactly the quoted OK, or is null
				// or empty. Because result starts as true, the &= below acts as a plain assignment
				// of that test.
				string json_str = libgss.JSONObject.ToJsonString(_json, (string)null);
				//OKなら通信成功
				result &= ((string.Compare("\"OK\"", json_str) == 0) || string.IsNullOrEmpty(json_str));
				// The text used for error matching is re-read with toString rather than kept from
				// the serialized form, so the substring tests below run against that second
				// representation.
				json_str = _json.toString();
				// The table scan is skipped on success, so only failed string replies pay for it.
				if (result == false)
				{
					// Scans entries from index 0 upward and stops at the first match, so when two
					// entries fit the same message the lower index wins. Example: if entry 3 needs
					// A and B and entry 5 needs only A, a message containing both reports the code
					// for index 3.
					for (int i = 0; i < NetErrorCode.ErrorCodeList.Length; i++)
					{
						// Reset for each entry. An entry matches only if every one of its strings
						// occurs somewhere in json_str.
						bool check_result = true;
						// An entry with no string list can never match and is passed over.
						if (NetErrorCode.ErrorCodeList[i].error_str == null)
						{
							continue;
						}
						// An entry whose list has zero elements runs no iterations and leaves
						// check_result true, so it matches any failed string reply it reaches.
						foreach (string string_element in NetErrorCode.ErrorCodeList[i].error_str)
						{
							//要素に文字列がなかったらfalse
							if (string_element == string.Empty)
							{
								// An empty element marks the entry as failed. Later elements only
								// combine into check_result with &=, so nothing after it can
								// restore a match.
								check_result = false;
							}
							else
							{
								// IndexOf with a string argument uses a culture-sensitive
								// comparison, and each element may sit anywhere in the text in any
								// order. Example: elements A and B tested against the text xBxA
								// both succeed, so the entry matches.
								check_result &= (json_str.IndexOf(string_element) >= 0) ? true : false;
							}
						}
						if (check_result)
						{
							// The list position becomes the enum value directly, so ErrorCodeList
							// must be ordered to line up with ErrorCode's numeric values. Example:
							// a match at index 2 reports the ErrorCode whose underlying value is
							// 2; Enum.ToObject does not check that such a member is declared.
							error_cd = (NetErrorCode.ErrorCode)System.Enum.ToObject(typeof(NetErrorCode.ErrorCode), i);
							break;
						}
					}
				}
			}

			//検出したエラーのエラーコードを戻す
			_error_cd = (result == true) ? (NetErrorCode.ErrorCode)(-1) : error_cd;
			// A true return means success. The code written to _error_cd is only meaningful when
			// the return is false, because success always writes -1.
			return result;
		}

		/// <summary>
		/// Each builder from here on wraps its request parameters in a new action object tagged
		/// with one ActionName value of that action's class. It returns the object typed as
		/// NetAction, so callers can hold any endpoint's action the same way. The request is passed
		/// through without checks.
		/// </summary>
		static public NetAction ClientContextStored_update_client_context(ClientContextStoredAction.RequestParam_update_client_context _req)
		{
			return new ClientContextStoredAction(ClientContextStoredAction.ActionName.update_client_context,_req);
		}

		/// <summary>
		/// Each reader from here on is a thin typed wrapper over GetResponse and must be given the
		/// result of the action made by its own builder. A result from another builder holds a
		/// different response type, so the cast fails and only is_ok survives.
		/// </summary>
		static public ClientContextStoredAction.ResponseParam_update_client_context ClientContextStored_update_client_contextResponse(ActionResult _results)
		{
			return GetResponse<ClientContextStoredAction.ResponseParam_update_client_context>(_results);
		}
		/// <summary>
		/// Passes _req unchanged to EquipmentStoredAction under update_equipment and leaves both
		/// flags untouched.
		/// </summary>
		static public NetAction EquipmentStored_update_equipment(EquipmentStoredAction.RequestParam_update_equipment _req)
		{
			return new EquipmentStoredAction(EquipmentStoredAction.ActionName.update_equipment,_req);
		}

		/// <summary>
		/// Trace for a null result: GetResponse returns a new ResponseParam_update_equipment with
		/// is_ok false and error_code default_erorr.
		/// </summary>
		static public EquipmentStoredAction.ResponseParam_update_equipment EquipmentStored_update_equipmentResponse(ActionResult _results)
		{
			return GetResponse<EquipmentStoredAction.ResponseParam_update_equipment>(_results);
		}
		/// <summary>
		/// First of the two DeviceMoveStoredAction calls. It sends the caller's
		/// update_game_data_taltetia_info request and sets no flags.
		/// </summary>
		static public NetAction DeviceMoveStored_update_game_data_taltetia_info(DeviceMoveStoredAction.RequestParam_update_game_data_taltetia_info _req)
		{
			return new DeviceMoveStoredAction(DeviceMoveStoredAction.ActionName.update_game_data_taltetia_info,_req);
		}

		static public DeviceMoveStoredAction.ResponseParam_update_game_data_taltetia_info DeviceMoveStored_update_game_data_taltetia_infoResponse(ActionResult _results)
		{
			return GetResponse<DeviceMoveStoredAction.ResponseParam_update_game_data_taltetia_info>(_results);
		}
		/// <summary>
		/// The only builder whose request parameter defaults to null, so it can be called with no
		/// argument. That null reaches the constructor just as the parameterless builders pass null
		/// explicitly.
		/// </summary>
		static public NetAction DeviceMoveStored_moved_info(DeviceMoveStoredAction.RequestParam_moved_info _req = null)
		{
			return new DeviceMoveStoredAction(DeviceMoveStoredAction.ActionName.moved_info,_req);
		}

		/// <summary>
		/// When the result holds no ResponseParam_moved_info, this still returns an object, so
		/// check is_ok before relying on any of its fields.
		/// </summary>
		static public DeviceMoveStoredAction.ResponseParam_moved_info DeviceMoveStored_moved_infoResponse(ActionResult _results)
		{
			return GetResponse<DeviceMoveStoredAction.ResponseParam_moved_info>(_results);
		}
		/// <summary>
		/// Builds a CommonAction for common_update_field from the caller's request, with no flags
		/// set.
		/// </summary>
		static public NetAction CommonAction_common_update_field(CommonAction.RequestParam_common_update_field _req)
		{
			return new CommonAction(CommonAction.ActionName.common_update_field,_req);
		}

		static public CommonAction.ResponseParam_common_update_field CommonAction_common_update_fieldResponse(ActionResult _results)
		{
			return GetResponse<CommonAction.ResponseParam_common_update_field>(_results);
		}
		/// <summary>
		/// Takes no request and passes null. The object initializer then sets noSync and
		/// noAssetCheck to true on the new action before it is returned.
		/// </summary>
		static public NetAction GetServerTime_get_time()
		{
			return new GetServerTimeAction(GetServerTimeAction.ActionName.get_time,null){noSync = true,noAssetCheck = true};
		}

		/// <summary>
		/// Read through GetResponse like every other reply, so a failed call gives a
		/// ResponseParam_get_time with is_ok false rather than null.
		/// </summary>
		static public GetServerTimeAction.ResponseParam_get_time GetServerTime_get_timeResponse(ActionResult _results)
		{
			return GetResponse<GetServerTimeAction.ResponseParam_get_time>(_results);
		}
		/// <summary>
		/// AssetManagementAction, MasterDiffsAction and ChargeItemExtraStoredAction each have a
		/// master_diffs name. The action class chosen here is what tells the three calls apart.
		/// </summary>
		static public NetAction AssetManagement_master_diffs(AssetManagementAction.RequestParam_master_diffs _req)
		{
			return new AssetManagementAction(AssetManagementAction.ActionName.master_diffs,_req);
		}

		/// <summary>
		/// Must receive the result of AssetManagement_master_diffs. A MasterDiffsAction result
		/// holds a different response type, so only is_ok would be copied.
		/// </summary>
		static public AssetManagementAction.ResponseParam_master_diffs AssetManagement_master_diffsResponse(ActionResult _results)
		{
			return GetResponse<AssetManagementAction.ResponseParam_master_diffs>(_results);
		}
		/// <summary>
		/// Same ActionName as the call above, but built on MasterDiffsAction with its own request
		/// type. It sets no flags, unlike the ChargeItemExtraStored version.
		/// </summary>
		static public NetAction MasterDiffs_master_diffs(MasterDiffsAction.RequestParam_master_diffs _req)
		{
			return new MasterDiffsAction(MasterDiffsAction.ActionName.master_diffs,_req);
		}

		/// <summary>
		/// Its name starts with MasterDiffsAction_ while its builder's starts with MasterDiffs_.
		/// Callers must use both as spelled.
		/// </summary>
		static public MasterDiffsAction.ResponseParam_master_diffs MasterDiffsAction_master_diffsResponse(ActionResult _results)
		{
			return GetResponse<MasterDiffsAction.ResponseParam_master_diffs>(_results);
		}
		/// <summary>
		/// Parameterless: news_of_the_day is built with a null request and neither flag set.
		/// </summary>
		static public NetAction NewsStored_news_of_the_day()
		{
			return new NewsStoredAction(NewsStoredAction.ActionName.news_of_the_day,null);
		}

		/// <summary>
		/// A null result gives a ResponseParam_news_of_the_day with is_ok false and the
		/// default_erorr code.
		/// </summary>
		static public NewsStoredAction.ResponseParam_news_of_the_day NewsStored_news_of_the_dayResponse(ActionResult _results)
		{
			return GetResponse<NewsStoredAction.ResponseParam_news_of_the_day>(_results);
		}
		/// <summary>
		/// message_list sets both noSync and noAssetCheck, as the portrait, friend and chat
		/// builders further down also do.
		/// </summary>
		static public NetAction GiftStored_message_list(GiftStoredAction.RequestParam_message_list _req)
		{
			return new GiftStoredAction(GiftStoredAction.ActionName.message_list,_req){noSync = true,noAssetCheck = true};
		}

		static public GiftStoredAction.ResponseParam_message_list GiftStored_message_listResponse(ActionResult _results)
		{
			return GetResponse<GiftStoredAction.ResponseParam_message_list>(_results);
		}
		/// <summary>
		/// Sets only noAssetCheck, so noSync keeps whatever the constructor gives it, unlike
		/// message_list just above.
		/// </summary>
		static public NetAction GiftStored_get_gift(GiftStoredAction.RequestParam_get_gift _req)
		{
			return new GiftStoredAction(GiftStoredAction.ActionName.get_gift,_req){noAssetCheck = true};
		}

		static public GiftStoredAction.ResponseParam_get_gift GiftStored_get_giftResponse(ActionResult _results)
		{
			return GetResponse<GiftStoredAction.ResponseParam_get_gift>(_results);
		}
		/// <summary>
		/// The builder name has no underscore after InvitationStored, and the response type is
		/// ResponseParamcheck_invitation_complete. Both are used as spelled. The call takes no
		/// request and passes null.
		/// </summary>
		static public NetAction InvitationStoredcheck_invitation_complete()
		{
			return new InvitationStoredAction(InvitationStoredAction.ActionName.check_invitation_complete,null);
		}

		/// <summary>
		/// Reads ResponseParamcheck_invitation_complete, the type named without an underscore,
		/// through the same fallback rules as the other readers.
		/// </summary>
		static public InvitationStoredAction.ResponseParamcheck_invitation_complete InvitationStoredcheck_invitation_completeResponse(ActionResult _results)
		{
			return GetResponse<InvitationStoredAction.ResponseParamcheck_invitation_complete>(_results);
		}
		/// <summary>
		/// check_bonus and get_sns_posting_bonus below both take no request and pass null to
		/// BonusStoredAction.
		/// </summary>
		static public NetAction BonusStored_check_bonus()
		{
			return new BonusStoredAction(BonusStoredAction.ActionName.check_bonus,null);
		}

		static public BonusStoredAction.ResponseParam_check_bonus BonusStored_check_bonusResponse(ActionResult _results)
		{
			return GetResponse<BonusStoredAction.ResponseParam_check_bonus>(_results);
		}
		/// <summary>
		/// Shares BonusStoredAction with check_bonus. The ActionName alone tells the two calls
		/// apart.
		/// </summary>
		static public NetAction BonusStored_get_sns_posting_bonus()
		{
			return new BonusStoredAction(BonusStoredAction.ActionName.get_sns_posting_bonus,null);
		}

		static public BonusStoredAction.ResponseParam_get_sns_posting_bonus BonusStored_get_sns_posting_bonusResponse(ActionResult _results)
		{
			return GetResponse<BonusStoredAction.ResponseParam_get_sns_posting_bonus>(_results);
		}
		/// <summary>
		/// delete_game_data takes no request, so only the ActionName selects the operation.
		/// </summary>
		static public NetAction GameDataStored_delete_game_data()
		{
			return new GameDataStoredAction(GameDataStoredAction.ActionName.delete_game_data,null);
		}

		static public GameDataStoredAction.ResponseParam_delete_game_data GameDataStored_delete_game_dataResponse(ActionResult _results)
		{
			return GetResponse<GameDataStoredAction.ResponseParam_delete_game_data>(_results);
		}
		/// <summary>
		/// get_gamedata_by_name and get_gamedata_by_field share GameDataStoredAction and differ
		/// only in ActionName and in request and response types.
		/// </summary>
		static public NetAction GameDataStored_get_gamedata_by_name(GameDataStoredAction.RequestParam_get_gamedata_by_name _req)
		{
			return new GameDataStoredAction(GameDataStoredAction.ActionName.get_gamedata_by_name,_req);
		}

		/// <summary>
		/// Passing the by_field result here fails the cast, so the caller gets a fresh by_name
		/// response carrying only the other call's is_ok.
		/// </summary>
		static public GameDataStoredAction.ResponseParam_get_gamedata_by_name GameDataStored_get_gamedata_by_nameResponse(ActionResult _results)
		{
			return GetResponse<GameDataStoredAction.ResponseParam_get_gamedata_by_name>(_results);
		}
		static public NetAction GameDataStored_get_gamedata_by_field(GameDataStoredAction.RequestParam_get_gamedata_by_field _req)
		{
			return new GameDataStoredAction(GameDataStoredAction.ActionName.get_gamedata_by_field,_req);
		}

		static public GameDataStoredAction.ResponseParam_get_gamedata_by_field GameDataStored_get_gamedata_by_fieldResponse(ActionResult _results)
		{
			return GetResponse<GameDataStoredAction.ResponseParam_get_gamedata_by_field>(_results);
		}
		/// <summary>
		/// Builds GetDataAction for get_player_data from the caller's request, with no flags set.
		/// </summary>
		static public NetAction GetData_get_player_data(GetDataAction.RequestParam_get_player_data _req)
		{
			return new GetDataAction(GetDataAction.ActionName.get_player_data,_req);
		}

		/// <summary>
		/// A result whose responses is null gives a new ResponseParam_get_player_data whose is_ok
		/// is left as new T() sets it, not forced to false.
		/// </summary>
		static public GetDataAction.ResponseParam_get_player_data GetData_get_player_dataResponse(ActionResult _results)
		{
			return GetResponse<GetDataAction.ResponseParam_get_player_data>(_results);
		}
		/// <summary>
		/// First of six AvatarStoredAction builders. set_age_cd, update_avatar, set_god_dice_level
		/// and status_bar_info leave both flags alone, while the two portrait builders set them.
		/// </summary>
		static public NetAction AvatarStored_set_age_cd(AvatarStoredAction.RequestParam_set_age_cd _req)
		{
			return new AvatarStoredAction(AvatarStoredAction.ActionName.set_age_cd,_req);
		}

		static public AvatarStoredAction.ResponseParam_set_age_cd AvatarStored_set_age_cdResponse(ActionResult _results)
		{
			return GetResponse<AvatarStoredAction.ResponseParam_set_age_cd>(_results);
		}
		static public NetAction AvatarStored_update_avatar(AvatarStoredAction.RequestParam_update_avatar _req)
		{
			return new AvatarStoredAction(AvatarStoredAction.ActionName.update_avatar,_req);
		}

		static public AvatarStoredAction.ResponseParam_update_avatar AvatarStored_update_avatarResponse(ActionResult _results)
		{
			return GetResponse<AvatarStoredAction.ResponseParam_update_avatar>(_results);
		}
		/// <summary>
		/// set_god_dice_level passes its request through like the other AvatarStoredAction calls
		/// that set no flags.
		/// </summary>
		static public NetAction AvatarStored_set_god_dice_level(AvatarStoredAction.RequestParam_set_god_dice_level _req)
		{
			return new AvatarStoredAction(AvatarStoredAction.ActionName.set_god_dice_level,_req);
		}

		static public AvatarStoredAction.ResponseParam_set_god_dice_level AvatarStored_set_god_dice_levelResponse(ActionResult _results)
		{
			return GetResponse<AvatarStoredAction.ResponseParam_set_god_dice_level>(_results);
		}
		/// <summary>
		/// status_bar_info is the last AvatarStoredAction builder that sets no flags.
		/// </summary>
		static public NetAction AvatarStored_status_bar_info(AvatarStoredAction.RequestParam_status_bar_info _req)
		{
			return new AvatarStoredAction(AvatarStoredAction.ActionName.status_bar_info,_req);
		}

		static public AvatarStoredAction.ResponseParam_status_bar_info AvatarStored_status_bar_infoResponse(ActionResult _results)
		{
			return GetResponse<AvatarStoredAction.ResponseParam_status_bar_info>(_results);
		}
		/// <summary>
		/// list_portrait and update_portrait set noSync and noAssetCheck to true, the only
		/// AvatarStoredAction calls that do.
		/// </summary>
		static public NetAction AvatarStored_list_portrait(AvatarStoredAction.RequestParam_list_portrait _req)
		{
			return new AvatarStoredAction(AvatarStoredAction.ActionName.list_portrait,_req){noSync = true,noAssetCheck = true};
		}

		static public AvatarStoredAction.ResponseParam_list_portrait AvatarStored_list_portraitResponse(ActionResult _results)
		{
			return GetResponse<AvatarStoredAction.ResponseParam_list_portrait>(_results);
		}
		/// <summary>
		/// Same flags as list_portrait, set through the object initializer after construction.
		/// </summary>
		static public NetAction AvatarStored_update_portrait(AvatarStoredAction.RequestParam_update_portrait _req)
		{
			return new AvatarStoredAction(AvatarStoredAction.ActionName.update_portrait,_req){noSync = true,noAssetCheck = true};
		}

		static public AvatarStoredAction.ResponseParam_update_portrait AvatarStored_update_portraitResponse(ActionResult _results)
		{
			return GetResponse<AvatarStoredAction.ResponseParam_update_portrait>(_results);
		}
		/// <summary>
		/// The seven RuneStoredAction builders from equip_runes through get_skilltip all pass their
		/// request straight through and set no flags.
		/// </summary>
		static public NetAction RuneStored_equip_runes(RuneStoredAction.RequestParam_equip_runes _req)
		{
			return new RuneStoredAction(RuneStoredAction.ActionName.equip_runes,_req);
		}

		/// <summary>
		/// Example of a mismatch: given a learned_runes result, the cast to
		/// ResponseParam_equip_runes yields null, a new ResponseParam_equip_runes is made, and only
		/// is_ok is copied across.
		/// </summary>
		static public RuneStoredAction.ResponseParam_equip_runes RuneStored_equip_runesResponse(ActionResult _results)
		{
			return GetResponse<RuneStoredAction.ResponseParam_equip_runes>(_results);
		}
		static public NetAction RuneStored_learned_runes(RuneStoredAction.RequestParam_learned_runes _req)
		{
			return new RuneStoredAction(RuneStoredAction.ActionName.learned_runes,_req);
		}

		static public RuneStoredAction.ResponseParam_learned_runes RuneStored_learned_runesResponse(ActionResult _results)
		{
			return GetResponse<RuneStoredAction.ResponseParam_learned_runes>(_results);
		}
		/// <summary>
		/// equip and remove below are separate ActionName values from equip_runes, each with its
		/// own request and response types.
		/// </summary>
		static public NetAction RuneStored_equip(RuneStoredAction.RequestParam_equip _req)
		{
			return new RuneStoredAction(RuneStoredAction.ActionName.equip,_req);
		}

		static public RuneStoredAction.ResponseParam_equip RuneStored_equipResponse(ActionResult _results)
		{
			return GetResponse<RuneStoredAction.ResponseParam_equip>(_results);
		}
		static public NetAction RuneStored_remove(RuneStoredAction.RequestParam_remove _req)
		{
			return new RuneStoredAction(RuneStoredAction.ActionName.remove,_req);
		}

		static public RuneStoredAction.ResponseParam_remove RuneStored_removeResponse(ActionResult _results)
		{
			return GetResponse<RuneStoredAction.ResponseParam_remove>(_results);
		}
		/// <summary>
		/// learn_active_rune and learn_passive_rune are separate ActionName values with separate
		/// request and response types.
		/// </summary>
		static public NetAction RuneStored_learn_active_rune(RuneStoredAction.RequestParam_learn_active_rune _req)
		{
			return new RuneStoredAction(RuneStoredAction.ActionName.learn_active_rune,_req);
		}

		static public RuneStoredAction.ResponseParam_learn_active_rune RuneStored_learn_active_runeResponse(ActionResult _results)
		{
			return GetResponse<RuneStoredAction.ResponseParam_learn_active_rune>(_results);
		}
		static public NetAction RuneStored_learn_passive_rune(RuneStoredAction.RequestParam_learn_passive_rune _req)
		{
			return new RuneStoredAction(RuneStoredAction.ActionName.learn_passive_rune,_req);
		}

		static public RuneStoredAction.ResponseParam_learn_passive_rune RuneStored_learn_passive_runeResponse(ActionResult _results)
		{
			return GetResponse<RuneStoredAction.ResponseParam_learn_passive_rune>(_results);
		}
		/// <summary>
		/// get_skilltip goes through RuneStoredAction like the equip and learn calls.
		/// </summary>
		static public NetAction RuneStored_get_skilltip(RuneStoredAction.RequestParam_get_skilltip _req)
		{
			return new RuneStoredAction(RuneStoredAction.ActionName.get_skilltip,_req);
		}

		static public RuneStoredAction.ResponseParam_get_skilltip RuneStored_get_skilltipResponse(ActionResult _results)
		{
			return GetResponse<RuneStoredAction.ResponseParam_get_skilltip>(_results);
		}
		/// <summary>
		/// use_important_item and get_important_item share ImportantItemStoredAction and set no
		/// flags.
		/// </summary>
		static public NetAction ImportantItemStored_use_important_item(ImportantItemStoredAction.RequestParam_use_important_item _req)
		{
			return new ImportantItemStoredAction(ImportantItemStoredAction.ActionName.use_important_item,_req);
		}

		static public ImportantItemStoredAction.ResponseParam_use_important_item ImportantItemStored_use_important_itemResponse(ActionResult _results)
		{
			return GetResponse<ImportantItemStoredAction.ResponseParam_use_important_item>(_results);
		}
		static public NetAction ImportantItemStored_get_important_item(ImportantItemStoredAction.RequestParam_get_important_item _req)
		{
			return new ImportantItemStoredAction(ImportantItemStoredAction.ActionName.get_important_item,_req);
		}

		static public ImportantItemStoredAction.ResponseParam_get_important_item ImportantItemStored_get_important_itemResponse(ActionResult _results)
		{
			return GetResponse<ImportantItemStoredAction.ResponseParam_get_important_item>(_results);
		}
		/// <summary>
		/// The six ItemStoredAction builders, from delete_item through check_item_stack, pass their
		/// request through and set no flags.
		/// </summary>
		static public NetAction ItemStored_delete_item(ItemStoredAction.RequestParam_delete_item _req)
		{
			return new ItemStoredAction(ItemStoredAction.ActionName.delete_item,_req);
		}

		static public ItemStoredAction.ResponseParam_delete_item ItemStored_delete_itemResponse(ActionResult _results)
		{
			return GetResponse<ItemStoredAction.ResponseParam_delete_item>(_results);
		}
		/// <summary>
		/// store_item is built the same way as delete_item. Only the ActionName and the request
		/// type differ.
		/// </summary>
		static public NetAction ItemStored_store_item(ItemStoredAction.RequestParam_store_item _req)
		{
			return new ItemStoredAction(ItemStoredAction.ActionName.store_item,_req);
		}

		static public ItemStoredAction.ResponseParam_store_item ItemStored_store_itemResponse(ActionResult _results)
		{
			return GetResponse<ItemStoredAction.ResponseParam_store_item>(_results);
		}
		static public NetAction ItemStored_pick_item(ItemStoredAction.RequestParam_pick_item _req)
		{
			return new ItemStoredAction(ItemStoredAction.ActionName.pick_item,_req);
		}

		static public ItemStoredAction.ResponseParam_pick_item ItemStored_pick_itemResponse(ActionResult _results)
		{
			return GetResponse<ItemStoredAction.ResponseParam_pick_item>(_results);
		}
		static public NetAction ItemStored_use_consumption_item(ItemStoredAction.RequestParam_use_consumption_item _req)
		{
			return new ItemStoredAction(ItemStoredAction.ActionName.use_consumption_item,_req);
		}

		static public ItemStoredAction.ResponseParam_use_consumption_item ItemStored_use_consumption_itemResponse(ActionResult _results)
		{
			return GetResponse<ItemStoredAction.ResponseParam_use_consumption_item>(_results);
		}
		/// <summary>
		/// get_condition_item follows the same pattern as the other ItemStoredAction builders.
		/// </summary>
		static public NetAction ItemStored_get_condition_item(ItemStoredAction.RequestParam_get_condition_item _req)
		{
			return new ItemStoredAction(ItemStoredAction.ActionName.get_condition_item,_req);
		}

		static public ItemStoredAction.ResponseParam_get_condition_item ItemStored_get_condition_itemResponse(ActionResult _results)
		{
			return GetResponse<ItemStoredAction.ResponseParam_get_condition_item>(_results);
		}
		/// <summary>
		/// check_item_stack is the last ItemStoredAction call and sets no flags.
		/// </summary>
		static public NetAction ItemStored_check_item_stack(ItemStoredAction.RequestParam_check_item_stack _req)
		{
			return new ItemStoredAction(ItemStoredAction.ActionName.check_item_stack,_req);
		}

		static public ItemStoredAction.ResponseParam_check_item_stack ItemStored_check_item_stackResponse(ActionResult _results)
		{
			return GetResponse<ItemStoredAction.ResponseParam_check_item_stack>(_results);
		}
		/// <summary>
		/// get_off and ride_on share VehicleStoredAction. Each carries its own request type.
		/// </summary>
		static public NetAction VehicleStored_get_off(VehicleStoredAction.RequestParam_get_off _req)
		{
			return new VehicleStoredAction(VehicleStoredAction.ActionName.get_off,_req);
		}

		static public VehicleStoredAction.ResponseParam_get_off VehicleStored_get_offResponse(ActionResult _results)
		{
			return GetResponse<VehicleStoredAction.ResponseParam_get_off>(_results);
		}
		static public NetAction VehicleStored_ride_on(VehicleStoredAction.RequestParam_ride_on _req)
		{
			return new VehicleStoredAction(VehicleStoredAction.ActionName.ride_on,_req);
		}

		static public VehicleStoredAction.ResponseParam_ride_on VehicleStored_ride_onResponse(ActionResult _results)
		{
			return GetResponse<VehicleStoredAction.ResponseParam_ride_on>(_results);
		}
		/// <summary>
		/// shop_menu, buy_item and sell_item share ShopStoredAction and set no flags.
		/// </summary>
		static public NetAction ShopStored_shop_menu(ShopStoredAction.RequestParam_shop_menu _req)
		{
			return new ShopStoredAction(ShopStoredAction.ActionName.shop_menu,_req);
		}

		static public ShopStoredAction.ResponseParam_shop_menu ShopStored_shop_menuResponse(ActionResult _results)
		{
			return GetResponse<ShopStoredAction.ResponseParam_shop_menu>(_results);
		}
		static public NetAction ShopStored_buy_item(ShopStoredAction.RequestParam_buy_item _req)
		{
			return new ShopStoredAction(ShopStoredAction.ActionName.buy_item,_req);
		}

		/// <summary>
		/// A null result gives a ResponseParam_buy_item with is_ok false and the default_erorr
		/// code.
		/// </summary>
		static public ShopStoredAction.ResponseParam_buy_item ShopStored_buy_itemResponse(ActionResult _results)
		{
			return GetResponse<ShopStoredAction.ResponseParam_buy_item>(_results);
		}
		static public NetAction ShopStored_sell_item(ShopStoredAction.RequestParam_sell_item _req)
		{
			return new ShopStoredAction(ShopStoredAction.ActionName.sell_item,_req);
		}

		static public ShopStoredAction.ResponseParam_sell_item ShopStored_sell_itemResponse(ActionResult _results)
		{
			return GetResponse<ShopStoredAction.ResponseParam_sell_item>(_results);
		}
		/// <summary>
		/// ItemExchangeStoredAction has a single call here, exchange, built from the caller's
		/// request.
		/// </summary>
		static public NetAction ItemExchangeStored_exchange(ItemExchangeStoredAction.RequestParam_exchange _req)
		{
			return new ItemExchangeStoredAction(ItemExchangeStoredAction.ActionName.exchange,_req);
		}

		static public ItemExchangeStoredAction.ResponseParam_exchange ItemExchangeStored_exchangeResponse(ActionResult _results)
		{
			return GetResponse<ItemExchangeStoredAction.ResponseParam_exchange>(_results);
		}
		/// <summary>
		/// The six BarStoredAction builders, from update_message through hired_history, set no
		/// flags.
		/// </summary>
		static public NetAction BarStored_update_message(BarStoredAction.RequestParam_update_message _req)
		{
			return new BarStoredAction(BarStoredAction.ActionName.update_message,_req);
		}

		static public BarStoredAction.ResponseParam_update_message BarStored_update_messageResponse(ActionResult _results)
		{
			return GetResponse<BarStoredAction.ResponseParam_update_message>(_results);
		}
		static public NetAction BarStored_pickup_npc(BarStoredAction.RequestParam_pickup_npc _req)
		{
			return new BarStoredAction(BarStoredAction.ActionName.pickup_npc,_req);
		}

		static public BarStoredAction.ResponseParam_pickup_npc BarStored_pickup_npcResponse(ActionResult _results)
		{
			return GetResponse<BarStoredAction.ResponseParam_pickup_npc>(_results);
		}
		static public NetAction BarStored_introduce(BarStoredAction.RequestParam_introduce _req)
		{
			return new BarStoredAction(BarStoredAction.ActionName.introduce,_req);
		}

		static public BarStoredAction.ResponseParam_introduce BarStored_introduceResponse(ActionResult _results)
		{
			return GetResponse<BarStoredAction.ResponseParam_introduce>(_results);
		}
		/// <summary>
		/// check_rewards and receive_rewards are separate ActionName values of BarStoredAction with
		/// separate response types.
		/// </summary>
		static public NetAction BarStored_check_rewards(BarStoredAction.RequestParam_check_rewards _req)
		{
			return new BarStoredAction(BarStoredAction.ActionName.check_rewards,_req);
		}

		static public BarStoredAction.ResponseParam_check_rewards BarStored_check_rewardsResponse(ActionResult _results)
		{
			return GetResponse<BarStoredAction.ResponseParam_check_rewards>(_results);
		}
		static public NetAction BarStored_receive_rewards(BarStoredAction.RequestParam_receive_rewards _req)
		{
			return new BarStoredAction(BarStoredAction.ActionName.receive_rewards,_req);
		}

		static public BarStoredAction.ResponseParam_receive_rewards BarStored_receive_rewardsResponse(ActionResult _results)
		{
			return GetResponse<BarStoredAction.ResponseParam_receive_rewards>(_results);
		}
		static public NetAction BarStored_hired_history(BarStoredAction.RequestParam_hired_history _req)
		{
			return new BarStoredAction(BarStoredAction.ActionName.hired_history,_req);
		}

		static public BarStoredAction.ResponseParam_hired_history BarStored_hired_historyResponse(ActionResult _results)
		{
			return GetResponse<BarStoredAction.ResponseParam_hired_history>(_results);
		}
		/// <summary>
		/// full_recovery, visit, rewards_list and receive_reward share TownStoredAction and set no
		/// flags.
		/// </summary>
		static public NetAction TownStored_full_recovery(TownStoredAction.RequestParam_full_recovery _req)
		{
			return new TownStoredAction(TownStoredAction.ActionName.full_recovery,_req);
		}

		static public TownStoredAction.ResponseParam_full_recovery TownStored_full_recoveryResponse(ActionResult _results)
		{
			return GetResponse<TownStoredAction.ResponseParam_full_recovery>(_results);
		}
		static public NetAction TownStored_visit(TownStoredAction.RequestParam_visit _req)
		{
			return new TownStoredAction(TownStoredAction.ActionName.visit,_req);
		}

		static public TownStoredAction.ResponseParam_visit TownStored_visitResponse(ActionResult _results)
		{
			return GetResponse<TownStoredAction.ResponseParam_visit>(_results);
		}
		static public NetAction TownStored_rewards_list(TownStoredAction.RequestParam_rewards_list _req)
		{
			return new TownStoredAction(TownStoredAction.ActionName.rewards_list,_req);
		}

		static public TownStoredAction.ResponseParam_rewards_list TownStored_rewards_listResponse(ActionResult _results)
		{
			return GetResponse<TownStoredAction.ResponseParam_rewards_list>(_results);
		}
		/// <summary>
		/// TownStoredAction's receive_reward is singular, while BarStoredAction above uses
		/// receive_rewards. The names are used as spelled.
		/// </summary>
		static public NetAction TownStored_receive_reward(TownStoredAction.RequestParam_receive_reward _req)
		{
			return new TownStoredAction(TownStoredAction.ActionName.receive_reward,_req);
		}

		static public TownStoredAction.ResponseParam_receive_reward TownStored_receive_rewardResponse(ActionResult _results)
		{
			return GetResponse<TownStoredAction.ResponseParam_receive_reward>(_results);
		}
		/// <summary>
		/// Draws through KingdomLotsetStoredAction's cast_lots. DungeonLotsetStoredAction has its
		/// own cast_lots further down.
		/// </summary>
		static public NetAction KingdomLotsetStored_cast_lots(KingdomLotsetStoredAction.RequestParam_cast_lots _req)
		{
			return new KingdomLotsetStoredAction(KingdomLotsetStoredAction.ActionName.cast_lots,_req);
		}

		static public KingdomLotsetStoredAction.ResponseParam_cast_lots KingdomLotsetStored_cast_lotsResponse(ActionResult _results)
		{
			return GetResponse<KingdomLotsetStoredAction.ResponseParam_cast_lots>(_results);
		}
		/// <summary>
		/// cast_lots_10 is its own ActionName with its own request and response types, not
		/// cast_lots with a count.
		/// </summary>
		static public NetAction KingdomLotsetStored_cast_lots_10(KingdomLotsetStoredAction.RequestParam_cast_lots_10 _req)
		{
			return new KingdomLotsetStoredAction(KingdomLotsetStoredAction.ActionName.cast_lots_10,_req);
		}

		static public KingdomLotsetStoredAction.ResponseParam_cast_lots_10 KingdomLotsetStored_cast_lots_10Response(ActionResult _results)
		{
			return GetResponse<KingdomLotsetStoredAction.ResponseParam_cast_lots_10>(_results);
		}
		/// <summary>
		/// This prize_list requires a request, whereas DungeonLotsetStored_prize_list below takes
		/// none and passes null.
		/// </summary>
		static public NetAction KingdomLotsetStored_prize_list(KingdomLotsetStoredAction.RequestParam_prize_list _req)
		{
			return new KingdomLotsetStoredAction(KingdomLotsetStoredAction.ActionName.prize_list,_req);
		}

		static public KingdomLotsetStoredAction.ResponseParam_prize_list KingdomLotsetStored_prize_listResponse(ActionResult _results)
		{
			return GetResponse<KingdomLotsetStoredAction.ResponseParam_prize_list>(_results);
		}
		/// <summary>
		/// incoming and break_up share FellowStoredAction. This break_up is a different call from
		/// PrincessStoredAction's break_up further down.
		/// </summary>
		static public NetAction FellowStored_incoming(FellowStoredAction.RequestParam_incoming _req)
		{
			return new FellowStoredAction(FellowStoredAction.ActionName.incoming,_req);
		}

		static public FellowStoredAction.ResponseParam_incoming FellowStored_incomingResponse(ActionResult _results)
		{
			return GetResponse<FellowStoredAction.ResponseParam_incoming>(_results);
		}
		/// <summary>
		/// The action class decides which break_up is sent, so swapping this builder for
		/// PrincessStored_break_up changes the call even though the ActionName spelling matches.
		/// </summary>
		static public NetAction FellowStored_break_up(FellowStoredAction.RequestParam_break_up _req)
		{
			return new FellowStoredAction(FellowStoredAction.ActionName.break_up,_req);
		}

		static public FellowStoredAction.ResponseParam_break_up FellowStored_break_upResponse(ActionResult _results)
		{
			return GetResponse<FellowStoredAction.ResponseParam_break_up>(_results);
		}
		/// <summary>
		/// battle_info and battle_result share BattleEncounterStoredAction and set no flags.
		/// </summary>
		static public NetAction BattleEncounterStored_battle_info(BattleEncounterStoredAction.RequestParam_battle_info _req)
		{
			return new BattleEncounterStoredAction(BattleEncounterStoredAction.ActionName.battle_info,_req);
		}

		static public BattleEncounterStoredAction.ResponseParam_battle_info BattleEncounterStored_battle_infoResponse(ActionResult _results)
		{
			return GetResponse<BattleEncounterStoredAction.ResponseParam_battle_info>(_results);
		}
		static public NetAction BattleEncounterStored_battle_result(BattleEncounterStoredAction.RequestParam_battle_result _req)
		{
			return new BattleEncounterStoredAction(BattleEncounterStoredAction.ActionName.battle_result,_req);
		}

		static public BattleEncounterStoredAction.ResponseParam_battle_result BattleEncounterStored_battle_resultResponse(ActionResult _results)
		{
			return GetResponse<BattleEncounterStoredAction.ResponseParam_battle_result>(_results);
		}
		/// <summary>
		/// battle_defeat and battle_escape use BattleEncounterDefeatStoredAction, a separate class
		/// from the encounter calls above.
		/// </summary>
		static public NetAction BattleEncounterDefeatStored_battle_defeat(BattleEncounterDefeatStoredAction.RequestParam_battle_defeat _req)
		{
			return new BattleEncounterDefeatStoredAction(BattleEncounterDefeatStoredAction.ActionName.battle_defeat,_req);
		}

		static public BattleEncounterDefeatStoredAction.ResponseParam_battle_defeat BattleEncounterDefeatStored_battle_defeatResponse(ActionResult _results)
		{
			return GetResponse<BattleEncounterDefeatStoredAction.ResponseParam_battle_defeat>(_results);
		}
		static public NetAction BattleEncounterDefeatStored_battle_escape(BattleEncounterDefeatStoredAction.RequestParam_battle_escape _req)
		{
			return new BattleEncounterDefeatStoredAction(BattleEncounterDefeatStoredAction.ActionName.battle_escape,_req);
		}

		static public BattleEncounterDefeatStoredAction.ResponseParam_battle_escape BattleEncounterDefeatStored_battle_escapeResponse(ActionResult _results)
		{
			return GetResponse<BattleEncounterDefeatStoredAction.ResponseParam_battle_escape>(_results);
		}
		/// <summary>
		/// Parameterless: fortune_telling passes a null request to BattleBonusStoredAction.
		/// </summary>
		static public NetAction BattleBonusStored_fortune_telling()
		{
			return new BattleBonusStoredAction(BattleBonusStoredAction.ActionName.fortune_telling,null);
		}

		static public BattleBonusStoredAction.ResponseParam_fortune_telling BattleBonusStored_fortune_tellingResponse(ActionResult _results)
		{
			return GetResponse<BattleBonusStoredAction.ResponseParam_fortune_telling>(_results);
		}
		/// <summary>
		/// change and prepare_change share BattleJobStoredAction. Each takes its own request type.
		/// </summary>
		static public NetAction BattleJobStored_change(BattleJobStoredAction.RequestParam_change _req)
		{
			return new BattleJobStoredAction(BattleJobStoredAction.ActionName.change,_req);
		}

		static public BattleJobStoredAction.ResponseParam_change BattleJobStored_changeResponse(ActionResult _results)
		{
			return GetResponse<BattleJobStoredAction.ResponseParam_change>(_results);
		}
		static public NetAction BattleJobStored_prepare_change(BattleJobStoredAction.RequestParam_prepare_change _req)
		{
			return new BattleJobStoredAction(BattleJobStoredAction.ActionName.prepare_change,_req);
		}

		static public BattleJobStoredAction.ResponseParam_prepare_change BattleJobStored_prepare_changeResponse(ActionResult _results)
		{
			return GetResponse<BattleJobStoredAction.ResponseParam_prepare_change>(_results);
		}
		/// <summary>
		/// The four DungeonOpenStoredAction builders, get_floor, get_rank, get_route and
		/// get_perfect_complete_bonus, set no flags.
		/// </summary>
		static public NetAction DungeonOpenStored_get_floor(DungeonOpenStoredAction.RequestParam_get_floor _req)
		{
			return new DungeonOpenStoredAction(DungeonOpenStoredAction.ActionName.get_floor,_req);
		}

		static public DungeonOpenStoredAction.ResponseParam_get_floor DungeonOpenStored_get_floorResponse(ActionResult _results)
		{
			return GetResponse<DungeonOpenStoredAction.ResponseParam_get_floor>(_results);
		}
		/// <summary>
		/// get_rank follows the same pattern as get_floor. Only the ActionName and the parameter
		/// type differ.
		/// </summary>
		static public NetAction DungeonOpenStored_get_rank(DungeonOpenStoredAction.RequestParam_get_rank _req)
		{
			return new DungeonOpenStoredAction(DungeonOpenStoredAction.ActionName.get_rank,_req);
		}

		static public DungeonOpenStoredAction.ResponseParam_get_rank DungeonOpenStored_get_rankResponse(ActionResult _results)
		{
			return GetResponse<DungeonOpenStoredAction.ResponseParam_get_rank>(_results);
		}
		static public NetAction DungeonOpenStored_get_route(DungeonOpenStoredAction.RequestParam_get_route _req)
		{
			return new DungeonOpenStoredAction(DungeonOpenStoredAction.ActionName.get_route,_req);
		}

		static public DungeonOpenStoredAction.ResponseParam_get_route DungeonOpenStored_get_routeResponse(ActionResult _results)
		{
			return GetResponse<DungeonOpenStoredAction.ResponseParam_get_route>(_results);
		}
		static public NetAction DungeonOpenStored_get_perfect_complete_bonus(DungeonOpenStoredAction.RequestParam_get_perfect_complete_bonus _req)
		{
			return new DungeonOpenStoredAction(DungeonOpenStoredAction.ActionName.get_perfect_complete_bonus,_req);
		}

		static public DungeonOpenStoredAction.ResponseParam_get_perfect_complete_bonus DungeonOpenStored_get_perfect_complete_bonusResponse(ActionResult _results)
		{
			return GetResponse<DungeonOpenStoredAction.ResponseParam_get_perfect_complete_bonus>(_results);
		}
		/// <summary>
		/// exit_dungeon, route_complete and route_give_up are DungeonBattleStoredAction calls.
		/// MonstersDenStoredAction defines route_complete and route_give_up too.
		/// </summary>
		static public NetAction DungeonBattleStored_exit_dungeon(DungeonBattleStoredAction.RequestParam_exit_dungeon _req)
		{
			return new DungeonBattleStoredAction(DungeonBattleStoredAction.ActionName.exit_dungeon,_req);
		}

		static public DungeonBattleStoredAction.ResponseParam_exit_dungeon DungeonBattleStored_exit_dungeonResponse(ActionResult _results)
		{
			return GetResponse<DungeonBattleStoredAction.ResponseParam_exit_dungeon>(_results);
		}
		static public NetAction DungeonBattleStored_route_complete(DungeonBattleStoredAction.RequestParam_route_complete _req)
		{
			return new DungeonBattleStoredAction(DungeonBattleStoredAction.ActionName.route_complete,_req);
		}

		static public DungeonBattleStoredAction.ResponseParam_route_complete DungeonBattleStored_route_completeResponse(ActionResult _results)
		{
			return GetResponse<DungeonBattleStoredAction.ResponseParam_route_complete>(_results);
		}
		static public NetAction DungeonBattleStored_route_give_up(DungeonBattleStoredAction.RequestParam_route_give_up _req)
		{
			return new DungeonBattleStoredAction(DungeonBattleStoredAction.ActionName.route_give_up,_req);
		}

		static public DungeonBattleStoredAction.ResponseParam_route_give_up DungeonBattleStored_route_give_upResponse(ActionResult _results)
		{
			return GetResponse<DungeonBattleStoredAction.ResponseParam_route_give_up>(_results);
		}
		/// <summary>
		/// escape_dungeon_battle uses BattleStoredAction, not DungeonBattleStoredAction.
		/// </summary>
		static public NetAction BattleStored_escape_dungeon_battle(BattleStoredAction.RequestParam_escape_dungeon_battle _req)
		{
			return new BattleStoredAction(BattleStoredAction.ActionName.escape_dungeon_battle,_req);
		}

		static public BattleStoredAction.ResponseParam_escape_dungeon_battle BattleStored_escape_dungeon_battleResponse(ActionResult _results)
		{
			return GetResponse<BattleStoredAction.ResponseParam_escape_dungeon_battle>(_results);
		}
		/// <summary>
		/// The reader for this builder sits further down, after the DungeonBattleStored reward
		/// calls. Order within the class does not affect how builders and readers pair.
		/// </summary>
		static public NetAction EncounterTreasureboxStored_encounter_treasure_box(EncounterTreasureboxStoredAction.RequestParam_encounter_treasure_box _req)
		{
			return new EncounterTreasureboxStoredAction(EncounterTreasureboxStoredAction.ActionName.encounter_treasure_box,_req);
		}
		/// <summary>
		/// lose_result is another DungeonBattleStoredAction call, built and read like exit_dungeon.
		/// </summary>
		static public NetAction DungeonBattleStored_lose_result(DungeonBattleStoredAction.RequestParam_lose_result _req)
		{
			return new DungeonBattleStoredAction(DungeonBattleStoredAction.ActionName.lose_result,_req);
		}

		static public DungeonBattleStoredAction.ResponseParam_lose_result DungeonBattleStored_lose_resultResponse(ActionResult _results)
		{
			return GetResponse<DungeonBattleStoredAction.ResponseParam_lose_result>(_results);
		}
		/// <summary>
		/// rank_boss_reward_lot and route_boss_reward_lot share DungeonBattleStoredAction.
		/// MonstersDenStoredAction also has a route_boss_reward_lot.
		/// </summary>
		static public NetAction DungeonBattleStored_rank_boss_reward_lot(DungeonBattleStoredAction.RequestParam_rank_boss_reward_lot _req)
		{
			return new DungeonBattleStoredAction(DungeonBattleStoredAction.ActionName.rank_boss_reward_lot,_req);
		}

		static public DungeonBattleStoredAction.ResponseParam_rank_boss_reward_lot DungeonBattleStored_rank_boss_reward_lotResponse(ActionResult _results)
		{
			return GetResponse<DungeonBattleStoredAction.ResponseParam_rank_boss_reward_lot>(_results);
		}
		static public NetAction DungeonBattleStored_route_boss_reward_lot(DungeonBattleStoredAction.RequestParam_route_boss_reward_lot _req)
		{
			return new DungeonBattleStoredAction(DungeonBattleStoredAction.ActionName.route_boss_reward_lot,_req);
		}

		static public DungeonBattleStoredAction.ResponseParam_route_boss_reward_lot DungeonBattleStored_route_boss_reward_lotResponse(ActionResult _results)
		{
			return GetResponse<DungeonBattleStoredAction.ResponseParam_route_boss_reward_lot>(_results);
		}

		/// <summary>
		/// Reads the result of EncounterTreasureboxStored_encounter_treasure_box from far above,
		/// with the same null and mismatch fallbacks as every reader.
		/// </summary>
		static public EncounterTreasureboxStoredAction.ResponseParam_encounter_treasure_box EncounterTreasureboxStored_encounter_treasure_boxResponse(ActionResult _results)
		{
			return GetResponse<EncounterTreasureboxStoredAction.ResponseParam_encounter_treasure_box>(_results);
		}
		/// <summary>
		/// trap_release and encounter_treasurebox_result are further
		/// EncounterTreasureboxStoredAction calls. Each has its own request and response types.
		/// </summary>
		static public NetAction EncounterTreasureboxStored_trap_release(EncounterTreasureboxStoredAction.RequestParam_trap_release _req)
		{
			return new EncounterTreasureboxStoredAction(EncounterTreasureboxStoredAction.ActionName.trap_release,_req);
		}

		static public EncounterTreasureboxStoredAction.ResponseParam_trap_release EncounterTreasureboxStored_trap_releaseResponse(ActionResult _results)
		{
			return GetResponse<EncounterTreasureboxStoredAction.ResponseParam_trap_release>(_results);
		}
		static public NetAction EncounterTreasureboxStored_encounter_treasurebox_result(EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result _req)
		{
			return new EncounterTreasureboxStoredAction(EncounterTreasureboxStoredAction.ActionName.encounter_treasurebox_result,_req);
		}

		static public EncounterTreasureboxStoredAction.ResponseParam_encounter_treasurebox_result EncounterTreasureboxStored_encounter_treasurebox_resultResponse(ActionResult _results)
		{
			return GetResponse<EncounterTreasureboxStoredAction.ResponseParam_encounter_treasurebox_result>(_results);
		}
		/// <summary>
		/// Takes no request and passes null, unlike the KingdomLotsetStored version, which requires
		/// one.
		/// </summary>
		static public NetAction DungeonLotsetStored_prize_list()
		{
			return new DungeonLotsetStoredAction(DungeonLotsetStoredAction.ActionName.prize_list,null);
		}

		static public DungeonLotsetStoredAction.ResponseParam_prize_list DungeonLotsetStored_prize_listResponse(ActionResult _results)
		{
			return GetResponse<DungeonLotsetStoredAction.ResponseParam_prize_list>(_results);
		}
		/// <summary>
		/// DungeonLotsetStoredAction's cast_lots. The action class, not the name, separates it from
		/// the Kingdom draw.
		/// </summary>
		static public NetAction DungeonLotsetStored_cast_lots(DungeonLotsetStoredAction.RequestParam_cast_lots _req)
		{
			return new DungeonLotsetStoredAction(DungeonLotsetStoredAction.ActionName.cast_lots,_req);
		}

		static public DungeonLotsetStoredAction.ResponseParam_cast_lots DungeonLotsetStored_cast_lotsResponse(ActionResult _results)
		{
			return GetResponse<DungeonLotsetStoredAction.ResponseParam_cast_lots>(_results);
		}
		/// <summary>
		/// get_floor also exists on DungeonOpenStoredAction. This builder sends the
		/// MonstersDenStoredAction variant, with its own request and response types.
		/// </summary>
		static public NetAction MonstersDenStored_get_floor(MonstersDenStoredAction.RequestParam_get_floor _req)
		{
			return new MonstersDenStoredAction(MonstersDenStoredAction.ActionName.get_floor,_req);
		}

		static public MonstersDenStoredAction.ResponseParam_get_floor MonstersDenStored_get_floorResponse(ActionResult _results)
		{
			return GetResponse<MonstersDenStoredAction.ResponseParam_get_floor>(_results);
		}
		/// <summary>
		/// route_boss_reward_lot, route_complete and route_give_up mirror the
		/// DungeonBattleStoredAction names, but they are built on MonstersDenStoredAction.
		/// </summary>
		static public NetAction MonstersDenStored_route_boss_reward_lot(MonstersDenStoredAction.RequestParam_route_boss_reward_lot _req)
		{
			return new MonstersDenStoredAction(MonstersDenStoredAction.ActionName.route_boss_reward_lot,_req);
		}

		static public MonstersDenStoredAction.ResponseParam_route_boss_reward_lot MonstersDenStored_route_boss_reward_lotResponse(ActionResult _results)
		{
			return GetResponse<MonstersDenStoredAction.ResponseParam_route_boss_reward_lot>(_results);
		}
		static public NetAction MonstersDenStored_route_complete(MonstersDenStoredAction.RequestParam_route_complete _req)
		{
			return new MonstersDenStoredAction(MonstersDenStoredAction.ActionName.route_complete,_req);
		}

		/// <summary>
		/// A DungeonBattleStored route_complete result passed here fails the cast, so only its
		/// is_ok is carried into a new MonstersDen response.
		/// </summary>
		static public MonstersDenStoredAction.ResponseParam_route_complete MonstersDenStored_route_completeResponse(ActionResult _results)
		{
			return GetResponse<MonstersDenStoredAction.ResponseParam_route_complete>(_results);
		}
		static public NetAction MonstersDenStored_route_give_up(MonstersDenStoredAction.RequestParam_route_give_up _req)
		{
			return new MonstersDenStoredAction(MonstersDenStoredAction.ActionName.route_give_up,_req);
		}

		static public MonstersDenStoredAction.ResponseParam_route_give_up MonstersDenStored_route_give_upResponse(ActionResult _results)
		{
			return GetResponse<MonstersDenStoredAction.ResponseParam_route_give_up>(_results);
		}
		/// <summary>
		/// quest_receive, quest_complete, quest_update and quest_phase_update share
		/// QuestStoredAction and set no flags.
		/// </summary>
		static public NetAction QuestStored_quest_receive(QuestStoredAction.RequestParam_quest_receive _req)
		{
			return new QuestStoredAction(QuestStoredAction.ActionName.quest_receive,_req);
		}

		static public QuestStoredAction.ResponseParam_quest_receive QuestStored_quest_receiveResponse(ActionResult _results)
		{
			return GetResponse<QuestStoredAction.ResponseParam_quest_receive>(_results);
		}
		static public NetAction QuestStored_quest_complete(QuestStoredAction.RequestParam_quest_complete _req)
		{
			return new QuestStoredAction(QuestStoredAction.ActionName.quest_complete,_req);
		}

		static public QuestStoredAction.ResponseParam_quest_complete QuestStored_quest_completeResponse(ActionResult _results)
		{
			return GetResponse<QuestStoredAction.ResponseParam_quest_complete>(_results);
		}
		static public NetAction QuestStored_quest_update(QuestStoredAction.RequestParam_quest_update _req)
		{
			return new QuestStoredAction(QuestStoredAction.ActionName.quest_update,_req);
		}

		static public QuestStoredAction.ResponseParam_quest_update QuestStored_quest_updateResponse(ActionResult _results)
		{
			return GetResponse<QuestStoredAction.ResponseParam_quest_update>(_results);
		}
		/// <summary>
		/// quest_phase_update is separate from quest_update, with its own request and response
		/// types.
		/// </summary>
		static public NetAction QuestStored_quest_phase_update(QuestStoredAction.RequestParam_quest_phase_update _req)
		{
			return new QuestStoredAction(QuestStoredAction.ActionName.quest_phase_update,_req);
		}

		static public QuestStoredAction.ResponseParam_quest_phase_update QuestStored_quest_phase_updateResponse(ActionResult _results)
		{
			return GetResponse<QuestStoredAction.ResponseParam_quest_phase_update>(_results);
		}
		/// <summary>
		/// get_bonus is the single StoryBonusStoredAction call, built from the caller's request.
		/// </summary>
		static public NetAction StoryBonusStored_get_bonus(StoryBonusStoredAction.RequestParam_get_bonus _req)
		{
			return new StoryBonusStoredAction(StoryBonusStoredAction.ActionName.get_bonus,_req);
		}

		static public StoryBonusStoredAction.ResponseParam_get_bonus StoryBonusStored_get_bonusResponse(ActionResult _results)
		{
			return GetResponse<StoryBonusStoredAction.ResponseParam_get_bonus>(_results);
		}
		/// <summary>
		/// touch_daimaseki and encounter_monsters_den share FieldStoredAction and set no flags.
		/// </summary>
		static public NetAction FieldStored_touch_daimaseki(FieldStoredAction.RequestParam_touch_daimaseki _req)
		{
			return new FieldStoredAction(FieldStoredAction.ActionName.touch_daimaseki,_req);
		}

		static public FieldStoredAction.ResponseParam_touch_daimaseki FieldStored_touch_daimasekiResponse(ActionResult _results)
		{
			return GetResponse<FieldStoredAction.ResponseParam_touch_daimaseki>(_results);
		}
		static public NetAction FieldStored_encounter_monsters_den(FieldStoredAction.RequestParam_encounter_monsters_den _req)
		{
			return new FieldStoredAction(FieldStoredAction.ActionName.encounter_monsters_den,_req);
		}

		static public FieldStoredAction.ResponseParam_encounter_monsters_den FieldStored_encounter_monsters_denResponse(ActionResult _results)
		{
			return GetResponse<FieldStoredAction.ResponseParam_encounter_monsters_den>(_results);
		}
		/// <summary>
		/// shuffle is the single WorldShuffleStoredAction call.
		/// </summary>
		static public NetAction WorldShuffleStored_shuffle(WorldShuffleStoredAction.RequestParam_shuffle _req)
		{
			return new WorldShuffleStoredAction(WorldShuffleStoredAction.ActionName.shuffle,_req);
		}

		static public WorldShuffleStoredAction.ResponseParam_shuffle WorldShuffleStored_shuffleResponse(ActionResult _results)
		{
			return GetResponse<WorldShuffleStoredAction.ResponseParam_shuffle>(_results);
		}
		/// <summary>
		/// The five GrandBossStoredAction builders, battle_prepare, ticket_list, use_ticket,
		/// battle_members and used_ticket_num, set no flags.
		/// </summary>
		static public NetAction GrandBossStored_battle_prepare(GrandBossStoredAction.RequestParam_battle_prepare _req)
		{
			return new GrandBossStoredAction(GrandBossStoredAction.ActionName.battle_prepare,_req);
		}

		static public GrandBossStoredAction.ResponseParam_battle_prepare GrandBossStored_battle_prepareResponse(ActionResult _results)
		{
			return GetResponse<GrandBossStoredAction.ResponseParam_battle_prepare>(_results);
		}
		static public NetAction GrandBossStored_ticket_list(GrandBossStoredAction.RequestParam_ticket_list _req)
		{
			return new GrandBossStoredAction(GrandBossStoredAction.ActionName.ticket_list,_req);
		}

		static public GrandBossStoredAction.ResponseParam_ticket_list GrandBossStored_ticket_listResponse(ActionResult _results)
		{
			return GetResponse<GrandBossStoredAction.ResponseParam_ticket_list>(_results);
		}
		static public NetAction GrandBossStored_use_ticket(GrandBossStoredAction.RequestParam_use_ticket _req)
		{
			return new GrandBossStoredAction(GrandBossStoredAction.ActionName.use_ticket,_req);
		}

		static public GrandBossStoredAction.ResponseParam_use_ticket GrandBossStored_use_ticketResponse(ActionResult _results)
		{
			return GetResponse<GrandBossStoredAction.ResponseParam_use_ticket>(_results);
		}
		static public NetAction GrandBossStored_battle_members(GrandBossStoredAction.RequestParam_battle_members _req)
		{
			return new GrandBossStoredAction(GrandBossStoredAction.ActionName.battle_members,_req);
		}

		static public GrandBossStoredAction.ResponseParam_battle_members GrandBossStored_battle_membersResponse(ActionResult _results)
		{
			return GetResponse<GrandBossStoredAction.ResponseParam_battle_members>(_results);
		}
		/// <summary>
		/// used_ticket_num is the last GrandBossStoredAction call. Its reader follows the common
		/// fallback rules.
		/// </summary>
		static public NetAction GrandBossStored_used_ticket_num(GrandBossStoredAction.RequestParam_used_ticket_num _req)
		{
			return new GrandBossStoredAction(GrandBossStoredAction.ActionName.used_ticket_num,_req);
		}

		static public GrandBossStoredAction.ResponseParam_used_ticket_num GrandBossStored_used_ticket_numResponse(ActionResult _results)
		{
			return GetResponse<GrandBossStoredAction.ResponseParam_used_ticket_num>(_results);
		}
		/// <summary>
		/// Every FriendStoredAction builder from here through want_to_be_friends sets both noSync
		/// and noAssetCheck to true.
		/// </summary>
		static public NetAction FriendStored_be_friend(FriendStoredAction.RequestParam_be_friend _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.be_friend,_req){noSync = true,noAssetCheck = true};
		}

		/// <summary>
		/// A null result gives a ResponseParam_be_friend with is_ok false and the default_erorr
		/// code.
		/// </summary>
		static public FriendStoredAction.ResponseParam_be_friend FriendStored_be_friendResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_be_friend>(_results);
		}
		static public NetAction FriendStored_block_player(FriendStoredAction.RequestParam_block_player _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.block_player,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_block_player FriendStored_block_playerResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_block_player>(_results);
		}
		static public NetAction FriendStored_encount_to_other(FriendStoredAction.RequestParam_encount_to_other _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.encount_to_other,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_encount_to_other FriendStored_encount_to_otherResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_encount_to_other>(_results);
		}
		/// <summary>
		/// encounter_list is the one FriendStoredAction call with no request. It passes null but
		/// still sets both flags.
		/// </summary>
		static public NetAction FriendStored_encounter_list()
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.encounter_list,null){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_encounter_list FriendStored_encounter_listResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_encounter_list>(_results);
		}
		/// <summary>
		/// get_blocking, block_player and unblock_player are separate ActionName values, each with
		/// its own request type.
		/// </summary>
		static public NetAction FriendStored_get_blocking(FriendStoredAction.RequestParam_get_blocking _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.get_blocking,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_get_blocking FriendStored_get_blockingResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_get_blocking>(_results);
		}
		/// <summary>
		/// get_friend_requests and get_my_friend_requests are distinct calls and must each be read
		/// with their own reader.
		/// </summary>
		static public NetAction FriendStored_get_friend_requests(FriendStoredAction.RequestParam_get_friend_requests _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.get_friend_requests,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_get_friend_requests FriendStored_get_friend_requestsResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_get_friend_requests>(_results);
		}
		static public NetAction FriendStored_get_friends(FriendStoredAction.RequestParam_get_friends _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.get_friends,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_get_friends FriendStored_get_friendsResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_get_friends>(_results);
		}
		static public NetAction FriendStored_get_friendship(FriendStoredAction.RequestParam_get_friendship _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.get_friendship,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_get_friendship FriendStored_get_friendshipResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_get_friendship>(_results);
		}
		static public NetAction FriendStored_get_my_friend_requests(FriendStoredAction.RequestParam_get_my_friend_requests _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.get_my_friend_requests,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_get_my_friend_requests FriendStored_get_my_friend_requestsResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_get_my_friend_requests>(_results);
		}
		static public NetAction FriendStored_is_friend(FriendStoredAction.RequestParam_is_friend _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.is_friend,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_is_friend FriendStored_is_friendResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_is_friend>(_results);
		}
		static public NetAction FriendStored_reject_friend(FriendStoredAction.RequestParam_reject_friend _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.reject_friend,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_reject_friend FriendStored_reject_friendResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_reject_friend>(_results);
		}
		/// <summary>
		/// search_by_friend_code sets both flags like the rest of the FriendStoredAction builders.
		/// </summary>
		static public NetAction FriendStored_search_by_friend_code(FriendStoredAction.RequestParam_search_by_friend_code _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.search_by_friend_code,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_search_by_friend_code FriendStored_search_by_friend_codeResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_search_by_friend_code>(_results);
		}
		static public NetAction FriendStored_unblock_player(FriendStoredAction.RequestParam_unblock_player _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.unblock_player,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_unblock_player FriendStored_unblock_playerResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_unblock_player>(_results);
		}
		/// <summary>
		/// want_to_be_friends is the last FriendStoredAction call and sets both flags.
		/// </summary>
		static public NetAction FriendStored_want_to_be_friends(FriendStoredAction.RequestParam_want_to_be_friends _req)
		{
			return new FriendStoredAction(FriendStoredAction.ActionName.want_to_be_friends,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendStoredAction.ResponseParam_want_to_be_friends FriendStored_want_to_be_friendsResponse(ActionResult _results)
		{
			return GetResponse<FriendStoredAction.ResponseParam_want_to_be_friends>(_results);
		}
		/// <summary>
		/// The four chat builders of FriendExtraStoredAction set both flags. The two present
		/// builders after them set only noAssetCheck.
		/// </summary>
		static public NetAction FriendExtraStored_get_current_chat_comment(FriendExtraStoredAction.RequestParam_get_current_chat_comment _req)
		{
			return new FriendExtraStoredAction(FriendExtraStoredAction.ActionName.get_current_chat_comment,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendExtraStoredAction.ResponseParam_get_current_chat_comment FriendExtraStored_get_current_chat_commentResponse(ActionResult _results)
		{
			return GetResponse<FriendExtraStoredAction.ResponseParam_get_current_chat_comment>(_results);
		}
		static public NetAction FriendExtraStored_get_current_chat_count(FriendExtraStoredAction.RequestParam_get_current_chat_count _req)
		{
			return new FriendExtraStoredAction(FriendExtraStoredAction.ActionName.get_current_chat_count,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendExtraStoredAction.ResponseParam_get_current_chat_count FriendExtraStored_get_current_chat_countResponse(ActionResult _results)
		{
			return GetResponse<FriendExtraStoredAction.ResponseParam_get_current_chat_count>(_results);
		}
		static public NetAction FriendExtraStored_get_past_chat_comment(FriendExtraStoredAction.RequestParam_get_past_chat_comment _req)
		{
			return new FriendExtraStoredAction(FriendExtraStoredAction.ActionName.get_past_chat_comment,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendExtraStoredAction.ResponseParam_get_past_chat_comment FriendExtraStored_get_past_chat_commentResponse(ActionResult _results)
		{
			return GetResponse<FriendExtraStoredAction.ResponseParam_get_past_chat_comment>(_results);
		}
		/// <summary>
		/// post_chat_comment sets both flags like the three chat reads above it.
		/// </summary>
		static public NetAction FriendExtraStored_post_chat_comment(FriendExtraStoredAction.RequestParam_post_chat_comment _req)
		{
			return new FriendExtraStoredAction(FriendExtraStoredAction.ActionName.post_chat_comment,_req){noSync = true,noAssetCheck = true};
		}

		static public FriendExtraStoredAction.ResponseParam_post_chat_comment FriendExtraStored_post_chat_commentResponse(ActionResult _results)
		{
			return GetResponse<FriendExtraStoredAction.ResponseParam_post_chat_comment>(_results);
		}
		/// <summary>
		/// receive_present and send_present set noAssetCheck alone, so noSync keeps whatever the
		/// constructor gives it.
		/// </summary>
		static public NetAction FriendExtraStored_receive_present(FriendExtraStoredAction.RequestParam_receive_present _req)
		{
			return new FriendExtraStoredAction(FriendExtraStoredAction.ActionName.receive_present,_req){noAssetCheck = true};
		}

		static public FriendExtraStoredAction.ResponseParam_receive_present FriendExtraStored_receive_presentResponse(ActionResult _results)
		{
			return GetResponse<FriendExtraStoredAction.ResponseParam_receive_present>(_results);
		}
		static public NetAction FriendExtraStored_send_present(FriendExtraStoredAction.RequestParam_send_present _req)
		{
			return new FriendExtraStoredAction(FriendExtraStoredAction.ActionName.send_present,_req){noAssetCheck = true};
		}

		static public FriendExtraStoredAction.ResponseParam_send_present FriendExtraStored_send_presentResponse(ActionResult _results)
		{
			return GetResponse<FriendExtraStoredAction.ResponseParam_send_present>(_results);
		}
		/// <summary>
		/// The seven GatherStoredAction builders, from dice_dungeon_route_gather through
		/// dice_monsters_den_gather, set no flags.
		/// </summary>
		static public NetAction GatherStored_dice_dungeon_route_gather(GatherStoredAction.RequestParam_dice_dungeon_route_gather _req)
		{
			return new GatherStoredAction(GatherStoredAction.ActionName.dice_dungeon_route_gather,_req);
		}

		static public GatherStoredAction.ResponseParam_dice_dungeon_route_gather GatherStored_dice_dungeon_route_gatherResponse(ActionResult _results)
		{
			return GetResponse<GatherStoredAction.ResponseParam_dice_dungeon_route_gather>(_results);
		}
		static public NetAction GatherStored_dice_route_clear_gather(GatherStoredAction.RequestParam_dice_route_clear_gather _req)
		{
			return new GatherStoredAction(GatherStoredAction.ActionName.dice_route_clear_gather,_req);
		}

		static public GatherStoredAction.ResponseParam_dice_route_clear_gather GatherStored_dice_route_clear_gatherResponse(ActionResult _results)
		{
			return GetResponse<GatherStoredAction.ResponseParam_dice_route_clear_gather>(_results);
		}
		/// <summary>
		/// prepare_route_clear_gather and dice_route_clear_gather are separate calls with separate
		/// request and response types.
		/// </summary>
		static public NetAction GatherStored_prepare_route_clear_gather(GatherStoredAction.RequestParam_prepare_route_clear_gather _req)
		{
			return new GatherStoredAction(GatherStoredAction.ActionName.prepare_route_clear_gather,_req);
		}

		static public GatherStoredAction.ResponseParam_prepare_route_clear_gather GatherStored_prepare_route_clear_gatherResponse(ActionResult _results)
		{
			return GetResponse<GatherStoredAction.ResponseParam_prepare_route_clear_gather>(_results);
		}
		static public NetAction GatherStored_dice_field_gather(GatherStoredAction.RequestParam_dice_field_gather _req)
		{
			return new GatherStoredAction(GatherStoredAction.ActionName.dice_field_gather,_req);
		}

		static public GatherStoredAction.ResponseParam_dice_field_gather GatherStored_dice_field_gatherResponse(ActionResult _results)
		{
			return GetResponse<GatherStoredAction.ResponseParam_dice_field_gather>(_results);
		}
		static public NetAction GatherStored_gather_result(GatherStoredAction.RequestParam_gather_result _req)
		{
			return new GatherStoredAction(GatherStoredAction.ActionName.gather_result,_req);
		}

		static public GatherStoredAction.ResponseParam_gather_result GatherStored_gather_resultResponse(ActionResult _results)
		{
			return GetResponse<GatherStoredAction.ResponseParam_gather_result>(_results);
		}
		/// <summary>
		/// exit_gather follows the same pattern as the other gather calls.
		/// </summary>
		static public NetAction GatherStored_exit_gather(GatherStoredAction.RequestParam_exit_gather _req)
		{
			return new GatherStoredAction(GatherStoredAction.ActionName.exit_gather,_req);
		}

		static public GatherStoredAction.ResponseParam_exit_gather GatherStored_exit_gatherResponse(ActionResult _results)
		{
			return GetResponse<GatherStoredAction.ResponseParam_exit_gather>(_results);
		}
		static public NetAction GatherStored_dice_monsters_den_gather(GatherStoredAction.RequestParam_dice_monsters_den_gather _req)
		{
			return new GatherStoredAction(GatherStoredAction.ActionName.dice_monsters_den_gather,_req);
		}

		static public GatherStoredAction.ResponseParam_dice_monsters_den_gather GatherStored_dice_monsters_den_gatherResponse(ActionResult _results)
		{
			return GetResponse<GatherStoredAction.ResponseParam_dice_monsters_den_gather>(_results);
		}
		/// <summary>
		/// before_composition_validation, complete, turn_roulette, give_up and rescue share
		/// CompositionStoredAction and set no flags.
		/// </summary>
		static public NetAction CompositionStored_before_composition_validation(CompositionStoredAction.RequestParam_before_composition_validation _req)
		{
			return new CompositionStoredAction(CompositionStoredAction.ActionName.before_composition_validation,_req);
		}

		static public CompositionStoredAction.ResponseParam_before_composition_validation CompositionStored_before_composition_validationResponse(ActionResult _results)
		{
			return GetResponse<CompositionStoredAction.ResponseParam_before_composition_validation>(_results);
		}
		static public NetAction CompositionStored_complete(CompositionStoredAction.RequestParam_complete _req)
		{
			return new CompositionStoredAction(CompositionStoredAction.ActionName.complete,_req);
		}

		static public CompositionStoredAction.ResponseParam_complete CompositionStored_completeResponse(ActionResult _results)
		{
			return GetResponse<CompositionStoredAction.ResponseParam_complete>(_results);
		}
		static public NetAction CompositionStored_turn_roulette(CompositionStoredAction.RequestParam_turn_roulette _req)
		{
			return new CompositionStoredAction(CompositionStoredAction.ActionName.turn_roulette,_req);
		}

		static public CompositionStoredAction.ResponseParam_turn_roulette CompositionStored_turn_rouletteResponse(ActionResult _results)
		{
			return GetResponse<CompositionStoredAction.ResponseParam_turn_roulette>(_results);
		}
		static public NetAction CompositionStored_give_up(CompositionStoredAction.RequestParam_give_up _req)
		{
			return new CompositionStoredAction(CompositionStoredAction.ActionName.give_up,_req);
		}

		static public CompositionStoredAction.ResponseParam_give_up CompositionStored_give_upResponse(ActionResult _results)
		{
			return GetResponse<CompositionStoredAction.ResponseParam_give_up>(_results);
		}
		/// <summary>
		/// rescue is the last CompositionStoredAction call. Its reader returns a fresh failed
		/// object on a null result.
		/// </summary>
		static public NetAction CompositionStored_rescue(CompositionStoredAction.RequestParam_rescue _req)
		{
			return new CompositionStoredAction(CompositionStoredAction.ActionName.rescue,_req);
		}

		static public CompositionStoredAction.ResponseParam_rescue CompositionStored_rescueResponse(ActionResult _results)
		{
			return GetResponse<CompositionStoredAction.ResponseParam_rescue>(_results);
		}
		/// <summary>
		/// The eight ProductionStoredAction builders, from composit through puzzle_retry, set no
		/// flags.
		/// </summary>
		static public NetAction ProductionStored_composit(ProductionStoredAction.RequestParam_composit _req)
		{
			return new ProductionStoredAction(ProductionStoredAction.ActionName.composit,_req);
		}

		static public ProductionStoredAction.ResponseParam_composit ProductionStored_compositResponse(ActionResult _results)
		{
			return GetResponse<ProductionStoredAction.ResponseParam_composit>(_results);
		}
		/// <summary>
		/// composit_fail and composit_roulette are separate ActionName values from composit, each
		/// with its own types.
		/// </summary>
		static public NetAction ProductionStored_composit_fail(ProductionStoredAction.RequestParam_composit_fail _req)
		{
			return new ProductionStoredAction(ProductionStoredAction.ActionName.composit_fail,_req);
		}

		static public ProductionStoredAction.ResponseParam_composit_fail ProductionStored_composit_failResponse(ActionResult _results)
		{
			return GetResponse<ProductionStoredAction.ResponseParam_composit_fail>(_results);
		}
		static public NetAction ProductionStored_composit_roulette(ProductionStoredAction.RequestParam_composit_roulette _req)
		{
			return new ProductionStoredAction(ProductionStoredAction.ActionName.composit_roulette,_req);
		}

		static public ProductionStoredAction.ResponseParam_composit_roulette ProductionStored_composit_rouletteResponse(ActionResult _results)
		{
			return GetResponse<ProductionStoredAction.ResponseParam_composit_roulette>(_results);
		}
		static public NetAction ProductionStored_product(ProductionStoredAction.RequestParam_product _req)
		{
			return new ProductionStoredAction(ProductionStoredAction.ActionName.product,_req);
		}

		static public ProductionStoredAction.ResponseParam_product ProductionStored_productResponse(ActionResult _results)
		{
			return GetResponse<ProductionStoredAction.ResponseParam_product>(_results);
		}
		/// <summary>
		/// product_fail and product_roulette pair with product the same way that composit_fail and
		/// composit_roulette pair with composit.
		/// </summary>
		static public NetAction ProductionStored_product_fail(ProductionStoredAction.RequestParam_product_fail _req)
		{
			return new ProductionStoredAction(ProductionStoredAction.ActionName.product_fail,_req);
		}

		static public ProductionStoredAction.ResponseParam_product_fail ProductionStored_product_failResponse(ActionResult _results)
		{
			return GetResponse<ProductionStoredAction.ResponseParam_product_fail>(_results);
		}
		static public NetAction ProductionStored_product_roulette(ProductionStoredAction.RequestParam_product_roulette _req)
		{
			return new ProductionStoredAction(ProductionStoredAction.ActionName.product_roulette,_req);
		}

		static public ProductionStoredAction.ResponseParam_product_roulette ProductionStored_product_rouletteResponse(ActionResult _results)
		{
			return GetResponse<ProductionStoredAction.ResponseParam_product_roulette>(_results);
		}
		static public NetAction ProductionStored_recipe_list(ProductionStoredAction.RequestParam_recipe_list _req)
		{
			return new ProductionStoredAction(ProductionStoredAction.ActionName.recipe_list,_req);
		}

		static public ProductionStoredAction.ResponseParam_recipe_list ProductionStored_recipe_listResponse(ActionResult _results)
		{
			return GetResponse<ProductionStoredAction.ResponseParam_recipe_list>(_results);
		}
		/// <summary>
		/// puzzle_retry is the last ProductionStoredAction call.
		/// </summary>
		static public NetAction ProductionStored_puzzle_retry(ProductionStoredAction.RequestParam_puzzle_retry _req)
		{
			return new ProductionStoredAction(ProductionStoredAction.ActionName.puzzle_retry,_req);
		}

		static public ProductionStoredAction.ResponseParam_puzzle_retry ProductionStored_puzzle_retryResponse(ActionResult _results)
		{
			return GetResponse<ProductionStoredAction.ResponseParam_puzzle_retry>(_results);
		}
		/// <summary>
		/// cancel_purchase_reservation, finish_purchase and reserve_purchase set both flags.
		/// use_character_remake_ticket and reset_active_runes_with_fairy_coin set only
		/// noAssetCheck, and add_extra_frame sets neither.
		/// </summary>
		static public NetAction ChargeItemStored_cancel_purchase_reservation(ChargeItemStoredAction.RequestParam_cancel_purchase_reservation _req)
		{
			return new ChargeItemStoredAction(ChargeItemStoredAction.ActionName.cancel_purchase_reservation,_req){noSync = true,noAssetCheck = true};
		}

		static public ChargeItemStoredAction.ResponseParam_cancel_purchase_reservation ChargeItemStored_cancel_purchase_reservationResponse(ActionResult _results)
		{
			return GetResponse<ChargeItemStoredAction.ResponseParam_cancel_purchase_reservation>(_results);
		}
		static public NetAction ChargeItemStored_finish_purchase(ChargeItemStoredAction.RequestParam_finish_purchase _req)
		{
			return new ChargeItemStoredAction(ChargeItemStoredAction.ActionName.finish_purchase,_req){noSync = true,noAssetCheck = true};
		}

		static public ChargeItemStoredAction.ResponseParam_finish_purchase ChargeItemStored_finish_purchaseResponse(ActionResult _results)
		{
			return GetResponse<ChargeItemStoredAction.ResponseParam_finish_purchase>(_results);
		}
		static public NetAction ChargeItemStored_reserve_purchase(ChargeItemStoredAction.RequestParam_reserve_purchase _req)
		{
			return new ChargeItemStoredAction(ChargeItemStoredAction.ActionName.reserve_purchase,_req){noSync = true,noAssetCheck = true};
		}

		static public ChargeItemStoredAction.ResponseParam_reserve_purchase ChargeItemStored_reserve_purchaseResponse(ActionResult _results)
		{
			return GetResponse<ChargeItemStoredAction.ResponseParam_reserve_purchase>(_results);
		}
		/// <summary>
		/// Sets noAssetCheck alone, unlike the three purchase builders above it.
		/// </summary>
		static public NetAction ChargeItemStored_use_character_remake_ticket(ChargeItemStoredAction.RequestParam_use_character_remake_ticket _req)
		{
			return new ChargeItemStoredAction(ChargeItemStoredAction.ActionName.use_character_remake_ticket,_req){noAssetCheck = true};
		}

		static public ChargeItemStoredAction.ResponseParam_use_character_remake_ticket ChargeItemStored_use_character_remake_ticketResponse(ActionResult _results)
		{
			return GetResponse<ChargeItemStoredAction.ResponseParam_use_character_remake_ticket>(_results);
		}
		/// <summary>
		/// ChargeItemExtraStoredAction's master_diffs sets both flags, unlike the AssetManagement
		/// and MasterDiffs versions, which set none.
		/// </summary>
		static public NetAction ChargeItemExtraStored_master_diffs(ChargeItemExtraStoredAction.RequestParam_master_diffs _req)
		{
			return new ChargeItemExtraStoredAction(ChargeItemExtraStoredAction.ActionName.master_diffs,_req){noSync = true,noAssetCheck = true};
		}

		static public ChargeItemExtraStoredAction.ResponseParam_master_diffs ChargeItemExtraStored_master_diffsResponse(ActionResult _results)
		{
			return GetResponse<ChargeItemExtraStoredAction.ResponseParam_master_diffs>(_results);
		}
		/// <summary>
		/// Sets only noAssetCheck, like use_character_remake_ticket.
		/// </summary>
		static public NetAction ChargeItemStored_reset_active_runes_with_fairy_coin(ChargeItemStoredAction.RequestParam_reset_active_runes_with_fairy_coin _req)
		{
			return new ChargeItemStoredAction(ChargeItemStoredAction.ActionName.reset_active_runes_with_fairy_coin,_req){noAssetCheck = true};
		}

		static public ChargeItemStoredAction.ResponseParam_reset_active_runes_with_fairy_coin ChargeItemStored_reset_active_runes_with_fairy_coinResponse(ActionResult _results)
		{
			return GetResponse<ChargeItemStoredAction.ResponseParam_reset_active_runes_with_fairy_coin>(_results);
		}
		/// <summary>
		/// The one ChargeItemStoredAction builder here that sets neither flag.
		/// </summary>
		static public NetAction ChargeItemStored_add_extra_frame(ChargeItemStoredAction.RequestParam_add_extra_frame _req)
		{
			return new ChargeItemStoredAction(ChargeItemStoredAction.ActionName.add_extra_frame,_req);
		}

		static public ChargeItemStoredAction.ResponseParam_add_extra_frame ChargeItemStored_add_extra_frameResponse(ActionResult _results)
		{
			return GetResponse<ChargeItemStoredAction.ResponseParam_add_extra_frame>(_results);
		}
		/// <summary>
		/// use_code is the single PresentCodeStoredAction call.
		/// </summary>
		static public NetAction PresentCodeStored_use_code(PresentCodeStoredAction.RequestParam_use_code _req)
		{
			return new PresentCodeStoredAction(PresentCodeStoredAction.ActionName.use_code,_req);
		}

		static public PresentCodeStoredAction.ResponseParam_use_code PresentCodeStored_use_codeResponse(ActionResult _results)
		{
			return GetResponse<PresentCodeStoredAction.ResponseParam_use_code>(_results);
		}
		/// <summary>
		/// lottery, bet and race_result share TurtleRaceStoredAction and set no flags.
		/// </summary>
		static public NetAction TurtleRaceStored_lottery(TurtleRaceStoredAction.RequestParam_lottery _req)
		{
			return new TurtleRaceStoredAction(TurtleRaceStoredAction.ActionName.lottery,_req);
		}

		static public TurtleRaceStoredAction.ResponseParam_lottery TurtleRaceStored_lotteryResponse(ActionResult _results)
		{
			return GetResponse<TurtleRaceStoredAction.ResponseParam_lottery>(_results);
		}
		static public NetAction TurtleRaceStored_bet(TurtleRaceStoredAction.RequestParam_bet _req)
		{
			return new TurtleRaceStoredAction(TurtleRaceStoredAction.ActionName.bet,_req);
		}

		static public TurtleRaceStoredAction.ResponseParam_bet TurtleRaceStored_betResponse(ActionResult _results)
		{
			return GetResponse<TurtleRaceStoredAction.ResponseParam_bet>(_results);
		}
		static public NetAction TurtleRaceStored_race_result(TurtleRaceStoredAction.RequestParam_race_result _req)
		{
			return new TurtleRaceStoredAction(TurtleRaceStoredAction.ActionName.race_result,_req);
		}

		static public TurtleRaceStoredAction.ResponseParam_race_result TurtleRaceStored_race_resultResponse(ActionResult _results)
		{
			return GetResponse<TurtleRaceStoredAction.ResponseParam_race_result>(_results);
		}
		/// <summary>
		/// recover_by_fairy_coin and refer_to_current_stamina share StaminaStoredAction.
		/// </summary>
		static public NetAction StaminaStored_recover_by_fairy_coin(StaminaStoredAction.RequestParam_recover_by_fairy_coin _req)
		{
			return new StaminaStoredAction(StaminaStoredAction.ActionName.recover_by_fairy_coin,_req);
		}

		static public StaminaStoredAction.ResponseParam_recover_by_fairy_coin StaminaStored_recover_by_fairy_coinResponse(ActionResult _results)
		{
			return GetResponse<StaminaStoredAction.ResponseParam_recover_by_fairy_coin>(_results);
		}
		static public NetAction StaminaStored_refer_to_current_stamina(StaminaStoredAction.RequestParam_refer_to_current_stamina _req)
		{
			return new StaminaStoredAction(StaminaStoredAction.ActionName.refer_to_current_stamina,_req);
		}

		static public StaminaStoredAction.ResponseParam_refer_to_current_stamina StaminaStored_refer_to_current_staminaResponse(ActionResult _results)
		{
			return GetResponse<StaminaStoredAction.ResponseParam_refer_to_current_stamina>(_results);
		}
		/// <summary>
		/// revival, break_up and action_command share PrincessStoredAction and set no flags.
		/// </summary>
		static public NetAction PrincessStored_revival(PrincessStoredAction.RequestParam_revival _req)
		{
			return new PrincessStoredAction(PrincessStoredAction.ActionName.revival,_req);
		}

		static public PrincessStoredAction.ResponseParam_revival PrincessStored_revivalResponse(ActionResult _results)
		{
			return GetResponse<PrincessStoredAction.ResponseParam_revival>(_results);
		}
		static public NetAction PrincessStored_break_up(PrincessStoredAction.RequestParam_break_up _req)
		{
			return new PrincessStoredAction(PrincessStoredAction.ActionName.break_up,_req);
		}

		static public PrincessStoredAction.ResponseParam_break_up PrincessStored_break_upResponse(ActionResult _results)
		{
			return GetResponse<PrincessStoredAction.ResponseParam_break_up>(_results);
		}
		/// <summary>
		/// The builder and reader are named PrincessStored_action, while the ActionName, request
		/// and response types use action_command.
		/// </summary>
		static public NetAction PrincessStored_action(PrincessStoredAction.RequestParam_action_command _req)
		{
			return new PrincessStoredAction(PrincessStoredAction.ActionName.action_command,_req);
		}

		static public PrincessStoredAction.ResponseParam_action_command PrincessStored_actionResponse(ActionResult _results)
		{
			return GetResponse<PrincessStoredAction.ResponseParam_action_command>(_results);
		}
		/// <summary>
		/// rank and boost_target below take no request and pass null to RankingStoredAction.
		/// </summary>
		static public NetAction RankingStored_rank()
		{
			return new RankingStoredAction(RankingStoredAction.ActionName.rank,null);
		}

		static public RankingStoredAction.ResponseParam_rank RankingStored_rankResponse(ActionResult _results)
		{
			return GetResponse<RankingStoredAction.ResponseParam_rank>(_results);
		}
		static public NetAction RankingStored_boost_target()
		{
			return new RankingStoredAction(RankingStoredAction.ActionName.boost_target,null);
		}

		static public RankingStoredAction.ResponseParam_boost_target RankingStored_boost_targetResponse(ActionResult _results)
		{
			return GetResponse<RankingStoredAction.ResponseParam_boost_target>(_results);
		}
		/// <summary>
		/// get_achievement_reward is the single AchievementStoredAction call.
		/// </summary>
		static public NetAction AchievementStored_get_achievement_reward(AchievementStoredAction.RequestParam_get_achievement_reward _req)
		{
			return new AchievementStoredAction(AchievementStoredAction.ActionName.get_achievement_reward,_req);
		}

		static public AchievementStoredAction.ResponseParam_get_achievement_reward AchievementStored_get_achievement_rewardResponse(ActionResult _results)
		{
			return GetResponse<AchievementStoredAction.ResponseParam_get_achievement_reward>(_results);
		}
		/// <summary>
		/// issue is the single UniqueCodeStoredAction call, built from the caller's request with no
		/// flags.
		/// </summary>
		static public NetAction UniqueCodeStored_issue(UniqueCodeStoredAction.RequestParam_issue _req)
		{
			return new UniqueCodeStoredAction(UniqueCodeStoredAction.ActionName.issue,_req);
		}

		/// <summary>
		/// Like every reader here, it returns a fresh ResponseParam_issue when the result is null
		/// or holds another type, so it never returns null.
		/// </summary>
		static public UniqueCodeStoredAction.ResponseParam_issue UniqueCodeStored_issueResponse(ActionResult _results)
		{
			return GetResponse<UniqueCodeStoredAction.ResponseParam_issue>(_results);
		}
	}
}
