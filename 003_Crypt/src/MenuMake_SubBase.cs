using UnityEngine;

/// <summary>
/// 弁当作成場画面関連のサブベースクラス
/// </summary>
public class MenuMake_SubBase : MenuManagerBase {
	
	[SerializeField]
	protected MenuMake	m_manager;							// ベースクラス
	
	/// <summary>
	/// Advanced once per frame by Update, so subclasses overriding Update must call the base
	/// version.
	/// </summary>
	protected Coroutiner m_coroutiner = new Coroutiner();	// コルーチン

	/// <summary>
	/// 初期化処理
	/// </summary>
	protected override void Awake() {
		base.Awake();
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	protected virtual void Update () {
		m_coroutiner.MoveNext();
	}

	/// <summary>
	/// リトルチャレンジから戻ってきた時の処理
	/// </summary>
	public virtual void ResumeFromPuzzle(PuzzleManager.Result _result) {}

	/// <summary>
	/// リトルチャレンジから戻ってきた時の処理の最後に呼ばれる処理
	/// </summary>
	public virtual void OnResumeFromPuzzleEnd(PuzzleManager.Result _result) {}
}
