/*
 * Spawns an electric aura on the player when a dash uses up the last dash charge. While active,
 * the aura stays centred on the player's particle root and reflects enemy projectiles that hit its
 * deflector trigger. The aura is a single damage source created in Start and reused for each
 * trigger, and SetLifeTime receives the tier-scaled duration. StopSkill disables it and
 * RemoveAnyActiveRef destroys it.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill34 : Skill
{
    // Static values
    private int damagePerc;
    private float duration;
    private float size;
    private float durationInc;

    // Dynamic values
    private float currDuration;

    // References
    private DamageSource aura;

    // Variables
    [SerializeField] private GameObject electricCircleDS;

    protected void Start()
    {
        // Loads data from the SO
        damagePerc = (int)skillData.variables[0];
        duration = skillData.variables[1];
        size = skillData.variables[2];
        durationInc = skillData.variables[3];

        // Created once under playerRoot, sized, and kept hidden until a dash triggers it.
        aura = Instantiate(electricCircleDS, playerRoot).GetComponent<DamageSource>();
        aura.SetSize(size);
        aura.gameObject.SetActive(false);

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void LateUpdate()
    {
        // LateUpdate runs after this frame's Update calls, and the aura is only moved while it is
        // shown.
        if(aura.gameObject.activeSelf)
        {
            aura.SetPosition(player.GetParticlesRoot().position);
        }
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        // Triggers only when the dash leaves zero charges, such as the second dash with two
        // charges.
        if(player.GetDashStats().currCharges == 0)
        {
            aura.gameObject.SetActive(true);
            aura.SetPosition(player.GetParticlesRoot().position);
            // Each qualifying dash passes currDuration as the aura's lifetime.
            aura.SetLifeTime(currDuration);
        }
    }


    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;

        // The collider compared is the aura's own trigger, so collisions with weapon deflectors
        // are ignored here.
        if (eventData.DeflectorCollider == aura.GetDeflectorTrigger() && ds.GetDamageType() == DamageType.Projectile
        && ds.GetSource() == Source.Enemy)
        {
            ProjectileBehaviour proj = (ProjectileBehaviour)ds;

            if (proj.IsDeflectable())
            {
                proj.ChangeSource(Source.Player);
                // Damage is damagePerc percent of base deflect damage, with the reversed direction
                // sending the projectile back along its path.
                proj.Shoot(proj.transform.position, -proj.GetDirection(), player.GetCurrentDeflectBulletSpeed(),
                            player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect, true);
                proj.ChangeEffect(skillObject.alteredState);
            }
        }
    }

    protected override void StopSkill()
    {
        base.StopSkill();
        aura.Disable();
    }

    public override void UpdateSkillStackValues()
    {
        // Duration grows linearly with tier, so tier 1 uses the base duration unchanged.
        currDuration = duration + (skillObject.tier - 1) * durationInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        Destroy(aura.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
