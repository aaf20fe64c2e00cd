/// <summary>
/// Enemy tiers from Normal to Boss; Basic is an alias with Normal's value 0.
/// </summary>
public enum EnemyDifficulty
{
    Normal,
    Elite,
    Champion,
    Miniboss,
    Boss,
    Basic = Normal
}
