/*
 * Links the battle menu to saved play data, prepares its resources and runs its per-frame updates.
 * FromGameData fills the item and skill medal tables from the inventory and the party, and
 * ToGameData writes the fever gauge back and turns item use into inventory deductions and a
 * network result list. LoadAssets is a coroutine that loads the throw-medal tutorial resources,
 * the skill and item movies and the obtained-item list, waiting on each in turn. The Update
 * methods share the flags IsFeverMode, IsFeverModeReady, IsDropFever and IsCombo, and FinalizeMenu
 * resets all of them at the end.
 */
using UnityEngine;
using 	System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Object = UnityEngine.Object;
using MedalTargetList = System.Collections.Generic.List<MenuBattleMedalTarget>;


public partial class MenuBattleMain : MonoBehaviour
{
	#region Member
	//======================================
	// public methods
	//======================================

	private void OnClick(GameObject go)
	{
		// Buttons are matched by GameObject name, and any other name is ignored. The back button
		// only raises a flag that is read elsewhere.
		if( go.name == "BtnBack" )
		{
			m_is_cancel_sel_cmnd = true;
		}
		else if (go.name == "AvoidButton")
		{
			ExecAoid();
			SoundManager.Play(SND_TYP.SE, MenuUtil.SOUND_ID_OK);
		}
		else if (go.name == "ShuffleButton")
		{
			// Shuffling refreshes every command medal. In turn mode it also costs 1.0 of turn
			// time, unless a combo is running, and it restarts the menu break time.
			m_MedalTableCmnd.MedalAllRefresh();

			if (DebugParamPlugins.IsEnableBattleTurnMode)
			{
				if (!IsCombo)
				{
					BattleManager.UpdateTurnTime(1.0f);
				}

				ResetMenuBreakTime();
			}

			SoundManager.Play(SND_TYP.SE, MenuUtil.SOUND_ID_OK);
		}
	}

	public void FromGameData()
	{
		// The fever gauge is restored before the item and skill tables are rebuilt.
		FeverAmount = PlayDataManager.PlayerData.BattleFeverGauge;

		//アイテム情報
		GDDInventoryStatus.NormalData[] list = PlayDataManager.InventoryStatus.NormalList;
		if(list != null)
		{
			// Keyed by item id, so several inventory stacks of the same item merge into one count.
			Dictionary<uint, uint> DicItem = new Dictionary<uint, uint>();
			//ドロップアイテムの枚数を合わせ
			foreach( GDDInventoryStatus.NormalData l in list)
			{
				if( l == null )continue;

				if(l.stack_num < 0)continue;

				// Only consumable items of the charge type reach the item table.
				if(GDSItemConfig.GetCategory(l.item_id) != GDSItemConfig.CATEGORY.CONSUME)continue;
				if(GDSItemConfig.GetType(l.item_id) != GDSItemConfig.TYPE.CHARGE)continue;

				GDSItemConfig.ConsumeInfo consumeData = GameDataManager.ItemConfig.SearchConsume(l.item_id);
				// The LIMIT_BATTLE_USE effect caps how many can be used in one battle. A cap of
				// zero or less leaves the item out, and an item without the effect is not capped.
				GDSItemConfig.EffectInfo effectData = consumeData.SearchEffect(GDSItemConfig.EFFECT_TYPE.LIMIT_BATTLE_USE);
				if(effectData != null && effectData.param_val <= 0)continue;

				if(!DicItem.ContainsKey(l.item_id))
				{
					uint usenum = l.stack_num;
					// First stack of an id: stack 5 with a cap of 3 gives 3.
					if(effectData != null && effectData.param_val < usenum)usenum = effectData.param_val;
					DicItem.Add(l.item_id, usenum);
				}
				else
				{
					DicItem[l.item_id] += l.stack_num;
					// Later stacks add first and then cap again: 3 plus a stack of 4 is 7, which
					// is capped back to 3.
					if(effectData != null && effectData.param_val < DicItem[l.item_id])DicItem[l.item_id] = effectData.param_val;
				}
			}
			foreach( KeyValuePair<uint, uint> pair in DicItem )
			{
				m_MedalTableItem.SetItem((int)pair.Key, pair.Value);
			}
		}

		// Skill tables are filled after the item table on every call.
		SetupMedalTableSkillAll();
	}

	public void SetupMedalTableSkillAll()
	{
		GDDCharaStatus[] partyStatus = BattleManager.GetPartyStatus();
		// partyStatus needs at least GetPartyNum entries, and index i picks the table through
		// SetupMedalTableSkill.
		for (uint i=0; i<BattleManager.GetPartyNum(); ++i)
		{
			SetupMedalTableSkill(i, partyStatus[i]);
		}
	}

