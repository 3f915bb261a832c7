/*
 * Base for the character-menu sub-screens. Each instance is one loop in the menu's controller that
 * builds its own UI prefab when it becomes active and slides it in while the previous loop's
 * prefab slides out. LoopSetup must run first, because it stores the menu and derives the sub-menu
 * id. A screen switch goes through ChangeMenu, which waits for IsEnableEnd before handing the new
 * id to the controller. Closing the whole menu runs RunMyCharaEnd, which runs MenuEndNetwork on
 * every MyCharaLoop in turn and then fires the end callback.
 */
using Common;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;

// ループ共通クラス.
public class MyCharaLoop : MainMenuLoopBase
{
    //! メニュー.
    protected MenuMyChara m_main = null;
    //! メニューインスタンス.
    protected GameObject m_menu_instance = null;
    //! メインオブジェクト.
    protected GameObject m_main_object = null;
    //! ステータスを使うか.
    protected bool m_is_use_main_status = false;
    //! アニメオフか.
    protected bool m_is_off_in_anime = false;

    //! サブメニュー.
    protected MenuMyChara.SubMenu m_sub_menu = MenuMyChara.SubMenu.Num;

    //! アウト方向.
    protected MyCharaMenuAnime.HorizonDir m_out_dir = MyCharaMenuAnime.HorizonDir.Invalid;
    //! ループ切り替え可否判定デリゲート.
    protected Func<bool> m_can_change_func;

    //! ループセットアップ.
    public void LoopSetup(MenuMyChara _main, bool _is_use_main_status = true)
    {
        m_main = _main;
        // The sub-menu id is this loop's controller id cast to the enum, so controller ids and
        // MenuMyChara.SubMenu values must line up. ShowMenuID and the MenuIdTable lookup in
        // RunSubMenu both rely on it.
        m_sub_menu = (MenuMyChara.SubMenu)m_main.Controller.GetLoopId(this);
        m_is_use_main_status = _is_use_main_status;
    }

    // アクティブになったとき.
    public override void OnActive()
    {
        // The out and in animations are deferred until RunSubMenu has created and built this
        // loop's prefab, because MenuIn needs m_menu_instance and m_main_object to be set.
        Action act = () =>
        {
            int prev_id = m_main.Controller.PrevLoopId;
            int cur_id = m_main.Controller.CurrentLoopId;

            // GetLoop<MyCharaLoop> returns null when the previous loop is not a MyCharaLoop. In
            // that case only the in-animation is played.
            MyCharaLoop prev_loop = m_main.Controller.GetLoop<MyCharaLoop>(prev_id);
            // Out.
            if (prev_loop != null)
            {
                // The previous prefab slides out in the direction that loop stored in ChangeMenu,
                // and its completion callback ends the controller's start delay. MenuIn below is
                // started without waiting for this callback, so the two animations overlap.
                LoopCoroutine(
                    prev_loop.MenuOut(cur_id, prev_loop.m_out_dir),
                    () => {
                        m_main.Controller.SetStartDelayEnd();
                    });
            }
            // In.
            MyCharaMenuAnime.HorizonDir dir = MyCharaMenuAnime.HorizonDir.Invalid;
            // The in-direction mirrors the previous out-direction: an old menu leaving to the Left
            // brings the new one in from the Right, and vice versa. With no previous loop, or an
            // Invalid out-direction, dir stays Invalid and MenuIn picks the side from the id
            // order.
            if (prev_loop != null)
            {
                if (prev_loop.m_out_dir == MyCharaMenuAnime.HorizonDir.Left)
                {
                    dir = MyCharaMenuAnime.HorizonDir.Right;
                }
                if (prev_loop.m_out_dir == MyCharaMenuAnime.HorizonDir.Right)
                {
                    dir = MyCharaMenuAnime.HorizonDir.Left;
                }
            }
            LoopCoroutine(MenuIn(prev_id, dir),
                () =>
                {
                    // Moves the prefab back to the origin, undoing the (200, 200) offset that
                    // RunSubMenu gave it while it was being built.
                    if (m_menu_instance != null)
                    {
                        m_menu_instance.transform.localPosition = Vector3.zero;
                    }
                    // Clearing the flag here means the anime-off setting covers only one entry,
                    // and the next activation animates again.
                    IsAnimeInOff = false;
                    // つじつまあわせ.
                    if (m_main.MenuType != MenuBug.Menu.PartyIn &&
                        m_main.MenuType != MenuBug.Menu.PartyOut && 
                        m_main.MenuType != MenuBug.Menu.StatusCheck)
                    {
                        // The party-in, party-out and status-check menu types keep their arrows
                        // disabled. Every other type gets them re-enabled once the new screen has
                        // finished entering.
                        m_main.IsArrowEnable = true;
                    }
                    if (MenuFade.IsFadeOut())
                    {
                        MenuFade.PlayFadeIn(false, MenuFade.Depth);
                    }
                    // Pairs with DisableUIControl in RunSubMenu and ChangeMenu, so input stays
                    // locked from the start of a switch until the in-animation has finished.
                    GameManager.EnableUIControl();
                });
        };
        LoopCoroutine(RunSubMenu(), act);
    }
    // 非アクティブになったとき.
    public override void OnDeactive()
    {
        // The base version destroys the prefab. The rune and status loops override it to only hide
        // their cached instance.
        DeleteMenuInstance(m_menu_instance);
        m_menu_instance = null;
    }
    // 開始時.
    public override void OnStart()
    {

    }
    // 終了時.
    public override void OnEnd()
    {

    }

