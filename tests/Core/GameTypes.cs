using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The game's classes by name (as the engine finds a scene's scripts), so that the tests of the parts
// that hang on the whole game build even while those classes are pending.
static class GameTypes
{
	const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	public static Type Get(string name)
	{
		Type t = Type.GetType(name + ", Assembly-CSharp");
		Assert.True(t != null, name + " is not in the build (pending)");
		return t;
	}

	public static Component Add(GameObject go, string name) { return go.AddComponent(Get(name)); }

	public static object Call(Type type, object target, string method, params object[] args)
	{
		MethodInfo m = type.GetMethods(All).First(x => x.Name == method && x.GetParameters().Length == args.Length);
		return m.Invoke(target, args);
	}

	public static object New(string name) { return Activator.CreateInstance(Get(name), true); }

	public static object Prop(object target, string name) { return target.GetType().GetProperty(name, All).GetValue(target, null); }
	public static void Prop(object target, string name, object value) { target.GetType().GetProperty(name, All).SetValue(target, value, null); }
	public static void Field(object target, string name, object value) { target.GetType().GetField(name, All).SetValue(target, value); }
}