	//メダルセットアップ
	public void SetupMedalTableSkill(uint _idx, GDDCharaStatus _status)
	{
		// Index 1 selects the second table and 2 the third. Every other index, 0 included, falls
		// back to the first table.
		MenuBattleSkillSelect medalSkill = m_MedalTableSkill;
		if(_idx == 1)
		{
			medalSkill = m_MedalTableSkill2;
		}
		else if(_idx == 2)
		{
			medalSkill = m_MedalTableSkill3;
		}
		
		// The table is reset before it is refilled, so it holds only this status's skills.
		medalSkill.Reset();

		for (int i=0; i<_status.SkillNum; ++i)
		{
			uint skillId = _status.SkillSlot[i];
			// A zero slot is empty and adds no skill.
			if (skillId != 0)
			{
				medalSkill.SetSkill((int)skillId);
			}
		}
	}

	/// <summary>
	/// Uses the same index mapping as SetupMedalTableSkill, so the callers of both see the same
	/// table for the same index.
	/// </summary>
	public MenuBattleSkillSelect GetMedalTableSkill(uint _idx)
	{
		MenuBattleSkillSelect medalSkill = m_MedalTableSkill;
		if(_idx == 1)
		{
			medalSkill = m_MedalTableSkill2;
		}
		else if(_idx == 2)
		{
			medalSkill = m_MedalTableSkill3;
		}

		return medalSkill;
	}
	
	public void ToGameData()
	{
		PlayDataManager.PlayerData.BattleFeverGauge = FeverAmount;

		int ItemInfoNum = m_MedalTableItem.GetItemInfoNum();
		Net.BattleEncounterStoredAction.RequestParam_battle_result result = BattleManager.GetResultInfoForNetwork();
		// Cleared first, so a battle with no consumed items sends null instead of an earlier list.
		result.use_items = null;
		List<Net.BattleEncounterStoredAction.RequestParam_battle_result.ItemUseInfo> use_items = new List<Net.BattleEncounterStoredAction.RequestParam_battle_result.ItemUseInfo>();
		for (int itemIdx = 0; itemIdx < ItemInfoNum; ++itemIdx)
		{
			MenuBattleItemSelect.ItemInfo ItemInfo = m_MedalTableItem.GetItemInfo(itemIdx);
			// Used count = first_remain_num - remain_num. For example 5 down to 2 deletes 3 from
			// the inventory, and a count that did not drop is skipped.
			if(ItemInfo.first_remain_num > ItemInfo.remain_num)
			{
				ushort ConsumeNum = (ushort)(ItemInfo.first_remain_num - ItemInfo.remain_num);
				if(ConsumeNum > 0)
				{
					Debug.Log("ItemID" + ItemInfo + "\nConsumeNum" + ConsumeNum);
					PlayDataManager.InventoryStatus.DeleteItem((uint)ItemInfo.item_id, ConsumeNum);

					// This item id is still deducted from the inventory above but is left out of
					// use_items.
					if(ItemInfo.item_id == 20100111)
					{
						// 使用するアイテムがレアジュエルの場合は送らない
					}
					else
					{
						Net.BattleEncounterStoredAction.RequestParam_battle_result.ItemUseInfo use_item = new Net.BattleEncounterStoredAction.RequestParam_battle_result.ItemUseInfo();
						use_item.item_id = ItemInfo.item_id;
						// Same difference as ConsumeNum, stored as int for the request.
						use_item.use_num = (int)(ItemInfo.first_remain_num - ItemInfo.remain_num);
						use_items.Add(use_item);
					}
				}
			}
		}

		// use_items gets an array only when at least one entry was collected, and stays null
		// otherwise.
		if (use_items.Count>0)
		{
			result.use_items = use_items.ToArray();
		}
	}

	//バトル時に使うフォント書き出し作成
	private void RebuildFontCommon(FontSetup _font)
	{
		//必要な文字列を抽出
		string str = string.Empty;

		//メダル
		var dataList = GameDataManager.BattleCommand.DataList;
		// The text of every battle command noun is joined into one string, so the font is set up
		// with each glyph the medals can show. Repeated characters are not removed.
		int num = dataList.Count;
		for (int id=0; id<num; ++id)
		{
			GDSBtlCmd.Data data = dataList.Array[id];
			// The text id is turned into a string to use as the lookup key, and ids with no noun
			// add nothing.
			GDSText.Noun noun = GameDataManager.BattleText.SearchNoun(data.cmdTextId.ToString());
			if (noun != null)
			{
				str += noun.m_text;
			}
		}

		//フォント作成
		_font.RequestSetup(str);
	}

