/*
 * Starts an arena fight as a short cutscene: interaction plays the explosion, activates the arena
 * door, hides the highlight and disables this object, then a coroutine waits one second before
 * starting the battle and finishing the cutscene.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class ArenaStartInteractive : InteractiveObject
{
    [Header("ARENA COMBAT START")]
    [SerializeField]
    ArenaRoomController arena;
    [SerializeField]
    ParticleSystem explosionEffect;

    protected override void Interact()
    {
        base.Interact();
        StartCoroutine(StartArena());
    }

    IEnumerator StartArena()
    {
        eventBus.Publish(new OnCutsceneStarted());

        explosionEffect.Play();
        arena.ActivateDoor(true);
        highlightRoot.SetActive(false);
        DisableInteractiveObject();

        yield return new WaitForSeconds(1.0f);

        arena.StartBattle();

        eventBus.Publish(new OnCutsceneFinished("Game"));
    }
}
