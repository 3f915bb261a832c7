/*
 * Other tab loop: it lists web-viewer entries in the shared item list and opens a selected entry's
 * URL in the embedded web view. Navigation inside the view is checked against a
 * semicolon-separated host list from the system text. A non-empty URL whose host is not listed
 * goes to the external browser, and the view is closed. is_view tracks whether the view is
 * showing, so Back closes it first and closes the menu only when nothing is shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class MenuSettings
{
	public class MenuSettingOtherTabLoop
		:	MenuSettings.MenuSettingTabLoop
	{
		bool						is_view		= false;			// 項目を選択して表示中か

		protected MenuSettings_Item[]	m_item_list;

		// Web サイトの URL 表示制限
		private string[]	m_permit_host_names	= null;

		public MenuSettingOtherTabLoop()
		{

		}

		public override void OnSetup()
		{
			// The host list is reloaded on every Setup, before the tab type is set and the base
			// setup runs.
			this.LoadPermitHostList();

			m_tab_type	= TabType.SettingOther;

			base.OnSetup();
		}
		public override void OnStart()
		{
			m_main.SetActiveMaskButton( Loop.SettingOther, true );
			this.OnRebuildItem();
			this.is_view	= false;	// 項目を選択して表示中か

			base.OnStart();
		}
		public override void OnEnd()
		{
			// Leaving the tab always closes and deactivates the web view. Reading MenuWebView
			// creates the view if it does not exist yet.
			m_main.m_coroutine.Start( this.Hide() );
			m_main.MenuWebView.gameObject.SetActive( false );
			m_main.SetActiveMaskButton( Loop.SettingOther, false );
		}
		public override void OnBackButtonClick( GameObject _obj )
		{
			if( is_view == true )
			{
				// 削除処理
				is_view = false;
				m_main.m_coroutine.Start( this.Hide() );
				m_main.MenuWebView.gameObject.SetActive( false );
			}
			else
			{
				m_main.CoroutineStart( m_main.EndMenu() );
			}
		}
		public virtual void OnRebuildItem()
		{
			// Same rebuild as the help tab. Rebinding the shared conveyor callbacks is what
			// replaces the other tab's rows.
			m_main.m_item_conveyer.CallbackFuncAddObject		= AddItem;
			m_main.m_item_conveyer.CallbackFuncRemoveObject		= RemoveItem;
			m_main.m_item_conveyer.Reset( false, false );

			m_main.SetItemList();
			this.m_item_list	= null;
			if( m_main.m_item_data_list == null )
			{
				return;
			}
			this.m_item_list	= new MenuSettings_Item[m_main.m_item_data_list.Length];
			m_main.m_item_conveyer.ObjectNum = m_main.m_item_data_list.Length;
			m_main.m_item_conveyer.ForceUpdate();
		}
		private void AddItem(int _idx, Transform _trns)
		{
			if(		m_main.m_item_data_list	== null				||
					m_main.m_item_data_list.Length	<= _idx )
			{
				return;
			}
			m_item_list[_idx]					= Object.Instantiate( m_main.m_prefab_Item ) as MenuSettings_Item;
			if( m_item_list[_idx] )
			{
				m_item_list[_idx].Setup( m_main.m_item_data_list[_idx] );
				// コンベアの親オブジェクトを設定
				m_item_list[_idx].transform.parent	= _trns;
				m_item_list[_idx].transform.localPosition= Vector3.zero;
				m_item_list[_idx].transform.localScale	= Vector3.one;

				UILabelGradation		_item_label = m_item_list[_idx].GetComponentInChildren<UILabelGradation>();
				if( _item_label )
				{
					_item_label.text				= m_main.GetLabelText( m_main.m_item_data_list[_idx] );
				}
				MenuCommonButton		_item_button = m_item_list[_idx].GetComponentInChildren<MenuCommonButton>();
				if( _item_button )
				{
					_item_button.Object						= m_main.gameObject;
					_item_button.gameObject.AddComponent<MenuCommonConveyorContents>();
				}
			}
		}
		private void RemoveItem(int _idx, Transform _trns)
		{
			if(		m_main.m_item_data_list	== null				||
					_idx					< 0					||
					m_main.m_item_data_list.Length	<= _idx )
			{
				return;
			}
			if( m_item_list	== null )
			{
				return;
			}
			if( m_item_list[_idx] != null )
			{
				Object.Destroy( m_item_list[_idx].gameObject );
				m_item_list[_idx]	= null;
			}
		}
		public override void OnMaskButtonClick( GameObject _obj )
		{
			this.OnRebuildItem();
		}

		public void OnListButtonClick( GameObject _obj )
		{
			if( _obj == null )
			{
				return;
			}
			MenuSettings_Item	item	= NGUITools.FindInParents<MenuSettings_Item>( _obj );
			this.ClickItem( item );
		}

		/// <summary>
		/// Only WebViewer items act, and an item whose URL text is empty is ignored.
		/// </summary>
		private void ClickItem( MenuSettings_Item _item )
		{
			if( _item == null )
			{
				return;
			}
			string	url;
			ItemType	data_type	= _item.ItemData.m_data_type;
			switch( data_type )
			{
			case ItemType.WebViewer:
				url = m_main.GetURL( _item.ItemData );
				if( string.IsNullOrEmpty( url ) == false )
				{
					SetupWebView( url );
					m_main.m_coroutine.Start( Show() );
				}
				break;
			}
		}
		/// <summary>
		/// Marks the view as shown, activates it, and configures a fixed rectangle with
		/// WebviewCallback to receive navigation messages.
		/// </summary>
		private void SetupWebView( string _url )
		{
			this.is_view	= true;
			m_main.MenuWebView.gameObject.SetActive( true );
			WebView.SetupParam	param	= new WebView.SetupParam();
			param.size		= new WebView.Size( 0, 239, 642, 667 );
			param.url		= _url;
			param.callback	= WebviewCallback;
			m_main.MenuWebView.Setup( param );
			
		}

		/// <summary>
		/// Show and Hide both complete on their first step.
		/// </summary>
		private IEnumerator Show()
		{
			m_main.MenuWebView.Open( null );
			yield break;
		}
		private IEnumerator Hide()
		{
			m_main.MenuWebView.Close();
			yield break;
		}

		private void WebviewCallback( string _message )
		{
			// A page on a listed host stays in the view.
			if( !string.IsNullOrEmpty( _message ) && !CheckPermitURL( _message ) )
			{
	        	Application.OpenURL( _message );
				is_view = false;
				m_main.m_coroutine.Start( this.Hide() );
				m_main.MenuWebView.gameObject.SetActive( false );
			}
		}

		// 制限リストのロード
		private void LoadPermitHostList()
		{
			// Entries are split on ';' with empty entries dropped, so a;;b gives two hosts.
			// Surrounding spaces are trimmed later, during comparison.
			string		permit_host_name_list	= GameDataManager.SystemText.SearchTextString( "sys_webview_permit_host_name" );
			this.m_permit_host_names	= permit_host_name_list.Split( new char[]{ ';' }, System.StringSplitOptions.RemoveEmptyEntries );
		}
		
		// リクエスト URL が制限リストにマッチするかどうかを返す
		private bool CheckPermitURL( string _url )
		{
			if( string.IsNullOrEmpty( _url ) || this.m_permit_host_names == null )
			{
				return false;
			}
			
			// System.Uri throws for a string that is not an absolute URI. The host is compared to
			// each trimmed entry with the default string.Compare, which is case-sensitive.
			string		host_name	= new System.Uri( _url ).Host;
			foreach( var permit_host in this.m_permit_host_names )
			{
				if( string.Compare( permit_host.Trim(), host_name ) == 0 )
				{
					return true;
				}
			}
			return false;
		}
	}
}
