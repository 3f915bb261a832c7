/*
 * Acts as the single SceneLoader that swaps the current scene root object. Awake registers one
 * entry per SceneManager.SceneType. ChangeCurrentScene or PopLastScene resets the load flags and
 * starts the LoadAndUnloadScene coroutine. That coroutine fades out, destroys or sleeps the
 * current root through DeleteOrSleepCurrentScene, and then either wakes a slept root or builds a
 * new one from a scene, Resources or an AssetBundle. It finishes by fading in and re-enabling menu
 * control. Slept roots stay inactive on m_sleep_scene_go until PopLastScene wakes the top one or
 * PopAllScene destroys them all.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SceneLoader : MonoBehaviour
{
	
	/// <summary>
	/// ChangeCurrentScene matches scene_type against the requested type, and a negative value sends
	/// LoadAndUnloadScene to the wake-from-stack branch.
	/// </summary>
	private struct SceneRegList
	{
		public int scene_type; 	//	0から価義シーン名。マイナス値は前のシーン情報
		public string scene_path;
		public string prefab_name;
		public string asset_path;
		
		public SceneRegList( int type, string scene, string prefab, string asset )
		{
			scene_type = type;
			scene_path = scene;
			prefab_name = prefab;
			asset_path = asset;
		}
	}

	public struct ChangeSceneParam
	{
		public GameObject[]  goListenerUnload;  // Unload時にメッセージが送られる
		public GameObject[]  goListenerLoad;    // Load時にメッセージが送られる
		public bool         is_need_fade;       // フェードアウトかけるかどうか
		public bool         is_need_fade_in;    // フェードイン
		public bool         is_need_fade_out;   // フェードアウト
		public bool         is_need_bgm_fade_out;   // BGMフェードアウト
		public bool         is_delay_delete;    // 削除のタイミングをずらす。主にマップ切替用
		public bool         is_wait_create_force;    // Assetの生成を待つか（is_delay_deleteがtrueの場合のみ有効
		
		/// <summary>
		/// By default both fades run, BGM is not waited on, and the old root is removed before the
		/// new one is built.
		/// </summary>
		public void DefaultSetting()
		{
			goListenerUnload = null;
			goListenerLoad = null;
			is_need_fade = true;
			is_need_fade_in = true;
			is_need_fade_out = true;
			is_need_bgm_fade_out = false;
			is_delay_delete = false;
			is_wait_create_force = false;
		}
	}

	//シーン切り替え方法
	public enum ChengeSceneType
	{
		Scene = 0,	//シーンをLoadして切り替える
		Resources,	//リソースフォルダから作成
		AssetBundle	//AssetBundleから作成
	};

	private List<SceneRegList> m_scene_reg_list;
	private GameObject m_current_scene_go;
	/// <summary>
	/// Holds roots put to sleep, with the latest on top; PopLastScene wakes the top one.
	/// </summary>
	private Stack<GameObject> m_sleep_scene_go;

	private static SceneLoader s_this;

	public GameObject CurrentSceneGameObject { get { return m_current_scene_go; } set { m_current_scene_go = value; } }
	public static SceneLoader Instance { get { return s_this; } }

	private bool m_complate_scene_load; //出現完了のフラグ
	public bool IsSceneLoadCompleated{
		get{ return m_complate_scene_load; }
	}
	//生成許可タイミングのフラグ
	private bool m_allow_create_scene;
	public void SetAllowCreateScene(){
		m_allow_create_scene = true;
	}
	[SerializeField]
	private ChengeSceneType	    m_change_type;

	void Awake()
	{
		// A second SceneLoader returns here without creating its lists, so only the first instance
		// is reachable through Instance.
		if(s_this != null)
		{
			return;
		}
		s_this = this;
		
		m_scene_reg_list = new List<SceneRegList>( 32 );
		m_sleep_scene_go = new Stack<GameObject>( 4 );
		// Each scene type loads the scene of its name, whose root object is SCENE_<name>.
		foreach( SceneManager.SceneType type in Enum.GetValues( typeof( SceneManager.SceneType ) ) )
			RegistScene( (int)type, "Scene/" + type + ".unity", "SCENE_" + type );
	}
	
	/// <summary>
	/// Appends without checking for duplicates; ChangeCurrentScene uses the first entry whose type
	/// matches.
	/// </summary>
	public void RegistScene( int type, string scene_path, string prefab_name, string asset_bundle_path="" ){

		m_scene_reg_list.Add( new SceneRegList( type, scene_path, prefab_name, asset_bundle_path ) );
	}
	
	public void ClearRegistScene()
	{
		m_scene_reg_list.Clear();
	}
	
	//現在表示している(操作できる)シーンを切り替える。第三引数でシーンの切り替え方法切替。
	public void ChangeCurrentScene( int type, ChangeSceneParam prm,  bool is_current_sleep = false )
	{
		// An unregistered type starts nothing and leaves the load flags unchanged.
		foreach (SceneRegList sr in m_scene_reg_list) {
			if(sr.scene_type == type){
				InitBeforeLoadScene();
				StartCoroutine(LoadAndUnloadScene( sr, prm, is_current_sleep));
				break;
			}
		}
	}

	public void ChangeCurrentScene( string prefab_name, string asset_bundle_path,  ChangeSceneParam prm,  bool is_current_sleep = false )
	{
		InitBeforeLoadScene();
		// scene_type 0 sends this entry down the create branch of LoadAndUnloadScene.
		SceneRegList sr = new SceneRegList();
		sr.scene_type = 0;
		sr.prefab_name = prefab_name;
		sr.asset_path = asset_bundle_path;

		StartCoroutine(LoadAndUnloadScene(sr, prm, is_current_sleep));
	}

	// 一つ前のシーンに戻る
	public void PopLastScene( ChangeSceneParam prm )
	{
		InitBeforeLoadScene();
		SceneRegList sr = new SceneRegList();
		// A negative type makes LoadAndUnloadScene wake the top slept root instead of building
		// one. Since is_current_sleep is false, the current root is destroyed rather than slept.
		sr.scene_type = -1;
		StartCoroutine(LoadAndUnloadScene( sr, prm, false ));
	}

	public void PopAllScene()
	{
		while( m_sleep_scene_go.Count > 0 )
		{
			GameObject go = m_sleep_scene_go.Pop();
			Destroy( go );
		}
	}
	
	private void DeleteOrSleepCurrentScene(ChangeSceneParam prm, bool is_current_sleep)
	{
		// 削除処理
		if( m_current_scene_go != null )
		{
			if( !is_current_sleep )
			{
				// Messages use DontRequireReceiver, so roots and listeners without a handler are
				// passed over without error.
				m_current_scene_go.SendMessage( "OnUnloadScene", null, SendMessageOptions.DontRequireReceiver );
				Destroy( m_current_scene_go );

				// メニュー復帰時は必ず破棄する事になっているGameObjectたちを破棄する
				GameManager.DestroyObjectsOnReturnTitle();

				// チュートリアルテキスト削除
				MenuTutorial.AbortTutorialText();
				
				if( prm.goListenerUnload != null )
				{
					foreach( GameObject go in prm.goListenerUnload )
					{
						go.SendMessage( "OnUnloadScene", null, SendMessageOptions.DontRequireReceiver );
					}
				}
			}
			else
			{
				m_current_scene_go.SendMessage( "OnSleepScene", null, SendMessageOptions.DontRequireReceiver );
				m_sleep_scene_go.Push( m_current_scene_go );
				m_current_scene_go.SetActive( false );	// DontDestroyOnLoad対応
				
				if( prm.goListenerUnload != null )
				{
					foreach( GameObject go in prm.goListenerUnload)
					{
						go.SendMessage( "OnSleepScene", null, SendMessageOptions.DontRequireReceiver );
					}
				}
			}
		}
		// Cleared in both branches, and also when there was no root, so no later step treats the
		// removed root as current.
		m_current_scene_go = null;
		
		AssetLoader.UnloadUnUsedAssets(1.0f);
	}
	private void InitBeforeLoadScene(){
		m_complate_scene_load = false;
		m_allow_create_scene = false;
	}


	private IEnumerator LoadAndUnloadScene( SceneRegList sr, ChangeSceneParam prm, bool is_current_sleep ){

		UICtrlManager.DisableControl(ControlType.Menu);
		NowLoading.Show( false );

		// フェードアウト待ち
		bool is_fade = false;
		// The first pass starts the fade-out and later frames poll until it completes. With either
		// fade flag off, no wait happens.
		while( prm.is_need_fade && prm.is_need_fade_out )
		{
			if( !is_fade )
			{
				MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
				is_fade = true;
			}
			else if( MenuFade.IsFadeOut() )
			{
				break;
			}
			yield return null;
		}
		//ディレイ削除の場合は、ここではまだ削除しない
		if(!prm.is_delay_delete){
			// 削除処理
			DeleteOrSleepCurrentScene(prm, is_current_sleep);
			while( AssetLoader.IsNowLoading() ) yield return null;
			
			// アンロード
			AssetLoader.UnloadUnUsedAssetsForce();
			yield return null;		// 2フレーム待つ
			yield return null;
		}
		// 切り替え処理
		if( sr.scene_type < 0 )
		{	//格納したオブジェクトを使っての戻り
			// With delayed deletion, the old root is removed only now, just before the slept root
			// is woken.
			if(prm.is_delay_delete){
				// 削除処理
				DeleteOrSleepCurrentScene(prm, is_current_sleep);
				AssetLoader.UnloadUnUsedAssets(1f);
			}

			// An empty stack leaves no current root, but the coroutine still fades in and restores
			// control.
			if (m_sleep_scene_go.Count == 0) {
				Debug.Log("### NO SCENE STACKED.");
			} else {
				m_current_scene_go = m_sleep_scene_go.Pop();
				m_current_scene_go.SetActive( true );
				m_current_scene_go.SendMessage("OnWakeupScene", null, SendMessageOptions.DontRequireReceiver );
				if( prm.goListenerLoad != null )
				{
					foreach( GameObject go in prm.goListenerLoad )
					{
						go.SendMessage("OnWakeupScene", null, SendMessageOptions.DontRequireReceiver );
					}
				}
			}
		}
		else
		{	//新規オブジェクトとして生成する場合
			GameObject now = null;
			if( m_change_type == ChengeSceneType.Scene )
			{	// シーンから作成
				AsyncOperation asop = null;
				// Loads additively by file name alone, so "Scene/X.unity" loads the level "X".
				asop = Application.LoadLevelAdditiveAsync( System.IO.Path.GetFileNameWithoutExtension( sr.scene_path ) );
				asop.allowSceneActivation = false;
				// With allowSceneActivation false, Unity holds progress at 0.9 until activation is
				// allowed. This loop therefore ends once the data is loaded but not yet activated.
				while( asop.progress < 0.9f )
					yield return null;
				// Only this scene path sets the flag; the Resources and AssetBundle path leaves it
				// false after InitBeforeLoadScene.
				m_complate_scene_load = true;
							
				if(prm.is_delay_delete || prm.is_wait_create_force){
					// Waits when either flag is set, until some other object calls
					// SetAllowCreateScene.
					while(!m_allow_create_scene){
						yield return null;
					}
					if(prm.is_delay_delete){
						// 削除処理
						DeleteOrSleepCurrentScene(prm, is_current_sleep);
						AssetLoader.UnloadUnUsedAssets(1f);
					}
				}
				asop.allowSceneActivation = true;
				yield return null;
				yield return asop;
				// The new root is looked up by its registered object name and is null if no active
				// object has that name.
				now = GameObject.Find( sr.prefab_name );
				
				// Objects tagged EditorOnly in the loaded scene are removed at runtime.
				GameObject[] debug_go = GameObject.FindGameObjectsWithTag( "EditorOnly" );
				foreach( GameObject go in debug_go )
				{
					Destroy( go );
				}
			}
			else
			{	// リソースから作成
				UnityEngine.Object load_object = null;
				int asset_hdl = 0;
				
				// AssetBundleにデータがあった場合はそちらを優先する
				if( m_change_type == ChengeSceneType.AssetBundle && sr.asset_path != null && !sr.asset_path.Equals( "" ) )
				{
					asset_hdl = AssetLoader.LoadRequest( sr.asset_path, null, 10 );
					
					while( !AssetLoader.IsDone(asset_hdl) )
					{
						yield return null;
					}
					
					//ロード失敗　Resourceからロードする
					if( !AssetLoader.IsError( asset_hdl ) )
					{
						load_object = AssetLoader.GetAsset<UnityEngine.Object>(asset_hdl);
						Debug.Log( "Load from asset bundle. " + sr.asset_path );
					}
				}
				
				if( load_object == null )
				{
					// This fallback covers both a failed bundle load and the plain Resources mode.
					load_object = Resources.Load(sr.prefab_name);
					Debug.Log( "Load from resource. " + sr.prefab_name );
				}
				if(prm.is_delay_delete){
					// 削除処理
					DeleteOrSleepCurrentScene(prm, is_current_sleep);
					AssetLoader.UnloadUnUsedAssets(1f);
				}
				now = (GameObject)GameObject.Instantiate( load_object );
				load_object = null;
				
				// A handle of 0 means no bundle request was made.
				if( asset_hdl != 0 )
				{
					AssetLoader.Delete(asset_hdl);
				}
			}
			
			m_current_scene_go = now;
			AssetLoader.UnloadUnUsedAssets(1.0f);
			
			// シーン切り替えが終わったことを渡す
			if( m_current_scene_go != null )
			{
				m_current_scene_go.SendMessage("OnLoadScene", null, SendMessageOptions.DontRequireReceiver );
			}
			if( prm.goListenerLoad != null )
			{
				foreach( GameObject go in prm.goListenerLoad )
				{
					go.SendMessage("OnLoadScene", null, SendMessageOptions.DontRequireReceiver );
				}
			}
		}

		yield return null;
		if(prm.is_need_bgm_fade_out){
			print("Wait BGM Fade Out");
			while( SoundManager.IsFadingVolumeBGM() ) yield return null;
		}
		
		// フェードイン待ち
		if( prm.is_need_fade && prm.is_need_fade_in )
		{
			// The fade-in is only started, not awaited, before the loading display hides and menu
			// control returns.
			MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Top );
		}

		NowLoading.Hide( false );

		UICtrlManager.EnableControl(ControlType.Menu);
	}

}
