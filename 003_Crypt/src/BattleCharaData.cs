/*
 * Holds one battle character's per-battle state and decides what it does next. GetRunCommand and
 * GetRunPartyCommand pick a command by a weighted random draw over CmdTableNow. Before the draw
 * they zero the weight of any command that current status effects or BattleManager checks forbid,
 * and GetRunCommand can also switch AI tables and re-enter itself. Timing works in two steps:
 * DeltaNextActTime only adds to the reserved deletion time, and UpdateNextActTime later subtracts
 * that reserve from nextActTime and carries any overshoot forward. isEnableAct combines the timer,
 * the blocking effects and a short random delay that UpdateNextActTime may start when other
 * characters are also waiting to act.
 */
using UnityEngine;

public class BattleCharaData : BattleCharaDataBase
{
	//行動するキャラ登録(同時に行動するキャラはxフレームの遅延を付ける
	Crypt.cfloat	m_delayActiTime = new Crypt.cfloat( 0.0f );

	public BattleCharaData()
	{
	}

	/// <summary>
	/// Casts the enum straight to ulong, so STEFF members are bit values that can be and-ed against
	/// SteffFlag, as the checks below do.
	/// </summary>
	static public ulong GetSteffFlag( STEFF _eff )
	{
		return (ulong)_eff;
	}

	// 通常攻撃イベントで送るコマンド(0:なし -1:送らない)
	public int normalAttackEventCmd = 0;
	// 行動ターン数
	uint m_turnCount = 0;

	// 今のコマンドテーブルの指定番目のコマンド(範囲外は0)
	public uint GetCommand( int _idx )
	{
		// Returns 0 both for a null table and for any index outside 0..Length-1, so a caller
		// cannot tell an out-of-range index from a command stored as 0.
		return ( CmdTableNow != null && _idx >= 0 && _idx < CmdTableNow.Length ) ? CmdTableNow[ _idx ].cmd : 0;
	}
	public void AddTurnCount() { ++m_turnCount; }
	public void ResetWaitTime() { SetNextActTime(); }
	public void RandomCommand() { SetupCommand( CmdTable, true ); }
	/// <summary>
	/// True when either the SLEEP bit or the PARALYSIS bit is set; both are tested with one
	/// combined mask.
	/// </summary>
	public bool IsSteffSleepStun() { return ( SteffFlag & (ulong)( STEFF.SLEEP | STEFF.PARALYSIS ) ) != 0; }
	public bool IsSteffRequestSwap() { return ( SteffFlag & (ulong)( STEFF.REQUEST_POSE_SWAP | STEFF.REQUEST_ANIM_SWAP ) ) != 0; }

	//===================================================================================

	//ゲッター
	//武器カテゴリ
	public CharaManager.WeaponCategory WepCategory { get { return (CharaManager.WeaponCategory)m_baseStatus.wepCategory; } }
	//================================================
	//行動可能か
	public bool isEnableAct
	{
		// All three must hold: the action timer has run out, neither NO_ACT nor SKILL_STOP is set,
		// and the random delay started in UpdateNextActTime has counted down to zero or below.
		get
		{
			return	(
						this.nextActTime <= 0.0f &&
						( SteffFlag & ( (ulong)STEFF.NO_ACT | (ulong)STEFF.SKILL_STOP ) ) == 0 &&
						//通常行動遅延
						m_delayActiTime.Value <= 0.0f
					);
		}
	}

