using UnityEngine;

/// <summary>
/// Keeps the device's udkey in the device key store, apart from the save data. GnLogin hands the
/// udkey over after each check of the device keys and asks, on a new client version, whether one
/// was already handed over to choose its message. The store here is the engine's PlayerPrefs.
/// </summary>
public static class KeyStorePlugin
{
	private const string UDKEY_KEY = "KeyStorePlugin.udkey";

	public static void SetUdkey( string _udkey )
	{
		PlayerPrefs.SetString( UDKEY_KEY, _udkey != null ? _udkey : string.Empty );
		PlayerPrefs.Save();
	}

	public static bool IsExistUdkey()
	{
		return !string.IsNullOrEmpty( PlayerPrefs.GetString( UDKEY_KEY, string.Empty ) );
	}
}
