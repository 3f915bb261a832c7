/*
 * Plays a scripted cutscene made from this object's child transforms. Build requests a loaded
 * object for each leaf child, plus a map, effects and a cfg text, and counts requests against
 * completions so IsLoaded can report when all have answered. Once IsPlay is set and loading is
 * done, Update starts playback and steps through the cmr object's clips in sorted name order as
 * cuts. It drives each synced object's animation time from the camera clip and fires timed Event
 * objects parsed from the cfg assets by the static tag handlers. LateUpdate copies the animated
 * camera and light nulls onto the real camera and lights, and OnDestroy restores what was changed.
 */
using UnityEngine;

/// <summary>
/// イベントOBJ ロジック.
/// </summary>
public class EventObjectLogic : MonoBehaviour
{
	// struct.
	private struct Cut
	{
		/// <summary>
		/// Holds one cut's parsed events, filled by EV_CUT and the event tag handlers; cutName is
		/// compared with the current clip name from m_cutMotName so UpdateEvent can find the cut
		/// through SearchCutDataIndex.
		/// </summary>
		public string cutName;
		/// <summary>
		/// Sized by EV_CUT_EVENT_LIST_BEG, which grows it by each list's declared count; unused
		/// slots stay null, and UpdateEvent stops scanning at the first null slot.
		/// </summary>
		public Event[] eventData;
		/// <summary>
		/// Number of AddEvent calls so far, including events that were dropped for lack of room.
		/// </summary>
		public int eventDataNum;

		/// <summary>
		/// Stores the event in the next free slot. When the array is full the event is dropped and
		/// logged, yet the count still rises, so the log reports how many were attempted: with room
		/// for 4 events, a fifth logs NowNum[5].
		/// </summary>
		public void AddEvent(Event _ev)
		{
			if(eventData.Length <= eventDataNum)
			{
				++eventDataNum;
				Debug.LogError("*****[ERROR] Event Max Num Over Cut[" + cutName + "] NowNum[" + eventDataNum + "]");
				return;
			}

			eventData[eventDataNum] = _ev;
			++eventDataNum;
		}
	}

	public struct EvObj
	{
		/// <summary>
		/// One playable object: obj is the loaded instance that is shown and animated, and
		/// evDataObj is the child transform of this object it was built from, whose name is used
		/// for all name lookups and whose animation is copied onto obj.
		/// </summary>
		public GameObject obj;
		public GameObject evDataObj;
		/// <summary>
		/// The clip state PlayAnime set for the current cut; Update writes the cut time into it
		/// each frame, and null means the object is not synced to the cut clock.
		/// </summary>
		public AnimationState animeState;
		/// <summary>
		/// preParent, preScale and preActive are captured while building and are put back by
		/// OnDestroy.
		/// </summary>
		public Transform preParent;
		public Vector3 preScale;
		public bool preActive;
		/// <summary>
		/// Set by EventPlayMotion so that later cut changes in PlayAnime neither hide nor stop this
		/// object.
		/// </summary>
		public bool activeContinue;
	}

	public struct EffectPlayInfo
	{
		/// <summary>
		/// An effect whose running animation Update resets to startTime on the frame after
		/// EventPlayMotion spawned it.
		/// </summary>
		public GameObject effObj;
		public float startTime;
	}

	public struct EventPlayMotInfo
	{
		// モーション名.
		public string motName;
		// 開始時間.
		public float startTime;
		/// <summary>
		/// When true, startTime from the FuncPlayMotionName callback replaces the event's own start
		/// time; a null motName makes EventPlayMotion skip playback but still report success.
		/// </summary>
		public bool enableStartTime;
	}
	// コールバック関数.
	public delegate EventPlayMotInfo FuncGetPlayMotInfo(GameObject _evObj, EventPlayMotion _event);

	// member.

	private EventObject m_param = null;
	/// <summary>
	/// The Camera and Camera_Interest nulls found under the cmr object; LateUpdate places the real
	/// camera at the first and aims it at the second.
	/// </summary>
	private Transform m_cameraPosObject = null;
	private Transform m_cameraRefObject = null;
	/// <summary>
	/// Lights found under the light00 object: a directional light, a point light, and a
	/// point_light_clr null whose scale carries the point light's color.
	/// </summary>
	private Transform m_lightDirObject = null;
	private Light m_lightPtObject = null;
	private Transform m_lightPtColorObject = null;
	/// <summary>
	/// EventLight on the light00 child, used whenever the current cut's light object carries none.
	/// </summary>
	private EventLight m_defaultLightInfo = null;
	private EventLight m_currentLightInfo = null;
	/// <summary>
	/// The event text panel and its label and fade tween, taken from ControlMessage in Build and
	/// shown by UpdateText.
	/// </summary>
	private UIPanel m_textPanel;
	private UILabel m_textLabel;
	private TweenAlpha m_textFadeAlpha;
	/// <summary>
	/// Exposes the array itself, so events can change an entry's fields, such as animeState and
	/// activeContinue, in place.
	/// </summary>
	public EvObj[] EvObject { get { return m_object; } }
	/// <summary>
	/// Sized to every transform under this object, but only the first m_objectNum entries are
	/// filled; SetupAttach walks the full length and skips the empty entries by their null fields.
	/// </summary>
	private EvObj[] m_object;
	/// <summary>
	/// Clip names of the cmr object's animation sorted case-insensitively, so cut order follows the
	/// names, for example c010, C020, c030.
	/// </summary>
	private string[] m_cutMotName;
	public int ObjectNum { get { return m_objectNum; } }
	private Camera m_camera = null;
	private AspectCamera m_aspectCamera = null;
	/// <summary>
	/// LightData components that were active when playback began; entries that were inactive are
	/// nulled so LoadActiveLightData reactivates only the recorded ones.
	/// </summary>
	private LightData[] m_activeLightDataAll = null;
	private GameObject m_currentLightObject = null;
	private LightData m_currentLightData = null;
	private LightData m_mainMapLightData = null;
	/// <summary>
	/// Indexes into m_object, left at -1 until a cmr or a light00 object has been stored.
	/// </summary>
	private int m_cameraAnimeObjectIndex = -1;
	private int m_lightObjectIndex = -1;
	private bool m_saveAspectCameraFlag;
	/// <summary>
	/// Elapsed event time: one frame is added at start, then deltaTime each unpaused frame;
	/// m_totalTime is the sum of all cut clip lengths.
	/// </summary>
	private float m_playTime;
	private float m_totalTime;
	/// <summary>
	/// QualitySettings.shadowDistance saved at playback start; -1 means nothing was saved, so
	/// OnDestroy leaves the setting alone.
	/// </summary>
	private float m_shadowDistance = -1.0f;
	private int m_objectNum;
	private int m_cutNum;
	/// <summary>
	/// Build adds one per requested load and each completion callback adds one to m_loadedCount,
	/// and the callbacks shown here count failures too, so IsLoaded waits until every request has
	/// answered.
	/// </summary>
	private int m_loadReqCount;
	private int m_loadedCount;
	private int m_playCutIndex;
	private int m_buildCutIndex;
	private EventText m_currentText = null;
	/// <summary>
	/// A text set by an EventText; UpdateText moves it into m_currentText on its next run.
	/// </summary>
	private EventText m_reserveText = null;
	private int m_currentTextIndex;
	private bool m_updateCurrentTextIndex;
	private float m_showTextTime;
	private string[] m_currentStringText = null;
	/// <summary>
	/// Per main character slot, the evDataObj name whose animation was added to that character, so
	/// OnDestroy can delete that animation again.
	/// </summary>
	private string[] m_loadMainCharaAnime = new string[3];
	/// <summary>
	/// True only after Build has run, every load has answered and, when a map was created,
	/// MapManager reports it loaded.
	/// </summary>
	public bool IsLoaded { get { return m_isBuild && (m_loadedCount >= m_loadReqCount) && ((m_mapObj == null) || MapManager.IsLoadMap); } }

	/// <summary>
	/// Reads the request flag kept on EventObject, gated by loading and by having at least one cut;
	/// setting it writes only the flag.
	/// </summary>
	public bool IsPlay { get { return m_isPlay && this.IsLoaded && m_cutNum > 0; } set { m_isPlay = value; } }
	/// <summary>
	/// Several state fields forward to the EventObject found in Awake, so their values live on that
	/// component and they cannot be used before Awake.
	/// </summary>
	private bool m_isPlay { get { return m_param.IsPlay; } set { m_param.IsPlay = value; } }
	public bool IsPlaying { get { return m_isPlaying; } }
	private bool m_isPlaying;
	public bool IsPause { get { return m_isPause; } }
	private bool m_isPause;
	public bool IsEnd { get { return m_isEnd; } }
	private bool m_isEnd;
	public bool IsLandscape { get { return m_isLandscape; } set { m_isLandscape = value; } }
	private bool m_isLandscape { get { return m_param.IsLandscape; } set { m_param.IsLandscape = value; } }
	private bool m_isLastCutLoop { get { return m_param.IsLastCutLoop; } set { m_param.IsLastCutLoop = value; } }
	private string m_loadMap { get { return m_param.LoadMap; } set { m_param.LoadMap = value; } }
	private bool m_isBuild;
	private string m_mapMotion { get { return m_param.MapMotion; } set { m_param.MapMotion = value; } }
	private string m_prevMapMotion;
	private string[] m_loadEffect { get { return m_param.LoadEffect; } set { m_param.LoadEffect = value; } }
	private TextAsset[] m_cfgData { get { return m_param.CfgData; } set { m_param.CfgData = value; } }
	public bool IsLoadText { get { return m_param.IsLoadText; } set { m_param.IsLoadText = value; } }
	private byte[] m_textData;
	private GDSText m_text;
	private Cut[] m_cutData;
	private int m_cutDataNum;
	private string m_soundSetName { get { return m_param.SoundSetName; } set { m_param.SoundSetName = value; } }
	private SoundSet m_soundSet = null;
	private bool m_prevEnableFootSE;
	public SoundSet soundSet { get { return m_soundSet; } set { m_soundSet = value; } }
	private SoundData[] m_soundDataList;
	private SoundData m_voiceData = null;
	public SoundData VoiceData { get { return m_voiceData; } set { m_voiceData = value; } }
	/// <summary>
	/// Indexes without a check, so it needs a cmr object to have been stored.
	/// </summary>
	public EvObj CameraAnimeObj { get { return m_object[m_cameraAnimeObjectIndex]; } }
	/// <summary>
	/// Returns a default EvObj with null fields when no light00 object exists.
	/// </summary>
	public EvObj LightAnimeObj { get { return ((m_lightObjectIndex >= 0) ? (m_object[m_lightObjectIndex]) : default(EvObj)); } }
	/// <summary>
	/// Null once m_playCutIndex has moved past the last cut.
	/// </summary>
	public string CutName { get { return (m_playCutIndex < m_cutNum) ? m_cutMotName[m_playCutIndex] : null; } }
	/// <summary>
	/// Time of the camera object's current clip, the cut clock that every synced object follows.
	/// </summary>
	public float CutNowTime { get { return ((m_cameraAnimeObjectIndex < m_objectNum) && (m_object[m_cameraAnimeObjectIndex].animeState != null)) ? m_object[m_cameraAnimeObjectIndex].animeState.time : 0.0f; } }
	/// <summary>
	/// Converts at 30 frames per second, so 2.5 s gives frame 75.
	/// </summary>
	public float CutNowFrame { get { return this.CutNowTime * 30.0f; } }
	public float CutTotalFrame { get { return ((m_cameraAnimeObjectIndex < m_objectNum) && (m_object[m_cameraAnimeObjectIndex].animeState != null)) ? m_object[m_cameraAnimeObjectIndex].animeState.length * 30.0f : 0.0f; } }
	public float NowFrame { get { return m_playTime * 30.0f; } }
	public float TotalFrame { get { return m_totalTime * 30.0f; } }
	private bool m_isBgmPause;
	private GameObject m_mapObj = null;
	/// <summary>
	/// When false, OnDestroy restores parents and scales but leaves each object's active state as
	/// it is.
	/// </summary>
	private bool m_enablePreActiveOnDestroy = true;
	public bool IsEnablePreActiveOnDestroy { get { return m_enablePreActiveOnDestroy; } set { m_enablePreActiveOnDestroy = value; } }
	/// <summary>
	/// Optional lookup that returns an existing object for a base name, letting Build reuse it
	/// instead of loading; reused objects keep their name and parent until OnDestroy restores them.
	/// </summary>
	public System.Func<string, GameObject, GameObject> FuncGetOtherChara { get { return m_funcGetOtherChara; } set { m_funcGetOtherChara = value; } }
	private System.Func<string, GameObject, GameObject> m_funcGetOtherChara;
	public FuncGetPlayMotInfo FuncPlayMotionName { get{ return m_funcPlayMotionName; } set{ m_funcPlayMotionName = value; } }
	private FuncGetPlayMotInfo m_funcPlayMotionName = null;
	private bool m_prevActiveSceneRenderer;
	private Vector3 m_prevPosSceneRenderer = new Vector3();
	/// <summary>
	/// Effects queued by EventPlayMotion; Update applies their start times and clears the list each
	/// frame.
	/// </summary>
	public System.Collections.Generic.List<EffectPlayInfo> ListEffectPlayInfo { get { return m_listEffectPlayInfo; } }
	private System.Collections.Generic.List<EffectPlayInfo> m_listEffectPlayInfo = new System.Collections.Generic.List<EffectPlayInfo>();
	// スクリプトタグ定義.
	static private readonly ScriptInterpreter.Tag[] TagTable = new ScriptInterpreter.Tag[]
	{
		new ScriptInterpreter.Tag(EV_CUT_LIST_BEG),
		new ScriptInterpreter.Tag(EV_CUT),
		new ScriptInterpreter.Tag(EV_CUT_EVENT_LIST_BEG),
		new ScriptInterpreter.Tag(EV_CUT_EVENT),
	};

