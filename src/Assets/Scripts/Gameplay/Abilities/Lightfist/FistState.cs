/// <summary>
/// Phases of a fist attack: idle, going out, coming back.
/// </summary>
public enum FistState
{
    Idle,
    Going,
    Coming
}
