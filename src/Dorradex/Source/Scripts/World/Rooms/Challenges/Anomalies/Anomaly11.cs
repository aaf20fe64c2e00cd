/*
 * Puts an electroball one unit above each enemy spawn point, with its scale set to the range. Each
 * physics step it compares the player's distance to every ball. A ball in range gets a pooled
 * laser damage source drawn from the player to the ball; when the player leaves that range, the
 * laser is disabled. Damage and tick time are set once on the laser handed to the pool in Start.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class ElectroballsHandicap : RoomHandicap
{
    private float damage;
    private float tickTime;
    private float range;
    private int numBalls;
    private int laserId;

    private List<GameObject> balls;
    /// <summary>
    /// Runs parallel to balls: slot i holds the laser for ball i, or null while the player is out
    /// of that ball's range.
    /// </summary>
    private LaserBehaviour[] lasers;

    [SerializeField] private GameObject electroballPrefab;
    [SerializeField] private GameObject laserDS;

    protected override void Start()
    {
        base.Start();
        List<EnemySpawn> ballsPosition = WorldManager.Instance.GetWaveManager().GetEnemySpawns();
        damage = challengeData[id].variables[0];
        tickTime = challengeData[id].variables[1];
        range = challengeData[id].variables[2];
        numBalls = ballsPosition.Count;
        balls = new List<GameObject>();
        lasers = new LaserBehaviour[numBalls];

        DamageSource laser = Instantiate(laserDS, enemyRoot).GetComponent<DamageSource>();
        laser.SetDamage(damage, MutationFamily.None);
        laser.SetTickTime(tickTime);
        // The pool holds one laser per ball, so every ball can fire at the same time.
        laserId = poolManager.AddDamageSource(laser.gameObject, numBalls);

        for (int i = 0; i < numBalls; i++)
        {
            GameObject ball = Instantiate(electroballPrefab, enemyRoot);
            ball.transform.position = ballsPosition[i].transform.position + Vector3.up;
            ball.transform.localScale = Vector3.one * range;

            balls.Add(ball);
        }
    }

    private void FixedUpdate()
    {
        for (int i = 0; i < numBalls; i++)
        {           
            // The range test is inclusive, so a distance equal to range still counts as in range.
            if ((player.GetPosition() - balls[i].transform.position).magnitude <= range)
            {
                if (lasers[i] == null)
                {
                    LaserBehaviour laser = poolManager.GetDamageSource(laserId) as LaserBehaviour;
                    laser.gameObject.SetActive(true);
                    lasers[i] = laser; 
                }

                // Endpoints are refreshed every physics step so the beam tracks the player.
                lasers[i].SetPositions(player.GetParticlesRoot().position, balls[i].transform.position); 
            }
            else if (lasers[i] != null)
            {
                lasers[i].Disable();
                // Clearing the slot makes the next entry into range fetch a laser again.
                lasers[i] = null;
            }            
        }
    }
}
