// Stand-in for the NGUI library: Localization, which keeps the current language, chosen among the language files it is given.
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

	string mLanguage;

	/// <summary> The current language; setting it picks the language file of that name. </summary>
	public string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			if (mLanguage == value) return;
			if (string.IsNullOrEmpty(value)) { mLanguage = value; return; }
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

	void Load (TextAsset asset) { mLanguage = asset.name; }
}
