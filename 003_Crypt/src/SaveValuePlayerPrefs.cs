/*
 * Implements ISaveValue on top of Unity's PlayerPrefs, prefixing every key with the current base
 * tag, which is kept on a stack. Each scalar maps to one PlayerPrefs key. Each array stores its
 * length under tag[LENGTH] and its data under tag[0], tag[1] and so on; bool, sbyte, byte, short
 * and ushort elements are bit-packed several to an int by _SetIntArray and unpacked by
 * _GetIntArray. The Set calls change PlayerPrefs, and Flush writes the changes out with
 * PlayerPrefs.Save. The type, mask, clear, build and load-preparation members keep no state and
 * either do nothing or return fixed values.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

//-----------------------------------------------
// 
// セーブ値 PlayerPrefs ラップクラス
// 
//-----------------------------------------------
/// <summary>
/// セーブ値 PlayerPrefs ラップクラス
/// </summary>
public class SaveValuePlayerPrefs : ISaveValue
{
    /// <summary>
    /// ベースにするタグの指定
    /// </summary>
    private Stack<string>   m_base_tag_stack = new Stack<string>();
    /// <summary>
    /// This is the current prefix, empty until PushBaseTag. For example, after PushBaseTag("P1_"),
    /// SetInt("Score", 5) writes the key P1_Score.
    /// </summary>
    private string          m_base_tag = string.Empty;

    /// <summary>
    /// destにセーブするとき、タグ名の前に base_tag を付ける。
    /// </summary>
    /// <param name="_base_tag"></param>
    public void PushBaseTag(string _base_tag)
    {
        // The previous prefix is saved, not combined with the new one: pushing B over A gives the
        // prefix B, not AB.
        m_base_tag_stack.Push(m_base_tag);
        m_base_tag = _base_tag;
    }

    /// <summary>
    /// 直前の base_tag を復帰させる
    /// </summary>
    public void PopBaseTag()
    {
        // Stack<T>.Pop throws InvalidOperationException on an empty stack, so each pop needs an
        // earlier push that ResetBaseTag has not cleared.
        m_base_tag = m_base_tag_stack.Pop();
    }

    /// <summary>
    /// ベースを初期化
    /// </summary>
    public void ResetBaseTag()
    {
        m_base_tag_stack.Clear();
        m_base_tag = string.Empty;
    }

    /// <summary>
    /// ロードの準備
    /// </summary>
    public void PrepareLoad()
    {

    }
    
    /// <summary>
    /// 保存開始
    /// </summary>
    /// <param name="_use_pp"></param>
    public void BeginSave(bool _use_pp)
    {
    }

    /// <summary>
    /// 保存終了
    /// </summary>
    public void EndSave()
    {
    }

    /// <summary>
    /// 変更したセーブ情報を確定させて保存
    /// </summary>
    public void Flush()
    {
        // Writes pending PlayerPrefs changes to storage; SaveData calls this from EndSave and
        // Saving.
        PlayerPrefs.Save();
    }
	
	/// <summary>
	/// セーブを全て削除
	/// </summary>
	public void DeleteAll()
	{
		// Removes all PlayerPrefs keys regardless of the base tag.
		PlayerPrefs.DeleteAll();
	}
	
	//-----------------------------------------------
	// セーブ基本
	//-----------------------------------------------
	/// <summary>
	/// セーブするときの種類を指定
	/// </summary>
	/// <param name="_type"></param>
	public void SetSaveType( SaveData.SaveType _type )
	{
	}

	/// <summary>
	/// セーブするときの種類を取得
	/// </summary>
	/// <returns></returns>
	public SaveData.SaveType GetSaveType()
	{
		// Returns a fixed value, because SetSaveType stores nothing.
		return SaveData.SaveType.Common;
	}

    /// <summary>
    /// セーブマスクをセット
    /// </summary>
    /// <param name="_mask"></param>
    public void SetSaveMask(SaveData.SaveMask _mask)
    {

    }

    /// <summary>
    /// セーブマスクを取得
    /// </summary>
    /// <returns></returns>
    public SaveData.SaveMask GetSaveMask()
    {
        // Reports Always whatever SetSaveMask received.
        return SaveData.SaveMask.Always;
    }

    /// <summary>
    /// 指定タイプのマスクを編集
    /// </summary>
    /// <param name="_type"></param>
    /// <param name="_mask"></param>
    /// <param name="_enable"></param>
    public void EditSaveMask(SaveData.SaveType _type, SaveData.SaveMask _mask, bool _enable)
    {

    }

    /// <summary>
    /// 指定タイプのマスクが有効かどうか
    /// </summary>
    /// <param name="_type"></param>
    /// <param name="_mask"></param>
    /// <returns></returns>
    public bool IsEnableSaveMask(SaveData.SaveType _type, SaveData.SaveMask _mask)
    {
        // Reports false for every type and mask, because EditSaveMask stores nothing.
        return false;
    }

    /// <summary>
    /// クリア
    /// </summary>
    public void Clear( SaveData.SaveType _type, bool _save )
    {

    }

    //-----------------------------------------------
    // ビルド関係
    //-----------------------------------------------
    /// <summary>
    /// ビルドに失敗したかどうか
    /// </summary>
    public bool IsBuildFail()
    {
        return false;
    }

    /// <summary>
    /// ビルド失敗フラグをリセット
    /// </summary>
    public void ResetBuildFail()
    {

    }

	/// <summary>
	/// セーブファイルの存在確認
	/// </summary>
	/// <param name="_type"></param>
	/// <returns></returns>
	public bool SaveDataFileExist(SaveData.SaveType _type)
	{
		// Reports that the file exists for every type.
		return true;
	}

    //-----------------------------------------------
    // セーブ系
    //-----------------------------------------------
    public void SetInt(string _tag, int _value)
    {
        PlayerPrefs.SetInt(m_base_tag + _tag, _value);
    }
    public void SetFloat(string _tag, float _value)
    {
        PlayerPrefs.SetFloat(m_base_tag + _tag, _value);
    }
    public void SetString(string _tag, string _value)
    {
        PlayerPrefs.SetString(m_base_tag + _tag, _value);
    }


    public void SetBoolArray(string _tag, bool[] _value)
    {
        // Uses 1 bit per bool, so 32 bools fit in one stored int.
        _SetIntArray<bool>(_tag, _value, 1, (v) => { return (v) ? 1 : 0; });
    }
    public void SetSByteArray(string _tag, sbyte[] _value)
    {
        // The 0xFF mask in _SetIntArray keeps only the low byte of a negative sbyte's
        // sign-extended int, so -1 packs as 0xFF.
        _SetIntArray<sbyte>(_tag, _value, 8, (v) => { return v; });
    }
    public void SetByteArray(string _tag, byte[] _value)
    {
        _SetIntArray<byte>(_tag, _value, 8, (v) => { return v; });
    }
    public void SetShortArray(string _tag, short[] _value)
    {
        _SetIntArray<short>(_tag, _value, 16, (v) => { return v; });
    }
    public void SetUShortArray(string _tag, ushort[] _value)
    {
        _SetIntArray<ushort>(_tag, _value, 16, (v) => { return v; });
    }
    public void SetIntArray(string _tag, int[] _value)
    {
        // This array is not packed: it writes one key per element plus the length key. For
        // example, {7, 9} under tag T writes T[LENGTH]=2, T[0]=7 and T[1]=9.
        PlayerPrefs.SetInt(m_base_tag + _tag + "[LENGTH]", _value.Length);
        for (int i = 0; i < _value.Length; i++)
        {
            PlayerPrefs.SetInt(m_base_tag + _tag + "[" + i.ToString() + "]", _value[i]);
        }
    }
    public void SetUIntArray(string _tag, uint[] _value)
    {
        PlayerPrefs.SetInt(m_base_tag + _tag + "[LENGTH]", _value.Length);
        for (int i = 0; i < _value.Length; i++)
        {
            PlayerPrefs.SetInt(m_base_tag + _tag + "[" + i.ToString() + "]", (int)_value[i]);
        }
    }
    public void SetFloatArray(string _tag, float[] _value)
    {
        PlayerPrefs.SetInt(m_base_tag + _tag + "[LENGTH]", _value.Length);
        for (int i = 0; i < _value.Length; i++)
        {
            PlayerPrefs.SetFloat(m_base_tag + _tag + "[" + i.ToString() + "]", _value[i]);
        }
    }
    public void SetStringArray(string _tag, string[] _value)
    {
        PlayerPrefs.SetInt(m_base_tag + _tag + "[LENGTH]", _value.Length);
        for (int i = 0; i < _value.Length; i++)
        {
            PlayerPrefs.SetString(m_base_tag + _tag + "[" + i.ToString() + "]", _value[i]);
        }
    }
    private delegate int TVal2Int<TVal> ( TVal _val );
    private void _SetIntArray<TVal>(string _tag, TVal[] _value, int _bit_size, TVal2Int<TVal> _conv_func)
    {
        PlayerPrefs.SetInt(m_base_tag + _tag + "[LENGTH]", _value.Length);

        // Gives the number of elements per stored int: 32/1 = 32 bools, 32/8 = 4 bytes, 32/16 = 2
        // shorts.
        int num_max_pack = 32 / _bit_size;
        // Sets the low _bit_size bits: 1, 0xFF or 0xFFFF.
        int mask = ((1 << _bit_size) - 1);

        int pack_cnt = 0;
        int pack_num = 0;
        int pack_data = 0;
        for (int i = 0; i < _value.Length; i++)
        {
            // Each masked element lands in its own bit range, so += acts as OR. For example, bytes
            // {1,2,3,4,5} put 1 | 2<<8 | 3<<16 | 4<<24 = 0x04030201 in slot 0, and 5 goes to slot
            // 1 after the loop.
            pack_data += (_conv_func(_value[i]) & mask) << ((pack_cnt * _bit_size) & 31);
            pack_cnt++;
            if(pack_cnt >= num_max_pack)
            {
                // Slot keys count packed ints, not elements: 40 bools use only T[0] and T[1].
                PlayerPrefs.SetInt(m_base_tag + _tag + "[" + pack_num.ToString() + "]", pack_data);
                pack_num++;
                pack_cnt = 0;
                pack_data = 0;
            }
        }
        // Stores the last, partly filled slot. For an empty array nothing is stored here, and only
        // LENGTH 0 is written.
        if(pack_cnt > 0)
        {
            PlayerPrefs.SetInt(m_base_tag + _tag + "[" + pack_num.ToString() + "]", pack_data);
        }
    }

    //-----------------------------------------------
    // ロード系
    //-----------------------------------------------
    /// <summary>
    /// セーブバリューint
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public int GetInt(string _tag)
    {
        // A missing key reads as 0; GetFloat and GetString likewise fall back to 0f and
        // string.Empty.
        return PlayerPrefs.GetInt(m_base_tag + _tag, 0);
    }
	/// <summary>
    ///  セーブバリューfloat
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public float GetFloat(string _tag)
    {
        return PlayerPrefs.GetFloat(m_base_tag + _tag, 0f);
    }
	/// <summary>
    ///  セーブバリューstring
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public string GetString(string _tag)
    {
        return PlayerPrefs.GetString(m_base_tag + _tag, string.Empty);
    }

    /// <summary>
    /// セーブバリューboolArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public bool[] GetBoolArray(string _tag)
    {
        // Any nonzero bit reads as true.
        return _GetIntArray<bool>(_tag, 1, (v) => { return (v==0) ? false : true; });
    }
    /// <summary>
    /// セーブバリューsbyteArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public sbyte[] GetSByteArray(string _tag)
    {
        // Casting the masked 0..255 value to sbyte restores negative values: 0xFF reads back as
        // -1.
        return _GetIntArray<sbyte>(_tag, 8, (v) => { return (sbyte)v; });
    }
    /// <summary>
    /// セーブバリューbyteArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public byte[] GetByteArray(string _tag)
    {
        return _GetIntArray<byte>(_tag, 8, (v) => { return (byte)v; });
    }
    /// <summary>
    /// セーブバリューshortArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public short[] GetShortArray(string _tag)
    {
        return _GetIntArray<short>(_tag, 16, (v) => { return (short)v; });
    }
    /// <summary>
    /// セーブバリューushortArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public ushort[] GetUShortArray(string _tag)
    {
        return _GetIntArray<ushort>(_tag, 16, (v) => { return (ushort)v; });
    }
	/// <summary>
	/// セーブバリューintArray
	/// </summary>
	/// <param name="_tag"></param>
	/// <returns></returns>
    public int[] GetIntArray(string _tag)
    {
        // GetInt without a default returns 0 for a missing key, so an array that was never saved
        // and an array saved empty both return null.
        int length = PlayerPrefs.GetInt(m_base_tag + _tag + "[LENGTH]");
        if (length <= 0)
        {
            return null;
        }

        int[] ret = new int[length];
        for (int i = 0; i < length; i++)
        {
            ret[i] = PlayerPrefs.GetInt(m_base_tag + _tag + "[" + i.ToString() + "]");
        }

        return ret;
    }
    /// <summary>
    /// セーブバリューuintArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public uint[] GetUIntArray(string _tag)
    {
        int length = PlayerPrefs.GetInt(m_base_tag + _tag + "[LENGTH]");
        if (length <= 0)
        {
            return null;
        }

        uint[] ret = new uint[length];
        for (int i = 0; i < length; i++)
        {
            // Reverses the (int) cast from SetUIntArray bit for bit.
            ret[i] = (uint)PlayerPrefs.GetInt(m_base_tag + _tag + "[" + i.ToString() + "]");
        }

        return ret;
    }
    /// <summary>
    /// セーブバリューfloatArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public float[] GetFloatArray(string _tag)
    {
        int length = PlayerPrefs.GetInt(m_base_tag + _tag + "[LENGTH]");
        if (length <= 0)
        {
            return null;
        }

        float[] ret = new float[length];
        for (int i = 0; i < length; i++)
        {
            ret[i] = PlayerPrefs.GetFloat(m_base_tag + _tag + "[" + i.ToString() + "]");
        }

        return ret;
    }
    /// <summary>
    /// セーブバリューstringArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public string[] GetStringArray(string _tag)
    {
        int length = PlayerPrefs.GetInt(m_base_tag + _tag + "[LENGTH]");
        if (length <= 0)
        {
            return null;
        }

        string[] ret = new string[length];
        for (int i = 0; i < length; i++)
        {
            ret[i] = PlayerPrefs.GetString(m_base_tag + _tag + "[" + i.ToString() + "]");
        }

        return ret;
    }
    private delegate TVal Int2TVal<TVal>(int _val);
    private TVal[] _GetIntArray<TVal>(string _tag, int _bit_size, Int2TVal<TVal> _conv_func )
    {
        int length = PlayerPrefs.GetInt(m_base_tag + _tag + "[LENGTH]");
        if (length <= 0)
        {
            return null;
        }

        TVal[] pool = new TVal[length];

        int num_max_pack = 32 / _bit_size;
        int mask = ((1 << _bit_size) - 1);

        int pack_cnt = 0;
        int pack_num = 0;
        int pack_data = 0;
        for (int i = 0; i < length; i++)
        {
            // A new packed int is loaded at the first element of each slot, matching the writer's
            // slot numbering.
            if (pack_cnt == 0)
            {
                pack_data = PlayerPrefs.GetInt(m_base_tag + _tag + "[" + pack_num.ToString() + "]");
            }

            // Takes the lowest element and then shifts the next one down. For slot 0 = 0x04030201
            // with 8 bits, this yields 1, 2, 3 and then 4.
            pool[i] = _conv_func( (pack_data & mask) );
            // The shift is arithmetic on int, so sign bits can enter from the top, but the mask on
            // each read discards them and a fresh slot is loaded after num_max_pack elements.
            pack_data >>= _bit_size;

            pack_cnt++;
            if (pack_cnt >= num_max_pack)
            {
                pack_cnt = 0;
                pack_num++;
            }
        }

        return pool;
    }
}
