// Stand-in for CRI ADX2 (CriAtom): a silent device that keeps cue sheets, volumes and AISAC values,
// and whose playbacks go from Prep through Playing to their end over the engine's time.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class CriAtomPlugin
{
	public static bool isInitialized { get; internal set; }
}

/// <summary>Initializes the plug-in library when it wakes, as the scene's initializer object does.</summary>
public class CriWareInitializer : MonoBehaviour
{
	void Awake() { CriAtomPlugin.isInitialized = true; }
}

public class CriWareErrorHandler : MonoBehaviour
{
}

public class CriAtomListener : MonoBehaviour
{
}

public static class CriAtomEx
{
	public enum ResumeMode { PausedPlayback }

	public struct CueInfo
	{
		public int id;
		public string name;
		/// <summary>Milliseconds; -1 plays until stopped.</summary>
		public long length;
	}
}

/// <summary>The cue list of one loaded ACB file: names and ids from its CueNameTable, lengths from its CueTable.</summary>
public class CriAtomExAcb
{
	readonly CriAtomEx.CueInfo[] m_cues;

	internal CriAtomExAcb(CriAtomEx.CueInfo[] _cues) { m_cues = _cues; }

	/// <summary>A missing or unreadable file loads no ACB.</summary>
	internal static CriAtomExAcb LoadAcbFile(string _path)
	{
		if (!File.Exists(_path)) return null;
		try
		{
			UtfTable header = UtfTable.Read(File.ReadAllBytes(_path), 0);
			UtfTable names = header.Get(0, "CueNameTable") as UtfTable;
			UtfTable cues = header.Get(0, "CueTable") as UtfTable;
			var list = new List<CriAtomEx.CueInfo>();
			for (int i = 0; names != null && i < names.RowCount; i++)
			{
				int index = Convert.ToInt32(names.Get(i, "CueIndex"));
				CriAtomEx.CueInfo info = new CriAtomEx.CueInfo();
				info.name = (string)names.Get(i, "CueName");
				info.id = cues != null ? Convert.ToInt32(cues.Get(index, "CueId") ?? index) : index;
				long length = cues != null ? Convert.ToInt64(cues.Get(index, "Length") ?? 0L) : 0L;
				// An all-ones length marks a cue that loops until stopped.
				info.length = length == 0xFFFFFFFFL ? -1 : length;
				list.Add(info);
			}
			return new CriAtomExAcb(list.ToArray());
		}
		catch (Exception e)
		{
			if (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) return null;
			throw;
		}
	}

	public CriAtomEx.CueInfo[] GetCueInfoList() { return (CriAtomEx.CueInfo[])m_cues.Clone(); }

	internal bool GetCueInfo(string _name, out CriAtomEx.CueInfo _info)
	{
		foreach (CriAtomEx.CueInfo c in m_cues)
		{
			if (c.name == _name) { _info = c; return true; }
		}
		_info = default(CriAtomEx.CueInfo);
		return false;
	}
}

public class CriAtomCueSheet
{
	public string name;
	public CriAtomExAcb acb;
}

public class CriAtom : MonoBehaviour
{
	static readonly Dictionary<string, CriAtomCueSheet> s_cue_sheets = new Dictionary<string, CriAtomCueSheet>();
	static readonly Dictionary<int, float> s_category_volumes = new Dictionary<int, float>();

	/// <summary>Relative paths are taken under the streaming assets folder.</summary>
	public static CriAtomCueSheet AddCueSheet(string _name, string _acb_file, string _awb_file)
	{
		CriAtomCueSheet sheet = new CriAtomCueSheet();
		sheet.name = _name;
		sheet.acb = CriAtomExAcb.LoadAcbFile(Path.Combine(Application.streamingAssetsPath, _acb_file));
		s_cue_sheets[_name] = sheet;
		return sheet;
	}

	public static void RemoveCueSheet(string _name)
	{
		if (_name != null) s_cue_sheets.Remove(_name);
	}

	public static CriAtomExAcb GetAcb(string _name)
	{
		CriAtomCueSheet sheet;
		return _name != null && s_cue_sheets.TryGetValue(_name, out sheet) ? sheet.acb : null;
	}

	public static void SetCategoryVolume(int _index, float _volume) { s_category_volumes[_index] = _volume; }
}

/// <summary>One started cue; the struct handed out refers to it, so copies see the same state.</summary>
internal class CriAtomPlaybackState
{
	internal CriAtomSource.Status status = CriAtomSource.Status.Prep;
	internal bool paused;
	internal float elapsed_ms;
	internal long length_ms;
}

public struct CriAtomExPlayback
{
	readonly CriAtomPlaybackState m_state;

	internal CriAtomExPlayback(CriAtomPlaybackState _state) { m_state = _state; }

	public void Stop() { if (m_state != null) m_state.status = CriAtomSource.Status.Stop; }
	public void Pause() { if (m_state != null) m_state.paused = true; }
	public void Resume(CriAtomEx.ResumeMode _mode) { if (m_state != null) m_state.paused = false; }
	public bool IsPaused() { return m_state != null && m_state.paused; }
}

public class CriAtomSource : MonoBehaviour
{
	public enum Status { Stop, Prep, Playing, PlayEnd, Error }

	public string cueSheet;
	public string cueName;
	public float volume = 1f;
	public float pitch;
	/// <summary>Milliseconds into the cue where the next Play starts.</summary>
	public long startTime;
	/// <summary>AISAC control values by control id.</summary>
	public float[] aisac = new float[16];

	CriAtomPlaybackState m_playback;

	public Status status { get { return m_playback != null ? m_playback.status : Status.Stop; } }

	public void Start() { }

	public CriAtomExPlayback Play()
	{
		if (m_playback != null && m_playback.status != Status.PlayEnd) m_playback.status = Status.Stop;
		m_playback = new CriAtomPlaybackState();
		CriAtomExAcb acb = CriAtom.GetAcb(cueSheet);
		CriAtomEx.CueInfo info;
		if (acb == null || !acb.GetCueInfo(cueName, out info))
		{
			m_playback.status = Status.Error;
		}
		else
		{
			m_playback.length_ms = info.length;
			m_playback.elapsed_ms = startTime;
		}
		return new CriAtomExPlayback(m_playback);
	}

	public float GetAisac(uint _control_id) { return _control_id < aisac.Length ? aisac[_control_id] : 0f; }
	public void SetAisac(uint _control_id, float _value) { if (_control_id < aisac.Length) aisac[_control_id] = _value; }

	/// <summary>Nothing is heard, so there is no 3D position to hand on.</summary>
	public void LateUpdate() { }

	void Update()
	{
		CriAtomPlaybackState pb = m_playback;
		if (pb == null || pb.paused) return;
		if (pb.status == Status.Prep)
		{
			pb.status = Status.Playing;
		}
		else if (pb.status == Status.Playing)
		{
			pb.elapsed_ms += Time.deltaTime * 1000f;
			if (0 <= pb.length_ms && pb.length_ms <= pb.elapsed_ms) pb.status = Status.PlayEnd;
		}
	}
}

/// <summary>AISAC control ids of the game's battle BGM: one of them at 1 picks the boss's HP stage.</summary>
public enum AISAC : uint
{
	BTL_BGM_HP_HAGE = 0x0a,
	BTL_BGM_HP_TAIHEN = 0x0b,
	BTL_BGM_HP_PINCH = 0x0c,
}