	//バトル時に使うフォント書き出し作成
	private void RebuildFontSkill(FontSetup _font)
	{
		//必要な文字列を抽出
		string str = string.Empty;

		//スキルメダル
		var dataList = GameDataManager.BattleCommand.DataList;
		int num = dataList.Count;
		
		for (int id=0; id<num; ++id)
		{
			GDSBtlCmd.Data data = dataList.Array[id];
			// Only commands of player characters add text to the skill font.
			if (data.charaType != GDSBtlCmd.CHARA.PLAYER)
			{	// 友好以外はスキップ
				continue;
			}

			GDSText.Noun noun = GameDataManager.BattleText.SearchNoun(data.cmdTextId.ToString());
			if (noun != null)
			{
				str += noun.m_text;
			}
		}

		// Fixed literals are appended so that their glyphs exist in the font whatever the command
		// data holds.
		str += "エクスカリバー";
		//妖精石のカケラ
		str += "妖精石のカケラ";
		//魔力のしずく
		str += "魔力のしずく";

		str += "ごくまれにしか手に入らないを手に入れた";

		//フォント作成
		_font.RequestSetup(str);
	}

	//バトル時に必要なアニメーションを先読みし用意しておく
	private IEnumerator LoadAssets()
	{
		// The throw movie, the popup texture and the next icon are loaded only while this tutorial
		// flag is unset (it reads false by default).
		if(!PlayDataManager.FlagStatus.GetGlobalBitFlagByCRC(DEF_FLAG_CRC.GBIT_TUTRIAL_MEDAL_THROW, false))
		{
			// loader_num counts the outstanding asset requests. Each callback decrements it on
			// error too, so the wait below ends even if a load fails.
			int loader_num = 0;
			//メダル投擲動画
			MovieThrowMedal = MovieManager.LoadRequest("battle_anime", false, 0.0f);
			
			AssetLoader.LoadRequest("Menu/Image/Battle/vision_expo_battle.png", (int hdl, bool is_error) => {
				if(is_error == false)
				{
					// The popup is parented under ChildExtraPanel on the same layer with an
					// identity local transform. It starts inactive, and its two-step animation
					// does not start on enable.
					GameObject PopoThrowMedalObj = new GameObject();
					PopoThrowMedalObj.name = "PopoThrowMedal";
					PopoThrowMedalObj.layer = ChildExtraPanel.layer;
					PopoThrowMedalObj.transform.parent = ChildExtraPanel.transform;
					PopoThrowMedalObj.transform.localPosition = Vector3.zero;
					PopoThrowMedalObj.transform.localRotation = Quaternion.identity;
					PopoThrowMedalObj.transform.localScale = Vector3.one;
					
					PopThrowMedal = GameManager.AddComponentNoDuplication<UITexture>(PopoThrowMedalObj);
					PopThrowMedal.mainTexture = AssetLoader.GetAsset<Texture2D>(hdl);
					MenuCommonAnimation menuCommonAnimation = GameManager.AddComponentNoDuplication<MenuCommonAnimation>(PopoThrowMedalObj);
					menuCommonAnimation.PlayList = new MenuCommonAnimation.AnimationType[] { MenuCommonAnimation.AnimationType.ExpandFadeIn01, MenuCommonAnimation.AnimationType.ReductionFadeOut01 };
					menuCommonAnimation.AutoStartOnEnable = false;
					
					PopoThrowMedalObj.SetActive(false);
					
					// The asset handle is released once the texture has been assigned.
					AssetLoader.Delete(hdl);
				}
				--loader_num;
			}, 10);
			++loader_num;

			//次へアイコン
			AssetLoader.LoadRequest("Menu/Common/NextIcon.prefab", (handle, is_error) => {
				if(is_error == false)
				{
					this.NextIcon = Instantiate(AssetLoader.GetAsset<GameObject>(handle)) as GameObject;
					this.NextIcon.SetActive(false);
					AssetLoader.Delete(handle);
				}
				--loader_num;
			}, 10);
			++loader_num;

			// Waits until both asset callbacks have run.
			while(loader_num > 0)
			{
				yield return null;
			}

			
			// A null movie request skips this wait.
			while(MovieThrowMedal!=null && !MovieThrowMedal.IsReady())
			{
				yield return null;	
			}
		}

		MovieUseSkill = MovieManager.LoadRequest("use_skill", false, 0.0f);//!< スキル使用動画
		MovieUseItem = MovieManager.LoadRequest("use_item", false, 0.0f);

		// Parenting and waiting happen only when both movies were returned, and otherwise the
		// coroutine goes on without them.
		if(MovieUseSkill != null && MovieUseItem != null)
		{
			MovieUseSkill.transform.parent = gameObject.transform;
			MovieUseItem.transform.parent = gameObject.transform;
			while( !MovieUseItem.IsReady() || !MovieUseSkill.IsReady() )
			{
				yield return null;			
			}
		}

		// Blocks until game data loading has finished and both the rune and consume lists are
		// present and non-empty.
		while( GameDataManager.IsLoadingGameData || GameDataManager.ItemConfig.RuneList == null || GameDataManager.ItemConfig.RuneList.Length == 0
			|| GameDataManager.ItemConfig.ConsumeList == null || GameDataManager.ItemConfig.ConsumeList.Length == 0)
		{
			yield return null;
		}


		m_obtainItemList = MenuResourceManager.CreateGameObject<ObtainItemList>(MenuObtainItemListName);
		if(m_obtainItemList!=null)
		{
			// The list is placed under this object's parent, so it waits until a parent exists,
			// then offsets the list 300 units along x.
			while(transform.parent==null)
			{
				yield return null;
			}
			Common.Utility.ResetTransform( m_obtainItemList.transform, transform.parent );
			m_obtainItemList.transform.localPosition = new Vector3(300.0f, 0.0f, 0.0f);
		}
	}

