/*
 * Fits a camera's viewport and projection to a fixed target aspect given by width and height.
 * Start can route the camera into a render texture taken from a SceneRenderer found under
 * SceneManager.Instance, and on every path it finishes with UpdateProjectionMatrix. When not
 * rendering to a texture, that method letterboxes the viewport through CalcAspectRect and
 * SetAspectRect; it then builds an off-center orthographic or perspective matrix scaled by
 * ViewPortRect. LateUpdate rebuilds or resets the projection when its flags ask for it. The static
 * helpers convert points through the main camera's AspectCamera, temporarily widening the viewport
 * when a render texture is in use.
 */
using UnityEngine;

public class AspectCamera : MonoBehaviour
{

    public float width = 640;
    public float height = 1136;
    public bool m_useRenderTexture;

    /// <summary>
    /// A normalized sub-rectangle. It is applied as an offset and scale on the letterboxed viewport
    /// and as a scale on the projection extents; the default covers the whole unit square.
    /// </summary>
    private Rect m_rect = Rect.MinMaxRect( 0, 0, 1, 1 );
    /// <summary>
    /// The aspect used by the projection, recomputed on each UpdateProjectionMatrix call.
    /// </summary>
    private float m_aspect;
    private Rect m_aspectRect;
    private bool m_enableUpdateProj;
    private bool m_enableCustomUpdateProj = true;
    /// <summary>
    /// Holds the last seen EnableCustomUpdateProj so LateUpdate can act once each time that flag
    /// changes.
    /// </summary>
    private bool m_prevEnableCustomUpdateProj = true;

    private SceneRenderer m_sceneObject;
    private SceneUIScript m_sceneUIScript;

    public bool ismat = true;
    public Matrix4x4 matrix = Matrix4x4.identity;
    public float Width = 0;
    public float Width2 = 0;

    public Rect ViewPortRect
    {
        get { return m_rect; }
        set { m_rect = value; }
    }

    public bool EnableUpdareProjectionMatrix
    {
        get { return m_enableUpdateProj; }
        set { m_enableUpdateProj = value; }
    }

    public bool EnableCustomUpdateProj
    {
        get { return m_enableCustomUpdateProj; }
        set { m_enableCustomUpdateProj = value; }
    }

    /// <summary>
    /// Reads false when Start found no SceneRenderer; setting it without one does nothing.
    /// </summary>
    public bool ActiveSceneRenderer
    {
        get
        {            
            return m_sceneObject ? m_sceneObject.gameObject.activeInHierarchy : false;
        }
        set
        {
            if ( m_sceneObject )
            {
                m_sceneObject.gameObject.SetActive( value );
            }
        }
    }

    /// <summary>
    /// Pixel size of whatever the camera draws into: the render texture when one is assigned,
    /// otherwise the screen.
    /// </summary>
    public int RenderTargetWidth
    {
        get
        {
            return camera.targetTexture != null ? camera.targetTexture.width : Screen.width;
        }
    }
    public int RenderTargetHeight
    {
        get
        {
            return camera.targetTexture != null ? camera.targetTexture.height : Screen.height;
        }
    }

