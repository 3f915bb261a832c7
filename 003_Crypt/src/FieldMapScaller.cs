/*
 * Zooms and pans an NGUI draggable map panel. Update reads pinch input, which accumulates and
 * decays to give inertia, and double taps, which start a timed zoom to a scale chosen by
 * GetTapScale. Both routes go through UpdateScale, which keeps the pinch or tap point fixed,
 * clamps the scale between MinScale and MaxScale and clamps the panel position so the map covers
 * the screen. LateUpdate then sizes the panel's clip range to the visible area. When a map camera
 * is set, it also copies the panel's position, scale and rotation onto the eight marker menus and
 * clips them to the camera's view.
 */
using UnityEngine;

/// <summary>
/// フィールドのスケール制御クラス
/// </summary>
public class FieldMapScaller : MonoBehaviour {
    //! マップのサイズ
    [SerializeField] GameObject   m_MapRotation = null;
    [SerializeField] Camera       m_MapCamera = null;
    [SerializeField] Transform    m_OffsetTrans = null;
    [SerializeField] UIRoot       m_Root = null;
    [SerializeField] UnityEngine.GameObject m_MapMenuB1;
    [SerializeField] UnityEngine.GameObject m_MapMenuB2;
    [SerializeField] UnityEngine.GameObject m_MapMenuB3;
    [SerializeField] UnityEngine.GameObject m_MapMenuB4;
    [SerializeField] UnityEngine.GameObject m_MapMenuB5;
    [SerializeField] UnityEngine.GameObject m_MapMenuC0;
    [SerializeField] UnityEngine.GameObject m_MapMenuF0;
    [SerializeField] UnityEngine.GameObject m_MapMenuF1;

    /// <summary>
    /// Map size times m_MapScale gives the contents collider and texture size in Awake; with the
    /// defaults this is 1536 by 1536.
    /// </summary>
    [SerializeField] Vector2      m_MapSize = new Vector2(1536.0f, 1536.0f);
    [SerializeField] float        m_MapScale = 1.0f;
    [SerializeField] float        m_MinScale = 1.0f;
    [SerializeField] float        m_MaxScale = 2.5f;
    /// <summary>
    /// Current zoom factor; SetScale writes it and LateUpdate divides clip sizes by it, so it must
    /// stay above zero.
    /// </summary>
    [SerializeField] float        m_NowScale = 2.0f;
    [SerializeField] float        m_AddScale = 0.0025f;
    [SerializeField] float        m_IconMaxScale = 0.5f;
    [SerializeField] float        m_PinchPlay = 0.1f;
    [SerializeField] float        m_PinchCoef = 0.8f;
    /// <summary>
    /// Scale thresholds read by ScaleMode and MiddleScale and exposed for icon fading; with the
    /// defaults they order as 1.1 &lt; 1.2 &lt; 1.55 &lt; 1.6.
    /// </summary>
    [SerializeField] float        m_IconMinScaleIn = 1.1f;
    [SerializeField] float        m_IconMinScaleOut = 1.2f;
    [SerializeField] float        m_IconMaxScaleIn = 1.6f;
    [SerializeField] float        m_IconMaxScaleOut = 1.55f;
    [SerializeField] float        m_TapScaleTime = 1.0f;
    /// <summary>
    /// GetTapScale treats any scale within this distance of m_MaxScale as maximal; with the
    /// defaults that is 2.3 and above.
    /// </summary>
    [SerializeField] float        m_TapScaleMaxPlay = 0.2f;

    Vector3 m_base_scale = Vector3.one;
    Vector3 m_panel_contens_size = Vector3.zero;

    /// <summary>
    /// Last pinch centre in UI coordinates; it is kept while the accumulated pinch decays, so
    /// inertia zooms about the same point.
    /// </summary>
    Vector2       m_pintch_pos = Vector2.zero;
    Vector2       m_tap_pos = Vector2.zero;
    /// <summary>
    /// Sum of pinch deltas; it drives zooming while above m_PinchPlay and shrinks by m_PinchCoef
    /// each frame.
    /// </summary>
    float         m_pintch_value = 0.0f;
    bool          m_is_tap_moving = false;
    /// <summary>
    /// Progress of a tap zoom from 0 to 1; m_tap_from_scale and m_tap_to_scale are its end points.
    /// </summary>
    float         m_tap_move_rate = 0.0f;
    float         m_tap_from_scale = 0.0f;
    float         m_tap_to_scale = 0.0f;
    bool          m_is_control = true;

