/*
 * A die that either rolls under Unity physics (ThrowOnFree) or replays a recorded motion through
 * PostureCapture (ThrowOnSimulation), and reads its result from which local axis points up. Awake
 * records the starting pose, builds the face meshes and fills m_spotArray, which maps each face
 * slot to the number it shows. __CalculateSpot turns the upward axis into a slot, then reads that
 * slot's number from m_spotArray unless the original numbering is asked for. Update caps speed,
 * times how long the die has stayed still, nudges a die stuck on an edge and may slow time. IsStop
 * reads that timer or the playback state, and Reset restores pose, constraints and gravity.
 */
using UnityEngine;

using System.Collections;


public class RollOfDice : MonoBehaviour
{
    /// <summary>
    /// Face numbers run from 1 to 6, so zero is the no-face value, the same value DeleteMesh writes
    /// and Update tests on m_now_spot.
    /// </summary>
    public const uint INVALID_SPOT = 0;

    [SerializeField]
    protected DiceType m_type;

    [SerializeField]
    protected GameObject m_mesh;

    /// <summary>
    /// Format pattern filled by string.Format with a mesh index to find a child of m_mesh by name,
    /// in CreateMesh(uint).
    /// </summary>
    [SerializeField]
    protected string m_spotMeshName;

    [SerializeField]
    protected MeshCollider m_meshCollider;

    [SerializeField]
    protected UISprite m_diceSprite;
    /// <summary>
    /// Prefix only; Reset appends a fixed suffix to pick the sprite shown.
    /// </summary>
    [SerializeField]
    protected string m_spriteName = "dice_";

    [SerializeField]
    public PostureCapture m_posture_capture;

    [SerializeField]
    protected Camera m_effDiceCamera;

    /// <summary>
    /// One entry per face slot: the number shown in that slot and the name of the mesh child
    /// carrying it, which DeleteMesh uses to find and destroy it.
    /// </summary>
    protected struct SpotInfo {
        public uint    m_spot;
        public string  m_mesh_name;
    };

    protected uint m_spot;
    protected bool m_is_threw;
    protected bool m_is_start_col_intp;
    protected bool m_is_useSlow;

    /// <summary>
    /// Indexed by the slot __CalculateSpot yields: 0 local up, 1 local forward, 2 local right, 3
    /// local left, 4 local back, 5 local down, each meaning the axis that points to world up.
    /// </summary>
    protected SpotInfo[] m_spotArray = new SpotInfo[DiceSpotsNum];

    /// <summary>
    /// An axis counts as vertical when its dot product with world up is at least 0.8 in size, that
    /// is within about 37 degrees; between the limits no face is decided.
    /// </summary>
    protected float m_judgeLimit = 0.8f;
    /// <summary>
    /// Time the die must stay still with a decided face before IsStop reports stopped, a little
    /// longer than DropDiceCollider.StayCollisionLimit.
    /// </summary>
    protected readonly float StopSec = DropDiceCollider.StayCollisionLimit + 0.05f;
    /// <summary>
    /// Time a tilted, motionless die may rest before ApplyForceRandom starts pushing it: one and a
    /// half times StopSec.
    /// </summary>
    protected readonly float StopSecUnfix = (DropDiceCollider.StayCollisionLimit + 0.05f) * 1.5f;
    /// <summary>
    /// Squared-speed threshold: 0.01² × 3 = 0.0003, so linear and angular speeds under about 0.0173
    /// count as still.
    /// </summary>
    protected readonly float LookOnFixVelocity = new Vector3(0.01f,0.01f, 0.01f).sqrMagnitude;    
    /// <summary>
    /// Update scales the velocity down to this magnitude whenever it reaches it.
    /// </summary>
    protected readonly float MaxSpeed = 15.0f;
    /// <summary>
    /// Seconds UpdateCollider takes to slide the mesh collider back to its local origin after a
    /// throw.
    /// </summary>
    protected readonly float ColliderInterpolateTime = 0.3f;