	//行動
	public uint GetRunCommand()
	{
		// Checks run in a fixed order, and each early return skips everything after it. Zero total
		// weight gives 0, and a single-entry table or the PUPU or CLEARDRESS effects force the
		// first command. After that come a one-shot guard request, a pending special wait command
		// and the AI-table overrides, and only then the weighted draw.
		if( TotalPriority <= 0 ) { return 0; }

		//コマンドが1つしかない場合そのコマンドを
		if( CmdTable.GetLength(0) <= 1 ) { return CmdTable[ 0 ].cmd; }

		//プペプト化状態ならそのコマンドを返す
		if( ( SteffFlag & (ulong)STEFF.PUPU ) != 0 ) { return CmdTable[ 0 ].cmd; }

		//ストリップ状態ならそのコマンドを返す
		if( ( SteffFlag & (ulong)STEFF.CLEARDRESS ) != 0 ) { return CmdTable[ 0 ].cmd; }

		//ガード手動指名
		if( ForceSkillGuard == true )
		{
			// Cleared before returning, so the forced guard is used for exactly one call.
			ForceSkillGuard = false;
			return (uint)CmdId.CMD_GUARD;
		}

		//! ヴァニラコマンドシーケンス
		uint vanillaCmd = CheckAndRunSpecialWaitCommnad();
		if( vanillaCmd != 0 ) { return vanillaCmd; }

		// FLEE or SACRIFICE take precedence over a table change; a table change re-enters
		// GetRunCommand with the new table through GetRunCmndAfterChangeTable.
		if( NowAITableData != null )
		{
			//状態異常で指定などがあった場合はそちらのコマンドを返す
			if( ( SteffFlag & (ulong)STEFF.FLEE ) > 0 || ( SteffFlag & (ulong)STEFF.SACRIFICE ) > 0 ) { return GetRunSpceialAtkCmnd(); }
			//テーブル変更条件を満たしていたらテーブルを変えて行動を行う
			if( IsChangeTableCond() ) { return GetRunCmndAfterChangeTable(); }
		}

		GDSBtlCmd cmd = BattleManager.GetBtlCmd();

		//それ以外
		if( IsCmdRandomChoice )
		{
			//行動決定
			var weight = TotalPriority;

			// Priorities are copied from the AI table when one is set, otherwise from CmdTable,
			// into CmdTableNow under the same index, so CmdTableNow must be at least as long as
			// target.
			var target = CmdAITable != null ? CmdAITable : CmdTable;
			for( int i = 0; i < target.Length; ++i )
			{
				var c = CmdTableNow[ i ];

				c.priority = target[ i ].priority;

				// AI_TARGET entries skip the BattleManager checks, because picking one means
				// switching tables rather than running an action.
				if( c.cmd != (uint)CmdId.CMD_AI_TARGET )
				{
					//行動許可がされていないならその優先度を下げる
					bool cmdValid		= BattleManager.CheckEffectiveBattleCommand( charaId, c.cmd );
					bool cmdReserveCond = isBoss ? BattleManager.CheckReserveSameTypeCmd( charaId, c.cmd) : true;

					if( !cmdValid || !cmdReserveCond )
					{
						// Subtracting before zeroing means that any later rule hitting this same
						// entry subtracts 0. Each command therefore leaves the total at most once,
						// and weight stays the sum of the remaining priorities.
						weight -= c.priority;
						c.priority = 0;
					}
				}

				if( ( SteffFlag & (ulong)STEFF.ATTACK_C1DN ) > 0 )
				{
					GDSBtlCmd.Data data = BattleManager.SearchBtlCmdData( c.cmd );
					if( cmd.GetMainStatusEffectType( data ) == GDSBtlStEff.TYPE.ABNORMAL )
					{
						weight -= c.priority;
						c.priority = 0;
					}
				}

				//ガードコマンド禁止条件を満たしているか
				if( !BattleManager.CheckEnableRunGuardCmd() )
				{
					//guard is not execute
					if( c.cmd == (uint)CmdId.CMD_GUARD || c.cmd == (uint)CmdId.CMD_PARRY )
					{
						weight -= c.priority;
						c.priority = 0;
					}
				}

				//特定ステータス異常でガードコマンド利用不可
				if( ( SteffFlag & (ulong)STEFF.NO_CALL ) > 0 )
				{
					//guard is not execute
					if( 
						c.cmd == (uint)CmdId.CMD_GUARD 
						|| c.cmd == (uint)CmdId.CMD_PARRY
						|| c.cmd == (uint)CmdId.CMD_CALL
						|| c.cmd == (uint)CmdId.CMD_CALLSP
						)
					{
						weight -= c.priority;
						c.priority = 0;
					}
				}
				CmdTableNow[ i ] = c;
			}

			//出される行動を決める値
			uint rand = (uint)BattleManager.RandRange( 0, (int)weight );
			// Walks the entries, subtracting each priority from rand until one priority exceeds
			// what is left. Example: with priorities 30, 0, 20 and rand 35, 35 is not below 30 so
			// rand becomes 5. The zeroed entry is passed over, and 5 < 20 selects the third
			// command. A zero-priority entry can never be chosen.
			foreach( var c in CmdTableNow )
			{
				//引数 _randが優先度を下回ってたら今の行動を返す
				if( rand < c.priority )
				{
					uint runCmd = c.cmd;
					if( NowAITableData != null )
					{
						//変更指示
						if( runCmd == (uint)CmdId.CMD_AI_TARGET ) { return GetRunCmndAfterChangeTable(); }
						// Only runs while an AI table is active; it hands the chosen command to
						// the special wait sequence check.
						CheckAndSetCmdSpecialWaitEndCmd( runCmd );
					}
					return runCmd;
				}
				rand -= c.priority;
			}
		}
		else
		{
			//パーティ
			var seqCmd =  GetRunSeqAICommand();
			//変更指示
			if( seqCmd == (uint)CmdId.CMD_AI_TARGET ) { return GetRunCmndAfterChangeTable(); }
			//行動回数を終えてのデフォルトはここ
			return seqCmd;
		}

		// Reached when no entry is picked, for example when every priority was zeroed, since no
		// uint rand is below 0.
		return 0;

	}

