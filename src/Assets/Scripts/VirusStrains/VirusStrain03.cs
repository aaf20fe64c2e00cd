/*
 * Raises each trap's initial damage by a configured percentage when the trap is initialized.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain03 : VirusStrain
{
    private int damageIncPerc;

    private void Start()
    {
        damageIncPerc = (int)virusData.variables[0];
        eventManager.Subscribe<OnTrapInitialized>(OnTrapInitialized);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnTrapInitialized>(OnTrapInitialized);
    }

    private void OnTrapInitialized(OnTrapInitialized eventData)
    {
        float initialDamage = eventData.Trap.GetDamage(true);
        // Example: an initial damage of 20 at 25 becomes 20 + 20 * 25 * 0.01 = 25.
        eventData.Trap.ChangeInitDamage(initialDamage + (initialDamage * damageIncPerc * 0.01f));
    }

}
