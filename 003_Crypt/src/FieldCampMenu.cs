/*
 * Relays the camp menu's UI events to whichever code has subscribed to its public delegate fields,
 * and exposes the menu's panels and windows that are set in the inspector. Each private handler
 * takes a click, press or drag, logs a message if it is a click, and invokes the matching delegate
 * only when that delegate is non-null. Handlers ignore the delegates' bool results. Subscribers
 * must assign the delegates before input arrives, or the events are dropped without effect.
 * SetupMaskButtonLabel reads MenuStateCtrl separately to hide the text on the action and rest
 * buttons.
 */
using System;
using UnityEngine;

//-----------------------------------------------
// 拠点：キャンプメニュー
//-----------------------------------------------
public class FieldCampMenu : MonoBehaviour
{
    #region field
    /// <summary>
    /// These button references are set in the inspector; of the four, only m_ActionButton and
    /// m_RestButton are read here, by SetupMaskButtonLabel, so those two must be assigned before it
    /// runs.
    /// </summary>
    [SerializeField] private GameObject m_EventMemoryButton;        // イベント記憶
    [SerializeField] private GameObject m_RestButton;               // 休む
    [SerializeField] private GameObject m_ActionButton;             // 行動
    [SerializeField] private GameObject m_ReturnButton;             // もどる

    [SerializeField] private GameObject m_SubMenuBack;              // サブメニューの背景

    /// <summary>
    /// The two action panels and the base and camera panels are only handed out through the
    /// read-only properties below; this class never calls into them itself.
    /// </summary>
    [SerializeField] private FieldCampActionPanel m_ActionTopPanel;     // 行動の上部パネル
    [SerializeField] private FieldCampActionPanel m_ActionPlayingPanel; // 行動再生中のパネル

    [SerializeField] private FieldCampBaseWindow m_BaseWindow;
    [SerializeField] private FieldCampCameraPanel m_CameraPanel;

    [SerializeField] private GameObject m_MainMenu;
    [SerializeField] private GameObject m_CameraBackButton;       // カメラモード戻るボタン

    // [{戻る}]ボタン
    public System.Func<GameObject, bool> CallBackReturnButton;
    // [{イベント記憶}]ボタン
    public System.Func<GameObject, bool> CallBackMemoryButton;
    // [{休憩}]ボタン
    public System.Func<GameObject, bool> CallBackRestButton;
    // [{行動する}]ボタン
    public System.Func<GameObject, bool> CallBackActionButton;
    // [{メインの拠点に戻る}]ボタン
    public System.Func<GameObject, bool> CallBackCancelButton;
    // [{イベント記憶を見る}]ボタン
    public System.Func<GameObject, bool> CallBackToEventButton;
    // [{行動表現のみ変更}]ボタン
    public System.Func<GameObject, bool> CallBackChangeActionButton;
    // [{行動選択へ}]ボタン
    public System.Func<GameObject, bool> CallBackSelectActionButton;

    // [{行動表現とキャラクターの向きを決めて行動}]ボタン
    public System.Func<GameObject, bool> CallBackActionAndHeroButton;

    // [{行動表現の候補を前に}]ボタン
    public System.Func<GameObject, bool> CallBackLeftSwitchButton;
    // [{行動表現の候補を次に}]ボタン
    public System.Func<GameObject, bool> CallBackRightSwitchButton;
    // [{行動表現の候補を真ん中に}]ボタン
    public System.Func<GameObject, bool> CallBackCenterSwitchButton;

    // [{キャラクター顔のドラッグ}]ボタン
    public System.Func<GameObject, bool, bool> CallBackCharaFacePress;

    // [{カメラ}]ボタン
    public System.Func<GameObject, bool> CallBackCameraButton;
    // [{コマ送り}]ボタン
    public System.Func<GameObject, bool> CallBackFrameAdvanceButton;
    // [{再生一時停止}]ボタン
    public System.Func<GameObject, bool> CallBackPlayAndPauseButton;
    // [{もう一度再生する}]ボタン
    public System.Func<GameObject, bool> CallBackRePlayButton;
    // [{シャッフル}]ボタン
    public System.Func<GameObject, bool> CallBackReplaceButton;
    
    // [{終了}]ボタン
    public System.Func<GameObject, bool> CallBackToMainCancelButton;

