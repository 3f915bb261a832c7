/*
 * Abstract interface for a movie player component. It also keeps a static count, shared by every
 * subclass, of players that have begun playback, which IsMoviePlaySomeOne exposes.
 */
using UnityEngine;

public abstract class MoviePlayer : MonoBehaviour {
	// シーン終了時にスクリーンスリープ有効にするためのカウント
	protected static int	m_never_sleep_time_out_cnt = 0;
	// ムービー再生中か否か
	public static bool IsMoviePlaySomeOne()
	{
		// True while at least one player has incremented the shared count and not yet been
		// destroyed.
		return 0 < m_never_sleep_time_out_cnt;
	}

	// 再生終了したか否か
	public abstract bool IsEnd();
	// 再生中か否か
	public abstract bool IsPlaying();
	// 再生準備OKか否か
	public abstract bool IsReady();
	// 再生開始
	public abstract void Play();
	// ポーズ状態変更
	public abstract void Pause( bool _pause );
	// 再生停止
	public abstract void Stop();
	// 音量操作（時間付き）
	public abstract void FadeVolume( float _trg_vol, float _time );
	// 音量操作（即時）
	public abstract void SetVolume( float _vol );
	/// <summary>
	/// Returns the current volume value, which may be partway through a fade.
	/// </summary>
	public abstract float GetVolume();
	// 再生しつつ指定のフレームでポーズさせる
	public abstract void SeekAndPause( int _frame );
	// 左右を反転するか否か
	public abstract void SetLeftRightFlip( bool _enable );
	// 上下を反転するか否か
	public abstract void SetTopBottomFlip( bool _enable );
	// ムービーの横幅
	public abstract uint GetWidth();
	// ムービーの縦幅
	public abstract uint GetHeight();
	// ムービー描画中のマテリアル
	public abstract Material GetMaterial();
}
