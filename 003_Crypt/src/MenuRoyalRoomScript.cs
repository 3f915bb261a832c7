// ----------------------------------------------------------
// MenuRoyalRoomScript.cs
// 王室制御
// ----------------------------------------------------------
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the royal room scene's inspector references, the selected princess's data and the shared
/// windows and sound sets in one place. Awake links four loop objects to the controller and passes
/// this instance to MenuRoyalRoomLoop. Update and the three button callbacks then reach the loops
/// through that controller.
/// </summary>
public class MenuRoyalRoomScript : MainMenuBase
{
	// ---------------------------------------------
	// メンバ
	// ---------------------------------------------
	private MainMenuLoopController m_controller = new MainMenuLoopController();
	/// <summary>
	/// The four loop objects are built at field initialisation, so they already exist when Awake
	/// registers them.
	/// </summary>
	private MenuRoyalRoomLoopTop			m_loop_top		   = new MenuRoyalRoomLoopTop();
	private MenuRoyalRoomLoopTalkSelect		m_loop_talk_sel    = new MenuRoyalRoomLoopTalkSelect();
	private MenuRoyalRoomLoopSecretSelect	m_loop_secret_sel  = new MenuRoyalRoomLoopSecretSelect();
	private MenuRoyalRoomLoopEffect			m_loop_effect      = new MenuRoyalRoomLoopEffect();
	
