//----------------------------------------------
// 全量セーブデータを取得
//----------------------------------------------
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Net;

/**
 * ゲーム開始時の全セーブデータを取得
 */
public class GnGetSaveData
{
	/// <summary>
	/// Static, so other code can read it without an instance. GetAllSaveData raises it before the
	/// first step and lowers it once the loop reaches End, including when the loop ends early after
	/// an error.
	/// </summary>
	public static bool IsSyncProgress = false;

	/// <summary>
	/// Prepares a new run and must be called before GetAllSaveData. It rewinds the state machine to
	/// its first step, drops the request handle and clears the error, battle-escape and
	/// save-corruption markers left by an earlier run. It then calls LoadSvSyncGameDataFlag and
	/// ResetSvGamedataSyncType, so both run before any step reads svGamedataSync.
	/// </summary>
	public void InitGetAllSaveData()
	{
		// ResetGameDataAll is the first step; GetAllSaveDataStep moves forward from here one state
		// per call.
		m_get_all_save_data_state = GetAllSaveDataState.ResetGameDataAll;
		// A handle of 0 stands for "no registered network task" in every state handler.
		m_get_all_save_data_handle = 0;
		
		m_has_error = false;
	
		m_delete_battle_tmp_data = false;
		// The default leaves locationId at 0, which the cleanup in WaitGameData03 treats as "no
		// treasure box to resolve".
		m_encount_box = default(EncountBox);

		// Cleared here and set in GetAllSaveData, so calling InitGetAllSaveData after
		// GetAllSaveData has started would erase the corruption marker.
		m_is_savedata_build_fail = false;
		
		PlayDataManager.NetworkSystemData.LoadSvSyncGameDataFlag ();
		PlayDataManager.NetworkSystemData.ResetSvGamedataSyncType ();
	}
	
	/// <summary>
	/// True once any awaited request batch has reported an error. The value is OR-accumulated
	/// across batches and only InitGetAllSaveData clears it.
	/// </summary>
	public bool HasError { get{ return m_has_error; } }
	
	/// <summary>
	/// Reports whether the quest-status request was queued in RequestGameData01. It is set when the
	/// request is added to the batch, not when its response arrives.
	/// </summary>
	public bool IsDoneSyncQuestStatus{ get { return m_is_done_sync_quest_status; } }

	/// <summary>
	/// Coroutine driver; call InitGetAllSaveData first, then start this. It runs one
	/// GetAllSaveDataStep per frame, yielding null between steps, until the state is End. After the
	/// loop, FlagConfig.CalcRecoverFlag and the DataVersion update run whether or not HasError is
	/// set, and also when the run stopped early.
	/// </summary>
	public IEnumerator GetAllSaveData()
	{
		// A local save that failed to build forces a full download. svGamedataSync 0 makes every
		// request step fetch all data types, and saveReserve is raised. m_is_savedata_build_fail
		// also stops ResetGameDataAll from carrying player position across the reset.
		if (SaveData.IsBuildFail ()) {
			Debug.LogWarning ("[SaveData] セーブデータ破損により全量ダウンロードフラグ設定");
			PlayDataManager.NetworkSystemData.saveReserve = true;
			PlayDataManager.NetworkSystemData.svGamedataSync = 0;
			m_is_savedata_build_fail = true;
			SaveData.ResetBuildFail ();
		}
		
		// Raised before the first step, so other code sees the sync as running for the whole loop.
		IsSyncProgress = true;
		
		// Each iteration runs exactly one state handler. Wait states advance only after
		// NetTask.IsDone reports their handle finished, so a slow request just repeats that state
		// on later frames.
		while( m_get_all_save_data_state != GetAllSaveDataState.End ) {
			GetAllSaveDataStep() ;
			yield return null ;
		}
		
		// Reached by both paths into End: a normal pass through Finalize, and an early stop after
		// an error or an empty invitation code.
		IsSyncProgress = false;
		
		// フラグの再計算
		GameDataManager.FlagConfig.CalcRecoverFlag();
		
		// バージョン更新
		GameDataManager.DataVersion.UpdateVersion( GDSDataVersion.TYPE.ALL );
	}
	
	/////////////////////////////////////////////////////////////////////////////
	// Private Part
	/////////////////////////////////////////////////////////////////////////////

	// 全セーブデータ取得用のステップ
	private enum GetAllSaveDataState
	{
		/// <summary>
		/// Steps run in this order: reset local data, invitation code, card status, then three
		/// batches of game-data requests. After that comes at most one cleanup request for an
		/// interrupted battle, gathering, treasure box or dungeon, then Finalize.
		/// WaitQuestUpdateRequest rejoins the sequence at RequestGameData02.
		/// </summary>
		ResetGameDataAll = 0,
		RequestGameData00,
		WaitGameData00,
		RequestGameData005,
		WaitGameData005,
		RequestGameData01,
		WaitGameData01,

		RequestGameData02,
		WaitGameData02,
		RequestGameData03,
		WaitGameData03,

		/// <summary>
		/// WaitEscapeProgress serves both the battle-escape request and the treasure-box result
		/// request; either way it waits, logs an error and goes to Finalize.
		/// </summary>
		WaitEscapeProgress,
		WaitExitPicking,
		WaitQuestUpdateRequest,
		WaitDungeonExitProgress,

		Finalize,
		End
	}
	/// <summary>
	/// Current step; only InitGetAllSaveData and GetAllSaveDataStep change it.
	/// </summary>
	private GetAllSaveDataState m_get_all_save_data_state;
	/// <summary>
	/// Holds the handle from NetTask.Regist, MenuGameDataUtil.RegistEscapeInfo or
	/// PickingManager.RequestPickingExitTask for the request being awaited. Each wait state
	/// unregisters it and zeroes it before the next registration.
	/// </summary>
	private int m_get_all_save_data_handle;

