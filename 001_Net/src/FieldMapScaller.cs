/*
 * Zooms and pans an NGUI draggable map panel. In Update, a pinch feeds a summed value that keeps
 * zooming and decays after release. A double tap on the map content instead starts a timed tween
 * from NowScale to GetTapScale(). Both paths end in UpdateScale, which clamps the scale, keeps the
 * touched point in place and clamps the position. LateUpdate rebuilds the clip range from position
 * and NowScale, and makes eight menu layers copy the panel's transform with a clip widened for
 * camera tilt.
 */
using UnityEngine;

public class FieldMapScaller : MonoBehaviour
{
    /// <summary>
    /// When null, input is handled every frame. When set, pinch and tap run only on frames where it
    /// returns true, but pinch decay still runs.
    /// </summary>
    public System.Func<bool> ControlFunc { get { return this.m_ctrl_func; } set { this.m_ctrl_func = value; } }

    //サイズ
    [SerializeField]
    private Vector2 m_MapSize = new Vector2(1536.0f, 1536.0f);

    //マップオブジェクトの大きさ
    [SerializeField]
    private float m_MapScale = 1.0f;
    //最小拡大率
    [SerializeField]
    private float m_MinScale = 1.0f;
    public float MinScale { get { return this.m_MinScale; } }

    /// <summary>
    /// Local scale of the content, read in Awake. SetScale multiplies it by the zoom and puts the
    /// result on the drag panel, not the content.
    /// </summary>
    private Vector3 m_base_scale = Vector3.one;
    //最大拡大率
    [SerializeField]
    private float m_MaxScale = 2.5f;
    /// <summary>
    /// Halfway between IconMinScaleOut and IconMaxScaleIn. With the defaults, (1.2 + 1.6) / 2 =
    /// 1.4, which ScaleMode reports as Center.
    /// </summary>
    public float MiddleScale{ get{ return Mathf.Lerp(this.m_IconMinScaleOut, this.m_IconMaxScaleIn, 0.5f);} }
    public float MaxScale { get { return this.m_MaxScale; } }
    //現在の拡大率
    [SerializeField]
    private float m_NowScale = 2.0f;
    public float NowScale { get { return this.m_NowScale; } }

    //拡大率計算倍
    [SerializeField]
    private float m_AddScale = 0.0025f;

    //アイコンの最大拡大率
    [SerializeField]
    private float m_IconMaxScale = 0.5f;
    public float IconMaxScale { get { return this.m_IconMaxScale; } }

    //ピンチ無効戻り値
    [SerializeField]
    private float m_PinchPlay = 0.1f;
    //ピンチ戻り値倍数
    [SerializeField]
    private float m_PinchCoef = 0.8f;


    //アイコン表示倍率
    [SerializeField]
    private float m_IconMinScaleIn = 1.1f;
    public float IconMinScaleIn { get { return this.m_IconMinScaleIn; } }
    [SerializeField]
    private float m_IconMinScaleOut = 1.2f;
    public float IconMinScaleOut { get { return this.m_IconMinScaleOut; } }
    [SerializeField]
    private float m_IconMaxScaleIn = 1.6f;
    public float IconMaxScaleIn { get { return this.m_IconMaxScaleIn; } }
    [SerializeField]
    private float m_IconMaxScaleOut = 1.55f;
    public float IconMaxScaleOut { get { return this.m_IconMaxScaleOut; } }

    //マップ遷移時間
    [SerializeField]
    private float m_TapScaleTime = 1.0f;
    //マップ拡大遷移時の最大移動率
    [SerializeField]
    private float m_TapScaleMaxPlay = 0.2f;

    /// <summary>
    /// True from MoveTapScale until the tween rate reaches 1. While it is set, pinch and double tap
    /// are ignored and the spring panel is kept off.
    /// </summary>
    public bool IsTapMoving { get { return this.m_is_tap_moving; } }



