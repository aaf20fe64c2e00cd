/*
 * Spawns a laser orb where a non-minion enemy dies, and the orb links pooled lasers to nearby
 * enemies for a fixed duration. OnEnemyDeath creates the orb and takes a tier-scaled number of
 * lasers from the pool. FixedUpdate re-aims each orb's lasers on every physics step. A RemoveOrb
 * coroutine disables the lasers and destroys the orb when its time ends. laserOrbs and
 * currLaserOrbs are shared by these paths and by StopSkill, which clears everything at once.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill09 : Skill
{
    private int damagePerc;
    private float tickTime, duration, range;
    private int numTargets, numTargetsInc, maxLaserOrbs, currLaserOrbs, currNumTargets;
    private int laserId;
    private List<LaserOrb> laserOrbs;

    [SerializeField] private GameObject laserDS;
    [SerializeField] private GameObject orbPrefab;

    /// <summary>
    /// Pairs one spawned orb with the lasers it owns. Because this is a struct, the copy in
    /// laserOrbs and the copy passed to RemoveOrb hold the same list and transform.
    /// </summary>
    private struct LaserOrb
    {
        public List<LaserBehaviour> lasers;
        public Transform orb;
    }

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        tickTime = skillData.variables[1];
        duration = skillData.variables[2];
        range = skillData.variables[3];
        numTargets = (int)skillData.variables[4];
        numTargetsInc = (int)skillData.variables[5];

        // At most six orbs exist at once, and further deaths are ignored until one expires.
        maxLaserOrbs = 6;
        currLaserOrbs = 0;
        laserOrbs = new List<LaserOrb>();

        DamageSource ds = Instantiate(laserDS, playerRoot).GetComponent<DamageSource>();
        ds.SetLifeTime(duration);
        ds.SetTickTime(tickTime);
        // Every pooled laser gets the orb duration as its lifetime and its tick interval from this
        // template.
        laserId = poolManager.AddDamageSource(ds.gameObject, 6);

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void FixedUpdate()
    {
        for (var i = 0; i < laserOrbs.Count; i++)
        {
            if (laserOrbs[i].orb != null)
            {
                // Lasers are matched to enemies by index: laser j aims at the j-th close enemy,
                // and lasers left without an enemy are reset.
                List<EnemyBehaviour> closeEnemies = FindCloseEnemies(laserOrbs[i].orb.position, range);
                for (var j = 0; j < laserOrbs[i].lasers.Count; j++)
                {
                    if (j < closeEnemies.Count)
                    {
                        // Aims one unit above the enemy's hitbox nearest the orb.
                        Vector3 closePos = closeEnemies[j].GetClosestHitbox(laserOrbs[i].orb.position).transform.position + Vector3.up;
                        laserOrbs[i].lasers[j].SetPositions(closePos, laserOrbs[i].orb.position);
                    }
                    else
                        laserOrbs[i].lasers[j].ResetPositions();
                }
            }
        }
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.Enemy.IsMinion() || currLaserOrbs >= maxLaserOrbs)
            return;

        // spawn "orb"
        GameObject laserOrbObj = Instantiate(orbPrefab);
        // Uses the dead enemy's horizontal position at a fixed height of 1.5.
        laserOrbObj.transform.position = new Vector3(eventData.Enemy.GetPosition().x, 1.5f, eventData.Enemy.GetPosition().z);

        // get lasers
        List<LaserBehaviour> lasers = new List<LaserBehaviour>();
        for (var i = 0; i < currNumTargets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(laserId);
            // Null results are skipped, so an orb can own fewer lasers than currNumTargets.
            if (ds != null)
            {
                ds.gameObject.SetActive(true);
                ds.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
                ds.ChangeEffect(skillObject.alteredState);
                lasers.Add((LaserBehaviour)ds);
            }
        }

        // create orb
        LaserOrb laserOrb = new LaserOrb()
        {
            orb = laserOrbObj.transform,
            lasers = lasers
        };
        currLaserOrbs++;
        laserOrbs.Add(laserOrb);
        // Each orb gets its own coroutine, so orbs expire independently, duration seconds after
        // their spawn.
        StartCoroutine(RemoveOrb(duration, laserOrb));
    }

    /// <summary>
    /// Orb will stay out for a specific duration
    /// </summary>
    private IEnumerator RemoveOrb(float duration, LaserOrb laserOrb)
    {
        yield return new WaitForSeconds(duration);

        for (var i = 0; i < laserOrb.lasers.Count; i++)
            laserOrb.lasers[i].Disable();
        Destroy(laserOrb.orb.gameObject);
        // List.Remove compares the struct's field values, so it matches the stored copy through
        // the shared orb transform and laser list.
        laserOrbs.Remove(laserOrb);
        // Frees a slot below maxLaserOrbs for the next qualifying death.
        currLaserOrbs--;
    }

    protected override void StopSkill()
    {
        base.StopSkill();
        // Stops pending RemoveOrb coroutines first, so none of them runs later against orbs this
        // loop destroys.
        StopAllCoroutines();

        for (var i = 0; i < laserOrbs.Count; i++)
        {
            for (var j = 0; j < laserOrbs[i].lasers.Count; j++)
            {
                laserOrbs[i].lasers[j].Disable();
            }
            Destroy(laserOrbs[i].orb.gameObject);
        }

        laserOrbs.Clear();
        currLaserOrbs = 0;
    }

    public override void UpdateSkillStackValues()
    {
        // numTargets 1, numTargetsInc 1 and tier 3 give each new orb 3 lasers.
        currNumTargets = numTargets + (skillObject.tier - 1) * numTargetsInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        // Clears every orb and laser before the laser entry is removed from the pool.
        StopSkill();
        poolManager.RemoveDamageSource(laserId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
