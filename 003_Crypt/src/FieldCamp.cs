/*
 * A coroutine Start prepares the camp scene step by step. It waits for scene loading, makes sure
 * the main status and debug menus exist, and loads placeholder characters and a map when no main
 * character exists. Otherwise it waits for MainMapID and loads that map. It then switches to the
 * camp BGM and builds a FieldCampeScript, which OnEnable, OnDisable, Update and LateUpdate forward
 * to once it exists.
 */
using UnityEngine;
using System.Collections;
using System;

public class FieldCamp : MonoBehaviour {

	[SerializeField]private GameObject m_FieldCampRoot;
	[SerializeField]private GameObject m_FieldCampMenu;
	[SerializeField]private FieldCampCamera m_FieldCampCamera;
	
	private FieldCampeScript m_CampScript;

	private bool is_started = false;
	
	public FieldCampeScript CampScript{ get { return m_CampScript; } }
	public bool IsStarted { get{ return is_started; } }

	/// <summary>
	/// Read when Start picks its BGM handling and passed to the script, so it must be set before
	/// Start reaches those steps.
	/// </summary>
	private bool m_to_event_select = false;
	private	string m_map_name = string.Empty;
	public string MainMapID
	{
		get { return m_map_name; }
		set { m_map_name = value; }
	}
	public bool ToEventSelect
	{
		get { return m_to_event_select; }
		set { m_to_event_select = value; }
	}
	
	IEnumerator Start()
	{
		GameManager.DisableUIControl();
		
		SceneLauncher launcher = FindObjectOfType( typeof( SceneLauncher ) ) as SceneLauncher;
		if( launcher != null )
		{
			// Without a SceneLauncher in the scene, Start continues at once.
			while( !launcher.IsLoaded )
			{
				yield return null;
			}
		}

		// メインステータスがなければ生成
		if( MenuMainStatus.IsExistInstance == false )
		{
			MenuResourceManager.CreateGameObject( "MainStatus" );
		}
		else
		{
			// メインステータスがあれば有効化
			MenuMainStatus.EnableMenu();
		}

		// The resource is requested only when missing, then polled until loaded before the object
		// is created.
		if( MenuResourceManager.IsLoadedResource( "MenuBug" ) == false )
		{
			MenuResourceManager.LoadResource( "MenuBug", 0 );
		}
		while( MenuResourceManager.IsLoadedResource( "MenuBug" ) == false )
		{
			yield return null;
		}

		MenuBug bug = null;
		GameObject menu_obj = MenuResourceManager.CreateGameObject( "MenuBug" );
		if( menu_obj != null )
		{
			bug = menu_obj.GetComponent<MenuBug>();
			if( bug != null )
			{
				// The menu joins this object's parent; if creation fails, bug stays null and is
				// still passed to Setup.
				bug.transform.parent	= transform.parent;	
				bug.EnableSetting = MenuBug.EnableMenu.None;
			}
		}
		
		bool no_player = false;
		// Each character request adds one and its callback subtracts one, so the wait below ends
		// after all three callbacks.
		int loadNum = 0;
		if ( CharaManager.GetMainChara( 0 ) == null )
		{
			no_player = true;
			CharaManager.CreateMainChara(0, 0, false, 5, (g, b) =>
				{
					loadNum--;
				});
			loadNum++;
			CharaManager.CreateMainChara(1, 0, false, 6, (g, b) =>
				{
					loadNum--;
				});
			loadNum++;
			CharaManager.CreateMainChara(3, 0, false, 7, (g, b) =>
				{
					loadNum--;
				});
			loadNum++;

			// This path fixes the map name and creates or reactivates the main map without waiting
			// for it.
			m_map_name = "mf00010";

			if (MapManager.GetMainMap() == null)
			{
				MapManager.CreateMainMap(m_map_name, true);
			}
			else
			{
				MapManager.GetMainMap().SetActive(true);
			}
		}
		

		while (0 < loadNum)
		{
			yield return null;
		}

		// IsStarted becomes true before any map loading or BGM change in the player path.
		is_started = true;

		if( no_player == false )
		{
			// With a player present, MainMapID must be set from outside; Start waits here until it
			// is non-empty.
			while( string.IsNullOrEmpty( m_map_name ) )
			{
				yield return null;			
			}
			MapManager.CreateMainMap(m_map_name, true, () =>
				{
					loadNum--;
				});
			loadNum++;
			while (0 < loadNum)
			{
				yield return null;
			}
		}

		int camp_bgm = GameDataManager.SoundData.SearchBGMID( "bgm_camp" );
		// Without event select, all sound fades out over 1 second before the camp BGM starts. With
		// it, camp BGM already playing is kept, a different track is stopped first, and no BGM
		// starts it.
		if( m_to_event_select == false )
		{
			// bgmは停止して、フェードインで開始
			SoundManager.StopAll( 1.0f );
			while( SoundManager.IsFadingVolumeBGM() )
			{
				yield return null;
			}
			SoundManager.Play( SND_TYP.BGM, camp_bgm, 1.0f, 0.0f, 1.0f );
		}
		else
		{
			// fadein再生もしくはポーズのセット
			SoundData	data	= SoundManager.GetBGM();
			if( data != null )
			{
				if( data.GetSoundID() != camp_bgm )
				{
					// bgmは停止して、フェードインで開始
					SoundManager.StopBGM( 1.0f );
					while( SoundManager.GetBGM() != null )
					{
						yield return null;
					}
					SoundData	sd	= SoundManager.Play( SND_TYP.BGM, camp_bgm, 1.0f, 0.0f, 0.0f );
				}
			}
			else
			{
				SoundData sd = SoundManager.Play( SND_TYP.BGM, camp_bgm, 1.0f, 0.0f, 1.0f );
			}
		}

		MenuBoost.SetPreset( MenuBoost.Preset.Field );
		Setup( bug );
		yield break;
	}

	/**
	 *  @brief 初期化
	 *  
	 *  @param _bug 				デバッグメニュー
	 *  @param _callBackEnd			終了時コールバック
	 */
	public void Setup( MenuBug _bug, Action<FieldCampeScript.CampResult>	_callBackEnd = null )
	{
		// Each call builds a new script and replaces the previous one, taking the map name and
		// flag as they are now.
		m_CampScript = new FieldCampeScript();
		m_CampScript.Setup( m_map_name, m_to_event_select, _bug, m_FieldCampRoot, m_FieldCampMenu, m_FieldCampCamera, _callBackEnd );
	}

	void OnEnable()
	{
		// These forwards do nothing until Setup has run.
		if( m_CampScript != null )
		{
			m_CampScript.OnEnable();
		}
	}
	void OnDisable()
	{
		if( m_CampScript != null )
		{
			m_CampScript.OnDisable();
		}
	}

	void Update()
	{
		if( m_CampScript != null )
		{
			m_CampScript.UpdateState();
		}
	}
	
	void LateUpdate()
	{
		if( m_CampScript != null )
		{
			m_CampScript.UpdateChara();
		}
		
	}
}
