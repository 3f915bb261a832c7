/*
 * Runs one prize-draw presentation for a single item or a multi-item pull. On start it loads a
 * character, a background effect and a Prize object, then fades in and sets m_loaded. Update
 * drives a small state machine: it plays the intro telops, waits for the button press that starts
 * the treasure animation, shows either the result window or nothing more, offers SNS sharing for
 * pink or gold boxes, and finally sets IsLottingEnd for the owning loader to poll. Item ids,
 * counts, box type and dungeon id must be set from outside before the button is pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Common;


public class TownLotting : MonoBehaviour
{
    const string EffBGName					= "eo002200";
    const string CharaName					= "cp001000";
    const string CharaMotionName			= "cp001000_p000.prefab";
    const string RES_PRIZE                  = "Prize";

    private TownLottingProperty main;

	private GameObject m_chara_go			= null;
    private GameObject m_effect_go          = null;

    /// <summary>
    /// Set only at the end of PrepareToStart; until then button presses are ignored.
    /// </summary>
    private bool m_loaded					= false;

    private State m_state					= State.None;
    /// <summary>
    /// Keeps the None state from starting the telops a second time when Playing or ShowResult
    /// switch back to None.
    /// </summary>
    private bool m_telop_end				= false;

    /// <summary>
    /// Handle to the hit sound from PlayHitBGM; the End state waits for it to stop before
    /// finishing.
    /// </summary>
    private SoundData m_sd                  = null;

	public bool	m_is_lotting_end			= false;

    /*
        抽選を終えたかどうかの状態取得用
    */
    public bool IsLottingEnd
    {
        get { return m_is_lotting_end; }
        set { m_is_lotting_end = value; }
    }

    /// <summary>
    /// Advanced manually in Update, so coroutines started through it only progress while this
    /// component updates.
    /// </summary>
    private Coroutiner			m_coroutiner	= new Coroutiner();

    bool is_play_hit_bgm = false;
    private Prize m_prize = null;

    /// <summary>
    /// Set by OnResultEnd; ShowResult waits for it together with the prize's IsEnd.
    /// </summary>
    private bool m_is_seq_end = false;
    /// <summary>
    /// Set by the prize's OnPoppedUp callback in a multi-item pull, ending the Playing state even
    /// if IsEnd is still false.
    /// </summary>
    private bool m_is_pop_end_10 = false;

    private Prize.TBOX_TYPE m_tbox_type = Prize.TBOX_TYPE.NORMAL;

    private uint m_item_id = 0;
    private uint m_dungeon_id = 0;
    public uint[] ItemIdArray = null;
    public uint[] ItemNumArray = null;

    private uint m_item_num = 1;

    public Prize.TBOX_TYPE TBoxType
    {
        set
        {
            m_tbox_type = value;
        }
        get
        {
            return m_tbox_type;
        }
    }

    public uint ItemId
    {
        set
        {
            m_item_id = value;
        }
        get
        {
            return m_item_id;
        }
    }

    public uint ItemNum
    {
        set
        {
            m_item_num = value;
        }
        get
        {
            return m_item_num;
        }
    }

    public uint DungeonId
    {
        set
        {
            m_dungeon_id = value;
        }
        get
        {
            return m_dungeon_id;
        }
    }

    private static int SE_GET_ITEM = 30280;        // アイテム取得音

    /// <summary>
    /// Ten screen positions in two rows of five, passed to the multi-item PlayTreasure call.
    /// </summary>
    static Vector2[] item_pos_array = {
        new Vector2(92, -226),
        new Vector2(206, -196),
        new Vector2(320, -166),
        new Vector2(434, -196),
        new Vector2(548, -226),
        new Vector2(92, -414),
        new Vector2(206, -444),
        new Vector2(320, -484),
        new Vector2(434, -444),
        new Vector2(548, -414),
    };

    private void SetProperty(TownLottingProperty _prop)
    {
        main = _prop;
    }


