/*
 * Each time the Eradicator throws a boomerang, takes a pooled laser and stretches it every frame
 * from the player's particle root to the boomerang. When the boomerang is deactivated, the laser
 * is disabled. Damage is a percentage of base attack, set once when the laser starts.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

#pragma warning disable 1591

public class SpecimenSkill04 : Skill
{
    [SerializeField] private GameObject eradicatorLaserDS;

    private int damagePerc;
    private float tickTime;

    private int laserId;
    private Eradicator eradicator;


    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        tickTime = skillData.variables[1];

        eradicator = (Eradicator)player;

        var ds = Instantiate(eradicatorLaserDS, playerRoot).GetComponent<DamageSource>();
        ds.SetTickTime(tickTime);
        poolManager.AddDamageSource(ds.gameObject, 3);
        laserId = ds.GetId();

        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang)
        {
            var laser = poolManager.GetDamageSource(laserId) as LaserBehaviour;
            var boomerang = eventData.DamageSource as BoomerangBehaviour;

            // The as-cast gives null when the pool returns nothing or something that is not a
            // laser, and then no laser starts.
            if (laser != null)
                StartCoroutine(UpdateLaser(laser, boomerang));
        }
    }

    private IEnumerator UpdateLaser(LaserBehaviour laser, BoomerangBehaviour boomerang)
    {
        laser.gameObject.SetActive(true);
        // Example: 40 attack at 25 percent gives 10.
        laser.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);

        // Yielding null moves the laser once per frame for as long as the boomerang object is
        // active.
        while (boomerang.gameObject.activeInHierarchy)
        {
            laser.SetPositions(eradicator.GetParticlesRoot().position, boomerang.GetPosition());

            yield return null;
        }

        // The laser is released only after the boomerang is gone.
        laser.Disable();
    }
}