    // マイキャラ開始時.
    public virtual void MyCharaStart()
    {
        // Builds the prefab and then fades the whole menu in, without the slide animations that
        // OnActive plays.
        LoopCoroutine(RunSubMenu(), () =>
        {
            LoopCoroutine(m_main.FadeIn(false));
        });
    }

    // マイキャラ終了時.
    public virtual void MyCharaEnd()
    {
        LoopCoroutine(RunMyCharaEnd());
    }

    // 破棄前.
    public virtual void OnDestroy()
    {

    }

    //! ループ切り替え可否判定デリゲート.
    public virtual Func<bool> CanLoopChangeFunc
    {
        get { return m_can_change_func; }
        set { m_can_change_func = value; }
    }

    ///////////////////////////////////////////////////////////////////////
    // マイキャラ終了.
    private IEnumerator RunMyCharaEnd()
    {
        // IsEnableEnd is polled once per frame, so an override whose getter has side effects keeps
        // running them until it returns true.
        while (!IsEnableEnd)
        {
            yield return null;
        }
        bool is_wait = true;
        // The end callback below runs only after every loop's MenuEndNetwork has completed.
        LoopCoroutine(WaitNextwork(), () => { is_wait = false; });
        while (is_wait)
        {
            yield return null;
        }
        // 決定押下時のコールバック.
        if (m_main.Param != null && m_main.Param.m_my_chara_end != null)
        {
            // The caller's end callback receives the menu result. It is skipped when there is no
            // parameter object or no callback.
            m_main.Param.m_my_chara_end(m_main.MenuResult);
        }
        MenuMainStatus.ResetAnime();
        m_main.EndSubMenu(false, MenuFade.FadeDepth.Bottom);
    }

    // 通信待ち.
    private IEnumerator WaitNextwork()
    {
        // IsUpdateLoopAll stays set for the whole network pass and is cleared afterwards. Loops
        // are handled one at a time in LoopList order, each MenuEndNetwork finishing before the
        // next starts, and entries that are not MyCharaLoop are skipped.
        m_main.Controller.IsUpdateLoopAll = true;
        foreach (MainMenuLoopBase loop_base in m_main.Controller.LoopList)
        {
            MyCharaLoop loop = loop_base as MyCharaLoop;
            if (loop == null)
            {
                continue;
            }
            bool is_wait = true;
            LoopCoroutine(loop.MenuEndNetwork(), () => { is_wait = false; });
            while (is_wait)
            {
                yield return null;
            }
        }
        m_main.Controller.IsUpdateLoopAll = false;
    }

    ///////////////////////////////////////////////////////////////////////
    //! アニメオフ.
    public bool IsAnimeInOff
    {
        get { return m_is_off_in_anime; }
        set { m_is_off_in_anime = value; }
    }
    //! ステータスを使うか.
    public bool IsUseMainStatus
    {
        get { return m_is_use_main_status; }
    }

    // シーン遷移.
    public void OnChangeMenu(GameObject _obj)
    {
        // A registered predicate can veto the switch: when it returns false the tap is ignored.
        // When no predicate is set, the switch is always allowed.
        if (m_can_change_func != null)
        {
            if (!m_can_change_func())
            {
                return;
            }
        }
        string name = _obj.name;
        // The target id comes from the tapped object's name: the first five characters are dropped
        // and the rest is parsed, so a name reading "3" from its sixth character on selects loop
        // 3. A remainder that is not a number makes int.Parse throw FormatException.
        int next_id = int.Parse(name.Remove(0, 5));
        // Tapping the tab of the screen already shown does nothing.
        if (next_id == (int)ShowMenuID)
        {
            return;
        }
        // An Invalid direction lets MenuOut and MenuIn choose the slide side from the id order.
        LoopCoroutine(ChangeMenu(next_id, MyCharaMenuAnime.HorizonDir.Invalid));
    }

