/*
 * From the first wave until all waves finish, this fires homing rockets at the player. After a 2
 * second delay, each loop spawns a pooled rocket 20 units from the player in a random horizontal
 * direction, at height 1. The rocket is aimed at the player, set to pierce and told to follow the
 * player, then the loop waits the configured cooldown.
 */
using System.Collections;
using UnityEngine;
using Dorradex.Managers;

public class Anomaly21 : RoomHandicap
{
    private float damage;
    private float speed;
    private float cooldown;
    private int rocketId;

    [SerializeField] private GameObject rocketDS;

    protected override void Start()
    {
        base.Start();

        damage = challengeData[id].variables[0];
        speed = challengeData[id].variables[1];
        cooldown = challengeData[id].variables[2];

        DamageSource rocket = Instantiate(rocketDS, enemyRoot).GetComponent<DamageSource>();
        rocketId = poolManager.AddDamageSource(rocket.gameObject, 8, true);

        eventBus.Subscribe<OnWaveStarted>(OnWaveStarted);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnWaveStarted>(OnWaveStarted);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void OnWaveStarted(OnWaveStarted eventData)
    {
        // Only wave 0 starts the coroutine, so later waves do not stack more loops.
        if (eventData.CurrentWave == 0)
        {
            StartCoroutine(ShootRocket());
        }
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        // This is the only thing that ends the endless loop in ShootRocket.
        StopAllCoroutines();       
    }

    private IEnumerator ShootRocket()
    {
        yield return new WaitForSeconds(2);

        while (true)
        {
            ProjectileBehaviour projectile = poolManager.GetDamageSource(rocketId) as ProjectileBehaviour;
            projectile.gameObject.SetActive(true);

            // The normalized unit-circle point gives a random direction, and its x and y are
            // mapped onto the XZ plane.
            Vector3 circleDir = Random.insideUnitCircle.normalized;
            Vector3 spawnPos = player.transform.position + new Vector3(circleDir.x, 0, circleDir.y) * 20;
            // The height is fixed at 1 regardless of the player's height.
            spawnPos.y = 1;
            Vector3 spawnDir = (player.transform.position - spawnPos).normalized;

            projectile.Shoot(spawnPos, spawnDir, speed, damage, MutationFamily.None);
            projectile.SetInitialPierce(true);
            projectile.Follow(player,player.transform,false);

            yield return new WaitForSeconds(cooldown);
        }
    }
}
