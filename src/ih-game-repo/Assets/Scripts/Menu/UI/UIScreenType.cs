/// <summary>
/// Screen kinds; the value indexes StartMenu's screenButtons list.
/// </summary>
public enum UIScreenType
{
    Credits
}
