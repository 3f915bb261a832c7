/*
 * Drives the trial version's reset button. A static singleton gives other code hooks for fading,
 * button position, camera depth and the menu root, while the instance handles the button click. A
 * click runs ToTitle, which shows a yes/no window. On confirmation it stops all sound and calls
 * LoadScene, which clears play data and queued callbacks through ForceReset_AllFlag before
 * reserving the trial-end scene state. Static members act only while sm_instance is non-null;
 * otherwise they return zero or do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TrialReset : MonoBehaviour
{
	/// <summary>
	/// Chooses the camera draw order in CameraDepth; Status and System both map to the same depth.
	/// </summary>
	public enum Depth
	{
		Normal,
		TownBanner,
		Status,
		System
	}

	[SerializeField]
	private UICamera m_MyCamera;

	[SerializeField]
	private TrialYesNoWindow m_YesNoWin;

	[SerializeField]
	private MenuCommonButton m_ResetButton;

	[SerializeField]
	private TweenAlpha m_TweenAlphaPanel;

	[SerializeField]
	private TweenAlpha m_TweenAlphaSprite;

	[SerializeField]
	private Camera m_Camera;

	private Vector3 m_base_pos = Vector3.zero;

	private Vector3 m_shdw_pos = Vector3.zero;

	private static TrialReset sm_instance = null;

	private GameObject MenuRoot { get; set; }

	public Action ResetFunc { get; set; }

	/// <summary>
	/// Reading returns the sprite tween's local position. Writing moves the reset button and its
	/// push position and keeps the shadow 5 units lower, e.g. (100, 20, 0) puts the shadow at (100,
	/// 15, 0).
	/// </summary>
	public static Vector3 SpritePos
	{
		get
		{
			if (sm_instance == null)
			{
				return Vector3.zero;
			}
			if (sm_instance.m_ResetButton == null)
			{
				return Vector3.zero;
			}
			return sm_instance.m_TweenAlphaSprite.gameObject.transform.localPosition;
		}
		set
		{
			if (!(sm_instance == null) && !(sm_instance.m_ResetButton == null) && !(sm_instance.m_ResetButton.gameObject == null))
			{
				sm_instance.m_ResetButton.gameObject.transform.localPosition = value;
				sm_instance.m_ResetButton.PushPos = value;
				if (sm_instance.m_ResetButton.Shadow != null)
				{
					sm_instance.m_ResetButton.Shadow.gameObject.transform.localPosition = value + new Vector3(0f, -5f, 0f);
				}
			}
		}
	}

	/// <summary>
	/// Saves the button's starting position and the matching shadow position for ResetPos, then
	/// fades out almost at once so the button starts hidden.
	/// </summary>
	private void Awake()
	{
		if (sm_instance == null)
		{
			sm_instance = this;
			if (m_ResetButton != null)
			{
				sm_instance.m_base_pos = m_ResetButton.gameObject.transform.localPosition;
				sm_instance.m_shdw_pos = sm_instance.m_base_pos + new Vector3(0f, -5f, 0f);
			}
			FadeOut(1e-05f);
		}
		sm_instance = null;
	}

	private void Start()
	{
	}

	private void Update()
	{
		// Turns the UI camera back on each frame if anything else switched it off.
		if (m_MyCamera != null && !m_MyCamera.enabled)
		{
			m_MyCamera.enabled = true;
		}
	}

	private void OnResetButtonClick()
	{
		StartCoroutine(ToTitle());
	}

	private IEnumerator ToTitle()
	{
		m_YesNoWin.gameObject.SetActive(true);
		m_YesNoWin.ResetParam();
		m_YesNoWin.DarkAlpha = 0.5f;
		m_YesNoWin.IsUseBackDark = true;
		m_YesNoWin.WinText.text = "体験版をリセットして\nタイトル画面に戻ります";
		// A confirmed answer turns off the window's own fade-out before it closes.
		m_YesNoWin.ClickEvent = delegate(bool b)
		{
			if (b)
			{
				m_YesNoWin.IsUseFadeOut = false;
			}
		};
		yield return StartCoroutine(m_YesNoWin.ShowWindow());
		if (m_YesNoWin.Result)
		{
			SoundManager.StopAll(0f);
			// Strips the folder and extension, giving "Title".
			string path = Path.GetFileNameWithoutExtension("Scene/Title.unity");
			yield return StartCoroutine(LoadScene(path));
		}
	}

	public static void ResetPos()
	{
		if (!(sm_instance == null))
		{
			SpritePos = sm_instance.m_base_pos;
		}
	}

	public static void FadeIn(float _fade_time = 0.5f)
	{
		if (!(sm_instance == null))
		{
			// Restores the saved base position before fading in, so a moved button always
			// reappears in its original place.
			ResetPos();
			sm_instance.m_YesNoWin.ResetParam();
			sm_instance.m_YesNoWin.gameObject.SetActive(false);
			sm_instance.m_TweenAlphaPanel.Play(true);
			sm_instance.m_TweenAlphaSprite.Play(true);
		}
	}

	public static void FadeOut(float _fade_time = 0.5f)
	{
		if (!(sm_instance == null))
		{
			sm_instance.m_YesNoWin.ResetParam();
			sm_instance.m_YesNoWin.gameObject.SetActive(false);
			sm_instance.m_TweenAlphaPanel.Play(false);
			sm_instance.m_TweenAlphaSprite.Play(false);
		}
	}

	public static void SetMenuRoot(GameObject _obj)
	{
		if (!(sm_instance == null))
		{
			sm_instance.MenuRoot = _obj;
		}
	}

	public static void CameraDepth(Depth _depth)
	{
		if (!(sm_instance == null))
		{
			// A higher depth draws later, e.g. TownBanner sets 21, which draws above Normal's 14.
			switch (_depth)
			{
			case Depth.Normal:
				sm_instance.m_Camera.depth = 14f;
				break;
			case Depth.System:
				sm_instance.m_Camera.depth = 42f;
				break;
			case Depth.TownBanner:
				sm_instance.m_Camera.depth = 21f;
				break;
			case Depth.Status:
				sm_instance.m_Camera.depth = 42f;
				break;
			}
		}
	}

	private IEnumerator LoadScene(string name, bool _sync = false)
	{
		// Flags are cleared before the next scene is reserved, so the trial-end state starts from
		// reset play data.
		ForceReset_AllFlag();
		MsSceneState_TrialEnd state = new MsSceneState_TrialEnd();
		state.LaunchFirst = true;
		SceneManager.ReserveNextScene(state);
		yield break;
	}

	public static void ForceReset_AllFlag()
	{
		MenuMainStatus.DisableMenu();
		PlayDataManager.Reset(false, false);
		// ResetFunc is a one-shot callback: it runs once and is then cleared, so a later reset
		// won't call it again.
		if (sm_instance != null && sm_instance.ResetFunc != null)
		{
			sm_instance.ResetFunc();
			sm_instance.ResetFunc = null;
		}
		// The bool conversion uses Unity's object check, so a menu root already destroyed
		// elsewhere is skipped.
		if (sm_instance != null && (bool)sm_instance.MenuRoot)
		{
			UnityEngine.Object.Destroy(sm_instance.MenuRoot);
			sm_instance.MenuRoot = null;
		}
		DebugParam.IsEquipChange = false;
	}
}
