/*
 * Shows a dialog that offers to spend fairy coins for aid, with aid, give-up and optional cancel
 * buttons, and reports the player's choice through a callback. Play disables UI control and starts
 * SeqPlay on a Coroutiner that Update advances once per frame. SeqPlay loads and spawns the fairy
 * coin object, fades everything in, then re-enables UI control. A button click runs SeqEnd, which
 * either fades out or destroys the coin object and then calls the stored end callback with whether
 * coins were used and whether the dialog was cancelled. Fade is shared by all transitions and
 * waits on m_is_end, which a tween callback or OnCompleteAnimation sets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MenuFairyAid : MonoBehaviour {
    public static readonly string MENU_NAME_FAIRY_COIN = "FairyCoin";
    public static readonly float FADE_TIME = 0.3f;
    [SerializeField]
    UILabelGradation m_label_title;
    [SerializeField]
    UILabelGradation m_label_notice;
    [SerializeField]
    UILabelGradation m_label_coin_num;
    [SerializeField]
    GameObject m_button_aid;
    [SerializeField]
    GameObject m_button_giveup;
    [SerializeField]
    GameObject m_button_cancel;
    [SerializeField]
    GameObject m_button_parent;
    [SerializeField]
    GameObject m_window_parent;
    Action m_on_other_win_fade_in;
    Action m_on_other_win_fade_out;
    /// <summary>
    /// End callback stored by Play; its arguments are (coins used, cancelled).
    /// </summary>
    Action<bool, bool> m_dlg_on_end;
    int m_coin_num;
    public string Notice
    {
        get
        {
            return m_label_notice ? m_label_notice.text : null;
        }
        set
        {
            if(m_label_notice)
            {
                m_label_notice.text = value;
            }
        }
    }
    public int CoinNum
    {
        get
        {
            return m_coin_num;
        }

        set
        {
            // The count goes to three places: the count label, the title formatted from the
            // fairy_aid_title system text with the count as its first argument, and the aid
            // button's coin display; setting 5 writes "5" into each. If that text is not found,
            // the title is left unchanged.
            m_coin_num = value;
            if(m_label_coin_num)
            {
                m_label_coin_num.text = value.ToString();
            }
            if(m_label_title)
            {
                string str = GameDataManager.SystemText.SearchTextString("fairy_aid_title", 0);
                if(str != null)
                {
                    m_label_title.text = string.Format(str, value.ToString());
                }
            }
            if (m_button_aid)
			{
                MenuCommonButtonFairyCoin cm = m_button_aid.GetComponent<MenuCommonButtonFairyCoin>();
                if(cm)
				{
                    cm.CoinNum = value;
                }
			}
        }
    }
    public Vector3 OfsWindow
    {
        get
        {
            return m_window_parent != null ? m_window_parent.transform.localPosition : Vector3.zero;
        }
        set
        {
            if(m_window_parent)
            {
                m_window_parent.transform.localPosition = value;
            }
        }
    }
    public Vector3 OfsButton
    {
        get
        {
            return m_button_parent != null ? m_button_parent.transform.localPosition : Vector3.zero;
        }
        set
        {
            if(m_button_parent)
            {
                m_button_parent.transform.localPosition = value;
            }
        }
    }
    public bool IsCencelEnable
    {
        get
        {
            return m_cancel_enable;
        }
        set
        {
            // The stored flag also gates the cancel button's tween in Fade, so a disabled cancel
            // button is neither shown nor faded.
            m_cancel_enable = value;
            if (m_button_cancel)
            {
                m_button_cancel.SetActive(value);
            }
        }
    }
    public bool IsUseBackDark
    {
        get
        {
            if(m_button_aid == null) return false;
            MenuCommonButtonFairyCoin cm = m_button_aid.GetComponent<MenuCommonButtonFairyCoin>();
            if(cm == null) return false;
            return cm.IsUseBackDark;
        }
        set
        {
            if(m_button_aid == null) return;
            MenuCommonButtonFairyCoin cm = m_button_aid.GetComponent<MenuCommonButtonFairyCoin>();
            if(cm == null) return;
            cm.IsUseBackDark = value;
        }
    }
    public Action OnOtherWindowFadeIn
    {
        get
        {
            return m_on_other_win_fade_in;
        }
        set
        {
            m_on_other_win_fade_in = value;
        }
    }
    public Action OnOtherWindowFadeOut
    {
        get
        {
            return m_on_other_win_fade_out;
        }
        set
        {
            m_on_other_win_fade_out = value;
        }
    }
    void Awake()
    {
        // When another window fades in, this dialog's window alpha tweens to 0 and the coin plays
        // its out animation without being destroyed; when that window fades out, the reverse
        // happens. Both pass _win_fade, so Fade's wait ends on the window tween's onFinished.
        m_on_other_win_fade_in = () => m_coroutiner.Start(Fade(false, false, true));
        m_on_other_win_fade_out = () => m_coroutiner.Start(Fade(true, false, true));
    }
    void Update()
    {
        // Steps every sequence started on m_coroutiner once per frame; SeqPlay, SeqEnd and Fade
        // make no progress without this call.
        m_coroutiner.MoveNext();
    }
    Coroutiner m_coroutiner = new Coroutiner();
    public void Play(Action<bool, bool> _onend, bool _disable_use_coin = false)
    {
        // UI control stays disabled until SeqPlay finishes its fade-in.
        GameManager.DisableUIControl();
        m_dlg_on_end = _onend;
        m_coroutiner.Start(SeqPlay());
    }
    IEnumerator SeqPlay()
    {
        MenuResourceManager.LoadResource(MENU_NAME_FAIRY_COIN);
        // Polls once per frame until the resource is ready.
        while (!MenuResourceManager.IsLoadedResource(MENU_NAME_FAIRY_COIN))
        {
            yield return null;
        }
        m_obj_fairy_coin = MenuResourceManager.CreateGameObject(MENU_NAME_FAIRY_COIN);
        // The resource entry is removed right after the instance is created; the spawned instance
        // itself stays in the scene.
        MenuResourceManager.RemoveResource(MENU_NAME_FAIRY_COIN);
        if(m_obj_fairy_coin)
		{
            // The coin is parented beside this dialog, placed below it and hidden; Fade activates
            // it later.
            m_obj_fairy_coin.transform.parent = transform.parent;
            m_obj_fairy_coin.transform.localPosition = new Vector3(0, -1033, 0);
            m_obj_fairy_coin.transform.localScale = Vector3.one;
            m_obj_fairy_coin.SetActive(false);
            MenuFairyCoin coin = m_obj_fairy_coin.GetComponent<MenuFairyCoin>();
            if(coin)
			{
                coin.Pos = new Vector3(320, -35);
			}
		}
        yield return m_coroutiner.StartChild(FadeIn());
        GameManager.EnableUIControl();
    }
    public void SetDisableUseCoin(string _text_id)
    {
        MenuCommonButtonFairyCoin cm = m_button_aid.GetComponent<MenuCommonButtonFairyCoin>();
        if(cm == null) return;
        cm.IsShowDisableUseWindow = true;
        cm.DisableUseWindowTextId = _text_id;
    }
    public void OnButtonClick(GameObject _obj)
    {
        GameManager.DisableUIControl();
        // The clicked object's name picks the outcome: button_cancel gives (false, true),
        // button_aid gives (true, false), and any other name, such as the give-up button, gives
        // (false, false).
        if (_obj.name == "button_cancel")
        {
            m_coroutiner.Start(SeqEnd(false, true));
        }
        else
        {
            bool use_coin = (_obj.name == "button_aid");
            m_coroutiner.StartChild(SeqEnd(use_coin, false));
        }
    }
    IEnumerator SeqEnd(bool _use_coin, bool _is_canceled)
    {
        // Using coins skips the fade-out: only the coin object is destroyed, and the window is
        // left as it is when the callback runs.
        if (!_use_coin)
        {
            yield return m_coroutiner.StartChild(FadeOut());
		}
		else
		{
            Destroy(m_obj_fairy_coin);
        }
        // UI control is already re-enabled by the time the end callback runs.
        GameManager.EnableUIControl();
        if (m_dlg_on_end != null)
        {
            m_dlg_on_end(_use_coin, _is_canceled);
        }
    }
    void OnCompleteAnimation()
    {
        m_is_end = true;
    }
    public IEnumerator FadeIn()
    {
        yield return m_coroutiner.StartChild(Fade(true, false, false));
    }
    public IEnumerator FadeOut()
    {
        // Passing _coin_destroy as true makes the coin destroy itself after its out animation, or
        // later if its shop is open.
        yield return m_coroutiner.StartChild(Fade(false, true, false));
    }
    bool m_is_end = false;
    bool m_cancel_enable = false;
    GameObject m_obj_fairy_coin = null;
    IEnumerator Fade(bool _is_in, bool _coin_destroy, bool _win_fade)
    {
        // Index 0 selects the in animation and 1 the out animation; alpha goes to 1 when fading in
        // and 0 when fading out.
        int anm_idx = (_is_in) ? 0 : 1;
        float dst_alp = (_is_in) ? 1.0f : 0.0f;
        // Both objects are activated even when fading out, so objects that are still hidden, such
        // as the newly spawned coin, are visible before their tweens run.
        if (m_window_parent)
        {
            m_window_parent.SetActive(true);
        }
        if(m_obj_fairy_coin)
        {
            m_obj_fairy_coin.SetActive(true);
        }

        // Cleared before any tween starts, so a true left over from an earlier fade cannot end
        // this wait at once.
        m_is_end = false;
        if(_win_fade)
        {
			TweenAlphaChild twn_alp = TweenAlphaChild.Begin(m_window_parent, FADE_TIME, dst_alp);
			// On this path only the window tween's completion sets m_is_end; the button tweens
			// below are not waited on.
			twn_alp.onFinished = (x) => m_is_end=true;
			if (twn_alp) {
            	twn_alp.Play(true);
			}
        }
        else
        {
            // Without a window fade, the wait is ended by OnCompleteAnimation rather than by a
            // tween callback.
            MenuCommonAnimation anm = GetComponentInChildren<MenuCommonAnimation>();
            if(anm)
			{
                anm.PlayListIndex = anm_idx;
                anm.RunTween();
            }
        }
        if (m_button_aid)
        {
            TweenAlphaChild twn_alp = TweenAlphaChild.Begin(m_button_aid, FADE_TIME, dst_alp);
            if(twn_alp)
			{
                twn_alp.Play(true);
            }
        }
        if (m_button_giveup)
        {
            TweenAlphaChild twn_alp = TweenAlphaChild.Begin(m_button_giveup, FADE_TIME, dst_alp);
            if(twn_alp)
			{
                twn_alp.Play(true);
            }
        }
        if (m_button_cancel && m_cancel_enable)
        {
            TweenAlphaChild twn_alp = TweenAlphaChild.Begin(m_button_cancel, FADE_TIME, dst_alp);
            if(twn_alp)
			{
                twn_alp.Play(true);
            }
		}
        if(m_obj_fairy_coin)
        {
            MenuFairyCoin coin = m_obj_fairy_coin.GetComponent<MenuFairyCoin>();
            if(coin)
			{
				if (_is_in) {
						coin.Play ();
				} else {
						coin.End (_coin_destroy);
				}
            }
        }
        // Waits frame by frame; if m_is_end never turns true, this coroutine never finishes.
        while (!m_is_end)
        {
            yield return null;
        }
        // Adds one more frame after completion before control returns to the caller.
        yield return null;
    }
    void OnOtherWindowFadeInFnc()
    {
        if (m_on_other_win_fade_in != null)
        {
            m_on_other_win_fade_in();
        }
    }
    void OnOtherWindowFadeOutFnc(bool _result)
    {
        // The fade-out action runs only when _result is false.
        if (m_on_other_win_fade_out != null && _result == false)
        {
            m_on_other_win_fade_out();
        }
    }
}
