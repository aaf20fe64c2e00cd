/*
 * Strikes random nearby enemies with a pooled clone hit after the player dashes and again each
 * time a clone hit kills an enemy. A dash gives one strike per spent dash charge, and a kill
 * credited to the clone's pool id gives one more strike, so kills can chain further strikes. Each
 * batch runs in a coroutine with 0.1 seconds between strikes, and each strike calls ReceiveDamage
 * on its target directly.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpecimenSkill14 : Skill
{
    [SerializeField] private GameObject slasherCloneDS;

    private int damagePerc;
    private int cloneId;
    private void Start()
    {
        damagePerc = (int)skillData.variables[0];

        DamageSource inst = Instantiate(slasherCloneDS, playerRoot).GetComponent<DamageSource>();
        // The pool holds five clone damage sources, and the returned id is what OnEnemyDeath
        // compares against to recognise clone kills.
        cloneId = poolManager.AddDamageSource(inst.gameObject, 5, true);

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
    private void OnPlayerDash(OnPlayerDash eventData)
    {
        // Spent charges are max minus current, e.g. 3 max with 1 left gives 2 strikes; with no
        // charge spent the count is 0 and Attack's loop does nothing.
        int numClones = player.GetDashStats().maxCharges - player.GetDashStats().currCharges;
        StartCoroutine(Attack(numClones));
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource.GetId() == cloneId)
        {
            StartCoroutine(Attack(1));
        }
    }


    private IEnumerator Attack(int numClones)
    {
        for (int i = 0; i < numClones; i++)
        {
            // Enemies are searched again on every iteration within 12 units of the player's
            // current position; when none are found that strike is skipped, but the 0.1 second
            // wait still runs.
            List<EnemyBehaviour> enemies = FindCloseEnemies(player.GetPosition(),
            range: 12.0f);

            if (enemies.Count > 0)
            {
                EnemyBehaviour target = enemies[Random.Range(0, enemies.Count)];

                DamageSource ds = poolManager.GetDamageSource(cloneId);
                ds.gameObject.SetActive(true);
                Vector3 tPos = target.transform.position;
                // The hit is placed at world height 1 under the target's x and z, whatever the
                // target's own height.
                tPos.y = 1.0f;
                ds.SetPosition(tPos);
                ds.SetDamage(player.GetBaseAttackDamage() * 
                damagePerc * 0.01f, MutationFamily.Damage);
                target.ReceiveDamage(ds);

                ((Slasher)player).PlayCloneSound();
            }

            yield return new WaitForSeconds(0.1f);
        }
    }
}
