/*
 * On each dash, fires pooled lasers from the player at the closest hitbox of nearby enemies, up to
 * a cap that grows with tier. Each laser deals a percentage of base attack damage and carries the
 * skill's altered state. Start registers the laser template with the pool and subscribes to
 * dashes, and OnPlayerDash does the rest.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill06 : Skill
{
    private int damagePerc, initCap, capInc, currCap, laserId;
    private float range;
    
    [SerializeField] private GameObject laserDS;
    private AudioEntity audioEntity;

    private void Start()
    {
        initCap = (int)skillData.variables[0];
        damagePerc = (int)skillData.variables[1];
        range = skillData.variables[2];
        capInc = (int)skillData.variables[3];

        DamageSource ds = Instantiate(laserDS, playerRoot).GetComponent<DamageSource>();
        laserId = poolManager.AddDamageSource(ds.gameObject, 5);
        // Taken from this same GameObject rather than assigned in the inspector.
        audioEntity = GetComponent<AudioEntity>();

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        Vector3 playerPos = player.GetPosition();
        List<EnemyBehaviour> closeEnemies = FindCloseEnemies(playerPos, range);

        // The sound plays once per dash, not once per laser.
        if (closeEnemies.Count > 0)
            audioEntity.Play("laserShoot", player.GetFirePoint().position);

        for (var i = 0; i < currCap && i < closeEnemies.Count; i++)
        {
            // The aim is measured from the player's position, while the laser starts one unit
            // higher; its length is the full distance to the hitbox.
            Vector3 dir = closeEnemies[i].GetClosestHitbox(playerPos).transform.position - playerPos;

            LaserBehaviour laser = (LaserBehaviour)poolManager.GetDamageSource(laserId);
            laser.gameObject.SetActive(true);
            // 30 base attack at damagePerc 50 gives 30 × 50 × 0.01 = 15 per laser.
            laser.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
            laser.ChangeEffect(skillObject.alteredState);
            laser.ShootLaser(playerPos + Vector3.up, dir.normalized, dir.magnitude);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // initCap 2, capInc 1 and tier 3 allow 2 + 2 × 1 = 4 lasers per dash.
        currCap = initCap + (skillObject.tier - 1) * capInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(laserId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
    }
}
