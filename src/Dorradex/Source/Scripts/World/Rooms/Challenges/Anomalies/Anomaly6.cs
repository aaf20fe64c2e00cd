/// <summary>
/// A handicap that adds nothing to the RoomHandicap base behaviour.
/// </summary>
public class Anomaly6 : RoomHandicap
{
}
