/*
 * When a non-minion enemy is killed by a damage source, a healing wave effect plays at its
 * position, scaled to the configured range. Every enemy the wave manager returns within that range
 * then heals by a percentage of its own max health. Start reads range and percent from this
 * handicap's challenge data entry, and OnDestroy unsubscribes from the event.
 */
using Dorradex.Managers;
using UnityEngine;

public class HealingOnDeathHandicap : RoomHandicap
{
    private ParticleManager particleManager;
    [SerializeField] private GameObject healingWaveFX;

    private float range;
    private int healPerc;
    private int areaId;

    protected override void Start()
    {
        base.Start();

        range = challengeData[id].variables[0];
        healPerc = (int)challengeData[id].variables[1];
        particleManager = RunManager.Instance.GetParticleManager();
        // Registers a pool of five wave effects under enemyRoot; areaId is the key used to take
        // one back out on each death.
        areaId = particleManager.AddParticleSystem(healingWaveFX, 5, true, enemyRoot);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Deaths with no damage source and minion deaths do not trigger a wave.
        if (eventData.DamageSource == null || eventData.Enemy.IsMinion())
        {
            return;
        }

        var enemies = WorldManager.Instance.GetWaveManager().GetClosestEnemies(eventData.Enemy.GetPosition(), range);

        ParticleSystem particle = particleManager.GetParticleSystem(areaId);
        particle.transform.localScale = Vector3.one * range;
        particle.transform.position = eventData.Enemy.GetParticlesRoot().position;
        particle.Play();

        for (int i = 0; i < enemies.Count; i++)
        {
            // Example: max health 200 and healPerc 15 give 30. Heal then truncates the amount and
            // caps it at the missing health.
            float healAmount = enemies[i].GetMaxHealth() * healPerc * 0.01f;
            enemies[i].Heal(healAmount);
        }
    }
}
