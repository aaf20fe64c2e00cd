/*
 * Enum of holiday seasons; Any is zero, so it is the default value.
 */
namespace RemoteConfig.HolidaySeason
{
    public enum HolidaySeason
    {
        Any,
        Halloween,
        Christmas
    }
}
