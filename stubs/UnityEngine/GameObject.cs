// Stand-in for the Unity engine (not Unity): GameObject and Component (components, activity, tags, layers, messages by method name).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> ComponentList = new List<Component>();
		private Transform m_Transform;
		private bool m_ActiveSelf = true;
		internal bool m_KeepOnLoad;
		private string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, typeof(Transform), false) { }
		internal GameObject(string name, Type transformType, bool raw)
		{
			base.SetName(name);
			m_Transform = (Transform)AttachRaw(transformType);
			EngineLoop.Register(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any integer is kept here; Unity rejects layers outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted and null becomes Untagged; Unity throws for a tag not defined in
		/// the project.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
		public bool CompareTag(string tag) { return m_Tag == tag; }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed) return false;
				for (Transform t = m_Transform; t != null; t = t.parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return true;
			}
		}
		internal void SetActiveRaw(bool v) { m_ActiveSelf = v; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was == now) return;
			if (now) EngineLoop.ActivateTree(this);
			else EngineLoop.DeactivateTree(this);
		}

		// ---- components ----
		internal Component AttachRaw(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			ComponentList.Add(c);
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract) return null;
			if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (need != null && GetComponent(need) == null) AddComponent(need);
			Component c = AttachRaw(componentType);
			EngineLoop.ComponentAdded(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in ComponentList)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { object c = GetComponent(typeof(T)); return c is T ? (T)c : default(T); }
		public Component GetComponent(string type)
		{
			foreach (Component c in ComponentList)
				if (!c.m_Destroyed && c.GetType().Name == type) return c;
			return null;
		}
		public Component[] GetComponents(Type type)
		{
			List<Component> res = new List<Component>();
			foreach (Component c in ComponentList)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) res.Add(c);
			return TypedArray(res, type);
		}
		public T[] GetComponents<T>() { List<T> res = new List<T>(); GetComponents(res); return res.ToArray(); }
		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in ComponentList)
				if (!c.m_Destroyed && c is T) results.Add((T)(object)c);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			for (int i = 0; i < m_Transform.childCount; i++)
			{
				c = m_Transform.GetChild(i).gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { object c = GetComponentInChildren(typeof(T), includeInactive); return c is T ? (T)c : default(T); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> res = new List<Component>();
			CollectInChildren(type, includeInactive, res);
			return TypedArray(res, type);
		}
		private void CollectInChildren(Type type, bool includeInactive, List<Component> res)
		{
			if (!includeInactive && !activeInHierarchy) return;
			res.AddRange(GetComponents(type));
			for (int i = 0; i < m_Transform.childCount; i++)
				m_Transform.GetChild(i).gameObject.CollectInChildren(type, includeInactive, res);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			Component[] all = GetComponentsInChildren(typeof(T), includeInactive);
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; i++) r[i] = (T)(object)all[i];
			return r;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { object c = GetComponentInParent(typeof(T)); return c is T ? (T)c : default(T); }

		// ---- messages ----
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in ComponentList.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
				if (EngineLoop.Invoke(c, methodName, value, true)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		private bool Broadcast(string methodName, object parameter)
		{
			if (!activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in ComponentList.ToArray())
				if (!c.m_Destroyed && c is MonoBehaviour && EngineLoop.Invoke(c, methodName, parameter, true)) received = true;
			foreach (Transform child in m_Transform.ChildArray())
				if (child.gameObject.Broadcast(methodName, parameter)) received = true;
			return received;
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		// ---- lookups ----
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (slash < 0)
				{
					if (go.name == first && !name.StartsWith("/")) return go;
					if (go.name == first && go.transform.parent == null) return go;
				}
				else if (go.transform.parent == null && go.name == first)
				{
					Transform t = go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
		/// <summary>
		/// An undefined tag gives an empty array here, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> res = new List<GameObject>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
				if (go.activeInHierarchy && go.m_Tag == tag) res.Add(go);
			return res.ToArray();
		}

		// ---- shortcuts ----
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			foreach (Transform child in m_Transform.ChildArray()) child.gameObject.DestroyNow();
			bool wasActive = activeInHierarchy;
			for (int i = ComponentList.Count - 1; i >= 0; i--)
			{
				Component c = ComponentList[i];
				if (wasActive) EngineLoop.DisableComponent(c);
			}
			for (int i = ComponentList.Count - 1; i >= 0; i--)
				EngineLoop.DestroyComponent(ComponentList[i]);
			m_Transform.SetParentRaw(null);
			m_Destroyed = true;
			EngineLoop.Unregister(this);
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject != null ? m_GameObject.transform : null; } }
		internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, options); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			// Destroying a Transform destroys its whole GameObject here; Unity refuses to destroy
			// a Transform and logs an error.
			if (this is Transform) { m_GameObject.DestroyNow(); return; }
			if (m_GameObject != null && m_GameObject.activeInHierarchy) EngineLoop.DisableComponent(this);
			EngineLoop.DestroyComponent(this);
		}
	}
}
