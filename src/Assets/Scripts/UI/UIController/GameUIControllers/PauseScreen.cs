/// <summary>
/// Which pause menu page is shown.
/// </summary>
public enum PauseScreen
{
    General,
    DnaBoard,
    Settings,
    VirusStrain
}
