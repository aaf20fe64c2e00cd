/*
 * Spawns shooting tentacles on a ring around the player for a set duration. UpdateSkillStackValues
 * creates tentacle objects under the player root as the tier-scaled count grows and keeps them
 * inactive. Each use activates and shoots them. StopEssence runs after the duration and disables
 * those still active, and removal stops the essence and destroys the tentacles.
 */
using System.Collections.Generic;
using UnityEngine;

public class EssenceSkill08 : Skill
{
    int damagePerc;
    float speed;
    float sightRange;
    float duration;
    int numTentacles;
    float rate;
    int numTentaclesInc;

    int currNumTentacles;

    List<TentacleEssence> tentacles;

    [SerializeField]
    GameObject tentacleShootDS;

    void Start()
    {
        //initialization of values, skillactive and skillpassive (we have the index in skillObj)
        damagePerc = (int)skillData.variables[0];
        speed = skillData.variables[1];
        sightRange = skillData.variables[2];
        duration = skillData.variables[3];
        numTentacles = (int)skillData.variables[4];
        rate = skillData.variables[5];
        numTentaclesInc = (int)skillData.variables[6];

        tentacles = new List<TentacleEssence>();
    }

    protected override void UseEssence()
    {
        base.UseEssence();

        float angle = 360f / currNumTentacles;
        float angleOffset = 0;

        for (int i = 0; i < currNumTentacles; i++)
        {
            // Tentacles still active from an earlier use are skipped.
            if (!tentacles[i].gameObject.activeSelf)
            {
                Vector3 direction = player.GetRotationRoot().right;
                direction = Quaternion.AngleAxis(angleOffset, Vector3.up) * direction;
                // Each tentacle is placed 5 units out, starting from the rotation root's right.
                Vector3 offsetVector = player.GetPosition() + direction * 5;

                tentacles[i].gameObject.SetActive(true);
                tentacles[i].transform.position = offsetVector;
                tentacles[i].Shoot(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage, speed, sightRange, rate);

                // Advanced only when a tentacle is placed, so skipped ones leave no gap. With 4
                // free tentacles they sit 90 degrees apart.
                angleOffset += angle;
            }
        }

        Invoke("StopEssence", duration);
    }

    public override void UpdateSkillStackValues()
    {
        int numTentaclesToInstantiate = numTentacles + (skillObject.tier - 1) * numTentaclesInc;
        // Only a positive difference creates objects, which keeps at least currNumTentacles
        // entries for the loops that index the list. For example, 2 base tentacles with an
        // increase of 1 give 4 at tier 3, adding 2 to an existing 2.
        int diff = numTentaclesToInstantiate - currNumTentacles;

        for (int i = 0; i < diff; i++)
        {
            var tentacle = Instantiate(tentacleShootDS, playerRoot);
            var script = tentacle.GetComponent<TentacleEssence>();
            tentacle.gameObject.SetActive(false);
   
            tentacles.Add(script);            
        }
        currNumTentacles = numTentaclesToInstantiate;
    }

    protected override void StopEssence()
    {
        base.StopEssence();

        // Cancels the pending timed stop when the essence is stopped early.
        CancelInvoke();

        for (int i = 0; i < currNumTentacles; i++)
        {
            if (tentacles[i].gameObject.activeSelf)
            {
                tentacles[i].Disable();
            }
        }
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopEssence();
        for (int i = 0; i < currNumTentacles; i++)
        {
            Destroy(tentacles[i].gameObject);
        }
        tentacles.Clear();
    }
}
