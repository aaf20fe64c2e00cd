/*
 * Adds 12 to weakness chance and 15 percent of the current weakness percentage, rounded, at start.
 * Removal subtracts the stored amounts.
 */
using Dorradex.Managers;
using UnityEngine;

public class WeaknessSkill1 : Skill
{
    float perc = 15f;
    float chanceIncrese = 12f;

    AlteredStatesData data;
    int percToInc;
    private void Start()
    {
        data = RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;
        // With a weakness percentage of 20, 20 * 15 * 0.01 = 3 is added.
        percToInc = Mathf.RoundToInt(data.eWeakPerc * perc * 0.01f);

        data.eWeakChance += chanceIncrese;
        data.eWeakPerc += percToInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        data.eWeakChance -= chanceIncrese;
        data.eWeakPerc -= percToInc;
    }
}
