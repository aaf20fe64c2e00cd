/// <summary>
/// Phases of a boomerang's flight, from idle through going, floating and coming back.
/// </summary>
public enum BoomerangState
{
    Idle,
    Going,
    Floating,
    Coming
}
