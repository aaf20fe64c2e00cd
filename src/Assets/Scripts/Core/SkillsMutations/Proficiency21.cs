/*
 * Gives each parried orb a chance of variables[0] percent to become piercing.
 */
using UnityEngine;

public class Proficiency21 : Proficiency
{
    private int chance;

    private void Start()
    {
        this.chance = (int)proficiencyData.variables[0];
        eventManager.Subscribe<OnPlayerParry>(this.OnPlayerParry);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnPlayerParry>(this.OnPlayerParry);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Random.Range with integer bounds returns 0 to 99, so chance 25 passes for 25 of the 100
        // values.
        if (eventData.DamageSource.GetDamageType() == DamageType.Orb && Random.Range(0, 100) < chance)
        {
            ((OrbBehaviour)eventData.DamageSource).SetPierce(true);
        }
    }
}
