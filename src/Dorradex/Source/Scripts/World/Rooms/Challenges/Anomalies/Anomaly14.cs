/*
 * Each spawned enemy gets a pooled blink effect attached to it as a warning. When an enemy is
 * killed by a damage source, a pooled explosion with the configured damage and size is placed at
 * its position. Start reads damage and range from challenge data and registers both pools.
 * OnDestroy unsubscribes and releases the pools it registered.
 */
using UnityEngine;
using Dorradex.Managers;

public class EnemiesExplodeHandicap : RoomHandicap
{
    private float damage;
    private float range;

    private int explosionId;
    private int explosionBlinkPSid;

    [SerializeField] private GameObject explosionDS;
    [SerializeField] private ParticleSystem explosionBlinkPS;
    private ParticleManager particleManager;

    protected override void Start()
    {
        base.Start();

        particleManager = RunManager.Instance.GetParticleManager();

        damage = challengeData[id].variables[0];
        range = challengeData[id].variables[1];

        DamageSource explosion = Instantiate(explosionDS, enemyRoot).GetComponent<DamageSource>();
        explosion.SetDamage(damage, MutationFamily.None);
        explosion.SetSize(range);
        // Marks the explosion as enemy-originated damage.
        explosion.SetInitialSource(Source.Enemy);
        explosionId = poolManager.AddDamageSource(explosion.gameObject, 6, true);
        explosionBlinkPSid = particleManager.AddParticleSystem(explosionBlinkPS.gameObject, 15, true, enemyRoot);

        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnEnemySpawn>(OnEnemySpawn);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnEnemySpawn>(OnEnemySpawn);

        // Releases the pools registered in Start so they end with this handicap.
        poolManager.RemoveDamageSource(explosionId);
        particleManager.ClearParticleSystem(explosionBlinkPSid);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource == null)
        {
            return;
        }

        DamageSource damageSource = poolManager.GetDamageSource(explosionId);

        // If the pool returns null, this death produces no explosion.
        if (damageSource != null)
        {
            damageSource.gameObject.SetActive(true);
            damageSource.SetPosition(eventData.Enemy.GetPosition());
        }
    }

    private void OnEnemySpawn(OnEnemySpawn eventData)
    {
        ParticleSystem newPs = particleManager.GetParticleSystem(explosionBlinkPSid);
        // Parenting to the enemy's particles root makes the blink follow the enemy; the zero local
        // position puts it on that root.
        newPs.gameObject.transform.SetParent(eventData.Enemy.GetParticlesRoot());
        newPs.gameObject.transform.localPosition = Vector3.zero;
        newPs.Play();
    }
}
