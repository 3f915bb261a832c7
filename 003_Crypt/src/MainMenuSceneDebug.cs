/*
 * Debug scene start that shows the notice banner and enables and refreshes the main status menu.
 */
using UnityEngine;

public class MainMenuSceneDebug : MonoBehaviour
{
	void Start ()
	{
		NoticeBanner.SwitchActive(true, false, false);

		MenuMainStatus.EnableMenu();
		MenuMainStatus.UpdateMainStatusMenu(true);
	}
}
