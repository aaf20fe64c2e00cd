/*
 * Gives the player's main weapons a tier-scaled percent chance to send enemy projectiles back as
 * player shots when they hit a weapon's deflector trigger. Start caches those triggers once, and
 * each deflector collision event from the event manager decides whether a reflection happens.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill32 : Skill
{
    // Static values
    private int damagePerc;
    private int initChance;
    private int chanceInc;

    // Dynamic values
    private int currChance;

    // References
    private List<Collider> deflectors;

    protected void Start()
    {
        // Loads data from the SO
        damagePerc = (int)skillData.variables[0];
        initChance = (int)skillData.variables[1];
        chanceInc = (int)skillData.variables[2];

        // The list is filled once, from the weapons the player holds at Start.
        deflectors = new List<Collider>();
        foreach (DamageSource ds in player.GetMainWeapons())
        {
            deflectors.Add(ds.GetDeflectorTrigger());
        }

        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Random.Range(0, 100) yields 0 to 99, so currChance reads as a percent, with 25 passing
        // on 25 of the 100 values; the collider must also be one of the cached weapon triggers.
        if (eventData.DamageSource.GetSource() == Source.Enemy && Random.Range(0, 100) < currChance && deflectors.Contains(eventData.DeflectorCollider))
        {
            ProjectileBehaviour bullet = (ProjectileBehaviour)eventData.DamageSource;

            if (bullet.IsDeflectable())
            {
                bullet.ChangeSource(Source.Player);
                // The bullet is re-fired from where it is, in the reversed direction, at the
                // player's deflect speed and with damagePerc percent of base deflect damage.
                bullet.Shoot(bullet.transform.position, -bullet.GetDirection(), player.GetCurrentDeflectBulletSpeed(),
                            player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect, true);
                bullet.ChangeEffect(skillObject.alteredState);
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Chance grows linearly with tier: 20 plus two increments of 5 gives 30 at tier 3.
        currChance = initChance + (skillObject.tier - 1) * chanceInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
