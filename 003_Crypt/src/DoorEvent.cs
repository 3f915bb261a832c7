/*
 * Runs a door cutscene with a caption. SetupDoorEvent shows normal or boss door meshes, binds the
 * door model's animation and camera, and reads caption timings; SetupTelopAtlas or SetupTelopLabel
 * then builds the caption under a TelopRoot panel. EventStart plays a cue and the clip, after
 * which Update advances m_CountTime, fades every caption widget from those timings, and clears
 * IsPlaying once the clip stops. EventFinish fades the cue and WaitFinish reports its end, while
 * Clear destroys the door and caption and releases any held telop asset. Setup must precede
 * EventStart, since it fills the clip name, timings and widget list Update reads.
 */
using UnityEngine;
using System.Collections;

public class DoorEvent : MonoBehaviour
{
	/// <summary>
	/// Chooses which caption SetupTelop builds; BOSS and BOSS_BATTLE also switch SetupDoorEvent to
	/// the boss door meshes, and the three battle types hand their asset handle to Clear.
	/// </summary>
	[System.Serializable]
	public enum TelopType
	{
		NONE = 0,
		
		ROUTE,
		GOLD,
		BOSS,
		
		SUB_BOSS_BATTLE,
		BOSS_BATTLE,
		SUBJUGATE,
	};

	/// <summary>
	/// Selects both the clip __SetupDoorRes binds and the cue EventStart plays; NONE leaves the
	/// clip name empty, so no cue plays and EnableSkip stays false.
	/// </summary>
	[System.Serializable]
	public enum DoorAnimeType
	{
		NONE = 0,
		
		OPEN,
		CLOSE,
		BOSS,
	};

	/// <summary>
	/// m_sub_type indexes the ROUTE position table, so it must be 0 to 7; m_level becomes a
	/// two-digit sprite suffix for the battle types; m_hdl is an asset handle that Clear deletes
	/// for the battle types.
	/// </summary>
	[System.Serializable]
	public class TelopParam
	{
		public DoorEvent.TelopType m_type;
		public int		m_level			= 0;
		public int		m_sub_type		= 0;
		public string	m_path			= string.Empty;
		public int		m_hdl			= -1;
	};

	private const string DOOR_NORMAL_L_NAME = "door_a_l";
	private const string DOOR_NORMAL_R_NAME = "door_a_r";
	private const string DOOR_BOSS_L_NAME	= "door_b_l";
	private const string DOOR_BOSS_R_NAME	= "door_b_r";

	/// <summary>
	/// Clip names; __SetupDoorRes compares the chosen name against BOSS_ANIME to switch to the boss
	/// caption timings.
	/// </summary>
	private static readonly string BOSS_ANIME = "door_boss";
	private static readonly string DOOR_OPEN_ANIME = "door_open";
	private static readonly string DOOR_CLOSE_ANIME = "door_close";

	[SerializeField]
	private string m_AnimeName = string.Empty;

	[SerializeField]
	private GameObject	m_ResDoor			= null;
	[SerializeField]
	private Shader		m_Shader			= null;
	[SerializeField]
	private UIFont		m_SkipFont			= null;
	[SerializeField]
	private UISprite	m_LimitedBattleBG	= null;

	/// <summary>
	/// Stored by SetupDoorEvent; while it is null both caption setup methods return early.
	/// </summary>
	private TelopParam m_TelopParam = null;

	/// <summary>
	/// True from EventStart until Update sees the clip stop.
	/// </summary>
	private bool m_IsPlaying	 = false;
	/// <summary>
	/// Latches true once the count reaches the caption's fade-out end.
	/// </summary>
	private bool m_IsPlayingFadeOut = false;
	private bool m_IsFinish		 = false;

	private Animation	m_DoorAnime		= null;
	private GameObject	m_TelopObj		= null;
	private UIPanel		m_TelopPanel	= null;
	/// <summary>
	/// Every widget under the caption panel, captured after the caption is built so Update can set
	/// one shared alpha on all of them.
	/// </summary>
	private UIWidget[]	m_PanelWidgets	= null;

