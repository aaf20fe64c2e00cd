/*
 * Overrides Interact without calling the base version and starts the inherited dialog only when
 * hasDialog is set.
 */
using UnityEngine;

public class InteractiveCameraZoom : InteractiveDialog
{
    public bool hasDialog;
    protected override void Interact()
    {
        if (hasDialog) { StartDialog(dialog); }
    }
}
