/*
 * Camera image effect that halves the frame, using depth when depth of field is on. It blurs the
 * result with a separable Gaussian into half- and quarter-size textures, then composites these
 * over the source with a pass picked by bloom blend mode and DoF state. When bloom is off, the
 * frame only goes through a brightness pass. The four blur textures are requested once, on the
 * first rendered frame, and are released with the material in Dispose on destroy. LateUpdate asks
 * the camera for a depth texture only while DoF is active.
 */
using UnityEngine;

/// WFPostEffect
/// カメラにアタッチすることでポストエフェクトを利用可能になる
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/WFPostEffect")]
[ExecuteInEditMode]
public class WFPostEffect : PostEffectsBase
{
  ///--------------------------------------------------------------------
  [System.Serializable]
  public class CommonParamemter
  {
    /// <summary>
    /// Gaussian tap offset in texels of the level being blurred; 2 doubles the sampling distance.
    /// </summary>
    public float blurSpread = 1.0f;
  }
  /// 共通のパラメータセット
  [SerializeField]
  CommonParamemter m_CommonParam;
  public CommonParamemter CommonParam {
    get{ return m_CommonParam; }
    set{ m_CommonParam = value; }
  }

  /// 背景が光る時のパラメータ
  public enum BloomScreenBlendMode
  {
    /// <summary>
    /// These values equal Pass.Screen and Pass.Add, so the mode is cast straight to a shader pass,
    /// and the next pass up is the same blend combined with DoF.
    /// </summary>
    Screen = 3,
    Add = 5,
  }

  [System.Serializable]
  public class BloomAndSoftFocusParameter
  {
    public BloomScreenBlendMode screenBlendMode = BloomScreenBlendMode.Screen;
		public float bloomIntensity = 1.0f;		// ブルームの強さ（0.0~=ブルームしない）
		public float bloomThreshhold = 0.5f;	// ブルームが発生する輝度
		public Color bloomThreshholdColor = Color.white;  // ブルームが発生する輝度の色補正（白なら無補正）
		public Vector2 softFocusOffsets = new Vector2(4,4);		// うっすらブラーの強さ
		public float softFocusIntensity = 0.2f; //うっすらブラーのフェード具合
  }
  [SerializeField]
  BloomAndSoftFocusParameter	m_BloomParam;
	public BloomAndSoftFocusParameter BloomParam{
		get{ return m_BloomParam; }
		set{ m_BloomParam = value; }
	}

  /// ボケ撮影パラメータ
  [System.Serializable]
  public class DoFParameter
  {
		public float aperture = 8.19f;
		public float focalSize = 0.76f;
		public float zOffset = 0.0f;
		public float near = 10.0f;
		public float far = 30.0f;
		public float intensity = 0.5f;
		public Transform focalTransform = null;
		public float nearest = 0.0f;
		public float farthest = 100.0f;
    public bool drawCoC = false;
  }
  [SerializeField]
  DoFParameter	m_DoFParam;
	public DoFParameter DoFParam{
		get{ return m_DoFParam; }
		set{ m_DoFParam = value; }
	}

  ///------------------------------------------
  enum Pass
  {
		ScaleDown = 0,
		ScaleDownWithDepth = 1,
		GaussFilter = 2,
		Screen = 3,
		ScreenAndDoF = 4,
		Add = 5,
		AddAndDoF = 6,
		DoF = 7,
		DrawCoC = 8,
		ScaleDownWithDepth_Ref = 9,
		Brightness = 10,
  }

  [SerializeField]
  Shader m_shader;
  Material m_material = null;
  //DoFとBloomの平滑化のために用いるテンポラリレンダーテクスチャ
  RenderTexture m_blurRenTexWork1;
  /// <summary>
  /// Tex1 and Work1 are half screen size, Tex2 and Work2 a quarter. Each Work texture holds the
  /// vertical Gaussian result at its level.
  /// </summary>
  RenderTexture m_blurRenTex1;
  RenderTexture m_blurRenTexWork2;
  RenderTexture m_blurRenTex2;

  //レンダーテクスチャのサイズ
  int m_blur_width;
  int m_blur_height;