	//必要なアイコンロード
	public void LoadIcon()
	{
		//アイテム情報
		GDDInventoryStatus.NormalData[] list = PlayDataManager.InventoryStatus.NormalList;
		// Requests icons for every consumable inventory item, the player's own skill slots and
		// each party member's skill slots.
		if(list != null)
		{
			//ドロップアイテムの枚数を合わせ
			foreach( GDDInventoryStatus.NormalData l in list)
			{
				if( l == null )continue;
				if(GDSItemConfig.GetCategory(l.item_id) != GDSItemConfig.CATEGORY.CONSUME)continue;
				if(l!=null && l.stack_num >= 0 )
				{
					IconManager.LoadRequestTextureFromItem(l.item_id);
				}
			}
		}

		GameDataCommon.JOB job = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
		GDSCharaParam.LearnSkill[] paramList = GameDataManager.CharaParam.SearchCharaParam(job).learn_skill_list;
		GDDPlayerData playerData = PlayDataManager.PlayerData;

		// The player's slots come from PlayerStatus, and empty zero slots are skipped.
		for (int i=0; i<playerData.PlayerStatus.SkillNum; ++i)
		{
			uint skillId = playerData.PlayerStatus.SkillSlot[i];
			if (skillId != 0)
			{
				IconManager.LoadRequestTextureFromItem(skillId);
			}
		}

		// パーティの友キャラのスキルアイコン
		for (uint i=1; i<playerData.PartyNum; ++i)
		{
			uint[] skillSlot = (uint[])playerData.PartyStatus[i].SkillSlot;
			foreach (uint skillId in skillSlot)
			{
				if (skillId != 0)
				{
					IconManager.LoadRequestTextureFromItem(skillId);
				}
			}
		}
	}

	//メニューの終了処理
	public void FinalizeMenu()
	{
		// GetComponentsInChildren also returns m_lineParent's own Transform. Only objects named
		// "Line" are destroyed.
		Transform[] items = m_lineParent.GetComponentsInChildren<Transform>();
		foreach( Transform item in items)
		{
			string name ;
			if( item != null)
			{
				name = item.gameObject.name;
				if( name == "Line")
				{
					Destroy( item.gameObject);
				}
			}
		}

		// The combo, fever, drop-fever and tutorial-text states are cleared so the next battle
		// starts from idle.
		ClearMedalTarget();


		if(IsCombo == true)
		{
			IsCombo = false;
		}
		if(IsFeverMode == true || IsFeverModeReady == true || IsFeverModeSent == true)
		{
			IsFeverMode = false;
			IsFeverModeReady = false;
			IsFeverModeSent = false;
		}
		if(IsDropFever == true)
		{
			IsDropFever = false;
		}

		if (MenuTutorial.IsShowingTutorialText())
		{
			MenuTutorial.HideTutorialText();
		}
	}

