/*
 * Static queries and settings that all go through the single manager instance in m_this. They read
 * and update the slot table m_btlData, whose first three entries are scanned as the player side
 * and the next three as the enemy side. They also work on the reserved event list, the
 * status-effect flags and the battle menu, camera and sound. The side-scanning helpers stop at the
 * first null slot, so each side's characters must fill slots from the front. StartBattlePlay turns
 * on movement and commands and fires the opening commands, and StartBattleResult turns them off
 * again and moves the camera, menu and BGM into the result state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Net;

/// <summary>
/// 戦闘マネージャ
/// <summary>
public partial class BattleManager : MonoBehaviour
{
	//配置してある有効キャラクタ数を取得
	private static uint GetEnableCharaNum( bool _bEnemy )
	{
		// Counts the slots on one side whose isDelete is false. The enemy side starts at slot 3,
		// and both sides scan three slots. A null slot ends the scan, so with slots 3 and 4 filled
		// and slot 5 null, the result is at most 2.
		uint charaNum = 0;
		uint startIndex = 0;
		uint endNum = 3;
		if (_bEnemy) {
			startIndex = 3;
			endNum = 3;
		}

		for (uint l = 0; l < endNum; l++) {
			BattleCharaData data = m_this.m_btlData[startIndex + l];
			if (data == null) {
				break;
			}
			
			if (data.isDelete == false) {
				charaNum++;
			}
		}

		return charaNum;
	}

	public static bool IsExistWaitAttackChara(bool _bEnemy)
	{
		// Scans the whole table and skips null slots instead of stopping at them, taking the side
		// from IsEnemy on each charaId. It returns true at the first character that is not playing
		// an action and whose nextActTime has reached zero or below.
		foreach (BattleCharaData charaData in m_this.m_btlData) {
			if (charaData == null) {
				continue;
			}

			if (IsEnemy(charaData.charaId) != _bEnemy) {
				continue;
			}

			if (charaData.isPlayingAct == false && charaData.nextActTime <= 0.0f) {
				return true;
			}
		}
		return false;
	}

	//生存している味方、または敵のキャラクタを取得します。
	public static BattleChara[] GetActiveBattleCharaAll(bool _bEnemy)
	{
		int charaLength = 0;
		uint startIndex = 0;
		uint endNum = 3;
		if (_bEnemy) {
			startIndex = 3;
			endNum = 3;
		}

		// Results are packed from the front of a three-entry buffer. When GetBattleChara returns
		// null, charaLength does not advance, so the next living character overwrites that
		// position.
		BattleChara[] activeCharas = new BattleChara[3];

		for (uint l = 0; l < endNum; l++) {
			BattleCharaData bcd = m_this.m_btlData[startIndex + l];
			if (bcd == null) {
				break;
			}
			
			if (bcd.isDeath == false) {
				activeCharas[charaLength] = GetBattleChara(bcd.charaId);
				if (activeCharas[charaLength] != null) {
					charaLength++;
				}
			}
		}
		// Returns null rather than an empty array when nobody on the side is alive, so callers
		// must check for null before reading Length.
		if (charaLength <= 0) {
			return null;
		}

		// Trims the buffer to the entries actually found. For example, if two characters are
		// alive, the result has Length 2.
		Array.Resize(ref activeCharas, charaLength);

		return activeCharas;
	}

	/// <summary>
	/// 消滅キャラも含めてすべてのBattleCharaを取得
	/// </summary>
	public static BattleChara[] GetEnableBattleCharaAll(bool _bEnemy, bool _noCheckDelete = false)
	{
		int length = 0;
		uint startIdx = 0;
		uint endIdx = 3;
		if (_bEnemy) {
			startIdx = 3;
			endIdx = 3;
		}
		
		BattleChara[] chara = new BattleChara[3];
		for (uint i = 0; i < endIdx; i++) {
			BattleCharaData bcd = m_this.m_btlData[startIdx + i];
			if (bcd == null) {
				break;
			}
			
			// Unlike GetActiveBattleCharaAll, isDeath is not checked here. _noCheckDelete set to
			// true also keeps deleted characters, so the only things dropped are null slots and
			// characters with no BattleChara.
			if (_noCheckDelete || bcd.isDelete == false) {
				chara[length] = GetBattleChara(bcd.charaId);
				if (chara[length] != null) {
					length++;
				}
			}
		}
		if (length <= 0) {
			return null;
		}
		
		Array.Resize(ref chara, length);
		
		return chara;
	}
	//--------------------------------------------------
	/// <summary>
	/// ［public］次のキャラクタIDを取得
	/// <summary>
	/// <param name="_charaId">キャラクタID</param>
	/// <param name="_checkNextCmdChara">予約リストの先頭のコマンドのキャラが居ればそれを優先</param>
	/// <returns>次のキャラクタID</returns>
	public static byte GetNextCharaId(byte _charaId, bool _checkNextCmdChara = false )
	{
		//予約リストの先頭のコマンドのキャラにロックオン
		if( _checkNextCmdChara )
		{
			// キャラ変更時に次のキャラを優先して指定する処理
			if (m_this.m_reserveNextCharaId != (byte)0) {
				// A reserved id is handed out once: clearing it makes the next call fall back to
				// the reserve list or the normal rotation.
				byte nextChara = m_this.m_reserveNextCharaId;
				m_this.m_reserveNextCharaId = 0;
				return nextChara;
			}
			//確定直後にキャラクタ変更が挟まると移動できずリソース消費が出来なくなるので、確定済みの行動だけチェック
			LinkedListNode<EVENT> reserveFirst = m_this.ReserveEventList.First;
			// Only the head node is examined. If it is not a CMD event, the method falls through
			// to the rotation below rather than searching further down the list.
			if (reserveFirst != null) {
				EVENT ev = reserveFirst.Value;
				if (ev.type == (byte)EVENT_TYPE.CMD) {
					return ev.charaId;
				}
			}
		}

		// Keeps the low two bits, so player ids 1..3 map to themselves as a 1-based slot number.
		// maxIndex is the length of the first dimension of m_btlPlayer.
		byte charaIndex = (byte)(_charaId & 3);
		byte maxIndex = (byte)m_this.m_btlPlayer.GetLength(0);	// 味方最大数
		
		// Steps to the next living player, wrapping past maxIndex back to 1. Example with maxIndex
		// 3 and _charaId 3, slot 0 dead and slot 1 alive: 3 becomes 4, wraps to 1 (dead), then 2
		// (alive), so 2 is returned. If no other player is alive, the loop ends when it comes back
		// round to _charaId and returns that id.
		do {
			charaIndex++;	// 味方の次のインデックス
			if (charaIndex > maxIndex)
				charaIndex = 1;
			
			BattleCharaData charaData = m_this.m_btlData[charaIndex-1];
			if (charaData != null) {
				if (charaData.isDeath == false) {
					break;
				}
			}
		} while (charaIndex != _charaId);
		
		return charaIndex;
	}

	public static byte GetReserveTopCharaId()
	{
		// Skips any non-CMD events at the head of the list and returns the first CMD's charaId, or
		// 0 when the list holds no CMD.
		LinkedListNode<EVENT> node = m_this.m_reserveEventList.First;
		while (node != null) {
			EVENT ev = node.Value;
			if (ev.type == (byte)EVENT_TYPE.CMD) {
				return ev.charaId;
			}
			node = node.Next;
		}
		return 0;
	}

	public static byte GetReserveLastCharaId()
	{
		LinkedListNode<EVENT> node = m_this.m_reserveEventList.Last;
		// Walks back from the tail, counting trailing CHARA_CHANGE events. At the first event of
		// any other type, it advances that event's charaId once per counted change. Example:
		// [CMD(1), CHARA_CHANGE, CHARA_CHANGE] with every player alive gives 1→2→3, so 3 is
		// returned. 0 is returned for an empty list or one holding only changes.
		int charaChange = 0;
		while (node != null) {
			EVENT ev = node.Value;
			if (ev.type == (byte)EVENT_TYPE.CHARA_CHANGE) {
				charaChange++;
			} else {
				byte charaId = ev.charaId;
				for (int i = 0; i < charaChange; i++) {
					// Calls GetNextCharaId with its default false, so the reserved id in
					// m_reserveNextCharaId is neither returned nor consumed here.
					charaId = GetNextCharaId(charaId);
				}
				return charaId;
			}
			node = node.Previous;
		}
		return 0;
	}

	public static bool DeleteTopCharaChange()
	{
		// The tail node is the one tested, and the same tail node is the one removed.
		LinkedListNode<EVENT> node = m_this.m_reserveEventList.Last;
		// Returns false and leaves the list unchanged when it is empty or when its tail is any
		// other event type.
		if ( node != null ) {
			EVENT ev = node.Value;
			if (ev.type == (byte)EVENT_TYPE.CHARA_CHANGE) {
				m_this.m_reserveEventList.RemoveLast();
				return true;
			}
		}
		return false;
	}

	public static void ClearAttackFeverEventList()
	{
		m_this.m_attackFeverReserveEventList.Clear();
	}

	/// <summary>
	/// 敵可変防御を解除
	/// </summary>
	public static void ClearAllGuardMode()
	{
		// Enemy indices 0..2 are each tried, and a missing or unguarded enemy is simply skipped.
		for (uint i = 0; i < 3; i++) {
			ClearGuardModeFromEnemyIndex(i);
		}	// endfor
	}
	/// <summary>
	/// _charaIdのキャラの可変防御を解除
	/// </summary>
	/// <param name="_charaId">CharaID.</param>
	public static bool ClearGuardMode(byte _charaId)
	{
		// Player ids return false without touching any data. For enemies, the value from
		// GetCharaIndex is used as the enemy index.
		if (IsEnemy(_charaId) == false) {
			return false;
		}	// endif
		return ClearGuardModeFromEnemyIndex((uint)GetCharaIndex(_charaId));
	}

	/// <summary>
	/// _indexで指定された敵のガードモードを解除します
	/// </summary>
	/// <param name="_index">敵インデックス</param>
	private static bool ClearGuardModeFromEnemyIndex(uint _index)
	{
		BattleCharaData data = m_this.m_btlData[BTL_MEMBER_NUM + _index];
		if (data == null) {
			return false;
		}	// endif
		// Acts only when SteffFlag shares a bit with the mask 384. The cleared flags are then
		// copied to the BattleChara view so both objects hold the same value. True means something
		// was cleared.
		if ((data.SteffFlag & 384UL) != 0UL)	// オーバワールドの可変防御
		{
			data.ClearGuardMode(true);
			BattleChara chara = GetBattleChara(data.charaId);
			if (chara != null) {
				chara.SteffFlag = data.SteffFlag;
			}	// endif
			return true;
		} else {
			return false;
		}	// endif
	}

	/// <summary>
	/// 敵スペシャル行動パターンを解除
	/// </summary>
	public static void ClearAllSpcialEnemyActMode()
	{
		for (uint i = 0; i < 3; i++) {
			ClearSpcialSteffModeFromEnemyIndex(i);
		}	// endfor
	}
	/// <summary>
	/// _charaIdのキャラの敵スペシャル行動パターンを解除
	/// </summary>
	/// <param name="_charaId">CharaID.</param>
	public static bool ClearSpcialSteffMode(byte _charaId)
	{
		if (IsEnemy(_charaId) == false) {
			return false;
		}	// endif
		return ClearSpcialSteffModeFromEnemyIndex((uint)GetCharaIndex(_charaId));
	}

	/// <summary>
	/// _indexで指定された敵のスペシャル行動モードを解除します
	/// </summary>
	/// <param name="_index">敵インデックス</param>
	private static bool ClearSpcialSteffModeFromEnemyIndex(uint _index)
	{
		BattleCharaData data = m_this.m_btlData[BTL_MEMBER_NUM + _index];
		if (data == null) {
			return false;
		}	// endif
		// Same pattern as the guard clear, but keyed on ENEMY_SPECIAL_ACT, and it clears the
		// guard, prohibit-attack and time-limit-attack modes together before syncing the view's
		// flags.
		if ((data.SteffFlag & (ulong)BattleCharaDataBase.STEFF.ENEMY_SPECIAL_ACT) != 0UL)	// 敵スペシャル行動パターンデバフ
		{
			data.ClearGuardMode(true);
			data.ClearProhibitAttackMode(true);
			data.ClearTimeLimitAttackMode(true);
			BattleChara chara = GetBattleChara(data.charaId);
			if (chara != null) {
				chara.SteffFlag = data.SteffFlag;
			}	// endif
			return true;
		} else {
			return false;
		}	// endif
	}

	/// <summary>
	/// 行動できなくなるステータスの効果を味方全員から解除する
	/// </summary>
	public static void ClearAllNoActSteff()
	{
		// Indices 0..2 address the player-side slots directly, without the enemy offset used by
		// the guard helpers.
		for (uint i=0 ; i<3 ; ++i ) {
			ClearNoActSteffIndex(i);
		}	// endfor
	}

	/// <summary>
	/// 行動できなくなるステータスの効果を指定したキャラから解除する
	/// </summary>
	/// <param name="_index">対象の配置インデックス</param>
	/// <returns>成否</returns>
	private static bool ClearNoActSteffIndex(uint _index)
	{
		BattleCharaData data = m_this.m_btlData[_index];
		if (data == null)
		{
			return false;
		}
		
		if ((data.SteffFlag & (ulong)BattleCharaDataBase.STEFF.NO_ACT) != 0UL)	// 行動不能状態
		{
			// Walks bits upward from the lowest and posts one AddEventStatusEffect per set NO_ACT
			// bit. Example: noActFlags 0b1010 posts events for 2 and then 8, and the loop ends
			// once both bits have been removed from noActFlags.
			ulong noActFlags = data.SteffFlag & (ulong)BattleCharaDataBase.STEFF.NO_ACT;
			ulong checkFlag = 1UL;
			while (noActFlags != 0UL) {
				if ((noActFlags & checkFlag) != 0UL)
				{
					AddEventStatusEffect(data.charaId, true, (BattleCharaDataBase.STEFF)checkFlag);
					noActFlags &= ~checkFlag;
				}
				checkFlag <<= 1;
			}
			// Removes all NO_ACT bits in one step after the events are queued, then pushes the new
			// flags to the player status menu. The method returns true for any non-null slot, even
			// when nothing was cleared.
			data.SteffFlag = data.SteffFlag & ~(ulong)BattleCharaDataBase.STEFF.NO_ACT;
			m_this.m_menuPlayerStatus.SetSteffFlg(GetCharaIndex(data.charaId), data.SteffFlag);
		}
		
		return true;
	}

	/// <summary>
	/// ターゲットキャラを取得
	/// <summary>
	/// <param name="_charaId">キャラクタID</param>
	/// <returns>ターゲットキャラクタID</returns>
	private static byte GetTargetCharaId( byte _charaId )
	{
		// Targets are picked from the side opposite to _charaId. 0 is returned when that side has
		// no active characters.
		bool bEnemy = IsEnemy(_charaId);
		uint enableNum = GetActiveCharaNum(!bEnemy);
		if ( enableNum <= 0 )
			return 0;

		// The random float is truncated to a byte and taken as a position among the living
		// targets, counted from the first slot of that side.
		byte toFoe = (byte)RandRange( 0.0f, (float)enableNum );		// ランダム指定
		uint startIndex = 0;
		if (bEnemy == false)
		{
			startIndex = 3;
		}

		uint rIndex = 0;
		byte next = 0;
		// Counts living targets until the count reaches toFoe. Example: enemy slots 3 dead, 4 and
		// 5 alive, toFoe 1: slot 3 is skipped, slot 4 is target 0, and slot 5 matches and returns
		// 16+2+1 = 19. A null slot before the match gives 0.
		while (next < enableNum)
		{
			BattleCharaData cData = m_this.m_btlData[startIndex + rIndex];
			if (cData == null) {
				break;
			}

			if (cData.isDeath == false)
			{
				if (next == toFoe)
				{
					// CharaIdは (1~3 : プレイヤー , 17~19 : 敵)
					return (byte)(16 * ((bEnemy == true) ? 0 : 1) + rIndex + 1);
				}
				next++;
			}
			rIndex++;
		}
		
		return 0;
	}
	/// <summary>
	/// 戦闘コマンドデータを取得
	/// <summary>
	/// <param name="_cmdId">戦闘コマンドＩＤ</param>
	/// <returns>戦闘コマンドデータ</returns>
	public static GDSBtlCmd.Data SearchBtlCmdData( uint _cmdId )
	{
		// Looks up the command in the shared game data rather than in m_btlCmd.
		return GameDataManager.BattleCommand.SearchBtlCmdData( _cmdId );
	}

	/// <summary>
	/// 戦闘コマンドを取得
	/// <summary>
	/// <returns>戦闘コマンド</returns>
	public static GDSBtlCmd GetBtlCmd()
	{
		// Returns the command table held by this manager. CheckEffectiveBattleCommand indexes its
		// stEff array.
		return m_this.m_btlCmd;
	}

	/// <summary>
	/// 戦闘カメラアニメーションの再生（ゲームメインカメラ）
	/// <summary>
	/// <param name="_name">アニメーション名</param>
	/// <param name="_autoStop">フレーム終了後、繰り返しを行わない</param>
	/// <param name="_trans">起点にするTransform(nullなら戦闘マネージャのトランスフォーム)</param>
	public static void PlayCameraAnime( string _name, bool _autoStop, Transform _trans = null )
	{
	}

	/// <summary>
	/// コマンドの発動可否を判定
	/// <summary>
	/// <param name="_charaId">キャラクタＩＤ</param>
	/// <param name="_cmdId">戦闘コマンドＩＤ</param>
	/// <returns>発動するコマンドを指定した場合はtrueを返す</returns>
	public static bool CheckEffectiveBattleCommand( byte _charaId, uint _cmdId )
	{
		// Dry run: check_flg is set, and actor and reactor are both the caller, so every status
		// effect of the command is evaluated against the caller itself into one shared Result.
		BattleCharaData actorData = GetBattleData(_charaId);

		GDSBtlCmd.Data cmdData = SearchBtlCmdData(_cmdId);
		if (cmdData == null) {
			return false;
		}
		BattleStatusEffect.Result result = new BattleStatusEffect.Result();
		BattleStatusEffect.Info info = new BattleStatusEffect.Info();
		info.result = result;
		info.cmdData = cmdData;
		info.actor = actorData;			// 念のため
		info.reactor = actorData;		// 念のため
		info.check_flg = true;

		bool anyApplied = false;
		// The command's effects are the stEffNum entries starting at stEffIdx in the stEff table.
		// The |= keeps calling InvokeStatusEffect for every entry, even after one has reported
		// true.
		for (int j=0 ; j<cmdData.stEffNum ; ++j )
		{
			info.stEff = GetBtlCmd().stEff[cmdData.stEffIdx + j];
			
			anyApplied |= BattleStatusEffect.InvokeStatusEffect(ref info);
		}	//endfor
		// Decision order below: no effect applied or a miss gives false; revival or damage gives
		// true; then healing, status flags to add and status flags to remove are checked in turn.
		if (!anyApplied)
		{
			return false;
		}

		//コマンド発動が回避された場合は選択禁止を返す
		if (result.isMiss)
		{
			return false;
		}

		if (result.isRevival)
		{
			return true;
		}

		//ダメージを与えるならば発動
		if (result.isDamage)
		{
			return true;
		}
		//回復を行うならば、次の回復でそのステータスがゼロよりも大きくなる場合のみ発動
		if (result.isHeal)
		{
			// A negative damage value is treated as healing. Example: hpDamage -50 with Hp 80 of
			// 100 gives true; at 100 of 100 it falls through to the flag checks.
			if (result.hpDamage < 0 && actorData.Hp < actorData.MaxHp ) {
				return true;
			}
			if (result.mpDamage < 0 && actorData.Mp < actorData.MaxMp ) {
				return true;
			}
		}
		// Added flags count only if none of them are already set, while removed flags count if at
		// least one of them is currently set.
		if (result.applySteffFlag != 0UL && (result.applySteffFlag & actorData.SteffFlag) == 0UL)
		{
			return true;
		}
		if (result.clearSteffFlag != 0UL && (result.clearSteffFlag & actorData.SteffFlag) != 0UL)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// 同系統のコマンドが予約に入っているかどうか
	/// </summary>
	/// <param name="_chara_id">対象者.chara_id.</param>
	/// <param name="_cmdId">比較対象コマンドID.</param>
	/// <returns>true:同系統の効果なし false:既に同系統の効果が掛かっている</returns>
	public static bool CheckReserveSameTypeCmd(byte _chara_id, uint _cmdId)
	{
		// True means the command may be reserved. A command id that is not found gives false.
		GDSBtlCmd.Data compCd = SearchBtlCmdData(_cmdId);
		if (compCd == null) {
			return false;
		}
		GDSBtlStEff.TYPE compType = GetBtlCmd().GetMainStatusEffectType(compCd);
		// Only commands whose main status effect is ABNORMAL are checked against the reserve list;
		// any other type is always allowed.
		if (compType != GDSBtlStEff.TYPE.ABNORMAL) {
			return true;	// 攻撃力、防御力に関するコマンド以外は問題無し
		}	// endif
		// Scans the whole reserve list for CMD events from the same side as _chara_id whose
		// command has the same main effect type.
		LinkedListNode<EVENT> reserveFirst = m_this.ReserveEventList.First;
		while (reserveFirst != null) {
			EVENT ev = reserveFirst.Value;
			if (ev.type == (byte)EVENT_TYPE.CMD &&
				IsEnemy(ev.charaId) == IsEnemy(_chara_id)) {
				GDSBtlCmd.Data cmdData = SearchBtlCmdData(ev.param0);
				GDSBtlStEff.TYPE effectType = GetBtlCmd().GetMainStatusEffectType(cmdData);
				if (compType == effectType) {
					return false;	// 同系統のコマンドが既に予約済み
				}	// endif
			}
			reserveFirst = reserveFirst.Next;
		}	// endwhile
		return true;	// 同系統のコマンドが無かった場合
	}

	/// <summary>
	/// 防御コマンドを使用できるかどうか調べます
	/// </summary>
	/// <returns>true:防御実行可能 / false:防御禁止中</returns>
	public static bool CheckEnableRunGuardCmd()
	{
		// With no living enemies the guard is refused. With fewer than three it is always allowed,
		// and the checks below apply only to a full enemy side.
		BattleChara[] enemyArray = GetActiveBattleCharaAll(true);
		if (enemyArray == null) {
			return false;
		}
		if (enemyArray.Length < 3) {
			return true;
		}

		foreach(BattleChara chara in enemyArray)
		{
			BattleCharaData data = GetBattleData(chara.charaId);
			// Any living enemy carrying a bit of the mask 384 blocks the guard command.
			if((data.SteffFlag & 384UL) > 0UL) {	// オーバワールドの可変防御行動
				return false;
			}
		}

		// A guard command that is already running, or one queued in m_eventList, also blocks a
		// second one.
		foreach(RunCmdInfo info in m_this.m_runCmdInfoList) {
			if (info.cmdData.cmdId == DEF_BTL_CMD_DEF.SKILL_GUARD) {
				return false;
			}
		}
		
		foreach (EVENT ev in m_this.m_eventList) {
			if( ev.type == (byte)EVENT_TYPE.CMD &&
			    ev.param0 == DEF_BTL_CMD_DEF.SKILL_GUARD )
			{
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// ネットワーク結果情報取得
	/// </summary>
	public static BattleEncounterStoredAction.RequestParam_battle_result GetResultInfoForNetwork()
	{
		return m_this.m_btlResultInfo;
	}

	/// <summary>
	/// 現在、実行中のルーレット回数を返します
	/// <summary>
	/// <returns>現在、実行中のルーレット回数</returns>
	public static int GetFairyRouletteCount()
	{
		// Returns 0 when the battle icon menu is missing, instead of failing.
		if(m_this.m_menuBattleIcon == null) {
			return 0;
		}

		return m_this.m_menuBattleIcon.FairyRouletteCount;
	}
	
	//--------------------------------------------------
	/// <summary>
	/// リザルトアイテムリストに追加登録
	/// </summary>
	/// <param name="_item">アイテム情報.</param>
	public static void AddBtlResultItemList(ItemInfo _item)
	{
		m_this.m_btlResultItem.Add(_item);
	}
	/// <summary>
	/// リザルトアイテムリストを取得
	/// </summary>
	/// <returns>リザルトアイテムリスト.</returns>
	public static List<ItemInfo> GetBtlResultItemList()
	{
		return m_this.m_btlResultItem;
	}
	/// <summary>
	/// ケーキテロップのアイテムとしてIDを設定する
	/// </summary>
	/// <returns>成否</returns>
	/// <param name="_item_id">アイテム番号.</param>
	public static bool SetOtainItem(uint _item_id)
	{
		if (m_this != null) {
			// Always requests one item for the telop. false is returned only when there is no
			// manager.
			return m_this.m_menuBattleIcon.SetOtainItem(_item_id, 1u);
		} else {
			return false;
		}
	}
	/// <summary>
	/// 獲得アイテムを表示する
	/// </summary>
	public static void ShowOtainItem()
	{
		m_this.m_menuBattleIcon.ShowObtainTelop(0.5f);
	}
	/// <summary>
	/// 所持金リストを追加
	/// </summary>
	/// <param name="_add_money">加算する値.</param>
	public static void AddBtlResultMoney(int _add_money)
	{
		// Adds to a running total, so negative values lower it.
		m_this.m_btlResultMoney += _add_money;
	}
	/// <summary>
	/// 所持金取得
	/// </summary>
	/// <returns>所持金.</returns>
	public static int GetBtlResultMoney()
	{
		return m_this.m_btlResultMoney;
	}
	/// <summary>
	/// リザルト報酬取得済フラグ
	/// </summary>
	/// <value><c>true</c> if this instance is get reward; otherwise, <c>false</c>.</value>
	public static bool IsGetBtlResultReward
	{
		get
		{
			return m_this.m_getResultReward;
		}
		set
		{
			m_this.m_getResultReward = value;
		}
	}
	/// <summary>
	/// ルーレットの結果情報をセットする
	/// </summary>
	/// <param name="_enemy_index">Enemy_index.</param>
	/// <param name="_rlt_type">_rlt_type.</param>
	public static void SetResultRoulleteInfo(int _enemy_index, int _rlt_type)
	{
		// Fills the cookie roulette slot when a cookie is in use and either more than one roulette
		// is running or the medal pop is disabled. Otherwise it fills the normal slot.
		// _enemy_index indexes m_createEnemyData.
		var retParam = GetResultInfoForNetwork ();
		if (retParam.is_use_cookie && (GetFairyRouletteCount() > 1 || m_this.m_menuBattleIcon.EnableFairyMedalPop == false)) {
			retParam.roulette_cookie.enemy_cd		= (int)m_this.m_createEnemyData[_enemy_index].paramInfo.id;
			retParam.roulette_cookie.enemy_level	= m_this.m_createEnemyData[_enemy_index].lv;
			retParam.roulette_cookie.action			= _rlt_type;
		} else {
			retParam.roulette_normal.enemy_cd		= (int)m_this.m_createEnemyData[_enemy_index].paramInfo.id;
			retParam.roulette_normal.enemy_level	= m_this.m_createEnemyData[_enemy_index].lv;
			retParam.roulette_normal.action			= _rlt_type;
		}
	}
	//--------------------------------------------------
	/// <summary>
	/// カメラのロック
	/// </summary>
	/// <param name="_bLock">If set to <c>true</c> _b lock.</param>
	public static void SetLockCamera( bool _bLock )
	{
		m_this.m_bLockCamera = _bLock;
	}

	/// <summary>
	/// 移動を指定したtransform位置にさせる
	/// <summary>
	/// <param name="_movePos">トランスフォーム</param>
	public static void SetCameraMovePos(Transform _movePos)
	{
		m_this.m_btlCamera.SetMovePos(_movePos, false);
	}
	//--------------------------------------------------
	/// <summary>
	/// 移動可能フラグ
	/// </summary>
	/// <param name="flag">true: 可能, false: 不可能</param>
	public static void SetEnableMove( bool _flag )
	{
		m_this.m_isEnableMove = _flag;
	}

	/// <summary>
	/// 移動可能かどうか
	/// </summary>
	/// <returns>true: 可能, false: 不可能</returns>
	public static bool IsEnableMove()
	{
		return m_this.m_isEnableMove;
	}

	/// <summary>
	/// コマンド入力可能フラグ
	/// </summary>
	/// <param name="flag">true: 可能, false: 不可能</param>
	public static void SetEnableCommand( bool _flag )
	{
		m_this.m_isEnableCommand = _flag;
	}

	/// <summary>
	/// コマンド入力可能かどうか
	/// </summary>
	/// <returns>true: 可能, false: 不可能</returns>
	public static bool IsEnableCommand()
	{
		return m_this.m_isEnableCommand;
	}

	/// <summary>
	/// 妖精ルーレット実行中かどうか
	/// </summary>
	/// <returns>True: 開始された.</returns>
	public static bool IsStartFairyRoulette()
	{
		return m_this.m_menuBattleIcon.IsRunningExcludeMenu;
	}
	/// <summary>
	/// 動作チェック用
	/// 妖精ルーレット動作中
	/// </summary>
	/// <returns><c>true</c>, if playing fairy roulette was ised, <c>false</c> otherwise.</returns>
	public static bool IsPlayingFairyRoulette()
	{
		return m_this.m_isPlayingFairyRoulette;
	}
	/// <summary>
	/// 動作チェック用
	/// COMBO動作中
	/// </summary>
	/// <returns><c>true</c>, if playing combo was ised, <c>false</c> otherwise.</returns>
	public static bool IsPlayingCombo()
	{
		return m_this.m_isPlayingCombo;
	}
	/// <summary>
	/// 動作チェック用
	/// ESCAPE動作中
	/// </summary>
	/// <returns><c>true</c>, if playing escape was ised, <c>false</c> otherwise.</returns>
	public static bool IsPlayingEscape()
	{
		return m_this.m_isPlayingEscape;
	}

	/// <summary>
	/// 動作チェック用
	/// 第2形態移行フラグ
	/// </summary>
	/// <returns>第2形態移行フラグ</returns>
	public static bool IsChangePhase()
	{
		return m_this.m_isChangePhase;
	}

	/// <summary>
	/// キャラの移動とコマンド入力を自動で可能にするまでの待ち時間を設定
	/// </summary>
	/// <param name="_flag">If set to <c>true</c> _flag.</param>
	public static void SetAutoEnableMoveAndCommand(bool _flag)
	{
		if (_flag) {
			// true sets a 0.5 second wait, and false sets 0 seconds.
			m_this.m_fAutoEnableMoveAndCommandWaitTime = 0.5f;
		} else {
			m_this.m_fAutoEnableMoveAndCommandWaitTime = 0f;
		}
	}

	//--------------------------------------------------
	/// <summary>
	/// Transform情報をコピーする.
	/// </summary>
	/// <param name="_dst">ＴｒａｎｓｆｒｍＤＳＴ.</param>
	/// <param name="_src">ＴｒａｎｓｆｒｍＳＲＣ.</param>
	public static void CopyTransform( Transform _dst, Transform _src )
	{
		// Copies local values only, so the result matches the source's world pose only when both
		// transforms share the same parent.
		_dst.localScale		= _src.localScale;
		_dst.localRotation	= _src.localRotation;
		_dst.localPosition	= _src.localPosition;
	}

	/// <summary>
	/// Transform情報を補間しながらコピーする.
	/// </summary>
	/// <param name="_dst">コピー先のTransform.</param>
	/// <param name="_src0">補間もとのTransform.</param>
	/// <param name="_src1">補間さきのTransform.</param>
	/// <param name="_rate">補間レート(0.0f〜1.0f).</param>
	public static void CopyTransformInterp( Transform _dst, Transform _src0, Transform _src1, float _rate )
	{
		// Unity's Lerp functions clamp _rate to 0..1. For example, at 0.25 between local positions
		// (0,0,0) and (4,0,0), the result is (1,0,0).
		_dst.localScale		= Vector3.Lerp( _src0.localScale,	_src1.localScale,	_rate );
		_dst.localRotation	= Quaternion.Lerp( _src0.localRotation,	_src1.localRotation,	_rate );
		_dst.localPosition	= Vector3.Lerp( _src0.localPosition,	_src1.localPosition,	_rate );
	}

	/// <summary>
	/// 指定キャラクタを表示/非表示.
	/// </summary>
	public static void SetCharaActiveAll( bool _active, bool _bEnemy )
	{
		GameObject[] objChara = _bEnemy ? m_this.m_btlEnemy : m_this.m_btlPlayer;

		foreach( GameObject obj in objChara ){
			// Empty entries in the object array are skipped, so a partly filled side is handled.
			if( obj == null )
				continue;

			obj.SetActive( _active );
		}
	}

	/// <summary>
	/// プレイヤーキャラの表情を変更.
	/// </summary>
	public static void PlayCharaFaceAnimePlayer( GameCharaLogic.FaceType _faceType )
	{
		GameObject[] objChara = m_this.m_btlPlayer;
		
		foreach( GameObject obj in objChara ){
			if( obj == null )
				continue;

			BattleChara chara = obj.GetComponent<BattleChara>();
			if( chara == null )
				continue;

			chara.PlayFaceAnime( _faceType );
		}
	}

	/// <summary>
	/// 死亡エフェクトの表示.
	/// </summary>
	/// <param name="_obj">キャラの情報.</param>
	public static void PlayDeathEffect( BattleChara _obj )
	{
		// Nothing is shown when no death effect name is set or when the prefab cannot be loaded.
		if(string.IsNullOrEmpty(m_this.m_strEffDeath) == false)
		{
			// サイズ調整はキャラありきなので、表示位置もキャラありきで。
			Vector3 pos = _obj.WaistTransform.position;
			// Uses the waist's horizontal position with y set to 0, so the effect sits at ground
			// level under the character.
			pos.y = 0.0f;
			
			// 演出開始
			GameObject prefab = EffectManager.GetResource( m_this.m_strEffDeath );
			if( prefab != null ) {
				GameObject obj = EffectManager.CreateGameObject( prefab, pos, prefab.transform.localRotation, pos );
				obj.transform.parent = m_this.transform.root;	// バトルマネージャーの親（BattleScripts-0）
				
				// スケール調整
				float scale = _obj.charaHeight / 1.5f;
				obj.transform.localScale = new Vector3(scale, scale, scale);
				
				// DontRequireReceiver stops SendMessage from raising an error when the prefab has
				// no AutoDelete handler.
				obj.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// ボス死亡SEテロップをリクエスト
	/// </summary>
	/// <param name="_obj">キャラの情報.</param>
	public static void PlayBossDeathSeTelop(BattleChara _obj)
	{
		BattleCharaData data = GetBattleData(_obj.charaId);
		if (data != null) {
			// The telop plays only for big monsters or bosses, and a character with no battle data
			// is ignored.
			if (data.isBigMonster == true || data.isBoss == true) {
				m_this.m_menuBattleIcon.PlaySoundEffectBossDeathTelop(_obj.HeadTransform.position, 0f);
			}
		}
	}
	//--------------------------------------------------
	/// <summary>
	/// 戦闘パラメータ構築
	/// </summary>
	/// <param name="_param">Parameter.</param>
	public static void SetupBattleParam( SetupParam _param )
	{
		// Stored in a static field, so it can be set before a manager instance exists.
		s_setupParam = _param;
	}
	/// <summary>
	/// バトルタイプを取得
	/// </summary>
	/// <returns>バトルタイプ.</returns>
	public static BTL_TYPE GetBattleType()
	{
		if( m_this == null ) {
			// Falls back to NORMAL when no manager exists, so callers outside a battle get a
			// value.
			return BTL_TYPE.NORMAL;
		}
		return m_this.m_btlType;
	}
	/// <summary>
	/// 敵種別を取得
	/// </summary>
	/// <returns>敵種別.</returns>
	public static ENEMY_TYPE GetEnemyType()
	{
		return m_this.m_enemyType;
	}
	/// <summary>
	/// バトル属性フラグ郡を取得
	/// </summary>
	/// <returns>The battle attribute.</returns>
	public static uint GetBattleAttr()
	{
		return m_this.m_btlAttr;
	}
	/// <summary>
	/// バトル属性フラグを取得
	/// </summary>
	/// <returns>The battle attribute.</returns>
	/// <param name="_attr">Attribute.</param>
	public static bool IsBattleAttr(BattleManager.BTL_ATTR _attr)
	{
		// Bit test. For example, attributes 0b0110 with _attr 0b0100 give true.
		return (GetBattleAttr() & ((uint)_attr)) != 0;
	}
	/// <summary>
	/// クエストの配布アイテムリストに登録
	/// </summary>
	/// <param name="_item">追加アイテム情報</param>
	public static void AddQuestDropList(QuestDropItem _item)
	{
		// Items added while no manager exists are dropped.
		if( m_this != null ) {
			m_this.m_questDropList.Add(_item);
		}
	}
	/// <summary>
	/// クエストの配布アイテムリストを取得
	/// </summary>
	/// <returns>クエストの配布アイテムリスト</returns>
	public static QuestDropItem[] GetQuestDropList()
	{
		// ToArray returns a new array, so changes to it do not affect the stored list.
		return m_this.m_questDropList.ToArray();
	}
	/// <summary>
	/// クエストで配布するアイテムのリストを登録
	/// </summary>
	/// <param name="_item_id_array">配布アイテムリスト.</param>
	public static void SetQuestItemList(uint[] _item_id_array)
	{
		m_questItemIDArray = _item_id_array;
	}
	/// <summary>
	/// アタックフィーバー時のコンボ加算比率
	/// </summary>
	/// <param name="_rate">アタックフィーバー時のコンボ加算比率.</param>
	public static void SetAttackFeverAddRate( float _rate )
	{
		m_this.m_menuBattleIcon.SetFeverAddRate ( _rate );
	}

	/// <summary>
	/// アタックフィーバー時間の倍率を外から差し込む
	/// </summary>
	public static void SetAttackFeverTimeRate( float _rate ) 
	{
		m_this.m_menuBattleIcon.SetFeverTimeRate( _rate );
	}

	/// <summary>
	/// バトルに必要なマニュアルを開けます
	/// <summary>
	/// <param name="_is_no_anime">アニメーション無しで開く</param>
	public static void OpenBattleMenu( bool _is_no_anime )
	{
		m_this.m_menuBattleIcon.OpenPanel( _is_no_anime );
	}

	/// <summary>
	/// バトルに必要なマニュアルを閉じます
	/// <summary>
	/// <param name="_is_no_anime">アニメーション無しで閉じる</param>
	/// <param name="_is_hide_status">ステータス類も消す場合は true</param>
	public static void CloseBattleMenu( bool _is_no_anime, bool _is_hide_status )
	{
		m_this.m_menuBattleIcon.ClosePanel( _is_no_anime, _is_hide_status );
	}

	public static void PlayMenuVictory()
	{
		m_this.m_menuBattleIcon.PlayMenuVictory();
	}

	/// <summary>
	/// バトルを終了しリザルトを開始する
	/// </summary>
	public static void StartBattleResult()
	{
		// リザルト画面遷移フラグ操作
		m_this.m_startBattleResult = true;

		// Only the reference is dropped here. The effect objects themselves are removed by the
		// next call.
		if ( m_this.m_effCircle != null ) {
			m_this.m_effCircle = null;
		}

		//リザルト用に行動を強制終了され生存しているエフェクトを全て削除する
		EffectManager.DeleteEffectObjectAll(false);

		// Input is turned off before the camera and characters are rearranged for the result
		// screen.
		SetEnableMove( false );
		SetEnableCommand( false );
		
		Transform trans;

		//カメラもリザルト用の絵作りポジションへ移動する
		trans = m_this.m_cameraCtrl.transform;
		// Both the camera controller and the battle camera are moved to the same result pose.
		CopyTransform( trans, m_this.m_btlCameraResultPos );

		trans = m_this.m_btlCamera.transform;
		CopyTransform( trans, m_this.m_btlCameraResultPos );



		//BGM の切り替え
		CloseBattleMenu( true, true );

		// The grand boss battle uses its own result track, and every other battle uses the normal
		// one.
		string cueName =  IsGrandBossBattle() ? "bgm_btl_result_grand_boss" : "bgm_btl_result";
		
		SoundManager.Play(SND_TYP.BGM, GameDataManager.SoundData.SearchBGMID(cueName));
		
		PlayCharaFaceAnimePlayer( GameCharaLogic.FaceType.Normal );

		// リザルト準備まで非表示
		SetCharaActiveAll( false, false );
		SetCharaActiveAll( false, true );
		m_this.m_btlCamera.SetLookAtBtlChara( null );

		// 獲得アイテムをIDを元に収集
		bool has_item = false;
		// The drop list is emptied before UpdateQuestPhase runs, so entries added earlier in the
		// battle are not carried into the result.
		m_this.m_questDropList.Clear();
		m_this.UpdateQuestPhase(true, ref has_item);

		SetLockCamera( true );
	}
	//--------------------------------------------------
	//
	// 対象キャラにエフェクトサークルを表示
	//
	//--------------------------------------------------
	private void ShowEffectCircle( byte _charaId, float _delay = 0.0f )
	{
		// The effect is loaded by a coroutine after _delay. The callback stores it in m_effCircle,
		// parents it to the root, and adds a SyncTransform so it follows the character with its Y
		// pinned to m_effCircleOffsetY. If the character's object is missing, the circle is shown
		// without following anyone.
		base.StartCoroutine( m_this.ShowEffectCoroutine(m_strEffCircle, _delay, (GameObject in_obj)=>{
			m_effCircle = in_obj;
			
			// エフェクト表示
			if ( m_effCircle != null ) {
				m_effCircle.SendMessage("LiveRequest", SendMessageOptions.DontRequireReceiver);
				m_effCircle.transform.parent		= base.transform.root;	// バトルマネージャーの親（BattleScripts-0）

				GameObject obj = GetBattleObject(_charaId);
				if(obj != null){
					SyncTransform sync = m_effCircle.AddComponent<SyncTransform>();
					sync.SetConstrain(SyncTransform.Constrain.PosY, true);
					sync.Position = new Vector3(0.0f, m_effCircleOffsetY, 0.0f);
					sync.SyncPosition = obj.transform;
				}
			}
		}));
	}
	//--------------------------------------------------
	/// <summary>
	/// 戦闘ＢＧＭを再生.
	/// </summary>
	public static void PlayBattleBGM()
	{
		// If a BGM is already playing, it is not restarted. When it is silent or fading, it is
		// faded back to full volume over 0.5 seconds, and the method returns.
		if( m_this.m_bgm != null
		 && m_this.m_bgm.IsPlaying() == true ){
			if( m_this.m_bgm.GetVolume() <= 0.0f ||
			    m_this.m_bgm.IsFading() == true ){
				m_this.m_bgm.FadeVolume( 1.0f, 0.5f );
			}
			return;
		}
		
		int	bgmid   = m_this.m_bgmNo;
		GDSSoundData	sound_data = GameDataManager.SoundData;
		
		// A positive m_bgmNo is used as is. Otherwise the track is chosen from the enemy type,
		// with zako0 as the default.
		if( bgmid <= 0 )
		{
			bgmid = sound_data.SearchBGMID( "bgm_btl_zako0" );
			if( GetEnemyType() == ENEMY_TYPE.ZAKOBOSS ){
				bgmid = sound_data.SearchBGMID( "bgm_btl_zako_boss" );
			}else if( GetEnemyType() == ENEMY_TYPE.BOSS ){
				if(IsGrandBossBattle()) {
					bgmid = sound_data.SearchBGMID( "bgm_btl_grand_boss_phase1" );
				} else {
					bgmid = sound_data.SearchBGMID( "bgm_btl_boss" );
				}
			}else if( GetBattleType() == BTL_TYPE.NORMAL ){
				// Normal battles alternate tracks using a static flag that persists between
				// battles. The first such battle plays zako0 and sets the flag, and the next plays
				// zako1.
				string cue = s_switchFieldBgmFlag ? "bgm_btl_zako1" : "bgm_btl_zako0";
				bgmid = sound_data.SearchBGMID( cue );
				s_switchFieldBgmFlag = !s_switchFieldBgmFlag;
			}
		}
		
		if( bgmid == sound_data.SearchBGMID( "bgm_btl_boss" ) ){
			// 一時停止中のBGMがあれば再開してボスBGMとして扱う
			SoundData bgm = SoundManager.GetBGM();
			// A paused BGM is resumed and m_boss_bgm is reused as the handle, instead of starting
			// a new playback of the boss track.
			if(bgm != null && bgm.IsPause() == true) {
				SoundManager.PauseBGM(false, 0.0f);
				m_this.m_bgm = m_this.m_boss_bgm;
			} else {
				m_this.m_bgm = SoundManager.Play (SND_TYP.BGM, bgmid);
			}
		}else{
			m_this.m_bgm = SoundManager.Play( SND_TYP.BGM, bgmid );
		}
		
		// The boss track gets three AISAC control values set right after it starts.
		if( m_this.m_bgm != null && bgmid == sound_data.SearchBGMID( "bgm_btl_boss" ) ){
			m_this.m_bgm.SetAISAC( 0x0a,	1.0f );
			
			m_this.m_bgm.SetAISAC( 0x0b,	0.0f );
			m_this.m_bgm.SetAISAC( 0x0c,	0.0f );
		}
	}

	/// <summary>
	/// 戦闘用SoundSetを解放
	/// </summary>
	public static void DestroySoundSet()
	{
		// An empty SoundSetName is skipped, so there is nothing to unload.
		if(string.IsNullOrEmpty(m_this.SoundSetName) == false)	// 空の時は解放しない
		{
			SoundManager.UnloadSoundSet(m_this.SoundSetName);
		}

		// 超究極戦の場合は「grand_boss_sound」フォルダ内にあるSoundSetを解放する
		if (IsGrandBossBattle()) {
			// In a grand boss battle, every sound sheet listed in the outside parameters is also
			// unloaded.
			foreach (var sound_set_name in GameDataManager.OutSideParam.Param.grand_boss_sound_qsheet) {
				SoundManager.UnloadSoundSet(sound_set_name);
			}
		}
	}

	/// <summary>
	/// バトルの進行命令を出す
	/// </summary>
	public static void StartBattlePlay()
	{
		// 移動する・使用するコマンドを入力できる状態にする
		SetEnableMove(true);
		SetEnableCommand(true);

		// エフェクトサークル表示を行う
		m_this.ShowEffectCircle(GetCurrentCharaID());
		
		// Opening commands run only on a fresh start: there is no resume data, or it was saved
		// before play began, and this method has not run yet in the battle.
		if(m_resumeData == null || m_resumeData.StartBattlePlay == false)
		{
			if( m_this.m_startBattlePlay == false )
			{
				bool isArearide = false;

				//エリア騎乗
				if( PlayDataManager.PlayerData.IsRide == true && GetBattleType() == BattleManager.BTL_TYPE.NORMAL )
				{
					GDSRideConfig.RideData ride = PlayDataManager.PlayerData.GetRideData();
					if( ride != null )
					{
						// The ride skill fires only for BeforeBtlAttak skills. Parameter 0 is the
						// command id, and parameter 1 is the chance in percent.
						if( ride.RideSkillData.SkillType == GDSRideConfig.RideSkillType.BeforeBtlAttak || isArearide == true)
						{

							uint battStactionCmd = (uint)(isArearide ? 42000005 : ride.RideSkillData.GetParamInt(0)); 
							// Random.Range with int bounds returns 0..99, and the test is <=. A
							// chance of 30 therefore succeeds on 31 of 100 rolls, and 99 or more
							// always succeeds.
							bool battStactionRate = UnityEngine.Random.Range(0, 100) <= (isArearide ? 100 : ride.RideSkillData.GetParamInt(1));

							if( battStactionRate == true && battStactionCmd > 0 )
							{
								GDSBtlCmd.Data cmdData = GameDataManager.BattleCommand.SearchBtlCmdData(battStactionCmd);

								// The ride command is run as the character in player slot 0.
								byte charaId = GetCharaId(false,0);

								RunCmdInfo info = m_this.CreateRunCmdInfo(GetBattleChara(charaId), 0, cmdData);

								PlayPopupSkillName( cmdData, 0, false );
								
								//エフェクトが再生されない場合は、そのままヒット処理を実行
								if(m_this.PlayEffectInvoke(GetBattleChara(charaId), null, info) == false)
								{
									//戦闘共通ヒットアクション
									m_this.PlayHit(charaId, 0, info);
								}
							}
						}
					}
				}


				//常時使用可能な戦闘開始コマンド
				BattleChara[] activePlayers = GetActiveBattleCharaAll(false);
				// Each distinct BattleStartCmd among living players is collected once, so two
				// players sharing a command trigger it only once. An id of 0 means none.
				List<uint> cmdList = new List<uint>();

				foreach(BattleChara chara in activePlayers)
				{
					var cData = GetBattleData(chara.charaId);

					if (cData.BattleStartCmd == 0)
					{
						continue;
					}

					if (cmdList.Contains(cData.BattleStartCmd) == false)
					{
						cmdList.Add(cData.BattleStartCmd);
					}
				}

				foreach( uint cmdId in cmdList ){
				    GDSBtlCmd.Data cmd = GameDataManager.BattleCommand.SearchBtlCmdData(cmdId);
					if( cmd != null ){
						// Same <= roll as the ride skill, using the command's specUseProb as the
						// percentage.
						if( UnityEngine.Random.Range(0,100) <= cmd.specUseProb ){ //発動確率判定
							RunPlayerCommand( new CommandData(){ commandId = cmdId, force = true } );
						}
					}
					
				}
			}
		}
		

		// Set after the opening commands, so a later call skips them.
		m_this.m_startBattlePlay = true;

		MenuFade.SetActiveBlurFade(false);

		m_this.m_enableUpdateTime = true;
		
		if( m_this.m_lightData != null)
		{
			m_this.StartCoroutine( m_this.FadeDof() );
		}

		// A default time-over event is registered only when no handle exists yet.
		if (m_this.m_timeOverEventHdl == 0) {
			m_this.SetTimeOverEvent(-1.0f);
		}
		//強制敗北時は時間切れのコマンドを設定
		if(IsBattleForceLose())
		{
			// A forced-loss battle adds a 20-second timed event whose completion queues a fixed
			// command for the chara id it receives. Its per-tick action does nothing.
			BattleTimeEvent be = new BattleTimeEvent(20.0f,
			                                         17,
			                                         BattleTimeEvent.EVENT_TYPE.FORCE_ATTACK,
			                                         new BattleTimeEvent.CompleteAction((int chara_id) =>
			                                                                            AddEventCommand((byte)chara_id, 32001099u)),
			                                         new BattleTimeEvent.TimeAction(delegate(int chara_id, float spend_time, float time_limit, float prev_time){}));
			m_this.m_timeEventManager.AddEvent(be);

		}

		//バトル再開データがある場合にメニューを復元する
		if(m_resumeData != null && m_resumeData.StartBattlePlay == true)
		{
			m_this.m_menuBattleIcon.LoadResumeMenuData(m_resumeData.m_MenuData);
		}

		//ブースト表示
		if (MenuBoost.GetPreset() != MenuBoost.Preset.Battle) {
			// The Battle preset is pushed only when it is not already current. Otherwise it is
			// just made visible, so the same preset is never pushed twice.
			MenuBoost.PushPreset(MenuBoost.Preset.Battle);
		} else {
			MenuBoost.SetVisible (true, true);
		}
	}
}
