/*
 * Keeps a separate circle-shadow object under a character every frame. LateUpdate creates the
 * shadow on demand through CharaManager, sets its visibility from the character's flags and the
 * graphics setting, and sizes and places it beneath Parent. Chara, Parent and ParentY must be set
 * before the first LateUpdate. The shadow is hidden when this component is disabled and destroyed
 * along with it.
 */
using UnityEngine;

public class CircleShadow : MonoBehaviour
{
    GameCharaLogic m_chara;
    Transform m_parent;
    Transform m_parentY;
    GameObject m_shadow;

    bool m_IsFixShadowPosY = false;
    [SerializeField]
    float m_fixPosY;
    public float FixPosY
    {
        get { return m_fixPosY; }
        set { m_fixPosY = value; }
    }
    
    public GameCharaLogic Chara
    {
        set { m_chara = value; }
        get { return m_chara; }
    }

    public Transform Parent
    {
        set { m_parent = value; }
        get { return m_parent; }
    }

    public Transform ParentY
    {
        set { m_parentY = value; }
        get { return m_parentY; }
    }

    public GameObject Shadow
    {
        set { m_shadow = value; }
        get { return m_shadow; }
    }

    public bool IsFixShadowPosY
    {
        set { m_IsFixShadowPosY = value; }
        get { return m_IsFixShadowPosY; }
    }

    void OnDestroy()
    {
        if (m_shadow != null)
        {
            Destroy(m_shadow);
            m_shadow = null;
        }
    }

    void OnDisable()
    {
        if (Shadow != null)
        {
            Shadow.SetActive(false);
        }
    }

    void LateUpdate()
    {
        // キャラにシャドウが付いてきていなかったら、生成してから
        if (Shadow == null)
        {
            Shadow = CharaManager.CreateCircleShadow(name);
            if (Shadow == null)
            {
                // If creation fails, nothing else runs this frame and creation is tried again on
                // the next frame.
                return;
            }
        }

        if (!Chara.EnableShadow || PlayDataManager.SettingData.GraphicConfig <= 0)
        {
            Shadow.SetActive(true);
        }
        else
        {
            Shadow.SetActive(false);
        }

        // キャラ表示ON/OFFと同期
        if (Chara.DrawCircleShadow == false)
        {
            Shadow.SetActive(false);
        }


        Vector3 shadow_pos = Parent.position;

        // Example: a charaWidth of 2 gives a shadow width of 2.5.
        float shadow_width = Chara.charaWidth * 1.25f;
        if (BattleManager.GetBattleManagerObject() == null && !m_IsFixShadowPosY )
        {
            // Outside battle, unless Y is fixed, the width is multiplied by the parent's world
            // scale. m_fixPosY then becomes an offset scaled by the shadow's Y scale. With
            // lossyScale (1,1,1), width 2.5 and m_fixPosY 0.1, the shadow sits 0.25 above ParentY.
            Shadow.transform.localScale = Parent.lossyScale * shadow_width;
            shadow_pos.y = ParentY.position.y + m_fixPosY * Shadow.transform.localScale.y;
        }
        else
        {
            Shadow.transform.localScale = new Vector3(shadow_width, shadow_width, shadow_width);
            // Otherwise the scale ignores the parent's scale and m_fixPosY is an absolute world
            // height.
            shadow_pos.y = m_fixPosY;
        }

        Shadow.transform.position = shadow_pos;
    }
}
