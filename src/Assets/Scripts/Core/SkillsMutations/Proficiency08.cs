/*
 * Scales the Slasher's damage-taken reduction with its current rage relative to max rage, up to
 * variables[0] at full rage, and recomputes it every physics step.
 */
using Dorradex.Managers;
using UnityEngine;

public class Proficiency08 : Proficiency
{
    private int maxDamageTakenRedPerc;
    private int prevPerc;
    private Slasher slasher;

    private void Start()
    {
        maxDamageTakenRedPerc = (int)proficiencyData.variables[0];
        slasher = (Slasher) RunManager.Instance.GetActivePlayer();
    }
    private void FixedUpdate()
    {
        // Removing the previous value before applying the new one leaves only one rage-based
        // reduction in effect at a time.
        slasher.ReduceDamageTaken(-prevPerc);
        int newValue = Mathf.RoundToInt((slasher.GetCurrentRage() / slasher.GetMaxRage()) * maxDamageTakenRedPerc);
        slasher.ReduceDamageTaken(newValue);
        prevPerc = newValue;
    }
    private void OnDestroy()
    {
        if (slasher != null)
        {
            slasher.ReduceDamageTaken(-prevPerc);
        }
        prevPerc = 0;
    }
}
