/*
 * Shows the virus strain pop-up for world on interaction and hides it when a collider leaves the
 * trigger. At start it disables itself when strain level 0 is selected or world is already
 * completed.
 */
using UnityEngine;
using Dorradex.Managers;

public class VirusStrainDisplayTrigger : InteractiveObject
{
    [SerializeField] World world;
    [SerializeField] VirusStrainScreen popUp;

    protected override void Start()
    {
        base.Start();

        if (AppController.Instance.GetSelectedVirusStrainLvl() == 0 || RunManager.Instance.GetWorldsCompletedList().Contains(world))
        {
            DisableInteractiveObject();
        }
    }

    protected override void Interact()
    {
        popUp.DisplayPopUp(world);
    }

    protected override void OnTriggerExit(Collider other)
    {
        base.OnTriggerExit(other);

        // Hides on every exit, after the base exit handling.
        popUp.HidePopUp();
    }
}
