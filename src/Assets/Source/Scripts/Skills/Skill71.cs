/*
 * An assault bot attached to the player fires a laser every rate seconds at the first enemy found
 * within range. The countdown runs in FixedUpdate. The timer resets only after a shot, so with no
 * enemy in range it checks again on every fixed step until one appears. Each shot turns the bot
 * toward the target, plays a sound, fires the laser and sets its damage.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill71 : Skill
{
    [SerializeField]
    private AudioEntity audioEntity;

    private int damagePerc;
    private float rate;
    private float range;
    private int damagePercInc;


    private int currDamagePerc;
    private GameObject bot;

    [SerializeField]
    private GameObject assaultBot;
    [SerializeField]
    private GameObject laserDS;

    private LaserBehaviour laser;

    private float timer;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        rate = skillData.variables[1];
        range = skillData.variables[2];
        damagePercInc = (int)skillData.variables[3];

        // Starting at rate makes the first shot wait a full interval.
        timer = rate;

        bot = Instantiate(assaultBot, player.transform);

        laser = Instantiate(laserDS, playerRoot).GetComponent<LaserBehaviour>();
        laser.Disable();
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step length.
        if ((timer -= Time.deltaTime) < 0)
        {
            var closeEnemies = FindCloseEnemies(player.GetPosition(), range);

            if (closeEnemies.Count > 0)
            {
                bot.transform.LookAt(closeEnemies[0].GetPosition());
                // Only the yaw is kept, so the bot turns without tilting.
                bot.transform.rotation = Quaternion.Euler(0, bot.transform.eulerAngles.y, 0);

                audioEntity.Play("laserShoot", bot.transform.position);

                laser.gameObject.SetActive(true);
                // The laser aims one unit above the enemy hitbox closest to the player.
                Vector3 direction = closeEnemies[0].GetClosestHitbox(player.GetPosition()).transform.position + Vector3.up - bot.transform.position;
                // The laser length equals the distance, so it ends at the target point.
                laser.ShootLaser(bot.transform.position, direction, direction.magnitude);
                // Base attack 30 and currDamagePerc 40 give 12 damage per shot.
                laser.SetDamage(player.GetBaseAttackDamage() * currDamagePerc * 0.01f, MutationFamily.Damage);
                laser.ChangeEffect(skillObject.alteredState);

                timer = rate;
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        Destroy(bot);
        Destroy(laser);
    }
}
