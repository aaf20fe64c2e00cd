/*
 * Serializable tuning values for altered states: chances, durations, tick times, ranges, forces
 * and percentages, split into float and int fields. GeneralLibrary holds one in its alteredStates
 * field.
 */
using System;

[Serializable]
public class AlteredStatesData
{
    public float eFreezeChance, eFreezeDuration, eWeakChance, eWeakDuration, ePurifyChance, ePurifyDuration, ePurifyTickTime;
    public float eVolatileChance, eVolatileDuration, eVolatileRange, eRootDuration, eKnockForce, eVulnerableDuration;
    public float eElectrifyDuration, eElectrifyTickTime, eElectrifyRange;
    public int eFreezeSpeedRed, eFreezeBulletSpeedRed, eWeakPerc, ePurifyDamage, eVolatileDamage, eVulnerablePerc, eElectrifyNum, eElectrifyDamage;
    public float pPoisonDamage, pSlowDuration, pPoisonIncDelay, pPoisonDecDelay, pPoisonBarInc, pPoisonBarDec, pRootDuration;
    public int pSlowRedPerc;
}
