/*
 * Party-join variant of the status screen. The status, confirm sound, money, message and
 * pre-finish values all come from the caller's parameters in m_main.Param.
 */
using Common;
using System.Collections;
using UnityEngine;

// パーティーインループ.
public class MyCharaLoopPartyIn : MyCharaLoopStatus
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
        main.PartyInYesSE = m_main.Param.m_yes_se;
        main.PartyMoney = m_main.Param.m_money;
        main.PartyInMessage = m_main.Param.m_check_message;
        main.PartyInPreFinish = m_main.Param.m_checkwin_prefinish;
        CreateCapture(main.Param.m_chara_status);
        main.CaptureCtx = m_chara_info.m_cap_ctx;
        // PartyIndex is always -1 here, unlike the other status variants, which take it from the
        // character info or the status.
        main.PartyIndex = -1;
        main.MenuMode = MenuMyCharaStatusScript.Mode.PartyIn;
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
