/*
 * Drives one run from spawn to finish: Awake caches the child managers and the event bus, and
 * Start picks the spawn scene from a saved run, the game stage or the game mode, then loads it and
 * builds the player hidden. Room exits go through EndRoom, which either completes the world and
 * returns to the run hub or fades to the tree map. The room, wave and reward handlers are
 * subscribed in LoadWorld only for scenes that map to a real World, and are removed again in
 * CompleteWorld and OnDestroy. A Vector3 timer holds hours, minutes and seconds and is ticked
 * every physics step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorradex.Managers
{
    /// <summary>
    /// Manages player's entire run through RNA and their spawn, whether it's on the Hub, or in the Waves Worlds.
    /// </summary>
    public class RunManager : MonoBehaviour
    {
        //References
        private IEventBus eventBus;
        /// <summary>
        /// Set only by LoadWorld. Hub, RunHub and SurvivalChamber set World.None, which also
        /// decides whether the event handlers get subscribed.
        /// </summary>
        private World currentWorld;
        private UIManager uiManager;
        private TreeMapManager treeMapManager;
        private ParticleManager particleManager;
        private PoolManager poolManager;
        private EffectManager effectManager;
        private DnaBoardManager dnaBoardManager;
        private VirusStrainsManager virusStrainsManager;
        private ProficiencyManager proficiencyManager;

        // Lists
        private List<World> worldsCompletedList;

        //States
        private Vector3 runTimer;
        /// <summary>
        /// Taken from the pet object in Awake, so pet must be assigned in the inspector before the
        /// scene starts.
        /// </summary>
        private Animator petAnimator;

        //Editor serialized fields
        [Header("RUN PROGRESSION")]
        [SerializeField] int worldsCompleted;
        /// <summary>
        /// Counts finished rooms in the current world. OnRoomFinished raises it and CompleteWorld
        /// resets it to zero.
        /// </summary>
        [SerializeField] int nodesCompleted;

        [Header("CAMERA")]
        [SerializeField] LevelCamera levelCamera;
        [SerializeField] TreeCamera treeCamera;

        [Header("PLAYER")]
        [SerializeField] Transform playerRoot;
        [SerializeField] PlayerBehaviour activePlayer;
        [SerializeField] GameObject enemyTarget; //The object that the enemy is going to target. Generally it will be the player, but can be other stuff, like a buildable tower.
        /// <summary>
        /// Returned by GetForcedDS for Source.None, Source.Object and any other unmatched value.
        /// </summary>
        [SerializeField] DamageSource noneForcedDS;
        [SerializeField] DamageSource enemyForcedDS;
        [SerializeField] DamageSource playerForcedDS;

        [Header("WORLDS")]
        [SerializeField] public Scene spawnWorld;
        /// <summary>
        /// The container shown at the player's position when entering and leaving rooms. It is only
        /// active during those animations.
        /// </summary>
        [SerializeField] GameObject pet;

        [Header("LIBRARIES")]
        [SerializeField] private RewardsLibrary rewardsLibrary;
        [SerializeField] private HandicapsLibrary handicapsLibrary;
        [SerializeField] private TreeMapNodeLibrary treeMapNodeLibrary;

        // Singleton
        private static RunManager _Instance;
        /// <summary>
        /// Awake assigns the static field. A read before that logs an error but still returns null,
        /// so callers must not rely on it during their own Awake.
        /// </summary>
        public static RunManager Instance
        {
            get
            {
                if(_Instance == null)
                    Debug.LogError("Attempting to access RunManager before it's been created.");

                return _Instance;
            }
        }

        /// <summary>
        /// Every reference is taken from child objects, so the managers must sit under this object.
        /// AppController.Instance must already exist for the event bus lookup.
        /// </summary>
        private void Awake()
        {
            //Init singleton 
            _Instance = this;

            //Grab references
            uiManager = GetComponentInChildren<UIManager>();
            treeMapManager = GetComponentInChildren<TreeMapManager>();
            particleManager = GetComponentInChildren<ParticleManager>();
            poolManager = GetComponentInChildren<PoolManager>();
            effectManager = GetComponentInChildren<EffectManager>();
            petAnimator = pet.GetComponent<Animator>();
            dnaBoardManager = GetComponentInChildren<DnaBoardManager>();
            virusStrainsManager = GetComponentInChildren<VirusStrainsManager>();
            proficiencyManager = GetComponentInChildren<ProficiencyManager>();

            //Controller reference
            eventBus = AppController.Instance.GetEventManager();
        }

        private void Start()
        {
            // Runs after every Awake, so the cached managers and the event bus are ready when the
            // run is initialized.
            InitializeRun();
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate Unity returns the fixed timestep from Time.deltaTime, so the
            // timer advances once per physics step.
            RunTimer();
        }

        private void OnDestroy()
        {
            // All three are removed even when LoadWorld never subscribed them, for example in a
            // hub scene.
            eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);
            eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
            eventBus.Unsubscribe<OnRewardItemPicked>(OnRewardItemPicked);
        }

        #region LEVEL CAMERA

        public LevelCamera GetLevelCamera() { return levelCamera; }
        public void SetLevelCamera(LevelCamera newCamera)
        {
            levelCamera = newCamera;
            // Needs activePlayer to be set, which InitializeRun does in Start.
            levelCamera.SetFollowTarget(activePlayer.transform);
        }

        #endregion

        #region TREE CAMERA

        public TreeCamera GetTreeCamera() { return treeCamera; }

        public void SetTreeCamera(TreeCamera newCamera)
        {
            treeCamera = newCamera;
        }

        /// <summary>
        /// Enables game camera and disables tree camera.
        /// </summary>
        public IEnumerator ActivateGameCamera()
        {
            // Public coroutine that callers must start themselves. The steps run in order: fade
            // out, wait the fade duration, swap the map and cameras while the screen is dark, then
            // fade back in and wait again. Realtime waits keep this running even when time is
            // scaled.
            AppController.Instance.FadeToBlack(1, 0);

            yield return new WaitForSecondsRealtime(AppController.Instance.GetFadeToBlackDuration());

            treeMapManager.ActivateTreeMap(false);

            levelCamera.Activate();
            treeCamera.Deactivate();

            uiManager.GetTreeMapUI().DisableScreen(0.1f);

            AppController.Instance.FadeToBlack(0, 0);

            yield return new WaitForSecondsRealtime(AppController.Instance.GetFadeToBlackDuration());
        }

        /// <summary>
        /// Enables tree camera and disables game camera.
        /// </summary>
        public void EnableTreeCamera(bool clearRoom)
        {
            StartCoroutine(ActivateTreeCamera(clearRoom));
        }

        private IEnumerator ActivateTreeCamera(bool clearRoom)
        {
            AppController.Instance.FadeToBlack(1, 0);

            yield return new WaitForSecondsRealtime(AppController.Instance.GetFadeToBlackDuration());

            // Published while the screen is dark and before the tree map is shown.
            eventBus.Publish(new OnCutsceneFinished("Menu"));

            treeMapManager.ActivateTreeMap(true);

            levelCamera.Deactivate();
            treeCamera.Activate();

            // EndRoom passes true, so the room is cleared only after the fade has covered the
            // screen.
            if (clearRoom)
                WorldManager.Instance.ClearRoom();

            uiManager.GetTreeMapUI().EnableScreen(0.1f, true);

            AppController.Instance.FadeToBlack(0, 0);

            yield return new WaitForSecondsRealtime(AppController.Instance.GetFadeToBlackDuration());

            // ExitRoom and ExitRoomWithPet turned pausing off, and it comes back only once the
            // tree map has fully faded in.
            uiManager.SetCanPause(true);
        }

        #endregion

        private void InitializeRun()
        {
            AppController.Instance.GetInputManager().ChangeToGameCursor();

            // Fetch worlds completed list

            if (AppController.Instance.GetProgressionManager().CheckRunSaved())
                worldsCompletedList = AppController.Instance.GetProgressionManager().GetRunSaveData().listWorldCompleted.Copy();
            else
                worldsCompletedList = new List<World>();

            // Spawning 

            if (AppController.Instance.GetProgressionManager().CheckRunSaved())
            {
                // A saved run restores the scene, both progress counters and the timer. The saved
                // seconds are split into hours, minutes and seconds by SetRunTimer.
                RunSaveData data = AppController.Instance.GetProgressionManager().GetRunSaveData();

                spawnWorld = data.currentWorld;
                worldsCompleted = data.worldsCompleted;
                nodesCompleted = data.nodesCompleted;

                SetRunTimer(data.runTime);
            }
            else
            {
                // Stage One always starts in the training world, whatever game mode is selected.
                if (AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.One)
                {
                    spawnWorld = Scene.TrainingWorld;
                }
                else
                {
                    // There is no default case, so any other mode keeps the serialized spawnWorld.
                    switch (AppController.Instance.GetGameMode())
                    {
                        case GameMode.Standard:
                            spawnWorld = Scene.RunHub;
                            break;
                        case GameMode.Survival:
                            spawnWorld = Scene.SurvivalChamber;
                            break;

                        case GameMode.BossRush:
                            spawnWorld = Scene.BossRush;
                            break;
                    }
                }
            }

            // Sets currentWorld and, for combat worlds, subscribes the room, wave and reward
            // handlers.
            LoadWorld(spawnWorld);

            // Player

            activePlayer = AppController.Instance.CreateNewCharacter();
            // The character is created and initialized but kept inactive. EnterRoomWithPet turns
            // it back on.
            activePlayer.Initialize();
            //Dissabling player for the intro.
            activePlayer.gameObject.SetActive(false);
            // Enemies aim at the player until SetEnemyTarget changes it. FinishRun sets it to
            // null.
            enemyTarget = activePlayer.gameObject;

            // These run after the player exists and before OnRunStarted is published.
            virusStrainsManager.Init();
            proficiencyManager.Init();

            AppController.Instance.GetInteractionManager().SetInteractionReferenceObject(activePlayer.gameObject);

            dnaBoardManager.InitializeDnaBoardManager();

            // Event

            eventBus.Publish(new OnRunStarted());

            // Logs

            Debug.Log("----------------- RUN STARTED -----------------");
            Debug.Log("- Game type [" + AppController.Instance.GetGameMode() + "]");
            Debug.Log("- Bioshell [" + activePlayer.GetCharacterType().ToString() + "]");
            Debug.Log("- Strain Level [" + AppController.Instance.GetSelectedVirusStrainLvl() + "]");

        }

        /// <summary>
        /// Times the duration of the run.
        /// </summary>
        private void RunTimer()
        {
            // x holds hours, y minutes and z seconds. If z is 59.99 and the step adds 0.02, z
            // reaches 60.01, so y goes up by one and z restarts at 0. When y reaches 60, x goes up
            // by one and y resets.
            runTimer.z += Time.deltaTime;

            if (runTimer.z >= 60)
            {
                runTimer.y += 1;
                runTimer.z = 0;
                if (runTimer.y >= 60)
                {
                    runTimer.x += 1;
                    runTimer.y = 0;
                }
            }
        }

        // LEVELS

        /// <summary>
        /// Loads given world. Can be a biome, a chamber or the hub.
        /// </summary>
        public void LoadWorld(Scene worldToLoad, float delay = 0)
        {
            // Each case sets currentWorld and then starts the scene load as a coroutine on this
            // component. A scene not listed here loads nothing and leaves currentWorld at its
            // previous value.
            switch (worldToLoad)
            {
                case Scene.Hub:
                    currentWorld = World.None;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.Hub, delay, false));
                    break;

                case Scene.RunHub:
                    currentWorld = World.None;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.RunHub, delay, true));
                    break;

                case Scene.World1: //Blood
                    currentWorld = World.Blood;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.World1, delay, true));
                    break;

                case Scene.World2: //Poison
                    currentWorld = World.Poison;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.World2, delay, true));
                    break;

                case Scene.World3: //Laser
                    currentWorld = World.Laser;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.World3, delay, true));
                    break;

                case Scene.World4: //Nest
                    currentWorld = World.Nest;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.World4, delay, true));
                    break;

                case Scene.WorldFinal: //Internals
                    currentWorld = World.Final;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.WorldFinal, delay, true));
                    break;

                case Scene.TrainingWorld:
                    currentWorld = World.Training;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.TrainingWorld, delay, true));
                    break;

                case Scene.SurvivalChamber:
                    currentWorld = World.None;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.SurvivalChamber, delay, true));
                    break;

                case Scene.BossRush:
                    currentWorld = World.BossRush;
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.BossRush, delay, true));
                    break;
            }

            // Training, BossRush and the four numbered worlds plus the final world subscribe. Hubs
            // and the survival chamber do not, so rooms there never reach the handlers below.
            if (currentWorld != World.None)
            {
                eventBus.Subscribe<OnRoomFinished>(OnRoomFinished);
                eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
                eventBus.Subscribe<OnRewardItemPicked>(OnRewardItemPicked);
            }
        }

        /// <summary>
        /// StopAllCoroutines also cancels any pending world load or pet sequence started on this
        /// component. With isPlayerDead false, the player entity is disabled here instead.
        /// </summary>
        public void FinishRun(bool isPlayerDead = false, DamageSource deathSource = null, float deadDelay = 3f)
        {
            //Stop all current coroutines
            StopAllCoroutines();

            //Remove the enemy target, but don't clear the terrain;
            SetEnemyTarget(null);

            //If the player is not dead, disable their entity
            if(!isPlayerDead)
                activePlayer.DisableEntity();

            //If not on boss rush, carry on normal flow
            if (AppController.Instance.GetGameMode() != GameMode.BossRush)
            {
                // Outside boss rush the event carries the real death flag and the current timer.
                eventBus.Publish(new OnRunCompleted(activePlayer, deathSource, isPlayerDead, runTimer, deadDelay));

                //If it's not stage 2 of the story and the player is alive, go to cutscenes. Otherwise, go to Death screen.
                if (AppController.Instance.GetProgressionManager().GetGameStage() != GameStage.Two && !isPlayerDead)
                {
                    // Example: in any stage but Two with the player alive, the cutscenes load at
                    // once. A dead player, or stage Two, goes to the death scene after 2 seconds.
                    AppController.Instance.Load(Scene.Cutscenes);
                }
                else
                {
                    StartCoroutine(AppController.Instance.LoadWithDelay(Scene.Death, 2));
                }

            }
            else //If it's boss rush, carry on differently
            {
                // Boss rush always reports the run as a death and always ends on the death scene.
                eventBus.Publish(new OnRunCompleted(activePlayer, deathSource, true, runTimer, deadDelay));
                StartCoroutine(AppController.Instance.LoadWithDelay(Scene.Death, 2));

            }

            // Logs
            Debug.Log("----------------- RUN FINISHED -----------------");
            Debug.Log("- Game type [" + AppController.Instance.GetGameMode() + "]");
            Debug.Log("- Bioshell [" + activePlayer.GetCharacterType().ToString() + "]");
            Debug.Log("- Strain Level [" + AppController.Instance.GetSelectedVirusStrainLvl() + "]");
            Debug.Log("- Completed: " + (!isPlayerDead));
            // Each part is cast to int, so 1h 2m 5.7s prints as 1:2:5.
            Debug.Log("- Duration [" + (int)runTimer.x + ":" + (int)runTimer.y + ":" + (int)runTimer.z + "]");
            Debug.Log("- Worlds completed: " + worldsCompleted);
        }

        // PLAYER

        /// <summary>
        /// Turns Pet on for player to enter room.
        /// </summary>
        public void EnterRoomWithPet()
        {
            // The player stays inactive until the coroutine turns it on, so callers should not
            // expect it to be visible right away.
            StartCoroutine(EnterRoomCoroutine());
        }

        /// <summary>
        /// Timeline in scaled time: the pet drops at the player's position, the player appears at
        /// 0.6 s, and the pet hides at 0.8 s. Damage, dash feedback and the spawn events follow
        /// only after that.
        /// </summary>
        IEnumerator EnterRoomCoroutine()
        {
            //Start cutscene 
            eventBus.Publish(new OnCutsceneStarted());

            //The pet's position is the player position
            pet.transform.position = activePlayer.GetPosition();
            pet.SetActive(true);

            //Play open container animation
            petAnimator.Play("Enter", -1, 0f);

            //Play container droping audio
            pet.GetComponent<AudioEntity>().Play("Drop");

            // The pause lets the drop animation play before the player appears.
            yield return new WaitForSeconds(0.6f);

            //Activate player
            activePlayer.gameObject.SetActive(true);
            activePlayer.GetMesh().SetActive(true);

            yield return new WaitForSeconds(0.2f);

            //Turn off pet
            pet.SetActive(false);

            // Damage is enabled only after the pet has gone, so the player cannot be hit during
            // the entrance.
            activePlayer.SetCanReceiveDamage(true);

            activePlayer.GetDashFeedbackRoot().SetActive(true);

            //Publish event for Tutorial
            eventBus.Publish(new OnPlayerSpawn(activePlayer));

            // Published last, after the player can take damage.
            eventBus.Publish(new OnCutsceneFinished("Game"));
        }

        /// <summary>
        /// Exits room and moves on to next phase. Doesn't summon a pet.
        /// </summary>
        public void ExitRoom()
        {
            // Pausing is blocked so the menu cannot open during the tree camera fade that follows.
            uiManager.SetCanPause(false);

            eventBus.Publish(new OnCutsceneStarted());

            // No animation is played, so EndRoom runs right away.
            EndRoom();
        }

        /// <summary>
        /// Before exiting room, players have a yellow container appear on their position.
        /// </summary>
        public void ExitRoomWithPet(float delay)
        {
            // Called with 0 when a room has no reward and with 0.5 after the reward has been
            // picked.
            StartCoroutine(ExitRoomWithPetCoroutine(delay));
        }

        /// <summary>
        /// Total time is delay plus 0.8, 0.7 and 0.3 seconds. With delay 0.5, EndRoom runs about
        /// 2.3 s later in scaled time.
        /// </summary>
        IEnumerator ExitRoomWithPetCoroutine(float delay)
        {
            uiManager.SetCanPause(false);

            yield return new WaitForSeconds(delay);

            eventBus.Publish(new OnCutsceneStarted());

            //Play container pick up audio
            pet.GetComponent<AudioEntity>().Play("PickUp");

            yield return new WaitForSeconds(0.8f);

            //The pet's position is the player position
            pet.transform.position = activePlayer.GetPosition();
            pet.SetActive(true);

            //Play container animation
            petAnimator.Play("Exit", -1, 0f);

            yield return new WaitForSeconds(0.7f);

            //Turn off player
            activePlayer.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.3f);

            //Turn off pet
            pet.SetActive(false);

            // Runs only after the player and the pet are both hidden.
            EndRoom();
        }

        /// <summary>
        /// In the last room CompleteWorld runs first. It resets nodesCompleted and unsubscribes
        /// OnRoomFinished before the event below is published.
        /// </summary>
        private void EndRoom()
        {
            if (treeMapManager.IsPlayerInLastRoom())
                CompleteWorld();
            else 
                EnableTreeCamera(true);
            
            // Publishes on the bus taken from AppController, the same one cached in Awake, and
            // passes the room that was active when EndRoom ran.
            AppController.Instance.GetEventManager().Publish(new OnRoomFinished(WorldManager.Instance.GetActiveRoom()));
        }

        //Other
        public void CompleteWorld()
        {
            //Add completed world and reset nodes completed
            worldsCompleted++;
            // The world count rises before OnWorldFinished, so listeners see the new total.
            nodesCompleted = 0;

            //Call event informing that world is finished and save it to list of worlds that have been completed.
            World worldFinished = currentWorld;
            // currentWorld is read before LoadWorld sets it to None for the hub, so the finished
            // world is the one recorded.
            worldsCompletedList.Add(worldFinished);
            eventBus.Publish(new OnWorldFinished(worldFinished));

            //Spawn hub
            LoadWorld(Scene.RunHub, 1.5f);

            // Unsubscribe from events 
            eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);
            eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
            eventBus.Unsubscribe<OnRewardItemPicked>(OnRewardItemPicked);
        }

        /// <summary>
        /// Rewards appear at the player's x and z at height 1. A room with no reward skips straight
        /// to the pet exit.
        /// </summary>
        protected virtual void SpawnReward()
        {
            RewardItemType reward = WorldManager.Instance.GetActiveRoom().GetReward();

            if (reward != RewardItemType.None)
            {
                Vector3 location = GetActivePlayer().GetPosition();
                location.y = 1;

                CreateReward(reward, location);

                // Notify of new spawned reward
                eventBus.Publish(new OnRewardSpawned(location));
            }
            else
                ExitRoomWithPet(0);
        }

        /// <summary>
        /// The prefab from the library must carry a RewardOrb component, or InitializeReward is
        /// called on null. The orb is returned so callers can keep working with it.
        /// </summary>
        public RewardOrb CreateReward(RewardItemType type, Vector3 position, bool displayMutation = false, World targetWorld = World.None)
        {
            // Spawn reward object
            RewardOrb rewardComponent = Instantiate(rewardsLibrary.ReturnReward(type).rewardPrefab, position, Quaternion.identity).GetComponent<RewardOrb>();

            rewardComponent.InitializeReward(type, displayMutation, targetWorld);

            return rewardComponent;
        }

        //EVENTS

        protected virtual void OnWavesFinished(OnWavesFinished eventData)
        {
            //Hide missions text
            GetUIManager().GetPopUpsUI().DeactivateAnomalyPopUp();

            // Boss rush only grants a fixed 300 cell particles at the player and never spawns a
            // reward.
            if (AppController.Instance.GetGameMode() == GameMode.BossRush)
            {
                particleManager.SpawnCellParticles(activePlayer.transform.position, 300);
            }
            else
            {
                // Only combat rooms spawn a reward. Boss and mini boss rooms still grant currency
                // below.
                if (WorldManager.Instance.GetActiveRoom().IsCombatRoom()) SpawnReward();

                if (WorldManager.Instance.GetActiveRoom().IsCombatRoom() || WorldManager.Instance.GetActiveRoom().IsBossOrMiniBossRoom())
                {

                    // Amounts come from the progression manager and depend on currency, room type
                    // and worlds completed, so later worlds can scale the payout.
                    particleManager.SpawnCellParticles(activePlayer.transform.position, AppController.Instance.GetProgressionManager().GetCurrencyQuantity(CurrencyType.Cells, WorldManager.Instance.GetActiveRoom().GetRoomType(), worldsCompleted));
                    particleManager.SpawnDNAParticles(activePlayer.transform.position, AppController.Instance.GetProgressionManager().GetCurrencyQuantity(CurrencyType.Dna, WorldManager.Instance.GetActiveRoom().GetRoomType(), worldsCompleted));
                }
            }
        }

        /// <summary>
        /// Also clears the closest interactable so nothing from the finished room stays selected.
        /// </summary>
        private void OnRoomFinished(OnRoomFinished eventData)
        {
            //Add +1 to the number of nodes completed
            nodesCompleted += 1;

            //Clear interactable
            AppController.Instance.GetInteractionManager().ClearClosestInteractable();
        }

        private void OnRewardItemPicked(OnRewardItemPicked eventData)
        {
            RoomController room = WorldManager.Instance.GetActiveRoom();

            if (room == null)
                return; 

            // Only the reward that SpawnReward placed for this combat room starts the exit. Other
            // picked items do nothing, and so does a missing active room.
            if (eventData.ItemType == room.GetReward() && room.IsCombatRoom())
            {
                ExitRoomWithPet(0.5f);
            }
        }
        #region GETTERS/SETTERS

        // MANAGERS


        public VirusStrainsManager GetVirusStrainsManager()
        {
            return virusStrainsManager;
        }

        public DnaBoardManager GetDnaBoardManager()
        {
            return dnaBoardManager;
        }

        public TreeMapManager GetTreeMapManager()
        {
            return treeMapManager;
        }

        public UIManager GetUIManager()
        {
            return uiManager;
        }

        public ParticleManager GetParticleManager()
        {
            return particleManager;
        }

        public TreeMapNodeLibrary GetTreeMapNodeLibrary()
        {
            return treeMapNodeLibrary;
        }

        // LIBRARIES

        public RewardsLibrary GetRewardsLibrary()
        {
            return rewardsLibrary;
        }

        public HandicapsLibrary GetHandicapsLibrary()
        {
            return handicapsLibrary;
        }


        //PLAYER

        public PlayerBehaviour GetActivePlayer()
        {
            return activePlayer;
        }

        public Transform GetEnemyTarget()
        {
            // Returns null after FinishRun or SetEnemyTarget(null), and callers must handle that.
            if (enemyTarget != null)
                return enemyTarget.transform;
            else
                return null;
        }

        public void SetEnemyTarget(GameObject newTarget)
        {
            enemyTarget = newTarget;
        }

        //MANAGERS

        public PoolManager GetPoolManager()
        {
            return poolManager;
        }

        public EffectManager GetEffectManager()
        {
            return effectManager;
        }

        public World GetCurrentWorld()
        {
            return currentWorld;
        }

        public int GetWorldsCompleted() { return worldsCompleted; }

        public int GetNodesCompleted() { return nodesCompleted; }

        public List<World> GetWorldsCompletedList() { return worldsCompletedList; }

        public Transform GetPlayerRoot()
        {
            return playerRoot;
        }

        public Vector3 GetRunTimer() { return runTimer; }

        /// <summary>
        /// Fractions of seconds are dropped. Example: 1 h, 2 m, 3.7 s gives 3600 + 120 + 3 = 3723.
        /// </summary>
        public int GetRunTimerInSeconds() 
        {
            int totalSeconds = 0;

            // Convert hours to seconds
            totalSeconds += (int)runTimer.x * 3600;

            // Convert minutes to seconds
            totalSeconds += (int)runTimer.y * 60;

            // Add seconds
            totalSeconds += (int)runTimer.z;

            return totalSeconds;
        }

        /// <summary>
        /// Reverse of GetRunTimerInSeconds. Example: 3725 gives 1 hour, 2 minutes and 5 seconds.
        /// </summary>
        public void SetRunTimer(int secs)
        {
            int hours = secs / 3600;
            int minutes = (secs % 3600) / 60;
            int seconds = secs % 60;

            runTimer.x = hours;
            runTimer.y = minutes;
            runTimer.z = seconds;
        }

        /// <summary>
        /// Player and Enemy have their own sources, while every other value falls back to
        /// noneForcedDS.
        /// </summary>
        public DamageSource GetForcedDS(Source source)
        {
            switch (source)
            {
                case Source.None:
                    return noneForcedDS;
                case Source.Player:
                    return playerForcedDS;
                case Source.Enemy:
                    return enemyForcedDS;
                case Source.Object:
                    return noneForcedDS;
                default:
                    return noneForcedDS;
            }
        }

        public void SetWorldsCompleted(int amount)
        {
            // Overwrites the count directly and does not touch worldsCompletedList.
            worldsCompleted = amount;
        }

        #endregion

    }//endclass

}//endnamespace
