/*
 * Launches giant bone projectiles one at a time from a coroutine. Each starts on a ring 20 units
 * around the player and flies toward the player. A pool with 2 entries is built and a parry
 * listener is registered at start, and the number launched per use scales with tier. The
 * projectiles use deflect damage and the deflect family. A parried projectile from this pool has
 * its speed reset to the configured value.
 */
using System;
using System.Collections;
using UnityEngine;

public class EssenceSkill02 : Skill
{
    int damagePerc;
    float speed;
    float size;
    int numBoulders;
    float timeBtwBoulders;
    int numBouldersInc;

    int currNumBoulders;

    int boulderId;

    [SerializeField]
    GameObject giantBoneDS;

    void Start()
    {
        //initialization of values, skillactive and skillpassive (we have the index in skillObj)
        damagePerc = (int)skillData.variables[0];
        speed = skillData.variables[1];
        size = skillData.variables[2];
        numBoulders = (int)skillData.variables[3];
        timeBtwBoulders = skillData.variables[4];
        numBouldersInc = (int)skillData.variables[5];

        var boulder = Instantiate(giantBoneDS, playerRoot).GetComponent<DamageSource>();
        boulderId = poolManager.AddDamageSource(boulder.gameObject, 2, true);

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }


    protected override void UseEssence()
    {
        base.UseEssence();

        StartCoroutine(ShootBoulders());
    }

    IEnumerator ShootBoulders()
    {
        // Each boulder gets its own sector of the circle. The quarter offset keeps spawn angles in
        // the middle half of that sector, so with 4 boulders the sectors are 90 degrees and the
        // first angle falls in 22.5 to 67.5.
        float baseAngle = 360f/currNumBoulders;
        float angleOffset = baseAngle*0.25f;

        for (int i = 0; i < currNumBoulders; i++)
        {
            var b = poolManager.GetDamageSource(boulderId);

            Vector3 offsetVector = Quaternion.AngleAxis(UnityEngine.Random.Range(
                baseAngle*i +angleOffset, baseAngle*(i+1) -angleOffset), Vector3.up)*player.transform.forward*20;
            offsetVector = player.transform.position + offsetVector;
            offsetVector.y = 0;

            // Aimed at where the player stands when this boulder spawns, not where the player
            // moves to later.
            Vector3 direction = player.transform.position - offsetVector;

            b.gameObject.SetActive(true);
            b.SetSize(size);

            var proj = (ProjectileBehaviour)b;
            proj.Shoot(offsetVector, direction, speed, player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect, true);

            // Waiting after each boulder spreads one use over currNumBoulders times
            // timeBtwBoulders seconds.
            yield return new WaitForSeconds(timeBtwBoulders);
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Ids are compared so that only projectiles from this skill's pool are matched.
        if(eventData.DamageSource.GetId() == boulderId)
        {
            var proj = (ProjectileBehaviour)eventData.DamageSource;
            proj.SetSpeed(speed);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 launches numBoulders boulders, and each further tier adds numBouldersInc.
        currNumBoulders = numBoulders + (skillObject.tier - 1) * numBouldersInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(boulderId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
