/*
 * Shows a left and right page arrow over a scrolling menu and fades each one in or out. Each
 * frame, Update derives whether each arrow is enabled from the scroll rate (only while scrolling
 * is enabled), then steps both sprite alphas toward their targets. LateUpdate then copies the
 * enabled flags onto the button colliders, so a disabled arrow both fades to 0 and stops taking
 * clicks. Clicks are routed to the OnLeftArrowClick or OnRightArrowClick action.
 */
using UnityEngine;


public class MenuSideArrow : MonoBehaviour
{
	[System.Serializable]
	public class Arrow
	{
		public MenuCommonButton	m_Button;
		public UISprite			m_Sprite;
	}


	[SerializeField]
	private Arrow	m_ArrowL;

	[SerializeField]
	private Arrow	m_ArrowR;

	[SerializeField]
	private TweenPosition	m_TweenPositionColor;


	[SerializeField]
	private float	m_FadeTime = 0.2f;


	[SerializeField]
	private float	m_ScreenWidth = 640.0f;

	[SerializeField]
	private float	m_ElementWidth = 320.0f;

	[SerializeField]
	private float	m_PageNum = 2.0f;


	/// <summary>
	/// When false, Update leaves IsEnableLeft and IsEnableRight as set from outside instead of
	/// recomputing them from the scroll rate.
	/// </summary>
	private bool	m_is_enable_scroll = true;

	private bool	m_is_enable_l = true;
	private bool	m_is_enable_r = true;

	/// <summary>
	/// Scroll position as a fraction of the full page width; UpdateScroll multiplies it by
	/// ScreenWidth times PageNum.
	/// </summary>
	private float	m_scroll_rate;
	/// <summary>
	/// Alpha each arrow fades to while enabled; a disabled arrow fades to 0 instead.
	/// </summary>
	private float	m_ofs_alpha_l = 1.0f;
	private float	m_ofs_alpha_r = 1.0f;


	public System.Action	OnLeftArrowClick { get; set; }
	public System.Action	OnRightArrowClick { get; set; }


	public bool IsEnableScroll
	{
		get { return this.m_is_enable_scroll; }
		set { this.m_is_enable_scroll = value; }
	}


	public bool IsEnableLeft
	{
		get { return this.m_is_enable_l; }
		set { this.m_is_enable_l = value; }
	}

	public bool IsEnableRight
	{
		get { return this.m_is_enable_r; }
		set { this.m_is_enable_r = value; }
	}


	public float ScrollRate
	{
		get { return this.m_scroll_rate; }
		set { this.m_scroll_rate = value; }
	}


	/// <summary>
	/// スクリーン幅.
	/// </summary>
	public float ScreenWidth
	{
		get { return this.m_ScreenWidth; }
		set { this.m_ScreenWidth = value; }
	}

	/// <summary>
	/// 要素幅.
	/// </summary>
	public float ElementWidth
	{
		get { return this.m_ElementWidth; }
		set { this.m_ElementWidth = value; }
	}

	/// <summary>
	/// ページ数.
	/// </summary>
	public float PageNum
	{
		get { return this.m_PageNum; }
		set { this.m_PageNum = value; }
	}


	public float OffsetAlphaL
	{
		get { return this.m_ofs_alpha_l; }
		set { this.m_ofs_alpha_l = value; }
	}
	public float OffsetAlphaR
	{
		get { return this.m_ofs_alpha_r; }
		set { this.m_ofs_alpha_r = value; }
	}


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (this.IsEnableScroll) {
			this.UpdateScroll();
		}

