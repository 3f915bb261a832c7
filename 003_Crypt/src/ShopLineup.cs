/*
 * Builds the list of items a given shop offers. Build is a coroutine that first clears the list
 * and copies the shared currency, then fills the list in one of three ways chosen by shop id. The
 * piece shop copies every local config entry. The legend shop turns a server rewards list into new
 * entries. Any other shop keeps only the local entries that the server's shop menu names. Callers
 * should read ItemList or GetItemListCount only after the coroutine has finished.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ショップの品ぞろえ情報つくるよ
/// </summary>
public class ShopLineup
{
	GDSShopConfig.CurrencyInfo m_Currency = new GDSShopConfig.CurrencyInfo ();
	public GDSShopConfig.Item[] ItemList{
		// ToArray builds a new array on each call, so callers cannot change the internal list
		// through it.
		get{ return m_ItemList.ToArray (); }
	}
	public GDSShopConfig.CurrencyInfo Currency{
		get{ return m_Currency; }
	}

	List<GDSShopConfig.Item> m_ItemList = new List<GDSShopConfig.Item> ();


	public int GetItemListCount()
	{
		return m_ItemList.Count;
	}

	//------------------------------------------------.
	//ショップIDから責量を作成する
	//------------------------------------------------.
	public IEnumerator Build (uint shop_id )
	{
		m_ItemList.Clear ();

		// 通貨をセットしておく
		m_Currency = GameDataManager.ShopConfig.Currency;

		if( shop_id == (uint)MenuDefs.eSHOP_ID.SHOP_PIECE )
		{
			for( int i = 0; i < GameDataManager.ShopConfig.GetItemListCount () ; ++i )
			{
				GDSShopConfig.Item shop_item_info = GameDataManager.ShopConfig.ItemList [ i ];

				m_ItemList.Add( shop_item_info);

			}
		}
		else if( shop_id == (uint)MenuDefs.eSHOP_ID.SHOP_LEGEND )
		{
			Net.TownStoredAction.RequestParam_rewards_list req = new Net.TownStoredAction.RequestParam_rewards_list();
			int task_id = NetTask.Regist( Net.ActionApi.TownStored_rewards_list( req ));
			while( NetTask.IsDone( task_id ) == false )
				 yield return null;
			
			Net.TownStoredAction.ResponseParam_rewards_list res = Net.ActionApi.TownStored_rewards_listResponse( NetTask.GetResult( task_id ) );
			// On a failed or empty response the coroutine stops with the list left empty, because
			// it was cleared at the start.
			if( res == null || !res.is_ok ) yield break;


			if( res.rewards_list.list == null ) yield break;//きたけどでーたには入っていない
			
			for( int i = 0; i < res.rewards_list.list.Length; ++i )
			{
				GDSShopConfig.Item shop_item_info = new GDSShopConfig.Item();
				shop_item_info.item_id = (uint)res.rewards_list.list[ i ].item_cd;
				shop_item_info.item_num = (uint)res.rewards_list.list[ i ].num;
				m_ItemList.Add( shop_item_info );
			}
		}
		else
		{
		//ショップメニューのコンフィグを取得
			var param = new Net.ShopStoredAction.RequestParam_shop_menu ();
			param.shop_cd = shop_id;
			int task_id = NetTask.Regist( Net.ActionApi.ShopStored_shop_menu( param ));
			while( NetTask.IsDone( task_id ) == false )
				 yield return null;
			
			Net.ShopStoredAction.ResponseParam_shop_menu res = Net.ActionApi.ShopStored_shop_menuResponse( NetTask.GetResult( task_id ) );
			if( res == null || !res.is_ok ) yield break;


			if( res.item_list == null ) yield break;
			
			//load data
			for( int i = 0; i < GameDataManager.ShopConfig.GetItemListCount () ; ++i )
			{
				GDSShopConfig.Item shop_item_info = GameDataManager.ShopConfig.ItemList [ i ];
				
				// Result order follows the local config, not the server list. Local items the
				// server does not name are left out, and only the first matching server entry
				// supplies item_exchange_cd.
				for( int n = 0; n < res.item_list.Length; ++n )
				{
					if( res.item_list[ n ].item_cd == shop_item_info.item_id )
					{
						shop_item_info.item_exchange_id = res.item_list[ n ].item_exchange_cd;
						m_ItemList.Add( shop_item_info );
						break;
					}
				}
				
			}
		}

	}
}
