using UnityEngine;

/// <summary>
/// アセットローダー補助
/// The install-assets folder (the downloaded data under the app's home folder) and the timed
/// release of unused assets that AssetLoader asks for.
/// </summary>
public static class AssetLoaderPlugin
{
	static bool s_awake = false;
	static bool s_disallow = false;
	static float s_unload_time = -1.0f;		// 解放予定時刻 (負:予定なし)

	public static void SetAwake(bool _awake) { s_awake = _awake; }
	public static bool IsAwaked() { return s_awake; }

	/// <summary>
	/// ホームフォルダー関連でのファイルパス作成
	/// </summary>
	public static string CreatePathAtInstallAssets(string _file_path)
	{
		return Application.persistentDataPath + "/" + _file_path;
	}

	public static void UnloadUnUsedAsset_Initialize()
	{
		s_disallow = false;
		s_unload_time = -1.0f;
	}

	/// <summary>
	/// Asks for a release after _delay_time seconds; an earlier request keeps its time. A negative
	/// delay drops the request (the release has just been done).
	/// </summary>
	public static void UnloadUnUsedAsset_SetDelayTime(float _delay_time)
	{
		if (_delay_time < 0.0f) {
			s_unload_time = -1.0f;
			return;
		}
		float time = Time.realtimeSinceStartup + _delay_time;
		if (s_unload_time < 0.0f || time < s_unload_time) {
			s_unload_time = time;
		}
	}

	public static void UnloadUnUsedAsset_SetDisAllow(bool _disallow) { s_disallow = _disallow; }

	/// <summary>
	/// 予定時刻を過ぎていれば未使用アセットを解放する (禁止中は待つ)
	/// </summary>
	public static void UnloadUnUsedAsset_Update()
	{
		if (s_disallow || s_unload_time < 0.0f || Time.realtimeSinceStartup < s_unload_time) {
			return;
		}
		s_unload_time = -1.0f;
		Resources.UnloadUnusedAssets();
	}
}
