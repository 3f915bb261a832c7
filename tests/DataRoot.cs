using System.IO;
using UnityEngine;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	sealed class ModuleInitializerAttribute : Attribute { }
}

// The tests keep their settings and files in a data root of their own, so that the servers they
// cache don't stand in the start's settings (the default data root).
static class TestDataRoot
{
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Set()
	{
		EngineLoop.DataRoot = Path.Combine(Path.GetTempPath(), "game-data-tests");
	}
}
