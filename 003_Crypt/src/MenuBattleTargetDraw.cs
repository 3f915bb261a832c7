using UnityEngine;

/// <summary>
/// バトルターゲット用のポインター
/// </summary>
public class MenuBattleTargetDraw : MonoBehaviour
{
	[SerializeField]
	private GameObject Inner;   //!< 内側の画像

	[SerializeField]
	private GameObject Outer;   //!< 外側の画像

	/// <summary>
	/// 外側画像の表示設定
	/// </summary>
	public void SwitchShowOuter( bool _is_show )
	{
		Outer.SetActive( _is_show );
	}

	/// <summary>
	/// サイズをスモールに
	/// </summary>
	public void SetScaleSmall()
	{
		// Small size is 58% of normal on X and Y; Z stays at 1.
		transform.localScale = new Vector3( 0.58f, 0.58f, 1.0f );
	}

	/// <summary>
	/// サイズをノーマルに
	/// </summary>
	public void SetScaleNormal()
	{
		transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
	}

	/// <summary>
	/// 回転処理
	/// </summary>
	private void Update()
	{
		// The marker turns at 180 * 0.3 = 54 degrees per second, independent of frame rate.
		float rot = 180f * Time.deltaTime * 0.3f;
		transform.Rotate( new Vector3( 0.0f, 0.0f, 1.0f ), rot );
	}
}