    UIDraggablePanel      m_drag_panel = null;
    UIPanel               m_drag_panel_ui_panel = null;
    UIDragPanelContents   m_panel_contens = null;
    BoxCollider           m_panel_contens_collider = null;

    UIPanel               m_b1_panel;
    UIPanel               m_b2_panel;
    UIPanel               m_b3_panel;
    UIPanel               m_b4_panel;
    UIPanel               m_b5_panel;
    UIPanel               m_c0_panel;
    UIPanel               m_f0_panel;
    UIPanel               m_f1_panel;

    /// <summary>
    /// Set by MoveTapScale so that one held double tap starts only one zoom; cleared when the tap
    /// count drops below two.
    /// </summary>
    bool                  m_is_double_tap = false;

    UITexture[] m_textures = null;

    /// <summary>
    /// 拡大縮小モード
    /// </summary>
    [System.Serializable]
    public enum IconScaleMode
    {
        Min, Center, Max,
    }

    /// <summary>
    /// 最小スケールの取得
    /// </summary>
    public float MinScale
    {
        get { return m_MinScale; }
    }

    /// <summary>
    /// 中間スケールの取得
    /// </summary>
    public float MiddleScale
    {
        get
        {
            // With the defaults, Lerp(1.2, 1.6, 0.5) = 1.4.
            return Mathf.Lerp(m_IconMinScaleOut, m_IconMaxScaleIn, 0.5f);
        }
    }

    /// <summary>
    /// 最大スケールの取得
    /// </summary>
    public float MaxScale
    {
        get { return m_MaxScale; }
    }

    /// <summary>
    /// 現在スケールの取得
    /// </summary>
    public float NowScale
    {
        get { return m_NowScale; }
    }

    /// <summary>
    /// アイコンの最大化する時間
    /// </summary>
    public float IconMaxScale
    {
        get { return m_IconMaxScale;}
    }

    /// <summary>
    /// アイコンの境界線. 最小最大化判定用
    /// </summary>
    public float IconMinScaleIn
    {
        get { return m_IconMinScaleIn;}
    }
    public float IconMinScaleOut
    {
        get { return m_IconMinScaleOut; }
    }
    public float IconMaxScaleIn
    {
        get { return m_IconMaxScaleIn; }
    }
    public float IconMaxScaleOut
    {
        get { return m_IconMaxScaleOut; }
    }

    /// <summary>
    /// タップによる動き中かどうか
    /// </summary>
    public bool IsTapMoving
    {
        get { return  m_is_tap_moving; }
    }

    public bool IsControl {
		get {
            return m_is_control;
        }
        set {
            // The contents collider follows this flag, so dragging stops along with zoom input
            // when it is false.
            if (m_panel_contens_collider != null && m_panel_contens_collider.enabled != value)
            {
                m_panel_contens_collider.enabled = value;
            }

            m_is_control = value;
        }
	}

    /// <summary>
    /// モードを取得
    /// </summary>
    public IconScaleMode ScaleMode
    {
        get
        {
            // With the defaults, 1.6 and above is Max, below 1.2 is Min, 1.2 up to 1.55 is Center,
            // and 1.55 up to 1.6 falls through to Max.
            if (m_NowScale >= m_IconMaxScaleIn)
            {
                //! 最大化
                return IconScaleMode.Max;
            }
            if (m_NowScale < m_IconMinScaleOut)
            {
                //! 最大から戻ったのであれば
                return IconScaleMode.Min;
            }

            if (m_NowScale < m_IconMaxScaleOut && m_NowScale >= m_IconMinScaleIn)
            {
                //! 中間
                return IconScaleMode.Center;
            }
            return IconScaleMode.Max;
        }
    }

