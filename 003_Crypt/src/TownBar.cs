/*
 * Runs the town bar screen as a per-frame state machine. Build stores the spot, and Update then
 * steps through loading NPC and talk data, the background, the bar master NPC and the approach
 * menu. It then requests the character list, spawns one TownBarChara per entry and loads models
 * for the visible page before fading in and settling in Stay. The list lives in a NetReceiveData
 * held by the loader and is refetched only when missing, when a shuffle is pending or when the
 * wanted NPC type changes. Characters sit four to a page across horizontally dragged pages.
 * Tapping a character opens the approach menu, tapping the master opens TownBarMaster, and back
 * fades out and tears everything down.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// タウンパーツ
/// </summary>
public class TownBar : MonoBehaviour
{
	#region CONFIG
	
	/// <summary>
	/// Resource that CreateApproach loads, instantiates once and then removes again.
	/// </summary>
	private const string MENU_RES_APPROACH = "CharaApproach";
	private const string MENU_RES_MASTER = "TownBarMaster";
	/// <summary>
	/// Assigned as the spawned master's object name, which is what OnButtonClick matches to route
	/// its clicks.
	/// </summary>
	private const string NPC_OBJ_NAME = "BarMaster";
	private const int CHARA_MAX_NUM = 16;
	/// <summary>
	/// Characters per page; PageNum, CreateCharaAll and LoadCurrentPageChara all slice m_Charas in
	/// blocks of this size.
	/// </summary>
	private const int CHARA_MAX_NUM_PAGE = 4;

	/// <summary>
	/// Camera depth handed to the approach menu each time OpenApproach opens it.
	/// </summary>
	private const float APPROACH_BASE_DEPTH = 2.0f;

	#endregion
	
	#region INNER_CLASS
	
	/// <summary>
	/// Scene references wired in the inspector; Build overwrites m_MenuTown and m_TownBanner from
	/// its setup parameters.
	/// </summary>
	[Serializable]
	public class Objects
	{
		public GameObject m_MenuTown;
		public TownBanner m_TownBanner;
		public UIFont m_FontSkip;
		public UICamera m_Camera_F;
		public MenuDrag m_MenuDrag;
		public GameObject m_BarCharaRoot;
		public GameObject m_ModelRoot;
		public TweenAlphaChild m_LeftArrow;
		public TweenAlphaChild m_RightArrow;
		public GameObject m_ShuffleButton;
		public UISprite m_ShuffleButtonSprite;
		public Transform m_MineLvSet;
		public UISprite m_MineLvIcon;
		public UILabel m_MineLvLabel;
		public UITexture m_UITexBackground;
		public TownBarMaster m_MasterMenu;

		/// <summary>
		/// Asset loader handle for the background; -1 until LoadBG requests it, and LoadBG sets it
		/// to 0 after deleting the handle.
		/// </summary>
		public int m_HdlTexBackGround = -1;
	}

	[Serializable]
	public class Params
	{
		/// <summary>
		/// Background offset per page of scroll: LateUpdate multiplies it by the drag's NowMove.x,
		/// so at NowMove.x = -2 the background sits at x = -640.
		/// </summary>
		public Vector2 TranslateBG = new Vector2(320.0f, 0.0f);
	}

	/// <summary>
	/// Passed to Build; the loader holds the NetReceiveData read and written through
	/// m_receive_data.
	/// </summary>
	public class SetupParam
	{
		public GDSTownConfig.Spot spot;
		public GameObject menuTown;
		public TownBanner banner;
		public TownBarLoader loader;
	}

	/// <summary>
	/// first_idx indexes into list, not into m_Charas, because skipped slots are not counted.
	/// </summary>
	public class BuildApproachListResult
	{
		public MenuCharaApproach.CharaInfo[] list;
		public int first_idx;
	}

	/// <summary>
	/// Bar master data chosen by CreateBarNPC and handed on to the master menu.
	/// </summary>
	public class NpcInfo
	{
		public GDSNPCConfig.Npc m_npc;
		public GDSNPCConfig.Appear m_appear;
		public GDSNPCConfig.AppearPos m_appear_pos;
	}

	/// <summary>
	/// Cached character list plus shuffle bookkeeping; it is stored on the loader rather than on
	/// this component, so its flags and timestamps last as long as the loader keeps it.
	/// </summary>
	public class NetReceiveData
	{
		public readonly TimeSpan WAIT_TIME_SPAN;
		public NetReceiveCharaData[] m_chara_list;
		public DateTime m_last_received_at;
		public bool m_shuffle_request = false;
		public bool m_is_shuffled_once = false;		
		public GDDCharaStatus.PARTY_CHARA_TYPE m_npc_type = GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER;

		public NetReceiveData()
		{
			// The cooldown is read once here, so a changed setting only affects data objects
			// created afterwards.
			WAIT_TIME_SPAN = TimeSpan.FromSeconds((double)GameDataManager.OutSideParam.Param.bar_shuffle_disable_second);
		}

		public void Build(NetReceiveCharaData[] _chara_list, GDDCharaStatus.PARTY_CHARA_TYPE _npc_type)
		{
			// A list arriving while a shuffle is pending records that a shuffle has happened,
			// which from then on ties the button to the cooldown.
			if(m_shuffle_request) { m_is_shuffled_once = true; }
			m_chara_list = _chara_list;
			m_npc_type = _npc_type;	
			// The cooldown is measured from each receive, not from the click.
			m_last_received_at = System.DateTime.Now;
			m_shuffle_request = false;			
		}

		public bool IsNeedUpdate(GDDCharaStatus.PARTY_CHARA_TYPE _npc_type)
		{
			// True when nothing has been fetched (including a failed fetch that left the list
			// null), when a shuffle is pending, or when the caller now wants another NPC type.
			if(m_chara_list == null || m_shuffle_request || _npc_type != m_npc_type)
			{
				return true;
			}
			return false;
		}

		public bool IsWaitEnd
		{
			get
			{
				return ((System.DateTime.Now - m_last_received_at) > WAIT_TIME_SPAN);
			}
		}

		/// <summary>
		/// Free until the first shuffle completes; after that only once the cooldown has passed.
		/// With a 30 second setting and a list received 10 seconds ago, it stays disabled for 20
		/// more seconds.
		/// </summary>
		public bool IsEnableShuffleBtn
		{
			get
			{
				return (IsWaitEnd || !m_is_shuffled_once);
			}
		}
	}

	public class NetReceiveCharaData
	{
		public GDDCharaStatus m_status;
		public string m_message;
	}

	#endregion

	#region SERIALIZE_FIELD
	
	[SerializeField]
	private Objects m_Objects;
	[SerializeField]
	private Params m_Params;
	[SerializeField]
	private TownBarChara m_PrefabTownBarChara;
	[SerializeField]
	private PlazaChara m_PrefabTownPlazaChara;
	[SerializeField]
	private GameObject m_NPCBalloon;
	
	#endregion

	#region PRIVATE_FIELD

	/// <summary>
	/// Tints applied every frame by UpdateShuffleButton; a greyed button still sends clicks, and
	/// OnButtonShuffleClick shows a message instead.
	/// </summary>
	private readonly Color SHUFFLE_ENABLE_COLOR = new Color(1.0f, 1.0f, 1.0f);
	private readonly Color SHUFFLE_DISABLE_COLOR = new Color(0.5f, 0.5f, 0.5f);
	
	private PlazaChara m_MasterNPC;
	private LightData m_LightData;
	private MenuCharaApproach m_Approach;
	private MenuBug m_Bug;

	/// <summary>
	/// Last list handed to the approach menu; OnEndApproach maps the returned index back through it
	/// to find the hired character.
	/// </summary>
	private MenuCharaApproach.CharaInfo[] m_approach_chara_list = null;	
	/// <summary>
	/// One entry per received character in server order, with null where that character is already
	/// in the party, so index i always matches m_chara_list[i] and its page slot.
	/// </summary>
	private List<TownBarChara> m_Charas = new List<TownBarChara>();
	/// <summary>
	/// Stepped once per frame in Update; coroutines started on it only advance while this component
	/// is updating.
	/// </summary>
	private Coroutiner m_coroutiner = new Coroutiner();
	/// <summary>
	/// Zero-based page currently shown, set from drag results.
	/// </summary>
	private int m_cur_page = 0;
	private TownBar.SetupParam m_setup_param = new TownBar.SetupParam();
	private TownBar.NpcInfo m_npc_info = new TownBar.NpcInfo();

	private State m_state = State.None;
	/// <summary>
	/// False until the first page load after a build, which then moves to In instead of Stay.
	/// </summary>
	private bool m_build_end = false;
	private bool m_is_running = false;
	/// <summary>
	/// ChangeState raises m_is_state_change, and UpdateState turns it into m_is_state_first_frame
	/// at its start, so the first-frame flag is true for exactly one state handler call.
	/// </summary>
	private bool m_is_state_first_frame = false;
	private bool m_is_state_change = false;
	private bool m_is_master_enable = false;
	/// <summary>
	/// Set after a hire so clicks stay blocked until the approach menu reports that the added
	/// character's motion has loaded.
	/// </summary>
	private bool m_motion_load_wait = false;
	

	#endregion

	#region PROPERTY
	
	/// <summary>
	/// With no loader the getter yields null and assignments are dropped.
	/// </summary>
	private TownBar.NetReceiveData m_receive_data
	{
		get
		{ 
			if(this.m_setup_param != null && this.m_setup_param.loader != null)
			{
				return this.m_setup_param.loader.receiveData;
			}
			return null;
		}
		set
		{ 
			if(this.m_setup_param != null && this.m_setup_param.loader != null)
			{
				this.m_setup_param.loader.receiveData = value;
			}
			return;
		}
	}

	private int PageNum
	{
		get
		{
			// Null party slots count too, so 5 entries give ceil(5 / 4) = 2 pages, and an empty
			// list still reports 1.
			return Mathf.Max(1, Mathf.CeilToInt(m_Charas.Count / (float)CHARA_MAX_NUM_PAGE));
		}
	}
	
	/// <summary>
	/// Random bars fetch player NPCs and show the shuffle button; Fix bars, forced during the
	/// prologue, charge no hire money.
	/// </summary>
	private enum AppearCharaType
	{
		Unknown = 0,
		Random,
		Fix,
	}
	
	private bool IsAppearRandom
	{
		get 
		{ 
			return (GetAppearCharaType() == AppearCharaType.Random);
		}
	}
	
	private bool IsAppeaFix
	{
		get 
		{ 
			return (GetAppearCharaType() == AppearCharaType.Fix); 
		}
	}

	private bool IsMasterEnable
	{
		get { return m_is_master_enable; }
		set { m_is_master_enable = value; }
	}

	public bool IsRunning
	{
		get
		{
			return m_is_running;
		}
	}

	public uint MapId
	{
		get
		{
			if(m_setup_param == null || m_setup_param.spot == null) { return 0; }
			return m_setup_param.spot.map_id;
		}
	}

	public string TownCD
	{
		get
		{
			// Integer division drops the last two digits, e.g. map 1203 gives town code "1200".
			return (MapId / 100 * 100).ToString();
		}
	}

	private bool IsEnableShuffleBtn
	{
		get
		{ 
			// Without receive data the button is treated as disabled.
			return (m_receive_data != null) ? m_receive_data.IsEnableShuffleBtn : false;
		}
	}

	/// <summary>
	/// Shared gate for master and character taps: only in Stay with neither menu busy, no motion
	/// load pending, and the drag settled on a page. Any difference between NowMove and
	/// NowRoundMove means a scroll is in progress.
	/// </summary>
	private bool IsEnableNPCClickAction
	{
		get
		{
			if(m_state != State.Stay) { return false; }
			if((m_Approach != null && m_Approach.IsBusy)) { return false; }
			if((m_Objects.m_MasterMenu != null && m_Objects.m_MasterMenu.IsBusy)) { return false; }
			if(m_motion_load_wait) { return false; }
			if(!Mathf.Approximately((m_Objects.m_MenuDrag.NowMove-m_Objects.m_MenuDrag.NowRoundMove).sqrMagnitude, 0f)) { 
				Debug.Log("[TownBar]Disable NPC Click when Scroll");
				return false; }

			return true;
		}
	}
	
	#endregion
	
	#region UNITY_CALLBACK
	
	void Awake()
	{
		// Cached for BarIn, BarOut and the approach fades; _Build and BarOut also look MenuBug up
		// again themselves.
		m_Bug = FindObjectOfType(typeof(MenuBug)) as MenuBug;
	}
	
	void OnDestroy()
	{
		if (m_Approach)
		{
			// The approach menu was instantiated beside this object by CreateApproach, so its root
			// is destroyed together with the bar.
			GameObject.Destroy(m_Approach.transform.parent.gameObject);
		}
	}
	
	void OnEnable()
	{
		// Only when re-enabled after the bar is fully running: party changes made elsewhere are
		// applied, the page's models unloaded in OnDisable are reloaded, and the state is set to
		// Stay again.
		if (m_state == State.Stay)
		{
			Debug.Log("[Bar]OnEnable() => LoadCurrentPageChara");
			UpdateMineLv();
			CheckEndChara();
			LoadCurrentPageChara();
		}
	}
	
	void OnDisable()
	{
		Debug.Log("[Bar]OnDisable() => DeleteCharaModel");
		// Only models are released here; the TownBarChara objects stay so the page can be
		// reloaded.
		DeleteCharaModel();
	}
	
	private void Update()
	{
		// Coroutines advance before the state machine, so a state they set is handled in this same
		// frame.
		m_coroutiner.MoveNext();
		UpdateState();
		UpdateShuffleButton();
	}
	
	private void LateUpdate()
	{
		UITexture background = m_Objects.m_UITexBackground;
		MenuDrag target = m_Objects.m_MenuDrag;
		if (background && target)
		{
			// E.g. NowMove.x = -1 (second page) with the default offset puts the background at x =
			// -320.
			float m = target.NowMove.x;
			background.transform.localPosition = new Vector3(this.m_Params.TranslateBG.x * m, this.m_Params.TranslateBG.y * m);
		}
		
		GameObject model = m_Objects.m_ModelRoot;
		if (model && target)
		{
			// Keeps the character model root following the dragged content at a fixed offset, so
			// models scroll with their page.
			model.transform.localPosition = new Vector3(
				target.transform.localPosition.x - 320.0f,
				target.transform.localPosition.y + 568.0f);
		}
	}
	
	#endregion
	
	#region PRIVATE_MEMBER

	/// <summary>
	/// Normal flow: Build, None while _Build runs, SendRequest, None while waiting, ReceiveResult,
	/// SetupAll, SetupPage, then In on the first pass or Stay. None means a coroutine or callback
	/// owns the next transition.
	/// </summary>
	private enum State
	{
		None		= -1,
		Stay		= 0,
		Build,
		SendRequest,
		ReceiveResult,
		SetupAll,
		SetupPage,
		In,
		Out,
	}

	private void ChangeState(State _next)
	{
		Debug.Log("ChageState : " + m_state.ToString() + " => " + _next.ToString());
		m_state = _next;
		m_is_state_change = true;
	}

	private void UpdateState()
	{
		// A change made during the previous frame becomes this frame's first-frame signal.
		if(m_is_state_change) { m_is_state_first_frame = true; m_is_state_change = false; }
		
		switch(m_state)
		{
		case State.None:	
			break;
		case State.Build:	
			Update_Build();	
			break;
			
		case State.In:	
			Update_In();	
			break;
		case State.Out:	
			Update_Out();	
			break;

		case State.SendRequest:		
			Update_SendRequest();	
			break;
		case State.ReceiveResult:
			Update_ReceiveResult();	
			break;
		case State.SetupAll:		
			Update_SetupAll();	
			break;
		case State.SetupPage:		
			Update_SetupPage();	
			break;		
		case State.Stay:			
			Update_Stay();		
			break;
		}

		// Cleared after one handler call, so a handler sees first-frame only once per entry.
		m_is_state_first_frame = false;
		
	}

	private void Update_Build()
	{
		Initialize();
		m_coroutiner.Start(_Build(m_setup_param.spot));
		// None parks the machine so the build coroutine is not restarted every frame; _Build moves
		// on to SendRequest itself.
		ChangeState(State.None);
	}

	private void Update_In()
	{
		m_coroutiner.Start(BarIn(m_setup_param.spot));
		ChangeState(State.None);
	}
	
	private void Update_Out()
	{
		m_coroutiner.Start(BarOut());
		ChangeState(State.None);
	}

	private void Update_SendRequest()
	{
		SendCharaInfoRequest();
		ChangeState(State.None);
	}

	/// <summary>
	/// Only a hop: the request callback sets this state and the next handler goes on to SetupAll.
	/// </summary>
	private void Update_ReceiveResult()
	{
		ChangeState(State.SetupAll);
	}

	/// <summary>
	/// CreateCharaAll ends by switching to SetupPage, so this runs once per received list.
	/// </summary>
	private void Update_SetupAll()
	{
		CreateCharaAll();
	}
	
	private void Update_SetupPage()
	{
		// LoadCurrentPageChara switches to In or Stay itself.
		LoadCurrentPageChara();
	}

	private void Update_Stay()
	{
		if(m_is_state_first_frame)
		{
			Debug.Log("[Bar]Start State Stay => Control Enable!! ");
			// Runs only on the first Stay frame, giving back the input taken away by _Build or a
			// shuffle.
			GameManager.EnableUIControl();
		}
	}

	private void UpdateShuffleButton()
	{
		m_Objects.m_ShuffleButtonSprite.color = IsEnableShuffleBtn ? SHUFFLE_ENABLE_COLOR : SHUFFLE_DISABLE_COLOR;
	}

	private void OnButtonClick(GameObject _go)
	{		
		// Buttons report this object by name; the master NPC receives NPC_OBJ_NAME in
		// CreateBarNPC.
		switch (_go.name)
		{
		case "BtnBack":
			OnButtonBackClick(_go);
			break;
		case "btn_shuffle":
			OnButtonShuffleClick(_go);
			break;
		case NPC_OBJ_NAME:
			OnButtonNPCClick(_go);
			break;
		}
	}

	private void OnButtonShuffleClick(GameObject _go)
	{
		if(IsEnableShuffleBtn)
		{
			GameManager.DisableUIControl();
			// The state change and the pending flag both land before the next Update, so
			// RequestCharaInfo sees the shuffle and refetches.
			ChangeState(State.SendRequest);
			if(m_receive_data != null) { m_receive_data.m_shuffle_request = true; }
			SoundUtil.PlaySE(GDSSoundData.SE_OK_ID);
			SoundUtil.PlaySE("se_town_plaza_shaffle");
		}
		else
		{
			string str = GameDataManager.SystemText.SearchTextString("town_plaza_shuffle_button");// "制限時間中は使用できません";
			MenuCommonUI.ShowWindow(MenuCommonUI.WindowType.Common, str, null);
			SoundUtil.PlaySE(GDSSoundData.SE_ERROR_ID);
		}
	}

	private void OnButtonBackClick(GameObject _go)
	{
		SoundUtil.PlaySE(GDSSoundData.SE_CAN_ID);
		ChangeState(State.Out);
	}

	private void OnButtonNPCClick(GameObject _go)
	{
		if(!IsEnableNPCClickAction)
		{
			return;
		}
		SoundUtil.PlaySE(GDSSoundData.SE_OK_ID);
		m_coroutiner.Start(OpenMasterMenu());
		return;
	}

	private void OnCharaClick(GameObject _go)
	{
		if(!IsEnableNPCClickAction)
		{
			return;
		}
		
		SoundUtil.PlaySE(GDSSoundData.SE_OK_ID);
		TownBarChara t = _go.transform.parent.GetComponent<TownBarChara>();		
		m_coroutiner.Start(OpenApproach(t));
	}

	private void OnDragMoveEnd(Vector2 _move_idx)
	{
		// The drag reports pages as non-positive x, so -2 means page 2; an unchanged page returns
		// without reloading.
		int idx = (int)(-_move_idx.x);
		if(idx == m_cur_page){ return; }

		Debug.Log("ページ切り替え :" + idx);
		m_cur_page = idx;
		ChangeState(State.SetupPage);
		return;
	}	

	private void OnEndApproach(MenuMyChara.Result _result, int _idx)
	{
		// Cleared first; only a hire sets it again below.
		m_motion_load_wait = false;

		if(m_Bug)
		{
			m_Bug.FadeIn(0.2f, null);
		}
		if(_result == MenuMyChara.Result.PartyIn)
		{
			// _idx indexes the list built by BuildApproachList, so the hired character is found
			// there and matched back to its TownBarChara by status.
			MenuCharaApproach.CharaInfo info = m_approach_chara_list[_idx];
			TownBarChara target = SearchBarChara(info.m_chara_status);
			if(target) { target.SetFinish(); }
			MenuMainStatus.UpdateMainStatusMenu(false);			
			// Blocks further taps until OnAddedCharaMotionLoaded, set in OpenApproach, clears it.
			m_motion_load_wait = true;
		}
		GameManager.EnableUIControl();
	}

	#endregion

	#region PRIVATE_METHOD

	private void Initialize()
	{
		// Returns the drag to page 0 before a new build.
		m_Objects.m_MenuDrag.SetTarget(0f, 0f);
		m_Objects.m_MenuDrag.ResetObject();
	}

	private IEnumerator LoadGameData(uint _map_id)
	{
		GameDataManager.MakePathExt pathExt = new GameDataManager.MakePathExt();
		GDSMapConfig.MapBase map = GameDataManager.MapConfig.SearchMapBase(_map_id);
		if(map != null) { pathExt.field_id = map.field_id; pathExt.map_id = map.id; }
		
		// All three loads are queued together and awaited as one by the loop below.
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NPCConfig, pathExt);
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.NPCTalk, pathExt);
		GameDataManager.LoadAsyncGameData(GameDataManager.DataType.BarCharaMotConfig);

		// IsLoadingGameData covers every queued load, so this waits for all three.
		while(GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}		

		if(GameDataManager.NPCConfig == null
		   || GameDataManager.NPCConfig.NpcList == null 
		   || GameDataManager.NPCConfig.NpcList.Length <= 0)
		{
			yield break;
		}

		// Only the first NPC is used, matching CreateBarNPC.
		GDSNPCConfig.Npc npc = GameDataManager.NPCConfig.NpcList[0];
		if(npc == null) { yield break; }

		GDSNPCTalk.NPCTalk talk = GameDataManager.NPCTalk.SearchNPCTalk((uint)npc.key);
		if(talk == null) { print("talk == null"); yield break; }

		GDSNPCTalk.TalkInfo talk_info = talk.SelectCurrentTalk();
		if(talk_info == null) { print("talk_info == null"); yield break; }

		// Talk text is queued with the NPC's chara id, this map and the chosen talk, then awaited
		// like the other loads.
		GDSTalkText.LoadNormalTalk(GameDataManager.DataType.TalkText, npc.chara_id, MapId, talk_info.talk_id);
		
		while(GameDataManager.IsLoadingGameData)
		{
			yield return null;
		}	

		// Early returns above leave this flag at its previous value, false on a fresh component.
		m_is_master_enable = !talk_info.one_word;
		
		//プロローグ中はマスター会話させない
		if( PlayDataManager.IsPrologeFlg )
		{
			m_is_master_enable = false;
		}
	}

	private void ClearGameData()
	{
		GameDataManager.ClearGameData(GameDataManager.DataType.NPCConfig);
		GameDataManager.ClearGameData(GameDataManager.DataType.NPCTalk);
		GameDataManager.ClearGameData(GameDataManager.DataType.BarCharaMotConfig);
	
		GDSTalkText.ClearTalk(GameDataManager.DataType.TalkText);
	}

	private IEnumerator LoadBG(GDSTownConfig.SPOT_TYPE _type, uint _townNum)
	{
		string path = string.Empty;
		Vector3 scl = Vector3.one;
		
		// The town number is zero-padded to three digits, e.g. 7 gives bar_t007_bg.tga.
		path = "Menu/Town/bar_t" + _townNum.ToString("000") + "_bg.tga";
		scl = new Vector3(1704.0f, 1136.0f, 1.0f);

		if(!string.IsNullOrEmpty(path))
		{
			m_Objects.m_HdlTexBackGround = AssetLoader.LoadRequest(path, null, 10);
			while(!AssetLoader.IsDone(m_Objects.m_HdlTexBackGround))
			{
				yield return null;
			}
			m_Objects.m_UITexBackground.mainTexture = AssetLoader.GetAsset<Texture2D>(m_Objects.m_HdlTexBackGround);
			if(m_Objects.m_UITexBackground)
			{
				m_Objects.m_UITexBackground.transform.localScale = scl;
			}
			// The handle is deleted once the texture is assigned and reset to 0.
			AssetLoader.Delete(m_Objects.m_HdlTexBackGround);
			m_Objects.m_HdlTexBackGround = 0;
		}
	
		yield break;
	}

	private void CreateLight()
	{
		LightData data = GetComponentInChildren<LightData>();
		// An existing child light is kept, and m_LightData is then left as it was.
		if(data) { return; }
		GameObject light = GameObject.Instantiate(CharaManager.GetResMenuLight()) as GameObject;
		m_LightData = light.GetComponentInChildren<LightData>();
		light.transform.parent = transform;
		light.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Public entry point; the work starts on the next Update when the Build state is handled. The
	/// level display moves under the banner here and BarOut puts it back under this object.
	/// </summary>
	public void Build(TownBar.SetupParam _param)
	{
		m_is_running = true;
		m_setup_param = _param;
		m_Objects.m_MenuTown        = _param.menuTown;
		m_Objects.m_TownBanner      = _param.banner;
		Common.Utility.ResetTransform(m_Objects.m_MineLvSet.transform, m_Objects.m_TownBanner.NullTrans);
		ChangeState(State.Build);
	}

	private void DragSetting()
	{
		bool panelShow = (PageNum > 1);
		if(m_Objects.m_RightArrow) { m_Objects.m_RightArrow.gameObject.SetActive(panelShow); }
		if(m_Objects.m_LeftArrow) { m_Objects.m_LeftArrow.gameObject.SetActive(panelShow); }
		if(m_Objects.m_MenuDrag)
		{
			m_Objects.m_MenuDrag.enabled = panelShow;
			// The drag runs from 0 to -(PageNum - 1), e.g. 3 pages give MinMove.x = -2; with one
			// page the arrows and dragging are off.
			m_Objects.m_MenuDrag.MinMove = new Vector2((-1) * Mathf.Max(0, (PageNum - 1)), 0);
		}
	}	

	private IEnumerator CreateApproach()
	{
		// Polls each frame until the resource is loaded.
		MenuResourceManager.LoadResource(MENU_RES_APPROACH);
		while (!MenuResourceManager.IsLoadedResource(MENU_RES_APPROACH))
		{
			yield return null;
		}
		GameObject approach = MenuResourceManager.CreateGameObject(MENU_RES_APPROACH);
		Common.Utility.ResetTransform(approach.transform, transform.parent);

		m_Approach = approach.GetComponentInChildren<MenuCharaApproach>();
		m_Approach.MinLvPos = Vector3.zero;
		// The template resource is released once the instance exists.
		MenuResourceManager.RemoveResource(MENU_RES_APPROACH);
	}

	private void CreateBarNPC()
	{
		if(GameDataManager.NPCConfig == null ||
		   GameDataManager.NPCConfig.NpcList == null ||
		   GameDataManager.NPCConfig.NpcList.Length <= 0){
			   return;
		   }

		GDSNPCConfig c = GameDataManager.NPCConfig;
		if(m_npc_info == null) { m_npc_info = new TownBar.NpcInfo(); }
		// Uses the first NPC and its first appearance; the appearance type selects the position
		// entry.
		m_npc_info.m_npc = c.NpcList[0];
		m_npc_info.m_appear = m_npc_info.m_npc.GetAppear(0);
		m_npc_info.m_appear_pos = c.SearchAppearPos(m_npc_info.m_appear.appear_type);

		m_MasterNPC = GameObject.Instantiate(m_PrefabTownPlazaChara) as PlazaChara;
		if(m_MasterNPC == null) { return; }
		m_MasterNPC.name = NPC_OBJ_NAME;
		// Parented to the drag content so the master scrolls with the pages.
		Common.Utility.ResetTransform(m_MasterNPC.transform, m_Objects.m_MenuDrag.transform);
		m_MasterNPC.transform.localPosition = m_npc_info.m_appear_pos.pos[0];
		m_MasterNPC.Setup(m_npc_info.m_npc, m_Objects.m_FontSkip, null, null, null);	
		m_MasterNPC.AppearType = m_npc_info.m_appear.appear_type;
		
		MenuCommonButton button = m_MasterNPC.GetComponent<MenuCommonButton>();	
		if (button)
		{			
			// Clicks on the master are reported to this object's OnButtonClick.
			button.Object = gameObject;
		}

		MenuCommonButtonSound se = m_MasterNPC.GetComponent<MenuCommonButtonSound>();
		if (se)
		{
			// OnButtonNPCClick plays the OK sound itself, and only when the tap is accepted.
			se.enabled = false;
		}
		m_NPCBalloon.transform.parent = m_MasterNPC.transform;			
		m_NPCBalloon.transform.localPosition = new Vector3(32, 18, -10);
		// The balloon is shown only while a bar reward exists; OnCloseBeginMasterMenu re-checks
		// this.
		m_NPCBalloon.SetActive(MenuGameDataUtil.IsBarRewardExist());
	}

	private IEnumerator _Build(GDSTownConfig.Spot _spot)
	{
		// Cleared so the first LoadCurrentPageChara after this build goes to In.
		m_build_end = false;
		MapManager.ClearMainMap();
		AssetLoader.UnloadUnUsedAssetsNoLoading();

		if(m_Objects.m_MenuTown) { m_Objects.m_MenuTown.SetActive(false); }
		GameManager.DisableUIControl();
		Banner.SetActive(false);		
		// Shown only in Random mode.
		m_Objects.m_ShuffleButton.SetActive(IsAppearRandom);
		UpdateMineLv();

		MenuBug menu_bag = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if(menu_bag) 
		{
			menu_bag.PushIconInfo();
			menu_bag.EnableSetting = MenuBug.EnableMenu.Back;
			// The bug menu is reduced to a back button that leads to OnButtonBackClick.
			menu_bag.BackClickEvent = OnButtonBackClick;
			menu_bag.BackSEId = 0;
			menu_bag.BackSpriteName = "cansel";
			menu_bag.SetAlpha(1); 			
		}

		// Steps run one after another: data first, since CreateBarNPC and the master flag depend
		// on it.
		yield return m_coroutiner.StartChild(LoadGameData(MapId));

		uint town_base_no = GameDataManager.MapConfig.GetMapBaseNo(_spot.map_id);
		yield return m_coroutiner.StartChild(LoadBG(_spot.type, town_base_no));

		CreateBarNPC();		
		yield return m_coroutiner.StartChild(CreateApproach());			
		CreateLight();
		
		// Input stays disabled from here until Stay is entered.
		ChangeState(State.SendRequest);
	}

	private void UpdateMineLv()
	{
		m_Objects.m_MineLvIcon.spriteName = MenuUtil.GetJobSpriteName(PlayDataManager.PlayerData.PlayerStatus.CurJobID);
		m_Objects.m_MineLvLabel.text = PlayDataManager.PlayerData.PlayerStatus.CurJobLv.ToString();		
	}

	private IEnumerator BarIn(GDSTownConfig.Spot _spot)
	{
		MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);

		m_Objects.m_TownBanner.SpotType = _spot.type;
		m_Objects.m_TownBanner.Show();

		NoticeBanner.PushBaseText(NoticeBanner.MsgType.BAR);
		// Pairs with the PopIconInfo calls in BarOut.
		m_Bug.PushIconInfo();
		m_Bug.ResetBackButtonEvent();
		
		if(IsAppearRandom)
		{
			// The bar tutorial text is shown only in Random mode.
			MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.BAR_IN, 0.0f);	
		}

		ChangeState(State.Stay);
		yield break;
	}

	private IEnumerator BarOut()
	{
		GameManager.DisableUIControl();
		m_Objects.m_TownBanner.Hide();

		MenuFade.FadeDepth dp = MenuFade.FadeDepth.Bottom;
		// In trial builds, a town that still has a spot type set uses the top fade depth.
		if (DebugParam.IsTrial)
		{
			Town3Script town = FindObjectOfType(typeof(Town3Script)) as Town3Script;
			if (town.SpotType != GDSTownConfig.SPOT_TYPE.NONE)
			{
				dp = MenuFade.FadeDepth.Top;
			}
		}
		MenuFade.PlayFadeOut(false, dp);
		// Teardown waits for the screen to be fully faded out.
		while(!MenuFade.IsFadeOut()) { yield return null; }

		NoticeBanner.PopBaseText();
		m_Bug.PopIconInfo();

		// Characters and the loaded data are released before the town menu returns.
		DeleteChara();
		ClearGameData();
		if (m_Objects.m_UITexBackground != null)
		{
			m_Objects.m_UITexBackground.mainTexture = null;
		}

		m_Objects.m_MineLvSet.parent = transform;
		AssetLoader.Delete(m_Objects.m_HdlTexBackGround);

		Banner.SetActive(true);

		MenuBug menu_bag = FindObjectOfType(typeof(MenuBug)) as MenuBug;
		if(menu_bag) { menu_bag.PopIconInfo(); }

		if(m_Objects.m_MenuTown)
		{
			m_Objects.m_MenuTown.SetActive(true);
			Town3Script town = FindObjectOfType(typeof(Town3Script)) as Town3Script;
			if(town) { town.BackFromPlace(null); }
		}

		// Deactivation triggers OnDisable, while the rest of this step still runs.
		gameObject.SetActive(false);
		m_is_running = false;
	}

	private IEnumerator OpenMasterMenu()
	{
		GameManager.DisableUIControl();

		m_Objects.m_MasterMenu.gameObject.SetActive(true);
		TownBarMaster.SetupParam param = new TownBarMaster.SetupParam();
		
		param.m_PlazaChara = m_MasterNPC;
		param.m_npc_info = m_npc_info;
		param.m_map_id = MapId;
		param.m_is_menu_enable = IsMasterEnable;
		m_Objects.m_MasterMenu.Build(param);	
		// Open is called only after the master menu finishes building.
		while(!m_Objects.m_MasterMenu.IsBuildEnd) { yield return null; }
		// OnCloseBeginMasterMenu restores the scene when closing starts, and OnCloseMasterMenu
		// returns input when it ends.
		m_Objects.m_MasterMenu.Open(OnCloseMasterMenu, OnCloseBeginMasterMenu);

		// With the talk menu enabled the bar scene is hidden and models unloaded while it is open;
		// with a one-word talk the scene stays visible.
		if(IsMasterEnable)
		{ 
			m_Objects.m_Camera_F.gameObject.SetActive(false);
			m_Objects.m_ModelRoot.SetActive(false);
			m_Objects.m_MineLvSet.gameObject.SetActive(false);
			m_NPCBalloon.SetActive(false);
			DeleteCharaModel();
			
			if(IsAppearRandom)
			{
				MenuTutorial.ShowTutorialText(MenuTutorial.MESSAGE_TYPE.BAR_MASTER_SELECT, 0.0f);	
			}
		}
		yield break;
	}

	private void OnCloseBeginMasterMenu(TownBarMaster.ResultInfo _result)
	{	
		if(_result != null) { }

		// モデルがちらつくので、時間差で表示
		m_Objects.m_Camera_F.gameObject.SetActive(true);
		m_Objects.m_ModelRoot.SetActive(true);
		m_Objects.m_MineLvSet.gameObject.SetActive(true);
		m_NPCBalloon.SetActive(MenuGameDataUtil.IsBarRewardExist());
		UpdateMineLv();
		// false keeps the current state and only reloads the models.
		LoadCurrentPageChara(false);
	}

	private void OnCloseMasterMenu(TownBarMaster.ResultInfo _result)
	{
		GameManager.EnableUIControl();
		m_Objects.m_MasterMenu.gameObject.SetActive(false);
	}

	private void SendCharaInfoRequest()
	{
		// Runs on Unity's coroutine scheduler rather than m_coroutiner; the callback ignores its
		// arguments and just advances to ReceiveResult.
		StartCoroutine(RequestCharaInfo((Net.ActionResult a, object b) => 
		{
			ChangeState(State.ReceiveResult);
			return; 
		}));
	}

	private IEnumerator RequestCharaInfo(System.Action<Net.ActionResult, object> _dlg_receive)
	{		
		// Created on the first visit and kept on the loader afterwards.
		if(m_receive_data == null) { m_receive_data = new TownBar.NetReceiveData();}
		if(IsAppearRandom)
		{
			if(m_receive_data.IsNeedUpdate(GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER_NPC))
			{
				Debug.Log("[TownBar] Need PlayerNPC Update !!!");
				Net.BarStoredAction.RequestParam_pickup_npc req = new Net.BarStoredAction.RequestParam_pickup_npc();
				// The request is scoped to the town code, not the exact map.
				req.town_cd = TownCD;
					
				int api_task_id = NetTask.Regist(Net.ActionApi.BarStored_pickup_npc(req));
				while(!NetTask.IsDone(api_task_id))
				{
					yield return null;
				}
				// The result is read through the task id, so it is built before the task is
				// unregistered.
				m_receive_data.Build(BuildReceiveData(api_task_id), GDDCharaStatus.PARTY_CHARA_TYPE.PLAYER_NPC);
				NetTask.Unregist(api_task_id);

				if(m_receive_data != null && m_receive_data.m_chara_list != null && m_receive_data.m_chara_list.Length > 0) 
				{ 
					int num = m_receive_data.m_chara_list.Length;
					string[] player_id_list = new string[num];
					for(int i = 0; i < num; i++) { 
						player_id_list[i] = m_receive_data.m_chara_list[i].m_status.PlayerID; 
					}
					// Received player IDs are registered as encounters before the callback fires;
					// the result passed back is ignored.
					yield return StartCoroutine(MenuFriend.RegistEncounterList(player_id_list, (bool x) => { return; })); 
				}
			}
		} else {
			// Outside Random mode a list is fetched only when this debug setting is on; otherwise
			// the cached list, possibly null, is reused.
			if(DebugParam.TownBarEventNPCNetData)
			{
				if(m_receive_data.IsNeedUpdate(GDDCharaStatus.PARTY_CHARA_TYPE.EVENT_NPC))
				{
					Debug.Log("[TownBar] Need EventNPC Update !!!");
					Net.MasterDiffsAction.RequestParam_master_diffs req = new Net.MasterDiffsAction.RequestParam_master_diffs();
					req.downloaded_version = string.Empty;
					req.masterName = Net.MasterDiffsAction.RequestParam_master_diffs.MasterName.EventNpc;
					int api_task_id = NetTask.Regist(Net.ActionApi.MasterDiffs_master_diffs(req));
					while(!NetTask.IsDone(api_task_id))
					{
						yield return null;
					}
					
					m_receive_data.Build(BuildEventNPCData(api_task_id), GDDCharaStatus.PARTY_CHARA_TYPE.EVENT_NPC);
					NetTask.Unregist(api_task_id);					
				}
			}			
		}		
		
		// The callback fires one frame later, even when no request was made.
		yield return null;
		if(_dlg_receive != null) { _dlg_receive(null, null); }
		yield break;
	}
	
	public TownBar.BuildApproachListResult BuildApproachList(TownBarChara _target)
	{
		BuildApproachListResult res = new BuildApproachListResult();
		List<MenuCharaApproach.CharaInfo> list = new List<MenuCharaApproach.CharaInfo>();
		int first_idx = 0;		
		int i = 0;

		GDSBarCharaMotConfig conf_ = GameDataManager.BarCharaMotConfig;
		GDSBarCharaMotConfig.BarCharaMotConfig[] bar_chara_mot = 
			(conf_ != null && conf_.BarCharaMotList != null) ? conf_.BarCharaMotList : null;
		
		for(int n = 0; n < m_Charas.Count; n++)
		{
			if(m_Charas[n] == null) { continue; }

			MenuCharaApproach.CharaInfo item = BuildApproachListItem(m_Charas[n]);
			if(item == null) { continue; }

			if(bar_chara_mot != null && bar_chara_mot.Length > 0)
			{
				// Picks a random motion per character, e.g. 737 with three entries gives 737 % 3 =
				// 2.
				int idx = UnityEngine.Random.Range(0, 1000);
				idx = idx % bar_chara_mot.Length;
				GDSBarCharaMotConfig.BarCharaMotConfig mot_dat = bar_chara_mot[idx < bar_chara_mot.Length && idx >= 0 ? idx : 0];
				item.m_motion_name = mot_dat.m_chara_motion_name;		
				item.m_is_battle_motion = mot_dat.m_is_battle_motion;		
			}

			list.Add(item);

			// Counted with i, so first_idx points into the filtered list; if several match the
			// last wins, and with no match it stays 0.
			if(item.m_chara_status.IsCompare(_target.CharaStatus)) { first_idx = i; }
			i++;
		}

		res.list = list.ToArray();
		res.first_idx = first_idx;
		return res;
	}

	private MenuCharaApproach.CharaInfo BuildApproachListItem(TownBarChara _bar_chara)
	{
		if(_bar_chara == null) { return null; }
		// Finished characters, such as ones already hired, are left out of the approach list.
		if(_bar_chara.IsFinished) { return null; }
		
		MenuCharaApproach.CharaInfo info = new MenuCharaApproach.CharaInfo();
		info.m_chara_status = _bar_chara.CharaStatus;
		info.m_edit_chara = null;
		info.m_money = CalcHireMoney(info.m_chara_status);
		
		info.m_message = _bar_chara.Message;
		return info;
	}

	private void CreateCharaAll()
	{
		DeleteChara();
		
		// Slot positions for the four characters on a page.
		Vector2[] positions = new Vector2[]
		{
			new Vector2(477.0f, -529.0f),
			new Vector2(212.0f, -560.0f),
			new Vector2(515.0f, -776.0f),
			new Vector2(240.0f, -828.0f),
			
		};
		
		int max = m_receive_data.m_chara_list != null ? m_receive_data.m_chara_list.Length : 0;
		for(int i = 0; i < max; i++)
		{
			string id = m_receive_data.m_chara_list[i].m_status.PlayerID;
			// A null placeholder keeps later indices and page slots aligned with the received
			// list.
			if(IsInParty(id)) { m_Charas.Add(null); continue; }

			int page = (i / CHARA_MAX_NUM_PAGE);
			int pos_idx = (i % CHARA_MAX_NUM_PAGE);
			Vector2 pos = positions[pos_idx];
			// Each page sits one screen width to the right, e.g. i = 5 lands on page 1, slot 1, at
			// (212 + ScreenSize.x, -560).
			pos.x += (Common.UI.ScreenSize.x * page);
			
			TownBarChara.SetupParam param = new TownBarChara.SetupParam();
			param.m_index = i;
			param.m_position = pos;
			param.m_font = m_Objects.m_FontSkip;
			param.m_ModelRoot = m_Objects.m_ModelRoot;
			param.m_TownBar = this.gameObject;
			param.m_Drag = m_Objects.m_MenuDrag;
			param.m_LightData = m_LightData;
			// Models are not loaded here; LoadCurrentPageChara loads only the visible page.
			param.m_load = false;
			param.m_chara_status = m_receive_data.m_chara_list[i].m_status;
			param.m_message = m_receive_data.m_chara_list[i].m_message;
			TownBarChara t = GameObject.Instantiate(m_PrefabTownBarChara) as TownBarChara;
			t.transform.parent = m_Objects.m_BarCharaRoot.transform;
			t.Setup(param);
			
			m_Charas.Add(t);	
		}		
		
		DragSetting();
		ChangeState(State.SetupPage);
	}
	
	private void LoadCurrentPageChara(bool _need_change_state = true)
	{
		// Every model is unloaded first, so only one page has models at a time.
		DeleteCharaModel();
		
		for(int i = 0; i < CHARA_MAX_NUM_PAGE; i++)
		{
			// Page 2 covers indices 8 to 11; indices past the list end are skipped.
			int idx = i + (CHARA_MAX_NUM_PAGE * m_cur_page);
			if(idx >= m_Charas.Count) { continue; }
			if(m_Charas[idx] != null) { m_Charas[idx].LoadModel(); }
		}

		if(_need_change_state)
		{
			// The first load after a build goes through In for the fade-in; later loads return
			// straight to Stay.
			if(!m_build_end)
			{
				m_build_end = true;
				ChangeState(State.In);
			} else {
				ChangeState(State.Stay);	
			}
		}
	}	

	/// <summary>
	/// Unloads models but keeps the characters, unlike DeleteChara.
	/// </summary>
	private void DeleteCharaModel()
	{
		foreach(TownBarChara t in m_Charas)
		{
			if(t == null) { continue; }
			t.UnloadModel();
		}
	}
	
	/// <summary>
	/// Destroys every character and empties the list, including null placeholders.
	/// </summary>
	private void DeleteChara()
	{
		foreach(TownBarChara t in m_Charas)
		{
			if(t == null) { continue; }
			t.UnloadModel();
			GameObject.Destroy(t.gameObject);
		}
		m_Charas.Clear();
	}

	private void CheckEndChara()
	{
		// With PartyNum 3, num is 2 and slots 1 and 2 are checked.
		int num = Mathf.Max(0, PlayDataManager.PlayerData.PartyNum - 1); // NPCを除いた部分
		if(num <= 0) { return; }

		string[] player_ids = new string[num];

		for(int i = 0; i < num; i++)
		{
			// Slot i + 1 fills player_ids[i]; a null slot leaves a null entry.
			GDDCharaStatus status = PlayDataManager.PlayerData.PartyStatus[i + 1];
			if(status == null) { continue; }
			player_ids[i] = status.PlayerID;
		}

		foreach(TownBarChara c in m_Charas)
		{
			if(c == null) { continue; }

			foreach(string id in player_ids)
			{
				if(id == c.CharaStatus.PlayerID)
				{
					// Marks bar characters who joined the party since the list was built.
					c.SetFinish();
				}
			}			
		}
	}

	private TownBarChara SearchBarChara(GDDCharaStatus _status)
	{
		foreach(TownBarChara t in m_Charas)
		{
			if(t == null) { continue; }
			if(t.CharaStatus.IsCompare(_status)) { return t; }	
		}
		return null;
	}
	
	private IEnumerator OpenApproach(TownBarChara _bar_chara)
	{
		if(!_bar_chara) { yield break; }

		GameManager.DisableUIControl();

		// The list is built at tap time, so characters finished since the last open are excluded.
		TownBar.BuildApproachListResult result = BuildApproachList(_bar_chara);
		m_approach_chara_list = result.list;
		int first_idx = result.first_idx;

		m_Approach.SetCharaInfoList(m_approach_chara_list, first_idx);
		// Waits for the approach menu to finish setting up its characters before opening.
		while (m_Approach.IsCharaSetupNow) 
		{
			yield return null;
		}
		m_Approach.CameraDepth = APPROACH_BASE_DEPTH;
		m_Approach.OnEnd = OnEndApproach;
		// Clears the wait that OnEndApproach sets after a hire.
		m_Approach.OnAddedCharaMotionLoaded = () => { m_motion_load_wait = false; };
		m_Approach.Open();
		if(m_Bug)
		{
			m_Bug.FadeOut(0.2f, null);
		}
	}

	private bool IsInParty(string _player_id)
	{
		// Unlike CheckEndChara, this also checks slot 0.
		for(int i = 0; i < PlayDataManager.PlayerData.PartyNum; i++)
		{
			GDDCharaStatus pa = PlayDataManager.PlayerData.PartyStatus[i];
			if(pa.PlayerID == _player_id) { return true; }
		}
		return false;
	}

	private TownBar.NetReceiveCharaData[] BuildReceiveData(int _task_id)
	{
		Net.BarStoredAction.ResponseParam_pickup_npc param = 
			Net.ActionApi.BarStored_pickup_npcResponse(NetTask.GetResult(_task_id));		
		
		// A null result leaves the cached list null, so IsNeedUpdate asks again next time.
		if(param == null) { return null; }

		if(param.is_ok == false || param.m_npc_list == null)
		{
			return null;
		}

		TownBar.NetReceiveCharaData[] chara_list = new TownBar.NetReceiveCharaData[param.m_npc_list.Length];
		for(int i = 0; i < chara_list.Length; i++)
		{
			Net.ApiCommonData.NPCInfo info = param.m_npc_list[i];
			NetReceiveCharaData data = new NetReceiveCharaData();
			data.m_message = info.bar_message;
			data.m_status = PlayDataManager.PlayerData.CreateCharaStatusByNetInfo(info);
			chara_list[i] = data;
		}

		return chara_list;
	}

	private TownBar.NetReceiveCharaData[] BuildEventNPCData(int _task_id)
	{
		Net.MasterDiffsAction.ResponseParam_master_diffs param = 
			Net.ActionApi.MasterDiffsAction_master_diffsResponse(NetTask.GetResult(_task_id));		
		
		if(!param.is_ok || param.added_list == null || param.added_list.Count <= 0)
		{
			return null;
		}

		TownBar.NetReceiveCharaData[] chara_list = new TownBar.NetReceiveCharaData[param.added_list.Count];
		for(int i = 0; i < chara_list.Length; i++)
		{
			Net.MasterDiffsAction.EventNpcInfo info = param.added_list[i] as Net.MasterDiffsAction.EventNpcInfo;
			if(info == null) { continue; }
			TownBar.NetReceiveCharaData data = new NetReceiveCharaData();			
			data.m_status = PlayDataManager.PlayerData.CreateCharaStatusByEventNpcInfo(info);			
			// Each message is taken from system text by list position.
			data.m_message = GameDataManager.SystemText.SearchTextString("bar_event_npc_message", i);
			chara_list[i] = data;
		}

		return chara_list;
	}

	/// <summary>
	/// パーティー配置タイプの取得。
	/// </summary>
	private AppearCharaType GetAppearCharaType()
	{
		if(PlayDataManager.IsPrologeFlg)
		{
			return AppearCharaType.Fix;
		}

		AppearCharaType randomFix = AppearCharaType.Random;
		// Outside the prologue a stored local flag, read with true as its default, chooses Random;
		// when it is false the bar is Fix.
		if (PlayDataManager.FlagStatus.GetLocalBitFlagByCRC(2301847202u, true) == false)
		{
			randomFix = AppearCharaType.Fix;
		}

		return randomFix;
	}

	private int CalcHireMoney(GDDCharaStatus _status)
	{
		// Hiring in a Fix bar costs nothing.
		if(IsAppeaFix) { return 0; }
		return _status.CalcHireMoney(false);
	}
	#endregion
}
