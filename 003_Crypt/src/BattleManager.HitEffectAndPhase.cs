/*
 * Plays the visual and sound feedback for one battle hit, spawns command effects on targets, arms
 * the battle time-over countdown, and runs the grand boss phase change. PlayHitEffect hands effect
 * data to PlayCommandEffectToTarget, which places each effect and passes it to PlayBattleEffect to
 * create it. That path writes m_lastEffectPos, which PlayHitEffect reads afterwards for the attack
 * sound telop and slash effect. SetTimeOverEvent stores its handle in m_timeOverEventHdl, and
 * ChangeGrandBossPhase removes that event while it resets the battle between phases.
 */
using UnityEngine;


//------------------------------------------------------
/// <summary>
/// バトルマネージャ.
/// </summary>
public partial class BattleManager : MonoBehaviour
{
	/// <summary>
	/// 指定バトルキャラに関するエフェクトを再生する.
	/// </summary>
	/// <param name="_cmdData">コマンドのデータ</param>
	/// <param name="_btlChara">バトルキャラ</param>
	/// <param name="_trgBtlChara">対象バトルキャラ</param>
	/// <param name="_result">結果</param>
	private void PlayHitEffect( GDSBtlCmd.Data _cmdData, BattleChara _btlChara, BattleChara _trgBtlChara, BattleStatusEffect.Result _result )
	{
		// Set to the command's withNormalHitEffect once a command hit effect has been played;
		// otherwise the generic damage effect below may still play.
		bool bNormal = true; // 通常エフェクトを再生するかどうか.

		// May be null; the normal-effect block below then falls back to the effect data with id
		// 1000.
		GDSEffectBtlCmd.Data effCmdData = _cmdData.effectBtlCmd;

		// Hitエフェクトチェック.
		if( effCmdData != null &&
			!_result.isSubTarget && // 再生が1つ減る
			effCmdData.hit != null &&
			effCmdData.steffId != 1000 )
		{
			// Passed below as the additional effect name (_addEffect), not as the main effect
			// name, so the main effect is still chosen by the attacker's element.
			string strEffName = null;
			GDSEffectBtlCmd.Effect addEffect = null;

			// 治療エフェクト
			if( (_result.clearSteffFlag & (ulong)BattleCharaDataBase.STEFF.REFLECT_ATTACK) != 0 &&
				(_trgBtlChara.PrevStEffFlg & (ulong)BattleCharaDataBase.STEFF.REFLECT_ATTACK) != 0 )
			{
				// Only when this hit cleared REFLECT_ATTACK and the target had it before the hit.
				// Both checks are needed, so a target that never had the state gets no break
				// effect.
				strEffName = m_strEffHitElement[13];
				GDSEffectBtlCmd.Data btlCmd = GameDataManager.EffectBattleCommand.SearchBtlCmd( DEF_BTL_CMD_DEF.REFLECT_ATTACK_BREAK );
				if( btlCmd != null ) {
					// Supplies its own placement data for the additional effect, so
					// PlayCommandEffectToTarget recomputes position and rotation for it.
					addEffect = btlCmd.hit;
				}
			}

			// The result is null when the main effect resource is missing; elements can also be
			// null when creation failed, hence the per-element check.
			GameObject[] effs = PlayCommandEffectToTarget( _btlChara, new BattleChara[]{ _trgBtlChara }, _cmdData, true, effCmdData.hit, null, strEffName, addEffect );
			if( effs != null ) {
				foreach( GameObject eff in effs ) {
					if( eff != null ) {
						AddHitEffect( eff );
					}
				}
			}
			bNormal = effCmdData.withNormalHitEffect;
		}

		// 通常エフェクトチェック.
		if( bNormal && _result.isDamage && !_result.isMiss && _cmdData.cmdId != DEF_BTL_CMD_DEF.SYSTEM_POISON_DAMAGE )
		{
			// Effect data 1000 is the generic hit effect; when the command has its own data,
			// GetNormalHit combines the two.
			var nmlEffect = GameDataManager.EffectBattleCommand.SearchBtlCmd( 1000 );
			if( nmlEffect != null &&
				nmlEffect.hit != null )
			{
				var hit = nmlEffect.hit;
				if( effCmdData != null ) {
					hit = GDSEffectBtlCmd.GetNormalHit( effCmdData, nmlEffect.hit );
				} else {
					// Only effCmdData is replaced here; nothing after this block reads it again.
					effCmdData = nmlEffect;
				}
				// The sound telop on the next statement reads m_lastEffectPos, which holds the
				// position of the most recently placed effect.
				PlayDamageHit( _result, _btlChara, _trgBtlChara, _cmdData, effCmdData, hit );
			}

			// 攻撃SE再生.
			m_menuBattleIcon.PlaySoundEffectTelop( m_lastEffectPos, _btlChara != null ? BattleManager.IsEnemy(_btlChara.charaId) : false, _result.isCritical, ( _result.clearSteffFlag & 384UL ) != 0 );
		}

		// ステータス異常追加エフェクト
		if( _result.applySteffFlag != 0 && _result.isLastHit ) {
			// Only the last hit of a multi-hit result shows the status effect. The masks are
			// tested in order and the first match wins; a flag outside all three masks plays
			// nothing.
			string effName = null;

			if( (_result.applySteffFlag & 137841606656UL) != 0 ) {
				effName = m_strEffHitElement[12];
			} else if( (_result.applySteffFlag & 4070912UL) != 0 ) {
				effName = m_strEffHitElement[10];
			} else if( (_result.applySteffFlag & 130146304UL) != 0 ) {
				effName = m_strEffHitElement[11];
			}
			if(effName!=null) {
				PlaySkillInvokeEffect( _trgBtlChara, effName );
			}
		}
	
		
		// 斬撃エフェクトチェック.
		if( _btlChara != null && _result.isDamage && !_result.isMiss)
		{
			// The weapon trail is played once, then cleared with SetWeaponLocusLine(null, 0), so
			// later hits in the same action skip this until a new line is set.
			GameCharaLogic chara = _btlChara.gameChara;
			if (chara.wepLine != null)
			{
				chara.wepLine.PlaySlashEffect(_btlChara, m_lastEffectPos, m_strEffSlash);
				chara.SetWeaponLocusLine( null, 0 );
			}
		}
		
		// ヒットSEチェック.
		int seId = 0;
		
		// When this mask matches, only this fixed sound plays. The weapon hit sound, element
		// sound, reaction and heal sound in the else branch are all skipped.
		if( (_result.applySteffFlag & 384UL) != 0 ) {
			SoundManager.Play( SND_TYP.SE, 30071);
			
		} else {
		
			// キャラのヒット.
			if( _result.isDamage && !_result.isMiss )
			{
				// Looked up per call from the command id; SPECIAL commands and poison ticks get no
				// weapon hit sound here.
				GDSBtlCmd.TYPE cmdType = GDSBtlCmd.GetBtlCmdType(_cmdData.cmdId);
				// リボルバースペシャルはヒットSEが2回再生されるため、特例的にここではならさないようにする.
				// ブライトネスの攻撃もアタックとはヒットSEが違うためこちらで再生.
				if( cmdType != GDSBtlCmd.TYPE.SPECIAL && _cmdData.cmdId != DEF_BTL_CMD_DEF.SYSTEM_POISON_DAMAGE && _btlChara != null )
				{
					if( _btlChara.gameChara != null
					   && _btlChara.gameChara.wepObj != null )
					{
						CharaSound sound = _btlChara.gameChara.wepObj.GetComponent<CharaSound>();
						if( sound != null
						   && sound.soundSet != null )
						{
							// Looks up the weapon's "hit" cue by the CharaSound object's name; a
							// result of 0 means not found and falls back to the default cue.
							int cueId = GameDataManager.CharaSE.SearchSeId( sound.name, "hit", 0 );
							if( cueId == 0 )
							{
								cueId = 40513;
							}
							SoundManager.Play(SND_TYP.SE, sound.soundSet, cueId);
						}
					}
				}

				// 状態変化系のSE.
				if( (_result.clearSteffFlag & 384UL) != 0 ) {
					SoundManager.Play(SND_TYP.SE, 30340);
				}
				
				if( _result.isGuard ) {
					// Guarded hits always use the guard sound, whatever the element.
					seId = 40080;
				} else {
					seId = 40500;
					if( _result.attackElement != GameDataCommon.ELEMENT.NONE ) {
						// Offsets the base id by the element's enum value. Without an element, the
						// command's lowest set bit among the five low bits picks the sound. For
						// example, cmdFlag 6 has bit 1 clear and bit 2 set, giving 40507.
						seId += (int)_result.attackElement;
					} else if( (_result.cmdApplySteffFlag & 31UL) != 0 ) {
						ulong cmdFlag = _result.cmdApplySteffFlag;
						if( (cmdFlag & 1UL) != 0 ) {
							seId = 40506;
						} else if( (cmdFlag & 2UL) != 0 ) {
							seId = 40507;
						} else if( (cmdFlag & 4UL) != 0 ) {
							seId = 40508;
						} else if( (cmdFlag & 8UL) != 0 ) {
							seId = 40509;
						} else if( (cmdFlag & 16UL) != 0 ) {
							seId = 40510;
						}
					}
				}
				// seId stays 0 only if neither branch ran, which cannot happen inside this damage
				// branch.
				SoundManager.Play(SND_TYP.SE, seId);

				if ((_btlChara != null)
					&& ((_btlChara.IsGuardEndCommand == true) || (_btlChara.IsWaitEndCommand == true)))
				{
					// An extra sound when the attacker is finishing a guard or wait command.
					SoundManager.Play(SND_TYP.SE, 30345);
				}

				if( _cmdData.cmdId != DEF_BTL_CMD_DEF.SYSTEM_POISON_DAMAGE ||
					_result.isDeath )
				{
				// Poison ticks cause a reaction only when they kill. Only the reactionKind
				// assignment depends on the big-damage test, and PlayReaction runs for every hit
				// that passes the outer condition. Kind 2 is limited to big damage on a non-enemy
				// target.
				uint reactionKind = 1; // 怯み再生
				if (_result.isDamageBig && BattleManager.IsEnemy(_trgBtlChara.charaId) == false)
					reactionKind = 2; // のけ反り再生
					_trgBtlChara.PlayReaction(_btlChara, reactionKind, _result.isGuard, _result.isDeath, (_result.clearSteffFlag & 384UL) != 0, _result.isRevival );
				}
				
			}
			// 回復.
			else if( _result.isHeal ||
					 _result.isMpHeal )
			{
				// Heals play m_seHealId; a reaction (kind 1) follows only when the heal also
				// revives.
				SoundManager.Play( SND_TYP.SE, m_seHealId );
				if( _result.isRevival ) {
					_trgBtlChara.PlayReaction( _btlChara, 1, _result.isGuard, _result.isDeath, (_result.clearSteffFlag & 384UL) != 0, _result.isRevival );
				}
			}
		}
	}


