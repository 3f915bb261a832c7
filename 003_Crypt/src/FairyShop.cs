/*
 * Runs the fairy shop menu screen. When it is created, it hides its root, refreshes the monthly
 * total over the network, then shows the top and check panels and fades in. The static
 * PlayFairyShop coroutine opens the shop from elsewhere: it records the UI state, fades out, loads
 * the needed prefabs and creates the shop in BUY_COIN mode. It then polls CheckBusy each frame
 * until the shop closes, destroys it and restores the recorded state. ExitFairyShop behaves
 * differently for each boot mode, and EndFairyShop finishes a fade-out before calling it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FairyShop : MainMenuBase
{
    /// <summary>
    /// Resource key that PlayFairyShop uses to load, instantiate and remove the shop prefab.
    /// </summary>
    public const string FAIRY_SHOP_PREFAB = "FairyShop";

    /// <summary>
    /// Set only through SetProperty and read for every panel reference, so Start and CheckBusy need
    /// it assigned first.
    /// </summary>
    private FairyShopProperty main;

    public const MenuFade.FadeDepth FAIRY_SHOP_FADE_DEPTH = MenuFade.FadeDepth.Bottom;
    /// <summary>
    /// Main status depth while the shop is open; OnDestroy, ExitFairyShop and PlayFairyShop all put
    /// back CAMERA_DEPTH.
    /// </summary>
    public const int FAIRY_SHOP_MAIN_STATUS_DEPTH = 85;

    /// <summary>
    /// PlayFairyShop sets BUY_COIN, and ExitFairyShop branches on this value.
    /// </summary>
    public enum BOOT_MODE
    {
        MAIN_MENU = 0,
        BUY_COIN
    }

    private void SetProperty(FairyShopProperty _prop)
    {
        main = _prop;
    }

    private BOOT_MODE m_BootMode = BOOT_MODE.MAIN_MENU;
    public BOOT_MODE BootMode
    {
        get { return m_BootMode; }
        set { m_BootMode = value; }
    }

    /// <summary>
    /// True while this object is active or the top panel is in exchange mode. In BUY_COIN mode
    /// ExitFairyShop deactivates the object, so this turns false and lets PlayFairyShop continue.
    /// </summary>
    public bool CheckBusy()
    {
        return (base.gameObject.activeSelf || main.m_FairyShopTop.GetComponent<FairyShopTop>().m_Mode == FairyShopTop.MODE.EXCHANGE_SHOP);
    }

    public GameObject ExternalSceneRoot { get; set; }

    public override void Start()
    {
        this.ExternalSceneRoot = SceneManager.GetActiveSceneRootGameObject();

        // The root stays hidden until the monthly total update succeeds.
        Common.Utility.SetActive(main.m_Root, false);
        StartCoroutine(Begin());
    }

    IEnumerator Begin()
    {
        // Input stays off for the whole setup and is turned back on only after the fade-in.
        GameManager.DisableUIControl();

        MenuNetBehaviour op_update_monthly_total = new MenuNetBehaviour(base.gameObject);
        op_update_monthly_total.Run(MenuGameDataUtil.UpdateMonthlyTotal());

        // The network operation is polled once per frame until it finishes.
        while (op_update_monthly_total.CheckBusy())
        {
            yield return null;
        }

        // On failure the shop exits without its panels ever being shown.
        if (op_update_monthly_total.IsError())
        {
            ExitFairyShop();
            yield break;
        }

        Common.Utility.SetActive(main.m_Root, true);
        Common.Utility.SetActive(main.m_FairyShopTop, true);
        Common.Utility.SetActive(main.m_FairyShopCheck, true);
        Common.Utility.SetActive(main.m_FairyShopMain, false);

        if (PlayDataManager.IsRunningTalkEventFlg)
        {
            main.m_FairyShopTop.GetComponent<FairyShopTop>().SetupItemControl(false);
        }

        MenuMainStatus.SetDepth(FAIRY_SHOP_MAIN_STATUS_DEPTH);
        MenuBoost.SetPreset(MenuBoost.Preset.FairyShop);

        MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Top);

        // Waits only if a fade-out is currently showing; otherwise it goes on at once.
        if (MenuFade.IsFadeOut())
        {
            while (!MenuFade.IsFadeIn())
            {
                yield return null;
            }
        }

        GameManager.EnableUIControl();

        MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.FIRLY_SHOP, 0.0f);
    }

    /// <summary>
    /// Restores the same depths as the non-BUY_COIN exit path, so they are reset even when the
    /// object is destroyed another way.
    /// </summary>
    void OnDestroy()
    {
        MenuMainStatus.SetDepth(MenuMainStatus.CAMERA_DEPTH);
        MenuFade.SetFadeDepth(40);
    }

    public override void Update()
    {
        MainMenuUpdate();
    }

    void ExitFairyShop()
    {
        // In BUY_COIN mode the depths are left to PlayFairyShop, which restores them after its
        // fade-in.
        EndSubMenu(false, MenuFade.FadeDepth.Bottom);

        if (m_BootMode == BOOT_MODE.BUY_COIN)
        {
            Common.Utility.SetActive(base.gameObject, false);
        }
        else
        {
            MenuMainStatus.SetDepth(MenuMainStatus.CAMERA_DEPTH);
            MenuFade.SetFadeDepth(40);
        }
    }

    public IEnumerator EndFairyShop()
    {
        GameManager.DisableUIControl();

        // The fade-out completes before the exit, so the switch happens behind the fade.
        MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Top);

        while (!MenuFade.IsFadeOut())
        {
            yield return null;
        }

        ExitFairyShop();
    }

    public static IEnumerator PlayFairyShop(Transform _root = null)
    {
        // Snapshot of input and menu state, restored at the end of the coroutine.
        bool is_ctrl = GameManager.IsEnableUIControl();
        bool is_enable_menu = MenuMainStatus.IsEnableMenu();

        NoticeBanner.SwitchActive(true, true, false);
        NoticeBanner.PushBaseText(NoticeBanner.MsgType.MainMenuFairy);

        GameManager.DisableUIControl();

        MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Top);

        MenuMainStatus.SetDepth(FAIRY_SHOP_MAIN_STATUS_DEPTH);

        // The three resources are loaded one at a time, each awaited before the next, and all are
        // removed once the shop closes.
        MenuResourceManager.LoadResource("YesNoWindow", 0);
        while (!MenuResourceManager.IsLoadedResource("YesNoWindow")) { yield return null; }
        MenuResourceManager.LoadResource("TouchWaitWindow", 0);
        while (!MenuResourceManager.IsLoadedResource("TouchWaitWindow")) { yield return null; }
        MenuResourceManager.LoadResource(FAIRY_SHOP_PREFAB, 0);
        while (!MenuResourceManager.IsLoadedResource(FAIRY_SHOP_PREFAB)) { yield return null; }

        // Waits for the fade-out started above, which ran in parallel with the loads.
        while (!MenuFade.IsFadeOut()) { yield return null; }

        MenuBoost.PushPreset(MenuBoost.Preset.FairyShop);

        // Stays false when _root is null or was inactive, so the root is reactivated later only if
        // it was active on entry.
        bool prev_active = false;
        if (_root)
        {
            prev_active = _root.gameObject.activeSelf;
            Common.Utility.SetActive(_root, false);
        }

        // Main status is created when no instance exists; otherwise the existing one is
        // re-enabled.
        if (!MenuMainStatus.IsExistInstance)
        {
            MenuResourceManager.LoadResource("MainStatus", 0);
            while (!MenuResourceManager.IsLoadedResource("MainStatus")) { yield return null; }

            GameObject main_status = MenuResourceManager.CreateGameObject("MainStatus");
            MenuResourceManager.RemoveResource("MainStatus");
        }
        else
        {
            MenuMainStatus.EnableMenu();
        }

        MenuMainStatus.UpdateMainStatusMenu(true);

        GameObject obj = MenuResourceManager.CreateGameObject(FAIRY_SHOP_PREFAB);
        FairyShop fairyShop = obj.GetComponent<FairyShop>();

        GameManager.EnableUIControl();

        if (fairyShop != null)
        {
            // AutoDestroy is off, so the object survives its own exit and is destroyed explicitly
            // below.
            fairyShop.BootMode = BOOT_MODE.BUY_COIN;
            fairyShop.AutoDestroy = false;

            // The null check also ends the loop if the shop object is destroyed while waiting.
            while (fairyShop != null && fairyShop.CheckBusy())
            {
                yield return null;
            }
        }

        MenuResourceManager.RemoveResource(FAIRY_SHOP_PREFAB);
        MenuResourceManager.RemoveResource("YesNoWindow");
        MenuResourceManager.RemoveResource("TouchWaitWindow");

        if (obj != null)
        {
            UnityEngine.Object.Destroy(obj);
        }

        GameManager.DisableUIControl();

        // The menu is disabled again only if it was disabled on entry.
        if (!is_enable_menu)
        {
            MenuMainStatus.DisableMenu();
        }

        if (prev_active)
        {
            Common.Utility.SetActive(_root, true);
            // One frame passes after reactivating the root before the fade-in starts.
            yield return null;
        }

        MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Top);

        while (!MenuFade.IsFadeIn())
        {
            yield return null;
        }

        // Pairs with the PushPreset made before the shop opened.
        MenuBoost.PopPreset(-1);

        MenuMainStatus.SetDepth(MenuMainStatus.CAMERA_DEPTH);
        MenuFade.SetFadeDepth(40);

        // Input is turned back on only if it was enabled on entry.
        if (is_ctrl)
        {
            GameManager.EnableUIControl();
        }

        // Undoes the banner push and switch made at the start.
        NoticeBanner.PopBaseText();
        NoticeBanner.SwitchActiveLastState();
    }

    public static string GetFairyShopItemName(uint _item_id)
    {
        return MenuUtil.GetItemName(_item_id);
    }
}
