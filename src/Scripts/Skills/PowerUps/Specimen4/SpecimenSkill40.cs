/*
 * Opens a short window after each dash in which the lightfist's next attack becomes a pooled
 * double-fist hit. Dash finish starts the timer and tells the lightfist to skip its normal attack,
 * and FixedUpdate counts the timer down and closes the window. The skip-attack event spawns the
 * double fist ahead of the lightfist, closes the window early and publishes OnPlayerAttack so
 * attack listeners still run.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill40 : Skill
{
    private float dashTime;
    private int damagePerc;
    private bool justDashed;
    private float timer;

    private Lightfist lightfist;
    private void Start()
    {
        dashTime = skillData.variables[0];
        damagePerc = (int)skillData.variables[1];

        lightfist = (Lightfist)player;

        eventManager.Subscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
        eventManager.Subscribe<OnPlayerSkipAttack>(OnPlayerAttackedAfterDash);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
        eventManager.Unsubscribe<OnPlayerSkipAttack>(OnPlayerAttackedAfterDash);
    }


    private void FixedUpdate()
    {
        if (justDashed)
        {
            // In FixedUpdate Time.deltaTime returns the fixed step; the window closes on the first
            // step where timer drops below 0.
            timer -= Time.deltaTime;

            if (timer < 0)
            {
                justDashed = false;
                lightfist.SetSkipAttack(false);
            }
        }
    }
    private void OnPlayerDashFinished(OnPlayerDashFinished eventData)
    {
        timer = dashTime;
        justDashed = true;
        lightfist.SetSkipAttack(true);
    }
    private void OnPlayerAttackedAfterDash(OnPlayerSkipAttack eventData)
    {
        DamageSource ds = poolManager.GetDamageSource(lightfist.GetDoubleFistId());
        if (ds != null)
        {
            ds.gameObject.SetActive(true);
            // E.g. with a double-fist distance of 2 the hit lands 2 units along the rotation
            // root's forward from the lightfist, set to height 0.2.
            Vector3 pos = lightfist.GetPosition() + (lightfist.GetRotationRoot().forward
            * lightfist.GetDoubleFistDistance());
            pos.y = 0.2f;
            ds.SetPosition(pos);
            ds.SetDamage(lightfist.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
        }

        justDashed = false;
        lightfist.SetSkipAttack(false);
        eventManager.Publish(new OnPlayerAttack(ds));
    }
}