// Use this for initialization
	void Start()
	{
		// PrepareToStart runs up to its first yield right here, and the rest of Start continues
		// after that.
		StartCoroutine( PrepareToStart() );
        if (main.effectcamera != null)
        {
            // The extra 20 on x matches the x position given to the background effect in
            // PrepareToStart, so the camera frames it.
            main.effectcamera.transform.position = MenuUtil.GOD_DICE_CAMERA_POS + new Vector3(20f, 0f, 0f);
            main.effectcamera.transform.rotation = MenuUtil.GOD_DICE_CAMERA_ROT;
        }
        GameObject resLight = CharaManager.GetResMenuLight();
        if (null != resLight)
        {
            GameObject light = Instantiate(resLight) as GameObject;
            light.transform.parent = transform.parent;
            var dLight = light.transform.FindChild("Directional light");
            // Assumes the light resource has a child named "Directional light" with a Light
            // component.
            dLight.GetComponent<Light>().intensity = main.DirectionalLightIntensity;

        }
        main.WindowResult.SetActive(false);
	}

    void OnDestroy()
    {
        GameObject.Destroy(m_chara_go.gameObject);
        GameObject.Destroy(m_effect_go.gameObject);
        EffectManager.RemoveResource(EffBGName);
    }

    // 演出開始前の事前処理
    private IEnumerator PrepareToStart()
    {
        string path_god = GameDataManager.CharaData.SearchDataPath(CharaName);//カプリス
        // For a dungeon pull, the dungeon telop sprite named "f_telop_lot4" gets its text replaced
        // with the map's name.
        if (DungeonId != 0)
        {
            // ダンジョンのガチャなら文字変更
            GDSMapConfig.MapBase map = GameDataManager.MapConfig.SearchMapBase(DungeonId);
            foreach (var telop in main.DungeonTelopInfo)
            {
                if (telop.m_number_spr != null)
                {
                    if (telop.m_number_spr.name == "f_telop_lot4")
                    {
                        UILabelGradation label = telop.m_number_spr as UILabelGradation;
                        if (label != null)
                        {
                            label.text = map.GetName();
                        }
                    }
                }
            }
        }

        m_chara_go = CharaManager.LoadChara(CharaName, path_god, null);
        if (m_chara_go != null)
        {
            GameCharaLogic chara = m_chara_go.GetComponent< GameCharaLogic >();
			if( null == chara ){
				// The motion loader needs a GameCharaLogic, so one is added when the loaded
				// character lacks it.
				chara = m_chara_go.AddComponent< GameCharaLogic >();
			}
                CharaManager.LoadCharaMotionFromFileName(
                    chara,
                    CharaMotionName,
                    false,
                    null
                );

            // Attaching under "Main Camera/Fairy" at local zero places the character where
            // AnimExit later starts its path.
            m_chara_go.transform.parent = this.transform.FindChild("Main Camera/Fairy");
            m_chara_go.transform.localPosition = Vector3.zero;
        }
        // エフェクト再生
        if (EffectManager.LoadResourceRequest(EffBGName))
        {
            // The effect is created only after its resource reports loaded; if the load request
            // returns false, no effect is made.
            while (!EffectManager.IsLoadedResource(EffBGName))
            {
                yield return null;
            }
            m_effect_go = EffectManager.CreateGameObject(EffBGName);
            m_effect_go.transform.position = new Vector3(20f, 0f, 0f);
            m_effect_go.transform.localScale = MenuUtil.GOD_DICE_BG_SCALE;
            if (m_effect_go != null)
            {
                m_effect_go.transform.parent = transform;
            }
        }

        MenuResourceManager.LoadResource(RES_PRIZE);
        while (!MenuResourceManager.IsLoadedResource(RES_PRIZE))
        {
            yield return null;
        }

        m_prize = MenuResourceManager.CreateGameObject<Prize>(RES_PRIZE);
        m_prize.transform.parent = transform;
        m_prize.transform.localPosition = new Vector3(0f, -1f, 12f);
        m_prize.transform.localRotation = Quaternion.identity;
        MenuResourceManager.RemoveResource(RES_PRIZE);
        // Waits for SetupItemParam to complete before fading in.
        yield return StartCoroutine(SetupItemParam());
        
        MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
        while (MenuFade.IsPlaying())
        {
            yield return null;
        }
        // Marks the scene ready only after the fade-in has finished, which gates OnButtonClick.
        m_loaded = true;
    }

	public System.Collections.IEnumerator Play()
	{
		// Input is blocked while the telops animate in and released once the last one has started.
		GameManager.DisableUIControl();
		yield return new WaitForSeconds(0.5f);
		
		TownLottingProperty.EffectTelopInfo[] telop_list = main.TelopInfo;
		// Multi-item pulls show three telops and single pulls two, capped by the list length. For
		// example, a ten-item pull with a two-entry list shows two.
		int max = ItemIdArray.Length > 1 ? 3 : 2;
		if (DungeonId != 0)
		{
			telop_list = main.DungeonTelopInfo;
		}
		max = Mathf.Min( max, telop_list.Length );
		
		for (int i = 0; i < max; i++)
		{
			TownLottingProperty.EffectTelopInfo info = telop_list[i];
			
			// Entries missing a telop sprite or component are skipped, but the 0.5 s gap below is
			// also skipped for them.
			if( info.m_telop_spr == null || info.m_telop_com == null ){
				continue;
			}

			// Resets the group's base scale; the pop-in effect itself comes from OffsetScale in
			// _FadeWithScale.
			info.m_group_com.GetComponent<MenuCommonObject>().Scale = Vector3.one;
			StartCoroutine(_PlayExec(info, 0.5f));
			yield return new WaitForSeconds(0.5f);
		}
		GameManager.EnableUIControl();
	}

	private System.Collections.IEnumerator Stop()
	{
		float fade_out_time			= 0.25f;
		// A skip function that always returns false, so the fade always runs its full time.
		System.Func< bool > skip_func = delegate{ return false; };

		yield return StartCoroutine(
			Enumerator.WidgetFade< UIWidget >(
				main.menu_root,
				0f,
				fade_out_time,
				0f,
				skip_func
			)
		);

		yield break;
	}

    private IEnumerator _PlayExec(TownLottingProperty.EffectTelopInfo _info, float _fade_in_time)
    {
        SoundManager.Play(SND_TYP.SE, "snd30230");

        // The shake starts only after the fade finishes and is not awaited, so _PlayExec ends as
        // soon as it is launched.
        yield return StartCoroutine(_FadeWithScale(_info, _fade_in_time));

        StartCoroutine(_Shake(_info));
    }

    private IEnumerator _FadeWithScale(TownLottingProperty.EffectTelopInfo _info, float _fade_in_time)
    {
        float fadeIn = 0.0f;
        while (fadeIn < _fade_in_time)
        {
            // Clamping to _fade_in_time makes the last frame land exactly on rate 1, which is full
            // alpha and scale 1.
            fadeIn = Mathf.Min(fadeIn + Time.deltaTime, _fade_in_time);
		
			float rate	= fadeIn / _fade_in_time;
			float alpha	= Common.Math.LerpDec( 0f, 1f, rate );
			// The scale goes from 2.5 down to 1 as rate rises, so the telop shrinks into place
			// while fading in.
			float scale	= Common.Math.LerpDec( 2.5f, 1f, rate );

			_info.m_telop_spr.alpha		= alpha;
			// The number sprite fades only when both its sprite and its component are set.
			if( _info.m_number_spr && _info.m_number_com )
			{
	            _info.m_number_spr.alpha    = alpha;
			}
			_info.m_group_com.GetComponent<MenuCommonObject>().OffsetScale = new Vector3( scale, scale, 1f );
            yield return null;
        }
    }
    private IEnumerator _Shake(TownLottingProperty.EffectTelopInfo _info)
    {
        const int max_height = 4;
        int height = max_height;
        while (height != 0)
        {
			// The height flips sign and loses 1 in magnitude each frame: 4 gives -3, 2, -1, then
			// 0, which ends the loop with the telop back at rest.
			height		= -( height - (int)Mathf.Sign(height) );

			Vector3 shakeVec	= new Vector3( 0f, height, 0f );
			_info.m_telop_com.GetComponent< MenuCommonObject >().OffsetPosition = shakeVec;
			if( _info.m_number_com )
			{
				_info.m_number_com.GetComponent< MenuCommonObject >().OffsetPosition = shakeVec;
			}

            yield return null;
        }
    }

    //出口まで浮遊させる02(AnimExit)
    public IEnumerator AnimExit()
    {
		Vector3 init_pos = m_chara_go.transform.position;
		Quaternion init_rot = m_chara_go.transform.rotation;
		int trans_num = main.exit_transforms.Length;
		// The path starts at the character's current position, followed by each exit transform in
		// order.
		Vector3[] exit_positions = new Vector3[ trans_num + 1 ];
		exit_positions[ 0 ] = init_pos;
		for( int i = 0; i < trans_num; ++i ){
			exit_positions[ i + 1 ] = main.exit_transforms[ i ].position;
		}

		// A smoothed path is built from those points, and each of its segments is timed by its
		// length.
		Vector3[] intp_positions = Spline.Interpolate( exit_positions, 7 );
		int intp_num = intp_positions.Length;

		float total_length = 0f;
		float[] lengths = new float[ intp_num - 1 ];
		for( int i = 0; i < intp_num - 1; ++i ){
			lengths[ i ] = ( intp_positions[ i + 1 ] - intp_positions[ i ] ).magnitude;
			total_length += lengths[ i ];
		}

		// Every animation state on the character plays at double speed for the exit.
		foreach( AnimationState state in m_chara_go.animation ){
			state.speed = 2f;
		}

		StartCoroutine(
			PlayAnimation( main.throwAnimationName, main.walkAnimationName )
		);

		// Turns the character from its current rotation to identity over 0.3 s while it moves.
		TweenRotation twn_rot = TweenRotation.Begin( m_chara_go, 0.3f, Quaternion.identity );
		if( twn_rot ){
			twn_rot.from = init_rot.eulerAngles;
			twn_rot.Reset();
			twn_rot.enabled = true;
		}

		float anim_time = 1f;
		for( int i = 0; i < intp_num - 1; ++i ){
			// Each segment gets a share of the 1 s total that matches its share of the path
			// length. Segments of length 1 and 3 take 0.25 s and 0.75 s.
			float time = anim_time * lengths[ i ] / total_length;
			float now_time = 0f;
			while( now_time < time ){
				now_time += Time.deltaTime;
				float rat = Mathf.Min( now_time / time, 1f );
				Vector3 pos = Vector3.Lerp( intp_positions[ i ], intp_positions[ i + 1 ], rat );
				m_chara_go.transform.position = pos;

				yield return null;
			}
		}
    }

    private IEnumerator PlayAnimation( string _anime_name, string _next_anime = null, bool _is_loop = false )
    {
		// Wrap mode is set only when the clip exists; Play is called either way.
		if( m_chara_go.animation.GetClip( _anime_name ) != null ){
			AnimationState state = m_chara_go.animation[ _anime_name ];
			state.wrapMode = _is_loop ? WrapMode.Loop : WrapMode.Once;
		}

		m_chara_go.animation.Play( _anime_name );
		// The next animation starts only after the first one stops playing.
		while( m_chara_go.animation.IsPlaying( _anime_name ) ){
			yield return null;
		}
		if( _next_anime != null ){
			m_chara_go.animation.Play( _next_anime );
		}
    }

    private IEnumerator PlayHitBGM()
    {
		// Sound 16031 is the default; it switches to 16030 as soon as any pulled item has a
		// rare_rank above 0.
		int se_id = 16031;
		foreach( uint item_id in ItemIdArray )
		{
			GDSItemConfig.BaseInfo info	= GameDataManager.ItemConfig.SearchAll( item_id );
			if( null != info && 0 < info.rare_rank )
			{
				se_id = 16030;
				break;
			}
		}

        // BGM is paused while the sound plays and resumed after it ends.
        SoundManager.PauseBGM(true, 0.01f);
        m_sd = SoundManager.Play(SND_TYP.SE, se_id);
        while (m_sd != null && m_sd.IsPlaying())
        {
            yield return null;       
        }
        SoundManager.PauseBGM(false, 1f);
    }

    private IEnumerator ShowResult()
    {
        string item_result = null;

        // The result text is the header line followed by one item name per line; ids with no item
        // info are left out.
        item_result = "10連引き!!の結果\n\n";
        foreach (uint item_id in ItemIdArray)
        {
            GDSItemConfig.BaseInfo info = GameDataManager.ItemConfig.SearchAll(item_id);
                if (info != null)
                {
                    item_result += info.GetName() + "\n";
                }
        }
        m_is_seq_end = false;

        Transform prizerootTrans;
        // Assumes the prize object has a child named "UI Root (2D)", which is hidden while the
        // result window is shown.
        prizerootTrans = m_prize.transform.FindChild("UI Root (2D)");
        prizerootTrans.gameObject.SetActive(false);   


        main.WindowResult.SetActive(true);

        UILabelGradation label = main.WindowResult.GetComponentInChildren<UILabelGradation>();
        label.text = item_result;
        // Both the result-window close (OnResultEnd) and the prize's own end are needed before
        // moving on.
        while (!m_is_seq_end || !m_prize.IsEnd)
        {
            yield return null;
        }

        StartCoroutine(
            ShowSNSShareMenu(
                delegate()
                {
                    MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
                    m_state = State.End;
                }
            )
        );
	}
    private IEnumerator ShowSNSShareMenu( System.Action _end_callback )
    {
        // Only pink or gold boxes can offer sharing; any other box calls the end callback at once
        // so the sequence still reaches End.
        if (!(m_tbox_type == Prize.TBOX_TYPE.PINK || m_tbox_type == Prize.TBOX_TYPE.GOLD))
        {
            if (_end_callback != null)
            {
                _end_callback();
            }
            yield break;
        }

        // アイテム列挙
        GDSItemConfig.BaseInfo show_item_info = null;
        foreach (var id in ItemIdArray)
        {
            var base_info = GameDataManager.ItemConfig.SearchAll(id);
            var item_type = Prize.TBOX_TYPE.NORMAL;
            if (base_info != null)
            {
                // Rare rank 3 maps to PINK and 2 to GOLD. The first item whose mapped type equals
                // the box type is the one shown in the share message.
                switch (base_info.rare_rank)
                {
                case 3:
                    item_type = Prize.TBOX_TYPE.PINK;
                    break;
                case 2:
                    item_type = Prize.TBOX_TYPE.GOLD;
                    break;
                default:
                    break;
                }
            }
            if (m_tbox_type != item_type)
            {
                continue;
            }

            show_item_info = base_info;
            break;
        }

        // OFFチェックを実行しつつ
        // アイテム種別ごとにメッセージ出す
        if (show_item_info != null && show_item_info.rare_rank >= 2 && MenuShareSNS.CheckRunOff() == false)
        {
            // Rank 3 or higher picks the U modes and rank 2 the S modes, each split by whether
            // this is a dungeon pull (DungeonId not 0).
            var mode = show_item_info.rare_rank >= 3
                            ? (DungeonId == 0)
                                ? MenuShareSNS.Mode.LotteryGetU
                                : MenuShareSNS.Mode.DungeonGetU
                            : (DungeonId == 0)
                                ? MenuShareSNS.Mode.LotteryGetS
                                : MenuShareSNS.Mode.DungeonGetS;
            // The "<ITEM>" placeholder in the mode's message is replaced with the chosen item's
            // name.
            var message = MenuShareSNS.GetMessage(mode).Replace("<ITEM>", show_item_info.GetName());
            
            StartCoroutine(
                MenuShareSNS.RunShare(this, mode, message)
            );
            while ( MenuShareSNS.IsRunning() )
            {
                yield return null;
            }
            MenuShareSNS.EndShare();
        }

        if (_end_callback != null)
        {
            _end_callback();
        }
    }

    private IEnumerator SetupItemParam()
    {
        yield break;
    }

    private void OnResultEnd(GameObject _go)
    {
        // The fade runs through m_coroutiner, so it advances from Update rather than through
        // StartCoroutine.
        m_coroutiner.Start(
            Common.Enumerator.WidgetFade< UIWidget >(
                main.WindowResult.gameObject,
                0f,
                0.3f,
                0f,
                null
            )
        );
        m_is_seq_end = true;
        // Clearing IsWaitStore lets the prize, which was told to wait in OnButtonClick, go on to
        // its end.
        m_prize.IsWaitStore = false;
    }

	private void Update(){
		m_coroutiner.MoveNext();

		switch(m_state){
		// The telops start once no menu fade is playing. Fade is then a holding state until
		// OnButtonClick switches to Playing.
		case State.None:
			if(!MenuFade.IsPlaying() && !m_telop_end){
				StartCoroutine(Play());
				m_telop_end = true;
				m_state = State.Fade;
			}
			break;

		case State.Fade:
			break;

		case State.Playing:
            // The hit sound starts at most once per run, guarded by is_play_hit_bgm.
            if ((m_prize != null) && (m_prize.Result == Prize.RESULT.SUCCESS))
            {
                if (!is_play_hit_bgm)
                {
                    StartCoroutine(PlayHitBGM());
                    is_play_hit_bgm = true;
                }
            }
            if (m_prize != null)
            {
                if (m_prize.IsEnd || m_is_pop_end_10)
                {
                    // A single item goes straight to the share step, and a multi-item pull first
                    // shows the result window. Both set the state back to None, and m_telop_end
                    // keeps None idle.
                    if (ItemIdArray.Length <= 1)
                    {
                        m_state = State.None;
                        StartCoroutine(
                            ShowSNSShareMenu(
                                delegate()
                                {
                                    MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
                                    m_state = State.End;
                                }
                            )
                        );
                    }
                    else
                    {
                        m_state = State.None;
                        StartCoroutine(ShowResult());
                    }
                }
            }
            break;
        case State.End:
            if (!MenuFade.IsPlaying() )
            {
                // IsLottingEnd is raised only after the fade-out has finished and the hit sound
                // has stopped, together with a new fade-in.
                if (m_sd != null && !m_sd.IsPlaying())
                {
                    MenuFade.PlayFadeIn(false, MenuFade.FadeDepth.Bottom);
                    m_is_lotting_end = true;
                }
            }
            break;
		}
	}

	private void OnButtonClick(GameObject _go){
		// Presses before loading finishes or before ItemIdArray is set do nothing.
		if( m_loaded && ItemIdArray != null ){
            // Two or more items use the positioned multi-item call with wait flags that ShowResult
            // and OnResultEnd later release; one item uses only index 0 of the arrays.
            if (ItemIdArray.Length >= 2) {
                m_prize.IsWaitPopIcon = true;
                m_prize.IsWaitStore = true;
                m_prize.OnPoppedUp = delegate ()
                {
                    m_is_pop_end_10 = true;
                };
                m_prize.PlayTreasure(m_tbox_type,
                                        ItemIdArray,
                                        ItemNumArray,
                                        item_pos_array, 0f, 0.5f, 0.1f, false);
            } else {
                m_prize.PlayTreasure(m_tbox_type,
                                        ItemIdArray[0],
                                        (int)ItemNumArray[0],
                                        0f, 0.5f, 0.1f, false, true);
            }
            m_state = State.Playing;

            // Disabling the button's collider keeps the pull from starting twice.
            _go.GetComponent<BoxCollider>().enabled = false;
		
			StartCoroutine( AnimExit() );

SoundManager.Play(SND_TYP.SE, SE_GET_ITEM);

            // Fades the menu widgets under menu_root out over 0.25 s while the treasure plays.
            StartCoroutine(Stop());
        }
    }

    /// <summary>
    /// None covers both before the telops and after Playing has handed off. Fade waits for the
    /// button, Playing follows the prize, and End waits for the final fade and sound.
    /// </summary>
    private enum State
    {
        None,
        Fade,
        Playing,
        End
    }
}
