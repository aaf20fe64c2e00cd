/*
 * Listens for enemy deaths. When the dead enemy was weak and not a minion, heals the player by a
 * flat 2 with a 50 percent chance.
 */
using System;
using UnityEngine;

public class WeaknessSkill2 : Skill
{
    float healing = 2f;
    float chance = 50f;

    private void Start()
    {
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Integer Random.Range excludes its upper bound, so it yields 0 to 99. Values below 50
        // make up exactly half of the outcomes.
        if(eventData.Enemy.GetAlteredStates().IsWeak && !eventData.Enemy.IsMinion() && UnityEngine.Random.Range(0, 100) < chance)
        {
            player.Heal(healing, false);
        }   
    }
}
