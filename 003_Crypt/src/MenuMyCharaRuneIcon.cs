/*
 * Shows one rune entry in a menu list: a numbered window with a texture-loaded rune icon, an MP
 * cost label, a name label, blank and lock markers, and a drag handle. Start records the drag base
 * position and caches the shader. UpdateParamator then looks the rune up by item id, requests its
 * icon texture, builds a sprite under the icon parent and fills the labels. SetHide and SetUseText
 * switch parts on and off afterwards. Only one texture request is held at a time, in m_ui_ctx, and
 * OnDestroy releases it.
 */
using UnityEngine;

//====================================================================================
// マイルーンアイコンクラス
//====================================================================================
public class MenuMyCharaRuneIcon : MonoBehaviour
{
    public enum Mode
    {
        EquipRune,
        EquipAbility,

        Rune,
        Ability
    }

    // ----------------------------------------------------------------------------

    [SerializeField] private UIPanel m_Panel;
    public UIPanel Panel { get { return m_Panel; } }
    [SerializeField] private MenuThrowContents m_Throw;
    public MenuThrowContents ThrowContents { get { return m_Throw; } }
    [SerializeField] private UISprite m_SpriteWindow;
    public UISprite SpriteWindow { get { return m_SpriteWindow; } }
    [SerializeField] private UILabelGradation m_LabelNo;
    public UILabelGradation LabelNo { get { return m_LabelNo; } }

    [SerializeField] private UISprite m_IconBlank;
    public UISprite IconBlank { get { return m_IconBlank; } }
    [SerializeField] private GameObject m_IconParent;
    public GameObject IconParent { get { return m_IconParent; } }

    [SerializeField] private UILabelGradation m_LabelMpNum;
    public UILabelGradation LabelMpNum { get { return m_LabelMpNum; } }
    [SerializeField] private UILabelGradation m_LabelName;
    public UILabelGradation LabelName { get { return m_LabelName; } }
    [SerializeField] private UISprite m_SpriteLock;
    public UISprite SpriteLock { get { return m_SpriteLock; } }
    [SerializeField] private UILabelGradation m_LabelLockNum;
    public UILabelGradation LabelLockNum { get { return m_LabelLockNum; } }

    /// <summary>
    /// Handle of the icon texture request currently displayed; replaced on every successful
    /// UpdateParamator and null when nothing has been loaded or after release.
    /// </summary>
    private TexUICtx m_ui_ctx;
    /// <summary>
    /// Found once in Start, so the sprite built in UpdateParamator gets this shader only if Start
    /// has already run.
    /// </summary>
    private Shader m_use_shader;

    // ----------------------------------------------------------------------------

    //----------------------------------------------------------------------------
    /**
     *  初期化
     */
    //----------------------------------------------------------------------------
    private void Start()
    {
        // Captures the current position as the drag handle's resting position before any drag can
        // start.
        m_Throw.UpdateDraggingBasePos();
        m_use_shader = ShaderBank.Find("Unlit/Transparent Colored");
    }

    //----------------------------------------------------------------------------
    /**
     *	@brief  解放
     */
    //-----------------------------------------------------------------------------
    private void OnDestroy()
    {
        // テクスチャ解放
        if (m_ui_ctx != null)
        {
            // Clearing the field after unloading keeps a second release from reaching the same
            // request.
            TextureUIHelper.UnloadRequestTexture(m_ui_ctx);
            m_ui_ctx = null;
        }
    }

    //----------------------------------------------------------------------------
    /**
     *	インデックスセット
     */
    //-----------------------------------------------------------------------------
    public void SetIndex(int _idx)
    {
        // The object name is the index padded to three digits (7 becomes "007"), a form that
        // int.Parse can read back.
        name = _idx.ToString("d3");
        // The number label is 1-based, so index 0 displays "1".
        m_LabelNo.text = (_idx + 1).ToString();
    }