    /// <summary>衝突時に表示するエフェクト名</summary>
    protected readonly string EffDiceCollideName = "eo000900";

    /// <summary>
    /// Seconds spent still with a decided face; compared with StopSec.
    /// </summary>
    protected float m_sec_stop;
    /// <summary>
    /// Seconds spent still with no face decided; compared with StopSecUnfix.
    /// </summary>
    protected float m_sec_unfix_stop;

    private float m_col_intp_time;

    [SerializeField]
    protected float m_sphereColEnableSec = 3f;
    [SerializeField]
    protected float m_timeScaleSlow = 0.5f;

    /// <summary>
    /// Static and sized into m_spotArray when each instance is constructed, so it must be 6 to
    /// match SpotRotation and ChangeSpotQuat.
    /// </summary>
    public static uint DiceSpotsNum = 6;

    /// <summary>
    /// Face read each frame while moving with CalculateSpot(true); 0 when no axis is near vertical.
    /// </summary>
    protected uint m_now_spot;

    protected Vector3 m_init_position = Vector3.zero;
    protected Quaternion m_init_rotation = Quaternion.identity;
    protected Vector3 m_throw_direction = Vector3.forward;
    /// <summary>
    /// Counter appended to each face mesh name so every created mesh has a distinct name for the
    /// FindChild lookup in DeleteMesh.
    /// </summary>
    protected int mesh_count = 0;
    /// <summary>
    /// Euler angles per face slot; CreateSpotMesh applies the negated angle as the mesh's local
    /// rotation to seat a face in that slot.
    /// </summary>
    public static Vector3[] SpotRotation = new Vector3[]
    {
        new Vector3(         0f,          0f,           0f),
        new Vector3(       -90f,          0f,           0f),
        new Vector3(         0f,          0f,          90f),
        new Vector3(         0f,          0f,         -90f),
        new Vector3(        90f,          0f,           0f),
        new Vector3(       180f,          0f,           0f),
    };
    /// <summary>
    /// ThrowOnSimulation reads row (old face − 1), column (wanted face − 1) and multiplies it onto
    /// the playback start rotation. The diagonal is identity, so wanting the face already found
    /// leaves it unchanged; [0,5] is a 180° turn about x, swapping top and bottom.
    /// </summary>
    public static Quaternion[,] ChangeSpotQuat = new Quaternion[,]{
        {
            Quaternion.identity,            Quaternion.AngleAxis(-90, Vector3.right), Quaternion.AngleAxis(90, Vector3.forward), Quaternion.AngleAxis(-90, Vector3.forward), Quaternion.AngleAxis(90, Vector3.right), Quaternion.AngleAxis(180, Vector3.right)
        },
        {
            Quaternion.AngleAxis(90, Vector3.right), Quaternion.identity,            Quaternion.AngleAxis(-90, Vector3.up),      Quaternion.AngleAxis(90, Vector3.up),         Quaternion.AngleAxis(180, Vector3.right), Quaternion.AngleAxis(-90, Vector3.right) 
        },
        {
            Quaternion.AngleAxis(-90, Vector3.forward), Quaternion.AngleAxis(90, Vector3.up),      Quaternion.identity,             Quaternion.AngleAxis(180, Vector3.forward), Quaternion.AngleAxis(-90, Vector3.up),     Quaternion.AngleAxis(90, Vector3.forward)
        },
        {
            Quaternion.AngleAxis(90, Vector3.forward),  Quaternion.AngleAxis(-90, Vector3.up),     Quaternion.AngleAxis(180, Vector3.forward), Quaternion.identity,              Quaternion.AngleAxis(90, Vector3.up),     Quaternion.AngleAxis(-90, Vector3.forward)
        },
        {
            Quaternion.AngleAxis(-90, Vector3.right),   Quaternion.AngleAxis(180, Vector3.right), Quaternion.AngleAxis(90, Vector3.up),      Quaternion.AngleAxis(-90, Vector3.up),        Quaternion.identity,              Quaternion.AngleAxis(90, Vector3.right)
        },
        {
            Quaternion.AngleAxis(180, Vector3.right),   Quaternion.AngleAxis(90, Vector3.right), Quaternion.AngleAxis(-90, Vector3.forward), Quaternion.AngleAxis(90, Vector3.forward),  Quaternion.AngleAxis(-90, Vector3.right), Quaternion.identity      
        },
    };

