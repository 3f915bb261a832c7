/*
 * Title scene state, plus the logic that picks where a started game resumes. BeginScene starts the
 * Title scene once with saving disabled and waits only for OnLoadScene. RequestEndScene sends the
 * player to character creation or to the state built by CreateGameStartScene. It calls
 * CheckShowBanner so that the inherited EndScene shows the field banner only when that next state
 * is a field. CreateGameStartScene reads play data flags and position to choose a god dice, field,
 * town or dungeon state, and wraps the result in a battle state when battle resume data exists.
 */
using UnityEngine;

public class MsSceneState_Title : MsSceneState_FieldBanner
{
    private bool is_end_load = false;
    private bool is_load_scene = false;

    public override string SceneName()
    {
        return "Title";
    }

    public override void OnLoadScene()
    {
        base.OnLoadScene();
        is_end_load = true;
        MenuMainStatus.DisableMenu();
        MenuMainStatus.ResetAnime();
        // Overrides the boost preset that the game-scene base pushed during base.OnLoadScene.
        MenuBoost.SetPreset(MenuBoost.Preset.None);
        NoticeBanner.SwitchActive(false, false, false);
    }

    public override bool BeginScene()
    {
        if (is_load_scene == false)
        {
            SceneLoader.ChangeSceneParam param = new SceneLoader.ChangeSceneParam();
            param.DefaultSetting();
            param.is_need_fade_in = false;
            SceneManager.ChangeScene(SceneManager.SceneType.Title, param);
            is_load_scene = true;
            SaveData.DisableSave();
        }

        // Ready as soon as OnLoadScene has run. Unlike the other states here, there is no
        // SceneLauncher check.
        return is_end_load;
    }

    public override bool EndScene()
    {
        return base.EndScene();
    }

    public override void RequestEndScene(GameObject go, System.Object obj)
    {
        TitleScript.ChangeSceneParam prm = obj as TitleScript.ChangeSceneParam;
        ISceneState next_scene = null;
        // A next_scene value of 0 selects character creation, and every other value starts the
        // game.
        if (prm.next_scene == (int)NEXT_SCENE.TO_CHARA_MAKE)
        {
            next_scene = new MsSceneState_CharaMake();
        }
        else
        {
            next_scene = CreateGameStartScene();
        }
        // This arms the field banner only if the chosen state is named Field, so EndScene waits
        // for the banner in that case alone.
        CheckShowBanner(next_scene);
        SceneManager.ReserveNextScene(next_scene);
    }

    public static ISceneState CreateGameStartScene()
    {
        ISceneState scene = null;
        // The checks run in order and the first match wins. The game start flag is checked first,
        // then lose talk, then dungeon haunt, then the map type of the current position.
        if (PlayDataManager.FlagStatus.GetGlobalBitFlagByCRC(DEF_FLAG_CRC.GBIT_GAME_START, false) == false)
        {
            scene = new MsSceneState_GodDice();
        }
        else if (PlayDataManager.PlayerData.IsEnableLoseTalk)
        {
            // After a lose talk the player resumes in a field keyed by the last town's ID, not at
            // the current position.
            scene = new MsSceneState_Field() { MapID = PlayDataManager.PlayerData.LastTownID };
        }
        else if (PlayDataManager.DungeonStatus.DungeonHaunt.IsEnable)
        {
            scene = new MsSceneState_Dungeon() { MapID = PlayDataManager.PlayerData.CurMapID, PointID = PlayDataManager.PlayerData.CurMapPoint };
        }
        else
        {
            GDSMapConfig.MAP_TYPE map_type = GDSMapConfig.GetMapType(PlayDataManager.PlayerData.CurMapID);
            // A town save with IsJumpSpot set is resumed as a field. For example, such a save
            // yields a Field state with FieldID = CurMapID and BasePointID = CurMapPoint.
            if (map_type == GDSMapConfig.MAP_TYPE.TOWN && PlayDataManager.PlayerData.IsJumpSpot == true)
            {
                map_type = GDSMapConfig.MAP_TYPE.FIELD;
            }
            switch (map_type)
            {
                case GDSMapConfig.MAP_TYPE.FIELD:
                    scene = new MsSceneState_Field() { FieldID = PlayDataManager.PlayerData.CurMapID, BasePointID = PlayDataManager.PlayerData.CurMapPoint };
                    break;
                case GDSMapConfig.MAP_TYPE.TOWN:
                    GDSTownConfig.SPOT_TYPE spot = PlayDataManager.PlayerData.CurTownSpot;
                    // Only these four spot kinds are carried over, and any other stored spot
                    // becomes NULL in the town state.
                    if (spot != GDSTownConfig.SPOT_TYPE.TOWN &&
                        spot != GDSTownConfig.SPOT_TYPE.FESTA &&
                        spot != GDSTownConfig.SPOT_TYPE.HIVE &&
                        spot != GDSTownConfig.SPOT_TYPE.COMMU_CENTER)
                    {
                        spot = GDSTownConfig.SPOT_TYPE.NULL;
                    }
                    scene = new MsSceneState_Town() { MapID = PlayDataManager.PlayerData.CurMapID, SpotType = spot, PointID = PlayDataManager.PlayerData.CurMapPoint };
                    break;
                case GDSMapConfig.MAP_TYPE.DUNGEON:
                case GDSMapConfig.MAP_TYPE.STORY_HAUNT:
                    scene = new MsSceneState_Dungeon() { MapID = PlayDataManager.PlayerData.CurMapID, PointID = PlayDataManager.PlayerData.CurMapPoint };
                    break;
                default:
                    // Unknown map types fall back to a field state with no map or point set.
                    scene = new MsSceneState_Field();
                    break;
            }
        }

        // Pending battle resume data wins over everything above, and the chosen state is kept as
        // the battle's LastScene.
        if (BattleManager.IsExistResumeData())
        {
            scene = new MsSceneState_Battle() { LastScene = scene };
        }

        return scene;
    }

    public enum NEXT_SCENE
    {
        TO_CHARA_MAKE = 0,
        TO_GAME_START,
    }


}
