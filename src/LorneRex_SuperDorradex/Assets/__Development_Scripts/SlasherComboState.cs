/// <summary>
/// Three combo steps; One is value 0 and the default.
/// </summary>
public enum SlasherComboState
{
    One,
    Two,
    Three
}
