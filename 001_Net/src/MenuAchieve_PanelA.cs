/*
 * Shows up to four achievement icons in a row, creating icon instances from a prefab on first use
 * and reusing them later. For each entry it builds an IconInfo, choosing a per-detail icon id when
 * the achievement config asks for one, positions the icon and reports it through the callback.
 * Slots beyond the entry count are hidden instead of destroyed.
 */
using UnityEngine;
/// <summary>
/// 季節
/// </summary>
public class MenuAchieve_PanelA : MenuAchieve_Panel
{
  [SerializeField] private MenuAchieveIcon m_achieve_icon_prefab;

  private MenuAchieveIcon[] m_icon_list;

  private readonly Vector3 INIT_ICON_POS = new Vector3(75f, -60f);
  private readonly int ICON_NUM_MAX = 4;

  public override void Setup(int _panel_idx, AchieveInfo[] _archieve_info)
  {
    base.Setup(_panel_idx, _archieve_info);

    if (m_achieve_info_array == null)
    {
      return;
    }

    int icon_num = m_achieve_info_array.Length;
    // More than four entries makes Setup return with the existing icons left as they were.
    if (icon_num > ICON_NUM_MAX)
    {
      return;
    }

    // ライブラリで保持しているアイコンの数を変更しない
    // 生成済みのアイコンは非表示にする
    if (m_icon_list == null)
    {
      m_icon_list = new MenuAchieveIcon[ICON_NUM_MAX];
    }

    // アイコンの配置を行ごとにずらす(実績説明アイコンに対応する)がここでのアイコンの数は２ぶんずれる(背景ラベルの分だけ)
    int icon_interval = _panel_idx % 2;
    // アイコンの数だけ設定
    // アイコンの横の間隔はどのパターンもいっしょ
    for (uint i = 0; i < ICON_NUM_MAX; ++i)
    {
      // 生成しない
      if (i >= icon_num)
      {
        // Leftover icons from an earlier, longer setup are hidden here.
        if (m_icon_list[i])
        {
          m_icon_list[i].gameObject.SetActive(false);
        }
        continue;
      }

      // アイコン
      AchieveInfo info = m_achieve_info_array[i];
      MenuAchieveIcon achieve_icon = m_icon_list[i];

      // 生成
      if (achieve_icon == null)
      {
        achieve_icon = Instantiate(m_achieve_icon_prefab) as MenuAchieveIcon;
      }

      // 設定
      MenuAchieveIcon.IconInfo achieve_info = new MenuAchieveIcon.IconInfo();
      GDSAchieveConfig.Achievement achieve_data = GameDataCommon.AchieveConfig.SearchAchievement(info.id);
      uint _icon_id = info.id;
      if (achieve_data != null)
      {
        bool _is_need_add_id = (achieve_data.icon_view == GDSAchieveConfig.ACHIEVE_ICON_VIEW.ALL_DETAIL);
        // For ALL_DETAIL achievements the icon id is shifted by detail_id / 10 - 1, so id 100 with
        // detail_id 30 uses icon 102.
        _icon_id = _is_need_add_id ? info.id +  (info.detail_id / 10 - 1) : info.id;
      }
      achieve_info.id = _icon_id;
      achieve_info.frame_rank = info.frame_rank;
      achieve_info.now_param = info.now_param;
      achieve_info.max_param = info.next_param;
      achieve_info.is_show_check = info.is_show_check;
      achieve_info.is_button = true;
      // An entry with id 0 is shown as an empty slot.
      achieve_info.is_non_icon = (info.id == 0);
      achieve_icon.Setup(achieve_info);

      // 座標指定
      Common.Utility.ResetTransform(achieve_icon.transform, m_object_root.transform);
      // Odd panel indexes shift the row by 77.5 and icons are 150 apart, so icon 2 on panel 1 sits
      // at x = 75 + 77.5 + 300 = 452.5, y = -60.
      achieve_icon.transform.localPosition = INIT_ICON_POS + new Vector3(77.5f,0f) * icon_interval + new Vector3(150f, 0f) * i;

      // アイコン配列 
      m_icon_list[i] = achieve_icon;

      // 有効化
      m_icon_list[i].gameObject.SetActive(true);
      if (CallbackMenuEventSet != null) {
        // The callback receives each icon's object with the achievement id, not the adjusted icon
        // id.
        CallbackMenuEventSet(achieve_icon.gameObject, (int)info.id);
      }
    }
  }
}
