/*
 * Home menu handlers. Back ends the main menu. Quest blocks UI input, waits for a full fade-out,
 * instantiates the quest card menu, hands it the main menu root and hides that root.
 */
using System.Collections;
using UnityEngine;

public class MenuMyHome : MainMenuBase
{
    [SerializeField]
    private MenuQuestCard m_MenuQuestCard;

    private void OnBackButtonClick(GameObject _game_object) 
    {
        EndMainMenu();
    }

    private IEnumerator OnQuestButtonClick(GameObject _go)
    {
        GameManager.DisableUIControl();

        MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
        while (!MenuFade.IsFadeOut()) yield return null;

        MenuQuestCard go = Instantiate(m_MenuQuestCard) as MenuQuestCard;

        go.TEST_PRE_MENU = MainMenuRoot;
        MainMenuRoot.SetActive(false);
    }
}
