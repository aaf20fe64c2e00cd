/*
 * Owns a single area damage source under playerRoot, hidden at start. Each time the player takes
 * damage, the area is shown at the player's position, sized by tier and given damage scaled from
 * base max health. Its deflector trigger also destroys enemy projectiles that touch it, which
 * OnDamageSourceDeflectorCollide checks. The area is not pooled, so a new hit moves and resets the
 * same instance.
 */
using UnityEngine;

public class NeutralSkill18 : Skill
{
    //External variables
    private int damagePerc;
    private float initRange;
    private float rangeInc;

    private float currRange;

    /// <summary>
    /// One instance created in Start and destroyed in RemoveAnyActiveRef, outside the pool manager.
    /// </summary>
    private AreaBehaviour area;

    [SerializeField]
    private GameObject healthCircleWaveDS;

    #region Base Methods
    /* *** Base Methods *** */

    private void Start()
    {
        //Init Variables
        damagePerc = (int)skillData.variables[0];
        initRange = skillData.variables[1];
        rangeInc = skillData.variables[2];

        area = Instantiate(healthCircleWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        // The area is hidden until the first time the player is damaged.
        area.gameObject.SetActive(false);

        //Subscribe Events
        eventManager.Subscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
    #endregion Base Methods

    #region Private Methods
    /* *** Private Methods *** */

    //On player damage received, create area
    private void OnPlayerDamageReceived(OnPlayerDamageReceived eventData)
    {
        Vector3 pos = player.GetPosition();
        // The area is placed at a fixed height of 1.
        pos.y = 1;

        area.gameObject.SetActive(true);
        area.SetPosition(pos);
        area.SetSize(currRange);
        // Example: base max health 300 with damagePerc 10 gives 300 * 10 * 0.01 = 30.
        area.SetDamage(player.GetBaseMaxHealth() * damagePerc * 0.01f, MutationFamily.Support);
        area.ChangeEffect(skillObject.alteredState);
    }

    //On damage source deflector collide, destroy projectile
    protected virtual void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        var damageSource = eventData.DamageSource;
        // All three conditions must hold: only this skill's own trigger, only projectiles and only
        // enemy-sourced ones are destroyed, so player projectiles pass through.
        if (eventData.DeflectorCollider == area.GetDeflectorTrigger() &&
            damageSource.GetDamageType() == DamageType.Projectile &&
            damageSource.GetSource() == Source.Enemy)
        {
            ((ProjectileBehaviour)damageSource).Destroy();
            
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Example: initRange 4, rangeInc 1 and tier 3 give 6.
        currRange = initRange + (skillObject.tier - 1) * rangeInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        // The area is owned directly, so it is destroyed here instead of being removed from the
        // pool.
        Destroy(area.gameObject);
    }
    #endregion Private Methods

    #region Virtual Methods
    /* *** Virtual Methods *** */

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Unsubscribe Events
        eventManager.Unsubscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
    #endregion Virtual Methods
}