    void Awake()
    {
        // 地形作成でRectが作成され、端末の縦横比率により、AwakeからStart内に変更
    }    
    void Start()
    {
        // Without a render texture request, the camera keeps drawing to the screen and only the
        // projection is set up.
        if ( !m_useRenderTexture )
        {
            UpdateProjectionMatrix();
            return;
        }

        bool isUseRenderTexture = m_useRenderTexture;
        // The request is cleared before the lookups, so each early return below leaves the camera
        // in screen mode and UpdateProjectionMatrix takes the letterbox path.
        m_useRenderTexture = false;

        GameObject _go = null;
        if ( SceneManager.Instance != null )
        {
            _go = SceneManager.Instance.gameObject;
        }
        if ( !_go )
        {
            UpdateProjectionMatrix();
            return;
        }
        m_sceneUIScript = _go.GetComponentInChildren<SceneUIScript>();
        if ( !m_sceneUIScript )
        {
            UpdateProjectionMatrix();
            return;
        }

        m_sceneObject = m_sceneUIScript.sceneRenderer;
        if ( !m_sceneObject )
        {
            UpdateProjectionMatrix();
            return;
        }

        // Render-texture mode is switched back on only if the SceneRenderer actually supplied a
        // texture.
        camera.targetTexture = m_sceneObject.GetRenderTexture();
        m_useRenderTexture = isUseRenderTexture && camera.targetTexture != null;
        if ( camera.targetTexture != null )      // SceneRenderer内で管理
        {
            m_sceneObject.SetUIActive( true );
            // Asks the SceneUIScript for a camera depth 0.1 above this camera's depth.
            m_sceneUIScript.SetCameraDepth( camera.depth + 0.1f );
            m_useRenderTexture = true;
        }

        UpdateProjectionMatrix();        
    }
    void OnDestroy()
    {
        if ( m_sceneObject )
        {
            // Hands the SceneRenderer back to its Reset when this camera is destroyed.
            m_sceneObject.Reset();
        }        
    }
    void LateUpdate()
    {
        // Runs every frame while EnableUpdareProjectionMatrix is set, or once on the frame that
        // EnableCustomUpdateProj flips.
        if ( m_enableUpdateProj || EnableCustomUpdateProj != m_prevEnableCustomUpdateProj )
        {
            if ( EnableCustomUpdateProj )
            {
                UpdateProjectionMatrix();
            }
            else if ( m_prevEnableCustomUpdateProj )
            {
                // Turning the custom projection off returns the camera to Unity's own projection
                // and aspect.
                camera.ResetProjectionMatrix();
                camera.ResetAspect();
            }
            m_prevEnableCustomUpdateProj = EnableCustomUpdateProj;
        }

        // Picks up a render texture that the SceneRenderer has replaced since the last frame.
        if ( m_sceneObject && ( camera.targetTexture != m_sceneObject.GetRenderTexture() ) )
        {
            camera.targetTexture = m_sceneObject.GetRenderTexture();
        }
    }

    public void UpdateProjectionMatrix()
    {
        Matrix4x4 projmat;

        // In render-texture mode the viewport is left alone, and the aspect comes from the target
        // size and m_rect. For example, 640x1136 with m_rect width and height 1 gives 640/1136,
        // about 0.563.
        if ( m_useRenderTexture )
        {
            if ( m_sceneObject )
            {
                m_sceneObject.SetScale( new Vector2( m_rect.width, m_rect.height ) );
            }

            m_aspect = width * m_rect.width / ( height * m_rect.height );
        }
        else
        {            
            // Screen mode letterboxes the viewport first, then takes the aspect Unity derives from
            // it.
            m_aspectRect = CalcAspectRect( width, height );
            SetAspectRect( m_aspectRect );
            m_aspect = camera.aspect;
        }




        // The orthographic frustum is 2 units high (h) and m_aspect times that wide. Left and
        // right are centered on m_rect.width and shifted by the viewport x, with Width and Width2
        // added to the width term of each side.
        if ( camera.isOrthoGraphic )
        {                        
            float h = 2f;
            float w = m_aspect * h;
            float left   = -0.5f * m_rect.width + camera.rect.x;
            float right  = 0.5f * m_rect.width + camera.rect.x;
            // With m_rect.height 1, bottom is -0.5 and top is 0.5, so the vertical range becomes
            // -1 to 1 after multiplying by h.
            float bottom = -1f + ( 0.5f / m_rect.height );
            float top    = 1f + bottom;
            float near   = camera.nearClipPlane;
            float far    = camera.farClipPlane;

            CalcProjMatrixOffCenter( out projmat, left * ( w + Width ), right * ( w + Width2 ), bottom * h, top * h, near, far );
        }
        else
        {
            float fov = camera.fieldOfView;
            float aspect = m_aspect;
            float near = camera.nearClipPlane;
            float far = camera.farClipPlane;
            float halfheight = ( 2 * m_rect.height );
            // Near times tan(fov/2), scaled by twice m_rect.height. For example, near 0.3, fov 60
            // and height 1 give 0.3*0.577*2, about 0.346.
            float accheight = Mathf.Abs( near * Mathf.Tan( 0.5f * Mathf.Deg2Rad * fov ) ) * halfheight;
            float acchalfwidth = aspect * accheight;
            // For an m_rect width of 1, left is -0.5 and right is 0.5, a symmetric frustum. A
            // width of 0.5 gives left 0 and right 1, an off-center one.
            float left = (float)( -1.0 + ( 0.5 / m_rect.width ) );
            float right = 1.0f + left;
            float bottom = (float)( -1.0 + ( 0.5 / m_rect.height ) );
            float top = 1.0f + bottom;
            CalcProjMatrixOffCenter( out projmat,
                                     left * acchalfwidth, right * acchalfwidth,
                                     bottom * accheight, top * accheight,
                                     near, far );
        }

        camera.projectionMatrix = projmat;
    }


