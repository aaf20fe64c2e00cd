/// <summary>
/// An empty struct with no fields.
/// </summary>
public struct userAttributes
{
}
