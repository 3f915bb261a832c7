/*
 * Party-leave variant of the status screen. The status, money, message and pre-finish values come
 * from the caller's parameters, and the party index is read from the status itself.
 */
using Common;
using System.Collections;
using UnityEngine;

// パーティーアウトループ.
public class MyCharaLoopPartyOut : MyCharaLoopStatus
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
        // GetPartyIndex is called on the status directly, so m_main.Param.m_chara_status must be
        // set before this loop is set up.
        main.PartyIndex = main.Param.m_chara_status.GetPartyIndex();
        main.MenuMode = MenuMyCharaStatusScript.Mode.PartyOut;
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
