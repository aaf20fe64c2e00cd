/*
 * Raises the Slasher's stab damage by variables[0] on start and removes the same amount on
 * destroy.
 */
using UnityEngine;

public class Proficiency10 : Proficiency
{
    private int thirdAttackIncPerc;

    private void Start()
    {
        thirdAttackIncPerc = (int)proficiencyData.variables[0];
        ((Slasher)player).IncreaseStabDamage(thirdAttackIncPerc);
    }

    private void OnDestroy()
    {
        ((Slasher)player).IncreaseStabDamage(-thirdAttackIncPerc);
    }
}
