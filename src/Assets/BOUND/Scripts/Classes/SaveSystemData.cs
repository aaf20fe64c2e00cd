using System;
using UnityEngine;

/// <summary>
/// Persisted player state. The array lengths fix the save layout, so read the rule above
/// progressionChallenges before resizing any of them.
/// </summary>
[Serializable]
public class SaveData
{
    // SAVE DETAILS
    public DateTime saveDate;
    public int slotInUse; //0 --> Full progress || >1 --> Saves user data in a specific slot, current slot is 1. Values from 0-3
    public int gameVersion; // Current game version of the save file

    // PROGRESS DATA
    public int stage; // Mission reached in the game
    /// <summary>
    /// Stored as an int and used as a 0/1 flag, like the other yes/no fields here.
    /// </summary>
    public int tutorialCompleted; // Is the tutorial completed yes/no?

    // CURRENCY
    public int dnaCurrency; // Currency used to buy perks in the hub

    // GAME STATS
    public int demoFinished;
    public int virusStrainLvl; // Virus that user has equipped
    public int researchPoints; // Currency used to buy enhancements in the hub
    public int researchLevel; // Level of the resarch taken
    public GameStats gameStats; // Game stats gathered (useful for debugging).

    // RUN SAVE
    public RunSaveData runSaveData; // Current run progress
    public int refundDNA; // DNA refunded if user resets a run
    public int resetSavedRun; // Saved run was reset (RunSaveData cleared), then refund points and reset to false without the full refund process.
    public int refundResearch; // Research points refund if user resets a run

    // SAVED ARRAYS (+200 when game is updated)
    // if length of an array is changed, the save file will be corrupted and reset. But if we add one value at the end of an array in addition to changing save.gameversion, we do not need
    // to clear the players save.
    public ProgressionChallenge[] progressionChallenges = new ProgressionChallenge[200];
    public int[] upgrades = new int[50]; // Array with perk upgrade levels
    public int[] enhancements = new int[100]; // Array with enhancemnets upgrade levels
    public int[] enhancementsEquipped = new int[100]; // Array with enhancemnets equipped bool
    public int[] npcUnlocks = new int[50]; // Array with npc unlocks bool
    public int[] neutralSkills = new int[250]; // Array with neutral skills unlock status
    public int[] specimenSkills = new int[70]; // Array with specimen skills unlock status
    public int[] essences = new int[50]; // Array with essences unlock status
    /// <summary>
    /// Indexed [mission, character]. Both dimensions are 10, so each index runs 0-9.
    /// </summary>
    public int[,] characters = new int[10, 10]; // 10 missions, 10 characters each
    /// <summary>
    /// 10 files x 10 variables = 100 slots. An eleventh file would need a longer array, which is
    /// the layout change described above.
    /// </summary>
    public int[] narrativeVars = new int[100]; // Array with narrative variables - Current max: 10 files with 10 narrative variables each
    public int[] proficiencyLvls = new int[10]; // LVL of each proficiency
}