	//メダルの照準を合わせる
	private void UpdateMedalTarget()
	{
		// Counts the enemy markers that are still kept alive. During drop fever every marker is
		// switched off first, so none is placed.
		MedalTargetList TargetList = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
		int TargetNum = 0;
		foreach(MenuBattleMedalTarget Target in TargetList)
		{
			if(IsDropFever == true)Target.KeepAlive = false;
			if(Target.KeepAlive == true)++TargetNum;
		}

		if(TargetNum > 0)
		{
			float width = 58.0f;

			//フェバー時
			if(IsFeverMode == true)
			{
				// In fever mode only the first live marker stays, centred at (320, 896), and every
				// other one is hidden.
				bool First = false;
				foreach(MenuBattleMedalTarget Target in TargetList)
				{
					if(Target.KeepAlive == false)continue;
					if(First == false)
					{
						First = true;		
						Target.TargetPos = new Vector2(320.0f, 896.0f);
					}
					else
					{
						Target.KeepAlive = false;
					}
				}
			}
			else
			{
				//X座標の配列作成
				MedalTargetList SortList = new MedalTargetList();
				// Insertion sort by TargetRootPos.x, lowest first. The strict less-than puts an
				// equal x after the entries already in the list. Sorting uses the previous root
				// positions, which are refreshed below.
				foreach(MenuBattleMedalTarget Target in TargetList)
				{
					if(Target.KeepAlive == false)continue;
					if(SortList.Count == 0)
					{
						SortList.Add(Target);
					}
					else
					{
						int listNum = -1;
						for(int i=0; i<SortList.Count; ++i)
						{
							if(Target.TargetRootPos.x < SortList[i].TargetRootPos.x)
							{
								listNum = i;
								break;
							}
						}
						
						if(listNum >= 0)
						{
							SortList.Insert(listNum, Target);
						}
						else
						{
							SortList.Add(Target);
						}
					}
				}


				//表示位置設定
				float SubWidth = (640.0f - TargetNum * width) / (TargetNum + 1);
				// Markers are spaced evenly across a 640-wide area. With 3 markers, SubWidth =
				// (640 - 174) / 4 = 116.5, and the centres fall at 145.5, 320 and 494.5.
				float TargetPosX = SubWidth + width * 0.5f;
				int idx = 0;
				foreach(MenuBattleMedalTarget TargetMenu in SortList)
				{
					// The root position is taken from the enemy HP position, and its y is shifted
					// by 1136.
					TargetMenu.TargetRootPos = m_menu_timeline.GetEnemyHPPosition(TargetMenu.TargetID);
						TargetMenu.TargetRootPos = new Vector2(TargetMenu.TargetRootPos.x, 1136.0f + TargetMenu.TargetRootPos.y);

					float OffsetY = 0.0f;
					float TargetPosY = 896.0f;
					// A MultiPurpose marker in a list of three or more moves by index: 0 shifts
					// -20, 1 drops to y 826 and 2 shifts +20. OffsetY is added to the x
					// coordinate.
					if (TargetMenu.GetTargetState() == MenuBattleMedalTarget.TargetState.MultiPurpose)
					{
						if(SortList.Count >= 3)
						{
							if(idx == 0)
							{
								OffsetY = -20.0f;
							}
							else if(idx == 1)
							{
								TargetPosY = 826.0f;
							}
							else if(idx == 2)
							{
								OffsetY = 20.0f;
							}
						}
					}
					else if (SortList.Count >= 3 && SortList[1].GetTargetState() == MenuBattleMedalTarget.TargetState.MultiPurpose)
					{
						if(idx == 0)
						{
							OffsetY = -20.0f;
						}
						else if(idx == 2)
						{
							OffsetY = 20.0f;
						}
					}

					TargetMenu.TargetPos = new Vector2(TargetPosX + OffsetY, TargetPosY);
					TargetPosX += width + SubWidth;

					//チュートリアルとかロックオンで終わっているやつは存在を消す
					if (m_IsShowTargetPlayer && TargetMenu.GetTargetState()==MenuBattleMedalTarget.TargetState.Normal)
					{
						TargetMenu.KeepAlive = false;
					}

					++idx;
				}
			}
		}

		//プレイヤー表示に設定
		if (m_IsShowTargetPlayer && !IsDropFever)
		{
			// PlayerTarget needs at least PlayerCount entries. An index below zero shows every
			// player. For player 1, x = 213 + 45 + 58 = 316, with the marker at y 552 and its root
			// at 412.
			MedalTargetList PlayerTarget = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Player);
			for(int i=0; i<m_menu_playerstatus.PlayerCount; ++i)
			{
				MenuBattleMedalTarget PlayerMenu = PlayerTarget[i];
				if (m_ShowTargetPlayerIndex < 0 || m_ShowTargetPlayerIndex == i)
				{
					PlayerMenu.KeepAlive = true;
					PlayerMenu.TargetPos = new Vector2(i * 213.0f + 45.0f + 58.0f, 552.0f);
					PlayerMenu.TargetRootPos = new Vector2(i * 213.0f + 45.0f + 58.0f, 412.0f);
				}
				else
				{
					PlayerMenu.KeepAlive = false;
				}
			}
		}

