/*
 * Hair-colour step that uses the hair colour sprites. Prev moves to skin colour and Next to eye
 * colour, both switching loops directly without fading.
 */
using UnityEngine;

public class CharaMakeLoopColorSelectHair : CharaMakeLoopColorSelect
{
	public override void OnSetup()
	{
		base.OnSetup();

		m_sprite_list = HAIR_COLOR_SPR_LIST;
	}

	public override void OnPrevButtonClick(GameObject _obj)
	{
		base.OnPrevButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.ColorSelectSkin, false);
	}

	public override void OnNextButtonClick(GameObject _obj)
	{
		base.OnNextButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.ColorSelectEye, false);
	}
}
