/*
 * Holds inspector-set data only: a scene view string, scene entries with path, name and hide flag,
 * a list object, a build-list path and an auto-start index.
 */
using UnityEngine;

public class SceneViewer : MonoBehaviour
{
    [SerializeField] private string        m_scene_view = null;
	[System.Serializable]
	public class SceneItem
	{
		public bool   hide;
		public string scenePath;
		public string sceneName;
	}
	[SerializeField] private SceneItem[] m_scene_item_list = null;
	[SerializeField] private GameObject m_ListGameObject = null;
	[SerializeField] private string m_BuildListPath = null;
	[SerializeField] private int m_auto_start_scene = -1;
}
