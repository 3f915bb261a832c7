/*
 * Shows the battle's remaining time as two digit sprites. The counter activates itself with an
 * intro tween on the first SetTime call, shakes and ticks as seconds fall, and hides whenever the
 * battle menu is hidden or disabled.
 */
using UnityEngine;

public class BattleRemineTimeCount : MonoBehaviour
{
    [SerializeField]
    private UILabel m_text;

    [SerializeField]
    private UISprite m_number_10;

    [SerializeField]
    private UISprite m_number_1;

    private MenuCommonAnimation m_menu_animation;

    private Vector3 m_pos = new Vector3(515f, 558f);

    private float m_prev_time = 11f;

    private void Awake()
    {
        this.SetText("battle_remine_time_message");
    }

    private void LateUpdate()
    {
        // This path only hides the counter; a later SetTime call shows it again.
        if (MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleMenuAll) == MenuStateCtrl.MenuState.Hide || MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.BattleMenuAll) == MenuStateCtrl.MenuState.ShowButDisable)
        {
            if (base.gameObject.activeSelf)
            {
                base.gameObject.SetActive(false);
            }
        }
    }

    public void SetTime(int _remine_time)
    {
        if (!base.gameObject.activeSelf)
        {
            base.gameObject.SetActive(true);
            this.m_menu_animation = base.gameObject.GetComponent<MenuCommonAnimation>();
            this.m_menu_animation.PlayListIndex = 0;
            this.m_menu_animation.RunTween();
            this.SetText("battle_remine_time_message");
            // Grand boss phases before the last one use the phase message instead.
            if (BattleManager.IsGrandBossBattle() && BattleManager.GetGrandBossPhase() < BattleManager.GetGrandBossPhaseMaxNum() - 1)
            {
                this.SetText("battle_phase_remine_time_message");
            }
        }
        // m_prev_time starts at 11, so the first shake comes at 10; each later shake needs a value
        // at least one below the last shaken one, as in 10, 9, 8.
        if (_remine_time <= 10f && this.m_prev_time - _remine_time >= 1f)
        {
            this.m_prev_time = _remine_time;
            base.GetComponent<MenuShake>().MoveDir = new Vector3(1f, -1f);
            base.GetComponent<MenuShake>().Play(this.m_pos, false, 3f, 0.4f, 10f, false);
        }
        // In grand boss battles the tick sound starts at 10 seconds; in other battles it plays on
        // any digit change.
        bool play_tick = BattleManager.IsGrandBossBattle() ? (_remine_time <= 10) : true;
        if (play_tick)
        {
            if (this.m_number_10.spriteName != "r_" + _remine_time / 10 || this.m_number_1.spriteName != "r_" + _remine_time % 10)
            {
                SoundManager.Play(SND_TYP.SE, 30106, 1f, 0f, 0f);
            }
        }
        // The tens and ones digits pick the sprites, so 37 gives r_3 and r_7.
        this.m_number_10.spriteName = "r_" + _remine_time / 10;
        this.m_number_1.spriteName = "r_" + _remine_time % 10;
    }

    public void SetText(string _id)
    {
        if (this.m_text != null)
        {
            this.m_text.text = GameDataManager.SystemText.SearchTextString(_id);
        }
    }
}
