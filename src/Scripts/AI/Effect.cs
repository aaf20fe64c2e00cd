/// <summary>
/// Altered-state kinds; None is first, so it is the default value.
/// </summary>
public enum Effect
{
    None,
    Slow,
    Poison,
    Root,
    Freeze,
    Weakness,
    Purify,
    Volatile,
    Electrify,
    Vulnerability
}
