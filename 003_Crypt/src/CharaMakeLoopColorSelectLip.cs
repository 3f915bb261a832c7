/*
 * Lip-colour step, the last of the colour chain, using the lip sprites. Prev goes back to eye
 * colour, and Next fades out before returning to the Color menu.
 */
using UnityEngine;

public class CharaMakeLoopColorSelectLip : CharaMakeLoopColorSelect
{
	public override void OnSetup()
	{
		base.OnSetup();

		m_sprite_list = LIP_COLOR_SPR_LIST;
	}

	public override void OnPrevButtonClick(GameObject _obj)
	{
		base.OnPrevButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.ColorSelectEye, false);
	}

	public override void OnNextButtonClick(GameObject _obj)
	{
		base.OnNextButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Color, false);
		};
		base.FadeOut(fin_func);
	}
}