	/// <summary>
	/// Fetches EventObject here so the forwarding properties work by the time Start or Update runs.
	/// </summary>
	private void Awake()
	{
		m_param = this.GetComponent<EventObject>();
	}

	private void Start()
	{
		// Build needs CharaManager; if it is not loaded yet, Update keeps calling Build each frame
		// until it is.
		if(CharaManager.IsLoadedCharaManager)
		{
			if(m_isBuild == false)
				this.Build();
		}
	}

	/// <summary>
	/// Issues every load request for the event and returns at once; results arrive through
	/// callbacks that count toward IsLoaded. When a different main map is up, it waits for pending
	/// asset loads by returning without setting m_isBuild, so Update calls it again, then clears
	/// that map and forces unused assets out.
	/// </summary>
	private void Build()
	{
		// マップ生存チェック
		if(MapManager.GetMainMap() != null && MapManager.GetMainMap().name != m_loadMap && string.IsNullOrEmpty(m_loadMap) == false)
		{
			// マップ切り替え戦闘バトル.
			if(AssetLoader.GetLoadNum() > 0)
			{
				print("*****[WARNING] EventObjectLogic.WaitLoading(" + AssetLoader.GetLoadNum() + ")");
				return;
			}

			// マップを切り替える.
			print("*****[WARNING] EventObjectLogic.ClearMap()");
			MapManager.ClearMainMap();

			// GCする.
			print("*****[WARNING] EventObjectLogic.UnloadUnUsedAssetsForce()");
			AssetLoader.UnloadUnUsedAssetsForce();
		}

		// Set only after the map check has passed, so an early return above leaves Build to be
		// retried.
		m_isBuild = true;

		// The panel is activated just long enough to find its label and tween and to snap the
		// tween to alpha 0 with zero duration, then hidden until UpdateText shows it.
		m_textPanel = ControlMessage.PanelEvent;
		if(m_textPanel != null)
		{
			m_textPanel.alpha = 0.0f;
			m_textPanel.gameObject.SetActive(true);

			m_textLabel = m_textPanel.GetComponentInChildren<UILabel>();
			m_textFadeAlpha = m_textPanel.gameObject.GetComponent<TweenAlpha>();
			if(m_textFadeAlpha != null)
			{
				m_textFadeAlpha.alpha = 0.0f;
				m_textFadeAlpha.duration = 0.0f;
				m_textFadeAlpha.Play(false);
			}

			m_textPanel.gameObject.SetActive(false);
		}

		// Loaded objects that are not reused are parented under this null, which is itself
		// attached to this object once the loop is done.
		GameObject obj_parent = new GameObject("ObjNull");
		if(m_camera != null)
		{
			m_camera.transform.parent = obj_parent.transform;
		}

		// The default sound set name is se_ followed by this object's name.
		if(string.IsNullOrEmpty(m_soundSetName))
		{
			m_soundSetName = "se_" + this.name;
		}
		m_soundSet = SoundManager.LoadSoundSet(m_soundSetName);

		// チャラクター状態保存.
		bool[] charaActiveFlag = new bool[3];
		// Records which of the three main characters are active before any of them is created
		// below, for later restoration.
		for(uint i = 0; i < 3; ++i)
		{
			EditChara ec = CharaManager.GetMainChara(i);
			charaActiveFlag[i] = (ec != null) ? (ec.gameObject.activeSelf) : false;
		}

		// GetComponentsInChildren also returns this object's own transform.
		Transform[] tr = this.GetComponentsInChildren<Transform>();
		m_object = new EvObj[tr.Length];
		for(int i = 0; i < tr.Length; ++i)
		{
			Transform ob = tr[i];
			// Only leaf transforms become objects, plus any transform whose name contains light00
			// even with children; children of a node whose name starts with light00 are skipped,
			// being reached through the loaded light instead.
			if(ob.childCount > 0	// ロケータを除く
			&& ob.name.IndexOf("light00") < 0	// "light00"は別途処理
			)continue;
			if(ob.parent.name.IndexOf("light00") == 0)	// ライトの子ども
				continue;

			// Completion callback shared by every load path: activates the object for setup,
			// ensures a GameCharaLogic, copies the evDataObj's animation onto it, counts the load,
			// restores the previous active state, then sets up camera, light or shadow by the
			// evDataObj name. It captures ob, so each loop pass gets its own.
			System.Action<GameObject, bool> funcLoaded = delegate(GameObject _obj, bool _success)
			{
				print("CallBackLoaded(" + _obj.name + ")");
				bool actv = _obj.activeSelf;
				_obj.gameObject.SetActive(true);

				GameCharaLogic chara = _obj.GetComponent<GameCharaLogic>();
				if(chara == null)
					chara = _obj.AddComponent<GameCharaLogic>();

				chara.ExtAnimeName = null;
				chara.AddAnimation(ob.gameObject);
				if(chara.animation != null)
				{
					// Clips start only when PlayAnime plays them.
					chara.animation.playAutomatically = false;
				}

				chara.EnableYodare = false;

				m_loadedCount++;
				if(actv == false)
				{
					_obj.SetActive(false);
				}

				if(ob.name.IndexOf("cmr") == 0)
				{
					// カメラ.
					m_cameraPosObject = chara.SearchChild("Camera");
					m_cameraRefObject = chara.SearchChild("Camera_Interest");

					Animation anim = chara.animation;
					if(anim != null)
					{
						// Each clip of the cmr object is one cut, and m_totalTime sums their
						// lengths: clips of 4 s and 6 s give 10 s, so TotalFrame reads 300.
						m_cutMotName = new string[anim.GetClipCount()];
						m_cutNum = 0;
						m_totalTime = 0.0f;
						foreach(AnimationState state in anim)
						{
							m_cutMotName[m_cutNum] = state.name;
							m_totalTime += state.length;
							m_cutNum++;
						}
						if(m_cutNum > 1)
						{
							// Sorting fixes the cut order independently of the order the Animation
							// component yields its clips.
							System.Array.Sort(m_cutMotName, System.StringComparer.OrdinalIgnoreCase);
						}
					}
				}
				else if(ob.name.IndexOf("light00") == 0)
				{
					// ライト.
					m_defaultLightInfo = ob.GetComponent<EventLight>();

					m_lightDirObject = chara.SearchChild("dir_light");
					// A Light is added only when dir_light has none; it is a hard-shadowed
					// directional light, left disabled until UpdateLight turns it on.
					if(m_lightDirObject != null && m_lightDirObject.light == null)
					{
						Light l = m_lightDirObject.gameObject.AddComponent<Light>();
						l.type = LightType.Directional;

						l.shadows = LightShadows.Hard;

						// ライトの判定は比較するので、明示的にオフにしていく
						l.enabled = false;
					}

					Transform ptlight = chara.SearchChild("point_light");
					if(ptlight != null)
					{
						// An existing point Light is reused and a new one is enabled explicitly;
						// either way its GameObject is hidden until PlayAnime activates it for a
						// cut the light object plays.
						m_lightPtObject = ptlight.light;
						if(m_lightPtObject == null)
						{
						m_lightPtObject = ptlight.gameObject.AddComponent<Light>();
						m_lightPtObject.enabled = true;	// GameObject が非アクティブの場合がるので
						m_lightPtObject.type = LightType.Point;
						}
						m_lightPtObject.gameObject.SetActive(false);
					}

					m_lightPtColorObject = chara.SearchChild("point_light_clr");
				}
				else if(_obj.GetComponent<CharaLoader>() != null)
				{
					// A circle shadow is set up for character loads whose names start with c
					// (unless they contain cp8), with eb or ec, or with v.
					if((ob.name[0] == 'c' && ob.name.IndexOf("cp8") < 0)
					|| (ob.name[0] == 'e' && (ob.name[1] == 'b' || ob.name[1] == 'c'))
					|| ob.name[0] == 'v')
					{
						CharaManager.SetupCircleShadow(chara);
					}
				}
			};

			// The base name is the text before the first underscore, so cb0000_01 becomes cb0000;
			// a name with no underscore, or one starting with it, is kept whole.
			string name = ob.name;
			int idx = name.IndexOf('_');
			if(0 < idx)
				name = name.Substring(0, idx);

			GameObject other = null;
			bool otherChara = false;
			if(m_funcGetOtherChara != null)
			{
				// A reused object reports completion through its CharaLoader; its original parent,
				// scale and active state are recorded at slot m_objectNum, which the code below
				// then fills.
				other = m_funcGetOtherChara(name, obj_parent);

				if(other != null)
				{
					CharaLoader loader = CharaLoader.GetLoader(other);
					loader.AddFuncLoadEnd(funcLoaded);
					otherChara = true;
					m_object[m_objectNum].preParent = other.transform.parent;
					m_object[m_objectNum].preScale = other.transform.localScale;
					m_object[m_objectNum].preActive = other.activeSelf;
				}
			}

			if(other == null)
			{
				// These names select a main player character slot instead of a normal load.
				if(ob.name.IndexOf("cb0000") == 0
				|| ob.name.IndexOf("cb1000") == 0
				|| ob.name.IndexOf("cb2000") == 0)
				{
					// The third character gives the slot, so cb1000 gives slot 1; slots at or
					// beyond the current party size are skipped without a slot or a load count.
					uint playerIndex = (uint)(ob.name[2] - '0');	// n番目のプレイヤーキャラ.
					uint partyNum = 0;
					// Party size comes from the battle when a BattleManager exists, otherwise from
					// the player's save data.
					if(BattleManager.GetBattleManagerObject() != null)
					{
						partyNum = BattleManager.GetPartyNum();
					}
					else
					{
						partyNum = (uint)PlayDataManager.PlayerData.PartyNum;
					}

					if(playerIndex >= partyNum) // プレイヤー数に含まないキャラの場合はスキップ.
						continue;

					// Uses the motion only if the two digits at offset 6 of the evDataObj name
					// equal the loaded character's motion skeleton type formatted as 00, so type 3
					// needs 03 there. On a match the slot is looked up again and filled with the
					// character; otherwise the animation is destroyed and the load counted
					// directly.
					System.Action<GameObject, bool> funcLoaded2 = delegate(GameObject _obj, bool _error)
					{
						EditChara loadedChara = _obj.GetComponent<EditChara>();
						if(ob.name.IndexOf( ((int)GDSCharaPartsList.GetMotionSkeletonType(loadedChara.skeletonType)).ToString("00"), 6) == 6)
						{
							// スケルトンタイプに合うモーションのみ使用.
							int loadedIndex = SearchObjectIndex(ob.name, false);
							// The search passes false because this slot's obj is still null at
							// this point.
							if(loadedIndex >= 0)
							{
								m_object[loadedIndex].obj = _obj;
								m_object[loadedIndex].preScale = _obj.transform.localScale;
							}

							funcLoaded(_obj, true);
							// Remembered so OnDestroy can delete this animation from the main
							// character.
							m_loadMainCharaAnime[playerIndex] = ob.name;
							// Outside battle the character gets non-battle weapon attachment and
							// shadows enabled.
							if(BattleManager.GetBattleManagerObject() == null)
							{
								CharaManager.ChangeWeaponAttach(loadedChara, false);
								loadedChara.ChangeEnableShadow(true);
							}
						}
						else
						{
							UnityEngine.Component.Destroy(ob.animation);
							m_loadedCount++;
						}
					};

					// The slot is reserved and its evDataObj set before the create call, so the
					// callback's name search can find it.
					int obj_idx = m_objectNum;
					m_objectNum++;
					m_loadReqCount++;
					m_object[obj_idx].evDataObj = ob.gameObject;

					EditChara chara = CharaManager.CreateMainChara(playerIndex, GDSCharaPartsList.SkeletonType.None, true, -1, funcLoaded2);
					m_object[obj_idx].preParent = chara.transform.parent;
					m_object[obj_idx].preScale = chara.transform.localScale;
					// preActive comes from the state recorded before any creation, not from the
					// character's current state.
					m_object[obj_idx].preActive = charaActiveFlag[playerIndex];
					if(charaActiveFlag[playerIndex] == false)
					{
						chara.transform.localPosition = new Vector3(0.0f, -1000.0f, 0.0f);	// Inactiveでもワールド外へ移動する
						chara.gameObject.SetActive(false);
					}
					continue;
				}
			}

			if(other == null)
			{
				// Normal load by base name; a null result falls through to the effect check.
				other = CharaManager.LoadChara(name, funcLoaded);
			}

			// エフェクト読み込み.
			if(other == null && EffectManager.IsEffectName(name) == true)
			{
				// The slot index is captured because m_objectNum will have moved on by the time
				// the effect resource arrives.
				int objIndex = m_objectNum;
				// 表示用エフェクト.
				EffectManager.LoadResourceRequest(name, EffectManager.GROUP_ID.EVENT_EFF, delegate(GameObject _res)
				{
					GameObject resource = _res;
					if(resource != null)
					{
						// The instance takes the evDataObj name, joins the shared parent, and its
						// billboards face the event camera when one was created earlier.
						GameObject gobj = Instantiate(resource) as GameObject;
						if(gobj != null)
						{
							m_object[objIndex].obj = gobj;
							m_object[objIndex].preScale = gobj.transform.localScale;

							gobj.name = ob.name;
							gobj.transform.parent = obj_parent.transform;

							if(m_camera != null)
							{
								Billboard[] bills = gobj.GetComponentsInChildren<Billboard>();
								if(bills != null)
								{
									foreach(Billboard bill in bills)
									{
										bill.m_Transform = m_camera.transform;
									}
								}
							}

							funcLoaded(gobj, true);
						}
						else
						{
							// A failed instantiation or a missing resource still counts as loaded,
							// so IsLoaded can become true.
							m_loadedCount++;
						}
					}
					else
					{
						m_loadedCount++;
					}
				});
				m_object[objIndex].evDataObj = ob.gameObject;

				m_loadReqCount++;
				m_objectNum++;
			}
			else if(other != null)
			{
				// Reused or loaded-by-name object: its slot is filled now, while funcLoaded runs
				// later from the loader.
				int obj_idx = m_objectNum;
				m_object[obj_idx].obj = other;
				m_object[obj_idx].preScale = other.transform.localScale;
				// Reused objects keep their own name and parent.
				if(otherChara == false)
				{
					m_object[obj_idx].obj.name = ob.name;
					m_object[obj_idx].obj.transform.parent = obj_parent.transform;
				}

				m_object[obj_idx].evDataObj = ob.gameObject;
				if(ob.name.IndexOf("cmr") == 0)
				{
					m_cameraAnimeObjectIndex = obj_idx;
				}
				else if(ob.name.IndexOf("light00") == 0)
				{
					m_lightObjectIndex = obj_idx;

					// Children of the loaded light object are deactivated, walking from the last
					// child back to the first.
					if(other.transform.childCount > 0)
					{
						for(int cIndex = other.transform.childCount - 1; cIndex >= 0; --cIndex)
						{
							other.transform.GetChild(cIndex).gameObject.SetActive(false);
						}
					}
				}

				m_loadReqCount++;
				m_objectNum++;
			}
			else
			{
				// An object that cannot be loaded gets no slot and no count, so it does not hold
				// back IsLoaded.
				Debug.LogError("*****[ERROR] EventObjectLogic() Failed Load Chara[" + ob.name + "]");
			}
		}
		obj_parent.transform.parent = this.transform;

		if(string.IsNullOrEmpty(m_loadMap) == false)
		{
			m_mapObj = MapManager.CreateMainMap(m_loadMap);
		}

		// エフェクト
		if(m_loadEffect != null)
		{
			// These effects are only requested here; Update instantiates them under this object
			// when playback starts.
			for(int i = 0; i < m_loadEffect.Length; ++i)
			{
				string eff = m_loadEffect[i];
				// A null entry is skipped.
				if(eff == null)
					continue;

				EffectManager.LoadResourceRequest(eff, EffectManager.GROUP_ID.EVENT_EFF);
			}
		}

		// 設定ファイル読み込み.
		m_loadReqCount++;
		// Loads Text/Event/<name>.cfg.bytes into m_textData; if the asset request fails it falls
		// back to reading the bytes directly, and either way the handle is deleted and the load
		// counted.
		AssetLoader.LoadRequest("Text/Event/" + this.name + ".cfg.bytes", delegate(int _hdl, bool _error)
		{
			if(_error == false)
			{
				TextAsset text = AssetLoader.GetAsset<TextAsset>(_hdl);
				if(text != null)
				{
					m_textData = text.bytes;
				}
			}
			else
			{
				byte[] buff = AssetLoader.LoadBytes("Text/Event/" + this.name + ".cfg.bytes");
				if(buff != null)
				{
					m_textData = buff;
				}
			}

			AssetLoader.Delete(_hdl);

			m_loadedCount++;
		},
		// 内部ローダで他のロードを並行してもいいので超先行ってのもあるがテキストが出てこないと困るので優先度にそこそこに高く10にした
		10);
	}

