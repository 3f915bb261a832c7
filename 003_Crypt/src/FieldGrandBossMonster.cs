/*
 * Displays a grand boss monster on the field. It attaches a supplied model, scales it to a common
 * height, enlarges the shadow and keeps an idle clip playing. MoveLeaveButton and MoveReturnButton
 * start a MovePoint coroutine. Update then eases the position toward the target each frame, while
 * a timer ends the move after MOVE_TIME. IsOnButton records which end the object is at, and
 * together with the moving flag it blocks overlapping moves.
 */
using UnityEngine; 
using System.Collections; 
using System.Collections.Generic; 

//============================================================
//  強敵モンスター表示管理
//============================================================
public class FieldGrandBossMonster : MonoBehaviour
{
	private const float MOVE_TIME = 0.5f;
    [SerializeField] private MenuCommonObject m_ShadowObject;
    [SerializeField] private MenuCommonObject m_ModelObject;
	private MenuCommonObject m_common_object;
	private GameObject m_model_obj;
   	private GameObject m_model_child_obj;
   	private bool m_is_loaded;
    private uint m_boss_cd;
    private uint m_monster_param_id;
    private int m_world_shuffle_obj_id;
    private ulong m_encount_id;
    private int m_monster_lv;
    /// <summary>
    /// Start and end of the current move. Update lerps between them by m_between_rate and leaves
    /// the position untouched while this is null.
    /// </summary>
    private Vector3[] m_walk_pos;
    private float m_walk_time;
    /// <summary>
    /// Eased progress from 0 to 1; MovePoint resets it and Update clamps it at 1.
    /// </summary>
    private float m_between_rate;
    private bool m_is_moving;
    private bool m_is_setup;
    /// <summary>
    /// Keeps repeated Setup calls from doubling the shadow more than once.
    /// </summary>
    private bool m_is_shadow_scaled;
    private Coroutiner m_coroutiner = new Coroutiner();

    private float RotationCenterTime = 1.0f;
    private float m_MoveRotationLerp = 0.2f;

    private string m_player_name = string.Empty;

    //上下に動かす用
    private Vector3 m_offset_pos = Vector3.zero;

    //上下どっちにあるか
    private bool m_is_on_button = true;

    private float m_chara_width = 1.0f;

    //============================================================
    //  getter / setter
    //============================================================
    public bool IsSetup { get{return(m_is_setup);} set{m_is_setup = value;} }

    public bool IsOnButton
    {
        get { return m_is_on_button; }
        set { m_is_on_button = value; }
    }

    public Vector3 OffsetPos
    {
        get { return m_offset_pos; }
        set { m_offset_pos = value; }
    }
    public float CharaWidth { get { return m_chara_width; } }

    //強敵用
    public uint BossCd
	{
		get{return(m_boss_cd);}
		set{m_boss_cd = value;}
	}
    //強敵用
    public uint MonsterParamId
    {
        get { return m_monster_param_id; }
    }


    //強敵用
    public int MonsterLv
    {
        get { return m_monster_lv; }
        set { m_monster_lv = value; }
    }

    public ulong EncountID
    {
        get { return m_encount_id; }
        set { m_encount_id = value; }
    }

    public int WorldShuffleObjID
    {
        get { return m_world_shuffle_obj_id; }
        set { m_world_shuffle_obj_id = value; }
    }

    public Vector3 Position
    {
        get { return m_common_object.Position; }
        set { m_common_object.Position = value; }
    }

    public Transform TransformGbl
    {
        get { return (m_model_obj != null) ? m_model_obj.transform.FindChild("c_gbl") : null; }
    }

    public Quaternion Rotation
    {
        get { return m_ModelObject.OffsetRotation; }
        set { m_ModelObject.OffsetRotation = value; }
    }

    public string PlayerName
    {
        get { return m_player_name; }
        set { m_player_name = value; }
    }

    //============================================================
    //  public functions
    //============================================================
    void Awake()
	{
		m_common_object = gameObject.GetComponent<MenuCommonObject>();
	}

    void Update()
    {
        m_coroutiner.MoveNext();
        if (m_is_moving)
        {
            float sec = Time.deltaTime;
            m_walk_time += sec;

            if (m_walk_time >= MOVE_TIME)
            {
                m_walk_time = MOVE_TIME;
                m_is_moving = false;
            }
        }


        // Normalises the frame time to 0.0333 s steps. At 30 fps deltaRate is about 1, so each
        // frame covers 20% of the remaining distance, reaching about 0.965 after 15 frames (1 -
        // 0.8^15). A frame longer than about 0.167 s overshoots, and the clamp catches it.
        float deltaRate = Time.deltaTime / 0.0333f;
        if (deltaRate > 0)
        {
            m_between_rate = m_between_rate + ((1.0f - m_between_rate) * (m_MoveRotationLerp * deltaRate));
            if (m_between_rate >= 1.0f) { m_between_rate = 1.0f; }
        }

        // The lerp keeps running after m_is_moving clears, so the object still eases toward the
        // target after MOVE_TIME.
        if (m_walk_pos != null)
        {

            Vector3 pos = Vector3.Lerp(m_walk_pos[0], m_walk_pos[1], m_between_rate);
            m_common_object.Position = pos;
        }

		UpdateAnimation();
    }

