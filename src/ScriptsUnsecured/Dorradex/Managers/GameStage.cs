/// <summary>
/// Three values; MainMenu aliases Zero, Prologue and Tutorial both alias One.
/// </summary>
public enum GameStage
{
    Zero,
    One,
    Two,
    MainMenu = Zero,
    Prologue = One,
    Tutorial = One
}