    /// <summary>
    /// Fills a projection matrix from explicit frustum bounds using the standard OpenGL ortho and
    /// frustum layouts. The orthographic branch additionally puts -camera.rect.x in m02. Every
    /// element is assigned, as the out parameter requires.
    /// </summary>
    private void CalcProjMatrixOffCenter( out Matrix4x4 outproj, float inleft, float inright, float inbottom, float intop, float innear, float infar )
    {
        float width = inright - inleft;
        float height = intop - inbottom;
        float inz = infar - innear;
        if ( camera.isOrthoGraphic  )
        {
            outproj.m00 = 2.0f / width;            outproj.m01 = 0.0f;       outproj.m02 = -camera.rect.x;   outproj.m03 = -( inright + inleft ) / width;
            outproj.m10 = 0.0f;            outproj.m11 = 2.0f / height;       outproj.m12 = 0.0f;             outproj.m13 = -( intop + inbottom ) / height;
            outproj.m20 = 0.0f;            outproj.m21 = 0.0f;                outproj.m22 = -2.0f / inz;      outproj.m23 = -( infar + innear ) / inz;
            outproj.m30 = 0.0f;            outproj.m31 = 0.0f;                outproj.m32 = 0.0f;             outproj.m33 = 1.0f;
        }
        else
        {
            outproj.m00 = 2.0f * innear / width;    outproj.m01 = 0.0f;   outproj.m02 = ( inleft + inright ) / width;  outproj.m03 = 0.0f;
            outproj.m10 = 0.0f;     outproj.m11 = 2.0f * innear / height;  outproj.m12 = ( intop + inbottom ) / height; outproj.m13 = 0.0f;
            outproj.m20 = 0.0f;     outproj.m21 = 0.0f;                    outproj.m22 = -( infar + innear ) / inz;     outproj.m23 = -2.0f * innear * infar / inz;
            outproj.m30 = 0.0f;     outproj.m31 = 0.0f;                    outproj.m32 = -1.0f;                         outproj.m33 = 0.0f;
        }
    }

    /// <summary>
    /// Returns a normalized viewport that keeps the _width/_height aspect centered on the screen,
    /// with bars on two sides. For example, a 640x1136 target (0.563) on a 1080x2400 screen (0.45)
    /// gives height 0.80 and y 0.10. Equal aspects keep the full rect.
    /// </summary>
    private Rect CalcAspectRect( float _width, float _height )
    {
        float aspect = ( float )_width / ( float )_height;
        float a = Screen.width / ( float )Screen.height;
        Rect r = new Rect( 0f, 0f, 1f, 1f );
        if ( a < aspect )
        {
            // 余白部分を黒くしたいよシリーズ
            float height = a / aspect;
            r.x = 0f;
            r.y = ( 1f - height ) * 0.5f;
            r.width = 1f;
            r.height = height;
        }
        else if ( a > aspect )
        {
            float width = aspect / a;
            r.x = ( 1f - width ) * 0.5f;
            r.y = 0f;
            r.width = width;
            r.height = 1f;
        }

        // With a render texture attached, the letterbox is replaced by a full-width band whose
        // height comes from the texture's own proportions.
        if ( camera.targetTexture != null )
        {
            float aspectRT = camera.targetTexture.height / ( float )camera.targetTexture.width;
            float height = ( 1f / aspect ) / aspectRT;
            r.height = height;
            r.y = ( 1f - height ) * 0.5f;
            r.x = 0;
            r.width = 1;
        }

        return r;
    }


    /// <summary>
    /// Re-letterboxes the viewport without rebuilding the projection matrix.
    /// </summary>
    public void UpdateAspectRect()
    {
        Rect _r = CalcAspectRect( width, height );
        SetAspectRect( _r );
    }
    private void SetAspectRect( Rect _rect )
    {
        // Maps a full-screen rect into m_rect: it is offset by m_rect's origin, scaled by its
        // size, then assigned to camera.rect.
        _rect.x += m_rect.x;
        _rect.y += m_rect.y;
        _rect.width *= m_rect.width;
        _rect.height *= m_rect.height;
        camera.rect = _rect;
    }

