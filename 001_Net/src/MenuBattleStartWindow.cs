/*
 * Builds a window that lists enemy names. It clones a name template for each non-null entry, uses
 * a separate template for a grand boss, and stacks the clones upward under this object. ViewWindow
 * fades the window in, and HideWindow fades it out and deactivates it once the fade-out tween
 * reports completion.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuBattleStartWindow : MonoBehaviour
{
	[SerializeField] UILabel m_Footer = null;
	[SerializeField] GameObject m_ObjEnemyName = null;
	[SerializeField] GameObject m_ObjEnemyNameGrandBoss = null;

	[SerializeField] Color m_EnemyNameColor = Color.green;

	[SerializeField] float m_FadeinSec = 0.1f;
	[SerializeField] float m_FadeoutSec = 0.3f;

	// 待機名前表示枠をセットアップ
	public void SetupMessage(string[] _enm_names, bool _is_grand_boss = false)
	{
		// Comparing the footer with false is Unity's object-to-bool test, so a missing footer also
		// stops setup.
		if (_enm_names == null || m_Footer == false) {
			return;
		}

		string[] names = new string[_enm_names.Length];	// 最大数は元の文字数の長さを確保しておく
		System.Array.Copy(_enm_names, names, _enm_names.Length);

		var activeCount = 0;
		var maxCount = names.Length;
		var viewLabels = new System.Collections.Generic.List<UILabel>();

		for (int i = 0; i < maxCount; ++i) {
			var name = names[i];
			// A null name is skipped but keeps its index, so a gap remains in the stack where it
			// would have gone.
			if (name == null) {
				continue;
			}

			++activeCount;

			var objSource = _is_grand_boss ? m_ObjEnemyNameGrandBoss : m_ObjEnemyName;	// 読み込む名前テンプレート

			// 通常テーブル
			var obj = Instantiate(objSource) as GameObject;
			if (obj) {
				// その他共通設定
				obj.SetActive(true);
				obj.transform.parent = transform;
				// Local position, scale and rotation are copied from the template after
				// reparenting, so the clone sits where the template was authored within this
				// object.
				obj.transform.localPosition = objSource.transform.localPosition;
				obj.transform.localScale = objSource.transform.localScale;
				obj.transform.localRotation = objSource.transform.localRotation;

				// 名前
				var label = obj.GetComponentInChildren<UILabel>();
				if (label) {
					label.text = name;
				}
				// ラベルの左にある左向き三角
				var triangle = obj.GetComponentInChildren<UISprite>();
				if (triangle && label) {
					var scale = label.transform.localScale;
					// The triangle's x scale becomes the label's x scale times its relative width,
					// stretching it across the rendered text.
					scale.x = scale.x * label.relativeSize.x;
					triangle.transform.localScale = scale;
				}

				// ずらすように配置
				obj.transform.localPosition += Vector3.up * (label.transform.localScale.y + 15) * i;

				var panel = obj.GetComponent<UIPanel>();
				if (panel) {
					// The clone's own panel component is removed, so the clone does not keep a
					// separate panel.
					Destroy(panel);
				}
			}
		}

		if (_is_grand_boss) {
			m_Footer.gameObject.SetActive(false);
		}
	}

	// ウィンドウの表示
	public void ViewWindow()
	{
		print("view window");
		gameObject.SetActive(true);

		var ta = TweenAlpha.Begin(gameObject, m_FadeinSec, 1.0f);
		if (ta) {
			ta.from = 0.0f;
		}
	}

	// ウィンドウの非表示
	public void HideWindow()
	{
		var ta = TweenAlpha.Begin(gameObject, m_FadeoutSec, 0.0f);
		if (ta) {
			ta.eventReceiver = gameObject;
			// When the tween finishes, it calls OnFinishedFadeout on this object by name.
			ta.callWhenFinished = "OnFinishedFadeout";
		}
	}

	void OnFinishedFadeout()
	{
		gameObject.SetActive(false);
	}
}