    //----------------------------------------------------------------------------
    /**
     *	@brief  パラメータ更新
     */
    //-----------------------------------------------------------------------------
    public void UpdateParamator(Mode _mode, uint _item_id)
    {
        // When the id is not a rune this returns early and leaves the previous texture, sprite and
        // labels as they were.
        GDSItemConfig.RuneInfo rune = (GameDataManager.ItemConfig.SearchRune(_item_id));
        if (rune == null)
        {
            return;
        }

        // The icon id is zero-padded to nine digits, so an id of 42 gives
        // "Menu/Icon/itm000000042.png".
        string res_path = "Menu/Icon/" + "itm" + rune.GetIconID().ToString("d9") + ".png";

        // メモリ解放
        TexUICtx tmp = m_ui_ctx;

        // テクスチャのリクエストを開始する
        m_ui_ctx = TextureUIHelper.LoadRequestTexture(res_path);

        // メモリ解放
        if (tmp != null)
        {
            // The previous request is unloaded only after the new one has been issued.
            TextureUIHelper.UnloadRequestTexture(tmp);
        }

        // API呼び出しでNGUIオブジェクトを生成し、親としてしたオブジェクトにゲームオブジェクトを追加
        UISprite spr = TextureUIHelper.CreateRequestNGUIObject(m_ui_ctx, "Background", m_IconParent, Vector3.zero, m_use_shader, false);
        // スプライトの拡大率を調整(API呼び出し直後のスケールだと小さいので、調整に必要であれば呼び出し)
        spr.transform.localScale = new Vector3(108, 108, 1);          // ここは原寸で
        // Offsets the sprite by half its scale right and down; with the 108 scale above it lands
        // at (54, -54).
        spr.transform.localPosition = new Vector3(spr.transform.localScale.x * 0.5f, -spr.transform.localScale.y * 0.5f);     // ここスクリプトに入れないと、拡大すると変なところ基準に拡大されてしまうー

        // 別口使い回しのためコマンド情報から取り出す
        GDSBtlCmd.Data cmd_data = GameDataManager.BattleCommand.SearchBtlCmdData(rune.GetBtlCmd());

        // アイテム名
        m_LabelName.lineWidth = 132;
        // Wraps the name at 132 pixels, set just above, before the shared helper fills it from the
        // rune data.
        MenuUtil.SetupMenuItemLabel(m_LabelName, rune, 0, false);
        // The MP cost comes from the battle command linked to the rune, not from the rune record
        // itself.
        m_LabelMpNum.text = cmd_data.mpCost.ToString();

        // 初期値は非表示に
        m_IconBlank.gameObject.SetActive(false);
        // UpdateParamator always resets the blank sprite and both lock markers to hidden; callers
        // show them afterwards if needed.
        m_SpriteLock.gameObject.SetActive(false);
        m_LabelLockNum.gameObject.SetActive(false);
    }

    //----------------------------------------------------------------------------
    /**
     *	@brief  非表示にするかどうか
     */
    //-----------------------------------------------------------------------------
    public void SetHide(bool _is_hide)
    {
        // A hidden entry also stops accepting drags, so it cannot be picked up while invisible.
        m_Throw.IsEnableDragging = !_is_hide;

        // Every part below is active exactly when the entry is not hidden, including the markers
        // UpdateParamator turned off.
        m_IconBlank.gameObject.SetActive(!_is_hide);
        m_LabelMpNum.gameObject.SetActive(!_is_hide);
        m_SpriteLock.gameObject.SetActive(!_is_hide);
        m_LabelLockNum.gameObject.SetActive(!_is_hide);
        m_LabelName.gameObject.SetActive(!_is_hide);
    }

    //----------------------------------------------------------------------------
    /**
     *	@brief  製作画面下部新規で使用するテキストを表示するか
     */
    //-----------------------------------------------------------------------------
    public void SetUseText(bool _is_visible)
    {
        // SetHide receives the argument unchanged, so passing true hides the MP and lock parts and
        // disables dragging; the blank sprite and name are then forced on whatever the argument
        // was.
        SetHide(_is_visible);
        m_IconBlank.gameObject.SetActive(true);
        m_LabelName.gameObject.SetActive(true);

        m_LabelName.text = "追加する";
    }
}
