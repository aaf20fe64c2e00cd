/*
 * A single persistent controller survives scene loads and fetches its manager components from its
 * children in Awake. Start then initializes the progression and platform managers. Scene changes
 * run as coroutines. A full load fades to black, shows the loading screen, drops the tracked
 * additive scene, loads the target and fades back. An additive load swaps the one tracked additive
 * scene for another. Scene and world events go out through the EventManager around each step. The
 * controller also keeps the selected character, skin, game mode and strain level, and spawns the
 * player prefab for the chosen character.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace Dorradex.Managers {

    public class AppController : MonoBehaviour {
        /// <summary>
        /// Set by the first instance's Awake. Any later instance destroys its own GameObject and
        /// leaves this unchanged.
        /// </summary>
        private static AppController _Instance;

        #region VARIABLES
        /// <summary>
        /// Logs a warning and returns null, rather than throwing, when read before any instance has
        /// run Awake.
        /// </summary>
        public static AppController Instance {
            get {
                if (_Instance == null) {
                    Debug.LogWarning("Attempting to access AppController before it's been created.");
                }

                return _Instance;
            }
        }

        [SerializeField]
        private GameMode gameMode;

        [SerializeField]
        private int selectedVirusStrainLvl;

        #region MANAGERS
        private ProgressionManager progressionManager;
        private SoundtrackManager audioManager;
        private StatsManager statsManager;
        private EventManager eventManager;
        private InputManager inputManager;
        private TimeManager timeManager;
        private InteractionManager InteractionManager;
        private SteamManager steamManager;
        private DevKeys devKeys;
        private GameAnalytics gameAnalytics;
        private RemoteConfigController remoteConfig;
        private PlayfabManager playfabManager;
        private EOSManager epicManager;
        private ColorblindVolume colorblindVolume;
        #endregion

        #region SCENE CONTROL
        /// <summary>
        /// Scene values are cast to and from build indices throughout, so the Scene enum order has
        /// to match the scene order in the build settings.
        /// </summary>
        private Scene currScene = Scene.Start;
        /// <summary>
        /// NULL_SCENE means no additive scene is loaded. Only one additive scene is tracked at a
        /// time, so loading another one replaces it.
        /// </summary>
        private Scene currAddScene = Scene.NULL_SCENE;

        [Header("CHARACTERS")]
        [SerializeField]
        private CharacterData eradicatorData;
        [SerializeField]
        private CharacterData slasherData;
        [SerializeField]
        private CharacterData gunslingerData;
        [SerializeField]
        private CharacterData sparkData;
        [SerializeField]
        private CharacterData lightfistData;
        [SerializeField]
        private CharacterData corruptedData;
        [SerializeField]
        private CharacterType characterType;
        [SerializeField]
        private int characterSkin;

        [Header("NPCS")]
        [SerializeField]
        private List<NPCData> npcsData;


        [Header("SCENE CONTROL")]
        [SerializeField]
        private float fadeToBlackDuration;
        [SerializeField]
        private CanvasGroup loadingScreen;
        [SerializeField]
        private bool vSyncEnabled;
        /// <summary>
        /// Target of the most recent FadeToBlack call. The loaders compare it with 0 and 1 to
        /// decide whether to fade to black before loading and whether to fade back afterwards.
        /// </summary>
        private float targetFadeValue;
        private AsyncOperation asyncOperation;
        /// <summary>
        /// Fade duration plus the delay of the latest FadeToBlack call. The loaders wait this long
        /// in real time. Example: a duration of 0.5 with a delay of 0.25 gives 0.75 seconds.
        /// </summary>
        private float currFadeToBlackDuration;

        #endregion

        #region FADES
        
        [Header("FADES")]
        
        [SerializeField]
        private CanvasGroup blackScreen;
        [SerializeField]
        private List<Transform> shutters;
        private Coroutine fadeToBlack;
        #endregion

        #endregion

        #region Basic
        private void Awake () {
            // A duplicate controller, such as one placed in a later scene, removes its whole
            // GameObject and skips the setup below, so the first instance's managers stay in use.
            if (_Instance != null && _Instance != this) {
                Destroy(this.gameObject);
                return;
            } else {
                _Instance = this;
            }

            DontDestroyOnLoad(this.gameObject);

            remoteConfig = new RemoteConfigController();            
            remoteConfig.Init();

            // Managers are looked up among this object's children. A manager that isn't present
            // leaves its field null, and any later getter or Init call on it would return or
            // dereference null.
            progressionManager = GetComponentInChildren<ProgressionManager>();
            audioManager = GetComponentInChildren<SoundtrackManager>();
            statsManager = GetComponentInChildren<StatsManager>();
            eventManager = GetComponentInChildren<EventManager>();
            inputManager = GetComponentInChildren<InputManager>();
            timeManager = GetComponentInChildren<TimeManager>();
            gameAnalytics = GetComponentInChildren<GameAnalytics>();
            steamManager = GetComponentInChildren<SteamManager>();
            epicManager = GetComponentInChildren<EOSManager>();

            InteractionManager = GetComponentInChildren<InteractionManager>();

            devKeys = GetComponentInChildren<DevKeys>();

            playfabManager = GetComponentInChildren<PlayfabManager>();

            colorblindVolume = GetComponentInChildren<ColorblindVolume>();

            // Turns off the render pipeline's runtime debug UI.
            DebugManager.instance.enableRuntimeUI = false;

            // Seeds Unity's random generator from the clock's tick count, cast to int, so each
            // launch produces a different sequence.
            Random.InitState((int)System.DateTime.Now.Ticks);
        }

        private void Start () {
            InitAppController();
        }

        /// <summary>
        /// Start calls this after the Awake pass, so the child managers found in Awake exist before
        /// their Init methods run. The current scene is read back from the active scene's build
        /// index.
        /// </summary>
        public void InitAppController () {
            currScene = (Scene)SceneManager.GetActiveScene().buildIndex;
            progressionManager.InitializeManager();
            steamManager.Init();
            
            epicManager.Init();

            playfabManager.Init();

            // Each initialization resets the selection to Eradicator with skin 0, replacing
            // anything set earlier through SetSceneCharacter.
            characterType = CharacterType.Eradicator;
            characterSkin = 0;
        }

        /// <summary>
        /// Spawns under RunManager's player root, so a RunManager must exist when this is called.
        /// The cases differ only in which CharacterData prefab they use, and GetCharacterData uses
        /// the same mapping. The prefab must carry a PlayerBehaviour, which gets the selected skin
        /// after it is instantiated.
        /// </summary>
        public PlayerBehaviour CreateNewCharacter () {
            GameObject newCharacter = null;
            switch (characterType) {
                case CharacterType.Eradicator:
                    newCharacter = Instantiate(eradicatorData.characterPrefab, RunManager.Instance.GetPlayerRoot());
                    break;
                case CharacterType.Slasher:
                    newCharacter = Instantiate(slasherData.characterPrefab, RunManager.Instance.GetPlayerRoot());
                    break;
                case CharacterType.Gunslinger:
                    newCharacter = Instantiate(gunslingerData.characterPrefab, RunManager.Instance.GetPlayerRoot());
                    break;
                case CharacterType.Spark:
                    newCharacter = Instantiate(sparkData.characterPrefab, RunManager.Instance.GetPlayerRoot());
                    break;
                case CharacterType.Lightfist:
                    newCharacter = Instantiate(lightfistData.characterPrefab, RunManager.Instance.GetPlayerRoot());
                    break;
                case CharacterType.Corrupted:
                    newCharacter = Instantiate(corruptedData.characterPrefab, RunManager.Instance.GetPlayerRoot());
                    break;
            }

            PlayerBehaviour newBehaviour = newCharacter.GetComponent<PlayerBehaviour>();
            newBehaviour.SetSkin(characterSkin);

            return newBehaviour;
        }

        #endregion

        #region SCENE LOAD
        /// <summary>
        /// The delay uses WaitForSeconds, which follows scaled time, so it stretches or stalls with
        /// Time.timeScale. The fades use real time instead.
        /// </summary>
        public IEnumerator LoadWithDelay (Scene scene, float delay, bool additive = false) {
            yield return new WaitForSeconds(delay);

            if (!additive) StartCoroutine(LoadAsync(scene));
            else StartCoroutine(LoadAdditiveAsync(scene));
        }

        public void Load (Scene scene, bool additive = false) {
            if (!additive) StartCoroutine(LoadAsync(scene));
            else StartCoroutine(LoadAdditiveAsync(scene));
        }

        /// <summary>
        /// Hidden loads skip the final fade back, so the screen stays black until something else
        /// calls FadeToBlack(0).
        /// </summary>
        public void HiddenLoad (Scene scene, bool additive = false) {
            if (!additive) StartCoroutine(LoadAsync(scene, true));
            else StartCoroutine(LoadAdditiveAsync(scene, true));
        }
        
        private IEnumerator LoadAsync (Scene scene, bool hidden = false) {
            eventManager.Publish<OnSceneStartedUnloading>(new OnSceneStartedUnloading(currScene));
            
            // Fades to black only if the last requested target was fully clear. If an earlier
            // FadeToBlack(1) is still in effect, the method goes straight to the loading screen
            // without waiting.
            if (targetFadeValue == 0f) {
                FadeToBlack(1);
                yield return new WaitForSecondsRealtime(GetFadeToBlackDuration());
            }

            loadingScreen.alpha = 1;

            // The additive scene gets its world-unloaded event and an unload call before the
            // single-mode load. currAddScene is cleared so later code sees no additive scene. The
            // unload operation is started but not waited on here.
            if (currAddScene != Scene.NULL_SCENE) {
                WorldSceneEvents(currAddScene, false);
                SceneManager.UnloadSceneAsync((int)currAddScene);
                eventManager.Publish<OnSceneUnloaded>(new OnSceneUnloaded(currAddScene));
                currAddScene = Scene.NULL_SCENE;
            }

            eventManager.Publish<OnSceneUnloaded>(new OnSceneUnloaded(currScene));

            // The coroutine polls isDone every frame. asyncOperation is kept in a field so
            // GetAsyncProgress can report on this load.
            asyncOperation = SceneManager.LoadSceneAsync((int)scene);
            while (!asyncOperation.isDone) {
                yield return null;
            }

            eventManager.Publish<OnSceneLoaded>(new OnSceneLoaded(scene));

            currScene = scene; 

            // Makes the loaded scene the active one, which is where newly instantiated objects are
            // placed.
            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int)scene));

            loadingScreen.alpha = 0;

            // Fades back only if the black target is still 1 and the load isn't hidden. A
            // FadeToBlack(0) made by another caller during the load skips this.
            if (targetFadeValue == 1 && !hidden) {
                FadeToBlack(0);
                yield return new WaitForSecondsRealtime(GetFadeToBlackDuration());
            }
        }

        private IEnumerator LoadAdditiveAsync (Scene scene, bool hidden = false) {

            // The starting-unload event is published only when an additive scene is present.
            // Unlike LoadAsync, the main scene gets no such event here.
            if (currAddScene != Scene.NULL_SCENE) {
                eventManager.Publish<OnSceneStartedUnloading>(new OnSceneStartedUnloading(currAddScene));
            }

            // Always fades to black and waits the full fade, even when the screen is already
            // black, unlike LoadAsync.
            FadeToBlack(1);
            yield return new WaitForSecondsRealtime(GetFadeToBlackDuration());
            loadingScreen.alpha = 1;

            if (currAddScene != Scene.NULL_SCENE) {
                WorldSceneEvents(currAddScene, false);
                // Publish defers its handlers past a Task.Yield, so this short real-time pause
                // gives world-unloaded listeners a chance to run before the scene is unloaded.
                yield return new WaitForSecondsRealtime(0.1f);
                SceneManager.UnloadSceneAsync((int)currAddScene); //CANNOT be called inside one its own coroutine methods
                eventManager.Publish<OnSceneUnloaded>(new OnSceneUnloaded(currAddScene));
            }
            
            // Set before loading begins, so GetCurrentAdditiveScene and IsTrainingWorld already
            // report the new scene while it is still loading.
            currAddScene = scene;

            asyncOperation = SceneManager.LoadSceneAsync((int)scene, LoadSceneMode.Additive);

            while (!asyncOperation.isDone) {
                yield return null;
            }

            // OnSceneLoaded is published before OnWorldLoaded. Both are delivered later by the
            // EventManager, not during this call.
            GetEventManager().Publish<OnSceneLoaded>(new OnSceneLoaded(scene));
            WorldSceneEvents(scene, true);

            SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex((int)scene));

            loadingScreen.alpha = 0;
    
            if (targetFadeValue == 1 && !hidden) { 
                FadeToBlack(0);
                yield return new WaitForSecondsRealtime(GetFadeToBlackDuration());
            }
        }

        /// <summary>
        /// Translates a world scene into its World value for the load or unload event. RunHub and
        /// SurvivalChamber report World.None. Cutscenes and any scene not listed publish nothing.
        /// </summary>
        private void WorldSceneEvents (Scene newScene, bool loaded) {
            switch (newScene) {
                case Scene.World1:
                    if (loaded) eventManager.Publish<OnWorldLoaded>(new OnWorldLoaded(World.Blood, newScene));
                    else eventManager.Publish<OnWorldUnloaded>(new OnWorldUnloaded(World.Blood, newScene));
                    break;
                case Scene.World2:
                    if (loaded) eventManager.Publish<OnWorldLoaded>(new OnWorldLoaded(World.Poison, newScene));
                    else eventManager.Publish<OnWorldUnloaded>(new OnWorldUnloaded(World.Poison, newScene));
                    break;
                case Scene.World3:
                    if (loaded) eventManager.Publish<OnWorldLoaded>(new OnWorldLoaded(World.Laser, newScene));
                    else eventManager.Publish<OnWorldUnloaded>(new OnWorldUnloaded(World.Laser, newScene));
                    break;
                case Scene.World4:
                    if (loaded) eventManager.Publish<OnWorldLoaded>(new OnWorldLoaded(World.Nest, newScene));
                    else eventManager.Publish<OnWorldUnloaded>(new OnWorldUnloaded(World.Nest, newScene));
                    break;
                case Scene.TrainingWorld:
                    if (loaded) eventManager.Publish<OnWorldLoaded>(new OnWorldLoaded(World.Training, newScene));
                    else eventManager.Publish<OnWorldUnloaded>(new OnWorldUnloaded(World.Training, newScene));
                    break;
                case Scene.WorldFinal:
                    if (loaded) eventManager.Publish<OnWorldLoaded>(new OnWorldLoaded(World.Final, newScene));
                    else eventManager.Publish<OnWorldUnloaded>(new OnWorldUnloaded(World.Final, newScene));
                    break;
                case Scene.RunHub:
                    if (loaded) eventManager.Publish<OnWorldLoaded>(new OnWorldLoaded(World.None, newScene));
                    else eventManager.Publish<OnWorldUnloaded>(new OnWorldUnloaded(World.None, newScene));
                    break;
                case Scene.SurvivalChamber:
                    if (loaded) eventManager.Publish<OnWorldLoaded>(new OnWorldLoaded(World.None, newScene));
                    else eventManager.Publish<OnWorldUnloaded>(new OnWorldUnloaded(World.None, newScene));
                    break;
                case Scene.BossRush:
                    if (loaded) eventManager.Publish<OnWorldLoaded>(new OnWorldLoaded(World.BossRush, newScene));
                    else eventManager.Publish<OnWorldUnloaded>(new OnWorldUnloaded(World.BossRush, newScene));
                    break;
                case Scene.Cutscenes:
                    break;
            }
        }

        #region FADES
        #region INSTANTIATE

        /// <summary>
        /// Stops the previous black-screen fade so two coroutines don't fight over the alpha, and
        /// the new fade starts from the current alpha. The target and total duration are recorded
        /// at once, before the fade finishes.
        /// </summary>
        public void FadeToBlack (float targetValue, float delay = 0f) {
            if (fadeToBlack != null) StopCoroutine(fadeToBlack);
            fadeToBlack = StartCoroutine(Fade(blackScreen, targetValue, fadeToBlackDuration, delay));
            targetFadeValue = targetValue;
            currFadeToBlackDuration = fadeToBlackDuration + delay;
        }

        /// <summary>
        /// These fades aren't tracked, so overlapping calls on the same CanvasGroup run at the same
        /// time.
        /// </summary>
        public void FadeScreen (CanvasGroup canvasGroup, float targetValue, float duration, float delay = 0, bool interactable = true) {
            StartCoroutine(Fade(canvasGroup, targetValue, duration, delay, interactable));
        }

        private IEnumerator Fade (CanvasGroup canvasGroup, float targetValue, float duration, float delay = 0, bool interactable = true) {

            // UI navigation is switched off for the whole fade, delay included, and switched back
            // on when the fade ends.
            if (EventSystem.current != null) EventSystem.current.sendNavigationEvents = false;
            // Input is enabled only when fading fully in with interactable true. Any other target
            // stops raycasts and interaction at once, even before the delay.
            if (targetValue == 1 && interactable) {
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
            } else {
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
            }
            if (delay > 0) yield return new WaitForSecondsRealtime(delay);

            var startValue = canvasGroup.alpha;
            var time = 0f;
            // Interpolates by the elapsed fraction in unscaled time, so fades run while the game
            // is paused. Example: from 0 to 1 over 0.5 seconds, the alpha is 0.5 after 0.25
            // seconds. A zero duration skips the loop, and the alpha snaps to the target below.
            while (time < duration) {
                canvasGroup.alpha = Mathf.Lerp(startValue, targetValue, time / duration);
                time += Time.unscaledDeltaTime;
                yield return null;
            }
            if (EventSystem.current != null) EventSystem.current.sendNavigationEvents = true;
            canvasGroup.alpha = targetValue;
        }

        private IEnumerator ShutterFade (float close, float duration, float delay = 0) {
            if (EventSystem.current != null) EventSystem.current.sendNavigationEvents = false;
            yield return new WaitForSecondsRealtime(delay);
            var time = 0f;
            // close of 1 turns every shutter by -50 degrees about z, and any other value turns it
            // by +50. The targets are taken from each shutter's rotation when the delay ends.
            var targetValue = close == 1 ? -50 : 50;
            List<Vector3> targetValues = new List<Vector3>();

            foreach (var shutter in shutters) {
                Vector3 targetVect = shutter.eulerAngles + new Vector3(0, 0, targetValue);
                targetValues.Add(targetVect);
            }

            // Each frame moves a shutter by 50/(duration*10) degrees, a step size that doesn't
            // depend on frame time. The loop ends once the summed deltaTime/duration reaches
            // duration. Example: a duration of 0.5 gives 10-degree steps and lasts about 0.25
            // seconds. Afterwards every shutter is snapped to its target.
            while (time < duration) {
                for (int i = 0; i < shutters.Count; i++) {
                    shutters[i].eulerAngles = Vector3.MoveTowards(shutters[i].eulerAngles, targetValues[i], Mathf.Abs(targetValue) / (duration * 10));
                }
                
                time += Time.unscaledDeltaTime / duration;
                yield return null;
            }

            for (int i = 0; i < shutters.Count; i++) {
                shutters[i].eulerAngles = targetValues[i];
            }

            if (EventSystem.current != null) EventSystem.current.sendNavigationEvents = true;
        }

        #endregion
        #endregion

        #endregion

        #region UTILITIES
        public static void SetLayerRecursively (GameObject go, int layerNumber) {
            // Passing true includes inactive children. The object's own transform is among the
            // results, so the root changes too.
            foreach (Transform trans in go.GetComponentsInChildren<Transform>(true)) {
                trans.gameObject.layer = layerNumber;
            }
        }

        /// <summary>
        /// World.None and any unlisted world map to NULL_SCENE. RunHub and SurvivalChamber
        /// therefore can't be reached from a World value.
        /// </summary>
        public Scene ParseWorldToScene (World world) {
            switch (world) {
                case World.Blood:
                    return Scene.World1;
                case World.Poison:
                    return Scene.World2;
                case World.Laser:
                    return Scene.World3;
                case World.Nest:
                    return Scene.World4;
                case World.Training:
                    return Scene.TrainingWorld;
                case World.Final:
                    return Scene.WorldFinal;
                case World.BossRush:
                    return Scene.BossRush;
                case World.None:
                    return Scene.NULL_SCENE;
                default:
                    return Scene.NULL_SCENE;
            }
        }
        #endregion

        #region GETTERS
        public InteractionManager GetInteractionManager () {
            return InteractionManager;
        }

        public GameAnalytics GetGameAnalytics () {
            return gameAnalytics;
        }

        public DevKeys GetDevKeys () {
            return devKeys;
        }

        public float GetAsyncProgress () {
            // Returns -1 before any load has started. Otherwise it returns the progress of the
            // most recent load, which stays readable after that load has finished.
            if (asyncOperation == null) return -1;
            return asyncOperation.progress;
        }

        public Scene GetCurrentScene () {
            return currScene;
        }

        public Scene GetCurrentAdditiveScene () {
            return currAddScene;
        }

        public bool IsCurrentSceneMenu () {
            if (currScene == Scene.MainMenu || currScene == Scene.Start) return true;
            else return false;
        }

        public CharacterType GetSceneCharacter () {
            return characterType;
        }

        public int GetSceneCharacterSkin () {
            return characterSkin;
        }

        public void SetSceneCharacter(CharacterType character, int skin = 0) {
            characterType = character;
            characterSkin = skin;
        }

        public bool IsVSyncEnabled () {
            return vSyncEnabled;
        }

        public void SetVSyncEnabled (bool newState) {
            vSyncEnabled = newState;
        }

        /// <summary>
        /// The total length of the latest FadeToBlack call including its delay, not the time
        /// remaining.
        /// </summary>
        public float GetFadeToBlackDuration () {
            return currFadeToBlackDuration;
        }

        public bool IsTrainingWorld () {
            // True while the training world is the tracked additive scene, including while it is
            // still loading.
            return currAddScene == Scene.TrainingWorld ? true : false;
        }
        #endregion

        #region DATA GETTERS
        /// <summary>
        /// Returns null for any type without its own field, so GetCurrentCharacterData can also
        /// return null.
        /// </summary>
        public CharacterData GetCharacterData(CharacterType charType) {
            switch (charType) {
                case CharacterType.Eradicator:
                    return eradicatorData;
                case CharacterType.Slasher:
                    return slasherData;
                case CharacterType.Gunslinger:
                    return gunslingerData;
                case CharacterType.Spark:
                    return sparkData;
                case CharacterType.Lightfist:
                    return lightfistData;
                case CharacterType.Corrupted:
                    return corruptedData;
                default:
                    return null;
            }
        }

        public CharacterData GetCurrentCharacterData() {
            return GetCharacterData(characterType);
        }

        public NPCData GetNPCData(int id) {
            // id is used directly as a list index, and a value outside the list throws
            // ArgumentOutOfRangeException.
            return npcsData[id];
        }

        public void SetVirusStrainLvl (int lvl) {
            // Stored as given, with no range check.
            selectedVirusStrainLvl = lvl;
        }

        public int GetSelectedVirusStrainLvl () {
            return selectedVirusStrainLvl;
        }
        #endregion

        #region MANAGERS
        public ProgressionManager GetProgressionManager () {
            return progressionManager;
        }

        public SoundtrackManager GetSoundtrackManager () {
            return audioManager;
        }
        public StatsManager GetStatsManager () {
            return statsManager;
        }

        public EventManager GetEventManager () {
            return eventManager;
        }

        public InputManager GetInputManager () {
            return inputManager;
        }

        public TimeManager GetTimeManager () {
            return timeManager;
        }

        public SteamManager GetSteamManager () {
            return steamManager;
        }

        public void SetGameMode (GameMode mode) {
            gameMode = mode;
        }

        public GameMode GetGameMode () {
            return gameMode;
        }

        public PlayfabManager GetPlayfabManager () {
            return playfabManager;
        }

        public EOSManager GetEpicManager () {
            return epicManager;
        }

        public ColorblindVolume GetColorblindVolume () {
            return colorblindVolume;
        }
        #endregion
    }
}
