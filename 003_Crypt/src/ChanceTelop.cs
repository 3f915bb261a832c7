/*
 * Shows a chance banner. An optional junction label slides across the screen, then a chance label
 * pops in over a stretching underline, with two dice spot sprites for the four rare types.
 * PlayAnim checks the input and sets up the spot sprites. __PlayAnim then chains the junction and
 * chance parts through tween finish callbacks, and each chance type picks its own fade-out ending.
 * m_state moves through Playing, Idle, Hiding and Hide and backs IsPlaying. LoadResource requests
 * the two effects that the chance part fetches, and OnDestroy releases them.
 */
using UnityEngine;

public class ChanceTelop : MonoBehaviour
{
    /// <summary>
    /// Hide is the zero value, so a fresh instance counts as hidden and Hide() returns at once
    /// until something plays.
    /// </summary>
    private enum State
    {
        Hide,           // 非表示
        Playing,        // 演出再生中
        Idle,           // 再生中
        Hiding,         // 非表示演出再生中
    }

    /// <summary>
    /// Values double as indexes into m_LabelTelopArray, and Num sizes that array; SRare through
    /// GoldChance also index SPR_SPOT_BG_NAMES by their own value.
    /// </summary>
    public enum TelopType
    {
        None = -1,
        SRare,
        Rare,
        Normal,
        GoldChance,
        SixUp,
        FiveUnder,
        GoldRoute,
        SuperGet,
        Num
    }

    /// <summary>
    /// One dice spot: a foreground and a background sprite moved via TransSpot, which starts from
    /// TransSpotUnder and is tweened up to TransSpotUp on fade-out.
    /// </summary>
    [System.Serializable]
    public class SpotObj
    {
        public Transform TransSpotUnder;
        public Transform TransSpotUp;
        public Transform TransSpot;
        public UISprite SprSpotBG;
        public UISprite SprSpot;

        public void SetSpriteName(string _name_spot, string _name_bg)
        {
            SprSpot.spriteName = _name_spot;
            SprSpotBG.spriteName = _name_bg;
        }

        /// <summary>
        /// Changes only alpha and leaves the objects active; SetActive below toggles the
        /// GameObjects instead.
        /// </summary>
        public void SetVisible(bool _visible)
        {
            float alpha = _visible ? 1f : 0f;
            SprSpot.alpha = alpha;
            SprSpotBG.alpha = alpha;
        }

        public void SetActive(bool _visible)
        {
            SprSpot.gameObject.SetActive(_visible);
            SprSpotBG.gameObject.SetActive(_visible);
        }

        public void ResetPosition()
        {
            // Puts the spot back at its lower start point, so each appearance begins there even
            // after an earlier fade-out lifted it.
            TransSpot.localPosition = TransSpotUnder.localPosition;
        }
    }
    

    static readonly string      EFF_CIRCLE = "eo010800";
    static readonly string      EFF_SPOT  = "eo001800";
    /// <summary>
    /// Index 0 to 3 match SRare, Rare, Normal and GoldChance; index 2 and 3 also serve as the
    /// second spot's background.
    /// </summary>
    static readonly string[] SPR_SPOT_BG_NAMES = new string[]
    {
        "chance_bg_sr", "chance_bg_r", "chance_bg_nd", "chance_bg_nb"
    };

    [SerializeField]
    private UISprite m_Line;
    [SerializeField]
    private UILabel[] m_LabelTelopArray = new UILabel[(int)TelopType.Num];
    [SerializeField]
    private SpotObj[] m_SpotObjArray = new SpotObj[2];
    [SerializeField]
    private float m_SecDrawLine = 0.3f;

    /// <summary>
    /// Advanced one step per frame from Update.
    /// </summary>
    Coroutiner  m_coroutiner = new Coroutiner();

    State       m_state;

    UILabel     m_label_telop_chance;
    UILabel     m_label_telop_junc;

