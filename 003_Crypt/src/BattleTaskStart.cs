/// <summary>
/// Opens a battle. Begin runs the pre-battle save callback once and clears it. When the grand boss
/// phase is 0 or the start is skipped, it also runs the optional load callback once and loads the
/// menu from game data. It then starts the menu's 0.3 s start animation, fades the screen in and
/// plays the battle BGM. Loop waits for that animation to end. End sets the camera viewport to
/// Rect(0, 1 - heightRate, 1, heightRate), which is the top 65% of the screen with heightRate 0.65,
/// before BattleManager.StartBattlePlay.
/// </summary>
public class BattleTaskStart : BattleTask
{
	//----------------------------------------------------------------------
	// Public メソッド
	//----------------------------------------------------------------------
	public BattleTaskStart( MenuBattleMain _menu, UnityEngine.Camera _camera, float _heightRate, float _time, System.Action _dlg_begin, bool _skipStart, System.Action _dlg_begin_load = null ) : base( TYPE.START )
	{
		m_btlMenu = _menu;
		m_camera = _camera;
		m_heightRate = _heightRate;
		m_animeTime = _time;
		m_dlg_begin = _dlg_begin;
		m_dlg_begin_load = _dlg_begin_load;
		m_skipStart = _skipStart;
	}

	//----------------------------------------------------------------------
	// 内部処理
	//----------------------------------------------------------------------
	protected override bool Begin()
	{
		if (m_dlg_begin != null)
		{
			// バトル前セーブ
			m_dlg_begin();
			m_dlg_begin = null;
		}

		if (BattleManager.GetGrandBossPhase() == 0 || m_skipStart)
		{
			// 初期化
			if (m_dlg_begin_load != null)
			{
				m_dlg_begin_load();
				m_dlg_begin_load = null;
			}

			m_btlMenu.FromGameData();
		}

		// 下からスライド
		m_btlMenu.ShowAnimeBattleStart( 0.3f, null, m_skipStart );

		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Top);

		// BGM再生
		BattleManager.PlayBattleBGM();

		return true;
	}

	protected override bool Loop()
	{
		return m_btlMenu.IsEndAnimeBattleStart();
	}

	protected override bool End()
	{
		AspectCamera aspectCamera = m_camera.GetComponent<AspectCamera>();
		if (aspectCamera)
		{
			UnityEngine.Rect rect = new UnityEngine.Rect( 0.0f, 1.0f - m_heightRate, 1.0f, m_heightRate );
			aspectCamera.ViewPortRect = rect;
			aspectCamera.UpdateProjectionMatrix();
		}

		BattleManager.StartBattlePlay();
		return true;
	}

	//----------------------------------------------------------------------
	// 内部メンバ
	//----------------------------------------------------------------------
	protected UnityEngine.Camera m_camera;
	protected MenuBattleMain m_btlMenu;
	protected System.Action m_dlg_begin;
	protected System.Action m_dlg_begin_load;
	protected float m_heightRate = 0.65f;
	protected float m_animeTime = 0.3f;
	protected bool m_skipStart;
}
