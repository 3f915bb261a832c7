/*
 * Animates the loading spinner and an optional access indicator. Start records the local position,
 * then polls once per frame until a child UISprite exists. Update turns the mark 30 degrees for
 * every 0.4 accumulated seconds. The access mark is assigned through AccessMark and toggled by
 * SetOnline. It shows at full alpha while online; after going offline it fades over the last half
 * of a one-second countdown and then deactivates.
 */
using UnityEngine;

/// <summary>
/// NowLoading用ローディングマーク管理コンポーネント
/// </summary>
public class NowLoadingMark : MonoBehaviour {
    private float elapsed_rad = 0.0f;

    private UISprite loading_sprite = null;
    private UISprite loading_sprite_net = null;

    private bool online_loading = false;

    private Vector3 local_pos;

    // Use this for initialization
    private System.Collections.IEnumerator Start () {
        // ネットマークの位置.
        this.local_pos = transform.localPosition;
        // ローディングマークのスプライト取得.
        while ( loading_sprite == null ) {
            loading_sprite = GetComponentInChildren<UISprite>();
            yield return null;
        }
    }
	
	// Update is called once per frame
	private void Update () {
        float elapsed = Time.deltaTime;
        // Frame time is floored at 1/30 s. At 60 fps each frame still counts as 1/30, so the 0.4 s
        // step fires every 12 frames, which is 0.2 s of real time.
        if ( elapsed < ( 1.0f / 30.0f ) ) {
            elapsed = ( 1.0f / 30.0f );
        }
        elapsed_rad += elapsed;
        if ( elapsed_rad >= 0.4f ) {
            elapsed_rad -= 0.4f;
            transform.Rotate( new Vector3( 0, 0, 1 ), 30.0f );
        }
        // The access mark is driven only after Start has found the spinner sprite.
        if ( loading_sprite != null ) {
            loading_sprite.color = new Color( 1.0f, 1.0f, 1.0f );
            if ( access_mark != null ) {
                if ( online_loading ) {
                    if ( ! ( access_mark.gameObject.activeSelf ) ) {
                        access_mark.gameObject.SetActive( true );
                        access_mark.SetAlpha( 1.0f );
                    }
                } else {
                    if( access_mark.gameObject.activeSelf ) {
                        access_off_remain -= elapsed;
                        // Alpha is the remaining time doubled and clamped to 0..1. A remaining 1.0
                        // or 0.5 gives 1, 0.25 gives 0.5, and a negative value gives 0, after
                        // which the mark is deactivated.
                        access_mark.SetAlpha( access_off_remain < 0.0f ? 0.0f : ( access_off_remain * 2.0f > 1.0f ? 1.0f : access_off_remain * 2.0f ) );
                        if ( access_off_remain < 0.0f ) {
                            access_mark.gameObject.SetActive( false );
                        }
                    }
                }
            }
        }
	}

    public void SetOnline( bool _on ) {
        online_loading = _on;
        // The one-second countdown resets only when a mark is assigned and the mark is being
        // turned off.
        if ( access_mark != null && !_on ) {
            access_off_remain = 1.0f;
        }
    }

    private NowAccessMark access_mark;
    private float access_off_remain = 0.0f;
    public NowAccessMark AccessMark {
        set {
            access_mark = value;
        }
    }
}
