/*
 * Builds a world's rooms from prefabs, picks the next room and moves the player into it, tracking
 * the active room and the one left last. Room objects are instantiated once per InitializeRooms
 * call and then reused. CreateRoom activates one and publishes OnRoomLoaded; ClearRoom clears it,
 * destroys everything under both roots and publishes OnRoomUnloaded, which this class consumes to
 * remember previousRoom. On OnWorldLoaded it saves run data and decides from the game mode and any
 * saved run whether to build rooms, enter the initial room and spawn the player. It also samples
 * reachable NavMesh points and spawns random handicaps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
namespace Dorradex.Managers
{
    public class WorldManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned by each Awake, so the most recent WorldManager wins; read through Instance.
        /// </summary>
        private static WorldManager _Instance;

        //MANAGERS
        [Header("MANAGERS")]
        [SerializeField] private WaveManager waveManager;

        //ROOTS
        [Header("ROOTS")]
        [SerializeField] private Transform worldRoot;
        [SerializeField] private Transform enemyRoot;

        //ROOMS
        [Header("ROOMS")]
        [SerializeField] private List<GameObject> combatRoomPrefabs;
        [SerializeField] private List<GameObject> survivalRoomPrefabs;

        //SPECIAL ROOMS
        [SerializeField] private GameObject initialRoomPrefab;
        [SerializeField] private GameObject miniBossRoomPrefab;
        [SerializeField] private GameObject shopRoomPrefab;
        [SerializeField] private GameObject safePointRoomPrefab;
        [SerializeField] private GameObject bossRoomPrefab;
        [SerializeField] private GameObject healthShopRoomPrefab;
        [SerializeField] private GameObject nestRoomPrefab;


        /// <summary>
        /// Filled by InitializeRooms with one reused RoomController per prefab, taken from the
        /// prefab's root; GetRandomRoom and CreateChallengeRoom index into these lists.
        /// </summary>
        private List<RoomController> combatRooms;
        private List<RoomController> survivalRooms;

        protected RoomController initialRoom;
        private RoomController miniBossRoom;
        protected RoomController shopRoom;
        private RoomController safePointRoom;
        protected RoomController bossRoom;
        private RoomController healthShopRoom;
        /// <summary>
        /// Set by CreateRoom and reset to null by ClearRoom; previousRoom is instead updated from
        /// the OnRoomUnloaded event that ClearRoom publishes.
        /// </summary>
        private RoomController activeRoom;
        private RoomController previousRoom;
        private RoomController nestRoom;

        /// <summary>
        /// Number of handicaps requested per ChooseRandomHandicap call; it stays 1 until
        /// SetAnomaliesPerRoom changes it.
        /// </summary>
        private int anomaliesPerRoom = 1;

        private IEventBus eventBus;

        /// <summary>
        /// Needs AppController.Instance to exist already, since the event bus is fetched and
        /// subscribed to here.
        /// </summary>
        private void Awake()
        {
            _Instance = this;

            //Cache managers
            eventBus = AppController.Instance.GetEventManager();

            //Subscribe to events
            eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);
        }

        private void OnDestroy()
        {
            //Unsubscribe from events
            eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
        }

        /// <summary>
        /// Rebuilds both pools as fresh lists of new instances, each placed at the origin and
        /// cleared. A special room is made only when its prefab is assigned, so an unassigned
        /// prefab leaves that field as it was, which is null on first use.
        /// </summary>
        protected virtual void InitializeRooms()
        {
            //Instantiate combat rooms
            combatRooms = new List<RoomController>();

            for (int i = 0; i < combatRoomPrefabs.Count; i++)
            {
                GameObject room = Instantiate(combatRoomPrefabs[i]);
                room.transform.position = Vector3.zero;

                RoomController roomController = room.GetComponent<RoomController>();
                roomController.Clear();

                combatRooms.Add(roomController);
            }

            //Instantiate survival rooms
            survivalRooms = new List<RoomController>();

            for (int i = 0; i < survivalRoomPrefabs.Count; i++)
            {
                GameObject room = Instantiate(survivalRoomPrefabs[i]);
                room.transform.position = Vector3.zero;

                RoomController roomController = room.GetComponent<RoomController>();
                roomController.Clear();

                survivalRooms.Add(roomController);
            }

            //Instantiate special rooms
            if (initialRoomPrefab != null)
            {
                initialRoom = new RoomController();
                GameObject room = Instantiate(initialRoomPrefab);
                room.transform.position = Vector3.zero;

                initialRoom = room.GetComponent<RoomController>();
                initialRoom.Clear();
            }

            if (miniBossRoomPrefab != null)
            {
                miniBossRoom = new RoomController();
                GameObject room = Instantiate(miniBossRoomPrefab);
                room.transform.position = Vector3.zero;

                miniBossRoom = room.GetComponent<RoomController>();
                miniBossRoom.Clear();
            }

            if (safePointRoomPrefab != null)
            {
                safePointRoom = new RoomController();
                GameObject room = Instantiate(safePointRoomPrefab);
                room.transform.position = Vector3.zero;

                safePointRoom = room.GetComponent<RoomController>();
                safePointRoom.Clear();
            }

            if (shopRoomPrefab != null)
            {
                shopRoom = new RoomController();
                GameObject room = Instantiate(shopRoomPrefab);
                room.transform.position = Vector3.zero;

                shopRoom = room.GetComponent<RoomController>();
                shopRoom.Clear();
            }

            if (bossRoomPrefab != null)
            {
                bossRoom = new RoomController();
                GameObject room = Instantiate(bossRoomPrefab);
                room.transform.position = Vector3.zero;

                bossRoom = room.GetComponent<RoomController>();
                bossRoom.Clear();
            }

            if (healthShopRoomPrefab != null)
            {
                healthShopRoom = new RoomController();
                GameObject room = Instantiate(healthShopRoomPrefab);
                room.transform.position = Vector3.zero;

                healthShopRoom = room.GetComponent<RoomController>();
                healthShopRoom.Clear();
            }

            if (nestRoomPrefab != null)
            {
                nestRoom = new RoomController();
                GameObject room = Instantiate(nestRoomPrefab);
                room.transform.position = Vector3.zero;

                nestRoom = room.GetComponent<RoomController>();
                nestRoom.Clear();
            }
        }

        /// <summary>
        /// Runs the teleport as a coroutine on this component, so it stops if this GameObject is
        /// deactivated or destroyed.
        /// </summary>
        public void TeleportToRoom(RoomController newRoom, RewardItemType reward, bool firstRoom = false)
        {
            StartCoroutine(TeleportToRoomCoroutine(newRoom, reward, firstRoom));
        }

        /// <summary>
        /// CreateRoom sets activeRoom and publishes OnRoomLoaded, then the player's mesh is hidden
        /// and moved to the room's spawn point before the reward is set. Only non-first rooms wait
        /// for the game camera coroutine. For a first room nothing yields, so the whole body,
        /// OnRoomStarted included, runs inside the StartCoroutine call.
        /// </summary>
        public IEnumerator TeleportToRoomCoroutine(RoomController newRoom, RewardItemType reward, bool firstRoom = false)
        {
            CreateRoom(newRoom);

            RunManager.Instance.GetActivePlayer().GetMesh().SetActive(false);
            RunManager.Instance.GetActivePlayer().SetPosition(newRoom.GetPlayerSpawningPoint().position);

            newRoom.SetReward(reward);

            if (!firstRoom)
                yield return StartCoroutine(RunManager.Instance.ActivateGameCamera());

            eventBus.Publish(new OnRoomStarted(newRoom, firstRoom));
        }

        private void CreateRoom(RoomController room)
        {
            // Passes the number of worlds completed plus one, which is 1 in the first world.
            room.Create(RunManager.Instance.GetWorldsCompleted() + 1);
            activeRoom = room;

            eventBus.Publish(new OnRoomLoaded(room));
        }

        /// <summary>
        /// Does nothing without an active room. The room is kept in prevRoom so that OnRoomUnloaded
        /// can still carry it after activeRoom is nulled. Destroy is deferred until after the
        /// current update, so destroying children does not disturb the loops over the roots.
        /// </summary>
        public virtual void ClearRoom()
        {
            if (activeRoom == null)
                return;

            RoomController prevRoom = activeRoom;

            activeRoom.Clear();
            activeRoom = null;

            foreach (Transform child in worldRoot)
                Destroy(child.gameObject);

            foreach (Transform child in enemyRoot)
                Destroy(child.gameObject);

            eventBus.Publish(new OnRoomUnloaded(prevRoom));
        }

        /// <summary>
        /// Redraws until the result differs from previousRoom, stopping after 11 draws, when
        /// retries reaches 11. A single-room type that was also the previous room is therefore
        /// returned again. The result is tagged with the requested type, so combat rooms serve
        /// Cells, Attribute and Mutation and the safe point also serves Golden; unlisted types
        /// return null untagged.
        /// </summary>
        public virtual RoomController GetRandomRoom(RoomType roomType)
        {
            RoomController randomRoom = previousRoom;
            int retries = 0;

            while (randomRoom == previousRoom)
            {
                switch (roomType)
                {
                    case RoomType.Cells:
                    case RoomType.Attribute:
                    case RoomType.Mutation:
                        // The int overload of Random.Range excludes the upper bound, giving
                        // indices 0 to Count-1; the list must not be empty.
                        randomRoom = combatRooms[Random.Range(0, combatRooms.Count)];
                        break;
                    case RoomType.Survival:
                        randomRoom = survivalRooms[Random.Range(0, survivalRooms.Count)];
                        break;
                    case RoomType.Initial:
                        randomRoom = initialRoom;
                        break;
                    case RoomType.Miniboss:
                        randomRoom = miniBossRoom;
                        break;
                    case RoomType.Shop:
                        randomRoom = shopRoom;
                        break;
                    case RoomType.Boss:
                        randomRoom = bossRoom;
                        break;
                    case RoomType.SafePoint:
                    case RoomType.Golden:
                        randomRoom = safePointRoom;
                        break;
                    case RoomType.HealthShop:
                        randomRoom = healthShopRoom;
                        break;
                    case RoomType.Nest:
                        randomRoom = nestRoom;
                        break;
                    default:
                        return null;
                }

                retries++;

                if (retries > 10)
                    break;
            }

            randomRoom.SetRoomType(roomType);

            return randomRoom;
        }

        /// <summary>
        /// Only FewMinionKill is handled, returning a random combat room without setting its type
        /// or avoiding previousRoom; any other type gives null.
        /// </summary>
        public RoomController CreateChallengeRoom()
        {
            RoomController challengeRoom = null;
            ChallengeType challengeType = ChooseRandomChallengeType();

            switch (challengeType)
            {
                case ChallengeType.FewMinionKill:
                    challengeRoom = combatRooms[Random.Range(0, combatRooms.Count)];
                    break;
            }

            return challengeRoom;
        }

        /// <summary>
        /// Makes up to 20 attempts, accepting a sampled point that differs from center and, when
        /// checkPathViable is set, has a complete Walkable path from center. If every attempt
        /// fails, it returns center with y already forced to 0.5.
        /// </summary>
        public Vector3 GetFloorPoint(Vector3 center, float radius, bool onlyPerimeter = false, bool checkPathViable = true)
        {
            for (int i = 0; i < 20; i++)
            {
                center.y = 0.5f;

                Vector3 point = GetRandomPoint(center, radius, onlyPerimeter);
                if (point != center)
                    if ((checkPathViable && IsPathViable(center, point)) || !checkPathViable)
                        return point;
            }

            return center;
        }

        public bool IsPathViable(Vector3 origin, Vector3 destination)
        {
            NavMeshPath path = new NavMeshPath();
            // The area mask holds only the bit for the "Walkable" area, so paths through other
            // areas are not counted.
            NavMesh.CalculatePath(origin, destination, 1 << NavMesh.GetAreaFromName("Walkable"), path);
            return path.status == NavMeshPathStatus.PathComplete;
        }

        /// <summary>
        /// With onlyPerimeter, the unit-circle sample is normalized onto the circle's edge. The 0.5
        /// height is also scaled by radius, so radius 4 and center y 0.5 sample at height 2.5.
        /// SamplePosition snaps to the nearest Walkable point within radius; a miss returns center,
        /// which GetFloorPoint treats as a failed try.
        /// </summary>
        private Vector3 GetRandomPoint(Vector3 center, float radius, bool onlyPerimeter)
        {
            Vector2 point;
            if (onlyPerimeter)
                point = Random.insideUnitCircle.normalized;
            else
                point = Random.insideUnitCircle;

            if (NavMesh.SamplePosition(new Vector3(point.x, 0.5f, point.y) * radius + center, out NavMeshHit hit, radius, 1 << NavMesh.GetAreaFromName("Walkable")))
                return hit.position;

            return center;
        }

        /// <summary>
        /// The int Random.Range(0, 1) excludes 1, so this always returns the ChallengeType whose
        /// value is 0.
        /// </summary>
        private ChallengeType ChooseRandomChallengeType()
        {
            return (ChallengeType)Random.Range(0, 1);
        }

        /// <summary>
        /// The tier follows worlds completed: after 1 it is Two half the time, after 2 it is always
        /// Two, and 0 or 3 and more keep One. An active room is needed to flag boss and miniboss
        /// fights. Each handicap is spawned under enemyRoot, so ClearRoom destroys it with the
        /// enemies, and gets its id before the pop-up lists them.
        /// </summary>
        public void ChooseRandomHandicap()
        {
            HandicapTier tier = HandicapTier.One;

            int worldsCompleted = RunManager.Instance.GetWorldsCompleted();

            if ((worldsCompleted == 1 && Random.value < .5f) || worldsCompleted == 2)
                tier = HandicapTier.Two;

            bool isBossFight = activeRoom.GetRoomType() == RoomType.Boss || activeRoom.GetRoomType() == RoomType.Miniboss;
            List<HandicapData> rndAnomaly = RunManager.Instance.GetHandicapsLibrary().GetRandomHandicap(RunManager.Instance.GetCurrentWorld(), tier, isBossFight, anomaliesPerRoom);

            for (int i = 0; i < rndAnomaly.Count; i++)
                Instantiate(rndAnomaly[i].prefab.gameObject, enemyRoot).GetComponent<RoomHandicap>().SetId(rndAnomaly[i].id);

            RunManager.Instance.GetUIManager().GetPopUpsUI().ActivateAnomalyPopUp(rndAnomaly);
        }

        private void OnRoomUnloaded(OnRoomUnloaded eventData)
        {
            previousRoom = eventData.Room;
        }

        /// <summary>
        /// Saves run data before reading it. Survival mode and a world without a saved run start in
        /// the initial room. A saved run inside a world also starts there with zero completed
        /// nodes, while saved progress enables the tree camera with false and skips spawning. A
        /// save in RunHub builds rooms but enters none, a World.None load builds nothing, and both
        /// still spawn the player.
        /// </summary>
        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            AppController.Instance.GetProgressionManager().SaveRunData();

            bool isFirstRoom = false;

            if (AppController.Instance.GetGameMode() == GameMode.Survival)
            {
                InitializeRooms();

                TeleportToRoom(GetRandomRoom(RoomType.Initial), RewardItemType.None, true);

                isFirstRoom = true;
            }
            else if (eventData.WorldLoaded != World.None)
            {
                InitializeRooms();

                if (AppController.Instance.GetProgressionManager().CheckRunSaved())
                {
                    RunSaveData runData = AppController.Instance.GetProgressionManager().GetRunSaveData();

                    if (runData.currentWorld != Scene.RunHub)
                    {
                        if (runData.nodesCompleted == 0)
                        {
                            isFirstRoom = true;
                            TeleportToRoom(GetRandomRoom(RoomType.Initial), RewardItemType.None, true);
                        }
                        else
                        {
                            RunManager.Instance.EnableTreeCamera(false);

                            isFirstRoom = false;
                        }
                    }
                    else
                        isFirstRoom = true;
                }
                else
                {
                    isFirstRoom = true;
                    TeleportToRoom(GetRandomRoom(RoomType.Initial), RewardItemType.None, true);
                }
            }
            else
            {
                isFirstRoom = true;
            }

            // A first-room teleport runs synchronously, so the player already stands at the room's
            // spawn point when Spawn is called; with World.None in GameMode.ArrcadeMode it is
            // moved to a fixed point first.
            if (isFirstRoom)
            {
                if (eventData.WorldLoaded == World.None && AppController.Instance.GetGameMode() == GameMode.ArrcadeMode)
                {
                    RunManager.Instance.GetActivePlayer().SetPosition(new Vector3(2.5f, 0f, -2.5f));
                }

                RunManager.Instance.GetActivePlayer().Spawn();
            }
        }

        /// <summary>
        /// ClearRoom's OnRoomUnloaded event also records the room as previousRoom.
        /// </summary>
        private void OnWorldUnloaded(OnWorldUnloaded eventData)
        {
            ClearRoom();
        }

        public Transform GetWorldRoot()
        {
            return worldRoot;
        }

        public RoomController GetActiveRoom()
        {
            return activeRoom;
        }

        public Transform GetEnemyRoot()
        {
            return enemyRoot;
        }

        public WaveManager GetWaveManager()
        {
            return waveManager;
        }

        public void SetAnomaliesPerRoom(int num)
        {
            anomaliesPerRoom = num;
        }

        /// <summary>
        /// Logs a warning when no WorldManager has run Awake yet, but still returns null.
        /// </summary>
        public static WorldManager Instance
        {
            get
            {
                if (_Instance == null)
                    Debug.LogWarning("Attempting to access WorldManager before it's been created.");
                return _Instance;
            }
        }
    }
}
