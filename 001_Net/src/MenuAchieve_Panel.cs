/*
 * Base class for achievement menu panels, which keeps a panel index, the achievement entries
 * passed in and a setup flag. Subclasses override Setup, call this version first, then read the
 * stored entries. CallbackMenuEventSet has to be assigned before Setup for subclasses to report
 * their objects through it.
 */
using UnityEngine;

public class MenuAchieve_Panel : MonoBehaviour
{
  public struct AchieveInfo
  {
    public uint id;
    public uint detail_id;
    public uint frame_rank;
    public int now_param;
    public int next_param;
    public bool is_show_check;
    public string reward_item_name;
  }

  [SerializeField] protected GameObject m_object_root;
  [SerializeField] protected GameObject m_node_bg;
  public System.Action<GameObject, int> CallbackMenuEventSet { get;set; }
 
  public int PanelIdx { get { return m_panel_idx; } }

  protected AchieveInfo[] m_achieve_info_array;

  protected int m_panel_idx;
  protected bool m_is_setup;

  public bool IsSetup { get { return m_is_setup; } }

  public virtual void Setup(int _panel_idx, AchieveInfo[] _archieve_info)
  {
    m_panel_idx = _panel_idx;
    // The caller's array is kept by reference, so later changes to it are seen here.
    m_achieve_info_array = _archieve_info;

    m_is_setup = true;
  }

}
