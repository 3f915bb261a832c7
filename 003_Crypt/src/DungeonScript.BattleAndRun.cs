/*
 * Moves the dungeon between its loading, exploring and battle phases as coroutines driven by
 * Unity's StartCoroutine and by m_coroutiner. StartDungeonRun waits for m_is_started, starts a
 * server state sync, loads the map, atlases, effects and camera animation, then waits for the sync
 * to end before calling _finish and setting m_is_load_finished. SyncStateRouteEnd is one of the
 * sync endings: it waits on the net task and writes the rank, course and floor ids back into
 * m_dug_state, which the rest of the class reads. StartBattleEncunt runs later, on an encounter:
 * it fades out, fills a ChangeSceneParam with the encounter id and flags, can build a boss door
 * event, and requests the scene end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class DungeonScript : MenuManagerBase
{
    /// <summary>
    /// エンカウント処理
    /// </summary>
    private IEnumerator StartBattleEncunt(bool _is_mimic, GameObject _obj, Camera _camera)
    {
        // Both values are read before the first wait; the switch below that picks the encounter
        // type works on these copies.
        var course_type		= m_dug_state.CurrentCourse.CourseType;
        var place_type		= m_dug_state.CurrentPoint.Encount;

		var _param = new ChangeSceneParam ();

        // UI control stays disabled for the rest of this coroutine and is not turned back on here.
        GameManager.DisableUIControl();

        // エンカウント時間分待つ
        yield return new WaitForSeconds(m_MaskFadeTime);

        // 次のシーン遷移準備
        DungeonEncountType	_encount_type = m_dug_state.CurrentPoint.Encount;
        bool				_is_escape_boss = false;
        if( DungeonEncountType.BossEncount == _encount_type )
        {
            // Normal-dungeon bosses keep the scene visible, with no loading indicator, because the
            // door event below may play.
            if (IsNormalDungeon)
            {
                SoundManager.PauseBGM(true);
                // _is_escape_boss is true only for a normal-dungeon boss with no pre-boss event
                // info; it later decides whether the boss map and door event are built and whether
                // scene creation is allowed again.
                _is_escape_boss = (m_pre_boss_battle_evt_info == null);
            }
            else
            {
                NowLoading.Show(false);
                SoundManager.PauseBGM(true);
            }
        }
		else
		{
			// The mimic path blurs the treasure view and waits a fraction of the blur time before
			// showing the loading indicator; BGM is not paused on this path.
			if (_is_mimic) 
            { 
			    // ミミック画面
			    yield return StartCoroutine(StartBlur(_obj, m_SecEnemyEncountBlur + m_SecEnemyEncountFade, BlurUIScript.BlurType.TresureEncount, _camera)); 
			    yield return new WaitForSeconds( m_SecEnemyEncountBlur * BLUR_WAIT_TIMING_RATE );
        
			    NowLoading.Show(false);
			}
			else
			{
			    NowLoading.Show(false);
			    SoundManager.PauseBGM(true);
			}
		}


        // フェードアウト
        MenuFade.PlayFadeOut(false, m_SecEnemyEncountFade, MenuFade.FadeDepth.Top, true);
        // The fade and the blur are tracked separately, so the loop waits until both have
        // finished.
        while (MenuFade.IsPlaying() || MenuFade.IsBluring)
        {
            yield return null;
        }

		// Only non-mimic encounters go through CheckAndWaitRun. A mimic skips this gate and always
		// continues to the scene change.
		if( _is_mimic == false )
		{
			// enemy_encountに鳴らすSEのキューを送る
            bool _is_bgm_change_cue = false;
            bool _is_wait_run_cue = true;
            // The callback stores the result and clears the wait flag, so the loop below polls one
            // frame at a time until CheckAndWaitRun reports back.
            m_coroutiner.Start(CheckAndWaitRun((b) => { _is_bgm_change_cue = b; _is_wait_run_cue = false; }, true));
            while (_is_wait_run_cue == true)
            {
			    yield return null;
			}
            // A false result ends the coroutine here, with no scene end request, and
            // m_is_scene_end is left unset.
            if (_is_bgm_change_cue == false) yield break;
        }
        
        // エンカウント情報セット
        _param.SetEncountInfoFromResponse (BattleInfo);

        // One frame passes between the reset and hiding the banner.
        Banner.Reset();
        yield return null;

        Banner.SetActive(false);

        // バトル用のエンカウントシード
        var _course = m_dug_state.CurrentCourse;
        // The seed is copied only when the course holds a valid one; otherwise the player data
        // keeps its previous battle seed.
        if (_course.EncountSeed != GDSEncountConfig.INVALID_RAND_SEED)
        {
            var _player_data = PlayDataManager.PlayerData;
            _player_data.BattleEncountSeed = _course.EncountSeed;
        }
        Common.Utility.SetActive(SceneUIScript.Instance, true);

        // シーン遷移情報
        _param.next_scene       = 1;
        _param.is_boss_eocount  = (DungeonEncountType.BossEncount == _encount_type);
        _param.is_gold_root     = m_dug_state.CurrentCourse.IsInGoldRoot();
        _param.is_mimic         = _is_mimic;
        // Only a boss point on a boss course asks for a quest encounter id; if that returns 0, the
        // general selection below still runs.
        if (course_type == DungeonCourseType.Boss && place_type == DungeonEncountType.BossEncount)
        {
            _param.encount_id = GetQuestBattleEncountId();
        }
        // Zero means no encounter id has been set yet.
        if (0 == _param.encount_id)
        {
            if (_is_mimic)
            {
                _param.encount_id = GetMimicBattleEncountId(m_treasure_param.box_type);
            }
            else if (false == IsHauntDungeon)
            {
                // The choice depends on both place and course. A normal point gives ZAKO on any
                // course; a boss point on a Gold course gives GOLD_BOSS, on a Boss course
                // BIG_BOSS, and on any other course NORMAL_BOSS.
                var _encount_config_type = GDSEncountConfig.TYPE.ZAKO;
                if (place_type == DungeonEncountType.BossEncount)
                {
                    switch (course_type)
                    {
                    case DungeonCourseType.Gold:
                        _encount_config_type = GDSEncountConfig.TYPE.GOLD_BOSS;
                        break;
                    case DungeonCourseType.Boss:
                        _encount_config_type = GDSEncountConfig.TYPE.BIG_BOSS;
                        break;
                    default:
                        _encount_config_type = GDSEncountConfig.TYPE.NORMAL_BOSS;
                        break;
                    }
                }
                _param.encount_id = GetBattleEncountId(_encount_config_type);
            }
            else
            {
                // Haunt dungeons use the den table: DEN_BOSS at a boss point, DEN_ZAKO everywhere
                // else.
                var _den_encount_type = GDSEncountConfig.TYPE.DEN_ZAKO;
                if (place_type == DungeonEncountType.BossEncount)
                {
                    _den_encount_type = GDSEncountConfig.TYPE.DEN_BOSS;
                }
                _param.encount_id = GetBattleEncountId(_den_encount_type);
            }
        }

        // ストーリー討伐のボス戦用マップ
        if (IsStoryHaunt && place_type == DungeonEncountType.BossEncount && false == string.IsNullOrEmpty(m_cur_map.haunt_boss_map_id))
        {
            // The map load is asynchronous, so the callback sets the flag and the loop yields
            // until it fires.
            bool is_boss_map_load = false;
            MapManager.CreateMainMap(m_cur_map.haunt_boss_map_id, true, () => { is_boss_map_load = true; });
            while (false == is_boss_map_load) { yield return null; }
        }

        if( true == _is_escape_boss )
        {
            // イベント戦用のマップ
            string map_id = DungeonUtility.GetMapModelId(m_dug_state.CurrentRankId, course_type, place_type);
            if( false == string.IsNullOrEmpty(map_id) )
            {
                bool is_map_load = false;
                MapManager.CreateMainMap(map_id, true, () => { is_map_load = true; });
                while(false == is_map_load) { yield return null; }
            }

            bool is_loaded_path_door = false;
            // Two separate loads must finish: the DoorEvent resource through MenuResourceManager,
            // and the door resources through LoadDoorResource.
            MenuResourceManager.LoadResource("DoorEvent", 0);
            m_coroutiner.Start(LoadDoorResource(() => { is_loaded_path_door = true; }));
            while (!MenuResourceManager.IsLoadedResource("DoorEvent")) { yield return null; }
            while (!is_loaded_path_door) { yield return null; }

            var _objdoor = MenuResourceManager.CreateGameObject("DoorEvent");
            // The resource is removed right after its single instance is created.
            MenuResourceManager.RemoveResource( "DoorEvent" );

            // Unity object truthiness: the door event is built only if both the instance and
            // m_route_door_res still exist.
            if (true == (_objdoor && m_route_door_res))
            {
                // ボス戦開始のドア演出
                var _doorevent	= _objdoor.GetComponent<DoorEvent>();
                Common.Utility.SetActive(m_route_door_res, true);
                yield return null;

                while (false == _doorevent.IsTelopLoaded) { yield return null; }

                var _telop =new DoorEvent.TelopParam ();
                _telop.m_type = DoorEvent.TelopType.BOSS_BATTLE;
                // The first assignment is always overwritten here: a Boss course gets BOSS_BATTLE,
                // every other course SUB_BOSS_BATTLE.
                if (course_type == DungeonCourseType.Boss) _telop.m_type = DoorEvent.TelopType.BOSS_BATTLE;
                else                                             _telop.m_type = DoorEvent.TelopType.SUB_BOSS_BATTLE;  
                _doorevent.SetupDoorEvent(m_route_door_res, DoorEvent.DoorAnimeType.BOSS, _telop );

                // シーンを超えないように親を変更しておく
                _objdoor.transform.parent = GameManager.globalObject.transform;
                // Both objects are reparented under the global object so they outlive the dungeon
                // scene that is about to end.
                m_route_door_res.transform.parent = GameManager.globalObject.transform;

                // ダンジョン固定曲を呼び出すためにSEの親を変更しておく
                if (_param.is_boss_eocount == true && null != m_soundSetLoader) m_soundSetLoader.transform.parent = _objdoor.transform;

                // 非表示にしておく
                Common.Utility.SetActive(m_route_door_res, false);
                // Both objects are hidden until the next scene shows them.
                Common.Utility.SetActive(_objdoor, false);
            }
        }

        // With pre-boss event info, the event id goes to the next scene and need_encount_in_event
        // is turned off.
        if( null != m_pre_boss_battle_evt_info )
        {
            // 強制ボス戦イベントの前戦で獲得するものの情報入力
            _param.pre_boss_btl_evt_id       = m_pre_boss_battle_evt_info.event_id;
            _param.need_encount_in_event     = false;
        }

        // 待ったらダンジョンシーン終了
        SceneManager.RequestEndScene( gameObject, _param );

        // Only the escape-boss path waits five frames for the end request before allowing scene
        // creation again.
        if( true == _is_escape_boss )
        {
            // シーン終了リクエストが終わるまで待つ
            for (int i = 0; i < 5; i++)
            {
                yield return null;
            }
            SceneManager.SetAllowCreateScene();
        }

        // Set only after the end request; early exits above leave it unset.
        m_is_scene_end = true;
    }

    /// <summary>
    /// ダンジョン開始処理群
    /// </summary>
    private IEnumerator StartDungeonRun(System.Action _finish)
    {
		// Loading does not begin until the script reports it has started.
		while (false == m_is_started)
		{
			yield return null;
		}

		// データのフェッチ
		int task_id	= -1;
		// task_id stays -1 if the screen is neither Rank nor Select, and the wait for the sync at
		// the end is then skipped.
		if( m_dug_state.CurrentScreen == DungeonState.Screen.Rank )
		{
			task_id	= SyncStateRankBegin();
		}
		else if( m_dug_state.CurrentScreen == DungeonState.Screen.Select )
		{
			task_id	= SyncStateRouteBegin();
		}

        // マップIDを特定する
        string map_id = "md00011";  // 見つからない場合はダミーを表示させる
        // Each branch can replace the fallback id. An area lookup that returns null keeps the
        // fallback.
        if( true == IsNormalDungeon)
        {
            map_id = (DungeonUtility.GetMapModelId(0, (DungeonCourseType)(-1), 0));
        }
        else if(true == IsStoryHaunt)
        {
            // Story haunts prefer their own normal map id and use the area's battle map only when
            // that id is empty.
            if(true == string.IsNullOrEmpty(m_cur_map.haunt_normal_map_id))
            {
                GDSAreaConfig.Area _area = GameDataManager.AreaConfig.SearchArea(m_cur_map.area_id);
                if( null != _area ) { map_id = _area.btlmap_id; }
            }
            else
            {
                map_id = m_cur_map.haunt_normal_map_id;
            }
            
        }
        else
        {
            // Other, non-story haunts take the area from the haunt status held in PlayDataManager.
            GDSAreaConfig.Area _area = GameDataManager.AreaConfig.SearchArea( PlayDataManager.DungeonStatus.DungeonHaunt.AreaId );
            if( null != _area ) { map_id = _area.btlmap_id; }
        }

        if (IsStoryHaunt)
        {
            // The story haunt result's clear count is seeded from the current rank's perfect clear
            // count.
            PlayDataManager.DungeonStatus.DungeonResult.ClearCnt = m_dug_state.CurrentRank.PerfClearCount;
        }

		// BG Atlas 読み込み
		int		atlas_aid	= 0;
        // Only normal dungeons load the BG atlas; atlas_aid stays 0 otherwise and is never read.
        if (IsNormalDungeon)
        {
		    atlas_aid	= AssetLoader.LoadRequest(m_map_config.GetAtlasPath(m_cur_map, string.Empty));
		}

        {
            // The player and its root are activated so the player can build its animation, and are
            // deactivated again once BuildEndFunc reports the build is done.
            Common.Utility.SetActive(m_CharaRoot, true);
            Common.Utility.SetActive(m_Player, true);

            bool is_build_end = false;
            m_Player.BuildEndFunc = delegate() { is_build_end = true; };
            m_Player.UpdatePlayerAnime();
            while (is_build_end == false) { yield return null; }
            // The callback is cleared so a later build does not set this coroutine's local flag.
            m_Player.BuildEndFunc = null;
            Common.Utility.SetActive(m_Player, false);
            Common.Utility.SetActive(m_CharaRoot, false);
        }

		// 読み込みリクエスト
		int		add_aid	= -1;
        if( false == IsNormalDungeon )
        {
            // Non-normal dungeons load an extra prefab named from the map id.
            string add_path = GDSDungeonConfig.GetMapResPath(map_id, "_add.prefab");
			add_aid					= AssetLoader.LoadRequest(add_path);
        }

		// エフェクト読み込み
		EffectManager.LoadResourceRequest (SMOKE_EFFECT);
		EffectManager.LoadResourceRequest (MINE_EFFECT);
		EffectManager.LoadResourceRequest (QUES_VANISH_EFFECT);
		EffectManager.LoadResourceRequest (ARROW_EFFECT);

		while (IsNormalDungeon && !AssetLoader.IsDone(atlas_aid)) 
		{
			yield return null;
		}
		// The extra prefab wait also stops on error, so a failed load lets loading go on without
		// the prefab.
		while (IsNormalDungeon == false && !AssetLoader.IsError(add_aid) && !AssetLoader.IsDone(add_aid)) 
		{
			yield return null;
		}
		while (EffectManager.IsLoadedResource (SMOKE_EFFECT) == false) 
		{
			yield return null;
		}
		while (EffectManager.IsLoadedResource (MINE_EFFECT) == false) 
		{
			yield return null;
		}
		while (EffectManager.IsLoadedResource (QUES_VANISH_EFFECT) == false) 
		{
			yield return null;
		}
		while (EffectManager.IsLoadedResource (ARROW_EFFECT) == false) 
		{
			yield return null;
		}

        if (IsNormalDungeon)
        {
		    // The atlas asset is released once its UIAtlas component has been kept.
		    var atlas	= AssetLoader.GetAsset<GameObject>(atlas_aid);
		    m_dungeon_atlas	= atlas.GetComponent<UIAtlas>();
		    AssetLoader.Delete(atlas_aid);
        }

        // banner
        if (IsNormalDungeon && Banner.BannerSprite.atlas == null )
        {
            // The banner atlas is loaded only when the banner has no atlas yet.
            var banner_atlas_aid = AssetLoader.LoadRequest(m_map_config.GetBannerAtlasPath(m_cur_map, string.Empty));
            while (false == AssetLoader.IsDone(banner_atlas_aid))
            {
                yield return null;
            }
            var selectador_atlas = AssetLoader.GetAsset<GameObject>(banner_atlas_aid);

            UIAtlas _select_massage_atlas	= selectador_atlas.GetComponent<UIAtlas>();
            AssetLoader.Delete(banner_atlas_aid);

            // The banner is activated for one frame to set it up, then returned to its previous
            // active state.
            bool _was_active = Banner.IsActive;
            Banner.SetActive(true);
            Banner.Setup(Banner.MenuType.Dungeon, _select_massage_atlas, m_map_config.GetBannerName( m_cur_map ), m_cur_map.GetName(), null, null );
            yield return null;
            Banner.SetActive( _was_active );
        }

		// base_mapを読み込む
		if(string.IsNullOrEmpty(map_id) != true)
		{
            // The map and its camera prefab load at the same time, and the loop waits for both.
            m_main_map_id							= map_id;
			var 	is_load						= false;
			m_map	= MapManager.CreateMainMap(map_id, true, () =>  is_load = true );
			
			var		cam_prefab_path				= GDSDungeonConfig.GetMapResPath(map_id, "_cam.prefab");
			var		cam_aid						= AssetLoader.LoadRequest(cam_prefab_path);
			while(AssetLoader.IsDone(cam_aid) != true || is_load != true ) { yield return null; }
			
			var		cam_ani						= AssetLoader.GetAsset<GameObject>(cam_aid);
			AssetLoader.Delete(cam_aid);
            
            // An optional child named range gives the base move origin from its local position and
            // the radius from its x scale.
            var     range                       = Common.Utility.FindChildren("range", m_map, false);
            if (null != range)
            {
                m_BaseMoveFromPos = range.transform.localPosition;
                m_BaseMoveRadius = range.transform.localScale.x;
            }

            var     move_to_point_list          = new List<Vector3> ();
            // Up to ten door points are searched. Missing indices are skipped, and the array is
            // replaced only when at least one point was found.
            for (int i = 0; i < 10; i++)
            {
                // DoorPoint_0 ～ DoorPoint_9 を探す
                var move_to_point                   = Common.Utility.FindChildren(("DoorPoint_" + i), m_map, false);
                if (null != move_to_point) move_to_point_list.Add(move_to_point.transform.localPosition);
            }
            if (0 < move_to_point_list.Count) m_BaseMoveToPosList = move_to_point_list.ToArray();

            Common.Utility.SetActive(m_BackCharaRoot, true);

            if (cam_ani != null)
            {
                // The camera animation instance sits beside the back camera, under the same
                // parent, and drives it through CameraAnime.
                m_camera_anime						= GameObject.Instantiate(cam_ani) as GameObject;
                m_camera_anime.transform.parent		= m_BackCamera.transform.parent;
                CameraAnime.SetupCameraAnimeFromModel(m_BackCamera, m_camera_anime);
                var anim = m_camera_anime.GetComponentInChildren<Animation>();
                if( anim != null )
                {
                    // The floor camera animation is crossfaded in and, if the clip exists, set to
                    // loop.
                    anim.CrossFade(CAM_ANIME_FLOOR);
                    if( anim[ CAM_ANIME_FLOOR ] != null )
                    {
                        anim[ CAM_ANIME_FLOOR ].wrapMode = WrapMode.Loop;
                    }
                }
            }
		}

        // 追加リソースを組む
        if (false == IsNormalDungeon)
        {
            // After a load error the asset may be null, in which case no instance is made but the
            // load is still deleted.
            var old_obj = AssetLoader.GetAsset<GameObject>(add_aid);

            if(null != old_obj)
            {
                m_haunt_add_res = GameObject.Instantiate(old_obj) as GameObject;

                // The extra resource is parented beside this object and kept hidden until it is
                // needed.
                m_haunt_add_res.transform.parent = transform.parent;
                Common.Utility.SetActive(m_haunt_add_res, false);
            }

            AssetLoader.Delete(add_aid);
        }

        // ランクロック更新
        m_dug_state.UpdateRankLock();

        // 通信が終わるの待つ
		if(task_id >= 0)
		{
			// The end coroutine matches the screen that chose the begin call; its callback
			// releases the wait.
			bool is_req_done = false;
            if( m_dug_state.CurrentScreen == DungeonState.Screen.Rank )
            {
                m_coroutiner.Start( SyncStateRankEnd( task_id, () => {is_req_done = true;} ) );
            }
            else if( m_dug_state.CurrentScreen == DungeonState.Screen.Select )
            {
                m_coroutiner.Start( SyncStateRouteEnd( task_id, () => {is_req_done = true;} ) );
            }
			while(is_req_done == false) { yield return null; }
		}

		// _finish runs before m_is_load_finished is set, so it sees loading as not yet finished.
		if( null != _finish ) { _finish(); }

        m_is_load_finished = true;

        yield break;
	}

    /// <summary>
    /// ダンジョンレジュームデータの同期終了
    /// </summary>
    private IEnumerator SyncStateRouteEnd( int _task_id, System.Action _dlg )
    {

		// Any screen other than Select has no route sync, so the callback runs at once.
		if (m_dug_state.CurrentScreen != DungeonState.Screen.Select) 
        {
			if( _dlg != null ) _dlg();
			yield break;
		}

        // In Haunt, the task result is parsed only when the task has no error; an errored task is
        // just unregistered.
        if (m_dug_type == DungeonType.Haunt)
        {
		    while(NetTask.IsDone(_task_id) == false)
            {
                yield return null;
            }

		    bool _is_error	= NetTask.GetIsError(_task_id);
		    if(_is_error == false)
		    {
			    m_sync_res_prog	= Net.ActionApi.GameDataStored_get_gamedata_by_nameResponse( NetTask.GetResult(_task_id) );

                // A non-empty dungeon code in the progress sends a dungeon exit and then returns
                // to the title. The coroutine then loops forever, so _dlg is never called.
                if (false == string.IsNullOrEmpty(m_sync_res_prog.progress_status.dungeon_progress.dungeon_cd))
                {
                    bool is_wait = true;
                    m_coroutiner.Start(MenuGameDataUtil.SendDungeonExitCoroutine((result) => { is_wait = false; }));
                    while( true == is_wait ) { yield return null; }
                    
                    m_coroutiner.Start( MenuGameDataUtil.ReturnToTitle() );
                    
                    while( true ) { yield return null; }
                }

			    m_dug_state.CurrentRankId		= 1;		// 1固定
			    m_dug_state.CurrentCourseId		= 0;		// 0固定
			    // Negative floor numbers are clamped to 0 before the byte cast; values above 255
			    // would wrap in the unchecked cast, for example 300 becomes 44.
			    m_dug_state.CurrentPointId		= (byte)(Mathf.Max(m_sync_res_prog.progress_status.den_progress.floor_number, 0));
                
                {
                    var _den_progress = m_sync_res_prog.progress_status.den_progress;

                    if (_den_progress.floor_array != null && _den_progress.floor_progress != null)
                    {
                        var	_course = m_dug_state.CurrentCourse;
                        // PlaceSubIndexは保持しておく
                        byte[] _sub_place_list = new byte[_course.PointList.Length];
                        for (int i = 0; i < _sub_place_list.Length; i++) { _sub_place_list[i] = _course.PointList[i].PlaceSubIndex; }

                        GnUtil.ConvertFloorInfo(_den_progress.floor_seed, _den_progress.floor_array, _den_progress.floor_progress, ref _course);

                        // 保持したPlaceSubIndexを戻す
                        for (int i = 0; i < _sub_place_list.Length; ++i)
                        {
                            // This guard covers a course that has fewer points after conversion
                            // than before.
                            if (i < _course.PointList.Length && i < _sub_place_list.Length)
                            {
                                _course.PointList[i].PlaceSubIndex = _sub_place_list[i];
                            }
                            
                        }


                    }
                }
		    }

    	    // The task is unregistered whether or not it failed.
    	    NetTask.Unregist( _task_id );
        }
        else
        {
            while( NetTask.IsDone(_task_id) == false )
            {
                yield return null;
            }

            // Outside Haunt the task result is not parsed here; m_sync_res_prog and m_sync_res_dug
            // are used as they are already held.
            bool _is_error  = NetTask.GetIsError(_task_id);
            bool is_wait_delete                 = false; //< 消去確認フラグ

            if( _is_error == false) 
            {
                {
                    is_wait_delete  = true;
                    // The delete request must finish before the held progress is applied to
                    // m_dug_state.
                    m_coroutiner.Start(MenuGameDataUtil.SendHauntErrorDelete(m_sync_res_prog, (result) => { is_wait_delete = false; }));
                    while (is_wait_delete == true) { yield return null; }

                }

                if( m_sync_res_prog != null && m_sync_res_prog.is_ok == true)
                {
                    // Rank, course and floor ids are applied only if the held progress response is
                    // present and reports ok; negative values clamp to 0 before the byte cast.
                    m_dug_state.CurrentRankId		= GnUtil.GetRankIDFromNetRankCD(m_sync_res_prog.progress_status.dungeon_progress.rank_cd);
                    m_dug_state.CurrentCourseId		= (byte)(Mathf.Max(m_sync_res_prog.progress_status.dungeon_progress.route_number, 0));
                    m_dug_state.CurrentPointId		= (byte)(Mathf.Max(m_sync_res_prog.progress_status.dungeon_progress.floor_number, 0));
                }

                if( m_sync_res_dug != null && m_sync_res_dug.is_ok == true)
                {
                    // 選択しているマップの情報が正確ならエンカウント情報を引き比べて反映
                    int rank_idx	= 0; 
                    // If no rank matches, rank_idx stays 0 and the first rank is used.
                    for( int i = 0; i < m_sync_res_dug.dungeon_inf.ranks.Length; ++ i )
                    {
                        var net_rank  = m_sync_res_dug.dungeon_inf.ranks[i];
                        // The rank type is offset by one before the id is mapped to a local rank
                        // id.
                        if (GnUtil.GetRankIDFromNetRank(net_rank.id, (int)(net_rank.type) + 1) == m_dug_state.CurrentRankId)
                        {
                            rank_idx    = i;
                            break;			
                        }
                    }

                    // rank情報のconvert保持
                    var place_sub_index_list                = m_dug_state.GetPlaceSubIndexList( m_dug_state.CurrentRankId, m_dug_state.CurrentCourseId );
                    GnUtil.ConvertRankFromDungeonProgress( m_sync_res_dug.dungeon_inf, ref m_dug_state, m_cur_map.point_type == GDSMapConfig.POINT_TYPE.DUNGEON );

                    var         _rank   = m_dug_state.RankList[rank_idx];
                    var         _net_progress = m_sync_res_dug.dungeon_inf.ranks[rank_idx].rank_progress.route_info;

                    // 強制進行指示ルートを入力する
                    GnUtil.ConvertRouteFromDungeonProgress( _net_progress, ref _rank, m_cur_map.point_type == GDSMapConfig.POINT_TYPE.DUNGEON );
                    var    _course  = m_dug_state.CurrentCourse;
                    GnUtil.ConverFloorFromDungeonProgress(_net_progress, ref _course, place_sub_index_list );

                    // The rank locks are updated again after the synced ranks replace the earlier
                    // ones.
                    m_dug_state.UpdateRankLock();
                }
            }

            NetTask.Unregist( _task_id );
        }

		// Reached on every path except return-to-title, including a failed net task.
		if( _dlg != null ) _dlg();
	}

}
