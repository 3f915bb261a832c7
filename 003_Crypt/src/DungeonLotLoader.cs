/*
 * Loads the shared "TownLot" resource, places an instance under this object in dungeon mode, and
 * later spawns that instance's lotting prefab, copying the drawn item data into it. Build must
 * finish before BuildLotting is called, because _BuildLotting reads m_Lot.LottingPrefab. Update
 * checks both objects every frame. When the lotting child reports its end, the lot is flagged and
 * the child is destroyed. When the lot stops running, OnLotEnd fires, everything is destroyed, UI
 * control is re-enabled and this object deactivates itself.
 */
using UnityEngine;
using System.Collections;
using System;


/// <summary>
/// 宝箱拾得ローダー.
/// </summary>
public class DungeonLotLoader : MonoBehaviour
{
	[SerializeField]
	GameObject m_MenuDungeon;					//!< ダンジョン用宝箱親.

	private TownLot m_Lot = null;				//!< 表示宝箱.

	private GameObject m_LottingGO = null;		//!< 抽選演出用.

	private GameObject m_LottingHideRoot = null;	//!< 抽選演出用の非表示ルート.

	//-----------------------------------------------------------

	/// <summary>
	/// 抽選演出エフェクト.
	/// </summary>
	public GameObject LottingGO { get { return m_LottingGO; } }

	/// <summary>
	/// 抽選演出用の非表示ルート.
	/// </summary>
	public GameObject LottingHideRoot { get { return m_LottingHideRoot; } set { m_LottingHideRoot = value; } } 


	/// <summary>
	/// 抽選演出終了イベント.
	/// </summary>
	public Action			OnLotEnd { get; set; }
		



	//-----------------------------------------------------------

	void Awake()
	{
		OnLotEnd = null;
	}

	/// <summary>
	/// ビルド開始.
	/// </summary>
	public void Build()
	{
		StartCoroutine(_Build());
	}

	/// <summary>
	/// 抽選演出オブジェクトビルドローダ.
	/// </summary>
	public void BuildLotting()
	{
		StartCoroutine(_BuildLotting());
	}

	private IEnumerator _Build()
	{
		//メニューシーンのローダーを使いまわす.
		MenuResourceManager.LoadResource("TownLot");
		// Polls once per frame with no timeout, so a resource that never loads keeps this
		// coroutine alive.
		while (!MenuResourceManager.IsLoadedResource("TownLot"))
		{
			yield return null;
		}

		m_Lot = MenuResourceManager.CreateGameObject<TownLot>("TownLot");
		// The resource entry is released right after instantiation, and only the created object is
		// kept.
		MenuResourceManager.RemoveResource("TownLot");

		// The transform is reparented first and then its local values are reset, so the lot sits
		// exactly at this loader's origin.
		m_Lot.transform.parent = this.transform;
		m_Lot.transform.localPosition = Vector3.zero;
		m_Lot.transform.localScale = Vector3.one;
		m_Lot.transform.localRotation = Quaternion.identity;

		TownLot.SetupParam param = new TownLot.SetupParam();

		param.spot = null;
		param.menuTown = m_MenuDungeon;
		param.banner = null;
		param.mode = TownLot.RunMode.Dungeon;
		param.currency_item_id = GameDataManager.DungeonConfig.CurrencyItemId;
		param.dungeon_id = PlayDataManager.PlayerData.CurMapID;
		param.lotting_hide_root = this.m_LottingHideRoot;

		Common.Utility.SetActive(m_Lot, true);
		m_Lot.Build(param);
	}

	/// <summary>
	/// 抽選演出オブジェクトビルド.
	/// </summary>
	private IEnumerator _BuildLotting()
	{
		// Needs m_Lot to be set, which means Build's coroutine must already have finished.
		m_LottingGO   = Instantiate(m_Lot.LottingPrefab) as GameObject;
		m_LottingGO.transform.parent        = transform;
		m_LottingGO.transform.localPosition = Vector3.zero;
		m_LottingGO.transform.localScale    = Vector3.one;
		m_LottingGO.transform.localRotation = Quaternion.identity;

		TownLotting lotting = m_LottingGO.GetComponentInChildren<TownLotting>();
		if(lotting != null && m_Lot != null)
		{
			lotting.ItemId = m_Lot.LotItemId;
			lotting.ItemNum = m_Lot.LotItemNum;
			lotting.TBoxType = m_Lot.LotTBoxType;
			lotting.ItemIdArray = m_Lot.LotItemIdArray;
			lotting.ItemNumArray = m_Lot.LotItemNumArray;
			lotting.DungeonId = PlayDataManager.PlayerData.CurMapID;
		}

		// All work happens synchronously on the coroutine's first step.
		yield break;
	}


	private void Update()
	{
		// m_Lot stays null until _Build has loaded it, so this block cannot fire before the lot
		// exists. The callback runs before anything is destroyed.
		if(m_Lot != null && !m_Lot.IsRunning)
		{
			if (OnLotEnd != null)
			{
				OnLotEnd();
			}

			UnityEngine.Object.Destroy(m_Lot.gameObject);
			m_Lot = null;
		
			if(m_LottingGO != null)
			{
				UnityEngine.Object.Destroy(m_LottingGO.gameObject);
				m_LottingGO = null;
			}

			GameManager.EnableUIControl();
			// Deactivating the object stops Update, so the teardown runs only once per build.
			gameObject.SetActive(false);
		}

		if(m_LottingGO != null)
		{
			TownLotting lotting = m_LottingGO.GetComponentInChildren<TownLotting>();

			// The lot only learns that lotting has ended through this flag. If the block above
			// already cleared m_LottingGO, this check is skipped.
			if(lotting.IsLottingEnd == true)
			{
				m_Lot.IsLottingEnd = true;
				UnityEngine.Object.Destroy(m_LottingGO);
				m_LottingGO = null;
			}
		}
	}
}

/* EOF */