	/// <summary>
	/// Parent object under which the princess model is placed. The model itself is held in
	/// MainChara.
	/// </summary>
	[SerializeField] public UnityEngine.GameObject	CharaRoot;          // キャラ用RootObj
	[SerializeField] public Color				    ShadowColor			= Color.white;		// 影色
	[SerializeField] public Camera					MainCamera;         // カメラ
	/// <summary>
	/// This camera position and the two look-at points below are only stored here. Nothing in this
	/// class reads them.
	/// </summary>
	[SerializeField] public Vector3					CameraZoomFromPos	= new Vector3( 0.0f , 1.26f, 3.0f);		// カメラ拡大時Position
	[SerializeField] public Vector3					CameraZoomFromRef	= new Vector3( 0.0f , 1.26f, 1.0f);		// カメラ拡大時注視点
	[SerializeField] public Vector3					CameraZoomToRef		= new Vector3( 0.0f , 1.66f, 1.0f);		// カメラ拡大時注視点
	[SerializeField] public float					CameraHightRateMax	= 0.95f;	// カメラ縦の限界
	[SerializeField] public float					CameraHightRateMin	= 0.57f;	// カメラ縦の限界
	[SerializeField] public float					CameraDistanceOffset= 3.0f;		// カメラ距離の補正
	[SerializeField] public float					TalkCameraZoomRate	= 0.75f;	// カメラ用ズーム率
	[SerializeField] public MeshRenderer	        MainPlane;          // メインプレートオブジェクト
	[SerializeField] public Transform				NeckLerpNull;       // クビのとこ
	[SerializeField] public Shader					ShadowShader;		// 影用シェーダー
	[SerializeField] public UIAtlas					AtlasRoyalRoom;		// RoyalRoom用Atlas
	[SerializeField] public UIAtlas					AtlasCommon;		// Common用Atlas
	[SerializeField] public UIFont					FontSkip;			// スキップフォント
	[SerializeField] public UIFont					FontTalk;			// 会話フォント
	[SerializeField] public UIFont					FontRodin;			// Rodinフォント
	[SerializeField] public UnityEngine.GameObject	TopMenuRoot;		// トップメニューRoot
	[SerializeField] public UnityEngine.GameObject	TalkMenuRoot;		// 会話メニューRoot
	[SerializeField] public UnityEngine.GameObject	SecretStoryMenuRoot;	// 秘伝メニューRoot
	[SerializeField] public UnityEngine.GameObject	CommonMenuRoot;		// 共通メニューRoot
	[SerializeField] public UnityEngine.GameObject	HealRoot;			// 回復表示Root
	[SerializeField] public UILabelGradation		LabelCharaName;		// お姫様の名前
	[SerializeField] public UILabelGradation		LabelFpNow;			// 現在のFP値
	[SerializeField] public UILabelGradation		LabelFpMax;			// FP値の最大値
	[SerializeField] public UILabelGradation		LabelComNow;		// 現在のCom値
	[SerializeField] public UILabelGradation		LabelLvNow;			// Lv値
	[SerializeField] public MenuCommonButton		ButtonDivide;		// お守りを作るボタン
	[SerializeField] public MenuCommonButton		ButtonTalk;			// 会話ボタン
	[SerializeField] public UISprite				SpriteFpBar;		// FPバー
	[SerializeField] public UISprite				SpriteTalkNew;		// 会話に更新の有無
	[SerializeField] public UISprite				SpriteTopDark;		// 影上のカバー
	[SerializeField] public UnityEngine.GameObject	SlideBerParent;		// スライドバーRoot
	[SerializeField] public UISprite				SpriteSlideBer;		// スライドバー
	[SerializeField] public UISprite				SpriteSlideButton;	// スライドボタン
	/// <summary>
	/// Stored for code outside this class. It is not read here.
	/// </summary>
	[SerializeField] public float					SlideBerLength;		// スライドバーの長さ縦
	[SerializeField] public float					TalkCameraSlideRate;
	[SerializeField] public MenuCommonButton		ButtonBack;			// 戻るボタン
	[SerializeField] public UIRoot					CharaUIRoot;        // キャラ用UiRoot
	[SerializeField] public UIPanel					PanelTopFront;		// キャラの上のメニュー用Panel
	[SerializeField] public UIPanel					PanelTopChara;		// キャラ用Panel
	[SerializeField] public UIPanel					PanelTopTalk;		// キャラの上の会話メニュー用Panel
	[SerializeField] public UIPanel					PanelTalkBack;		// 会話メニュー用下段Panel
	[SerializeField] public UIPanel					PanelTalkConveyor;	// 会話メニュー用搬送Panel
	[SerializeField] public UIPanel					PanelTalkFront;		// 会話メニュー用上段Panel
	[SerializeField] public UIPanel					PanelTelop;		// テロップ用Panel
	[SerializeField] public MenuCommonConveyor		Conveyor;		// ペットボトルコンベア
	[SerializeField] public MenuCommonConveyor		SecretStoryConveyor;		// 秘伝コンベア
	[SerializeField] public UIScrollBar				ScrollBar;		// ペットボトルのスクロールバー
	[SerializeField] public UnityEngine.GameObject	ScrollButton;		// スクロールボタン
	[SerializeField] public TalkNode				TalkNodeTemplate;		// 会話リストのテンプレート
	[SerializeField] public SecretStoryNode			SecretStoryNodeTemplate;  // 秘伝リストのテンプレート
	/// <summary>
	/// Parent object for the secret-story selection panel.
	/// </summary>
	[SerializeField] public UnityEngine.GameObject	ParentSecretSelectPanel;		// 選択パネル親

	[SerializeField] public UIPanel					PanelSecretTalking;		// 秘伝会話用Panel
	[SerializeField] public UICamera				CameraSecretTalking;	// 秘伝用Camera

	[SerializeField] public AnimeObjectList			AnimeList;		// 表示アニメーションリスト

	// アイテム入手テロップ
	[SerializeField] public TweenPosition AnimReleaseTelopParent;
	/// <summary>
	/// The background scale tween and sprite below belong to the item-release telop whose parent
	/// position tween is declared above.
	/// </summary>
	[SerializeField] public TweenScale AnimReleaseTelopBG;
	[SerializeField] public UISprite SpriteReleaseTelop;

	// コマンド入手テロップ
	[SerializeField] public TweenPosition AnimReleaseCmdTelopParent;
	/// <summary>
	/// Same layout as the item-release telop, but for the command-release telop.
	/// </summary>
	[SerializeField] public TweenScale AnimReleaseCmdTelopBG;
	[SerializeField] public UISprite SpriteReleaseCmdTelop;

