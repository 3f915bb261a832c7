/*
 * Drives a rotatable, zoomable preview of a menu character with its camera, light, shadow, weapon,
 * helm, face and optional ride model. Start runs once: it picks the visible buttons and load mode
 * from MenuMode, gets or creates the EditChara, sets up weapon, light, position and the pinch
 * rectangle, then snaps the camera. Each LateUpdate then runs UpdateControl, UpdateRide,
 * UpdateCamera, UpdateHelm and UpdateFace in that order. They share two rates: m_camera_scale_rate
 * (0 = far, 1 = near) and m_camera_pos_y_rate (0 = top, 1 = bottom). When m_ride_slot differs from
 * m_last_ride_slot, SetupRideModel runs, and m_is_ride_loading holds the camera and ride updates
 * while the ride model loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// メインメニューキャラクタ処理
/// </summary>
public class MainMenuChara : MonoBehaviour
{
	/// <summary>
	/// Start reads the mode once to choose buttons, load mode and camera positions, so it must be
	/// set before Start runs.
	/// </summary>
	public enum Mode
	{
		Normal = 0,	//!< 通常
		CharaMake,	//!< キャラメイク
		CharaView,	//!< キャラ確認
		MemoryDome,	//!< メモリードーム
		Approach,	//!< アプローチ
	}

	/// <summary>
	/// Ride lets UpdateRide manage the ride model and ride button; in CharaView, Start sets it when
	/// the status has a nonzero ride item.
	/// </summary>
	public enum SubMode
	{
		Normal = 0,	//!< 通常
		Ride,		//!< ライド
	}

    /// <summary>
    /// The CameraIndex setter maps these values to a vertical rate of 0, 0.5 and 1.
    /// </summary>
    public const int CameraIndexTop = 0;
    public const int CameraIndexCenter = 1;
    public const int CameraIndexBottom = 2;

    /// <summary>
    /// Indices into m_CameraToPosList, so the serialized list needs at least eight entries before
    /// Approach or MemoryDome positions are read.
    /// </summary>
    private const int CameraIndexOfNormalTop = 0;
    private const int CameraIndexOfNormalCenter = 1;
    private const int CameraIndexOfNormalBottom = 2;
    private const int CameraIndexOfChildTop = 3;
    private const int CameraIndexOfMachoTop = 4;
    private const int CameraIndexOfMachoCenter = 5;
    public const int CameraIndexOfMemoryDome = 6;
    private const int CameraIndexOfApproach = 7;

    /// <summary>
    /// In OnControlDrag, a drag of 480 adjusted units moves the vertical rate across its whole 0..1
    /// range; for example, a 120 unit drag moves it by 0.25.
    /// </summary>
    public static readonly float CONTROL_HEIGHT = 480f;	//!< コントロール高さ

    #region SerializeField

    [SerializeField]
    private GameObject m_CharaRoot = null;
	[SerializeField]
	private GameObject m_LightObject = null;

	[SerializeField]
	private EquipCharaControl m_CharaControl = null;

	[SerializeField]
	private MeshRenderer m_Plane = null;
	[SerializeField]
	private Shader m_ShadowShader = null;
	[SerializeField]
	private Color m_ShadowColor = Color.black;

	[SerializeField]
	private Transform m_CameraTrans = null;
	[SerializeField]
	private Vector3 m_CameraFromPos = Vector3.zero;
	/// <summary>
	/// Look targets indexed by the CameraIndexOf constants; GetCameraBaseRef uses only their x and
	/// y.
	/// </summary>
	[SerializeField]
	private Vector3[] m_CameraToPosList = new Vector3[3];
	/// <summary>
	/// Start replaces z with the character width, and every non-ride UpdateCamera replaces it with
	/// max(charaHeight * 0.75, 1.3). For example, height 1.6 gives 1.3 and height 2.0 gives 1.5.
	/// </summary>
	[SerializeField]
	private Vector3 m_CameraNearPos = new Vector3(0,0,2.5f);
	[SerializeField]
	private Vector3 m_CameraNearRot = new Vector3(0,0,0);
	/// <summary>
	/// Camera position and reference at scale rate 0. Approach mode replaces it with (0, 1.2, 6).
	/// </summary>
	[SerializeField]
	private Vector3 m_CameraFarPos = new Vector3(0,0,5);
	[SerializeField]
	private Vector3 m_CameraFarRot = new Vector3(0,0,0);
	/// <summary>
	/// Awake replaces the serialized value with CameraIndexCenter through the property.
	/// </summary>
	[SerializeField]
	private int m_CameraIndex = 0;
	/// <summary>
	/// Fraction of the remaining distance covered per frame at 30 fps. With 0.3, the camera covers
	/// 30% of the gap each frame.
	/// </summary>
	[SerializeField]
	private float m_ZoomScaleCoef = 0.3f;

	[SerializeField]
	private UIPanel	m_Panel = null;
	[SerializeField]
	private UISprite m_SliderBG = null;
	[SerializeField]
	private UISprite m_SliderButton = null;
	/// <summary>
	/// Length of the slider in NGUI units; the button travels half of it on each side of the
	/// centre.
	/// </summary>
	[SerializeField]
	private float m_SliderLength = 0.0f;

	/// <summary>
	/// Pinch corners in NGUI space with y pointing up, so the top-left corner has the larger y.
	/// Start overwrites both from the control collider.
	/// </summary>
	[SerializeField]
	private Vector2 m_PintchLeftTop = Vector2.zero;
	[SerializeField]
	private Vector2 m_PintchRightBottom = new Vector2( Common.UI.ScreenSize.x, -Common.UI.ScreenSize.y );

	[SerializeField]
	private GameObject m_ButtonMotSet = null;
	[SerializeField]
	private UISprite m_SpriteMotSet  = null;

	[SerializeField]
	private GameObject m_ButtonHelmSet = null;
	[SerializeField]
	private MenuCommonButton m_ButtonHelm = null;
	[SerializeField]
	private UISprite m_SpriteHelm = null;

	[SerializeField]
	private GameObject m_ButtonRide = null;

	[SerializeField]
	private UILabelGradation m_LabelName = null;
	[SerializeField]
	private GameObject m_JobInfo = null;
	[SerializeField]
	private UISprite m_SpriteJobIcon = null;
	[SerializeField]
	private UILabelGradation m_LabelJobName = null;
	[SerializeField]
	private UILabelGradation m_LabelJobLevel = null;

	[SerializeField]
	private GameObject m_NameRoot = null;
	[SerializeField]
	private GameObject m_SliderRoot = null;

	/// <summary>
	/// Fractions of the character height that give the camera height at vertical rate 0 (top) and 1
	/// (bottom).
	/// </summary>
	[SerializeField]
	private float m_CameraTopRate = 1.0f;
	[SerializeField]
	private float m_CameraBottomRate = 0.2f;

	/// <summary>
	/// UpdateControl lerps ControlApplyRate from 1 at full zoom-out to this value at full zoom-in.
	/// For example, scale 0.5 gives 0.75.
	/// </summary>
	[SerializeField]
	private float m_ControlApplyRateMax = 0.5f;

	/// <summary>
	/// Seconds a non-Normal face stays before UpdateFace reverts it.
	/// </summary>
	[SerializeField]
	private float m_FaceAnimeTime = 5;

	[SerializeField]
	private GameObject m_ButtonItemOnly = null;

	[SerializeField]
	private UISprite m_SpriteItemOnly = null;

	[SerializeField]
	private Transform m_TurtleCameraTrans = null;
	[SerializeField]
	private Transform m_HorseCameraTrans = null;

	/// <summary>
	/// Set by OnSliderPress; while it is true, UpdateControl maps the touch height to the scale
	/// rate.
	/// </summary>
	private bool m_is_slider_press = false;
	/// <summary>
	/// 0 is the far camera and 1 the near camera; UpdateControl clamps it to 0..1 every frame.
	/// </summary>
	[SerializeField]
	private float m_camera_scale_rate = 0.0f;

	/// <summary>
	/// 0 looks at the top of the character and 1 at the bottom.
	/// </summary>
	[SerializeField]
	private float m_camera_pos_y_rate = 0.5f;

	#endregion // SerializeField

	private UIRoot m_ui_root = null;

	/// <summary>
	/// A pinch zooms only if it began inside the pinch rectangle. The init flag makes that test run
	/// once per gesture, and both flags reset when fewer than two touches remain.
	/// </summary>
	private bool m_is_pintch_enable = false;
	private bool m_is_pintch_init = false;

	private string m_mot_res_name = string.Empty;
	/// <summary>
	/// True selects the battle (weapon) motion. It is passed to weapon setup and flipped by the
	/// weapon button.
	/// </summary>
	private bool m_is_mot_wep = true;

    public GDDCharaStatus CharaStatus { get; set; }
	private Mode m_mode = Mode.Normal;
	private SubMode m_sub_mode = SubMode.Normal;

	private EditChara m_edit_chara = null;
	private GameObject m_ride_chara = null;

	private Vector3 m_model_pos = Vector3.zero;

	/// <summary>
	/// Set in Start from the mode and passed to the equipment and weapon loading calls.
	/// </summary>
	private CharaMakeUtility.LoadMode	m_load_mode = CharaMakeUtility.LoadMode.Default;

	/// <summary>
	/// Smoothed camera state kept across frames; UpdateCamera moves it toward each frame's targets.
	/// </summary>
	private Vector3 m_cur_cam_ref = Vector3.zero;
	private Vector3 m_cur_cam_pos = Vector3.zero;
	private Quaternion m_cur_cam_rot = Quaternion.identity;

	private bool m_is_item_only = false;
	private Transform m_ride_trans = null;

	/// <summary>
	/// A double tap stores the next face, the following UpdateFace plays it, and the current face
	/// is timed until it returns to Normal.
	/// </summary>
	private GameCharaLogic.FaceType	m_cur_face_anime	= GameCharaLogic.FaceType.Normal;
	private GameCharaLogic.FaceType	m_next_face_anime	= GameCharaLogic.FaceType.Normal;
	private float	m_face_anime_time = 0.0f;

	/// <summary>
	/// Set by SetupRideModel and cleared once the ride motion plays, or 0.1 s after dismounting.
	/// IsLoading includes it, so it blocks UpdateRide and camera lerping.
	/// </summary>
	private bool m_is_ride_loading = false;

	/// <summary>
	/// Every camera under the parent, inactive ones included; the CameraDepth setter shifts all of
	/// them.
	/// </summary>
	private Camera[] m_camera_list = null;
	private Camera m_camera_base = null;

	/// <summary>
	/// タイプセッタ
	/// </summary>
    public EditChara CreateChara { get; set; }

	/// <summary>
	/// カメラインデックスプロパティ
	/// </summary>
	public int CameraIndex
	{
		get
		{
			return m_CameraIndex;
		}
		// Only the three public indices change the vertical rate; any other value is stored but
		// leaves the rate as it was.
		set
		{	
			m_CameraIndex = value;
			if (m_CameraIndex == MainMenuChara.CameraIndexTop)
			{
				m_camera_pos_y_rate = 0.0f;
			}
			else if (m_CameraIndex == MainMenuChara.CameraIndexCenter)
			{
				m_camera_pos_y_rate = 0.5f;
			}
			else if (m_CameraIndex == MainMenuChara.CameraIndexBottom)
			{
				m_camera_pos_y_rate = 1.0f;
			}
		}
	}

	/// <summary>
	/// コントロール可否プロパティ
	/// </summary>
    public bool IsControl { get; set; }

	/// <summary>
	/// 回転コントロール可否プロパティ
	/// </summary>
    public bool IsRotControl { get; set; }

	/// <summary>
	/// ズームコントロール可否プロパティ
	/// </summary>
	public bool IsZoomControl { get; set; }

	/// <summary>
	/// メニューモードプロパティ
	/// </summary>
	public Mode MenuMode
	{
		get
		{
			return m_mode;
		}
		set
		{
			m_mode = value;
		}
	}

	/// <summary>
	/// サブメニューモードプロパティ
	/// </summary>
	public SubMode MenuSubMode
	{
		get
		{
			return m_sub_mode;
		}
		set
		{
			m_sub_mode = value;
		}
	}

	/// <summary>
	/// キャラ名プロパティ
	/// </summary>
	public string CharaName
	{
		get
		{
			return m_LabelName.text;
		}
		set
		{
			m_LabelName.text = value;
		}
	}

    /// <summary>
    /// ジョブ有効可否プロパティ
    /// </summary>
    public bool IsEnableJob
    {
        get
        {
            return m_JobInfo.activeSelf;
        }
        set
        {
			m_JobInfo.SetActive( value );
        }
    }

	/// <summary>
	/// ジョブ名プロパティ
	/// </summary>
	public string JobName
	{
		get
		{
			return m_LabelJobName.text;
		}
		set
		{
			m_LabelJobName.text = value;
		}
	}

	/// <summary>
	/// ジョブレベルプロパティ
	/// </summary>
	public int JobLv
	{
		get
		{
			// int.Parse throws if the label text is not a plain integer.
			return int.Parse(m_LabelJobLevel.text);
		}
		set
		{
			m_LabelJobLevel.text = value.ToString();
		}
	}

	/// <summary>
	/// 装備スロットプロパティ
	/// </summary>
	public uint[] EquipSlot
	{
		get
		{
			return m_equip_slot;
		}
		set
		{
			m_equip_slot = value;
		}
	}
	/// <summary>
	/// Item id per equipment part. Indices 0 and 1 feed the main and sub weapon, and index 3 is
	/// read as the head item in UpdateHelm.
	/// </summary>
	private uint[] m_equip_slot = new uint[GDDCharaStatus.EQUIUP_PARTS_NUM];

	/// <summary>
	/// ライドスロットプロパティ
	/// </summary>
	public uint RideSlot
	{
		get
		{
			return m_ride_slot;
		}
		set
		{
			m_ride_slot = value;
		}
	}
	private uint m_ride_slot = 0;
	/// <summary>
	/// Slot for which SetupRideModel last ran; UpdateRide compares it with m_ride_slot to detect a
	/// change.
	/// </summary>
	private uint m_last_ride_slot = 0;

    public EditChara Chara { get { return m_edit_chara; } }

	/// <summary>
	/// カメラトランスフォームプロパティ
	/// </summary>
	public Transform CameraTrans
	{
		get
		{
			return m_CameraTrans;
		}
	}

	/// <summary>
	/// カメラスケールレートプロパティ
	/// </summary>
	public float CameraScaleRate
	{
		get
		{
			return m_camera_scale_rate;
		}
		set
		{
			m_camera_scale_rate = value;
		}
	}

	/// <summary>
	/// カメラ手前位置プロパティ
	/// </summary>
	public Vector3 CameraFromPos
	{
		get
		{
			return m_CameraFromPos;
		}
		set
		{
			m_CameraFromPos = value;
		}
	}

	/// <summary>
	/// カメラ奥位置プロパティ
	/// </summary>
	public Vector3[] CameraToPosList
	{
		get
		{
			return m_CameraToPosList;
		}
	}

	/// <summary>
	/// メインカメラプロパティ
	/// </summary>
	public Camera MainCamera
	{
		get
		{
			return m_camera_base;
		}
	}

	/// <summary>
	/// キャラ座標プロパティ
	/// </summary>
	public Vector3 CharaPos
	{
		set
		{
			m_model_pos = value;
		}
	}

	/// <summary>
	/// アタッチ武器可否プロパティ
	/// </summary>
	public bool IsAttachWeapon
	{
		get
		{
			return m_is_mot_wep;
		}
		set
		{
			m_is_mot_wep = value;
		}
	}

	/// <summary>
	/// アイテムオンリーイベントプロパティ
	/// </summary>
	public Func<bool,bool> OnItemOnly { get; set; }

	/// <summary>
	/// 頭装備変更処理プロパティ
	/// </summary>
	public Action<bool> OnChangeHelm { get; set; }

	/// <summary>
	/// ライド変更処理プロパティ
	/// </summary>
	public Action<bool> OnRideObject { get; set; }

	/// <summary>
	/// ローディング可否プロパティ
	/// </summary>
	public bool IsLoading
	{
		get
		{
			// Unity's bool conversion treats missing or destroyed objects as false, so this is
			// also true until a character with an animation exists.
			return CharaMakeUtility.IsCharaLoadingAll
				   || !m_edit_chara
				   || !m_edit_chara.animation
				   || m_is_ride_loading;
		}
	}

	/// <summary>
	/// アイテムオンリー設定プロパティ
	/// </summary>
	public bool IsItemOnly
	{
		set
		{
			// The sprite shows the action the button will take next: while item-only is on, it
			// shows the "all" image.
			m_is_item_only = value;
			if ( m_is_item_only ) {
				m_SpriteItemOnly.spriteName = "btn_itm_all";
			} else {
				m_SpriteItemOnly.spriteName = "btn_itm_only";
			}
		}
		get
		{
			return m_is_item_only;
		}
	}

	/// <summary>
	/// ピンチ矩形プロパティ
	/// </summary>
	public Rect PintchRect
	{
		set
		{
			// The rect's y is its top edge and its height extends downward, so the bottom edge is
			// y - height. For example, Rect(0, 100, 200, 50) stores left-top (0, 100) and
			// right-bottom (200, 50), and the getter rebuilds the same rect.
			m_PintchLeftTop.x = value.x;
			m_PintchLeftTop.y = value.y;
			m_PintchRightBottom.x = value.x + value.width;
			m_PintchRightBottom.y = value.y - value.height;
		}
		get
		{
			return new Rect( m_PintchLeftTop.x, m_PintchLeftTop.y, m_PintchRightBottom.x - m_PintchLeftTop.x, m_PintchLeftTop.y - m_PintchRightBottom.y );
		}
	}
	
	/// <summary>
	/// プロパティカメラ深度プロパティ
	/// </summary>
	public float CameraDepth
	{
		set
		{
			// Each listed camera shifts by the gap between the requested depth and the base
			// camera's depth, which keeps their relative order. For example, listed depths 2 and 3
			// with base depth 2 and value 10 become 10 and 11.
			float _distance = value - m_camera_base.depth;
			foreach ( Camera camera in m_camera_list ) {
				camera.depth += _distance;
			}
		}
	}

	/// <summary>
	/// 初期化処理
	/// </summary>
	void Awake()
	{
		// Set through the property so the vertical rate becomes 0.5.
		this.CameraIndex = CameraIndexCenter;
		this.IsControl = true;
		this.IsRotControl = true;
		this.IsZoomControl = true;

        // A double tap on the rotation control queues a random new face.
        m_CharaControl.OnDoubleTap = this.ChangeFaceAnime;
        m_ui_root = NGUIUtilPos.GetUIRootGameObject( m_Panel.gameObject ).GetComponent<UIRoot>();

        // Each instance gets its own material built from the shadow shader, so setting the colour
        // here affects only this plane.
        m_Plane.material = new Material( m_ShadowShader );
		m_Plane.material.SetColor( "_ShadowColor", m_ShadowColor );

		// Needs a parent transform; inactive cameras are included so CameraDepth also shifts them.
		m_camera_list = gameObject.transform.parent.GetComponentsInChildren<Camera>( true );
		m_camera_base = m_CameraTrans.GetComponent<Camera>();
	}

	/// <summary>
	/// 削除事の処理
	/// </summary>
	void OnDestroy()
	{
		if ( m_ride_chara != null ) {
			GameObject.Destroy( m_ride_chara );
		}
	}

	/// <summary>
	/// エディットキャラ情報の設定
	/// </summary>
	public void SetupEditChara()
	{
		// Only swaps in the main character and points the control at it; the rest of Start's setup
		// is not repeated.
		m_edit_chara = CharaMakeUtility.GetMainChara ( 0, null );
		m_CharaControl.CharaTrans = m_edit_chara.transform;
    }

    /// <summary>
    /// ジョブ設定
    /// </summary>
    public void SetJob( GameDataCommon.JOB _job, uint _job_lv )
	{
		m_LabelJobLevel.text = _job_lv.ToString();
		m_LabelJobName.text = GDSCharaParam.GetJobName( _job );
		m_SpriteJobIcon.spriteName = MenuUtil.GetJobSpriteName( _job );
	}

	/// <summary>
	/// メニューの破棄
	/// </summary>
	public void DestroyMenu()
	{
		if ( m_edit_chara == null ) {
			return;
		}

		// Resets the face and removes the extra motion before the character is released or hidden.
		m_edit_chara.PlayFaceAnime( GameCharaLogic.FaceType.Normal );

		if ( CharaMakeUtility.IsExistExtMotion( m_edit_chara ) ) {
			string mot_res_name = CharaMakeUtility.GetExtMotionPath( m_edit_chara.skeletonType, CharaMakeUtility.GetExtMotionID( m_load_mode, 0 ) );
			CharaManager.DeleteCharaMotion( m_edit_chara, mot_res_name );
		}

		// Outside CharaView the character is the shared main character and is left as it is. In
		// CharaView, a character created in Start is destroyed, and one passed in through
		// CreateChara is only deactivated.
		if ( m_mode != Mode.CharaView ) {
			//何もしない
		} else if ( CreateChara == null ) {
			if ( m_edit_chara && m_edit_chara.gameObject ) {
				GameObject.Destroy( m_edit_chara.gameObject );
			}
		} else {
			m_edit_chara.gameObject.SetActive( false );
		}
		if ( m_ride_chara != null ) {
			GameObject.Destroy( m_ride_chara );
			m_ride_chara = null;
		}
		// Clearing the slot and the character makes LateUpdate return early until a character is
		// set again.
		m_ride_slot = 0;
		m_edit_chara = null;
	}

	/// <summary>
	/// セーブ装備をリセットする
	/// </summary>
	public void ResetSavedSlot() {
		// Copies the saved item ids from CharaStatus, which must already be set; empty slots
		// become 0.
		for ( int i = 0; i < GDDCharaStatus.EQUIUP_PARTS_NUM; ++i ) {
			GDDCharaStatus.EquipItemStatus eq = this.CharaStatus.EquipSlot[i];
			m_equip_slot[i] = ( eq != null ? eq.item_id : 0 );
		}
	}

	/// <summary>
	/// 装備更新の設定
	/// </summary>
	public void SetupEquiped( GameDataCommon.JOB _job_id = GameDataCommon.JOB.NONE, Action _callback = null )
	{
        CharaMakeParam param = new CharaMakeParam();

        param.make_data = this.CharaStatus.CharaMake;
        param.equip_slot = m_equip_slot;
        // JOB.NONE falls back to the status's current job.
        param.job = (_job_id == GameDataCommon.JOB.NONE ? this.CharaStatus.CurJobID : _job_id);
        param.is_helm_hide = this.CharaStatus.IsHelmHide;
		param.is_mot_btl = m_is_mot_wep;

        CharaMakeUtility.UpdateMainChara(m_edit_chara, param, _callback, m_load_mode);
	}

	/// <summary>
	/// 武器を無効にする
	/// </summary>
	public void DisableWeapon()
	{
		// Item ids 0 and 0 with JOB.NONE clear both weapon hands, and the motion button is hidden
		// because there is no weapon to switch.
		CharaMakeUtility.SetupWeapon( m_edit_chara, 0, 0, GameDataCommon.JOB.NONE, null, CharaMakeUtility.LoadMode.Default );
		m_ButtonMotSet.SetActive( false );
	}

	/// <summary>
	/// 武器を有効にする
	/// </summary>
	public void EnableWeapon( GameDataCommon.JOB _job_id = GameDataCommon.JOB.NONE )
	{
		CharaMakeUtility.SetupWeapon( m_edit_chara, m_equip_slot[0], m_equip_slot[1], ( _job_id == GameDataCommon.JOB.NONE ? this.CharaStatus.CurJobID : _job_id ), null, CharaMakeUtility.LoadMode.Default );
		m_ButtonMotSet.SetActive( true );
	}

	/// <summary>
	/// 武器を有効にする
	/// </summary>
	public void EnableWeapon( uint _main_item_id, uint _sub_item_id, GameDataCommon.JOB _job_id = GameDataCommon.JOB.NONE )
	{
		// Passes the current motion flag both when loading and when attaching, so the new weapon
		// matches the motion that is playing.
		CharaMakeUtility.SetupWeapon( m_edit_chara, _main_item_id, _sub_item_id, ( _job_id == GameDataCommon.JOB.NONE ? this.CharaStatus.CurJobID : _job_id ), null, m_load_mode, m_is_mot_wep );
		CharaManager.ChangeWeaponAttach( m_edit_chara, m_is_mot_wep );
		m_ButtonMotSet.SetActive( true );
	}

	/// <summary>
	/// 武器を有効にする
	/// </summary>
	public void EnableWeapon( uint _main_item_id, uint _sub_item_id, GameDataCommon.JOB _job_id, bool _is_mot_wep )
	{
		// The weapon loads with the given motion flag, and m_is_mot_wep is left unchanged.
		CharaMakeUtility.SetupWeapon( m_edit_chara, _main_item_id, _sub_item_id, ( _job_id == GameDataCommon.JOB.NONE ? this.CharaStatus.CurJobID : _job_id ), null, m_load_mode, _is_mot_wep );
		CharaManager.ChangeWeaponAttach( m_edit_chara, m_is_mot_wep );
		m_ButtonMotSet.SetActive( true );
	}

	/// <summary>
	/// 武器モーションを通常モーションにする
	/// </summary>
	public void SetNormalMotion( bool _is_quick = false )
	{
		// The flag is updated even when ChangeAttachMotion returns early because no character or
		// animation exists yet, so later weapon setup still uses the chosen motion.
		ChangeAttachMotion( false, _is_quick );
		m_is_mot_wep = false;
	}

	/// <summary>
	/// 武器モーションを戦闘モーションにする
	/// </summary>
	public void SetBattleMotion( bool _is_quick = false )
	{
		ChangeAttachMotion( true, _is_quick );
		m_is_mot_wep = true;
	}

	/// <summary>
	/// 開始時の処理
	/// </summary>
	void Start()
	{
		// Defaults to the player's own status when the caller did not assign one.
		if ( this.CharaStatus == null ) {
			this.CharaStatus = PlayDataManager.PlayerData.PlayerStatus;
		}

		if ( m_LightObject == null ) {
			// If no light is serialized, the menu light is created beside this object, and its
			// position is reset every camera update.
			m_LightObject = GameObject.Instantiate( CharaManager.GetResMenuLight() ) as GameObject;
			if ( m_LightObject != null ) {
				m_LightObject.transform.parent = transform.parent;
			}
			m_LightObject.SetActive( true );
		}

		// CharaMake, MemoryDome and Approach hide the equipment buttons and load through the
		// CharaMake mode. MemoryDome also hides the name and slider, and Approach additionally
		// turns off zoom, places the camera at the approach position and moves the far position.
		if ( m_mode == Mode.CharaMake ) {
			m_ButtonMotSet.SetActive( false );
			m_ButtonHelmSet.SetActive( false );
			m_JobInfo.SetActive( false );
			m_ButtonItemOnly.SetActive( false );
			m_ButtonRide.SetActive( false );
			m_SpriteMotSet.spriteName = "btn_set_on2";
			m_SliderButton.spriteName = "btn_zoom2";
			m_load_mode = CharaMakeUtility.LoadMode.CharaMake;
		} else if ( m_mode == Mode.MemoryDome ) {
			m_ButtonMotSet.SetActive( false );
			m_ButtonHelmSet.SetActive( false );
			m_JobInfo.SetActive( false );
			m_ButtonItemOnly.SetActive( false );
			m_ButtonRide.SetActive( false );
			m_SpriteMotSet.spriteName = "btn_set_on2";
			m_SliderButton.spriteName = "btn_zoom2";
			m_NameRoot.SetActive( false );
			m_SliderRoot.SetActive( false );
			m_load_mode = CharaMakeUtility.LoadMode.CharaMake;
		} else if ( m_mode == Mode.Approach ) {
			m_ButtonMotSet.SetActive( false );
			m_ButtonHelmSet.SetActive( false );
			m_JobInfo.SetActive( false );
			m_ButtonItemOnly.SetActive( false );
			m_ButtonRide.SetActive( false );
			m_NameRoot.SetActive( false );
			m_SliderRoot.SetActive( false );
			IsZoomControl = false;
			m_CameraTrans.localPosition = m_CameraToPosList[CameraIndexOfApproach];
			m_CameraFarPos = new Vector3(0, 1.2f, 6f);
			m_load_mode = CharaMakeUtility.LoadMode.CharaMake;
		} else if ( m_mode == Mode.CharaView ) {
			// CharaView shows name and job and enters ride sub-mode when a ride item exists;
			// UpdateRide then toggles the ride button itself.
			m_ButtonHelmSet.SetActive( false );
			m_ButtonItemOnly.SetActive( false );
            GDSCharaParam.CharaParam job = GameDataManager.CharaParam.SearchCharaParam(this.CharaStatus.CurJobID);
            m_SpriteJobIcon.spriteName = MenuUtil.GetJobSpriteName( this.CharaStatus.CurJobID );
			m_LabelJobName.text = job.job_name;
			m_LabelJobLevel.text = "" + this.CharaStatus.CurJobLv;
			m_LabelName.text = "" + this.CharaStatus.Name;
			m_load_mode = CharaMakeUtility.LoadMode.Default;
			if ( this.CharaStatus.RideItem != 0 ) {
				m_sub_mode = SubMode.Ride;
			}
		} else {
            GDSCharaParam.CharaParam job = GameDataManager.CharaParam.SearchCharaParam(this.CharaStatus.CurJobID);
            m_SpriteJobIcon.spriteName = MenuUtil.GetJobSpriteName( this.CharaStatus.CurJobID );
			m_LabelJobName.text = job.job_name;
			m_LabelJobLevel.text = "" + this.CharaStatus.CurJobLv;
			m_LabelName.text = "" + this.CharaStatus.Name;
			m_load_mode = CharaMakeUtility.LoadMode.Default;
            // Normal mode hides the ride button; riding is offered only in CharaView.
            m_ButtonRide.SetActive(false);
        }

		if ( m_mode == Mode.Normal ) {
			this.UpdateHelmSprite();
		}

		// The saved slots are filled here because the weapon setup below reads m_equip_slot[0] and
		// [1].
		this.ResetSavedSlot();

		// CharaView and Approach reuse a character passed in through CreateChara (reactivating it)
		// or build one from the status. Every other mode shows the shared main character.
		if ( m_mode == Mode.CharaView || m_mode == Mode.Approach ) {
			if ( CreateChara != null ) {
				m_edit_chara = CreateChara;
				m_edit_chara.gameObject.SetActive( true );
			} else {
				uint[] equip_slot = new uint[ GDDCharaStatus.EQUIUP_PARTS_NUM ];
				for ( int i = 0; i < GDDCharaStatus.EQUIUP_PARTS_NUM; ++i ) {
					if ( this.CharaStatus.EquipSlot[i] != null ) {
						equip_slot[i] = this.CharaStatus.EquipSlot[i].item_id;
					}
				}

                CharaMakeParam param = new CharaMakeParam();
                param.make_data = this.CharaStatus.CharaMake;
                param.equip_slot = equip_slot;
                param.is_helm_hide = this.CharaStatus.IsHelmHide;

                param.job = this.CharaStatus.CurJobID;

				m_edit_chara = CharaMakeUtility.CreateChara( "CharaView", param, null, CharaMakeUtility.LoadMode.CharaMake );
			}
		} else {
			m_edit_chara = CharaMakeUtility.GetMainChara ( 0, null );
		}

		if ( m_edit_chara != null ) {
			// Starting near distance from the character width; UpdateCamera replaces it on its
			// first non-ride call.
			m_CameraNearPos.z = m_edit_chara.charaWidth;
			m_CameraNearRot.x = 0;
		}

		if ( m_edit_chara != null && m_LightObject != null ) {
			m_edit_chara.UpdateLight( m_LightObject.GetComponentInChildren<LightData>() );
		}
		
		// MemoryDome turns shadows off; the other modes turn them on and set up the silhouette
		// shader.
		if ( m_mode == Mode.MemoryDome ) {
			m_edit_chara.ChangeEnableShadow( false );
		} else {
			m_edit_chara.ChangeEnableShadow( true );
			m_edit_chara.ChangeSilhouetteShader( false, 0.4f, 0.003f );
		}

		m_edit_chara.transform.parent.localPosition = Vector3.zero;

        // Approach shows the character without weapons.
        if (m_mode != Mode.Approach) {
            CharaMakeUtility.SetupWeapon(m_edit_chara, m_equip_slot[0], m_equip_slot[1], CharaStatus.CurJobID, null, m_load_mode, m_is_mot_wep);
        }

        m_edit_chara.transform.localPosition = Vector3.zero;

		// A zero model position means CharaPos was never set. Otherwise the model is moved there
		// and the light is reset to the origin.
		if ( m_model_pos != Vector3.zero ) {
			m_LightObject.transform.localPosition = Vector3.zero;
			m_edit_chara.transform.localPosition = m_model_pos;
		}
		// A fixed 5 degree tilt around the x axis.
		m_edit_chara.transform.localRotation = Quaternion.Euler( 5, 0, 0 );

		m_CharaControl.Receiever = this.gameObject;
		m_CharaControl.CharaTrans = m_edit_chara.transform;

		BoxCollider control_col = m_CharaControl.GetComponent<BoxCollider>();
		// Top-left corner of the collider in NGUI space: centre x minus half the width, centre y
		// plus half the height. For example, centre (0, 0) and size (400, 600) at the origin give
		// left-top (-200, 300) and right-bottom (200, -300).
		Vector2 pintch_pos = m_CharaControl.transform.localPosition + control_col.center - new Vector3( control_col.size.x * 0.5f, - control_col.size.y * 0.5f );
		Vector2 pintch_size = control_col.size;

		this.PintchRect = new Rect( pintch_pos.x, pintch_pos.y, pintch_size.x, pintch_size.y );

		// The look rotation is computed from the previous m_cur_cam_pos, so the first snap uses a
		// stale position. The second call aims from the snapped position and gives the final
		// rotation.
		this.UpdateCamera( false );
		this.UpdateCamera( false );
	}

	/// <summary>
	/// レイトアップデート
	/// </summary>
	void LateUpdate() {
		// LateUpdate stops here once the character is cleared.
		if ( m_edit_chara == null ) {
			return;
		}

        // The order matters: control sets the rates, ride may change slot and loading state, and
        // the camera then uses both. Lerping is off while loading, so the camera snaps to the
        // target.
        UpdateControl();
        UpdateRide ();
        UpdateCamera( this.IsLoading == false );
		UpdateHelm();
		UpdateFace();
    }

    /// <summary>
    /// コントール更新
    /// </summary>
    void UpdateControl()
    {
		// Scales per-frame lerp amounts to 30 fps: 1 at 1/30 s per frame and 2 at 1/15 s.
		float and_speed = Time.deltaTime * 30.0f;

		// Drag rotation works only while both control and rotation control are allowed.
		m_CharaControl.enabled = IsControl && IsRotControl;

		if ( GameManager.IsEnableUIControl() && IsControl && IsZoomControl ) {
			if ( InputTouch.GetTouchCount() >= 2 ) {
				if ( !m_is_pintch_init ) {
					Vector2 touch_pos = InputTouch.GetPinchCenterPos();
					Vector2 ngui_touch_pos = NGUIUtilPos.ScreenPosToNGUIPos( m_ui_root, touch_pos );
					// Inside test in y-up space: left <= x < right and bottom < y <= top.
					if ( ngui_touch_pos.x >= m_PintchLeftTop.x
					     && ngui_touch_pos.x < m_PintchRightBottom.x
					     && ngui_touch_pos.y <= m_PintchLeftTop.y
					     && ngui_touch_pos.y > m_PintchRightBottom.y
					     ) {
						m_is_pintch_enable = true;
					}
					m_is_pintch_init = true;
				}

				if ( m_is_pintch_enable ) {
					float inout = InputTouch.GetPinchInOut();
					// Each unit of pinch movement changes the scale by 0.012; for example, 10
					// units zoom in by 0.12.
					m_camera_scale_rate = Mathf.Clamp01( m_camera_scale_rate + inout * 0.02f * 0.6f );
				}
			} else {
				m_is_pintch_enable = false;
				m_is_pintch_init = false;
			}

			if ( m_is_slider_press ) {
				Vector2 touch_pos = InputTouch.GetTouchPos();
				Vector2 ngui_touch_pos = NGUIUtilPos.ScreenPosToNGUIPos( m_ui_root, touch_pos );
				// Moves halfway from the button toward the touch per 30 fps frame, which smooths
				// the slider. Lerp caps at the touch point on slow frames.
				ngui_touch_pos = Vector2.Lerp(m_SliderButton.transform.localPosition, ngui_touch_pos, 0.5f * and_speed);

				// Offsets the background position by half its local scale, right and down, to get
				// the slider centre.
				Vector2 base_pos = m_SliderBG.transform.localPosition + Vector3.Scale( m_SliderBG.transform.localScale, new Vector3( 0.5f, -0.5f ) );
				float base_height = m_SliderLength * 0.5f;

				float push_height = Mathf.Clamp( ngui_touch_pos.y, (base_pos.y - base_height), ( base_pos.y + base_height ) );
				// Maps the bottom end to 0 and the top end to 1. For example, with length 200 and
				// centre y 0, a touch at y 50 gives (50 + 100) / 200 = 0.75, so sliding up zooms
				// in.
				float rate = ( push_height - (base_pos.y - base_height )) / m_SliderLength;

				m_camera_scale_rate = rate;
			}
		}
	
		m_camera_scale_rate = Mathf.Clamp01( m_camera_scale_rate );
		m_camera_pos_y_rate = Mathf.Clamp01( m_camera_pos_y_rate );

		float move_base_height = m_SliderLength * 0.5f;
		Vector2 move_base_pos = m_SliderBG.transform.localPosition + Vector3.Scale( m_SliderBG.transform.localScale, new Vector3( 0.5f, -0.5f ) );

		float move_pos_x = move_base_pos.x;
		// The button's y is the inverse of the rate: rate 1 puts it at the top end and rate 0 at
		// the bottom end, so pinch and ride changes also move the button.
		float move_pos_y = Mathf.Clamp( move_base_pos.y + move_base_height - ( 1.0f - m_camera_scale_rate ) * m_SliderLength, move_base_pos.y - move_base_height, move_base_pos.y + move_base_height );

		m_SliderButton.transform.localPosition = new Vector3( move_pos_x, move_pos_y, -5.0f );

		// Rotation input is damped as the camera zooms in.
		m_CharaControl.ControlApplyRate = Mathf.Lerp( 1.0f, m_ControlApplyRateMax, m_camera_scale_rate );
	}
	
	/// <summary>
	/// 表情更新
	/// </summary>
	void UpdateFace()
	{
		if ( m_edit_chara == null ) {
			return;
		}

		// A queued face plays at once and restarts the timer.
		if (m_next_face_anime != GameCharaLogic.FaceType.Normal)
		{
			m_face_anime_time = 0.0f;
			m_edit_chara.PlayFaceAnime(m_next_face_anime);
			m_cur_face_anime = m_next_face_anime;
			m_next_face_anime = GameCharaLogic.FaceType.Normal;
		}

		if (m_cur_face_anime != GameCharaLogic.FaceType.Normal)
		{
			m_face_anime_time += Time.deltaTime;

			// After m_FaceAnimeTime seconds the face returns to Normal.
			if (m_face_anime_time >= m_FaceAnimeTime) {
				m_face_anime_time = 0.0f;
				m_cur_face_anime = GameCharaLogic.FaceType.Normal;
				m_edit_chara.PlayFaceAnime(GameCharaLogic.FaceType.Normal);
			}
		}
	}

	private void ChangeFaceAnime()
	{
		print ("ChangeFaceAnime");

		List<GameCharaLogic.FaceType> arrays = new List<GameCharaLogic.FaceType>() { GameCharaLogic.FaceType.Glad, GameCharaLogic.FaceType.Angry, GameCharaLogic.FaceType.Sad };
		// Removing the current face makes the next one differ from it. When the current face is
		// Normal, nothing is removed and any of the three can be picked.
		arrays.Remove(m_cur_face_anime);
		m_next_face_anime = arrays[UnityEngine.Random.Range(0, arrays.Count)];
	}



	/// <summary>
	/// ヘルム更新
	/// </summary>
	void UpdateHelm()
	{
		// Runs only while the helm button is shown, which UpdateRide limits to Normal mode without
		// a ride.
		if ( !m_ButtonHelmSet.activeSelf ) {
			return;
		}

		if ( m_edit_chara == null ) {
			return;
		}

		string name = null;
		CharaParts helm = m_edit_chara.parts[(int)EditChara.Parts.Head];
		// Slot 3 is the head item. The wanted model name stays null when nothing is equipped there
		// or the helm is hidden.
		GDSItemConfig.EquipInfo equip_info = GameDataManager.ItemConfig.SearchEquip( this.EquipSlot[3], CharaStatus.CurJobID );
		if ( equip_info != null && PlayDataManager.PlayerData.PlayerStatus.IsHelmHide == false ) {
			name = equip_info.model_id;
		}

		// The head model reloads only on a mismatch: a helm to add, a helm to remove (name null),
		// or a different model.
		if ( ( helm == null && name != null )
		     || ( helm != null && name != helm.partsName ) ) {
			CharaMakeUtility.LoadBodyModel( m_edit_chara, EditChara.Parts.Head, name );
		}
	}
	
	/// <summary>
	/// カメラ更新
	/// </summary>
	void UpdateCamera( bool _is_enable_lerp = true )
	{
		float and_speed = Time.deltaTime * 30.0f;

		m_LightObject.transform.localPosition = Vector3.zero;

		// While riding, the camera follows the ride's own position and rotation, ignoring zoom. If
		// no ride data or parameters are found, the camera state is left unchanged.
		if ( m_ride_slot != 0 ) {
			GDSRideConfig.RideData dat = GameDataManager.RideConfig.SearchRideData( m_ride_slot );
			if ( dat != null ) {
				GDSRideConfig.RideParam param = dat.GetRideParam();
				if ( param != null ) {
					Vector3 my_pos = param.MyCharaCameraPos;
					Vector3 my_rot = param.MyCharaCameraRot;

					if ( _is_enable_lerp ) {
						m_cur_cam_pos = Vector3.Lerp( m_cur_cam_pos, my_pos, m_ZoomScaleCoef * and_speed );
						m_cur_cam_rot = Quaternion.Slerp( m_cur_cam_rot, Quaternion.Euler( my_rot ), m_ZoomScaleCoef * and_speed );
					} else {
						m_cur_cam_pos = my_pos;
						m_cur_cam_rot = Quaternion.Euler(my_rot);
					}
				}
			}
		} else {
			//高さをセットする
			m_CameraNearPos.z = Mathf.Max( m_edit_chara.charaHeight * 0.75f, 1.3f );
			m_CameraNearRot.x = 0;

			Vector3 cam_pos = GetCameraPos();
			Vector3 cam_ref = GetCameraRef();
			m_cur_cam_ref = cam_ref;

			Quaternion far_rot = Quaternion.Euler(m_CameraFarRot);
			Quaternion near_rot = Quaternion.Euler( m_CameraNearRot );
			Quaternion local_rot = Quaternion.Slerp( far_rot, near_rot, m_camera_scale_rate );

			// Aims from the previous camera position toward the new reference. The far/near
			// rotation, blended by the scale rate, is then applied on top.
			Quaternion look_rot = Quaternion.LookRotation((m_cur_cam_ref - m_cur_cam_pos).normalized);

			if ( _is_enable_lerp ) {
				m_cur_cam_pos = Vector3.Lerp( m_cur_cam_pos, cam_pos, m_ZoomScaleCoef * and_speed );
				m_cur_cam_rot = Quaternion.Slerp( m_cur_cam_rot, look_rot * local_rot, m_ZoomScaleCoef * and_speed );
			} else {
				m_cur_cam_pos = cam_pos;
				m_cur_cam_rot = look_rot * local_rot;
			}
		}

		m_CameraTrans.localRotation = m_cur_cam_rot;
		m_CameraTrans.localPosition = m_cur_cam_pos;

		//非表示の時にtargetRenderTextureの指定でぬるくなるBugの為
		if ( m_mode == Mode.Normal || m_mode == Mode.CharaView ) {
			// In Normal and CharaView, the base camera renders only while the character and its
			// animation exist and no ride is loading. The enabled flag is written only when it
			// changes.
			bool is_enable = (m_is_ride_loading == false && m_edit_chara != null && m_edit_chara.animation != null);
			if ( m_camera_base.enabled != is_enable ) {
				m_camera_base.enabled = is_enable;
			}
		}
	}

	/// <summary>
	/// ライド更新
	/// </summary>
	void UpdateRide()
	{
		// Waits until loading ends and runs only in Normal and CharaView.
		if ( IsLoading ) {
			return;
		}

		if ( m_mode != Mode.Normal && m_mode != Mode.CharaView  ) {
			return;
		}

		if ( m_mode == Mode.CharaView ) {
			if ( m_ButtonRide.activeSelf != ( m_sub_mode == SubMode.Ride ) ) {
				m_ButtonRide.SetActive( m_sub_mode == SubMode.Ride );
			}
		}

		// These elements are shown only while not riding. Each is compared first so SetActive runs
		// only when the state changes.
		if ( m_ButtonMotSet.activeSelf != ( m_ride_slot == 0 ) ) {
			m_ButtonMotSet.SetActive( m_ride_slot == 0 );
		}

		if ( m_mode == Mode.Normal ) {
			if ( m_ButtonHelmSet.activeSelf != ( m_ride_slot == 0 ) ) {
				m_ButtonHelmSet.SetActive( m_ride_slot == 0 );
			}

			if ( m_ButtonItemOnly.activeSelf != ( m_ride_slot == 0 ) ) {
				m_ButtonItemOnly.SetActive( m_ride_slot == 0 );
			}
		}


		if ( m_SliderRoot.activeSelf != ( m_ride_slot == 0 ) ) {
			m_SliderRoot.SetActive( m_ride_slot == 0 );
		}

		// Zoom is off while riding, matching the camera that follows the ride and ignores zoom.
		if ( this.IsZoomControl != ( m_ride_slot == 0 ) ) {
			this.IsZoomControl = ( m_ride_slot == 0 );
		}

		// The ride model follows the character's active state.
		if ( m_ride_chara != null && m_ride_chara.activeSelf != m_edit_chara.gameObject.activeSelf ) {
			m_ride_chara.SetActive( m_edit_chara.gameObject.activeSelf );
		}

		if ( m_sub_mode != SubMode.Ride ) {
			return;
		}

		// A slot change triggers SetupRideModel once, since it records the new slot. Otherwise the
		// character sits at the ride's offset transform (or the origin), and the ride copies the
		// character's rotation so drag rotation turns both.
		if ( m_last_ride_slot != m_ride_slot ) {
			SetupRideModel();
		} else {
			if ( m_ride_trans != null ) {
				m_edit_chara.transform.position = m_ride_trans.position;
			} else {
				m_edit_chara.transform.position = Vector3.zero;
			}

			if ( m_ride_chara != null ) {
				m_ride_chara.transform.rotation = m_edit_chara.transform.rotation;
			}
		}
	}
	
	/// <summary>
	/// カメラ基準位置の取得
	/// </summary>
	/// <returns>The camera base position.</returns>
	/// <param name="_idx">Index.</param>
	private Vector3 GetCameraBasePos( int _idx )
	{
        // Index 0 is the top target, chosen by skeleton type.
        if ( _idx == 0 ) {
            if ( m_edit_chara.skeletonType == GDSCharaPartsList.SkeletonType.ChildMan ) {
                return m_CameraToPosList[ CameraIndexOfChildTop ];
            }
            else if ( m_edit_chara.skeletonType == GDSCharaPartsList.SkeletonType.ChildWoman ) {
                return m_CameraToPosList[ CameraIndexOfChildTop ];
            }
            else if ( m_edit_chara.skeletonType == GDSCharaPartsList.SkeletonType.MachoMan ) {
                return m_CameraToPosList[ CameraIndexOfMachoTop ];
            }
            else {
                return m_CameraToPosList[ CameraIndexOfNormalTop ];
            }
        }
        else if ( _idx == 1 ) {
            // Index 1 is the centre target: mode first, then skeleton type.
            if ( m_mode == Mode.MemoryDome ) {
                return m_CameraToPosList[ CameraIndexOfMemoryDome ];
            }
            else if ( m_mode == Mode.Approach ) {
                return m_CameraToPosList[ CameraIndexOfApproach ];
            }
            else if ( m_edit_chara.skeletonType == GDSCharaPartsList.SkeletonType.MachoMan ) {
                return m_CameraToPosList[ CameraIndexOfMachoCenter ];
            } else {
                return m_CameraToPosList[ CameraIndexOfNormalCenter ];
            }
        }
        else if ( _idx == 2 ) {
            return m_CameraToPosList[ CameraIndexOfNormalBottom ];
        }

        // Any index other than 0, 1 or 2 falls back to the normal centre target.
        return m_CameraToPosList[ CameraIndexOfNormalCenter ];
    }
    
	/// <summary>
	/// カメラ基準参照点の取得
	/// </summary>
	/// <returns>The camera base ref.</returns>
	/// <param name="_idx">Index.</param>
	private Vector3 GetCameraBaseRef( int _idx ) {
		Vector3 pos = GetCameraBasePos( _idx );
		// Places the reference on the z = 0 plane in front of the target.
		return new Vector3( pos.x, pos.y, 0);
	}

	/// <summary>
	/// カメラ上の座標を取得
	/// </summary>
	/// <returns>The camera pos.</returns>
	private Vector3 GetCameraPos()
	{
		// Height offset from the character height. For example, height 1.6 with rates 1.0 and 0.2
		// and vertical rate 0.5 gives 0.96; at scale 0 the far position is used whatever the
		// height.
		Vector3 top_poss = Vector3.up * m_edit_chara.charaHeight * m_CameraTopRate;
		Vector3 bottom_pos = Vector3.up * m_edit_chara.charaHeight * m_CameraBottomRate;

		Vector3 center_pos = Vector3.Lerp( top_poss, bottom_pos, m_camera_pos_y_rate );

		return Vector3.Lerp( m_CameraFarPos, m_CameraNearPos + center_pos, m_camera_scale_rate );
	}
	
	/// <summary>
	/// カメラ上のローカル参照点の取得
	/// </summary>
	/// <returns>The camera ref.</returns>
	private Vector3 GetCameraRef()
	{
		Vector3 ref_pos = Vector3.zero;
		if ( m_camera_pos_y_rate < 0.5f )
		{
			// Piecewise blend: rates 0..0.5 move from the top target to the centre, and 0.5..1
			// move from the centre to the bottom. For example, 0.75 lands halfway between centre
			// and bottom.
			ref_pos = Vector3.Lerp( GetCameraBaseRef(0), GetCameraBaseRef(1), ( m_camera_pos_y_rate * 2.0f ) );
		} else {
			ref_pos = Vector3.Lerp( GetCameraBaseRef(1), GetCameraBaseRef(2), ( ( m_camera_pos_y_rate - 0.5f )* 2.0f ) );
		}

		// Vector2.Lerp drops z, so the reference point returned always has z = 0.
		return Vector2.Lerp( m_CameraFarPos, m_CameraNearPos + ref_pos, m_camera_scale_rate );
	}

	/// <summary>
	/// ズームイン
	/// </summary>
	private void OnZoomInEvent()
	{
		// CharaMake and MemoryDome zoom in only to 0.7; every other mode goes to full zoom.
		if ( m_mode == Mode.CharaMake || m_mode == Mode.MemoryDome ) {
			m_camera_scale_rate = 0.7f;
		} else {
			m_camera_scale_rate = 1.0f;
		}
	}
	
	/// <summary>
	/// ズームアウト
	/// </summary>
	private void OnZoomOutEvent()
	{
		m_camera_scale_rate = 0.0f;
	}

	/// <summary>
	/// ズームインボタンクリック
	/// </summary>
	/// <param name="_obj">The object.</param>
	private void OnZoomInButtonClick( GameObject _obj )
	{
	}
	
	/// <summary>
	/// ズームアウトボタンクリック
	/// </summary>
	/// <param name="_obj">The object.</param>
	private void OnZoomOutButtonClick( GameObject _obj )
	{
	}

	/// <summary>
	/// スライダープレス時の処理
	/// </summary>
	/// <param name="_press">Press.</param>
	private void OnSliderPress( MenuCommonButton.PressInfo _press )
	{
		m_is_slider_press = _press.m_is_pressed;
	}
	
	/// <summary>
	/// スライダードラッグ時の処理
	/// </summary>
	/// <param name="_drag">Drag.</param>
	private void OnSliderDrag( MenuCommonButton.DragInfo _drag )
	{
	}



	/// <summary>
	/// コントロールドラッグ
	/// </summary>
	/// <param name="_drag">Drag.</param>
	private void OnControlDrag( MenuCommonButton.DragInfo _drag )
	{
		if ( !this.IsZoomControl ) {
			return;
		}

		// Vertical dragging pans only when zoomed in at least 0.3; farther out it is ignored.
		if ( m_camera_scale_rate < 0.3f ) {
			return;
		}

		// The drag is converted by the UI root's adjustment ratio and CONTROL_HEIGHT before it is
		// added.
		m_camera_pos_y_rate += NGUIUtilPos.GetAdjustRation( m_ui_root ) * _drag.m_delta.y / CONTROL_HEIGHT;
		m_camera_pos_y_rate = Mathf.Clamp01( m_camera_pos_y_rate );
	}

	/// <summary>
	/// 武器セットボタンが押された時の処理
	/// </summary>
	/// <param name="_obj">The object.</param>
	private void OnWeaponSetClick( GameObject _obj )
	{
		// Toggling works only when the character has the extra motion. The motion changes first,
		// then the flag.
		if ( !CharaMakeUtility.IsExistExtMotion( m_edit_chara ) ) {
			return;
		}

		ChangeAttachMotion( !m_is_mot_wep );
		m_is_mot_wep = !m_is_mot_wep;
	}

	/// <summary>
	/// 頭装備国がボタンが押された時の処理
	/// </summary>
	/// <param name="_obj">The object.</param>
	private void OnHelmSetClick( GameObject _obj )
	{
		StartCoroutine(this.CheckChangeHelmSet());
	}

	/// <summary>
	/// 頭装備設定のチェック
	/// </summary>
	private IEnumerator CheckChangeHelmSet()
	{
		// The text variant (0 or 1) follows the current hide state. The window is destroyed after
		// it closes, whatever the answer.
		GameObject yn_obj = MenuResourceManager.CreateGameObject( "YesNoWindow" );
		yn_obj.transform.parent = transform.parent;

		int sub_id = 0;

		if ( PlayDataManager.PlayerData.PlayerStatus.IsHelmHide ) {
			sub_id = 1;
		}

		MenuYesNoWindow yes_no_win = yn_obj.GetComponent<MenuYesNoWindow>();
		yes_no_win.IsUseBackDark = true;
		yes_no_win.Window.transform.localPosition = new Vector3 (320, -465, 0);
		yes_no_win.WinSpr.transform.localScale = new Vector3 (512, 146, 1);
		yes_no_win.WinText.text = GameDataManager.SystemText.SearchTextString( "equ_menu_head_hide", sub_id );
		yield return StartCoroutine( yes_no_win.ShowWindow() );

		if ( yes_no_win.Result ) {
			// Confirming flips the saved hide flag.
			ChangeHelmSet( !PlayDataManager.PlayerData.PlayerStatus.IsHelmHide );
		}

		Destroy( yn_obj );
	}

	/// <summary>
	/// 頭装備の設定
	/// </summary>
	private void ChangeHelmSet( bool _is_helm_set )
	{
		// The argument is stored as IsHelmHide, so true hides the helm.
		PlayDataManager.PlayerData.PlayerStatus.IsHelmHide = _is_helm_set;

		if ( OnChangeHelm != null ) {
			OnChangeHelm( _is_helm_set );
		}

		UpdateHelmSprite();
	}

	/// <summary>
	/// 頭装備のスプライトの更新
	/// </summary>
	private void UpdateHelmSprite()
	{
		string sprite_name = "btn_helm_off";
		// The "on" image is shown while the helm is hidden.
		if ( PlayDataManager.PlayerData.PlayerStatus.IsHelmHide ) {
			sprite_name = "btn_helm_on";
		}

		UISprite sprite = m_ButtonHelm.GetComponentInChildren<UISprite>();
		sprite.spriteName = sprite_name;
	}

	/// <summary>
	/// 装備モーションの切り替え
	/// </summary>
	/// <param name="_is_wep">武器有りかどうか.</param>
	private void ChangeAttachMotion( bool _is_wep, bool _is_quick = false )
	{
		// Does nothing without a character or animation. The quick form blends over 0 s instead of
		// 0.2 s.
		if ( !m_edit_chara || !m_edit_chara.animation ) {
			return;
		}
		if ( _is_wep ) {
			CharaMakeUtility.PlayBattleMotion( m_edit_chara, _is_quick ? 0.0f : 0.2f );
		} else {
			CharaMakeUtility.PlayStandMotion( m_edit_chara, _is_quick ? 0.0f : 0.2f );
		}
	}

	/// <summary>
	/// アイテムオンリーボタン
	/// </summary>
	/// <param name="_obj">The object.</param>
	private void OnItemOnlyClick( GameObject _obj )
	{
		// The callback approves the change and the flag flips only when it returns true; with no
		// callback the click does nothing.
		if ( OnItemOnly != null && OnItemOnly( !IsItemOnly ) ) {
			IsItemOnly = !IsItemOnly;
		}
	}

	/// <summary>
	/// ライドボタン
	/// </summary>
	/// <param name="_obj">Object.</param>
	private void OnRideClick( GameObject _obj )
	{
		if ( IsLoading ) {
			return;
		}

		// Switches between the status ride item and no ride. The model loads on the next
		// UpdateRide in ride sub-mode, once the slot differs from the last one set up.
		if ( m_ride_slot == 0 ) {
			m_ride_slot = this.CharaStatus.RideItem;
		} else {
			m_ride_slot = 0;
		}

		if ( OnRideObject != null ) {
			OnRideObject( m_ride_slot != 0 ) ;
		}
	}

	/// <summary>
	/// ライドモデルのセットアップ
	/// </summary>
	public void SetupRideModel()
	{
		const string offest_name = "c_ride";

		string res_name = MenuUtil.GetRideModelName( m_ride_slot );

		// Raised before loading so UpdateRide and the camera wait.
		m_is_ride_loading = true;

		if (!string.IsNullOrEmpty( res_name ) ) {

			if ( m_ride_chara != null ) {
				m_ride_trans = null;
				GameObject.Destroy( m_ride_chara );
			}
			// The ride model and its motion load in nested callbacks, and both return early if the
			// character was cleared meanwhile. Once loaded, the "c_ride" child becomes the seat
			// transform.
			m_ride_chara = CharaManager.LoadChara( res_name, (ride_obj, ride_created ) => {
				if( ride_obj == null || m_edit_chara == null ) {
					return;
				}

				string t_mot_res_name = MenuUtil.GetRideModelMotionName(m_ride_slot);

				CharaManager.LoadRideCharaMotion(ride_obj.GetComponent<GameCharaLogic>(),t_mot_res_name,false,
				                                 (mot_obj,mot_created) => {
					if( mot_obj == null || m_edit_chara == null ) {
						return;
					}

					GameObject offest_obj  = Common.Utility.FindChildren( offest_name, ride_obj, true );
					if ( offest_obj != null ) {
						m_ride_trans = offest_obj.transform;
					}

					// Waits until the ride is playing "std100" before clearing loading and
					// starting the rider's ride motion, so the motion starts from the initial pose
					// each time.
					m_edit_chara.StartCoroutine( Common.Enumerator.WaitExecute( ()=> { return ride_obj.animation != null && ride_obj.animation.IsPlaying( "std100" ); }, ()=> { //animation の再生してから切り替える（毎回初期位置から始まるように）
							m_is_ride_loading = false;
							CharaMakeUtility.PlayRideMotion( m_edit_chara, 0 );
							//ライド中は丸影を消す
							m_edit_chara.DrawCircleShadow = false;
					}));
				});
			});
			// Parented beside the character as soon as LoadChara returns.
			m_ride_chara.transform.parent = m_edit_chara.transform.parent;
		} else{
			// An empty model name (including slot 0) dismounts: the ride is removed, the circle
			// shadow and position are restored, the motion matching the weapon flag plays, and
			// loading clears after 0.1 s.
			if( m_ride_chara != null ) {
				m_ride_trans = null;
				GameObject.Destroy( m_ride_chara );
			}
			//	ライド外すと　影復帰
			m_edit_chara.DrawCircleShadow = true;
			m_edit_chara.transform.localPosition = Vector3.zero;
			if( m_is_mot_wep ) {
				CharaMakeUtility.PlayBattleMotion( m_edit_chara, 0 );
			} else {
				CharaMakeUtility.PlayStandMotion( m_edit_chara, 0 );
			}
			m_edit_chara.StartCoroutine( Common.Enumerator.DelayCall( ()=> { m_is_ride_loading = false; } ,0.1f) );
		}

		// Recording the slot keeps UpdateRide from running this again for the same slot.
		m_last_ride_slot = m_ride_slot;
	}
}
