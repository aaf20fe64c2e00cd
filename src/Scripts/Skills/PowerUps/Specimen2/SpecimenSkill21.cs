/*
 * Adds two side bullets to every player attack, turned by angleOffset to each side of the attack's
 * direction and fired from the gunslinger's fire point. Start builds a pool of ten bullets whose
 * life and active times are set from the gun range. Each attack takes one pooled bullet per side,
 * and when the pool returns null that side does not fire.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill21 : Skill
{
    [SerializeField] private GameObject gunBulletDS;

    private float angleOffset;
    private int damagePerc;

    private Gunslinger gunslinger;
    private int gunBulletId;
    private void Start()
    {
        angleOffset = skillData.variables[0];
        damagePerc = (int)skillData.variables[1];

        gunslinger = (Gunslinger)player;
        GameObject inst = Instantiate(gunBulletDS, playerRoot);
        DamageSource ds = inst.GetComponent<DamageSource>();
        // The gun range is read once here, at Start.
        ds.SetLifeTime(gunslinger.GetGunRange());
        ds.SetActiveTime(gunslinger.GetGunRange());

        gunBulletId = poolManager.AddDamageSource(ds.gameObject, 10, true);

        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        // Runs on every OnPlayerAttack with no check on the damage source; only its direction is
        // used.
        ShootBullet(eventData.DamageSource, angleOffset);
        ShootBullet(eventData.DamageSource, -angleOffset);
    }
    private void ShootBullet(DamageSource mainBullet, float angleOffset)
    {
        DamageSource ds = poolManager.GetDamageSource(gunBulletId);
        if(ds != null)
        {
            ds.gameObject.SetActive(true);
            ProjectileBehaviour pb = (ProjectileBehaviour)ds;
            // E.g. angleOffset 10 gives 10 and -10 degrees about the vertical axis; damage is base
            // attack damage times damagePerc percent, so 30 with 40 gives 12.
            Vector3 dir = Quaternion.AngleAxis(angleOffset * 1, Vector3.up) * mainBullet.GetDirection();
            pb.Shoot(gunslinger.GetFirePoint().position, dir, player.GetCurrentBulletSpeed(),
            player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage, autoRaycast: true);
        }
    }
}
