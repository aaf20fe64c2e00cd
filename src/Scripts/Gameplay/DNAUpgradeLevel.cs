/// <summary>
/// Single level, First, which is value 0 and the default.
/// </summary>
public enum DNAUpgradeLevel
{
    First
}
