/*
 * Skin-colour step, the first of the colour chain, using the skin sprites. Prev fades out and
 * returns to the Color menu, while Next switches straight to hair colour.
 */
using UnityEngine;

public class CharaMakeLoopColorSelectSkin : CharaMakeLoopColorSelect
{
	public override void OnSetup()
	{
		base.OnSetup();

		m_sprite_list = SKIN_COLOR_SPR_LIST;
	}

	public override void OnPrevButtonClick(GameObject _obj)
	{
		base.OnPrevButtonClick(_obj);

		// メニューをスライドアウト
		System.Action fin_func = delegate()
		{
			m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Color, false);
		};
		base.FadeOut(fin_func);
	}

	public override void OnNextButtonClick(GameObject _obj)
	{
		base.OnNextButtonClick(_obj);

		m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.ColorSelectHair, false);
	}
}