	private DoorEvent.DoorAnimeType m_DoorAnimeType = DoorAnimeType.NONE;

	private SoundData m_NowPlayingSE = null;
	private bool	m_IsFadeFinish	= false;

	/// <summary>
	/// Seconds since EventStart, compared against the caption second marks below.
	/// </summary>
	private float	m_CountTime					= 0f;

	/// <summary>
	/// Caption timings in seconds, converted from frame counts at 30 frames per second by
	/// __SetupDoorRes; zero until a TelopTiming component is found.
	/// </summary>
	private float	m_TelopInStartSec			= 0f;
	private float	m_TelopInEndSec				= 0f;
	private float	m_TelopOutStartSec			= 0f;
	private float	m_TelopOutEndSec			= 0f;
	
	private float	m_InDuration				= 0f;
	private float	m_OutDuration				= 0f;

	private float	m_SEDulation				= 0f;

	private int		m_HdlTelop					= -1;
	/// <summary>
	/// Fraction of the clip's normalized time after which EnableSkip allows skipping; 0.3 means 30
	/// percent of the clip.
	/// </summary>
	private float	m_SkipRatio					= 0.3f;

	/// <summary>Telop リソースがロードされたか</summary>
	public bool IsTelopLoaded
	{
		get { return MenuResourceManager.IsLoadedResource("TelopRoot"); }
	}

	/// <summary>Destroy時の動作</summary>
	void OnDestroy()
	{
		MenuResourceManager.RemoveResource("TelopRoot");
	}

	/// <summary>MonoBehavourメソッド</summary>
	private IEnumerator Start()
	{
		// Requests the shared caption resource that SetupTelopLabel and __SetupTelop instantiate;
		// OnDestroy releases it.
		MenuResourceManager.LoadResource("TelopRoot");
		while (MenuResourceManager.IsLoadedResource("TelopRoot") == true)
		{
			yield return null;
		}
	}

	/// <summary>Update</summary>
	private void Update()
	{
		// Runs only between EventStart and the clip's end; with no door animation bound nothing
		// fades.
		if (m_DoorAnime != null && m_IsPlaying == true)
		{
			float alpha = 0f;

			// Fade in: alpha rises linearly from the in-start mark. Example: marks of 1.0 s and
			// 1.5 s give a 0.5 s duration, so at 1.25 s alpha is 0.5. A zero or negative duration
			// shows the caption at once.
			if (m_CountTime >= m_TelopInStartSec)
			{
				if (m_InDuration > 0f)
				{
					alpha = (m_CountTime - m_TelopInStartSec) / m_InDuration;
				}
				else
				{
					alpha = 1f;
				}
			}

			// A zero out-start means no fade-out; otherwise, when it lies after the in-start, the
			// fade-out value replaces the fade-in value. Example: out marks 3.0 s and 3.5 s give
			// alpha 0.5 at 3.25 s.
			if ((m_TelopOutStartSec != 0f)
			&&	(m_CountTime >= m_TelopOutStartSec))
			{
				if (m_TelopOutStartSec > m_TelopInStartSec)
				{
					if (m_OutDuration > 0f)
					{
						alpha = 1f - (m_CountTime - m_TelopOutStartSec) / m_OutDuration;

						if (m_CountTime >= m_TelopOutEndSec)
						{
							m_IsPlayingFadeOut = true;
						}
					}
					else
					{
						alpha = 1f;
					}
				}
			}

			// m_PanelWidgets is filled only by a caption setup, so without one no widget is
			// touched.
			if (m_TelopPanel != null && m_PanelWidgets != null)
			{
				foreach (UIWidget w in m_PanelWidgets)
				{
					w.alpha = alpha;
				}
			}

			// Checked after the alpha write, so the caption is still updated on the frame the clip
			// ends.
			bool isPlaying = m_DoorAnime.IsPlaying(m_AnimeName);
			if (isPlaying == false)
			{
				m_IsPlaying = false;
			}

			// Advanced after the checks, so each frame compares against the time reached by the
			// previous frame.
			m_CountTime += Time.deltaTime;
		}
	}