	//テーブルを指定して行動する
	uint GetRunCmndAfterChangeTable()
	{
		// Switches to the table named by chageTableIdx, starting at entry 0; on failure the first
		// CmdTable command is used so the character still acts.
		bool ret = SetAITableCmdTable( NowAITableData.chageTableIdx, 0 );
		if( ret == false )
		{
			UnityEngine.Debug.LogError( "*****[ERROR]Not Table Exist!!!!!" + NowAITableData.chageTableIdx );
			return CmdTable[ 0 ].cmd;
		}

		// Recursion: the new table is evaluated from the top, which may include yet another table
		// change.
		return GetRunCommand();	//実行
	}

	//パーティの行動を優先度で決める
	public uint GetRunPartyCommand()
	{
		// Same weighted draw as GetRunCommand, but a command is also dropped when Mp is below its
		// mpCost or when the reserve check fails. Here the reserve check applies regardless of
		// isBoss.
		if( TotalPriority <= 0 ) { return 0; }

		//コマンドが1つしかない場合そのコマンドを
		if( CmdTable.GetLength(0) <= 1 ) { return CmdTable[ 0 ].cmd; }

		uint weight = TotalPriority;

		for( int i = 0; i < CmdTable.Length; ++i )
		{
			CmdTableNow[ i ].priority = CmdTable[ i ].priority;

			BattleCharaData.CMD c = CmdTableNow[ i ];
			c.priority = CmdTable[ i ].priority;
			GDSBtlCmd.Data data = BattleManager.SearchBtlCmdData( c.cmd );

			bool bCmdSucccess = BattleManager.CheckEffectiveBattleCommand( charaId, c.cmd );
			bool isExistReserveCmd = BattleManager.CheckReserveSameTypeCmd( charaId, c.cmd);


			bool mpEnough = Mp >= data.mpCost;
			if( !bCmdSucccess || !mpEnough || !isExistReserveCmd )
			{
				weight -= c.priority;
				c.priority = 0;
			}
			CmdTableNow[ i ] = c;
		}

		//出される行動を決める値
		uint rand = (uint)BattleManager.RandRange( 0, (int)weight );

		foreach( var c in CmdTableNow )
		{
			//引数 _randが優先度を下回ってたら今の行動を返す
			if( rand < c.priority )
			{
				return c.cmd;
			}
			rand -= c.priority;
		}

		return 0;
	}

