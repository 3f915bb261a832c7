/// <summary>
/// Pairs each ErrorCode value with display data: a list of message pieces, a system text ID and a
/// flag for whether the numeric code is shown. ErrorCodeList is written in enum order starting at
/// default_erorr = 0, so a row's index equals its code's int value. GetErrorInfo finds a row by
/// scanning for a matching error_cd. GetErrorCodeText skips the scan and reads ErrorCodeList[cd] by
/// position, so it depends on that ordering. System text IDs come from the private ErrorCdSysTxtID
/// enum, whose members reuse ErrorCode names but carry unrelated numbers; rows that name none keep
/// 0.
/// </summary>
public class NetErrorCode
{
	/// <summary>
	/// Members count upward from is_ok = -1, so default_erorr is 0 and each later member is one
	/// more than the one above it; for example player_login_failure is 3 and STAMINA_POINT_MAX is
	/// 188. ErrorCodeList must list its rows in this same order because GetErrorCodeText indexes it
	/// by this value. Adding a member anywhere but the end means inserting its row at the same
	/// position in the table.
	/// </summary>
	public enum ErrorCode
	{
		/// <summary>
		/// Has no row in ErrorCodeList, so GetErrorInfo returns null for it. GetErrorCodeText turns
		/// it away at its cd &lt; 0 check and returns an empty string.
		/// </summary>
		is_ok = -1,
		/// <summary>
		/// Value 0 and the first row of the table. Its row is one of only two built with false for
		/// no_show_error_cd, so GetErrorCodeText(default_erorr) yields a newline followed by [E:0].
		/// </summary>
		default_erorr,
		double_post_error,
		player_not_found,
		/// <summary>
		/// Value 3 and the other row that shows its number. GetErrorCodeText gives a newline then
		/// [E:3], and the row also carries system text ID 10.
		/// </summary>
		player_login_failure,
		gold_shortage,
		invalid_args,
		stamina_shortage,
		/// <summary>
		/// fairy_coin_shortage (7) and fairy_coin_shortage2 (8) are separate codes with separate
		/// system text IDs, 32 and 33. The second's row passes true for no_show_error_cd
		/// explicitly, which matches the default, so neither one shows its number.
		/// </summary>
		fairy_coin_shortage,
		fairy_coin_shortage2,
		not_retriggered,
		not_unlocked,
		avatar_not_update,
		avatar_parameters_required,
		avatar_gender_parts_mismatch,
		avatar_age_invalid_value,
		avatar_god_dice_level_out_of_range,
		town_invalid_town_cd,
		rewards_not_exists,
		fellow_target_missing,
		/// <summary>
		/// Value 19. Its row, like the row for fellow_incoming_limit_over (20), holds two message
		/// pieces rather than one, so code that reads error_str cannot assume a single element.
		/// </summary>
		fellow_limit_over,
		fellow_incoming_limit_over,
		fellow_level_out_of_range,
		fellow_not_found,
		fellow_has_not_received_rewards,
		/// <summary>
		/// Its message text is the same as player_not_found's. Only this code has a system text ID
		/// (110); the player_not_found row keeps 0.
		/// </summary>
		bar_player_not_found,
		bar_logined_at_error,
		bar_helped_nothing,
		bar_reward_nothing,
		bar_message_empty,
		bar_message_included_prohibition_strings,
		bar_introduce_interval_limit,
		bar_not_found_current_job,
		town_inn_gold_is_not_enough,
		treasure_not_found,
		gift_not_exists,
		gift_already_opened,
		battle_job_master_not_found,
		battle_job_invalid_job,
		battle_job_has_not_job_stone,
		/// <summary>
		/// Six of the seven rune_ codes have system text IDs, 190 to 195; rune_invalid_index has
		/// none.
		/// </summary>
		rune_invalid_arguments,
		rune_not_found,
		rune_not_learned,
		rune_has_learned,
		rune_not_equiped,
		rune_invalid_index,
		rune_not_enough_skilltip,
		item_use_item_cd_blank,
		item_use_master_not_found,
		item_not_enouch,
		item_not_have,
		item_equipped,
		item_store_equipped,
		item_no_target_fellow,
		item_delete_equipped,
		item_delete_invalid_num,
		item_delete_no_item,
		item_invalid_num,
		item_no_exists,
		item_too_many,
		item_no_item_in_master,
		item_unremovable,
		item_invalid_master,
		item_not_satisfy_conditions,
		item_not_found_conditions,
		/// <summary>
		/// All seven equip_ codes have system text IDs, running 230 to 236 in the same order.
		/// </summary>
		equip_invalid_argument,
		equip_not_found,
		equip_not_has_in_pouch,
		equip_invalid_gender,
		equip_invalid_job,
		equip_cant_same_time,
		equip_invalid_part,
		quest_invalid,
		quest_not_open,
		quest_inconsistent,
		quest_not_completed,
		quest_too_many,
		/// <summary>
		/// Six of the ten shop_ codes have system text IDs, 270 to 275. The codes for an unknown
		/// item in the menu or master, an invalid number and an unknown type keep 0.
		/// </summary>
		shop_no_item_in_menu,
		shop_not_enough_money,
		shop_too_many_items,
		shop_no_item_in_master,
		shop_sell_no_item,
		shop_sell_equipped,
		shop_sell_unsellable,
		shop_item_invalid_num,
		shop_item_not_enough,
		shop_unknown_type,
		/// <summary>
		/// None of the seven charge_ codes has a system text ID, so each of their rows keeps 0.
		/// </summary>
		charge_kids_purchase,
		charge_limit,
		charge_invalid_param,
		charge_already_purchased,
		charge_already_canceled,
		charge_item_shortage,
		charge_already_remakable,
		gather_stamina_shortage,
		gather_invalid_param,
		gather_invalid_data,
		gather_already_encounted,
		gather_already_exited,
		production_invalid_recipe,
		production_invalid_equipment,
		production_no_recipe,
		production_no_materials,
		production_ignore_materials,
		production_level_required,
		production_equipping_item,
		production_cant_merge,
		production_cant_composit,
		production_max_equipment,
		friend_target_required,
		friend_message_required,
		friend_time_required,
		friend_present_type_required,
		friend_present_type_invalid,
		friend_present_required,
		friend_present_has_not,
		friend_present_cant_send,
		friend_present_remains,
		friend_present_nothing,
		friend_not_friend,
		friend_max_player,
		friend_max_target,
		invitation_code_required,
		invitation_code_not_found,
		/// <summary>
		/// Of the ten faily_roulette_ codes, only fortune_cookie_amount_shortage has a system text
		/// ID (390).
		/// </summary>
		faily_roulette_coin_pattern_nil,
		faily_roulette_action_nil,
		faily_roulette_enemy_cd_nil,
		faily_roulette_enemy_level_nil,
		faily_roulette_touch_count_nil,
		faily_roulette_action_invalid,
		faily_roulette_enemy_invalid,
		faily_roulette_fortune_cookie_amount_nil,
		faily_roulette_fortune_cookie_amount_invalid,
		faily_roulette_fortune_cookie_amount_shortage,
		/// <summary>
		/// Of the fourteen dungeon_ codes, only dungeon_retry_wait has a system text ID (410).
		/// </summary>
		dungeon_invalid_arguments,
		dungeon_rank_invalid_arguments,
		dungeon_retry_wait,
		dungeon_not_getted_perfect_bonus,
		dungeon_not_cleared_perfect_bonus,
		dungeon_rank_closed_condition,
		dungeon_status_data_invalid,
		dungeon_progress_data_invalid,
		dungeon_choose_route_cleared,
		dungeon_in_floor,
		dungeon_exited,
		dungeon_data_invalid,
		dungeon_boss_not_last_floor,
		dungeon_last_floor_not_boss,
		/// <summary>
		/// None of the five den_ codes has a system text ID.
		/// </summary>
		den_invalid_arguments,
		den_already_encounted,
		den_progress_data_invalid,
		den_boss_not_last_floor,
		den_last_floor_not_boss,
		vehicle_item_cd_empty,
		vehicle_not_has_item,
		vehicle_not_ride_on,
		vehicle_not_match,
		level_up_reputation_with_no_town,
		present_code_not_found,
		present_code_already_used,
		kingdom_lotset_reputation_shortage,
		kingdom_lotset_unknown_method,
		kingdom_lotset_invalid_param,
		kingdom_lotset_item_shortage,
		kingdom_lotset_too_many_items,
		/// <summary>
		/// Five of the twelve turtle_race_ codes have system text IDs, 530 to 534. The codes in
		/// between, which concern race data and lottery lookups, keep 0.
		/// </summary>
		turtle_race_not_has_membership,
		turtle_race_invalid_race_cd,
		turtle_race_invalid_race,
		turtle_race_not_found,
		turtle_race_not_lottery,
		turtle_race_result_table_not_found,
		turtle_race_result_not_found,
		turtle_race_already_betted,
		turtle_race_cannot_receive_reward,
		turtle_race_not_received_reward,
		turtle_race_bet_not_found,
		turtle_race_bet_limit_over,
		stamina_invalid_recover_type,
		stamina_invalid_faily_coin_num,
		stamina_unmatch_fairy_coin,
		/// <summary>
		/// card_status_not_found and the four max HP/MP codes after it have no system text ID.
		/// </summary>
		card_status_not_found,
		player_max_hp_error,
		player_max_mp_error,
		party_max_hp_error,
		party_max_mp_error,
		/// <summary>
		/// Placed after the stamina and max HP/MP codes instead of beside the other gift codes, so
		/// its value is 184. Its system text ID, 152, still sits in the gift block of
		/// ErrorCdSysTxtID.
		/// </summary>
		gift_expand_day,
		/// <summary>
		/// Value 185. Like gift_expand_day, its ID (381) joins its feature's block in
		/// ErrorCdSysTxtID, after the invitation code IDs.
		/// </summary>
		friend_cant_request,
		/// <summary>
		/// Value 186, with no system text ID.
		/// </summary>
		gift_num_overrun,
		storybonus_no_item,
		/// <summary>
		/// Last member, value 188, so the table's final index is 188 and ErrorCodeList.Length is
		/// 189. GetErrorCodeText(STAMINA_POINT_MAX) passes the bounds check and returns empty
		/// because the row keeps the default no_show_error_cd of true.
		/// </summary>
		STAMINA_POINT_MAX,
	};

