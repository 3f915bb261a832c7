/*
 * Drives the icon-loop item menu: it declares per-action state enums and the wrapped item-info
 * records, then runs the take, select/present, party-use and page-scroll flows as coroutines
 * started on m_main. Each flow follows one pattern: a guard checks that its state is NONE, the
 * state goes to TOP and the item status is pushed, and the coroutine always restores state and
 * status with PopItemStatus on each exit. Network work runs through MenuNetBehaviour, and the loop
 * polls CheckBusy once per frame. The small predicates at the end let conveyor and status events
 * be refused while fades, windows or animations are showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Crypt;

using Net;

/// <summary>
/// メニュー：アイテム（アイコンループ表示）。
/// </summary>
public partial class MenuItemIconLoop : MenuItemTabLoop
{
	//状態
	
	//取り出し状態
	private enum TAKE_STATE
	{
		/// <summary>
		/// OnTakeFunc only proceeds while the state is NONE, and each exit of PlayTake sets it back
		/// to NONE, so TOP blocks a second take.
		/// </summary>
		TOP = 0,	//先頭.
		NONE,		//なし.
	}

	//選択状態
	private enum SELECT_STATE
	{
		/// <summary>
		/// RunSelect sets TOP before starting PlaySelect, and every exit path of PlaySelect returns
		/// the state to NONE, which lets OnSelectFunc run again.
		/// </summary>
		TOP = 0,	//先頭.
		NONE,		//なし.
	}

	//捨てる状態
	private enum DISCARD_STATE
	{
		TOP = 0,
		NONE,
	}

	//合成状態
	private enum DIV_STATE
	{
		TOP = 0,
		NONE,
	}

	//仕分け状態
	private enum PUT_STATE
	{
		TOP = 0,
		NONE,
	}

	//使用状態
	private enum USE_STATE
	{
		LOOP = 0,
		NONE,
	}

	//並べ替え状態
	private enum SORT_STATE
	{
		IN = 0,
		TOP,
		TYPE,
		OUT,
		NONE,
	}

	//バッグ拡張状態
	private enum BAG_EXTEND_STATE
	{
		IN = 0,
		TOP,
		TYPE,
		OUT,
		NONE,
	}

	//バッグ拡張ボタン
	private enum BAG_EXTEND_BUTTON
	{
		NORMAL = 0,
		EQUIP,
	}

	//フィギュアパーツ情報
	private struct FIGURE_PARTS_INFO
	{
		public GameDataCommon.GENDER	gender;
		public GDSCharaMake.PartsType	type;
		public uint id;
	}

	//その他カテゴリー
	private struct OTHER_CATEGORY_TYPE
	{
		/// <summary>
		/// Pairs an inventory aggregate type with an item config type; the constructor fills both
		/// fields.
		/// </summary>
		public DefMenuItemScript.ITEM_INVAGG_TYPE	inv_agg_type;
		public GDSItemConfig.TYPE type;

		public OTHER_CATEGORY_TYPE( DefMenuItemScript.ITEM_INVAGG_TYPE _inv_agg_type, GDSItemConfig.TYPE _type )
		{
			inv_agg_type = _inv_agg_type;
			type = _type;
		}
	}

	/// <summary>
	/// Holds one entry for each displayed item; every c_ field is a Crypt wrapper and the matching
	/// unprefixed property below reads or writes its Value.
	/// </summary>
	public class MENU_ITEM_INFO
	{
		public Crypt.cuint c_item_id;
		public Crypt.cuint c_item_ctgy;
		public Crypt.cbyte c_item_lv;
		public Crypt.cuint c_item_num;
		public Crypt.cint c_order;
		public Crypt.cint c_strength;
		public Crypt.cint c_sort_category_order;
		public Crypt.cint c_sort_strength_order;
		public Crypt.cint c_order_index;
		public Crypt.cbool c_align;
		public Crypt.cbool c_over;
		public Crypt.cbool c_appoint;
		public Crypt.cbool c_selecting;
		/// <summary>
		/// May be null: PlaySelect, UseItemPartyMember and SetIconMenuItemInfo check it before use.
		/// </summary>
		public GDDInventoryAggregate.Data m_inventory_data;
		/// <summary>
		/// Created with each entry, so shop data is never null unless it is replaced.
		/// </summary>
		public SHOP_ITEM_INFO m_shop_item_info	= new SHOP_ITEM_INFO();
		/// <summary>
		/// This property and the ones below are plain pass-throughs: get returns the wrapper's
		/// Value and set stores into it, so callers work with plain uint, int, byte and bool.
		/// </summary>
		public uint item_id
		{
			get
			{
				return c_item_id.Value;
			}
			set
			{
				c_item_id.Value	= value;
			}
		}
		public uint item_ctgy
		{
			get
			{
				return c_item_ctgy.Value;
			}
			set
			{
				c_item_ctgy.Value	= value;
			}
		}
		public byte item_lv
		{
			get
			{
				return c_item_lv.Value;
			}
			set
			{
				c_item_lv.Value	= value;
			}
		}
		public uint item_num
		{
			get
			{
				return c_item_num.Value;
			}
			set
			{
				c_item_num.Value	= value;
			}
		}
		public int order
		{
			get
			{
				return c_order.Value;
			}
			set
			{
				c_order.Value	= value;
			}
		}
		public int strength
		{
			get
			{
				return c_strength.Value;
			}
			set
			{
				c_strength.Value	= value;
			}
		}
		public int order_index
		{
			get
			{
				return c_order_index.Value;
			}
			set
			{
				c_order_index.Value	= value;
			}
		}
		public int sort_category_order
		{
			get
			{
				return c_sort_category_order.Value;
			}
			set
			{
				c_sort_category_order.Value	= value;
			}
		}
		public int sort_strength_order
		{
			get
			{
				return c_sort_strength_order.Value;
			}
			set
			{
				c_sort_strength_order.Value	= value;
			}
		}
		public bool align
		{
			get
			{
				return c_align.Value;
			}
			set
			{
				c_align.Value	= value;
			}
		}
		public bool over
		{
			get
			{
				return c_over.Value;
			}
			set
			{
				c_over.Value	= value;
			}
		}
		public bool appoint
		{
			get
			{
				return c_appoint.Value;
			}
			set
			{
				c_appoint.Value	= value;
			}
		}
		public bool selecting
		{
			get
			{
				return c_selecting.Value;
			}
			set
			{
				c_selecting.Value	= value;
			}
		}
	}

	/// <summary>
	/// Both wrappers start at 0, so the properties can be read right after construction.
	/// </summary>
	public class SHOP_PRESENT_ITEM_INFO
	{
		private cuint c_item_id = new cuint( 0 );
		private cuint c_num		= new cuint( 0 );
		public uint m_item_id
		{
			get
			{
				return c_item_id.Value;
			}
			set
			{
				c_item_id.Value	= value;
			}
		}
		public uint m_num
		{
			get
			{
				return c_num.Value;
			}
			set
			{
				c_num.Value = value;
			}
		}

		private void Reset()
		{
			m_item_id = 0;
			m_num = 0;
		}
	}
	/// <summary>
	/// The wrappers start at price 0, not sold out and exchange id 0.
	/// </summary>
	public class SHOP_ITEM_INFO
	{
		private cuint c_price = new cuint( 0 );
		private cbool c_soldout = new cbool( false );
		private cint c_item_exchange_id	= new cint( 0 );
		public uint m_price
		{
			get
			{
				return c_price.Value;
			}
			set
			{
				c_price.Value	= value;
			}
		}
		public bool m_soldout
		{
			get
			{
				return c_soldout.Value;
			}
			set
			{
				c_soldout.Value	= value;
			}
		}
		public int item_exchange_id
		{
			get
			{
				return c_item_exchange_id.Value;
			}
			set
			{
				c_item_exchange_id.Value	= value;
			}
		}
	}

	/// <summary>
	/// 取り出し.
	/// </summary>
	public IEnumerator	PlayTake( MENU_ITEM_INFO _info )
	{
		// A missing config entry, a missing NumSelect, an empty stack or nothing addable each
		// restore the item status with PopItemStatus(true, true) and clear the state before
		// returning.
		GDSItemConfig.BaseInfo	base_info = GameDataManager.ItemConfig.SearchAll( _info.item_id );
		if( base_info == null )
		{
			PopItemStatus( true, true );
			TakeState	= TAKE_STATE.NONE;
			yield break;
		}
		

		if( m_main.NumSelect == null )
		{
			PopItemStatus( true, true );
			TakeState	= TAKE_STATE.NONE;
			yield break;
		}

		if( _info.m_inventory_data.stack_num < 1 )
		{
			PopItemStatus( true, true );
			TakeState	= TAKE_STATE.NONE;
			yield break;
		}
		// The take count is limited by the stack and by how many the player can still hold; for
		// example, a stack of 10 with 3 addable gives max 3, and 0 addable gives max 0, which
		// leaves through the next check.
		uint	addable_num = MenuUtil.GetPlayerAddableItemNum( _info.item_id );
		int max	= ( int )_info.m_inventory_data.stack_num;
		if( max > addable_num )
		{
			max	= ( int )addable_num;
		}
		if( max < 1 )
		{
			PopItemStatus( true, true );
			TakeState	= TAKE_STATE.NONE;
			yield break;
		}

		// The dialog offers a range from 1 to max and starts at 1.
		MenuNumSelect.NUM_SELECT_PARAM	num_select_param = new MenuNumSelect.NUM_SELECT_PARAM();
		num_select_param.m_Mode = MenuSelect.MODE.NORMAL;
		num_select_param.m_Max = max;
		num_select_param.m_Min = 1;
		num_select_param.m_InitNum = 1;
		num_select_param.m_TitleText = GameDataManager.SearchSystemTextString( "itm_take_title" );
		num_select_param.m_YesText = GameDataManager.SearchSystemTextString( "itm_take_yes" );
		num_select_param.m_NoText = GameDataManager.SearchSystemTextString( "itm_take_no" );
		num_select_param.m_ItemId = _info.item_id;

		// When only one item can be taken the dialog is skipped, and itemNum below falls back to
		// max (1).
		bool use_num_select = max == 1 ? false : true;
		if( use_num_select )
		{
			yield return m_main.StartCoroutine( m_main.NumSelect.Show( num_select_param ) );
		}

		// A result of 0 counts as confirm; any other result goes to the else branch, which only
		// hides the dialog.
		if( !use_num_select || m_main.NumSelect.m_Result == 0)
		{
			// The name is read before the take request, so the completion message can still name
			// the item afterwards.
			string menuItemName = MenuUtil.GetWindowMenuItemName( m_CurrentItemInfo.m_inventory_data.handle, false );

			uint itemNum = use_num_select ? ( uint )m_main.NumSelect.m_ResultNum : ( uint )max;

			// The bank take runs as a MenuNetBehaviour coroutine, and this loop waits one frame at
			// a time until it is no longer busy.
			MenuNetBehaviour	op = new MenuNetBehaviour( m_main.gameObject );
			op.Run( MenuGameDataUtil.TakeBankCoroutine( m_CurrentItemInfo.m_inventory_data.handle, itemNum ) );
			while( op.CheckBusy() )
			{
				yield return null;
			}

			// An error only suppresses the completion window; the dirty flag, the hiding and the
			// status pop below still run.
			bool bTake = true;
			if( op.IsError() )
			{
				//取り出し失敗.
				bTake = false;
			}

			// Copies the inventory-order dirty flag from the shared ItemControlResult, so the main
			// menu knows whether the order changed.
			m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;

			if ( use_num_select ) 
			{
				// Hide is started without waiting, so it runs alongside the item status hide
				// below.
				m_main.StartCoroutine( m_main.NumSelect.Hide () );
			}

			// 個数選択を非表示.
			yield return m_main.StartCoroutine( m_main.ItemStatus.Hide( null ) );
			
			if( bTake )
			{
				// 取り出したので取り出し完了の画面を表示.
				// ウィンドウ再初期化.
				ResetTouchWaitWindow();
				( ( UILabel )m_main.TouchWaitWindow.WinText ).text = string.Format( GameDataManager.SearchSystemTextString( "bank_win_take" ), menuItemName, itemNum );

				// Waits until the player closes the completion window before tearing down.
				yield return m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
			}
			
			// The success path passes false as the first argument to PopItemStatus, while cancel
			// and early exits pass true.
			m_main.OnHideItemStatus( true );
			//ウィンドウを元に戻す
			ResetTouchWaitWindow();
			// パネルを元に戻す.
			FadePanelOut();
			PopItemStatus( false, true );
		}
		else
		{
			// 個数選択を非表示.
			yield return m_main.StartCoroutine( m_main.NumSelect.Hide() );
			PopItemStatus( true, true );
		}
		// Cleared here on the main paths; the early exits clear it themselves.
		TakeState	= TAKE_STATE.NONE;
	}

	/// <summary>
	/// 取り出し.
	/// </summary>
	public void	OnTakeFunc()
	{
		// Ignores the press while a take is already running.
		if( TakeState != TAKE_STATE.NONE )
		{
			return;
		}
		RunTake();
	}

	/// <summary>
	/// 選択.
	/// </summary>
	public void	OnSelectFunc()
	{
		if( SelectState != SELECT_STATE.NONE )
		{
			return ;
		}
		RunSelect();
	}

	/// <summary>
	/// 選択.
	/// </summary>
	public void	RunSelect()
	{
		SelectState	= SELECT_STATE.TOP;
		PushItemStatus();
		m_main.StartCoroutine( PlaySelect( m_CurrentItemInfo ) );
	}

	/// <summary>
	/// 選択.
	/// </summary>
	public IEnumerator	PlaySelect( MENU_ITEM_INFO _info )
	{
		GDSItemConfig.BaseInfo	base_info = GameDataManager.ItemConfig.SearchAll( _info.item_id );
		// Both the config entry and the inventory data are required here.
		if( base_info == null || _info.m_inventory_data == null )
		{
			PopItemStatus( true, true );
			SelectState	= SELECT_STATE.NONE;
			yield break;
		}

		string menuItemName = MenuUtil.GetWindowMenuItemName( _info.m_inventory_data.handle, false );

		// Stays 1 outside present mode, so SelectModeResult reports a count of 1 there.
		int selectNum = 1;

		//ギフトの場合はアイテム数を聞く
		if( m_main.MenuMode == DefMenuItemScript.Mode.PresentSelect )
		{
			MenuNumSelect.NUM_SELECT_PARAM	numSelectParam = new MenuNumSelect.NUM_SELECT_PARAM();

			numSelectParam.m_Mode = MenuSelect.MODE.NORMAL;
			// A present may send up to the whole stack.
			numSelectParam.m_Max = ( int )_info.m_inventory_data.stack_num;
			numSelectParam.m_Min = 1;
			numSelectParam.m_InitNum = 1;
			numSelectParam.m_TitleText = GameDataManager.SearchSystemTextString( "itm_present_title" );
			numSelectParam.m_YesText = GameDataManager.SearchSystemTextString( "itm_present_yes" );
			numSelectParam.m_NoText = GameDataManager.SearchSystemTextString( "itm_present_no" );

			// The warning label and the taller window are applied only if they are assigned.
			if( m_main.NumSelectWarningLabel != null )
			{
				m_main.NumSelectWarningLabel.gameObject.SetActive( true );
				m_main.NumSelectWarningLabel.text = GameDataManager.SearchSystemTextString( "itm_present_warning" );
			}
			
			if( m_main.NumSelectWindowSprite != null )
			{
				m_main.NumSelectWindowSprite.transform.localScale = new Vector3( m_main.NumSelectWindowSprite.transform.localScale.x,DefMenuItemScript.PRESENT_NUM_SELECT_HEIGHT,m_main.NumSelectWindowSprite.transform.localScale.z );
			}

			yield return m_main.StartCoroutine( m_main.NumSelect.Show( numSelectParam ) );
			
			// Starts true; only a confirmed dialog followed by a SendPresent callback that reports
			// success clears it, so a cancel and a failed send both take the abort branch.
			bool	is_break	= true;

			if( m_main.NumSelect.Result == 0)
			{
				m_main.StartCoroutine( m_main.NumSelect.Hide() );
				// ResultNum is read after Hide is started; Hide is not awaited.
				selectNum = m_main.NumSelect.ResultNum;

				// WEAPON and ARMOR categories are sent as Equipment and everything else as
				// Consumption; both payloads are created, and only the one matching the kind is
				// filled.
				Net.ApiCommonData.ItemKind	item_kind = ( base_info.item_ctgy == ( uint )GDSItemConfig.CATEGORY.WEAPON || base_info.item_ctgy == ( uint )GDSItemConfig.CATEGORY.ARMOR ) ? Net.ApiCommonData.ItemKind.Equipment : Net.ApiCommonData.ItemKind.Consumption;
				ApiCommonData.ItemConsume	item_consume = new Net.ApiCommonData.ItemConsume();
				ApiCommonData.ItemEquip		item_equip = new Net.ApiCommonData.ItemEquip();

				if( item_kind == ApiCommonData.ItemKind.Equipment )
				{
					// The server id, plus level, producer fields and current bp are copied from
					// the stored equip data for this handle.
					GDDInventoryStatus.EquipData	eq_data = PlayDataManager.InventoryStatus.GetEquipData( _info.m_inventory_data.handle );

					item_equip				= new Net.ApiCommonData.ItemEquip();
					item_equip.equip_id		= ( int )base_info.item_id;
					item_equip.id			= eq_data.SrvID.Value;
					item_equip.plus			= eq_data.item_lv;
					item_equip.brand		= eq_data.producer_name;
					item_equip.player		= eq_data.producer_code;
					item_equip.bp			= eq_data.GetNowBp( 0 );

					if( eq_data.eskill_list != null && eq_data.eskill_list.Length > 0 )
					{
						// Initial skills are loaded only for items with no producer_code, so for
						// produced items every listed skill is sent.
						bool	is_product	= !string.IsNullOrEmpty( eq_data.producer_code );
						GDSItemConfig.EquipSkill[]	init_skill	= null;		//初期スキル.

						//職人クラフトの場合はスキルを送る.
						if( !is_product )
						{
							//スキルに初期スキルがあるならスキップ.
							GDSItemConfig.EquipInfo	eq_info = GameDataManager.ItemConfig.SearchEquip( eq_data.item_id, GameDataCommon.JOB.NONE );
							if( eq_info != null )
							{
								// Clone copies the array, so nulling matched entries below leaves
								// the config data unchanged.
								init_skill	= ( eq_info.init_eskill != null )? ( GDSItemConfig.EquipSkill[] )eq_info.init_eskill.Clone() : null;
							}
						}

						List<Net.ApiCommonData.ItemEquipEffect>	effect_list = new List<ApiCommonData.ItemEquipEffect>();
						for( int i=0; i<eq_data.eskill_list.Length; i++ )
						{
							// The first null skill slot ends the list.
							if( eq_data.eskill_list[i].IsNull )
							{
								break;
							}

							bool	is_dflt	= false;
							if( init_skill != null )
							{
								// A matched initial entry is nulled, so it cannot exclude a later
								// skill; for example, skills [A, A] with initial [A] send only the
								// second A.
								for( int j=0; j<init_skill.Length; j++ )
								{
									if( init_skill[j] == null )
									{
										continue ;
									}

									if( eq_data.eskill_list[i].type == init_skill[j].type
									&&	eq_data.eskill_list[i].param_val == init_skill[j].param_val )
									{
										//同じスキルは除外.
										init_skill[j]	= null;	//消す.
										is_dflt			= true;
									}
								}
							}
							//初期スキルなら除外.
							if( is_dflt )
							{
								continue ;
							}

							Net.ApiCommonData.ItemEquipEffect	effect = new Net.ApiCommonData.ItemEquipEffect();

							effect.is_base		= eq_data.eskill_list[i].is_base;
							effect.effect_type	= ( int )eq_data.eskill_list[i].type;
							effect.effect_num	= ( int )eq_data.eskill_list[i].param_val;
							effect_list.Add( effect );
						}
						// An empty effect list is sent as null instead of an empty array.
						item_equip.effects	= ( effect_list.Count == 0 )? null : effect_list.ToArray();
					}

				}
				else
				{
					item_consume			= new ApiCommonData.ItemConsume();
					item_consume.item_cd	= ( int )base_info.item_id;
					item_consume.num		= selectNum;
				}
				// The callback sets is_break to the opposite of the send result.
				yield return m_main.StartCoroutine( MenuFriend.SendPresent( m_main.SelectModeParam.PlayerID, item_kind, item_consume, item_equip, x => {is_break	= !x;} ) );
			}

			// Cancel or a failed send: the dialogs hide and the status is restored, and the
			// coroutine exits without touching the inventory or SelectModeResult.
			if( is_break )
			{
				m_main.StartCoroutine( m_main.NumSelect.Hide() );
				// 個数選択を非表示.
				yield return m_main.StartCoroutine( m_main.ItemStatus.Hide( null ) );
				m_main.OnHideItemStatus( true );
				FadePanelOut();
				PopItemStatus( false, true );
				SelectState	= SELECT_STATE.NONE;
				yield break;
			}
			
			//ギフトの場合はアイテムを破壊
			PlayDataManager.InventoryStatus.DeleteItem( ref _info.m_inventory_data.handle, ( uint )selectNum );
			PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, true );
		}

		// From here both present and plain select modes continue.
		m_main.SetDetailCancelButtonEnable( false, false );
		
		// アイテム情報を先に消す.
		yield return m_main.StartCoroutine( m_main.ItemStatus.Hide( null ) );

		if( m_main.MenuMode == DefMenuItemScript.Mode.PresentSelect )
		{
			// プレゼント処理.
			SoundUtil.PlaySE( "se_itm_present_select", 1.0f );
			// ウィンドウ再初期化.
			ResetTouchWaitWindow();
			
			// The format arguments are the recipient from SelectModeParam, the item name and the
			// count.
			string message = string.Format( GameDataManager.SearchSystemTextString( "itm_present_result" ), m_main.SelectModeParam.Delivery, menuItemName, selectNum );
			
			( ( UILabel )m_main.TouchWaitWindow.WinText ).text = message;

			yield return m_main.StartCoroutine( m_main.TouchWaitWindow.Show() );
		}
		
		SelectState	= SELECT_STATE.NONE;

		//メニュー終了
		m_main.SelectModeResult.Reset();

		m_main.SelectModeResult.SelectItemHandle	= _info.m_inventory_data.handle;
		m_main.SelectModeResult.SelectItemNum		= selectNum;

		yield return m_main.StartCoroutine( m_main.EndItemMenu() );
	}

	/// <summary>
	/// PartyMember指定使用.
	/// </summary>
	public IEnumerator	UseItemPartyMember( int _index )
	{
		// Quietly returns when there is no player data, when the index is not below PartyNum, or
		// when there is no current inventory data; these exits come before the UI is disabled.
		if( PlayDataManager.PlayerData == null )
		{
			yield break;
		}
		if( _index >= PlayDataManager.PlayerData.PartyNum )
		{
			yield break;
		}
		if( m_CurrentItemInfo.m_inventory_data == null )
		{
			yield break;
		}

		GDDCharaStatus	status = PlayDataManager.PlayerData.PartyStatus[ _index ];

		// The UI stays disabled from here until the final EnableUIControl.
		GameManager.DisableUIControl();

		MenuNetBehaviour	op = new MenuNetBehaviour( m_main.gameObject );
		op.Run( MenuGameDataUtil.UseItemCoroutine( m_CurrentItemInfo.m_inventory_data.handle, status ) );
		while( op.CheckBusy() )
		{
			yield return null;
		}
		
		bool bUse = true;
		if( op.IsError() )
		{
			bUse = false;
		}

		if( bUse )
		{
			SoundUtil.PlaySE( "se_itm_use_member", 1.0f );
		}

		// When the inventory order changed, the count is set to 0 instead of being read again by
		// handle.
		if( MenuGameDataUtil.ItemControlResult.InventoryOrderDirty )
		{
			m_CurrentItemInfo.m_inventory_data.stack_num	= 0;
		}
		else
		{
			m_CurrentItemInfo.m_inventory_data.stack_num	= MenuUtil.GetItemNum( m_CurrentItemInfo.m_inventory_data.handle );;
		}
		// The new count drives the use buttons, the shown stock (passed with 999999) and the party
		// button states.
		uint	stockNum = m_CurrentItemInfo.m_inventory_data.stack_num;
		
		m_main.ItemOrderDirty = MenuGameDataUtil.ItemControlResult.InventoryOrderDirty;
		
		UpdateUseSelectButton( stockNum );
		m_main.ItemStatus.SetStockNum( stockNum, 999999 );

		SetPartyUseButtonEnable();

		MenuMainStatus.UpdateMainStatusMenu( false );

		// The half-second pause happens only after a successful use, before the action refresh and
		// re-enabling the UI.
		if( bUse )
		{
			yield return new WaitForSeconds( 0.5f );
		}
		m_main.UpdateAction();
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// PartyMember1人目使用.
	/// </summary>
	public override void	OnUseSelect0ButtonClick()
	{
		// The three button overrides and the three Func methods below each start the same
		// coroutine for party slot 0, 1 or 2.
		m_main.StartCoroutine( UseItemPartyMember( 0 ) );
	}
	
	/// <summary>
	/// PartyMember2人目使用.
	/// </summary>
	public override void	OnUseSelect1ButtonClick()
	{
		m_main.StartCoroutine( UseItemPartyMember( 1 ) );
	}
	
	/// <summary>
	/// PartyMember3人目使用.
	/// </summary>
	public override void	OnUseSelect2ButtonClick()
	{
		m_main.StartCoroutine( UseItemPartyMember( 2 ) );
	}

	/// <summary>
	/// PartyMember1人目使用.
	/// </summary>
	public void	OnUseSelect0Func()
	{
		m_main.StartCoroutine( UseItemPartyMember( 0 ) );
	}
	
	/// <summary>
	/// PartyMember2人目使用.
	/// </summary>
	public void	OnUseSelect1Func()
	{
		m_main.StartCoroutine( UseItemPartyMember( 1 ) );
	}
	
	/// <summary>
	/// PartyMember3人目使用.
	/// </summary>
	public void	OnUseSelect2Func()
	{
		m_main.StartCoroutine( UseItemPartyMember( 2 ) );
	}

	/// <summary>
	/// スクロールページ送り.
	/// </summary>
	public void	RunScrollPageChange( bool _bUp )
	{
		// A handle of -1 means no page scroll is running; one that is still running is aborted
		// before a new one starts.
		if( m_main.m_ScrollPageChangeHandle != -1 )
		{
			m_main.m_coroutiner.Abort( m_main.m_ScrollPageChangeHandle );
			m_main.m_ScrollPageChangeHandle	= -1;
		}

		// A release that is waiting is handled in place of starting a scroll.
		if( m_main.m_ReserveRelease )
		{
			DoOnReleasePressAction();
			m_main.m_ReserveRelease	= false;
			return ;
		}

		// Progress and conveyor momentum are reset, so the scroll starts from rest.
		m_ScrollAmount = 0.0f;

		m_main.DragConveyor.m_MomentumAmount	= 0.0f;
		m_main.m_ScrollPageChangeHandle	= m_main.m_coroutiner.Start( PlayScrollPageChange( _bUp ) );
	}

	public IEnumerator	PlayScrollPageChange( bool _bUp )
	{
		// The scroll moves one object height in about 0.2 s; for example, a height of 100 at 60
		// fps moves about 8.33 per frame and ends after about 12 frames.
		float	targetAmount	= m_main.DragConveyor.ObjectSize.y * ( float )1;

		while( m_ScrollAmount < targetAmount )
		{
			float	deltaAmount	= ( targetAmount * Time.deltaTime ) / 0.2f;
			
			float	prevScrollAmount	= m_ScrollAmount;

			m_ScrollAmount	+= deltaAmount;
			if( m_ScrollAmount > targetAmount )
			{
				m_ScrollAmount	= targetAmount;
			}

			// Only the increment for this frame is applied, so the clamped last step does not
			// overshoot the target.
			float	amount	= m_ScrollAmount - prevScrollAmount;
			// Scrolling up lowers the panel's y on the virtual area, and scrolling down raises it.
			if( _bUp )
			{
				m_main.DragConveyor.m_PanelPosOnVirtualArea.y	-= amount;
			}
			else
			{
				m_main.DragConveyor.m_PanelPosOnVirtualArea.y	+= amount;
			}

			yield return null;
		}

		// A release that arrived during the scroll is handled once it ends, and then the handle is
		// cleared.
		if( m_main.m_ReserveRelease )
		{
			DoOnReleasePressAction();
			m_main.m_ReserveRelease	= false;
		}
		m_main.m_ScrollPageChangeHandle = -1;
		yield break;
	}

	/// <summary>
	/// スクロールページ送り.
	/// </summary>
	public void	OnScrollPageChange( bool _bUp )
	{
		RunScrollPageChange( _bUp );
	}


	/// <summary>
	/// カーソル位置は可能な限り維持.
	/// </summary>
	public void	OnTempTidyKeepPosition()
	{
		MoveTempTidyObject();
	}

	/// <summary>
	/// 持ち物情報を閉じる
	/// </summary>
	public IEnumerator CloseItemStatus()
	{
		// UI control is disabled while the status closes and the panel fades, then enabled again.
		Debug.Log( "CloseItemStatus IsEnableUIControl = " + GameManager.IsEnableUIControl() );

		GameManager.DisableUIControl();
		m_main.OnHideItemStatus( true );
		m_main.ItemStatus.ToHide();
		yield return m_main.StartCoroutine( m_main.ItemStatus.Hide( null ) );
		FadePanelOut();
		
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// 詳細の戻るボタン
	/// </summary>
	public void OnDetailBackButtonClick()
	{
		OnBackEvent( true );
	}

	/// <summary>
	/// 預かり所ボタン（下部ツールバー用）
	/// </summary>
	public override void	OnBankButtonClick()
	{
		// Switches between BankPut and BankTake; any other mode goes to BankTake.
		switch( m_main.MenuMode )
		{
		case DefMenuItemScript.Mode.BankPut:
			m_main.SetMode( DefMenuItemScript.Mode.BankTake, false );
			break ;
		case DefMenuItemScript.Mode.BankTake:
			m_main.SetMode( DefMenuItemScript.Mode.BankPut, false );
			break ;
		default:
			m_main.SetMode( DefMenuItemScript.Mode.BankTake, false );
			break ;
		}
	}

	//==============================
	// protected/private
	//==============================

	//アイテムを作る
	protected void	BuildItem()
	{
		// Only the conveyor count is set here, from the length of ItemInfo.
		MENU_ITEM_INFO[]	item_info	= ItemInfo;

		m_main.DragConveyor.ObjectNum	= item_info.Length;
	}

	/// <summary>
	/// アイテムを削除.
	/// </summary>
	protected void	DeleteItem()
	{
		// Destroys every non-null separator and icon; the separator list is cleared but kept,
		// while the icon list is set to null.
		foreach( MenuItemSeparator separator in m_separator_list )
		{
			if( separator != null )
			{
				UnityEngine.Object.Destroy( separator.gameObject );
			}
		}
		m_separator_list.Clear();
		if( m_icon_list != null )
		{
			foreach( MainMenuItemIcon icon in m_icon_list )
			{
				if( icon != null )
				{
					MainMenuItemIcon.DestroyIcon( icon );
				}
			}
			m_icon_list	= null;
		}
	}
	private void SaveScroll()
	{

	}
	/// <summary>
	/// Resets the touch-wait window, turns on auto-resize and saves its sprite scale in
	/// m_touchWaitSize; ReverseTouchWaitWindow puts that saved scale back.
	/// </summary>
	private void ResetTouchWaitWindow()
	{
		m_main.TouchWaitWindow.ResetParam();
		m_main.TouchWaitWindow.IsAutoResize = true;
		m_touchWaitSize = new Vector3( m_main.TouchWaitWindow.WinSpr.transform.localScale.x, m_main.TouchWaitWindow.WinSpr.transform.localScale.y, m_main.TouchWaitWindow.WinSpr.transform.localScale.z );
	}
	private void ReverseTouchWaitWindow()
	{
		m_main.TouchWaitWindow.WinSpr.transform.localScale = new Vector3( m_touchWaitSize.x, m_touchWaitSize.y, m_touchWaitSize.z );
	}
	private bool IsTidyItemSelect()
	{
		// True only when the menu is in Tidy mode and the tidy mode is ITEM_SELECT.
		if( m_main.MenuMode == DefMenuItemScript.Mode.Tidy
		&&	m_main.TidyMode == DefMenuItemScript.TIDY_MODE.ITEM_SELECT )
		{
			return( true );
		}
		return( false );
	}
	/// <summary>
	/// アイテムアイコンの下部メッセージ設定.
	/// </summary>
	private void SetIconMenuItemInfo( MainMenuItemIcon _icon, MENU_ITEM_INFO _info )
	{
		// Without inventory data the icon is left unchanged.
		if( _info.m_inventory_data == null )
		{
			return;
		}
		
		GDSItemConfig.BaseInfo base_info	= GameDataManager.ItemConfig.SearchAll( _info.item_id );
		// A mount item shows the R mark only when it is the player's current mount; any other item
		// shows E when it is equipped by the player, or E_OTHER when it is equipped elsewhere.
		if( MenuUtil.IsItemTypeMount( base_info ) )
		{
			//下部メッセージ:👗
			if( base_info != null && base_info.item_id == PlayDataManager.PlayerData.MountItem )
			{
				_icon.SetEquipMark( MenuUtil.EQUIP_MARK.R );
				_icon.SetVisibleEquip( true );
			}
			else
			{
				_icon.SetVisibleEquip( false );
			}
		}
		else
		{
			//E
			if( _info.m_inventory_data.is_equip == true )
			{
				_icon.SetEquipMark( MenuUtil.EQUIP_MARK.E );
			}
			else if( _info.m_inventory_data.is_equip_other == true )
			{
				_icon.SetEquipMark( MenuUtil.EQUIP_MARK.E_OTHER );
			}
			// The mark shows if either flag is set; when neither is set, no mark is assigned and
			// the old one is only hidden.
			_icon.SetVisibleEquip( _info.m_inventory_data.is_equip || _info.m_inventory_data.is_equip_other );
		}
		

		// 出品付与スキルがあれば表示.
		_icon.SetEff( _info.m_inventory_data.eskill_list_num );
	}
	private bool IsEquipItemAggType()
	{
		// These four aggregate types count as equipment; they are the types set by the weapon,
		// armor, suit and accessory loop classes.
		switch( m_item_agg_type )
		{
		case	DefMenuItemScript.ITEM_INVAGG_TYPE.WEAPON:			//武器.
		case	DefMenuItemScript.ITEM_INVAGG_TYPE.ARMOR:			//防具.
		case	DefMenuItemScript.ITEM_INVAGG_TYPE.SUIT:			//スーツ.
		case	DefMenuItemScript.ITEM_INVAGG_TYPE.ACCESSORY:		//アクセサリ.
			return( true );
		}
		return( false );
	}


	//直接コールバックではなくpublicのI/Fっぽいもの経由で呼ばせて、そのタイミングで実行可否の判断をする
	//(flagを必要とする理由)
	private bool IsPreventConveyorEvent()
	{
		//アイテムのオプションが消されていないとここを通る
		if (MenuCommonButton.IsExcludeClickFlag() == true)
		{
			return true;
		}
		
		//フェードが見えてるときはやるの禁止
		if( m_main.FadePanel.gameObject.activeSelf == true )
		{
			return true;
		}
		
		//タッチ待ちウィンドウが出ているときはやっちゃダメ
		if( m_main.TouchWaitWindow != null && m_main.TouchWaitWindow.IsShow )
		{
			return true;
		}
		
		//YesNoウィンドウ出ているたらやっちゃダメ
		if( m_main.YesNoWindow != null && m_main.YesNoWindow.IsShow )
		{
			return true;
		}

		// Returns false only when none of the four blockers above applies; the first match returns
		// true.
		return false;
	}

	//アイテム詳細を多重に開かないようにする
	private bool IsRejectItemStatusEvent()
	{
		// A null ItemStatus counts as not animating, so the event is allowed.
		if( m_main.ItemStatus != null && m_main.ItemStatus.IsInAnime )
		{
			return true;
		}
		return false;
	}
}
