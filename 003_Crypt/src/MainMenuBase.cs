using System.Collections;
using UnityEngine;

/// <summary>
/// バッグから開くメニューの基底.
/// MenuBug builds the menu and sets BugMenu, SceneRoot and MenuType; the menu shows itself with
/// FadeIn and closes itself with EndSubMenu (back to the previous menu or the field) or
/// EndMainMenu (the whole chain), which run MenuBug's closing coroutines on MainMenuRoot. They
/// run on GameManager, since MenuBug's root is hidden while the menu is shown. A menu
/// opened without MenuBug destroys its root when it ends, unless AutoDestroy is cleared.
/// </summary>
public class MainMenuBase : MenuManagerBase
{
	private bool m_auto_destroy = true;

	public MenuBug BugMenu { get; set; }

	/// <summary>
	/// メニューを開いたシーンのルート.
	/// </summary>
	public GameObject SceneRoot { get; set; }

	public MenuBug.Menu MenuType { get; set; }

	/// <summary>
	/// 終了時にメニューを破棄するか.
	/// </summary>
	public bool AutoDestroy { get { return m_auto_destroy; } set { m_auto_destroy = value; } }

	/// <summary>
	/// このメニューの一番上のオブジェクト (SceneRoot の下).
	/// </summary>
	public GameObject MainMenuRoot
	{
		get
		{
			Transform t = transform;
			while( t.parent != null && ( SceneRoot == null || t.parent.gameObject != SceneRoot ) )
			{
				t = t.parent;
			}
			return t.gameObject;
		}
	}

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
	}

	/// <summary>
	/// メニュー共通の毎フレーム処理. 派生メニューが Update から呼ぶ; 基底に残る共通処理は無い.
	/// </summary>
	protected void MainMenuUpdate()
	{
	}

	/// <summary>
	/// メニューを見せる. 画面のフェードインを待ち、操作を戻す.
	/// </summary>
	public IEnumerator FadeIn( bool _is_fade = true )
	{
		MenuFade.PlayFadeIn( true, _is_fade ? MenuFade.FadeTime : 0.0f, MenuFade.FadeDepth.Bottom );
		while( !MenuFade.IsFadeIn() )
		{
			yield return null;
		}
		GameManager.EnableUIControl();
	}

	/// <summary>
	/// このメニューを閉じて前のメニューへ戻る.
	/// </summary>
	public void EndSubMenu( bool is_fade, MenuFade.FadeDepth fade_depth )
	{
		if( BugMenu != null )
		{
			GameManager.Instance.StartCoroutine( BugMenu.EndSubMenu( MainMenuRoot, is_fade, fade_depth ) );
		}
		else if( m_auto_destroy )
		{
			Object.Destroy( MainMenuRoot );
		}
	}

	/// <summary>
	/// メニューをすべて閉じる.
	/// </summary>
	public void EndMainMenu()
	{
		if( BugMenu != null )
		{
			GameManager.Instance.StartCoroutine( BugMenu.EndMainMenu( MainMenuRoot ) );
		}
		else if( m_auto_destroy )
		{
			Object.Destroy( MainMenuRoot );
		}
	}
}
