/*
 * Raises the volatile range by half its current value and the volatile chance by 8 at start. When
 * the skill's references are removed, it subtracts the same stored amounts.
 */
using Dorradex.Managers;
using UnityEngine;

public class VolatileSkill0 : Skill
{
    float rangeIncreasePerc = 50f;
    float chanceIncrese = 8f;

    AlteredStatesData data;
    float rangeToIncrease;

    private void Start()
    {
        data = RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;
        // The increase is stored so that removal subtracts exactly what this skill added. A range
        // of 6 adds 3, giving 9.
        rangeToIncrease = data.eVolatileRange * rangeIncreasePerc * 0.01f;
        data.eVolatileRange += rangeToIncrease;

        data.eVolatileChance += chanceIncrese;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        data.eVolatileRange -= rangeToIncrease;

        data.eVolatileChance -= chanceIncrese;
    }
}
