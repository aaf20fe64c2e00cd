/*
 * Interacting disables further interaction, then opens the controller's screen via
 * EnableScreen(0.1f, true).
 */
using UnityEngine;

public class AlteredStateTransformer : InteractiveObject
{
    [SerializeField]
    AlteredStateTransformerUIController controller;

    protected override void Interact()
    {
        base.Interact();
        controller.EnableScreen(0.1f, true);
    }
}
