/*
 * Shows one achievement's goal, using the first entry: a non-button icon, the goal text from the
 * achievement config, and either a clear bar or a progress label. The panel object itself is
 * reported through the callback.
 */
using UnityEngine;
/// <summary>
/// 目的
/// </summary>
public class MenuAchieve_PanelB : MenuAchieve_Panel
{
  [SerializeField] private UILabelGradation m_purpose_rate;
  [SerializeField] private UILabelGradation m_purpose;

  [SerializeField] private GameObject m_clear_bar;

  [SerializeField] private MenuAchieveIcon m_achieve_icon;

  private readonly int INFO_NUM_MAX = 1;

  public override void Setup(int _panel_idx, AchieveInfo[] _archieve_info)
  {
    base.Setup(_panel_idx, _archieve_info);

    if (m_achieve_info_array == null)
    {
      return;
    }

    int info_num = m_achieve_info_array.Length;
    // An empty array makes Setup return before anything is shown.
    if (info_num < INFO_NUM_MAX)
    {
      return;
    }

    // アイコン
    AchieveInfo info = m_achieve_info_array[0];

    // アイコン情報
    MenuAchieveIcon.IconInfo icon_info = new MenuAchieveIcon.IconInfo();
    icon_info.id = info.id;
    icon_info.frame_rank = info.frame_rank;
    icon_info.now_param = info.now_param;
    icon_info.max_param = info.next_param;
    icon_info.is_show_check = info.is_show_check;
    icon_info.is_button = false;
    m_achieve_icon.Setup(icon_info);

    // 目的
    GDSAchieveConfig.Achievement achieve_data = GameDataCommon.AchieveConfig.SearchAchievement(info.id);
    m_purpose.text = achieve_data.GetPurposeText();


    // クリアしているかどうか
    bool is_clear = (info.now_param >= info.next_param);
    m_clear_bar.SetActive(is_clear);

    // 未クリアのときだけゲージと文字を出す
    m_purpose_rate.gameObject.SetActive(!is_clear);

    // 進捗
    if (is_clear == false)
    {
      string str_achieve_rate = GameDataCommon.SystemText.SearchTextString("achieve_menu_purpose_rate");
      // The system text is a format string given the current and target values, for example 3 and
      // 5.
      m_purpose_rate.text = string.Format(str_achieve_rate, info.now_param, info.next_param);
    }
    // コールバック
    if (CallbackMenuEventSet != null) {
      // Unlike the icon row panel, this passes the whole panel object.
      CallbackMenuEventSet(gameObject, (int)info.id);
    }
  }
}
