/*
 * Boots the game: Awake hides every other active object and shows only the first logo. Start then
 * runs the resource load in parallel while it shows two timed logos, fades the camera from white
 * to black and shows the loading view. LoadResouce rebuilds the game and play data managers,
 * starts the game data load, and opens two asset bundles through WWW handles kept in static
 * fields, so Start can instantiate the MAIN_INSTANCE bundle's main asset once it arrives. After a
 * fade out, Start turns the hidden objects back on and destroys the loader. If an object whose
 * name contains "MAIN_INSTANCE" already exists, both Awake and Start stop early and Start removes
 * the loader.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using static GameDataCommon;
using Common ;

public class MainLoader : MonoBehaviour
{
	private Transform m_Parent;
	[SerializeField] private UnityEngine.GameObject m_TaltetiaLogo;
	[SerializeField] private UnityEngine.GameObject m_CRILogo;
	[SerializeField] private UnityEngine.GameObject m_Loading;
	/// <summary>
	/// Holds only objects that were active when Awake hid them, so Start turns exactly those back
	/// on and leaves objects that were already inactive switched off.
	/// </summary>
	private List<UnityEngine.GameObject> m_Active_On_Obj_List = new List<UnityEngine.GameObject>();

	/// <summary>
	/// Seconds for each of the two logo waits in Start.
	/// </summary>
	private float m_logo_sec = 1.5f ;
	/// <summary>
	/// Set by OnClick and read through IsSkip; Start clears it after the first logo wait so an
	/// earlier click does not also cut the second wait.
	/// </summary>
	private bool m_logo_skip = false;
	/// <summary>
	/// Static, so TrackingUtility.Setup runs only once per process even when this loader is created
	/// again.
	/// </summary>
	static private bool s_setuped_ad = false;


	//----------------------------------
	//
	void Awake()
	{
		// Assigned before the early return below, so the tag callback is registered even when a
		// main instance already exists.
		UILabelReplaceTag.setup_common_replace_tag_callback = SetupCommonReplaceTag;
		if (!s_setuped_ad)
		{
			TrackingUtility.Setup();
			s_setuped_ad = true;
		}

		// A name containing "MAIN_INSTANCE" means the main instance is already loaded; Awake then
		// leaves the scene alone and Start removes this loader.
		UnityEngine.Object[] scene_list = UnityEngine.Object.FindObjectsOfType( typeof( UnityEngine.Object ) ) ;
		foreach( UnityEngine.Object s in scene_list ) {
			if( 0 <= s.name.IndexOf( "MAIN_INSTANCE" ) ) { // ロード済み
				return ;
			}
		}

		m_Parent = this.transform.parent;
		// Detached first so that switching off every other GameObject below cannot switch off this
		// loader through its parent.
		this.transform.parent = null;

		GameObject[] objs = (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		foreach(GameObject obj in objs)
		{
			if(obj == this.gameObject){continue;}
			if(obj.activeSelf)
			{
				m_Active_On_Obj_List.Add(obj);
			}
			obj.SetActive(false);
		}

		if(m_TaltetiaLogo)
		{
			// Walks from the logo's parent up to its root and turns each ancestor back on; the
			// loop above switched them off, and the logo would stay hidden under an inactive
			// parent.
			for(Transform p = m_TaltetiaLogo.transform.parent; p; p = p.parent) {
				p.gameObject.SetActive(true);
			}
		}

		SetLogoActive(true, false, false);
	}

	
	//----------------------------------
  //
	IEnumerator Start() {
    UnityEngine.Object[] scene_list = UnityEngine.Object.FindObjectsOfType( typeof( UnityEngine.Object ) ) ;
    foreach( UnityEngine.Object s in scene_list ) {
      // GetComponentsInChildren inside ViewFinalize includes this object's own Transform, so this
      // call also destroys the loader.
      if( 0 <= s.name.IndexOf( "MAIN_INSTANCE" ) ) { // ロード済みなので破棄
        ViewFinalize() ;
        yield break ;
      }
    }

    // Started but not awaited, so loading overlaps the logos; Start waits for it after the fade.
    Coroutine loadResource = StartCoroutine( LoadResouce() ) ;// 本ロード開始
    GoogleRemarketingUtility.ExecRemarketingPing();
    // IsSkip is passed so the wait can read the click flag.
    yield return StartCoroutine( Common.Enumerator.Wait( m_logo_sec, IsSkip) ) ;
    m_logo_skip = false;
    SetLogoActive(false, true, false);

    yield return StartCoroutine( Common.Enumerator.Wait( m_logo_sec, IsSkip) ) ;

    yield return StartCoroutine( FadeToBlack() ) ;// 指定時間真っ黒

    SetLogoActive(false, false, true);
    // The fields are nulled after destruction so SetLogoActive and FadeToBlack skip them from here
    // on.
    Destroy(m_TaltetiaLogo.gameObject);
    Destroy(m_CRILogo.gameObject);
    m_TaltetiaLogo = null;
    m_CRILogo = null;

    if( loadResource != null ) {
      // LoadResouce ends only after the game data load finishes, and by then s_main_ins has been
      // created.
      yield return loadResource ;
    }

    GameObject main_object = null;
    if(s_main_ins != null)
    {
      yield return s_main_ins;
    }
    // Any of the three failures only logs; main_object stays null and startup still goes on.
    if( s_main_ins == null || !string.IsNullOrEmpty( s_main_ins.error ) || s_main_ins.assetBundle == null ) {
      Debug.Log( "FAILED!!! MainLoaderCallback failed load MAIN_INSTANCE.prefab.unity3d" ) ;
    } else {
      main_object = Instantiate( s_main_ins.assetBundle.mainAsset ) as GameObject ;
      // Unload(false) frees the bundle but keeps the object just instantiated and the assets it
      // uses.
      s_main_ins.assetBundle.Unload( false ) ;
    }
    if(s_main_ins != null)
    {
      s_main_ins.Dispose();
    }
    s_main_ins = null;

    MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top) ;// GameDataManager初期化前でも使えるフェードにする
    // Polls the fade once per frame until it stops playing.
    while( MenuFade.IsPlaying() ) {
      yield return null ;
    }

    // off対象だったオブジェクトをonに戻す
    foreach(var obj in m_Active_On_Obj_List) {
      // Objects destroyed since Awake compare equal to null and are skipped.
      if(obj == null ) { continue ; }
      obj.SetActive(true) ;
    }

    // こいつを削除
    ViewFinalize() ;
    Destroy(gameObject) ;
  }

  /// <summary>
  /// Static handles outlive this component. Before each handle is replaced, LoadResouce unloads and
  /// disposes the old one; Start disposes s_main_ins and nulls it when it is done.
  /// </summary>
  static private WWW s_main_res ;
  static private WWW s_main_ins ;
  static private WWW s_dbg_menu ;

  IEnumerator LoadResouce()
  {
    // Existing managers are deleted so that the new instances created below start fresh.
    AssetLoader.DeleteAll() ;

    if(GameDataManager.Instance != null) {// ロード済みなので修了
      PlayDataManager.DeleteInstance() ;
      GameDataManager.DeleteInstance() ;
    }

    // Waits one frame before collecting, because Destroy takes effect at the end of a frame;
    // GetTotalMemory(true) forces a full collection, and then unreferenced assets are unloaded.
    yield return null ;
    GC.Collect() ;
    GC.GetTotalMemory( true ) ;
    yield return Resources.UnloadUnusedAssets() ;

    Coroutine loadGameData = null ;
    {
      string main_prefab_path = AssetLoaderPlugin.CreatePathAtInstallAssets("Common/MAIN_RESOURCE.prefab.unity3d") ;
      if( !File.Exists( main_prefab_path ) ) {
        main_prefab_path = System.IO.Path.Combine( Application.streamingAssetsPath, "Common/MAIN_RESOURCE.prefab.unity3d" ) ;
      }
      if( 0 > main_prefab_path.IndexOf( "file://" ) ) {
        main_prefab_path = "file://" + main_prefab_path ;
      }

      if( s_main_res != null ) {
        if( s_main_res.assetBundle != null ) { s_main_res.assetBundle.Unload(false) ; }
        s_main_res.Dispose() ;
      }

      GameDataManager gdMngr = new GameDataManager() ;
      PlayDataManager playDataMngr = new PlayDataManager() ;
      // Registration is on only across the two Start calls, so the load requests those calls make
      // go into the list.
      GameDataManager.SetEnableRegistLoadRequestList(true) ;// ExportSoundをすべて読み込ませる
      gdMngr.Start() ;
      playDataMngr.Start() ;// 他のインスタンス生成もスタートさせる
      GameDataManager.SetEnableRegistLoadRequestList(false) ;// the list is replayed below: a replayed load must run, not register again
      // The handle is kept so that LoadResouce waits for this load at the end.
      loadGameData = StartCoroutine( GameDataManager.LoadGameDataFromList() ) ;// AssetBundle読み込み完了待ちしない

      s_main_res = new WWW( main_prefab_path ) ;
    }
    if( s_main_res != null ) {
      // MAIN_RESOURCE is awaited here, before the MAIN_INSTANCE request is even created; a failure
      // only logs and the instance bundle is still requested.
      yield return s_main_res ;
    }
    if( s_main_res == null || !string.IsNullOrEmpty( s_main_res.error ) || s_main_res.assetBundle == null ) {
      Debug.Log( "FAILED!!! MainLoaderCallback failed load MAIN_RESOURCE.prefab.unity3d" ) ;
    }

    {
      string main_prefab_path = AssetLoaderPlugin.CreatePathAtInstallAssets("Common/MAIN_INSTANCE.prefab.unity3d") ;
      if( !File.Exists( main_prefab_path ) ) {
        main_prefab_path = System.IO.Path.Combine( Application.streamingAssetsPath, "Common/MAIN_INSTANCE.prefab.unity3d" ) ;
      }
      if( 0 > main_prefab_path.IndexOf( "file://" ) ) {
        main_prefab_path = "file://" + main_prefab_path ;
      }

      if( s_main_ins != null ) {
        if( s_main_ins.assetBundle != null ) { s_main_ins.assetBundle.Unload(false) ; }
        s_main_ins.Dispose() ;
      }

      // Not awaited here; Start yields on this handle after LoadResouce finishes.
      s_main_ins = new WWW( main_prefab_path ) ;
    }
    if( loadGameData != null ) {
      yield return loadGameData ;
    }
  }

  void OnClick()
  {
    Debug.Log("[MainLoader] OnClick");
    // Read through IsSkip by the logo waits in Start.
    m_logo_skip = true;
  }

  bool IsSkip()
  {
    return m_logo_skip;
  }

  void ViewFinalize() {
    // Passing true includes inactive children; the result also holds this object's own Transform.
    Transform[] all = GetComponentsInChildren<Transform>( true ) ;
    foreach( Transform tf in all ) {
      if( tf == null ) { continue ; }
      Destroy( tf.gameObject ) ;
    }
  }

	/// <summary>
	/// The null checks let this run after the logos are destroyed; only the third call in Start
	/// shows the loading view.
	/// </summary>
	void SetLogoActive(bool _taltetia , bool _cri, bool _loading)
	{
		if(m_TaltetiaLogo != null)
		{
			m_TaltetiaLogo.SetActive(_taltetia);
		}
		if(m_CRILogo != null)
		{
			m_CRILogo.SetActive(_cri);
		}
		if(m_Loading != null)
		{
			m_Loading.SetActive(_loading);
		}
	}

	IEnumerator FadeToBlack() {
		if(m_CRILogo == null)
		{
			yield break;
		}
		UITexture logo = m_CRILogo.GetComponent<UITexture>();
    // Without a camera in the children no fade happens and Start goes on at once.
    Camera cam = GetComponentInChildren<Camera>();
    if( cam == null ) { yield break ; }
    float rate = 1.0f ;
    float FADE_TIME = 0.3f ;
    while( 0 < rate ) {
      cam.backgroundColor = Color.white * rate ;
      if(logo != null)
      {
      	logo.color = cam.backgroundColor;
      }
      // Rate falls by deltaTime/0.3 each frame, so the fade lasts about 0.3 s; at 60 fps each step
      // is about 0.056, which is roughly 18 frames. Color.white * rate scales alpha too, and the
      // logo follows the same colour.
      rate -= Time.deltaTime * (1.0f / FADE_TIME) ;
      yield return null ;
    }
    // The loop stops once rate is at or below zero, and the last colour shown can still be
    // slightly above black, so black is set here.
    cam.backgroundColor = Color.black ;
  }

  // 共通で置換される文字に対する Callback を登録.
  static void SetupCommonReplaceTag( UILabelReplaceTag _tag ) {
    // system.sheetの文字列を変換するもの.
    _tag.AddReplace( "<NUM>", GameDataManager.SystemText.SearchTextString( "sys_num" ) ) ;

    // プレイヤーキャラ.
    _tag.AddReplace( "<P_NAME>", ( x ) => PlayDataManager.PlayerData.PlayerStatus.Name ) ;
    // Lambda entries read player data whenever the tag is replaced, while plain string entries are
    // looked up once, when this callback runs.
    _tag.AddReplace( "<P_NAMEC>", ( x ) => "<CD02>" + PlayDataManager.PlayerData.PlayerStatus.Name + "</C>" ) ;
    _tag.AddReplace( "<P_NAME01>", ( x ) => ( PlayDataManager.PlayerData.PlayerStatus.CharaMake.GetGender() == GENDER.MALE )? "ダンナ": "アネゴ" ) ;

    // 戦闘メンバー.
    _tag.AddReplace( "<N_NAME01>", ( x ) => ( PlayDataManager.PlayerData.PartyStatus[1] != null )?  PlayDataManager.PlayerData.PartyStatus[1].Name: null ) ;
    // An empty party slot gives a null replacement.
    _tag.AddReplace( "<N_NAME02>", ( x ) => ( PlayDataManager.PlayerData.PartyStatus[2] != null )?  PlayDataManager.PlayerData.PartyStatus[2].Name: null ) ;

    // 所持金.
    _tag.AddReplace( "<MONEY>", ( x ) => PlayDataManager.PlayerData.Money.ToString() ) ;
    
    // ステータスパラメータ.
    _tag.AddReplace( "<CS01>", GameDataManager.SystemText.SearchTextString( "sys_hp" ) ) ;
    _tag.AddReplace( "<CS02>", GameDataManager.SystemText.SearchTextString( "sys_mp" ) ) ;
    _tag.AddReplace( "<CS03>", GameDataManager.SystemText.SearchTextString( "mysta_status_str" ) ) ;
    _tag.AddReplace( "<CS04>", GameDataManager.SystemText.SearchTextString( "mysta_status_vit" ) ) ;
    _tag.AddReplace( "<CS05>", GameDataManager.SystemText.SearchTextString( "mysta_status_int" ) ) ;
    _tag.AddReplace( "<CS06>", GameDataManager.SystemText.SearchTextString( "mysta_status_mem" ) ) ;
    _tag.AddReplace( "<CS07>", GameDataManager.SystemText.SearchTextString( "mysta_status_agi" ) ) ;
    _tag.AddReplace( "<CS08>", GameDataManager.SystemText.SearchTextString( "mysta_status_tec" ) ) ;

    // 装備ステータスパラメータ.
    _tag.AddReplace( "<ES01>", GameDataManager.SystemText.SearchTextString( "itm_sta_win_sta_atk" ) ) ;
    _tag.AddReplace( "<ES02>", GameDataManager.SystemText.SearchTextString( "itm_sta_win_sta_def" ) ) ;
    _tag.AddReplace( "<ES03>", GameDataManager.SystemText.SearchTextString( "itm_sta_win_sta_mat" ) ) ;
    _tag.AddReplace( "<ES04>", GameDataManager.SystemText.SearchTextString( "itm_sta_win_sta_mde" ) ) ;

    // 職業名(enum).
    _tag.AddReplace( "<JOB01>", GDSCharaParam.GetJobName( GameDataCommon.JOB.SOLDIER ) ) ;
    _tag.AddReplace( "<JOB02>", GDSCharaParam.GetJobName( GameDataCommon.JOB.BARD    ) ) ;
    _tag.AddReplace( "<JOB03>", GDSCharaParam.GetJobName( GameDataCommon.JOB.MAGE    ) ) ;
    _tag.AddReplace( "<JOB04>", GDSCharaParam.GetJobName( GameDataCommon.JOB.THIEF   ) ) ;

    // カラー文字. 汎用的に指定できるように開始, 終了直接指定とした.
    _tag.AddReplace( "</C>",   GameDataManager.SystemText.SearchTextString( "sys_color_end" ) ) ;
    _tag.AddReplace( "<CL01>", GameDataManager.SystemText.SearchTextString( "sys_color_db_accent_l" ) ) ;
    _tag.AddReplace( "<CL02>", GameDataManager.SystemText.SearchTextString( "sys_color_db_accent_m" ) ) ;
    _tag.AddReplace( "<CL03>", GameDataManager.SystemText.SearchTextString( "sys_color_db_accent_s" ) ) ;
    _tag.AddReplace( "<CD01>", GameDataManager.SystemText.SearchTextString( "sys_color_lb_accent_l" ) ) ;
    _tag.AddReplace( "<CD02>", GameDataManager.SystemText.SearchTextString( "sys_color_lb_accent_m" ) ) ;
    _tag.AddReplace( "<CD03>", GameDataManager.SystemText.SearchTextString( "sys_color_lb_accent_s" ) ) ;

    // The five rarity colours are indexes 0 to 4 of one text ID.
    _tag.AddReplace( "<CR01>", GameDataManager.SystemText.SearchTextString( "sys_item_rare_color", 0 ) ) ;
    _tag.AddReplace( "<CR02>", GameDataManager.SystemText.SearchTextString( "sys_item_rare_color", 1 ) ) ;
    _tag.AddReplace( "<CR03>", GameDataManager.SystemText.SearchTextString( "sys_item_rare_color", 2 ) ) ;
    _tag.AddReplace( "<CR04>", GameDataManager.SystemText.SearchTextString( "sys_item_rare_color", 3 ) ) ;
    _tag.AddReplace( "<CR05>", GameDataManager.SystemText.SearchTextString( "sys_item_rare_color", 4 ) ) ;

		// CEDEC2014 : 直接獲得テキストID表記に置換.
    _tag.AddReplace( "<ID/>", ReplaceTextID ) ;
  }

  // テキストID表記の変換.
  static string ReplaceTextID( UILabel.ReplaceTagData _tag ) {

    // タグはじまりのあとからタグ終わりまでの、区切りで囲まれたIDを取得する処理.
    int idstart = _tag.offset + "<ID/>".Length ;
    // Searches from just after "<ID/>". For "a<ID/>item,potion</ID>b" with offset 1, idstart is 6,
    // idend is 17 and sid is "item,potion".
    int idend = _tag.text.IndexOf( "</ID>", idstart ) ;
    // Without a closing tag the match is replaced by an empty string.
    if( idend < 0 ) { return string.Empty ; }

    string sid = _tag.text.Substring( idstart, idend - idstart ) ;
    string[] tnid = sid.Split( new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries ) ;
    // An ID made only of commas returns the whole text unchanged.
    if( tnid == null || tnid.Length <= 0 ) { return _tag.text ; }

    // replaceされる対象は<ID/></ID>をふくめた部分要素なので, open tag ~ close tag までのテキスト要素を取得しておく.
    _tag.tag = _tag.text.Substring( _tag.offset, idend + "</ID>".Length - _tag.offset ) ;

    // 置換が失敗したときにかえす処理.
    Func<string> r = () => {
      // Turns every ID tag in the whole text into bracket form, for example "[ID:item,potion]",
      // and returns that full text.
      return _tag.text.Replace("<ID/>", "[ID:").Replace( "</ID>", "]" ) ;
    } ;

    // 文字列でのパース処理.
    string sheet_name = "system" ;
    string sheet_type = string.Empty ;
    string id_and_index = string.Empty ;
    // Forms are "id", "sheet,id" and "sheet,type,id"; parts after the third are ignored, and the
    // sheet defaults to system.
    if( tnid.Length == 1 ) { id_and_index = tnid[0] ; }
    else if( tnid.Length == 2 ) { sheet_name = tnid[0] ; id_and_index = tnid[1] ; }
    else if( tnid.Length >= 3 ) { sheet_name = tnid[0] ; sheet_type = tnid[1] ; id_and_index = tnid[2] ; }
    else { return r() ; }

    // index指定済みのidをパース. index指定がない、つまり配列ではないなら, 0番目. index指定がなくてもIDがある場合は sheetの index内参照となってほしい.
    int index = 0 ;
    // "potion[2]" gives id "potion" and index 2; with a non-numeric index such as "potion[x]" the
    // id keeps its brackets and TryParse leaves index at 0.
    if( 0 < id_and_index.Length && id_and_index[id_and_index.Length - 1] == ']' ) {
      int sp = id_and_index.LastIndexOf( '[' ) ;
      if( 0 <= sp ) {
        string sindex = id_and_index.Substring( sp + 1, id_and_index.Length - sp - 2 ) ;
        if( int.TryParse( sindex, out index ) ) {
          id_and_index = id_and_index.Remove( sp ) ;
        }
      }
    }

    // テキストの検索.
    GDSText t = null ;
    switch( sheet_name )
    {
      case "system":       t = GameDataManager.SystemText;     break;  // システム
      case "item":         t = GameDataManager.ItemText;       break;  // アイテム
      case "battle":       t = GameDataManager.BattleText;     break;  // 戦闘
      case "chara":        t = GameDataManager.CharaText;      break;  // キャラ系
      case "quest":        t = GameDataManager.QuestText;      break;  // クエスト
      case "insert":       t = GameDataManager.InsertText;     break;  // 挿入文字列
      case "memorydome":   t = GameDataManager.MemoryDomeText; break;  // 記憶
      case "princess":     t = GameDataManager.PrincessText;   break;  // 姫様(セーブスロット追加で追加されたシート.)
      case "setting":      t = GameDataManager.MenuSettingText; break; // (ゲーム設定)
      case "title":        t = GameDataManager.TitleText;      break;  // (タイトル)
      // An unknown sheet name gives the fallback text.
      default: return r() ;
    }

    // まずはtextとして取得を試みる.
    if( t != null ) {
      // Only "noun" searches nouns; any other type, including none, searches texts, and a miss
      // falls through to the fallback.
      if( sheet_type == "noun" ) {
        GDSText.Noun n = t.SearchNoun( id_and_index, index ) ;
        if( n != null ) { return n.m_text ; }
      }
      else {
        GDSText.Text tx = t.SearchText( id_and_index, index ) ;
        if( tx != null ) { return tx.m_text ; }
      }
    }

    // return.
    return r() ;
  }
}
