using System.Reflection;
using UnityEngine;

// Fills the inspector fields of a component, as a prefab's saved values do, reads them back, and
// calls the component's own methods.
static class Wiring
{
	public static void Set(object _obj, string _field, object _value)
	{
		for (System.Type t = _obj.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(_field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) { f.SetValue(_obj, _value); return; }
		}
		throw new System.MissingFieldException(_obj.GetType().Name, _field);
	}

	public static T Get<T>(object _obj, string _field)
	{
		for (System.Type t = _obj.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(_field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) { return (T)f.GetValue(_obj); }
		}
		throw new System.MissingFieldException(_obj.GetType().Name, _field);
	}

	/// <summary>Calls a component's own (private) method, as its buttons and messages do.</summary>
	public static object Call(object _obj, string _method, params object[] _args)
	{
		return _obj.GetType().GetMethod(_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(_obj, _args);
	}

	public static GameObject Child(GameObject _parent, string _name)
	{
		GameObject go = new GameObject(_name);
		go.transform.parent = _parent.transform;
		return go;
	}
}
