/// <summary>
/// Explicit non-contiguous values; the default 0 names no member.
/// </summary>
public enum DNAUpgradeId
{
    HealerDnaUpgradeMain = 40,
    HealerDnaUpgradeAdditional1 = 42,
    HealerDnaUpgradeAdditional2 = 43
}
