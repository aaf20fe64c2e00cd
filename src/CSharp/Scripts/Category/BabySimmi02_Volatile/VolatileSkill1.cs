/*
 * Doubles the current volatile damage, rounded to a whole number, and adds 12 to volatile chance
 * at start. Removal subtracts the same stored amounts.
 */
using Dorradex.Managers;
using UnityEngine;

public class VolatileSkill1 : Skill
{
    float damageIncresePerc = 100f;
    float chanceIncrese = 12f;

    AlteredStatesData data;
    int damageToInc;
    private void Start()
    {
        data = RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;
        // Stored as an int so removal undoes exactly this bonus. A damage of 7 gives 7 * 100 *
        // 0.01 = 7 added.
        damageToInc = Mathf.RoundToInt(data.eVolatileDamage * damageIncresePerc * 0.01f);   
        
        data.eVolatileChance += chanceIncrese;

        data.eVolatileDamage += damageToInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        data.eVolatileChance -= chanceIncrese;

        data.eVolatileDamage -= damageToInc;
    }
}
