/*
 * Drives one CRI Atom source and its playback handle as a managed sound, with frame-based volume
 * and AISAC fades on top. Setup and SetPlayback supply the source and handle, and __Update pushes
 * the faded values to the source each frame. A faded stop or pause only starts the fade and sets a
 * reserve flag; __Update does the real stop or pause once the volume fade ends. Pausing saves
 * volume and AISAC values so resuming can restore them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundDataADX : SoundDataForManager
{
	private AUDIO_CTX_INTERNAL m_audio_ctx;
	private CriAtomExPlayback m_playback;

	private GameObject m_source_obj;
	private CriAtomSource m_source;


	bool	m_ReserveStop = false;
	bool	m_ReservePause = false;
	float	m_BeforePauseVolume = 0f;
	bool	m_PauseLock = false;

	/// <summary>
	/// __Update copies this value to the source each frame, and Stop and Pause fade it before
	/// acting.
	/// </summary>
	private MoveFlt m_volume = new MoveFlt();

	/// <summary>
	/// Receives the source's AISAC values when a pause begins; they are copied back to the source
	/// on resume.
	/// </summary>
	private float[] m_BeforePauseAisac = new float[16];

	private struct AISAC_FADE
	{
		public uint controllId;
		public MoveFlt value;
	}
	/// <summary>
	/// Holds at most one running fade per AISAC control id; each entry is dropped once its fade
	/// ends.
	/// </summary>
	private List<AISAC_FADE> m_aisac_fade_list = new List<AISAC_FADE>();


	public SoundDataADX(SND_TYP _typ, SoundSet _sndset, AUDIO_CTX_INTERNAL _ctx)
		: base(_typ, _sndset)
	{
		this.m_audio_ctx = _ctx;
	}

	protected override void __OnDestroy()
	{
		if(this.m_source != null)
		{
			UnityEngine.Object.Destroy(this.m_source);
			this.m_source = null;
		}
		if (this.m_source_obj != null)
		{
			UnityEngine.Object.Destroy(this.m_source_obj);
			this.m_source_obj = null;
		}
	}

	public override string GetSoundName()
	{
		if(this.m_audio_ctx != null)
		{
			return this.m_audio_ctx.GetName();
		}
		return null;
	}

	public override int GetSoundID()
	{
		if(this.m_audio_ctx != null)
		{
			return this.m_audio_ctx.GetID();
		}
		return -1;
	}

	public override bool IsEnd()
	{
		if(this.m_source == null)
		{
			return true;
		}
		// A missing source counts as ended, and so does any status other than Prep or Playing.
		return this.m_source.status == CriAtomSource.Status.Stop || this.m_source.status == CriAtomSource.Status.PlayEnd || (this.m_source.status != CriAtomSource.Status.Prep && !CriAtomSource.Status.Playing .Equals(this.m_source.status));
	}

	public override bool IsPlaying()
	{
		if(this.m_source == null)
		{
			return false;
		}
		return !IsPause() && (this.m_source.status == CriAtomSource.Status.Prep || CriAtomSource.Status.Playing.Equals(this.m_source.status));
	}

	public override bool IsFading()
	{
		return this.m_volume.IsMoving();
	}

	public override bool IsPause()
	{
		return this.m_playback.IsPaused();
	}

	public override void Stop(float _fade_time)
	{
		// A BGM that is also present in the layer below the current one is paused with the same
		// fade instead of stopped.
		if(this.type == SND_TYP.SND_TYP_BGM &&
			SoundManager.IsExistInLowerLayer(SoundManager.GetNowLayerIndex() - 1, this))
		{
			this.Pause(true, _fade_time);
		}
		else
		{
			if (_fade_time <= 0f)
			{
				if (this.m_source != null)
					m_playback.Stop();
			}
			else if(m_ReserveStop == false)
			{
				// The fade must start before m_ReserveStop is set, because FadeVolume ignores
				// requests while a stop is reserved.
				this.FadeVolume(0.0f, _fade_time);
				m_ReserveStop = true;
			}
		}
	}

	public override void Pause(bool _enable, float _fade_time = 0f, float _trg_vol = -1f)
	{
		if(m_PauseLock == true) return;

		if (_enable)
		{
			if( !IsPause() && !m_ReservePause && IsPlaying())
			{
				// Values are saved only on the first pause request for a playing sound, so the
				// later Pause(true) from __Update after a faded pause keeps the pre-fade values.
				m_BeforePauseVolume = GetVolume();
				this.m_source.aisac.CopyTo(this.m_BeforePauseAisac, 0);
			}

			if (_fade_time <= 0f)
			{
				if(0f <= _trg_vol)
				{
					SetVolume(_trg_vol);
				}
				if (this.m_source != null)
					m_playback.Pause();
			}
			else
			{
				if (IsPlaying())
				{
					if(0f <= _trg_vol)
					{
						FadeVolume(_trg_vol, _fade_time);
					}
					else
					{
						FadeVolume(0f, _fade_time);
					}
				}
				m_ReservePause = true;
			}
		}
		else
		{
			if(IsPause())
			{
				// The lock makes any Pause call on this object return at once until Resume has
				// been issued.
				m_PauseLock = true;

				//BGMならもう一回再生を掛ける
				if(type == SND_TYP.SND_TYP_BGM)
				{
					SoundManager.Play(type, sound_set, m_audio_ctx.GetID(), 1.0f, 0.0f, 0.0f);
				}

				m_playback.Resume(CriAtomEx.ResumeMode.PausedPlayback);

				m_PauseLock = false;


				if (0f < _fade_time)
				{
					if(0f <= _trg_vol)
					{
						FadeVolume(_trg_vol, _fade_time);
					}
					else
					{
						// Without an explicit target the volume returns to the level saved at
						// pause, for example rising from 0 after a faded pause back to a saved
						// 0.8.
						FadeVolume(m_BeforePauseVolume, _fade_time);
					}
					m_BeforePauseVolume = 0f;
				}
				else
				{
					if(0f <= _trg_vol)
					{
						SetVolume(_trg_vol);
					}
				}

				if (this.m_source != null)
					this.m_BeforePauseAisac.CopyTo(this.m_source.aisac, 0);
			}
		}
	}

	public override void FadeVolume(float _trg_vol, float _time)
	{
		if(m_ReserveStop == false)
			m_volume.MoveTarget(_trg_vol, _time);
	}

	public override void FadeVolumeEndImmediate()
	{
		if (this.IsFading())
		{
			// Jumping to the target ends the fade, so a reserved stop or pause runs on the next
			// __Update; SetVal here is not blocked by m_ReserveStop.
			this.m_volume.SetVal(this.m_volume.GetTarget());
		}
	}

	public override void SetVolume(float _vol)
	{
		if(m_ReserveStop == false)
			this.m_volume.SetVal(_vol);
	}

	public override float GetVolume()
	{
		return this.m_volume.GetNow();
	}

	public override void SetPitch(float _pitch)
	{
		if (this.m_source != null)
		{
			this.m_source.pitch = _pitch;
		}
	}

	public override float GetPitch()
	{
		if (this.m_source != null)
		{
			return this.m_source.pitch;
		}
		return 0f;
	}

	public override void SetPos(Vector3 _pos)
	{
		if (this.m_source != null)
		{
			this.m_source.gameObject.transform.localPosition = _pos;
			this.m_source.LateUpdate();
		}
	}

	public override void SeekAndPause(int _msec)
	{
		if(this.m_source != null)
		{
			// Starts a new playback from the given millisecond offset, replaces the stored handle
			// with it and pauses it at once without fading.
			this.Stop(0.0f);
			this.m_source.startTime = _msec;
			this.m_playback = this.m_source.Play();
			this.Pause(true);
		}
	}

	public override bool IsSameSource(SoundData _snd_dat)
	{ 
		SoundDataADX dat = _snd_dat as SoundDataADX;
		if(dat == null)
		{
			return false;
		}
		if(this.sound_set != dat.sound_set)
		{
			return false;
		}
		// Cue names are compared only when both sides have a source; otherwise a matching sound
		// set is enough.
		if(this.m_source != null && dat.m_source != null && this.m_source.cueName != dat.m_source.cueName)
		{
			return false;
		}
		return true;
	}

	public override void SetAISAC(uint _controlId, float _value)
	{
		if(this.m_source != null)
		{
			// A zero-time fade makes MoveFlt jump straight to the value, so __Update writes it
			// once and then removes the entry.
			FadeAISAC(_controlId, _value, 0f);
		}
	}

	//	https://game.criware.jp/manual/unity_plugin/latest/guide-plugin_guide-aisac.html
	public override void FadeAISAC(uint _controlId, float _trg_value, float _time)
	{
		if(this.m_source != null)
		{
			int alreadyIsFadeIndex = -1;
			for (int i = 0, cnt = this.m_aisac_fade_list.Count; i < cnt; i++)
			{
				if (this.m_aisac_fade_list[i].controllId == _controlId)
				{
					alreadyIsFadeIndex = i;
					break;
				}
			}

			if (0 <= alreadyIsFadeIndex)
			{
				// An existing fade for this control id restarts from the source's current value
				// instead of adding a second entry.
				this.m_aisac_fade_list[alreadyIsFadeIndex].value.SetVal(this.m_source.GetAisac(_controlId));
				this.m_aisac_fade_list[alreadyIsFadeIndex].value.MoveTarget(_trg_value, _time);
			}
			else
			{
				AISAC_FADE a_data = new AISAC_FADE();
				a_data.controllId = _controlId;
				a_data.value = new MoveFlt();
				a_data.value.SetVal(this.m_source.GetAisac(_controlId));
				a_data.value.MoveTarget(_trg_value, _time);
				this.m_aisac_fade_list.Add(a_data);
			}
		}
	}

	protected override void __Update()
	{
		this.m_volume.Update();
		if (this.m_source != null)
		{
			this.m_source.volume = this.m_volume.GetNow();
		}

		int cnt = this.m_aisac_fade_list.Count;
		// Walking backwards keeps RemoveAt from shifting entries not yet visited.
		for (int i = cnt - 1; i >= 0; i--)
		{
			this.m_aisac_fade_list[i].value.Update();
			if(this.m_source != null)
			{
				this.m_source.SetAisac(this.m_aisac_fade_list[i].controllId, this.m_aisac_fade_list[i].value.GetNow());
			}
			// An entry is dropped only after its final value has been written to the source.
			if (this.m_aisac_fade_list[i].value.IsMoving() == false)
			{
				this.m_aisac_fade_list.RemoveAt(i);
			}
		}


		if (m_ReserveStop && (!IsFading())){ Stop(0); m_ReserveStop = false; }

		if(m_ReservePause && !IsFading())
		{
			// Pause runs before the flag is cleared so its snapshot check still sees the
			// reservation and keeps the values saved before the fade.
			Pause(true);
			m_ReservePause = false;
		}
	}

	public bool Setup(CriAtomSource _source, float _vol)
	{
		this.m_volume.SetVal(_vol);
		this.m_source = _source;
		this.m_source_obj = _source.gameObject;
		return true;
	}

	public void SetPlayback(ref CriAtomExPlayback _playback)
	{
		this.m_playback = _playback;
	}
}