    public bool IsPlaying { get { return m_state == State.Playing; } }
    /// <summary>
    /// True only from the start of a junction lead-in until the chance part begins.
    /// </summary>
    public bool IsPlayingMustWatchEffect { get; private set; }

    void Awake()
    {
    }

    void Start()
    {
    }

    public void LoadResource()
    {
        EffectManager.LoadResourceRequest(EFF_CIRCLE,  EffectManager.GROUP_ID.NONE);
        EffectManager.LoadResourceRequest(EFF_SPOT, EffectManager.GROUP_ID.NONE);
    }

    void OnDestroy()
    {
        EffectManager.RemoveResource(EFF_CIRCLE);
        EffectManager.RemoveResource(EFF_SPOT);
    }

    bool IsRareChancetelop(TelopType _type)
    {
        // The four types that show dice spots and therefore need both spot values.
        return _type == TelopType.SRare || _type == TelopType.Rare
            || _type == TelopType.Normal || _type == TelopType.GoldChance;
    }

    public void PlayAnim(TelopType _telop, uint _spot01, uint _spot02)
    {
        // None always hides, and a rare type with either spot at 0 hides too: Rare with spots 3
        // and 0 hides. GoldRoute, SuperGet, SixUp and FiveUnder ignore the spot values.
        if (_telop == TelopType.None || ((_spot01 == 0 || _spot02 == 0) && IsRareChancetelop(_telop)))
        {
            Hide();
            return;
        }

        TelopType junc_telop = TelopType.None;
        // Only Normal and GoldChance get a lead-in: Normal shows SixUp first, GoldChance shows
        // FiveUnder.
        if (_telop == TelopType.Normal)     junc_telop = TelopType.SixUp;
        else if (_telop == TelopType.GoldChance)     junc_telop = TelopType.FiveUnder;

        // 背景色変更
        string bg_color_name = SPR_SPOT_BG_NAMES[_telop == TelopType.GoldChance ? 3 : 2];

        if (IsRareChancetelop(_telop))
        {
            m_SpotObjArray[0].SetActive(true);
            m_SpotObjArray[1].SetActive(true);
            // The first spot's background follows the type itself (Rare uses index 1), while the
            // second uses bg_color_name: index 3 for GoldChance, index 2 otherwise.
            m_SpotObjArray[0].SetSpriteName("dice_"+_spot01.ToString(), SPR_SPOT_BG_NAMES[(int)_telop]);
            m_SpotObjArray[1].SetSpriteName("dice_"+_spot02.ToString(), bg_color_name);
        }
        else
        {
            m_SpotObjArray[0].SetActive(false);
            m_SpotObjArray[1].SetActive(false);
        }

        __PlayAnim(junc_telop, _telop, _spot01, _spot02);
    }

    void __PlayAnim(TelopType _junc_telop, TelopType _chance_telop, uint _spot01, uint _spot02)
    {
        // Set before either part starts, so IsPlaying is already true during the lead-in.
        m_state = State.Playing;

        // まずジャンク展開
        if (_junc_telop != TelopType.None)
        {
            IsPlayingMustWatchEffect = true;
            // The chance part starts from the lead-in's last callback, so the two parts never
            // overlap.
            PlayJunctionAnim(_junc_telop, () =>
            {
                PlayChanceAnim(_chance_telop, _spot01, _spot02);
            });
        }
        else
        {
            PlayChanceAnim(_chance_telop, _spot01, _spot02);
        }
    }

