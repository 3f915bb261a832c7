/*
 * Holds the game's flag tables in fixed-size Crypt arrays addressed by index: global bits, global
 * ints, global times and local bits. Each string-id or CRC accessor resolves its index through
 * GameDataManager.FlagConfig and then hands off to one range-checked by-index getter or setter.
 * UpdateLocalFlag recomputes the local bits from config conditions and queues a
 * ReservedUnlockMessage for flags that turn on. The Show methods later open those windows and
 * empty the queue. Save and Load write the three global tables through SaveData's nested base
 * tags, keyed by flag CRC. The global bit table can also round-trip as a Base64 string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GDDFlagStatus : IGDDFlagStatus
{
	/// <summary>
	/// A queued unlock notice that keeps the window type, parameters and text until one of the Show
	/// methods displays it.
	/// </summary>
	public class ReservedUnlockMessage
	{
		public MenuCommonUI.WindowType	m_win_type;
		public MenuCommonUI.WindowParam m_param;
		public string m_msg_text;

		/// <summary>
		/// The first coroutine step runs right here, so with no menu fade active the window opens
		/// during this call; otherwise GameManager resumes the wait each frame.
		/// </summary>
		public void ShowWindow()
		{
			IEnumerator e = this._ShowWindow();
			e.MoveNext();
			GameManager.Instance.StartCoroutine(e);
		}

		IEnumerator _ShowWindow()
		{
			// Waits out a running fade or a faded-out screen so the window does not open
			// underneath it.
			while(MenuFade.IsPlaying() || MenuFade.IsFadeOut())
			{
				yield return null;
			}

			if(m_param == null)
			{
				m_param = new MenuCommonUI.WindowParam();
			}

			// Replaces any on_show_window callback already in m_param; the sound that plays
			// depends on whether the window type is UnLock.
			m_param.on_show_window = (x)=>
			{
				int sound_no = 20214;

				if(m_win_type == MenuCommonUI.WindowType.UnLock)
				{
					sound_no = 30230;
				}

				SoundManager.Play(SND_TYP.SND_TYP_SE, sound_no);
			};
			
			MenuCommonUI.ShowWindow(m_win_type, m_msg_text, m_param);
		}
	}

	/// <summary>
	/// Table sizes; every by-index accessor rejects indices at or above its table's limit.
	/// </summary>
	public	const	int	GLOBAL_BIT_MAX = 512;
	public	const	int	GLOBAL_INT_MAX = 256;
	public	const	int	GLOBAL_TIME_MAX = 64;
	public	const	int	LOCAL_BIT_MAX = 512;

	/// <summary>
	/// Backing storage for the four tables; the m_ properties below return these same instances.
	/// </summary>
	Crypt.cArray<Crypt.cbool, bool>		c_global_bit_flag = new Crypt.cArray<Crypt.cbool, bool>(GLOBAL_BIT_MAX);
	Crypt.cArray<Crypt.cint, int>		c_global_int_flag = new Crypt.cArray<Crypt.cint, int>(GLOBAL_INT_MAX);
	Crypt.cArray<Crypt.clong, long>		c_global_time_flag = new Crypt.cArray<Crypt.clong, long>(GLOBAL_TIME_MAX);
	Crypt.cArray<Crypt.cbool, bool>		c_local_bit_flag = new Crypt.cArray<Crypt.cbool, bool>(LOCAL_BIT_MAX);

	List<ReservedUnlockMessage> m_reserved_unlock_message_list = new List<ReservedUnlockMessage>();

	Crypt.cArray<Crypt.cbool, bool>	m_global_bit_flag
	{ get { return c_global_bit_flag; } }

	Crypt.cArray<Crypt.cint, int>	m_global_int_flag
	{ get { return c_global_int_flag; } }

	Crypt.cArray<Crypt.clong, long>	m_global_time_flag
	{ get { return c_global_time_flag; } }

	Crypt.cArray<Crypt.cbool, bool>	m_local_bit_flag
	{ get { return c_local_bit_flag; } }

	/// <summary>
	/// Packs the global bits into bytes with BitArray, which puts bit i into byte i/8 at bit
	/// position i%8, then Base64-encodes the bytes; 512 bits give 64 bytes and an 88-character
	/// string.
	/// </summary>
	public string EncodeServerDataGlobalBitFlag()
	{
		string ret_str = string.Empty;

		System.Collections.BitArray bits = new System.Collections.BitArray(m_global_bit_flag.Length);
		for(int i = 0; i < m_global_bit_flag.Length; i++)
		{
			bits[i] = m_global_bit_flag[i];
		}

		// Rounds up to whole bytes: 512 bits give 64, and 10 bits would give 2.
		int byte_cnt = bits.Count / 8 + (bits.Count % 8 > 0 ? 1 : 0);
		byte[] convert_byte = new byte[byte_cnt];
		bits.CopyTo(convert_byte, 0);

		ret_str = System.Convert.ToBase64String(convert_byte);

		return ret_str;
	}

	/// <summary>
	/// Reverses the encoding by writing bit i of the decoded bytes to global bit i; bits beyond the
	/// decoded length keep their current values.
	/// </summary>
	public void	DecodeServerDataGlobalBitFlag(string _str)
	{
		byte[] buf_decoded = System.Convert.FromBase64String(_str);

		// An empty string decodes to zero bytes and leaves every flag unchanged; text that is not
		// valid Base64 makes FromBase64String throw before this check.
		if(buf_decoded == null || buf_decoded.Length <= 0)
		{
			return;
		}

		System.Collections.BitArray bits = new System.Collections.BitArray(buf_decoded);

		for(int i = 0; i < bits.Count; i++)
		{
			m_global_bit_flag[i] = bits[i];
		}
	}

	public void	AddReservedUnlockMessage(ReservedUnlockMessage _msg)
	{
		m_reserved_unlock_message_list.Add(_msg);
	}

	/// <summary>
	/// The string and CRC overloads both resolve the index through FlagConfig and then defer to the
	/// by-index getter.
	/// </summary>
	public bool	GetGlobalBitFlag(string _id, bool _def_value = false)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, _id);

		return GetGlobalBitFlagByIndex(idx, _def_value);
	}

	public bool	GetGlobalBitFlagByCRC(uint _id_crc, bool _def_value = false)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, _id_crc);

		return GetGlobalBitFlagByIndex(idx, _def_value);
	}

	public bool	GetGlobalBitFlagByIndex(int _index, bool _def_value = false)
	{
		// Any index outside 0..511 returns the default instead of throwing; this includes the
		// negative search results that GetBitFlag treats as not found.
		if(_index < 0 || _index >= GLOBAL_BIT_MAX)
		{
			return _def_value;
		}

		return m_global_bit_flag[_index];
	}

	public void	SetGlobalBitFlag(string _id, bool _value)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, _id);
		SetGlobalBitFlagByIndex(idx, _value);
	}

	public void	SetGlobalBitFlagByCRC(uint _id_crc, bool _value)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, _id_crc);
		SetGlobalBitFlagByIndex(idx, _value);
	}

	/// <summary>
	/// Out-of-range indices are ignored, so setting an id whose search fails changes nothing.
	/// </summary>
	public void	SetGlobalBitFlagByIndex(int _index, bool _value)
	{
		if(_index < 0 || _index >= GLOBAL_BIT_MAX)
		{
			return;
		}

		m_global_bit_flag[_index] = _value;
	}

	public int	GetGlobalIntFlag(string _id, int _def_value = 0)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.GLOBAL_INT, _id);

		return GetGlobalIntFlagByIndex(idx, _def_value);
	}

	public int	GetGlobalIntFlagByCRC(uint _id_crc, int _def_value = 0)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.GLOBAL_INT, _id_crc);
		return GetGlobalIntFlagByIndex(idx, _def_value);
	}

	public int	GetGlobalIntFlagByIndex(int _index, int _def_value = 0)
	{
		if(_index < 0 || _index >= GLOBAL_INT_MAX)
		{
			return _def_value;
		}

		return m_global_int_flag[_index];
	}

	public void	SetGlobalIntFlag(string _id, int _value)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.GLOBAL_INT, _id);

		SetGlobalIntFlagByIndex(idx, _value);
	}

	public void	SetGlobalIntFlagByCRC(uint _id_crc, int _value)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.GLOBAL_INT, _id_crc);

		SetGlobalIntFlagByIndex(idx, _value);
	}

	public void	SetGlobalIntFlagByIndex(int _index, int _value)
	{
		if(_index < 0 || _index >= GLOBAL_INT_MAX)
		{
			return;
		}

		m_global_int_flag[_index] = _value;
	}

	public DateTime	GetGlobalTimeFlag(string _id)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.GLOBAL_TIME, _id);

		return GetGlobalTimeFlagByIndex(idx);
	}

	public DateTime GetGlobalTimeFlagByCRC(uint _id_crc)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.GLOBAL_TIME, _id_crc);

		return GetGlobalTimeFlagByIndex(idx);
	}

	/// <summary>
	/// Time flags are stored as DateTime.ToBinary longs; an out-of-range index gives
	/// DateTime.MinValue, which equals default(DateTime), the value Save treats as unset.
	/// </summary>
	public DateTime	GetGlobalTimeFlagByIndex(int _index)
	{
		if(_index < 0 || _index >= GLOBAL_TIME_MAX)
		{
			return System.DateTime.MinValue;
		}

		return System.DateTime.FromBinary(m_global_time_flag[_index]);
	}

	public void	SetGlobalTimeFlag(string _id, DateTime _value)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.GLOBAL_TIME, _id);

		SetGlobalTimeFlagByIndex(idx, _value);
	}
	
	public void	SetGlobalTimeFlagByCRC(uint _id_crc, DateTime _value)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.GLOBAL_TIME, _id_crc);

		SetGlobalTimeFlagByIndex(idx, _value);
	}

	public void	SetGlobalTimeFlagByIndex(int _index, DateTime _value)
	{
		if(_index < 0 || _index >= GLOBAL_TIME_MAX)
		{
			return;
		}

		// ToBinary keeps the DateTimeKind along with the ticks, so FromBinary restores the same
		// kind.
		m_global_time_flag[_index] = _value.ToBinary();
	}

	public bool	GetLocalBitFlag(string _id, bool _def_value = false)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, _id);

		return GetLocalBitFlagByIndex(idx, _def_value);
	}

	public bool	GetLocalBitFlagByCRC(uint _id_crc,  bool _def_value = false)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, _id_crc);

		return GetLocalBitFlagByIndex(idx, _def_value);
	}

	public bool	GetLocalBitFlagByIndex(int _index, bool _def_value = false)
	{
		if(_index < 0 || _index >= LOCAL_BIT_MAX)
		{
			return _def_value;
		}

		return m_local_bit_flag[_index];
	}

	public void	SetLocalBitFlag(string _id, bool _value)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, _id);
		SetLocalBitFlagByIndex(idx, _value);
	}

	public void	SetLocalBitFlagByCRC(uint _id_crc, bool _value)
	{
		int idx = GameDataManager.FlagConfig.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, _id_crc);
		SetLocalBitFlagByIndex(idx, _value);
	}

	public void	SetLocalBitFlagByIndex(int _index, bool _value)
	{
		if(_index < 0 || _index >= LOCAL_BIT_MAX)
		{
			return;
		}

		m_local_bit_flag[_index] = _value;
	}

	/// <summary>
	/// Recomputes every local bit from its config entry and queues an unlock message for each bit
	/// that goes from false to true. With _is_first_update set, the values are still written but
	/// nothing is queued.
	/// </summary>
	public void	UpdateLocalFlag(bool _is_first_update = false)
	{
		Debug.Log("ローカルフラグ更新");

		GDSFlagConfig flag_config = GameDataManager.FlagConfig;

		GDSFlagConfig.FlagInfo[] array = null;

		//	ローカルbitフラグの更新
		array = flag_config.LocalBitFlagList;

		foreach(GDSFlagConfig.FlagInfo info in array)
		{
			if(info == null || info.local_info == null)
			{
				continue;
			}

			// The config value is inverted when its condition fails: val 1 with the condition met
			// gives true, val 1 with it unmet gives false, and val 0 with it unmet gives true.
			bool value = (info.local_info.val != 0);

			if(!info.local_info.CheckCond())
			{
				//	反転
				value = !value;
			}

			// Read before the write so that the false-to-true transition can be detected.
			bool prev = GetLocalBitFlagByIndex(info.index);

			SetLocalBitFlagByIndex(info.index, value);

			if(!_is_first_update && !prev && value)
			{
				Debug.Log("Enable Flag:" + info.id);

				string msg = string.Empty;

				MenuCommonUI.WindowType win_type = MenuCommonUI.WindowType.UnLock;

				MenuCommonUI.WindowParam param = GDSFlagConfig.BuildUnlockMessage(info.local_info.message.unlock_message_type, info.local_info.message.param_array, ref msg, ref win_type);

				// When BuildUnlockMessage returns no parameters, the flag stays set but no message
				// is queued.
				if(param == null)
				{
					continue;
				}

				ReservedUnlockMessage ruum = new ReservedUnlockMessage();
				ruum.m_win_type = win_type;
				ruum.m_param = param;
				ruum.m_msg_text = msg;

				m_reserved_unlock_message_list.Add(ruum);
			}

		}
	}

	/// <summary>
	/// Opens every queued window at once, empties the queue immediately, and returns true if at
	/// least one message was queued; each window's coroutine keeps its own message object.
	/// </summary>
	public bool	ShowReservedUnlockMessage()
	{
		bool ret = false;

		foreach(ReservedUnlockMessage msg in m_reserved_unlock_message_list)
		{
			ret = true;

			msg.ShowWindow();
		}


		m_reserved_unlock_message_list.Clear();

		return ret;
	}

	/// <summary>
	/// Works like the method above, but waits until MenuCommonUI no longer reports a window showing
	/// before it empties the queue.
	/// </summary>
	public IEnumerator	ShowReservedUnlockMessage_Coroutine()
	{
		foreach(ReservedUnlockMessage msg in m_reserved_unlock_message_list)
		{
			msg.ShowWindow();
		}

		while(MenuCommonUI.IsShowing)
		{
			yield return null;
		}

		m_reserved_unlock_message_list.Clear();
	}

	public bool	IsReservedUnlockMessage()
	{
		bool ret = false;

		if(m_reserved_unlock_message_list != null)
		{
			ret = (m_reserved_unlock_message_list.Count > 0);			
		}

		return ret;
	}

	/// <summary>
	/// Searches the local table first, so an id present in both tables resolves to the local flag;
	/// the global table is tried only when the local search gives a negative index.
	/// </summary>
	public bool	GetBitFlag(string _id, bool _def_value = false)
	{
		GDSFlagConfig flag_config = GameDataManager.FlagConfig;

		//	Local 検索
		int idx = flag_config.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, _id);

		if(idx >= 0)
		{
			return GetLocalBitFlagByIndex(idx, _def_value);
		}

		//	Global 検索
		idx = flag_config.SearchFlagIndex(GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, _id);

		return GetGlobalBitFlagByIndex(idx, _def_value);
	}

	public bool	GetBitFlagByCRC(uint _id_crc, bool _def_value = false)
	{
		GDSFlagConfig flag_config = GameDataManager.FlagConfig;

		//	Local 検索
		int idx = flag_config.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.LOCAL_BIT, _id_crc);

		if(idx >= 0)
		{
			return GetLocalBitFlagByIndex(idx, _def_value);
		}

		//	Global 検索
		idx = flag_config.SearchFlagIndexByCRC(GDSFlagConfig.FLAG_TYPE.GLOBAL_BIT, _id_crc);

		return GetGlobalBitFlagByIndex(idx, _def_value);
	}

	//	次にログインしたときのフラグ状態にするために、次回のログイン時刻を求める
	public static System.DateTime ToNextLoginTime(System.DateTime _date_time, int _login_hour = 4)
	{
		return Common.Utility.ToNextLoginTime(_date_time, _login_hour);
	}

	/// <summary>
	/// Writes only the global tables, and only entries with a non-default value (true, nonzero, or
	/// a time other than default). Each entry is saved as its CRC plus its value under a running
	/// counter, with the total in [Length]; local bits are not written here.
	/// </summary>
	public void	Save()
	{
		SaveData.PushBaseTag("[Flag]");

		GDSFlagConfig flag_config = GameDataManager.FlagConfig;

		GDSFlagConfig.FlagInfo[] array = null;

		int cnt = 0;

		// Base tags are pushed and popped in pairs; each section pops back to [Flag] before the
		// next section is pushed.
		SaveData.PushBaseTag("[Flag][GlobalBit]");

		array = flag_config.GlobalBitFlagList;
		cnt = 0;

		foreach(GDSFlagConfig.FlagInfo info in array)
		{
			bool value = GetGlobalBitFlagByIndex(info.index);

			if(false == value)
			{
				continue;
			}

			SaveData.SaveValueUInt("[" + cnt + "][Name]", info.id_crc);
			SaveData.SaveValueBool("[" + cnt + "][Val]",  value);

			cnt++;
		}

		SaveData.SaveValueInt("[Length]",	 cnt);

		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Flag][GlobalInt]");

		array = flag_config.GlobalIntFlagList;
		cnt = 0;

		foreach(GDSFlagConfig.FlagInfo info in array)
		{
			int value = GetGlobalIntFlagByIndex(info.index);

			if(0 == value)
			{
				continue;
			}

			SaveData.SaveValueUInt("[" + cnt + "][Name]", info.id_crc);
			SaveData.SaveValueInt("[" + cnt + "][Val]",  value);

			cnt++;
		}

		SaveData.SaveValueInt("[Length]",	 cnt);

		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Flag][GlobalTime]");

		array = flag_config.GlobalTimeFlagList;
		cnt = 0;

		foreach(GDSFlagConfig.FlagInfo info in array)
		{
			DateTime value = GetGlobalTimeFlagByIndex(info.index);

			if(value == default(DateTime))
			{
				continue;
			}

			long longval = value.ToBinary();

			SaveData.SaveValueUInt("[" + cnt + "][Name]", info.id_crc);
			// The 64-bit binary form is split into two uints: for longval 0x0000000180000000, H is
			// 1 and L is 0x80000000.
			SaveData.SaveValueUInt("[" + cnt + "][Val][H]",	 (uint)(longval >> 32));
			SaveData.SaveValueUInt("[" + cnt + "][Val][L]",	 (uint)(longval));

			cnt++;
		}

		SaveData.SaveValueInt("[Length]",	 cnt);

		SaveData.PopBaseTag();

		SaveData.PopBaseTag();
	}

	/// <summary>
	/// Applies saved entries by CRC, so each value lands at the index the current config assigns.
	/// Flags missing from the save, including those that were false or zero, are left as they are,
	/// and _version is not read.
	/// </summary>
	public void	Load(string _version)
	{
		SaveData.PushBaseTag("[Flag]");

		int cnt = 0;

		SaveData.PushBaseTag("[Flag][GlobalBit]");

		cnt = SaveData.LoadValueInt("[Length]");

		for(int i = 0; i < cnt; i++)
		{
			uint idcrc = SaveData.LoadValueUInt("[" + i + "][Name]");
			bool value = SaveData.LoadValueBool("[" + i + "][Val]");

			SetGlobalBitFlagByCRC(idcrc, value);
		}

		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Flag][GlobalInt]");

		cnt = SaveData.LoadValueInt("[Length]");

		for(int i = 0; i < cnt; i++)
		{
			uint idcrc = SaveData.LoadValueUInt("[" + i + "][Name]");
			int value = SaveData.LoadValueInt("[" + i + "][Val]");

			SetGlobalIntFlagByCRC(idcrc, value);
		}

		SaveData.PopBaseTag();

		SaveData.PushBaseTag("[Flag][GlobalTime]");

		cnt = SaveData.LoadValueInt("[Length]");

		for(int i = 0; i < cnt; i++)
		{
			uint idcrc = SaveData.LoadValueUInt("[" + i + "][Name]");
			uint upper	 = SaveData.LoadValueUInt("[" + i + "][Val][H]");
			uint lower	 = SaveData.LoadValueUInt("[" + i + "][Val][L]");

			// lower is a uint, so it widens to a non-negative long and the sum rebuilds the exact
			// value: 1<<32 plus 0x80000000 gives 0x0000000180000000 again.
			long longval = ((long)upper << 32) + lower;

			SetGlobalTimeFlagByCRC(idcrc, System.DateTime.FromBinary(longval));
		}

		SaveData.PopBaseTag();

		SaveData.PopBaseTag();
	}

}
