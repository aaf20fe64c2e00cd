/// <summary>
/// Two hit kinds; Once is first, so it is the default.
/// </summary>
public enum HitType
{
    Once,
    Tick
}