    // ボードの6以上5以下を表示する演出
    void PlayJunctionAnim(TelopType _junc_telop, System.Action _on_end)
    {
        // __PlayAnim only ever passes SixUp or FiveUnder here.
        if (_junc_telop == TelopType.SixUp)   m_label_telop_junc = m_LabelTelopArray[(int)TelopType.SixUp];
        else if (_junc_telop == TelopType.FiveUnder)   m_label_telop_junc = m_LabelTelopArray[(int)TelopType.FiveUnder];

        m_label_telop_junc.gameObject.SetActive(true);
        Vector3 info_base_pos = m_label_telop_junc.transform.localPosition;

        float ofs = 1.5f;
        Vector3 from_pos, to_pos, to_pos02;

        // With ScreenSize.x 1280 and ScreenHalf.x 640, the label moves from x 1920 to 640, then to
        // -640. It keeps its own y and z.
        from_pos = new Vector3(ofs * Common.UI.ScreenSize.x, info_base_pos.y, info_base_pos.z);
        to_pos = new Vector3(Common.UI.ScreenHalf.x, info_base_pos.y, info_base_pos.z);
        to_pos02 = new Vector3(-Common.UI.ScreenHalf.x, info_base_pos.y, info_base_pos.z);

        TweenPosition twn_pos = TweenPosition.Begin(m_label_telop_junc.gameObject, 0.4f, to_pos);
        // While skipping, the running tween's duration is quartered (0.4 s to 0.1 s);
        // EndSkipControl in the final callback closes this skip window.
        GameManager.StartSkipControl(0f, () =>
        {
            twn_pos.duration *= 0.25f;
        });
        twn_pos.from = from_pos;
        twn_pos.method = UITweener.Method.EaseInOut;
        twn_pos.onFinished = (_x) =>
        {
            // The lines below set up the second leg on twn_pos, relying on Begin handing back the
            // same component. The leg starts from the current position after a 0.4 s pause, or 0.1
            // s while skipping.
            TweenPosition.Begin(twn_pos.gameObject, 0.4f, to_pos02);
            twn_pos.from = twn_pos.transform.localPosition;
            twn_pos.delay = 0.4f;
            if (GameManager.IsSkippingControl()) twn_pos.delay *= 0.25f;
            twn_pos.onFinished = (_s) =>
            {
                m_label_telop_junc.gameObject.SetActive(false);
                _on_end();

                GameManager.EndSkipControl();
            };
            // Restarts the tween so the new from, delay and callback take effect.
            twn_pos.Reset();
        };
    }

