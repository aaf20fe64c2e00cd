/*
 * A deflect bot attached to the player carries a trigger scaled by range. When an enemy projectile
 * enters this trigger and the chance roll passes, the bot faces it, plays a sound and fires a
 * laser to it. The projectile becomes the player's and is shot toward the first enemy within 20
 * units of it, or straight back along its path if there is none. Its damage becomes a percent of
 * base deflect damage only when it is modifiable by deflect.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill72 : Skill
{
    [SerializeField]
    private AudioEntity audioEntity;

    private int damagePerc;
    private int chance;
    private float range;
    private int chanceInc;


    private int currChance;
    private AreaBehaviour bot;
    private LaserBehaviour laser;

    private Collider deflector;

    [SerializeField]
    private GameObject deflectBotDS;
    [SerializeField]
    private GameObject laserDS;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        chance = (int)skillData.variables[1];
        range = skillData.variables[2];
        chanceInc = (int)skillData.variables[3];

        bot = Instantiate(deflectBotDS, player.transform).GetComponent<AreaBehaviour>();
        laser = Instantiate(laserDS, playerRoot).GetComponent<LaserBehaviour>();
        laser.Disable();

        // Vector3.right × range gives a scale of (range, 0, 0).
        bot.GetDeflectorTrigger().gameObject.transform.localScale = Vector3.right * range;
        deflector = bot.GetDeflectorTrigger();

        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        Destroy(bot.gameObject);
        Destroy(laser.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Matching against this bot's own trigger filters out events from every other deflector.
        if (eventData.DeflectorCollider == deflector && 
            eventData.DamageSource.GetDamageType() == DamageType.Projectile && 
            eventData.DamageSource.GetSource() == Source.Enemy && 
            Random.Range(0, 100) < currChance)
        {
            ProjectileBehaviour pb = (ProjectileBehaviour)eventData.DamageSource;

            bot.transform.LookAt(eventData.DamageSource.GetPosition());

            audioEntity.Play("deflectBot", bot.transform.position);

            laser.gameObject.SetActive(true);
            Vector3 direction = eventData.DamageSource.GetPosition() - bot.transform.position;
            laser.ShootLaser(bot.transform.position, direction, direction.magnitude);

            var nearEnemies = FindCloseEnemies(pb.GetPosition(), 20);
            Vector3 directionToEnemy;

            if (nearEnemies.Count <= 0)
            {
                // With no enemy nearby, the projectile is reversed along its current direction.
                directionToEnemy = -pb.GetDirection();
            }
            else
            {
                directionToEnemy = (nearEnemies[0].transform.position - pb.transform.position).normalized;
            }

            // Zeroing y keeps the return shot horizontal.
            directionToEnemy.y = 0;

            // Base deflect 50 and damagePerc 60 give 30. A projectile that can't be modified keeps
            // GetDamage(true).
            float newDamage = pb.IsModifiableByDeflect() ? player.GetBaseDeflectDamage() * damagePerc * 0.01f : pb.GetDamage(true);
            // The source is switched before Shoot, so the re-fired projectile counts as the
            // player's.
            pb.ChangeSource(Source.Player);
            pb.Shoot(pb.GetPosition(), directionToEnemy, player.GetCurrentDeflectBulletSpeed(), newDamage, MutationFamily.Deflect, true);
            pb.ChangeEffect(skillObject.alteredState);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // chance 20, chanceInc 10 and tier 3 give 40, which is compared against a roll of 0–99.
        currChance = chance + (skillObject.tier - 1) * chanceInc;
    }
}
