/*
 * Holds the handlers for script commands. Each public method takes an argument count, an argument
 * array and a publisher object, and returns an IEnumerator that the caller steps once per frame:
 * yield break ends the command, and yield return null makes it wait a frame. Most handlers first
 * check _argc and return early when too few arguments are given. The handlers drive scene changes
 * through SceneManager.RequestEndScene with a parameter object chosen by the current scene name,
 * the talk window through MenuTalk.Instance, screen fades through MenuFade, and also sound, quest
 * state and field visuals. The only shared state is the static sm_is_fade_in_talk_end flag, which
 * TeleportToChurchFromDungeon clears and RunTalk reads and resets. The FinishTalk helper tears
 * down a parented talk window for ToEventScene and RunBattle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class has no instance fields, so every instance shares one static flag and otherwise behaves
/// the same.
/// </summary>
public class GDSRunCmdFunc
{
    /// <summary>
    /// Decides whether RunTalk fades the screen back in after it destroys its talk window. It
    /// starts true. TeleportToChurchFromDungeon sets it false, and RunTalk sets it back to true
    /// right after reading it on its finished-talk path, so one false suppresses one fade-in.
    /// </summary>
    private static bool sm_is_fade_in_talk_end = true;

    /// <summary>
    /// Plays the event whose id is the first argument and keeps the command running until
    /// EventManager stops reporting busy.
    /// </summary>
    public IEnumerator RunEvent( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        // The scene name is read before PlayEvent so the restore flag is already set when the
        // event starts in the dungeon.
        string scene_name = SceneManager.Instance.NowSceneState.SceneName();
        if(scene_name.Equals("Dungeon"))
        {
        	EventManager.IsMapRestore = true;
        }
        string event_id = _argv[0].StringValue;
        EventManager.PlayEvent( event_id );
        // Polling each frame holds back the script's next command until the event finishes.
        while( EventManager.IsBusy ){ yield return null; }
    }

    /// <summary>
    /// The first argument sets StartScreenFadeOut. The optional second sets EndScreenFadeIn; if it
    /// is missing, that bit keeps its previous value.
    /// </summary>
    public IEnumerator EventSettingScreenFade( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        EventManager.SetAttrBit( EventManager.Attribute.StartScreenFadeOut, _argv[0].BoolValue );
        if( _argc >= 2 )
        {
            EventManager.SetAttrBit( EventManager.Attribute.EndScreenFadeIn, _argv[1].BoolValue );
        }
    }

    /// <summary>
    /// Same pattern as the screen fade setting: the first argument sets StartBGMFadeOut and the
    /// optional second sets EndBGMFadeIn.
    /// </summary>
    public IEnumerator EventSettingBGMFade( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        EventManager.SetAttrBit( EventManager.Attribute.StartBGMFadeOut, _argv[0].BoolValue );
        if( _argc >= 2 )
        {
            EventManager.SetAttrBit( EventManager.Attribute.EndBGMFadeIn, _argv[1].BoolValue );
        }
    }

    /// <summary>
    /// Fades the screen out on the top layer, destroys a parented talk window, and then asks the
    /// current Town or Dungeon scene to end with next_scene 3. In any other scene prm stays null,
    /// and RequestEndScene is still called with it.
    /// </summary>
    public IEnumerator ToEventScene( int _argc, ScriptArg[] _argv, object _publisher )
    {
        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
        // Waiting until the fade stops playing means FinishTalk destroys the window only after the
        // screen is covered.
        while(MenuFade.IsPlaying())
        {
            yield return null;
        }
        FinishTalk();

        string scene_name = SceneManager.Instance.NowSceneState.SceneName();
        object prm = null;
        switch( scene_name )
        {
        case "Town":
            prm = new Town3Script.ChangeSceneParam(){ next_scene = 3 };
            break;
        case "Dungeon":
            prm = new DungeonScript.ChangeSceneParam(){ next_scene = 3 };
            break;
        }

        SceneManager.RequestEndScene( null, prm );
        // The loop compares against the name captured before the request, so the command stays
        // alive until the scene has actually switched and the next command runs in the new scene.
        while( scene_name == SceneManager.Instance.NowSceneState.SceneName() ){ yield return null; }
    }

    /// <summary>
    /// Acts only in the Event scene, which it ends with next_scene set to -1.
    /// </summary>
    public IEnumerator ReturnEventScene( int _argc, ScriptArg[] _argv, object _publisher )
    {
        string scene_name = SceneManager.Instance.NowSceneState.SceneName();
        if( scene_name != "Event" ){ yield break; }

        MsSceneState_Event.ChangeSceneParam prm = new MsSceneState_Event.ChangeSceneParam();
        prm.next_scene = -1;

        SceneManager.RequestEndScene( null, prm );
        // The loop also ends when Instance or NowSceneState becomes null, so it never dereferences
        // a missing state while it waits for the name to stop being Event.
        while( SceneManager.Instance != null && SceneManager.Instance.NowSceneState != null
            && string.Equals(SceneManager.Instance.NowSceneState.SceneName(), "Event" ) )
        { yield return null; }
    }

    /// <summary>
    /// The first argument is the fade-in time. Fade-out defaults to 2.0 when only one argument is
    /// given; for example, (1.5) gives SetBGMFadeTime(1.5, 2.0).
    /// </summary>
    public IEnumerator EventSettingBGMFadeTime( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        float fade_in  = _argv[0].FloatValue;
        float fade_out = (_argc >= 2)? _argv[1].FloatValue : 2.0f;
        EventManager.SetBGMFadeTime( fade_in, fade_out );
    }

    /// <summary>
    /// Starts a battle and optionally builds a battle map named by the second argument. UI input is
    /// disabled and an existing talk window is force-stopped before the top-layer fade-out, so no
    /// input reaches the window while the screen darkens. After the fade, the map is built, the
    /// window is destroyed, and the banner is reset, shown for one frame and hidden. A parameter is
    /// then chosen by scene. In any scene other than Town, Event, Field or Dungeon, the command
    /// ends without requesting a scene change.
    /// </summary>
    public IEnumerator RunBattle( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        // The encounter id is the CRC32 hash of the first argument's string, so the same name
        // always gives the same uint id.
        uint enc_id = CRC.CRC32(_argv[0].StringValue);

        string btlmap_id = null;
        if (_argc >= 2) {
            btlmap_id = _argv[1].StringValue;
        }

        GameManager.DisableUIControl();
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk != null ){ menu_talk.IsForceStop = true; }

        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Top);
        while(MenuFade.IsPlaying()){ yield return null; }

        if ( btlmap_id != null )
        {
            // The map is built while the screen is dark, after the fade has finished.
            MapManager.CreateMainMap(btlmap_id, true);
        }

        FinishTalk();
        
        Banner.SetActive(true);
        Banner.Reset();

        // The banner stays active for exactly one frame between Reset and being hidden again.
        yield return null;
        Banner.SetActive(false);


        string scene_name = SceneManager.Instance.NowSceneState.SceneName();
        object prm = null;
        switch( scene_name )
        {
        case "Town":
            // Town asks for next_scene 1 with the encounter id. Event and Field use next_scene 0
            // and mark the battle as an event battle.
            prm = new Town3Script.ChangeSceneParam(){ next_scene=1, encount_id=enc_id };
            break;
        case "Event":
            MsSceneState_Event.ChangeSceneParam event_prm = new MsSceneState_Event.ChangeSceneParam();
            event_prm.next_scene     = 0;
            event_prm.encount_id     = enc_id;
            event_prm.is_event_battle = true;
            prm = event_prm;
            break;
        case "Field":
            FieldScript.ChangeSceneParam field_prm = new FieldScript.ChangeSceneParam();
            field_prm.next_scene     = 0;
            field_prm.encount_id     = enc_id;
            field_prm.is_event_battle = true;
            prm = field_prm;
            break;
        case "Dungeon":
            DungeonScript.ChangeSceneParam dungeon_prm = new DungeonScript.ChangeSceneParam();
            // In the dungeon the battle is flagged as an event boss battle, with
            // need_encount_in_event cleared.
            dungeon_prm.next_scene     = 1;
            dungeon_prm.encount_id     = enc_id;
            dungeon_prm.need_encount_in_event = false;
            dungeon_prm.is_event_boss_battle = true;
            prm = dungeon_prm;
            break;
        default:
            yield break;
        }
        
        SceneManager.RequestEndScene( null, prm );
    }  


    /// <summary>
    /// Runs a quest conversation. The arguments are the quest id, the talk id and a MenuTalk.Type.
    /// There are three paths. If the skip flag is set, the talk commands run without a window and
    /// the flag is cleared. If a talk window already exists, the talk is only reserved in it.
    /// Otherwise a LineTalk window is loaded, played and torn down. The UI control state is saved
    /// first and restored at the end, so a caller that had input disabled keeps it disabled.
    /// </summary>
    public IEnumerator RunTalk( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 3 ){ yield break; }

        Debug.Log("Cmd TalkFunc Bgn");

        // Casting IntValue to uint wraps negative values; for example, -1 becomes 4294967295.
        uint quest_id         = (uint)(_argv[0].IntValue);
        uint talk_id          = (uint)(_argv[1].IntValue);

        if ( RunCmdScript.IsSkipTalkTextFlg )
        {
            IEnumerator itr = GDSTalkText.RunTalkCmd(GameDataManager.DataType.TalkText, quest_id, talk_id);
            // Calling MoveNext and yielding null per step runs the inner iterator across frames
            // without StartCoroutine. The inner iterator's own yielded values are ignored.
            while( itr.MoveNext() ){ yield return null; }
            RunCmdScript.IsSkipTalkTextFlg = false;
            yield break;
        }
        if( MenuTalk.Instance != null )
        {
            // An open window gets the talk queued instead of getting a second window, and this
            // call returns after the reservation.
            IEnumerator itr = TalkReserveQuestTalk(_argc, _argv,_publisher);
            while( itr.MoveNext() ) { yield return null; }
            yield break;
        }

        bool is_enable = GameManager.IsEnableUIControl();
        GameManager.DisableUIControl();

        MenuTalk.Type type = (MenuTalk.Type)(_argv[2].IntValue);
        // Front3D talks skip the full-screen fade and use the window's own FadeIn and FadeOut
        // instead.
        bool need_fade_out = (type != MenuTalk.Type.Front3D);

        ISceneState scene = SceneManager.Instance.NowSceneState;
        MenuTalk.BackGroundType bg_type = MenuTalk.BackGroundType.Default;
        TownBanner town_banner = null;
        if (scene != null)
        {
            switch (scene.SceneName())
            {
            case "Dungeon":
                // In the dungeon the screen is never faded, and the window gets a half-black
                // background.
                need_fade_out = false;
                bg_type = MenuTalk.BackGroundType.HalfBlack;
                break;
            case "Town":
                TownPlaza town_plaza = UnityEngine.Object.FindObjectOfType(typeof(TownPlaza)) as TownPlaza;
                // The town banner is hidden only when the plaza exists, is not already Talking,
                // and the banner is active. town_banner stays non-null only when this code hid it,
                // so the later SetActive(true) restores only what was hidden here.
                if (town_plaza != null && town_plaza.PlazaState != TownPlaza.State.Talking) {
                    town_banner = UnityEngine.Object.FindObjectOfType(typeof(TownBanner)) as TownBanner;
                    if (town_banner != null && town_banner.gameObject.activeInHierarchy) {
                        town_banner.gameObject.SetActive(false);
                    }
                    else {
                        town_banner = null;
                    }
                }
                break;
            }
        }

        if( need_fade_out )
        {
            MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
            // The wait uses IsFadeOut, so it ends once the screen is fully dark rather than when
            // playback merely stops.
            while( MenuFade.IsFadeOut()== false ){ yield return null; }
        }

        MenuResourceManager.LoadResource("LineTalk", 0);
        while( MenuResourceManager.IsLoadedResource("LineTalk") == false )
        {
            // The 0.1-second button block is renewed every frame while loading, so presses stay
            // blocked until the resource is ready.
            MenuUtil.SetButtonDisableTime(0.1f);
            yield return null;
        }

        MenuTalk talk = MenuResourceManager.CreateGameObject<MenuTalk>("LineTalk");
        // RemoveResource comes after CreateGameObject, so the instance already exists when the
        // loaded entry is released.
        MenuResourceManager.RemoveResource("LineTalk");

        if( talk != null )
        {
            GameObject scene_obj = SceneManager.GetActiveSceneRootGameObject();
            // The window is parented to the active scene root. FinishTalk only destroys windows
            // that have a parent.
            if( talk != null && scene_obj != null ){ talk.transform.parent = scene_obj.transform; }
            talk.gameObject.SetActive(true);
            talk.SetTalkType(type);
            talk.BGType = bg_type;

            GDSQuestConfig.QuestBase quest = GameDataManager.QuestConfig.SearchQuestConfig( quest_id );
            // Text is loaded and played only for a quest id that is found in the quest config.
            if( quest != null )
            {
                talk.Quest_LoadTalkText(quest_id, talk_id);

                while( talk.IsLoading )
                {
                    MenuUtil.SetButtonDisableTime(0.1f);
                    yield return null;
                }

                // The fade that matches the one used on the way in brings the screen or the window
                // back.
                if( need_fade_out )
                {
                    MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
                }
                else
                {
                    talk.FadeIn(null);
                }

                if( talk.IsReady )
                {
                    talk.Quest_StartTalk(0, false);
                    Debug.Log("Cmd Talk Bgn");

                    while( true )
                    {
                        // Unity's overloaded == treats a destroyed object as null, so the loop
                        // also ends if another command destroys the window.
                        if( talk == null ){ break; }
                        if( talk.IsTalkEnd ){ break; }
                        yield return null;
                    }

                    Debug.Log("Cmd Talk End");

                    // Fading out before Destroy hides the removal of the window.
                    if( need_fade_out )
                    {
                        MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
                        while( MenuFade.IsFadeOut()== false ){ yield return null; }
                    }
                    else
                    {
                        if( talk != null )
                        {
                            talk.FadeOut(null);
                            while( talk != null && talk.IsFinishedFadeOut == false ){ yield return null; }
                        }
                    }

                    if( talk != null ){ UnityEngine.Object.Destroy(talk.gameObject); Debug.Log("Cmd Talk Destroy"); }
                    // Restores the town banner only if this call hid it.
                    if( town_banner != null ){ town_banner.gameObject.SetActive(true); }

                    // After a false flag from TeleportToChurchFromDungeon, the screen stays dark
                    // for the scene change. The flag is then reset, so later talks fade in again.
                    if (sm_is_fade_in_talk_end)
                    {
                        MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
                    }
                    sm_is_fade_in_talk_end = true;
                }
            }
        }

        // Restores the input state that was saved before DisableUIControl, not simply enabling it.
        GameManager.SetEnableUIControl(is_enable);

        Debug.Log("Cmd TalkFunc End");
        
        yield break;
    }

    /// <summary>
    /// Hides an existing talk window by deactivating it. With a true first argument, the screen
    /// first fades to dark so the window disappears behind the fade. Does nothing when no window
    /// exists.
    /// </summary>
    public IEnumerator PauseTalk( int _argc, ScriptArg[] _argv, object _publisher )
    {
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk == null ){ yield break; }

        if( _argc >= 1 && _argv[ 0 ].BoolValue == true )
        {
            MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
            while( MenuFade.IsFadeOut()== false ){ yield return null; }
        }

        menu_talk.gameObject.SetActive( false );
    }

    /// <summary>
    /// The reverse of PauseTalk. The window is reactivated before the optional fade-in, so it is
    /// visible as the screen clears.
    /// </summary>
    public IEnumerator ResumeTalk( int _argc, ScriptArg[] _argv, object _publisher )
    {
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk == null ){ yield break; }

        menu_talk.gameObject.SetActive( true );

        if( _argc >= 1 && _argv[ 0 ].BoolValue == true )
        {
            MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
            while( MenuFade.IsFadeIn()== false ){ yield return null; }
        }
        // Runs after reactivation, so it works on the now-active hierarchy.
        MenuLayerManager.SetTagInHierarchy( menu_talk.gameObject );
    }

    /// <summary>
    /// Detaching the window from its parent also keeps it alive through FinishTalk, which skips
    /// windows that have no parent. This affects ToEventScene and RunBattle.
    /// </summary>
    public IEnumerator GlobalizeTalkMenu( int _argc, ScriptArg[] _argv, object _publisher )
    {
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk != null ){ menu_talk.transform.parent = null; }
        yield break;
    }

    /// <summary>
    /// The reverse of GlobalizeTalkMenu. The window is parented only when both it and an active
    /// scene root exist.
    /// </summary>
    public IEnumerator LocalizeTalkMenu( int _argc, ScriptArg[] _argv, object _publisher )
    {
        MenuTalk menu_talk = MenuTalk.Instance;
        GameObject scene_obj = SceneManager.GetActiveSceneRootGameObject();
        if( menu_talk != null && scene_obj != null ){ menu_talk.transform.parent = scene_obj.transform; }
        yield break;
    }

    /// <summary>
    /// Loads the sound set named by the first argument. UnLoadSoundSet releases a set by the same
    /// name.
    /// </summary>
    public IEnumerator LoadSoundSet( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        SoundManager.LoadSoundSet( _argv[0].StringValue );
    }

    public IEnumerator UnLoadSoundSet( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        SoundManager.UnloadSoundSet( _argv[0].StringValue );
    }

    /// <summary>
    /// Volume defaults to 1.0 when only the sound id is given.
    /// </summary>
    public IEnumerator PlaySE( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        float volume = 1.0f;
        if( _argc >= 2 )
        {
            volume = _argv[ 1 ].FloatValue;
        }
        SoundManager.Play( SND_TYP.SND_TYP_SE, _argv[ 0 ].IntValue, volume );
    }

    /// <summary>
    /// The arguments are the BGM id, the fade seconds (default 3.0) and the volume (default 1.0).
    /// </summary>
    public IEnumerator ChangeBGM( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        
        int id = _argv[0].IntValue;
        float fade_sec = 3.0f;
        
        if (_argc >= 2) {
        	fade_sec = _argv[1].FloatValue;
        }

        // Id 0 stops the current BGM over the fade time instead of playing; for example, (0, 1.5)
        // fades it out over 1.5 seconds.
        if( id == 0 )
        {
            SoundManager.StopBGM(fade_sec);
            yield break;
        }
        
        float volume = 1.0f;
        if (_argc >= 3) {
            volume = _argv[2].FloatValue;
        }

        SoundManager.Play( SND_TYP.SND_TYP_BGM, id, volume, fade_sec );
    }


    /// <summary>
    /// The fade time comes from the third argument and is 0 when fewer than three arguments are
    /// given. The first argument is the BGM id.
    /// </summary>
    public IEnumerator InterruptBGM( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        float fade_sec = 0;
        if( _argc >= 3 )
        {
        	fade_sec = _argv[2].FloatValue;
        }
        SoundManager.InterruptBGM( _argv[ 0 ].IntValue, fade_sec );
    }

    /// <summary>
    /// Takes the same arguments as ChangeBGM, but id 0 does nothing instead of stopping the music.
    /// The fade seconds go in Play's fifth parameter, with 0.0 in the fourth, whereas ChangeBGM
    /// passes them in the fourth.
    /// </summary>
    public IEnumerator ResumePausedBGM( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        
        int id = _argv[0].IntValue;
        if( id == 0 ){ yield break; }

        float fade_sec = 3.0f;
        if( _argc >= 2 )
        {
            fade_sec = _argv[1].FloatValue;
        }
        
        float volume = 1.0f;
        if (_argc >= 3) {
           volume = _argv[2].FloatValue;
        }

        SoundManager.Play( SND_TYP.SND_TYP_BGM, id, volume, 0.0f, fade_sec);
    }

    /// <summary>
    /// The arguments are a sound id and a seek position, plus an optional third argument.
    /// </summary>
    public IEnumerator SeekAndPauseBGM( int _argc, ScriptArg[] _argv, object _publisher )
    {
    	if (_argc < 2)
    	{
    		yield break;
		}
    	
        SoundData sd = SoundManager.SearchSoundData(_argv[0].IntValue);
        if (sd != null)
        {
            sd.SeekAndPause(_argv[1].IntValue);
            
            // Any third argument, whatever its value, fades the BGM volume to 0 over 1.0 second
            // and then calls Pause(false, 0, -1) on the sound.
            if (_argc > 2)
            {
                SoundManager.FadeVolumeBGM(0, 1.0f);
                while(SoundManager.IsFadingVolumeBGM())
                {
                    yield return null;
                }
                sd.Pause(false, 0, -1);
            }
        }
        
        // An unknown sound id skips everything except this trailing one-frame wait.
        yield return null;
    }    

    /// <summary>
    /// Registers a CONFINEMENT button interrupt. The arguments are the button name, a text id and
    /// an optional condition id (default 0). The publisher is passed along with the event.
    /// </summary>
    public IEnumerator AddButtonInterruptEvent( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }

        // Convert.GetTypeCode returns UInt32 only for a boxed uint, so the unboxing cast below
        // succeeds. A null publisher gives TypeCode.Empty and skips the check.
        if( Convert.GetTypeCode(_publisher) == TypeCode.UInt32 )
        {
            uint publisher_id = (uint)_publisher;
            GDSQuestConfig.QuestBase quest_config = GameDataManager.QuestConfig.SearchQuestConfig( publisher_id );
            if( quest_config != null )
            {
                // A publisher that names a configured quest must have that quest active. Otherwise
                // the event is dropped with a warning. A uint that matches no quest registers
                // without this check.
                GDDQuestStatus.ActiveStatus act_st = PlayDataManager.QuestStatus.SearchActiveStatus( publisher_id );
                if( act_st == null )
                {
                    Debug.LogWarning( "[足止めイベント]発行元クエストが進行中ではないためキャンセル：" + publisher_id );
                    yield break;
                }
            }
        }
        string btn_name     = _argv[0].StringValue;
        object text_id = _argv[1].StringValue;
        // A negative condition argument wraps when cast to uint.
        uint   cond_id = (uint)((_argc >= 3)? _argv[2].IntValue : 0);

        ButtonInterruptManager.AddEvent( ButtonInterruptManager.TYPE.CONFINEMENT, btn_name, new object[]{ text_id }, cond_id, _publisher );
    }

    /// <summary>
    /// Runs every TalkCmdMenu in the scene whose MenuID equals the first argument. Each one gets
    /// the whole argument array and the publisher as an Npc, which is null when the publisher is
    /// not one.
    /// </summary>
    public IEnumerator RunMenu(int _argc, ScriptArg[] _argv, object _publisher)
    {
        if( _argc < 1 ){ yield break; }
        TalkCmdMenu[] menu_list = UnityEngine.Object.FindObjectsOfType( typeof( TalkCmdMenu ) ) as TalkCmdMenu[];
        if( menu_list == null ){ yield break; }
        TalkCmdMenu.CmdInfo info = new TalkCmdMenu.CmdInfo(){ m_arg=_argv, m_npc = _publisher as GDSNPCConfig.Npc,  };
        foreach( TalkCmdMenu menu in menu_list )
        {
            if( menu.MenuID == _argv[ 0 ].StringValue )
            {
                menu.RunMenu( info );
            }
        }
    }



    /// <summary>
    /// Works only in the Town scene with a Town3Script present. UI control is disabled before the
    /// optional wait and the talk teardown.
    /// </summary>
    public IEnumerator JumpSpot( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        string scene_name = SceneManager.Instance.NowSceneState.SceneName();
        if( scene_name != "Town" ){ yield break; }

        Town3Script town = UnityEngine.Object.FindObjectOfType( typeof( Town3Script ) ) as Town3Script;
        if( town == null ){ yield break; }

        GameManager.DisableUIControl();

        // The second argument, when given, is a delay in seconds before anything else happens.
        if( _argc >1 )
        {
            float sec = _argv[ 1 ].FloatValue;
            IEnumerator itr = Common.Enumerator.Wait( sec );
            while( itr.MoveNext() ){ yield return null; }
        }

        MenuTalk talk = MenuTalk.Instance;
        if( talk != null )
        {
            MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
            talk.Quest_FinishTalk();
            bool is_end = false;
            IEnumerator itr = talk.Request( ()=>{ is_end = true; });
            // The callback sets is_end. Stepping Request by hand each frame drives it without
            // StartCoroutine, and the loop stops as soon as the callback fires.
            while( is_end == false ){ itr.MoveNext(); yield return null; }
            // Waiting for the fade-out after Request keeps the spot move hidden behind a dark
            // screen.
            while( MenuFade.IsFadeOut() == false ){ yield return null; }

            TownPlaza plaza = UnityEngine.Object.FindObjectOfType( typeof (TownPlaza ) ) as TownPlaza;
            if( plaza != null ){ plaza.EndTalk(); }
        }

        // ジャンプ先を指定していない場合はスポット選択画面に戻る
        uint spot_id = (uint)(_argv[0].IntValue);
        // The optional third argument is the stack flag passed to MoveSpot and defaults to false.
        bool is_stack = (_argc >= 3)? _argv[2].BoolValue : false;
        if( spot_id != 0 )
        {
            town.MoveSpot( spot_id, is_stack );
        }
        else
        {
            town.BackSpot();
        }
    }


    /// <summary>
    /// The text is looked up by key in the system text, and the window type defaults to 1. The menu
    /// layer is raised before showing and lowered after the window closes, keeping IncLayer and
    /// DecLayer paired. UI control is then enabled whatever its earlier state was.
    /// </summary>
    public IEnumerator ShowCommonWindow( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        MenuLayerManager.IncLayer( true );

        string  text     = GameDataManager.SystemText.SearchTextString( _argv[ 0 ].StringValue );
        MenuCommonUI.WindowType win_type  = (MenuCommonUI.WindowType)((_argc >= 2)? _argv[ 1 ].IntValue : 1 );
        MenuCommonUI.ShowWindow( win_type, text, null );

        while( MenuCommonUI.IsShowing ){ yield return null; }

        MenuLayerManager.DecLayer();
        GameManager.EnableUIControl();
    }

    /// <summary>
    /// Returns at once without waiting. The layer is lowered in the completion callback, so it
    /// stays paired with IncLayer after this command has ended.
    /// </summary>
    public IEnumerator ShowInsertMessage( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        MenuLayerManager.IncLayer( true );
        InsertMessage.RequestInsertTalk( _argv[0].StringValue, 0, new InsertMessage.Param(), () => { MenuLayerManager.DecLayer(); } );

        yield break;
    }
    
    /// <summary>
    /// Shows a tutorial text chosen by an integer type, with an optional delay (default 0.0), and
    /// waits until it is no longer showing.
    /// </summary>
    public IEnumerator ShowTIPS( int _argc, ScriptArg[] _argv, object _publisher )
    {
    	if( _argc < 1 ){ yield break; }

		MenuTutorial.MESSAGE_TYPE msg_type = (MenuTutorial.MESSAGE_TYPE)_argv[0].IntValue;
		float delay = (_argc >= 2) ? _argv[1].FloatValue : 0.0f;

		MenuTutorial.ShowTutorialText( msg_type, delay );

		while( MenuTutorial.IsShowingTutorialText() )
		{
			yield return null;
		}

    	yield break;
    }

    /// <summary>
    /// Loads the MenuImage prefab and names the new object after the image, so HideImage can find
    /// it with GameObject.Find by that name. The object is parented under the talk window, found by
    /// its clone name, when that window exists.
    /// </summary>
    public IEnumerator ShowImage( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        MenuResourceManager.LoadResource("MenuImage", 0 );
        while( MenuResourceManager.IsLoadedResource("MenuImage") == false ){ yield return null; }

        GameObject go = MenuResourceManager.CreateGameObject("MenuImage");
        MenuResourceManager.RemoveResource("MenuImage");

        GameObject parent_go = GameObject.Find(@"Menu_Talk(Clone)");
        if (parent_go != null) {
            go.transform.parent = parent_go.transform;
        }

        go.name = _argv[ 0 ].StringValue;

        MenuImage image = go.GetComponentInChildren<MenuImage>();
        // Loading starts before depth and collider are set. The fade-in waits for loading to
        // finish below.
        image.LoadImage( _argv[0].StringValue );

        if( _argc >= 2 )
        {
            int depth = _argv[1].IntValue;
            image.Depth = depth;
        }

        if( _argc >= 3 && _argv[2].BoolValue == true)
        {
            image.EnableCollider();
        }

        while( image.IsLoading ){ yield return null; }

        if( _argc > 1 )
        {
            GameObject hide_go = GameObject.Find( _argv[ 1 ].StringValue );
            if( hide_go != null )
            {
                MenuImage hide_image = hide_go.GetComponentInChildren<MenuImage>();
                if( hide_image != null )
                {
                    hide_image.FadeOut();
                }
            }
        }

        image.FadeIn();

        if( image.IsEnableCollider == true )
        {
            // With a collider enabled, the command blocks until the image object is destroyed.
            // Unity's null comparison makes a destroyed object compare equal to null.
            while( image != null && image.gameObject != null ){ yield return null; }
        }
    }

    /// <summary>
    /// Fades out the MenuImage under the object with the given name. It does nothing when the
    /// object or the component is missing.
    /// </summary>
    public IEnumerator HideImage( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        GameObject go = GameObject.Find( _argv[ 0 ].StringValue );
        if( go != null )
        {
            MenuImage image = go.GetComponentInChildren<MenuImage>();
            if( image != null )
            {
                image.FadeOut();
            }
        }
    }

	/// <summary>
	/// Counts down by frame time and ends on the first frame after the argument's total has
	/// elapsed. A zero or negative argument returns without yielding.
	/// </summary>
	public IEnumerator Wait( int _argc, ScriptArg[] _argv, object _publisher )
	{
		if( _argc < 1 ){ yield break; }

		float wait = _argv[ 0 ].FloatValue;

		while( wait > 0.0f )
		{
			wait -= Time.deltaTime;
			yield return null;
		}
	}

    /// <summary>
    /// A true argument turns on save flushing, and false turns it off.
    /// </summary>
    public IEnumerator SetEnableSave( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        bool enable_save = _argv[ 0 ].BoolValue;

        if( enable_save == true )
        {
            SaveData.EnableFlush();
        }
        else
        {
            SaveData.DisableFlush();
        }

        yield break;
    }

    /// <summary>
    /// Accepts the command and ends at once without reading any arguments.
    /// </summary>
    public IEnumerator CommonParam( int _argc, ScriptArg[] _argv, object _publisher ){ yield break; }

    /// <summary>
    /// Sets the named global bit flag. GlobalBitFlagOff clears the same flag.
    /// </summary>
    public IEnumerator GlobalBitFlagOn( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        PlayDataManager.FlagStatus.SetGlobalBitFlag( _argv[0].StringValue, true );
    }

    public IEnumerator GlobalBitFlagOff( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        PlayDataManager.FlagStatus.SetGlobalBitFlag( _argv[0].StringValue, false );
    }


    /// <summary>
    /// TimeSpan(hours, minutes, seconds) makes the second argument hours and the third minutes. For
    /// example, (name, 1, 30) at 10:00 local time stores 11:30.
    /// </summary>
    public IEnumerator GlobalTimeFlagSet( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 3 ){ yield break; }
        DateTime time = DateTime.Now + new TimeSpan( _argv[1].IntValue, _argv[2].IntValue, 0 );
        PlayDataManager.FlagStatus.SetGlobalTimeFlag( _argv[0].StringValue, time );
    }

    // 00分になるようグローバルタイムフラグを設定する
    public IEnumerator GlobalTimeFlagSetNextWorldShuffle( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        DateTime now_time = DateTime.Now;
        // Truncates to the current hour and adds one. For example, 14:25:10 gives 15:00:00, and
        // exactly 14:00:00 also gives 15:00:00.
        DateTime time     =  new DateTime(now_time.Year, now_time.Month, now_time.Day, now_time.Hour, 0, 0 ).AddHours( 1 );
        PlayDataManager.FlagStatus.SetGlobalTimeFlag( _argv[0].StringValue, time );
    }

    public IEnumerator GlobalTimeFlagClear( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        // DateTime.MinValue is the value used for a cleared time flag.
        PlayDataManager.FlagStatus.SetGlobalTimeFlag( _argv[0].StringValue, DateTime.MinValue );
    }


    /// <summary>
    /// Defaults to true when no argument is given, and otherwise takes the argument's value.
    /// </summary>
    public IEnumerator PlayTownBGMDelay( int _argc, ScriptArg[] _argv, object _publisher )
    {
        Town3Script.IsDelayBGM = true;
        if( _argc >0 )
        {
            Town3Script.IsDelayBGM = _argv[ 0 ].BoolValue;
        }
        yield break;
    }
    
    public IEnumerator SkipDungeonBGM( int _argc, ScriptArg[] _argv, object _publisher )
    {
    	// Sets the dungeon BGM skip flag on the player data and reads no arguments.
    	PlayDataManager.PlayerData.IsSkipDungeonBGM = true;
    	
    	yield break;
    }

    
    public IEnumerator PlayFieldBGMDelay( int _argc, ScriptArg[] _argv, object _publisher )
    {
        FieldScript.IsDelayBGM = true;
        yield break;
    }

    /// <summary>
    /// Clears the delay flag together with setting the no-play flag, so the town does not play BGM
    /// at all.
    /// </summary>
    public IEnumerator NotPlayTownBGM( int _argc, ScriptArg[] _argv, object _publisher )
    {
        Town3Script.IsDelayBGM = false;
        Town3Script.IsNotPlayBGM = true;
        yield break;
    }

    /// <summary>
    /// Jumps the open talk window to the given index. It does nothing without a window.
    /// </summary>
    public IEnumerator TalkJump( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk == null ){ yield break; }
        menu_talk.Jump( (uint)_argv[0].IntValue );
    }

    /// <summary>
    /// Shows the item-get sequence inside a talk: an icon in a PrizeInBag, then the MenuGet window,
    /// then the storing animation, followed by a two-second hold. The arguments are the item id, a
    /// count (default 1) and an add flag (default true). The whole sequence is skipped while the
    /// talk text skip flag is set.
    /// </summary>
    public IEnumerator TalkGetItem( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        if (  RunCmdScript.IsSkipTalkTextFlg ){ yield break; }


        uint item_id  = (uint)(_argv[0].IntValue);
        uint item_val = (uint)((_argc >= 2)? _argv[1].IntValue : 1);
        bool is_add_item = (_argc >= 3)? _argv[2].BoolValue : true;


        // The layer raised here is lowered on both exits: the early one when no window exists, and
        // the normal end.
        MenuLayerManager.IncLayer( true );

        MenuTalk menu_talk = MenuTalk.Instance;
        // IncLayer has already run, so this early exit lowers the layer to keep the pair balanced.
        if( menu_talk == null ){ MenuLayerManager.DecLayer(); yield break; }
        // Dragging the talk panel stays off for the whole sequence and is re-enabled at the end.
        menu_talk.SetEnableDraggablePanel( false );

        GameManager.DisableUIControl();
        
      
        
        MenuResourceManager.LoadResource("PrizeInBag", 0 );
        while( MenuResourceManager.IsLoadedResource("PrizeInBag") == false ){ yield return null; }
        PrizeInBag bag = MenuResourceManager.CreateGameObject("PrizeInBag").GetComponent<PrizeInBag>();
        MenuResourceManager.RemoveResource("PrizeInBag");

        Transform scene_trans = SceneManager.GetActiveSceneRootTransform();
        bag.transform.parent = scene_trans;
        bag.transform.localPosition = new Vector3( -1000.0f, 0.0f, 0.0f );

        IEnumerator itr_view_icon = null;

        // 武器ID 指定されていないならプレイヤーの初期装備を渡すイベント
        if( item_id == 0 )
        {
            GameDataCommon.JOB cur_job_id = PlayDataManager.PlayerData.PlayerStatus.CurJobID;
            GDSCharaParam.CharaParam chr_param = GameDataManager.CharaParam.SearchCharaParam(cur_job_id);
            if (chr_param != null)
            {
                // If no CharaParam matches the job, item_id stays 0 and the icon is requested for
                // 0.
                item_id = chr_param.init_equip[0];
            }
            itr_view_icon = bag.ViewItemIcon( new Vector2( 320, -568 ), new Vector3( 150, 150, 1 ), item_id );
        }
        else
        {
            itr_view_icon = bag.ViewItemIcon( new Vector2( 320, -568 ), new Vector3( 150, 150, 1 ), item_id );
            // Only a true add flag records the item and advances OBTAIN quest progress. A false
            // flag still shows the full display.
            if( is_add_item == true )
            {
                MenuTalk.Instance.AddItemResult( item_id, (int)item_val );
                GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.OBTAIN);
            }
        }

        // The icon animation runs to completion before MenuGet loads, so the sequence steps run
        // one after another.
        while( itr_view_icon.MoveNext() ){ yield return null; }

        MenuResourceManager.LoadResource("MenuGet", 0 );
        while( MenuResourceManager.IsLoadedResource("MenuGet") == false ){ yield return null; }
        MenuGet menu_get = MenuResourceManager.CreateGameObject("MenuGet").GetComponent<MenuGet>();
        MenuResourceManager.RemoveResource("MenuGet");

        // Tags are set on the window hierarchy before it is parented to the scene root.
        MenuLayerManager.SetTagInHierarchy( menu_get.gameObject );
        menu_get.transform.parent = scene_trans;
        menu_get.CameraDepth = MenuGet.Depth.Talk;
        menu_get.ViewGotItemWindow( item_id );
        while( menu_get.IsEnd == false ){ yield return null; }
        UnityEngine.Object.Destroy( menu_get.gameObject );

        IEnumerator itr_store_item = bag.PlayStoringItemSprite( scene_trans );
        while( itr_store_item.MoveNext() ){ yield return null; }

        float time = 2.0f;
        // Holds for two seconds after storing, before input and dragging return.
        while( time>0.0f ){ time -= Time.deltaTime; yield return null; }
        GameManager.EnableUIControl();
        menu_talk.SetEnableDraggablePanel( true );
        MenuLayerManager.DecLayer();



    }

    /// <summary>
    /// Records the item (count defaults to 1) and advances OBTAIN quest progress with no display or
    /// wait. It is skipped while the talk text skip flag is set.
    /// </summary>
    public IEnumerator TalkGetItemSneakily( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        if( RunCmdScript.IsSkipTalkTextFlg ){ yield break; }

        uint item_id  = (uint)(_argv[0].IntValue);
        int item_val = (_argc >= 2)? _argv[1].IntValue : 1;
        
        MenuTalk.Instance.AddItemResult( item_id, item_val );
         GameDataManager.QuestConfig.UpdatePhase(GDSQuestConfig.PPS_TYPE.OBTAIN);
    }

	/// <summary>
	/// Calls the shared card viewer with accept and effect both true.
	/// </summary>
	public IEnumerator TalkShowQuestCard( int _argc, ScriptArg[] _argv, object _publisher )
	{
		return __TalkShowQuestCard( _argc, _argv, _publisher, true, true );
	}

	/// <summary>
	/// Same viewer, with accept false and effect true.
	/// </summary>
	public IEnumerator TalkShowQuestCardNoAccept( int _argc, ScriptArg[] _argv, object _publisher )
	{
		return __TalkShowQuestCard( _argc, _argv, _publisher, false, true );
	}

	/// <summary>
	/// Same viewer, with accept true and effect false.
	/// </summary>
	public IEnumerator TalkShowQuestCardNoEffect( int _argc, ScriptArg[] _argv, object _publisher )
	{
		return __TalkShowQuestCard( _argc, _argv, _publisher, true, false );
	}

	/// <summary>
	/// Needs a quest id and two selection ids. Dragging on the talk panel is disabled while the
	/// card is viewed and re-enabled afterwards.
	/// </summary>
	private IEnumerator __TalkShowQuestCard( int _argc, ScriptArg[] _argv, object _publisher, bool _accept, bool _is_eff )
	{
		if( _argc < 3 ){ yield break; }

		MenuTalk menu_talk = MenuTalk.Instance;
		if( menu_talk == null ){ yield break; }

		menu_talk.SetEnableDraggablePanel( false );

		uint quest_id  = (uint)( _argv[0].IntValue );
		uint sel01     = (uint)( _argv[1].IntValue );
		uint sel02     = (uint)( _argv[2].IntValue );

        IEnumerator itr = menu_talk.ViewQuestCard( quest_id, sel01, sel02, _accept, _is_eff );
        while( itr.MoveNext() ){ yield return null; }

        menu_talk.SetEnableDraggablePanel( true );
	}

    /// <summary>
    /// Queues a quest talk (quest id, talk id) in the open window. RunTalk also uses it when a
    /// window already exists.
    /// </summary>
    public IEnumerator TalkReserveQuestTalk( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk == null ){ yield break; }

        menu_talk.ReserveQuestTalk( (uint)( _argv[0].IntValue ), (uint)( _argv[1].IntValue ) );
    }

    /// <summary>
    /// Shakes the talk window with 3 waves of size 25 for the given seconds, or 1.0 with no
    /// argument. It returns TalkShake's iterator directly, so the caller steps that iterator as
    /// this command.
    /// </summary>
    public IEnumerator TalkShakeM( int _argc, ScriptArg[] _argv, object _publisher )
    {
        float sec = (_argc>0)? _argv[0].IntValue : 1.0f;
        return   TalkShake( sec, 3, 25 );
    }


    /// <summary>
    /// Force-stops the talk and disables UI for the shake's duration, counted down by frame time,
    /// then restores both. Without a window, it returns without touching UI control.
    /// </summary>
    private IEnumerator TalkShake(float _sec, float _wave_num, float _wave_val)
    {
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk == null ){ yield break; }

        menu_talk.IsForceStop = true;
        GameManager.DisableUIControl();
        menu_talk.ShakeWindow(_sec, _wave_num, _wave_val);
        while (_sec > 0)
        {
            _sec -= Time.deltaTime;
            yield return null;
        }

        menu_talk.IsForceStop = false;
        GameManager.EnableUIControl();
    
    }

    /// <summary>
    /// Plays a bottom-layer fade-in over the given seconds (default 0.5), with true as the first
    /// flag. The talk and UI input are held until the fade stops playing.
    /// </summary>
    public IEnumerator TalkFlash( int _argc, ScriptArg[] _argv, object _publisher )
    {
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk == null ){ yield break; }

        menu_talk.IsForceStop = true;
        GameManager.DisableUIControl();
        float sec = 0.5f;
        if (_argc > 0)
        {
            sec = _argv[0].FloatValue;
        }

    	MenuFade.PlayFadeIn( true, sec, MenuFade.FadeDepth.Bottom, false);
        while(MenuFade.IsPlaying())
        {
            yield return null;
        }

        menu_talk.IsForceStop = false;
        GameManager.EnableUIControl();
    }

     /// <summary>
     /// Reactivates the talk window behind a dark screen, then fades back in and enables UI
     /// control.
     /// </summary>
     public IEnumerator DrawOn_MenutTalk( int _argc, ScriptArg[] _argv, object _publisher )
    {
        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
        while(MenuFade.IsFadeOut() == false){ yield return null; }
        MenuTalk menu_talk = MenuTalk.Instance;
        menu_talk.gameObject.SetActive(true);

        // ステータスメニューが出ていて、ここでオンにしたいなら
        if( MenuTalk.IsEnableMainStatus == false
         && MenuMainStatus.IsEnableMenu() == true )
        {
            MenuMainStatus.DisableMenu();
        }
        // One frame passes between reactivation and the fade-in.
        yield return null;
        MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
        while(MenuFade.IsFadeIn() == false){ yield return null; }
        GameManager.EnableUIControl();
    }

    /// <summary>
    /// Disables UI. In the field it moves the camera to the player and turns the main status menu
    /// on if it is off. It then hides the talk window behind a dark screen and fades back.
    /// </summary>
    public IEnumerator DrawOff_MenutTalk( int _argc, ScriptArg[] _argv, object _publisher )
    {
        GameManager.DisableUIControl();
        FieldScript field = UnityEngine.Object.FindObjectOfType(typeof(FieldScript)) as FieldScript;

        if( field != null )
        {
            field.MoveCameraToPlayerEx( true, true );

            if( MenuMainStatus.IsEnableMenu() == false )
            {
                MenuMainStatus.EnableMenu();
            }
        }

        MenuFade.PlayFadeOut(false, MenuFade.FadeDepth.Bottom);
        while(MenuFade.IsFadeOut() == false){ yield return null; }
        MenuTalk menu_talk = MenuTalk.Instance;
        menu_talk.gameObject.SetActive(false);
        yield return null;
        MenuFade.PlayFadeIn( false, MenuFade.FadeDepth.Bottom );
        while(MenuFade.IsFadeIn() == false){ yield return null; }
    }

    /// <summary>
    /// Plays a clip once on the named object with a cross-fade. A second clip, when given, is
    /// queued to cross-fade in after the first. Nothing happens if the object or the first clip is
    /// missing.
    /// </summary>
    public IEnumerator TalkPlayMotion( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }

        GameObject go = GameObject.Find( _argv[ 0 ].StringValue );
        if( go != null )
        {
            string anime_name =  _argv[ 1 ].StringValue;
            if( go.animation.GetClip( anime_name ) != null )
            {
                AnimationState state = go.animation[ anime_name ];
                // WrapMode.Once makes the first clip play a single time, so the queued clip can
                // follow it.
                state.wrapMode = WrapMode.Once;
                go.animation.CrossFade( anime_name );
                if( _argc > 2 )
                {
                    anime_name = _argv[ 2 ].StringValue;
                    go.animation.CrossFadeQueued( anime_name );
                }
            }
        }
    }

    /// <summary>
    /// Same as TalkPlayMotion, except that it switches to the first clip immediately with Play
    /// instead of cross-fading.
    /// </summary>
    public IEnumerator TalkPlayMotionNoIntp( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }

        GameObject go = GameObject.Find( _argv[ 0 ].StringValue );
        if( go != null )
        {
            string anime_name =  _argv[ 1 ].StringValue;
            if( go.animation.GetClip( anime_name ) != null )
            {
                AnimationState state = go.animation[ anime_name ];
                state.wrapMode = WrapMode.Once;
                go.animation.Play( anime_name );
                if( _argc > 2 )
                {
                    anime_name = _argv[ 2 ].StringValue;
                    go.animation.CrossFadeQueued( anime_name );
                }
            }
        }
    }

    public IEnumerator ChangeAnimationWrapMode( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }

        GameObject go = GameObject.Find( _argv[ 0 ].StringValue );
        if( go != null && go.animation != null )
        {
                // The integer is cast straight to the WrapMode enum and applied to the whole
                // Animation component.
                go.animation.wrapMode = (WrapMode)_argv[1].IntValue;
        }
    }

    /// <summary>
    /// Holds the script while the named clip is playing. It returns at once when the object is
    /// missing or the clip is not playing.
    /// </summary>
    public IEnumerator WaitPlayMotion( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }

        GameObject go = GameObject.Find( _argv[ 0 ].StringValue );
        if( go != null )
        {
            string      anime_name =  _argv[ 1 ].StringValue;
            Animation   anim       = go.animation;
            while( anim != null && anim.IsPlaying( anime_name ) ) { yield return null; }
        }
    }

    public IEnumerator TalkSendLetterMessage( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk == null ){ yield break; }

        uint letter_id = _argv[0].UIntValue;
        // Letter id 0 is ignored, and nothing is reserved.
        if( letter_id == 0 ){ yield break; }
        menu_talk.ReserveSendLetterResult( letter_id );
    }

    public IEnumerator TalkCondisionSrore( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }
        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk == null ){ yield break; }
        
        // Both a phase of 0 and a phase number of 0 are ignored. The byte cast keeps only the low
        // 8 bits, so 257 becomes 1.
        uint  phase = _argv[0].UIntValue;
        if( phase == 0 ){  yield break; }

        byte phase_no = (byte)_argv[1].UIntValue;
        if( phase_no == 0 ){  yield break; }

        menu_talk.ReserveUpdateConditionStore( phase, phase_no );
    }


    public IEnumerator ShowTutorialArrow( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 3 ){ yield break; }
        
        Debug.Log("ShowTutorialArrow");
        
        // Y is negated, so script values count downward; for example, (dir, 100, 200) puts the
        // arrow at (100, -200).
        MenuCommonUI.ShowTutorialArrow( (MenuCommonUI.Direction)_argv[ 0 ].IntValue, new Vector2( _argv[ 1 ].FloatValue, -_argv[ 2 ].FloatValue ) );
        yield break;
    }

    public IEnumerator HideTutorialArrow( int _argc, ScriptArg[] _argv, object _publisher )
    {
        MenuCommonUI.HideTutorialArrow();
        yield break;
    }

    public IEnumerator TalkWaitCheckQuest( int _argc, ScriptArg[] _argv, object _publisher )
    {
        // Finds the window with FindObjectOfType rather than MenuTalk.Instance. Dragging and the
        // talk are locked during the quest list tutorial and then released.
        MenuTalk menu_talk = UnityEngine.Object.FindObjectOfType(typeof(MenuTalk)) as MenuTalk;
        if( menu_talk == null ){ yield break; }

        menu_talk.SetEnableDraggablePanel( false );
        menu_talk.IsForceStop = true;

        MenuTutorial.ShowTutorial( MenuTutorial.CMD_TYPE.QUEST_LIST_00 );

        while( MenuTutorial.IsPlaying() ){ yield return null; }

        menu_talk.IsForceStop = false;
        menu_talk.SetEnableDraggablePanel( true);
    }

    public IEnumerator TalkWaitSetRune( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }

        MenuTalk menu_talk = UnityEngine.Object.FindObjectOfType(typeof(MenuTalk)) as MenuTalk;
        if( menu_talk == null ){ yield break; }


        MenuTutorial.ShowTutorial( MenuTutorial.CMD_TYPE.SET_RUNE_00 );

        while( MenuTutorial.IsPlaying() ){ yield return null; }

        // Once the tutorial ends, the talk jumps to the first argument if at least two skills are
        // equipped, and otherwise to the second.
        bool is_end = ( PlayDataManager.PlayerData.CurEquipHandle.SkillNum >= 2 );
        uint idx = ( is_end )? (uint)_argv[ 0 ].IntValue : (uint)_argv[ 1 ].IntValue;
        menu_talk.Jump( idx );
    }

    public IEnumerator TalkRuneJunction( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }

        MenuTalk menu_talk = UnityEngine.Object.FindObjectOfType(typeof(MenuTalk)) as MenuTalk;
        if( menu_talk == null ){ yield break; }

        // Same branch as TalkWaitSetRune, without showing the tutorial first.
        bool is_ok = ( PlayDataManager.PlayerData.CurEquipHandle.SkillNum >= 2 );
        uint idx = ( is_ok )? (uint)_argv[ 0 ].IntValue : (uint)_argv[ 1 ].IntValue;
        menu_talk.Jump( idx );
    }

    public IEnumerator TutorialShowArrowUntilOutTown( int _argc, ScriptArg[] _argv, object _publisher )
    {
        // Starts the out-of-town tutorial and returns without waiting for it.
        MenuTutorial.ShowTutorial( MenuTutorial.CMD_TYPE.OUT_TOWN_00 );
        yield break;
    }

    public IEnumerator TalkWaitChangeEquip( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 3 ){ yield break; }

        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk == null ){ yield break; }

        uint chk_item = (uint)_argv[0].IntValue;
        // An item that is already equipped skips the tutorial. Otherwise the tutorial runs and the
        // equip state is checked again afterwards.
        bool is_equip = PlayDataManager.PlayerData.PlayerStatus.IsEquip( chk_item );

        if( is_equip == false )
        {
            MenuTutorial.ShowTutorial( MenuTutorial.CMD_TYPE.CHANGE_EQUIP_00 );

            while( MenuTutorial.IsPlaying() ){ yield return null; }
            
            is_equip = PlayDataManager.PlayerData.PlayerStatus.IsEquip( chk_item );
        }

        // Jumps to the second argument when the item is equipped, and otherwise to the third.
        uint idx = ( is_equip == true )? (uint)_argv[ 1 ].IntValue : (uint)_argv[ 2 ].IntValue;
        menu_talk.Jump( idx );
    }


    public IEnumerator SetPrincess( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        // The cast to ushort keeps only the low 16 bits of the value.
        PlayDataManager.PlayerData.PrincessID = (ushort)_argv[ 0 ].IntValue;
    }
    
    public IEnumerator HealPlayer( int _argc, ScriptArg[] _argv, object _publisher )
    {
    	if (_argc >= 1)
    	{
    		// With an index, only that party member is healed. An out-of-range index returns
    		// before the status refresh.
    		int idx = _argv[ 0 ].IntValue;
    		if( idx < 0 || idx >= PlayDataManager.PlayerData.PartyNum ){ yield break; }
    		PlayDataManager.PlayerData.PartyStatus[idx].NowHp = PlayDataManager.PlayerData.PartyStatus[idx].MaxHp;
    		PlayDataManager.PlayerData.PartyStatus[idx].NowMp = PlayDataManager.PlayerData.PartyStatus[idx].MaxMp;
		}
		else
		{
			// With no argument, every non-null party entry gets full HP and MP.
			foreach(GDDCharaStatus status in PlayDataManager.PlayerData.PartyStatus)
			{
				if( status == null ) { continue; }
				status.NowHp = status.MaxHp;
				status.NowMp = status.MaxMp;

			}
		}

        // Refreshes the main status display after healing.
        MenuMainStatus.UpdateMainStatusMenu(true);
    }


	public System.Collections.IEnumerator SetFieldID( int _argc, ScriptArg[] _argv, object _publisher )
	{
        if( _argc < 1 ){ yield break; }

        PlayDataManager.PlayerData.CurFieldID = (uint)(_argv[ 0 ].IntValue);
	}

    public IEnumerator SetMapID( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        PlayDataManager.PlayerData.CurMapID = (uint)(_argv[ 0 ].IntValue);
    }
    
	public System.Collections.IEnumerator AddItem( int _argc, ScriptArg[] _argv, object _publisher )
	{
        if( _argc < 1 ){ yield break; }

        uint item_id  = (uint)( _argv[0].IntValue );
        uint item_num = (uint)( (_argc > 1)? _argv[ 1 ].IntValue : 1 );
        // Adds the item id to the quest status's condition items.
        PlayDataManager.QuestStatus.AddCondItem( item_id );
	}

    /// <summary>
    /// The arguments are the quest id, a show-card flag and an optional effect flag (default true).
    /// The card finishes showing before the quest is added. AddActiveQuest gets true here, and
    /// AcceptQuestOnlyClient is identical except that it passes false.
    /// </summary>
    public IEnumerator AcceptQuest( int _argc, ScriptArg[] _argv, object _publisher )
    {
        Debug.Log( "AcceptQuest Bgn" );
        if( _argc < 2 ){ yield break; }

        uint id = (uint)( _argv[0].IntValue );
        bool is_show = _argv[ 1 ].BoolValue;
        bool is_show_eff = (_argc < 3) ? true : _argv[ 2 ].BoolValue;

        Debug.Log( "ID:" + id );
        if( is_show == true )
        {
            IEnumerator show_card_itr = __ShowQuestCard( id, QuestCard.Telop.Accept, is_show_eff );
            while( show_card_itr.MoveNext() ){ yield return null; }
        }

        GameDataManager.QuestConfig.AddActiveQuest( id, true );
        Debug.Log( "AcceptQuest End" );
    }

    public IEnumerator AcceptQuestOnlyClient( int _argc, ScriptArg[] _argv, object _publisher )
    {
        Debug.Log( "AcceptQuestOnlyClient Bgn" );
        if( _argc < 2 ){ yield break; }

        uint id = (uint)( _argv[0].IntValue );
        bool is_show = _argv[ 1 ].BoolValue;
        bool is_show_eff = (_argc < 3) ? true : _argv[ 2 ].BoolValue;

        Debug.Log( "ID:" + id );
        if( is_show == true )
        {
            IEnumerator show_card_itr = __ShowQuestCard( id, QuestCard.Telop.Accept, is_show_eff );
            while( show_card_itr.MoveNext() ){ yield return null; }
        }

        GameDataManager.QuestConfig.AddActiveQuest( id, false );
        Debug.Log( "AcceptQuest End" );
    }

    /// <summary>
    /// The show and clear flags both default to true. The completion card finishes before the quest
    /// is removed with true as the last argument. EndQuestOnlyClient passes false there instead.
    /// </summary>
    public IEnumerator EndQuest( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        uint id = (uint)( _argv[0].IntValue );
        bool is_show = (_argc >= 2)? _argv[ 1 ].BoolValue : true;
        bool is_clear = (_argc >= 3)? _argv[ 2 ].BoolValue : true;

        if( is_show == true )
        {
            IEnumerator show_card_itr = __ShowQuestCard( id, QuestCard.Telop.Complete );
            while( show_card_itr.MoveNext() ){ yield return null; }
        }

        GameDataManager.QuestConfig.RemoveActiveQuest( id, is_clear, true );
    }

    public IEnumerator EndQuestOnlyClient( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        uint id = (uint)( _argv[0].IntValue );
        bool is_show = (_argc >= 2)? _argv[ 1 ].BoolValue : true;
        bool is_clear = (_argc >= 3)? _argv[ 2 ].BoolValue : true;

        if( is_show == true )
        {
            IEnumerator show_card_itr = __ShowQuestCard( id, QuestCard.Telop.Complete );
            while( show_card_itr.MoveNext() ){ yield return null; }
        }

        GameDataManager.QuestConfig.RemoveActiveQuest( id, is_clear, false );
    }

    /// <summary>
    /// The quest config, the base status, the active status and the phase entry must all exist, or
    /// nothing changes.
    /// </summary>
    public IEnumerator SetQuestPhase( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }
        uint id = (uint)( _argv[0].IntValue );
        uint phase_no = (uint)( _argv[ 1 ].IntValue );

        GDSQuestConfig.QuestBase quest = GameDataManager.QuestConfig.SearchQuestConfig( id );
        GDDQuestStatus.BaseStatus b_status = PlayDataManager.QuestStatus.GetBaseStatus( id );
        GDDQuestStatus.ActiveStatus act_st = PlayDataManager.QuestStatus.SearchActiveStatus( id );
        // The phase number is cast to byte, so 300 looks up phase 44.
        GDSQuestConfig.Phase phase = ( quest != null )? quest.SearchPhase((byte)phase_no) : null;
        if( quest == null || b_status == null
         || act_st == null || phase == null ){ yield break; }

        // Writes the phase to both statuses and resets the purposes for it. Local flags are then
        // updated and the phase's begin commands run, in that order.
        b_status.PhaseNo = (byte)phase_no;
        act_st.phase_no  = (byte)phase_no;
        act_st.SetupPurposeClear( (byte)phase.PurposeCnt, (byte)phase_no );

        PlayDataManager.FlagStatus.UpdateLocalFlag( false );
        QuestUtil.RunPhaseBgnCmd( id, false );
    }

    /// <summary>
    /// Sets or clears one purpose bit in the active status.
    /// </summary>
    public IEnumerator SetQuestClearPurposeBit( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 3 ){ yield break; }
        uint id = (uint)( _argv[0].IntValue );
        int pps_idx = ( _argv[ 1 ].IntValue );
        bool bit = _argv[2].BoolValue;

        GDDQuestStatus.ActiveStatus act_st = PlayDataManager.QuestStatus.SearchActiveStatus( id );
        if( act_st == null ){ yield break; }
        act_st.SetPurposeClear( pps_idx, bit );

        // Only setting the bit runs that purpose's command list as a Quest script, given the quest
        // id. Clearing the bit runs nothing.
        if( bit == true )
        {
            GDSQuestConfig.QuestBase quest = GameDataManager.QuestConfig.SearchQuestConfig(id);

            if (quest != null)
            {
                GDSQuestConfig.Phase phase = quest.SearchPhase((byte)act_st.phase_no);
                if (phase != null)
                {
                    GDSQuestConfig.Purpose pps = phase.GetPurpose( pps_idx );
                    if( pps != null )
                    {
                        RunCmdScript.Run( pps.cmd_list, RunCmdScript.Type.Quest, id);
                    }
                }
            }
        }
    }

    public IEnumerator ShowQuestCard( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }

        // The second argument is cast straight to the Telop enum, and the effect flag keeps its
        // default of true.
        IEnumerator show_card_itr = __ShowQuestCard( (uint)_argv[0].IntValue, (QuestCard.Telop)_argv[1].IntValue );
        while( show_card_itr.MoveNext() ){ yield return null; }
    }

    /// <summary>
    /// Shows the quest card with UI input disabled and destroys it when viewing ends. It then marks
    /// the active status as shown and restores the earlier UI control state.
    /// </summary>
    private IEnumerator __ShowQuestCard( uint _id, QuestCard.Telop _telop, bool _is_show_eff = true )
    {
        bool enable = GameManager.IsEnableUIControl();
        GameManager.DisableUIControl();
        MenuResourceManager.LoadResource("QuestCardUIRoot", 0 );
        while( MenuResourceManager.IsLoadedResource("QuestCardUIRoot") == false ){ yield return null; }

        GameObject go = MenuResourceManager.CreateGameObject("QuestCardUIRoot");
        MenuResourceManager.RemoveResource("QuestCardUIRoot");
        if( go != null )
        {
            QuestCardUIRoot quest_card_root = go.GetComponent<QuestCardUIRoot>();
            
            // Unity's implicit bool is false for a null or destroyed object, so in that case the
            // card stays unparented.
            if( SceneLoader.Instance.CurrentSceneGameObject )
            {
                quest_card_root.transform.parent = SceneLoader.Instance.CurrentSceneGameObject.transform;
            }
            
            quest_card_root.transform.localPosition = new Vector3( 100, 0, 0 );
            quest_card_root.IsShowGettingTransItem = _is_show_eff;
            quest_card_root.ViewQuestProgress( _id, _telop, 0.0f, QuestCardUIRoot.AppearType.Fade );
            while( quest_card_root.IsViwing ){ yield return null; }
            UnityEngine.Object.Destroy( go );
        }

        // The shown flag is set even when the card object could not be created.
        GDDQuestStatus.ActiveStatus act_st = PlayDataManager.QuestStatus.SearchActiveStatus( _id );
        if( act_st != null )
        {
            act_st.is_showed_achieve = true;
        }
        GameManager.SetEnableUIControl(enable);
    }

    public IEnumerator UpdateQuestStatusMenuFlag( int _argc, ScriptArg[] _argv, object _publisher )
    {
        // Sets the flag only and reads no arguments.
        PlayDataManager.IsQuestStatusChangeMenu = true;
        yield break;
    }

    /// <summary>
    /// Both level setters accept their command and end without doing anything.
    /// </summary>
    public IEnumerator SetCreateLv( int _argc, ScriptArg[] _argv, object _publisher ){ yield break; }
    public IEnumerator SetGatherLv( int _argc, ScriptArg[] _argv, object _publisher ){ yield break; }

    public IEnumerator LoadEffect( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break ;}
        // The effect is loaded into the command effect group.
        EffectManager.LoadResourceRequest( _argv[0].StringValue, EffectManager.GROUP_ID.COMMAND_EFF );
    }

    public IEnumerator DeleteEffect( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        EffectManager.RemoveResource( _argv[0].StringValue, 1 );
    }

    /// <summary>
    /// The offset comes from arguments 1 to 3, and any that are missing stay 0.
    /// </summary>
    public IEnumerator PlayEffect( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break ;}

        Vector3 pos = new Vector3( 0, 0, 0 );

        if( _argc > 1 ){  pos.x = _argv[ 1 ].FloatValue; }
        if( _argc > 2 ){  pos.y = _argv[ 2 ].FloatValue; }
        if( _argc > 3 ){  pos.z = _argv[ 3 ].FloatValue; }
        GameObject eff = EffectManager.CreateGameObject( _argv[0].StringValue, true );

        if( eff != null  )
        {
            MenuTalk menu_talk = MenuTalk.Instance;
            // Prefers the UIRoot named RootTalk under the talk window and falls back to the first
            // UIRoot. With none, the effect stays where CreateGameObject put it.
            UIRoot[] rootTalk = menu_talk.GetComponentsInChildren<UIRoot>();
            if( rootTalk.Length > 0 )
            {
                GameObject goRoot = rootTalk[0].gameObject;
                foreach( UIRoot rt in rootTalk ) {
                    if( rt.name == @"RootTalk" ) {
                        goRoot = rt.gameObject;
                        break;
                    }
                }
                eff.transform.parent        = goRoot.transform;
                eff.transform.position      = goRoot.transform.position;
                // The final local position is the root's local position plus the offset. For
                // example, a root at (0,10,0) with arguments (name, 5, 0, 0) gives (5,10,0).
                eff.transform.localPosition = goRoot.transform.localPosition + pos;
                // The effect is turned 180 degrees around Y.
                eff.transform.eulerAngles = new Vector3( 0.0f, 180f, 0.0f );
            }
        }
    }

	/// <summary>
	/// Raises the icon's alpha from its current value by deltaTime / fadeTime each frame, then pins
	/// it at exactly 1 to remove overshoot. For example, a fadeTime of 0.5 at 60 fps adds about
	/// 0.033 per frame, so about 30 frames from 0. Starting at or above 1 skips the loop.
	/// </summary>
	public IEnumerator DrawOn_FieldMapIcon( int _argc, ScriptArg[] _argv, object _publisher )
	{
		if( _argc < 2 ){ yield break; }

		FieldScript field = UnityEngine.Object.FindObjectOfType(typeof(FieldScript)) as FieldScript;
		if( field != null )
		{
			string iconName = _argv[ 0 ].StringValue;
			float fadeTime = _argv[ 1 ].FloatValue;
			
			float alpha = field.MapIcon_GetOfsAlpha( iconName );
		    while( alpha < 1.0f )
		    {
		        alpha += Time.deltaTime / fadeTime;
	            field.MapIcon_SetOfsAlpha( iconName, alpha );
		        yield return null;
		    }
            field.MapIcon_SetOfsAlpha( iconName, 1.0f );
		}
	}	

	/// <summary>
	/// The reverse of DrawOn_FieldMapIcon: it lowers the alpha toward 0 and pins it at 0.
	/// </summary>
	public IEnumerator DrawOff_FieldMapIcon( int _argc, ScriptArg[] _argv, object _publisher )
	{
		if( _argc < 2 ){ yield break; }

		FieldScript field = UnityEngine.Object.FindObjectOfType(typeof(FieldScript)) as FieldScript;
		if( field != null )
		{
			string iconName = _argv[ 0 ].StringValue;
			float fadeTime = _argv[ 1 ].FloatValue;
			
			float alpha = field.MapIcon_GetOfsAlpha( iconName );
		    while( alpha > 0.0f )
		    {
		        alpha -= Time.deltaTime / fadeTime;
	            field.MapIcon_SetOfsAlpha( iconName, alpha );
		        yield return null;
		    }
            field.MapIcon_SetOfsAlpha( iconName, 0.0f );
		}
	}	

	/// <summary>
	/// Same fade-in logic, applied to the OffsetAlpha of a FieldButton on the named object.
	/// </summary>
	public IEnumerator DrawOn_FieldPoint( int _argc, ScriptArg[] _argv, object _publisher )
	{
		if( _argc < 2 ){ yield break; }
		
		GameObject go = GameObject.Find( _argv[ 0 ].StringValue );
		if( go == null ){ yield break; }

        FieldButton button = go.GetComponent<FieldButton>();
        if( button != null )
        {
            float fade_time = _argv[ 1 ].FloatValue;
			float alpha = button.OffsetAlpha;
		    while( alpha < 1.0f )
		    {
		        alpha += Time.deltaTime / fade_time;
                button.OffsetAlpha = alpha;
		        yield return null;
		    }
            button.OffsetAlpha = 1.0f;
        }
	}	

	/// <summary>
	/// Fades the button's OffsetAlpha down to exactly 0.
	/// </summary>
	public IEnumerator DrawOff_FieldPoint( int _argc, ScriptArg[] _argv, object _publisher )
	{
		if( _argc < 2 ){ yield break; }

		GameObject go = GameObject.Find( _argv[ 0 ].StringValue );
		if( go == null ){ yield break; }
		
        FieldButton button = go.GetComponent<FieldButton>();
        if( button != null )
        {
            float fade_time = _argv[ 1 ].FloatValue;
			float alpha = button.OffsetAlpha;
		    while( alpha > 0.0f )
		    {
		        alpha -= Time.deltaTime / fade_time;
                button.OffsetAlpha = alpha;
		        yield return null;
		    }
            button.OffsetAlpha = 0.0f;
        }
	}	


    public IEnumerator UpdateFieldLock( int _argc, ScriptArg[] _argv, object _publisher )
	{
		FieldScript field = UnityEngine.Object.FindObjectOfType(typeof(FieldScript)) as FieldScript;
        // Refreshes the point locks only when a FieldScript exists.
        if( field != null ){ field.UpdatePointLock(); }
        yield break;
	}

    public IEnumerator UpdateFieldObject( int _argc, ScriptArg[] _argv, object _publisher )
	{
		FieldScript field = UnityEngine.Object.FindObjectOfType(typeof(FieldScript)) as FieldScript;
        if( field != null )
        {
            // Steps ResetMapObject to completion before the command ends.
            IEnumerator itr = field.ResetMapObject();
            while( itr.MoveNext() ){ yield return null; }
        }
        yield break;
	}

    /// <summary>
    /// Queues a field event chosen by name. Unknown names do nothing.
    /// </summary>
    public IEnumerator RunFieldEvent( int _argc, ScriptArg[] _argv, object _publisher )
    {
        FieldScript field = UnityEngine.Object.FindObjectOfType(typeof(FieldScript)) as FieldScript;
        if( field != null
         && _argv.Length >= 1 )
        {
            switch( _argv[ 0 ].StringValue )
            {
            case "Stone":
                FieldEvent.AddEvent( new FieldEventStone( field ) ); break;
            case "Enter":
                // Enter is queued only when stamina covers the dungeon entry cost, and otherwise
                // the stamina window is shown. Both Enter and TalkNPC unbox the publisher as uint,
                // which throws unless it is a boxed uint.
                if (PlayDataManager.PlayerData.IsEnableStaminaPoint(GameDataManager.OutSideParam.delta_stamina_point_dungeon_in))
                {
                    FieldEvent.AddEvent(new FieldEventEnterSelect(field, (uint)_publisher));
                }
                else
                {
                    field.ShowStaminaWindow();
                }
                 break;
            case "TalkNPC":
                // The NPC id is the second argument, and the optional third argument is the talk
                // id (default 0).
                uint talk_id = (_argc > 2)? _argv[2].UIntValue : 0u;
                FieldEvent.AddEvent( new FieldEventTalkNPC( field, (uint)_publisher, _argv[ 1 ].UIntValue, talk_id ) );
                break;
            }
        }
        yield break;
    }

    public IEnumerator ChangePointAttribute( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }
        GameObject go = GameObject.Find( _argv[ 0 ].StringValue );
        if( go == null ){ yield break; }
        FieldButton button = go.GetComponent<FieldButton>();
        if( button != null )
        {
            // After changing the attribute, all point states are refreshed if a FieldScript
            // exists.
            button.Attr = (FieldButton.Attribute)_argv[ 1 ].IntValue;
            FieldScript field = UnityEngine.Object.FindObjectOfType(typeof(FieldScript)) as FieldScript;
            if( field != null )
            {
                field.UpdatePointStateAll();
            }
        }
    }

//############################################################TrackingStory
    public IEnumerator KPI_Progress( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }
        // Reserves story tracking for the given id.
        TrackingUtility.ReserveTrackStory( (uint)(_argv[0].IntValue) );
    }
//############################################################TrackingStory

//---------------------------------------------------------- GooglePlayGames
    public IEnumerator RequestGoogleAchievement( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 2 ){ yield break; }
        // The achievement enum comes from an integer, and a string is the second argument. The
        // unlock is stepped to completion.
        IEnumerator itr = GameManager.UnlockAchievement( (GooglePlayUtility.Achievement)_argv[0].IntValue, _argv[1].StringValue );
        while( itr.MoveNext() ){ yield return null; }
    }

//---------------------------------------------------------- Utility

	public IEnumerator SetEnableQuestCommunication( int _argc, ScriptArg[] _argv, object _publisher )
	{
        if( _argc < 1 ){ yield break; }
        // Sets whether quest update requests are enabled.
        PlayDataManager.IsEnableQuestUpdateRequest = _argv[0].BoolValue;
	}

    /// <summary>
    /// Returns the player to a town map. It closes the talk window behind a fade and sends dungeon
    /// exit requests when the current map is a dungeon. It then updates the position data and ends
    /// the scene with a parameter chosen by scene.
    /// </summary>
    public static IEnumerator TeleportToChurchFromDungeon( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if( _argc < 1 ){ yield break; }

        MenuTalk menu_talk = MenuTalk.Instance;
        if( menu_talk != null )
        {
            // The RunTalk that next finishes a talk skips its closing fade-in and resets this
            // flag, so the screen stays dark into the scene change.
            sm_is_fade_in_talk_end = false;

            // 帰還する時に文章が残っていると面倒なので綺麗にしておく
            menu_talk.IsForceStop = true;

            // とりあえず文字を消す。帰還先で再度会話する場合があるので、文字を戻すのはクエスト会話のみ
            menu_talk.Quest_FinishTalk();

            MenuFade.PlayFadeOut( false, MenuFade.FadeDepth.Bottom );
            bool is_end = false;
            IEnumerator itr = menu_talk.Request(()=>{ is_end = true; });
            // The callback sets is_end, and Request is stepped by hand each frame until it fires.
            while( is_end == false ){ itr.MoveNext(); yield return null; }

            menu_talk.TalkEnd();
        }

        uint map_id = PlayDataManager.PlayerData.CurMapID;
        // The four requests go into one task: boss reward lot, route complete, get rank and exit
        // dungeon. Rank level and Event or Normal type both come from the current rank id.
        if (GDSMapConfig.GetMapType(map_id) == GDSMapConfig.MAP_TYPE.DUNGEON)
        {
            byte rank_id = PlayDataManager.DungeonStatus.CurrentDungeonState.CurrentRankId;
            var req1 = new Net.DungeonBattleStoredAction.RequestParam_rank_boss_reward_lot();
            var req2 = new Net.DungeonBattleStoredAction.RequestParam_route_complete();
            var req3 = new Net.DungeonOpenStoredAction.RequestParam_get_rank();
            var req4 = new Net.DungeonBattleStoredAction.RequestParam_exit_dungeon();
            req1.dungeon_id = (int)map_id;
            req1.rank = GDSDungeonConfig.Rank.GetLv(rank_id);
            req1.type = GDSDungeonConfig.Rank.IsEvent(rank_id) ? Net.ApiCommonData.DungeonType.Event : Net.ApiCommonData.DungeonType.Normal;
            req3.dungeon_id = req1.dungeon_id;

            Net.DungeonBattleStoredAction.ResponseParam_rank_boss_reward_lot res1 = null;
            Net.DungeonBattleStoredAction.ResponseParam_route_complete res2 = null;
            Net.DungeonOpenStoredAction.ResponseParam_get_rank res3 = null;
            Net.DungeonBattleStoredAction.ResponseParam_exit_dungeon res4 = null;

            var task = new Net.ActionTask();
            task.Add(Net.ActionApi.DungeonBattleStored_rank_boss_reward_lot(req1), (x, y) => res1 = Net.ActionApi.DungeonBattleStored_rank_boss_reward_lotResponse(x));
            task.Add(Net.ActionApi.DungeonBattleStored_route_complete(req2), (x, y) => res2 = Net.ActionApi.DungeonBattleStored_route_completeResponse(x));
            task.Add(Net.ActionApi.DungeonOpenStored_get_rank(req3), (x, y) => res3 = Net.ActionApi.DungeonOpenStored_get_rankResponse(x));
            task.Add(Net.ActionApi.DungeonBattleStored_exit_dungeon(req4), (x, y) => res4 = Net.ActionApi.DungeonBattleStored_exit_dungeonResponse(x));

            var task_id = NetTask.Regist(task);
            // Polls NetTask each frame until the bundled requests are done, before any position
            // data changes.
            while (!NetTask.IsDone(task_id)) { yield return null; }
        }

        // The destination becomes both the current map and the last town, with the town spot set
        // to Dungeon.
        PlayDataManager.PlayerData.CurMapID = _argv[ 0 ].UIntValue;
        PlayDataManager.PlayerData.LastTownID = _argv[ 0 ].UIntValue;
        PlayDataManager.PlayerData.CurTownSpot = GDSTownConfig.SPOT_TYPE.Dungeon;
        if (_argc >= 2)
        {
            string point_id = _argv[ 1 ].StringValue;
            // When a point is given, it sets both the last town point and the current map point.
            // The Field parameter below reads those values, which is why they are written first.
            PlayDataManager.PlayerData.LastTownPoint = point_id;
            PlayDataManager.PlayerData.CurMapPoint   = point_id;
        }

        object prm = null;
        string scene_name = SceneManager.Instance.NowSceneState.SceneName();
        switch( scene_name )
        {
        case "Dungeon":
            prm = new DungeonScript.ChangeSceneParam(){ next_scene = 5 };
            break;
        case "Field":
            prm = new FieldScript.ChangeSceneParam(){ next_scene = 1 , point_id = PlayDataManager.PlayerData.CurMapPoint
            , map_id = PlayDataManager.PlayerData.CurMapID, spot_type = GDSTownConfig.SPOT_TYPE.Dungeon};
            break;
        case "Town":
            prm = new Town3Script.ChangeSceneParam(){ next_scene = 4 };
            break;
        }

        SceneManager.RequestEndScene( null, prm );
        // Waits only for the fade, not for the scene name to change, before resetting the banner.
        while( MenuFade.IsPlaying() ) { yield return null; }

        Banner.Reset();
    }

    public static IEnumerator SetEventPrevBossBattle( int _argc, ScriptArg[] _argv, object _publisher )
    {
        if ( _argc < 1 ){ yield break;}
        DungeonScript dungeon = UnityEngine.Object.FindObjectOfType<DungeonScript>();
        if( dungeon != null )
        {
            // Passes the event name to the dungeon when a DungeonScript is present.
            dungeon.SetPreBossBattleEventInfo( _argv[0].StringValue );
        }

    }


	private static void FinishTalk()
    {
        MenuTalk talk = MenuTalk.Instance;
        // Only windows with a parent are finished and destroyed, so a window detached by
        // GlobalizeTalkMenu is left alone. Quest_FinishTalk runs before Destroy, and Unity removes
        // the object at the end of the frame.
        if (talk != null && talk.transform.parent != null)
        {
            talk.Quest_FinishTalk();
            GameObject.Destroy(talk.gameObject);
        }
    }
}
