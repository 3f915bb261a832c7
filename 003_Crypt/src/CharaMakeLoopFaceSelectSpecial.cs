/*
 * Special-part step, the last of the face chain. Prev goes straight back to mouth parts, and Next
 * fades out and returns to the Face menu.
 */
using UnityEngine;

public class CharaMakeLoopFaceSelectSpecial : CharaMakeLoopFaceSelect
{
	public override void OnStart()
	{
		base.OnStart();
	}

	public override void OnPrevButtonClick(GameObject _obj)
	{
		base.OnPrevButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceSelectMouth, false);
	}

	public override void OnNextButtonClick(GameObject _obj)
	{
		base.OnNextButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Face, false);
		};
		base.FadeOut(fin_func);
	}
}
