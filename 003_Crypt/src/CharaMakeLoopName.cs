/*
 * Name entry screen. OnSetup chooses the placeholder and label for the menu mode. The keyboard
 * callbacks keep m_player_name and m_is_edited in step with the typed text, and OnColliderClick
 * dismisses the keyboard and restores the display. Finish accepts only a typed name that passes
 * the input check. It then fades out to job selection, or straight to MakeCheck for a remake. Back
 * fades out to the Voice screen.
 */
using UnityEngine;

public class CharaMakeLoopName : CharaMakeLoop
{
	/// <summary>
	/// Cleared on every start and set only after Finish has accepted a name.
	/// </summary>
	private bool	m_is_finish = false;
	/// <summary>
	/// True only while the text holds a non-empty typed name. The placeholder never counts as
	/// edited, and this is what blocks Finish.
	/// </summary>
	private bool	m_is_edited = false;

	private string	m_player_name = string.Empty;
	private string	m_default_name = string.Empty;
	/// <summary>
	/// Label shown while nothing has been typed: the registration prompt for a new character, or
	/// the current name for a remake.
	/// </summary>
	private string	m_select_default_name = string.Empty;

	public override void OnSetup()
	{
		base.OnSetup();

		// New creation (Normal) and Prorogue both start from a blank name. Any other mode is treated as a remake
		// and starts from the current player's name.
		if ((CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Normal) ||
			(CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Prorogue))
		{
			// 新規作成時
			m_default_name = GameDataManager.SystemText.SearchTextString("cm_name_unknown");
			// The Normal/Prorogue and remake branches use the same placeholder; they differ only
			// in the label and the starting name.
			m_select_default_name = GameDataManager.SystemText.SearchTextString("cm_regist_name");
			m_player_name = m_default_name;
		}
		else
		{
			// リメイク時
			m_default_name = GameDataManager.SystemText.SearchTextString("cm_name_unknown");
			m_select_default_name = PlayDataManager.PlayerData.PlayerStatus.Name;
			m_player_name = m_select_default_name;
		}

		m_main.SetPlayerName(m_player_name);
		m_main.SetSelectName(m_select_default_name);
		// Cleared on every setup, so even a remake's prefilled name must be typed again before
		// Finish accepts it.
		m_is_edited = false;
	}

	public override void OnStart()
	{
		base.OnStart();

		m_is_finish = false;
		m_main.SetButtonCanselEnable(true, string.Empty);
		m_main.SetButtonFinishEnable(true, "sys_ok", 1);
		m_main.MainChara.CameraIndex = 1;
		m_main.MainChara.SendMessage("OnZoomOutEvent");

		// メニューをスライドイン
		System.Action fin_func = delegate()
		{
			// コントロールメッセージ開く
			ControlMessage.Setup("control_message_chara_make_name", ControlMessage.DepthLevel.System,
				ControlMessage.ApperPos.CharaMake, ControlMessage.ColorPresetType.Default);
			ControlMessage.Open();
		};
		SlideIn(m_main.NameMenuNull, 1, fin_func);
	}

	public override void OnEnd()
	{
		m_main.SetButtonCanselEnable(false, string.Empty);
		m_main.SetButtonFinishEnable(false, string.Empty, 0);

		base.OnEnd();
	}

	public override void OnNameButtonClick(GameObject _obj)
	{
		base.OnNameButtonClick(_obj);

		if (m_is_edited == false)
		{
			// An unedited name opens the keyboard empty rather than filled with the placeholder.
			m_main.Keyboard.Open(string.Empty, 8, false, false);
		}
		else
		{
			m_main.Keyboard.Open(m_player_name, 8, false, false);
		}
		// Locked while the keyboard is open; OnColliderClick and OnInputTextDone release the lock.
		m_main.SetCtrlLockCol(true);
	}

