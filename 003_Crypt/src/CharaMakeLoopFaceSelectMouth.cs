/*
 * Mouth-part step. Prev returns to eye parts, while both OK and Next move on to special-part
 * selection without a fade.
 */
using UnityEngine;

public class CharaMakeLoopFaceSelectMouth : CharaMakeLoopFaceSelect
{
	public override void OnStart()
	{
		base.OnStart();
	}

	public override void OnOkButtonClick(GameObject _obj)
	{
		base.OnOkButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectSpecial, false);
	}

	public override void OnPrevButtonClick(GameObject _obj)
	{
		base.OnPrevButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectEye, false);
	}

	public override void OnNextButtonClick(GameObject _obj)
	{
		base.OnNextButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectSpecial, false);
	}
}