	/// <summary>
	/// Stored on each ErrorCodeInfo as response_type. Every row in ErrorCodeList leaves it at the
	/// constructor default None, and nothing in this class reads it.
	/// </summary>
	public enum ErrorResponseType
	{
		/// <summary>
		/// Each member has an explicit value, so reordering the members would not change their
		/// numbers.
		/// </summary>
		None = 0,
		Retry = 1,
		ReturnTitle = 2,
	};

	/// <summary>
	/// Has no access modifier, so it is private to NetErrorCode. Its values leave the class only as
	/// the int in show_system_text_id, cast at each table row. Member names repeat ErrorCode names,
	/// but the numbers are unrelated, so (int)ErrorCdSysTxtID.x and (int)ErrorCode.x are not
	/// interchangeable.
	/// </summary>
	enum ErrorCdSysTxtID
	{
		/// <summary>
		/// Equals the constructor's default for _show_system_text_id, so a row that names no ID
		/// holds the same 0 as this member. No row names Default; default_erorr passes a literal 0.
		/// </summary>
		Default = 0,
		player_login_failure = 10,
		/// <summary>
		/// IDs are grouped by feature in blocks that start at multiples of ten, mostly twenty
		/// apart: 30 to 34, then 50, 70, 90, 110, and so on. Within a block they count up by one.
		/// </summary>
		gold_shortage = 30,
		stamina_shortage = 31,
		fairy_coin_shortage = 32,
		fairy_coin_shortage2 = 33,
		not_unlocked = 34,
		avatar_not_update = 50,
		rewards_not_exists = 70,
		fellow_level_out_of_range = 90,
		fellow_not_found = 91,
		fellow_has_not_received_rewards = 92,
		bar_player_not_found = 110,
		bar_helped_nothing = 111,
		bar_reward_nothing = 112,
		bar_message_empty = 113,
		bar_message_included_prohibition_strings = 114,
		bar_introduce_interval_limit = 115,
		bar_not_found_current_job = 116,
		town_inn_gold_is_not_enough = 130,
		gift_not_exists = 150,
		gift_already_opened = 151,
		/// <summary>
		/// Joins the gift block after 151, even though the ErrorCode member of the same name comes
		/// near the end of ErrorCode. The row at index 184 maps that code here, to 152.
		/// </summary>
		gift_expand_day = 152,
		battle_job_master_not_found = 170,
		battle_job_has_not_job_stone = 171,
		rune_invalid_arguments = 190,
		rune_not_found = 191,
		rune_not_learned = 192,
		rune_has_learned = 193,
		rune_not_equiped = 194,
		rune_not_enough_skilltip = 195,
		item_not_enouch = 210,
		item_not_have = 211,
		item_equipped = 212,
		item_store_equipped = 213,
		item_no_target_fellow = 214,
		item_delete_equipped = 215,
		item_delete_no_item = 216,
		item_unremovable = 217,
		item_not_satisfy_conditions = 218,
		item_too_many = 219,
		equip_invalid_argument = 230,
		equip_not_found = 231,
		equip_not_has_in_pouch = 232,
		equip_invalid_gender = 233,
		equip_invalid_job = 234,
		equip_cant_same_time = 235,
		equip_invalid_part = 236,
		quest_not_open = 250,
		quest_not_completed = 251,
		quest_too_many = 252,
		shop_not_enough_money = 270,
		shop_too_many_items = 271,
		shop_sell_no_item = 272,
		shop_sell_equipped = 273,
		shop_sell_unsellable = 274,
		shop_item_not_enough = 275,
		/// <summary>
		/// An ID separate from stamina_shortage (31), although the two rows carry identical message
		/// text.
		/// </summary>
		gather_stamina_shortage = 330,
		production_no_recipe = 350,
		production_no_materials = 351,
		production_ignore_materials = 352,
		production_level_required = 353,
		production_equipping_item = 354,
		production_cant_merge = 355,
		production_cant_composit = 356,
		production_max_equipment = 357,
		friend_target_required = 370,
		friend_present_required = 371,
		friend_present_has_not = 372,
		friend_present_cant_send = 373,
		friend_present_remains = 374,
		friend_present_nothing = 375,
		friend_not_friend = 376,
		friend_max_player = 377,
		friend_max_target = 378,
		invitation_code_required = 379,
		invitation_code_not_found = 380,
		/// <summary>
		/// Placed after the invitation code IDs at 381, while its ErrorCode member has value 185.
		/// </summary>
		friend_cant_request = 381,
		faily_roulette_fortune_cookie_amount_shortage = 390,
		dungeon_retry_wait = 410,
		vehicle_item_cd_empty = 450,
		vehicle_not_has_item = 451,
		vehicle_not_ride_on = 452,
		present_code_not_found = 490,
		present_code_already_used = 491,
		kingdom_lotset_reputation_shortage = 510,
		kingdom_lotset_too_many_items = 511,
		turtle_race_not_has_membership = 530,
		turtle_race_already_betted = 531,
		turtle_race_cannot_receive_reward = 532,
		turtle_race_not_received_reward = 533,
		turtle_race_bet_limit_over = 534,
		/// <summary>
		/// Starts a block only ten after 530, because the turtle race block uses just 530 to 534.
		/// </summary>
		storybonus_no_item = 540,
	};

