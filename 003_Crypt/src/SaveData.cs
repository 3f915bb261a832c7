/*
 * Provides a static facade over one MonoBehaviour singleton that routes typed save and load calls
 * to a swappable ISaveValue backend, which defaults to a SaveValuePlayerPrefs created in Awake.
 * Writes go through only while saving is enabled and a save is in progress, a window opened by
 * BeginSave/EndSave or by the internal Saving pass. Loads go through whenever the instance exists.
 * Saving runs the registered events whose mask overlaps the requested one; unless flushing is
 * disabled or PlayDataManager.IsJumpFesta is true, it then sets the backend's mask, flushes and
 * resets the mask. Pausing and quitting trigger that pass with the OnSleep mask.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//-----------------------------------------------
// 
// セーブデータクラス
// 
//-----------------------------------------------
public class SaveData : MonoBehaviour
{
    //-----------------------------------------------
    // 定数
    //-----------------------------------------------
    /// <summary>
    /// セーブデータタイプ
    /// </summary>
    public	enum	SaveType
    {
        /// <summary>
        /// These values are passed through to the backend's SetSaveType, Clear and
        /// SaveDataFileExist, and ResetSaveType falls back to Common.
        /// </summary>
        Common,             //!< 共通データ
        Battle,             //!< 戦闘データ
        Network,			//!< ネットワークデータ
		NetworkSecondary,	//!< ネットワークデータ2
        Achieve,            //!< ユーザデータ(実績用)
        /// <summary>
        /// Num is not a data type; it equals the count of the five members before it.
        /// </summary>
        Num,
    };
	
	/// <summary>
	/// セーブデータ作り始めたかどうか
	/// </summary>
	private bool			m_IsInstancing = false;

    /// <summary>
    /// セーブデータが有効かどうか
    /// </summary>
    private bool            m_IsEnableSave = false;

    /// <summary>
    /// セーブ中かどうか
    /// </summary>
    private bool            m_IsNowSaving = false;

    /// <summary>
    /// セーブ先
    /// </summary>
    private ISaveValue      m_SaveValueImpl = null;
    /// <summary>
    /// This is the backend that ResetSaveImpl restores. Awake sets it to the same PlayerPrefs
    /// object as m_SaveValueImpl, and only SetSaveImpl with _set_default true replaces it.
    /// </summary>
    private ISaveValue      m_DefaultSaveValueImpl = null;

    /// <summary>
    /// Flushの許可
    /// </summary>
    private bool            m_IsEnableFlush = true;

	/// <summary>
	/// セーブマスク
	/// </summary>
	[Flags]
	public	enum	SaveMask
	{
		/// <summary>
		/// Always is 0xFF, which contains every flag below. An event registered with Always
		/// therefore matches any requested mask, and a Saving call with Always runs every event
		/// whose mask has any of the low eight bits set.
		/// </summary>
		Always			= 0xFF,			//!< 常に実行
		Normal			= (1 << 0),		//!< ノーマル
		OnSleep			= (1 << 1),		//!< スリープ呼出し中
		Network			= (1 << 2),		//!< ネットワーク
		NetworkSecondary= (1 << 3),		//!< ネットワーク2
	};

    /// <summary>
    /// セーブされた時に呼ばれるイベント
    /// </summary>
    public struct SaveEventInfo
    {
        /// <summary>
        /// A null action is kept in the list but is skipped when Saving runs.
        /// </summary>
        public System.Action    save_act;   //!< 呼び出し
		public SaveMask			save_mask;	//!< このマスクで呼び出し
    }
    /// <summary>
    /// Awake creates this list. Events run in the order they were added, and the same action added
    /// twice runs twice.
    /// </summary>
    List<SaveEventInfo>         m_save_event_list;

    //-----------------------------------------------
    // 関数
    //-----------------------------------------------
    /// <summary>
    /// インスタンス
    /// </summary>
    private static SaveData m_Instance = null;

	//-----------------------------------------------
	// 取得 / 設定 / 判定
	//-----------------------------------------------

	/// <summary>
	/// 初期化
	/// </summary>
	void Awake()
	{
		// すでに生成しているかどうか
		if (m_Instance != null)
		{
			// A later instance returns here with m_IsInstancing still false, so its pause, quit
			// and destroy handlers do nothing and the first instance stays the one the static
			// methods use.
			return;
		}
		
		// インスタンシング開始
		m_Instance = this;
		// Marks this object as the owner of m_Instance; OnDestroy and the pause and quit handlers
		// all check this flag.
		m_IsInstancing = true;

        // セーブ先はPlayerPrefsにしておく
        m_SaveValueImpl = new SaveValuePlayerPrefs();
        // The current and default backends start as the same object, so ResetSaveImpl has no
        // effect until SetSaveImpl swaps in another backend.
        m_DefaultSaveValueImpl = m_SaveValueImpl;

        // 標準のセーブイベント作成
        m_save_event_list = new List<SaveEventInfo>();
	}
	
	/// <summary>
	/// 破棄
	/// </summary>
	void OnDestroy()
	{
		if(m_IsInstancing){
			// After the owner is gone, static calls that check m_Instance fall back to their
			// null-instance results (false, null, 0, string.Empty or no-op). Calls that
			// dereference it directly, such as SetSaveType or AddSaveEvent, need a live instance.
			m_Instance = null;
		}
	}

    /// <summary>
    /// セーブマスク判定
    /// </summary>
    /// <param name="_dest"></param>
    /// <param name="_m"></param>
    /// <returns></returns>
	private bool IsSaveMaskEnable(SaveMask _dest, SaveMask _m)
    {
		// Returns true when the two flag sets share any bit. For example, event mask Normal (1)
		// with request OnSleep (2) gives 1 & 2 = 0, which is false; event mask Always (0xFF) with
		// OnSleep gives 2, which is true.
		return (_dest & _m) != 0;
    }

    /// <summary>
    /// セーブ先の指定
    /// </summary>
    /// <param name="_impl"></param>
    public static void SetSaveImpl(ISaveValue _impl,bool _set_default = false)
    {
        // A null backend or a missing instance leaves both backends unchanged.
        if (m_Instance != null && _impl != null)
		{
            m_Instance.m_SaveValueImpl = _impl;
            if (_set_default)
            {
                // Making this backend the default means ResetSaveImpl will return to it instead of
                // to the one created in Awake.
                m_Instance.m_DefaultSaveValueImpl = _impl;
            }
        }
    }

    /// <summary>
    /// セーブ先をデフォルトに戻す
    /// </summary>
    public static void ResetSaveImpl()
    {
        if(m_Instance!=null)
        {
            m_Instance.m_SaveValueImpl = m_Instance.m_DefaultSaveValueImpl;
        }
    }

    /// <summary>
    /// セーブ先の取得
    /// </summary>
    /// <returns></returns>
    public static ISaveValue GetSaveImpl()
    {
        // Returns null before Awake has run or after the owning instance is destroyed.
        return (m_Instance != null) ? m_Instance.m_SaveValueImpl : null;
    }

	/// <summary>
	/// セーブデータを有効にする
	/// </summary>
	public static void EnableSave()
	{
		if (m_Instance == null)
		{
			return;
		}
		
		// This flag gates both the SaveValue* writes, through IsEnableSaving, and the whole Saving
		// pass. It starts false, so nothing is written until EnableSave is called.
		m_Instance.m_IsEnableSave = true;
	}
	
	/// <summary>
	/// セーブデータを無効にする
	/// </summary>
	public static void DisableSave()
	{
		if (m_Instance == null)
		{
			return;
		}
		
		// While this is false, Saving returns before running any event or flushing.
		m_Instance.m_IsEnableSave = false;
	}
	
	/// <summary>
	/// セーブデータが有効かどうか
	/// </summary>
	/// <returns></returns>
	public static bool IsEnableSave()
	{
		if (m_Instance == null)
		{
			return false;
		}
		
		return m_Instance.m_IsEnableSave;
	}

    /// <summary>
    /// Flushを有効にする
    /// </summary>
    public static void EnableFlush()
    {
        if ( m_Instance == null )
        {
            return;
        }

        // Flushing starts enabled; EndSave and Saving check this flag only after their own
        // bookkeeping.
        m_Instance.m_IsEnableFlush = true;
    }

    /// <summary>
    /// Flushを無効にする
    /// </summary>
    public static void DisableFlush()
    {
        if ( m_Instance == null )
        {
            return;
        }

        // While flushing is disabled, EndSave and Saving still clear the saving flag and Saving
        // still runs its events, but neither of them calls the backend's Flush.
        m_Instance.m_IsEnableFlush = false;
    }

    /// <summary>
    /// Flushが有効かどうか
    /// </summary>
    /// <returns></returns>
    public static bool IsEnableFlush()
    {
        if ( m_Instance == null )
        {
            return false;
        }

        return m_Instance.m_IsEnableFlush;
    }

    /// <summary>
    /// 保存開始
    /// </summary>
    /// <param name="_use_pp"></param>
    public static void BeginSave(bool _use_pp = false)
    {
        if (m_Instance == null)
        {
            return;
        }

		// セーブ状態を記録
        m_Instance.m_IsNowSaving = true;
        // The flag is set before the backend's BeginSave, so writes made from here on pass
        // IsEnableSaving. _use_pp is forwarded unchanged, and the PlayerPrefs backend's BeginSave
        // is empty.
        m_Instance.m_SaveValueImpl.BeginSave(_use_pp);
    }

    /// <summary>
    /// 保存終了
    /// </summary>
    /// <param name="_need_flush"></param>
    public static void EndSave(bool _need_flush = true)
    {
        if (m_Instance == null)
        {
            return;
        }

        // セーブ状態を記録
        m_Instance.m_IsNowSaving = false;

        // JumpFesta #4035
        if(PlayDataManager.IsJumpFesta)
        {
            // When PlayDataManager.IsJumpFesta is true, the method returns here and skips both
            // Flush and the backend's EndSave.
            Log.PrintSystem("!!![SaveData]JumpFestaVersion is no Saving");
            return;
        }

        // サスペンドセーブは制限してみる
        if(!m_Instance.m_IsEnableFlush)
        {
            // This also returns before the backend's EndSave, so a backend's EndSave runs only
            // when flushing is enabled.
            Log.PrintSystem("!!![SaveData]Disable Flush");
            return;
        }

        // With _need_flush false, the call goes straight to the backend's EndSave without a Flush
        // or a tracking call.
        if(_need_flush)
        {
            Log.PrintSystem("### Saving...");
			// データ保存実績を記録。集計用。
			TrackingUtility.TrackStoryReserved();
            
            // 書き込みは毎回Flushしよう
            m_Instance.m_SaveValueImpl.Flush();
            Log.PrintSystem("### Save end.");
        }
        // Runs after Flush when a flush happened, and directly when _need_flush is false.
        m_Instance.m_SaveValueImpl.EndSave();
    }

	// ポーズ
	private void OnApplicationPause(bool _pause_state)
	{
        // Only the instance that claimed m_Instance in Awake saves on pause.
        if (!m_IsInstancing)
        {
            return;
        }

        // Saves only when the app goes into the background (true), not on resume, and runs the
        // events registered with OnSleep or Always.
        if (_pause_state) {	Log.PrintSystem("[SaveData] OnApplicationPause");	Saving(SaveMask.OnSleep); }
	}

	// アプリケーション終了
	private void OnApplicationQuit()
	{
		// インスタンスを作ってない場合はセーブしなくていい
		if (!m_IsInstancing)
		{
			return;
		}

        Log.PrintSystem("[SaveData] OnApplicationQuit");
        // Runs the same OnSleep pass as pausing; Saving still returns early if saving is disabled.
        Saving(SaveMask.OnSleep);
	}

	/// <summary>
	/// 保存中かどうか
	/// </summary>
	/// <returns></returns>
	public static bool IsEnableSaving()
	{
        // A write needs both flags: m_IsEnableSave from EnableSave, and m_IsNowSaving from
        // BeginSave or a Saving pass. For example, after EnableSave but before BeginSave,
        // SaveValueInt returns without writing.
        return (m_Instance == null)
            ? false
            : m_Instance.m_IsEnableSave && m_Instance.m_IsNowSaving;
	}

	/// <summary>
	/// ロード可能かどうか
	/// </summary>
	/// <returns></returns>
	public static bool IsEnableLoading()
	{
		// Loading needs only a live instance; it does not depend on EnableSave or BeginSave.
		return (m_Instance!=null);
	}
	
	
	//-----------------------------------------------
	// セーブ実行系
	//-----------------------------------------------
	/// <summary>
	/// セーブイベントの実行
	/// </summary>
	public void ExecuteSaveEvent(SaveMask _mask = SaveMask.Always)
	{
		// ホントは外部から呼べないようにしたいんだけど、
		// 現状スコアリザルトから呼びたいので、特別に表に出す。
		Saving(_mask);
	}

    /// <summary>
    /// セーブ開始
    /// </summary>
	private void Saving(SaveMask _mask = SaveMask.Normal)
    {
		// With saving disabled, no event runs and nothing is flushed.
		if (!m_IsEnableSave)
		{
			return;
		}
        Log.PrintSystem("[Execute Saving] Start-----------------------------------" + System.DateTime.Now.ToString("HH:mm:ss.fff"));
		
        // セーブ開始
		m_IsNowSaving = true;
		// m_IsNowSaving stays true across this loop, so SaveValue* calls made inside the event
		// actions pass IsEnableSaving. An action that throws leaves the flag true and skips the
		// flush below.
		foreach (var e in m_save_event_list)
        {
			if (IsSaveMaskEnable(e.save_mask, _mask))
            {
				if(e.save_act!=null)
				{
	                // イベント呼び出し。
					e.save_act();
				}
            }
        }
        // The flag is cleared before the early returns below, so writes made outside a save window
        // are dropped whether or not a flush follows.
        m_IsNowSaving = false;

        // JumpFesta #4035
        if(PlayDataManager.IsJumpFesta)
        {
            // The events have already run at this point; only the tracking call and the flush are
            // skipped.
            Log.PrintSystem("!!![Execute Saving]JumpFestaVersion is no Saving");
            return;
        }

        // サスペンドセーブは制限してみる
        if(!m_Instance.m_IsEnableFlush)
        {
            Log.PrintSystem("!!![Execute Saving]Disable Flush");
            return;
        }

        // セーブ書き込みは毎回Flushしよう
		// Java のメモリを開放したいので GC().
		System.GC.Collect();
        // Passing true makes GetTotalMemory wait for the collection to finish before the flush
        // starts.
        System.GC.GetTotalMemory(true);

        // データ保存実績を記録。集計用。
        TrackingUtility.TrackStoryReserved();

        // セーブマスクを入れる
        SetSaveMask(_mask);
        // The requested mask is handed to the backend for the duration of Flush and then reset to
        // Normal. The PlayerPrefs backend's SetSaveMask is empty, so with that backend this step
        // only calls PlayerPrefs.Save.
        m_Instance.m_SaveValueImpl.Flush();
        ResetSaveMask();

        Log.PrintSystem("[Execute Saving] End-------------------------------------" + System.DateTime.Now.ToString("HH:mm:ss.fff"));
	}

    /// <summary>
    /// セーブイベントの追加
    /// </summary>
    /// <param name="_act"></param>
    /// <param name="_mask"></param>
    public static void AddSaveEvent(System.Action _act, SaveMask _mask = SaveMask.Always)
    {
        // There is no null check on m_Instance here, so this must run after a SaveData has
        // finished Awake, which creates the list.
        var			info = new SaveEventInfo();
        info.save_act = _act;
		info.save_mask = _mask;
        m_Instance.m_save_event_list.Add(info);
    }

    /// <summary>
    /// セーブ先ベースタグの を指定
    /// </summary>
    /// <param name="_base_tag"></param>
    public static void PushBaseTag(string _base_tag)
    {
        if(m_Instance != null)
        {
            // In the PlayerPrefs backend, every key written or read until the matching PopBaseTag
            // gets this prefix, so pushes and pops must pair.
            m_Instance.m_SaveValueImpl.PushBaseTag(_base_tag);
        }
    }

    /// <summary>
    /// セーブ先ベースタグを戻す
    /// </summary>
    public static void PopBaseTag()
    {
        if (m_Instance != null)
        {
            m_Instance.m_SaveValueImpl.PopBaseTag();
        }
    }

    /// <summary>
    /// セーブ先ベースタグをリセット
    /// </summary>
    public static void ResetBaseTag()
    {
        if (m_Instance != null)
        {
            m_Instance.m_SaveValueImpl.ResetBaseTag();
        }
    }

    /// <summary>
    /// 全部消す
    /// </summary>
    public static void DeleteAll()
    {
        if (m_Instance != null)
        {
            // With the PlayerPrefs backend this removes every PlayerPrefs key, not only the keys
            // under the current base tag.
            m_Instance.m_SaveValueImpl.DeleteAll();
        }
    }

    /// <summary>
    /// ロードの準備
    /// </summary>
    public static void PrepareLoad()
    {
        if (m_Instance != null)
        {
            m_Instance.m_SaveValueImpl.PrepareLoad();
        }
    }
    

    //-----------------------------------------------
    // 基本
    //-----------------------------------------------
    /// <summary>
    /// セーブデータの種類をセットしておく
    /// </summary>
    /// <param name="_type"></param>
    public static void SetSaveType( SaveType _type )
    {
        // Unlike the methods above, this and the following basic calls dereference m_Instance
        // without a check.
        m_Instance.m_SaveValueImpl.SetSaveType(_type);
    }

    /// <summary>
    /// セーブデータの種類をリセットする
    /// </summary>
    public static void ResetSaveType()
    {
        // Resets to Common, which is also the value the PlayerPrefs backend's GetSaveType returns
        // regardless of input.
        m_Instance.m_SaveValueImpl.SetSaveType( SaveType.Common );
    }

    /// <summary>
    /// セーブデータのマスクをセットしておく
    /// </summary>
    /// <param name="_mask"></param>
    public static void SetSaveMask( SaveMask _mask )
    {
        m_Instance.m_SaveValueImpl.SetSaveMask(_mask);
    }

    /// <summary>
    /// セーブデータのマスクをリセットする
    /// </summary>
    public static void ResetSaveMask()
    {
        // Normal is the mask the backend holds outside a Saving pass.
        m_Instance.m_SaveValueImpl.SetSaveMask(SaveMask.Normal);
    }

    /// <summary>
    /// サスペンド時にセーブを許可する
    /// </summary>
    /// <param name="_enable"></param>
    public static void EnableSaveOnSleep(bool _enable)
    {
        // This edits only the Common type's OnSleep bit. With the PlayerPrefs backend it does
        // nothing, and IsEnableSaveOnSleep reports false.
        m_Instance.m_SaveValueImpl.EditSaveMask(SaveType.Common, SaveMask.OnSleep, _enable);
    }

    /// <summary>
    /// サスペンド時にセーブを許可するかどうか
    /// </summary>
    /// <returns></returns>
    public static bool IsEnableSaveOnSleep()
    {
        return m_Instance.m_SaveValueImpl.IsEnableSaveMask(SaveType.Common, SaveMask.OnSleep);
    }

    /// <summary>
    /// セーブ初期化
    /// </summary>
    public static void Clear(SaveType _type, bool _save = false)
    {
        m_Instance.m_SaveValueImpl.Clear(_type, _save);
    }

    /// <summary>
    /// ビルド失敗しているかどうか
    /// </summary>
    /// <returns></returns>
    public static bool IsBuildFail()
    {
        return m_Instance.m_SaveValueImpl.IsBuildFail();
    }

    /// <summary>
    /// ビルド失敗のリセット
    /// </summary>
    public static void ResetBuildFail()
    {
        m_Instance.m_SaveValueImpl.ResetBuildFail();
    }

    /// <summary>
    /// セーブファイルがあるかどうか
    /// </summary>
    /// <param name="_type"></param>
    /// <returns></returns>
    public static bool SaveDataFileExist( SaveType _type )
    {
        return m_Instance.m_SaveValueImpl.SaveDataFileExist(_type);
    }
    
    //-----------------------------------------------
    // セーブ系
    //-----------------------------------------------
    /// <summary>
    /// セーブバリューbool
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueBool(string _tag, bool _value)
    {
        if(!IsEnableSaving())
        {
            return;
        }
        // Bools are stored as int 1 or 0, and LoadValueBool treats any nonzero value as true.
        m_Instance.m_SaveValueImpl.SetInt(_tag, (_value) ? 1 : 0);
    }

    /// <summary>
    /// セーブバリューsbyte
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueSByte(string _tag, sbyte _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        // sbyte, byte, short and ushort widen to int without loss; the matching loaders narrow
        // them back with a cast.
        m_Instance.m_SaveValueImpl.SetInt(_tag, _value);
    }

    /// <summary>
    /// セーブバリューbyte
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueByte(string _tag, byte _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetInt(_tag, _value);
    }

    /// <summary>
    /// セーブバリューshort
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueShort(string _tag, short _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetInt(_tag, _value);
    }

    /// <summary>
    /// セーブバリューushort
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueUShort(string _tag, ushort _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetInt(_tag, _value);
    }

    /// <summary>
    /// セーブバリューint
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueInt(string _tag, int _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetInt(_tag, _value);
    }

    /// <summary>
    /// セーブバリューuint
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueUInt(string _tag, uint _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        // The cast keeps the bits: 4000000000 is stored as -294967296, and LoadValueUInt's cast
        // back restores 4000000000.
        m_Instance.m_SaveValueImpl.SetInt(_tag, (int)_value);
    }

    /// <summary>
    /// セーブバリューfloat
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueFloat(string _tag, float _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetFloat(_tag, (float)_value);
    }

    /// <summary>
    /// セーブバリューstring
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueString(string _tag, string _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetString(_tag, _value);
    }

    /// <summary>
    /// セーブバリューUTF8
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueUTF8(string _tag, string _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        // The string is encoded to UTF-8 bytes and stored through the packed byte-array path. For
        // example, "abcde" becomes 5 bytes, stored as LENGTH 5 plus two packed ints.
        SaveData.SaveValueByteArray(_tag, System.Text.Encoding.UTF8.GetBytes(_value));
    }

    /// <summary>
    /// セーブバリューboolArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueBoolArray(string _tag, bool[] _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        // Arrays are forwarded unchanged. The PlayerPrefs backend bit-packs bool, sbyte, byte,
        // short and ushort arrays into ints, and writes int, uint, float and string arrays with
        // one key per element.
        m_Instance.m_SaveValueImpl.SetBoolArray(_tag, _value);
    }

    /// <summary>
    /// セーブバリューsbyteArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueSByteArray(string _tag, sbyte[] _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetSByteArray(_tag, _value);
    }

    /// <summary>
    /// セーブバリューbyteArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueByteArray(string _tag, byte[] _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetByteArray(_tag, _value);
    }

    /// <summary>
    /// セーブバリューshortArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueShortArray(string _tag, short[] _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetShortArray(_tag, _value);
    }

    /// <summary>
    /// セーブバリューushortArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueUShortArray(string _tag, ushort[] _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetUShortArray(_tag, _value);
    }

    /// <summary>
    /// セーブバリューintArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueIntArray(string _tag, int[] _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetIntArray(_tag, _value);
    }

    /// <summary>
    /// セーブバリューuintArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueUIntArray(string _tag, uint[] _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetUIntArray(_tag, _value);
    }

    /// <summary>
    /// セーブバリューfloatArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueFloatArray(string _tag, float[] _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetFloatArray(_tag, _value);
    }

    /// <summary>
    /// セーブバリューstringArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <param name="_value"></param>
    public static void SaveValueStringArray(string _tag, string[] _value)
    {
        if (!IsEnableSaving())
        {
            return;
        }
        m_Instance.m_SaveValueImpl.SetStringArray(_tag, _value);
    }


    //-----------------------------------------------
    // ロード系
    //-----------------------------------------------
    /// <summary>
    /// コンバートロードバリューbool
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static bool LoadValueBool(string _tag)
    {
        if (!IsEnableLoading())
        {
            return false;
        }
        // Any nonzero stored int reads as true. A missing key reads 0 from the PlayerPrefs
        // backend, so it reads as false.
        return (m_Instance.m_SaveValueImpl.GetInt(_tag) == 0) ? false : true;
    }

    /// <summary>
    /// コンバートロードバリューsbyte
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static sbyte LoadValueSByte(string _tag)
    {
        if (!IsEnableLoading())
        {
            return 0;
        }
        // This is a narrowing cast: a stored 200 reads back as -56 in the default unchecked
        // context, while values written through SaveValueSByte come back unchanged.
        return (sbyte)m_Instance.m_SaveValueImpl.GetInt(_tag);
    }

    /// <summary>
    /// コンバートロードバリューbyte
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static byte LoadValueByte(string _tag)
    {
        if (!IsEnableLoading())
        {
            return 0;
        }
        return (byte)m_Instance.m_SaveValueImpl.GetInt(_tag);
    }

    /// <summary>
    /// コンバートロードバリューshort
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static short LoadValueShort(string _tag)
    {
        if (!IsEnableLoading())
        {
            return 0;
        }
        return (short)m_Instance.m_SaveValueImpl.GetInt(_tag);
    }

    /// <summary>
    /// コンバートロードバリューushort
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static ushort LoadValueUShort(string _tag)
    {
        if (!IsEnableLoading())
        {
            return 0;
        }
        return (ushort)m_Instance.m_SaveValueImpl.GetInt(_tag);
    }

    /// <summary>
    /// コンバートロードバリューint
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static int LoadValueInt(string _tag)
    {
        if (!IsEnableLoading())
        {
            return 0;
        }
        return m_Instance.m_SaveValueImpl.GetInt(_tag);
    }

    /// <summary>
    /// コンバートロードバリューuint
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static uint LoadValueUInt(string _tag)
    {
        if (!IsEnableLoading())
        {
            return 0;
        }
        // Reverses SaveValueUInt's cast bit for bit, so stored negative ints come back as values
        // above int.MaxValue.
        return (uint)m_Instance.m_SaveValueImpl.GetInt(_tag);
    }

    /// <summary>
    /// コンバートロードバリューfloat
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static float LoadValueFloat(string _tag)
    {
        if (!IsEnableLoading())
        {
            return 0f;
        }
        return (float)m_Instance.m_SaveValueImpl.GetFloat(_tag);
    }

    /// <summary>
    /// コンバートロードバリューstring
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static string LoadValueString(string _tag)
    {
        if (!IsEnableLoading())
        {
            // Without an instance this returns string.Empty; with the PlayerPrefs backend a
            // missing key also reads as string.Empty.
            return string.Empty;
        }
        return m_Instance.m_SaveValueImpl.GetString(_tag);
    }

    /// <summary>
    /// コンバートロードバリューUTF8
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static string LoadValueUTF8(string _tag)
    {
        if (!IsEnableLoading())
        {
            return string.Empty;
        }
        byte[] bytes = SaveData.LoadValueByteArray(_tag);
        // A byte array saved empty is stored with LENGTH 0 and reads back as null, so through this
        // check an empty string round-trips to string.Empty.
        if (bytes == null) { return string.Empty; }
        return System.Text.Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// コンバートロードバリューboolArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static bool[] LoadValueBoolArray(string _tag)
    {
        if (!IsEnableLoading())
        {
            return null;
        }
        // Returns null without an instance. The PlayerPrefs backend also returns null for a
        // missing or zero-length array, so callers get null rather than an empty array.
        return m_Instance.m_SaveValueImpl.GetBoolArray(_tag);
    }

    /// <summary>
    /// コンバートロードバリューsbyteArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static sbyte[] LoadValueSByteArray(string _tag)
    {
        if (!IsEnableLoading())
        {
            return null;
        }
        return m_Instance.m_SaveValueImpl.GetSByteArray(_tag);
    }

    /// <summary>
    /// コンバートロードバリューbyteArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static byte[] LoadValueByteArray(string _tag)
    {
        if (!IsEnableLoading())
        {
            return null;
        }
        return m_Instance.m_SaveValueImpl.GetByteArray(_tag);
    }

    /// <summary>
    /// コンバートロードバリューshortArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static short[] LoadValueShortArray(string _tag)
    {
        if (!IsEnableLoading())
        {
            return null;
        }
        return m_Instance.m_SaveValueImpl.GetShortArray(_tag);
    }

    /// <summary>
    /// コンバートロードバリューushortArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static ushort[] LoadValueUShortArray(string _tag)
    {
        if (!IsEnableLoading())
        {
            return null;
        }
        return m_Instance.m_SaveValueImpl.GetUShortArray(_tag);
    }

    /// <summary>
    /// コンバートロードバリューintArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static int[] LoadValueIntArray(string _tag)
    {
        if (!IsEnableLoading())
        {
            return null;
        }
        return m_Instance.m_SaveValueImpl.GetIntArray(_tag);
    }

    /// <summary>
    /// コンバートロードバリューuintArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static uint[] LoadValueUIntArray(string _tag)
    {
        if (!IsEnableLoading())
        {
            return null;
        }
        return m_Instance.m_SaveValueImpl.GetUIntArray(_tag);
    }

    /// <summary>
    /// コンバートロードバリューfloatArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static float[] LoadValueFloatArray(string _tag)
    {
        if (!IsEnableLoading())
        {
            return null;
        }
        return m_Instance.m_SaveValueImpl.GetFloatArray(_tag);
    }

    /// <summary>
    /// コンバートロードバリューstringArray
    /// </summary>
    /// <param name="_tag"></param>
    /// <returns></returns>
    public static string[] LoadValueStringArray(string _tag)
    {
        if (!IsEnableLoading())
        {
            return null;
        }
        return m_Instance.m_SaveValueImpl.GetStringArray(_tag);
    }
}
