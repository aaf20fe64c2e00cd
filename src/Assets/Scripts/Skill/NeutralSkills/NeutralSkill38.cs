/*
 * Lowers the damage the player takes by a tier-scaled percent while enough enemies, or any boss or
 * miniboss, are within range, and plays a particle effect during that time. LateUpdate checks
 * every 0.2 seconds. reductApplied records whether the reduction is currently added to the player,
 * so each add is matched by one removal. UpdateSkillStackValues keeps that balance when the tier
 * changes, and RemoveAnyActiveRef when the skill is removed.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill38 : Skill
{
    // Static values
    private int damageReduct; // as percentage
    private float range; // in meters
    private int numCloseEnemies;
    private int damageReductInc;

    // Dynamic values
    private int currDamageReduct; // as percentage

    // Variables
    private float timer;
    private bool reductApplied;

    [SerializeField] private GameObject damageReductionFX;
    private ParticleSystem ps;

    protected void Start()
    {
        // Loads data from the SO
        damageReduct = (int)skillData.variables[0];
        range = skillData.variables[1];
        numCloseEnemies = (int)skillData.variables[2];
        damageReductInc = (int)skillData.variables[3];

        ps = Instantiate(damageReductionFX, player.GetParticlesRoot()).GetComponent<ParticleSystem>();
    }

    private void LateUpdate()
    {
        // The timer is advanced and tested in one expression and reset after each check, so the
        // scan runs about five times a second.
        if((timer += Time.deltaTime) >= .2f)
        {
            List<EnemyBehaviour> enemies = FindCloseEnemies(player.GetPosition(), range);
            bool bossDetected = false;
            foreach (EnemyBehaviour enemy in enemies)
            {
                if(enemy.IsBoss() || enemy.IsMiniboss())
                {
                    bossDetected = true;
                }
            }

            // With numCloseEnemies 3, either three regular enemies in range or a single boss
            // switches the reduction on.
            if (!reductApplied && (enemies.Count >= numCloseEnemies || bossDetected))
            {
                player.ReduceDamageTaken(currDamageReduct);
                ps.Play();
                reductApplied = true;
            } else if(reductApplied && enemies.Count < numCloseEnemies && !bossDetected)
            {
                player.ReduceDamageTaken(-currDamageReduct);
                ps.Stop();
                reductApplied = false;
            }

            timer = 0;
        }
    }

    public override void UpdateSkillStackValues()
    {
        int newDamageReduct = damageReduct + (skillObject.tier - 1) * damageReductInc;
        if (reductApplied)
        {
            // While active, only the difference is applied: going from 10 to 15 adds 5, so this
            // skill's total contribution becomes 15.
            player.ReduceDamageTaken(newDamageReduct - currDamageReduct);
        }
        currDamageReduct = newDamageReduct;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        if(reductApplied)
        {
            player.ReduceDamageTaken(-currDamageReduct);
            Destroy(ps.gameObject);
        }
    }
}
