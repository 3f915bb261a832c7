/*
 * Declares a serializable audio entry type, a component that holds an array of those entries, and
 * a component that turns an effect name into a sound effect ID, plays it through SoundManager and
 * places it at a given position.
 */
using UnityEngine;
using System;

[Serializable]
public class AUDIO_CXT
{
  public int id;
  public AudioClip clip;
  public bool loop;
  public bool intro_loop_enable;
  public int intro_loop_start_sample;
  public int intro_loop_back_sample;
}

// AudioClip用
public class AudioClipSoundSet : MonoBehaviour
{
  public AUDIO_CXT[] AudioContextList = new AUDIO_CXT[0];
}

public class PlayEffectSE : MonoBehaviour
{
	int				m_se_id = 0;
  SoundData m_snd_data = null;

  public int SE_ID
  {
    get { return m_se_id; }
  }

  public SoundData SndData
  {
    get { return m_snd_data; }
  }

  public bool SetupPlay( string _effect_name, Vector3 _pos = default(Vector3) )
  {
    GDSEffectSE gdseffse = GameDataManager.EffectSE;

    int ses_id = gdseffse.SearchSeID( _effect_name );
    // An ID of 0 means the name was not found, and the ID stored from any earlier call is kept.
    if( ses_id == 0 ) { return false; }

    m_se_id = ses_id;

    // The ID is stored before playback, so SE_ID reports it even when playing fails and false is
    // returned.
    m_snd_data = SoundManager.Play( SND_TYP.SE, m_se_id );
    if( m_snd_data == null ) { return false; }

    m_snd_data.SetPos( _pos );

		return true;
	}
}
