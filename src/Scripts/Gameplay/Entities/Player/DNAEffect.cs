/// <summary>
/// Explicit values; the default 0 matches no named member.
/// </summary>
public enum DNAEffect
{
    Revive = 5,
    AdrenalRush = 7,
    Overheal = 8
}
