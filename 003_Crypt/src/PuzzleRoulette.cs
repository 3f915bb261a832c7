/*
 * Runs a three-outcome roulette overlay on top of CommonRoulette. Play resets the view, registers
 * this class's handlers on the roulette, builds its components and effect labels, and starts it.
 * CommonRoulette then calls show, pre-start, start, stop and hide, and each handler runs as a
 * coroutine on m_coroutine, which Update advances once per frame. Each handler calls the
 * roulette's continuation delegate only when its work is done, so the roulette waits for it. The
 * pre-start step sends the request and picks the target from the reply, and the final result
 * reaches the caller through the end delegate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleRoulette : MonoBehaviour
{
	/// <summary>
	/// The root panel slides between y 320, out of view, and y 0, shown, at a fixed z of -100.
	/// </summary>
	private const float ROULETTE_ANIME_IN_Y  = 320f;
	private const float ROULETTE_ANIME_OUT_Y =   0f;
	private const float ROULETTE_ANIME_Z     = -100f;

    private MenuMake.MakeSubMenu m_create_mode = MenuMake.MakeSubMenu.Make;
    /// <summary>
    /// Divisor for the percentages received in the roulette info.
    /// </summary>
    private readonly int RATE = 100;

    /// <summary>
    /// Set to 1, 2 or 3 by OnButtonClick and stays 0 if no button was pressed. It is sent as the
    /// request choice and returned as the coin selection.
    /// </summary>
    private int m_fairy_button_idx = 0;
    private SendSuccessFunc m_send_success_func = null;
    private EndDelegate m_end_func = null;
    /// <summary>
    /// The reply and success flag are stored by the send callback in _DelegetePreStart and read by
    /// DelegeteResult.
    /// </summary>
    private object m_response = null;
    private bool m_network_result = false;

    [SerializeField] CommonRoulette m_CommonRoulette;
    [SerializeField] GameObject m_RootPanel;
    [SerializeField] GameObject m_Description;
    [SerializeField] GameObject m_Result;
    [SerializeField] UILabel[] m_EffectName;

    /// <summary>
    /// Runs the handler coroutines and advances only through Update.
    /// </summary>
    Coroutiner m_coroutine;
    [SerializeField] string m_fiary_msg_id = "battle_roulette_yes_no_win_desc";

    public delegate void EndDelegate(int _result, bool _end, object _exp, int _coin_sel);
	public delegate IEnumerator SendSuccessFunc(Net.ProductionStoredAction.Roulette _roulette, System.Action<bool, object> _on_end);

    void Awake()
    {
        m_coroutine = new Coroutiner();
        Initialize();
    }

    void Start()
    {

    }

    void Update()
    {
        m_coroutine.MoveNext();
    }

    /// <summary>
    /// Hides everything: the root panel's alpha goes to 0 when it has a UIPanel, and the
    /// description and result become inactive. This runs on Awake, at each Play and after an abort.
    /// </summary>
    void Initialize()
    {
        UIPanel panel = m_RootPanel.GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.alpha = 0.0f;
        }
        m_Description.SetActive(false);
        m_Result.SetActive(false);
    }

    void Finalize()
    {

    }

    public void Play(MenuMake.MakeSubMenu _create_mode, Net.ProductionStoredAction.RouletteInfo _roulette_info, SendSuccessFunc _success_fnc, EndDelegate _end_fnc)
    {
        Initialize();

        m_create_mode = _create_mode;

        // コールバック登録
        m_end_func = _end_fnc;
        m_send_success_func = _success_fnc;
        m_CommonRoulette.m_roulette_result_dlg = DelegeteResult;
        m_CommonRoulette.m_roulette_show_dlg = DelegeteShow;
        m_CommonRoulette.m_roulette_pre_start_dlg = DelegetePreStart;
        m_CommonRoulette.m_roulette_start_dlg = DelegeteStart;
        m_CommonRoulette.m_roulette_stop_dlg = DelegeteStop;
        m_CommonRoulette.m_roulette_hide_dlg = DelegeteHide;
        m_CommonRoulette.m_roulette_aborted_dlg = DelegeteAborted;

        // セットアップ
        CommonRoulette.RouletteComponent[] components = new CommonRoulette.RouletteComponent[]
        {
			new CommonRoulette.RouletteComponent(3, 100, false, true, 0, CommonRoulette.TargetColor.Yellow, false),
            new CommonRoulette.RouletteComponent(2, _roulette_info.percentage[2] / RATE, false, false, 0, CommonRoulette.TargetColor.Yellow,    false),
			new CommonRoulette.RouletteComponent(1, _roulette_info.percentage[1] / RATE, false, false, 0, CommonRoulette.TargetColor.LightBlue, false),
            new CommonRoulette.RouletteComponent(0, _roulette_info.percentage[0] / RATE, false, false, 0, CommonRoulette.TargetColor.Pink,      false),
        };
		// Component 0 (id 3) has a fixed 100, and components 1 to 3 hold ids 2, 1 and 0 with the
		// info's percentages scaled down by RATE, so 2500 becomes 25. OnButtonClick relies on this
		// order.
		m_CommonRoulette.Setup(components, -1, m_fiary_msg_id, null);

		// エフェクト名
		for (int i = 0; i < 3; i++)
		{
			// Needs at least three entries in m_EffectName and in the info's effect arrays. Label
			// i describes outcome i and is read again by _DelegeteStop.
			m_EffectName[i].text = GDSItemConfig.EquipSkill.GetTextS(_roulette_info.effect_type[i], _roulette_info.effect_num[i],"[FFFFFF]");
		}

        m_CommonRoulette.Play();
    }

    public void Abort()
    {
        m_CommonRoulette.Abort();
    }

    void DelegeteShow(System.Action _dlg)
    {
		m_coroutine.Start(_DelegeteShow(_dlg));
	}

	/// <summary>
	/// Waits for the root panel's slide-in to finish, shows the description, then lets the roulette
	/// continue.
	/// </summary>
	IEnumerator _DelegeteShow(System.Action _dlg)
	{
        bool end = false;
        ShowRootPanel( () => { end = true; } );
        while (!end) yield return null;

        ShowDescription();
        _dlg();
		yield return null;
	}

	void DelegetePreStart(System.Action _dlg)
    {
		m_coroutine.Start(_DelegetePreStart(_dlg));
	}
	IEnumerator _DelegetePreStart(System.Action _dlg)
	{
		// Blocks until the send coroutine ends, and its callback stores the success flag and
		// reply. The request enum is cast from the fairy button index.
		yield return m_coroutine.StartChild(m_send_success_func(
			(Net.ProductionStoredAction.Roulette)m_fairy_button_idx,
			delegate (bool _x, object _y)
			{
				m_network_result = _x;
				m_response = _y;
			}),null);

		// The reply type depends on the create mode. A null or differently typed reply leaves the
		// target at 0.
		int sel = 0;
		if (m_create_mode == MenuMake.MakeSubMenu.Make)
		{
			Net.ProductionStoredAction.ResponseParam_product response_product = m_response as Net.ProductionStoredAction.ResponseParam_product;
			if (response_product != null)
			{
				sel = response_product.roulette;
			}
		}
		else
		{
			Net.ProductionStoredAction.ResponseParam_composit response_compo = m_response as Net.ProductionStoredAction.ResponseParam_composit;
			if (response_compo != null)
			{
				sel = response_compo.roulette;
			}
		}
		m_CommonRoulette.TargetType = sel;

		_dlg();
		yield return null;
	}

	void DelegeteStart(System.Action _dlg)
	{
		m_coroutine.Start(_DelegeteStart(_dlg));
	}
	/// <summary>
	/// Nothing to do before spinning, so it continues at once.
	/// </summary>
	IEnumerator _DelegeteStart(System.Action _dlg)
	{
		_dlg();
		yield return null;
	}

	void DelegeteStop(System.Action _dlg, int _result)
    {
		m_coroutine.Start(_DelegeteStop(_dlg, _result));
	}
	IEnumerator _DelegeteStop(System.Action _dlg, int _result)
	{
		FairyRouletteResultMsg msg = m_Result.GetComponent<FairyRouletteResultMsg>();

		// Outcomes 2 and 1 get their own title colors and labels. Any other value is shown with
		// label 0 and the remaining colors.
		if (_result == 2) // ATK
		{
			msg.LabelTitleColorOutline = new Color32(111, 75, 0, 255);
			msg.LabelTitleColorTop = new Color32(255, 255, 0, 255);
			msg.LabelTitleColorBottom = new Color32(255, 157, 2, 255);
			msg.SetTitle(m_EffectName[2].text);
		}
		else if (_result == 1) // HP
		{
			msg.LabelTitleColorOutline = new Color32(13, 75, 202, 255);
			msg.LabelTitleColorTop = new Color32(255, 255, 255, 255);
			msg.LabelTitleColorBottom = new Color32(34, 133, 255, 255);
			msg.SetTitle(m_EffectName[1].text);
		}
		else // CURSE
		{
			msg.LabelTitleColorOutline = new Color32(147, 0, 145, 255);
			msg.LabelTitleColorTop = new Color32(255, 255, 255, 255);
			msg.LabelTitleColorBottom = new Color32(255, 0, 252, 255);
			msg.SetTitle(m_EffectName[0].text);
		}
		ShowResult();

		// The result stays up for two seconds, then fades out over 0.2 s while the roulette
		// continues.
		yield return m_coroutine.StartWaitForSeconds(2.0f);

		HideResult();

		_dlg();
		yield return null;
	}

	void DelegeteHide(System.Action _dlg)
    {
		m_coroutine.Start(_DelegeteHide(_dlg));
	}
	IEnumerator _DelegeteHide(System.Action _dlg)
	{
        // The description fades out while the root panel slides up, and the roulette continues
        // only after the slide ends.
        HideDescription();

        bool end = false;
        HideRootPanel(() => { end = true; });
        while (!end) yield return null;

        _dlg();
		yield return null;
	}

    void DelegeteAborted()
    {
        Initialize();
    }

    /// <summary>
    /// A failed request turns any spun result into -1, so the caller can tell it apart from a real
    /// outcome.
    /// </summary>
    void DelegeteResult(int _result, bool _end)
    {
        // 終了コールバック
        if (m_end_func != null) m_end_func(m_network_result ? _result : -1, _end, m_response, m_fairy_button_idx);
    }

    // 妖精ボタンが押された時
    void OnButtonClick(GameObject _obj)
    {
        // Buttons map to components in reverse: SelectCoin1 flags component 3 (id 0), SelectCoin2
        // flags component 2 (id 1), and SelectCoin3 flags component 1 (id 2). Any other name
        // leaves k at 0, which flags component 0, and leaves m_fairy_button_idx as it was.
        int k = 0;
        switch (_obj.name)
        {
        case "SelectCoin1":
            m_fairy_button_idx = 1;
            k = 3;
            break;
        case "SelectCoin2":
            m_fairy_button_idx = 2;
	        k = 2;
            break;
        case "SelectCoin3":
            m_fairy_button_idx = 3;
            k = 1;
            break;
        }

		m_CommonRoulette.Components[k].is_expand_use_coin = true;
        m_coroutine.Start(m_CommonRoulette.OnFairyButtonClick(_obj, 3, 0));
    }

    /// <summary>
    /// Disabling, setting from and to, and calling Reset before enabling makes each call play from
    /// the start. Both tweens last 0.3 s, and only the alpha tween's finish calls _dlg.
    /// </summary>
    void ShowRootPanel(System.Action _dlg)
    {
        TweenPosition tp = m_RootPanel.GetComponent<TweenPosition>();
        tp.enabled = false;
		tp.from = new Vector3(0, ROULETTE_ANIME_IN_Y, ROULETTE_ANIME_Z);
		tp.to = new Vector3(0, ROULETTE_ANIME_OUT_Y, ROULETTE_ANIME_Z);
        tp.duration = 0.3f;
        tp.Reset();
        tp.enabled = true;

        TweenAlpha ta = m_RootPanel.GetComponent<TweenAlpha>();
        ta.enabled = false;
        ta.from = 0.0f;
        ta.to = 1f;
        ta.duration = 0.3f;
        ta.Reset();
        ta.enabled = true;
        ta.onFinished = (UITweener x) => { _dlg(); };
    }

    /// <summary>
    /// Mirrors ShowRootPanel: it slides back to y 320 and fades to 0.
    /// </summary>
    void HideRootPanel(System.Action _dlg)
    {
        TweenPosition tp = m_RootPanel.GetComponent<TweenPosition>();
        tp.enabled = false;
        tp.from = new Vector3(0, ROULETTE_ANIME_OUT_Y, ROULETTE_ANIME_Z);
        tp.to = new Vector3(0, ROULETTE_ANIME_IN_Y, ROULETTE_ANIME_Z);
        tp.duration = 0.3f;
        tp.Reset();
        tp.enabled = true;

        TweenAlpha ta = m_RootPanel.GetComponent<TweenAlpha>();
        ta.enabled = false;
        ta.from = 1f;
        ta.to = 0.0f;
        ta.duration = 0.3f;
        ta.Reset();
        ta.enabled = true;
        ta.onFinished = (UITweener x) => { _dlg(); };
    }

    void ShowDescription()
    {
        m_Description.SetActive(true);
        // Fades the description in over 0.2 s. onFinished is cleared so a callback left by
        // HideDescription cannot deactivate it afterwards.
        TweenAlphaChild ta = GameManager.AddComponentNoDuplication<TweenAlphaChild>(m_Description);
		ta.enabled = false;
        ta.duration = 0.2f;
        ta.method = UITweener.Method.EaseOut;
        ta.from = 0.0f;
        ta.to = 1.0f;
        ta.Reset();
        ta.enabled = true;
        ta.onFinished = null;
    }

    /// <summary>
    /// With _is_no_anime the description hides at once. Otherwise it is deactivated only when the
    /// 0.2 s fade ends.
    /// </summary>
    void HideDescription(bool _is_no_anime = false)
    {
        if (_is_no_anime)
        {
            m_Description.SetActive(false);
            return;
        }

        TweenAlphaChild ta = GameManager.AddComponentNoDuplication<TweenAlphaChild>(m_Description);
		ta.enabled = false;
        ta.duration = 0.2f;
        ta.method = UITweener.Method.EaseOut;
        ta.from = 1.0f;
        ta.to = 0.0f;
        ta.Reset();
        ta.enabled = true;
        ta.onFinished = (UITweener x) => { m_Description.SetActive(false); };
    }

    void ShowResult()
    {
        m_Result.SetActive(true);
        TweenAlphaChild ta = GameManager.AddComponentNoDuplication<TweenAlphaChild>(m_Result);
		ta.enabled = false;
		ta.from = 0.0f;
        ta.to = 1f;
        ta.duration = 0.2f;
        ta.Reset();
        ta.enabled = true;
        ta.onFinished = null;
        // Plays a sound effect as the result appears.
        SoundManager.Play(SND_TYP.SE, 20130, 1f, 0f, 0f);
    }

    void HideResult(bool _is_no_anime = false)
    {
        // One end action is shared by the instant path and the faded path, so both leave the
        // result inactive.
        System.Action end_action = () => { m_Result.SetActive(false); };
        if (_is_no_anime)
        {
            end_action();
            return;
        }

        TweenAlphaChild ta = GameManager.AddComponentNoDuplication<TweenAlphaChild>(m_Result);
		ta.enabled = false;
		ta.from = 1f;
        ta.to = 0.0f;
        ta.duration = 0.2f;
        ta.Reset();
        ta.enabled = true;
        ta.onFinished = (UITweener x) => { end_action(); };
    }
}