    void PlayChanceAnim(TelopType _chance_telop, uint _spot01, uint _spot02)
    {
        // The chance part's sound plays on entry, so it is heard whether or not a lead-in ran.
        SoundManager.Play(SND_TYP.SE, 30230);

        IsPlayingMustWatchEffect = false;

        m_label_telop_chance = m_LabelTelopArray[(int)_chance_telop];

        // === 下線演出 ===
        UISprite spr_line = m_Line;
        spr_line.transform.parent.gameObject.SetActive(true);
        Vector3 base_pos = spr_line.transform.localPosition;
        // Keeps the underline 3 units below the chosen label, whatever its layout height.
        base_pos.y = m_label_telop_chance.transform.localPosition.y - 3f;
        spr_line.transform.localPosition = base_pos;

        spr_line.alpha = 1f;
        Vector3 end_scale = spr_line.transform.localScale;
        // The line grows from almost zero width at 15% height to full width, then snaps to full
        // scale. For an end scale of (200, 10), it starts at (0.0001, 1.5) and stretches to (200,
        // 1.5).
        Vector3 start_scale = new Vector3(0.0001f, end_scale.y*0.15f, 1);
        Vector3 mid_scale = new Vector3(end_scale.x, start_scale.y, 1);

        // 横に伸びる
        TweenScale twn_scale = TweenScale.Begin(spr_line.gameObject, m_SecDrawLine, mid_scale);
        if (twn_scale != null)
        {
            twn_scale.from = start_scale;
            twn_scale.method = UITweener.Method.EaseOut;

            // Every later step, from the spots to the label pop and the endings, hangs off this
            // stretch finishing.
            twn_scale.onFinished = (_x) =>
            {
                spr_line.transform.localScale = end_scale;

                // 上にクン、バウンド
                PlayExpandAnim(MenuCommonAnimation.AnimationType.Stratch01, spr_line.gameObject);

                // Only rare types show spots; their sprites and backgrounds were set in PlayAnim.
                if (IsRareChancetelop(_chance_telop))
                {
                    // スポット登場演出
                    foreach (SpotObj spot in m_SpotObjArray)
                    {
                        // ルーレットスポット出現
                        spot.SetVisible(true);
                        spot.ResetPosition();
                        PlayExpandAnim(MenuCommonAnimation.AnimationType.ExpandInOver, spot.SprSpot.gameObject, 0.1f);
                        PlayExpandAnim(MenuCommonAnimation.AnimationType.ExpandInOver, spot.SprSpotBG.gameObject, 0.1f);

                        // キラキラエフェクト
                        GameObject eff_spot = EffectManager.GetResource(EFF_SPOT);
                        // With no sparkle resource loaded, the spot still appears, only without
                        // its effect.
                        if (eff_spot == null) continue;

                        GameObject eff_circle_inst = EffectManager.CreateGameObject(eff_spot, default(Vector3), default(Quaternion), default(Vector3));
                        // Parented to TransSpot so the sparkle moves with the spot's later
                        // position tween.
                        eff_circle_inst.transform.parent = spot.TransSpot;
                        eff_circle_inst.transform.localPosition = spot.SprSpotBG.transform.localPosition + new Vector3(0f, 0f, -10f);
                        eff_circle_inst.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
                        Vector3 scale = eff_circle_inst.transform.localScale;
                        scale.z = 1f;
                        eff_circle_inst.transform.localScale = scale;
                        // DontRequireReceiver means no error is raised if nothing on the effect
                        // handles AutoDelete.
                        eff_circle_inst.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
                        // Takes the sprite's layer so the sparkle renders on the same layer as the
                        // spot.
                        Common.Utility.ChangeLayerInChildren(eff_circle_inst, spot.SprSpot.gameObject.layer);
                    }
                }

                m_label_telop_chance.alpha = 1f;
                MenuCommonAnimation pop_anim = PlayExpandAnim(MenuCommonAnimation.AnimationType.ExpandInOver, m_label_telop_chance.gameObject);
                if (pop_anim != null)
                {
                    // Picks the ending when the pop finishes. GoldRoute fades the line and label,
                    // then goes Idle. SuperGet fades the whole object after 1 s, ending in Hide.
                    // Every other type goes Idle at once, then fades and lifts its spots.
                    pop_anim.OnCompeteFunc = () => 
                    {
                        if(_chance_telop == TelopType.GoldRoute)
                        {
                            PlaySlideAndFadeoutAnimGoldRoute();
                        }
                        else if(_chance_telop == TelopType.SuperGet)
                        {
                            Hide(1f, () =>
                            {
                                m_label_telop_chance.gameObject.SetActive(false);
                                
                            });
                        }
                        else
                        {
                            m_state = State.Idle;
                            PlaySlideAndFadeoutAnim();
                        }
                    };
                }
                
                // サークルエフェクト
                GameObject eff_circle = EffectManager.CreateGameObject(EFF_CIRCLE, true, default(Vector3), default(Quaternion), default(Vector3));
                if (eff_circle != null)
                {
                    // Shares the label's parent and sits at the label's position, offset -10 in z,
                    // at half scale.
                    eff_circle.transform.parent = m_label_telop_chance.transform.parent;
                    eff_circle.transform.localPosition = m_label_telop_chance.transform.localPosition + new Vector3(0f, 0f, -10f);
                    eff_circle.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
                    eff_circle.transform.localScale = eff_circle.transform.localScale * 0.5f;
                    Common.Utility.ChangeLayerInChildren(eff_circle, m_label_telop_chance.gameObject.layer);
                }
            };
            twn_scale.enabled = true;
            // Enabling and resetting starts the stretch from start_scale.
            twn_scale.Reset();
        }
    }

