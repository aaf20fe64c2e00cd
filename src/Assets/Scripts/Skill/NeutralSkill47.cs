/*
 * On each use of the active ability, shows a single wave around the player, sized by the current
 * range. Enemy projectiles that touch the wave's deflector trigger are turned into player
 * projectiles and sent back the way they came. The reflected shot travels at the player's current
 * deflect bullet speed and deals damagePerc percent of the player's base deflect damage. The wave
 * is created inactive in Start and is enabled only by the active ability.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill47 : Skill
{
    private int damagePerc;
    private float initRange;
    private float rangeInc;
    private float currRange;

    [SerializeField] private GameObject shieldDeflectiveWaveDS;
    private AreaBehaviour wave;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        initRange = skillData.variables[1];
        rangeInc = skillData.variables[2];

        wave = Instantiate(shieldDeflectiveWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        wave.gameObject.SetActive(false);

        eventManager.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
    {
        wave.gameObject.SetActive(true);
        wave.SetPosition(player.GetPosition());
        wave.SetSize(currRange);
    }

    protected virtual void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource damageSource = eventData.DamageSource;
        // Only collisions with this skill's own wave count, because other deflectors raise the
        // same event.
        if (eventData.DeflectorCollider == wave.GetDeflectorTrigger() && 
            damageSource.GetDamageType() == DamageType.Projectile && damageSource.GetSource() == Source.Enemy)
        {
            ProjectileBehaviour projectile = (ProjectileBehaviour)damageSource;
            if (projectile.IsDeflectable())
            {
                // Switching the source to Player keeps this handler, which accepts only Enemy
                // sources, from reflecting the projectile again.
                projectile.ChangeSource(Source.Player);
                // Negating the current direction sends the projectile straight back along its
                // path.
                projectile.Shoot(projectile.transform.position, -projectile.GetDirection(),
                    player.GetCurrentDeflectBulletSpeed(), player.GetBaseDeflectDamage() * damagePerc * .01f, MutationFamily.Deflect, true);
                projectile.ChangeEffect(skillObject.alteredState);
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 uses initRange; each later tier adds one rangeInc.
        currRange = initRange + ((skillObject.tier - 1) * rangeInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        Destroy(wave.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
