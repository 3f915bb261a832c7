/// <summary>
/// Names battle status effects with int codes grouped by thousands: damage and death in the 1000s,
/// healing and absorb in the 2000s, guard and attack limits in the 3000s, then revival, gold and
/// items, abnormal states, stat changes, and 8000 for adding an enemy.
/// </summary>
public class DEF_BTL_STATUS_EFFECT_DEF
{
	public const int UNKNOWN = 0;
	public const int INVALID = 0;
	public const int NONE = 10;
	public const int HP_DAMAGE = 1000;
	public const int MAG_HP_DAMAGE = 1001;
	public const int HP_RATE_DAMAGE = 1002;
	public const int HP_DEATH = 1010;
	public const int HP_HEAL = 2000;
	public const int HP_ABSORB = 2001;
	public const int MP_HEAL = 2100;
	public const int MP_ABSORB = 2101;
	public const int ABNORMAL_HEAL = 2200;
	public const int ALL_HEAL = 2300;
	public const int GUARD_MODE = 3000;
	public const int GUARD_BREAK = 3001;
	public const int DAMAGE_PIYORI = 3002;
	public const int TIME_LIMIT_ATTACK = 3003;
	public const int PROHIBIT_ATTACK = 3004;
	public const int REVIVAL = 4000;
	public const int GOLD_DAMAGE = 5000;
	public const int GET_ITEM = 5001;
	public const int LOT_MEDAL = 5002;
	public const int ABNORMAL = 6000;
	public const int PERFECT_GUARD = 6001;
	public const int STS_UP = 7000;
	public const int STS_DOWN = 7001;
	public const int STS_UP_CLEAR = 7002;
	public const int STS_STEP_UP = 7003;
	public const int CHANGE_NEXT_TIME = 7004;
	public const int ADD_ENEMY = 8000;
	/// <summary>
	/// NUM is 29 while 30 names are declared. It equals the number of distinct values, since
	/// UNKNOWN and INVALID share 0.
	/// </summary>
	public const int NUM = 29;
}
