/*
 * Static entry point for loading movies and showing them through NGUI, backed by one
 * scene-surviving instance set up in Awake. LoadRequest attaches a CriManaPlayer and a
 * MoviePlayerSofdec to a GameObject. CreateRequestUITexture attaches a UITexture and queues a
 * request. Update completes each queued request once its player reports ready, assigning the movie
 * material and scaling the object. Update also destroys full-screen prefabs once no UITexture
 * remains under them. Every public request returns null unless Awake has run and found a Pro
 * license.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieManager : MonoBehaviour
{
	/// <summary>
	/// PlayRequestFullScreen instantiates this prefab and attaches the movie to the first UIPanel
	/// found under it.
	/// </summary>
	public GameObject m_prefab_2d_root = null;

	///
	///スクリーン用のNGUIの描画オブジェクトに割り当てる際の大きさ
	///
	public enum SCALE
	{
		NONE,				//!< 1x1 の大きさ（スケールを変更しない）
		MOVIE_SIZE,			//!< ムービーのフルサイズ
		SCREEN_SIZE,		//!< 画面サイズに合わせる（アスペクト比維持）
	}
	
	///
	///ムービーを描画する方向
	///
	public enum DIR
	{
		DOWN,								//!< 下（回転無し）
		LEFT,								//!< 左（反時計回りに90度回転）
		RIGHT,								//!< 右（時計周りに90度回転）
		UP,									//!< 上（反時計回りに180度回転）
	}

	// 多重実行防止用変数
	private static MovieManager m_inst = null;

	// 外部向けリクエスト用リスト
	private static List<NGUICreateRequest>	m_req_create_ngui = new List<NGUICreateRequest>();
	// スクリーン用生成したプレハブのリスト
	private static List<GameObject>			m_prefab_2d_list = new List<GameObject>();
	// プロフェッショナルエディションインストール済か否か
	private static bool						m_is_unity_pro = false;

	/// 内部向けNGUI描画オブジェクト生成リクエスト構造体
	private class NGUICreateRequest
	{
		// 再生主体
		public MoviePlayer					m_player = null;
		// スケール
		public SCALE						m_scale = SCALE.NONE;
		// 方向
		public DIR							m_dir = DIR.DOWN;
		// NGUIオブジェクト
		public UITexture					m_ui_tex = null;
	}

	//! 生成リクエスト
	public static MoviePlayer LoadRequest( string _movie_name, GameObject _player_object, bool _play_on_start = true, float _snd_fade_in = 0.0f )
	{
		// m_is_unity_pro is only set in Awake, so requests made before Awake also return null
		// here.
		if (!m_is_unity_pro) {
			return null;
		}
				
		return __LoadRequest( _movie_name, _player_object, _play_on_start, _snd_fade_in );
	}
	
	//! 生成リクエスト（オブジェクトを付与しないバージョン）
	public static MoviePlayer LoadRequest( string _movie_name, bool _play_on_start = true, float _snd_fade_in = 0.0f )
	{
		if (!m_is_unity_pro) {
			return null;
		}
				
		// A clone of a fresh GameObject becomes the player object, and the original is destroyed.
		GameObject	a = new GameObject();
		GameObject	b = (GameObject)GameObject.Instantiate( a );
		GameObject.Destroy( a );

		return __LoadRequest( _movie_name, b, _play_on_start, _snd_fade_in );
	}

	///
	///NGUIの描画オブジェクトを生成を開始する.
	///MoviePlayer(LoadRequest実行後)を引数に指定する事で作成可能.
	///
	///!!再生するパネルの解像度は、必ず2の倍数にする必要がある.
	///解像度が2で割り切れない場合、パネルが警告色で表示される.
	public static UITexture CreateRequestUITexture( MoviePlayer _player, GameObject _parent, SCALE _scale = SCALE.NONE, DIR _dir = DIR.DOWN )
	{
		if ( !m_is_unity_pro ) {
			return null;
		}

		// 方向に合わせて一旦回転して、ＮＧＵＩで回転させなくてもよいようにしておく
		if(_dir == DIR.LEFT){
			// Each direction assigns an absolute Z rotation: 270 degrees for LEFT, 90 for RIGHT
			// and 180 for UP. DOWN leaves the current rotation untouched.
			_player.gameObject.transform.rotation = Quaternion.AngleAxis(270, Vector3.forward);
		} else if(_dir == DIR.RIGHT){
			_player.gameObject.transform.rotation = Quaternion.AngleAxis(90, Vector3.forward);
		} else if(_dir == DIR.UP){
			_player.gameObject.transform.rotation = Quaternion.AngleAxis(180, Vector3.forward);
		}

		_player.gameObject.transform.parent = _parent.transform ;
		_player.SetLeftRightFlip( false );
		_player.SetTopBottomFlip( false );
						
		// The texture has no material yet; Update assigns the movie material once the player is
		// ready.
		UITexture ui_tex = _player.gameObject.AddComponent<UITexture>() as UITexture;
		ui_tex.name = _player.name;
		
		NGUICreateRequest req_data = new NGUICreateRequest();
		req_data.m_player = _player;
		req_data.m_scale = _scale;
		req_data.m_dir = _dir;
		req_data.m_ui_tex = ui_tex;
		
		// The request stays queued until the player reports ready or playing, so the caller gets
		// the texture before it shows anything.
		m_req_create_ngui.Add( req_data );

		return ui_tex;
	}

	///
	///スクリーンいっぱいに動画を再生する.
	///Movie フォルダにあるファイルを_movie_nameの文字列で指定して、動画を再生させます.
	///2Dの描画系に割り当ててください.
	///再生が終了すると、勝手にオブジェクトが消えます.
	public static MoviePlayer PlayRequestFullScreen( string _movie_name )
	{
		if (!m_is_unity_pro) {
			return null;
		}
				
		MoviePlayer ret_player = null;
		// Reaching this line implies Awake has run, because only Awake sets the license flag, so
		// m_inst is non-null.
		GameObject obj = GameObject.Instantiate (m_inst.m_prefab_2d_root) as GameObject;
		if (null != obj) {
			UIPanel panel = obj.GetComponentInChildren<UIPanel>();
			if( null != panel ) {
				ret_player = LoadRequest (_movie_name, true, 0.0f);
				CreateRequestUITexture ( ret_player, panel.gameObject, SCALE.SCREEN_SIZE, DIR.LEFT );
			}
			// The prefab is tracked even without a UIPanel; in that case it holds no UITexture and
			// Update destroys it on its next pass.
			m_prefab_2d_list.Add (obj);
		}

		return ret_player;
	}

	/// スクリプトのAwakeが完了しているか否か.
	public static bool IsAwaked()
	{
		return (m_inst != null);
	}
	
		
	// Use this for initialization
	void Awake ()
	{
		// 多重生成防止
		if ( null != m_inst ) {
			// Only this duplicate component is destroyed; its GameObject stays.
			Destroy ( this );
			return;
		}
				
		m_inst = this;
		m_is_unity_pro = Application.HasProLicense ();

		DontDestroyOnLoad (gameObject);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// 再生終了した2Dプレハブを消去
		int prefab_list_size = m_prefab_2d_list.Count;
		// Iterating from the end lets RemoveAt run without shifting entries that are still
		// unvisited.
		for (int i = prefab_list_size - 1; 0 <= i; --i) {
			// Once no UITexture remains anywhere under the prefab, the prefab is destroyed and
			// dropped from the list.
			if (null == m_prefab_2d_list [i].GetComponentInChildren<UITexture> ()) {
				GameObject.Destroy (m_prefab_2d_list [i]);
				m_prefab_2d_list.RemoveAt (i);
			}
		}

		// レディ状態になったものから順次描画オブジェクトを作成
		int req_num = m_req_create_ngui.Count;
		for ( int i = req_num-1; 0<=i; --i ) {
			NGUICreateRequest req = m_req_create_ngui[i];
			// A request whose player is not ready yet stays in the queue and is checked again next
			// frame.
			if ( req.m_player.IsReady() || req.m_player.IsPlaying() ) {

				uint tex_width = req.m_player.GetWidth();
				uint tex_height = req.m_player.GetHeight();

				if ( null != req.m_ui_tex ) {
					req.m_ui_tex.material = req.m_player.GetMaterial ();
					req.m_ui_tex.CreatePanel ();
				}

				// スケール指定による大きさ変更
				if (req.m_scale == SCALE.MOVIE_SIZE ||
					req.m_scale == SCALE.SCREEN_SIZE) {
					if ( null != req.m_ui_tex ) {
						// ムービーのサイズをQuadに合わせる
						req.m_player.gameObject.transform.localScale = new Vector3 ( tex_width, tex_height, 1.0f );
					}
				}
				// For LEFT and RIGHT the object is turned 90 degrees, so the movie width spans the
				// screen height. For example, a 1280x720 movie on a 1920x1080 screen with LEFT
				// gives factors 1080/1280 = 0.84375 and 1920/720 ≈ 2.67. The smaller one, 0.84375,
				// keeps the aspect ratio and gives ceil(1080) = 1080 by ceil(607.5) = 608.
				if (req.m_scale == SCALE.SCREEN_SIZE) {
					float mult_width = (float)Screen.width / tex_width;
					float mult_height = (float)Screen.height / tex_height;
					if( req.m_dir == DIR.LEFT || req.m_dir == DIR.RIGHT ) {
						mult_width = (float)Screen.height / tex_width;
						mult_height = (float)Screen.width / tex_height;
					}
					float min_scale = (mult_height < mult_width) ? mult_height : mult_width;
					int new_scale_x = Mathf.CeilToInt( (float)tex_width * min_scale );
					// Odd sizes are bumped up by one so both dimensions stay even, matching the
					// even-resolution requirement stated above CreateRequestUITexture.
					new_scale_x = (new_scale_x % 2 == 0) ? new_scale_x : new_scale_x + 1;
					int new_scale_y = Mathf.CeilToInt( (float)tex_height * min_scale );
					new_scale_y = (new_scale_y % 2 == 0) ? new_scale_y : new_scale_y + 1;
					req.m_player.gameObject.transform.localScale = new Vector3 ( new_scale_x, new_scale_y, 1.0f );
				}
				
				// Removal happens only after the material and scale are applied, so each request
				// is handled once.
				m_req_create_ngui.RemoveAt ( i );
			}
		}
	}

	// 生成リクエスト実処理
	private static MoviePlayer __LoadRequest( string _movie_name, GameObject _player_object, bool _play_on_start, float _snd_fade_in )
	{
		// CriManaPlayerの親は不要、子にアタッチされるとエラーが発動する.
		CriManaPlayer		mana_player = _player_object.AddComponent<CriManaPlayer>() as CriManaPlayer;
		
		// The file is looked up first under persistentDataPath, then under the install-asset path.
		// Streaming assets are the final fallback and are used without an existence check.
		string movie_file_path = Application.persistentDataPath + "/Movie/" + _movie_name + ".usm";
		if (!System.IO.File.Exists (movie_file_path)) {
			movie_file_path = AssetLoaderPlugin.CreatePathAtInstallAssets ("Movie/" + _movie_name + ".usm");
			if( !System.IO.File.Exists( movie_file_path ) ) {
				movie_file_path = Application.streamingAssetsPath + "/Movie/" + _movie_name + ".usm";
			}
		}

		mana_player.SetFile ( null, movie_file_path, CriManaPlayer.SetMode.New );
		mana_player.Prepare ();
		// MoviePlayerSofdecスクリプトもアタッチ、再生処理はスクリプト内で行う.
		MoviePlayerSofdec	movie_sfdec = _player_object.AddComponent<MoviePlayerSofdec>() as MoviePlayerSofdec;
		movie_sfdec.Setup ( mana_player, _play_on_start, _snd_fade_in );
		// Setting a component's name renames its GameObject, so the player object takes the
		// movie's name.
		movie_sfdec.name = _movie_name;

		// 先に大きなサイズの動画を再生しようとして確保が失敗する事を防ぐため、ここで掃除.		
		System.GC.Collect ();
		// Unused assets are unloaded right after the collection, before the new movie allocates.
		Resources.UnloadUnusedAssets ();
		AssetLoaderPlugin.UnloadUnUsedAsset_SetDelayTime ( -1.0f );


		return movie_sfdec;
	}
}