  //過多に生成しないように管理するためのフラグ
  bool m_isCreatedRenderTarget = false;
  ///--------------------------
  /// DOFにかける有効フラグ
  [SerializeField]
  bool m_EnableDOF;
  public bool EnableDoF {
    get{
      // DoF is on only when the inspector flag is set, the device reports shadow support and the
      // static ForceDisableDOF is off; the static flag applies to every instance.
      return (m_EnableDOF && SystemInfo.supportsShadows && ( m_ForceDisableDOF == false ) );
    }
    set{ m_EnableDOF = value; }
  }

  /// BLoomにかける有効フラグ
  bool m_EnableBloom = true;
  public bool EnableBloom {
    get{ return m_EnableBloom; }
    set{ m_EnableBloom = value; }
  }

  ///----------------------
  /// DOF強制無効時のフラグ
  static bool m_ForceDisableDOF = false;
  public static bool ForceDisableDOF {
    get{ return m_ForceDisableDOF; }
    set{ m_ForceDisableDOF = value; }
  }

  protected override bool CheckResources()
  {
		m_material = CheckShaderAndCreateMaterial( m_shader,m_material );
		// A UnityEngine.Object converts to false when null or destroyed, so a material that could
		// not be made reports failure.
		return m_material;
  }

  /// ボケ撮影に必要なダウンスケール用のレンダーターゲットを生成する。
  private void CheckAndCreateRenderTarget()
  {
    // Runs once per component, so later changes in screen or target size do not resize the
    // textures.
    if( !m_isCreatedRenderTarget ) {
      m_blur_width = Screen.width;
      m_blur_height = Screen.height;
      if( camera.targetTexture != null ) {
        m_blur_width = camera.targetTexture.width;
        m_blur_height = camera.targetTexture.height;
      }
      // Shifting floors odd sizes: 1920x1080 gives 960x540 for the first level and 480x270 for the
      // second, and 1081 rows give 540.
      m_blur_width = m_blur_width >> 1;
      m_blur_height = m_blur_height >> 1;

      RenderTextureFormat format = RenderTextureFormat.Default;
      if( !m_blurRenTexWork1 ) {
				m_blurRenTexWork1 = RenderTexture.GetTemporary( m_blur_width,m_blur_height,0,format );
      }
      if( !m_blurRenTex1 ) {
        m_blurRenTex1 = RenderTexture.GetTemporary( m_blur_width,m_blur_height,0,format );
      }
      if( !m_blurRenTexWork2 ) {
        m_blurRenTexWork2 = RenderTexture.GetTemporary((m_blur_width >> 1),(m_blur_height >> 1),0,format );
      }
      if( !m_blurRenTex2 ) {
        m_blurRenTex2 = RenderTexture.GetTemporary((m_blur_width >> 1),(m_blur_height >> 1),0,format );
      }

      m_isCreatedRenderTarget = true;
    }
  }

  void Start()
  {
    CheckResources();
	}


  /// ボケ撮影で作成したレンダーターゲットを破棄する。
  void Dispose()
  {
    //マテリアルを削除
    if( m_material != null ) {
      DestroyImmediate( m_material );
      m_material = null;
    }

    if( m_blurRenTexWork1 ) {
      RenderTexture.ReleaseTemporary( m_blurRenTexWork1 );
      m_blurRenTexWork1 = null;
    }
    if( m_blurRenTex1 ) {
      RenderTexture.ReleaseTemporary( m_blurRenTex1 );
      m_blurRenTex1 = null;
    }
    if( m_blurRenTexWork2 ) {
      RenderTexture.ReleaseTemporary( m_blurRenTexWork2 );
      m_blurRenTexWork2 = null;
    }
    if( m_blurRenTex2 ) {
      RenderTexture.ReleaseTemporary( m_blurRenTex2 );
      m_blurRenTex2 = null;
    }
  }
  void OnDestroy()
  {
    Dispose();
  }

