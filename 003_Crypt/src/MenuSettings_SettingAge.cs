/*
 * Age tab loop: it marks its tab type during setup and shows or hides the age tab's objects when
 * the controller enters or leaves it. Its OnEnd does not call the base, so the tab set's IsActive
 * is not cleared there.
 */
using UnityEngine;

public partial class MenuSettings
{
	public class MenuSettingAgeTabLoop
		:	MenuSettings.MenuSettingTabLoop
	{
		public MenuSettingAgeTabLoop()
		{

		}

		public override void OnSetup()
		{
			m_tab_type	= TabType.SettingAge;

			base.OnSetup();
		}
		public override void OnStart()
		{
			m_main.SetActiveMaskButton( Loop.SettingAge, true );
			base.OnStart();
		}
		public override void OnEnd()
		{
			m_main.SetActiveMaskButton( Loop.SettingAge, false );
		}
	}
}
