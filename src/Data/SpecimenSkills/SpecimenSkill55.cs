/*
 * Skill that adds a pair of crystal shards to each player attack, fanned out on both sides of the
 * attack's direction. Start gives a shard prefab copy a 0.35 lifetime and 0.7 size, registers it
 * with the pool manager and subscribes to OnPlayerAttack. ShootCrystalShard rotates the attack
 * direction about the vertical axis and fires a pooled shard from the fire point at ground level.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill55 : Skill
{
    int damagePerc;
    float speed;
    float angle;

    int shardsId;

    [SerializeField] GameObject crystalShardDS;

    void Start()
    {
        damagePerc = (int)skillData.variables[0];
        speed = skillData.variables[1];
        angle = skillData.variables[2];

        DamageSource shardScript = Instantiate(crystalShardDS, playerRoot).GetComponent<DamageSource>();
        shardScript.SetLifeTime(0.35f);
        shardScript.SetSize(0.7f);
        shardsId = poolManager.AddDamageSource(shardScript.gameObject , 6, true);

        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        // The sign flips after each shot, so with angle 15 the two shots go at +15 then -15
        // degrees from the attack direction.
        int direction = 1;
        float ang = angle;
        for (int i = 0; i < 2; i++)
        {
            ShootCrystalShard(ang * direction, eventData.DamageSource.GetDirection());
            direction *= -1;
            if (i % 2 != 0)
            {
                ang += angle;
            }
        }
    }

    private void ShootCrystalShard(float angle, Vector3 refDirection)
    {
        DamageSource crystalShard = poolManager.GetDamageSource(shardsId);
        // When the pool returns null, that shard is skipped.
        if (crystalShard != null)
        {

            crystalShard.gameObject.SetActive(true);
            // Rotating about world up keeps the spread horizontal.
            Vector3 direction = Quaternion.AngleAxis(angle, Vector3.up) * refDirection;
            ProjectileBehaviour shard = ((ProjectileBehaviour)crystalShard);

            Vector3 position = player.GetFirePoint().position;
            // The fire point is flattened to y = 0, so shards travel at ground height.
            position.y = 0;
            // Base attack 20 at damagePerc 50 gives each shard 10.
            shard.Shoot(position, direction, speed, player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage, true);
        }



    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
    }

}
