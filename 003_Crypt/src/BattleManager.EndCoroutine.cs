using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Net;
using ResponseParam_get_gamedata_by_name = Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name;
using WorldShuffleObjectStatus = Net.ApiCommonData.WorldShuffleObjectStatus;

#if NW_DEBUG
using Net.BattleEncounterInfoStoredAction;
#endif

public partial class BattleManager : MonoBehaviour
{
    static IEnumerator EndCoroutine(uint[] _dice_spot, DropDiceManager.PlayType _play_type, DropDiceManager _dice_manager, Action<bool> _win_call_back)
	{
        if(!m_this.m_request_end_battle)
        {
            m_this.m_request_end_battle = true;

            // 戦闘結果を更新
            GDDPlayerData pd = PlayDataManager.PlayerData;

            if(pd.BattleResult == BattleResult.WIN)
            {
                // 書き込みを先に行う
                m_this.m_menuBattleIcon.ToGameData();

				if (m_resumeData != null) {
					if (m_resumeData.StartThrowDropDice) {
						_dice_spot = m_resumeData.DiceSpots;
						_play_type = (DropDiceManager.PlayType)m_resumeData.DicePlayType;
						if (_dice_manager != null) { 
							_dice_manager.NormalDropSpot = (uint)m_resumeData.NormalDiceSpot;
							_dice_manager.IsDropDiceChanceForce = (DropDiceManager.ChanceForce)m_resumeData.DropDiceChanceForce;
							_dice_manager.IsDropDiceChangeFaceForce = (DropDiceManager.ChangeFaceForce)m_resumeData.DropDiceChangeFaceForce;
						}
					}
				}
				if (_dice_manager != null) {                    
					m_this.m_startThrowDropDice = true;
					m_this.m_dropDiceChanceForce = _dice_manager.IsDropDiceChanceForce;					

					m_this.m_dropDiceChangeFaceForce = _dice_manager.IsDropDiceChangeFaceForce;

					m_this.m_dropDiceSpots = _dice_spot;
					m_this.m_normalDiceSpot = (int)_dice_manager.NormalDropSpot;					

					m_this.m_dicePlayType = _dice_manager.GetPlayType();

                }
			}
			
            // 先に倒している可能性があるから
            NetTask.NoAssetCheckBlock = true;
            bool netreq_fin = false;

            // 倒したモンスターのIDを記録しておく
            if(pd.BattleResult == BattleResult.WIN)
            {
                var keys = new uint[m_this.m_createEnemyData.Length];
				var enemynum = 0;

                // 敵ID狩猟数を書き込む
                var monsters = m_this.m_createEnemyData;
                for(int i = 0; i < monsters.Length; i++)
                {
                    var monster = monsters[i];
                    if(monster == null) continue;
                    var monsterid = monster.baseInfo.id;

                    pd.AddEnemyHuntNum(monsterid, 1);
					keys[enemynum] = monsterid;
					enemynum++;
                }
                pd.SetPreWinEnemy(keys);
            }

            var stepNo = 0;
            if(PlayDataManager.PlayerData.CurDugType == DungeonType.Haunt)
                stepNo = (int)PlayDataManager.DungeonStatus.DungeonHaunt.ObjKey;

			if (IsGrandBossBattle()) {
				stepNo = PlayDataManager.PlayerData.GrandBossObjID;
                var status = GetPartyStatus();
                for(int i = 0; i < GetPartyNum(); i++) {
                    var btlData = m_this.m_btlData[i];
                    var partyChSt = status[i];
                    var btlHp = btlData.Hp;
                    if(btlHp <= 0) {
                        btlHp = 1;
                    }
                    partyChSt.NowHp = (ushort)btlHp;
                    partyChSt.NowMp = (ushort)btlData.Mp;
                }
                
                if(pd.BattleResult == BattleResult.LOSE)
                {
                    var pdStatus = pd.PartyStatus;
                    for(int i = 0; i < pd.PartyNum; i++)
                    {
                        var btlData  = m_this.m_btlData[i];
                        var partyChSt = pdStatus[i];
                        partyChSt.NowHp = partyChSt.GetMaxHp(!IsGrandBossBattle());
                        partyChSt.NowMp = partyChSt.GetMaxMp(!IsGrandBossBattle());
                    }
                }
			}

            var resultInfo = GetResultInfoForNetwork();            

            if (pd.BattleResult == BattleResult.WIN)
            {
                m_this.m_menuBattleIcon.ToGameData();

                // ダイス情報を保存しとく
                resultInfo.max_damage = (int)m_this.m_enemyTotalDamage;

                var isGuestSkip = false;
                var pcstatus = pd.PartyStatus;

                resultInfo.hp = new int[pd.PartyNum];
                resultInfo.mp = new int[pd.PartyNum];
                resultInfo.max_hp = new int[pd.PartyNum];
                resultInfo.max_mp = new int[pd.PartyNum];
                resultInfo.fellows = new Net.BattleEncounterStoredAction.Fellows[pd.PartyNum];

                for(int i = 0; i < pd.PartyNum; i++)
                {
                    var charaStatus = pcstatus[i];
                    resultInfo.max_hp[i] = charaStatus.GetMaxHp(!IsGrandBossBattle());
                    resultInfo.max_mp[i] = charaStatus.GetMaxMp(!IsGrandBossBattle());

                    var charaData = m_this.m_btlData[i];

					if (!isGuestSkip && charaData.Lv == charaStatus.GetCurJobLvWithLvSync(!IsGrandBossBattle()))
					{
						resultInfo.hp[i] = IsGrandBossBattle() ? charaStatus.NowHp : charaData.Hp;
						resultInfo.mp[i] = IsGrandBossBattle() ? charaStatus.NowMp : charaData.Mp;
						if (charaStatus.NowHp <= 0)
						{
							resultInfo.hp[i] = 1;
						}
						resultInfo.hp[i] = Mathf.Min(resultInfo.hp[i] + (int)(charaStatus.GetMaxHp(true) * 0.5f), resultInfo.max_hp[i]);

                        var ride_data = pd.GetRideData();
                        if (ride_data != null && pd.BattleResult == BattleResult.WIN
                            && GetBattleType() == BTL_TYPE.NORMAL
                            && ride_data.RideSkillData.SkillType == GDSRideConfig.RideSkillType.AfterBtlHeal)
                        {
                            // スキルを持っていたら回復させる
                            resultInfo.hp[i] += (ushort)(resultInfo.max_hp[i] * (ride_data.RideSkillData.GetParamInt(0) / 100f));
                            if (resultInfo.hp[i] > resultInfo.max_hp[i]) { resultInfo.hp[i] = resultInfo.max_hp[i]; }

                            resultInfo.mp[i] += (ushort)(resultInfo.max_mp[i] * (ride_data.RideSkillData.GetParamInt(0) / 100f));
                            if (resultInfo.mp[i] > resultInfo.max_mp[i]) { resultInfo.mp[i] = resultInfo.max_mp[i]; }

                        }

					}
					else {
						resultInfo.hp[i] = resultInfo.max_hp[i];
						resultInfo.mp[i] = resultInfo.max_mp[i];
						isGuestSkip = true;
					}
                    
                    resultInfo.fellows[i].player_id = pcstatus[i].PlayerID;
                    resultInfo.fellows[i].hp = resultInfo.hp[i];
                    resultInfo.fellows[i].mp = resultInfo.mp[i];
                    resultInfo.fellows[i].max_hp = resultInfo.max_hp[i];
                    resultInfo.fellows[i].max_mp = resultInfo.max_mp[i];
                }

                var chance_force = _dice_manager != null ? _dice_manager.IsDropDiceChanceForce : default(DropDiceManager.ChanceForce);
                var change_force = _dice_manager != null ? _dice_manager.IsDropDiceChangeFaceForce : default(DropDiceManager.ChangeFaceForce);
                if (_play_type == DropDiceManager.PlayType.Normal && _dice_manager != null)
                {
                    resultInfo.dices = new int[_dice_manager.SpotArray.Length];

                    if (_dice_spot == null)
                    {
                        resultInfo.dices[0] = (int)_dice_manager.SpotArray[0];
                        resultInfo.dices[1] = (int)_dice_manager.SpotArray[1];
                        resultInfo.dices[2] = (int)_dice_manager.SpotArray[2];
                    }
                    else
					{
						resultInfo.dices[0] = (int)_dice_spot[0];
						resultInfo.dices[1] = (int)_dice_spot[1];
						resultInfo.dices[2] = (int)_dice_spot[2];
					}

                    if (chance_force == DropDiceManager.ChanceForce.Normal || chance_force == DropDiceManager.ChanceForce.NormalChange)
                    {
                        resultInfo.is_nr_reach_use = true;

                        if (change_force == DropDiceManager.ChangeFaceForce.Two)
                            resultInfo.is_nr_double_use = true;
                        else if (change_force == DropDiceManager.ChangeFaceForce.Three)
                            resultInfo.is_nr_triple_use = true;
                    }
                    else if (chance_force == DropDiceManager.ChanceForce.Rare || chance_force == DropDiceManager.ChanceForce.RareChange)
                    {
                        resultInfo.is_sr_reach_use = true;

                        if (change_force == DropDiceManager.ChangeFaceForce.Two)
                            resultInfo.is_sr_double_use = true;
                        else if (change_force == DropDiceManager.ChangeFaceForce.Three)
                            resultInfo.is_sr_triple_use = true;
                    }
                    else if (resultInfo.dices[0] == resultInfo.dices[1])
                    {
                        if (resultInfo.dices[0] == 1)
                        {
                            if (change_force == DropDiceManager.ChangeFaceForce.Two)
                                resultInfo.is_sr_double_use = true;
                            else if (change_force == DropDiceManager.ChangeFaceForce.Three)
                                resultInfo.is_sr_triple_use = true;
                        }
                        else
                        {
                            if (change_force == DropDiceManager.ChangeFaceForce.Two)
                                resultInfo.is_nr_double_use = true;
                            else if (change_force == DropDiceManager.ChangeFaceForce.Three)
                                resultInfo.is_nr_triple_use = true;
                        }
                    }

                    var prize = _dice_manager.JudgeSpotResult(resultInfo.dices);

                    // 賞品テーブルを確認してから以下に
                    if (prize == DropDiceManager.PrizeType.SRareItem)
                        AddBtlResultItemList(m_this.m_dropItemList.item_s_rare);
                    else if (prize == DropDiceManager.PrizeType.RareItem)
                        AddBtlResultItemList(m_this.m_dropItemList.item_rare);
                    else if (prize == DropDiceManager.PrizeType.NormalItem)
                        AddBtlResultItemList(m_this.m_dropItemList.item_normal);
                    else
                        AddBtlResultItemList(new ItemInfo((uint)s_setupParam.tudura_info.item_id, 1, (int)ADD_ITEM_ATTR_BIT.NONE));
                }
                else 
                {
                    if (_play_type == DropDiceManager.PlayType.Skip_NRare || _play_type == DropDiceManager.PlayType.Skip_SRare)
                        PlayDataManager.PlayerData.LuckyPower = 0;

                    if (_play_type == DropDiceManager.PlayType.Skip_Tsudura)
                    {
                        AddBtlResultItemList(s_setupParam.tudura_info.item_info);
                        resultInfo.is_tsudura = true;
                    }
                    else if (_play_type == DropDiceManager.PlayType.Skip_NRare)
                    {
                        AddBtlResultItemList(m_this.m_dropItemList.item_rare);
                        resultInfo.is_nr_super_get = true;
                    }
                    else if (_play_type == DropDiceManager.PlayType.Skip_SRare)
                    {
                        AddBtlResultItemList(m_this.m_dropItemList.item_s_rare);
                        resultInfo.is_sr_super_get = true;
                    }
                }

                foreach(var item in m_this.m_btlResultItem)
                {
                    Debug.Log("Get Battle Result Item:" + item.item_id + " x " + item.item_num);

                    PlayDataManager.InventoryStatus.AddItem(item.item_id, item.item_num, ADD_ITEM_ATTR_BIT.NONE);
                }

                if(pd.GetPrincessStatus(0) != null)
                {
                    pd.GetPrincessStatus(0).AddFP(10);
                }

            var enemy_req_func = new Action(()=>{
                // 討伐数を送る
                Net.ApiCommonData.EnemyDefeatInfo[] enemyhunt = null;
                GnUtil.ConvClientContextEnemyDefeatInfo(ref enemyhunt);

                m_this.StartCoroutine(MenuGameDataUtil.RequestClientContextEnemyHunt(enemyhunt, (response) => {
                    m_this.m_endEnemyNetwork = true;

                    netreq_fin = true;

                    PlayDataManager.PlayerData.AddBattleWinNum();

                    if(GDSEncountConfig.GetEncountType(m_this.m_encountID) == GDSEncountConfig.TYPE.BIG_BOSS) {
                        PlayDataManager.PlayerData.AddBossDefeatNum();
                    }

					if (IsGrandBossBattle()) {
						var objs = PlayDataManager.PlayerData.WorldShuffleInfo.objects;
						if (objs != null) {
							for (int i = 0; i < objs.Length; i++) {
								if (objs[i].id == PlayDataManager.PlayerData.GrandBossObjID) {
									objs[i].status = WorldShuffleObjectStatus.Defeat;
								}
							}
						}

						PlayDataManager.PlayerData.IsGrandBossWin = true;
					}

                    PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.BATTLE_WIN);
                    if(m_this.m_createEnemyData != null) {
                        foreach(var cd in m_this.m_createEnemyData) {
                            if(cd == null) continue;
                            PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.ENEMY_FAMILY_WIN, cd.baseInfo.monster_type);
                        }
                    }

                    var encountType = GDSEncountConfig.GetEncountType(m_this.m_encountID);
                    if(encountType == GDSEncountConfig.TYPE.NORMAL_BOSS
                    || encountType == GDSEncountConfig.TYPE.BIG_BOSS
                    || encountType == GDSEncountConfig.TYPE.GOLD_BOSS
                    || encountType == GDSEncountConfig.TYPE.GRAND_BOSS
                    || encountType == GDSEncountConfig.TYPE.DEN_BOSS)
                        PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.SPECIFIC_JOB_BOSS_WIN, PlayDataManager.PlayerData.PlayerStatus.CurJobID);

                    if(IsGrandBossBattle()) {
                        if(m_this.m_createEnemyData != null) {
                            PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.SPECIFIC_ENEMY_WIN, m_this.m_createEnemyData[0].baseInfo.id);
                        }
                        PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.NEW_GRAND_BOSS_WIN_SPECIFIC_JOB, PlayDataManager.PlayerData.PlayerStatus.CurJobID);
                    }

                    // アチーブメント
                    if(_play_type == DropDiceManager.PlayType.Normal)
                    {
                        if(_dice_manager != null && resultInfo.dices != null)
                        {
                            var prize = _dice_manager.JudgeSpotResult(resultInfo.dices);
                            if(prize == DropDiceManager.PrizeType.SRareItem)
                                PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.SRARE_WIN);
                            else if(prize == DropDiceManager.PrizeType.RareItem)
                                PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.RARE_WIN);
                            else if(prize == DropDiceManager.PrizeType.NormalItem)
                                PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.COMMON_WIN);
                        }
                    }
                    else if(_play_type == DropDiceManager.PlayType.Skip_SRare)
                        PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.SRARE_WIN);
                    else if(_play_type == DropDiceManager.PlayType.Skip_NRare)
                        PlayDataManager.AchieveStatus.UpdateAchieve(GDSAchieveConfig.ACHIEVE_PURPOSE.RARE_WIN);

                    PlayDataManager.AchieveStatus.Flush();
                }));
            });
            
            if(m_resumeData != null) {
                Debug.Log("Check ProgressStatus...");

                yield return m_this.StartCoroutine(MenuGameDataUtil.RequestProgressStatusBattleEncounterInfo((ResponseParam_get_gamedata_by_name responce) => { if (responce.progress_status.battle_encounter_info.enemy_group == null) { Debug.Log("No BattleEncounterInfo!! Set m_endResultNetwork [false]"); m_this.m_endResultNetwork = true; } }));
            }

            if(!m_this.m_endResultNetwork)
            {
                Debug.Log("リザルトだけ送信");
                if (IsGrandBossBattle()) {
                    m_this.m_btlResultInfo.world_shuffle_object_id = PlayDataManager.PlayerData.GrandBossObjID;
                }

                m_this.StartCoroutine(
                    MenuGameDataUtil.RequestBattleResultToNetwork(
                        m_this.m_btlResultInfo,
                        m_this.m_saveRetryNum+1,
                        stepNo,
                        (ResultToNetwork_res) =>
                    {
                        m_this.m_endResultNetwork = true;

                        if(!ResultToNetwork_res.is_ok)
                        {
                            m_this.StartCoroutine(ErrorProc((noEnemyGroup) =>
                            {
                                if(noEnemyGroup) { enemy_req_func(); }
                                netreq_fin = true;
                            }));
                        }
                        else
                        {
                            m_this.m_saveRetryNum = -1;
                            if(!m_this.m_endEnemyNetwork)
                                enemy_req_func();
                            else
                                netreq_fin = true;
                        }

						if(_win_call_back != null)
						{
							_win_call_back(ResultToNetwork_res.is_ok);
						}
                    }));
            }
            else if(!m_this.m_endEnemyNetwork)
            {
                Debug.Log("討伐数だけ送信");

				if (_win_call_back != null)
				{
					_win_call_back(true);
				}

                enemy_req_func();
            }
            else // どちらも通信終了済み
            {
                Debug.Log("リザルトでここに入りました");

				if (_win_call_back != null)
				{
					_win_call_back(true);
				}
				netreq_fin = true;
            }
            }
            //==================================================================
            
            // 逃げた場合は通信処理を行う
            else if(pd.BattleResult == BattleResult.ESCAPE)
            {
                // 書き込みを先に行う
                m_this.m_menuBattleIcon.ToGameData();

				// クエストと迷宮徘徊(Negotiate) 逃げ通信
				yield return m_this.StartCoroutine(
					MenuGameDataUtil.RequestEscapeToNetwork(
						(uint)m_this.m_btlResultInfo.location_id, 
						GetBattleType() == BTL_TYPE.DUNGEON,
						resultInfo.use_items,
                        (response) => {
						if (response.is_ok == true)
						{
							m_this.m_saveRetryNum = -1;
							Debug.Log("[Network Info] Escape OK");
						}
						else {
							// エラー
						}
						netreq_fin = true;						
					},
                    GDSEncountConfig.GetEncountType(m_this.m_encountID)>= GDSEncountConfig.TYPE.MIMIC,
					m_this.m_saveRetryNum+1,
					stepNo, false));
            }
            // 負けた場合はセーブデータの更新はここで行う
            else if(pd.BattleResult == BattleResult.LOSE)
            {
                // 書き込みを先に行う
                m_this.m_menuBattleIcon.ToGameData();
                
                // 使った回復アイテム情報
                var set_items = new List<Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat.ItemUseInfo>();
                if(resultInfo.use_items != null) {
                    foreach(var item in resultInfo.use_items) {
                        var useInfo = new Net.BattleEncounterDefeatStoredAction.RequestParam_battle_defeat.ItemUseInfo();
                        useInfo.item_id = item.item_id;
                        useInfo.use_num = item.use_num;
                        set_items.Add(useInfo);
                    }
                }

                // グランドボスバトルなら取得状態を元に戻しておく
                if(IsGrandBossBattle() ) {
                    var objs = PlayDataManager.PlayerData.WorldShuffleInfo.objects;
                    if(objs != null) {
                        for(int i = 0; i < objs.Length; i++) {
                            if(objs[i].id == PlayDataManager.PlayerData.GrandBossObjID
                            && !string.IsNullOrEmpty(objs[i].boss.player_id) ) {
                                objs[i].status = WorldShuffleObjectStatus.Defeat;
                            }
                        }
                    }
                }

                var moneyok = true;
                if(m_this.m_prevDefeatMoney >= 0) {
                    netreq_fin = false;
                    m_this.StartCoroutine(MenuGameDataUtil.RequestMoneyInfo((request_money) => {
                            PlayDataManager.PlayerData.Money = request_money.gold;
                            netreq_fin = true;
                        }));
                    while(!netreq_fin) yield return null;
                    moneyok = (m_this.m_prevDefeatMoney == PlayDataManager.PlayerData.Money);
                }

                // 所持金の値が以前保存したものと一致していたらデータを切り戻し済みと判定する
                if(moneyok) {
                    netreq_fin = false;
                    m_this.StartCoroutine(MenuGameDataUtil.RequestDefeat(false,
                        m_this.m_saveRetryNum + 1,
                        set_items.ToArray().Length > 0 ? set_items.ToArray() : null, // サーバからのアイテム取得分をマイナスするデータ（クエストでもつかう
                        (resp) => { 
                            if(resp != null && resp.is_ok)
                                m_this.m_saveRetryNum = -1;
                            netreq_fin = true;
                        },
                        stepNo));
                    m_this.m_prevDefeatMoney = PlayDataManager.PlayerData.Money;
                    BattleManager.SaveBattle(false);
                }
                // データが巻き戻し済みと判定されなかったら、次回切り戻し試行をおこなわないようにする
                else {
                    m_this.m_prevDefeatMoney = -1;
                    netreq_fin = true;
                }
            }
            else {
                netreq_fin = true;
            }

            while(!netreq_fin) yield return null;
            
            if(pd.BattleResult == BattleResult.LOSE) {
                pd.IsEnableLoseTalk = true;

                if(IsGrandBossBattle() ) {
                    pd.IsEnableLoseTalk = false;
                }

                PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
            }
            
            //===========================================
            // クエスト部分の進行

            if(pd.BattleResult == BattleResult.WIN && m_this.m_endResultNetwork) {
                netreq_fin = false;

                m_this.StartCoroutine(RequestUpdateQuest(() => {
                    netreq_fin = true;
                }));

                while(!netreq_fin) yield return null;
            }
            //==========================================

            Debug.Log("RequestEndAll!!["+netreq_fin+"]");

            while((!m_this.m_IsEnd) || (!netreq_fin)) yield return null;

            if(pd.BattleResult == BattleResult.WIN)
            {
                bool isSRarePrize = false;

                if(_dice_manager != null && resultInfo.dices != null)
                {
                    var prize = _dice_manager.JudgeSpotResult(resultInfo.dices);

                    isSRarePrize = (prize == DropDiceManager.PrizeType.SRareItem);
                }
                else
                {
                    isSRarePrize = (_play_type == DropDiceManager.PlayType.Skip_SRare);
                }

                //sns投稿確認
                var snsShareFinished = false;
                m_this.StartCoroutine(RequestSNSShare(isSRarePrize, () =>
                {
                    snsShareFinished = true;
                }));
                while (!snsShareFinished) yield return null;
            }

            if (PlayDataManager.PlayerData.BattleResult == BattleResult.WIN)
			{
				Debug.Log("Now Money:" + PlayDataManager.PlayerData.Money + "\nResult Money:" + m_this.m_btlResultMoney);
                PlayDataManager.PlayerData.Money += m_this.m_btlResultMoney;
				if (PlayDataManager.PlayerData.Money <= 0)
				{
					PlayDataManager.PlayerData.Money = 0;
				}
			}
			else if (PlayDataManager.PlayerData.BattleResult != BattleResult.LOSE)
			{
				// バトル結果情報の取得
				var code_req_for_body = GetResultInfoForNetwork();
			}

            NetTask.NoAssetCheckBlock = false;

            // 昇格処理
            if(PlayDataManager.NetworkSystemData.chrgStatusUp) {
                PlayDataManager.NetworkSystemData.SaveChargeStatusUp(false);
                GameManager.ShowUpgradeStatusCard(PlayDataManager.PlayerData.StatusCard - 1, PlayDataManager.PlayerData.StatusCard);
                while(GameManager.IsShowUpgradeStatusCard()) {
                    yield return null;
                }
            }

            // シーン変更
            Debug.Log("SceneChangeRequest!");

            SceneManager.RequestEndScene(m_this.gameObject, null);
        }
    }
}
