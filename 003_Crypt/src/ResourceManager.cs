/*
 * Keeps prefabs loaded through AssetLoader in a dictionary keyed by a caller-chosen name, with
 * each entry counting references per group number. A load request resolves a path from the data
 * type, registers the name at once and starts a coroutine that stores the prefab and sets
 * loaded_flg when the load completes; until then GetResource returns null. A repeated request for
 * a registered name only adds a group reference. An entry leaves the dictionary when its last
 * group reference is removed, either per name through RemoveResource or per group through
 * ClearResourceGroup, and ClearResourceAll drops every entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ResourceManager : MonoBehaviour
{
    /// <summary>
    /// コールバック使用時に必須
    /// </summary>
    public delegate void CBLoadResourceComplete( GameObject _obj );

    /// <summary>
    /// リソース（GameObject管理）クラス
    /// </summary>
    public class ResourceCtx
    {
        //本来なら一つのリソースは写しである以上１つにすべきだが、
        //特定のグループIDが破棄されていないのにリソースが破棄（存在しない）されるなどの
        //不具合が出ている（Resources.Unloadが早すぎる？）ので対策として配列で管理している。
        public class GroupData
        {
            public int group_no;    //ゲーム時グループID
            /// <summary>
            /// Starts at 1 when the group is first added; each further AddGroupNo with the same
            /// group adds one, and the group is dropped once RemoveGroupNo brings it to 0 or below.
            /// </summary>
            public int ref_cnt;     //参照カウント

            public GroupData(int _group_no)
            {
                this.group_no = _group_no;
                this.ref_cnt = 1;
            }
        }

        /// <summary>
        /// Holds one GroupData per group number; the owning entry is kept for as long as this list
        /// is non-empty.
        /// </summary>
        public List<GroupData> group_no;
        public GameObject resource;             //リソース（プレハブ）
        public bool loaded_flg;                 //リソース取得フラグ

        public ResourceCtx()
        {
            group_no = new List<GroupData>(1);
        }

        //グループIDを設定
        public void AddGroupNo( int _group_no )
        {
            // A repeated group is counted rather than listed twice, so the list holds at most one
            // GroupData per group number.
            GroupData gd = group_no.Find( x => x.group_no == _group_no );
            if ( gd == null )
            {
                group_no.Add( new GroupData( _group_no ) );
            }
            else
            {
                gd.ref_cnt++;
            }
        }

        //グループIDが存在するかチェック
        public bool IsExistGroupNo( int _group_no )
        {
            return group_no.Exists( x => x.group_no == _group_no );
        }

        //グループIDの設定を削除
        public void RemoveGroupNo( int _group_no )
        {
            // Each call removes a single reference, so a group added three times needs three
            // removals before it leaves the list; an unknown group is ignored.
            GroupData gd = group_no.Find( x => x.group_no == _group_no );
            if ( gd != null )
            {
                gd.ref_cnt--;

                if ( gd.ref_cnt <= 0 )
                {
                    group_no.Remove( gd );
                }
            }
        }
    }

    //Dictionaryを継承して拡張メソッドを実装
    public class DictionaryResourceCtx : Dictionary<string, ResourceCtx>
    {

        /// <summary>
        /// リソース存在チェック
        /// </summary>
        /// <param name="_name">リソースキー（管理名）</param>
        public bool Contains( string _name )
        {
            return base.ContainsKey( _name );
        }

        /// <summary>
        /// グループIDにマッチするリソースを全て破棄
        /// </summary>
        /// <param name="_group_no">ゲーム時グループID</param>
        public void Clear( int _group_no )
        {
            // The keys are copied first because entries are removed inside the loop, which a live
            // Dictionary enumeration does not allow.
            List<string> temp_keys = new List<string>(Keys);
            foreach ( string k in temp_keys )
            {
                if ( this[k].IsExistGroupNo( _group_no ) )
                {
                    // Only one reference for the group is removed, so an entry added twice under
                    // this group survives one Clear with a count of 1.
                    this[k].RemoveGroupNo( _group_no );

                    if ( this[k].group_no.Count <= 0 )
                    {
                        Remove( k );
                    }
                }
            }
        }
    }

    //----------------------------------------------------
    // 非公開メンバ
    //----------------------------------------------------
    private DictionaryResourceCtx m_dictionary_res = new DictionaryResourceCtx();     //管理ディクショナリ（キー：管理名、値：リソース）

    //----------------------------------------------------
    // 公開メソッド
    //----------------------------------------------------

    /// <summary>
    /// ロードリクエスト
    /// </summary>
    /// <param name="_name_array">管理名配列</param>
    /// <param name="_group_no">グループ番号</param>
    /// <param name="_type">データ種別</param>
    public void LoadResourceRequestArray( string[] _name_array, int _group_no, GameDataManager.DataType _type )
    {
        foreach ( string n in _name_array )
        {
            // A failure is only logged and the loop continues; false here means no path was found
            // for the type and name.
            if ( !LoadResourceRequest( n, _group_no, _type ) )
            {
                //ロードに失敗
                Debug.LogError( "読み込みエラー:" + n );
            }
        }
    }

    /// <summary>
    /// ロードリクエスト
    /// </summary>
    /// <param name="_name">管理名</param>
    /// <param name="_group_no">グループ番号</param>
    /// <param name="_type">データ種別</param>
    /// <param name="_cb">ロード完了時に呼ばれるコールバック</param>
    public bool LoadResourceRequest( string _name, int _group_no, GameDataManager.DataType _type, CBLoadResourceComplete _cb = null )
    {
        // The management name doubles as the data name used to look up the path.
        return LoadResourceRequest( _name, _name, _group_no, _type, _cb );
    }

    /// <summary>
    /// リソースパス取得
    /// </summary>
    /// <param name="_data_name">エフェクト名</param>
    /// <param name="_type">データ種別</param>
    /// <returns>エフェクトのリソースパス</returns>
    public string GetResourcePath( string _data_name, GameDataManager.DataType _type )
    {
        string res_path = null;

        switch ( _type )
        {
            case GameDataManager.DataType.EffectData:
                res_path = GameDataManager.EffectData.SearchDataPath( _data_name );
                break;
            case GameDataManager.DataType.CharaData:
                res_path = GameDataManager.CharaData.SearchDataPath( _data_name );
                break;
            case GameDataManager.DataType.EventData:
                // A name with an underscore is placed in a subfolder named after its first four
                // characters; for example, "abcd_01" gives "Event/abcd/abcd_01.prefab" and "abcd"
                // gives "Event/abcd.prefab". Substring throws when such a name is shorter than
                // four characters.
                if ( _data_name.IndexOf( '_' ) >= 0 )
                {
                    res_path = "Event/" + _data_name.Substring( 0, 4 ) + "/" + _data_name + ".prefab";
                }
                else
                {
                    res_path = "Event/" + _data_name + ".prefab";
                }
                break;

            case GameDataManager.DataType.MenuData:
                res_path = GameDataManager.MenuData.SearchDataPath( _data_name );
                break;
            default:
                // An unknown type yields null, which LoadResourceRequest turns into a false
                // result.
                res_path = null;
                break;
        }

        return res_path;
    }

    /// <summary>
    /// ロードリクエスト
    /// </summary>
    /// <param name="_name">管理名</param>
    /// <param name="_data_name">エフェクト名</param>
    /// <param name="_group_no">グループ番号</param>
    /// <param name="_type">データ種別</param>
    /// <param name="_cb">ロード完了時に呼ばれるコールバック</param>
    public bool LoadResourceRequest( string _name, string _data_name, int _group_no, GameDataManager.DataType _type, CBLoadResourceComplete _cb = null )
    {
        // The path is resolved before the duplicate check, so an unresolvable data name fails even
        // when the name is already registered.
        string res_path = GetResourcePath( _data_name, _type );

        if ( res_path == null )
        {
            return false;
        }

        //同じリソースが存在していたら参照カウントのみ増やして復帰
        if ( m_dictionary_res.Contains( _name ) )
        {
            // A repeated request starts no load and never calls its own callback; only the first
            // request's callback can run.
            m_dictionary_res[_name].AddGroupNo( _group_no );
            return true;
        }

        // The entry is registered before loading starts, so IsResourceContains is true at once
        // while IsResourceLoad stays false until the coroutine finishes.
        ResourceCtx res_ctx = new ResourceCtx();
        res_ctx.AddGroupNo( _group_no );

        //辞書配列にキーを登録
        m_dictionary_res.Add( _name, res_ctx );

        //コルーチンで実行する
        base.StartCoroutine( this.CoroutineLoadGameObjcet( res_path, _name, _cb ) );

        // True means only that a load was queued or a reference added, not that the prefab is
        // ready.
        return true;
    }

    /// <summary>
    /// リソース参照取得
    /// </summary>
    /// <param name="_name">リソースキー（管理名）</param>
    /// <returns>リソースがロード済み：リソースの参照GameObject、ロード未完了：null</returns>
    public GameObject GetResource( string _name )
    {
        //リソース名がnullの場合はnull
        if ( _name == null )
        {
            return null;
        }

        //リソースが保管されていなければnull
        if ( !m_dictionary_res.Contains( _name ) )
        {
            return null;
        }

        // An entry that exists but is still loading returns null, the same as an unknown name.
        ResourceCtx res = m_dictionary_res[_name];

        //リソースがロード済みか
        if ( !res.loaded_flg )
        {
            return null;
        }

        return( res.resource );
    }

    /// <summary>
    /// リソース（prefab）を元にGameObject作成
    /// </summary>
    /// <param name="_name">リソースキー（管理名）</param>
    /// <param name="_pos">作成位置</param>
    /// <param name="_rot">作成時の回転</param>
    /// <returns>作成したGameObject</returns>
    public GameObject CreateGameObject( string _name, Vector3 _pos = default(Vector3), Quaternion _rot = default(Quaternion) )
    {
        //リソース取得
        GameObject prefab = GetResource( _name );
        //Object.Instantiateはprefabオブジェクト内のTransforml、親子関係の情報を含めて切り離したGameObjectを生成
        GameObject obj = GameObject.Instantiate( prefab, _pos, _rot ) as GameObject;
        // The object is created from the prefab looked up above, which exists only after loading;
        // for unknown or unloaded names GetResource gives null, and Unity's Instantiate rejects a
        // null original.
        return(obj);
    }
        
    /// <summary>
    /// リソース管理名を取得
    /// </summary>
    /// <param name="_res">リソース（プレハブ）</param>
    /// <returns>リソース名（string型）</returns>
    public string GetResourceName( GameObject _res )
    {
        if ( _res == null )
        {
            return string.Empty;
        }

        if ( m_dictionary_res.Count <= 0 )
        {
            return string.Empty;
        }

        string key = string.Empty;

        //ハッシュの数回す
        foreach ( KeyValuePair<string, ResourceCtx> k in m_dictionary_res )
        {
            ResourceCtx res_ctx = k.Value;

            if ( res_ctx.resource != null )
            {
                // Names are compared, not references, so any loaded prefab with the same name
                // matches and the first one found in dictionary order wins; with no match the
                // empty key is returned.
                if ( res_ctx.resource.name == _res.name )
                {
                    return k.Key;
                }
            }
        }
        return key;
    }
										
    /// <summary>
    /// 管理中のリソースが全てロード完了しているかを返す
    /// </summary>
    /// <returns>true:全て完了,false:未完了（リソースなしも含む）</returns>
    public bool IsResourceAllLoad()
    {
        if ( m_dictionary_res.Count <= 0 )
        {
            // An empty manager counts as not loaded, so a caller waiting for all loads keeps
            // waiting until something has been requested.
            return false;
        }

        foreach ( KeyValuePair<string, ResourceCtx> k in m_dictionary_res )
        {
            if ( k.Value.loaded_flg == false )
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// リソース存在チェック
    /// </summary>
    /// <param name="_name">リソースキー（管理名）</param>
    public bool IsResourceContains( string _name )
    {
        //リソースがなかったら終了
        if ( m_dictionary_res.Count <= 0 )
        {
            return false;
        }

        return( m_dictionary_res.Contains( _name ) );
    }

    /// <summary>
    /// リソースロードチェック
    /// </summary>
    /// <param name="_name">リソースキー（管理名）</param>
    /// <returns>true:ロード完了,false:ロード未完(破棄された場合も未完扱い)</returns>
    public bool IsResourceLoad( string _name )
    {
        //リソースがなかったら終了
        if ( m_dictionary_res.Count <= 0 )
        {
            return false;
        }

        //キーが無かったらfalseを返す
        if ( !IsResourceContains( _name ) )
        {
            return false;
        }

        //ロードが完了しているかを返す
        return m_dictionary_res[_name].loaded_flg;
    }

    //----------------------------------------------------
    // 非公開メソッド
    //----------------------------------------------------

    /// <summary>
    /// リソースロードコルーチン（GameObject型）
    /// </summary>
    /// <param name="_path">リソースパス</param>
    /// <param name="_name">リソースキー（管理名）</param>
    private IEnumerator CoroutineLoadGameObjcet( string _path, string _name, CBLoadResourceComplete _cb = null )
    {
        // リソースをロード（スロットルはテストで）
        int hdl = AssetLoader.LoadRequest( _path, null, 10 );

        // リソース取得待ち
        while ( !AssetLoader.IsDone( hdl ) )
        {
            // 一旦１コマ待つ
            yield return null;
        }

        // メモリ変数へ移動
        GameObject res              = AssetLoader.GetAsset<GameObject>( hdl );
        // The entry may have been removed while the load was running; then the asset is not stored
        // and the callback is skipped.
        var res_ctx                 = m_dictionary_res.ContainsKey( _name ) ? m_dictionary_res[_name] : null;
        if ( res_ctx != null )
        {
            res_ctx.resource        = res;
            res_ctx.loaded_flg      = true;
        }

        // リソースマネージャから削除
        AssetLoader.Delete( hdl );

        // コールバックチェック
        if ( res_ctx != null && _cb != null )
        {
            // The callback receives the prefab itself, not an instance.
            _cb( res );
        }
    }
		
	/// <summary>
	/// リソースの削除
	/// </summary>
	/// <param name="_name">リソースキー（管理名）</param>
	/// <param name="_group_id">指定があるグループIDのみ削除を行う（指定なしは-1）</param>
	public void RemoveResource( string _name, int _group_id = -1 )
	{
		//リソースがなかったら終了
		if ( !IsResourceContains( _name ) )
		{
			return;
		}

		//グループID指定なし
		if ( _group_id < 0 )
		{
            ResourceCtx res_ctx = m_dictionary_res[_name];
            if ( res_ctx != null )
            {
                // Each group loses one reference, iterating over a copy because RemoveGroupNo may
                // remove items from the list; for example, groups 1 (count 2) and 3 (count 1)
                // leave group 1 with count 1, so the entry stays.
                ResourceCtx.GroupData[] temp_key = res_ctx.group_no.ToArray();
                foreach ( var group_no in temp_key )
                {
                    res_ctx.RemoveGroupNo( group_no.group_no );
                }

                if ( res_ctx.group_no.Count <= 0 )
                {
                    m_dictionary_res.Remove( _name );
                }
            }
        }
		else
		{
            ResourceCtx res_ctx = m_dictionary_res[_name];
            if ( res_ctx != null )
            {
                // Only one reference for this group is removed; the entry is dropped once no
                // groups remain.
                res_ctx.RemoveGroupNo( _group_id );

                if ( res_ctx.group_no.Count <= 0 )
                {
                    m_dictionary_res.Remove( _name );
                }
            }
        }
	}

    /// <summary>
    /// リソースの完全削除
    /// </summary>
    public void ClearResourceAll()
    {
        // Drops every entry regardless of groups; loads still running then find no entry when they
        // finish and do not store their asset.
        m_dictionary_res.Clear();
    }
    
    /// <summary>
    /// ゲームグループ単位でリソース削除
    /// </summary>
    /// <param name="_group_no">ゲーム時グループID</param>
    public void ClearResourceGroup( int _group_no )
    {
        // Calls the group-aware Clear overload of DictionaryResourceCtx, not the parameterless
        // Dictionary.Clear.
        m_dictionary_res.Clear( _group_no );
    }
}
