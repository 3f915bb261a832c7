/*
 * Help tab loop: it fills the shared item list with help entries and, when one is picked, switches
 * to a one-row text view showing that entry's text. m_is_text_view records which view is showing.
 * Back from the text view returns to the list, and Back from the list closes the menu.
 */
using UnityEngine;

public partial class MenuSettings
{
	public class MenuSettingHelpTabLoop
		:	MenuSettings.MenuSettingTabLoop
	{
		private bool			m_is_text_view		= false;

		/// <summary>
		/// Indexed like m_item_data_list. The conveyor's add and remove callbacks fill and clear
		/// slots.
		/// </summary>
		protected MenuSettings_Item[]			m_item_list;
		protected GameObject					m_text_view_item	= null;
		private string							m_text_view_text	= string.Empty;

		public MenuSettingHelpTabLoop()
		{

		}
		

		public override void OnSetup()
		{
			m_tab_type	= TabType.SettingHelp;

			base.OnSetup();
		}
		public override void OnStart()
		{
			m_main.SetActiveMaskButton( Loop.SettingHelp, true );
			m_main.SetActiveTextView( false );
			m_is_text_view	= false;

			this.OnRebuildItem();

			base.OnStart();
		}
		public override void OnEnd()
		{
			m_main.SetActiveTextView( false );
			m_main.SetActiveMaskButton( Loop.SettingHelp, false );
		}
		/// <summary>
		/// Rebinds the shared conveyor to this tab's callbacks before resetting it, so its rows
		/// come from help data. With no data the list stays empty.
		/// </summary>
		public virtual void OnRebuildItem()
		{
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
		/// <summary>
		/// Called by the conveyor for row _idx. It instantiates the item prefab, binds its data and
		/// label text, and points the row's button at the menu object so clicks reach MenuSettings
		/// handlers.
		/// </summary>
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
		/// <summary>
		/// Destroys the row's object and clears its slot. Out-of-range indices and empty slots are
		/// ignored.
		/// </summary>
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
		
		/// <summary>
		/// Builds a single text-view row, then reallocates m_item_list for the current data and
		/// copies over as many old references as fit.
		/// </summary>
		public virtual void OnRebuildTextView()
		{
			m_main.m_text_view_conveyer.CallbackFuncAddObject	= AddItemTextView;
			m_main.m_text_view_conveyer.Reset( false, false );

			m_main.m_text_view_conveyer.ObjectNum = 1;
			m_main.m_text_view_conveyer.ForceUpdate();

			m_main.SetItemList();
			MenuSettings_Item[]	_old_item_list	= this.m_item_list;
			this.m_item_list	= null;
			if( m_main.m_item_data_list == null )
			{
				return;
			}
			this.m_item_list	= new MenuSettings_Item[m_main.m_item_data_list.Length];
			if( _old_item_list != null )
			{
				System.Array.Copy( _old_item_list, this.m_item_list, Mathf.Min( _old_item_list.Length, this.m_item_list.Length ) );
			}
		}
		/// <summary>
		/// Only index 0 is built. After the label text is set, the conveyor's object height becomes
		/// the label's scaled height plus its absolute y offset; for example, scale y 30, relative
		/// height 10 and offset -20 give 320.
		/// </summary>
		private void AddItemTextView(int _idx, Transform _trns)
		{
			if( m_main.m_item_data_list	== null ||
				0 < _idx )
			{
				return;
			}
			this.m_text_view_item					= Object.Instantiate( m_main.m_prefab_text_view_Item ) as GameObject;
			if( this.m_text_view_item )
			{
				// コンベアの親オブジェクトを設定
				this.m_text_view_item.transform.parent			= _trns;
				this.m_text_view_item.transform.localPosition	= Vector3.zero;
				this.m_text_view_item.transform.localScale		= Vector3.one;

				UILabelGradation		_item_label = m_text_view_item.GetComponentInChildren<UILabelGradation>();
				if( _item_label != null )
				{
					_item_label.text					= m_text_view_text;

					float	gradation_scale_x			= _item_label.gameObject.transform.localScale.y * _item_label.relativeSize.y;
					Vector2	panel_scale					= m_main.m_text_view_conveyer.PanelSize;

					m_main.m_text_view_conveyer.ObjectSize	= new Vector2( panel_scale.x, gradation_scale_x + Mathf.Abs( _item_label.gameObject.transform.localPosition.y ) );
				}
			}
		}
		/// <summary>
		/// Finds the item component above the clicked object and stores its text for the view. It
		/// then sets the title, hides the list objects and shows the text view before rebuilding
		/// it.
		/// </summary>
		public void OnListButtonClick( GameObject _obj )
		{
			if( _obj == null )
			{
				return;
			}
			MenuSettings_Item	item	= NGUITools.FindInParents<MenuSettings_Item>( _obj );
			if( item != null )
			{
				m_text_view_text		= m_main.GetText( item.ItemData );
				m_main.m_ui_label_gradation.text	= m_main.GetLabelText( item.ItemData );
				m_is_text_view				= true;
				m_main.SetActiveMaskButton( Loop.SettingHelp, false );
				m_main.SetActiveTextView( true );

				this.OnRebuildTextView();
			}
		}
		public override void OnMaskButtonClick( GameObject _obj )
		{
			this.OnRebuildItem();
		}
		public override void OnBackButtonClick( GameObject _obj )
		{
			if( m_is_text_view )
			{
				m_is_text_view = false;
				m_main.SetActiveTextView( false );
				m_main.SetActiveMaskButton( Loop.SettingHelp, true );
				this.OnRebuildItem();
			}
			else
			{
				m_main.CoroutineStart( m_main.EndMenu() );
			}
		}
	}
}
