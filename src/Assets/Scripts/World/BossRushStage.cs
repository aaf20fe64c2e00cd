/// <summary>
/// The five stages of a boss rush.
/// </summary>
public enum BossRushStage
{
    Stage1,
    Stage2,
    Stage3,
    Stage4,
    Stage5
}
