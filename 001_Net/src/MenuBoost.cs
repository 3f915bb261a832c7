/*
 * Shows a row of countdown boost icons on their own menu layer, and lets each screen choose the
 * layer's position and camera depth. MenuBoostProperty holds the scene references and, on Awake,
 * attaches a MenuBoost, which registers itself as the static singleton; until then every static
 * call does nothing or returns a default. Start builds one MenuBoostIcon per IconType from the
 * template and hides the layer. Screens call SetPreset directly, or call PushPreset and later
 * PopPreset to get back the earlier preset and visibility. TimeList feeds each icon its end time,
 * and Update fades the panel and repacks the visible icons every frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MenuBoostProperty : MonoBehaviour
{
    [SerializeField]
    public GameObject Root = null;

    [SerializeField]
    public Camera Camera = null;

    [SerializeField]
    public UIPanel Panel = null;

    [SerializeField]
    public GameObject BoostIconTemplate = null;

    void Awake()
    {
        // AddComponent runs MenuBoost.Awake at once, so the singleton is registered before
        // Property is assigned on this same line. This component only carries references, so it
        // disables itself.
        gameObject.AddComponent<MenuBoost>().Property = this;
        this.enabled = false;
    }
}

public class MenuBoost : MonoBehaviour
{
    public enum PosType
    {
        NormalA,
        NormalB,
    }

    /// <summary>
    /// Each value is written straight into the icon camera's depth. Default21 and Make share the
    /// value 21, so IconDepth reading back 21 cannot tell them apart.
    /// </summary>
    public enum DepthType
    {
        Default = 15,
        Default21 = 21,
        Top = 43,
        FieldGraboss = 12,
        Town = 20,
        Status = 55,
        FairyShop = 59,
        Make = 21,
        Bottom = 0,
    }

    public enum IconType
    {
        Coin,
        Mushroom,
        Num,
    }

    public enum Preset
    {
        None,
        NormalA,
        NormalB,
        NormalA21,
        CharaMake,
        Town,
        Field,
        Dungeon,
        DungeonTop,
        Battle,
        Picking,
        Make,
        MakePuzzle,
        Shop,
        FairyShop,
        Status,
    }

    /// <summary>
    /// Fields left out of a PRESET_LIST entry keep their zero values: pos becomes NormalA and depth
    /// becomes Bottom (0), which is the depth Battle gets.
    /// </summary>
    struct PresetData
    {
        public PosType pos;
        public DepthType depth;
    }

    /// <summary>
    /// One saved state for PushPreset/PopPreset, holding the preset and visibility that were
    /// current before the push.
    /// </summary>
    struct PushData
    {
        public Preset preset;
        public bool visible;
    }

    // icon data
    struct IconData
    {
        public IconType type;
        public MenuBoostIcon icon;
    }

    // position data
    static public Dictionary<PosType, Vector2> POS_LIST = new Dictionary<PosType, Vector2>()
    {
        { PosType.NormalA,  new Vector2(556.0f, -32.0f) },
        { PosType.NormalB,  new Vector2(556.0f, -120.0f) },
    };

    /// <summary>
    /// Every Preset value has an entry here. SetPreset indexes this dictionary directly, so a new
    /// Preset added without an entry would throw KeyNotFoundException.
    /// </summary>
    static private Dictionary<Preset, PresetData> PRESET_LIST = new Dictionary<Preset, PresetData>()
    {
        { Preset.None,      new PresetData() },
        { Preset.NormalA,   new PresetData() { depth = DepthType.Default } },
        { Preset.NormalB,   new PresetData() { pos = PosType.NormalB, depth = DepthType.Default } },
        { Preset.NormalA21, new PresetData() { depth = DepthType.Default21 } },
        { Preset.CharaMake, new PresetData() { depth = DepthType.Default } },
        { Preset.Town,      new PresetData() { depth = DepthType.Town } },
        { Preset.Field,     new PresetData() { depth = DepthType.Default } },
        { Preset.Dungeon,   new PresetData() { pos = PosType.NormalB, depth = DepthType.Default } },
        { Preset.DungeonTop,   new PresetData() { pos = PosType.NormalB, depth = DepthType.Top } },
        { Preset.Shop,      new PresetData() { depth = DepthType.Town } },
        { Preset.FairyShop, new PresetData() { depth = DepthType.FairyShop } },
        { Preset.Status,    new PresetData() { depth = DepthType.Status } },
        { Preset.Battle,    new PresetData() { pos = PosType.NormalB } },
        { Preset.Picking,    new PresetData() { pos = PosType.NormalB, depth = DepthType.Top } },
        { Preset.Make,      new PresetData() { depth = DepthType.Default21 } },
        { Preset.MakePuzzle, new PresetData() { pos = PosType.NormalB, depth = DepthType.Default } },
    };

    // singleton
    static MenuBoost sm_this = null;

    /// <summary>
    /// Scene references handed over by MenuBoostProperty. SetPreset, SetVisible, Update and Init
    /// all read it.
    /// </summary>
    private MenuBoostProperty main = null;

    // API --------------------------------
    #region API
    ////////////////////////////////////////////////////////////////////////////

    public MenuBoostProperty Property
    {
        set
        {
            main = value;
        }
    }

    static public void SetPreset(Preset _preset)
    {
        if (sm_this == null)
        {
            return;
        }

        sm_this.m_cur_preset = _preset;

        if (_preset == Preset.None)
        {
            // None only deactivates Root; the position type and camera depth keep their last
            // values.
            Common.Utility.SetActive(sm_this.main.Root, false);
        }
        else
        {
            Common.Utility.SetActive(sm_this.main.Root, true);

            PresetData preset = PRESET_LIST[_preset];

            // The position takes effect on the next UpdateReplace, while the depth goes to the
            // camera at once.
            IconPosType = preset.pos;
            IconDepth = preset.depth;
        }
    }

    static public Preset GetPreset()
    {
        return (sm_this != null ? sm_this.m_cur_preset : Preset.None);
    }

    /// <summary>
    /// Saves the current state and applies it again, so the caller can change things freely and
    /// restore them later with PopPreset.
    /// </summary>
    static public int PushPreset()
    {
        return PushPreset(GetPreset());
    }

    static public int PushPreset(Preset _preset)
    {
        return PushPreset(_preset, GetVisible());
    }

    /// <summary>
    /// Returns the stack size before the push, or -1 when there is no singleton; passing that value
    /// to PopPreset pops back to exactly this point. Example: with one entry, the call returns 1
    /// and leaves two entries.
    /// </summary>
    static public int PushPreset(Preset _preset, bool _visible)
    {
        if (sm_this == null)
        {
            return -1;
        }
        int layer = sm_this.m_preset_stack.Count;

        PushData push = new PushData();
        push.preset = sm_this.m_cur_preset;
        push.visible = sm_this.m_is_visible;
        sm_this.m_preset_stack.Push(push);

        SetPreset(_preset);
        SetVisible(_visible);

        return layer;
    }

    /// <summary>
    /// A _layer below 0 pops a single entry. Otherwise entries are popped until only _layer remain,
    /// each one restoring its preset and visibility. Example: pushes returned 1 and then 2, leaving
    /// three entries; PopPreset(1) pops twice and restores the state from before the first push.
    /// </summary>
    static public void PopPreset(int _layer = -1)
    {
        if (sm_this == null)
        {
            return;
        }

        // With an empty stack, every pop does nothing, including the layer form.
        if (sm_this.m_preset_stack.Count <= 0)
        {
            return;
        }

        Action func = () =>
        {
            PushData data = sm_this.m_preset_stack.Pop();

            SetPreset(data.preset);
            SetVisible(data.visible);
        };
        if (_layer < 0)
        {
            func();
        }
        else
        {
            while (_layer < sm_this.m_preset_stack.Count)
            {
                func();
            }
        }
    }

    static public void Reset()
    {
        if (sm_this == null)
        {
            return;
        }

        sm_this.m_preset_stack.Clear();

        // This only sets the visibility flag; the panel alpha then fades in through Update.
        SetVisible(true);
        SetPreset(Preset.None);
        // Pushes the hidden None state as a base entry, leaving one entry on the stack.
        PushPreset();
    }

    static public PosType IconPosType
    {
        get
        {
            return (sm_this != null ? sm_this.m_pos_type : PosType.NormalA);
        }

        private set
        {
            if (sm_this == null)
            {
                return;
            }
            sm_this.m_pos_type = value;
        }
    }

    static public DepthType IconDepth
    {
        get
        {
            // Reads the depth back from the camera, rounded to the nearest int. A depth that is
            // not in DepthType still casts without error.
            return (sm_this != null ? (DepthType)Mathf.RoundToInt(sm_this.m_camera.depth) : DepthType.Default);
        }

        private set
        {
            if (sm_this == null)
            {
                return;
            }
            sm_this.m_camera.depth = (int)value;
        }
    }

    /// <summary>
    /// Entry i is the end time for icon (IconType)i, and Update compares them every frame, so the
    /// array must not be longer than IconType.Num. Null stops the syncing but leaves the icons with
    /// their last targets.
    /// </summary>
    static public DateTime[] TimeList
    {
        get
        {
            return (sm_this != null ? sm_this.m_time_list : null);
        }

        set
        {
            if (sm_this == null)
            {
                return;
            }
            sm_this.m_time_list = value;
        }
    }

    static public bool GetVisible()
    {
        return (sm_this != null ? sm_this.m_is_visible : false);
    }

    /// <summary>
    /// With _is_anim true only the flag changes and Update fades the alpha; with false the alpha is
    /// set to 0 or 1 at once.
    /// </summary>
    static public void SetVisible(bool _is_visible, bool _is_anim = true)
    {
        if (sm_this == null)
        {
            return;
        }

        sm_this.m_is_visible = _is_visible;

        if (_is_anim == false)
        {
            sm_this.main.Panel.alpha = (_is_visible ? 1.0f : 0.0f);
        }
    }

    ////////////////////////////////////////////////////////////////////////////
    #endregion

    private bool m_is_visible = true;
    /// <summary>
    /// One icon per IconType, indexed by the enum value. All entries stay null until Init runs from
    /// Start.
    /// </summary>
    private MenuBoostIcon[] m_icon_list = new MenuBoostIcon[(int)IconType.Num];
    private PosType m_pos_type = PosType.NormalA;
    private Preset m_cur_preset = Preset.None;
    private Camera m_camera = null;
    private Stack<PushData> m_preset_stack = new Stack<PushData>();
    private DateTime[] m_time_list = null;

    // event --------------------------------
    #region 
    ////////////////////////////////////////////////////////////////////////////

    void Awake()
    {
        // A second instance does not replace the singleton that is already registered.
        if (sm_this != null)
        {
            return;
        }
        sm_this = this;
    }

    void Start()
    {
        Init();
        // Hides Root and records None; the preset stack stays empty until a push or Reset.
        SetPreset(Preset.None);
    }

    void OnDestroy()
    {
        if (sm_this == this)
        {
            sm_this = null;
        }
    }

    void OnEnable()
    {
        // OnEnable can run before Start, when no icons exist yet, hence the null checks here and
        // in UpdateReplace.
        foreach (MenuBoostIcon icon in m_icon_list)
        {
            if (icon != null)
            {
                icon.UpdateIcon();
            }
        }
        UpdateReplace();
    }

    void Update()
    {
        if (m_time_list != null)
        {
            for (int i = 0; i < m_time_list.Length; ++i)
            {
                if (m_time_list[i] >= System.DateTime.MinValue && m_time_list[i] <= System.DateTime.MaxValue &&
                    m_icon_list[i].TargetTime != m_time_list[i])
                {
                    TimeSpan diff = m_icon_list[i].TargetTime - m_time_list[i];
                    // A target is only replaced when it differs by more than one second, so a new
                    // array holding nearly the same times leaves the icon alone. Example: 10:00:00
                    // against 10:00:00.6 is kept.
                    if (Mathf.Abs((float)diff.TotalSeconds) > 1.0f)
                    {
                        m_icon_list[i].TargetTime = m_time_list[i];
                    }
                }
            }
        }

        UpdateReplace();

        // 1/0.25 gives a fade rate of 4 alpha per second, so a full fade takes 0.25 s; at 60 fps
        // each frame moves alpha about 0.067.
        float value = Time.deltaTime * (1.0f / 0.25f) * (m_is_visible ? +1.0f : -1.0f);
        main.Panel.alpha = Mathf.Clamp01(main.Panel.alpha + value);
    }

    // update ----------------
    private void UpdateReplace()
    {
        // 置き換え候補
        List<IconData> data = new List<IconData>(2);
        // Icons are taken in IconType order, and only active ones get slots, so visible icons pack
        // toward the base position. Example: if Coin is inactive, Mushroom takes slot 0 at x 556
        // instead of slot 1 at x 480.
        for (int i = 0; i < m_icon_list.Length; ++i)
        {
            if (m_icon_list[i] != null && m_icon_list[i].gameObject.activeSelf)
            {
                data.Add(new IconData()
                {
                    icon = m_icon_list[i],
                    type = (IconType)i,
                });
            }
        }

        // 置き換え
        for (int i = 0; i < data.Count; ++i)
        {
            data[i].icon.SetIconPos(m_pos_type, i);
        }
    }

    // init ----------------
    private void Init()
    {
        for (int i = 0; i < (int)IconType.Num; ++i)
        {
            // Each icon is a new instance of the template, reparented under the panel and given
            // the sprite for its type.
            GameObject obj = Instantiate(this.main.BoostIconTemplate) as GameObject;
            Common.Utility.SetActive(obj, true);

            m_icon_list[i] = obj.GetComponent<MenuBoostIcon>();
            Common.Utility.ResetTransform(m_icon_list[i].transform, this.main.Panel.transform);

            m_icon_list[i].SetIconType((IconType)i);
        }

        // The camera is found among this object's children, not taken from
        // MenuBoostProperty.Camera.
        m_camera = GetComponentInChildren<Camera>();
    }

    ////////////////////////////////////////////////////////////////////////////
    #endregion
}
