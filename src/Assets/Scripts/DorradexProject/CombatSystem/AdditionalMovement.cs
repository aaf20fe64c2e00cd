/// <summary>
/// Extra motion an object may apply: translation or rotation.
/// </summary>
public enum AdditionalMovement
{
    Translation,
    Rotation
}
