/*
 * Holds the shared numbers of the item menu screens: layout positions and sizes, animation and
 * press timings, and tab indices. It also declares the enums that name menu modes, item category
 * bit flags, recipe errors, sort keys, tidy states and purchase errors. Nothing here has state or
 * behaviour; other code reads these values to lay out and drive the menus. Several tab and
 * category constants share values, so what a number means depends on which screen or category
 * reads it.
 */
using UnityEngine;

public class DefMenuItemScript
{
	//------------------------------------------------------------------
	//　定数宣言
	//------------------------------------------------------------------

	#region 共通の数値設定
	// 仲間の最大数
	public const int PARTY_MEMBER_MAX = 3;
	/// <summary>
	/// Vector3 is a struct, so these positions are static readonly rather than const. The present
	/// icon sits 72 units lower than NO_FIGURE_PRESENT_ITEM_ICON_POS (-640 vs -568).
	/// </summary>
	public static readonly Vector3 PRESENT_ITEM_ICON_POS = new Vector3(320.0f, -640.0f, 0.0f);
	public static readonly Vector3 NO_FIGURE_PRESENT_ITEM_ICON_POS = new Vector3(320.0f, -568.0f, 0.0f);


	//----------------------
	//　時間関連

	// HPバー移行時間
	public const float HP_BAR_SPEED = 1.0f;

	// MPバー移行時間
	public const float MP_BAR_SPEED = 1.0f;

	//----------------------
	//　その他


	// 最前列Ｚ
	public const float FADE_FRONT_Z = -40.0f;

	// アイテム詳細Ｙ
	public const float ITEM_STATUS_Y = -461.0f;

	// テンポラリーオブジェクトのＺ
	public const float TEMP_TINY_OBJECT_Z = -50.0f;

	// テンポラリーオブジェクトのＹ上部
	public const float TEMP_TINY_OBJECT_Y_TOP = -227.0f;

	// テンポラリーオブジェクトのＹ下部
	public const float TEMP_TINY_OBJECT_Y_BOTTOM = -794.0f;

	//当たり判定
	public static readonly Vector3 SHOP_TOUCH_WAIT_CENTER_POSITION = new Vector3(320.0f, -568.0f, 0.0f);

	public static readonly Vector3 SHOP_FIGURE_TOUCH_WAIT_POSITION = new Vector3(320.0f, -941.0f, 0.0f);
	public static readonly Vector3 SHOP_FIGURE_TOUCH_WAIT_SIZE = new Vector3(592.0f, 168.0f, 0.0f);
	/// <summary>
	/// Shares the 168 height of SHOP_FIGURE_TOUCH_WAIT_SIZE but is 92 units narrower (500 vs 592).
	/// </summary>
	public static readonly Vector3 SHOP_FIGURE_START_TOUCH_WAIT_SIZE = new Vector3(500.0f, 168.0f, 0.0f);
	
	/// <summary>
	/// The party item yes/no position is 47 units lower than the equip-condition one (-833 vs
	/// -786).
	/// </summary>
	public static readonly Vector3 PARTY_ITEM_YES_NO_POSITION = new Vector3(320f, -833.0f, 0.0f);
	public static readonly Vector3 EQUIP_COND_YES_NO_POSITION = new Vector3(320f, -786.0f, 0.0f);

	//選択ステータスの高さ
	public static readonly float PRESENT_NUM_SELECT_HEIGHT = 210.0f;

	// プレゼントアイコンのサイズ
	public static readonly Vector3 PRESENT_ICON_SIZE = new Vector3(150.0f, 150.0f, 1.0f);

	//プレイヤーステータスのＹ
	public const float PLAYER_STATUS_Y = 276.0f;
	/// <summary>
	/// The shop item status sits 80 units lower when there is no button (-441 vs -361).
	/// </summary>
	public const float SHOP_NORMAL_ITEM_STATUS_Y = -361.0f;
	public const float SHOP_NO_BUTTON_ITEM_STATUS_Y = -441.0f;


	// 状態異常オート治療EフェクトのＹ（Scroll Plotで使用）
	public const float PLAYER_STATUS_AUTO_CURE_Y = 322.0f;
	#endregion

	#region タブ系の設定
	#region タブのインデックス
	// タブのインデックス
	public const int TAB_INDEX_0 = 0;
	public const int TAB_INDEX_1 = 1;
	public const int TAB_INDEX_2 = 2;
	public const int TAB_INDEX_3 = 3;
	public const int TAB_INDEX_4 = 4;
	public const int TAB_INDEX_5 = 5;
	/// <summary>
	/// Count of the six indices 0 to 5, usable as a loop bound or array length; TAB_EACH_COUNT
	/// below is 5, one less.
	/// </summary>
	public const int TAB_INDEX_NUM = 6;

