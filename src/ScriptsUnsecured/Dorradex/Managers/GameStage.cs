public enum GameStage
{
    Zero,
    One,
    Two,
    MainMenu = Zero,
    Prologue = Zero,
    Tutorial = One
}
