/*
 * Runs a town shop menu as coroutines on its own Coroutiner, which Update advances once per frame.
 * Run activates the object and starts Play. Play locks UI input, swaps the notice banner text,
 * sets up the bag menu and waits for the subclass build hooks. It then fades the select panel in
 * and idles until m_is_shop_loop is cleared. The buy and sell handlers start PlayShop, which fades
 * the panel out, hosts a ShopScript until it is no longer busy, then fades the panel back. m_Mode
 * records whether a shop is open, so the back button can end the session only from the top menu.
 */
using UnityEngine;
using System.Collections;

public class TownShop : MonoBehaviour
{
	/// <summary>
	/// Shop number passed to PlayShop by both the buy and the sell handler.
	/// </summary>
	public const int DEFAULT_SHOP_NUMBER = 0;

	public enum TOWN_SHOP_MODE
	{
		TOWN_SHOP_MODE_TOP,
		TOWN_SHOP_MODE_BUY,
		TOWN_SHOP_MODE_SELL,
		TOWN_SHOP_MODE_GAMAZON,
		TOWN_SHOP_MODE_GRAND_BOSS,
		TOWN_SHOP_MODE_CHARAMAKE,
	}

	[SerializeField]
	private float m_FadeTime = 0.25f;

	[SerializeField]
	private Vector3 m_InOffset = Vector3.zero;

	[SerializeField]
	private TownBanner m_Banner;


	[SerializeField]
	protected GameObject m_SELECT;

	[SerializeField]
	protected UIPanel m_SelectPanel;

	[SerializeField]
	protected MenuCommonButton[] m_SelectButtons;

	public bool m_Suspend = false;

	protected TOWN_SHOP_MODE m_Mode = TOWN_SHOP_MODE.TOWN_SHOP_MODE_TOP;

	private uint m_MapId;
	private uint m_ShopId;

	/// <summary>
	/// Set by Setup; when true, the end of Play destroys this object.
	/// </summary>
	private bool m_destroy_on_end;

	/// <summary>
	/// Play idles while this is true. OnBackButtonClick clears it from top mode, and Reset sets it
	/// back so a later Run loops again.
	/// </summary>
	private bool m_is_shop_loop = true;

	/// <summary>
	/// ショップオブジェクト
	/// </summary>
	private ShopScript m_ShopScript;

	/// <summary>
	/// Every coroutine in this class runs here, so each advances only when Update calls MoveNext.
	/// </summary>
	protected Coroutiner m_coroutiner = new Coroutiner();

	public System.Action OnEndCallback
	{
		set;
		get;
	}

	/// <summary>
	/// Keeps the panel invisible until SelectBegin fades it in.
	/// </summary>
	private void Awake()
	{
		// 一旦
		m_SelectPanel.alpha = 0.0f;
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		if (m_ShopScript != null)
		{
			GameObject.Destroy(m_ShopScript.gameObject);
			m_ShopScript = null;
		}
	}

	private void Update()
	{
		m_coroutiner.MoveNext();
	}

	/// <summary>
	/// Reparents under the object named "SCENE_Town" when it exists; otherwise the parent is left
	/// unchanged.
	/// </summary>
	public void Setup( TownBanner _bnr, bool _destroy_on_end )
	{
		m_Banner = _bnr;
		m_destroy_on_end = _destroy_on_end;

		GameObject parent = GameObject.Find("SCENE_Town");
		if (parent)
		{
			gameObject.transform.parent = parent.transform;
		}
	}

	/// <summary>
	/// The map id stored here is read later by PlayShop to resolve the shop id.
	/// </summary>
	public void Run(GDSTownConfig.Spot _spot)
	{
		m_Mode = TOWN_SHOP_MODE.TOWN_SHOP_MODE_TOP;
		m_MapId = _spot.map_id;
		gameObject.SetActive(true);
		m_coroutiner.Start(Play(_spot));
	}

	/// <summary>
	/// ショップ購入ボタン押下
	/// </summary>
	private void OnShopBuyClick()
	{
		m_Mode = TOWN_SHOP_MODE.TOWN_SHOP_MODE_BUY;
		m_coroutiner.Start(PlayShop(ShopScript.SHOP_MODE.BUY, DEFAULT_SHOP_NUMBER));
	}

	/// <summary>
	/// ショップ売却ボタン押下
	/// </summary>
	private void OnShopSellClick()
	{
		m_Mode = TOWN_SHOP_MODE.TOWN_SHOP_MODE_SELL;
		m_coroutiner.Start(PlayShop(ShopScript.SHOP_MODE.SELL, DEFAULT_SHOP_NUMBER));
	}

	/// <summary>
	/// ショップ ID を取得。
	/// オーバーライドして返り値を変更した場合は
	/// キラキラ表示なども開放する必要があります。
	/// </summary>
	public virtual uint GetShopId(uint _map_id, uint _shop_number = 0)
	{
		return GDSShopConfig.GetShopId(_map_id, _shop_number);
	}

