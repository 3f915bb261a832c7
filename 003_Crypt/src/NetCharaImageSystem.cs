/*
 * Queues character portrait uploads and downloads and drives them through the network task layer,
 * one step per frame. NetCharaImageManager is a static front that survives scene loads. Its first
 * instance adds a NetCharaImageSystem to its own object and forwards each call there; before that,
 * calls return null or false. Each request returns a context whose status
 * NetCharaImageSystem.Update moves from Prepare to Networking and then to Complete or Fail. Along
 * the way it registers a NetTask, polls it, reads the response, unregisters it and drops the
 * entry. A separate least-recently-used list records each user's last update time and flags when a
 * download is due. MenuQuestCard fades a menu in on start, and on its back handler fades out,
 * destroys itself and reactivates a previous menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Net;
using UnityEngine;

public class NetCharaImageManager : MonoBehaviour
{
	/// <summary>
	/// Holds the first manager created; any later instance removes itself in Awake.
	/// </summary>
	static NetCharaImageManager
		m_inst = null;
	
	// 管理システム
	static NetCharaImageSystem
		m_sys = null;
	
	/// 公開メンバ
	/// UploadCtx
	/// テクスチャのアップロード要求
	public static UploadCtx UploadRequest(string _user_unique_id, Texture2D	_texture ){
		// m_sys is only set once the first manager's Awake has run; until then requests return
		// null.
		if(m_sys != null){
			return m_sys.UploadRequest(_user_unique_id, _texture);
		}
		return null;
	}
	/// キャンセル
	public static bool UploadCancel(string _user_unique_id ){
		if(m_sys != null){
			return m_sys.UploadCancel(_user_unique_id);
		}
		return false;
	}
	
	/// DownloadCtx
	/// テクスチャのダウンロード要求
	public static DownloadCtx DownLoadRequest(string _user_unique_id ){
		if(m_sys != null){
			return m_sys.DownLoadRequest(_user_unique_id);
		}
		return null;
	}
	/// キャンセル
	public static bool DownLoadCancel(string _user_unique_id ){
		if(m_sys != null){
			return m_sys.DownLoadCancel(_user_unique_id);
		}
		return false;
	}
	/// 最終更新日時を更新する
	public static void UpdateLastUpdateDateTime(string _user_unique_id, DateTime _date_time ){
		if(m_sys != null){
			m_sys.UpdateLastUpdateDateTime(_user_unique_id, _date_time);
		}
	}
	
	// --------------------------------------
	// UNITY
	// --------------------------------------
	void Awake() {
		// Signleton----------->
		if(m_inst != null){
			// Destroys only the duplicate component, not the GameObject it sits on.
			UnityEngine.Object.Destroy( this );
			return;
		}
		m_inst = this;
		// Keeps the object, and with it the image system component added below, alive across scene
		// loads.
		DontDestroyOnLoad(this.gameObject);
		// <------------Signleton
	
		// 画像システムを作成
		m_sys = this.gameObject.AddComponent<NetCharaImageSystem>();
	}
}

/// Uploadコンテキスト
public class UploadCtx
{
	/// <summary>
	/// Written only through the edit subclasses inside NetCharaImageSystem; callers keep the
	/// context and poll status to see the result.
	/// </summary>
	protected string	m_user_id;
	protected NetCharaImageSystem.Status
						m_status	= NetCharaImageSystem.Status.None;
	protected byte[]	m_tex_binary = null;
	
	//=====================================

	public string	user_id		// UserID
	{ get{ return m_user_id; } }
	
	public NetCharaImageSystem.Status
					status	// ステータス
	{ get{ return m_status; } }
	
	public byte[]	tex_binary		// アップロードするテクスチャ
	{ get{ return m_tex_binary; } }
					
}
/// DownLoadコンテキスト
public class DownloadCtx
{
	protected string
		m_user_id;
		
	protected NetCharaImageSystem.Status
		m_status		= NetCharaImageSystem.Status.None;
		
	protected Texture2D
		m_texture		= null;
	
	//======
	public string	 user_id		// UserID
	{ get{ return m_user_id; } }
	
	public NetCharaImageSystem.Status
					status	// ステータス
	{ get{ return m_status; } }
	
	public Texture2D texture	// ダウンロードしたテクスチャ
	{ get{ return m_texture; } }
	
	void Destroy ()
	{
	}
}


/// <summary>
/// キャラクター画像共有システムのポリシー
///		
/// ＊通信方式＊
/// １：自分の情報更新
///		「UploadRequest」→「UploadCancel」
/// ２：他人の情報更新
///		「DownloadRequest」→「DownloadCancel」
/// </summary>
public class NetCharaImageSystem : MonoBehaviour 
{
	/// <summary>
	/// Listed in lifecycle order: a queued request starts at Prepare and ends at Complete or Fail.
	/// </summary>
	public enum Status	{
		None,				// 起動していません
		Prepare,			// 通信は始まる直前 + 起動
		Networking,			// 通信中
		Complete,			// 正常終了
		Fail				// 失敗
	}
	
	// ユーザーキャッシュ情報
	class USER_UPDATE_DATA
	{
		public string	user_id;
		public DateTime update_date;
		/// <summary>
		/// Set true when the user is first recorded or a later update time arrives; this code never
		/// sets it back to false.
		/// </summary>
		public bool		is_download;	// ダウンロードするかどうか
	}
	
	// ユーザーキャラクターアップロード用のコンテキストクラス
	class UploadCtxEdit : UploadCtx
	{
		/// <summary>
		/// -1 while no network task is registered for this context.
		/// </summary>
		public int			net_task_id;
		public UploadCtxEdit()
		{
			Reset();
		}
		public void SetStatus(Status _status){ this.m_status = _status; }
		public void SetUserID(string _user_id){ this.m_user_id = _user_id; }
		public void SetTexBinary(byte[] _binary){ this.m_tex_binary = _binary; }
		
		public void Reset()
		{
			m_user_id 		= string.Empty;
			m_status 		= Status.None;
			m_tex_binary 	= null;
			net_task_id		= -1;
		}
	}
	
	// ユーザーキャラクターダウンロード用のコンテキストクラス
	class DownloadCtxEdit : DownloadCtx
	{
		public int			net_task_id;
		public DownloadCtxEdit()
		{
			Reset();
		}
		public void SetStatus(Status _status){ this.m_status = _status; }
		public void SetUserID(string _user_id){ this.m_user_id = _user_id; }
		public void SetTexture(Texture2D _tex){ this.m_texture = _tex; }
		
		public void Reset()
		{
			m_user_id 		= string.Empty;
			m_status 		= Status.None;
			m_texture 		= null;
			net_task_id		= -1;
		}
	}
	
				/// <summary>
				/// Most recently updated user at the front, oldest at the back. It is created in
				/// Awake and holds at most m_user_cache_capasity (100) entries.
				/// </summary>
				LinkedList<USER_UPDATE_DATA>
		m_user_cache_list;
		
	// キャッシュ可能な数。基本サーバの制約に従う
	int			m_user_cache_capasity = 100;
	
	// UploadList
	List<UploadCtxEdit>
		m_resv_upload_list = new List<UploadCtxEdit>();
		
	// DownloadList
	List<DownloadCtxEdit>
		m_resv_download_list = new List<DownloadCtxEdit>();
	
	/// 公開メソッド
	/// テクスチャのアップロード要求
	/// 戻り値 ： 結果構造体
	/// 		リクエスト失敗時はnull
	/// ーーー
	/// 失敗条件
	///	１：テクスチャがNULL
	///	２：ユーザーIDがNULLまたは空
	public UploadCtx UploadRequest(string _user_unique_id, Texture2D _texture ){
		// 無効な値
		if(string.IsNullOrEmpty(_user_unique_id) || _texture == null){ return null; }
		// エントリ
		UploadCtxEdit ctx = new UploadCtxEdit();
		ctx.SetStatus(Status.Prepare);
		ctx.SetUserID(_user_unique_id);
		// Encodes the texture to PNG bytes at request time, so the upload carries the image as it
		// was when requested.
		ctx.SetTexBinary(_texture.EncodeToPNG());
		// Queued only; the request is sent on the next Update.
		m_resv_upload_list.Add(ctx);
		return ctx;
	}
	/// アップロードの予約をキャンセルする
	public bool UploadCancel(string _user_unique_id ){
		// Walks from the end and removes only the most recently queued entry for that user,
		// whatever its status. Returns false once the entry has finished and been dropped.
		for(int i = m_resv_upload_list.Count-1 ; i >= 0; --i){
			if(m_resv_upload_list[i].user_id == _user_unique_id){
				m_resv_upload_list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
	
	/// テクスチャのダウンロード要求
	public DownloadCtx DownLoadRequest(string _user_unique_id ){
		// Unlike UploadRequest, accepts any id, including null or empty, and always queues and
		// returns a context.
		DownloadCtxEdit ctx = new DownloadCtxEdit();
		ctx.SetStatus(Status.Prepare);
		ctx.SetUserID(_user_unique_id);
		ctx.SetTexture(null);
		m_resv_download_list.Add(ctx);
		return ctx;
	}
	/// ダウンロードの予約をキャンセルする
	public bool DownLoadCancel(string _user_unique_id ){
		for(int i = m_resv_download_list.Count-1 ; i >= 0; --i){
			if(m_resv_download_list[i].user_id == _user_unique_id){
				m_resv_download_list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	/// アップデート日時書き換え
	public void UpdateLastUpdateDateTime(string _user_unique_id, DateTime _date_time )
	{
		// Known user: moved to the front. The download flag is raised only when the new time is
		// later than the stored one.
		USER_UPDATE_DATA ud = __SearchUserCache(_user_unique_id);
		if( ud != null){
			// ユーザーが見つかった場合
			m_user_cache_list.Remove(ud);
			// ダウンロード可能
			if(_date_time > ud.update_date){
				ud.is_download = true;
			}
			ud.update_date = _date_time;
			m_user_cache_list.AddFirst(ud);
		}else{
			// 未登録ユーザー
			if(m_user_cache_capasity <= m_user_cache_list.Count){
				m_user_cache_list.RemoveLast();
			}
			// 追加 lru
			USER_UPDATE_DATA new_ud = new USER_UPDATE_DATA();
			new_ud.user_id = _user_unique_id;
			new_ud.update_date = _date_time;
			new_ud.is_download = true;
			m_user_cache_list.AddFirst(new_ud);
		}
	}

	// --------------------------------------
	// UNITY
	// --------------------------------------
	void Awake()
	{
		// リストを初期化する
		m_user_cache_list = new LinkedList<USER_UPDATE_DATA>();
	}
	
	// --------------------------------------
	// UNITY
	// --------------------------------------
	void Update ()
	{
		// Iterates backwards so RemoveAt(i) does not skip the next entry.
		for(int i = m_resv_upload_list.Count - 1; i >= 0; --i){
			UploadCtxEdit ctx = m_resv_upload_list[i];
			// 新規登録タスク
			if( ctx.status == Status.Prepare ){
				Net.AvatarStoredAction.RequestParam_update_portrait req_param = new Net.AvatarStoredAction.RequestParam_update_portrait();
				req_param.portrait = ctx.tex_binary;
				// Registers the upload and marks it Networking in the same frame. The IsDone check
				// just below can then finish it in that same pass.
				ctx.net_task_id = NetTask.Regist( Net.ActionApi.AvatarStored_update_portrait( req_param ), null, false, false, 0 );
				ctx.SetStatus(Status.Networking);
			}
			
			// A finished task is read once, given its final status, unregistered and dropped from
			// the list. The caller's context keeps that final status.
			if( ctx.status == Status.Networking && NetTask.IsDone( ctx.net_task_id ) ){
				Net.AvatarStoredAction.ResponseParam_update_portrait res_param = Net.ActionApi.AvatarStored_update_portraitResponse( NetTask.GetResult( ctx.net_task_id ) );
				if( res_param.is_ok ){
					ctx.SetStatus(Status.Complete);
				}else {
					ctx.SetStatus(Status.Fail);
				}
				NetTask.Unregist( ctx.net_task_id );
				ctx.net_task_id = -1;
				m_resv_upload_list.RemoveAt(i);
			}
		}
		
		// ダウンロード処理
		for(int i = m_resv_download_list.Count - 1; i >= 0; --i){
			DownloadCtxEdit ctx = m_resv_download_list[i];
			// 新規登録タスク
			if( ctx.status == Status.Prepare ){
				// ダウンロード！
				Net.AvatarStoredAction.RequestParam_list_portrait req_param = new Net.AvatarStoredAction.RequestParam_list_portrait();
				 { // 【最重要】なんかSmartFox使うとListだと動かないことがあるから変えるの
					// The single user id is sent as a one-element array; the comment above records
					// that a List may fail here.
					string[] _str = {ctx.user_id};
					req_param.player_ids = _str;
				}
				ctx.net_task_id = NetTask.Regist( Net.ActionApi.AvatarStored_list_portrait( req_param ), null, false, false, 0 );
				// A negative task id leaves the context in Prepare, so registration is retried on
				// the next frame.
				if( 0 <= ctx.net_task_id ){
					ctx.SetStatus(Status.Networking);
				}
			}

			if( ctx.status == Status.Networking && NetTask.IsDone( ctx.net_task_id ) ){
				Net.AvatarStoredAction.ResponseParam_list_portrait _res_param = Net.ActionApi.AvatarStored_list_portraitResponse( NetTask.GetResult( ctx.net_task_id ) );
				if( _res_param.is_ok ){
					Net.ApiCommonData.PortraitInfo[] _portarits = _res_param.portrait_list;
					// An OK response with no portraits still ends in Complete, with texture left
					// null.
					if(_portarits != null && 0 < _portarits.Length){
						// テクスチャは１枚しか返ってこない筈です
						Texture2D _tex = new Texture2D(8,8, TextureFormat.ARGB32, false);
						// If decoding fails, no texture is set but the status still becomes
						// Complete.
						if( _tex.LoadImage(_portarits[0].portrait) ){
							ctx.SetTexture(_tex);
						}
					}
					ctx.SetStatus(Status.Complete);
				}else {
					ctx.SetStatus(Status.Fail);
				}
				NetTask.Unregist( ctx.net_task_id );
				ctx.net_task_id = -1;
				m_resv_download_list.RemoveAt(i);
			}
		}
	}
	
	// ------------------------
	// 便利機能
	// ------------------------
	USER_UPDATE_DATA __SearchUserCache(string _user_id)
	{
		int i = 0;
		// Linear search from the front, returning the first entry with that id or null if none.
		foreach(USER_UPDATE_DATA ud in m_user_cache_list)
		{
			if( ud.user_id == _user_id )
				return ud;
			i++;
		}
		return null;
	}
}

public class MenuQuestCard : MonoBehaviour
{
	public GameObject TEST_PRE_MENU;
	
	/// <summary>
	/// Runs as a coroutine: UI input is enabled only after the fade-in has finished.
	/// </summary>
	private IEnumerator Start()
	{
		MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeIn())
			yield return null;
		GameManager.EnableUIControl();
	}
	
	/// <summary>
	/// Input stays disabled while fading out, and is enabled again once the previous menu is
	/// reactivated.
	/// </summary>
	private IEnumerator OnBackButtonClick(GameObject _game_object)
	{
		GameManager.DisableUIControl();
		
		MenuFade.PlayFadeOut(true, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeOut())
			yield return null;
		
		// Destroy takes effect at the end of the frame, so the steps below run up to the first
		// yield of the fade-in wait.
		Destroy(gameObject);
		
		if (TEST_PRE_MENU)
			TEST_PRE_MENU.SetActive(true);
		
		GameManager.EnableUIControl();
		
		MenuFade.PlayFadeIn(true, MenuFade.FadeDepth.Bottom);
		while (!MenuFade.IsFadeIn())
			yield return null;
		
	}
}
