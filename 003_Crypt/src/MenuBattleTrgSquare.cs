/*
 * Flashes a background: Reset makes its widget fully transparent, StartAnime runs the first entry
 * of its tween list, and StopAnime clears the alpha before stopping the tween.
 */
using UnityEngine;

public class MenuBattleTrgSquare : MonoBehaviour
{
	[SerializeField]
	private GameObject m_BG;

	void Start()
	{
		Reset();
	}

	public void Reset()
	{
		UIWidget wg = m_BG.GetComponent<UIWidget>();

		wg.alpha = 0.0f; // 消す
	}

	public void StartAnime()
	{
		MenuCommonAnimation ma = m_BG.GetComponent<MenuCommonAnimation>();
		ma.PlayListIndex = 0;
		ma.RunTween();
	}

	public void StopAnime()
	{
		Reset();

		MenuCommonAnimation ma = m_BG.GetComponent<MenuCommonAnimation>();
		ma.StopTween();
	}

}
