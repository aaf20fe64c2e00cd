/*
 * When an enemy that is not a minion dies, a pooled heal orb appears at its position at height 1.
 * When a damage source from that pool touches the player, it is disabled and the player heals a
 * rounded, tier-scaled percent of base max health. The orb's lifetime is set to duration before
 * pooling.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill64 : Skill
{
    private int healthPerc;
    private float duration;
    private int healthPercInc;


    private int currHealthPerc;
    private int orbId;

    [SerializeField]
    private GameObject healOrbDS;

    private void Start()
    {
        healthPerc = (int)skillData.variables[0];
        duration = skillData.variables[1];
        healthPercInc = (int)skillData.variables[2];

        DamageSource healOrb = Instantiate(healOrbDS, playerRoot).GetComponent<AreaBehaviour>();
        // The lifetime is set once, before the pool receives the instance.
        healOrb.SetLifeTime(duration);
        orbId = poolManager.AddDamageSource(healOrb.gameObject, 5, true);

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnDamageSourcePlayerCollide>(OnDamageSourcePlayerCollide);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.Enemy.IsMinion())
        {
            return;
        }

        DamageSource damageSource = poolManager.GetDamageSource(orbId);
        damageSource.gameObject.SetActive(true);

        Vector3 position = eventData.Enemy.GetPosition();
        position.y = 1f;

        damageSource.SetPosition(position);
    }

    private void OnDamageSourcePlayerCollide(OnDamageSourcePlayerCollide eventData)
    {
        // This handler receives collisions from every damage source. Only those whose id equals
        // this skill's pool id go on.
        if (eventData.DamageSource.GetId() != orbId)
        {
            return;
        }

        eventData.DamageSource.Disable();
        // With max health 130 and 5%, the value is 6.5. Mathf.Round rounds halves to even, so the
        // heal is 6.
        player.Heal(Mathf.Round(player.GetBaseMaxHealth() * currHealthPerc * 0.01f), false);
    }

    public override void UpdateSkillStackValues()
    {
        currHealthPerc = healthPerc + (skillObject.tier - 1) * healthPercInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(orbId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Unsubscribe<OnDamageSourcePlayerCollide>(OnDamageSourcePlayerCollide);
    }
}
