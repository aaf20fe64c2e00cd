/// <summary>
/// Settings key enum; its single member, CAMERA, is fixed at 22.
/// </summary>
public enum SettingKeys
{
    CAMERA = 22
}