    public enum IconScaleMode
    {
        Min, Center, Max
    }
    //アイコン拡大度よる状態
    public IconScaleMode ScaleMode
    {
        // Paired In/Out thresholds make the bands overlap. With the defaults, 1.0 is Min, 1.4 is
        // Center, and 1.6 or more is Max. A value of 1.57 fails every test and falls through to
        // Max.
        get
        {
            if (this.m_NowScale >= this.m_IconMaxScaleIn)
            {
                return IconScaleMode.Max;
            }
            else if (this.m_NowScale < this.m_IconMinScaleOut)
            {
                return IconScaleMode.Min;
            }
            else if (this.m_NowScale < this.m_IconMaxScaleOut && this.m_NowScale >= this.m_IconMinScaleIn)
            {
                return IconScaleMode.Center;
            }

            return IconScaleMode.Max;
        }
    }



    [SerializeField]
    private GameObject m_MapRotation;
    //mapカメラ
    [SerializeField]
    private Camera m_MapCamera;
    [SerializeField]
    private Transform m_OffsetTrans;
    [SerializeField]
    private UIRoot m_Root;
    [SerializeField]
    private GameObject m_MapMenuB1;
    [SerializeField]
    private GameObject m_MapMenuB2;
    [SerializeField]
    private GameObject m_MapMenuB3;
    [SerializeField]
    private GameObject m_MapMenuB4;
    [SerializeField]
    private GameObject m_MapMenuB5;
    [SerializeField]
    private GameObject m_MapMenuC0;
    [SerializeField]
    private GameObject m_MapMenuF0;
    [SerializeField]
    private GameObject m_MapMenuF1;


    private UIDraggablePanel m_drag_panel;
    private UIPanel m_drag_panel_ui_panel;
    private UIDragPanelContents m_panel_contens;
    private BoxCollider m_panel_contens_collider;
    /// <summary>
    /// Unscaled content size taken from the collider in Awake. CalcMapPanelPos multiplies it by the
    /// zoom to get scroll limits. It stays zero if no collider was found.
    /// </summary>
    private Vector3 m_panel_contens_size = Vector3.zero;

    /// <summary>
    /// Pinch movement summed across frames. While its magnitude exceeds m_PinchPlay, Update zooms
    /// with it and multiplies it by m_PinchCoef, so zoom coasts after the fingers lift.
    /// MoveTapScale zeroes it.
    /// </summary>
    private float m_pintch_value = 0.0f;
    /// <summary>
    /// Replaced only on frames with pinch motion beyond the dead zone, so coasting zoom keeps
    /// centering on the last finger position.
    /// </summary>
    private Vector2 m_pintch_pos = Vector2.zero;
    private Vector2 m_tap_pos = Vector2.zero;
    private bool m_is_control = true;

    private bool m_is_tap_moving = false;
    /// <summary>
    /// Tween progress from 0 to 1, used to interpolate between m_tap_from_scale and m_tap_to_scale.
    /// </summary>
    private float m_tap_move_rate = 0.0f;
    private float m_tap_from_scale = 0.0f;
    private float m_tap_to_scale = 0.0f;

    //別パネル値
    private UIPanel m_b1_panel;
    private UIPanel m_b2_panel;
    private UIPanel m_b3_panel;
    private UIPanel m_b4_panel;
    private UIPanel m_b5_panel;
    private UIPanel m_c0_panel;
    private UIPanel m_f0_panel;
    private UIPanel m_f1_panel;

    /// <summary>
    /// Set when a double tap starts a tween and cleared only after the tap count drops below 2, so
    /// a held double tap zooms once.
    /// </summary>
    private bool m_is_double_tap = false;

    private UITexture[] m_textures = null;




    private System.Func<bool> m_ctrl_func = null;



    public bool IsControl {
        get { return this.m_is_control; }
        // Toggling the content collider also blocks or allows dragging. Before Awake finds the
        // collider, only the flag changes.
        set {
            if (this.m_panel_contens_collider != null)
            {
                if (this.m_panel_contens_collider.enabled != value)
                {
                    this.m_panel_contens_collider.enabled = value;
                }
            }

            this.m_is_control = value;
        
        }
    }


