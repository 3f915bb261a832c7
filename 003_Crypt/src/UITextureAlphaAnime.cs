/*
 * Drives the material's _Threshould value down over a set duration, alongside a mask texture and a
 * fade range that are also passed to the material. AnimAlpha resets the timer. Update then lowers
 * the threshold each frame until the time runs out and IsUpdate turns false. Awake sets IsUpdate,
 * so a run with the serialized duration starts as soon as the component is live.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Texture Alpha Anime")]
public class UITextureAlphaAnime : UITexture {

    [SerializeField, HideInInspector]
	private Texture		m_TextureAlphaAnime;		// テクスチャ (Alphaアニメ用テクスチャ)

	[SerializeField, HideInInspector]
	private float 		m_fade_range = 0.2f;

	[SerializeField, HideInInspector]
	private float 		m_duration = 1.0f;

	public float		NowSec{ get; private set; }
	public bool			IsUpdate{ get; private set; }

	public float		FadeRange{
		get{ return m_fade_range;}
		set{
			m_fade_range = value;

			if(mMat != null){
				mMat.SetFloat("_Range", m_fade_range);
			}
		}
	}
	
	public float		Duration{
		get{ return m_duration;}
		set{
			m_duration = value;
		}
	}
	
	public Texture maskTexture {
		get {
			return (m_TextureAlphaAnime != null) ? m_TextureAlphaAnime : null;
		}
		set {
			m_TextureAlphaAnime = value;
			if(mMat != null){
				mMat.SetTexture("_MaskTex", m_TextureAlphaAnime);
			}
		}
	}

	void Awake ()
	{
		IsUpdate = true;
	}

	void Start(){

		if(mMat != null){
			mMat.SetTexture("_MaskTex", m_TextureAlphaAnime);
			mMat.SetFloat("_Range", m_fade_range);
			mMat.SetFloat("_Threshould", 1.0f);
		}
	}

	public void AnimAlpha(float _dutation)
	{
		NowSec = 0f;
		m_duration = _dutation;

		IsUpdate = true;
	}
	
	void Update () {

		if(IsUpdate == false) return;

		NowSec = Mathf.Min(NowSec + Time.deltaTime, m_duration);

		float rate = 1f - NowSec / m_duration;

		float threshould = CalcThreshould(rate);

		if(mMat != null){
			mMat.SetFloat("_Threshould", threshould);
		}

		if(rate <= 0f){
			IsUpdate = false;
		}
	}

	public float CalcThreshould(float _rate)
	{
		// Scales the remaining fraction by 1 + fade range. Example: a range of 0.2 gives 1.2 at
		// the start, 0.6 halfway and 0 at the end.
		return _rate + m_fade_range * _rate;
	}
}
