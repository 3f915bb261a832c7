/*
 * Shows the details of one achievement from the first entry: its icon, detail text, reward item
 * name, reward title with its colour sprite, and a clear check. The icon uses the same per-detail
 * id rule as the icon row panel.
 */
using UnityEngine;
/// <summary>
/// 説明
/// </summary>
public class MenuAchieve_PanelC : MenuAchieve_Panel
{
  [SerializeField] private UISprite m_clear_check;
  [SerializeField] private UILabelGradation m_achieve_detail_text;

  [SerializeField] private UILabelGradation m_reward_title;
  [SerializeField] private UISprite m_reward_title_color;
  [SerializeField] private UILabelGradation m_reward_item;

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

    AchieveInfo info = m_achieve_info_array[0];

    // アイコン
    // 実績の詳細ごとにアイコンが異なる場合は設定しなおす
    GDSAchieveConfig.Achievement achieve_data = GameDataCommon.AchieveConfig.SearchAchievement(info.id);
    bool _is_need_add_id = (achieve_data.icon_view == GDSAchieveConfig.ACHIEVE_ICON_VIEW.ALL_DETAIL);
    
    MenuAchieveIcon.IconInfo icon_info = new MenuAchieveIcon.IconInfo();
    // ALL_DETAIL shifts the icon id by detail_id / 10 - 1, so id 100 with detail_id 20 gives 101.
    icon_info.id = _is_need_add_id ? info.id +  (info.detail_id / 10 - 1) : info.id;
    icon_info.frame_rank = info.frame_rank;
    icon_info.now_param = info.now_param;
    icon_info.max_param = info.next_param;
    icon_info.is_show_check = info.is_show_check;
    icon_info.is_button = false;
    m_achieve_icon.Setup(icon_info);

    // 説明
    m_achieve_detail_text.text = achieve_data.GetDetailText(info.detail_id);

    // 報酬内容
    m_reward_item.text = info.reward_item_name;

    // If no detail entry is found, the reward title and its colour keep their previous values.
    GDSAchieveConfig.AchieveDetail _achieve_detail = GameDataCommon.AchieveConfig.SearchAchieveDetail(info.id, info.detail_id);
    if (_achieve_detail != null)
    {
      // The colour sprite name ends in the title colour as two digits, so colour 3 gives
      // title_col03.
      GDSAchieveTitleConfig.AchieveTitleInfo _title_info = GameDataCommon.AchieveTitleConfig.GetData((int)_achieve_detail.title_id);
      // 報酬の称号名
      m_reward_title.text = _title_info.GetText();
      // フォントの色もそれに合わせる
      m_reward_title_color.spriteName = "title_col" + ((int)_title_info.Color).ToString("00");
    }

    // クリアしているかどうか
    m_clear_check.gameObject.SetActive(info.is_show_check);
  }
}
