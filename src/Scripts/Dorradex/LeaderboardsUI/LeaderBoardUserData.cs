/// <summary>
/// One leaderboard row; LeaderboardUser shows position plus one.
/// </summary>
public struct LeaderBoardUserData
{
    public string userId, name;
    public int position, score;
}
