/*
 * Manages the battle panel that carries up to three enemy HP bars, damage popups and a skill-name
 * banner. The panel has a four-step open state. OpenPanel and ClosePanel slide the parent panel
 * between y 0 and y 56, and each starts only from Closed or Opened respectively. Per-enemy display
 * calls index into m_EnemyHPObject and skip out-of-range or empty slots. The banner runs on a
 * Coroutiner that Update advances once per frame, and closing the panel aborts it there.
 */
using UnityEngine;
using System.Collections;

//タイムラインの制御
public class MenuBattleTimeline : MonoBehaviour
{
    /// <summary>
    /// ENEMY_NUM sizes the progress, visibility and type arrays and bounds the loop in ClosePanel,
    /// so m_EnemyHPObject needs at least this many entries for ClosePanel.
    /// </summary>
    public const int ENEMY_NUM = 3;

    public enum Enemy
    {
        Zako,
        Boss,
    }

    private enum OpenState
    {
        Closed,
        Opening,
        Opened,
        Closing
    }

    [SerializeField]
    private GameObject m_ParentPanel;

    [SerializeField]
    private bool m_ClosePanelAtStart;

    [SerializeField]
    private GameObject[] m_EnemyIcon = new GameObject[ENEMY_NUM];
    [SerializeField]
    private GameObject[] m_EnemyHPObject;
    [SerializeField]
    private int m_EnemyMaxHP;
    [SerializeField]
    private int m_EnemyHP;

    [SerializeField]
    private bool m_ShowEnemyHP;

    [SerializeField]
    private bool m_update_enemy_hp;

    [SerializeField]
    private bool m_debug_enemy_hp;

    [SerializeField]
    private float[] m_EnemyIconProgress;

    [SerializeField]
    private bool[] m_EnemyIconShow;

    /// <summary>
    /// The state starts as Opened, so a close in Awake through m_ClosePanelAtStart is accepted, and
    /// OpenPanel does nothing until the panel has been closed.
    /// </summary>
    private OpenState m_open_state = OpenState.Opened;

    [SerializeField]
    private GameObject m_OriginalPopupObject;
    [SerializeField]
    private GameObject m_OriginalPopupPlObject;
    [SerializeField]
    private GameObject m_OriginalPopupPlRefObject;
    [SerializeField]
    private GameObject m_OriginalPopupPlRefMpObject;

    [SerializeField]
    private GameObject m_SkillPanel;
    private bool m_IsEndPopupSkillName;
    private int m_PopupSkillNameCoroutineID;
    public GameObject ParentPanel
    {
        get
        {
            return m_ParentPanel;
        }
    }

    public int EnemyMaxHP
    {
        get
        {
            return (m_EnemyMaxHP);
        }
    }

    public int EnemyHP
    {
        get
        {
            return (m_EnemyHP);
        }
    }

    public bool ShowEnemyHP
    {
        get
        {
            return (m_ShowEnemyHP);
        }
        set
        {
            m_ShowEnemyHP = value;
        }
    }

    public Enemy[] EnamyType { get; set; }

    private Coroutiner m_coroutine;


    void Awake()
    {
        m_coroutine = new Coroutiner();
        m_EnemyIconProgress = new float[ENEMY_NUM] { 0, 0, 0 };
        m_EnemyIconShow = new bool[ENEMY_NUM] { false, false, false };
        // Every EnamyType slot starts as Zako, the enum's first value. SetZeko on a fresh slot
        // therefore returns without touching its bar, while SetBOSS applies.
        EnamyType = new Enemy[ENEMY_NUM];
        m_ShowEnemyHP = false;

        foreach (var hp in m_EnemyHPObject) {
            if (hp == null) {
                continue;
            }
            // Bars are hidden by scaling to 0.01 rather than by deactivating, the same way
            // ClosePanel and UpdateEnemyHPShow hide them.
            hp.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        }

        if ( m_ClosePanelAtStart == true) {
            ClosePanel(true);
        }

        if (m_SkillPanel != null) {
            m_SkillPanel.transform.localScale = NGUIUtilPos.HideScale;
            m_SkillPanel.SetActive(false);
        }

    }

