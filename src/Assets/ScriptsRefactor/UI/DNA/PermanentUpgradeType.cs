/// <summary>
/// Permanent upgrade kinds with explicit values 9 and 37.
/// </summary>
public enum PermanentUpgradeType
{
    AttributeBonus = 9,
    SkillSlot = 37
}