	// カットイン用声優関係
	[SerializeField] public UIPanel PanelCV;
	/// <summary>
	/// The full-name and voice-actor labels shown on PanelCV during the cut-in.
	/// </summary>
	[SerializeField] public UILabelGradation LabelFullName;
	[SerializeField] public UILabelGradation LabelCVName;

	// UIが操作出来る判定 (画面左上座標指定)
	[SerializeField]
	public Vector2 PintchLeftTop = Vector2.zero;

	// UIが操作出来る判定 (画面右下座標指定)
	[SerializeField]
	public Vector2 PintchRightBottom = Vector2.zero;

	// UIが操作出来る判定 (画面左上座標指定)
	[SerializeField]
	public Vector2 TapLeftTop = Vector2.zero;

	// UIが操作出来る判定 (画面右下座標指定)
	[SerializeField]
	public Vector2 TapRightBottom = Vector2.zero;

	// カットインの声優名が動き出すまでに待機する間隔
	[SerializeField]
	public float CVShowDelayTime = 0.25f;

	//　使用するキャラのUIの大きさの縮小率
	[SerializeField] public float UIMaxDelta = 45.0f;

	//　秘伝でのMesh位置調整
	[SerializeField] public Vector3 SecretCharaPos = new Vector3(0.22f, -0.54f, -1.13f);
	/// <summary>
	/// The camera position and look-at point used with SecretCharaPos when the secret-story scene
	/// is shown.
	/// </summary>
	[SerializeField] public Vector3 SecretCameraPos = new Vector3(0.0f, 1.17f, 3.5f);
	[SerializeField] public Vector3 SecretCameraZoomFromRef = new Vector3(0.0f, 1.91f, 1.0f);

	//　モデル情報の保存用
	public GameObject MainChara		   { get{return m_game_chara;} set{m_game_chara = value;} }
	/// <summary>
	/// Must be set before PrincessStatus or UpdateParam is used, because both read PrincessData.id.
	/// </summary>
	public GDSPrincessConfig.Data PrincessData  { get{return m_pri_data;}  set{m_pri_data = value;} }
	public GDSNPCConfig.Npc Npc		   		   { get{return m_npc_cfg;}   set{m_npc_cfg = value;} }
	public GDSCharaConfig.CharaBase CharaBase		 { get{return m_chara_base;}   set{m_chara_base = value;} }

	//　ループ用コントローラーにアクセスするときに使う
	public MainMenuLoopController Controller  { get{return m_controller;} }

	//　ウインドウにアクセスするときに使う。YesNoとかが入る。
	public MenuYesNoWindow		YesNoWin	  { get{return m_yn_win;}	  set{m_yn_win	 = value;} }
	/// <summary>
	/// Shared window and NPC-talk instances that other code assigns through these properties.
	/// Nothing in this class assigns them.
	/// </summary>
	public MenuTouchWaitWindow	TchWaitWin	  { get{return m_tch_wait_win;}	  set{m_tch_wait_win	 = value;} }
	public MenuCommonTalkNPC	CmnTalkNpc	  { get{return m_cmn_talk_npc;}	  set{m_cmn_talk_npc	 = value;} }

	//　パラメーター用で使う
	public TexUICtx FaceCtx		   { get{return m_face_ctx;}   set{m_face_ctx = value;} }

	//　サウンド用Set
	public SoundSet CharaVoice	   { get{return m_chara_voice;}   set{m_chara_voice = value;} }
	/// <summary>
	/// A second sound set kept beside CharaVoice for BGM. PlayVoice only uses CharaVoice.
	/// </summary>
	public SoundSet BgmSound	   { get{return m_bgm_sound_set;}   set{m_bgm_sound_set = value;} }

	/// <summary>
	/// Nothing is cached. Each read fetches the status again from PlayDataManager by
	/// PrincessData.id, so it always reflects the current player data. A null PrincessData throws a
	/// NullReferenceException here.
	/// </summary>
	public GDDPlayerData.PrincessStatus PrincessStatus { get{ return PlayDataManager.PlayerData.GetPrincessStatus(PrincessData.id); } }

