/*
 * Shows one dungeon rank button: area name, minimum level, stamina cost, up to three quest marks,
 * a lock state, a clear sprite and a clear gauge with eight steps. Awake clones the popup tween
 * under the button and ties the clear node's SyncTransform to that clone. Setup then fills the
 * lock, background, labels and gauge from the rank data and state, and ends with UpdateColor.
 * SetLankLock, SetClearCount, PlayClear and PlayOpenArea animate later changes. PlayOpenArea
 * finishes by calling SetLankLock(false). UpdateColor treats a disabled background collider as
 * "locked" and grays the button.
 */
using UnityEngine;
using System.Collections;

public class DungeonLankButton : MonoBehaviour
{
    //-------------------------------------------------------------------------------------------------------
    // 参照
    //-------------------------------------------------------------------------------------------------------

    [SerializeField]
    private UILabelGradation m_LabelArea = null; // エリア
    [SerializeField]
    private UILabelGradation m_LabelPurpose = null; // 目的

    [SerializeField]
    private UILabelGradation m_LabelLvMin = null;	// Lv値
    [SerializeField]
    private UILabelGradation m_LabelStamina = null;	// スタミナ値
    [SerializeField]
    private UIImageButton m_BG = null;
    [SerializeField]
    private GameObject[] m_SpriteQuestNull = new GameObject[3];
    [SerializeField]
    private UISprite m_SpriteFlag = null;
    [SerializeField]
    private UISprite m_SpriteLock = null;
    [SerializeField]
    private GameObject m_ClearNull = null; // クリア時のnull
    [SerializeField]
    private UISprite m_ClearSprite = null; // クリア画像
    [SerializeField]
    private TweenPosition m_TweenPopup = null;
    [SerializeField]
    private UISprite m_ButtonSprite = null;

    [SerializeField]
    private UISprite[] m_TreasureIcons = null;
    [SerializeField]
    private UISprite m_ClearGageSprite = null;
    [SerializeField]
    private GameObject m_ClearGaugeRoot;
    [SerializeField]
    private MenuCommonButton m_CompleteButton = null;


    //-------------------------------------------------------------------------------------------------------
    // ランク種別
    //-------------------------------------------------------------------------------------------------------
    public enum Lock
    {
        /// <summary>
        /// Setup maps lock_type + 1 onto these values, so lock_type 0 gives Blue. The number is
        /// appended to "lock" to form the sprite name, so Blue gives "lock1".
        /// </summary>
        None = 0,			// ロックしていない
        Blue,				// 青ランク
        Red,				// 赤ランク
        White,              // 白ランク
        Black,              // 黒ランク
    }

    public Lock RankLock { get { return m_lock; } }

    public enum BG
    {
        /// <summary>
        /// The number is appended to "dug_route" to form the background sprite name, so Silver
        /// gives "dug_route3".
        /// </summary>
        Blue = 1,
        Red,
        Silver,
        Gold,
    }

    //-------------------------------------------------------------------------------------------------------
    // フラグ
    //-------------------------------------------------------------------------------------------------------
    [System.Flags]
    public enum Flag
    {
        None = 0x00,
        /// <summary>
        /// UpdateQuest tests Story before Quest, so Story takes the first mark slot when both are
        /// set.
        /// </summary>
        Quest = 0x01,
        Story = 0x02,
        QuestAndStory = Quest | Story,
    }

    //-------------------------------------------------------------------------------------------------------
    // 参照
    //-------------------------------------------------------------------------------------------------------
    private TweenPosition m_tween_popup = null;
    private Lock m_lock = Lock.None;
    private BG m_bg = BG.Red;  // 背景

    private const string BG_SPRITE_NAME = "dug_route";	// 背景の画像の名前
    private const string LOCK_SPRITE_NAME = "lock";		// ロック表示のスプライト名

    private static readonly Color DISABLE_COLOR = new Color(0.43f, 0.43f, 0.43f, 1.0f);			// ロック時の色

    public Vector3 Position
    {
        get
        {
            // This is the sum of the button's local position and the background's local offset.
            return transform.localPosition + m_BG.transform.localPosition;
        }
    }

