/*
 * Inspector settings for the scroll banner. Awake attaches a MenuScrollBanner to the same object,
 * hands it this component, triggers its OnAwake through SendMessage and then disables itself. The
 * banner goes on reading these fields every frame.
 */
using UnityEngine;

// ホームのScrollBannerの制御。
// 左右スライドで、4つのバナーを切り替える
// プロパティ設定
public class MenuScrollBannerProperty : MonoBehaviour
{
	[SerializeField]
	public MenuScrollBanner.Node[] NodeList;         // バナーリストポインタ一覧
	[SerializeField]
	public GameObject PageParent;                    // ページアイコン親
	[SerializeField]
	public MenuScrollBanner.PageIcon IconTemplate;   // ページアイコンプレハブ

	[SerializeField]
	public float NodeWidth = 272f;    // バナー幅ノードの距離

	[SerializeField]
	public float DragScale = 1f;      // ドラッグスケール

	[SerializeField]
	public float AmountCoef = 0.2f;   // 移動量の減衰率

	[SerializeField]
	public float StopLerpCoef = 0.2f; // 停止時の補間係数

	[SerializeField]
	public float AutoScrollSpanTime = 5f;   // ドラッグしてない時に自動でスクロールする時間

	[SerializeField]
	public float AutoScrollDeltaScale = 0.2f;   // 自動スクロール時、即時にスクロールする割合

	[SerializeField]
	public float AutoScrollAmountScale = 1f;    // 自動スクロール時、滑らかにスクロールする割合
	
	[SerializeField]
	public UIDrawCall.Clipping Clipping = UIDrawCall.Clipping.SoftClip; // クリッピングモード

	[SerializeField]
	public Vector2 ClipSize = new Vector2(368, 96);   // クリッププレーンのサイズ（片側）
	[SerializeField]
	public Vector2 Softness = new Vector2(14, 1);     // クリップ時の端のスムーズ表現の範囲


	[SerializeField]
	public bool IsEnableAutoScroll = true;		 // 自動でスクロールするようにするか？

	/// <summary>
	/// Compared with the accumulated drag distance in NGUI units: with the default, a press that
	/// drags 12 or more is not treated as a click.
	/// </summary>
	[SerializeField]
	public float ClickAmount = 12;				// バナーを横ドラッグした時クリックアウトしないようなクリック判定

	private void Awake()
	{
		MenuScrollBanner menu = gameObject.AddComponent<MenuScrollBanner>();
		menu.Property = this;
		menu.SendMessage("OnAwake", SendMessageOptions.DontRequireReceiver);

		enabled = false;
	}
}
