/*
 * Stores save values through PreviewLabs.PlayerPrefs under keys built from the current base tag
 * followed by the caller's tag, and reads them back the same way. Scalars map to one key each.
 * Int, uint, float and string arrays write a "[LENGTH]" key plus one key per element. Bool, sbyte,
 * byte, short and ushort arrays are bit-packed several to a 32-bit int by _SetIntArray and
 * unpacked by _GetIntArray. Save type, mask, flush, clear and build-fail state pass straight
 * through to PlayerPrefs. A read must use the same base tag and the same getter family as its
 * write, or the keys and packing will not line up.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class SaveValuePlayerPrefsPreview : ISaveValue
{
	/// <summary>
	/// Holds the tag that was current before each PushBaseTag. Each PopBaseTag needs a matching
	/// push, since Stack&lt;T&gt;.Pop throws on an empty stack.
	/// </summary>
	private Stack<string>	m_base_tag_stack = new Stack<string>();
	/// <summary>
	/// Joined directly in front of every key with no separator, so base tag "A_" and tag "HP" give
	/// the key "A_HP".
	/// </summary>
	private string			m_base_tag = string.Empty;
	
	/// <summary>
	/// Reused to build element keys; each use clears it first by setting Length to 0.
	/// </summary>
	private StringBuilder	m_sb = new StringBuilder();
	
	public SaveValuePlayerPrefsPreview()
	{
	}
	/// <summary>
	/// The previous tag is stacked, and Pop restores it.
	/// </summary>
	public void PushBaseTag(string _base_tag)
	{
		m_base_tag_stack.Push(m_base_tag);
		
		m_base_tag = _base_tag;
	}
	public void PopBaseTag()
	{
		m_base_tag = m_base_tag_stack.Pop();
	}
	
	public void ResetBaseTag()
	{
		// Drops all pushed tags at once, so earlier pushes need no matching pops after a reset.
		m_base_tag_stack.Clear();
		m_base_tag = string.Empty;
	}
	public void PrepareLoad()
	{
	}
	public void BeginSave( bool _use_pp )
	{
		// OR-assignment: a true argument turns the PlayerPrefs flag on, but false leaves it as it
		// was, so this method never turns it off.
		PlayerPrefs.IsUsePPBaseTag |= _use_pp;
	}
	public void EndSave()
	{
	}
	public void Flush()
	{
		PlayerPrefs.Flush();
	}
	
	public void DeleteAll()
	{
		PlayerPrefs.DeleteAll();
	}
	public void SetSaveType(SaveData.SaveType _type)
	{
		PlayerPrefs.SetSaveType(_type);
	}
	public SaveData.SaveType GetSaveType()
	{
		return PlayerPrefs.GetSaveType();
	}
	
	public void SetSaveMask(SaveData.SaveMask _mask)
	{
		PlayerPrefs.SetSaveMask(_mask);
	}
	public SaveData.SaveMask GetSaveMask()
	{
		return PlayerPrefs.GetSaveMask();
	}
	
	public void EditSaveMask(SaveData.SaveType _type, SaveData.SaveMask _mask, bool _enable)
	{
		PlayerPrefs.EditSaveMask(_type, _mask, _enable);
	}
	public bool IsEnableSaveMask(SaveData.SaveType _type, SaveData.SaveMask _mask)
	{
		return PlayerPrefs.IsEnableSaveMask(_type, _mask);
	}
	
	public void Clear(SaveData.SaveType _type, bool _save)
	{
		PlayerPrefs.Clear(_type, _save);
	}
	
	public bool IsBuildFail()
	{
		return PlayerPrefs.IsBuildFail;
	}
	public void ResetBuildFail()
	{
		PlayerPrefs.IsBuildFail = false;
	}
	
	public bool SaveDataFileExist(SaveData.SaveType _type)
	{
		return PlayerPrefs.SaveDataFileExist(_type);
	}
	
	///////////////////////////////////////////////////////////////////////////////////
	
	public void SetInt(string _tag, int _value)
	{
		PlayerPrefs.SetInt(m_base_tag+_tag, _value);
	}
	public void SetFloat(string _tag, float _value)
	{
		PlayerPrefs.SetFloat(m_base_tag+_tag, _value);
	}
	public void SetString(string _tag, string _value)
	{
		PlayerPrefs.SetString(m_base_tag+_tag, _value);
	}
	
	public void SetBoolArray(string _tag, bool[] _value)
	{
		// Booleans take 1 bit each, so 32 of them fit in one stored int.
		_SetIntArray(_tag, _value, 1, (v) => { return v ? 1 : 0; });
	}
	public void SetSByteArray(string _tag, sbyte[] _value)
	{
		// sbyte -1 becomes int -1. The 0xFF mask in _SetIntArray keeps its low 8 bits (255), and
		// the (sbyte) cast on load turns 255 back into -1.
		_SetIntArray(_tag, _value, 8, (v) => { return v; });
	}
	public void SetByteArray(string _tag, byte[] _value)
	{
		_SetIntArray(_tag, _value, 8, (v) => { return v; });
	}
	public void SetShortArray(string _tag, short[] _value)
	{
		_SetIntArray(_tag, _value, 16, (v) => { return v; });
	}
	public void SetUShortArray(string _tag, ushort[] _value)
	{
		_SetIntArray(_tag, _value, 16, (v) => { return v; });
	}
	public void SetIntArray(string _tag, int[] _value)
	{
		// The length key holds the element count. An empty array stores 0, and GetIntArray then
		// returns null rather than an empty array.
		PlayerPrefs.SetInt(m_base_tag+_tag+"[LENGTH]", _value.Length);
		for(int ii = 0; ii < _value.Length; ++ii){
			m_sb.Length = 0;
			m_sb.Append(m_base_tag).Append(_tag).Append("[").Append(ii.ToString()).Append("]");
			PlayerPrefs.SetInt(m_sb.ToString(), _value[ii]);
		}
	}
	public void SetUIntArray(string _tag, uint[] _value)
	{
		PlayerPrefs.SetInt(m_base_tag+_tag+"[LENGTH]", _value.Length);
		for(int ii = 0; ii < _value.Length; ++ii){
			m_sb.Length = 0;
			m_sb.Append(m_base_tag).Append(_tag).Append("[").Append(ii.ToString()).Append("]");
			// The unchecked cast keeps the bit pattern, so 4294967295 is stored as -1 and
			// GetUIntArray's (uint) cast restores it.
			PlayerPrefs.SetInt(m_sb.ToString(), (int)_value[ii]);
		}
	}
	public void SetFloatArray(string _tag, float[] _value)
	{
		PlayerPrefs.SetInt(m_base_tag+_tag+"[LENGTH]", _value.Length);
		for(int ii = 0; ii < _value.Length; ++ii){
			m_sb.Length = 0;
			m_sb.Append(m_base_tag).Append(_tag).Append("[").Append(ii.ToString()).Append("]");
			PlayerPrefs.SetFloat(m_sb.ToString(), _value[ii]);
		}
	}
	public void SetStringArray(string _tag, string[] _value)
	{
		PlayerPrefs.SetInt(m_base_tag+_tag+"[LENGTH]", _value.Length);
		for(int ii = 0; ii < _value.Length; ++ii){
			m_sb.Length = 0;
			m_sb.Append(m_base_tag).Append(_tag).Append("[").Append(ii.ToString()).Append("]");
			PlayerPrefs.SetString(m_sb.ToString(), _value[ii]);
		}
	}
	
	private delegate int TVal2Int<TVal>(TVal _val);
	private void
	_SetIntArray<TVal>(
		string			_tag,
		TVal[]			_value,
		int				_bit_size,
		TVal2Int<TVal>	_conv_func
	)
	{
		// Stores the element count, not the number of packed keys, because the reader derives the
		// key indices from it.
		PlayerPrefs.SetInt(m_base_tag+_tag+"[LENGTH]", _value.Length);
		// Values per int are 32/1 = 32, 32/8 = 4 and 32/16 = 2; mask_val is then 1, 255 or 65535.
		int save_val = 32 / _bit_size;
		int mask_val = (int)Mathf.Pow(2.0f, _bit_size) - 1;
		int chunk_num = 0;
		int cnt = 0;
		int tmp = 0;
		for(int ii = 0; ii < _value.Length; ++ii){
			// Each value is masked to _bit_size bits and placed at bit offset chunk_num*_bit_size.
			// Because chunk_num stays below save_val, the offset never passes 31. Example: bytes
			// {1,2,3,4} produce key [0] = 0x04030201.
			tmp |= (_conv_func(_value[ii]) & mask_val) << ((chunk_num * _bit_size) & 0x1F);
			chunk_num += 1;
			if(chunk_num >= save_val){
				m_sb.Length = 0;
				m_sb.Append(m_base_tag).Append(_tag).Append("[").Append(cnt.ToString()).Append("]");
				PlayerPrefs.SetInt(m_sb.ToString(), tmp);
				cnt += 1;
				chunk_num = 0;
				tmp = 0;
			}
		}
		// Stores the partly filled last int. Ten bytes give keys [0], [1] and [2], and the last
		// holds only two bytes in its low 16 bits.
		if(chunk_num > 0){
			m_sb.Length = 0;
			m_sb.Append(m_base_tag).Append(_tag).Append("[").Append(cnt.ToString()).Append("]");
			PlayerPrefs.SetInt(m_sb.ToString(), tmp);
		}
	}

	//////////////////////////////////////////////////////////////////////////

	public int GetInt(string _tag)
	{
		// A missing key yields 0, so an absent entry and a zero-valued entry read the same.
		return PlayerPrefs.GetInt(m_base_tag+_tag, 0);
	}
	public float GetFloat(string _tag)
	{
		return PlayerPrefs.GetFloat(m_base_tag+_tag, 0.0f);
	}
	public string GetString(string _tag)
	{
		return PlayerPrefs.GetString(m_base_tag+_tag, string.Empty);
	}
	
	public bool[] GetBoolArray(string _tag)
	{
		return _GetIntArray(_tag, 1, (v) => { return (v == 0) ? false : true; });
	}
	public sbyte[] GetSByteArray(string _tag)
	{
		return _GetIntArray(_tag, 8, (v) => { return (sbyte)v; });
	}
	public byte[] GetByteArray(string _tag)
	{
		return _GetIntArray(_tag, 8, (v) => { return (byte)v; });
	}
	public short[] GetShortArray(string _tag)
	{
		return _GetIntArray(_tag, 16, (v) => { return (short)v; });
	}
	public ushort[] GetUShortArray(string _tag)
	{
		return _GetIntArray(_tag, 16, (v) => { return (ushort)v; });
	}
	public int[] GetIntArray(string _tag)
	{
		int length = PlayerPrefs.GetInt(m_base_tag+_tag+"[LENGTH]");
		if(length <= 0) return null;
		int[] ret = new int[length];
		for(int ii = 0; ii < length; ++ii){
			ret[ii] = PlayerPrefs.GetInt(m_base_tag+_tag+"["+ii.ToString()+"]");
		}
		return ret;
	}
	public uint[] GetUIntArray(string _tag)
	{
		int length = PlayerPrefs.GetInt(m_base_tag+_tag+"[LENGTH]");
		if(length <= 0) return null;
		uint[] ret = new uint[length];
		for(int ii = 0; ii < length; ++ii){
			ret[ii] = (uint)PlayerPrefs.GetInt(m_base_tag+_tag+"["+ii.ToString()+"]");
		}
		return ret;
	}
	public float[] GetFloatArray(string _tag)
	{
		int length = PlayerPrefs.GetInt(m_base_tag+_tag+"[LENGTH]");
		if(length <= 0) return null;
		float[] ret = new float[length];
		for(int ii = 0; ii < length; ++ii){
			ret[ii] = PlayerPrefs.GetFloat(m_base_tag+_tag+"["+ii.ToString()+"]");
		}
		return ret;
	}
	public string[] GetStringArray(string _tag)
	{
		int length = PlayerPrefs.GetInt(m_base_tag+_tag+"[LENGTH]");
		if(length <= 0) return null;
		string[] ret = new string[length];
		for(int ii = 0; ii < length; ++ii){
			ret[ii] = PlayerPrefs.GetString(m_base_tag+_tag+"["+ii.ToString()+"]");
		}
		return ret;
	}
	
	private delegate TVal Int2TVal<TVal>(int _val);
	private TVal[]
	_GetIntArray<TVal>(
		string			_tag,
		int				_bit_size,
		Int2TVal<TVal>	_conv_func
	)
	{
		int length = PlayerPrefs.GetInt(m_base_tag+_tag+"[LENGTH]");
		if(length <= 0) return null;
		TVal[] ret = new TVal[length];
		int save_val = 32 / _bit_size;
		int mask_val = (int)Mathf.Pow(2.0f, _bit_size) - 1;
		int chunk_num = 0;
		int cnt = 0;
		int tmp = 0;
		for(int ii = 0; ii < length; ++ii){
			// A new packed int is read only at the start of each group of save_val values,
			// mirroring the order used when writing.
			if(chunk_num == 0){
				tmp = PlayerPrefs.GetInt(m_base_tag+_tag+"["+cnt.ToString()+"]");
			}
			// Masking after the arithmetic shift discards the copied sign bits, so the top byte of
			// a negative int still reads as 0..255 before conversion.
			ret[ii] = _conv_func(tmp & mask_val);
			tmp >>= _bit_size;
			chunk_num += 1;
			if(chunk_num >= save_val){
				chunk_num = 0;
				cnt += 1;
			}
		}
		return ret;
	}
}