	/// <summary>
	/// One row of ErrorCodeList. Each instance is built once by the static initializer.
	/// GetErrorInfo returns that stored object, not a copy, so a change to its public fields is
	/// seen by every later lookup.
	/// </summary>
	public class ErrorCodeInfo
	{
		/// <summary>
		/// Must equal the ErrorCode whose int value is this row's index in ErrorCodeList.
		/// GetErrorInfo matches on this field, while GetErrorCodeText ignores it and trusts the
		/// position.
		/// </summary>
		public ErrorCode error_cd;
		/// <summary>
		/// Message pieces for display. Most rows hold one string; fellow_limit_over and
		/// fellow_incoming_limit_over hold two, and STAMINA_POINT_MAX holds null.
		/// </summary>
		public string[] error_str;
		/// <summary>
		/// An ErrorCdSysTxtID value cast to int, or 0 when the row names none; 0 is also
		/// ErrorCdSysTxtID.Default.
		/// </summary>
		public int show_system_text_id;
		/// <summary>
		/// When true, GetErrorCodeText returns an empty string instead of the [E:n] suffix. Only
		/// the default_erorr and player_login_failure rows set it to false.
		/// </summary>
		public bool no_show_error_cd = true;
		/// <summary>
		/// Left at None for every row, because no row passes a fifth argument.
		/// </summary>
		public ErrorResponseType response_type;

		/// <summary>
		/// Only the code and the message are required. The last three parameters default to 0, true
		/// and None, which is why most rows are written as two-argument calls.
		/// </summary>
		public ErrorCodeInfo(ErrorCode _error_cd, string[] _error_str, int _show_system_text_id = 0, bool _no_show_error_cd = true, ErrorResponseType _type = ErrorResponseType.None)
		{
			error_cd = _error_cd;
			error_str = _error_str;
			show_system_text_id = _show_system_text_id;
			response_type = _type;
			// Runs after the field initializer, so the argument replaces that initial true and
			// alone decides the final value.
			no_show_error_cd = _no_show_error_cd;
		}
	};

