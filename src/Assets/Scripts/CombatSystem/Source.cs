/// <summary>
/// Who caused something: none, player, enemy or an object.
/// </summary>
public enum Source
{
    None,
    Player,
    Enemy,
    Object
}
