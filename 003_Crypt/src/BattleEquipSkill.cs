/*
 * Applies equipment skills to the base status of battle characters. InitBtlStatusSkillParam first
 * resets a BattleStatus to neutral rates and fresh five-slot arrays. SetEquipSkillForBtlData then
 * looks up each skill's effect data by base_type, picks the target characters, and uses reflection
 * to call the public handler named by the data's scriptName on a new instance that carries those
 * targets in m_info. Each handler edits the targets' m_baseStatus, clamping stacked values to the
 * ranges that BattleCharaData's getters read. base_type is read as decimal digits: hundreds and up
 * give the type, tens the category and units the variation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

/// <summary>
/// One instance is made per applied skill, only to give the reflected handler its m_info.
/// </summary>
public class BattleEquipSkill
{
	/// <summary>
	/// Matched against the tens digit of base_type; values from DEFENCE_PT up mark skills that
	/// reach the whole party through IsEffectPT.
	/// </summary>
	public enum CATEGORY
	{
		DEFENCE = 0,
		ATTACK,
		SPECIAL,

		DEFENCE_PT = 5,
		ATTACK_PT ,
	}
	/// <summary>
	/// Compared against GetSkillType, the part of base_type above the tens digit.
	/// </summary>
	public enum TYPE
	{
		STATUS = 0,
		ELEMENT,
		STEFF,
		ENEMY_STATUS,
		MONSTER_TYPE,
		SPECIAL,
	}

	/// <summary>
	/// The skill row, plus the characters a handler should modify.
	/// </summary>
	public class Info
	{
		public GDSItemConfig.EquipSkill	skillInfo;
		public BattleCharaData[]		trgData;
	}

	/// <summary>
	/// Set by the object initializer in SetEquipSkillForBtlData before the handler is invoked.
	/// Handlers read it and its trgData without null checks, except BtlEquipEnemyStatusDown.
	/// </summary>
	Info m_info = null;

	// static
	//=================================================================================
	public static void InitBtlStatusSkillParam( ref BattleStatus _status )
	{
		_status.EquipSkillList = null;
		// Each status gets new zeroed five-element arrays, so the handlers' in-place edits never
		// reach another status's arrays. Every rate is set to 1.0 and every bonus to 0 or null.
		sbyte[] defArray = new sbyte[ 5 ];
		sbyte[] stDArray = new sbyte[ 5 ];
		sbyte[] atkArray = new sbyte[ 5 ];
		
		sbyte[] stAArray = new sbyte[ 5 ];
		
		_status.HpRate		= 1.0f;
		_status.MpRate		= 1.0f;
		_status.AtkRate		= 1.0f;
		_status.DefRate		= 1.0f;
		_status.MagRate		= 1.0f;
		_status.AgiRate		= 1.0f;

		_status.AntiAttribute	= defArray;
		_status.AtkAttribute	= atkArray;

		_status.AntiStEff		= stDArray;
		_status.AtkStEff		= stAArray;

		_status.AtkSteffFlg			= 0;
		_status.AtkLongSteffTimeFlg	= 0;

		_status.DmgUpMonsterList	= null;
		_status.DmgUpDungeonList	= null;
		_status.AntiSkillParamList	= null;

		_status.isEquipZackRing		= false;

		_status.absorbHpRate		= 0;
		_status.absorbMpRate		= 0;
		_status.criticalRate		= 0;
		_status.endureOneHpRate		= 0;
		_status.shieldRate			= 0;
		_status.skillUpRate			= 0;
		_status.healUpRate			= 0;
	}
	//=================================================================================
	public static bool SetEquipSkillForBtlData( byte _charaId, GDSItemConfig.EquipSkill _skill )
	{
		//スキルデータから参照するエフェクト
		GDSBtlSkillEff stEff = GameDataManager.BattleSkillEff;
		// An unknown base_type logs and returns false before any target is chosen.
		GDSBtlSkillEff.SkillData data = stEff.SearchStEffData( (uint)_skill.base_type );

		if( data == null )
		{
			Debug.LogError( "Not Found SkillEffect Data!!!!! : SKILL_ID [" + _skill.base_type + "]" );
			return false;
		}

		//データ取得
		Info info = new Info();
		info.skillInfo = _skill;


		//対象の設定
		info.trgData = null;

		//敵ステータス
		if( _charaId == ( byte )GameCore.CharaId.SHIKIKAN && GetSkillType( _skill.base_type ) == (int)TYPE.ENEMY_STATUS  )
		{
			// Enemy-status skills only take effect from SHIKIKAN and go to every non-empty slot
			// from GetCharaId(true, i). From any other character neither branch matches, so
			// trgData stays null and the call returns true without effect.
			List<BattleCharaData> list = new List<BattleCharaData>();
			for( int i = 0; i < BattleManager.BTL_MEMBER_NUM; ++i )
			{
				BattleCharaData battleData = BattleManager.GetBattleData( BattleManager.GetCharaId( true, (uint)i ) );
				if( battleData != null ) { list.Add( battleData ); }
			}
			info.trgData = list.ToArray();
		}
		//対プレイヤ、只のスキルは自分に付与
		else if( GetSkillType( _skill.base_type ) != (int)TYPE.ENEMY_STATUS )
		{
			if( IsEffectPT( _skill.base_type ) )
			{
				// Reduces to: not a Zack ring, or the wearer is SHIKIKAN. Party skills then go to
				// every non-empty GetCharaId(false, i) slot, while a Zack ring on another
				// character stays on that character.
				if( !IsEffectZackRing( _skill.base_type ) || ( _charaId == ( byte )GameCore.CharaId.SHIKIKAN && IsEffectZackRing( _skill.base_type ) ) )
				{
					List<BattleCharaData> list = new List<BattleCharaData>();
					for( int i = 0; i < BattleManager.BTL_MEMBER_NUM; ++i )
					{
						BattleCharaData battleData = BattleManager.GetBattleData( BattleManager.GetCharaId( false, (uint)i ) );
						if( battleData != null ) { list.Add( battleData ); }
					}
					info.trgData = list.ToArray();
				}
				else
				{
					info.trgData = new BattleCharaData[] { BattleManager.GetBattleData( _charaId ) };
				}
			}
			else
			{
				info.trgData = new BattleCharaData[] { BattleManager.GetBattleData( _charaId ) };
			}
		}

		//trgDataが無い場合スキップ
		if( info.trgData == null ) { return true; }

		//対象の設定はここまで

		MethodInfo methodInfo = typeof( BattleEquipSkill ).GetMethod( data.scriptName );
		// scriptName must name a public, parameterless instance method of this class, and its
		// result is cast to bool. The handler's return value becomes this method's result.
		bool isSucceed = ( bool )methodInfo.Invoke( new BattleEquipSkill() { m_info = info }, null );
		
		return isSucceed;

	}

	//status
	//=================================================================================
	public bool BtlEquipElementDef()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipElementDef["+ skill.base_type + "]["+ trgData.Length+ "]["+ skill + "]" );
		
		foreach( BattleCharaData bd in trgData )
		{
			// Lowering a resistance slot moves it toward -3, the lowest value GetAntiAttribute
			// maps. Variation ALL or above hits all five slots, and otherwise variation 1..5
			// selects slot 0..4. Example: a slot at 0 with param_val 2 becomes -2, which reads
			// ANTI_ELEM_RATE[1].
			sbyte[] aga = bd.m_baseStatus.AntiAttribute;
			//全属性
			if( GetSkillVariation( skill.base_type ) >= (int)GDSEquipSkill.STATUS_AILMENT.ALL )
			{
				for( int i=0; i<aga.Length; ++i )
				{
					aga[ i ] -= (sbyte)skill.param_val;
					if( aga[ i ] < -3 ) { aga[ i ] = -3; }
				}
			}
			else
			{
				int i = GetSkillVariation( skill.base_type ) - 1;
				aga[ i ] -= (sbyte)skill.param_val;
				if( aga[ i ] < -3 ) { aga[ i ] = -3; }
			}
			// The array was edited in place, so this stores the same reference back.
			bd.m_baseStatus.AntiAttribute = aga;
		}
		return true;
	}

	//----------------------------------------------------------
	public bool BtlEquipElementAtk()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipElementAtk[" + skill.base_type + "]");

		foreach( BattleCharaData bd in trgData )
		{

			// Raised and capped at 2, the top value that GetAtkAttribute accepts.
			sbyte[] aga = bd.m_baseStatus.AtkAttribute;
			//全属性
			if( GetSkillVariation( skill.base_type ) >= (int)GDSEquipSkill.STATUS_AILMENT.ALL )
			{
				for( int i=0; i<aga.Length; ++i )
				{
					aga[ i ] += (sbyte)skill.param_val;
					if( aga[ i ] >= 2 ) { aga[ i ] = 2; }
				}
			}
			else
			{
				int i = GetSkillVariation( skill.base_type ) - 1;
				aga[ i ] += (sbyte)skill.param_val;
				if( aga[ i ] >= 2 ) { aga[ i ] = 2; }
			}
			bd.m_baseStatus.AtkAttribute = aga;
		}
		return true;
	}

	//----------------------------------------------------------
	public bool BtlEquipStEffDef()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipStEffDef[" + skill.base_type + "]");
		
		foreach( BattleCharaData bd in trgData )
		{
			// Same lowering and -3 floor as BtlEquipElementDef, applied to AntiStEff.
			sbyte[] aga = bd.m_baseStatus.AntiStEff;
			//全属性
			if( GetSkillVariation( skill.base_type ) >= (int)GDSEquipSkill.STATUS_AILMENT.ALL )
			{
				for( int i=0; i<aga.Length; ++i )
				{
					aga[ i ] -= (sbyte)skill.param_val;
					if( aga[ i ] < -3 ) { aga[ i ] = -3; }
				}
			}
			else
			{
				int i = GetSkillVariation( skill.base_type ) - 1;
				aga[ i ] -= (sbyte)skill.param_val;
				if( aga[ i ] < -3 ) { aga[ i ] = -3; }
			}
			bd.m_baseStatus.AntiStEff = aga;
		}
		return true;
	}

	//----------------------------------------------------------
	public bool BtlEquipStEffAtk()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipStEffAtk[" + skill.base_type + "]");
		
		foreach( BattleCharaData bd in trgData )
		{
			Debug.Log(bd.charaId);
			sbyte[] aga = bd.m_baseStatus.AtkStEff;

			//全属性
			if( GetSkillVariation( skill.base_type ) >= (int)GDSEquipSkill.STATUS_AILMENT.ALL )
			{
				// 0x1f sets bits 0..4, one bit per slot.
				bd.m_baseStatus.AtkSteffFlg |= 0x1f;//全属性付与可能
				for( int i=0; i<aga.Length; ++i )
				{
					aga[ i ] += (sbyte)skill.param_val;
					if( aga[ i ] > 2 ) { aga[ i ] = 2; }
				}
			}
			else
			{
				int i = GetSkillVariation( skill.base_type ) - 1;
				// A single slot i sets bit 1 << i; variation 3 gives slot 2 and bit 0x4, alongside
				// the strength increase.
				bd.m_baseStatus.AtkSteffFlg |= (uint)( 1 << i );//付与可能
				aga[ i ] += (sbyte)skill.param_val;
				if( aga[ i ] > 2 ) { aga[ i ] = 2; }
			}
			bd.m_baseStatus.AtkStEff = aga;
		}
		return true;
	}

	//----------------------------------------------------------
	public bool BtlEquipStEffAdd()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipStEffAdd[" + skill.base_type + "]");
		
		foreach( BattleCharaData bd in trgData )
		{
			sbyte[] aga = bd.m_baseStatus.AtkStEff;
			//基本値が0の場合は無視する
			for( int i=0; i<aga.Length; ++i )
			{
				// Only slots already above 0 are raised; slots at 0 or below stay as they are.
				if( aga[ i ] > 0 )
				{
					aga[ i ] += (sbyte)skill.param_val;
					if( aga[ i ] > 2 ) { aga[ i ] = 2; }
				}
			}
			bd.m_baseStatus.AtkStEff = aga;
		}
		return true;
	}

	//----------------------------------------------------------
	public bool BtlEquipStEffTime()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipStEffTime[" + skill.base_type + "]");
		
		foreach( BattleCharaData bd in trgData )
		{
			//全属性
			if( GetSkillVariation( skill.base_type ) >= (int)GDSEquipSkill.STATUS_AILMENT.ALL )
			{
				// Only the flag bits change here, using the same bit layout as AtkSteffFlg in
				// BtlEquipStEffAtk.
				bd.m_baseStatus.AtkLongSteffTimeFlg |= 0x1f;
			}
			else
			{
				int i = GetSkillVariation( skill.base_type ) - 1;
				bd.m_baseStatus.AtkLongSteffTimeFlg |= (uint)( 1 << i );
			}
		}
		return true;
	}

	//enemy status
	//=================================================================================
	public bool BtlEquipEnemyStatusDown()
	{
		// param_val indexes this table, so 0 gives 0.8 and 1 gives 0.75. Rates are assigned, not
		// multiplied, so a second skill on the same stat replaces the first.
		float[] params_down = { 0.8f, 0.75f };

		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipEnemyStatusDown[" + skill.base_type + "]TrgDataNum[" + ( trgData != null? trgData.Length : -1 ) + "]" );

		if( trgData != null )
		{
			foreach( BattleCharaData bd in trgData )
			{
				BattleStatus status = bd.m_baseStatus;
				switch( skill.base_type )
				{
				case (int)GDSEquipSkill.SPECIAL.ENEMY_DOWN_H:
					status.HpRate	= params_down[ skill.param_val ];
					break;
				case (int)GDSEquipSkill.SPECIAL.ENEMY_DOWN_M:
					status.MpRate	= params_down[ skill.param_val ];
					break;
				case (int)GDSEquipSkill.SPECIAL.ENEMY_DOWN_ATK:
					status.AtkRate	= params_down[ skill.param_val ];
					break;
				case (int)GDSEquipSkill.SPECIAL.ENEMY_DOWN_DEF:
					status.DefRate	= params_down[ skill.param_val ];
					break;
				case (int)GDSEquipSkill.SPECIAL.ENEMY_DOWN_MAG:
					status.MagRate	= params_down[ skill.param_val ];
					break;
				case (int)GDSEquipSkill.SPECIAL.ENEMY_DOWN_CRT:
					status.AgiRate	= params_down[ skill.param_val ];
					break;
				}
			}
		}
		return true;
	}

	//special
	//=================================================================================
	public bool BtlEquipDmgupMonster()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipDmgupMonster[" + skill.base_type + "]" );
		foreach( BattleCharaData bd in trgData )
		{
			BattleStatus status = bd.m_baseStatus;
			//一個目
			if( status.DmgUpMonsterList == null )
			{
				status.DmgUpMonsterList = new BattleStatus.DamageUpMonster[ 1 ];
				status.DmgUpMonsterList[ 0 ] = new BattleStatus.DamageUpMonster( GetSkillVariation( skill.base_type ), skill.param_val );
			}
			else
			{
				int len = status.DmgUpMonsterList.Length;
				Array.Resize< BattleStatus.DamageUpMonster >( ref status.DmgUpMonsterList, len + 1 );
				status.DmgUpMonsterList[ len ] = new BattleStatus.DamageUpMonster( GetSkillVariation( skill.base_type ), skill.param_val );
			}
		}
		return true;
	}

	//special
	//=================================================================================
	public bool BtlEquipSpecialParam()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipSpecialParam[" + skill.base_type + "][" + skill.param_val + "]" );
		for( int i = 0; i < trgData.Length; ++i )
		{
			BattleCharaData bd = trgData[ i ];
			// Every case assigns rather than adds, so when two skills of one kind are applied the
			// later call's value is kept. The Zack ring cases only set flags.
			switch( skill.base_type )
			{
			case (int)GDSEquipSkill.SPECIAL.ZACK_RING_EX:
				bd.m_baseStatus.isEquipZackRingEx	= true;
				break;
			case (int)GDSEquipSkill.SPECIAL.ZACK_RING:
				bd.m_baseStatus.isEquipZackRing = true;
				break;
			case (int)GDSEquipSkill.SPECIAL.ABSORB_H:
				bd.m_baseStatus.absorbHpRate	= skill.param_val;
				break;
			case (int)GDSEquipSkill.SPECIAL.ABSORB_M:
				bd.m_baseStatus.absorbMpRate	= skill.param_val;
				break;
			case (int)GDSEquipSkill.SPECIAL.HEAL_UP:
				bd.m_baseStatus.healUpRate		= skill.param_val;
				break;
			case (int)GDSEquipSkill.SPECIAL.CRT:
				bd.m_baseStatus.criticalRate	= skill.param_val;
				break;
			case (int)GDSEquipSkill.SPECIAL.SKILL_UP:
				bd.m_baseStatus.skillUpRate		= skill.param_val;
				break;
			case (int)GDSEquipSkill.SPECIAL.SHIELD:
				bd.m_baseStatus.shieldRate		= skill.param_val;
				break;
			case (int)GDSEquipSkill.SPECIAL.ENDURE_ONE_H:
				bd.m_baseStatus.endureOneHpRate = skill.param_val;
				break;
			}
		}
		return true;
	}
	//special menu
	//=================================================================================
	public bool BtlEquipSpecialMenu()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipSpecialMenu[" + skill.base_type + "][" + skill.param_val + "]" );
		foreach( BattleCharaData bd in trgData )
		{
			switch( skill.base_type )
			{
			case ( int )GDSEquipSkill.SPECIAL.FEVER_ADD:
				// param_val is a percentage, so 20 gives 1.2. The setters are battle-wide, so
				// calling once per target stores the same value each time.
				BattleManager.SetAttackFeverAddRate( 1.0f + ( skill.param_val / 100.0f ) );//%操作
				break;
			case ( int )GDSEquipSkill.SPECIAL.FEVER_TIME:
				BattleManager.SetAttackFeverTimeRate( 1.0f + ( skill.param_val / 100.0f ) );//%操作
				break;
			default:
				break;
			}
		}
		return true;
	}

	//----------------------------------------------------------

	public bool BtlEquipAntiSkill()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipAntiSkill[" + skill.base_type + "]" );

		foreach( BattleCharaData bd in trgData )
		{
			BattleStatus status = bd.m_baseStatus;
			//配列未受け入れ（一個目）
			if( status.AntiSkillParamList == null )
			{
				status.AntiSkillParamList = new BattleStatus.AntiSkillParam[ 1 ];
				status.AntiSkillParamList[ 0 ] = new BattleStatus.AntiSkillParam( skill.param_val, -1 );
			}
			else//ある場合
			{
				bool flg = false;
				//なおかつ配列中に合致した物がある場合
				foreach( BattleStatus.AntiSkillParam data in status.AntiSkillParamList )
				{
					if( data.skill_id == skill.param_val )
					{
						// AntiSkillParam is a reference type (GetAntiSkillParam compares it with
						// null), so changing rate through the loop variable updates the stored
						// entry.
						data.rate--;
						if( data.rate < -3 ) { data.rate = -3; }
						flg = true;
						break;
					}
				}
				//合致しなかった場合
				if( !flg )
				{
					int len = status.AntiSkillParamList.Length;
					Array.Resize< BattleStatus.AntiSkillParam>( ref status.AntiSkillParamList, len + 1 );
					status.AntiSkillParamList[ len ] = new BattleStatus.AntiSkillParam( skill.param_val, -1 );
				}
			}
		}
		return true;
	}

	//戦闘開始、ターン進行時自動発動スキル
	public bool BtlEquipUseCommand()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( "BtlEquipUseCommand["+ skill.base_type + "]" );

		foreach( BattleCharaData bd in trgData )
		{
			BattleStatus status = bd.m_baseStatus;
			//戦闘開始時、以外は無い
			if( skill.base_type == (int)GDSEquipSkill.SPECIAL.COMMAND_START )
			{
				//戦闘開始時に使用するコマンドを設置
				status.StartUseCommand = (uint)skill.param_val;
			}
		}
		return true;
	}

	//----------------------------------------------------------

	public bool BtlEquipDmgupDungeon()
	{
		BattleCharaData[] trgData = m_info.trgData;
		GDSItemConfig.EquipSkill skill = m_info.skillInfo;
		Debug.Log( System.Reflection.MethodBase.GetCurrentMethod().Name + "[" + skill.base_type + "]" );

		foreach( BattleCharaData bd in trgData )
		{
			BattleStatus status = bd.m_baseStatus;

				int	type	= -1;	//パラメータテーブル元を決める
				int	maxSize	= -1;	//テーブルの最大
				int	maxLev	= -1;	//ダンジョンキラーの最大
				//--------------------
				//ダンジョンキラ−
				//--------------------
				int	dunLevelReset	= 54;
				// Only base_type 540..549 passes the /10 test. There base_type % 54 equals the
				// units digit, so 543 gives dunLevel 3 and type from killer table entry 2. Any
				// other base_type leaves type at -1 and changes nothing.
				int dunLevel		= skill.base_type % dunLevelReset;
				if( skill.base_type / 10 == dunLevelReset )
				{
					type		= GameDataManager.OutSideParam.Param.equip_skill_dungeon_killer[ dunLevel - 1 ];
					maxSize		= GameDataManager.OutSideParam.Param.equip_skill_dungeon_killer.Length;
					maxLev		= GameDataManager.OutSideParam.Param.equip_skill_dungeon_killer_level_limit;
				}
				//========================
				if( type != -1 )
				{
					if( status.DmgUpDungeonList == null )
					{
						status.DmgUpDungeonList = new BattleStatus.DamageUpDungeon[ 1 ];
						status.DmgUpDungeonList[ 0 ] = new BattleStatus.DamageUpDungeon( skill.base_type, type, skill.param_val, dunLevel );
					}
					else
					{
						//追加かどうか判定
						BattleStatus.DamageUpDungeon trg = null;
						foreach( BattleStatus.DamageUpDungeon data in status.DmgUpDungeonList )
						{
							// Entries are matched by map_id = param_val; a match stacks levels
							// instead of adding a new entry.
							if( data.map_id == skill.param_val )
							{
								trg = data;
								break;
							}
						}
						if( trg != null )
						{
							// Example: an entry at level 2 gaining 3 reaches 5. With a level limit
							// of 4 the parameter comes from killer entry 3 (maxLev - 1); otherwise
							// it comes from entry 4 (level - 1).
							trg.level += dunLevel;

							//パラメータのＩＮＤＥＸが最大値を超えていたら最大値を参照する
							if( maxSize < trg.level || maxLev < trg.level )
							{
								trg.param = GameDataManager.OutSideParam.Param.equip_skill_dungeon_killer[ maxLev - 1 ];
							}
							else
							{
								trg.param = GameDataManager.OutSideParam.Param.equip_skill_dungeon_killer[ trg.level - 1 ];//足して結果を入れる
							}
						}
						else
						{
							int len = status.DmgUpDungeonList.Length;
							Array.Resize<BattleStatus.DamageUpDungeon>(ref status.DmgUpDungeonList, len + 1);
							status.DmgUpDungeonList[ len ] = new BattleStatus.DamageUpDungeon( skill.base_type, type, skill.param_val, dunLevel );
						}
					}
				}
			}
		return true;
	}

	//外部
	//=================================================================================

	//カテゴリ
	public static int GetSkillCategory( int _type )
	{
		// Tens digit: 1234 % 100 = 34, and 34 / 10 = 3.
		return _type % 100 / 10;
	}

	//効果を表す部分
	public static int GetSkillType( int _type )
	{
		// Everything above the tens digit, so 1234 gives 12.
		return _type / 100;
	}

	//バリエーションを表す部分
	public static int GetSkillVariation( int _type )
	{
		// Units digit, so 1234 gives 4. Handlers treat 1..5 as one slot, and ALL or above as every
		// slot.
		return _type % 10;
	}

	//パーティに影響を与えるスキルか判定
	public static bool IsEffectPT( int _type )
	{
		// True for any tens digit from DEFENCE_PT (5) up, and for both Zack ring types whatever
		// their category.
		return GetSkillCategory( _type ) >= ( int )CATEGORY.DEFENCE_PT || _type == ( int )GDSEquipSkill.SPECIAL.ZACK_RING || _type == ( int )GDSEquipSkill.SPECIAL.ZACK_RING_EX;
	}

	//ザックリングか判定
	public static bool IsEffectZackRing( int _type )
	{
		return _type == ( int )GDSEquipSkill.SPECIAL.ZACK_RING || _type == ( int )GDSEquipSkill.SPECIAL.ZACK_RING_EX;
	}
}
