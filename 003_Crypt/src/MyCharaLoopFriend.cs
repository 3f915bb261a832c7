/*
 * Friend variant of the status screen. The status comes from the party list at the index in the
 * character info, or is null when that index is not below PartyNum. For example, index 3 with
 * three party members gives null, and CreateCapture then does nothing. The script is put in Friend
 * mode.
 */
using Common;
using System.Collections;
using UnityEngine;

// フレンドループ.
public class MyCharaLoopFriend : MyCharaLoopStatus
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
        CreateCapture(main.Param.m_chara_status);
        main.CaptureCtx = m_chara_info.m_cap_ctx;
        main.PartyIndex = m_chara_info.m_pt_idx;
        main.MenuMode = MenuMyCharaStatusScript.Mode.Friend;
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
        get
        {
            if (m_chara_info.m_pt_idx < PlayDataManager.PlayerData.PartyNum)
            {
                return PlayDataManager.PlayerData.PartyStatus[m_chara_info.m_pt_idx];
            }
            return null;
        }
    }
}
