/*
 * Status-effect codes as int constants grouped by thousands: 0x3E8 = 1000 starts HP damage, 2000s
 * heal, absorb and cure, 3000s guard and attack limits, 4000 revival, 5000s gold, item and medal,
 * 6000s abnormal and perfect guard, 7000s stat up and down, and 8000 ADD_ENEMY.
 */
using UnityEngine;

public class DEF_BTL_STATUS_EFFECT_DEF
{
	/// <summary>
	/// UNKNOWN and INVALID are 0, but NONE is 0x0A, so "no effect" is a nonzero code distinct from
	/// the zero default.
	/// </summary>
	public const int UNKNOWN = 0x0;
	
	public const int INVALID = 0x0;
	
	// ステータス効果：無し
	public const int NONE = 0x0A;

	// ステータス効果：HPダメージ
	public const int HP_DAMAGE = 0x3E8;

	// ステータス効果：魔法でHPダメージ
	public const int MAG_HP_DAMAGE = 0x3E9;

	// ステータス効果：割合固定HPダメージ
	public const int HP_RATE_DAMAGE = 0x3EA;
	
	// ステータス効果：HP死亡ダメージ
	public const int HP_DEATH = 0x3F2;
	
	// ステータス効果：HP回復
	public const int HP_HEAL = 0x7D0;
	
	// ステータス効果：HP吸収
	public const int HP_ABSORB = 0x7D1;
	
	// ステータス効果：MP回復
	public const int MP_HEAL = 0x834;
	
	// ステータス効果：MP吸収
	public const int MP_ABSORB = 0x835;
	
	// ステータス効果：異常治癒
	public const int ABNORMAL_HEAL = 0x898;
	
	// ステータス効果：異常治癒(全て)
	public const int ALL_HEAL = 0x8FC;

	// ステータス効果：ガードモード
	public const int GUARD_MODE = 0xBB8;

	// ステータス効果：ガードブレイク
	public const int GUARD_BREAK = 0xBB9;
	
	// ステータス効果：攻撃ひるみ
	public const int DAMAGE_PIYORI = 0xBBA;
	
	// ステータス効果：時間制限攻撃
	public const int TIME_LIMIT_ATTACK = 0xBBB;
	
	// ステータス効果：攻撃禁止
	public const int PROHIBIT_ATTACK = 0xBBC;
	
	// ステータス効果：蘇生
	public const int REVIVAL = 0xFA0;
	
	// ステータス効果：Gダメージ
	public const int GOLD_DAMAGE = 0x1388;
	
	// ステータス効果：アイテム取得
	public const int GET_ITEM = 0x1389;
	
	// ステータス効果：メダル抽選
	public const int LOT_MEDAL = 0x138A;
	
	// ステータス効果：異常攻撃
	public const int ABNORMAL = 0x1770;

	// ステータス効果：パーフェクトガード
	public const int PERFECT_GUARD = 0x1771;

	// ステータス効果：能力アップ
	public const int STS_UP = 0x1B58;

	// ステータス効果：能力ダウン
	public const int STS_DOWN = 0x1B59;
	
	public const int ADD_ENEMY = 0x1F40;
	
	/// <summary>
	/// NUM is 0x1A (26) while codes reach 0x1F40, so it does not bound code values.
	/// </summary>
	public const int NUM = 0x1A;
};
