// Stand-in for the Unity engine (not Unity): Object with its null-when-destroyed test, Instantiate (deep copy with references remapped), Destroy and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private static int s_NextId;
		private readonly int m_InstanceID = ++s_NextId;
		private string m_Name = "";
		internal bool m_Destroyed;

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value; }
		public int GetInstanceID() { return m_InstanceID; }

		private static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return this == o;
		}
		public override int GetHashCode() { return m_InstanceID; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// ---- Instantiate ----
		public static Object Instantiate(Object original) { return CloneObject(original, null, false, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return CloneObject(original, null, false, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		internal virtual Object CopyAsset() { return (Object)MemberwiseClone(); }

		private static Object CloneObject(Object original, Transform parent, bool worldStays, bool setPose, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (srcComp != null) srcGo = srcComp.gameObject;
			if (srcGo == null)
			{
				Object copy = original.CopyAsset();
				copy.m_Destroyed = false;
				typeof(Object).GetField("m_InstanceID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(copy, ++s_NextId);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(RefComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CopyTree(srcGo, map, pairs);
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				Serializer.CopyFields(p.Key, p.Value, map);
				if (p.Key is Behaviour) ((Behaviour)p.Value).m_Enabled = ((Behaviour)p.Key).m_Enabled;
			}
			root.name = srcGo.name + "(Clone)";
			Transform t = root.transform;
			if (parent != null) t.SetParent(parent, worldStays);
			if (setPose) { t.position = position; t.rotation = rotation; }
			else if (parent == null || !worldStays) { }
			EngineLoop.ActivateTree(root);
			return (Object)map[original];
		}

		private static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name, src.transform.GetType(), true);
			map[src] = dst;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.SetActiveRaw(src.activeSelf);
			Transform st = src.transform, dt = dst.transform;
			dt.SetLocalRaw(st.localPosition, st.localRotation, st.localScale);
			map[st] = dt;
			pairs.Add(new KeyValuePair<Component, Component>(st, dt));
			foreach (Component c in src.ComponentList)
			{
				if (c is Transform) continue;
				Component n = dst.AttachRaw(c.GetType());
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			for (int i = 0; i < st.childCount; i++)
			{
				GameObject child = CopyTree(st.GetChild(i).gameObject, map, pairs);
				child.transform.SetParentRaw(dt);
			}
			return dst;
		}

		// ---- Destroy ----
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) EngineLoop.QueueDestroy(obj, t); }
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		/// <summary>
		/// This stub ignores allowDestroyingAssets and always destroys; Unity refuses to destroy an
		/// asset unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject.m_KeepOnLoad = true;
		}

		// ---- Find ----
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> res = new List<Object>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) res.Add(go);
				foreach (Component c in go.ComponentList)
					if (type.IsInstanceOfType(c)) res.Add(c);
			}
			return TypedArray(res, type);
		}

		// The array's own type is the asked type's array, as the engine gives it, so callers may cast it.
		internal static T[] TypedArray<T>(List<T> items, Type type)
		{
			if (!typeof(T).IsAssignableFrom(type)) return items.ToArray();
			T[] a = (T[])Array.CreateInstance(type, items.Count);
			items.CopyTo(a);
			return a;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
			return r;
		}
	}

	internal sealed class RefComparer : IEqualityComparer<object>
	{
		public static readonly RefComparer Instance = new RefComparer();
		public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
		public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
	}

	// Copies the fields the engine keeps for an object (public or [SerializeField], of a serializable type), pointing references
	// to objects inside the copied tree at their copies.
	internal static class Serializer
	{
		private static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();
		private static readonly Assembly s_Engine = typeof(Object).Assembly;

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in FieldsOf(src.GetType()))
			{
				object v;
				if (TryCopy(f.GetValue(src), f.FieldType, map, 0, out v)) f.SetValue(dst, v);
			}
		}

		private static List<FieldInfo> FieldsOf(Type type)
		{
			List<FieldInfo> list;
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(type, out list)) return list;
				list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(GameObject)) break;
					bool engineType = t.Assembly == s_Engine;
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if ((f.IsInitOnly && !engineType) || f.IsNotSerialized) continue;
						if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
					}
				}
				s_Fields[type] = list;
			}
			return list;
		}

		private static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.Assembly == s_Engine) return t.IsValueType || t.IsSerializable;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return t.IsSerializable && !t.IsAbstract && !t.IsInterface;
		}

		private static bool TryCopy(object v, Type declared, Dictionary<object, object> map, int depth, out object result)
		{
			result = v;
			if (!IsSerializableType(declared) && !(v is Object)) return false;
			// In this stub, a null field of a plain serializable class stays null in the copy;
			// Unity's serializer gives such a field a new, default instance.
			if (v == null) return true;
			Object o = v as Object;
			if (o != null)
			{
				object c;
				if (map.TryGetValue(o, out c)) result = c;
				return true;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (depth > 7) { result = null; return true; }
			if (t.IsArray)
			{
				Array a = (Array)v;
				Type et = t.GetElementType();
				Array na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					TryCopy(a.GetValue(i), et, map, depth + 1, out e);
					na.SetValue(e, i);
				}
				result = na;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v;
				Type et = t.GetGenericArguments()[0];
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object item in l)
				{
					object e;
					TryCopy(item, et, map, depth + 1, out e);
					nl.Add(e);
				}
				result = nl;
				return true;
			}
			if (t.Assembly == s_Engine && t.IsValueType) return true;
			object copy = t.IsValueType ? v : CreateInstance(t);
			if (t.IsValueType) copy = RuntimeHelpersBox(v);
			foreach (FieldInfo f in FieldsOf(t))
			{
				object fv;
				if (TryCopy(f.GetValue(v), f.FieldType, map, depth + 1, out fv)) f.SetValue(copy, fv);
			}
			result = copy;
			return true;
		}

		private static object RuntimeHelpersBox(object v)
		{
			// a fresh box of the same struct value
			return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
		}

		private static object CreateInstance(Type t)
		{
			ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ci != null ? ci.Invoke(null) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
		}
	}
}