    // Update is called once per frame
    void Update()
    {
        m_coroutine.MoveNext();
    }

    //*** 敵の攻撃進行度のバー表示
    public void UpdateEnemyAttackProgress(int index, bool _flag, float _rate)
    {
    }

    //*** ボス設定
    public void SetBOSS(int _index, bool _is_grand_boss)
    {
        // Returning when the slot already has this type keeps the bar style from being applied
        // twice.
        if (EnamyType[_index] == Enemy.Boss) {
            return;
        }

        EnamyType[_index] = Enemy.Boss;

        EnemyHPBar hpbar = m_EnemyHPObject[_index].GetComponent<EnemyHPBar>();
        hpbar.SetBossBar(_is_grand_boss);
    }

    public void SetZeko(int _index)
    {
        if (EnamyType[_index] == Enemy.Zako) {
            return;
        }

        EnamyType[_index] = Enemy.Zako;

        EnemyHPBar hpbar = m_EnemyHPObject[_index].GetComponent<EnemyHPBar>();
        hpbar.SetZakoBar();

    }

    //*** 敵のHPバー表示
    public void UpdateEnemyHP(uint index, int hp, int max_hp, bool no_anime)
    {

        if (index >= m_EnemyHPObject.GetLength(0) || m_EnemyHPObject[index] == null) {
            return;
        }

        MenuCommonBar ref_bar = m_EnemyHPObject[index].GetComponent<MenuCommonBar>();

        // The single m_EnemyHP and m_EnemyMaxHP fields keep whichever enemy was updated last, and
        // the EnemyHP and EnemyMaxHP properties return those values.
        m_EnemyHP = hp;
        m_EnemyMaxHP = max_hp;

        ref_bar.SetValue(m_EnemyHP, m_EnemyMaxHP, no_anime);
        ref_bar.UpdateBar();
    }

    public void UpdatePhase(uint _index, int _phase)
    {
        if (_index >= m_EnemyHPObject.GetLength(0) || m_EnemyHPObject[_index] == null) {
            return;
        }

        EnemyHPBar ref_bar = m_EnemyHPObject[_index].GetComponent<EnemyHPBar>();
        if (ref_bar.PhaseNameLabel != null) {
            // _phase counts from zero, so phase 0 is shown as 1. From 7 on, the final-phase text
            // replaces the label; _phase 7 would otherwise read 8.
            ref_bar.PhaseNameLabel.text = string.Format(GameDataManager.SystemText.SearchTextString("battle_telop_grand_boss_phase"), (_phase + 1));

            if (_phase >= 7) {
                ref_bar.PhaseNameLabel.text = GameDataManager.SystemText.SearchTextString("battle_telop_grand_boss_final_phase");
            }

        }
    }

    //*** 敵の状態異常表示
    public void UpdateEnemySteffFlg(uint index, ulong _steff_flg, uint _ver = 0)
    {
        if (index >= m_EnemyHPObject.GetLength(0) || m_EnemyHPObject[index] == null) {
            return;
        }

        EnemyHPBar ref_bar = m_EnemyHPObject[index].GetComponent<EnemyHPBar>();
        ref_bar.SetSteffFlg(_steff_flg, _ver);
    }

    //*** 敵の状態異常表示(矢印によるバージョン上げ)
    public void SetEnemySteffFlgVersion(uint index, ulong _steff_flg, uint _ver = 0)
    {
        if (index >= m_EnemyHPObject.GetLength(0) || m_EnemyHPObject[index] == null) {
            return;
        }

        EnemyHPBar ref_bar = m_EnemyHPObject[index].GetComponent<EnemyHPBar>();
        ref_bar.SetSteffFlgVersion(_steff_flg, _ver);
    }

