/*
 * Debug handler that opens the party-in menu, passing the third party member's status and 1000
 * money as its parameter.
 */
using UnityEngine;

public class MainMenuSceneMyCharaDebug : MonoBehaviour
{
	private void OnPartyStatusCheck( GameObject _obj )
	{
		print( "OnPartyStatusCheck" );

		MenuMyChara.MenuParam param = new MenuMyChara.MenuParam ();
		param.m_chara_status = PlayDataManager.PlayerData.PartyStatus[2];
		param.m_money = 1000;

		MenuBug.RunMainMenu( null, MenuBug.Menu.PartyIn, new object[]{ param } );
	}
}
