/*
 * Controls a character model shown in a menu scene, together with the camera that views it. Setup
 * binds the character, camera and UI root and queues an initial stand command. Update runs one
 * queued animation command per frame, then keeps the character in its stand motion and drives
 * random look-at. LateUpdate places the camera by interpolating between zoom-from and zoom-to
 * poses and eases the character's rotation toward the angle set by horizontal drags. All of this
 * stays idle until Setup has supplied a character.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuRoyalRoomChara : MonoBehaviour
{
    /// <summary>
    /// キャラコマンド
    /// </summary>
    public enum Command
    {
        None,
        CharaStand,
        CharaAction,
    }

    /// <summary>
    /// 状態の種類
    /// </summary>
    public enum State
    {
        None,   //!< なし
        Idle,   //!< 待機
    }

    /// <summary>
    /// UIの深さ優先度
    /// </summary>
    public enum Depth
    {
        Default = 1,    //!< デフォルト
        Secret = 5,     //!< シークレット
    }

    /// <summary>
    /// 注視点
    /// </summary>
    [Flags]
    public enum LookAt
    {
        /// <summary>
        /// With implicit values None 0, Neck 1, Eye 2 and Both 3, Both carries both the Neck and
        /// Eye bits for the masks tested in UpdateLookAt.
        /// </summary>
        None,   //!< なし
        Neck,   //!< 首
        Eye,    //!< 目
        Both,   //!< 首と目両方
    }

    /// <summary>
    /// コマンドデータ
    /// </summary>
    public class CommandData
    {
        public Command m_cmd = Command.CharaStand;  //!< コマンドの内容
        public object[] m_params;                   //!< 引数
    }

    /// <summary>
    /// Look-at is only allowed while one of these motions is playing.
    /// </summary>
    private static readonly string[] ENABLE_LOOK_AT_MOT = new string[]
    {
	    "std010",     //通常
    };
    
    /// <summary>
    /// Crossfade time in seconds, also used as the lead time before a clip's end at which
    /// IdleUpdate queues the return to stand.
    /// </summary>
    private const float BLEND_TIME = 0.5f;
    private const string STAND_MOT = "std010";

    /// <summary>
    /// 0 keeps the camera at the zoom-from pose and 1 moves it to the zoom-to pose, after the slide
    /// is added.
    /// </summary>
    [SerializeField]
    float m_camera_zoom_rate = 0.0f;            //!< カメラがズームしている割合
    [SerializeField]
    private Vector3 m_camera_pos = Vector3.zero;							    //!< カメラの位置
    [SerializeField]
    private Vector3 m_camera_ref = Vector3.forward;							//!< カメラの注視座標
    [SerializeField]
    Vector3 m_camera_zoom_from_pos = Vector3.zero;				//!< ズーム元のカメラ位置
    [SerializeField]
    Vector3 m_camera_zoom_from_ref = Vector3.forward;				//!< ズーム元のカメラ注視座標
    [SerializeField]
    Vector3 m_camera_zoom_to_pos = Vector3.zero;					//!< ズーム先のカメラ位置
    [SerializeField]
    Vector3 m_camera_zoom_to_ref = Vector3.forward;				//!< ズーム先のカメラ注視座標
    [SerializeField]
    float m_camera_height_rate_max = 0.95f;                    //!< カメラの最大高さ
    [SerializeField]
    float m_camera_height_rate_min = 0.57f;                    //!< カメラの最小高さ
    [SerializeField]
    float m_camera_distance_offset = 3.0f;                     //!< カメラのオフセット距離
    [SerializeField]
    float m_camera_slide_offset = 0.0f;						//!< カメラの横方向のズレ
    /// <summary>
    /// 0 to 1 blend of m_camera_slide_offset added to the height of both the zoom-to position and
    /// the zoom-to look target.
    /// </summary>
    [SerializeField]
    float m_camera_slide_rate = 0.0f;							//!< カメラの横方向のズレの割合
    [SerializeField]
    float m_camera_lerp_rate = 0.3f;							//!< カメラの補間割合
    Vector3 m_ret_cmr_pos = Vector3.zero;						//!< 前フレーム適用したカメラ位置
    Vector3 m_ret_cmr_ref = Vector3.forward;					//!< 前フレーム適用したカメラ注視座標
    [SerializeField]
    float m_chara_lerp_rate = 0.3f;							//!< キャラクターの補間割合
    /// <summary>
    /// Eased rotation actually written to the character; it moves toward m_chara_rot by
    /// m_chara_lerp_rate each frame.
    /// </summary>
    Quaternion m_ret_chr_rot = Quaternion.identity;			//!< 前フレーム適用したキャラクター回転
    Quaternion m_chara_rot = Quaternion.identity;				//!< 適用後のキャラクター回転
    Quaternion m_chara_trg_rot = Quaternion.identity;			//!< 適用後のキャラクター回転

    /// <summary>
    /// Per-event limit on horizontal drag delta before scaling, in both directions.
    /// </summary>
    [SerializeField]
    float m_ui_max_delta = 45.0f;								//!< 最大回転角度
    [SerializeField]
    float m_ui_input_coef = 1.0f;								//!< 入力コンバイン

    bool m_is_camera_fource_update = false;						//!< カメラを強制的に更新させる場合はtrue

    /// <summary>
    /// FIFO of pending commands; UpdateCommand reads only the head each frame.
    /// </summary>
    private Queue<CommandData> m_cmd_list = new Queue<CommandData>();     //!< コマンドリスト

    /// <summary>
    /// Set on press so that the first drag event afterwards is dropped.
    /// </summary>
    bool m_is_drag_first = false;

    State m_state = State.None;
    GameCharaLogic m_chara = null;
    Camera m_camera = null;
    UIRoot m_ui_root = null;
    bool m_is_hovored = false;

    bool m_enable_look_at = true;       //注視点有効フラグ
    /// <summary>
    /// Countdown in seconds until the random look-at decision is rolled again.
    /// </summary>
    float m_look_at_time = 0.0f;        //注視点有効･無効が切り替わる時間
    bool m_is_look_at = false;          //注視フラグ
    bool m_force_enable_look_at = false;//注視制御上書き
    LookAt m_look_at = LookAt.Both;     //注視点状態
    LookAt m_force_look_at = LookAt.None;
    
    /// <summary>
    /// カメラ位置
    /// </summary>
    public Vector3 CameraPos { get { return m_camera_pos; } set { m_camera_pos = value; } }
    
    /// <summary>
    /// カメラ注視座標
    /// </summary>
    public Vector3 CameraRef { get { return m_camera_ref; } set { m_camera_ref = value; } }

    /// <summary>
    /// ズーム元のカメラ位置
    /// </summary>
    public Vector3 CameraZoomFromPos { get { return m_camera_zoom_from_pos; } set { m_camera_zoom_from_pos = value; } }

    /// <summary>
    /// ズーム元のカメラ注視座標
    /// </summary>
    public Vector3 CameraZoomFromRef { get { return m_camera_zoom_from_ref; } set { m_camera_zoom_from_ref = value; } }

    /// <summary>
    /// ズーム先のカメラ位置
    /// </summary>
    public Vector3 CameraZoomToPos { get { return m_camera_zoom_to_pos; } set { m_camera_zoom_to_pos = value; } }

    /// <summary>
    /// ズーム先のカメラ注視座標
    /// </summary>
    public Vector3 CameraZoomToRef { get { return m_camera_zoom_to_ref; } set { m_camera_zoom_to_ref = value; } }

    /// <summary>
    /// カメラの最大高さ
    /// </summary>
    public float CameraHightRateMax { get { return m_camera_height_rate_max; } set { m_camera_height_rate_max = value; } }

    /// <summary>
    /// カメラの最小高さ
    /// </summary>
    public float CameraHightRateMin { get { return m_camera_height_rate_min; } set { m_camera_height_rate_min = value; } }

    /// <summary>
    /// カメラのオフセット距離
    /// </summary>
    public float CameraDistanceOffset { get { return m_camera_distance_offset; } set { m_camera_distance_offset = value; } }

    /// <summary>
    /// カメラの補間割合
    /// </summary>
    public float CameraZoomRate { get { return m_camera_zoom_rate; } set { m_camera_zoom_rate = value; } }

    /// <summary>
    /// カメラの横方向のズレ
    /// </summary>
    public float CameraSlideOffset { get { return m_camera_slide_offset; } set { m_camera_slide_offset = value; } }

    /// <summary>
    /// カメラの横方向のズレの割合
    /// </summary>
    public float CameraSlideRate { get { return m_camera_slide_rate; } set { m_camera_slide_rate = value; } }

    /// <summary>
    /// キャラクター回転
    /// </summary>
    public Quaternion CharaRot { get { return m_chara_rot; } set { m_chara_rot = value; } }

    /// <summary>
    /// カメラを強制的に更新させる場合はtrue
    /// </summary>
    public bool IsCameraFourceUpdate { get { return m_is_camera_fource_update; } set { m_is_camera_fource_update = value; } }

    /// <summary>
    /// カメラ深さ優先度
    /// </summary>
    public Depth CameraDepth { get { return (m_camera != null ? (Depth)m_camera.depth : Depth.Default); } set { if (m_camera != null) { m_camera.depth = (float)value; } } }

    /// <summary>
    /// 注視点の有効無効
    /// </summary>
    public bool EnableLookAt { get { return m_enable_look_at; } set { m_enable_look_at = value; } }

    /// <summary>
    /// 強制注視点の設定
    /// ※メニューアニメ中のみ有効
    /// </summary>
    public LookAt ForceLookAtType { get { return m_force_look_at; } set { m_force_look_at = value; } }

    /// <summary>
    /// 注視点の設定
    /// </summary>
    public LookAt LookAtType { get { return m_look_at; } set { m_look_at = value; } }

    /// <summary>
    /// 設定
    /// </summary>
    /// <param name="_chara">対象のキャラ</param>
    public void Setup(GameCharaLogic _chara, Camera _camera, UIRoot _ui_root)
    {
        m_chara = _chara;
        m_camera = _camera;
        m_ui_root = _ui_root;

        m_state = State.Idle;

        // とりあえず待機する
        RunCommand(Command.CharaStand);

        CalcCameraParam(m_chara);

        if (m_chara != null)
        {
            m_chara.SightEnable = true;

            if (m_chara.LookAtInfoList != null)
            {
                // Assumes the look-at list has at least three entries; index 0 gets a lower rate
                // than indices 1 and 2.
                m_chara.LookAtInfoList[0].m_rate = 0.08f;
                m_chara.LookAtInfoList[1].m_rate = 0.41f;
                m_chara.LookAtInfoList[2].m_rate = 0.41f;
            }
        }
    }

    /// <summary>
    /// カメラのパラメータをキャラクターに合わせて変更する
    /// </summary>
    /// <param name="_chara">キャラクター</param>
    private void CalcCameraParam(GameCharaLogic _chara)
    {
        if (_chara == null)
        {
            return;
        }

        // ズーム先のカメラ位置を万部ボディに合わせて調節
        Vector3 zoomToPos = this.CameraZoomToPos;
        zoomToPos.y = _chara.charaHeight * m_camera_height_rate_max;
        zoomToPos.z = _chara.charaWidth + m_camera_distance_offset;
        this.CameraZoomToPos = zoomToPos;

        // スライドするオフセット距離の調整
        this.CameraSlideOffset = -_chara.charaHeight * m_camera_height_rate_min;
    }


    void Update()
    {
        if (m_chara == null)
        {
            return;
        }

        UpdateCommand();

        // The state is set to Idle only by Setup and IdleInit, so after Setup the idle logic runs
        // every frame.
        switch (m_state)
        {
            case State.None:    // 不明
                break;
            case State.Idle:
                IdleUpdate();
                break;
        }

        UpdateLookAt();
    }

    /// <summary>
    /// The camera runs in LateUpdate so it uses the rotation target and zoom values that were set
    /// during this frame's Update and input.
    /// </summary>
    void LateUpdate()
    {
        UpdateCamera();
    }


    /// <summary>
    /// コマンド発行
    /// </summary>
    /// <param name="_cmd">コマンド</param>
    /// <param name="_params">可変長引数リスト</param>
    public void RunCommand(Command _cmd, params object[] _params)
    {
        CommandData command = new CommandData() { m_cmd = _cmd, m_params = _params };
        m_cmd_list.Enqueue(command);
    }

    /// <summary>
    /// コマンドの更新
    /// </summary>
    private void UpdateCommand()
    {
        if (m_cmd_list.Count == 0)
        {
            return;
        }

        // The head is read with Peek and removed through PostCommand. Both handled commands
        // dequeue right away, so at most one runs per frame, and a command without a case here
        // stays at the head until PostCommand is called.
        CommandData command = m_cmd_list.Peek();

        switch (command.m_cmd)
        {
            case Command.CharaStand:   // 待機

                if (m_chara.animation != null)
                {
                    m_chara.animation.CrossFade(STAND_MOT, BLEND_TIME);
                    m_chara.PlayFaceAnime(GameCharaLogic.FaceType.Normal);
                }
    
                PostCommand();

                break;

            case Command.CharaAction:   // アクション

                // The first parameter must be a string clip name, or the cast throws; a name the
                // animation does not contain skips the crossfade but is still dequeued.
                string act_name = (string)command.m_params[0];
                if (m_chara.animation != null && m_chara.animation[act_name] != null)
                {
 
                    if ((m_chara.animation[act_name] != null) && (act_name != STAND_MOT))
                    {
                        // Clips other than the stand motion play once, so they end and IdleUpdate
                        // can return the character to standing.
                        m_chara.animation[act_name].wrapMode = WrapMode.Once;
                    }

                    m_chara.animation.CrossFade(act_name, BLEND_TIME);
                }

                PostCommand();

                break;
        }
    }

    /// <summary>
    /// コマンドの後処理
    /// </summary>
    public void PostCommand()
    {
        if (m_cmd_list.Count > 0)
        {
            m_cmd_list.Dequeue();
        }
    }

    /// <summary>
	/// カメラの動き
	/// </summary>
	private void UpdateCamera()
    {
        if (m_camera == null)
        {
            return;
        }

        // The zoom-to position and the zoom-to look target are both raised or lowered by the same
        // slide amount.
        Vector3 zoom_to_pos = m_camera_zoom_to_pos;
        // The look target starts from the zoom-to target; both get the same vertical slide.
        Vector3 zoom_ref_pos = m_camera_zoom_to_ref;
        zoom_to_pos.y += Mathf.Lerp(0, m_camera_slide_offset, m_camera_slide_rate);
        zoom_ref_pos.y += Mathf.Lerp(0, m_camera_slide_offset, m_camera_slide_rate);

        m_camera_pos = Vector3.Lerp(m_camera_zoom_from_pos, zoom_to_pos, m_camera_zoom_rate);
        m_camera_ref = Vector3.Lerp(m_camera_zoom_from_ref, zoom_ref_pos, m_camera_zoom_rate);

        // A forced update snaps the tracked pose instead of easing it by m_camera_lerp_rate; the
        // flag then clears, so the snap lasts one frame.
        if (m_is_camera_fource_update)
        {
            m_ret_cmr_pos = m_camera_pos;
            m_ret_cmr_ref = m_camera_ref;
            m_is_camera_fource_update = false;
        }
        else
        {
            m_ret_cmr_pos = Vector3.Lerp(m_ret_cmr_pos, m_camera_pos, m_camera_lerp_rate);
            m_ret_cmr_ref = Vector3.Lerp(m_ret_cmr_ref, m_camera_ref, m_camera_lerp_rate);
        }

        m_camera.transform.localPosition = m_camera_pos;
        m_camera.transform.LookAt(m_camera_ref);

        // Slerp by a fixed rate each frame covers that share of the remaining angle, e.g. 30% at
        // 0.3, giving an eased turn toward the drag target.
        m_ret_chr_rot = Quaternion.Slerp(m_ret_chr_rot, m_chara_rot, m_chara_lerp_rate);
        if (m_chara != null)
        {
            m_chara.transform.localRotation = m_ret_chr_rot;

            // The camera transform becomes the head and eye target, so look-at follows the camera.
            m_chara.LookAtPos = m_camera.transform;
            m_chara.SightPos = m_camera.transform;
        }
    }

    //========================================================================
    // コマンド種類別の処理
    //========================================================================
    #region COMMAND_PROC

    /// <summary>
    /// 待機初期化処理
    /// </summary>
    private void IdleInit()
    {
        m_state = State.Idle;
    }

    /// <summary>
    /// 待機更新処理
    /// </summary>
    private void IdleUpdate()
    {
        if (m_chara.animation == null)
        {
            return;
        }

        int num = 0;
        AnimationState anim = null;
        foreach (AnimationState state in m_chara.animation)
        {
            if (state.name != STAND_MOT && m_chara.animation.IsPlaying(state.name))
            {
                anim = state;
                ++num;
            }
        }

        // 再生が無くなったら待機
        if (m_chara.animation.IsPlaying(STAND_MOT) == false && num == 1)
        {
            if (anim.time >= anim.length - BLEND_TIME)
            {
                RunCommand(Command.CharaStand);
            }
        }
        else if (m_chara.animation.isPlaying == false)
        {
            RunCommand(Command.CharaStand);
        }
    }
    
    /// <summary>
    /// 注視点の更新
    /// </summary>
    private void UpdateLookAt()
    {
        //対象のモーションかどうか
        bool is_enable = false;
        // Look-at is allowed only while a listed motion is playing.
        foreach(string mot in ENABLE_LOOK_AT_MOT)
        {
            is_enable = m_chara.animation != null && m_chara.animation.IsPlaying(mot);
            if(is_enable == true)
            {
                break;
            }
        }

        if(ForceLookAtType != LookAt.None)
        {
            //メニューアニメ中に有効
            m_chara.LookAtEnable = (is_enable == true && (ForceLookAtType & LookAt.Neck) != 0);
            m_chara.SightEnable = ((ForceLookAtType & LookAt.Eye) != 0);
        }else if(EnableLookAt == true)
        {
            m_look_at_time -= Time.deltaTime;
            if (m_look_at_time <= 0.0f)
            {
                // Every 3 to 5 seconds a new roll decides, with about even odds, whether the
                // character looks at the camera until the next roll.
                m_look_at_time = UnityEngine.Random.Range(3.0f, 5.0f);
                m_is_look_at = (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f);
            }

            m_chara.LookAtEnable = (m_is_look_at == true && is_enable == true && (LookAtType & LookAt.Neck) != 0);
            m_chara.SightEnable = (m_is_look_at == true && (LookAtType & LookAt.Eye) != 0);
        }else{
            m_chara.LookAtEnable = false;
            m_chara.SightEnable = false;
        }
    }
    #endregion//COMMAND_PROC

    /// <summary>
	/// ボタンを押した時
	/// </summary>
	private void OnButtonPress(MenuCommonButton.PressInfo _press)
    {
        if (_press.m_is_pressed)
        {
            m_is_drag_first = true;
        }
        else
        {
            m_is_hovored = true;
        }
    }

	/// <summary>
	/// ボタンを押した時
	/// </summary>
	private void OnButtonClick(GameObject _obj)
    {
    }

    /// <summary>
    /// ドラッグしている時
    /// </summary>
    /// <param name="_drag"></param>
    private void OnButtonDrag(MenuCommonButton.DragInfo _drag)
    {
        // 一回分捨てる
        if (m_is_drag_first)
        {
            m_is_drag_first = false;
            return;
        }

        // UIスケールで回転量を割ってみる
        float trg = NGUIUtilPos.GetAdjustRation(m_ui_root) * (Mathf.Clamp(_drag.m_delta.x, -m_ui_max_delta, m_ui_max_delta) * m_ui_input_coef);

        // 二つの回転を乗算。今回の回転を反映
        m_chara_rot = Quaternion.AngleAxis(-trg, Vector3.up) * m_chara_rot;
    }
}
