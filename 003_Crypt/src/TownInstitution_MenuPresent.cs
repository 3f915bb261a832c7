/*
 * Present shop menu, loaded by TownInstitution and driven through the TownInstitution_MenuBase
 * virtuals. RunPurchase shows offer and cancel buttons, then waits in the base loop until m_is_end
 * is set; cancel sets it through CancelPurchase, and the offer button runs RunDecidePurchase on
 * the same coroutiner, which waits for a touch, records the purchase and then releases the wait.
 * RunResult waits for a touch and clears the flag, and RunChange swaps the waiting window for the
 * finished one.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;


/**
 * @ingroup Town
 * @class おみくじ屋メニュークラス
 */
public class TownInstitution_MenuPresent : TownInstitution_MenuBase {
	// 定数
	private readonly GDSTownConfig.SPOT_TYPE SPOT_TYPE = GDSTownConfig.SPOT_TYPE.PRESENT;

	// 参照
	[SerializeField]
	private UnityEngine.GameObject m_BtnPurchase;		//!< 作成ボタン
	[SerializeField]
	private UnityEngine.GameObject m_BtnCancel;			//!< 作成キャンセルボタン
	[SerializeField]
	private UnityEngine.GameObject m_Window;			//!< メッセージウインドウ
	[SerializeField]
	private UILabelGradation m_WindowMsg;				//!< メッセージウインドウ内のメッセージ
	[SerializeField]
	private UIFont m_Font;								//!< フォント群

	// 関数
	/**
	 * @brief 初期化処理.
	 */
	public override void Initialize() {
		// If m_Font is set and an object named SkipStdFont with a UIFont exists, that font becomes
		// m_Font's replacement; otherwise nothing changes.
		base.Initialize();

		// フォント設定
		if (m_Font) {
			GameObject font_obj = GameObject.Find("SkipStdFont");
			if (font_obj) {
				UIFont font = font_obj.GetComponent<UIFont>();
				if (font) {
					m_Font.replacement = font;
				}
			}
		}
	}

	// コールバック関数
	// 当たり判定設定
	public void OnButtonClick(GameObject _obj) {
		switch(_obj.name){
		case "btn_cancel":	// 作成キャンセルボタン
			CancelPurchase();
			break;
		case "btn_purchase":	// 作成ボタン
			DecidePurchase();
			break;
		}
	}


	/**
	 * @brief 待機中のUI状態.
	 * @param[in] _enable 有効にするかどうか
	 */
	public override void ViewWaiting(bool _enable) {
		// Waiting and finished views share one window, so the message is set whatever _enable is;
		// the last call decides what shows.
		if(m_Window){
			m_Window.SetActive(_enable);
		}
		if(m_WindowMsg){
			m_WindowMsg.text = "お返し準備中です。。。";
		}
	}

	/**
	 * @brief 終了時のUI状態.
	 * @param[in] _enable 有効にするかどうか
	 */
	public override void ViewFinish(bool _enable) {
		if(m_Window){
			m_Window.SetActive(_enable);
		}
		if(m_WindowMsg){
			m_WindowMsg.text = "お返し準備完了しています！";
		}
	}

	/**
	 * @brief 準備中のコルーチン.
	 * @return コルーチン
	 */
	public override IEnumerator RunPurchase() {
		if(m_BtnPurchase){
			m_BtnPurchase.SetActive(true);
		}
		if(m_BtnCancel){
			m_BtnCancel.SetActive(true);
		}
		if(m_Window){
			m_Window.SetActive(true);
		}
		if(m_WindowMsg){
			m_WindowMsg.text = "何か貢物を渡します。";
		}

		// Returns when m_is_end is set by either cancel or decide; the offer controls close in
		// both cases.
		yield return m_coroutiner.StartChild(base.RunPurchase());
		if(m_BtnPurchase){
			m_BtnPurchase.SetActive(false);
		}
		if(m_BtnCancel){
			m_BtnCancel.SetActive(false);
		}
		if(m_Window){
			m_Window.SetActive(false);
		}
	}

	/**
	 * @brief 作成開始するか決める
	 */
	public void DecidePurchase() {
		m_coroutiner.Start(RunDecidePurchase());
	}

	private IEnumerator RunDecidePurchase() {
		if(m_BtnPurchase){
			m_BtnPurchase.SetActive(false);
		}
		if(m_BtnCancel){
			m_BtnCancel.SetActive(false);
		}
		if(m_Window){
			m_Window.SetActive(true);
		}
		if(m_WindowMsg){
			m_WindowMsg.text = "100Pに到達しました。\nタッチで広場に戻ります。";
		}

		// 広場に戻るを誘導
		MenuBug menu_bag = UnityEngine.Object.FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if(menu_bag){
			// Pushes icon state and hides the top menu until the touch, so back cannot cancel at
			// this point.
			menu_bag.PushIconInfo();
			menu_bag.TopSetting = MenuBug.EnableMenu.None;
		}
		// Checked once per frame; any touch continues.
		while(InputTouch.GetTouchCount() == 0){	// タッチ待ち
			yield return null;
		}

		if(menu_bag){
			menu_bag.PopIconInfo();
		}
		if(m_Window){
			m_Window.SetActive(false);
		}
		// The flag is recorded before the wait is released, so TownInstitution.RunPurchase sees
		// the purchase and leaves the shop instead of restoring its buttons.
		TownInstitution.SetPurchase(SPOT_TYPE, true);
		m_is_end = true;
	}

	/**
	 * @brief 結果報酬時のコルーチン.
	 * @return コルーチン
	 */
	public override IEnumerator RunResult() {
		if(m_Window){
			m_Window.SetActive(true);
		}
		if(m_WindowMsg){
			m_WindowMsg.text = "お返しを入手しました。\n\nタッチで広場に戻ります。";
		}
		
		// 広場に戻るを誘導
		while(InputTouch.GetTouchCount() == 0){	// タッチ待ち
			yield return null;
		}

		if(m_Window){
			m_Window.SetActive(false);
		}
		// Clearing the flag after the touch returns the shop to its not-purchased layout on the
		// next visit.
		TownInstitution.SetPurchase(SPOT_TYPE, false);
	}

	/**
	 * @brief 完成する少し前.
	 * @return コルーチン
	 */
	public override IEnumerator RunChange() {
		// Waiting goes off before finished goes on, leaving the shared window active with the
		// finished message.
		ViewWaiting(false);
		ViewFinish(true);
		yield return null;
	}
}