	// タブの名前
	public const int TAB_INDEX_ALL = 0;
	public const int TAB_INDEX_CONSUME = 1;
	public const int TAB_INDEX_MATERIAL = 2;
	public const int TAB_INDEX_WEAPON = 3;
	public const int TAB_INDEX_ARMOR = 4;
	public const int TAB_INDEX_IMPORTANT = 5;
	/// <summary>
	/// LEGEND and RECIPE reuse the values of CONSUME and MATERIAL, and EQUIP and ACCESSORY below
	/// reuse those of WEAPON and ARMOR. A tab index therefore only has meaning together with the
	/// screen whose tabs it counts.
	/// </summary>
	public const int TAB_INDEX_LEGEND = 1;
	public const int TAB_INDEX_RECIPE = 2;

	public const int TAB_INDEX_EQUIP = 3;
	public const int TAB_INDEX_ACCESSORY = 4;
	#endregion

	// タブ毎の管理機能用
	public const int TAB_EACH_COUNT = 5;

	// タブの間隔
	public const float TAB_INTERVAL = 52.0f;


	// タブの移動にかかる時間
	public const float TEMP_TINY_OBJECT_POSITION_KEEP_TIME = 1.0f;
	public const float TEMP_TINY_OBJECT_PAGE_KEEP_TIME = 0.5f;

	// アイテムボタンを持つ時にアイテムを動かす角度
	public const float PICKUP_ROTATION = 5.0f;

	// ゴミ箱の演出で動かす角度
	public const float TRASH_ANIMATION_ROTATION = 5.0f;

	// 何秒間押下されたら動かすか
	public const float PRESS_ITEM_KEEP_TIME_MAX = 0.3f;

	// タブのスワップにかかる時間
	public const float SWAP_DURATION = 0.25f;
	public const float MOVE_DURATION = 0.25f;
	public const float MOVE_MIDDLE_SCALE = 0.6f;
	public const float MOVE_LAST_SCALE = 0.1f;
	public const float MOVE_CANCEL_DURATION = 0.1f;
	public const float MOVE_CANCEL_TARGET_Z = -1.0f;
	
	
	// スクロールのページ数
	public const float SCROLL_PAGE_NUM = 1.0f;

	// スクロールのページごとにかかる処理
	public const float SCROLL_PAGE_TIME = 0.2f;

	//使う選択肢の数
	public const int USE_SELECT_MAX = 3;
	public const int FIGURE_MESSAGE_MAX = 3;

	// 選択肢の間隔
	public const float USE_SELECT_INTERVAL = 0.5f;
	#endregion

	#region アイテムソートボタン系の設定
	//------------------------------------------------------------------
	//　アイテムソート処理設定。
	public const int SORT_TYPE_BUTTON_MAX = 5;


	// カテゴリーソート表記タブ変更
	public const UITweener.Style TAB_OVER_ANIMATION_STYLE = UITweener.Style.PingPong;
	#endregion

	// 並び順のプレートサイズ
	public const float SORT_PLATE_SIZE = 80.0f;
	public const float SORT_PLATE_HEIGHT = 96.0f;


	// アイテム数の最大数(ショップ)
	public const int SHOP_BUY_STOCK_NUM_MAX = 999999;

	//------------------------------------------------------------------
	//　列挙型宣言
	//------------------------------------------------------------------
	#region メニュー設定
	public enum Mode
	{
		// 通常
		Normal = 0,

		// アイテムゴミ箱
		Trash,

		// アイテム整列
		Tidy,

		// ショップ、購入
		ShopBuy,

		// ショップ、売却
		ShopSell,
		
		// 預ける
		BankPut,
		// 受け取る
		BankTake,

		//レシピ素材選択モード
		RecipeMaterialSelect,
		//ベース素材選択モード
		RecipeBaseSelect,
		//素材
		RecipeComposite,
		//マージ
		RecipeMerge,

		//プレゼント
		PresentSelect,

		//クエストアイテム実体化
		QuestProductSelect,
	}