    //*** 敵ネーム＆レベル表示

    public void UpdateEnemyNameLv(uint index, string _name, int _lv, LabelAtlas _label_atlas)
    {
        if (index >= m_EnemyHPObject.GetLength(0) || m_EnemyHPObject[index] == null) {
            return;
        }

        EnemyHPBar ref_bar = m_EnemyHPObject[index].GetComponent<EnemyHPBar>();
        ref_bar.SetEnemyNameLv(_name, _lv, _label_atlas);

    }

    //*** マルチ表示用 ***
    //***敵HP描画位置
    public void UpdateEnemyHPPosition(uint index, Vector2 pos)
    {

        if (index >= m_EnemyHPObject.GetLength(0) || m_EnemyHPObject[index] == null) {
            return;
        }

        GameObject ref_hpobj = m_EnemyHPObject[index];
        EnemyHPBar ref_hpbar = ref_hpobj.GetComponent<EnemyHPBar>();

        if ( EnamyType[index] == Enemy.Boss) {
            ref_hpobj.transform.localPosition = new Vector3(39f, -5f, ref_hpobj.transform.localPosition.z);
            // A boss bar is pinned at (39, -5) and ignores pos.
            return;
        }

        // まずY位置を求める
        float dist = -280.0f - pos.y;

        // 高さが一定以下な場合
        if (Mathf.Abs(dist) < 46.4f) {
            // Keeps bars out of a band around y -280. dist is -280 minus pos.y, and a bar within
            // 46.4 of the band's centre is pushed to its edge. For example, pos.y -260 gives dist
            // -20, so y becomes -233.6; pos.y -300 gives dist 20, so y becomes -326.4.
            if (dist < 0) {
                pos = new Vector2(pos.x, -233.6f);
            }
            else {
                pos = new Vector2(pos.x, -326.4f);
            }
        }

        // そしてX位置
        if (pos.x + ref_hpbar.Width > 640) {
            // x is clamped so the whole bar width fits within 0..640; x 600 with width 100 becomes
            // 540, and a negative x becomes 0.
            pos = new Vector2(640 - ref_hpbar.Width, pos.y);
        }
        else if (pos.x < 0) {
            pos = new Vector2(0.0f, pos.y);
        }

        ref_hpobj.transform.localPosition = pos;
    }

    public Vector2 GetEnemyHPPosition(int _index)
    {
        GameObject go = m_EnemyHPObject[_index];
        return new Vector2(go.transform.localPosition.x, go.transform.localPosition.y);
    }

    public void UpdateEnemyHPShow(uint index, bool is_show)
    {

        if (index >= m_EnemyHPObject.GetLength(0) || m_EnemyHPObject[index] == null) {
            return;
        }

        // A bar is shown only when requested and the panel is Opening or Opened. During Closing or
        // Closed it stays at the hidden scale even when is_show is true.
        GameObject ref_hpobj = m_EnemyHPObject[index];

        // クローズ状態時はバーを表示しない
        // オープン状態で表示指定がある場合は母艦バーを表示する
        if (is_show == true && (m_open_state == OpenState.Opened || m_open_state == OpenState.Opening)) {
            ref_hpobj.transform.localScale = new Vector3(1, 1, 1);
        }
        else {
            ref_hpobj.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        }
    }

    /// <summary>
    /// Opens only from Closed; calls while Opening, Opened or Closing are ignored, so a close must
    /// finish before the panel can reopen.
    /// </summary>
    public void OpenPanel(bool is_no_anime = false)
    {
        //  オープン中には入らない
        if (m_open_state != OpenState.Closed) {
            return;
        }

        if (is_no_anime == true) {
            m_open_state = OpenState.Opened;

            m_ParentPanel.transform.localPosition = new Vector3(0, 0, 0);
        }
        else {
            m_open_state = OpenState.Opening;

            // An existing TweenPosition is reused, and the state becomes Opened only in
            // onFinished, after the 0.3 s slide.
            TweenPosition tp = GameManager.AddComponentNoDuplication<TweenPosition>(m_ParentPanel);
            tp.method = UITweener.Method.EaseIn;
            tp.style = UITweener.Style.Once;
            tp.delay = 0.0f;
            tp.from = m_ParentPanel.transform.localPosition;
            tp.to = new Vector3(0, 0, 0);
            tp.duration = (is_no_anime == true) ? 0 : 0.3f;
            tp.Reset();
            tp.enabled = true;
            tp.onFinished = delegate(UITweener x) {
                m_open_state = OpenState.Opened;
            };
        }
    }

