/*
 * Redraws a captured frame through a blur shader into a camera-sized render texture, which a
 * UITexture then shows as an encounter transition. Initialize picks the shader pass and resets the
 * tint. The Blur* update methods share the BlurDelegate signature and turn elapsed time and a
 * ratio into scale, rotation, alpha, blend and tint. RenderImage then either shows the raw capture
 * or draws it through the material, and it draws nothing until both a shader and Capture are set.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
[AddComponentMenu ("Image Effects/EncountBlur")]
[ExecuteInEditMode]
public class EncountBlur : PostEffectsBase
{
[SerializeField]
  Shader m_Shader;
  public Shader BlurShader
  {
    get { return m_Shader; }
    set { m_Shader = value; }
  }

  /// <summary>
  /// Pass used by the Blend blit; Initialize sets 0 for enemy encounters and 1 for treasure
  /// encounters.
  /// </summary>
  int m_shader_pass = 0;
  Material m_material;
  RenderTexture m_render_texture;

  public delegate void BlurDelegate( float _time, float _rat );

  public struct BlurParam
  {
    public float scale;
    public float rotation;
    public float alpha;
    public float blend;
  }

  [System.Serializable]
  public class TreasureBlurParam
  {
    public Texture TexBlurIntensity;
    /// <summary>
    /// Multiplied by the ratio into _RadialParam.z, so the default 40 at ratio 0.5 sends 20.
    /// </summary>
    public float BlurIntensity = 40f;
  }

  TreasureBlurParam m_treasure_param;
  public TreasureBlurParam TreasureParam
  {
    set{ m_treasure_param = value; }
  }

  private Texture    m_capture;
  public Texture Capture
  {
    get{ return m_capture; }
    set{ m_capture = value; }
  }

  private float m_scale = 1f;
  public float Scale
  {
    get{ return m_scale; }
    set{ m_scale = value; }
  }

  private float m_rotation;
  public float Rotation
  {
    get{ return m_rotation; }
    set{ m_rotation = value; }
  }

  private float m_alpha = 1f;
  public float Alpha
  {
    get{ return m_alpha; }
    set{ m_alpha = value; }
  }

  private float m_blend;
  public float Blend
  {
    get{ return m_blend; }
    set{ m_blend = value; }
  }

  private Color m_ui_tex_color = Color.white;

  //	x' = ( x - c ) * s * r + c
  Matrix4x4 m_rot_scl = Matrix4x4.identity;

  /// <summary>
  /// An encounter type other than the two handled keeps the previously chosen pass.
  /// </summary>
  public void Initialize( BlurUIScript.BlurType _type )
  {
    m_ui_tex_color = Color.white;
    switch ( _type ) {
    case BlurUIScript.BlurType.EnemyEncount:
      m_shader_pass = 0;
      break;
    case BlurUIScript.BlurType.TresureEncount:
      m_shader_pass = 1;
      break;
    }
  }

  void Awake()
  {
    if ( m_Shader != null ) {
      CheckResources();
    }

    // Sized once from the camera at Awake, with no depth buffer; OnDestroy returns it to the
    // temporary pool.
    int width = Mathf.RoundToInt( camera.pixelWidth );
    int height = Mathf.RoundToInt( camera.pixelHeight );
    m_render_texture = RenderTexture.GetTemporary(
        width,height,0 );
  }

  void OnDestroy()
  {
    if( m_render_texture != null ) {
      RenderTexture.ReleaseTemporary( m_render_texture );
      m_render_texture = null;
    }
    if( m_material != null ) {
      DestroyImmediate( m_material );
      m_material = null;
    }
  }

  public void BlurEnemyEncount( float _time,float _rat )
  {
    m_scale = Common.Math.LerpInc( 1.04f,1.4f,_time / 1.0f * 0.5f );
    // Mathf.Lerp clamps t to 0..1 and t here is _time / 3, so rotation is -20 degrees at _time 1.5
    // and stays at -40 from _time 3.
    m_rotation = Mathf.Lerp( 0.0f,-40.0f,_time / 1.5f * 0.5f );
    m_alpha = Common.Math.LerpInc( 0.3f,0.05f,_time / 0.5f * 0.5f );
    m_blend = Common.Math.LerpInc( 0.12f,0.05f,_time / 0.5f * 0.5f );
  }

  public void BlurTreasureEncount( float _time,float _rat )
  {
    m_scale = Mathf.Lerp( 1.0f,1.1f,_time );
    m_alpha = Common.Math.LerpInc( 0.3f,0.05f,_rat );
    m_blend = Common.Math.LerpInc( 0.12f,0.5f,_rat );
    // The curve uses the ratio squared, so _rat 0.5 evaluates it at 0.25.
    m_ui_tex_color.a = Common.Math.LerpInc( 1.0f,0.0f,_rat * _rat );

    // m_material and m_render_texture must already exist here. _RadialParam packs texel size and
    // strength: a 1920x1080 target, _rat 0.5 and intensity 40 give (1/1920, 1/1080, 20, 0).
    if( m_treasure_param != null ) {
      m_material.SetTexture( "_RadialMaskTex", m_treasure_param.TexBlurIntensity );
      Vector4 vec = new Vector4( 1.0f / m_render_texture.width,
          1.0f / m_render_texture.height, _rat * m_treasure_param.BlurIntensity );
      m_material.SetVector( "_RadialParam",vec );
    }
  }

  public void BlurPickingEncount( float _time,float _rat )
	{
		m_scale = Mathf.Lerp( 1.0f,1.1f,_time );
		m_alpha = Common.Math.LerpInc( 0.3f,0.05f,_rat );
		m_blend = Common.Math.LerpInc( 0.12f,0.5f,_rat );
		m_ui_tex_color.a = Common.Math.LerpInc( 1.0f,0.0f,_rat * _rat );

    if( m_treasure_param != null ) {
      m_material.SetTexture( "_RadialMaskTex", m_treasure_param.TexBlurIntensity );
      Vector4 vec = new Vector4( 1.0f / m_render_texture.width,
          1.0f / m_render_texture.height, _rat * m_treasure_param.BlurIntensity );
      m_material.SetVector( "_RadialParam",vec );
    }
  }


  protected override bool CheckResources()
  {
		m_material = CheckShaderAndCreateMaterial( m_Shader,m_material );
		if( m_material == null ) {
			return false;
		}
		// Without a capture, RenderImage returns before drawing anything.
		if( m_capture == null ) {
			return false;
		}
		return true;
  }

  public enum DrawMode
  {
    Capture,
    Blend
  }

  public void RenderImage( DrawMode _mode,UITexture _ui_texture )
  {
    if( CheckResources() == false ) {
      return;
    }
    switch ( _mode ) {
    case DrawMode.Capture:
      Graphics.Blit( m_capture,m_render_texture );
      _ui_texture.mainTexture = m_capture;
      _ui_texture.color = Color.white;
      break;
    case DrawMode.Blend:
      Vector3 pos = new Vector3( 0.5f,0.5f,0.0f );
      Quaternion rot = Quaternion.Euler( 0.0f,0.0f,m_rotation );
      float aspect = camera.aspect;
      // Y is divided by the aspect before rotating and multiplied back afterwards, so the rotation
      // happens in square space and does not skew. Aspect 1.78 and scale 1.2 give (1.2, 0.674)
      // before rotating.
      Vector3 scale = new Vector3( m_scale,m_scale / aspect,1.0f );
      Vector3 exp_scale = new Vector3( 1.0f,aspect,1.0f );
      Matrix4x4 rot_m = Matrix4x4.TRS( Vector3.zero,rot,Vector3.one );
      Matrix4x4 exp_scale_m = Matrix4x4.TRS( Vector3.zero,Quaternion.identity,exp_scale );
      Matrix4x4 scale_m = Matrix4x4.TRS( Vector3.zero,Quaternion.identity,scale );
      // The result is multiplied onto the previous m_rot_scl, which starts as identity and is not
      // reset by Initialize, so calls compound: two calls at -10 degrees and scale 1.1 give about
      // -20 degrees and 1.21.
      m_rot_scl = exp_scale_m * rot_m * scale_m * m_rot_scl;
      // Translating by -c, applying the matrix and translating back turns the image around the UV
      // centre (0.5, 0.5).
      Matrix4x4 m = Matrix4x4.TRS( pos,Quaternion.identity,Vector3.one ) * m_rot_scl * Matrix4x4.TRS( -pos,Quaternion.identity,Vector3.one );
      m_material.SetMatrix( "_Offset",m );
      m_material.SetFloat( "_Alpha",m_alpha );
      // The blend is sent offset by one, so 0.12 arrives as 1.12.
      m_material.SetFloat( "_Blend",m_blend + 1.0f );
      Graphics.Blit( m_capture,m_render_texture,m_material,m_shader_pass);

      _ui_texture.mainTexture = m_render_texture;
      _ui_texture.color = m_ui_tex_color;
      break;
    }
}

}
