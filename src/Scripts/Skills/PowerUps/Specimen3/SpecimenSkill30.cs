/*
 * Raises the spark's number of orbs once at Start by the amount in skillData.variables[0].
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill30 : Skill
{
    private int numOrbsInc;
    private void Start()
    {
        numOrbsInc = (int)skillData.variables[0];

        Spark spark = (Spark)player;
        spark.IncreaseNumOrbs(numOrbsInc);
    }
}
