/*
 * Base for room handicaps. Awake gathers the event bus, pool manager, active player and the
 * challenge data list. Subclasses read their settings from challengeData[id] in Start, so SetId
 * must be called before Start runs.
 */
using UnityEngine;
using System.Collections.Generic;
using Dorradex.Managers;

public class RoomHandicap : MonoBehaviour
{
    protected PlayerBehaviour player;
    protected IEventBus eventBus;
    protected PoolManager poolManager;
    /// <summary>
    /// Indexed by id; each entry's variables hold the numbers a handicap reads in its Start.
    /// </summary>
    protected List<AnomalyData> challengeData;
    protected int id;

    [SerializeField] protected Transform enemyRoot;

    protected virtual void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        poolManager = RunManager.Instance.GetPoolManager();
        player = RunManager.Instance.GetActivePlayer();
        challengeData = AppController.Instance.GetStatsManager().GetDataLibrary().challengeRooms;
    }

    protected virtual void Start()
    {
    }

    public void SetId(int id) { this.id = id; }
}
