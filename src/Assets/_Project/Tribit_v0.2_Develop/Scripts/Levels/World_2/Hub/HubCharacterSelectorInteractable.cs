/// <summary>
/// On interaction, starts the hub's character selection and then disables this object's
/// interaction.
/// </summary>
public class HubCharacterSelectorInteractable : InteractiveObject
{
    protected override void Interact()
    {
        HubManager.Instance.StartCharacterSelection();
        DisableInteraction();
    }
}
