/*
 * Shows up to two bonus tabs, for item and money bonuses, while the battle menu is hidden, and
 * slides them back while the menu is showing. Update polls the menu state every frame. m_is_show
 * lets Show and Hide act only on a change, so each slide starts once per transition. ItemBonus and
 * MoneyBonus are read only when the tabs are next shown.
 */
using UnityEngine;

public class MenuBonusTab : MonoBehaviour
{
    [SerializeField]
    private UISprite m_tab01;
    [SerializeField]
    private UISprite m_tab02;

    private bool m_item_bonus = false;
    public bool ItemBonus {
        set{m_item_bonus = value;}
        get{return m_item_bonus;}
    }

    private bool m_money_bonus = false;
    public bool MoneyBonus {
        set{m_money_bonus = value;}
        get{return m_money_bonus;}
    }

    private bool m_is_show = false;

    void Update() {
        // メニューが表示の時は非表示、メニューが非表示の時は表示
        MenuStateCtrl.MenuState state = MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleMenuAll);
        if(state == MenuStateCtrl.MenuState.Hide) {
            Show();
        } else {
            Hide();
        }
    }

    private void Show() {
        if(m_is_show == true)
            return;

        // With both bonuses, tab01 shows money and tab02 shows item; with one, only tab02 is used.
        // With neither, both tabs are hidden and m_is_show stays false, so Show runs again on
        // every frame while the menu is hidden.
        if(m_item_bonus == true && m_money_bonus == true) {
            m_tab01.spriteName = "bonus_money";
            m_tab02.spriteName = "bonus_item";
            m_tab01.gameObject.SetActive(true);
            m_tab02.gameObject.SetActive(true);
        } else
        if(m_item_bonus == true) {
            m_tab02.spriteName = "bonus_item";
            m_tab01.gameObject.SetActive(false);
            m_tab02.gameObject.SetActive(true);
        } else
        if(m_money_bonus == true) {
            m_tab02.spriteName = "bonus_money";
            m_tab01.gameObject.SetActive(false);
            m_tab02.gameObject.SetActive(true);
        } else {
            m_tab01.gameObject.SetActive(false);
            m_tab02.gameObject.SetActive(false);
            return;
        }

        // tab02 starts 0.1 s after tab01, and ShowAnimation skips a tab that is inactive.
        ShowAnimation(m_tab01.gameObject, 0.0f);
        ShowAnimation(m_tab02.gameObject, 0.1f);
        m_is_show = true;
    }

    private void Hide() {
        if(m_is_show == false)
            return;

        HideAnimation(m_tab01.gameObject);
        HideAnimation(m_tab02.gameObject);
        m_is_show = false;
    }

    private void ShowAnimation(GameObject _obj, float _delay) {
        if(_obj.activeSelf == false)
            return;

        TweenPosition tween = _obj.GetComponent<TweenPosition>();
        // A zero-length forward play followed by Reset puts the tween at its start. The real 0.3 s
        // play then begins after the delay, and when it ends the sparkle component is enabled
        // until its own onFinished switches it off.
        tween.enabled = true;
        tween.duration = 0;
        tween.Play(true);
        tween.Reset();
        tween.delay = _delay;
        tween.duration = 0.3f;
        tween.Play(true);
        tween.onFinished = delegate(UITweener x) {
            KirakiraForNGUI kirakira = _obj.GetComponent<KirakiraForNGUI>();
            kirakira.enabled = true;
            kirakira.onFinished = delegate () {
                kirakira.enabled = false;
            };
        };
    }

    private void HideAnimation(GameObject _obj) {
        if(_obj.activeSelf == false)
            return;

        TweenPosition tween = _obj.GetComponent<TweenPosition>();
        tween.enabled = true;
        tween.delay = 0;
        tween.duration = 0;
        tween.Play(false);
        tween.Reset();
        tween.delay = 0;
        tween.duration = 0.3f;
        tween.Play(false);

        m_is_show = false;
    }
}
