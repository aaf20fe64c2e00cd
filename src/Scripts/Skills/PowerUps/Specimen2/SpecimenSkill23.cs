/*
 * Turns gunslinger bullets into explosions: a bullet that hits an enemy is destroyed on the spot
 * and a pooled explosion is spawned where it was. Start sets the gunslinger's weapon damage
 * percentage to 0, sizes the template and pools ten explosions, then adds each pooled explosion to
 * the main weapons list.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill23 : Skill
{
    [SerializeField] private GameObject explosionDS;

    private float damagePerc;
    private float size;
    private int explosionId;

    private Gunslinger gunslinger;
    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];

        gunslinger = (Gunslinger)player;
        gunslinger.SetWeaponDamagePerc(0);

        GameObject inst = Instantiate(explosionDS, playerRoot);
        DamageSource ds = inst.GetComponent<DamageSource>();
        ds.SetSize(size);
        explosionId = poolManager.AddDamageSource(ds.gameObject, 10, false);

        foreach(DamageSource expDs in poolManager.GetAllDamageSources(explosionId))
        {
            gunslinger.GetMainWeapons().Add(expDs);
        }

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Matching is by pool id, so any bullet from the gunslinger's bullet pool qualifies, and
        // the cast treats those bullets as projectiles.
        if(eventData.DamageSource.GetId() == gunslinger.GetBulletId())
        {
            ProjectileBehaviour pb = (ProjectileBehaviour)eventData.DamageSource;
            // The position is read before Destroy, so the explosion appears at the impact point.
            Vector3 pos = pb.GetPosition();
            pb.Destroy();

            CreateExplosion(pos);
        }
    }

    private void CreateExplosion(Vector3 pos)
    {
        DamageSource ds = poolManager.GetDamageSource(explosionId);
        ds.gameObject.SetActive(true);
        ds.SetPosition(pos);
        // E.g. base attack damage 50 and damagePerc 80 give 40.
        ds.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
    }
}
