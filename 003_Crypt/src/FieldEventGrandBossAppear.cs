/*
 * Plays the grand boss appearance sequence: the camera pans to a named point, a pop-up image and a
 * sound play, then a tutorial text is shown. The constructor locks UI control and a wide menu mask
 * as soon as the event is created, and End releases the same UI control and the same mask. Begin
 * waits only for the field to be started, not for fades. The camera callback sets m_is_finish,
 * which Loop polls before showing the tutorial once; the event finishes when that text closes.
 */
using UnityEngine;

//============================================================
//  ボス出現演出
//============================================================
public class FieldEventGrandBossAppear : FieldEvent
{
    private FieldScript m_field_script;
    private string m_grand_boss_point = string.Empty;
    private string m_point_name = string.Empty;
    private float m_show_time;
    /// <summary>
    /// Set only by the camera-move completion callback created in Begin; until it is true, Loop
    /// returns false and does nothing else.
    /// </summary>
    private bool m_is_finish;
    /// <summary>
    /// Guards the tutorial so it is requested once, not on every Loop call after the camera has
    /// finished.
    /// </summary>
    private bool m_is_show_tutorial;

    //============================================================
    //  public functions
    //============================================================
    public FieldEventGrandBossAppear(FieldScript _script, string _point_name) : base(FieldEvent.TYPE.GRAND_BOSS_APPER)
    {
        m_field_script = _script;
        m_point_name = _point_name;
        // Locking here rather than in Begin keeps the player out of these menus from the moment
        // the event is constructed, even while Begin still returns false because the field has not
        // started.
        GameManager.DisableUIControl();
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain
                                        | MenuStateCtrl.MenuMask.SubMenuMyChara
                                        | MenuStateCtrl.MenuMask.SubMenuProp
                                        | MenuStateCtrl.MenuMask.SubMenuMake
                                        | MenuStateCtrl.MenuMask.SubMenuMyHome
                                        | MenuStateCtrl.MenuMask.SubMenuBack
                                        | MenuStateCtrl.MenuMask.SubMenuReturn
                                        | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
                                        | MenuStateCtrl.MenuMask.FieldMain
                                        | MenuStateCtrl.MenuMask.FieldPoint
                                        | MenuStateCtrl.MenuMask.FieldCamp
                                        | MenuStateCtrl.MenuMask.FieldMenuSubSearch
                                        | MenuStateCtrl.MenuMask.FieldMenuSubHeal
                                        | MenuStateCtrl.MenuMask.FieldMenuSubShop
                                        | MenuStateCtrl.MenuMask.FieldMenuSubTicket
                                        | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
    }

    //============================================================
    //  private functions
    //============================================================
    protected override bool Begin()
    {
        Debug.Log("GrandBossAppear Begin");

        if ( !m_field_script.IsStarted )
        {
            return false;
        }

        // The point name is wrapped in a one-element array; the lambda runs when the camera has
        // reached it and only flips m_is_finish.
        m_field_script.MoveCameraToDestinationPoint(new string[]{m_point_name}, () => {
            m_is_finish = true;
        });
        ControlMessage.SetupImage("f_pop_graboss", ControlMessage.DepthLevel.System, ControlMessage.ApperPos.Top);
        ControlMessage.Open();
        SoundManager.Play(SND_TYP.SE, 20387, 1.0f, 0.0f, 0.0f);

        return true;
    }

    protected override bool Loop()
    {
        if ( m_is_finish )
        {
            if ( !m_is_show_tutorial )
            {
                MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.APPEAR_GRABOSS, 0.3f);
                m_is_show_tutorial = true;
            }
            // True on the first call after the tutorial text stops showing, which completes the
            // loop phase.
            return !MenuTutorial.IsShowingTutorialText();
        }
        return false;
    }

    protected override bool End()
    {
        // Mirrors the constructor: the flags reset here must match the ones disabled there,
        // otherwise some menus stay locked or others are released that this event never locked.
        GameManager.EnableUIControl();
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain
                                        | MenuStateCtrl.MenuMask.SubMenuMyChara
                                        | MenuStateCtrl.MenuMask.SubMenuProp
                                        | MenuStateCtrl.MenuMask.SubMenuMake
                                        | MenuStateCtrl.MenuMask.SubMenuMyHome
                                        | MenuStateCtrl.MenuMask.SubMenuBack
                                        | MenuStateCtrl.MenuMask.SubMenuReturn
                                        | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
                                        | MenuStateCtrl.MenuMask.FieldMain
                                        | MenuStateCtrl.MenuMask.FieldPoint
                                        | MenuStateCtrl.MenuMask.FieldCamp
                                        | MenuStateCtrl.MenuMask.FieldMenuSubSearch
                                        | MenuStateCtrl.MenuMask.FieldMenuSubHeal
                                        | MenuStateCtrl.MenuMask.FieldMenuSubShop
                                        | MenuStateCtrl.MenuMask.FieldMenuSubTicket
                                        | MenuStateCtrl.MenuMask.FieldMenuSubBanner);
        return true;
    }
}