	private bool m_has_error;

	/// <summary>
	/// Set when an interrupted battle is escaped in WaitGameData03, so Finalize clears the battle
	/// save data and the encounter info.
	/// </summary>
	private bool m_delete_battle_tmp_data;

	/// <summary>
	/// Snapshot of PlayerData.TrBoxInfo, taken once RequestGameData02's batch is finished or
	/// skipped. The live m_cbox_cd is zeroed at the same moment, so only this copy drives the
	/// treasure-box cleanup.
	/// </summary>
	struct EncountBox
	{
		public int locationId;
		public int rank;
		public int objectId;
	};
	private EncountBox m_encount_box;

	// クエストステータスの更新リクエスト用のイレテータ
	private IEnumerator m_itr_quest_update_request;
	/// <summary>
	/// WaitQuestUpdateRequest polls this each frame and keeps stepping m_itr_quest_update_request
	/// until it is true.
	/// </summary>
	private bool m_is_end_quest_update_request;

	// クエスと進行状況が更新完了したかどうか
	private bool m_is_done_sync_quest_status;

	// セーブデータ破損によるもの
	private bool m_is_savedata_build_fail;

	/// <summary>
	/// Runs one tick of the state machine. Request states build a Net.ActionTask holding only the
	/// data types selected by svGamedataSync: 0 selects all, otherwise GnUtil.IsSvGameDataSync
	/// tests each type. A non-empty batch is registered; an empty one skips to the next request
	/// state. Wait states poll NetTask.IsDone, merge the error into m_has_error, unregister the
	/// handle and pick the next state. Responses reach PlayDataManager through the NetTaskData
	/// callbacks passed to each Add.
	/// </summary>
	private void GetAllSaveDataStep()
	{
		switch(m_get_all_save_data_state)
		{
		case GetAllSaveDataState.ResetGameDataAll:
		{
			// svGamedataSync selects what to refetch; 0 means a full download, and only then is
			// local play data reset before any request is sent.
			uint svSync = PlayDataManager.NetworkSystemData.svGamedataSync;
			Debug.Log("復帰用更新フラグ::["+svSync+"]");

			// For a non-zero value nothing is reset here; only the flagged types are refreshed by
			// the later responses.
			if (svSync == 0) {
				//直前が同じGDKeyだったら通知フラグ取得
				bool notRead = PlayDataManager.LetterStatus.HasNotRead;
				bool notReceive = PlayDataManager.FriendStatus.HasNotReceive;

				//直前のGDKeyと今のGDKeyが違ったらPlayerData　保持してMenuData以下を廃棄
				if (!m_is_savedata_build_fail && !PlayDataManager.NetworkSystemData.syncForce && PlayDataManager.PlayerData != null) {
					// This branch applies when the save built correctly, no forced sync is set and
					// PlayerData exists. The current map and point, mount item, lose-talk and helm
					// options and grand-boss ticket data are copied to locals, then restored onto
					// PlayerData after Reset. The DungeonData request in RequestGameData03 later
					// reads the restored CurMapID.
					GDDPlayerData playerData = PlayDataManager.PlayerData;
					uint _curMapID = playerData.CurMapID;
					string _curMapPoint = playerData.CurMapPoint;
					uint _mountItem = PlayDataManager.PlayerData.MountItem;
					bool _isEnableLoseTalk = playerData.IsEnableLoseTalk;
					bool _isHideHelm = playerData.IsHideHelm;
					uint[] _grandBossTicketKeyList = playerData.GrandBossTicketKeyList;
					bool _isExistNewGrandBossTicket = playerData.IsExistNewGrandBossTicket;
					System.DateTime _grandBossTicketLastReciveTime = playerData.GrandBossTicketLastReciveTime;

					// Restoring has to follow Reset; values assigned before the call would be
					// subject to the reset.
					PlayDataManager.Reset (false, !PlayDataManager.NetworkSystemData.syncForce);

					PlayDataManager.PlayerData.CurMapID = _curMapID;
					PlayDataManager.PlayerData.CurMapPoint = _curMapPoint;
					PlayDataManager.PlayerData.MountItem = _mountItem;
					PlayDataManager.PlayerData.IsEnableLoseTalk = _isEnableLoseTalk;
					PlayDataManager.PlayerData.IsHideHelm = _isHideHelm;
					PlayDataManager.PlayerData.GrandBossTicketKeyList = _grandBossTicketKeyList;
					PlayDataManager.PlayerData.IsExistNewGrandBossTicket = _isExistNewGrandBossTicket;
					PlayDataManager.PlayerData.GrandBossTicketLastReciveTime = _grandBossTicketLastReciveTime;
				} else {
					// m_is_savedata_build_fail is already false in the branch above, so both Reset
					// calls get the same second argument, !syncForce && !m_is_savedata_build_fail.
					// Only this branch handles a corrupted save or a null PlayerData.
					PlayDataManager.Reset(false, !PlayDataManager.NetworkSystemData.syncForce && !m_is_savedata_build_fail);
				}

				//前回のGDKeyと比較して違ったら未周知フラグ
				if (PlayDataManager.NetworkSystemData.isChangeGDKey) {
					// On a changed GDKey the letter read status is reset, the main-menu letter
					// sync is marked undone and letter saving is enabled. The unread marker
					// captured earlier is still written back below.
					PlayDataManager.LetterStatus.ResetRead();
					PlayDataManager.done_sync_letter_main_menu = false;
					PlayDataManager.LetterStatus.EnableSave = true;
				}

				// Written after ResetRead, so the value captured before the reset wins over
				// whatever ResetRead left.
				PlayDataManager.LetterStatus.HasNotRead = notRead;
				PlayDataManager.FriendStatus.HasNotReceive = notReceive;
			}
			// Both sync modes continue to the invitation-code request.
			m_get_all_save_data_state = GetAllSaveDataState.RequestGameData00;
		}
			break;
			
		// The invitation-code request is sent on every run, whatever svGamedataSync holds, because
		// WaitGameData00 uses the code to decide whether to go on.
		case GetAllSaveDataState.RequestGameData00:
			//gdkey取得
		{
			// リクエスト発行
			Net.ActionTask actionTask = new Net.ActionTask();
			uint svSync = PlayDataManager.NetworkSystemData.svGamedataSync;
			Debug.Log("GetAllSaveDataStep::InvitationCode");
			
			Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrm = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
			gdPrm.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.invitation_code;
			
			actionTask.Add(
					Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrm),
					NetTaskData.UpdateInvitationCode, null);
			
			// Registering starts the request; WaitGameData00 polls the returned handle.
			m_get_all_save_data_handle = NetTask.Regist(actionTask);
			m_get_all_save_data_state = GetAllSaveDataState.WaitGameData00;
		}
			break;
			
		case GetAllSaveDataState.WaitGameData00:
			// Until the task completes this state does nothing and is entered again on the next
			// frame.
			if(NetTask.IsDone(m_get_all_save_data_handle))
			{
				// エラーが発生していたら他のレスポンスは解析せず終了
				// アプリ最初からやり直し.
				m_has_error |= NetTask.GetIsError(m_get_all_save_data_handle) ;
				// The handle is released before the state changes, so the next request state can
				// reuse the field.
				NetTask.Unregist(m_get_all_save_data_handle);
				m_get_all_save_data_handle = 0;
				// 次ステップは進める
				m_get_all_save_data_state = GetAllSaveDataState.RequestGameData005;

				//gdkeyが取得できない or エラーの場合もう処理終了
				GDDPlayerData pData = PlayDataManager.PlayerData;
				// An empty or null invitation code, or any error so far, jumps straight to End.
				// That bypasses Finalize, so the gdkey copy, the sync-flag clearing and
				// NetworkSystemData.Save do not happen.
				if (string.IsNullOrEmpty(pData.InvitationCode) || HasError) {
					m_get_all_save_data_state = GetAllSaveDataState.End;
				}
			}
			break;

		case GetAllSaveDataState.RequestGameData005:
		{
			Net.ActionTask actionTaskCard = new Net.ActionTask();
			// Card status is fetched on a full sync, when the card-status type is flagged, or when
			// chrgStatusUp is set, so the charge flag alone triggers it even on a partial sync.
			uint svSyncCard = PlayDataManager.NetworkSystemData.svGamedataSync;

			//svGameDataSync=0:自動取得 svGameDataSync=8:カード入手数絞り込み済み
			if (svSyncCard == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.CardStatus, svSyncCard)
				|| PlayDataManager.NetworkSystemData.chrgStatusUp) {//SUCGチャージ
				Debug.Log("GetAllSaveDataStep::CardStatus");
				Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmCard = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
				gdPrmCard.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.card_status;
				
				actionTaskCard.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmCard),
						NetTaskData.UpdateCardStatus, null);
			}

			// An empty batch is never registered. The skip path still runs the same
			// invitation-code and error check as WaitGameData00 before moving on.
			if(actionTaskCard.TaskListNum != 0) {
				m_get_all_save_data_handle = NetTask.Regist(actionTaskCard);
				m_get_all_save_data_state = GetAllSaveDataState.WaitGameData005;
			} else {
				// リクエスト対象ゲームデータがないので次のステップに進む.
				m_get_all_save_data_state = GetAllSaveDataState.RequestGameData01;
				//gdkeyが取得できない or エラーの場合もう処理終了
				GDDPlayerData pData = PlayDataManager.PlayerData;
				if (string.IsNullOrEmpty(pData.InvitationCode) || HasError) {
					m_get_all_save_data_state = GetAllSaveDataState.End;
				}
			}
		}
			break;
		case GetAllSaveDataState.WaitGameData005:
			// Handled like WaitGameData00: OR in the error, release the handle, then stop at End
			// on an error or a missing invitation code.
			if(NetTask.IsDone(m_get_all_save_data_handle)) {
				// エラーが発生していたら他のレスポンスは解析せず終了
				// アプリ最初からやり直し.
				m_has_error |= NetTask.GetIsError(m_get_all_save_data_handle) ;
				NetTask.Unregist(m_get_all_save_data_handle);
				m_get_all_save_data_handle = 0;
				// 次ステップは進める
				m_get_all_save_data_state = GetAllSaveDataState.RequestGameData01;

				//gdkeyが取得できない or エラーの場合もう処理終了
				GDDPlayerData pData = PlayDataManager.PlayerData;
				if (string.IsNullOrEmpty(pData.InvitationCode) || HasError) {
					m_get_all_save_data_state = GetAllSaveDataState.End;
				}

			}
			break;
		case GetAllSaveDataState.RequestGameData01:
			{
				// リクエスト発行
				Net.ActionTask itemActionTask = new Net.ActionTask();
				// Up to fourteen requests can be batched here, and with svSync 0 all of them are
				// added. If IsSvGameDataSync is true only for Stamina and Gold, the batch holds
				// exactly those two requests.
				uint svSync = PlayDataManager.NetworkSystemData.svGamedataSync;

				//Avatar 
				//svGameDataSync=0:自動取得 svGameDataSync=1:avatarinformation
				if(svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.AvatarInformation, svSync)){
					Debug.Log("GetAllSaveDataStep::AvatarInformation");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmAvatar = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmAvatar.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.avatar_information;

				itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmAvatar),
						NetTaskData.UpdateAvatarInformation, null);
				}
				//AgeCode
				//svGameDataSync=0:自動取得 svGameDataSync=9:agecode
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.AgeCode, svSync)) {
					Debug.Log("GetAllSaveDataStep::AgeCode");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmAgeCode = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmAgeCode.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.age_cd;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmAgeCode),
							NetTaskData.UpdateAgeCode, null);
				}
				//Gender
				//svGameDataSync=0:自動取得 svGameDataSync=10:gender
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.Gender, svSync)) {
					Debug.Log("GetAllSaveDataStep::Gender");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmGender = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmGender.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gender;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmGender),
					                   NetTaskData.UpdateGender, null);
				}
				//BehaviorStatus
				//svGameDataSync=0:自動取得 svGameDataSync=11:behaviorstatus
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.BehaviorStatus, svSync)) {
					Debug.Log("GetAllSaveDataStep::BehaviorStatus");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmBType = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmBType.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.behavior_status;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmBType),
					                   NetTaskData.UpdateBehaviorStatus, null);
				}
				// Stamina
				//svGameDataSync=0:自動取得 svGameDataSync=2:stamina
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.Stamina, svSync)) {
					Debug.Log("GetAllSaveDataStep::Stamina");
					Net.StaminaStoredAction.RequestParam_refer_to_current_stamina prm_stamina = new Net.StaminaStoredAction.RequestParam_refer_to_current_stamina();
					itemActionTask.Add(Net.ActionApi.StaminaStored_refer_to_current_stamina(prm_stamina), NetTaskData.UpdateStamina, null);
				}
				// StorageAll
				//svGameDataSync=0:自動取得 svGameDataSync=3:storage-all
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.StorageAll, svSync)) {
					Debug.Log("GetAllSaveDataStep::StorageAll");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmStrgAll = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmStrgAll.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.common_item;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmStrgAll),
							NetTaskData.UpdateStorageAll, null);
				}
				// ChargeItem
				//svGameDataSync=0:自動取得 svGameDataSync=4:charge-item
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.ChargeItem, svSync)) {
					Debug.Log("GetAllSaveDataStep::ChargeItem");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmChrgItem = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmChrgItem.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.charge_item;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmChrgItem),
							NetTaskData.UpdateChargeItem, null);
				}
				// Content
				//svGameDataSync=0:自動取得 svGameDataSync=5:contents
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.Content, svSync)) {
					Debug.Log("GetAllSaveDataStep::Content");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmContents = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmContents.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.content;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmContents),
							NetTaskData.UpdateContent, null);
				}
				// ClientContext
				//svGameDataSync=0:自動取得 svGameDataSync=12:drama
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.ClientContext, svSync)) {
					Debug.Log("GetAllSaveDataStep::ClientContext");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmClientContext = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmClientContext.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.client_context;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmClientContext),
							NetTaskData.UpdateClientContext, null);
				}
				// BattleJob
				//svGameDataSync=0:自動取得 svGameDataSync=19:job
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.BattleJob, svSync)) {
					Debug.Log("GetAllSaveDataStep::BattleJob");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmJob = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmJob.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.battle_job;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmJob),
							NetTaskData.UpdateBattleJob, null);
				}
				// Gold
				//svGameDataSync=0:自動取得 svGameDataSync=16:gold
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.Gold, svSync)) {
					Debug.Log("GetAllSaveDataStep::Gold");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmGold = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmGold.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gold;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmGold),
							NetTaskData.UpdateGold, null);
				}
				// QuestStatus
				//svGameDataSync=0:自動取得 svGameDataSync=17:quest-status
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.QuestStatusALL, svSync)) {
					Debug.Log("GetAllSaveDataStep::QuestStatus");
					// Set as soon as the request is queued, before its response arrives;
					// IsDoneSyncQuestStatus exposes it.
					m_is_done_sync_quest_status = true;
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmQuestStatus = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmQuestStatus.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.quest_status;

                    itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmQuestStatus),
						delegate(Net.ActionResult a, System.Object b)
					{
						// The anonymous delegate adapts the two-argument callback form to
						// UpdateQuestStatus, passing null and false as its extra arguments.
						NetTaskData.UpdateQuestStatus(a, b, null, false);
					}, null );
				}
				// princess
				//svGameDataSync=0:自動取得 svGameDataSync=22:princess_talk
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.PrincessStatus, svSync)) {
					Debug.Log("GetAllSaveDataStep::PrincessStatus");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmPrincess = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmPrincess.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.princess_status;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmPrincess),
							NetTaskData.UpdatePrincessStatus, null);
				}
				// BarMessage
				//svGameDataSync=0:自動取得 svGameDataSync=24:bar_message
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.BarMessage, svSync)) {
					Debug.Log("GetAllSaveDataStep::BarMessage");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmBarMessage = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmBarMessage.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.bar_message;
					
					itemActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmBarMessage),
					                   NetTaskData.UpdateBarMessage, null);
				}

				// Whether the batch is sent or skipped, FlagStatus.UpdateLocalFlag(true) runs once
				// this stage is over, either in the else branch here or in WaitGameData01.
				if( itemActionTask.TaskListNum != 0 ) {
					m_get_all_save_data_handle = NetTask.Regist(itemActionTask);
					m_get_all_save_data_state = GetAllSaveDataState.WaitGameData01;
				} else {
					// リクエスト対象ゲームデータがないので次のステップに進む.
					m_get_all_save_data_state = GetAllSaveDataState.RequestGameData02;
					
					GDDFlagStatus flagStatus = PlayDataManager.FlagStatus;
					flagStatus.UpdateLocalFlag(true);
				}
			}
			break;
		
		case GetAllSaveDataState.WaitGameData01:
			// Unlike the two earlier waits, this one checks only HasError, not the invitation
			// code.
			if( NetTask.IsDone(m_get_all_save_data_handle) ) {
				
				// エラーが発生していたら他のレスポンスは解析せず終了
				// アプリ最初からやり直し.
				m_has_error |= NetTask.GetIsError(m_get_all_save_data_handle) ;
					
				NetTask.Unregist(m_get_all_save_data_handle);
				m_get_all_save_data_handle = 0;
				// 次ステップは進める
				m_get_all_save_data_state = GetAllSaveDataState.RequestGameData02;
				
				// An error ends the run at End, but the UpdateLocalFlag call below still runs on
				// this path.
				if (HasError) {
					Debug.Log("!!! Error::" + "GnGetSaveData" + "::"+ "WaitGameData01");
					m_get_all_save_data_state = GetAllSaveDataState.End;
				}
				
				GDDFlagStatus flagStatus = PlayDataManager.FlagStatus;
				flagStatus.UpdateLocalFlag(true);
			}
			break;

		case GetAllSaveDataState.WaitQuestUpdateRequest:
			// Steps m_itr_quest_update_request with one MoveNext per frame until
			// m_is_end_quest_update_request is true, then resumes at RequestGameData02.
			if (m_is_end_quest_update_request) {
				m_get_all_save_data_state = GetAllSaveDataState.RequestGameData02;
			} else {
				m_itr_quest_update_request.MoveNext();
			}
			break;
		case GetAllSaveDataState.RequestGameData02:
			{
				// リクエスト発行
				Net.ActionTask populationTask = new Net.ActionTask();
				// Progress batch: production and gathering jobs, equipment, fellows, progress
				// status, stamina, content and dungeon status. Each is gated the same way as in
				// RequestGameData01.
				uint svSync = PlayDataManager.NetworkSystemData.svGamedataSync;

				//ProductionJob
				//svGameDataSync=0:自動取得 svGameDataSync=20:production-job
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.ProductionJob, svSync)) {
					Debug.Log("GetAllSaveDataStep::ProductionJob");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmPJob = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmPJob.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.production_job;
					
					populationTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmPJob),
							NetTaskData.UpdateProductionJob, null);
				}
				// GatherSkill
				//svGameDataSync=0:自動取得 svGameDataSync=21:gathering-job
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.GatherSkill, svSync)) {
					Debug.Log("GetAllSaveDataStep::GatherSkill");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmGSkill = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmGSkill.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.gather_skill;
					
					populationTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmGSkill),
							NetTaskData.UpdateGatherSkill, null);
				}
				// Equipment
				//svGameDataSync=0:自動取得 svGameDataSync=6:equipment
				if(svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.Equipment, svSync)){
					Debug.Log("GetAllSaveDataStep::Equipment");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmEquip = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmEquip.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.equipment;

				populationTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmEquip),
						NetTaskData.UpdateEquipment, null);
				}
				// Fellows
				//svGameDataSync=0:自動取得 svGameDataSync=7:fellows
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.Fellows, svSync)) {
					Debug.Log("GetAllSaveDataStep::Fellows");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmFellows = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmFellows.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.fellows;
					
					populationTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmFellows),
							NetTaskData.UpdateFellows, null);
				}
				// Progress
				//svGameDataSync=0:自動取得 svGameDataSync=14:progress
				if(svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.ProgressStatus, svSync)){
					Debug.Log("GetAllSaveDataStep::ProgressStatus");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmProgStatus = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmProgStatus.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;

					populationTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmProgStatus),
							NetTaskData.UpdateProgressStatus, null);
				}
				// This narrower request sets sub_type to level_up_status and is sent through
				// UpdateProgressStatus_LevelUpStatus. It is added only when the sync value flags
				// ProgressStatus_LvupStatus but not ProgressStatus itself.
				if(!GnUtil.IsSvGameDataSync(NetTask.GameDataType.ProgressStatus, svSync) && GnUtil.IsSvGameDataSync(NetTask.GameDataType.ProgressStatus_LvupStatus, svSync)){
					Debug.Log("GetAllSaveDataStep::ProgressStatus_LvupStatus");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmProgStatus = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmProgStatus.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.progress_status;
					gdPrmProgStatus.sub_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataSubType.level_up_status;
					
					populationTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmProgStatus),
					                   NetTaskData.UpdateProgressStatus_LevelUpStatus, null);
				}
				// Stamina
				//svGameDataSync=0:自動取得 svGameDataSync=2:stamina
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.Stamina, svSync)) {
					// Stamina was already requested in RequestGameData01 under the same condition,
					// so it is fetched again once the first batch is done.
					Debug.Log("GetAllSaveDataStep::Stamina");
					Net.StaminaStoredAction.RequestParam_refer_to_current_stamina prm_stamina = new Net.StaminaStoredAction.RequestParam_refer_to_current_stamina();
					populationTask.Add(Net.ActionApi.StaminaStored_refer_to_current_stamina(prm_stamina), NetTaskData.UpdateStamina, null);
				}
				// Content
				//svGameDataSync=0:自動取得 svGameDataSync=5:contents
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.Content, svSync)) {
					// Content is requested a second time under the same condition as in
					// RequestGameData01; this response goes to UpdateContentLate rather than
					// UpdateContent.
					Debug.Log("GetAllSaveDataStep::ContentLate");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmContent = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmContent.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.content;
					
					populationTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmContent),
							NetTaskData.UpdateContentLate, null);
				}
				// Dungeon Status
				//svGameDataSync=0:自動取得 svGameDataSync=20:progress
				if(svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.DungeonStatusAll, svSync)){
					Debug.Log("GetAllSaveDataStep::DungeonStatusAll");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmDungeonStatus = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmDungeonStatus.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.dungeon_status;

					populationTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmDungeonStatus),
							NetTaskData.UpdateDungeonStatusAll, null);
				}
				
				// Both branches copy TrBoxInfo into m_encount_box and zero m_cbox_cd before
				// RequestGameData03. On the waiting path this happens only after the batch's
				// responses have been applied.
				if( populationTask.TaskListNum != 0 ) {
					m_get_all_save_data_handle = NetTask.Regist(populationTask);
					m_get_all_save_data_state = GetAllSaveDataState.WaitGameData02;
				} else {
					// リクエスト対象ゲームデータがないので次のステップに進む.
					m_encount_box.locationId = PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd;
					m_encount_box.rank = PlayDataManager.PlayerData.TrBoxInfo.m_rank_cd;
					m_encount_box.objectId = PlayDataManager.PlayerData.TrBoxInfo.m_object_id;
					// Zeroing the live box code leaves the snapshot as the only record the
					// treasure-box cleanup reads.
					PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd = 0;
					m_get_all_save_data_state = GetAllSaveDataState.RequestGameData03;
				}
			}
			break;
			
		case GetAllSaveDataState.WaitGameData02:
			// An error here is logged and kept in m_has_error but does not stop the run; it goes
			// on to RequestGameData03 and, from there, to Finalize.
			if( NetTask.IsDone(m_get_all_save_data_handle) ) {
					
				// エラーが発生していたら他のレスポンスは解析せず終了
				// アプリ最初からやり直し.
				m_has_error |= NetTask.GetIsError(m_get_all_save_data_handle) ;
				if (HasError) {
					Debug.Log("!!! Error::" + "GnGetSaveData" + "::"+ "WaitGameData02");
				}
					
				m_encount_box.locationId = PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd;
				m_encount_box.rank = PlayDataManager.PlayerData.TrBoxInfo.m_rank_cd;
				m_encount_box.objectId = PlayDataManager.PlayerData.TrBoxInfo.m_object_id;
				PlayDataManager.PlayerData.TrBoxInfo.m_cbox_cd = 0;
				NetTask.Unregist(m_get_all_save_data_handle);
				m_get_all_save_data_state = GetAllSaveDataState.RequestGameData03;
				m_get_all_save_data_handle = 0;

			}
			break;
		
		case GetAllSaveDataState.RequestGameData03:
			{
				// リクエスト発行
				Net.ActionTask otherActionTask = new Net.ActionTask();
				// Final batch. DungeonData is requested for the location in CurMapID. Achievement,
				// login bonus and condition store are requested only on a full sync (svSync 0) and
				// have no per-type flag.
				uint svSync = PlayDataManager.NetworkSystemData.svGamedataSync;
				
				// DungeonData
				//svGameDataSync=0:自動取得 svGameDataSync=18:dungeon
				if (svSync == 0 || GnUtil.IsSvGameDataSync(NetTask.GameDataType.DungeonData, svSync)) {
					Debug.Log("GetAllSaveDataStep::DungeonData");
					
					// On a full sync this is the CurMapID restored in ResetGameDataAll when that
					// branch applied; on a partial sync it is the value already held.
					uint loc_cd = PlayDataManager.PlayerData.CurMapID;

					Net.GameDataStoredAction.RequestParam_get_gamedata_by_field prm_dungeon = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_field();
					prm_dungeon.gamedata_field_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_field.GameDataFieldType.dungeon_status;
					prm_dungeon.dungeon.SetupLocationID((int)loc_cd);

					otherActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_field(prm_dungeon), NetTaskData.UpdateDungeonData, null);
				}
				// Achivement
				if (svSync == 0) {
					Debug.Log("GetAllSaveDataStep::Achivement");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdPrmContents = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdPrmContents.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.achievement;
					
					otherActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdPrmContents),
							NetTaskData.UpdateAchivement, null);
				}
				//login bonus
				if (svSync == 0) {
					Debug.Log("GetAllSaveDataStep::login_bonus");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdLoginBonus = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdLoginBonus.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.login_bonus;
					
					otherActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdLoginBonus),
							NetTaskData.UpdateLoginBonus, null);
				}
				//dlc_and_condition_store
				if (svSync == 0) {
					Debug.Log("GetAllSaveDataStep::ConditionStore");
					Net.GameDataStoredAction.RequestParam_get_gamedata_by_name gdConditionStore = new Net.GameDataStoredAction.RequestParam_get_gamedata_by_name();
					gdConditionStore.game_data_type = Net.GameDataStoredAction.RequestParam_get_gamedata_by_name.GameDataType.condition_store;
					
					otherActionTask.Add(Net.ActionApi.GameDataStored_get_gamedata_by_name(gdConditionStore),
							NetTaskData.UpdateConditionStore, null);
				}
				
				
				// An empty batch, which can happen only on a partial sync without the DungeonData
				// flag, goes straight to Finalize. That skips the interrupted-action cleanup in
				// WaitGameData03.
				if( otherActionTask.TaskListNum != 0 ) {
					m_get_all_save_data_handle = NetTask.Regist(otherActionTask);
					m_get_all_save_data_state = GetAllSaveDataState.WaitGameData03;
				} else {
					// リクエスト対象ゲームデータがないので次のステップに進む.
					m_get_all_save_data_state = GetAllSaveDataState.Finalize;
				}
			}
			break;
			
		case GetAllSaveDataState.WaitGameData03:
			// After the final batch, at most one interrupted action is closed. The checks run in
			// this priority: a pending battle encounter, an open gathering, a treasure box from
			// the snapshot, a dungeon on the rank screen with rank id 0, then a dungeon course on
			// the search screen with no point list. If none applies, the run goes to Finalize.
			if(NetTask.IsDone(m_get_all_save_data_handle))
			{
				// エラーが発生していたら他のレスポンスは解析せず終了
				// アプリ最初からやり直し.
				m_has_error |= NetTask.GetIsError(m_get_all_save_data_handle) ;
				
				if (HasError) {
					Debug.Log("!!! Error::" + "GnGetSaveData" + "::"+ "WaitGameData03");
				}
					
				// Errors are only logged here; the cleanup checks below still run.
				NetTask.Unregist(m_get_all_save_data_handle);
				m_get_all_save_data_handle = 0;
				{
					// mapBase and dungeonData can be null, so the two dungeon branches test them
					// before use.
					GDSMapConfig.MapBase mapBase = GameDataManager.MapConfig.SearchMapBase(PlayDataManager.PlayerData.CurMapID);
					DungeonState dungeonData = PlayDataManager.DungeonStatus.CurrentDungeonState;
					// ボスエンカウント情報の クリア
					if(PlayDataManager.PlayerData.ProgressBtlEncountInfo.IsExistEnemyEncountInfo()){
						Debug.Log("GetAllSaveDataStep::ExitBattle");
						m_delete_battle_tmp_data = true;
						
						// A return of 0 means nothing was registered, so the run skips the wait
						// and goes to Finalize. m_delete_battle_tmp_data stays set either way, so
						// the battle save is still cleared.
						m_get_all_save_data_handle = MenuGameDataUtil.RegistEscapeInfo(PlayDataManager.PlayerData.ProgressBtlEncountInfo);
						
						if(m_get_all_save_data_handle == 0){
							m_get_all_save_data_state = GetAllSaveDataState.Finalize;
						}
						else{
							m_get_all_save_data_state = GetAllSaveDataState.WaitEscapeProgress;
						}
					//採取情報残っていたら
					} else if(PlayDataManager.PlayerData.GatherInfo.m_gather_cd != 0){
						// A non-zero gather code means a gathering was left open. PickingManager
						// registers the exit request and WaitExitPicking awaits it.
						Debug.Log("GetAllSaveDataStep::ExitPicking");
						m_get_all_save_data_handle = PickingManager.RequestPickingExitTask();
						m_get_all_save_data_state = GetAllSaveDataState.WaitExitPicking;
					} else if(m_encount_box.locationId != 0){
						Debug.Log("GetAllSaveDataStep::ExitTBox");
						Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result targetData = new Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result();
						targetData.location_id = m_encount_box.locationId;
						// The box is identified either by dungeon or by object. With locationId 12
						// and objectId 0 the request sends dungeon_id 12 and object_id 0. With
						// locationId 12 and objectId 7 it sends dungeon_id 0 and object_id 7.
						if(m_encount_box.objectId == 0){
							targetData.dungeon_id = m_encount_box.locationId;
							targetData.object_id = 0;
						}else{
							targetData.dungeon_id = 0;
							targetData.object_id = m_encount_box.objectId;
						}
						targetData.rank = m_encount_box.rank;
						// 宝箱類開放専用のためフェアリーコインなし
						targetData.fairy_coin_pattern = Net.EncounterTreasureboxStoredAction.RequestParam_encounter_treasurebox_result.FairyCoinPattern.NoUse;
						
						NetTask.NoSaveSyncFlag = true;
						NetTask.NoAssetCheckOnce = true;
						// Registered with extra arguments true, false, 0, while the dungeon
						// requests below pass false, false, 0. The wait reuses WaitEscapeProgress.
						m_get_all_save_data_handle = NetTask.Regist(Net.ActionApi.EncounterTreasureboxStored_encounter_treasurebox_result(targetData), null, true, false, 0);
						
						m_get_all_save_data_state = GetAllSaveDataState.WaitEscapeProgress;
					} else if( mapBase != null && mapBase.point_type == GDSMapConfig.POINT_TYPE.DUNGEON &&
                              dungeonData != null && dungeonData.CurrentScreen == DungeonState.Screen.Rank && dungeonData.CurrentRankId == 0) {
						//ご使用中ルートがセットされているので、リセットする
                        Net.DungeonBattleStoredAction.RequestParam_exit_dungeon targetData = new Net.DungeonBattleStoredAction.RequestParam_exit_dungeon();
						// A dungeon point left on the rank screen with CurrentRankId 0 is exited
						// with exit_dungeon. WaitDungeonExitProgress then relocates the player.
						m_get_all_save_data_handle = NetTask.Regist(Net.ActionApi.DungeonBattleStored_exit_dungeon( targetData ), null, false, false, 0);
						
						m_get_all_save_data_state = GetAllSaveDataState.WaitDungeonExitProgress;
					} else	if( mapBase != null && mapBase.is_dungeon &&
						dungeonData != null && dungeonData.CurrentRank != null && dungeonData.CurrentCourse != null &&
						dungeonData.CurrentScreen == DungeonState.Screen.Search && dungeonData.CurrentCourse.PointList == null ) {
						//序盤離脱だったので、ルートを最初から遊べる状態にする
						Net.DungeonBattleStoredAction.RequestParam_route_give_up targetData = new Net.DungeonBattleStoredAction.RequestParam_route_give_up();
						targetData.dungeon_id = (int)PlayDataManager.PlayerData.CurMapID;
						targetData.rank = dungeonData.CurrentRankId;
						// The give-up request uses the current map as dungeon_id and the current
						// rank; the dungeon type follows CurrentRank.IsEvent.
						targetData.type = dungeonData.CurrentRank.IsEvent ? Net.ApiCommonData.DungeonType.Event:Net.ApiCommonData.DungeonType.Normal;
						targetData.pointer_stone = false;
						
						m_get_all_save_data_handle = NetTask.Regist(Net.ActionApi.DungeonBattleStored_route_give_up(targetData), null, false, false, 0);
						
						m_get_all_save_data_state = GetAllSaveDataState.WaitDungeonExitProgress;
					}else{
						m_get_all_save_data_state = GetAllSaveDataState.Finalize;
					}
				}
			}
			break;
			
		case GetAllSaveDataState.WaitEscapeProgress:
			// Errors from the cleanup requests are only logged and not merged into m_has_error, so
			// Finalize runs whether they failed or not.
			if( NetTask.IsDone(m_get_all_save_data_handle) ) {
				// エラーが発生していたら他のレスポンスは解析せず終了
				// アプリ最初からやり直し.
				if(NetTask.GetIsError(m_get_all_save_data_handle)){
					Debug.Log("!!! Error::" + "GnGetSaveData" + "::"+ "ExitBattle");	
				}
				
				NetTask.Unregist(m_get_all_save_data_handle);
				m_get_all_save_data_handle = 0;
				m_get_all_save_data_state = GetAllSaveDataState.Finalize;
			}
			break;
		
		case GetAllSaveDataState.WaitExitPicking:
			if( NetTask.IsDone(m_get_all_save_data_handle) ) {
				// エラーが発生していたら他のレスポンスは解析せず終了
				// アプリ最初からやり直し.
				if(NetTask.GetIsError(m_get_all_save_data_handle)){
					Debug.Log("!!! Error::" + "GnGetSaveData" + "::"+ "ExitPicking");	
				}
				//すでに取られてる時でも取ったことにしておく
				else if(PlayDataManager.DungeonStatus.CurrentDungeonState != null &&
				        PlayDataManager.DungeonStatus.CurrentDungeonState.CurrentCourse != null &&
				        PlayDataManager.DungeonStatus.CurrentDungeonState.CurrentCourse.IsCleared)
				{
					// After a successful exit on a cleared course, the first non-zero PickList
					// entry is zeroed, so the pick counts as taken even if the server already had
					// it. For example [0, 5, 3] becomes [0, 0, 3]; an all-zero list is left
					// unchanged.
					int pickListLength = PlayDataManager.DungeonStatus.CurrentDungeonState.CurrentCourse.PickList.Length;
					for(int i = 0; i < pickListLength; ++i){
						if(PlayDataManager.DungeonStatus.CurrentDungeonState.CurrentCourse.PickList[i] != 0){
							PlayDataManager.DungeonStatus.CurrentDungeonState.CurrentCourse.PickList[i] = 0;
							break;
						}
					}
				}
				NetTask.Unregist(m_get_all_save_data_handle);
				m_get_all_save_data_handle = 0;
				m_get_all_save_data_state = GetAllSaveDataState.Finalize;
			}
			break;
		case GetAllSaveDataState.WaitDungeonExitProgress:
			if( NetTask.IsDone(m_get_all_save_data_handle) ) {
				// エラーが発生していたら他のレスポンスは解析せず終了
				// アプリ最初からやり直し.
				if(NetTask.GetIsError(m_get_all_save_data_handle)){
					Debug.Log("!!! Error::" + "GnGetSaveData" + "::"+ "WaitHauntExitProgress");	
				}
				
				NetTask.Unregist(m_get_all_save_data_handle);
				// Runs whether or not the exit or give-up request failed. The player is moved to
				// LastTownID, or to map ID 1 when LastTownID is 0.
				if (PlayDataManager.PlayerData.LastTownID != 0) {
                    PlayDataManager.PlayerData.CurMapID = PlayDataManager.PlayerData.LastTownID;
				}
				else {
					//最寄り不明のためスタート地点
					PlayDataManager.PlayerData.CurMapID = 1;
				}
				m_get_all_save_data_handle = 0;
				m_get_all_save_data_state = GetAllSaveDataState.Finalize;
			}
			break;

		case GetAllSaveDataState.Finalize:
		{
			// The battle save file and the encounter info are cleared when a battle escape was
			// handled or the sync was forced.
			if (m_delete_battle_tmp_data == true||PlayDataManager.NetworkSystemData.syncForce) {
				SaveData.Clear(SaveData.SaveType.Battle, true);
				m_delete_battle_tmp_data = false;
				Debug.Log("[SaveData]Deleted Buttle Temporary file.");
				PlayDataManager.PlayerData.ProgressBtlEncountInfo.ClearEnemyEncountInfo();
			}
			
			// The gdkey held by NetworkSystemData becomes both ServerGDKey and PlayerID on
			// PlayerData.
			PlayDataManager.PlayerData.ServerGDKey = PlayDataManager.NetworkSystemData.gdkey;
			PlayDataManager.PlayerData.PlayerStatus.PlayerID = PlayDataManager.NetworkSystemData.gdkey;
			GDDFlagStatus flagStatus = PlayDataManager.FlagStatus;
			// UpdateLocalFlag(true) runs once more, after all batches and the cleanup.
			flagStatus.UpdateLocalFlag(true);
			
			// Resetting the sync type and clearing syncForce, saveReserve and saveComplete happen
			// only on this path. An early End leaves them as they were, including a saveReserve
			// raised for a corrupted save.
			PlayDataManager.NetworkSystemData.ResetSvGamedataSyncType();
			
			PlayDataManager.NetworkSystemData.syncForce = false;
			PlayDataManager.NetworkSystemData.saveReserve = false;
			PlayDataManager.NetworkSystemData.saveComplete = false;
			
			// Save follows the flag changes, so it sees the cleared values.
			PlayDataManager.NetworkSystemData.Save();

			// GetAllSaveData's loop sees End on its next check and stops.
			m_get_all_save_data_state = GetAllSaveDataState.End;
		}
			break;
		}
	}
}
