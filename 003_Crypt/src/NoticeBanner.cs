/*
 * Drives a one-line notice banner from a small state machine in Update. When idle it plays the
 * oldest queued once text, and otherwise the current base text. A base text stays up, scrolling in
 * a loop if wider than 640, until a once text is queued or a different base text is set; then it
 * fades out. A once text always scrolls across one time and is then removed from the queue. Static
 * methods change the base text directly or through a push/pop stack, queue once texts, and switch
 * the banner on or off with an optional history of earlier states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NoticeBanner : MonoBehaviour {

    #region SerializedField
    [SerializeField]
    UILabel     m_NoticeText;
    #endregion


    #region PRIVATE_VARIABLE
    /// <summary>
    /// The label drops in from this many units above its saved rest height.
    /// </summary>
    const   float       LABEL_ANIM_AMOUNT_Y = 24.0f;

    /// <summary>
    /// True only on the first instance, so Update does nothing on any other.
    /// </summary>
    bool                            m_IsInitialize;
    NoticeTextInfo                  m_BaseTextInfo;
    Stack<NoticeTextInfo>           m_BaseTextInfoStack;
    List<NoticeTextInfo>            m_OnceTextInfo;
    CoroutineTask                   m_Task;
    float                           m_LabelInitPosY;
    /// <summary>
    /// Set when SetBaseText receives a different text; it ends the current base loop so the new
    /// text is shown.
    /// </summary>
    bool                            m_IsChangeBaseText;
    PlayState                       m_PlayState;
    /// <summary>
    /// States saved by SwitchActive pushes, restored newest first by SwitchActiveLastState.
    /// </summary>
    List<bool>                      m_ActiveHistory;
    #endregion


    static  NoticeBanner            Instance = null;


    public struct NoticeTextInfo
    {
        public string   text;

        /// <summary>
        /// The key uses the index padded to three digits: MsgType.Town (7) looks up
        /// notice_msss_007.
        /// </summary>
        public NoticeTextInfo(int _idx)
        {
            text = GameDataManager.SystemText.SearchTextString("notice_msss_" + _idx.ToString("000"));
        }
    };
    /// <summary>
    /// Values with no number follow the one before: TownShop is 8 through TownMemory at 25, and
    /// Create is 55 through CreatePuzzle at 59.
    /// </summary>
    public enum MsgType
    {
        CharaMake= 5,
        LineTalk= 6,
        Town  = 7  ,
        TownShop   ,
        TownPlaza  ,
        TownBar    ,
        TownInn    ,
        TownUnion  ,
        TownHouse  ,
        TownInstitution,
        TownReward ,
        TownTurtle ,
        TownMushroom,
        TownAuction,
        TownOven   ,
        TownTribute,
        TownLot    ,
        TownCasino ,
        TownColosseum,
        TownRevival,
        TownMemory ,
        Field = 26,
        FieldHaunt = 27,
        FieldSearch = 28,
        FieldTravel,
        DungeonRank = 30,
        DungeonRoute,
        DungeonFloor,
        Pick        = 33,
        MainMenu    = 34,
        MainMenuRoyal = 35,
        MainMenuItem,
        MainMenuNote,
        MainMenuNoteMonster,
        MainMenuNoteLegend ,
        MainMenuFriend = 40,
        MainMenuFriendPresent,
        MainMenuFriendChat,
        MainMenuLetter,
        MainMenuFairy,
        MainMenuSetting,
        MyCharaMenu = 46,
        MyCharaEquip,
        MyCharaStatus,
        MyCharaRune,
        MyCharaParty,
        Purpose = 51,
        PurposeAchieve,
        PurposeTitle,
        PurposeQuest,
        Create = 55,
        CreateMake,
        CreateCompose,
        CreateMarge,
        CreatePuzzle,
    };
    /// <summary>
    /// Stop and Finish both let Update start the next text; PlayBase and PlayOnce mean a task is
    /// running.
    /// </summary>
    enum PlayState
    {
        Stop,
        PlayBase,
        PlayOnce,
        Finish,
    };



    void Awake()
    {
        // 初めは消しておく
        gameObject.SetActive(false);

        // The object is deactivated before this check, so duplicates are hidden too but set
        // nothing up.
        if (Instance != null)
        {
            // ここで終了
            return;
        }

        Instance = this;
        m_IsInitialize = true;

        // Base用のテキストを格納
        m_BaseTextInfo.text = "このアプリケーションは、【ワンダーフリック ver." + Version.SystemMajorVersion + "." + Version.SystemMinorVersion.ToString("d02") + Version.SystemExtVersion + " Rev." + Version.StringRevision + "】です。";

        m_BaseTextInfoStack = new Stack<NoticeTextInfo>();
        m_OnceTextInfo = new List<NoticeTextInfo>();

        m_ActiveHistory = new List<bool>();

        // 初期Y位置の保存
        m_LabelInitPosY = m_NoticeText.transform.localPosition.y;
    }

    void Update()
    {
        if (!m_IsInitialize)
        {
            return;
        }

        switch (m_PlayState)
        {
            case PlayState.Stop:
            case PlayState.Finish:
                // Queued once texts take priority over the base text.
                if (m_OnceTextInfo.Count > 0)
                {
                    // Once用のテキストが格納されている場合
                    m_PlayState = PlayState.PlayOnce;
                    m_Task = new CoroutineTask(ShowText(m_OnceTextInfo[0], false)).OnComplete(
                        x => {
                            // Only the finished item is removed, and always from the front, so
                            // once texts play in the order they were added.
                            m_OnceTextInfo.RemoveAt(0);
                            m_PlayState = PlayState.Finish;
                            m_Task = null;
                        });
                    StartCoroutine(m_Task);
                }
                else  {
                    // 格納されていない場合
                    m_PlayState = PlayState.PlayBase;
                    m_Task = new CoroutineTask(ShowText(m_BaseTextInfo, true)).OnComplete(
                        x => {
                            m_PlayState = PlayState.Finish;
                            m_Task = null;
                        });
                    StartCoroutine(m_Task);
                    m_IsChangeBaseText = false;
                }
                break;
        }
    }
            
    // ベースのテキストを格納する
    public static void PushBaseText(MsgType _type)
    {
        PushBaseText((int)_type);
    }
    public static void PushBaseText(int _idx)
    {
        PushBaseText(new NoticeTextInfo(_idx));
    }
    public static void PushBaseText(NoticeTextInfo _text_info)
    {
        // The current base text is saved before the new one is set, so PopBaseText can restore it.
        Instance.m_BaseTextInfoStack.Push(Instance.m_BaseTextInfo);
        SetBaseText(_text_info);
    }
	// ベースのテキストを前のものに戻す
	public static void PopBaseText()
    {
        // With nothing pushed, the base text stays as it is.
        if (Instance.m_BaseTextInfoStack.Count <= 0)
        {
            return;
        }

        SetBaseText(Instance.m_BaseTextInfoStack.Pop());
    }
    // ベースのテキストを変更する
    public static void SetBaseText(MsgType _type)
    {
        SetBaseText((int)_type);
    }
    public static void SetBaseText(int _idx)
    {
        SetBaseText(new NoticeTextInfo(_idx));
    }
    public static void SetBaseText(NoticeTextInfo _text_info)
    {
        if (Instance == null)
        {
            return;
        }

        // Setting the same text again raises no change flag, so the showing loop keeps running.
        if(string.Compare(Instance.m_BaseTextInfo.text, _text_info.text) != 0)
        {
            Instance.m_IsChangeBaseText = true;
        }

        // 書き換え
        Instance.m_BaseTextInfo = _text_info;
    }
    // SetOnceText. メッセージ流れている最中でもOnceを流したい場合はこっち
    public static void SetOnceText(NoticeTextInfo _text_info)
    {
        if (Instance == null)
        {
            return;
        }

        // A base text on screen ends its loop when it sees this entry; a once text already playing
        // finishes first.
        Instance.m_OnceTextInfo.Add(_text_info);
    }


    public static void SwitchActive(bool _is_on, bool _is_push=false, bool _is_no_history_clear=false)
    {
        if (Instance == null)
        {
            return;
        }

        // A push saves the current active state first; a plain call empties the history unless
        // told to keep it.
        if (_is_push)
        {
            Instance.m_ActiveHistory.Add(Instance.gameObject.activeSelf);
        }
        else if (Instance.m_ActiveHistory.Count > 0 && !_is_no_history_clear)
        {
            Instance.m_ActiveHistory.Clear();
        }

        if (_is_on)
        {
            if (!Instance.gameObject.activeSelf)
            {
                Instance.gameObject.SetActive(true);
            }
        }
        else
        {
            if (Instance.gameObject.activeSelf)
            {
                // Hiding clears the label and resets the state to Stop. Deactivation stops the
                // running coroutine, so its completion callback never runs and an unfinished once
                // text stays queued to play again.
                Instance.m_NoticeText.alpha = 0;
                Instance.m_PlayState = PlayState.Stop;
                Instance.gameObject.SetActive(false);
            }
        }
    }
    public static void SwitchActiveLastState()
    {
        if (Instance == null)
        {
            return;
        }

        // Applies and drops only the newest entry without clearing the rest; history [true, false]
        // switches the banner off and leaves [true].
        int last_idx = Instance.m_ActiveHistory.Count - 1;
        if (last_idx < 0)
        {
            return;
        }

        bool is_on = Instance.m_ActiveHistory[last_idx];
        SwitchActive(is_on, false, true);
        Instance.m_ActiveHistory.RemoveAt(last_idx);
    }


    IEnumerator ShowText(NoticeTextInfo _text_info, bool _is_base)
    {
        m_NoticeText.alpha = 0.0f;

        // テキストの再設定
        m_NoticeText.text = _text_info.text;

        if(_is_base)
        {
            m_IsChangeBaseText = false;
        }

        yield return StartCoroutine(PlayInAnimation());

        float wait_start_time = 2.0f;
        bool is_need_marquee = false;

        // Displayed width is the label's relative size times its x scale; a base text over 640
        // wide scrolls, and shorter ones stay in place.
        float text_length = (float)m_NoticeText.relativeSize.x * m_NoticeText.transform.localScale.x;
        if (text_length > 640)
        {
            is_need_marquee = true;
        }
        if (!_is_base)
        {
            is_need_marquee = true;
        }

        // A once text loops until it has scrolled its full length; a base text loops until a once
        // text is queued or the base text changes.
        while ((!_is_base) || (m_OnceTextInfo.Count == 0 && !m_IsChangeBaseText))
        {
            yield return  null;

            if (wait_start_time > 0.0f)
            {
                wait_start_time -= Time.deltaTime;
            }
            else if (is_need_marquee)
            {
                // Scrolls 60 units per second after a 2-second pause; starting at x 0, a label 800
                // wide has moved its full length after about 13.3 seconds.
                m_NoticeText.transform.localPosition += new Vector3(-60.0f * Time.deltaTime, 0.0f, 0.0f);

                // 流れきった場合
                if (-m_NoticeText.transform.localPosition.x > text_length)
                {
                    if (!_is_base)
                    {
                        // once用はここで終了
                        break;
                    }
                    else
                    {
                        // A base text re-enters from x 640 and keeps looping.
                        m_NoticeText.transform.localPosition = new Vector3(640, m_NoticeText.transform.localPosition.y, m_NoticeText.transform.localPosition.z);
                        continue;
                    }
                }
            }
        }

        // Once texts skip the out animation because they have already scrolled past their length.
        if (_is_base)
        {
            yield return StartCoroutine(PlayOutAnimation());
        }
    }

    IEnumerator PlayInAnimation()
    {
        TweenAlpha  ta = GameManager.AddComponentNoDuplication<TweenAlpha>(m_NoticeText.gameObject);
        TweenPosition tp = GameManager.AddComponentNoDuplication<TweenPosition>(m_NoticeText.gameObject);
        ta.enabled = false;
        tp.enabled = false;

        ta.from = 0.0f;
        ta.to = 1.0f;
        tp.from = new Vector3(0, m_LabelInitPosY + LABEL_ANIM_AMOUNT_Y, tp.transform.localPosition.z);
        tp.to = new Vector3(0, m_LabelInitPosY, tp.transform.localPosition.z);
        ta.method = tp.method = UITweener.Method.EaseIn;
        ta.duration = tp.duration = 1.0f;

        ta.Reset();
        tp.Reset();

        ta.enabled = true;
        tp.enabled = true;

        // Counts down as each tween finishes; each callback removes itself so it is not called
        // again on a later run of that tween.
        int inanim_counter = 2;
        // 終了コールバック
        ta.onFinished = (x) => {
            inanim_counter--;
            ta.onFinished = null;
        };
        tp.onFinished = (x) => {
            inanim_counter--;
            tp.onFinished = null;
        };
        while (inanim_counter > 0)
        {
            yield return null;
        }
    }

    IEnumerator PlayOutAnimation()
    {
        TweenAlpha  ta = GameManager.AddComponentNoDuplication<TweenAlpha>(m_NoticeText.gameObject);
        ta.enabled = false;

        ta.from = 1.0f;
        ta.to = 0.0f;
        ta.method = UITweener.Method.EaseIn;
        ta.duration = 0.5f;

        ta.Reset();

        ta.enabled = true;

        int inanim_counter = 1;
        // 終了コールバック
        ta.onFinished = (x) => {
            inanim_counter--;
            ta.onFinished = null;
        };
        while (inanim_counter > 0)
        {
            yield return null;
        }
    }

}
