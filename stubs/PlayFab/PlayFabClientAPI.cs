// Stand-in for the PlayFab SDK's client API over a small in-memory title server (PlayFabServer): custom-id accounts, display names, statistics and sorted leaderboards; callbacks run synchronously.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PlayFab.ClientModels;

namespace PlayFab
{
    public enum PlayFabErrorCode { InvalidParams, AccountNotFound, NotAuthenticated, ServiceUnavailable }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public string GenerateErrorReport() => ApiEndpoint + ": " + ErrorMessage;
    }

    public static class PlayFabServer
    {
        internal class Player
        {
            public string PlayFabId;
            public string DisplayName;
            public readonly Dictionary<string, (int value, long order)> Statistics = new Dictionary<string, (int, long)>();
        }

        internal static readonly Dictionary<string, Player> PlayersByCustomId = new Dictionary<string, Player>();
        internal static Player LoggedIn;
        internal static long UpdateCount;

        // While set, the title cannot be reached and every call fails.
        public static bool Offline;

        // Process-wide state; tests clear it between runs.
        public static void Reset()
        {
            PlayersByCustomId.Clear();
            LoggedIn = null;
            UpdateCount = 0;
            Offline = false;
        }

        // The board of one statistic: highest value first, equal values in the order they were posted.
        internal static List<PlayerLeaderboardEntry> Board(string statisticName) => PlayersByCustomId.Values
            .Where(p => p.Statistics.ContainsKey(statisticName))
            .OrderByDescending(p => p.Statistics[statisticName].value).ThenBy(p => p.Statistics[statisticName].order)
            .Select((p, i) => new PlayerLeaderboardEntry { PlayFabId = p.PlayFabId, DisplayName = p.DisplayName, Position = i, StatValue = p.Statistics[statisticName].value })
            .ToList();
    }

    public static class PlayFabClientAPI
    {
        private static bool Fail(Action<PlayFabError> errorCallback, string api, PlayFabErrorCode code, string message)
        {
            errorCallback?.Invoke(new PlayFabError { ApiEndpoint = "/Client/" + api, Error = code, ErrorMessage = message });
            return true;
        }

        private static bool NotLoggedIn(Action<PlayFabError> errorCallback, string api) =>
            Unreachable(errorCallback, api) || PlayFabServer.LoggedIn == null && Fail(errorCallback, api, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");

        private static bool Unreachable(Action<PlayFabError> errorCallback, string api) =>
            PlayFabServer.Offline && Fail(errorCallback, api, PlayFabErrorCode.ServiceUnavailable, "Cannot connect to the PlayFab service");

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (Unreachable(errorCallback, "LoginWithCustomID")) return;
            if (string.IsNullOrEmpty(request.CustomId))
            {
                Fail(errorCallback, "LoginWithCustomID", PlayFabErrorCode.InvalidParams, "CustomId is required");
                return;
            }
            if (!PlayFabServer.PlayersByCustomId.TryGetValue(request.CustomId, out var player))
            {
                if (request.CreateAccount != true)
                {
                    Fail(errorCallback, "LoginWithCustomID", PlayFabErrorCode.AccountNotFound, "User not found");
                    return;
                }
                // The PlayFabId here is the first 8 bytes of the SHA-256 hash of the custom id,
                // written as 16 hex digits, so a given custom id gets the same id again after
                // Reset; PlayFab itself assigns ids on its servers.
                string id = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(request.CustomId)), 0, 8);
                PlayFabServer.PlayersByCustomId[request.CustomId] = player = new PlayFabServer.Player { PlayFabId = id };
            }
            PlayFabServer.LoggedIn = player;
            resultCallback?.Invoke(new LoginResult { PlayFabId = player.PlayFabId });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (NotLoggedIn(errorCallback, "UpdateUserTitleDisplayName")) return;
            if (request.DisplayName == null || request.DisplayName.Length < 3 || request.DisplayName.Length > 25)
            {
                Fail(errorCallback, "UpdateUserTitleDisplayName", PlayFabErrorCode.InvalidParams, "DisplayName must be between 3 and 25 characters");
                return;
            }
            // No check is made that another player already uses this name, whereas PlayFab rejects
            // a display name that is taken in the title.
            PlayFabServer.LoggedIn.DisplayName = request.DisplayName;
            resultCallback?.Invoke(new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName });
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (NotLoggedIn(errorCallback, "UpdatePlayerStatistics")) return;
            foreach (var update in request.Statistics ?? new List<StatisticUpdate>())
                PlayFabServer.LoggedIn.Statistics[update.StatisticName] = (update.Value, PlayFabServer.UpdateCount++);
            resultCallback?.Invoke(new UpdatePlayerStatisticsResult());
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (NotLoggedIn(errorCallback, "GetLeaderboard")) return;
            var board = PlayFabServer.Board(request.StatisticName);
            int count = Math.Min(request.MaxResultsCount ?? 10, 100);
            resultCallback?.Invoke(new GetLeaderboardResult { Leaderboard = board.Skip(Math.Max(request.StartPosition, 0)).Take(count).ToList() });
        }

        // The window of MaxResultsCount entries with the player as near its middle as the board allows;
        // a player with no value for the statistic stands last with 0.
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (NotLoggedIn(errorCallback, "GetLeaderboardAroundPlayer")) return;
            string playerId = request.PlayFabId ?? PlayFabServer.LoggedIn.PlayFabId;
            var player = PlayFabServer.PlayersByCustomId.Values.FirstOrDefault(p => p.PlayFabId == playerId);
            if (player == null)
            {
                Fail(errorCallback, "GetLeaderboardAroundPlayer", PlayFabErrorCode.AccountNotFound, "User not found");
                return;
            }
            var board = PlayFabServer.Board(request.StatisticName);
            int index = board.FindIndex(e => e.PlayFabId == playerId);
            if (index < 0)
            {
                index = board.Count;
                board.Add(new PlayerLeaderboardEntry { PlayFabId = playerId, DisplayName = player.DisplayName, Position = index, StatValue = 0 });
            }
            int count = Math.Min(request.MaxResultsCount ?? 10, 100);
            int start = Math.Max(0, Math.Min(index - (count - 1) / 2, board.Count - count));
            resultCallback?.Invoke(new GetLeaderboardAroundPlayerResult { Leaderboard = board.Skip(start).Take(count).ToList() });
        }
    }
}
