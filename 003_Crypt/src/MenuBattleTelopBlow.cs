/*
 * Drives a telop that slides in with a countdown timer and slides out again. Show tweens the
 * object from x -320 to 320 and starts the timer at the given time only when that slide ends.
 * Update then lowers the timer by frame time until it drops below zero, sets it to 0 and stops.
 * Hide stops the countdown, slides to x 960 and hides the object by scale once that slide ends.
 */
using UnityEngine;

public class MenuBattleTelopBlow : MonoBehaviour
{
	private MenuCommonNumber m_menu_timer = null;
	private bool m_update_timer;

	void Awake()
	{
		if ( m_menu_timer == null) {
			MenuCommonNumber[] ary = GetComponentsInChildren<MenuCommonNumber>();
			foreach (MenuCommonNumber num in ary) {
				// The timer is the first child MenuCommonNumber named blow_timer; if none matches,
				// the field stays null.
				if (num.name == "blow_timer") {
					m_menu_timer = num;
					break;
				}
			}
		}

		transform.localScale = NGUIUtilPos.HideScale;
	}

	void Update()
	{
		if (m_update_timer) {
			m_menu_timer.NumberF = m_menu_timer.NumberF - Time.deltaTime;
			if (m_menu_timer.NumberF < 0) {
				m_menu_timer.Number = 0;
				m_update_timer = false;
			}
		
			m_menu_timer.UpdateNumber(false);
		}
	}

	public void Show(float time)
	{

		TweenPosition tp = GameManager.AddComponentNoDuplication<TweenPosition>(gameObject);
		tp.enabled = false;
		tp.from = new Vector3(-320, transform.localPosition.y, transform.localPosition.z);
		tp.to = new Vector3(320, transform.localPosition.y, transform.localPosition.z);
		tp.method = UITweener.Method.EaseOut;
		tp.duration = 0.3f;
		tp.Reset();
		tp.enabled = true;
		tp.onFinished = delegate(UITweener x) {
			m_menu_timer.NumberF = time;
			m_update_timer = true;
			tp.enabled = false;
		};

		transform.localScale = NGUIUtilPos.ShowScale;
	}

	public void Hide()
	{
		m_update_timer = false;

		TweenPosition tp = GameManager.AddComponentNoDuplication<TweenPosition>(gameObject);
		tp.enabled = false;
		tp.from = transform.localPosition;
		tp.to = new Vector3(960, transform.localPosition.y, transform.localPosition.z);
		tp.method = UITweener.Method.EaseIn;
		tp.duration = 0.3f;
		tp.Reset();
		tp.enabled = true;
		tp.onFinished = delegate(UITweener x) {
			transform.localScale = NGUIUtilPos.HideScale;
			tp.enabled = false;
		};
	}
}
