/// <summary>
/// Static entry points that play BGM or SE by a string name or a numeric hash. String IDs are
/// hashed with CRC.CRC32, then PlaySound maps the hash to a managed ID through the BGM or SE table
/// in GameDataCommon.SoundData and starts playback through SoundManager, in its default sound set
/// or in the one passed. A managed ID of 0 means not found and yields null, as does any type other
/// than BGM or SE. InterruptBGM resolves its ID the same way and passes it, with the resume fade-in
/// time, to SoundManager.InterruptBGM.
/// </summary>
public class SoundUtil
{
	private static SoundData PlaySound(SND_TYP _snd_type, uint _id, SoundSet _sndset = null, float _ini_vol = 1f, float _fade_in = 0f, float _pause_fade = 0f)
	{
		int managed_id = 0;
		if (_snd_type == SND_TYP.SND_TYP_BGM)
		{
			managed_id = GameDataCommon.SoundData.SearchBGMID(_id);
		}
		else if (_snd_type == SND_TYP.SND_TYP_SE)
		{
			managed_id = GameDataCommon.SoundData.SearchSEID(_id);
		}
		else
		{
			return null;
		}
		if (managed_id == 0)
		{
			return null;
		}
		SoundData soundData = null;
		if (_sndset == null)
		{
			soundData = SoundManager.Play(_snd_type, managed_id, _ini_vol, _fade_in, _pause_fade);
		}
		else
		{
			soundData = SoundManager.Play(_snd_type, _sndset, managed_id, _ini_vol, _fade_in, _pause_fade);
		}
		return soundData;
	}

	/// <summary>
	/// BGMを再生します
	/// </summary>
	public static SoundData PlayBGM(string _id, float _ini_vol = 1f, float _fade_in = 0f, float _pause_fade = 0f)
	{
		return SoundUtil.PlaySound(SND_TYP.SND_TYP_BGM, CRC.CRC32(_id), null, _ini_vol, _fade_in, _pause_fade);
	}
	public static SoundData PlayBGM(string _id, SoundSet _sndset, float _ini_vol = 1f, float _fade_in = 0f, float _pause_fade = 0f)
	{
		return SoundUtil.PlaySound(SND_TYP.SND_TYP_BGM, CRC.CRC32(_id), _sndset, _ini_vol, _fade_in, _pause_fade);
	}
	public static SoundData PlayBGM(uint _id, float _ini_vol = 1f, float _fade_in = 0f, float _pause_fade = 0f)
	{
		return SoundUtil.PlaySound(SND_TYP.SND_TYP_BGM, _id, null, _ini_vol, _fade_in, _pause_fade);
	}
	public static SoundData PlayBGM(uint _id, SoundSet _sndset, float _ini_vol = 1f, float _fade_in = 0f, float _pause_fade = 0f)
	{
		return SoundUtil.PlaySound(SND_TYP.SND_TYP_BGM, _id, _sndset, _ini_vol, _fade_in, _pause_fade);
	}

	/// <summary>
	/// SEを再生します
	/// </summary>
	public static SoundData PlaySE(string _id, float _ini_vol = 1f, float _fade_in = 0f, float _pause_fade = 0f)
	{
		return SoundUtil.PlaySound(SND_TYP.SND_TYP_SE, CRC.CRC32(_id), null, _ini_vol, _fade_in, _pause_fade);
	}

	public static SoundData PlaySE(string _id, SoundSet _sndset, float _ini_vol = 1f, float _fade_in = 0f, float _pause_fade = 0f)
	{
		return SoundUtil.PlaySound(SND_TYP.SND_TYP_SE, CRC.CRC32(_id), _sndset, _ini_vol, _fade_in, _pause_fade);
	}

	public static SoundData PlaySE(uint _id, float _ini_vol = 1f, float _fade_in = 0f, float _pause_fade = 0f)
	{
		return SoundUtil.PlaySound(SND_TYP.SND_TYP_SE, _id, null, _ini_vol, _fade_in, _pause_fade);
	}

	public static SoundData PlaySE(uint _id, SoundSet _sndset, float _ini_vol = 1f, float _fade_in = 0f, float _pause_fade = 0f)
	{
		return SoundUtil.PlaySound(SND_TYP.SND_TYP_SE, _id, _sndset, _ini_vol, _fade_in, _pause_fade);
	}

	/// <summary>
	/// 現在のBGMを一時停止して、
	/// 指定BGMの再生を開始します
	/// 指定BGMの再生が終わった際には、一時停止したBGMの再生を再開します
	/// </summary>
	/// <param name="_id">再生するBGMのID</param>
	/// <param name="_resume_fade_in">一時停止したBGMを再度フェードインする際の時間(秒)</param>
	public static SoundData InterruptBGM(string _id, float _resume_fade_in = 0f)
	{
		return InterruptBGM(CRC.CRC32(_id), _resume_fade_in);
	}

	public static SoundData InterruptBGM(uint _id, float _resume_fade_in = 0f)
	{
		int managed_id = GameDataCommon.SoundData.SearchBGMID(_id);
		if (managed_id == 0)
		{
			return null;
		}
		return SoundManager.InterruptBGM(managed_id, _resume_fade_in);
	}
}
