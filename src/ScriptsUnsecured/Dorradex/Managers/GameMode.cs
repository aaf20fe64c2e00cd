/// <summary>
/// Five extra names all alias Standard, so only three distinct values exist.
/// </summary>
public enum GameMode
{
    Standard,
    Survival,
    BossRush,
    Arrowman = Standard,
    Main = Standard,
    Normal = Standard,
    Story = Standard,
    ArrcadeMode = Standard
}
