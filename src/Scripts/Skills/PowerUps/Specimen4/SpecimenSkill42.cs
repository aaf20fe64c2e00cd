/*
 * Once at Start, increases lightfist fist travel distance by a percentage and enables fist pierce.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill42 : Skill
{
    private int travelDistIncPerc;
    private void Start()
    {
        travelDistIncPerc = (int)skillData.variables[0];

        Lightfist lightfist = (Lightfist)player;
        lightfist.IncreaseFistTravelDist(travelDistIncPerc);
        lightfist.SetFistPierce(true);
    }
}
