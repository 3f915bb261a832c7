using System;
using System.Reflection;
using UnityEngine;

// Fills a component's inspector fields (public or [SerializeField]) as its prefab would hold them:
// each unset field of a GameObject or component type gets a child object of its own (with that
// component) under the component's object, named after the field.
static class Prefab
{
	public static T Fill<T>(T _component) where T : Component
	{
		for (Type t = _component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				object value = f.GetValue(_component);
				if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || (value != null && !value.Equals(null))) {
					continue;
				}
				if (f.FieldType == typeof(GameObject)) {
					f.SetValue(_component, Wiring.Child(_component.gameObject, f.Name));
				} else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract) {
					f.SetValue(_component, Wiring.Child(_component.gameObject, f.Name).AddComponent(f.FieldType));
				}
			}
		}
		return _component;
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
