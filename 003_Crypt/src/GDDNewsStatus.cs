/*
 * Holds the list of news entries and an extra-news flag, and keeps them in step with server master
 * diffs and with save data. UpdateFromMasterDiffs adds, changes and removes entries by news_id,
 * reads id 1 as a JSON settings record instead of a list entry, sorts the list and then calls
 * Save. Save and Load write the data under the "[News]" base tag as a count followed by per-index
 * keys. GetNews filters entries against the current time and returns their outline or detail text
 * in ascending id order.
 */
using System;
using libgss;
using System.Collections.Generic;
using Net;

/// <summary>
/// ニュース管理情報
/// </summary>
public class GDDNewsStatus
{
	/// <summary>
	/// One news entry. Its values sit in Crypt wrappers; news_already_read is a plain field that is
	/// not saved and is set to false on Load.
	/// </summary>
	public class Data
	{
		private Crypt.cint c_news_id = new Crypt.cint(0);
		public int news_id
		{
			get { return this.c_news_id.Value; }
			set { this.c_news_id.Value = value; }
		}

		private Crypt.cstring c_news_outline = new Crypt.cstring(string.Empty);
		public string news_outline
		{
			get { return this.c_news_outline.Value; }
			set { this.c_news_outline.Value = value; }
		}

		private Crypt.cstring c_news_detail = new Crypt.cstring(string.Empty);
		public string news_detail
		{
			get { return this.c_news_detail.Value; }
			set { this.c_news_detail.Value = value; }
		}

		private Crypt.cstring c_news_start_at = new Crypt.cstring(string.Empty);
		public string news_start_at
		{
			get { return this.c_news_start_at.Value; }
			set { this.c_news_start_at.Value = value; }
		}

		private Crypt.cstring c_news_end_at = new Crypt.cstring(string.Empty);
		public string news_end_at
		{
			get { return this.c_news_end_at.Value; }
			set { this.c_news_end_at.Value = value; }
		}

		public bool news_already_read;
	}

	public class ReadInfo
	{
		public int message_id;
	}

	private List<Data> m_DataList = new List<Data>();
	/// <summary>
	/// ToArray returns a new array on each call, so changing the array leaves the list alone, but
	/// its Data elements are the same objects as the list's.
	/// </summary>
	public Data[] DataList
	{
		get { return this.m_DataList.ToArray(); }
	}

	private Crypt.cstring c_download_version = new Crypt.cstring(string.Empty);
	public string DownloadVersion
	{
		get { return this.c_download_version.Value; }
		set { this.c_download_version.Value = value; }
	}

	/// <summary>
	/// Linear scan that returns the first entry with a matching id, or null if there is none.
	/// </summary>
	public Data SearchData(int _news_id)
	{
		for (int i = 0; i < this.m_DataList.Count; i++)
		{
			if (this.m_DataList[i].news_id == _news_id)
			{
				return this.m_DataList[i];
			}
		}
		return null;
	}

	private Crypt.cbool c_is_show_extra_news = new Crypt.cbool(false);
	public bool IsShowExtraNews
	{
		get { return this.c_is_show_extra_news.Value; }
		set { this.c_is_show_extra_news.Value = value; }
	}


	/// <summary>
	/// Does not set the save type or enable saving itself; it only pushes the "[News]" tag, so the
	/// caller must have save state ready. news_already_read is not written.
	/// </summary>
	public void Save( )
	{
		// 保存情報ベース設定
		SaveData.PushBaseTag("[News]");

		// データの保存
		SaveData.SaveValueString("[dwnver]", this.DownloadVersion   );	// ダウンロードバージョン.
		SaveData.SaveValueInt(   "[num]"   , this.m_DataList.Count  );
		SaveData.SaveValueBool(  "[exnews]", this.IsShowExtraNews   );	// 拡張お知らせ表示.
		for (int i = 0; i < this.m_DataList.Count; i++)
		{
			// Keys are built from the list index, e.g. entry 0 uses "[0][id]", "[0][outline]" and
			// so on, which matches the keys Load reads.
			string tag = "[" + i + "]";
			SaveData.SaveValueInt(   tag + "[id]"     , this.m_DataList[i].news_id           );
			SaveData.SaveValueString(tag + "[outline]", this.m_DataList[i].news_outline      );
			SaveData.SaveValueString(tag + "[detail]" , this.m_DataList[i].news_detail       );
			SaveData.SaveValueString(tag + "[startat]", this.m_DataList[i].news_start_at  	 );
			SaveData.SaveValueString(tag + "[endat]"  , this.m_DataList[i].news_end_at   	 );
		}

		SaveData.PopBaseTag();
	}

