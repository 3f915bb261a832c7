// Stand-ins for the Java plug-ins that the game reaches through AndroidJavaClass/AndroidJavaObject:
// the billing plug-in (com.unityplugin.PurchasePlugin), the engine's player class and the remarketing ping.
namespace AndroidPlugins
{
	/// <summary>
	/// com.unityplugin.PurchasePlugin. Nothing is paid here: the store lists no product and takes no
	/// payment.
	/// </summary>
	public static class PurchasePluginJava
	{
		public static bool IsSetup { get; private set; }

		public static void Setup() { IsSetup = true; }
		public static void Cleanup() { IsSetup = false; }
		public static void ConsumeItems() { }

		/// <summary>The query is taken once set up; it finds no product to sell.</summary>
		public static bool RequestProduct(string productIds) { return IsSetup; }

		public static bool RequestPayment(string productId) { return false; }

		/// <summary>Nothing was bought, so there is nothing to consume.</summary>
		public static bool RequestConsumeInventory() { return false; }
	}

	/// <summary>com.unity3d.player.UnityPlayer: its activity.</summary>
	public class UnityPlayerJava
	{
		public static UnityPlayerJava currentActivity { get; } = new UnityPlayerJava();
	}

	/// <summary>com.valdera.unity.google.GoogleRemarketingPing: sends nothing.</summary>
	public class GoogleRemarketingPingJava
	{
		public void RemarketingPing(UnityPlayerJava activity) { }
	}
}
