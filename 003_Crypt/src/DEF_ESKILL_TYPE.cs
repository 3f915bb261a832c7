/**
 *
 * @file		DEF_ESKILL_TYPE.h
 * @brief		装備スキルタイプの情報がまとめられたファイル
 *
 *  #define 定義のみ
 *  他ミドルウェア依存情報とは一切依存しない記述以外は行なわないこと
 */

public class DEF_ESKILL_TYPE{
	// 不明
	public const int UNKNOWN				= 0;
	/// <summary>
	/// INVALID and UNKNOWN share the value 0, so they cannot be told apart.
	/// </summary>
	public const int INVALID				= 0;			///< 無効
	public const int HP_PLUS				= 1;			///< HP増加
	public const int MP_PLUS				= 2;			///< MP増加最大
	public const int ATK_PLUS				= 5;			///< 攻撃力増加
	public const int DEF_PLUS				= 6;			///< 防御力増加
	public const int MAG_PLUS				= 7;			///< 魔力増加
	public const int AGI_PLUS				= 8;			///< 素早さ増加
	public const int CRE_PLUS				= 9;			///< 器用さ増加
	public const int GAT_PLUS				= 10;			///< ラック増加
	public const int BASE_STR_PLUS			= 11;			///< 力増加
	public const int BASE_MND_PLUS			= 12;			///< 知恵増加
	public const int BASE_DEX_PLUS			= 13;			///< 器用さ増加
	public const int BASE_QUI_PLUS			= 14;			///< 素早さ増加
	public const int BASE_DEF_PLUS			= 15;			///< 守り増加
	public const int BASE_AGI_PLUS			= 16;			///< 素早さ増加
    /// <summary>
    /// BTL_BGN and BTL_END are markers around the values from 101 to 520; a range check against
    /// them would also cover 601 and above only if the bounds are changed.
    /// </summary>
    public const int BTL_BGN                = 100;          ///< バトルスキルダミー
	public const int ELE_FIRE_REGIST		= 101;			///< 属性耐性付加・火	
	public const int ELE_ICE_REGIST			= 102;			///< 属性耐性付加・氷	
	public const int ELE_THUNDER_REGIST		= 103;			///< 属性耐性付加・雷	
	public const int ELE_WIND_REGIST		= 104;			///< 属性耐性付加・風	
	public const int ELE_WATER_REGIST		= 105;			///< 属性耐性付加・水	
	public const int ELE_ALL_REGIST			= 106;			///< 属性耐性付加・全	
	public const int ELE_FIRE_REGIST_PT		= 151;			///< 属性耐性付加・火	％
	public const int ELE_ICE_REGIST_PT		= 152;			///< 属性耐性付加・氷	％
	public const int ELE_THUNDER_REGIST_PT	= 153;			///< 属性耐性付加・雷	％
	public const int ELE_WIND_REGIST_PT		= 154;			///< 属性耐性付加・風	％
	public const int ELE_WATER_REGIST_PT	= 155;			///< 属性耐性付加・水	％
	public const int ELE_FIRE_POWER_PT		= 161;			///< 火属性の威力UP	％
	public const int ELE_ICE_POWER_PT		= 162;			///< 氷属性の威力UP	％
	public const int ELE_THUNDER_POWER_PT	= 163;			///< 雷属性の威力UP	％
	public const int ELE_WIND_POWER_PT		= 164;			///< 風属性の威力UP	％
	public const int ELE_WATER_POWER_PT		= 165;			///< 水属性の威力UP	％
	public const int ABN_POISON_REGIST		= 201;			///< bad ステート付加・毒	
	public const int ABN_SLEEP_REGIST		= 202;			///< bad ステート付加・睡眠	
	public const int ABN_PARALYSIS_REGIST	= 203;			///< bad ステート付加・麻痺	
	public const int ABN_CONFUSION_REGIST	= 204;			///< bad ステート付加・混乱	
	public const int ABN_DARK_REGIST		= 205;			///< bad ステート付加・暗闇	
	public const int ABN_ALL_REGIST			= 206;			///< bad ステート付加・すべて	
	public const int ABN_POISON_ADD			= 211;			///< bad ステート付加・毒	
	public const int ABN_SLEEP_ADD			= 212;			///< bad ステート付加・睡眠	
	public const int ABN_PARALYSIS_ADD		= 213;			///< bad ステート付加・麻痺	
	public const int ABN_CONFUSION_ADD		= 214;			///< bad ステート付加・混乱	
	public const int ABN_DARK_ADD			= 215;			///< bad ステート付加・暗闇	
	public const int ABN_ALL_ADD			= 216;			///< bad ステート付加・すべて	
	public const int ABN_POISON_KEEP		= 221;			///< 毒を解除しない	
	public const int ABN_SLEEP_KEEP			= 222;			///< 睡眠を解除しない	
	public const int ABN_PARALYSIS_KEEP		= 223;			///< 麻痺を解除しない	
	public const int ABN_CONFUSION_KEEP		= 224;			///< 混乱を解除しない	
	public const int ABN_DARK_KEEP			= 225;			///< 暗闇を解除しない	
	public const int ABN_POISON_REGIST_PT	= 251;			///< bad ステート付加・毒％
	public const int ABN_SLEEP_REGIST_PT	= 252;			///< bad ステート付加・睡眠％	
	public const int ABN_PARALYSIS_REGIST_PT= 253;			///< bad ステート付加・麻痺％	
	public const int ABN_CONFUSION_REGIST_PT= 254;			///< bad ステート付加・混乱％	
	public const int ABN_DARK_REGIST_PT		= 255;			///< bad ステート付加・暗闇％	
	public const int ENEMY_HP_DOWN			= 301;			///< 敵HPdown	％
	public const int ENEMY_MP_DOWN			= 302;			///< 敵MPdown	％
	public const int ENEMY_ATK_DOWN			= 303;			///< 敵ATKdown	％
	public const int ENEMY_DEF_DOWN			= 304;			///< 敵防御力down	％
	public const int ENEMY_MAG_DOWN			= 305;			///< 敵MAGdown	％
	public const int ENEMY_AGI_DOWN			= 306;			///< 敵AGIdown	％
	public const int FAIRY_DAMAGE_UP		= 401;			///< 種族ダメージアップ/妖精	
	public const int NATURE_DAMAGE_UP		= 402;			///< 種族ダメージアップ/自然	
	public const int ARMOR_DAMAGE_UP		= 403;			///< 種族ダメージアップ/鎧	
	public const int BEAST_DAMAGE_UP		= 404;			///< 種族ダメージアップ/獣	
	public const int MAJIN_DAMAGE_UP		= 405;			///< 種族ダメージアップ/魔人	
	public const int DRAGON_DAMAGE_UP		= 406;			///< 種族ダメージアップ/竜	
	public const int INSECT_DAMAGE_UP		= 407;			///< 種族ダメージアップ/昆虫	
	public const int UNDEAD_DAMAGE_UP		= 408;			///< 種族ダメージアップ/不死	
	public const int CRITICAL_RATE_UP		= 501;			///< クリティカル率アップ	
	public const int GUARD_RATE_UP			= 502;			///< 防御率アップ	
	public const int HEAL_PARAM_UP			= 503;			///< 回復効率アップ	
	public const int SP_ATK_UP				= 504;			///< 特攻アップ	
	public const int ENDURE_RATE_UP			= 506;			///< 堅牢度アップ	
	public const int HP_ABSORB_RATE_UP		= 507;			///< 体力吸収度アップ	
	public const int MP_ABSORB_RATE_UP		= 508;			///< 魔力吸収度アップ	
	public const int DAMAGE_ONE_DIGIT_ZERO	= 509;			///< 敵からのダメージの一の位を0にします	
	public const int ATK_FEVER_UP			= 511;			///< フィーバー時の攻撃力アップ	
	public const int ATK_FEVER_KEEP			= 512;			///< フィーバー時間延長	
	public const int SKILL_REGIST			= 520;			///< スキル発動数アップ	
	public const int BTL_END				= 600;			///< バトルエンドダミー	
	public const int ENC_RATE_UP			= 601;			///< エンカウント率アップ	
	public const int MAKE_TIME_PLUS			= 603;			///< 料理時間増減	
	public const int MAKE_QUALITY_PLUS		= 604;			///< 料理クオリティ増減	
	/// <summary>
	/// Each value from 10001 upward is its base type plus 10000, for example 10005 is ATK_PLUS (5)
	/// + 10000.
	/// </summary>
	public const int HP_PLUS_S				= 10001;		///< HP増加	簡易表示
	public const int MP_PLUS_S				= 10002;		///< MP増加最大	簡易表示
	public const int ATK_PLUS_S				= 10005;		///< 攻撃力増加	簡易表示
	public const int DEF_PLUS_S				= 10006;		///< 防御力増加	簡易表示
	public const int MAG_PLUS_S				= 10007;		///< 魔力増加	簡易表示
	public const int ELE_ALL_REGIST_S		= 10106;		///< 属性耐性付加・全	簡易表示
	public const int CRITICAL_RATE_UP_S		= 10501;		///< クリティカル率アップ	簡易表示
	public const int HEAL_PARAM_UP_S		= 10503;		///< 回復効率アップ	簡易表示
	public const int ENDURE_RATE_UP_S		= 10506;		///< 堅牢度アップ	簡易表示
	public const int HP_ABSORB_RATE_UP_S	= 10507;		///< 体力吸収度アップ	簡易表示
	//! 装備スキルタイプ最大数
	public const int NUM  = 92;
}
