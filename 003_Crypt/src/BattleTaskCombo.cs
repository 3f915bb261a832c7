/*
 * Runs the combo phase as a battle task. On its first call only, Begin disables movement and
 * commands, requests the line effect, clears guard modes and shows the combo tutorial text. Loop
 * places the effect under the menu's camera once it has loaded and plays a cue when the effect
 * appears. Otherwise Loop waits for IsEnd to be set from outside. End hides the tutorial text,
 * hands control back and tells the effect to finish.
 */
using UnityEngine;

/// <summary>
///  コンボのタスク
/// </summary>
public class BattleTaskCombo : BattleTask
{
    /// <summary>コンボが終了しているか</summary>
    private bool m_isEnd = false;

    /// <summary>一番最初のキャラ</summary>
    private byte m_nowCharaId = 0;

    /// <summary>指定した間隔を開ける</summary>
    private float m_waitTime = 0.0f;

    /// <summary>メニューの親</summary>
    private GameObject m_menuObject = null;

    /// <summary>メニューのバトルメイン</summary>
    private MenuBattleMain m_main_menu = null;

    /// <summary>アタックエフェクト</summary>
    private GameObject m_effLine = null;

    /// <summary>初回実行したか</summary>
    private bool m_isFirst = true;

    /// <summary>エフェクト名</summary>
    private readonly string m_strEffLine = "eb001100";

    /// <summary>
    ///  コンストラクター
    /// </summary>
    public BattleTaskCombo(GameObject _menuParent, MenuBattleMain _main_menu)
        : base(TYPE.COMBO)
    {
        m_menuObject = _menuParent;
        m_main_menu = _main_menu;
    }

    public bool IsEnd
    {
        set
        {
            m_isEnd = value;
        }
        get
        {
            return m_isEnd;
        }
    }

    /// <summary>
    ///  コンボ開始
    /// </summary>
    protected override bool Begin()
    {
        //初回だけ
        if (m_isFirst)
        {
            //自動操作不可にする
            BattleManager.SetEnableMove(false);
            BattleManager.SetEnableCommand(false);

            EffectManager.LoadResourceRequest(m_strEffLine, EffectManager.GROUP_ID.COMMAND_EFF);

            BattleManager.ClearAllGuardMode();
            BattleManager.ClearAllNoActSteff();

            MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.BTL_COMBO_MEDAL, 0.3f);
            
            // m_isFirst makes later Begin calls do nothing except return true, so the setup, the
            // resource request and the tutorial text are not repeated.
            m_isFirst = false;
        }
        return true;
    }

    /// <summary>
    /// コンボ
    /// </summary>
    protected override bool Loop()
    {
        // コンボが終了しているか
        if (IsEnd)
        {
            return true;
        }

        // コンボのエフェクトを生成する
        if (m_effLine == null && EffectManager.IsLoadedResource(m_strEffLine))
        {
            // This is the same setup as the attack-fever effect: the effect is created once after
            // the resource loads, parented to the menu camera, given its layer and put at a fixed
            // local pose. The sound cue is inside this one-time block, so it plays only when the
            // effect is created.
            m_effLine = Object.Instantiate(EffectManager.GetResource(m_strEffLine)) as GameObject;
            if (m_effLine != null)
            {
                // 自分についている NGUI_Camera を使用する
                Camera menu_camera = m_menuObject.GetComponentInChildren<Camera>();
                m_effLine.transform.parent = menu_camera.transform;

                int layer = menu_camera.gameObject.layer;
                m_effLine.layer = layer;

                // レイヤー設定
                Transform[] all_transform = m_effLine.GetComponentsInChildren<Transform>();
                foreach (Transform sub_transform in all_transform)
                {
                    sub_transform.gameObject.layer = layer;
                }

                m_effLine.transform.localPosition = new Vector3(0.0f, 200.0f, 100.0f);
                m_effLine.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                m_effLine.transform.localScale = new Vector3(90.0f, 90.0f, 1.0f);                

                // 「GO!」の合図
                SoundManager.Play(SND_TYP.BGM, 20291, 1.0f, 0f, 0f);
            }

        }

        // Returns false every frame until IsEnd is set, so the task never finishes on its own.
        return false;
    }

    /// <summary>
    /// コンボ終了時
    /// </summary>
    protected override bool End()
    {
        if (MenuTutorial.IsShowingTutorialText())
        {
            MenuTutorial.HideTutorialText();
        }

        // Unlike the attack fever, End does not change the current character, because this task
        // never sets it.
        BattleManager.SetAutoEnableMoveAndCommand(true);
        

        EffectManager.RemoveResource(m_strEffLine);

        if (m_effLine != null)
        {
            // The effect is only told to finish; DontRequireReceiver avoids an error when nothing
            // on the effect handles the message.
            m_effLine.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
            m_effLine.SendMessage("LoopEnd", SendMessageOptions.DontRequireReceiver);
        }

        return true;
    }
}