    /// <summary>
    /// Parent of the face meshes: the first child at Awake, or the replacement object built there
    /// for UnfixSpot.
    /// </summary>
    protected Transform m_model_parent;

    /// <summary>
    /// Set by ThrowOnSimulation and cleared by ThrowOnFree; IsStop and UpdateCollider use it to
    /// choose between playback state and physics.
    /// </summary>
    protected bool m_is_on_simulation = false;

    public DiceType Type { set { m_type = value; } }

    public Vector3 InitPosition { get { return m_init_position; } }

    /// <summary>
    /// FixSpot clones the whole m_mesh once and keeps the numbers 1–6 in slot order; UnfixSpot
    /// builds one mesh per slot so ChangeSpot can renumber faces.
    /// </summary>
    public enum DiceType
    {
        FixSpot,
        UnfixSpot,
    }

    /// <summary>
    /// Passed as an int slot index to PostureCapture for both recording and playback.
    /// </summary>
    public enum SimulationIdx
    {
        First,
        Second,
    }

    public uint Spot { get { return m_spot; } }

    public bool UseSlow { set { m_is_useSlow = value; } }


    /// <summary>
    /// m_model_parent must be set before any CreateMesh call, because the clones are parented to
    /// it.
    /// </summary>
    protected void Awake()
    {
        m_init_position = transform.position;
        m_init_rotation = transform.rotation;
        m_throw_direction = transform.forward;
        m_model_parent = transform.GetChild(0);

        if (m_type == DiceType.FixSpot) {
            CreateMesh(m_mesh);
        }
        else if (m_type == DiceType.UnfixSpot) {
            if (m_model_parent && m_model_parent.childCount > 0) {
                // Any existing children are discarded by destroying the whole first child and
                // putting in a fresh empty object aligned by Common.Utility.ResetTransform.
                Destroy(m_model_parent.gameObject);
                var dn = new GameObject("DiceNull02");
                Common.Utility.ResetTransform(dn.transform, transform);
                m_model_parent = dn.transform;
            }
            // Formats m_spotMeshName with index 0; a null result is ignored.
            CreateMesh(0);
        }

        // Slot i gets face i+1, so at first GetSpot(i) is i+1 and CalculateSpot matches
        // CalculateSpotOriginal. For FixSpot the slots keep a null mesh name.
        for (uint i = 0; i < DiceSpotsNum; i++) {
            uint spot_num = i + 1;
            string name = null;
            if (m_type == DiceType.UnfixSpot) {
                GameObject dice_mesh = CreateSpotMesh(i, spot_num);
                if (dice_mesh != null) {
                    name = dice_mesh.name;
                }
            }
            SetSpot(name, spot_num, i);
        }

    }

    /// <summary>
    /// Clears the rotation freeze set by FixDice and turns gravity off until one of the Throw
    /// methods turns it back on.
    /// </summary>
    public void Reset()
    {
        transform.position = m_init_position;
        transform.rotation = m_init_rotation;

        rigidbody.constraints = RigidbodyConstraints.None;

        m_is_threw = false;

        // When there is no TweenScale, only the tween reset is skipped; gravity and the sprite
        // are still reset.
        if (m_model_parent) {
            // With no TweenScale present, only the tween reset is skipped.
            var ts = m_model_parent.GetComponent<TweenScale>();
            if (ts != null) {
                ts.enabled = true;
                ts.Reset();
            }
        }

        rigidbody.useGravity = false;
        if (m_diceSprite != null) {
            m_diceSprite.spriteName = m_spriteName + "qe";
        }
    }

