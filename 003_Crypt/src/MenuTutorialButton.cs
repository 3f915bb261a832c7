/*
 * Runs the tutorial button window on its own Coroutiner, stepped from Update. Show keeps the panel
 * hidden for one frame, plays animation index 0 on the button and the background, waits for a
 * click, plays index 1, then destroys its own GameObject. IsShow, IsClicked and IsAborted report
 * its progress, and MenuTutorial polls them and sets the last two from outside.
 */
using UnityEngine;

/// <summary>
/// チュートリアルボタンのウィンドウ.
/// </summary>
public class MenuTutorialButton : MonoBehaviour
{
	[SerializeField] private UIPanel		m_Panel;
	[SerializeField] private GameObject		m_Button;
	[SerializeField] private GameObject		m_BackGround;

	private Coroutiner m_coroutiner = new Coroutiner();

	/// <summary>
	/// 表示中か判定.
	/// </summary>
	public bool IsShow { get; set; }

	/// <summary>
	/// 通知コメントがクリックされたか.
	/// </summary>
	public bool IsClicked { get; set; }

	/// <summary>
	/// 強制終了かどうか確認する.
	/// </summary>
	public bool IsAborted { get; set; }

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Reset()
	{
		IsShow = false;
		IsClicked = false;
		IsAborted = false;
	}

	/// <summary>
	/// 表示処理開始.
	/// </summary>
	public void ShowByMyself()
	{
		m_coroutiner.StartChildImmediate(Show(), null);
	}

	/// <summary>
	/// 表示処理.
	/// </summary>
	public System.Collections.IEnumerator Show()
	{
		GameManager.DisableUIControl();
		this.gameObject.SetActive( true );

		IsShow = true;
		// The panel stays hidden for the first frame after activation, then becomes visible.
		m_Panel.alpha = 0.0f;

		yield return null;

		m_Panel.alpha = 1.0f;

		// アニメを0番目で再生する
		bool is_end = false;
		MenuCommonAnimation canm = m_Button.GetComponent<MenuCommonAnimation>();
		MenuCommonAnimation canm2 = m_BackGround.GetComponent<MenuCommonAnimation>();
		if (canm != null && canm2 != null)
		{
			canm.PlayListIndex = 0;
			// Both animations share one is_end, so the wait ends as soon as either one completes.
			canm.OnCompeteFunc = () => { is_end = true; };
			canm.RunTween();

			canm2.PlayListIndex = 0;
			canm2.OnCompeteFunc = () => { is_end = true; };
			canm2.RunTween();

			while (!is_end)
			{
				yield return null;
			}
		}

		UICamera cm = null;
		cm = this.gameObject.GetComponentInChildren<UICamera>();
		// UI control returns after the entry animation so the button can be clicked. In a battle
		// scene the battle is paused until the click.
		GameManager.EnableUIControl();
		// シーンがバトルの場合
		if( SceneManager.Instance.NowSceneState != null )
		{
			if( SceneManager.Instance.NowSceneState.SceneName() == "Battle" || SceneManager.Instance.NowSceneState.SceneName() == "BattleLoop_Battle" )
			{
				BattleManager.OnPause( true );
			}
		}

		// The loop ends on OnButtonClick or when HideTutorialText sets IsClicked. The child
		// UICamera is re-enabled each frame if it was disabled.
		while (!IsClicked)
		{
			if (cm != null)
			{
				if (!cm.enabled)
				{
					cm.enabled = true;
				}
			}
		    
			yield return null;
		}
        
		// シーンがバトルの場合
		if( SceneManager.Instance.NowSceneState != null )
		{
			if( SceneManager.Instance.NowSceneState.SceneName() == "Battle" || SceneManager.Instance.NowSceneState.SceneName() == "BattleLoop_Battle" )
			{
				BattleManager.OnPause( false );
			}
		}

		// アニメを1番目で再生する
		is_end = false;
		if (canm != null && canm2 != null)
		{
			canm.PlayListIndex = 1;
			canm.OnCompeteFunc = () => { is_end = true; };
			canm.RunTween();

			canm2.PlayListIndex = 1;
			canm2.OnCompeteFunc = () => { is_end = true; };
			canm2.RunTween();

			while (!is_end)
			{
				yield return null;
			}
		}

		IsShow = false;
		// After DestroyImmediate, MenuTutorial's stored reference compares equal to null, so the
		// next tutorial creates a new button.
		DestroyImmediate(this.gameObject);
	}

	/// <summary>
	/// Awake.
	/// </summary>
	private void Awake()
	{
		// Starts inactive with all three flags cleared; Show activates it.
		this.gameObject.SetActive( false );
		Reset();
	}

	/// <summary>
	/// Update.
	/// </summary>
	private void Update()
	{
        m_coroutiner.MoveNext();
	}

	/// <summary>
	/// ボタンクリック時の処理.
	/// </summary>
	private void OnButtonClick(GameObject _go)
	{
		// Sets only IsClicked. IsAborted stays false, so MenuTutorial goes on to show the pages.
		this.IsClicked = true;
	}
}
