/*
 * Runs client login and asset download as state machines that advance one step per frame.
 * StartupConnection, TouchStartConnection, AnywayDownload and TaltetiaAuth each call their Step
 * method once per yielded frame until the state is End. A Request state sends a call or starts the
 * AssetDownloader, then parks in a Wait state that only a callback or a polled result can leave.
 * Errors pass through ShowError and WaitShowError, which use a reserve state to choose between
 * retrying, restarting and returning to the title. GD key, player id, udkey and hosts are mirrored
 * between Network.instance and the saved network records and saved after each change. UI hooks
 * into downloads through events, which the first three Init methods clear, so handlers must be
 * attached after Init.
 */
using UnityEngine;
using System;
using System.Collections;
using libgss;
using Net;
using Network = libgss.Network;

/// <summary>
/// One instance holds the state of all four flows. m_err_msg, m_on_setup_download, m_loaded_obj,
/// m_device_move_task_id and the events are shared between them, so running two flows on the same
/// instance at once would mix these fields.
/// </summary>
public class GnLogin
{
	/// <summary>
	/// Error shown by the next ShowError state. Callbacks and download checks set it, and
	/// ShowMessageEx or ShowMessageEx2 displays it. NeedReturnToTitle also reads it to decide where
	/// WaitShowError goes.
	/// </summary>
	public NetTask.ErrMsg m_err_msg;

	//  Startup/Touch/DL メソッドでのアセットダウンロードデリゲート
	public delegate void AssetDownloadEventDelegate( AssetDownloader.ProgressInfo _info );
	/// <summary>
	/// Raised once, with AssetDownloader.GetProgressInfo(), on the frame the download starts, after
	/// the readiness check passes and StartDownloadAsset has been called.
	/// </summary>
	public event AssetDownloadEventDelegate OnStartAssetDownload;
	/// <summary>
	/// Raised every frame of the download wait, before IsDownloading is checked, so it also fires
	/// on the frame the download stops and a UI sees the final figures.
	/// </summary>
	public event AssetDownloadEventDelegate OnUpdateAssetDownload;
	/// <summary>
	/// Raised once after a download ends without error. OnStartAssetUnpack follows it in the same
	/// frame.
	/// </summary>
	public event AssetDownloadEventDelegate OnEndAssetDownload;
	public event AssetDownloadEventDelegate OnStartAssetUnpack;
	/// <summary>
	/// Raised every frame of the unpack wait, before IsDone is checked.
	/// </summary>
	public event AssetDownloadEventDelegate OnUpdateAssetUnpack;
	/// <summary>
	/// Raised once after unpacking finishes without error, before versions are saved or the Restart
	/// scene is loaded.
	/// </summary>
	public event AssetDownloadEventDelegate OnEndAssetUnpack;
	//  ダウンロードメニューの準備完了済み
	public event Func<bool> IsReadyDownloadMenu;
	//  ダウンロードメニューのコルーチン
	public delegate IEnumerator AssetDownloadEventEnumerableDelegate( AssetDownloader.ProgressInfo _info );
	/// <summary>
	/// Returns a coroutine that the Step methods drive by hand, one MoveNext per frame. Its last
	/// non-null Current is passed to OnSetupDownloadMenu. With several handlers attached, only the
	/// enumerator from the last one is kept.
	/// </summary>
	public event AssetDownloadEventEnumerableDelegate OnLoadDownloadMenu;
	//  ダウンロードメニューの読み込み完了
	public delegate void AssetDownloadEventParamDelegate( AssetDownloader.ProgressInfo _info, object _param = null );
	/// <summary>
	/// Called with the object loaded by OnLoadDownloadMenu, or with m_loaded_obj as it stands when
	/// no loader is attached. A handler may subscribe to the other download events from inside this
	/// call, as DownloadSubAsset does.
	/// </summary>
	public event AssetDownloadEventParamDelegate OnSetupDownloadMenu;
	//  アセットエラー発生
	public event System.Action OnError;
	//  共通非同期ダウンロード初期化関数
	private void InitAssetDownloadEventDelegate() {
		// Drops every handler so a reused instance does not call listeners from an earlier run.
		// Anything subscribed before an Init call is therefore lost.
		IsReadyDownloadMenu			= null;
		OnLoadDownloadMenu			= null;
		OnSetupDownloadMenu			= null;

		OnStartAssetDownload		= null;
		OnUpdateAssetDownload		= null;
		OnEndAssetDownload			= null;
		OnStartAssetUnpack			= null;
		OnUpdateAssetUnpack			= null;
		OnEndAssetUnpack			= null;

		OnError						= null;

		m_err_msg					= NetTask.ErrMsg.None;
	}

	//================================================================================
	//////////////////////////////////////////////////////////////////////////////////
	//================================================================================
	//  Startup Connection
	
	private enum StartupConnectionState {
		/// <summary>
		/// Each Request state sends one call and moves to its Wait state. The Wait states contain
		/// no code, and the callback chosen at send time assigns the next state.
		/// </summary>
		CheckNetworkSystemData,
		RequestConfigServer,
		WaitConfigServer,
		RequestRegistTaltetia,
		WaitRegistTaltetia,
		RequestCreateNewGDKey,
		WaitCreateNewGDKey,
		RequestDeleteGDKey,
		WaitDeleteGDKey,
		RequestDeleteChara,
		WaitDeleteChara,
		RequestLoginGSS,
		WaitLoginGSS,
		RequestDataMove,
		WaitDataMove,
		AfterLogin,
		RequestFirstDataDownload,
		WaitFirstDataDownloadStart,
		WaitFirstDataDownloadMenuWait,
		WaitFirstDataDownloadMenuReady,
		WaitFirstDataDownload,
		WaitFirstDataUnpack,
		ShowRestart,
		WaitShowRestart,
		ShowError,
		WaitShowError,
		End,
		/// <summary>
		/// Set after returning to the title from the delete flow. The default case leaves this
		/// state unchanged, and since it is not End, StartupConnection keeps yielding every frame.
		/// </summary>
		EndStop,
	}
	/// <summary>
	/// Current startup step. Both StartupConnectionStep and the network callbacks it registers
	/// write it.
	/// </summary>
	private StartupConnectionState m_startup_connection_state;
	/// <summary>
	/// Decides where WaitShowError goes. End restarts from CheckNetworkSystemData,
	/// RequestDeleteChara returns to the title, and any other value reruns that state. Request
	/// states that can be retried set it before they send.
	/// </summary>
	private StartupConnectionState m_startup_connection_state_reserve;
	/// <summary>
	/// Failed login response kept so that ShowError can show the new-version or maintenance
	/// message. It is cleared once shown.
	/// </summary>
	private LoginResponse m_startup_login_response;
	/// <summary>
	/// When true, registration goes to RequestDeleteChara instead of login, no logged-in message is
	/// shown, and the flow ends right after login without checking assets.
	/// </summary>
	private bool m_startup_delete_chara;
	/// <summary>
	/// Enumerator returned by OnLoadDownloadMenu. The menu-wait states of all three download flows
	/// step it once per frame.
	/// </summary>
	private IEnumerator m_on_setup_download;
	/// <summary>
	/// Last non-null value the menu coroutine yielded. It is reset to null whenever a new loader
	/// starts.
	/// </summary>
	private object m_loaded_obj;

