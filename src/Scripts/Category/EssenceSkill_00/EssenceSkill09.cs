/*
 * Strikes with up to four splash tentacles out from the player, each dealing damage from the
 * player's base max health. Heals the player when one of those splashes kills an enemy. The four
 * tentacles are created inactive at start, each use takes free ones in order, and the tier decides
 * how many directions are used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EssenceSkill09 : Skill
{
    const int NumTentacles = 4;
    int damagePerc;
    int healingPerc;

    List<TentacleEssence> tentacles;

    [SerializeField]
    GameObject tentacleStrikeDS;

    void Start()
    {
        //initialization of values, skillactive and skillpassive (we have the index in skillObj)
        damagePerc = (int)skillData.variables[0];
        healingPerc = (int)skillData.variables[1];

        tentacles = new List<TentacleEssence>();
        for (int i = 0; i < NumTentacles; i++)
        {
            var tentacle = Instantiate(tentacleStrikeDS, playerRoot);
            var script = tentacle.GetComponent<TentacleEssence>();
            tentacle.gameObject.SetActive(false);

            tentacles.Add(script);
        }

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void UseEssence()
    {
        base.UseEssence();

        // Forward points from the player to its target.
        Vector3 forwardDirection = (player.GetTarget() - player.GetPosition()).normalized;
        UseTentacle(forwardDirection);

        // Tier 1 strikes forward only, and tier 2 adds backward. Tier 3 and up also add both
        // sides, matching the four tentacles.
        if(skillObject.tier > 1)
        {
            UseTentacle(-forwardDirection);
        }
        if (skillObject.tier > 2)
        {
            // Crossing with world up gives a horizontal direction perpendicular to forward.
            Vector3 lateralDirection = Vector3.Cross(forwardDirection, Vector3.up).normalized;
            UseTentacle(lateralDirection);
            UseTentacle(-lateralDirection);
        }
    }

    void UseTentacle(Vector3 direction)
    {
        for (int i = 0; i < NumTentacles; i++)
        {
            // Takes the first inactive tentacle. If all four are active, the strike is dropped.
            if (!tentacles[i].gameObject.activeSelf)
            {
                tentacles[i].gameObject.SetActive(true);
                tentacles[i].transform.position = player.GetPosition();
                tentacles[i].transform.LookAt(player.GetPosition() + direction * 5);

                tentacles[i].Splash(player.GetBaseMaxHealth() * damagePerc * 0.01f, MutationFamily.Support);

                return;
            }
        }
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        for (int i = 0; i < NumTentacles; i++)
        {
            // Compared with each tentacle's splash damage source, so kills by other sources don't
            // heal.
            if (eventData.DamageSource == tentacles[i].GetSplashDS())
            {
                // A base max health of 300 with healingPerc 5 heals 15 per kill.
                player.Heal(player.GetBaseMaxHealth() * healingPerc * 0.01f, false);
            }
        }
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        for (int i = 0; i < NumTentacles; i++)
        {
            Destroy(tentacles[i].gameObject);
        }
        tentacles.Clear();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
