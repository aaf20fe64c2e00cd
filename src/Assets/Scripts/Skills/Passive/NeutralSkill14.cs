/*
 * On each dash, launches a pooled boomerang from the player's particle root along the player's
 * facing, up to cap at once, and aims it at the first enemy FindCloseEnemies returns around it.
 * The boomerangs list tracks the live ones. OnEnemyDeath re-aims any boomerang whose followed
 * enemy died, and a coroutine for each boomerang removes and destroys it after currDuration. Speed
 * and lifetime grow with tier through UpdateSkillStackValues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill14 : Skill
{
    //External variables
    private int damagePerc;
    private float tickTime;
    private float duration;
    private float size;
    /// <summary>
    /// Passed to AddDamageSource and also used as the live limit in OnPlayerDash.
    /// </summary>
    private int cap;
    private float speed;
    private float speedInc;
    private float durationInc;

    private float currSpeed;
    private float currDuration;

    private int boomerangId;
    /// <summary>
    /// Live boomerangs, in launch order.
    /// </summary>
    private List<ProjectileBehaviour> boomerangs;

    [SerializeField]
    private GameObject spinningBoomerangDS;

    #region Base Methods
    /* *** Base Methods *** */

    private void Start()
    {
        //init Variables
        boomerangs = new List<ProjectileBehaviour>();
        damagePerc = (int)skillData.variables[0];
        tickTime = skillData.variables[1];
        duration = skillData.variables[2];
        size = skillData.variables[3];
        cap = (int)skillData.variables[4];
        speed = skillData.variables[5];
        speedInc = skillData.variables[6];
        durationInc = skillData.variables[7];

        DamageSource tempDS;
        tempDS = Instantiate(spinningBoomerangDS, playerRoot).GetComponent<DamageSource>();
        tempDS.SetTickTime(tickTime);
        tempDS.SetSize(size);
        boomerangId = poolManager.AddDamageSource(tempDS.gameObject, cap, true);

        //Subscribe Events
        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }
    #endregion Base Methods

    #region Private Methods
    /* *** Private Methods *** */

    //On player dash, spawn boomerang
    private void OnPlayerDash(OnPlayerDash eventData)
    {
        //If max boomerang exists, finishes method
        if(boomerangs.Count >= cap) { return; }

        ProjectileBehaviour boomerang = (ProjectileBehaviour)poolManager.GetDamageSource(boomerangId);
        boomerang.gameObject.SetActive(true);
        // Damage example: base attack 50 with damagePerc 20 gives 50 * 20 * 0.01 = 10. Speed comes
        // from currSpeed at launch time.
        boomerang.Shoot(player.GetParticlesRoot().position, player.transform.forward, currSpeed, player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage, false);
        boomerang.ChangeEffect(skillObject.alteredState);

        // Targeting uses the boomerang's own spawn position. When no enemy is found, Follow is
        // never called and the boomerang keeps only what Shoot set up.
        SetNewTarget(boomerang.GetPosition(), boomerang);

        boomerangs.Add(boomerang);

        StartCoroutine(RemoveActiveBoomerang(boomerang));
    }

    //On enemy death, boomerang changes target
    private void OnEnemyDeath(OnEnemyDeath eventData)
    {   
        // SetNewTarget only re-aims and never adds or removes entries, so the list does not change
        // during this loop.
        foreach (ProjectileBehaviour boomerang in boomerangs)
        {
            //If boomerang enemy is the same as event send, will change target
            if (eventData.Enemy == boomerang.GetFollowEntity())
            {
                SetNewTarget(boomerang.GetPosition(), boomerang);
            }
        }
    }

    //Set new target
    private void SetNewTarget(Vector3 position, ProjectileBehaviour proj)
    {
        // The search starts from the given position, so a re-aim picks an enemy near where the
        // boomerang is now, not near the player.
        List<EnemyBehaviour> closestEnemies = FindCloseEnemies(position, 50f);

        if (closestEnemies.Count > 0)
        {
            // The boomerang follows the enemy's hitbox closest to the search position rather than
            // the enemy's root.
            proj.Follow(closestEnemies[0], closestEnemies[0].GetClosestHitbox(position).transform, true);
        }
    }

    //Remove tracked boomerang
    private IEnumerator RemoveActiveBoomerang(ProjectileBehaviour boomerang)
    {
        //Delay time based on current boomerang duration
        yield return new WaitForSeconds(currDuration);
       
        // The boomerang is removed from the list before it is destroyed, which frees a slot for
        // the cap check in OnPlayerDash.
        boomerangs.Remove(boomerang);
        boomerang.Destroy();
    }

    public override void UpdateSkillStackValues()
    {
        // Example: speed 10, speedInc 2 and tier 2 give 12, and duration grows by durationInc per
        // tier in the same way.
        currSpeed = speed + (skillObject.tier - 1) * speedInc;
        currDuration = duration + (skillObject.tier - 1) * durationInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(boomerangId);
    }
    #endregion Private Methods

    #region Virtual Methods
    /* *** Virtual Methods *** */

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Unsubcribe Events
        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
    #endregion Virtual Methods
}
