/*
 * After the player finishes a dash, this opens a window of dashTime seconds in which parries deal
 * extra deflect damage and apply this skill's altered effect. A particle effect plays during the
 * window and follows the player. Start reads the tuning values, spawns the particles and
 * subscribes to the two events. OnDestroy removes both handlers, and RemoveAnyActiveRef destroys
 * the particle instance.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill57 : Skill
{

    private int damagePerc;
    private float dashTime;
    private int damagePercInc;


    private int currDamagePerc;
    private bool dashBoost;
    private ParticleSystem ps;

    [SerializeField]
    private GameObject powerDeflectFX;

    private void Start()
    {
        // The variables are read by position: 0 is the base percent, 1 is the window length in
        // seconds and 2 is the percent added per tier.
        damagePerc = (int)skillData.variables[0];
        dashTime = skillData.variables[1];
        damagePercInc = (int)skillData.variables[2];

        ps = Object.Instantiate(powerDeflectFX, playerRoot).GetComponent<ParticleSystem>();

        eventManager.Subscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDashFinished(OnPlayerDashFinished eventData)
    {
        dashBoost = true;
        ps.Play();
        // The window closes through a delayed call to CancelDashBoost, which also stops the
        // particles.
        Invoke(nameof(CancelDashBoost), dashTime);
    }

    private void CancelDashBoost()
    {
        dashBoost = false;
        ps.Stop();
    }

    private void LateUpdate()
    {
        // This checks only the GameObject's own active flag, not whether the particles are
        // playing.
        if (ps.gameObject.activeSelf)
        {
            ps.transform.position = player.GetParticlesRoot().position;
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (dashBoost)
        {
            // The bonus is base deflect damage × currDamagePerc / 100, added to the projectile's
            // current damage. For example, with base 50 and 40%, 20 is added.
            eventData.DamageSource.SetDamage(eventData.DamageSource.GetDamage(false) + (player.GetBaseDeflectDamage() * currDamagePerc * 0.01f), MutationFamily.Deflect);
            eventData.DamageSource.ChangeEffect(skillObject.alteredState);
            ps.transform.position = player.GetParticlesRoot().position;
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 gives damagePerc. Each higher tier adds damagePercInc, so 20 + (3 − 1) × 10 = 40
        // at tier 3.
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        Destroy(ps.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