		// The step is a fixed per-call amount, not based on Time.deltaTime: with m_FadeTime 0.2
		// each call adds or removes about 0.167 alpha, so a full fade from 0 to 1 takes six calls.
		this.UpdateAlpha(0.033333335f / this.m_FadeTime);	// m_FadeTimeに合わせて加算/減算.
	}

	void LateUpdate()
	{
		// Writes the collider state only when it differs from the flag, so both colliders follow
		// whatever flags Update or outside code left this frame.
		if (this.m_ArrowL.m_Button.collider.enabled != this.IsEnableLeft) {
			this.m_ArrowL.m_Button.collider.enabled =  this.IsEnableLeft;
		}
		if (this.m_ArrowR.m_Button.collider.enabled != this.IsEnableRight) {
			this.m_ArrowR.m_Button.collider.enabled = this.IsEnableRight;
		}
	}


	/// <summary>
	/// スクロール率から左右の矢印の有効状態を反映.
	/// </summary>
	public void UpdateScroll()
	{
		// Worked example with ScreenWidth 640, PageNum 2 and ElementWidth 320: page_width is 1280;
		// a rate of 0.5 gives x 640, enabling both arrows since 640 > 160 and 640 < 960; a rate of
		// 0 disables the left arrow, and a rate of 0.8 (x 1024) disables the right one.
		float	page_width = this.m_ScreenWidth * this.m_PageNum;

		float	x = this.m_scroll_rate * page_width;

		this.IsEnableLeft = (x > this.m_ElementWidth * 0.5f);
		this.IsEnableRight = (x < page_width - this.m_ElementWidth);
	}


	public void UpdateAlpha(float _add_val = 1.0f)
	{
		// The RGB of both sprites is copied from the local position of the TweenPosition's
		// transform, x to red, y to green and z to blue, so animating that tween animates the
		// arrow colour; alpha is left alone here.
		Color	color_l = this.m_ArrowL.m_Sprite.color;

		color_l.r = this.m_TweenPositionColor.transform.localPosition.x;
		color_l.g = this.m_TweenPositionColor.transform.localPosition.y;
		color_l.b = this.m_TweenPositionColor.transform.localPosition.z;

		this.m_ArrowL.m_Sprite.color = color_l;

		Color	color_r = this.m_ArrowR.m_Sprite.color;

		color_r.r = this.m_TweenPositionColor.transform.localPosition.x;
		color_r.g = this.m_TweenPositionColor.transform.localPosition.y;
		color_r.b = this.m_TweenPositionColor.transform.localPosition.z;

		this.m_ArrowR.m_Sprite.color = color_r;



		float	alpha_l = this.m_ofs_alpha_l;
		if (!this.m_is_enable_l) {
			alpha_l = 0.0f;
		}

		// Moves the alpha toward its target by at most _add_val and clamps at the target so it
		// never overshoots; the default step of 1 reaches any target in one call.
		if (this.m_ArrowL.m_Sprite.alpha < alpha_l) {
			this.m_ArrowL.m_Sprite.alpha = Mathf.Min(this.m_ArrowL.m_Sprite.alpha + _add_val, alpha_l);
		}
		else if (this.m_ArrowL.m_Sprite.alpha > alpha_l) {
			this.m_ArrowL.m_Sprite.alpha = Mathf.Max(this.m_ArrowL.m_Sprite.alpha - _add_val, alpha_l);
		}


		float	alpha_r = this.m_ofs_alpha_r;
		if (!this.m_is_enable_r) {
			alpha_r = 0.0f;
		}

		if (this.m_ArrowR.m_Sprite.alpha < alpha_r) {
			this.m_ArrowR.m_Sprite.alpha = Mathf.Min(this.m_ArrowR.m_Sprite.alpha + _add_val, alpha_r);
		}
		else if (this.m_ArrowR.m_Sprite.alpha > alpha_r) {
			this.m_ArrowR.m_Sprite.alpha = Mathf.Max(this.m_ArrowR.m_Sprite.alpha - _add_val, alpha_r);
		}
	}


	// ---------------------------------------------
	// callback
	// ---------------------------------------------

	private void OnArrowClick(GameObject _obj)
	{
		// The clicked object is matched against each arrow's button GameObject; a click from
		// anything else, or with no handler set, does nothing.
		if (_obj == this.m_ArrowL.m_Button.gameObject) {
			if (this.OnLeftArrowClick != null) this.OnLeftArrowClick();
		}
		else if (_obj == this.m_ArrowR.m_Button.gameObject) {
			if (this.OnRightArrowClick != null) this.OnRightArrowClick();
		}
	}
}
