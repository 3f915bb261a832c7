/// <summary>
/// MenuItem共通タブのループ
/// </summary>
public class MenuItemTabLoop : MainMenuLoopBase
{
	/// <summary>
	/// Both fields are set only by CharaMakeSetup, which must run before OnStart, OnEnd or any
	/// button handler.
	/// </summary>
	protected MenuItemScript			m_main;
	protected MainMenuCommon.TabSet		m_tab;

	
	/// <summary>
	/// Stores the owner and tab set, and runs the tab set's Setup once.
	/// </summary>
	public virtual void CharaMakeSetup( MenuItemScript _main, MainMenuCommon.TabSet _tab )
	{
		m_main = _main;
		m_tab = _tab;
		m_tab.Setup( );
	}

	/// <summary>
	/// The tab set is active only between OnStart and OnEnd of this loop.
	/// </summary>
	public override void OnStart(){
		m_tab.IsActive = true;
	}
	public override void OnEnd(){
		m_tab.IsActive = false;
	}


	/// <summary>
	/// The active tab must change first, because ChangeLoop then reads the new ActiveTab's m_Param,
	/// cast to int, as the loop to switch to.
	/// </summary>
	public virtual void OnTabButtonClick( UnityEngine.GameObject _obj ){
		m_tab.SetActiveTab( _obj );
		m_main.StateController.ChangeLoop( (int)m_tab.ActiveTab.m_Param, false );
	}
	public virtual void OnPrevTabButtonClick( UnityEngine.GameObject _obj ){
		// This follows the same order as a direct tab click, but steps to the previous tab
		// instead.
		m_tab.ChanagePrevTab( );
		m_main.StateController.ChangeLoop( (int)m_tab.ActiveTab.m_Param, false );
	}
	public virtual void OnNextTabButtonClick( UnityEngine.GameObject _obj ){
		// This follows the same order as a direct tab click, but steps to the next tab instead.
		m_tab.ChanageNextTab( );
		m_main.StateController.ChangeLoop( (int)m_tab.ActiveTab.m_Param, false );
	}


	public virtual void OnTrashButtonClick( UnityEngine.GameObject _obj )
	{
		// Pressing trash while in trash mode returns to Normal; from any other mode, tidy included,
		// it switches straight to trash.
		switch( m_main.MenuMode )
		{
			case DefMenuItemScript.Mode.Trash:		m_main.SetMode( DefMenuItemScript.Mode.Normal, false );		break;
			default:								m_main.SetMode( DefMenuItemScript.Mode.Trash, false );		break;
		}
	}

	public virtual void OnTidyButtonClick( UnityEngine.GameObject _obj ) {
		switch( m_main.MenuMode )
		{
			// Same toggle as trash: tidy goes back to Normal, any other mode jumps to tidy.
			case DefMenuItemScript.Mode.Tidy:		m_main.SetMode( DefMenuItemScript.Mode.Normal, false );		break;
			default:								m_main.SetMode( DefMenuItemScript.Mode.Tidy, false );		break;
		}
	}
	/// <summary>
	/// The Item button returns to Normal from any mode, including Trash and Tidy.
	/// </summary>
	public virtual void OnItemButtonClick( UnityEngine.GameObject _obj )
	{
		m_main.SetMode( DefMenuItemScript.Mode.Normal, false );
	}
	/// <summary>
	/// The base class does nothing here, and subclasses override whichever buttons their tab uses.
	/// </summary>
	public virtual void OnBackButtonClick( UnityEngine.GameObject _obj )
	{
	}


	public virtual void OnSortButtonClick( UnityEngine.GameObject _obj )
	{
	}
	public virtual void OnSortTypeButtonClick( UnityEngine.GameObject _obj )
	{
	}
	public virtual void OnBagExtendButtonClick( UnityEngine.GameObject _obj )
	{
	}
	public virtual void OnBagExtendTypeButtonClick( UnityEngine.GameObject _obj )
	{
	}

	public virtual void OnUseSelect0ButtonClick( )
	{
	}
	public virtual void OnUseSelect1ButtonClick( )
	{
	}
	public virtual void OnUseSelect2ButtonClick( )
	{
	}
	public virtual void OnBankButtonClick( )
	{
	}

	
	/// <summary>
	/// These are mode-change hooks that do nothing in the base class.
	/// </summary>
	public virtual void OnSetMode( DefMenuItemScript.Mode _mode )
	{
	}
	public virtual void OnLeaveMode( DefMenuItemScript.Mode _mode )
	{
	}
	public virtual void OnSetTidyMode( DefMenuItemScript.TIDY_MODE _mode )
	{
	}
	public virtual void OnLeaveTidyMode( DefMenuItemScript.TIDY_MODE _mode )
	{
	}
}