    /// <summary>
    /// 親スクリプトの初期化
    /// </summary>
    void Awake()
    {
        //! ドラッグパネルのコンポーネントを取得
        m_drag_panel = this.gameObject.GetComponent<UIDraggablePanel>();
        if (m_drag_panel != null)
        {
            m_drag_panel_ui_panel = m_drag_panel.gameObject.GetComponent<UIPanel>();
        }

        //! ドラッグパネルのコンテンツを探す
        m_panel_contens = this.gameObject.GetComponentInChildren<UIDragPanelContents>();
        if (m_panel_contens != null)
        {
            //! テクスチャのサイズに合うようにコライダーを調節
            m_panel_contens_collider 
                = m_panel_contens.gameObject.GetComponent<BoxCollider>();

            if (m_panel_contens_collider != null)
            {
                // The centre sits half a size right and down, so the collider spans out from the
                // contents origin; with 1536 and scale 1 the centre is (768, -768).
                m_panel_contens_collider.center
                    = new Vector3(m_MapSize.x * m_MapScale * 0.5f, m_MapSize.y * m_MapScale * -0.5f, 0);
                m_panel_contens_collider.size
                    = new Vector3(m_MapSize.x * m_MapScale, m_MapSize.y * m_MapScale, 1.0f);

                // Unscaled contents size; CalcMapPanelPos later multiplies it by the zoom to clamp
                // panning.
                m_panel_contens_size = m_panel_contens_collider.size;
            }
            
            // Contents scale at zoom 1; SetScale multiplies it by the zoom factor and applies the
            // result to the drag panel.
            m_base_scale = m_panel_contens.gameObject.transform.localScale;

            //! テクスチャのサイズを調整
            UITexture tex = m_panel_contens.GetComponentInChildren<UITexture>();
            if (tex != null)
            {
                tex.transform.localScale = new Vector3(m_MapSize.x * m_MapScale, m_MapSize.y * m_MapScale, 1.0f);
            }
        }

        // Every UITexture under the map, which UpdateWidget marks changed each LateUpdate.
        m_textures = this.gameObject.GetComponentsInChildren<UITexture>();

        //---------------------
        // UIパネル取得

        if (m_MapMenuB3 != null)
        {
            m_b3_panel = m_MapMenuB3.GetComponent<UIPanel>();
        }
        if (m_MapMenuB4 != null)
        {
            m_b4_panel = m_MapMenuB4.GetComponent<UIPanel>();
        }

        if (m_MapMenuB1 != null)
        {
            m_b1_panel = m_MapMenuB1.GetComponent<UIPanel>();
        }
        if (m_MapMenuF1 != null)
        {
            m_f1_panel = m_MapMenuF1.GetComponent<UIPanel>();
        }
        if (m_MapMenuF0 != null)
        {
            m_f0_panel = m_MapMenuF0.GetComponent<UIPanel>();
        }
        if (m_MapMenuC0 != null)
        {
            m_c0_panel = m_MapMenuC0.GetComponent<UIPanel>();
        }
        if (m_MapMenuB2 != null)
        {
            m_b2_panel = m_MapMenuB2.GetComponent<UIPanel>();
        }
        if (m_MapMenuB5 != null)
        {
            m_b5_panel = m_MapMenuB5.GetComponent<UIPanel>();
        }

        IsControl = true;
    }

    /// <summary>
    /// もし使うならば　今の所は使わない
    /// </summary>
    void Start()
    {

    }

