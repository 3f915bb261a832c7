/*
 * Static helpers that menu screens call for button states, item classification, decorated item
 * names and sprite names, equipment slot rules, inventory capacity, text validation and a few
 * coroutines. The class keeps no state of its own beyond constant tables. Item facts come from
 * GameDataManager config lookups and player facts from PlayDataManager, so each answer reflects
 * what those managers hold at call time. Many methods are layered overloads: an item id or
 * inventory handle is resolved to a BaseInfo, then reduced to its item_ctgy and item_type pair,
 * and the real test runs on that pair. CheckSring reads NG word data that LoadNGWordConfig loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// メニュー用ユーティリティ関数
/// </summary>
public class MenuUtil
{
    /// <summary>
    /// Fixed item ids that methods below compare against looked-up ids. FAIRY_COIN_ITEM_ID gets its
    /// own capacity rule in GetPlayerAddableItemNum. WARLOCK_COIN_ITEM_ID and
    /// BOOST_MUSHROOM_ITEM_ID are accepted outright by IsPossibleUseItemToParty. FAIRY_COIN,
    /// FAIRY_PIECE and REMAKE_TICKET are the three ids IsChargeItem recognises.
    /// </summary>
    public const uint MEMORY_PIECE_ITEM_ID    = 60300051U;   // メモリーピース
    public const uint REMAKE_TICKET_ITEM_ID   = 61800011U;   // 追憶の欠片
    public const uint MOCOMARS_COIN_ITEM_ID   = 60300061U;   // もこった王国への扉
    public const uint GRAND_BOSS_COIN_ITEM_ID = 60300071U;   // レリジタス地下天祭場への扉
    public const uint WARLOCK_COIN_ITEM_ID    = 21000011U;
    public const uint BOOST_MUSHROOM_ITEM_ID  = 20200031U;   // 転生茸
    public const uint FAIRY_PIECE_ITEM_ID     = 60300031U;   // ミルティア勲章
    public const uint FAIRY_MUSHROOM_ITEM_ID  = 20200041U;   // 疑似転生茸
    public const uint FAIRY_COIN_ITEM_ID      = 10100011U;   // アイテム交換コイン券
    public const uint KINGDOM_LOT_ITEM_ID     = 61000011U;   // もこった福引券
    public const uint KINGDOM_LOT_HELP_ITEM_ID= 61000021U;   // ほっとした福引券
    public const uint MISAKI_CHARA_ID         = 100100U;     // ミサキ
    public const uint KING_CHARA_ID           = 100020U;     // おうさま
    public const uint MOCOMARS_CHARA_ID       = 100280U;     // もこまる
    public const string RES_NAME_YES_NO_WIN = "YesNoWindow";
    public const string RES_NAME_TOUCH_WAIT_WIN = "TouchWaitWindow";
    public const string RES_NAME_UNLOCK_WIN = "UnlockWindow";
    public const string RES_NAME_NEXT_ICON  = "NextIcon";

    /// <summary>
    /// Resource name given to MenuResourceManager.CreateGameObject near the end of PlayGetItem. The
    /// created object's PrizeInBag component is used there without a null check, so the resource
    /// must carry one.
    /// </summary>
    public const string PRIZE_IN_BAG_PREFAB = "PrizeInBag";

    /// <summary>
    /// Markup that sets label color back to white. GetMenuItemName appends it right after every
    /// item name so the suffix text that follows is not tinted. GetMenuItemNamaTag falls back to it
    /// when no quality or rarity color applies.
    /// </summary>
    private const string COLOR_DEFAULT_TAG = "[FFFFFF]";
    public  static readonly Vector3 GOD_DICE_CAMERA_POS = new Vector3(0.0f, 0.0f, 4.2f);     // ゴットダイス専用カメラ座標
    public  static readonly Quaternion GOD_DICE_CAMERA_ROT = new Quaternion(0.0f, 180.0f, 0.0f, 1.0f);  // ゴットダイス専用カメラ回転
    public  static readonly Vector3 GOD_DICE_BG_SCALE = new Vector3(0.75f, 0.75f, 1.0f);     // ゴットダイス専用背景の拡大率
    /// <summary>
    /// The two colors SetNumFontColor chooses between: red when the caller flags a value as over,
    /// white otherwise.
    /// </summary>
    public  static readonly Color FONT_OVER_COLOR = Color.red;
    public  static readonly Color FONT_NORMAL_COLOR = Color.white;
    /// <summary>
    /// Quality colors indexed by quality minus one, so quality 1 maps to index 0. COLOR_QUALITY_TAG
    /// holds the same colors as markup at matching indices; for example, 255,253,88 is written
    /// FFFD58. GetMenuItemNamaTag tests the index against this array's length but reads the tag
    /// array, so the two arrays must stay the same length and order.
    /// </summary>
    private static readonly Color32[] COLOR_QUALITY = { Color.white, new Color32(255, 253, 88, 255), new Color32(255, 160, 49, 255), new Color32(84, 221, 255, 255), new Color32(243, 107, 255, 255) };    // クオリティ色
    /// <summary>
    /// Rarity colors indexed directly by rare_rank starting at 0, unlike the quality table. Ranks 3
    /// and 4 share one color. As with quality, GetMenuItemNamaTag bounds-checks against this array
    /// and reads COLOR_RARE_TAG, so both arrays must stay parallel.
    /// </summary>
    private static readonly Color32[] COLOR_RARE = { Color.white, new Color32(255, 160, 49, 255), new Color32(84, 221, 255, 255), new Color32(243, 107, 255, 255), new Color32(243, 107, 255, 255) };        // レア度色
    private static readonly string[] COLOR_QUALITY_TAG = { COLOR_DEFAULT_TAG, "[FFFD58]", "[FFA031]", "[54DDFF]", "[F36BFF]" };                                                                             // クオリティ色
    private static readonly string[] COLOR_RARE_TAG = { COLOR_DEFAULT_TAG, "[FFA031]", "[54DDFF]", "[F36BFF]", "[F36BFF]" };

    public const int SOUND_ID_OK = 20010;  // 汎用SE
    public const int SOUND_ID_CANCEL = 20020;
    public const int SOUND_ID_TAB_CHANGE = 20050;
    public const int SOUND_ID_ERROR = 20070;
    public const int SOUND_ID_SHOP_TRADE = 20083;  // 購入・出荷
    public const int SOUND_ID_ITEM_GET = 20130;   // アイテム取得

    public const bool DEFAULT_TOUCH_WAIT_RESIZE = true;



    /// <summary>
    /// ボタン有効無効
    /// </summary>
    /// <param name="_button">ボタン</param>
    /// <param name="_enable">有効か</param>
    public static void ButtonEnable(MenuCommonButton _button, bool _enable)
    {
        // Disabling switches off the collider, so the button takes no touch at all. ButtonAction
        // instead leaves the collider alone and only locks the action. Every active child UIWidget
        // is tinted half-intensity grey on disable and set to plain white on enable, so any other
        // tint those widgets had is overwritten in both directions.
        if (_enable == false)
        {
            // 無効に
            _button.collider.enabled = false;
            foreach (UIWidget widget in _button.GetComponentsInChildren<UIWidget>())
            {
                widget.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            }
        }
        else
        {
            // 有効に
            _button.collider.enabled = true;
            foreach (UIWidget widget in _button.GetComponentsInChildren<UIWidget>())
            {
                widget.color = Color.white;
            }
        }
    }

    
    /// <summary>
    /// ボタン動作有効無効
    /// </summary>
    /// <param name="_button">ボタン</param>
    /// <param name="_action">動作状態</param>
    /// <param name="_onActionLockButtonClick">アクションボタンクリックされたときのコールバック</param>
    public static void ButtonAction(MenuCommonButton _button, bool _action, System.Action<GameObject> _onActionLockButtonClick)
    {
        // The lock flag and callback are set before the tint, and the collider is not changed, so
        // a locked button can still receive taps and hand them to the callback. The grey and white
        // values match ButtonEnable, so the two styles look the same and differ only in how input
        // is handled.
        ButtonActionLock(_button, _action, _onActionLockButtonClick);

        if (_action == false)
        {
            // 動作をしない状態
            foreach (UIWidget widget in _button.GetComponentsInChildren<UIWidget>())
            {
                widget.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            }
        }
        else
        {
            // 動作する状態
            foreach (UIWidget widget in _button.GetComponentsInChildren<UIWidget>())
            {
                widget.color = Color.white;
            }
        }
    }
    /// <summary>
    ///  ボタン動作無効期間を設定する
    /// </summary>
    /// <param name="_time"> 時間 </param>
    public static void SetButtonDisableTime(float _time)
    {
        // The value is written to a static field of MenuCommonButton. It therefore changes the
        // span for every button at once and stays until the next call.
        MenuCommonButton.s_prevent_send_message_span_click = _time;
    }


    /// <summary>
    /// ボタンが操作出来るか
    /// </summary>
    /// <param name="_button">ボタン</param>
    /// <param name="_action">操作出来るか</param>
    /// <param name="_onActionLockButtonClick">押せなかったときのコールバック</param>
    public static void ButtonActionLock(MenuCommonButton _button, bool _action, System.Action<GameObject> _onActionLockButtonClick)
    {
        if (_action == false)
        {
            // Both branches store the given callback, so unlocking also replaces the callback;
            // only IsActionLock differs. Passing null clears whatever callback was set before.
            _button.IsActionLock = true;
            _button.OnActionLockButtonClickCallback = _onActionLockButtonClick;
        }
        else
        {
            _button.IsActionLock = false;
            _button.OnActionLockButtonClickCallback = _onActionLockButtonClick;
        }
    }

    /// <summary>
    /// 無効時にエラーサウンドを鳴らす
    /// </summary>
    public static void PlayErrorSound(GameObject _object)
    {
        // The GameObject argument is not read. The signature matches System.Action<GameObject>,
        // which lets the two-argument overloads below pass this method as the locked-click
        // callback.
        SoundUtil.PlaySE("se_sys_error", 1.0f, 0.0f, 0.0f);
    }

    /// <summary>
    /// ボタン動作有効無効(無効時にエラーサウンドを鳴らす)
    /// </summary>
    /// <param name="_button">ボタン</param>
    /// <param name="_action">動作状態</param>
    public static void ButtonAction(MenuCommonButton _button, bool _action)
    {
        // Same as the three-argument ButtonAction with PlayErrorSound as the callback, so tapping
        // the locked button plays the system error sound.
        MenuUtil.ButtonAction(_button, _action, PlayErrorSound);
    }

    /// <summary>
    /// ボタンが操作出来るか(無効時にエラーサウンドを鳴らす)
    /// </summary>
    /// <param name="_button">ボタン</param>
    /// <param name="_action">操作出来るか</param>
    public static void ButtonActionLock(MenuCommonButton _button, bool _action)
    {
        // Locks or unlocks without changing any tint, again with PlayErrorSound as the callback
        // for taps while locked.
        MenuUtil.ButtonActionLock(_button, _action, PlayErrorSound); 
    }

	/// <summary>
    /// 点灯・滅点（カラー）を設定
    /// </summary>
    /// <param name="_obj">親ゲームオブジェクト</param>
    /// <param name="_down">滅点フラグ</param>
    public static void SetLightDown(GameObject _obj, bool _down = true)
    {
        // Uses the same grey and white as the button helpers. GetComponentsInChildren is called
        // without includeInactive, so widgets under inactive children keep their old color and
        // show it when they are activated later.
        if (_down == true)
        {
            foreach (UIWidget widget in _obj.GetComponentsInChildren<UIWidget>())
            {
                widget.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            }
        }
        else
        {
            foreach (UIWidget widget in _obj.GetComponentsInChildren<UIWidget>())
            {
                widget.color = Color.white;
            }
        }
    }

    /// <summary>
    /// 子オブジェクト全体にアルファ値を設定
    /// </summary>
    /// <param name="_obj">親ゲームオブジェクト</param>
    /// <param name="_alpha">アルファ値(０ ～ １）</param>
    public static void SetAlphaChild(GameObject _obj, float _alpha)
	{
		// Sets alpha on each active UIWidget in the hierarchy, including _obj itself if it carries
		// one. ButtonFade uses this for its immediate path. As in SetLightDown, widgets on
		// inactive children are skipped.
		foreach (UIWidget widget in _obj.GetComponentsInChildren<UIWidget>())
		{
			widget.alpha = _alpha;
		}
	}

    /// <summary>
    /// ラベルのサイズを計算する
    /// </summary>
    /// <param name="_label">ラベル</param>
    /// <returns>サイズ</returns>
    public static Vector3 CalcLabelSize(UILabel _label)
    {
        // Multiplies the label's local scale by its relativeSize component by component. For
        // example, a scale of (20,20,1) and a relativeSize of (5,1,0) give (100,20,0). A null
        // label yields Vector3.one rather than zero.
        return _label != null ? Vector3.Scale(_label.transform.localScale, _label.relativeSize) : Vector3.one;
    }

    /// <summary>
    /// ウィンドウのサイズを計算する(ラベルの大きさ＋隙間)
    /// </summary>
    /// <param name="_label">ラベル</param>
    /// <param name="_blank">隙間サイズ</param>
    /// <returns>サイズ</returns>
    public static Vector3 CalcWindowSize(UILabel _label, Vector2 _blank)
    {
        // Adds the blank on both sides of each axis. With a label size of (100,20,0) and a blank
        // of (10,8), the result is (120,36,0). The z blank is forced to 0. A null label returns
        // Vector3.one without adding any blank.
        return _label != null ? CalcLabelSize(_label) + (2.0f * new Vector3(_blank.x, _blank.y, 0.0f)) : Vector3.one;
    }

	/// <summary>
	/// 消耗品ＩＤからバトルエフェクトＩＤを取得
	/// </summary>
	/// <param name="_item_id">消耗品ＩＤ</param>
	/// <returns>衝突エフェクトＩＤ</returns>
	public static uint GetItemBattleEffect(uint _item_id)
    {
        // Walks from the item id to its consumable info, then to the battle command id, the
        // command data and its effect entry, and returns that entry's steffId. A missing link at
        // any step, including a command id of 0, ends the walk with 0. Callers therefore cannot
        // tell an unknown item from one that has no effect.
        GDSItemConfig.ConsumeInfo consume_info = GameDataManager.ItemConfig.SearchConsume(_item_id);
        if (consume_info == null)
        {
            return 0;
        }
        uint btl_cmd_id = consume_info.GetBtlCmd();
        if (btl_cmd_id == 0)
        {
            return 0;
        }
        GDSBtlCmd.Data btl_cmd_data = GameDataManager.BattleCommand.SearchBtlCmdData(btl_cmd_id);
        if (btl_cmd_data == null)
        {
            return 0;
        }
        GDSEffectBtlCmd.Data effect_btl_cmd = btl_cmd_data.effectBtlCmd;
        if (effect_btl_cmd == null)
        {
            return 0;
        }
        return effect_btl_cmd.steffId;
    }

	/// <summary>
	/// 消耗品ＩＤからステートエフェクトＩＤを取得
	/// </summary>
	/// <param name="_item_id">消耗品ＩＤ</param>
	/// <returns>ステートエフェクトＩＤリスト</returns>
	public static uint[] GetItemBattleEffectList(uint _item_id)
	{
		GDSItemConfig.ConsumeInfo consume_info = GameDataManager.ItemConfig.SearchConsume(_item_id);
		if (consume_info == null)
		{
			return null;
		}
		uint btl_cmd_id = consume_info.GetBtlCmd();
		if (btl_cmd_id == 0)
		{
			return null;
		}
		GDSBtlCmd.Data btl_cmd_data = GameDataManager.BattleCommand.SearchBtlCmdData(btl_cmd_id);
		if (btl_cmd_data == null)
		{
			return null;
		}
        if(btl_cmd_data.stEffNum == 0)
        {
            return null;
        }
        // The command's state effects are a contiguous run in the shared
        // GameDataManager.BattleCommand.stEff table, starting at stEffIdx and stEffNum entries
        // long. With stEffIdx 10 and stEffNum 3, the result holds the stEffId of entries 10, 11
        // and 12. The guards above return null rather than an empty array, so callers must check
        // for null.
        uint [] effect_btl_cmd = new uint[btl_cmd_data.stEffNum];
        for (int i = 0; i < btl_cmd_data.stEffNum; ++i)
        {
            effect_btl_cmd[i] = GameDataManager.BattleCommand.stEff[btl_cmd_data.stEffIdx + i].stEffId;
        }
		return effect_btl_cmd;
	}

    /// <summary>
    /// アイテムのステートエフェクトが範囲攻撃か
    /// </summary>
    /// <param name="_item_id">消耗品ＩＤ</param>
    /// <returns>含まれている場合はtrue</returns>
    public static bool IsItemBattleEffectAll(uint _item_id)
    {
        GDSItemConfig.ConsumeInfo consume_info = GameDataManager.ItemConfig.SearchConsume(_item_id);
        if (consume_info == null)
        {
            return false;
        }
        uint btl_cmd_id = consume_info.GetBtlCmd();
        if (btl_cmd_id == 0)
        {
            return false;
        }
        GDSBtlCmd.Data btl_cmd_data = GameDataManager.BattleCommand.SearchBtlCmdData(btl_cmd_id);
        if (btl_cmd_data == null)
        {
            return false;
        }
        if (btl_cmd_data.stEffNum == 0)
        {
            return false;
        }
        for (int i = 0; i < btl_cmd_data.stEffNum; ++i)
        {
            // Returns on the first state effect in the command's run whose target type is
            // ENEMY_ALL. The run is found the same way as in GetItemBattleEffectList, and any
            // failed lookup or an empty run gives false.
            if (GameDataManager.BattleCommand.stEff[btl_cmd_data.stEffIdx + i].trgType == GDSBtlCmd.TARGET.ENEMY_ALL)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// アイテムキャラTOP画面から使用できるかどうか
    /// </summary>
    /// <param name="_handle">インベントリハンドル</param>
    /// <param name="_chara">キャラステータス</param>
    /// <returns>アイテムをキャラTOP画面から使用できるならtrue</returns>
    public static bool IsPossibleUseItemToChara(INVENTORY_HANDLE _handle, GDDCharaStatus _chara)
    {
        // Both the inventory entry and the character must exist. The item's state effect ids come
        // from GetItemBattleEffectList, and the item counts as usable as soon as one effect would
        // change something for this character.
        GDDInventoryStatus.NormalData inv_data = PlayDataManager.InventoryStatus.GetNormalData(_handle);
        if (inv_data == null || _chara == null)
        {
            return false;
        }
        uint[] effect_list = GetItemBattleEffectList(inv_data.item_id);
        if (effect_list == null)
        {
            return false;
        }
        for (int e = 0; e < effect_list.Length; ++e)
        {
            // HP_HEAL needs HP below full, MP_HEAL needs MP below full, and ALL_HEAL accepts
            // either. Take an item with HP_HEAL and then MP_HEAL on a character with full HP but
            // reduced MP: the first effect is skipped and the second returns true. Effect ids
            // other than these three are skipped, so an item with only other effects is reported
            // as unusable here.
            switch (effect_list[e])
            {
                case DEF_BTL_STATUS_EFFECT_DEF.HP_HEAL:           // ヒール
                    if (_chara.IsFullHp() == false)
                    {
                        return true;
                    }
                    break;
                case DEF_BTL_STATUS_EFFECT_DEF.MP_HEAL:           // 魔力回復
                    if (_chara.IsFullMp() == false)
                    {
                        return true;
                    }
                    break;
                case DEF_BTL_STATUS_EFFECT_DEF.ALL_HEAL:           // メンタルリカバート
                    if (_chara.IsFullHp() == false || _chara.IsFullMp() == false)
                    {
                        return true;
                    }
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// アイテムパーティ画面から使用できるかどうか
    /// </summary>
    /// <param name="_handle">インベントリハンドル</param>
    /// <returns>アイテムをパーティ画面から使用できるならtrue</returns>
    public static bool IsPossibleUseItemToParty(INVENTORY_HANDLE _handle)
    {
        // Some items are decided by what they are before any character is considered: experience
        // books, the two fixed item ids and mounts return at once. Everything else falls through
        // to the per-character check over the party. This includes handles without inventory data,
        // which then give false there.
        GDDInventoryStatus.NormalData inv_data = PlayDataManager.InventoryStatus.GetNormalData(_handle);
        if (inv_data != null)
        {
            GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(inv_data.item_id);
            if (base_info != null)
            {
                if (MenuUtil.IsItemTypeExp(base_info))  // 経験値の書
                {
                    // An experience book is refused when IsLimitJobLv reports the limit for
                    // JOB.NONE and accepted otherwise. Either way it returns here, so it never
                    // reaches the party loop below.
                    if (PlayDataManager.PlayerData.PlayerStatus.IsLimitJobLv(GameDataCommon.JOB.NONE))
                    {
                        return false;
                    }

                    return true;
                }
                if (base_info.item_id == MenuUtil.WARLOCK_COIN_ITEM_ID) // ウォーロックコイン
                {
                    return true;
                }
                if (base_info.item_id == MenuUtil.BOOST_MUSHROOM_ITEM_ID)   // 転生茸
                {
                    return true;
                }
                // Mount items are recognised by the IMPORTANT category together with the RIDE
                // type, the same pair IsItemTypeMount tests.
                if (base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT &&    // マウント
                    base_info.item_type == (uint)GDSItemConfig.TYPE.RIDE)
                {
                    return true;
                }
            }
        }
		// パーティキャラ全てを対象
        for (int idx = 0; idx < PlayDataManager.PlayerData.PartyNum; ++idx)
        {
            // Success for any one party member is enough. Members are checked in party order up to
            // PartyNum, and each check looks up the inventory entry again.
            GDDCharaStatus chara = PlayDataManager.PlayerData.PartyStatus[idx];
            if (MenuUtil.IsPossibleUseItemToChara(_handle, chara))
            {
                return true;
            }
        }
        return false;
    }

    //------------------------
    // TweenCommonAnimation用
    //------------------------
    /// <summary>
    /// 演出中か
    /// </summary>
    public static bool IsPlayCommonAnimation(GameObject _obj)
    {
        // GetComponent gives a Unity null when the component is missing, and the implicit bool
        // conversion treats that as false. Objects without MenuCommonAnimation are therefore
        // reported as not playing.
        MenuCommonAnimation canm = _obj.GetComponent<MenuCommonAnimation>();
        if (canm && canm.IsRunning == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 共通演出再生(一回再生する終わったらボタンを押してもとに戻る)
    /// </summary>
    /// <param name="_obj"> 演出アニメさせたいオブジェクト </param>
    /// <param name="_index"> 再生演出位置 </param>
    public static IEnumerator PlayCommonAnimation(GameObject _obj, int _index)
    {
        bool is_end = false;
        MenuCommonAnimation canm = _obj.GetComponent<MenuCommonAnimation>();
        if (canm)
        {
            canm.PlayListIndex = _index;
            // Assigning OnCompeteFunc replaces any completion handler already on the component.
            // The loop then waits one frame at a time until that handler fires, so the coroutine
            // ends only if the animation reports completion. Without a MenuCommonAnimation it ends
            // on its first step.
            canm.OnCompeteFunc = () => { is_end = true; };
            canm.RunTween();
            while (is_end == false)//終わるまで
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// 共通演出再生(一回再生して終わる)
    /// </summary>
    /// <param name="_obj"> 演出アニメさせたいオブジェクト </param>
    /// <param name="_index"> 再生演出位置 </param>
    public static IEnumerator RefleshCommonAnimation(GameObject _obj, int _index)
    {
        bool is_end = false;
        MenuCommonAnimation canm = _obj.GetComponent<MenuCommonAnimation>();
        if (canm)
        {
            canm.PlayListIndex = _index;
            canm.OnCompeteFunc = () => { is_end = true; };
            // Same wait as PlayCommonAnimation, but the tween is started with RefreshTween instead
            // of RunTween. It also replaces OnCompeteFunc and waits until that fires.
            canm.RefreshTween();
            while (is_end == false)//終わるまで
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// 共通アイテム獲得演出
    /// </summary>
    /// <param name="_go">表示するアイテムのアタッチメントポイント</param>
    /// <param name="_scale">アイテムのスケール</param>
    public static IEnumerator PopupItem_Coroutine(GameObject _go, Vector3 _scale)
    {
        _go.SetActive(true);
        // Activates the object first, then scales it up to _scale over 0.6 seconds with BounceIn
        // easing. The from value is set after Begin, so the popup starts from 0.001 of unit size
        // whatever the object's scale was. The loop waits while the tween component is enabled,
        // which is how completion is detected here.
        TweenScale tween_scale = TweenScale.Begin(_go, 0.6f, _scale);
        tween_scale.from          = 0.001f * Vector3.one;
        tween_scale.method        = UITweener.Method.BounceIn;

        while (tween_scale.enabled)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Plays the whole item-get sequence and returns once the item has been stored. It loads the
    /// icon texture, builds the icon under a temporary IconNull child and plays the GetItemEffect
    /// intro. Then it plays the sound, pops the icon up, optionally shows the touch-wait window,
    /// moves the icon under _icon_parent and plays the effect outro. Finally it runs the PrizeInBag
    /// storing animation, destroys the icon objects and unloads the texture. Sub-coroutines run on
    /// _behaviour, so it must stay active throughout. An unknown item id ends the sequence before
    /// anything is created.
    /// </summary>
    public static IEnumerator PlayGetItem(uint _item_id, uint _num, MonoBehaviour _behaviour, GameObject _icon_parent, Vector3 _icon_pos, Vector3 _icon_size, MenuTouchWaitWindow _touch_wait_window, Vector3 _win_pos, Vector3 _win_size, string _format_id_str, string _singular_format_id_str, GameObject _prize_in_bag_parent, int _prize_in_bag_depth, string _sound_data_id)
    {
        GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll(_item_id);
        if (info == null)
        {
            yield break;
        }

        // アイコンテクスチャロード
        TexMergeCtx ctx = IconManager.LoadRequestTextureFromItem(_item_id);
        // IconManager returns a context that loads asynchronously. The sprite is not created while
        // the status is still Loading; any other status lets the sequence continue.
        while (ctx.status == TextureMergeSystem.Status.Loading)
        {
            // ロード完了待ち
            yield return null;
        }

        // アイコンの親
        GameObject iconNull = MenuLayoutParts.CreateChild("IconNull", _icon_parent, _icon_parent.layer);
        // IconNull starts at 0.001 scale at _icon_pos, so the icon beneath it is effectively
        // invisible until PopupItem_Coroutine scales the parent up to one.
        iconNull.transform.localScale = 0.001f * Vector3.one;
        iconNull.transform.localPosition = _icon_pos;

        // スプライト作成
        UISprite iconSprite = IconManager.CreateRequestNGUIObject(ctx, "GetItem", iconNull, Vector3.zero, false);
        iconSprite.transform.localPosition = Vector3.zero;
        iconSprite.transform.localScale = _icon_size;
        // The sprite stays at alpha 0 while the intro effect plays. It becomes visible only after
        // the intro coroutine has returned.
        iconSprite.alpha = 0.0f;

        // エフェクト演出再生
        GetItemEffect itemEffect = iconSprite.gameObject.AddComponent<GetItemEffect>();
        if (itemEffect != null)
        {
            itemEffect.Setup(_item_id);
            // Setup is given the item id before the intro starts. The sequence waits for PlayIn to
            // finish before the sound and the popup.
            yield return _behaviour.StartCoroutine(itemEffect.PlayIn(Vector3.zero, iconNull.transform));
        }

        // アイテム取得音
        if (_sound_data_id != string.Empty)
        {
            SoundUtil.PlaySE(_sound_data_id);
        }

        // エフェクトアニメが終わったら表示する
        iconSprite.alpha = 1.0f;
        yield return _behaviour.StartCoroutine(PopupItem_Coroutine(iconNull, Vector3.one));

        if (_touch_wait_window != null)
        {
            // 情報ウインドウオープン
            int font_spacing = _touch_wait_window.WinText.font.verticalSpacing;
            // The window label's font vertical spacing, effect style and effect distance are saved
            // here. They are overridden for the item message (spacing 5, shadow at 2,2) and
            // written back after Show returns, so later messages get the earlier style.
            UILabelGradation.EffectGradation effect = _touch_wait_window.WinText.effectStyle;
            Vector2 effect_distance = _touch_wait_window.WinText.effectDistance;

            _touch_wait_window.WinText.font.verticalSpacing = 5;
            _touch_wait_window.WinText.effectStyle = UILabelGradation.EffectGradation.Shadow;
            _touch_wait_window.WinText.effectDistance   = new Vector2( 2.0f, 2.0f );

            _touch_wait_window.Win.transform.localPosition  = _win_pos;
            _touch_wait_window.WinSpr.transform.localScale  = _win_size;
            // A count of exactly 1 uses the singular format text id; any other count, including 0,
            // uses the plural one. Both formats receive the decorated item name as argument 0 and
            // the count as argument 1.
            if (_num == 1)
            {
                _touch_wait_window.WinText.text = string.Format(GameDataManager.SearchSystemTextString(_singular_format_id_str), GetWindowMenuItemName(info), _num);
            }
            else
            {
                _touch_wait_window.WinText.text = string.Format(GameDataManager.SearchSystemTextString(_format_id_str), GetWindowMenuItemName(info), _num);
            }

            yield return _behaviour.StartCoroutine(_touch_wait_window.Show());

            _touch_wait_window.WinText.font.verticalSpacing = font_spacing;
            _touch_wait_window.WinText.effectStyle          = effect;
            _touch_wait_window.WinText.effectDistance       = effect_distance;
        }

        // An EffectAnimation under iconNull, if there is one, is moved to _icon_pos because
        // iconNull itself is reset to the origin just below.
        EffectAnimation effectAnimation = iconNull.GetComponentInChildren<EffectAnimation>();
        if (effectAnimation != null)
        {
            effectAnimation.transform.localPosition = _icon_pos;
        }

        // アイコンを子に戻してサイズを戻す
        iconNull.transform.localPosition = Vector3.zero;
        iconNull.transform.localScale = Vector3.one;
        // The sprite is reparented from iconNull to _icon_parent. It is placed at _icon_pos with z
        // reduced by 1, so (0,50,0) becomes (0,50,-1), and its icon size is restored. iconNull is
        // reset to the origin at unit scale first.
        iconSprite.transform.parent = _icon_parent.transform;
        iconSprite.transform.localPosition = new Vector3(_icon_pos.x, _icon_pos.y, _icon_pos.z - 1.0f);
        iconSprite.transform.localScale = _icon_size;

        if (itemEffect != null)
        {
            yield return _behaviour.StartCoroutine(itemEffect.PlayEnd());
        }
        // アイテム格納演出
        GameObject presentPrizeInBagPrefab = MenuResourceManager.CreateGameObject(PRIZE_IN_BAG_PREFAB);
        PrizeInBag presentPrizeInBag = presentPrizeInBagPrefab.GetComponent<PrizeInBag>();
        Camera presentPrizeInBagCamera = presentPrizeInBag.GetComponentInChildren<Camera>();
        if (presentPrizeInBagCamera != null)
        {
            presentPrizeInBagCamera.depth = _prize_in_bag_depth;
        }
        // The PrizeInBag camera depth is set before the storing animation starts. The sprite is
        // handed over while it still exists and is destroyed only after PlayStoringItemSprite has
        // finished.
        yield return _behaviour.StartCoroutine(presentPrizeInBag.PlayStoringItemSprite(
            _prize_in_bag_parent.transform,
            iconSprite ,
            false
        ));
        Object.Destroy(iconSprite.gameObject);
        Object.Destroy(iconNull);
        // Cleanup runs in this order: the sprite, then the IconNull parent, then the texture
        // requested at the start, released through the item's BaseInfo.
        IconManager.UnloadRequestTexture(info);
    }

	/// <summary>
    /// 交換品かどうか
    /// </summary>
    /// <param name="_info">ベースアイテム情報</param>
    /// <returns>交換品なら true</returns>
    public static bool IsPossibleSwapItem(GDSItemConfig.BaseInfo _info)
    {
        // Only the important and quest categories are refused; every other category value counts
        // as exchangeable.
        if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT)
        {
            return false;
        }
        if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.QUEST)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 破棄できるかどうか
    /// </summary>
    /// <param name="_info">ベースアイテム情報</param>
    /// <returns>破棄できるなら true</returns>
    public static bool IsPossibleDiscardItem(GDSItemConfig.BaseInfo _info)
    {
        // Refuses items that carry the DISABLE_DESTRUCT attribute bit, then important and quest
        // categories; every other item can be discarded.
        if (_info.IsAttr(GDSItemConfig.ATTR_BIT.DISABLE_DESTRUCT))
        {
            return false;
        }
        if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT)
        {
            return false;
        }
        if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.QUEST)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 倉庫に預かれるかどうか
    /// </summary>
    /// <param name="_info">ベースアイテム情報</param>
    /// <returns>預かれるなら true</returns>
    public static bool IsPossiblePutItem(GDSItemConfig.BaseInfo _info)
    {
        // 保管できない属性が付いていたら
        if (_info.IsAttr(GDSItemConfig.ATTR_BIT.DISABLE_DESTRUCT))
        {
            return false;
        }
        // The checks are the same as in IsPossibleDiscardItem, including the DISABLE_DESTRUCT
        // attribute test. Any item that can be discarded can also be stored, and the reverse.
        if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT)
        {
            return false;
        }
        if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.QUEST)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// メニューアイテム名前の頭につける文字列を取得
    /// </summary>
    /// <param name="_info">ベースアイテム情報</param>
    /// <param name="_plus">強化値(０～）</param>
    /// <returns>頭につける文字列</returns>
    public static string GetMenuItemNamaTag(GDSItemConfig.BaseInfo _info, int _plus = 0)
    {
        // Material items are colored by quality: quality 1 to 5 picks index 0 to 4, so quality 3
        // gives [FFA031]. Weapons and armor are colored by rare_rank 0 to 4, so rank 1 also gives
        // [FFA031]. A material whose info is not a ConsumeInfo, an out-of-range value or any other
        // category gets the white default tag.
        if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL)   // 素材
        {
            GDSItemConfig.ConsumeInfo consume = _info as GDSItemConfig.ConsumeInfo;
            if (consume != null &&
                consume.quality >= 1 && consume.quality - 1 < COLOR_QUALITY.Length)
            {
                return COLOR_QUALITY_TAG[consume.quality - 1];
            }
        }
        else if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON ||    // 武器
                 _info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR)    // 防具
        {
            if (_info.rare_rank < COLOR_RARE.Length)
            {
                return COLOR_RARE_TAG[_info.rare_rank];
            }
        }

        return COLOR_DEFAULT_TAG;
    }

    ///<summary>
    /// Labelにメニューアイテム名を設定する
    /// </summary>
    /// <param name="_label">メニューアイテム名を表示するLabel</param>
    /// <param name="_info">ベースアイテム情報</param>
    /// <param name="_plus">強化値(０～）</param>
    /// <param name="_is_recipe">レシピアイコンを表示するかどうか</param>
    /// <param name="_num">個数</param>
    public static void SetupMenuItemLabel(UILabel _label, GDSItemConfig.BaseInfo _info, int _plus = 0, bool _is_recipe = false, uint _num = 1)
    {

        // Writes the full decorated name built by GetMenuItemName. The label gets the color
        // markup, suffixes, optional recipe icon tag and count text in one string.
        _label.text = MenuUtil.GetMenuItemName(_info, _plus, _is_recipe, _num);
    }

    /// <summary>
    /// メニューアイテム名の後ろにくっつける文字列を取得
    /// </summary>
    /// <param name="_info">ベースアイテム情報</param>
    /// <param name="_plus">強化値(０～）</param>
    public static string GetMenuItemName(GDSItemConfig.BaseInfo _info, int _plus = 0, bool _is_recipe = false, uint _num = 1)
    {
        if (_info == null)
        {
            return string.Empty;
        }

        // Builds the name as color tag, then name, then white reset tag. It then appends a suffix:
        // the quality text for materials other than the MATERIAL_OTHER type, or the plus text from
        // _plus and rare_rank for weapons and armor. A null info returns an empty string before
        // any lookup.
        string item_name = _info.GetName();
        // 名前
        item_name = MenuUtil.GetMenuItemNamaTag(_info,_plus) + item_name + MenuUtil.COLOR_DEFAULT_TAG;
        if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL && _info.item_type != (uint)GDSItemConfig.TYPE.MATERIAL_OTHER)// 素材
        {
            GDSItemConfig.ConsumeInfo consume = _info as GDSItemConfig.ConsumeInfo;
            if (consume != null)
            {
                item_name += ApiMenuUtil.GetQualityText(consume.quality);
            }
        }
        else if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON || _info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR)    // 武器とか防具
        {
            item_name += ApiMenuUtil.GetPlusText(_plus, _info.rare_rank);
        }
        if (_is_recipe == true)
        {
            // The recipe icon uses a normalized type. Materials and important items always use
            // type 1, and armor of the MATERIAL_OTHER type uses 2; other pairs keep their own
            // type. GetRecipeIconTag applies the same rules, so a change must be made in both
            // places.
            uint item_ctgy = _info.item_ctgy;
            uint item_type = _info.item_type;
            if (item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL)
            {
                item_type = 1;
            }
            if (item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT)
            {
                item_type = 1;
            }
            if (item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR && item_type == (uint)GDSItemConfig.TYPE.MATERIAL_OTHER)
            {
                item_type = 2;
            }
            // Category and type are each written as at least two decimal digits. The tag goes in
            // front of the name after the suffix has been appended, so category 4 with type 7
            // gives <ico_recipe_0407> followed by the colored name.
            item_name = "<ico_recipe_" + item_ctgy.ToString("d2") + item_type.ToString("d2") + ">" + item_name;
        }

        // 数値付き表示
        if (_num > 1)
        {
            // The count text is added only for counts above 1. It is the system text sys_num
            // followed by the number, so 3 items append that text and then 3.
            item_name += GameDataManager.SystemText.SearchTextString("sys_num") + _num.ToString();
        }

        return item_name;
    }

    public static string GetMenuItemNameWithNum(GDSItemConfig.BaseInfo _info, int item_num, int _plus = 0, bool _is_recipe = false)
    {
        // The info is looked up again by its item id rather than used directly. The count is
        // appended as the literal <NUM> tag plus the number instead of through sys_num.
        // GetMenuItemName keeps its default count of 1, so it adds no second count.
        string item_name = GetMenuItemName(GameDataManager.ItemConfig.SearchAll(_info.item_id), _plus, _is_recipe);
        if (item_num > 1)
        {
            item_name += "<NUM>" + item_num.ToString();
        }
        return item_name;
    }

    /// <summary>
    /// レシピアイコンのタグを取得
    /// </summary>
    /// <param name="_item_ctgy">アイテムカテゴリー</param>
    /// <param name="_item_type">アイテムタイプ</param>
    public static string GetRecipeIconTag(uint _item_ctgy, uint _item_type)
    {
        // Returns only the recipe icon tag, with the same type normalization as the recipe branch
        // of GetMenuItemName.
        uint item_ctgy = _item_ctgy;
        uint item_type = _item_type;
        if (item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL)
        {
            item_type = 1;
        }
        if (item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT)
        {
            item_type = 1;
        }
        if(item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR && item_type == (uint)GDSItemConfig.TYPE.MATERIAL_OTHER)
        {
            item_type = 2;
        }
        return "<ico_recipe_" + item_ctgy.ToString("d2") + item_type.ToString("d2") + ">";
    }

    /// <summary>
    /// メニューアイテム名の後ろにくっつける文字列を取得
    /// </summary>
    /// <param name="_item_id">ベースアイテムID</param>
    /// <param name="_plus">強化値(０～）</param>
    public static string GetMenuItemName(uint _item_id, int _plus = 0, bool _is_recipe = false)
    {
        // Resolves the id to a BaseInfo. An unknown id passes null on, which makes the result an
        // empty string.
        GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll(_item_id);
        return MenuUtil.GetMenuItemName(info, _plus, _is_recipe, 1);
    }

    /// <summary>
    /// メニューアイテム名の後ろにくっつける文字列を取得
    /// </summary>
    /// <param name="_handle">インベントリのハンドル</param>
    /// <param name="_is_recipe">レシピ表示するかどうか</param>
    public static string GetMenuItemName(INVENTORY_HANDLE _handle, bool _is_recipe = false)
    {
        GDDInventoryStatus.NormalData normal_data = PlayDataManager.InventoryStatus.GetNormalData(_handle);
        if (normal_data != null)
        {
            GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll(normal_data.item_id);
            if (info != null)
            {
                // The equipment level from the equip data is used as the plus value, and items
                // without equip data are named with plus 0. An unknown handle or item returns an
                // empty string.
                byte item_lv = 0;
                GDDInventoryStatus.EquipData equip_data = PlayDataManager.InventoryStatus.GetEquipData(_handle);
                if (equip_data != null)
                {
                    item_lv = equip_data.item_lv;
                }
                return GetMenuItemName(info, item_lv, _is_recipe);
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// ウィンドウに表示するメニューアイテム名を取得
    /// </summary>
    /// <param name="_info">ベースアイテム情報</param>
    /// <param name="_plus">強化値(０～）</param>
    public static string GetWindowMenuItemName(GDSItemConfig.BaseInfo _info, int _plus = 0, bool _is_recipe = false)
    {
        // Window text uses the same decorated name with a count of 1, so no count text is ever
        // appended. The three GetWindowMenuItemName overloads forward to the matching
        // GetMenuItemName overloads.
        return GetMenuItemName(_info, _plus, _is_recipe, 1);
    }

    /// <summary>
    /// ウィンドウに表示するメニューアイテム名を取得
    /// </summary>
    /// <param name="_item_id">ベースアイテムID</param>
    /// <param name="_plus">強化値(０～）</param>
    public static string GetWindowMenuItemName(uint _item_id, int _plus = 0, bool _is_recipe = false)
    {
        return GetMenuItemName(_item_id, _plus, _is_recipe);
    }

    /// <summary>
    /// ウィンドウに表示するメニューアイテム名を取得
    /// </summary>
    /// <param name="_handle">インベントリのハンドル</param>
    public static string GetWindowMenuItemName(INVENTORY_HANDLE _handle, bool _is_recipe = false)
    {
        return MenuUtil.GetMenuItemName(_handle, _is_recipe);
    }


	/// <summary>
    /// インベントリ保有数を表示するかどうか
    /// </summary>
    /// <param name="_info">ベースアイテム情報</param>
    public static bool IsItemStockNumView(GDSItemConfig.BaseInfo _info)
    {
        // Stock counts are hidden for a null info, for any EquipInfo, and for important items
        // unless their type is PRESENT. All other items show them.
        if (_info == null)
        {
            return false;
        }
        if (_info is GDSItemConfig.EquipInfo)
        {
            return false;
        }
        if (_info != null && _info.item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT)
        {
            if (_info.item_type != (uint)GDSItemConfig.TYPE.PRESENT )
            {
                return false;
            }
        }
        return true;
    }

	/// <summary>
    /// アイテムのプレートを設定
	/// 武器、防具のみ対応
	/// 抜けているレア度は未所持スプライトを使い回す
    /// </summary>
    /// <param name="_sprite">スプライト</param>
    /// <param name="_info">ベースアイテム情報</param>
	public static void SetupItemPlate(UISprite _sprite, GDSItemConfig.BaseInfo _info)
	{
        if (_sprite == null || _info == null)
        {
            return;
        }

        // Hides the sprite's GameObject when GetItemPlateString finds no plate for the item, and
        // otherwise shows it with that sprite name. Null arguments leave the sprite untouched.
        string plate = GetItemPlateString(_info);
        if (plate == string.Empty)
        {
            _sprite.gameObject.SetActive(false);
        }
        else
        {
            _sprite.gameObject.SetActive(true);
		    _sprite.spriteName = plate;
        }
	}

	/// <summary>
	/// プレートスプライト名を取得する
	/// バリエーションが無い場合は、空文字を返す
	/// </summary>
	/// <param name="_info">アイテム情報</param>
	/// <returns></returns>
	public static string GetItemPlateString(GDSItemConfig.BaseInfo _info)
	{
		if (_info == null)
		{
			return string.Empty;
		}
        
        // Materials with quality 2 to 5 get qua2 to qua5, so quality 1 has no plate. Weapons and
        // armor map rare_rank 1 to rare, 2 to rare_S, and both 3 and 4 to rare_U; rank 0 has no
        // plate. Other categories, or a material info that is not a ConsumeInfo, get no plate
        // name.
        if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL)   // 素材
        {
            GDSItemConfig.ConsumeInfo consume = _info as GDSItemConfig.ConsumeInfo;
			if (consume != null &&
				consume.quality >= 2 && consume.quality <= 5)
			{
				return "qua" + consume.quality.ToString();
			}
        }
        else if (_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON ||    // 武器
                 _info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR)    // 防具
        {
            switch (_info.rare_rank)
            {
                case 1:
					return "rare";
                case 2:
					return "rare_S";
                case 3:
                case 4:
					return "rare_U";
            }
        }

		return string.Empty;
	}

	/// <summary>
    /// BaseInfo.item_ctgyからインベントリ管理カテゴリを取得
    /// </summary>
    /// <param name="_category">カテゴリ（大項目）</param>
    /// <returns>インベントリ管理カテゴリ</returns>
    public static GDDInventoryAggregate.INVAGG_TYPE GetInvAggType(GDSItemConfig.CATEGORY _category)
    {
        // Important and quest items share the IMPORTANT aggregation type. Every category not
        // listed falls through to OTHER; only the NONE category maps to NONE.
        switch (_category)
        {
            case GDSItemConfig.CATEGORY.CONSUME:   // 回復アイテム
                return GDDInventoryAggregate.INVAGG_TYPE.RECOVER;
            case GDSItemConfig.CATEGORY.MATERIAL:  // 素材
                return GDDInventoryAggregate.INVAGG_TYPE.MATERIAL;
            case GDSItemConfig.CATEGORY.WEAPON:    // 武器
                return GDDInventoryAggregate.INVAGG_TYPE.WEAPON;
            case GDSItemConfig.CATEGORY.ARMOR:     // 防具
                return GDDInventoryAggregate.INVAGG_TYPE.ARMOR;
            case GDSItemConfig.CATEGORY.IMPORTANT: // 貴重品
            case GDSItemConfig.CATEGORY.QUEST:     // クエストアイテム
                return GDDInventoryAggregate.INVAGG_TYPE.IMPORTANT;
            case GDSItemConfig.CATEGORY.NONE:      // エラー
                return GDDInventoryAggregate.INVAGG_TYPE.NONE;
            case GDSItemConfig.CATEGORY.RECIPE_RECOVER: // レシピ回復アイテム	
                return GDDInventoryAggregate.INVAGG_TYPE.RECIPE_RECOVER;
            case GDSItemConfig.CATEGORY.RECIPE_MATERIAL:    // レシピ素材回復アイテム	
                return GDDInventoryAggregate.INVAGG_TYPE.RECIPE_MATERIAL;
            case GDSItemConfig.CATEGORY.RECIPE_WEAPON:  // レシピ武器	
                return GDDInventoryAggregate.INVAGG_TYPE.RECIPE_WEAPON;
            case GDSItemConfig.CATEGORY.RECIPE_ARMOR:   // レシピ防具	
                return GDDInventoryAggregate.INVAGG_TYPE.RECIPE_ARMOR;
            case GDSItemConfig.CATEGORY.RECIPE_IMPORTANT:  // レシピ魔法石	
                return GDDInventoryAggregate.INVAGG_TYPE.RECIPE_IMPORTANT;
        }

        return GDDInventoryAggregate.INVAGG_TYPE.OTHER;
    }

    /// <summary>
    /// カラーアニメを停止させる
    /// </summary>
    /// <param name="_obj">ターゲット</param>
    public static void StopColorAnimation(GameObject _obj)
    {
        TweenColor tween_color = _obj.GetComponent<TweenColor>();
        if (tween_color == null)
        {
            return;
        }
        // DestroyImmediate removes the component at once rather than after the current update, so
        // no further tween step can change the white set next. Objects without a TweenColor are
        // left untouched, including their color.
        Object.DestroyImmediate(tween_color);
        UIWidget widget = _obj.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = Color.white;
        }
    }

    /// <summary>
    /// 赤点滅アニメを再生する
    /// </summary>
    /// <param name="_obj">ターゲット</param>
    /// <param name="_style">ループタイプ</param>
    public static void PlayRedBlickAnimation(GameObject _obj, UITweener.Style _style = UITweener.Style.Loop)
    {
        // Fades between dark red (0.5,0,0) and full red over one second with the given loop style,
        // through PlayColorAnimation.
        PlayColorAnimation(_obj, new Color(0.5f, 0.0f, 0.0f, 1.0f), Color.red, 1.0f, _style);
    }

    /// <summary>
    /// カラーのアニメを再生する
    /// </summary>
    /// <param name="_obj">ターゲット</param>
    /// <param name="_from">開始色</param>
    /// <param name="_to">終了色</param>
    /// <param name="_duration">時間</param>
    /// <param name="_style">ループタイプ</param>
    public static void PlayColorAnimation(GameObject _obj, Color _from, Color _to, float _duration, UITweener.Style _style = UITweener.Style.Loop)
    {
        // An existing TweenColor is reused and reconfigured rather than a second one being added,
        // so calling again replaces the previous color animation. Reset and Play(true) restart it
        // from the from color. StopColorAnimation removes it and sets the widget back to white.
        TweenColor tween_color = _obj.GetComponent<TweenColor>();
        if (tween_color == null)
        {
            tween_color = _obj.AddComponent<TweenColor>();
        }
        if (tween_color == null)
        {
            return;
        }
        tween_color.enabled     = true;
        tween_color.from        = _from;
        tween_color.to          = _to;
        tween_color.duration    = _duration;
        tween_color.style       = _style;
        tween_color.enabled     = true;

        tween_color.Reset();
        tween_color.Play(true);
    }
    /// <summary>
    /// ボタン全体のフェード設定を行う
    /// </summary>
    /// <param name="_button">入力をかけるオブジェクト</param>
    /// <param name="_enable">ボタンを有効にするかどうか</param>
    /// <param name="_duration">フェードの時間</param>
    public static void ButtonFade(MenuCommonButton _button, bool _enable, float _duration = 0.1f)
	{
		// Any TweenAlphaChild already attached is removed first so only the new fade drives the
		// alpha. Object.Destroy removes it after the current update rather than immediately.
		TweenAlphaChild fade = _button.GetComponent<TweenAlphaChild>();
		if (fade != null)
		{
			Object.Destroy(fade);
		}

        // ダイレクトに値が変わるパターンにするかどうか
        //  無効化と同じ状態なら変更をかける必要がないので強制的に出力変更
        //  引数による出力変更
		bool direct_chng = _duration == 0.0f ? true : false;
		if (_button.collider.enabled == _enable)
		{
			// The change is immediate when the duration is 0, or when the collider already matches
			// _enable and the button is already in the requested input state. For example,
			// enabling an already enabled button sets alpha to 1 with no tween. The collider is
			// switched before any fade starts, so a button fading out cannot be tapped and one
			// fading in already can.
			direct_chng = true;
		}
		
		// クリック処理を変更しておかない
		// とフェードインをしているのに
		// クリックできてしまう
		_button.collider.enabled = _enable;

		// 設定値
		float alphaVal = _enable ? 1.0f : 0.0f;

		// ダイレクトに値が変わるかどうか
		if (direct_chng == true)
		{
			MenuUtil.SetAlphaChild(_button.gameObject, alphaVal);
		}
		else
		{
			float durationVal = _duration;
			// The tween samples time 0 at once, so the start alpha shows from the first frame. The
			// finish handler destroys the tween component; IsButtonFade stops reporting a fade
			// once it is gone.
			TweenAlphaChild tweenFadeObj = TweenAlphaChild.Begin(_button.gameObject, durationVal, alphaVal);
			tweenFadeObj.Sample(0.0f, false);
			tweenFadeObj.onFinished = (tw) =>
			{
				Object.Destroy(tw);
			};
		}
	}


	/// <summary>
    /// ボタン全体のフェード中かどうか
    /// </summary>
    /// <param name="_button">入力をかけるオブジェクト</param>
    public static bool IsButtonFade(MenuCommonButton _button)
	{
		//非活性なら問答無用でfalseを返す
		if( _button.gameObject.activeSelf == false )
		{
			// Inactive buttons never count as fading, even when a TweenAlphaChild is still
			// attached. For active buttons the presence of the component is the whole test.
			return false;
		}
		
		TweenAlphaChild fade = _button.GetComponent<TweenAlphaChild>();
		if (fade != null)
		{
			//フェード中ならtrueを返す
			return true;
		}
		//フェード中じゃないのでfalseを返す
		return false;
	}

    /// <summary>
    /// お宝レア度からスプライト名を取得する。
    /// </summary>
    /// <param name="_info">アイテム情報</param>
    /// <returns>お宝レア度スプライト名</returns>
    public static string GetTresureRareSpriteName(GDSItemConfig.BaseInfo _info)
    {
        if (_info == null)
        {
            return string.Empty;
        }
        // Ranks 2 and 3 have their own sprites. Every other rank, including 0, 1 and any value
        // above 3, uses tre1. A null info returns an empty name.
        switch(_info.rare_rank)
        {
            case 2:
                return "tre2";
            case 3:
                return "tre3";
            default:
                return "tre1";
        }
    }

    /// <summary>
    /// 武器・防具の装備箇所をチェックする
    /// 主装備と副装備の区分け
    /// </summary>
    /// <param name="_ctgy">装備場所</param>
    /// <param name="_item_info">装備タイプの情報</param>
    /// <return>装着可能ならtrue</return>
    public static bool IsCheckItemTypeToEquipParts(GDDCharaStatus.EQUIUP_PARTS _ctgy, GDSItemConfig.EquipInfo _item_info)
    {
        // Checks whether the item may go into _ctgy. For weapons, the main slot takes any type
        // IsItemTypeWeapon accepts, the sub weapon slot only MASHROOM and the crystal slot only
        // CHARGE. For armor, each body part takes its own type group and the three accessory slots
        // take whatever IsItemTypeAccessory accepts. Any other pairing is false.
        // GetEquipPartsFromItemType maps types onto slots in the other direction.
        if (_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON)
        {
            switch (_ctgy)
            {
                case GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON:   // メイン武器
                    return IsItemTypeWeapon(_item_info.item_ctgy, _item_info.item_type);
                case GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON:    // サブ武器
                    return _item_info.item_type == (uint)GDSItemConfig.TYPE.MASHROOM;     // 奇想武器のみ対応 
                case GDDCharaStatus.EQUIUP_PARTS.CRYSTAL:      // クリスタルはチャージのみ
                    return _item_info.item_type == (uint)GDSItemConfig.TYPE.CHARGE;
            }
        }
        else if (_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR)
        {
            switch (_ctgy)
            {
                case GDDCharaStatus.EQUIUP_PARTS.HEAD:      // 頭
                    return _item_info.item_type == (uint)GDSItemConfig.TYPE.CHARGE;     // チャージ対応 
                case GDDCharaStatus.EQUIUP_PARTS.BODY:      // 体
                    return _item_info.item_type == (uint)GDSItemConfig.TYPE.MASHROOM ||     // 奇想鎧対応 
                        _item_info.item_type == (uint)GDSItemConfig.TYPE.MATERIAL_OTHER ||      // 練金バック対応 
                        _item_info.item_type == (uint)GDSItemConfig.TYPE.AXE;       // 伐採工具対応 
                case GDDCharaStatus.EQUIUP_PARTS.WAIST:      // 腰
                    return _item_info.item_type == (uint)GDSItemConfig.TYPE.PRESENT;     // 採取道具対応 
                case GDDCharaStatus.EQUIUP_PARTS.ARM:        // 腕
                    return _item_info.item_type == (uint)GDSItemConfig.TYPE.MAGIC_SHINE;     // 魔法磨き道具対応 
                case GDDCharaStatus.EQUIUP_PARTS.LEG:        // 足
                    return _item_info.item_type == (uint)GDSItemConfig.TYPE.CONSUME_QUEST;
                case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1:      // アクセサリ
                case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2:      // アクセサリ
                case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3:      // アクセサリ
                    return IsItemTypeAccessory(_item_info.item_ctgy, _item_info.item_type);     //アクセサリ武器区分け
            }
        }
        return false;
    }

    /// <summary>
    /// 武器・防具の装備箇所をチェックする
    /// 主装備と副装備の区分け
    /// </summary>
    /// <param name="_ctgy">装備場所</param>
    /// <param name="_item_id">装備タイプのＩＤ</param>
    /// <return>装着可能ならtrue</return>
    public static bool IsCheckItemTypeToEquipParts(GDDCharaStatus.EQUIUP_PARTS _ctgy, uint _item_id)
    {
        // Looks the item up as equipment with JOB.NONE; ids that are not equipment give false.
        GDSItemConfig.EquipInfo item_info = GameDataManager.ItemConfig.SearchEquip(_item_id, GameDataCommon.JOB.NONE);
        if (item_info != null)
        {
            return IsCheckItemTypeToEquipParts(_ctgy, item_info);
        }
        return false;
    }

    /// <summary>
	/// 同じアイテムタイプかどうか
	/// (ベースアイテムIDを比較)
	/// </summary>
	/// <param name="_item_id1">比較元ベースアイテムID</param>
	/// <param name="_item_id2">比較対象ベースアイテムID</param>
	/// <returns>同じならtrue</returns>
	public static bool IsSameItemType(uint _item_id1, uint _item_id2)
    {
        // Both ids must resolve, and an unknown id on either side gives false. Two items count as
        // the same type when both category and type match, so two different items of the weapon
        // category and SWORD type compare equal.
        GDSItemConfig db = GameDataManager.ItemConfig;
        GDSItemConfig.BaseInfo item_info1 = db.SearchAll(_item_id1);
        if (item_info1 == null)
        {
            return false;
        }
        GDSItemConfig.BaseInfo item_info2 = db.SearchAll(_item_id2);
        if (item_info2 == null)
        {
            return false;
        }

        return IsSameItemType(item_info1, item_info2);
    }

    /// <summary>
	/// 同じアイテムタイプかどうか
	/// (ベースアイテム情報を比較)
	/// </summary>
	/// <param name="_item_info1">比較元ベースアイテム情報</param>
	/// <param name="_item_info2">比較対象ベースアイテム情報</param>
	/// <returns>同じならtrue</returns>
	public static bool IsSameItemType(GDSItemConfig.BaseInfo _item_info1, GDSItemConfig.BaseInfo _item_info2)
    {
        // Neither argument is checked for null here; the id overload does that before calling.
        return _item_info1.item_ctgy == _item_info2.item_ctgy && _item_info1.item_type == _item_info2.item_type;
    }

    /// <summary>
    /// キャラに装備をセットする
    /// 変化ステータスを返す
    /// </summary>
    /// <param name="_parts">装備場所</param>
    /// <param name="_handle">装備するインベントリハンドル</param>
    /// <param name="_diff_chara_status">変化したキャラ総合ステータスを返す場所</param>
    /// <param name="_max_equip_status">装備最大変更値を格納する場所</param>
    /// <param name="_without_set_eff">セット加算しないかどうか</param>
    /// <param name="_without_rank_eff">クランランク加算しないかどうか</param>
    public static void SetEquipCharaStatus(GDDCharaStatus.EQUIUP_PARTS _parts, INVENTORY_HANDLE _handle, int[] _diff_chara_status, int[] _max_equip_status = null, bool _without_set_eff = false, bool _without_rank_eff = false )
    {
        // 装備変更後のキャラ総合ステータスをみる
        MenuUtil.PreviewEquipCharaStatus(_parts, _handle, _diff_chara_status, _max_equip_status, _without_set_eff, _without_rank_eff );

        // PreviewEquipCharaStatus fills the diff arrays and restores the old equipment. The new
        // equipment is then set for real, so the arrays describe the change this call makes.
        GDDPlayerData player_data = PlayDataManager.PlayerData;
        player_data.SetEquip(_parts, _handle, true);
    }

	/// <summary>
	/// 装備変更後のキャラのステータスをプレビューする
	/// </summary>
	/// <param name="_parts">装備箇所</param>
	/// <param name="_handle">インベントリのキーとなるハンドル</param>
	/// <param name="_diff_chara_status">プレビュー後のステータスを格納する配列</param>
    /// <param name="_max_equip_status">装備最大変更値を格納する場所</param>
	/// <param name="_without_set_eff">セット加算しないかどうか</param>
    /// <param name="_without_rank_eff">クランランク加算しないかどうか</param>
	public static void PreviewEquipCharaStatus(GDDCharaStatus.EQUIUP_PARTS _parts, INVENTORY_HANDLE _handle, int[] _diff_chara_status, int[] _max_equip_status, bool _without_set_eff, bool _without_rank_eff)
	{
        GDDPlayerData player_data = PlayDataManager.PlayerData;
        GDDCharaStatus chara_status = player_data.PlayerStatus;
        // The six figures taken before the change are the Atk, Def, Mag and Agi battle results,
        // then the GetCre and GetGat values, in that order. The diff array uses the same order and
        // must hold at least six entries.
        int[] prev_status = new int[6]
        {
			chara_status.CalcBtlRsltAtk(_without_set_eff, false, _without_rank_eff), 
			chara_status.CalcBtlRsltDef(_without_set_eff, false, _without_rank_eff), 
			chara_status.CalcBtlRsltMag(_without_set_eff, false, _without_rank_eff),
			chara_status.CalcBtlRsltAgi(_without_set_eff, false, _without_rank_eff),
			chara_status.GetCre(true, _without_set_eff, _without_rank_eff),
			chara_status.GetGat(true, _without_set_eff, _without_rank_eff)
		};

		// 装備の最大変更値を求める
        INVENTORY_HANDLE prev_handle = player_data.CurEquipHandle.equip_slot[(int)_parts];
        if (_max_equip_status != null)
        {
            // _max_equip_status needs at least four entries. It is updated only when the slot was
            // empty and a real handle is being equipped. It then receives the new item's own Atk,
            // Def, Mag and Agi for the current job. Swapping one item for another leaves it
            // unchanged.
            if(prev_handle.IsNull && !_handle.IsNull)        // 装備を外した状態から変更したら（装備の最大変更値のみ差分を出す）
            {
                GDDInventoryStatus.EquipData equip_data = PlayDataManager.InventoryStatus.GetEquipData(_handle);
                GDSItemConfig.EquipInfo equip_info = equip_data != null ? GameDataManager.ItemConfig.SearchEquip(equip_data.item_id, GameDataCommon.JOB.NONE) : null;
                if (equip_info != null)
                {
                    GameDataCommon.JOB job_id = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
                    _max_equip_status[0] += equip_info.CalcEquipRsltParam(job_id, GDSCharaParam.BTL_STATUS.ATK, equip_data.item_lv, equip_data.eskill_list);
                    _max_equip_status[1] += equip_info.CalcEquipRsltParam(job_id, GDSCharaParam.BTL_STATUS.DEF, equip_data.item_lv, equip_data.eskill_list);
                    _max_equip_status[2] += equip_info.CalcEquipRsltParam(job_id, GDSCharaParam.BTL_STATUS.MAG, equip_data.item_lv, equip_data.eskill_list);
                    _max_equip_status[3] += equip_info.CalcEquipRsltParam(job_id, GDSCharaParam.BTL_STATUS.AGI, equip_data.item_lv, equip_data.eskill_list);
                }
            }
        }

        // 装備を一時的に変更してキャラ総合ステータスをみる
        player_data.SetEquip(_parts, _handle, true);

		//差分を返す
		_diff_chara_status[0] += chara_status.CalcBtlRsltAtk(_without_set_eff, false, _without_rank_eff) - prev_status[0];
		// Differences are added to the caller's array rather than stored, so it must start at zero
		// or already hold differences meant to be summed. After the stats are read with the new
		// item, the previous handle is put back. For example, attack 120 before and 135 with the
		// item adds 15 to entry 0.
		_diff_chara_status[1] += chara_status.CalcBtlRsltDef(_without_set_eff, false, _without_rank_eff) - prev_status[1];
		_diff_chara_status[2] += chara_status.CalcBtlRsltMag(_without_set_eff, false, _without_rank_eff) - prev_status[2];
		_diff_chara_status[3] += chara_status.CalcBtlRsltAgi(_without_set_eff, false, _without_rank_eff) - prev_status[3];
		_diff_chara_status[4] += chara_status.GetCre(true, _without_set_eff, _without_rank_eff) - prev_status[4];
		_diff_chara_status[5] += chara_status.GetGat(true, _without_set_eff, _without_rank_eff) - prev_status[5];

        // 装備を元に戻しておく
        player_data.SetEquip(_parts, prev_handle, true);
	}



    /// <summary>
    /// スプライト文字列とカラー
    /// </summary>
    public static string GetTextColorTag(Color32 _color)
    {
        // Each channel is written as two uppercase hex digits and alpha is dropped.
        // Color32(255,160,49,255) gives [FFA031], the same form as the color tag tables above.
        return "[" + _color.r.ToString("X2") + _color.g.ToString("X2") + _color.b.ToString("X2") + "]";
    }
    
	/// <summary>
	/// スプライト文字列職業
	/// </summary>
	/// <param name="_job">職業</param>
	public static string GetJobSpriteName(GameDataCommon.JOB _job)
	{
        // Jobs other than the four listed, including NONE, get job00_none.
        switch (_job)
        {
            case GameDataCommon.JOB.SOLDIER:      // 戦士
                return "job01_warrior"; 

            case GameDataCommon.JOB.MAGE:  // 魔法使い
                return "job02_magician";

            case GameDataCommon.JOB.THIEF:     // 盗賊
                return "job03_thief";

            case GameDataCommon.JOB.BARD:       // 吟遊詩人
                return "job04_minstrel";
        }
		return "job00_none";
	}
    /// <summary>
    /// 制作のスプライト名取得
    /// </summary>
    public static string GetCreateSpriteName(PuzzleManager.MakeType _type)
    {
        // Make types not listed return an empty name, and GetGatherSpriteName below does the same
        // for picking types.
        switch (_type)
        {
            case PuzzleManager.MakeType.Smithy:
                return "ico_create01";
            case PuzzleManager.MakeType.Alchemy:
                return "ico_create02";
            case PuzzleManager.MakeType.Craft:
                return "ico_create03";
            case PuzzleManager.MakeType.Magic:
                return "ico_create04";

        }
        return string.Empty;
    }

    /// <summary>
    /// 採取のスプライト名取得
    /// </summary>
    public static string GetGatherSpriteName(PickingManager.PickingType _type)
    {
        switch (_type)
        {
            case PickingManager.PickingType.Mine:
                return "ico_gather01";
            case PickingManager.PickingType.Dig:
                return "ico_gather02";
            case PickingManager.PickingType.Cut:
                return "ico_gather03";
            case PickingManager.PickingType.MagicShine:
                return "ico_gather04";
        }
        return string.Empty;
    }

    /// <summary>
    /// クランのスプライト名取得
    /// GUILD Enum を使用する
    /// </summary>
    public static string GetGuildSpriteName(GameDataCommon.GUILD _id)
    {
        // GuildConfig supplies the guild info for the enum, and the info overload turns parts_no
        // into a sprite name. A guild with no info gives an empty name.
        return GetGuildSpriteName(GameDataManager.GuildConfig.SearchGuild(_id));   
    }

    /// <summary>
    /// クランのスプライト名取得
    /// GuildInfo.parts_no　を使用
    /// </summary>
    public static string GetGuildSpriteName(GDSGuildConfig.GuildInfo _guild_info)
    {
        // parts_no is padded to two digits, so 3 gives ico_comp03 and 12 gives ico_comp12.
        return _guild_info != null ? "ico_comp" + _guild_info.parts_no.ToString("d2") : string.Empty;
    }



	/// <summary>
	/// 装備カテゴリのスプライトを取得
    /// アイコンと名前の組み合わせスプライト
	/// </summary>
    /// <param name="_category">装備カテゴリ</param>
    /// <returns>UI用のスプライト名</returns>
	public static string GetEquipCategorySpriteName(GDDCharaStatus.EQUIUP_PARTS _category)
	{
		// Both equip-slot sprite names share the code from GetEquipCategoryName, with equ_set_icon
		// or ico_ctg_ in front. A slot without a code leaves just the prefix.
		return "equ_set_icon" + GetEquipCategoryName(_category);
	}

    /// <summary>
    /// アイテムのカテゴリスプライトを取得
    /// </summary>
    /// <param name="_item_ctgy">装備カテゴリ</param>
    /// <param name="_item_type">装備カテゴリ</param>
    /// <returns>UI用のスプライト名</returns>
    public static string GetCategoryIconSpriteName(uint _item_ctgy, uint _item_type)
    {
        // A few category and type pairs use fixed codes: crystal weapons, important and quest
        // items, armor of the MATERIAL_OTHER or AXE type, both rune categories, and all
        // consumables and materials whatever their type. Any other pair is written as a two-digit
        // category plus a two-digit type, so category 4 with type 7 yields ico_ctg_0407.
        string tmp = string.Empty;
        if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON && _item_type == (uint)GDSItemConfig.TYPE.CRYSTAL) // クリスタル
        {
            tmp = "0415";
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT || _item_ctgy == (uint)GDSItemConfig.CATEGORY.QUEST) // 貴重品
        {
			tmp = "0601";
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR && _item_type == (uint)GDSItemConfig.TYPE.MATERIAL_OTHER)
        {
			tmp = "0502";			// 仕方なく防具の０５型を使う
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR && _item_type == (uint)GDSItemConfig.TYPE.AXE)
        {
			tmp = "0502";			// 防具の０５型を使う
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.SKILL_RUNE || _item_ctgy == (uint)GDSItemConfig.CATEGORY.ABILITY_RUNE) // ルーン
        {
            tmp = "0800";           // ０８００型を使う
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.CONSUME) // 回復アイテム
        {
            tmp = "0201";
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL) // 素材
        {
            tmp = "0301";
        }
        else
        {
            tmp = _item_ctgy.ToString("d2") + _item_type.ToString("d2");
                    }
        return "ico_ctg_" + tmp;
    }
    /// <summary>
    /// アイテムのカテゴリスプライトを取得
    /// </summary>
    /// <param name="_item_info">アイテム情報</param>
    /// <returns>UI用のスプライト名</returns>
    public static string GetCategoryIconSpriteName(GDSItemConfig.BaseInfo _item_info)
    {
        return MenuUtil.GetCategoryIconSpriteName(_item_info.item_ctgy, _item_info.item_type);
    }

    /// <summary>
    /// カテゴリのスプライトタグを取得
    /// </summary>
    public static string GetCategoryIconTagText(GDSItemConfig.BaseInfo _item_info)
    {
        // Wraps the category sprite name in angle brackets, the same form as the recipe icon tag
        // from GetRecipeIconTag.
        return "<" + MenuUtil.GetCategoryIconSpriteName(_item_info) + ">";
    }

    /// <summary>
    /// 装備カテゴリのスプライトを取得
    /// </summary>
    /// <param name="_category">装備カテゴリ</param>
    /// <returns>UI用のスプライト名</returns>
	public static string GetEquipCategoryIconSpriteName(GDDCharaStatus.EQUIUP_PARTS _category)
	{
		return "ico_ctg_" + GetEquipCategoryName(_category);
	}

	/// <summary>
	/// 装備カテゴリの名前を取得
	/// </summary>
	/// <param name="_category">装備カテゴリ</param>
	/// <returns>装備カテゴリの名前</returns>
	private static string GetEquipCategoryName(GDDCharaStatus.EQUIUP_PARTS _category)
	{
		// The three accessory slots share one code. Slots not listed return an empty code.
		switch (_category)
		{
			case GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON:
				return "0400";
			case GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON:
				return "0402";
			case GDDCharaStatus.EQUIUP_PARTS.CRYSTAL:
				return "0401";
			case GDDCharaStatus.EQUIUP_PARTS.HEAD:
				return "0501";
			case GDDCharaStatus.EQUIUP_PARTS.BODY:
				return "0502";
			case GDDCharaStatus.EQUIUP_PARTS.WAIST:
				return "0503";
			case GDDCharaStatus.EQUIUP_PARTS.ARM:
				return "0504";
			case GDDCharaStatus.EQUIUP_PARTS.LEG:
				return "0505";
            case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1:
            case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2:
            case GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3:
                return "0515";
        }

		return string.Empty;
	}


	/// <summary>
	/// アイテムタイプからキャラクターの装備スロットを取得
	/// </summary>
	/// <param name="_item_ctgy">アイテムカテゴリー</param>
	/// <param name="_item_type">アイテムタイプ</param>
	/// <returns>キャラクターの装備スロット</returns>
	public static GDDCharaStatus.EQUIUP_PARTS GetEquipPartsFromItemType(uint _item_ctgy, uint _item_type)
	{
		// Weapons go to the main weapon slot for any type other than MASHROOM or CHARGE. Armor
		// types map onto one slot each, and WHIP, CUDGEL, STICK, HARP and WEAPON_MAX all map onto
		// ACCESSORY1. Unknown armor types and any other category return NUM, which callers must
		// treat as no slot. GetEquipPartsFromBaseInfo applies the same mapping to a BaseInfo.
		switch (_item_ctgy)
		{
			case (uint)GDSItemConfig.CATEGORY.WEAPON:
						    switch (_item_type)
						    {
							    case (uint)GDSItemConfig.TYPE.MASHROOM:
								    return GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON;
							    case (uint)GDSItemConfig.TYPE.CHARGE:
                                    return GDDCharaStatus.EQUIUP_PARTS.CRYSTAL;
							    default:
								    return GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON;
						    }
			case (uint)GDSItemConfig.CATEGORY.ARMOR:
						    switch (_item_type)
						    {
							    case (uint)GDSItemConfig.TYPE.CHARGE:
								    return GDDCharaStatus.EQUIUP_PARTS.HEAD;
							    case (uint)GDSItemConfig.TYPE.MASHROOM:
							    case (uint)GDSItemConfig.TYPE.MATERIAL_OTHER:
							    case (uint)GDSItemConfig.TYPE.AXE:
								    return GDDCharaStatus.EQUIUP_PARTS.BODY;
							    case (uint)GDSItemConfig.TYPE.PRESENT:
								    return GDDCharaStatus.EQUIUP_PARTS.WAIST;
							    case (uint)GDSItemConfig.TYPE.MAGIC_SHINE:
								    return GDDCharaStatus.EQUIUP_PARTS.ARM;
							    case (uint)GDSItemConfig.TYPE.CONSUME_QUEST:
								    return GDDCharaStatus.EQUIUP_PARTS.LEG;
                                case (uint)GDSItemConfig.TYPE.WHIP:   //多腕以降の装備武器や防具の一部はアクセサリーから装着できるように
                                case (uint)GDSItemConfig.TYPE.CUDGEL:
                                case (uint)GDSItemConfig.TYPE.STICK:
                                case (uint)GDSItemConfig.TYPE.HARP:
                                case (uint)GDSItemConfig.TYPE.WEAPON_MAX:   // アクセサリー
                                    return GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1;
							    default:
								    return GDDCharaStatus.EQUIUP_PARTS.NUM;
						    }
			default:
				return GDDCharaStatus.EQUIUP_PARTS.NUM;
		}
	}


    /// <summary>
    /// ランク解放能力データが有効かどうか
    /// </summary>
    /// <param name="_rank_eff">ランク解放能力データ</param>
    /// <returns>有効ならtrue</returns>
    public static bool IsValidRankEffect(GDSItemConfig.RankEffectData[] _rank_eff)
    {
        // True only for a non-null array with at least one entry.
        return _rank_eff != null && _rank_eff.Length > 0;
    }

    /// <summary>
    /// ランク解放能力データに渡されたアイテムがあるかどうか
    /// </summary>
    /// <param name="_rank_eff_list">ランク解放能力データ</param>
    /// <param name="_item_id">アイテムＩＤ</param>
    /// <returns>あるならtrue</returns>
    public static bool IsContainRankEffectItem(GDSItemConfig.RankEffectData[] _rank_eff_list, uint _item_id)
    {
        // A null list or an item id of 0 gives false; otherwise the entries are scanned for an
        // exact item_id match.
        if (_rank_eff_list == null || _item_id == 0)
        {
            return false;
        } 
        foreach (GDSItemConfig.RankEffectData eff in _rank_eff_list)
        {
            if (eff.item_id == _item_id)
            {
                return true;
            }
        }
        return false;
    }

	/// <summary>
    /// アイテムのカテゴリ名を取得する
    /// </summary>
    /// <param name="_item_ctgy">アイテムカテゴリ</param>
    /// <param name="_item_type">アイテムタイプ</param>
    /// <returns>アイテムのカテゴリ名</returns>
    public static string GetCategoryText(uint _item_ctgy, uint _item_type)
    {
        // Weapon text is looked up with the item type as the index. Armor of the seven body types
        // uses its type directly. The five accessory types use the type minus 3, so a type value
        // of 20 reads entry 17 of the armor text. Armor of any other type, and categories not
        // listed, return an empty string.
        if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON)   // 武器
        {
            return GameDataManager.SearchSystemTextString("itm_sta_info_weapon", (int)_item_type);
        }
        if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR)    // 防具
        {
            if( _item_type == (uint)GDSItemConfig.TYPE.CHARGE || 
                _item_type == (uint)GDSItemConfig.TYPE.MASHROOM ||
                _item_type == (uint)GDSItemConfig.TYPE.MATERIAL_OTHER ||
                _item_type == (uint)GDSItemConfig.TYPE.PRESENT ||
                _item_type == (uint)GDSItemConfig.TYPE.MAGIC_SHINE ||
                _item_type == (uint)GDSItemConfig.TYPE.AXE ||
                _item_type == (uint)GDSItemConfig.TYPE.CONSUME_QUEST )
            {
            return GameDataManager.SearchSystemTextString("itm_sta_info_armor", (int)_item_type);
        }
            if (_item_type == (uint)GDSItemConfig.TYPE.WHIP ||
                _item_type == (uint)GDSItemConfig.TYPE.CUDGEL ||
                _item_type == (uint)GDSItemConfig.TYPE.STICK ||
                _item_type == (uint)GDSItemConfig.TYPE.HARP ||
                _item_type == (uint)GDSItemConfig.TYPE.WEAPON_MAX)
            {
                return GameDataManager.SearchSystemTextString("itm_sta_info_armor", (int)_item_type - 3);
        }
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.CONSUME)   // 回復アイテム
        {
            return GameDataManager.SearchSystemTextString("itm_sta_info_consume", (int)_item_type);
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.MATERIAL)  // 素材
        {
            return GameDataManager.SearchSystemTextString("itm_sta_info_material", (int)_item_type);
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.QUEST || _item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT)    // クエストアイテム or 貴重品
        {
            return GameDataManager.SearchSystemTextString("itm_sta_category_important");
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.CHARGE)    // パーティ強化
        {
            return GameDataManager.SearchSystemTextString("itm_sta_info_charge", (int)_item_type);
        }
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.SKILL_RUNE || _item_ctgy == (uint)GDSItemConfig.CATEGORY.ABILITY_RUNE)
        {
            return GameDataManager.SearchSystemTextString("itm_sta_info_rune");
        }

        return string.Empty;
    }

    /// <summary>
    /// 所持しているアイテムから、インベントリハンドルを１つ見つける
    /// </summary>
    public static INVENTORY_HANDLE SearchItemHandle(uint _item_id)
    {
        // When several stacks of the item exist, the one with the smallest Index is returned; with
        // none, a handle built from 0 is returned. GetInitEquip below takes the first array entry
        // instead and does not compare indices.
        INVENTORY_HANDLE[] handles = PlayDataManager.InventoryStatus.SearchHandle(_item_id);

        if (handles == null || handles.Length == 0)
            return new INVENTORY_HANDLE( 0 );

        // 一番若いインデックスを返す
        INVENTORY_HANDLE tmp = handles[0];
        for ( int i = 1; i < handles.Length; ++i )
        {
            if ( tmp.Index > handles[i].Index )
            {
                tmp = handles[i];
            }
        }

        return tmp;
    }

    /// <summary>
    /// ルーン合成で除外されるルーンの装着されている位置を求める
    /// </summary>
    /// <param name="_chara_status">キャラクターのデータ</param>
    /// <param name="_item_id">合成するルーンのＩＤ</param>
    /// <returns></returns>
    public static int GetExcludeShareAbilitySlot(GDDCharaStatus _chara_status, uint _item_id)
    {
        // Returns the first ability slot, in slot order, whose rune is named in the given rune's
        // exclusion list. Empty slots (0) and slots already holding the same rune are skipped. An
        // item id of 0, an unknown rune, a rune without an exclusion list, or no match gives -1.
        if (_item_id == 0)
        {
            return -1;
        }
        GDSItemConfig.RuneInfo rune_info = GameDataManager.ItemConfig.SearchRune(_item_id);
        if (rune_info == null || rune_info.elclude_rune_list == null)
        {
            return -1;
        }

        for (int i = 0, max = _chara_status.AbilityNum; i < max; ++i)
        {
            uint slot_item = _chara_status.AbilitySlot[i];
            if (slot_item == 0 || slot_item == rune_info.item_id)
            {
                // 空きスロットか、同じルーンなら除外しない
                continue;
            }
            // 除外ルーン
            for (int j = 0; j < rune_info.elclude_rune_list.Length; ++j)
            {
                if (slot_item == rune_info.elclude_rune_list[j])
                {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// 武器かどうか
    /// </summary>
    public static bool IsItemTypeWeapon(uint _item_ctgy, uint _item_type)
    {
        // The main-weapon check used by IsCheckItemTypeToEquipParts. Only the weapon category with
        // one of the twelve listed types passes, so MASHROOM and CHARGE weapons, which belong to
        // the sub and crystal slots, do not.
        if (_item_ctgy != (uint)GDSItemConfig.CATEGORY.WEAPON)   // 武器
        {
            return false;
        }

        if (_item_type == (uint)GDSItemConfig.TYPE.BOW ||           // 弓
            _item_type == (uint)GDSItemConfig.TYPE.AXE ||           // 斧
            _item_type == (uint)GDSItemConfig.TYPE.BOOK ||     // 本
            _item_type == (uint)GDSItemConfig.TYPE.SWORD ||         // 剣
            _item_type == (uint)GDSItemConfig.TYPE.STAFF ||           // 杖
            _item_type == (uint)GDSItemConfig.TYPE.DAGGER ||          // 短剣
            _item_type == (uint)GDSItemConfig.TYPE.SPEAR ||         // 槍 
            _item_type == (uint)GDSItemConfig.TYPE.BROOM ||          // 箒
            _item_type == (uint)GDSItemConfig.TYPE.HARP ||          // 楽器
            _item_type == (uint)GDSItemConfig.TYPE.STICK ||         // 杖
            _item_type == (uint)GDSItemConfig.TYPE.WHIP ||          // 鞭
            _item_type == (uint)GDSItemConfig.TYPE.CUDGEL)          // 棍棒
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 装備テストでアイテム表示から装備を外せるかのフラグ
    /// </summary>
    /// <returns>true 外せる false 外せない</returns>
    public static bool IsEnableRemoveEquip(uint _item_ctgy, uint _item_type)
    {
        // Among weapons only the MASHROOM type can be removed; every armor piece can be removed;
        // any other category cannot.
        switch ( (GDSItemConfig.CATEGORY)_item_ctgy )
        {
            case GDSItemConfig.CATEGORY.WEAPON:
                GDSItemConfig.TYPE type = (GDSItemConfig.TYPE)_item_type;
                switch ( type )
                {
                    case GDSItemConfig.TYPE.MASHROOM:
                        return true;
                }
                return false;
            case GDSItemConfig.CATEGORY.ARMOR:
                return true;
        }
        return false;
    }

    /// <summary>
    /// 外す必要のある装備品のリストを取得
    /// (アイテムタイプから)
    /// </summary>
    /// <returns>list[][0] item_ctgy list[][1] item_type</returns>
    public static uint[][] GetEquipRemoveList(uint _item_ctgy, uint _item_type)
    {
        // 外せるもの
        List<uint[]> list = new List<uint[]>();

        // 武器
        if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON)
        {
            // Returns the category and type pairs that conflict with the given item and must be
            // taken off first, each as a two-element array of category then type. Daggers and
            // spears conflict with MASHROOM weapons, and the reverse. Among armor, AXE conflicts
            // with five types and MATERIAL_OTHER with three. Unlisted pairs return an empty array,
            // never null.
            switch ((GDSItemConfig.TYPE)_item_type)
            {
                case GDSItemConfig.TYPE.DAGGER:
                case GDSItemConfig.TYPE.SPEAR:
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.WEAPON, (uint)GDSItemConfig.TYPE.MASHROOM });
                    break;
                case GDSItemConfig.TYPE.MASHROOM:
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.WEAPON, (uint)GDSItemConfig.TYPE.DAGGER });
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.WEAPON, (uint)GDSItemConfig.TYPE.SPEAR });
                    break;
            }
        }
        // 防具
        else if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR)
        {
            switch((GDSItemConfig.TYPE)_item_type)
            {
                case GDSItemConfig.TYPE.MASHROOM:
                case GDSItemConfig.TYPE.PRESENT:
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.MATERIAL_OTHER });
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.AXE });
                    break;
                case GDSItemConfig.TYPE.MAGIC_SHINE:
                case GDSItemConfig.TYPE.CONSUME_QUEST:
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.AXE });
                    break;
                case GDSItemConfig.TYPE.MATERIAL_OTHER:
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.MASHROOM });
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.PRESENT });
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.AXE });
                    break;
                case GDSItemConfig.TYPE.AXE:
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.MASHROOM });
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.PRESENT });
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.MAGIC_SHINE });
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.CONSUME_QUEST });
                    list.Add(new uint[] { (uint)GDSItemConfig.CATEGORY.ARMOR, (uint)GDSItemConfig.TYPE.MATERIAL_OTHER });
                    break;
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// 初期装備品の装備場所から装備品を取得する
    /// </summary>
    /// <param name="_job_id">職業</param>
    /// <param name="_slot">装備スロット</param>
    /// <returns></returns>
    public static INVENTORY_HANDLE GetInitEquip(GameDataCommon.JOB _job_id, GDSCharaParam.INIT_EQIP_SLOT _slot)
    {
        // Reads the job's configured initial item for the slot and returns the first handle the
        // inventory search gives for it. An unknown job, or an item the player does not own, gives
        // a handle built from 0.
        GDSCharaParam.CharaParam param = GameDataManager.CharaParam.SearchCharaParam(_job_id);
        if (param == null)
        {
            return new INVENTORY_HANDLE( 0 );
        }

        // _slot is used directly as an index into init_equip, so it must be within that array.
        uint item_id = param.init_equip[(int)_slot];

        INVENTORY_HANDLE[] handles = PlayDataManager.InventoryStatus.SearchHandle(item_id);
        if (handles == null || handles.Length == 0)
        {
            return new INVENTORY_HANDLE( 0 );
        }

        return handles[0];
    }

    /// <summary>
    /// アクセサリかどうか
    /// </summary>
    /// <param name="_base_info">アイテム情報</param>
    /// <returns>アクセサリならtrue</returns>
    public static bool IsItemTypeAccessory(GDSItemConfig.BaseInfo _base_info)
    {
        if (_base_info == null)
        {
            return false;
        }
        return IsItemTypeAccessory(_base_info.item_ctgy, _base_info.item_type);
    }

    /// <summary>
    /// アクセサリかどうか
    /// </summary>
    /// <param name="_item_ctgy">アイテムカテゴリー</param>
    /// <param name="_item_type">アイテムType</param>
    /// <returns>アクセサリならtrue</returns>
    public static bool IsItemTypeAccessory(uint _item_ctgy, uint _item_type)
    {
        // Accessory status is decided by type within the armor category. The WHIP, CUDGEL, STICK,
        // HARP and WEAPON_MAX values count as accessories only on armor; the same type values on
        // weapons are ordinary weapons.
        if (_item_ctgy != (uint)GDSItemConfig.CATEGORY.ARMOR)   // 防具 
        {
            return false;
        }
        if (_item_type == (uint)GDSItemConfig.TYPE.WHIP ||   //多腕以降の装備防具の一部はアクセサリーから装着できるように
            _item_type == (uint)GDSItemConfig.TYPE.CUDGEL ||
            _item_type == (uint)GDSItemConfig.TYPE.STICK ||
            _item_type == (uint)GDSItemConfig.TYPE.HARP ||
            _item_type == (uint)GDSItemConfig.TYPE.WEAPON_MAX)    // アクセサリー
        {
            return true;
        }
        return false;
    }

	/// <summary>
	/// マウントかどうか
	/// </summary>
	/// <param name="_item_id">アイテムＩＤ</param>
	/// <returns>マウントかどうか</returns>
	public static bool IsItemTypeMount(uint _item_id)
	{
		// The id and BaseInfo overloads both reduce to the category and type pair. Unknown ids and
		// null infos give false.
		GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_item_id);
		if (base_info == null)
		{
			return false;
		}
		return IsItemTypeMount(base_info.item_ctgy, base_info.item_type);
	}

/// <summary>
    /// マウントかどうか
    /// </summary>
	/// <param name="_base_info">アイテム情報</param>
	/// <returns>マウントかどうか</returns>
    public static bool IsItemTypeMount(GDSItemConfig.BaseInfo _base_info)
	{
		if (_base_info == null)
		{
			return false;
		}
		return IsItemTypeMount(_base_info.item_ctgy, _base_info.item_type);
    }

	/// <summary>
    /// マウントかどうか
    /// </summary>
	/// <param name="_item_ctgy">アイテムカテゴリー</param>
	/// <param name="_item_type">アイテムType</param>
    /// <returns>マウントかどうか</returns>
    public static bool IsItemTypeMount(uint _item_ctgy, uint _item_type)
	{
		if (_item_ctgy != (uint)GDSItemConfig.CATEGORY.IMPORTANT)   // 重要品 
		{
			return false;
		}
		if (_item_type == (uint)GDSItemConfig.TYPE.RIDE) // マウント
		{
			return true;
		}
		return false;
    }

	/// <summary>
	/// レシピかどうか
	/// </summary>
	/// <param name="_base_info">アイテム情報</param>
	/// <returns>レシピならtrue</returns>
	public static bool IsItemCategoryRecipe(GDSItemConfig.BaseInfo _base_info)
	{
		if (_base_info == null)
		{
			return false;
		}
		return IsItemCategoryRecipe(_base_info.item_ctgy);
	}

	/// <summary>
	/// レシピかどうか
	/// </summary>
	/// <param name="_item_ctgy">アイテムカテゴリー</param>
	/// <returns>レシピならtrue</returns>
	public static bool IsItemCategoryRecipe(uint _item_ctgy)
    {
        // Exactly the five recipe categories count, the same five that GetInvAggType maps onto the
        // recipe aggregation types.
        if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_RECOVER ||
            _item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_MATERIAL ||
            _item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_WEAPON ||
            _item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_ARMOR ||
            _item_ctgy == (uint)GDSItemConfig.CATEGORY.RECIPE_IMPORTANT)
        {
            return true;
        }
        return false;
    }

	/// <summary>
	/// 経験値の書かどうか
	/// </summary>
	/// <param name="_base_info">アイテム情報</param>
	/// <returns>経験値の書ならtrue</returns>
	public static bool IsItemTypeExp(GDSItemConfig.BaseInfo _base_info)
	{
		if (_base_info == null)
		{
			return false;
		}
		GDSItemConfig.ConsumeInfo consume_info = _base_info as GDSItemConfig.ConsumeInfo;
		if (consume_info == null)
		{
			return false;
		}
		// An experience book is any consumable whose effect list contains an EXP effect. Items
		// whose info is not a ConsumeInfo are never books, whatever their category.
		GDSItemConfig.EffectInfo find_info = consume_info.SearchEffect(GDSItemConfig.EFFECT_TYPE.EXP);
		return find_info != null ? true : false;
	}

	/// <summary>
	/// 経験値の書かどうか
	/// </summary>
	/// <param name="_item_id">アイテムＩＤ</param>
	/// <returns>経験値の書ならtrue</returns>
	public static bool IsItemTypeExp(uint _item_id)
    {
        GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_item_id);
        if (base_info == null)
        {
            return false;
        }
        return IsItemTypeExp(base_info);
    }

    /// <summary>
    /// クエストアイテムかどうか
    /// </summary>
	/// <param name="_base_info">アイテム情報</param>
	/// <returns>クエストアイテムかどうか</returns>
    public static bool IsItemCategoryQuest(GDSItemConfig.BaseInfo _base_info)
	{
		if (_base_info == null)
		{
			return false;
		}
		return IsItemCategoryQuest(_base_info.item_ctgy);
	}

	/// <summary>
    /// クエストアイテムかどうか
    /// </summary>
	/// <param name="_item_ctgy">アイテムカテゴリー</param>
	/// <returns>クエストアイテムかどうか</returns>
    public static bool IsItemCategoryQuest(uint _item_ctgy)
	{
		if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.QUEST)  // クエストアイテム
		{
			return true;
		}
		return false;
    }

	/// <summary>
    /// その他カテゴリか
    /// </summary>
	/// <param name="_base_info">アイテム情報</param>
	/// <returns>その他カテゴリならtrue</returns>
    public static bool IsItemCategoryOther(GDSItemConfig.BaseInfo _base_info)
	{
		if (_base_info == null)
		{
			return false;
		}
		return IsItemCategoryOther(_base_info.item_ctgy, _base_info.item_type);
	}

	/// <summary>
	/// その他カテゴリか
	/// </summary>
	/// <param name="_item_ctgy">アイテムカテゴリー</param>
    /// <param name="_item_type">アイテムType</param>
	/// <returns>その他カテゴリならtrue</returns>
	public static bool IsItemCategoryOther(uint _item_ctgy, uint _item_type)
	{
		// Quest items always count as other; important items count only with the ACTION_CARD type.
		if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.QUEST)  // クエストアイテムは共通にしておく
		{
			return true;
		}
        if (_item_ctgy == (uint)GDSItemConfig.CATEGORY.IMPORTANT)  // 貴重品
        {
            if (_item_type == (uint)GDSItemConfig.TYPE.ACTION_CARD)  // カード
            {
                return true;
            }
        }
		return false;
    }

	/// <summary>
    /// スキルルーンがロックされているかどうか
    /// </summary>
    /// <param name="_rune_info">ベースアイテム情報</param>
    /// <returns>ロックされていたらtrue</returns>
    public static bool IsLockSkillRune(GDSItemConfig.RuneInfo _rune_info)
    {
        // Locked means not yet learned. The rune info is dereferenced directly, so it must not be
        // null.
        return !_rune_info.IsLearned();
    }

    /// <summary>
    /// アイテムの名前を取得する
    /// </summary>
    /// <param name="_item_id">アイテムＩＤ</param>
    /// <returns>アイテムの名前</returns>
    public static string GetItemName(uint _item_id)
    {
        // Unknown ids and a null name both come back as an empty string.
        GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll(_item_id);
        if (info != null)
        {
            string str = info.GetName();
            return str != null ? str : string.Empty;
        }
        return string.Empty;
    }
	/// <summary>
    /// アイテムの名前を取得する
    /// </summary>
	/// <param name="_info">アイテム情報</param>
    /// <returns>アイテムの名前</returns>
    public static string GetItemName(GDSItemConfig.BaseInfo _info)
    {
        if (_info != null)
        {
            string str = _info.GetName();
            return str != null ? str : string.Empty;
        }
        return string.Empty;
    }

	/// <summary>
    /// アイテムの名前を取得する
    /// </summary>
	/// <param name="_handle">インベントリハンドル</param>
    /// <returns>アイテムの名前</returns>
    public static string GetItemName(INVENTORY_HANDLE _handle)
    {
        // Goes through the item id, so a handle without inventory data becomes id 0, which is then
        // looked up like any other id.
        return GetItemName(GetItemId(_handle));
    }

	/// <summary>
    /// アイテムのIDを取得する
    /// </summary>
	/// <param name="_handle">インベントリハンドル</param>
    /// <returns>アイテムID</returns>
    public static uint GetItemId(INVENTORY_HANDLE _handle)
    {
        // Each handle accessor falls back to a neutral value when the handle has no inventory
        // entry. That value is id 0 here, and 0 items, null info, CATEGORY.NONE or TYPE.NONE in
        // the accessors below.
        GDDInventoryStatus.NormalData normalData = PlayDataManager.InventoryStatus.GetNormalData(_handle);
        if (normalData != null)
        {
            return normalData.item_id;
        }
        return 0;
    }

	/// <summary>
    /// アイテム個数を取得する
    /// </summary>
	/// <param name="_handle">インベントリハンドル</param>
    /// <returns>アイテム個数</returns>
    public static uint GetItemNum(INVENTORY_HANDLE _handle)
    {
        GDDInventoryStatus.NormalData normal_data = PlayDataManager.InventoryStatus.GetNormalData(_handle);
        if (normal_data != null)
        {
            return normal_data.stack_num;
        }
        return 0;
    }

	/// <summary>
    /// ベースアイテム情報を取得
    /// </summary>
	/// <param name="_handle">インベントリハンドル</param>
    /// <returns>ベース情報</returns>
    public static GDSItemConfig.BaseInfo GetItemBaseInfo(INVENTORY_HANDLE _handle)
    {
        GDDInventoryStatus.NormalData normal_data = PlayDataManager.InventoryStatus.GetNormalData(_handle);
        if (normal_data != null)
        {
            return GameDataManager.ItemConfig.SearchAll(normal_data.item_id);
        }
        return null;
    }

	/// <summary>
    /// アイテムのカテゴリーを取得する
    /// </summary>
	/// <param name="_handle">インベントリハンドル</param>
    /// <returns>アイテムカテゴリー</returns>
    public static GDSItemConfig.CATEGORY GetItemCategory(INVENTORY_HANDLE _handle)
    {
        GDDInventoryStatus.NormalData normal_data = PlayDataManager.InventoryStatus.GetNormalData(_handle);
        if (normal_data != null)
        {
            GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(normal_data.item_id);
            if (base_info != null)
            {
                return (GDSItemConfig.CATEGORY)base_info.item_ctgy;
            }
        }
        return GDSItemConfig.CATEGORY.NONE;
    }

	/// <summary>
    /// アイテムのタイプを取得する
    /// </summary>
	/// <param name="_handle">インベントリハンドル</param>
    /// <returns>アイテムのタイプ</returns>
    public static GDSItemConfig.TYPE GetItemType(INVENTORY_HANDLE _handle)
    {
        GDDInventoryStatus.NormalData normal_data = PlayDataManager.InventoryStatus.GetNormalData(_handle);
        if (normal_data != null)
        {
            GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(normal_data.item_id);
            if (base_info != null)
            {
                return (GDSItemConfig.TYPE)base_info.item_type;
            }
        }
        return GDSItemConfig.TYPE.NONE;
    }

    /// <summary>
    /// アイテムのカテゴリと種類が等しいかどうかを返す
    /// </summary>
    /// <param name="_item_id">アイテムID</param>
    /// <param name="_category">アイテムカテゴリー</param>
    /// <param name="_type">アイテムのタイプ</param>
    public static bool IsItemCategoryType(uint _item_id, GDSItemConfig.CATEGORY _category, GDSItemConfig.TYPE _type)
    {
        if (_item_id == 0)
        {
            return false;
        }
        // Category and type come from GDSItemConfig's static GetCategory and GetType applied to
        // the id itself, not from a config lookup as in the BaseInfo overload. An id of 0 is
        // rejected first.
        if (GDSItemConfig.GetCategory(_item_id) == _category &&
            GDSItemConfig.GetType(_item_id) == _type)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// アイテムのカテゴリと種類が等しいかどうかを返す
    /// </summary>
    /// <param name="_base_info">アイテム情報</param>
    /// <param name="_category">アイテムカテゴリー</param>
    /// <param name="_type">アイテムのタイプ</param>
    public static bool IsItemCategoryType(GDSItemConfig.BaseInfo _base_info, GDSItemConfig.CATEGORY _category, GDSItemConfig.TYPE _type)
    {
        if (_base_info == null)
        {
            return false;
        }
        if (_base_info.item_ctgy == (uint)_category &&
            _base_info.item_type == (uint)_type)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 装備品かどうかを返す
    /// </summary>
    /// <param name="_base_info">アイテム情報</param>
    public static bool IsItemEquipCategory(GDSItemConfig.BaseInfo _base_info)
    {
        if (_base_info == null)
        {
            return false;
        }

        // Only the WEAPON and ARMOR categories count as equipment. The id overload passes a null
        // info for unknown ids, which gives false.
        if (_base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON ||
            _base_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.ARMOR)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 装備品かどうかを返す
    /// </summary>
    /// <param name="_item_id">アイテムID</param>
    public static bool IsItemEquipCategory(uint _item_id)
    {
        GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_item_id);
        return IsItemEquipCategory(base_info);
    }

	/// <summary>
    /// スタック数を取得
    /// </summary>
	/// <param name="_item_id">アイテムＩＤ</param>
    /// <returns>アイテムのスタック数</returns>
    public static uint GetItemStackGroup(uint _item_id)
    {
        // Returns 0 for unknown items. GetPlayerAddableItemNum multiplies this value by the number
        // of free inventory frames, so there it acts as the amount one frame can hold.
        GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_item_id);
        if (base_info != null)
        {
            return base_info.stack_group;
        }
        return 0;
    }

	/// <summary>
    /// スタック最大数を取得
    /// （最大スタック数がなければ０を返す）
    /// </summary>
	/// <param name="_item_id">アイテムＩＤ</param>
    /// <returns>アイテムのスタック最大数</returns>
    public static uint GetItemStackMax(uint _item_id)
    {
        // 0 means no overall cap, and GetPlayerAddableItemNum skips its capping step in that case;
        // unknown ids also return 0.
        GDSItemConfig.BaseInfo base_info = GameDataManager.ItemConfig.SearchAll(_item_id);
        if (base_info != null)
        {
            return base_info.stack_max;
        }
        return 0;
    }

	/// <summary>
	/// 通貨を表す文言を返す
	/// </summary>
	public static string GetCurrencyString()
	{
        return GameDataManager.SearchSystemTextString("fairy_shop_list_currency");
    }

    /// <summary>
    /// 金額と通貨を表す文言を返す
    /// </summary>
    public static string GetCurrencyNumString(uint _money)
    {
        // The amount is written in plain decimal with no grouping, followed by the currency text,
        // so 1500 becomes 1500 followed by that text.
        return _money.ToString() + GameDataManager.SearchSystemTextString("fairy_shop_list_currency");
    }
    /// <summary>
    /// 数値の色を設定
    /// </summary>
    /// <param name="_label">設定するラベル</param>
    /// <param name="_over">超過色の表示にするか</param>
    public static void SetNumFontColor(UILabel _label, bool _over)
	{
		if (_over)
		{
			_label.color = MenuUtil.FONT_OVER_COLOR;
		}
		else
		{
			_label.color = MenuUtil.FONT_NORMAL_COLOR;
		}
	}

    /// <summary>
    /// 装備マークのスプライトを設定する
    /// </summary>
    public static void SetEquipMarkSprite(UISprite _sprite, EQUIP_MARK _mark)
    {
        if (_sprite == null)
        {
            return;
        }
        // E and any unlisted mark use ico_equip; a null sprite is ignored.
        switch (_mark)
        {
            case EQUIP_MARK.R:
                _sprite.spriteName = "ico_ride";
                break;
            case EQUIP_MARK.E_OTHER:
                _sprite.spriteName = "ico_equip2";
                break;

            case EQUIP_MARK.E:
            default:
                _sprite.spriteName = "ico_equip";
                break;
        }
    }


    /// <summary>
    /// NGワードのロード（入力時）
    /// </summary>
    public static IEnumerator LoadNGWordConfig(System.Action _finish)
    {
        // NGワードロード
        GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NGWord);

        // ロード完了まで待機
        while (GameDataManager.IsLoadingGameData)
        {
            yield return null;
        }

        // IsLoadingGameData is polled each frame, and the callback runs once it reads false. A
        // null callback is allowed.
        if (_finish != null)
        {
            _finish();
        }
    }

    /// <summary>
    /// NGワードの開放（入力時）
    /// </summary>
    public static void UnloadNGWordConfig()
    {
        // Frees the NG word data that LoadNGWordConfig loaded. CheckSring reads that data, so it
        // must only run while the data is loaded.
        GameDataManager.ClearGameData(GameDataManager.DataType.NGWord);
    }

    /// <summary>
    /// Results of CheckSring, listed in the order its checks run; Success is 0.
    /// </summary>
    public enum CheckStringResult
    {
        Success = 0,        // OK
        Error_Empty,        // 空テキスト
        Error_TooLong,      // 文字数オーバー
        Error_NoLetter,     // 使用不能文字
        Error_ForbiddenWord,// NGワード
    }

    /// <summary>
    /// 小書きの仮名を通常の大きさのひらがなに変換する（NGワードチェック時に、小書きでの書き分けに効果を発揮）.
    /// </summary>
    /// <param name="_text">変換対象の文字列</param>
    /// <returns>変換後の文字列</returns>
    public static string ToUpperHiragana(string _text)
    {
        // Maps each small kana, hiragana or katakana, to the full-size hiragana, so ッ and っ both
        // become つ. Other characters, including full-size katakana, are left unchanged. CheckSring
        // applies it to both the input and each NG word, so spellings that differ only in small
        // kana still match.
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(ぁ|ァ)", "あ");
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(ぃ|ィ)", "い");
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(ぅ|ゥ)", "う");
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(ぇ|ェ)", "え");
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(ぉ|ォ)", "お");
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(っ|ッ)", "つ");
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(ゃ|ャ)", "や");
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(ゅ|ュ)", "ゆ");
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(ょ|ョ)", "よ");
        _text = System.Text.RegularExpressions.Regex.Replace(_text, "(ゎ|ヮ)", "わ");
        return _text;
    }

    /// <summary>
    /// 文字列チェック（文字数とスペースオンリーの制限を含む）
    /// </summary>
    public static CheckStringResult CheckSring(string _text,int _max_len)
    {
        // 空テキストチェック
        if (_text.Trim().Length == 0)
        {
            // エラーを返す
            return CheckStringResult.Error_Empty;
        }
        // 文字数チェック
        if (_text.Length > _max_len)
        {
            // エラーを返す
            return CheckStringResult.Error_TooLong;
        }
        // 半角カナ使用チェック
        if (System.Text.RegularExpressions.Regex.IsMatch(_text,"[ｱ-ﾞ]"))
        {
            // Checks run in this order: text that is empty or only whitespace after Trim, then
            // text longer than _max_len, then any half-width katakana in the range ｱ to ﾞ. The
            // first failing check decides the result. Length counts UTF-16 code units, so a
            // character outside the basic plane counts as two.
            return CheckStringResult.Error_NoLetter;
        }

        // 制限文字以外が使われているか
        string spLetter = "[^\\p{IsBasicLatin}"            // 半角英数字
                        + "\\p{IsHalfwidthandFullwidthForms}"   // カタカナ等
                        + "\\p{IsCJKUnifiedIdeographs}"         // 漢字
                        + "\\p{IsHiragana}"                     // ひらがな
                        + "\\p{IsKatakana}"                     // カタカナ
                        + "\\p{IsCJKSymbolsandPunctuation}";    // 日本語で使われる記号。『、。〃〄々〆〇〈〉《》「」『』【】〒〓〔〕〖〗〘〙〜〝〞〟〠〡・丶〱〲〳ー〴〵』
        // The pattern is a negated character class of the allowed Unicode blocks. The characters
        // from SPLetterList are added inside the same brackets before they close, so they are
        // allowed too. Any character outside all of these fails with Error_NoLetter.
        spLetter += GameDataManager.NGWord.SPLetterList;
        spLetter += "]";
        if (System.Text.RegularExpressions.Regex.IsMatch(_text,spLetter))
        {
            // エラーを返す
            return CheckStringResult.Error_NoLetter;
        }

        // NGワードの判定部分
        System.Globalization.CompareInfo c = System.Globalization.CultureInfo.CurrentCulture.CompareInfo;
        // ひらがな小文字を検査前に大文字へ紐付けしておく.
        string string_hiragana = ToUpperHiragana(_text);

        // Each NG word is normalized with ToUpperHiragana and searched for as a substring of the
        // normalized input. A forbidden word anywhere in the text rejects it, not only an exact
        // match.
        string[] ngWordlist = GameDataManager.NGWord.NGWordList;
        foreach (string str in ngWordlist)
        {
            // ここで比較する文字列、判定する文字列に小文字と大文字のひらがなが出来ると面倒くさいので、小文字のひらがなは大文字に直しておく.
            string string_hiragana2 = ToUpperHiragana(str);
            // The comparison ignores kana type, letter case and character width, using the current
            // culture's rules. Hiragana and katakana, upper and lower case, and half-width and
            // full-width forms of a word all match each other.
            System.Globalization.CompareOptions co = (System.Globalization.CompareOptions.IgnoreKanaType
                                                    | System.Globalization.CompareOptions.IgnoreCase
                                                    | System.Globalization.CompareOptions.IgnoreWidth) ;
            if (c.IndexOf(string_hiragana, string_hiragana2,co) >= 0)
            {
                // エラーを返す
                return CheckStringResult.Error_ForbiddenWord;
            }
        }

        // Reached only when every check above has passed.
        return CheckStringResult.Success;
    }

    /// <summary>
    /// テキスト行数を取得
    /// </summary>
    public static int GetLineNum(string _text)
    {
        // Counts newline characters and adds one, so an empty string is 1 line and text with two
        // newline characters is 3 lines. Carriage returns are not counted.
        char[] charTextArray = _text.ToCharArray();
        char[] cr = System.Array.FindAll(charTextArray, c => c == '\n');
        return cr.Length + 1;
    }

    /// <summary>
    /// アイテム超過保護状態かどうか
    /// </summary>
    /// <returns>超過保護状態ならtrue</returns>
    public static bool IsItemOver()
    {
        // True when any of the four OVER inventory categories holds at least one entry.
        GDDInventoryStatus inv = PlayDataManager.InventoryStatus;
        return inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_RECOVER) > 0 ||
               inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_WEAPON) > 0 ||
               inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_ARMOR) > 0 ||
               inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_MATERIAL) > 0;
    }

    /// <summary>
    /// アイテム所持数が上限かどうか
    /// </summary>
    /// <returns>アイテムが最大ならtrue</returns>
    public static bool IsItemFull()
    {
        // True when either the NORMAL or the EQUIP category has reached its limit from
        // GetPlayerInvCategoryMaxNum. The OVER categories are not counted here.
        GDDInventoryStatus inv = PlayDataManager.InventoryStatus;
        return inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.NORMAL) >= GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.NORMAL) ||
               inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.EQUIP) >= GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY.EQUIP);
    }

    /// <summary>
    /// プレイヤーのインベントリカテゴリ毎の最大値
    /// </summary>
    /// <param name="_inv_ctgy">インベントリカテゴリ</param>
    public static int GetPlayerInvCategoryMaxNum(GDDInventoryStatus.INV_CATEGORY _inv_ctgy)
    {
        return PlayDataManager.InventoryStatus.GetInvCategoryLimitNum(_inv_ctgy);
    }

    /// <summary>
    /// プレイヤーが後どのくらいそのアイテムを入れられるか
    /// </summary>
    /// <param name="_item_id">確認したいアイテムID</param>
    public static uint GetPlayerAddableItemNum(uint _item_id)
    {
        // フェアリーコインは特殊処理
        if (_item_id == MenuUtil.FAIRY_COIN_ITEM_ID)
        {
            // Fairy coins are capped by free_max on the player's coin info rather than by
            // inventory frames. With free 30 and free_max 100 the result is 70, and a free count
            // at or above the cap gives 0.
            int dif_num = PlayDataManager.PlayerData.FairyCoinInfo.free;
            int max_stock_num = PlayDataManager.PlayerData.FairyCoinInfo.free_max;
            int add_num = max_stock_num - dif_num;
            if (add_num <= 0)
            {
                return 0;
            }
            return (uint)add_num;
        }

        if (GameDataManager.ItemConfig.SearchAll(_item_id) == null)
        {
            return 0;
        }

        GDSItemConfig.CATEGORY ctgy = GDSItemConfig.GetCategory(_item_id);
        GDDInventoryStatus.INV_CATEGORY tmp_ctg = GDDInventoryStatus.GetCategory(ctgy);
        // Free frames are the category limit minus the frames in use. A negative value, meaning
        // more frames are in use than the limit allows, gives 0.
        int dif_safe_item_kind = GetPlayerInvCategoryMaxNum(tmp_ctg) - PlayDataManager.InventoryStatus.GetInvCategoryCount(tmp_ctg);     // 枠がどれくらい空いているか
        if (dif_safe_item_kind < 0)
        {
            return 0;   // 不正対処
        }
        uint max_rest_stock_num;
        max_rest_stock_num = PlayDataManager.InventoryStatus.GetPatentItemNum(_item_id);                                // すでに入ってる数
        // The ceiling is the amount already held (GetPatentItemNum) plus a full stack group in
        // every free frame. With 5 held, 2 free frames and a group of 99, it is 5 + 2 times 99 =
        // 203. The value returned on this path therefore includes the amount already held.
        max_rest_stock_num += (uint)dif_safe_item_kind * GetItemStackGroup(_item_id);   // 空いている枠にスタック最大数入れたらいくつになるか

        // オーバーしていたら
        if (max_rest_stock_num > GetItemStackMax(_item_id) && GetItemStackMax(_item_id) > 0)
        {
            // When a positive stack max is exceeded, the result becomes the stack max minus the
            // current count from GetItemNum, so a max of 150 with 40 held gives 110.
            max_rest_stock_num = GetItemStackMax(_item_id) - PlayDataManager.InventoryStatus.GetItemNum(_item_id);
        }
        return max_rest_stock_num;
    }
    /// <summary>
    /// 預けられるアイテム数
    /// </summary>
    /// <param name="_item_id">確認したいアイテムID</param>
    public static uint GetPlayerBankAddableItemNum(uint _item_id)
    {
        // Same calculation as GetPlayerAddableItemNum, but against the bank category from
        // GetBankCategory and the bank counts, and without the fairy coin case.
        if (GameDataManager.ItemConfig.SearchAll(_item_id) == null)
        {
            return 0;
        }
        GDSItemConfig.CATEGORY ctgy = GDSItemConfig.GetCategory(_item_id);
        GDDInventoryStatus.INV_CATEGORY tmp_ctg = GDDInventoryStatus.GetBankCategory(ctgy);
        int dif_safe_item_kind = GetPlayerInvCategoryMaxNum(tmp_ctg) - PlayDataManager.InventoryStatus.GetInvCategoryCount(tmp_ctg);     // 枠がどれくらい空いているか
        if (dif_safe_item_kind < 0)
        {
            return 0;   // 不正対処
        }
        uint max_rest_stock_num;
        max_rest_stock_num = PlayDataManager.InventoryStatus.GetBankPatentItemNum(_item_id);                                // すでに入ってる数
        max_rest_stock_num += (uint)dif_safe_item_kind * GetItemStackGroup(_item_id);   // 空いている枠にスタック最大数入れたらいくつになるか

        // オーバーしていたら
        if (max_rest_stock_num > GetItemStackMax(_item_id) && GetItemStackMax(_item_id) > 0)
        {
            max_rest_stock_num = GetItemStackMax(_item_id) - PlayDataManager.InventoryStatus.GetBankItemNum(_item_id);
        }
        return max_rest_stock_num;
    }

    /// <summary>
    /// 装備の基本パラメータ値
    /// </summary>
    /// <param name="_item_info">アイテム情報</param>
    /// <param name="_prm_type">パラメータのタイプ</param>
    /// <returns>パラメータ値</returns>
    public static short CalcEquipBaseParam(GDSItemConfig.EquipInfo _item_info, GDSItemConfig.EQUIP_PARAM _prm_type, byte _item_lv, GDSItemConfig.EquipSkill[] _eskil_list = null)
    {
        // Forwards to the equipment's own calculation; unlike CalcEquipRsltParam below, no job is
        // involved.
        return _item_info.CalcEquipBaseParam(_prm_type, _item_lv, _eskil_list);
    }

	/// <summary>
    /// フィールドで表示する値
	/// PlayerData.PlayerStatus.CurJobIDを参照するので、別JOBで計算したい場合はこの関数以外を使用する事
    /// </summary>
    /// <param name="_item_info">アイテム情報</param>
    /// <param name="_prm_type">パラメータのタイプ</param>
    /// <returns>バトルステータス値</returns>
    public static short CalcEquipRsltParam(GDSItemConfig.EquipInfo _item_info, GDSCharaParam.BTL_STATUS _prm_type, byte _item_lv, GDSItemConfig.EquipSkill[] _eskil_list = null)
    {
		// The current job is used by default, but four weapon types force their own job whatever
		// job the player has. A SWORD is calculated as SOLDIER, a DAGGER as THIEF, a STAFF as MAGE
		// and a SPEAR as BARD. Armor and other weapon types use the current job.
		GameDataCommon.JOB job_id = PlayDataManager.PlayerData.PlayerStatus.CurJobID;

		// 武器は職業専用の武器がある
		// その為、特殊対応を行う必要がある
		if (_item_info.item_ctgy == (uint)GDSItemConfig.CATEGORY.WEAPON)
		{
			switch (_item_info.item_type)
			{
				case (uint)GDSItemConfig.TYPE.SWORD: 	job_id = GameDataCommon.JOB.SOLDIER;break;    // 剣
				case (uint)GDSItemConfig.TYPE.DAGGER: 	job_id = GameDataCommon.JOB.THIEF;break;   // 短剣
				case (uint)GDSItemConfig.TYPE.STAFF: 		job_id = GameDataCommon.JOB.MAGE;break;// 杖
				case (uint)GDSItemConfig.TYPE.SPEAR: 	job_id = GameDataCommon.JOB.BARD;break;     // 槍
				default :break;
			}
		}

        return _item_info.CalcEquipRsltParam(job_id, _prm_type, _item_lv, _eskil_list);
	}

	/// <summary>
	/// ネットワーク使用環境かどうか
	/// </summary>
	public static bool IsNetworkServer()
	{
		// Returns true unconditionally; no environment check is made.
		return true;
	}

	/// <summary>
	/// カード性能を取得する
	/// </summary>
	/// <param name="_type">情報タイプ</param>
	/// <param name="_on_end">完了時のコールバック</param>
	/// <returns></returns>
	public static IEnumerator GetStatusCardParam(GDSStatusCardConfig.ParamType _type, System.Action<bool, int> _on_end)
	{
        // Registers a request for the card_status game data and polls NetTask each frame until it
        // is done. The task is unregistered right after the response is read.
        int task_id = NetTask.Regist(Net.ActionApi.GameDataStored_get_gamedata_by_name(new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name()
		{
			game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.card_status
		}));
        while (NetTask.IsDone(task_id) == false)
        {
            yield return null;
        }
        Net.GameDataStoredAction.ResponseParam_get_gamedata_by_name res = Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse(NetTask.GetResult(task_id));
		NetTask.Unregist(task_id);

        // A failed request shows the retry message, but the callback is still invoked with is_ok
        // false and a value computed from the response's card_status. The callback must check the
        // flag before using the value.
        if (!res.is_ok)
        {
            NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
        }

		if (_on_end != null)
		{
			_on_end(res.is_ok, GameDataManager.StatusCardConfig.GetParam((int)res.card_status, _type));
		}
	}

	/// <summary>
	/// 通常のスタック数を持っているインベントリタイプの枠数を取得する
	/// </summary>
	/// <returns>通常のスタック数</returns>
	public static int GetNormalStackInvCategoryCount()
    {
        // Counts every frame of the normal-stack kind, including the OVER_RECOVER and
        // OVER_MATERIAL overflow categories, unlike IsItemFull, which compares NORMAL alone with
        // its limit.
        GDDInventoryStatus inv = PlayDataManager.InventoryStatus;
        int temp_stack = inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.NORMAL) +
				        inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_RECOVER) +
				        inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_MATERIAL);
		return temp_stack;
    }

	/// <summary>
	/// 装備スタック数を持っているインベントリタイプの枠数を取得する
	/// </summary>
	/// <returns>装備スタック数</returns>
	public static int GetEquipStackInvCategoryCount()
	{
		// The equipment counterpart: EQUIP plus OVER_WEAPON and OVER_ARMOR.
		GDDInventoryStatus inv = PlayDataManager.InventoryStatus;
		int temp_stack = inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.EQUIP) +
						inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_WEAPON) +
						inv.GetInvCategoryCount(GDDInventoryStatus.INV_CATEGORY.OVER_ARMOR);
		return temp_stack;
	}

    /// <summary>
    /// 指定のベースアイテムに合う装備品スロットの情報を取得する
    /// 装飾品の場合は、同じカテゴリのスロットを優先して返す
    /// 見つからない場合は主装飾品の情報を返す
    /// </summary>
    /// <param name="_pos">装備スロット</param>
    /// <param name="_base_info">アイテム情報</param>
    public static GDDCharaStatus.EquipItemStatus GetEquipPartsItemStatus(GDDCharaStatus.EQUIUP_PARTS _pos, GDSItemConfig.BaseInfo _base_info)
    {
        // For accessories the slot argument is ignored. ACCESSORY1 to ACCESSORY3 are scanned in
        // order, and the first whose item has the same category and type as _base_info is
        // returned; otherwise the ACCESSORY1 status, which may be null. For anything else the
        // status at _pos is returned, but only when _pos is numerically below ACCESSORY2;
        // otherwise the result is null.
        bool isAccessory = MenuUtil.IsItemTypeAccessory(_base_info);

        GDDCharaStatus charaStatus = PlayDataManager.PlayerData.PlayerStatus;

        GDDCharaStatus.EquipItemStatus result = null;
        if (isAccessory && _base_info != null)
        {
            //装飾品ならば装備スロットを全て見て、
            //　同じ装飾品タイプがあればそれを返す
            //　それも叶わない場合は第一装飾品の情報を渡す

            GDDCharaStatus.EQUIUP_PARTS[] accpartslist = { GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2, GDDCharaStatus.EQUIUP_PARTS.ACCESSORY3 };

            for (int i = 0; i < accpartslist.Length; ++i)
            {
                GDDCharaStatus.EquipItemStatus partStatus = charaStatus.EquipSlot[(int)accpartslist[i]];
                if (partStatus == null)
                {
                    continue;
                }

                GDSItemConfig.BaseInfo partBaseInfo = GameDataManager.ItemConfig.SearchAll(partStatus.item_id);
                if (partBaseInfo == null)
                {
                    continue;
                }
                if (MenuUtil.IsSameItemType(partBaseInfo.item_id, _base_info.item_id))
                {      
                    return partStatus;
                }

            }

            // 見つからなかったら第一装飾品を返す
		    return charaStatus.EquipSlot[(int)GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1];

        }
        else
        {
            // 装飾品以外の場合は　指定スロットの状態を渡す
            if ((int)_pos < (int)GDDCharaStatus.EQUIUP_PARTS.ACCESSORY2)
            {
                result = charaStatus.EquipSlot[(int)_pos];
            }
        }
        return result;
    }

	/// <summary>
	/// 指定アイテムが装着するスロットの場所を取得
	/// </summary>
	/// <param name="_item_info">アイテム情報</param>
	public static GDDCharaStatus.EQUIUP_PARTS GetEquipPartsFromBaseInfo( GDSItemConfig.BaseInfo _item_info )
	{
		// Same mapping as GetEquipPartsFromItemType, taken from a BaseInfo. A null info, unknown
		// armor types and categories other than weapon and armor give NUM.
		if ( _item_info == null )
		{
			return GDDCharaStatus.EQUIUP_PARTS.NUM;
		}

		switch ( _item_info.item_ctgy )
		{
			case (uint)GDSItemConfig.CATEGORY.WEAPON:   // 武器
				switch ( _item_info.item_type )
				{
					case (uint)GDSItemConfig.TYPE.MASHROOM: 	return GDDCharaStatus.EQUIUP_PARTS.SUB_WEAPON; 		// サブ武器
					case (uint)GDSItemConfig.TYPE.CHARGE:   	return GDDCharaStatus.EQUIUP_PARTS.CRYSTAL; 	    // クリスタル
					default:                                    return GDDCharaStatus.EQUIUP_PARTS.MAIN_WEAPON; 	// メイン武器
				}

			case (uint)GDSItemConfig.CATEGORY.ARMOR:
				switch ( _item_info.item_type )
				{
					case (uint)GDSItemConfig.TYPE.CHARGE:
                                                                        return GDDCharaStatus.EQUIUP_PARTS.HEAD;	        // 頭
					case (uint)GDSItemConfig.TYPE.MASHROOM:
					case (uint)GDSItemConfig.TYPE.MATERIAL_OTHER:
					case (uint)GDSItemConfig.TYPE.AXE:
                                                                        return GDDCharaStatus.EQUIUP_PARTS.BODY;	        // 体
					case (uint)GDSItemConfig.TYPE.PRESENT:	return GDDCharaStatus.EQUIUP_PARTS.WAIST;			// 腰
					case (uint)GDSItemConfig.TYPE.MAGIC_SHINE:	return GDDCharaStatus.EQUIUP_PARTS.ARM;				// 腕
					case (uint)GDSItemConfig.TYPE.CONSUME_QUEST:	return GDDCharaStatus.EQUIUP_PARTS.LEG;			// 足
					case (uint)GDSItemConfig.TYPE.WHIP:   //多腕以降の装備武器や防具の一部はアクセサリーから装着できるように
					case (uint)GDSItemConfig.TYPE.CUDGEL:
					case (uint)GDSItemConfig.TYPE.STICK:
					case (uint)GDSItemConfig.TYPE.HARP:
					case (uint)GDSItemConfig.TYPE.WEAPON_MAX:	// アクセサリー
                                                                                    return GDDCharaStatus.EQUIUP_PARTS.ACCESSORY1;      

                    default:    return GDDCharaStatus.EQUIUP_PARTS.NUM;
				}

			default:    return GDDCharaStatus.EQUIUP_PARTS.NUM;
		}
	}


	/// <summary>
	/// 指定アイテムを装着する前に装着していた装備品のステータスを取得
	/// </summary>
	/// <param name="_base_info">アイテム情報</param>
	public static GDDCharaStatus.EquipItemStatus GetPrevItemStatus(GDSItemConfig.BaseInfo _base_info)
	{
		// Chains the slot lookup with GetEquipPartsItemStatus, so an accessory is compared against
		// all three accessory slots rather than only ACCESSORY1.
		GDDCharaStatus.EQUIUP_PARTS parts = GetEquipPartsFromBaseInfo( _base_info );
		return GetEquipPartsItemStatus(parts, _base_info);
	}

	/// <summary>
    /// 騎乗モデル名を取得
    /// </summary>
    /// <param name="_item_id">アイテム情報</param>
    public static string GetRideModelName(uint _item_id)
    {
        // An item without ride data gives an empty model name; the motion lookup below behaves the
        // same way.
        GDSRideConfig.RideData rideData = GameDataManager.RideConfig.SearchRideData(_item_id);
        if (rideData != null)
        {
            return rideData.GetModelName();
        }
        return string.Empty;
    }
    /// <summary>
    /// 騎乗モデルモーションを取得
    /// </summary>
    /// <param name="_item_id">アイテム情報</param>
    public static string GetRideModelMotionName(uint _item_id)
    {
        GDSRideConfig.RideData rideData = GameDataManager.RideConfig.SearchRideData(_item_id);
        if (rideData != null)
        {
            return rideData.GetModelMotionName();
        }
        return string.Empty;
    }




    // 非同期処理版が使いづらくなったので追加
    /// <summary>
	/// 画像アセット直読み込み
	/// </summary>
    public static Texture2D SyncLoadImageDirect(string _path)
	{
		// Reads the file bytes synchronously through AssetLoader. A failed read returns null
		// without a log entry.
		byte[] buf = AssetLoader.LoadBytes(_path);
		if( buf == null )
		{
			// ロード失敗
			return null;
		}
		// The 1×1 ARGB32 texture without mipmaps only holds the result: LoadImage replaces its
		// size and contents with the decoded image. A decode failure is logged with the path and
		// returns null.
		Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		texture.name = _path;
		bool ret = texture.LoadImage( buf );
        if (!ret)
        {
            Log.PrintMenu("LoadError => 「" + (_path) + "」", Log.Level.Error);
            return null;
        }
		return texture;
	}

	/// <summary>
	/// アプデ鯖から配布された画像アセットを直読み込み
	/// </summary>
    public static Texture2D SyncLoadImageFromUpdate(string _file_name)
    {
		// Prefixes the file name with Data/Image/Update/, so the name must be relative to that
		// folder.
		return SyncLoadImageDirect( "Data/Image/Update/" + _file_name );
    }


	/// <summary>
	/// イメージボタンのスプライトを変更する
	/// </summary>
	/// <param name="_image_btn"></param>
    /// <param name="_sprite_name"></param>
	public static void ChangeImageButtonSprite( UIImageButton _image_btn, string _sprite_name ) 
	{
        if (_image_btn == null)
        {
            return;
        }

	    // Sets the target's current sprite, when there is a target, and sets all four state
	    // sprites to the same name. The button then keeps this image when hovered, pressed or
	    // disabled.
	    UISprite result_sprite = _image_btn.target;
	    if (result_sprite != null)
		    result_sprite.spriteName = _sprite_name;

        _image_btn.normalSprite = _sprite_name;
        _image_btn.hoverSprite = _sprite_name;
        _image_btn.pressedSprite = _sprite_name;
        _image_btn.disabledSprite = _sprite_name;
    }


    /// <summary>
    /// セット効果のライン表示を設定する
    /// </summary>
    /// <param name="_widget">セット効果ヘッダウィジェット</param>
    /// <param name="_visibility">ヘッダの表示がONかどうか</param>
    public static void SetSetEffectLine(UIWidget _widget, bool _visibility)
    {
        if (_widget == null)
        {
            return;
        }

        // 表示を切り替えてから色の同期を設定する
        Common.Utility.SetActive(_widget, _visibility);
        if (_visibility)
        {
            // A SyncColor is added only if none exists. It is then pointed at the shared
            // TweenSetEffectColorWidget and synced at once so the line starts in step with that
            // widget. This runs only when the line is being shown.
            SyncColor sync_color = _widget.GetComponent<SyncColor>();
            if (sync_color == null)
            {
                sync_color = _widget.gameObject.AddComponent<SyncColor>();
            }
            sync_color.SyncWidget = GameManager.MenuProperty.TweenSetEffectColorWidget;
            sync_color.UpdateSync();
        }
    }

    /// <summary>
    /// レイキャストを行う
    /// </summary>
    /// <param name="_camera">レイキャストを行うカメラ</param>
    /// <param name="inPos">レイを飛ばす位置</param>
    /// <param name="hit">レイキャストの結果</param>
    public static bool Raycast( UICamera _camera, Vector3 inPos, ref RaycastHit hit )
    {
        Vector3 tPos = inPos;

        // 画面外は処理しない
        Vector3 vec = _camera.camera.ScreenToViewportPoint(tPos);
        // Screen positions outside the camera viewport, 0 to 1 on both axes, are rejected before
        // any ray is cast.
        if (vec.x < 0f || vec.x > 1f || vec.y < 0f || vec.y > 1f)
        {
            return false;
        }

        Ray ray = _camera.camera.ScreenPointToRay(tPos);
        float dist = _camera.camera.farClipPlane - _camera.camera.nearClipPlane;
        // The ray length is the distance between the near and far clip planes, and only layers in
        // the camera's event mask are hit. With several hits, they are sorted nearest first, and
        // the nearest one whose point is visible in its UIPanel wins.
        RaycastHit[] hits = Physics.RaycastAll(ray, dist, _camera.eventReceiverMask);
        // ヒットが複数あった場合の判定

        if (hits.Length > 1)
        {
            // ヒット物とカメラとの距離で近い順にソート
            System.Array.Sort(hits, (RaycastHit r1, RaycastHit r2) => r1.distance.CompareTo(r2.distance));

            // ソート結果から描画されているパネルにヒットしたものを返す
            for (int i = 0, max = hits.Length; i < max; i++)
            {
                // 表示されているならヒットしたものとして返す
                if (MenuUtil.IsRaycastVisible(ref hits[i]))
                {
                    hit = hits[i];
                    return true;
                }
            }
        }
        // ヒットが単数の場合でもパネルが表示されているか
        else if (hits.Length == 1 && MenuUtil.IsRaycastVisible(ref hits[0]))
        {
            hit = hits[0];
            return true;
        }


        // ヒットしているけど非表示なら再度レイキャストしてヒットしたコライダを返す
        bool ret = Physics.Raycast(ray, out hit, dist, _camera.eventReceiverMask);
        // If no visible hit was found, the result of a plain Physics.Raycast is returned instead.
        // It reports the nearest collider along the ray whether or not its panel shows that point.
        return ret;
    }

    /// <summary>
    /// ヒットしたオブジェクトが描画されているかどうか
    /// </summary>
    /// <param name="hit">ヒットしたレイキャスト</param>
    /// <returns>オブジェクトが表示されているならtrue</returns>
    private static bool IsRaycastVisible(ref RaycastHit hit)
    {
        // A collider with no UIPanel among its parents counts as visible. Otherwise the panel
        // decides whether the hit point lies in its visible area.
        UIPanel panel = NGUITools.FindInParents<UIPanel>(hit.collider.gameObject);
        if (panel == null || panel.IsVisible(hit.point))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 課金アイテムかどうか
    /// </summary>
    /// <param name="_item_id">アイテムID</param>
    /// <returns>課金アイテムならtrue</returns>
    public static bool IsChargeItem(uint _item_id)
    {
        // Exactly three fixed ids count: the fairy coin, fairy piece and remake ticket constants.
        return _item_id == MenuUtil.FAIRY_COIN_ITEM_ID ||
                _item_id == MenuUtil.FAIRY_PIECE_ITEM_ID ||
                _item_id == MenuUtil.REMAKE_TICKET_ITEM_ID;
    }


    /// <summary>
    /// 装備マークの種類
    /// </summary>
    public enum EQUIP_MARK
    { 
        /// <summary>
        /// Turned into sprites by SetEquipMarkSprite: E and any unlisted value use ico_equip, R
        /// uses ico_ride and E_OTHER uses ico_equip2.
        /// </summary>
        E = 0,  // 制作武器防具
        R,      // 騎乗
        E_OTHER,// 「E」以外の装備（奇想武器、お宝チケット）
    }
}