	/// <summary>
	/// Position matters: the row at index i must describe the ErrorCode whose value is i, from
	/// default_erorr at 0 to STAMINA_POINT_MAX at 188, giving 189 rows. The field is public, static
	/// and not readonly, so it can be reassigned from outside; GetErrorCodeText checks it for null
	/// before use.
	/// </summary>
	public static NetErrorCode.ErrorCodeInfo[] ErrorCodeList = new NetErrorCode.ErrorCodeInfo[]
	{
		new ErrorCodeInfo(ErrorCode.default_erorr					, new string[]{"エラーが発生しました"}                                         , 0, false),
		new ErrorCodeInfo(ErrorCode.double_post_error				, new string[]{"二重投稿です。"}),
		new ErrorCodeInfo(ErrorCode.player_not_found				, new string[]{"プレイヤーが見つかりませんでした"}),
		new ErrorCodeInfo(ErrorCode.player_login_failure			, new string[]{"ログインに失敗しました"}                                       , (int)ErrorCdSysTxtID.player_login_failure, false),
		new ErrorCodeInfo(ErrorCode.gold_shortage					, new string[]{"所持金が足りません"}                                          , (int)ErrorCdSysTxtID.gold_shortage),
		new ErrorCodeInfo(ErrorCode.invalid_args					, new string[]{"引数の形式が不正です"}),
		new ErrorCodeInfo(ErrorCode.stamina_shortage				, new string[]{"スタミナが不足しています"}                                     , (int)ErrorCdSysTxtID.stamina_shortage),
		new ErrorCodeInfo(ErrorCode.fairy_coin_shortage				, new string[]{"妖精のコインが足りません"}                                    , (int)ErrorCdSysTxtID.fairy_coin_shortage),
		new ErrorCodeInfo(ErrorCode.fairy_coin_shortage2			, new string[]{"妖精のコインが不足しています"}                                , (int)ErrorCdSysTxtID.fairy_coin_shortage2, true),
		new ErrorCodeInfo(ErrorCode.not_retriggered					, new string[]{"再装填時間に達していません"}),
		new ErrorCodeInfo(ErrorCode.not_unlocked					, new string[]{"開放条件を満たしていません"}                              	  , (int)ErrorCdSysTxtID.not_unlocked),
		new ErrorCodeInfo(ErrorCode.avatar_not_update				, new string[]{"アバター情報を更新することができません"}  	                  , (int)ErrorCdSysTxtID.avatar_not_update),
		new ErrorCodeInfo(ErrorCode.avatar_parameters_required		, new string[]{"必須パラメータエラー"}),
		new ErrorCodeInfo(ErrorCode.avatar_gender_parts_mismatch	, new string[]{"パーツ性別指定エラー"}),
		new ErrorCodeInfo(ErrorCode.avatar_age_invalid_value		, new string[]{"年齢が不正です"}),
		new ErrorCodeInfo(ErrorCode.avatar_god_dice_level_out_of_range, new string[]{"レベルが範囲外です"}),
		new ErrorCodeInfo(ErrorCode.town_invalid_town_cd			, new string[]{"不正な街コードです"}),
		new ErrorCodeInfo(ErrorCode.rewards_not_exists				, new string[]{"報酬はありません"}			                                  , (int)ErrorCdSysTxtID.rewards_not_exists),
		new ErrorCodeInfo(ErrorCode.fellow_target_missing			, new string[]{"NPCが指定されていません"}),
		new ErrorCodeInfo(ErrorCode.fellow_limit_over				, new string[]{"すでに" , "人以上の仲間がいます"}),
		new ErrorCodeInfo(ErrorCode.fellow_incoming_limit_over		, new string[]{"すでに" , "人の仲間として参加しています"}),
		new ErrorCodeInfo(ErrorCode.fellow_level_out_of_range		, new string[]{"レベルが離れすぎています"}					                  , (int)ErrorCdSysTxtID.fellow_level_out_of_range),
		new ErrorCodeInfo(ErrorCode.fellow_not_found				, new string[]{"指定された仲間が見つかりませんでした"}		                  , (int)ErrorCdSysTxtID.fellow_not_found),
		new ErrorCodeInfo(ErrorCode.fellow_has_not_received_rewards	, new string[]{"受け取っていない報酬があります"}			                      , (int)ErrorCdSysTxtID.fellow_has_not_received_rewards),
		new ErrorCodeInfo(ErrorCode.bar_player_not_found			, new string[]{"プレイヤーが見つかりませんでした"}			                      , (int)ErrorCdSysTxtID.bar_player_not_found),
		new ErrorCodeInfo(ErrorCode.bar_logined_at_error			, new string[]{"最終ログインから48時間が経過しています"}),
		new ErrorCodeInfo(ErrorCode.bar_helped_nothing				, new string[]{"お助け回数が0回です"}						                  , (int)ErrorCdSysTxtID.bar_helped_nothing),
		new ErrorCodeInfo(ErrorCode.bar_reward_nothing				, new string[]{"報酬が0です"}								                  , (int)ErrorCdSysTxtID.bar_reward_nothing),
		new ErrorCodeInfo(ErrorCode.bar_message_empty				, new string[]{"ひとことが空です"}									          , (int)ErrorCdSysTxtID.bar_message_empty),
		new ErrorCodeInfo(ErrorCode.bar_message_included_prohibition_strings,new string[]{"禁則文字が含まれています"}                                , (int)ErrorCdSysTxtID.bar_message_included_prohibition_strings),
		new ErrorCodeInfo(ErrorCode.bar_introduce_interval_limit	, new string[]{"紹介してもらえるのは1日1回です"}							  , (int)ErrorCdSysTxtID.bar_introduce_interval_limit),
		new ErrorCodeInfo(ErrorCode.bar_not_found_current_job		, new string[]{"現在の職業が不明です"}						                  , (int)ErrorCdSysTxtID.bar_not_found_current_job),
		new ErrorCodeInfo(ErrorCode.town_inn_gold_is_not_enough		, new string[]{"所持金が足りません"}	                                      , (int)ErrorCdSysTxtID.town_inn_gold_is_not_enough),
		new ErrorCodeInfo(ErrorCode.treasure_not_found				, new string[]{"宝箱が存在しません"}),
		new ErrorCodeInfo(ErrorCode.gift_not_exists					, new string[]{"不正なギフトです"}							                  , (int)ErrorCdSysTxtID.gift_not_exists),
		new ErrorCodeInfo(ErrorCode.gift_already_opened				, new string[]{"受け取り済みです"}							                  , (int)ErrorCdSysTxtID.gift_already_opened),
		new ErrorCodeInfo(ErrorCode.battle_job_master_not_found		, new string[]{"ジョブマスターが見つかりませんでした"}		                  , (int)ErrorCdSysTxtID.battle_job_master_not_found),
		new ErrorCodeInfo(ErrorCode.battle_job_invalid_job			, new string[]{"不正なジョブコードです"}),
		new ErrorCodeInfo(ErrorCode.battle_job_has_not_job_stone	, new string[]{"ジョブチェンジにはジョブストーンが必要です"}				  , (int)ErrorCdSysTxtID.battle_job_has_not_job_stone),
		new ErrorCodeInfo(ErrorCode.rune_invalid_arguments			, new string[]{"ルーンの指定が不正です"}						              , (int)ErrorCdSysTxtID.rune_invalid_arguments),
		new ErrorCodeInfo(ErrorCode.rune_not_found					, new string[]{"ルーンが見つかりませんでした"}				                  , (int)ErrorCdSysTxtID.rune_not_found),
		new ErrorCodeInfo(ErrorCode.rune_not_learned				, new string[]{"ルーンを習得していません"}					                  , (int)ErrorCdSysTxtID.rune_not_learned),
		new ErrorCodeInfo(ErrorCode.rune_has_learned				, new string[]{"ルーンは習得済みです"}						                  , (int)ErrorCdSysTxtID.rune_has_learned),
		new ErrorCodeInfo(ErrorCode.rune_not_equiped				, new string[]{"ルーンを装備していません"}					                  , (int)ErrorCdSysTxtID.rune_not_equiped),
		new ErrorCodeInfo(ErrorCode.rune_invalid_index				, new string[]{"枠の指定が不正です"}),
		new ErrorCodeInfo(ErrorCode.rune_not_enough_skilltip		, new string[]{"スキルチップが足りません"}					                  , (int)ErrorCdSysTxtID.rune_not_enough_skilltip),
		new ErrorCodeInfo(ErrorCode.item_use_item_cd_blank			, new string[]{"アイテムが指定されていません"}),
		new ErrorCodeInfo(ErrorCode.item_use_master_not_found		, new string[]{"マスターが見つかりませんでした"}),
		new ErrorCodeInfo(ErrorCode.item_not_enouch					, new string[]{"アイテム数が不足しています"}					              , (int)ErrorCdSysTxtID.item_not_enouch),
		new ErrorCodeInfo(ErrorCode.item_not_have					, new string[]{"指定アイテムを所持していません"}				              , (int)ErrorCdSysTxtID.item_not_have),
		new ErrorCodeInfo(ErrorCode.item_equipped					, new string[]{"装備中のアイテムにこの操作はできません"}		              , (int)ErrorCdSysTxtID.item_equipped),
		new ErrorCodeInfo(ErrorCode.item_store_equipped				, new string[]{"装備中のアイテムはお預かりできません"}		                  , (int)ErrorCdSysTxtID.item_store_equipped),
		new ErrorCodeInfo(ErrorCode.item_no_target_fellow			, new string[]{"対象の仲間が存在しません"}					                  , (int)ErrorCdSysTxtID.item_no_target_fellow),
		new ErrorCodeInfo(ErrorCode.item_delete_equipped			, new string[]{"装備中のアイテムは削除できません"}			                  , (int)ErrorCdSysTxtID.item_delete_equipped),
		new ErrorCodeInfo(ErrorCode.item_delete_invalid_num			, new string[]{"アイテムの削除数が不正です"}),
		new ErrorCodeInfo(ErrorCode.item_delete_no_item				, new string[]{"指定アイテムを所持していません"}				              , (int)ErrorCdSysTxtID.item_delete_no_item),
		new ErrorCodeInfo(ErrorCode.item_invalid_num				, new string[]{"指定アイテム数が不正です"}),
		new ErrorCodeInfo(ErrorCode.item_no_exists					, new string[]{"ゲームデータに指定アイテムがありません"}),
		new ErrorCodeInfo(ErrorCode.item_too_many					, new string[]{"アイテム数の上限に達しています"}								, (int)ErrorCdSysTxtID.item_too_many),
		new ErrorCodeInfo(ErrorCode.item_no_item_in_master			, new string[]{"アイテムマスタに存在しません"}),
		new ErrorCodeInfo(ErrorCode.item_unremovable				, new string[]{"このアイテムは削除できません"}				                  , (int)ErrorCdSysTxtID.item_unremovable),
		new ErrorCodeInfo(ErrorCode.item_invalid_master				, new string[]{"マスタの設定が不正です"}),
		new ErrorCodeInfo(ErrorCode.item_not_satisfy_conditions		, new string[]{"アイテム入手条件を満たしていません"}							, (int)ErrorCdSysTxtID.item_not_satisfy_conditions),
		new ErrorCodeInfo(ErrorCode.item_not_found_conditions		, new string[]{"アイテム入手条件マスタが見つかりませんでした"}),
		new ErrorCodeInfo(ErrorCode.equip_invalid_argument			, new string[]{"装備品指定が不正です"}										  , (int)ErrorCdSysTxtID.equip_invalid_argument),
		new ErrorCodeInfo(ErrorCode.equip_not_found					, new string[]{"存在しない装備品です"}										  , (int)ErrorCdSysTxtID.equip_not_found),
		new ErrorCodeInfo(ErrorCode.equip_not_has_in_pouch			, new string[]{"装備品を所有していません"}									  , (int)ErrorCdSysTxtID.equip_not_has_in_pouch),
		new ErrorCodeInfo(ErrorCode.equip_invalid_gender			, new string[]{"装備できない性別です"}										  , (int)ErrorCdSysTxtID.equip_invalid_gender),
		new ErrorCodeInfo(ErrorCode.equip_invalid_job				, new string[]{"ジョブが装備条件を満たしていません"}							  , (int)ErrorCdSysTxtID.equip_invalid_job),
		new ErrorCodeInfo(ErrorCode.equip_cant_same_time			, new string[]{"同時に装備することはできません"}								, (int)ErrorCdSysTxtID.equip_cant_same_time),
		new ErrorCodeInfo(ErrorCode.equip_invalid_part				, new string[]{"装備箇所が不正です"}											, (int)ErrorCdSysTxtID.equip_invalid_part),
		new ErrorCodeInfo(ErrorCode.quest_invalid					, new string[]{"クエスト指定が不正です"}),
		new ErrorCodeInfo(ErrorCode.quest_not_open					, new string[]{"クエストが未開放です"}											, (int)ErrorCdSysTxtID.quest_not_open),
		new ErrorCodeInfo(ErrorCode.quest_inconsistent				, new string[]{"クエスト操作が不整合です"}),
		new ErrorCodeInfo(ErrorCode.quest_not_completed				, new string[]{"クエスト完了条件を満たしていません"}							, (int)ErrorCdSysTxtID.quest_not_completed),
		new ErrorCodeInfo(ErrorCode.quest_too_many					, new string[]{"クエスト受注数が多すぎます"}									, (int)ErrorCdSysTxtID.quest_too_many),
		new ErrorCodeInfo(ErrorCode.shop_no_item_in_menu			, new string[]{"このショップに存在しないか、表示条件を満たしていないアイテムです"}),
		new ErrorCodeInfo(ErrorCode.shop_not_enough_money			, new string[]{"所持金が不足しています"}											, (int)ErrorCdSysTxtID.shop_not_enough_money),
		new ErrorCodeInfo(ErrorCode.shop_too_many_items				, new string[]{"アイテムの所持数制限を超えています"}							, (int)ErrorCdSysTxtID.shop_too_many_items),
		new ErrorCodeInfo(ErrorCode.shop_no_item_in_master			, new string[]{"アイテムマスタに存在しません"}),
		new ErrorCodeInfo(ErrorCode.shop_sell_no_item				, new string[]{"指定アイテムを所持していません"}								, (int)ErrorCdSysTxtID.shop_sell_no_item),
		new ErrorCodeInfo(ErrorCode.shop_sell_equipped				, new string[]{"装備中のアイテムを売ることはできません"}						, (int)ErrorCdSysTxtID.shop_sell_equipped),
		new ErrorCodeInfo(ErrorCode.shop_sell_unsellable			, new string[]{"このアイテムは売却することができません"}						, (int)ErrorCdSysTxtID.shop_sell_unsellable),
		new ErrorCodeInfo(ErrorCode.shop_item_invalid_num			, new string[]{"アイテム数の指定が不正です"}),
		new ErrorCodeInfo(ErrorCode.shop_item_not_enough			, new string[]{"アイテムの所持数が不足しています"}								, (int)ErrorCdSysTxtID.shop_item_not_enough),
		new ErrorCodeInfo(ErrorCode.shop_unknown_type				, new string[]{"対応していない Item type です"}),
		new ErrorCodeInfo(ErrorCode.charge_kids_purchase			, new string[]{"キッズの課金は禁止されています"}),
		new ErrorCodeInfo(ErrorCode.charge_limit					, new string[]{"年齢ランクの課金上限に達しています"}),
		new ErrorCodeInfo(ErrorCode.charge_invalid_param			, new string[]{"パラメーターが不正です"}),
		new ErrorCodeInfo(ErrorCode.charge_already_purchased		, new string[]{"すでに購入済みです"}),
		new ErrorCodeInfo(ErrorCode.charge_already_canceled			, new string[]{"すでにキャンセル済みです"}),
		new ErrorCodeInfo(ErrorCode.charge_item_shortage			, new string[]{"アイテムが不足しています"}),
		new ErrorCodeInfo(ErrorCode.charge_already_remakable		, new string[]{"すでにリメイク可能状態になっています"}),
		new ErrorCodeInfo(ErrorCode.gather_stamina_shortage			, new string[]{"スタミナが不足しています"}										          , (int)ErrorCdSysTxtID.gather_stamina_shortage),
		new ErrorCodeInfo(ErrorCode.gather_invalid_param			, new string[]{"パラメータが不正です"}),
		new ErrorCodeInfo(ErrorCode.gather_invalid_data				, new string[]{"データが不正です"}),
		new ErrorCodeInfo(ErrorCode.gather_already_encounted		, new string[]{"すでにエンカウント済みです"}),
		new ErrorCodeInfo(ErrorCode.gather_already_exited			, new string[]{"すでに処理済みです"}),
		new ErrorCodeInfo(ErrorCode.production_invalid_recipe		, new string[]{"不正なレシピコードです"}),
		new ErrorCodeInfo(ErrorCode.production_invalid_equipment	, new string[]{"不正な装備品コードです"}),
		new ErrorCodeInfo(ErrorCode.production_no_recipe			, new string[]{"レシピを持っていません"}										          , (int)ErrorCdSysTxtID.production_no_recipe),
		new ErrorCodeInfo(ErrorCode.production_no_materials			, new string[]{"必要アイテムを持っていません"}								          , (int)ErrorCdSysTxtID.production_no_materials),
		new ErrorCodeInfo(ErrorCode.production_ignore_materials		, new string[]{"レシピの必要アイテムが含まれていません"}						          , (int)ErrorCdSysTxtID.production_ignore_materials),
		new ErrorCodeInfo(ErrorCode.production_level_required		, new string[]{"生産できるレベルに達していません"}							  , (int)ErrorCdSysTxtID.production_level_required),
		new ErrorCodeInfo(ErrorCode.production_equipping_item		, new string[]{"装備中のアイテムが含まれています"}							  , (int)ErrorCdSysTxtID.production_equipping_item),
		new ErrorCodeInfo(ErrorCode.production_cant_merge			, new string[]{"マージできない装備品です"}										, (int)ErrorCdSysTxtID.production_cant_merge),
		new ErrorCodeInfo(ErrorCode.production_cant_composit		, new string[]{"合成できない装備品です"}										  , (int)ErrorCdSysTxtID.production_cant_composit),
		new ErrorCodeInfo(ErrorCode.production_max_equipment		, new string[]{"これ以上強化できません"}										  , (int)ErrorCdSysTxtID.production_max_equipment),
		new ErrorCodeInfo(ErrorCode.friend_target_required			, new string[]{"相手プレイヤーが指定されていません"}							  , (int)ErrorCdSysTxtID.friend_target_required),
		new ErrorCodeInfo(ErrorCode.friend_message_required			, new string[]{"コメントが指定されていません"}),
		new ErrorCodeInfo(ErrorCode.friend_time_required				, new string[]{"日時が指定されていません"}),
		new ErrorCodeInfo(ErrorCode.friend_present_type_required		, new string[]{"プレゼント種別が指定されていません"}),
		new ErrorCodeInfo(ErrorCode.friend_present_type_invalid		, new string[]{"プレゼント種別が不正です"}),
		new ErrorCodeInfo(ErrorCode.friend_present_required			, new string[]{"プレゼントが指定されていません"}								, (int)ErrorCdSysTxtID.friend_present_required),
		new ErrorCodeInfo(ErrorCode.friend_present_has_not			, new string[]{"プレゼントアイテムを持っていません"}							, (int)ErrorCdSysTxtID.friend_present_has_not),
		new ErrorCodeInfo(ErrorCode.friend_present_cant_send			, new string[]{"そのアイテムはプレゼントできません"}							, (int)ErrorCdSysTxtID.friend_present_cant_send),
		new ErrorCodeInfo(ErrorCode.friend_present_remains			, new string[]{"相手プレイヤーが前回のプレゼントを受け取っていません"}				, (int)ErrorCdSysTxtID.friend_present_remains),
		new ErrorCodeInfo(ErrorCode.friend_present_nothing			, new string[]{"相手プレイヤーからのプレゼントはありません"}					, (int)ErrorCdSysTxtID.friend_present_nothing),
		new ErrorCodeInfo(ErrorCode.friend_not_friend				, new string[]{"相手プレイヤーはフレンドではありません" }	                  , (int)ErrorCdSysTxtID.friend_not_friend),
		new ErrorCodeInfo(ErrorCode.friend_max_player				, new string[]{"フレンド人数が上限に達しているため承認できませんでした" }	,       (int)ErrorCdSysTxtID.friend_max_player),
		new ErrorCodeInfo(ErrorCode.friend_max_target				, new string[]{"相手のフレンド人数が上限に達しているため承認できませんでした" }	              , (int)ErrorCdSysTxtID.friend_max_target),
		new ErrorCodeInfo(ErrorCode.invitation_code_required			, new string[]{"フレンドコードを入力してください" }	                          , (int)ErrorCdSysTxtID.invitation_code_required),
		new ErrorCodeInfo(ErrorCode.invitation_code_not_found		, new string[]{"相手プレイヤーが見つかりませんでした" }	                      , (int)ErrorCdSysTxtID.invitation_code_not_found),
		new ErrorCodeInfo(ErrorCode.faily_roulette_coin_pattern_nil	, new string[]{"コインパターンが入力されていません"}),
		new ErrorCodeInfo(ErrorCode.faily_roulette_action_nil		, new string[]{"行動内容が入力されていません"}),
		new ErrorCodeInfo(ErrorCode.faily_roulette_enemy_cd_nil		, new string[]{"エネミーCDが入力されていません"}),
		new ErrorCodeInfo(ErrorCode.faily_roulette_enemy_level_nil	, new string[]{"エネミーレベルが入力されていません"}),
		new ErrorCodeInfo(ErrorCode.faily_roulette_touch_count_nil	, new string[]{"連打回数が入力されていません"}),
		new ErrorCodeInfo(ErrorCode.faily_roulette_action_invalid	, new string[]{"入力された行動内容が不正です"}),
		new ErrorCodeInfo(ErrorCode.faily_roulette_enemy_invalid		, new string[]{"入力されたエネミーが不正です"}),
		new ErrorCodeInfo(ErrorCode.faily_roulette_fortune_cookie_amount_nil, new string[]{"フォーチュンクッキー枚数が入力されていません"}),
		new ErrorCodeInfo(ErrorCode.faily_roulette_fortune_cookie_amount_invalid, new string[]{"入力されたフォーチュンクッキー枚数が不正です"}),
		new ErrorCodeInfo(ErrorCode.faily_roulette_fortune_cookie_amount_shortage, new string[]{"フォーチュンクッキー枚数が足りません"}			   , (int)ErrorCdSysTxtID.faily_roulette_fortune_cookie_amount_shortage),
		new ErrorCodeInfo(ErrorCode.dungeon_invalid_arguments		, new string[]{"ダンジョンの指定が不正です"}),
		new ErrorCodeInfo(ErrorCode.dungeon_rank_invalid_arguments	, new string[]{"ダンジョンランクの指定が不正です"}),
		new ErrorCodeInfo(ErrorCode.dungeon_retry_wait				, new string[]{"ダンジョン再侵入可能時刻を経過していません"}					  , (int)ErrorCdSysTxtID.dungeon_retry_wait),
		new ErrorCodeInfo(ErrorCode.dungeon_not_getted_perfect_bonus	, new string[]{"パーフェクトコンプリートボーナスを取得していません"}),
		new ErrorCodeInfo(ErrorCode.dungeon_not_cleared_perfect_bonus, new string[]{"パーフェクトコンプリートボーナス入手条件を満たしていません"}),
		new ErrorCodeInfo(ErrorCode.dungeon_rank_closed_condition	, new string[]{"ダンジョンランク開放条件を満たしていません"}),
		new ErrorCodeInfo(ErrorCode.dungeon_status_data_invalid		, new string[]{"ダンジョンステータスデータが不正です"}),
		new ErrorCodeInfo(ErrorCode.dungeon_progress_data_invalid	, new string[]{"進行中ダンジョン情報データが不正です"}),
		new ErrorCodeInfo(ErrorCode.dungeon_choose_route_cleared		, new string[]{"クリア済みのダンジョンルートです"}),
		new ErrorCodeInfo(ErrorCode.dungeon_in_floor					, new string[]{"まだフロア内にいます"}),
		new ErrorCodeInfo(ErrorCode.dungeon_exited					, new string[]{"ダンジョンの外にいます"}),
		new ErrorCodeInfo(ErrorCode.dungeon_data_invalid				, new string[]{"ダンジョンのルート情報がありません"}),
		new ErrorCodeInfo(ErrorCode.dungeon_boss_not_last_floor		, new string[]{"ダンジョンのフロア情報が不正です(最終フロア以外にボスが存在)"}),
		new ErrorCodeInfo(ErrorCode.dungeon_last_floor_not_boss		, new string[]{"ダンジョンのフロア情報が不正です(最終フロアにボスが不在)"}),
		new ErrorCodeInfo(ErrorCode.den_invalid_arguments			, new string[]{"モンスターの巣窟の指定が不正です"}),
		new ErrorCodeInfo(ErrorCode.den_already_encounted			, new string[]{"既にエンカウント済みモンスターの巣窟です"}),
		new ErrorCodeInfo(ErrorCode.den_progress_data_invalid			, new string[]{"進行中モンスターの巣窟データが不正です"}),
		new ErrorCodeInfo(ErrorCode.den_boss_not_last_floor			, new string[]{"モンスターの巣窟フロア情報が不正です(最終フロア以外にボスが存在)"}),
		new ErrorCodeInfo(ErrorCode.den_last_floor_not_boss			, new string[]{"モンスターの巣窟フロア情報が不正です(最終フロアにボスが不在)"}),
		new ErrorCodeInfo(ErrorCode.vehicle_item_cd_empty			, new string[]{"アイテムが指定されていません"}									  , (int)ErrorCdSysTxtID.vehicle_item_cd_empty),
		new ErrorCodeInfo(ErrorCode.vehicle_not_has_item				, new string[]{"アイテムを所有していません"}										  , (int)ErrorCdSysTxtID.vehicle_not_has_item),
		new ErrorCodeInfo(ErrorCode.vehicle_not_ride_on				, new string[]{"乗り物に乗っていません"}											  , (int)ErrorCdSysTxtID.vehicle_not_ride_on),
		new ErrorCodeInfo(ErrorCode.vehicle_not_match				, new string[]{"指定された乗り物に乗っていません"}),
		new ErrorCodeInfo(ErrorCode.level_up_reputation_with_no_town	, new string[]{"評判ランクの経験値は街に紐づいたクエストでしか取得できません"}),
		new ErrorCodeInfo(ErrorCode.present_code_not_found			, new string[]{"プレゼントコードが無効です"}									  , (int)ErrorCdSysTxtID.present_code_not_found ),
		new ErrorCodeInfo(ErrorCode.present_code_already_used		, new string[]{"プレゼントコードが受け取り済みです"}							  , (int)ErrorCdSysTxtID.present_code_already_used),
		new ErrorCodeInfo(ErrorCode.kingdom_lotset_reputation_shortage, new string[]{"評判ランクが不足しています"}								  , (int)ErrorCdSysTxtID.kingdom_lotset_reputation_shortage),
		new ErrorCodeInfo(ErrorCode.kingdom_lotset_unknown_method	, new string[]{"支払いアイテムが不正です"}),
		new ErrorCodeInfo(ErrorCode.kingdom_lotset_invalid_param		, new string[]{"パラメータが不正です"}),
		new ErrorCodeInfo(ErrorCode.kingdom_lotset_item_shortage		, new string[]{"支払いアイテムが不足しています"}),
		new ErrorCodeInfo(ErrorCode.kingdom_lotset_too_many_items		, new string[]{"アイテムの所持数制限を超えています"}								  , (int)ErrorCdSysTxtID.kingdom_lotset_too_many_items),
		new ErrorCodeInfo(ErrorCode.turtle_race_not_has_membership	, new string[]{"カメレース会員証を所有していません"}							  , (int)ErrorCdSysTxtID.turtle_race_not_has_membership),
		new ErrorCodeInfo(ErrorCode.turtle_race_invalid_race_cd		, new string[]{"レースコードが不正です"}),
		new ErrorCodeInfo(ErrorCode.turtle_race_invalid_race			, new string[]{"レース情報が不正です"}),
		new ErrorCodeInfo(ErrorCode.turtle_race_not_found			, new string[]{"レースが見つかりませんでした"}),
		new ErrorCodeInfo(ErrorCode.turtle_race_not_lottery			, new string[]{"カメレースの出場枠抽選が行われていません"}),
		new ErrorCodeInfo(ErrorCode.turtle_race_result_table_not_found, new string[]{"レース抽選テーブルが見つかりませんでした"}),
		new ErrorCodeInfo(ErrorCode.turtle_race_result_not_found		, new string[]{"レース抽選結果が見つかりませんでした"}),
		new ErrorCodeInfo(ErrorCode.turtle_race_already_betted		, new string[]{"すでにベットされています"}										, (int)ErrorCdSysTxtID.turtle_race_already_betted ),
		new ErrorCodeInfo(ErrorCode.turtle_race_cannot_receive_reward	, new string[]{"24時間経過していないため報酬を受け取ることはできません"}		, (int)ErrorCdSysTxtID.turtle_race_cannot_receive_reward ),
		new ErrorCodeInfo(ErrorCode.turtle_race_not_received_reward	, new string[]{"ベットがあります、報酬を受け取ってください"}					, (int)ErrorCdSysTxtID.turtle_race_not_received_reward ),
		new ErrorCodeInfo(ErrorCode.turtle_race_bet_not_found			, new string[]{"ベットされたレースがありません"}),
		new ErrorCodeInfo(ErrorCode.turtle_race_bet_limit_over		, new string[]{"掛け金の上限を越えています"}										, (int)ErrorCdSysTxtID.turtle_race_bet_limit_over ),
		new ErrorCodeInfo(ErrorCode.stamina_invalid_recover_type		, new string[]{"回復種別が不正です"}),
		new ErrorCodeInfo(ErrorCode.stamina_invalid_faily_coin_num	, new string[]{"妖精コイン枚数が指定されていません"}),
		new ErrorCodeInfo(ErrorCode.stamina_unmatch_fairy_coin		, new string[]{"妖精コインの枚数がマッチしません"}),
		new ErrorCodeInfo(ErrorCode.card_status_not_found				, new string[]{"カードステータスが見つかりません"}),
		new ErrorCodeInfo(ErrorCode.player_max_hp_error				, new string[]{"MaxHP値オーバーエラー"}),
		new ErrorCodeInfo(ErrorCode.player_max_mp_error				, new string[]{"MaxMP値オーバーエラー"}),
		new ErrorCodeInfo(ErrorCode.party_max_hp_error				, new string[]{"仲間のMaxHP値オーバーエラー"}),
		new ErrorCodeInfo(ErrorCode.party_max_mp_error				, new string[]{"仲間のMaxMP値オーバーエラー"}),
		new ErrorCodeInfo(ErrorCode.gift_expand_day					, new string[]{"ギフトの受け取り期間を過ぎています"}							, (int)ErrorCdSysTxtID.gift_expand_day),
		new ErrorCodeInfo(ErrorCode.friend_cant_request				, new string[]{"上限に達しているためフレンド申請できませんでした"}			, (int)ErrorCdSysTxtID.friend_cant_request),
		new ErrorCodeInfo(ErrorCode.gift_num_overrun					, new string[]{"アイテムの所持上限を超えるため、受け取ることができません" }),
		new ErrorCodeInfo(ErrorCode.storybonus_no_item				, new string[]{"受け取り可能なボーナスがありません"}							, (int)ErrorCdSysTxtID.storybonus_no_item),
		// The server's text for a full stamina is not known here, so this entry has none and is
		// never matched.
		new ErrorCodeInfo(ErrorCode.STAMINA_POINT_MAX					, null),
	};

