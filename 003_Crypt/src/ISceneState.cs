/*
 * Base type for every scene state used by SceneManager. Each hook here is empty, and both
 * BeginScene and EndScene return true at once, so a subclass overrides only the steps it needs and
 * the rest complete immediately.
 */
using UnityEngine;

public class ISceneState
{
    public virtual void OnLoadScene()
    {
    }

    public virtual void OnWakeupScene()
    {
    }

    public virtual void OnSleepScene()
    {
    }

    public virtual void OnUnloadScene()
    {
    }

    public virtual string SceneName()
    {
        return string.Empty;
    }

    public virtual bool BeginScene()
    {
        return true;
    }

    public virtual void BeginSceneNow()
    {
    }

    public virtual void UpdateScene()
    {
    }

    public virtual bool EndScene()
    {
        return true;
    }

    public virtual void EndSceneNow()
    {
    }

    public virtual void RequestEndScene(GameObject go, System.Object obj)
    {
    }
}
