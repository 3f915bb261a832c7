// Stand-in for the engine's Android Java bridge (AndroidJavaClass, AndroidJavaObject): there is no
// Java VM, so calls go by class name to the plug-in stand-ins in this project; a class or member with
// no stand-in answers the default value.
using System;
using System.Collections.Generic;
using System.Reflection;
using AndroidPlugins;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		static readonly Dictionary<string, Type> s_classes = new Dictionary<string, Type>
		{
			{ "com.unityplugin.PurchasePlugin", typeof(PurchasePluginJava) },
			{ "com.unity3d.player.UnityPlayer", typeof(UnityPlayerJava) },
			{ "com.valdera.unity.google.GoogleRemarketingPing", typeof(GoogleRemarketingPingJava) },
		};

		internal readonly string m_class_name;
		readonly Type m_type;
		readonly object m_instance;

		public AndroidJavaObject(string className, params object[] args)
			: this(className, false)
		{
			if (m_type != null) m_instance = Activator.CreateInstance(m_type, Unwrap(args));
		}

		internal AndroidJavaObject(string className, bool classOnly)
		{
			m_class_name = className;
			Type type;
			m_type = s_classes.TryGetValue(className, out type) ? type : null;
		}

		static object[] Unwrap(object[] args)
		{
			object[] r = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				AndroidJavaObject o = args[i] as AndroidJavaObject;
				r[i] = o != null && o.m_instance != null ? o.m_instance : args[i];
			}
			return r;
		}

		static AndroidJavaObject Wrap(object value)
		{
			if (value == null) return null;
			foreach (KeyValuePair<string, Type> kv in s_classes)
			{
				if (kv.Value == value.GetType()) return new AndroidJavaObject(kv.Key, value);
			}
			return null;
		}

		AndroidJavaObject(string className, object instance) : this(className, false) { m_instance = instance; }

		object Invoke(object target, string methodName, object[] args)
		{
			if (m_type == null) return null;
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			// The method is matched by name alone, unlike Unity, which picks the Java method whose
			// signature fits the argument types.
			MethodInfo method = m_type.GetMethod(methodName, flags);
			return method != null ? method.Invoke(target, Unwrap(args)) : null;
		}

		object Field(object target, string fieldName)
		{
			if (m_type == null) return null;
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			PropertyInfo p = m_type.GetProperty(fieldName, flags);
			return p != null ? p.GetValue(target, null) : null;
		}

		static T As<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject) && !(value is AndroidJavaObject)) return (T)(object)Wrap(value);
			return value is T ? (T)value : default(T);
		}

		public void Call(string methodName, params object[] args) { Invoke(m_instance, methodName, args); }
		public void CallStatic(string methodName, params object[] args) { Invoke(null, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return As<T>(Invoke(null, methodName, args)); }
		public T GetStatic<T>(string fieldName) { return As<T>(Field(null, fieldName)); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true) { }
	}
}