    /// <summary>
    /// 更新処理
    /// </summary>
    void Update()
    {
        // Input only zooms while UI control is on, the field menu is Ready and IsControl is set;
        // the pinch decay and spring-panel handling below run regardless.
        if(GameManager.IsEnableUIControl() &&  MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldMain) == MenuStateCtrl.MenuState.Ready && IsControl)
        {
            if (!m_is_tap_moving)
            {
                float pintch = InputTouch.GetPinchInOut();
                // Small deltas still accumulate. A small delta with two fingers down skips zooming
                // this frame; otherwise the accumulated value keeps zooming while it exceeds
                // m_PinchPlay, even after the fingers lift.
                m_pintch_value += pintch;

                //! サイズ変更が無かったら
                if(Mathf.Abs(pintch) <= m_PinchPlay && InputTouch.GetTouchCount() >= 2)
                {

                }
                else if (Mathf.Abs(m_pintch_value) > m_PinchPlay)
                {
                    // Converts the pinch centre from screen pixels to UI coordinates: use_rate
                    // fits the design height to the screen, and left_offset is the horizontal
                    // margin on each side. For example, if the design size were 960 by 640 on a
                    // 1136 by 640 screen, use_rate is 1 and left_offset is 88.
                    float use_rate = Screen.height / Common.UI.ScreenSize.y;
                    float left_offset = (Screen.width - use_rate * Common.UI.ScreenSize.x) * 0.5f;
                    float adjust_ratio = NGUIUtilPos.GetAdjustRation(m_Root);
                    Vector2 pintch_pos = InputTouch.GetPinchCenterPos();
                    pintch_pos.x -= left_offset;
                    pintch_pos.x *= adjust_ratio;
                    pintch_pos.y *= adjust_ratio;
                    // Flips y so the top of the screen is 0 and the bottom is minus the design
                    // height.
                    pintch_pos.y = -(Common.UI.ScreenSize.y - pintch_pos.y);

                    // The pivot only moves when this frame's pinch is large; during inertia the
                    // previous pivot is reused.
                    if (Mathf.Abs(pintch) > m_PinchPlay)
                    {
                        m_pintch_pos = pintch_pos;
                    }

                    UpdatePintch(m_pintch_value, m_pintch_pos);
                }

                // Double taps count only while the pointer is over the panel contents, matched by
                // object name.
                if(UICamera.hoveredObject != null && UICamera.hoveredObject.name == m_panel_contens.name)
                {
                    //! タップされたら拡大する
                    if (InputTouch.GetTapCount(0) >= 2 && !m_is_double_tap)
                    {
                        // Here the tap position is multiplied by the root's adjust ratio, and
                        // MoveTapScale then removes the left offset.
                        MoveTapScale(GetTapScale(), InputTouch.GetTouchPos(0) *  NGUIUtilPos.GetAdjustRation(m_Root));
                    }
                    else if (InputTouch.GetTapCount(0) < 2)
                    {
                        m_is_double_tap = false;
                    }
                }
            }
            else
            {
                // Advances the timed zoom; with m_TapScaleTime at 1 second and 60 frames per
                // second, the rate rises about 0.0167 per frame and the zoom ends after about 60
                // frames.
                m_tap_move_rate = Mathf.Min(m_tap_move_rate + Time.deltaTime / m_TapScaleTime, 1.0f);
                if (m_tap_move_rate >= 1.0f)
                {
                    m_is_tap_moving = false;
                }

                // Interpolates from the start scale to the target and zooms about the tap point,
                // with the same pivot handling as a pinch.
                UpdateScale(Common.Math.LerpDec(m_tap_from_scale, m_tap_to_scale, m_tap_move_rate), m_tap_pos);
            }
        }

        //! スケール値の補填
        if (Mathf.Abs(m_pintch_value) > m_PinchPlay)
        {
            // Decay that produces inertia: with the default 0.8, a value of 1 falls to about 0.107
            // after ten frames and 0.086 after eleven, when it stops shrinking. The leftover is
            // not zeroed and adds to the next pinch.
            m_pintch_value *= m_PinchCoef;
        }

