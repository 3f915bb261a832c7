/*
 * Each frame copies AlphaOfs onto the child sprite. The collider is enabled only while Alpha is
 * above zero and IsLock is false, so faded-out or locked icons take no touches.
 */
using UnityEngine;

public class FieldMapIcon : MonoBehaviour
{
    public string Id { get; set; }

    private bool m_is_lock = false;
    public bool IsLock { get { return this.m_is_lock; } set { this.m_is_lock = value; } }


    private UISprite m_sprite;
    private float m_alpha = 1.0f;
    public float Alpha { get { return this.m_alpha; } set { this.m_alpha = value; } }
    private float m_alpaOfs = 1.0f;
    public float AlphaOfs{get{ return this.m_alpaOfs;}set{this.m_alpaOfs = value;}}

    void Start()
    {
        this.m_sprite = this.GetComponentInChildren<UISprite>();
    }
	
    // Update is called once per frame
    void Update()
    {
        if (this.m_sprite != null)
        {
            this.m_sprite.alpha = this.m_alpaOfs;
        }

        if (this.collider != null)
        {
            // Alpha decides only hit testing, while the drawn alpha comes from AlphaOfs, so the
            // two can differ.
            bool new_flag = (this.m_alpha > 0.0f) && (!this.m_is_lock);
            if (this.collider.enabled != new_flag)
            {
                this.collider.enabled = new_flag;
            }
        }
    }

}
