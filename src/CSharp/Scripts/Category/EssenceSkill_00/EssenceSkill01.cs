/*
 * Fires a ring of bone projectiles around the player from a damage source pool filled at start.
 * Each use spaces the tier-scaled number of lines evenly over 360 degrees, starting from the
 * rotation root's forward. One pooled projectile is shot along each direction.
 */
using UnityEngine;

public class EssenceSkill01 : Skill
{
    int damagePerc;
    int numLines;
    float speed;
    int numLinesInc;

    int currNumLines;

    int boneId;

    [SerializeField]
    GameObject boneClawDS;

    void Start()
    {
        //initialization of values, skillactive and skillpassive (we have the index in skillObj)
        damagePerc = (int)skillData.variables[0];
        numLines = (int)skillData.variables[1];
        speed = skillData.variables[2];
        numLinesInc = (int)skillData.variables[3];

        var boneObj = Instantiate(boneClawDS, playerRoot).GetComponent<DamageSource>();
        boneObj.SetSize(1.3f);
        // The pool is created with numLines entries. Its id is kept for fetching projectiles and
        // for clearing the pool on removal.
        boneId = poolManager.AddDamageSource(boneObj.gameObject, numLines, true);
    }


    protected override void UseEssence()
    {
        base.UseEssence();

        // With 4 lines, the directions are turned by 0, 90, 180 and 270 degrees.
        float angle = 360f/currNumLines;

        Vector3 startingDir = player.GetRotationRoot().forward;
        for (int i = 0; i < currNumLines; i++)
        {
            ShootBone(startingDir, i * angle);
        }
    }

    void ShootBone(Vector3 direction, float angle)
    {
        var b = poolManager.GetDamageSource(boneId);
        // When the pool returns no projectile, that line is skipped.
        if(b != null)
        {
            b.gameObject.SetActive(true);

            direction = Quaternion.AngleAxis(angle, Vector3.up)*direction;

            Vector3 firepoint = player.GetFirePoint().position;
            // Zeroing the height launches from ground level rather than from the fire point's
            // height.
            firepoint.y = 0;

            var proj = (ProjectileBehaviour)b;
            // Damage is the base attack damage scaled by damagePerc percent, sent under the damage
            // family.
            proj.Shoot(firepoint, direction, speed, player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage, true);
            proj.SetAdditionalMovementCenter(player.GetPosition());
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 fires numLines lines. Each further tier adds numLinesInc, so 4 lines with an
        // increase of 2 gives 8 at tier 3.
        currNumLines = numLines + (skillObject.tier - 1) * numLinesInc;

    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(boneId);
    }
}
