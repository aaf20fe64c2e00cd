/*
 * After a parry, the next enemy hit from one of the player's main weapons also deals a bonus
 * strike. The strike uses its own damage source, scaled from base attack damage and carrying the
 * skill's altered state, and plays a particle burst at the enemy. OnPlayerParry arms the
 * applyDamage flag and OnEnemyHit consumes it, so several parries before a hit still give only one
 * bonus strike.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill01 : Skill
{
    private int damagePerc, damagePercInc, currDamagePerc;
    private bool applyDamage;
    private ParticleSystem ps;
    
    [SerializeField] private GameObject bolsteredStrikeFX;
    private DamageSource forcedDS;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        damagePercInc = (int)skillData.variables[1];
        ps = Instantiate(bolsteredStrikeFX, playerRoot).GetComponent<ParticleSystem>();
        // The bonus is dealt through this separate source, so the weapon that hit keeps its own
        // damage and effect.
        forcedDS = Instantiate(RunManager.Instance.GetForcedDS(Source.Player), playerRoot);

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        applyDamage = true;
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Hits from sources other than the main weapons leave the armed flag set.
        if (applyDamage && player.GetMainWeapons().Contains(eventData.DamageSource))
        {
            // 40 base attack at 150 percent gives 40 × 150 × 0.01 = 60 bonus damage.
            forcedDS.SetDamage(player.GetBaseAttackDamage() * currDamagePerc * 0.01f, MutationFamily.Damage);
            forcedDS.ChangeEffect(skillObject.alteredState);

            eventData.Enemy.ReceiveDamage(forcedDS);
            forcedDS.ApplyEffect(eventData.Enemy.GetHitBox());
            ps.transform.position = eventData.Enemy.GetParticlesRoot().position;
            ps.Play();
            
            // Cleared only after the bonus lands, which limits each parry to one bonus strike.
            applyDamage = false;
        }
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        Destroy(ps.gameObject);
        Destroy(forcedDS.gameObject);
    }

    public override void UpdateSkillStackValues()
    {
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
