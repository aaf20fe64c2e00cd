/*
 * Destroys a parried projectile with a percent chance taken from the strain's first variable,
 * listening for parries from Start until OnDestroy.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain16 : VirusStrain
{
    private int breakChance;

    private void Start()
    {
        breakChance = (int)virusData.variables[0];

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // The integer Random.Range yields 0 to 99, so a chance of 25 succeeds on 25 of 100 values,
        // 0 never succeeds, and 100 always does.
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile && Random.Range(0, 100) < breakChance)
        {
            ((ProjectileBehaviour)eventData.DamageSource).Destroy();
        }
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
