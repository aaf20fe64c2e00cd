/// <summary>
/// Mutation families; None comes last, so the default is Damage.
/// </summary>
public enum MutationFamily
{
    Damage,
    Deflect,
    Support,
    Special,
    None
}