	public void Load( )
	{
		// Clearing first means entries from before are not kept; the loop count comes from
		// "[num]", so a count of 0 leaves the list empty.
		this.m_DataList.Clear();

		// 保存情報ベース設定.
		SaveData.PushBaseTag("[News]");

		// データの読み込み.
		this.DownloadVersion = SaveData.LoadValueString("[dwnver]");			// ダウンロードバージョン.
		int count            = SaveData.LoadValueInt(   "[num]");				// データ数.
		this.IsShowExtraNews = SaveData.LoadValueBool(  "[exnews]");			// 拡張お知らせ表示.
		for (int i = 0; i < count; i++) {
			Data news_data       = new GDDNewsStatus.Data();
			string tag           = "[" + i + "]";
			news_data.news_id    = SaveData.LoadValueInt(   tag + "[id]");
			news_data.news_outline = SaveData.LoadValueString(tag + "[outline]");
			news_data.news_detail  = SaveData.LoadValueString(tag + "[detail]");
			news_data.news_start_at = SaveData.LoadValueString(tag + "[startat]");
			news_data.news_end_at = SaveData.LoadValueString(tag + "[endat]");
			news_data.news_already_read = false;
			this.m_DataList.Add(news_data);
		}

		SaveData.PopBaseTag();
	}

	public void UpdateFromMasterDiffs(MasterDiffsAction.ResponseParam_master_diffs _diffs)
	{
		if (_diffs == null)
		{
			return;
		}

		// A clean empties the list before the added entries are applied, which rebuilds the list
		// from scratch; IsShowExtraNews is not reset by it.
		if (_diffs.clean_required == true)
		{   // クリーンが要求されてたら
			this.m_DataList.Clear();
		}


		if ((_diffs.added_list != null) && (0 < _diffs.added_list.Count))
		{   // 追加されたものを追加
			for (int i = 0; i < _diffs.added_list.Count; i++)
			{
				MasterDiffsAction.NewsMaster data = _diffs.added_list[i] as MasterDiffsAction.NewsMaster;
				// The id 1 record carries JSON in news_detail and only sets IsShowExtraNews; it is
				// never stored in the list.
				if (data.news_id == 1)
				{   // 拡張お知らせ.
					this.ParseExpandNewsOparation(data.news_detail);
				} else {
					// Adding also works as an upsert: an existing entry with the same id is
					// overwritten in place and keeps its position and read flag.
					Data news_data = this.SearchData(data.news_id);
					bool is_new = (news_data == null);
					if (is_new)
					{
						news_data				   = new Data();
					}
					news_data.news_id			   = data.news_id;
					news_data.news_outline		   = data.news_outline;
					news_data.news_detail		   = data.news_detail;
					news_data.news_start_at		   = data.news_start_at;
					news_data.news_end_at		   = data.news_end_at;
					if (is_new)
					{
						this.m_DataList.Add(news_data);
					}
				}
			}
		}

		if ((_diffs.updated_list != null) && (0 < _diffs.updated_list.Count))
		{   // 更新されたものを更新
			for (int i = 0; i < _diffs.updated_list.Count; i++)
			{
				MasterDiffsAction.NewsMaster data = _diffs.updated_list[i] as MasterDiffsAction.NewsMaster;
				if (data.news_id == 1)
				{   // 拡張お知らせ.
					this.ParseExpandNewsOparation(data.news_detail);
				}else {
					Data news_data = this.SearchData(data.news_id);
					// Updates for ids not in the list are ignored rather than added.
					if (news_data != null)
					{
						news_data.news_outline		   = data.news_outline;
						news_data.news_detail		   = data.news_detail;
						news_data.news_start_at		   = data.news_start_at;
						news_data.news_end_at		   = data.news_end_at;
					}
				}
			}
		}

		if ((_diffs.deleted_list != null) && (0 < _diffs.deleted_list.Count))
		{   // 削除されたものを削除
			for (int i = 0; i < _diffs.deleted_list.Count; i++)
			{
				MasterDiffsAction.NewsMaster data = _diffs.deleted_list[i] as MasterDiffsAction.NewsMaster;
				if (data.news_id == 1)
				{   // 拡張お知らせ.
					// Deleting the id 1 record switches the extra-news flag off.
					this.ResetExpandNewsOperation();
				}else {
					Data news_data = this.SearchData(data.news_id);
					if (news_data != null)
					{
						this.m_DataList.Remove(news_data);
					}
				}
			}
		}

		// Taken from the diffs even when all three lists are empty.
		this.DownloadVersion = _diffs.download_version;

		// 念のため、ソートしておこう
		this.m_DataList.Sort((x, y) => {	// 簡易的なデリゲートを定義.
			// どちらかが null の場合とかに考慮し多少ややこしくなっているが、、、
			// x が null で y が non-null なら -1, y が null で x が non-null なら 1 が
			// 返されるのは、問題ない
			if ((x == null) && (y == null)) { return 0; }		// 両方 null, 同一.
			if ( x == null ) { return -1; }
			if ( y == null ) { return 1; }
			return y.news_id - x.news_id;
		});

		// 設定保持
		bool need_disable_save = SaveData.IsEnableSave() == false;
		SaveData.EnableSave();
		this.Save();
		if (need_disable_save) {
			SaveData.DisableSave();
		}
	}

