/*
 * Drives the field screen's button bar and its world-shuffle countdown. SetupMenu decides from
 * player data whether the ride and camp buttons show. When ride is hidden, SetupMenu and
 * IsRideButtonActive move the camp button's parent into the ride button's slot; with both buttons
 * active, IsRideButtonActive puts it back at the position saved in Awake. ShowCameraZoom and
 * HideCameraZoom fade the camera buttons, and the ride button if it is active, through a timed
 * coroutine. SetTimeWorldShuffle writes a two-digit count into two sprites, and
 * UpdateFlushWorldShuffle alternates their colour using counters that a count of zero resets.
 */
using UnityEngine;

public class FieldMenuScript : MonoBehaviour
{  
    [SerializeField] private MenuCommonButton m_button_camera_center;
    [SerializeField] private MenuCommonButton m_button_camera_zoom;
    [SerializeField] private MenuCommonButton m_button_ride;
    [SerializeField] private MenuCommonButton m_button_camp;
    [SerializeField] private GameObject   m_place_name;
    [SerializeField] private GameObject m_world_shuffle_message;
    /// <summary>
    /// Two digit sprites: index 0 shows the tens digit and index 1 shows the ones digit.
    /// </summary>
    [SerializeField] private UISprite[] m_world_shuffle_count;
    [SerializeField] private Material m_ws_flush_material;

    /// <summary>
    /// Number of colour toggles done so far; its parity picks plain or doubled colour.
    /// </summary>
    int m_count_flash = 0;
    /// <summary>
    /// Number of UpdateFlushWorldShuffle calls so far; the colour changes only when this is a
    /// multiple of m_nFlashPerFlame.
    /// </summary>
    int m_count_flame_flush = 0;
    int m_nFlashPerFlame = 10;

    public FieldResumeMenu ResumeMenu { get; set; }

    private bool m_is_show_world_shuffle_menu = true;
    public bool IsShowWorldShuffleMenu { get { return m_is_show_world_shuffle_menu; } }

    public bool IsRideButtonActive
    {
        get
        {
            return m_button_ride.gameObject.activeSelf;
        }
        set
        {
            m_button_ride.gameObject.SetActive(value);

            // The camp button only moves while it is active. If it is hidden, its parent keeps
            // whatever position it last had.
            if(m_button_camp.gameObject.activeSelf && m_button_ride.gameObject.activeSelf)
            {
                m_button_camp.gameObject.transform.parent.localPosition = m_camp_button_default_pos;
            }
            else if (m_button_camp.gameObject.activeSelf && !m_button_ride.gameObject.activeSelf)
            {
                // This uses the ride button's own localPosition, not its parent's. The camp parent
                // takes over the ride slot in that coordinate space.
                m_button_camp.gameObject.transform.parent.localPosition =
                    m_button_ride.gameObject.transform.localPosition;
            }
        }
    }

