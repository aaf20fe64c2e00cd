/// <summary>
/// Enum of input kinds; None is zero, so it is the default value.
/// </summary>
public enum InputType
{
    None,
    Controller,
    MouseKeyboard
}
