/*
 * Every late frame, shows the L1 and R1 markers only while a target medal is assigned. It spaces
 * them by target type: ±64 from centre for an enemy and ±136 otherwise.
 */
using UnityEngine;

public class MenuBattleTargetSelKey : MonoBehaviour
{
	[SerializeField]
	private GameObject L1;
	[SerializeField]
	private GameObject R1;

	public MenuBattleMedalTarget MedalTarget = null;

	void LateUpdate()
	{
		// ターゲットメダルがない時は非表示
		if ( MedalTarget == null ) {
			if ( L1 != null && L1.activeSelf == true) {
				L1.SetActive( false );
			}
			if ( R1 != null && R1.activeSelf == true) {
				R1.SetActive( false );
			}
			return;
		}

		// ターゲットメダルがある時は表示
		if ( L1 != null && L1.activeSelf == false) {
			L1.SetActive( true );
		}
		if ( R1 != null && R1.activeSelf == false) {
			R1.SetActive( true );
		}

		// 位置を決める
		if ( MedalTarget.TargetType == MenuBattleMedalTarget.TargetTypes.Enemy ) {
			L1.transform.localPosition = new Vector3( -64, 0, -100 );
			R1.transform.localPosition = new Vector3(  64, 0, -100 );
		} else {
			L1.transform.localPosition = new Vector3( -136, 0, -100 );
			R1.transform.localPosition = new Vector3(  136, 0, -100 );
		}

	}

}