    //-------------------------------------------------------------------------------------------------------
    // 初期化
    //-------------------------------------------------------------------------------------------------------
    private void Awake()
    {
        // A copy of the serialized tween is parented here with identity local position, rotation
        // and scale. PlayClear animates this copy.
        m_tween_popup = Instantiate(m_TweenPopup) as TweenPosition;
        m_tween_popup.transform.parent = transform;
        m_tween_popup.transform.localPosition = Vector3.zero;
        m_tween_popup.transform.localRotation = Quaternion.identity;
        m_tween_popup.transform.localScale = Vector3.one;

        SyncTransform sync = m_ClearNull.GetComponent<SyncTransform>();
        if (sync != null)
        {
            // The clear node follows the clone's position and scale, so the popup tween moves the
            // clear display.
            sync.SyncPosition = m_tween_popup.transform;
            sync.SyncScale = m_tween_popup.transform;
        }

        foreach (UITweener tweener in m_tween_popup.GetComponentsInChildren<UITweener>())
        {
            // All tweens under the clone are disabled so that nothing plays until PlayClear.
            tweener.enabled = false;
        }
    }

    private void OnDisable()
    {
    }

    public void Setup(GameObject _receiver, GDSDungeonConfig.Rank _rank_info, DungeonState.Rank _rank_state, Flag _flag, uint _map_id)
    {
        // ロック画像
        if (_rank_info == null)
        {
            // Missing rank info is treated as a blue lock on a blue background. The area label
            // then falls into the event text branch, and the rank id passed to UpdateQuest is 0.
            m_lock = Lock.Blue;
            m_bg = BG.Blue;
        }
        else
        {
            // With rank info, m_bg is not changed and keeps its current value, which is Red by
            // default or whatever SetBG set.
            m_lock = (Lock)(_rank_info.lock_type + 1);
        }

        // ランクロック状態に応じて、背景を設定
        if (m_BG)
        {
            // This builds the same sprite names as SetBG.
            string sprite_name = BG_SPRITE_NAME + ((int)m_bg).ToString();
            m_BG.normalSprite = sprite_name;
            m_BG.hoverSprite = sprite_name;
            m_BG.pressedSprite = sprite_name;
            m_BG.disabledSprite = sprite_name;

            if (m_BG.target)
            {
                m_BG.target.spriteName = sprite_name;
            }
        }
        UpdateQuest(_flag, _map_id, _rank_info != null ? _rank_info.id : (byte)0);

        // ロック画像
        if (m_SpriteLock)
        {
            if (m_lock != Lock.None)
            {
                m_SpriteLock.spriteName = LOCK_SPRITE_NAME + ((int)m_lock).ToString();

                // Disabling the collider blocks input and also makes UpdateColor gray the button.
                if (m_BG.collider)
                {
                    m_BG.collider.enabled = false;
                }
            }
            else
            {
                Common.Utility.SetActive(m_SpriteLock, false);
            }

            // ボタンのitemをリセット
            MenuCommonButton btn = m_BG.GetComponent<MenuCommonButton>();

            if (btn)
            {
                btn.Object = _receiver;
            }
        }

        // 結果を見る
        if (m_CompleteButton != null)
        {
            m_CompleteButton.Object = _receiver;
        }
        // エリア番号
        if (m_LabelArea)
        {
            // A special rank name takes precedence. If its text is empty, the label falls back to
            // the day-of-week, event or numbered format, in that order.
            string id = GDSDungeonConfig.Rank.GetRankSpecialNameId(_map_id, _rank_state.Id); // 特殊ランク
            string text = GameDataManager.SystemText.SearchTextString(id);

            if (string.IsNullOrEmpty(text))
            {
                if (_rank_info != null && _rank_info.day_of_week != GameDataCommon.DAY_OF_WEEK.NONE)
                {
                    // 曜日挑戦
                    string format = GameDataManager.SystemText.SearchTextString("dug_menu_rank_area_week", (int)_rank_info.day_of_week);
                    m_LabelArea.text = format;
                }
                else if (_rank_info == null || _rank_info.is_event == true)
                {
                    // 特別
                    string format = GameDataManager.SystemText.SearchTextString("dug_menu_rank_area_event");
                    m_LabelArea.text = format;
                }
                else
                {
                    // 通常
                    string format = GameDataManager.SystemText.SearchTextString("dug_menu_rank_area_num");
                    // The rank id fills the format's placeholder, so rank 3 gives the format text
                    // with 3 inserted.
                    m_LabelArea.text = string.Format(format, _rank_info.id);
                }
            }
            else
            {
                m_LabelArea.text = text;
            }
        }

        // Lv値
        if (m_LabelLvMin && _rank_info != null && _rank_info.lv_min > 0)
        {
            m_LabelLvMin.text = _rank_info.lv_min.ToString();
        }

        // スタミナ値
        if (m_LabelStamina && _rank_info != null)
        {
            m_LabelStamina.text = _rank_info.GetUseStamina(PlayDataManager.PlayerData.StatusCard).ToString();
        }

        // クリア数。設定
        SetClearCount(_rank_state.PerfClearCount, 0);

        UpdateColor();
    }

