/*
 * Runs the item menu's actions on the selected item in m_CurrentItemInfo: using it, dividing a
 * stack, discarding, depositing to the bank, and checking errors before a deposit, a withdrawal or
 * a recipe. Each action starts from a button handler that sets a state flag (UseState, DivState,
 * DiscardState, PutState or TakeState) to block a second start, and then runs a coroutine on
 * m_main. Before the coroutine starts, PushItemStatus saves the buttons. The coroutine calls
 * PopItemStatus once on each way out and sets its flag back to NONE at the end. Server changes go
 * through MenuNetBehaviour, which is polled each frame with CheckBusy and then read with IsError.
 * After a successful change the code marks the item order dirty, hides the status panel and calls
 * FadePanelOut.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class MenuItemIconLoop : MenuItemTabLoop {
	/// <summary>
	/// Saves the buttons first, so each way out below can restore them with PopItemStatus. It asks
	/// yes/no, sends the use request, and then plays the matching result: an exp animation, or a
	/// message for the two boost items.
	/// </summary>
	IEnumerator ShowUseItemQuestion() {
		PushItemStatus();
		// アイテム使用確認
		GDSItemConfig.ConsumeInfo consume_info = GameDataManager.ItemConfig.SearchConsume( m_CurrentItemInfo.item_id );
		// A null consume_info, or an item that is not an exp boost, skips the active-boost check.
		if ( consume_info != null && consume_info.IsExpBoost() ) {
			// 効果時間中だと使えない
			PlayDataManager.BOOST_TYPE boost_type = PlayDataManager.GetNowBoostType();
			// The item can be used when no boost is active or when the boost is PRINCESS_TALK. For
			// any other active boost, the warning text gets the boost type as an int format
			// argument.
			if ( boost_type != PlayDataManager.BOOST_TYPE.NONE && boost_type != PlayDataManager.BOOST_TYPE.PRINCESS_TALK ) {
				m_main.ItemStatus.SetVisible( false );
				m_main.TouchWaitWindow.ResetParam();
				m_main.TouchWaitWindow.IsAutoResize = true;
				((UILabel)(m_main.TouchWaitWindow.WinText)).text = GameDataManager.SearchSystemTextString( "itm_exp_boost_warning", (int)boost_type );
				yield return m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
				// The refusal closes the same way as a successful use: the buttons come back with
				// no cancel button, the status panel is hidden and UseState is cleared.
				PopItemStatus( false );
				m_main.OnHideItemStatus( true );
				FadePanelOut();	// ここでの snd_close を回避しつつ更新させる。
				UseState = USE_STATE.NONE;
				yield break;
			}
		}
		// ポーズ中なので m_main.YesNoWindow.YesFunc を使わず、自前で確認させる
		m_main.YesNoWindow.ResetParam();
		m_main.YesNoWindow.WinText.text = GameDataManager.SearchSystemTextString( "itm_com_use_item" );
		m_main.YesNoWindow.Window.transform.localPosition = DefMenuItemScript.PARTY_ITEM_YES_NO_POSITION;
		// Waits for the window coroutine to finish, so Result holds the player's answer when it is
		// read below.
		yield return m_main.StartCoroutine( m_main.YesNoWindow.ShowWindow() );
		bool decide = false;
		if ( m_main.YesNoWindow.Result ) {
			decide = true;
		}

		bool bUse = false;

		// The name is read before the use request runs, so the message after use is built from the
		// item as it was before use.
		string menuItemName = MenuUtil.GetWindowMenuItemName( m_CurrentItemInfo.m_inventory_data.handle, false );

		if ( decide ) {
			bUse = true;
			// アイテム使用処理
			if ( m_CurrentItemInfo.m_inventory_data != null ) {
				MenuNetBehaviour op = new MenuNetBehaviour( m_main.gameObject );
				op.Run( MenuGameDataUtil.UseItemCoroutine( m_CurrentItemInfo.m_inventory_data.handle, null ) );
				// Yields one frame at a time until the request ends. IsError is only meaningful
				// after this loop.
				while ( op.CheckBusy() ) {
					yield return null;
				}
				// A failed request falls into the same branch as answering "no": the buttons are
				// restored with the cancel button active.
				if ( op.IsError() ) {
					bUse = false;
				} else {
					// Takes the inventory order flag from ItemControlResult only after a
					// successful request.
					m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;
				}
			}
		}

		if ( bUse ) {
			// メッセージ表示
			yield return m_main.StartCoroutine( m_main.ItemStatus.Hide() );
			if ( MenuUtil.IsItemTypeExp( m_CurrentItemInfo.item_id ) ) {
				// s_GettingExp is a static value read after the request has finished. It is cast
				// to int for the animation, and the main status menu is refreshed once the
				// animation ends.
				yield return m_main.StartCoroutine( PlayAddExp( m_CurrentItemInfo, (int)MenuGameDataUtil.s_GettingExp ) );
				MenuMainStatus.UpdateMainStatusMenu();
			}
			// Only these two item ids show the extra "used" message and play the boost sound.
			if ( m_CurrentItemInfo.item_id == MenuUtil.WARLOCK_COIN_ITEM_ID || m_CurrentItemInfo.item_id == MenuUtil.BOOST_MUSHROOM_ITEM_ID ) {
				ResetTouchWaitWindow();
				string text = string.Format( GameDataManager.SearchSystemTextString( "itm_com_item_use" ), menuItemName );
				((UILabel)(m_main.TouchWaitWindow.WinText)).text = text;
				SoundUtil.PlaySE( "se_itm_use_boost" );
				yield return m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			}
			PopItemStatus( false );
			m_main.OnHideItemStatus( true );
			FadePanelOut();	// ここでの snd_close を回避しつつ更新させる。
		} else {
			PopItemStatus(true);
		}
		// Clearing UseState is what lets OnUseFunc start a new use.
		UseState = USE_STATE.NONE;
	}

	/// <summary>
	/// Loads the battle result prefab and yields each frame until it is loaded. It then creates the
	/// object, runs ViewItemResult with the exp and the current job, and waits until IsEnd. The
	/// first three VIEW_MAKE_RESULT_POS values are passed singly; the fourth and fifth become the x
	/// and y of a Vector3 with z set to 0.
	/// </summary>
	IEnumerator PlayAddExp( MENU_ITEM_INFO _info, int _exp ) {
		MenuResourceManager.LoadResource( MENU_BATTLE_RESULT_PREFAB, 0 );
		// 待機
		while ( !MenuResourceManager.IsLoadedResource( MENU_BATTLE_RESULT_PREFAB ) ) {
			yield return null;
		}

		GameObject obj = MenuResourceManager.CreateGameObject( MENU_BATTLE_RESULT_PREFAB );
		if ( obj != null ) {
			// Parenting to m_main's parent puts the result view beside the menu instead of inside
			// it.
			obj.transform.parent = m_main.transform.parent;
			MenuBattleResult command = obj.GetComponent<MenuBattleResult>();
			if ( command != null ) {
				command.gameObject.SetActive( true );
				GameDataCommon.JOB jobID = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
				command.ViewItemResult( _exp,
										jobID,
										m_main.VIEW_MAKE_RESULT_POS[0], m_main.VIEW_MAKE_RESULT_POS[1], m_main.VIEW_MAKE_RESULT_POS[2],
										new Vector3( m_main.VIEW_MAKE_RESULT_POS[3], m_main.VIEW_MAKE_RESULT_POS[4] )
										);
					
				while ( !command.IsEnd ) {
					yield return null;
				}
			}
			// The resource is removed from the list only when an object was created. The object is
			// destroyed in either case.
			MenuResourceManager.RemoveResource( MENU_BATTLE_RESULT_PREFAB );
		}
		GameObject.Destroy( obj );
	}

	/// <summary>
	/// Fades out fully, hides the menu, and loads and creates the character make prefab in Remake
	/// mode. It waits until that object deactivates itself, then destroys it, shows the menu again
	/// and waits for a second fade-in. UI control is turned back on only at the very end.
	/// </summary>
	IEnumerator PlayRemake() {
		// 処理中かもしれないので、完全にフェードアウトしきるの待つ
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		// A fade may already be playing, so the loop waits until none is playing before the menu
		// is hidden.
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
		// まず、メニューを非表示に
		m_main.View.SetActive(false);
		m_main.ItemStatus.View.SetActive(false);
		MenuMainStatus.DisableMenu();

		// リソースを読む
		MenuResourceManager.LoadResource(CHARA_MAKE_PREFAB, 0);
		while (!MenuResourceManager.IsLoadedResource(CHARA_MAKE_PREFAB))
		{
			yield return null;
		}
		// The fade-in starts once loading is done, just before the object is created.
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);

		// 生成
		var obj = MenuResourceManager.CreateGameObject(CHARA_MAKE_PREFAB);
		obj.transform.parent = m_main.transform.parent;
		
		// リソースリストからは解除
		MenuResourceManager.RemoveResource(CHARA_MAKE_PREFAB);

		// 処理
		var charaMake = obj.GetComponentInChildren<CharaMakeLogic>();
		if (charaMake != null)
		{
			// MenuMode is static and is set before the wait. If no CharaMakeLogic is found, the
			// object is destroyed at once and the menu is restored.
			CharaMakeLogic.MenuMode = CharaMakeLogic.Mode.Remake;

			// The loop has no timeout: the flow ends only when the character make object turns its
			// own GameObject inactive.
			while(charaMake.gameObject.activeSelf) {
				yield return null;
			}

		}

		GameObject.Destroy( obj );
		m_main.View.SetActive( true );
		m_main.ItemStatus.View.SetActive( true );
		MenuMainStatus.EnableMenu();
		
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		// 処理中かもしれないので、完全にフェードインしきるの待つ
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
		// Called after the second fade has finished, so input stays blocked for the whole remake.
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Called from OnDiscardFunc after PushItemStatus. Missing data or an empty stack exits at once
	/// with the buttons restored. A stack of one asks yes/no directly. A larger stack asks for a
	/// count first and then asks yes/no.
	/// </summary>
	IEnumerator PlayDiscard( MENU_ITEM_INFO _info ) {
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( _info.item_id );
		if ( base_info == null || m_main.NumSelect == null || _info.m_inventory_data == null ) {
			PopItemStatus(true);
			DiscardState = DISCARD_STATE.NONE;
			yield break;
		}

		// stack_num is compared with 0 before any window opens.
		if ( _info.m_inventory_data.stack_num == 0 ) {
			PopItemStatus(true);
			DiscardState = DISCARD_STATE.NONE;
			yield break;	// 所持してない
		}

		string menuItemName = MenuUtil.GetWindowMenuItemName( m_CurrentItemInfo.m_inventory_data.handle, false );

		// 捨てれるので共通して捨てるシステムメッセージ
		if ( _info.m_inventory_data.stack_num == 1 ) {
			// 最初から1
			uint discardNum = 1;
			// A stack of exactly one skips the number selector, and the question shows a count of
			// 1.
			m_main.ItemStatus.SetVisible( false );
			m_main.YesNoWindow.ResetParam();
			// The format arguments are the item name, then the count.
			string text = string.Format( GameDataManager.SearchSystemTextString( "itm_com_trash_ques" ), menuItemName, discardNum );
			m_main.YesNoWindow.WinText.text = text;
			yield return m_main.StartCoroutine( m_main.YesNoWindow.ShowWindow() );
			bool bDiscard = false;
			if ( m_main.YesNoWindow.Result ) {
				bDiscard = true;
				MenuNetBehaviour op = new MenuNetBehaviour( m_main.gameObject );
				op.Run( MenuGameDataUtil.DiscardItemCoroutine( m_CurrentItemInfo.m_inventory_data.handle, discardNum ) );
				while ( op.CheckBusy() ) {
					yield return null;
				}
				if ( op.IsError() ) {
					bDiscard = false;
				}
			}
			if ( bDiscard ) {
				// On success: FadePanelOut first, then the order flag, then the status panel is
				// hidden and the buttons come back without the cancel button.
				FadePanelOut();	// ここでの snd_close を回避しつつ更新させる。
				m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;
				m_main.OnHideItemStatus( true );
				PopItemStatus(false);
			} else {
				// After "no" or a failed request, the status panel is shown again before the
				// buttons are restored.
				m_main.ItemStatus.SetVisible( true );
				PopItemStatus(true);
			}
			DiscardState = DISCARD_STATE.NONE;
			yield break;
		}

		// 数値入力
		MenuNumSelect.NUM_SELECT_PARAM param = new MenuNumSelect.NUM_SELECT_PARAM();
		// Allows 1 up to the full stack, starting at 1. For example, a stack of 5 allows 1 to 5.
		param.m_Mode = MenuSelect.MODE.NORMAL;
		param.m_Max = (int)_info.m_inventory_data.stack_num;
		param.m_Min = 1;
		param.m_InitNum = 1;
		param.m_TitleText = GameDataManager.SearchSystemTextString( "itm_discard_title" );
		param.m_YesText = GameDataManager.SearchSystemTextString( "itm_discard_yes" );
		param.m_NoText = GameDataManager.SearchSystemTextString( "itm_discard_no" );
		param.m_ItemId = _info.item_id;

		yield return m_main.StartCoroutine( m_main.NumSelect.Show( param ) );

		bool decide = false;
		// An m_Result of 0 leads to the confirmation; any other value hides the selector and ends
		// the loop. After "no" or a failed request, ReStart reopens the selector and the loop
		// repeats. The loop ends only on a successful discard or on leaving the selector.
		do {
			if ( m_main.NumSelect.m_Result == 0 ) {
				m_main.ItemStatus.SetVisible( false );
				m_main.NumSelect.gameObject.SetActive( false );
				m_main.YesNoWindow.ResetParam();
				// The question text is set only when both inventory data and item_info are
				// non-null. Otherwise WinText is not set here.
				if ( m_CurrentItemInfo.m_inventory_data != null && m_CurrentItemInfo.m_inventory_data.item_info != null ) {
					string text = string.Format( GameDataManager.SearchSystemTextString( "itm_com_trash_ques" ), menuItemName, m_main.NumSelect.m_ResultNum );
					m_main.YesNoWindow.WinText.text = text;
				}
				yield return m_main.StartCoroutine( m_main.YesNoWindow.ShowWindow() );
				bool bDiscard = false;
				if ( m_main.YesNoWindow.Result ) {
					bDiscard = true;
					MenuNetBehaviour op = new MenuNetBehaviour( m_main.gameObject );
					op.Run( MenuGameDataUtil.DiscardItemCoroutine( m_CurrentItemInfo.m_inventory_data.handle, (uint)m_main.NumSelect.m_ResultNum ) );
					while ( op.CheckBusy() ) {
						yield return null;
					}
					if ( op.IsError() ) {
						bDiscard = false;
					}
				}
				if ( bDiscard ) {
					FadePanelOut(); // ここでの snd_close を回避しつつ更新させる。
					m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;
					m_main.OnHideItemStatus( true );
					PopItemStatus( false );
					decide = true;
				} else {
					m_main.ItemStatus.SetVisible( true );
					yield return m_main.StartCoroutine( m_main.NumSelect.ReStart() );
				}
			} else {
				// Hide is started without waiting, so the buttons are restored while the selector
				// closes.
				m_main.StartCoroutine( m_main.NumSelect.Hide() );
				PopItemStatus( true );
				decide = true;
			}
		} while ( decide == false );

		DiscardState = DISCARD_STATE.NONE;
	}

	/// <summary>
	/// Works out a flag for each party slot, up to three slots. The flags stay false when the stock
	/// is 0 or the inventory data is null. For items that affect the whole party, the per-member
	/// use buttons are hidden and the all button is enabled if any member can use the item.
	/// Otherwise each member's button follows its own flag. For example, with PartyNum 2, where
	/// member 0 can use the item and member 1 cannot, the flags are {true, false, false} and
	/// isPossibleAll is true.
	/// </summary>
	public void UpdateUseSelectButton( uint _stockNum ) {
		// ボタン
		bool[] isPossible = new bool[3];
		bool isPossibleAll = false;

		if ( _stockNum > 0 && m_CurrentItemInfo.m_inventory_data != null ) {
			int charaMax = PlayDataManager.PlayerData.PartyNum;
			// The cap of 3 matches the array size and the three buttons.
			if ( charaMax > 3 ) { charaMax = 3; }
			for ( int i = 0; i < charaMax; i++ ) {
				isPossible[i] = MenuUtil.IsPossibleUseItemToChara( m_CurrentItemInfo.m_inventory_data.handle, PlayDataManager.PlayerData.PartyStatus[i] );	// 表示するか
				// The OR keeps isPossibleAll true once any member can use the item.
				isPossibleAll = isPossibleAll | isPossible[i];		// 表示するか
			}
		}

		if ( MenuUtil.IsItemBattleEffectAll( m_CurrentItemInfo.item_id ) ) {
			for ( int i = 0; i < 3; i++ ) {
				m_main.ItemStatus.UseSelectButton(i).gameObject.SetActive( false );
				m_main.CharaButton(i).gameObject.SetActive( isPossibleAll );		// 表示するか
			}
			if ( m_main.ItemStatus.UseAllButton != null ) {
				m_main.ItemStatus.UseAllButton.gameObject.SetActive( true );
				MenuUtil.ButtonAction( m_main.ItemStatus.UseAllButton, isPossibleAll );
			}
		} else {
			for ( int i = 0; i < 3; i++ ) {
				m_main.CharaButton(i).gameObject.SetActive( isPossible[i] );		// 表示するか
				m_main.ItemStatus.UseSelectButton(i).gameObject.SetActive( true );
				MenuUtil.ButtonAction( m_main.ItemStatus.UseSelectButton(i), isPossible[i] );
			}
			if ( m_main.ItemStatus.UseAllButton != null ) {
				m_main.ItemStatus.UseAllButton.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Started by OnUseFunc after UI control was disabled. It builds the player status, waits,
	/// hooks the three select callbacks, and saves the use-select state with PushUseSelect. It then
	/// sets the buttons from the current stock and shows the party status at a fixed position.
	/// </summary>
	public IEnumerator OnBeginUseSelect() {
		m_main.CreatePlayerStatus();
		// 1frame 待たないと、更新が遅れて変な表示になることがあるので、待つ
		for ( int i = 0; i < 2; i++ ) {
			yield return null;
		}

		m_main.ItemStatus.OnUseSelect0Func = OnUseSelect0Func;
		m_main.ItemStatus.OnUseSelect1Func = OnUseSelect1Func;
		m_main.ItemStatus.OnUseSelect2Func = OnUseSelect2Func;
		m_main.ItemStatus.PushUseSelect();

		// ボタン
		uint stockNum = 0;
		// With null inventory data the stock stays 0, and every per-member button is disabled.
		if ( m_CurrentItemInfo.m_inventory_data != null ) {
			stockNum = m_CurrentItemInfo.m_inventory_data.stack_num;
		}
		UpdateUseSelectButton( stockNum );

		// キャラステータス。対象を表示しないと適用先が分かり難い。
		// ほんとは backBlackPanel の制御タイミングに合わせたいが、割愛
		m_main.SetPlayerStatusVisibility( true );
		m_main.SetPlayerStatusPosition( new Vector3( 0.0f, 276.0f, -1.0f ) );
		m_main.PlayerStatusNode.SetActive( true );

		// This pairs with the DisableUIControl call in OnUseFunc, so input resumes only after the
		// buttons and the status are set.
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Undoes OnBeginUseSelect: PopUseSelect restores the saved buttons and the party status is
	/// hidden. The party use button is then worked out again, since the stock may have changed.
	/// </summary>
	public void OnEndUseSelect() {
		// ボタン復活
		m_main.ItemStatus.PopUseSelect();
		// キャラステータス復活
		m_main.SetPlayerStatusVisibility( false );
		m_main.PlayerStatusNode.SetActive( false );
		SetPartyUseButtonEnable();

		// ユーザー操作を受付開始済み
		UseState = USE_STATE.NONE;
	}

	/// <summary>
	/// Enabled only when the stock is above 0 and the item can be used on the party. It is always
	/// off while a talk event runs.
	/// </summary>
	public void SetPartyUseButtonEnable() {
		bool partyEnable = false;
		uint stockNum = m_CurrentItemInfo.m_inventory_data.stack_num;
		if ( stockNum > 0 && MenuUtil.IsPossibleUseItemToParty( m_CurrentItemInfo.m_inventory_data.handle ) ) {
			partyEnable = true;
		}
		if ( PlayDataManager.IsRunningTalkEventFlg ) {
			partyEnable = false;
		}
		m_main.ItemStatus.SetUseButtonEnable( partyEnable );
	}

	/// <summary>
	/// Enabled only for weapons and armor with at least two in the stack, when the inventory
	/// category count is below its maximum and the over-count for the item category is 0. For
	/// example, a stack of 3 swords, with 19 of a maximum 20 and no over-count, is enabled. It is
	/// always off during a talk event.
	/// </summary>
	public void SetDivButtonEnable() {
		bool divEnable = false;
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( m_CurrentItemInfo.item_id );
		if ( base_info != null ) {
			// 2個以上ないと分ける意味なし
			uint stockNum = m_CurrentItemInfo.m_inventory_data.stack_num;
			// The inventory category is mapped from the item category before the weapon or armor
			// check.
			GDDInventoryStatus.INV_CATEGORY invCategory = GDDInventoryStatus.GetCategory( (GDSItemConfig.CATEGORY)base_info.item_ctgy );
			if ( base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON ||
				base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR ) {
				if ( stockNum >= 2 &&
					PlayDataManager.InventoryStatus.GetInvCategoryCount( invCategory ) < MenuUtil.GetPlayerInvCategoryMaxNum( invCategory ) &&
					PlayDataManager.InventoryStatus.GetOverInvCategoryCount( (GDSItemConfig.CATEGORY)base_info.item_ctgy ) == 0 ) {
					divEnable = true;
				}
			}
		}
		if ( PlayDataManager.IsRunningTalkEventFlg ) {
			divEnable = false;
		}
		m_main.ItemStatus.SetDivButtonEnable( divEnable );
	}

	/// <summary>
	/// UseState is set to LOOP before anything else, so a second press is ignored while a flow
	/// runs. ShowUseItemQuestion and OnEndUseSelect set it back to NONE.
	/// </summary>
	public void OnUseFunc() {
		// 2ループしないようガード。
		if ( UseState != USE_STATE.NONE ) return;
		UseState = USE_STATE.LOOP;

		if ( m_CurrentItemInfo.m_inventory_data == null ) {
			return;
		}

		//	効果種別が以下の場合に対象選択させる
		//	2000:対象1人のHPを増やす
		//	2100:対象全員のHPを増やす
		//	2300:対象1人のHPを消費する
		bool selectTarget = false;
		// The scan stops at the first effect that is HP_HEAL, MP_HEAL or ALL_HEAL. A null list
		// means no target selection.
		uint[] itemEffects = MenuUtil.GetItemBattleEffectList( m_CurrentItemInfo.m_inventory_data.item_id );
		if ( itemEffects != null ) {
			for ( int j = 0; j < itemEffects.Length; j++ ) {
				if (
					itemEffects[j] == DEF_BTL_STATUS_EFFECT_DEF.HP_HEAL ||
					itemEffects[j] == DEF_BTL_STATUS_EFFECT_DEF.MP_HEAL ||
					itemEffects[j] == DEF_BTL_STATUS_EFFECT_DEF.ALL_HEAL
					) {
					selectTarget = true;
					break;
				}
			}

		}
		if ( selectTarget ) {
			// Input is disabled here and turned back on at the end of OnBeginUseSelect.
			GameManager.DisableUIControl();
			m_main.StartCoroutine( OnBeginUseSelect() );
		} else {
			// オリジナル装備解析は確認画面を出さず直接使用する
			GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( m_CurrentItemInfo.item_id );
			// Other consumables (equipment analysis) are used at once, with no prompt.
			if ( base_info != null && base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.CONSUME && base_info.item_type == (uint)GDSItemConfig.TYPE.CONSUME_OTHER ) {
				m_main.StartCoroutine( DirectUseItem() );
			} else {
				m_main.StartCoroutine( ShowUseItemQuestion() );
			}
		}

	}

	/// <summary>
	/// DivState is set before the coroutine starts, so OnDivFunc turns away repeats at once.
	/// </summary>
	public void RunDiv() {
		DivState = DIV_STATE.TOP;
		PushItemStatus();
		m_main.StartCoroutine( PlayDiv( m_CurrentItemInfo ) );
	}

	/// <summary>
	/// Disables the detail cancel button, saves the button state, and hides the top and collision
	/// nodes. The flows here call PopItemStatus once on each way out to restore the saved state.
	/// </summary>
	public void PushItemStatus() {
		m_main.SetDetailCancelButtonEnable( false, false );
		m_main.ItemStatus.PushButtonState();
		m_main.ItemStatus.TopNode.SetActive( false );
		m_main.ItemStatus.HideCollisionNode.SetActive( false );
	}

	/// <summary>
	/// _cancelButtonActive is passed as true after a cancel or a failure, and as false after a
	/// completed action, when the panel is closing.
	/// </summary>
	public void PopItemStatus(bool _cancelButtonActive = true, bool _quick = true) {
		m_main.SetDetailCancelButtonEnable(_cancelButtonActive, _quick);
		m_main.ItemStatus.PopButtonState();
	}

	/// <summary>
	/// Allows 1 up to one less than the stack, so at least one item stays behind; for example, a
	/// stack of 5 allows 1 to 4. On success, the selector's Hide is not awaited, while the status
	/// panel's Hide is awaited before closing.
	/// </summary>
	public IEnumerator PlayDiv( MENU_ITEM_INFO _info ) {
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( _info.item_id );
		if ( base_info == null ) {
			PopItemStatus(true);
			DivState = DIV_STATE.NONE;
			yield break;
		}

		if ( m_main.NumSelect == null ) {
			PopItemStatus(true);
			DivState = DIV_STATE.NONE;
			yield break;
		}

		// A stack below 2 cannot be divided, and the flow exits with the buttons restored.
		if ( _info.m_inventory_data.stack_num < 2 ) {
			PopItemStatus(true);
			DivState = DIV_STATE.NONE;
			yield break;	// 1個なら分けられない
		}

		// スタック分割数入力
		MenuNumSelect.NUM_SELECT_PARAM param = new MenuNumSelect.NUM_SELECT_PARAM();
		param.m_Mode = MenuSelect.MODE.NORMAL;
		param.m_Max = (int)_info.m_inventory_data.stack_num - 1;
		param.m_Min = 1;
		param.m_InitNum = 1;
		param.m_TitleText = GameDataManager.SearchSystemTextString( "itm_div_title" );
		param.m_YesText = GameDataManager.SearchSystemTextString( "itm_div_yes" );
		param.m_NoText = GameDataManager.SearchSystemTextString( "itm_div_no" );
		param.m_ItemId = _info.item_id;

		yield return m_main.StartCoroutine( m_main.NumSelect.Show( param ) );

		bool bDivide = false;
		if ( m_main.NumSelect.m_Result == 0 ) {
			bDivide = true;
			MenuNetBehaviour op = new MenuNetBehaviour( m_main.gameObject );
			op.Run( MenuGameDataUtil.DivideItemCoroutine( m_CurrentItemInfo.m_inventory_data.handle, (uint)m_main.NumSelect.m_ResultNum ) );
			while ( op.CheckBusy() ) {
				yield return null;
			}
			if ( op.IsError() ) {
				bDivide = false;
			}
		}

		if ( bDivide ) {
			m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;
			m_main.StartCoroutine( m_main.NumSelect.Hide() );
			yield return m_main.StartCoroutine( m_main.ItemStatus.Hide() );
			m_main.OnHideItemStatus( true );
			FadePanelOut();	// ここでの snd_close を回避しつつ更新させる。
			PopItemStatus(false);
		} else {
			yield return m_main.StartCoroutine( m_main.NumSelect.Hide() );
			PopItemStatus(true);
		}

		// 分割終了
		DivState = DIV_STATE.NONE;
	}

	/// <summary>
	/// Ignores the press when item status events are being rejected or a divide is already running.
	/// Otherwise it plays the OK sound and starts RunDiv.
	/// </summary>
	public void OnDivFunc() {
		if ( IsRejectItemStatusEvent() ) {
			return;
		}
		if ( DivState != DIV_STATE.NONE ) {
			return;
		}
			
		SoundUtil.PlaySE( "se_sys_ok" );
		RunDiv();
	}

	/// <summary>
	/// Only IsRejectItemStatusEvent is checked here. DiscardState is set to TOP and then cleared by
	/// PlayDiscard on every way out.
	/// </summary>
	public void OnDiscardFunc() {
		if ( IsRejectItemStatusEvent() ) {
			return;
		}

		PushItemStatus();
		SoundUtil.PlaySE( "se_sys_ok" );
		DiscardState = DISCARD_STATE.TOP;
		m_main.StartCoroutine( PlayDiscard( m_CurrentItemInfo ) );
	}

	/// <summary>
	/// PutState is set before the coroutine starts, which lets OnPutFunc ignore repeats.
	/// </summary>
	public void RunPut() {
		PutState = PUT_STATE.TOP;
		PushItemStatus();
		m_main.StartCoroutine( PlayPut( m_CurrentItemInfo ) );
	}

	/// <summary>
	/// Returns true after opening a message for the first error found, in this order: a full bank
	/// category with nothing addable, nothing addable, the item equipped by this member or by
	/// another, and an item that cannot be deposited. It returns false when nothing matches, and
	/// also when the base info or the inventory data is missing. Each message shows the item name
	/// and the stack count of m_CurrentItemInfo.
	/// </summary>
	public bool CheckPutError( MENU_ITEM_INFO _info ) {
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( _info.item_id );
		if ( base_info == null || _info.m_inventory_data == null ) {
			return false;
		}

		// エラー表示専用ボタン
		// カテゴリ別格納最大数と格納最大数の値
		uint addableNum = MenuUtil.GetPlayerBankAddableItemNum( _info.item_id );
		// The bank category mapping is used here, unlike the inventory mapping in CheckTakeError.
		GDDInventoryStatus.INV_CATEGORY invCategory = GDDInventoryStatus.GetBankCategory( (GDSItemConfig.CATEGORY)base_info.item_ctgy );
		// カテゴリ別格納最大数と格納最大数の値
		if ( PlayDataManager.InventoryStatus.GetInvCategoryCount( invCategory ) >= MenuUtil.GetPlayerInvCategoryMaxNum( invCategory ) && addableNum == 0 ) {
			ResetTouchWaitWindow();
			string text = string.Format( GameDataManager.SearchSystemTextString( "bank_win_bank_full" ), MenuUtil.GetWindowMenuItemName(_info.m_inventory_data.handle, false), m_CurrentItemInfo.m_inventory_data.stack_num );
			((UILabel)(m_main.TouchWaitWindow.WinText)).text = text;
			m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			return true;
		}
		// 最大預かり可能数
		if ( addableNum == 0 ) {
			ResetTouchWaitWindow();
			string text = string.Format( GameDataManager.SearchSystemTextString( "bank_win_bank_item_limit" ), MenuUtil.GetWindowMenuItemName( _info.m_inventory_data.handle, false ), m_CurrentItemInfo.m_inventory_data.stack_num );
			((UILabel)(m_main.TouchWaitWindow.WinText)).text = text;
			m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			return true;
		}
		// 装備もしくは他メンバーが装備している
		if ( _info.m_inventory_data.is_equip || _info.m_inventory_data.is_equip_other ) {
			ResetTouchWaitWindow();
			// The "other" text key is used only when the item is not equipped by this member.
			string text = string.Format( GameDataManager.SearchSystemTextString( _info.m_inventory_data.is_equip ? "bank_win_bank_equiped" : "bank_win_bank_equiped_other" ), MenuUtil.GetWindowMenuItemName( _info.m_inventory_data.handle, false ), m_CurrentItemInfo.m_inventory_data.stack_num );
			((UILabel)(m_main.TouchWaitWindow.WinText)).text = text;
			m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			return true;
		}
		if ( MenuUtil.IsPossiblePutItem( base_info ) == false ) {
			ResetTouchWaitWindow();
			string text = string.Format( GameDataManager.SearchSystemTextString( "bank_win_bank_disable_put" ), MenuUtil.GetWindowMenuItemName( _info.m_inventory_data.handle, false ), m_CurrentItemInfo.m_inventory_data.stack_num );
			((UILabel)(m_main.TouchWaitWindow.WinText)).text = text;
			m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			return true;
		}
		return false;
	}

	/// <summary>
	/// The deposit limit is the smaller of the stack and the bank's addable count; for example, a
	/// stack of 10 with 3 addable gives a maximum of 3. When that limit is 1, the selector is
	/// skipped and one item is deposited directly.
	/// </summary>
	public IEnumerator PlayPut( MENU_ITEM_INFO _info ) {
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( _info.item_id );
		if ( base_info == null || _info.m_inventory_data == null ) {
			PopItemStatus(true);
			PutState = PUT_STATE.NONE;
			yield break;
		}

		if ( m_main.NumSelect == null ) {
			PopItemStatus(true);
			PutState = PUT_STATE.NONE;
			yield break;
		}

		if ( _info.m_inventory_data.stack_num < 1 ) {
			PopItemStatus(true);
			PutState = PUT_STATE.NONE;
			yield break;	// 1個以上ないと預けられない
		}

		// スタック預け数入力
		uint maxNum = MenuUtil.GetPlayerBankAddableItemNum( _info.item_id );
		int num = (int)(_info.m_inventory_data.stack_num);
		// The int is compared with the uint as long values, so the comparison is exact.
		if ( num > maxNum ) {
			num = (int)maxNum;
		}
		MenuNumSelect.NUM_SELECT_PARAM param = new MenuNumSelect.NUM_SELECT_PARAM();
		param.m_Mode = MenuSelect.MODE.NORMAL;
		param.m_Max = num;
		param.m_Min = 1;
		param.m_InitNum = 1;
		param.m_TitleText = GameDataManager.SearchSystemTextString( "itm_put_title" );
		param.m_YesText = GameDataManager.SearchSystemTextString( "itm_put_yes" );
		param.m_NoText = GameDataManager.SearchSystemTextString( "itm_put_no" );
		param.m_ItemId = _info.item_id;

		bool use_num_select = (num == 1) ? false : true;
		if ( use_num_select ) {
			yield return m_main.StartCoroutine( m_main.NumSelect.Show( param ) );
		}

		if ( use_num_select == false || m_main.NumSelect.m_Result == 0 ) {
			string menuItemName = MenuUtil.GetWindowMenuItemName( m_CurrentItemInfo.m_inventory_data.handle, false );

			// Uses the selector's count when the selector was shown, and the limit of 1 when it
			// was not.
			uint itemNum = (uint)(use_num_select ? m_main.NumSelect.m_ResultNum : num);
			MenuNetBehaviour op = new MenuNetBehaviour( m_main.gameObject );
			op.Run( MenuGameDataUtil.PutBankCoroutine( m_CurrentItemInfo.m_inventory_data.handle, itemNum ) );
			while ( op.CheckBusy() ) {
				yield return null;
			}
			bool bPut = true;
			if ( op.IsError() ) {
				bPut = false;
			}

			// Set after any sent request, even a failed one. The status panel is also hidden in
			// both cases, but the deposit message appears only on success.
			m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;
			if ( use_num_select ) {
				m_main.StartCoroutine( m_main.NumSelect.Hide() );
			}
			yield return m_main.StartCoroutine( m_main.ItemStatus.Hide() );

			if ( bPut ) {
				ResetTouchWaitWindow();
				((UILabel)(m_main.TouchWaitWindow.WinText)).text = string.Format( GameDataManager.SearchSystemTextString( "bank_win_put" ), menuItemName, itemNum );
				yield return m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			}
			m_main.OnHideItemStatus( true );
			FadePanelOut();	// ここでの snd_close を回避しつつ更新させる。
			PopItemStatus(false);
		} else {
			if ( use_num_select ) {
				yield return m_main.StartCoroutine( m_main.NumSelect.Hide() );
			}
			PopItemStatus(true);
		}

		// 預け終了
		PutState = PUT_STATE.NONE;
	}

	/// <summary>
	/// Only one deposit flow can run, because PutState is checked before RunPut.
	/// </summary>
	public void OnPutFunc() {
		if ( PutState != PUT_STATE.NONE ) {
			return;
		}

		RunPut();
	}

	/// <summary>
	/// Like CheckPutError, but it uses the bag's addable count and the inventory category mapping,
	/// and makes only the two capacity checks. It returns true after opening a message window.
	/// </summary>
	public bool CheckTakeError( MENU_ITEM_INFO _info ) {
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll( _info.item_id );
		if ( base_info == null || _info.m_inventory_data == null ) {
			return false;
		}

		// エラー表示専用ボタン
		uint addableNum = MenuUtil.GetPlayerAddableItemNum( _info.item_id );
		GDDInventoryStatus.INV_CATEGORY invCategory = GDDInventoryStatus.GetCategory( (GDSItemConfig.CATEGORY)base_info.item_ctgy );
		// カテゴリ別保持最大数
		if ( PlayDataManager.InventoryStatus.GetInvCategoryCount( invCategory ) >= MenuUtil.GetPlayerInvCategoryMaxNum( invCategory ) && addableNum == 0 ) {
			ResetTouchWaitWindow();
			((UILabel)(m_main.TouchWaitWindow.WinText)).text = string.Format( GameDataManager.SearchSystemTextString( "bank_win_bag_full" ), MenuUtil.GetWindowMenuItemName( m_CurrentItemInfo.m_inventory_data.handle, false ), m_CurrentItemInfo.m_inventory_data.stack_num );
			m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			return true;
		}
		// 保持可能数
		if ( addableNum == 0 ) {
			ResetTouchWaitWindow();
			((UILabel)(m_main.TouchWaitWindow.WinText)).text = string.Format( GameDataManager.SearchSystemTextString( "bank_win_bag_item_limit" ), MenuUtil.GetWindowMenuItemName( m_CurrentItemInfo.m_inventory_data.handle, false ), m_CurrentItemInfo.m_inventory_data.stack_num );
			m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns false only for NONE. An error without a text key still opens the window, keeping
	/// whatever text it already had.
	/// </summary>
	public bool CheckRecipeError( MENU_ITEM_INFO _info ) {
		// Each known error maps to a system text key. The default case leaves text empty, so the
		// label keeps its current text.
		DefMenuItemScript.RECIPE_ERROR recipeError = GetRecipeError( _info );
		if ( recipeError == DefMenuItemScript.RECIPE_ERROR.NONE ) {
			return false;
		}
		ResetTouchWaitWindow();
		string text = string.Empty;
		switch ( recipeError ) {
		case DefMenuItemScript.RECIPE_ERROR.EQUIP:
			text = "itm_recipe_error_equip";
			break;
		case DefMenuItemScript.RECIPE_ERROR.DISABLE_MATERIAL:
			text = "itm_recipe_error_disable_material";
			break;
		case DefMenuItemScript.RECIPE_ERROR.SAME_BASE:
			text = "itm_recipe_error_same_base";
			break;
		case DefMenuItemScript.RECIPE_ERROR.WRONG_COMPOSITE_ITEM:
			text = "itm_recipe_error_wrong_composite_item";
			break;
		case DefMenuItemScript.RECIPE_ERROR.COMPOSITE_ITEM:
			text = "itm_recipe_error_compsite_item";
			break;
		case DefMenuItemScript.RECIPE_ERROR.WRONG_CATEGORY:
			text = "itm_recipe_error_wrong_category";
			break;
		case DefMenuItemScript.RECIPE_ERROR.DISABLE_COMBINE:
			text = "itm_recipe_error_disable_combine";
			break;
		case DefMenuItemScript.RECIPE_ERROR.DISABLE_PRESENT:
			text = "itm_recipe_error_disable_present";
			break;
		case DefMenuItemScript.RECIPE_ERROR.OTHER_JOB_EQUIP:
			text = "itm_recipe_error_other_job";
			break;
		default:
			break;
		}
		if ( text != string.Empty ) {
			((UILabel)(m_main.TouchWaitWindow.WinText)).text = GameDataManager.SearchSystemTextString( text );
		}
		m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
		return true;
	}

	/// <summary>
	/// TakeState is set before PushItemStatus and before the PlayTake coroutine starts on m_main.
	/// </summary>
	public void RunTake() {
		TakeState = TAKE_STATE.TOP;
		PushItemStatus();
		m_main.StartCoroutine( PlayTake( m_CurrentItemInfo ) );
	}
}
