/*
 * Grants a stacking reduction to damage taken each time the player parries a projectile, and drops
 * all of it when the player takes damage. Each qualifying parry adds currReductPerc to the
 * player's reduction and schedules RemoveReduction after duration seconds to take that amount
 * back. totalReduct tracks how much is applied, so the shield particles start on the first stack
 * and stop when the total returns to zero.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill43 : Skill
{
    private int reductPerc;
    private int maxReductPerc;
    private float duration;
    private int reductPercInc;

    [SerializeField] private GameObject shieldReductionPS;
    private ParticleSystem shieldPS;

    /// <summary>
    /// Reduction added per parry at the current tier; set by UpdateSkillStackValues.
    /// </summary>
    private int currReductPerc;
    /// <summary>
    /// Sum of the stacks applied and not yet removed, kept so StopSkill can undo them in one call.
    /// </summary>
    private int totalReduct;

    private void Start()
    {
        reductPerc = (int)skillData.variables[0];
        maxReductPerc = (int)skillData.variables[1];
        duration = skillData.variables[2];
        reductPercInc = (int)skillData.variables[3];

        shieldPS = Instantiate(shieldReductionPS, player.GetParticlesRoot()).GetComponent<ParticleSystem>();

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // A stack is accepted only if the new sum stays within the cap: with a cap of 30 and 10
        // per parry, stacks at totals 0, 10 and 20 are accepted, reaching 30, and a fourth is
        // refused.
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile && totalReduct + currReductPerc <= maxReductPerc)
        {
            if (totalReduct == 0)
            {
                shieldPS.Play();
            }
            player.ReduceDamageTaken(currReductPerc);
            totalReduct += currReductPerc;
            // Each stack gets its own timed removal, so overlapping parries expire one by one.
            Invoke("RemoveReduction", duration);
        }
    }

    private void RemoveReduction()
    {
        player.ReduceDamageTaken(-currReductPerc);
        totalReduct -= currReductPerc;
        if (totalReduct == 0)
        {
            shieldPS.Stop();
        }
    }

    private void OnPlayerDamageReceived(OnPlayerDamageReceived eventData)
    {
        StopSkill();
    }

    protected override void StopSkill()
    {
        base.StopSkill();
        // Passing the negative total undoes every stack still applied in one call.
        player.ReduceDamageTaken(-totalReduct);
        totalReduct = 0;
        shieldPS.Stop();
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 gives the base value; with base 10 and increment 5, tier 3 gives 10 + 2 * 5 = 20.
        currReductPerc = reductPerc + ((skillObject.tier - 1) * reductPercInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        StopSkill();
        Destroy(shieldPS.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
    }
}