	void Awake ()
	{
		this.m_drag_panel = this.gameObject.GetComponent<UIDraggablePanel>();
        if (this.m_drag_panel != null)
        {
            this.m_drag_panel_ui_panel = this.m_drag_panel.gameObject.GetComponent<UIPanel>();
        }


        this.m_panel_contens = this.gameObject.GetComponentInChildren<UIDragPanelContents>();
        if (this.m_panel_contens != null)
        {
            this.m_panel_contens_collider = this.m_panel_contens.gameObject.GetComponent<BoxCollider>();
            if (this.m_panel_contens_collider != null)
            {
                // Content grows down from its top-left corner, hence the negative y center. With
                // 1536 x 1536 at map scale 1, the center is (768, -768, 0) and the size is (1536,
                // 1536, 1).
                this.m_panel_contens_collider.center = new Vector3(this.m_MapSize.x * this.m_MapScale * 0.5f, this.m_MapSize.y * this.m_MapScale * -0.5f, 0.0f);
                this.m_panel_contens_collider.size = new Vector3(this.m_MapSize.x * this.m_MapScale, this.m_MapSize.y * this.m_MapScale, 1.0f);
                this.m_panel_contens_size = this.m_panel_contens_collider.size;
            }


            // Zoom is applied to the drag panel above the content, so this base value is not
            // changed by zooming.
            this.m_base_scale = this.m_panel_contens.gameObject.transform.localScale;
            

            UITexture texture = this.m_panel_contens.GetComponentInChildren<UITexture>();
            if (texture != null)
            {
                // Only the first UITexture found under the content is stretched to the map size.
                texture.transform.localScale = new Vector3(this.m_MapSize.x * this.m_MapScale, this.m_MapSize.y * this.m_MapScale, 1.0f);
            }
        }


        this.m_textures = this.gameObject.GetComponentsInChildren<UITexture>();


        if(this.m_MapMenuB3 != null)
        {
            this.m_b3_panel = this.m_MapMenuB3.GetComponent<UIPanel>();
        }

        if(this.m_MapMenuB4 != null)
        {
            this.m_b4_panel = this.m_MapMenuB4.GetComponent<UIPanel>();
        }

        if(this.m_MapMenuB1 != null)
        {
            this.m_b1_panel = this.m_MapMenuB1.GetComponent<UIPanel>();
        }

        if(this.m_MapMenuF1 != null)
        {
            this.m_f1_panel = this.m_MapMenuF1.GetComponent<UIPanel>();
        }

        if(this.m_MapMenuF0 != null)
        {
            this.m_f0_panel = this.m_MapMenuF0.GetComponent<UIPanel>();
        }
        if (this.m_MapMenuC0 != null)
        {
            this.m_c0_panel = this.m_MapMenuC0.GetComponent<UIPanel>();
        }

        if(this.m_MapMenuB2 != null)
        {
            this.m_b2_panel = this.m_MapMenuB2.GetComponent<UIPanel>();
        }

        if(this.m_MapMenuB5 != null)
        {
            this.m_b5_panel = this.m_MapMenuB5.GetComponent<UIPanel>();
        }


        this.IsControl = true;
    }

	// Use this for initialization
	void Start () {}
	
