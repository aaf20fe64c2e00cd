/*
 * Trades attack rate for stronger piercing bullets. Start raises gunslinger weapon damage, lowers
 * attack rate by passing the reduction as a negative increase and turns on pierce; every
 * projectile attack is then resized to newSize.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill24 : Skill
{
    private float newSize;
    private int damageIncPerc;
    private int rateReductPerc;
    private void Start()
    {
        newSize = skillData.variables[0];
        damageIncPerc = (int)skillData.variables[1];
        rateReductPerc = (int)skillData.variables[2];

        Gunslinger gunslinger = (Gunslinger)player;
        gunslinger.IncreaseWeaponDamage(damageIncPerc);
        player.IncreaseAttackRate(-rateReductPerc);
        gunslinger.SetBulletPierce(true);

        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        // Attacks whose damage type is not Projectile keep their size.
        if(eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ((ProjectileBehaviour)eventData.DamageSource).SetSize(newSize);
        }
    }
}
