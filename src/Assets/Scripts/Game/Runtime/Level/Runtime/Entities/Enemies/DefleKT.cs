/*
 * Runs an enemy that fires lines of bullets and carries a shield sphere that removes deflectable
 * player projectiles inside shieldRange. Start creates the shield under entityRoot,
 * UpdateBehaviour keeps it on the enemy and sweeps it every frame while active, and OnDisable and
 * RemoveAnyActiveRef hide and destroy it. Shoot, reached through DefleKTAnimationEvents, starts
 * one coroutine per line.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class DefleKT : EnemyBehaviour
{
    private int numBullets;
    private float numLines;
    private float shieldRange;
    // Shield related
    [Header("DEFLE-KT")]
    [SerializeField] private GameObject shieldPrefab;
    private GameObject shield;

    protected override void Start()
    {
        base.Start();
        shield = Instantiate(shieldPrefab, entityRoot);
        shield.transform.position = transform.position;
        // Scaled by shieldRange from GetStatsData, so stats need to be loaded before Start.
        shield.transform.localScale = Vector3.one * shieldRange;
        shield.SetActive(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if(shield != null)
            shield.SetActive(false);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        Destroy(shield);
    }

    protected override void GetStatsData()
    {
        base.GetStatsData();
        numBullets = (int)enemyData.variables[0];
        numLines = (int)enemyData.variables[1];
        shieldRange = enemyData.variables[2];
    }

    protected override void UpdateBehaviour()
    {
        base.UpdateBehaviour();
        // Follow and sweep only while the shield object is active.
        if(shield.activeSelf)
        {
            shield.transform.position = transform.position;
            CheckBulletsInArea();
        }
    }

    public override void Shoot()
    {
        base.Shoot();
        // Lines fire together, each with its own random angle, and each calls EndAttack when it
        // finishes.
        for (int i = 0; i < numLines; i++)
        {
            StartCoroutine(ShootLine());
        }
    }
    
    private IEnumerator ShootLine()
    {
        // The aim is taken once per line, so every bullet in a line flies the same way even if the
        // target moves.
        Vector3 direction = target - transform.position;
        direction = Quaternion.AngleAxis(Random.Range(-40, 40), Vector3.up) * direction;
        for (int i = 0; i < numBullets; i++)
        {
            DamageSource ds = RunManager.Instance.GetPoolManager().GetDamageSource(damageSourceId);
            if (ds)
            {
                ds.gameObject.SetActive(true);
                ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)ds;
                projectileBehaviour.Shoot(firePoint.position, direction, 
                    GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
                // The first half is deflectable: e.g. 5 bullets make i = 0, 1 and 2 deflectable,
                // since 2 < 2.5.
                projectileBehaviour.ChangeDeflectable(i < numBullets * .5f);
            }
            yield return new WaitForSeconds(.1f);
        }
        EndAttack();
    }

    private void CheckBulletsInArea()
    {
        // The mask is the single bit of the Damage Source layer.
        Collider[] colliders = Physics.OverlapSphere(GetPosition(), shieldRange, 1 << LayerMask.NameToLayer("Damage Source"));
        foreach (Collider coll in colliders)
        {
            if(!coll.TryGetComponent(out ProjectileBehaviour dsBehaviour))
                continue;
            
            // Only deflectable player projectiles are removed; enemy bullets and other damage
            // types pass through.
            if(dsBehaviour.GetDamageType() != DamageType.Projectile || 
               dsBehaviour.GetSource() != Source.Player)
                continue;

            if(!dsBehaviour.IsDeflectable())
                continue;

            dsBehaviour.Destroy();
        }
    }
}