	//  スタートアップ自動ログイン初期化関数
	public void InitStartupConnection( bool _delete_gdkey = false ) {
		// Reserve starts at End, so an error before any retryable request restarts the whole flow
		// from the config check.
		m_startup_connection_state			= StartupConnectionState.CheckNetworkSystemData;
		m_startup_connection_state_reserve	= StartupConnectionState.End;

		// The parameter name mentions the GD key, but its value only sets the delete-chara flag
		// that routes registration and login.
		m_startup_delete_chara				= _delete_gdkey;

		InitAssetDownloadEventDelegate();

		NetTask.RefuseConnection			= false;
		NetTask.NoAssetCheckBlock			= false;
	}
	//  スタートアップ自動ログインコルーチン
	public IEnumerator StartupConnection() {
		GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
		nsys.Load( "" );

		GDDNetworkSystemDataSecondary nsys_secondary = PlayDataManager.NetworkSystemDataSecondary;
		nsys_secondary.Load( "" );

		// The SSL flag and PF client version are applied on every run, before the config check
		// decides whether the config server is contacted.
		Network.instance.isUseSslLogin = GameManager.HTTP_SSL_LOGIN;
		Network.instance.pfversion = GameManager.PF_HTTP_CLIENT_VERSION;
		// Loops until End, so a flow parked in EndStop never leaves this loop by itself.
		while ( m_startup_connection_state != StartupConnectionState.End ) {
			StartupConnectionStep();
			yield return null;
		}
	}
	//  スタートアップ自動ログイン処理
	private void StartupConnectionStep() {
		// Makes at most one transition per call. nsys and nsys_secondary are fetched again on each
		// call and captured by the callbacks registered here.
		GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
		GDDNetworkSystemDataSecondary nsys_secondary = PlayDataManager.NetworkSystemDataSecondary;
		switch ( m_startup_connection_state ) {
		case StartupConnectionState.CheckNetworkSystemData:
			{	//  NetworkSystemDataセーブデータの更新チェック
				// Any saved configVersion that differs from the build's HTTP_CLIENT_VERSION forces
				// a config fetch, and so does an empty one. For example, after a startup error
				// clears configVersion to empty, the compare is nonzero and the flow goes to
				// RequestConfigServer.
				if ( string.Compare( nsys.configVersion, GameManager.HTTP_CLIENT_VERSION ) != 0 ) {
					//  コンフィグVersionが変わったらコンフィグサーバーにアクセス
					m_startup_connection_state = StartupConnectionState.RequestConfigServer;
				} else {
					// Otherwise the hosts cached by the last successful config fetch are pushed
					// into Network.instance, and no config request is made.
					Network.instance.host = nsys.configHttpHost;
					Network.instance.sslhost = nsys.confHttpsHost;
					Network.instance.pfhost = nsys.confPfAuthHost;
					Network.instance.pfapihost = nsys.confPfApiHost;
					Network.instance.publicAssetRoot = nsys.confAssetHost;
					Network.instance.clientVersion				= nsys.configVersion;
					Network.instance.isRelease					= nsys.isRelease;
					Network.instance.initMaintenanceServerUrlBase( GameManager.HTTP_CONFIG_SERVER );
					// In non-SSL builds the client version sent to servers is replaced after it
					// has been copied from the save.
					if( !GameManager.HTTP_SSL_LOGIN ){
						Network.instance.clientVersion						= "develop";
					}
					Debug.Log("### "+Network.instance.host );
					Debug.Log("### "+Network.instance.sslhost );
					Debug.Log("### "+Network.instance.pfhost );
					Debug.Log("### "+Network.instance.pfapihost );
					Debug.Log("### "+Network.instance.publicAssetRoot );
					Debug.Log("### "+Network.instance.clientVersion );
					
					//  UDKey
					if ( !string.IsNullOrEmpty( nsys_secondary.udkey ) ) {
						Network.instance.udkey = nsys_secondary.udkey;
					}
					//  GDKey
					if ( !string.IsNullOrEmpty( nsys.gdkey ) ) {
						Network.instance.gdkey = nsys.gdkey;
					}
					//  PlayerID
					if ( !string.IsNullOrEmpty( nsys.playerId ) ) {
						Network.instance.playerId = nsys.playerId;
					}
					//  パブリック確認のためにAPKEYを切り替える
					if ( GameManager.IsHTTPPFPublic() )
					{
						Network.instance.pfapkey = GameManager.HTTP_APKEY_PUB;
					} else
					{
						Network.instance.pfapkey = GameManager.HTTP_APKEY_DEV;
					}
					// Registration always follows a matching config, whether the hosts came from
					// the save or from a fresh fetch, because a successful fetch loops back
					// through this state.
					m_startup_connection_state = StartupConnectionState.RequestRegistTaltetia;
				}
			}
			break;
		case StartupConnectionState.RequestConfigServer:
			{	//  コンフィグサーバーへアクセス
				// On success the callback copies the hosts Network.instance now holds into the
				// save, marks configVersion as current and sets syncForce. It then goes back to
				// CheckNetworkSystemData, which matches and applies them.
				Network.instance.initWithConfigServer(
					GameManager.HTTP_CONFIG_SERVER,
					GameManager.HTTP_CLIENT_VERSION,
					GameManager.HTTP_DEVICE_TYPE,
					delegate( int code, string mess ) {
						if (Response.isSuccessHttpStatus(code)) {
							nsys.isRelease				= Network.instance.isRelease;
							nsys.configHttpHost			= Network.instance.host;
							nsys.confHttpsHost			= Network.instance.sslhost;
							nsys.confPfAuthHost			= Network.instance.pfhost;
							nsys.confPfApiHost			= Network.instance.pfapihost;
							nsys.confAssetHost			= Network.instance.publicAssetRoot;
							nsys.configVersion			= GameManager.HTTP_CLIENT_VERSION;
							nsys.syncForce				= true;	//	HTTP_CLIENT_VERSIONが更新されたら強制同期する
							nsys.Save();
							if( !GameManager.HTTP_SSL_LOGIN ){
								Network.instance.clientVersion						= "develop";
							}
							m_startup_connection_state	= StartupConnectionState.CheckNetworkSystemData;
						} else {
							// A non-success HTTP status becomes the error. Reserve is still End at
							// this point, so after the message the flow restarts from the config
							// check.
							m_err_msg					= NetTask.GetErrorMsgFromResponseCode( code );
							m_startup_connection_state	= StartupConnectionState.ShowError;
						}
						return;
					}
				);
				m_startup_connection_state				= StartupConnectionState.WaitConfigServer;
			}
			break;
		// Only the callback can leave this state. If it never fires, the flow stays here.
		case StartupConnectionState.WaitConfigServer:
			{	//  レスポンス待ち
			}
			break;
		case StartupConnectionState.RequestRegistTaltetia:
			{	//  UDKey取得してGDKey取得、もしくはNewGDKeyをプレイヤーに登録
				// The logged-in message is skipped in the delete flow.
				if( !m_startup_delete_chara ){
					LoginMessage.Show( LoginMessage.LOGIN_MESSAGE_TYPE.LOGGED_IN, false );
				}
				// The gdkeys array in the uds_init_pfdata response decides the path. With at least
				// one entry, the first entry becomes the GD key. With none, a new key is created.
				PFApiRequest pf_req						= new PFApiRequest( PFApiRequest.RequestApi.uds_init_pfdata );
				pf_req.setCallback(
					delegate( PFApiResponse x ) {
						if ( x.success ) {
							if ( x.IsSuccess ) {
								//  レスポンス成功
								string store_udkey		= nsys_secondary.udkey;
								nsys_secondary.udkey	= Network.instance.udkey;
								JSONObject json			= x.GetJson();
								JSONObject j_gdkeys		= json.get( "gdkeys" );
								if ( j_gdkeys != null && Net.JSONHelper.GetArrayCount( j_gdkeys ) > 0 ) {
									bool save_flag		= false;
									string new_gdkey	= Net.JSONHelper.GetString( j_gdkeys, 0 );
									// A missing current key, or one that differs from the server's
									// key, is replaced, and the auth token is cleared. Example:
									// current empty and server k1 sets first_flg, so playerId is
									// emptied and filled from gdkey after login. Current k0 and
									// server k1 sets playerId to k1 directly.
									if ( string.IsNullOrEmpty( Network.instance.gdkey ) || string.Compare( new_gdkey, Network.instance.gdkey ) != 0 ) {
										bool first_flg	= string.IsNullOrEmpty( Network.instance.gdkey );
										Network.instance.gdkey	= new_gdkey;
										Network.instance.authToken = "";
										nsys.gdkey = Network.instance.gdkey;
										if( first_flg ){
											Network.instance.playerId = "";
											nsys.playerId = "";
										}else{
											Network.instance.playerId = Network.instance.gdkey;
											nsys.playerId = Network.instance.gdkey;
										}
										// syncForce later makes the touch-start flow fetch all
										// server save data instead of keeping the local save.
										PlayDataManager.NetworkSystemData.syncForce	= true;
										save_flag			= true;
									}
									if ( save_flag ) {
										nsys.Save();
										// The secondary record is written only when the udkey
										// changed or its save file does not exist yet.
										if ( store_udkey != nsys_secondary.udkey || !SaveData.SaveDataFileExist( SaveData.SaveType.NetworkSecondary ) ) {
											nsys_secondary.Save();
											store_udkey		= nsys_secondary.udkey;
										}
									} else {
										// When the server key matched, Network.instance is set
										// back to the saved key.
										Network.instance.gdkey	= nsys.gdkey;
									}
									if ( m_startup_delete_chara ) {
										m_startup_connection_state	= StartupConnectionState.RequestDeleteChara;
									} else {
										m_startup_connection_state	= StartupConnectionState.RequestLoginGSS;
									}
								} else {
									// A missing or empty gdkeys array means no key exists yet, so
									// one is created.
									m_startup_connection_state	= StartupConnectionState.RequestCreateNewGDKey;
								}
								// Link status is read on every successful response, whichever
								// branch was taken, and is saved with nsys.
								JSONObject j_link		= json.get( "is_linked" );
								if ( j_link != null ) {
									nsys.linked			= j_link.toBool();
								}
								// nsys is saved unconditionally so the udkey and link status
								// persist even when the key did not change. The secondary check
								// repeats because store_udkey was only updated if the save above
								// ran.
								nsys.Save();
								if ( store_udkey != nsys_secondary.udkey || !SaveData.SaveDataFileExist( SaveData.SaveType.NetworkSecondary ) ) {
									nsys_secondary.Save();
									store_udkey		= nsys_secondary.udkey;
								}
								// The udkey is also handed to KeyStorePlugin. ShowError later asks
								// KeyStorePlugin whether a udkey exists when choosing the
								// new-version message.
								KeyStorePlugin.SetUdkey( Network.instance.udkey );
							} else {
								//  レスポンス失敗
								m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
								// A transport success with a failed result gets the generic error.
								// Transport failures below get a message from the response code
								// instead.
								m_startup_connection_state	= StartupConnectionState.ShowError;
							}
						} else {
							//  通信失敗
							m_err_msg					= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_startup_connection_state	= StartupConnectionState.ShowError;
						}
						return;
					} );
				// The wait state is set before send. If the callback runs during send, it can then
				// move the state on without being overwritten by WaitRegistTaltetia.
				m_startup_connection_state	 			= StartupConnectionState.WaitRegistTaltetia;
				Network.instance.send( pf_req );
			}
			break;
		case StartupConnectionState.WaitRegistTaltetia:
			{	//  レスポンス待ち
			}
			break;
		case StartupConnectionState.RequestCreateNewGDKey:
			{	//  新規GDKCreate
				// Asks uds_new_pfdata for a new key. A key already in the save is kept, and the
				// new one is then ignored.
				PFApiRequest pf_req						= new PFApiRequest( PFApiRequest.RequestApi.uds_new_pfdata );
				pf_req.setCallback(
					delegate( PFApiResponse x ) {
						if ( x.success ) {
							if ( x.IsSuccess ) {
								//  レスポンス成功
								JSONObject json			= x.GetJson();
								JSONObject j_gdkey		= json.get( "gdkey" );
								if ( j_gdkey != null ) {
									//  gdkey
									int count			= JSONHelper.GetArrayCount( j_gdkey );
									string new_gdkey	= JSONHelper.GetString( j_gdkey );
									// Only an empty saved key is filled. Example: saved empty and
									// returned k2 gives k2, while saved k1 keeps k1.
									// Network.instance then takes the saved value either way.
									if ( !string.IsNullOrEmpty( new_gdkey ) && string.IsNullOrEmpty( nsys.gdkey ) ) {
										nsys.gdkey = new_gdkey;
									}
									Network.instance.gdkey	= nsys.gdkey;
									m_startup_connection_state	= StartupConnectionState.RequestLoginGSS;
									nsys.Save();
								} else {
									//  レスポンス失敗
									m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
									// A successful response without a gdkey field counts as a
									// failure.
									m_startup_connection_state	= StartupConnectionState.ShowError;
								}
							} else {
								//  レスポンス失敗
								m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
								m_startup_connection_state	= StartupConnectionState.ShowError;
							}
						} else {
							//  通信失敗
							m_err_msg					= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_startup_connection_state	= StartupConnectionState.ShowError;
						}
						return;
					} );
				Network.instance.send( pf_req );
				m_startup_connection_state				= StartupConnectionState.WaitCreateNewGDKey;
			}
			break;
		case StartupConnectionState.WaitCreateNewGDKey:
			{	//  レスポンス待ち
			}
			break;
		case StartupConnectionState.RequestDeleteChara:
			{	//  本来キャラデータ削除（Secondaryは残す）
				// With this reserve, WaitShowError returns to the title after a failure instead of
				// retrying the delete.
				m_startup_connection_state_reserve			= StartupConnectionState.RequestDeleteChara;
				ActionTask act_task							= new ActionTask();
				// Server game data is deleted first. Only when that succeeds is the pfdata key
				// deleted.
				act_task.Add( ActionApi.GameDataStored_delete_game_data(),
					(result, p) => {
						if ( result.success ) {
							m_startup_connection_state		= StartupConnectionState.RequestDeleteGDKey;
						} else {
							m_err_msg						= NetTask.GetErrorMsgFromResponseCode( result.responseCode );
							m_startup_connection_state		= StartupConnectionState.ShowError;
						}
					}
				);
				TaskPlayer.RegistTask( act_task );
				m_startup_connection_state					= StartupConnectionState.WaitDeleteChara;
			}
			break;
		case StartupConnectionState.WaitDeleteChara:
			{	//  レスポンス待ち
			}
			break;
		case StartupConnectionState.RequestDeleteGDKey:
			{	// pfdataサーバーのデータ削除
				// A failure here reruns this pfdata deletion after the message, because reserve
				// points back at this state.
				m_startup_connection_state_reserve			= StartupConnectionState.RequestDeleteGDKey;
				PFApiRequest pf_req							= new PFApiRequest( PFApiRequest.RequestApi.uds_del_pfdata );
				pf_req.setCallback(
					delegate( PFApiResponse x ) {
						if ( x.success ) {
							if ( x.IsSuccess ) {
								//  レスポンス成功
								Network.instance.gdkey		= "";
								Network.instance.playerId	= "";
								nsys.gdkey					= "";
								nsys.playerId					= "";
								Network.instance.authToken	= "";
								//  通信が中断された場合にも最新の状態が保持されるよう、ここで保存を行う
								nsys.Save();
								m_startup_connection_state	= StartupConnectionState.RequestCreateNewGDKey;
							} else {
								//  レスポンス失敗
								m_startup_connection_state	= StartupConnectionState.ShowError;
							}
						} else {
							//  通信失敗
							m_err_msg					= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_startup_connection_state	= StartupConnectionState.ShowError;
						}
						return;
					} );
				Network.instance.send( pf_req );
				m_startup_connection_state	 				= StartupConnectionState.WaitDeleteGDKey;
			}
			break;
		case StartupConnectionState.WaitDeleteGDKey:
			{	//  レスポンス待ち
			}
			break;
		case StartupConnectionState.RequestLoginGSS:
			{	//  GDS用GDKeyでログイン
				// Logs in with the current playerId, which is empty after a key change on first
				// registration. The prologue-clear flag is sent along with it.
				LoginRequest req							= new LoginRequest( Network.instance.playerId, /*playerName*/"", GameManager.HTTP_DEVICE_TYPE, GameManager.HTTP_DEVICE_TYPE, PlayDataManager.IsPrologeClearFlg );
				req.setCallback(
					delegate( LoginResponse x ) {
						// The loading message stays up only on the path that continues to
						// AfterLogin, where the login message is shown in its place.
						bool is_close_loading				= true;
						if ( x.success ) {
							// An empty playerId becomes the gdkey after a successful login and is
							// saved, so the next launch logs in with that id.
							if ( string.IsNullOrEmpty( Network.instance.playerId ) ) {
								Network.instance.playerId	= Network.instance.gdkey;
							}
							nsys.playerId					= Network.instance.playerId;
							nsys.Save();
							//  通常の起動処理の継続
							if ( m_startup_delete_chara ) {
								// The delete flow stops here and does not check or download
								// assets.
								m_startup_connection_state	= StartupConnectionState.End;
							} else {
								m_startup_connection_state	= StartupConnectionState.AfterLogin;
								is_close_loading	 		= false;
							}
						} else {
							//  通信失敗
							m_err_msg					= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_startup_connection_state	= StartupConnectionState.ShowError;
							// Kept so ShowError can detect a new client version or maintenance
							// from this response.
							m_startup_login_response	= x;
						}

						if ( is_close_loading ) {
							LoginMessage.Hide( false );
						} else {
							LoginMessage.Show( LoginMessage.LOGIN_MESSAGE_TYPE.LOGIN, false );
						}
						return;
					} );
				Network.instance.send( req );
				m_startup_connection_state	= StartupConnectionState.WaitLoginGSS;
			}
			break;
		case StartupConnectionState.WaitLoginGSS:
			{	//  レスポンス待ち
			}
			break;
		case StartupConnectionState.RequestDataMove:
			{	//  8.Internal版 デバイス移行処理
				// Sets NoAssetCheckOnce and NoSaveSyncFlag before registering, as every
				// NetTask.Regist call in this class does.
				NetTask.NoAssetCheckOnce		= true;
				NetTask.NoSaveSyncFlag			= true;
				// The task id is polled each frame in WaitDataMove rather than through a callback.
				m_device_move_task_id			= NetTask.Regist(
													ActionApi.DeviceMoveStored_moved_info(),
													null,false,false
													);
				m_startup_connection_state		= StartupConnectionState.WaitDataMove;
			}
			break;
		case StartupConnectionState.WaitDataMove:
			{	//  8.Internal版 デバイス移行処理
				// Stays in this state until NetTask reports the task done, then reads its result
				// once.
				if ( !NetTask.IsDone( m_device_move_task_id ) ) {
					break;
				}
				DeviceMoveStoredAction.ResponseParam_moved_info res
												= ActionApi.DeviceMoveStored_moved_infoResponse( NetTask.GetResult( m_device_move_task_id ) );
				// A null parsed result and is_ok false both lead to the generic error.
				if ( res != null ) {
					if ( res.is_ok ) {
						// On success the forced sync and reset sync type are saved. isDeviceMove
						// is cleared so that the next completed asset check saves the version
						// instead of routing back to the data move.
						PlayDataManager.NetworkSystemData.syncForce		= true;
						PlayDataManager.NetworkSystemData.ResetSvGamedataSyncType();
						PlayDataManager.NetworkSystemData.Save();
						Network.instance.isDeviceMove		= false;
						// After a device move the public assets are checked again.
						m_startup_connection_state			= StartupConnectionState.RequestFirstDataDownload;
					} else {
						m_err_msg							= NetTask.ErrMsg.GeneralFailureNoNum;
						m_startup_connection_state			= StartupConnectionState.ShowError;
					}
				} else {
					m_err_msg								= NetTask.ErrMsg.GeneralFailureNoNum;
					m_startup_connection_state				= StartupConnectionState.ShowError;
				}
			}
			break;
		case StartupConnectionState.AfterLogin:
			{	//  ログイン処理後のメッセージ表示等の後処理
				// While LoginMessage is busy the state does not change, and the loading overlay
				// and fade delay are reset every frame in the meantime.
				if ( LoginMessage.CheckBusy() ) {
					NowLoading.Hide(false);
					MenuFade.SetLodingDelay( 0 );
				} else {
					// Choosing DOWNLOAD empties downloadVersion, so the following check starts
					// with an empty CurrentAssetVersion.
					LoginMessage.LOGIN_MESSAGE_RESULT res	= LoginMessage.GetResult();
					if( res == LoginMessage.LOGIN_MESSAGE_RESULT.DOWNLOAD ){
						nsys.downloadVersion			= "";
						nsys.Save();
					}
					m_startup_connection_state		= StartupConnectionState.RequestFirstDataDownload;
					break;
				}
			}
			break;
		case StartupConnectionState.RequestFirstDataDownload:
			{	//  最終アセットチェック
				//  NetTaskで二度チェックしないように
				m_startup_connection_state_reserve	= StartupConnectionState.RequestFirstDataDownload;
				// Errors from an earlier run are cleared before the downloader is set up. Version
				// and base path come from values saved by the config fetch and earlier downloads.
				AssetDownloader.ResetError();
				AssetDownloader.CurrentAssetVersion	= nsys.downloadVersion;
				AssetDownloader.BasePath			= Network.instance.publicAssetRoot;
				AssetDownloader.TargetAssetType		= AssetDownloader.AssetType.Public;
				AssetDownloader.CurrentDateTime		= GameManager.NowServerTime;
				// A false return fails at once. Otherwise the check runs asynchronously and the
				// next state polls IsEndCheckAsset.
				if ( AssetDownloader.StartCheckAsset( false ) ) {
					m_startup_connection_state		= StartupConnectionState.WaitFirstDataDownloadStart;
				} else {
					m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
					m_startup_connection_state		= StartupConnectionState.ShowError;
				}
			}
			break;
		case StartupConnectionState.WaitFirstDataDownloadStart:
			{	//  ダウンロード開始待ち＆表示＆インスペクタ進行
				// Once checking ends there are three outcomes: an error, nothing to download, or a
				// download that needs the menu.
				if ( AssetDownloader.IsEndCheckAsset() ) {
					if ( AssetDownloader.HasError() ) {
						m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
						m_startup_connection_state		= StartupConnectionState.ShowError;
					} else if ( AssetDownloader.IsDone() ) {
						//  共通必須アセットのダウンロードは不要
						if ( Network.instance.isDeviceMove ) {
							// With nothing to download, a pending device move runs first. Its
							// success returns to RequestFirstDataDownload, and the version is
							// saved only when no move is pending.
							m_startup_connection_state = StartupConnectionState.RequestDataMove;
						} else {
							nsys.downloadVersion			= AssetDownloader.CurrentAssetVersion;
							nsys.Save();
							m_startup_connection_state		= StartupConnectionState.End;
						}
					} else {

						//  ダウンロードメニューの表示
						if ( OnLoadDownloadMenu != null ) {
							// With a loader attached, its coroutine is stepped first. Without one,
							// the setup handler is called at once with whatever m_loaded_obj
							// holds.
							m_on_setup_download				= OnLoadDownloadMenu( AssetDownloader.GetProgressInfo() );
							m_loaded_obj					= null;
							m_startup_connection_state		= StartupConnectionState.WaitFirstDataDownloadMenuWait;
						} else	if ( OnSetupDownloadMenu != null ) {
							OnSetupDownloadMenu( AssetDownloader.GetProgressInfo(), m_loaded_obj );
							m_startup_connection_state		= StartupConnectionState.WaitFirstDataDownloadMenuReady;
						} else {
							//  本来ここに来るのはバグ！
							m_startup_connection_state		= StartupConnectionState.ShowError;
						}
					}
				}
			}
			break;
		case StartupConnectionState.WaitFirstDataDownloadMenuWait:
			{	//  メニュー読み込み終了待ち
				if ( m_on_setup_download != null ) {
					// Current is read before MoveNext, so each yielded value is captured on the
					// following frame. The final yield is captured on the frame MoveNext returns
					// false, just before setup runs.
					if ( m_on_setup_download.Current != null ) {
						m_loaded_obj				= m_on_setup_download.Current;
					}
					if ( m_on_setup_download.MoveNext() ) {
						//  更新中
						break;
					} else {
						//  読み込みコルーチン終了
						if ( OnSetupDownloadMenu != null ) {
							OnSetupDownloadMenu( AssetDownloader.GetProgressInfo(), m_loaded_obj );
							m_startup_connection_state	= StartupConnectionState.WaitFirstDataDownloadMenuReady;
						}
					}
				} else {
					//  本来ここに来るのはバグ
					m_startup_connection_state		= StartupConnectionState.ShowError;
					break;
				}
			}
			break;
		case StartupConnectionState.WaitFirstDataDownloadMenuReady:
			{	//  メニュー読み込み・準備処理完了待ち
				// A null readiness check counts as ready, and the download starts on the same
				// frame the menu reports ready.
				if ( IsReadyDownloadMenu == null || IsReadyDownloadMenu() ) {
					m_startup_connection_state		= StartupConnectionState.WaitFirstDataDownload;
					AssetDownloader.StartDownloadAsset();

					if ( OnStartAssetDownload != null ) {
						OnStartAssetDownload( AssetDownloader.GetProgressInfo() );
					}
				}
			}
			break;
		case StartupConnectionState.WaitFirstDataDownload:
			{	//  ダウンロード終了待ち＆インスペクタ進行
				if ( OnUpdateAssetDownload != null ) {
					OnUpdateAssetDownload( AssetDownloader.GetProgressInfo() );
				}
				// Progress was reported above before this check, so the end of the download is
				// detected one update after the last progress call.
				if ( !AssetDownloader.IsDownloading() ) {
					if ( AssetDownloader.HasError() ) {
						m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
						m_startup_connection_state		= StartupConnectionState.ShowError;
					} else {
						if ( OnEndAssetDownload != null ) {
							OnEndAssetDownload( AssetDownloader.GetProgressInfo() );
						}
						if ( OnStartAssetUnpack != null ) {
							OnStartAssetUnpack( AssetDownloader.GetProgressInfo() );
						}
						// The end-download and start-unpack events fire together. After that, the
						// unpack wait polls IsDone.
						m_startup_connection_state		= StartupConnectionState.WaitFirstDataUnpack;
					}
				}
			}
			break;
		case StartupConnectionState.WaitFirstDataUnpack:
			{	//  展開終了待ち＆インスペクタ進行
				if ( OnUpdateAssetUnpack != null ) {
					OnUpdateAssetUnpack( AssetDownloader.GetProgressInfo() );
				}
				if ( AssetDownloader.IsDone() ) {
					if ( AssetDownloader.HasError() ) {
						m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
						m_startup_connection_state		= StartupConnectionState.ShowError;
					} else {
						if ( OnEndAssetUnpack != null ) {
							OnEndAssetUnpack( AssetDownloader.GetProgressInfo() );
						}
						// A successful unpack updates network data through GnUtil, loads the
						// Restart scene and ends the flow, without returning to the login steps.
						GnUtil.UpdateNetworkSystemDataOnAssetUpdated();
						Application.LoadLevel("Restart");
						m_startup_connection_state		= StartupConnectionState.End;
					}
				}
			}	// StartupConnectionState.WaitFirstDataUnpack
			break;
		case StartupConnectionState.ShowError:
			{	//  エラー表示
				// OnError fires before any message is chosen or shown.
				if ( OnError != null ) {
					OnError();
				}
				bool close_login_msg	= true;
				// Priority is new client, then maintenance, then m_err_msg. Only a stored login
				// response can trigger the first two.
				if ( m_startup_login_response != null && m_startup_login_response.HasNewClient ) {
					NetTask.StoreURL		= m_startup_login_response.NewDownloadAddress;
					NetTask.NewClientVersion	= m_startup_login_response.NewClientVerion;
					// The new-version message depends on whether KeyStorePlugin already has a
					// udkey, which successful registration stores.
					if ( KeyStorePlugin.IsExistUdkey() ) {
						NetTask.ShowMessageEx2( NetTask.ErrMsg.NewVersionArrival200Already );
					} else {
						NetTask.ShowMessageEx2( NetTask.ErrMsg.NewVersionArrival200 );
					}
				} else if ( m_startup_login_response != null &&  m_startup_login_response.code == libGSSCode.ServerMaintenance ) {
					NetTask.ShowMessageEx2( NetTask.ErrMsg.Maintenance );
				} else {
					NetTask.ShowMessageEx2( m_err_msg );
					// Only an error in the normal flow with reserve End clears configVersion. That
					// makes the restart at CheckNetworkSystemData fetch the config again.
					if ( !m_startup_delete_chara && m_startup_connection_state_reserve == StartupConnectionState.End ) {
						nsys.configVersion	= "";
					}
				}

				// The login message is closed fully only when reserve is End. Retryable and
				// delete-flow errors pass false.
				if(m_startup_connection_state_reserve != StartupConnectionState.End){
					close_login_msg	= false;
				}
				LoginMessage.Hide( close_login_msg );
				// Cleared so a later, unrelated error does not show the new-version message again.
				m_startup_login_response		= null;
				m_startup_connection_state		= StartupConnectionState.WaitShowError;
	 		}
			break;
		case StartupConnectionState.WaitShowError:
			{	//  エラーメッセージの表示終了待ち
				// Waits until the message is dismissed, then routes by reserve and resets it to
				// End for retries. Example: a failed pfdata delete leaves reserve at
				// RequestDeleteGDKey, so that request is sent again.
				if ( !NetTask.IsShowMessageEx() ) {
					if ( m_startup_connection_state_reserve == StartupConnectionState.End ) {
						m_startup_connection_state	= StartupConnectionState.CheckNetworkSystemData;
					} else if ( m_startup_connection_state_reserve == StartupConnectionState.RequestDeleteChara ) {
						m_startup_connection_state_reserve	= StartupConnectionState.End;
						GameManager.ReturnToTitle();
						m_startup_connection_state			= StartupConnectionState.EndStop;
					} else {
						m_startup_connection_state	= m_startup_connection_state_reserve;
						m_startup_connection_state_reserve	= StartupConnectionState.End;
					}
					LoginMessage.Hide( false );
				}
			}	// StartupConnectionState.WaitShowError
			break;
		default:
			break;
		}
	}