	/// <summary>
	/// Finds the row by its error_cd, so it does not depend on table order, and returns the shared
	/// row object itself.
	/// </summary>
	public static NetErrorCode.ErrorCodeInfo GetErrorInfo( ErrorCode _code)
	{
		// A linear scan over all 189 rows in table order. If two rows ever shared a code, the
		// first would win.
		foreach( var info in ErrorCodeList )
		{
			if( info.error_cd == _code )
			{
				return info;
			}
		}

		// Reached for is_ok and for any int cast to ErrorCode that no row carries. Callers get
		// null and must check it before reading fields.
		return null;
	}

	/// <summary>
	/// Returns a suffix holding the numeric code, or an empty string. Unlike GetErrorInfo it
	/// indexes ErrorCodeList by the code's value, so it relies on the table being in enum order.
	/// </summary>
	public static string GetErrorCodeText(ErrorCode _err_code)
	{
		// is_ok becomes -1 here. A value cast from an out-of-range int stays as that int.
		int cd = (int)_err_code;
		// Three guards run before the index: a null table, negative codes such as is_ok, and codes
		// at or past Length (189 or more with the current rows). Each returns an empty string,
		// where indexing would otherwise throw IndexOutOfRangeException.
		if( NetErrorCode.ErrorCodeList == null ||
			cd < 0 ||
			cd >= NetErrorCode.ErrorCodeList.Length )
		{
			return string.Empty;
		}
		// Reads the row by position, not by error_cd. Only rows 0 and 3 have this flag false in
		// the current table, so every other code returns empty here.
		if( NetErrorCode.ErrorCodeList[cd].no_show_error_cd )
		{
			return string.Empty;
		}
		// For example, player_login_failure (value 3) gives a newline followed by [E:3]. The
		// leading newline puts the tag on its own line after any text placed before it.
		return "\n[E:" + cd.ToString() + "]";
	}
}
