/*
 * Loads Unity assets by integer handle through a singleton that owns a pool of 256 LoaderInfo
 * slots and a queue sorted by priority. LoadRequest takes a free slot, links it to a LoaderData
 * shared by every request for the same path, and queues it. UpdateLoader must be called every
 * frame: it starts the LoaderWWW coroutine for queued slots, up to LoadingMaxNum at once, and only
 * when their priority is not below that of the loads already running. LoaderWWW tries Resources
 * and asset bundles (streaming assets first, then the install folder), sets the done and error
 * flags, and calls the callback. Delete gives the slot back and drops the shared data's reference
 * count, or defers to the coroutine while it is still running.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetLoader
{
	/// <summary>
	/// Load state for one path, shared by all LoaderInfo slots that request it; CreateLoaderData
	/// and RemoveLoaderData keep ref_count and own its release.
	/// </summary>
	public class LoaderData
	{
		public string				path;
		/// <summary>
		/// Set when the path was found through Resources.Load; GetAsset prefers it over the bundle.
		/// </summary>
		public UnityEngine.Object	resource;
		public WWW					www;
		/// <summary>
		/// Number of LoaderInfo slots pointing at this data; the www, bundle and relative www are
		/// released only when it drops to zero.
		/// </summary>
		public int					ref_count;
		/// <summary>
		/// Extra bundle loaded before the main one for paths containing "Model/Chara/cb"; null for
		/// all other paths.
		/// </summary>
		public RelativeWWW			relative_www;
		/// <summary>
		/// True while one coroutine is doing the actual load; other coroutines for the same path
		/// wait on it.
		/// </summary>
		public bool					is_loading;
		public bool					is_done;
		public bool					is_error;

		public LoaderData()
		{
			this.relative_www = null;
		}
		/// <summary>
		/// Gives null when there is no www, when the www reports an error, or when it produced no
		/// bundle.
		/// </summary>
		public UnityEngine.Object mainAsset
		{
			get
			{
				if (this.www != null &&
					string.IsNullOrEmpty(this.www.error) &&
					this.www.assetBundle != null) {
					return this.www.assetBundle.mainAsset;
				}
				return null;
			}
		}
		public AssetBundle assetBundle
		{
			get
			{
				if (this.www != null &&
					string.IsNullOrEmpty(this.www.error)) {
					return this.www.assetBundle;
				}
				return null;
			}
		}
	}

#region ### 関連WWWクラス
	/// <summary>
	/// Reference-counted WWW for a bundle that several character files share, keyed by name in
	/// RelativeWWWManager.
	/// </summary>
	public class RelativeWWW
	{
		private AssetLoader.RelativeWWWManager	m_mngr;
		private int				m_ref_cnt;
		private string			m_name;
		private WWW				m_www;
		/// <summary>
		/// Guards Destroy against re-entry, because the manager's Remove calls Destroy again on the
		/// same object.
		/// </summary>
		private bool			m_removing;

		public RelativeWWW()
		{
			this.m_mngr = null;
			this.m_ref_cnt = 0;
			this.m_name = null;
			this.m_www = null;
			this.m_removing = false;
		}
		/// <summary>
		/// Only the first call opens the WWW and records name and manager; later calls just add a
		/// reference, ignoring their arguments.
		/// </summary>
		public void Load(AssetLoader.RelativeWWWManager _mngr, string _name, string _path)
		{
			if (this.m_ref_cnt >= 1) {
				this.m_ref_cnt++;
			} else {
				this.m_ref_cnt = 1;
				this.m_www = new WWW(_path);
				this.m_name = _name;
				this.m_mngr = _mngr;
			}
		}
		/// <summary>
		/// Each call drops one reference; at zero, or when _force is set, it unloads the bundle
		/// with Unload(false), disposes the WWW and takes itself out of the manager.
		/// </summary>
		public void Destroy(bool _force=false)
		{
			if (this.m_removing) {
				return;
			}
			this.m_ref_cnt--;
			if (this.m_ref_cnt <= 0 || _force) {
				if (this.m_www != null) {
					if (string.IsNullOrEmpty(this.www.error) &&
						this.m_www.assetBundle != null) {
						this.m_www.assetBundle.Unload(false);
					}
					this.m_www.Dispose();
				}
				// マネージャーから自分を取り除く
				this.m_removing = true;
				if (this.m_mngr != null) {
					this.m_mngr.Remove(this.name);
				}
				this.m_removing = false;
				this.m_mngr = null;
				this.m_ref_cnt = 0;
				this.m_name = null;
				this.m_www = null;
			}
		}
		// 正常ロードできたかを調べる
		public bool IsEnable()
		{
			// Unlike LoaderData.assetBundle, this also fails when the WWW is missing.
			if (this.m_www == null ||
				!string.IsNullOrEmpty(this.m_www.error) ||
				this.m_www.assetBundle == null) {
				return false;
			}
			return true;
		}

		public WWW www
		{
			get {return this.m_www;}
		}
		public string	name
		{
			get {return this.m_name;}
		}
	}

	// 関連WWWの管理
	public class RelativeWWWManager
	{
		/// <summary>
		/// Searched linearly by name, so each name appears at most once as long as entries are
		/// added only through Regist.
		/// </summary>
		private List<RelativeWWW>		m_relative_list = new List<RelativeWWW>();

		public RelativeWWWManager()
		{
		}
		// 登録(同じ名前があれば参照を増やす)
		public RelativeWWW Regist(string _name, string _path)
		{
			// Returns the same object for a repeated name, so each Regist must be matched by one
			// Destroy on the result.
			RelativeWWW rel = this.SearchData(_name);
			if (rel != null) {
				rel.Load(this, _name, _path);
			} else {
				rel = new RelativeWWW();
				rel.Load(this, _name, _path);
				this.m_relative_list.Add(rel);
			}
			return rel;
		}
		// 名前で検索
		public RelativeWWW SearchData(string _name)
		{
			foreach (RelativeWWW rel in this.m_relative_list) {
				if (rel.name == _name) {
					return rel;
				}
			}
			return null;
		}
		// 削除
		public void Remove(string _name)
		{
			// Stops at the first match, which is also safe because the list is changed right
			// after.
			for (int count = this.m_relative_list.Count, i = 0; i < count; i++) {
				RelativeWWW rel = this.m_relative_list[i];
				if (rel.name == _name) {
					rel.Destroy(false);
					this.m_relative_list.RemoveAt(i);
					return;
				}
			}
		}
	}

	private RelativeWWWManager		m_relative_mngr;
#endregion ### 関連WWWクラス


	/// <summary>
	/// This struct is not used by any code in this class.
	/// </summary>
	private struct PathInfo {
		public string	path;
		public bool		is_inside_data;
	};

	/// <summary>
	/// Field initialisers run before this static one, so the constructor sees m_this still null and
	/// does the one-time setup; any later new AssetLoader() returns early with its pool and manager
	/// left null.
	/// </summary>
	private static AssetLoader			m_this = new AssetLoader();
	private LoaderInfo[]				m_loader_info_list;
	/// <summary>
	/// Pre-incremented for each new request, so handles start at 1; 0 is left free to mean "request
	/// failed".
	/// </summary>
	private int							m_handle_iterator;
	/// <summary>
	/// Set by Update and by LoaderWWW; UnloadUnUsedAssetsNoLoading checks it.
	/// </summary>
	private bool						m_now_loading;

	/// <summary>
	/// Slots that are queued or loading, sorted by priority from high to low; requests of equal
	/// priority stay in the order they arrived.
	/// </summary>
	private LinkedList<LoaderInfo>		m_loader_info_link_list = new LinkedList<LoaderInfo>();

	public static LinkedList<LoaderInfo> Loader_info_link_list
	{
		get { return m_this.m_loader_info_link_list; }
	}

	// 同時にロードできるWWWの数
	private int		m_loading_max_num	= 3;
	/// <summary>
	/// 0 or less makes LoadRequest start each coroutine at once, and Update then never starts any.
	/// </summary>
	public static int LoadingMaxNum
	{
		get			{return m_this.m_loading_max_num;}
		set			{m_this.m_loading_max_num = value;}
	}

	// 最大で溜まったロード待ちの数
	private int		m_loading_max_count = 0;
	/// <summary>
	/// High-water mark of the queue length, updated in Update.
	/// </summary>
	public static int LoadingMaxCount
	{
		get			{return m_this.m_loading_max_count;}
	}

	public AssetLoader()
	{
		if (m_this != null) {
			return;
		}

		m_this = this;

		AssetLoaderPlugin.SetAwake(true);

		// 関連ローダー
		m_relative_mngr = new RelativeWWWManager();

		// ローダーデータ初期化
		m_loader_info_list = new LoaderInfo[256];
		// The pool is fixed at 256; once every slot is active, CreateLoaderInfoForLoad logs an
		// error and the request returns handle 0.
		for (int i=0; i<m_loader_info_list.Length; i++) {
			m_loader_info_list[i] = new LoaderInfo();
		}
		m_handle_iterator = 0;
		
		Log.PrintSystem("AssetLoader Initialized.", Log.Level.Default);
		// 未使用アセットの削除タイマーの初期化
		AssetLoaderPlugin.UnloadUnUsedAsset_Initialize();
		// キャッシュのクリア
		Caching.CleanCache();
	}

	// カレントディレクトリのファイルパス作成
	private static string CreateStreamingAssetsFileFullPath(string file_path)
	{
		// Builds a jar: URL to the assets/ folder inside the archive at Application.dataPath, the
		// form used to read streaming assets from an Android package.
		return "jar:file://" + Application.dataPath + "!/assets/" + file_path;
	}
	
	////////////////////////////////////////////////
	// AssetLoader/////////////////////////////////
	////////////////////////////////////////////////
	public static bool IsAwaked()
	{
		return m_this != null;
	}

	// すべて削除
	public static void DeleteAll()
	{
		// Inactive slots carry handle 0, which SearchLoaderInfo never matches, so Delete does
		// nothing for them.
		foreach (LoaderInfo info in m_this.m_loader_info_list) {
			AssetLoader.Delete(info.handle);
		}
	}

	// 削除
	private void OnDestroy()
	{
		if (m_this == this) {
			AssetLoader.DeleteAll();
		}
	}

	//-------------------------------------------------------
	// 更新
	public static void UpdateLoader()
	{
		m_this.Update();
	}

	//-------------------------------------------------------
	// 更新
	private void Update()
	{
		// load_num counts loads running or started in this pass; load_max_priority is the highest
		// priority among them.
		int		load_num = 0;
		int		load_max_priority = 0;

		// ロード待ちの最大数のカウント
		if (m_loading_max_count < m_loader_info_link_list.Count) {
			m_loading_max_count = m_loader_info_link_list.Count;
		}

		// プライオリティでソートされているリストなのでForすると
		// 一番最初は最大プライオリティになっている！
		LinkedListNode<LoaderInfo>		lnext;
		// The next node is kept before any Remove, so unlinking the current node does not break
		// the walk.
		for (LinkedListNode<LoaderInfo> iter=m_loader_info_link_list.First; iter!=null;) {
			LoaderInfo info = iter.Value;
			lnext = iter;
			iter = iter.Next;
			// Finished slots with no pending delete leave the queue but stay active in the pool
			// until Delete. A slot with is_delete set stays queued so that it still counts.
			if (!info.is_active || (!info.is_delete && (info.is_done || info.is_error))) {
				// 無効なローダーまたは削除要求のない完了したローダーは取り除く
				m_loader_info_link_list.Remove(lnext);
			} else if (info.is_loading) {
				// ロード中！
				load_num++;
				if (load_max_priority < info.priority) {
					load_max_priority = info.priority;
				}
			} else if (load_num < m_loading_max_num && info.priority >= load_max_priority) {
				// ロードリクエストがあればコルーチン開始
				GameManager.Instance.StartCoroutine(LoaderWWW(info));
				load_num++;
				if (load_max_priority < info.priority) {
					load_max_priority = info.priority;
				}
			}
		}

		// ロード中でなければリソース解放を調べるぽ
		if (load_num <= 0) {
			// The plugin's delayed unload is advanced only on frames with no load running or
			// started.
			AssetLoaderPlugin.UnloadUnUsedAsset_Update();
		}

		// ロード中？
		m_now_loading = (load_num > 0);
	}

	////////////////////////////////////////////
	// Resources系
	////////////////////////////////////////////
	// 未使用アセットの解放(WWWのアンロード待ちアンロード付き)
	public static void UnloadUnUsedAssetsForce()
	{
		// WWWの削除が面倒なので取り合えずすぐに実行するぽ
		Resources.UnloadUnusedAssets();
		if (m_this == null) {
			return;
		}
		AssetLoaderPlugin.UnloadUnUsedAsset_SetDelayTime(-1.0f);
	}
	// 未使用アセットの解放(ロード中でないときのみ実行)
	public static void UnloadUnUsedAssetsNoLoading()
	{
		// Unloads right away unless a load is in progress; without the singleton it only unloads.
		if (m_this == null || !m_this.m_now_loading) {
			Resources.UnloadUnusedAssets();
			if (m_this == null) {
				return;
			}
			AssetLoaderPlugin.UnloadUnUsedAsset_SetDelayTime(-1.0f);
		}
	}

	// 未使用アセットの解放の更新
	public static void UnloadUnUsedAssets(float _delay_time=1.0f)
	{
		// 一定間隔で呼び出す為の遅延時間
		if (m_this == null) {
			return;
		}
		// Every finished load and every Delete calls this with the default 1.0.
		AssetLoaderPlugin.UnloadUnUsedAsset_SetDelayTime(_delay_time);
	}
	// UnloadUnUsedAssets()の実行を許可する
	public static void AllowExecUnloadUnUsedAssets()
	{
		if (m_this == null) {
			return;
		}
		AssetLoaderPlugin.UnloadUnUsedAsset_SetDisAllow(false);
	}
	// UnloadUnUsedAssets()の実行を禁止する
	public static void DisallowExecUnloadUnUnsedAssets()
	{
		if (m_this == null) {
			return;
		}
		AssetLoaderPlugin.UnloadUnUsedAsset_SetDisAllow(true);
	}

	////////////////////////////////////////////
	// AssetBundle系
	////////////////////////////////////////////
	public const byte DEFAULT_PRIORITY	= 10;
	/// <summary>
	/// A larger value means higher priority; the queue is sorted from the highest down.
	/// </summary>
	public const byte COMMON_PRIORITY	= 20;

	//-------------------------------------------------------
	// Ｗｗｗリクエスト開始
	// file_path：拡張子unity3dはなくても良い
	public static int LoadRequest(string file_path, System.Action<int, bool> _on_load=null, byte _prio=DEFAULT_PRIORITY)
	{
		// サポートするマルチ言語リソースの差し替え
		string path = Multilingual.BuildFilePathML(
			file_path,
			Multilingual.LANG_PURPOSE.STANDARD,
			Multilingual.LANG_COUNTRY.UNKNOWN,
			0);
		LoaderInfo info = AssetLoader.CreateLoaderInfoForLoad(path, _prio);
		if (info == null) {
			// 0 means no free slot; every query treats it as an unknown handle.
			return 0;
		}
		// The callback is set after the slot is queued; this is safe because nothing starts it
		// before the next Update, except the direct start below.
		info.onLoad = _on_load;
		if (m_this.m_loading_max_num <= 0) {
			// リクエストがあれば毎フレームチェックしている親クラスを介さず開始する
			GameManager.Instance.StartCoroutine(m_this.LoaderWWW(info));
		}
		return info.handle;
	}

	// file_path：拡張子unity3dはなくても良い
	public static int Load(string file_path)
	{
		// サポートするマルチ言語リソースの差し替え
		string path = Multilingual.BuildFilePathML(
			file_path,
			Multilingual.LANG_PURPOSE.STANDARD,
			Multilingual.LANG_COUNTRY.UNKNOWN,
			0);
		LoaderInfo info = AssetLoader.CreateLoaderInfoForLoad(path, DEFAULT_PRIORITY);
		if (info == null) {
			return 0;
		}
		// 同期ロードスタート
		Coroutiner coroutiner = new Coroutiner();
		coroutiner.Start(m_this.LoaderWWW(info, false));
		while (!AssetLoader.IsDone(info.handle)) {
			coroutiner.MoveNext();
		}
		return info.handle;
	}

	////////////////////////////////////////////////////////
	//-------------------------------------------------------
	// バイナリファイル読み込み
	public static byte[] LoadBytes(string _file_path)
	{
		// サポートするマルチ言語リソースの差し替え
		string path = Multilingual.BuildFilePathML(
			_file_path,
			Multilingual.LANG_PURPOSE.STANDARD,
			Multilingual.LANG_COUNTRY.UNKNOWN,
			0);
		string load_path_file = null;

		// まずインストールフォルダのファイルを優先的に探すぽ
		load_path_file = AssetLoader.CreatePathAtInstallAssets(path);
		if (!System.IO.File.Exists(load_path_file)) {
			// StreamingAssetsも見てみるぽ
			load_path_file = Application.streamingAssetsPath + "/" + path;
			if (!System.IO.File.Exists(load_path_file)) {
				load_path_file = null;
			}
		}

		byte[] buf = null;
		if (load_path_file == null) {
			// アセットとしてロードするぽ
			load_path_file = path;
			// Loaded and released within this call, so the returned bytes do not depend on the
			// handle.
			int load_hdl = AssetLoader.Load(load_path_file);
			if (!AssetLoader.IsError(load_hdl)) {
				TextAsset text_asset = AssetLoader.GetAsset<TextAsset>(load_hdl);
				if (text_asset != null) {
					buf = text_asset.bytes;
				}
			}
			AssetLoader.Delete(load_hdl);
		} else {
			// 直接ファイルとしてロードする
			if (load_path_file != null) {
				try {
					buf = System.IO.File.ReadAllBytes(load_path_file);
				} catch (System.Exception) {
					buf = null;
				}
			}

			if (buf != null) {
				Log.PrintSystem("[LoadBytes] Success => "+load_path_file, Log.Level.Default);
			} else {
				Log.PrintSystem("!!! [LoadBytes] Failed => "+load_path_file, Log.Level.Warning);
			}
		}
		
		return buf;
	}

	////////////////////////////////////////////////////////
	//-------------------------------------------------------
	// ローダー取得
	private static LoaderInfo CreateLoaderInfoForLoad(string file_path, byte _prio)
	{
		// ファイルパスが一緒なら　同じハンドルを返すようにしようかと思ったけど
		// 毎回アセットをクリアしていたら意味ないのでやらないです
		int path_hash = file_path.GetHashCode();

		// 現在のローダー数分チェックしながら
		// 空いているものを保持
		LoaderInfo null_info = null;
		// Takes the first inactive slot in pool order; handles increase but slots are reused.
		foreach (LoaderInfo info in m_this.m_loader_info_list) {
			if (!info.is_active) {
				null_info = info;
				break;
			}
		}
		if (null_info == null) {
			Log.PrintSystem("*****[ERROR] AssetLoader No Empty Loader Info! MaxNum[" + m_this.m_loader_info_list.Length + "] Path[" + file_path + "]", Log.Level.Error);
			return null;
		} else {
			// Reset clears the old state, since a slot reaches this point only after Delete or at
			// startup.
			null_info.Reset();
			null_info.is_active = true;
			null_info.handle = ++m_this.m_handle_iterator;
			null_info.path = file_path;
			null_info.path_hash = path_hash;
			null_info.priority = _prio;

			// データ・領域の確保
			null_info.data = m_this.CreateLoaderData(file_path);

			// リストに優先度を設定して追加
			LinkedList<LoaderInfo> link_list = m_this.m_loader_info_link_list;
			bool bLastAdd = true;
			// Appending is enough when the list is empty or the last entry's priority is greater
			// than or equal to the new one. Otherwise the new slot goes before the first entry of
			// lower priority: [20,10,10] plus 20 gives [20,20,10,10].
			if (link_list.Count > 0 && link_list.Last.Value.priority < _prio) {
				// 末尾よりも優先度が高く、リストに要素が1つでもあればサーチ！
				for (LinkedListNode<LoaderInfo> node = link_list.First; node != null; node = node.Next) {
					LoaderInfo add_info = node.Value;
					if (add_info.priority < _prio) {
						link_list.AddBefore(node, null_info);
						bLastAdd = false;
						break;
					}
				}
			}
			if (bLastAdd) {
				m_this.m_loader_info_link_list.AddLast(null_info);
			}
			return null_info;
		}
	}

	////////////////////////////////////////////////////////
	//-------------------------------------------------------
	// ファイルのロードが完了してるかチェック
	public static bool IsDone(int hdl)
	{
		// An unknown or deleted handle counts as done, so wait loops never hang on handle 0.
		LoaderInfo info = SearchLoaderInfo(hdl);
		if (info == null) {
			return true;
		}
		return info.is_done;
	}

	//-------------------------------------------------------
	// エラーが起こっているかチェック
	public static bool IsError(int hdl)
	{
		// An unknown handle counts as an error.
		LoaderInfo info = SearchLoaderInfo(hdl);
		if (info == null) {
			return true;
		}
		return info.is_error;
	}

	//-------------------------------------------------------
	// ロード中かチェック
	public static bool IsLoading(int hdl)
	{
		// An unknown handle counts as loading, unlike GetPath, which gives null.
		LoaderInfo info = SearchLoaderInfo(hdl);
		if (info == null) {
			return true;
		}
		return info.is_loading;
	}

	//-------------------------------------------------------
	// ロードしたファイルパス
	public static string GetPath(int hdl)
	{
		LoaderInfo info = SearchLoaderInfo(hdl);
		if (info == null) {
			return null;
		}
		return info.path;
	}

	//-------------------------------------------------------
	// アセット取得
	public static Type GetAsset<Type>(int hdl) where Type : UnityEngine.Object
	{
		LoaderInfo info = SearchLoaderInfo(hdl);
		if (info == null || info.is_error) {
			return null;
		}
		if (info.data == null) {
			return null;
		}
		
		// The as cast gives null when the asset is not of the requested type.
		if (info.data.resource != null) {
			return info.data.resource as Type;
		} else {
			return info.data.mainAsset ? info.data.mainAsset as Type : null;
		}
	}

	//-------------------------------------------------------
	// アセット取得
	// APIにおいて型の指定が無いので、返される資産は自分でキャストする必要があります。
	public static UnityEngine.Object[] GetAssetsAll(int hdl)
	{
		LoaderInfo info = SearchLoaderInfo(hdl);
		if (info == null || info.is_error) {
			return null;
		}
		if (info.data == null) {
			return null;
		}
		
		if (info.data.resource != null) {
			return new UnityEngine.Object[] {info.data.resource};
		} else if (info.data.assetBundle != null) {
			// Loads every object in the bundle on each call; callers must cast the elements
			// themselves.
			return info.data.assetBundle.LoadAll();
		}
		return null;
	}

	//-------------------------------------------------------
	// アセット取得
	public static UnityEngine.Object[] GetAssets(int hdl, System.Type type)
	{
		LoaderInfo info = SearchLoaderInfo(hdl);
		if (info == null || info.is_error) {
			return null;
		}
		if (info.data == null) {
			return null;
		}
		
		// Only looks in the bundle, so a path loaded through Resources gives null here.
		return info.data.assetBundle ? info.data.assetBundle.LoadAll(type) : null;
	}

	//-------------------------------------------------------
	// ローダー削除
	public static void Delete(int hdl)
	{
		// A slot whose data is already null is left as it is.
		LoaderInfo info = SearchLoaderInfo(hdl);
		if (info == null) {
			return;
		}
		if (info.data == null) {
			return;
		}

		// While its coroutine is running, the slot is only flagged; LoaderWWW calls Delete again
		// after clearing is_loadingSelf.
		if (!info.is_loadingSelf) {
			// 確保したデータ削除
			m_this.RemoveLoaderData(info.data);
			// Cleared before Reset, which would otherwise log that the data was never released.
			info.data = null;

			// リストから削除
			m_this.m_loader_info_link_list.Remove(info);

			// 不要なロードを削除
			info.Reset();

			// アンロード
			AssetLoader.UnloadUnUsedAssets();
		} else {
			// 通常のローダーに接続しているので
			// 削除を要求して実際の削除はローダー側で行います
			info.is_delete = true;
		}
	}

	//-------------------------------------------------------
	// Ｗｗｗリクエスト完了待ち取得
	private IEnumerator LoaderWWW(LoaderInfo info, bool _async=true)
	{
		// is_loadingSelf marks this slot as owned by a running coroutine, so Delete defers instead
		// of freeing the slot under it.
		info.is_loading = true;
		info.is_loadingSelf = true;
		m_now_loading = true;

		// 重要！！！自分よりロード中で優先度が高いのが１つでもあったら待つ
		if (_async) {
			// Rechecked every frame: as long as any active slot of higher priority is not done,
			// this coroutine yields and fetches nothing.
			bool is_wait = true;
			while (is_wait) {
				// 待つかのフラグ
				is_wait = false;

				// 待ちマネージャーの数だけループしながら
				int info_list_num = m_this.m_loader_info_list.Length;
				for (int i=0; i<info_list_num; i++) {
					LoaderInfo tmp_info = m_this.m_loader_info_list[i];

					// 自分より優先度が高くロード中ならはフラグを立てる
					if (tmp_info.is_active && info.priority < tmp_info.priority) {
						if (!tmp_info.is_done) {
							is_wait = true;
						}
					}
					// フラグが立っていたらループからぬける
					if (is_wait) {
						break;
					}
				}

				if (is_wait) {
					// フラグが立っていたら待機させる
					yield return null;
				}
			}
		}

		// path is reassigned below to the .unity3d form, which is also what the result logs show.
		string path = info.path;
		string strError = null;
		LoaderData data = info.data;
		// LoaderData is shared by path, so only the first request for a path does the actual load.
		// Later requests skip this block and wait on data.is_loading below; a synchronous one
		// can't wait for the frames that move the other on, so it does the load itself.
		if ((!data.is_loading || !_async) && !data.is_done) {

			info.data.is_loading = true;
			info.is_loadingSelf = true;
			bool bPriorityAssetBundle = false;
			// Without a Pro licence Resources is tried first; with one the bundle is tried first
			// and Resources only on failure.
			if (Application.HasProLicense()) {
				bPriorityAssetBundle = true;
			}
			// リソースから読むぽ
			string resPath = Path.ChangeExtension(info.path, null);
			// Sets done only on success; on a miss it changes no flag, leaving the bundle branch
			// or the fallback to decide.
			Action loadResFunc = () => {
				data.resource = Resources.Load(resPath);
				if (data.resource != null) {
					// ロードできたぽ
					data.is_done = true;
					data.is_error = false;

					AssetLoader.UnloadUnUsedAssets();
				}
			};

				if (!bPriorityAssetBundle) {
					// 先にAssetBundleより優先する為のもの
					loadResFunc();
				}

				// リソースから読めていなければアセットバンドルを読む
				if (data.resource != null) {
				} else {
					// ストリーミングアセットを優先する
					path = info.path;
					// "a/b" becomes "a/b.unity3d", and "a/b.unity3d" stays the same.
					if (Path.GetExtension(path) != ".unity3d") {
						path = path + ".unity3d";
					}

					//----------
					// インサイド
					string inside_path = AssetLoader.CreatePathAtStreamingAssets(path);
					// The relative WWW is fetched and waited on before the main bundle. A failed
					// one is released at once so that the outside attempt can try again.
					data.relative_www = null;
					if (IsExistRelativeWWW(inside_path)) {
						data.relative_www = LoadRelativeWWW(inside_path);
						if (data.relative_www != null) {
							yield return data.relative_www.www;
							if (!data.relative_www.IsEnable()) {
								data.relative_www.Destroy();
								data.relative_www = null;
							} else {
								Log.PrintSystem("[AssetLoad Relative] Success => "+data.relative_www.name, Log.Level.Default);
							}
						}
					}
					// First attempt: streaming assets inside the package.
					data.www = new WWW(inside_path);
					if (data.www != null) {
						yield return data.www;
					}

					//----------
					if (data.www == null || !string.IsNullOrEmpty(data.www.error) || data.www.assetBundle == null) {
						// アウトサイド
						string outside_path = AssetLoader.CreatePathAtAssetBundle(path);
						// Second attempt, from the install folder; the failed inside WWW is
						// disposed first.
						if (!string.IsNullOrEmpty(outside_path)) {
							// ストリーミングアセットでのロードに失敗したので一度開放してインストールファイルでロードするぽ
							if (data.www != null) {
								data.www.Dispose();
							}
							// The relative bundle is loaded only if the inside attempt did not
							// already get one.
							if (data.relative_www == null && IsExistRelativeWWW(outside_path)) {
								data.relative_www = LoadRelativeWWW(outside_path);
								if (data.relative_www != null) {
									yield return data.relative_www.www;
									if (!data.relative_www.IsEnable()) {
										data.relative_www.Destroy();
										data.relative_www = null;
									} else {
										Log.PrintSystem("[AssetLoad Relative] Success => "+data.relative_www.name, Log.Level.Default);
									}
								}
							}
							data.www = new WWW(outside_path);
							if (data.www != null) {
								yield return data.www;
							}
						}
					}

					// エラーの取得
					if (data.www != null) {
						strError = data.www.error;
					}

					// データをセット
					data.is_done = true;
					// Success means only that the bundle exists; the www error text is kept
					// separately for logging.
					data.is_error = (data.assetBundle == null);
					// ロードの度にチェック
					AssetLoader.UnloadUnUsedAssets();

					// お助けシステムｗ
					if (data.is_error && bPriorityAssetBundle) {
						// With bundles going first, a failed bundle is dropped and the flags
						// cleared so that Resources gets a turn; if that also finds nothing, the
						// data ends done and in error.
						if (data.www != null) {
							data.www.Dispose();
						}
						data.www = null;
						data.is_done = false;
						data.is_error = false;

						// リソースから読み直してみる
						loadResFunc();
						if (data.resource == null) {
							// ロード終わってるっぽいなぁ
							data.is_done = true;
							data.is_error = true;
						}
					}
				}
			// Unblocks the other coroutines for the same path waiting below.
			data.is_loading = false;
			info.is_loadingSelf = false;
		}

		// 同じファイルは待つ
		while (data.is_loading) {
			// A request that did not do the load waits here until the loading coroutine clears
			// data.is_loading.
			yield return null;
		}

		// 完了チェック反映
		info.is_error = data.is_error;
		info.is_done = data.is_done;
		if (info.is_error) {
			// エラー表示
			Log.PrintSystem("!!! [AssetLoad] Failed => "+path, Log.Level.Warning);
			if (!string.IsNullOrEmpty(strError)) {
				Log.PrintSystem("*****[ERROR] AssetLoader Error["+strError+"]", Log.Level.Warning);

				// 試しに失敗したファイルパスを表示しておきます
				string inside_path = AssetLoader.CreatePathAtStreamingAssets(path);
				string outside_path = AssetLoader.CreatePathAtAssetBundle(path);
				if (!string.IsNullOrEmpty(inside_path)) {
					Log.PrintSystem("*****inside_path = "+inside_path, Log.Level.Warning);
				}
				if (!string.IsNullOrEmpty(outside_path)) {
					Log.PrintSystem("*****outside_path = "+outside_path, Log.Level.Warning);
				}
			}
		} else {
			// ロード成功
			Log.PrintSystem("[AssetLoad] Success => "+path, Log.Level.Default);
		}

		info.is_loading = false;
		info.is_loadingSelf = false;

		// ローダーからはonLoadを使ってロードの完了を知らせます
		if (info.onLoad != null && !info.is_delete) {
			// The callback is skipped when Delete was called during the load.
			info.onLoad(info.handle, info.is_error);
		}
		
		// Performs a Delete that was deferred during the load; is_loadingSelf is already false, so
		// this call really frees the slot.
		if(info.is_delete) {
			Log.PrintSystem("*****Delete["+info.handle+"]"+info.path, Log.Level.Default);
			info.is_loadingSelf = false;
			info.is_delete = false;
			AssetLoader.Delete(info.handle);
		}

	}

	//-------------------------------------------------------
	// 関連ファイルのロード
	private bool IsExistRelativeWWW(string _path)
	{
		// Only paths containing "Model/Chara/cb" get a relative bundle.
		int find_index = _path.IndexOf("Model/Chara/cb");
		if (0 <= find_index) {
			return true;
		}
		return false;
	}
	private RelativeWWW LoadRelativeWWW(string _path)
	{
		// Files that map to the same "00" name share one RelativeWWW. It is keyed by its file name
		// and loaded from the full "00" path.
		string name_00 = AssetLoader.CBFileNameToCBFileName00(_path);
		string name = Path.GetFileName(name_00);
		return m_relative_mngr.Regist(name, name_00);
	}
	// _pathのファイル名の先頭8文字を、先頭6文字+"00"に置き換えた文字列を作る
	public static string CBFileNameToCBFileName00(string _path)
	{
		string file_name = Path.GetFileName(_path);
		// Remove(6) throws when the file name has fewer than 6 characters. With "cb012345.unity3d"
		// the prefix "cb0123" plus "00" gives "cb012300".
		string file_name_replace = file_name.Remove(6);
		file_name_replace += "00";
		if (8 < file_name.Length) {
			// Replaces the first 8 characters of the name wherever they appear in the path, so
			// ".../cb012345.unity3d" becomes ".../cb012300.unity3d". Names of 6 to 8 characters
			// are replaced whole.
			return _path.Replace(file_name.Remove(8), file_name_replace);
		} else {
			return _path.Replace(file_name, file_name_replace);
		}
	}

	// ロード元を探してへんす
	private static LoaderInfo SearchLoaderInfo(int hdl)
	{
		// Linear scan of all 256 slots, checking only active ones.
		foreach (LoaderInfo info in m_this.m_loader_info_list) {
			if (info.is_active && info.handle == hdl) {
				return info;
			}
		}
		return null;
	}

	// アセットローダーで使われているファイルパス作成
	public static string CreatePathAtStreamingAssets(string file_path)
	{
		return CreateStreamingAssetsFileFullPath(file_path);
	}
	
	// ホームフォルダー関連でのファイルパス作成
	public static string CreatePathAtInstallAssets(string file_path)
	{
		return AssetLoaderPlugin.CreatePathAtInstallAssets(file_path);
	}
	// アセットバンドルで使われているファイルパス作成
	public static string CreatePathAtAssetBundle(string file_path)
	{
		return "file://" + CreatePathAtInstallAssets(file_path);
	}

	// ロード中かぽ？
	public static bool IsNowLoading()
	{
		return (m_this != null) ? m_this.m_now_loading : false;
	}

	// ロード数の取得
	public static int GetLoadNum(bool _withDone=false)
	{
		if (m_this == null) {
			return 0;
		}
		// With a limit set, gives the queue length, counting waiting and loading slots. Without
		// one it counts active slots whose done flag equals _withDone.
		if (m_this.m_loading_max_num > 0) {
			// 同時刻にロードできるから管理リストから数を取得
			return m_this.m_loader_info_link_list.Count;
		}
		// リクエストをすぐに開始する設定なのですべてにあたると負荷が高い
		int ret_num = 0;
		foreach (LoaderInfo info in m_this.m_loader_info_list) {
			if (info.is_active && info.is_done == _withDone) {
				ret_num++;
			}
		}
		return ret_num;
	}

	/// <summary>
	/// Maps path to LoaderData, so requests for the same path share one load.
	/// </summary>
	private Hashtable	m_dataTable = new Hashtable();

	private LoaderData SearchCacheData(string _path)
	{
		if (m_dataTable.ContainsKey(_path)) {
			return (LoaderData)m_dataTable[_path];
		}
		return null;
	}

	private LoaderData CreateLoaderData(string _path)
	{
		// Each call adds one reference, whether the data is new or found again; RemoveLoaderData
		// must undo it.
		LoaderData cache = this.SearchCacheData(_path);
		if (cache == null) {
			cache = new LoaderData();
			cache.path = _path;
			m_dataTable.Add(_path, cache);
		}
		cache.ref_count++;
		return cache;
	}
	private void RemoveLoaderData(LoaderData data)
	{
		if (data == null) {
			return;
		}
		data.ref_count--;
		// The bundle is unloaded with Unload(false), which leaves loaded objects in place; the
		// entry is then dropped from the table, so a later request loads again.
		if (data.ref_count <= 0) {
			data.resource = null;
			if (data.relative_www != null) {
				data.relative_www.Destroy();
				data.relative_www = null;
			}
			if (data.assetBundle) {
				data.assetBundle.Unload(false);
			}
			if (data.www != null) {
				data.www.Dispose();
			}
			data.www = null;
			m_dataTable.Remove(data.path);
		}
	}

	private void ClearLoadData()
	{
		// Drops every shared data without releasing its www or bundle.
		m_dataTable.Clear();
	}

	// ローダーデータ保持
	public class LoaderInfo
	{
		public LoaderInfo()
		{
			Reset();
		}
		/// <summary>
		/// Returns the slot to inactive with default priority. The data must already be null, or an
		/// error is logged before the link is dropped.
		/// </summary>
		public void Reset()
		{
			path = null;
			path_hash = 0;
			handle = 0;
			is_loading = false;
			is_active = false;
			is_loadingSelf = false;
			is_delete = false;
			is_done = false;
			is_error = false;
			if (data != null) {
				Log.PrintSystem("*****[ERROR] LoaderInfo.Reset() Not Delete LoaderData["+data.path+"]", Log.Level.Error);
			}
			data = null;
			onLoad = null;
			priority = DEFAULT_PRIORITY;

		}

		public string path;
		public int path_hash;
		public int handle;
		/// <summary>
		/// Set from the start of LoaderWWW until the result is copied, including the wait for
		/// higher priorities.
		/// </summary>
		public bool is_loading;
		public bool is_active;
		public bool is_done;
		public bool is_error;
		/// <summary>
		/// True while this slot's coroutine is running. It decides whether Delete frees the slot or
		/// only sets is_delete.
		/// </summary>
		public bool is_loadingSelf;
		/// <summary>
		/// A Delete requested while loading; LoaderWWW skips the callback and then deletes.
		/// </summary>
		public bool is_delete;
		public LoaderData data;
		/// <summary>
		/// Called once with the handle and the error flag when the load ends, unless a delete is
		/// pending.
		/// </summary>
		public Action<int, bool> onLoad;
		public byte priority;
	}
};
