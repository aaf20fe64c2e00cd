/// <summary>
/// Challenge kinds; its single member has the value 0.
/// </summary>
public enum ChallengeType
{
    FewMinionKill = 0
}
