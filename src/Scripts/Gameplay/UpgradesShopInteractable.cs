/*
 * Hub upgrade shop terminal that opens the shop screen, extends its arm while the prompt shows and
 * retracts it when the prompt hides; EndInteraction returns the camera to Follow and makes the
 * terminal usable again.
 */
using UnityEngine;

public class UpgradesShopInteractable : InteractiveObject
{
    [SerializeField]
    Animator armAnim;

    protected override void Interact()
    {
        HubManager.Instance.GetHubUIManager().GetHubUpgradesShopUI().EnableScreen(0.1f, true);
        DisableInteraction();
    }

    protected override void SetCanInteract(bool state, bool canChangeCam = true)
    {
        if (canInteract != state)
        {
            // Calls from DisableInteraction pass canChangeCam false, so they skip the arm
            // animation.
            if (state && canChangeCam)
            {
                armAnim.Play("Extend");
            }
            else if (!state && canChangeCam)
            {
                armAnim.SetTrigger("Back");
            }
        }

        base.SetCanInteract(state, canChangeCam);
    }

    public void EndInteraction()
    {
        gameCamera.SetCameraType(Dorradex.Managers.CameraMode.Follow);
        EnableInteraction();
    }
}
