/*
 * Loads the "TownBar" menu resource and creates a TownBar under this object. It then passes the
 * spot, menu, banner and this loader to the bar through its SetupParam. Update watches the bar
 * and, once it stops running, destroys it and deactivates this loader.
 */
using UnityEngine;
using System.Collections;

public class TownBarLoader : MonoBehaviour {
	[SerializeField]	private GameObject	m_MenuTown = null;

	[SerializeField] private TownBanner m_TownBanner = null;

	private TownBar	m_Bar = null;
	TownBar.NetReceiveData m_NetReceiveData;
	public TownBar.NetReceiveData receiveData { get { return this.m_NetReceiveData; } set { this.m_NetReceiveData = value; } }

	public void Build(GDSTownConfig.Spot _spot)
	{
		StartCoroutine(_Build(_spot));
	}

	private IEnumerator _Build(GDSTownConfig.Spot _spot)
	{
		MenuResourceManager.LoadResource("TownBar", 0);

		// Polls once per frame until the resource manager reports the resource as loaded.
		while(!MenuResourceManager.IsLoadedResource("TownBar"))	{	yield return null;	}

		// The resource is removed right after the instance is created.
		m_Bar = MenuResourceManager.CreateGameObject<TownBar>("TownBar");		MenuResourceManager.RemoveResource("TownBar");

		m_Bar.transform.parent		= this.transform;
		m_Bar.transform.localPosition	= Vector3.zero;
		m_Bar.transform.localScale	= Vector3.one;
		m_Bar.transform.localRotation	= Quaternion.identity;

		TownBar.SetupParam prm = new TownBar.SetupParam();
		prm.spot = _spot;
		prm.menuTown = this.m_MenuTown;
		prm.banner = this.m_TownBanner;
		prm.loader = this;

      m_Bar.gameObject.SetActive(true);
		
		m_Bar.Build(prm);
	}

	void Update() {
		// Until the coroutine assigns m_Bar, this check does nothing. Deactivating the loader also
		// stops its Update until it is re-enabled.
		if(this.m_Bar != null && !this.m_Bar.IsRunning) {
			Destroy(this.m_Bar.gameObject);
			this.m_Bar = null;
         this.gameObject.SetActive(false);
      }
	}
}
