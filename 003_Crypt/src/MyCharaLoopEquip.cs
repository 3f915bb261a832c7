/*
 * Equipment screen of the character menu. It wires Equip2Script to the player's status and holds
 * the leave check until the job change, loading and character capture are done. At menu end it
 * sends equipment and mount changes to the server. ResetRide snapshots the mount item and ride
 * type, and MenuEndNetwork compares the snapshot with current player data to decide which requests
 * to send. OnStart clears the capture and job-change flags, so each start runs those checks
 * afresh.
 */
using Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 装備ループ.
public class MyCharaLoopEquip : MyCharaLoop
{
    //! キャプチャしてるか.
    protected bool m_is_captured = false;
    //! 初回のジョブチェンジを行ったか.
    protected bool m_is_job_change_init = false;
    //! ジョブチェンジ中か.
    protected bool m_is_job_changing = false;

    //! 保存用騎獣アイテムID.
    protected uint m_ride_item;
    //! 保存用騎獣タイプID.
    protected GDSRideConfig.RideType m_ride_type;

    // セットアップ.
    public override void OnSetup()
    {
        // The mount snapshot is taken here and again in SetupMainObject. Changes at menu end are
        // measured against the latest snapshot.
        ResetRide();
        base.OnSetup();
    }

    // メインオブジェクトのセットアップ.
    protected override GameObject SetupMainObject()
    {
        Equip2Script main = m_menu_instance.GetComponentInChildren<Equip2Script>();
        main.MyChara = m_main;
        // The equipment screen always edits the player's own status.
        main.Param = new MyCharaParam
        {
            m_chara_status = PlayDataManager.PlayerData.PlayerStatus,
        };
        // Re-snapshotting here means only mount changes made while this prefab is shown count at
        // menu end.
        ResetRide();
        return main.gameObject;        
    }

    // メニューの構築処理.
    protected override IEnumerator BuildMenu()
    {
        return m_main_object.GetComponent<Equip2Script>().BuildMenu();
    }

    // 開始時.
    public override void OnStart()
    {
        m_is_captured = false;
        m_is_job_changing = false;
        m_is_job_change_init = false;
        base.OnStart();
    }

    // 終了時.
    public override void OnEnd()
    {
        base.OnEnd();
    }

    // メニュー終了通信待ち.
    protected override IEnumerator MenuEndNetwork()
    {
        // While a talk event is running, the equipment change is only flagged and the coroutine
        // ends, so the mount handling below is skipped too.
        if (m_main.IsEditChara)
        {
            if (PlayDataManager.IsRunningTalkEventFlg)
            {
                PlayDataManager.IsChangeEquipFlg = true;
                yield break;
            }

            // サーバーへ送信.
            bool request_success = false;
            bool is_wait = true;
            LoopCoroutine(MenuGameDataUtil.SendChangeEquipCoroutine(
                (b) =>
                {
                    request_success = b;
                    is_wait = false;
                }));
            while (is_wait)
            {
                yield return null;
            }
            // A failed send starts the return to the title and then yields forever, so
            // RunMyCharaEnd never reaches the end callback.
            if (!request_success)
            {
                LoopCoroutine(MenuGameDataUtil.ReturnToTitle());
                while (true)
                {
                    yield return null;
                }
            }
        }

        if (m_main.IsEditRide)
        {
            // When the mount item differs from the snapshot, a mount change request is sent. A
            // failure is handled the same way as an equipment failure.
            if (m_ride_item != PlayDataManager.PlayerData.MountItem)
            {
                bool is_wait = true;
                bool result = false;
                LoopCoroutine(MenuGameDataUtil.RequestRideChangeToNetwork(
                    (b) =>
                    {
                        is_wait = false;
                        result = b;
                    }));
                while (is_wait)
                {
                    yield return null;
                }
                if (!result)
                {
                    LoopCoroutine(MenuGameDataUtil.ReturnToTitle());
                    while (true)
                    {
                        yield return null;
                    }
                }
            }
            if (m_ride_type != PlayDataManager.PlayerData.RideType)
            {
                // 騎乗 or 解除リクエスト.
                bool is_wait = true;
                bool result = false;
                // When the ride type has changed, the current IsRide state decides between a
                // ride-on request and a get-off request.
                if (PlayDataManager.PlayerData.IsRide)
                {
                    Net.VehicleStoredAction.ResponseParam_ride_on res = null;
                    LoopCoroutine(MenuGameDataUtil.RequestRideOnToNetwork((x) =>
                    {
                        is_wait = false;
                        res = x;
                    }));
                    if (res != null)
                    {
                        result = res.is_ok;
                    }
                }
                else
                {
                    Net.VehicleStoredAction.ResponseParam_get_off res = null;
                    LoopCoroutine(MenuGameDataUtil.RequestGetOffToNetwork((x) =>
                    {
                        is_wait = false;
                        res = x;
                    }));
                    if (res != null)
                    {
                        result = res.is_ok;
                    }
                }
                while (is_wait)
                {
                    yield return null;
                }
            }
            // Afterwards the snapshot matches current data and the edit flag is cleared, so a
            // later pass sends no mount requests.
            ResetRide();
            m_main.IsEditRide = false;
        }
    }

    //! 次のループに移行できるか.
    override protected bool IsEnableEnd
    {
        get
        {
            Equip2Script main = m_main_object.GetComponent<Equip2Script>();
            if (main == null)
            {
                return true;
            }
            // ジョブ選択.
            if (main.MenuMode == Equip2Script.Mode.JobSelect && !m_is_job_change_init)
            {
                // The first poll that sees job-select mode starts the job change exactly once.
                // m_is_job_changing then keeps the getter returning false until the change's
                // callback runs.
                m_is_job_change_init = true;
                m_is_job_changing = true;
                main.RequestJobChange(() =>
                {
                    m_is_job_changing = false;
                });
            }
            if (m_is_job_changing)
            {
                return false;
            }

            if (main.IsLoading)
            {
                return false;
            }

            if (m_main.IsEditChara && !m_is_captured)
            {
                // When the character was edited, a capture is requested once. The getter then
                // returns false until the capture context is Usable, while a missing context does
                // not block.
                main.CaptureChara();
                m_is_captured = true;
            }
            if (m_is_captured)
            {
                EasyCapCtx ctx = CharaManager.GetMainCharaCapCtx(true, 0);
                if (ctx != null && ctx.status != EasyCapture.Status.Usable)
                {
                    return false;
                }
            }
            EditChara chara = CharaManager.GetMainChara(0);
            if (chara != null)
            {
                // Once every check has passed, the main character object is hidden.
                Utility.SetActive(chara, false);
            }

            return true;
        }
    }

    // 騎獣のリセット.
    protected void ResetRide()
    {
        m_ride_item = PlayDataManager.PlayerData.MountItem;
        m_ride_type = PlayDataManager.PlayerData.RideType;
    }
}
