/*
 * Adds 1 to weakness duration and 8 to weakness chance in the shared altered states data at start.
 * Removal subtracts both.
 */
using Dorradex.Managers;
using UnityEngine;

public class WeaknessSkill0 : Skill
{
    float durationIncrease = 1f;
    float chanceIncrese = 8f;

    AlteredStatesData data;

    private void Start()
    {
        data = RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;
        data.eWeakDuration += durationIncrease;

        data.eWeakChance += chanceIncrese;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        data.eWeakDuration -= durationIncrease;

        data.eWeakChance -= chanceIncrese;
    }
}
