/*
 * Two poison skills that raise the run's shared purify stats on Start and take the same amounts
 * back in RemoveAnyActiveRef.
 */
using UnityEngine;
using Dorradex.Managers;

public class PoisonSkill0 : Skill
{
    private AlteredStatesData data;

    private float chanceIncrese = 8;
    private float durationIncrease = 2;

    private void Start()
    {
        data = RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;

        data.ePurifyDuration += durationIncrease;
        data.ePurifyChance += chanceIncrese;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        data.ePurifyDuration -= durationIncrease;
        data.ePurifyChance -= chanceIncrese;
    }
}


public class PoisonSkill1 : Skill
{

    private AlteredStatesData data;

    private float chanceIncrese = 12.0f;
    private float damageIncresePerc = 100.0f;

    private int damageToInc;

    private void Start()
    {
        data = RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;

        // The bonus is worked out once and stored, so removal subtracts exactly what was added.
        // With 100 percent and a purify damage of 6, 6 is added (making 12) and 6 is later
        // removed, even if the base changed in between.
        damageToInc = Mathf.RoundToInt(data.ePurifyDamage * damageIncresePerc * 0.01f);

        data.ePurifyChance += chanceIncrese;
        data.ePurifyDamage += damageToInc;
    }
    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        data.ePurifyChance -= chanceIncrese;
        data.ePurifyDamage -= damageToInc;
    }
}
