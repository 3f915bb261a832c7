/*
 * Abstract base for one playing sound. It holds the sound type and owning SoundSet given at
 * construction. It declares the controls each subclass must implement: stop, pause, fades, volume,
 * pitch, position, seeking, AISAC values and auto-close. Callers work with this base type and
 * never touch the backend directly.
 */
using UnityEngine;

	public abstract class SoundData
	{
		public SoundData(SND_TYP _typ, SoundSet _sndset)
		{
			m_sound_type = _typ;
			m_sound_set = _sndset;
		}

		/// <summary>
		/// Being private, this constructor forces every subclass to chain to the two-argument
		/// constructor, so type and set are always supplied.
		/// </summary>
		private SoundData () {}

		public SND_TYP type	{
			get { return m_sound_type; }
		}

		public SoundSet sound_set {
			get { return m_sound_set; }
		}

		public abstract string GetSoundName ();

		public abstract int GetSoundID ();

		public abstract bool IsEnd ();

        public abstract bool IsPlaying();

		public abstract bool IsFading ();

		public abstract bool IsPause ();

		public abstract void Stop (float _fade_time = 0.0f);

		public abstract void Pause (bool _enable, float _fade_time = 0.0f, float _trg_vol = -1.0f);

		public abstract void FadeVolume (float _trg_vol, float _time);

		public abstract void FadeVolumeEndImmediate();

		public abstract void SetVolume (float _vol);

		public abstract float GetVolume ();

		public abstract void SetPitch (float _pitch);

		public abstract float GetPitch ();

		public abstract void SetPos (Vector3 _pos);

		public abstract void SeekAndPause (int _msec);

		public abstract bool IsSameSource (SoundData _snd_dat);

		public abstract void SetAISAC(uint _controlId, float _value);

		public abstract void FadeAISAC(uint _controlId, float _trg_value, float _time);

		// 自動的に停止.
		public abstract void EnableAutoClose(int _auto_close_frame, float _fade_out_time);
		public abstract void DisableAutoClose();
		public abstract void Hold();

		/// <summary>
		/// Only the constructor assigns these two fields. Subclasses can reach them because they
		/// are protected.
		/// </summary>
		protected SND_TYP		m_sound_type;
		protected SoundSet	m_sound_set;
	}
