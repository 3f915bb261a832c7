/*
 * Runs a town inn screen: a menu of four buttons (buy, sell, bank, heal) and an HP/MP panel that
 * animates a paid full recovery. Play shows the screen and starts __Play, which fades the menu in,
 * waits while m_is_heal_loop stays true, then fades everything out and calls OnHealEnd once. Most
 * sequences are iterators run by m_coroutiner, which only advances when Update pumps it each
 * frame. Shop and bank go through PlayItem, which hides the menu, creates the script object and
 * polls it until it is no longer busy. Healing waits for a server reply before changing party
 * data, money and the gauges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Town3Heal : MonoBehaviour
{
	/// <summary>
	/// Animated number and bar that count from the current value up to the maximum.
	/// </summary>
	[Serializable]
	public class Gage
	{
		[SerializeField]
		private UILabel m_Name;

		[SerializeField]
		private UISprite m_Line;

		[SerializeField]
		private UISprite m_LineBack;

		[SerializeField]
		private UILabel m_NumB;

		[SerializeField]
		private UILabel m_NumS;

		/// <summary>
		/// True from Play until the displayed value reaches m_max_val.
		/// </summary>
		private bool m_is_playing;

		/// <summary>
		/// True only on frames where the rounded displayed value changed; the owner uses it to time
		/// the count-up sound.
		/// </summary>
		private bool m_is_changing;

		private float m_move_time;

		private float m_now_time;

		private int m_start_val;

		private int m_target_val;

		private int m_now_val;

		private int m_max_val;

		public float MoveTime
		{
			get
			{
				return m_move_time;
			}
		}

		public bool IsPlaying
		{
			get
			{
				return m_is_playing;
			}
		}

		public bool IsChanging
		{
			get
			{
				return m_is_changing;
			}
		}

		public bool IsMax
		{
			get
			{
				return m_now_val == m_max_val;
			}
		}

		/// <summary>
		/// Moves the value along an eased curve from m_start_val to m_target_val. m_now_time is
		/// capped at m_move_time, so the rate ends at exactly 1; with a 1.5 s move, 0.75 s gives a
		/// rate of 0.5. m_is_changing is cleared first so it reports only this frame.
		/// </summary>
		public void Update(float _elp_time)
		{
			m_is_changing = false;
			if (!m_is_playing)
			{
				return;
			}
			m_now_time = Mathf.Min(m_now_time + _elp_time, m_move_time);
			float rate = m_now_time / m_move_time;
			int now_val = m_now_val;
			m_now_val = Mathf.RoundToInt(Common.Math.LerpDecPow(m_start_val, m_target_val, rate, 4f));
			if (now_val != m_now_val)
			{
				m_is_changing = true;
			}
			SetNumB(m_now_val);
			SetLine((float)m_now_val / (float)m_max_val);
			// Playing stops only once the rounded value equals the maximum, which is also what
			// Play targets.
			if (m_now_val == m_max_val)
			{
				m_is_playing = false;
			}
		}

		public void SetLineColor(Color _color)
		{
			m_Line.color = new Color(_color.r, _color.g, _color.b, m_Line.color.a);
		}

		public void SetLineSpriteName(string _front_name, string _back_name)
		{
			m_Line.spriteName = _front_name;
			m_LineBack.spriteName = _back_name;
		}

		/// <summary>
		/// Scales the bar horizontally by the fill rate. The scale never drops below 0.0001, and
		/// the sprite is made transparent instead: 30/120 gives scale 0.25 and alpha 1, while 0/120
		/// gives scale 0.0001 and alpha 0.
		/// </summary>
		private void SetLine(float _rate)
		{
			if (!m_Line)
			{
				return;
			}
			MenuCommonObject line_obj = m_Line.GetComponent<MenuCommonObject>();
			if (line_obj)
			{
				line_obj.OffsetScale = new Vector3(Mathf.Max(_rate, 0.0001f), 1f, 1f);
			}
			m_Line.alpha = ((!(_rate > 0.0001f)) ? 0f : 1f);
		}

		private void SetNumB(int _num)
		{
			if (!m_NumB)
			{
				return;
			}
			m_NumB.text = _num.ToString();
		}

		private void SetNumS(int _num)
		{
			if (!m_NumS)
			{
				return;
			}
			m_NumS.text = _num.ToString();
		}

		/// <summary>
		/// Sets the current and maximum values without animating; this must come before Play, which
		/// starts from m_now_val and targets m_max_val.
		/// </summary>
		public void SetNum(int _num_b, int _num_s)
		{
			m_now_val = _num_b;
			m_max_val = _num_s;
			SetNumB(_num_b);
			SetNumS(_num_s);
			SetLine((float)_num_b / (float)_num_s);
		}

		/// <summary>
		/// Starts the fill from the current value to the maximum. Both ends of the Lerp are 1.5, so
		/// the move time is 1.5 s however large the gap.
		/// </summary>
		public void Play()
		{
			m_start_val = m_now_val;
			m_target_val = m_max_val;
			m_now_time = 0f;
			m_move_time = Mathf.Lerp(1.5f, 1.5f, (float)(m_target_val - m_start_val) / (float)m_max_val);
			m_is_playing = true;
		}
	}

	[SerializeField]
	private TownBanner m_Banner;

	[SerializeField]
	private float m_FadeTime = 0.25f;

	[SerializeField]
	private GameObject m_HPMP;

	[SerializeField]
	private Gage m_HPGage = new Gage();

	[SerializeField]
	private Gage m_MPGage = new Gage();

	[SerializeField]
	private UIPanel m_HPMPBackPanel;

	[SerializeField]
	private UIPanel m_HPMPFrontPanel;

	[SerializeField]
	private UIPanel m_FrontPanel;

	[SerializeField]
	private UISprite m_BGSprite;

	[SerializeField]
	private UILabel m_HPMPBuyMoneyLabel;

	[SerializeField]
	private UILabel m_HPMPHasMoney;

	[SerializeField]
	private AudioClip m_SECountUp;

	[SerializeField]
	private GameObject m_SELECT;

	[SerializeField]
	private UIPanel m_BGPanel;

	[SerializeField]
	private UIPanel m_SelectPanel;

	[SerializeField]
	private MenuCommonButton[] m_SelectButtons;

	[SerializeField]
	private GameObject[] m_LockIcons;

	[SerializeField]
	private MenuTouchWaitWindow m_TouchWait;

	[SerializeField]
	private Vector3 m_InOffset = Vector3.zero;

	/// <summary>
	/// True while the inn screen is open; __Play waits on it, and clearing it starts the close.
	/// </summary>
	private bool m_is_heal_loop = true;

	/// <summary>
	/// Cost of one heal, used for the price label, the affordability check, the server request and
	/// the deduction.
	/// </summary>
	private int m_money = 100;

	/// <summary>
	/// Balance shown at the start of the running money animation; it is lowered by m_money when
	/// that animation ends.
	/// </summary>
	private int m_prev_money;

	/// <summary>
	/// Seconds left in the money count-down; above zero means it is running. m_time_money holds its
	/// full length.
	/// </summary>
	private float m_time_money_move;

	private float m_time_money;

	private bool m_is_end;

	/// <summary>
	/// Set after a successful heal; Update clears it and returns to the menu once every animation
	/// has finished.
	/// </summary>
	private bool m_is_playing;

	private GameObject m_clone_base;

	private GameObject m_clone_base_shadow;

	private GameObject m_clone_button;

	private GameObject m_clone_button_shadow;

	private GDSTownConfig.Spot m_spot;

	private ShopScript m_ShopScript;

	private BankScript m_BankScript;

	private Coroutiner m_coroutiner = new Coroutiner();

	public Action OnHealEnd { get; set; }

	public GameObject SelectParent
	{
		get
		{
			return m_SELECT;
		}
	}

	public GameObject HpMpParent
	{
		get
		{
			return m_HPMP;
		}
	}

	/// <summary>
	/// True while any heal animation (either gauge or the money count) is still running.
	/// </summary>
	private bool IsPlaying
	{
		get
		{
			return m_HPGage.IsPlaying || m_MPGage.IsPlaying || m_time_money_move > 0f;
		}
	}

	/// <summary>
	/// True on frames where a gauge's number changed or money is moving; Update plays the count-up
	/// sound on those frames.
	/// </summary>
	private bool IsChanging
	{
		get
		{
			return m_HPGage.IsChanging || m_MPGage.IsChanging || m_time_money_move > 0f;
		}
	}

	public void RunBank()
	{
		m_coroutiner.Start(PlayBank());
	}

	/// <summary>
	/// Creates the bank only when PlayItem reaches that step, after the fade-out, and clears
	/// m_BankScript once PlayItem has destroyed its object.
	/// </summary>
	public IEnumerator PlayBank()
	{
		Func<GameObject> _create_script = delegate
		{
			GameObject gameObject = new GameObject("Bank");
			BankScript bankScript = gameObject.AddComponent<BankScript>();
			m_BankScript = bankScript;
			bankScript.Run(base.transform.root.gameObject);
			return gameObject;
		};
		Action _destroy_script = delegate
		{
			m_BankScript = null;
		};
		Func<GameObject, bool> is_busy = (GameObject bank_obj) => bank_obj.GetComponent<BankScript>().IsBusy;
		return PlayItem(_create_script, _destroy_script, is_busy);
	}

	public void RunShop(ShopScript.SHOP_MODE _mode)
	{
		m_coroutiner.Start(PlayShop(_mode));
	}

	private IEnumerator PlayShop(ShopScript.SHOP_MODE _mode)
	{
		Func<GameObject> _func = delegate
		{
			GameObject gameObject = new GameObject("Shop");
			ShopScript shopScript = gameObject.AddComponent<ShopScript>();
			m_ShopScript = shopScript;
			// The shop id comes from the current spot's map id, so Play must have set m_spot
			// first.
			shopScript.Run(_mode, GDSShopConfig.GetShopId(m_spot.map_id, 0u), base.transform.root.gameObject);
			return gameObject;
		};
		Action _destroy_script = delegate
		{
			m_ShopScript = null;
		};
		Func<GameObject, bool> is_busy = (GameObject shop_obj) => shop_obj.GetComponent<ShopScript>().IsBusy;
		return PlayItem(_func, _destroy_script, is_busy);
	}

	/// <summary>
	/// Hides the menu and fades the screen out, waits for both, then hides MenuBug while the script
	/// runs. UI control is enabled only while the script is busy. Afterwards it restores MenuBug,
	/// destroys the script object, waits a frame and fades the menu back in, locking the UI until
	/// that finishes.
	/// </summary>
	private IEnumerator PlayItem(Func<GameObject> _create_script, Action _destroy_script, Func<GameObject, bool> _is_busy)
	{
		GameManager.DisableUIControl();
		bool is_select_end = false;
		m_coroutiner.Start(SelectEnd(delegate
		{
			is_select_end = true;
		}));
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
		while (!is_select_end)
		{
			yield return null;
		}
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
		MenuBug _bug = UnityEngine.Object.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (_bug != null)
		{
			_bug.gameObject.SetActive(false);
		}
		GameObject script_obj = _create_script();
		GameManager.EnableUIControl();
		while (_is_busy(script_obj))
		{
			yield return null;
		}
		if (_bug != null)
		{
			_bug.gameObject.SetActive(true);
		}
		GameManager.DisableUIControl();
		UnityEngine.Object.Destroy(script_obj);
		_destroy_script();
		yield return null;
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
		bool is_end = false;
		m_coroutiner.Start(SelectBegin(true, delegate
		{
			is_end = true;
		}));
		while (!is_end)
		{
			yield return null;
		}
		while (MenuFade.IsPlaying())
		{
			yield return null;
		}
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Panels start transparent so nothing shows before the first fade-in.
	/// </summary>
	private void Awake()
	{
		m_SelectPanel.alpha = 0f;
		m_HPMPBackPanel.alpha = 0f;
		m_HPMPFrontPanel.alpha = 0f;
	}

	/// <summary>
	/// Removes any shop or bank object still alive, since those are created outside this object's
	/// hierarchy.
	/// </summary>
	private void OnDestroy()
	{
		if (m_ShopScript != null)
		{
			UnityEngine.Object.Destroy(m_ShopScript.gameObject);
			m_ShopScript = null;
		}
		if (m_BankScript != null)
		{
			UnityEngine.Object.Destroy(m_BankScript.gameObject);
			m_BankScript = null;
		}
	}

	/// <summary>
	/// The screen starts hidden; Play activates it.
	/// </summary>
	private void Start()
	{
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// m_coroutiner is pumped before the heal-loop check, so the close sequence in __Play keeps
	/// advancing after m_is_heal_loop is cleared.
	/// </summary>
	private void Update()
	{
		m_coroutiner.MoveNext();
		if (!m_is_heal_loop)
		{
			return;
		}
		if (IsChanging && m_SECountUp != null)
		{
			AudioSource.PlayClipAtPoint(m_SECountUp, Vector3.zero);
		}
		if (m_is_end)
		{
			m_is_heal_loop = false;
			return;
		}
		float elp_time = Time.deltaTime;
		m_HPGage.Update(elp_time);
		m_MPGage.Update(elp_time);
		// Counts the shown balance down over m_time_money: with 500 before, a cost of 100 and 0.15
		// of 0.3 s left, it shows 500 - 0.5 * 100 = 450. The cast truncates.
		if (m_time_money_move > 0f)
		{
			m_time_money_move = Mathf.Max(0f, m_time_money_move - elp_time);
			m_HPMPHasMoney.text = ((int)((float)m_prev_money - (1f - m_time_money_move / m_time_money) * (float)m_money)).ToString();
			if (m_time_money_move == 0f)
			{
				m_prev_money -= m_money;
			}
		}
		// Once the heal animations are done, returns to the menu as if back was pressed.
		if (m_is_playing && !IsPlaying)
		{
			m_is_playing = false;
			OnBackClick(null);
		}
	}

	private void OnBackClick(GameObject _obj)
	{
		m_coroutiner.Start(ToBackHeal());
	}

	/// <summary>
	/// The guard checks only the gauges, not the money count. UI stays locked until the server
	/// replies.
	/// </summary>
	private void OnHealClick(GameObject _obj)
	{
		if (m_HPGage.IsPlaying || m_MPGage.IsPlaying)
		{
			return;
		}
		GameManager.DisableUIControl();
		Action<bool> _get_flag = delegate(bool is_success)
		{
			GameManager.EnableUIControl();
			if (!is_success)
			{
				NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
				return;
			}
			// Full-HP and full-MP flags are read before RecoverHpMp, so they describe the party
			// before the heal and choose between the HP and MP sound.
			bool all_hp_full = true;
			bool all_mp_full = true;
			GDDPlayerData playerData = PlayDataManager.PlayerData;
			for (int i = 0; i < playerData.PartyNum; i++)
			{
				all_hp_full &= playerData.PartyStatus[i].IsFullHp();
				all_mp_full &= playerData.PartyStatus[i].IsFullMp();
				playerData.PartyStatus[i].RecoverHpMp();
			}
			playerData.Money -= m_money;
			MenuMainStatus.UpdateMainStatusMenu(false);
			m_HPGage.Play();
			m_MPGage.Play();
			if (!all_hp_full)
			{
				SoundUtil.PlaySE("se_town_inn_hp");
			}
			else if (!all_mp_full)
			{
				SoundUtil.PlaySE("se_town_inn_mp");
			}
			m_time_money_move = (m_time_money = 0.3f);
			m_is_playing = true;
			PlayDataManager.Save();
			// UI is locked again here and unlocked by ToBackHeal after the automatic return to the
			// menu.
			GameManager.DisableUIControl();
		};
		m_coroutiner.Start(MenuGameDataUtil.SendTownFullRecoveryCoroutine(m_money, _get_flag, false));
	}

	/// <summary>
	/// With the menu showing, back closes the whole screen by ending the heal loop; otherwise it
	/// leaves the heal panel for the menu.
	/// </summary>
	private void OnBackButtonClick(GameObject _obj)
	{
		if (m_SELECT.activeSelf)
		{
			m_coroutiner.Start(SelectEnd(null));
			m_is_heal_loop = false;
		}
		else
		{
			m_coroutiner.Start(ToBackHeal());
		}
	}

	/// <summary>
	/// Dispatches on the button's object name. In trial mode the first three buttons do nothing;
	/// only names not matched here open the trial notice.
	/// </summary>
	private void OnSelectClick(GameObject _obj)
	{
		switch (_obj.name)
		{
		case "inn_btn1":
			if (!DebugParam.IsTrial)
			{
				RunShop(ShopScript.SHOP_MODE.BUY);
			}
			return;
		case "inn_btn2":
			if (!DebugParam.IsTrial)
			{
				RunShop(ShopScript.SHOP_MODE.SELL);
			}
			return;
		case "inn_btn3":
			if (!DebugParam.IsTrial)
			{
				RunBank();
			}
			return;
		case "inn_btn4":
			m_coroutiner.Start(SelectEnd(null));
			// SelectEnd and ToHeal start together; ToHeal waits m_FadeTime so the menu fade-out
			// finishes first.
			m_coroutiner.Start(ToHeal());
			return;
		}
		StartCoroutine(Trial_ShowConfirmWindow("hotel_trial_disable_enter"));
	}

	/// <summary>
	/// The gauges show one member: the first in PartyStatus missing HP or MP, or member 0 if
	/// everyone is full.
	/// </summary>
	private void SetupHeal()
	{
		GDDPlayerData playerData = PlayDataManager.PlayerData;
		m_is_end = false;
		m_is_playing = false;
		m_HPMPBuyMoneyLabel.text = m_money.ToString();
		m_HPMPHasMoney.text = playerData.Money.ToString();
		m_prev_money = playerData.Money;
		GDDCharaStatus shown_status = null;
		foreach (GDDCharaStatus member in playerData.PartyStatus)
		{
			if (!member.IsFullHp() || !member.IsFullMp())
			{
				shown_status = member;
				break;
			}
		}
		if (shown_status == null)
		{
			shown_status = playerData.PartyStatus[0];
		}
		m_HPGage.SetNum(shown_status.NowHp, shown_status.MaxHp);
		m_MPGage.SetNum(shown_status.NowMp, shown_status.MaxMp);
	}

	/// <summary>
	/// Returns the screen to its pre-Play state. It also clears OnHealEnd, so a callback fires for
	/// one Play only.
	/// </summary>
	private void Reset()
	{
		m_BGPanel.alpha = 0f;
		m_BGSprite.alpha = 0f;
		m_HPMPBackPanel.alpha = 0f;
		m_HPMPFrontPanel.alpha = 0f;
		m_SelectPanel.alpha = 0f;
		m_is_heal_loop = true;
		m_is_end = false;
		m_is_playing = false;
		OnHealEnd = null;
		if (m_clone_button != null)
		{
			UnityEngine.Object.DestroyImmediate(m_clone_button);
			m_clone_button = null;
		}
		if (m_clone_button_shadow != null)
		{
			UnityEngine.Object.DestroyImmediate(m_clone_button_shadow);
			m_clone_button_shadow = null;
		}
	}

	/// <summary>
	/// Spots with type_sub 0 hide buy and sell and move the parents of the bank and heal buttons to
	/// y = 107. Other spots gate buy and sell on a per-map local bit flag and show lock icons.
	/// </summary>
	public void Play(GDSTownConfig.Spot _spot)
	{
		m_spot = _spot;
		base.gameObject.SetActive(true);
		if (m_spot.type_sub == 0)
		{
			m_SelectButtons[0].gameObject.SetActive(false);
			m_SelectButtons[1].gameObject.SetActive(false);
			m_SelectButtons[2].transform.parent.localPosition = new Vector3(0f, 107f, 0f);
			m_SelectButtons[3].transform.parent.localPosition = new Vector3(0f, 107f, 0f);
		}
		else
		{
			m_SelectButtons[0].gameObject.SetActive(true);
			m_SelectButtons[1].gameObject.SetActive(true);
			m_SelectButtons[0].SetLocalBitFlagID("town_spot_enable_" + _spot.map_id + "_shop");
			m_SelectButtons[1].SetLocalBitFlagID("town_spot_enable_" + _spot.map_id + "_shop");
			SetButtonEnable(0, PlayDataManager.FlagStatus.GetLocalBitFlag(m_SelectButtons[0].GetLocalBitFlagID(), false), true);
			SetButtonEnable(1, PlayDataManager.FlagStatus.GetLocalBitFlag(m_SelectButtons[1].GetLocalBitFlagID(), false), true);
			// Colliders are enabled after SetButtonEnable, so buy and sell still receive clicks
			// when drawn greyed with a lock icon.
			m_SelectButtons[0].collider.enabled = true;
			m_SelectButtons[1].collider.enabled = true;
		}
		// A fresh Coroutiner drops anything the previous one still held.
		m_coroutiner = new Coroutiner();
		m_coroutiner.Start(__Play());
	}

	private IEnumerator __Play()
	{
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.TownInn);
		// The earlier UI-control state is restored at the end only if it was enabled.
		bool is_prev_ctrl = GameManager.IsEnableUIControl();
		GameManager.DisableUIControl();
		MenuBug _bug = UnityEngine.Object.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (_bug)
		{
			_bug.PushIconInfo();
			_bug.EnableSetting = (MenuBug.EnableMenu)65455;
			_bug.BackSpriteName = "cansel";
			_bug.BackSEId = MenuBug.SE_BACK_ID;
		}
		m_BGPanel.alpha = 1f;
		m_FrontPanel.alpha = 1f;
		m_BGSprite.alpha = 0f;
		yield return null;
		if (_bug)
		{
			_bug.FadeIn(0.3f, null);
		}
		m_Banner.Show();
		bool is_select_shown = false;
		m_coroutiner.Start(SelectBegin(true, delegate
		{
			is_select_shown = true;
		}));
		while (!is_select_shown)
		{
			yield return null;
		}
		GameManager.EnableUIControl();
		while (m_is_heal_loop)
		{
			yield return null;
		}
		GameManager.DisableUIControl();
		if (m_is_end)
		{
			SoundUtil.PlaySE("se_town_inn_hp");
			float time = 1f;
			while (time > 0f)
			{
				time -= Time.deltaTime;
				yield return null;
			}
			m_coroutiner.Start(HealEnd(null));
		}
		// Raises the shared MenuCommonButton.s_prevent_send_message_span_click to at least 0.31
		// during the close and at least 0.21 afterwards; it is never lowered here.
		if (MenuCommonButton.s_prevent_send_message_span_click < 0.31f)
		{
			MenuCommonButton.s_prevent_send_message_span_click = 0.31f;
		}
		m_Banner.Hide();
		if (_bug)
		{
			_bug.FadeOut(0.3f, null);
		}
		bool is_fade_end = false;
		m_coroutiner.Start(Common.Enumerator.TimeAnimation(delegate(object p, float r)
		{
			float alpha = Mathf.Lerp(1f, 0f, r);
			m_BGPanel.alpha = alpha;
			m_FrontPanel.alpha = alpha;
		}, null, m_FadeTime, 0f, delegate
		{
			is_fade_end = true;
		}));
		while (!is_fade_end)
		{
			yield return null;
		}
		if (_bug)
		{
			_bug.PopIconInfo();
		}
		yield return null;
		NoticeBanner.PopBaseText();
		// The object is deactivated before OnHealEnd and Reset run; those calls happen in the same
		// step of this iterator.
		base.gameObject.SetActive(false);
		if (OnHealEnd != null)
		{
			OnHealEnd();
		}
		Reset();
		if (is_prev_ctrl)
		{
			GameManager.EnableUIControl();
		}
		if (MenuCommonButton.s_prevent_send_message_span_click < 0.21f)
		{
			MenuCommonButton.s_prevent_send_message_span_click = 0.21f;
		}
	}

	/// <summary>
	/// The heal button is enabled when any of the first PartyNum members lacks HP or MP and money
	/// covers the cost; with 99 money and a cost of 100 it stays disabled.
	/// </summary>
	private void CheckEnableHeal()
	{
		bool _enable = false;
		for (int i = 0; i < PlayDataManager.PlayerData.PartyNum; i++)
		{
			if (!PlayDataManager.PlayerData.PartyStatus[i].IsFullHp())
			{
				_enable = true;
				break;
			}
			if (!PlayDataManager.PlayerData.PartyStatus[i].IsFullMp())
			{
				_enable = true;
				break;
			}
		}
		if (PlayDataManager.PlayerData.Money < m_money)
		{
			_enable = false;
		}
		SetButtonEnable(3, _enable, false);
	}

	/// <summary>
	/// Toggles the button's collider and tints every child widget, including inactive ones, grey at
	/// 0.5 or white. m_LockIcons shares the button's index.
	/// </summary>
	private void SetButtonEnable(int _idx, bool _enable, bool _lock_icon)
	{
		m_SelectButtons[_idx].collider.enabled = _enable;
		UIWidget[] widgets = m_SelectButtons[_idx].GetComponentsInChildren<UIWidget>(true);
		foreach (UIWidget widget in widgets)
		{
			if (!_enable)
			{
				widget.color = new Color(0.5f, 0.5f, 0.5f, 1f);
			}
			else
			{
				widget.color = Color.white;
			}
		}
		if (_lock_icon)
		{
			m_LockIcons[_idx].SetActive(!_enable);
		}
	}

	private IEnumerator ToSelect()
	{
		GameManager.DisableUIControl();
		bool is_end = false;
		m_coroutiner.Start(SelectBegin(false, delegate
		{
			is_end = true;
		}));
		while (!is_end)
		{
			yield return null;
		}
		GameManager.EnableUIControl();
	}

	private IEnumerator ToHeal()
	{
		GameManager.DisableUIControl();
		yield return m_coroutiner.StartWaitForSeconds(m_FadeTime);
		bool is_end = false;
		m_coroutiner.Start(HealBegin(delegate
		{
			is_end = true;
		}));
		while (!is_end)
		{
			yield return null;
		}
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// Fades the heal panel out, then shows the menu again without the slide-in.
	/// </summary>
	private IEnumerator ToBackHeal()
	{
		GameManager.DisableUIControl();
		bool is_end = false;
		m_coroutiner.Start(HealEnd(delegate
		{
			is_end = true;
		}));
		while (!is_end)
		{
			yield return null;
		}
		GameManager.EnableUIControl();
		m_coroutiner.Start(ToSelect());
	}

	/// <summary>
	/// On the first show the panel slides from m_InOffset to zero while fading in; later shows only
	/// fade. The wait of one frame comes before CheckEnableHeal, so the heal button reflects the
	/// current party and money each time the menu appears.
	/// </summary>
	private IEnumerator SelectBegin(bool _is_first, Action _finish)
	{
		bool is_end = false;
		m_SELECT.SetActive(true);
		m_SelectPanel.alpha = 0f;
		if (_is_first)
		{
			m_SelectPanel.transform.localPosition = m_InOffset;
		}
		yield return null;
		CheckEnableHeal();
		UIWidget[] widgets = m_SelectPanel.GetComponentsInChildren<UIWidget>();
		// Child widgets are set fully opaque so the panel alpha alone drives the fade.
		foreach (UIWidget widget in widgets)
		{
			widget.alpha = 1f;
		}
		// The cloned button's source shadow is hidden during the fade and set to half alpha
		// afterwards, once the clones are destroyed.
		if (m_clone_base_shadow != null)
		{
			UISprite shadow_sprite = m_clone_base_shadow.GetComponent<UISprite>();
			shadow_sprite.alpha = 0f;
		}
		m_coroutiner.Start(Common.Enumerator.TimeAnimation(delegate(object p, float r)
		{
			float alpha = Mathf.Lerp(0f, 1f, r);
			m_SelectPanel.alpha = alpha;
			if (_is_first)
			{
				Vector3 localPosition = Common.Math.LerpDec(m_InOffset, Vector3.zero, r);
				m_SelectPanel.transform.localPosition = localPosition;
			}
		}, null, m_FadeTime, 0f, delegate
		{
			is_end = true;
		}));
		while (!is_end)
		{
			yield return null;
		}
		if (m_clone_button != null)
		{
			UnityEngine.Object.DestroyImmediate(m_clone_button);
			m_clone_button = null;
		}
		if (m_clone_button_shadow != null)
		{
			UnityEngine.Object.DestroyImmediate(m_clone_button_shadow);
			m_clone_button_shadow = null;
		}
		if (m_clone_base_shadow != null)
		{
			UISprite shadow_sprite = m_clone_base_shadow.GetComponent<UISprite>();
			shadow_sprite.alpha = 0.5f;
		}
		if (_finish != null)
		{
			_finish();
		}
	}

	private IEnumerator SelectEnd(Action _finish)
	{
		bool is_end = false;
		m_coroutiner.Start(Common.Enumerator.TimeAnimation(delegate(object p, float r)
		{
			m_SelectPanel.alpha = Mathf.Lerp(1f, 0f, r);
		}, null, m_FadeTime, 0f, delegate
		{
			is_end = true;
		}));
		while (!is_end)
		{
			yield return null;
		}
		m_SELECT.SetActive(false);
		if (_finish != null)
		{
			_finish();
		}
	}

	/// <summary>
	/// Pushes MenuBug icon state and routes its back button to OnBackClick; HealEnd pops it.
	/// SetupHeal runs after one frame with the panel transparent, then the panel and half-alpha
	/// background fade in.
	/// </summary>
	private IEnumerator HealBegin(Action _finish)
	{
		bool is_end = false;
		MenuBug _bug = UnityEngine.Object.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (_bug)
		{
			_bug.PushIconInfo();
			_bug.TopSetting = MenuBug.EnableMenu.Return;
			_bug.BackClickEvent = delegate
			{
				OnBackClick(null);
			};
		}
		m_HPMP.SetActive(true);
		m_HPMPBackPanel.alpha = 0f;
		m_HPMPFrontPanel.alpha = 0f;
		yield return null;
		SetupHeal();
		yield return null;
		m_coroutiner.Start(Common.Enumerator.TimeAnimation(delegate(object p, float r)
		{
			float alpha = Mathf.Lerp(0f, 1f, r);
			m_HPMPBackPanel.alpha = alpha;
			m_HPMPFrontPanel.alpha = alpha;
			m_BGSprite.alpha = alpha * 0.5f;
		}, null, m_FadeTime, 0f, delegate
		{
			is_end = true;
		}));
		while (!is_end)
		{
			yield return null;
		}
		if (_finish != null)
		{
			_finish();
		}
	}

	private IEnumerator HealEnd(Action _finish)
	{
		bool is_end = false;
		m_coroutiner.Start(Common.Enumerator.TimeAnimation(delegate(object p, float r)
		{
			float alpha = Mathf.Lerp(1f, 0f, r);
			m_HPMPBackPanel.alpha = alpha;
			m_HPMPFrontPanel.alpha = alpha;
			m_BGSprite.alpha = alpha * 0.5f;
		}, null, m_FadeTime, 0f, delegate
		{
			is_end = true;
		}));
		while (!is_end)
		{
			yield return null;
		}
		m_HPMP.SetActive(false);
		MenuBug menuBug = UnityEngine.Object.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (menuBug)
		{
			menuBug.PopIconInfo();
		}
		if (_finish != null)
		{
			_finish();
		}
	}

	/// <summary>
	/// Copies a menu button under m_FrontPanel with its collider disabled and a fresh shadow. The
	/// UIPanel components are stripped from the copy and its shadow so they render through the
	/// front panel; any earlier copies are destroyed first.
	/// </summary>
	private void CloneButton(GameObject _obj)
	{
		m_clone_base = null;
		m_clone_base_shadow = null;
		if (m_clone_button != null)
		{
			UnityEngine.Object.DestroyImmediate(m_clone_button);
		}
		if (m_clone_button_shadow != null)
		{
			UnityEngine.Object.DestroyImmediate(m_clone_button_shadow);
		}
		m_clone_base = _obj;
		m_clone_base_shadow = _obj.GetComponent<MenuCommonButton>().Shadow.gameObject;
		m_clone_button = UnityEngine.Object.Instantiate(_obj) as GameObject;
		m_clone_button.transform.parent = m_FrontPanel.transform;
		m_clone_button.transform.localPosition = _obj.transform.localPosition;
		m_clone_button.transform.localScale = Vector3.one;
		m_clone_button.transform.localRotation = Quaternion.identity;
		m_clone_button.collider.enabled = false;
		MenuCommonButton clone_button = m_clone_button.GetComponent<MenuCommonButton>();
		clone_button.CreateShadow();
		m_clone_button_shadow = clone_button.Shadow.gameObject;
		if (m_clone_button.GetComponent<UIPanel>() != null)
		{
			UnityEngine.Object.DestroyImmediate(m_clone_button.GetComponent<UIPanel>());
		}
		if (m_clone_button_shadow.GetComponent<UIPanel>() != null)
		{
			UnityEngine.Object.DestroyImmediate(m_clone_button_shadow.GetComponent<UIPanel>());
		}
	}

	/// <summary>
	/// Runs on Unity's own scheduler rather than m_coroutiner, showing the system text looked up by
	/// id in the touch-wait window.
	/// </summary>
	private IEnumerator Trial_ShowConfirmWindow(string _id)
	{
		m_TouchWait.ResetParam();
		m_TouchWait.WinText.text = GameDataManager.SystemText.SearchTextString(_id);
		yield return StartCoroutine(m_TouchWait.Show());
	}
}
