/*
 * Arms a bone projectile when a dash leaves the player with no charges, then fires it on the next
 * attack toward the player's target. The canShootBones flag links the two events: the dash sets it
 * and the attack consumes it, whether or not the pool returns a projectile. Bones come from a pool
 * registered in Start and removed in RemoveAnyActiveRef.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill36 : Skill
{
    // Static values
    private int damagePerc;
    private float speed;
    private float damagePercInc;

    // Dynamic values
    private float currDamagePerc;

    // Variables
    [SerializeField] private GameObject fallingLineBonesDS;

    private int boneId;
    private bool canShootBones;

    protected void Start()
    {
        // Loads data from the SO
        damagePerc = (int)skillData.variables[0];
        speed = skillData.variables[1];
        damagePercInc = (int)skillData.variables[2];

        DamageSource bone = Instantiate(fallingLineBonesDS, playerRoot).GetComponent<DamageSource>();
        boneId = poolManager.AddDamageSource(bone.gameObject, 3, true);

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        if (player.GetDashStats().currCharges == 0)
        {
            canShootBones = true;
        }
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        if(canShootBones)
        {
            // The pool can return null; this attack then fires nothing, yet the flag is still
            // cleared below.
            DamageSource ds = poolManager.GetDamageSource(boneId);

            if (ds != null)
            {
                ds.gameObject.SetActive(true);

                ProjectileBehaviour bone = (ProjectileBehaviour)ds;
                Vector3 targetDirection = player.GetTarget() - player.GetFirePoint().position;

                // We set y to 0 because we don't wanna aim bullets up or down as we do for attacking
                targetDirection.y = 0;

                // The spawn point sits one unit behind the fire point along the rotation root's
                // forward axis.
                Vector3 pos = player.GetFirePoint().position - player.GetRotationRoot().forward;

                // Damage is currDamagePerc percent of base attack damage, and the bone travels at
                // the fixed speed from the data.
                bone.Shoot(pos, targetDirection, speed, player.GetBaseAttackDamage() * currDamagePerc * 0.01f, MutationFamily.Damage, true);
                bone.ChangeEffect(skillObject.alteredState);
            }

            // One dash that empties the charges yields at most one bone.
            canShootBones = false;
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Damage percent grows linearly with tier: 50 plus two increments of 10 gives 70 at tier
        // 3.
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(boneId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
    }
}
