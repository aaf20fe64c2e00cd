/*
 * Speeds up spark orbits once at Start and lowers the damage the player takes while an orbit is
 * running. Orbit start adds the reduction and orbit finish takes it back by passing the negated
 * value.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill34 : Skill
{
    private int orbitSpeedIncPerc;
    private int damageRedPerc;

    private void Start()
    {
        orbitSpeedIncPerc = (int)skillData.variables[0];
        damageRedPerc = (int)skillData.variables[1];

        Spark spark = (Spark)player;
        float initOrbitSpeed = spark.GetOrbitSpeed();
        // E.g. orbit speed 180 with orbitSpeedIncPerc 20 becomes 216; the increase is based on the
        // speed read at Start.
        spark.SetOrbitSpeed(initOrbitSpeed + initOrbitSpeed * orbitSpeedIncPerc * 0.01f);

        eventManager.Subscribe<OnSparkOrbitStarted>(OnSparkOrbitStarted);
        eventManager.Subscribe<OnSparkOrbitFinished>(OnSparkOrbitFinished);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnSparkOrbitStarted>(OnSparkOrbitStarted);
        eventManager.Unsubscribe<OnSparkOrbitFinished>(OnSparkOrbitFinished);
    }

    private void OnSparkOrbitStarted(OnSparkOrbitStarted eventData)
    {
        player.ReduceDamageTaken(damageRedPerc);
    }
    private void OnSparkOrbitFinished(OnSparkOrbitFinished eventData)
    {
        player.ReduceDamageTaken(-damageRedPerc);
    }
}
