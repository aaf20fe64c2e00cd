/*
 * Counts parries and, every numDeflects of them, turns on a scaled shield collider around the
 * player for a tier-scaled duration. The shield reflects enemy projectiles that touch it.
 * OnPlayerDeflect clears the alreadyDeflected flag and OnPlayerParry counts at most once per
 * deflect, so several parries within one deflect add a single count. Invoke schedules
 * DisableDeflector by name to switch the shield off again. Reflected projectiles deal a percent of
 * the player's base max health rather than of deflect damage.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill33 : Skill
{
    // Static values
    private int damagePerc;
    private float duration;
    private int numDeflects;
    private float size;
    private float durationInc;

    // Dynamic values
    private float currDuration;

    // References
    private Collider deflector;

    // Variables
    private int counter;
    private bool alreadyDeflected;

    [SerializeField] private GameObject deflectiveShield;

    protected void Start()
    {
        // Loads data from the SO
        damagePerc = (int)skillData.variables[0];
        duration = skillData.variables[1];
        numDeflects = (int)skillData.variables[2];
        size = skillData.variables[3];
        durationInc = skillData.variables[4];

        // The shield is created under the particle root, hidden, and scaled uniformly by size.
        deflector = Instantiate(deflectiveShield, player.GetParticlesRoot().transform).GetComponent<Collider>();
        deflector.gameObject.SetActive(false);
        deflector.transform.localScale = Vector3.one * size;

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Only the first parry after each deflect counts; further parries wait until
        // OnPlayerDeflect clears the flag.
        if(!alreadyDeflected)
        {
            counter++;
            alreadyDeflected = true;

            // If player deflects enough times, 
            // the deflector it's activated for some time.
            if (counter >= numDeflects)
            {
                deflector.gameObject.SetActive(true);
                // The string must match the method name DisableDeflector, since Invoke looks the
                // method up by name.
                Invoke("DisableDeflector", currDuration);
                counter = 0;
            } 
        }
    }

    private void DisableDeflector()
    {
        deflector.gameObject.SetActive(false);
    }


    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;

        // Only enemy projectiles touching this skill's own shield collider are reflected.
        if (eventData.DeflectorCollider == deflector && ds.GetDamageType() == DamageType.Projectile
        && ds.GetSource() == Source.Enemy)
        {
            ProjectileBehaviour proj = (ProjectileBehaviour)ds;

            if (proj.IsDeflectable())
            {
                proj.ChangeSource(Source.Player);
                // Damage is damagePerc percent of base max health, so 10 with 200 max health gives
                // 20.
                proj.Shoot(proj.transform.position, -proj.GetDirection(), player.GetCurrentDeflectBulletSpeed(), 
                            player.GetBaseMaxHealth() * damagePerc * 0.01f, MutationFamily.Support, true);
                proj.ChangeEffect(skillObject.alteredState);
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Duration grows linearly with tier: 3 seconds plus two increments of 0.5 gives 4 at tier
        // 3.
        currDuration = duration + (skillObject.tier - 1) * durationInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        // The shield object lives outside the pool, so it is destroyed directly.
        Destroy(deflector.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