	// Update is called once per frame
	void Update ()
    {
        if (this.m_ctrl_func == null || this.m_ctrl_func())
        {
            if (this.IsControl)
            {
                if (this.m_is_tap_moving == false)
                {
                    // Positive deltas zoom in and negative ones zoom out, as UpdatePintch reads
                    // them.
                    float inout = InputTouch.GetPinchInOut();
                    this.m_pintch_value += inout;
                    // With two or more fingers down but motion inside the dead zone, the sum is
                    // left alone and nothing zooms. Otherwise, including after release, zoom runs
                    // while the sum exceeds the dead zone.
                    if (Mathf.Abs(inout) <= this.m_PinchPlay && InputTouch.GetTouchCount() >= 2)
                    {
                    }
                    else if (Mathf.Abs(this.m_pintch_value) > this.m_PinchPlay)
                    {

                        //画面外までスクロールできる
                        float ratioY = Screen.height / Common.UI.ScreenSize.y;
                        // Horizontal letterbox margin in screen pixels. For example, a 1280 x 640
                        // screen with a 960 x 640 design size gives ratioY 1 and marginX (1280 -
                        // 960) / 2 = 160.
                        float marginX = (Screen.width - ratioY * (Common.UI.ScreenSize.x)) * 0.5f;

                        float adjust = NGUIUtilPos.GetAdjustRation(this.m_Root);
                        Vector2 poss = InputTouch.GetPinchCenterPos();
                        poss.x -= marginX;
                        poss.x *= adjust;
                        // The margin is removed in pixels before converting to UI units. Then y is
                        // flipped, because the panel's y runs downward from 0: bottom y 0 becomes
                        // -ScreenSize.y and the top becomes 0.
                        poss.y *= adjust;
                        //上下逆になるので-1を掛けて調整
                        poss.y = -(Common.UI.ScreenSize.y - poss.y);

                        if (Mathf.Abs(inout) > this.m_PinchPlay)
                        {
                            this.m_pintch_pos = poss;
                        }
                        this.UpdatePintch(this.m_pintch_value, this.m_pintch_pos);
                    }


                    //ダブルタップ
                    if (UICamera.hoveredObject != null)
                    {
                        // Counts only when the hovered object has the content's name, so taps on
                        // other widgets don't zoom.
                        if (UICamera.hoveredObject.name == this.m_panel_contens.name)
                        {
                            if (InputTouch.GetTapCount(0) >= 2 && this.m_is_double_tap == false)
                            {
                                if (NowScale < GetTapScale())
                                {
                                    SoundUtil.PlaySE("se_fld_zoom_in");
                                }
                                else
                                {
                                    SoundUtil.PlaySE("se_fld_zoom_out");
                                }

                                // The touch position is converted to UI units here, and
                                // MoveTapScale removes the margin and flips y. It also sets
                                // m_is_double_tap, so this branch waits for the tap count to fall.
                                this.MoveTapScale(this.GetTapScale(), InputTouch.GetTouchPos(0) * NGUIUtilPos.GetAdjustRation(this.m_Root));
                            }
                            else if (InputTouch.GetTapCount(0) < 2)
                            {
                                this.m_is_double_tap = false;
                            }
                        }
                    }
                }
                else
                {
                    // Advances by frame time over m_TapScaleTime. At 1 second and 60 frames per
                    // second this is about 0.0167 per frame, clamped at 1.
                    this.m_tap_move_rate = Mathf.Min(this.m_tap_move_rate + (Time.deltaTime / this.m_TapScaleTime), 1.0f);
                    if (this.m_tap_move_rate >= 1.0f)
                    {
                        this.m_is_tap_moving = false;
                    }


                    this.UpdateScale(Common.Math.LerpDec(this.m_tap_from_scale, this.m_tap_to_scale, this.m_tap_move_rate), this.m_tap_pos);
                }
            }
        }


        // Decay runs even when input is gated off. With coef 0.8 and play 0.1, the sum goes 0.5,
        // 0.4, 0.32, and so on. The first value at or below 0.1 stays and is added to the next
        // pinch.
        if (Mathf.Abs(this.m_pintch_value) > this.m_PinchPlay)
        {
            this.m_pintch_value *= this.m_PinchCoef;
        }


        //スクロール停止
        if (this.m_is_tap_moving)
        {
            // Keeps NGUI's SpringPanel from moving the panel toward its own target while the tween
            // places it.
            SpringPanel sp = this.m_drag_panel.gameObject.GetComponent<SpringPanel>();
            if (sp != null)
            {
                sp.enabled = false;
            }
        }
    }