	//-----------------------------------------------
	// public Method
	//-----------------------------------------------
	/// <summary>DoorEvent初期設定</summary>
	public void SetupDoorEvent(GameObject _resDoor, DoorEvent.DoorAnimeType _type, TelopParam _param = null, UIAtlas _atlas = null)
	{
		// The caption type, not _type, picks the door meshes: BOSS and BOSS_BATTLE show the boss
		// pair and hide the normal pair, while any other type or a null param does the reverse.
		// Missing child objects are skipped.
		m_TelopParam = _param;
		m_DoorAnimeType = _type;

		GameObject doorL = Common.Utility.FindChildren(DOOR_NORMAL_L_NAME, _resDoor);
		GameObject doorR = Common.Utility.FindChildren(DOOR_NORMAL_R_NAME, _resDoor);

		GameObject doorBossL = Common.Utility.FindChildren(DOOR_BOSS_L_NAME, _resDoor);
		GameObject doorBossR = Common.Utility.FindChildren(DOOR_BOSS_R_NAME, _resDoor);
		
		if (_param != null
		&&  (_param.m_type == TelopType.BOSS
		||   _param.m_type == TelopType.BOSS_BATTLE))
		{
			print("Door Event Boss");

			if (doorL != null)
			{
				doorL.renderer.enabled = false;
			}

			if (doorR != null)
			{
				doorR.renderer.enabled = false;
			}

			if (doorBossL != null)
			{
				doorBossL.renderer.enabled = true;
			}

			if (doorBossR != null)
			{
				doorBossR.renderer.enabled = true;
			}
		}
		else
		{
			print("Door Event Normal");

			if (doorL != null)
			{
				doorL.renderer.enabled = true;
			}
			
			if (doorR != null)
			{
				doorR.renderer.enabled = true;
			}
			
			if (doorBossL != null)
			{
				doorBossL.renderer.enabled = false;
			}
			
			if (doorBossR != null)
			{
				doorBossR.renderer.enabled = false;
			}
		}

		// Runs after the mesh toggle; it stores the door, clip name, animation and timings that
		// EventStart and Update need.
		__SetupDoorRes(_resDoor, _type);
	}

	/// <summary>TelopTelop設定(Atlas)</summary>
	public void SetupTelopAtlas(UIAtlas _atlas)
	{
		// Requires SetupDoorEvent first; a null atlas builds no caption, so Update has no widgets
		// to fade.
		if (m_TelopParam == null)
		{
			print("Must Call SetupDoorEvent before SetupTelopAtlas");
			return;
		}

		if (_atlas != null)
		{
			__SetupTelop(m_TelopParam, _atlas);
		}
	}

