/// <summary>
/// Hub dialog identifiers with explicit, non-contiguous values.
/// </summary>
public enum Dialogs
{
    HubSpecimensDialog = 1,
    HubUpgrades = 5,
    HubCollector = 6,
    HubSpecimensDialog2 = 7,
    Dialog9B = 10,
    ResetProgress = 12,
    Proficiency = 14
}