	/// <summary>
	/// Bit flags. ALL (63) is RECOVER through OTHER (1+2+4+8+16+32), and LEGEND (17) is RECOVER
	/// plus IMPORTANT. RECIPE (2031616) is the five RECIPE_ flags from 65536 to 1048576, and
	/// SHOP_IMPORTANT (2031632) is RECIPE plus IMPORTANT (16). QUEST, OVER, BANK, SUIT and
	/// ACCESSORY lie outside ALL.
	/// </summary>
	public enum ITEM_INVAGG_TYPE
	{
		NONE				= 0,
		RECOVER				= 1,
		MATERIAL			= 2,
		WEAPON				= 4,
		ARMOR				= 8,
		IMPORTANT			= 16,
		OTHER				= 32,
		QUEST				= 64,

		/// <summary>
		/// Single higher bits (4096, 8192) kept apart from the category bits, so either can be
		/// combined with a category without overlapping it.
		/// </summary>
		OVER				= 4096,
		BANK				= 8192,

		RECIPE_RECOVER 		= 65536,
		RECIPE_MATERIAL		= 131072,
		RECIPE_WEAPON 		= 262144,
		RECIPE_ARMOR 		= 524288,
		RECIPE_IMPORTANT 	= 1048576,


		/// <summary>
		/// SUIT and ACCESSORY are bits 27 and 28, above every RECIPE_ bit.
		/// </summary>
		SUIT				= 134217728,
		ACCESSORY			= 268435456,
		LEGEND 				= 17,
		RECIPE 				= 2031616,
		SHOP_IMPORTANT 		= 2031632,	//重要品とトレジャーボックス
		ALL					= 63,
	};
	//エラータイプ
	public enum RECIPE_ERROR
	{
		//装備品なのでダメ
		EQUIP,
		//素材としてのっていないのでダメ
		DISABLE_MATERIAL,
		//同じベース素材を使った
		SAME_BASE,
		//素材に出来ない媒体
		WRONG_COMPOSITE_ITEM,
		//復元数値が違う 
		COMPOSITE_ITEM,
		//カテゴリが違う
		WRONG_CATEGORY,
		//組み合わせるレシピが決まっていないため作成できない
		DISABLE_COMBINE,
		//プレゼントに出来ないアイテム
		DISABLE_PRESENT,
		//職業装備を違う職業で使った
		OTHER_JOB_EQUIP,
		//エラーではない（成功）
		NONE,
	};
	//選択ビューモード
	public enum SELECT_MODE
	{
		//レシピ素材選択
		RECIPE_MATERIAL_SELECT,
		//レシピベース素材選択
		RECIPE_BASE_SELECT,
		//素材
		RECIPE_COMPOSITE,
		//マージ
		RECIPE_MERGE,
		//プレゼント
		PRESENT,
		//クエスト素材
		QUEST_PRODUCT
	};

	#region ループで使うタブインデックス
	/// <summary>
	/// Members share values (Index0 and All are both 0), so converting a value back to its name can
	/// give any of the names sharing it, and comparisons should go by value. Num (6) is the
	/// exclusive upper bound of Index0 to Index5.
	/// </summary>
	public enum LoopIndex
	{
		Index0	= TAB_INDEX_0,
		Index1	= TAB_INDEX_1,
		Index2	= TAB_INDEX_2,
		Index3	= TAB_INDEX_3,
		Index4	= TAB_INDEX_4,
		Index5	= TAB_INDEX_5,
		Num		= TAB_INDEX_NUM,

		All			= TAB_INDEX_ALL,
		Consume		= TAB_INDEX_CONSUME,
		Material 	= TAB_INDEX_MATERIAL,
		Weapon 		= TAB_INDEX_WEAPON,
		Armor 		= TAB_INDEX_ARMOR,
		Important 	= TAB_INDEX_IMPORTANT,
	}
	#endregion

	#region アイテムタブ
	/// <summary>
	/// ALL through IMPORTANT are one above the matching TAB_INDEX_ constants (TAB_INDEX_WEAPON is
	/// 3, WEAPON here is 4), with NONE at 0. The two sets cannot be used interchangeably without
	/// that offset.
	/// </summary>
	public enum SHOP_ITEM_TAB_TYPE
	{
		NONE				= 0,
		ALL					= 1,
		RECOVER				= 2,
		MATERIAL			= 3,
		WEAPON				= 4,
		ARMOR				= 5,
		IMPORTANT			= 6,
		SUIT				= 7,
		ACCESSORY			= 8,
		LEGEND				= 9,
		RECIPE				= 10,
	}
	#endregion

