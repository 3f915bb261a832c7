/*
 * Lays out one achievement slot from an IconInfo, either as an empty slot or as an icon with
 * frame, optional progress gauge, completion check, click collider and shadow. Sprite names are
 * built by putting the zero-padded id and frame rank into fixed name templates. Most optional
 * parts are null-checked, so a prefab can leave them unassigned. Each Setup call sets every part's
 * visibility again, so one instance can be reused for another achievement.
 */
using UnityEngine;

public class MenuAchieveIcon : MonoBehaviour
{
  public struct IconInfo
  {
    public uint id;
    public uint frame_rank;
    public int now_param;
    public int max_param;
    public bool is_show_check;
    public bool is_button;
    public bool is_non_icon;
  };

  [SerializeField] private UISprite m_achieve_icon;
  [SerializeField] private UISprite m_achieve_frame;
  [SerializeField] private GameObject m_achieve_check;
  [SerializeField] private MenuAchieveBar m_achieve_exp_bar;
  [SerializeField] private BoxCollider m_button_col;
  [SerializeField] private GameObject m_non_icon;

  [SerializeField] private UISprite m_icon_shadow;


  /// <summary>
  /// The six placeholder characters are replaced with the id as six digits, so id 12 gives the
  /// digits 000012.
  /// </summary>
  private readonly string BASE_ICON_SPRITE_NAME  = "ach######";
  /// <summary>
  /// The two placeholder characters take the frame rank as two digits, so rank 3 gives 03.
  /// </summary>
  private readonly string BASE_FRAME_SPRITE_NAME = "ach_flame##";

  /// <summary>
  /// The empty-slot layout is used only when is_non_icon is set and the prefab has an empty-slot
  /// object; otherwise the normal icon layout is used.
  /// </summary>
  public void Setup(IconInfo _info)
  {
    // 空白スロットはアイコンではないので別で設定
    if (m_non_icon && _info.is_non_icon)
    {
      // アイコン
      m_achieve_icon.gameObject.SetActive(false);

      // フレーム
      m_achieve_frame.gameObject.SetActive(false);

      // 実績バー
      m_achieve_exp_bar.gameObject.SetActive(false);

      // 完了チェック
      if (m_achieve_check)
      {
        m_achieve_check.SetActive(false);
      }

      // ボタンの開放
      if (m_button_col)
      {
        m_button_col.enabled = false;
      }

      // アイコンカゲ
      if ( m_icon_shadow )
      {
        m_icon_shadow.gameObject.SetActive( false );
      }


      // 空白スロット
      if (m_non_icon)
      {
        m_non_icon.SetActive(true);
      }
      // Returning here skips the sprite and gauge setup, so those keep whatever an earlier Setup
      // gave them while hidden.
      return;
    }

    // アイコン
    m_achieve_icon.gameObject.SetActive(true);
    m_achieve_frame.gameObject.SetActive(true);

    // 表示設定
    m_achieve_icon.spriteName = BASE_ICON_SPRITE_NAME.Replace("######", _info.id.ToString("000000"));
    m_achieve_frame.spriteName = BASE_FRAME_SPRITE_NAME.Replace("##", _info.frame_rank.ToString("00"));
    // アイコンカゲの設定
    if ( m_icon_shadow )
    {
      // The shadow reuses the frame's sprite name, so it always matches the frame shape for that
      // rank.
      m_icon_shadow.spriteName = BASE_FRAME_SPRITE_NAME.Replace("##", _info.frame_rank.ToString("00"));
    }

    // 実績バー
    if (m_achieve_exp_bar)
    {
      // ゲージを設定
      if (_info.max_param >= 0)
      {
        // A negative max_param hides the gauge, and zero or more shows it with now_param over
        // max_param.
        m_achieve_exp_bar.gameObject.SetActive(true);
        m_achieve_exp_bar.SetValue(_info.now_param, _info.max_param);
      }
      else
      {
        m_achieve_exp_bar.gameObject.SetActive(false);
      }
    }

    // 完了チェック
    if (m_achieve_check)
    {
      m_achieve_check.SetActive(_info.is_show_check);
    }

    // ボタン
    if (m_button_col)
    {
      m_button_col.enabled = _info.is_button;
    }

    // アイコンカゲの設定
    if ( m_icon_shadow )
    {
      // The shadow is tied to is_button, so it appears only on clickable icons.
      m_icon_shadow.gameObject.SetActive( _info.is_button );
    }

    // 空白スロット
    if (m_non_icon)
    {
      m_non_icon.SetActive(false);
    }
  }
}
