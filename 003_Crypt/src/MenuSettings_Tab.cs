/*
 * Declares the tab ids, the setting row types, and the base loop every settings tab derives from.
 * Loop values serve as both controller loop ids and tab indices, so their order must match the tab
 * set. The base loop keeps the menu, the shared tab set and its own tab type. It marks the tab set
 * active on start and inactive on end, and turns tab clicks into ChangeLoop calls using the new
 * active tab's m_Param. Button handlers are empty virtuals, so MenuSettings can forward any event
 * by name and only a tab that overrides it reacts.
 */
using UnityEngine;

//メニュー側の要素
public partial class MenuSettings
{
	public enum Loop
	{
		SettingSystem	= 0,
		SettingAge,
		SettingHelp,
		SettingOther,
		SettingService,
		Num,
	}

	/// <summary>
	/// The system tab matches these against SettingItemData.m_Type to find each control's row.
	/// </summary>
	public enum SettingItemType
	{
		BGMSlider		= 0,
		SESlider,
		GraphicQuality,
		CasheClear,
		ShowSNSWindow,
		ShowSNSDayPrize,
		TwitterConnect,
		FaceBookConnect,
		
	}
	public class MenuSettingTabLoop
	:	MainMenuLoopBase
	{
		protected enum TabType
		{
			/// <summary>
			/// None takes 0, so each TabType value is one above the matching Loop value; for
			/// example, SettingSystem is 1 here and 0 in Loop.
			/// </summary>
			None			= 0,
			SettingSystem,
			SettingAge,
			SettingHelp,
			SettingOther,
			SettingService,
		}

		protected MenuSettings			m_main;
		protected MainMenuCommon.TabSet		m_tab;
		protected TabType				m_tab_type;
		public virtual void Setup( MenuSettings _main, MainMenuCommon.TabSet _tab )
		{
			// Called once per loop from Startup. Because all loops share one tab set, TabSet.Setup
			// runs once for each loop.
			m_main	= _main;
			m_tab	= _tab;
			m_tab.Setup();
		}
		
		public override void OnStart()
		{
			m_tab.IsActive = true;
		}
		
		public override void OnEnd()
		{
			m_tab.IsActive		= false;
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
		}
		
		//----------------------------------------------------
		public virtual void OnTabButtonClick( GameObject _obj )
		{
			// The tab set changes first, so ActiveTab reflects the click before its m_Param
			// selects the loop.
			m_tab.SetActiveTab( _obj );
			m_main.LoopContloller.ChangeLoop( ( int )m_tab.ActiveTab.m_Param, false );
		}
		public virtual void OnPrevTabButtonClick( GameObject _obj )
		{
			m_tab.ChanagePrevTab();
			m_main.LoopContloller.ChangeLoop( ( int )m_tab.ActiveTab.m_Param, false );
		}
		public virtual void OnNextTabButtonClick( GameObject _obj )
		{
			m_tab.ChanageNextTab();
			m_main.LoopContloller.ChangeLoop( ( int )m_tab.ActiveTab.m_Param, false );
		}
		public virtual void OnBackButtonClick( GameObject _obj )
		{
			// By default Back closes the whole menu by running EndMenu on the menu's coroutine
			// runner.
			m_main.CoroutineStart( m_main.EndMenu() );
		}

		public virtual void OnMaskButtonClick( GameObject _obj )
		{
		}
		
		//------------------------------------------------------
		// ボタンに割り当てられているイベントに対応する
		//
		public virtual void OnGBOssToggleBtnClick( GameObject _obj )
		{
		}
		public virtual void OnPrincessToggleBtnClick( GameObject _obj )
		{
		}
		public virtual void OnSettingDefaultBtnClick()
		{
		}
		public virtual void OnGraphicToggleBtnClick( GameObject _obj )
		{
		}
		public virtual void OnCacheClearBtnClick()
		{
		}
		public virtual void OnSnsShowDispBtnClick( GameObject _obj )
		{
		}
		public virtual void OnSnsDayRewardBtnClick( GameObject _obj )
		{
		}
		public virtual void OnTwitterConnectBtnClick( GameObject _obj )
		{
		}
		public virtual void OnFaceBookConnectBtnClick( GameObject _obj )
		{
		}
	}
}
