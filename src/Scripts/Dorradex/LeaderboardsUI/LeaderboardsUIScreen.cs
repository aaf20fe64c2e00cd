/*
 * Fetches weekly, monthly and all-time leaderboards each time the screen opens, and fills three
 * lists of rows. Opening the screen sends six requests, a top-ten and an around-player request for
 * each board, and sets a countdown of six. Each leaderboard event merges its entries into the
 * matching list and lowers the countdown. FixedUpdate polls the countdown and, once it reaches
 * zero, sorts the lists and instantiates the rows. Closing the screen destroys the rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorradex.Managers;

public class LeaderboardsUIScreen : UIScreen
{
    [SerializeField] 
    private List<Transform> leaderboardRoots;
    [SerializeField]
    private List<GameObject> loadingIcons;
    [SerializeField]
    private LeaderboardUser leaderboardUserPrefab;

    /// <summary>
    /// Per-board entries merged from both requests for that board. They are replaced with new lists
    /// on each request round, so old results do not carry over.
    /// </summary>
    private          List<LeaderBoardUserData> weeklyList;
    private          List<LeaderBoardUserData> monthlyList;
    private          List<LeaderBoardUserData> historicList;

    /// <summary>
    /// Every row created for any board, kept so they can all be destroyed together.
    /// </summary>
    private          List<LeaderboardUser> instancedUsers;

    /// <summary>
    /// Count of responses still awaited. requestSent stops the build from running again until the
    /// next request round.
    /// </summary>
    private          int requestNum;
    private          bool requestSent;

    private PlayfabManager playfab = null;

    void Start()
    {
        eventBus.Subscribe<OnLeaderboardGet>(OnLeaderboardGet);
        instancedUsers = new List<LeaderboardUser>();
        playfab = AppController.Instance.GetPlayfabManager();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnLeaderboardGet>(OnLeaderboardGet);
    }

    /// <summary>
    /// Polling here keeps the row build out of the event callbacks. It also makes the build run
    /// once, after the last of the six responses has lowered the count.
    /// </summary>
    private void FixedUpdate()
    {
        if(requestSent && requestNum <= 0)
        {
            requestSent = false;
            InitializeLeaderboards();
        }
    }

    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();
        RequestLeaderboards();
    }

    protected override void OnScreenDisabled()
    {   
        base.OnScreenDisabled();
        ClearLeadeboards();
    }

    private void RequestLeaderboards()
    {
        SetLoadingIcons(true);
        weeklyList = new List<LeaderBoardUserData>();
        monthlyList = new List<LeaderBoardUserData>();
        historicList = new List<LeaderBoardUserData>();
        playfab.GetLeaderboard(0, 10, LeaderboardType.Historic);
        playfab.GetLeaderboardAroundPlayer(1, LeaderboardType.Historic);
        playfab.GetLeaderboard(0, 10, LeaderboardType.Weekly);
        playfab.GetLeaderboardAroundPlayer(1, LeaderboardType.Weekly);
        playfab.GetLeaderboard(0, 10, LeaderboardType.Monthly);
        playfab.GetLeaderboardAroundPlayer(1, LeaderboardType.Monthly);
        // Must match the number of requests above, or the build runs early or never.
        requestNum = 6;
        requestSent = true;
    }

    private void OnLeaderboardGet(OnLeaderboardGet eventData)
    {
        foreach (var entry in eventData.Entries)
        {
            if(eventData.LeaderboardType == LeaderboardType.Weekly)
            {
                LeaderBoardUserData user;
                user.userId = entry.PlayFabId;
                user.name = entry.DisplayName;
                user.position = entry.Position;
                user.score = entry.StatValue;
                // The same player can appear in both the top-ten and the around-player result for
                // a board, so an entry equal to one already stored is skipped.
                if(!weeklyList.Contains(user))
                    weeklyList.Add(user);
            }
            if(eventData.LeaderboardType == LeaderboardType.Monthly)
            {
                LeaderBoardUserData user;
                user.userId = entry.PlayFabId;
                user.name = entry.DisplayName;
                user.position = entry.Position;
                user.score = entry.StatValue;
                if(!monthlyList.Contains(user))
                    monthlyList.Add(user);
            }
            if(eventData.LeaderboardType == LeaderboardType.Historic)
            {
                LeaderBoardUserData user;
                user.userId = entry.PlayFabId;
                user.name = entry.DisplayName;
                user.position = entry.Position;
                user.score = entry.StatValue;
                if(!historicList.Contains(user))
                    historicList.Add(user);
            }
        }
        // Counts one response whatever its board or number of entries, including an empty one.
        requestNum--;
    }

    private void ClearLeadeboards()
    {
        foreach (var instancedUser in instancedUsers)
            Destroy(instancedUser.gameObject);
        instancedUsers = new List<LeaderboardUser>();
    }

    private void InitializeLeaderboards()
    {
        SetLoadingIcons(false);
        var id = AppController.Instance.GetPlayfabManager().GetPlayFabId();
        // Removes rows from any earlier build before new ones are made.
        ClearLeadeboards();
        // Sorting by position slots the separately fetched around-player entries among the top
        // ten. For example, positions 0 to 9 plus 24 come out with 24 last.
        weeklyList = weeklyList.OrderBy(user => user.position).ToList();
        monthlyList = monthlyList.OrderBy(user => user.position).ToList();
        historicList = historicList.OrderBy(user => user.position).ToList();
        foreach (var user in weeklyList)
        {
            // Root 0 holds weekly rows, 1 monthly rows and 2 historic rows. Each row also receives
            // the local player's PlayFab id.
            var inst = Instantiate(leaderboardUserPrefab, leaderboardRoots[0]);
            inst.InitializeUser(user, id);
            instancedUsers.Add(inst);
        }
        foreach (var user in monthlyList)
        {
            var inst = Instantiate(leaderboardUserPrefab, leaderboardRoots[1]);
            inst.InitializeUser(user, id);
            instancedUsers.Add(inst);
        }
        foreach (var user in historicList)
        {
            var inst = Instantiate(leaderboardUserPrefab, leaderboardRoots[2]);
            inst.InitializeUser(user, id);
            instancedUsers.Add(inst);
        }
    }

    private void SetLoadingIcons(bool state)
    {
        foreach (var loader in loadingIcons)
            loader.gameObject.SetActive(state);
    }
}
