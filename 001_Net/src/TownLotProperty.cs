/*
 * Inspector-filled references for the town lottery screen. They cover parts, atlases, a font, a
 * panel and an event banner, the back and front cameras with an anchor, the lotting prefab, and
 * fade settings. Every field is public and serialized, so the scene setup supplies the values.
 * LotObjects groups the town menu and banner references.
 */
using UnityEngine;

/// <summary>
/// タウンメニュー画面に用意された、抽選画面のプロパティ
/// </summary>
public class TownLotProperty : ComponentProperty
{
	#region Inspector
	[SerializeField] public GameObject[]		PartsArray;
	[SerializeField] public LotObjects			Objects;
	[SerializeField] public UIAtlas				AtlasItemStatus;
	[SerializeField] public UIAtlas				AtlasItemWin;

	[SerializeField] public UIFont				FontRodin;
	[SerializeField] public GameObject			SeparatorTemplate;

	[SerializeField] public UIPanel				PartsPanel;
	[SerializeField] public UITexture			EventBanner;
	#endregion

	#region カメラ挙動参照
	[SerializeField] public Camera CameraBack;
	[SerializeField] public Camera CameraFront;
	[SerializeField] public UIAnchor FrontAnchor;
	#endregion

	#region Lotting（抽選）参照
	[SerializeField] public GameObject LottingPrefab;
	#endregion

	/// <summary>
	/// These defaults apply unless the Inspector overrides them: a 0.25 s fade and a zero offset.
	/// </summary>
	[SerializeField] public float				FadeTime = 0.25f;
	[SerializeField] public Vector3				InOffset = Vector3.zero;

	#region インスペクタ用クラス群
	[System.Serializable]
	public class LotObjects
	{
		public GameObject			m_MenuTown;
		public Component			m_TownBanner;
	}
	#endregion
}
