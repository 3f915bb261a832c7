/*
 * Runs the attack-fever sequence as a battle task. Begin disables commands but keeps movement
 * enabled, requests the line effect, clears special enemy modes and plays the fever voice on every
 * active character. Loop creates the effect once it has loaded. Whenever the wait timer has run
 * out, Loop issues a normal attack and changes the attacker after every third attack, until IsEnd
 * is set from outside. End restores the first attacker as the current character, hands control
 * back, drains the queued fever events and tells the effect to finish.
 */
using UnityEngine;

/// <summary>
///  アタックフィーバーのタスク
/// </summary>
public class BattleTaskAttackFever : BattleTask
{
    /// <summary>アタックフィーバーが終了しているか</summary>
    private bool m_isEnd = false;

    /// <summary>制限時間に達するまでで攻撃可能な回数</summary>
    private uint m_reserveAttackCount = 0;

    /// <summary>攻撃回数</summary>
    private uint m_attackCount = 0;

    /// <summary>キャラクターの交代予約</summary>
    private bool m_reserveCharaChange = false;

    /// <summary>一番最初のキャラ</summary>
    private byte m_currentCharaId = 0;

    /// <summary>現在のキャラ</summary>
    private byte m_nowCharaId = 0;

    /// <summary>指定した間隔を開ける</summary>
    private float m_waitTime = 0.0f;

    /// <summary>メニューの親</summary>
    private GameObject m_menuObject = null;

    /// <summary>メニューのバトルメイン</summary>
    private MenuBattleMain m_main_menu = null;

    /// <summary>アタックエフェクト</summary>
    private GameObject m_effLine = null;

    /// <summary>エフェクト名</summary>
    private readonly string m_strEffLine = "eb001100";

    /// <summary>
    ///  コンストラクター
    /// </summary>
    public BattleTaskAttackFever(GameObject _menuParent, MenuBattleMain _main_menu)
        : base(TYPE.ATTACK_FEVER)
    {
        m_menuObject = _menuParent;
        m_main_menu = _main_menu;
    }

    /// <summary>
    /// Set from outside the task; once it is true, Loop returns true instead of issuing more
    /// attacks.
    /// </summary>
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
    /// The upper bound on the attacks Loop issues. It is read every frame, so raising it during the
    /// fever allows more attacks.
    /// </summary>
    public uint ReserveAttackCount
    {
        set
        {
            m_reserveAttackCount = value;
        }
        get
        {
            return m_reserveAttackCount;
        }
    }

    /// <summary>
    ///  アタックフィーバー開始
    /// </summary>
    protected override bool Begin()
    {
        //自動操作可能にし、コマンドは不可にする
        BattleManager.SetEnableMove(true);
        BattleManager.SetEnableCommand(false);

        // 現在のキャラクターID
        m_currentCharaId = BattleManager.GetCurrentCharaID();
        // The effect is only requested here; Loop creates it on the first frame the resource
        // reports as loaded.
        EffectManager.LoadResourceRequest(m_strEffLine, EffectManager.GROUP_ID.COMMAND_EFF);

        BattleManager.ClearAllSpcialEnemyActMode();
        BattleManager.ClearAllNoActSteff();

        m_main_menu.StartFeverEventIn();

        //ボイスを鳴らす
        BattleChara[] charas = BattleManager.GetActiveBattleCharaAll(false);
        if (charas != null)
        {
            foreach (BattleChara chara in charas)
            {
                chara.PlayBattleVoice(BattleChara.VoiceId.Fever, 0.5f);
            }
        }

        return true;
    }

    /// <summary>
    /// アタックフィーバー
    /// </summary>
    protected override bool Loop()
    {
        // アタックフィーバーが終了しているか
        if (IsEnd)
        {
            return true;
        }

        // アタックフィーバーのエフェクトを生成する
        if (m_effLine == null && EffectManager.IsLoadedResource(m_strEffLine))
        {
            // The null check above means the effect is created at most once, and not before the
            // requested resource has loaded.
            m_effLine = Object.Instantiate(EffectManager.GetResource(m_strEffLine)) as GameObject;
            if (m_effLine != null)
            {
                // 自分についている NGUI_Camera を使用する
                Camera menu_camera = m_menuObject.GetComponentInChildren<Camera>();
                // The effect is parented under the camera found in the menu hierarchy. It and
                // every child get that camera's layer, so the whole effect shares the menu
                // camera's layer.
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
            }
        }

        // A change reserved after the previous attack gets a frame of its own: the attacker moves
        // to the next character and no attack happens on this frame.
        if (m_reserveCharaChange)
        {
            m_nowCharaId = BattleManager.GetNextCharaId(m_nowCharaId, false);
            m_reserveCharaChange = false;
            return false;
        }

        // m_waitTime starts at 0, so the first check already passes.
        m_waitTime -= Time.deltaTime;
        if (m_waitTime <= 0.0f)
        {
            // 指定した回数を上限として、攻撃を行う
            if (m_attackCount < m_reserveAttackCount)
            {
                // The starting character is captured at the first attack rather than in Begin, and
                // End restores it.
                if (m_attackCount == 0)
                {
                    m_currentCharaId = BattleManager.GetCurrentCharaID();
                    m_nowCharaId = m_currentCharaId;
                }

                // 攻撃するキャラクターを設定
                BattleManager.SetCurrentCharaID(m_nowCharaId);

                // 通常攻撃命令
                BattleManager.CommandData fever_command = new BattleManager.CommandData()
                {
                    commandId = DEF_BTL_CMD_DEF.PLAYER_ATTACK,
                    targetIndex = -1,
                    forcePlayerIndex = BattleManager.GetCharaIndex(m_nowCharaId),
                };
                // forcePlayerIndex ties the command to the character whose turn it is in the
                // rotation.
                BattleManager.RunPlayerCommand(fever_command);
                m_attackCount++;

                // 3回行うとキャラクター入れ替え予約を入れる
                if (m_attackCount % 3 == 0)
                {
                    // Example with ReserveAttackCount 7: the first character makes attacks 1 to 3.
                    // The flag set after attack 3 moves to the next character for attacks 4 to 6,
                    // and the flag after attack 6 moves to a third character for attack 7. After
                    // that no more attacks happen, but Loop keeps returning false until IsEnd is
                    // set.
                    m_reserveCharaChange = true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// アタックフィーバー終了時
    /// </summary>
    protected override bool End()
    {
        BattleManager.SetAutoEnableMoveAndCommand(true);
        // Restoring the character captured at the first attack undoes the SetCurrentCharaID calls
        // made during the rotation.
        BattleManager.SetCurrentCharaID(m_currentCharaId);

        EffectManager.RemoveResource(m_strEffLine);

        // イベントを消化しきってしまう
        BattleManager.ClearAttackFeverEventList();

        if (m_effLine != null)
        {
            // DontRequireReceiver avoids an error when nothing on the effect handles these
            // messages. The effect object is not destroyed here.
            m_effLine.SendMessage("AutoDelete", SendMessageOptions.DontRequireReceiver);
            m_effLine.SendMessage("LoopEnd", SendMessageOptions.DontRequireReceiver);
        }
       
        return true;
    }
}
