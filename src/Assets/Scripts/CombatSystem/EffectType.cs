/// <summary>
/// When an effect applies: once on hit, or while staying inside.
/// </summary>
public enum EffectType
{
    OnHit,
    OnStay
}
