/// <summary>
/// Neutral aliases Mutation, so the two compare equal; None is the default.
/// </summary>
public enum SkillType
{
    None,
    Mutation,
    Essence,
    Specimen,
    Neutral = Mutation
}
