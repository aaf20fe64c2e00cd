/*
 * Serves as the base for every room type. Create picks one layout variant at random, instantiates
 * it under the world root at the room's position, shows the base room, and subscribes to the
 * wave-end and unload events. OnRoomUnloaded removes those subscriptions, along with the
 * reward-pickup one that subclasses add. Room type and reward are set from outside, and subclasses
 * override the empty virtual hooks.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoomController : MonoBehaviour
{
    protected IEventBus eventBus;

    /// <summary>
    /// Index of the chosen variant, which subclasses read to pick traps; it stays 0 when the list
    /// is empty.
    /// </summary>
    protected int randomVar;

    [Header("ROOM PROPERTIES")]
    [SerializeField]
    protected int id;
    [SerializeField]
    protected GameObject baseRoom;
    [SerializeField]
    protected Transform playerSpawningPoint;
    [SerializeField]
    protected List<InstantiableAssets> instantiableAssets;

    protected RoomType              roomType;
    protected RewardItemType        reward;

    protected bool hasAnomaly;

    protected virtual void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
    }

    protected virtual void Start()
    {

    }

    protected virtual void OnDestroy()
    {

    }

    public virtual void Create(int difficulty)
    {
        if (instantiableAssets.Count > 0)
        {
            // Integer Random.Range excludes the maximum, so three variants give 0, 1 or 2.
            randomVar = Random.Range(0, instantiableAssets.Count);

            GameObject asset = Instantiate(instantiableAssets[randomVar].assets, WorldManager.Instance.GetWorldRoot());
            // Uses the prefab's own rotation rather than the room's.
            asset.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);

            asset.SetActive(true);
        }

        baseRoom.SetActive(true);

        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
    }

    public virtual void Clear()
    {
        baseRoom.SetActive(false);
    }

    public int GetId()
    {
        return id;
    }

    public RoomType GetRoomType()
    {
        return roomType;
    }

    public void SetRoomType(RoomType type)
    {
        roomType = type;
    }

    public Transform GetPlayerSpawningPoint()
    {
        return playerSpawningPoint;
    }

    public RewardItemType GetReward()
    {
        return reward;
    }

    public void SetReward(RewardItemType newReward)
    {
        reward = newReward;
    }

    /// <summary>
    /// Cells, Survival, Mutation and Attribute count as combat rooms; Boss, Miniboss and any other
    /// type do not.
    /// </summary>
    public bool IsCombatRoom()
    {
        return (roomType == RoomType.Cells || roomType == RoomType.Survival 
            || roomType == RoomType.Mutation || roomType == RoomType.Attribute);
    }

    public bool IsBossOrMiniBossRoom()
    {
        return roomType == RoomType.Boss || roomType == RoomType.Miniboss;
    }

    public void SetAnomaly(bool state)
    {
        hasAnomaly = state;
    }

    public bool HasAnomaly()
    {
        return hasAnomaly;
    }

    protected virtual void OnRewardItemPicked(OnRewardItemPicked eventData)
    {

    }

    protected virtual void OnWavesFinished(OnWavesFinished eventData)
    {

    }

    protected virtual void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        // Also drops the reward-pickup handler that subclasses subscribe in Create.
        eventBus.Unsubscribe<OnRewardItemPicked>(OnRewardItemPicked);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
    }
}