	#region 錬金ベース素材種類
	/// <summary>
	/// Many names share a number (CHARGE, RECOVER, MATERIAL_OTHER, HEAD and STORY_QUEST are all 1;
	/// EARRING and JOB_STONE are 11). The value alone does not identify the name, and converting it
	/// back to text can give any of them.
	/// </summary>
	public enum SORT_CATEGORY
	{
		NONE				= 0,
		CHARGE				= 1,
		RECOVER				= 1,
		CUT					= 2,
		MASHROOM			= 2,
		MINE				= 3,
		PRESENT				= 3,
		STACK				= 3,
		DIG					= 4,
		CONSUME_OTHER		= 4,
		FIGURE				= 5,
		PRINCESS			= 4,
		MAGIC_SHINE			= 5,
		MONSTER				= 6,
		MATERIAL_OTHER		= 1,
		NO_WEAPON			= 0,
		CRYSTAL_SIMPLE_FIRE_SIMLE	= 1101,
		CRYSTAL_SIMPLE_FIRE_PLURAL	= 1111,
		CRYSTAL_SIMPLE_ICE_SIMPLE	= 1201,
		CRYSTAL_SIMPLE_ICE_PLURAL	= 1211,
		CRYSTAL_SIMPLE_THUNDER_SIMPLE	= 1301,
		CRYSTAL_SIMPLE_THUNDER_PLURAL	= 1311,
		CRYSTAL_SIMPLE_WIND_SIMPLE	= 1401,
		CRYSTAL_SIMPLE_WIND_PLURAL	= 1411,
		CRYSTAL_SIMPLE_WATER_SIMPLE	= 1501,
		CRYSTAL_SIMPLE_WATER_PLURAL	= 1511,
		/// <summary>
		/// Weapon kinds step by 1000 from SHIELD (2000) to HARP (14000), though STAFF (4000) is
		/// listed after DAGGER (5000).
		/// </summary>
		SHIELD				= 2000,
		SWORD				= 3000,
		DAGGER				= 5000,
		STAFF				= 4000,
		BOW					= 6000,
		AXE					= 7000,
		SPEAR				= 8000,
		BOOK				= 9000,
		BROOM				= 10000,
		WHIP				= 11000,
		CUDGEL				= 12000,
		STICK				= 13000,
		HARP				= 14000,
		HEAD				= 1,
		BODY				= 2,
		WAIST				= 3,
		ARM					= 6,
		LEG					= 7,
		BODYSET				= 4,
		NECK_UNDER			= 5,
		EARRING				= 11,
		NECKLACE			= 12,
		SEAL				= 13,
		GLASSES				= 14,
		RING				= 15,
		//ここから重要品
		LOT 				= 10,
		JOB_STONE			= 11,
		GATHER_TOOL			= 12,
		CREATE_TOOL			= 13,
		TOWN_PROOF			= 14,
		TRAVEL_STONE		= 15,
		KEY					= 16,
		RIDE				= 17,
		CHARA_REMAKE		= 18,
		STORY_QUEST			= 1,
		FREE_QUEST			= 2,
	}
	#endregion
	#region ソートタイプ
	//------------------------------------------------------------------
	//　アイテムソート設定。
	public enum SORT_TYPE
	{
		//------------------------------------------------------------------
		//　装備品専用
		#region 装備品専用
		//　カテゴリ順（装備品、強ｽﾃｰﾀｽの強さ順）。
		SORT_CATEGORY,
		//　強ｽﾃｰﾀｽの強さ順。
		SORT_STRENGTH,
		//　ｾｯﾄ品順。
		SORT_SET,
		//　値段降順
		PRICE_HIGH,
		//　値段昇順
		PRICE_LOW,
		#endregion

		//エラー
		NONE,
	};
	#endregion

	#region 整理モード
	public enum TIDY_MODE
	{
		//アイテムを移動する個所を選択している状態
		ITEM_SELECT 		= 0,
		//アイテムのパーツ
		UNIT		= 1,
		//移動中
		MOVE		= 2,
		/// <summary>
		/// NONE is 3, so a TIDY_MODE field left at its default holds ITEM_SELECT (0), not NONE.
		/// </summary>
		NONE 		= 3,
	};
	#endregion


	#region ショップアイテム購入エラー状態
	public enum BUY_ERROR
	{
		/// <summary>
		/// NONE is 0, so a BUY_ERROR left at its default means no error.
		/// </summary>
		NONE 		= 0,	//エラーなし
		SOLDOUT 	= 1,	//売り切れ
		BAG_FULL 	= 2,	//アイテム保持数が上限
		ITEM_LIMIT 	= 3,	//アイテムの最大数に達してる
		NO_MONEY 	= 4,	//お金足りない
	};
	#endregion

}
#endregion
