/// <summary>
/// Enhancement categories: offensive, defensive and utility.
/// </summary>
public enum EnhancemenType
{
    Offensive,
    Deffensive,
    Utility
}
