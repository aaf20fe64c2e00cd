/*
 * Extends the world manager for boss rush mode. After the base rooms are built, it makes one
 * instance of each mini-boss and boss room prefab, clears it, and shuffles each list once.
 * GetRandomRoom then indexes those lists by the defeat counts in BossRushManager. The order is
 * therefore random for each initialization, and no room repeats while the counts rise. A poison
 * object is turned on only for boss-type rooms whose world is Poison, and ClearRoom turns it off
 * again.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class BossRushWorldManager : WorldManager
{
    [Header("BOSS RUSH")]
    [SerializeField] private BossRushManager bossRushManager;
    [SerializeField] private List<GameObject> miniBossRoomPrefabs;
    [SerializeField] private List<GameObject> bossRoomPrefabs;
    private List<RoomController> miniBossRooms;
    private List<RoomController> bossRooms;
    [SerializeField] private GameObject poison;

    #region Initialization

    protected override void InitializeRooms()
    {
        base.InitializeRooms();

        // Mini-Bosses
        miniBossRooms = new List<RoomController>();
        for (int i = 0; i < miniBossRoomPrefabs.Count; i++)
        {
            GameObject roomClone = Instantiate(miniBossRoomPrefabs[i]);
            roomClone.transform.position = Vector3.zero;

            RoomController roomController = roomClone.GetComponent<RoomController>();
            // Every instance is cleared right after it is created, before it is added to the list.
            roomController.Clear();
            miniBossRooms.Add(roomController);
        }
        // Shuffling once here fixes the mini-boss order for the rest of the session.
        miniBossRooms.Shuffle();

        // Bosses
        bossRooms = new List<RoomController>();
        for (int i = 0; i < bossRoomPrefabs.Count; i++)
        {
            GameObject roomClone = Instantiate(bossRoomPrefabs[i]);
            roomClone.transform.position = Vector3.zero;

            RoomController roomController = roomClone.GetComponent<RoomController>();
            roomController.Clear();
            bossRooms.Add(roomController);
        }
        bossRooms.Shuffle();
    }

    #endregion

    #region Room Methods

    public override RoomController GetRandomRoom(RoomType roomType)
    {
        // Any room type not handled below falls back to the initial room.
        RoomController roomController = initialRoom;

        // Mini-Boss
        if (roomType == RoomType.Miniboss)
        {
            // The number of mini-bosses defeated is the index, so 0 selects the first shuffled
            // room. The count must stay below the list size.
            roomController = miniBossRooms[bossRushManager.MiniBossDefeated];
        }
        // Boss
        else if (roomType == RoomType.Boss)
        {
            // Stage 5 always uses the base class boss room instead of the shuffled list.
            if (bossRushManager.Stage == BossRushStage.Stage5)
                roomController = bossRoom;
            else
                roomController = bossRooms[bossRushManager.BossDefeated];
        }
        // Shop
        else if (roomType == RoomType.Shop)
        {
            roomController = shopRoom;
        }

        // Poison
        if (roomType == RoomType.Miniboss || roomType == RoomType.Boss)
            poison.SetActive(((BossRoomController)roomController).World == World.Poison);

        roomController.SetRoomType(roomType);
        return roomController;
    }

    public override void ClearRoom()
    {
        base.ClearRoom();

        // Poison is switched off whenever a room is cleared, whatever room comes next.
        poison.SetActive(false);
    }

    #endregion
}
