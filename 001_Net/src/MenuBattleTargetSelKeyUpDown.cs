/*
 * In LateUpdate, shows the up and down arrows according to NowCount within MaxCount while Show is
 * true, and hides both when Show is false.
 */
using UnityEngine;

public class MenuBattleTargetSelKeyUpDown : MonoBehaviour
{
	[SerializeField] GameObject ArrowUp = null;
	[SerializeField] GameObject ArrowDown = null;

	public int MaxCount { get; set; }
	public int NowCount { get; set; }
	public bool Show { get; set; }

	void Awake()
	{
		Show = false;
		MaxCount = 0;
		NowCount = 0;
	}

	// Tweenが尋常ではなく大変なことになるので…（未検証
	void LateUpdate()
	{
		// 非表示なら既存の動きをキャンセルしてさっさともとの状態に戻す
		if (Show == false) {
			// Each arrow's activeSelf is checked first, so SetActive is called only when the state
			// actually changes.
			if (ArrowUp != null && ArrowUp.activeSelf) {
				ArrowUp.SetActive(false);
			}
			if (ArrowDown != null && ArrowDown.activeSelf) {
				ArrowDown.SetActive(false);
			}
			return;
		}

		// ここから表示想定

		// 上矢印表示切り替え（MaxCount==1の時は二つとも非表示
		if (NowCount > 0) {
			if (ArrowUp != null && ArrowUp.activeSelf == false) {
				ArrowUp.SetActive(true);
			}
		} else {
			if (ArrowUp != null && ArrowUp.activeSelf) {
				ArrowUp.SetActive(false);
			}
		}
		// 下矢印表示切り替え（MaxCount==1の時は二つとも非表示
		if (NowCount < MaxCount - 1) {
			if (ArrowDown != null && ArrowDown.activeSelf == false) {
				ArrowDown.SetActive(true);
			}
		} else {
			if (ArrowDown != null && ArrowDown.activeSelf) {
				ArrowDown.SetActive(false);
			}
		}
	}
}