	private void BuildMovie()
	{
	}

	/// <summary>
	/// Undoes what Build and the playback start changed: scene renderer position, shadow distance,
	/// text panel, sound set, effects, map, camera flag, main character animations, each object's
	/// parent, scale and active state, map motion and lights.
	/// </summary>
	private void OnDestroy()
	{
		// The scene renderer was moved far aside at playback start; its saved local position is
		// put back.
		if(m_prevActiveSceneRenderer)
		{
			// オブジェクト元に戻す.
			GameObject sceneObject = null;
			if(SceneManager.Instance != null)
			{
				sceneObject = SceneManager.Instance.gameObject;
			}

			if(sceneObject != null)
			{
				SceneUIScript sceneScript = sceneObject.GetComponentInChildren<SceneUIScript>();
				if(sceneScript != null)
				{
					if(sceneScript.sceneRenderer != null)
					{
						sceneScript.sceneRenderer.transform.localPosition = m_prevPosSceneRenderer;
						m_prevActiveSceneRenderer = false;
					}
				}
			}
		}

		// Restores only when playback start saved a positive value.
		if(m_shadowDistance > 0.0f)
		{
			QualitySettings.shadowDistance = m_shadowDistance;
		}

		if(m_textPanel != null)
		{
			m_textPanel.gameObject.SetActive(false);
		}

		SoundManager.UnloadSoundSet(m_soundSetName);

		EffectManager.RemoveResourceGroup(EffectManager.GROUP_ID.EVENT_EFF);

		// The event's map is deactivated, not destroyed.
		if(string.IsNullOrEmpty(m_loadMap) == false)
		{
			GameObject map = MapManager.GetMainMap();
			if(map) map.SetActive(false);
		}

		// カメラを元に戻す
		if(m_aspectCamera != null)
		{
			// Puts back the projection update flag saved when playback began.
			m_aspectCamera.EnableUpdareProjectionMatrix = m_saveAspectCameraFlag;
			m_aspectCamera = null;
		}

		if(CharaManager.This != null)
		{
			CharaManager.SetEnableFootSE(m_prevEnableFootSE);

			// For each main character that received an event animation, the animation is deleted,
			// the face reset and both weapon objects shown again.
			for(int i = 0; i < m_loadMainCharaAnime.Length; ++i)
			{
				if(m_loadMainCharaAnime[i] != null)
				{
					EditChara chara = CharaManager.GetMainChara((uint)i);
					if(chara != null)
					{
						chara.DeleteAnimation(m_loadMainCharaAnime[i]);
						m_loadMainCharaAnime[i] = null;
						chara.PlayFaceAnime(GameCharaLogic.FaceType.Normal);

						if(chara.wepObj != null)
						{
							chara.wepObj.SetActive(true);
						}
						if(chara.wepObj2 != null)
						{
							chara.wepObj2.SetActive(true);
						}
					}
				}
			}
		}

		// Only the filled slots are restored; preParent only when one was recorded, and the active
		// state only when IsEnablePreActiveOnDestroy is set.
		for(int i = 0; i < m_objectNum; ++i)
		{
			GameObject obj = m_object[i].obj;

			// 親を元に戻す
			if(obj != null)
			{
				if(m_object[i].preParent != null)
				{
					obj.transform.parent = m_object[i].preParent;
				}

				obj.transform.localScale = m_object[i].preScale;

				if(m_enablePreActiveOnDestroy)
					obj.SetActive(m_object[i].preActive);
			}
		}

		// マップモーションを戻す
		if(m_mapObj != null)
		{
			// Resumes the map motion that was playing before the event, or stops the map animation
			// if none was recorded.
			if(m_mapObj.animation != null)
			{
				if(string.IsNullOrEmpty(m_prevMapMotion) == false)
				{
					m_mapObj.animation.Play(m_prevMapMotion);
				}
				else
				{
					m_mapObj.animation.Stop();
				}
			}
		}

		// 怒涛のライトデータ停止の為にロードメソッド呼んでおく
		this.LoadActiveLightData();
	}