	/// <summary>
	/// コマンドのエフェクトを再生する.
	/// </summary>
	/// <param name="_btlChara">バトルキャラ</param>
	/// <param name="_trgBtlCharaAry">対象バトルキャラリスト</param>
	/// <param name="_cmdData">バトル実行コマンドのデータ</param>
	/// <param name="_bHit">ヒットエフェクトかどうか</param>
	/// <param name="_eff">エフェクトのデータ</param>
	/// <param name="_effName">特別なエフェクト名がある場合は指定(nullの場合はデフォルト)</param>
	/// <param name="_addEffect">同時に再生する追加のエフェクト名</param>
	/// <param name="_addEffData">追加のエフェクトデータ</param>
	/// <returns></returns>
	public static GameObject[] PlayCommandEffectToTarget( BattleChara _btlChara, BattleChara[] _trgBtlCharaAry, GDSBtlCmd.Data _cmdData, bool _bHit, GDSEffectBtlCmd.Effect _eff, string _effName = null, string _addEffect = null, GDSEffectBtlCmd.Effect _addEffData = null )
	{
		// With no explicit name, the name comes from _eff by the attacker's attack element, or
		// NONE when there is no attacker or no battle data.
		if( _effName == null ) {
			GameDataCommon.ELEMENT element = GameDataCommon.ELEMENT.NONE;
			if(_btlChara != null ) {
				BattleCharaData data = BattleManager.GetBattleData(_btlChara.charaId);
				if(data!=null) {
					element = data.AttackElement;
				}
			}
			_effName = _eff.GetEffectName( element );
		}

		// Starting values before BattleEffect.GetEffectSQT fills them in by ref. The same three
		// variables are reused for every target and every additional effect below.
		Vector3 pos = _btlChara != null ? _btlChara.transform.position : new Vector3();
		Vector3 scale = new Vector3( 1, 1, 1 );
		Quaternion rot = new Quaternion();

		// A missing main resource aborts everything, including the additional effect. A missing
		// additional resource only skips that effect.
		GameObject resEffect = EffectManager.GetResource( _effName );
		if( resEffect == null ) {
			return null;
		}

		GameObject resAddEffect = string.IsNullOrEmpty( _addEffect ) ? null : EffectManager.GetResource( _addEffect );

		GameObject[] effs = null;
		if( ! _eff.all ) {	// _eff.all=trueの場合(全員指定の場合へ)は別の処理を実行.
			
			// 対象となるキャラクターの数だけ作る.
			effs = new GameObject[ _trgBtlCharaAry.Length ];
			
			// Per-target mode: the result has exactly one slot per entry in _trgBtlCharaAry, so
			// the array must be non-null here.
			int i = 0;
			foreach( BattleChara trgBtlChara in _trgBtlCharaAry ) {

				BattleChara[] trgBtlCharaAry = new BattleChara[]{ trgBtlChara };

				// エフェクトの座標と回転を取得.
				BattleEffect.GetEffectSQT( 
				                          ref scale, 
				                          ref rot, 
				                          ref pos, 
				                          _bHit, 
				                          _eff, 
				                          _btlChara, 
				                          trgBtlCharaAry );
				
				//-------------------------------------
				// 攻撃フィーバー中で戦うのが味方で、物理コマンドの場合はサイズ三倍
				if( _bHit && 
					BattleManager.IsAttackFever() && 
					_btlChara != null &&
					BattleManager.IsEnemy( _btlChara.charaId ) == false && 
					_cmdData.type == GDSBtlCmd.TYPE.ATTACK )
				{
					// Triples whatever scale GetEffectSQT produced, only for hit effects of ally
					// ATTACK commands during attack fever.
					scale *= 3.0f;
				}
				
				// Records the placement position before PlayBattleEffect, so an attach-point
				// override inside that call is not reflected here.
				m_this.m_lastEffectPos = pos;
				
				effs[i] = PlayBattleEffect(
				                           resEffect, 
				                           scale, 
				                           rot, 
				                           pos,
				                           _btlChara,
				                           trgBtlChara,
				                           _cmdData,
				                           _bHit,
				                           _eff );
				
				// 追加エフェクト(PlayBattleEffect関数内でBattleEffect.Playが呼ばれるので、一回づつ再生する).
				if( resAddEffect != null ) {
					// Without its own data, the additional effect reuses this target's placement
					// and _eff. With data, the placement is recomputed, overwriting pos, rot and
					// scale before the next target's GetEffectSQT call.
					var addEff = ( _addEffData != null ) ? _addEffData : _eff;
					if( _addEffData != null ) {
						BattleEffect.GetEffectSQT( 
						                          ref scale, 
						                          ref rot, 
						                          ref pos, 
						                          _bHit, 
						                          addEff, 
						                          _btlChara, 
						                          trgBtlCharaAry );
					}
					PlayBattleEffect( resAddEffect, scale, rot, pos, _btlChara, trgBtlChara, _cmdData, _bHit, addEff );
				}
				// i follows the foreach position, so effs[i] lines up with the target at the same
				// index.
				i++;
			}
			// The additional effects are not included in the returned array; only the main effects
			// are.
			return effs;
		
		
		// _eff.all=trueの場合(全員指定).
		} else {
			// エフェクトは一つ.
			effs = new GameObject[ 1 ];
			
			// エフェクトの座標と回転を取得.
			BattleEffect.GetEffectSQT( 
			                          ref scale, 
			                          ref rot, 
			                          ref pos, 
			                          _bHit, 
			                          _eff, 
			                          _btlChara, 
			                          _trgBtlCharaAry );

			// In all-targets mode, the single effect is placed against the whole array and played
			// with a null target.
			m_this.m_lastEffectPos = pos;
			
			effs[0] = PlayBattleEffect(
			                           resEffect, 
			                           scale, 
			                           rot, 
			                           pos,
			                           _btlChara,
			                           null,
			                           _cmdData,
			                           _bHit,
			                           _eff );
			
			// 追加エフェクト(PlayBattleEffect関数内でBattleEffect.Playが呼ばれるので、一回づつ再生する).
			if( resAddEffect != null ) {
				// The additional effect is spawned once per target only when it has its own data
				// marked as not all. In every other case a single copy reuses the main effect's
				// placement.
				var addEff = ( _addEffData != null ) ? _addEffData : _eff;
				if( _addEffData != null ) {
					// _addEffDataが指定されている場合、ターゲットごとに1つずつ発生を許可する
					if( !_addEffData.all )
					{
						foreach( BattleChara trgBtlChara in _trgBtlCharaAry )
						{
						
							//-------------------------------------
							// エフェクトの座標と回転を取得.
							BattleEffect.GetEffectSQT(
								ref scale,
								ref rot,
								ref pos,
								_bHit,
								addEff,
								_btlChara,
								new BattleChara[]{ trgBtlChara } );
						
							// Each per-target copy gets freshly computed placement, so pos here
							// ends as the last target's, while m_lastEffectPos keeps the main
							// effect's.
							PlayBattleEffect( resAddEffect, scale, rot, pos, _btlChara, trgBtlChara, _cmdData, _bHit, addEff );
						}
					}
					// 指定していない場合1つだけ
					else
					{
						PlayBattleEffect( resAddEffect, scale, rot, pos, _btlChara, null, _cmdData, _bHit, addEff );
					}
				}
				else
				{
					PlayBattleEffect( resAddEffect, scale, rot, pos, _btlChara, null, _cmdData, _bHit, addEff );
				}
			}
			// Always a one-element array in this mode; the element is null if creation failed.
			return effs;
		}
	}

