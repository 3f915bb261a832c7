/*
 * Draws one boost icon with a countdown label to its TargetTime, fading it in while at least a
 * minute remains and out once the time shows 0:00. MenuBoostIconProperty holds the sprite and
 * label and attaches a MenuBoostIcon on Awake. MenuBoost creates the icons, sets their type and
 * slot position, and feeds them target times.
 */
using UnityEngine;

public class MenuBoostIconProperty : MonoBehaviour
{
    [SerializeField]
    public UILabelGradation LabelCountup = null;

    [SerializeField]
    public UISprite SpriteIcon = null;

    void Awake()
    {
        gameObject.AddComponent<MenuBoostIcon>().Property = this;
        this.enabled = false;
    }
}

public class MenuBoostIcon : MonoBehaviour
{
    /// <summary>
    /// Horizontal spacing between slots: SetIconPos moves slot n left by 76 × n from the POS_LIST
    /// base, so NormalB slot 1 sits at (480, -120).
    /// </summary>
    const float POS_COLL = 76.0f;

    private MenuBoostIconProperty main = null;

    // 制御対象時間
    private System.DateTime m_target_time = System.DateTime.MinValue;

    // 前回表示時間
    private int m_view_hour = -1;
    private int m_view_minute = -1;

    #region API
    ////////////////////////////////////////////////////////////////////////////

    public MenuBoostIconProperty Property
    {
        set
        {
            main = value;
        }
    }

    public System.DateTime TargetTime
    {
        get
        {
            return m_target_time;
        }

        set
        {
            // Setting the target refreshes the label and alpha at once, not only on the next
            // Update.
            m_target_time = value;
            UpdateIcon();
        }
    }

    public void SetIconType(MenuBoost.IconType _icon_type)
    {
        // IconType.Num, or any other value, leaves the sprite unchanged.
        switch (_icon_type)
        {
            case MenuBoost.IconType.Coin:
                main.SpriteIcon.spriteName = "use021000011";
                break;
            case MenuBoost.IconType.Mushroom:
                main.SpriteIcon.spriteName = "use021000012";
                break;
        }
    }

    public void SetIconPos(MenuBoost.PosType _pos_type, int _pos_idx)
    {
        Vector2 pos = MenuBoost.POS_LIST[_pos_type];
        pos.x -= (POS_COLL * _pos_idx);

        transform.localPosition = pos;
    }

    ////////////////////////////////////////////////////////////////////////////
    #endregion

    void Update()
    {
        UpdateIcon();
    }

    public void UpdateIcon()
    {
        UpdateTime(System.DateTime.Now);
        UpdateAlpha();
    }

    // update ----------------------
    private void UpdateAlpha()
    {
        bool is_visible = false;
        // The icon is visible only with at least a whole minute left, so 0:00:59 remaining shows
        // 0:00 and fades out.
        if (m_view_hour > 0 || m_view_minute > 0)
        {
            is_visible = true;
        }

        float value = Time.deltaTime / 0.25f * (is_visible ? +1.0f : -1.0f);
        main.LabelCountup.alpha = Mathf.Clamp01(main.LabelCountup.alpha + value);
        main.SpriteIcon.alpha = Mathf.Clamp01(main.SpriteIcon.alpha + value);

        Common.Utility.SetActive(this, is_visible);
    }

    private void UpdateTime(System.DateTime _time)
    {
        // MinValue, the initial value, means there is no target, so the last shown time and
        // visibility are kept.
        if (m_target_time <= System.DateTime.MinValue || m_target_time >= System.DateTime.MaxValue)
        {
            return;
        }

        int hour = 0;
        int minute = 0;

        // A target in the past leaves the time at 0:00.
        if (m_target_time > _time)
        {
            System.TimeSpan time = m_target_time - _time;
            // Whole days are counted into the hours, so 25 h 5 m displays as 25:05.
            hour = (int)time.TotalHours;
            minute = time.Minutes;
        }

        // The label is rewritten only when the hour or minute changes; 1 h 5 m shows as 1:05.
        if (hour != m_view_hour || minute != m_view_minute)
        {
            m_view_hour = hour;
            m_view_minute = minute;
            main.LabelCountup.text = m_view_hour.ToString("d1")
                    + ":" + m_view_minute.ToString("d2");
        }
    }
}
