/*
 * Service tab loop: it sets its tab type, shows its objects on start and hides them on end, and
 * its update only defers to the base loop.
 */
using UnityEngine;

public partial class MenuSettings
{
	public class MenuSettingServiceTabLoop
		:	MenuSettings.MenuSettingTabLoop
	{
		public MenuSettingServiceTabLoop()
		{

		}

		public override void OnSetup()
		{
			m_tab_type	= TabType.SettingService;
			
			base.OnSetup();
		}
		public override void OnStart()
		{
			m_main.SetActiveMaskButton( Loop.SettingService, true );
			base.OnStart();
		}
		public override void OnEnd()
		{
			m_main.SetActiveMaskButton( Loop.SettingService, false );
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
		}
	}
}
