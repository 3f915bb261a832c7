/*
 * Keeps a layer counter for each menu scene and tags GameObject hierarchies as "MenuNN", so that
 * only objects on the current layer count as enabled. PushScene enters a scene and resets its
 * counters, and PopScene returns to the scene saved before it. IncLayer raises the current scene's
 * layer and retags the objects passed in. DecLayer lowers the layer and clears the
 * untagged-disable mark once the layer drops below where the mark was set. IsObjectEnable compares
 * an object's tag with the current layer name. The static wrappers forward to the instance
 * registered in Awake and do nothing before it exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuLayerManager : MonoBehaviour {
	private static MenuLayerManager s_Instance = null;
	/// <summary>
	/// Indexed by (int)SceneType and sized by Num; the m_cur_scene &gt;= 0 guards keep None (-1)
	/// from ever being used as an index.
	/// </summary>
	private int[] m_cur_layer = new int[(int)SceneType.Num];
	/// <summary>
	/// Layer at which untagged objects were disabled in each scene, or -1 while they are enabled.
	/// </summary>
	private int[] m_untagged_disable_layer = new int[(int)SceneType.Num];
	private SceneType m_cur_scene = SceneType.None;
	/// <summary>
	/// Scenes saved by PushScene, restored last-in-first-out by PopScene.
	/// </summary>
	private Stack<SceneType> m_scene_stack = new Stack<SceneType>();
	private Coroutiner m_coroutiner = new Coroutiner();

	public enum SceneType
	{
		None = -1,
		Talk,
		Town,
		Field,
		Battle,
		Dungeon,
		Picking,
		Bag,
		Item,
		Friend,
		Fairy,
		Book,
		Letter,
		Setting,
		MyChara,
		Purpose,
		Make,
		Housing,
		Title,
		Num
	}

	public int CurLayer
	{
		get						{ return (m_cur_scene >= 0) ? m_cur_layer[(int)m_cur_scene] : -1; }
		private set				{ if (m_cur_scene >= 0) { m_cur_layer[(int)m_cur_scene] = value; } }
	}

	public string CurLayerName
	{
		// Example: layer 3 gives "Menu03". SetTagInHierarchy builds the same string, which is how
		// tags and this name match.
		get						{ return "Menu" + CurLayer.ToString("d2"); }
	}

	public int UntaggedDisableLayer
	{
		get						{ return (m_cur_scene >= 0) ? m_untagged_disable_layer[(int)m_cur_scene] : -1; }
		private set				{ if (m_cur_scene >= 0) { m_untagged_disable_layer[(int)m_cur_scene] = value; } }
	}

	public bool IsUntaggedEnable
	{
		// With no current scene, UntaggedDisableLayer reads -1, so untagged objects count as
		// enabled.
		get						{ return UntaggedDisableLayer < 0; }
	}

	//------------------------------------------------------
	private void Awake ()
	{
		// Only the first instance registers; later instances leave the static reference unchanged.
		if (s_Instance != null) {
			return;
		}
		s_Instance = this;
		__ResetAll();
	}

	private void Update ()
	{
		m_coroutiner.MoveNext();
	}

	//------------------------------------------------------
	public static void IncLayer (params GameObject[] _objs)
	{
		IncLayer(false, _objs);
	}

	public static void IncLayer (bool _is_untagged_disable, params GameObject[] _objs)
	{
		if (s_Instance != null) {
			s_Instance.__IncLayer(_is_untagged_disable, ref _objs);
		}
	}

	private void __IncLayer (bool _is_untagged_disable, ref GameObject[] _objs)
	{
		if (m_cur_scene == SceneType.None) {
			return;
		}

		m_cur_layer[(int)m_cur_scene]++;
		// Only the first disabling increment records its layer; an existing mark is kept. Example:
		// layer 1 with no mark, IncLayer(true) gives layer 2 and mark 2; a later IncLayer(true) at
		// layer 3 leaves the mark at 2.
		if (IsUntaggedEnable && _is_untagged_disable) {
			m_untagged_disable_layer[(int)m_cur_scene] = m_cur_layer[(int)m_cur_scene];
		}

		if (_objs != null) {
			foreach(GameObject obj in _objs) {
				// Tags with the already-incremented layer, so these objects belong to the new
				// level.
				SetTagInHierarchy(obj);
			}
		}
	}

	//------------------------------------------------------
	public static void DecLayer ()
	{
		if (s_Instance != null) {
			s_Instance.__DecLayer();
		}
	}

	private void __DecLayer ()
	{
		// Keeps the layer from going below 0.
		if (m_cur_scene == SceneType.None || m_cur_layer[(int)m_cur_scene] == 0) {
			return;
		}
		m_cur_layer[(int)m_cur_scene]--;
		// Example: mark 2 and the layer drops from 2 to 1, so the mark is cleared and untagged
		// objects are enabled again; a drop from 3 to 2 keeps the mark.
		if (!IsUntaggedEnable && UntaggedDisableLayer > m_cur_layer[(int)m_cur_scene]) {
			m_untagged_disable_layer[(int)m_cur_scene] = -1;
		}
	}

	//------------------------------------------------------
	public static void ResetCurSceneLayer ()
	{
		if (s_Instance != null) {
			s_Instance.__ResetCurSceneLayer();
		}
	}

	private void __ResetCurSceneLayer ()
	{
		if (m_cur_scene == SceneType.None) {
			return;
		}

		m_cur_layer[(int)m_cur_scene] = 0;
		m_untagged_disable_layer[(int)m_cur_scene] = -1;
	}

	//------------------------------------------------------
	public static void ResetAll ()
	{
		if (s_Instance != null) {
			s_Instance.__ResetAll();
		}
	}

	private void __ResetAll ()
	{
		// Clears every scene, not only the current one.
		for(int i = 0; i < m_cur_layer.Length; ++i) {
			m_cur_layer[i] = 0;
			m_untagged_disable_layer[i] = -1;
		}
	}

	//------------------------------------------------------
	public static void PushScene (SceneType _scene)
	{
		if (s_Instance != null) {
			s_Instance.__PushScene(_scene);
		}
	}

	private void __PushScene (SceneType _scene)
	{
		// The previous scene, possibly None, is saved, so popping restores it exactly.
		m_scene_stack.Push(m_cur_scene);
		m_cur_scene = _scene;
		// Entering a scene restarts its layer at 0 and re-enables its untagged objects.
		m_cur_layer[(int)m_cur_scene] = 0;
		m_untagged_disable_layer[(int)m_cur_scene] = -1;
	}

	//------------------------------------------------------
	public static void PopScene ()
	{
		if (s_Instance != null) {
			s_Instance.__PopScene ();
		}
	}

	void __PopScene ()
	{
		// The restored scene keeps the layer and mark it had before the push, because __PushScene
		// resets only the scene it enters.
		m_cur_scene = m_scene_stack.Pop();
	}

	//------------------------------------------------------
	public static bool IsObjectEnable (GameObject _obj)
	{
		if (s_Instance == null) {
			return false;
		}
		return s_Instance.__IsObjectEnable(_obj);
	}

	private bool __IsObjectEnable (GameObject _obj)
	{
		if (_obj == null) {
			return false;
		}

		// Checked in order: a tag for the current layer is enabled, "Untagged" follows the mark, a
		// tag for any other Menu layer is disabled, and any non-menu tag is enabled.
		if (_obj.tag == CurLayerName) {
			return true;
		} else if (_obj.tag == "Untagged") {
			return IsUntaggedEnable;
		} else if (_obj.tag.StartsWith("Menu")) {
			return false;
		}
		return true;
	}

	public static MenuLayerManager GetInstance ()
	{
		return s_Instance;
	}

	public static void SetTagInHierarchy (GameObject _obj)
	{
		// With no current scene CurLayer is -1, so nothing is retagged.
		if (s_Instance != null && s_Instance.CurLayer >= 0) {
			SetTagInHierarchy(_obj, "Menu" + s_Instance.CurLayer.ToString("d2"));
		}
	}

	public static void SetTagInHierarchy(GameObject _obj, string _tag_name)
	{
		if (_obj == null) {
			return;
		}
		// Passing true includes inactive descendants; the root's own Transform is also returned,
		// so the root is tagged too.
		Transform[] objs = _obj.GetComponentsInChildren<Transform>(true);
		if (objs != null) {
			foreach(Transform obj in objs) {
				obj.gameObject.tag = _tag_name;
			}
		}
	}
}
