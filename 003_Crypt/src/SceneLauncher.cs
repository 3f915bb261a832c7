/*
 * Requests the listed menu resources and a scene prefab from MenuResourceManager and waits for all
 * of them to load. It then instantiates the prefab as a sibling of this object and sets IsLoaded.
 * The menu resources are released when this object is destroyed.
 */
using UnityEngine;
using System.Collections;

public class SceneLauncher : MonoBehaviour
{
	[SerializeField]
	private GameObject	m_SceneObject;
	[SerializeField]
	private string		m_ScenePrefab = string.Empty;
	[SerializeField]
	private string[]	m_MenuResources = new string[0];
	
	private bool	m_is_loaded;

	public bool IsLoaded{
		// Stays false while GameDataManager is loading game data, even after Start has finished.
		get{ return m_is_loaded && !GameDataManager.IsLoadingGameData; }
		set
		{ 
			m_is_loaded = value;
		}
	}
	private void Awake()
	{
		IsLoaded = false;
	}

	private IEnumerator Start()
	{
		// With no prefab name the coroutine ends at once, and IsLoaded never becomes true.
		if(string.IsNullOrEmpty(m_ScenePrefab)) yield break;
		
		// Loadリクエスト
		if(m_MenuResources != null){
			foreach(string id in m_MenuResources){
				if(string.IsNullOrEmpty(id)) continue;
				MenuResourceManager.LoadResource(id, 0);
			}
		}
		bool bLoadScenePrefab = false;
		MenuResourceManager.LoadResource(m_ScenePrefab, 0);
		bLoadScenePrefab = true;
		
		// 読み込み待ち
		if(m_MenuResources != null){
			foreach(string id in m_MenuResources){
				if(string.IsNullOrEmpty(id)) continue;
				while(!MenuResourceManager.IsLoadedResource(id)) yield return null;
			}
		}
		if(bLoadScenePrefab){
			while(!MenuResourceManager.IsLoadedResource(m_ScenePrefab)) yield return null;
			m_SceneObject = MenuResourceManager.CreateGameObject(m_ScenePrefab);
			m_SceneObject.transform.parent = transform.parent;
			// The prefab resource is released right after instantiation, so OnDestroy releases
			// only the menu resources.
			MenuResourceManager.RemoveResource(m_ScenePrefab);
		}
		IsLoaded = true;
	}

	void OnDestroy()
	{
		// Remove
		if(m_MenuResources != null){
			foreach(string id in m_MenuResources){
				if(string.IsNullOrEmpty(id)) continue;
				MenuResourceManager.RemoveResource(id);
			}
		}
	}
}