	//　パラメーターの保存用
	private GameObject				  m_game_chara;						// ゲーム用Chara
	private GDSPrincessConfig.Data	  m_pri_data;						// お姫様のデータ
	private GDSNPCConfig.Npc		  m_npc_cfg;						// Chara用Config
	private GDSCharaConfig.CharaBase	  m_chara_base;						// Chara用Config
	private MenuYesNoWindow			  m_yn_win;							// YesNoウィンドウ
	private MenuTouchWaitWindow		  m_tch_wait_win;					// タッチ待ちウィンドウ
	private MenuCommonTalkNPC		  m_cmn_talk_npc;					// 会話用NPC
	private TexUICtx				  m_face_ctx;						// テクスチャ付きキャラUI
	/// <summary>
	/// Full width of the FP bar, taken in Awake from the sprite's starting x scale. The bar's x
	/// scale is set to a fraction of this value.
	/// </summary>
	private float					  m_fp_bar_max_len;					// FPバー最大長さ
	private SoundSet m_chara_voice;									// 会話用Set
	private SoundSet m_bgm_sound_set;								// BGM用Set 足りなかったんで入れておく

	// UserParam新設 使い方いろいろ
	/// <summary>
	/// パラメーター
	/// mode		: 移動先UIモード
	///	princess_id	: 姫ID指定(0以下指定時は通常ルート)
	/// </summary>
	public class Param
	{
		/// <summary>
		/// The UI mode to open in. EffectMode falls back to Divide when no Param has been given.
		/// </summary>
		public MenuRoyalRoomLoopEffect.Mode mode;
		/// <summary>
		/// The Param summary says values of 0 or below mean the normal route. Because the field is
		/// unsigned, 0 is the only such value.
		/// </summary>
		public uint princess_id;
		public bool is_skip_revive_eff;
		/// <summary>
		/// Both BGM fade flags default to true, so a Param built with only mode set keeps both
		/// fades.
		/// </summary>
		public bool enable_bgm_fadeout_effect_bgn = true;
		public bool enable_bgm_fadein_effect_end = true;
	}
	/// <summary>
	/// May be null, and EffectMode handles that case.
	/// </summary>
	public Param UserParam { get; set; }
	
	/// <summary>
	/// Example: with UserParam null this returns Mode.Divide. With UserParam.mode set, it returns
	/// that mode.
	/// </summary>
	public MenuRoyalRoomLoopEffect.Mode EffectMode { get { return UserParam != null ? UserParam.mode : MenuRoyalRoomLoopEffect.Mode.Divide; } }
	/// <summary>
	/// Only stored here. Nothing in this class reads or writes it.
	/// </summary>
	public bool IsLevelUp { get; set; }
	public SoundData BGM { get; set; }
	
	private void Awake()
	{
		// Registers this instance before anything else, so the static MenuRoyalRoomLoop can reach
		// its fields from the loops and from MainStart.
		MenuRoyalRoomLoop.SetMainScript(this);
		// Read before any SetFriendPointBar call, which depends on it. SpriteFpBar must be
		// assigned in the inspector or Awake throws.
		m_fp_bar_max_len = SpriteFpBar.transform.localScale.x;
		// Each state id is linked to one loop object, so the ids in MenuRoyalRoomLoop.Loop must
		// stay one-to-one with these four loops.
		m_controller.AddLoop( (int)MenuRoyalRoomLoop.Loop.Top,			m_loop_top			);
		// The id cast from each enum value is the key the controller uses to find that loop.
		m_controller.AddLoop( (int)MenuRoyalRoomLoop.Loop.TalkSelect,	m_loop_talk_sel		);
		m_controller.AddLoop( (int)MenuRoyalRoomLoop.Loop.SecretSelect,	m_loop_secret_sel	);
		m_controller.AddLoop( (int)MenuRoyalRoomLoop.Loop.Effect,		m_loop_effect		);
	}

