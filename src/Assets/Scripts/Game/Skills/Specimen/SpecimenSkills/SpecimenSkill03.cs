/*
 * After a dash finishes, boosts the Eradicator's boomerang forward speed, travel distance and
 * weapon damage. The boost lasts dashTime seconds, or until the next boomerang throw or parry if
 * that comes first. The justDashed flag guards both directions, so the damage increase is added
 * once and removed once. Base speed and distance are captured at Start, and resetting writes those
 * captured values back.
 */
using Dorradex.Managers;
using UnityEngine;

#pragma warning disable 1591

public class SpecimenSkill03 : Skill
{
    private float dashTime;
    private int damageIncPerc;
    private int travelSpeedIncPerc;
    private int travelDistIncPerc;

    private Eradicator eradicator;
    private bool justDashed;
    private float timer;
    private float initFwdSpeed;
    private float initTravelDistance;


    private void Start()
    {
        dashTime = skillData.variables[0];
        damageIncPerc = (int)skillData.variables[1];
        travelSpeedIncPerc = (int)skillData.variables[2];
        travelDistIncPerc = (int)skillData.variables[3];

        eradicator = (Eradicator)player;

        // ResetStats restores these captured values, not whatever the stats were just before the
        // boost.
        initFwdSpeed = eradicator.GetBoomerangStats().forwardSpeed;
        initTravelDistance = eradicator.GetBoomerangStats().travelDistance;

        eventManager.Subscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void Update()
    {
        // The countdown only runs while a boost is active.
        if (justDashed)
        {
            timer -= Time.deltaTime;

            if (timer <= 0f)
                ResetStats();
        }
    }

    private void OnPlayerDashFinished(OnPlayerDashFinished eventData)
    {
        // Every finished dash restarts the timer. If a boost is already active, IncreaseStats does
        // nothing, so a second dash only extends it.
        timer = dashTime;
        IncreaseStats();
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        // Throwing the boomerang uses up the boost.
        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang)
            ResetStats();
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang)
            ResetStats();
    }

    private void IncreaseStats()
    {
        // Without this guard, a dash during an active boost would add damageIncPerc a second time.
        if (justDashed)
            return;

        // Example: forward speed 10 with 30 percent gives 13.
        eradicator.SetBoomerangFwdSpeed(initFwdSpeed + initFwdSpeed * travelSpeedIncPerc * 0.01f);
        eradicator.SetBoomerangTravelDist(initTravelDistance + initTravelDistance * travelDistIncPerc * 0.01f);
        eradicator.IncreaseWeaponDamage(damageIncPerc);

        justDashed = true;
    }

    private void ResetStats()
    {
        // Stops the damage from being reduced twice when the timer and an attack or parry both end
        // the boost.
        if (!justDashed)
            return;

        eradicator.SetBoomerangFwdSpeed(initFwdSpeed);
        eradicator.SetBoomerangTravelDist(initTravelDistance);
        eradicator.IncreaseWeaponDamage(-damageIncPerc);

        justDashed = false;
    }
}
