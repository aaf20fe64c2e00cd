/*
 * Runs one placed turret. Each physics step it asks the wave manager for enemies within range.
 * While any are found, it counts down the fire rate and shoots the first one listed with a bullet
 * from its own pool. It reads stats and damage from the active Gunslinger. It switches itself off
 * after its active time, which Init schedules when the turret is placed.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class GunslingerTurret : MonoBehaviour
{
    #region References

    private IEventBus eventBus;

    #endregion

    [SerializeField] private Transform firePoint;
    [SerializeField] private GameObject gunslingerDS;
    [SerializeField] private Transform rotationRoot;
    [SerializeField] private ParticleSystem gunShootPS;
    private int bulletId;
    private float rateTimer;
    private Vector3 targetDir;
    private Gunslinger gunslinger;
    private TurretStats stats;

    private int activeTimeIncrement;

    #region  Monobehaviour's Methods

    private void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        // The active player is cast to Gunslinger, so a turret must only be created while that
        // character is active.
        gunslinger = (Gunslinger) RunManager.Instance.GetActivePlayer();
        targetDir = new Vector3(1, 0, 0);
        stats = gunslinger.GetTurretStats();

        ProjectileBehaviour bullet = Instantiate(gunslingerDS, RunManager.Instance.GetPlayerRoot()).GetComponent<ProjectileBehaviour>();
        // Each turret registers its own piercing bullet pool with a stack of 10 and keeps the id.
        RunManager.Instance.GetPoolManager().AddDamageSource(bullet.gameObject, stackAmount: 10, pierce: true);
        bulletId = bullet.GetId();
    }

    private void FixedUpdate()
    {
        List<EnemyBehaviour> enemyList = WorldManager.Instance.GetWaveManager().GetClosestEnemies(transform.position, stats.range);

        // With no enemy in range the timer stays full, so the first shot comes a full rate after
        // an enemy enters: with rate 0.5 that is 0.5 s.
        if (enemyList.Count > 0)
        {
            rateTimer -= Time.fixedDeltaTime;
            if (rateTimer < 0)
            {
                Shoot(enemyList[0].transform.position);
                ResetShootCooldown();
            }
        }
        else ResetShootCooldown();

        RotateTurret();
    }

    #endregion

    #region Turret Methods
    public void Init()
    {
        ResetShootCooldown();
        // DisableTurret is invoked by name after GetCurrentActiveTime seconds.
        Invoke("DisableTurret", GetCurrentActiveTime());

        eventBus.Publish<OnGunslingerTurretSpawn>(new OnGunslingerTurretSpawn(this));
    }

    private void RotateTurret()
    {
        Quaternion targetRotation = Quaternion.LookRotation(targetDir);
        // Clearing the x and z components keeps only the turn about the vertical axis, and the 0.5
        // factor moves halfway toward it each step.
        targetRotation.x = 0;
        targetRotation.z = 0;
        rotationRoot.rotation = Quaternion.Lerp(rotationRoot.rotation, targetRotation, 0.5f);
    }

    public void DisableTurret()
    {
        gameObject.SetActive(false);
    }
    #endregion

    #region Weapon Methods

    private void Shoot(Vector3 target)
    {
        // AUTOAIM
        targetDir = target - firePoint.position;

        DamageSource gunBullet = RunManager.Instance.GetPoolManager().GetDamageSource(bulletId);
        if (gunBullet != null)
        {
            gunBullet.gameObject.SetActive(true);
            (gunBullet as ProjectileBehaviour).Shoot(firePoint.position, targetDir, stats.bulletSpeed, GetTurretDamage(), MutationFamily.Damage, true);

            gunShootPS.Play();
        }
    }

    private void ResetShootCooldown()
    {
        rateTimer = stats.rate;
    }

    /// <summary>
    /// Lets other code tell this turret's bullets apart by pool id.
    /// </summary>
    public bool IsDamageSourceFromTurret(int newId) { return newId == bulletId; }

    private float GetTurretDamage() { return gunslinger.GetBaseAttackDamage() * stats.damagePerc * 0.01f; }

    /// <summary>
    /// Active time grows by activeTimeIncrement percent: 10 s with 50 gives 15 s.
    /// </summary>
    public float GetCurrentActiveTime() { return stats.activeTime + (stats.activeTime * (activeTimeIncrement * 0.01f)); }

    public void IncreaseActiveTime(int perc) { activeTimeIncrement += perc; }
    #endregion
}