    void LateUpdate()
    {
        if (this.m_drag_panel != null && this.m_drag_panel_ui_panel != null)
        {
            Vector3 drag_local_pos = this.m_drag_panel.transform.localPosition;
            if(this.m_OffsetTrans)
            {
                drag_local_pos += this.m_OffsetTrans.localPosition;
                Debug.Log(this.m_OffsetTrans.localPosition.ToString());
            }
            
            // The panel is scaled by NowScale, so screen values are divided by it to get content
            // units. For example, panel x -400, half width 480 and scale 2 give center x (400 +
            // 480) / 2 = 440 and width 960 / 2 = 480.
            Vector4 clip_range = this.m_drag_panel_ui_panel.clipRange;
            clip_range.x = (-drag_local_pos.x + Common.UI.ScreenHalf.x) / this.m_NowScale;
            clip_range.y = (-drag_local_pos.y - Common.UI.ScreenHalf.y) / this.m_NowScale;
            clip_range.z = Common.UI.ScreenSize.x / this.m_NowScale;
            clip_range.w = Common.UI.ScreenSize.y / this.m_NowScale;
            if(this.m_drag_panel_ui_panel.clipRange != clip_range)
            {
                this.m_drag_panel_ui_panel.clipRange = clip_range;
            }
        }


        // Each menu layer copies the drag panel's position, rotation and uniform NowScale, so its
        // icons follow the map. This block needs the drag panel, every menu object and every menu
        // panel to be set.
        if (this.m_MapCamera != null)
        {
            Vector3 drag_local_pos = this.m_drag_panel.gameObject.transform.localPosition;
            Quaternion drag_local_rot = this.m_drag_panel.gameObject.transform.localRotation;
            Vector3 drag_local_scale = new Vector3(this.m_NowScale, this.m_NowScale, this.m_NowScale);


            //別パネルのいちを修正
            this.m_MapMenuB1.transform.localPosition = drag_local_pos;
            this.m_MapMenuB1.transform.localScale = drag_local_scale;
            this.m_MapMenuB1.transform.localRotation = drag_local_rot;

            this.m_MapMenuB2.transform.localPosition = drag_local_pos;
            this.m_MapMenuB2.transform.localScale = drag_local_scale;
            this.m_MapMenuB2.transform.localRotation = drag_local_rot;

            this.m_MapMenuB3.transform.localPosition = drag_local_pos;
            this.m_MapMenuB3.transform.localScale = drag_local_scale;
            this.m_MapMenuB3.transform.localRotation = drag_local_rot;

            this.m_MapMenuB4.transform.localPosition = drag_local_pos;
            this.m_MapMenuB4.transform.localScale = drag_local_scale;
            this.m_MapMenuB4.transform.localRotation = drag_local_rot;

            this.m_MapMenuB5.transform.localPosition = drag_local_pos;
            this.m_MapMenuB5.transform.localScale = drag_local_scale;
            this.m_MapMenuB5.transform.localRotation = drag_local_rot;

            this.m_MapMenuC0.transform.localPosition = drag_local_pos;
            this.m_MapMenuC0.transform.localScale = drag_local_scale;
            this.m_MapMenuC0.transform.localRotation = drag_local_rot;

            this.m_MapMenuF0.transform.localPosition = drag_local_pos;
            this.m_MapMenuF0.transform.localScale = drag_local_scale;
            this.m_MapMenuF0.transform.localRotation = drag_local_rot;

            this.m_MapMenuF1.transform.localPosition = drag_local_pos;
            this.m_MapMenuF1.transform.localScale = drag_local_scale;
            this.m_MapMenuF1.transform.localRotation = drag_local_rot;



            float camera_rot_x = this.m_MapCamera.transform.rotation.eulerAngles.x;
            // Ground distance of the view: the camera's local z distance times the cosine of its x
            // tilt.
            float viewPointZ = Mathf.Cos(Mathf.Deg2Rad * camera_rot_x) * Mathf.Abs(this.m_MapCamera.transform.localPosition.z);
            float angle_up = -0.5f * this.m_MapCamera.fieldOfView + camera_rot_x;
            float angle_down = 0.5f * this.m_MapCamera.fieldOfView + camera_rot_x;
            // Adds the tangents of the upper and lower frustum edges. With no tilt this is 2 *
            // distance * tan(fov / 2), and offsetY below is 0.
            float vDis = viewPointZ * (Mathf.Abs(Mathf.Tan(Mathf.Deg2Rad * angle_up)) + Mathf.Abs(Mathf.Tan(Mathf.Deg2Rad * angle_down)));
            float hDis = this.m_MapCamera.aspect * vDis;
            float offsetY = 0.5f * Mathf.Abs(viewPointZ * Mathf.Tan(Mathf.Deg2Rad * camera_rot_x));





            Vector3 offset_local_pos = this.m_drag_panel.transform.localPosition;
            if (this.m_OffsetTrans)
            {
                offset_local_pos += this.m_OffsetTrans.localPosition;
                Debug.Log(this.m_OffsetTrans.localPosition.ToString());
            }
            // Uses the same center formula as the drag panel clip, but sized to the camera's
            // visible area. It is not written back to the drag panel.
            Vector4 clip_range = this.m_drag_panel_ui_panel.clipRange;
            clip_range.x = (-offset_local_pos.x + Common.UI.ScreenHalf.x) / this.m_NowScale;
            clip_range.y = (-offset_local_pos.y - Common.UI.ScreenHalf.y + offsetY) / this.m_NowScale;
            clip_range.z = hDis / this.m_NowScale;
            clip_range.w = vDis / this.m_NowScale;

            // Dividing by the cosine of the map layer's x tilt enlarges the clip. At 60 degrees
            // the cosine is 0.5, so width and height double.
            float cameraRotZ = Mathf.Cos(Mathf.Deg2Rad * this.m_MapRotation.transform.localRotation.eulerAngles.x);
            Vector2 otherWhSize = new Vector2(clip_range.z, clip_range.w) * (1.0f / cameraRotZ);
            Vector4 otherClip = new Vector4(clip_range.x, clip_range.y, otherWhSize.x, otherWhSize.y);

            this.m_b1_panel.clipRange = otherClip;
            this.m_b2_panel.clipRange = otherClip;
            this.m_b3_panel.clipRange = otherClip;
            this.m_b4_panel.clipRange = otherClip;
            this.m_b5_panel.clipRange = otherClip;
            this.m_c0_panel.clipRange = otherClip;
            this.m_f0_panel.clipRange = otherClip;
            this.m_f1_panel.clipRange = otherClip;
        }

        this.UpdateWidget();
    }


