/*
 * Eyebrow-part step with Prev going to outline and Next going to eye.
 */
using UnityEngine;

public class CharaMakeLoopFaceSelectEyebrow : CharaMakeLoopFaceSelect
{
	public override void OnStart()
	{
		base.OnStart();

		// Enabled after the base start and disabled after the base end, so the detail button lasts
		// exactly as long as this screen.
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

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectOutline, false);
	}

	public override void OnNextButtonClick(GameObject _obj)
	{
		base.OnNextButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectEye, false);
	}

	public override void OnDetailMoreButtonClick(GameObject _obj)
	{
		base.OnDetailMoreButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			// Detail fades out first, then opens the FaceMoveEyebrow screen.
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceMoveEyebrow, false);
		};
		base.FadeOut(fin_func);
	}

	public override void OnItemButtonClick(GameObject _obj)
	{
		// Only the shared handling runs: the highlighted part is stored and the character rebuilt.
		base.OnItemButtonClick(_obj);
	
	}
}
