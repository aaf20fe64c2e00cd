/*
 * Event carrying the placement option where a skill was equipped.
 */
using Dorradex.Managers;

public class OnSkillEquipped : Event
{
    public SkillPlacementOption PlacementOption;

    public OnSkillEquipped(SkillPlacementOption placementOption)
    {
        PlacementOption = placementOption;
    }
}
