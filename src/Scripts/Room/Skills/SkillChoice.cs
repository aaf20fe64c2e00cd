/*
 * Serializable pair of a SkillObject and a SkillPlacementOption, kept together as one choice.
 */
using System;

[Serializable]
public class SkillChoice
{
    public SkillObject skillObject;
    public SkillPlacementOption placementOption;
}