    /// <summary>
    /// 演出再生によるサイコロ振り
    /// </summary>
    /// <param name="_spot">目を指定することが出来ます。指定しない場合は-1</param>
    /// <param name="_old_spot">回転前の目。指定しない場合は-1、モデル位置から現在の面を判断する</param>
    /// <param name="_first_interpolate">初回時のみ0.25秒後に振り始めるように調整</param>
    public void ThrowOnSimulation(SimulationIdx _idx, int _spot, int _old_spot, bool _first_interpolate)
    {
        // From here IsStop asks the playback, not the stop timer.
        m_is_on_simulation = true;

        if (m_meshCollider != null) {
            // Snapped to the origin at once here; after ThrowOnFree, UpdateCollider eases it there
            // over 0.3 s instead.
            m_meshCollider.transform.localPosition = Vector3.zero;
        }

        rigidbody.useGravity = true;

        float interpolate = 0.0f;
        float delay = 0.0f;
        // On the first throw Play gets an interpolation of 0.3 and a delay of 0.25; later throws
        // start with both at zero.
        if (_first_interpolate) {
            interpolate = 0.3f;
            delay = 0.25f;
        }

        if (m_posture_capture != null) {
            // Hands EventOnCollisionEnter to the capture component as its collision callback, so
            // the hit effect can appear during playback.
            m_posture_capture.SetupOnCollisionEnterDelegate(EventOnCollisionEnter);

            // A requested face needs the current face: _old_spot when it is 1–6, otherwise one
            // computed from the last recorded posture using the original numbering, which also
            // overwrites m_spot.
            if ((1 <= _spot) && (_spot <= 6)) {
                int old_spot = 0;
                if ((1 <= _old_spot) && (_old_spot <= 6)) {
                    old_spot = _old_spot;
                }
                else {
                    PostureCapture.PostureData data = m_posture_capture.GetLastPosture(1, m_posture_capture.gameObject);
                    if (data != null) {
                        Vector3 up = (data.m_local_rot * new Vector3(0, 1, 0));
                        Vector3 right = (data.m_local_rot * new Vector3(1, 0, 0));
                        Vector3 forward = (data.m_local_rot * new Vector3(0, 0, 1));
                        old_spot = (int)CalculateSpotOriginal(up, right, forward);
                    }
                }
                // If no starting face could be found (no posture data or a tilted one), nothing is
                // played. Example: old 1, wanted 6 uses ChangeSpotQuat[0,5], a 180° turn about x.
                if ((1 <= old_spot) && (old_spot <= 6)) {
                    m_posture_capture.Play((int)_idx, m_posture_capture.GetPlayInitRot() * RollOfDice.ChangeSpotQuat[old_spot - 1, _spot - 1], interpolate, delay);
                }
            }
            else {
                // A face outside 1–6, such as −1, replays the recording unchanged.
                m_posture_capture.Play((int)_idx, Quaternion.identity, interpolate, delay);
            }
        }
    }

    public void SetPlaySpeedOnSimulation(float _speed)
    {
        if (m_posture_capture != null) {
            m_posture_capture.PlaySpeed = _speed;
        }
    }

    public float GetPlaySpeedOnSimulation()
    {
        if (m_posture_capture != null) {
            return m_posture_capture.PlaySpeed;
        }
        // −1 marks a missing capture component, since a real speed or time is not negative.
        return -1.0f;
    }

    public float GetPlayTime()
    {
        if (m_posture_capture != null) {
            return m_posture_capture.PlayNowTime;
        }
        return -1.0f;
    }

    /// <summary>
    /// Launches along the forward direction stored in Awake; m_is_threw enables the stop timer,
    /// collider easing and slow motion.
    /// </summary>
    public void ThrowOnFree(float _throw_speed)
    {
        m_is_on_simulation = false;

        rigidbody.useGravity = true;
        rigidbody.velocity = _throw_speed * m_throw_direction;
        m_is_threw = true;
    }

