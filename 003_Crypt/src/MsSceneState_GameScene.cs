/*
 * Shared base for game scene states. On load it pushes a boost preset and a common background
 * state and keeps their handles. On unload it pops both with those handles and releases the icon
 * textures.
 */
using UnityEngine;

public class MsSceneState_GameScene : ISceneState
{
    int bg_layer = -1;
    int boost_layer = -1;

    public override void OnLoadScene()
    {
        base.OnLoadScene();
        boost_layer = MenuBoost.PushPreset();
        bg_layer = MenuCommonBG.PushState();
    }

    public override void OnUnloadScene()
    {
        MenuCommonBG.PopState(bg_layer);
        MenuBoost.PopPreset(boost_layer);
        IconManager.UnloadRequestTextureAll();
        base.OnUnloadScene();
    }
}
