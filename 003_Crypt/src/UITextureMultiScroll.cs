/*
 * Draws one quad carrying three UV sets: the main texture, an added texture and a mask. The first
 * two scroll at their own speeds. Update advances the scroll offsets and marks the widget changed.
 * OnFill rebuilds the quad, cropped by the fill amount and direction. The delegate set in Awake
 * then moves the add UVs into the second UV buffer and the mask UVs into the normals buffer,
 * reading the lists OnFill last filled.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Texture Multi Scroll")]
public class UITextureMultiScroll : UITexture
{
	public enum FillDirection{
		Horizontal,
		Vertical,
	}

	[SerializeField, HideInInspector]
	private Texture		m_TextureAdd;		// テクスチャ

	[SerializeField, HideInInspector]
	private Rect		m_RectAdd;		// UV

	[SerializeField, HideInInspector]
	private Texture		m_TextureMask;		// テクスチャ

	[SerializeField, HideInInspector]
	private Rect		m_RectMask;		// UV

	[HideInInspector, SerializeField] Vector2		m_VelBase = Vector2.zero;
	[HideInInspector, SerializeField] Vector2		m_VelAdd = Vector2.zero;
	
	[HideInInspector, SerializeField] private FillDirection mFillDirection = FillDirection.Horizontal;
	[HideInInspector, SerializeField] private bool			mInvert = false;

	[SerializeField, HideInInspector]
	private float 		mFillAmount = 1f;

	/// <summary>
	/// Accumulated scroll offsets in UV units, used as the UV rect origins in OnFill.
	/// </summary>
	private Vector2		m_uv_ofs_base = Vector2.zero;
	private Vector2		m_uv_ofs_add = Vector2.zero;
	
	private BetterList<Vector2>	m_uv_add = new BetterList<Vector2>();
	private BetterList<Vector2>	m_uv_mask = new BetterList<Vector2>();

	public Texture addTexture {
		get {
			return (m_TextureAdd != null) ? m_TextureAdd : null;
		}
		set {
			m_TextureAdd = value;
			mMat.SetTexture("_AddTex", m_TextureAdd);
		}
	}
	
	public Texture maskTexture {
		get {
			return (m_TextureMask != null) ? m_TextureMask : null;
		}
		set {
			m_TextureMask = value;
			mMat.SetTexture("_MaskTex", m_TextureMask);
		}
	}
	
	public Rect uvRectAdd{
		get{
			return m_RectAdd;
		}
		set{
			m_RectAdd = value;
		}
	}
	
	public Rect uvRectMask{
		get{
			return m_RectMask;
		}
		set{
			m_RectMask = value;
		}
	}
	
	public Vector2	velBase{
		get{ return m_VelBase;}
		set{ m_VelBase = value;}
	}

	public Vector2	velAdd{
		get{ return m_VelAdd;}
		set{ m_VelAdd = value;}
	}
	
	public FillDirection fillDirection{
		get{ return mFillDirection;}
		set{ mFillDirection = value;}
	}

	public float fillAmount{
		get{ return mFillAmount;}
		set{ mFillAmount = value;}
	}
	
	public bool invert{
		get{ return mInvert;}
		set{ mInvert = value;}
	}

	void Awake()
	{
		// No MT用の描画関数へのデリゲートを設定
		WriteToBuffersDelg = WriteToBuffers_MultiTexture;
	}
	
	void Start(){
		
		if(mMat != null){
			mMat.SetTexture("_AddTex", m_TextureAdd);
			mMat.SetTexture("_MaskTex", m_TextureMask);
		}
	}

	void Update () {
		
		// 更新
		Vector2 v = Vector2.zero;

		// スクロール
		v.x = m_VelBase.x / mainTexture.width;
		v.y = m_VelBase.y / mainTexture.height;

		m_uv_ofs_base += v * Time.deltaTime;

		if( m_TextureAdd != null )
		{
			// The add offset only advances while an add texture is assigned.
			v.x = m_VelAdd.x / m_TextureAdd.width;
			v.y = m_VelAdd.y / m_TextureAdd.height;

			m_uv_ofs_add += v * Time.deltaTime;
		}

		MarkAsChangedLite();
	}

	// OnFill (override from NGUI)
	override public void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols) 
	{
		// 毎回クリアしないと残った値が邪魔になる
		m_uv_add.Clear();
		m_uv_mask.Clear();

		// Fill shrinks only the chosen axis. Example: horizontal at 0.4 draws x 0..0.4, or 0.6..1
		// when inverted; vertical at 0.4 draws y -1..-0.6, or -0.4..0 when inverted.
		Vector2 scalewh  = new Vector2(mFillDirection == FillDirection.Horizontal ? mFillAmount : 1f, mFillDirection == FillDirection.Vertical ? mFillAmount : 1f);
		Rect	drawrect = new Rect(mInvert ? (1f - scalewh.x) : 0f, mInvert ? -scalewh.y : -1f, scalewh.x, scalewh.y);

		// スクリーンに表示される四角は drawrect で固定
		verts.Add(new Vector3(drawrect.xMax, drawrect.yMax));
		verts.Add(new Vector3(drawrect.xMax, drawrect.yMin));
		verts.Add(new Vector3(drawrect.xMin, drawrect.yMin));
		verts.Add(new Vector3(drawrect.xMin, drawrect.yMax));

		// Base - FillAmountに応じてUV値を調整して歯抜けにする。
		Rect r_base = new Rect(m_uv_ofs_base.x, m_uv_ofs_base.y, mRect.width * scalewh.x, mRect.height * scalewh.y);

		uvs.Add(new Vector2(r_base.xMax, r_base.yMax));
		uvs.Add(new Vector2(r_base.xMax, r_base.yMin));
		uvs.Add(new Vector2(r_base.xMin, r_base.yMin));
		uvs.Add(new Vector2(r_base.xMin, r_base.yMax));

		// Add - FillAmountに応じてUV値を調整して歯抜けにする。
		Rect r_add  = new Rect(m_uv_ofs_add.x, m_uv_ofs_add.y, m_RectAdd.width * scalewh.x, m_RectAdd.height * scalewh.y);

		m_uv_add.Add(new Vector2(r_add.xMax, r_add.yMax));
		m_uv_add.Add(new Vector2(r_add.xMax, r_add.yMin));
		m_uv_add.Add(new Vector2(r_add.xMin, r_add.yMin));
		m_uv_add.Add(new Vector2(r_add.xMin, r_add.yMax));

		// Mask - FillAmountに応じてUV値を調整して歯抜けにする。
		Rect r_mask  = new Rect(0, 0, m_RectMask.width * scalewh.x, m_RectMask.height * scalewh.y);

		m_uv_mask.Add(new Vector2(r_mask.xMax, r_mask.yMax));
		m_uv_mask.Add(new Vector2(r_mask.xMax, r_mask.yMin));
		m_uv_mask.Add(new Vector2(r_mask.xMin, r_mask.yMin));
		m_uv_mask.Add(new Vector2(r_mask.xMin, r_mask.yMax));

		// 全てのUVマッピング方法共通
		cols.Add(color);
		cols.Add(color);
		cols.Add(color);
		cols.Add(color);
	}

	// No MT向けにVBOを書き換えます。
	void WriteToBuffers_MultiTexture(BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Vector2> u1, BetterList<Color> c, BetterList<Vector3> n, BetterList<Vector4> t)
	{
		// Clearing first leaves these channels holding only the corners from the last OnFill.
		u1.Clear ();
		n.Clear ();

		int i, imax;
		
		// Add用 uv
		for(i = 0, imax = m_uv_add.size; i < imax; ++i){
			u1.Add(m_uv_add[i]);
		}
		
		// Mask用 uv
		for(i = 0, imax = m_uv_add.size; i < imax; ++i){
			// Mask UVs travel in the normals buffer, widened to Vector3 with z set to 0.
			n.Add(m_uv_mask[i]);
		}
	}
}
