/*
 * Event carrying the number of the wave that just finished.
 */
using Dorradex.Managers;

public class OnWaveFinished : Event
{
    public int WaveNum;

    public OnWaveFinished(int waveNum)
    {
        WaveNum = waveNum;
    }
}
