/*
 * Releases a tier-scaled number of pooled spider projectiles around the player. Each spider chases
 * a random nearby enemy, and all of them are recalled after a fixed duration. Start registers the
 * spider template with the pool and subscribes to enemy deaths. UseEssence creates spiders through
 * CreateSpider, which aims each one with SetNewTarget. DisableSpiders, OnEnemyDeath and
 * StopEssence share the spiders list, and OnEnemyDeath retargets a spider whose target has died.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class EssenceSkill26 : Skill
{
    private int damagePerc, numSpiders, numSpidersInc, spiderId, currNumSpiders;
    private float tickTime, duration, speed;
    private List<ProjectileBehaviour> spiders;
    
    [SerializeField] private GameObject spiderDS;

    private void Start()
    {
        spiders = new List<ProjectileBehaviour>();
        damagePerc = (int)skillData.variables[0];
        tickTime = skillData.variables[1];
        duration = skillData.variables[2];
        speed = skillData.variables[3];
        numSpiders = (int)skillData.variables[4];
        numSpidersInc = (int)skillData.variables[5];

        DamageSource newDS = Instantiate(spiderDS, playerRoot).GetComponent<DamageSource>();
        newDS.SetTickTime(tickTime);
        // The returned id is the only handle later used with GetDamageSource and
        // RemoveDamageSource.
        spiderId = poolManager.AddDamageSource(newDS.gameObject, 5);

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void UseEssence()
    {
        base.UseEssence();

        for (var i = 0; i < currNumSpiders; i++)
        {
            CreateSpider(player.GetPosition());
            // Scheduled once per spider, so several DisableSpiders calls fire together: the first
            // destroys and empties the list, and the rest find it empty.
            Invoke("DisableSpiders", duration);
        }
    }

    private void CreateSpider(Vector3 position)
    {
        ProjectileBehaviour spider = (ProjectileBehaviour)poolManager.GetDamageSource(spiderId);
        spider.gameObject.SetActive(true);

        // Moves the spawn point one unit away from the player in a random horizontal direction.
        position += Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * Vector3.forward;
        spider.SetPosition(position);
        spider.Shoot(position, player.transform.forward, speed, player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect);
        // When no enemy is within 50 units, the spider keeps the straight shot set by Shoot.
        SetNewTarget(position, spider);

        spiders.Add(spider);
    }

    private void DisableSpiders()
    {
        foreach (ProjectileBehaviour spider in spiders)
            spider.Destroy();

        spiders.Clear();
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        foreach (ProjectileBehaviour spider in spiders)
        {
            // Only the first spider found following the dead enemy is retargeted, and then the
            // scan stops.
            if (eventData.Enemy == spider.GetFollowEntity())
            { 
                SetNewTarget(spider.GetPosition(), spider);
                return;
            }
        }
    }


    private void SetNewTarget(Vector3 position, ProjectileBehaviour proj)
    {
        List<EnemyBehaviour> closeEnemies = FindCloseEnemies(position, 50.0f);
        if (closeEnemies.Count > 0)
        {
            // With int arguments, Random.Range excludes the upper bound, so every index in the
            // list can be picked.
            EnemyBehaviour closeEnemy = closeEnemies[Random.Range(0, closeEnemies.Count)];
            proj.Follow(closeEnemy, closeEnemy.GetClosestHitbox(position).transform);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // numSpiders 2, numSpidersInc 1 and tier 3 give 2 + 2 × 1 = 4 spiders per use.
        currNumSpiders = numSpiders + (skillObject.tier - 1) * numSpidersInc;
    }

    protected override void StopEssence()
    {
        base.StopEssence();
        // Drops the scheduled DisableSpiders calls, because DisableSpiders runs immediately below.
        CancelInvoke();

        DisableSpiders();
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopEssence();
        poolManager.RemoveDamageSource(spiderId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Mirrors the subscription made in Start, so the event manager no longer calls this
        // destroyed component.
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
