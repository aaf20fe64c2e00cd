/*
 * From the first wave until all waves finish, this drops pooled damage puddles near the player on
 * a fixed cooldown. FixedUpdate adds up time while active. Once the total passes the cooldown, a
 * puddle is placed at a floor point within the spawn radius of the player, and the timer resets.
 * Size and lifetime are set once on the puddle given to the pool.
 */
using UnityEngine;
using Dorradex.Managers;

public class Anomaly22 : RoomHandicap
{
    private float cooldown;
    private float size;
    private float spawnRadius;
    private float duration;
    private bool active;
    private int puddleId;
    /// <summary>
    /// Seconds since the last puddle; it is only reset when a puddle spawns.
    /// </summary>
    private float timer;

    [SerializeField] private GameObject puddleDS;
    protected override void Start()
    {
        base.Start();

        cooldown = challengeData[id].variables[0];
        size = challengeData[id].variables[1];
        spawnRadius = challengeData[id].variables[2];
        duration = challengeData[id].variables[3];

        DamageSource puddle = Instantiate(puddleDS, enemyRoot).GetComponent<DamageSource>();
        puddle.SetSize(size);
        puddle.SetLifeTime(duration);
        puddleId = poolManager.AddDamageSource(puddle.gameObject, 3, true);

        eventBus.Subscribe<OnWaveStarted>(OnWaveStarted);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void FixedUpdate()
    {
        if (active)
        {
            timer += Time.deltaTime;

            // The comparison is strict, and the reset to 0 drops any time left over past the
            // cooldown.
            if (timer > cooldown)
            {
                Vector3 spawnPos = WorldManager.Instance.GetFloorPoint(player.GetPosition(), spawnRadius, false, true);
                // The puddle sits 0.3 above the active player's height.
                spawnPos.y = RunManager.Instance.GetActivePlayer().GetPosition().y + 0.3f;

                DamageSource puddle = poolManager.GetDamageSource(puddleId);
                puddle.gameObject.SetActive(true);
                puddle.SetPosition(spawnPos);

                timer = 0;
            }
        }
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnWaveStarted>(OnWaveStarted);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void OnWaveStarted(OnWaveStarted eventData)
    {
        // Only wave 0 switches spawning on; later waves leave the flag as it is.
        if (eventData.CurrentWave > 0)
        {
            return;
        }

        active = true;
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        active = false; 
        StopAllCoroutines();
    }
}
