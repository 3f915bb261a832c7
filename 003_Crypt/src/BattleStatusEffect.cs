/*
 * Resolves one status effect of a battle command against one target. It looks up a public method
 * whose name matches the effect's script name and runs it through reflection on a fresh instance.
 * Each effect method reads the shared Info (command data, effect parameters, actor, target and
 * multi-hit run state) and writes its outcome into the Info's Result. Damage goes through a hit
 * check, a base formula, a multi-hit split, critical, element, bonus, resistance and guard
 * adjustments, then a ±9999 clamp and a death or endure-at-1-HP decision. Status changes build up
 * as bit masks in applySteffFlag and clearSteffFlag, while durations, counts and rates are written
 * straight onto the character data. Several effects return early when isMiss is already set, so
 * the order in which effects run against the same Result matters.
 */
using System;
using System.Reflection;
using UnityEngine;

public class BattleStatusEffect
{
	/// <summary>
	/// Set only by InvokeStatusEffect just before the reflected call. Every effect method reads its
	/// inputs from here, so an instance built with the public constructor alone has it null.
	/// </summary>
	private BattleStatusEffect.Info m_info;

	public BattleStatusEffect()
	{
	}

	/// <summary>
	/// Returns false in three cases: the effect has no script name, no public method of this class
	/// has that name, or the effect method itself returns false (BtlStEffLotMedal during attack
	/// fever). Otherwise it returns the method's own result. Info and Result are classes, so
	/// changes the effect makes through m_info reach the caller's objects.
	/// </summary>
	public static bool InvokeStatusEffect(ref BattleStatusEffect.Info _info)
	{
		bool result;
		if (_info.stEff.stEff.scriptName == null)
		{
			result = false;
		}
		else
		{
			// GetMethod(string) searches public members only, so the private Calc helpers are
			// never picked by name. Effect methods must be public, parameterless and return bool
			// for the invoke and the cast below to work.
			MethodInfo method = typeof(BattleStatusEffect).GetMethod(_info.stEff.stEff.scriptName);
			if (method == null)
			{
				Debug.Log("not found " + _info.stEff.stEff.scriptName);
				result = false;
			}
			else
			{
				// Each call gets its own instance, so invocations share state only through the
				// Info and Result objects.
				BattleStatusEffect battleStatusEffect = new BattleStatusEffect();
				battleStatusEffect.m_info = _info;
				result = (bool)method.Invoke(battleStatusEffect, null);
			}
		}
		return result;
	}

