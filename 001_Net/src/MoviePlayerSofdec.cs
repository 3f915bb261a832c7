/*
 * Implements MoviePlayer on top of a CriManaPlayer that MovieManager passes in through Setup.
 * Status queries and playback calls forward to that player and do nothing when none is set. The
 * flip setters and GetMaterial dereference it directly, so they need Setup first. On the first
 * frame the player is ready, Update increments the shared count, disables screen sleep, and may
 * start playback with a fade-in. After that, Update pushes the faded volume into the player each
 * frame, and OnDestroy undoes the count.
 */
using UnityEngine;

public class MoviePlayerSofdec : MoviePlayer {
	// CRI社Playerへの参照
	private CriManaPlayer	m_mana_player;
	//　サウンドフェードイン時間
	private float			m_snd_fade_in;
	// 公開用ボリューム
	private MoveFlt			m_volume = new MoveFlt();
	// 最初のフレームか否か.(NGUIのforwardObject関連処理用).
	private bool			m_first_play = true;
	// セットアップ時に再生するか否か.
	private bool			m_play_on_start = true;
	
	// 再生終了したか否か
	public override bool IsEnd()
	{
		if( null != m_mana_player )
		{
			// Any status other than Playing counts as ended, and so does a missing player.
			return (m_mana_player.status != CriManaPlayer.Status.Playing);
		}
		return true;
	}
	// 再生中か否か
	public override bool IsPlaying()
	{
		if( null != m_mana_player )
		{
			return (m_mana_player.status == CriManaPlayer.Status.Playing);
		}
		return false;
	}
	// 再生準備OKか否か
	public override bool IsReady()
	{
		if( null != m_mana_player )
		{
			// Every status except Prep counts as ready, but a missing player does not.
			return (m_mana_player.status != CriManaPlayer.Status.Prep);
		}
		return false;
	}
	// 再生開始
	public override void Play()
	{
		if( null != m_mana_player )
		{
			m_mana_player.Play ();
		}
	}
	// ポーズ状態変更
	public override void Pause( bool _pause )
	{
		if( null != m_mana_player )
		{
			m_mana_player.Pause( _pause );
		}
	}
	// 再生停止
	public override void Stop()
	{
		if( null != m_mana_player )
		{
			m_mana_player.Stop();
		}
	}
	// 音量操作（時間付き）
	public override void FadeVolume( float _trg_vol, float _time )
	{
		m_volume.MoveTarget( _trg_vol, _time );
	}
	// 音量操作（即時）
	public override void SetVolume( float _vol )
	{
		m_volume.SetVal( _vol );
	}
	public override float GetVolume()
	{
		return m_volume.GetNow ();
	}
	// シークしてポーズ
	public override void SeekAndPause( int _frame )
	{
		if( null != m_mana_player )
		{
			// The player is stopped before seeking and then restarted and paused, so it holds on
			// the requested frame.
			Stop ();
			m_mana_player.SetSeekPosition ( _frame );
			Play ();
			Pause( true );
		}
	}
	// 左右を反転するか否か
	public override void SetLeftRightFlip( bool _enable )
	{
		m_mana_player.flipLeftRight = _enable;
	}
	// 上下を反転するか否か
	public override void SetTopBottomFlip( bool _enable )
	{
		m_mana_player.flipTopBottom = _enable; 
	}
	// ムービーの横幅
	public override uint GetWidth()
	{
		if( null != m_mana_player )
		{
			return m_mana_player.movieInfo.width;
		}
		return 0;
	}
	// ムービーの縦幅
	public override uint GetHeight()
	{
		if( null != m_mana_player )
		{
			return m_mana_player.movieInfo.height;
		}
		return 0;
	}
	// ムービー描画中のマテリアル
	public override  Material GetMaterial()
	{
		return m_mana_player.movieMaterial;
	}
	/// <summary>
	/// 初期化処理.
	/// </summary>
	/// <param name="_player">プレイヤーコンポーネント.</param>
	/// <param name="_play_on_start">Falseにすると、Playメソッドを呼び出すまで再生されない.</param>
	public void Setup( CriManaPlayer _player, bool _play_on_start, float _snd_fade_in )
	{
		// The volume starts at full. A positive fade-in time later drops it to zero on the first
		// ready frame.
		m_volume.SetVal (1.0f);
		m_mana_player = _player;
		m_play_on_start = _play_on_start;
		m_snd_fade_in = _snd_fade_in;
	}
		
	void OnDestroy()
	{
		// カウントを加算していなければ何もしない
		if( m_first_play )
		{
			// m_first_play is cleared in the same step that increments the count, so only players
			// that incremented it decrement it.
			return;
		}
		--m_never_sleep_time_out_cnt;
		// When the last counted player is destroyed, the sleep timeout goes back to the system
		// setting.
		if( m_never_sleep_time_out_cnt <= 0 )
		{
			Debug.Log( "Reset Screen Sleep Timeout");
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}
	void Update () { 
		if ( m_first_play ) {
			if( IsReady() ) {
				// スリープさせない
				if( m_never_sleep_time_out_cnt == 0 )
				{
					Debug.Log( "Never Screen Sleep Timeout.");
					Screen.sleepTimeout = SleepTimeout.NeverSleep;
				}
				++m_never_sleep_time_out_cnt;

				if ( m_play_on_start ) {
					Play();
					if ( 0.0f < m_snd_fade_in ) {
						SetVolume ( 0.0f );
						m_mana_player.volume = 0.0f; // おまじない
						// Playback starts silent and ramps to 1.0 over m_snd_fade_in seconds.
						FadeVolume ( 1.0f, m_snd_fade_in );
					}
				}
				m_first_play = false;
			}
		} else {
			// The fade only advances after the first ready frame, so it begins when playback
			// starts.
			m_volume.Update ();
			if ( null != m_mana_player ) {
				// Output volume is the fade value times the movie category master volume; for
				// example, a fade value of 0.5 and a master volume of 0.8 give 0.4.
				m_mana_player.volume = m_volume.GetNow() * SoundManager.GetMasterVolume ( SND_CATEGORY.MOVIE );
			}
		}
	}
}