	//================================================================================
	//////////////////////////////////////////////////////////////////////////////////
	//================================================================================
	//  Touch Start Connection

	private enum TouchStartConnectionState {
		/// <summary>
		/// On success the flow runs PF login (or key creation), then GSS login, public asset check
		/// and download, server time, battle asset check, local save check, an optional server save
		/// fetch, and finally End.
		/// </summary>
		RequestPFLogin,
		WaitPFLogin,
		RequestCreateNewGDKey,
		WaitCreateNewGDKey,
		RequestGSSLogin,
		WaitGSSLogin,
		RequestServerTime,
		WaitServerTime,
		RequestLoadLocalSave,
		WaitLoadLocalSave,
		RequestGetAllSaveData,
		WaitGetAllSaveData,
		RequestDownloadDiffData,
		WaitDonwloadDiffDataCheck,
		WaitDonwloadDiffMenuWait,
		WaitDonwloadDiffDataMenuReady,
		WaitDonwloadDiffData,
		WaitUnpackDiffData,
		RequestDownloadDiffSubData,
		WaitDonwloadDiffSubDataCheck,
		WaitDonwloadDiffSubMenuWait,
		WaitDonwloadDiffSubDataMenuReady,
		WaitDonwloadDiffSubData,
		WaitUnpackDiffSubData,
		RequestDataMove,
		WaitDataMove,
		CheckSaveData,
		ShowError,
		WaitShowError,
		ToTitle,	//	ErrHandle > TitleSceneLoader
		End,
	}
	private TouchStartConnectionState m_touchstart_connection_state;
	/// <summary>
	/// After an error, WaitShowError resumes at this state unless it is ToTitle. Request states
	/// that can be retried set it before sending.
	/// </summary>
	private TouchStartConnectionState m_touchstart_connection_state_reserve;
	/// <summary>
	/// A new fetcher is created for each server save fetch and released when the fetch finishes.
	/// </summary>
	private GnGetSaveData m_gn_get_save_data;
	/// <summary>
	/// Copied from the save fetcher when its fetch ends, whether or not it failed.
	/// </summary>
	private bool m_is_done_sync_quest_status;
	private LoginResponse m_touchstart_login_response;
	/// <summary>
	/// Task id shared by the device move requests of all flows and by the server time request.
	/// </summary>
	private int m_device_move_task_id	= 0;
	private int m_get_server_time_task_id;