	/// <summary>
	/// Physical HP damage. The order is: hit roll, removal of target flag value 2, on-hit statuses
	/// from the actor, base damage, multi-hit split, condition modifiers, then clamp, absorb, death
	/// and reflection. A miss still returns true with isMiss set.
	/// </summary>
	public bool BtlStEffHpDamage()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.Data cmdData = this.m_info.cmdData;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData actor = this.m_info.actor;
		BattleCharaData reactor = this.m_info.reactor;
		BattleManager.RunCmdInfo cmdInfo = this.m_info.cmdInfo;
		result.isDamage = true;
		// check_flg overrides a failed hit roll. A real miss returns before any status or damage
		// work, so flag value 2 is not cleared on a miss.
		if (!this.CheckHit(actor.Agi, reactor.Agi, actor.SteffFlag, reactor.SteffFlag, cmdData) && !this.m_info.check_flg)
		{
			result.isMiss = true;
			return true;
		}
		if ((reactor.SteffFlag & 2UL) != 0UL)
		{
			result.clearSteffFlag |= 2UL;
		}
		int paramElement = stEff.GetParamInt(0);
		int atkRate = stEff.GetParamInt(1);
		// A param 2 of 0 means the default critical chance of 5 percent; CalcConditionDamage adds
		// the actor's own critical rate on top.
		int criticalRate = (stEff.GetParamInt(2) == 0) ? 5 : stEff.GetParamInt(2);
		int element = 0;
		// Element priority is param 0, then the actor's attack element, else 0, which
		// CalcConditionDamage treats as no element.
		if (paramElement != 0)
		{
			element = paramElement;
		}
		else if (actor.AttackElement != 0)
		{
			element = (int)actor.AttackElement;
		}
		// Mask 31 covers indices 0 to 4, the range the loop walks. Each set bit gives the target a
		// chance of that status through CheckAtkStefff. The actor's stored value for that index is
		// the strength, there is no duration override (so the table limit time is used), and the
		// outside parameter battle_poison_rate (default 4) is the apply rate.
		if ((actor.AtkSteffFlg & 31UL) > 0UL)
		{
			int steffIdx;
			for (steffIdx = 0; steffIdx < 5; steffIdx++)
			{
				if ((actor.AtkSteffFlg & 1UL << (steffIdx & 63)) > 0UL)
				{
					float param = GameDataManager.OutSideParam.GetParam<float>("battle_poison_rate", false, 4f);
					this.CheckAtkStefff(steffIdx, actor.GetAttackStEffValue((uint)steffIdx), actor, reactor, 0f, param, ref result);
				}
			}
		}
		// Skill commands add the actor's skillUpRate as flat percentage points, e.g. 120 plus 15
		// gives 135 percent.
		if (cmdData.type == GDSBtlCmd.TYPE.SKILL)
		{
			atkRate += actor.m_baseStatus.skillUpRate;
		}
		result.attackElement = (GameDataCommon.ELEMENT)element;
		int damage = 0;
		// Enemy attackers use the rank-based formula with their DamageInfo. Any other attacker
		// uses the main/sub weapon formula with the target's resistance per attack type.
		if (BattleManager.IsEnemy(actor.charaId))
		{
			BattleStatus.BaseDamageInfo BaseDamageInfo = actor.m_baseStatus.DamageInfo;
			damage = this.CalcBaseDamage(actor.Atk, reactor.Def, BaseDamageInfo.AtkBaseDamage, BaseDamageInfo.RankRate, BaseDamageInfo.AtkRate, BaseDamageInfo.DmgRate, actor.m_baseStatus.AtkRank, reactor.m_baseStatus.DefRank, atkRate);
		}
		else
		{
			damage = this.CalcBaseDamage(actor, reactor, atkRate);
		}
		// Without run info the damage is not split across hits.
		if (cmdInfo != null)
		{
			int targetIndex = cmdInfo.SearchTargetIndex(reactor.charaId);
			damage = this.CalcAttackNumRate(cmdInfo, targetIndex, damage, cmdData);
		}
		damage = this.CalcConditionDamage(damage, element, criticalRate, actor, reactor, cmdData.IsForceHit(), ref result);
		// Target flag value 134217728 zeroes this effect's damage after all modifiers; hpDamage
		// still keeps what earlier effects added.
		if ((reactor.SteffFlag & 134217728UL) > 0UL)
		{
			damage = 0;
		}
		result.hpDamage += damage;
		// Adds to the running total in the same Result, then clamps; an earlier 9000 plus 2000 is
		// stored as 9999.
		result.hpDamage = Mathf.Clamp(result.hpDamage, -9999, 9999);
		int absorbHpRate = actor.m_baseStatus.absorbHpRate;
		if (absorbHpRate > 0)
		{
			// Only a positive actor rate overwrites the Result's fraction; 25 becomes 0.25.
			result.absorbHpRate = absorbHpRate / 100f;
		}
		// On lethal damage, the hit leaves exactly 1 HP if death is disabled for this target or
		// the endure roll succeeds. Random.Range(0, 100) gives 0 to 99, so endureOneHpRate 20 is a
		// 20 percent chance; with 50 HP and 60 damage, hpDamage becomes 49. Otherwise death
		// overrides any miss or guard flags.
		if (result.hpDamage >= reactor.Hp)
		{
			if (this.IsDisableDeathFlg(reactor) || reactor.m_baseStatus.endureOneHpRate > UnityEngine.Random.Range(0, 100))
			{
				result.hpDamage = reactor.Hp - 1;
			}
			else
			{
				result.isMiss = false;
				result.isGuard = false;
				result.isDeath = true;
			}
		}
		// Target flag value 8796093022208 reflects half of this effect's damage back on non-skill
		// commands. The amount is taken after guard and zeroing but not from the clamped total,
		// and it applies even when the target survives.
		if ((reactor.SteffFlag & 8796093022208UL) != 0UL && cmdData.type != GDSBtlCmd.TYPE.SKILL)
		{
			result.reflectHpDamage += (int)(damage * 0.5f);
		}
		return true;
	}

	/// <summary>
	/// Magic HP damage. PERFECT_AVOID makes it miss unless the command forces a hit. The element comes
	/// only from param 0, and there is no agility hit roll.
	/// </summary>
	public bool BtlStEffMagHpDamage()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.Data cmdData = this.m_info.cmdData;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData actor = this.m_info.actor;
		BattleCharaData reactor = this.m_info.reactor;
		BattleManager.RunCmdInfo cmdInfo = this.m_info.cmdInfo;
		result.isDamage = true;
		if ((cmdData == null || !cmdData.IsForceHit()) && (reactor.SteffFlag & BattleCharaData.GetSteffFlag(BattleCharaDataBase.STEFF.PERFECT_AVOID)) != 0UL)
		{
			result.isMiss = true;
			return true;
		}
		if ((reactor.SteffFlag & 2UL) != 0UL)
		{
			result.clearSteffFlag |= 2UL;
		}
		int paramElement = stEff.GetParamInt(0);
		int atkRate = stEff.GetParamInt(1);
		int criticalRate = (stEff.GetParamInt(2) == 0) ? 5 : stEff.GetParamInt(2);
		int element = 0;
		if (paramElement != 0)
		{
			element = paramElement;
		}
		result.attackElement = (GameDataCommon.ELEMENT)element;
		// Charging scales the rate before skillUpRate is added. One charge gives 1.2x and two or
		// more give 1.5x, so 100 becomes 120 or 150, truncated to int.
		if (cmdInfo != null && cmdInfo.chargeCount > 0U)
		{
			float chargeRate = 1.5f;
			if (cmdInfo.chargeCount == 1U)
			{
				chargeRate = 1.2f;
			}
			atkRate = (int)(atkRate * chargeRate);
		}
		if (cmdData.type == GDSBtlCmd.TYPE.SKILL)
		{
			atkRate += actor.m_baseStatus.skillUpRate;
		}
		BattleStatus.BaseDamageInfo BaseDamageInfo = actor.m_baseStatus.DamageInfo;
		// Only enemy targets apply their resistance at index GDSCharaParam.BTL_ATTACK_STATUS_NUM;
		// other targets use 1.
		float antiAtkRate = (!BattleManager.IsEnemy(reactor.charaId)) ? 1f : reactor.GetAntiAtkSts(GDSCharaParam.BTL_ATTACK_STATUS_NUM);
		int damage = 0;
		// Enemy targets use the simple Mag formula; other targets also use the actor's magic base
		// damage.
		if (BattleManager.IsEnemy(reactor.charaId))
		{
			damage = this.CalcBaseMagDamage(actor.Mag, atkRate, antiAtkRate);
		}
		else
		{
			damage = this.CalcBaseMagDamage(actor.Mag, BaseDamageInfo.MagAtkBaseDamage, actor.m_baseStatus.MagAtkRank, atkRate, antiAtkRate);
		}
		if (cmdInfo != null)
		{
			int targetIndex = cmdInfo.SearchTargetIndex(reactor.charaId);
			damage = this.CalcAttackNumRate(cmdInfo, targetIndex, damage, cmdData);
		}
		damage = this.CalcConditionDamage(damage, element, criticalRate, actor, reactor, cmdData.IsForceHit(), ref result);
		// Flag value 268435456 zeroes magic damage the way 134217728 does for physical damage.
		if ((reactor.SteffFlag & 268435456UL) > 0UL)
		{
			damage = 0;
		}
		result.hpDamage += damage;
		result.hpDamage = Mathf.Clamp(result.hpDamage, -9999, 9999);
		int absorbMpRate = actor.m_baseStatus.absorbMpRate;
		// Here the actor's absorbMpRate, not its HP rate, sets the MP absorb fraction.
		if (absorbMpRate > 0)
		{
			result.absorbMpRate = absorbMpRate / 100f;
		}
		if (result.hpDamage >= reactor.Hp)
		{
			if (this.IsDisableDeathFlg(reactor) || reactor.m_baseStatus.endureOneHpRate > UnityEngine.Random.Range(0, 100))
			{
				result.hpDamage = reactor.Hp - 1;
			}
			else
			{
				result.isMiss = false;
				result.isGuard = false;
				result.isDeath = true;
			}
		}
		// Magic reflection uses flag value 17592186044416 with the same half-damage rule for
		// non-skill commands.
		if ((reactor.SteffFlag & 17592186044416UL) != 0UL && cmdData.type != GDSBtlCmd.TYPE.SKILL)
		{
			result.reflectHpDamage += (int)(damage * 0.5f);
		}
		return true;
	}

	/// <summary>
	/// Damage as a percentage of the target's max HP, with no hit roll, critical or element. MaxHp
	/// 250 at 4 percent gives 10; MaxHp 20 at 4 percent gives 0, which is raised to the minimum of
	/// 1.
	/// </summary>
	public bool BtlStEffHpRateDamage()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData reactor = this.m_info.reactor;
		result.isDamage = true;
		int percent = stEff.GetParamInt(0);
		// The poison system command uses the rate CheckAtkStefff stored on the target when
		// poisoning it, replacing param 0 when that rate is positive.
		if (this.m_info.cmdData.cmdId == (uint)DEF_BTL_CMD_DEF.SYSTEM_POISON_DAMAGE && reactor.SteffPoisonApplyRate > 0f)
		{
			percent = (int)reactor.SteffPoisonApplyRate;
		}
		if (this.m_info.cmdData.cmdId == (uint)DEF_BTL_CMD_DEF.FORTUNE_BARAMAKI && BattleManager.IsGrandBossBattle())
		{
			percent = 5;
		}
		int damage = reactor.MaxHp * percent / 100;
		if (damage < 1)
		{
			damage = 1;
		}
		// Avoid and guard apply only to living targets.
		if (!reactor.isDeath)
		{
			// Flags already scheduled for clearing in this Result are ignored, so a guard removed
			// earlier in the same command no longer blocks.
			ulong remainSteffFlag = reactor.SteffFlag & ~result.clearSteffFlag;
			if (!this.m_info.cmdData.IsForceHit() && (reactor.SteffFlag & BattleCharaData.GetSteffFlag(BattleCharaDataBase.STEFF.PERFECT_AVOID)) != 0UL)
			{
				result.isMiss = true;
				return true;
			}
			// 384 combines the two flags BtlStEffGuardMode can set (128 and 256). An active guard
			// blocks everything except poison ticks.
			if ((remainSteffFlag & 384UL) != 0UL && this.m_info.cmdData.cmdId != (uint)DEF_BTL_CMD_DEF.SYSTEM_POISON_DAMAGE)
			{
				damage = 0;
				result.isGuard = true;
			}
		}
		// Per-command resistance comes after the minimum of 1, so a resistance of 0 can bring the
		// damage back to 0.
		damage = (int)(damage * reactor.GetAntiSkillParam(this.m_info.cmdData.cmdId));
		result.hpDamage += damage;
		result.hpDamage = Mathf.Clamp(result.hpDamage, -9999, 9999);
		if (result.hpDamage >= reactor.Hp)
		{
			if (this.IsDisableDeathFlg(reactor) || reactor.m_baseStatus.endureOneHpRate > UnityEngine.Random.Range(0, 100))
			{
				result.hpDamage = reactor.Hp - 1;
			}
			else
			{
				result.isMiss = false;
				result.isGuard = false;
				result.isDeath = true;
			}
		}
		return true;
	}

	/// <summary>
	/// Instant death. Param 0 is the percent chance, and 100 or more always kills unless death is
	/// disabled for the target. A success writes 999999, beyond the ±9999 clamp used elsewhere, and
	/// is marked critical; a failure is a miss.
	/// </summary>
	public bool BtlStEffDeath()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData reactor = this.m_info.reactor;
		result.isDamage = true;
		int deathRate = stEff.GetParamInt(0);
		if (!this.IsDisableDeathFlg(reactor) && (deathRate >= 100 || BattleManager.RandRange(0, 100) <= deathRate))
		{
			result.hpDamage = 999999;
			result.isGuard = false;
			result.isCritical = true;
			result.isDeath = true;
		}
		else
		{
			result.isMiss = true;
		}
		return true;
	}

	/// <summary>
	/// Heals a share of max HP by making hpDamage more negative. The percent is param 0 plus
	/// healUpRate for skills, spread around that centre by param 1. A rate of 30 with spread 10
	/// gives about 25 to 35; MaxHp 400 at 30 percent subtracts 120. Dead targets miss.
	/// </summary>
	public bool BtlStEffHpHeal()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.Data cmdData = this.m_info.cmdData;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData actor = this.m_info.actor;
		BattleCharaData reactor = this.m_info.reactor;
		if (!reactor.isDeath)
		{
			int healRate = stEff.GetParamInt(0);
			if (actor != null && cmdData.type == GDSBtlCmd.TYPE.SKILL)
			{
				healRate += actor.m_baseStatus.healUpRate;
			}
			int healSpread = stEff.GetParamInt(1);
			int healPercent = healRate + BattleManager.RandRange(0, healSpread) - healSpread / 2;
			result.isHeal = true;
			result.hpDamage -= (int)(reactor.MaxHp * (healPercent / 100f));
			result.hpDamage = Mathf.Clamp(result.hpDamage, -9999, 9999);
		}
		else
		{
			result.isMiss = true;
		}
		return true;
	}

	/// <summary>
	/// Same as BtlStEffHpHeal, applied to max MP, mpDamage and isMpHeal.
	/// </summary>
	public bool BtlStEffMpHeal()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.Data cmdData = this.m_info.cmdData;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData actor = this.m_info.actor;
		BattleCharaData reactor = this.m_info.reactor;
		if (!reactor.isDeath)
		{
			int healRate = stEff.GetParamInt(0);
			if (actor != null && cmdData.type == GDSBtlCmd.TYPE.SKILL)
			{
				healRate += actor.m_baseStatus.healUpRate;
			}
			int healSpread = stEff.GetParamInt(1);
			int healPercent = healRate + BattleManager.RandRange(0, healSpread) - healSpread / 2;
			result.isMpHeal = true;
			result.mpDamage -= (int)(reactor.MaxMp * (healPercent / 100f));
			result.mpDamage = Mathf.Clamp(result.mpDamage, -9999, 9999);
		}
		else
		{
			result.isMiss = true;
		}
		return true;
	}

	/// <summary>
	/// A param 0 of 0 selects flag value 256, and any other value selects 128. BtlStEffGuardBreak
	/// uses the same mapping to remove it.
	/// </summary>
	public bool BtlStEffGuardMode()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		int guardType = stEff.GetParamInt(0);
		ulong guardFlag = (guardType == 0L) ? 256UL : 128UL;
		result.applySteffFlag |= guardFlag;
		return true;
	}

	/// <summary>
	/// Only schedules flag value 1073741824; no duration or disable check is set here.
	/// </summary>
	public bool BtlStEffTimeLimitAttackMode()
	{
		this.m_info.result.applySteffFlag |= 1073741824UL;
		return true;
	}

	public bool BtlStEffProhibitAttackMode()
	{
		this.m_info.result.applySteffFlag |= 536870912UL;
		return true;
	}

	/// <summary>
	/// Schedules removal of the guard flag chosen by param 0. It also resets the target's
	/// isGuardClearWait, and the actor's isGuardBreaker when an actor exists, directly on the
	/// character data rather than through the Result.
	/// </summary>
	public bool BtlStEffGuardBreak()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData actor = this.m_info.actor;
		BattleCharaData reactor = this.m_info.reactor;
		int guardType = stEff.GetParamInt(0);
		ulong guardFlag = (guardType == 0L) ? 256UL : 128UL;
		result.clearSteffFlag |= guardFlag;
		reactor.isGuardClearWait = false;
		if (actor != null)
		{
			actor.isGuardBreaker = false;
		}
		return true;
	}

	/// <summary>
	/// Runs on dead targets, or on living ones when param 2 is nonzero; other living targets miss.
	/// HP and MP regain param 0 and param 1 percent of their max, with healUpRate added to both for
	/// skills; MaxHp 300 at 50 percent subtracts 150. isRevival is set only for a target that was
	/// dead, and no clamp is applied.
	/// </summary>
	public bool BtlStEffRevival()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.Data cmdData = this.m_info.cmdData;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData actor = this.m_info.actor;
		BattleCharaData reactor = this.m_info.reactor;
		result.isHeal = true;
		if (reactor.isDeath || stEff.GetParamInt(2) != 0)
		{
			int hpRate = stEff.GetParamInt(0);
			int mpRate = stEff.GetParamInt(1);
			if (actor != null && cmdData.type == GDSBtlCmd.TYPE.SKILL)
			{
				hpRate += actor.m_baseStatus.healUpRate;
				mpRate += actor.m_baseStatus.healUpRate;
			}
			int hpHeal = reactor.MaxHp * hpRate / 100;
			int mpHeal = reactor.MaxMp * mpRate / 100;
			result.isHeal = true;
			result.isMpHeal = true;
			result.hpDamage -= hpHeal;
			result.mpDamage -= mpHeal;
			if (reactor.isDeath)
			{
				result.isRevival = true;
			}
		}
		else
		{
			result.isMiss = true;
		}
		return true;
	}

	/// <summary>
	/// Sets only isDamage and isNoPopDamage.
	/// </summary>
	public bool BtlStEffPiyoriDamage()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		result.isDamage = true;
		result.isNoPopDamage = true;
		return true;
	}

	/// <summary>
	/// Takes gold from the player's battle result money, not from the target. Param 0 is the amount
	/// and param 1 a spread around it. The running throw_gold total is capped at the player's
	/// money: with 100 money, 80 already thrown and 30 rolled, the total reaches 110, so gold drops
	/// by 10 to 20. No Result field is touched.
	/// </summary>
	public bool BtlStEffGoldDamage()
	{
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		int gold = stEff.GetParamInt(0);
		int goldSpread = stEff.GetParamInt(1);
		if (goldSpread != 0)
		{
			gold += BattleManager.RandRange(0, goldSpread) - goldSpread / 2;
		}
		if (gold < 0)
		{
			gold = 1;
		}
		BattleManager.GetResultInfoForNetwork().throw_gold += gold;
		if (PlayDataManager.PlayerData.Money - BattleManager.GetResultInfoForNetwork().throw_gold <= 0)
		{
			int remainMoney = PlayDataManager.PlayerData.Money - BattleManager.GetResultInfoForNetwork().throw_gold;
			gold += remainMoney;
			if (gold < 0)
			{
				gold = 0;
			}
		}
		BattleManager.AddBtlResultMoney(-gold);
		return true;
	}

	/// <summary>
	/// Steal attempt. Param 0 is the percent chance, and 100 or more always succeeds. On success
	/// one item is drawn from the target's drop list; an item id of 0 still counts as a miss.
	/// </summary>
	public bool BtlStEffGetItem()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		result.isDamage = true;
		result.isNoPopDamage = true;
		int stealRate = stEff.GetParamInt(0);
		if (stealRate >= 100 || BattleManager.RandRange(0, 100) < stealRate)
		{
			BattleStatus baseStatusData = this.m_info.reactor.m_baseStatus;
			result.getItemId = GDSEncountConfig.LotDropItem(baseStatusData.DropItemList, null, GDSEncountConfig.DROP_ITEM.TYPE_FEVER, 0).item_id;
			result.isMiss = (result.getItemId == 0u);
		}
		else
		{
			result.isMiss = true;
		}
		return true;
	}

	/// <summary>
	/// The only effect here that can return false, which it does during attack fever and which
	/// InvokeStatusEffect passes back. Otherwise param 0 replaces selectMedal's default of -1.
	/// </summary>
	public bool BtlStEffLotMedal()
	{
		if (BattleManager.IsAttackFever())
		{
			return false;
		}
		this.m_info.result.selectMedal = this.m_info.stEff.GetParamInt(0);
		return true;
	}

	/// <summary>
	/// Applies a status by index from param 0. Indices 0 to 4 roll in CheckAtkStefff, a negative
	/// index picks one of those five at random, and 5 and above apply directly without a roll.
	/// Params 1 to 3 are the strength, a duration override and an apply rate.
	/// </summary>
	public bool BtlStEffAbnormal()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		// When an earlier effect in this Result missed, no status is applied.
		if (result.isMiss)
		{
			Debug.Log("BtlStEffAbnormal[Miss]");
			return true;
		}
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		// Characters are fetched from BattleManager by id rather than taken from Info, so counts
		// and durations are written to BattleManager's records.
		BattleCharaData actorData = BattleManager.GetBattleData(this.m_info.actor.charaId);
		BattleCharaData reactorData = BattleManager.GetBattleData(this.m_info.reactor.charaId);
		int steffIdx = stEff.GetParamInt(0);
		int attackParam = stEff.GetParamInt(1);
		float overTime = stEff.GetParamInt(2);
		float applyRate = stEff.GetParamInt(3);
		if (steffIdx < 0)
		{
			// Random.Range with ints excludes the upper bound, giving 0 to 4.
			steffIdx = UnityEngine.Random.Range(0, 5);
		}
		else if (steffIdx >= 5)
		{
			// On this path only the table's disable flags can block the status; no guard,
			// resistance or roll applies. A non-positive param 2 uses the table limit time, which
			// is doubled when the actor has the long-time bit for this flag.
			ulong steffFlag = 1UL << steffIdx;
			GDSStEffData.SteffCheckFlg steffCheckFlg = GameDataManager.StEffectData.SearchStEffCheckFlg(steffFlag);
			bool isDisabled = GameDataManager.StEffectData.CheckDisableFlag(steffFlag, reactorData.SteffFlag);
			if (steffCheckFlg == null || (reactorData.SteffFlag & steffCheckFlg.DisableFlg) <= 0UL)
			{
				result.applySteffFlag |= steffFlag;
				GDSStEffData.StEffData stEffData = GameDataManager.StEffectData.SearchStEffData(steffFlag);
				float limitTime = (overTime <= 0f) ? stEffData.limit_time : overTime;
				if ((actorData.AtkLongTimeSteffFlg & steffFlag) > 0UL)
				{
					limitTime *= 2f;
				}
				reactorData.SetSteffInfo(steffFlag, limitTime, (int)applyRate, 0, 0);
				if (steffCheckFlg != null)
				{
					result.clearSteffFlag |= steffCheckFlg.ClearFlg;
					Debug.Log("Check Steff Flg is Clear Steff:" + steffCheckFlg.ClearFlg);
				}
			}
			return true;
		}
		// Guard breakers and stealers are immune to the indices whose bits are in 390, that is 6 |
		// 384 (values 2, 4, 128 and 256). Every other index still rolls.
		if (!reactorData.isGuardBreaker && !reactorData.isStealer)
		{
			this.CheckAtkStefff(steffIdx, attackParam, actorData, reactorData, overTime, applyRate, ref result);
		}
		else if ((reactorData.isGuardBreaker || reactorData.isStealer) && (390L & 1L << steffIdx) == 0L)
		{
			this.CheckAtkStefff(steffIdx, attackParam, actorData, reactorData, overTime, applyRate, ref result);
		}
		return true;
	}

	/// <summary>
	/// Schedules removal of one status by index, or of all five indices 0 to 4 (mask 31) when param
	/// 0 is negative. It never misses.
	/// </summary>
	public bool BtlStEffHealAbnormal()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		result.isHeal = true;
		int steffIdx = stEff.GetParamInt(0);
		if (steffIdx >= 0)
		{
			result.clearSteffFlag |= 1UL << steffIdx;
		}
		else
		{
			result.clearSteffFlag |= 31UL;
		}
		return true;
	}

	/// <summary>
	/// Raises a stat, with param 0 counting from 1: 1 to 4 pick one stat, larger values pick all
	/// four. Each stat's flag is 512 shifted by its index (512 to 4096). If the target holds a flag
	/// the table lists as cleared by the new one, that flag is removed and no raise is applied, so
	/// the two cancel instead of stacking.
	/// </summary>
	public bool BtlStEffStsUp()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		if (result.isMiss)
		{
			Debug.Log("BtlStEffStsUp[Miss]");
			return true;
		}
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData battleData = BattleManager.GetBattleData(this.m_info.reactor.charaId);
		int stsIndex = stEff.GetParamInt(0) - 1;
		// Params 1 and 2 are the rate, cast to byte, and the duration passed to SetReserveStsRate.
		byte rate = (byte)stEff.GetParamInt(1);
		float over = stEff.GetParamInt(2);
		if (stsIndex < 4)
		{
			ulong steff_flg = 512UL << (stsIndex & 63);
			if (GameDataManager.StEffectData.CheckDisableFlag(steff_flg, battleData.SteffFlag))
			{
				return true;
			}
			ulong clearFlag = GameDataManager.StEffectData.GetClearFlag(steff_flg);
			if ((battleData.SteffFlag & clearFlag) > 0UL)
			{
				result.clearSteffFlag |= clearFlag;
			}
			else
			{
				result.applySteffFlag |= steff_flg;
				battleData.SetReserveStsRate(stsIndex, true, rate, over);
			}
		}
		else
		{
			// Stats whose flag is disabled are skipped one by one; the rest are handled as in the
			// single case.
			for (int i = 0; i < 4; i++)
			{
				ulong steff_flg2 = 512UL << (i & 63);
				if (GameDataManager.StEffectData.CheckDisableFlag(steff_flg2, battleData.SteffFlag))
				{
					continue;
				}
				ulong clearFlag2 = GameDataManager.StEffectData.GetClearFlag(steff_flg2);
				if ((battleData.SteffFlag & clearFlag2) > 0UL)
				{
					result.clearSteffFlag |= clearFlag2;
				}
				else
				{
					result.applySteffFlag |= steff_flg2;
					battleData.SetReserveStsRate(i, true, rate, over);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Lowering counterpart of BtlStEffStsUp: its flags run from 8192 to 65536, and
	/// SetReserveStsRate receives false.
	/// </summary>
	public bool BtlStEffStsDown()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		if (result.isMiss)
		{
			Debug.Log("BtlStEffStsDown[Miss]");
			return true;
		}
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData battleData = BattleManager.GetBattleData(this.m_info.reactor.charaId);
		int stsIndex = stEff.GetParamInt(0) - 1;
		byte rate = (byte)stEff.GetParamInt(1);
		float over = stEff.GetParamInt(2);
		GDSStEffData stEffectData = GameDataManager.StEffectData;
		if (stsIndex < 4)
		{
			ulong steff_flg = 8192UL << (stsIndex & 63);
			if (stEffectData.CheckDisableFlag(steff_flg, battleData.SteffFlag))
			{
				return true;
			}
			ulong clearFlag = stEffectData.GetClearFlag(steff_flg);
			if ((battleData.SteffFlag & clearFlag) > 0UL)
			{
				result.clearSteffFlag |= clearFlag;
			}
			else
			{
				result.applySteffFlag |= steff_flg;
				battleData.SetReserveStsRate(stsIndex, false, rate, over);
			}
		}
		else
		{
			for (int i = 0; i < 4; i++)
			{
				ulong steff_flg2 = 8192UL << (i & 63);
				if (stEffectData.CheckDisableFlag(steff_flg2, battleData.SteffFlag))
				{
					continue;
				}
				ulong clearFlag2 = stEffectData.GetClearFlag(steff_flg2);
				if ((battleData.SteffFlag & clearFlag2) > 0UL)
				{
					result.clearSteffFlag |= clearFlag2;
				}
				else
				{
					result.applySteffFlag |= steff_flg2;
					battleData.SetReserveStsRate(i, false, rate, over);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Removes both the raise flag (512 shifted) and the step-up flag (4294967296 shifted) of one
	/// stat, or of all four when param 0 is outside 1 to 4. 7680 is 512+1024+2048+4096, and
	/// 64424509440 is 4294967296 times 15.
	/// </summary>
	public bool BtlStEffStsUpClear()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		if (result.isMiss)
		{
			Debug.Log("BtlStEffStsUpClear[Miss]");
			return true;
		}
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData battleData = BattleManager.GetBattleData(this.m_info.reactor.charaId);
		int stsIndex = stEff.GetParamInt(0) - 1;
		if (stsIndex >= 0 && stsIndex < 4)
		{
			result.clearSteffFlag |= 512UL << (stsIndex & 63);
			result.clearSteffFlag |= 4294967296UL << (stsIndex & 63);
		}
		else
		{
			result.clearSteffFlag |= 7680UL;
			result.clearSteffFlag |= 64424509440UL;
		}
		return true;
	}

	/// <summary>
	/// Param 0 picks the state: 0 ATK_PERFECT_GUARD, 1 MAGATK_PERFECT_GUARD, 2
	/// ABNORMAL_PERFECT_GUARD, 3 PERFECT_AVOID. Applying it also schedules removal of the flags the
	/// table lists as cleared by it. Param 1 is the duration, and 0 or less means the table limit
	/// time.
	/// </summary>
	public bool BtlStEffPerfectGuardState()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData reactor = this.m_info.reactor;
		int guardKind = stEff.GetParamInt(0);
		int duration = stEff.GetParamInt(1);
		ulong steffFlag = 0UL;
		switch (guardKind)
		{
		case 0:
			steffFlag = BattleCharaData.GetSteffFlag(BattleCharaDataBase.STEFF.ATK_PERFECT_GUARD);
			break;
		case 1:
			steffFlag = BattleCharaData.GetSteffFlag(BattleCharaDataBase.STEFF.MAGATK_PERFECT_GUARD);
			break;
		case 2:
			steffFlag = BattleCharaData.GetSteffFlag(BattleCharaDataBase.STEFF.ABNORMAL_PERFECT_GUARD);
			break;
		case 3:
			steffFlag = BattleCharaData.GetSteffFlag(BattleCharaDataBase.STEFF.PERFECT_AVOID);
			break;
		}
		if (GameDataManager.StEffectData.CheckDisableFlag(steffFlag, reactor.SteffFlag))
		{
			return true;
		}
		result.applySteffFlag |= steffFlag;
		result.clearSteffFlag |= GameDataManager.StEffectData.GetClearFlag(steffFlag);
		GDSStEffData.StEffData stEffData = GameDataManager.StEffectData.SearchStEffData(steffFlag);
		reactor.SetSteffInfo(steffFlag, ((duration <= 0) ? stEffData.limit_time : duration), 0, 0, 0);
		return true;
	}

	/// <summary>
	/// Creates a monster only while GetActiveCharaNum(true) is below 3, picking a random id from
	/// the actor's AddMonsterList. With a null list nothing is created and the result is not a
	/// miss; at 3 or more active characters it misses.
	/// </summary>
	public bool BtlStEffAddEnemy()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		BattleCharaData actor = this.m_info.actor;
		uint activeCharaNum = BattleManager.GetActiveCharaNum(true);
		if (activeCharaNum < 3U)
		{
			if (actor.m_baseStatus.AddMonsterList != null)
			{
				int monsterCount = actor.m_baseStatus.AddMonsterList.Length;
				result.createMonsterId = actor.m_baseStatus.AddMonsterList[UnityEngine.Random.Range(0, monsterCount)];
			}
		}
		else
		{
			result.isMiss = true;
		}
		return true;
	}

	/// <summary>
	/// Sets the HP absorb fraction from param 0 with a spread from param 1; 20 and 10 give about
	/// 0.15 to 0.25. The larger of this and any rate already in the Result is kept.
	/// </summary>
	public bool BtlStEffHpAbsorb()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		if (result.isMiss)
		{
			Debug.Log("BtlStEffHpAbsorb[Miss]");
			return true;
		}
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		int baseAbsorbRate = stEff.GetParamInt(0);
		int absorbSpread = stEff.GetParamInt(1);
		float absorbRate = (baseAbsorbRate + BattleManager.RandRange(0, absorbSpread) - absorbSpread / 2) / 100f;
		result.absorbHpRate = ((result.absorbHpRate < absorbRate) ? absorbRate : result.absorbHpRate);
		return true;
	}

	/// <summary>
	/// Same as BtlStEffHpAbsorb, but for absorbMpRate.
	/// </summary>
	public bool BtlStEffMpAbsorb()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		if (result.isMiss)
		{
			Debug.Log("BtlStEffMpAbsorb[Miss]");
			return true;
		}
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		int baseAbsorbRate = stEff.GetParamInt(0);
		int absorbSpread = stEff.GetParamInt(1);
		float absorbRate = (baseAbsorbRate + BattleManager.RandRange(0, absorbSpread) - absorbSpread / 2) / 100f;
		result.absorbMpRate = ((result.absorbMpRate < absorbRate) ? absorbRate : result.absorbMpRate);
		return true;
	}

	/// <summary>
	/// Full restore that subtracts max HP and max MP from the totals without clamping and schedules
	/// removal of a fixed set of status flags. It applies whether or not the target is dead.
	/// </summary>
	public bool BtlStEffHealAll()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.Data cmdData = this.m_info.cmdData;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData reactor = this.m_info.reactor;
		result.isHeal = true;
		result.isMpHeal = true;
		result.hpDamage -= reactor.MaxHp;
		result.mpDamage -= reactor.MaxMp;
		result.clearSteffFlag |= 8246467354751UL;
		return true;
	}

	/// <summary>
	/// Starts a step-up for one stat (param 0 from 1 to 4) or for all four, using flag 4294967296
	/// shifted by the index. A stat that already carries its step flag is left alone, so a repeat
	/// does not restart it. There is no disable or clear-flag check here. Param 1 is a float rate,
	/// and params 2 and 3 are the span and duration.
	/// </summary>
	public bool BtlStEffStsStepUp()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		if (result.isMiss)
		{
			Debug.Log("BtlStEffStsStepUp[Miss]");
			return true;
		}
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData battleData = BattleManager.GetBattleData(this.m_info.reactor.charaId);
		int stsIndex = stEff.GetParamInt(0) - 1;
		float rate = stEff.GetParamFloat(1);
		float spanTime = stEff.GetParamInt(2);
		float duration = stEff.GetParamInt(3);
		GDSStEffData stEffectData = GameDataManager.StEffectData;
		if (stsIndex < 4)
		{
			ulong stepFlag = 4294967296UL << stsIndex;
			if ((battleData.SteffFlag & stepFlag) <= 0UL)
			{
				result.applySteffFlag |= 4294967296UL << (stsIndex & 63);
				battleData.SetStsStepRate(stsIndex, rate, spanTime, duration);
			}
		}
		else
		{
			for (int i = 0; i < 4; i++)
			{
				ulong stepFlag = 4294967296UL << i;
				if ((battleData.SteffFlag & stepFlag) <= 0UL)
				{
					result.applySteffFlag |= stepFlag;
					battleData.SetStsStepRate(i, rate, spanTime, duration);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Sets the target's actIntervalRate from float param 0 at once and registers flag value
	/// 68719476736 with param 1 as its duration. A disabled flag blocks both steps. A duration of 0
	/// is not replaced by the table limit time.
	/// </summary>
	public bool BtlStEffChangeActNextTime()
	{
		BattleStatusEffect.Result result = this.m_info.result;
		GDSBtlCmd.StEff stEff = this.m_info.stEff;
		BattleCharaData battleData = BattleManager.GetBattleData(this.m_info.reactor.charaId);
		float actIntervalRate = stEff.GetParamFloat(0);
		float duration = stEff.GetParamInt(1);
		if (GameDataManager.StEffectData.CheckDisableFlag(68719476736UL, battleData.SteffFlag))
		{
			return true;
		}
		battleData.actIntervalRate = actIntervalRate;
		battleData.SetSteffInfo(68719476736UL, duration, 0, 0, 0);
		result.applySteffFlag |= 68719476736UL;
		return true;
	}

	/// <summary>
	/// Formula for enemy attackers. The rank difference is squared with its sign kept: rank 3
	/// against rank 5 with rank rate 0.01 gives 1 - 4 × 0.01 = 0.96. Base damage gets a ±10 percent
	/// roll and that scale, plus (scaled atk minus def) × dmg rate. The command rate in percent is
	/// then applied, with a minimum of 1.
	/// </summary>
	private int CalcBaseDamage(int _atk_param, int _def_param, int _base_damage, float _rank_rate, float _atk_coeff, float _dmg_rate, float _atk_rank, float _def_rank, float _cmd_atk_rate)
	{
		float rankDiff = _atk_rank - _def_rank;
		float rankSign = (rankDiff < 0f) ? -1f : 1f;
		float rankScale = 1f + rankSign * (rankDiff * rankDiff) * _rank_rate;
		int statDiff = (int)(_atk_param * _atk_coeff) - _def_param;
		int damage = (int)(_base_damage * (1f + UnityEngine.Random.Range(-0.1f, 0.1f)) * rankScale + statDiff * _dmg_rate);
		damage = (int)(damage * (_cmd_atk_rate / 100f));
		if (damage < 1)
		{
			damage = 1;
		}
		return damage;
	}

	/// <summary>
	/// Formula for other attackers: main weapon damage plus half the sub weapon damage, each scaled
	/// by the target's resistance to that attack type. Main 200 and sub 100 at rate 150 give (200 +
	/// 50) × 1.5 = 375. The minimum of 1 is applied only to this total.
	/// </summary>
	private int CalcBaseDamage(BattleCharaData _actor, BattleCharaData _reactor, float _cmd_atk_rate)
	{
		int mainDamage = this.CalcBaseStatusDamage(_actor.AtkMain, _actor.AddAtk, _reactor.Def, _reactor.GetAntiAtkSts((int)_actor.AtkMainType));
		int subDamage = this.CalcBaseStatusDamage(_actor.AtkSub, _actor.AddAtk, _reactor.Def, _reactor.GetAntiAtkSts((int)_actor.AtkSubType));
		int damage = (int)(mainDamage + subDamage * 0.5f);
		damage = (int)(damage * (_cmd_atk_rate / 100f));
		if (damage < 1)
		{
			damage = 1;
		}
		return damage;
	}

	/// <summary>
	/// Coefficients come from BattleDamageParam. Base × a 0.9 to 1.1 roll, plus the attack terms,
	/// minus defence, then × damage_coeff × 2/3 and × the resistance rate. Base 100 at roll 1.0,
	/// status 50 × 2, add 10 × 1, def 40 and damage_coeff 3 give (100 + 100 + 10 - 40) × 3 × 2/3 =
	/// 340. There is no lower bound here.
	/// </summary>
	private int CalcBaseStatusDamage(int _atk_status, int _atk_add, int _def, float _def_rate = 1f)
	{
		int damage = 0;
		int base_damage = GameDataManager.BattleDamageParam.DamageCoeffInfoParam.base_damage;
		int atk_coeff = GameDataManager.BattleDamageParam.DamageCoeffInfoParam.atk_coeff;
		int add_atk_coeff = GameDataManager.BattleDamageParam.DamageCoeffInfoParam.add_atk_coeff;
		int damage_coeff = GameDataManager.BattleDamageParam.DamageCoeffInfoParam.damage_coeff;
		damage = (int)((base_damage * UnityEngine.Random.Range(0.9f, 1.1f) + (_atk_status * atk_coeff + _atk_add * add_atk_coeff) - _def) * damage_coeff * 0.666666686f);
		return (int)(damage * _def_rate);
	}

	/// <summary>
	/// Used when the target is not an enemy. The actor's magic base damage gets a ±10 percent roll,
	/// and half of it is added to 4 × Mag: Mag 30 and base 100 give 120 + 50 = 170. The resistance
	/// and command rates follow, with a minimum of 1.
	/// </summary>
	private int CalcBaseMagDamage(int _atk_param, int _base_damage, float _atk_rank, float _cmd_atk_rate, float _def_rate)
	{
		int damage = (int)(_base_damage * (1f + UnityEngine.Random.Range(-0.1f, 0.1f)));
		damage = (int)((_atk_param * 4 + damage / 2) * _def_rate);
		damage = (int)(damage * (_cmd_atk_rate / 100f));
		if (damage < 1)
		{
			damage = 1;
		}
		return damage;
	}

	/// <summary>
	/// Used against enemies: (Mag + 4) × 4 × resistance, so Mag 30 at resistance 1 gives 136. The
	/// command rate follows, with a minimum of 1 and no random roll.
	/// </summary>
	private int CalcBaseMagDamage(int _atk_param, float _cmd_atk_rate, float _def_rate)
	{
		int damage = 0;
		damage = (int)((_atk_param + 4f) * 4f * _def_rate);
		damage = (int)(damage * (_cmd_atk_rate / 100f));
		if (damage < 1)
		{
			damage = 1;
		}
		return damage;
	}

	/// <summary>
	/// Splits one total across a multi-hit command for each target, keeping the state in
	/// info.target. The first hit records its damage as the total. Each hit before the last gets
	/// total × (1/hitNum + a roll of -0.1 to 0.05), and the last gets the remainder: with hitNum 3
	/// and total 300, two hits of 90 leave 120. Later _damage values are ignored. A single-hit
	/// command, or a call past hitNum, returns _damage unchanged.
	/// </summary>
	private int CalcAttackNumRate(BattleManager.RunCmdInfo info, int _targetIndex, int _damage, GDSBtlCmd.Data _data)
	{
		int result = _damage;
		if (info != null && _targetIndex >= 0)
		{
			uint dmgHitCount = info.target[_targetIndex].dmgHitCount;
			if (dmgHitCount < info.hitNum)
			{
				info.target[_targetIndex].dmgHitCount += 1U;
				if (dmgHitCount == 0U)
				{
					info.target[_targetIndex].totalDamage = _damage;
				}
				if (info.hitNum > 1U)
				{
					if (dmgHitCount + 1U < info.hitNum)
					{
						float d = 1f / info.hitNum + BattleManager.RandRange(-0.1f, 0.05f);
						result = (int)(info.target[_targetIndex].totalDamage * d);
						info.target[_targetIndex].nowTotalDamage += result;
					}
					else
					{
						result = info.target[_targetIndex].totalDamage - info.target[_targetIndex].nowTotalDamage;
						info.target[_targetIndex].nowTotalDamage = info.target[_targetIndex].totalDamage;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Hit order: forced hit, then a conditional forced hit, then PERFECT_AVOID (always misses), then a
	/// null command (always hits), then an agility roll.
	/// </summary>
	private bool CheckHit(int _act_agi, int _react_agi, ulong _steff_flg, ulong _reactor_steff_flg, GDSBtlCmd.Data _data)
	{
		if (_data != null && _data.IsForceHit())
		{
			return true;
		}
		if (_data != null && _data.IsCondAttrForceHit(_reactor_steff_flg))
		{
			return true;
		}
		if ((_reactor_steff_flg & BattleCharaData.GetSteffFlag(BattleCharaDataBase.STEFF.PERFECT_AVOID)) != 0UL)
		{
			return false;
		}
		if (_data == null)
		{
			return true;
		}
		// The coefficient is DebugParam.BattleHitRateValue read as a percent. With value 235,
		// agility 40 against 100 gives round(40 × 2.35 / 100 × 100) = 94, capped at 100.
		float hitRateCoeff = 2.35f;
		hitRateCoeff = DebugParam.BattleHitRateValue * 0.01f;
		int hitRate = Mathf.Min(Mathf.RoundToInt(_act_agi * hitRateCoeff / _react_agi * 100f), 100);
		// Attacker flag value 16 halves the rate by integer division, so 94 becomes 47.
		if ((_steff_flg & 16UL) != 0UL)
		{
			hitRate /= 2;
		}
		if (_data != null)
		{
			// Both guard-break skills always hit unless PERFECT_AVOID already returned false.
			if (_data.cmdId == (uint)DEF_BTL_CMD_DEF.SKILL_GUARD_BREAK || _data.cmdId == (uint)DEF_BTL_CMD_DEF.SKILL_RED_GUARD_BREAK)
			{
				hitRate = 100;
			}
		}
		return BattleManager.RandRange(0, 100) <= hitRate;
	}

	/// <summary>
	/// The steps run in this order: critical roll (double damage), actor and target element
	/// multipliers, first matching monster-type bonus, first matching dungeon bonus for the current
	/// map, per-command resistance, then guard. Each step truncates to int. For example, 100 with a
	/// critical, element 1.5 and resistance 0.5 gives 200, then 300, then 150.
	/// </summary>
	private int CalcConditionDamage(int _damage, int _atk_element, int _critical_rate, BattleCharaData _actor, BattleCharaData _reactor, bool _force_hit, ref BattleStatusEffect.Result _result)
	{
		int damage = _damage;
		int criticalRate = _critical_rate + _actor.m_baseStatus.criticalRate;
		_result.isCritical = (BattleManager.RandRange(0, 100) < criticalRate);
		damage *= ((!_result.isCritical) ? 1 : 2);
		// Element values start at 1, so element 3 reads attribute index 2.
		if (_atk_element != 0)
		{
			damage = (int)(damage * _actor.GetAtkAttribute((uint)(_atk_element - 1)));
			damage = (int)(damage * _reactor.GetAntiAttribute((uint)(_atk_element - 1)));
		}
		// Monster-type and dungeon bonuses apply only against enemies and add param percent: 20
		// turns 150 into 180.
		if (BattleManager.IsEnemy(_reactor.charaId) && _actor.DmgUpMonsterTypeList != null)
		{
			int i;
			for (i = 0; i < _actor.DmgUpMonsterTypeList.Length; i++)
			{
				if ((int)BattleManager.GetEnemyMonsterType(_reactor.charaId) == _actor.DmgUpMonsterTypeList[i].type)
				{
					BattleStatus.DamageUpMonster damageUpMonster = _actor.DmgUpMonsterTypeList[i];
					damage = (int)(damage * (1f + damageUpMonster.param / 100f));
					break;
				}
			}
		}
		if (BattleManager.IsEnemy(_reactor.charaId) && _actor.DmgUpDungeonList != null)
		{
			int j;
			for (j = 0; j < _actor.DmgUpDungeonList.Length; j++)
			{
				if ((ulong)_actor.DmgUpDungeonList[j].map_id == (ulong)((long)PlayDataManager.PlayerData.CurMapID))
				{
					BattleStatus.DamageUpDungeon damageUpDungeon = _actor.DmgUpDungeonList[j];
					damage = (int)(damage * (1f + damageUpDungeon.param / 100f));
					break;
				}
			}
		}
		float antiSkillParam = _reactor.GetAntiSkillParam(this.m_info.cmdData.cmdId);
		damage = (int)(damage * antiSkillParam);
		if (!_reactor.isDeath)
		{
			ulong remainSteffFlag = _reactor.SteffFlag & ~_result.clearSteffFlag;
			// The natural guard chance is 30% plus the target's shieldRate. A roll above 0.7 -
			// shieldRate/100 guards for half damage. Bits 1 and 2 prevent this guard.
			float guardThreshold = 0.7f - _reactor.m_baseStatus.shieldRate / 100f;
			// An active guard flag that is not already being cleared in this Result blocks all
			// damage, even on a forced hit.
			if ((remainSteffFlag & 384UL) != 0UL)
			{
				damage = 0;
				_result.isGuard = true;
			}
			else if (_reactor.isEnableGuard && (_reactor.SteffFlag & 6UL) == 0UL && BattleManager.RandRange(0f, 1f) > guardThreshold && !_force_hit)
			{
				damage /= 2;
				_result.isGuard = true;
			}
		}
		return damage;
	}

	/// <summary>
	/// Rolls one status index onto the target. The chance is the strength (param × target
	/// resistance) minus a third of it for each time the target already had this status: 60 gives
	/// 60, 40, 20, then 0 after three. The bit goes into cmdApplySteffFlag before any block, so it
	/// marks an attempt, not a success.
	/// </summary>
	private void CheckAtkStefff(int _steff_idx, int _attack_param, BattleCharaData _actor, BattleCharaData _reactor, float _wright_over_time, float _apply_rate, ref BattleStatusEffect.Result _result)
	{
		float antiStEffValue = _reactor.GetAntiStEffValue((uint)_steff_idx);
		int steffCnt = _reactor.GetSteffCnt(_steff_idx);
		int hitPercent = 0;
		ulong steffFlag = 1UL << _steff_idx;
		int attackValue = (int)(_attack_param * antiStEffValue);
		hitPercent = attackValue - (int)(attackValue / 3f * steffCnt);
		if (hitPercent <= 0)
		{
			hitPercent = 0;
		}
		_result.cmdApplySteffFlag |= steffFlag;
		ulong remainSteffFlag = _reactor.SteffFlag & ~_result.clearSteffFlag;
		// An active guard (384) blocks the status but keeps the attempt recorded.
		if ((remainSteffFlag & 384UL) != 0UL)
		{
			return;
		}
		GDSStEffData.SteffCheckFlg steffCheckFlg = GameDataManager.StEffectData.SearchStEffCheckFlg(steffFlag);
		if (steffCheckFlg != null && (_reactor.SteffFlag & steffCheckFlg.DisableFlg) > 0UL)
		{
			Debug.Log(string.Concat(new object[]
			{
				"[CHECK_STEFF]Flg is Disable Steff:",
				(BattleCharaDataBase.STEFF)steffFlag,
				":",
				steffCheckFlg.DisableFlg
			}));
			return;
		}
		// Success applies the flag, copies all of the actor's long-time flags into the Result and
		// raises the target's count. For index 0 it also stores a positive apply rate as
		// SteffPoisonApplyRate, which BtlStEffHpRateDamage reads later.
		if (hitPercent >= 100 || BattleManager.RandRange(0, 100) < hitPercent)
		{
			_result.applySteffFlag |= steffFlag;
			_result.applyLongTimeSteffFlag |= _actor.AtkLongTimeSteffFlg;
			_reactor.AddSteffCnt(_steff_idx);
			if (_steff_idx + 1 == 1 && _apply_rate > 0f)
			{
				_reactor.SteffPoisonApplyRate = _apply_rate;
			}
			Debug.Log(string.Concat(new object[]
			{
				"[APPLY_STEFF]",
				(BattleCharaDataBase.STEFF)steffFlag,
				"[NUM]",
				steffCnt + 1
			}));
			if (steffCheckFlg != null)
			{
				_result.clearSteffFlag |= steffCheckFlg.ClearFlg;
				Debug.Log(string.Concat(new object[]
				{
					"[CHECK_STEFF]Flg is Clear Steff:",
					(BattleCharaDataBase.STEFF)steffFlag,
					":",
					steffCheckFlg.ClearFlg
				}));
			}
			GDSStEffData.StEffData stEffData = GameDataManager.StEffectData.SearchStEffData(steffFlag);
			// A positive duration override wins over the table limit time. Either one is doubled
			// when the actor has the long-time bit for this index, e.g. 10 becomes 20.
			float limitTime = (_wright_over_time <= 0f) ? stEffData.limit_time : _wright_over_time;
			if ((_actor.AtkLongTimeSteffFlg & steffFlag) > 0UL)
			{
				limitTime *= 2f;
			}
			_reactor.SetSteffInfo(1UL << _steff_idx, limitTime, (int)_apply_rate, 0, 0);
		}
	}

	/// <summary>
	/// True when lethal damage must leave the target at 1 HP. That holds when the target is a guard
	/// breaker or stealer, a fairy roulette is starting or playing, a combo is playing with the
	/// target as the current character, an escape is playing, or the phase is changing.
	/// BtlStEffDeath misses in the same cases.
	/// </summary>
	private bool IsDisableDeathFlg(BattleCharaData _reactor)
	{
		return _reactor.isGuardBreaker || _reactor.isStealer || BattleManager.IsPlayingFairyRoulette() || BattleManager.IsStartFairyRoulette() || (BattleManager.IsPlayingCombo() && _reactor.charaId == BattleManager.GetCurrentCharaID()) || BattleManager.IsPlayingEscape() || BattleManager.IsChangePhase();
	}

	/// <summary>
	/// Accumulated outcome of effects on one target. hpDamage and mpDamage are positive for damage
	/// and negative for healing; the flag masks collect status bits to set and to remove.
	/// </summary>
	public class Result
	{
		/// <summary>
		/// The four numeric values live in Crypt wrappers and are read and written only through the
		/// properties below.
		/// </summary>
		private Crypt.cint m_hp_damage = new Crypt.cint(0);

		private Crypt.cint m_mp_damage = new Crypt.cint(0);

		private Crypt.cint m_reflect_hp_damage = new Crypt.cint(0);

		private Crypt.cuint m_get_item_id = new Crypt.cuint(0U);

		public bool isDamage;

		public bool isMiss;

		public bool isGuard;

		public bool isRevival;

		public bool isNoEffect;

		public bool isHeal;

		public bool isMpHeal;

		public bool isCritical;

		public bool isDamageBig;

		public bool isDeath;

		public bool isNoPopDamage;

		public ulong applySteffFlag;

		public ulong clearSteffFlag;

		public bool isLastHit;

		public bool isSubTarget;

		/// <summary>
		/// Bits CheckAtkStefff tried to apply, whether or not they landed.
		/// </summary>
		public ulong cmdApplySteffFlag;

		public ulong clearSuccessSteffFlg;

		/// <summary>
		/// Union of the actor's long-time flags from each successful CheckAtkStefff roll.
		/// </summary>
		public ulong applyLongTimeSteffFlag;

		public uint createMonsterId;

		/// <summary>
		/// Stays -1 until BtlStEffLotMedal stores a selection.
		/// </summary>
		public int selectMedal = -1;

		public GameDataCommon.ELEMENT attackElement;

		/// <summary>
		/// Fractions, e.g. 0.25 for 25 percent.
		/// </summary>
		public float absorbHpRate;

		public float absorbMpRate;

		public int hpDamage
		{
			get
			{
				return this.m_hp_damage.Value;
			}
			set
			{
				this.m_hp_damage.Value = value;
			}
		}

		public int mpDamage
		{
			get
			{
				return this.m_mp_damage.Value;
			}
			set
			{
				this.m_mp_damage.Value = value;
			}
		}

		public int reflectHpDamage
		{
			get
			{
				return this.m_reflect_hp_damage.Value;
			}
			set
			{
				this.m_reflect_hp_damage.Value = value;
			}
		}

		public uint getItemId
		{
			get
			{
				return this.m_get_item_id.Value;
			}
			set
			{
				this.m_get_item_id.Value = value;
			}
		}
	}

	/// <summary>
	/// Inputs and output handle for one effect call. result is shared with the caller. When cmdInfo
	/// is null, damage is not split across hits.
	/// </summary>
	public class Info
	{
		public BattleStatusEffect.Result result;

		public GDSBtlCmd.Data cmdData;

		public GDSBtlCmd.StEff stEff;

		public BattleCharaData actor;

		public BattleCharaData reactor;

		public BattleManager.RunCmdInfo cmdInfo;

		/// <summary>
		/// When true, BtlStEffHpDamage ignores a failed hit roll.
		/// </summary>
		public bool check_flg;
	}
}