    // [{シェア}]ボタン
    public System.Func<GameObject, bool> CallBackShareButton;
    // [{注目}]変更ボタン
    public System.Func<GameObject, bool> CallBackCameraChangeModeButton;
    // [{基点}]変更ボタン
    public System.Func<GameObject, bool> CallBackCameraChangeFocusButton;

    // [{カメラスライドバー}]ボタン
    public System.Func<GameObject, bool, bool> CallBackSliderPress;
    /// <summary>
    /// Unlike the other delegates, this one gets the drag movement, copied from DragInfo.m_delta,
    /// rather than a pressed flag.
    /// </summary>
    public System.Func<GameObject, Vector2, bool> CallBackSliderDrag;
    // [{カメラ背景}]ボタン
    public System.Func<GameObject, bool, bool> CallBackBackGroundPress;
    // [{カメラ背景}]ボタン
    public System.Func<GameObject, bool> CallBackBackGroundButton;
    #endregion field
    #region accessor

    /// <summary>
    /// Each property returns the serialized reference as it stands, so it is null when nothing was
    /// assigned in the inspector.
    /// </summary>
    public FieldCampBaseWindow BaseWindow
    {
        get { return m_BaseWindow; }
    }

    public FieldCampActionPanel ActionPlayingPanel
    {
        get { return m_ActionPlayingPanel; }
    }

    public FieldCampActionPanel ActionTopPanel
    {
        get { return m_ActionTopPanel; }
    }

    public FieldCampCameraPanel CameraPanel
    {
        get { return m_CameraPanel; }
    }

    public GameObject CameraBackButton
    {
        get
        {
            // Returned directly so the caller can show or hide the camera mode back button.
            return m_CameraBackButton;
        }
    }

    public GameObject MainMenu
    {
        get { return m_MainMenu; }
    }

    #endregion accessor

    #region interface

    #region implements

    /// <summary>
    /// Hides the text of the action and rest buttons when their MenuStateCtrl entry is anything
    /// other than Show. It only ever deactivates labels and never turns them back on, so a button
    /// whose state later returns to Show keeps its label hidden.
    /// </summary>
    public void SetupMaskButtonLabel()
	{
		// 行動のマスクがかかっている
		if (MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldCampAction) != MenuStateCtrl.MenuState.Show)
		{
			// GetComponentInChildren checks the button and its descendants and by default skips
			// inactive objects. On a repeat call, a label hidden earlier is no longer found, so
			// label is null and nothing happens.
			var label = m_ActionButton.GetComponentInChildren<UILabelGradation>();
			if (label != null)
			{
				// Only the label object is deactivated; the button itself stays active.
				label.gameObject.SetActive(false);
			}
		}