	//攻撃アトリビュート
	public float GetAtkAttribute( uint _idx )
	{
		// Stored values 0..2 index ATTACK_SKILL_RATE directly. An index of 5 or more, or a value
		// outside 0..2, falls back to entry 0, and the index test comes first so the array is
		// never read out of range.
		int i = 0;

		//エラー処理
		if( _idx >= 5 || m_baseStatus.AtkAttribute[ _idx ] > 2 || m_baseStatus.AtkAttribute[ _idx ] < 0 )
		{
			i = 0;
			return ATTACK_SKILL_RATE[ i ];
		}

		i = m_baseStatus.AtkAttribute[ _idx ];

		return ATTACK_SKILL_RATE[ i ];
	}
	//防御アトリビュート
	public float GetAntiAttribute( uint _idx )
	{
		// Stored values -3..2 are shifted by +3 onto indices 0..5, so -2 reads ANTI_ELEM_RATE[1].
		// Out-of-range input uses index 3, the slot a stored 0 maps to.
		int i = 3;

		//エラー処理
		if( _idx >= 5 || m_baseStatus.AntiAttribute[ _idx ] < -3 || m_baseStatus.AntiAttribute[ _idx ] > 2 )
		{
			i = 3;
			return ANTI_ELEM_RATE[ i ];
		}

		i = m_baseStatus.AntiAttribute[ _idx ] - -3;

		return ANTI_ELEM_RATE[ i ];
	}
	//防御ステータス異常
	public float GetAntiStEffValue( uint _idx )
	{
		// Same -3..2 to 0..5 mapping as GetAntiAttribute, but bounded by STATUS_AILMENT_DATA_NUM
		// instead of 5.
		int i = 3;

		//エラー処理
		if( _idx >= GDSCharaParam.STATUS_AILMENT_DATA_NUM || m_baseStatus.AntiStEff[ _idx ] < -3 || m_baseStatus.AntiStEff[ _idx ] > 2 )
		{
			return ANTI_STEFF_RATE[i];
		}

		i = m_baseStatus.AntiStEff[_idx] - -3;
		return ANTI_STEFF_RATE[i];
	}
	//攻撃によるステータス異常
	public int GetAttackStEffValue( uint _idx )
	{
		// Values up to 2 index ATTACK_STEFF_PROB directly, and the float read from the table is
		// truncated to int.
		int i = 0;

		//エラー処理
		if( _idx >= 5 || _idx < 0 || m_baseStatus.AtkStEff[ _idx ] > 2 )
		{
			return (int)ATTACK_STEFF_PROB[ i ];
		}

		i = m_baseStatus.AtkStEff[ _idx ];

		return (int)ATTACK_STEFF_PROB[ i ];
	}
	//特定スキルに対する耐性
	public float GetAntiSkillParam( uint _cmd_id )
	{
		// Entries are matched on _cmd_id / 1000, so command 12003 matches skill_id 12. The loop
		// has no break, so the last match wins. rate -3..2 maps to indices 0..5, and having no
		// list or no match gives index 3.
		int i = 3;

		if( m_baseStatus.AntiSkillParamList == null )
		{
			return ANTI_SKILL_RATE[ i ];
		}

		BattleStatus.AntiSkillParam ansk = null;
		foreach( BattleStatus.AntiSkillParam temp in AntiSkillList )
		{
			if( temp.skill_id == ( _cmd_id / 1000 ) )
			{
				ansk = temp;
			}
		}

		if( ansk == null )
		{
			return ANTI_SKILL_RATE[ i ];
		}

		i = ansk.rate - -3;

		return ANTI_SKILL_RATE[ i ];
	}

