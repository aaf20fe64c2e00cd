/*
 * On the first parry after each deflect, fires a fan of bone projectiles from the fire point at
 * alternating angles around the player's facing direction. OnPlayerDeflect clears alreadyDeflected
 * and OnPlayerParry sets it, so at most one fan goes out per deflect. The fan size grows with tier
 * through UpdateSkillStackValues, and bones come from a pool registered in Start.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill37 : Skill
{
    // Static values
    private int damagePerc;
    private float speed;
    private float angle;
    private int numLines;
    private int numLinesInc;

    // Dynamic values
    private int currNumLines;

    // Variables
    [SerializeField] private GameObject boneClawDS;

    private int boneId;
    private bool alreadyDeflected;

    protected void Start()
    {
        // Loads data from the SO
        damagePerc = (int)skillData.variables[0];
        speed = skillData.variables[1];
        angle = skillData.variables[2];
        numLines = (int)skillData.variables[3];
        numLinesInc = (int)skillData.variables[4];

        DamageSource boneClaw = Instantiate(boneClawDS, playerRoot).GetComponent<DamageSource>();
        boneId = poolManager.AddDamageSource(boneClaw.gameObject, 5, true);

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // The loop alternates sides and widens the angle after each pair: angle 15 with five lines
        // shoots 15, -15, 30, -30, 45, with none straight ahead.
        int direction = 1;
        float angleToShoot = angle;

        if (!alreadyDeflected)
        {
            for(int i = 0; i < currNumLines; i++)
            {
                ShootBone(angleToShoot * direction);
                direction *= -1;

                if(i % 2 != 0)
                {
                    angleToShoot += angle;
                }
            }
            alreadyDeflected = true;
        }
    }

    private void ShootBone(float angle)
    {
        DamageSource ds = poolManager.GetDamageSource(boneId);

        if (ds != null)
        {
            ds.gameObject.SetActive(true);

            // The angle rotates the player's facing direction around the world up axis, so
            // positive and negative values mirror each other.
            Vector3 direction = Quaternion.AngleAxis(angle, Vector3.up) * player.GetRotationRoot().forward;

            ProjectileBehaviour bone = (ProjectileBehaviour)ds;
            Vector3 aux = player.GetFirePoint().position;
            // The spawn point is flattened to ground height so every line starts level.
            aux.y = 0;

            // Damage is damagePerc percent of base deflect damage for each line.
            bone.Shoot(aux, direction, speed, player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect, true);
            bone.ChangeEffect(skillObject.alteredState);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Line count grows linearly with tier: 2 lines plus two increments of 2 gives 6 at tier 3.
        currNumLines = numLines + (skillObject.tier - 1) * numLinesInc;
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
    }


    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(boneId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
