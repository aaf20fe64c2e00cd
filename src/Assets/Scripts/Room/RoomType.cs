/// <summary>
/// Kinds of room a node can hold, starting from None.
/// </summary>
public enum RoomType
{
    None,
    Cells,
    Attribute,
    Mutation,
    Survival,
    Initial,
    Miniboss,
    Boss,
    Shop,
    Golden,
    SafePoint,
    HealthShop,
    Nest
}
