/*
 * Each non-minion enemy death adds a pooled bomb to a ring around the player, up to a tier-scaled
 * cap, and SetBombsPosition spreads the ring's bombs over evenly spaced slots. When a bomb hits an
 * enemy, it is disabled, dropped from the ring and replaced by a pooled explosion at its spot.
 * rotationRoot is an instance of autoRotationRoot that LateUpdate keeps on the player's position.
 * The bomb template is created under rotationRoot, and slot offsets are written as local
 * positions. The bombs list holds the ring in slot order.
 */
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill19 : Skill
{
    //External variables
    private int damagePerc;
    private int maxBombs;
    private float rotateRadius;
    private float explosionRange;
    private int maxBombsInc;

    private int currMaxBombs;

    /// <summary>
    /// Ring members in slot order; index i takes slot i in SetBombsPosition.
    /// </summary>
    private List<DamageSource> bombs;

    private int bombId;
    private int explosionId;

    private Transform rotationRoot;

    [SerializeField]
    private GameObject bombAreaDS;
    [SerializeField]
    private GameObject explosionDS;
    [SerializeField]
    private GameObject autoRotationRoot;

    #region Base Methods
    /* *** Base Methods *** */

    private void Start()
    {
        bombs = new List<DamageSource>();

        //Init Variables
        damagePerc = (int)skillData.variables[0];
        maxBombs = (int)skillData.variables[1];
        rotateRadius = skillData.variables[2];
        explosionRange = skillData.variables[3];
        maxBombsInc = (int)skillData.variables[4];

        rotationRoot = Instantiate(autoRotationRoot, playerRoot).transform;

        var tempDS = Instantiate(bombAreaDS, rotationRoot).GetComponent<DamageSource>();
        // Bombs use a fixed hit size of 1.3, separate from explosionRange.
        tempDS.SetSize(1.3f);
        bombId = poolManager.AddDamageSource(tempDS.gameObject, maxBombs, true);

        tempDS = Instantiate(explosionDS, playerRoot).GetComponent<DamageSource>();
        tempDS.SetSize(explosionRange);
        explosionId = poolManager.AddDamageSource(tempDS.gameObject, maxBombs, true);

        //Subcribe events
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    //Set all bombs position
    private void SetBombsPosition()
    {
        // Slots are computed from the cap, not from the current count: a cap of 4 with 2 bombs
        // places them at 0 and 90 degrees, not at 0 and 180.
        float angle = 360f / currMaxBombs;

        //Set every damage source position to a slot
        for (int i = 0; i < bombs.Count; i++)
        {
            // Rotates the root's forward by angle * i around the up axis and scales it by
            // rotateRadius. Example: with an unrotated root, radius 3 and a slot at 90 degrees
            // give (3, 0, 0).
            Vector3 position = Quaternion.AngleAxis(angle * i, Vector3.up) * rotationRoot.transform.forward * rotateRadius;
            // Every bomb sits at a fixed height of 1.5.
            position.y = 1.5f;
            bombs[i].transform.localPosition = position;
        }
    }

    private void LateUpdate()
    {
        //Stay with player
        rotationRoot.position = player.GetPosition();
    }

    //Stop skill, destroy all bombs
    protected override void StopSkill()
    {
        base.StopSkill();
        poolManager.DisableDamageSource(bombId);
        // The list is cleared after the pool-wide disable, so the next deaths build the ring again
        // from slot 0.
        bombs.Clear();
    }
    #endregion Base Methods

    #region Private Methods
    /* *** Private Methods *** */

    //On enemy death, add another bomb
    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // At the cap, or on a minion's death, no bomb is added.
        if (bombs.Count >= currMaxBombs || eventData.Enemy.IsMinion()) { return; }

        //Get new bomb from pool
        var tempDS = poolManager.GetDamageSource(bombId);
        tempDS.gameObject.SetActive(true);
        // The new bomb goes to the end of the list, which is the next free slot.
        bombs.Add(tempDS);

        //Update bombs position
        SetBombsPosition();
    }

    //On enemy hit
    private void OnEnemyHit(OnEnemyHit eventData)
    {
        //If a bomb hit the enemy, explode it
        if (eventData.DamageSource.GetId() == bombId)
        {
            //Disable used bomb
            eventData.DamageSource.Disable();
            // The ring is not laid out again here; the remaining bombs keep their places until the
            // next OnEnemyDeath calls SetBombsPosition.
            bombs.Remove(eventData.DamageSource);

            AreaBehaviour area = (AreaBehaviour)poolManager.GetDamageSource(explosionId);
            area.gameObject.SetActive(true);
            // The explosion uses the bomb's x and z at a fixed height of 0.1.
            area.SetPosition(new Vector3(eventData.DamageSource.GetPosition().x, 0.1f, eventData.DamageSource.GetPosition().z));
            area.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
            area.ChangeEffect(skillObject.alteredState);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Example: maxBombs 3, maxBombsInc 1 and tier 3 give 5 slots, which is 72 degrees apart in
        // SetBombsPosition.
        currMaxBombs = maxBombs + (skillObject.tier - 1) * maxBombsInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        StopSkill();
        poolManager.RemoveDamageSource(bombId);
        poolManager.RemoveDamageSource(explosionId);
    }
    #endregion Private Methods

    #region Virtual Methods
    /* *** Virtual Methods *** */

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Unsubscribe events
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
    #endregion Virtual Methods
}