        // サイズ変更中はスプリングパネルを切っておく
        if (m_is_tap_moving)
        {
            // The spring panel is switched off during a tap zoom so it does not move the panel
            // while UpdateScale positions it.
            var spring_panel = m_drag_panel.gameObject.GetComponent<SpringPanel>();
            if (spring_panel != null)
            {
                spring_panel.enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs after Update has applied zoom and position, so clip ranges and marker transforms use
    /// this frame's values.
    /// </summary>
    void LateUpdate()
    {
        if(m_drag_panel != null && m_drag_panel_ui_panel != null)
        {
            var pos = m_drag_panel.transform.localPosition;
            if (m_OffsetTrans) {
                pos += m_OffsetTrans.localPosition;
                print(m_OffsetTrans.localPosition.ToString());
            }
            var rect = m_drag_panel_ui_panel.clipRange;
            // rect.x, rect.yがドラッグパネルの左上座標（スケーリングされていない状態の座標なのでスケールで割っている）
            rect.x = (-pos.x + Common.UI.ScreenHalf.x) / m_NowScale;
            rect.y = (-pos.y - Common.UI.ScreenHalf.y) / m_NowScale;
            // Width and height are the design screen size in unscaled panel units; at zoom 2 the
            // clip covers half the design size.
            rect.z = Common.UI.ScreenSize.x / m_NowScale;
            rect.w = Common.UI.ScreenSize.y / m_NowScale;

            // Assigns only when the value differs, so an unchanged zoom and position leave the
            // clip range untouched.
            if (m_drag_panel_ui_panel.clipRange != rect)
            {
                m_drag_panel_ui_panel.clipRange = rect;
            }
        }

        if (m_MapCamera != null)
        {
            //---------------------
            // マーカーの座標、サイズ、回転を制御
            Vector3 drag_panel_pos = m_drag_panel.gameObject.transform.localPosition;
            Quaternion drag_panel_rot = m_drag_panel.gameObject.transform.localRotation;
            Vector3 drag_panel_scale = new Vector3( m_NowScale, m_NowScale, m_NowScale);

            m_MapMenuB1.transform.localPosition = drag_panel_pos;
            m_MapMenuB1.transform.localScale    = drag_panel_scale;
            m_MapMenuB1.transform.localRotation = drag_panel_rot;

            m_MapMenuB2.transform.localPosition = drag_panel_pos;
            m_MapMenuB2.transform.localScale    = drag_panel_scale;
            m_MapMenuB2.transform.localRotation = drag_panel_rot;

            m_MapMenuB3.transform.localPosition = drag_panel_pos;
            m_MapMenuB3.transform.localScale    = drag_panel_scale;
            m_MapMenuB3.transform.localRotation = drag_panel_rot;

            m_MapMenuB4.transform.localPosition = drag_panel_pos;
            m_MapMenuB4.transform.localScale    = drag_panel_scale;
            m_MapMenuB4.transform.localRotation = drag_panel_rot;

            m_MapMenuB5.transform.localPosition = drag_panel_pos;
            m_MapMenuB5.transform.localScale    = drag_panel_scale;
            m_MapMenuB5.transform.localRotation = drag_panel_rot;

            m_MapMenuC0.transform.localPosition = drag_panel_pos;
            m_MapMenuC0.transform.localScale    = drag_panel_scale;
            m_MapMenuC0.transform.localRotation = drag_panel_rot;

            m_MapMenuF0.transform.localPosition = drag_panel_pos;
            m_MapMenuF0.transform.localScale    = drag_panel_scale;
            m_MapMenuF0.transform.localRotation = drag_panel_rot;

            m_MapMenuF1.transform.localPosition = drag_panel_pos;
            m_MapMenuF1.transform.localScale    = drag_panel_scale;
            m_MapMenuF1.transform.localRotation = drag_panel_rot;



            //---------------------
            // マーカーのクリッピング処理
            float t_rot_x     = m_MapCamera.transform.rotation.eulerAngles.x;
            // t_hypotenus is the camera's z distance times the cosine of its x rotation, and
            // t_range_min sums the tangents of the two edges of the vertical field of view.
            // Example: x rotation 0, field of view 60 and distance 100 give 100 and 100 * (0.577 +
            // 0.577) ≈ 115.5; t_t_range_X is that times the aspect ratio.
            float t_hypotenus = Mathf.Abs(m_MapCamera.transform.localPosition.z) * Mathf.Cos(Mathf.Deg2Rad * t_rot_x);

            float t_angle_a    = (0.5f * m_MapCamera.fieldOfView * -1.0f) + t_rot_x;
            float t_angle_b    = (0.5f * m_MapCamera.fieldOfView        ) + t_rot_x;
            float t_range_min  = t_hypotenus * ( Mathf.Abs( Mathf.Tan( Mathf.Deg2Rad * t_angle_a ) ) + Mathf.Abs( Mathf.Tan( Mathf.Deg2Rad * t_angle_b ) ) );
            float t_t_range_X  = m_MapCamera.aspect * t_range_min;

            // Offset added to the marker clip's y; it is zero when the camera has no x rotation.
            float t_shift     = 0.5f * Mathf.Abs( t_hypotenus * Mathf.Tan( Mathf.Deg2Rad * t_rot_x ) );

            var pos = m_drag_panel.transform.localPosition;
            if (m_OffsetTrans) {
                pos += m_OffsetTrans.localPosition;
                print(m_OffsetTrans.localPosition.ToString());
            }

            var rect = m_drag_panel_ui_panel.clipRange;
            // rect.x, rect.yがドラッグパネルの左上座標（スケーリングされていない状態の座標なのでスケールで割っている）
            rect.x = (-pos.x + Common.UI.ScreenHalf.x) / m_NowScale;
            // The same conversion as the drag panel clip, with y moved by t_shift and the size
            // taken from the camera's view instead of the screen.
            rect.y = (-pos.y - Common.UI.ScreenHalf.y + t_shift) / m_NowScale;
            rect.z = t_t_range_X / m_NowScale;
            rect.w = t_range_min / m_NowScale;

            //マップの回転分、クリップ範囲にも調整をかける
            float _cos = Mathf.Cos(Mathf.Deg2Rad * m_MapRotation.transform.localRotation.eulerAngles.x);
            Vector2 convert = new Vector2(rect.z, rect.w) * (1.0f / _cos);
            Vector4 clip_area = new Vector4(rect.x, rect.y, convert.x, convert.y);
            
            // All eight marker panels receive the same clip area.
            m_b1_panel.clipRange = clip_area;
            m_b2_panel.clipRange = clip_area;
            m_b3_panel.clipRange = clip_area;
            m_b4_panel.clipRange = clip_area;
            m_b5_panel.clipRange = clip_area;
            m_c0_panel.clipRange = clip_area;
            m_f0_panel.clipRange = clip_area;
            m_f1_panel.clipRange = clip_area;
        }

        // Marks every map texture changed each frame, after the panel and marker transforms have
        // moved.
        UpdateWidget();
    }

    /// <summary>
    /// タップスケールを取得
    /// </summary>
    /// <returns></returns>
    public float GetTapScale()
    {
        //! 最大時に合わして
        if (m_NowScale >= m_MaxScale - m_TapScaleMaxPlay)
        {
            // Near the maximum, a double tap zooms back out to MinScale; otherwise Min goes to
            // MiddleScale, and Center or Max goes to MaxScale. With the defaults, 2.4 gives 1, 1.0
            // gives 1.4 and 1.4 gives 2.5.
            return MinScale;
        }
        //! 最小時に合わして
        if (ScaleMode == IconScaleMode.Min) {
            return MiddleScale;
        }
        if (ScaleMode == IconScaleMode.Center)
        {
            return MaxScale;
        }
        if (ScaleMode == IconScaleMode.Max)
        {
            return MaxScale;
        }
        return 1.0f;
    }

    /// <summary>
    /// スケールの更新
    /// </summary>
    /// <param name="_scale">スケール値</param>
    private void UpdateScale(float _scale, Vector2 _pintch_pos)
    {
        // Zooms about a pivot. The panel moves along the pivot-to-panel line so its distance from
        // the pivot scales by scale / prev_scale, which keeps the map point under the pivot in
        // place. Example: panel at (-100, 0), pivot (100, 0), zoom 1 to 2 gives length 200,
        // add_length 200 and a new position of (-300, 0). The map point is 200 units right of the
        // panel before, and 400 / 2 = 200 after.
        float prev_scale = m_NowScale;

        //! すでに一定のスケールの場合は補正
        float scale = Common.Math.Limit(
            _scale, m_MinScale, m_MaxScale
        );

        //! パネルの位置を再計算
        Vector2 panel_pos = m_drag_panel.gameObject.transform.localPosition;
        // If the pivot equals the panel position, the direction is zero and only the scale
        // changes.
        Vector2 dir = (panel_pos - _pintch_pos).normalized;
        float length = Vector2.Distance(panel_pos, _pintch_pos);
        float add_length = ((length / prev_scale) * scale) - length;
        Vector2 add_pos = dir * add_length;

        Vector3 next_panel_pos = panel_pos + add_pos;
        next_panel_pos.z = m_drag_panel.gameObject.transform.localPosition.z;

        //! スケールと位置を更新
        m_NowScale = scale;
        SetScale(scale);
        // CalcMapPanelPos then clamps the new position, so near the map edges the point under the
        // pivot can shift.
        SetMapPanelPos(next_panel_pos, scale);
    }

    /// <summary>
    /// ピンチの更新
    /// </summary>
    /// <param name="_pintch"></param>
    private void UpdatePintch(float _pintch, Vector2 _pintch_pos)
    {
        float scale_add = 1.0f;
        // scale_add is the pinch times m_AddScale; for example, a pinch of 40 with 0.0025 adds
        // 0.1. Growth is capped so the scale lands exactly on m_MaxScale.
        if (_pintch > 0)
        {
            //! 最大に行かない場合は行かない
            if (m_NowScale >= m_MaxScale)
            {
                // Already at the limit, so UpdateScale is not called and the panel position is
                // left unchanged.
                return; 
            }

            //! スケール値に補正を加えて
            scale_add = m_AddScale * _pintch;

            //! もし最大まで行く場合は最大に合わす
            if (m_NowScale + scale_add >= m_MaxScale)
            {
                scale_add = m_MaxScale - m_NowScale;
            }
        }
        else if (_pintch < 0)
        {
            if (m_NowScale <= m_MinScale)
            {
                return;
            }
            scale_add = m_AddScale * _pintch;
            if (m_NowScale - scale_add <= m_MinScale)
            {
                scale_add = -(m_NowScale - m_MinScale);
            }
        }

        //! すでに一定のスケールの場合は補正
        float newScale = Common.Math.Limit(
            m_NowScale + scale_add, m_MinScale, m_MaxScale
        );

        // The final Limit keeps the result within MinScale and MaxScale whatever the branches
        // produced.
        UpdateScale(newScale, _pintch_pos);
    }

    /// <summary>
    /// スケールをセット
    /// </summary>
    /// <param name="_scale">スケールのパラメーター</param>
    public void SetScale(float _scale)
    {
        //! スケールを一定の状態で補填
        float scale = Common.Math.Limit(
            _scale, m_MinScale, m_MaxScale
        );

        // Scale is clamped before it is applied; the panel transform and the UIDraggablePanel
        // scale both receive the base contents scale times the factor.
        Vector3 next_scale = m_base_scale * scale;

        m_drag_panel.gameObject.transform.localScale = next_scale;
        m_drag_panel.scale = next_scale;

        //! 現在のスケールを保持する
        m_NowScale = _scale;
    }

    /// <summary>
    /// マップの座標を指定
    /// </summary>
    /// <param name="_position">座標値</param>
    /// <param name="_scale">スケール値</param>
    public void SetMapPanelPos(Vector3 _position, float _scale)
    {
        SetViewPosDirect(CalcMapPanelPos(_position, _scale));
    }

    /// <summary>
    /// Applies a position without clamping; nothing happens without a drag panel.
    /// </summary>
    public void SetViewPosDirect(Vector3 _position)
    {
        if (m_drag_panel == null) { return; }

        m_drag_panel.transform.localPosition = _position;
    }

    public Vector3 GetViewPos()
    {
        if (m_drag_panel == null) { return Vector3.zero; }

        return m_drag_panel.transform.localPosition;
    }

    /// <summary>
    /// Clamps so the scaled map still covers the screen: x lies between minus the overflow width
    /// and 0, and y between 0 and the overflow height. Example: contents 1536 wide at zoom 2 give
    /// 3072, so with a design width of 960, x is kept within -2112 to 0. Returns zero when the drag
    /// panel or contents are missing.
    /// </summary>
    public Vector3 CalcMapPanelPos(Vector3 _position, float _scale)
    {
        if (m_drag_panel == null) { return Vector3.zero; }

        if (m_panel_contens == null) { return Vector3.zero; }

        Vector2 layoutsize = m_panel_contens_size * _scale;

        Vector3 calc_pos = Vector3.zero;
        calc_pos.x = Common.Math.Limit(_position.x, -(layoutsize.x - Common.UI.ScreenSize.x), 0);
        calc_pos.y = Common.Math.Limit(_position.y, 0, layoutsize.y - Common.UI.ScreenSize.y);

        return calc_pos;
    }

    /// <summary>
    /// ウィジットの更新
    /// </summary>
    void UpdateWidget()
    {
        foreach (UITexture tex in m_textures)
        {
            tex.MarkAsChangedLite();
        }
    }

    /// <summary>
    /// Starts a timed zoom that Update runs; a request during a running zoom, or to the current
    /// scale, is ignored. The pinch sum is cleared so inertia does not fight the animation, and the
    /// tap point gets the same left-offset and y-flip conversion as a pinch centre.
    /// </summary>
    public void MoveTapScale(float _scale, Vector2 _tap_pos)
    {
        if (m_is_tap_moving) 
        {
            return;
        }

        if (m_NowScale == _scale) 
        {
            return;
        }

        float use_rate = Screen.height / Common.UI.ScreenSize.y;
        float left_offset = (Screen.width - use_rate * Common.UI.ScreenSize.x) * 0.5f;

        m_is_double_tap = true;
        m_pintch_value = 0.0f;
        m_tap_pos = _tap_pos;
        m_tap_pos.x -= left_offset;
        m_tap_pos.y = -(Common.UI.ScreenSize.y - m_tap_pos.y);
        m_is_tap_moving = true;
        m_tap_move_rate = 0.0f;
        m_tap_from_scale = m_NowScale;
        m_tap_to_scale = _scale;
    }
}
