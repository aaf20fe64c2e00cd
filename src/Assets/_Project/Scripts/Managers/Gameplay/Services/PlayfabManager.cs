/*
 * Connects the game to the PlayFab client API for login, display names and survival leaderboards.
 * Init logs in with a custom ID taken from the progression manager, creating an account if needed.
 * On success it stores the PlayFab ID, sets initialized and sends the pending display name. A
 * failed login is logged and retried by a coroutine. Every other request returns without doing
 * anything until initialized is true. Leaderboard reads do not return their rows; they publish
 * them as OnLeaderboardGet.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayfabManager : MonoBehaviour
{
    /// <summary>
    /// Awake sets this to true, so the value set in the Inspector has no effect at runtime.
    /// </summary>
    [SerializeField] private bool reportScores = true;

    private string playfabId;
    /// <summary>
    /// Retries left after failed logins; it is never reset, so it limits retries for this
    /// component's whole lifetime.
    /// </summary>
    private int loginMaxTries = 5;
    private int timeBetweenRetries = 2;
    private Dorradex.Managers.EventManager eventManager;
    /// <summary>
    /// Holds the name even before login, so the login callback can send it.
    /// </summary>
    private string displayName;
    private bool initialized;

    private void Awake()
    {
        reportScores = true;
        eventManager = Dorradex.Managers.AppController.Instance.GetEventManager();
        // Random.Range with ints excludes the maximum, so the number is between 1000 and 8999.
        displayName = "Specimen iteration " + Random.Range(1000, 9000).ToString();
    }

    public void Init()
    {
        Login();
    }

    private void Login()
    {
        // Stops a second login after one has already succeeded, for example when Init is called
        // again.
        if(initialized)
        {
            return;
        }
        var request = new LoginWithCustomIDRequest
        {
            CustomId = Dorradex.Managers.AppController.Instance.GetProgressionManager().GetUserDataId(),
            CreateAccount = true,
        };

        // Both callbacks run later, when PlayFab answers, so initialized stays false until then.
        PlayFabClientAPI.LoginWithCustomID(request, result =>
        {
            playfabId = result.PlayFabId;
            initialized = true;

            UpdateDisplayName(displayName);
        }, error =>
        {
            Debug.LogError(error.GenerateErrorReport());
            StartCoroutine(RetryLogin());
        });
    }

    IEnumerator RetryLogin()
    {
        yield return new WaitForSeconds(timeBetweenRetries);
        // Starting from 5, this allows five retries after the first failure, six attempts in all;
        // after that the coroutine ends with no further message.
        if (loginMaxTries>0)
        {
            loginMaxTries--;
            Login();
        }
    }

    public void UpdateDisplayName(string name)
    {
        // The name is stored first, so a call made before login still takes effect through the
        // login callback.
        displayName = name;
        if(!initialized)
        {
            return;
        }
        var request = new UpdateUserTitleDisplayNameRequest
        {
            DisplayName = displayName,
        };

        PlayFabClientAPI.UpdateUserTitleDisplayName(request, result =>
        {
            Debug.Log("The player's display name is now: " + result.DisplayName);
        },
        error => Debug.LogError(error.GenerateErrorReport()));
    }

    public void SendLeaderboard(int score, LeaderboardType type)
    {
        if (!initialized)
        {
            return;
        }
        var request = new UpdatePlayerStatisticsRequest
        {
            Statistics = new List<StatisticUpdate>
            {
                new StatisticUpdate
                {
                    // The statistic name is the prefix plus the enum member's name, and both read
                    // methods build the same name, so reads match writes.
                    StatisticName = "DeflectorSurvival" + type.ToString(),
                    Value = score,
                },
            }
        };
        // Does not check reportScores; callers can test that flag through ReportScores.
        PlayFabClientAPI.UpdatePlayerStatistics(request, result => { Debug.Log("Successful leaderboard sent"); }, error => { Debug.LogError(error.GenerateErrorReport()); });

    }

    public void GetLeaderboardAroundPlayer(int maxCount, LeaderboardType type)
    {
        if (!initialized)
        {
            return;
        }
        var request = new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = "DeflectorSurvival" + type.ToString(),
            MaxResultsCount = maxCount,
            PlayFabId = playfabId,
        };

        // Listeners get results only through this event; on error only a log is written and
        // nothing is published.
        PlayFabClientAPI.GetLeaderboardAroundPlayer(request, result => {
            eventManager.Publish(new OnLeaderboardGet(result.Leaderboard, type));
        }, error => { Debug.LogError(error.GenerateErrorReport()); });

    }

    public void GetLeaderboard(int startPosition, int maxCount, LeaderboardType type)
    {
        if (!initialized)
        {
            return;
        }
        // Starts the ranking at startPosition rather than around the player's own entry.
        var request = new GetLeaderboardRequest
        {
            StatisticName = "DeflectorSurvival" + type.ToString(),
            StartPosition = startPosition,
            MaxResultsCount = maxCount
        };

        PlayFabClientAPI.GetLeaderboard(request, result => {
            eventManager.Publish(new OnLeaderboardGet(result.Leaderboard,type));
        }, error => { Debug.LogError(error.GenerateErrorReport()); });
    }

    /// <summary>
    /// Null until the first successful login.
    /// </summary>
    public string GetPlayFabId()
    {
        return playfabId;
    }

    public bool IsInitialized()
    {
        return initialized;
    }

    public bool ReportScores()
    {
        return reportScores;
    }
}
