/// <summary>
/// Attacking aliases Going, so the two compare equal; Idle is value 0 and the default.
/// </summary>
public enum SparkOrbState
{
    Idle,
    Rotating,
    Going,
    Coming,
    Attacking = Going
}
