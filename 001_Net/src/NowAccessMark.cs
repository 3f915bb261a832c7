/*
 * Animates an access indicator by cycling a sprite name through four frames every 0.4 s. Start
 * waits, one frame at a time, until a child UISprite exists, then registers itself with a
 * NowLoadingMark found under its parent. OnEnable restarts the cycle at the first frame.
 */
using System.Collections;
using UnityEngine;

public class NowAccessMark : MonoBehaviour {

	private float elapsed_rad;
	
	private UISprite loading_sprite;
	private float anim_switch_time = 0.0f;
	private int anim_index = 1;

	IEnumerator Start(){
		while( loading_sprite == null ){
			loading_sprite = GetComponentInChildren< UISprite >();
			yield return null;
		}
		

		var pt = this.transform.parent;
		var now_loading = pt.GetComponentInChildren< NowLoadingMark >();
		
		if( now_loading != null ){
			now_loading.AccessMark = this;
		}
	}
	
	void OnEnable(){
		anim_switch_time = 0.0f;
		anim_index = 1;
		if( loading_sprite != null ){
			loading_sprite.spriteName = "signal_" + anim_index.ToString("00");
		}
	}
	
	void Update(){
		if( loading_sprite == null )
		{
			return;
		}
		
		var dt = Time.deltaTime;
		
		//アクセス中のアニメーション。
		anim_switch_time += dt;
		
		// Frames run 01, 02, 03, 04 and back to 01, and the timer resets to 0 rather than carrying
		// over the extra time.
		if( anim_switch_time > 0.4f )
		{
			anim_switch_time = 0.0f;
			
			anim_index++;

			if (anim_index > 4)
			{
				anim_index = 1;
			}
			
			loading_sprite.spriteName = "signal_" + anim_index.ToString("00");
		}
		
	}
	
	/// <summary>
	/// スプライトのアルファ値を変更
	/// </summary>
	/// <param name="_f">浮動小数点数型</param>
	public void SetAlpha(float _f)
	{
		if( loading_sprite != null )
		{
			loading_sprite.alpha = _f;
		}
	}
}