	// 拡張お知らせのパース.
	private void ParseExpandNewsOparation(string _msg) {
		// Only the "IsShowExtraNews" boolean is read from the parsed JSON.
		JSONObject news_detail      = JSONObject.parse(_msg);
		IsShowExtraNews = JSONHelper.GetBool(news_detail, "IsShowExtraNews");
	}

	private void ResetExpandNewsOperation() {
		IsShowExtraNews = false;
	}

	/// <summary>
	/// ニュースを取得
	/// </summary>
	/// <param name="_is_detail">詳細を取得するなら true (false ならば概要)</param>
	public string[] GetNews(bool _is_detail)
	{
		// ニュースが無いときは null を返す
		if (m_DataList.Count == 0)
		{
			// Returns null only when the list is empty; if entries exist but all are filtered out,
			// the result is an empty array instead.
			return null;
		}

		List<Data> news_list = new List<Data>();
		DateTime self_date_time = DateTime.Now;
		// The current time and each parsed timestamp are both converted to UTC, so the comparisons
		// do not depend on the local time zone.
		DateTime cur_utc = self_date_time.ToUniversalTime();
		for (int i=0; i<m_DataList.Count; ++i)
		{
			// 有効期限切れお知らせは無視.
			// あらかじめ、現在時刻というか、有効期限の計算で問題ない形式にしておきます
			string self_end_at = m_DataList[i].news_end_at;
			// An empty or non-integer end_at means the entry has no end limit.
			if (!string.IsNullOrEmpty(self_end_at))
			{
				long unix_timestamp = 0;
				bool is_parse_end = long.TryParse(self_end_at, out unix_timestamp);
				if (is_parse_end)
				{
					DateTime end_time = ApiCommonData.DataUtil.FromUnixTime(unix_timestamp);
					DateTime end_time_utc = end_time.ToUniversalTime();		// UTC
					// The comparison is strict, so an entry whose end equals the current time is
					// still shown.
					if (end_time_utc < cur_utc)
					{
						continue; // もう期限が過ぎている場合は見ない
					}
				}
			}

			// 開始タイミング前のお知らせも無視.
			string self_start_at = m_DataList[i].news_start_at;
			if (!string.IsNullOrEmpty(self_start_at)) {
				long unix_timestamp = 0;
				bool is_parse_start = long.TryParse(self_start_at, out unix_timestamp);
				if (is_parse_start)
				{
					DateTime start_time = ApiCommonData.DataUtil.FromUnixTime(unix_timestamp);
					DateTime start_time_utc = start_time.ToUniversalTime();		// UTC
					// The comparison is strict, so an entry whose start equals the current time is
					// shown.
					if (start_time_utc > cur_utc)
					{
						continue; // まだ期限前
					}
				}
			}

			// Insertion sort in ascending id order: each entry goes before the first entry with a
			// larger id, and equal ids go after the ones already placed. The stored order 7, 5, 3
			// comes out as 3, 5, 7.
			bool already_inserted = false;
			for (int j = 0; j < news_list.Count; ++j)
			{
				if (m_DataList[i].news_id < news_list[j].news_id)
				{   // そのインデックスより若いIDなら挿入よ
					news_list.Insert(j, m_DataList[i]);
					already_inserted = true;
					break;
				}
			}
			if (!already_inserted)
			{   // インサートされなかったからAdd.
				news_list.Add(m_DataList[i]);
			}
		}
		
		List<string> ret_strings = new List<string>();
		for (int i = 0; i < news_list.Count; i++) {
			// Entries with empty text are skipped, so the result can be shorter than the filtered
			// list.
			string news_msg = (_is_detail == true) ? news_list[i].news_detail : news_list[i].news_outline;
			if (string.IsNullOrEmpty(news_msg)) {
				continue;
			}
			ret_strings.Add( news_msg );
        }
		return ret_strings.ToArray();
	}
}
