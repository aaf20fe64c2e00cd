/// <summary>
/// Three placement choices; Add is first and the default.
/// </summary>
public enum SkillPlacementOption
{
    Add,
    Upgrade,
    Replace
}
