/// <summary>
/// Two value slots; Value1 is 0 and the default.
/// </summary>
public enum DNAEffectType
{
    Value1,
    Value2
}