    public bool IsCampButtonActive
    {
        get
        {
            return m_button_camp.gameObject.activeSelf;
        }
        set
        {
            m_button_camp.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Filled in Awake. If the ride setter runs before Awake, the "both active" case would move the
    /// camp parent to zero.
    /// </summary>
    Vector3 m_camp_button_default_pos = Vector3.zero;

    void Awake()
    {
        // Saves the camp slot as laid out in the scene, so IsRideButtonActive can restore it when
        // ride becomes visible again.
        this.m_camp_button_default_pos = this.m_button_camp.gameObject.transform.parent.localPosition;
    }

    public void SetupMenu()
    {
        // Ride shows only when a mount item id is set; zero means no mount.
        bool ride_enable = PlayDataManager.PlayerData.MountItem != 0;
        this.m_button_ride.gameObject.SetActive(ride_enable);

        bool camp_enable = false;
        camp_enable = PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(DEF_FLAG_CRC.LBIT_IS_ENABLE_CAMP);       
        this.m_button_camp.gameObject.SetActive(camp_enable);

        
        // Only the camp-without-ride case moves anything here. In every other case the camp parent
        // stays where it was.
        if(camp_enable && !ride_enable)
        {
            this.m_button_camp.gameObject.transform.parent.localPosition =
                this.m_button_ride.gameObject.transform.localPosition;
        }

        // Starts the flush material at plain white before any countdown flashing.
        this.m_ws_flush_material.color = new Color(1f, 1f, 1f);
    }

    public void ShowCameraZoom()
    {
        StartCoroutine(Common.Enumerator.TimeAnimation(
            (p, r) =>
            {
                // r comes from TimeAnimation's progress callback and is mapped straight onto alpha
                // from 0 to 1.
                float a = Mathf.Lerp(0.0f, 1f, r);

                m_button_camera_zoom.GetComponentInChildren<UISprite>().alpha = a;
                m_button_camera_zoom.ShadowBase.alpha = a;
                m_button_camera_center.GetComponentInChildren<UISprite>().alpha = a;
                m_button_camera_center.ShadowBase.alpha = a;

                // The active check is made on every step, so a ride button hidden mid-fade keeps
                // its last alpha.
                if (m_button_ride.gameObject.activeSelf)
                {
                    m_button_ride.GetComponentInChildren<UISprite>().alpha = a;
                    m_button_ride.ShadowBase.alpha = a;
                }
            }, null, 0.25f, 0f, null, null));
    }

    public void HideCameraZoom()
    {
        StartCoroutine(Common.Enumerator.TimeAnimation(
            (p, r) =>
            {
                // Same as ShowCameraZoom but with alpha running from 1 down to 0.
                float a = Mathf.Lerp(1f, 0.0f, r);

                m_button_camera_zoom.GetComponentInChildren<UISprite>().alpha = a;
                m_button_camera_zoom.ShadowBase.alpha = a;
                m_button_camera_center.GetComponentInChildren<UISprite>().alpha = a;
                m_button_camera_center.ShadowBase.alpha = a;

                if (m_button_ride.gameObject.activeSelf)
                {
                    m_button_ride.GetComponentInChildren<UISprite>().alpha = a;
                    m_button_ride.ShadowBase.alpha = a;
                }
            }, null, 0f, 0f, null, null));
    }

    public void OnEnableResumeMenu()
    {
        if (this.ResumeMenu != null && this.ResumeMenu.gameObject.activeSelf)
        {
            this.ResumeMenu.SetHealButtonEnable();
        }
    }

    public void SetActiveWorldShuffleMenu(bool _flg)
    {
        m_is_show_world_shuffle_menu = _flg;
        m_world_shuffle_message.SetActive(_flg);
    }

    public void SetTimeWorldShuffle(int _time_cnt)
    {
        m_world_shuffle_count[0].color = new Color(1f, 1f, 1f);
        m_world_shuffle_count[1].color = new Color(1f, 1f, 1f);
        // Splits the count into digits. For example, 37 gives "y_3" and "y_7", and 5 gives "y_0"
        // and "y_5".
        m_world_shuffle_count[0].spriteName = "y_"+(_time_cnt / 10).ToString();
        m_world_shuffle_count[1].spriteName = "y_" + (_time_cnt % 10).ToString();

        // At zero the flash counters restart, so the next UpdateFlushWorldShuffle call begins on a
        // toggle with plain white.
        if(_time_cnt == 0)
        {
            m_count_flash = 0;
            m_count_flame_flush = 0;
        }

    }

    public void UpdateFlushWorldShuffle()
    {
       if(m_count_flame_flush % m_nFlashPerFlame == 0)
        {
            // Gives (1,1,1,1) on even toggles and (2,2,2,2) on odd ones. With m_nFlashPerFlame at
            // 10, calls 0, 10, 20… produce white, doubled, white….
            Color c = new Color(1f, 1f, 1f) + new Color(1f, 1f, 1f) * (m_count_flash % 2);
            m_world_shuffle_count[0].color = c;
            m_world_shuffle_count[1].color = c;
            ++m_count_flash;
        }

        ++m_count_flame_flush;
    }
}
