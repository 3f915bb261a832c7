/*
 * Shows up and down scroll arrows for a target list. Each LateUpdate, while Show is true, the up
 * arrow appears when NowCount > 0 and the down arrow when NowCount < MaxCount - 1. When Show is
 * false, both arrows are hidden. Callers set the properties, and arrows left unassigned are
 * skipped.
 */
using UnityEngine;

public class MenuBattleTargetSelKeyUpDown : MonoBehaviour
{
	/// <summary>
	/// ターゲット数設定
	/// </summary>
	public int MaxCount { get; set; }

	/// <summary>
	/// 現在選択中のターゲット
	/// </summary>
	public int NowCount { get; set; }

	/// <summary>
	/// 表示設定
	/// </summary>
	public bool Show { get; set; }

	[SerializeField]
	private GameObject ArrowUp;     //!< 表示物(上)

	[SerializeField]
	private GameObject ArrowDown;   //!< 表示物(下)
	
	/// <summary>
	/// 起動時処理
	/// </summary>
	private void Awake()
	{
		Show = false;

		MaxCount = 0;
		NowCount = 0;
	}

	/// <summary>
	/// 毎フレームの最後の処理
	/// </summary>
	private void LateUpdate()
    {
		if( !Show ) {
			// SetActive is called only when the active state actually has to change.
			if( ArrowUp != null && ArrowUp.activeSelf )
			{
				ArrowUp.SetActive( false );
			}

			if( ArrowDown != null && ArrowDown.activeSelf )
			{
				ArrowDown.SetActive( false );
			}
			return;
		}

		if( NowCount > 0 ) {
			if( ArrowUp != null && !ArrowUp.activeSelf ) {
				ArrowUp.SetActive( true );
			}
		}
		else {
			if( ArrowUp != null && ArrowUp.activeSelf ) {
				ArrowUp.SetActive( false );
			}
		}

		// For example, MaxCount 3 with NowCount 2 hides the down arrow; with MaxCount 0 or 1 the
		// down arrow never shows.
		if( NowCount < ( MaxCount - 1 ) ) {
			if( ArrowDown != null && !ArrowDown.activeSelf ) {
				ArrowDown.SetActive( true );
			}
		}
		else {
			if( ArrowDown != null && ArrowDown.activeSelf ) {
				ArrowDown.SetActive( false );
			}
		}
    }
}