	/// <summary>Telop設定(Label)</summary>
	public void SetupTelopLabel(string _telopStr, bool _limited_battle = false)
	{
		if (m_TelopParam == null)
		{
			print("Must Call SetupDoorEvent before SetupTelopAtlas");
			return;
		}
		// Builds a text caption instead of sprites; the GUI layer is applied to every created
		// child.
		int layer = LayerMask.NameToLayer("GUI");

		m_TelopObj = MenuResourceManager.CreateGameObject("TelopRoot");
		if (m_TelopObj == null)
		{
			return;
		}

		m_TelopObj.transform.parent = this.transform;
		m_TelopPanel = m_TelopObj.GetComponentInChildren<UIPanel>();
		if (m_TelopPanel == null)
		{
			return;
		}

		GameObject panelObj = m_TelopPanel.gameObject;
		// Removes a Telop left by an earlier setup before building a new one; Unity destroys it at
		// the end of the frame, so both briefly coexist.
		Transform beforeTelop = panelObj.transform.Find("Telop");
		if ( beforeTelop != null )
		{
			Destroy(beforeTelop.gameObject);
		}

		GameObject telopR = MenuLayoutParts.CreateChild("Telop", panelObj, layer);

		GameObject telopNameR = MenuLayoutParts.CreateChild("Name", telopR, layer);
		UILabel telopLabel = MenuLayoutParts.CreateLabel(
					telopNameR, m_SkipFont, UIWidget.Pivot.Center, _telopStr,
					74.3f, 0);
		telopLabel.effectStyle		= UILabel.Effect.Outline;
		telopLabel.effectColor		= Color.black;
		telopLabel.effectDistance	= new Vector2(1.0f, 1.0f);
		telopLabel.color			= Color.white;
		// Wrap width for the caption text, matching the limited-battle labels below.
		telopLabel.lineWidth		= 1280;
		
		telopNameR.transform.localPosition = new Vector3(Common.UI.ScreenHalf.x, -683f);

		//limitedbattle
		if( _limited_battle == true ) {
			GameObject telopLimited = MenuLayoutParts.CreateChild("LimitedBattle",telopR,layer);
			//文字テキスト
			UILabelGradation telopLimitedLabel = MenuLayoutParts.CreateGradationText(
						telopLimited, layer, m_SkipFont, UIWidget.Pivot.Center,
						GameDataManager.SystemText.SearchTextString("battle_limited_battle_telop"),
						70f, 0f, Vector2.zero, 0);

			//背景用
			GameObject telopBG = MenuLayoutParts.CreateChild("LimitedBattleBG",telopR, layer);
			UISprite telopBGSprite = GameManager.AddComponentNoDuplication<UISprite>(telopBG);

			if (telopBGSprite != null)
			{
				telopBGSprite.atlas = m_LimitedBattleBG.atlas;
				telopBGSprite.spriteName = m_LimitedBattleBG.spriteName;
			}

			//詳細テキスト
			GameObject telopExpo = MenuLayoutParts.CreateChild("LimitedBattleExpo",telopR, layer);
			UILabelGradation telopExpoLabel = MenuLayoutParts.CreateGradationText(
						telopExpo, layer, m_SkipFont, UIWidget.Pivot.Center,
						GameDataManager.SystemText.SearchTextString("battle_limited_battle_telop_expo"),
						40f, 0f, Vector2.zero, 0);


			//文字テキスト
			telopLimitedLabel.effectStyle		= UILabelGradation.EffectGradation.Outline;
			telopLimitedLabel.effectColor		= (new Color32(0x3e, 0x1a, 0x07, 0xff));
			telopLimitedLabel.effectDistance	= new Vector2(3f, 3f);

			telopLimitedLabel.TopColor			= (new Color32(0xf5, 0x15, 0x2e, 0xff));
			telopLimitedLabel.BottomColor		= (new Color32(0xff, 0xb4, 0x00, 0xff));
			
			telopLimitedLabel.lineWidth		= 1280;

			//詳細テキスト
			telopExpoLabel.effectStyle		= UILabelGradation.EffectGradation.Outline;
			telopExpoLabel.effectColor		= (new Color32(0x00, 0x00, 0x00, 0xff));
			telopExpoLabel.effectDistance	= new Vector2(2f, 2f);

			telopExpoLabel.TopColor			= (new Color32(0xff, 0xff, 0x00, 0xff));
			telopExpoLabel.BottomColor		= (new Color32(0xff, 0x6d, 0x00, 0xff));
			
			telopExpoLabel.lineWidth		= 1280;


			telopLimited.transform.localPosition = new Vector3(Common.UI.ScreenHalf.x,-865f);
			telopBG.transform.localPosition = new Vector3(Common.UI.ScreenHalf.x,-860f, 10f);
			telopExpo.transform.localPosition = new Vector3(Common.UI.ScreenHalf.x,-963f);

			// The band is stretched to the full screen width and 148 units tall, centred between
			// the title and explanation lines.
			telopBG.transform.localScale = new Vector3(Common.UI.ScreenSize.x, 148f);

		}

		// Collected after the children exist and zeroed so the caption stays hidden until Update
		// fades it in.
		m_PanelWidgets = m_TelopPanel.gameObject.GetComponentsInChildren<UIWidget>();
		foreach (UIWidget w in m_PanelWidgets)
		{
			w.alpha = 0f;
		}
	}

