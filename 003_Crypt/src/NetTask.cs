/*
 * Queues network action tasks with TaskPlayer, polls them every frame, and drives an error-message
 * window, all through one static instance set in Awake; each static entry point does nothing or
 * returns a default until that instance exists. Regist wraps a caller's action with shared side
 * requests and records a NetTaskItem. When an item's GameDataType list is given, it also gets a
 * follow-up data task, which Update registers only after the main task succeeds without a master
 * data update. Update maps each failure to an ErrMsg that indexes m_error_msg and moves
 * m_mess_state toward showing the window. When the player closes the window, OnHideMessage either
 * retries flagged items, ends errored ones, or reserves a return to title or a store jump that
 * blocks further connections.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Net;

// 通信内容待ちのやつ
public class NetTask : MonoBehaviour {
	/// <summary>
	/// Each value is used as an index into m_error_msg, so the order here must match the 14 entries
	/// of that array one to one.
	/// </summary>
	public enum ErrMsg {
		None = 0,
		LineFailure,
		ServerFailure,
		GeneralFailure,
		GeneralFailureNoNum,
		FetalFailure,
		Timeout,
		DeviceMoved,
		NewVersionArrival,
		Maintenance,
		NewDataArriveal,
		NoAuthrization,
		NewVersionArrival200,				// 引き継ぎ準備完了
		NewVersionArrival200Already,		// すでに準備している状態でFlickする
		
	}

	/// <summary>
	/// Values ascend so that SetMessageType can keep the highest type requested; OnHideMessage
	/// resets it to Retry.
	/// </summary>
	public enum MessType {
		Retry = 1,				// リトライ
		ReturnTitle,				// タイトルへ
		Maintenance,				// メンテナンス
		NewClientReleased,			// 新しいクライアントが出た
		RestartTitle,				// アプリ再起動
		NewAssetReleased,			// 新アセットが出た
		AuthorizationFailed,		// 認証エラー
	}



	/// <summary>
	/// msg and btn_label fill the window; show_official toggles the window's URL button, and
	/// back_to_top makes OnHideMessage reserve a return to title when the message is closed.
	/// </summary>
	private struct ErrMsgInfo {
		public string	msg;
		public string	btn_label;
		public bool		show_official;
		public bool		back_to_top;
	}
	/// <summary>
	/// Indexed by (int)ErrMsg; index 0 stands for None and is left empty.
	/// </summary>
	private ErrMsgInfo[] m_error_msg = {
		new ErrMsgInfo(),
		new ErrMsgInfo() {
			msg = "通信エラーが発生しました。\n通信環境をご確認ください。", 
			btn_label = "リトライ", 
		},
		new ErrMsgInfo {
			msg = "通信エラーが発生しました。\nサーバーの状況は公式HPにて\n確認頂けます。\nタイトルに戻ります。", 
			btn_label = "もどる",
			show_official = true,
			back_to_top = true, 
		},
		new ErrMsgInfo() {
			msg = "通信エラーが発生しました。", 
			btn_label = "もどる", 
		},
		new ErrMsgInfo() {
			msg = "通信エラーが発生しました。", 
			btn_label = "もどる", 
		},
		new ErrMsgInfo() {
			msg = "通信エラーが発生しました。\nタイトルに戻ります。", 
			btn_label = "もどる",
			back_to_top = true, 
		},
		new ErrMsgInfo() {
			msg = "通信がタイムアウトしました。\n通信環境をご確認ください。\nサーバーの状況は公式HPにて\n確認頂けます。", 
			btn_label = "リトライ",
			show_official = true,
		},
		new ErrMsgInfo {
			msg = "他の端末でゲームを開始した\n可能性があります。\nタイトルに戻ります。", 
			btn_label = "もどる",
			back_to_top = true, 
		},
		new ErrMsgInfo {
			msg = "新しいバージョンがあります。", 
			btn_label = "ストアへ行く",
			show_official = true,
		},
		new ErrMsgInfo {
			msg = "()", 
			btn_label = "もどる",
			show_official = true,
			back_to_top = true, 
		},
		new ErrMsgInfo() {
			msg = "新しいデータが見つかりました。\nタイトルに戻ります。", 
			btn_label = "もどる",
			back_to_top = true, 
		},
		new ErrMsgInfo() {
			msg = "認証に失敗しました。\nタイトルに戻ります。", 
			btn_label = "もどる",
			back_to_top = true, 
		},
		new ErrMsgInfo() {
			msg = "セーブデータの引き継ぎ準備を\n完了しました！\n\n「新生ワンダーフリック」に\n引き継ぎが可能です\n\n<CL01>引き継ぎが終了するまでは\nアプリを消さないで下さい！！</C>", 
			btn_label = "新しいアプリに移動する",
			show_official = true,
		},
		new ErrMsgInfo() {
			msg = "セーブデータの引き継ぎ準備は\n完了しています！\n\n「新生ワンダーフリック」に\n引き継ぎが可能です\n\n<CL01>引き継ぎが終了するまでは\nアプリを消さないで下さい！！</C>", 
			btn_label = "新しいアプリに移動する",
			show_official = true,
		}
	};

	/// <summary>
	/// Normal path is Hide, ReqMessage, ReqShow, Show and back to Hide on click; Maintenance
	/// detours through WaitMessage. The two 200 messages go through ReqShow200, Show200,
	/// ReqShow200a and stay in Show200a. Update stops polling tasks while in HideForever.
	/// </summary>
	enum MessState {
		Hide = 0,
		ReqMessage,
		WaitMessage,
		ReqShow,
		Show,
		HideForever,
		ReqShow200,
		Show200,
		ReqShow200a,
		Show200a,
	};

	/// <summary>
	/// One registered request group: the main task plus an optional follow-up data task. is_end
	/// means finished as far as IsDone is concerned; is_error_end stops polling until OnHideMessage
	/// ends or retries the item.
	/// </summary>
	private class NetTaskItem { 
		public ActionTask task;
		/// <summary>
		/// Id of the caller's action inside task, used by GetResult; it is 0 for items registered
		/// from an ActionTask.
		/// </summary>
		public int requst_id;
		public int task_id;

		/// <summary>
		/// Follow-up task holding the GameDataType fetches, null when no update list or sync flag
		/// was passed.
		/// </summary>
		public ActionTask task_data;
		/// <summary>
		/// Regist overwrites this for each listed type, so it holds the id of the last data request
		/// added.
		/// </summary>
		public int request_id_data;
		/// <summary>
		/// Stays 0 until Update registers task_data after the main task succeeds; a value above 0
		/// switches Update to polling the follow-up instead.
		/// </summary>
		public int task_id_data;

		public bool is_end;
		public bool need_return_title;
		public int asset_request_id;		// アセットマネージメントのリクエストID
		public int bgasset_request_id;		// アセットマネージメントのリクエストID(BG)
		/// <summary>
		/// Set for Timeout and LineFailure; OnHideMessage retries the task and clears this and
		/// is_error_end.
		/// </summary>
		public bool is_need_retry;		// リトライが必要かどうか
		public bool is_error_end;

		/// <summary>
		/// Only suppresses the server error-code window in Update's success branch; transport
		/// failures are still shown.
		/// </summary>
		public bool is_no_show_error;

		/// <summary>
		/// Items with this set are left out of m_exist_access, so they do not count as an ongoing
		/// access.
		/// </summary>
		public bool is_no_sync;			// 同期対象かどうか

	}
	[SerializeField]
	private MenuNetErrorMsg		m_ErrMsgWin;
	private List<NetTaskItem> 	m_task_list;

	private bool m_IsInitialize = false;

	private bool m_show_from_ex = false;

	private bool m_show_hp = false;

	/// <summary>
	/// Recomputed from m_task_list in every Update and in IsExitsAccess.
	/// </summary>
	private bool m_exist_access = false;

	/// <summary>
	/// Set by ShowMessageEx2 and cleared by the next OnHideMessage, so it cancels back_to_top for
	/// one message only.
	/// </summary>
	private bool m_no_return_title = false;

	/// <summary>
	/// While true, Regist returns 0, ShowMessageEx is ignored and Update stops polling tasks.
	/// OnHideMessage sets it on a store jump or title return; Awake and the RefuseConnection
	/// property set it back.
	/// </summary>
	private bool m_refuse_connection = false;


	/// <summary>
	/// One-shot skip of the asset master diff check; every Regist call clears it.
	/// </summary>
	private bool m_no_asset_check = false;
	/// <summary>
	/// Persistent skip of the asset master diff check, cleared only by ResetTask or the property.
	/// </summary>
	private bool m_no_asset_check_block = false;

	/// <summary>
	/// Makes the next registration count as not save-synced; Regist clears it only when saveReserve
	/// was false.
	/// </summary>
	private bool m_no_save_sync_flag = false;


	/// <summary>
	/// Deferred return to title, carried out by Update once no scene move is in progress.
	/// </summary>
	private bool m_reserve_return_title = false;

	private MessState m_mess_state = MessState.Hide;

	private MessType m_mess_type = MessType.Retry;

	/// <summary>
	/// Current message; it indexes m_error_msg when the window is built and when it is closed.
	/// </summary>
	private ErrMsg m_shown_err_msg = ErrMsg.None;

	public enum GameDataType {
		StorageAll,
		PouchAll,
		PouchEquipment,
		PouchAll_Important,
		CardStatus,
		Gold,
		ChargeItem,
		ProgressStatus,
		DungeonStatusAll,
		DungeonStatus,
		ProgressStatus_LvupStatus,
		ProgressStatus_TurtleRace,
		InvitationCode,
		AvatarInformation,
		Gender,
		BattleJob,
		BehaviorStatus,
		Content,
		Equipment,
		Fellows,
		QuestStatusALL,
		ProductionJob,
		GatherSkill,
		ClientContext,
		DungeonData,
		AgeCode,
		Stamina,
		PrincessStatus,
		PrincessStatusCurrent,
		Skilltip,
		BarMessage,
		ConditionStore,
	};
	/// <summary>
	/// Pairs a GameDataType with a function that adds its requests to an ActionTask and returns the
	/// request id.
	/// </summary>
	public struct GameDataAction {
		public GameDataType type;
		public Func< ActionTask, int > task_reg;
	};
	/// <summary>
	/// Taken from a failed result's newClientUrl and opened when a NewVersionArrival or 200 message
	/// is clicked.
	/// </summary>
	private string m_store_url = string.Empty;
	private string m_new_client_ver = string.Empty;
	/// <summary>
	/// Last encoded global bit flag sent; Regist adds an update request only when the new encoding
	/// differs. ResetTask clears it so the next send is never skipped.
	/// </summary>
	private string m_last_send_globaL_bit_flag = string.Empty;
	/// <summary>
	/// Regist scans this array in order and uses the first entry whose type matches, then stops.
	/// The first entry relies on the default type value, StorageAll.
	/// </summary>
	private GameDataAction[] m_gdact = new GameDataAction[] {
		new GameDataAction() { task_reg = NetTaskData.SetTaskStorageAll },
		new GameDataAction() { type =  GameDataType.PouchAll, task_reg = NetTaskData.SetTaskPouchAll },
		new GameDataAction() { type =  GameDataType.PouchEquipment, task_reg = NetTaskData.SetTaskPouchEquipment },
		new GameDataAction() { type =  GameDataType.PouchAll_Important, task_reg = NetTaskData.SetTaskPouchAll_Important },
		new GameDataAction() { type =  GameDataType.CardStatus, task_reg = NetTaskData.SetTaskCardStatus },
		new GameDataAction() { type =  GameDataType.Gold, task_reg = NetTaskData.SetTaskGold },
		new GameDataAction() { type =  GameDataType.ChargeItem, task_reg = NetTaskData.SetTaskChargeItem },
		new GameDataAction() { type =  GameDataType.ProgressStatus, task_reg = NetTaskData.SetTaskProgressStatus },
		new GameDataAction() { type =  GameDataType.DungeonStatusAll, task_reg = NetTaskData.SetTaskDungeonStatusAll },
		new GameDataAction() { type =  GameDataType.DungeonStatus, task_reg = NetTaskData.SetTaskDungeonStatus },
		new GameDataAction() { type =  GameDataType.ProgressStatus_LvupStatus, task_reg = NetTaskData.SetTaskProgressStatus_LevelUpStatus },
		new GameDataAction() { type =  GameDataType.ProgressStatus_TurtleRace, task_reg = NetTaskData.SetTaskProgressStatus_TurtleRace },
		new GameDataAction() { type =  GameDataType.InvitationCode, task_reg = NetTaskData.SetTaskInvitationCode },
		new GameDataAction() { type =  GameDataType.AvatarInformation, task_reg = NetTaskData.SetTaskAvatarInformation },
		new GameDataAction() { type =  GameDataType.Gender, task_reg = NetTaskData.SetTaskGender },
		new GameDataAction() { type =  GameDataType.BattleJob, task_reg = NetTaskData.SetTaskBattleJob },
		new GameDataAction() { type =  GameDataType.BehaviorStatus, task_reg = NetTaskData.SetTaskBehaviorStatus },
		new GameDataAction() { type =  GameDataType.Content, task_reg = NetTaskData.SetTaskContent },
		new GameDataAction() { type =  GameDataType.Equipment, task_reg = NetTaskData.SetTaskEquipment },
		new GameDataAction() { type =  GameDataType.Fellows, task_reg = NetTaskData.SetTaskFellows },
		new GameDataAction() { type =  GameDataType.QuestStatusALL, task_reg = (ActionTask a) => NetTaskData.SetTaskQuestStatus( a, null, false ) },
		new GameDataAction() { type =  GameDataType.ProductionJob, task_reg = NetTaskData.SetTaskProductionJob },
		new GameDataAction() { type =  GameDataType.GatherSkill, task_reg = NetTaskData.SetTaskGatherSkill },
		new GameDataAction() { type =  GameDataType.ClientContext, task_reg = NetTaskData.SetTaskClientContext },
		new GameDataAction() { type =  GameDataType.DungeonData, task_reg = NetTaskData.SetTaskDungeonData },
		new GameDataAction() { type =  GameDataType.AgeCode, task_reg = NetTaskData.SetTaskAgeCode },
		new GameDataAction() { type =  GameDataType.Stamina, task_reg = NetTaskData.SetTaskStamina },
		new GameDataAction() { type =  GameDataType.PrincessStatus, task_reg = NetTaskData.SetTaskPrincessStatus },
		new GameDataAction() { type =  GameDataType.PrincessStatusCurrent, task_reg = NetTaskData.SetTaskPrincessStatusCurrent },
		new GameDataAction() { type =  GameDataType.Skilltip, task_reg = NetTaskData.SetTaskSkillTip },
		new GameDataAction() { type =  GameDataType.Content, task_reg = NetTaskData.SetTaskContentLate },
		new GameDataAction() { type =  GameDataType.BarMessage, task_reg = NetTaskData.SetTaskBarMessage },
		new GameDataAction() { type =  GameDataType.ConditionStore, task_reg = NetTaskData.SetTaskConditionStore },


		
	};

	/// <summary>
	/// Error code appended to the next ReqShow text and then reset to is_ok; a value of -1 adds no
	/// code text.
	/// </summary>
	private NetErrorCode.ErrorCode m_shown_err_code = NetErrorCode.ErrorCode.is_ok;

	/// <summary>
	/// Set by the first Awake only; all static members read and write through it.
	/// </summary>
	private static NetTask Instance = null;
	/// <summary>
	/// Like the other static properties, this returns a default and ignores writes while no
	/// instance exists.
	/// </summary>
	public static string StoreURL {
		get { return Instance != null ? Instance.m_store_url : string.Empty; }
		set { if( Instance != null ) { Instance.m_store_url = value; } }
	}
	public static string NewClientVersion {
		get { return Instance != null ? Instance.m_new_client_ver : string.Empty; }
		set { if( Instance != null ) { Instance.m_new_client_ver = value; } }
	}
	private DownLoad Download { get; set; }

	public static bool RefuseConnection {
		get { return Instance != null ? Instance.m_refuse_connection : false; }
		set { if( Instance != null ) { Instance.m_refuse_connection = value; } }
	}

	public static bool NoAssetCheckOnce {
		get { return Instance != null ? Instance.m_no_asset_check : false; }
		set { if( Instance != null ) { Instance.m_no_asset_check = value; } }
	}

	public static bool NoAssetCheckBlock {
		get { return Instance != null ? Instance.m_no_asset_check_block : false; }
		set { if( Instance != null ) { Instance.m_no_asset_check_block = value; } }
	}

	public static bool NoSaveSyncFlag {
		get { return Instance != null ? Instance.m_no_save_sync_flag : false; }
		set { if( Instance != null ) { Instance.m_no_save_sync_flag = value; } }
	}

	public static ErrMsg ErrorMessage { get { return Instance != null ? Instance.m_shown_err_msg : ErrMsg.None; } }

	/// <summary>
	/// Only records the message and code; showing it needs m_mess_state to move to ReqMessage.
	/// </summary>
	public void SetErrorMessage( ErrMsg _msg, NetErrorCode.ErrorCode _code = NetErrorCode.ErrorCode.is_ok )
	{
		m_shown_err_msg = _msg;
		m_shown_err_code = _code;
	}

	// レスポンスコードからエラーメッセージに変換.
	public static ErrMsg GetErrorMsgFromResponseCode( int _code ) {
		// Same code mapping as Update's failure block, but without new-client or asset checks,
		// with no retry flags, and with AuthorizationFailed always giving DeviceMoved. For
		// example, TimeOut gives Timeout, and any unlisted code gives LineFailure.
		ErrMsg result = ErrMsg.None;
		if( _code == libgss.libGSSCode.ServerMaintenance ) {
			result = ErrMsg.Maintenance;
		}else if( _code == libgss.libGSSCode.SERVICE_UNAVAILAVLE ||
				  _code == libgss.libGSSCode.InternalError ) {
			result = ErrMsg.ServerFailure;
		}else if( _code == libgss.libGSSCode.AuthorizationFailed ) {
			result = ErrMsg.DeviceMoved;
		}else if( _code == UtHttpCode.TIMEOUT ||
				  _code == libgss.libGSSCode.TimeOut ) {
			result = ErrMsg.Timeout;
		}else if( _code == libgss.libGSSCode.JSONParseError ||
				  _code == libgss.libGSSCode.LoginNoAuthToken ) {
			result = ErrMsg.GeneralFailure;
		}else{
			result = ErrMsg.LineFailure;
		}
		return result;
	}

	// タイトルに飛ばなければならないメッセージかどうかを確認する
	public static bool NeedReturnToTitle( ErrMsg _msg ) {
		// Only Maintenance, ServerFailure and DeviceMoved count; all three also have back_to_top
		// set in m_error_msg.
		bool is_link = _msg == ErrMsg.Maintenance ||
					_msg == ErrMsg.ServerFailure ||
					_msg == ErrMsg.DeviceMoved;
		return is_link;
	}


	void Awake()
	{
		// A second component does not replace the first and is left uninitialised.
		if( Instance != null ) {
			return ;
		}

		Instance = this;
		m_IsInitialize = true;
		m_task_list = new List<NetTaskItem>();
		m_mess_state = MessState.Hide;
		m_refuse_connection = false;

	}

	void Update()
	{

		// True when at least one item is neither ended nor marked no-sync; IsExitsAccess computes
		// the same thing on demand.
		m_exist_access = false;

		for( int i = 0; i < m_task_list.Count; i++ ) {

			if( !m_task_list[i].is_end && !m_task_list[i].is_no_sync ) {
				m_exist_access = true;
			}

			// Finished or errored items wait for OnHideMessage; all polling pauses while refusing
			// connections or in HideForever.
			if( m_task_list[i].is_end || 
				m_task_list[i].is_error_end || 
				m_mess_state == MessState.HideForever ||
				m_refuse_connection ) {
				continue ;
			}

			int responseCode = 0;
			ActionResult result = null;

			bool is_asset_update = false;
			bool is_login_error = false;

			// アセットマネージメントを超えてデータ通信を行う時はこっちが優先的にみる
			if( m_task_list[ i ].task_id_data > 0 ) {
				// Nothing happens for this item until the follow-up task has ended in TaskPlayer.
				if( TaskPlayer.IsEndTask( m_task_list[i].task_id_data ) ) {
					// GetResult finds this item by task_id_data and returns the result of the last
					// data request added.
					result = GetResult( m_task_list[i].task_id_data );
					// A null result with a non-OK login code is handled as a login error; with an
					// OK login code it is treated as fatal.
					if( result == null ) {
						if( m_task_list[ i ].task_data.LoginHttpCode != libgss.libGSSCode.HTTP_OK ) {
							responseCode = m_task_list[ i ].task_data.LoginHttpCode;
							is_login_error = true;
						}else{
							// FetalFailure sets no retry flag, so closing the window only ends the
							// item.
							SetErrorMessage( ErrMsg.FetalFailure );
							m_task_list[i].is_error_end = true;
							m_mess_state = MessState.ReqMessage;
							continue ;
						}
					}else{
						// Success of the follow-up is what finally ends the item.
						if( result.success ) {
							m_task_list[i].is_end = true;
							continue ;
						}
						responseCode = result.responseCode;
					}
				}
			} else if( TaskPlayer.IsEndTask( m_task_list[i].task_id ) )	{

				// Result of the caller's own request in the main task, found by requst_id.
				result = GetResult( m_task_list[i].task_id );
				if( result == null ) {
					if( m_task_list[ i ].task.LoginHttpCode != libgss.libGSSCode.HTTP_OK ) {
						responseCode = m_task_list[ i ].task.LoginHttpCode;
						is_login_error = true;
					}else{
						SetErrorMessage( ErrMsg.FetalFailure );
						m_task_list[i].is_error_end = true;
						m_mess_state = MessState.ReqMessage;
						continue ;
					}
				}else if( result.success ) {


					// アセットマネージメントがあるかの確認
					if( m_task_list[i].asset_request_id != 0 ) {
						// The asset diff request travels in the same task as the caller's action,
						// so its result is read from that task.
						ActionResult tmp_ret = m_task_list[i].task.GetActionResult( m_task_list[i].asset_request_id );
						if( tmp_ret != null && tmp_ret.success ) {
							AssetManagementAction.ResponseParam_master_diffs tmp_result = ActionApi.AssetManagement_master_diffsResponse( tmp_ret );
							// An update is considered only when the server version is non-empty
							// and differs from the saved one. For example, saved "A" and server
							// "B" with a non-empty asset_list gives is_asset_update and later
							// NewDataArriveal; with an empty list, "B" is saved quietly and the
							// request goes on.
							if( !string.IsNullOrEmpty( tmp_result.download_version ) &&
								string.Compare( PlayDataManager.NetworkSystemData.downloadVersion, tmp_result.download_version ) != 0 ) {

								// アセットマネージメントからダウンロード用URLが送られてきている.
								if( tmp_result.asset_list.Count > 0 ) {
									is_asset_update = true;
								}else{
									
									PlayDataManager.NetworkSystemData.downloadVersion = tmp_result.download_version;
									PlayDataManager.NetworkSystemData.Save();	// セーブ
								}
							}
						}
					}

					// バックグラウンドのマスターデータ差分の結果を確認する
					if( m_task_list[i].bgasset_request_id != 0 ) {
						ActionResult tmp_ret = m_task_list[i].task.GetActionResult( m_task_list[i].bgasset_request_id );
						if( tmp_ret != null && tmp_ret.success ) {
							MasterDiffsAction.ResponseParam_master_diffs tmp_result = ActionApi.MasterDiffsAction_master_diffsResponse( tmp_ret );
						}
					}
					// With no pending asset update, the follow-up is started now, after the main
					// action has succeeded. Without a follow-up, the item ends here.
					if( !is_asset_update ) {
                        if (m_task_list[i].task_data != null)
                        {
                            int tmp_task_id = TaskPlayer.RegistTask(m_task_list[i].task_data);
                            m_task_list[i].task_id_data = tmp_task_id;
                        }
                        else
                        {
                            m_task_list[i].is_end = true;
                        }

						// サーバーからエラーが返ってきていればここで表示する
						if( !result.responses.is_ok &&
							!m_task_list[i].is_no_show_error &&
							m_mess_state == MessState.Hide ) {
							// A reply without an error code (is_ok) simply ends the item; any other
							// code ends it as an error and stops further polling.
							if( result.responses.error_code != NetErrorCode.ErrorCode.is_ok ) {
								if( m_mess_state == MessState.Hide ) {
									m_mess_state = MessState.Show;
									m_ErrMsgWin.Show( MenuNetErrorMsg.WindowMode.Normal );
									string sys_text = GnUtil.GetErroCodeSystemText( result.responses.error_code );
									// A code of -1 gives no code text.
									string code_text = (int)result.responses.error_code != -1 ? NetErrorCode.GetErrorCodeText( result.responses.error_code ) : string.Empty;
									// Falls back to the generic text when no system text exists
									// for the code.
									if( string.IsNullOrEmpty( sys_text ) ) {
										m_ErrMsgWin.SetText( "通信エラーが発生しました。" + code_text, "もどる" );
									}else{
										m_ErrMsgWin.SetText( sys_text + code_text, "もどる" );
									}
									m_show_hp = false;
									m_ErrMsgWin.URLButtonActive(m_show_hp);
								}
								// No retry flag is set, so OnHideMessage turns this into is_end
								// when the window is closed.
								m_task_list[i].is_error_end = true;
							}else{
								m_task_list[i].is_end = true;
							}
						}
						// Skips the failure block below, because this result was a success.
						continue ;
					}
				}
				else
				{
					// Failed result: its response code picks the message below.
					responseCode = result.responseCode;
				}
			}
			// Reached by a failed result, a failed login or a pending master data update; result
			// can be null only when LoginHttpCode was not HTTP_OK.
			if( ( result != null && !result.success ) || is_asset_update || is_login_error ) {

				// The checks run in order, so a pending asset update takes precedence. A new
				// client comes next, overriding any response code. For example, a failed result
				// with hasNewClient and a timeout code still gives NewVersionArrival.
				if( is_asset_update )
				{
					SetErrorMessage( ErrMsg.NewDataArriveal );
				}
				else if( result != null && result.hasNewClient )
				{
					SetErrorMessage( ErrMsg.NewVersionArrival );
					m_store_url = result.newClientUrl;
				}
				else if( responseCode == libgss.libGSSCode.ServerMaintenance )
				{
					SetErrorMessage( ErrMsg.Maintenance );
				}
				else if( responseCode == UtHttpCode.TIMEOUT ||
						 responseCode == libgss.libGSSCode.TimeOut )
				{
					SetErrorMessage( ErrMsg.Timeout );
					m_task_list[i].is_need_retry = true;
				}
				else if( responseCode == libgss.libGSSCode.SERVICE_UNAVAILAVLE ||
						 responseCode == libgss.libGSSCode.InternalError )
				{
					SetErrorMessage( ErrMsg.ServerFailure );
				}
				else if( responseCode == libgss.libGSSCode.AuthorizationFailed )
				{
                    // The linked flag decides between the device-moved and the plain authorization
                    // message; both return to title.
                    if (PlayDataManager.NetworkSystemData.linked)
                    {
                        SetErrorMessage(ErrMsg.DeviceMoved);
                    }
                    else
                    {
                        SetErrorMessage(ErrMsg.NoAuthrization);
                    }
				} else if( responseCode == libgss.libGSSCode.JSONParseError ||
						   responseCode == libgss.libGSSCode.LoginNoAuthToken ) {
					SetErrorMessage( ErrMsg.GeneralFailure );
				}else {
					SetErrorMessage( ErrMsg.LineFailure );
					m_task_list[i].is_need_retry = true;
				}
				// Every failure here stops polling the item and requests a message. If several
				// items fail in one frame, the last SetErrorMessage decides what is shown.
				m_task_list[i].is_error_end = true;

				m_mess_state = MessState.ReqMessage;
			}

		}

		switch( m_mess_state ) {
		case MessState.ReqMessage:
			// The two 200 messages bypass the normal window and use the two-step moved-app
			// windows.
			if( m_shown_err_msg == ErrMsg.NewVersionArrival200 ||
				m_shown_err_msg == ErrMsg.NewVersionArrival200Already ) {
				m_mess_state = MessState.ReqShow200;
			}else{
				if( m_shown_err_msg != ErrMsg.Maintenance ) {
					m_mess_state = MessState.ReqShow;
				}else{
					// Maintenance text is fetched from the server, and onReceiveMaintenanceMessage
					// shows it. The table entry for Maintenance still decides back_to_top when the
					// window is closed.
					libgss.Network.instance.requestMaintenanceStatus( onReceiveMaintenanceMessage );
					m_mess_state = MessState.WaitMessage;
					break;
				}
			}
			break;
		case MessState.WaitMessage:
			// Waits for onReceiveMaintenanceMessage to move the state on.
			break;
		case MessState.ReqShow:
			Debug.Log( "######### MessState.ReqShow " );
			m_ErrMsgWin.Show( MenuNetErrorMsg.WindowMode.Normal );
			ErrMsgInfo info = m_error_msg[ (int)m_shown_err_msg ];

			// The code is reset right after use so it does not carry into a later message.
			string add_text = (int)m_shown_err_code != -1 ? NetErrorCode.GetErrorCodeText( m_shown_err_code ) : string.Empty;
			if( m_shown_err_msg == ErrMsg.GeneralFailure )
			{
				m_ErrMsgWin.SetText( "通信エラーが発生しました。" + add_text, info.btn_label );
			}
			else
			{
				m_ErrMsgWin.SetText( info.msg + add_text, info.btn_label );
			}
			// The URL button follows the entry's show_official flag.
			m_show_hp = info.show_official;
			m_shown_err_code = NetErrorCode.ErrorCode.is_ok;
			m_mess_state = MessState.Show;
			m_ErrMsgWin.URLButtonActive(m_show_hp);
			break;
		case MessState.Show:
			// The click is the only way out of Show; OnHideMessage decides what happens next.
			if( m_ErrMsgWin.IsClicked )
			{
				m_ErrMsgWin.Hide();
				OnHideMessage();
			}
			break;
		case MessState.ReqShow200:
			// First step shows the message in MovedAppWindow mode; after a click, the same text is
			// shown again in MovedAppButton mode.
			m_ErrMsgWin.Show( MenuNetErrorMsg.WindowMode.MovedAppWindow );
			ErrMsgInfo info200 = m_error_msg[ (int)m_shown_err_msg ];
			m_ErrMsgWin.SetText( info200.msg, info200.btn_label );
			m_mess_state = MessState.Show200;
			break;
		case MessState.Show200:
			if( m_ErrMsgWin.IsClicked )
			{
				m_ErrMsgWin.Hide();
				m_mess_state = MessState.ReqShow200a;
			}
			break;
		case MessState.ReqShow200a:
			m_ErrMsgWin.Show( MenuNetErrorMsg.WindowMode.MovedAppButton );
			ErrMsgInfo info200a = m_error_msg[ (int)m_shown_err_msg ];
			m_ErrMsgWin.SetText( info200a.msg, info200a.btn_label );
			m_mess_state = MessState.Show200a;
			break;
		// Stays in Show200a: each click reopens the window and opens m_store_url again.
		case MessState.Show200a:
			if( m_ErrMsgWin.IsClicked )
			{
				m_ErrMsgWin.Show( MenuNetErrorMsg.WindowMode.MovedAppButton );
				Application.OpenURL(m_store_url);
			}
			break;
		}

		// 保留中のタイトルへの復帰
		if( m_reserve_return_title ) {
			// If a scene move is in progress, it is forced to end, and the return to title is
			// tried again next frame.
			if( !SceneManager.IsMovingScene() ) {

				// The auth token is cleared before returning to title.
				libgss.Network.instance.authToken = string.Empty;

				GameManager.ReturnToTitle();
				m_reserve_return_title = false;
			}else{
				SceneManager.EndMovingSceneForce();
			}
		}

		// Pending achievement fields and changed status are sent every frame in a task of their
		// own, registered only when at least one request was added. NoAssetCheckOnce and
		// NoSaveSyncFlag keep that background task out of the asset check and out of save sync.
		ActionTask task = new ActionTask();
		if( PlayDataManager.AchieveStatus.IsExistUpdateField() ) {
			Net.CommonAction.RequestParam_common_update_field data = new Net.CommonAction.RequestParam_common_update_field();
			data.datas = PlayDataManager.AchieveStatus.CreateDatasForClientContext();
			task.Add( ActionApi.CommonAction_common_update_field( data ) );
		}
		if( PlayDataManager.NetworkSystemData.changeStatus ) {
			Net.CommonAction.RequestParam_common_update_field data = new Net.CommonAction.RequestParam_common_update_field();
			data.datas = GDDNetworkSystemData.CreateJSONDataCharaParamForWeb();
			task.Add( ActionApi.CommonAction_common_update_field( data ) );
			PlayDataManager.NetworkSystemData.changeStatus = false;
		}
		if( task.TaskListNum > 0 ) {
			NoAssetCheckOnce = true;
			NoSaveSyncFlag = true;
			// The third argument is _not_show_err in this overload, so server error codes from
			// this background task are not shown.
			Regist( task, null, true );
		}
	}

	public static bool IsExitsAccess()
	{
		// With no instance, there is no access.
		if( Instance == null ) {
			return false;
		}

		Instance.m_exist_access = false;

		for( int i = 0; i < Instance.m_task_list.Count; i++ ) {

			if( !Instance.m_task_list[i].is_end && !Instance.m_task_list[i].is_no_sync ) {
				Instance.m_exist_access = true;
				break;
			}

		}

		return Instance.m_exist_access;
	}

	/// <summary>
	/// Shows the server's maintenance text with the URL button, going straight to Show; _code is
	/// not used.
	/// </summary>
	void onReceiveMaintenanceMessage( int _code, string _message )
	{
		m_mess_state = MessState.Show;
		m_ErrMsgWin.Show( MenuNetErrorMsg.WindowMode.Normal );
		m_ErrMsgWin.SetText( _message, "もどる" );
		m_show_hp = true;
		m_ErrMsgWin.URLButtonActive(m_show_hp);
	}

	void ShowMessage( int _idx, bool _retry = false, bool _req_message = false ) {
		// Ignored while a message is already pending or shown, so an earlier message is not
		// replaced.
		if( m_mess_state == MessState.Show ||
			m_mess_state == MessState.ReqMessage ||
			m_mess_state == MessState.WaitMessage ) {
			return ;
		}
		m_show_from_ex = false;
		m_show_hp = false;
		if( _req_message ) {
			m_mess_state = MessState.ReqMessage;
		}else{
			m_mess_state = MessState.ReqShow;
		}
	}

	/// <summary>
	/// Unlike ShowMessageEx, this works even while refusing connections, and closing it never
	/// returns to title.
	/// </summary>
	public static void ShowMessageEx2( ErrMsg _msg )
	{
		if( Instance == null ) {
			return ;
		}
		Instance.SetErrorMessage( _msg );
		Instance.m_mess_state = MessState.ReqMessage;
		Instance.m_no_return_title = true;
	}

	private void SetMessageType( MessType _type )
	{
		// Only raises the type. For example, from Retry (1), passing Maintenance (3) stores
		// Maintenance, and a later ReturnTitle (2) is ignored.
		if( (int)m_mess_type < (int)_type ) {
			m_mess_type = _type;
		}
	}

	public static void ShowMessageEx( bool _is_retry = true, MessType _type = MessType.Retry )
	{
	}

	/// <summary>
	/// Overwrites the current message and requests it regardless of the current state; it does
	/// nothing while refusing connections.
	/// </summary>
	public static void ShowMessageEx( ErrMsg _msg )
	{
		if( Instance == null ||
			Instance.m_refuse_connection ) {
			return ;
		}
		Instance.SetErrorMessage( _msg );
		Instance.m_mess_state = MessState.ReqMessage;
	}

	public static bool IsShowMessageEx()
	{
		// Any state other than Hide counts, including waiting for maintenance text and the 200
		// window states.
		return Instance != null ? ( Instance.m_mess_state != MessState.Hide ) : false;
	}

	private void OnHideMessage()
	{
		bool is_title_back = false;
		// The entry's back_to_top decides the title return unless ShowMessageEx2 suppressed it.
		ErrMsgInfo info = m_error_msg[ (int)m_shown_err_msg ];
		is_title_back = info.back_to_top && !m_no_return_title;
		m_no_return_title = false;

		// ストアへ飛ぶメッセージ
		bool is_store_transition = is_title_back || m_shown_err_msg == ErrMsg.NewVersionArrival;

		// ストア遷移するかタイトルに戻る場合は無条件で以下の処理を行わない
		if( !is_store_transition ) {
			// Items flagged for retry are started again in TaskPlayer and polled afresh. Errored
			// items without a retry flag are marked ended, so IsDone reports them done.
			for( int i = 0; i < m_task_list.Count; i++ ) {
				if( !m_task_list[i].is_need_retry ) {
					if( !is_title_back ||
						SceneManager.IsMovingScene() ) {
						// リトライはない、かつタイトルへの復帰はない、かつシーン遷移中でもない
						// エラーが発生しているなら終了
						if( !m_task_list[i].is_end && m_task_list[i].is_error_end ) {
							m_task_list[i].is_end = true;
						}
					}
				}else {
					// リトライ指定されていたらここでリトライ
					if( m_task_list[i].task_data != null &&
						m_task_list[i].task_id_data > 0 ) {
						// When a follow-up was already registered, only the follow-up is retried,
						// because the main task had succeeded.
						TaskPlayer.RetryTask( m_task_list[i].task_id_data );
					}else{
						TaskPlayer.RetryTask( m_task_list[i].task_id );
					}
					m_task_list[i].is_need_retry = false;
					m_task_list[i].is_error_end = false;
				}
			}
		}

		// The window is now hidden; the branches below may reopen it or reserve a title return.
		m_mess_state = MessState.Hide;

		if( m_shown_err_msg == ErrMsg.NewVersionArrival ) {
			// The store is opened, connections are refused, and the same message is requested
			// again, so every close reopens the store.
			Application.OpenURL(m_store_url);
			m_refuse_connection = true;
			m_mess_state = MessState.ReqShow;
			Debug.Log( "Show Arraival" );

		}else if( m_shown_err_msg == ErrMsg.NewDataArriveal ) {
			// m_shown_err_msg is kept, and the title return happens in Update.
			m_reserve_return_title = true;
			m_refuse_connection = true;
		}else{
			// Any other message is cleared here, so ErrorMessage reads None afterwards.
			m_shown_err_msg = ErrMsg.None;
			m_mess_type = MessType.Retry;
			if( is_title_back ) {
				m_reserve_return_title = true;
				m_refuse_connection = true;
			}
		}
	}


	// タスクのリセット
	public static void ResetTask()
	{
		// With no instance, nothing is reset.
		if( Instance == null ) {
			return ;
		}

		// Forgets all items, so IsDone returns true and GetResult returns null for earlier ids.
		Instance.m_task_list.Clear();

		// アセットサーバの参照フラグをリセット
		Instance.m_no_asset_check_block = false;
		Instance.m_no_asset_check = false;
		Instance.m_last_send_globaL_bit_flag = string.Empty;

		// The global bit flag will not be sent again until a save sets saveComplete.
		PlayDataManager.NetworkSystemData.saveComplete = false;
	}

	// タスク登録
	public static int Regist( NetAction _action, GameDataType[]	_update_list = null, bool _is_blacket = false, bool _not_show_err = false, uint _sv_gamedata_sync_flag = 0 ) {
		// Returns the TaskPlayer id, or 0 when there is no instance, no action, or connections are
		// refused; IsValidTaskId treats 0 as invalid.
		if( Instance == null ) {
			return 0;
		}

		if( _action == null ||
			Instance.m_refuse_connection ) {
			return 0;
		}

		Net.ActionTask task = new ActionTask();
		// Id of the caller's action inside the task, kept as requst_id for GetResult.
		int req = task.Add( _action );
		task.IsRequestUseBlacket = _is_blacket;	// ブラケットフラグを戦闘するタスク群の場合はON

		int ass_req = 0;
		int ass_req_bg = 0;		// バックグラウンドのアセットマネージメント問い合わせに使用する

		// 別のクラスに引き継ぎを行っているか、アセットサーバのチェックの必要性があるかを確認する. 
		if( !Instance.m_no_asset_check &&
			!Instance.m_no_asset_check_block &&
			!_action.noAssetCheck ) {
			// アセットサーバからマスターデータの更新作業を呼び出す
			// アセットマネージメント
			Net.AssetManagementAction.RequestParam_master_diffs data = new Net.AssetManagementAction.RequestParam_master_diffs();
			data.downloaded_version = PlayDataManager.NetworkSystemData.downloadVersion;
			ass_req = task.Add( ActionApi.AssetManagement_master_diffs( data ) );
		}
		// The one-shot skip covers only this registration.
		Instance.m_no_asset_check = false;

		// client_context_database
		if( PlayDataManager.NetworkSystemData.saveComplete ) {
			Net.ClientContextStoredAction.RequestParam_update_client_context data = new Net.ClientContextStoredAction.RequestParam_update_client_context();
			data.overwrite_flag = ApiCommonData.ClientContextDataType.GlobalBitFlag;
			data.client_context_data.global_bit_flag = PlayDataManager.FlagStatus.EncodeServerDataGlobalBitFlag();
			if( string.Compare( Instance.m_last_send_globaL_bit_flag, data.client_context_data.global_bit_flag ) != 0 ) {
				task.Add( ActionApi.ClientContextStored_update_client_context( data ) );
				Instance.m_last_send_globaL_bit_flag = data.client_context_data.global_bit_flag;
			}
			PlayDataManager.NetworkSystemData.saveComplete = false;
		}

		if( PlayDataManager.AchieveStatus.IsExistUpdateField() ) {
			Net.CommonAction.RequestParam_common_update_field data = new Net.CommonAction.RequestParam_common_update_field();
			data.datas = PlayDataManager.AchieveStatus.CreateDatasForClientContext();
			task.Add( ActionApi.CommonAction_common_update_field( data ) );
		}
		if( PlayDataManager.NetworkSystemData.changeStatus ) {
			Net.CommonAction.RequestParam_common_update_field data = new Net.CommonAction.RequestParam_common_update_field();
			data.datas = GDDNetworkSystemData.CreateJSONDataCharaParamForWeb();
			task.Add( ActionApi.CommonAction_common_update_field( data ) );
			PlayDataManager.NetworkSystemData.changeStatus = false;
		}

		// Side requests are added before this point so they travel in the same registered task.
		int id = TaskPlayer.RegistTask( task );


		// セーブ同期対象か.
		bool is_save_sync = !NoSaveSyncFlag && !_action.noSync;
		if( !PlayDataManager.NetworkSystemData.saveReserve ) {
			if( is_save_sync ) {
				PlayDataManager.NetworkSystemData.saveReserve = true;
				PlayDataManager.NetworkSystemData.Save();
			}
			NoSaveSyncFlag = false;
		}

		NetTaskItem item = new NetTaskItem() { 
			task = task,
			task_id = id,
			requst_id = req,
			is_end = false,
			asset_request_id = ass_req,
			bgasset_request_id = ass_req_bg,
			is_no_show_error = _not_show_err,
			is_no_sync = !is_save_sync,
		};
		// A follow-up data task is built when types or a server sync flag are given; Update
		// registers it later.
		if( _update_list != null || _sv_gamedata_sync_flag != 0 ) {
			uint result_sync_flag = 0;
			if( _sv_gamedata_sync_flag != 0 ) {
				result_sync_flag |= _sv_gamedata_sync_flag;
			}
			ActionTask task_data = new ActionTask();
			if( _update_list != null ) {
				for( int i = 0; i < _update_list.Length; i++ ) {
					for( int j = 0; j < Instance.m_gdact.Length; j++ ) {
						if( Instance.m_gdact[j].type == _update_list[i] ) {
							item.request_id_data = Instance.m_gdact[j].task_reg( task_data );
							// Each type adds one bit at its enum value: Gold (5) adds 32, and
							// ConditionStore (31) adds 0x80000000 after the cast.
							result_sync_flag |= (uint)(1<<(int)_update_list[i]);
							break;
						}
					}
				}
			}
			item.task_data = task_data;
			item.task_id_data = 0;
			// The combined bits are saved into svGamedataSync only for save-synced registrations.
			if( result_sync_flag != 0 && !NoSaveSyncFlag && !_action.noSync ) {
				GDDNetworkSystemData data = PlayDataManager.NetworkSystemData;
				data.svGamedataSync |= result_sync_flag;
				data.SaveSvSyncGameDataFlag( true );
			}
		}

		Instance.m_task_list.Add( item );
		return id;		// ここで帰るID
	}
	public static int Regist( ActionTask _task, GameDataType[] _update_list = null, bool _not_show_err = false, uint _sv_gamedata_sync_flag = 0 ) {
		// Unlike the NetAction overload, this one adds no asset diff check or global bit flag to
		// the caller's task; requst_id stays 0.
		if( Instance == null ) {
			return 0;
		}

		if( _task == null ||
			Instance.m_refuse_connection ) {
			return 0;
		}

		// 渡されたタスクには共通部分のタスクが実行されていないので、ここで入れる
		// アセットサーバの参照フラグをリセット
		Instance.m_no_asset_check = false;

		if( PlayDataManager.AchieveStatus.IsExistUpdateField() ) {
			Net.CommonAction.RequestParam_common_update_field data = new Net.CommonAction.RequestParam_common_update_field();
			data.datas = PlayDataManager.AchieveStatus.CreateDatasForClientContext();
			_task.Add( ActionApi.CommonAction_common_update_field( data ) );
		}
		if( PlayDataManager.NetworkSystemData.changeStatus ) {
			Net.CommonAction.RequestParam_common_update_field data = new Net.CommonAction.RequestParam_common_update_field();
			data.datas = GDDNetworkSystemData.CreateJSONDataCharaParamForWeb();
			_task.Add( ActionApi.CommonAction_common_update_field( data ) );
			PlayDataManager.NetworkSystemData.changeStatus = false;
		}

		int id = TaskPlayer.RegistTask( _task );

		// セーブ同期対象か.
		bool is_save_sync = !NoSaveSyncFlag && !_task.NoSyncActionAll();
		if( !PlayDataManager.NetworkSystemData.saveReserve ) {
			if( is_save_sync ) {
				PlayDataManager.NetworkSystemData.saveReserve = true;
				PlayDataManager.NetworkSystemData.Save();
			}
			NoSaveSyncFlag = false;
		}

		NetTaskItem item = new NetTaskItem() { 
			task = _task,
			task_id = id,
			requst_id = 0,
			is_end = false,
			request_id_data = 0,
			task_id_data = 0,
			task_data = null,
			is_no_show_error = _not_show_err,
			is_no_sync = !is_save_sync,
		};

		if( _update_list != null || _sv_gamedata_sync_flag != 0 )
		{
			uint result_sync_flag = 0;
			if( _sv_gamedata_sync_flag != 0 ) {
				result_sync_flag |= _sv_gamedata_sync_flag;
			}

			ActionTask task_data = new ActionTask();
			if( _update_list != null ) {
				for( int i = 0; i < _update_list.Length; i++ ) {
					for( int j = 0; j < Instance.m_gdact.Length; j++ ) {
						if( Instance.m_gdact[j].type == _update_list[i] ) {
							item.request_id_data = Instance.m_gdact[j].task_reg( task_data );
							result_sync_flag |= (uint)(1<<(int)_update_list[i]);
							break;
						}
					}
				}
			}
			item.task_data = task_data;
			item.task_id_data = 0;
			if( result_sync_flag != 0 && !NoSaveSyncFlag && !_task.NoSyncActionAll() ) {
				GDDNetworkSystemData data = PlayDataManager.NetworkSystemData;
				data.svGamedataSync |= result_sync_flag;
				data.SaveSvSyncGameDataFlag( true );
			}
		}

		Instance.m_task_list.Add( item );
		return id;
	}

	public static bool IsValidTaskId( int _id ) {
		// Regist returns 0 for every refusal, so any positive id is a registered task.
		return _id > 0;
	}

	//
	// シーン遷移 > 通信処理なら、登録してある通信タスクを削除する
	// 登録は済んでいるが、通信が不必要だと判断した
	// 例) 魔物使いメニュー行ってすぐに戻ってくる
	//
	public static void Unregist( int _task_id )
	{
		// Only the main task id is matched; both TaskPlayer registrations are dropped, and the
		// first matching item is removed.
		if( Instance == null ) {
			return ;
		}

		for( int i = 0; i < Instance.m_task_list.Count; i++ ) {
			if( Instance.m_task_list[i].task_id == _task_id ) {
				// 登録解除
				if( Instance.m_task_list[i].task_id != 0 ) {
					TaskPlayer.Unregist( Instance.m_task_list[i].task_id );
				}
				if ( Instance.m_task_list[i].task_id_data != 0){
					TaskPlayer.Unregist( Instance.m_task_list[i].task_id_data );
				}
				Instance.m_task_list.RemoveAt( i );
				return ;
			}
		}
	}

	public static bool IsDone( int _task_id )
	{
		// A missing instance or an unknown id counts as done, so callers waiting on IsDone do not
		// stall. Errored items stay not done until OnHideMessage ends them.
		if( Instance == null ) {
			return true;
		}

		for( int i = 0; i < Instance.m_task_list.Count; i++ ) {
			if( Instance.m_task_list[i].task_id == _task_id ) {
				return Instance.m_task_list[i].is_end;
			}
		}
		return true;
	}

	public static ActionResult GetResult( int _task_id )
	{
		// Each item is checked by main id first, then by follow-up id; a follow-up id gives the
		// last data request's result.
		if( Instance == null ) {
			return null;
		}

		for( int i = 0; i < Instance.m_task_list.Count; i++ ) {
			if( Instance.m_task_list[i].task_id == _task_id ) {
				return Instance.m_task_list[i].task.GetActionResult( Instance.m_task_list[i].requst_id );
			}
			if( Instance.m_task_list[i].task_id_data == _task_id ) {
				return Instance.m_task_list[i].task_data.GetActionResult( Instance.m_task_list[i].request_id_data );
			}
		}

		return null;
	}

	public static bool GetIsError( int _task_id ) 
	{
		// Returns true when there is no instance. Otherwise it returns false for unknown or
		// unfinished ids, and ORs IsError over every ended item matching the id.
		if( Instance == null ) {
			return true;
		}

		bool response = false;

		for( int i = 0; i < Instance.m_task_list.Count; i++ ) {
			if( Instance.m_task_list[i].task_id == _task_id ) {
				if( Instance.m_task_list[i].is_end ) {
					response |= Instance.m_task_list[i].task != null ? Instance.m_task_list[i].task.IsError() : false;
				}
			}else if( Instance.m_task_list[i].task_id_data == _task_id && Instance.m_task_list[i].is_end ) {
				response |= Instance.m_task_list[i].task_data != null ? Instance.m_task_list[i].task_data.IsError() : false;
			}
		}

		return response;
	}

}
