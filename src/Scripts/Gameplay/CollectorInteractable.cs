/// <summary>
/// On interact, enables the hub's collector UI screen through HubManager.
/// </summary>
public class CollectorInteractable : InteractiveObject
{
    protected override void Interact()
    {
        HubManager.Instance.GetHubUIManager().GetCollectorUI().EnableScreen(0.1f, true);
    }
}
