/*
 * Chooses the map when the viewer starts. If any object tagged Map has no parent or a parent not
 * named MainMap, the main map is cleared, that object is lit and kept, and nothing more happens.
 * Otherwise the map named by m_map_name is created from GameDataManager's map list, falling back
 * to the first entry when the name is null or matches nothing.
 */
using UnityEngine;

//マップの切り替え
public class DebugCharaViewMap : MonoBehaviour 
{
	[SerializeField]
	string m_map_name;
	void Start () 
	{
		GameObject[] mapObjList = GameObject.FindGameObjectsWithTag("Map");
		foreach (GameObject mapObj in mapObjList)
		{
			if ((mapObj.transform.parent == null) || (mapObj.transform.parent.name != "MainMap"))
			{
				// メインイベント再生時は入れ替えなしに現在のマップを点灯する
				MapManager.ClearMainMap();
				MapManager.EnableLight(mapObj);
				return;
			}
		}

		GDSMapData masterData = GameDataManager.MapData;
		if (masterData == null) return;

		if (m_map_name == null)
		{
			if (masterData.MapDataList.Count > 0)
			{
				MapManager.CreateMainMap(masterData.MapDataList[0].name, true, null);
			}
		}
		else
		{
			GameObject obj = null;
			foreach (GDSMapData.MapDataInfo data in masterData.MapDataList)
			{
				if (m_map_name == data.name)
				{
					obj = MapManager.CreateMainMap(data.name, true, null);
					break;
				}
			}
			if (obj == null)
			{
				Debug.LogError("そのような名前のマップが登録されていません。:" + m_map_name);
				if (masterData.MapDataList.Count > 0)
				{
					MapManager.CreateMainMap(masterData.MapDataList[0].name, true, null);
				}
			}
		}
		
	}
}