	/// <summary>
	/// バトルエフェクトを再生する.
	/// </summary>
	/// <param name="_resEffect">リソースデータ</param>
	/// <param name="_scale">大きさ</param>
	/// <param name="_rot">回転</param>
	/// <param name="_pos">表示座標</param>
	/// <param name="_btlChara">攻撃したバトルキャラ</param>
	/// <param name="_trgChara">対象となるバトルキャラ</param>
	/// <param name="_cmdData">実行コマンドデータ</param>
	/// <param name="_bHit">ヒットエフェクトかどうか</param>
	/// <param name="_eff">エフェクトデータ</param>
	private static GameObject PlayBattleEffect( GameObject _resEffect, Vector3 _scale, Quaternion _rot, Vector3 _pos, BattleChara _btlChara, BattleChara _trgChara, GDSBtlCmd.Data _cmdData, bool _bHit, GDSEffectBtlCmd.Effect _eff )
	{
		// The attach point is read from the resource prefab. When the attacker has a child with
		// that name, its world position, rotation and lossy scale replace the values passed in.
		EffectAnimation effAnime = _resEffect.GetComponent<EffectAnimation>();
		Transform attachT = null;
		if( _btlChara != null && effAnime != null && effAnime.attachName != null ) {
			attachT = _btlChara.SearchChild( effAnime.attachName );
			if( attachT ) {
				_pos = attachT.position;
				_rot = attachT.rotation;
				_scale = attachT.lossyScale;
			}
		}

		// Returns null from the method when creation fails; no components are set up in that case.
		GameObject obj = EffectManager.CreateGameObject( _resEffect, _pos, _rot );
		if( obj != null ) {

			//----------------------------------------------------
			// エフェクトの大きさをセット.
			obj.transform.localScale = _scale;
			
			// Effects are parented to the attacker's attach point when one was found; otherwise
			// they go to the root of this manager's hierarchy.
			EffectAnimation anime = obj.GetComponent<EffectAnimation>();
			if( anime != null ) {
				if(_btlChara != null && attachT != null ) {
					anime.AttachGameObject( _btlChara.gameObject, attachT.gameObject );
				} else if( m_this.transform.root != null ) {
					anime.AttachGameObject( m_this.transform.root.gameObject, m_this.transform.root.gameObject );
				}
			}

			// パワー指定のあるエフェクト.
			EffectSetPower esp = obj.GetComponent<EffectSetPower>();
			if( esp != null ) {
				// SKILL commands scale the power by the attacker's Mag, e.g. Mag 300 falls in the
				// 251–500 band and gives 0.6. Each charge adds 0.2, capped at 1.0, so Mag 300 with
				// chargeCount 2 gives 1.0.
				EffectParam effParam = new EffectParam();

				// 魔法ツリー.
				if( _cmdData.type == GDSBtlCmd.TYPE.SKILL && _btlChara != null ) {
					BattleCharaData data = BattleManager.GetBattleData( _btlChara.charaId );
					if( data.Mag <= 100 ) {
						effParam.power = 0.2f;
					} else if( data.Mag <= 250 ) {
						effParam.power = 0.4f;
					} else if( data.Mag <= 500 ) {
						effParam.power = 0.6f;
					} else if( data.Mag <= 750 ) {
						effParam.power = 0.8f;
					} else {
						effParam.power = 1.0f;
					}

					// チャージやため.
					if( _btlChara.playAction != null &&
						_btlChara.playAction.chargeCount > 0 ) {
						effParam.power += 0.2f * _btlChara.playAction.chargeCount;
						if (effParam.power > 1.0f) {
							effParam.power = 1.0f;
						}
					}

				} else {
					// For other command types, every DAMAGE status entry of the command is scanned
					// and the last one with a parameter wins. Power is its first parameter divided
					// by 100 (150 gives 1.5), with no cap. Without such an entry, power keeps
					// EffectParam's initial value.
					for( int i=0; i<_cmdData.stEffNum; i++ ) {
						GDSBtlCmd.StEff stEff = BattleManager.GetBtlCmd().stEff[_cmdData.stEffIdx + i];
						if( stEff.stEff.type == GDSBtlStEff.TYPE.DAMAGE ) {
							if( stEff.param != null ) {
								effParam.power = stEff.GetParamInt( 0 ) / 100.0f;
							}
						}
					}
				}

				esp.SetEffPower( effParam );
			}


			// A BattleEffect is configured when the prefab already has one, or when the effect
			// wants to follow a target but no attach point was found. In the second case it is
			// added here.
			BattleEffect be = obj.GetComponent<BattleEffect>();
			
			// バトルアニメーション側で必要な場合.
			if( be != null ||
				( attachT == null && _eff.attach ) ) {

				if( be == null ) {
					be = obj.AddComponent<BattleEffect>();
				}

				be.BtlChara = _btlChara;
				be.BtlEffData = _eff;
				be.TargetChara = _trgChara;
				be.BtlCmdData = _cmdData;
				be.IsHitEffect = _bHit;
				// Computed from the attach state even for a prefab that already carried
				// BattleEffect, so a prefab attach point or a false _eff.attach disables position
				// updates.
				be.UpdatePos = ( attachT == null && _eff.attach );
				be.CallbackHit = m_this.m_callbackHit;
				be.Play();
			}

			// DontRequireReceiver means effects without an AutoDelete handler are left alone
			// silently.
			obj.SendMessage( "AutoDelete", SendMessageOptions.DontRequireReceiver );

			return obj;
		}
		return null;
	}

