/*
 * Cross effect that sits under a parent at a given local position at depth -3, slightly apart from
 * the bomb effect's -4. Once EffectEnd sets m_step to 1, the next Update destroys the whole
 * GameObject.
 */
using UnityEngine;

public class PuzzleEffectCross : MonoBehaviour {
    public TweenScale m_tween_scl;
    public TweenAlpha m_tween_alp;
    public UISprite m_sprite;

	// Use this for initialization
	public void Awake () {
	}
	
	// Update is called once per frame
	public void Update () {
        switch( m_step ) {
        case 0:
            break;
        case 1:
            GameObject.Destroy( gameObject );
            break;
        }
	}

    public void Setup( Vector2 _pos, GameObject _parent ) {
        m_base_pos = _pos;

        transform.parent = _parent.transform;
        transform.localPosition = new Vector3( m_base_pos.x, m_base_pos.y, -3.0f);
    }

    public void EffectEnd() {
        m_step = 1;
    }

    private int m_step = 0;
    private Vector3 m_base_pos = Vector3.zero;
}
