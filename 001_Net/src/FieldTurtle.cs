/*
 * Shows one turtle icon on the field map and moves it along an animation path. FieldTurtleProperty
 * holds the inspector references; on Awake it adds a FieldTurtle, hands itself over and disables
 * itself. Setup binds a "route" clip frozen at speed 0 and picks icons, and UpdateTurtle maps
 * AnimeRate to MoveRate through the race rate list. Update scrubs the clip to MoveRate, sets depth
 * and alpha, and fires an idle hop at random intervals, starting on the first frame. LateUpdate
 * copies the route node's position with x mirrored.
 */
using UnityEngine;

public class FieldTurtleProperty : MonoBehaviour
{
    [SerializeField]
    public UISprite SpriteTurtleIcon;
    [SerializeField]
    public UISprite SpriteNoIcon;
    [SerializeField]
    public Transform TransformBillboard;
    [SerializeField]
    public Transform TransformOffset;

    void Awake()
    {
        // AddComponent runs FieldTurtle's Awake before Property is set, so that Awake must not
        // touch main. Update relies on main being set.
        this.gameObject.AddComponent<FieldTurtle>().Property = this;
        this.enabled = false;
    }
}

public class FieldTurtle : MonoBehaviour
{
    private FieldTurtleProperty main;
    public FieldTurtleProperty Property { set { this.main = value; } }


    private int m_no;

    private float m_alpha = 1.0f;
    public float Alpha { get { return this.m_alpha; } set { this.m_alpha = value; } }


    private float m_anime_rate = 0.0f;
    public float AnimeRate { get { return this.m_anime_rate; } set { this.m_anime_rate = value; } }

    private float m_move_rate = 0.0f;
    public float MoveRate { get { return this.m_move_rate; } set { this.m_move_rate = value; } }


    private int m_ret_seq_no = -1;
    private int m_sel_seq_no = -1;
    public int NowSeqNo { get { return this.m_now_seq_no; } set { this.m_now_seq_no = value; } }
    private int m_now_seq_no = -1;


    private Animation m_anime;
    private Transform m_anime_null;
    private AnimationState m_anime_state;
    private GDSTurtleRace.Race m_race_data;
    private float[] m_rate_list = null;

    private float m_idle_wait = 0.0f;



    void Awake()
    {
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (this.m_anime_state != null)
        {
            this.m_anime_state.normalizedTime = this.m_move_rate;
        }

        // Later sequence numbers draw lower. Seq 0 gives depths 0 and 1, and seq 3 gives -6 and
        // -5, so each badge sits just above its own turtle.
        int base_depth = this.m_now_seq_no * -2;
        if (this.main.SpriteTurtleIcon.depth != base_depth)
        {
            this.main.SpriteTurtleIcon.depth = base_depth;
            this.main.SpriteNoIcon.depth = base_depth + 1;
        }

        if (this.main.SpriteTurtleIcon.alpha != this.m_alpha)
        {
            this.main.SpriteTurtleIcon.alpha = this.m_alpha;
        }




        if (this.m_idle_wait > 0.0f)
        {
            this.m_idle_wait = Mathf.Max(this.m_idle_wait - Time.deltaTime, 0.0f);
        }
        if (this.m_idle_wait <= 0.0f)
        {
            this.ResetIdleWait();
            this.RunIdle();
        }
    }

    void LateUpdate()
    {
        if (this.m_anime_null != null)
        {
            float localPositionX = this.m_anime_null.localPosition.x;
            float localPositionY = this.m_anime_null.localPosition.y;
            float localPositionZ = this.m_anime_null.localPosition.z;
            // The route node's local x is negated before being copied onto this object.
            Vector3 tortoiseLocalPosition = new Vector3(-localPositionX, localPositionY, localPositionZ);
            if (this.transform.localPosition != tortoiseLocalPosition)
            {
                this.transform.localPosition = tortoiseLocalPosition;
            }
        }
    }


    public void Setup(int _no, int _sel_seq_no, int _ret_seq_no, GDSTurtleRace.Race _race_data, GameObject _anime_obj)
    {
        // The object is named turtle00, turtle01 and so on, while the icon uses _no + 1, so turtle
        // 0 shows fld_turtle01.
        this.name = "turtle" + _no.ToString("d2");
        this.m_no = _no;
        this.m_sel_seq_no = _sel_seq_no;
        this.m_ret_seq_no = _ret_seq_no;
        this.m_now_seq_no = _no;
        this.m_anime_rate = 0.0f;
        this.m_move_rate = 0.0f;
        this.m_race_data = _race_data;


        this.m_anime = _anime_obj.animation;
        // Speed 0 keeps the clip from advancing on its own, and Update positions it through
        // normalizedTime instead.
        this.m_anime_state = this.m_anime["route"];
        if (this.m_anime_state != null)
        {
            this.m_anime_state.speed = 0.0f;
        }

        Common.Utility.ResetTransform(_anime_obj.transform, this.transform);
        this.m_anime_null = _anime_obj.transform.FindChild("route");


        this.main.SpriteTurtleIcon.spriteName = "fld_turtle" + (_no + 1).ToString("d2");


        // Only values 0 and 1 show a badge. Any other value, including -1, hides it.
        if (_sel_seq_no == 0)
        {
            Common.Utility.SetActive(this.main.SpriteNoIcon, true);
            this.main.SpriteNoIcon.spriteName = "ico_1st";
        }
        else if (_sel_seq_no == 1)
        {
            Common.Utility.SetActive(this.main.SpriteNoIcon, true);
            this.main.SpriteNoIcon.spriteName = "ico_2nd";
        }
        else
        {
            Common.Utility.SetActive(this.main.SpriteNoIcon, false);
        }
    }


    public void UpdateTurtle(Quaternion _rot_quat)
    {
        // With a negative result index nothing is looked up, and MoveRate and the billboard
        // rotation stay unchanged.
        if (this.m_ret_seq_no < 0)
        {
            return;
        }

        // Copied once on the first call and then kept. Setup does not clear it.
        if (this.m_rate_list == null)
        {
            Crypt.cArray<Crypt.cfloat, float> cryptrates = this.m_race_data.data_list[this.m_ret_seq_no].rates;
            this.m_rate_list = new float[cryptrates.Length];
            cryptrates.CopyTo(this.m_rate_list, Crypt.CArrayCopyMode.CheckSize);
        }


        this.m_move_rate = Common.Math.LerpArray(this.m_rate_list, (a, b) => Mathf.Abs(b - a), Mathf.Lerp, this.m_anime_rate);


        this.main.TransformBillboard.rotation = _rot_quat;
    }

    private void ResetIdleWait()
    {
        // The outside params are divided by 100, so 50 and 150 give a wait of 0.5 to 1.5 seconds.
        float seconds_min = GameDataCommon.OutSideParam.fld_turtle_race_jump_min / 100.0f;
        float seconds_max = GameDataCommon.OutSideParam.fld_turtle_race_jump_max / 100.0f;

        this.m_idle_wait = Random.Range(seconds_min, seconds_max);
    }


    private void RunIdle()
    {
        // Once AnimeRate reaches 1 the hop is skipped, though the wait keeps cycling in Update.
        if (this.AnimeRate >= 1.0f)
        {
            return;
        }

        TweenPosition tween = this.main.TransformOffset.GetComponent<TweenPosition>();
        tween.Reset();
        tween.Play(true);
    }







}