    public void ClosePanel(bool is_no_anime = false)
    {

        Debug.Log("Close Panel");
        // Every bar is hidden first, even when the state check below returns. Only an Opened panel
        // closes, so a panel still Opening keeps its position but loses its bars.
        for (int i = 0; i < ENEMY_NUM; i++) {
            m_EnemyHPObject[i].transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        }

        //  クローズ中には入らない
        if (m_open_state != OpenState.Opened) {
            return;
        }

        if (is_no_anime == true) {
            m_open_state = OpenState.Closed;
            m_ParentPanel.transform.localPosition = new Vector3(0, 56, 0);

            if (m_coroutine != null) {
                // Aborting the Coroutiner stops every coroutine started on it, such as the
                // skill-name banner.
                m_coroutine.AbortAll();
            }
        }
        else {
            m_open_state = OpenState.Closing;

            TweenPosition tp = GameManager.AddComponentNoDuplication<TweenPosition>(m_ParentPanel);
            tp.method = UITweener.Method.EaseIn;
            tp.style = UITweener.Style.Once;
            tp.delay = 0.0f;
            tp.from = m_ParentPanel.transform.localPosition;
            tp.to = new Vector3(0, 56, 0);
            tp.duration = (is_no_anime == true) ? 0 : 0.3f;
            tp.Reset();
            tp.enabled = true;
            tp.onFinished = delegate(UITweener x) {
                m_open_state = OpenState.Closed;

                // Coroutines are aborted only when the slide finishes, so a banner keeps running
                // through the 0.3 s Closing phase.
                m_coroutine.AbortAll();
            };
        }
    }

    public void StartPopupDamage(bool _is_enemy, uint _chara_index, bool _is_heal, int dmg, Vector2 pos, bool _is_critical = false, bool _mp_heal=false)
    {
        base.StartCoroutine(PopupDamege(_is_enemy, _chara_index, _is_heal, dmg, pos, _is_critical, _mp_heal));
    }

    private IEnumerator PopupDamege(bool _is_enemy, uint _chara_index, bool _is_heal, int dmg, Vector2 pos, bool _is_critical, bool _mp_heal)
    {

        // Picks the enemy popup for enemies, otherwise the heal or plain player popup; _mp_heal
        // overrides every other choice.
        GameObject go = (_is_enemy == true) ? m_OriginalPopupObject : ((_is_heal == true) ? m_OriginalPopupPlRefObject : m_OriginalPopupPlObject);
        go = (_mp_heal == true) ? m_OriginalPopupPlRefMpObject : go;
        GameObject clone = Instantiate(go) as GameObject;
        clone.transform.parent = m_OriginalPopupObject.transform.parent;
        // Enemy popups use the given pos. Player popups ignore it and sit at y -680 and x 107 plus
        // 213 per character index, so index 2 gives x 533.
        clone.transform.localPosition = (_is_enemy == true) ? new Vector3(pos.x, pos.y, 0f) : new Vector3(107f + 213f * _chara_index, -680f, 0f);
        clone.transform.localScale = new Vector3(1f, 1f, 1f);
        clone.SetActive(true);


        if (dmg >= 9999) {
            dmg = 9999;
        }

        MenuCommonNumber num_anime = clone.GetComponent<MenuCommonNumber>();
        num_anime.HideNumber = false;
        num_anime.Number = dmg;
        num_anime.UpdateNumber(false);
        num_anime.AnimeEventListener = base.gameObject;

        // MenuCommonNumberのStartが動く前にアニメーションに入らないように余分に待つ
        yield return null;
        num_anime.ExecuteAnimetion();
    }

