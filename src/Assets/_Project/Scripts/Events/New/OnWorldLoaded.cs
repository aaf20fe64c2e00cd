/*
 * Event that pairs a loaded world with its scene and, unlike the scene events, logs nothing.
 */
using Dorradex.Managers;


public class OnWorldLoaded : Event
{
    public World WorldLoaded;
    public Scene SceneLoaded;

    public OnWorldLoaded(World worldLoaded, Scene sceneLoaded)
    {
        WorldLoaded = worldLoaded;
        SceneLoaded = sceneLoaded;
    }
}
