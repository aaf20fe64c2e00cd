/*
 * Marks enemies hit by the player's main weapons, up to a cap. When any enemy dies, every marked
 * enemy is damaged at once through a forced damage source and all marks are cleared. MarkedEnemy
 * pairs an enemy with a pooled particle mark that it attaches on creation and returns under the
 * player root in FreeMark. NeutralSkill41 keeps the list, refuses a second mark on the same enemy,
 * and sets the forced source's damage and effect at each death before using it. The mark pool and
 * forced source are created in Start and released in RemoveAnyActiveRef.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MarkedEnemy
{
    public EnemyBehaviour enemy;
    public ParticleSystem mark;

    /// <summary>
    /// Takes a mark from the particle manager by pool id, parents it to the enemy's particle root
    /// with zero local offset and unit scale, and starts it.
    /// </summary>
    public MarkedEnemy(EnemyBehaviour markedEnemy, int markId)
    {
        enemy = markedEnemy;

        mark = RunManager.Instance.GetParticleManager().GetParticleSystem(markId);
        mark.transform.parent = enemy.GetParticlesRoot();
        mark.transform.localPosition = Vector3.zero;
        mark.transform.localScale = Vector3.one;
        mark.Play();
    }

    public void FreeMark()
    {
        // The mark goes back under the player root, stopped and cleared, so the pool can reuse it.
        mark.transform.parent = RunManager.Instance.GetPlayerRoot();
        mark.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        mark.Clear();
    }
}

public class NeutralSkill41 : Skill
{
    // Static values
    private int damagePerc;
    private int cap;
    private int damagePercInc;

    // Dynamic values
    private int currDamagePerc;

    // Variables
    private List<MarkedEnemy> markedEnemies;
    private AudioEntity audioEntity;

    private int markPSId;
    [SerializeField] private GameObject markPrefab;
    private DamageSource forcedDS;

    protected void Start()
    {
        markedEnemies = new List<MarkedEnemy>();
        audioEntity = GetComponent<AudioEntity>();

        // Loads data from the SO
        damagePerc = (int)skillData.variables[0];
        cap = (int)skillData.variables[1];
        damagePercInc = (int)skillData.variables[2];

        markPSId = RunManager.Instance.GetParticleManager().AddParticleSystem(markPrefab, 10, true,
                                                                              RunManager.Instance.GetPlayerRoot());
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);

        forcedDS = Instantiate(RunManager.Instance.GetForcedDS(Source.Player), playerRoot);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // A mark is added only for a main weapon hit, while the list is below cap and the enemy is
        // not yet marked; with cap 3, marking stops after the third distinct enemy.
        if(player.GetMainWeapons().Contains(eventData.DamageSource) && markedEnemies.Count < cap && !CheckIfListContainsEnemy(eventData.Enemy))
        {
            MarkedEnemy enemy = new MarkedEnemy(eventData.Enemy, markPSId);

            audioEntity.Play("mark", eventData.Enemy.GetPosition());
            markedEnemies.Add(enemy);
        }
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Any enemy death triggers this, not only the death of a marked enemy; with no marks it
        // only refreshes the forced source.
        forcedDS.SetDamage(player.GetBaseAttackDamage() * currDamagePerc * 0.01f, MutationFamily.Damage);
        forcedDS.ChangeEffect(skillObject.alteredState);

        foreach (MarkedEnemy enemy in markedEnemies)
        {
            // Each marked enemy receives the forced source's damage, then its effect on the
            // enemy's hitbox, before its mark is freed.
            enemy.enemy.ReceiveDamage(forcedDS);
            forcedDS.ApplyEffect(enemy.enemy.GetHitBox());
            enemy.FreeMark();
        }

        // The list is cleared after the loop so it is not modified during iteration.
        markedEnemies.Clear();
    }

    private bool CheckIfListContainsEnemy(EnemyBehaviour targetEnemy)
    {
        // Compares enemy references one by one, so the cost grows with the number of marks, which
        // the cap bounds.
        foreach (MarkedEnemy enemy in markedEnemies)
        {
            if (enemy.enemy == targetEnemy)
            {
                return true;
            }
        }

        return false;
    }

    public override void UpdateSkillStackValues()
    {
        // Damage percent grows linearly with tier, so tier 1 uses damagePerc unchanged.
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        Destroy(forcedDS.gameObject);
        // Clearing the pool by id releases the marks created through MarkedEnemy.
        RunManager.Instance.GetParticleManager().ClearParticleSystem(markPSId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
