/*
 * Starts travel to a world on interaction. It asks the run manager to load scene, passing 1.5, and
 * selects the capsule. It then switches the level camera to Follow, publishes the cutscene-started
 * and world-selected events, and plays the boss door's Open state. Capsule and door are optional
 * and null-checked.
 */
using UnityEngine;
using Dorradex.Managers;
using UnityEngine.SceneManagement;

[System.Serializable]
public class WorldSelector : InteractiveObject
{
    //SELECTOR
    [Header("SELECTOR")]
    [SerializeField] World world;
    [SerializeField] Dorradex.Managers.Scene scene;
    [SerializeField] WorldCapsule capsule;
    [SerializeField] Animator bossDoorAC;

    protected override void Interact()
    {
        base.Interact();
        RunManager.Instance.LoadWorld(scene, 1.5f);

        if (capsule != null)
        {
            capsule.SelectWorld();
        }

        RunManager.Instance.GetLevelCamera().SetCameraType(CameraMode.Follow);

        AppController.Instance.GetEventManager().Publish(new OnCutsceneStarted());
        AppController.Instance.GetEventManager().Publish(new OnWorldSelected(world));

        if (bossDoorAC != null)
        {
            bossDoorAC.Play("Open", -1, 0f);
        }
    }
}
