/*
 * When one of the player's main weapons hits an enemy not yet hit this wave, may root the enemy by
 * chance and then deals extra damage scaled from the player's base max health. enemyList remembers
 * the enemies already handled, so the bonus lands once per enemy per wave. OnWaveFinished empties
 * that list and swaps the forced damage source for a fresh copy.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill13 : Skill
{
    //External variables
    private int damagePerc;
    private int chance;
    private int damagePercInc;

    private int currDamagePerc;

    private DamageSource forcedDS;

    private List<EnemyBehaviour> enemyList;

    #region Base Methods
    /* *** Base Methods *** */

    private void Start()
    {
        //Init Variables
        damagePerc = (int)skillData.variables[0];
        chance = (int)skillData.variables[1];
        damagePercInc = (int)skillData.variables[2];

        // One copy under playerRoot is reused for every bonus hit; its damage and effect are
        // overwritten before each use.
        forcedDS = Instantiate(RunManager.Instance.GetForcedDS(Source.Player), playerRoot);
        enemyList = new List<EnemyBehaviour>();

        //Subscribe Events
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
        eventManager.Subscribe<OnWaveFinished>(OnWaveFinished);
    }
    #endregion Base Methods

    #region Private Methods
    /* *** Private Methods *** */

    //On Enemy Hit
    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Both conditions are needed: hits from other sources never count, and an enemy already in
        // enemyList is skipped.
        if (player.GetMainWeapons().Contains(eventData.DamageSource) && enemyList.Contains(eventData.Enemy) == false)
        {
            //Root
            if(UnityEngine.Random.Range(0, 100) < chance)
            {
                eventData.Enemy.GetAlteredStates().ApplyRoot();
            }

            //Deal Damage
            forcedDS.SetDamage(player.GetBaseMaxHealth() * currDamagePerc * 0.01f, MutationFamily.Support);
            forcedDS.ChangeEffect(skillObject.alteredState);
            eventData.Enemy.ReceiveDamage(forcedDS);
            forcedDS.ApplyEffect(eventData.Enemy.GetHitBox());

            // The enemy is recorded whether or not the root roll succeeded.
            enemyList.Add(eventData.Enemy);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Example: damagePerc 5, damagePercInc 2 and tier 3 give 5 + 2 * 2 = 9.
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }

    private void OnWaveFinished(OnWaveFinished eventData)
    {
        // Clearing the list lets every enemy receive the bonus again in the next wave.
        enemyList.Clear();
        Destroy(forcedDS.gameObject);
        forcedDS = Instantiate(RunManager.Instance.GetForcedDS(Source.Player), playerRoot);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
    }
    #endregion Private Methods

    #region Virtual Methods
    /* *** Virtual Methods *** */

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Unsubscribe Events
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
        eventManager.Unsubscribe<OnWaveFinished>(OnWaveFinished);
    }
    #endregion Virtual Methods
}
