/*
 * Plays a fade-out by driving a shader threshold over time. Start pushes the mask texture, the
 * fade range and a starting threshold of 1 into the material. Each Update then advances NowSec
 * toward Duration and writes a threshold that shrinks to 0. AnimAlpha rewinds the clock, and
 * because Awake already turns updating on, the fade also runs once without being called.
 */
using UnityEngine;

/// <summary>
/// 消えていく演出
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Texture Alpha Anime")]
public class UITextureAlphaAnime : UITexture {
	// Animation要素
	public  float NowSec{get; private set;}
	public  bool  IsUpdate{get; private set;}

	// フェードするしきい値
	[HideInInspector]
	[SerializeField] private Texture m_TextureAlphaAnime = null;
	[HideInInspector]
	[SerializeField] private float m_fade_range = 0.2f;
	public float FadeRange{
		get{
			return m_fade_range;
		}
		set {
			m_fade_range = value;
			if( mMat != null ) {
				mMat.SetFloat( "_Range", m_fade_range );
			}
		}
	}

	// 演出時間
	[HideInInspector]
	[SerializeField] private float m_duration = 1;
	public float Duration{
		get{
			return m_duration;
		}
		set{
			m_duration = value;
		}
	}

	// 消えていく演出に使うAlpha用テクスチャ
	public Texture maskTexture {
		get { return (m_TextureAlphaAnime != null) ? m_TextureAlphaAnime : null; }
		set {
			m_TextureAlphaAnime = value;
			if( mMat != null ) {
				mMat.SetTexture( "_MaskTex", m_TextureAlphaAnime );
			}
		}
	}

	// 初期化
	void Awake() {
		IsUpdate = true;
	}
	void Start() {
		if( mMat != null ) {
			mMat.SetTexture( "_MaskTex", m_TextureAlphaAnime );
			mMat.SetFloat( "_Range",     m_fade_range );
			mMat.SetFloat( "_Threshould", 1.0f );
		}
	}

	// 消えていく演出を再生
	public void AnimAlpha( float _dutation ) {
		NowSec    = 0;
		m_duration = _dutation;
		IsUpdate   = true;
	}

	void Update() {
		if( ! IsUpdate ) {
			return;
		}

		// The clamp makes rate land on exactly 0 at the end, which is what stops the updates
		// below.
		NowSec = Mathf.Min( NowSec + Time.deltaTime, m_duration );
		float rate = 1.0f - (NowSec / m_duration);

		float thrrhould = CalcThreshould( rate );

		if( mMat != null ) {
			mMat.SetFloat( "_Threshould", thrrhould );
		}

		if( rate <= 0.0f ) {
			IsUpdate = false;
		}
	}

	public float CalcThreshould( float _rate ) {
		// Stretches the rate by 1+range: range 0.2 and rate 0.5 give 0.6, and rate 1 gives 1.2.
		return _rate + m_fade_range * _rate;
	}
}