    // シーン次へ遷移.
    public void OnChangeNextMenu(int _dir)
    {
        int cur_id = (int)ShowMenuID;
        // Only ids 0 to 4 take part in left/right cycling. From any other screen the request is
        // ignored.
        if (cur_id < 0 || cur_id >= 5)
        {
            return;
        }
        int next_id = cur_id + _dir;
        // Wraps around the five screens: from 4 with _dir = +1 the next id is 0, and from 0 with
        // _dir = -1 it is 4.
        if (next_id < 0) { next_id = 4; }
        if (next_id >= 5) { next_id = 0; }

        MyCharaMenuAnime.HorizonDir out_dir = MyCharaMenuAnime.HorizonDir.Invalid;
        // Moving backward sends the current menu out to the Right, and moving forward sends it
        // Left. A _dir of 0 keeps Invalid and targets the current id again.
        if (_dir < 0) { out_dir = MyCharaMenuAnime.HorizonDir.Right; }
        if (_dir > 0) { out_dir = MyCharaMenuAnime.HorizonDir.Left; }
        LoopCoroutine(ChangeMenu(next_id, out_dir));
    }

    // シーン遷移.
    private IEnumerator ChangeMenu(int _next_id, MyCharaMenuAnime.HorizonDir _out_dir)
    {
        // Input is locked first, so no further tap can start a second switch while IsEnableEnd is
        // awaited. The next loop's OnActive unlocks it.
        GameManager.DisableUIControl();
        while (!IsEnableEnd)
        {
            yield return null;
        }
        // The out-direction is stored on this loop because the next loop's OnActive reads it
        // through PrevLoopId. It uses it to play this loop's out-animation and to mirror its own
        // in-direction.
        m_out_dir = _out_dir;
        m_main.Controller.ChangeLoop(_next_id, true);
    }

    //! 次のループに移行できるか.
    virtual protected bool IsEnableEnd
    {
        // Base loops can always be left. The equipment and status loops return false while loading
        // or capturing.
        get { return true; }
    }
    //! 表示しているメニューID.
    virtual public MenuMyChara.SubMenu ShowMenuID
    {
        get { return m_sub_menu; }
    }
    // メニュー終了時の通信待ち.
    virtual protected IEnumerator MenuEndNetwork()
    {
        yield break;
    }
    // メニューインスタンスの生成.
    virtual protected GameObject CreateMenuInstance(string _menu_id)
    {
        return CreateMenuResource(_menu_id);
    }
    // メニューインスタンスの削除.
    virtual protected void DeleteMenuInstance(GameObject _instance)
    {
        GameObject.Destroy(_instance);
    }
    // メニューリソースの生成.
    protected GameObject CreateMenuResource(string _menu_id)
    {
        // MenuResTable maps the menu id to a prefab. The copy is parented to m_main's parent, so
        // it sits beside the menu object rather than under it.
        GameObject instance = GameObject.Instantiate(m_main.MenuResTable[_menu_id]) as GameObject;
        if (instance == null)
        {
            return null;
        }
        instance.transform.parent = m_main.transform.parent;
        return instance;
    }
    // メインオブジェクトのセットアップ.
    virtual protected GameObject SetupMainObject()
    {
        return m_menu_instance;
    }
    // メニューの構築処理.
    virtual protected IEnumerator BuildMenu()
    {
        return null;
    }

    // メニューイン.
    protected IEnumerator MenuIn(int _prev_id, MyCharaMenuAnime.HorizonDir _dir = MyCharaMenuAnime.HorizonDir.Invalid)
    {
        // There is nothing to animate when RunSubMenu returned early without creating a prefab.
        if (m_menu_instance == null || m_main_object == null)
        {
            yield break;
        }
        m_main_object.SendMessage("OnMyCharaLoopChange", MenuMyChara.ChangeType.MenuInBegin, SendMessageOptions.DontRequireReceiver);
        // With anime-off set, the begin and end messages are still sent back to back, so receivers
        // see a complete sequence.
        if (IsAnimeInOff)
        {
            m_main_object.SendMessage("OnMyCharaLoopChange", MenuMyChara.ChangeType.MenuInEnd, SendMessageOptions.DontRequireReceiver);
            yield break;
        }
        MyCharaMenuAnime.HorizonDir dir = _dir;
        // Without an explicit direction, coming from a higher id slides Left, otherwise Right. For
        // example, previous id 3 into screen 1 gives Left, and previous id 0 into screen 1 gives
        // Right.
        if (_dir == MyCharaMenuAnime.HorizonDir.Invalid)
        {
            if (_prev_id > (int)ShowMenuID)
            {
                dir = MyCharaMenuAnime.HorizonDir.Left;
            }
            else
            {
                dir = MyCharaMenuAnime.HorizonDir.Right;
            }
        }

        m_main.AnimeDir = dir;
        // ステータス.
        if (IsUseMainStatus)
        {
            // The shared status panel slides in only when this loop uses it.
            MenuMainStatus.PlayAnimeIn(0.25f);
        }

        bool is_wait = false;
        MyCharaMenuAnime[] animes = m_menu_instance.GetComponentsInChildren<MyCharaMenuAnime>();
        if (animes != null && animes.Length > 0)
        {
            // One flag is shared by all the animations, and the first PlayIn callback to run
            // clears it. The wait below therefore ends at the first completion report.
            is_wait = true;
            foreach (MyCharaMenuAnime anime in animes)
            {
                anime.Dir = dir;
                LoopCoroutine(anime.PlayIn(() => { is_wait = false; }));
            }
        }
        while (is_wait)
        {
            yield return null;
        }
        m_main_object.SendMessage("OnMyCharaLoopChange", MenuMyChara.ChangeType.MenuInEnd, SendMessageOptions.DontRequireReceiver);
    }

