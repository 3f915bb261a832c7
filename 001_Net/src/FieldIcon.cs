/*
 * Fades a child UISprite toward a target alpha each time UpdateIcon is called with the current map
 * scale. At or above _max_scale_in the alpha steps toward MaxAlpha. Below _max_scale_out it steps
 * toward zero, and the sprite is disabled once it reaches zero.
 */
using UnityEngine;

public class FieldIcon : MonoBehaviour
{
	private UISprite m_sprite;


    private float m_max_alpha = 1.0f;
    public float MaxAlpha { get { return this.m_max_alpha; } set { this.m_max_alpha = value; } }



	private void Awake()
	{
		this.m_sprite = this.gameObject.GetComponentInChildren<UISprite>();
	}


	public void UpdateIcon(float _now_scale, float _add_fade,
			float _min_scale_in, float _min_scale_out,
			float _max_scale_in, float _max_scale_out)
	{
		if (this.m_sprite != null)
		{

			// Between _max_scale_out and _max_scale_in neither branch runs, so the alpha holds.
			// For example, alpha 0.8 with fade 0.3 and MaxAlpha 1 becomes 1.0.
			if (_now_scale >= _max_scale_in)
			{
				if (this.m_sprite.alpha < this.m_max_alpha)
				{
					this.m_sprite.alpha = Mathf.Min(this.m_sprite.alpha + _add_fade, this.m_max_alpha);
					if (this.m_sprite.alpha > 0.0f)
					{
						this.m_sprite.enabled = true;
					}
				}
				else
				{
					this.m_sprite.alpha = Mathf.Max(this.m_sprite.alpha - _add_fade, this.m_max_alpha);
				}
			}
			if (_now_scale < _max_scale_out)
			{

				if (this.m_sprite.alpha > 0.0f)
				{
					this.m_sprite.alpha = Mathf.Max(this.m_sprite.alpha - _add_fade, 0.0f);
					if (this.m_sprite.alpha <= 0.0f)
					{
						this.m_sprite.enabled = false;
					}

				}
				else
				{
					this.m_sprite.alpha = Mathf.Min(this.m_sprite.alpha + _add_fade, 0.0f);
				}
			}
		}
	}
}
