/*
 * Applies a bloom and soft-focus post effect to the camera image. On the first rendered frame it
 * creates four temporary textures, two at half and two at quarter of the screen or target size.
 * Each frame after that it downsamples the frame and blurs it vertically then horizontally at half
 * size and again at quarter size. It then blends the quarter-size result with the original frame
 * in one shader pass. When a DepthOfFieldEffect sits on the same object and the debug flag is set,
 * it downsamples with that component's material and blends with pass 5; if CheckResources fails,
 * the frame is copied through unchanged.
 */
using UnityEngine;

[AddComponentMenu("Image Effects/BloomAndSoftfocus")]
[RequireComponent (typeof(Camera))]
[ExecuteInEditMode]
public class BloomAndSoftFocus : PostEffectsBase
{

public enum BloomQuality
{
Cheap = 0,
High = 1,
}
/// <summary>
/// Each member's value is the bloom shader pass that does the final blend: Screen uses pass 2 and
/// Add uses pass 3, through the cast in OnRenderImage.
/// </summary>
public enum BloomScreenBlendMode
	{
		Screen = 2, 
		Add = 3,
	}

public enum HDRBloomMode
{
Auto = 0,
On = 1,
Off = 2,
}

[SerializeField]
private bool useSharedBlur=true;


[SerializeField]
private BloomScreenBlendMode m_screenBlendMode = BloomScreenBlendMode.Screen;
public BloomScreenBlendMode ScreenBlendMode {
	get{ return m_screenBlendMode;}
	set{ m_screenBlendMode = value;}
}

[SerializeField]
private float m_blurSpread = 1.7f;
public float BlurSpread {
	get {return m_blurSpread;}
	set{m_blurSpread=value;}
}

[SerializeField]
private float m_bloomIntensity = 2.0f;
public float BloomIntensity {
	get{ return m_bloomIntensity;}
	set{m_bloomIntensity=value;}
}

[SerializeField]
private float m_bloomThreshhold = 0.5f;
public float BloomThreshhold {
	get{return m_bloomThreshhold;}
	set{ m_bloomThreshhold = value;}
}


[SerializeField]
Color m_bloomThreshholdColor=Color.white;
public Color BloomThreshholdColor{
	get{return m_bloomThreshholdColor;}
	set{m_bloomThreshholdColor=value;}
}

[SerializeField]
private Shader m_bloomShader;
public Shader BloomShader{
	get {return m_bloomShader;}
	set{ m_bloomShader=value;}
}

/// <summary>
/// CheckResources builds this from m_bloomShader, and Dispose destroys it.
/// </summary>
private Material m_bloomMaterial;

private RenderTexture m_blurRenTexWork1;
private RenderTexture m_blurRenTex1;
private RenderTexture m_blurRenTexWork2;
private RenderTexture m_blurRenTex2;

private int m_blur_width;
private int m_blur_height;
/// <summary>
/// Set after the first allocation, so the blur sizes stay as they were on that first frame even if
/// the resolution changes later.
/// </summary>
private bool m_isCreatedRenderTarget;


[SerializeField]
Vector2 m_softFocusOffsets=new Vector2(4.0f,4.0f);
public Vector2 SoftFocusOffsets{
	get{return m_softFocusOffsets;}
	set{ m_softFocusOffsets=value;}
}

[SerializeField]
float m_softFocusIntensity=0.2f;

public float SoftFocusIntensity{
	get {return m_softFocusIntensity;}
	set{ m_softFocusIntensity=value;}
}

protected override bool CheckResources()
{
	m_bloomMaterial=CheckShaderAndCreateMaterial(m_bloomShader,m_bloomMaterial);
	// Unity's bool conversion is false for a null or destroyed material, and OnRenderImage then
	// copies the frame through.
	return (m_bloomMaterial );

}

void Start()
{
	CheckResources();
	// This assignment replaces any depth texture flags already on the camera.
	camera.depthTextureMode=DepthTextureMode.Depth;

}

/// <summary>
/// These textures came from GetTemporary, so they go back through ReleaseTemporary. Each field is
/// set to null so a second call skips it.
/// </summary>
void Dispose()
{
      if(m_bloomMaterial){
		DestroyImmediate(m_bloomMaterial) ;
		m_bloomMaterial=null;
	}
	if(m_blurRenTexWork1){
		RenderTexture.ReleaseTemporary(m_blurRenTexWork1);
		m_blurRenTexWork1=null;
	}
	if(m_blurRenTex1){
        RenderTexture.ReleaseTemporary(m_blurRenTex1);
        m_blurRenTex1=null;
    }
    if(m_blurRenTexWork2){
		RenderTexture.ReleaseTemporary(m_blurRenTexWork2);
		m_blurRenTexWork2=null;
	}
    if(m_blurRenTex2){
        RenderTexture.ReleaseTemporary(m_blurRenTex2);
        m_blurRenTex2=null;
    }
}

void OnDestroy()
{
	Dispose();

}


void CheckAndCreateRenderTarget()
{
    if(!m_isCreatedRenderTarget)
    {
		// ブラー描画は設定時の解像度の半分。
		m_blur_width=Screen.width;
		m_blur_height=Screen.height;
		if(camera.targetTexture!=null){
			m_blur_width=camera.targetTexture.width;
			m_blur_height=camera.targetTexture.height;
		}
		// For example, a 1920x1080 screen gives 960x540 for the first blur level and 480x270 for
		// the second.
		m_blur_width>>=1;
		m_blur_height>>=1;
		
		RenderTextureFormat format=RenderTextureFormat.Default;

		if(!m_blurRenTexWork1){
			m_blurRenTexWork1=RenderTexture.GetTemporary(m_blur_width,m_blur_height,0,format);
		}
		if(!m_blurRenTex1){
			m_blurRenTex1=RenderTexture.GetTemporary(m_blur_width,m_blur_height,0,format);
		}
		if(!m_blurRenTexWork2){
			m_blurRenTexWork2=RenderTexture.GetTemporary(m_blur_width>>1,m_blur_height>>1,0,format);
		}
		if(!m_blurRenTex2){
			m_blurRenTex2=RenderTexture.GetTemporary(m_blur_width>>1,m_blur_height>>1,0,format);
		}
		
		m_isCreatedRenderTarget=true;
		
	}
    
}

void OnRenderImage(RenderTexture source, RenderTexture destination)
{
 
    if(CheckResources()==false)
	{
		Graphics.Blit(source,destination);
		return;

	}
	CheckAndCreateRenderTarget();

	// get DepthOfFieldEffect-component. 
	DepthOfFieldEffect dof_param=GetComponent<DepthOfFieldEffect>();
	if(dof_param){
		// if it is disabled,then enable and disable
		// ( to create RenderTexture on DepthOfFieldEffect-component )
		dof_param.enabled=true;
		dof_param.enabled=false;
	}
	RenderTexture blur_source=m_blurRenTex2;

	// 共有ブラーか。
	if(useSharedBlur && dof_param && dof_param && dof_param.enabled )
	{
		// use the RenderTexture of DepthOfFieldEffect
		blur_source=dof_param.BlurTexture2;
	
	}

	// DepthOfFieldを利用してないか。
	if(blur_source==m_blurRenTex2){

		// With the DoF path, the DoF material's pass 3 (ScaleDownWithDepth) does the downsample,
		// using the component's current Param. Otherwise bloom pass 4 does it.
		if(DebugParam.PostEffectEnableDoF && dof_param){
			dof_param.Material.SetVector("_DofParam",dof_param.Param);
			Graphics.Blit(source,m_blurRenTex1, dof_param.Material,3);
			
		}else{
			Graphics.Blit(source,m_blurRenTex1, m_bloomMaterial,4);
		}

		// １回目。
		float brightSpread=BlurSpread;
		// Offsets are in UV units: one texel times BlurSpread. At 540 rows that is 1.7/540 ≈
		// 0.0031. The vertical step goes through the work texture and the horizontal step writes
		// back into m_blurRenTex1.
		float pixelOffset=1.0f/m_blur_height;
		m_bloomMaterial.SetVector("_BloomOffsets",new Vector4(0.0f,brightSpread * pixelOffset,0.0f,0.0f));
		Graphics.Blit(m_blurRenTex1,m_blurRenTexWork1,m_bloomMaterial,1);

		pixelOffset=1.0f/m_blur_width;
		m_bloomMaterial.SetVector("_BloomOffsets",new Vector4(brightSpread * pixelOffset,0.0f,0.0f,0.0f));
		Graphics.Blit(m_blurRenTexWork1,m_blurRenTex1,m_bloomMaterial,1);

		// ２回目。
		pixelOffset=1.0f/(m_blur_height>>1);
		m_bloomMaterial.SetVector("_BloomOffsets",new Vector4(0.0f,brightSpread * pixelOffset,0.0f,0.0f));
		Graphics.Blit(m_blurRenTex1,m_blurRenTexWork2,m_bloomMaterial,1);

		pixelOffset=1.0f/(m_blur_width>>1);
		m_bloomMaterial.SetVector("_BloomOffsets",new Vector4(brightSpread * pixelOffset,0.0f,0.0f,0.0f));
		Graphics.Blit(m_blurRenTexWork2,m_blurRenTex2,m_bloomMaterial,1);


	}
		
	m_bloomMaterial.SetTexture("_ColorBuffer",source);
	m_bloomMaterial.SetFloat("_BloomIntensity",m_bloomIntensity);
	// The scalar scales every channel of the color: 0.5 times white gives (0.5, 0.5, 0.5, 0.5).
	m_bloomMaterial.SetColor("_BloomThreshhold",m_bloomThreshhold*m_bloomThreshholdColor);
	// Offsets are given in pixels and turned into UV by the screen size: 4/1920 ≈ 0.0021.
	m_bloomMaterial.SetVector("_SoftfocusOffset",new Vector4(m_softFocusOffsets.x/Screen.width,m_softFocusOffsets.y/Screen.height,0,0));
	m_bloomMaterial.SetFloat("_SoftFocusIntensity",m_softFocusIntensity);

	// Dof上のブラーテクスチャ
	m_bloomMaterial.SetTexture("_DofTexture1",m_blurRenTex1);

	BloomScreenBlendMode screenBlendMode=ScreenBlendMode;
	int pass=(int)screenBlendMode;

      // blur_source is the main input of the blend. The original frame reaches the shader as
      // _ColorBuffer.
      if(DebugParam.PostEffectEnableDoF && dof_param){
		Graphics.Blit(blur_source, destination, m_bloomMaterial, 5);
	}else{
		
		Graphics.Blit(blur_source, destination, m_bloomMaterial, pass);

	}
}


}