		// 休むのが無効になっている
        if (MenuStateCtrl.GetMenuState(MenuStateCtrl.MenuMask.FieldCampRest) != MenuStateCtrl.MenuState.Show)
		{
            // Same check as the action button, against the FieldCampRest mask entry.
            var label = m_RestButton.GetComponentInChildren<UILabelGradation>();
			if (label != null)
			{
                label.gameObject.SetActive(false);
			}
		}
	}

    /// <summary>
    /// 毎フレーム
    /// </summary>
    private void Update()
    {

    }

    #endregion implements

    #region privateMethod

    /// <summary>
    /// [{もどる}]ボタンコールバック
    /// </summary>
    private void OnReturnButton(GameObject _obj)
    {
        Debug.Log("Click Return");
        if (this.CallBackReturnButton != null)
        {
            // The Func result is discarded. If several methods were combined into the delegate
            // with +=, all of them run, and only the last one's return value would be produced
            // before it is dropped.
            this.CallBackReturnButton(_obj);
        }
    }

    /// <summary>
    /// [{イベント記憶}]ボタンコールバック
    /// </summary>
    private void OnEventMemoryButton(GameObject _obj)
    {
        // Each click handler follows this same pattern: log first, then forward the clicked
        // GameObject only if a delegate is assigned.
        Debug.Log("Click Memory");
        if (this.CallBackMemoryButton != null)
        {
            this.CallBackMemoryButton(_obj);
        }
    }

    /// <summary>
    /// [{休む}]ボタンコールバック
    /// </summary>
    private void OnRestButton(GameObject _obj)
    {
        Debug.Log("Click Stans");
        if (this.CallBackRestButton != null)
        {
            this.CallBackRestButton(_obj);
        }
    }

    /// <summary>
    /// [{行動}]ボタンコールバック
    /// </summary>
    private void OnActionButton(GameObject _obj)
    {
        Debug.Log("Click Action");
        if (this.CallBackActionButton != null)
        {
            // Forwards to CallBackActionButton, which is separate from CallBackSelectActionButton
            // and CallBackChangeActionButton, so each action-related button can be routed
            // independently.
            this.CallBackActionButton(_obj);
        }
    }

    /// <summary>
    /// [{イベント記憶を見る}]ボタンコールバック
    /// </summary>
    private void OnToEventButton(GameObject _obj)
    {
        Debug.Log("Click ToEvent");
        if (this.CallBackToEventButton != null)
        {
            this.CallBackToEventButton(_obj);
        }
    }

    /// <summary>
    /// [{行動表現のみ変更}]ボタンコールバック
    /// </summary>
    private void OnChangeActionButton(GameObject _obj)
    {
        Debug.Log("Click Change action");
        if (this.CallBackChangeActionButton != null)
        {
            this.CallBackChangeActionButton(_obj);
        }
    }

    /// <summary>
    /// [{行動選択へ}]ボタンコールバック
    /// </summary>
    private void OnSelectActionButton(GameObject _obj)
    {
        Debug.Log("Click SelectAction");
        if (this.CallBackSelectActionButton != null)
        {
            this.CallBackSelectActionButton(_obj);
        }
    }

    /// <summary>
    /// [{カメラ}]ボタンコールバック
    /// </summary>
    private void OnCameraButton(GameObject _obj)
    {
        Debug.Log("Click Camera");
        if (this.CallBackCameraButton != null)
        {
            this.CallBackCameraButton(_obj);
        }
    }

    /// <summary>
    /// [{コマ送り}]ボタンコールバック
    /// </summary>
    private void OnFrameAdvanceButton(GameObject _obj)
    {
        Debug.Log("Click Frame advance");
        if (this.CallBackFrameAdvanceButton != null)
        {
            // The frame advance, play/pause and replay handlers each forward to their own
            // delegate, so playback control stays entirely with the subscriber.
            this.CallBackFrameAdvanceButton(_obj);
        }
    }

    /// <summary>
    /// [{再生一時停止}]ボタンコールバック
    /// </summary>
    private void OnPlayAndPauseButton(GameObject _obj)
    {
        Debug.Log("Click Play and pause action");
        if (this.CallBackPlayAndPauseButton != null)
        {
            this.CallBackPlayAndPauseButton(_obj);
        }
    }

    /// <summary>
    /// [{もう一度再生}]ボタンコールバック
    /// </summary>
    private void OnRePlayButton(GameObject _obj)
    {
        Debug.Log("Click Replay action");
        if (this.CallBackRePlayButton != null)
        {
            this.CallBackRePlayButton(_obj);
        }
    }

    /// <summary>
    /// Forwards to CallBackReplaceButton, the delegate whose field comment names the shuffle
    /// button.
    /// </summary>
    private void OnReplaceButton(GameObject _obj)
    {
        Debug.Log("Click replace");
        if (this.CallBackReplaceButton != null)
        {
            this.CallBackReplaceButton(_obj);
        }
    }

    /// <summary>
    /// 行動再生中の[{終了}]ボタンコールバック
    /// </summary>
    private void OnToMainCancelButton(GameObject _obj)
    {
        Debug.Log("Click to main cancel button");
        if (this.CallBackToMainCancelButton != null)
        {
            // Forwards to CallBackToMainCancelButton, which is separate from CallBackCancelButton
            // used by OnCancelButtonClick.
            this.CallBackToMainCancelButton(_obj);
        }
    }

    /// <summary>
    /// [{行動表現とキャラクターの向きを決めて行動}]
    /// </summary>
    private void OnActionAndHeroPose(GameObject _obj)
    {
        Debug.Log("Click Action and hero pose");
        if (this.CallBackActionAndHeroButton != null)
        {
            // The handler name says pose, but it invokes CallBackActionAndHeroButton.
            this.CallBackActionAndHeroButton(_obj);
        }
    }

    /// <summary>
    /// 行動演出再生するコールバック
    /// </summary>
    private void OnPlayAction(GameObject _obj)
    {

    }

    /// <summary>
    /// The left, right and center switch handlers share one shape, each forwarding to its own
    /// CallBack…SwitchButton delegate.
    /// </summary>
    private void OnLeftSwitch(GameObject _obj)
    {
        Debug.Log("Click Left switch");
        if (this.CallBackLeftSwitchButton != null)
        {
            this.CallBackLeftSwitchButton(_obj);
        }
    }

    private void OnRightSwitch(GameObject _obj)
    {
        Debug.Log("Click Right switch");
        if (this.CallBackRightSwitchButton != null)
        {
            this.CallBackRightSwitchButton(_obj);
        }
    }

    private void OnCenterSwitch(GameObject _obj)
    {
        Debug.Log("Click Center switch");
        if (this.CallBackCenterSwitchButton != null)
        {
            this.CallBackCenterSwitchButton(_obj);
        }
    }

    /// <summary>
    /// Press handlers do not log. They unpack PressInfo into the GameObject and its m_is_pressed
    /// flag and pass both on unchanged.
    /// </summary>
    private void OnCharaFace(MenuCommonButton.PressInfo _info)
    {
        if (this.CallBackCharaFacePress != null)
        {
            // The bool passed here is the press flag from PressInfo, not a result; the delegate's
            // own bool return is still ignored.
            this.CallBackCharaFacePress(_info.m_game_object, _info.m_is_pressed);
        }
    }

    /// <summary>
    /// [{シェア}]ボタンコールバック
    /// </summary>
    private void OnShareButtonClick(GameObject _obj)
    {
        Debug.Log("Click share button");
        if (this.CallBackShareButton != null)
        {
            this.CallBackShareButton(_obj);
        }
    }

    /// <summary>
    /// [{基点}]変更ボタンコールバック
    /// </summary>
    private void OnCameraChangeFocusClick(GameObject _obj)
    {
        // The focus button goes to CallBackCameraChangeFocusButton. The mode button below uses
        // CallBackCameraChangeModeButton, so the two are easy to swap by mistake when wiring.
        Debug.Log("Click camera change focus");
        if (this.CallBackCameraChangeFocusButton != null)
        {
            this.CallBackCameraChangeFocusButton(_obj);
        }
    }

    /// <summary>
    /// [{注目}]変更ボタンコールバック
    /// </summary>
    private void OnCameraChangeModeClick(GameObject _obj)
    {
        Debug.Log("Click camera change mode");
        if (this.CallBackCameraChangeModeButton != null)
        {
            this.CallBackCameraChangeModeButton(_obj);
        }
    }

    /// <summary>
    /// The slider reports through two delegates: this press handler for the pressed flag, and
    /// OnSliderDrag for movement.
    /// </summary>
    private void OnSliderPress(MenuCommonButton.PressInfo _info)
    {
        if (this.CallBackSliderPress != null)
        {
            this.CallBackSliderPress(_info.m_game_object, _info.m_is_pressed);
        }
    }

    private void OnSliderDrag(MenuCommonButton.DragInfo _info)
    {
        if (this.CallBackSliderDrag != null)
        {
            // m_delta is forwarded as received; any scaling or clamping is left to the subscriber.
            this.CallBackSliderDrag(_info.m_game_object, _info.m_delta);
        }
    }

    /// <summary>
    /// The background has two separate routes. This press handler feeds CallBackBackGroundPress
    /// with the pressed flag, while OnBackGroundClick feeds CallBackBackGroundButton, so a
    /// subscriber may handle either one or both.
    /// </summary>
    private void OnBackGroundPress(MenuCommonButton.PressInfo _info)
    {
        if (this.CallBackBackGroundPress != null)
        {
            this.CallBackBackGroundPress(_info.m_game_object, _info.m_is_pressed);
        }
    }

    /// <summary>
    /// 背景コールバック
    /// </summary>
    private void OnBackGroundClick(GameObject _obj)
    {
        // The click path for the background, which stays separate from the press path above.
        Debug.Log("Back ground click");
        if (this.CallBackBackGroundButton != null)
        {
            this.CallBackBackGroundButton(_obj);
        }
    }

    /// <summary>
    /// [{行動}]キャンセルボタンコールバック
    /// </summary>
    private void OnCancelButtonClick(GameObject _obj)
    {
        // Forwards to CallBackCancelButton, which the field comments tie to returning to the main
        // camp, unlike CallBackReturnButton used by OnReturnButton.
        Debug.Log("Click Cancel");
        if (this.CallBackCancelButton != null)
        {
            this.CallBackCancelButton(_obj);
        }
    }
    #endregion privateMethod
    #endregion interface
}