    /// <summary>
    /// Sets a random start pose from six random bits. Bits 3–5 give each axis ±45°, and bits 0–2
    /// add 180°. Example: rand 9 (bits 0 and 3) gives x 45+180=225, y −45, z −45.
    /// </summary>
    public void Rotate(float _angular_velocity)
    {
        Vector3 angle = new Vector3(45f, 45f, 45f);
        int rand = Random.Range(0, 64);
        angle.x *= 2.0f * (((rand & (1 << 3)) >> 3) - 0.5f);
        angle.y *= 2.0f * (((rand & (1 << 4)) >> 4) - 0.5f);
        angle.z *= 2.0f * (((rand & (1 << 5)) >> 5) - 0.5f);
        angle.x += 180.0f * ((rand & (1 << 0)) >> 0);
        angle.y += 180.0f * ((rand & (1 << 1)) >> 1);
        angle.z += 180.0f * ((rand & (1 << 2)) >> 2);

        transform.rotation = Quaternion.Euler(angle);

        // maxAngularVelocity is raised first because Unity clamps angular velocity to it; the spin
        // is about world up.
        rigidbody.maxAngularVelocity = _angular_velocity;
        rigidbody.angularVelocity    = _angular_velocity * Vector3.up;
    }


    public void PostureCaptureStart(SimulationIdx _idx)
    {
        if (m_posture_capture != null) {
            m_posture_capture.CaptureStart((int)_idx, PostureCapture.CapEndType.None, 0.033f, 0);
        }
    }

    public void PostureCaptureEnd()
    {
        if (m_posture_capture != null) {
            m_posture_capture.CaptureEnd();
        }
    }

    public PostureCapture.CaptureDataCtx GetCaptureDataCtx()
    {
        if (m_posture_capture != null) {
            return m_posture_capture.GetCaptureDataCtx();
        }
        // Null when there is no capture component.
        return null;
    }

    public void RewriteCaptureData(PostureCapture.CaptureDataCtx _ctx)
    {
        if (m_posture_capture != null) {
            m_posture_capture.RewriteCaptureData(_ctx);
        }
    }


