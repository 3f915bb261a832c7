/*
 * Fills an NGUI popup list with the names of the localization language assets and writes the
 * chosen entry back as the current language.
 */
using UnityEngine;

/// <summary>
/// This script should be attached to a UIPopupList.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	/// <summary>
	/// The popup is filled before the handler is registered, and the handler name must match
	/// OnLanguageSelection below.
	/// </summary>
	void Start () { mList = GetComponent<UIPopupList>(); UpdateList(); mList.eventReceiver = gameObject; mList.functionName = "OnLanguageSelection"; }

	void UpdateList ()
	{
		if (Localization.instance != null && Localization.instance.languages != null)
		{
			mList.items.Clear();

			for (int i = 0, imax = Localization.instance.languages.Length; i < imax; ++i)
			{
				TextAsset asset = Localization.instance.languages[i];
				// Null asset slots are skipped, so list positions need not line up with language
				// indices.
				if (asset != null) mList.items.Add(asset.name);
			}
			mList.selection = Localization.instance.currentLanguage;
		}
	}

	void OnLanguageSelection (string language)
	{
		if (Localization.instance != null) Localization.instance.currentLanguage = language;
	}
}
