/*
 * Fades this object's TweenAlpha in or out over 0.3 seconds and calls the given action when the
 * fade finishes; Start only waits one second.
 */
using UnityEngine;
using System.Collections;


public class RouletteTest : MonoBehaviour 
{
	private CommonRoulette m_roulette = null;
	// Use this for initialization
	IEnumerator Start () 
	{
		yield return new WaitForSeconds(1.0f);
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	
	private void ShowRoulette(System.Action _dlg) 
	{
		print("ShowRoulette");
		
		TweenAlpha tween_alpha = GetComponent<TweenAlpha>();
		// Disabling, setting range and duration, resetting and then re-enabling restarts the tween
		// from its new start value.
		tween_alpha.enabled = false;
		tween_alpha.from = 0.0f;
		tween_alpha.to = 1.0f;
		tween_alpha.duration = 0.3f;
		tween_alpha.Reset();
		tween_alpha.enabled = true;
		
		// Plain assignment replaces any earlier handler, so only the latest action runs.
		tween_alpha.onFinished = (x) =>
		{
			_dlg();
		};
	}
	
	private void HideRoulette(System.Action _dlg) 
	{
		print("HideRoulette");
		
		TweenAlpha tween_alpha = GetComponent<TweenAlpha>();
		tween_alpha.enabled = false;
		tween_alpha.from = 1.0f;
		tween_alpha.to = 0.0f;
		tween_alpha.duration = 0.3f;
		tween_alpha.Reset();
		tween_alpha.enabled = true;
		
		tween_alpha.onFinished = (x) =>
		{
			_dlg();
		};
	}
}