	//次への行動時間を減らす
	public void UpdateNextActTime()
	{
		//準備 0になったら削除
		if( m_delayActiTime.Value  > 0.0f )
		{
			// Counts down by frame time and may go below zero, which isEnableAct treats as
			// finished.
			m_delayActiTime.Value  -= Time.deltaTime;
		}

		// Example: nextActTime 0.3 with 0.5 reserved gives -0.2, so nextActTime becomes 0 and 0.2
		// is passed to SetReserveDeltaTime. nextActTime 1.0 with 0.4 reserved gives 0.6, and the
		// reserve is set to 0.
		float time = nextActTime - reserveDeleteActTime;
		if( time <= 0.0f )
		{
			//0以下になったら削除予約分を引いた分戻す感じで演算する

			//同時に行動できるキャラが待っている場合は遅延を付ける
			if( 
				DebugParamPlugins.IsEnableBattleTurnMode
				&& nextActTime > 0
				&& BattleManager.IsExistWaitAttackChara( BattleManager.IsEnemy(charaId) ) 
			)
			{
				//遅延開始
				m_delayActiTime.Value = UnityEngine.Random.Range( 0.1f, 1.0f );
			}
			// The delay test above reads nextActTime before this reset, so a delay only starts on
			// the update where the timer crosses zero, not while it already sits at zero.
			nextActTime = 0.0f;

			//超過した分を削除予約に残す
			SetReserveDeltaTime( -time );
		}
		else
		{
			//0以下になっていないなら削除予約分を反映して戻す
			nextActTime = time;
			SetReserveDeltaTime( 0.0f );
		}
	}
	//減る予定の時間を加算する
	public void DeltaNextActTime( float _time = -1.0f )
	{
		//スキルなどでターンが長くなるので行動権がある状態だと
		//ターンのがれなくなってしまうためターン停止中は行動順番の増減を変化させない
		if( ( SteffFlag & (ulong)STEFF.TURN_STOP ) != 0 )
		{
			return;
		}

		// This default is used whenever _time is negative, including the -1 default argument.
		float time = 0.5f;
		//はずしたときとMiss時間をかえるため
		if( _time >= 0.0f )
		{
			time = _time;
		}

		//計測方法を差し替え
		if( DebugParamPlugins.IsEnableBattleTurnMode )
		{
			//------------------------------------------
			//ターン演算法
			//------------------------------------------
			//行動できない状態異常のときはターンを増やさないように制限する

			if( 
				(_time >= 0.0f)								&& 
				( ( SteffFlag & ( (ulong)STEFF.NO_ACT | (ulong)STEFF.SKILL_STOP | (ulong)STEFF.BIND | (ulong)STEFF.TURN_STOP ) ) == 0 )
			)
			{
				// Turn mode only adds time when _time is given explicitly and none of NO_ACT,
				// SKILL_STOP, BIND or TURN_STOP is set. The amount is scaled by a rate that
				// BattleManager chooses from isPlayingAct.
				float plusTime = reserveDeleteActTime + time * BattleManager.GetTurnDeleteTimeRate( isPlayingAct );
				SetReserveDeltaTime( plusTime ); 
		}
		}
		else
		{
			//------------------------------------------
			//アクティブゲージ演算法
			//------------------------------------------
			int num = (int)BattleManager.GetActiveCharaNum( true );
			//RuntimeEdit時などの為
			if( num > 0 )
		{
			//削除予定欄に加算するだけ
			float plusTime = reserveDeleteActTime + ( time / num );
			// Gauge mode splits the time across the active characters, so 0.5 with 4 active adds
			// 0.125. The num > 0 test avoids dividing by zero.
			SetReserveDeltaTime( plusTime );
		}
		}
		UnityEngine.Debug.Log( "Now Reserve Delta" + reserveDeleteActTime );
	}
}
