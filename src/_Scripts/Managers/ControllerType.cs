/// <summary>
/// Enum of controller kinds; AUTO is zero, so it is the default value.
/// </summary>
public enum ControllerType
{
    AUTO,
    XBOX,
    PS4,
    Switch
}