    private void OnEndNumberAnime(GameObject go)
    {
        Destroy(go);
    }

    public void StartPopupSkillName(string _skill, float _show_time=3f, float _delay_time=0f)
    {
        // A banner that has not ended is aborted at once before the new one starts, so only one
        // skill name shows at a time. The new coroutine's id is kept for EndPopupSkillName.
        if (m_IsEndPopupSkillName == false) {
            EndPopupSkillName(true);
        }
        m_IsEndPopupSkillName = false;
        m_PopupSkillNameCoroutineID = m_coroutine.Start(PopupSkillName(_skill, _show_time, _delay_time), AbortPopupSkillName);
    }
    public void EndPopupSkillName(bool _is_no_anime)
    {
        // Without animation the banner coroutine is aborted. Otherwise the flag cuts any current
        // wait short, so the banner moves on to its shrink animation.
        if(_is_no_anime == true) {
            m_coroutine.Abort(m_PopupSkillNameCoroutineID);
        } else {
            m_IsEndPopupSkillName = true;
        }
    }
    private IEnumerator PopupSkillName(string _skill, float _show, float _delay)
    {
        if (m_SkillPanel == null)
            yield break; ;

        bool is_anime_end = false;

		yield return m_coroutine.StartChild(WaitForSecond(_delay));

        m_SkillPanel.SetActive(true);
        UILabel lbl = m_SkillPanel.GetComponentInChildren<UILabel>();
        lbl.text = _skill;
        // The banner grows from a sliver of x scale to full width in 0.1 s, stays for _show
        // seconds, then shrinks back in 0.1 s.
        m_SkillPanel.transform.localPosition = new Vector3(320.0f, -77.0f, -10.0f);
        TweenScale ts = m_SkillPanel.GetComponent<TweenScale>();
        ts.enabled = false;
        ts.from = new Vector3(0.001f, 1.0f, 1.0f);
        ts.to = new Vector3(1.0f, 1.0f, 1.0f);
        ts.duration = 0.1f;
        ts.Reset();
        ts.enabled = true;
        ts.onFinished = delegate(UITweener x) {
            is_anime_end = true;
        };
        yield return m_coroutine.StartChild(WaitForSecond(_show));

        is_anime_end = false;
        ts.enabled = false;
        ts.from = new Vector3(1.0f, 1.0f, 1.0f);
        ts.to = new Vector3(0.001f, 1.0f, 1.0f);
        ts.duration = 0.1f;
        ts.Reset();
        ts.enabled = true;
        ts.onFinished = delegate (UITweener x) {
            is_anime_end = true;
            m_SkillPanel.SetActive(false);
        };

        while (is_anime_end == false) {
            yield return null;
        }

        m_SkillPanel.transform.localScale = NGUIUtilPos.HideScale;
    }

    private void AbortPopupSkillName()
    {
        // Passed to m_coroutine.Start with the banner coroutine; it hides the panel by scale,
        // stops its scale tween and deactivates it.
        m_SkillPanel.transform.localScale = NGUIUtilPos.HideScale;
        TweenScale ts = m_SkillPanel.GetComponent<TweenScale>();
        ts.enabled = false;
        m_SkillPanel.SetActive(false);
    }

    private IEnumerator WaitForSecond(float _time)
    {
        // Counts down by frame time, taking the current frame's delta first, so a time no longer
        // than one frame ends at once. The loop also ends early once m_IsEndPopupSkillName is set.
        _time -= Time.deltaTime;
        if (_time <= 0)
            yield break;

        do {
            yield return null;
            _time -= Time.deltaTime;
        } while (_time > 0 && m_IsEndPopupSkillName == false);
    }



}
