/*
 * Creates a TownLot from the "TownLot" menu resource as a child of this object, and later a
 * lotting scene from the lot's LottingPrefab, then watches both every frame. The lot's item
 * results are copied into the TownLotting component. When that component reports IsLottingEnd, the
 * lot gets the same flag. Once the lot stops running, OnLotEnd fires, the lot and any lotting
 * object are destroyed, UI control comes back and this object deactivates itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;


public class TownLotLoader : MonoBehaviour
{
    [SerializeField]
    private GameObject		m_MenuTown		= null;
    [SerializeField]
    private TownBanner		m_TownBanner	= null;

    private TownLot			m_Lot			= null;

	private GameObject		m_LottingGO		= null;

    public GameObject LottingGO
	{
		get { return m_LottingGO; }
	}

	
	public System.Action OnLotEnd { get; set; }

    private void Awake()
    {
        // Cleared on wake so a handler only counts if it is assigned after this object is awake.
        OnLotEnd = null;
    }

    public void Build(GDSTownConfig.Spot _spot)
    {
		StartCoroutine( _Build(_spot) );
    }

	public void BuildLotting()
	{
		StartCoroutine( _BuildLotting() );
	}

    private IEnumerator _Build(GDSTownConfig.Spot _spot)
    {
        // Polls once per frame until the menu resource manager reports the prefab loaded, and only
        // then creates the instance.
        MenuResourceManager.LoadResource("TownLot");
        while (!MenuResourceManager.IsLoadedResource("TownLot"))
        {
            yield return null;
        }

        m_Lot = MenuResourceManager.CreateGameObject<TownLot>("TownLot");
        MenuResourceManager.RemoveResource("TownLot");

        // Parenting and resetting the local transform puts the lot on this loader's origin with
        // unit scale and no rotation.
        m_Lot.transform.parent = transform;
        m_Lot.transform.localPosition = Vector3.zero;
        m_Lot.transform.localScale = Vector3.one;
        m_Lot.transform.localRotation = Quaternion.identity;

        TownLot.SetupParam param = new TownLot.SetupParam();
        param.spot = _spot;
        param.menuTown = m_MenuTown;
        param.banner = m_TownBanner;
        param.mode = TownLot.RunMode.Town;

        m_Lot.gameObject.SetActive(true);
        m_Lot.Build(param);
    }

	private IEnumerator _BuildLotting()
	{
		// m_Lot must already exist here, so BuildLotting is meant to run only after Build's
		// coroutine has created the lot.
		m_LottingGO = Instantiate(m_Lot.LottingPrefab) as GameObject;

		m_LottingGO.transform.parent = transform;
		m_LottingGO.transform.localPosition = Vector3.zero;
		m_LottingGO.transform.localScale = Vector3.one;
		m_LottingGO.transform.localRotation = Quaternion.identity;

		TownLotting l = m_LottingGO.GetComponentInChildren<TownLotting>();

		if( null != l && null != m_Lot )
		{
			l.ItemId			= m_Lot.LotItemId;
			l.ItemNum			= m_Lot.LotItemNum;
			l.TBoxType			= m_Lot.LotTBoxType;
			l.ItemIdArray		= m_Lot.LotItemIdArray;
			l.ItemNumArray		= m_Lot.LotItemNumArray;
		}

		yield break;
	}

    private void Update()
    {
        // IsRunning going false ends the whole sequence, and clearing m_Lot keeps this block from
        // running again.
        if (m_Lot != null && !m_Lot.IsRunning)
        {
            // 抽選終了
            if (OnLotEnd != null)
            {
                OnLotEnd();
            }
            GameObject.Destroy(m_Lot.gameObject);
            m_Lot = null;

			if( null != m_LottingGO )
			{
				GameObject.Destroy(m_LottingGO.gameObject);
				m_LottingGO = null;
			}

            GameManager.EnableUIControl();
            gameObject.SetActive(false);
        }
		
		// The lotting object is polled separately. Once its TownLotting reports the end, the flag
		// is passed to the lot and the lotting object is dropped, leaving the lot to finish on its
		// own.
		if( null != m_LottingGO )
		{
			if( m_LottingGO.GetComponentInChildren<TownLotting>().IsLottingEnd )
			{
				m_Lot.IsLottingEnd	= true;
				GameObject.Destroy(m_LottingGO);
				m_LottingGO = null;
			}
		}
    }
}