    //-------------------------------------------------------------------------------------------------------
    // クエスト表示の更新
    //-------------------------------------------------------------------------------------------------------
    public void UpdateQuest(Flag _flag, uint _dungeon_id, byte _rank_id)
    {
        // スプライトのアタッチがなければ、スルー
        if (m_SpriteQuestNull == null || m_SpriteQuestNull.Length < 3)
        {
            return;
        }

        // 無効にする
        foreach (GameObject obj in m_SpriteQuestNull)
        {
            Common.Utility.SetActive(obj, false);
        }

        // Marks fill slots in order: Story, then Quest, then the best balloon icon, with at most
        // three shown.
        int index = 0;

        // 優先順位に従って、有効
        if ((_flag & Flag.Story) != 0 && index < m_SpriteQuestNull.Length)
        {
            GameObject obj = m_SpriteQuestNull[index++];
            Common.Utility.SetActive(obj, true);
            SetQuestSprite(obj, "dug_mark_story");
        }

        if ((_flag & Flag.Quest) != 0 && index < m_SpriteQuestNull.Length)
        {
            GameObject obj = m_SpriteQuestNull[index++];
            Common.Utility.SetActive(obj, true);
            SetQuestSprite(obj, "dug_mark_quest");
        }

        GDSBalloonConfig.DungeonBalloon db = GameDataManager.BalloonConfig.SearchDungeonBalloonFromAttach(
                _dungeon_id, _rank_id);
        // No balloon entry, or no best icon, means no third mark.
        GDSBalloonConfig.DungeonIcon icon = db == null ? null : db.GetBestIcon();

        if (icon != null && index < m_SpriteQuestNull.Length)
        {
            GameObject obj = m_SpriteQuestNull[index++];
            Common.Utility.SetActive(obj, true);
            SetQuestSprite(obj, icon.icon_name);
        }
    }

    //-------------------------------------------------------------------------------------------------------
    // スプライトのアイコンをすべて統一
    //-------------------------------------------------------------------------------------------------------
    private void SetQuestSprite(GameObject _obj, string _sprite_name)
    {
        if (_obj == null)
        {
            return;
        }

        // The true argument includes inactive children, so hidden sprites get the name as well.
        UISprite[] sprites = _obj.GetComponentsInChildren<UISprite>(true);
        foreach (UISprite sprite in sprites)
        {
            sprite.spriteName = _sprite_name;
        }
    }

    //-------------------------------------------------------------------------------------------------------
    // 背景色の変更
    //-------------------------------------------------------------------------------------------------------
    public void SetBG(BG _bg)
    {
        m_bg = _bg;
        if (m_BG)
        {
            string sprite_name = BG_SPRITE_NAME + ((int)m_bg).ToString();
            m_BG.normalSprite = sprite_name;
            m_BG.hoverSprite = sprite_name;
            m_BG.pressedSprite = sprite_name;
            m_BG.disabledSprite = sprite_name;

            if (m_BG.target)
            {
                m_BG.target.spriteName = sprite_name;
            }
        }
    }

