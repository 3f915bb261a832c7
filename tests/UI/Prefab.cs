using System;
using System.Reflection;
using UnityEngine;

// Fills a component's inspector fields (public or [SerializeField]) as its prefab would hold them:
// each unset field of a GameObject or component type gets a child object of its own (with that
// component) under the component's object, named after the field. With a depth, the children's
// fields are filled in turn, component and part arrays get their empty slots filled (an unset one is empty), and
// the game's serializable parts held in line are made and filled.
static class Prefab
{
	public static T Fill<T>(T _component, int _depth = 0) where T : Component
	{
		Fill(_component, _component.gameObject, _depth);
		return _component;
	}

	static void Fill(object _component, GameObject _owner, int _depth)
	{
		for (Type t = _component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				object value = f.GetValue(_component);
				Type element = f.FieldType.GetElementType();
				bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
				if (_depth > 0 && serialized && element != null && (element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element) && !element.IsAbstract || Part(element))) {
					Array array = (Array)value ?? Array.CreateInstance(element, 0);
					for (int i = 0; i < array.Length; i++) {
						if (array.GetValue(i) == null || array.GetValue(i).Equals(null)) {
							array.SetValue(Part(element) ? MakePart(element, _owner, _depth) : Make(_owner, f.Name + i, element, _depth), i);
						}
					}
					f.SetValue(_component, array);
					continue;
				}
				if (!serialized || (value != null && !value.Equals(null))) {
					continue;
				}
				if (_depth > 0 && Part(f.FieldType)) {
					f.SetValue(_component, MakePart(f.FieldType, _owner, _depth));
					continue;
				}
				if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract) {
					f.SetValue(_component, Make(_owner, f.Name, f.FieldType, _depth));
				}
			}
		}
	}

	/// <summary>A serializable part of the game's that a prefab holds in line.</summary>
	static bool Part(Type _type)
	{
		return _type.IsSerializable && _type.Assembly == typeof(GameManager).Assembly && _type.IsClass && !_type.IsArray && !typeof(Delegate).IsAssignableFrom(_type) && !typeof(UnityEngine.Object).IsAssignableFrom(_type);
	}

	static object MakePart(Type _type, GameObject _owner, int _depth)
	{
		object part = _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(_type, true) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(_type);
		Fill(part, _owner, _depth - 1);
		return part;
	}

	static object Make(GameObject _parent, string _name, Type _type, int _depth)
	{
		// Only the game's own components are filled in turn (a library's optional references stay
		// unset); a field of a game type an enclosing object holds refers back to that one.
		bool game = _type.Assembly == typeof(GameManager).Assembly;
		for (Transform t = _parent.transform; _depth > 0 && game && t != null; t = t.parent) {
			if (t.gameObject.GetComponent(_type) != null) {
				return t.gameObject.GetComponent(_type);
			}
		}
		GameObject go = Wiring.Child(_parent, _name);
		if (_type == typeof(GameObject) || _type == typeof(Transform)) {
			return _type == typeof(GameObject) ? (object)go : go.transform;
		}
		Component c = go.AddComponent(_type);
		return _depth > 0 && game ? Fill(c, _depth - 1) : c;
	}

	/// <summary>
	/// A new object under _holder (an inactive shelf, as a bundle holds its prefabs) that the menu
	/// loader holds as a prefab loaded under _name.
	/// </summary>
	public static GameObject Loaded(GameObject _holder, string _name)
	{
		MenuResourceManager.IsLoadedResource(_name);         // makes the loader on first use
		return Loaded(_holder, _name, typeof(MenuResourceManager));
	}

	/// <summary>The same, held by the loader _manager (the effects' or the menus') as loaded.</summary>
	public static GameObject Loaded(GameObject _holder, string _name, Type _manager)
	{
		object loader = _manager.GetField("m_this", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		GameObject go = Wiring.Child(_holder, _name);
		var ctx = new ResourceManager.ResourceCtx { resource = go, loaded_flg = true };
		ctx.AddGroupNo(0);
		Wiring.Get<ResourceManager.DictionaryResourceCtx>(Wiring.Get<ResourceManager>(loader, "m_resMngr"), "m_dictionary_res").Add(_name, ctx);
		return go;
	}

	/// <summary>A new object _name under _holder that the asset loader keeps as the loaded file _path.</summary>
	public static GameObject Asset(GameObject _holder, string _path, string _name)
	{
		GameObject go = Wiring.Child(_holder, _name);
		object loader = typeof(AssetLoader).GetField("m_this", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		Wiring.Get<System.Collections.Hashtable>(loader, "m_dataTable")[_path] = new AssetLoader.LoaderData { path = _path, resource = go, is_done = true, ref_count = 1 };
		return go;
	}

	/// <summary>A new object holding a filled T, woken (Awake) only once its fields are set, as a prefab's instance is.</summary>
	public static T Make<T>(string _name) where T : Component
	{
		GameObject go = new GameObject(_name);
		go.SetActive(false);
		T component = Fill(go.AddComponent<T>());
		go.SetActive(true);
		return component;
	}
}
