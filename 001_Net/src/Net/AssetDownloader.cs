/*
 * Downloads a set of asset archives over HTTP into Application.persistentDataPath, unpacks each
 * with a ZipSystem component and then deletes the archives, all driven by one singleton
 * MonoBehaviour. StartCheckAsset asks the server for changed assets and merges them into
 * m_asset_list. ExecDownloadAsset, called at once or later through StartDownloadAsset, builds
 * m_download_order and switches to Downloading. Update then steps the state machine each frame
 * until every entry is done, moves to Unpacking, and finally records the new version and highest
 * asset ID and returns to Standby. Any failure moves to Error, which stays until ResetError is
 * called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using System.IO;

namespace Net{
	public class AssetDownloader : MonoBehaviour
	{

		/// <summary>
		/// The first component to run Awake claims this slot. Every static member below reads or
		/// writes through it, so until then they return defaults and their setters do nothing.
		/// </summary>
		static AssetDownloader Instance = null;

		/// <summary>
		/// Like the other static properties here, the getter falls back to a default (an empty
		/// string) when there is no instance, and the setter is then ignored. StartCheckAsset sends
		/// this value as the already-downloaded version, and StepUnpacking overwrites it once a run
		/// finishes.
		/// </summary>
		public static string CurrentAssetVersion{
			get{
				return Instance!=null ? 
						Instance.m_current_asset_version : string.Empty;
			}
			set{
				if(Instance==null){
					return;
				}
				Instance.m_current_asset_version = value;
			}
		}

		public static string BasePath{
			get{
				return Instance!=null ? 
						Instance.m_base_path : string.Empty;
			}
			set{
				if(Instance==null){
					return;
				}
				Instance.m_base_path = value;
			}
		}
		public static bool LocalInstallMode{
			get{
				return Instance!=null ? 
                        Instance.m_local_install : false;
			}
			set{
				if(Instance!=null){
                	Instance.m_local_install = value;
				}
			}
		}

		public static AssetType TargetAssetType{
			get{
				return Instance!=null ? 
						Instance.m_asset_type : AssetType.Public;
			}
			set{
				if(Instance==null){
					return;
				}
				Instance.m_asset_type = value;
			}
		}

		/// <summary>
		/// Highest asset_id installed so far. IsValidAssetInfo accepts only assets with a larger
		/// ID, and StepUnpacking sets this to the largest ID among the assets that were valid for
		/// the run.
		/// </summary>
		public static int CurrentAssetID{
			get{
				return Instance!=null ? 
						Instance.m_current_asset_id : 0;
			}
			set{
				if(Instance==null){
					return;
				}
				Instance.m_current_asset_id = value;
			}
		}

		public static List<AssetManagementAction.AssetInfo> AssetList{
			get{
				return Instance!=null ? 
						Instance.m_asset_list : null;
			}
			set{
				if(Instance==null){
					return;
				}
				Instance.m_asset_list = value;
			}
		}

		/// <summary>
		/// Clock used by IsValidAssetInfo for the start_at/end_at window. It holds only what
		/// callers assign and defaults to DateTime.MinValue.
		/// </summary>
		public static System.DateTime CurrentDateTime{
			get{
				return Instance!=null ? 
						Instance.m_current_date_time : System.DateTime.MinValue;
			}
			set{
				if(Instance==null){
					return;
				}
				Instance.m_current_date_time = value;
			}
		}

		public enum AssetType{
			Public = 0,
			Battle = 1,
		}

		/// <summary>
		/// Update steps only Downloading and Unpacking; the other states are entered by the static
		/// entry points and the server callback.
		/// </summary>
		enum DownloadState
		{
			Standby = 0,

			CheckAssetVersion,
			WaitForDownload,
			Downloading,
			Unpacking,

			Error,

			/// <summary>
			/// Shares the value 0 with Standby, so at runtime Complete cannot be told apart from
			/// Standby; this class marks a finished run by assigning Standby.
			/// </summary>
			Complete = 0,
		}

		/// <summary>
		/// Per-asset progress record in m_download_order. Download and unpack each have their own
		/// state, and path_index points back into m_asset_list.
		/// </summary>
		class DownloadInfo
		{
			public enum State{
				None,
				Downloding,
				Completed,
				NeedResume,
				Error,
			}
			/// <summary>
			/// Index into m_asset_list, not into m_download_order.
			/// </summary>
			public int path_index;
			public State state;
			/// <summary>
			/// When above zero, DownloadingAsset sends a Range header asking for bytes from this
			/// offset on. It is reset to 0 after an error or a successful write.
			/// </summary>
			public int  downloaded_size;
			public byte[] downloaded_data;

			public enum ZipState{
				None,
				Unpacking,
				Completed,
				Error,
			}
			public ZipState zip_state;
		}
		public struct ProgressInfo
		{
			public int total_num ;
			public int completed_num ;
			public int progress_rate ;
			public int zip_completed_num ;
			public int zip_progress_rate ;
		}
		
		bool m_IsInitialize = false;
		DownloadState m_current_state = DownloadState.Standby;
		string m_current_asset_version = string.Empty;
		string m_base_path = string.Empty;
		/// <summary>
		/// Guards m_file_write_error, which FileWriteThread sets on a worker thread and
		/// DownloadingAsset reads on the main thread.
		/// </summary>
		object m_lock_obj = new object();

		int m_download_index = 0;
		int m_unpack_index = 0;
		/// <summary>
		/// Screen.sleepTimeout saved when a run starts; both completion paths restore it.
		/// </summary>
		int m_sleep_time = 0;
		/// <summary>
		/// Set when the app resumes from a pause during a download. A request that fails while it
		/// is set is marked NeedResume and retried, instead of ending the run in Error.
		/// </summary>
		bool m_sleep_at_downloaing = false;
		/// <summary>
		/// Set when the app is suspended during a download or unpack. UnpackingAsset reads it,
		/// discards the aborted ZipSystem and restarts the same archive.
		/// </summary>
		bool m_aborting_at_unpacking = false;

		/// <summary>
		/// When true, downloads are treated as already done, and each archive is instead copied
		/// from Application.streamingAssetsPath before unpacking.
		/// </summary>
		bool m_android_local_downloader = false;

		int m_error_code = 0;

		List<DownloadInfo> m_download_order = null;
		ProgressInfo m_current_progress_info = new ProgressInfo();
		bool m_local_install = false;
		bool m_file_write_error = false;
		System.DateTime m_current_date_time = System.DateTime.MinValue;
		Thread m_thread = null;
		AssetType m_asset_type = AssetType.Public;
		int m_current_asset_id = 0;
		string m_asset_version = string.Empty;

		List<AssetManagementAction.AssetInfo> m_asset_list = null;

		/// <summary>
		/// Download coroutine that StepDownloding advances by hand with MoveNext, one step per
		/// frame, instead of through StartCoroutine.
		/// </summary>
		IEnumerator now_down = null;
		/// <summary>
		/// Counts the three preparatory frames StepDownloding spends on memory work before the
		/// first download. Nothing in this class resets it, so only the first run in the
		/// component's lifetime pays this cost.
		/// </summary>
		int m_memory_once = 0;

		/// <summary>
		/// A second AssetDownloader leaves Instance pointing at the first and keeps its own
		/// m_IsInitialize false.
		/// </summary>
		void Awake(){
			if(Instance!=null){
				return;
			}
			Instance = this;
			m_IsInitialize = true;
		}

		/// <summary>
		/// Aborts an in-flight file write so the worker thread does not outlive the component.
		/// </summary>
		void OnDestroy(){
			if(m_thread != null){
				m_thread.Abort();
				m_thread = null;
			}
		}
		
		/// <summary>
		/// In any state other than Downloading and Unpacking, nothing runs here.
		/// </summary>
		void Update ()
		{
			switch(m_current_state){
			case DownloadState.Downloading:
				StepDownloding();
				break;
			case DownloadState.Unpacking:
				StepUnpacking();
				break;
			}
		}

		/// <summary>
		/// Returning to Standby lets StartCheckAsset begin a new run; the screen timeout saved at
		/// the start is restored.
		/// </summary>
		void CompleteDownload()
		{
			m_current_state = DownloadState.Standby;

			Screen.sleepTimeout = m_sleep_time;
		}

		/// <summary>
		/// Error blocks StartCheckAsset until ResetError returns the state to Standby.
		/// </summary>
		void CompleteDownloadWithError()
		{
			m_current_state = DownloadState.Error;

			Screen.sleepTimeout = m_sleep_time;
		}
		
		string GetInputZipPath()
		{
			return Application.persistentDataPath;
		}

		/// <summary>
		/// One frame of the download loop. After three preparatory frames (a collection, a
		/// throwaway allocation of 520 buffers of 50 KiB each, then another collection), it works
		/// on m_download_order[m_download_index]. It advances a running download, moves past a
		/// completed one, stops on an error, and otherwise starts the next. Example with three
		/// entries: once the third reports Completed, the index becomes 3, equal to Count, and the
		/// state switches to Unpacking.
		/// </summary>
		void StepDownloding()
		{
			if(m_memory_once<3){
				if(m_memory_once==0){
				 	System.GC.Collect();
				}else if(m_memory_once==1){
					System.GC.GetTotalMemory(true);
					
					byte[][] data = new byte[520][];
					for(int i=0 ; i<520 ; i++){
						data[i] = new byte[50*1024];
					}
					data = null;
				}else{
					System.GC.Collect();
					System.GC.GetTotalMemory(true);
				}
				m_memory_once++;
				return;
			}
			// When MoveNext returns false, the coroutine has already set the entry's final state,
			// and the next frame reads it.
			if(m_download_order[m_download_index].state == DownloadInfo.State.Downloding){
				if(now_down!=null){
					bool playing = now_down.MoveNext();
				    if(!playing){
				        now_down = null;
						System.GC.Collect();
				    }
				}
				return;
			}
			if(m_download_order[m_download_index].state == DownloadInfo.State.Completed){
				m_download_index ++;
				m_current_progress_info.completed_num = m_download_index;
				m_current_progress_info.progress_rate = 0;
			}
			else if(m_download_order[m_download_index].state == DownloadInfo.State.Error){
				CompleteDownloadWithError();
				return;
			}

			if(m_download_index >= m_download_order.Count)
			{
				m_current_state = DownloadState.Unpacking;
				return;
			}
			// Only a fresh (None) or interrupted (NeedResume) entry may start; any other state
			// makes the run fail.
			if(m_download_order[m_download_index].state != DownloadInfo.State.None &&
				m_download_order[m_download_index].state != DownloadInfo.State.NeedResume){
				Debug.LogError ("### asset already started download.index=" + m_download_index);
				CompleteDownloadWithError();
				return;
			}
			m_download_order[m_download_index].state = DownloadInfo.State.Downloding;
			now_down = DownloadingAsset(m_download_index);
		}

		string GetFilename(string _url){
			string filename = System.IO.Path.GetFileName(_url);
			return filename;
		}

		/// <summary>
		/// Unity calls this with true when the app is suspended and with false when it resumes.
		/// Suspension aborts an active unpack so that UnpackingAsset restarts it. Resumption flags
		/// an in-flight download so that its failure is retried as NeedResume. Outside Downloading
		/// and Unpacking, nothing happens.
		/// </summary>
		void OnApplicationPause(bool _pause_state)
		{
			if(Instance==null){
				return;
			}
			if(m_current_state!=DownloadState.Downloading && m_current_state!=DownloadState.Unpacking){
				return;
			}
			if(_pause_state == false){
				m_sleep_at_downloaing = true;
			}else{
				m_aborting_at_unpacking = true;
				ZipSystem zip_sys = this.gameObject.GetComponent<ZipSystem>();
				if(zip_sys!=null){
					zip_sys.Abort();
				}
			}
		}

		/// <summary>
		/// Fetches one archive from m_base_path plus the asset's asset_path and writes it to
		/// persistentDataPath under its file name. It leaves the entry's state as Completed,
		/// NeedResume or Error for StepDownloding to act on.
		/// </summary>
		private IEnumerator DownloadingAsset(int _index)
		{
			string download_path = m_base_path + m_asset_list[m_download_order[_index].path_index].asset_path;
			string tmp_file = GetInputZipPath() + "/_tmp_" + GetFilename(download_path);
			string down_file = GetInputZipPath() + "/" + GetFilename(download_path);

			Debug.Log ("[AD] download... " + download_path);
			// A final file already on disk counts as downloaded, which lets an interrupted run
			// skip archives that were fully written earlier.
			if(m_android_local_downloader == true || File.Exists(down_file)==true){
				m_download_order[_index].state = DownloadInfo.State.Completed;
				yield break;
			}
			// FileWriteThread opens the temporary file with FileMode.CreateNew, which fails if the
			// file exists. Any leftover from an earlier attempt is therefore deleted first,
			// retrying until the delete succeeds.
			while(File.Exists(tmp_file)==true){
				try{
					File.Delete(tmp_file);
				}catch(System.Exception){
				}
				yield return new WaitForSeconds(1);
			}

			// Cleared just before the request, so only a resume during this request turns its
			// failure into NeedResume.
			m_sleep_at_downloaing = false;

			Hashtable hash_headers = null;
			if(m_download_order[_index].downloaded_size > 0){
				Dictionary<string, string> headers = new Dictionary<string, string>();
				headers.Add("Range", "bytes="+m_download_order[_index].downloaded_size+"-");
				hash_headers = new Hashtable(headers);
			}

			byte[] bytes = null;
			string error_msg = string.Empty;
			WWW www = null;
			if(hash_headers != null){
				www = new WWW(download_path, null, hash_headers);
			}else{
				www = new WWW(download_path);
			}
			while(www.isDone==false){
				yield return null;
				m_current_progress_info.progress_rate = (int)(www.progress*100);
			}
			bytes = www.bytes;
			error_msg = www.error;
			www.Dispose();
			www = null;
			yield return null;

			if(!string.IsNullOrEmpty(error_msg))
			{
				if(m_sleep_at_downloaing){
					m_download_order[_index].state = DownloadInfo.State.NeedResume;
					Debug.Log("[AD] download suspend! " + download_path + "\n" + error_msg);
				}else{
					m_download_order[_index].downloaded_size = 0;
					m_download_order[_index].state = DownloadInfo.State.Error;
					Debug.Log("[AD] download error! " + download_path + "\n" + error_msg);
				}
			}else{
				lock(m_lock_obj){
					m_file_write_error = false;
				}
				// Only one writer thread is kept; a still-running earlier one is aborted before
				// the new one starts.
				if(m_thread != null){
					m_thread.Abort();
				}
				m_thread = new Thread(FileWriteThread);
				// The array order tmp_file, bytes, down_file must match the casts in
				// FileWriteThread.
				m_thread.Start( new object[]{ tmp_file, bytes, down_file } );
				while(m_thread.IsAlive == true){
					yield return null;
				}
				m_thread = null;
				bytes = null;

				// Marked Completed first, then downgraded to Error below if the worker reported a
				// write failure.
				m_download_order[_index].state = DownloadInfo.State.Completed;
				Debug.Log("[AD] downloaded! " + download_path);

				lock(m_lock_obj){
					if(!m_file_write_error){
						m_download_order[_index].downloaded_size = 0;
						m_download_order[_index].downloaded_data = null;
					}else{
						m_download_order[_index].state = DownloadInfo.State.Error;
					}
				}
			}
			yield break;
		}
		
		/// <summary>
		/// Runs on a worker thread. It writes the bytes to the temporary file and then renames it
		/// to the final name, so the final file exists only once fully written. Any exception,
		/// including File.Move failing because the destination already exists, sets
		/// m_file_write_error under the lock.
		/// </summary>
		void FileWriteThread(object _param)
		{
			object[] param_list = (object[])_param;
			string tmp_file = (string)param_list[0];
			byte[] bytes_data = (byte[])param_list[1];
			string down_file = (string)param_list[2];
			FileStream fs = null;
			try{
				fs = new FileStream(tmp_file, FileMode.CreateNew, FileAccess.Write);
				fs.Write(bytes_data, 0, bytes_data.Length);
				fs.Flush();
				fs.Close();
				fs.Dispose ();
				bytes_data = null;
				File.Move(tmp_file, down_file);
			}catch(System.Exception e){
				if(fs!=null){
					fs.Close();
					fs.Dispose();
				}
				Debug.Log(e.Message);
				lock(m_lock_obj){
					m_file_write_error = true;
				}
			}
		}

		/// <summary>
		/// One frame of the unpack loop, mirroring StepDownloding but using zip_state and
		/// m_unpack_index. When every entry is done, it deletes each valid asset's archive, stores
		/// the version and the largest asset_id, and finishes the run.
		/// </summary>
		void StepUnpacking()
		{
			if(m_unpack_index < m_download_order.Count)
			{
				if(m_download_order[m_unpack_index].zip_state == DownloadInfo.ZipState.Unpacking){
					return;
				}
				if(m_download_order[m_unpack_index].zip_state == DownloadInfo.ZipState.Completed){
					m_unpack_index ++;
					m_current_progress_info.zip_completed_num = m_unpack_index;
					m_current_progress_info.zip_progress_rate = 0;
					System.GC.Collect();
					System.GC.GetTotalMemory(true);
				}
				else if(m_download_order[m_unpack_index].zip_state == DownloadInfo.ZipState.Error){
					CompleteDownloadWithError();
					return;
				}
			}

			// Example: valid assets with IDs 12, 15 and 13 give max_asset_id 15, which becomes
			// CurrentAssetID, so later checks accept only IDs above 15.
			if(m_unpack_index >= m_download_order.Count)
			{
				int max_asset_id = -1;
				bool error_delete_file = false;
				foreach(AssetManagementAction.AssetInfo info in m_asset_list)
				{
					if(!IsValidAssetInfo(info)){
						continue;
					}
					string zip_filename = GetInputZipPath() + "/" + GetFilename(info.asset_path);
					if(File.Exists (zip_filename)==true)
					{
						try{
							File.Delete (zip_filename);
						}catch (System.Exception) {
							error_delete_file = true;
						}
					}
					if(max_asset_id < info.asset_id){
						max_asset_id = info.asset_id;
					}
				}
				// If any archive could not be deleted, the state stays Unpacking, and Update
				// repeats this whole cleanup on the next frame.
				if(error_delete_file){
					return ;
				}

				// An empty version from the check response leaves CurrentAssetVersion unchanged.
				if(!string.IsNullOrEmpty(m_asset_version)){
					CurrentAssetVersion = m_asset_version;
				}
				CurrentAssetID = max_asset_id;

				CompleteDownload();
				return;
			}
			if(m_download_order[m_unpack_index].zip_state != DownloadInfo.ZipState.None){
				Debug.LogError ("### asset already started unpack.index=" + m_unpack_index);
				CompleteDownloadWithError();
				return;
			}
			m_download_order[m_unpack_index].zip_state = DownloadInfo.ZipState.Unpacking;
			StartCoroutine(UnpackingAsset(m_unpack_index));
		}

		/// <summary>
		/// Unpacks the archive for the entry at m_unpack_index into persistentDataPath and sets
		/// that entry's zip_state to Completed or Error.
		/// </summary>
		private IEnumerator UnpackingAsset(int _index)
		{	
			string download_path = GetFilename(m_asset_list[m_download_order[m_unpack_index].path_index].asset_path);
            string down_file = GetInputZipPath() + "/" + GetFilename(download_path);

			bool is_zip_enable = true;
			// In this mode the archive is first copied from streamingAssetsPath. If the copy
			// fails, unpacking is skipped and the entry is still marked Completed below.
			if(m_android_local_downloader==true){
				WWW www = new WWW(Path.Combine(Application.streamingAssetsPath, GetFilename(download_path)));
				if(www!=null){
					yield return www;
					if(www!=null && string.IsNullOrEmpty(www.error) && www.bytes!=null){
						File.WriteAllBytes(Path.Combine(Application.persistentDataPath, GetFilename(download_path)), www.bytes);
						www.Dispose();
					}else{
						is_zip_enable = false;
					}
					www = null;
				}
			}
			if(is_zip_enable==true){
				ZipSystem zip_sys = null;
				bool is_unpack_end;
				// Repeats with a fresh ZipSystem each time a pause aborts the unpack. The flag is
				// cleared, so the next attempt runs to the end unless another pause occurs.
				do{
					is_unpack_end = true;
					zip_sys = this.gameObject.AddComponent<ZipSystem>();
					if(zip_sys != null){
						zip_sys.UnpackStart(down_file, Application.persistentDataPath);
						while(zip_sys.IsFinish()==false){
							if(m_aborting_at_unpacking){
								zip_sys.Abort();
							}
							m_current_progress_info.zip_progress_rate = zip_sys.GetProgress();
							yield return null;
						}
						if(m_aborting_at_unpacking){
							Destroy(zip_sys);
							zip_sys = null;
							m_aborting_at_unpacking = false;
							is_unpack_end = false;
						}
					}
				}while(is_unpack_end==false);
				m_current_progress_info.zip_progress_rate = 100;
	
				// A failed unpack deletes the archive, retrying each frame until it is gone.
				// DownloadingAsset then fetches it again on a later run instead of treating it as
				// present.
				if(zip_sys==null || 0 < zip_sys.GetError()){
					m_download_order[m_unpack_index].zip_state = DownloadInfo.ZipState.Error;
					while(File.Exists(down_file)==true){
						try{
							File.Delete(down_file);
						}catch(System.Exception){
						}
						yield return null;
					}
				}
				
				if(zip_sys != null){
					Destroy(zip_sys);
				}
				zip_sys = null;
			}

			if(m_download_order[m_unpack_index].zip_state != DownloadInfo.ZipState.Error){
				m_download_order[m_unpack_index].zip_state = DownloadInfo.ZipState.Completed;
			}
			yield break;
		}
        
		/// <summary>
		/// Builds m_download_order from the assets that pass IsValidAssetInfo, resets both indices
		/// and the progress counters, and switches to Downloading so that Update starts stepping
		/// it.
		/// </summary>
		void ExecDownloadAsset()
		{
			m_current_state = DownloadState.Downloading;

			int request_num = 0;
			foreach(AssetManagementAction.AssetInfo info in m_asset_list)
			{
				if(!IsValidAssetInfo(info)){
					continue;
				}
				request_num ++;
			}
			m_download_order = new List<DownloadInfo>(request_num);
			for(int i=0 ; i<m_asset_list.Count ; i++)
			{
				AssetManagementAction.AssetInfo asset_info = m_asset_list[i];
				if(!IsValidAssetInfo(asset_info)){
					continue;
				}
				DownloadInfo info = new DownloadInfo();
				info.path_index = i;

				bool b_insert_visited = false;
				// Inserts before the first entry with a larger path_index, which keeps the list
				// ordered by ascending path_index.
				for(int j=0 ; j<m_download_order.Count ; j++)
				{
					if(i < m_download_order[j].path_index)
					{
						b_insert_visited = true;
						m_download_order.Insert(j, info);
						break;
					}
				}
				if(!b_insert_visited)
				{
					m_download_order.Add(info);
				}
			}

			m_download_index = 0;
			m_unpack_index = 0;
			m_current_progress_info = new ProgressInfo();
			m_current_progress_info.completed_num = 0;
			m_current_progress_info.progress_rate = 0;
			m_current_progress_info.zip_completed_num = 0;
			m_current_progress_info.zip_progress_rate = 0;
			m_current_progress_info.total_num = m_download_order.Count;

			Debug.Log ("[AD] download started.");
		}

		/// <summary>
		/// True only when the asset's ID is above m_current_asset_id and m_current_date_time lies
		/// between start_at and end_at inclusive. Example: with current ID 10, an asset with ID 11
		/// whose window contains the current time is valid, while ID 10, or a window that has
		/// already ended, is not. The fields are read through Instance, not this.
		/// </summary>
		bool IsValidAssetInfo(AssetManagementAction.AssetInfo _info){
			return (_info.asset_id <= Instance.m_current_asset_id || 
			        _info.start_at > Instance.m_current_date_time ||
			        Instance.m_current_date_time > _info.end_at)==false;
		}

		//ダウンロード開始処理
		public static bool StartCheckAsset(bool _auto_download)
		{
			if(Instance==null){
				return false;
			}
			// Only one check or download runs at a time, and an Error state must first be cleared
			// with ResetError.
			if(Instance.m_current_state != DownloadState.Standby){
				return false;
			}

			// The request carries CurrentAssetVersion and the asset type; the callback below
			// handles the response.
			ActionTask task = new ActionTask();

			AssetManagementAction.RequestParam_master_diffs param = new AssetManagementAction.RequestParam_master_diffs();
			param.downloaded_version = CurrentAssetVersion;
			param.asset_type = (AssetManagementAction.RequestParam_master_diffs.AssetType)Instance.m_asset_type;

			param.asset_version = "2";

			int task_id = 0;
            // Merges the response into m_asset_list: an entry with the same asset_id is removed
            // and the new one is appended, and IDs in asset_delete_list are removed. If no merged
            // asset is valid, the run ends in Standby and the new download version is adopted.
            // Otherwise the version is kept for StepUnpacking, and the download either starts now
            // or waits for StartDownloadAsset.
            task.Add(ActionApi.AssetManagement_master_diffs(param), (ActionResult _act_result, System.Object user_data)=>{
				if(_act_result.success && _act_result.responses.is_ok){
					AssetManagementAction.ResponseParam_master_diffs result = ActionApi.AssetManagement_master_diffsResponse(_act_result);
					if(Instance.m_asset_list == null){
						Instance.m_asset_list = new List<AssetManagementAction.AssetInfo>();
					}
					// asset_delete_list is read only when asset_list is non-null.
					if(result.asset_list != null){
						foreach(AssetManagementAction.AssetInfo info in result.asset_list){
							int find_index = -1;
							for(int i=0 ; i<Instance.m_asset_list.Count ; i++){
								if(Instance.m_asset_list[i].asset_id == info.asset_id){
									find_index = i;
									break;
								}
							}
							if(find_index >= 0){
								Instance.m_asset_list.RemoveAt(find_index);
							}
							Instance.m_asset_list.Add(info);
						}
						foreach(int delete_id in result.asset_delete_list){
							int find_index = -1;
							for(int i=0 ; i<Instance.m_asset_list.Count ; i++){
								if(Instance.m_asset_list[i].asset_id == delete_id){
									find_index = i;
									break;
								}
							}
							if(find_index >= 0){
								Instance.m_asset_list.RemoveAt(find_index);
							}
						}
					}
					int now_enable_asset = 0;
					if(Instance.m_asset_list!=null){
						foreach(AssetManagementAction.AssetInfo info in Instance.m_asset_list){
							if(!Instance.IsValidAssetInfo(info)){
								continue;
							}
							now_enable_asset ++;
						}
					}
					if(now_enable_asset <= 0){
						Instance.CompleteDownload();
						if(!string.IsNullOrEmpty(result.download_version)){
							CurrentAssetVersion = result.download_version;
						}
					}
					else{
						Instance.m_asset_version = result.download_version;
						if(_auto_download){
							Instance.ExecDownloadAsset();
						}else{
							Instance.m_current_state = DownloadState.WaitForDownload;

							Instance.m_download_index = 0;
							Instance.m_unpack_index = 0;
						}
					}
				}else{
					// A transport success with a non-OK response stores -1; a transport failure
					// stores the HTTP response code for GetHTTPErrorCode.
					if(_act_result.success){
						Instance.m_error_code = -1;
					}else{
						Instance.m_error_code = _act_result.responseCode;						
					}
					Instance.CompleteDownloadWithError();
				}

				TaskPlayer.Unregist(task_id);
            }, null);

			// The lambda captures the variable task_id rather than its value at creation, so it
			// unregisters the ID assigned here.
			task_id = TaskPlayer.RegistTask(task);
			{
				Instance.m_current_state = DownloadState.CheckAssetVersion;
				Instance.m_asset_version = string.Empty;
				// The current timeout is saved for CompleteDownload and CompleteDownloadWithError
				// to restore, and -1 keeps the screen on during the run.
				Instance.m_sleep_time = Screen.sleepTimeout;
				Screen.sleepTimeout = -1;
			}

			return true;
		}

		/// <summary>
		/// Builds m_asset_list from the .zip files already in persistentDataPath, then starts or
		/// queues a download of them. Each file gets an ID counting up from 999000 and a window
		/// from DateTime.MinValue to MaxValue, so the date check always passes. With no zip files,
		/// the list is cleared and nothing starts.
		/// </summary>
		void CheckOfflineAsset(bool _auto_download)
		{
			string[] search_file_list = Directory.GetFiles(GetInputZipPath(), "*.zip");
			if(search_file_list == null || search_file_list.Length <= 0){
				m_asset_list = null;
				m_asset_version = string.Empty;
				return;
			}
			m_asset_list = new List<AssetManagementAction.AssetInfo>();
			m_asset_version = "0.0";
			for(int i=0 ; i<search_file_list.Length ; i++){
				AssetManagementAction.AssetInfo asset_info= new AssetManagementAction.AssetInfo();
				asset_info.asset_id = 999000+i;
				asset_info.asset_version = "2";
				asset_info.asset_path = "local_asset/"+search_file_list[i];
				asset_info.start_at = System.DateTime.MinValue;
				asset_info.end_at = System.DateTime.MaxValue;
				m_asset_list.Add(asset_info);
			}
			Instance.m_sleep_time = Screen.sleepTimeout;
			Screen.sleepTimeout = -1;

			if(_auto_download){
				Instance.ExecDownloadAsset();
			}else{
				Instance.m_current_state = DownloadState.WaitForDownload;
				m_download_index = 0;
				m_unpack_index = 0;
			}
		}
		/// <summary>
		/// True when no check is pending, including when there is no instance.
		/// </summary>
		public static bool IsEndCheckAsset()
		{
			if(Instance==null){
				return true;
			}
			return Instance.m_current_state != DownloadState.CheckAssetVersion;
		}

		//ダウンロード開始処理
		public static bool StartDownloadAsset()
		{
			if(Instance==null){
				return false;
			}
			// Only a run left in WaitForDownload by StartCheckAsset(false) can be started here.
			if(Instance.m_current_state != DownloadState.WaitForDownload){
				return false;
			}
			Instance.ExecDownloadAsset();
			return true;
		}

		/// <summary>
		/// Also drops the merged asset list, so the next StartCheckAsset rebuilds it from the
		/// server response alone.
		/// </summary>
		public static void ResetError()
		{
			if(Instance==null){
				return;
			}
			Instance.m_current_state = DownloadState.Standby;
			Instance.m_asset_list = null;
			Instance.m_error_code = 0;
		}

		/// <summary>
		/// True both when idle and when failed, so callers need HasError to tell the two apart.
		/// </summary>
		public static bool IsDone()
		{
			return Instance!=null ? 
				(Instance.m_current_state==DownloadState.Standby || Instance.m_current_state==DownloadState.Error) : true;
		}
		
		public static bool IsDownloading()
		{
			return Instance!=null ? 
				Instance.m_current_state==DownloadState.Downloading : false;
		}
		
		public static bool IsUnpacking()
		{
			return Instance!=null ? 
				Instance.m_current_state==DownloadState.Unpacking : false;
		}
		
		public static bool HasError()
		{
			return Instance!=null ? 
				Instance.m_current_state==DownloadState.Error : false;
		}

		public static int GetHTTPErrorCode()
		{
			return Instance!=null ? 
				Instance.m_error_code : -1;
		}

		/// <summary>
		/// Returns a copy of the struct, so later progress does not change a value already
		/// returned.
		/// </summary>
		public static ProgressInfo GetProgressInfo()
		{
			return Instance!=null ? 
				Instance.m_current_progress_info : new ProgressInfo();
		}

	}
}
