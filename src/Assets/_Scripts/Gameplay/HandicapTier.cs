/// <summary>
/// Handicap tiers one and two.
/// </summary>
public enum HandicapTier
{
    One,
    Two
}
