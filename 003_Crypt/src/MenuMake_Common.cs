/*
 * Shows the crafting header shared by all submenus: the current submenu's title, the player's CP
 * and, for each of the four craft types, its level and whether it is unlocked. MenuMake calls
 * UpdateStatus after a submenu change or a puzzle, ChangeSubMenu when the submenu changes, and the
 * cancel fade methods to show or hide the cancel button.
 */
using UnityEngine;

/// <summary>
/// メニュー作成：コモン
/// </summary>
public class MenuMake_Common : MonoBehaviour
{
    #region SerializeField

    [SerializeField] private MenuMake m_manager = null;
    [SerializeField] private GameObject[] m_title = null;
    [SerializeField] private GameObject m_status = null;
    [SerializeField] private GameObject[] m_icon_bg = null;
    [SerializeField] private UISprite[] m_icon = null;
    [SerializeField] private UILabel[] m_level_label = null;
    [SerializeField] private UILabel[] m_level_num = null;
    [SerializeField] private UILabel	m_cp_cur = null;
    [SerializeField] private MenuCommonNumber m_cp_max = null;
    [SerializeField] private GameObject m_button_cancel = null;

    #endregion

    /// <summary>
    /// 開始時処理.
    /// </summary>
    private void Start()
    {

    }

    /// <summary>
    /// ステータス更新.
    /// </summary>
    public void UpdateStatus()
    {
        GDDCharaStatus param = PlayDataManager.PlayerData.PlayerStatus;
        if(param == null){ return; }

        m_cp_cur.text = param.MaxCp.ToString();
        m_cp_max.Number = param.MaxCp;
        m_cp_max.UpdateNumber(true);

        // Index i serves both as MakeType for the level and as MAKE_ITEM_ID index; locked types
        // get a translucent black icon and hidden level labels.
        for(int i = 0; i < (int)MenuMake.MakeSubMenu.Num; ++i)
        {
            int lv		= param.GetCreateLv((PuzzleManager.MakeType)i);
            bool is_use = MenuMake.IsMakeEnable(i);

            m_icon_bg[i].SetActive(is_use);
            m_level_label[i].gameObject.SetActive(is_use);
            m_level_num[i].gameObject.SetActive(is_use);
            m_icon[i].color = is_use ? Color.white : new Color(0.0f, 0.0f, 0.0f, 0.5f);
            m_level_num[i].text = lv.ToString();
        }
    }

    /// <summary>
    /// サブメニュー変更.
    /// </summary>
    /// <param name="_old">変更前.</param>
    /// <param name="_new">変更後.</param>
    public void ChangeSubMenu(MenuMake.MakeSubMenu _old, MenuMake.MakeSubMenu _new)
    {
        //レシピ検索の場合、分解のアイコンを使う
        if (m_manager.IsRecipeSearch) {
            // In recipe search the title at index Num, past the last submenu, is shown whatever
            // _new is.
            m_title[(int)_old].SetActive(false);
            m_title[(int)MenuMake.MakeSubMenu.Num].SetActive(true);
        } else {
            m_title[(int)_old].SetActive(false);
            m_title[(int)_new].SetActive(true);
        }

        // The status panel shows on every submenu except Top.
        m_status.SetActive(_new != MenuMake.MakeSubMenu.Top);
    }

    /// <summary>
    /// キャンセルボタンフェードイン.
    /// </summary>
    public void CancelButtonFadeIn()
    {
        // from is set after Begin so the 0.3-second fade always starts fully transparent, even
        // mid-tween.
        TweenAlphaChild tween = TweenAlphaChild.Begin(m_button_cancel, 0.3f, 1.0f);
        if(tween)
        {
			tween.from = 0.0f;
            tween.Play(true);
        }
    }

    /// <summary>
    /// キャンセルボタンフェードアウト.
    /// </summary>
    public void CancelButtonFadeOut()
    {
        // Likewise this fade always starts fully opaque.
        TweenAlphaChild tween = TweenAlphaChild.Begin(m_button_cancel, 0.3f, 0.0f);
        if(tween)
        {
			tween.from = 1.0f;
            tween.Play(true);
        }
    }
}
