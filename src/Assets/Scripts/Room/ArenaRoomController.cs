/*
 * Runs an arena fight made of scripted waves. When this room loads, it takes the world's wave
 * manager and sizes it to the arenaWaves list. StartBattle applies wave 0's settings and starts
 * the first wave. Each OnWaveFinished then pushes the next wave's elite chance, point multiplier
 * and champions. When all waves end, a fade-to-black cutscene hides the door, reveals the reward
 * and announces that the arena is finished. StartBattle needs OnRoomLoaded to have run first,
 * because waveManager is only assigned there.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ArenaRoomController : RoomController
{
    private WaveManager waveManager;
    [SerializeField]
    private List<ArenaWave> arenaWaves;
    [Header("ARENA")]
    [SerializeField]
    private Transform   roomCentre;
    [SerializeField]
    private GameObject  door;
    [SerializeField]
    private GameObject  arenaReward;

    protected override void Awake()
    {
        base.Awake();

        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
    }

    public void StartBattle()
    {
        SetArenaWavesValue(0);
        waveManager.StartWave();

        AppController.Instance.GetSoundtrackManager().SwitchTracks(0.1f);

        eventBus.Subscribe<OnWaveFinished>(OnWaveFinished);

        eventBus.Publish(new OnArenaStarted());
    }

    private void SetArenaWavesValue(int wave)
    {
        // Indexes past the end of the list are ignored, so finishing the last wave changes
        // nothing.
        if (wave >= arenaWaves.Count)
        {
            return;
        }

        waveManager.SetEliteProbability(arenaWaves[wave].hardPercentage);
        waveManager.SetWavePointMult(arenaWaves[wave].pointsPercentage);
        waveManager.ForceCreateChampions(arenaWaves[wave].champions);
    }

    private IEnumerator FinishBattleCoroutine()
    {
        eventBus.Publish(new OnCutsceneStarted());

        AppController.Instance.FadeToBlack(1, 0f);
        // Waits out the fade plus 0.2 s so the door and reward swap happens while the screen is
        // black.
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.2f);

        ActivateDoor(false);
        arenaReward.SetActive(true);

        AppController.Instance.FadeToBlack(0, 0f);
        AppController.Instance.GetSoundtrackManager().SwitchTracks(0.3f);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 1f);

        eventBus.Publish(new OnCutsceneFinished("Game"));

        eventBus.Publish(new OnArenaFinished());
    }

    public void ActivateDoor(bool newState)
    {
        door.SetActive(newState);
    }

    public override void Create(int difficulty)
    {
        base.Create(difficulty);

        eventBus.Subscribe<OnRewardItemPicked>(OnRewardItemPicked);

        // The trap count grows with difficulty. Difficulty 1 gives one trap, 2 gives two, and 3 or
        // more gives three, each capped by how many traps the chosen variant lists.
        if (instantiableAssets[randomVar].traps.Length > 0)
        {
            GameObject trap1 = Instantiate(instantiableAssets[randomVar].traps[0], WorldManager.Instance.GetWorldRoot());
            trap1.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);

            if (difficulty >= 2 && instantiableAssets[randomVar].traps.Length > 1)
            {
                GameObject trap2 = Instantiate(instantiableAssets[randomVar].traps[1], WorldManager.Instance.GetWorldRoot());
                trap2.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
            }

            if (difficulty >= 3 && instantiableAssets[randomVar].traps.Length > 2)
            {
                GameObject trap3 = Instantiate(instantiableAssets[randomVar].traps[2], WorldManager.Instance.GetWorldRoot());
                trap3.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
            }

            // Only the first trap is activated here; the others keep the active state of their
            // prefab.
            trap1.SetActive(true);
        }
    }

    private void OnRoomLoaded(OnRoomLoaded eventData)
    {
        // This event fires for every room, so only the load of this room's own GameObject
        // configures the wave manager.
        if (eventData.Room.gameObject == gameObject)
        {
            waveManager = WorldManager.Instance.GetWaveManager();
            waveManager.ForceInitializeWaveManager(arenaWaves.Count, RoomType.Cells);
        }
    }
    private void OnWaveFinished(OnWaveFinished eventData)
    {
        // Configures the wave after the one just finished; for example, WaveNum 0 loads the
        // settings of arenaWaves[1].
        SetArenaWavesValue(eventData.WaveNum + 1);
    }

    protected override void OnWavesFinished(OnWavesFinished eventData)
    {
        base.OnWavesFinished(eventData);

        StartCoroutine(FinishBattleCoroutine());

        // Unsubscribed after the final wave so per-wave settings stop being applied.
        eventBus.Unsubscribe<OnWaveFinished>(OnWaveFinished);
    }
}
