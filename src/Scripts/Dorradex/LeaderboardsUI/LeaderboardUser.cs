/*
 * Fills one leaderboard row's three texts from a LeaderBoardUserData and tints them all in
 * playerColor when the row's user id equals the given player id, white otherwise.
 */
using TMPro;
using UnityEngine;

public class LeaderboardUser : MonoBehaviour
{
    [SerializeField] private TMP_Text positionText;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text scoreText;
    [SerializeField] private Color playerColor = Color.yellow;

    public void InitializeUser(LeaderBoardUserData user, string playerId)
    {
        // Position 0 displays as 1.
        positionText.text = (user.position + 1).ToString();
        nameText.text = user.name;
        scoreText.text = user.score.ToString();

        Color color = user.userId == playerId ? playerColor : Color.white;
        positionText.color = color;
        nameText.color = color;
        scoreText.color = color;
    }
}