    //-------------------------------------------------------------------------------------------------------
    // クリア数。設定
    //-------------------------------------------------------------------------------------------------------
    public void SetClearCount(int _count, int _anime_type, System.Action<object> _OnFinish = null)
    {
        float prev = m_ClearGageSprite.fillAmount;
        // The count is clamped to 0 through 8 and divided by 8. For example, 3 clears give 0.375
        // and 10 clears give 1.0.
        float to = Mathf.Clamp(_count, 0, 8) / 8.0f;

        // Type 1 animates the fill with 0.75 passed as the time. Type 2 fades and pulses the gauge
        // and then snaps it. Any other value sets it at once.
        if (_anime_type == 1)
        {
            float skip_rate = 1.0f; // スキップ時の倍率
            StartCoroutine(Common.Enumerator.TimeAnimation(
                            (object p, float r) =>
                            {

                                if (GameManager.IsSkippingControl())
                                {
                                    // Once skipping is detected, r is divided by 0.25. At r = 0.25
                                    // the clamped rate is already 1.0, so both the fill and the
                                    // end test below finish in a quarter of the time.
                                    skip_rate = 0.25f;
                                }

                                m_ClearGageSprite.fillAmount = Common.Math.LerpDec(prev, to, Mathf.Clamp01(r / skip_rate));

                                SoundUtil.PlaySE("se_dug_rank_count");
                            }, null, 0.75f, 0.0f, _OnFinish, delegate(object p, float r) {
                                return Mathf.Clamp01(r / skip_rate) >= 1.0f;
                            }));
        }
        else if (_anime_type == 2)
        {
            TweenAlpha tw_alpha = GameManager.AddComponentNoDuplication<TweenAlpha>(m_ClearGageSprite.gameObject);
            // The alpha goes from 1 to 0 over 0.5 seconds. On finish, alpha returns to 1 and the
            // fill jumps to the new value.
            tw_alpha.from = 1.0f;
            tw_alpha.to = 0.0f;
            tw_alpha.duration = 0.5f;
            tw_alpha.onFinished = delegate (UITweener tw)
            {
                m_ClearGageSprite.alpha = 1.0f;
                m_ClearGageSprite.fillAmount = to;
            };
            tw_alpha.enabled = true;
            tw_alpha.Reset();
            tw_alpha.Play(true);

            // The scale is captured before the tween grows it by 10%, so it can be restored
            // exactly on finish.
            Vector3 base_scale = m_ClearGageSprite.transform.localScale;
            TweenScale tw_scale = GameManager.AddComponentNoDuplication<TweenScale>(m_ClearGageSprite.gameObject);
            tw_scale.from = base_scale;
            tw_scale.to = base_scale * 1.1f;
            tw_scale.duration = 0.5f;
            tw_scale.onFinished = delegate (UITweener tw)
            {
                m_ClearGageSprite.transform.localScale = base_scale;
            };
            tw_scale.enabled = true;
            tw_scale.Reset();
            tw_scale.Play(true);
        }
        else
        {                // 即時反映

            m_ClearGageSprite.fillAmount = to;
        }
    }

    //-------------------------------------------------------------------------------------------------------
    // ロック
    //-------------------------------------------------------------------------------------------------------
    public void SetLankLock(bool _is_lock)
    {
        if (_is_lock)
        {
            Common.Utility.SetActive(m_SpriteLock, true);
            // The sprite uses the lock type stored by Setup.
            m_SpriteLock.spriteName = LOCK_SPRITE_NAME + ((int)RankLock).ToString();

            Common.Utility.SetActive(m_ClearGaugeRoot, false);

            // Unlike Setup, this branch and the next one do not null-check m_SpriteLock, m_BG or
            // m_CompleteButton and their colliders, so all of these must be assigned.
            m_BG.collider.enabled = false;
            m_CompleteButton.collider.enabled = false;
        }
        else
        {
            Common.Utility.SetActive(m_SpriteLock, false);

            Common.Utility.SetActive(m_ClearGaugeRoot, true);

            m_BG.collider.enabled = true;
            m_CompleteButton.collider.enabled = true;
        }

        UpdateColor();
    }

    //-------------------------------------------------------------------------------------------------------
    // クリアしているか否か
    //-------------------------------------------------------------------------------------------------------
    public void SetClear(bool _is_clear)
    {
        // This sets only alpha. PlayOpenArea checks whether the clear sprite's GameObject is
        // active, which is separate from this.
        m_ClearSprite.alpha = (_is_clear == true) ? 1.0f : 0.0f;
    }