    // メニューアウト.
    protected IEnumerator MenuOut(int _next_id, MyCharaMenuAnime.HorizonDir _dir = MyCharaMenuAnime.HorizonDir.Invalid)
    {
        m_main_object.SendMessage("OnMyCharaLoopChange", MenuMyChara.ChangeType.MenuOutBegin, SendMessageOptions.DontRequireReceiver);
        MyCharaMenuAnime.HorizonDir dir = _dir;
        if (_dir == MyCharaMenuAnime.HorizonDir.Invalid)
        {
            // Mirrors MenuIn: heading to a higher id slides Left, otherwise Right. For example,
            // leaving screen 1 for screen 3 gives Left.
            if (_next_id > (int)ShowMenuID)
            {
                dir = MyCharaMenuAnime.HorizonDir.Left;
            }
            else
            {
                dir = MyCharaMenuAnime.HorizonDir.Right;
            }
        }

        m_main.AnimeDir = dir;
        // ステータス.
        MyCharaLoop next_loop = m_main.Controller.GetLoop<MyCharaLoop>(_next_id);
        // The status panel slides out only when the destination loop does not use it, so it stays
        // visible between two loops that both show it.
        if (!next_loop.IsUseMainStatus)
        {
            MenuMainStatus.PlayAnimeOut(0.25f);
        }

        bool is_wait = false;
        MyCharaMenuAnime[] animes = m_menu_instance.GetComponentsInChildren<MyCharaMenuAnime>();
        if (animes != null && animes.Length > 0)
        {
            is_wait = true;
            foreach (MyCharaMenuAnime anime in animes)
            {
                anime.Dir = dir;
                LoopCoroutine(anime.PlayOut(() => { is_wait = false; }));
            }
        }
        while (is_wait)
        {
            yield return null;
        }
        m_main_object.SendMessage("OnMyCharaLoopChange", MenuMyChara.ChangeType.MenuOutEnd, SendMessageOptions.DontRequireReceiver);
    }

    // サブメニュー処理.
    private IEnumerator RunSubMenu()
    {
        m_main.SetCursor((int)ShowMenuID);
        // A sub-menu with no entry in MenuIdTable, or with an empty id, creates no prefab and
        // leaves m_menu_instance as it was.
        if (!m_main.MenuIdTable.ContainsKey(m_sub_menu))
        {
            yield break;
        }
        string menu_id = m_main.MenuIdTable[m_sub_menu];
        if (string.IsNullOrEmpty(menu_id))
        {
            yield break;
        }
        GameManager.DisableUIControl();
        m_menu_instance = CreateMenuInstance(menu_id);
        // SetupMainObject runs right after creation and before BuildMenu, because the overrides
        // fill in the main script's parameters there.
        m_main_object = SetupMainObject();
        // The prefab is parked at (200, 200) while it builds. OnActive's in-callback moves it back
        // to zero.
        m_menu_instance.transform.localPosition = new Vector3(200f, 200f);
        if (!IsAnimeInOff)
        {
            // Each animated part is pushed to x = 10000 so that nothing shows before PlayIn moves
            // it. When anime-off is set, the parts keep their place.
            MyCharaMenuAnime[] animes = m_menu_instance.GetComponentsInChildren<MyCharaMenuAnime>();
            if (animes != null)
            {
                foreach (MyCharaMenuAnime anime in animes)
                {
                    anime.transform.localPosition = new Vector3(10000f, 0f, 0f);
                }
            }
        }
        bool is_loop = true;
        // This coroutine finishes only after BuildMenu's completion callback has fired, and that
        // is what OnActive and MyCharaStart wait on.
        LoopCoroutine(BuildMenu(), () => { is_loop = false; });
        while (is_loop)
        {
            yield return null;
        }
    }
}
