using System;
/// <summary>
/// プレイヤー作成ループ クラス.
/// </summary>
public class CharaMakeLoopFaceMoveEyebrow : CharaMakeLoopFaceMove
{
	/// <summary>
	/// 開始.
	/// </summary>
	public override void OnStart()
	{
		base.OnStart();
	}
	/// <summary>
	/// 戻る.
	/// </summary>
	/// <param name="_obj">押下したオブジェクト.</param>
	public override void OnBackButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnBackButtonClick(_obj);
		// Going back goes to the lip colour loop after a fade-out, the same target as Prev.
		System.Action _action = ()=>{
			this.m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.ColorSelectLip, false);
		};
		this.FadeOut(_action);
	}

	/// <summary>
	/// 前へ.
	/// </summary>
	/// <param name="_obj">押下したオブジェクト.</param>
	public override void OnPrevButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnPrevButtonClick(_obj);
		System.Action _action = ()=>{
			this.m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.ColorSelectLip, false);
		};
		this.FadeOut(_action);
	}

	/// <summary>
	/// 次へ.
	/// </summary>
	/// <param name="_obj">押下したオブジェクト.</param>
	public override void OnNextButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnNextButtonClick(_obj);
		// Moves on to the eye offset tab straight away with no fade, because both tabs share this
		// screen.
		this.m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceMoveEye, false);
	}
}
