/// <summary>
/// Opens the hunter screen; skips base Interact, leaving interaction enabled.
/// </summary>
public class HunterInteractable : InteractiveObject
{
    protected override void Interact()
    {
        HubManager.Instance.GetHubUIManager().GetHunterUI().EnableScreen(0.1f, true);
    }
}
