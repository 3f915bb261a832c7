/*
 * Status screen of the character menu and base for the friend, party and status-check variants. It
 * shows one character's status through MenuMyCharaStatusScript together with a capture image of
 * that character. SetCharaInfo must supply the character info before activation, because setup,
 * update and capture creation read it directly. The prefab is cached and only hidden between
 * activations. The screen can also switch to the character view or rune check loops, passing its
 * own loop id along.
 */
using Common;
using System.Collections;
using UnityEngine;

// ステータスループ.
public class MyCharaLoopStatus : MyCharaLoop
{
    //! キャラ情報.
    protected MenuMyChara.CharaInfo m_chara_info;
    //! 編集カウント.
    protected uint m_edit_count = 0;
    //! インスタンス.
    protected GameObject m_instance = null;

    // キャラ情報をセット.
    public void SetCharaInfo(MenuMyChara.CharaInfo _info)
    {
        m_chara_info = _info;
    }

    // セットアップ.
    public override void OnSetup()
    {
        base.OnSetup();
    }

    // 破棄前.
    public override void OnDestroy()
    {
        // The character info is released only here, so it lasts across activations until the loop
        // is destroyed.
        if (m_chara_info != null)
        {
            m_chara_info.Delete();
            m_chara_info = null;
        }
        base.OnDestroy();
    }

    //! 次のループに移行できるか.
    override protected bool IsEnableEnd
    {
        get
        {
            // Leaving is not allowed while the capture is still Prepare, meaning it has not run,
            // or while the status panel is loading.
            if (m_chara_info != null && m_chara_info.m_cap_ctx != null && m_chara_info.m_cap_ctx.status == EasyCapture.Status.Prepare)
            {
                return false;
            }
            // Past the Prepare check, the character model is moved back from the off-screen
            // position that OnUpdate gives it during Prepare.
            if (m_chara_info != null && m_chara_info.m_edit_chara != null)
            {
                m_chara_info.m_edit_chara.transform.localPosition = Vector3.zero;
            }

            MenuMyCharaStatusScript main = m_main_object.GetComponent<MenuMyCharaStatusScript>();
            if (main != null && main.MainStatus != null && main.MainStatus.IsLoading)
            {
                return false;
            }

            return true;
        }
    }

    // インスタンスの生成.
    protected override GameObject CreateMenuInstance(string _menu_id)
    {
        if (m_instance == null)
        {
            m_instance = CreateMenuResource(m_main.MenuIdTable[m_sub_menu]);
        }
        Utility.SetActive(m_instance, true);
        return m_instance;
    }
    // インスタンスの削除.
    protected override void DeleteMenuInstance(GameObject _instance)
    {
        if (m_instance != null)
        {
            Utility.SetActive(m_instance, false);
        }
    }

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
        // The party index comes from the character info. A negative index means CreateCapture
        // builds no capture.
        main.PartyIndex = m_chara_info.m_pt_idx;
        main.MenuMode = MenuMyCharaStatusScript.Mode.Player;
        return main.gameObject;
    }

    // メニューの構築処理.
    protected override IEnumerator BuildMenu()
    {
        return m_main_object.GetComponent<MenuMyCharaStatusScript>().BuildMenu();
    }

    // 更新処理.
    public override void OnUpdate()
    {
        base.OnUpdate();
        // Every frame, the model is kept at x = 1000 while its capture is in Prepare and at the
        // origin otherwise.
        if (m_chara_info.m_cap_ctx != null && m_chara_info.m_edit_chara != null)
        {
            if (m_chara_info.m_cap_ctx.status != EasyCapture.Status.Prepare)
            {
                m_chara_info.m_edit_chara.transform.localPosition = Vector3.zero;
            }
            else
            {
                m_chara_info.m_edit_chara.transform.localPosition = new Vector3(1000f, 0f);
            }
        }
    }

    // キャラ画像を構築.
    protected void CreateCapture(GDDCharaStatus _chara_status)
    {
        // A null status leaves the capture fields unchanged.
        if (_chara_status == null)
        {
            return;
        }
        if (m_chara_info.m_pt_idx < 0)
        {
            // 未所持.
        }
        else
        {
            // A party index of 0 or more selects the character slot to capture. For example,
            // m_pt_idx = 2 builds the capture context and fetches the character for slot 2.
            m_chara_info.m_cap_ctx = CharaManager.CreateMainCharaCtx(true, (uint)m_chara_info.m_pt_idx);
            m_chara_info.m_edit_chara = CharaManager.GetMainChara((uint)m_chara_info.m_pt_idx);
        }
    }

    //! ステータス.
    virtual protected GDDCharaStatus CharaStatus
    {
        get { return PlayDataManager.PlayerData.PlayerStatus; }
    }

    // キャラステータスの更新処理.
    public void OnUpdateCharaStatus()
    {
        // Refreshes the shown status and party index after the character info has changed. A
        // capture is built only if none exists yet, and the context is then handed to the script
        // again.
        MenuMyCharaStatusScript main = m_menu_instance.GetComponentInChildren<MenuMyCharaStatusScript>();
        if (main != null)
        {
            main.Param.m_chara_status = CharaStatus;
            main.PartyIndex = m_chara_info.m_pt_idx;
            if (m_chara_info.m_cap_ctx == null)
            {
                CreateCapture(main.Param.m_chara_status);
            }
            main.CaptureCtx = m_chara_info.m_cap_ctx;
        }
    }

    // キャラビューに遷移.
    public void OnChangeCharaView(MyCharaParam _param)
    {
        MyCharaLoopCharaView loop = m_main.Controller.GetLoop<MyCharaLoopCharaView>((int)MenuMyChara.SubMenu.CharaView);
        if (loop != null)
        {
            // The current loop id is passed along with the parameters and the model. The switch
            // happens even when the target loop is not found.
            loop.SetParam(_param, m_main.Controller.CurrentLoopId, m_chara_info.m_edit_chara);
        }
        int loop_id = (int)MenuMyChara.SubMenu.CharaView;
        m_main.Controller.ChangeLoop(loop_id, true);
    }

    // ルーンチェックに遷移.
    public void OnChangeRuneCheck(MyCharaParam _param)
    {
        MyCharaLoopRuneCheck loop = m_main.Controller.GetLoop<MyCharaLoopRuneCheck>((int)MenuMyChara.SubMenu.RuneCheck);
        if (loop != null)
        {
            // Same pattern as OnChangeCharaView, but without passing the character model.
            loop.SetParam(_param, m_main.Controller.CurrentLoopId);
        }
        int loop_id = (int)MenuMyChara.SubMenu.RuneCheck;
        m_main.Controller.ChangeLoop(loop_id, true);
    }
}