    //スケール変更
    public float GetTapScale()
    {
        // Double-tap cycle with the defaults: 1.0 (Min band) goes to MiddleScale 1.4, 1.4 (Center)
        // goes to MaxScale 2.5, and 2.3 or more (within m_TapScaleMaxPlay of max) goes back to
        // MinScale 1.0.
        if (this.m_NowScale >= this.m_MaxScale - this.m_TapScaleMaxPlay)
        {
            return this.MinScale;
        }

        if (this.ScaleMode == FieldMapScaller.IconScaleMode.Min)
        {
            return this.MiddleScale;
        }
        else if (this.ScaleMode == FieldMapScaller.IconScaleMode.Center)
        {
            return this.MaxScale;
        }
        else if (this.ScaleMode == FieldMapScaller.IconScaleMode.Max)
        {
            return this.MaxScale;
        }

        return 1.0f;
    }



    private void UpdateScale(float _scale, Vector2 _pintch_pos)
    {
        // Each content point's offset from the panel origin grows by newScale / oldScale, so the
        // panel moves away from the pinch point by the same ratio. For example, a panel at (0,0)
        // with a pinch at (100,-100) going from scale 1 to 2 ends at (-100,100), before clamping.
        float oldScale = this.m_NowScale;
        float newScale = Common.Math.Limit(_scale, this.m_MinScale, this.m_MaxScale);

        //ドラッグパネルの甲位置
        Vector2 dragPanelPos = (Vector2)this.m_drag_panel.gameObject.transform.localPosition;

        //ピンチ場所を中心にいったん移動
        Vector2 dirVe = (dragPanelPos - _pintch_pos).normalized;
        // If the pinch point equals the panel position, the normalized direction is zero and the
        // panel stays put.
        float dis = Vector2.Distance(dragPanelPos, _pintch_pos);
        float disPer = dis / oldScale * newScale - dis;
        Vector2 panelVe = dirVe * disPer;
        Vector3 panelPos = (Vector3)(dragPanelPos + panelVe);
        panelPos.z = this.m_drag_panel.gameObject.transform.localPosition.z;


        //保存
        this.m_NowScale = newScale;
        this.SetScale(newScale);
        this.SetMapPanelPos(panelPos, newScale);
    }



