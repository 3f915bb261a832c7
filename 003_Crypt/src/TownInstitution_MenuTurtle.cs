/*
 * Window for the TURTLE town spot, driven by TownInstitution_MenuBase through its overrides.
 * RunPurchase shows the buttons and window, runs the base purchase flow as a child coroutine on
 * m_coroutiner, and hides them once it returns. Pressing the purchase button starts
 * RunDecidePurchase: it shows a confirmation, disables the MenuBug top menu until a touch, then
 * records the purchase via TownInstitution.SetPurchase and sets m_is_end. RunResult shows the
 * reward, waits for a touch and clears that flag. Each serialized reference is null-checked, so
 * unset ones are skipped.
 */
using UnityEngine;
using System.Collections;

//! カメレースウィンドウ
public class TownInstitution_MenuTurtle : TownInstitution_MenuBase
{
	/// <summary>
	/// Key used with TownInstitution.SetPurchase for this window's purchase state.
	/// </summary>
	private readonly GDSTownConfig.SPOT_TYPE SPOT_TYPE = GDSTownConfig.SPOT_TYPE.TURTLE;
	[SerializeField]
	private GameObject m_BtnPurchase = null;
	[SerializeField]
	private GameObject m_BtnCancel = null;
	[SerializeField]
	private GameObject m_Window = null;
	[SerializeField]
	private UILabelGradation m_WindowMsg = null;
	[SerializeField]
	private UIFont m_Font;
	public override void Initialize ()
	{
		base.Initialize ();
		// Looks up "SkipStdFont" only if a font is assigned; a missing object or UIFont leaves the
		// font untouched.
		if (m_Font) {
			// 置き換えフォントがあれば置き換え
			GameObject font_replacement = GameObject.Find ("SkipStdFont");
			if (font_replacement) {
				var font = font_replacement.GetComponent<UIFont> ();
				if (font) {
					m_Font.replacement = font;
				}
			}
		}
	}
	
	//! ボタンが押された
	public void OnButtonClick (GameObject _obj)
	{
		// Only "btn_cancel" and "btn_purchase" are handled; other names do nothing.
		switch (_obj.name) {
		case "btn_cancel":
			CancelPurchase ();
			break;
		case "btn_purchase":
			DecidePurchase ();
			break;
		}
	}
	
	//! 別メニュー表示中
	public override void ViewWaiting (bool _enable)
	{
		if (m_Window) {
			m_Window.SetActive (_enable);
		}
		if (m_WindowMsg) {
			m_WindowMsg.text = "レース中です。。。";
		}
	}
	
	//! 別メニュー表示の完了報せ
	public override void ViewFinish (bool _enable)
	{
		if (m_Window) {
			m_Window.SetActive (_enable);
		}
		if (m_WindowMsg) {
			m_WindowMsg.text = "レース終了しています！";
		}
	}
	
	// 受付開始したか
	public override IEnumerator RunPurchase ()
	{
		if (m_BtnPurchase) {
			m_BtnPurchase.SetActive (true);
		}
		if (m_BtnCancel) {
			m_BtnCancel.SetActive (true);
		}
		if (m_Window) {
			m_Window.SetActive (true);
		}
		if (m_WindowMsg) {
			m_WindowMsg.text = "カメレース予想。\n実際はかけ金を設定できます。";	
		}
		yield return m_coroutiner.StartChild (base.RunPurchase ());

		if (m_BtnPurchase) {
			m_BtnPurchase.SetActive (false);
		}
		if (m_BtnCancel) {
			m_BtnCancel.SetActive (false);
		}
		if (m_Window) {
			m_Window.SetActive (false);
		}
	}

	//! 受付完了
	public void DecidePurchase ()
	{
		m_coroutiner.Start (RunDecidePurchase ());
	}

	private IEnumerator RunDecidePurchase ()
	{
		if (m_BtnPurchase) {
			m_BtnPurchase.SetActive (false);
		}
		if (m_BtnCancel) {
			m_BtnCancel.SetActive (false);
		}
		if (m_Window) {
			m_Window.SetActive (true);
		}
		if (m_WindowMsg) {
			m_WindowMsg.text = "受付を完了しました。\nタッチで広場に戻ります。";
		}
		
		// PushIconInfo saves the icon state before the top menu is disabled; PopIconInfo after the
		// touch restores it.
		MenuBug menu_bag = FindObjectOfType (typeof(MenuBug)) as MenuBug;
		if (menu_bag) {
			menu_bag.PushIconInfo ();
			menu_bag.TopSetting = MenuBug.EnableMenu.None;
		}
		// Waits frame by frame until at least one touch is reported.
		while (InputTouch.GetTouchCount () == 0) {
			yield return null;
		}
		if (menu_bag) {
			menu_bag.PopIconInfo ();
		}
		if (m_Window) {
			m_Window.SetActive (false);
		}
		// Purchase flag is set before m_is_end finishes the menu; RunResult resets it to false.
		TownInstitution.SetPurchase (SPOT_TYPE, true);
		m_is_end = true; // 終了
	}

	//! 変化時の初回演出
	public override IEnumerator RunResult ()
	{
		if (m_Window) {
			m_Window.SetActive (true);
		}
		if (m_WindowMsg) {
			m_WindowMsg.text = "報酬を入手しました。\n\nタッチで広場に戻ります。";
		}
		while (InputTouch.GetTouchCount () == 0) {
			yield return null;
		}
		if (m_Window) {
			m_Window.SetActive (false);
		}
		TownInstitution.SetPurchase (SPOT_TYPE, false);
	}

	//! 変化時の初回演出
	public override IEnumerator RunChange ()
	{
		// ViewFinish runs last, so the window is left active with the finished message.
		ViewWaiting (false);
		ViewFinish (true);
		yield return null;
	}
}
