/*
 * Skeleton of a facility window: it only calls the base Initialize and RunPurchase, leaves every
 * view override empty, and lets RunResult and RunChange finish after a single yield.
 */
using UnityEngine;
using System.Collections;

//! 施設ウィンドウテンプレート
public class TownInstitution_MenuTemplate : TownInstitution_MenuBase
{
		
	public override void Initialize ()
	{
		base.Initialize ();
	}
	
	//! 状態ビューを表示
	public override void ViewState (bool _enable)
	{
	}
	
	//! 別メニュー表示中
	public override void ViewWaiting (bool _enable)
	{
	}
	
	//! 別メニュー表示の完了報せ
	public override void ViewFinish (bool _enable)
	{
	}
	
	//! 購入
	// 受付開始したか
	public override IEnumerator RunPurchase ()
	{
		yield return base.RunPurchase ();
	}
	
	//! 変化時の初回演出
	public override IEnumerator RunResult ()
	{
		yield return null;
	}
	
	//! 変化時の初回演出
	public override IEnumerator RunChange ()
	{
		yield return null;
	}
}
