/*
 * Builds and refreshes the party's editable character models from character-make and equipment
 * data: it picks a skeleton from sex and body type, loads face and body parts, colours and voice,
 * then weapons and the motions that go with them. Creation and update share one pattern: build a
 * LoadInfo, start part and equipment loads whose completion callbacks set its two flags, then
 * register it so a coroutine on GameManager waits for both flags before running the caller's
 * callback. sm_load_list is the shared registry of those pending loads; ResetLoadInfo marks them
 * all terminated so their coroutines exit without calling back. Motion playback helpers pick
 * between the stand, battle and ride clips by checking which clips the Animation holds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// キャラメイク用ユーティリティクラス
/// </summary>
public class CharaMakeUtility {

    /// <summary>
    /// Tracks one pending character load; LoadCoroutine polls it each frame and runs m_callback
    /// once both load flags are true.
    /// </summary>
    public class LoadInfo
    {
        public EditChara m_edit_chara;
        /// <summary>
        /// Set from the CharaLoader load-end callback, after the material offsets have been
        /// applied.
        /// </summary>
        public bool m_is_body_load;
        /// <summary>
        /// Set from the main-weapon callback, which LoadWeaponModel fires either at once or only
        /// after LoadMotion finishes.
        /// </summary>
        public bool m_is_wep_load;
        public Action m_callback;
        /// <summary>
        /// Set by ResetLoadInfo; makes the waiting coroutine stop and skip the callback.
        /// </summary>
        public bool m_is_term;
    }

    /// <summary>
    /// Chooses how LoadMotion loads motions; CharaMake has no case of its own there and falls into
    /// the switch's default branch.
    /// </summary>
    public enum LoadMode : int
    {
        None = 0,
        Default = 1,
        Fellow = 2,
        CharaMake = 3,
    }

    /// <summary>
    /// Pending loads in registration order; an entry is added by RegistLoadCoroutine and removed
    /// when its coroutine ends or when ResetLoadInfo clears the list.
    /// </summary>
    private static List<LoadInfo> sm_load_list = new List<LoadInfo>();
    public static bool IsCharaLoadingAll
    {
        get { return sm_load_list.Count > 0; }
    }
    /// <summary>
    /// Looks up by the EditChara reference, so it is true while any load registered for that
    /// character is still pending.
    /// </summary>
    public static bool IsCharaLoading( EditChara _edit_chara )
    {
        return sm_load_list.Exists( x => x.m_edit_chara == _edit_chara );
    }
    /// <summary>
    /// Flagging before clearing matters: the running coroutines still hold their LoadInfo, see
    /// m_is_term, leave the loop and skip their callbacks.
    /// </summary>
    public static void ResetLoadInfo()
    {
        foreach( var x in sm_load_list )
        {
            x.m_is_term = true;
        }
        sm_load_list.Clear();
    }

	/// <summary>
    /// MainCharaを更新
    /// </summary>
    public static void UpdateMainChara( CharaMakeParam _param, Action _callback = null, LoadMode _load_mode = LoadMode.Default )
    {
        // A negative chara_idx is clamped to 0, so an index of -1 updates main character 0.
        UpdateMainChara( CharaManager.GetMainChara( (uint)Mathf.Max( _param.chara_idx, 0 ) ), _param, _callback, LoadMode.Default );
    }

	/// <summary>
    /// MainCharaを更新
    /// </summary>
    public static void UpdateMainChara(EditChara _edit_chara, CharaMakeParam _param, Action _callback = null, LoadMode _load_mode = LoadMode.Default)
    {
        // A null character keeps skeleton type None, which never matches a valid target type, so a
        // new character is created instead.
        GDSCharaPartsList.SkeletonType skeleton_type   = GDSCharaPartsList.SkeletonType.None;
        if ( _edit_chara != null ) {
            skeleton_type   = _edit_chara.skeletonType;
        }

        // Builds the target skeleton from the make data's sex and body type, using the same
        // mapping as GetSkeletonType.
        GDSCharaPartsList.SkeletonType def_skeleton_type    = GetSkeletonType( (GDSCharaMake.SexType)_param.make_data.m_sex_type, (GDSCharaMake.BodyType)_param.make_data.m_body_type );
        // A changed skeleton cannot be reused, so a whole new character is built and re-registered
        // at the clamped index. For example, with no existing character and chara_idx -1 the name
        // becomes "MainChara00" and slot 0 is replaced.
        if (skeleton_type != def_skeleton_type) {
            string name = (_edit_chara != null)?_edit_chara.name:"MainChara"+Mathf.Max(_param.chara_idx, 0).ToString("d2");
            _edit_chara = CreateChara(name, _param, _callback, _load_mode);
            CharaManager.SetMainChara((uint)Mathf.Max(_param.chara_idx, 0), _edit_chara);
        }
        else if (_edit_chara != null)
        {
            // Same skeleton: parts and equipment are updated in place, and this info collects the
            // two completion flags before the callback runs.
            var info = new LoadInfo
            {
                m_edit_chara = _edit_chara,
                m_callback   = _callback,
            };

            //パーツの設定.
            UpdateCharaParts(_edit_chara, _param.make_data);
            //装備品の設定.
            UpdateCharaEquip(_edit_chara, _param.equip_slot, _param.job, _param.is_helm_hide, () => { info.m_is_wep_load = true; }, _load_mode, _param.is_mot_btl );

            // With no loader the body flag is never set, so the coroutine keeps waiting until the
            // character is destroyed or ResetLoadInfo runs.
            CharaLoader loader  = CharaLoader.GetLoader( _edit_chara.gameObject );
            if ( loader != null ) {
                loader.AddFuncLoadEnd( (x,y) => {
                                //マテリアルアニメ設定
                                UpdateMaterialAnime( _edit_chara, _param.make_data );
                                info.m_is_body_load = true;
                            } );
            }

            RegistLoadCoroutine(info);
        }
    }
    
    /// <summary>
    /// Registration must come after the load calls are issued, since the coroutine is what
    /// eventually fires the caller's callback.
    /// </summary>
    private static void RegistLoadCoroutine( LoadInfo _info )
    {
        sm_load_list.Add( _info );
        GameManager.Instance.StartCoroutine(LoadCoroutine(_info));
    }
    
    // コルーチン
    private static IEnumerator LoadCoroutine(LoadInfo _info)
    {
        // キャラが生成されており、ロードが完了していない状態ならrun.
        while ( _info.m_edit_chara && !_info.m_is_term  )
        {
            // Yields before checking, so even when both flags are already set the callback runs
            // one frame later at the earliest.
            yield return null;
            if( _info.m_is_body_load == false ) { continue; }
            if( _info.m_is_wep_load == false ) { continue; }
            break;
        }

        //キャラがロードを待たずに削除された時は実行しない.
        if ( _info.m_edit_chara && !_info.m_is_term && _info.m_callback != null )
        {
            _info.m_callback();
        }
        
        // Guards against ResetLoadInfo having already cleared the list.
        if ( sm_load_list.Exists( x => x == _info ) ) {
            sm_load_list.Remove( _info );
        }
    }

	/// <summary>
    /// EditChara生成
    /// </summary>
    public static EditChara CreateChara(string _obj_name, GDDCharaStatus _status, Action _callback = null, LoadMode _mode = LoadMode.Default)
    {
        // Passes index -1, so the status-based parameters carry no party slot index.
        return CreateChara(_obj_name, CharaMakeParam.CreateByCharaStatus(_status, -1), _callback, _mode);
    }

	/// <summary>
    /// EditChara生成
    /// </summary>
    public static EditChara CreateChara(string _name, CharaMakeParam _param, Action _callback = null, LoadMode _mode = LoadMode.Default)
    {
        // スケルトン作る  //次のロードに進むのを止めているコルーチンで完了を判断しているので必ずコールバックする.
        EditChara edit_chara = CreateSkeleton( _name, _param.make_data, null );

        // The skeleton callback is null here; completion is tracked through this info and
        // LoadCoroutine instead.
        var info = new LoadInfo
        {
            m_edit_chara = edit_chara,
            m_callback = _callback,
        };

        //装備品の設定.
        UpdateCharaParts(edit_chara, _param.make_data);
        // Face parts are queued before equipment, so the body loader's end callback follows both
        // sets of part loads.
        UpdateCharaEquip(edit_chara, _param.equip_slot, _param.job, _param.is_helm_hide, () => { info.m_is_wep_load = true; }, _mode, _param.is_mot_btl );

        CharaLoader loader  = CharaLoader.GetLoader( edit_chara.gameObject );
        if ( loader != null ) {
            loader.AddFuncLoadEnd( (x,y) => {
                            //マテリアルアニメ設定
                            UpdateMaterialAnime( edit_chara, _param.make_data );
                            info.m_is_body_load = true;
                        } );
        }
        RegistLoadCoroutine( info );

        return edit_chara;
    }

	/// <summary>
    /// メインキャラを生成
    /// </summary>
    public static EditChara CreateMainChara( uint _idx, Action _callback = null, LoadMode _mode = LoadMode.Default )
    {
        // キャラ情報作成
        EditChara edit_chara    = CharaManager.GetMainChara( _idx );
	    // Status is read from PartyStatus by the same index, so _idx must be inside the party
	    // list.
	    GDDCharaStatus status   = PlayDataManager.PlayerData.PartyStatus[(int)_idx];

        if( edit_chara != null )
        {
            // Existing character: refreshed in place, or rebuilt by UpdateMainChara if its
            // skeleton no longer fits.
            UpdateMainChara( edit_chara, CharaMakeParam.CreateByCharaStatus( status, (int)_idx ), _callback, _mode );
        }
        else
        {
            // Clears the slot first so no stale entry stays registered while the replacement is
            // built.
            CharaManager.SetMainChara( _idx, null );    // 登録を消す

            // キャラ作る
            edit_chara  = CreateChara("MainChara"+_idx.ToString("d2"), CharaMakeParam.CreateByCharaStatus(status, -1), _callback, _mode);
            CharaManager.SetMainChara( _idx, edit_chara );
        }
        return edit_chara;
    }

    /// <summary>
    /// MainCharaを取得
    /// </summary>
    public static EditChara GetMainChara( uint _idx, Action _callback = null )
    {
        // Unlike CreateMainChara, an existing character is reused without reapplying status data.
        EditChara edit_chara    = CharaManager.GetMainChara( _idx );

        if( edit_chara != null )
        {
            edit_chara.gameObject.SetActive( true );

            // The callback runs synchronously here, but only after load completion when a new
            // character has to be built.
            if( _callback != null ) { _callback(); }
        }
        else
        {
            CharaManager.SetMainChara( _idx, null );    // 登録を消す

            // キャラ情報作成
	        GDDCharaStatus status   = PlayDataManager.PlayerData.PartyStatus[(int)_idx];
            // Slot 0 loads motions in Default mode and every other slot in Fellow mode.
            edit_chara  = CreateChara("MainChara"+_idx.ToString("d2"), CharaMakeParam.CreateByCharaStatus(status, (int)_idx), _callback, (_idx == 0)?LoadMode.Default:LoadMode.Fellow );
            CharaManager.SetMainChara( _idx, edit_chara );
        }

        return edit_chara;
    }

	/// <summary>
    /// 装備品更新
    /// </summary>
    private static void UpdateCharaEquip(EditChara _edit_chara, uint[] _equip_slot, GameDataCommon.JOB _job_id, bool _is_hide_helm, Action _callback = null, LoadMode _mode = LoadMode.Default, bool _is_mot_btl = true )
    {
        // Reads equip_slot indices 0, 1 and 3 to 10, so a non-null array must hold at least 11
        // entries or indexing throws.
        if (_edit_chara == null || _equip_slot == null) { return; }

        // Slot 0 is the main weapon and slot 1 the sub weapon; only the main weapon's completion
        // reaches _callback.
        SetupWeapon(_edit_chara, _equip_slot[0], _equip_slot[1], _job_id, _callback, _mode, _is_mot_btl );
        if ( _is_hide_helm ) {
            // Item id 0 makes SetupBody load the empty model for the head, which for Head is an
            // empty string.
            SetupBody(_edit_chara, EditChara.Parts.Head, 0, _job_id);
        }
        else {
            SetupBody(_edit_chara, EditChara.Parts.Head, _equip_slot[3], _job_id);
        }

        //体装備がフルスーツの場合は頭に続く部位を全て書き換える.
        GDSItemConfig.EquipInfo armor = GameDataManager.ItemConfig.SearchEquip( _equip_slot[4], GameDataCommon.JOB.NONE );
        if(armor != null && armor.item_type == (uint)GDSItemConfig.TYPE.BODYSET)
        {
            // A BODYSET item also supplies the leg model from slot 4, while arm, foot and
            // accessories still come from their own slots.
            SetupBody(_edit_chara, EditChara.Parts.Body, _equip_slot[4], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Leg, _equip_slot[4], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Arm, _equip_slot[6], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Foot, _equip_slot[7], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Accessory1, _equip_slot[8], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Accessory2, _equip_slot[9], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Accessory3, _equip_slot[10], _job_id);
        }
        else if(armor != null && armor.item_type == (uint)GDSItemConfig.TYPE.NECK_UNDER)
        {
            // A NECK_UNDER item supplies body, leg, arm and foot from slot 4; only the accessories
            // keep their own slots.
            SetupBody(_edit_chara, EditChara.Parts.Body, _equip_slot[4], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Leg, _equip_slot[4], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Arm, _equip_slot[4], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Foot, _equip_slot[4], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Accessory1, _equip_slot[8], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Accessory2, _equip_slot[9], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Accessory3, _equip_slot[10], _job_id);
        }
        else
        {
            // Normal armour: each part takes its own slot, 4 through 10 in order.
            SetupBody(_edit_chara, EditChara.Parts.Body, _equip_slot[4], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Leg, _equip_slot[5], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Arm, _equip_slot[6], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Foot, _equip_slot[7], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Accessory1, _equip_slot[8], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Accessory2, _equip_slot[9], _job_id);
            SetupBody(_edit_chara, EditChara.Parts.Accessory3, _equip_slot[10], _job_id);
        }
    }

    /// <summary>
    /// キャラスケルトン 作成
    /// キャラメイク生成後にキャラを変更するような画面は新しいスケルトンを生成しなおす必要が有る。
    /// ※スケルトン変更するときはメッシュも生成し直したほうがいいかも？
    /// </summary>
    public static void CreateSkeleton(ref EditChara _edit_chara, CharaMakeData _make_data)
    {
        // スケルトン生成
        GDSCharaPartsList.SkeletonType skeleton_type    = GetSkeletonType((GDSCharaMake.SexType)_make_data.m_sex_type, (GDSCharaMake.BodyType)_make_data.m_body_type);

        // Only a changed skeleton replaces the reference; otherwise the passed character is left
        // as is.
        if (_edit_chara.skeletonType != skeleton_type)
        {
            _edit_chara = CreateSkeleton(_edit_chara.name, _make_data);
        }
    }

    public static EditChara CreateSkeleton( string _name, CharaMakeData _make_data, Action _callback = null )
    {
        // スケルトン生成
        GDSCharaPartsList.SkeletonType skeleton_type = GetSkeletonType( (GDSCharaMake.SexType)_make_data.m_sex_type, (GDSCharaMake.BodyType)_make_data.m_body_type );

	    // The caller's callback is forwarded through the base-creation load callback, so it fires
	    // when CharaManager finishes building the base object.
	    GameObject obj	= CharaManager.CreateEditCharaBase( _name, skeleton_type, ( x, y ) => {
            if ( _callback != null ) { _callback(); }
        } );
        return obj.GetComponent<EditChara>();
    }

	/// <summary>
    /// 武器設定
    /// </summary>
    public static void SetupWeapon(EditChara _edit_chara, uint _main_item_id, uint _sub_item_id, GameDataCommon.JOB _job_id, Action _callback = null, LoadMode _mode = LoadMode.Default, bool _is_mot_btl = true )
    {
	    //メイン武器の設定
	    GDSItemConfig item_config			= GameDataManager.ItemConfig;
	    // Both lookups use the job; an unfound item yields an empty model id, which
	    // LoadWeaponModel treats as unequipped.
	    GDSItemConfig.EquipInfo main_equip	= item_config.SearchEquip(_main_item_id, _job_id);
	    GDSItemConfig.EquipInfo sub_equip	= item_config.SearchEquip(_sub_item_id, _job_id);
        string main_model_id                = (main_equip != null) ? main_equip.model_id : string.Empty;
        string sub_model_id                 = (sub_equip != null) ? sub_equip.model_id : string.Empty;

	    LoadWeaponModel(_edit_chara, main_model_id, true, _callback, _mode, _is_mot_btl );
        LoadWeaponModel(_edit_chara, sub_model_id, false, _callback: null, _mode: _mode, _is_mot_btl: _is_mot_btl );   // サブはコールバック呼ばない
    }

    /// <summary>
    /// Called from the body loader's end callback, so the offsets are applied once the face parts
    /// have loaded.
    /// </summary>
    public static void UpdateMaterialAnime(EditChara _edit_chara, CharaMakeData _make_data)
    {
	    //眉と目の位置オフセットの設定
	    _edit_chara.SetOffsetEyeBrow(_make_data.BrowOffsetX, _make_data.BrowOffsetY);
        _edit_chara.SetOffsetEye(_make_data.EyeOffsetX, _make_data.EyeOffsetY);
    }

	/// <summary>
    /// 空搭乗のモデルID
    /// </summary>
    public static string GetEmptyModelId( EditChara.Parts _type )
    {
        // Head and the accessory slots load no model when empty; every other part falls back to
        // the fixed default body model id below.
        if( _type == EditChara.Parts.Head ||
            _type == EditChara.Parts.Accessory1 ||
            _type == EditChara.Parts.Accessory2 ||
            _type == EditChara.Parts.Accessory3 ||
            _type == EditChara.Parts.Accessory4 )
        {
            return string.Empty;
        }

        return "cb0010";
    }

    /// <summary>
    /// キャラパーツのロード & 装着
    /// </summary>
    public static void SetupBody( EditChara _edit_chara, EditChara.Parts _parts, uint _item_id, GameDataCommon.JOB _job_id )
    {
        // A nonzero id that is not found, or has no model id, leaves this empty, so the part is
        // loaded with an empty id rather than the default body model.
        string model_id = string.Empty;
        if (_item_id != 0)
        {
            GDSItemConfig.EquipInfo info    = GameDataManager.ItemConfig.SearchEquip(_item_id, _job_id);
            if (info != null && !string.IsNullOrEmpty(info.model_id)) {
                model_id    = info.model_id;
            }
        }
        else
        {
            model_id    = GetEmptyModelId( _parts );
        }
        LoadBodyModel(_edit_chara, _parts, model_id);
    }

	/// <summary>
	/// 武器モデルのロード
	/// </summary>
	private static void LoadWeaponModel(EditChara _edit_chara, string _model_id, bool _is_main_model, Action _callback = null, LoadMode _mode = LoadMode.Default, bool _is_mot_btl = true )
	{
		// 更新前のモデルID取得
		string prev_model_id	= null;
		// The previous id is the current weapon object's name, so the skip check below relies on
		// the loaded object being named after its model id.
		if(_is_main_model && _edit_chara.wepObj != null)
		{
			prev_model_id	= _edit_chara.wepObj.name;
		}
		else if(!_is_main_model && _edit_chara.wepObj2 != null)
		{
			prev_model_id	= _edit_chara.wepObj2.name;
		}

		//モデルIDがない場合は武器を外しているという事なのでnullにする.
		if (string.IsNullOrEmpty(_model_id)) {
			_model_id	= null;
		}

        // モデルIDが同じだったら何もしないでコールバック.
        if ( prev_model_id == _model_id ) {
            if ( _callback != null ) { _callback(); }
            return;
        }

		//今は武器を装備しているが、更新するモデルIDが無い場合は武器を括っているという事.
		else if(!string.IsNullOrEmpty(prev_model_id) && string.IsNullOrEmpty(_model_id))
		{
			//武器を装備しているが、モデルIDが無いと言う事は武器を外しているという事なので、武器を括った状態にしておく.
			if (_is_main_model) {
                // The main slot is cleared under its current category; the sub slot is always
                // cleared as a shield.
                CharaManager.ChangeWeapon(_edit_chara, _edit_chara.wepCategory, null, true);
			}
			else {
				CharaManager.ChangeWeapon(_edit_chara, CharaManager.WeaponCategory.Shield, null, true);
			}
            if ( _callback != null ) { _callback(); }
			return;
		}
		//何も装備していない場合は何もしない.
		else if (string.IsNullOrEmpty(_model_id))
		{
            if ( _callback != null ) { _callback(); }
			return;
		}

	    //装備モデル名の定数からWeaponCategoryを逆に割り出して、武器を変更.
	    CharaManager.WeaponCategory category	= CharaManager.WeaponCategory.None;

	    //メインモデルならメイン武器も変更する.
	    if(_is_main_model)
	    {
			// For the main weapon the callback goes to LoadMotion, so completion is reported only
			// after the motion loads, not after the model.
			LoadMotion(_edit_chara, _model_id, _callback, _mode, _is_mot_btl );
	    }

	    //モデルのロード.
	    GameObject model_obj	= null;
	    // Without a data path model_obj stays null, and ChangeWeapon below is called with a null
	    // model.
	    string path	= GameDataManager.CharaData.SearchDataPath(_model_id);
	    if (!string.IsNullOrEmpty(path)) {
            model_obj   = CharaManager.LoadChara(_model_id, path);
	    }

	    if (!string.IsNullOrEmpty(_model_id)) {
		    category	= CharaManager.GetWeaponCategory(_model_id);
	    }

	    //更新するのがメインかつそれが盾だったら盾を解除する
	    if(_is_main_model)
	    {
	        // Any main weapon other than Sword or Staff detaches the shield, for example a
	        // two-handed category that does not fit with one.
	        if (category != CharaManager.WeaponCategory.Sword && category != CharaManager.WeaponCategory.Staff)
	        {
			    //盾を解除するために空string入れる.
			    var attach_name	= CharaManager.GetWeaponAttachName(_edit_chara, CharaManager.WeaponCategory.Shield, _is_mot_btl);
		        _edit_chara.UpdateWeapon(null, CharaManager.WeaponCategory.Shield, attach_name, 1);
	        }
        }
        else
        {
	        //サブ武器が盾以外だったら何もしない.
	        if(category != CharaManager.WeaponCategory.Shield)
	        {
		        // A sub item that is not a shield is neither attached nor passed to ChangeWeapon.
		        return;
	        }
        }
	    CharaManager.ChangeWeapon(_edit_chara, category, model_obj);
    }

    /// <summary>
    /// モーションのロード
    /// </summary>
    public static void LoadMotion(EditChara _edit_chara, string _model_id, Action _callback = null, LoadMode _mode = LoadMode.Default, bool _is_mot_btl = true, bool _is_player = true )
    {
        // モーション再生
        Action<bool> run_mot    = (b) => {
            if (!IsExistExtMotion(_edit_chara)) {
                PlayBattleMotion(_edit_chara);
            }
            else if(b) {
                PlayBattleMotion(_edit_chara);
            }
            else {
                PlayStandMotion(_edit_chara);
            }
        };

    	//モデルIDからモーションを特定.
	    CharaManager.WeaponCategory category	= CharaManager.WeaponCategory.None;
	    if (!string.IsNullOrEmpty(_model_id)) {
		    category	= CharaManager.GetWeaponCategory(_model_id);
	    }

	    //拡張モーションが再生中かどうかを保持しておく.
	    bool is_ext_play	= IsPlayingExtMotion(_edit_chara);

	    //拡張モーションのキリが悪い所で切り替えると体が表示されなくなるのでキリのいい所でstop.
	    if(_edit_chara != null && _edit_chara.animation != null)
	    {
		    _edit_chara.animation.Stop();
	    }

        // モーション参照先を指定するモードなら参照先IDを変更して、モーションを読みなおす.
        switch ( _mode ) {
        case LoadMode.None:    // 何もしない
            // No motion is loaded, but the callback is still deferred through a coroutine, so it
            // never runs synchronously inside this call.
            GameManager.Instance.StartCoroutine(Common.Enumerator.DelayCall(() => {
                if ( _callback != null ) { _callback(); }
            }, 0.0001f));
            break;
        case LoadMode.Default:
            // The two passes load the base id 0u and the weapon category in opposite order
            // depending on whether the "std010" clip was playing; run_mot plays after each pass
            // and the callback only after the second.
            if( is_ext_play == true )
            {
                // メインキャラもサブキャラも拡張モーション再生中だったら、
                // サブキャラのほうは基本モーション指定直して再生（メインが拡張モーションで再生するから）
	            CharaManager.LoadCharaMotion(_edit_chara, 0u, false, ( x, y ) => {
                    run_mot(_is_mot_btl);

                    CharaManager.LoadCharaMotion(_edit_chara, category, true, ( z, w ) => {
                        run_mot(_is_mot_btl);
                        if( _callback != null )
                        {
                            _callback();
                        }
                    });
                });
            }
            else
            {
                // メインもサブも拡張モーションじゃなかったら、メインキャラの武器に拡張指定再生
	            CharaManager.LoadCharaMotion(_edit_chara, category, false, ( x, y ) => {
                    run_mot(_is_mot_btl);

                    CharaManager.LoadCharaMotion(_edit_chara, 0u, true, ( z, w ) => {
                        run_mot(_is_mot_btl);
                        if( _callback != null )
                        {
                            _callback();
                        }
                    });
                });
            }
            break;
        // Fellow characters take a single load of the weapon category with the flag set, then the
        // callback.
        case LoadMode.Fellow:  // 同行者
	        // サブカテゴリは基本モーションで、サブカテゴリのみ武器を拡張指定
	        CharaManager.LoadCharaMotion(_edit_chara, category, true, ( x, y ) => {
                run_mot(_is_mot_btl);

                if( _callback != null )
                {
                    _callback();
                }
            });
            break;
        default:
            // スペシャルの時は両方拡張武器モーションに指定
        	CharaManager.LoadCharaMotion(_edit_chara, CharaManager.GetWeaponMotId(category) + 1, false, ( x, y ) => {
                run_mot(_is_mot_btl);

                if( _callback != null )
                {
                    _callback();
                }
            });
            break;
        }
    }
    
    /// <summary>
    /// 武器IDから対応するモーションIDの取得
    /// </summary>
    public static uint GetExtMotionID( LoadMode _mode = LoadMode.Default, uint _item_id = 0 ) {

        // Stays 0 when the item is not found; otherwise it is the category's motion id plus one,
        // e.g. a motion id of 5 gives 6.
        uint mot_id         = 0;

        GDSItemConfig.EquipInfo info    = GameDataManager.ItemConfig.SearchEquip(_item_id, GameDataCommon.JOB.NONE);
        if (info != null)
        {
           CharaManager.WeaponCategory cat  = CharaManager.GetWeaponCategory(info.model_id);
           mot_id   = CharaManager.GetWeaponMotId(cat) + 1;
        }

        return mot_id;
    }
    
    /// <summary>
    /// スケルトン & モーションIDから拡張モーションパスを取得
    /// </summary>
    public static string GetExtMotionPath( GDSCharaPartsList.SkeletonType _ske, uint _mot_id ) {
        
        // The returned path must contain a '.' after its last '/', since a -1 from
        // LastIndexOf('.') makes Substring throw.
        string full_path    = CharaManager.GetCharaMotPath(_ske, _mot_id);

		//モーションパスから拡張子を除くモーション名を取得する.
        string full_name    = (full_path.LastIndexOf('/') > 0) ? full_path.Substring(full_path.LastIndexOf('/') + 1) : full_path;

        //モーションのパスからモーション名を切り出す.
		return full_name.Substring(0, full_name.LastIndexOf('.'));
    }
    
    /// <summary>
    /// 拡張モーションが存在するか確認
    /// </summary>
    public static bool IsExistExtMotion( EditChara _edit_chara )
    {
        if( _edit_chara == null || _edit_chara.animation == null )
        {
            return false;
        }

        // Existence of the "std010" clip in the Animation is what the motion code treats as having
        // extended motions loaded.
        return _edit_chara.animation["std010"] != null;
    }
    
    /// <summary>
    /// 拡張モーションが再生中か確認
    /// </summary>
    public static bool IsPlayingExtMotion( EditChara _edit_chara )
    {
        if (!IsExistExtMotion(_edit_chara)) {
            return false;
        }

        // アニメーション再生
        return _edit_chara.animation.IsPlaying("std010");
    }
    
	// キャラ停止モーション再生
    public static void PlayStandMotion( EditChara _edit_chara, float _fade = 0.0f )
	{
        // NULLチェック
        if (_edit_chara == null || _edit_chara.animation == null || _edit_chara.animation["std010"] == null)
        {
            return;
        }

        // 武器アタッチ位置変更
        CharaManager.ChangeWeaponAttach(_edit_chara, false);

        // アニメーション再生
		_edit_chara.animation.CrossFade("std010", _fade);
	}

	// キャラ戦闘モーション再生
	public static void PlayBattleMotion(EditChara _edit_chara, float _fade = 0.0f )
	{
        // NULLチェック
        if (_edit_chara == null || _edit_chara.animation == null || _edit_chara.animation["std100"] == null)
        {
            return;
        }

        // 武器アタッチ位置変更
        CharaManager.ChangeWeaponAttach(_edit_chara, true);

        // アニメーション再生
		_edit_chara.animation.CrossFade("std100", _fade);
	}

    // 騎乗モーション再生（戦闘モーション再生）
	public static void PlayRideMotion(EditChara _edit_chara, float _fade = 0.0f )
	{
        // NULLチェック
        if (_edit_chara == null || _edit_chara.animation == null || _edit_chara.animation["rid100"] == null)
        {
            return;
        }

        // 武器アタッチ位置変更
        CharaManager.ChangeWeaponAttach(_edit_chara, false);

        // アニメーション再生
		_edit_chara.animation.CrossFade("rid100", _fade);
	}

	/// <summary>
	/// 体モデルのロードキャラIDがNULLの場合は空のモデルをロードする.
	/// </summary>
	public static void LoadBodyModel(EditChara _edit_chara, EditChara.Parts _parts, string _model_id)
	{
	    // Indexes parts by the enum value, so _parts must be within the character's parts array.
	    CharaParts parts    = _edit_chara.parts[(int)_parts];
		// Skips the load when the slot already holds this model name, so calling again with the
		// same id costs nothing.
		if (parts == null || parts.partsName != _model_id)
		{
            CharaManager.LoadCharaParts(_edit_chara, _parts, _model_id);
		}
	}
    
    /// <summary>
    /// アイテムの装備 & 拡張モーションのロード＆損着
    /// </summary>
    public static string LoadExtMot( EditChara _edit_chara, uint _item_id, GameDataCommon.JOB _job_id, 
                                bool _is_btl = true, Action _callback = null ) {
        
        string full_name    = string.Empty;
        uint mot_id         = 0;

        // Unlike GetExtMotionID this uses the given job, and the path comes from the character's
        // own skeleton type.
        GDSItemConfig.EquipInfo info    = GameDataManager.ItemConfig.SearchEquip(_item_id, _job_id);
        if (info != null)
        {
           CharaManager.WeaponCategory cat  = CharaManager.GetWeaponCategory(info.model_id);
           mot_id   = CharaManager.GetWeaponMotId(cat) + 1;
        }

        // The name is derived the same way as in GetExtMotionPath and is returned straight away,
        // before the motion load finishes.
        string full_path    = CharaManager.GetCharaMotPath(_edit_chara.skeletonType, mot_id);

		//モーションパスから拡張子を除くモーション名を取得する.
        string full_name2   = (full_path.LastIndexOf('/') > 0) ? full_path.Substring(full_path.LastIndexOf('/') + 1) : full_path;

        //モーションのパスからモーション名を切り出す.
		full_name = full_name2.Substring(0, full_name2.LastIndexOf('.'));

        // Runs after the motion loads: plays battle or stand, sets the attach point to match, then
        // calls back.
        Action<GameObject, bool> call   = (g,b) => {
            if (_is_btl) {
                PlayBattleMotion( _edit_chara );
            }
            else {
                PlayStandMotion( _edit_chara );
            }

            //私服武器できていないときは武器をつける必要があるから.
	        CharaManager.ChangeWeaponAttach(_edit_chara, _is_btl);
    
            if ( _callback != null ) { _callback(); }
        };

        CharaManager.LoadCharaMotion(_edit_chara, mot_id, true, call );
        return full_name;
    }
    
    /// <summary>
    /// 拡張モーションの削除
    /// </summary>
    public static void DeleteExtMot(EditChara _edit_chara, uint _item_id)
    {
        
        string full_name    = string.Empty;
        uint mot_id         = 0;

        // Looks up with JOB.NONE, so the derived name matches LoadExtMot only when the job does
        // not change the item's model id.
        GDSItemConfig.EquipInfo info    = GameDataManager.ItemConfig.SearchEquip(_item_id, GameDataCommon.JOB.NONE);
        if (info != null)
        {
            CharaManager.WeaponCategory cat     = CharaManager.GetWeaponCategory(info.model_id);
            mot_id  = CharaManager.GetWeaponMotId(cat) + 1;
        }

        string full_path    = CharaManager.GetCharaMotPath(_edit_chara.skeletonType, mot_id);

		//モーションパスから拡張子を除くモーション名を取得する.
        string full_name2   = (full_path.LastIndexOf('/') > 0) ? full_path.Substring(full_path.LastIndexOf('/') + 1) : full_path;

        //モーションのパスからモーション名を切り出す.
		full_name = full_name2.Substring(0, full_name2.LastIndexOf('.'));

        // The name is the file name without directory or extension, derived from the skeleton's
        // motion path.
        CharaManager.DeleteCharaMotion(_edit_chara, full_name);
    }

    /// <summary>
    /// スケルトンタイプの取得
    /// </summary>
    public static GDSCharaPartsList.SkeletonType GetSkeletonType(GDSCharaMake.SexType _sex_type, GDSCharaMake.BodyType _body_type)
    {
        // Any sex or body type outside the three listed cases yields None, which UpdateMainChara
        // treats as a mismatch.
        GDSCharaPartsList.SkeletonType type = GDSCharaPartsList.SkeletonType.None;
        if (_sex_type == GDSCharaMake.SexType.MAN)
        {
            switch (_body_type)
            {
            case GDSCharaMake.BodyType.LARGE:
                type = GDSCharaPartsList.SkeletonType.MachoMan;
                break;
            case GDSCharaMake.BodyType.NORMAL:
                type = GDSCharaPartsList.SkeletonType.NormalMan;
                break;
            case GDSCharaMake.BodyType.SMALL:
                type = GDSCharaPartsList.SkeletonType.ChildMan;
                break;
            }
        }
        else if (_sex_type == GDSCharaMake.SexType.WOMAN)
        {
            switch (_body_type)
            {
            case GDSCharaMake.BodyType.LARGE:
                type = GDSCharaPartsList.SkeletonType.MachoWoman;
                break;
            case GDSCharaMake.BodyType.NORMAL:
                type = GDSCharaPartsList.SkeletonType.NormalWoman;
                break;
            case GDSCharaMake.BodyType.SMALL:
                type = GDSCharaPartsList.SkeletonType.ChildWoman;
                break;
            }
        }

        return type;
    }

    /// <summary>
	/// 装備パーツ更新
	/// </summary>
	public static void UpdateCharaParts(EditChara _edit_chara, CharaMakeData _make_data)
	{
        //各パーツの設定.
		UpdateCharaParts(_edit_chara, EditChara.Parts.Hair, _make_data.HairModelId);
		// Each part goes through the three-argument overload, which loads only when the model name
		// differs.
		UpdateCharaParts(_edit_chara, EditChara.Parts.Face, _make_data.OutlineModelId);
		UpdateCharaParts(_edit_chara, EditChara.Parts.Brow, _make_data.BrowModelId);
		UpdateCharaParts(_edit_chara, EditChara.Parts.Eye, _make_data.EyeModelId);
		UpdateCharaParts(_edit_chara, EditChara.Parts.Mouth, _make_data.MouthModelId);
		UpdateCharaParts(_edit_chara, EditChara.Parts.FaceExt1, _make_data.SpecialModelId);

        //カラーの設定.
		UpdateCharaColor(_edit_chara, GDSCharaMake.ColorType.SKIN, _make_data.SkinColor);
		// Hair colour is also applied to the brow and FaceExt1 parts.
		UpdateCharaColor(_edit_chara, GDSCharaMake.ColorType.HAIR, _make_data.HairColor);
		UpdateCharaColor(_edit_chara, GDSCharaMake.ColorType.EYE, _make_data.EyeColor);
        // A lip colour with zero alpha counts as unset, and the mouth takes the skin colour
        // instead.
        if ( _make_data.LipColor.a == 0 ) {
            UpdateCharaColor( _edit_chara, GDSCharaMake.ColorType.MOUTH, _make_data.SkinColor );
        }
        else {
            UpdateCharaColor(_edit_chara, GDSCharaMake.ColorType.MOUTH, _make_data.LipColor);
        }

        //ボイスの設定.
		UpdateVoice(_edit_chara, _make_data.VoiceID);
    }
    
    ///
    /// @brief  キャラパーツ更新(LoadEndで比較に使う)
    static public void UpdateCharaParts( EditChara _edit_chara, EditChara.Parts _parts, string _model_id )
    {
        CharaParts parts    = _edit_chara.parts[(int)_parts];
        // Same skip rule as LoadBodyModel, with a log line showing "Empty" for an empty id.
        if ( parts == null || parts.partsName != _model_id ) {
        	Log.PrintChara("LoadCharaParts[" + _parts + "] => " + (string.IsNullOrEmpty(_model_id) ? "Empty" : _model_id));
            CharaManager.LoadCharaParts( _edit_chara, _parts, _model_id );
        }
    }

	/// <summary>
    /// モデルID更新
    /// </summary>
    public static void UpdateCharaModel(EditChara _edit_chara, EditChara.Parts _parts, GDSItemConfig.EquipInfo _equip_info)
    {
        // A null equip info leaves the part untouched rather than clearing it.
        if (_equip_info != null) {
            UpdateCharaModel(_edit_chara, _parts, _equip_info.model_id);
        }
    }
    
    /// <summary>
    /// モデルID更新
    /// </summary>
    public static void UpdateCharaModel(EditChara _edit_chara, EditChara.Parts _parts, string _model_id)
    {
	    CharaParts parts	= _edit_chara.parts[(int)_parts];
	    if (parts == null || parts.partsName != _model_id)
	    {
		    CharaManager.LoadCharaParts(_edit_chara, _parts, _model_id);
	    }
    }

	/// <summary>
	/// カラー更新
	/// </summary>
	public static void UpdateCharaColor(EditChara _edit_chara, GDSCharaMake.ColorType _type, Color32 _color)
	{
		switch (_type)
		{
		case GDSCharaMake.ColorType.SKIN:
			// Skin colour is stored and then applied to the whole character with the parameterless
			// UpdateColor.
			_edit_chara.SetSkinColor(_color);
			_edit_chara.UpdateColor();
			break;
		case GDSCharaMake.ColorType.HAIR:
			_edit_chara.SetColor(EditChara.Parts.Hair, _color, _color);
			_edit_chara.SetColor(EditChara.Parts.Brow, _color, _color);
			_edit_chara.SetColor(EditChara.Parts.FaceExt1, _color, _color);
			_edit_chara.UpdateColor(EditChara.Parts.Hair);
			_edit_chara.UpdateColor(EditChara.Parts.Brow);
			_edit_chara.UpdateColor(EditChara.Parts.FaceExt1);
			break;
		case GDSCharaMake.ColorType.EYE:
			_edit_chara.SetColor(EditChara.Parts.Eye, _color, _color);
			_edit_chara.UpdateColor(EditChara.Parts.Eye);
			break;
		case GDSCharaMake.ColorType.MOUTH:
			_edit_chara.SetColor(EditChara.Parts.Mouth, _color, _color);
			_edit_chara.UpdateColor(EditChara.Parts.Mouth);
			break;
		}
	}

	/// <summary>
	/// ボイス更新
	/// </summary>
	public static void UpdateVoice(EditChara _edit_chara, uint _voice_id)
	{
	    //前回と違うボイスなら更新.
        GDSCharaMake.VoiceInfo voice_info	= GameDataManager.CharaMake.SearchVoiceInfo(_voice_id);
		if (voice_info != null)
		{
            // Skips the reload only when both the sex of the character's skeleton and its current
            // voice number match the entry.
            if (GetSexTypeFromSkeleton(_edit_chara.skeletonType) == voice_info.Sex && _edit_chara.VoiceIndex == voice_info.m_voice_no) {
				return;
			}

            CharaManager.LoadCharaVoice(_edit_chara, voice_info.m_voice_no );
		}
	    //存在しないボイスIDかボイスが設定されていない場合は初期化する.
		else
		{
            // An unknown or unset voice id resets the voice set to index 0 with no sound set.
            _edit_chara.ChangeVoiceSoundSet( 0, null );
		}
	}

    /// <summary>
    /// 性別種別から性別タイプを取得
    /// </summary>
    public static GameDataCommon.GENDER GetGender(GDSCharaMake.SexType _sex_type)
    {
        // Sex types other than MAN and WOMAN map to GENDER.NONE.
        switch (_sex_type)
        {
        case GDSCharaMake.SexType.MAN:
            return GameDataCommon.GENDER.MALE;
        case GDSCharaMake.SexType.WOMAN:
            return GameDataCommon.GENDER.FEMALE;
        }

        return GameDataCommon.GENDER.NONE;
    }

    /// <summary>
    /// スケルトンタイプから性別タイプを取得
    /// </summary>
    public static GDSCharaMake.SexType GetSexTypeFromSkeleton(GDSCharaPartsList.SkeletonType _ske)
    {
        // Inverts GetSkeletonType for sex only; None and any other skeleton give SexType.NULL.
        switch (_ske)
        {
        case GDSCharaPartsList.SkeletonType.MachoMan:
        case GDSCharaPartsList.SkeletonType.NormalMan:
        case GDSCharaPartsList.SkeletonType.ChildMan:
            return GDSCharaMake.SexType.MAN;
        case GDSCharaPartsList.SkeletonType.MachoWoman:
        case GDSCharaPartsList.SkeletonType.NormalWoman:
        case GDSCharaPartsList.SkeletonType.ChildWoman:
            return GDSCharaMake.SexType.WOMAN;
        default:
            return GDSCharaMake.SexType.NULL;
        }
    }
}
