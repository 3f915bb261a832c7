/*
 * Status-check variant of the status screen. It is set up like the party-leave loop, reading
 * status, money, message and pre-finish values from the caller's parameters, but uses StatusCheck
 * mode.
 */
using Common;
using System.Collections;
using UnityEngine;

// ステータスループ.
public class MyCharaLoopStatusCheck : MyCharaLoopStatus
{
    // メインオブジェクトのセットアップ.
    protected override GameObject SetupMainObject()
    {
        MenuMyCharaStatusScript main = m_menu_instance.GetComponentInChildren<MenuMyCharaStatusScript>();
        main.MyChara = m_main;
        main.Param = new MyCharaParam
        {
            m_chara_status = CharaStatus,
        };
        main.PartyMoney = m_main.Param.m_money;
        main.PartyInMessage = m_main.Param.m_check_message;
        main.PartyInPreFinish = m_main.Param.m_checkwin_prefinish;
        CreateCapture(main.Param.m_chara_status);
        main.CaptureCtx = m_chara_info.m_cap_ctx;
        // GetPartyIndex is called on the status directly, so the caller's m_chara_status must be
        // set before setup.
        main.PartyIndex = main.Param.m_chara_status.GetPartyIndex();
        main.MenuMode = MenuMyCharaStatusScript.Mode.StatusCheck;
        return main.gameObject;
    }

    // メニューの構築処理.
    protected override IEnumerator BuildMenu()
    {
        return m_main_object.GetComponent<MenuMyCharaStatusScript>().BuildMenu();
    }

    //! ステータス.
    override protected GDDCharaStatus CharaStatus
    {
        get { return m_main.Param.m_chara_status; }
    }
}
