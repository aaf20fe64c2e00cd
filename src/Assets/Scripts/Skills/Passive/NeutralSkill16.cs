/*
 * Adds up damage from the player's main-weapon hits. Each time the total reaches the run's
 * damageToChance threshold, it rolls currChance out of 100 and, on success, places a pooled
 * explosion at the hit enemy's last hit position. The counter resets after every roll, whether it
 * succeeds or fails.
 */
using UnityEngine;

public class NeutralSkill16 : Skill
{
    //External variables
    private int damagePerc;
    private float range;
    private int initChance;
    private int chanceInc;

    //Class variables
    private int currChance;
    private int areaId;

    /// <summary>
    /// Damage gathered since the last roll; it carries over across hits and across different
    /// enemies.
    /// </summary>
    private float damageCounter;

    [SerializeField]
    private GameObject explosionDS;

    #region Base Methods
    /* *** Base Methods *** */

    private void Start()
    {
        //Init Variables
        damagePerc = (int)skillData.variables[0];
        range = skillData.variables[1];
        initChance = (int)skillData.variables[2];
        chanceInc = (int)skillData.variables[3];

        var tempDS = Instantiate(explosionDS, playerRoot).GetComponent<DamageSource>();
        tempDS.SetSize(range);
        areaId = poolManager.AddDamageSource(tempDS.gameObject, 5, true);

        //Subscribe Events
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }
    #endregion Base Methods

    #region Private Methods
    /* *** Private Methods *** */

    //On enemy hit, will start to count damage and check chance to spawn area
    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Hits from any source other than a main weapon neither add to the counter nor roll.
        if (player.GetMainWeapons().Contains(eventData.DamageSource) == false) { return; }

        damageCounter += eventData.DamageSource.GetDamage(false);
        // Example: threshold 100 and hits of 40 give totals of 40, 80 and 120, so the third hit
        // rolls and the extra 20 is discarded by the reset.
        if(damageCounter >= generalLibrary.run.damageToChance)
        {
            // With currChance 25, the values 0 to 24 succeed, so 25 of 100 rolls spawn an area.
            if(UnityEngine.Random.Range(0, 100) < currChance)
            {
                AreaBehaviour area = (AreaBehaviour)poolManager.GetDamageSource(areaId);
                area.gameObject.SetActive(true);
                area.SetPosition(eventData.Enemy.GetLastHitPosition(false));
                // Example: base attack 40 with damagePerc 150 gives 40 * 150 * 0.01 = 60.
                area.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
                area.ChangeEffect(skillObject.alteredState);
            }
            damageCounter = 0;
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Example: initChance 20, chanceInc 5 and tier 3 give 20 + 2 * 5 = 30.
        currChance = initChance + (skillObject.tier - 1) * chanceInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(areaId);
    }
    #endregion Private Methods

    #region Virtual Methods
    /* *** Virtual Methods *** */

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Unsubscribe Events
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
    #endregion Virtual Methods
}
