/*
 * Makes bosses and minibosses take more damage by a percentage that grows with skill tier. It also
 * plays a particle effect on the player during such fights. The bonus is applied once to each
 * qualifying enemy as it spawns, and the effect stops when the boss battle finishes.
 */
using Dorradex.Managers;
using UnityEngine;

#pragma warning disable 1591

public class NeutralSkill76 : Skill
{
    [SerializeField] private ParticleSystem damageBonusPrefab;

    private int damagePerc;
    private int damagePercInc;
    private int currDamagePerc;
    private ParticleSystem damageBonusFX;


    private void Start()
    {
        damagePerc = (int) skillData.variables[0];
        damagePercInc = (int) skillData.variables[1];

        eventManager.Subscribe<OnEnemySpawn>(OnEnemySpawn);
        eventManager.Subscribe<OnBossBattleFinished>(OnBossBattleFinished);

        damageBonusFX = Instantiate(damageBonusPrefab, playerRoot);
        // Reparenting to the player and zeroing the local position keeps the effect centred on the
        // player as they move.
        damageBonusFX.transform.parent = player.transform;
        damageBonusFX.transform.localPosition = Vector3.zero;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        Destroy(damageBonusFX.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemySpawn>(OnEnemySpawn);
        eventManager.Unsubscribe<OnBossBattleFinished>(OnBossBattleFinished);
    }

    private void OnEnemySpawn(OnEnemySpawn eventData)
    {
        if (eventData.Enemy.IsBoss() || eventData.Enemy.IsMiniboss())
        {
            // The bonus is passed in negated, so a 20 percent bonus goes in as -20.
            eventData.Enemy.ReduceDamageTaken(-currDamagePerc);
            damageBonusFX.Play();
        }
    }

    private void OnBossBattleFinished(OnBossBattleFinished eventData)
    {
        damageBonusFX.Stop();
    }

    public override void UpdateSkillStackValues()
    {
        // Example: damagePerc 15, damagePercInc 5, tier 3 gives 25 percent.
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }
}
