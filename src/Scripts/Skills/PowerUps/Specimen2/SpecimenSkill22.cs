/*
 * Spawns a pooled explosion where one of the player's main weapon projectiles is destroyed, but
 * only while the player has no dash charges left. The size is set on the template before ten
 * copies are pooled, and each explosion is placed at the projectile's x and z at height 0.2.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill22 : Skill
{
    [SerializeField] private GameObject explosionDS;

    private float damagePerc;
    private float size;
    private int explosionId;
    private void Start()
    {
        // damagePerc is a float but is read through an int cast, so a configured 12.5 becomes 12.
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];

        GameObject inst = Instantiate(explosionDS, playerRoot);
        DamageSource ds = inst.GetComponent<DamageSource>();
        ds.SetSize(size);
        explosionId = poolManager.AddDamageSource(ds.gameObject, 10, true);

        eventManager.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
    }

    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        // Both must hold: zero dash charges left, and the destroyed projectile listed among the
        // main weapons.
        if(player.GetDashStats().currCharges == 0 &&
        player.GetMainWeapons().Contains(eventData.Projectile))
        {
            DamageSource ds = poolManager.GetDamageSource(explosionId);
            ds.gameObject.SetActive(true);
            ds.SetPosition(new Vector3(eventData.Projectile.GetPosition().x,
            0.2f, eventData.Projectile.GetPosition().z));
            ds.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
        }
    }
}
