using System;

/// <summary>
/// Serializable saved skill: id, tier, skill type and altered state.
/// </summary>
[Serializable]
public class SkillSaveData
{
    public int id, tier;
    public SkillType skillType;
    public Effect alteredState;
}
