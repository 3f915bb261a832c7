/*
 * Shows a touch-wait window with a system text while most menus are locked. The constructor
 * requests the TouchWaitWindow resource. Begin returns false until the field is started, no fade
 * is playing, the fade-in is complete and that resource has loaded; it then creates and shows the
 * window, plays a sound and disables a menu mask. Loop finishes once the window stops showing, and
 * End hides the window and releases the same mask.
 */
using UnityEngine;

//============================================================
//  強敵勝利演出
//============================================================
public class FieldEventGrandBossWin : FieldEvent
{
    private FieldScript m_field_script;
    /// <summary>
    /// Holds the window created in Begin; Loop polls its IsShow and End deactivates it.
    /// </summary>
    private MenuTouchWaitWindow m_touch_wait_window;

    //============================================================
    //  public functions
    //============================================================
    public FieldEventGrandBossWin(FieldScript _script, MenuTouchWaitWindow _touch_wait_window) : base(FieldEvent.TYPE.GRAND_BOSS_WIN)
    {
        m_field_script = _script;
        m_touch_wait_window = _touch_wait_window;
        // Loading starts at construction so it can complete while Begin is still waiting for the
        // fade. Begin checks IsLoadedResource before creating the object.
        MenuResourceManager.LoadResource("TouchWaitWindow");
    }

    //============================================================
    //  private functions
    //============================================================
    protected override bool Begin()
    {
        Debug.Log("GrandBossTouchWin Begin");

        if ( !m_field_script.IsStarted )
        {
            return false;
        }

        if ( MenuFade.IsPlaying() )
        {
            return false;
        }

        if ( !MenuFade.IsFadeIn() )
        {
            return false;
        }

        // Begin returns false until loading is done, so CreateGameObject never runs against a
        // resource that has not loaded.
        if ( !MenuResourceManager.IsLoadedResource("TouchWaitWindow") )
        {
            return false;
        }
        m_touch_wait_window = MenuResourceManager.CreateGameObject<MenuTouchWaitWindow>("TouchWaitWindow");
        // The label is looked up in the system text table by key, and the window is then
        // configured before ShowByMyself is called.
        m_touch_wait_window.WinText.text = GameDataManager.SystemText.SearchTextString("fgb_ticket_send_friend");
        m_touch_wait_window.IsUseFadeIn = true;
        m_touch_wait_window.IsUseDark = false;
        m_touch_wait_window.SetupAutoResize();
        m_touch_wait_window.ShowByMyself();
        SoundManager.Play(SND_TYP.SE, 20210, 1.0f, 0.0f, 0.0f);
        // This mask omits FieldPoint and FieldCamp, so those stay usable while the window is up.
        // End resets exactly this set.
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain
                                        | MenuStateCtrl.MenuMask.SubMenuMyChara
                                        | MenuStateCtrl.MenuMask.SubMenuProp
                                        | MenuStateCtrl.MenuMask.SubMenuMake
                                        | MenuStateCtrl.MenuMask.SubMenuMyHome
                                        | MenuStateCtrl.MenuMask.SubMenuBack
                                        | MenuStateCtrl.MenuMask.SubMenuReturn
                                        | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
                                        | MenuStateCtrl.MenuMask.FieldMain
                                        | MenuStateCtrl.MenuMask.FieldMenuSubSearch
                                        | MenuStateCtrl.MenuMask.FieldMenuSubHeal
                                        | MenuStateCtrl.MenuMask.FieldMenuSubShop
                                        | MenuStateCtrl.MenuMask.FieldMenuSubTicket
                                        | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
        return true;
    }

    protected override bool Loop()
    {
        // Logs on every Loop call for as long as the window is open.
        Debug.Log("GrandBossTouchWin Loop");

        // Loop ends as soon as the window reports that it is no longer shown.
        if ( !m_touch_wait_window.IsShow )
        {
            return true;
        }
        return false;
    }

    protected override bool End()
    {
        // Uses Unity's object truth test, so a window that has already been destroyed is skipped
        // instead of being deactivated.
        if (m_touch_wait_window)
        {
            m_touch_wait_window.gameObject.SetActive(false);
        }
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain
                                          | MenuStateCtrl.MenuMask.SubMenuMyChara
                                          | MenuStateCtrl.MenuMask.SubMenuProp
                                          | MenuStateCtrl.MenuMask.SubMenuMake
                                          | MenuStateCtrl.MenuMask.SubMenuMyHome
                                          | MenuStateCtrl.MenuMask.SubMenuBack
                                          | MenuStateCtrl.MenuMask.SubMenuReturn
                                          | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
                                          | MenuStateCtrl.MenuMask.FieldMain
                                          | MenuStateCtrl.MenuMask.FieldMenuSubSearch
                                          | MenuStateCtrl.MenuMask.FieldMenuSubHeal
                                          | MenuStateCtrl.MenuMask.FieldMenuSubShop
                                          | MenuStateCtrl.MenuMask.FieldMenuSubTicket
                                          | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
        return true;
    }
}
