/*
 * Material tile that drops out of the board into the crafting station and then flies to it as a
 * curved beam. Setup parents and skins the tile and tweens it down one row. When that tween
 * completes, CompleteHandler passes the tile to the PuzzleMakingBase found under "Making", which
 * later calls RunAction. RunAction reports the fall to PuzzleManager, plays a disappear effect,
 * and starts CreateLineEffect. That coroutine draws a spline line from the tile to
 * MATERIAL_BEAM_DEST with a trail riding along it. When the line animation ends, it destroys the
 * line and this object and calls OnMaterialBeamArrived.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// パズルアイテム制御
/// </summary>
public class PuzzleEffectMaterial : MonoBehaviour {
    // 制御変数
    private Vector3 m_parent_pos = Vector3.zero;

    [SerializeField]
    private UISprite m_sprite;

    // 軌道ライン検出パラメータ
    [SerializeField]
    private Vector2 m_trj_line_spring;  // バネ値
    [SerializeField]
    private float m_trj_line_width;     // 線幅
    [SerializeField]
    private int m_trj_line_division;    // 分割数

    // 軌道ライン表示パラメータ
    [SerializeField]
    private Material m_trj_line_shader;                 // マテリアル
    [SerializeField]
    private Texture2D m_trj_line_tex_head;  // テクスチャ
    [SerializeField]
    private Texture2D m_trj_line_tex_body;  // テクスチャ
    [SerializeField]
    private Texture2D m_trj_line_tex_tail;  // テクスチャ

    private GameObject m_obj_trj_line;
    private AspectCamera m_aspect_camera;

    /// <summary>
    /// The line coroutine runs on this object rather than through StartCoroutine, and it only
    /// advances when Update calls MoveNext.
    /// </summary>
    private Coroutiner m_coroutiner = new Coroutiner();

    // 制御変数
    private PuzzleManager.MakeType m_make_type = PuzzleManager.MakeType.None;
    private PuzzleManager m_puzzle_manager;
    private int m_idx;
    private PuzzleMakingBase m_making; // 錬金台の挙動 

    /// <summary>
    /// This flag is static and shared by every tile, so beams that start in the same frame play the
    /// launch sound only once; it is cleared one frame after being set.
    /// </summary>
    private static bool s_beam_se_is_played = false; // 演出パーティクル再生重複防止

    public void Awake() {
        // The lookup is by name. CreateLineEffect parents lines and copies the layer from this
        // object without a null check.
        m_obj_trj_line = GameObject.Find("TrajLines");

        // If the camera is missing, CreateLineEffect ends immediately, before any cleanup or
        // arrival notification.
        GameObject cam_obj = GameObject.Find("Camera_Persp");
        if (cam_obj != null) {
            m_aspect_camera = cam_obj.GetComponent<AspectCamera>();
        }
    }

    void Update() {
        m_coroutiner.MoveNext();
    }

    // 初期化
    public void Setup( int _idx, Vector2 _pos, UIAtlas _atlas, string _sprite_name, GameObject _parent, PuzzleManager _mngr, Vector3 _parent_pos ) {
        transform.parent = _parent.transform;

        m_sprite.atlas = _atlas;
        m_sprite.spriteName = _sprite_name;

        transform.localPosition = new Vector3(_pos.x, _pos.y, -4.0f);
        transform.localScale = Vector3.one;
        m_sprite.MakePixelPerfect();

        m_idx = _idx;
        m_puzzle_manager = _mngr;
        m_parent_pos = _parent_pos;
        // The make type is read once here, and it decides both the fall path and whether the tile
        // shrinks.
        m_make_type = m_puzzle_manager.PuzzleMakeType;
        {
            GameObject making = GameObject.Find("Making");
            // If no making object exists, CompleteHandler does nothing and nothing calls
            // RunAction.
            if (making != null) {
                m_making = making.GetComponentInChildren<PuzzleMakingBase>();
            }
        }

        // 行き先設定
        Vector3[] path = new Vector3[3] {
            new Vector3( _pos.x, _pos.y, -4.0f ),
            new Vector3( _pos.x, _pos.y - PuzzleManager.PANEL_GAP_H * 0.5f, -4.0f ),
            new Vector3( _pos.x, _pos.y - PuzzleManager.PANEL_GAP_H, -4.0f ),
        };
        // For smithy and craft, a tile in the leftmost or rightmost column swerves one column
        // inward as it falls, so it stays within the board.
        if( m_make_type == PuzzleManager.MakeType.Smithy || m_make_type == PuzzleManager.MakeType.Craft ) {
            // 端の場所に落ちていくルートを割り引く
            int w = _idx % PuzzleManager.PANEL_NUM_W;
            // For column 0, the midpoint shifts a quarter PANEL_GAP_W to the right and the end
            // point a full PANEL_GAP_W to the right, so the tile lands over column 1; the
            // rightmost column mirrors this.
            if( w == 0 ) {
                path[1].x += PuzzleManager.PANEL_GAP_W * 0.25f;
                path[2].x += PuzzleManager.PANEL_GAP_W;
            }
            else if( w == PuzzleManager.PANEL_NUM_W-1 ) {
                path[1].x -= PuzzleManager.PANEL_GAP_W * 0.25f;
                path[2].x -= PuzzleManager.PANEL_GAP_W;
            }
        }

        // The path goes from the start, to half a row down, to a full row down, over 0.3 s. On
        // completion, iTween calls CompleteHandler by name.
        iTween.MoveTo(
            gameObject,
            iTween.Hash(
                "path", path,
                "islocal", true,
                "movetopath", false,
                "time", 0.3f,
                "easeType", iTween.EaseType.easeInOutQuad,
                "oncomplete", "CompleteHandler",
                "oncompleteparams", "Complete"
            )
        );

        // For alchemy and magic, the tile shrinks to zero over the same 0.3 s as the move, so it
        // vanishes as it lands; RunAction restores the scale.
        if( m_make_type == PuzzleManager.MakeType.Alchemy || m_make_type == PuzzleManager.MakeType.Magic ) {
            iTween.ScaleTo(
                gameObject,
                iTween.Hash(
                    "scale", Vector3.one * 0.0f,
                    "islocal", true,
                    "time", 0.3f,
                    "easeType", iTween.EaseType.easeInQuad
                )
            );
        }
    }

    private void CompleteHandler(string message) {
        if( m_making != null ) {
            // The column passed is the tile's original column, not the swerved landing column; the
            // alchemy station uses it to pick which flask to animate.
            m_making.FallMaterial( this, m_idx % PuzzleManager.PANEL_NUM_W );
        }
    }

    // 落ちたときの演出
    public void RunAction( float _ofs_eff_y ) {
        // The scale is reset because the disappear effect below is parented to this transform, and
        // a zero scale would collapse it.
        transform.localScale = Vector3.one;

        // 錬成ターン数更新
        m_puzzle_manager.OnFallMaterial( m_idx, m_sprite.spriteName );
        m_sprite.enabled = false;

        GameObject effect = EffectManager.CreateGameObject(PuzzleManager.EFF_NAME_DISAPPEAR, new Vector3( 0.0f, 0.0f, 0.0f ), new Quaternion(), Vector3.zero );
        effect.transform.parent = transform;
        effect.transform.localPosition = new Vector3( 0, _ofs_eff_y, -30.0f );
        effect.transform.localScale = new Vector3( 200.0f, 200.0f, 1.0f );
        effect.transform.localEulerAngles = new Vector3( 0.0f, 180.0f, 0.0f );
        EffectAnimation anime = effect.GetComponent<EffectAnimation>();

        anime.AutoDelete(delegate {});

        // スクリーンから依存しない場所での点の座標を求める

        float ofs_height = 0.0f;    // 処理が非同期で追いつかないので手動で補正する

        GameObject root_obj = GameObject.Find("PuzzleRoot");
        if( root_obj != null ) {
            NGUIUtilScalableUIRoot root = root_obj.GetComponent<NGUIUtilScalableUIRoot>();
            if( root != null ) {
                ofs_height = root.manualHeight;
            }
        }
        
        // ラインエフェクティング
        Vector2 start_pos_2d = Vector2.zero;

        // The start point is the tile's local position plus the parent's position plus that
        // height.
        Vector2 obj_pos = gameObject.transform.localPosition;
        start_pos_2d.x = obj_pos.x + m_parent_pos.x;
        start_pos_2d.y = ofs_height + obj_pos.y + m_parent_pos.y;

        Vector2 end_pos_2d = m_puzzle_manager.MATERIAL_BEAM_DEST;
        end_pos_2d.y = ofs_height + end_pos_2d.y;

        m_coroutiner.Start( CreateLineEffect( start_pos_2d, end_pos_2d ) );
    }    

    // 軌道ラインの再現
    IEnumerator CreateLineEffect( Vector2 _start_pos_2d, Vector2 _end_pos_2d ) {
        if( m_aspect_camera == null ) { yield break; }

        // 2dの座標を3dに変換
        Vector3 start_pos_screen = m_aspect_camera.CalcScreenPointWithoutAspectRect(_start_pos_2d);
        // The start is placed 1 unit past the near plane and the end 2 units past it, so both
        // endpoints convert to world points in front of the camera.
        start_pos_screen.z = m_aspect_camera.camera.near + 1.0f;
        Vector3 start_pos = AspectCamera.ScreenToWorldPoint( start_pos_screen );

        Vector3 end_pos_screen = m_aspect_camera.CalcScreenPointWithoutAspectRect(_end_pos_2d);
        end_pos_screen.z = m_aspect_camera.camera.near + 2.0f;
        Vector3 end_pos = AspectCamera.ScreenToWorldPoint( end_pos_screen );

        // バネ計算
        int x = m_idx % PuzzleManager.PANEL_NUM_W - PuzzleManager.PANEL_NUM_W / 2;
        x = ( x == 0 ) ? 1 : x;

        Vector3 throw_vec = Vector3.zero;
        // The vector (x*0.2, 1) is normalised and then scaled per axis by m_trj_line_spring. For x
        // = -3, (-0.6, 1) normalises to about (-0.514, 0.857).
        Vector2 throw_intensity = Vector2.Scale( new Vector2( x * 0.2f, 1.0f ).normalized, m_trj_line_spring );
        // The sideways part follows the camera's right vector in the xz plane, while the upward
        // part stays on world y.
        Vector3 vec_horizon = m_aspect_camera.transform.right;
        throw_vec.x = vec_horizon.x * throw_intensity.x;
        throw_vec.y = throw_intensity.y;
        throw_vec.z = vec_horizon.z * throw_intensity.x;

        // ３点計算
        Vector3 center = 0.5f * ( start_pos + end_pos ) + throw_vec;

        // 保管点算出
        Vector3[] points_intp = Spline.Interpolate(
            new Vector3[] { start_pos, center, end_pos },
            m_trj_line_division
        );

        // 線エフェクト
        Liner line = null;
        float time = 0.0f;
        float anim_time = PuzzleManager.TIME_LINE_EFFECT;

        GameObject obj_line = Liner.CreateObject<Vector3>(
            points_intp,
            m_trj_line_tex_tail,
            m_trj_line_width,
            m_trj_line_shader,
			true,
            1.0f
        );
        
        // 表示位置調整
        if( obj_line != null ) {
            obj_line.transform.parent = m_obj_trj_line.transform;
            obj_line.transform.localPosition = Vector3.zero;
            obj_line.transform.localRotation = Quaternion.identity;
            obj_line.transform.localScale = Vector3.one;
            obj_line.layer = m_obj_trj_line.layer;

            // アニメーション
            line = obj_line.GetComponent<Liner>();

            // Each material takes the texture at the same index from the tail, body, head order.
            Material[] materials = line.materials;
            Texture[] textures = new Texture[3] {
                m_trj_line_tex_tail,
                m_trj_line_tex_body,
                m_trj_line_tex_head,
            };
            for( int i = 0; i < materials.Length; ++i ) {
                materials[i].SetTexture("_ColorTex0",  textures[i] );
            }

            Color32 color_1st = new Color32( 255, 255, 255, 255 );
            Color32 color_2nd = new Color32( 0, 0, 0, 0 );
            Color32 color_bgn = new Color32( 32, 32, 32, 0 );

            line.CreateSharingColorBuffer();
            // The vertex colour starts fully transparent and is animated from opaque white back to
            // transparent over TIME_LINE_EFFECT. Vertices 0 to 1 are tinted a dim grey with zero
            // alpha.
            line.Vcolor = color_2nd;
            line.AnimChangeColor( color_1st, color_2nd, anim_time, 0.0f, 1.0f, 0.8f );
            line.ChangeVertexColor( color_bgn, 0u, 1u, true );
        }

        // トレイルエフェクトの生成
        Mesh mesh = line.GetMesh;
        Vector3 init_pos = Vector3.zero;
        if( mesh != null ) {
            // The trail starts at the first mesh vertex.
            init_pos = mesh.vertices[0];
        }

        GameObject eff_trajectory = EffectManager.CreateGameObject(PuzzleManager.EFF_NAME_TRAJECTORY, init_pos, Quaternion.identity, Vector3.zero );
        if( eff_trajectory != null ) {
            eff_trajectory.transform.parent = obj_line.transform;
            eff_trajectory.transform.localPosition = init_pos;
            eff_trajectory.transform.localScale = Vector3.one;
            SetLayer( eff_trajectory, m_obj_trj_line.layer );

            if( s_beam_se_is_played == false ) {
                // see 081_魔女の湧水_錬金音
                SoundManager.Play( SND_TYP.SE, 30030, 1.0f, 0.0f, 0.0f );
                s_beam_se_is_played = true;
            }

            // One frame is waited before clearing the shared flag, so only beams started in the
            // same frame share one sound.
            yield return null;

            s_beam_se_is_played = false;

            // The trail index is time/anim_time, capped at 1, times the vertex count. For example,
            // with 40 vertices halfway through, it sits on vertex 20. At the end the index equals
            // the count and fails the bounds check, so the trail stays at its last position.
            while( line == null || line.IsAnimation ) {
                int vertex_num = mesh.vertices.Length;
                    
                // 現在位置の更新
                float rat = Mathf.Min( time / anim_time, 1.0f );
                int now_idx = (int)( rat * vertex_num );
					
                if ( now_idx < vertex_num ) {
                    Vector3 pos = mesh.vertices[ now_idx ];
                    eff_trajectory.transform.localPosition = pos;
                }

                time += Time.deltaTime;

                yield return null;
            }
        }

        // Destroying the line also removes the trail effect parented under it. The manager is then
        // told the beam arrived, and the tile destroys itself.
        if( obj_line != null ) {
            GameObject.Destroy( obj_line.gameObject );
        }

        m_puzzle_manager.OnMaterialBeamArrived();
        GameObject.Destroy(gameObject);

        yield break;
    }

    /// <summary>
    /// レイヤー変更
    /// </summary>
    static public void SetLayer( GameObject _obj, int _layer ) {
        // Sets the layer recursively through all children, so a camera culling by layer renders
        // every particle in the trail.
        _obj.layer = _layer;
        for( int i = 0, iMax = _obj.transform.childCount; i < iMax; ++i ) {
            Transform tf = _obj.transform.GetChild( i );
            if( tf == null ) { continue; }

            GameObject obj = tf.gameObject;
            SetLayer( obj, _layer );
        }
    }
}
