/// <summary>
/// Explicit values, so int casts map to exactly these numbers.
/// </summary>
public enum ChallengeID
{
    GnuDamageForm = 85,
    GnuTankForm = 86,
    GnuSpeedForm = 87,
    GnuRushForm = 88
}
