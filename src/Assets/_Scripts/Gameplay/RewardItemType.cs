/// <summary>
/// Reward kinds; None and NONE are separate members with values 0 and 1.
/// </summary>
public enum RewardItemType
{
    None,
    NONE,
    Cells,
    Attribute,
    Health,
    Mutation,
    MutationUpgrade,
    Evolution,
    Nucleolus,
    Trait
}
