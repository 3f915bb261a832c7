/*
 * Holds the field menu's data types and the coroutines that run its larger field events. The small
 * serializable classes carry per-object state: name plates, movement and event parameters, point
 * visits, shuffled item and player points, spawned field objects and scene-change data.
 * EventWorldShuffle fetches new shuffle data, locks the menus, plays the shuffle presentation
 * while the field is hidden, rebuilds the boss, item and player points, and then restores menus
 * and input. The grand boss menu, NPC talk and auto-move coroutines follow the same pattern: load
 * resources, hide or lock the field, wait for the presentation, then restore. Four field roots
 * (m_FieldRoot, m_bug, m_StatusRoot, m_light_data) are always hidden and shown together. Menu
 * masks are disabled and reset in matching pairs.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// フィールドメニュー
/// </summary>
public partial class FieldScript : MenuManagerBase
{
    /// <summary>
    /// Serializable so it can be edited in the inspector. The string fields start empty rather than
    /// null, and the offset starts at zero.
    /// </summary>
    [Serializable]
    public class NamePlateInfo
    {
        public IconType m_type;
        public string m_id = string.Empty;
        public string m_name = string.Empty;
        public Vector3 m_offset = Vector3.zero;
    }

    /// <summary>
    /// Movement and event state for one field object. It is handed as-is to a PlaceEvent's check
    /// function and to its coroutine function.
    /// </summary>
    [Serializable]
    public class EventParam
    {
        public GameObject m_obj = null;
        public int m_move_cnt = 0;
        public int m_move_num = 0;
        public bool m_move_last = false;
        public FieldButton[] m_move_buttons;
        public bool m_is_move_end = false;
        public bool m_is_save_route = false;
        public bool m_is_stamina_check = true;

        /// <summary>
        /// Builds a parameter set for an object that is not mid-route. The counters are zero and
        /// there are no move buttons. Both m_move_last and m_is_move_end are true, so it reads as a
        /// finished last step. Route saving is off and the stamina check is on. _obj is stored
        /// without any null check.
        /// </summary>
        public static EventParam GetCurrentParam(GameObject _obj)
        {
            var param = new EventParam();
            param.m_obj = _obj;
            param.m_move_cnt = 0;
            param.m_move_num = 0;
            param.m_move_last = true;
            param.m_move_buttons = null;
            param.m_is_move_end = true;
            param.m_is_save_route = false;
            param.m_is_stamina_check = true;
            return param;
        }
    }
    /// <summary>
    /// プレイヤー移動パラメータ
    /// </summary>
    [Serializable]
    public struct MoveParam
    {
        /// <summary>
        /// Because this is a struct, a plain new MoveParam leaves the touch pattern at its enum
        /// default and the stamina check false.
        /// </summary>
        public TouchPattern m_touch_pattern;
        public bool m_is_check_stamina;

        /// <summary>
        /// デフォルトのパラメータを取得
        /// </summary>
        /// <returns>デフォルトパラメータ</returns>
        public static MoveParam GetDefault()
        {
            // GetDefault differs from new MoveParam() only by turning the stamina check on.
            var param = new MoveParam();
            param.m_is_check_stamina = true;
            return param;
        }
    }

    /// <summary>
    /// ポイント訪問状態
    /// </summary>
    [Serializable]
    public class PointState
    {
        /// <summary>
        /// A new PointState counts as not visited and has an empty id.
        /// </summary>
        public bool m_is_visit = false;
        public string m_id = string.Empty;
    }

    /// <summary>
    /// 場所イベント
    /// </summary>
    private class PlaceEvent
    {
        /// <summary>
        /// Pairs an event type with two functions over the same EventParam. One returns a bool; the
        /// other returns an IEnumerator to run as a coroutine.
        /// </summary>
        public PlaceEventType m_event_type;
        public Func<EventParam, bool> m_check_func;
        public Func<EventParam, IEnumerator> m_secence_func;

        public PlaceEvent(PlaceEventType _type, Func<EventParam, bool> _check_func, Func<EventParam, IEnumerator> _secence_func)
        {
            m_event_type = _type;
            m_check_func = _check_func;
            m_secence_func = _secence_func;
        }
    }

    //シャッフル状態格納用クラス
    public class ItemIconPointInfo
    {
        public string m_name; //名前
        public Vector3 m_pos; //位置
        public bool m_get_flg; //取れたか
        public int m_icon_type;//アイテムの取得砂に使用
        public int m_param;//アイテムの取得砂に使用
        public int m_net_obj_id;//アイテムの取得成功時に使用

        //使用するID一覧設定用
        public uint[] m_item_table;

        /// <summary>
        /// Starts at -1 when no specific pick type has been set.
        /// </summary>
        public int m_net_obj_pick_type = -1;   // ユーザーが特定の種類のアイテムを拾う必要がある場合そのタイプ
    }

    //シャッフル状態格納用クラス
    public class PlayerPointInfo
    {
        public string m_player_id; //プロフィール読み込み用 プレイヤーID
        public string m_name; //名前
        public Vector3 m_pos; //位置
        public bool m_get_flg; //取れたか
        public bool m_item_get_flg; //指定したアイテムをもっていたら
        public int m_player_idx; //モデル作成用
        public string m_player_message; //プレイヤーが持っているメッセージ
        public GDDCharaStatus m_status; //ステータス管理用クラス
        public int m_net_obj_id; //アイテムの取得成功時に使用

        public int m_ride_obj_id; //搭乗するときに必要なオブジェクトID
    }

    /// <summary>
    /// フィールドオブジェクト情報
    /// </summary>
    public class FieldObjectInfo
    {
        /// <summary>
        /// Ties one field config entry to the GameObjects spawned for it. ResetMapObject and
        /// SetChangeDaimasekiMenu reach these entries through m_field_obj_info.
        /// </summary>
        public GDSFieldConfig.FieldObject field_obj_cfg;
        public GameObject icon_obj;
        public GameObject name_plate_obj;
        public GameObject eff_obj;
        public GameObject npc_chara_obj;
        public GDSFieldConfig.FieldNPCParam npc_param;
    }

    #region Function

    public partial class ChangeSceneParam
    {
        /// <summary>
        /// A plain public data holder with field defaults. Being partial, it may gain more members
        /// elsewhere in the class.
        /// </summary>
        public Int32 next_scene;
        public uint map_id;
        public UInt64 encount_id;
        public Boolean is_event_battle;
        public int drop_item_enemy_idx;
        public BattleManager.SetupParam.ENC_ENEMY_INFO[] ecount_enemys;
        public BattleManager.SetupParam.ENC_DROP_ITEM_INFO[] ecount_items;
        public BattleManager.SetupParam.ENC_TUDURA_ITEM_INFO ecount_tudura_item;
        public BattleManager.SetupParam.ENC_BOOST_MULTI_INFO ecount_boosts;
        public BattleManager.SetupParam.ENC_ROULETTE_INFO ecount_fairy_roulette;
        public DungeonType dug_type;
    };

    /// <summary>
    /// ワールドシャッフルイベント
    /// </summary>
    /// <returns></returns>
    private IEnumerator EventWorldShuffle()
    {

        // Runs the whole world shuffle. In order: server refresh, menu lock, blur, fade out, save,
        // point rebuild, presentation, wait for a touch, fade in, completion message, then unlock.
        // If the fetch fails, it unlocks and exits before any presentation.
        UnityEngine.Debug.Log("WorldShuffle!!");

        //操作カード受け付けないようにする
        GameManager.DisableUIControl();

        // is_end is set by the callback whatever the outcome. is_succsess is set only by a good
        // shuffle response. A failed ticket list alone shows the retry message but does not stop
        // the shuffle.
        bool is_end = false;
        bool is_succsess = false;

        { // ワールドシャッフル情報を更新する
            // Both results arrive through this callback, which writes straight into
            // PlayDataManager.PlayerData.
            yield return CoroutineInstance.StartCoroutine(MenuGameDataUtil.NetRequestWorldShuffleInfo(
            (Net.WorldShuffleStoredAction.ResponseParam_shuffle res, Net.GrandBossStoredAction.ResponseParam_ticket_list res_ticket) =>
            {
                Boolean bResult = true;
                if (res != null && res.is_ok)
                {
                    PlayDataManager.PlayerData.WorldShuffleInfo = res.info;
                    Debug.Log("Success:" + res.info.seed);
                    is_succsess = true;
                }
                else
                {
                    bResult = false;
                }
                if (res_ticket != null && res_ticket.is_ok) PlayDataManager.PlayerData.SetGrandBossTicketList(res_ticket.tickets);
                else
                {
                    bResult = false;
                }
                if( !bResult)
                {
                    // The retry message appears if either the shuffle or the ticket request fails.
                    NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
                }
                is_end = true;
            }));
        }

        // bIsBugMode is true when the whole submenu group is already ShowButDisable. In that case
        // this method neither disables those menus nor re-enables them later, so it leaves that
        // state untouched.
        Boolean bIsBugMode = (MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.SubMenuMain
            | MenuStateCtrl.MenuMask.SubMenuMyChara
            | MenuStateCtrl.MenuMask.SubMenuProp
            | MenuStateCtrl.MenuMask.SubMenuMake
            | MenuStateCtrl.MenuMask.SubMenuMyHome
            | MenuStateCtrl.MenuMask.SubMenuBack
            | MenuStateCtrl.MenuMask.SubMenuReturn
            | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
            | MenuStateCtrl.MenuMask.FieldCamp
            | MenuStateCtrl.MenuMask.FieldMenuSubSearch
            | MenuStateCtrl.MenuMask.FieldMenuSubHeal
            | MenuStateCtrl.MenuMask.FieldMenuSubShop
            | MenuStateCtrl.MenuMask.FieldMenuSubTicket
            | MenuStateCtrl.MenuMask.FieldMenuSubBanner) == MenuStateCtrl.MenuState.ShowButDisable);

        // メニュー操作不能
        if (!bIsBugMode) { MenuStateCtrl.SetMenuStateDisable(
               MenuStateCtrl.MenuMask.SubMenuMain
             | MenuStateCtrl.MenuMask.SubMenuMyChara
             | MenuStateCtrl.MenuMask.SubMenuProp
             | MenuStateCtrl.MenuMask.SubMenuMake
             | MenuStateCtrl.MenuMask.SubMenuMyHome
             | MenuStateCtrl.MenuMask.SubMenuBack
             | MenuStateCtrl.MenuMask.SubMenuReturn
             | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
             | MenuStateCtrl.MenuMask.FieldCamp
             | MenuStateCtrl.MenuMask.FieldMenuSubSearch
             | MenuStateCtrl.MenuMask.FieldMenuSubHeal
             | MenuStateCtrl.MenuMask.FieldMenuSubShop
             | MenuStateCtrl.MenuMask.FieldMenuSubTicket
             | MenuStateCtrl.MenuMask.FieldMenuSubBanner
           );
        }
        // FieldMenu is disabled whatever bIsBugMode is. It is reset on both the failure exit and
        // the normal end.
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.FieldMenu);

        // Fixed one-second pause, then a wait until SoundManager stops popping, then a wait until
        // the callback has set is_end.
        yield return m_coroutiner.StartWaitForSeconds(1.0f);

        // ポップが閉じるまで待つ
        while (SoundManager.IsPoping())
            yield return null;

        // 通信終了まで待つ
        while( !is_end)
        {
            yield return null;
        }

        // 取得失敗した
        if( !is_succsess)
        {
            // Failure path: set the shuffle flags, undo exactly the locks taken above, give input
            // back and stop.
            m_shuffle_flg = false;
            m_reset_shuffle_flg = true;
            MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.FieldMenu);
            if (!bIsBugMode) { MenuStateCtrl.ResetMenuStateDisable(
                   MenuStateCtrl.MenuMask.SubMenuMain
                 | MenuStateCtrl.MenuMask.SubMenuMyChara
                 | MenuStateCtrl.MenuMask.SubMenuProp
                 | MenuStateCtrl.MenuMask.SubMenuMake
                 | MenuStateCtrl.MenuMask.SubMenuMyHome
                 | MenuStateCtrl.MenuMask.SubMenuBack
                 | MenuStateCtrl.MenuMask.SubMenuReturn
                 | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
                 | MenuStateCtrl.MenuMask.FieldCamp
                 | MenuStateCtrl.MenuMask.FieldMenuSubSearch
                 | MenuStateCtrl.MenuMask.FieldMenuSubHeal
                 | MenuStateCtrl.MenuMask.FieldMenuSubShop
                 | MenuStateCtrl.MenuMask.FieldMenuSubTicket
                 | MenuStateCtrl.MenuMask.FieldMenuSubBanner
               );
            }
            GameManager.EnableUIControl();
            yield break;
        }

        // ブラーがかかる
        yield return m_coroutiner.StartChild(this.StartBlur(m_now_button.gameObject, m_SecTreasureEncountBlur, BlurUIScript.BlurType.TresureEncount)); // 演出終了まで待つ
        // The blur has already finished at this point, because the StartChild yield waits for it.
        m_is_move_cansel = true;

        // ワールドシャッフルフラグをリセット
        ResetWorldShuffleFlg();

        // シャッフル演出開始
        if (m_FieldRoot) { m_FieldRoot.SetActive(false); }
        if (m_bug) { m_bug.gameObject.SetActive(false); }
        if (m_StatusRoot) { m_StatusRoot.SetActive(false); }
        if (m_light_data) { m_light_data.enabled = false; }
        DeleteRoute();
        NoticeBanner.SwitchActive(false, false);
        MenuMainStatus.DisableMenu();
        ControlMessage.Close();
        m_WorldShuffleEvent.gameObject.SetActive(true);
        m_WorldShuffleEvent.Initialize();

        // 1フレ遅らせないと、フォグがかかって いない句
        yield return null;

        // Polls IsFading, because FadeOut itself does not block.
        m_WorldShuffleEvent.FadeOut(1f);
        while (m_WorldShuffleEvent.IsFading)
        {
            yield return null;
        }

        // Saves after WorldShuffleInfo was written to PlayerData, so the new shuffle is stored
        // before the points are rebuilt from it.
        PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);

        // The field is shown again while Play runs and the grand boss, item and player points are
        // recreated.
        if (m_FieldRoot) { m_FieldRoot.SetActive(true); }
        if (m_bug) { m_bug.gameObject.SetActive(true); }
        if (m_StatusRoot) { m_StatusRoot.SetActive(true); }
        if (m_light_data) { m_light_data.enabled = true; }
        m_WorldShuffleEvent.Play();
        CreateGrandBossPoint();
        CreateItemIconPoint();

        // The player slot count shrinks by the number of NPC icons. For example, one NPC icon
        // gives 3 - 1 = 2 player points, and no icon array gives 3.
        int player_num = 3;
        int npc_num = m_field_npc_icons == null ? 0 : m_field_npc_icons.Length;
        CoroutineInstance.StartCoroutine(CreateFieldPlayerPoint(player_num - npc_num, false));

        //キャラデータが必要なため
        while ( !m_is_create_field_player_point || !m_is_create_grand_boss)
        {
            yield return null;
        }

        while (m_WorldShuffleEvent.IsPlaying)
        {
            yield return null;
        }

        //グランドボスがいない場合はアイコン消す
        if (m_map_monster == null)
        {
            HideGrabossStillAppearSprite();
        }

        // The ticket button is enabled only when the stored ticket list is non-null and has at
        // least one entry.
        if (PlayDataManager.PlayerData.GrandBossTicketList != null && PlayDataManager.PlayerData.GrandBossTicketList.Length > 0)
        {
            m_field_menu_sub.IsEnableTicket = true;
        }
        else 
        {
            m_field_menu_sub.IsEnableTicket = false;
        }

        // The field is hidden again and input is enabled, so that WaitTouchPlay can receive the
        // touch that ends it.
        if (m_FieldRoot) { m_FieldRoot.SetActive(false); }
        if (m_bug) { m_bug.gameObject.SetActive(false); }
        if (m_StatusRoot) { m_StatusRoot.SetActive(false); }
        if (m_light_data) { m_light_data.enabled = false; }
        GameManager.EnableUIControl();
        m_WorldShuffleEvent.WaitTouchPlay();

        while (m_WorldShuffleEvent.IsWaitTouch)
        {
            yield return null;
        }

        MenuFade.SetActiveBlurFade(false);

        // カメラキャプチャを削除
        var camera_cap = m_FieldCamera.GetComponent<CameraCapture>();
        if(camera_cap != null)
        {
            camera_cap.DeleteTexture();
        }

        // Input stays off during the fade-in and the message, and is enabled again near the end.
        GameManager.DisableUIControl();

        if (m_FieldRoot) { m_FieldRoot.SetActive(true); }
        if (m_light_data) { m_light_data.enabled = true; }
        if (m_bug) { m_bug.gameObject.SetActive(true); }
        if (m_StatusRoot) { m_StatusRoot.SetActive(true); }
        MenuMainStatus.EnableMenu();

        // プレイヤーの見た目を更新
        m_move_player.UpdatePlayerChara();

        m_WorldShuffleEvent.FadeIn(0.5f);
        while (m_WorldShuffleEvent.IsFading)
        {
            yield return null;
        }
        m_WorldShuffleEvent.gameObject.SetActive(false);
        m_MessageWindow.SetActive(true);
        // The message window starts from a faded-out state before its text and position are
        // changed.
        Common.Enumerator.RunEnumerator(Common.Enumerator.WidgetFade<UIWidget>(m_MessageWindow, 0f, 0f, 0f));

        //ワールドシャッフル終わったときのメッセージを別で作る
        UILabel label = m_MessageWindow.GetComponentInChildren<UILabel>();
        UISprite window = m_MessageWindow.GetComponentInChildren<UISprite>();
        label.text = GameDataManager.SystemText.SearchTextString("field_menu_world_shuffle");
        // The original position is stored so the 300-unit upward shift is undone after the message
        // fades out.
        Vector3 old_pos_window = m_MessageWindow.transform.localPosition;

        m_MessageWindow.transform.localPosition += Vector3.up * 300.0f;

        yield return m_coroutiner.StartChild(Common.Enumerator.WidgetFade<UIWidget>(m_MessageWindow, 1f, 0.25f, 0f));
        SoundUtil.PlaySE("se_fld_world_shaffle");

        var next_icon = MenuResourceManager.CreateGameObject<MenuNextIcon>("NextIcon");
        if (next_icon != null)
        {
            next_icon.gameObject.SetActive(true);
            // The next icon goes below the window's position, offset by half of the window
            // sprite's y scale.
            Vector3 next_icon_pos = m_MessageWindow.transform.localPosition + new Vector3(0f, -(window.transform.localScale.y * 0.5f));
            yield return m_coroutiner.StartChild(next_icon.Play(this.gameObject.transform.parent, next_icon_pos));
        }

        // Mirrors the locks taken at the start, again skipping the submenu group when bIsBugMode
        // is set.
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.FieldMenu);
        if (!bIsBugMode) { MenuStateCtrl.ResetMenuStateDisable(
               MenuStateCtrl.MenuMask.SubMenuMain
             | MenuStateCtrl.MenuMask.SubMenuMyChara
             | MenuStateCtrl.MenuMask.SubMenuProp
             | MenuStateCtrl.MenuMask.SubMenuMake
             | MenuStateCtrl.MenuMask.SubMenuMyHome
             | MenuStateCtrl.MenuMask.SubMenuBack
             | MenuStateCtrl.MenuMask.SubMenuReturn
             | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
             | MenuStateCtrl.MenuMask.FieldCamp
             | MenuStateCtrl.MenuMask.FieldMenuSubSearch
             | MenuStateCtrl.MenuMask.FieldMenuSubHeal
             | MenuStateCtrl.MenuMask.FieldMenuSubShop
             | MenuStateCtrl.MenuMask.FieldMenuSubTicket
             | MenuStateCtrl.MenuMask.FieldMenuSubBanner

           ); }

        NoticeBanner.SwitchActiveLastState();
        m_move_player.UpdatePlayerAnime();

        SoundManager.PauseBGM(false);

        GameManager.EnableUIControl();

        // Fades the message out, hides it, and restores its position for later users of
        // m_MessageWindow.
        yield return m_coroutiner.StartChild(Common.Enumerator.WidgetFade<UIWidget>(m_MessageWindow, 0f, 0.25f, 0f));
        m_MessageWindow.SetActive(false);
        m_MessageWindow.transform.localPosition = old_pos_window;
    }

    /// <summary>
    /// グランドボスメニュー開始
    /// </summary>
    /// <param name="_enc_id"></param>
    /// <returns></returns>
    private IEnumerator RunGrandBossMenu(UInt64 _enc_id)
    {
        // メニューリソースの読み込みを開始
        MenuResourceManager.LoadResource("FieldGroundBoss");
        // 読み込みが完了するまで待つ
        while (MenuResourceManager.IsLoadedResource("FieldGroundBoss") == false)
        {
            // Polls once per frame until the FieldGroundBoss resource reports loaded.
            yield return null;
        }
        // メニューリソースからゲームオブジェクトを生成
        m_field_grand_boss = MenuResourceManager.CreateGameObject<FieldGroundBoss>("FieldGroundBoss");
        // The boss menu is parented next to this menu and given the UI root as its field root.
        m_field_grand_boss.transform.parent = base.transform.parent;
        m_field_grand_boss.FieldRoot = m_UIRoot.gameObject;
        //不要になったので削除
        MenuResourceManager.RemoveResource("FieldGroundBoss");

        var status_list = new List<GDDCharaStatus>();
        var info = PlayDataManager.PlayerData.WorldShuffleInfo;
        // Only NPC shuffle objects with a non-empty character name and a non-null item in the
        // first converted equip slot become friend statuses. Entries that fail either test are
        // skipped.
        foreach (var obj in info.objects)
        {
            if (obj.type == Net.ApiCommonData.WorldShuffleObjectType.Npc)
            {
                bool equip_is_ok =
                    obj.npc.equip_info.equip_list != null &&
                    !obj.npc.equip_info.equip_list[(int)GDDCharaStatus.EQUIP_PARTS_CONV_TABLE[0]].IsNullObject;
                if (!string.IsNullOrEmpty(obj.npc.avatar_info.char_name) && equip_is_ok)
                {
                    GDDCharaStatus status = PlayDataManager.PlayerData.CreateCharaStatus();
                    status.SetByNetInfo(obj.npc, true);
                    status_list.Add(status);
                }
            }
        }

        // Fallback values used when no map monster exists. In that case obj_id stays 0 and the
        // boss code matches the fallback param id.
        uint param_id = 30080100;
        byte lv = 35;
        var obj_id = 0;
        var boss_cd = (uint)30080100;
        if (m_map_monster != null)
        {
            param_id = m_map_monster.MonsterParamId;
            lv = (byte)m_map_monster.MonsterLv;
            obj_id = m_map_monster.WorldShuffleObjID;
            boss_cd = m_map_monster.BossCd;
        }
        // The menu is given the encount data's param id and level, not the raw values chosen
        // above.
        GDSEncountConfig.EncountData enc_data = GameDataManager.EncountConfig.SearchEncountDataFromEnemy(_enc_id, param_id, lv);

        // Input is enabled while the boss menu plays. FieldPoint is locked in its place, and both
        // are swapped back once IsPlaying ends.
        GameManager.EnableUIControl();
        // この演出はうちで操作禁止を入れるのでもどす
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.FieldPoint);
        m_field_grand_boss.Play(new FieldGroundBoss.Param
        {
            m_enc_id = _enc_id,
            m_param_id = enc_data.param_id,
            m_lv = enc_data.param_lv,
            m_friend_status_list = status_list.ToArray(),
            m_obj_id = (uint)obj_id,
            m_boss_cd = boss_cd,
        });
        while (m_field_grand_boss.IsPlaying)
        {
            yield return null;
        }
        MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.FieldPoint);
        GameManager.DisableUIControl();

        // 戦闘開始選択だったら
        if (m_field_grand_boss.Result == FieldGroundBoss.MenuResult.Battle)
        {
            // 戦闘開始フラグを立てる
            m_is_encount_grand_boss = true;
        }
        // バックキー
        else
        {
            GameObject.Destroy(m_field_grand_boss.gameObject);
            m_field_grand_boss = null;
        }
    }

    private void ShowRankingPullMsg()
    {
        // Queues the ranking event once per event id. For example, cur 5 and last 4 queue the
        // event and set last to 5, so the next call does nothing. A cur of 0 never queues.
        if (PlayDataManager.PlayerData.Ranking.cur_event_id != PlayDataManager.PlayerData.Ranking.last_event_id
            && PlayDataManager.PlayerData.Ranking.cur_event_id > 0)
        {
            FieldEvent.AddEvent(new FieldEventRanking(this));

            PlayDataManager.PlayerData.Ranking.last_event_id = PlayDataManager.PlayerData.Ranking.cur_event_id;
        }
    }

    /// <summary>
    /// 大魔石の強さを変更する
    /// </summary>
    /// <param name="_rank"></param>
    /// <returns></returns>
    public IEnumerator SetChangeDaimasekiMenu(byte _rank = 1, System.Action _call_back_end = null)
    {
        // m_is_change_daimaseki is raised at the start of the change and cleared at the end.
        m_is_change_daimaseki = true;

        // Every icon is first sent its Enable trigger through ResetMapObject.
        yield return CoroutineInstance.StartCoroutine(this.ResetMapObject());

        // 一度作成した魔石のアイコンのリソース名を作成して挿げ替え

        int id = -1;

        // Takes the first config object that has a map icon name, meets its open condition and has
        // STONE type. If none does, the coroutine ends with nothing changed.
        foreach (var fo in GameDataManager.FieldConfig.ObjectList)
        {
            if (fo == null || string.IsNullOrEmpty(fo.map_icon_name))
            {
                continue;
            }
            if (!fo.GetOpenCond())
            {
                continue;
            }
            if (fo.type == GDSFieldConfig.OBJECT_TYPE.STONE)
            {
                id = (int)fo.id;
                break;
            }
        }

        // 魔石オブジェクトが見つからなかったら終わる
        if (id < 0)
        {
            yield break;
        }

        // 魔石のオブジェクト名を作成
        string icn_name = "obj_icn_" + id.ToString("00");
        // 見つかったオブジェクト
        FieldMapIcon stone_icn = null;

        // 作成済みの魔石オブジェクトから対象のオブジェクトを探す
        foreach (var icon in m_map_obj_icon_list)
        {
            if (icon.name == icn_name)
            {
                stone_icn = icon;
                break;
            }
        }

        // オブジェクトが見つからなかったら終わる
        if (stone_icn == null)
        {
            yield break;
        }

        UISprite sprite = stone_icn.GetComponentInChildren<UISprite>();
        if (sprite != null)
        {
            // The icon sprite changes to the stone entry for _rank. The change is skipped if the
            // icon has no UISprite.
            var data = GameDataManager.FieldConfig.SearchStone(_rank);
            sprite.spriteName = data.icon_name;
        }
        {
            // The same id, cast to uint, is the key into m_field_obj_info for the name plate.
            var objInfo = m_field_obj_info[(uint)id];
            FieldNamePlate np = objInfo.name_plate_obj.GetComponent<FieldNamePlate>();
            if (np != null)
            {
                string text = string.Format(GameDataManager.SystemText.SearchTextString("field_object_0000010")); // 「大魔石」に「<STONE_LV>」が付いたり外れたり
                // For example, _rank 3 replaces every "<STONE_LV>" in the text with "3".
                np.Text.text = text.Replace("<STONE_LV>", _rank.ToString());
            }
        }

        // The callback runs only on this path, when both the stone config and its icon were found.
        if (_call_back_end != null)
        {
            _call_back_end();
        }

        m_is_change_daimaseki = false;
    }

    /// <summary>
    /// フィールドオブジェクトをリセットする
    /// </summary>
    /// <returns></returns>
    public IEnumerator ResetMapObject()
    {
        // Skips entries with no config or no icon name. For each remaining icon, it fires "Enable"
        // on the first Animator in its children. It never yields before finishing, so it completes
        // in a single step.
        foreach (var info in m_field_obj_info.Values)
        {
            if (info.field_obj_cfg == null || string.IsNullOrEmpty(info.field_obj_cfg.map_icon_name))
            {
                continue;
            }

            if (info.icon_obj != null)
            {
                Animator anim = info.icon_obj.GetComponentInChildren<Animator>();
                if (anim != null)
                {
                    anim.SetTrigger("Enable");
                }
            }
        }
        yield break;
    }

    public void PlayNPCTalkEvent(GDSFieldConfig.FieldObject _fo, uint _chara_id, uint _talk_id, GDSFieldConfig.FieldNPCParam _param, System.Action _call_back_end = null)
    {
        // Starts the talk coroutine and returns at once. Callers learn that it has finished only
        // through _call_back_end.
        Coroutine.StartCoroutine(__EventNPCTalk(_fo, _chara_id, _talk_id, _param, _call_back_end));
    }

    private IEnumerator __EventNPCTalk(GDSFieldConfig.FieldObject _fo, uint _chara_id, uint _talk_id, GDSFieldConfig.FieldNPCParam _param, System.Action _call_back_end = null)
    {
        // Input is disabled here and enabled again in EventTalkNPCEnd.
        GameManager.DisableUIControl();

        string menu_resource_name = "FieldNPCTalkEvent";

        bool model_loaded = false;

        MenuResourceManager.LoadResource(menu_resource_name);

        // The model loads in parallel with the menu resource. The loop below waits for both.
        var model_obj = LoadNPCCharaModel(_fo.GetModelName(), (_model) =>
        {
            model_loaded = true;
        });

        //リソースの読込待ち
        while (
            !MenuResourceManager.IsLoadedResource(menu_resource_name) ||
            !model_loaded
            )
        {
            yield return null;
        }

        // Moves the loaded model under the active scene's root transform.
        Common.Utility.ResetTransform(model_obj.transform, SceneManager.GetActiveSceneRootTransform());

        var obj = MenuResourceManager.CreateGameObject(menu_resource_name);
        MenuResourceManager.RemoveResource(menu_resource_name);

        // If the talk menu cannot be created, the model is destroyed and the callback still runs.
        if (obj == null)
        {
            if (model_obj)
            {
                GameObject.Destroy(model_obj);
            }
            if (_call_back_end != null)
            {
                _call_back_end();
            }
            yield break;
        }

        FieldNPCTalkEvent talk_event = obj.GetComponent<FieldNPCTalkEvent>();
        Common.Utility.ResetTransform(talk_event.transform, this.transform.parent);

        yield return CoroutineInstance.StartCoroutine(this.StartBlur(null, m_SecTreasureEncountBlur, BlurUIScript.BlurType.TresureEncount));

        // The main map for m_cur_btlmap_id is shown in place of the hidden field while the talk
        // plays.
        MapManager.CreateMainMap(m_cur_btlmap_id);

        if (m_FieldRoot) { m_FieldRoot.SetActive(false); }
        if (m_StatusRoot) { m_StatusRoot.SetActive(false); }
        if (m_light_data) { m_light_data.enabled = false; }
        if (m_bug) { m_bug.gameObject.SetActive(false); }
        MapManager.GetMainMap().SetActive(true);
        ControlMessage.Close();
        NoticeBanner.SwitchActive(false, false);
        MenuMainStatus.DisableMenu();
        DeleteRoute();

        Vector3 pos = _param.model_camera_pos;
        Vector3 rot = _param.model_camera_rot;
        // The camera pose for the model comes from the NPC parameters.
        talk_event.Initialize(_chara_id, _talk_id, model_obj, pos, rot);

        // When playback ends, the event object is torn down and the field restored before the
        // caller's callback runs.
        talk_event.OnPlayEnd = () =>
        {
            EventTalkNPCEnd(talk_event, _fo);

            if (_call_back_end != null)
            {
                _call_back_end();
            }
        };

        // The talk is handed to m_coroutiner and not awaited, so this coroutine ends here.
        m_coroutiner.Start(talk_event.Play());
    }

    /// <summary>
    /// NPC会話イベント終了
    /// </summary>
    /// <returns></returns>
    private void EventTalkNPCEnd(FieldNPCTalkEvent _talk_event, GDSFieldConfig.FieldObject _fo)
    {
        // Reverses the hiding done in __EventNPCTalk: it destroys the event, hides the main map
        // and shows the field roots again.
        if (_talk_event != null)
        {
            GameObject.Destroy(_talk_event.gameObject);
        }

        NoticeBanner.SwitchActiveLastState();

        MapManager.GetMainMap().SetActive(false);
        if (m_FieldRoot) { m_FieldRoot.SetActive(true); }
        if (m_bug) { m_bug.gameObject.SetActive(true); }
        if (m_StatusRoot) { m_StatusRoot.SetActive(true); }
        if (m_light_data) { m_light_data.enabled = true; }
        MenuMainStatus.EnableMenu();
        // If the object's open condition fails after the talk, every map icon gets its Enable
        // trigger again.
        if ( !_fo.GetOpenCond())
        {
            CoroutineInstance.StartCoroutine(this.ResetMapObject());
        }

        m_move_player.UpdatePlayerAnime();

        MenuFade.PlayFadeIn();
        SoundUtil.PlayBGM("bgm_field");

		GameManager.EnableUIControl();
    }

    public IEnumerator MovePlayerAuto(string _button_name, Action<bool> _end_callback)
    {
        // The saved destination is checked against the point hashes. The result feeds into whether
        // the destination may be cleared.
        var auto_dest_id = PlayDataManager.PlayerData.AutoDestPoint;

        var is_dest_field_point = m_field_config.IsPointHash((int) auto_dest_id);

        // Cleared on every call. It is filled only when the target point is a place whose map is
        // found.
        DestinationPlaceName = string.Empty;


        // An unknown button name reports false without moving.
        if (!m_button_hash_list.ContainsKey(_button_name))
        {
            if (_end_callback != null)
            {
                _end_callback(false);
            }
            yield break;
        }

        FieldButton button = m_button_hash_list[_button_name];

        var point = m_field_config.SearchPoint(_button_name);

        bool is_clear_dest_point = true;
        if (point != null)
        {
            // 町だったら
            if (point.is_place)
            {
                GDSFieldConfig.Place place = m_field_config.SearchPlace(point.id);
                if (place != null)
                {
                    var map = GameDataManager.MapConfig.SearchMapBase(place.map_id);
                    if (map != null)
                    {
                        DestinationPlaceName = map.GetName();
                    }
                }
            }

            // Already standing on a non-place target counts as arrival: the callback gets true and
            // nothing moves. A place target is moved to even when already there.
            if (m_now_button.name == _button_name && !point.is_place)
            {
                if (_end_callback != null)
                {
                    _end_callback(true);
                }
                yield break;
            }
            uint local_bit_crc = 0;
            local_bit_crc = point.SearchLockLocalBitCRC();

            // 今移動しようとしているポイントのロックON
            is_clear_dest_point = local_bit_crc != 0 || is_dest_field_point;
        }

        // Speed is doubled for the trip. Afterwards it is set to DefaultSpeedRate, not to its
        // earlier value.
        m_move_player.SpeedRate *= 2.0f;

        GameObject button_child = button.transform.GetChild(0).gameObject;
        yield return CoroutineInstance.StartCoroutine(this.MovePlayerFromButton(button_child, TouchPattern.None, false));

        m_move_player.SpeedRate = m_move_player.DefaultSpeedRate;
        ControlMessage.Close();

        if (_end_callback != null)
        {
            _end_callback(is_clear_dest_point);
        }
    }
    /// <summary>
    /// オートムーブ先のポイントIDを探す
    /// </summary>
    /// <param name="_auto_dest_point"></param>
    /// <returns></returns>
    string __SearchAutoDestPoint(uint _auto_dest_point)
    {
        // 町であった場合
        var point = m_field_config.SearchPoint((int)_auto_dest_point);
        // Tries the id as a point hash first, then as a map, by way of its map base id. If neither
        // matches, it returns empty.
        if (point != null)
        {
            return point.id;
        }

        var map_id = GDSMapConfig.GetMapBaseID(_auto_dest_point);
        var map_auto_point = m_field_config.GetPointID(map_id);
        if (!string.IsNullOrEmpty(map_auto_point))
        {
            return map_auto_point;
        }

        return string.Empty;
    }
    /// <summary>
    /// 必要があればオートムーブイベントを登録する
    /// </summary>
    private void SetAutoMoveEvent()
    {
        // Queues nothing while any stacked event exists or an auto move is already running.
        if (FieldEvent.IsExistStackEvent() || m_is_auto_moving)
        {
            return;
        }

        if (m_bug.IsWaitEndFadeIn)
        {// バグが消えている最中は抜ける
            return;
        }
        if (m_bug.IsRunningBusy)
        {//バグが移動中
            return;
        }
        if (MenuFade.IsPlaying())
        {//何か演出等実行中なら抜ける
            return;
        }

        // Zero means there is no saved destination.
        var auto_dest_point = PlayDataManager.PlayerData.AutoDestPoint;

        if(auto_dest_point == 0)
        {
            return;
        }

        var destination_point = __SearchAutoDestPoint(auto_dest_point);
        if(string.IsNullOrEmpty(destination_point))
        {
            return;
        }
        // Set before queuing, so repeated calls cannot queue a second auto move until the callback
        // clears it.
        m_is_auto_moving = true;

        FieldEvent.AddEvent(new FieldEventAutoMove(this, destination_point, (_is_clear_dest_point) =>
        {
            // Unlocks the submenu group. AutoDestPoint is cleared only when the move reports true,
            // so otherwise the same destination is tried again on a later call.
            MenuStateCtrl.ResetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain
            | MenuStateCtrl.MenuMask.SubMenuMyChara
            | MenuStateCtrl.MenuMask.SubMenuProp
            | MenuStateCtrl.MenuMask.SubMenuMake
            | MenuStateCtrl.MenuMask.SubMenuMyHome
            | MenuStateCtrl.MenuMask.SubMenuBack
            | MenuStateCtrl.MenuMask.SubMenuReturn
            | MenuStateCtrl.MenuMask.SubMenuMakePuzzle
            | MenuStateCtrl.MenuMask.FieldCamp
            | MenuStateCtrl.MenuMask.FieldMenuSubSearch
            | MenuStateCtrl.MenuMask.FieldMenuSubHeal
            | MenuStateCtrl.MenuMask.FieldMenuSubShop
            | MenuStateCtrl.MenuMask.FieldMenuSubTicket
            | MenuStateCtrl.MenuMask.FieldMenuSubBanner);

            if(_is_clear_dest_point)
            {
                PlayDataManager.PlayerData.AutoDestPoint = 0;
            }

            m_is_auto_moving = false;
        }));
    }

    /// <summary>
    /// Vector3をVector2に変換する
    /// </summary>
    private static Vector2 ToVector2(Vector3 _pos)
    {
        // Uses Unity's implicit conversion, which keeps x and y and drops z.
        return _pos;
    }
    #endregion
}