	public bool IsDoneSyncQuestStatus {
		get { return m_is_done_sync_quest_status; }
	}

	//  通信開始初期化関数
	public void InitTouchStartConnection() {
		// State and reserve both start at PF login, so an error raised before any request sets
		// reserve retries from the very beginning.
		m_touchstart_connection_state		= TouchStartConnectionState.RequestPFLogin;
		m_touchstart_connection_state_reserve	= TouchStartConnectionState.RequestPFLogin;
		m_gn_get_save_data					= null;
		m_touchstart_login_response			= null;

		InitAssetDownloadEventDelegate();

		NetTask.RefuseConnection			= false;
		NetTask.NoAssetCheckBlock			= false;
		// isChangeGDKey is recomputed later in RequestLoadLocalSave from player data and the
		// current key.
		PlayDataManager.NetworkSystemData.isChangeGDKey = false;
	}

	//  通信開始コルーチン
	public IEnumerator TouchStartConnection() {
		// Steps once per frame until End. The ToTitle case never changes the state, so the loop
		// keeps running while it calls ReturnToTitle.
		while ( m_touchstart_connection_state != TouchStartConnectionState.End ) {
			TouchStartConnectionStep();
			yield return null;
		}
		SaveData.ResetBuildFail();	//  コルーチン終了時にResetBuildFailを呼ぶ
	}
	//  通信開始処理
	private void TouchStartConnectionStep() {
		GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
		Network libnet = Network.instance;
		switch ( m_touchstart_connection_state ) {
		case TouchStartConnectionState.RequestPFLogin:
			{	//  PFログイン（gdkey取得）
				// Play data is reset and preloaded before the PF request, so RequestLoadLocalSave
				// compares against freshly loaded player data. The auth token is cleared before
				// sending.
				PlayDataManager.Reset( false, false );
				PlayDataManager.Load( PlayDataManager.SAVE_MODE.PRE_LOAD, false );
				libnet.authToken			= "";
				m_touchstart_connection_state_reserve	= TouchStartConnectionState.RequestPFLogin;
				PFApiRequest pf_req						= new PFApiRequest( PFApiRequest.RequestApi.uds_init_pfdata );
				pf_req.setCallback(
					delegate( PFApiResponse x ) {
						if ( x.success ) {
							if ( x.IsSuccess ) {
								//  レスポンス成功
								JSONObject json			= x.GetJson();
								JSONObject j_gdkeys		= json.get( "gdkeys" );
								if ( j_gdkeys != null && Net.JSONHelper.GetArrayCount( j_gdkeys ) > 0 ) {
									bool save_flag		= false;
									string new_gdkey	= Net.JSONHelper.GetString( j_gdkeys, 0 );
									// Same key rule as the startup registration, but the udkey and
									// the secondary record are not touched here.
									if ( string.IsNullOrEmpty( libnet.gdkey ) || string.Compare( new_gdkey, libnet.gdkey ) != 0 ) {
										bool first_flg		= false;
										if ( string.IsNullOrEmpty( libnet.gdkey ) ) {
											first_flg		= true;
										}
										libnet.gdkey		= new_gdkey;
										nsys.gdkey			= libnet.gdkey;
										if( first_flg ){
											Network.instance.playerId = "";
											nsys.playerId = "";
										}else{
											Network.instance.playerId = Network.instance.gdkey;
											nsys.playerId = Network.instance.gdkey;
										}
										PlayDataManager.NetworkSystemData.syncForce	= true;
										save_flag			= true;
									}
									if ( save_flag ) {
										nsys.Save();
									}
									//  AuthTokenが無ければログインからやり直す
									if ( string.IsNullOrEmpty( libnet.authToken ) ) {
										m_touchstart_connection_state	= TouchStartConnectionState.RequestGSSLogin;
									} else {
										m_touchstart_connection_state	= TouchStartConnectionState.RequestDownloadDiffData;
									}
								} else {
									// No returned keys means a new key is created before login.
									m_touchstart_connection_state	= TouchStartConnectionState.RequestCreateNewGDKey;
								}
								JSONObject j_link		= json.get( "is_linked" );
								if ( j_link != null ) {
									nsys.linked			= j_link.toBool();
								}
								nsys.Save();
							} else {
								//  レスポンス失敗
								m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
								m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
							}
						} else {
							//  通信失敗
							m_err_msg					= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
						}
						return;
					} );
				Network.instance.send( pf_req );
				m_touchstart_connection_state	 			= TouchStartConnectionState.WaitPFLogin;
			}
			break;
		case TouchStartConnectionState.WaitPFLogin:
			{	//  レスポンス待ち
			}
			break;
		case TouchStartConnectionState.RequestCreateNewGDKey:
			{	//  新規GDKCreate
				m_touchstart_connection_state_reserve	= TouchStartConnectionState.RequestCreateNewGDKey;
				PFApiRequest pf_req						= new PFApiRequest( PFApiRequest.RequestApi.uds_new_pfdata );
				pf_req.setCallback(
					delegate( PFApiResponse x ) {
						if ( x.success ) {
							if ( x.IsSuccess ) {
								//  レスポンス成功
								JSONObject json			= x.GetJson();
								JSONObject j_gdkey		= json.get( "gdkey" );
								if ( j_gdkey != null ) {
									//  gdkey
									string new_gdkey	= Net.JSONHelper.GetString( j_gdkey );
									// Unlike the startup version, the returned key always replaces
									// the saved one, and playerId and the token are cleared. The
									// GSS login that follows therefore sends an empty playerId.
									nsys.gdkey			= new_gdkey;
									libnet.gdkey		= new_gdkey;
									Network.instance.playerId = "";
									nsys.playerId = "";
									Network.instance.authToken = "";
									nsys.Save();
									m_touchstart_connection_state	= TouchStartConnectionState.RequestGSSLogin;
								} else {
									//  レスポンス失敗
									m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
									m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
								}
							} else {
								//  レスポンス失敗
								m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
								m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
							}
						} else {
							//  通信失敗
							m_err_msg					= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
						}
						return;
					} );
				Network.instance.send( pf_req );
				m_touchstart_connection_state	 			= TouchStartConnectionState.WaitCreateNewGDKey;
			}
			break;
		case TouchStartConnectionState.WaitCreateNewGDKey:
			{	//  レスポンス待ち
			}
			break;
		case TouchStartConnectionState.RequestGSSLogin:
			{	//  GDS用GDKeyでログイン
				m_touchstart_connection_state_reserve			= TouchStartConnectionState.RequestGSSLogin;
				// Reserve makes an ordinary login failure retry this login after the message.
				LoginRequest req								= new LoginRequest( libnet.playerId, /*playerName*/"", GameManager.HTTP_DEVICE_TYPE, GameManager.HTTP_DEVICE_TYPE, PlayDataManager.IsPrologeClearFlg );
				req.setCallback(
					delegate( LoginResponse x ) {
						if ( x.success ) {
							// Only an empty saved playerId is filled, from whatever
							// Network.instance holds after login.
							if ( string.IsNullOrEmpty( nsys.playerId ) ) {
								nsys.playerId = Network.instance.playerId;
								nsys.Save();
							}
 							m_touchstart_connection_state = TouchStartConnectionState.RequestDownloadDiffData;
						} else {
							//  通信失敗
							m_touchstart_login_response		= x;
							libnet.authToken				= "";
							// Maintenance or service-unavailable codes set reserve to ToTitle, so
							// the flow returns to the title after the message instead of retrying
							// login.
							if( x.code == libGSSCode.ServerMaintenance ||
								x.code == libGSSCode.SERVICE_UNAVAILAVLE ){
								m_touchstart_connection_state_reserve	= TouchStartConnectionState.ToTitle;
							}
							m_err_msg						= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
						}
						return;
					} );
				Network.instance.send( req );
				m_touchstart_connection_state				= TouchStartConnectionState.WaitGSSLogin;
			}
			break;
		case TouchStartConnectionState.WaitGSSLogin:
			{	//  レスポンス待ち
			}
			break;
		case TouchStartConnectionState.RequestDataMove:
			{	//  8.Internal版 デバイス移行処理
				// With reserve ToTitle, a failed device move returns to the title instead of
				// retrying.
				m_touchstart_connection_state_reserve		= TouchStartConnectionState.ToTitle;
				NetTask.NoAssetCheckOnce					= true;
				NetTask.NoSaveSyncFlag						= true;
				m_device_move_task_id						= NetTask.Regist(
																ActionApi.DeviceMoveStored_moved_info(),
																null,false,false
																);
				m_touchstart_connection_state				= TouchStartConnectionState.WaitDataMove;
			}
			break;
		case TouchStartConnectionState.WaitDataMove:
			{	//  8.Internal版 デバイス移行処理
				if ( !NetTask.IsDone( m_device_move_task_id ) ) {
					break;
				}
				DeviceMoveStoredAction.ResponseParam_moved_info res	
															= ActionApi.DeviceMoveStored_moved_infoResponse( NetTask.GetResult( m_device_move_task_id ) );
				if ( res != null ) {
					if ( res.is_ok ) {
						PlayDataManager.NetworkSystemData.syncForce = true;
						PlayDataManager.NetworkSystemData.ResetSvGamedataSyncType();
						PlayDataManager.NetworkSystemData.Save();
						libnet.isDeviceMove						= false;
						// After a move, public assets are checked again before server time is
						// requested.
						m_touchstart_connection_state			= TouchStartConnectionState.RequestDownloadDiffData;
					} else {
						m_err_msg								= NetTask.ErrMsg.GeneralFailureNoNum;
						m_touchstart_connection_state			= TouchStartConnectionState.ShowError;
					}
				} else {
					m_err_msg									= NetTask.ErrMsg.GeneralFailureNoNum;
					m_touchstart_connection_state				= TouchStartConnectionState.ShowError;
				}
			}
			break;
		case TouchStartConnectionState.RequestDownloadDiffData:
			{	//  ダウンロードデータチェック
				// A failed check reruns from this state after the message, unless
				// NeedReturnToTitle accepts the error.
				m_touchstart_connection_state_reserve	= TouchStartConnectionState.RequestDownloadDiffData;
				AssetDownloader.ResetError();
				AssetDownloader.CurrentAssetVersion	= nsys.downloadVersion;
				AssetDownloader.BasePath			= Network.instance.publicAssetRoot;
				AssetDownloader.TargetAssetType		= AssetDownloader.AssetType.Public;
				AssetDownloader.CurrentDateTime		= GameManager.NowServerTime;
				// LocalInstallMode follows DebugParam.NetworkZipInstallMode for the public check.
				// The battle check always sets it to false.
				AssetDownloader.LocalInstallMode	= DebugParam.NetworkZipInstallMode;
				if ( AssetDownloader.StartCheckAsset( false ) ) {
					m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffDataCheck;
				} else {
					m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
					m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
				}
			}
			break;
		case TouchStartConnectionState.WaitDonwloadDiffDataCheck:
			{	//  ダウンロード開始待ち＆表示＆インスペクタ進行
				if ( AssetDownloader.IsEndCheckAsset() ) {
					if ( AssetDownloader.HasError() ) {
						// A nonzero HTTP code from the downloader, for example 404, is mapped
						// through GetErrorMsgFromResponseCode. Zero gives the generic error.
						int httpcode = AssetDownloader.GetHTTPErrorCode();
						if ( httpcode != 0 ) {
							m_err_msg					= NetTask.GetErrorMsgFromResponseCode(httpcode);
						} else {
							m_err_msg					= NetTask.ErrMsg.GeneralFailureNoNum;
						}
						m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
					} else if ( AssetDownloader.IsDone() ) {
						if ( libnet.isDeviceMove ) {
							m_touchstart_connection_state = TouchStartConnectionState.RequestDataMove;
						} else {
							// The version is saved here only when nothing needed downloading.
							// After a real download, network data is updated by
							// GnUtil.UpdateNetworkSystemDataOnAssetUpdated instead.
							nsys.downloadVersion			= AssetDownloader.CurrentAssetVersion;
							nsys.Save();
							m_touchstart_connection_state	= TouchStartConnectionState.RequestServerTime;
						}
					} else {
						//  ダウンロードメニューの表示
						if ( OnLoadDownloadMenu != null ) {
							m_on_setup_download				= OnLoadDownloadMenu( AssetDownloader.GetProgressInfo() );
							m_loaded_obj					= null;
							m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffMenuWait;
						} else	if ( OnSetupDownloadMenu != null ) {
							OnSetupDownloadMenu( AssetDownloader.GetProgressInfo(), m_loaded_obj );
							m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffDataMenuReady;
						} else {
							//  本来ここに来るのはバグ！
							m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
						}
					}
				}
			}
			break;
		case TouchStartConnectionState.WaitDonwloadDiffMenuWait:
			{	//  メニュー読み込み終了待ち
				if ( m_on_setup_download != null ) {
					if ( m_on_setup_download.Current != null ) {
						m_loaded_obj				= m_on_setup_download.Current;
					}
					if ( m_on_setup_download.MoveNext() ) {
						//  更新中
						break;
					} else {
						//  読み込みコルーチン終了
						if ( OnSetupDownloadMenu != null ) {
							OnSetupDownloadMenu( AssetDownloader.GetProgressInfo(), m_loaded_obj );
							m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffDataMenuReady;
						}
					}
				} else {
					//  本来ここに来るのはバグ
					m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
					break;
				}
			}
			break;
		case TouchStartConnectionState.WaitDonwloadDiffDataMenuReady:
			{	//  メニュー読み込み・準備処理完了待ち
				if ( IsReadyDownloadMenu == null || IsReadyDownloadMenu() ) {
					m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffData;
					AssetDownloader.StartDownloadAsset();
					if ( OnStartAssetDownload != null ) {
						OnStartAssetDownload( AssetDownloader.GetProgressInfo() );
					}
				}
			}
			break;
		case TouchStartConnectionState.WaitDonwloadDiffData:
			{	//  ダウンロード終了待ち＆インスペクタ進行
				if ( OnUpdateAssetDownload != null ) {
					OnUpdateAssetDownload( AssetDownloader.GetProgressInfo() );
				}
				if ( !AssetDownloader.IsDownloading() ) {
					if ( AssetDownloader.HasError() ) {
						m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
						m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
					} else {
						if ( OnEndAssetDownload != null ) {
							OnEndAssetDownload( AssetDownloader.GetProgressInfo() );
						}
						if ( OnStartAssetUnpack != null ) {
							OnStartAssetUnpack( AssetDownloader.GetProgressInfo() );
						}
						m_touchstart_connection_state	= TouchStartConnectionState.WaitUnpackDiffData;
					}
				}
			}
			break;
		case TouchStartConnectionState.WaitUnpackDiffData:
			{	//  展開終了待ち＆インスペクタ進行
				if ( OnUpdateAssetUnpack != null ) {
					OnUpdateAssetUnpack( AssetDownloader.GetProgressInfo() );
				}
				if ( AssetDownloader.IsDone() ) {
					if ( AssetDownloader.HasError() ) {
						m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
					} else {
						if ( OnEndAssetUnpack != null ) {
							OnEndAssetUnpack( AssetDownloader.GetProgressInfo() );
						}
						GnUtil.UpdateNetworkSystemDataOnAssetUpdated();
						// Unlike the startup flow, the state moves on to RequestServerTime even
						// though the Restart scene is loaded on the same frame.
						m_touchstart_connection_state	= TouchStartConnectionState.RequestServerTime;
						Application.LoadLevel("Restart");
                    }
				}
			}	// TouchStartConnectionState.WaitUnpackDiffData
			break;
		case TouchStartConnectionState.RequestDownloadDiffSubData:
			{	//  次回バトル用アセットダウンロードデータチェック
				// A failed battle check reruns from here, because reserve points at this state.
				m_touchstart_connection_state_reserve	= TouchStartConnectionState.RequestDownloadDiffSubData;
				AssetDownloader.ResetError();
				// Battle assets have their own saved version, id and list, so this check does not
				// depend on the public download version.
				AssetDownloader.CurrentAssetVersion	= nsys.bgDownloadVersion;
				AssetDownloader.BasePath			= Network.instance.publicAssetRoot;
				AssetDownloader.TargetAssetType		= AssetDownloader.AssetType.Battle;
				AssetDownloader.CurrentAssetID		= nsys.bgAssetId;
				AssetDownloader.CurrentDateTime		= GameManager.NowServerTime;
				AssetDownloader.AssetList			= nsys.bgAssetList;
				AssetDownloader.LocalInstallMode	= false;
				if ( AssetDownloader.StartCheckAsset( false ) ) {
					m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffSubDataCheck;
				} else {
					m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
					m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
				}
			}
			break;
		case TouchStartConnectionState.WaitDonwloadDiffSubDataCheck:
			{	//  ダウンロード開始待ち＆表示＆インスペクタ進行
				if ( AssetDownloader.IsEndCheckAsset() ) {
					if ( AssetDownloader.HasError() ) {
						m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
						m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
					} else if ( AssetDownloader.IsDone() ) {
						if ( libnet.isDeviceMove ) {
							m_touchstart_connection_state = TouchStartConnectionState.RequestDataMove;
						} else {
							// With nothing downloaded, only the version and asset list are saved.
							// After a download, the asset id is saved as well.
							nsys.bgDownloadVersion		= AssetDownloader.CurrentAssetVersion;
							nsys.bgAssetList			= AssetDownloader.AssetList;
							nsys.Save();
							m_touchstart_connection_state	= TouchStartConnectionState.RequestLoadLocalSave;
						}
					} else {
						//  ダウンロードメニューの表示
						if ( OnLoadDownloadMenu != null ) {
							m_on_setup_download				= OnLoadDownloadMenu( AssetDownloader.GetProgressInfo() );
							m_loaded_obj					= null;
							m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffSubMenuWait;
						} else	if ( OnSetupDownloadMenu != null ) {
							OnSetupDownloadMenu( AssetDownloader.GetProgressInfo(), m_loaded_obj );
							m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffSubDataMenuReady;
						} else {
							//  本来ここに来るのはバグ！
							m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
						}
					}
				}
			}
			break;
		case TouchStartConnectionState.WaitDonwloadDiffSubMenuWait:
			{	//  メニュー読み込み終了待ち
				if ( m_on_setup_download != null ) {
					if ( m_on_setup_download.Current != null ) {
						m_loaded_obj				= m_on_setup_download.Current;
					}
					if ( m_on_setup_download.MoveNext() ) {
						//  更新中
						break;
					} else {
						//  読み込みコルーチン終了
						if ( OnSetupDownloadMenu != null ) {
							OnSetupDownloadMenu( AssetDownloader.GetProgressInfo(), m_loaded_obj );
							m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffSubDataMenuReady;
						}
					}
				} else {
					//  本来ここに来るのはバグ
					m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
					break;
				}
			}
			break;
		case TouchStartConnectionState.WaitDonwloadDiffSubDataMenuReady:
			{	//  メニュー読み込み・準備処理完了待ち
				if ( IsReadyDownloadMenu == null || IsReadyDownloadMenu() ) {
					m_touchstart_connection_state	= TouchStartConnectionState.WaitDonwloadDiffSubData;
					AssetDownloader.StartDownloadAsset();
					if ( OnStartAssetDownload != null ) {
						OnStartAssetDownload( AssetDownloader.GetProgressInfo() );
					}
				}			
			}
			break;
		case TouchStartConnectionState.WaitDonwloadDiffSubData:
			{	//  ダウンロード終了待ち＆インスペクタ進行
				if ( OnUpdateAssetDownload != null ) {
					OnUpdateAssetDownload( AssetDownloader.GetProgressInfo() );
				}
				if ( !AssetDownloader.IsDownloading() ) {
					if ( AssetDownloader.HasError() ) {
						m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
						m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
					} else {
						if ( OnEndAssetDownload != null ) {
							OnEndAssetDownload( AssetDownloader.GetProgressInfo() );
						}
						if ( OnStartAssetUnpack != null ) {
							OnStartAssetUnpack( AssetDownloader.GetProgressInfo() );
						}
						m_touchstart_connection_state	= TouchStartConnectionState.WaitUnpackDiffSubData;
					}
				}
			}
			break;
		case TouchStartConnectionState.WaitUnpackDiffSubData:
			{	//  展開終了待ち＆インスペクタ進行
				if ( OnUpdateAssetUnpack != null ) {
					OnUpdateAssetUnpack( AssetDownloader.GetProgressInfo() );
				}
				if ( AssetDownloader.IsDone() ) {
					if ( AssetDownloader.HasError() ) {
						m_touchstart_connection_state	= TouchStartConnectionState.ShowError;
					} else {
						if ( OnEndAssetUnpack != null ) {
							OnEndAssetUnpack( AssetDownloader.GetProgressInfo() );
						}
						nsys.bgDownloadVersion			= AssetDownloader.CurrentAssetVersion;
						nsys.bgAssetList				= AssetDownloader.AssetList;
						nsys.bgAssetId					= AssetDownloader.CurrentAssetID;
						nsys.Save();
						// Both battle outcomes continue to the local save check.
						m_touchstart_connection_state	= TouchStartConnectionState.RequestLoadLocalSave;
					}
				}
			}	// TouchStartConnectionState.WaitUnpackDiffSubData
			break;
		case TouchStartConnectionState.RequestServerTime:
			{	//  サーバータイム取得
				// The lambda captures task_id as a variable, so it unregisters the id assigned
				// after Regist returns, not the initial 0.
				ActionTask act_task				= new ActionTask();
				int task_id						= 0;
				act_task.Add( ActionApi.GetServerTime_get_time(),
					(_result, p) => {
						if ( _result.success ) {
							GetServerTimeAction.ResponseParam_get_time _res		= ActionApi.GetServerTime_get_timeResponse( _result );
							// The offset is local now minus the response's local_time, in 100 ns
							// ticks. For example, a 2 second gap stores 20,000,000. A failure
							// stores 0, and either way the flow continues to the battle asset
							// check without an error.
							GDDNetworkSystemData.adjust_server_time	= System.DateTime.Now.Ticks - _res.local_time.Ticks;
						} else {
							GDDNetworkSystemData.adjust_server_time	= 0;
						}
						m_touchstart_connection_state	= TouchStartConnectionState.RequestDownloadDiffSubData;
						NetTask.Unregist( task_id );
						return;
					}
				);
				NetTask.NoAssetCheckOnce		= true;
				NetTask.NoSaveSyncFlag			= true;
				m_device_move_task_id			= NetTask.Regist(
													act_task,
													null,
													false
													);
				// The same id is also kept in m_device_move_task_id.
				task_id							= m_device_move_task_id;
				m_touchstart_connection_state	=  TouchStartConnectionState.WaitServerTime;
			}
			break;
		case TouchStartConnectionState.WaitServerTime:
			{	//  サーバータイム取得
			}
			break;
		case TouchStartConnectionState.RequestLoadLocalSave:
			{	//  ローカルセーブロード
				if ( GameDataManager.DataVersion.CheckVersion( GDSDataVersion.TYPE.ALL ) ) {
					PlayDataManager.NetworkSystemData.syncForce = true;
				}
				GDDPlayerData pd				= PlayDataManager.PlayerData;
				// The server save is fetched when syncForce, a GD key that differs from player
				// data's ServerGDKey, or nsys.saveReserve holds. Example: a new key from PF login
				// makes the keys differ and forces the fetch. Otherwise the local save is kept.
				PlayDataManager.NetworkSystemData.isChangeGDKey	= ! ( string.Compare( pd.ServerGDKey, libnet.gdkey ) == 0 );
				if ( !PlayDataManager.NetworkSystemData.syncForce && !PlayDataManager.NetworkSystemData.isChangeGDKey && !nsys.saveReserve ) {
					m_touchstart_connection_state	= TouchStartConnectionState.CheckSaveData;
				} else {
					// A forced sync resets the sync type and saves the sync flag before the fetch
					// starts.
					if ( PlayDataManager.NetworkSystemData.syncForce ) {
						PlayDataManager.NetworkSystemData.ResetSvGamedataSyncType();
						PlayDataManager.NetworkSystemData.SaveSvSyncGameDataFlag( true );
					}
					m_touchstart_connection_state	= TouchStartConnectionState.RequestGetAllSaveData;
				}
			}
			break;
		case TouchStartConnectionState.WaitLoadLocalSave:
			{	//  ローカルセーブロード
			}
			break;
		case TouchStartConnectionState.RequestGetAllSaveData:
			{	//  サーバーセーブ取得
				// InitGetAllSaveData prepares the fetcher, and the next state steps it each frame.
				m_gn_get_save_data					= new GnGetSaveData();
				m_gn_get_save_data.InitGetAllSaveData();
				m_touchstart_connection_state		= TouchStartConnectionState.WaitGetAllSaveData;
			}
			break;
		case TouchStartConnectionState.WaitGetAllSaveData:			{			//  サーバーセーブ取得
				// GetAllSaveData() is called every frame and advanced once. The fetch counts as
				// finished on the first frame that call's MoveNext returns false.
				if ( !m_gn_get_save_data.GetAllSaveData().MoveNext() ) {
					if ( m_gn_get_save_data.HasError ) {
						// A fetch error shows a return-to-title message directly and skips
						// ShowError. The flow then goes to WaitShowError with reserve ToTitle.
						NetTask.ShowMessageEx( false, NetTask.MessType.ReturnTitle );
						m_touchstart_connection_state_reserve	= TouchStartConnectionState.ToTitle;
						m_touchstart_connection_state	= TouchStartConnectionState.WaitShowError;
						m_is_done_sync_quest_status		=  m_gn_get_save_data.IsDoneSyncQuestStatus;
						m_gn_get_save_data				= null;
						Debug.Log( "!!! Error::GetAllSaveData" );
					} else {
						//  8.10 データベース整合性改善対応 データ不備があればセーブを停止する
						bool is_enable_save				= SaveData.IsEnableSave();
						SaveData.EnableSave();
						PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, true );
						if ( !is_enable_save ) {
							SaveData.DisableSave();
						}
						m_is_done_sync_quest_status		= m_gn_get_save_data.IsDoneSyncQuestStatus;
						m_gn_get_save_data				= null;
						m_touchstart_connection_state	= TouchStartConnectionState.CheckSaveData;
					}
				}
			}
			break;
		case TouchStartConnectionState.CheckSaveData:
			{	//  セーブデータチェック
				//  今のところ何もなし
				m_touchstart_connection_state			= TouchStartConnectionState.End;
			}	// TouchConnection.CheckSaveData:
			break;
		case TouchStartConnectionState.ShowError:
			{	//  エラー表示
				if ( OnError != null ) {
					OnError();
				}
				// The checks run in order: new client, maintenance, service unavailable, then
				// generic. The first three, and any error that NeedReturnToTitle accepts, send the
				// flow to the title afterwards.
				if ( m_touchstart_login_response != null && m_touchstart_login_response.HasNewClient ) {
					NetTask.StoreURL		= m_touchstart_login_response.NewDownloadAddress;
					NetTask.NewClientVersion	= m_touchstart_login_response.NewClientVerion;
					NetTask.ShowMessageEx( NetTask.ErrMsg.NewVersionArrival );
					m_touchstart_connection_state_reserve	= TouchStartConnectionState.ToTitle;
				} else if ( m_touchstart_login_response != null &&  m_touchstart_login_response.code == libGSSCode.ServerMaintenance ) {
					NetTask.ShowMessageEx( NetTask.ErrMsg.Maintenance );
					m_touchstart_connection_state_reserve	= TouchStartConnectionState.ToTitle;
				} else if ( m_touchstart_login_response != null &&  m_touchstart_login_response.code == libGSSCode.SERVICE_UNAVAILAVLE ) {
					NetTask.ShowMessageEx( NetTask.ErrMsg.ServerFailure );
					m_touchstart_connection_state_reserve	= TouchStartConnectionState.ToTitle;
				} else {
					NetTask.ShowMessageEx( m_err_msg );
					if ( NetTask.NeedReturnToTitle( m_err_msg ) ) {
						m_touchstart_connection_state_reserve	= TouchStartConnectionState.ToTitle;
					}
				}
				// Cleared so only the error that stored it shows the login-specific message.
				m_touchstart_login_response		= null;
				m_touchstart_connection_state	= TouchStartConnectionState.WaitShowError;
			}
			break;
		case TouchStartConnectionState.WaitShowError:
			{	//  エラーメッセージの表示終了待ち
				// After dismissal the flow resumes at reserve. Example: a failed diff check with
				// reserve RequestDownloadDiffData reruns that check.
				if ( !NetTask.IsShowMessageEx() ) {
					if ( m_touchstart_connection_state_reserve == TouchStartConnectionState.ToTitle ) {
						m_touchstart_connection_state	= TouchStartConnectionState.ToTitle;
					} else {
						m_touchstart_connection_state	= m_touchstart_connection_state_reserve;
					}
				}
			}	// TouchStartConnectionState.WaitShowError:
			break;
		case TouchStartConnectionState.ToTitle:
			{	//  タイトルに戻る
				// No transition leaves this state, so ReturnToTitle is called on every frame the
				// coroutine keeps running.
				GameManager.ReturnToTitle();
			}
			break;
		default:
			break;
		}
	}



	//================================================================================
	//////////////////////////////////////////////////////////////////////////////////
	//================================================================================
	//  Any Download

	//  通信開始コルーチン
	public static IEnumerator DownloadSubAsset( System.Action _func_at_down_start = null, System.Action _func_at_down_end = null ) {
		// Uses a private GnLogin so that its events and state do not affect other instances. The
		// battle download runs to End inside this coroutine.
		GnLogin gn_login			= new GnLogin();
		gn_login.InitAnyDownload( AssetDownloader.AssetType.Battle );

		GameObject prefab_download			= null;
		DownLoad Download					= null;
		// The prefab loader is attached first. Once setup receives the prefab, it wires the
		// DownLoad component to every progress event and detaches the loader.
		gn_login.OnLoadDownloadMenu			+= LoadSceneDownLoad;
		gn_login.OnSetupDownloadMenu		+=
			delegate( AssetDownloader.ProgressInfo x, object obj ) {
				// The null check stops a second setup call, such as one after an error retry, from
				// adding handlers twice. If the prefab has no DownLoad component, the start
				// callback runs again on each setup call.
				if ( Download == null ) {
					prefab_download			= obj as GameObject;
					Download				= ( prefab_download != null ) ? prefab_download.GetComponentInChildren<DownLoad>() : null;
					if ( Download != null ) {
						gn_login.IsReadyDownloadMenu			+= Download.IsReady;
						gn_login.OnStartAssetDownload			+= Download.StartDownload;
						gn_login.OnUpdateAssetDownload			+= Download.UpdateDownload;
						gn_login.OnEndAssetDownload				+= Download.EndDownload;
						gn_login.OnStartAssetUnpack				+= Download.StartInstall;
						gn_login.OnUpdateAssetUnpack			+= Download.UpdateInstall;
						gn_login.OnEndAssetUnpack				+= Download.EndInstall;
						gn_login.OnError						+= Download.Error;
						Download.NeedPreAnnounce				= true;
						// With the loader removed, a retried check calls OnSetupDownloadMenu
						// directly with the m_loaded_obj kept from the first load.
						gn_login.OnLoadDownloadMenu				-= LoadSceneDownLoad;
						Download.ReadyShowMenu					= true;
					}
					if ( _func_at_down_start != null ) {
						_func_at_down_start();
					}
				}
			};
		// Drives AnywayDownload by hand and yields one frame per step.
		IEnumerator enm				= gn_login.AnywayDownload();
		while ( enm.MoveNext() ) {
			yield return null;
		}
		// The end callback runs only if a DownLoad component was found during setup. When nothing
		// needed downloading, setup never runs and neither callback fires.
		if ( Download != null ) {
			UnityEngine.Object.Destroy( Download );
			Download				= null;
			if ( _func_at_down_end != null ) {
				_func_at_down_end();
			}
		}
	}
	//  テキスト共通ダウンロードメニュー
	public static IEnumerator LoadSceneDownLoad( AssetDownloader.ProgressInfo _info ) {
		string file								= "Common/SceneDownLoad.prefab.unity3d";
		string path								= AssetLoaderPlugin.CreatePathAtInstallAssets( file );
		if ( !System.IO.File.Exists( path ) ) {
			path								= System.IO.Path.Combine( Application.streamingAssetsPath, file );
		}
		if ( path.IndexOf("file://") < 0 ) {
			path								= ("file://" + path);
		}
		using ( WWW www_download				= new WWW( path ) ) {
			// Yields null each frame while loading, so the state machine sees a null Current and
			// keeps m_loaded_obj unchanged.
			while ( www_download == null || !www_download.isDone ) {
				yield return null;
			}
			// On failure the coroutine ends without yielding an object, so setup receives the null
			// that m_loaded_obj was reset to.
			if ( www_download == null || !string.IsNullOrEmpty( www_download.error ) || www_download.assetBundle == null ) {
				Debug.Log ( "FAILED!!! failed load \"" + file + "\"" );
				yield break;
			}

			// The main asset is instantiated, and the bundle is then unloaded with false, which
			// keeps objects already loaded from it.
			GameObject download_object			= UnityEngine.Object.Instantiate( www_download.assetBundle.mainAsset ) as GameObject;
			www_download.assetBundle.Unload(false);
			// The instance is the last value yielded. The caller's menu-wait state captures it as
			// m_loaded_obj on its next step.
			yield return download_object;
		}
	}

	/// <summary>
	/// The same check, menu, download and unpack sequence as the touch-start public download. After
	/// a non-fatal error it reruns the check.
	/// </summary>
	private enum AnmyDownloadState {
		RequestDownloadDiffData,
		WaitDonwloadDiffDataCheck,
		WaitDonwloadDiffMenuWait,
		WaitDonwloadDiffDataMenuReady,
		WaitDonwloadDiffData,
		WaitUnpackDiffData,
		ShowError,
		WaitShowError,
		ToTitle,
		ShowRestart,
		WaitShowRestart,
		End
	}
	private AnmyDownloadState m_any_download_state;
	/// <summary>
	/// Battle selects the battle version, id and list. Any other type uses the public download
	/// version.
	/// </summary>
	private AssetDownloader.AssetType m_asy_download_asset_type;

	//  通信開始初期化関数
	public void InitAnyDownload( AssetDownloader.AssetType _asset_type ) {
		// Only the state and asset type are set here. Version data is read from the save when the
		// check starts.
		m_any_download_state		= AnmyDownloadState.RequestDownloadDiffData;
		m_asy_download_asset_type	= _asset_type;

		InitAssetDownloadEventDelegate();
	}

	//  通信開始コルーチン
	public IEnumerator AnywayDownload() {
		while ( m_any_download_state != AnmyDownloadState.End ) {
			AnywayDownloadStep();
			yield return null;
		}
	}
	//  通信開始処理
	private void AnywayDownloadStep() {
		GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
		Network libnet = Network.instance;
		switch ( m_any_download_state ) {
		case AnmyDownloadState.RequestDownloadDiffData:
			{	//  ダウンロードデータチェック
				AssetDownloader.ResetError();
				// The battle check forces LocalInstallMode off, while the public check follows the
				// debug setting.
				if ( m_asy_download_asset_type == AssetDownloader.AssetType.Battle ) {
					AssetDownloader.CurrentAssetVersion	= nsys.bgDownloadVersion;
					AssetDownloader.TargetAssetType		= AssetDownloader.AssetType.Battle;
					AssetDownloader.CurrentAssetID		= nsys.bgAssetId;
					AssetDownloader.AssetList			= nsys.bgAssetList;
					AssetDownloader.LocalInstallMode	= false;
				} else {
					AssetDownloader.CurrentAssetVersion	= nsys.downloadVersion;
					AssetDownloader.TargetAssetType		= AssetDownloader.AssetType.Public;
					AssetDownloader.LocalInstallMode	= DebugParam.NetworkZipInstallMode;
				}
				AssetDownloader.BasePath			= Network.instance.publicAssetRoot;
				AssetDownloader.CurrentDateTime		= GameManager.NowServerTime;
				if ( AssetDownloader.StartCheckAsset( false ) ) {
					m_any_download_state			= AnmyDownloadState.WaitDonwloadDiffDataCheck;
				} else {
					m_err_msg						= NetTask.ErrMsg.GeneralFailureNoNum;
					m_any_download_state			= AnmyDownloadState.ShowError;
				}
			}
			break;
		case AnmyDownloadState.WaitDonwloadDiffDataCheck:
			{	//  ダウンロード開始待ち＆表示＆インスペクタ進行
				if ( AssetDownloader.IsEndCheckAsset() ) {
					if ( AssetDownloader.HasError() ) {
						int httpCode = AssetDownloader.GetHTTPErrorCode();
						if( httpCode != 0 ){
							m_err_msg					= NetTask.GetErrorMsgFromResponseCode(httpCode);
						}else{
							m_err_msg					= NetTask.ErrMsg.GeneralFailureNoNum;
						}
						m_any_download_state			= AnmyDownloadState.ShowError;
					} else if ( AssetDownloader.IsDone() ) {
						// State is set to End before saving. When nothing was downloaded, only
						// version and list are saved for battle; after a download, the id is saved
						// too.
						m_any_download_state			= AnmyDownloadState.End;
						if ( m_asy_download_asset_type == AssetDownloader.AssetType.Battle ) {
							nsys.bgDownloadVersion		= AssetDownloader.CurrentAssetVersion;
							nsys.bgAssetList			= AssetDownloader.AssetList;
						} else {
							nsys.downloadVersion		= AssetDownloader.CurrentAssetVersion;
						}
						nsys.Save();
					} else {

						//  ダウンロードメニューの表示
						if ( OnLoadDownloadMenu != null ) {
							m_on_setup_download				= OnLoadDownloadMenu( AssetDownloader.GetProgressInfo() );
							m_loaded_obj					= null;
							m_any_download_state			= AnmyDownloadState.WaitDonwloadDiffMenuWait;
						} else	if ( OnSetupDownloadMenu != null ) {
							OnSetupDownloadMenu( AssetDownloader.GetProgressInfo(), m_loaded_obj );
							m_any_download_state			= AnmyDownloadState.WaitDonwloadDiffDataMenuReady;
						} else {
							//  本来ここに来るのはバグ！
							m_any_download_state			= AnmyDownloadState.ShowError;
						}
					}
				}
			}
			break;
		case AnmyDownloadState.WaitDonwloadDiffMenuWait:
			{	//  メニュー読み込み終了待ち
				if ( m_on_setup_download != null ) {
					if ( m_on_setup_download.Current != null ) {
						m_loaded_obj				= m_on_setup_download.Current;
					}
					if ( m_on_setup_download.MoveNext() ) {
						//  更新中
						break;
					} else {
						//  読み込みコルーチン終了
						if ( OnSetupDownloadMenu != null ) {
							OnSetupDownloadMenu( AssetDownloader.GetProgressInfo(), m_loaded_obj );
							m_any_download_state	= AnmyDownloadState.WaitDonwloadDiffDataMenuReady;
						}
					}
				} else {
					//  本来ここに来るのはバグ
					m_any_download_state		= AnmyDownloadState.ShowError;
					break;
				}
			}
			break;
		case AnmyDownloadState.WaitDonwloadDiffDataMenuReady:
			{	//  メニュー読み込み・準備処理完了待ち
				if ( IsReadyDownloadMenu == null || IsReadyDownloadMenu() ) {
					m_any_download_state		= AnmyDownloadState.WaitDonwloadDiffData;
					AssetDownloader.StartDownloadAsset();
					if ( OnStartAssetDownload != null ) {
						OnStartAssetDownload( AssetDownloader.GetProgressInfo() );
					}
				}			
			}
			break;
		case AnmyDownloadState.WaitDonwloadDiffData:
			{	//  ダウンロード終了待ち＆インスペクタ進行
				if ( OnUpdateAssetDownload != null ) {
					OnUpdateAssetDownload( AssetDownloader.GetProgressInfo() );
				}
				if ( !AssetDownloader.IsDownloading() ) {
					if ( AssetDownloader.HasError() ) {
						m_err_msg					= NetTask.ErrMsg.GeneralFailureNoNum;
						m_any_download_state		= AnmyDownloadState.ShowError;
					} else {
						if ( OnEndAssetDownload != null ) {
							OnEndAssetDownload( AssetDownloader.GetProgressInfo() );
						}
						if ( OnStartAssetUnpack != null ) {
							OnStartAssetUnpack( AssetDownloader.GetProgressInfo() );
						}
						m_any_download_state		= AnmyDownloadState.WaitUnpackDiffData;
					}
				}
			}
			break;
		case AnmyDownloadState.WaitUnpackDiffData:
			{	//  展開終了待ち＆インスペクタ進行
				if ( OnUpdateAssetUnpack != null ) {
					OnUpdateAssetUnpack( AssetDownloader.GetProgressInfo() );
				}
				if ( AssetDownloader.IsDone() ) {
					if ( AssetDownloader.HasError() ) {
						m_err_msg					= NetTask.ErrMsg.GeneralFailureNoNum;
						m_any_download_state		= AnmyDownloadState.ShowError;
					} else {
						if ( OnEndAssetUnpack != null ) {
							OnEndAssetUnpack( AssetDownloader.GetProgressInfo() );
						}
						// 最終ダウンロードバージョンの記載は、アセットロードの最後にした
						if ( m_asy_download_asset_type == AssetDownloader.AssetType.Battle ) {
							nsys.bgDownloadVersion	= AssetDownloader.CurrentAssetVersion;
							nsys.bgAssetId			= AssetDownloader.CurrentAssetID;
							nsys.bgAssetList		= AssetDownloader.AssetList;
						} else {
							nsys.downloadVersion	= AssetDownloader.CurrentAssetVersion;
						}
						nsys.Save();

						// Only non-battle downloads reload through the Restart scene. Battle
						// assets are kept without a restart.
						if ( m_asy_download_asset_type != AssetDownloader.AssetType.Battle ) {//  テキスト or マスターアセットのダウンロードの場合に再起動
							Application.LoadLevel("Restart");
						}
						m_any_download_state		= AnmyDownloadState.End;
					}
				}
			}	// AnmyDownloadState.WaitUnpackDiffData
			break;
		case AnmyDownloadState.ShowError:
			{	//  エラー表示
				if ( OnError != null ) {
					OnError();
				}
				// The message is chosen only from m_err_msg. This flow has no login response to
				// check.
				NetTask.ShowMessageEx( m_err_msg );
				m_any_download_state		= AnmyDownloadState.WaitShowError;
	 		}
			break;
		case AnmyDownloadState.WaitShowError:
			{	//  エラーメッセージの表示終了待ち
				if ( !NetTask.IsShowMessageEx() ) {
					// Errors that NeedReturnToTitle accepts go to the title. Any other error
					// reruns the check from the start, so a failed unpack repeats both the check
					// and the download.
					if ( NetTask.NeedReturnToTitle( m_err_msg ) ) {
						m_any_download_state	= AnmyDownloadState.ToTitle;
					} else {
						m_any_download_state	= AnmyDownloadState.RequestDownloadDiffData;
					}
				}
			}	// AnmyDownloadState.WaitShowError
			break;
		case AnmyDownloadState.ToTitle:
			{	//  タイトルに戻る
				// No transition leaves this state, so ReturnToTitle is called each frame until the
				// coroutine is stopped.
				GameManager.ReturnToTitle();
			}
			break;
		default:
			break;
		}
	}

	//
	// ウニプレイアカウント連携時対応
	//
	bool m_taltetia_complete = false;
	/// <summary>
	/// True once linking needed no overwrite, or once the server save fetch finished, even if that
	/// fetch failed. False when an earlier step failed.
	/// </summary>
	public  bool IsTaltetiaCompete {
		get {return m_taltetia_complete;}
	}

	/// <summary>
	/// All gdkeys returned by the link call when there are two or more. The overwrite step reads
	/// them.
	/// </summary>
	private string[] m_taltetia_gdkeys;
	private string m_taltetia_auth_code;
	/// <summary>
	/// Created once per GnLogin and reused. InitGetAllSaveData is called on it before each fetch.
	/// </summary>
	private GnGetSaveData m_taltetia_sd = new GnGetSaveData();
	//  ウニプレイアカウント連携初期化関数
	public void InitUnilayAuth( string _auth_code ) {
		// Unlike the other Init methods, this one does not clear event handlers or m_err_msg.
		m_taltetia_auth_state		= TaltetiaAuthState.RequestLinkAccount;
		m_taltetia_auth_code			= _auth_code;
		m_taltetia_complete			= false;
	}

	//  ウニプレイアカウント連携コルーチン
	public IEnumerator TaltetiaAuth() {
		while ( m_taltetia_auth_state != TaltetiaAuthState.End ) {
			TaltetiaAuthStep();
			yield return null;
		}
	}
	//  ウニプレイアカウント連携処理
	private void TaltetiaAuthStep() {
		GDDNetworkSystemData nsys = PlayDataManager.NetworkSystemData;
		Network libnet = Network.instance;
		switch ( m_taltetia_auth_state ) {
		case TaltetiaAuthState.RequestLinkAccount:
			{	//  アカウント連携
				// The auth code is set on Network.instance before the replace request is built.
				Network.instance.pfauthcode	= m_taltetia_auth_code;
				PFApiRequest pf_req			= new PFApiRequest( PFApiRequest.RequestApi.uds_replace_pfdata );
				pf_req.setCallback(
					delegate( PFApiResponse x ) {
						if ( x.success ) {
							if ( x.IsSuccess ) {
								//  レスポンス成功
								JSONObject json	= x.GetJson();
								string[] gdkeys	= JSONHelper.GetStringArray( json, "gdkeys" );
								if ( gdkeys != null ) {
									// Two or more keys need the overwrite step, exactly one
									// completes linking at once, and zero fails. Example: a result
									// of a and b goes to RequestCheckSaveOverwrite.
									if ( gdkeys.Length >= 2 ) {
										//  セーブ上書き確認必要
										m_taltetia_gdkeys		= gdkeys;
										m_taltetia_auth_state	= TaltetiaAuthState.RequestCheckSaveOverwrite;
									} else if ( gdkeys.Length == 1 ) {
										//  上書き必要なし完了
										m_taltetia_complete					= true;
										PlayDataManager.NetworkSystemData.linked	= true;
										PlayDataManager.NetworkSystemData.Save();
										m_taltetia_auth_state	= TaltetiaAuthState.End;
									} else {
										//  gdkeyが無い
										m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
										m_taltetia_auth_state	= TaltetiaAuthState.ShowError;
									}
								} else {
									//  レスポンス失敗
									m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
									m_taltetia_auth_state	= TaltetiaAuthState.ShowError;
								}
							} else {
								//  レスポンス失敗
								m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
								m_taltetia_auth_state	= TaltetiaAuthState.ShowError;
							}
						} else {
							//  通信失敗
							m_err_msg				= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_taltetia_auth_state	= TaltetiaAuthState.ShowError;
						}
						return;
					} );
				Network.instance.send( pf_req );
				m_taltetia_auth_state	 			= TaltetiaAuthState.WaitLinkAccount;
			}
			break;
		case TaltetiaAuthState.WaitLinkAccount:
			{	//  レスポンス待ち
			}
			break;
		case TaltetiaAuthState.RequestCheckSaveOverwrite:
			{	//  自GDKと異なるのがサーバーにあるか
				// Sends uds_del_pfdata. On success the first returned key that differs from the
				// current key is adopted.
				PFApiRequest pf_req			= new PFApiRequest( PFApiRequest.RequestApi.uds_del_pfdata );
				pf_req.setCallback(
					delegate( PFApiResponse x ) {
						if ( x.success ) {
							if ( x.IsSuccess ) {
								//  自GDKと異なるのを探す
								for ( int i = 0; i < m_taltetia_gdkeys.Length; i++ ) {
									if ( string.Compare( m_taltetia_gdkeys[ i ], Network.instance.gdkey ) != 0 ) {
										Network.instance.gdkey						= m_taltetia_gdkeys[ i ];
										Network.instance.playerId					= Network.instance.gdkey;
										PlayDataManager.NetworkSystemData.linked	= true;
										PlayDataManager.NetworkSystemData.gdkey		= Network.instance.gdkey;
										PlayDataManager.NetworkSystemData.playerId	= Network.instance.playerId;
										PlayDataManager.NetworkSystemData.Save();
										Network.instance.authToken	= null;
										break;
									}
								}
								m_taltetia_auth_state	= TaltetiaAuthState.RequestGSSLogin;
							} else {
								//  レスポンス失敗
								m_err_msg				= NetTask.ErrMsg.GeneralFailureNoNum;
								m_taltetia_auth_state	= TaltetiaAuthState.ShowError;
							}
						} else {
							//  通信失敗
							m_err_msg				= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_taltetia_auth_state	= TaltetiaAuthState.ShowError;
						}
						return;
					} );
				Network.instance.send( pf_req );
				m_taltetia_auth_state	 			= TaltetiaAuthState.WaitCheckSaveOverwrite;
			}
			break;
		case TaltetiaAuthState.WaitCheckSaveOverwrite:
			{	//  レスポンス待ち
			}
			break;
		case TaltetiaAuthState.RequestGSSLogin:
			{	//  GDS用GDKeyでログイン
				// Logs in with the playerId set from the adopted key, or the existing one if no
				// key was adopted.
				LoginRequest req					= new LoginRequest( libnet.playerId, /*playerName*/"", GameManager.HTTP_DEVICE_TYPE, GameManager.HTTP_DEVICE_TYPE, PlayDataManager.IsPrologeClearFlg );
				req.setCallback(
					delegate( LoginResponse x ) {
						if ( x.success ) {
							if ( string.IsNullOrEmpty( nsys.playerId ) ) {
								nsys.playerId = Network.instance.playerId;
								nsys.Save();
							}
							m_taltetia_auth_state				= TaltetiaAuthState.RequestDataMove;
						} else {
							//  通信失敗
							m_touchstart_login_response			= x;
							libnet.authToken					= "";
							m_err_msg							= NetTask.GetErrorMsgFromResponseCode( x.code );
							m_taltetia_auth_state				= TaltetiaAuthState.ShowError;
						}
						return;
					} );
				Network.instance.send( req );
				m_taltetia_auth_state							= TaltetiaAuthState.WaitGDDLogin;
			}
			break;
		case TaltetiaAuthState.WaitGDDLogin:
			{	//  レスポンス待ち
			}
			break;
		case TaltetiaAuthState.RequestDataMove:
			{	//  8.Internal版 デバイス移行処理
				NetTask.NoAssetCheckOnce					= true;
				NetTask.NoSaveSyncFlag						= true;
				m_device_move_task_id						= NetTask.Regist(
																ActionApi.DeviceMoveStored_moved_info(),
																null,false,false
																);
				m_taltetia_auth_state						= TaltetiaAuthState.WaitDataMove;
			}
			break;
		case TaltetiaAuthState.WaitDataMove:
			{	//  8.Internal版 デバイス移行処理
				if ( !NetTask.IsDone( m_device_move_task_id ) ) {
					break;
				}
				DeviceMoveStoredAction.ResponseParam_moved_info res	
															= ActionApi.DeviceMoveStored_moved_infoResponse( NetTask.GetResult( m_device_move_task_id ) );
				if ( res != null ) {
					if ( res.is_ok ) {
						PlayDataManager.NetworkSystemData.syncForce		= true;
						PlayDataManager.NetworkSystemData.ResetSvGamedataSyncType();
						PlayDataManager.NetworkSystemData.Save();
						libnet.isDeviceMove						= false;
						// On success the flow moves straight to fetching the server save. No asset
						// check follows in this flow.
						m_taltetia_auth_state					= TaltetiaAuthState.RequestGetAllSaveData;
					} else {
						m_err_msg								= NetTask.ErrMsg.GeneralFailureNoNum;
						m_taltetia_auth_state					= TaltetiaAuthState.ShowError;
					}
				} else {
					m_err_msg									= NetTask.ErrMsg.GeneralFailureNoNum;
					m_taltetia_auth_state						= TaltetiaAuthState.ShowError;
				}
			}
			break;
		case TaltetiaAuthState.RequestGetAllSaveData:
			{	//  サーバーセーブ取得
				// The same fetcher object is prepared again for each attempt.
				m_taltetia_sd.InitGetAllSaveData();
				m_taltetia_auth_state				= TaltetiaAuthState.WaitGetAllSaveData;
			}
			break;
		case TaltetiaAuthState.WaitGetAllSaveData:
			{	//  サーバーセーブ取得
 				// GetAllSaveData() is called every frame and advanced once. The fetch is done on
 				// the first frame its MoveNext returns false.
 				if ( !m_taltetia_sd.GetAllSaveData().MoveNext() ) {
					m_taltetia_complete				= true;
					if ( m_taltetia_sd.HasError ) {
						m_taltetia_auth_state		= TaltetiaAuthState.ShowError;
						Debug.Log( "!!! Error GetAllSaveData" );
					} else {
						//  8.10 データベース整合性改善対応 データ不備があればセーブを停止する
						bool is_enable_save			= SaveData.IsEnableSave();
						SaveData.EnableSave();
						PlayDataManager.Save( PlayDataManager.SAVE_MODE.NORMAL, true );
						if ( !is_enable_save ) {
							SaveData.DisableSave();
						}
						m_taltetia_auth_state		= TaltetiaAuthState.End;
					}
				}
			}
			break;
		case TaltetiaAuthState.ShowError:
			{	//  エラー表示
				// No OnError event is raised in this flow before the message.
				NetTask.ShowMessageEx( m_err_msg );
				m_touchstart_login_response			= null;
				m_taltetia_auth_state				= TaltetiaAuthState.WaitShowError;
	 		}
			break;
		case TaltetiaAuthState.WaitShowError:
			{	//  エラーメッセージの表示終了待ち
				// Any error ends the flow after the message is dismissed. IsTaltetiaCompete
				// reports whether linking got far enough.
				if ( !NetTask.IsShowMessageEx() ) {
					// After an error the flow ends with no retry. The caller checks
					// IsTaltetiaCompete.
					m_taltetia_auth_state			= TaltetiaAuthState.End;
				}
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Declared after the Step method that uses it. RequestDataMove runs between login and the save
	/// fetch even though it is listed after them.
	/// </summary>
	private enum TaltetiaAuthState {
		RequestLinkAccount,
		WaitLinkAccount,
		RequestCheckSaveOverwrite,
		WaitCheckSaveOverwrite,
		RequestGSSLogin,
		WaitGDDLogin,
		RequestGetAllSaveData,
		WaitGetAllSaveData,
		RequestDataMove,
		WaitDataMove,
		ShowError,
		WaitShowError,
		End
	}
	/// <summary>
	/// Set by InitUnilayAuth. Its default value, RequestLinkAccount, also starts the link request.
	/// </summary>
	private TaltetiaAuthState m_taltetia_auth_state;
}
