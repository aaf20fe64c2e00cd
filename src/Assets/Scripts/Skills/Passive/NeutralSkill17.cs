/*
 * Runs a self-rescheduling timer that spawns bomb projectiles on floor points around the player,
 * at most maxBombs at once, and turns each destroyed bomb into a pooled explosion at ground level.
 * StartSkill cancels any pending Invoke and schedules SpawnOrb, and SpawnOrb calls StartSkill
 * again, which forms the loop that StopSkill's CancelInvoke breaks. currBombs counts live bombs:
 * it rises on spawn and falls in OnProjectileDestroy for projectiles carrying the bomb pool id. A
 * bomb the player parries has its source switched to the player.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill17 : Skill
{
    //External variables
    private int damagePerc;
    private float spawnRange;
    private float explosionRange;
    private float rate;
    private float rateOffset;
    private int maxBombs;
    private float bombDuration;
    private float spawnTimeReduct;

    /// <summary>
    /// Seconds taken off every spawn delay; 0 at tier 1.
    /// </summary>
    private float currReduction;
    /// <summary>
    /// Live bomb count, compared with maxBombs in SpawnOrb.
    /// </summary>
    private int currBombs;
    private int bombId;
    private int areaId;

    [SerializeField]
    private GameObject bombDS;
    [SerializeField]
    private GameObject explosionDS;

    #region Base Methods
    /* *** Base Methods *** */

    private void Start()
    {
        //Init Variables
        damagePerc = (int)skillData.variables[0];
        spawnRange = skillData.variables[1];
        explosionRange = skillData.variables[2];
        rate = skillData.variables[3];
        rateOffset = skillData.variables[4];
        maxBombs = (int)skillData.variables[5];
        bombDuration = skillData.variables[6];
        spawnTimeReduct = skillData.variables[7];

        DamageSource tempDS;

        tempDS = Instantiate(bombDS, playerRoot).GetComponent<DamageSource>();
        tempDS.SetLifeTime(bombDuration);
        bombId = poolManager.AddDamageSource(tempDS.gameObject, maxBombs, true);

        tempDS = Instantiate(explosionDS, playerRoot).GetComponent<DamageSource>();
        tempDS.SetSize(explosionRange);

        areaId = poolManager.AddDamageSource(tempDS.gameObject, maxBombs, true);

        // Start is the only place the loop is begun from outside; every later StartSkill call
        // comes from SpawnOrb.
        StartSkill();

        //Subscribe Events
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
    }

    //Start Skill
    protected override void StartSkill()
    {
        base.StartSkill();

        // Cancelling first keeps at most one SpawnOrb pending, so repeated StartSkill calls cannot
        // stack up timers.
        CancelInvoke();
        // The call is made by method name, so renaming SpawnOrb breaks the loop. Example: rate 5,
        // rateOffset 1 and currReduction 1.5 give a delay between 2.5 and 4.5 seconds.
        Invoke("SpawnOrb", rate + Random.Range(-rateOffset, rateOffset) - currReduction);
    }

    //Stop Skill
    protected override void StopSkill()
    {
        base.StopSkill();

        CancelInvoke();

        poolManager.DisableDamageSource(bombId);
    }
    #endregion Base Methods

    #region Private Methods
    /* *** Private Methods *** */

    //Spawn Orb
    private void SpawnOrb()
    {
        // When the limit is reached, no bomb is spawned, but the loop still reschedules below.
        if(currBombs < maxBombs)
        {
            Vector3 pos = WorldManager.Instance.GetFloorPoint(player.GetPosition(), spawnRange, true, true);
            // The bomb is placed at a fixed height of 1 over the chosen floor point.
            pos.y = 1f;
            ProjectileBehaviour proj = (ProjectileBehaviour)poolManager.GetDamageSource(bombId);
            proj.gameObject.SetActive(true);
            proj.SetPosition(pos);

            currBombs++;
        }

        // Rescheduling happens every call, full or not.
        StartSkill();
    }

    //Spawn Area
    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        // Only projectiles from this skill's bomb pool produce an explosion.
        if (eventData.Projectile.GetId() != bombId) { return; }

        AreaBehaviour area = (AreaBehaviour)poolManager.GetDamageSource(areaId);
        area.gameObject.SetActive(true);
        Vector3 pos = eventData.Projectile.GetPosition();
        // The explosion is flattened to ground level wherever the bomb was when it was destroyed.
        pos.y = 0;
        area.SetPosition(pos);
        area.SetDamage(player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect);
        area.ChangeEffect(skillObject.alteredState);
        // Freeing the count here is what lets SpawnOrb place another bomb.
        currBombs--;
    }

    //On player parry, set damage source to player
    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetId() == bombId)
        {
            // Only the source changes and the id stays the same, so a parried bomb still explodes
            // through OnProjectileDestroy.
            eventData.DamageSource.ChangeSource(Source.Player);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Example: tier 3 with spawnTimeReduct 0.5 removes 1 second from every delay.
        currReduction = (skillObject.tier - 1) * spawnTimeReduct;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopSkill();
        poolManager.RemoveDamageSource(areaId);
        poolManager.RemoveDamageSource(bombId);
    }
    #endregion Private Methods

    #region Virtual Methods
    /* *** Virtual Methods *** */

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Unsubcribe Events
        eventManager.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
    #endregion Virtual Methods
}
