/*
 * Announces that a grand boss ticket was obtained with a control message and a sound, followed by
 * a one-time tutorial text. Begin returns false until the field is started and a fade-in has
 * completed with no fade playing. While the message is open, Loop disables a menu mask on each
 * call; once it closes, Loop shows the tutorial and finishes when that text disappears. End resets
 * the same mask.
 */
using UnityEngine;

//============================================================
//  ボスチケット入手演出
//============================================================
public class FieldEventGrandBossTicket : FieldEvent
{
    private FieldScript m_field_script;
    /// <summary>
    /// Ensures the tutorial is requested only on the first Loop call after the message closes.
    /// </summary>
    private bool m_is_show_tutorial;

    //============================================================
    //  public functions
    //============================================================
    public FieldEventGrandBossTicket(FieldScript _script) : base(FieldEvent.TYPE.GRAND_BOSS_TICKET)
    {
        m_field_script = _script;
    }

    //============================================================
    //  private functions
    //============================================================
    protected override bool Begin()
    {
        Debug.Log("GrandBossTicket Begin");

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

        // Uses the MakePuzzle appearance position and the Heal colour preset; these settings are
        // applied before Open.
        ControlMessage.Setup("control_message_grand_boss_ticket", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.MakePuzzle, ControlMessage.ColorPresetType.Heal);
        ControlMessage.Open();
        SoundManager.Play(SND_TYP.SE, 20210, 1.0f, 0.0f, 0.0f);

        return true;
    }

    protected override bool Loop()
    {
        // Branches on the message state: once it has closed, Loop moves on to the tutorial; while
        // it is still showing, the menus stay locked.
        if ( !ControlMessage.IsShowing )
        {
            if ( !m_is_show_tutorial )
            {
                MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.GET_GRABOSS_TICKET, 0.3f);
                m_is_show_tutorial = true;
            }
            // Completes only when the tutorial text is no longer showing; this check runs on every
            // call after the tutorial was requested.
            return !MenuTutorial.IsShowingTutorialText();
        }
        else
        {
            // Re-applied on every Loop call while the message is visible. Unlike the grand boss
            // appearance event, this mask leaves out FieldPoint.
            MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain
                                            | MenuStateCtrl.MenuMask.SubMenuMyChara
                                            | MenuStateCtrl.MenuMask.SubMenuProp
                                            | MenuStateCtrl.MenuMask.SubMenuMake
                                            | MenuStateCtrl.MenuMask.SubMenuMyHome
                                            | MenuStateCtrl.MenuMask.SubMenuBack
                                            | MenuStateCtrl.MenuMask.SubMenuReturn
                                            | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
                                            | MenuStateCtrl.MenuMask.FieldMain
                                            | MenuStateCtrl.MenuMask.FieldCamp
                                            | MenuStateCtrl.MenuMask.FieldMenuSubSearch
                                            | MenuStateCtrl.MenuMask.FieldMenuSubHeal
                                            | MenuStateCtrl.MenuMask.FieldMenuSubShop
                                            | MenuStateCtrl.MenuMask.FieldMenuSubTicket
                                            | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
        }
        // Reached only while the message is still showing.
        return false;
    }

    protected override bool End()
    {
        // Uses the same flags as the disable in Loop, so each flag locked there is released here.
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain
                                            | MenuStateCtrl.MenuMask.SubMenuMyChara
                                            | MenuStateCtrl.MenuMask.SubMenuProp
                                            | MenuStateCtrl.MenuMask.SubMenuMake
                                            | MenuStateCtrl.MenuMask.SubMenuMyHome
                                            | MenuStateCtrl.MenuMask.SubMenuBack
                                            | MenuStateCtrl.MenuMask.SubMenuReturn
                                            | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
                                            | MenuStateCtrl.MenuMask.FieldMain
                                            | MenuStateCtrl.MenuMask.FieldCamp
                                            | MenuStateCtrl.MenuMask.FieldMenuSubSearch
                                            | MenuStateCtrl.MenuMask.FieldMenuSubHeal
                                            | MenuStateCtrl.MenuMask.FieldMenuSubShop
                                            | MenuStateCtrl.MenuMask.FieldMenuSubTicket
                                            | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
        return true;
    }
}
