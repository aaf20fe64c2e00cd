/*
 * When an enemy is killed by a damage source, a pooled cobweb damage source, sized to the
 * configured radius, is placed on the ground where the enemy was. Start sets up the pool and
 * subscribes, and OnDestroy unsubscribes.
 */
using UnityEngine;
using Dorradex.Managers;

public class DeathRootHandicap : RoomHandicap
{
    private float radius;
    private int cobwebId;

    [SerializeField] private GameObject cobwebDS;

    protected override void Start()
    {
        base.Start();

        radius = challengeData[id].variables[0];

        DamageSource cobweb = Instantiate(cobwebDS, enemyRoot).GetComponent<DamageSource>();
        cobweb.SetSize(radius);
        // Registers a pool of five cobwebs.
        cobwebId = poolManager.AddDamageSource(cobweb.gameObject, 5, true);

        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource == null)
        {
            return;
        }

        DamageSource damageSource = poolManager.GetDamageSource(cobwebId);
        damageSource.gameObject.SetActive(true);

        Vector3 position = eventData.Enemy.GetPosition();
        // The cobweb keeps the enemy's horizontal position but sits at a fixed height of 0.2.
        position.y = 0.2f;
        damageSource.SetPosition(position);
    }
}
