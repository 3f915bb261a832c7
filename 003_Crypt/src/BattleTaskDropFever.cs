/*
 * Stages the drop-fever show as a battle task. The constructor ends the target's PIYORI status,
 * attaches a camera interpolator and starts the player walking to a point 5 units along its local
 * negative x axis. On its first call Begin detaches the camera from its parent, locks controls and
 * the battle menu, and requests the drop-fever menu prefab. On later calls it builds that menu
 * once the prefab has loaded. Loop runs MoveWait until the walk ends and the menu starts playing,
 * then waits for the menu to deactivate itself. End puts the camera back, reactivates the
 * characters and menus, and reports the drop fever to BattleManager.
 */
using UnityEngine;

/// <summary>
/// ドロップフィーバーのタスク
/// </summary>
public class BattleTaskDropFever : BattleTask
{
    delegate void MOVE_FUNC();

    BattleChara m_playerChara;
    Camera m_camera = null;
    Transform m_cameraRef = null;
    DoorCameraInterp m_Interp = null;
    MenuBattleDropFever m_drop_fever = null;
    MenuBattleTimeline m_time_line = null;
    MenuBattleMain m_main_menu = null;
    bool m_init_flg = false;

    uint m_hdlAct = 0;
    float m_fCntTime = 0;
    bool m_is_first = true;

    ushort m_enemy_level;
    SoundData m_sound_data;
    uint[] m_drop_item_list;
    int[][] m_encDropFeverInfo;

    /// <summary>
    /// The per-frame step that Loop runs until m_init_flg is set; Begin assigns MoveWait to it.
    /// </summary>
    MOVE_FUNC m_update_func = null;


    public BattleTaskDropFever(BattleChara _playerChara, BattleChara _btlChara, Camera _camera, MenuBattleDropFever _drop_fever,
                MenuBattleTimeline _time_line, MenuBattleMain _main_menu, ushort _enemy_level, uint[] _enemy_drop_item_list, int[][] _encDropFeverInfo)
        : base(TYPE.DROP_FEVER)
    {
        m_playerChara = _playerChara;
        m_btlChara = _btlChara;
        m_camera = _camera;
        m_time_line = _time_line;
        m_main_menu = _main_menu;
        m_enemy_level = _enemy_level;
        m_drop_item_list = _enemy_drop_item_list;
        m_encDropFeverInfo = _encDropFeverInfo;

        //ピョリを終了する
        m_btlChara.SetFlagStatus(BattleChara.FLAG.PIYORI, false);

        // The interpolator's target is the camera transform recorded here, before Begin moves the
        // camera, so End can blend back to it from wherever the show left the camera.
        m_Interp = m_camera.gameObject.AddComponent<DoorCameraInterp>();
        if (m_Interp)
        {
            m_Interp.SetToParam(m_camera.transform);
        }

        m_drop_fever = _drop_fever;

        // プレイヤーキャラのモーションを設定
        Vector3 pos = m_playerChara.transform.position + m_playerChara.transform.rotation * new Vector3(-5.0f, 0, 0);
        // Multiplying the offset by the player's rotation puts it in the player's own frame.
        // MoveWait later polls this action handle to see when the walk is over.
        m_hdlAct = m_playerChara.PlayMoveAction(pos, true, true);
    }

