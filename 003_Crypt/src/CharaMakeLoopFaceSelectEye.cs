/*
 * Eye-part step with Prev going to eyebrow and Next going to mouth.
 */
using UnityEngine;

public class CharaMakeLoopFaceSelectEye : CharaMakeLoopFaceSelect
{
	public override void OnStart()
	{
		base.OnStart();

		// Shown after the base start and hidden after the base end, so the detail button exists
		// only while this screen is active.
		m_main.SetButtonDetailMoreEnable(true);
	}

	public override void OnEnd()
	{
		base.OnEnd();

		m_main.SetButtonDetailMoreEnable(false);
	}

	public override void OnPrevButtonClick(GameObject _obj)
	{
		base.OnPrevButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectEyebrow, false);
	}

	public override void OnNextButtonClick(GameObject _obj)
	{
		base.OnNextButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectMouth, false);
	}

	public override void OnDetailMoreButtonClick(GameObject _obj)
	{
		base.OnDetailMoreButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			// Detail fades out and opens the FaceMoveEye screen.
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceMoveEye, false);
		};
		base.FadeOut(fin_func);
	}

	public override void OnItemButtonClick(GameObject _obj)
	{
		// Only the shared handling runs, so a click stores the part and rebuilds the character.
		base.OnItemButtonClick(_obj);
	
	}
}
