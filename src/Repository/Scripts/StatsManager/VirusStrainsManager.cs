/*
 * Chooses which virus strains each of four worlds will use and creates their prefab instances
 * under the player root. Init loads every strain asset, restores strains saved in a run,
 * subscribes to world events and sizes the world grid from the selected strain level. When a world
 * load reports World.None in Normal mode, the current instances are destroyed and a fresh set of
 * strains is rolled for all four worlds; selecting a world then creates that world's row and
 * publishes OnVirusStrainsInstanced. Init must run before any event arrives, and a world must be
 * rolled before it is selected.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class VirusStrainsManager : MonoBehaviour
{
    /// <summary>
    /// Row count of worldVirus; OnWorldSelected treats only enum values below this as worlds.
    /// </summary>
    private const int NumWorlds = 4;
    /// <summary>
    /// Count of trailing slots in each world that are rolled separately for that world rather than
    /// shared.
    /// </summary>
    private const int RandomStrains = 2;
    /// <summary>
    /// Columns per world, taken from the selected strain level at the end of Init.
    /// </summary>
    private int numVirusPerWorld;
    /// <summary>
    /// Set from the save in Init and reset to 0 in CreateWorldVirus; nothing in this class adds to
    /// it.
    /// </summary>
    public int TotalMaxHealthRed { get; set; }

    private VirusStrainSO[] virusSOs;//available virus strains loaded on init
    private VirusStrainSO[,] worldVirus;//virus strains in each world on the game
    private List<VirusStrain> instancedVirus;//virus strains in game

    private EventManager eventManager;
    private ProgressionManager progressionManager;

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnWorldSelected>(OnWorldSelected);
        eventManager.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
    }

    public void Init()
    {
        eventManager = AppController.Instance.GetEventManager();
        progressionManager = AppController.Instance.GetProgressionManager();

        instancedVirus = new List<VirusStrain>();
        
        //load all available virus on the Resources
        virusSOs = Resources.LoadAll<VirusStrainSO>("Late Game/Virus Strains");

        if (progressionManager.CheckRunSaved())
        {
            // The level is set here, before GetSelectedVirusStrainLvl is read further down.
            AppController.Instance.SetVirusStrainLvl(progressionManager.GetRunSaveData().virusStrainLvl);

            TotalMaxHealthRed = progressionManager.GetRunSaveData().totalMaxHealthRed;

            if (progressionManager.GetRunSaveData().virusStrains.Count > 0)
            {

                // Each saved id is matched to the first asset with that id; ids with no asset are
                // skipped. These instances call Load after InitData.
                foreach (int id in progressionManager.GetRunSaveData().virusStrains)
                {
                    foreach (VirusStrainSO virusSO in virusSOs)
                    {
                        if (virusSO.id == id)
                        {
                            CreateVirus(virusSO, true);
                            break;
                        }
                    }
                }

                //send event virus strains are instanced
                eventManager.Publish(new OnVirusStrainsInstanced());
            }
        }

        //subscribe events
        eventManager.Subscribe<OnWorldSelected>(OnWorldSelected);
        eventManager.Subscribe<OnWorldLoaded>(OnWorldLoaded);

        numVirusPerWorld = AppController.Instance.GetSelectedVirusStrainLvl();

        // Every slot stays null until AddVirusStrainsToWorlds fills the grid.
        worldVirus = new VirusStrainSO[NumWorlds, numVirusPerWorld];

    }

    private void AddVirusStrainsToWorlds()
    {
        List<VirusStrainSO> copyList = virusSOs.Copy();

        int worldsCompleted = RunManager.Instance.GetWorldsCompleted();
        //remove from the list virus that the player hasnt unlocked yet
        for(int i = copyList.Count - 1;i >= 0; i--)
        {
            if (copyList[i].worldsCompletedNeeded > worldsCompleted)
            {
                copyList.RemoveAt(i);
            }
        }

        // Example: with 3 strains per world this is 1, so column 0 holds one strain shared by all
        // four worlds and columns 1 and 2 vary per world; with 2 or fewer it is 0 and every column
        // varies.
        int startUniqueRange = numVirusPerWorld - RandomStrains > 0 ? numVirusPerWorld - RandomStrains : 0;
        //pick the shared random virus, add them to each world
        for (int i = 0; i < startUniqueRange; i++)
        {
            int randomPick = UnityEngine.Random.Range(0, copyList.Count);
            for (int j = 0; j < NumWorlds; j++)
            {
                worldVirus[j, i] = copyList[randomPick];
            }
            // Dropping the shared pick keeps it out of later shared columns and out of every
            // world's unique columns.
            copyList.RemoveAt(randomPick);
        }

        //then generate different random virus on each world
        for (int i = 0; i < NumWorlds; i++)
        {
            // Each world draws from its own list, so no strain repeats within a world, but two
            // worlds can draw the same strain.
            List<VirusStrainSO> copyRandom = copyList.Copy();
            for (int j = startUniqueRange; j < numVirusPerWorld; j++)
            {
                int randomPick = UnityEngine.Random.Range(0, copyRandom.Count);
                worldVirus[i, j] = copyRandom[randomPick];
                copyRandom.RemoveAt(randomPick);
            }
        }
    }

    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        if (AppController.Instance.GetGameMode() == GameMode.Normal)
        {
            // Loading World.None is what triggers a new roll, after the previous instances are
            // removed.
            if (eventData.WorldLoaded == World.None)
            {
                DestroyCreatedVirus();
                AddVirusStrainsToWorlds();
            }
        }
    }

    private void OnWorldSelected(OnWorldSelected eventData)
    {
        //first four are the worlds. If not a world, return
        if ((int)eventData.WorldSelected >= NumWorlds) return;

        // The enum value is used directly as the row index into worldVirus.
        CreateWorldVirus((int)eventData.WorldSelected);
    }

    private void CreateWorldVirus(int worldId)
    {
        // Reset before the whole row is created with loadedFromSave false, followed by a single
        // published event.
        TotalMaxHealthRed = 0;

        for (int i = 0; i < numVirusPerWorld; i++)
        {
            CreateVirus(worldVirus[worldId, i], false);
        }

        eventManager.Publish(new OnVirusStrainsInstanced());
    }

    private void CreateVirus(VirusStrainSO virusSO, bool loadedFromSave)
    {
        // Each instance gets its data from StatsManager under the same id as its asset.
        var virusStrain = Instantiate(virusSO.prefab, RunManager.Instance.GetPlayerRoot()).GetComponent<VirusStrain>();
        virusStrain.InitData(AppController.Instance.GetStatsManager().GetVirusStrainData(virusSO.id));
        
        if (loadedFromSave)
        {
            virusStrain.Load();
        }

        instancedVirus.Add(virusStrain);
        Debug.Log("Created Virus id " + virusSO.id);
    }

    private void DestroyCreatedVirus()
    {
        for (int i = 0; i < instancedVirus.Count; i++)
        {
            Destroy(instancedVirus[i].gameObject);
        }

        // After clearing, the id and asset getters report nothing until strains are created again.
        instancedVirus.Clear();
    }

    public int GetAmountEqualStrainsValue()
    {
        // Uses the same formula as the shared column count in AddVirusStrainsToWorlds.
        return numVirusPerWorld - RandomStrains > 0 ? numVirusPerWorld - RandomStrains : 0;
    }

    public List<int> GetInstancedVirusStrainIds()
    {
        List<int> ids = new List<int>();

        foreach(VirusStrain virusStrain in instancedVirus)
        {
            ids.Add(virusStrain.GetId());
        }

        return ids;
    }

    public VirusStrainSO[] GetInstancedVirusStrainSOs()
    {
        // Slots follow instance order; any slot without an instance stays null.
        VirusStrainSO[] tempVirusSOs = new VirusStrainSO[numVirusPerWorld];

        //get all virus SOs instanced
        for(int i = 0; i < instancedVirus.Count; i++)
        {
            // There is no break, so if two assets share an id the last one wins.
            foreach(VirusStrainSO virusSO in virusSOs)
            {
                if (instancedVirus[i].GetId() == virusSO.id)
                {
                    tempVirusSOs[i] = virusSO;
                }
            }
        }

        return tempVirusSOs;
    }

    public VirusStrainSO[] GetWorldVirusStrainSOs(World world)
    {
        VirusStrainSO[] tempVirusSOs = new VirusStrainSO[numVirusPerWorld];

        //get all virus SOs of the given world
        for (int i = 0; i < numVirusPerWorld; i++)
        {
            // Copies one row of the grid; before the first roll every entry is null.
            tempVirusSOs[i] = worldVirus[(int)world, i];
        }

        return tempVirusSOs;
    }
}