	//============================================================
	//	Setup
	//============================================================
	public void Setup(uint _mon_para_id, GameObject _obj)
	{
		// Any previous model is destroyed first, so a null _obj leaves no model attached and
		// leaves m_is_setup and the parameter ID unchanged.
		UnLoadModel();

		m_model_obj = _obj;
		if ( m_model_obj == null )
        {
			return;
        }
        m_monster_param_id = _mon_para_id;

		m_model_obj.transform.parent = m_ModelObject.gameObject.transform;
		m_model_obj.transform.localPosition = new Vector3();
		m_model_obj.transform.localRotation = new Quaternion();

		m_model_obj.AddComponent<CharaMotEvent>();
		m_model_obj.SetActive(true);

		// Every descendant is moved to this object's layer, whatever layer the model was created
		// with.
		Transform[] transform_list = m_model_obj.GetComponentsInChildren<Transform>();
		foreach ( Transform t in transform_list )
		{
			if ( t != null )
			{
				t.gameObject.layer = gameObject.layer;
			}
		}

		// GameCharaLogic supplies charaHeight and charaWidth for the scaling below, so it is added
		// when missing.
		GameCharaLogic chara_logic = m_model_obj.GetComponent<GameCharaLogic>();
		if ( chara_logic == null )
		{
			chara_logic = m_model_obj.AddComponent<GameCharaLogic>();
		}

        // The first child of m_ModelObject is hidden, and its local position and rotation are
        // copied onto the new model below.
        m_model_child_obj = m_ModelObject.transform.GetChild(0).gameObject;
        if (m_model_child_obj != null)
        {
            m_model_child_obj.SetActive(false);
        }

        //---------------------------------------------
        //影を大きくする
        if (!m_is_shadow_scaled)
        {
            m_ShadowObject.Scale *= 2.0f;
            m_is_shadow_scaled = true;
        }

        //----------------------------------------------
        //スケール０．２
    

        float scl = 0.2f * (5.5f / chara_logic.charaHeight);

        m_model_obj.transform.localPosition = m_model_child_obj.transform.localPosition;
        m_model_obj.transform.localRotation = m_model_child_obj.transform.localRotation;
        // scl = 0.2 * 5.5 / charaHeight. A model with charaHeight 5.5 gets 0.2 and one with height
        // 11 gets 0.1, so every model ends at the same displayed height.
        m_model_obj.transform.localScale = new Vector3(scl, scl, scl);
        
        // CharaWidth reports the width after scaling; for example, charaWidth 2 at scale 0.2 gives
        // 0.4.
        m_chara_width = chara_logic.charaWidth * scl;

        m_is_setup = true;
    }

	//============================================================
	//	UnLoadModel
	//============================================================
	public void UnLoadModel()
	{
		if ( m_model_obj != null )
		{
			GameObject.Destroy(m_model_obj);
			m_model_obj = null;
		}
	}

	//============================================================
	//	UpdateAnimation
	//============================================================
	private void UpdateAnimation()
	{
		if ( m_model_obj == null )
        {
			return;
        }

		// Cross-fades into the std100 clip over 0.2 s whenever it is not already playing, so the
		// model always returns to that clip.
		Animation anim = m_model_obj.animation;
		if ( anim != null && !anim.IsPlaying("std100"))
        {
			anim.CrossFade("std100", 0.2f);
        }
    }

    /// <summary>
    /// Ignored while a move is running or when the object has already left; otherwise it flips
    /// IsOnButton and moves from OffsetPos to _to.
    /// </summary>
    public void MoveLeaveButton(Vector3 _to)
    {
        if (!m_is_moving)
        {
            if (m_is_on_button)
            {
                m_is_on_button = false;
                StartCoroutine(MovePoint(OffsetPos, _to));
            }
        }
    }

    /// <summary>
    /// Counterpart of MoveLeaveButton: it moves from the current local position back to OffsetPos,
    /// only when not moving and IsOnButton is false.
    /// </summary>
    public void MoveReturnButton()
    {
        if (!m_is_moving)
        {
            if (!m_is_on_button)
            {
                m_is_on_button = true;
                StartCoroutine(MovePoint(gameObject.transform.localPosition, OffsetPos));
            }
        }
    }


    /// <summary>
    /// Resets the easing, then yields each frame until Update clears m_is_moving after MOVE_TIME.
    /// </summary>
    public IEnumerator MovePoint(Vector3 _from, Vector3 _to)
    {
        m_is_moving = true;
        m_between_rate = 0.0f;
        Move(new Vector3[2] { _from, _to });
        while (m_is_moving == true) { yield return null; }

        m_is_moving = false;
    }

    private void Move(Vector3[] _points)
    {
        // Input with fewer than two points is ignored, and the previous path is kept.
        if (_points == null || _points.Length < 2) { return; }

        m_walk_pos = _points;
        m_walk_time = 0.0f;
    }
}
