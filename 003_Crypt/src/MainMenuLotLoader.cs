using UnityEngine;
using System.Collections;


/// <summary>
/// メインメニューから開く宝くじのローダー.
/// MenuBug builds it as the Lot menu and calls Build with the lottery spot; the lot runs in
/// main-menu mode under this object, asks for its presentation scene through BuildLotting, and
/// when it stops running the menu closes back to the previous one.
/// </summary>
public class MainMenuLotLoader : MainMenuBase
{
	[SerializeField]
	private GameObject m_MenuTown = null;		//!< 宝くじ画面の親.

	private TownLot m_Lot = null;				//!< 表示宝くじ.

	private GameObject m_LottingGO = null;		//!< 抽選演出用.

	/// <summary>
	/// ビルド開始.
	/// </summary>
	public void Build(GDSTownConfig.Spot _spot)
	{
		StartCoroutine(_Build(_spot));
	}

	/// <summary>
	/// 抽選演出オブジェクトビルド.
	/// </summary>
	public void BuildLotting()
	{
		m_LottingGO = Instantiate(m_Lot.LottingPrefab) as GameObject;
		m_LottingGO.transform.parent = transform;
		m_LottingGO.transform.localPosition = Vector3.zero;
		m_LottingGO.transform.localScale = Vector3.one;
		m_LottingGO.transform.localRotation = Quaternion.identity;

		TownLotting lotting = m_LottingGO.GetComponentInChildren<TownLotting>();
		if (lotting != null)
		{
			lotting.ItemId = m_Lot.LotItemId;
			lotting.ItemNum = m_Lot.LotItemNum;
			lotting.TBoxType = m_Lot.LotTBoxType;
			lotting.ItemIdArray = m_Lot.LotItemIdArray;
			lotting.ItemNumArray = m_Lot.LotItemNumArray;
		}
	}

	private IEnumerator _Build(GDSTownConfig.Spot _spot)
	{
		MenuResourceManager.LoadResource("TownLot");
		while (!MenuResourceManager.IsLoadedResource("TownLot"))
		{
			yield return null;
		}

		m_Lot = MenuResourceManager.CreateGameObject<TownLot>("TownLot");
		MenuResourceManager.RemoveResource("TownLot");

		m_Lot.transform.parent = transform;
		m_Lot.transform.localPosition = Vector3.zero;
		m_Lot.transform.localScale = Vector3.one;
		m_Lot.transform.localRotation = Quaternion.identity;

		TownLot.SetupParam param = new TownLot.SetupParam();
		param.spot = _spot;
		param.menuTown = m_MenuTown;
		param.banner = null;
		param.mode = TownLot.RunMode.MainMenu;

		m_Lot.gameObject.SetActive(true);
		m_Lot.Build(param);
	}

	public override void Update()
	{
		// 抽選演出が終わったら宝くじに伝えて演出を破棄.
		if (m_LottingGO != null && m_LottingGO.GetComponentInChildren<TownLotting>().IsLottingEnd)
		{
			m_Lot.IsLottingEnd = true;
			Destroy(m_LottingGO);
			m_LottingGO = null;
		}

		// 宝くじが終わったらメニューを閉じる.
		if (m_Lot != null && !m_Lot.IsRunning)
		{
			Destroy(m_Lot.gameObject);
			m_Lot = null;
			GameManager.EnableUIControl();
			EndSubMenu(false, MenuFade.FadeDepth.Bottom);
		}
	}
}
