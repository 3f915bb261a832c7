/*
 * A single shared instance, created on first access if the scene has none, whose LateUpdate keeps
 * every child's active state opposite to ForceHide.
 */
using UnityEngine;

/// <summary>
/// 手紙の着信表示. カメラモードなど画面を見せたい間は ForceHide で子の表示をまとめて隠す.
/// </summary>
public class LetterInfo : MonoBehaviour
{
	private static LetterInfo s_instance = null;

	public static LetterInfo Instance
	{
		get
		{
			if (s_instance == null)
			{
				// A new empty object named "LetterInfo" is made, and its Awake registers it.
				s_instance = new GameObject("LetterInfo").AddComponent<LetterInfo>();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// true の間は子の表示を消す. false に戻すと表示を戻す.
	/// </summary>
	public bool ForceHide { get; set; }

	void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}
	}

	void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	void LateUpdate()
	{
		foreach (Transform child in transform)
		{
			// Only children whose state is wrong are toggled, so a child activated while ForceHide
			// is set is hidden again in the same frame's LateUpdate.
			if (child.gameObject.activeSelf == ForceHide)
			{
				child.gameObject.SetActive(!ForceHide);
			}
		}
	}
}
