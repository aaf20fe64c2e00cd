/*
 * Sets the Eradicator's boomerang count once at start, and in exchange lowers weapon damage by a
 * fixed percentage.
 */
using UnityEngine;

#pragma warning disable 1591

public class SpecimenSkill02 : Skill
{
    private int damageReductPerc;
    private int numBoomerangs;


    private void Start()
    {
        damageReductPerc = (int)skillData.variables[0];
        numBoomerangs = (int)skillData.variables[1];

        ((Eradicator)player).SetNumBoomerangs(numBoomerangs);
        player.IncreaseWeaponDamage(-damageReductPerc);
    }
}