	/// <summary>
	/// イベント：時間切れ.
	/// </summary>
	/// <param name="_remine_time"></param>
	private void SetTimeOverEvent( float _remine_time = -1.0f )
	{

		// Base minutes before time over: 3 normally, 5 against boss types. A grand boss battle
		// overrides both with 1.
		float after_time = 3.0f;
		// メニュー起動までの時間をセット.
		if( GetEnemyType() == ENEMY_TYPE.BOSS || GetEnemyType() == ENEMY_TYPE.ZAKOBOSS ) {
			after_time = 5.0f;
		}
	
		// グランドボス戦中は一分にする
		if( IsGrandBossBattle() ) {
			after_time = 1.0f;
		}

		// Converts minutes to seconds, e.g. a boss gives 60 × 5 = 300.
		float timeLimit = 60.0f * after_time; //!< 制限時間(s)

		// The default -1 leaves the limit untouched. Any value of 0 or more is subtracted, e.g.
		// 300 − 120 = 180 for a boss.
		if( _remine_time >= 0 ) {
			timeLimit -= _remine_time;
		}

		var ev = new BattleTimeEvent(
			timeLimit,
			-1,
			BattleTimeEvent.EVENT_TYPE.TIME_OVER,
			( int chara_id ) =>
			{
				// Queues the time-over event rather than ending the battle directly.
				BattleManager.AddEventTimeOver();
			},
			( int chara_id, float spend_time, float time_limit, float prev_time ) =>
			{
				// Both times are truncated before subtracting. With a 180 s limit and 125.7 s
				// spent, this gives 180 − 125 = 55.
				int remine_time = (int)time_limit - (int)spend_time;
				// The countdown display is updated only in the last 60 seconds, and negatives are
				// shown as 0.
				if( remine_time <= 60) {

					remine_time = ( remine_time <= 0 ? 0 : remine_time );
				
					BattleManager.m_this.m_menuBattleIcon.SetRemineBattleTime( remine_time );
					
				}
			},
			0.0f,
			BattleCharaDataBase.STEFF.NONE
		);

		// The handle is kept so ChangeGrandBossPhase can remove this event and reset it to 0.
		m_this.m_timeOverEventHdl = m_this.m_timeEventManager.AddEvent( ev );
	}

