using UnityEngine;
using System.Collections.Generic;
using Dorradex.Managers;
using Assets.Source.Scripts.Utils;
using Dorradex.PlayerController;

public class RoomHandicap : MonoBehaviour
{
    protected PlayerController player;
    protected IEventBus eventBus;
    protected PoolManager poolManager;
    protected List<ChallengeData> challengeData;
    protected int id;

    [SerializeField] protected Transform enemyRoot;

    protected virtual void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        poolManager = RunManager.Instance.GetPoolManager();
        player = RunManager.Instance.GetActivePlayer();
        challengeData = SOData.Instance.GetChallengeData();
    }

    protected virtual void Start()
    {
    }
}