    public static Vector3 WorldToScreenPoint( Vector3 _pos )
    {
        // Uses the main camera's AspectCamera when present and falls back to the plain camera.
        // Returns Vector3.zero when there is no main camera.
        AspectCamera _ac = Camera.main ? Camera.main.GetComponent<AspectCamera>() : null;
        if ( _ac )
        {
            return _ac.__WorldToScreenPoint( _pos );
        }
        else if ( Camera.main )
        {
            return Camera.main.WorldToScreenPoint( _pos );
        }
        return Vector3.zero;
    }
    private Vector3 __WorldToScreenPoint( Vector3 _pos )
    {
        Vector3 _scrnPt = Vector3.zero;
        if ( m_useRenderTexture && m_sceneObject )
        {
            // The viewport is temporarily set to the full m_rect so the point comes out in texture
            // pixels. It is then rescaled to screen pixels, and the old rect is restored.
            Rect _rectOld = camera.rect;
            SetAspectRect( new Rect( 0f, 0f, 1f, 1f ) );            
            _scrnPt = camera.WorldToScreenPoint( _pos );

            _scrnPt.x = ( _scrnPt.x / camera.targetTexture.width ) * Screen.width;
            _scrnPt.y = ( _scrnPt.y / camera.targetTexture.height ) * Screen.height;
        
            camera.rect = _rectOld;
        }
        else
        {
            _scrnPt = camera.WorldToScreenPoint( _pos );
        }

        return _scrnPt;
    }


    public static Vector3 WorldToScreenPointForPickking( Vector3 _pos )
    {
        AspectCamera _ac = Camera.main ? Camera.main.GetComponent<AspectCamera>() : null;
        if ( _ac )
        {
            return _ac.__WorldToScreenPointForPickking( _pos );
        }
        else if ( Camera.main )
        {
            return Camera.main.WorldToScreenPoint( _pos );
        }
        return Vector3.zero;
    }
    private Vector3 __WorldToScreenPointForPickking( Vector3 _pos )
    {
        Vector3 _scrnPt = Vector3.zero;
        if ( m_useRenderTexture && m_sceneObject )
        {
            Rect _rectOld = camera.rect;
            SetAspectRect( new Rect( 0f, 0f, 1f, 1f ) );
            _scrnPt = camera.WorldToScreenPoint( _pos );

            // The point is shifted to texture-center coordinates, scaled by factors proportional
            // to Screen.height, then re-centered on the screen.
            _scrnPt.x -= camera.targetTexture.width * 0.5f;
            _scrnPt.y -= camera.targetTexture.height * 0.5f;

            _scrnPt.x *= 640f * ( Screen.height / 1136f ) / camera.targetTexture.width;
            _scrnPt.y *= 1136f * ( Screen.height / 1136f ) / camera.targetTexture.height;

            _scrnPt.x += Screen.width * 0.5f;
            _scrnPt.y += Screen.height * 0.5f;

            camera.rect = _rectOld;
        }
        else
        {
            _scrnPt = camera.WorldToScreenPoint( _pos );
        }

        return _scrnPt;
    }

    public static Vector3 ScreenToWorldPoint( Vector3 _pos )
    {
        AspectCamera _ac = Camera.main ? Camera.main.GetComponent<AspectCamera>() : null;
        if ( _ac )
        {
            return _ac.__ScreenToWorldPoint( _pos );
        }
        else if ( Camera.main )
        {
            return Camera.main.ScreenToWorldPoint( _pos );
        }
        return Vector3.zero;
    }
    private Vector3 __ScreenToWorldPoint( Vector3 _pos )
    {
        Vector3 _scrnPt = Vector3.zero;
        if ( m_useRenderTexture && m_sceneObject )
        {
            // Uses the same viewport swap as the forward conversion so that the inverse mapping
            // matches it.
            Rect _rectOld = camera.rect;
            SetAspectRect( new Rect( 0f, 0f, 1f, 1f ) );
            _scrnPt = camera.ScreenToWorldPoint( _pos );
            camera.rect = _rectOld;
        }
        else
        {
            _scrnPt = camera.ScreenToWorldPoint( _pos );
        }
        
        return _scrnPt;
    }

    public Vector3 CalcScreenPointWithoutAspectRect( Vector3 _pos )
    {
        Vector3 _ret = Vector3.zero;
        // Converts a position in Common.UI.ScreenSize units to pixels: x is offset by the viewport
        // origin and scaled by its size, y is scaled to the render target height, and z passes
        // through.
        Vector2 _vRectPos = new Vector2( camera.rect.x * Screen.width, camera.rect.y * Screen.height );
        Vector2 _vRectSize = new Vector2( camera.rect.width * RenderTargetWidth, camera.rect.width * RenderTargetHeight );
        _ret.x = _vRectPos.x + (     ( _vRectSize.x * _pos.x ) / Common.UI.ScreenSize.x );
        _ret.y = ( RenderTargetHeight * _pos.y ) / Common.UI.ScreenSize.y;
        _ret.z = _pos.z;

        return _ret;
    }



}
