using System;
/// <summary>
/// プレイヤー作成ループ クラス.
/// </summary>
public class CharaMakeLoopFaceMoveEye : CharaMakeLoopFaceMove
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
		System.Action _action = ()=>{
			// Back and Next both leave for the colour loop after a fade-out.
			this.m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Color, false);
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
		// Returns to the eyebrow tab with no fade, because it is the same offset screen.
		this.m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.FaceMoveEyebrow, false);
	}

	/// <summary>
	/// 次へ.
	/// </summary>
	/// <param name="_obj">押下したオブジェクト.</param>
	public override void OnNextButtonClick(UnityEngine.GameObject _obj)
	{
		base.OnNextButtonClick(_obj);
		System.Action _action = ()=>{
			this.m_main.LoopController.ChangeLoop((int)CharaMakeLogic.Loop.Color, false);
		};
		this.FadeOut(_action);
	}
}
