/*
 * Serializable data holders for general game values, grouped by area into nested classes whose
 * public fields a serializer fills by name; the classes hold data only and run no logic.
 * JSONParser keeps one instance in its generalLibrary field.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GeneralLibrary
{
    public RunData run;
    public List<AttributeData> attributes;
    public WaveGeneratorData waveGenerator;
    public CombatRoomsData combatRooms;
    public ShopData shop;
    public AlteredStatesData alteredStates;
    public List<RoomRewardData> roomRewards;
    /// <summary>
    /// Both lists share WorldValuesData, so each entry pairs a string key with a list of float
    /// values.
    /// </summary>
    public List<WorldValuesData> difficultyProgression, treeMapValues;

    [Serializable]
    public class RunData
    {
        public float eliteHpPerc, strainHpPerc, strainDmgPerc, eliteProbabilityInc, damageToChance;
        public float healthOrbHealingPerc, healingVesselPerc;
        public int specialSkillProb, cellOrbDropQuantity;
    }

    [Serializable]
    public class AttributeData
    {
        public List<int> value;
    }

    [Serializable]
    public class WaveGeneratorData
    {
        public float normalBase, normalInc, normalNodeMult, eliteBase, eliteInc, eliteNodeMult;
        public float wavesBase, wavesCost, wavesInc, wavesNodeMult, randomness;
    }

    [Serializable]
    public class CombatRoomsData
    {
        public int timeBetweenWaves, survivalTimeMax, survivalTimeMin, waveReductionPerc, waveReductionDecreasePerWorld, maxEnemies;
    }

    [Serializable]
    public class RoomRewardData
    {
        public RoomType room;
        /// <summary>
        /// Each list holds ints; nothing here checks their lengths.
        /// </summary>
        public List<int> cells, dna;
        public int research;
    }

    [Serializable]
    public class WorldValuesData
    {
        public string key;
        public List<float> values;
    }
}
