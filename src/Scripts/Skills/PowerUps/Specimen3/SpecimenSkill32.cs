/*
 * Lengthens spark orb travel and makes parried orbs weaker at first and stronger once they have
 * travelled far enough. Start raises the travel distance by a percentage of its initial value.
 * Each parry of an orb starts a coroutine that, every frame while the orb is active and going,
 * sets its damage from the damage it had at parry time.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpecimenSkill32 : Skill
{
    private int rangeIncPerc;
    private int damageDecPerc;
    private int damageIncPerc;
    private float distToIncDamage;
    private float initTravelDist;
    private void Start()
    {
        rangeIncPerc = (int)skillData.variables[0];
        damageDecPerc = (int)skillData.variables[1];
        damageIncPerc = (int)skillData.variables[2];
        distToIncDamage = skillData.variables[3];

        Spark spark = (Spark)player;
        initTravelDist = spark.GetOrbStats().travelDistance;
        // E.g. travel distance 10 with rangeIncPerc 30 becomes 13.
        spark.SetTravelDist(initTravelDist + initTravelDist * rangeIncPerc * 0.01f);

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if(eventData.DamageSource.GetDamageType() == DamageType.Orb)
        {
            OrbBehaviour orb = (OrbBehaviour)eventData.DamageSource;
            StartCoroutine(CheckDamage(orb));
        }
    }

    private IEnumerator CheckDamage(OrbBehaviour orb)
    {
        Vector3 initPos = orb.GetPosition();
        // initDamage is captured once, so every per-frame SetDamage starts from the parry-time
        // value and the changes never compound.
        float initDamage = orb.GetDamage(false);

        // The loop ends when the orb is deactivated or leaves the Going state, leaving the last
        // damage it set.
        while (orb.gameObject.activeSelf && orb.GetState() == SparkOrbState.Going)
        {

            // Distance is measured from the parry position, e.g. initDamage 20, damageDecPerc 25
            // and damageIncPerc 50 give 15 within distToIncDamage and 30 beyond it.
            if (Vector3.Distance(initPos, orb.GetPosition()) > distToIncDamage)
            {
                orb.SetDamage(initDamage + (initDamage * damageIncPerc * 0.01f),
                MutationFamily.Deflect);
            }
            else
            {
                orb.SetDamage(initDamage - (initDamage * damageDecPerc * 0.01f),
                MutationFamily.Deflect);
            }

            yield return null;
        }
    }
}