	/// <summary>
	/// 破棄直前
	/// </summary>
	void OnDestroy()
	{
		// Destroys the model spawned for the scene so it does not outlive the menu.
		if (MainChara != null)
		{
			Destroy (MainChara);
			MainChara = null;
		}
		
		// Clears the static reference so MenuRoyalRoomLoop stops pointing at a destroyed script.
		MenuRoyalRoomLoop.SetMainScript(null);
	}
	
	// ---------------------------------------------
	/// <summary>
	/// 初めの１回だけ処理
	/// </summary>
	/// <returns>イテレータ</returns>
	// ---------------------------------------------
	IEnumerator Start()
	{
		// Start runs as a coroutine. UI control is turned back on only after MainStart has fully
		// finished.
		yield return StartCoroutine(MenuRoyalRoomLoop.MainStart());
		GameManager.EnableUIControl();
	}
	
	// ---------------------------------------------
	// フレーム毎
	// ---------------------------------------------
	void Update()
	{
		// The loops update before the base menu's per-frame processing.
		m_controller.Update();
		MainMenuUpdate();
	}
	
	public void EndMenu()
	{
		// Input is blocked first, so the player can press nothing during the fade and teardown.
		// Nothing here turns it back on.
		GameManager.DisableUIControl();
		StartCoroutine (EndMenuCoroutine());
	}
	
