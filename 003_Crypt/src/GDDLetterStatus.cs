/*
 * Keeps the player's letters as a list of Data records, whose values sit in Crypt.cint,
 * Crypt.cstring and Crypt.cbool fields behind plain properties, along with a fixed table of 128
 * read-phase bytes. Letters arrive through UpdateFromMasterDiffs, which applies a master-diffs
 * response in this order: clean flag, added list, updated list, deleted list. It then puts read
 * flags back by message ID and stores the download version. Save and Load use the same key layout
 * under a "[Letter]" base tag through SaveData, and Save writes nothing until EnableSave is set.
 * The static helpers MakeLetterString and MakeLetterTitle resolve text through system text lookup
 * and fill ${key} placeholders.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


//======================================================
//! @brief プレイヤーの手紙情報
public class GDDLetterStatus
{
    /// <summary>
    /// One letter; each property reads or writes the value held in its matching c_ field, so the
    /// fields are never touched directly.
    /// </summary>
    public class Data
    {
        private 	Crypt.cint		c_message_id							= new Crypt.cint(0);			//!< ID
		private		Crypt.cint		c_message_kind							= new Crypt.cint(0);			// 種類
		private		Crypt.cstring	c_title									= new Crypt.cstring(string.Empty);			// 件名
		private		Crypt.cstring	c_message								= new Crypt.cstring(string.Empty);			//!< 文章
		private		Crypt.cstring	c_send_start_at							= new Crypt.cstring(string.Empty);			//!< 送信開始日時(YYYY-MM-DD hh:mm:ss UTC)
		private		Crypt.cstring	c_send_end_at							= new Crypt.cstring(string.Empty);			//!< 送信終了日時(YYYY-MM-DD hh:mm:ss UTC)
		private		Crypt.cstring	c_receive_start_at						= new Crypt.cstring(string.Empty);			//!< 受信開始日時(YYYY-MM-DD hh:mm:ss UTC)
		private		Crypt.cstring	c_receive_end_at						= new Crypt.cstring(string.Empty);			//!< 受信終了日時(YYYY-MM-DD hh:mm:ss UTC)
		private		Crypt.cint		c_sender_type							= new Crypt.cint(0);			// 送り主のモデルID
		private		Crypt.cint		c_gift_item_id							= new Crypt.cint(0);			// プレゼントアイテムID
		private		Crypt.cint		c_gift_item_num							= new Crypt.cint(0);			// プレゼント件数
		private		Crypt.cint		c_gift_item_platform					= new Crypt.cint(0);			// プレゼントアイテムプラットフォーム
        private		Crypt.cbool		c_read									= new Crypt.cbool(false);		//!< 既読

		public int message_id{
			get { return c_message_id.Value; }
			set { c_message_id.Value = value; }
		}
        public int message_kind{
            get { return c_message_kind.Value; }
            set { c_message_kind.Value = value; }
        }
		public string title{
			get { return c_title.Value; }
			set { c_title.Value = value; }
		}
		public string message{
			get { return c_message.Value; }
			set { c_message.Value = value; }
		}
		public string send_start_at{
			get { return c_send_start_at.Value; }
			set { c_send_start_at.Value = value; }
		}
        public string send_end_at{
            get { return c_send_end_at.Value; }
            set { c_send_end_at.Value = value; }
        }
        public string receive_start_at{
            get { return c_receive_start_at.Value; }
            set { c_receive_start_at.Value = value; }
        }
        public string receive_end_at{
            get { return c_receive_end_at.Value; }
            set { c_receive_end_at.Value = value; }
        }
        public int sender_type {
            get { return c_sender_type.Value; }
            set { c_sender_type.Value = value; }
        }
		public int gift_item_id {
			get { return c_gift_item_id.Value; }
			set { c_gift_item_id.Value = value; }
		}
		public int gift_item_num{
			get { return c_gift_item_num.Value; }
			set { c_gift_item_num.Value = value; }
		}
		public int gift_item_platform{
			get { return c_gift_item_platform.Value; }
			set { c_gift_item_platform.Value = value; }
		}
        public bool read{
            get { return c_read.Value; }
            set { c_read.Value = value; }
        }

        /// <summary>
        /// Returns true when _now_time falls outside the receive window: earlier than
        /// receive_start_at or later than receive_end_at. An empty bound skips that check, so a
        /// letter with both bounds empty is never expired. A time exactly equal to either bound
        /// counts as inside the window.
        /// </summary>
        public bool IsExpire(DateTime _now_time)
        {
            if(receive_start_at != string.Empty)
            {
                DateTime start_time = Net.ApiCommonData.DataUtil.ToDateTime(receive_start_at);
                if(_now_time < start_time)
                {
                    return true;
                }
            }
            if(receive_end_at != string.Empty)
            {
                DateTime end_time = Net.ApiCommonData.DataUtil.ToDateTime(receive_end_at);
                if(_now_time > end_time)
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Size of m_ReadPhase; GetReadPhase and SetReadPhase ignore any index at or above this value.
    /// </summary>
    public const int READ_PHASE_MAX = 128;      // 既読管理できる最大数
    /// <summary>
    /// Used only inside UpdateFromMasterDiffs to carry the IDs of read letters across the list
    /// rebuild.
    /// </summary>
    public class ReadInfo {
        public int message_id;
    }

    private  	Crypt.cstring					c_download_version			= new Crypt.cstring(string.Empty);		//!< バージョン
	private		List<Data>						m_DataList					= new List<Data>();						//!< データリスト
    /// <summary>
    /// Save returns at once while this is false. It starts false, so a new instance writes nothing
    /// until Load, UpdateFromMasterDiffs or a caller sets it.
    /// </summary>
    private     bool                            m_EnableSave                = false;                                //!< セーブしない
    /// <summary>
    /// Plain stored flag; IsHasNotRead works its answer out from the list and neither reads nor
    /// updates this field.
    /// </summary>
    private     bool                            m_HasNotRead                = false;                                //!< 未読あり
    private     byte[]                          m_ReadPhase                 = new byte[READ_PHASE_MAX];
    public GDDLetterStatus()
    {
        
    }

    /// <summary>
    /// Each call builds a new array. Adding to or removing from it leaves m_DataList unchanged, but
    /// the Data objects are shared, so setting their properties changes the stored letters.
    /// </summary>
    public Data[] DataList{
        get { return m_DataList.ToArray(); }
    }
    public bool EnableSave{
        get { return m_EnableSave; }
        set { m_EnableSave = value; }
    }
    public bool HasNotRead{
        get { return m_HasNotRead; }
        set { m_HasNotRead = value; }
    }
    /// <summary>
    /// An index out of range returns 0, which looks the same as a slot that holds 0.
    /// </summary>
    public byte GetReadPhase(uint _index)
    {
        if (_index >= READ_PHASE_MAX) {
            return (0);
        }
        return (m_ReadPhase[_index]);
    }
    /// <summary>
    /// A write to an index out of range is dropped with no error.
    /// </summary>
    public void SetReadPhase(uint _index,byte _value)
    {
        if (_index >= READ_PHASE_MAX) {
            return;
        }
        m_ReadPhase[_index] = _value;
    }
    /// <summary>
    /// Clears all 128 read-phase bytes and every letter's read flag. It does not save and leaves
    /// m_HasNotRead as it was.
    /// </summary>
    public void ResetRead()
    {
        for(int i = 0;i < READ_PHASE_MAX;++i){
            m_ReadPhase[i] = 0;
        }
        for(int i = 0;i < m_DataList.Count;++i){
            m_DataList[i].read = false;
        }
    }
	public string DownloadVersion{
		get { return c_download_version.Value; }
		set { c_download_version.Value = value; }
	}

    /// <summary>
    /// Linear search that returns the first letter with the ID, or null. If IDs repeat, later
    /// duplicates are never found.
    /// </summary>
    public Data SearchData(int _message_id)
    {
        for(int i = 0;i < m_DataList.Count;++i){
            if(m_DataList[i].message_id == _message_id){
                return m_DataList[i];
            }
        }
        return null;
    }

	//------------------------------------------------------------------
	//! @brief セーブ
	public void SaveSelf(){
        // Remembers the global SaveData enable state and forces it on for this write. It switches
        // saving back off afterward only if it was off before. Save still checks this object's own
        // EnableSave.
        bool enable_save = SaveData.IsEnableSave();
        SaveData.EnableSave();

		SaveData.BeginSave(false);
		Save();
		SaveData.EndSave(true);

        if(enable_save == false){
            SaveData.DisableSave();
        }
	}
	//------------------------------------------------------------------
	//! @brief セーブ
	public void Save(){
        if(EnableSave == false){
            return;
        }
		// Key layout must match Load exactly. Letter i uses the prefix "[i]", so letter 2's title
		// is stored as "[2][Title]" under "[Letter]".
		SaveData.PushBaseTag((string)"[Letter]");
		SaveData.SaveValueString((string)"[DownloadVersion]",DownloadVersion);
		SaveData.SaveValueInt((string)"[LetterNum]",m_DataList.Count);
		for(int i = 0;i < m_DataList.Count;++i){
			string tag = "[" + i + "]";

			SaveData.SaveValueInt(tag + "[MessageID]",m_DataList[i].message_id);
			SaveData.SaveValueInt(tag + "[MessageKind]",m_DataList[i].message_kind);
			SaveData.SaveValueString(tag + "[Title]",m_DataList[i].title);
			SaveData.SaveValueString(tag + "[Message]",m_DataList[i].message);
			SaveData.SaveValueString(tag + "[SendStartAt]",m_DataList[i].send_start_at);
			SaveData.SaveValueString(tag + "[SendEndAt]",m_DataList[i].send_end_at);
			SaveData.SaveValueString(tag + "[ReceiveStartAt]",m_DataList[i].receive_start_at);
			SaveData.SaveValueString(tag + "[ReceiveEndAt]",m_DataList[i].receive_end_at);
			SaveData.SaveValueInt(tag + "[SenderType]",m_DataList[i].sender_type);
			SaveData.SaveValueInt(tag + "[GiftItemID]",m_DataList[i].gift_item_id);
			SaveData.SaveValueInt(tag + "[GiftItemNum]",m_DataList[i].gift_item_num);
			SaveData.SaveValueInt(tag + "[GiftItemPlatform]",m_DataList[i].gift_item_platform);
			SaveData.SaveValueBool(tag + "[Read]",m_DataList[i].read);
		}
        // All 128 slots are written whatever the letter count. They reuse the "[i]" prefix, but
        // the "[ReadPhase]" suffix keeps keys such as "[0][ReadPhase]" apart from
        // "[0][MessageID]".
        for(int i = 0;i < READ_PHASE_MAX;++i){
			string tag = "[" + i + "]";
            SaveData.SaveValueInt(tag + "[ReadPhase]",m_ReadPhase[i]);
        }
		SaveData.PopBaseTag();
	}
	//------------------------------------------------------------------
	//! @brief ロード
	public void Load(){
		// Clearing first makes the loaded list replace the current one instead of adding to it.
		m_DataList.Clear();

		SaveData.PushBaseTag((string)"[Letter]");
		DownloadVersion = SaveData.LoadValueString((string)"[DownloadVersion]");
		int num = SaveData.LoadValueInt("[LetterNum]");
        for(int i = 0;i < num;++i){
			Data data = new Data();
			string tag = "[" + i + "]";

			data.message_id = SaveData.LoadValueInt(tag + "[MessageID]");
			data.message_kind = SaveData.LoadValueInt(tag + "[MessageKind]");
			data.title = SaveData.LoadValueString(tag + "[Title]");
			data.message = SaveData.LoadValueString(tag + "[Message]");
			data.send_start_at = SaveData.LoadValueString(tag + "[SendStartAt]");
			data.send_end_at = SaveData.LoadValueString(tag + "[SendEndAt]");
			data.receive_start_at = SaveData.LoadValueString(tag + "[ReceiveStartAt]");
			data.receive_end_at = SaveData.LoadValueString(tag + "[ReceiveEndAt]");
			data.sender_type = SaveData.LoadValueInt(tag + "[SenderType]");
			data.gift_item_id = SaveData.LoadValueInt(tag + "[GiftItemID]");
			data.gift_item_num = SaveData.LoadValueInt(tag + "[GiftItemNum]");
			data.gift_item_platform = SaveData.LoadValueInt(tag + "[GiftItemPlatform]");
			data.read = SaveData.LoadValueBool(tag + "[Read]");

			m_DataList.Add(data);
		}
        for(int i = 0;i < READ_PHASE_MAX;++i){
			string tag = "[" + i + "]";
            // Save wrote these slots from bytes, so stored values lie in 0–255 and come back
            // unchanged through the byte cast.
            m_ReadPhase[i] = (byte)SaveData.LoadValueInt(tag + "[ReadPhase]");
        }
		SaveData.PopBaseTag();

        // Turns saving on even when the stored count was 0, so later Save calls write.
        EnableSave = true;
	}

    /// <summary>
    /// True as soon as any letter is unread; an empty list gives false.
    /// </summary>
    public bool IsHasNotRead(){
        for(int i = 0;i < m_DataList.Count;++i){
            if(m_DataList[i].read == false){
                return true;
            }
        }
        return false;
    }
    // マスター差分の反映
    public void UpdateFromMasterDiffs(
        Net.MasterDiffsAction.ResponseParam_master_diffs _diffs,
        bool _bSave
    ){
        // 既読情報を保持
        List<ReadInfo> read_list = new List<ReadInfo>();
        // Read IDs must be captured before the clean and the deletions. Added letters start
        // unread, so without this a clean_required rebuild would mark every letter unread.
        for(int i = 0;i < m_DataList.Count;++i)
        {
            if(m_DataList[i].read == false){
                continue;
            }
            ReadInfo info = new ReadInfo();
            info.message_id = m_DataList[i].message_id;
            read_list.Add(info);
        }

        // クリーン
        if(_diffs.clean_required == true)
        {
            // Drops every letter, so the added list that follows rebuilds the set from scratch.
            m_DataList.Clear();
        }

        // 追加リスト
        if(_diffs.added_list != null)
        {
            for(int i = 0;i < _diffs.added_list.Count;++i)
            {
                Net.MasterDiffsAction.MessageInfo info = _diffs.added_list[i] as Net.MasterDiffsAction.MessageInfo;
                if(info == null){
                    continue;
                }
                // An added entry whose ID already exists is skipped, leaving the stored letter as
                // it is. If the same ID appears twice in added_list, the first entry wins.
                Data data = SearchData(info.message_id);
                if(data != null){
                    continue;
                }
                Data work;
                work = new Data();

                work.message_id = info.message_id;
                work.message_kind = (int)info.message_kind;
                // Splits a leading tag off the title, for example "<3>Hello" gives title "Hello"
                // and sender_type 3. With no leading tag the title is kept whole and the tag is
                // null, which TagToSenderType turns into 0.
                RemoveHeadTag(info.title, (string removed, string tag) =>
                {
                    work.title = removed;
                    work.sender_type = TagToSenderType(tag);
                });
                work.message = info.message;
                work.send_start_at = info.send_start_at;
                work.send_end_at = info.send_end_at;
                work.receive_start_at = info.receive_start_at;
                work.receive_end_at = info.receive_end_at;
                // Only the first gift item is kept. With no gifts, all three gift fields are set
                // to 0.
                if(info.gift_item != null && info.gift_item.Length > 0){
                    work.gift_item_id 		= info.gift_item[0].item_cd;
                    work.gift_item_num 		= info.gift_item[0].num;
                    work.gift_item_platform = (int)info.gift_item[0].platform_type;
                }
                else{
                    work.gift_item_id 		= 0;
                    work.gift_item_num 		= 0;
                    work.gift_item_platform = 0;
                }

                // New letters start with read false; the restore step below sets it back to true
                // if the ID was read before.
                m_DataList.Add(work);
            }
        }
        // 更新リスト
        if(_diffs.updated_list != null)
        {
            for(int i = 0;i < _diffs.updated_list.Count;++i)
            {
                Net.MasterDiffsAction.MessageInfo info = _diffs.updated_list[i] as Net.MasterDiffsAction.MessageInfo;
                if(info == null){
                    continue;
                }
                // Updates for IDs not in the list are ignored rather than added.
                Data data = SearchData(info.message_id);
                if(data == null){
                    continue;
                }
                data.message_id = info.message_id;
                data.message_kind = (int)info.message_kind;
                // sender_type is parsed again from the new title, so an update without a leading
                // tag resets it to 0.
                RemoveHeadTag(info.title, (string removed, string tag) =>
                {
                    data.title = removed;
                    data.sender_type = TagToSenderType(tag);
                });
                data.message = info.message;
                data.send_start_at = info.send_start_at;
                data.send_end_at = info.send_end_at;
                data.receive_start_at = info.receive_start_at;
                data.receive_end_at = info.receive_end_at;
                if(info.gift_item != null && info.gift_item.Length > 0){
                    data.gift_item_id 		= info.gift_item[0].item_cd;
                    data.gift_item_num 		= info.gift_item[0].num;
                    data.gift_item_platform = (int)info.gift_item[0].platform_type;
                }
                else{
                    data.gift_item_id 		= 0;
                    data.gift_item_num 		= 0;
                    data.gift_item_platform = 0;
                }
            }
        }
        // 削除リスト
        if(_diffs.deleted_list != null)
        {
            for(int i = 0;i < _diffs.deleted_list.Count;++i)
            {
                Net.MasterDiffsAction.MessageInfo info = _diffs.deleted_list[i] as Net.MasterDiffsAction.MessageInfo;
                if(info == null){
                    continue;
                }
                // Deletions of unknown IDs are ignored; Remove drops the matched instance.
                Data data = SearchData(info.message_id);
                if(data == null){
                    continue;
                }
                m_DataList.Remove(data);
            }
        }

        // 既読情報を復元
        for(int i = 0;i < read_list.Count;++i)
        {
            // Read flags come back only for IDs still present, so letters that were deleted or not
            // re-added lose their entry.
            Data data = SearchData(read_list[i].message_id);
            if(data == null){
                continue;
            }
            data.read = true;
        }

        DownloadVersion = _diffs.download_version;
        
        // Set before SaveSelf so that Save actually writes. With _bSave false, the data stays in
        // memory until a later save.
        EnableSave = true;
        if(_bSave == true){
            SaveSelf();
        }
    }
    // Tagを送信者タイプへ変換する
    static int TagToSenderType(string _tag)
    {
        // TryParse leaves 0 on failure, so "12" gives 12 while "abc" or null gives 0.
        int sender_type = 0;
        int.TryParse(_tag, out sender_type);
        return (sender_type);
    }
    // タグを外す
    static void RemoveHeadTag(string _src,System.Action<string, string> _onResult)
    {
        // A null title is passed back as (null, null), the same shape as a title without a tag.
        if(_src == null)
        {
            _onResult(_src, null);
            return;
        }
        // A tag is recognised only when '<' is the first character and the first '>' follows it.
        // "<12>Hi" gives index 0 and index2 3, so the tag is "12" and the text "Hi". "Hi<1>" has
        // index 2 and is returned unchanged.
        int index = _src.IndexOf("<");
        int index2 = _src.IndexOf(">");
        if(index != 0 || index2 <= 0){
            if(_onResult != null){
                _onResult(_src, null);
            }
            return;
        }
        string tag = _src.Substring(index + 1,index2 - index - 1);
        // 最後が閉じタグならタグだけの文字列
        if(index2 == _src.Length-1){
            if(_onResult != null){
                _onResult(string.Empty, tag);
            }
            return;
        }
        string message = _src.Substring(index2 + 1);
        if(_onResult != null){
            _onResult(message, tag);
        }
    }
    // 手紙の文章生成
    public static string MakeLetterString(string _string,List<KeyValuePair<string,string>> _keyword_list = null)
    {
        string ret = string.Empty;
        List<KeyValuePair<string,string>> keyword_list = new List<KeyValuePair<string, string>>();

        // If _string parses as a JSON object, "msg" is used as a system-text key, looked up with
        // 1, and the "words" entries become placeholder pairs. Otherwise the raw string is used.
        // When the text lookup fails, ret stays empty.
        libgss.JSONObject root = libgss.JSONObject.parse(_string);
        if(root != null && root.available && root.IsString == false)
        {
            {
                string msg = Net.JSONHelper.GetString(root,"msg");
                // テキスト検索
                GDSText.Text textData = GameDataManager.SystemText.SearchText(msg,1);
                if(textData != null)
                {
                    ret = textData.m_text;
                }
            }
            libgss.JSONObject words = Net.JSONHelper.GetJSONObject(root,"words");
            // These pairs are added before the caller's list. Replacement runs in list order, so
            // for a key found in both, the JSON word fills the placeholder and the caller's pair
            // then finds nothing left to replace.
            if(words != null && words.available  == true)
            {
                int total = words.Keys.Length;
                for(int i = 0;i < total;++i)
                {
                    string word = Net.JSONHelper.GetString(words,words.Keys[i]);
                    keyword_list.Add(new KeyValuePair<string, string>(words.Keys[i],word));
                }
            }
        }
        else
        {
            // 通常の文字列
            ret = _string;
        }
        // キーワードを追加
        if(_keyword_list != null)
        {
            for(int i = 0;i < _keyword_list.Count;++i)
            {
                keyword_list.Add(_keyword_list[i]);
            }
        }
        // キーワードに当て込んで返す
        for(int i = 0;i < keyword_list.Count;++i)
        {
            // Example: ret "Got ${count}" with pair ("count", "3") becomes "Got 3". Because
            // replacements run one after another, a value that contains another ${...} can be
            // filled by a later pair.
            string key = "${" + keyword_list[i].Key + "}";
            ret = ret.Replace(key,keyword_list[i].Value);
        }
        return ret;
    }
    // 手紙タイトルの文字列生成
    public static string MakeLetterTitle(string _string,List<KeyValuePair<string,string>> _keyword_list = null)
    {
        // The title is looked up with 0 as the second argument. There is no JSON step; when the
        // lookup fails the raw string is used, and only the caller's keywords are applied.
        string ret = string.Empty;
        List<KeyValuePair<string,string>> keyword_list = new List<KeyValuePair<string, string>>();

        {
            // テキスト検索
            GDSText.Text textData = GameDataManager.SystemText.SearchText(_string,0);
            if(textData != null)
            {
                ret = textData.m_text;
            }
            else
            {
                // 通常の文字列
                ret = _string;
            }
        }

        // キーワードを追加
        if(_keyword_list != null)
        {
            for(int i = 0;i < _keyword_list.Count;++i)
            {
                keyword_list.Add(_keyword_list[i]);
            }
        }
        // キーワードに当て込んで返す
        for(int i = 0;i < keyword_list.Count;++i)
        {
            // Same ordered placeholder replacement as in MakeLetterString; with a null
            // _keyword_list the text is returned as found.
            string key = "${" + keyword_list[i].Key + "}";
            ret = ret.Replace(key,keyword_list[i].Value);
        }
        return ret;
    }
}
