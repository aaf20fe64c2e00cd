/*
 * Serializable set of survival tuning values per level: five integers and six floats.
 */
using System;

[Serializable]
public class SurvivalLevel
{
    public int timeBtwWaves, maxEnemies, worldDifficulty, champions, championReward;
    public float wavePointsMult, eliteChance, durationMin, rewardChance, timeBtwBombs, bombSpeed;
}
