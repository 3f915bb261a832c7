/*
 * Applies a depth-of-field post effect. On the first frame it takes half- and quarter-size
 * textures based on the source size. Each frame it downsamples the source with a depth-aware pass,
 * blurs vertically then horizontally at both sizes, and blends the source with both blur levels
 * using _DofParam. The blur textures, the material and Param are public, so another component can
 * reuse this component's blur or downsample. All of this work is skipped when use_dof is false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent (typeof(Camera))]
public class DepthOfFieldEffect : PostEffectsBase {

/// <summary>
/// These values are the shader pass indices given to Graphics.Blit.
/// </summary>
public enum DofPass{
	ScaleDown=0,
	Blur=1,
	Blend=2,
	ScaleDownWithDepth=3,
}

[SerializeField]
float m_DofSpread=1.5f;

private RenderTexture m_DofRenTex1;
private RenderTexture m_DofRenTex2;
private RenderTexture m_DofWorkRenTex;
private RenderTexture m_DofWorkRenTex2;

private Material m_dofMaterial;
[SerializeField]
private Shader m_dofShader;
/// <summary>
/// BlurTexture1 is half size and BlurTexture2 is quarter size. Both are null until the first
/// OnRenderImage and again after Dispose.
/// </summary>
public RenderTexture BlurTexture1{ get{ return m_DofRenTex1;}}
public RenderTexture BlurTexture2{get{return m_DofRenTex2;}}

public Material Material{get{return m_dofMaterial;}}

[SerializeField]
private Transform focalTransform;

[SerializeField]
private float focalLength=10.0f;

[SerializeField]
public float focalSize=0.05f;

[SerializeField]
public float aperture=11.5f;

private int m_dof_width;
private int m_dof_height;
private bool m_renderTargetCreated;

/// <summary>
/// Same layout as the _DofParam built in OnRenderImage: x is 1, y is focalSize, z is aperture/10
/// (11.5 gives 1.15), and w is the focal depth, but without the clamping done there.
/// </summary>
public Vector4 Param{get{
		return new Vector4(1.0f,focalSize,aperture/10.0f,
		                   (focalTransform) ? camera.WorldToViewportPoint(focalTransform.position).z/camera.farClipPlane:FocalDistance01(focalLength));
	}}


// プロパティ設定

    bool use_dof = true;






/// <summary>
/// Returns false only when use_dof is on and no material could be made from m_dofShader.
/// </summary>
protected override bool CheckResources()
{
if(use_dof){
	m_dofMaterial= CheckShaderAndCreateMaterial(m_dofShader,m_dofMaterial);
	if(!m_dofMaterial){
		return false;
	}
}
	
	return true;

}

IEnumerator Start()
{
	CheckResources();
	while(!gameObject.activeSelf){
		
		yield return null;
	}

}

void OnEnable()
{
	// The |= keeps any depth flags already set and adds Depth, which the ScaleDownWithDepth pass
	// can then read.
	camera.depthTextureMode|=DepthTextureMode.Depth;
	CheckResources();

}
void Dispose()
{
if(use_dof){
      if(m_dofMaterial!=null){
		DestroyImmediate(m_dofMaterial) ;
		m_dofMaterial=null;
	}
	if(m_DofRenTex1!=null){
		RenderTexture.ReleaseTemporary(m_DofRenTex1);
		m_DofRenTex1=null;
	}
	if(m_DofRenTex2!=null){
		RenderTexture.ReleaseTemporary(m_DofRenTex2);
		m_DofRenTex2=null;
	}
	if(m_DofWorkRenTex!=null){
		RenderTexture.ReleaseTemporary(m_DofWorkRenTex);
		m_DofWorkRenTex=null;
	}
       if(m_DofWorkRenTex2!=null){
		RenderTexture.ReleaseTemporary(m_DofWorkRenTex2);
		m_DofWorkRenTex2=null;
	}
}
}

void OnDestroy()
{
	Dispose();

}


/// <summary>
/// Places a point (worldDist − near) ahead of the camera and divides its viewport depth by (far −
/// near). For example, with near 0.3, far 100 and distance 10, the result is 9.7/99.7 ≈ 0.097.
/// </summary>
float FocalDistance01(float worldDist)
{
	return camera.WorldToViewportPoint((worldDist-camera.nearClipPlane)*camera.transform.forward+camera.transform.position).z/(camera.farClipPlane-camera.nearClipPlane);
}

void  OnRenderImage (RenderTexture source,   RenderTexture destination)
{
	if(CheckResources()==false)
	{
		Graphics.Blit(source,destination);
		return;
		
	}
	if(use_dof){

       // Sizes come from the first source only: 1280x720 gives 640x360 and 320x180, and they are
       // not rebuilt later.
       if(!m_renderTargetCreated)
		{
			RenderTextureFormat format=RenderTextureFormat.Default;

			int w=source.width ;
			int h=source.height;

			m_dof_width=w>>1;
			m_dof_height=h>>1;
			m_DofRenTex1=RenderTexture.GetTemporary(m_dof_width,m_dof_height,0,format);
			m_DofRenTex2=RenderTexture.GetTemporary(m_dof_width>>1,m_dof_height>>1,0,format);
			m_DofWorkRenTex=RenderTexture.GetTemporary(m_dof_width,m_dof_height,0,format);
			m_DofWorkRenTex2=RenderTexture.GetTemporary(m_dof_width>>1,m_dof_height>>1,0,format);
			m_renderTargetCreated=true;

		}
		// Clamping writes back to the fields: aperture to at least 0, and focalSize to the range 0
		// to 2.
		if(aperture<0) aperture=0.0f;
		focalSize=Mathf.Clamp(focalSize,0,2.0f);
		// focalTransform takes priority over focalLength. Its depth is divided by the far plane
		// alone, unlike the (far − near) in FocalDistance01.
		float focalDist01=(focalTransform) ? camera.WorldToViewportPoint(focalTransform.position).z/camera.farClipPlane:FocalDistance01(focalLength);
		
		m_dofMaterial.SetVector("_DofParam",new Vector4(1.0f,focalSize,aperture/10.0f,focalDist01));
		
		Graphics.Blit(source,m_DofRenTex1,m_dofMaterial,(int)DofPass.ScaleDownWithDepth);

		float dofSpread=m_DofSpread;
		// The texel step is scaled by m_DofSpread: 1.5/360 at 360 rows.
		float pixelOffset=1.0f/m_dof_height;

		// １回目。
		m_dofMaterial.SetVector("_DofOffsets",new  Vector4(0.0f,dofSpread*pixelOffset,0.0f,0.0f));
		Graphics.Blit(m_DofRenTex1,m_DofWorkRenTex,m_dofMaterial,(int)DofPass.Blur);

		pixelOffset=1.0f/m_dof_width;
		m_dofMaterial.SetVector("_DofOffsets",new  Vector4(dofSpread*pixelOffset,0.0f,0.0f,0.0f));
		Graphics.Blit(m_DofWorkRenTex,m_DofRenTex1,m_dofMaterial,(int)DofPass.Blur);

		// ２回目。
		pixelOffset=1.0f/(m_dof_height>>1);
		m_dofMaterial.SetVector("_DofOffsets",new  Vector4(0.0f, dofSpread * pixelOffset,0.0f,0.0f));
		Graphics.Blit(m_DofRenTex1,m_DofWorkRenTex2,m_dofMaterial,(int)DofPass.Blur);

		pixelOffset=1.0f/(m_dof_width>>1);
		m_dofMaterial.SetVector("_DofOffsets",new  Vector4(dofSpread*pixelOffset,0.0f,0.0f,0.0f));
		Graphics.Blit(m_DofWorkRenTex2,m_DofRenTex2,m_dofMaterial,(int)DofPass.Blur);


		// The blend pass reads the original frame and both blur levels.
		m_dofMaterial.SetTexture("_ColorBuffer",source);
		m_dofMaterial.SetTexture("_DofTexture1",m_DofRenTex1);
		m_dofMaterial.SetTexture("_DofTexture2",m_DofRenTex2);
		      Graphics.Blit(source,destination,m_dofMaterial,(int)DofPass.Blend);

	}
}

}
