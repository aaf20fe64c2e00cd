/// <summary>
/// Leaderboard periods: weekly, monthly and all time.
/// </summary>
public enum LeaderboardType
{
    Weekly,
    Monthly,
    Historic
}