	private void UpdatePintch(float _pintch, Vector2 _pintch_pos)
	{
		float ADD = 1.0f;

        if(_pintch > 0.0f)
        {
            //最大値判定
            if(this.m_NowScale >= this.m_MaxScale)
            {
                return;
            }

            // The step is proportional to the summed pinch: 0.0025 * 40 = 0.1. It is capped so the
            // scale lands exactly on MaxScale.
            ADD = this.m_AddScale * _pintch;
            if((this.m_NowScale + ADD) >= this.m_MaxScale)
            {
                ADD = (this.m_MaxScale - this.m_NowScale);
            }
        }
        else if(_pintch < 0.0f)
        {
            if(this.m_NowScale <= this.m_MinScale)
            {
                return;
            }

            // ADD is negative here. The Limit below keeps the result at or above MinScale.
            ADD = this.m_AddScale * _pintch;
            if((this.m_NowScale -ADD) <= this.m_MinScale)
            {
                ADD = -(this.m_NowScale - this.m_MinScale);
            }
        }


        float upScale = Common.Math.Limit(this.m_NowScale + ADD, this.m_MinScale, this.m_MaxScale);
        
        //マップ位置拡大変更を実装
        this.UpdateScale(upScale, _pintch_pos);
	}


	public void SetScale(float _scale)
	{
        // Only the transform uses the clamped value, while m_NowScale takes _scale as passed.
        // Callers should stay within MinScale..MaxScale to keep the two in step.
        float limit_scale = Common.Math.Limit(_scale, this.m_MinScale, this.m_MaxScale);
        Vector3 scale = this.m_base_scale * limit_scale;
        this.m_drag_panel.gameObject.transform.localScale = scale;
        this.m_drag_panel.scale = scale;
        this.m_NowScale = _scale;
	}


    public void SetMapPanelPos(Vector3 _position, float _scale)
    {
        this.SetViewPosDirect(this.CalcMapPanelPos(_position, _scale));
    }


    public void SetViewPosDirect(Vector3 _position)
    {
        if (this.m_drag_panel == null)
        {
            return;
        }

        this.m_drag_panel.transform.localPosition = _position;
    }

    public Vector3 GetViewPos()
    {
        if (this.m_drag_panel == null)
        {
            return Vector3.zero;
        }

        return this.m_drag_panel.transform.localPosition;
    }



    public Vector3 CalcMapPanelPos(Vector3 _position, float _scale)
    {
        if (this.m_drag_panel == null)
        {
            return Vector3.zero;
        }
        if (this.m_panel_contens == null)
        {
            return Vector3.zero;
        }

        // Scroll limits at this scale: x from -(width - screen width) to 0, and y from 0 to height
        // - screen height. For example, 1536 at scale 2 on a 960-wide screen allows x in [-2112,
        // 0]. z is always 0.
        Vector2 limit_size = this.m_panel_contens_size * _scale;
        Vector3 drag_pos = Vector3.zero;

        drag_pos.x = Common.Math.Limit(_position.x, -(limit_size.x - Common.UI.ScreenSize.x), 0.0f);
        drag_pos.y = Common.Math.Limit(_position.y, 0.0f, limit_size.y - Common.UI.ScreenSize.y);

        return drag_pos;
    }


    //NGUI 場合によってWidget.modifiedを通過しないから
    private void UpdateWidget()
    {
        foreach (UITexture texture in this.m_textures)
        {
            texture.MarkAsChangedLite();
        }
    }



    public void MoveTapScale(float _scale, Vector2 _tap_pos)
    {
        // Requests during a tween or for the current scale are dropped, so a running tween always
        // finishes first.
        if (this.m_is_tap_moving)
        {
            return;
        }

        if (this.m_NowScale == _scale)
        {
            return;
        }





        //画面外までスクロールできる
        float ratioY = Screen.height / Common.UI.ScreenSize.y;
        float marginX = (Screen.width - ratioY * (Common.UI.ScreenSize.x)) * 0.5f;




        this.m_is_double_tap = true;
        // Stops any coasting pinch zoom from mixing with the tween.
        this.m_pintch_value = 0.0f;

        this.m_tap_pos = _tap_pos;
        // Same conversion as the pinch path, except that _tap_pos arrives already in UI units.
        this.m_tap_pos.x -= marginX;
        //上下逆になるので-1を掛けて調整
        this.m_tap_pos.y = -(Common.UI.ScreenSize.y - this.m_tap_pos.y);

        this.m_is_tap_moving = true;
        this.m_tap_move_rate = 0.0f;
        this.m_tap_from_scale = this.m_NowScale;
        this.m_tap_to_scale = _scale;
    }




}