    void PlaySlideAndFadeoutAnim()
    {
        // アルファ移動
        TweenAlphaChild twn = m_Line.transform.parent.GetComponent<TweenAlphaChild>();
        // An earlier alpha tween is removed at once, so its finish callback cannot run on top of
        // the new one.
        if (twn != null)
        {
            Object.DestroyImmediate(twn);
        }

        // Holds full alpha for 1 s, then fades the line's parent to 0 over 0.3 s.
        twn = TweenAlphaChild.Begin(m_Line.transform.parent.gameObject, 0.3f, 0f);
        twn.from = 1f;
        twn.delay = 1f;
        twn.Reset();
        twn.onFinished = (_x) =>
        {
            m_label_telop_chance.gameObject.SetActive(false);
            m_Line.transform.parent.gameObject.SetActive(false);
            foreach (SpotObj spot in m_SpotObjArray)
            {
                // Spots stay visible and slide from where they are to TransSpotUp over 0.5 s.
                TweenPosition twn_pos = TweenPosition.Begin(spot.TransSpot.gameObject, 0.5f, spot.TransSpotUp.localPosition);
                twn_pos.from = spot.TransSpot.localPosition;
                twn_pos.method = UITweener.Method.EaseInOut;
                twn_pos.Reset();
            }
        };
    }

    /// <summary>
    /// Same fade without the spot slide; state turns Idle only after the fade, so IsPlaying stays
    /// true for about 1.3 s.
    /// </summary>
    void PlaySlideAndFadeoutAnimGoldRoute()
    {
        // アルファ移動
        TweenAlphaChild twn = m_Line.transform.parent.GetComponent<TweenAlphaChild>();
        if (twn != null)
        {
            Object.DestroyImmediate(twn);
        }

        twn = TweenAlphaChild.Begin(m_Line.transform.parent.gameObject, 0.3f, 0f);
        twn.from = 1f;
        twn.delay = 1f;
        twn.Reset();
        twn.onFinished = (_x) =>
        {
            m_label_telop_chance.gameObject.SetActive(false);
            m_Line.transform.parent.gameObject.SetActive(false);
            m_state = State.Idle;
        };
    }

    /// <summary>
    /// Returns null for a null object; otherwise it activates the object and sets up one
    /// MenuCommonAnimation with a single-entry play list.
    /// </summary>
    MenuCommonAnimation PlayExpandAnim(MenuCommonAnimation.AnimationType _type, GameObject _go, float _delay = 0f)
    {
        if (_go == null)
        {
            return null;
        }

        _go.SetActive(true);
        MenuCommonAnimation c_anim = GameManager.AddComponentNoDuplication<MenuCommonAnimation>(_go);
        if (c_anim != null)
        {
            c_anim.PlayList = new MenuCommonAnimation.AnimationType[] { _type, };
            c_anim.PlayListIndex = 0;
            c_anim.AutoStartOnEnable = false;
            c_anim.RefreshTween();
        }

        return c_anim;
    }

    /// <summary>
    /// 非表示にする(外部から)
    /// </summary>
    public void Hide(float _delay = 0f, System.Action _on_end = null)
    {
        // Already hidden: nothing happens, and _on_end is not called.
        if (m_state == State.Hide)
        {
            return;
        }

        // Dropping an unfinished fade keeps its earlier _on_end from firing.
        TweenAlphaChild twn = gameObject.GetComponent<TweenAlphaChild>();
        if (twn != null)
        {
            DestroyImmediate(twn);
        }

        // Fades this object and its children from 1 to 0 over 0.3 s after _delay; the state
        // becomes Hide only when the fade finishes.
        twn = TweenAlphaChild.Begin(gameObject, 0.3f, 0f);
        twn.delay = _delay;
        twn.from = 1f;
        twn.onFinished = (x) =>
        {
            m_state = State.Hide;
            if (_on_end != null)
            {
                _on_end();
            }
        };
        twn.enabled = true;
        twn.Reset();

        // While the state is Hiding, a second call restarts the fade with the new delay and
        // callback.
        m_state = State.Hiding;
    }

    void Update()
    {
        m_coroutiner.MoveNext();
    }
}
