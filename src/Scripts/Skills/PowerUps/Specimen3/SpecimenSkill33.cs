/*
 * Raises spark orbit damage once at Start and enlarges orbs for the duration of each orbit. The
 * orbit-start handler saves the current orb size and grows it by sizeIncPerc, and the finish
 * handler restores the size saved at the last start.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill33 : Skill
{
    private int damageIncPerc;
    private int sizeIncPerc;

    private Spark spark;
    private float initSize;
    private void Start()
    {
        damageIncPerc = (int)skillData.variables[0];
        sizeIncPerc = (int)skillData.variables[1];

        spark = (Spark)player;
        spark.IncreaseOrbitDamage(damageIncPerc);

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
        initSize = spark.GetOrbStats().size;
        // E.g. size 2 with sizeIncPerc 50 becomes 3.
        spark.SetOrbSize(initSize + (initSize * sizeIncPerc * 0.01f));
    }
    private void OnSparkOrbitFinished(OnSparkOrbitFinished eventData)
    {
        spark.SetOrbSize(initSize);
    }
}
