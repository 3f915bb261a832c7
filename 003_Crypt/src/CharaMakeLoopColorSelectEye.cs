/*
 * Eye-colour step that uses the eye colour sprites. Prev moves to hair colour and Next to lip
 * colour, both switching loops without a fade.
 */
using UnityEngine;

public class CharaMakeLoopColorSelectEye : CharaMakeLoopColorSelect
{
	public override void OnSetup()
	{
		base.OnSetup();

		m_sprite_list = EYE_COLOR_SPR_LIST;
	}

	public override void OnPrevButtonClick(GameObject _obj)
	{
		base.OnPrevButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.ColorSelectHair, false);
	}

	public override void OnNextButtonClick(GameObject _obj)
	{
		base.OnNextButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.ColorSelectLip, false);
	}
}
