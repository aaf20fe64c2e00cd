/*
 * Sets the Slasher's rage reset percentage once at start from the skill's first tuning value.
 */
using Dorradex.Managers;

#pragma warning disable 1591

public class SpecimenSkill10 : Skill
{
    private int rageResetValuePerc;


    private void Start()
    {
        rageResetValuePerc = (int)skillData.variables[0];

        ((Slasher)player).SetRageResetValuePerc(rageResetValuePerc);
    }
}