	/// <summary>Clear</summary>
	public void Clear()
	{
		// Tears down what this component created or held and marks it finished; the TelopRoot
		// resource itself is released in OnDestroy.
		if (m_ResDoor)
		{
			Destroy(m_ResDoor);
		}
		
		if (m_TelopObj)
		{
			Destroy(m_TelopObj);
		}
		
		// Only the three battle caption types store a handle; -1 means none is held.
		if (m_HdlTelop >= 0)
		{
			AssetLoader.Delete(m_HdlTelop);
		}

		m_IsFinish = true;
	}

	/// <summary>Doorイベント開始</summary>
	public void EventStart()
	{
		// Cleared first so FadeSEVolume skips the fade when no cue is played.
		m_NowPlayingSE = null;

		int cueID = -1;
		if (m_ResDoor)
		{
			m_ResDoor.SetActive(true);

			// OPEN and BOSS share one cue, CLOSE has another, and NONE plays none.
			switch (m_DoorAnimeType)
			{
			case DoorAnimeType.OPEN:
			case DoorAnimeType.BOSS:
				{
					cueID = 20360;
				}
				break;
			case DoorAnimeType.CLOSE:
				{
					cueID = 20370;
				}
				break;
			}
		}

		if (cueID != -1)
		{
			m_NowPlayingSE = SoundManager.Play(SND_TYP.SE, cueID);
		}

		// Stopping first restarts the clip from its beginning even if it was already playing.
		if (m_DoorAnime)
		{
			// アニメーション再生
			m_DoorAnime.Stop();

			m_DoorAnime.Play(m_AnimeName);
			m_IsPlaying = true;

			// Starts at one frame's delta rather than zero, so the first Update already counts one
			// frame.
			m_CountTime = Time.deltaTime;

			if (m_TelopObj)
			{
				// The caption object is reactivated here and appears with whatever alpha Update
				// sets.
				m_TelopObj.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Swaps this object's own camera for an external one: the child named Camera is deactivated
	/// and the door model's camera animation is rebound to _camera, so that child must exist and
	/// hold a Camera.
	/// </summary>
	public void SetAnotherCamera(Camera _camera)
	{
		if (_camera && m_ResDoor)
		{
			Transform camObj = this.transform.FindChild( "Camera" );
			Camera cam = camObj.GetComponent<Camera>();
			cam.gameObject.SetActive(false);

			CameraAnime.SetupCameraAnimeFromModel(_camera, m_ResDoor);
		}
	}

	/// <summary>終了処理</summary>
	public void EventFinish(float _time)
	{
		// Stored in a field because the coroutine reads it for both the fade and the wait.
		m_SEDulation = _time;

		StartCoroutine( FadeSEVolume() );
	}

	/// <summary>
	/// Polled after EventFinish; stays false until FadeSEVolume completes.
	/// </summary>
	public bool WaitFinish()
	{
		return m_IsFadeFinish;
	}

	public IEnumerator FadeSEVolume()
	{
		if (m_NowPlayingSE != null)
		{
			// フェードアウト開始
			m_NowPlayingSE.FadeVolume(0.0f, m_SEDulation);

			// フェードアウト終了まで再生する
			yield return new WaitForSeconds(m_SEDulation);
		}

		// Set on the coroutine's first run when no cue is playing, so WaitFinish turns true at
		// once.
		m_IsFadeFinish = true;

		yield break;
	}

	//-----------------------------------------------
	// private Method
	//-----------------------------------------------
	//----------------------------------------
	// Doorセットアップ
	//----------------------------------------
	private void __SetupDoorRes(GameObject _resDoor, DoorEvent.DoorAnimeType _type)
	{
		if (_resDoor)
		{
			m_ResDoor = _resDoor;

			switch (_type)
			{
			case DoorAnimeType.OPEN:
				m_AnimeName = DOOR_OPEN_ANIME;
				break;
			case DoorAnimeType.CLOSE:
				m_AnimeName = DOOR_CLOSE_ANIME;
				break;
			case DoorAnimeType.BOSS:
				m_AnimeName = BOSS_ANIME;
				break;
            default:
                m_AnimeName = string.Empty;
                break;
			}

			// Binds the door model's camera animation to the first Camera under this object.
			Camera cam = this.GetComponentInChildren<Camera>();
			CameraAnime.SetupCameraAnimeFromModel(cam, m_ResDoor);

			// The door model must contain an Animation; it is stopped so nothing plays before
			// EventStart.
			m_DoorAnime = m_ResDoor.GetComponentInChildren<Animation>();
			m_DoorAnime.Stop();

			// Timings are frame numbers on the door model; without a TelopTiming the second marks
			// keep their previous values, zero by default.
			TelopTiming timing = m_ResDoor.GetComponent<TelopTiming>();
			if (timing != null)
			{
				float  telopInStart  = timing.TelopInStart;
				float  telopInEnd    = timing.TelopInEnd;
				float  telopOutStart = timing.TelopOutStart;
				float  telopOutEnd   = timing.TelopOutEnd;

				if (m_AnimeName == BOSS_ANIME)
				{
					telopInStart  = timing.BossTelopInStart;
					telopInEnd    = timing.BossTelopInEnd;
					telopOutStart = timing.BossTelopOutStart;
					telopOutEnd   = timing.BossTelopOutEnd;
				}

				// Example: an in-start of frame 30 and in-end of frame 45 become 1.0 s and 1.5 s,
				// giving a 0.5 s fade-in.
				const float FPS = 30f;

				m_TelopInStartSec  = telopInStart / FPS;
				m_TelopInEndSec    = telopInEnd / FPS;
				m_TelopOutStartSec = telopOutStart / FPS;
				m_TelopOutEndSec   = telopOutEnd / FPS;
				
				m_InDuration       = m_TelopInEndSec - m_TelopInStartSec;
				m_OutDuration      = m_TelopOutEndSec - m_TelopOutStartSec;
			}
		}
	}

	//-----------------------------------------
	// Telopセットアップ
	//-----------------------------------------
	private void __SetupTelop(TelopParam _param, UIAtlas _atlas)
	{
		m_TelopObj = MenuResourceManager.CreateGameObject("TelopRoot");
		if (m_TelopObj == null)
		{
			return;
		}

		m_TelopObj.transform.parent = this.transform;
		m_TelopPanel = m_TelopObj.GetComponentInChildren<UIPanel>();
		if (m_TelopPanel == null)
		{
			return;
		}

		// Builds the sprites; the handle is kept only for the battle types so Clear can release
		// it.
		SetupTelop(_param, _atlas, m_TelopObj);

		switch (_param.m_type)
		{
		case TelopType.ROUTE:
			break;
		case TelopType.GOLD:
			break;
		case TelopType.BOSS:
			break;
		case TelopType.SUB_BOSS_BATTLE:
			m_HdlTelop = _param.m_hdl;
			break;
		case TelopType.BOSS_BATTLE:
			m_HdlTelop = _param.m_hdl;
			break;
		case TelopType.SUBJUGATE:
			m_HdlTelop = _param.m_hdl;
			break;
		default:
			break;
		}

		// Same hiding step as in SetupTelopLabel, so the sprites start invisible.
		m_PanelWidgets = m_TelopPanel.gameObject.GetComponentsInChildren<UIWidget>();
		foreach (UIWidget w in m_PanelWidgets)
		{
			w.alpha = 0f;
		}
	}

	/// <summary>Telop設定関連</summary>
	[System.Serializable]
	private class TelopInfo
	{
		/// <summary>
		/// One sprite of a caption: child object name, atlas sprite name and local position.
		/// </summary>
		public string  m_name			= string.Empty;
		public Vector2 m_pos			= Vector2.zero;
		public string  m_sprite_name	= string.Empty;

		/// <summary>Contructor</summary>
		public TelopInfo(string _name, string _sprite_name, float _x, float _y)
		{
			m_name			= _name;
			m_sprite_name	= _sprite_name;
			m_pos			= new Vector2(_x, _y);
		}
	};

	/// <summary>テロップ生成</summary>
	public static void SetupTelop(TelopParam _param, UIAtlas _atlas, GameObject _telop_obj)
	{
		// Static so the same captions can be built on any object holding a UIPanel; without a
		// panel nothing is built.
		UIPanel panel = _telop_obj.GetComponentInChildren<UIPanel>();
		if (panel == null)
		{
			return;
		}

		switch (_param.m_type)
		{
		case TelopType.ROUTE:
		{
			// One row per jump count: each row holds the top-left of the type sprite and of the
			// route sprite, with y stored positive and negated below.
			float[,,] pos =	{
							// DugAreaRouteTelop
							{ { 65.0f,523.0f }, { 356.0f,529.0f } },
							{ { 64.0f,525.0f }, { 357.0f,529.0f } },
							{ { 93.0f,526.0f }, { 327.0f,529.0f } },
							{ { 94.0f,525.0f }, { 327.0f,529.0f } },
							{ { 92.0f,525.0f }, { 328.0f,529.0f } },
							{ { 95.0f,525.0f }, { 326.0f,529.0f } },
							{ { 57.0f,525.0f }, { 364.0f,529.0f } },
							{ { 55.0f,526.0f }, { 365.0f,529.0f } },
							};

			int jump_count = _param.m_sub_type;
			string bg_name      = "dug_telop_bg";
			// Example: m_sub_type 0 selects row 0 and the sprite suffix 01.
			string type_name    = "dug_telop_neme" + (jump_count+1).ToString("D2");
			string route_name   = "dug_telop_route";

			TelopInfo[] info = {	new TelopInfo("bg"   , bg_name   , 47.0f                  , -499.0f                  ),
									new TelopInfo("type" , type_name , pos[jump_count,0,0] , -pos[jump_count,0,1] ),
									new TelopInfo("route", route_name, pos[jump_count,1,0] , -pos[jump_count,1,1] ),
								};

			CreateTelop(info, panel.gameObject, _atlas, UIWidget.Pivot.TopLeft);
		}
			break;
		case TelopType.GOLD:
			{
				TelopInfo[] info = {	new TelopInfo("gold_route", "dug_telop_gold", 44f, -499f ) };
				CreateTelop(info, panel.gameObject, _atlas, UIWidget.Pivot.TopLeft);
			}
			break;
		case TelopType.BOSS:
			{
				TelopInfo[] boss		= {	new TelopInfo("boss_route", "dug_telop_boss",  46f , -499f ) };
				CreateTelop(boss, panel.gameObject, _atlas, UIWidget.Pivot.TopLeft);
			}
			break;
		case TelopType.SUB_BOSS_BATTLE:
			{
				float shiftY = -650f;
				
				// m_level is formatted with two digits, so level 3 uses telop_subboss03.
				string subBossName = "telop_subboss" + _param.m_level.ToString("D2");
				TelopInfo[] subBossBattle = { new TelopInfo("boss_battle", subBossName, Common.UI.ScreenHalf.x, shiftY) };
				
				CreateTelop(subBossBattle, panel.gameObject, _atlas, UIWidget.Pivot.Center);
			}
			break;
		case TelopType.BOSS_BATTLE:
			{
				float shiftY = -650f;
				
				string bossName = "telop_boss" + _param.m_level.ToString("D2");
				TelopInfo[] boss = { new TelopInfo("boss_battle", bossName, Common.UI.ScreenHalf.x, shiftY) };
				
				CreateTelop(boss, panel.gameObject, _atlas, UIWidget.Pivot.Center);
			}
			break;
		case TelopType.SUBJUGATE:
			{
				float shiftY = -650f;
				
				string bossName = "telop_boss" + _param.m_level.ToString("D2");
				string thitheiName = "telop_subjugation";
				
				UIAtlas.Sprite bossSprite = _atlas.GetSprite(bossName);
				UIAtlas.Sprite thitheiSprite = _atlas.GetSprite(thitheiName);

				// Places the subjugation sprite directly below the centred boss sprite: with boss
				// height 100 and subjugation height 60, y is -650 - 50 - 30 = -730. Both sprites
				// must exist in the atlas.
				float thitheiShiftY = shiftY - (bossSprite.outer.height / 2) - (thitheiSprite.outer.height / 2);
				
				TelopInfo[] teitheiTelop = { new TelopInfo("boss_battle", bossName, Common.UI.ScreenHalf.x, shiftY),
											 new TelopInfo("boss_subjugation", "telop_subjugation", Common.UI.ScreenHalf.x, thitheiShiftY)};
				
				CreateTelop(teitheiTelop, panel.gameObject, _atlas,UIWidget.Pivot.Center);
			}
			break;
		}
	}

	/// <summary>Atlas取得</summary>
	public static string GetTelopAtlasPath(TelopType _type)
	{
		// Only the two battle types have a dedicated atlas; every other type returns an empty
		// string.
		string pathStr = string.Empty;
		switch (_type)
		{
		case TelopType.BOSS_BATTLE:			{ pathStr = "Menu/Telop/AtlasPrefab_TelopBoss";		} break;
		case TelopType.SUB_BOSS_BATTLE:		{ pathStr = "Menu/Telop/AtlasPrefab_TelopSubBoss";	} break;
		}
		return pathStr;
	}

	/// <summary>テロップ生成</summary>
	private static void CreateTelop(TelopInfo[] _info, GameObject _parent, UIAtlas _atl, UIWidget.Pivot _pivot = UIWidget.Pivot.TopLeft)
	{
		int layer = LayerMask.NameToLayer("GUI");

		// Any previous Telop child is destroyed first, so repeated setups replace rather than
		// stack captions.
		Transform beforeTelop = _parent.transform.Find("Telop");
		if ( beforeTelop != null )
		{
			Destroy(beforeTelop.gameObject);
		}
		GameObject telop = MenuLayoutParts.CreateChild("Telop", _parent, layer);

		foreach (TelopInfo info in _info)
		{
			// Null entries are skipped without creating a child.
			if (info == null) {  continue;  }

			GameObject child = MenuLayoutParts.CreateChild(info.m_name, telop, layer);
			UISprite sprite	 = MenuLayoutParts.CreateSprite(child, _atl, _pivot, info.m_sprite_name, 0);

			child.transform.localPosition = new Vector3(info.m_pos.x, info.m_pos.y);
		}
	}

	//-----------------------------------------------
	// Property
	//-----------------------------------------------
	/// <summary>Door</summary>
	public GameObject ResDoor	{ get { return m_ResDoor; } }

	/// <summary>Telop obj</summary>
	public GameObject ObjTelop	{ get { return m_TelopObj; } }

	/// <summary>再生中か</summary>
	public bool IsPlaying		{ get { return m_IsPlaying; } }

	/// <summary>再生中か(FadeOutフレーム)</summary>
	public bool IsPlyaingFadeOut { get { return m_IsPlayingFadeOut; } }

	/// <summary>終了演出が終わったか</summary>
	public bool IsFinish		{ get { return m_IsFinish; } }

	/// <summary>Shader</summary>
	public Shader Shader		{ get { return m_Shader; } }

	/// <summary>テロップパラメータ</summary>
	public TelopParam Param		{ get { return m_TelopParam; } }

	/// <summary>スキップ可能か</summary>
	public bool EnableSkip		{
		// Skipping is allowed only once the clip has played past m_SkipRatio of its length; with
		// no clip name it is refused.
		get {
			// アニメーションが設定されて無ければスキップ禁止
			if (string.IsNullOrEmpty(m_AnimeName))
			{
				return false;
			}

			// 再生位置が規定割合に達していればスキップ可能
			if (m_DoorAnime[m_AnimeName].normalizedTime >= m_SkipRatio)
			{
				return true;
			}

			return false;
		}
	}
};
