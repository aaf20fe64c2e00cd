/// <summary>
/// Unlock categories; None is first, so it is the default.
/// </summary>
public enum UnlockType
{
    None,
    Character,
    Essence,
    CharacterSkin,
    SpecimenSkill
}