    //-------------------------------------------------------------------------------------------------------
    // クリアの演出
    //-------------------------------------------------------------------------------------------------------
    public void PlayClear(UITweener.OnFinished _finishFunc = null)
    {
        TweenPosition tween_pos = m_tween_popup;
        // The cloned popup object must carry a TweenScale, because it is used here without a null
        // check.
        TweenScale tween_scale = m_tween_popup.gameObject.GetComponent<TweenScale>();

        tween_pos.Reset();
        tween_scale.Reset();
        m_ClearSprite.alpha = 1.0f;

        if (GameManager.IsSkippingControl())
        {
            // When skipping, both tweens get a quarter of their current duration.
            tween_pos.duration *= 0.25f;
            tween_scale.duration *= 0.25f;
        }

        tween_pos.Play(true);
        tween_scale.Play(true);

        if (_finishFunc != null)
        {
            // The callback is attached to the scale tween only, and only when one is given.
            tween_scale.onFinished = _finishFunc;
        }
    }

    //-------------------------------------------------------------------------------------------------------
    // 解除の演出
    //-------------------------------------------------------------------------------------------------------
    public IEnumerator PlayOpenArea()
    {
        bool isClearActive = false;

        // クリア演出
        if (m_ClearSprite.gameObject.activeSelf)
        {
            isClearActive = true;
            // The clear sprite is hidden during the effect and shown again at the end if it was
            // active before.
            Common.Utility.SetActive(m_ClearSprite, false);
        }

        EffectManager.LoadResourceRequest("eo002100", EffectManager.GROUP_ID.NONE);

        // 白くする
        while (EffectManager.IsLoadedResource("eo002100") == false)
        {
            yield return null;
        }

        StartCoroutine(Common.Enumerator.DelayCall(
            delegate ()
            {
                // DisabledColorの白を背景の非アクティブ色に設定。
                UpdateColor(0.0f);
                m_SpriteLock.alpha = 0.0f;
            }, 0.25f));

        StartCoroutine(Common.Enumerator.DelayCall(
            delegate ()
            {
                // ゲージ演出
                Common.Utility.SetActive(m_ClearGaugeRoot, true);
            }, 0.75f));

        // 再生
        GameObject effect = EffectManager.CreateGameObject("eo002100", default(Vector3), default(Quaternion), default(Vector3));
        effect.transform.parent = transform;
        // The effect sits at the background's position, offset by -100 on z.
        effect.transform.localPosition = m_BG.transform.localPosition + new Vector3(0.0f, 0.0f, -100.0f);
        effect.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
        effect.transform.localScale = Vector3.one * 360.0f;

        foreach (Transform trans in gameObject.GetComponentsInChildren<Transform>())
        {
            // Every child, including the new effect, is moved to this button's layer so that it
            // renders with the button.
            trans.gameObject.layer = gameObject.layer;
        }

        effect.SendMessage("AutoDelete");

        // 待ち
        while (effect)
        {
            yield return null;
        }

        // 開放完了
        EffectManager.RemoveResource("eo002100");
        // This hides the lock, shows the gauge, enables both colliders and recolors the button.
        SetLankLock(false);

        // クリア演出を元に戻す
        if (isClearActive)
        {
            Common.Utility.SetActive(m_ClearSprite, true);
        }
    }

    private Color32 GetColor(BG _bg)
    {
        // Every case returns opaque white, so the area label currently ends up the same color as
        // the button.
        switch (_bg)
        {
            case BG.Blue:
                {
                    return new Color32(255, 255, 255, 255);
                }
            case BG.Red:
                {
                    return new Color32(255, 255, 255, 255);
                }
            case BG.Silver:
                {
                    return new Color32(255, 255, 255, 255);
                }
            case BG.Gold:
                {
                    return new Color32(255, 255, 255, 255);
                }
            default:
                {
                    return new Color32(255, 255, 255, 255);
                }
        }
    }

    private void UpdateColor(float _rate = 1.0f)
    {
        Color color = Color.white;
        // A disabled collider is the locked state. _rate blends from white (0) to the disable
        // color (1).
        if (!m_BG.collider.enabled)
        {
            color = Color.Lerp(Color.white, DISABLE_COLOR, _rate);
        }

        m_ButtonSprite.color = color;
        m_LabelArea.color = color * GetColor(m_bg);

        // Multiplying by black makes RGB zero in every state, so these labels stay black with the
        // alpha taken from color.
        m_LabelLvMin.color = color * Color.black;
        m_LabelStamina.color = color * Color.black;
    }
}
