/*
 * Spins the target marker about its z axis every frame. It also offers a switch for the outer
 * decoration and two fixed scales.
 */
using UnityEngine;

public class MenuBattleTargetDraw : MonoBehaviour
{
	[SerializeField] GameObject Inner = null;
	[SerializeField] GameObject Outer = null;

	// 装飾のアウターの表示切替
	public void SwitchShowOuter(bool _is_show)
	{
		Outer.SetActive(_is_show);
	}

	public void SetScaleSmall()
	{
		transform.localScale = new Vector3(0.58f, 0.58f, 1.0f);
	}

	public void SetScaleNormal()
	{
		transform.localScale = Vector3.one;
	}

	void Update()
	{
		var speed = 0.3f;
		// 180 degrees times 0.3 gives 54 degrees per second. Multiplying by frame time keeps the
		// speed independent of frame rate.
		var deg = 180.0f * Time.deltaTime * speed;
		transform.Rotate(new Vector3(0.0f, 0.0f, 1.0f), deg);
	}
}
