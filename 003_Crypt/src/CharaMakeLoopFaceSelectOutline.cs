/*
 * Outline-part step, the first of the face chain. Prev fades out and returns to the Face menu, and
 * Next switches directly to eyebrow selection.
 */
using UnityEngine;

public class CharaMakeLoopFaceSelectOutline : CharaMakeLoopFaceSelect
{
	public override void OnStart()
	{
		base.OnStart();
	}

	public override void OnPrevButtonClick(GameObject _obj)
	{
		base.OnPrevButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Face, false);
		};
		base.FadeOut(fin_func);
	}

	public override void OnNextButtonClick(GameObject _obj)
	{
		base.OnNextButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectEyebrow, false);
	}
}