    /// <summary>
    /// ドロップ演出開始処理
    /// </summary>
    protected override bool Begin()
    {
        if (m_is_first)
        {
            // The original parent is kept in m_cameraRef and the camera moves up to the
            // grandparent, so it stops following that parent while the show runs; End reattaches
            // it.
            m_cameraRef = m_camera.transform.parent;
            m_camera.transform.parent = m_cameraRef.parent;

            //自動操作不可にする
            BattleManager.SetEnableMove(false);
            BattleManager.SetEnableCommand(false);

            MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenu);
            m_main_menu.SetStateDropFever();

            m_update_func = MoveWait;

            MenuResourceManager.LoadResource("MenuBattleDropFever", 0);

            // The first call always returns false. Later calls return true only after they have
            // built the menu from the loaded prefab.
            m_is_first = false;

        }
        else if (m_drop_fever == null && MenuResourceManager.IsLoadedResource("MenuBattleDropFever"))
        {
            GameObject obj = MenuResourceManager.CreateGameObject("MenuBattleDropFever");
            m_drop_fever = obj.GetComponent<MenuBattleDropFever>();
            // The menu is built hidden under the main menu's parent, and MoveWait activates it
            // once the walk is over.
            m_drop_fever.gameObject.transform.parent = m_main_menu.transform.parent;
            m_drop_fever.gameObject.SetActive(false);

            Debug.Log(m_drop_fever != null && m_main_menu != null);

            if (m_drop_fever != null && m_main_menu != null)
            {
                // Each item the menu reports is added to the main menu's obtained items with a
                // count of 1. The telop appears only when SetOtainItem returns true.
                m_drop_fever.OnGetItem = delegate (uint x)
                {
                    if (m_main_menu.SetOtainItem(x, 1))
                    {
                        m_main_menu.ShowObtainTelop(0.5f);
                    }
                };
            }

            // The prefab resource is released right after the instance is created.
            MenuResourceManager.RemoveResource("MenuBattleDropFever");

            return true;
        }

        return false;
    }

    /// <summary>
    /// ドロップ演出ループ処理
    /// </summary>
    protected override bool Loop()
    {
        //キャラ表示までの待ち合わせ
        if (!m_init_flg)
        {
            m_update_func();
        }
        else
        {
            // Once Play has succeeded, the menu deactivating its own GameObject marks the end of
            // the show.
            if (!m_drop_fever.gameObject.activeSelf)
            {
                m_drop_fever.End();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// ドロップ演出終了処理
    /// </summary>
    protected override bool End()
    {
        // Reattaching the camera to m_cameraRef puts it back in the hierarchy it had before Begin.
        m_camera.transform.parent = m_cameraRef;

        //カメラを戻す
        if (m_Interp)
        {
            m_Interp.SetFromParam(m_camera.transform);
            // Blends from the camera's current transform back to the one recorded in the
            // constructor.
            m_Interp.StartInterp(1, true);
        }

        BattleManager.SetAutoEnableMoveAndCommand(true);
        // Reverses the SetCharaActiveAll(false, true) call from MoveWait, and also activates the
        // GameObject of each enabled character.
        BattleManager.SetCharaActiveAll(true, false);
        BattleChara[] charas = BattleManager.GetEnableBattleCharaAll(true, false);
        if (charas != null)
        {
            foreach (BattleChara chara in charas)
            {
                chara.gameObject.SetActive(true);
            }
        }

        m_time_line.OpenPanel(false);
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.BattleMenu);
        GameManager.EnableUIControl();
        m_main_menu.ResetStateDropFever();
        m_btlChara.SetFlagStatus(BattleChara.FLAG.NORMAL, false);
        BattleManager.AddEventDropFever(0, 0);

        return true;
    }

    /// <summary>
    /// 戦闘演出用に一定間隔足踏みを待機する
    /// </summary>
    void WaitAnimation()
    {
        m_fCntTime += Time.deltaTime;
        if (m_fCntTime >= 1.0f)
        {
            BattleManager.SetAutoEnableMoveAndCommand(false);
            BattleManager.SetEnableCommand(false);
            BattleManager.SetEnableMove(false);
            m_update_func = MoveWait;
        }
    }

    /// <summary>
    /// 前進終了待ち
    /// </summary>
    void MoveWait()
    {
        // Polled every frame until the walk action started in the constructor has finished.
        if (m_playerChara.IsPlaying(m_hdlAct) == false)
        {
            m_time_line.ClosePanel(false);

            //それ以外のキャラをOFFにして、ドロップ管理キャラのみONにする
            BattleManager.SetCharaActiveAll(false, true);

            m_btlChara.gameObject.SetActive(true);
            m_drop_fever.gameObject.SetActive(true);

            m_drop_fever.Initialize(m_btlChara, m_camera.gameObject, m_enemy_level, m_sound_data, m_drop_item_list, m_encDropFeverInfo);

            // If Play returns false, m_init_flg stays false and this whole block, Initialize
            // included, runs again on the next frame.
            m_init_flg = m_drop_fever.Play();
        }
    }
}
