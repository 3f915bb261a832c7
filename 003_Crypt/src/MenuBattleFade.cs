/*
 * Fades the color of a child UITexture's material, where a rate scales m_color's alpha. Fade
 * records the current rate as the start plus a target; Update then advances time each frame,
 * writes the blended alpha and deactivates the object once a fade has ended at rate 0 or below.
 * SetRate jumps straight to a rate.
 */
using UnityEngine;

public class MenuBattleFade : MonoBehaviour
{
	[SerializeField] private Color m_color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );

	private float m_nowTime = 0.0f;
	private float m_fadeTime = 0.0f;

	private float m_baseRate = 1.0f;
	private float m_nextRate = 0.0f;

	private UITexture m_texture = null;
	

	public bool IsFading()
	{
		return ( m_nowTime < m_fadeTime );
	}

	/// <summary>
	/// Linear blend from m_baseRate to m_nextRate by elapsed fraction; example: fading 1 to 0 over
	/// 0.5 s gives 0.5 at 0.25 s, and a zero fade time returns m_nextRate directly.
	/// </summary>
	public float GetRate()
	{
		float rate = 1.0f;
		if( m_fadeTime > 0 ) {
			rate = m_nowTime / m_fadeTime;
		}
		float diff = m_nextRate - m_baseRate;
		float nowRate = diff*rate + m_baseRate;
		return nowRate;
	}

	public void SetRate( float _rate )
	{
		m_nowTime = 0.0f;
		m_fadeTime = 0.0f;
		m_baseRate = m_nextRate = _rate;
		this.gameObject.SetActive( true );

		if( m_texture != null ) {
			Color color = m_color;
			color.a *= _rate;
			UpdateColor( color );
		}
	}

	public void SetTexture( Texture _tex )
	{
		if( m_texture != null ) {
			m_texture.mainTexture = _tex;
		}
	}

	public void Fade( float _time, float _rate )
	{
		// Starting from GetRate lets a new fade begin part-way through a running one without a
		// jump.
		m_baseRate = GetRate();
		m_nextRate = _rate;

		m_nowTime = 0.0f;
		m_fadeTime = _time;

		this.gameObject.SetActive( true );
	}

	public void FadeIn( float _time )
	{
		this.Fade( _time, 1.0f );
	}

	public void FadeOut( float _time )
	{
		this.Fade( _time, 0.0f );
	}


	// 開始時処理
	void Start ()
	{
		m_texture = this.GetComponentInChildren< UITexture >();

		SetTexture( null );
	}

	void Update ()
	{
		m_nowTime += Time.deltaTime;
		if( m_nowTime > m_fadeTime ) {
			m_nowTime = m_fadeTime;
		}

		float rate = this.GetRate();

		if( m_texture != null ) {
			Color color = m_color;
			color.a *= rate;
			UpdateColor( color );

			if( ( !IsFading() ) && ( rate <= 0.0f ) ) {
				gameObject.SetActive( false );
			}
		}
	}

	void UpdateColor( Color _clr )
	{
		if( m_texture.material != null ) {
			m_texture.material.SetColor( "_Color", _clr );
		}
	}
}
