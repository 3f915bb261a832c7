/*
 * Runs a camp scene in which the party characters pose around a campsite. It loads character
 * motions, a camp set asset, optional props and vehicles, then drives a per-frame state machine
 * whose handlers each return the state for the next frame. Menu callbacks wired in Setup mostly
 * set flags or open windows; the handlers poll those flags, the base window's show state and the
 * yes/no window to choose transitions. UpdateState steps the Coroutiner before the current
 * handler, and UpdateChara plays each character's animations from the per-slot CharaState entries.
 * m_loadNum counts asynchronous loads still pending, several states wait for it to reach zero, and
 * face icons map screen positions to party slots through m_exchange.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FieldCampeScript
{
    /// <summary>
    /// Every value has an entry in m_update_func_table. None maps to a null handler, so once End
    /// returns None, UpdateState stops calling any handler.
    /// </summary>
    public enum CampState
    {
        None,
        
        Init,
        FadeWait,
        Normal,
        Memory,
        ActionTop,
        ActionSelect,
        ActionPlaying,
        Camera,
        Rest,
        MenuBugWait,
        End,
        Share,
    }
    
    /// <summary>
    /// Any value other than None makes Normal fade out and move through FadeWait to End, which
    /// passes the value to the end callback. PlayMemory also makes EndScene stop all sound and
    /// request the chosen event.
    /// </summary>
    public enum CampResult
    {
        None,
        ReturnField,
        PlayMemory,
    }

    /// <summary>
    /// A handler returns its own state to stay active, or another state to switch. There is no
    /// enter or exit hook, so the handler that switches does any setup the next state needs.
    /// </summary>
    private delegate CampState UpdateFunc();
    private UpdateFunc m_updateFunc = null;
    private CampState m_state = CampState.None;
    /// <summary>
    /// Holds the state to resume after a transitional state. FadeWait returns it once fading ends,
    /// MenuBugWait returns it after reloads, and Init reads it to open the event memory list at
    /// once.
    /// </summary>
    private CampState m_nextState = CampState.None;
    private GameObject m_FieldCampRoot = null;
    private GameObject m_FieldCampMenuRoot = null;
    private GameObject m_FieldCampSetRoot = null;
    private FieldCampCamera m_FieldCampCamera = null;
    private FieldCampMenu m_FieldCampMenu = null;
    private MenuBug m_bug = null;
    private CampResult m_result = CampResult.None;
    private System.Action<CampResult> m_callBackEnd = null;
    private EditChara[] m_charaArray = null;
    /// <summary>
    /// Each asynchronous request increments this and its callback decrements it. Init, MenuBugWait,
    /// the stance window's open check and Normal's return from black all wait until it is zero or
    /// below.
    /// </summary>
    private int m_loadNum = 0;
    /// <summary>
    /// Set only by ChangeStance with a non-zero id. While it is null, UpdateCharaAction falls back
    /// to m_defaultActionData.
    /// </summary>
    private GDSCampAction.CampActionData m_choiceActionData = null;
    /// <summary>
    /// Always three entries indexed by party slot, even for a smaller party. Entries past the party
    /// size keep their defaults and are still toggled by the position switches, but SetCharaDisplay
    /// ignores them.
    /// </summary>
    private CharaState[] m_charaState = null;
    
    private MenuYesNoWindow m_yesNoWindow = null;
    private MenuTouchWaitWindow m_waitWindow = null;
    
    private GameObject[] m_charaFaceArray = null;
    private GameObject[] m_charaFaceTextureArray = null;
    /// <summary>
    /// The drag copy of a face icon. While it is non-null, the next face press is treated as the
    /// drop.
    /// </summary>
    private GameObject m_choiceFaceObject = null;
    /// <summary>
    /// The face slot object the drag started from. It is dimmed and its button locked until the
    /// drop restores it.
    /// </summary>
    private GameObject m_choiceFaceObjectOrigin = null;
    private GameObject m_moveFaceObject = null;
    /// <summary>
    /// Offset from the touch point to the copy at drag start, so the copy follows the finger
    /// without jumping under it.
    /// </summary>
    private Vector3 m_delta_face_pos = Vector3.zero;
    /// <summary>
    /// Camera and share mode flags. Button handlers set them and the Camera and Share states read
    /// them; m_end_camera_mode is set by the background button and m_end_share_mode by the share
    /// coroutine's completion.
    /// </summary>
    private bool m_is_camera_mode = false;
    private bool m_is_share_mode = false;
    private bool m_first_share_mode = false;
    private bool m_end_share_mode = false;
    private bool m_end_camera_mode = false;
    /// <summary>
    /// Stance picked in the action menu. While mounted it holds RIDE_VEHICLE_STANCE_ID and the
    /// picked stance is kept in m_ride_stance_id, so the menu can reopen on that stance.
    /// </summary>
    private int m_now_stance_id = 0;
    private int m_ride_stance_id = 0;
    /// <summary>
    /// Motion id currently loaded on the characters. LoadCampCharaMotion skips the load when the
    /// requested id matches it, and UnloadCampCharaMotion resets it to 0.
    /// </summary>
    private uint m_preMotionID = 0;
    /// <summary>
    /// True while a touch that began inside the camera area is held. Camera move and rotate only
    /// act while it is set.
    /// </summary>
    private bool m_pre_control_ok = false;
    /// <summary>
    /// Set when the black-out that MenuBugWait starts has finished, so the stance reset and
    /// black-out run only once per OnEnable.
    /// </summary>
    private bool m_is_end_menu_bug_wait = false;
    public static readonly int BONFIRE_REST_STANCE_ID = 62100011;
    public static readonly int RIDE_VEHICLE_STANCE_ID = 62100001;
    public static readonly int WINNER_STANCE_ID = 62100031;
    /// <summary>
    /// ActionSelect goes back to Normal only when the cancel button set m_to_back_main and no
    /// action was picked, which is what m_pre_action_play records.
    /// </summary>
    private bool m_to_back_main = false;
    private bool m_rest_start = false;
    private bool m_rest_end = false;
    private bool m_pre_action_play = false;
    public string ChoiceEventName { get { return m_choiceEventName; } }
    /// <summary>
    /// m_main_back_black_start is set while the black-in toward the main camp is still running.
    /// m_main_back_black is set when the scene has been rebuilt under black, and Normal then fades
    /// back.
    /// </summary>
    private bool m_main_back_black = false;
    private bool m_main_back_black_start = false;

    private readonly string CharaStdAnimeName = "std010";
    private readonly string VehicleStdAnimeName = "std100";
    private readonly string CharaRideAnimeName = "rid100";
    /// <summary>
    /// Seconds added to an animation's time for each frame-advance step.
    /// </summary>
    private readonly float FrameSpan = 0.2f;
    /// <summary>
    /// Seconds over which entry, practice and idle clips are crossfaded in UpdateCharaAction.
    /// </summary>
    private readonly float MotionBlendTime = 0.25f;
    
    // もしおかしくなったらここを見直してください
    private readonly Dictionary<CampState, UpdateFunc> m_update_func_table = new Dictionary<CampState, UpdateFunc>();

    // Coroutine
    private string m_choiceEventName = String.Empty;
    private string m_map_name = String.Empty;
    private Coroutiner m_coroutiner = new Coroutiner();

    // No Stance Action
    public enum ActionState
    {
        /// <summary>
        /// Per-character playback request. Replay and ReplayAndPause restart the clips next frame
        /// and then become Play or Pause. FrameAdvance steps the clips once by FrameSpan and then
        /// becomes Pause.
        /// </summary>
        Pause = 0,
        Play = 1,
        FrameAdvance = 2,
        Replay = 3,
        ReplayAndPause = 4,        
    }

    private struct CharaState
    {
        /// <summary>
        /// UpdateCharaAction compares these two to find the frame on which the state changed; pre
        /// is copied from now at the end of each character's update.
        /// </summary>
        public ActionState nowActionState;
        public ActionState preActionState;
        /// <summary>
        /// Whether the character is shown. It decides renderer visibility, camera focus skipping,
        /// Replay becoming ReplayAndPause, and how the on and off buttons are drawn.
        /// </summary>
        public bool onOff;
        /// <summary>
        /// The character's charaWidth when the scene was set up. It is restored when the character
        /// is not riding, and again in OnDisable and End.
        /// </summary>
        public float originWidth;
    }

    /// <summary>
    /// Per-position playback memory: the paused times used to pin clips while paused, whether the
    /// entry clip has finished, and the sound handle so it can be paused, resumed or stopped.
    /// </summary>
    private struct CharaPositionAnimeState
    {
        public float pausePracticeAnimeTime;
        public float pauseIdleAnimeTime;
        public float pauseEntoryAnimeTime;
        public bool entoryAnimePlayed;
        public SoundData animeSE;
    }
    /// <summary>
    /// Indexed by position index, the value m_exchange gives for a party slot, not by party slot.
    /// </summary>
    private CharaPositionAnimeState[] m_charaAnimeState = new CharaPositionAnimeState[3];
    private CharaPositionAnimeState[] m_vehicleAnimeState = new CharaPositionAnimeState[3];
    /// <summary>
    /// Maps party slot to position index, rebuilt by CheckFaceIndex from the face icons' x
    /// positions. It stays {0, 1, 2} until the faces move.
    /// </summary>
    private int[] m_exchange = new int[]{0, 1, 2};

    // Camera
    private bool m_slider_apply = true;
    /// <summary>
    /// The stance's look-at position, rotation and zoom, filled by ChangeDefaultCamera. Focus entry
    /// 0 and the reset after a stance change both use it.
    /// </summary>
    private FieldCampCamera.CameraState m_default_camera = new FieldCampCamera.CameraState();
    /// <summary>
    /// The Size values scale each vehicle copy, ShadowSize sets a vehicle's charaWidth in circle
    /// shadow mode, and Zoom becomes the ride_zoom of every character focus entry.
    /// </summary>
    private readonly float TurtleSize = 1f;
    private readonly float HorseSize = 1f;
    private readonly float DragonSize = 1f;
    private readonly float TurtleShadowSize = 3f;
    private readonly float HorseShadowSize = 2f;
    private readonly float DragonShadowSize = 2f;
    private readonly float TurtleZoom = 0.85f;
    private readonly float HorseZoom = 0.7f;
    private readonly float DragonZoom = 0.7f;
    /// <summary>
    /// One camera focus target. An index of -1 means the whole map and any other index is a party
    /// slot; ride_zoom replaces zoom while that slot's vehicle is active.
    /// </summary>
    private struct CameraFocusData
    {
        public int index;
        public float zoom;
        public float ride_zoom;
    }
    /// <summary>
    /// Entry 0 is the whole map and entries 1 onward are party slots 0 upward, so the length is
    /// party size plus one.
    /// </summary>
    private CameraFocusData[] m_cameraFocusList = null;
    /// <summary>
    /// Next focus entry to use. CameraMoveFocus uses it and then advances it with wraparound.
    /// </summary>
    private int m_nowCameraFocusIndex = 0;
    /// <summary>
    /// Snapshot of each sub menu's state taken in Setup, indexed like m_sub_menu. End restores all
    /// eight entries and ShowAndEnableMenuBug restores the first four.
    /// </summary>
    private MenuStateCtrl.MenuState[] m_first_menu_state = new MenuStateCtrl.MenuState[8];
    private MenuStateCtrl.MenuMask[] m_sub_menu = 
    {
        MenuStateCtrl.MenuMask.SubMenuMain,
        MenuStateCtrl.MenuMask.SubMenuMyChara,
        MenuStateCtrl.MenuMask.SubMenuProp,
        MenuStateCtrl.MenuMask.SubMenuMake,
        MenuStateCtrl.MenuMask.SubMenuMyHome,
        MenuStateCtrl.MenuMask.SubMenuBack,
        MenuStateCtrl.MenuMask.SubMenuReturn,
        MenuStateCtrl.MenuMask.SubMenuMakePuzzle,
    };

    /// <summary>
    /// Data for BONFIRE_REST_STANCE_ID. ChangeStance(0), RideOnVehicle with id 0 and
    /// UpdateCharaAction fall back to it.
    /// </summary>
    private GDSCampAction.CampActionData m_defaultActionData = null;
    private GameObject m_chair = null;
    private GameObject m_bonfire = null;
    private GameObject m_other_object = null;

    // Chara Face
    private float FACE_LEFT_LINE = 180f;
    /// <summary>
    /// Face icon x thresholds: x at most 180 is the left position (0), above 180 up to 340 is
    /// center (1), and above 340 is right (2). For example, x = 250 gives center.
    /// </summary>
    private float FACE_RIGHT_LINE = 340f;
    private float CharaFaceSize = 105f;
    private Vector2 m_pre_chara_touch_pos = Vector2.zero;
    private bool m_pre_chara_touch = false;
    private bool m_pre_chara_touch_move = false;
    
    // Vehicle
    private GameObject[] m_vehicle = null;
    /// <summary>
    /// Seat transform of each vehicle copy, found by the "c_ride" child name. A rider is placed on
    /// the seat with the same position index.
    /// </summary>
    private Transform[] m_ride_trans = null;
    
    // Circle Shadow
    private bool m_is_circle_shadow = false;
    
    /// <summary>
    /// Must run once before UpdateState: it wires every menu callback, snapshots the sub menu
    /// states, starts character, motion and camp set loads, fills the state table and starts in
    /// Init. A second call would throw in Dictionary.Add because the keys already exist.
    /// </summary>
    public void Setup(string _map_id, bool _to_event_select, MenuBug _menu_bug, GameObject _field_camp_root, GameObject _field_camp_menu_root, FieldCampCamera _camp_camera, System.Action<CampResult> _callBackEnd = null)
    {
        m_FieldCampRoot = _field_camp_root;
        m_FieldCampMenuRoot = _field_camp_menu_root;
        m_FieldCampCamera = _camp_camera;
        m_callBackEnd = _callBackEnd;
        m_FieldCampMenu = m_FieldCampMenuRoot.GetComponent<FieldCampMenu>();
        
        m_FieldCampMenu.CallBackReturnButton          = EventPressReturnButton         ;
        m_FieldCampMenu.CallBackActionButton          = EventPressActionButton         ;
        m_FieldCampMenu.CallBackMemoryButton          = EventPressMemoryButton         ;
        m_FieldCampMenu.CallBackRestButton            = EventPressRestButton           ;
        m_FieldCampMenu.CallBackCancelButton          = EventPressCancelButton         ;
        m_FieldCampMenu.CallBackToEventButton         = EventPressToEventButton        ;
        m_FieldCampMenu.CallBackChangeActionButton    = EventPressChangeActionButton   ;
        m_FieldCampMenu.CallBackActionAndHeroButton   = EventPressActionAndHeroButton  ;
        m_FieldCampMenu.CallBackCameraButton          = EventPressCameraButton         ;
        m_FieldCampMenu.CallBackPlayAndPauseButton    = EventPressPlayAndPauseButton   ;
        m_FieldCampMenu.CallBackRePlayButton          = EventPressReplayButton         ;
        // Background and slider presses go straight to the camera and the camera panel instead of
        // to this class.
        m_FieldCampMenu.CallBackBackGroundPress       = m_FieldCampCamera.EventTouchBackGround      ;
        m_FieldCampMenu.CallBackCharaFacePress        = EventPressCharaFace                         ;
        m_FieldCampMenu.CallBackLeftSwitchButton      = EventPressLeftSwitch                        ;
        m_FieldCampMenu.CallBackCenterSwitchButton    = EventPressCenterSwitch                      ;
        m_FieldCampMenu.CallBackRightSwitchButton     = EventPressRightSwitch                       ;
        m_FieldCampMenu.CallBackSliderPress           = m_FieldCampMenu.CameraPanel.EventTouchSlider;
        m_FieldCampMenu.CallBackReplaceButton         = EventPressReplaceButton                     ;
        m_FieldCampMenu.CallBackCameraChangeModeButton  = EventPressCameraChangeModeButton;
        m_FieldCampMenu.CallBackCameraChangeFocusButton = EventPressCameraChangeFocusButton;
        m_FieldCampMenu.CallBackBackGroundButton        = EventPressBackGroundButton;
        m_FieldCampMenu.CallBackToMainCancelButton      = EventPressToMainCancelButton;
        m_FieldCampMenu.CallBackShareButton             = EventPressShareButton;

        // The camera reports colliders through ChangeDisplayHitObject with a render flag, and that
        // method hides or shows the hit object.
        m_FieldCampCamera.SetCameraHittingCallback(ChangeDisplayHitObject);

        m_map_name = _map_id;
        m_bug = _menu_bug;
        // Snapshot taken before this scene changes any sub menu, so End can put each one back as
        // it was.
        for (int i = 0; i < m_sub_menu.Length; i++)
        {
            m_first_menu_state[i] = MenuStateCtrl.GetMenuState(m_sub_menu[i]);
        }

        // SetupChara must come first because the motion loads iterate m_charaArray. Each load
        // increments m_loadNum, and Init waits for them all.
        SetupChara();
        LoadCampCharaMotion(BONFIRE_REST_STANCE_ID);
        AttachCharaMotion();
        LoadCampSet();
        MenuStateCtrl.SetMenuStateShowAndEnable(MenuStateCtrl.MenuMask.FieldCampMenu);
        m_FieldCampMenu.SetupMaskButtonLabel();

        // もしおかしくなったらここを見直してください
        m_update_func_table.Add(CampState.Init, Init);
        // Every CampState gets a handler here. UpdateState indexes this table whenever a handler
        // returns a different state, so a state without an entry would throw KeyNotFoundException.
        m_update_func_table.Add(CampState.Normal, Normal);
        m_update_func_table.Add(CampState.End, End);
        m_update_func_table.Add(CampState.FadeWait, FadeWait);
        m_update_func_table.Add(CampState.Memory, EventMemory);
        m_update_func_table.Add(CampState.ActionSelect, ActionSelect);
        m_update_func_table.Add(CampState.ActionTop, ActionTop);
        m_update_func_table.Add(CampState.ActionPlaying, ActionPlaying);
        m_update_func_table.Add(CampState.Camera, Camera);
        m_update_func_table.Add(CampState.Rest, Rest);
        m_update_func_table.Add(CampState.MenuBugWait, MenuBugWait);
        m_update_func_table.Add(CampState.None, null);
        m_update_func_table.Add(CampState.Share, Share);
        
        // Init runs first; m_nextState is where FadeWait leads after the fade-in: the event memory
        // list when opened for event select, otherwise the normal camp.
        m_state = CampState.Init;
        m_nextState = _to_event_select ? CampState.Memory : CampState.Normal;
        m_updateFunc = Init;

        m_yesNoWindow = MenuResourceManager.CreateGameObject("YesNoWindow").GetComponent<MenuYesNoWindow>();
        m_yesNoWindow.transform.parent = m_FieldCampRoot.transform.parent;
        Vector3 yesNoPos = m_yesNoWindow.Window.transform.localPosition;
        // Moves the dialog window to y = -740 in local space and keeps its x and z.
        m_yesNoWindow.Window.transform.localPosition = new Vector3(yesNoPos.x, -740f, yesNoPos.z);
        // The resource is released once its instance exists; the instance stays parented next to
        // the camp root.
        MenuResourceManager.RemoveResource("YesNoWindow");

        m_waitWindow = MenuResourceManager.CreateGameObject("TouchWaitWindow").GetComponent<MenuTouchWaitWindow>();
        m_waitWindow.transform.parent = m_FieldCampRoot.transform.parent;
        m_waitWindow.IsUseNextIconCol = true;
        m_waitWindow.IsUseFadeIn = true;
        m_waitWindow.IsUseFadeOut = true;
        m_waitWindow.WinText.text = GameDataManager.SystemText.SearchTextString("field_camp_camera_text");
        m_waitWindow.SetupAutoResize();
        MenuResourceManager.RemoveResource("TouchWaitWindow");

        // SetupCharaFace needs m_FieldCampMenu and m_charaArray, both set above. It adds one
        // pending load per party member.
        m_defaultActionData = GameDataManager.CampActionConfig.GetData(BONFIRE_REST_STANCE_ID);
        SetupCharaFace();
    }

    /// <summary>
    /// Rebuilds what OnDisable cleared and recreates the main map. It then parks the machine in
    /// MenuBugWait with the interrupted state kept in m_nextState, so that state resumes once the
    /// reloads finish.
    /// </summary>
    public void OnEnable()
    {
        SetupChara();
        SetupCharaFace();
        AttachCharaMotion();
        // m_preMotionID is 0 after OnDisable, so this load is not skipped.
        LoadCampCharaMotion(BONFIRE_REST_STANCE_ID);
        MapManager.CreateMainMap(m_map_name, true, null);

        // Reshuffles face positions and rebuilds m_exchange for the fresh face objects.
        RandomizeCharaPosition();
        m_nextState = m_state;
        m_state = CampState.MenuBugWait;
        m_updateFunc = MenuBugWait;

        if (m_FieldCampCamera != null)
        {
            m_FieldCampCamera.SetColliderToChara();
        }

        m_is_end_menu_bug_wait = false;
    }

    /// <summary>
    /// Restores renderers, circle shadow flags and widths before releasing the characters, then
    /// hides vehicles and the main map. The base window is left fully black, so MenuBugWait can
    /// fade out of black when the scene is enabled again.
    /// </summary>
    public void OnDisable()
    {
        SetCharaDisplayAll(true);
        {
            int i = 0;
            foreach (EditChara chara in m_charaArray)
            {
                CircleShadow circle_shadow = chara.GetComponent<CircleShadow>();
                if (circle_shadow != null)
                {
                    circle_shadow.IsFixShadowPosY = false;
                }
                chara.charaWidth = m_charaState[i].originWidth;
                ++i;
            }
        }
        
        LetterInfo.Instance.ForceHide = false;
        DetachFriendMotion();
        UnloadCampCharaMotion();
        // ClearChara nulls the character and state arrays, so OnEnable must call SetupChara before
        // anything reads them.
        ClearChara();
        ClearCharaFace();
        
        if (m_vehicle != null)
        {
            foreach(GameObject v in m_vehicle)
            {
                v.gameObject.SetActive(false);
            }
        }
        
        GameObject main_map = MapManager.GetMainMap();
        if (main_map != null)
        {
            main_map.SetActive(false);
        }
        
        m_FieldCampMenu.BaseWindow.FullBlack(1f);
    }

    /// <summary>
    /// Called each frame beside UpdateState. It is skipped during Init loading, in End and after
    /// the machine stops at None, because the characters may not be ready or may already be
    /// released.
    /// </summary>
    public void UpdateChara()
    {
        if (m_state == CampState.Init ||
            m_state == CampState.End ||
            m_state == CampState.None)
        {
            return;
        }
        UpdateCharaAction();
    }

    /// <summary>
    /// Coroutines step first, so flags they set this frame are seen by the handler in the same
    /// call.
    /// </summary>
    public void UpdateState()
    {
        if (m_coroutiner != null) m_coroutiner.MoveNext();

        if (m_updateFunc != null)
        {
            CampState NOW_STATE = m_updateFunc();
            if (NOW_STATE != m_state)
            {
                m_state = NOW_STATE;
                // The new handler first runs on the next call; None looks up a null handler, which
                // stops the machine.
                m_updateFunc = m_update_func_table[m_state];
            }
        }
    }

    /// <summary>
    /// Acts only in End. It builds the scene change parameter from m_result and the chosen event
    /// name, and stops all sound when an event is requested before asking the scene manager to end
    /// the camp root.
    /// </summary>
    private void EndScene()
    {
        if (m_state != CampState.End)
        {
            return;
        }
        
        MsSceneState_Camp.ChangeCampParam prm = new MsSceneState_Camp.ChangeCampParam();
        prm.to_event = m_result == CampResult.PlayMemory;
        prm.event_name = ChoiceEventName;

        if (m_result == CampResult.PlayMemory)
        {
            SoundManager.StopAll(0f);
        }

        SetCharaDisplayAll(true);
        SceneManager.RequestEndScene(m_FieldCampRoot, prm);
        GameManager.DisableUIControl();
    }

    /// <summary>
    /// Locks the camera and opens the event memory list; Normal sees the EventMemory show type on
    /// its next run and switches to Memory.
    /// </summary>
    private bool EventPressMemoryButton(GameObject _button_obj)
    {
        m_FieldCampCamera.NoMove = true;
        HideTopMenuAll();
        m_FieldCampMenu.BaseWindow.ShowEventMemory(false);
        return true;
    }

    /// <summary>
    /// Opens the stance window with two callbacks. The close callback reloads everything the chosen
    /// stance needs, and the open predicate applies the stance once those loads are done.
    /// </summary>
    private bool EventPressActionButton(GameObject _button_obj)
    {
        m_FieldCampCamera.NoMove = true;
        HideTopMenuAll();

        // Runs with false when the window closes. It reloads the stance motion, dismounts or
        // mounts, swaps the prop and the battle effects, and reshuffles positions. Each load
        // raises m_loadNum.
        Action<bool> action_menu_close = (bool _is_open_window) =>
        {
            if (!_is_open_window)
            {
                LoadCampCharaMotion(m_now_stance_id);

                // Leaving the ride stance destroys the vehicles. Staying on it keeps the existing
                // ones, because m_now_stance_id still equals the ride id.
                if (m_now_stance_id != RIDE_VEHICLE_STANCE_ID)
                {
                    GettingOffVehicle();
                }
                
                GDSCampAction.CampActionData actionData = GameDataManager.CampActionConfig.GetData(m_now_stance_id);
                // A ride-enabled stance is replaced by the ride stance only when the player owns
                // the item currently mounted; the picked stance is kept in m_ride_stance_id.
                if (actionData != null && actionData.ride_enable == true)
                {
                    uint get_ride_item_id = CheckPlayerRideItem(GetPlayerRideItem());
                    if (get_ride_item_id != 0)
                    {
                        m_ride_stance_id = m_now_stance_id;
                        m_now_stance_id = RIDE_VEHICLE_STANCE_ID;
                        
                        // The callback decrements m_loadNum whether riding succeeded or not, so
                        // the open predicate's wait can end.
                        m_coroutiner.Start(RideOnVehicle(get_ride_item_id, m_now_stance_id, (bool _result) => { m_loadNum--; }));
                        ++m_loadNum;
                    }
                }

                // The old prop goes first because LoadOtherObject does nothing while a prop
                // exists.
                UnloadOtherObject();
                if (actionData != null &&
                    !string.IsNullOrEmpty(actionData.other_obj.name))
                {
                    LoadOtherObject(
                            actionData.other_obj.name,
                            actionData.other_obj.position,
                            actionData.other_obj.angle_y);
                }

                // The battle effect group is emptied and refilled with the new stance's effects.
                EffectManager.RemoveResourceGroup(EffectManager.GROUP_ID.BATTLE_EFF);
                if (actionData != null)
                {
                    LoadBattleEffect(actionData);
                }

                RandomizeCharaPosition();
            }
        };

        // Reports false while any load is still pending. Once none remain, it applies the stance,
        // restarts every character and plays the stance's map pattern.
        Predicate<bool> action_menu_open = (bool _is_open_window) =>
        {
            if (!_is_open_window)
            {
                if (m_loadNum <= 0)
                {
                    ChangeStance(m_now_stance_id);
                    SetActionStateAll(ActionState.Replay);
                    m_FieldCampMenu.ActionPlayingPanel.IsPlaying = false;
                    ChangeMapPattern(m_now_stance_id);
                    return true;
                }
                return false;
            }
            return true;
        };
        
        // While mounted, the menu highlights the stance picked before mounting rather than the
        // ride stance.
        int _showId = m_now_stance_id == RIDE_VEHICLE_STANCE_ID ? m_ride_stance_id : m_now_stance_id;
        m_FieldCampMenu.BaseWindow.ShowStance(_showId, action_menu_close, action_menu_open);
        m_to_back_main = false;

        return true;
    }
    
    /// <summary>
    /// The pressed button's name is used as the event name. UI stays disabled until the scene ends;
    /// EventMemory sees PlayMemory and fades out to End.
    /// </summary>
    private bool EventPressToEventButton(GameObject _button_obj)
    {
        m_result = CampResult.PlayMemory;
        m_choiceEventName = _button_obj.name;
        GameManager.DisableUIControl();
        return true;
    }

    /// <summary>
    /// Opens the rest confirmation. Normal switches to Rest while the dialog is shown, and Rest
    /// reads its Result after it closes.
    /// </summary>
    private bool EventPressRestButton(GameObject _button_obj)
    {
        m_result = CampResult.None;
        HideTopMenuAll();
        DisableMenuBug();

        MenuCommonButton comButton = m_yesNoWindow.Yes.GetComponent<MenuCommonButton>();
        if (comButton != null)
        {
            // The Yes button is locked and tinted to 0.5 gray when the party lacks the stamina for
            // a camp heal; Heal checks the same amount again.
            int      use_stamina = GameDataManager.OutSideParam.Param.delta_stamina_point_camp_heal;
            comButton.IsLock = !(PlayDataManager.PlayerData.IsEnableStaminaPoint(use_stamina, false));
            m_yesNoWindow.YesSpr.color = comButton.IsLock ? new Color(0.5f, 0.5f, 0.5f) : Color.white;
            m_yesNoWindow.YesText.color = comButton.IsLock ? new Color(0.5f, 0.5f, 0.5f) : Color.white;
        }

        m_yesNoWindow.IsUseBackDark = false;
        m_yesNoWindow.WinText.text = GameDataManager.SystemText.SearchTextString("field_camp_heal");
        // The dialog result is read by Rest through Result; this callback only sets fade-out on a
        // positive answer.
        m_yesNoWindow.ClickEvent = (bool _result) =>
        {
            if (_result)
            {
                m_yesNoWindow.IsUseFadeOut = true;
            }
        };
        
        m_FieldCampMenu.StartCoroutine(m_yesNoWindow.ShowWindow());

        return true;
    }
    
    /// <summary>
    /// Marks the pressed stance as picked, parses its id and resets the camera to that stance's
    /// default. The stance itself is applied later, when the window closes.
    /// </summary>
    private bool EventPressChangeActionButton(GameObject _button_obj)
    {
        m_result = CampResult.None;
        m_FieldCampMenu.BaseWindow.IsCloseMenu = true;
        // The container four levels above the button holds all the stance entries, so every
        // "event_check" mark under it is cleared before this one is set.
        Transform[] objectTransforms = _button_obj.transform.parent.parent.parent.parent.gameObject.GetComponentsInChildren<Transform>();
        if (objectTransforms != null)
        {
            foreach(Transform t in objectTransforms)
            {
                Transform checkTran = t.Find("event_check");
                if (checkTran != null)
                {
                    UISprite sprite = checkTran.gameObject.GetComponent<UISprite>();
                    if (sprite != null)
                    {
                        sprite.enabled = false;
                    }
                }
            }
        }
        
        Transform tran = _button_obj.transform.parent.Find("event_check");
        if (tran != null)
        {
            UISprite sprite = tran.gameObject.GetComponent<UISprite>();
            if (sprite != null)
            {
                sprite.enabled = true;
            }
        }
        
        int id = 0;
        // Button names carry the stance id after "stance_", so "stance_62100031" gives 62100031.
        // If parsing fails, the stance is left unchanged, but m_pre_action_play is still set.
        if (int.TryParse(_button_obj.name.Substring("stance_".Length), out id))
        {
            m_now_stance_id = id;

            UILabelGradation label = _button_obj.GetComponentInChildren<UILabelGradation>();
            if (label != null)
            {
                m_FieldCampMenu.ActionPlayingPanel.ActionTitleText = label.text;
            }

            ChangeDefaultCamera(m_now_stance_id);
            m_FieldCampCamera.Set(m_default_camera.position, m_default_camera.rotation, m_default_camera.zoom);
            m_slider_apply = true;
            ApplyZoomValue();
            m_FieldCampCamera.RefreshCharaAndCameraCollider();
        }
        // Records that an action was picked, so ActionSelect goes to ActionPlaying even if cancel
        // was pressed.
        m_pre_action_play = true;
        
        return true;
    }

    private bool EventPressActionAndHeroButton(GameObject _button_obj)
    {
        return EventPressActionButton(_button_obj);
    }

    /// <summary>
    /// Only sets the flag; ActionPlaying does the switch to Camera on its next run.
    /// </summary>
    private bool EventPressCameraButton(GameObject _button_obj)
    {
        m_FieldCampCamera.NoMove = true;
        HideTopMenuAll();
        m_FieldCampMenu.ActionPlayingPanel.Hide();
        m_is_camera_mode = true;
        
        return true;
    }
    
    /// <summary>
    /// Toggles every shown character: Pause and FrameAdvance become Play, and every other state
    /// becomes Pause. The panel's IsPlaying flag is set true on pause and false on play, matching
    /// how ChangeStance sets it.
    /// </summary>
    private bool EventPressPlayAndPauseButton(GameObject _button_obj)
    {
        for (int i = 0; i < m_charaState.Length; ++i)
        {
            if (m_charaState[i].onOff)
            {
                if (m_charaState[i].nowActionState == ActionState.Pause)
                {
                    m_FieldCampMenu.ActionPlayingPanel.IsPlaying = false;
                    m_charaState[i].nowActionState = ActionState.Play;
                }
                else if (m_charaState[i].nowActionState == ActionState.FrameAdvance)
                {
                    m_FieldCampMenu.ActionPlayingPanel.IsPlaying = false;
                    m_charaState[i].nowActionState = ActionState.Play;
                }
                else if (m_charaState[i].nowActionState == ActionState.Replay)
                {
                    m_FieldCampMenu.ActionPlayingPanel.IsPlaying = true;
                    m_charaState[i].nowActionState = ActionState.Pause;
                }
                else
                {
                    m_FieldCampMenu.ActionPlayingPanel.IsPlaying = true;
                    m_charaState[i].nowActionState = ActionState.Pause;
                }
            }
        }

        return true;
    }
    
    /// <summary>
    /// Marks shown characters for Replay, which UpdateCharaAction turns into a clip restart next
    /// frame. Battle effect objects are removed from every character so they do not linger past the
    /// restart.
    /// </summary>
    private bool EventPressReplayButton(GameObject _button_obj)
    {
        for (int i = 0; i < m_charaState.Length; ++i)
        {
            if (m_charaState[i].onOff)
            {
                m_FieldCampMenu.ActionPlayingPanel.IsPlaying = false;
                m_charaState[i].nowActionState = ActionState.Replay;
            }
        }

        foreach (EditChara chara in m_charaArray)
        {
            DeleteBattleEffect(chara);
        }

        return true;
    }
    
    private bool EventPressReplaceButton(GameObject _button_obj)
    {
        m_FieldCampMenu.ActionTopPanel.ShowAndEnable();

        return true;
    }
    
    /// <summary>
    /// Only records the result; Normal notices it and fades out toward End.
    /// </summary>
    private bool EventPressReturnButton(GameObject _button_obj)
    {
        m_result = CampResult.ReturnField;
        return true;
    }

    private bool EventPressCancelButton(GameObject _button_obj)
    {
        // サブメニューを閉じる
        switch (m_state)
        {
            // Which window closes depends on the current state. Closing from ActionSelect sets
            // m_to_back_main, so ActionSelect returns to Normal unless an action was picked.
            case CampState.ActionSelect:
                m_FieldCampMenu.BaseWindow.IsCloseMenu = true;
                m_to_back_main = true;
                break;
            case CampState.Memory:
                m_FieldCampMenu.BaseWindow.IsCloseMenu = true;
                m_FieldCampCamera.NoMove = false;
                break;
            case CampState.ActionPlaying:
                m_FieldCampMenu.ActionPlayingPanel.Hide();
                break;
            case CampState.ActionTop:
                m_FieldCampMenu.ActionTopPanel.Hide();
                break;
            default:
                m_FieldCampMenu.BaseWindow.IsCloseMenu = true;
                m_FieldCampMenu.ActionPlayingPanel.Hide();
                m_FieldCampMenu.ActionTopPanel.Hide();
                break;
        }
        
        return true;
    }

    /// <summary>
    /// Returns to the bonfire stance behind a black screen. The rebuild runs when the black-in
    /// finishes; Normal then waits for loads and fades back in.
    /// </summary>
    private bool EventPressToMainCancelButton(GameObject _button_obj)
    {
        // サブメニューを閉じる
        m_FieldCampMenu.ActionPlayingPanel.Hide();
        RandomizeCharaPosition();
        m_now_stance_id = BONFIRE_REST_STANCE_ID;
        ChangeDefaultCamera(m_now_stance_id);
        // Runs under full black. It reloads the motion, dismounts and resets the map and camera.
        // SetCharaDisplayAll with sync also resets every onOff to true.
        Action menuChange = () =>
        {
            UnloadCampCharaMotion();
            LoadCampCharaMotion(m_now_stance_id);
            if (m_now_stance_id != RIDE_VEHICLE_STANCE_ID)
            {
                GettingOffVehicle();
            }

            UnloadOtherObject();
            ChangeMapPattern(m_now_stance_id);

            m_FieldCampCamera.Set(m_default_camera.position, m_default_camera.rotation, m_default_camera.zoom);
            m_slider_apply = true;
            ApplyZoomValue();
            m_FieldCampCamera.RefreshCharaAndCameraCollider();
            
            SetCharaDisplayAll(true, true);
            m_main_back_black_start = false;
            m_main_back_black = true;
        };
        // The start flag keeps Normal idle until menuChange sets m_main_back_black.
        m_coroutiner.Start(m_FieldCampMenu.BaseWindow.StartBlackIn(menuChange));
        m_main_back_black_start = true;
        
        m_pre_action_play = false;
        
        return true;
    }

    /// <summary>
    /// Works in two presses. The first press clones the face slot as a drag copy and dims the slot.
    /// The next press drops the copy: if it overlaps another slot, the two slots swap positions and
    /// the characters take new stances.
    /// </summary>
    private bool EventPressCharaFace(GameObject _obj, bool _pressed)
    {
        if (m_choiceFaceObject == null)
        {
            m_choiceFaceObjectOrigin = _obj.transform.parent.gameObject;
            m_choiceFaceObject = UnityEngine.Object.Instantiate(m_choiceFaceObjectOrigin) as GameObject;
            
            m_choiceFaceObject.name = "choice_object";
            m_choiceFaceObject.transform.parent = m_choiceFaceObjectOrigin.transform.parent;
            // The copy is moved 2 units toward the camera in z, and its children 15 more, so it
            // draws in front of the slots.
            m_choiceFaceObject.transform.localPosition = m_choiceFaceObjectOrigin.transform.localPosition + new Vector3(0f, 0f, -2f);
            m_choiceFaceObject.transform.localScale = m_choiceFaceObjectOrigin.transform.localScale;
            
            Transform[] tfs = m_choiceFaceObject.GetComponentsInChildren<Transform>();
            if (tfs != null)
            {
                foreach(Transform t in tfs)
                {
                    t.localPosition = t.localPosition + new Vector3(0f, 0f, -15f);
                }
            }
            
            MenuCommonButton button = _obj.GetComponent<MenuCommonButton>();
            button.IsControlLock = true;
            
            UIPanel panel = _obj.transform.parent.gameObject.GetComponent<UIPanel>();
            panel.alpha = 0.5f;
            
            UIRoot root = m_FieldCampMenuRoot.GetComponent<UIRoot>();
            Vector3 clampPos = NGUIUtilPos.ScreenPosToNGUIPos(root, new Vector2(InputTouch.GetTouchPos(0).x, InputTouch.GetTouchPos(0).y));
            m_delta_face_pos = m_choiceFaceObject.transform.localPosition - clampPos;
        }
        else
        {
            for (int i = 0; i < m_charaFaceArray.Length; ++i)
            {
                // Two 50-unit radii overlap when the centres are at most 100 apart. For example,
                // the copy at (200, 0) and a slot at (290, 0) are 90 apart, so they count.
                if (CheckCircle(m_choiceFaceObject.transform.localPosition, m_charaFaceArray[i].transform.localPosition, 50f, 50f))
                {
                    if (m_choiceFaceObjectOrigin == m_charaFaceArray[i])
                    {
                        continue;
                    }

                    // Slot names decide the party slot, so these are the party slots whose
                    // positions are being exchanged.
                    int fromIndex = CheckFacePosition(m_choiceFaceObjectOrigin);
                    int toIndex = CheckFacePosition(m_charaFaceArray[i]);
                    
                    Vector3 clampPos = m_choiceFaceObjectOrigin.transform.localPosition;
                    m_choiceFaceObjectOrigin.transform.localPosition = m_charaFaceArray[i].transform.localPosition;
                    m_charaFaceArray[i].transform.localPosition = clampPos;

                    // Rebuilt from the swapped x positions before ChangeStance reads it through
                    // ExchangeCharaIndex.
                    m_exchange = CheckFaceIndex();
                    
                    {
                        // Picks the party slot not in the swap and leaves its animation untouched.
                        // With three members, swapping 0 and 2 gives 1. With two members, swapping
                        // 0 and 1 finds none and keeps 2, which no character has, so both are
                        // re-staged.
                        int attach_no_chara = 2;
                        for (int j = 0; j < m_charaArray.Length; ++j)
                        {
                            if (j != fromIndex && j != toIndex)
                            {
                                attach_no_chara = j;
                                break;
                            }
                        }
                        // どのキャラも存在しない場合
                        if (m_charaArray.Length == 1)
                        {
                            // A single member has no third slot to spare, so -1 makes ChangeStance
                            // re-stage it.
                            attach_no_chara = -1;
                        }
                        
                        ChangeStance(m_now_stance_id, attach_no_chara);
                    }

                    SyncCharaChangeButtonOnOff();
                    SyncCharaDisplayAll();
                }
            }
            
            // The drop always restores the origin slot and destroys the copy, whether or not a
            // swap happened.
            MenuCommonButton button = m_choiceFaceObjectOrigin.GetComponentInChildren<MenuCommonButton>();
            button.IsControlLock = false;

            UIPanel panel = m_choiceFaceObjectOrigin.GetComponent<UIPanel>();
            panel.alpha = 1f;

            UnityEngine.Object.Destroy(m_choiceFaceObject);
            m_choiceFaceObject = null;
            m_choiceFaceObjectOrigin = null;
        }

        return true;
    }
    
    /// <summary>
    /// Position indices are screen positions: left 0, center 1, right 2. ChangeCharaOnOff maps them
    /// to whichever character currently sits there.
    /// </summary>
    private bool EventPressLeftSwitch(GameObject _button_obj)
    {
        return CharaChangeButtonOnOff(_button_obj, 0);
    }

    private bool EventPressCenterSwitch(GameObject _button_obj)
    {
        return CharaChangeButtonOnOff(_button_obj, 1);
    }

    private bool EventPressRightSwitch(GameObject _button_obj)
    {
        return CharaChangeButtonOnOff(_button_obj, 2);
    }

    /// <summary>
    /// Flips the gesture mapping in CameraUpdate: one finger pans in move mode and rotates
    /// otherwise, and two fingers do the opposite.
    /// </summary>
    private bool EventPressCameraChangeModeButton(GameObject _button_obj)
    {
        m_FieldCampMenu.CameraPanel.IsMoveMode = !m_FieldCampMenu.CameraPanel.IsMoveMode;
        return true;
    }

    private bool EventPressCameraChangeFocusButton(GameObject _button_obj)
    {
        CameraMoveFocus(true);
        return true;
    }

    private bool EventPressBackGroundButton(GameObject _button_obj)
    {
        m_end_camera_mode = true;
        return true;
    }

    private bool EventPressShareButton(GameObject _button_obj)
    {
        m_FieldCampCamera.NoMove = true;
        HideTopMenuAll();
        m_FieldCampMenu.ActionPlayingPanel.Hide();
        m_is_share_mode = true;
        return true;
    }

    /// <summary>
    /// Waits until the map, every pending load and every character's draw loading are done. It then
    /// applies shadows, positions, the bonfire stance, the camera and the menus, starts the fade-in
    /// and hands over to FadeWait.
    /// </summary>
    private CampState Init()
    {
        if (!MapManager.IsLoadMap)
        {
            return CampState.Init;
        }
        
        if (0 < m_loadNum)
        {
            return CampState.Init;
        }

        foreach (EditChara chara in m_charaArray)
        {
            if (chara.IsDrawWaitLoading)
            {
                return CampState.Init;
            }
        }
        
        // In circle shadow mode, model shadows are off and the circle shadow keeps a fixed y.
        foreach (EditChara _chara in m_charaArray)
        {
            if (m_is_circle_shadow)
            {
                _chara.ChangeEnableShadow(false);
                CircleShadow circle_shadow = _chara.GetComponent<CircleShadow>();
                if (circle_shadow != null)
                {
                    circle_shadow.IsFixShadowPosY = true;
                }
            }
            else
            {
                _chara.ChangeEnableShadow(true);
            }
        }
        
        RandomizeCharaPosition();
        ChangeStance(BONFIRE_REST_STANCE_ID);
        
        if (m_FieldCampCamera != null)
        {
            m_FieldCampCamera.Initialize();
        }

        MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);

        m_bug.gameObject.SetActive(true);
        ShowAndEnableMenuBug();
        m_FieldCampMenu.CameraPanel.ShowAndEnable();

        ChangeDefaultCamera(BONFIRE_REST_STANCE_ID);
        m_FieldCampCamera.Set(m_default_camera.position, m_default_camera.rotation, m_default_camera.zoom);
        m_slider_apply = true;
        ApplyZoomValue();
        m_FieldCampCamera.RefreshCharaAndCameraCollider();
        
        SetCharaDisplayAll(true);

        // Moves focus from the map entry to the first character, so the first focus press targets
        // party slot 0.
        m_nowCameraFocusIndex++;
        
        m_FieldCampMenu.CameraPanel.SliderValue = m_FieldCampCamera.normalZoom;
        m_FieldCampMenu.CameraPanel.CalcSlider();

        UpdateRestButton();

        // Opened for event select: the menu is hidden and the memory list shown now, so it is up
        // when the fade ends and FadeWait returns Memory.
        if (m_nextState == CampState.Memory)
        {
            m_FieldCampCamera.NoMove = true;
            HideTopMenuAll();
            m_FieldCampMenu.BaseWindow.ShowEventMemory(true);
        }

        return CampState.FadeWait;
    }

    /// <summary>
    /// Keeps characters visible during a fade-in. After any fade, it returns m_nextState, except on
    /// the way to End, where it starts a one-second BGM stop and moves on only once GetBGM returns
    /// null.
    /// </summary>
    private CampState FadeWait()
    {
        if (MenuFade.IsPlaying() && m_nextState != CampState.End)
        {
            SetCharaDisplayAll(true);
        }

        if (MenuFade.IsPlaying())
        {
            return CampState.FadeWait;
        }
        SoundData bgm = SoundManager.GetBGM();
        if (m_nextState == CampState.End && bgm != null)
        {
            if ((!bgm.IsFading()) && (!bgm.IsEnd()))
            {
                bgm.Stop(1f);
            }
            return CampState.FadeWait;
        }

        return m_nextState;
    }

    /// <summary>
    /// The main camp state. It handles the return from black, re-enables UI and menu, ends on a set
    /// result, and switches when a window opens; otherwise it updates the camera and the rest
    /// button.
    /// </summary>
    private CampState Normal()
    {
        // The rebuild under black is done and the loads are finished: the stance is re-applied and
        // restarted, then the black-out shows the menus again when it completes.
        if (m_main_back_black && m_loadNum <= 0)
        {
            Action menuChange = () =>
            {
                ShowAndEnableCampMenu();
                ShowAndEnableMenuBug();
            };
            ChangeStance(m_now_stance_id);
            SetActionStateAll(ActionState.Replay);
            m_coroutiner.Start(m_FieldCampMenu.BaseWindow.StartBlackOut(menuChange));
            m_main_back_black = false;
        }
        else if (m_main_back_black_start)
        {
            // The black-in is still running, so nothing else is touched this frame.
            return CampState.Normal;
        }
        // While the base window is user black, characters are forced visible and nothing else
        // runs.
        if (m_FieldCampMenu.BaseWindow.IsUserBlack)
        {
            SetCharaDisplayAll(true);
            return CampState.Normal;
        }

        if (!GameManager.IsEnableUIControl())
        {
            GameManager.EnableUIControl();
        }
        
        if (!MenuMainStatus.IsEnableMenu())
        {
            MenuMainStatus.EnableMenu();
        }
        
        if (m_FieldCampCamera.NoMove)
        {
            m_FieldCampCamera.NoMove = false;
        }

        // A result was set by a button: input is shut off, the menu hidden and a fade-out started,
        // with End queued behind FadeWait.
        if (m_result != CampResult.None)
        {
            GameManager.DisableUIControl();
            MenuMainStatus.DisableMenu();
            
            HideTopMenuAll();
            MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
            
            m_nextState = CampState.End;
            return CampState.FadeWait;
        }

        // A stance window or event list opened by a button moves the machine to its state; the
        // rest dialog is checked only when neither is shown.
        switch (m_FieldCampMenu.BaseWindow.NowShowState)
        {
            case FieldCampBaseWindow.ShowType.EventMemory:
                return CampState.Memory;
            case FieldCampBaseWindow.ShowType.Stance:
                return CampState.ActionSelect;
            default:
                if (m_yesNoWindow.IsShow)
                {
                    return CampState.Rest;
                }
                break;
        }
        
        CameraUpdate();
        UpdateRestButton();

        return CampState.Normal;
    }

    /// <summary>
    /// Tears the scene down once: it dismounts, releases motions, restores characters and widths
    /// and hides them, hides the main map, restores every sub menu to its Setup snapshot and clears
    /// battle effects. It then reports m_result and ends the scene.
    /// </summary>
    private CampState End()
    {
        m_FieldCampCamera.Finalize();
        GettingOffVehicle();

        UnloadCampCharaMotion();
        DetachFriendMotion();
        {
            int i = 0;
            foreach (EditChara _chara in m_charaArray)
            {
                CircleShadow circle_shadow = _chara.GetComponent<CircleShadow>();
                if (circle_shadow != null)
                {
                    circle_shadow.IsFixShadowPosY = false;
                }
                _chara.charaWidth = m_charaState[i].originWidth;
                SetCharaDisplay(i, true);
                _chara.gameObject.SetActive(false);
                ++i;
            }
        }
        // Assumes the main map still exists, as created by Setup's caller or OnEnable.
        MapManager.GetMainMap().SetActive(false);

        for (int i = 0; i < m_sub_menu.Length; i++)
        {
            MenuStateCtrl.ClearState(m_sub_menu[i]);
            switch (m_first_menu_state[i])
            {
                case MenuStateCtrl.MenuState.Hide:
                    MenuStateCtrl.SetMenuStateHide(m_sub_menu[i]);
                    break;
                case MenuStateCtrl.MenuState.Lock:
                    MenuStateCtrl.SetMenuStateLock(m_sub_menu[i]);
                    break;
                case MenuStateCtrl.MenuState.LockAndDisable:
                    MenuStateCtrl.SetMenuStateLock(m_sub_menu[i]);
                    MenuStateCtrl.SetMenuStateDisable(m_sub_menu[i]);
                    break;
                case MenuStateCtrl.MenuState.Show:
                    MenuStateCtrl.SetMenuStateShowAndEnable(m_sub_menu[i]);
                    break;
                case MenuStateCtrl.MenuState.ShowButDisable:
                    MenuStateCtrl.SetMenuStateShowAndEnable(m_sub_menu[i]);
                    MenuStateCtrl.SetMenuStateDisable(m_sub_menu[i]);
                    break;
            }
        }

        EffectManager.RemoveResourceGroup(EffectManager.GROUP_ID.BATTLE_EFF);
        
        // The callback runs before EndScene requests the scene end, so it sees the final result
        // first.
        if (m_callBackEnd != null)
        {
            m_callBackEnd(m_result);
        }
        
        EndScene();
        // None maps to a null handler, so no handler runs after this.
        return CampState.None;
    }

    /// <summary>
    /// Keeps the camera locked while the list is open. An event press fades out to End; closing the
    /// list brings the menus back and returns to Normal.
    /// </summary>
    private CampState EventMemory()
    {
        if (!m_FieldCampCamera.NoMove)
        {
            m_FieldCampCamera.NoMove = true;
        }

        if (m_result == CampResult.PlayMemory)
        {
            GameManager.DisableUIControl();
            MenuMainStatus.DisableMenu();

            MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);

            m_nextState = CampState.End;
            return CampState.FadeWait;
        }
        else
        {
            if (m_FieldCampMenu.BaseWindow.NowShowState == FieldCampBaseWindow.ShowType.Nondisplay)
            {
                ShowAndEnableMenuBug();
                ShowAndEnableCampMenu();
                SyncCharaDisplayAll();
                return CampState.Normal;
            }
        }

        return CampState.Memory;
    }

    /// <summary>
    /// Waits for the stance window to close. It goes to ActionPlaying unless cancel was pressed
    /// with no action picked; in that case it returns to the main menu and replays the current
    /// stance.
    /// </summary>
    private CampState ActionSelect()
    {
        if (!m_FieldCampCamera.NoMove)
        {
            m_FieldCampCamera.NoMove = true;
        }
        
        if (m_FieldCampMenu.BaseWindow.NowShowState == FieldCampBaseWindow.ShowType.Nondisplay)
        {            
            SyncCharaDisplayAll();
            if (!m_to_back_main || m_pre_action_play)
            {
                m_FieldCampCamera.NoMove = false;
                HideTopMenuAll();
                m_FieldCampMenu.ActionPlayingPanel.ShowAndEnable();
                m_FieldCampMenu.CameraPanel.ShowAndEnable();
                return CampState.ActionPlaying;
            }
            else
            {
                m_FieldCampCamera.NoMove = false;
                ShowAndEnableCampMenu();
                ShowAndEnableMenuBug();
                m_FieldCampMenu.CameraPanel.ShowAndEnable();
                SetActionStateAll(ActionState.Replay);
                return CampState.Normal;
            }
        }

        return CampState.ActionSelect;
    }

    /// <summary>
    /// Checks in priority order: camera mode, share mode, a reopened stance window, the action top
    /// panel, then a closed playing panel. Camera input is handled only when none of these apply.
    /// </summary>
    private CampState ActionPlaying()
    {
        if (m_FieldCampCamera.NoMove)
        {
            m_FieldCampCamera.NoMove = false;
        }
        
        // Entering photo mode hides every overlay, banner and status menu, and shows the
        // touch-wait text. Camera waits for that window to close and the background button to be
        // pressed.
        if (m_is_camera_mode)
        {
            m_FieldCampMenu.ActionPlayingPanel.Hide();
            m_FieldCampMenu.CameraPanel.Hide();
            m_end_camera_mode = false;
            m_coroutiner.Start(m_waitWindow.Show());
            m_FieldCampMenu.CameraBackButton.SetActive(true);
            
            NoticeBanner.SwitchActive(false, false, false);
            LetterInfo.Instance.ForceHide = true;
            MenuMainStatus.DisableMenu();
            MenuBoost.SetVisible(false, false);
            
            return CampState.Camera;
        }
        // Share mode hides the same overlays as camera mode, but also hides the back button's
        // inner "button" child; Share shows it again.
        if (m_is_share_mode)
        {
            m_FieldCampMenu.ActionPlayingPanel.Hide();
            m_FieldCampMenu.CameraPanel.Hide();
            
            m_end_share_mode = false;
            
            m_first_share_mode = true;

            m_FieldCampMenu.CameraBackButton.SetActive(true);

            // だけど撮影前はギャラリーボタンを押せないように隠しちゃいます
            Transform t = m_FieldCampMenu.CameraBackButton.transform.Find("button");
            if (t != null)
            {
                t.gameObject.SetActive(false);
            }
            
            NoticeBanner.SwitchActive(false, false, false);
            LetterInfo.Instance.ForceHide = true;
            MenuMainStatus.DisableMenu();
            MenuBoost.SetVisible(false, false);
            
            // SharePrintDisplay calls its action at once, which starts ShareShowSNS; that
            // coroutine's completion sets m_end_share_mode, which Share waits for.
            Action shareSNS = () => { m_coroutiner.Start(ShareShowSNS(() => { m_end_share_mode = true; })); };
            m_coroutiner.Start( SharePrintDisplay(shareSNS) );
            
            return CampState.Share;
        }

        if (m_FieldCampMenu.BaseWindow.NowShowState == FieldCampBaseWindow.ShowType.Stance)
        {
            m_FieldCampMenu.ActionPlayingPanel.Hide();
            m_FieldCampMenu.CameraPanel.Hide();
            return CampState.ActionSelect;
        }
        
        if (m_FieldCampMenu.ActionTopPanel.IsShow)
        {
            m_FieldCampMenu.ActionPlayingPanel.Hide();
            m_FieldCampMenu.ActionTopPanel.ShowAndEnable();
            return CampState.ActionTop;
        }

        // The playing panel was closed elsewhere, so control returns to the main camp.
        if (!m_FieldCampMenu.ActionPlayingPanel.IsShow)
        {
            m_FieldCampCamera.NoMove = false;
            m_FieldCampMenu.ActionPlayingPanel.Hide();
            return CampState.Normal;
        }

        CameraUpdate();

        return CampState.ActionPlaying;
    }

    /// <summary>
    /// Runs face dragging and camera input while the panel is open. When the panel hides, it goes
    /// back to ActionPlaying with the playing and camera panels shown.
    /// </summary>
    private CampState ActionTop()
    {
        if (m_FieldCampCamera.NoMove)
        {
            m_FieldCampCamera.NoMove = false;
        }
        
        if (!m_FieldCampMenu.ActionTopPanel.IsShow)
        {
            m_FieldCampCamera.NoMove = true;
            HideTopMenuAll();
            m_FieldCampMenu.BaseWindow.IsCloseMenu = true;
            m_FieldCampMenu.ActionPlayingPanel.ShowAndEnable();
            m_FieldCampMenu.CameraPanel.ShowAndEnable();
            return CampState.ActionPlaying;
        }

        UpdateChangeCharaFace();
        CameraUpdate();

        return CampState.ActionTop;
    }

    /// <summary>
    /// Leaves photo mode only after the touch-wait window has closed and the background button was
    /// pressed, then restores everything ActionPlaying hid.
    /// </summary>
    private CampState Camera()
    {
        if (m_FieldCampCamera.NoMove)
        {
            m_FieldCampCamera.NoMove = false;
        }
        
        if (!m_waitWindow.IsShow && m_end_camera_mode)
        {
            m_FieldCampMenu.ActionPlayingPanel.ShowAndEnable();
            m_FieldCampMenu.CameraPanel.ShowAndEnable();
            m_is_camera_mode = false;
            m_FieldCampMenu.CameraBackButton.SetActive(false);
            
            NoticeBanner.SwitchActive(true, false, false);
            NoticeBanner.SwitchActiveLastState();
            LetterInfo.Instance.ForceHide = false;
            MenuMainStatus.EnableMenu();
            MenuBoost.SetVisible(true, false);
            
            return CampState.ActionPlaying;
        }
        
        CameraUpdate();
        return CampState.Camera;
    }

    /// <summary>
    /// Waits for the share coroutine to finish, then restores the overlays and the hidden back
    /// button child before returning to ActionPlaying.
    /// </summary>
    private CampState Share()
    {
        if (m_FieldCampCamera.NoMove)
        {
            m_FieldCampCamera.NoMove = true;
        }
        
        if (m_end_share_mode)
        {
            m_FieldCampMenu.ActionPlayingPanel.ShowAndEnable();
            m_FieldCampMenu.CameraPanel.ShowAndEnable();
            m_is_share_mode = false;

            Transform t = m_FieldCampMenu.CameraBackButton.transform.Find("button");
            if (t != null)
            {
                t.gameObject.SetActive(true);
            }
            m_FieldCampMenu.CameraBackButton.SetActive(false);
            
            NoticeBanner.SwitchActive(true, false, false);
            NoticeBanner.SwitchActiveLastState();
            LetterInfo.Instance.ForceHide = false;
            MenuMainStatus.EnableMenu();
            MenuBoost.SetVisible(true, false);

            return CampState.ActionPlaying;
        }

        return CampState.Share;
    }

    /// <summary>
    /// Keeps the camera locked. After the dialog closes, Yes starts the rest sequence once and
    /// waits for it, and No returns to Normal at once.
    /// </summary>
    private CampState Rest()
    {
        if (!m_FieldCampCamera.NoMove)
        {
            m_FieldCampCamera.NoMove = true;
        }
        
        if (!m_yesNoWindow.IsShow)
        {
            // Result stays true while the dialog is closed, so m_rest_start keeps the sequence
            // from being started again on every frame.
            if (m_yesNoWindow.Result && !m_rest_start)
            {
                m_rest_start = true;
                m_rest_end = false;

                m_coroutiner.Start(RestCoroutin(() =>
                {
                    m_rest_end = true;
                }));

                return CampState.Rest;
            }
            else if (!m_yesNoWindow.Result)
            {
                ShowAndEnableMenuBug();
                ShowAndEnableCampMenu();

                m_rest_start = false;
                m_rest_end = false;

                return CampState.Normal;
            }
        }
        
        if (m_rest_end)
        {
            ShowAndEnableMenuBug();
            ShowAndEnableCampMenu();
            
            m_rest_start = false;
            m_rest_end = false;
            
            return CampState.Normal;
        }
        
        return CampState.Rest;
    }

    /// <summary>
    /// Holds full black while loads are pending. On the first frame with none left, it applies the
    /// bonfire stance and map pattern, starts the black-out and immediately resumes m_nextState, so
    /// the fade finishes while that state runs.
    /// </summary>
    private CampState MenuBugWait()
    {
        if (0 < m_loadNum)
        {
            m_FieldCampMenu.BaseWindow.FullBlack(1f);
            return CampState.MenuBugWait;
        }

        if (!m_is_end_menu_bug_wait)
        {
            ChangeStance(BONFIRE_REST_STANCE_ID);
            ChangeMapPattern(BONFIRE_REST_STANCE_ID);

            System.Action menuChange = () =>
            {
                m_is_end_menu_bug_wait = true;
            };
            m_coroutiner.Start(m_FieldCampMenu.BaseWindow.StartBlackOut(null), menuChange);
        }
        
        return m_nextState;
    }

    /// <summary>
    /// Spends camp-heal stamina through a server recovery request. On success it restores every
    /// member's HP and MP, plays one sound and saves; on failure it shows a retry message.
    /// </summary>
    private void Heal()
    {
        // ここから回復処理
        int use_stamina = GameDataManager.OutSideParam.Param.delta_stamina_point_camp_heal;

        if (!(PlayDataManager.PlayerData.IsEnableStaminaPoint(use_stamina, false)))
        {
            return;
        }

        GameManager.DisableUIControl();
        Action<bool> action =
            (is_success) =>
            {
                GameManager.EnableUIControl();
                
                if (!is_success)
                {
                    NetTask.ShowMessageEx(false, NetTask.MessType.Retry);
                    return;
                }
                
                // The full checks run before each member recovers, so the flags describe the party
                // before healing. The HP sound wins when anyone lacked HP; the MP sound plays only
                // when HP was full and MP was not.
                bool hp_f = true;
                bool mp_f = true;

                GDDPlayerData pData_nowTime = PlayDataManager.PlayerData;
                
                int hp_sound_id = GameDataManager.SoundData.SearchSEID("se_town_inn_hp");
                int mp_sound_id = GameDataManager.SoundData.SearchSEID("se_town_inn_mp");

                // 主人公の体力回復処理
                System.UInt32 party_num = (System.UInt32)(pData_nowTime.PartyNum);

                for (int i = 0; i < party_num; ++i)
                {
                    hp_f = hp_f && pData_nowTime.PartyStatus[i].IsFullHp();
                    mp_f = mp_f && pData_nowTime.PartyStatus[i].IsFullMp();
                    pData_nowTime.PartyStatus[i].RecoverHpMp();
                }

                int point = 100;
                // The stamina change is the configured amount times 100; for example, a configured
                // amount of 2 requests 200.
                PlayDataManager.PlayerData.DeltaStaminaRequest(point * use_stamina, 0);
                MenuMainStatus.UpdateMainStatusMenu(false);
                
                // 効果音
                if (!hp_f)
                {
                    SoundManager.Play(SND_TYP.SE, hp_sound_id, 1f, 0);
                }
                else if (!mp_f)
                {
                    SoundManager.Play(SND_TYP.SE, mp_sound_id, 1f, 0);
                }

                // UI is disabled again after saving; RestCoroutin enables it after its black-out
                // finishes.
                PlayDataManager.Save(PlayDataManager.SAVE_MODE.NORMAL, true);
                GameManager.DisableUIControl();
            };

        m_coroutiner.Start(MenuGameDataUtil.SendTownFullRecoveryCoroutine(0, action, true));
    }
    
    /// <summary>
    /// Fades to black, waits 0.5 seconds, calls Heal, waits 1.5 seconds, fades back, enables UI and
    /// calls the end action. Heal's request is not awaited, so its result can arrive after the
    /// fade.
    /// </summary>
    private IEnumerator RestCoroutin(System.Action _end_action = null)
    {
        bool black_in_end = false;
        m_coroutiner.Start(m_FieldCampMenu.BaseWindow.StartBlackIn(() => { black_in_end = true; }));
        MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.SubMenu);
        
        while (!black_in_end)
        {
            yield return null;
        }

        GameManager.DisableUIControl();
        
        float time = 0f;
        // 500 * 0.001 is 0.5 seconds, counted with frame deltas.
        while (time <= 500 * 0.001f)
        {
            time += Time.deltaTime;
            yield return null;
        }

        Heal();

        time = 0f;
        while (time <= 1500 * 0.001f)
        {
            time += Time.deltaTime;
            yield return null;
        }

        black_in_end = false;
        m_coroutiner.Start(m_FieldCampMenu.BaseWindow.StartBlackOut(() => { black_in_end = true; }));
        DisableMenuBug();
        
        while (!black_in_end)
        {
            yield return null;
        }

        GameManager.EnableUIControl();
        
        if (_end_action != null)
        {
            _end_action();
        }

        yield break;
    }

    /// <summary>
    /// Takes each party member from CharaManager or creates it, and activates existing ones. It
    /// builds the focus list and the three slot states, then applies the shadow mode from the
    /// graphics setting.
    /// </summary>
    private void SetupChara()
    {
        int party_num = PlayDataManager.PlayerData.PartyNum;
        m_charaArray = new EditChara[party_num];
        for (int i = 0; i < party_num; ++i)
        {
            m_charaArray[i] = CharaManager.GetMainChara((System.UInt32)i);
            if (m_charaArray[i] == null)
            {
                m_charaArray[i] = CharaMakeUtility.CreateMainChara((System.UInt32)i, null, CharaMakeUtility.LoadMode.Default);
            }
            else
            {
                if (!(m_charaArray[i].gameObject.activeSelf))
                {
                    m_charaArray[i].gameObject.SetActive(true);
                }
            }
        }

        // For a party of 3 this gives 4 entries: the map at zoom 0.8, then each member at 0.5, or
        // 0.6 when riding.
        m_cameraFocusList = new CameraFocusData[party_num + 1];
        // MAP全体, キャラ１, キャラ２，キャラ３
        m_cameraFocusList[0] = new CameraFocusData() { index = -1, zoom = 0.8f, ride_zoom = 0.8f };
        {
            int i = 0;
            foreach (EditChara chara in m_charaArray)
            {
                m_cameraFocusList[i + 1] = new CameraFocusData() { index = i, zoom = 0.5f, ride_zoom = 0.6f };
                ++i;
            }
        }

        // Always three states so position indices 0 to 2 can be used without checking the party
        // size; only the first PartyNum get real widths.
        m_charaState = new CharaState[3];
        for(int i = 0; i < m_charaState.Length; ++i)
        {
            m_charaState[i] = new CharaState();
            m_charaState[i].nowActionState = ActionState.Play;
            m_charaState[i].preActionState = ActionState.Play;
            m_charaState[i].onOff = true;
            m_charaState[i].originWidth = 1.0f;
        }

        {
            int i = 0;
            foreach (EditChara _chara in m_charaArray)
            {
                m_charaState[i].onOff = true;
                m_charaState[i].originWidth = _chara.charaWidth;
                ++i;
            }
        }

        // Low or lower graphics settings use circle shadows, which later code switches through
        // DrawCircleShadow instead of model shadows.
        m_is_circle_shadow = PlayDataManager.SettingData.GraphicConfig <= GDDSettingData.GraphicConfigType.Low;
        
        foreach (EditChara _chara in m_charaArray)
        {
            if (m_is_circle_shadow)
            {
                _chara.ChangeEnableShadow(false);
                CircleShadow circle_shadow = _chara.GetComponent<CircleShadow>();
                if (circle_shadow != null)
                {
                    circle_shadow.IsFixShadowPosY = true;
                }
            }
            else
            {
                _chara.ChangeEnableShadow(true);
            }
        }
    }

    /// <summary>
    /// Fills the three face slots. Members get an asynchronously captured face texture with a
    /// button and collider; empty slots get a copy of slot 0's face object with its texture
    /// removed. Slot 0 must therefore hold a member.
    /// </summary>
    private void SetupCharaFace()
    {
        m_charaFaceArray = new GameObject[3];
        m_charaFaceTextureArray = new GameObject[3];

        // Runs when a face capture finishes: it scales the texture to CharaFaceSize, centres it
        // and marks the load done.
        Action<UITexture> action = (UITexture _texture) =>
        {
            _texture.transform.localScale = new Vector3(CharaFaceSize, CharaFaceSize, 1f);
            _texture.pivot = UIWidget.Pivot.Center;
            m_loadNum--;
        };

        GameObject createdObject = null;

        for (uint i = 0; i < 3; ++i)
        {
            if (i < m_charaArray.Length)
            {
                UITexture tex = CharaManager.CreateMainCharaCapTex("chara_face", m_FieldCampMenu.ActionTopPanel.FaceObjects[i], true, i, action);
                ++m_loadNum;
                
                GameObject face_obj = tex.gameObject;
                
                MenuCommonButton button = face_obj.AddComponent<MenuCommonButton>();
                button.PressMethodName = "OnCharaFace";
                button.Object = m_FieldCampMenu.gameObject;

                BoxCollider col = face_obj.AddComponent<BoxCollider>();
                col.center = Vector3.zero;
                col.size = new Vector3(1f, 1f, 1f);
                
                if (i == 0)
                {
                    createdObject = face_obj;
                }
                m_charaFaceTextureArray[i] = face_obj;
            }
            else
            {
                // Reuses slot 0's object so empty slots have the same button and collider; only
                // the UITexture is destroyed.
                GameObject face_copy = UnityEngine.Object.Instantiate(createdObject) as GameObject;
                face_copy.transform.parent = m_FieldCampMenu.ActionTopPanel.FaceObjects[i].transform;
                face_copy.transform.localPosition = Vector3.zero;
                face_copy.transform.localEulerAngles = Vector3.zero;
                face_copy.transform.localScale = new Vector3(CharaFaceSize, CharaFaceSize, 1f);
                face_copy.name = "chara_face";

                UITexture texture = face_copy.GetComponent<UITexture>();
                UnityEngine.Object.Destroy(texture);
                
                m_charaFaceTextureArray[i] = face_copy;
            }
            
            m_charaFaceArray[i] = m_FieldCampMenu.ActionTopPanel.FaceObjects[i];
        }
    }

    /// <summary>
    /// Deactivates the characters without destroying them, then drops the arrays, so SetupChara can
    /// fetch them again.
    /// </summary>
    private void ClearChara()
    {
        foreach (EditChara obj in m_charaArray)
        {
            obj.gameObject.SetActive(false);
        }

        m_charaArray = null;
        m_cameraFocusList = null;
        m_charaState = null;
    }

    /// <summary>
    /// Destroys only the created face objects; the slot objects in m_charaFaceArray belong to the
    /// panel.
    /// </summary>
    private void ClearCharaFace()
    {
        for (uint i = 0; i < 3; ++i)
        {
            if (m_charaFaceArray[i] != null)
            {
                UnityEngine.Object.Destroy(m_charaFaceTextureArray[i]);
            }
        }

        m_charaFaceArray = null;
        m_charaFaceTextureArray = null;
    }

    /// <summary>
    /// Looks up the stance's motion id and loads it on every character, replacing the previous one.
    /// Id 0 does nothing, and a stance with no data maps to motion 0.
    /// </summary>
    private void LoadCampCharaMotion(int _id)
    {
        System.UInt32 mot_id = 0;
        if (_id != 0)
        {
            GDSCampAction.CampActionData data = GameDataManager.CampActionConfig.GetData(_id);
            if (data != null)
            {
                mot_id = data.mot_id;
            }

            // Same motion already loaded, or both 0: no load is started and m_loadNum is
            // unchanged.
            if (m_preMotionID == mot_id)
            {
                return;
            }
        
            foreach(var chara in m_charaArray)
            {
                if (m_preMotionID != 0)
                {
                    CharaManager.DeleteCharaMotion(chara, m_preMotionID);
                }
                CharaManager.LoadCharaMotion(chara, mot_id, true, (GameObject _obj, bool _ret) => { m_loadNum--; });
                
                ++m_loadNum;
            }

            m_preMotionID = mot_id;
        }
    }

    /// <summary>
    /// Deletes the loaded stance motion and resets m_preMotionID to 0, so the next
    /// LoadCampCharaMotion call loads again.
    /// </summary>
    private void UnloadCampCharaMotion()
    {
        foreach(var chara in m_charaArray)
        {
            if (m_preMotionID != 0)
            {
                CharaManager.DeleteCharaMotion(chara, m_preMotionID);
                m_preMotionID = 0;
            }
        }
    }

    /// <summary>
    /// Loads each member's base motion with WeaponCategory.None, with one pending load each.
    /// </summary>
    private void AttachCharaMotion()
    {
        for (int i = 0; i < m_charaArray.Length; ++i)
        {
            CharaManager.LoadCharaMotion(m_charaArray[i], CharaManager.WeaponCategory.None, true, (GameObject _obj, bool _ret) => { m_loadNum--; });
            ++m_loadNum;
        }
    }

    /// <summary>
    /// Deletes motion 0 from every member except slot 0; a solo or cleared party is left alone.
    /// </summary>
    private void DetachFriendMotion()
    {
        if (m_charaArray == null || m_charaArray.Length == 1)
        {
            return;
        }
        for (int i = 1; i < m_charaArray.Length; ++i)
        {
            CharaManager.DeleteCharaMotion(m_charaArray[i], 0);
        }
    }

    /// <summary>
    /// Loads the camp set prefab from the map's base path and parents its instance under the camp
    /// root. ChangeMapPattern later plays clips on it. The error path also decrements m_loadNum so
    /// Init does not wait forever.
    /// </summary>
    private void LoadCampSet()
    {
        string basePath = GameDataManager.MapData.basePathPick;
        string[] objNames =
        {
            "i00900/i00900.prefab",
        };

        AssetLoader.LoadRequest(
            basePath + objNames[0], delegate(int loadHdl, bool isError)
            {
                if (isError)
                {
                    AssetLoader.Delete(loadHdl);
                    m_loadNum--;
                    return;
                }

                GameObject asset = AssetLoader.GetAsset<GameObject>(loadHdl);
                m_FieldCampSetRoot = UnityEngine.Object.Instantiate(asset) as GameObject;
                m_FieldCampSetRoot.transform.parent = m_FieldCampRoot.transform;

                AssetLoader.Delete(loadHdl);
                m_loadNum--;
            }, 10
        );
        m_loadNum++;
    }

    /// <summary>
    /// Spawns at most one prop at a time. Its callback places the prop under the camp root at the
    /// given position and yaw, enables its colliders, applies the shadow mode and ends the pending
    /// load.
    /// </summary>
    private void LoadOtherObject(string _other_obj_name, Vector3 _position, float _angle_y)
    {
        if (m_other_object != null)
        {
            return;
        }
        
        Action<GameObject, bool> callback = (GameObject _obj, bool _created) =>
        {
            _obj.transform.parent = m_FieldCampRoot.transform;
            _obj.transform.localPosition = _position;
            _obj.transform.localEulerAngles = new Vector3(0f, _angle_y, 0f);
            _obj.transform.localScale = Vector3.one;
            _obj.SetActive(true);
            
            Collider[] cols = _obj.GetComponentsInChildren<Collider>();
            if (cols != null)
            {
                foreach (Collider c in cols)
                {
                    c.enabled = true;
                }
            }
            
            Collider col = _obj.GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = true;
            }
            
            GameCharaLogic logic = _obj.GetComponent<GameCharaLogic>();
            if (logic != null)
            {
                if (m_is_circle_shadow)
                {
                    logic.ChangeEnableShadow(false);
                    logic.charaWidth = logic.charaWidth * _obj.transform.localScale.x;
                }
                else
                {
                    logic.ChangeEnableShadow(true);
                }
            }
            m_loadNum--;
        };

        m_other_object = CharaManager.LoadChara(_other_obj_name, callback);
        m_loadNum++;
    }
    
    /// <summary>
    /// Destroying the prop and nulling the field lets the next LoadOtherObject proceed.
    /// </summary>
    private void UnloadOtherObject()
    {
        if (m_other_object != null)
        {
            UnityEngine.Object.Destroy(m_other_object);
            m_other_object = null;
        }
    }

    /// <summary>
    /// Requests the battle effects referenced by the entry and practice clip names of all three
    /// positions, using each character's weapon category. Null data loads nothing.
    /// </summary>
    private bool LoadBattleEffect(GDSCampAction.CampActionData _data)
    {
        
        if (_data == null)
        {
            return false;
        }

        for (int i = 0; i < 3; ++i)
        {
            foreach(EditChara _chara in m_charaArray)
            {
                foreach(string entory in _data[i].entory_anime)
                {
                    LoadBattleEffect(_chara.wepCategory, entory);
                }

                foreach(string practive in _data[i].practice_anime)
                {
                    LoadBattleEffect(_chara.wepCategory, practive);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Builds effect ids from a clip name with "win" in it. For example, weapon 2 and "win300" read
    /// "300", divide it to 3 and try "eb08023" followed by 0 through 9. Only ids found in the
    /// effect data are requested.
    /// </summary>
    private void LoadBattleEffect(CharaManager.WeaponCategory _wep, string _anime_name)
    {
        if (!_anime_name.Contains("win"))
        {
            return;
        }

        // Takes the three characters at index 3, which follow "win" when the name starts with it;
        // names with "win" must have at least six characters.
        string termId = _anime_name.Substring("win".Length, 3);
        int id = 0;
        int.TryParse(termId, out id);
        
        if (id == 0)
        {
            return;
        }
        
        // Integer division keeps the hundreds digit: 300 becomes 3, and 150 becomes 1.
        id /= 100;

        for (int i = 0; i < 10; ++i)
        {
            string eb_id = "eb080" + ((int)_wep) + id;
            eb_id += i;

            GDSEffectData.EffectDataInfo data = GameDataManager.EffectData.SearchData(eb_id);
            if (data == null)
            {
                continue;
            }
            
            EffectManager.LoadResourceRequest(eb_id, EffectManager.GROUP_ID.BATTLE_EFF);
        }
    }

    /// <summary>
    /// Hides the camera panel, sub menu and return button, then slides the main menu to x = -405
    /// and hides the camp menu only when the slide ends.
    /// </summary>
    private void HideTopMenuAll()
    {
        m_FieldCampMenu.CameraPanel.Hide();
        
        MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.SubMenu);
        MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.FieldCampReturn);
        Action finally_action = () =>
        {
            MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.FieldCampMenu);
        };
        m_coroutiner.Start(SlideInOutTransform(m_FieldCampMenu.MainMenu.transform, new Vector3(-405f, 0f, 0f), finally_action));
    }

    /// <summary>
    /// Eases the transform toward the target by shrinking the remaining offset each frame, and
    /// calls _finalize when every axis is within 1 unit. The transform is left within that unit
    /// rather than exactly on the target.
    /// </summary>
    private IEnumerator SlideInOutTransform(Transform _trans, Vector3 _next_position, System.Action _finalize = null)
    {
        Vector3 delta = -(_next_position - _trans.localPosition);

        float threshold = 1f;
        while (!(   (-threshold <= delta.x && delta.x <= threshold)
                 && (-threshold <= delta.y && delta.y <= threshold)
                 && (-threshold <= delta.z && delta.z <= threshold)))
        {
            // At 60 frames per second the factor is about 1.5, so a 405-unit offset becomes 270,
            // then 180, and drops under 1 after about 15 frames.
            float attenuation = (1.0f + Time.deltaTime * 30);
            delta /= attenuation;
            _trans.localPosition = _next_position + delta;
            
            yield return null;
        }
        
        if(_finalize != null) _finalize();
    }

    /// <summary>
    /// Collects important items whose type digits match the ride type: the item id divided by
    /// 100000, modulo 100. For example, 1234567 gives 12.
    /// </summary>
    private uint[] GetPlayerRideItem()
    {
        List<uint> RideItemList = new List<uint>();
        
        foreach (var item in PlayDataManager.InventoryStatus.ImportantList)
        {
            if (item != null)
            {
                if ((item.item_id / 100000) % 100 == (uint)GDSItemConfig.TYPE.RIDE)
                {
                    RideItemList.Add(item.item_id);
                }
            }
        }

        return RideItemList.ToArray();
    }
    
    /// <summary>
    /// Returns the owned ride item that the player has mounted, or 0 when it is not among them or
    /// the list is null.
    /// </summary>
    private uint CheckPlayerRideItem(uint[] _item_list)
    {
        if (_item_list != null)
        {
            foreach (uint rideItem in _item_list)
            {
                if (rideItem == PlayDataManager.PlayerData.MountItem)
                {
                    return rideItem;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Hides the whole sub menu, then restores the first four entries (Main, MyChara, Prop, Make)
    /// to their Setup snapshot.
    /// </summary>
    private void ShowAndEnableMenuBug()
    {
        MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.SubMenu);
        for (int i = 0; i < 4; i++)
        {
            MenuStateCtrl.ClearState(m_sub_menu[i]);
            switch (m_first_menu_state[i])
            {
                case MenuStateCtrl.MenuState.Hide:
                    MenuStateCtrl.SetMenuStateHide(m_sub_menu[i]);
                    break;
                case MenuStateCtrl.MenuState.Lock:
                    MenuStateCtrl.SetMenuStateLock(m_sub_menu[i]);
                    break;
                case MenuStateCtrl.MenuState.LockAndDisable:
                    MenuStateCtrl.SetMenuStateLock(m_sub_menu[i]);
                    MenuStateCtrl.SetMenuStateDisable(m_sub_menu[i]);
                    break;
                case MenuStateCtrl.MenuState.Show:
                    MenuStateCtrl.SetMenuStateShowAndEnable(m_sub_menu[i]);
                    break;
                case MenuStateCtrl.MenuState.ShowButDisable:
                    MenuStateCtrl.SetMenuStateShowAndEnable(m_sub_menu[i]);
                    MenuStateCtrl.SetMenuStateDisable(m_sub_menu[i]);
                    break;
            }
        }
    }

    /// <summary>
    /// Shows the four main entries disabled and the return entry shown but disabled, so they stay
    /// visible during rest without responding.
    /// </summary>
    private void DisableMenuBug()
    {
        ShowAndEnableMenuBug();
        
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMain);
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMyChara);
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuProp);
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuMake);
        
        MenuStateCtrl.SetMenuStateShowAndEnable(MenuStateCtrl.MenuMask.SubMenuReturn);
        MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.SubMenuReturn);
    }

    /// <summary>
    /// Disables the rest button when every member has full HP and MP; with no members, both flags
    /// stay true and it is disabled.
    /// </summary>
    private void UpdateRestButton()
    {
        GDDPlayerData pData = PlayDataManager.PlayerData;
        bool hp_f = true;
        bool mp_f = true;

        for (int i = 0; i < pData.PartyNum; ++i)
        {
            hp_f = hp_f && pData.PartyStatus[i].IsFullHp();
            mp_f = mp_f && pData.PartyStatus[i].IsFullMp();
        }

        if (hp_f && mp_f)
        {
            MenuStateCtrl.SetMenuStateDisable(MenuStateCtrl.MenuMask.FieldCampRest);
        }
        else
        {
            MenuStateCtrl.SetMenuStateShowAndEnable(MenuStateCtrl.MenuMask.FieldCampRest);
        }
    }

    /// <summary>
    /// Counterpart of HideTopMenuAll: the menu slides back to x = 0 and the return button appears
    /// only after the slide ends.
    /// </summary>
    private void ShowAndEnableCampMenu()
    {
        m_FieldCampMenu.CameraPanel.ShowAndEnable();
        MenuStateCtrl.SetMenuStateShowAndEnable(MenuStateCtrl.MenuMask.FieldCampMenu);
        MenuStateCtrl.SetMenuStateHide(MenuStateCtrl.MenuMask.FieldCampReturn);
        
        UpdateRestButton();
        Action finally_action = () =>
        {
            MenuStateCtrl.SetMenuStateShowAndEnable(MenuStateCtrl.MenuMask.FieldCampReturn);
        };
        
        m_coroutiner.Start(SlideInOutTransform(m_FieldCampMenu.MainMenu.transform, Vector3.zero, finally_action));
    }
    
    /// <summary>
    /// Runs each frame while the top panel is open. It keeps face textures at CharaFaceSize and
    /// moves the drag copy to the touch plus the saved offset while a finger is down.
    /// </summary>
    private void UpdateChangeCharaFace()
    {
        if (!m_FieldCampMenu.ActionTopPanel.IsShow)
        {
            return;
        }

        foreach (GameObject face in m_charaFaceArray)
        {
            UITexture faceTexture = face.GetComponentInChildren<UITexture>();
            if (faceTexture != null)
            {
                faceTexture.transform.localScale = new Vector3(CharaFaceSize, CharaFaceSize, 1f);
            }
        }

        UIRoot root = m_FieldCampMenuRoot.GetComponent<UIRoot>();
        Vector3 clampPos = NGUIUtilPos.ScreenPosToNGUIPos(root, new Vector2(InputTouch.GetTouchPos(0).x, InputTouch.GetTouchPos(0).y));
        
        if (m_choiceFaceObject != null)
        {
            if (InputTouch.GetTouchCount() > 0)
            {
                m_choiceFaceObject.transform.localPosition = clampPos + m_delta_face_pos;
            }
        }
    }

    /// <summary>
    /// Compares squared distances so no square root is needed. Centres 60 and 80 apart give 10000;
    /// with radii 50 and 50 that equals 100 squared, so they count as touching.
    /// </summary>
    private bool CheckCircle(Vector3 _pos0, Vector3 _pos1, float _rad0, float _rad1)
    {
        float delta_x = (_pos0.x - _pos1.x);
        float delta_y = (_pos0.y - _pos1.y);
        float delta_r = (_rad0 + _rad1);
        
        return ((delta_x * delta_x + delta_y * delta_y) <= (delta_r * delta_r));
    }

    /// <summary>
    /// For several members, does five random swaps among the three face slots, skipping picks where
    /// both indices match. For one member, swaps the Left slot with whatever sits in the center
    /// band, so that member shows at center. m_exchange is then rebuilt.
    /// </summary>
    private void RandomizeCharaPosition()
    {
        if (PlayDataManager.PlayerData.PartyNum > 1)
        {
            for (int t = 0; t < 5; ++t)
            {
                // Random.Range with integers excludes the upper bound, so each pick is 0, 1 or 2.
                int index_a = UnityEngine.Random.Range(0, 3);
                int index_b = UnityEngine.Random.Range(0, 3);

                if (index_a != index_b)
                {
                    Vector3 clampPos = m_charaFaceArray[index_a].transform.localPosition;
                    m_charaFaceArray[index_a].transform.localPosition = m_charaFaceArray[index_b].transform.localPosition;
                    m_charaFaceArray[index_b].transform.localPosition = clampPos;
                }
            }
        }
        else
        {
            GameObject leftObject = null;
            GameObject centerObject = null;

            foreach (GameObject obj in m_charaFaceArray)
            {
                if (CheckFacePosition(obj) == 0)
                {
                    leftObject = obj;
                }

                if (FACE_LEFT_LINE < obj.transform.localPosition.x && obj.transform.localPosition.x <= FACE_RIGHT_LINE)
                {
                    centerObject = obj;
                }
            }

            if (leftObject != null && centerObject != null)
            {
                Vector3 clampPos = leftObject.transform.localPosition;
                leftObject.transform.localPosition = centerObject.transform.localPosition;
                centerObject.transform.localPosition = clampPos;
            }
        }

        m_exchange = CheckFaceIndex();
    }

    /// <summary>
    /// Finds the face currently at the given screen position and toggles the party slot named by
    /// that face. The character plays when it is shown and the panel is not flagged as playing, and
    /// pauses otherwise. Returns 0 when no face is found.
    /// </summary>
    private int ChangeCharaOnOff(int _position)
    {
        foreach (GameObject chara_face in m_charaFaceArray)
        {
            int index = CheckFacePosition(chara_face);
            float line;
            Vector3 pos = chara_face.transform.localPosition;
            line = pos.x;
            
            if ((_position == 0 && line <= FACE_LEFT_LINE) ||
                (_position == 1 && FACE_LEFT_LINE < line && line <= FACE_RIGHT_LINE) ||
                (_position == 2 && FACE_RIGHT_LINE < line))
            {
                bool is_on = m_charaState[index].onOff = !m_charaState[index].onOff;
                
                SetCharaDisplay(index, is_on);

                if (is_on && !m_FieldCampMenu.ActionPlayingPanel.IsPlaying)
                {
                    m_charaState[index].nowActionState = ActionState.Play;
                }
                else
                {
                    m_charaState[index].nowActionState = ActionState.Pause;
                }

                return index;
            } 
        }
        
        return 0;
    }

    /// <summary>
    /// Switches every renderer under the character, and its circle shadow in that mode. Indices
    /// past the party are ignored.
    /// </summary>
    private void SetCharaDisplay(int _index, bool _is_display)
    {
        if (m_charaArray.Length <= _index)
        {
            return;
        }
        
        EditChara chara = m_charaArray[_index];
        GameObject charaObject = m_charaArray[_index].gameObject;
        
        Renderer[] charaRender = charaObject.GetComponentsInChildren<Renderer>();
        if (charaRender != null)
        {
            foreach (Renderer ren in charaRender)
            {
                ren.enabled = _is_display;
            }
        }

        if (m_is_circle_shadow)
        {
            chara.DrawCircleShadow = _is_display;
        }
    }

    /// <summary>
    /// Shows or hides every character. With _sync, each onOff is also set, so later syncs keep the
    /// choice.
    /// </summary>
    private void SetCharaDisplayAll(
        bool      _is_display,
        bool      _sync = false)
    {
        int index = 0;
        foreach (EditChara chara in m_charaArray)
        {
            GameObject charaObject = m_charaArray[index].gameObject;
            
            Renderer[] charaRender = charaObject.GetComponentsInChildren<Renderer>();
            if (charaRender != null)
            {
                foreach (Renderer ren in charaRender)
                {
                    ren.enabled = _is_display;
                }
            }
            
            if (m_is_circle_shadow)
            {
                chara.DrawCircleShadow = _is_display;
            }

            if (_sync)
            {
                m_charaState[index].onOff = _is_display;
            }
            
            ++index;
        }
    }

    /// <summary>
    /// Reapplies each slot's onOff to its renderers, for example after the stance window or event
    /// list closes.
    /// </summary>
    private void SyncCharaDisplayAll()
    {
        int index = 0;
        foreach (EditChara chara in m_charaArray)
        {
            GameObject charaObject = m_charaArray[index].gameObject;
            
            Renderer[] charaRender = charaObject.GetComponentsInChildren<Renderer>();
            if (charaRender != null)
            {
                foreach (Renderer ren in charaRender)
                {
                    ren.enabled = m_charaState[index].onOff;
                }
            }
            
            if (m_is_circle_shadow)
            {
                chara.DrawCircleShadow = m_charaState[index].onOff;
            }
            
            ++index;
        }
    }    

    /// <summary>
    /// Hidden characters get ReplayAndPause instead of Replay, so they restart from the beginning
    /// but stay frozen.
    /// </summary>
    private void SetActionStateAll(ActionState _action_state)
    {
        for (int i = 0; i < m_charaState.Length; ++i)
        {
            if (_action_state == ActionState.Replay && !m_charaState[i].onOff)
            {
                m_charaState[i].nowActionState = ActionState.ReplayAndPause;
            }
            else
            {
                m_charaState[i].nowActionState = _action_state;
            }
        }
    }

    /// <summary>
    /// For each face slot, returns the position band of its current x: 100 gives 0, 300 gives 1,
    /// 400 gives 2. The result is the party slot to position map.
    /// </summary>
    private int[] CheckFaceIndex()
    {
        int[] exchangeFaceIndex = {0, 1, 2};
        for (int i = 0; i < m_charaFaceArray.Length; ++i)
        {
            if (m_charaFaceArray[i].transform.localPosition.x <= FACE_LEFT_LINE)
            {
                exchangeFaceIndex[i] = 0;
            }
            else if (FACE_LEFT_LINE < m_charaFaceArray[i].transform.localPosition.x && m_charaFaceArray[i].transform.localPosition.x <= FACE_RIGHT_LINE)
            {
                exchangeFaceIndex[i] = 1;
            }
            else if (FACE_RIGHT_LINE < m_charaFaceArray[i].transform.localPosition.x)
            {
                exchangeFaceIndex[i] = 2;
            }
        }

        return exchangeFaceIndex;
    }

    /// <summary>
    /// Party slot from the slot name; names with none of the three words count as 0.
    /// </summary>
    private int CheckFacePosition(GameObject _obj)
    {
        if (_obj.name.Contains("Left"))
        {
            return 0;
        }
        else if (_obj.name.Contains("Center"))
        {
            return 1;
        }
        else if (_obj.name.Contains("Right"))
        {
            return 2;
        }

        return 0;
    }
    
    /// <summary>
    /// Inverse of m_exchange: from a screen position, finds the party slot whose face sits there,
    /// or returns the input when faces are missing or none match.
    /// </summary>
    private int ExchangePositionIndex(int _index)
    {
        if (m_charaFaceArray == null)
        {
            return _index;
        }
        
        foreach (GameObject chara_face in m_charaFaceArray)
        {
            int index = CheckFacePosition(chara_face);
            float line = chara_face.transform.localPosition.x;
            
            if ((_index == 0 && line <= FACE_LEFT_LINE) ||
                (_index == 1 && FACE_LEFT_LINE < line && line <= FACE_RIGHT_LINE) ||
                (_index == 2 && FACE_RIGHT_LINE < line))
            {
                return index;
            }
        }
        
        return _index;
    }
    
    private int ExchangeCharaIndex(int _index)
    {
        return m_exchange[_index];
    }

    /// <summary>
    /// Applies zoom, then routes one or two finger drags to pan or rotate according to the mode.
    /// The control flag is updated after the gesture, so the first frame of a touch does not move
    /// the camera.
    /// </summary>
    private void CameraUpdate()
    {
        ApplyZoomValue();

        if (m_FieldCampMenu.CameraPanel.IsMoveMode)
        {
            if (InputTouch.GetTouchCount() == 1)
            {
                CameraUpdateMoveMoode(InputTouch.GetTouchDeltaPos(0));
            }
            else if (InputTouch.GetTouchCount() == 2)
            {
                CameraUpdateRotateMode(InputTouch.GetTwoTouchDeltaPos());
            }
        }
        else
        {
            if (InputTouch.GetTouchCount() == 1)
            {
                CameraUpdateRotateMode(InputTouch.GetTouchDeltaPos(0));
            }
            else if (InputTouch.GetTouchCount() == 2)
            {
                CameraUpdateMoveMoode(InputTouch.GetTwoTouchDeltaPos());
            }
        }
        
        if (m_FieldCampCamera.CheckTouchCameraArea() && InputTouch.GetTouchCount() >= 1)
        {
            m_pre_control_ok = true;
        }
        else if (InputTouch.GetTouchCount() == 0)
        {
            m_pre_control_ok = false;
        }
    }

    /// <summary>
    /// Pinch has priority, then the slider, then syncing. While the slider drives the zoom,
    /// m_slider_apply turns false so the slider value is not overwritten from the camera until a
    /// pinch, focus or stance change sets it again.
    /// </summary>
    private void ApplyZoomValue()
    {
        float moveValue = -InputTouch.GetPinchInOut() * m_FieldCampCamera.touchZoomSpeed;
        
        if (moveValue != 0f)
        {
            m_FieldCampCamera.MoveZoom(m_FieldCampCamera.Zoom + moveValue);
            m_FieldCampMenu.CameraPanel.SliderValue = m_FieldCampCamera.normalZoom;
            
            m_FieldCampMenu.CameraPanel.CalcSlider();
            m_slider_apply = true;
        }
        else if (m_FieldCampMenu.CameraPanel.SliderTouch)
        {
            m_FieldCampCamera.MoveZoomNormal(m_FieldCampMenu.CameraPanel.SliderValue);
            m_slider_apply = false;
        }
        else
        {
            if (m_slider_apply)
            {
                m_FieldCampMenu.CameraPanel.SliderValue = m_FieldCampCamera.normalZoom;
                m_FieldCampMenu.CameraPanel.CalcSlider();
            }
        }
    }

    /// <summary>
    /// Moves to the current focus entry, then advances the index when _next is true. Entry 0
    /// returns to the default view; otherwise the camera targets the character's focus point half a
    /// unit lower, using ride_zoom when that character's vehicle is active.
    /// </summary>
    private void CameraMoveFocus(bool _next = false)
    {
        CameraFocusData focus_data = m_cameraFocusList[m_nowCameraFocusIndex];
        if (focus_data.index == -1)
        {
            m_FieldCampCamera.Move(m_default_camera.position);
            m_FieldCampCamera.MoveZoom(m_default_camera.zoom);
        }
        else
        {
            float targetZoom = focus_data.zoom;
            if (!m_charaState[focus_data.index].onOff)
            {
                // 次フォーカスはリレーしてスルーします
                m_nowCameraFocusIndex = (m_nowCameraFocusIndex + 1) % m_cameraFocusList.Length;
                // Hidden characters are skipped by advancing and recursing. The wrap reaches the
                // map entry, which is never skipped, so this ends even when all are hidden.
                CameraMoveFocus(_next);
                return;
            }
            if (m_vehicle != null)
            {
                if (m_vehicle[ExchangeCharaIndex(focus_data.index)].activeSelf)
                {
                    targetZoom = focus_data.ride_zoom;
                }
            }
            Transform camera_chara_focus = m_FieldCampCamera.GetCharaFocusPoint(focus_data.index);
            m_FieldCampCamera.Move(camera_chara_focus.position + new Vector3(0f, -0.5f, 0f), targetZoom);
        }

        if (_next)
        {
            m_nowCameraFocusIndex = (m_nowCameraFocusIndex + 1) % m_cameraFocusList.Length;
        }
        
        m_slider_apply = true;
    }

    /// <summary>
    /// Dragging up lowers the camera, and dragging sideways moves it along its own right axis in
    /// the opposite direction, scaled by touchUpDownSpeed.
    /// </summary>
    private void CameraUpdateMoveMoode(Vector2 _delta_pos)
    {
        Vector2 delta_pos = _delta_pos * m_FieldCampCamera.touchUpDownSpeed;
        if (m_pre_control_ok)
        {
            Vector3 pos = m_FieldCampCamera.transform.localPosition;
            if (delta_pos.y != 0)
            {
                pos.y -= delta_pos.y;
            }
            if (delta_pos.x != 0)
            {
                pos += m_FieldCampCamera.transform.localRotation * (Vector3.right * delta_pos.x * -1);
            }
            
            m_FieldCampCamera.Move(pos);
        }
    }

    /// <summary>
    /// Vertical drag changes pitch with the sign flipped and horizontal drag changes yaw, scaled by
    /// touchRotSpeed and added to the current angles.
    /// </summary>
    private void CameraUpdateRotateMode(Vector2 _delta_pos)
    {
        Vector2 delta_angle = _delta_pos * m_FieldCampCamera.touchRotSpeed;
        
        float delta_x_rot = -delta_angle.y;
        float delta_y_rot =  delta_angle.x;

        float now_x_rot = m_FieldCampCamera.transform.eulerAngles.x;
        float now_y_rot = m_FieldCampCamera.transform.eulerAngles.y;

        if (m_pre_control_ok)
        {
            if (delta_x_rot != 0)
            {
                m_FieldCampCamera.MoveRotationX(now_x_rot + delta_x_rot);
            }
            if (delta_y_rot != 0)
            {
                m_FieldCampCamera.MoveRotationY(now_y_rot + delta_y_rot);
            }
        }
    }

    /// <summary>
    /// Toggles the character at the pressed position, hides the pressed button and shows its
    /// sibling matching the new state. Returns false when that sibling is missing.
    /// </summary>
    private bool CharaChangeButtonOnOff(GameObject _button_obj, int _button_index)
    {
        int index = ChangeCharaOnOff(_button_index);
        string tran_name = m_charaState[index].onOff ? "on_button" : "off_button";
        
        _button_obj.SetActive(false);
        Transform tran = _button_obj.transform.parent.Find(tran_name);
        if (tran != null)
        {
            tran.gameObject.SetActive(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A character collider sits three levels below the object whose name contains "MainChara";
    /// that object is returned, or null.
    /// </summary>
    private GameObject CheckCharaCollider(Collider _hit_collider)
    {
        GameObject hitChara = null;
        Transform hit_parent = _hit_collider.transform.parent;
        if (hit_parent != null)
        {
            hit_parent = hit_parent.parent;
            if (hit_parent != null)
            {
                hit_parent = hit_parent.parent;
                if (hit_parent != null && hit_parent.name.Contains("MainChara"))
                {
                    hitChara = hit_parent.gameObject;
                }
            }
        }

        return hitChara;
    }
    
    /// <summary>
    /// Redraws each on and off pair for the character now at that screen position. Pairs with no
    /// party member there are greyed to 0.5 and locked. The panel is marked not playing when all
    /// three are off.
    /// </summary>
    private void SyncCharaChangeButtonOnOff()
    {
        {
            int i = 0;
            foreach (GameObject button_parents_obj in m_FieldCampMenu.ActionTopPanel.FaceOnOffButtons)
            {
                int index = ExchangePositionIndex(i);
                GameObject on_button = button_parents_obj.transform.Find("on_button").gameObject;
                GameObject off_button = button_parents_obj.transform.Find("off_button").gameObject;

                { // 初期化
                    on_button.SetActive(m_charaState[index].onOff);
                    off_button.SetActive(!m_charaState[index].onOff);
                }

                GameObject tmp_button = on_button.activeSelf ? on_button : off_button;

                bool is_lock = false;
                Color color = Color.white;
                if (m_charaArray.Length <= index)
                {
                    is_lock = true;
                    color = new Color(0.5f, 0.5f, 0.5f);
                }

                UIWidget[] wids = tmp_button.GetComponentsInChildren<UIWidget>();
                foreach(UIWidget _widget in wids)
                {
                    _widget.color = color;
                }

                MenuCommonButton stateButton = tmp_button.GetComponent<MenuCommonButton>();
                if (stateButton != null)
                {
                    stateButton.IsLock = is_lock;
                }
                ++i;
            }
        }
        
        {
            int value = 0;

            for (int i = 0; i < 3; ++i)
            {
                if (m_charaState[i].onOff == false)
                {
                    ++value;
                }
            }
            
            if (value == 3)
            {
                m_FieldCampMenu.ActionPlayingPanel.IsPlaying = false;
            }
        }
    }

    /// <summary>
    /// Detects a tap on a character. While touching, it records whether the ray hits one and
    /// whether the finger moved. On release without movement, it casts again at the last point and
    /// focuses on the hit member (focus index 1 plus party slot).
    /// </summary>
    private void CheckCharaTouch()
    {
        if (InputTouch.GetTouchCount() > 0 && m_FieldCampCamera.CheckTouchCameraArea())
        {
            Ray ray = m_FieldCampCamera.MainCamera.ScreenPointToRay(InputTouch.GetTouchPos(0));
            RaycastHit[] scast = Physics.RaycastAll(ray);

            m_pre_chara_touch = false;
            
            if(scast != null)
            {
                foreach (RaycastHit sc in scast)
                {
                    if (CheckCharaCollider(sc.collider) != null)
                    {
                        m_pre_chara_touch = true;
                        break;
                    }
                }
            }

            if (InputTouch.GetTouchDeltaPos(0) != Vector2.zero)
            {
                m_pre_chara_touch_move = true;
            }

            m_pre_chara_touch_pos = InputTouch.GetTouchPos(0);
        }
        else if (m_pre_chara_touch && !m_pre_chara_touch_move)
        {
            GameObject hitChara = null;
            
            Ray ray = m_FieldCampCamera.MainCamera.ScreenPointToRay(m_pre_chara_touch_pos);
            RaycastHit[] scast = Physics.RaycastAll(ray);
            
            if(scast != null)
            {
                foreach (RaycastHit sc in scast)
                {
                    hitChara = CheckCharaCollider(sc.collider);
                    if (hitChara != null)
                    {
                        break;
                    }
                }
            }
            
            if (hitChara != null)
            {
                EditChara chara = hitChara.GetComponent<EditChara>();
                int index = 0;
                foreach (EditChara partyChara in m_charaArray)
                {
                    if (partyChara == chara)
                    {
                        m_nowCameraFocusIndex = 1 + index;
                        CameraMoveFocus(true);
                        break;
                    }
                    ++index;
                }
            }
            
            m_pre_chara_touch = false;
            m_pre_chara_touch_move = false;
        }
        else
        {
            m_pre_chara_touch = false;
            m_pre_chara_touch_move = false;
        }
    }

    /// <summary>
    /// Called by the camera to hide or show an object. Character and vehicle hits are widened to
    /// their root so the whole model switches together. Characters that are turned off are skipped,
    /// so they stay hidden.
    /// </summary>
    private void ChangeDisplayHitObject(Collider _hit_collider, bool _render_enable)
    {
        if (_hit_collider == null)
        {
            return;
        }

        GameObject hittedObj = null;

        // Charaが対象の場合

        Transform hit_parent = _hit_collider.transform.parent;
        if (hit_parent != null)
        {
            hit_parent = hit_parent.parent;
            if (hit_parent != null)
            {
                hit_parent = hit_parent.parent;
                if (hit_parent != null)
                {
                    if (hit_parent.name.Contains("MainChara"))
                    {
                        hittedObj = hit_parent.gameObject;

                        EditChara chara = hittedObj.GetComponent<EditChara>();
                        
                        {
                            int index = 0;
                            foreach (EditChara c in m_charaArray)
                            {
                                if (c == chara && m_charaState[index].onOff == false)
                                {
                                    return;
                                }
                                ++index;
                            }
                        }

                        // Same Low threshold as SetupChara, so only circle shadow mode toggles the
                        // shadow here.
                        if(PlayDataManager.SettingData.GraphicConfig <= GDDSettingData.GraphicConfigType.Low && chara != null)
                        {
                            chara.DrawCircleShadow = _render_enable;
                        }
                    }
                    else if (hit_parent.name.Contains("Vehicle"))
                    {
                        // Vehicle copies are named "Vehicle00" to "Vehicle02" in RideOnVehicle,
                        // which this match relies on.
                        hittedObj = hit_parent.gameObject;
                    }
                }
            }
        }

        {
            GameObject hitObj = hittedObj != null ? hittedObj : _hit_collider.gameObject;
            
            Renderer render = hitObj.GetComponent<Renderer>();
            if (render != null)
            {
                render.enabled = _render_enable;
            }
            
            Renderer[] renders = hitObj.GetComponentsInChildren<Renderer>();
            if (renders != null && 1 <= renders.Length)
            {
                foreach (Renderer r in renders)
                {
                    r.enabled = _render_enable;
                }
            }
        }

        return;
    }

    /// <summary>
    /// Destroys child objects tagged Effect whose names contain "eb", the ids LoadBattleEffect
    /// builds, so replays start without old effects.
    /// </summary>
    private void DeleteBattleEffect(EditChara _chara)
    {
        Transform[] trans = _chara.GetComponentsInChildren<Transform>();
        if (trans != null)
        {
            foreach (Transform t in trans)
            {
                if (t.gameObject.tag == "Effect" && t.name.Contains("eb"))
                {
                    UnityEngine.Object.Destroy(t.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Applies a playback state to nested Animation components and particle systems. Replay rewinds
    /// clips to 0, Play resumes and Pause freezes; FrameAdvance leaves them unchanged.
    /// </summary>
    private void SettingCharaChildAnime(EditChara _chara, ActionState _action_state)
    {
        Animation[] anims = _chara.gameObject.GetComponentsInChildren<Animation>();
        if (anims != null)
        {
            foreach (Animation anim in anims)
            {
                foreach (AnimationState anim_state in anim)
                {
                    switch (_action_state)
                    {
                        case ActionState.Replay:
                        case ActionState.ReplayAndPause:
                            anim_state.speed = 1;
                            anim_state.time = 0;
                            break;
                        case ActionState.Play:
                            anim_state.speed = 1;
                            break;
                        case ActionState.Pause:
                            anim_state.speed = 0;
                            break;
                    }
                }
            }
        }
        
        ParticleSystem[] particles = _chara.gameObject.GetComponentsInChildren<ParticleSystem>();
        if (particles != null)
        {
            foreach (ParticleSystem particle in particles)
            {
                switch (_action_state)
                {
                    case ActionState.Replay:
                    case ActionState.ReplayAndPause:
                        particle.Play();
                        break;
                    case ActionState.Play:
                        particle.Play();
                        break;
                    case ActionState.Pause:
                        particle.Pause();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Calls its action at once; ActionPlaying chains the SNS share through it.
    /// </summary>
    private IEnumerator SharePrintDisplay(System.Action _end_action)
    {
        _end_action();
        yield break;
    }

    /// <summary>
    /// Shares the "CameraBackBoard" panel with the camp message, whose "&lt;ACTION&gt;" is replaced
    /// by the current action title. It waits for the share to start and then finish, and calls the
    /// end action whether or not the panel was found.
    /// </summary>
    private IEnumerator ShareShowSNS(System.Action _end_action)
    {
        UIPanel texture_panel = GameObject.Find("CameraBackBoard").GetComponent<UIPanel>();

        if (texture_panel)
        {
            string share_text = MenuShareSNS.GetMessage(MenuShareSNS.Mode.CampMode).Replace("<ACTION>", m_FieldCampMenu.ActionPlayingPanel.ActionTitleText);
            m_coroutiner.Start(MenuShareSNS.RunShare(texture_panel, MenuShareSNS.Mode.CampMode, share_text));
            while (!MenuShareSNS.IsRunning())
            {
                yield return null;
            }
            while (MenuShareSNS.IsRunning())
            {
                yield return null;
            }

            MenuShareSNS.EndShare();
        }

        _end_action();
        yield break;
    }

    /// <summary>
    /// Per-frame animation driver. It applies one-time work when a slot's state changed, pins
    /// paused clips, crossfades entry into practice and practice into idle, keeps riders on seats,
    /// then updates vehicles, shadows, buttons and taps.
    /// </summary>
    private void UpdateCharaAction()
    {
        GDSCampAction.CampActionData _data = m_choiceActionData;
        if (m_choiceActionData == null)
        {
            _data = m_defaultActionData;
        }
        
        {
            int i = 0;
            foreach (EditChara chara in m_charaArray)
            {
                // インデックス入れ替え処理
                int index = ExchangeCharaIndex(i);
                // m_charaState is indexed by party slot, while clips, anime state and data come
                // from the position index, so a moved face changes which position's choreography a
                // character plays.
                ActionState nextState = m_charaState[i].nowActionState;

                Animation anim = chara.animation;
                if (anim == null)
                {
                    ++i;
                    continue;
                }
                
                // A missing practice clip falls back to std010. Missing idle or entry clips are
                // simply not used; a practice clip absent from the Animation skips the character.
                string practiceState = _data[index].practiceAnime;
                string idleState = _data[index].idleAnime;
                string entoryState = _data[index].entoryAnime;

                bool useIdleState = true;
                bool useEntoryState = true;

                if (string.IsNullOrEmpty(practiceState))
                {
                    practiceState = CharaStdAnimeName;
                }
                if (string.IsNullOrEmpty(idleState))
                {
                    useIdleState = false;
                    idleState = null;
                }
                if (string.IsNullOrEmpty(entoryState))
                {
                    useEntoryState = false;
                    entoryState = null;
                }
            
                AnimationState practiceAnimState = anim[practiceState];
                AnimationState    idleAnimState = null;
                AnimationState   entoryAnimState = null;

                if (useIdleState)
                {
                    idleAnimState = anim[idleState];
                }
                if (useEntoryState)
                {
                    entoryAnimState = anim[entoryState];
                }

                if (practiceAnimState == null)
                {
                    ++i;
                    continue;
                }

                CharaPositionAnimeState tmpState = m_charaAnimeState[index];

                // 状態を変えた瞬間の処理
                if (m_charaState[i].nowActionState != m_charaState[i].preActionState)
                {
                    // Freezing records each playing clip's time, so the continuing Pause branch
                    // can pin it there every frame.
                    if (m_charaState[i].nowActionState == ActionState.Pause)
                    {
                        SettingCharaChildAnime(chara, ActionState.Pause);
                        if (anim.IsPlaying(practiceState))
                        {
                            tmpState.pausePracticeAnimeTime = practiceAnimState.time;
                            practiceAnimState.speed = 0;
                        }
                        if (useIdleState && anim.IsPlaying(idleState))
                        {
                            tmpState.pauseIdleAnimeTime = idleAnimState.time;
                            idleAnimState.speed = 0;
                        }
                        if (useEntoryState && anim.IsPlaying(entoryState))
                        {
                            tmpState.pauseEntoryAnimeTime = entoryAnimState.time;
                            entoryAnimState.speed = 0;
                        }
                        
                        if (tmpState.animeSE != null)
                        {
                            tmpState.animeSE.Pause(true, 0, -1f);
                        }
                    }
                    if (m_charaState[i].nowActionState == ActionState.Play)
                    {
                        SettingCharaChildAnime(chara, ActionState.Play);
                        if (anim.IsPlaying(practiceState))
                        {
                            practiceAnimState.speed = 1;
                        }
                        if (useIdleState && anim.IsPlaying(idleState))
                        {
                            idleAnimState.speed = 1;
                        }
                        if (useEntoryState && anim.IsPlaying(entoryState))
                        {
                            entoryAnimState.speed = 1;
                        }
                        
                        if (tmpState.animeSE != null)
                        {
                            tmpState.animeSE.Pause(false, 0, -1f);
                        }
                    }
                    if (m_charaState[i].nowActionState == ActionState.Replay || m_charaState[i].nowActionState == ActionState.ReplayAndPause)
                    {
                        anim.Stop();
                        SettingCharaChildAnime(chara, ActionState.Replay);
                        
                        // 一時的な処理
                        if (_data.id == WINNER_STANCE_ID)
                        {
                            // The weapon is attached only for the winner stance, as in
                            // ChangeStance.
                            CharaManager.ChangeWeaponAttach(chara, true);
                        }
                        else
                        {
                            CharaManager.ChangeWeaponAttach(chara, false);
                        }

                        chara.PlayFaceAnime(GameCharaLogic.FaceType.Normal);
                        
                        // Replay restarts from the entry clip when there is one, otherwise from
                        // practice, and restarts the matching sound.
                        if (useEntoryState)
                        {
                            anim.Play(entoryState);
                            if (tmpState.animeSE != null)
                            {
                                tmpState.animeSE.Stop();
                            }
                            tmpState.animeSE = chara.PlayAnimeSE(entoryState);
                            tmpState.entoryAnimePlayed = false;
                        }
                        else
                        {
                            anim.Play(practiceState);
                            if (tmpState.animeSE != null)
                            {
                                tmpState.animeSE.Stop();
                            }
                            tmpState.animeSE = chara.PlayAnimeSE(practiceState);
                        }

                        // Replay then plays on. ReplayAndPause freezes the restarted clips at time
                        // 0 and then stays paused.
                        if (m_charaState[i].nowActionState == ActionState.Replay)
                        {
                            nextState = ActionState.Play;
                        }
                        else
                        {                        
                            if (anim.IsPlaying(practiceState))
                            {
                                tmpState.pausePracticeAnimeTime = 0f;
                                practiceAnimState.speed = 0;
                            }
                            if (useEntoryState && anim.IsPlaying(entoryState))
                            {
                                tmpState.pauseEntoryAnimeTime = 0f;
                                entoryAnimState.speed = 0;
                            }

                            nextState = ActionState.Pause;
                        }
                    }
                    // Steps each playing clip by FrameSpan: for example 1.00 seconds becomes 1.20.
                    // It then returns to Pause, which pins the new time.
                    if (m_charaState[i].nowActionState == ActionState.FrameAdvance)
                    {
                        if (anim.IsPlaying(practiceState))
                        {
                            tmpState.pausePracticeAnimeTime = practiceAnimState.time;
                            practiceAnimState.time = (tmpState.pausePracticeAnimeTime += FrameSpan);
                        }
                        if (useIdleState && anim.IsPlaying(idleState))
                        {
                            tmpState.pauseIdleAnimeTime = idleAnimState.time;
                            idleAnimState.time = (tmpState.pauseIdleAnimeTime += FrameSpan);
                        }
                        if (useEntoryState && anim.IsPlaying(entoryState))
                        {
                            tmpState.pauseEntoryAnimeTime = entoryAnimState.time;
                            entoryAnimState.time = (tmpState.pauseEntoryAnimeTime += FrameSpan);
                        }
                        nextState = ActionState.Pause;
                    }
                } 
                // 継続中の処理
                else
                {
                    // Re-pinning every frame keeps paused clips from drifting even if something
                    // else advanced them.
                    switch (m_charaState[i].nowActionState)
                    {
                        case ActionState.Pause:
                        case ActionState.ReplayAndPause:
                            if (anim.IsPlaying(practiceState))
                            {
                                practiceAnimState.time = tmpState.pausePracticeAnimeTime;
                                practiceAnimState.speed = 0;
                            }
                            if (useIdleState && anim.IsPlaying(idleState))
                            {
                                idleAnimState.time = tmpState.pauseIdleAnimeTime;
                                idleAnimState.speed = 0;
                            }
                            if (useEntoryState && anim.IsPlaying(entoryState))
                            {
                                entoryAnimState.time = tmpState.pauseEntoryAnimeTime;
                                entoryAnimState.speed = 0;
                            }
                            break;
                    }
                }
                
                // エントリーを再生させる処理
                float tmpFrameSpan = 0.001f;
                // Entry length 2.0: blending starts at 1.75, and at 1.85 practice weight is (1.85
                // - 1.75) / 0.25 = 0.4 with entry at 0.6. The entry stops once within one frame
                // plus 0.001 of its end, about 1.983 at 0.016 seconds per frame.
                if (useEntoryState && !tmpState.entoryAnimePlayed)
                {
                    if ((entoryAnimState.length - MotionBlendTime) <= entoryAnimState.time)
                    {
                        float blendRate = Mathf.Clamp((entoryAnimState.time - (entoryAnimState.length - MotionBlendTime)) / MotionBlendTime, 0, 1);

                        practiceAnimState.enabled = true;
                        practiceAnimState.weight = blendRate;

                        entoryAnimState.weight = 1 - blendRate;
                    }
                    
                    if ((entoryAnimState.length - (Time.deltaTime + tmpFrameSpan)) <= entoryAnimState.time)
                    {
                        anim.Stop(entoryState);
                        tmpState.entoryAnimePlayed = true;
                    }
                }
                else
                {
                    if (useIdleState)
                    {
                        if (anim.IsPlaying(practiceState))
                        {
                            // With idle_start 1.0, idle fades in from 1.0, so at 1.1 idle weighs
                            // 0.4. Practice stops at 1.25, when the blend is complete.
                            float idle_start = _data[index].idle_start;
                            if (idle_start <= practiceAnimState.time)
                            {
                                float blendRate = Mathf.Clamp((practiceAnimState.time - idle_start) / MotionBlendTime, 0, 1);

                                idleAnimState.enabled = true;
                                idleAnimState.weight = blendRate;
                                practiceAnimState.weight = 1 - blendRate;
                            }
                            
                            if (idle_start + MotionBlendTime <= practiceAnimState.time)
                            {
                                anim.Stop(practiceState);
                            }
                        }
                        if (anim.IsPlaying(idleState))
                        {
                            if ((idleAnimState.length - MotionBlendTime) <= idleAnimState.time)
                            {
                                float blendRate = Mathf.Clamp((idleAnimState.time - (idleAnimState.length - MotionBlendTime)) / MotionBlendTime, 0, 1);
                                practiceAnimState.enabled = true;
                                practiceAnimState.weight = blendRate;
                                idleAnimState.weight = 1 - blendRate;
                            }
                            
                            // As the idle clip ends, it fades back into practice and a new idle
                            // clip is randomized for the next cycle.
                            if ((idleAnimState.length - (Time.deltaTime + tmpFrameSpan)) <= idleAnimState.time)
                            {
                                anim.Stop(idleState);
                                _data[index].RandomizeIdleAnime();
                            }
                        }
                    }
                }

                // 乗り物処理
                if (_data.id == RIDE_VEHICLE_STANCE_ID && _data[index].practiceAnime.Contains(CharaRideAnimeName) && m_ride_trans != null)
                {
                    // Riders are snapped to their seat each frame because the vehicle animation
                    // moves the seat.
                    chara.transform.position = m_ride_trans[index].position;
                    chara.transform.rotation = m_ride_trans[index].rotation;
                }

                // tmpState is a struct copy, so it must be written back for paused times and sound
                // handles to persist.
                m_charaAnimeState[index] = tmpState;

                // nextState is applied after pre is set, so a Replay turning into Play shows up as
                // a change on the next frame.
                m_charaState[i].preActionState = m_charaState[i].nowActionState;
                if (nextState != m_charaState[i].nowActionState)
                {
                    m_charaState[i].nowActionState = nextState;
                }

                // A hidden character that has settled into Pause has its renderers switched off
                // again, since Replay handling may run while it is meant to stay hidden.
                if (m_charaState[i].nowActionState == ActionState.Pause && !m_charaState[i].onOff)
                {
                    SetCharaDisplay(i, false);
                }

                ++i;
            }
        }

        UpdateVehicleAction();
        UpdateCharaShadow();
        SyncCharaChangeButtonOnOff();
        CheckCharaTouch();
    }

    /// <summary>
    /// Mirrors the character playback on the three vehicle copies with the vehicle standing clip:
    /// pausing, resuming, restarting and frame steps. It runs after the character loop, so it sees
    /// the state values that loop left.
    /// </summary>
    private void UpdateVehicleAction()
    {
        if (m_vehicle == null)
        {
            return;
        }
        
        int i = 0;
        foreach (GameObject ride in m_vehicle)
        {
            int tmp_i = i;
            int index = ExchangeCharaIndex(i);

            Animation anim = ride.animation;
            if (anim == null)
            {
                ++i;
                continue;
            }
            
            string practiceState = VehicleStdAnimeName;

            AnimationState practiceAnimState = anim[practiceState];
            if (practiceAnimState == null)
            {
                ++i;
                continue;
            }

            // 状態を変えた瞬間の処理
            if (m_charaState[index].nowActionState != m_charaState[index].preActionState)
            {
                if (m_charaState[index].nowActionState == ActionState.Pause)
                {
                    if (anim.IsPlaying(practiceState))
                    {
                        m_vehicleAnimeState[tmp_i].pausePracticeAnimeTime = practiceAnimState.time;
                        practiceAnimState.speed = 0;
                    }
                }
                if (m_charaState[index].nowActionState == ActionState.Play)
                {
                    if (anim.IsPlaying(practiceState))
                    {
                        practiceAnimState.speed = 1;
                    }
                }
                if (m_charaState[index].nowActionState == ActionState.Replay || m_charaState[index].nowActionState == ActionState.ReplayAndPause)
                {
                    anim.Stop();
                    anim.Play(practiceState);
                    GameCharaLogic charaLogic = ride.GetComponent<GameCharaLogic>();
                    if (charaLogic != null)
                    {
                        if (m_charaAnimeState[tmp_i].animeSE != null)
                        {
                            m_charaAnimeState[tmp_i].animeSE.Stop();
                        }
                        m_charaAnimeState[tmp_i].animeSE = charaLogic.PlayAnimeSE(practiceState);
                    }

                    if (m_charaState[index].nowActionState == ActionState.ReplayAndPause)
                    {                        
                        if (anim.IsPlaying(practiceState))
                        {
                            m_vehicleAnimeState[tmp_i].pausePracticeAnimeTime = 0f;
                            practiceAnimState.speed = 0;
                        }
                    }
                }
                if (m_charaState[index].nowActionState == ActionState.FrameAdvance)
                {
                    if (anim.IsPlaying(practiceState))
                    {
                        m_vehicleAnimeState[tmp_i].pausePracticeAnimeTime = practiceAnimState.time;
                        float next_time = (m_vehicleAnimeState[tmp_i].pausePracticeAnimeTime += FrameSpan);
                        practiceAnimState.time = next_time;
                    }
                }
            } 
            // 継続中の処理
            else
            {
                switch (m_charaState[index].nowActionState)
                {
                    case ActionState.Pause:
                    case ActionState.ReplayAndPause:
                        if (anim.IsPlaying(practiceState))
                        {
                            practiceAnimState.time = m_vehicleAnimeState[tmp_i].pausePracticeAnimeTime;
                            practiceAnimState.speed = 0;
                        }
                        break;
                }
            }
            
            ++i;
        }
    }
    
    /// <summary>
    /// Without vehicles every character gets its original width back. With vehicles, a rider's
    /// width becomes its vehicle's width times the vehicle's x scale, for example 2 times 1 gives
    /// 2, so the circle shadow covers the mount.
    /// </summary>
    private void UpdateCharaShadow()
    {
        if (m_vehicle == null)
        {
            // 影のキャラサイズを調整
            for (int i = 0; i < m_charaArray.Length; ++i)
            {
                m_charaArray[i].charaWidth = m_charaState[i].originWidth;
            }
            
            return;
        }

        int index = 0;
        
        foreach (EditChara chara in m_charaArray)
        {
            int i = ExchangeCharaIndex(index);
            if (!m_vehicle[i].activeSelf)
            {
                chara.charaWidth = m_charaState[index].originWidth;
                ++index;
                continue;
            }
            
            GameCharaLogic ride = m_vehicle[i].GetComponent<GameCharaLogic>();
            float   newWidth = ride.m_charaWidth * m_vehicle[i].transform.localScale.x;
            chara.charaWidth = newWidth;

            ++index;
        }
    }
    /// <summary>
    /// Copies the stance's look-at into the default camera and also updates the map focus entry's
    /// zoom. Unknown ids leave both unchanged.
    /// </summary>
    private void ChangeDefaultCamera(int _id)
    {
        GDSCampAction.CampActionData _data = GameDataManager.CampActionConfig.GetData(_id);
        if (_data != null)
        {
            m_default_camera.position = _data.lookat_position;
            m_default_camera.rotation = _data.lookat_rotatin;
            m_default_camera.zoom     = _data.lookat_zoom;
            m_cameraFocusList[0].zoom = _data.lookat_zoom;
        }
    }
    
    /// <summary>
    /// Plays the stance's named map pattern clip on the camp set when the stance has one and the
    /// clip exists; otherwise the set is left as is.
    /// </summary>
    private void ChangeMapPattern(int _id)
    {
        GDSCampAction.CampActionData _data = GameDataManager.CampActionConfig.GetData(_id);
        if (_data == null)
        {
            return;
        }
        
        if (!string.IsNullOrEmpty(_data.map_pattern))
        {
            Animation field_anim = m_FieldCampSetRoot.animation;
            if (field_anim != null)
            {
                AnimationState anim_state = field_anim[_data.map_pattern];
                if (anim_state != null)
                {
                    field_anim.Play(_data.map_pattern);
                }
            }
        }
    }

    /// <summary>
    /// Stages a stance: picks random clips per position, places characters, handles weapons and
    /// vehicles, starts the first clip with sound and turns Play into Replay or Pause into
    /// ReplayAndPause for next frame. Id 0 uses the default data without changing
    /// m_choiceActionData, and unknown ids are ignored.
    /// </summary>
    private void ChangeStance(int _id, int _no_stance_index = -1)
    {
        GDSCampAction.CampActionData _data = GameDataManager.CampActionConfig.GetData(_id);
        if (_data == null && _id != 0)
        {
            return;
        }

        if (_id != 0)
        {
            m_choiceActionData = _data;
        }
        else
        {
            _data = m_defaultActionData;
        }
            
        // In the ride stance only positions whose practice clip contains rid100 show a vehicle, so
        // m_vehicle must already be loaded.
        if (_data.id == RIDE_VEHICLE_STANCE_ID)
        {
            for (int i = 0; i < 3; ++i)
            {
                m_vehicle[i].SetActive(_data[i].practiceAnime.Contains(CharaRideAnimeName));
            }
        }
        
        {
            int i = 0;
            foreach (EditChara chara in m_charaArray)
            {
                // This slot keeps its current clips and position; the face swap code passes the
                // slot not involved in the swap.
                if (_no_stance_index == i)
                {
                    ++i;
                    continue;
                }
                
                int index = ExchangeCharaIndex(i);

                {
                    // When the combined pick does not succeed, entry and practice are picked
                    // separately.
                    if (!_data[index].RandomizeEnotyAndPracticeAnime())
                    {
                        _data[index].RandomizeEntoryAnime();
                        _data[index].RandomizePracticeAnime();
                    }
                    _data[index].RandomizeIdleAnime();
                }

                chara.transform.position = _data[index].position;
                chara.transform.eulerAngles = new Vector3(0f, _data[index].angle_y, 0f);
                
                DeleteBattleEffect(chara);

                // 一時的な処理
                if (_data.id == WINNER_STANCE_ID)
                {
                    CharaManager.ChangeWeaponAttach(chara, true);
                }
                else
                {
                    CharaManager.ChangeWeaponAttach(chara, false);
                }

                // The vehicle takes the rider's spot and the rider moves to the vehicle's seat
                // transform.
                if (_data.id == RIDE_VEHICLE_STANCE_ID && _data[index].practiceAnime.Contains(CharaRideAnimeName))
                {
                    m_vehicle[index].transform.localPosition = chara.transform.localPosition;
                    m_vehicle[index].transform.localRotation = chara.transform.localRotation;
                    
                    chara.transform.position = m_ride_trans[index].position;
                    chara.transform.rotation = m_ride_trans[index].rotation;
                }

                chara.PlayFaceAnime(GameCharaLogic.FaceType.Normal);

                if (!string.IsNullOrEmpty(_data[index].entoryAnime))
                {
                    if (chara.animation [_data[index].entoryAnime] != null)
                    {
                        chara.animation.Play(_data[index].entoryAnime);
                        if (m_charaAnimeState[index].animeSE != null)
                        {
                            m_charaAnimeState[index].animeSE.Stop();
                        }
                        m_charaAnimeState[index].animeSE = chara.PlayAnimeSE(_data[index].entoryAnime);
                    }
                }
                else
                {
                    if (chara.animation [_data[index].practiceAnime] != null)
                    {
                        chara.animation.Play(_data[index].practiceAnime);
                        if (m_charaAnimeState[index].animeSE != null)
                        {
                            m_charaAnimeState[index].animeSE.Stop();
                        }
                        m_charaAnimeState[index].animeSE = chara.PlayAnimeSE(_data[index].practiceAnime);
                    }
                }
                
                // Converting here makes UpdateCharaAction run its restart branch on the next
                // frame, which keeps the play or pause choice across stance changes.
                if (m_charaState[i].nowActionState == ActionState.Play)
                {
                    m_charaState[i].nowActionState = ActionState.Replay;
                    m_FieldCampMenu.ActionPlayingPanel.IsPlaying = false;
                }
                else if (m_charaState[i].nowActionState == ActionState.Pause || m_charaState[i].nowActionState == ActionState.FrameAdvance)
                {
                    m_charaState[i].nowActionState = ActionState.ReplayAndPause;
                    m_FieldCampMenu.ActionPlayingPanel.IsPlaying = true;
                }

                ++i;
            }
        }
    }

    /// <summary>
    /// Loads the mounted ride model and its motion, then makes three copies named Vehicle00 to
    /// Vehicle02 at the stance positions. It finds each seat, adds trigger colliders by ride type,
    /// sets shadow widths and ride zoom, and reports true. Missing ride data reports false.
    /// </summary>
    private IEnumerator RideOnVehicle(
            uint _ride_item_id,
            int  _id,
            System.Action<bool> _end_call_back = null)
    {        
        GDSRideConfig.RideData rideData = GameDataManager.RideConfig.SearchRideData(_ride_item_id);
        if (rideData == null)
        {
            _end_call_back(false);
            yield break;
        }

        GDSCampAction.CampActionData data = GameDataManager.CampActionConfig.GetData(_id);
        if (data == null && _id != 0)
        {
            yield break;
        }

        if (_id == 0)
        {
            data = m_defaultActionData;
        }

        bool is_loaded = false;
        string model_id = rideData.GetModelName();
        string path = GameDataManager.CharaData.SearchDataPath(model_id);
        GameObject parent_object = m_charaArray[0].transform.parent.gameObject;

        GDSRideConfig.RideType ride_type = GDSRideConfig.RideType.None;

        GameObject vehicle = null;
        vehicle = CharaManager.LoadChara(model_id, path, (GameObject _obj, bool _created) =>
        {
            if (_created)
            {
                string mot_name = rideData.GetModelMotionName();
                CharaManager.LoadRideCharaMotion(_obj.GetComponent<GameCharaLogic>(), mot_name, false,
                        (GameObject _mot_obj, bool _mot_created) => 
                        {
                            if (_created)
                            {
                                _mot_obj.transform.parent = parent_object.transform;
                                _mot_obj.transform.localPosition = Vector3.zero;
                                _mot_obj.transform.localRotation = new Quaternion();
                                _mot_obj.transform.localScale    = Vector3.one;

                                int parentLayer = parent_object.layer;
                                _mot_obj.layer = parentLayer;
                                Transform[] child = _mot_obj.GetComponentsInChildren<Transform>();
                                foreach (Transform t in child)
                                {
                                    t.gameObject.layer = parentLayer;
                                }
                                
                                vehicle = _mot_obj;

                                ride_type = GDSRideConfig.GetRideType(_ride_item_id);
                                
                                is_loaded = true;
                            }
                        }
                        );
            }
        });

        // The returned object is parented at once; the motion callback later replaces vehicle with
        // the object to copy.
        vehicle.transform.parent = parent_object.transform;
        
        while (!is_loaded)
        {
            yield return null;
        }

        m_vehicle = new GameObject[3];
        for (int i = 0; i < 3; ++i)
        {
            m_vehicle[i] = UnityEngine.Object.Instantiate(vehicle) as GameObject;
            m_vehicle[i].transform.parent = parent_object.transform;
            m_vehicle[i].name = "Vehicle" + i.ToString("00");
            m_vehicle[i].transform.position = data[i].position;
            m_vehicle[i].transform.eulerAngles = new Vector3(0f, data[i].angle_y, 0f);
        }

        // The loaded template is destroyed after copying; only the three copies remain.
        UnityEngine.Object.Destroy(vehicle);
        vehicle = null;

        {
            int i = 0;
            m_ride_trans = new Transform[3];
            foreach(GameObject ride in m_vehicle)
            {
                bool setting_collider = false;
                Transform[] trans = ride.GetComponentsInChildren<Transform>();
                foreach (Transform t in trans)
                {
                    // Takes the first seat transform and adds colliders to the first "c_c2" child,
                    // then stops scanning once both are found. A ride type outside the three cases
                    // gets no colliders.
                    if (m_ride_trans[i] == null && t.name.Contains("c_ride"))
                    {
                        m_ride_trans[i] = t;
                    }
                    else if (setting_collider == false && t.name.Contains("c_c2"))
                    {
                        switch (ride_type)
                        {
                            case GDSRideConfig.RideType.Turtle:
                                {
                                    CapsuleCollider col = t.gameObject.AddComponent<CapsuleCollider>();
                                    col.isTrigger = true;
                                    col.center = new Vector3(0f, 0.46f, 0.11f);
                                    col.radius = 1.44f;
                                    col.height = 4.31f;
                                    ride.transform.localScale = Vector3.one * TurtleSize;
                                }
                                break;
                            case GDSRideConfig.RideType.Horse:
                                {
                                    {
                                        CapsuleCollider col = t.gameObject.AddComponent<CapsuleCollider>();
                                        col.isTrigger = true;
                                        col.center = new Vector3(0f, -0.27f, 0.05f);
                                        col.radius = 0.5f;
                                        col.height = 2.32f;
                                        col.direction = 2;
                                    }
                                    {
                                        BoxCollider col = t.gameObject.AddComponent<BoxCollider>();
                                        col.isTrigger = true;
                                        col.center = new Vector3(0f, 0.21f, 1.28f);
                                        col.size = new Vector3(0.6f, 1.19f, 1.24f);
                                    }
                                    {
                                        BoxCollider col = t.gameObject.AddComponent<BoxCollider>();
                                        col.isTrigger = true;
                                        col.center = new Vector3(0f, -0.98f, 0.21f);
                                        col.size = new Vector3(0.89f, 1.32f, 1.84f);
                                    }
                                    ride.transform.localScale = Vector3.one * HorseSize;
                                }
                                break;
                            case GDSRideConfig.RideType.Dragon:
                                {
                                    {
                                        CapsuleCollider col = t.gameObject.AddComponent<CapsuleCollider>();
                                        col.isTrigger = true;
                                        col.center = new Vector3(0f, 0.21f, 0.04f);
                                        col.radius = 0.9f;
                                        col.height = 3.7f;
                                        col.direction = 2;
                                    }
                                    {
                                        BoxCollider col = t.gameObject.AddComponent<BoxCollider>();
                                        col.isTrigger = true;
                                        col.center = new Vector3(0f, -0.53f, -0.92f);
                                        col.size = new Vector3(2.18f, 0.79f, 1f);
                                    }
                                    {
                                        SphereCollider col = t.gameObject.AddComponent<SphereCollider>();
                                        col.isTrigger = true;
                                        col.center = new Vector3(-0.24f, 1.07f, -1.43f);
                                        col.radius = 0.44f;
                                    }
                                    {
                                        SphereCollider col = t.gameObject.AddComponent<SphereCollider>();
                                        col.isTrigger = true;
                                        col.center = new Vector3(-0.3f, 1.46f, -1.98f);
                                        col.radius = 0.33f;
                                    }
                                    ride.transform.localScale = Vector3.one * DragonSize;
                                }
                                break;
                        }
                        setting_collider = true;
                    }

                    if (m_ride_trans[i] != null && setting_collider)
                    {
                        break;
                    }
                }

                if (m_is_circle_shadow)
                {
                    GameCharaLogic chara_logic = ride.GetComponent<GameCharaLogic>();
                    if (chara_logic != null)
                    {
                        chara_logic.ChangeEnableShadow(false);
                        switch (ride_type)
                        {
                            case GDSRideConfig.RideType.Turtle:
                                chara_logic.charaWidth = TurtleShadowSize;
                                break;
                            case GDSRideConfig.RideType.Horse:
                                chara_logic.charaWidth = HorseShadowSize;
                                break;
                            case GDSRideConfig.RideType.Dragon:
                                chara_logic.charaWidth = DragonShadowSize;
                                break;
                        }
                    }
                }
                
                float zoom = 1f;
                
                switch (ride_type)
                {
                    case GDSRideConfig.RideType.Turtle:
                        zoom = TurtleZoom;
                        break;
                    case GDSRideConfig.RideType.Horse:
                        zoom = HorseZoom;
                        break;
                    case GDSRideConfig.RideType.Dragon:
                        zoom = DragonZoom;
                        break;
                }
                
                // キャラ用のカメラフォーカスを変更
                for (int j = 1; j < m_cameraFocusList.Length; ++j)
                {
                    m_cameraFocusList[j].ride_zoom = zoom;
                }
                
                ++i;
            }
        }

        if (_end_call_back != null)
        {
            _end_call_back(true);
        }
    }
    
    /// <summary>
    /// 下馬処理を行います
    /// </summary>
    void GettingOffVehicle()
    {
        // Destroys all three copies and drops the seat transforms. With m_vehicle null,
        // UpdateVehicleAction skips, UpdateCharaShadow restores widths and CameraMoveFocus uses
        // normal zoom.
        if (m_vehicle != null)
        {
            m_ride_trans = null;
            
            foreach (GameObject ride in m_vehicle)
            {
                UnityEngine.Object.Destroy(ride);
            }
        }

        m_vehicle = null;
    }
}
