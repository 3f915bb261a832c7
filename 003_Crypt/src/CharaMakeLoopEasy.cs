/*
 * Preset picker that lists every preset as an item button. Clicking one copies that preset's hair,
 * face-part, colour and voice numbers into the loop values. It then rebuilds the character and
 * resets the cursor. Back fades out and returns to the loop that was active before this one was
 * entered.
 */
using UnityEngine;

public class CharaMakeLoopEasy : CharaMakeLoop
{
	private int m_prev_loop_id = 0;

	public override void OnStart()
	{
		base.OnStart();

		// Remembered at start so that Back can return to whichever screen opened this one.
		m_prev_loop_id = m_main.LoopController.PrevLoopId;

		m_main.SetButtonCanselEnable(true, string.Empty);

		// Uses camera 0 with a zoom-in event, whereas the name and job screens use camera 1 and
		// zoom out.
		m_main.MainChara.CameraIndex = 0;
		m_main.MainChara.SendMessage("OnZoomInEvent");

		GDSCharaMake.PresetInfo[] preset_list = m_main.GetPresetList();

		m_cursor.m_Elements = new MainMenuCommon.CursorElement[preset_list.Length];
		for (int i = 0 ; i < preset_list.Length; i++)
		{
			GameObject obj = m_main.CreateItemButton(i.ToString("d3"), preset_list[i].m_id, 0);
			obj.transform.localPosition = m_main.GetItemPos(preset_list.Length, i, false);

			CharaMakeItem item = obj.GetComponent<CharaMakeItem>();
			item.CreatePreset(preset_list[i].m_name_id);

			MainMenuCommon.CursorElement cursor = new MainMenuCommon.CursorElement();
			cursor.m_Parent = obj;
			cursor.m_Collider = obj.GetComponent<BoxCollider>();
			// No active-change callback is set, so moving the cursor over a preset applies
			// nothing; only a click does.
			cursor.m_ActiveChangeFunc = null;
			m_cursor.m_Elements[i] = cursor;
		}
	}

	public override void OnEnd()
	{
		m_main.SetButtonCanselEnable(false, string.Empty);

		base.OnEnd();
	}

	public override void OnBackButtonClick(GameObject _obj)
	{
		base.OnBackButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			m_main.LoopController.ChangeLoop(m_prev_loop_id, false);
		};
		base.FadeOut(fin_func);
	}

	public override void OnItemButtonClick(GameObject _obj)
	{
		base.OnItemButtonClick(_obj);

		uint id = this.GetCursorElementId(m_cursor.ActiveElement);
		GDSCharaMake.PresetInfo data = GameDataManager.CharaMake.SearchPreset(id);
		// If no preset matches the id, every loop value is left untouched, yet UpdateChara and the
		// cursor reset below still run.
		if (data != null)
		{
			// 髪
			m_main.SetLoopValU(CharaMakeLogic.Loop.Hair, data.m_hair_no);
			// 輪郭
			m_main.SetLoopValU(CharaMakeLogic.Loop.FaceSelectOutline, data.m_outline_no);
			// 眉
			m_main.SetLoopValU(CharaMakeLogic.Loop.FaceSelectEyebrow, data.m_brow_no);
			// 目
			m_main.SetLoopValU(CharaMakeLogic.Loop.FaceSelectEye, data.m_eye_no);
			// 口
			m_main.SetLoopValU(CharaMakeLogic.Loop.FaceSelectMouth, data.m_mouth_no);
			// 特殊部位
			m_main.SetLoopValU(CharaMakeLogic.Loop.FaceSelectSpecial, data.m_special_no);

			// 肌カラー
			m_main.SetLoopValU(CharaMakeLogic.Loop.ColorSelectSkin, data.m_clr_skin_no);
			// 髪カラー
			m_main.SetLoopValU(CharaMakeLogic.Loop.ColorSelectHair, data.m_clr_hair_no);
			// 目カラー
			m_main.SetLoopValU(CharaMakeLogic.Loop.ColorSelectEye, data.m_clr_eye_no);
			// 口カラー
			m_main.SetLoopValU(CharaMakeLogic.Loop.ColorSelectLip, data.m_clr_lip_no);

			// ボイス
			m_main.SetLoopValU(CharaMakeLogic.Loop.Voice, data.m_voice_no);
		}

		this.UpdateChara();

		// The chosen preset lives only in the loop values written above. The cursor is reset with
		// an empty name after applying it.
		m_cursor.SetActiveCursor(string.Empty);
	}
}
