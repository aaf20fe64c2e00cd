/*
 * Event for a wave starting, with the current wave number, the total number of waves and a
 * survival time value.
 */
using Dorradex.Managers;

public class OnWaveStarted : Event
{
    public int CurrentWave;
    public int MaxWaves;
    public float SurvivalTime;

    public OnWaveStarted(int currentWave, int maxWaves, float survivalTime)
    {
        CurrentWave = currentWave;
        MaxWaves = maxWaves;
        SurvivalTime = survivalTime;
    }

}