	/// <summary>
	/// グランドボスバトルのフェーズ進行処理.
	/// </summary>
	private void ChangeGrandBossPhase()
	{
		// Stays true through the reset and is cleared only once the next phase's assets have
		// finished loading.
		m_isChangePhase = true;

		// Captured before the fade so the per-frame callback can tell whether this task has
		// already run the reset.
		int nowPhase = GetGrandBossPhase();

		// フェード終了後に全情報を更新したいので、そのための関数.
		BattleTask task = new BattleTaskCallback(
			() => {
				
				// フェードアウト.
				MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
				
				return true;
			},
			() => {
				// The task moves on only after the fade-out has finished, so the reset below
				// happens off-screen.
				return MenuFade.IsFadeOut();
			},
			() => {
					
				// フェードメニュー.
				m_menuBattleIcon.ResetMenuBreakTime();
				
				// フェードアウト終了待ち.
				if (GetGrandBossPhase() > nowPhase)
				{
                    // After the reset has raised the phase, the callback keeps waiting while
                    // assets are still loading, then removes the circle effect and finishes.
                    m_isChangePhase = AssetLoader.GetLoadNum(false) > 0;
                    if (AssetLoader.GetLoadNum(false) > 0)
					{
						// 次のリソースがまだ読み込まれてないなら待機.
						return false;
					}if (m_effCircle != null)
					{
						Destroy(m_effCircle);
						m_effCircle = null;
					}
					return true;
				}
				else
				{
					// First pass after the fade: tear down the current phase's state. The order
					// matters, since effects and actions are cleared before the characters and
					// their data are reset.
					m_enableUpdateTime = false;
					if (m_effCircle != null)
					{
						Destroy(m_effCircle);
						m_effCircle = null;
					}

					// 中に作成してあるオブジェクトを全部削除(全てのエフェクトを削除).(リセット1).
					EffectManager.DeleteEffectObjectAll(false);
				
					// 行動キャンセル(バトル前準備用).(リセット2).
					ClearAllAction(true, true);

					// イベントのクリア(リセット3).
					ReserveEventList.Clear();
					m_eventList.Clear();
					m_runCmdInfoList.Clear();

					// 指定キャラに関する事をさせない(リセット4).
					for( uint i = 0; i < GetPartyNum(); ++i )
					{
						// Removes the per-character timed events of each party slot so nothing
						// scheduled for the old phase fires later.
						m_timeEventManager.RemoveCharaEvent( GetCharaId( false, i ) );
					}

					// 時間切れ(リセット5).
					if( m_timeOverEventHdl != 0 )
					{
						m_timeEventManager.RemoveEvent( m_timeOverEventHdl );
						m_timeOverEventHdl = 0;
					}

					// フェアリールーレット(リセット6).
					m_isPlayingFairyRoulette = false;

					// コンボ(リセット7).
					if( m_btlTaskCombo != null )
					{
						// Ending the combo and attack-fever tasks through IsEnd before dropping
						// the references lets them stop on their own.
						m_btlTaskCombo.IsEnd = true;
						m_btlTaskCombo       = null;
						m_isPlayingCombo     = false;
					}

					// アタックフィーバータスク(リセット8).
					if( m_btlTaskAttackFever != null )
					{
						m_btlTaskAttackFever.IsEnd = true;
						m_btlTaskAttackFever       = null;
					}

					// 行動キャラクタ(リセット9).
					m_currentCharaId = 1;
					m_nextCharaId    = 1;

					// ビューポートを元に戻してからカメラの情報を変更する(0,0が左下なのでこれで問題ない).
					var aspectCamera = m_btlCamera.GetComponentInChildren<AspectCamera>();
					if( aspectCamera )
					{
						// Restores the full viewport and rebuilds the projection, so camera
						// changes below start from the full screen.
						aspectCamera.ViewPortRect = new Rect( 0, 0, 1.0f, 1.0f );
						aspectCamera.UpdateProjectionMatrix();
					}

					// バトルキャラクタ関連(リセット10).
					var enableBattleCharaAry = GetEnableBattleCharaAll(true, false);
					for( uint i = 0; i < enableBattleCharaAry.Length; ++i )
					{
						// Each active battle character is cleared, moved back to its local origin,
						// freed of special status modes by array index, and its battle data is
						// cleared.
						enableBattleCharaAry[i].Clear(false);
						enableBattleCharaAry[i].transform.localPosition = Vector3.zero;
						enableBattleCharaAry[i].transform.localRotation = Quaternion.identity;

						// 状態異常も解除する
						ClearSpcialSteffModeFromEnemyIndex(i);

						// データを初期化する。
						var data = GetBattleData( enableBattleCharaAry[i].charaId );
						data.Clear(false);
					}
                    m_menuBattleIcon.SetNormalEnemyMedalTarget();   // ハートレスの時に出てきたメダルゲージを消す
                    m_menuPlayerStatus.ResetAllPlayerStatusTab();

					// メニューを閉じるリセット(リセット14).
					m_menuBattleIcon.ClosePanel(true, true);
					m_menuEnemyStatus.ClosePanel(true);

					//!< ここで、グランドボスフェーズが上昇される.
					var statusAry = GetPartyStatus();
					for( int i = 0; i < GetPartyNum(); ++i )
					{
						var battleData = m_btlData[i];
						var status     = statusAry[i];

						// 死んでいる場合は体力を戻してあげる
						int HP = battleData.Hp;
						// Dead members carry over with 1 HP instead of 0 or less. A battle Hp of
						// -5 is stored as 1.
						if (HP <= 0) {
							HP = 1;
						}

						status.NowHp = (ushort)HP;
						status.NowMp = (ushort)battleData.Mp;
					}
					// Raises the phase before the BGM lookup and the AI table reset below, which
					// both use the new value.
					m_grandBossPhase++;

					// ▼グランドボスのBGMは次の曲を指定していた場合は変える.
					GDSSoundData sound = GameDataManager.SoundData;
					// When the next phase's BGM differs from the one playing, the current BGM
					// fades out over 2 seconds. The new track starts later in callbackReady.
					var bgmId = sound.SearchBGMID("bgm_btl_grand_boss_phase" + (m_grandBossPhase+1));
					if (bgmId != m_this.m_bgm.GetSoundID())
						m_this.m_bgm.Stop(2.0f);
					//! グランドボスはパーティ先頭を用いる.
					var btlChara = GetBattleData(GetCharaId(true, 0));
					// 命令テーブルを0にしておく
					btlChara.SetAITableCmdTable(m_grandBossPhase, 0);
					
					// ▼プレイヤパーティのステータスを読み込む.▼
					var   partyStatusAry = PlayDataManager.PlayerData.GetGrandBossPartyStatus((uint)m_grandBossPhase);
					// A null status array for the new phase keeps the current party as is.
					if( partyStatusAry != null )
					{
						// 全滅用プレイヤの総HPを算出.
						m_playerTotalHp = 0;

						for( int i = 0; i < GetPartyNum(); ++i )
						{
							// ステータスを読み込む.
							var playerPartyStatus = partyStatusAry[i];
							
							// Battle用プレイヤーを作成.
							var battleCharaData = CreateBattleCharaData( GetCharaId( false, (uint)i ), playerPartyStatus );
							
							// キャラ差し替えチェック.
							bool isReplace = false;

							// Only a slot whose status object compares unequal to the one last
							// applied gets a rebuilt character and reloaded voice. isReplace tells
							// RegistBattleCharaData about the swap.
							if( m_currentPartyStatus[i] != playerPartyStatus ) {
								var main_chara = CharaMakeUtility.CreateChara(
									"MainChara" + i.ToString("00"),
									playerPartyStatus,
									null,
									CharaMakeUtility.LoadMode.Default
								);

								// キャラリストを登録.
								CharaManager.SetMainChara( (uint)i, main_chara );

								// キャラクターのボイスをロードする.
								CharaManager.LoadCharaVoice( main_chara, main_chara.VoiceIndex );

								isReplace = true;
							}


							// バトルキャラを登録.
							RegistBattleCharaData( battleCharaData, isReplace );

							// プレイヤの総HPを算出.
							m_playerTotalHp += (uint)battleCharaData.MaxHp;
						
							// メダルをプレイヤステータスのスキルからセットアップ.
							m_menuBattleIcon.SetupMedalTableSkill((uint)(i),playerPartyStatus);
						}
						// Stored after the loop, so the next phase change compares against this
						// phase's statuses.
						m_currentPartyStatus = partyStatusAry;

						// スキルセットをバトルキャラに補正.
						UpdateEquipSkillStatus();
					}
					m_btlPlayer = SetupPlayerChara("Player", 0);

					// ブレイクゲージを非表示に.
					MenuBoost.SetVisible( false, false );
				}
				// Returning false here, like the loading wait above, keeps the task waiting. The
				// next pass sees the raised phase and takes the upper branch.
				return false;
			}
		);

		// The boss's MaxHp is read before the telop, which shows the phase's total damage against
		// it. All follow-up tasks are queued only after the telop finishes.
		var bossData = GetBattleData( GetCharaId( true, 0 ) );
		m_menuBattleIcon.PlayPhaseTotalDamageTelop( m_grandBossPhaseDamage, bossData.MaxHp, () =>
		{
				// コンボの時はタテゲージを消しておう.
				m_menuBattleIcon.ResetComboTarget();

				// フェードアウトしながらオブジェクトを全削除.
				BattleTask.AddTask( task );

				//-------------------------------------
				// フェードアウト＞フェードイン演出.
				{
					
					// Queued after the reset task. Tasks are added in the order reset, fade-in,
					// encounter event, battle start, and task is reassigned for each step.
					var taskSetup = new BattleTaskEncountInEvent.SetupParam();
					taskSetup.m_camera = m_btlCamera;
					taskSetup.m_menu_fade = m_menuFade;
					taskSetup.m_visiblePlayer = false;	// プレイヤを表示するかどうか.
					taskSetup.m_menu = IsGrandBossBattle() ? m_menuBattleIcon : null;	// グランドボス戦中はメニューの色制御の都合上必要.
					taskSetup.callbackReady = () =>
					{
						// BGMを読み込んで再生すれば次に表示されるモンスターのBGMが鳴る.
						GDSSoundData sound = GameDataManager.SoundData;
						// prevBgmId holds the track for phase m_grandBossPhase + 1 and nextBgmId
						// the one for m_grandBossPhase. The first is played only when the two
						// differ.
						var prevBgmId = sound.SearchBGMID("bgm_btl_grand_boss_phase" + (m_grandBossPhase+1));
						var nextBgmId = sound.SearchBGMID("bgm_btl_grand_boss_phase" + m_grandBossPhase);

						if (IsGrandBossBattle() && prevBgmId != nextBgmId)
						{
							m_this.m_bgm = SoundManager.Play(SND_TYP.BGM, prevBgmId);
						}
					};
					
					task = new BattleTaskEncountInEvent( taskSetup );
					BattleTask.AddTask( task );
				}
				
				//-------------------------------------
				// モンスターエンカウント演出.
				task = new BattleTaskStartEvent( m_btlCamera, m_btlCameraStartPos, m_menuBattleIcon, true );
				BattleTask.AddTask( task );
				
				//-------------------------------------
				// バトル開始.
				task = new BattleTaskStart( m_menuBattleIcon, m_btlCamera.GetComponentInChildren<Camera>(), 0.67f, 0, null, false, null );
				// m_grandBossPhaseDamage is reset after all tasks are queued, so the next phase's
				// telop counts only damage dealt in that phase.
				BattleTask.AddTask( task );

				// ダメージは初期化する.
				m_grandBossPhaseDamage = 0;

		});
	}
}