	IEnumerator EndMenuCoroutine() 
	{
		// Teardown runs in a fixed order. The top-depth fade-out runs until it reports done, then
		// MainEnd completes, then the submenu closes with the bottom depth. Because MainEnd waits
		// for the fade, the scene is hidden before it changes.
		MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Top );
		while( MenuFade.IsFadeOut() == false ) { yield return null; }
		yield return StartCoroutine(MenuRoyalRoomLoop.MainEnd());
		EndSubMenu( false, MenuFade.FadeDepth.Bottom );
	}
	
	// ---------------------------------------------
	//  コールバック
	// ---------------------------------------------
	void OnButtonPress(MenuCommonButton.PressInfo _press)
	{
		// Events are forwarded by name as strings. The loops must handle these exact names to
		// receive them.
		m_controller.CallEvent("OnButtonPress", _press);
	}
	
	void OnButtonClick(GameObject _obj)
	{
		m_controller.CallEvent("OnButtonClick", _obj);
	}
	
	void OnButtonDrag(MenuCommonButton.DragInfo _drag)
	{
		m_controller.CallEvent("OnButtonDrag", _drag);
	}

	// 声の再生
	public SoundData PlayVoice(int _id)
	{
		// The voice plays on the SE channel from the CharaVoice set. The SoundData returned by
		// SoundManager is passed back so the caller can keep hold of the playing sound.
		return SoundManager.Play(SND_TYP.SE, CharaVoice, _id);
	}
	
	// パラメータの更新
	public void UpdateParam()
	{
		// Refreshes all three displays from PrincessStatus. Each of the three reads performs its
		// own lookup.
		SetFriendPoint(PrincessStatus.fp, PrincessStatus.MaxFP);
		SetComunityPoint(PrincessStatus.com);
		SetFriendLevel(PrincessStatus.flv);
	}
	
	// 仲良しLvの更新
	public void SetFriendLevel(uint _lv)
	{
		// Bounds come from level cap entry 0. The displayed level is clamped between them, but the
		// colour test uses the unclamped value. Example: with min 1 and max 50, an input of 60
		// shows "50" in yellow, and 49 shows "49" in white.
		int min = GDDPlayerData.GetPrincessLvCap(0).min;
		int max = GDDPlayerData.GetPrincessLvCap(0).max;
		int cap_lv = Common.Math.Limit((int)_lv,min,max);
		
		LabelLvNow.text = string.Format (cap_lv.ToString());
		
		if(_lv >= max)
		{
			LabelLvNow.color = Color.yellow;
		}
		else
		{
			LabelLvNow.color = Color.white;
		}
	}
	
	// 共感力のLvの更新
	public void SetComunityPoint(uint _com)
	{
		// max_com is the Com needed for the top level of cap entry 0. The label is clamped to
		// 0..max_com and turns yellow once the raw value reaches it. Example: if 500 Com is
		// needed, 620 shows "500" in yellow.
		byte max_lv = GDDPlayerData.GetPrincessLvCap(0).max;
		uint max_com = GameDataManager.PrincessConfig.GetNeedComNum(max_lv);
		uint cap_com = Common.Math.Limit(_com,0u,max_com);
		
		LabelComNow.text = string.Format (cap_com.ToString());
		
		if(_com >= max_com)
		{
			LabelComNow.color = Color.yellow;
		}
		else
		{
			LabelComNow.color = Color.white;
		}
	}

	// FPの更新
	public void SetFriendPoint(uint _fp_now, uint _fp_max)
	{
		// Fills the current-value label and the "/max" label. The ratio is passed on as a float.
		// Example: 30 and 120 give "30", "/120" and a bar rate of 0.25.
		LabelFpNow.text		 = _fp_now.ToString();
		LabelFpMax.text		 = "/"+_fp_max.ToString();
		
		SetFriendPointBar(_fp_now / (float)_fp_max);
	}

	public void SetFriendPointBar(float _rate)
	{
		// The target x scale is the rate times the full width. Example: a full width of 200 and a
		// rate of 0.25 give 50. A zero or negative result hides the sprite instead of scaling it
		// to nothing.
		float ber_rate = _rate * m_fp_bar_max_len;
		
		if(ber_rate <= float.Epsilon)
		{
			SpriteFpBar.gameObject.SetActive(false);
		}
		else
		{
			SpriteFpBar.gameObject.SetActive(true);
			// Only x changes. y is kept and z is forced to 1.
			SpriteFpBar.transform.localScale = new Vector3(ber_rate,SpriteFpBar.transform.localScale.y,1);
		}
	}

	//　お姫様会話用データ
	[System.Serializable]
	public class TalkNode
	{
		[SerializeField] public GameObject		Parent;			    // 会話メニュー親オブジェクト
		[SerializeField] public GameObject		IconRoot;			// Iconルートオブジェクト
		[SerializeField] public UILabelGradation	LabelName;		// 会話の名前
		[SerializeField] public GameObject		PriceRoot;			// 料金部分のオブジェクトルート
		[SerializeField] public UILabelGradation	LabelPriceNum;		// 会話料金
		[SerializeField] public GameObject		UnlockRoot;			// レベル不足ルートオブジェクト
		[SerializeField] public UILabelGradation	LabelUnlockNum;		// 会話解放Lv
		[SerializeField] public MenuCommonButton	ButtonBuy;		// 購入ボタン
		[SerializeField] public GameObject		Icon;			    // Icon
		[SerializeField] public Collider		ColliderBG;		    // BGのCollider
		
		
		// -------------------------------------------
		// コピー関数
		// -------------------------------------------
		public static MenuRoyalRoomScript.TalkNode Copy(string _name, MenuRoyalRoomScript.TalkNode _base)
		{
			// A null template gives null rather than throwing.
			if(_base == null)
			{
				return null;
			}
			// Clones the whole template hierarchy, then makes the clone active and places it under
			// the template's own parent at the template's local position. The clone starts on top
			// of the template until the caller moves it.
			GameObject cObj = Instantiate(_base.Parent) as GameObject;
			
			cObj.SetActive(true);
			Common.Utility.ResetTransform(cObj.transform,_base.Parent.transform.parent);
			cObj.transform.localPosition = _base.Parent.transform.localPosition;
			cObj.transform.name = _name;
			
			MenuRoyalRoomScript.TalkNode return_data = new MenuRoyalRoomScript.TalkNode();
			return_data.Parent		 = cObj;
			// Each reference in the new node is found among the clone's children by the name of
			// the matching template child. Those children's names must therefore be unique within
			// the node, or the wrong object may be found.
			return_data.IconRoot		 = Common.Utility.FindChildren(_base.IconRoot.name,cObj,false);
			return_data.LabelName		 = Common.Utility.FindComponentChildren<UILabelGradation>(_base.LabelName.name		,cObj);
			return_data.PriceRoot		 = Common.Utility.FindChildren(_base.PriceRoot.name,cObj,false);
			return_data.LabelPriceNum		 = Common.Utility.FindComponentChildren<UILabelGradation>(_base.LabelPriceNum.name	,cObj);
			return_data.UnlockRoot	 = Common.Utility.FindChildren(_base.UnlockRoot.name,cObj,false);
			return_data.LabelUnlockNum		 = Common.Utility.FindComponentChildren<UILabelGradation>(_base.LabelUnlockNum.name	,cObj);
			return_data.ButtonBuy		 = Common.Utility.FindComponentChildren<MenuCommonButton>(_base.ButtonBuy.name		,cObj);
			
			
			// The Icon lookup resolves to a child of the clone in the same way.
			return_data.Icon		 = Common.Utility.FindChildren(_base.Icon.name,cObj,false);
			
			return return_data;
		}
	}

	//　秘伝会話用データ
	[System.Serializable]
	public class SecretStoryNode
	{
		public GameObject			Parent;			        // 秘伝メニュー親オブジェクト

		public UISprite			SprLock;              // ロック表示
		public UISprite			SprBack;
		public UILabelGradation	LabelNumber;	    // 番号文字列
		public UILabelGradation	LabelTitle;	    // タイトル文字列


		// -------------------------------------------
		// コピー関数
		// -------------------------------------------
		public static SecretStoryNode Copy(string _name, SecretStoryNode _source)
		{
			// Works like TalkNode.Copy: it clones Parent and re-finds each sprite and label in the
			// clone by the template child's name.
			if(_source == null)
			{
				return null;
			}

			GameObject cObj = Instantiate(_source.Parent) as GameObject;
			
			cObj.SetActive(true);
			// Reparenting and copying localPosition places the clone exactly where the template
			// sits.
			Common.Utility.ResetTransform(cObj.transform, _source.Parent.transform.parent);
			cObj.transform.localPosition = _source.Parent.transform.localPosition;
			cObj.transform.name = _name;
			
			SecretStoryNode return_data = new SecretStoryNode();
			return_data.Parent		 = cObj;

			return_data.SprLock		 = Common.Utility.FindComponentChildren<UISprite>(_source.SprLock.name, cObj);
			return_data.SprBack		 = Common.Utility.FindComponentChildren<UISprite>(_source.SprBack.name, cObj);
			return_data.LabelNumber   = Common.Utility.FindComponentChildren<UILabelGradation>(_source.LabelNumber.name, cObj);
			return_data.LabelTitle	 = Common.Utility.FindComponentChildren<UILabelGradation>(_source.LabelTitle.name, cObj);
		
			return return_data;
		}
	}


	/// <summary>
	/// Serializable so the six animation slots can be filled in the inspector through the AnimeList
	/// field.
	/// </summary>
	[Serializable]
	public class AnimeObjectList
	{
		//　ステータス用オブジェクト
		[SerializeField]
		public MenuRoyalRoomAnime Status;
		[SerializeField]
		public MenuRoyalRoomAnime Slider;
		
		//　下のメニュー用オブジェクト
		[SerializeField]
		public MenuRoyalRoomAnime DivideButton;
		[SerializeField]
		public MenuRoyalRoomAnime BackButton;
		[SerializeField]
		public MenuRoyalRoomAnime TalkButton;
		[SerializeField]
		public MenuRoyalRoomAnime SecretButton;

		/// <summary>
		/// Gives the same visibility and quick flags to all six animations. Every slot must be
		/// assigned, or this throws at the first empty one.
		/// </summary>
		public void VisibleAll(bool _is_enable, bool _is_quick)
		{
			Status.Visible(_is_enable, _is_quick);
			Slider.Visible(_is_enable, _is_quick);
			
			DivideButton.Visible(_is_enable, _is_quick);
			BackButton.Visible(_is_enable, _is_quick);
			TalkButton.Visible(_is_enable, _is_quick);
			SecretButton.Visible(_is_enable, _is_quick);
		}
	}
}