	/// <summary>
	/// ショップの進行
	/// </summary>
	/// <param name="_mode">モード指定</param>
	/// <returns></returns>
	public IEnumerator PlayShop(ShopScript.SHOP_MODE _mode, uint _shop_number)
	{
		GameManager.DisableUIControl();

		// ショップ中は通知バナーを変更
		PushShopNoticeBaseText(_shop_number);

		// Set by SelectEnd's callback. PlayShop waits for both this panel fade and the screen-wide
		// MenuFade before opening the shop.
		bool is_select_end = false;

		// ボタンが消えるまで待つ
		m_coroutiner.Start(SelectEnd(() => { is_select_end = true; }));
		MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);

		while (!is_select_end)
		{
			yield return null;
		}

		while (MenuFade.IsPlaying())
		{
			yield return null;
		}

		// Input is locked only during the fade-out, then unlocked while the shop runs so
		// ShopScript can receive input.
		GameManager.EnableUIControl();

		// The bag menu is hidden while the shop is open and shown again once the shop stops being
		// busy.
		MenuBug bug = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (bug != null)
		{
			bug.gameObject.SetActive(false);
		}

		GameObject shopGameObject = new GameObject("Shop");
		shopGameObject.transform.localPosition = Vector3.zero;
		shopGameObject.transform.localScale = Vector3.one;
		shopGameObject.transform.localRotation = Quaternion.identity;

		ShopScript shop = shopGameObject.AddComponent<ShopScript>();
		m_ShopScript = shop;

		// For the buy and sell buttons, _shop_number is DEFAULT_SHOP_NUMBER, so the id comes from
		// the stored map id and shop number 0.
		m_ShopId = GetShopId(m_MapId, _shop_number);
		shop.Run(_mode, m_ShopId, transform.root.gameObject);

		while (shop.IsBusy)
		{
			yield return null;
		}

		if (bug != null)
		{
			bug.gameObject.SetActive(true);
		}

		GameManager.DisableUIControl();

		// ショップ中の通知バナー解除
		PopShopNoticeBaseText();

		bool is_end = false;
		m_coroutiner.Start(SelectBegin(true, () => { is_end = true; }));
		while (!is_end)
		{
			yield return null;
		}

		while (MenuFade.IsPlaying())
		{
			yield return null;
		}

		// The shop is destroyed only after the panel is back. Clearing the field keeps OnDestroy
		// from destroying it a second time.
		GameObject.Destroy(shopGameObject);
		m_ShopScript = null;

		GameManager.EnableUIControl();