	/// <summary>
	/// Before playback it keeps retrying Build. On the first frame with IsPlay true it runs the
	/// start sequence, and on later frames it advances the cut clock until the last cut ends.
	/// </summary>
	private void Update()
	{
		if(this.IsPlay == true)
		{
			if(this.IsPlaying == false)
			{
				// 再生開始
				for(int i = 0; i < 3; ++i)
				{
					// All three main characters are reset to the local origin and hidden; those
					// used by the event become visible when PlayAnime plays their clips.
					EditChara ec = CharaManager.GetMainChara((uint)i);
					if(ec != null)
					{
						ec.transform.localPosition = Vector3.zero;
						ec.transform.localRotation = Quaternion.identity;
						ec.gameObject.SetActive(false);
					}
				}

				m_isPlaying = true;
				m_isEnd = false;
				m_shadowDistance = QualitySettings.shadowDistance;

				AssetLoader.UnloadUnUsedAssetsForce();

				// SaveActiveLightData must run before UpdateLight so that the main map light and
				// the list of lights to restore are known.
				SaveActiveLightData();

				// Attachments and cfg parsing run here rather than in Build because they need the
				// loaded objects and the loaded text data.
				this.SetupAttach();
				this.SetupCfg();

				m_playCutIndex = 0;
				// IsPlay guarantees at least one cut, so index 0 exists.
				string startAnime = m_cutMotName[0];
				PlayAnime(startAnime, false);

				// イベントに付属するエフェクトを作る.
				for(int effIndex = 0; effIndex < m_loadEffect.Length; ++effIndex)
				{
					// Null names and effects whose resource is not available are skipped.
					if(m_loadEffect[effIndex] == null)
						continue;

					GameObject effRes = EffectManager.GetResource(m_loadEffect[effIndex]);
					if(effRes == null)
						continue;

					GameObject effObj = Instantiate(effRes) as GameObject;
					if(effObj != null)
					{
						effObj.transform.parent = this.transform;
					}
				}

				// One sound slot per cut, indexed by m_playCutIndex in PlaySE and read by
				// PauseAnime.
				m_soundDataList = new SoundData[m_cutNum];

				// 画面をフェードイン
				MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Top);

				// With no camera from CreateCamera, the main camera or the first camera under this
				// object's root is used; a created camera is activated and a different main camera
				// hidden.
				if(m_camera == null)
				{
					m_camera = Camera.main;
					if(m_camera == null)
						m_camera = this.transform.root.GetComponentInChildren<Camera>();
				}
				else
				{
					m_camera.gameObject.SetActive(true);
					// メインカメラは何かの Awake でオンになるかもしれないで
					Camera mainCam = Camera.main;
					if(mainCam != null && mainCam != m_camera)
					{
						mainCam.gameObject.SetActive(false);
					}
				}
				if(m_camera != null)
				{
					m_camera.enabled = true;
					// The AspectCamera's projection update flag is saved, forced on during
					// playback and restored in OnDestroy.
					m_aspectCamera = m_camera.GetComponent<AspectCamera>();
					if(m_aspectCamera != null)
					{
						m_saveAspectCameraFlag = m_aspectCamera.EnableUpdareProjectionMatrix;
						m_aspectCamera.EnableUpdareProjectionMatrix = true;
					}
				}

				if(m_mapObj == null)
				{
					m_mapObj = MapManager.GetMainMap();
				}
				if(m_mapObj != null)
				{
					m_mapObj.SetActive(true);
					if(m_mapObj.animation != null)
					{
						// The first enabled state of a playing map animation is remembered so
						// OnDestroy can resume it.
						if(m_mapObj.animation.isPlaying)
						{
							foreach(AnimationState state in m_mapObj.animation)
							{
								if(state.enabled)
								{
									m_prevMapMotion = state.name;
									break;
								}
							}
						}

						if(string.IsNullOrEmpty(m_mapMotion) == false)
						{
							m_mapObj.animation.Play(m_mapMotion);
						}
					}
				}

				this.UpdateLight();

				int seNo;
				// The digits after a cut name's first character give its sound id, so a cut named
				// c120 plays sound 120; names whose tail is not an integer play nothing.
				if(int.TryParse(startAnime.Substring(1), out seNo))
				{
					this.PlaySE(seNo);
				}

				m_playTime += Time.deltaTime;	// ロード時間を個別に考慮できない為

				// The foot sound setting is saved for OnDestroy and forced on during the event.
				m_prevEnableFootSE = CharaManager.IsEnableFootSE();
				CharaManager.SetEnableFootSE(true);

				GameObject sceneObject = null;
				if(SceneManager.Instance != null)
				{
					sceneObject = SceneManager.Instance.gameObject;
				}

				if(sceneObject != null)
				{
					SceneUIScript sceneScript = sceneObject.GetComponentInChildren<SceneUIScript>();
					if(sceneScript != null)
					{
						if(sceneScript.sceneRenderer != null)
						{
							// The scene renderer is moved only when it is active, and the flag
							// tells OnDestroy to restore it.
							if(sceneScript.sceneRenderer.gameObject.activeInHierarchy)
							{
								m_prevActiveSceneRenderer = true;
								m_prevPosSceneRenderer = sceneScript.sceneRenderer.transform.localPosition;

								sceneScript.sceneRenderer.transform.localPosition = new Vector3(-10000.0f, 0.0f);
							}
						}
					}
				}
			}
			else if(m_isEnd == false)
			{
				// 再生終了後にてチラつかないようにこのタイミングで戻す.
				foreach(EffectPlayInfo effectPlayInfo in m_listEffectPlayInfo)
				{
					// Applies the start time to each effect queued last frame: the first enabled
					// animation state takes it.
					if(effectPlayInfo.effObj != null && effectPlayInfo.effObj.animation != null)
					{
						foreach( AnimationState animaSte in effectPlayInfo.effObj.animation)
						{
							if(animaSte != null && animaSte.enabled == true)
							{
								animaSte.time = effectPlayInfo.startTime;
								break;
							}
						}
					}
				}
				m_listEffectPlayInfo.Clear();

				this.UpdateText();

				// animeTime keeps the time before this frame's advance, so the fade check can
				// catch the one frame that crosses the fade start.
				float cutNowTime = this.CutNowTime;

				float animeTime = cutNowTime;
				if(this.IsPause == false)
				{
					m_playTime += Time.deltaTime;	// ロード時間を個別に考慮できない為
					cutNowTime += Time.deltaTime;
				}

				// Every synced object gets the same time; non-looping clips have speed 0 from
				// PlayAnime, so this write is what moves them.
				for(int i = 0; i < m_objectNum; ++i)
				{
					AnimationState state = m_object[i].animeState;
					if(state == null)
						continue;

					state.time = cutNowTime;
				}

				AnimationState camAnimState = this.CameraAnimeObj.animeState;

				// カメラの終了前にフェード.
				if(this.IsPause == false)
				{
					if(camAnimState != null)
					{
						if(m_isLastCutLoop == false)
						{
							// On the last cut of a non-looping event, a fade out starts on the
							// frame the time crosses clip length minus fade time: with a 5 s clip
							// and a 1 s fade it fires when the time passes 4 s.
							if(m_playCutIndex + 1 >= m_cutNum)
							{
								float fadeTime = MenuFade.FadeTime;
								float startFadeTime = camAnimState.clip.length - fadeTime;
								if(animeTime <= startFadeTime && cutNowTime > startFadeTime)
								{
									MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
								}
							}
						}
					}
				}

				// A cut ends when the camera clip reaches its end, a normalizedTime of 1, or when
				// no camera state exists.
				if(camAnimState == null || camAnimState.normalizedTime >= 1.0f)
				{
					m_playCutIndex++;
					if (m_playCutIndex < m_cutNum)
					{
						bool loop = false;
						// With IsLastCutLoop the last cut plays looping and IsEnd is set at once,
						// so later frames skip this time-driving branch while UpdateEvent keeps
						// running.
						if(m_isLastCutLoop == true)
						{
							if(m_playCutIndex + 1 >= m_cutNum)
							{
								loop = true;
								m_isEnd = true;
							}
						}
						PlayAnime(m_cutMotName[m_playCutIndex], loop);

						this.UpdateLight();

						int seNo;
						if(int.TryParse(m_cutMotName[m_playCutIndex].Substring(1), out seNo))
						{
							this.PlaySE(seNo);
						}
					}
					else
					{
						 // A null name leaves every object as it is; the flags are then cleared
						 // and lights put back, including the lights hidden at start.
						 PlayAnime(null, true);

						m_isPlay = false;
						m_isPlaying = false;
						m_isEnd = true;

						this.UpdateLight(true);
						this.LoadActiveLightData();
					}
				}
			}

			// Runs every frame while IsPlay holds, including the start frame and after IsEnd is
			// set.
			this.UpdateEvent();
		}
		else if(CharaManager.IsLoadedCharaManager)
		{
			if(m_isBuild == false)
				this.Build();
		}
	}

	/// <summary>
	/// Runs after animation, so the camera and lights follow the animated nulls as posed in this
	/// frame.
	/// </summary>
	private void LateUpdate()
	{
		if(this.IsPlaying == true)
		{
			Camera camera;
			camera = m_camera;
			if(camera != null)
			{
				camera.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				camera.transform.position = m_cameraPosObject.position;

				// The roll is the camera null's local z angle, turned a further 90 degrees back in
				// landscape mode.
				Vector3 angle = m_cameraPosObject.localEulerAngles;
				float rollAngle = angle.z;

				if(this.IsLandscape == true)
				{
					rollAngle -= 90.0f;
				}

				// 一旦角度設定をリセットする（リセットしないとカメラロールを設定するとあらぬ方向を向く
				camera.transform.localRotation = new Quaternion();

				// カメラの注視点設定.
				camera.transform.LookAt(m_cameraRefObject);

				// カメラロール適用
				camera.transform.rotation = camera.transform.rotation
					* Quaternion.AngleAxis(rollAngle, new Vector3(0, 0, -1));

				// The camera null's scale carries lens values: x is the field of view, while y and
				// z become the depth of field focal size and aperture.
				camera.fieldOfView = m_cameraPosObject.localScale.x;

				// ポストエフェクトのキャッシュがビミョーなんだけどな
				WFPostEffect wfpe = camera.GetComponent<WFPostEffect>();
				if(wfpe != null)
				{
					wfpe.DoFParam.focalTransform = m_cameraRefObject;
					LightData ld = m_currentLightData;
					if(ld != null)
					{
						WFPostEffect.DoFParameter param = ld.DOFParam;
						param.focalSize = m_cameraPosObject.localScale.y;
						param.aperture  = m_cameraPosObject.localScale.z;
						ld.SetUpdateFlagPostEff();
					}
				}
			}

			if(m_lightDirObject != null)
			{
				Transform lightDir = this.GetNowLightDir();
				// The directional light takes the chosen source's local rotation as its world
				// rotation, unless the source is its own transform.
				if(lightDir != null && m_lightDirObject.transform != lightDir)
				{
					m_lightDirObject.transform.rotation = lightDir.localRotation;
				}
			}
			if(m_lightPtObject != null && m_lightPtObject.gameObject.activeInHierarchy)
			{
				// The point light's scale carries range in x and intensity in y; its color comes
				// from point_light_clr's scale only when the current EventLight enables that.
				m_lightPtObject.range = m_lightPtObject.transform.localScale.x;
				m_lightPtObject.intensity = m_lightPtObject.transform.localScale.y;
				if(m_lightPtColorObject != null && m_currentLightInfo != null && m_currentLightInfo.EnablePointLightColorNull)
				{
					Vector3 color = m_lightPtColorObject.transform.localScale;
					m_lightPtObject.color = new Color(color[0], color[1], color[2]);
				}
			}
		}
	}

	/// <summary>
	/// Instantiates the camera disabled; Update enables it at playback start, and Build parents it
	/// under the object null only if it exists by then.
	/// </summary>
	public Camera CreateCamera(Camera _cameraRes)
	{
		if(_cameraRes == null)
			return null;

		m_camera = Instantiate(_cameraRes) as Camera;
		if(m_camera != null)
		{
			m_camera.enabled = false;
		}

		return m_camera;
	}

	/// <summary>
	/// Requests a replay: the next Update sees IsPlaying false and runs the start sequence again.
	/// </summary>
	public void Reset()
	{
		m_isPlay = true;
		m_isPlaying = false;
		m_isEnd = false;
	}

	/// <summary>
	/// Switches each object to the named cut clip. Objects that have the clip are activated and
	/// played with time-driven state; the others are hidden when not looping, except activeContinue
	/// objects, left alone, and the light object, which is stopped with its point light hidden.
	/// </summary>
	private void PlayAnime(string _animeName, bool _loop)
	{
		print("EventObjectLogic Play[" + _animeName + "] Loop[" + _loop + "]");

		for(int i = 0; i < m_objectNum; ++i)
		{
			GameObject obj = m_object[i].obj;
			if(obj == null)
				continue;

			bool isPlay = false;
			if(_animeName != null && obj.animation.GetClip(_animeName) != null)
			{
				isPlay = true;
			}

			// An object is left alone when it lacks the clip but the call loops or it is
			// activeContinue; with a null name every object is left alone.
			if(_animeName == null || isPlay == true || _loop == true || m_object[i].activeContinue == true)
			{
				if(isPlay == true)
				{
					obj.SetActive(true);

					if(m_lightObjectIndex == i)
					{
						// ライトGOは非アクティブ化してる可能性があるのでアクティブ化
						if(m_lightPtObject != null)
							m_lightPtObject.gameObject.SetActive(true);
					}

					// An EffectAnimation needs an active hierarchy, so the nearest inactive
					// ancestor that is itself an event object is reactivated; if still inactive,
					// the effect is started while moved to the hierarchy root.
					EffectAnimation effAnime = obj.GetComponent<EffectAnimation>();
					if(effAnime != null)
					{
						if(obj.activeInHierarchy == false)
						{
							for(Transform tr = obj.transform.parent; tr != null; tr = tr.parent)
							{
								if(tr.gameObject.activeSelf == false)
								{
									int parentIndex = SearchObjectIndex(tr.name, true);
									if(parentIndex >= 0)
									{
										if(m_object[parentIndex].obj == tr.gameObject)
										{
											tr.gameObject.SetActive(true);
											break;
										}
									}
								}
							}
						}

						if(obj.activeInHierarchy == false)
						{
							// エフェクト再生不可なのでいったんルートにして移動.
							Transform prevParent = obj.transform.parent;
							obj.transform.parent = obj.transform.root;
							effAnime.Play(_animeName);
							obj.transform.parent = prevParent;
						}
						else
						{
							// エフェクト再生
							effAnime.Play(_animeName);
						}
					}
					else
					{
						// アニメーション再生
						obj.animation.Play(_animeName);
						// Rewind puts the newly played clip back to its start.
						obj.animation.Rewind();
					}

					AnimationState state = obj.animation[_animeName];
					m_object[i].animeState = state;
					if(state != null)
					{
						// Non-looping clips get speed 0 and ClampForever, so only Update's time
						// writes move them and they hold the last pose; they start at one frame's
						// time, or 0 while paused.
						if(_loop == false)
						{
							state.wrapMode = WrapMode.ClampForever;
							state.speed = 0.0f;
							if(this.IsPause == true)
							{
								state.time = 0.0f;
							}
							else
							{
								state.time = Time.deltaTime;
							}
						}
						else
						{
							state.wrapMode = WrapMode.Loop;
						}
					}
				}
				else if(_loop == false && m_object[i].activeContinue == false)
				{
					obj.animation.Stop();
					m_object[i].animeState = null;
				}
			}
			else
			{
				if(m_lightObjectIndex != i)
				{
					obj.SetActive(false);
				}
				else
				{
					obj.animation.Stop();
					m_object[i].animeState = null;

					// ライトは非アクティブ化する
					if(m_lightPtObject != null)
						m_lightPtObject.gameObject.SetActive(false);

				}
			}
		}
	}

	/// <summary>
	/// Pauses or resumes each cut sound, the voice and the BGM, and BGM is resumed only when this
	/// object paused it. It needs playback to have started, since m_soundDataList is created then.
	/// </summary>
	public void PauseAnime(bool _is_pause)
	{
		m_isPause = _is_pause;

		foreach(SoundData soundData in m_soundDataList)
		{
			if(soundData == null)
				continue;

			soundData.Pause(_is_pause);
		}

		if(m_voiceData != null)
		{
			m_voiceData.Pause(_is_pause);
		}

		// BGMも止める
		SoundData bgmData = SoundManager.GetBGM();
		if(_is_pause)
		{
			if(bgmData != null && !bgmData.IsPause()){
				bgmData.Pause(_is_pause);
				this.m_isBgmPause = true;
			}
		}else{
			if(this.m_isBgmPause){
			bgmData.Pause(_is_pause);
			this.m_isBgmPause = false;
			}
		}
	}

	/// <summary>
	/// For each object whose evDataObj has an EventAttach, finds the object whose evDataObj name
	/// equals AttachObjName, then its child named AttachNullName or else its root, and reparents
	/// onto it at zero local position and rotation.
	/// </summary>
	public void SetupAttach()
	{
		for(int i = 0; i < m_object.Length; ++i)
		{
			if(m_object[i].evDataObj == null || m_object[i].obj == null)
				continue;

			EventAttach attach = m_object[i].evDataObj.GetComponent<EventAttach>();
			if(attach == null || string.IsNullOrEmpty(attach.AttachObjName))
				continue;

			for(int j = 0; j < m_object.Length; ++j)
			{
				if(m_object[j].evDataObj == null || m_object[j].obj == null)
					continue;

				if(m_object[j].evDataObj.name == attach.AttachObjName)
				{
					Transform[] trs = m_object[j].obj.GetComponentsInChildren<Transform>();
					Transform tr_attach = m_object[j].obj.transform;
					foreach(Transform tr in trs)
					{
						if(tr.name == attach.AttachNullName)
						{
							tr_attach = tr;
							break;
						}
					}

					Transform tr_obj = m_object[i].obj.transform;
					// Assigning parent keeps the world scale, so the previous local value is
					// applied again.
					Vector3 scl = tr_obj.localScale;
					tr_obj.parent = tr_attach;
					tr_obj.localScale = scl;
					tr_obj.localRotation = Quaternion.identity;
					tr_obj.localPosition = Vector3.zero;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Switches lighting to the current cut's LightData: hides the previous cut light and data
	/// unless they belong to the light object, enables the new ones, copies color and intensity
	/// onto the directional light, then updates post effects and map lighting. With _end it also
	/// hides the directional light and re-enables the source light.
	/// </summary>
	private void UpdateLight(bool _end = false)
	{
		GameObject cutObj = null;
		LightData data = this.GetCutLightData(this.CutName, out cutObj);
		if(data != null)
		{
			if(m_currentLightObject != null)
			{
				if(m_currentLightObject != this.LightAnimeObj.evDataObj)
					m_currentLightObject.SetActive(false);

				// When the old data sits on the light object itself it is only disabled, keeping
				// that object and its cut children active.
				if(m_currentLightData != data)
				{
					if(m_currentLightData.gameObject != this.LightAnimeObj.evDataObj)
					{
						m_currentLightData.gameObject.SetActive(false);
					}
					else if(m_currentLightData != data)	// flareの問題
					{
						m_currentLightData.enabled = false;
					}
				}
			}

			data.gameObject.SetActive(true);

			m_currentLightObject = cutObj;
			m_currentLightObject.SetActive(true);
			m_currentLightData = data;
			m_currentLightData.enabled = true;
			data.UpdateFilterTexture();

			// ライトパラメータ取得
			m_currentLightInfo = m_currentLightObject.GetComponent<EventLight>();
			if(m_currentLightInfo == null)
			{
				// With _end the info is cleared, so LateUpdate stops coloring the point light and
				// GetNowLightDir falls back to the map.
				m_currentLightInfo = m_defaultLightInfo;
			}
			if(_end == true)
			{
				m_currentLightInfo = null;
			}
			if(m_currentLightInfo != null && m_lightPtObject != null)
			{
				m_lightPtObject.color = m_currentLightInfo.PointLightColor;
			}

			if(m_lightDirObject != null)
			{
				// The light to copy is searched in order: the cut object, the current LightData,
				// the light object, then the main map light.
				Light cutLight = m_currentLightObject.light;
				if(cutLight == null)
				{
					cutLight = m_currentLightData.light;
				}

				if(cutLight == null)
				{
					cutLight = this.LightAnimeObj.evDataObj.light;
				}

				if(cutLight == null)
				{
					if(m_mainMapLightData != null)
					{
						cutLight = m_mainMapLightData.light;
					}
				}

				// ライト情報取得.
				EventLight evLight = m_currentLightObject.GetComponent<EventLight>();
				if(evLight == null)
				{
					evLight = m_defaultLightInfo;
				}

				m_lightDirObject.light.enabled = true;	// ライトON

				if(cutLight != null)
				{
					// The source light is switched off so only the directional light shines, and
					// turned back on when the event ends.
					cutLight.enabled = false;
					m_lightDirObject.light.color = cutLight.color;
					m_lightDirObject.light.intensity = cutLight.intensity;
				}

				m_lightDirObject.gameObject.SetActive(true);

				if(_end == true)
				{
					m_lightDirObject.gameObject.SetActive(false);
					m_currentLightData.DOFParam.focalTransform = null;
					if(cutLight != null)
					{
						cutLight.enabled = true;	// ライトON
					}
				}
			}
		
			data.UpdatePostEffect(m_camera);
			data.SetUpdateFlagPostEff();

			MapManager.UpdateLight(data);
		}
	}

	/// <summary>
	/// Keeps the handle per cut so PauseAnime can pause it.
	/// </summary>
	private void PlaySE(int _cutId)
	{
		m_soundDataList[m_playCutIndex] = SoundManager.Play(SND_TYP.SND_TYP_SE, m_soundSet, _cutId);
	}

	/// <summary>
	/// Starts from the main map's LightData, then prefers a LightData on the light object's
	/// evDataObj, then one on its child named after the cut. _retCutObj is the deepest object found
	/// even without LightData: a child c020 lacking one returns that child with the parent's data.
	/// </summary>
	private LightData GetCutLightData(string _cutName, out GameObject _retCutObj)
	{
		LightData data = m_mainMapLightData;
		if(data != null)
		{
			_retCutObj = data.gameObject;
		}
		else
		{
			_retCutObj = null;
		}

		if(m_lightObjectIndex >= 0)
		{
			EvObj lightObj = this.LightAnimeObj;
			GameObject obj = lightObj.evDataObj;
			if(obj != null)
			{
				_retCutObj = obj;

				LightData obj_data = obj.GetComponent<LightData>();
				if(obj_data != null)
				{
					data = obj_data;
				}

				// The cut name is a null CutName after the last cut, in which case no child is
				// looked up.
				Transform cutTransform = (_cutName != null) ? obj.transform.FindChild(_cutName) : null;
				if(cutTransform != null)
				{
					_retCutObj = cutTransform.gameObject;
					obj_data = cutTransform.gameObject.GetComponent<LightData>();
					if(obj_data != null)
					{
						data = obj_data;
					}
				}
			}
		}

		return data;
	}

	/// <summary>
	/// Deactivates each active LightData object except the light object's own, which is only
	/// disabled, and records them; entries that were already inactive are nulled so they stay
	/// inactive later.
	/// </summary>
	private void SaveActiveLightData()
	{
		m_mainMapLightData = MapManager.GetLightData(MapManager.GetMainMap());
		m_activeLightDataAll = UnityEngine.GameObject.FindObjectsOfType(typeof(LightData)) as LightData[];
		for(int i = 0; i < m_activeLightDataAll.Length; ++i)
		{
			LightData data = m_activeLightDataAll[i];
			if(data.gameObject.activeInHierarchy == false)
			{
				m_activeLightDataAll[i] = null;
			}
			else if(data.gameObject != this.LightAnimeObj.evDataObj)
			{
				data.gameObject.SetActive(false);
			}
			else
			{
				data.enabled = false;
			}
		}
	}

	/// <summary>
	/// Re-enables the main map light and reactivates the recorded objects, then clears the list, so
	/// a later call, such as from OnDestroy after playback ended, only re-enables the map light.
	/// </summary>
	private void LoadActiveLightData()
	{
		if(m_mainMapLightData != null)
			m_mainMapLightData.light.enabled				= true;

		if(m_activeLightDataAll == null)
			return;

		for(int i = 0; i < m_activeLightDataAll.Length; ++i)
		{
			LightData data = m_activeLightDataAll[i];
			if(data != null)
			{
				data.gameObject.SetActive(true);
			}
		}

		m_activeLightDataAll = null;
	}

	/// <summary>
	/// Picks the transform whose rotation the directional light copies, by the current EventLight's
	/// type; without one it uses the main map light, or null when there is none.
	/// </summary>
	private Transform GetNowLightDir()
	{
		// ライト情報を取得.
		EventLight.LightDirType type = EventLight.LightDirType.Map;
		if(m_currentLightInfo != null)
		{
			type = m_currentLightInfo.SelectLightDirType;
		}

		switch (type)
		{
		case EventLight.LightDirType.NullAnime:
			return m_lightDirObject.transform;
		case EventLight.LightDirType.LightCut:
			return m_currentLightObject.transform;
		case EventLight.LightDirType.LightBase:
			return this.LightAnimeObj.evDataObj.transform;
		default:
			return (m_mainMapLightData != null) ? m_mainMapLightData.transform : null;
		}
	}

	/// <summary>
	/// Parses each cfg asset through TagTable with this object as the parameter, using text when
	/// present and bytes otherwise, so several assets add to one cut table; then builds the GDSText
	/// from the loaded text bytes.
	/// </summary>
	private void SetupCfg()
	{
		if(m_cutData != null)
		{
			// Clearing the table lets EV_CUT_LIST_BEG allocate afresh on a replay.
			m_cutData = null;
		}
		m_cutDataNum = 0;

		if(m_cfgData == null || m_cfgData.Length <= 0)
			return;

		for(int i = 0; i < m_cfgData.Length; i++ )
		{
			if(m_cfgData[i] == null)
				continue;

			if(m_cfgData[i].text != null)
			{
				ScriptInterpreter.Parse(m_cfgData[i].text, this, TagTable);
			}
			else
			{
				ScriptInterpreter.Parse(m_cfgData[i].bytes, this, TagTable);
			}
			
		}

		if(m_textData != null)
		{
			m_text = new GDSText();
			m_text.Build(m_textData);
		}
	}

	/// <summary>
	/// Fires each event of the current cut whose time lies in the last frame's span, from now minus
	/// deltaTime up to now: at 1.00 s with a 0.033 s frame, an event at 0.98 s fires. Events are
	/// scanned in order until the first empty slot.
	/// </summary>
	private void UpdateEvent()
	{
		if (this.IsPause == true)
			return;

		int idx = this.SearchCutDataIndex(this.CutName);
		if (idx < 0 || m_cutData[idx].eventDataNum <= 0)
			return;

		float now_time = this.CutNowTime;
		float nearly_time = now_time - Time.deltaTime;
		foreach (Event ev in m_cutData[idx].eventData)
		{
			if (ev == null)
				break;

			if (ev.time >= nearly_time && ev.time < now_time)
			{
				// A failed event is logged with its frame number, rounded to the nearest frame,
				// and the remaining events still run.
				if (ev.OnEvent(this) == false)
				{
					// イベント失敗したとき.
					Debug.LogWarning("*****[ERROR] Failed Event Cut[" + this.CutName + "] Time[" + ((int)(ev.time * 30.0f + 0.5f)).ToString("###") + "] Type[" + ev.GetType().FullName + "]");
				}
			}
		}
	}

	/// <summary>
	/// Allocates the cut table with the declared count on the first list only; later lists reuse it
	/// and EV_CUT grows it as needed. A missing or non-positive count is an error.
	/// </summary>
	static private ScriptInterpreter.Result EV_CUT_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
			return ScriptInterpreter.Result.ERROR;

		int allCutCount = _args[0].IntValue;
		if(allCutCount <= 0)
			return ScriptInterpreter.Result.ERROR;

		EventObjectLogic eventObj = _param as EventObjectLogic;
		if(eventObj.m_cutData == null)
		{
			eventObj.m_cutData = new Cut[allCutCount];
		}

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// Selects the cut that following event tags belong to, adding an entry when the name is new;
	/// past the declared size the table grows one entry at a time.
	/// </summary>
	static private ScriptInterpreter.Result EV_CUT(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
			return ScriptInterpreter.Result.ERROR;

		string cutName = _args[0].StringValue;

		EventObjectLogic eventObj = _param as EventObjectLogic;
		int idx = eventObj.SearchCutDataIndex(cutName);
		if(idx < 0)
		{
			if(eventObj.m_cutDataNum >= eventObj.m_cutData.Length)
			{
				System.Array.Resize(ref eventObj.m_cutData, eventObj.m_cutDataNum + 1);
			}
			idx = eventObj.m_cutDataNum;
			eventObj.m_cutData[idx].cutName = cutName;
			eventObj.m_cutDataNum++;
		}
		eventObj.m_buildCutIndex = idx;

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// Reserves room in the current cut for eventCount more events; events already stored keep
	/// their slots.
	/// </summary>
	static private ScriptInterpreter.Result EV_CUT_EVENT_LIST_BEG(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 1)
			return ScriptInterpreter.Result.ERROR;

		int eventCount = _args[0].IntValue;
		if(eventCount <= 0)
			return ScriptInterpreter.Result.ERROR;

		EventObjectLogic eventObj = _param as EventObjectLogic;
		Event[] events = eventObj.m_cutData[eventObj.m_buildCutIndex].eventData;
		if(events == null)
		{
			events = new Event[eventCount];
		}
		else
		{
			System.Array.Resize(ref events, events.Length + eventCount);
		}
		eventObj.m_cutData[eventObj.m_buildCutIndex].eventData = events;

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// Argument 0 is the frame and argument 1 the event class; a name without + is taken as a
	/// nested class here, so EventPlaySE becomes EventObjectLogic+EventPlaySE. The instance is
	/// created by reflection, reads its own arguments from ARG_INDEX, and is appended to the
	/// current cut.
	/// </summary>
	static private ScriptInterpreter.Result EV_CUT_EVENT(object _param, ScriptArg[] _args)
	{
		if(_args.Length < 2)
			return ScriptInterpreter.Result.ERROR;

		// Frames at 30 per second become seconds, so frame 45 gives 1.5 s.
		float time = (float)_args[0].FloatValue/30.0f;
		string eventName = _args[1].StringValue;
		string eventAsName = eventName;
		if(eventName.IndexOf('+') < 0)
		{
			eventAsName = "EventObjectLogic+" + eventName;
		}

		System.Type type = System.Type.GetType(eventAsName);
		if(type == null)
		{
			Debug.LogError("*****[ERROR] EVENT not found [" + eventName + "]");
			return ScriptInterpreter.Result.ERROR;
		}

		Event ev = (Event)System.Activator.CreateInstance(type);
		if(ev == null)
		{
			Debug.LogError("*****[ERROR] EVENT failed create instance [" + eventName + "]");
			return ScriptInterpreter.Result.ERROR;
		}

		ev.time = time;
		if(ev.Init(_args) == false)
		{
			Debug.LogError("*****[ERROR] EVENT failed init [" + eventName + "]");
			return ScriptInterpreter.Result.ERROR;
		}

		EventObjectLogic eventObj = _param as EventObjectLogic;
		eventObj.m_cutData[eventObj.m_buildCutIndex].AddEvent(ev);

		return ScriptInterpreter.Result.SUCCESS;
	}

	/// <summary>
	/// Called each playback frame. A reserved text is looked up by id and split into pages; showing
	/// a page fades the panel in when it is not fully opaque, and a show timer counts down to fade
	/// it out.
	/// </summary>
	private void UpdateText()
	{
		if(m_text == null || m_textLabel == null)
			return;

		if(m_reserveText != null)
		{
			string textTemp = m_text.SearchTextString(m_reserveText.m_textId.ToString());
			if(textTemp != null)
			{
				// Empty pages are dropped; if nothing remains, the whole string becomes one page.
				m_currentStringText = textTemp.Split(new string[]{"<PAGE>"}, System.StringSplitOptions.RemoveEmptyEntries);
				if(m_currentStringText == null || m_currentStringText.Length < 1)
				{
					m_currentStringText = new string[]{textTemp};
				}
				m_currentText = m_reserveText;
				m_currentTextIndex = 0;

				m_showTextTime = m_currentText.m_showTime;

				m_updateCurrentTextIndex = true;
			}
			m_reserveText = null;
		}

		if(m_updateCurrentTextIndex)
		{
			// Clamps to the last page, so extra next-page requests keep showing the final page.
			if(m_currentTextIndex >= m_currentStringText.Length)
				m_currentTextIndex = m_currentStringText.Length - 1;

			m_textLabel.text = m_currentStringText[m_currentTextIndex];

			m_textPanel.gameObject.SetActive(true);

			if(m_textPanel.alpha < 1.0f)
			{
				m_textFadeAlpha.duration = 0.3f;
				m_textFadeAlpha.Play(true);
			}
			m_updateCurrentTextIndex = false;
		}
		else
		{
			// 表示時間経ったら消す
			if(m_showTextTime <= 0.0f)
				return;

			// The countdown only runs while positive, and reaching zero clears the current text
			// and fades the panel out.
			m_showTextTime -= Time.deltaTime;
			if(m_showTextTime <= 0.0f)
			{
				if(m_updateCurrentTextIndex == false)
				{
					m_currentText = null;
					m_currentTextIndex = 0;
					m_showTextTime = 0.0f;

					m_textFadeAlpha.duration = 0.3f;
					m_textFadeAlpha.Play(false);
				}
			}
		}
	}

	/// <summary>
	/// The text is applied on the next UpdateText, not at once.
	/// </summary>
	public void ReserveEventText(EventText _text)
	{
		m_reserveText = _text;
	}

	/// <summary>
	/// A negative time means the current text's own show time; nothing happens when no text is
	/// showing.
	/// </summary>
	public void ChangeTextNextPage(float _time)
	{
		if(m_currentText != null)
		{
			m_currentTextIndex++;
			m_updateCurrentTextIndex = true;

			if(_time < 0)
				_time = m_currentText.m_showTime;

			m_showTextTime = _time;
		}
	}

	/// <summary>
	/// Exact match on the cut name; -1 when no cut has that name.
	/// </summary>
	private int SearchCutDataIndex(string _cutName)
	{
		for(int i = 0; i < m_cutDataNum; ++i)
		{
			if(m_cutData[i].cutName == _cutName)
				return i;
		}

		return -1;
	}

	/// <summary>
	/// Returns the first filled slot whose evDataObj name starts with _name, so cb0 matches
	/// cb0000_x; with _forceObj, slots without a loaded obj are skipped.
	/// </summary>
	public int SearchObjectIndex(string _name, bool _forceObj = true)
	{
		if (string.IsNullOrEmpty(_name))
			return -1;

		for(int i = 0; i < m_objectNum; ++i)
		{
			if(_forceObj && m_object[i].obj == null)
				continue;

			if (m_object[i].evDataObj.name.IndexOf(_name) == 0)
			{
				return i;
			}
		}

		return -1;
	}

	///////////////////////////////////////////////////////////
	// イベント定義群

	/// <summary>
	/// 汎用イベント
	/// </summary>
	public abstract class Event
	{
		/// <summary>
		/// Index where event-specific arguments begin; arguments 0 and 1 are the frame and class
		/// name read by EV_CUT_EVENT.
		/// </summary>
		public static readonly int ARG_INDEX = 2;
		/// <summary>
		/// Seconds from the start of the cut.
		/// </summary>
		public float time;
		/// <summary>
		/// Returning false from Init rejects the tag; returning false from OnEvent makes
		/// UpdateEvent log a warning.
		/// </summary>
		public abstract bool Init (ScriptArg[] _args);
		public abstract bool OnEvent(EventObjectLogic _evObj);
	}

	public class EventChangeFace : Event
	{
		public string m_charaName;
		public string m_animeName;
		public MaterialAnimePlayer.PlayerType m_partsType;

		/// <summary>
		/// Needs a character name and an animation given as text or a number; an optional third
		/// argument names a MaterialAnimePlayer.PlayerType, parsed with Enum.Parse, which throws on
		/// an unknown name.
		/// </summary>
		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+2)
				return false;

			int index = ARG_INDEX;
			m_charaName = _args[index++].StringValue;
			if(_args[index].IsNumber)
			{
				m_animeName = _args[index++].IntValue.ToString();
			}
			else
			{
				m_animeName = _args[index++].StringValue;
			}
			if(_args.Length > index)
				m_partsType = (MaterialAnimePlayer.PlayerType)System.Enum.Parse(typeof(MaterialAnimePlayer.PlayerType),_args[index++].StringValue);

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			int objIndex = _evObj.SearchObjectIndex(m_charaName);
			print("ChangeFace[" + m_charaName + "][" + m_animeName + "][" + m_partsType + "][" + objIndex + "]");

			if(objIndex < 0)
				return false;

			GameObject obj = _evObj.EvObject[objIndex].obj;
			if(obj == null)
				return false;

			GameCharaLogic chara = obj.GetComponent<GameCharaLogic>();
			if(chara == null)
			{
				print("Error ChangeFace " + m_charaName + " Not Found");
				return false;
			}

			// PlayerType.All plays the preset, any other type plays the animation on that part
			// only.
			if(m_partsType == MaterialAnimePlayer.PlayerType.All)
			{
				chara.PlayMaterialAnimePreset(m_animeName);
			}
			else
			{
				chara.PlayMaterialAnime(m_animeName, m_partsType);
			}
			return true;
		}
	}

	public class EventPlayBGM : Event
	{
		public int m_bmgId;

		public override bool Init (ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+1)
				return false;

			int index = ARG_INDEX;
			// The BGM id is played from OnEvent with no sound set.
			m_bmgId = _args[index++].IntValue;

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("PlayBGM Id[" + m_bmgId + "]");
			SoundManager.Play(SND_TYP.SND_TYP_BGM, m_bmgId);
			return true;
		}
	}
	
	public class EventStopBGM : Event
	{
		/// <summary>
		/// The default fade is 3 s; a given value is in frames, so 60 gives 2 s.
		/// </summary>
		public float m_fadeTime = 3.0f;

		public override bool Init (ScriptArg[] _args)
		{
			int index = ARG_INDEX;
			if(index < _args.Length)
			{
				m_fadeTime = _args[index++].FloatValue/30.0f;
			}

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("StopBGM FadeTime[" + m_fadeTime + "]");
			SoundManager.StopBGM(m_fadeTime);
			return true;
		}
	}
	
	public class EventPlaySE : Event
	{
		public int m_SEId;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+1)
				return false;

			int index = ARG_INDEX;

			m_SEId = _args[index++].IntValue;

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			// Played without the event's sound set, unlike the cut sounds and voices.
			SoundManager.Play(SND_TYP.SND_TYP_SE, m_SEId);
			return true;
		}
	}

	public class EventPlayVoice : Event
	{
		public string m_charaName;
		public int m_voiceId;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+2)
				return false;

			int index = ARG_INDEX;
			m_charaName = _args[index++].StringValue;
			m_voiceId = _args[index++].IntValue;

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("PlayVoice  Chara[" + m_charaName + "] Id[" + m_voiceId + "]");
			// The voice comes from the event's sound set and is kept so PauseAnime can pause it.
			_evObj.VoiceData = SoundManager.Play(SND_TYP.SND_TYP_SE, _evObj.soundSet, m_voiceId);

			return true;
		}
	}

	/// <summary>
	/// Extends the voice event so showing a text can also play a voice.
	/// </summary>
	public class EventText : EventPlayVoice
	{
		public float m_showTime;
		public int m_textId;

		/// <summary>
		/// Arguments are the show time in frames, the character name, the text id and an optional
		/// voice id; a voice id of 0 plays no voice.
		/// </summary>
		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+2)
				return false;

			int index = ARG_INDEX;
			m_showTime = _args[index++].FloatValue/30.0f;
			m_charaName = _args[index++].StringValue;
			m_textId = _args[index++].IntValue;
			if(_args.Length > index)
			{
				// The optional voice id follows the text id.
				m_voiceId = _args[index++].IntValue;
			}

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("EventText[" + m_charaName + "][" + m_textId + "]");
			// The text is reserved for the next UpdateText rather than shown at once.
			_evObj.ReserveEventText(this);
			if(m_voiceId != 0)
			{
				base.OnEvent(_evObj);
			}

			return true;
		}
	}

	public class EventNextPage : Event
	{
		/// <summary>
		/// The default of -2 frames is negative, so ChangeTextNextPage uses the text's own show
		/// time.
		/// </summary>
		public float m_showTime = -2.0f / 30.0f;

		public override bool Init (ScriptArg[] _args)
		{
			if(_args.Length > ARG_INDEX)
			{
				m_showTime = _args[ARG_INDEX].FloatValue/30.0f;
			}

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("NextPage[" + (int)(m_showTime * 30.0f+0.5f) + "]");
			_evObj.ChangeTextNextPage(m_showTime);
			return true;
		}
	}

	public class EventPlayFootSE : Event
	{
		public string m_charaName;
		public int m_footType;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+2)
				return false;

			int index = ARG_INDEX;
			m_charaName = _args[index++].StringValue;
			m_footType = _args[index++].IntValue;

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("PlayFootSE  Chara[" + m_charaName + "] Type[" + m_footType + "]");

			int objIndex = _evObj.SearchObjectIndex(m_charaName);
			if(objIndex < 0)
				return false;

			GameObject obj = _evObj.EvObject[objIndex].obj;
			// A CharaMotEvent is added when the object has none, so the foot sound can always be
			// played.
			CharaMotEvent charaMotEvent = obj.GetComponent<CharaMotEvent>();
			if(charaMotEvent == null)
			{
				charaMotEvent = obj.AddComponent<CharaMotEvent>();
			}

			charaMotEvent.OnMotEventFootSE((CharaMotEvent.FOOT_TYPE)m_footType);

			return true;
		}
	}

	public class EventPlayMotion : Event
	{
		public string m_charaName;
		public string m_motName;
		public float m_interpTime = 0.2f;
		public bool m_loop = true;
		public float m_startTime = 0.0f;
		public bool m_connect = false;
		public string m_condition;
		public string m_effectName;
		public float m_effStartTime;	// エフェクトのモーション開始時間(ParticleSystemは一時停止出来ないので)

		/// <summary>
		/// Optional arguments follow in fixed order: blend time in frames, loop flag, start frame,
		/// connect flag, condition, effect name and effect start frame.
		/// </summary>
		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+2)
				return false;

			int index = ARG_INDEX;
			m_charaName = _args[index++].StringValue;
			m_motName = _args[index++].StringValue;
			if(index < _args.Length)
			{
				m_interpTime = _args[index++].FloatValue/30.0f;
			}
			if(index < _args.Length)
			{
				m_loop = (_args[index++].IntValue != 0)? true: false;
			}
			if(index < _args.Length)
			{
				m_startTime = _args[index++].FloatValue/30.0f;
			}
			if(index < _args.Length)
			{
				m_connect = (_args[index++].IntValue != 0)? true: false;
			}
			if(index < _args.Length)
			{
				m_condition = _args[index++].StringValue;
			}
			if(index < _args.Length)
			{
				m_effectName = _args[index++].StringValue;
			}
			if(index < _args.Length)
			{
				m_effStartTime = _args[index++].FloatValue/30.0f;
			}
			return true;
		}

		/// <summary>
		/// Plays a motion on the named object, optionally renamed by FuncPlayMotionName, and marks
		/// it activeContinue so cut changes leave it running. An optional effect is started with
		/// it, and the resulting state's time is set to the start time.
		/// </summary>
		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("PlayMotion Chara[" + m_charaName + "] Mot[" + m_motName + "] Interp[" + (int)(m_interpTime * 30.0f+0.5f) + "] Loop[" + m_loop + "] Start[" + m_startTime + "] Connect[" + m_connect + "] Condition[" + m_condition + "]");

			int objIndex = _evObj.SearchObjectIndex(m_charaName);
			if(objIndex < 0)
				return false;

			GameObject obj = _evObj.EvObject[objIndex].obj;
			string playMotName = m_motName;
			float startTime = m_startTime;
			if(_evObj.FuncPlayMotionName != null)
			{
				EventPlayMotInfo info = _evObj.FuncPlayMotionName(obj, this);
				if(info.motName == null)
					return true;

				playMotName = info.motName;
				if(info.enableStartTime)
				{
					startTime = info.startTime;
				}
			}

			// Clearing animeState stops Update from forcing the cut time onto this object, so the
			// motion runs at its own speed.
			_evObj.EvObject[objIndex].animeState = null;
			if(obj == null || obj.animation == null)
				return false;

			obj.SetActive(true);

			_evObj.EvObject[objIndex].activeContinue = true;

			AnimationState state = null;
			// キャラクターなら用途が多岐に渡る為GameCharaLogicを使用
			GameCharaLogic gcl = obj.GetComponent<GameCharaLogic>();
			if (gcl != null)
			{
				state = gcl.PlayAnime(playMotName, m_interpTime, (m_loop == true) ? (WrapMode.Loop) : (WrapMode.Once), 1.0f, m_connect, true);

				// A positive start time also seeks the motion's sound to the same point in
				// milliseconds, so 0.5 s seeks to 500.
				if(startTime > 0.0f && gcl.GetPlayingAnimeSE() != null)
				{
					gcl.GetPlayingAnimeSE().SeekAndPause((int)(startTime * 1000.0f));
					gcl.GetPlayingAnimeSE().Pause(false);
				}
			}
			else
			{
				state = GameCharaLogic.PlayAnime(obj, playMotName, m_interpTime, (m_loop == true) ? (WrapMode.Loop) : (WrapMode.Once), 1.0f, m_connect);
			}
			
			// モーション再生時にエフェクト再生.
			if(string.IsNullOrEmpty(m_effectName) == false)
			{
				CharaMotEvent charaMotEvent = obj.GetComponent<CharaMotEvent>();
				if(charaMotEvent == null)
				{
					charaMotEvent = obj.AddComponent<CharaMotEvent>();
				}

				charaMotEvent.OnMotEventEffectName(m_effectName);
				GameObject effobj = charaMotEvent.LastEffect;
				// Only effects with an animation and a positive start time are queued for Update,
				// and their particle systems start early by shortening startDelay by that time.
				if(effobj != null && effobj.animation != null && m_effStartTime > 0.0f)
				{
					EffectPlayInfo info;
					info = new EffectPlayInfo();
					info.effObj = effobj;
					info.startTime = m_effStartTime;
					_evObj.ListEffectPlayInfo.Add(info);
					
					// ParticleSystemは一時停止出来ないのでAwakeを有効にして次のイベントでPlayを呼ぶ.
					ParticleSystem[] particles = effobj.GetComponentsInChildren<ParticleSystem>();
					foreach(ParticleSystem ps in particles)
					{
						ps.playOnAwake = false;
						ps.startDelay -= m_effStartTime;
						ps.Play();
					}
				}
			}

			if(state == null)
			{
				Debug.LogError("*****[ERROR] EventPlayMotion Not Found Motion [" + playMotName + "]");
				return false;
			}
			
			state.time = startTime;

			return true;
		}
	}

	public class EventPlayMapMotion : Event
	{
		public string m_motName;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+1)
				return false;

			int index = ARG_INDEX;
			m_motName = _args[index++].StringValue;

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("EventPlayMapMotion Mot[" + m_motName + "]");

			// Uses the map stored at build or playback start; without a map or map animation the
			// event does nothing but still succeeds.
			GameObject mapObj = _evObj.m_mapObj;
			if(mapObj != null)
			{
				if(mapObj.animation != null)
				{
					mapObj.animation.Play(m_motName);
				}
			}

			return true;
		}
	}

	public class EventAttachWeapon : Event
	{
		public string m_charaName;
		public bool m_battleMode;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+2)
				return false;

			int index = ARG_INDEX;
			m_charaName = _args[index++].StringValue;
			m_battleMode = (_args[index++].IntValue != 0);

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("AttachWeapon Chara[" + m_charaName + "] BattleMode[" + m_battleMode + "]");

			int objIndex = _evObj.SearchObjectIndex(m_charaName);
			if(objIndex < 0)
				return false;

			GameObject obj = _evObj.EvObject[objIndex].obj;
			GameCharaLogic chara = obj.GetComponent<GameCharaLogic>();
			if(chara == null)
				return false;

			// Switches the named character's weapon attachment between battle and non-battle
			// placement.
			CharaManager.ChangeWeaponAttach(chara, m_battleMode);

			return true;
		}
	}

	public class EventShowWeapon : Event
	{
		public enum ShowType
		{
			Both = 0,
			Weapon = 1,
			Shield = 2,
		};
		public string m_charaName;
		public bool m_show = true;
		public ShowType m_showType = ShowType.Both;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+2)
				return false;

			int index = ARG_INDEX;
			m_charaName = _args[index++].StringValue;
			m_show = (_args[index++].IntValue != 0);

			if(index < _args.Length)
				m_showType = (ShowType)_args[index++].IntValue;
 
			return true;
		}

        public override bool OnEvent(EventObjectLogic _evObj)
        {
			print("ShowWeapon Chara[" + m_charaName + "] Show[" + m_show + "] Type[" + m_showType + "]");

			int objIndex = _evObj.SearchObjectIndex(m_charaName);
			if(objIndex < 0)
				return false;

			GameObject obj = _evObj.EvObject[objIndex].obj;
			GameCharaLogic chara = obj.GetComponent<GameCharaLogic>();
			if(chara == null)
				return false;

			// Without a shield, a Shield request does nothing, and a DoubleKnife weapon is treated
			// as Both, so both weapon objects follow m_show.
			ShowType type = m_showType;
			if(chara.isHaveShield == false)
			{
				if(type == ShowType.Shield)
					return true;

				if(chara.wepCategory == CharaManager.WeaponCategory.DoubleKnife)	// 双小剣
				{
					type = ShowType.Both;	// 強制的に両方に出すしかないか
				}
			}

			switch(type)
			{
			case ShowType.Both:
				if(chara.wepObj != null)
				{
					chara.wepObj.SetActive(m_show);
				}
				if(chara.wepObj2 != null)
				{
					chara.wepObj2.SetActive(m_show);
				}
				break;
			case ShowType.Weapon:
				if(chara.wepObj != null)
				{
					chara.wepObj.SetActive(m_show);
				}
				break;
			case ShowType.Shield:
				if(chara.wepObj2 != null)
				{
					chara.wepObj2.SetActive(m_show);
				}
				break;
			}

            return true;
        }
    }

	public class EventEnableShadow : Event
	{
		public string m_charaName = null;
		public bool m_enable = true;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+1)
				return false;

			int index = ARG_INDEX;
			m_enable = (_args[index++].IntValue != 0);

			if (index < _args.Length)
			{
				 m_charaName = _args[index++].StringValue;
			}

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("EnableShadow  Enable[" + m_enable + "] Chara[" + m_charaName + "]");

			// With a name only the first matching object gets the message; without one each filled
			// object does. Objects lacking a receiver ignore it.
			if (!string.IsNullOrEmpty(m_charaName))
			{
				int objIndex = _evObj.SearchObjectIndex(m_charaName);
				if (objIndex < 0)
					return false;
				_evObj.EvObject[objIndex].obj.SendMessage("ChangeEnableShadow", m_enable, SendMessageOptions.DontRequireReceiver);
			}

			else
			{
				for(int i = 0; i < _evObj.m_objectNum; ++i)
				{
					GameObject obj = _evObj.EvObject[i].obj;
					if(obj != null)
					{
						obj.SendMessage("ChangeEnableShadow", m_enable, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			return true;
		}
	}

	public class EventEnableObject : Event
	{
		public string m_charaName;
		public bool m_enable = true;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+1)
				return false;

			int index = ARG_INDEX;
			m_charaName = _args[index++].StringValue;
			if(index < _args.Length)
			{
				 m_enable = (_args[index++].IntValue != 0);
			}

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("EnableObject Chara[" + m_charaName + "]  Enable[" + m_enable + "] ");

			int objIndex = _evObj.SearchObjectIndex(m_charaName);
			if(objIndex < 0)
				return false;

			// Sets the active state of the first object whose evDataObj name starts with the given
			// name.
			_evObj.EvObject[objIndex].obj.SetActive(m_enable);
			return true;
		}
	}

	public class EventLookAt : Event
	{
		public string m_charaName = null;
		public bool m_interp = false;
		public string m_targetName = null;
		public string m_targetNullName = null;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+1)
				return false;

			int index = ARG_INDEX;
			m_charaName = _args[index++].StringValue;
			if(index < _args.Length)
			{
				 m_interp = (_args[index++].IntValue != 0);
			}
			// The target object and null names are read only as a pair.
			if(index + 1 < _args.Length)
			{
				m_targetName = _args[index++].StringValue;
				m_targetNullName = _args[index++].StringValue;
			}

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("LookAt Chara[" + m_charaName + "] Interp[" + m_interp + "] Target[" + m_targetName + "][" + m_targetNullName + "]");

			int objIndex = _evObj.SearchObjectIndex(m_charaName);
			if(objIndex < 0)
				return false;

			GameObject obj = _evObj.EvObject[objIndex].obj;
			GameCharaLogic chara = obj.GetComponent<GameCharaLogic>();
			if(chara == null)
				return false;

			// The target is the named object's child with the null name, else its root; with no
			// target name, or a target that is not found, the look-at is set to null.
			Transform target = null;
			if(m_targetName != null)
			{
				int targetIndex = _evObj.SearchObjectIndex(m_targetName);
				if(targetIndex >= 0)
				{
					GameObject targetObj = _evObj.EvObject[targetIndex].obj;
					target = targetObj.transform;

					Transform[] targetNulls = targetObj.GetComponentsInChildren<Transform>();
					if(targetNulls != null && targetNulls.Length > 0)
					{
						foreach(Transform tempTr in targetNulls)
						{
							if(tempTr.name == m_targetNullName)
							{
								target = tempTr;
								break;
							}
						}
					}
				}
				else
				{
					Debug.LogError("*****[ERROR] EventLookAt Not Found Target[" + m_targetName + "]");
				}
			}

			chara.LookAtPos = target;
			if(m_interp == false)
			{
				chara.LookAtNoInterp = true;
			}

			return true;
		}
	}

	public class EventChangeAttach : Event
	{
		public string m_charaName = null;
		public string m_targetName = null;
		public string m_targetNullName = null;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+3)
				return false;

			int index = ARG_INDEX;
			m_charaName = _args[index++].StringValue;
			m_targetName = _args[index++].StringValue;
			m_targetNullName = _args[index++].StringValue;

			return true;
		}

		/// <summary>
		/// Reparents the object under the target's named child, or its root, at event time, keeping
		/// the local scale value like SetupAttach.
		/// </summary>
		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("EventChangeAttach Chara[" + m_charaName + "] Target[" + m_targetName + "][" + m_targetNullName + "]");

			int objIndex = _evObj.SearchObjectIndex(m_charaName);
			if(objIndex < 0)
				return false;

			GameObject obj = _evObj.EvObject[objIndex].obj;

			int targetIndex = _evObj.SearchObjectIndex(m_targetName);
			if(targetIndex < 0)
			{
				Debug.LogError("*****[ERROR] EventChangeAttach Not Found Target[" + m_targetName + "]");
				return false;
			}

			GameObject targetObj = _evObj.EvObject[targetIndex].obj;
			Transform target = targetObj.transform;

			Transform[] targetNulls = targetObj.GetComponentsInChildren<Transform>();
			if(targetNulls != null && targetNulls.Length > 0)
			{
				foreach(Transform tempTr in targetNulls)
				{
					if(tempTr.name == m_targetNullName)
					{
						target = tempTr;
						break;
					}
				}
			}

			Transform tr = obj.transform;
			Vector3 backScale = tr.localScale;
			tr.parent = target;
			tr.localScale = backScale;
			tr.localRotation = Quaternion.identity;
			tr.localPosition = Vector3.zero;

			return true;
		}
	}

	public class EventShadowDistance : Event
	{
		/// <summary>
		/// The default is 40; the script value is used as is, not divided by 30 like the time
		/// arguments, and OnDestroy puts back the value saved at playback start.
		/// </summary>
		public float m_shadowDistance = 40.0f;

		public override bool Init(ScriptArg[] _args)
		{
			if(_args.Length < ARG_INDEX+1)
				return false;

			int index = ARG_INDEX;
			m_shadowDistance = _args[index++].FloatValue;

			return true;
		}

		public override bool OnEvent(EventObjectLogic _evObj)
		{
			print("EventShadowDistance Distance[" + m_shadowDistance + "]");

			QualitySettings.shadowDistance = m_shadowDistance;

			return true;
		}
	}
}
