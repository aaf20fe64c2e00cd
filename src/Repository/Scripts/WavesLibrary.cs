/*
 * Holds serializable wave-enemy lists per world and picks one by World value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorradex.Managers;

[Serializable]
public class WavesLibrary
{
    public List<WaveEnemyInfo> blood, poison, laser, nest, training, neutral;

    public List<WaveEnemyInfo> ReturnWavesDataBasedOnWorld(World world)
    {
        switch (world)
        {
            case World.Blood: return blood;
            case World.Poison: return poison;
            case World.Laser: return laser;
            case World.Nest: return nest;
            case World.Training: return training;
            // Any other World gets a new list joining blood, poison, laser and nest, not training
            // or neutral; the named cases return the stored list itself.
            default: return blood.Concat(poison).Concat(laser).Concat(nest).ToList();
        }
    }

    public List<WaveEnemyInfo> ReturnNeutralWave()
    {
        return neutral;
    }
}