	public void OnColliderClick(GameObject _obj)
	{
		if (m_is_edited == false)
		{
			// Dismissing without edits puts m_player_name back to the placeholder, which also
			// replaces a remake's prefilled name.
			m_player_name = m_default_name;
			m_main.SetPlayerName(m_default_name);
			m_main.SetSelectName(m_select_default_name);
		}
		else
		{
			m_main.SetPlayerName(m_player_name);
			m_main.SetSelectName(m_player_name);
		}
		m_main.SetCtrlLockCol(false);
		m_main.Keyboard.Close();
	}

	public void OnInputTextChanged(string _text)
	{
		// 全角に変換する
		m_player_name = GameManager.ConvTextToWide(_text);
		// The stored name is the wide-converted text, but the empty test uses the raw input.
		// Clearing the text resets everything to the defaults and marks the name unedited.
		if (string.IsNullOrEmpty(_text))
		{
			m_player_name = m_default_name;
			m_main.SetPlayerName(m_default_name);
			m_main.SetSelectName(m_select_default_name);
			m_is_edited = false;
		}
		else
		{
			m_main.SetPlayerName(m_player_name);
			m_main.SetSelectName(m_player_name);
			m_is_edited = true;
		}
	}

	public void OnInputTextDone(string _text)
	{
		// 全角に変換する
		m_player_name = GameManager.ConvTextToWide(_text);
		// Same handling as OnInputTextChanged, plus releasing the collider lock; the keyboard
		// itself is not closed here.
		if (string.IsNullOrEmpty(_text))
		{
			m_player_name = m_default_name;
			m_main.SetPlayerName(m_default_name);
			m_main.SetSelectName(m_select_default_name);
			m_is_edited = false;
		}
		else
		{
			m_main.SetPlayerName(m_player_name);
			m_main.SetSelectName(m_player_name);
			m_is_edited = true;
		}
		m_main.SetCtrlLockCol(false);
	}

	public override void OnBackButtonClick(GameObject _obj)
	{
		base.OnBackButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			// Restores the list menu position (true) and resets the name menu (false) before
			// returning to Voice.
			m_main.ResetMenuPos(m_main.ListMenuNull, true);
			m_main.ResetMenuPos(m_main.NameMenuNull, false);
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Voice, false);
		};
		m_main.StopAllCoroutines();
		base.FadeOut(fin_func);
	}

	public override void OnFinishButtonClick(GameObject _obj)
	{
		base.OnFinishButtonClick(_obj);

		// Fails for an empty or never-edited name. In that case the cm_name_input error is shown
		// and the screen stays open.
		if (IsEnableNameCheck() == true)
		{
			// アカウント名として適合しない文字列
			if (GameManager.CheckInputText(m_player_name, -1, GameDataManager.SystemText.SearchTextString("cm_name_input"), null, null, null) == false)
			{
				// A name that fails CheckInputText stops here without setting m_is_finish or
				// leaving the screen.
				return;
			}

			// Only Remake skips job selection; every other mode goes on to the Job screen.
			m_is_finish = true;

			// リメイク時はジョブ選択をスキップ
			if (CharaMakeLogic.MenuMode == CharaMakeLogic.Mode.Remake)
			{
				// メニューをスライドアウト
				System.Action fin_func = delegate()
				{
					m_main.ResetMenuPos(m_main.NameMenuNull, false);
					m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.MakeCheck, false);
				};
				m_main.StopAllCoroutines();
				base.FadeOut(fin_func);
			}
			// 新規作成時はジョブ選択へ
			else
			{
				// メニューをスライドアウト
				System.Action fin_func = delegate()
				{
					m_main.ResetMenuPos(m_main.NameMenuNull, false);
					m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Job, false);
				};
				m_main.StopAllCoroutines();
				base.FadeOut(fin_func);
			}
		}
		else
		{
			m_main.StartCoroutine(m_main.ShowError("cm_name_input"));
		}
	}

	private bool IsEnableNameCheck()
	{
		if (string.IsNullOrEmpty(m_player_name))
		{
			return false;
		}

		if (m_is_edited == false)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// アカウント名未入力or初期アカウント名
	/// </summary>
	private bool IsDefaultNameCheck()
	{
		// True when the name is empty or equals the placeholder text.
		return (string.IsNullOrEmpty(m_player_name) || m_player_name == m_default_name);
	}
}
