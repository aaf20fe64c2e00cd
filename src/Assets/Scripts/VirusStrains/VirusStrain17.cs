/*
 * On enemy deaths that have a damage source, may fire one pooled bullet from the dead enemy toward
 * the player. Start registers a copy of the bullet prefab with the pool and keeps its id for later
 * draws.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain17 : VirusStrain
{
    private int bulletDamage;
    private int bulletSpeed;
    private int chance;
    private int bulletId;
    [SerializeField] private GameObject bulletDS;

    private void Start()
    {
        bulletDamage = (int)virusData.variables[0];
        bulletSpeed = (int)virusData.variables[1];
        chance = (int)virusData.variables[2];

        DamageSource ds = Instantiate(bulletDS, RunManager.Instance.GetPlayerRoot()).GetComponent<DamageSource>();
        bulletId = poolManager.AddDamageSource(ds.gameObject, 10, true);

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Deaths without a damage source are ignored.
        if (eventData.DamageSource == null) return;


        DamageSource ds = poolManager.GetDamageSource(bulletId);

        // Nothing is fired when the pool yields no bullet.
        if (ds != null && Random.Range(0, 100) < chance)
        {

            ds.gameObject.SetActive(true);

            Vector3 enemyPos = eventData.Enemy.GetPosition();
            // The spawn point uses the enemy's ground position but the fire point's height.
            enemyPos.y = eventData.Enemy.GetFirePoint().position.y;

            // The direction starts from the enemy's own position rather than the raised spawn
            // point.
            Vector3 dir = (player.transform.position - eventData.Enemy.GetPosition()).normalized;

            ((ProjectileBehaviour)ds).Shoot(enemyPos, dir, bulletSpeed, bulletDamage, MutationFamily.None, true);
        }
    }


}
