namespace Dorradex.Managers
{
    public enum CameraMode
    {
        Follow,
        Waypoint,
        Free
    }
}