		// Returns to top mode so the back button can end the session again.
		m_Mode = TOWN_SHOP_MODE.TOWN_SHOP_MODE_TOP;
	}

	public virtual void OnBackButtonClick()
	{
		// From buy or sell mode this only refreshes the balloons and does not end the loop.
		if (m_Mode == TOWN_SHOP_MODE.TOWN_SHOP_MODE_TOP)
		{
			m_coroutiner.Start(SelectEnd());
			m_is_shop_loop = false;
		}

		// UIを更新する
		var town3 = FindObjectOfType<Town3Script>();
		if(town3 != null)
		{
			town3.UpdateBaloonAll();
		}
	}

	private void Reset()
	{
		m_SelectPanel.alpha = 0.0f;

		m_is_shop_loop = true;
	}

	/// <summary>
	/// Enables only the bag and character menus and uses the cancel sprite for the back button.
	/// </summary>
	protected virtual void SetupMenuBag(MenuBug _bag)
	{
		_bag.EnableSetting = MenuBug.EnableMenu.Bag | MenuBug.EnableMenu.MyChara;

		// ×ボタン
		_bag.BackSpriteName = "cansel";
		_bag.BackSEId = MenuBug.SE_BACK_ID;

		_bag.FadeIn(0.3f, null);
	}

	protected virtual void OnBuildBegin()
	{

	}

	protected virtual bool IsBuildBusy()
	{
		return false;
	}

	protected virtual void OnBuildEnd()
	{

	}

	protected virtual void PushNoticeBaseText()
	{
		NoticeBanner.PushBaseText(NoticeBanner.MsgType.Town);
	}

	protected virtual void PopNoticeBaseText()
	{
		NoticeBanner.PopBaseText();
	}

	protected virtual void PushShopNoticeBaseText(uint _shop_number)
	{

	}

	protected virtual void PopShopNoticeBaseText()
	{

	}

	public IEnumerator Play(GDSTownConfig.Spot _spot)
	{
		// The earlier input state is saved so that the end of Play re-enables input only if it was
		// enabled before.
		bool is_prev_ctrl = GameManager.IsEnableUIControl();
		GameManager.DisableUIControl();

		// 通知バナーを変更
		PushNoticeBaseText();

		MenuBug bag = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if (bag)
		{
			bag.PushIconInfo();
			SetupMenuBag(bag);
		}

		OnBuildBegin();

		// With the base hooks, IsBuildBusy returns false, so this loop does not wait.
		while (IsBuildBusy() == true)
		{
			yield return null;
		}

		OnBuildEnd();

		if (m_Banner != null)
		{
			m_Banner.Show();
		}

		bool is_end = false;
		m_coroutiner.Start(SelectBegin(true, () => { is_end = true; }));
		while (!is_end)
		{
			yield return null;
		}

		GameManager.EnableUIControl();

		// Stays in this loop until OnBackButtonClick clears m_is_shop_loop from top mode.
		while (m_is_shop_loop == true)
		{
			yield return null;
		}

		GameManager.DisableUIControl();

		if (m_Banner != null)
		{
			m_Banner.Hide();
		}

		if (bag)
		{
			bag.FadeOut(0.3f, null);
		}

		if( m_Banner != null )
		{
            // The notice text is popped only after the banner has finished hiding.
            while( m_Banner.IsShow == true )
            {
				yield return null;
            }
		}

		// 通知バナー終わり
		PopNoticeBaseText();

		if (bag)
		{
			bag.PopIconInfo();
		}

		// The steps after this still run inside the current MoveNext call, before Update stops on
		// the inactive object.
		gameObject.SetActive(false);

		if (OnEndCallback != null)
		{
			OnEndCallback();
		}

		Reset();

		if (is_prev_ctrl)
		{
			GameManager.EnableUIControl();
		}

		// 前に戻った時の処理を呼ぶ
		OnAfterPrevCtrl();

		// この画面を抜ける直前のボタン音抑制
		// 次の画面のためにスパンをセット.
		if( MenuCommonButton.s_prevent_send_message_span_click < 0.11f ) {
			MenuCommonButton.s_prevent_send_message_span_click = 0.11f;
		}

		if (m_destroy_on_end)
		{
			GameObject.Destroy(gameObject);
		}
	}

	/// <summary>
	/// UI 操作可能に戻って最後にコールされる。
	/// </summary>
	protected virtual void OnAfterPrevCtrl()
	{
	}

	/// <summary>
	/// When _is_first is true, the panel slides from m_InOffset to zero while its alpha goes from 0
	/// to 1 over m_FadeTime. Both callers pass true.
	/// </summary>
	private IEnumerator SelectBegin(bool _is_first, System.Action _finish)
	{
		bool is_end = false;

		m_SELECT.SetActive(true);

		m_SelectPanel.alpha = 0.0f;

		if (_is_first == true)
		{
			m_SelectPanel.transform.localPosition = m_InOffset;
		}

		// Waits one frame after activation before starting the screen fade-in.
		yield return null;

		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);

		// メニュー周囲の装飾.
		SetButtonState();

		// 婆衛門のランダム描画の不具合防止.
		foreach( UIWidget widget in m_SelectPanel.GetComponentsInChildren<UIWidget>() ) {
			// Sets every child widget to full alpha so that only the panel alpha controls
			// visibility during the fade.
			widget.alpha = 1.0f;
		}

		m_coroutiner.Start(Common.Enumerator.TimeAnimation(
			(p, r) =>
			{
				// Mathf.Lerp clamps r, so the alpha stays between 0 and 1.
				float alpha = Mathf.Lerp(0.0f, 1.0f, r);
				m_SelectPanel.alpha = alpha;

				if (_is_first == true)
				{
					Vector3 pos = Common.Math.LerpDec(m_InOffset, Vector3.zero, r);
					m_SelectPanel.transform.localPosition = pos;
				}
			},
			null,
			m_FadeTime, 0.0f,
			(p) => { is_end = true; },
			null
		));

		while (!is_end)
		{
			yield return null;
		}

		if (_finish != null)
		{
			_finish();
		}
	}

	protected virtual void OnSelectEndBegin ()
	{
		
	}

	/// <summary>
	/// Fades only the panel; PlayShop starts the screen fade-out itself. m_SELECT is deactivated
	/// after the fade, before the OnSelectEnd hook and the callback.
	/// </summary>
	private IEnumerator SelectEnd( System.Action _finish = null )
	{
		bool is_end = false;

		OnSelectEndBegin();
		m_coroutiner.Start(Common.Enumerator.TimeAnimation(
			(p, r) =>
			{
				float alpha = Mathf.Lerp(1.0f, 0.0f, r);
				m_SelectPanel.alpha = alpha;
			},
			null,
			m_FadeTime, 0.0f,
			(p) => { is_end = true; },
			null
		));

		while (!is_end)
		{
			yield return null;
		}

		m_SELECT.SetActive(false);

		OnSelectEnd();

		if (_finish != null)
		{
			_finish();
		}
	}

	/// <summary>
	/// セレクトボタンの状態を設定.
	/// </summary>
	protected virtual void SetButtonState()
	{
		// Disables the third select button, so m_SelectButtons needs at least three entries.
		MenuUtil.ButtonAction(m_SelectButtons[2], false);
	}

	protected virtual void OnSelectEnd()
	{

	}
}
