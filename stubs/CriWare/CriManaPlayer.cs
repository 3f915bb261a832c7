// Stand-in for the CRI Sofdec movie player (CriManaPlayer): shows nothing; a movie goes from Prep
// through Ready and Playing to PlayEnd over the engine's frames, and a missing file ends in Error.
using System.IO;
using UnityEngine;

public class CriManaPlayer : MonoBehaviour
{
	public enum SetMode { New }

	public enum Status { Stop, Prep, Ready, Playing, PlayEnd, Error }

	public class MovieInfo
	{
		public uint width;
		public uint height;
	}

	public bool flipLeftRight;
	public bool flipTopBottom;
	public float volume = 1f;
	/// <summary>Nothing is drawn, so no material is made.</summary>
	public Material movieMaterial;

	string m_path;
	int m_seek_frame;
	bool m_paused;
	bool m_play_when_ready;

	public Status status { get; private set; }
	public MovieInfo movieInfo { get; private set; }

	public void SetFile(object _binder, string _path, SetMode _mode)
	{
		m_path = _path;
		status = Status.Stop;
		movieInfo = null;
	}

	public void Prepare()
	{
		if (status == Status.Stop || status == Status.PlayEnd)
		{
			status = (m_path != null && File.Exists(m_path)) ? Status.Prep : Status.Error;
		}
	}

	public void Play()
	{
		if (status == Status.Ready)
		{
			status = Status.Playing;
		}
		else
		{
			Prepare();
			m_play_when_ready = true;
		}
	}

	public void Pause(bool _pause) { m_paused = _pause; }

	public void Stop()
	{
		if (status != Status.Error) status = Status.Stop;
		m_play_when_ready = false;
	}

	public void SetSeekPosition(int _frame) { m_seek_frame = _frame; }

	void Update()
	{
		switch (status)
		{
		case Status.Prep:
			// The silent player decodes no header: the movie has no frames and no size.
			movieInfo = new MovieInfo();
			status = Status.Ready;
			if (m_play_when_ready)
			{
				m_play_when_ready = false;
				status = Status.Playing;
			}
			break;
		case Status.Playing:
			if (m_paused) break;
			// No frames are decoded, so the movie reaches its end on the next frame.
			status = Status.PlayEnd;
			break;
		}
	}
}