  void LateUpdate()
  {
    if( camera ) {
      // Only the depth-based downscale passes need depth, so it is requested just while DoF is
      // active.
      camera.depthTextureMode = ( EnableDoF ) ? ( DepthTextureMode.Depth ) : ( DepthTextureMode.None );
    }
  }

  ///-------------------------------------------------------------
  float FocalDistance01( float worldDist )
  {
    // Places a point worldDist minus the near plane along the camera's forward axis, takes its
    // viewport z and divides by the clip range.
    return camera.WorldToViewportPoint((worldDist - camera.nearClipPlane) * camera.transform.forward + camera.transform.position).z / (camera.farClipPlane - camera.nearClipPlane);
  }

  void OnRenderImage( RenderTexture source,RenderTexture destination )
  {
    // Without a material the image is copied through unchanged.
    if( CheckResources() == false ) {
      Graphics.Blit( source,destination );
      return;
    }


		CheckAndCreateRenderTarget();

		if (EnableDoF) {					// ボケ生成
			// 指定点を注視
			if( m_DoFParam.aperture < 0.0f ) {
				m_DoFParam.aperture = 0.0f;
			}
			m_DoFParam.focalSize = Mathf.Clamp( m_DoFParam.focalSize,0.0f,2.0f);
			float focalDistance01;
			if (m_DoFParam.focalTransform) {	// 指定点
				// Viewport z is the distance in world units; adding zOffset and dividing by the
				// far plane gives 0..1, so a target 15 units away with far 100 gives 0.15. The
				// aperture is sent divided by 10, so 8.19 becomes 0.819.
				focalDistance01 = (camera.WorldToViewportPoint(m_DoFParam.focalTransform.position).z + m_DoFParam.zOffset)/camera.farClipPlane;
				m_material.SetVector ("_DofParam",new Vector4(1.0f, m_DoFParam.focalSize, m_DoFParam.aperture / 10.0f, focalDistance01) );
				m_material.SetVector ("_DofParam2",new Vector4(0.0f, 0.0f, m_DoFParam.intensity, 0.0f) );
				Graphics.Blit (source,m_blurRenTex1,m_material, (int)Pass.ScaleDownWithDepth_Ref );
			} else {
				// Near and far become 0..1 depths by dividing by the clip range: with clip planes
				// 0.3 and 100.3, near 10 gives 0.1 and far 30 gives 0.3.
				float cameraFarPlane_sub_nearPlane = camera.farClipPlane - camera.nearClipPlane;
				float nearClipPlane01 = 1.0f / cameraFarPlane_sub_nearPlane;
				float param_near_sub_nearest =  m_DoFParam.near - m_DoFParam.nearest;
				// Both gaps are floored at 0.01 so the divisions below never divide by zero or
				// flip sign.
				if( param_near_sub_nearest < 0.01f ) {
					param_near_sub_nearest = 0.01f;
				}
				float param_farthest_sub_far = m_DoFParam.farthest - m_DoFParam.far;
				if( param_farthest_sub_far < 0.01f ) {
					param_farthest_sub_far = 0.01f;
				}
				// These become ramp slopes in 0..1 depth: with range 100, nearest 0 and near 10
				// give -10, and far 30 and farthest 100 give about 1.43.
				param_near_sub_nearest = cameraFarPlane_sub_nearPlane / -param_near_sub_nearest;
				param_farthest_sub_far = cameraFarPlane_sub_nearPlane / param_farthest_sub_far;
				float param_near_01 = m_DoFParam.near * nearClipPlane01;
				float	param_far_01 = m_DoFParam.far * nearClipPlane01;
				Vector4 dofParam1 = new Vector4(1.0f, m_DoFParam.focalSize, param_near_01, param_far_01);
				Vector4 dofParam2 = new Vector4( param_near_sub_nearest,param_farthest_sub_far,m_DoFParam.intensity,param_far_01 );
				m_material.SetVector ("_DofParam", dofParam1);
				m_material.SetVector ("_DofParam2", dofParam2);

				Graphics.Blit (source, m_blurRenTex1, m_material, (int)Pass.ScaleDownWithDepth );
			}
		} else {
			Graphics.Blit (source, m_blurRenTex1, m_material, (int)Pass.ScaleDown );
		}
		if (EnableDoF || EnableBloom) {
			// A vertical pass into Work1 and a horizontal pass back into Tex1 at half size are
			// followed by the same pair, which drops to quarter size into Work2 and Tex2. Each
			// offset is blurSpread over that level's size, so at 1080p the first offsets are 1/540
			// and 1/960.
			float blurSpread = m_CommonParam.blurSpread;
			float ratio = 1.0f / m_blur_height;
			m_material.SetVector ("_BloomOffsets", new Vector4 (0,blurSpread * ratio, 0, 0) );
			Graphics.Blit (m_blurRenTex1, m_blurRenTexWork1, m_material, (int)Pass.GaussFilter);

			ratio = 1.0f / m_blur_width;
			m_material.SetVector ("_BloomOffsets", new Vector4 (blurSpread * ratio, 0, 0, 0) );
			Graphics.Blit (m_blurRenTexWork1, m_blurRenTex1, m_material, (int)Pass.GaussFilter);

			ratio = 1.0f / (m_blur_height >> 1);
			m_material.SetVector ("_BloomOffsets", new Vector4 (0,blurSpread * ratio, 0, 0) );
			Graphics.Blit (m_blurRenTex1, m_blurRenTexWork2, m_material, (int)Pass.GaussFilter);

			ratio = 1.0f / (m_blur_width >> 1);
			m_material.SetVector ("_BloomOffsets", new Vector4 (blurSpread * ratio, 0, 0, 0) );
			Graphics.Blit (m_blurRenTexWork2, m_blurRenTex2, m_material, (int)Pass.GaussFilter );
		}
    if (!EnableBloom) {               // Bloomなし
        // With intensity 1, threshold 0.5 and soft focus 0.2, bias is clamp(0.615 - 0.5) = 0.115
        // and _Bright is 1 + 0.123 + 0.115 = 1.238.
        float bias = Mathf.Clamp( 0.615f * m_BloomParam.bloomIntensity - m_BloomParam.bloomThreshhold, 0.0f, 1.0f );
        float bloom_intensity = 1.0f + 0.615f * m_BloomParam.softFocusIntensity + bias;
				m_material.SetFloat("_Bright", bloom_intensity );
				Graphics.Blit(source, destination, m_material, (int)Pass.Brightness);
			} else {											// Bloomあり
        m_material.SetFloat( "_BloomIntensity",m_BloomParam.bloomIntensity );
        // Color times float scales alpha too, so white at threshold 0.5 becomes (0.5, 0.5, 0.5,
        // 0.5).
        m_material.SetColor( "_BloomThreshhold",m_BloomParam.bloomThreshhold * m_BloomParam.bloomThreshholdColor );
        Vector2 softfocus_offsets = m_BloomParam.softFocusOffsets;
				// Offsets given in pixels become UV by dividing by the screen size, so 4 pixels on
				// a 1920-wide screen is about 0.0021.
				m_material.SetVector( "_SoftfocusOffset",new Vector4(softfocus_offsets.x / Screen.width, softfocus_offsets.y / Screen.height, 0.0f, 0.0f));
				m_material.SetFloat("_SoftFocusIntensity", m_BloomParam.softFocusIntensity);
				m_material.SetTexture("_BlurTexture1", m_blurRenTex1);
				m_material.SetTexture("_BlurTexture2", m_blurRenTex2);
				// EnableBloom is true in this branch, so the pass comes from screenBlendMode plus
				// one when DoF is on (Screen 3 becomes 4, Add 5 becomes 6). With DoF on, drawCoC
				// replaces it with the DrawCoC pass.
				int pass_num = (int)Pass.DoF;
        if( EnableBloom ) {
          pass_num = (int)m_BloomParam.screenBlendMode; // Screen か、Add
          if( EnableDoF ) {
            pass_num++;
          }
        }
				if (EnableDoF) {
					if( m_DoFParam.drawCoC ) {
						pass_num = (int)Pass.DrawCoC;
					}
				}
					Graphics.Blit(source, destination, m_material, pass_num );
     }
  }
}