    /// <summary>
    /// サイコロを固定します
    /// </summary>
    public void FixDice()
    {
        // Only rotation is frozen, so position can still change; time scale returns to normal
        // after any slow motion set in Update.
        rigidbody.constraints = (RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ);
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// 止まっているか判断(一定時間以上止まっていたら止まっているとみなす)
    /// </summary>
    /// <returns>止まっていたらtrue</returns>
    public bool IsStop()
    {
        // In playback mode stopped means the playback has ended; in physics mode the die must have
        // been thrown and held still for StopSec.
        if (m_is_on_simulation) {
            return (!m_posture_capture.IsPlaying());
        }
        return (m_is_threw && (m_sec_stop >= StopSec));
    }

    /// <summary>
    /// サイコロが出た目を調べる
    /// </summary>
    /// <returns>どの面が上を向いていたか(1-6で返ってくる)</returns>
    public uint CalculateSpot(bool _now_spot_only = false)
    {
        // Reads the die's current axes.
        return CalculateSpot(transform.up, transform.right, transform.forward, _now_spot_only);
    }

    public uint CalculateSpot(Vector3 _up, Vector3 _right, Vector3 _forward, bool _now_spot_only = false)
    {
        return __CalculateSpot(_up, _right, _forward, false, _now_spot_only);
    }

    /// <summary>
    /// サイコロが出た目を調べる(オリジナルのメッシュを利用しない)
    /// </summary>
    /// <returns>どの面が上を向いていたか(1-6で返ってくる)</returns>
    public uint CalculateSpotOriginal()
    {
        return CalculateSpotOriginal(transform.up, transform.right, transform.forward);
    }

    public uint CalculateSpotOriginal(Vector3 _up, Vector3 _right, Vector3 _forward)
    {
        return __CalculateSpot(_up, _right, _forward, true, false);
    }

    /// <summary>
    /// Tests up, then right, then forward; the first axis within m_judgeLimit of vertical picks the
    /// slot. If none qualifies, spot stays −1 and m_spot keeps its last value. Example: forward
    /// pointing up gives slot 1, so m_spotArray[1].m_spot, which is 2 at first.
    /// </summary>
    protected uint __CalculateSpot(Vector3 _up, Vector3 _right, Vector3 _forward, bool _orig, bool _now_spot_only)
    {
        int spot = -1;
        float d = Vector3.Dot(_up, Vector3.up);
        if (d >= m_judgeLimit) {
            spot = 0;
        }
        else if (d <= -m_judgeLimit) {
            spot = 5;
        }
        else {
            d = Vector3.Dot(_right, Vector3.up);
            if (d >= m_judgeLimit) {
                spot = 2;
            }
            else if (d <= -m_judgeLimit) {
                spot = 3;
            }
            else {
                d = Vector3.Dot(_forward, Vector3.up);
                if (d >= m_judgeLimit) {
                    spot = 1;
                }
                else if (d < -m_judgeLimit) {
                    spot = 4;
                }
            }
        }
        if (spot >= 0) {
            if (_orig) {
                // Original numbering is simply slot + 1, ignoring any renumbering made by
                // ChangeSpot.
                m_spot = (uint)(spot + 1);
            }
            else {
                m_spot = m_spotArray[spot].m_spot;
            }
        }

        // _now_spot_only returns this frame's slot + 1, or 0 when undecided, rather than the
        // stored m_spot.
        return _now_spot_only ? (uint)(spot + 1) : m_spot;
    }

    /// <summary>
    /// Shrinks the radius quadratically: after a fraction t of m_sphereColEnableSec it is r(1 −
    /// t²). With the default 3 s it is 75% of r after 1.5 s, and the loop ends once it reaches zero
    /// or below.
    /// </summary>
    protected IEnumerator ScaleDownShpereCollider()
    {
        SphereCollider sphere_col = GetComponent<SphereCollider>();
        while (sphere_col == null) yield break;

        float radius = sphere_col.radius;
        float time = 0f;

        while (sphere_col.radius > 0f) {
            time += Time.deltaTime / m_sphereColEnableSec;
            sphere_col.radius = radius - radius * time * time;
            yield return null;
        }
    }

    /// <summary>
    /// Renumbers slot _idx (0–5) to show face _spot (1–6): destroys the old mesh, builds one for
    /// the new face rotated into the slot and records it. Out-of-range arguments do nothing.
    /// </summary>
    public void ChangeSpot(uint _idx, uint _spot)
    {
        if (_idx >= DiceSpotsNum) {
            return;
        }

        if (_spot < 1 || _spot > DiceSpotsNum) {
            return;
        }

        DeleteMesh(_idx);
        GameObject new_dice =  CreateSpotMesh(_idx, _spot);
        SetSpot(new_dice.name, _spot, _idx);
    }


    /// <summary>
    /// Accepts 0 through 6, because Awake uses 0 and the faces use 1–6. Example with an
    /// illustrative pattern "spot{0}" and index 3: looks for child "spot3".
    /// </summary>
    protected GameObject CreateMesh(uint _mesh_idx)
    {
        if (m_mesh == null) {
            return null;
        }

        if (_mesh_idx > DiceSpotsNum) {
            return null;
        }

        var t = m_mesh.transform.FindChild(string.Format(m_spotMeshName, _mesh_idx));
        if (t == null) {
            return null;
        }

        return CreateMesh(t.gameObject);
    }

    protected GameObject CreateMesh(GameObject _obj_mesh)
    {
        if (!_obj_mesh) {
            return null;
        }

        // The clone keeps the source name instead of Unity's "(Clone)" suffix. It is then reset
        // under m_model_parent and put on this object's layer.
        GameObject obj = GameObject.Instantiate(_obj_mesh) as GameObject;
        obj.name                  = _obj_mesh.name;
        obj.transform.parent      = m_model_parent;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;
        obj.transform.localScale    = Vector3.one;
        obj.layer                   = gameObject.layer;

        return obj;
    }

    /// <summary>
    /// Seats the mesh for face _mesh_num into slot _idx by negating SpotRotation[_idx], and
    /// suffixes the name with the counter; the second mesh created gets "_1".
    /// </summary>
    protected GameObject CreateSpotMesh(uint _idx, uint _mesh_num)
    {
        if (m_mesh == null) {
            return null;
        }

        if ((_idx >= DiceSpotsNum) || (_mesh_num <= 0) || (_mesh_num > DiceSpotsNum)) {
            return null;
        }

        GameObject obj = CreateMesh(_mesh_num);
        obj.transform.localRotation = Quaternion.Euler(-SpotRotation[_idx]);
        obj.name += ("_" + mesh_count);
        obj.layer = gameObject.layer;

        mesh_count++;
        return obj;
    }

    /// <summary>
    /// _idx must be 0–5. The slot is cleared to 0 and null only when a child with the stored name
    /// was found.
    /// </summary>
    public void DeleteMesh(uint _idx)
    {
        if (!m_model_parent) {
            return;
        }

        var trans = m_model_parent.FindChild(m_spotArray[_idx].m_mesh_name);
        if (trans == null) {
            return;
        }
        Destroy(trans.gameObject);
        m_spotArray[_idx].m_spot      = 0;
        m_spotArray[_idx].m_mesh_name = null;
    }

    protected void SetSpot(string _mesh_name, uint _spot, uint _idx)
    {
        m_spotArray[_idx].m_spot      = _spot;
        m_spotArray[_idx].m_mesh_name = _mesh_name;
    }

    /// <summary>
    /// Number shown in slot _idx, 0 after DeleteMesh.
    /// </summary>
    public uint GetSpot(uint _idx)
    {
        return m_spotArray[_idx].m_spot;
    }

    protected void OnScaled() {
    }


    /// <summary>
    /// The sound plays only while the first MeshRenderer in the children is enabled. The capture is
    /// then told to record, and Reflect adds the push-back.
    /// </summary>
    protected virtual void OnCollisionEnter(Collision _collision) {

        MeshRenderer mr = gameObject.GetComponentInChildren<MeshRenderer>();
        if (mr != null && mr.enabled) {
            SoundManager.Play(SND_TYP.SE, 30146, 1f, 0f, 0f);
        }

        if (m_posture_capture != null) {
            m_posture_capture.CaptureForce();
        }
        Reflect(_collision);
    }

    /// <summary>
    /// Runs every physics step while touching, so the push-back accumulates for as long as the
    /// contact lasts.
    /// </summary>
    protected void OnCollisionStay(Collision _collision)
    {
        Reflect(_collision);
    }

    /// <summary>
    /// Acts only against colliders that have a rigidbody. Each call adds a unit vector pointing
    /// away from the other body's position, that is 1 unit/s of velocity.
    /// </summary>
    protected void Reflect(Collision _collision)
    {
        if (_collision.rigidbody == null) {
            return;
        }

        Vector3 direction = transform.position - _collision.transform.position;
        rigidbody.velocity += direction.normalized;
    }


    /// <summary>
    /// Spawns the hit effect only once its resource is loaded and parents it to the struck object.
    /// It turns it about Y toward m_effDiceCamera when that is set and places it half a unit from
    /// the die against the struck object's up. AutoDelete is sent without requiring a receiver.
    /// </summary>
    protected virtual void EventOnCollisionEnter(GameObject _game_obj)
    {
        if (EffectManager.IsLoadedResource(EffDiceCollideName)) {
            GameObject eff = EffectManager.CreateGameObject(EffDiceCollideName, Vector3.zero, default(Quaternion), Vector3.zero);
            if (eff == null) {
                return;
            }
            eff.transform.parent = _game_obj.transform;
            eff.AddComponent<Billboard>();
            var bill = eff.GetComponent<Billboard>();
            if (bill != null && m_effDiceCamera != null) {
                bill.m_Transform = m_effDiceCamera.transform;
                bill.m_Type      = Billboard.BillboardType.Y;
            }
            eff.transform.position = transform.position - 0.5f * _game_obj.transform.up;

            eff.SetActive(true);
            eff.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Order: ease the collider, cap speed, then update timers. Example: speed 20 is scaled by
    /// 15/20 to 15. m_now_spot stops updating once IsStop is true.
    /// </summary>
    protected void Update()
    {
        if (!rigidbody) {
            return;
        }

        UpdateCollider();

        var magnitude = rigidbody.velocity.magnitude;
        if (magnitude >= MaxSpeed) {
            rigidbody.velocity = rigidbody.velocity * (MaxSpeed / magnitude);
        }

        if (!IsStop()) {
            m_now_spot = CalculateSpot(true);
        }

        // Still with a decided face adds to the stop timer. Almost fully still with no face, as
        // when resting on an edge, adds to the unfix timer. Anything else resets both.
        if ((rigidbody.velocity.sqrMagnitude < LookOnFixVelocity) && (rigidbody.angularVelocity.sqrMagnitude < LookOnFixVelocity) && (m_now_spot != 0)) {
            m_sec_stop += Time.deltaTime;
            m_sec_unfix_stop = 0f;
        }
        else if ((rigidbody.velocity.sqrMagnitude < 0.0001f) && (rigidbody.angularVelocity.sqrMagnitude < (1e-05f)) && (m_now_spot == 0)) {
            m_sec_unfix_stop += Time.deltaTime;
            m_sec_stop = 0f;
        }
        else {
            m_sec_stop = 0f;
            m_sec_unfix_stop = 0f;
        }

        // Runs every frame while the tilted rest exceeds StopSecUnfix; the movement it causes
        // resets the timer on a later frame.
        if (m_sec_unfix_stop > StopSecUnfix) {
            ApplyForceRandom();
        }

        // Slow motion starts once a thrown, still-moving die drops below speed 0.6; FixDice
        // restores the time scale.
        if (m_is_useSlow && m_is_threw && (!IsStop() && magnitude < 0.6f)) {
            Time.timeScale = m_timeScaleSlow;
        }
    }

    /// <summary>
    /// Acts only after a throw or during playback. Each frame it lerps from the current position by
    /// elapsed/0.3, so it lands on zero when 0.3 s have passed, then stops.
    /// </summary>
    private void UpdateCollider()
    {
        if (((m_is_threw == false) && (m_is_on_simulation == false)) || m_meshCollider == null) {
            return;
        }

        if (m_col_intp_time < ColliderInterpolateTime) {
            m_col_intp_time = Mathf.Min(m_col_intp_time + Time.deltaTime, ColliderInterpolateTime);
            float  intp = m_col_intp_time / ColliderInterpolateTime;
            Vector3 from = m_meshCollider.transform.localPosition;
            Vector3 to = Vector3.zero;
            m_meshCollider.transform.localPosition = Vector3.Lerp(from, to, intp);
        }
    }
    /// <summary>
    /// An impulse of 0.1 × mass gives a velocity change of 0.1 units/s in a random horizontal
    /// direction, whatever the mass.
    /// </summary>
    private void ApplyForceRandom()
    {
        Rigidbody rigid = rigidbody;
        if (rigid == null) {
            return;
        }

        // ランダムに力を加えてサイコロを止まらないようにする
        Vector3 rand = Random.onUnitSphere;
        // y成分には動かなくなる材質の影響が出るので0に
        rand.y = 0;
        rand.Normalize();

        float force_offset = 0.1f * rigid.mass;
        rigid.AddForce(rand * force_offset, ForceMode.Impulse);
    }

}
