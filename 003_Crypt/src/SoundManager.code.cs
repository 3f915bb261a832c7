/*
 * Static audio service built on the CRI Atom runtime. Sound sets (cue sheets) are loaded and
 * reference-counted in m_SoundSetList. Play finds a cue by ID or name in those sets and wraps each
 * playing cue as a SoundDataForManager in m_SoundDataList. The scene's one SoundManager component
 * updates every entry in Update, drops ended ones and tracks the current BGM. BGM adds two pieces
 * of state: a reservation that plays once no BGM is playing, and an interrupted BGM that is paused
 * and resumed later. All state is static and is reset when the awake instance is destroyed;
 * loading and playback return null while Application.HasProLicense was false at Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Identity of a cue to play, as an ID and a name; __Play uses the name for the GameObject and the
/// CriAtomSource cue.
/// </summary>
public abstract class AUDIO_CTX_INTERNAL
{
	public abstract string GetName();
	public abstract int    GetID();
}

/// <summary>
/// Stores the cue ID and name taken from the cue sheet's cue info list.
/// </summary>
public class AUDIO_CTX_INTERNAL_ADX : AUDIO_CTX_INTERNAL
{
	private string m_name;
	private int    m_id;

	public AUDIO_CTX_INTERNAL_ADX( int _id, string _name )
	{
		m_id   = _id;
		m_name = _name;
	}
	public override string GetName(){ return m_name; }
	public override int    GetID(){ return m_id; }
}
/// <summary>
/// Base of a loaded sound set; RefCound counts LoadSoundSet calls for the same name minus
/// UnloadSoundSet calls, and the set is unloaded when it falls back to 0.
/// </summary>
public abstract class SoundSet
{
	public int RefCound { get; set; }
	public SoundSet(){ RefCound = 0; }
	public abstract string GetSoundSetName();
}

/// <summary>
/// Abstract handle to one playing cue, as handed out by SoundManager.Play; its type and owning set
/// are fixed at construction.
/// </summary>
public abstract class SoundData
{
	protected SND_TYP m_sound_type;
	protected SoundSet m_sound_set;

	public SND_TYP type{ get{ return m_sound_type; } }
	public SoundSet sound_set{ get{ return m_sound_set; } }
	public abstract string GetSoundName();
	public abstract int    GetSoundID();
	public abstract bool   IsEnd();
	public abstract bool   IsPlaying();
	public abstract bool   IsFading();
	public abstract bool   IsPause();
	public abstract void   Stop( float _fade_time = 0.0f );
	public abstract void   Pause( bool _enable, float _fade_time = 0.0f );
	public abstract void   FadeVolume( float _trg_vol, float _time );
	public abstract void   SetVolume( float _vol );
	public abstract float  GetVolume();
	public abstract void   SetPitch( float _pitch );
	public abstract float  GetPitch();
	public abstract void   SetPos( Vector3 _pos );
	public abstract void   SeekAndPause( int _msec );
	public abstract bool   IsSameSource( SoundData _snd_dat );
	public abstract void   SetAISAC( uint _controlId, float _value );
	public abstract void   FadeAISAC( uint _controlId, float _trg_value, float _time );
	public abstract void   EnableAutoClose( int _auto_close_frame, float _fade_out_time );
	public abstract void   DisableAutoClose();
	public abstract void   Hold();

	// private
	// unused API
	private SoundData(){}
	
	/// <summary>
	/// The set passed here is what __UnloadSoundSet compares against to stop the sounds of a set
	/// being unloaded.
	/// </summary>
	public SoundData( SND_TYP _typ, SoundSet _sndset )
	{
		m_sound_type = _typ;
		m_sound_set = _sndset;
	}
}
public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Per-category master volume record, created on first SetMasterVolume with a default of 1.0.
	/// </summary>
	private class SoundCategory
	{
		public int category_id;
		public float volume;

		public SoundCategory( int _category_id )
		{
			category_id = _category_id;
			volume = 1.0f;
		}
	}

	/// <summary>
	/// CRI objects whose GameObjects Awake switches on; any left null is skipped.
	/// </summary>
	public CriWareInitializer m_CriWareInitializer;
	public CriWareErrorHandler m_CriWareErrorHandler;
	public CriAtom m_CriAromAcf;

	// おまけ機能
	private static List< SoundSetLoader > m_LoaderResvAwake = new List<SoundSetLoader>();

	/// <summary>
	/// The awake singleton; a later SoundManager's Awake destroys that component, and statics are
	/// reset only when this instance is destroyed.
	/// </summary>
	private static SoundManager m_inst = null;
	/// <summary>
	/// Loaded sets in load order; the Play overloads without a set search them in this order, so
	/// the first set holding a cue wins.
	/// </summary>
	private static ArrayList m_SoundSetList = new ArrayList();
	/// <summary>
	/// Every live sound; entries are removed only in Update once IsEnd is true.
	/// </summary>
	private static List <SoundDataForManager> m_SoundDataList = new List<SoundDataForManager>();
	/// <summary>
	/// Kept in first-use order, which is the index order of the sleep volume snapshot.
	/// </summary>
	private static List <SoundCategory> m_CategoryList = new List<SoundCategory>();
	// 休止音量
	private static float[] m_sleep_category_volume = null;
	// 休止フェード開始時間
	private static float m_sleep_fade_init_time = 0.5f;

	/// <summary>
	/// Current BGM; Update clears it when that sound ends.
	/// </summary>
	private static SoundData m_BGM = null;
	/// <summary>
	/// Pending BGM by name or ID, with null and -1 meaning none.
	/// </summary>
	private static string m_ReserveBGM_Name = null;
	private static int m_ReserveBGM_ID = -1;
	/// <summary>
	/// BGM paused by InterruptBGM, resumed with m_InterruptResumeFadeIn once the interrupting BGM
	/// is no longer playing.
	/// </summary>
	private static SoundData m_BeInterruptedBGM = null;
	private static float m_InterruptResumeFadeIn = 0.0f;

	/// <summary>
	/// Set from Application.HasProLicense in Awake; while false, loading returns null, unloading
	/// reports true and playback returns null.
	/// </summary>
	private static bool m_is_unity_pro = false;

	// Sound Set
	public static SoundSet LoadSoundSet( string _name )
	{
		// An already loaded set with the same name is returned with its count raised, so two calls
		// for one name give one set with RefCound 2. Otherwise a new ADX set is loaded and
		// registered with RefCound 1; a failed load returns null and registers nothing.
		if( ! m_is_unity_pro )
		{
			return null;
		}
		if( string.IsNullOrEmpty( _name ) )
		{
			Debug.LogError( "[Sound] LoadSoundSet Name is Empty." );
			return null;
		}
		//
		// 前提：ADXとOGGの名称変換ルールは統一しておく(設定は現状無し）
		//
		SoundSet _sndset = SearchSoundSet( _name );
		if( _sndset != null )
		{
			_sndset.RefCound += 1;
			return _sndset;
		}
		SoundSetForManager new_sndset = null;
		new_sndset = new SoundSetADX();

		if( new_sndset.LoadSoundSet( _name ) )
		{
			new_sndset.RefCound = 1;
			m_SoundSetList.Add( new_sndset );
			return new_sndset;
		}
		return null;
	}
	public static bool UnloadSoundSet( SoundSet _sndset )
	{
		if( ! m_is_unity_pro )
		{
			return true;
		}
		// Only when the count reaches 0 are the set's sounds stopped and the set destroyed and
		// removed; a set loaded twice needs two calls. Removing inside the loop is harmless
		// because the method returns right after. Returns false if the set is not listed.
		int count = m_SoundSetList.Count;
		for( int i = 0; i < count; i ++ )
		{
			var ss = m_SoundSetList[i] as SoundSetForManager;
			if( ss != null && ss == _sndset )
			{
				ss.RefCound -= 1;
				if( ss.RefCound == 0 )
				{
					__UnloadSoundSet( ss );
					m_SoundSetList.RemoveAt( i );
				}
				return true;
			}
		}
		return false;
	}
	public static bool UnloadSoundSet( string _name )
	{
		if( ! m_is_unity_pro )
		{
			return true;
		}
		// Like the set overload but matched by name; the first listed set with that name is
		// decremented.
		int count = m_SoundSetList.Count;
		for( int i = 0; i < count; i ++ )
		{
			var ss = m_SoundSetList[i] as SoundSetForManager;
			if( ss != null && ss.GetSoundSetName() == _name )
			{
				ss.RefCound -= 1;
				if( ss.RefCound == 0 )
				{
					__UnloadSoundSet( ss );
					m_SoundSetList.RemoveAt( i );
				}
				return true;
			}
		}
		return false;
	}
	public static SoundSet SearchSoundSet( string _name )
	{
		// Linear search by exact name; null when not loaded.
		int count = m_SoundSetList.Count;
		for( int i = 0; i < count; i ++ )
		{
			var _ss = m_SoundSetList[i] as SoundSet;
			if( _ss.GetSoundSetName() == _name )
			{
				return _ss;
			}
		}
		return null;
	}
	public static SoundData SearchSoundData( string _name )
	{
		// First match in list order, so with several instances of one cue the earliest added is
		// returned.
		int count = m_SoundDataList.Count;
		for( int i = 0; i < count; i ++ )
		{
			SoundDataForManager snd_dat = m_SoundDataList[i];
			if( snd_dat.GetSoundName() == _name )
			{
				return snd_dat;
			}
		}
		return null;
	}
	public static SoundData SearchSoundData( int _id )
	{
		// Same first-match search, by cue ID.
		int count = m_SoundDataList.Count;
		for( int i = 0; i < count; i ++ )
		{
			SoundDataForManager snd_dat = m_SoundDataList[i];
			if( snd_dat.GetSoundID() == _id )
			{
				return snd_dat;
			}
		}
		return null;
	}
	public static void StopAll( float _fade_time = 0.0f )
	{
		// Stop only starts stopping; entries leave the list in a later Update, so IsStopAll turns
		// true after that, not right away.
		int count = m_SoundDataList.Count;
		for( int i = 0; i < count; i ++ )
		{
			m_SoundDataList[i].Stop( _fade_time );
		}
	}
	public static bool IsStopAll()
	{
		// True only after Update has removed every ended sound.
		return m_SoundDataList.Count == 0;
	}
	// internalでチェックして作成
	public static SoundData Play( SND_TYP _typ, SoundSet _sndset, int _id, float _ini_vol = 1.0f, float _fade_in = 0.0f, float _pause_fade = 0.0f )
	{
		// Only SoundSetADX sets can play; any other set, or null, gives null. _pause_fade is used
		// only when the cue is a paused BGM that gets resumed instead of started again.
		SoundData ret = null;

		// Any direct BGM play cancels a pending reserved BGM.
		if( _typ == SND_TYP.SND_TYP_BGM )
		{
			m_ReserveBGM_Name = null;
			m_ReserveBGM_ID   = -1;
		}
		SoundSetADX ss = _sndset as SoundSetADX;
		if( ss != null )
		{
			ret = __PlayADX( ss, _typ, _id, null, _ini_vol, _fade_in, _pause_fade );
		}
		return ret;
	}
	public static SoundData Play( SND_TYP _typ, SoundSet _sndset, string _name, float _ini_vol = 1.0f, float _fade_in = 0.0f, float _pause_fade = 0.0f )
	{
		// Name form of the call above; __PlayADX gets -1 as ID, so only the name is matched.
		SoundData ret = null;

		if( _typ == SND_TYP.SND_TYP_BGM )
		{
			m_ReserveBGM_Name = null;
			m_ReserveBGM_ID   = -1;
		}
		SoundSetADX ss = _sndset as SoundSetADX;
		if( ss != null )
		{
			ret = __PlayADX( ss, _typ, -1, _name, _ini_vol, _fade_in, _pause_fade );
		}
		return ret;
	}
	public static SoundData Play( SND_TYP _typ, int _id, float _ini_vol = 1.0f, float _fade_in = 0.0f, float _pause_fade = 0.0f )
	{
		if( _id == 0 ){ return null; }	// 無音設定

		// Tries each loaded set in order and returns the first sound started; a BGM call clears
		// the reservation even on sets that lack the cue.
		int count = m_SoundSetList.Count;
		for( int i = 0; i < count; i ++ )
		{
			SoundSet _sndset = m_SoundSetList[i] as SoundSet;
			SoundData snd_dat = Play( _typ, _sndset, _id, _ini_vol, _fade_in, _pause_fade );
			if( snd_dat != null )
			{
				return snd_dat;
			}
		}
		Debug.LogWarning( "[Sound] SoundManager Play -> Not Found Cue ID = " + _id );
		return null;
	}
	public static SoundData Play( SND_TYP _typ, string _name, float _ini_vol = 1.0f, float _fade_in = 0.0f, float _pause_fade = 0.0f )
	{
		// First set holding the cue name wins; a warning is logged and null returned if none has
		// it.
		int count = m_SoundSetList.Count;
		for( int i = 0; i < count; i ++ )
		{
			SoundSet _sndset = m_SoundSetList[i] as SoundSet;
			SoundData snd_dat = Play( _typ, _sndset, _name, _ini_vol, _fade_in, _pause_fade );
			if( snd_dat != null )
			{
				return snd_dat;
			}
		}
		Debug.LogWarning( "[Sound] SoundManager Play -> Not Found Cue Name = " + _name );
		return null;
	}
	// カテゴリ単位でボリュームを管理する
	public static void SetMasterVolume( SND_CATEGORY _category, float _vol )
	{
		// The volume is stored for every category value, creating the record on first use, but
		// only non-negative categories are sent to CriAtom.SetCategoryVolume.
		var category = __SearchCategory( (int)_category );
		if( category != null ){
			category.volume = _vol;
		} else {
			var new_category = __AddCategory( (int)_category );
			new_category.volume = _vol;
		}
		if( (int)_category >= 0 ){
			CriAtom.SetCategoryVolume( (int)_category, _vol );
		}
	}
	public static float GetMasterVolume( SND_CATEGORY _category )
	{
		// A category never set reads as 1.0.
		var category = __SearchCategory( (int)_category );
		if( category != null ){
			return category.volume;
		}
		return 1.0f;
	}
	private static SoundCategory __AddCategory( int _category_id )
	{
		// Returns the existing record instead of adding a duplicate.
		var category = __SearchCategory( _category_id );
		if( category != null ){
			return category;
		}
		var new_category = new SoundCategory( _category_id );
		m_CategoryList.Add( new_category );
		return new_category;
	}
	private static SoundCategory __SearchCategory( int _category_id )
	{
		for( int i = 0; i < m_CategoryList.Count; i ++ ){
			if( m_CategoryList[i].category_id == _category_id ){
				return m_CategoryList[i];
			}
		}
		return null;
	}
	
	//
	// BGM制御系
	//
	public static SoundData GetBGM()
	{
		// May be null, and may still be a stopped BGM until Update sees it ended.
		return m_BGM;
	}
	// BGM再生予約(現在再生中のBGMが再生終了の時のみ予約再生)
	public static void ReserveBGM( string _name )
	{
		// Takes effect in Update once no BGM is playing; a direct BGM Play before then cancels it,
		// and a new reservation of the same form replaces the old one.
		m_ReserveBGM_Name = _name;
	}
	public static void ReserveBGM( int _id )
	{
		m_ReserveBGM_ID = _id;
	}
	public static void StopBGM( float _time = 0.0f )
	{
		// No-op without a BGM; _time is passed on as the fade time.
		if( m_BGM != null )
		{
			m_BGM.Stop( _time );
		}
	}
	public static void PauseBGM( bool _enable, float _time = 0.0f )
	{
		if( m_BGM != null )
		{
			m_BGM.Pause( _enable, _time );
		}
	}
	public static void FadeVolumeBGM( float _trg, float _time )
	{
		if( m_BGM != null )
		{
			m_BGM.FadeVolume( _trg, _time );
		}
	}
	public static bool IsFadingVolumeBGM()
	{
		if( m_BGM != null )
		{
			return m_BGM.IsFading();
		}
		return false;
	}
	public static SoundData InterruptBGM( string _name, float _resume_fade_in = 0.0f )
	{
		// The current BGM is paused at once with no fade. Because __Play stops only an unpaused
		// BGM, it survives while the new cue plays at volume 1.0 without fade-in. Update resumes
		// it once the new BGM stops playing.
		__InterruptBGM( _resume_fade_in );
		return Play( SND_TYP.SND_TYP_BGM, _name, 1.0f, 0.0f, 0.0f );
	}
	public static SoundData InterruptBGM( int _id, float _resume_fade_in = 0.0f )
	{
		__InterruptBGM( _resume_fade_in );
		return Play( SND_TYP.SND_TYP_BGM, _id, 1.0f, 0.0f, 0.0f );
	}
	private static void __InterruptBGM( float _resume_fade_in ) 
	{
		// Without a current BGM nothing is remembered, so nothing is resumed later.
		if( m_BGM != null )
		{
			m_BGM.Pause( true );
			m_BeInterruptedBGM = m_BGM;
			m_InterruptResumeFadeIn = _resume_fade_in;
		}
	}

	// おまけ機能
	public static bool IsAwaked()
	{
		// True from the first instance's Awake until its OnDestroy.
		return ( m_inst != null );
	}

	public static void ResvSoundSetLoaderAwake( SoundSetLoader _loader )
	{
		// A loader given after Awake is neither queued nor run here.
		if( ! IsAwaked() )
		{
			m_LoaderResvAwake.Add( _loader );
		}
	}

	//
	// 休止音量
	//
	public static void InitSleepSoundVolume()
	{
		// Snapshots every category volume. GetSleepSoundVolume needs this first and takes a
		// position in m_CategoryList order, not a category ID: setting category 3 and then
		// category 1 puts 3 at index 0 and 1 at index 1.
		m_sleep_category_volume = new float[ m_CategoryList.Count ];
		for( int i = 0; i < m_CategoryList.Count; i ++ )
		{
			m_sleep_category_volume[i] = m_CategoryList[i].volume;
		}
	}
	public static float GetSleepSoundVolume( int _idx )
	{
		return m_sleep_category_volume[_idx];
	}
	public static float GetSleepFadeInitTime()
	{
		// 0.5, never changed in this class.
		return m_sleep_fade_init_time;
	}

	// private
	// need call in scene
	private void Awake()
	{
		// Keeps the first instance and persists it across scene loads; a later one removes only
		// its own component. m_is_unity_pro is set before the queued loaders below run.
		if( m_inst != null )
		{
			Destroy( this );
			return;
		}

		m_inst = this;
		m_is_unity_pro = Application.HasProLicense();
		DontDestroyOnLoad( this.gameObject );
		//
		// CriWare Plugin for Unity
		//
		if( m_CriWareInitializer != null )
		{
			m_CriWareInitializer.gameObject.SetActive( true );
		}
		if( m_CriWareErrorHandler != null )
		{
			m_CriWareErrorHandler.gameObject.SetActive( true );
		}
		if( m_CriAromAcf != null )
		{
			m_CriAromAcf.gameObject.SetActive( true );
		}

		// おまけ機能
		for( var i = 0; i < m_LoaderResvAwake.Count; i ++ )
		{
			m_LoaderResvAwake[i].TrySoundSetLoad();
		}
		// Cleared so queued loaders do not run a second time.
		m_LoaderResvAwake.Clear();
	}
	private void OnDestroy()
	{
		// Only the singleton resets the statics; components destroyed as duplicates in Awake pass
		// through with no effect.
		if( m_inst == this )
		{
			// 念の為
			SoundSetLoader.ClearOnceList();

			// おまけ機能
			m_LoaderResvAwake = new List<SoundSetLoader>();
			m_inst = null;
			m_SoundSetList = new ArrayList();
			m_SoundDataList = new List<SoundDataForManager>();
			m_CategoryList = new List<SoundCategory>();
			m_BGM = null;
			m_ReserveBGM_Name = null;
			m_ReserveBGM_ID   = -1;
			m_BeInterruptedBGM = null;
			m_InterruptResumeFadeIn = 0.0f;
			m_is_unity_pro = false;
		}
	}
	private void Update()
	{
		// Every sound is updated before any removal, so entries about to end still get this
		// frame's Update.
		int count = m_SoundDataList.Count;
		for( int i = 0; i < count; i ++ )
		{
			m_SoundDataList[i].Update();
		}
		// 後ろから処理
		// 終了したSEは削除する
		for( int i = count - 1; i >= 0; i -- )
		{
			// Walking backwards keeps RemoveAt from shifting entries not yet visited; an ended BGM
			// also clears m_BGM, so the block below sees no BGM.
			var snd_dat = m_SoundDataList[i];
			if( snd_dat.IsEnd() )
			{
				if( snd_dat == m_BGM )
				{
					m_BGM = null;
				}
				snd_dat.OnDestroy();
				m_SoundDataList.RemoveAt( i );
			}
		}

		// BGM再生中待避BGM復帰
		// BGM再生予約
		if( m_BGM == null || ( ! m_BGM.IsPlaying() ) )
		{
			// The interrupted BGM is resumed only if it is still listed, that is it has not ended;
			// either way the record is dropped.
			if( m_BeInterruptedBGM != null )
			{
				if( m_SoundDataList.Contains( m_BeInterruptedBGM as SoundDataForManager ) )
				{
					m_BeInterruptedBGM.Pause( false, m_InterruptResumeFadeIn );
					m_BGM = m_BeInterruptedBGM;
				}
				m_BeInterruptedBGM = null;
			}
			if( m_ReserveBGM_Name != null )
			{
				// With any set loaded, this Play also clears m_ReserveBGM_ID, so if both forms are
				// reserved only the name plays. A BGM resumed just above is unpaused, so a
				// reserved BGM started here stops it.
				Play( SND_TYP.SND_TYP_BGM, m_ReserveBGM_Name );
				m_ReserveBGM_Name = null;
			}
			if( m_ReserveBGM_ID != -1 )
			{
				Play( SND_TYP.SND_TYP_BGM, m_ReserveBGM_ID );
				m_ReserveBGM_ID = -1;
			}
		}
	}

	// Sound Set
	public static void __UnloadSoundSet( SoundSetForManager _sndset )
	{
		// Stops every sound of the set with zero fade; they leave m_SoundDataList only when Update
		// sees them ended. RefCound and m_SoundSetList are left to the callers.
		int count = m_SoundDataList.Count;
		// サウンドセットに乗っているすべてのSEを破棄する
		for( int i = 0; i < count; i ++ )
		{
			if( m_SoundDataList[i].sound_set == _sndset )
			{
				m_SoundDataList[i].Stop(0.0f);
			}
		}
		_sndset.OnDestroy();
	}

	// Sound Data
	// ゲーム・ユーザ側に公開しない物
	private static SoundData __PlayADX( SoundSetADX _sndset, SND_TYP _typ, int _id, string _name, float _vol, float _fade_in, float _pause_fade )
	{
		// The first cue whose ID matches (when _id is not -1) or whose name matches (when _name is
		// non-empty) is played. A missing cue sheet logs a warning; a missing cue returns null
		// silently, leaving the warning to the Play overloads without a set.
		if( ! m_is_unity_pro )
		{
			return null;
		}
		CriAtomExAcb acb = CriAtom.GetAcb( _sndset.GetCueSheetName() );
		if( acb != null )
		{
			CriAtomEx.CueInfo[] cue_info_list = acb.GetCueInfoList();
			for( int i = 0; i < cue_info_list.Length; i ++ )
			{
				if( ( _id != -1 && cue_info_list[i].id == _id ) || ( ! string.IsNullOrEmpty( _name ) && cue_info_list[i].name == _name ) )
				{
					var internal_context = new AUDIO_CTX_INTERNAL_ADX( cue_info_list[i].id, cue_info_list[i].name );
					return __Play( _sndset, _typ, internal_context, _vol, _fade_in, _pause_fade );
				}
			}
		} else {
			Debug.LogWarning( "[Sound] SoundManager __PlayADX -> Not Found Cue Sheet = " + _sndset.GetCueSheetName() );
		}
		return null;
	}

	private static SoundData __Play( SoundSet _sndset, SND_TYP _typ, AUDIO_CTX_INTERNAL _ctx, float _vol, float _fade_in, float _pause_fade )
	{
		// A new BGM stops the current one at once unless it is paused, so an interrupted BGM is
		// kept. A playing BGM of the same cue is stopped here too, so __PlayInternal does not
		// reuse it and a fresh source starts.
		if( _typ == SND_TYP.SND_TYP_BGM )
		{
			if( m_BGM != null && ( ! m_BGM.IsPause() ) ){
				m_BGM.Stop(0.0f);
			}
		}

		// create
		var go = new GameObject();
		// Each sound gets its own root GameObject with a CriAtomSource bound to the set's cue
		// sheet and the cue name.
		go.name = "Sound_" + _ctx.GetName();
		go.transform.parent = null; // DDOLすべて、ルートに格納
		go.transform.position = Vector3.zero;
		var sndset = _sndset as SoundSetADX;
		var crisnd = go.AddComponent< CriAtomSource >();
		crisnd.cueSheet = sndset.GetCueSheetName();
		crisnd.cueName = _ctx.GetName();

		var snd_dat = new SoundDataADX( _typ, sndset, _ctx );
		snd_dat.Setup( crisnd, _vol );

		SoundDataForManager out_snd_dat = null;
		if( __PlayInternal( _typ, snd_dat, out out_snd_dat, _pause_fade ) )		// BGM待避処理含む
		{
			// 再生設定
			crisnd.volume = _vol;

			// Start and Play are called directly, and the returned playback handle is stored in
			// the sound data for later control.
			crisnd.Start();
			var pb = crisnd.Play();
			// HANDLE
			snd_dat.SetPlayback( ref pb );

			// フェードイン処理
			if( _fade_in > 0.0f )
			{
				// With a fade-in, source and data start at 0 and fade up to _vol; with 0 the cue
				// starts at _vol.
				crisnd.volume = 0.0f;
				out_snd_dat.SetVolume( 0.0f );
				out_snd_dat.FadeVolume( _vol, _fade_in );
			}
		} else {
			// 停止
			GameObject.Destroy( crisnd );
			// Reached when a paused BGM of the same cue was resumed instead; the new objects are
			// discarded and the resumed sound is returned.
			GameObject.Destroy( go );
		}
		return (SoundData)out_snd_dat;
	}
	private static bool __PlayInternal( SND_TYP _typ, SoundDataForManager _snd_dat, out SoundDataForManager _out_dat, float _pause_fade )
	{
		// BGMの場合、同一キューの再生中のものがあると再生終了を待つ
		SoundDataForManager exec_snd_dat = _snd_dat;
		// add turns false only for a BGM whose same-source entry is paused: that entry is unpaused
		// with _pause_fade and returned, and the new data is not listed. The result tells __Play
		// whether to start the new source.
		bool add = true;
		if( _typ == SND_TYP.SND_TYP_BGM )
		{
			var snddat = __SearchSameSoundData( _snd_dat );
			if( snddat != null ){
				// pauseの場合はPause解除(再生終了している場合はすでにsnddatはリストから排除されている）
				if( snddat.IsPause() ){
					snddat.Pause(false,_pause_fade);
					add = false;
					exec_snd_dat = snddat;
				}
			}
		}
		if( add ){
			m_SoundDataList.Add( _snd_dat );
		}

		// よく使うパターンなので
		_out_dat = exec_snd_dat;
		// m_BGM follows whichever sound is returned, new or resumed.
		if( _typ == SND_TYP.SND_TYP_BGM ){
			m_BGM = _out_dat;
		}
		return add;
	}

	private static SoundDataForManager __SearchSameSoundData( SoundDataForManager _snd_dat )
	{
		// First listed entry whose IsSameSource reports true.
		int count = m_SoundDataList.Count;
		for( int i = 0; i < count; i ++ )
		{
			if( m_SoundDataList[i].IsSameSource( _snd_dat ) )
			{
				return m_SoundDataList[i];
			}
		}
		return null;
	}
	//
	// 召喚停止設定・解除
	//
	public static void SleepObject()
	{
		// Unloads sets whose names contain none of "BGM", "se_ev" and "SE_COMMON", but leaves them
		// in m_SoundSetList with their RefCound, so ResumeObject can reload each one by name.
		int soundSetCount = m_SoundSetList.Count;
		for( int i = 0; i < soundSetCount; i ++ )
		{
			var ss = m_SoundSetList[i] as SoundSetForManager;
			string name = ss.GetSoundSetName();
			if( name.IndexOf( "BGM" ) < 0 && name.IndexOf( "se_ev" ) < 0 && name.IndexOf( "SE_COMMON" ) < 0 )
			{
				Debug.Log( "UnloadSoundSet(" + name + ")" );
				__UnloadSoundSet( ss );
			}
		}
	}
	public static void ResumeObject()
	{
		// Reloads every listed set, including the ones SleepObject kept, and only logs the result.
		int soundSetCount = m_SoundSetList.Count;
		for( int i = 0; i < soundSetCount; i ++ )
		{
			var ss = m_SoundSetList[i] as SoundSetForManager;
			string name = ss.GetSoundSetName();
			bool rslt = ss.LoadSoundSet( name );
			Debug.Log( "LoadSoundSet(" + name + ") ret=" + rslt );
		}
	}
}
/// <summary>
/// Adds the hooks SoundManager calls: LoadSoundSet when loading or resuming a set, and OnDestroy
/// when unloading it.
/// </summary>
public abstract class SoundSetForManager : SoundSet
{
	public abstract bool LoadSoundSet( string _name );
	public abstract void OnDestroy();
}
