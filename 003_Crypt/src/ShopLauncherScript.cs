/*
 * Runs the shop menu as a coroutine. Run activates this object and starts Play, which loads the
 * ShopMenu prefab, instantiates it under this object, then polls each frame until OnShopEndClick
 * sets m_Suspend. Play then hides the prefab, calls OnEndCallback, destroys the prefab and
 * deactivates this object.
 */
using UnityEngine;
using System;
using System.Collections;

public class ShopLauncherScript : MonoBehaviour
{
	public const string SHOP_PREFAB = "ShopMenu";

	public bool m_Suspend;

	// 終了時コールバック
	public Action OnEndCallback
	{
		get; 
		set;
	}
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public void Run()
	{
		gameObject.SetActive( true );
		m_Suspend = false;
		
		StartCoroutine( Play() );
	}
	
	void OnShopEndClick()
	{
		m_Suspend = true;
	}
	
	public IEnumerator Play()
	{
		// リソースの読み込み
		MenuResourceManager.LoadResource( SHOP_PREFAB,0 );
		while( !MenuResourceManager.IsLoadedResource( SHOP_PREFAB ) )
		{
			yield return null;
		}
		
		GameObject shopPrefab = MenuResourceManager.CreateGameObject( SHOP_PREFAB );
		MenuResourceManager.RemoveResource( SHOP_PREFAB );
		
		// If instantiation fails, the coroutine just ends: OnEndCallback is not called and this
		// object stays active.
		if( shopPrefab == null )
		{
			yield break;
		}

		shopPrefab.transform.parent = gameObject.transform;

		while( !m_Suspend )
		{
			yield return null;
		}

		// Hide用にアクティブオフをメニュー側に渡す
		shopPrefab.SetActive(false);

		// 終了コールバック
		if( OnEndCallback != null )
		{
			OnEndCallback();
		}

		// 破棄
		Destroy( shopPrefab );
		gameObject.SetActive( false );
	}
}
