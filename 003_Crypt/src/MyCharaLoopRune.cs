/*
 * Rune screen of the character menu. It keeps one prefab for the whole menu, shown and hidden
 * rather than destroyed, and sends skill and ability slot changes to the server at menu end. It
 * keeps copies of the eight skill and eight ability slot handles, tied to the job they were taken
 * for. RequestRuneChange sends each saved copy with the current slots and, on success, copies the
 * current slots over the saved ones.
 */
using Common;
using System;
using System.Collections;
using UnityEngine;

// ルーンループ.
public class MyCharaLoopRune : MyCharaLoop
{
    //! インスタンス.
    protected GameObject m_instance = null;

    //! セーブ用：スキルスロット.
    protected INVENTORY_HANDLE[] m_save_skill_slot;
    //! セーブ用：アビリティスロット.
    protected INVENTORY_HANDLE[] m_save_ability_slot;
    //! セーブ用：リセットしているジョブ.
    protected GameDataCommon.JOB m_save_cur_job;

    // セットアップ.
    public override void OnSetup()
    {
        base.OnSetup();
        ResetSavedRune();
    }

    // インスタンスの生成.
    protected override GameObject CreateMenuInstance(string _menu_id)
    {
        if (m_instance == null)
        {
            // The prefab is created only the first time. The id passed in is not used; the id is
            // looked up again from MenuIdTable with this loop's sub-menu.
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
            // Only hides the cached prefab, so the next activation reuses it.
            Utility.SetActive(m_instance, false);
        }
    }

    // メインオブジェクトのセットアップ.
    protected override GameObject SetupMainObject()
    {
        MenuMyCharaRune main = m_menu_instance.GetComponentInChildren<MenuMyCharaRune>();
        main.MyChara = m_main;
        main.Param = new MyCharaParam
        {
            m_chara_status = PlayDataManager.PlayerData.PlayerStatus,
        };
        main.MenuMode = MenuMyCharaRune.Mode.Player;
        // Called at each setup, but the saved copies only change when the job differs from the
        // saved one.
        ResetSavedRune();
        return main.gameObject;
    }

    // メニューの構築処理.
    protected override IEnumerator BuildMenu()
    {
        return m_main_object.GetComponent<MenuMyCharaRune>().BuildMenu();
    }

    // メニュー終了通信待ち.
    protected override IEnumerator MenuEndNetwork()
    {
        // During a talk event nothing is sent and the edit flags stay set.
        if (PlayDataManager.IsRunningTalkEventFlg)
        {
            yield break;
        }
        bool is_wait = true;
        LoopCoroutine(
            RequestRuneChange(
            () =>
            {
                is_wait = false;
            }
            ));
        while (is_wait)
        {
            yield return null;
        }
    }

    // ルーン変更要求.
    public IEnumerator RequestRuneChange(Action _dlg)
    {
        GDDPlayerData.EquipHandle equip_handle = PlayDataManager.PlayerData.CurEquipHandle;
        // With no current equipment handle, the callback still runs, so the waiting caller can
        // continue.
        if (equip_handle == null)
        {
            if (_dlg != null)
            {
                _dlg();
            }
            yield break;
        }

        // スキルスロット変更要求.
        if (m_main.IsEditSkill)
        {
            bool is_wait = true;
            bool result = false;
            // The saved slots go as the old state and the handle's slots as the new one. This
            // coroutine runs on the menu object rather than through LoopCoroutine.
            m_main.StartCoroutine(
                MenuGameDataUtil.SendRuneEquipCoroutine(
                    Net.ApiCommonData.RuneType.Skill,
                    m_save_skill_slot,
                    equip_handle.skill_slot,
                    (b) =>
                    {
                        result = b;
                        is_wait = false;
                    }
                    ));
            while (is_wait)
            {
                yield return null;
            }
            if (!result)
            {
                // On failure, the title return is started and this coroutine yields forever, so
                // the callback is never called.
                m_main.StartCoroutine(MenuGameDataUtil.ReturnToTitle());
                while (true)
                {
                    yield return null;
                }
            }
            // After a successful send, the saved copy is brought up to date, so a later send
            // compares against the slots just sent.
            Array.Copy(equip_handle.skill_slot, m_save_skill_slot, 8);
            m_main.IsEditSkill = false;
        }
        // アビリティスロット変更要求.
        if (m_main.IsEditAbility)
        {
            bool is_wait = true;
            bool result = false;
            m_main.StartCoroutine(
                MenuGameDataUtil.SendRuneEquipCoroutine(
                    Net.ApiCommonData.RuneType.Ability,
                    m_save_ability_slot,
                    equip_handle.ability_slot,
                    (b) =>
                    {
                        result = b;
                        is_wait = false;
                    }
                    ));
            while (is_wait)
            {
                yield return null;
            }
            if (!result)
            {
                m_main.StartCoroutine(MenuGameDataUtil.ReturnToTitle());
                while (true)
                {
                    yield return null;
                }
            }
            Array.Copy(equip_handle.ability_slot, m_save_ability_slot, 8);
            m_main.IsEditAbility = false;
        }
        // 現在のジョブを保存.
        {
            // Recording the current job makes the next ResetSavedRune keep these copies unless the
            // job has changed since.
            m_save_cur_job = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
        }

        if (_dlg != null)
        {
            _dlg();
        }
    }

    // セーブ用スロットをリセット.
    protected void ResetSavedRune()
    {
        GDDPlayerData.EquipHandle equip_handle = PlayDataManager.PlayerData.CurEquipHandle;
        GameDataCommon.JOB job_id = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
        // The copies are refreshed only when a handle exists and the job differs from
        // m_save_cur_job. With the same job, the existing copies are kept.
        if (equip_handle != null && job_id != m_save_cur_job)
        {
            // Both arrays hold exactly eight handles, and Array.Copy takes the first eight entries
            // of each slot array.
            m_save_skill_slot = new INVENTORY_HANDLE[8];
            Array.Copy(equip_handle.skill_slot, m_save_skill_slot, 8);
            m_save_ability_slot = new INVENTORY_HANDLE[8];
            Array.Copy(equip_handle.ability_slot, m_save_ability_slot, 8);
            m_save_cur_job = job_id;
        }
    }
}
