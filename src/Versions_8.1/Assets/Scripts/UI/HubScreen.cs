/// <summary>
/// Enum of hub screens; None is zero, so it is the default value.
/// </summary>
public enum HubScreen
{
    None,
    Character,
    Upgrades
}
