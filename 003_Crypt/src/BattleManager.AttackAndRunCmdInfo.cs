/*
 * Runs the attack side of a battle. It builds and configures the drop dice, and plays the
 * skill-name popups, invoke effects and start sounds when an attack begins. EndAttack finishes an
 * attack by playing any hits not yet shown, advancing action timers and applying absorbed HP or MP
 * and reflected damage. Commands in flight are RunCmdInfo records in m_runCmdInfoList, keyed by a
 * handle. CreateRunCmdInfo adds a record, SetupRunCmdInfoTarget fills its targets,
 * SearchRunCmdInfo finds it, and CancelRunCmdInfo and DeleteRunCmdInfo remove it. Static members
 * reach instance state through m_this. The rest sets up battle character objects and switches the
 * active character, counting turns.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// バトルマネージャ.
/// </summary>
public partial class BattleManager : MonoBehaviour {

	/// <summary>
	/// Coroutine that waits until both dice prefabs are loaded, polling once per frame, then
	/// instantiates them and releases the resource entries. It links drop dice to simulation dice
	/// by matching GameObject names, hides every die, and fills the dice manager's items and result
	/// flags from s_setupParam.
	/// </summary>
	private IEnumerator CreateDropDice() {
		MenuResourceManager.LoadResource("DropDice");
		MenuResourceManager.LoadResource("DiceSimulation");
		while( MenuResourceManager.IsLoadedResource("DropDice") == false ||
			   MenuResourceManager.IsLoadedResource("DiceSimulation")== false ){
			yield return null;
		}

		m_dropDice = MenuResourceManager.CreateGameObject("DropDice");
		m_dropDice.transform.parent = m_dropDiceRoot.transform;

		m_diceSimulation = MenuResourceManager.CreateGameObject<DropDiceSimulation>("DiceSimulation");
		// The simulation is parented to this manager's parent, not to m_dropDiceRoot, so it stays
		// outside the drop dice hierarchy.
		m_diceSimulation.transform.parent = this.transform.parent;

		MenuResourceManager.RemoveResource("DropDice");
		MenuResourceManager.RemoveResource("DiceSimulation");

		DropDiceManager dice_mngr = m_dropDice.GetComponent<DropDiceManager>();
		if( dice_mngr != null) {
			RollOfDice[] dices_of_drop = dice_mngr.DiceArray;
			RollOfDice[] dices_of_simu = m_diceSimulation.GetComponentsInChildren<RollOfDice>();
			int drop_num = dices_of_drop.Length;
			int simu_num = dices_of_simu.Length;
			
			// Each drop die is compared with every simulation die. When several simulation dice
			// share one drop die's name, the last match is the one left in m_posture_capture, and
			// each matching simulation die targets that drop die in posture slot 0.
			for( int di = 0 ; di < drop_num ; di++ ) {
				for( int si = 0 ;  si < simu_num ; si++ ) {
					if( dices_of_drop[di].name == dices_of_simu[si].name ) {
						PostureCapture pstcap = dices_of_simu[si].gameObject.GetComponent<PostureCapture>();
						if( pstcap != null ) {
							dices_of_drop[di].m_posture_capture = pstcap;
							pstcap.SetPostureDest(0, dices_of_drop[di].gameObject);
						}
					}
				}
			}

			// Both sets of dice start inactive; the loops above only wire them up.
			for( int di = 0 ; di < drop_num ; di++ ) {
				dices_of_drop[di].gameObject.SetActive(false);
			}

			for( int si = 0 ;  si < simu_num ; si++ ) {
				dices_of_simu[si].gameObject.SetActive(false);
			}

			dice_mngr.SetDropItem( m_dropItemList );
			
			DropDiceManager.ServerDiceResult msg = dice_mngr.GetServerDiceResult();
			
			// All chance flags are cleared first, so after the switches below only the flags
			// picked by the current lot set numbers are true.
			msg.rare_chance_force.Force3 = false;
			msg.rare_chance_force.Force2  = false;
			msg.rare_chance_force.Keep  = false;

			msg.rare_chance.Force3 = false;
			msg.rare_chance.Force2 = false;
			msg.rare_chance.Keep = false;
			
			msg.normal_chance_force.Force3 = false;
			msg.normal_chance_force.Force2 = false;
			msg.normal_chance_force.Keep = false;
			
			msg.normal_chance.Force3 = false;
			msg.normal_chance.Force2 = false;
			msg.normal_chance.Keep = false;
			
			msg.normal_drop_chance 	=	false;
			msg.rare_drop_chance	=	false;
			
			Debug.Log("DropDice S_Rare Rot Type:" + s_setupParam.srare_item_info.lot_set_no);
			// Lot sets 1 to 3 switch on rare_chance_force flags cumulatively: 1 gives Force3, 2
			// adds Force2, 3 adds Keep. Sets 4 to 6 follow the same pattern on rare_chance. Any
			// other value leaves every rare flag false.
			switch(s_setupParam.srare_item_info.lot_set_no) {
			case 1:
				msg.rare_chance_force.Force3 = true;
				break;
			case 2:
				msg.rare_chance_force.Force3 = true;
				msg.rare_chance_force.Force2 = true;
				break;
			case 3:
				msg.rare_chance_force.Force3 = true;
				msg.rare_chance_force.Force2 = true;
				msg.rare_chance_force.Keep = true;
				break;
			case 4:
				msg.rare_chance.Force3 = true;
				break;
			case 5:
				msg.rare_chance.Force3 = true;
				msg.rare_chance.Force2 = true;
				break;
			case 6:
				msg.rare_chance.Force3 = true;
				msg.rare_chance.Force2 = true;
				msg.rare_chance.Keep = true;
				break;
			}
			
			Debug.Log("DropDice Rare Rot Type:" + s_setupParam.rare_item_info.lot_set_no);
			// Here the rare item lot set drives the normal_* flags. For example, 15 sets
			// normal_chance.Force3 and Force2, and 13 sets all three normal_chance_force flags.
			switch(s_setupParam.rare_item_info.lot_set_no) {
			case 11:
				msg.normal_chance_force.Force3 = true;
				break;
			case 12:
				msg.normal_chance_force.Force3 = true;
				msg.normal_chance_force.Force2 = true;
				break;
			case 13:
				msg.normal_chance_force.Force3 = true;
				msg.normal_chance_force.Force2 = true;
				msg.normal_chance_force.Keep = true;
				break;
			case 14:
				msg.normal_chance.Force3 = true;
				break;
			case 15:
				msg.normal_chance.Force3 = true;
				msg.normal_chance.Force2 = true;
				break;
			case 16:
				msg.normal_chance.Force3 = true;
				msg.normal_chance.Force2 = true;
				msg.normal_chance.Keep = true;
				break;
			}
			
			Debug.Log("DropDice Normal Rot Type:" + s_setupParam.normal_item_info.lot_set_no);
			// Only lot set 9 enables the drop chances, and it enables both the normal and the rare
			// one together.
			switch(s_setupParam.normal_item_info.lot_set_no) {
			case 9:
				msg.rare_drop_chance = true;
				msg.normal_drop_chance = true;
				break;
			}
			
			dice_mngr.TuduraItemID = (System.UInt32)s_setupParam.tudura_info.item_id;
			dice_mngr.TuduraItemNum = s_setupParam.tudura_info.num;
		}

	}

	/// <summary>
	/// Waits one frame, then restores the near and nearest depth-of-field values from
	/// m_saveDofParam and marks the post effects for update.
	/// </summary>
	private System.Collections.IEnumerator FadeDof() {
		yield return null;
		m_lightData.DOFParam.near = m_saveDofParam.near;
		m_lightData.DOFParam.nearest = m_saveDofParam.nearest;
		m_lightData.SetUpdateFlagPostEff();
	}

	public static void SetShadowDistance(float _shadowDistance)
	{
		// A negative saved length means nothing has been saved yet. Only the first call records
		// the original shadow distance, so later calls cannot overwrite it with a value this
		// method set.
		if (m_this.m_saveShadowLength < 0f)
		{
			m_this.m_saveShadowLength = QualitySettings.shadowDistance;
		}
		QualitySettings.shadowDistance = _shadowDistance;
	}

	/// <summary>
	/// Spawns the skill invoke effect under a character, using m_strEffSkillInvoke when no name is
	/// given. Returns the instance, or null when the prefab is not found.
	/// </summary>
	public static GameObject PlaySkillInvokeEffect(BattleChara _chara, string _effName = null)
	{
		if (_effName == null)
		{
			_effName = m_this.m_strEffSkillInvoke;
		}
		GameObject effPrefab = GetEffectResource(_effName);
		if (effPrefab != null)
		{
			Transform trans = _chara.WaistTransform;
			Vector3 pos = trans.position;
			// The effect sits on the ground below the waist (y forced to 0) and faces the same way
			// as the character.
			pos.y = 0f;
			GameObject effGo = (GameObject)GameObject.Instantiate(effPrefab, pos, _chara.transform.rotation);
			if (effGo != null)
			{
				//大きさは幅から
				float scale  = _chara.charaWidth / 1.5f;
				// Scale is the width divided by 1.5, with a floor of 1. A width of 3 gives 2; a
				// width of 1.2 gives 0.8, which is raised to 1.
				if (scale < 1f)
				{
					scale = 1f;
				}
				effGo.transform.localScale = new Vector3(scale, scale, scale);

				// SyncTransform keeps the effect following the waist transform in global space,
				// offset upward by half the character height, with the PosY constraint switched
				// on.
				SyncTransform st = effGo.AddComponent<SyncTransform>();
				st.Position = new Vector3(0f, _chara.charaHeight * 0.5f, 0f);
				st.SyncPosition = trans;
				st.Rotation = _chara.transform.rotation;
				st.Scale = effGo.transform.localScale;
				st.SyncGlobal = true;
				st.SetConstrain(SyncTransform.Constrain.PosY, true);
				// The message is sent even if no component handles it; DontRequireReceiver
				// prevents an error in that case.
				effGo.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
				
				GDSEffectSE gds = GameDataManager.EffectSE;
				PlayEffectSE eseCom = effGo.AddComponent<PlayEffectSE>();
				eseCom.SetupPlay(_effName, trans.position);
			}
			return (effGo);
		}
		return (null);
	}



	public static GDSBtlCmd.Data StartBattleAttack(BattleChara _chara, BattleChara _trgChara, GDSBtlCmd.Data _cmdData, int _nameIndex = 0)
	{
		// SPECIAL commands skip the name popup and the invoke effect, but still get the start
		// sound below. Guard break commands get no name popup. Inside this branch, only SKILL
		// commands reach the invoke effect.
		if (_cmdData.type != GDSBtlCmd.TYPE.SPECIAL)
		{
			if (_cmdData.cmdId != DEF_BTL_CMD_DEF.SKILL_GUARD_BREAK && _cmdData.cmdId != DEF_BTL_CMD_DEF.SKILL_RED_GUARD_BREAK)
			{
				PlayPopupSkillName(_cmdData, _nameIndex, _chara.IsWaitEndCommand);
			}
			
			if( _cmdData.type == GDSBtlCmd.TYPE.SKILL || _cmdData.type == GDSBtlCmd.TYPE.SPECIAL  ) {
				//キャラの立ち位置スキル発動の渦描画
				PlaySkillInvokeEffect(_chara, null);
			}
		}

		PlayCommandStartSE(_chara, _cmdData, _chara.transform.position);

		// Returns the same command data it was given.
		return (_cmdData);
	}

	public static void PlayPopupSkillName(GDSBtlCmd.Data _cmdData, int _nameIndex, bool _end_cmd)
	{
		if (_cmdData == null)
		{
			return;
		}
		string cmdName = _cmdData.GetCmdName();
		if (String.IsNullOrEmpty(cmdName))
		{
			return;
		}
		// A name can hold several variants separated by "<BR>". With "A<BR>B", index 1 shows "B".
		// An out-of-range index such as 2 keeps the whole unsplit string.
		string [] nameAry = cmdName.Split(new string[]{"<BR>"}, StringSplitOptions.RemoveEmptyEntries);
		if (nameAry != null && _nameIndex < nameAry.Length)
		{
			cmdName = nameAry[_nameIndex];
		}
		// Adds a color markup prefix for commands flagged as the end command.
		if( _end_cmd ) cmdName = "[FFFF00]" + cmdName;
		m_this.m_menuEnemyStatus.StartPopupSkillName(cmdName, 2f, 0f);
	}
	
	System.Collections.IEnumerator WaitTimeCallbackCoroutine(float _time, Func<bool> _waitLoad, Action _callback)
	{
		// A time of zero or less skips the delay. If _waitLoad is already true, the callback runs
		// without waiting another frame.
		if (_time > 0.0f)
		{
			yield return new WaitForSeconds(_time);
		}

		while (_waitLoad() == false)
		{
			yield return null;
		}

		_callback();
	}

	public static void EndBattleAttackMenu()
	{
		m_this.m_menuEnemyStatus.EndPopupSkillName(false);
	}


	//敵残り時間を進める
	//_rate参照時1.0基準で、計算
	// 0.5なら、0.5倍の時間で、 2.0なら、2倍の時間で進む
	public static void UpdateTurnTime(float _rate = 1f)
	{
		// Scales the per-turn time by _rate. For example, a base of 1.5 with a rate of 2 advances
		// 3. Only living enemies have their next action time moved. The same amount is added to
		// m_turnUpdateTime and to the just-system cool time.
		float time = GetTurnDeleteTime() * _rate;
		//次の行動順を決める
		foreach (BattleCharaData data in m_this.m_btlData)
		{
			if (data == null)
			{
				continue;
			}
			if (IsEnemy(data.charaId) == false)
			{
				continue;
			}
			if (data.isDeath == true)
			{
				continue;
			}
			data.DeltaNextActTime(time);
		}

		m_this.m_turnUpdateTime += time;

		//ジャスト回避のクールタイム「時」を進める
		m_this.m_menuBattleIcon.AddDeleteJustSystemTime(time);
	}

	public static void EndAttack(BattleChara _btlChara, RunCmdInfo _cmdInfo)
	{
		// A null character falls back to id 0.
		byte charaId = (_btlChara != null ? _btlChara.charaId : (byte)0);
		RunCmdInfo.Target [] targetAry = _cmdInfo.target;

		// With no target array, this is a single-target attack, so the hit is played against
		// targetId. The array is then read again so that any targets filled in during PlayHit are
		// handled below.
		if (targetAry == null)
		{
			m_this.PlayHit(charaId, _cmdInfo.targetId, _cmdInfo);
			//単体攻撃
			targetAry = _cmdInfo.target;
		}

		int totalDamage = 0;
		if (targetAry != null)
		{
			// Adds up each target's damage. For targets that still have a character, it plays the
			// hits not yet shown: with hitNum 3 and hitCount 1, PlayHit runs twice.
			for (int i = 0; i < targetAry.Length; i++)
			{
				totalDamage += targetAry[i].nowTotalDamage;

				if (targetAry[i].trgChara == null)
				{
					continue;
				}
				
				if (targetAry[i].hitCount < _cmdInfo.hitNum)
				{
					for (uint hit = targetAry[i].hitCount; hit < _cmdInfo.hitNum; hit++)
					{
						m_this.PlayHit(charaId, targetAry[i].trgChara.charaId, _cmdInfo);
					}
				}
			}
		}

		//行動した次の行動時間
		BattleCharaData data = GetBattleData(charaId);
		// Without battle data for the attacker, timing, absorb and reflect handling are all
		// skipped.
		if( data == null ) {
			return;
		}
		
		//敵
		if (IsEnemy(charaId) == true)
		{
			// An enemy's next action time is reset only for its own normal actions. Counter,
			// consequence and consequence-counter attacks leave its schedule unchanged.
			if ((data.SteffFlag & (((ulong)BattleCharaDataBase.STEFF.COUNTER_ATTACK) | ((ulong)BattleCharaDataBase.STEFF.CONSEQUENCE_ATTACK))) == 0 &&
				(data.SteffFlag & ((ulong)BattleCharaDataBase.STEFF.CONSEQUENCE_ATTACK_COUNTER)) == 0
				)
			{
				//敵が行動したので、次の行動までの時間をセットする
				data.SetNextActTime();
			}
		}
		//味方
		else
		{
			//行動したので、残り時間を次の行動（ 0〜最大の間 )までの残り時間に進める
			if (DebugParamPlugins.IsEnableBattleTurnMode && IsAttackFever() == false)
			{
				// On the player side, in turn mode and outside attack fever, enemy timers advance
				// after the action. A BOSS-type command that is neither ITEM nor SPECIAL, and is
				// not 42000010, does not advance them.
				bool bEnableUpdate = true;
				if( _cmdInfo.cmdData != null ) {
					uint cmd_id = _cmdInfo.cmdData.cmdId;
					GDSBtlCmd.CHARA type = GDSBtlCmd.GetBtlCmdCharaType( _cmdInfo.cmdData.cmdId );
					GDSBtlCmd.TYPE attack_type = GDSBtlCmd.GetBtlCmdType(_cmdInfo.cmdData.cmdId);
				
					//モガーニャのみ、時間測を更新する攻撃を修正
					// 42000010 アイマスク	42000011 ウィンドブレード	42000012 エレキボム	42000013 ホーリィキャノン		こうかい用
					if( type == GDSBtlCmd.CHARA.BOSS &&
						attack_type != GDSBtlCmd.TYPE.ITEM &&
						attack_type != GDSBtlCmd.TYPE.SPECIAL &&
							cmd_id != 42000010) {
						bEnableUpdate = false;
					}
				}
				if (bEnableUpdate == true)
				{
					UpdateTurnTime();
				}
			}
		}

		//バク:ツブルテの死
		if (data.isDeath == true)
		{
			// A dead attacker gets no absorb or reflect handling.
			return;
		}

		//回復系
		if (_cmdInfo.absorbHp > 0)
		{
			// The popup is placed at the attacker's screen position, raised by 60 times the
			// character height after conversion by the UI root.
			NGUIUtilScalableUIRoot nguiUIRoot = m_this.m_menuEnemyStatus.GetComponent<NGUIUtilScalableUIRoot>();

			Vector3 worldPos = AspectCamera.WorldToScreenPoint(_btlChara.transform.position);
			worldPos.y += nguiUIRoot.ConvAdjustmentLen(60f * _btlChara.charaHeight);
			Vector2 screenPos = nguiUIRoot.ConvScreenPosByPos(worldPos.x, worldPos.y);

			// Absorbed HP is capped at MaxHp. For example, Hp 90 with MaxHp 100 and an absorb of
			// 30 gives 100.
			data.Hp += (int)_cmdInfo.absorbHp;
			if (data.Hp >= data.MaxHp)
			{
				data.Hp = data.MaxHp;
			}

			m_this.m_menuEnemyStatus.StartPopupDamage(IsEnemy(charaId), (uint)GetCharaIndex(charaId), true, (int)_cmdInfo.absorbHp, screenPos, false);

			if (IsEnemy(charaId) == false)
			{
				m_this.m_menuPlayerStatus.SetHP(GetCharaIndex(charaId), data.Hp);
			}
			else
			{
				uint index = (uint)GetCharaIndex(charaId);
				m_this.m_menuEnemyStatus.UpdateEnemyHP(index, data.Hp, data.MaxHp, true);
			}
		}
		else if (_cmdInfo.absorbMp > 0)
		{
			// MP absorb is handled only when no HP was absorbed. Only a player's MP bar is
			// refreshed here.
			NGUIUtilScalableUIRoot nguiUIRoot = m_this.m_menuEnemyStatus.GetComponent<NGUIUtilScalableUIRoot>();
			
			Vector3 worldPos = AspectCamera.WorldToScreenPoint(_btlChara.transform.position);
			worldPos.y += nguiUIRoot.ConvAdjustmentLen(60f * _btlChara.charaHeight);
			Vector2 screenPos = nguiUIRoot.ConvScreenPosByPos(worldPos.x, worldPos.y);
			
			data.Mp += (int)_cmdInfo.absorbMp;
			if (data.Mp >= data.MaxMp)
			{
				data.Mp = data.MaxMp;
			}
			
			m_this.m_menuEnemyStatus.StartPopupDamage(IsEnemy(charaId), (uint)GetCharaIndex(charaId), true, (int)_cmdInfo.absorbMp, screenPos, false, true);
			
			if (IsEnemy(charaId) == false)
			{
				m_this.m_menuPlayerStatus.SetMP(GetCharaIndex(charaId), data.Mp);
			}
		}

		//反射ダメージ
		if (_cmdInfo.reflectDamage > 0)
		{
			NGUIUtilScalableUIRoot nguiUIRoot = m_this.m_menuEnemyStatus.GetComponent<NGUIUtilScalableUIRoot>();

			Vector3 worldPos = AspectCamera.WorldToScreenPoint(_btlChara.transform.position);
			worldPos.y += nguiUIRoot.ConvAdjustmentLen(60f * _btlChara.charaHeight);
			Vector2 screenPos = nguiUIRoot.ConvScreenPosByPos(worldPos.x, worldPos.y);

			// Reflected damage can never kill: the result is floored at 1 HP. For example, Hp 20
			// with a reflect of 50 leaves 1. Only a player's HP bar is refreshed here.
			data.Hp -= (int)_cmdInfo.reflectDamage;
			if (data.Hp <= 0)
			{
				data.Hp = 1;
			}

			m_this.m_menuEnemyStatus.StartPopupDamage(IsEnemy(charaId), (uint)GetCharaIndex(charaId), false, (int)_cmdInfo.reflectDamage, screenPos, false);

			if (IsEnemy(charaId) == false)
			{
				m_this.m_menuPlayerStatus.SetHP(GetCharaIndex(charaId), data.Hp);
			}

			//リフレミラー
			if (targetAry[0].trgChara == null)
			{
				return;
			}

			// The reflect command effect plays from the first target back at the attacker,
			// followed by a hit effect that is marked as damage, last hit and main target.
			BattleCharaData trgData = GetBattleData(targetAry[0].trgChara.charaId);
			// Which reflect command plays depends on whether the first target has
			// REFLECT_ATTACK.
			uint refCmdId = ((trgData.SteffFlag & ((ulong)BattleCharaDataBase.STEFF.REFLECT_ATTACK)) != 0) ? 53000001u : 53000002u;//先:53000001, 後:53000002
			GDSBtlCmd.Data refCmd = GameDataManager.BattleCommand.SearchBtlCmdData(refCmdId);
			PlayCommandEffect(targetAry[0].trgChara, _btlChara, refCmd);
			
			BattleStatusEffect.Result result = new BattleStatusEffect.Result();
			result.isDamage = true;
			result.isLastHit = true;
			result.isSubTarget = false;

			m_this.PlayHitEffect(refCmd, targetAry[0].trgChara, _btlChara, result);
		}
	}

	//リソースからエフェクトのPrefabを取り出す
	public static GameObject GetResCommandEffect(GDSBtlCmd.Data _cmdData)
	{
		// Returns the invoke prefab only when the command has effect data with an invoke entry and
		// the resource is found; in every other case it returns null.
		if (_cmdData.effectBtlCmd != null && _cmdData.effectBtlCmd.invoke != null)
		{
			GameObject res = EffectManager.GetResource(_cmdData.effectBtlCmd.invoke.effectName);
			if (res != null)
			{
				return (res);
			}
		}
		return (null);
	}

	//コマンドによるエフェクトを出す
	//エフェクトマネージャーから使えるスキルにエフェクトがあれば
	//BattleCharaからコマンドIDで検索をし、エフェクトを出す
	//@param 攻撃するキャラ, 攻撃の対象キャラ(複数回出る場合があるので、attackNum分出す。), コマンドIDかGDSBtlCmd.Data
	//
	public static GameObject[] PlayCommandEffect(BattleChara _btlChara, BattleChara _trgChara, GDSBtlCmd.Data _cmdData)
	{
		//バトルチャラクターより対象キャラを出す
		BattleChara[] tarChara = GetCommandTarget(_btlChara, _trgChara, _cmdData, false, true);

		// Invoke effect objects come first in the returned array and bullet objects are appended
		// after them. With 2 invoke objects and 1 bullet object, the result has length 3 and the
		// bullet is at index 2. Returns null when neither produces objects.
		GameObject[] retObj = null;

		GDSEffectBtlCmd.Data effData = _cmdData.effectBtlCmd;

		//ステップ2:攻撃が当たったエフェクトを出す
		if (effData.invoke != null)
		{
			retObj = PlayCommandEffectToTarget(_btlChara, tarChara, _cmdData, false, effData.invoke);
		}

		//ステップ3:ミサイル
		if (effData.bullet != null)
		{
			GameObject[] bObj = PlayCommandEffectToTarget(_btlChara, tarChara, _cmdData, false, effData.bullet);
			if (retObj == null)
			{
				retObj = bObj;
			}
			else if (bObj != null)
			{
				int adsPos = retObj.Length;
				// The array is grown, then the bullet objects are copied in starting at the old
				// length.
				Array.Resize<GameObject>(ref retObj, retObj.Length + bObj.Length);
				Array.ConstrainedCopy(bObj, 0, retObj, adsPos, bObj.Length);
			}
		}
		return (retObj);
	}

	public static bool PlayCommandStartSE(BattleChara _btlChara, GDSBtlCmd.Data _cmdData, Vector3 _pos)
	{
		// Both guard break commands play one fixed sound at _pos and return early, skipping the
		// effect-based sound lookup.
		if (_cmdData.cmdId == DEF_BTL_CMD_DEF.SKILL_GUARD_BREAK || _cmdData.cmdId == DEF_BTL_CMD_DEF.SKILL_RED_GUARD_BREAK)
		{
			SoundData sndData = SoundManager.Play(SND_TYP.SE, 30310, 1.0f, 0.0f, 0.0f);
			if (sndData != null)
			{
				sndData.SetPos(_pos);
			}
			return (true);
		}

		//コマンド発動時のサウンド
		if (_cmdData.effectBtlCmd != null)
		{
			int preStartId = 0;
			GDSEffectBtlCmd.Data effData = _cmdData.effectBtlCmd;
			if (effData.invoke != null)
			{
				GameObject res = GetEffectResource(effData.invoke.effectName);
				if (res != null)
				{
					//通常攻撃
					BattleEffect invoke = res.GetComponent<BattleEffect>();
					if (invoke != null)
					{
						preStartId = invoke.SePreStartId;
					}
				}
			}
			// The bullet effect's start sound is used only when the invoke effect gave no positive
			// id. A result of zero or less plays nothing. The method returns true on every path.
			if (preStartId <= 0 && effData.bullet != null)
			{
				GameObject res = GetEffectResource(effData.bullet.effectName);
				if (res != null)
				{
					BattleEffect bullet = res.GetComponent<BattleEffect>();
					if (bullet != null)
					{
						preStartId = bullet.SePreStartId;
					}
				}
			}


			if (preStartId > 0)
			{
				SoundData sndData = SoundManager.Play(SND_TYP.SE, preStartId, 1.0f, 0.0f, 0.0f);
				if (sndData != null)
				{
					sndData.SetPos(_pos);
				}
			}
		}

		return (true);
	}


	public static Vector3 GetEnemyPositionByIndex(byte _index)
	{
		// _index must be a valid index into m_btlEnemy; the same holds for the player arrays
		// below. The height getters return 0 when the object has no BattleChara.
		return m_this.m_btlEnemy[_index].transform.position;
	}

	public static float GetEnemyHeightByIndex(byte _index)
	{
		BattleChara btlChara = m_this.m_btlEnemy[_index].GetComponent<BattleChara>();
		return (btlChara ? btlChara.charaHeight : 0f);
	}


	public static Vector3 GetPlayerPositionByIndex(byte _index)
	{
		return m_this.m_btlPlayer[_index].transform.position;
	}
	
	public static float GetPlayerHeightByIndex(byte _index)
	{
		BattleChara btlChara = m_this.m_btlPlayer[_index].GetComponent<BattleChara>();
		return (btlChara ? btlChara.charaHeight : 0f);
	}

	/// <summary>
	/// 指定コマンドが予約入っているかチェック
	/// </summary>
	/// <returns><c>true</c>, if exist reserve target command was ised, <c>false</c> otherwise.</returns>
	/// <param name="cmdId">コマンドID</param>
	/// <param name="targetPlayerIndex">ターゲットにする味方index：-1なら指定なし</param>
	public static bool IsExistReserveTargetCommand(uint _cmdId, int _targetPlayerIndex = -1, bool _bEnemy = false)
	{
		//自分のコマンドをチェック
		BattleChara btlChara = GetBattleChara(GetCurrentCharaID());
		// Searches three places in order: the current character's playing action, its queued
		// ActList, and then CMD events in m_reserveEventList. A command-id match counts when no
		// index filter is given or the entry has no target. Otherwise the target must be on the
		// side given by _bEnemy and have the given index.
		if (btlChara != null)
		{
			if (btlChara.playAction != null && btlChara.playAction.actType == BattleChara.TYPE.ATTACK && btlChara.playAction.cmdData.cmdId == _cmdId )
			{
				//コマンドidは一緒！ターゲットしていなければOKか
				if( _targetPlayerIndex < 0 || btlChara.playAction.trgObj == null ) {
					return (true);
				}
				else {
					if( IsEnemy(btlChara.playAction.trgObj.charaId) == _bEnemy && GetCharaIndex(btlChara.playAction.trgObj.charaId) == _targetPlayerIndex ) {
						return (true);
					}
				}
			}
			
			LinkedListNode<BattleChara.Action> node = btlChara.ActList.First;
			while (node != null)
			{
				BattleChara.Action info = node.Value;

				if (info.actType == BattleChara.TYPE.ATTACK && info.cmdData.cmdId == _cmdId )
				{
					//コマンドidは一緒！ターゲットしていなければOKか
					if( _targetPlayerIndex < 0 || info.trgObj == null ) {
						return (true);
					}
					else {
						if( IsEnemy(info.trgObj.charaId) == _bEnemy && GetCharaIndex(info.trgObj.charaId) == _targetPlayerIndex ) {
							return (true);
						}
					}
				}
				node = node.Next;
			}
		}

		//予約をチェック
		LinkedListNode<EVENT> eNode = m_this.m_reserveEventList.First;
		while (eNode != null)
		{
			EVENT eventInfo = eNode.Value;
			if (eventInfo.type == (byte)EVENT_TYPE.CMD && eventInfo.param0 == _cmdId)
			{
				//イベントidは一緒！ターゲットしていなければOKか
				if( _targetPlayerIndex < 0 || eventInfo.targetId == 0 ) {
					return (true);
				}
				else {
					if( IsEnemy(eventInfo.targetId) == _bEnemy && GetCharaIndex(eventInfo.targetId) == _targetPlayerIndex ) {
						return (true);
					}
				}
			}
			eNode = eNode.Next;
		}

		return (false);
	}

	/// <summary>
	/// バトルの強制負けかをチェック
	/// </summary>
	public static bool IsBattleForceLose()
	{
		// True only for one specific encounter id.
		return (s_setupParam.encount_id == 1479855036ul);
	}

	
	/// <summary>
	/// イベントバトルかの判定
	/// </summary>
	/// <returns></returns>
	public static bool IsEventBattle()
	{
		return (m_this.m_is_event_battle);
	}

	/// <summary>
	/// バトル中に使える乱数
	/// </summary>
	/// <returns>The random range.</returns>
	/// <param name="_min">Minimum.</param>
	/// <param name="_max">Max.</param>
	public static float RandRange(float _min, float _max)
	{
		// Unity's float Range can return _max. The int overload below excludes _max, so
		// RandRange(0, 3) returns 0, 1 or 2.
		return UnityEngine.Random.Range(_min, _max);
	}

	public static int RandRange(int _min, int _max)
	{
		return UnityEngine.Random.Range(_min, _max);
	}

	public static void SetRemineTime(int _time)
	{
		m_this.m_menuBattleIcon.SetRemineBattleTime(_time);
	}

	public static void SetJustSystemRecastTime()
	{
		m_this.m_menuBattleIcon.SetRecastJustTime();
	}
	
	public static bool IsEnableJustSystem()
	{
		return (m_this.m_menuBattleIcon.IsEnableJustTime());
	}

	/// <summary>
	/// コマンド情報生成
	/// </summary>
	public RunCmdInfo CreateRunCmdInfo(BattleChara _btlChara, byte _targetId, GDSBtlCmd.Data _cmdData)
	{
		RunCmdInfo info = new RunCmdInfo();
		// The handle comes from pre-incrementing the counter, so each call gets a new value.
		// hitNum keeps its default when no command data is given.
		info.hdl = ++m_hdlRunCmdInfoListCount;
		info.btlChara = _btlChara;
		info.targetId = _targetId;
		info.cmdData = _cmdData;
		if (_cmdData != null)
		{
			info.hitNum = _cmdData.attackNum;
		}
		m_runCmdInfoList.Add(info);
		return (info);
	}
	//ハンドルからコマンド情報を探す
	public static RunCmdInfo SearchRunCmdInfo(uint _hdl)
	{
		// Linear search. Returns null for a handle that was never issued or has already been
		// deleted.
		foreach (RunCmdInfo rci in m_this.m_runCmdInfoList)
		{
			if (rci.hdl == _hdl)
			{
				return (rci);
			}
		}
		return (null);
	}
	public void SetupRunCmdInfoTarget(RunCmdInfo _cmdInfo, BattleChara[] _trgAry, BattleChara[] _subTrgAry)
	{
		// Main targets fill the first slots and sub targets follow, flagged as subTarget. With 2
		// main targets and 1 sub target, index 2 is the sub target. _trgAry must be non-null.
		int trgLen = _trgAry.Length;
		if (_subTrgAry != null)
		{
			trgLen += _subTrgAry.Length;
		}
		_cmdInfo.target = new RunCmdInfo.Target[trgLen];
		for (int trgCnt = 0; trgCnt < trgLen; trgCnt++)
		{
			RunCmdInfo.Target wkTarget = new RunCmdInfo.Target();
			if (trgCnt < _trgAry.Length)
			{
				wkTarget.trgChara = _trgAry[trgCnt];
			}
			else
			{
				wkTarget.trgChara = _subTrgAry[trgCnt - _trgAry.Length];
				wkTarget.subTarget = true;
			}
			_cmdInfo.target[trgCnt] = wkTarget;
		}
	}

	/// <summary>
	/// 戦闘予約中が残っていたのをキャンセルする
	/// </summary>
	/// <param name="_hdlCmdInfo"></param>
	public static void CancelRunCmdInfo(uint _hdlCmdInfo, bool _force)
	{
		// An unknown handle is ignored. Without _force, a command whose hit effect is
		// effect-driven and already spawned is left running.
		RunCmdInfo cmdInfo = SearchRunCmdInfo(_hdlCmdInfo);
		if (cmdInfo == null)
		{
			return;
		}

		//強制じゃない場合のキャンセル条件
		if (_force == false)
		{
			//エフェクトヒット指定で、エフェクトが出ている場合はキャンセルしない
			if (cmdInfo.IsEffectHit == true && cmdInfo.effHitObj != null)
			{
				return;
			}
		}
		//強制フラグオン
		cmdInfo.cancelCommand = true;


		if (cmdInfo.cmdData.cmdId == DEF_BTL_CMD_DEF.SKILL_GUARD_BREAK || cmdInfo.cmdData.cmdId == DEF_BTL_CMD_DEF.SKILL_RED_GUARD_BREAK)
		{
			//クリティカルダウパであれば、キャンセルしてしまうとダウパ終了が呼ばれないままバトル終了してしまい、
			//画面の色が戻せなくなってしまう。なのでアタック完了時処理をを呼び出す
			BattleManager.EndAttack(cmdInfo.btlChara, cmdInfo);
		}

		// Removal happens after EndAttack, so for guard break commands the record is still in the
		// list while the attack finishes.
		m_this.DeleteRunCmdInfo(cmdInfo);
	}
	public void DeleteRunCmdInfo(RunCmdInfo _cmdInfo)
	{
		//演出だけ出して、キャンセルする場合はエフェクトを出す
		if (_cmdInfo.effStartObj != null && _cmdInfo.cancelCommand == true &&
			_cmdInfo.cmdData.effectBtlCmd.start.IsPlayerPos(false))
		{
			foreach (GameObject obj in _cmdInfo.effStartObj)
			{
				if (obj != null)
				{
					Destroy(obj);
				}
			}
		}


		//ヒットエフェクトが出ていて、キャンセルする場合も小さいエフェクトのみ出して終了にしていたが、
		//大きいエフェクトも切るように
		if (_cmdInfo.effHitObj != null)
		{
			// && binds tighter than ||. Hit objects are destroyed whenever IsEffectHit is true, or
			// when the command was cancelled and its invoke effect passes IsPlayerPos(false).
			if (_cmdInfo.IsEffectHit ||  _cmdInfo.cancelCommand == true && _cmdInfo.cmdData.effectBtlCmd.invoke != null && _cmdInfo.cmdData.effectBtlCmd.invoke.IsPlayerPos(false))
			{
				foreach (GameObject obj in _cmdInfo.effHitObj)
				{
					if (obj != null)
					{
						Destroy(obj);
					}
				}
			}
		}
		m_runCmdInfoList.Remove(_cmdInfo);
	}


	private void SetupCollision(BattleChara _btlChara)
	{
	}

	private GameObject[] SetupPlayerChara(string _tag, byte _baseId)
	{
		// Without party status, falls back to the generic setup over m_btlPlayer. Otherwise each
		// party slot uses its main character, creating one if it is missing. A slot that still has
		// no character is skipped and its gos entry stays null.
		uint partyNum = (uint) ((m_currentPartyStatus != null) ? m_currentPartyStatus.Length : 0);
		if (partyNum <= 0)
		{
			return SetupBattleChara(_tag, _baseId, m_btlPlayer);
		}

		GameObject[] gos = new GameObject[partyNum];
		byte nextId = (byte) (_baseId + 1);
		for (uint i = 0; i < partyNum; i++)
		{
			//セーブパラメータから、装備などの設定をする
			EditChara editChara = CharaManager.GetMainChara(i);

			//キャラが出ていなければ作成
			if (editChara == null)
			{
				editChara = CharaManager.CreateMainChara(i, GDSCharaPartsList.SkeletonType.None);
			}

			if (editChara == null)
			{
				continue;
			}

			editChara.IsEnableHairPhysics = true;
			CharaManager.ChangeWeaponAttach(editChara, true);
			editChara.ChangeEnableShadow(false);
			if (editChara.isHaveShield == true)
			{
				// m_btlData is indexed by party slot here, not by character id.
				m_btlData[i].isEnableGuard = true;
			}

			GameObject pgo = editChara.gameObject;
			pgo.tag = _tag;
			pgo.transform.localScale = new Vector3(1f, 1f, 1f);
			pgo.transform.localPosition = new Vector3(0.25f, 0.0f, 9f);
			pgo.transform.localEulerAngles = new Vector3(0, 180f, 0);

			BattleChara btlChara = pgo.GetComponent<BattleChara>();
			if (btlChara == null)
			{
				btlChara = pgo.AddComponent<BattleChara>();
			}
			else
			{
				// A BattleChara that already exists is reused after Clear(true), not replaced.
				btlChara.Clear(true);
			}
			SetupCollision(btlChara);
			// Ids run from _baseId + 1 and advance only for slots that were actually set up.
			btlChara.charaId = nextId++;
			btlChara.WepCategory = editChara.wepCategory;

			pgo.SetActive(true);

			gos[i] = pgo;

			// Only the first member stays active at its local position. Other members are moved to
			// world x = 1.8 - 3.6 × (i - 1) at z = 11 and hidden: slot 1 goes to x 1.8 and slot 2
			// to x -1.8.
			if (i > 0)
			{
				Transform trans = pgo.transform;
				Vector3 pos = new Vector3(1.8f - 3.6f * (float)(i - 1), 0.0f, 11f);
				trans.position = pos;
				
				pgo.SetActive(false);			
			}
			
			//すてぃーるはだめ
			BattleCharaData data = GetBattleData(btlChara.charaId);
			if (data != null)
			{
				data.m_baseStatus.wepCategory = (int)btlChara.WepCategory;
			}
			
			//キャラの効果音をSNDキャッシュ管理へ
			editChara.LoadSoundSet();
		}

		//位置を一箇所にする
		gos[0].transform.parent.localPosition = new Vector3(0f, 0f, 0f);

		return gos;
	}

	private void SetupBattleChara(byte _id, GameObject _obj)
	{
		// Makes sure the object has GameCharaLogic and BattleChara, assigns the id, and copies
		// flags from the battle data. For a boss, enemy auto current target is on except in grand
		// boss battles.
		GameCharaLogic gc = _obj.GetComponent<GameCharaLogic>();
		if (gc == null)
		{
			gc = _obj.AddComponent<GameCharaLogic>();
		}

		BattleChara bc = _obj.GetComponent<BattleChara>();
		if (bc == null)
		{
			bc = _obj.AddComponent<BattleChara>();
		}
		
		bc.charaId = _id;
		SetupCollision(bc);
		BattleCharaData data = GetBattleData(_id);
		if (data != null)
		{
			bc.IsBigMonster = data.isBigMonster;
			if (data.isBoss == true)
			{
				bc.IsEnableEnemyAutoCurrentTarget = (IsGrandBossBattle() == false);
			}
		}
	}

	private GameObject[] SetupBattleChara(string _tag, byte _baseId, GameObject[] _baseAry = null)
	{
		// Object sources in order: the given array, then objects found by tag, then three new
		// placeholders. Placeholders are named by tag plus digit, with ids _baseId + 1 to _baseId
		// + 3; for example, base 10 gives 11, 12 and 13.
		GameObject[] gos = _baseAry;
		if (_baseAry == null || _baseAry.GetLength(0) <= 0)
		{
			gos = GameObject.FindGameObjectsWithTag(_tag);
		}

		if (gos == null || gos.GetLength(0) <= 0)
		{
			gos = new GameObject[3];
			for (byte i = 0; i < 3; i++)
			{
				GameObject go = new GameObject(_tag + i.ToString("0"));
				go.tag = _tag;
				
				BattleChara bc = go.AddComponent<BattleChara>();
				bc.charaId = (byte)(_baseId + i + 1);
				
				//デバッグ用：親パーツにコンポーネントがついていないので、なければ付ける
				GameCharaLogic gc = go.GetComponent<GameCharaLogic>();
				if (gc == null)
				{
					gc = go.AddComponent<GameCharaLogic>();
				}
				gos[i] = go;
				//キャラクター接触防止用
				SetupCollision(bc);
			}
		}
		else
		{
			// Existing objects get consecutive ids in array order, starting at _baseId + 1.
			byte nextId = (byte)(_baseId + 1);
			foreach (GameObject go in gos)
			{
				SetupBattleChara(nextId, go);
				nextId++;
			}
		}
		return (gos);
	}

	private bool ChangeNextChara(byte _charaId)
	{
		// Returns false when the id is already current or no battle character has it. On success
		// it activates the new character, selects it in the status menu, and shows its effect
		// circle.
		if (_charaId != m_currentCharaId)
		{
			//_charaのものと、_charaId_Backを交換する
			BattleChara nextChara = GetBattleChara(_charaId);
			if (nextChara == null)
			{
				return (false);
			}
			
			//ActivePlayerにする処理
			{
				//交換
				nextChara.gameObject.SetActive(true);
				
				//キャラ選択
				m_menuPlayerStatus.ChangeActivePlayer(GetCharaIndex(_charaId), false);
				
				//ターン経過表示
				if (GetCharaTurnIndex(_charaId) < GetCharaTurnIndex(m_currentCharaId) )
				{
					m_turnCount++;

					m_menuBattleIcon.BattleNortifyTurnEnd((int)m_this.m_turnCount);
				}
			}

			//キャラエフェクトセット
			if (m_effCircle != null)
			{
				m_effCircle = null;
			}

			//切り替わったキャラのエフェクトを出す
			ShowEffectCircle(_charaId, 0.6f);

			m_currentCharaId = _charaId;

			return (true);
		}
		return (false);
	}

	private int GetCharaTurnIndex(byte _chara_id)
	{
		int index = 0;
		// Linear search through the action order. An id that is not present returns 0, the same
		// value as the first slot.
		while( _chara_id != m_char_act_turn[index] ){
			index++;
			if( index >= m_char_act_turn.Length ) { return 0; }
		}
		return index;
	}
}
