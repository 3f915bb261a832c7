using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;


/**
 * @ingroup Town
 * @class 広場内のお店メニュー基底
 */
public class TownInstitution_MenuBase : MonoBehaviour {
	[System.SerializableAttribute]
	public class Objects {
	}
	[System.SerializableAttribute]
	public class Params {
	}
	[SerializeField]
	protected Objects m_Objects = null;
	[SerializeField]
	protected Params m_Params = null;

	// 内部変数
	protected bool m_is_end = false;
	protected Coroutiner m_coroutiner = new Coroutiner();

	/**
	 * @brief MonoBehaviour.Awake().
	 */
	private void Awake () {
	}

	/**
	 * @brief MonoBehaviour.Start().
	 */
	private void Start () {
	}

	/**
	 * @brief 初期化関数.
	 */
	public virtual void Initialize() {
	}

	/**
	 *@brief MonoBehaviour.Update().
	 */
	private void Update () {
		// Child coroutines of this menu advance only while this component updates.
		m_coroutiner.MoveNext();
	}

	/**
	 * @brief UI状態設定のベース.
	 * @param[in] _enable 有効にするかどうか
	 */
	public virtual void ViewState(bool _enable) {
	}

	/**
	 * @brief 待機中のUI状態.
	 * @param[in] _enable 有効にするかどうか
	 */
	public virtual void ViewWaiting(bool _enable) {
	}

	/**
	 * @brief 終了時のUI状態.
	 * @param[in] _enable 有効にするかどうか
	 */
	public virtual void ViewFinish(bool _enable) {
	}

	/**
	 * @brief 準備のベース.
	 */
	public virtual IEnumerator RunPurchase() {
		// The flag is reset at start, so an earlier cancel cannot end a new purchase at once.
		m_is_end = false;
		while (!m_is_end) {
			yield return null;
		}
	}

	/**
	 * @brief キャンセル時の制御.
	 */
	public void CancelPurchase() {
		// Ends RunPurchase on its next tick without recording a purchase.
		m_is_end = true;
	}

	/**
	 * @brief 結果報酬時のコルーチン.
	 * @return コルーチン
	 */
	public virtual IEnumerator RunResult() {
		yield return null;
	}

	/**
	 * @brief 完成する少し前.
	 * @return コルーチン
	 */
	public virtual IEnumerator RunChange() {
		yield return null;
	}
}
