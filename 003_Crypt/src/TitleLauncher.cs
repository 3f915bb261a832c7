/*
 * Loads the title resources and requests the logo movie, then waits until the resources report
 * loaded. It then creates the title menu under this object's parent and hands the movie player to
 * its TitleScript. The title resources are unloaded when this object is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TitleLauncher : MonoBehaviour {
	private const string TITLE_MENU			= "TitleMenu";
	private const string TITLE_LOGO_MOVIE	= "WF_title_test";

	private GameObject m_TitleObject;

	// ロゴムービー管理用オブジェクト
	private MoviePlayer m_MoviePlayer;


	// Use this for initialization
	IEnumerator Start () {
		//ページインしてから戻ってけゲームが表示されるまで
		yield return StartCoroutine(LoadResourceAndWait());

		// ゲームシーン開始
		m_TitleObject = MenuResourceManager.CreateGameObject(TITLE_MENU);
		m_TitleObject.transform.parent = transform.parent;

		// メニュースクリプトにロゴムービー登録
		TitleScript title = m_TitleObject.GetComponentInChildren<TitleScript>();
		if (title)
		{
			// The menu receives the movie player so it can play the logo.
			title.TitleLogo = m_MoviePlayer;
		}

		yield break;

	}

	void OnDestroy()
	{
		// Releases the resources loaded in LoadResourceAndWait when the launcher goes away.
		SceneState_MenuResLoader.ResTitle.Unload();
	}

	#region Private Methods
	private IEnumerator LoadResourceAndWait()
	{
		//リソースロード
		SceneState_MenuResLoader.ResTitle.Load();

		// ロゴムービー読み込み
		m_MoviePlayer = MovieManager.LoadRequest(TITLE_LOGO_MOVIE, false, 0f);

		while (!SceneState_MenuResLoader.ResTitle.IsLoaded)
		{
			yield return null;
		}
		yield break;
	}
	#endregion
}
