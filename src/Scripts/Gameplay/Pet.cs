/*
 * Pet that appears with a timed entry and calls RunManager's ExitRoom when interacted with.
 * OnEnable disables interaction and hides the mesh; with the Idle initial animation a coroutine
 * shows the mesh after 2 s and plays EnterIdle, plays the land sound 0.6 s later and enables
 * interaction after 1 s more. With None the pet stays hidden and cannot be interacted with.
 */
using Dorradex.Managers;
using UnityEngine;
using System.Collections;

/// <summary>
/// Class that controlls the animation of the pet
/// </summary>
public class Pet : InteractiveObject
{
    Animator animator;
    AudioEntity audioEntity;

    [Header("PET SPECIFICS")]
    [SerializeField]
    GameObject mesh;
    [SerializeField]
    PetInitialAnimation initialAnimation;

    /// <summary>
    /// The animation to play when the object is enabled
    /// </summary>
    private enum PetInitialAnimation
    {
        None, Idle
    }

    /// <summary>
    /// Awake runs before OnEnable, so the animator and audio are ready when the entry coroutine
    /// starts.
    /// </summary>
    private void Awake()
    {
        animator = mesh.GetComponent<Animator>();
        audioEntity = GetComponent<AudioEntity>();
    }

    protected override void Interact()
    {
        base.Interact();

        RunManager.Instance.ExitRoom();
        DisableInteraction();
    }

    private void OnEnable()
    {
        DisableInteraction();

        mesh.SetActive(false);

        if (initialAnimation != PetInitialAnimation.None)
        {
            switch (initialAnimation)
            {
                case PetInitialAnimation.Idle:
                    StartCoroutine(OoglesEntry());
                    break;
            }
        }
    }

    private IEnumerator OoglesEntry()
    {
        yield return new WaitForSeconds(2f);

        mesh.SetActive(true);
        animator.Play("EnterIdle");

        yield return new WaitForSeconds(0.6f);

        audioEntity.Play("land");

        yield return new WaitForSeconds(1f);

        EnableInteraction();
    }
}
