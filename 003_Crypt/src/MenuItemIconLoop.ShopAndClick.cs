/*
 * Runs the item menu's shop buy and sell flows and its reactions to taps on the item conveyor.
 * EventOnClickItem records the tapped entry, points the ItemStatus panel's callbacks at this
 * class's handlers, and then acts on MenuMode: it either starts the PlayShopBuy or PlayShopSell
 * coroutine, or sets up the status panel for the normal, tidy, trash, bank, recipe or present
 * modes. The buy and sell coroutines first clamp a quantity range and show a selection window.
 * They then send the trade through MenuNetBehaviour, poll it each frame until it is no longer
 * busy, and play result windows and a bag animation before fading the panel out. Recipe search
 * hides this menu's root object and hands control to a MenuMake object, and EndRecipeSearch brings
 * the menu back.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class MenuItemIconLoop : MenuItemTabLoop
{
	/// <summary>
	/// Started by EventOnClickItem after it has disabled UI control and faded the panel in. Every
	/// exit path, early or late, ends with FadePanelOut. A detected buy error does not stop the
	/// flow: the selection window still opens, but with a fixed quantity of 1 and the yes button
	/// dimmed, and the reason is shown only after the player confirms.
	/// </summary>
	public IEnumerator PlayShopBuy(MenuItemIconLoop.MENU_ITEM_INFO _info, ShopSaleIcon _shopSaleIcon)
	{
		SoundUtil.PlaySE("se_sys_ok", 1f, 0f, 0f);
		// Two frames pass before UI control is turned back on. It was turned off by
		// EventOnClickItem.
		yield return null;
		yield return null;
		GameManager.EnableUIControl();
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_info.item_id);
		// A missing item config, a missing NumSelect window, or an exchange shop with no Select
		// window ends the flow with only a fade-out.
		if (base_info == null)
		{
			this.FadePanelOut();
			yield break;
		}
		if (this.m_main.NumSelect == null)
		{
			this.FadePanelOut();
			yield break;
		}
		if (this.m_main.IsExchangeShop() && this.m_main.Select == null)
		{
			this.FadePanelOut();
			yield break;
		}
		MenuNumSelect.NUM_SELECT_PARAM param = new MenuNumSelect.NUM_SELECT_PARAM();
		// The upper bound starts at the item's stack group and is then lowered to what the player
		// can afford. For example, with money 1000 and price 300, price_max is 3, so a stack group
		// of 99 becomes 3.
		int saleable_max = (int)base_info.stack_group;
		int currencyMoney = this.GetCurrencyMoney();
		// A price of zero skips the division, so a free item is limited only by stack group, bag
		// space and the 99 cap.
		if (_info.m_shop_item_info.m_price > 0u)
		{
			int price_max = (int)(currencyMoney / (long)_info.m_shop_item_info.m_price);
			if (saleable_max > price_max)
			{
				saleable_max = price_max;
			}
		}
		uint addable_num = MenuUtil.GetPlayerAddableItemNum(base_info.item_id);
		GDDInventoryStatus.INV_CATEGORY inv_ctgy = GDDInventoryStatus.GetCategory((GDSItemConfig.CATEGORY)base_info.item_ctgy);
		// The errors are checked in a fixed order and only the first match is kept: sold out, then
		// bag full (the category is at its maximum count and the item count cannot be added), then
		// item limit, then no money (nothing affordable).
		DefMenuItemScript.BUY_ERROR buy_error = DefMenuItemScript.BUY_ERROR.NONE;
		if (_info.m_shop_item_info.m_soldout)
		{
			buy_error = DefMenuItemScript.BUY_ERROR.SOLDOUT;
		}
		else if (PlayDataManager.InventoryStatus.GetInvCategoryCount(inv_ctgy) >= MenuUtil.GetPlayerInvCategoryMaxNum(inv_ctgy) && addable_num < _info.item_num)
		{
			buy_error = DefMenuItemScript.BUY_ERROR.BAG_FULL;
		}
		else if (addable_num < _info.item_num)
		{
			buy_error = DefMenuItemScript.BUY_ERROR.ITEM_LIMIT;
		}
		else if (saleable_max == 0)
		{
			buy_error = DefMenuItemScript.BUY_ERROR.NO_MONEY;
		}
		// In an exchange shop, sold out is reported at once and no selection window opens. A
		// normal shop instead reaches the dimmed one-item dialog below.
		if (this.m_main.IsExchangeShop() && buy_error == DefMenuItemScript.BUY_ERROR.SOLDOUT)
		{
			this.ResetTouchWaitWindow();
			this.m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString((!this.m_main.IsPieceShop()) ? "exchange_shop_win_no_more" : "memory_dome_win_no_more");
			this.m_main.TouchWaitWindow.Win.transform.localPosition = DefMenuItemScript.SHOP_TOUCH_WAIT_CENTER_POSITION;
			yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
			this.FadePanelOut();
			yield break;
		}
		// Converts the item count the player can still hold into whole purchases. With addable 10
		// and a pack size of 3, the result is 3 purchases (9 items). A pack size of 0 uses
		// addable_num directly, which avoids dividing by zero.
		long addable_buy_num = (_info.item_num > 0) ? ((long)addable_num / (long)_info.item_num) : (long)addable_num;
		if (saleable_max > addable_buy_num)
		{
			saleable_max = (int)addable_buy_num;
		}
		if (saleable_max > 99)
		{
			saleable_max = 99;
		}
		// NumSelect is shared between uses, so any dimmed yes state left from an earlier call is
		// cleared before param decides it again.
		if (this.m_main.NumSelect.m_YesButton != null)
		{
			MenuUtil.SetLightDown(this.m_main.NumSelect.m_YesButton.gameObject, false);
		}
		// Forcing the range to 1..1 and dimming yes lets the window still open, so the error
		// message can be shown after a confirmation in the branch below.
		if (buy_error != DefMenuItemScript.BUY_ERROR.NONE)
		{
			saleable_max = 1;
			param.m_YesLightDown = true;
		}
		param.m_Mode = MenuSelect.MODE.SHOP_BUY;
		param.m_Max = saleable_max;
		param.m_Min = 1;
		param.m_InitNum = 1;
		if (this.m_main.IsExchangeShop())
		{
			param.m_TitleText = string.Format(GameDataManager.SearchSystemTextString("exchange_shop_num_select_title"), MenuUtil.GetMenuItemName(ShopUtil.GetExhangeItem(), 0, false));
			param.m_YesText = GameDataManager.SearchSystemTextString("memory_dome_give_yes");
			param.m_NoText = GameDataManager.SearchSystemTextString("memory_dome_give_no");
		}
		else
		{
			param.m_TitleText = GameDataManager.SearchSystemTextString("shop_num_select_title_buy");
			param.m_YesText = GameDataManager.SearchSystemTextString("shop_num_select_buy");
			param.m_NoText = GameDataManager.SearchSystemTextString("shop_num_select_cancel");
		}
		param.m_ItemId = _info.item_id;
		param.m_ItemNum = _info.item_num;
		param.m_Price = (int)_info.m_shop_item_info.m_price;
		param.m_Money = this.GetCurrencyMoneyNum();
		// The status panel shows the item with the player's current stock. Alpha is set to 0
		// before it is shown and positioned.
		MainMenuItemStatus.ItemParam item_param = new MainMenuItemStatus.ItemParam();
		item_param.m_item_info = base_info;
		int stockNum = 0;
		if (base_info != null)
		{
			stockNum = (int)PlayDataManager.InventoryStatus.GetItemNum(base_info.item_id);
		}
		item_param.m_stock_num = stockNum;
		item_param.SetupGDSEquipItemInfo(base_info, true);
		item_param.m_not_merge = true;
		this.m_main.ItemStatus.SetupShop(item_param);
		this.m_main.ItemStatus.Alpha = 0f;
		this.m_main.OnShowItemStatus();
		this.SetShopItemStatusPosition(base_info);
		this.m_main.RunItemStatusShow();
		bool bBuy = false;
		int buyNum = 0;
		// An exchange shop asks a yes/no question through Select and always buys one unit. Other
		// shops use the count chosen in NumSelect. A result of 0 means yes. Hide is started
		// without waiting for it to finish.
		if (this.m_main.IsExchangeShop())
		{
			yield return this.m_main.StartCoroutine(this.m_main.Select.Show(param));
			this.m_main.StartCoroutine(this.m_main.Select.Hide());
			bBuy = (this.m_main.Select.m_Result == 0);
			buyNum = 1;
		}
		else
		{
			yield return this.m_main.StartCoroutine(this.m_main.NumSelect.Show(param));
			this.m_main.StartCoroutine(this.m_main.NumSelect.Hide());
			bBuy = (this.m_main.NumSelect.m_Result == 0);
			buyNum = this.m_main.NumSelect.m_ResultNum;
		}
		// The player confirmed although an error was found. The status panel is hidden, and a
		// message matching the error is shown, with wording that depends on the shop type.
		if (bBuy && buy_error != DefMenuItemScript.BUY_ERROR.NONE)
		{
			yield return this.m_main.StartCoroutine(this.m_main.ItemStatus.Hide(null));
			if (buy_error == DefMenuItemScript.BUY_ERROR.SOLDOUT)
			{
				this.ResetTouchWaitWindow();
				this.m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString((!this.m_main.IsPieceShop()) ? "exchange_shop_win_no_more" : "memory_dome_win_no_more");
				this.m_main.TouchWaitWindow.Win.transform.localPosition = DefMenuItemScript.SHOP_TOUCH_WAIT_CENTER_POSITION;
				yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
			}
			else if (buy_error == DefMenuItemScript.BUY_ERROR.BAG_FULL)
			{
				this.ResetTouchWaitWindow();
				this.m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString((!this.m_main.IsExchangeShop()) ? "shop_win_over" : "exchange_shop_win_over");
				this.m_main.TouchWaitWindow.Win.transform.localPosition = DefMenuItemScript.SHOP_TOUCH_WAIT_CENTER_POSITION;
				yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
			}
			else if (buy_error == DefMenuItemScript.BUY_ERROR.ITEM_LIMIT)
			{
				this.ResetTouchWaitWindow();
				this.m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString("shop_win_item_limit");
				this.m_main.TouchWaitWindow.Win.transform.localPosition = DefMenuItemScript.SHOP_TOUCH_WAIT_CENTER_POSITION;
				yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
			}
			else if (buy_error == DefMenuItemScript.BUY_ERROR.NO_MONEY)
			{
				this.ResetTouchWaitWindow();
				if (this.m_main.IsExchangeShop())
				{
					this.m_main.TouchWaitWindow.WinText.text = string.Format(GameDataManager.SearchSystemTextString("exchange_shop_win_no_money"), MenuUtil.GetMenuItemName(ShopUtil.GetExhangeItem(), 0, false));
				}
				else
				{
					this.m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString("shop_win_no_money");
				}
				this.m_main.TouchWaitWindow.Win.transform.localPosition = DefMenuItemScript.SHOP_TOUCH_WAIT_CENTER_POSITION;
				yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
			}
			this.m_main.OnHideItemStatus(true);
			this.FadePanelOut();
		}
		else
		{
			if (bBuy)
			{
				// Only weapons and armor that have an equip condition are checked. The player may
				// still buy an item they cannot wear, after a yes/no warning.
				GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip(base_info.item_id, GameDataCommon.JOB.NONE);
				if (equip_info != null)
				{
					if (equip_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON || equip_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR)
					{
						if (equip_info.equip_cond != null)
						{
							CharaMakeData make_data = PlayDataManager.PlayerData.PlayerStatus.CharaMake;
							bool enableJob = false;
							// Tests job ids 1 through 4, each at the player's level for that job,
							// to find whether any of them could equip the item with the player's
							// gender.
							for (int i = 1; i < 5; i++)
							{
								GameDataCommon.JOB job_id = (GameDataCommon.JOB)i;
								if (equip_info.equip_cond.IsEnableEquip(make_data.GetGender(), job_id, PlayDataManager.PlayerData.PlayerStatus.GetJobLv(job_id)))
								{
									enableJob = true;
									break;
								}
							}
							GameDataCommon.JOB curJobID = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
							byte curJobLv = PlayDataManager.PlayerData.PlayerStatus.CurJobLv;
							byte condJobLv = equip_info.equip_cond.GetJobLv(curJobID);
							string cond_error_id_str = string.Empty;
							// If the gender is allowed and the current job has a nonzero level
							// requirement, a warning appears only when that requirement is higher
							// than the current level. For example, a requirement of 20 at level 15
							// gives the level message, and at level 25 gives none. Otherwise the
							// job message is used if some job qualifies, and the other message if
							// none does.
							if (equip_info.equip_cond.IsEnableEquipGender(make_data.GetGender()) && condJobLv != 0)
							{
								if (condJobLv > curJobLv)
								{
									cond_error_id_str = "shop_win_equip_cond_level";
								}
							}
							else if (enableJob)
							{
								cond_error_id_str = "shop_win_equip_cond_job";
							}
							else
							{
								cond_error_id_str = "shop_win_equip_cond_other";
							}
							if (cond_error_id_str != string.Empty)
							{
								// BackCollision is turned off while the yes/no window is open and
								// back on once it closes. Answering no cancels the purchase.
								this.m_main.YesNoWindow.ResetParam();
								this.m_main.YesNoWindow.BackCollision.enabled = false;
								this.m_main.YesNoWindow.WinText.text = GameDataManager.SearchSystemTextString(cond_error_id_str);
								this.m_main.YesNoWindow.Window.transform.localPosition = DefMenuItemScript.EQUIP_COND_YES_NO_POSITION;
								yield return this.m_main.StartCoroutine(this.m_main.YesNoWindow.ShowWindow());
								this.m_main.YesNoWindow.BackCollision.enabled = true;
								if (!this.m_main.YesNoWindow.Result)
								{
									bBuy = false;
								}
							}
						}
					}
				}
			}
			if (bBuy)
			{
				MenuNetBehaviour op = new MenuNetBehaviour(this.m_main.gameObject);
				// The total price is unit price times count, computed as long and then cast to
				// uint. It is sent together with the lineup's currency and the entry's exchange
				// id. The loop yields one frame per poll until the request is no longer busy.
				op.Run(MenuGameDataUtil.ShopBuyCoroutine(base_info.item_id, (uint)buyNum, (uint)((long)_info.m_shop_item_info.m_price * (long)buyNum), this.m_main.m_ShopLineup.Currency, _info.m_shop_item_info.item_exchange_id));
				while (op.CheckBusy())
				{
					yield return null;
				}
				// A failed request clears bBuy, so the flow goes to the plain hide path with no
				// result window or animation.
				if (op.IsError())
				{
					bBuy = false;
				}
				else
				{
					// If the purchased item is a mount and no mount is set yet (MountItem is 0),
					// it becomes the mount before the result window appears.
					if (MenuUtil.IsItemTypeMount(base_info) && PlayDataManager.PlayerData.MountItem == 0u)
					{
						yield return this.m_main.StartCoroutine(MenuGameDataUtil.SetMountItemCoroutine(base_info.item_id, null));
					}
					SoundUtil.PlaySE("se_shop_trade", 1f, 0f, 0f);
					this.m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;
					MenuMainStatus.UpdateMainStatusMenu(false);
					this.m_main.TouchWaitWindow.ResetParam();
					this.m_main.TouchWaitWindow.IsAutoResize = true;
					// The result text gets the total item count, not the number of purchases. For
					// example, 3 purchases of a 5-item pack pass 15.
					this.m_main.TouchWaitWindow.WinText.text = this.GetBuyResultText(base_info, buyNum * (int)_info.item_num);
					this.m_main.TouchWaitWindow.Win.transform.localPosition = new Vector3(320f, -785f, 0f);
					yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
				}
			}
			if (bBuy)
			{
				yield return this.m_main.StartCoroutine(this.m_main.ItemStatus.Hide(null));
				// On success the tapped icon's sprite is cloned into FrontPanel and the PrizeInBag
				// storing animation is played on it. The clone is destroyed once the animation
				// finishes.
				GameObject prizeInBagPrefab = MenuResourceManager.CreateGameObject("PrizeInBag");
				PrizeInBag prizeInBag = prizeInBagPrefab.GetComponent<PrizeInBag>();
				Camera prizeInBagCamera = prizeInBag.GetComponentInChildren<Camera>();
				if (prizeInBagCamera != null)
				{
					prizeInBagCamera.depth = 43f;
				}
				if (_shopSaleIcon.IconSprite != null && prizeInBag != null)
				{
					UISprite cloneIcon = UnityEngine.Object.Instantiate(_shopSaleIcon.IconSprite) as UISprite;
					cloneIcon.transform.parent = this.m_main.FrontPanel.transform;
					cloneIcon.transform.localScale = _shopSaleIcon.IconSprite.transform.localScale;
					// The clone is placed at the sum of three local positions: the conveyor's, the
					// sale icon's parent's and the icon's parent's.
					cloneIcon.transform.localPosition = this.m_main.DragConveyor.transform.localPosition + _shopSaleIcon.transform.parent.localPosition + _shopSaleIcon.Icon.transform.parent.localPosition;
					cloneIcon.name = "cloneIcon";
					yield return this.m_main.StartCoroutine(prizeInBag.PlayStoringItemSprite(this.m_main.gameObject.transform.parent.parent, cloneIcon, false));
					UnityEngine.Object.Destroy(cloneIcon);
				}
				// A piece shop also plays the present sequence after the bag animation.
				if (this.m_main.IsPieceShop())
				{
					yield return this.m_main.StartCoroutine(this.PlayItemPresent(false));
				}
				this.m_main.OnHideItemStatus(true);
			}
			else
			{
				yield return this.m_main.StartCoroutine(this.m_main.ItemStatus.Hide(null));
				this.m_main.OnHideItemStatus(true);
			}
			// UI control stays off until FadePanel alpha reaches exactly 0, and is then turned
			// back on.
			GameManager.DisableUIControl();
			this.FadePanelOut();
			while (this.m_main.FadePanel.alpha != 0f)
			{
				yield return null;
			}
			GameManager.EnableUIControl();
			yield break;
		}
		yield break;
	}

	/// <summary>
	/// Fills the sell result template with the number sold and the total money received.
	/// </summary>
	public static string GetSellResultText(int _num, int _price)
	{
		string templateMessage = GameDataManager.SearchSystemTextString("shop_win_sell_result");
		return string.Format(templateMessage, _num, _price);
	}

	/// <summary>
	/// Refuses items flagged DISABLE_SELL and items equipped by the player or by another. Otherwise
	/// it offers up to the stack count (capped at 99), sends the sale, and then rebuilds the list
	/// whether or not the sale succeeded.
	/// </summary>
	public IEnumerator PlayShopSell(MenuItemIconLoop.MENU_ITEM_INFO _info)
	{
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_info.item_id);
		if (base_info == null)
		{
			yield break;
		}
		if (this.m_main.NumSelect == null)
		{
			yield break;
		}
		MenuNumSelect.NUM_SELECT_PARAM param = new MenuNumSelect.NUM_SELECT_PARAM();
		int num = (int)base_info.stack_group;
		num = (int)_info.m_inventory_data.stack_num;
		if (base_info.IsAttr(GDSItemConfig.ATTR_BIT.DISABLE_SELL))
		{
			this.ResetTouchWaitWindow();
			this.m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString("shop_win_disable_sell");
			this.m_main.TouchWaitWindow.Win.transform.localPosition = DefMenuItemScript.SHOP_TOUCH_WAIT_CENTER_POSITION;
			yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
		}
		else if (_info.m_inventory_data.is_equip || _info.m_inventory_data.is_equip_other)
		{
			this.ResetTouchWaitWindow();
			this.m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString((!_info.m_inventory_data.is_equip) ? "shop_win_equip_other_sell" : "shop_win_equip_sell");
			this.m_main.TouchWaitWindow.Win.transform.localPosition = DefMenuItemScript.SHOP_TOUCH_WAIT_CENTER_POSITION;
			yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
		}
		else
		{
			if (num > 99)
			{
				num = 99;
			}
			param.m_Mode = MenuSelect.MODE.SHOP_SELL;
			param.m_Max = num;
			param.m_Min = 1;
			param.m_InitNum = 1;
			param.m_TitleText = GameDataManager.SearchSystemTextString("shop_num_select_title_sell");
			param.m_YesText = GameDataManager.SearchSystemTextString("shop_num_select_sell");
			param.m_NoText = GameDataManager.SearchSystemTextString("shop_num_select_cancel");
			param.m_ItemId = _info.item_id;
			// The base sell price is scaled by item level: 1 gives ×1.5, 2 gives ×2, 3 gives ×2.5,
			// and other levels leave it unchanged. Made items are then multiplied by 10. Each step
			// truncates to int. For example, 15 at level 1 gives 22, and 220 if made.
			int price_sell = (int)base_info.price_sell;
			switch (_info.m_inventory_data.item_lv)
			{
			case 1:
				price_sell = (int)((float)price_sell * 1.5f);
				break;
			case 2:
				price_sell = (int)((float)price_sell * 2f);
				break;
			case 3:
				price_sell = (int)((float)price_sell * 2.5f);
				break;
			}
			if (_info.m_inventory_data.is_make)
			{
				price_sell = (int)((float)price_sell * 10f);
			}
			param.m_Price = price_sell;
			param.m_Money = PlayDataManager.PlayerData.MoneyNum;
			MainMenuItemStatus.ItemParam item_param = new MainMenuItemStatus.ItemParam();
			item_param.m_not_merge = true;
			item_param.m_item_info = base_info;
			item_param.SetupInventoryInfo(_info.m_inventory_data.handle);
			this.m_main.ItemStatus.SetupShop(item_param);
			this.m_main.ItemStatus.Alpha = 0f;
			this.m_main.OnShowItemStatus();
			this.SetShopItemStatusPosition(base_info);
			this.m_main.RunItemStatusShow();
			yield return this.m_main.StartCoroutine(this.m_main.NumSelect.Show(param));
			this.m_main.StartCoroutine(this.m_main.NumSelect.Hide());
			bool bSell = this.m_main.NumSelect.m_Result == 0;
			if (bSell)
			{
				MenuNetBehaviour op = new MenuNetBehaviour(this.m_main.gameObject);
				// The total sent is the unit sell price times the chosen count, cast to uint. The
				// sale acts on the inventory handle of the tapped entry.
				op.Run(MenuGameDataUtil.ShopSellCoroutine(_info.m_inventory_data.handle, (uint)this.m_main.NumSelect.m_ResultNum, (uint)(param.m_Price * this.m_main.NumSelect.m_ResultNum)));
				while (op.CheckBusy())
				{
					yield return null;
				}
				if (op.IsError())
				{
					bSell = false;
				}
				else
				{
					SoundUtil.PlaySE("se_shop_trade", 1f, 0f, 0f);
					this.m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;
					MenuMainStatus.UpdateMainStatusMenu(false);
					this.m_main.TouchWaitWindow.ResetParam();
					this.m_main.TouchWaitWindow.IsAutoResize = true;
					this.m_main.TouchWaitWindow.WinText.text = MenuItemIconLoop.GetSellResultText(this.m_main.NumSelect.m_ResultNum, this.m_main.NumSelect.m_ResultNum * price_sell);
					this.m_main.TouchWaitWindow.Win.transform.localPosition = new Vector3(320f, -785f, 0f);
					yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
				}
			}
			// The list is rebuilt before the status panel hides, whether or not the sale went
			// through.
			this.m_main.RebuildCall(true);
			yield return this.m_main.StartCoroutine(this.m_main.ItemStatus.Hide(null));
			// The money storing animation plays only after a successful sale.
			if (bSell)
			{
				GameObject prizeInBagPrefab = MenuResourceManager.CreateGameObject("PrizeInBag");
				PrizeInBag prizeInBag = prizeInBagPrefab.GetComponent<PrizeInBag>();
				Camera prizeInBagCamera = prizeInBag.GetComponentInChildren<Camera>();
				if (prizeInBagCamera != null)
				{
					prizeInBagCamera.depth = 43f;
				}
				if (prizeInBag != null)
				{
					yield return this.m_main.StartCoroutine(prizeInBag.PlayStoringMoney(this.m_main.gameObject.transform.parent));
				}
			}
			this.m_main.OnCloseSubWindow();
		}
		this.FadePanelOut();
		yield break;
	}

	private void OnRecipeFunc()
	{
		this.m_main.StartCoroutine(this.SeqStartRecipeSearch());
	}

	/// <summary>
	/// The order matters here. UI control is turned off, the status panel is hidden, a full-screen
	/// fade-out is awaited, and the fade panel is deactivated. Next the MainMenuMake resource is
	/// loaded, instantiated and released, and MenuMake is given the current item and this menu as
	/// its way back. Finally this menu's root is deactivated. UI control stays off until
	/// SeqEndRecipeSearch.
	/// </summary>
	private IEnumerator SeqStartRecipeSearch()
	{
		GameManager.DisableUIControl();
		this.m_main.SetDetailCancelButtonEnable(false, false);
		yield return this.m_main.StartCoroutine(this.m_main.ItemStatus.Hide(null));
		MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeOut())
		{
			yield return null;
		}
		yield return this.m_main.IsDetailCancelFade();
		this.m_main.FadePanel.alpha = 0f;
		this.m_main.FadePanel.gameObject.SetActive(false);
		MenuResourceManager.LoadResource("MainMenuMake", 0);
		while (!MenuResourceManager.IsLoadedResource("MainMenuMake"))
		{
			yield return null;
		}
		GameObject obj = MenuResourceManager.CreateGameObject("MainMenuMake");
		MenuResourceManager.RemoveResource("MainMenuMake");
		if (!obj)
		{
			yield break;
		}
		MenuMake menu_make = obj.GetComponentInChildren<MenuMake>();
		if (menu_make)
		{
			menu_make.IsRecipeSearch = true;
			menu_make.RecipeSearchID = this.m_CurrentItemInfo.item_id;
			menu_make.RecipeSearchItemMenu = this;
			menu_make.AutoDestroy = false;
		}
		this.m_main.transform.root.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Reactivates the root that SeqStartRecipeSearch turned off, closes the sub window, and runs
	/// the fade-in sequence through m_coroutiner.
	/// </summary>
	public void EndRecipeSearch()
	{
		this.m_main.transform.root.gameObject.SetActive(true);
		this.m_main.OnCloseSubWindow();
		this.m_main.m_coroutiner.Start(this.SeqEndRecipeSearch());
	}

	/// <summary>
	/// Reinitializes the item icons and rebuilds the list before fading in. It then re-enables the
	/// UI control that SeqStartRecipeSearch turned off.
	/// </summary>
	private IEnumerator SeqEndRecipeSearch()
	{
		MainMenuItemIcon.Initialize();
		this.m_main.RebuildCall(true);
		MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeIn())
		{
			yield return null;
		}
		GameManager.EnableUIControl();
		yield break;
	}

	/// <summary>
	/// A running talk event takes precedence over the item-full check. When neither applies, only
	/// the error sound plays.
	/// </summary>
	private void OnErrorRecipeFunc()
	{
		SoundUtil.PlaySE("se_sys_error", 1f, 0f, 0f);
		if (PlayDataManager.IsRunningTalkEventFlg)
		{
			this.PushItemStatus();
			this.m_main.StartCoroutine(this.PlayItemWarning("sys_talk_lock"));
		}
		else if (MenuUtil.IsItemFull())
		{
			this.PushItemStatus();
			this.m_main.StartCoroutine(this.PlayItemWarning("itm_over_error"));
		}
	}

	/// <summary>
	/// Same as the recipe error handler, but tests IsItemOver instead of IsItemFull.
	/// </summary>
	private void OnErrorDivFunc()
	{
		SoundUtil.PlaySE("se_sys_error", 1f, 0f, 0f);
		if (PlayDataManager.IsRunningTalkEventFlg)
		{
			this.PushItemStatus();
			this.m_main.StartCoroutine(this.PlayItemWarning("sys_talk_lock"));
		}
		else if (MenuUtil.IsItemOver())
		{
			this.PushItemStatus();
			this.m_main.StartCoroutine(this.PlayItemWarning("itm_over_error"));
		}
	}

	private void OnErrorUseFunc()
	{
		SoundUtil.PlaySE("se_sys_error", 1f, 0f, 0f);
		if (PlayDataManager.IsRunningTalkEventFlg)
		{
			this.PushItemStatus();
			this.m_main.StartCoroutine(this.PlayItemWarning("sys_talk_lock"));
		}
	}

	private void OnErrorDiscardFunc()
	{
		SoundUtil.PlaySE("se_sys_error", 1f, 0f, 0f);
		if (PlayDataManager.IsRunningTalkEventFlg)
		{
			this.PushItemStatus();
			this.m_main.StartCoroutine(this.PlayItemWarning("sys_talk_lock"));
		}
	}

	/// <summary>
	/// Callers push the item status before starting this, and the coroutine pops it after the
	/// message is dismissed. The panel is hidden while the message is up and made visible again
	/// afterwards.
	/// </summary>
	private IEnumerator PlayItemWarning(string _str_id)
	{
		this.m_main.ItemStatus.SetVisible(false);
		this.ResetTouchWaitWindow();
		this.m_main.TouchWaitWindow.IsAutoResize = true;
		this.m_main.TouchWaitWindow.WinText.text = GameDataManager.SearchSystemTextString(_str_id);
		yield return this.m_main.StartCoroutine(this.m_main.TouchWaitWindow.Show());
		this.m_main.ItemStatus.SetVisible(true);
		this.PopItemStatus(true, true);
		yield break;
	}

	/// <summary>
	/// Unlocks the detail cancel button's action only when the show was not triggered by a previous
	/// animation.
	/// </summary>
	private void OnShowFunc(bool _is_anm_prev)
	{
		if (!_is_anm_prev)
		{
			this.m_main.SetDetailCancelButtonActionLock(false);
		}
	}

	/// <summary>
	/// Dragging is allowed whenever conveyor events are not asleep.
	/// </summary>
	private bool IsEventOnDrag()
	{
		return !this.m_main.IsConveyorEventSleep();
	}

	/// <summary>
	/// Returns true on every path, so the result does not tell whether the tap was acted on. Taps
	/// are ignored while the click-exclude flag is set, while the conveyor is asleep, for an index
	/// outside ItemInfo, or when there is no node or item config.
	/// </summary>
	private bool EventOnClickItem(int idx)
	{
		if (MenuCommonButton.IsExcludeClickFlag())
		{
			return true;
		}
		if (this.m_main.IsConveyorEventSleep())
		{
			return true;
		}
		if (idx < 0 || idx >= this.ItemInfo.Length)
		{
			return true;
		}
		MenuCommonConveyorNode node = this.m_main.DragConveyor.GetObjetIndexNode(idx);
		if (node == null)
		{
			return true;
		}
		GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll(this.ItemInfo[idx].item_id);
		if (info == null)
		{
			return true;
		}
		// ShopBuy mode skips the ok sound here because PlayShopBuy plays it itself.
		if (this.IsConveyorEventOnClick())
		{
			SoundUtil.PlaySE("se_sys_ok", 1f, 0f, 0f);
		}
		// The tapped entry is kept for later handlers. For example, SeqStartRecipeSearch reads its
		// item id.
		this.m_CurrentItemInfo = this.ItemInfo[idx];
		this.m_CurrentItemIndex = idx;
		this.m_main.ItemStatus.OnUseFunc = this.OnUseFunc;
		this.m_main.ItemStatus.OnDivFunc = this.OnDivFunc;
		this.m_main.ItemStatus.OnRecipeFunc = this.OnRecipeFunc;
		this.m_main.ItemStatus.OnErrorRecipeFunc = this.OnErrorRecipeFunc;
		this.m_main.ItemStatus.OnErrorDivFunc = this.OnErrorDivFunc;
		this.m_main.ItemStatus.OnErrorDiscardFunc = this.OnErrorDiscardFunc;
		this.m_main.ItemStatus.OnErrorUseFunc = this.OnErrorUseFunc;
		this.m_main.ItemStatus.OnShowFunc = this.OnShowFunc;
		if (this.m_main.MenuMode == DefMenuItemScript.Mode.ShopBuy)
		{
			// Only ShopBuy turns UI control off here. PlayShopBuy turns it back on after two
			// frames.
			GameManager.DisableUIControl();
			this.FadePanelIn();
			ShopSaleIcon shopSaleIcon = node.GetComponentInChildren<ShopSaleIcon>();
			this.m_main.StartCoroutine(this.PlayShopBuy(this.ItemInfo[idx], shopSaleIcon));
		}
		else if (this.m_main.MenuMode == DefMenuItemScript.Mode.ShopSell)
		{
			this.FadePanelIn();
			this.m_main.StartCoroutine(this.PlayShopSell(this.ItemInfo[idx]));
		}
		else
		{
			MainMenuItemStatus.ItemParam param = new MainMenuItemStatus.ItemParam();
			param.m_not_merge = true;
			param.m_item_info = info;
			GDDInventoryAggregate.Data inventory_data = this.ItemInfo[idx].m_inventory_data;
			// Entries without inventory data are ignored in the non-shop modes.
			if (inventory_data == null)
			{
				return true;
			}
			// For an equipped item, the status panel is given the equip record in place of the
			// base record.
			if (info != null && inventory_data.is_equip)
			{
				GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip(info.item_id, GameDataCommon.JOB.NONE);
				param.m_item_info = equip_info;
			}
			param.SetupInventoryInfo(inventory_data.handle);
			// A mount counts as equipped only when its id matches the player's current MountItem.
			// Other items use the inventory equip flag.
			if (MenuUtil.IsItemTypeMount(info))
			{
				if (info != null && info.item_id == PlayDataManager.PlayerData.MountItem)
				{
					param.m_is_equip = true;
				}
				else
				{
					param.m_is_equip = false;
				}
			}
			else
			{
				param.m_is_equip = inventory_data.is_equip;
			}
			param.m_is_equip_other = inventory_data.is_equip_other;
			param.m_plus = inventory_data.item_lv;
			INVENTORY_HANDLE zero = new INVENTORY_HANDLE(0);
			param.SetupInventoryInfo(zero);
			if (this.m_main.MenuMode == DefMenuItemScript.Mode.Normal)
			{
				this.m_main.ItemStatus.SetupItem(param);
				this.SetPartyUseButtonEnable();
				this.m_main.SetDetailCancelButtonEnable(true, false);
			}
			else if (this.m_main.MenuMode == DefMenuItemScript.Mode.Tidy)
			{
				// Tidy mode reacts only while it is selecting an item.
				if (this.m_main.TidyMode != DefMenuItemScript.TIDY_MODE.ITEM_SELECT)
				{
					return true;
				}
				this.m_main.ItemStatus.SetupTidy(param);
				this.SetDivButtonEnable();
				this.m_main.SetDetailCancelButtonEnable(true, false);
			}
			else if (this.m_main.MenuMode == DefMenuItemScript.Mode.Trash)
			{
				this.m_main.ItemStatus.OnDiscardFunc = this.OnDiscardFunc;
				this.m_main.ItemStatus.SetupDiscard(param);
				this.m_main.SetDetailCancelButtonEnable(true, false);
			}
			else if (this.m_main.MenuMode == DefMenuItemScript.Mode.BankPut)
			{
				// Bank put and take check their own errors first and return without opening the
				// status panel if one is found.
				if (this.CheckPutError(this.ItemInfo[idx]))
				{
					return true;
				}
				this.m_main.ItemStatus.OnPutFunc = this.OnPutFunc;
				this.m_main.ItemStatus.SetupPut(param);
				this.m_main.SetDetailCancelButtonEnable(true, false);
			}
			else if (this.m_main.MenuMode == DefMenuItemScript.Mode.BankTake)
			{
				if (this.CheckTakeError(this.ItemInfo[idx]))
				{
					return true;
				}
				this.m_main.ItemStatus.OnTakeFunc = this.OnTakeFunc;
				this.m_main.ItemStatus.SetupTake(param);
				this.m_main.SetDetailCancelButtonEnable(true, false);
			}
			else if (this.m_main.IsRecipeMode())
			{
				if (this.CheckRecipeError(this.ItemInfo[idx]))
				{
					return true;
				}
				this.m_main.ItemStatus.OnSelectFunc = this.OnSelectFunc;
				this.m_main.ItemStatus.SetupSelect(param);
				this.m_main.ItemStatus.SetSelectButtonText(GameDataManager.SearchSystemTextString("itm_sta_info_select"));
				this.m_main.SetDetailCancelButtonEnable(true, false);
			}
			else if (this.m_main.IsPresentMode())
			{
				// Present mode uses the same check as recipe mode, shows the normal panel and goes
				// straight to RunSelect, without enabling the detail cancel button.
				if (this.CheckRecipeError(this.ItemInfo[idx]))
				{
					return true;
				}
				this.m_main.ItemStatus.SetupNormal(param);
				this.RunSelect();
			}
			else
			{
				this.m_main.ItemStatus.SetupItem(param);
				this.SetPartyUseButtonEnable();
				this.m_main.SetDetailCancelButtonEnable(true, false);
			}
			// Every non-shop mode that got this far shows the status panel the same way, starting
			// from alpha 0.
			this.FadePanelIn();
			this.m_main.ItemStatus.Alpha = 0f;
			this.m_main.OnShowItemStatus();
			this.m_main.RunItemStatusShow();
		}
		return true;
	}

	/// <summary>
	/// Clicks in every mode except ShopBuy play the ok sound in EventOnClickItem.
	/// </summary>
	private bool IsConveyorEventOnClick()
	{
		return this.m_main.MenuMode != DefMenuItemScript.Mode.ShopBuy;
	}
}
