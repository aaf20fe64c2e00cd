/// <summary>
/// Event type with no data; listeners react only to the fact that it was published.
/// </summary>
public class OnPlayerActiveUsed : Dorradex.Managers.Event { }
