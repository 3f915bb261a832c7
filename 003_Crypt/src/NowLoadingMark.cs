/*
 * Animates the loading spinner and an optional smaller online indicator. Start is a coroutine that
 * polls each frame until a child UISprite appears, then lowers the mark by 24 units and clones
 * that sprite at 0.65 scale to serve as the indicator. Update turns the mark 30 degrees in steps
 * and shows the clone only while SetOnline(true) is in effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NowLoadingMark : MonoBehaviour {

	float	elapsed_rad;

	UISprite loading_sprite = null;
	UISprite loading_sprite_net = null;
	bool online_loading = false;
	Vector3 local_pos;

	// Use this for initialization
	IEnumerator Start () {
		local_pos = transform.localPosition;
		while( loading_sprite == null ) {
			loading_sprite = GetComponentInChildren<UISprite>() as UISprite;
			yield return null;
		}
		transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y-24, transform.localPosition.z );
		// The clone is made only when the sprite is on a child object; otherwise there is no
		// indicator, and SetOnline changes nothing visible.
		if( loading_sprite.gameObject != gameObject ) {
			var go = Object.Instantiate( loading_sprite.gameObject ) as GameObject;
			go.transform.parent = loading_sprite.transform.parent;
			go.transform.localScale = loading_sprite.transform.localScale * 0.65f;
			go.transform.localPosition = loading_sprite.transform.localPosition;
			loading_sprite_net = go.GetComponentInChildren<UISprite>();
		}
	}

	// Loading animation
	void Update () {

		float	update_time;

		update_time = Time.deltaTime;
		// Frame time is raised to at least 1/30 s, so every frame counts as at least about 0.0333
		// s. At 60 fps a step happens every 12 frames (0.2 s) rather than every 0.4 s.
		if (update_time < 0.033333335f) {
			update_time = 0.033333335f;
		}

		// Rotate loading mark in steps
		elapsed_rad += (float)( update_time);
		if (elapsed_rad >= 0.4f) {
			// Subtracting instead of zeroing keeps the leftover time for the next step.
			elapsed_rad -= 0.4f;
			transform.Rotate(new Vector3(0, 0, 1), 30);
		}

		if( loading_sprite != null ) {
			loading_sprite.color = new Color(1f, 1f, 1f);
			if( loading_sprite_net != null ) {
				// The indicator's alpha is applied every frame, so a SetOnline change shows on the
				// next Update.
				if( online_loading ) {
					loading_sprite_net.alpha = 1f;
					loading_sprite_net.color = new Color(1f, 1f, 1f);
				} else {
					loading_sprite_net.alpha = 0f;
				}
			}
		}

	}

	public void SetOnline( bool _on ) {
		online_loading = _on;
	}
}
