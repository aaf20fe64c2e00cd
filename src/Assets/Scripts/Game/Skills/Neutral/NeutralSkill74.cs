/*
 * Keeps a small group of pooled sticky bots, each latched onto a different nearby enemy and
 * dealing damage scaled by base attack. On each wave start, rooms that are not survival rooms stop
 * the skill, which destroys and clears the bots. Whenever no bots remain, the first bot appears a
 * second later near the player. When a followed enemy dies, its bot moves to another unclaimed
 * enemy within 50 units and a new bot spawns where the enemy died. If no unclaimed enemy is found,
 * the bot is destroyed instead. The bots list caps the count at maxBots and stops two bots from
 * following the same enemy.
 */
using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

#pragma warning disable 1591

public class NeutralSkill74 : Skill
{
    [SerializeField] private GameObject stickyBotDS;

    private int damagePerc;
    private float tickTime;
    private float speed;
    private int maxBots;
    private int damagePercInc;
    private int currDamagePerc;

    private List<ProjectileBehaviour> bots;
    private int botId;


    private void Start()
    {
        bots = new List<ProjectileBehaviour>();

        damagePerc = (int) skillData.variables[0];
        tickTime = skillData.variables[1];
        speed = skillData.variables[2];
        maxBots = (int) skillData.variables[3];
        damagePercInc = (int) skillData.variables[4];

        var ds = Instantiate(stickyBotDS, playerRoot).GetComponent<DamageSource>();
        ds.SetTickTime(tickTime);
        // The pool id is how CreateBot draws bots and how RemoveAnyActiveRef releases the pool.
        botId = poolManager.AddDamageSource(ds.gameObject, 5);

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnWaveStarted>(OnWaveStarted);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(botId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Unsubscribe<OnWaveStarted>(OnWaveStarted);
    }

    private void CreateBot(Vector3 position)
    {
        // Example: with maxBots 3 and three tracked bots, further spawn requests are dropped.
        if (bots.Count >= maxBots)
            return;

        var ds = poolManager.GetDamageSource(botId) as ProjectileBehaviour;
        ds.gameObject.SetActive(true);

        // The spawn point moves one unit from the given position in a random horizontal direction.
        var rotation = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up);
        position += rotation * Vector3.forward;

        // Damage is base attack times currDamagePerc / 100. Example: 40 attack at 25 percent gives
        // 10.
        ds.Shoot(position, player.transform.forward, speed, player.GetBaseAttackDamage() * currDamagePerc * 0.01f, MutationFamily.Damage);
        ds.ChangeEffect(skillObject.alteredState);

        // Only a bot that found an unclaimed enemy is tracked. Otherwise it is destroyed at once,
        // so no untracked bot stays alive.
        if (SetCloseEnemy(position, ds))
            bots.Add(ds);
        else
            RemoveBot(ds);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        foreach (var b in bots)
        {
            if (eventData.Enemy == b.GetFollowEntity())
            {
                // The bot retargets from its own position first. Only then is an extra bot spawned
                // at the dead enemy, and that bot must find a different free target.
                if (SetCloseEnemy(b.GetPosition(), b))
                    CreateBot(eventData.Enemy.GetPosition());
                else
                    RemoveBot(b);

                // Returning right away is required: CreateBot and RemoveBot change the bots list,
                // and continuing this foreach after that would throw.
                return;
            }
        }
    }

    private bool SetCloseEnemy(Vector3 position, ProjectileBehaviour proj)
    {
        // Goes through the enemies within 50 units in the order returned and takes the first one
        // that no tracked bot already follows. It returns false if none is in range or all of them
        // are taken.
        var enemies = FindCloseEnemies(position, 50f);

        for (var i = 0; i < enemies.Count; ++i)
        {
            var ok = true;

            foreach (var bot in bots)
            {
                if (enemies[i] == bot.GetFollowEntity())
                {
                    ok = false;
                    break;
                }
            }

            if (ok)
            {
                // The bot follows the enemy's hitbox that is closest to the given position.
                proj.Follow(enemies[i], enemies[i].GetClosestHitbox(position).transform, true);

                return true;
            }
        }

        return false;
    }

    private void RemoveBot(ProjectileBehaviour bot)
    {
        // The bot is taken out of the list before it is destroyed, so later target checks ignore
        // it.
        bots.Remove(bot);
        bot.Destroy();
    }

    private void OnWaveStarted(OnWaveStarted eventData)
    {
        if (WorldManager.Instance.GetActiveRoom().GetRoomType() != RoomType.Survival)
            StopSkill();

        if (bots.Count == 0)
            StartCoroutine(SpawnFirstBot());
    }

    private IEnumerator SpawnFirstBot()
    {
        yield return new WaitForSeconds(1f);

        CreateBot(player.GetPosition());
    }

    protected override void StopSkill()
    {
        base.StopSkill();

        // Emptying the list lets the next wave start see zero bots and spawn a fresh first bot.
        foreach (var bot in bots)
            bot.Destroy();

        bots.Clear();
    }

    public override void UpdateSkillStackValues()
    {
        // Example: damagePerc 20, damagePercInc 10, tier 2 gives 30 percent.
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }
}
