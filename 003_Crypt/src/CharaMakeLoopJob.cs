/*
 * Job selection screen. It slides the job menu in and lists one item button per
 * character-parameter entry. A click stores the job id, shows that job's initial weapon if one is
 * set, and refreshes the description window. Finish fades out to the final check, and Back fades
 * out to the name screen. Both first stop the main object's coroutines so that the job-window
 * fade-in started on entry cannot keep running.
 */
using UnityEngine;

public class CharaMakeLoopJob : CharaMakeLoop
{
	public override void OnStart()
	{
		base.OnStart();

		// Refreshes the character on entry; Back does the same after switching to the name screen.
		m_main.UpdateChara(null);
		m_main.SetButtonFinishEnable(true, "sys_ok", 1);
		m_main.SetButtonCanselEnable(true, string.Empty);

		m_main.MainChara.CameraIndex = 1;
		m_main.MainChara.SendMessage("OnZoomOutEvent");

		GDSCharaParam.CharaParam[] param_list = GameDataManager.CharaParam.CharaParamList;

		// A new cursor object replaces the inherited one here, whereas the other screens only
		// replace its element array.
		m_cursor = new MainMenuCommon.Cursor();
		m_cursor.m_Elements = new MainMenuCommon.CursorElement[param_list.Length];
		for (int i = 0 ; i < param_list.Length; i++)
		{
			GDSCharaParam.CharaParam data = param_list[i];
			GameObject obj = m_main.CreateItemButton(i.ToString("d3"), (uint)data.job_id, 1);
			obj.transform.localPosition = m_main.GetItemPos(param_list.Length, i, false);

			CharaMakeItem item = obj.GetComponent<CharaMakeItem>();
			// The icon name is "job" plus the job id in two digits, so job id 3 gives "job03".
			item.CreateJob("job" + ((int)data.job_id).ToString("d2"), data.job_name);

			if (DebugParam.IsTrial == true)
			{
				// In trial mode only index 0 stays enabled and every later entry is disabled.
				item.IsDisable = (i != 0);
			}

			// Disabled entries have their Icon child tinted mid-grey, and nothing changes if there
			// is no Icon child. They still receive a cursor element below.
			if (item.IsDisable == true)
			{
				Transform tr = item.transform.FindChild("Icon");
				if (tr != null)
				{
					tr.GetComponent<UISprite>().color = new Color32(128, 128, 128, 255);
				}
			}

			MainMenuCommon.CursorElement cursor = new MainMenuCommon.CursorElement();
			cursor.m_Parent = obj;
			cursor.m_Collider = obj.GetComponent<BoxCollider>();
			cursor.m_ActiveChangeFunc = OnCursorActiveChange;
			m_cursor.m_Elements[i] = cursor;
		}

		// Highlights the stored job before showing its description.
		SetActiveCursorFromId(m_main.GetLoopValU(CharaMakeLogic.Loop.Job));
		UpdateText();

		// メニューをスライドイン
		System.Action fin_func = delegate()
		{
			// コントロールメッセージ開く
			ControlMessage.Setup("control_message_chara_make_job", ControlMessage.DepthLevel.System,
				ControlMessage.ApperPos.CharaMake, ControlMessage.ColorPresetType.Default);
			ControlMessage.Open();

			m_main.StartCoroutine(m_main.FadeInJobWindow());
		};
		// The control message and the job-window fade-in start only after the job menu has
		// finished sliding in.
		SlideIn(m_main.JobMenuNull, 1, fin_func);
	}

	public override void OnEnd()
	{
		m_main.SetButtonFinishEnable(false, string.Empty, 0);
		m_main.SetButtonCanselEnable(false, string.Empty);
		// Clears the job-window fade begun by FadeInJobWindow in the slide-in callback.
		m_main.ResetFadeJobWindow();

		base.OnEnd();
	}

	public override void OnBackButtonClick(GameObject _obj)
	{
		base.OnBackButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			// Restores the name menu position (true) and resets the job menu (false) before
			// returning to the name screen.
			m_main.ResetMenuPos(m_main.NameMenuNull, true);
			m_main.ResetMenuPos(m_main.JobMenuNull, false);
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Name, false);

			m_main.UpdateChara(null);
		};
		m_main.StopAllCoroutines();
		base.FadeOut(fin_func);
	}

	public override void OnFinishButtonClick(GameObject _obj)
	{
		base.OnOkButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			m_main.ResetMenuPos(m_main.JobMenuNull, false);
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.MakeCheck, false);
		};
		m_main.StopAllCoroutines();
		base.FadeOut(fin_func);
	}

	public override void OnItemButtonClick(GameObject _obj)
	{
		base.OnItemButtonClick(_obj);

		if (m_cursor.ActiveElement != null)
		{
			m_main.SetLoopValU(CharaMakeLogic.Loop.Job, this.GetCursorElementId(m_cursor.ActiveElement));
		}

		// 初期装備武器の表示
		uint job_id = m_main.GetLoopValU(CharaMakeLogic.Loop.Job);
		// The stored value is read back, so the weapon shown follows whatever job is recorded even
		// when no element was highlighted.
		GDSCharaParam.CharaParam param = GameDataManager.CharaParam.SearchCharaParam((GameDataCommon.JOB)job_id);
		if (param != null)
		{
			// init_equip holds the item id at index 0 and a second value at index 1. An item id of
			// 0 shows no weapon and leaves the current display as it is.
			uint item_id = param.init_equip[0];
			uint param1 = param.init_equip[1];
			if (item_id != 0)
			{
				m_main.MainChara.EnableWeapon(item_id, param1, (GameDataCommon.JOB)job_id);
			}
		}

		UpdateText();
	}

	private void UpdateText()
	{
		uint job_id = m_main.GetLoopValU(CharaMakeLogic.Loop.Job);

		// The text key is "cm_job_" plus the two-digit job id, so job 12 uses "cm_job_12".
		m_main.SetJobWindow(true, "cm_job_" + job_id.ToString("d2"));
	}
}
