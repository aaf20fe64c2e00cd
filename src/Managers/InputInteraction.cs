namespace Dorradex.Managers
{
    public enum InputInteraction
    {
        MoveUp,
        MoveDown,
        MoveLeft,
        MoveRight
    }
}