		//コンボ表示に設定
		if (IsCombo && !IsDropFever && !IsFeverMode)
		{
			// Combo markers are kept alive only outside fever and drop fever.
			MedalTargetList ComboTarget = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Combo);
			for(int i=0; i<ComboTarget.Count; ++i)
			{
				MenuBattleMedalTarget ComboMenu = ComboTarget[i];
				ComboMenu.KeepAlive = true;
			}
		}
	}

	/// <summary>
	/// フェバー関連の更新 とりあえずバトルマネージャで攻撃関連
	/// </summary>
	private void UpdateFever()
	{
		// The gauge bar is redrawn every frame. In fever, the sprite colour walks through six
		// states, stepping one channel by 0.334 each frame. From 0 that is 0.334, 0.668, then
		// 1.002 clamped to 1, so each step takes about three frames.
		BarFeverGauge.SetValue(FeverAmount, FeverMax, false);
		BarFeverGauge.UpdateBar();
		if(IsFeverMode)
		{
			UISprite Sprite = BarFeverGauge.gameObject.GetComponent<UISprite>();
			switch(FeverColorAnimeState)
			{
			case 0:
				float Green = Sprite.color.g + 0.334f;
				if(Green > 1.0f)
				{
					Green = 1.0f;
					FeverColorAnimeState = 1;
				}
				Sprite.color = new Color(1.0f, Green, 0.0f);
				break;
			case 1:
				float Red = Sprite.color.r - 0.334f;
				if(Red < 0.0f)
				{
					Red = 0.0f;
					FeverColorAnimeState = 2;
				}
				Sprite.color = new Color(Red, 1.0f, 0.0f);
				break;
			case 2:
				float Blue = Sprite.color.b + 0.334f;
				if(Blue > 1.0f)
				{
					Blue = 1.0f;
					FeverColorAnimeState = 3;
				}
				Sprite.color = new Color(0.0f, 1.0f, Blue);
				break;
			case 3:
				float Green2 = Sprite.color.g - 0.334f;
				if(Green2 < 0.0f)
				{
					Green2 = 0.0f;
					FeverColorAnimeState = 4;
				}
				Sprite.color = new Color(0.0f, Green2, 1.0f);
				break;
			case 4:
				float Red2 = Sprite.color.r + 0.334f;
				if(Red2 > 1.0f)
				{
					Red2 = 1.0f;
					FeverColorAnimeState = 5;
				}
				Sprite.color = new Color(Red2, 0.0f, 1.0f);
				break;
			case 5:
				float Blue2 = Sprite.color.b - 0.334f;
				if(Blue2 < 0.0f)
				{
					Blue2 = 0.0f;
					FeverColorAnimeState = 0;
				}
				Sprite.color = new Color(1.0f, 0.0f, Blue2);
				break;
			}
		}

		// The early returns from here on postpone both the start of fever and the gauge drain
		// while a queued skill or item is shown, a guard breaker acts, a steal plays, drop fever
		// is pending or a medal throw is being checked.
		var LinkedListNode = m_MedalThrowList2.First;
		if(LinkedListNode != null)
		{
			MedalThrowInfo ThrowInfo = LinkedListNode.Value;
			//スキル表示
			if(ThrowInfo.cmnd_no == 4)
			{
				switch(ThrowInfo.sub_cmnd_no)
				{
				case 3:
				case 2:
					//スキル表示中
					return;
				}
			}
			//アイテム表示
			else if(ThrowInfo.cmnd_no == 7)
			{
				//アイテム表示中
				return;
			}
		}

		//ブレイカー攻撃中
		BattleChara[] BattleCharaList = BattleManager.GetActiveBattleCharaAll(false);
		if(BattleCharaList != null)
		{
			foreach(BattleChara BattleCharaInfo in BattleCharaList)
			{
				BattleCharaData Data = BattleManager.GetBattleData(BattleCharaInfo.charaId);
				if( Data.isGuardBreaker )
				{
					return;
				}
			}
		}
		//秘声処理
		if(IsPlaySteal == true)
		{
			return;
		}
		//後片付け残っている場合
		if(IsDropFever == true)
		{
			return;
		}

		//メダルを投擲中はフェバー表示しない
		if(m_IsCheckingMedalThrow)
		{
			return;
		}

		//フェバーに入るタイミング
		if( !IsFeverMode && IsFeverModeReady )
		{		
			IsFeverModeReady = false;
			BattleManager.AddEventAttackFever(false);
			IsFeverModeSent = true;

			m_fever_current_time = FEVER_SE_TIME_DEFAULT;
			m_fever_remain_time = m_fever_current_time;
		}
		//フェバー中の処理
		if(IsFeverMode == true && (!m_is_ferver_in))
		{
			//時間に比例してフェーバーゲージは減るモノ

			//SE鳴らし処理
			m_fever_remain_time -= Time.deltaTime;
			// Each time the SE plays, the next interval shrinks by 10 percent: T, then 0.9T, then
			// 0.81T, and so on.
			if( m_fever_remain_time < 0.0f )
			{
				SoundManager.Play(SND_TYP.SE, 30370);
				//SEが聞こえなくなるまでどんどん間隔を短くしていく
				m_fever_current_time *= 0.9f;
				m_fever_remain_time = m_fever_current_time;
			}

			//フエバー中はポーズできないようにメニューが開かなくなっている
			MenuStateCtrl.MenuState menu_state = MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleMenu);
			// The gauge drains only while the battle menu is hidden and no tutorial text is
			// showing.
			bool add_fever_value = (menu_state == MenuStateCtrl.MenuState.Hide && MenuTutorial.IsShowingTutorialText()==false);
			if (add_fever_value)
			{
				// Drain per frame = FeverMax / (FeverTime * FeverTimeRate) * deltaTime, floored.
				// For example 1000 / 10 * 0.016 = 1.6 takes 1, and any frame amount below 1 takes
				// nothing.
				float amount = ((float)FeverMax / (FeverTime*FeverTimeRate)) * (float)Time.deltaTime;
				FeverAmount -= Mathf.FloorToInt(amount);
			}

			//フェーバーゲージが尽きたら終了する
			if(FeverAmount < 0 || BattleManager.GetActiveCharaNum(true) <= 0 || BattleManager.GetActiveCharaNum(false) <= 0)
			{
				//バトルマネージャに終了メッセージ送る
				EndFeverEvent();
				BattleManager.AddEventAttackFever(true);
			}
		}	
	}

	/// <summary>
	/// オペレーションボタンアニメーション
	/// </summary>
	private void UpdateOperationButton()
	{
		//メニューが消えたり、フェバー中はボタン見えない
		MenuStateCtrl.MenuState state = MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleMenu);
		// The buttons appear only with the battle menu hidden and outside fever. Each plays entry
		// tween 0 when it is reactivated.
		if (state == MenuStateCtrl.MenuState.Hide && !IsFeverMode)
		{
			//躱すボタン
			if (!ButtonAvoid.activeSelf)
			{
				ButtonAvoid.SetActive(true);
				MenuCommonAnimation ac = ButtonAvoid.GetComponent<MenuCommonAnimation>();
				if (ac.IsRunning)
				{
					ac.StopTween();
				}
				ac.PlayListIndex = 0;
				ac.RunTween();
				// After the entry tween finishes, the avoid button is disabled if escaping is not
				// allowed.
				ac.OnCompeteFunc = ()=>{

					if (!BattleManager.IsEnableEscape())
					{
						MenuCommonButton button = ButtonAvoid.GetComponent<MenuCommonButton>();
						if(  button != null ){
							button.SetStateDisableButton();
						}
					}
					
				};
			}

			//かき混ぜるボタン
			if (!ButtonShuffle.activeSelf)
			{
				ButtonShuffle.SetActive(true);
				ButtonShuffle.transform.localScale = Vector3.one;
				MenuCommonAnimation ac = ButtonShuffle.GetComponent<MenuCommonAnimation>();
				if (ac.IsRunning)
				{
					ac.StopTween();
				}
				ac.PlayListIndex = 0;
				ac.RunTween();
				ac.OnCompeteFunc = null;
			}

			//隠しメダル ボタン
			bool IsExistMaskMedal = false;
			MedalTargetList EnemyTargetList = GetMedalTargetList(MenuBattleMedalTarget.TargetTypes.Enemy);
			// Six flags indexed by medal_cmnd record the medal kinds hidden on live MultiPurpose
			// enemies. The medal_cmnd values are used as indexes into this array of six.
			bool[] TypeList = new bool[ 6 ];
			foreach(MenuBattleMedalTarget EnemyTarget in EnemyTargetList)
			{
				if(!EnemyTarget.IsAlive)continue;
				if(EnemyTarget.GetTargetState() != MenuBattleMedalTarget.TargetState.MultiPurpose)continue;
				for(int i=0; i<EnemyTarget.GetTargetNodeNum(); ++i)
				{
					MenuBattleMedalTarget.NodeInfo Info = EnemyTarget.GetNodeByIndex(i);
					if(Info.hide_top == true)
					{
						IsExistMaskMedal = true;
						TypeList[(int)Info.medal_cmnd] = true;
					}
				}
			}
			MenuCommonAnimation shuffle_anime = ButtonShuffle.GetComponent<MenuCommonAnimation>();
			if(IsExistMaskMedal)
			{
				//ペンタゴンに見えないメダルの特性がない場合はペンタゴン使えないように処理
				bool ShowIcon = true;
				// The icon shows only if no command medal matches a hidden kind. Any match falls
				// back to the idle state below.
				for(int i=0; i<m_MedalTableCmnd.MedalNum; ++i)
				{
					MenuBattleMedalTable.BattleMedalInfo Info = m_MedalTableCmnd.GetBattleMedalInfo(i);
					if(TypeList[Info.info.medal_no] == true)
					{
						ShowIcon = false;
						break;
					}
				}

				//ペンタゴンのメダル欄にアイコン表示
				if(ShowIcon == true)
				{
					// Tween 2 is started or refreshed only when it is not already running, and the
					// widget alpha is restored to full.
					if(!shuffle_anime.IsRunning || shuffle_anime.PlayListIndex != 2)
					{
						shuffle_anime.PlayListIndex = 2;

						if(shuffle_anime.IsRunning)
						{
							shuffle_anime.RefreshTween();
						}
						else
						{
							shuffle_anime.RunTween();
						}
						UIWidget[] TmpWidgetList = ButtonShuffle.GetComponentsInChildren<UIWidget>();
						foreach(UIWidget Widget in TmpWidgetList)
						{
							Widget.alpha = 1.0f;
						}						
					}	
				}
				//待機状態に戻す
				else if(shuffle_anime.PlayListIndex == 2 && shuffle_anime.IsRunning)
				{
					shuffle_anime.StopTween();
					ButtonShuffle.transform.localScale = Vector3.one;
				}
			}
			//待機状態に戻す
			else if(shuffle_anime.PlayListIndex == 2 && shuffle_anime.IsRunning)
			{
				shuffle_anime.StopTween();
				ButtonShuffle.transform.localScale = Vector3.one;
			}
		}
		//退場アニメーション
		else
		{
			// Exit tween 1 is set only once, because of the index check, and the button is
			// deactivated when the tween completes.
			if (ButtonAvoid.activeSelf)
			{
				MenuCommonAnimation ac = ButtonAvoid.GetComponent<MenuCommonAnimation>();

				//退場アニメーションにセット
				if (ac.PlayListIndex != 1)
				{
					ac.PlayListIndex = 1;
					ac.RefreshTween();
					ac.OnCompeteFunc = ()=>{
						ButtonAvoid.SetActive(false);
					};
				}
			}
			if (ButtonShuffle.activeSelf)
			{
				MenuCommonAnimation ac = ButtonShuffle.GetComponent<MenuCommonAnimation>();

				//退場アニメーションにセット
				if (ac.PlayListIndex != 1)
				{
					ButtonShuffle.transform.localScale = Vector3.one;
					ac.PlayListIndex = 1;
					ac.RefreshTween();
					ac.OnCompeteFunc = ()=>{
						ButtonShuffle.SetActive(false);
					};
				}
			}

			//スキルメダル未選択状態にする
			if (SelectedMedalIndex == 10)
			{
				if( SelectedMedalIndexLast != 10 )
				{
					SelectedMedalIndex = SelectedMedalIndexLast;
				}
				else
				{
					SelectedMedalIndex = 4;
				}
			}

			if (SelectedMedalIndex == -1)
			{
				if( SelectedMedalIndexLast != -1 )
				{
					SelectedMedalIndex = SelectedMedalIndexLast;
				}
				else
				{
					SelectedMedalIndex = 0;
				}
			}
		}
	}

	/// <summary>
	/// キャラ名をUIに反映する
	/// </summary>
	public void UpdatePlayerStateuMenu()
	{
		const int PMAX = 3;
		// Battle character ids 1 to 3 map to status menu slots 0 to 2, and missing characters are
		// skipped.
		for( int i = 0; i < PMAX; i++ ) {
			
			var bcd = BattleManager.GetBattleData( (byte)(i + 1) );
			if( bcd == null )continue;
			
			MenuBattlePlayerStatus pst = m_menu_playerstatus.GetPlayerStatusMenu( i );
			if( pst != null )
			{
				pst.UpdateName( bcd.Name );
			}
		}
	}

	//=========================
	// 大物用
	//=========================

	//最終攻撃詠唱中の処理
	private void UpdateAttentionMenu()
	{
		// Runs only in grand boss battles.
		if( BattleManager.IsGrandBossBattle() == false )return;

		bool is_attention = BattleManager.CheckGrandBossAttentionDeathTrap();

		if(!is_attention)
		{
			// Clears the attention state of all three player slots and of the skill medal.
			for(int i=0; i<3; ++i)
			{
				m_menu_playerstatus.SetAttentionPlayer(i, false);
				m_MedalTableCmnd.IsSkillMedalAttention = false;
			}
		}
		else
		{
			//戦闘キャラのスキルとアイテムが乗っているか確認
			BattleCharaData CharaData = BattleManager.GetBattleData(BattleManager.GetCharaId(true, 0));
			
			// The phase key is the charaDataId of enemy 0 times 100, so 12 gives 1200. The current
			// phase picks the data entry.
			GDSGrandBossConfig.Phase GDSgrandBossData = GameDataManager.GrandBossConfig.SearchPhase(CharaData.charaDataId*100);
			GDSGrandBossConfig.Phase.Data Data = GDSgrandBossData.data_list[BattleManager.GetGrandBossPhase()];
			
			for(int i=0; i<3; ++i)
			{
				BattleCharaData BattleChara = BattleManager.GetBattleData(((byte)(i+1)));
				if(BattleChara == null)continue;
				
				bool IsAttention = false;
				// Skill table i belongs to the character with id i + 1, the same mapping as
				// GetMedalTableSkill.
				MenuBattleSkillSelect SklSel = GetMedalTableSkill((uint)i);
				foreach(uint ItemID in Data.rune_list)
				{
					if (SklSel.IsExistAttentionItem((int)ItemID))
					{
						IsAttention = true;
						break;
					}
				}

				m_menu_playerstatus.SetAttentionPlayer(i, IsAttention);

				// Only the current attacker's attention state reaches the command medal table.
				bool IsAttackChara = BattleManager.GetAttackerCharaID() == BattleChara.charaId;
				if(IsAttackChara)
				{
					m_MedalTableCmnd.IsSkillMedalAttention = IsAttention;
				}
			}
		}
	}

	private void UpdateSelectMedal()
	{}
	#endregion
}
