// Stand-in for the NGUI library: Localization, the texts of keys from the language files ("key = value" lines) it is given.
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
	static Localization mInstance;

	/// <summary> The Localization of the scene, made on its own object when there is none. </summary>
	public static Localization instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = Object.FindObjectOfType(typeof(Localization)) as Localization;
				if (mInstance == null)
				{
					GameObject go = new GameObject("_Localization");
					Object.DontDestroyOnLoad(go);
					mInstance = go.AddComponent<Localization>();
				}
			}
			return mInstance;
		}
	}

	public string startingLanguage = "English";
	/// <summary> One text file per language, named after the language. </summary>
	public TextAsset[] languages;

	Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	string mLanguage;

	/// <summary> The language whose texts are loaded; setting it loads the language file of that name. </summary>
	public string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			if (mLanguage == value) return;
			if (string.IsNullOrEmpty(value)) { mDictionary.Clear(); mLanguage = value; return; }
			if (languages != null)
			{
				foreach (TextAsset asset in languages)
				{
					if (asset != null && asset.name == value) { Load(asset); return; }
				}
			}
			TextAsset txt = Resources.Load(value, typeof(TextAsset)) as TextAsset;
			if (txt != null) Load(txt);
		}
	}

	void Awake ()
	{
		if (mInstance == null) { mInstance = this; DontDestroyOnLoad(gameObject); }
		else if (mInstance != this) { Destroy(gameObject); return; }
		if (string.IsNullOrEmpty(mLanguage)) currentLanguage = startingLanguage;
	}

	void OnDestroy () { if (mInstance == this) mInstance = null; }

	void Load (TextAsset asset)
	{
		mLanguage = asset.name;
		mDictionary.Clear();
		foreach (string raw in asset.text.Split('\n'))
		{
			string line = raw.TrimEnd('\r');
			if (line.StartsWith("//")) continue;
			int eq = line.IndexOf('=');
			if (eq <= 0) continue;
			string key = line.Substring(0, eq).Trim();
			string val = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
			mDictionary[key] = val;
		}
	}

	/// <summary> The text of the key in the current language, or the key itself when none is loaded. </summary>
	public string Get (string key)
	{
		string val;
		return key != null && mDictionary.TryGetValue(key, out val) ? val : key;
	}
}
