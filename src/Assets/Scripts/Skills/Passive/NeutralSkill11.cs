/*
 * On each player dash, spawns an orb at the player's x and z, up to a tier-scaled cap, and starts
 * two coroutines for it. One coroutine draws a pooled laser from the player's particle root to the
 * orb every frame. The other destroys the orb after a fixed duration. The orbs list is the shared
 * state: OnPlayerDash checks and appends to it, RemoveOrb takes an orb out, and StopSkill destroys
 * and clears every entry. Each laser loop ends by itself once its orb is destroyed, and it then
 * disables its laser.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill11 : Skill
{
    //External variables
    private int damagePerc;
    private float tickTime;
    private float duration;
    private float laserMaxDist;
    private int maxOrbs;
    private int maxOrbsInc;

    /// <summary>
    /// Orb limit for the current tier, written only by UpdateSkillStackValues and read by the cap
    /// check in OnPlayerDash.
    /// </summary>
    private int currMaxOrbs;
    private int laserId;
    private List<GameObject> orbs;

    [SerializeField]
    private GameObject orbPrefab;
    [SerializeField]
    private GameObject laserDS;

    #region Base Methods
    /* *** Base Methods *** */

    private void Start()
    {
        //Init Variables
        damagePerc = (int)skillData.variables[0];
        tickTime = skillData.variables[1];
        duration = skillData.variables[2];
        laserMaxDist = skillData.variables[3];
        maxOrbs = (int)skillData.variables[4];
        maxOrbsInc = (int)skillData.variables[5];

        DamageSource tempDS;
        tempDS = Instantiate(laserDS, playerRoot).GetComponent<DamageSource>();
        tempDS.SetTickTime(tickTime);
        // The returned id is the handle CreateLaser uses to fetch lasers and StopSkill and
        // RemoveAnyActiveRef use to disable or drop them.
        laserId = poolManager.AddDamageSource(tempDS.gameObject, 5, true);

        orbs = new List<GameObject>();

        //Subscribe Events
        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
    }
    #endregion Base Methods

    #region Private Methods
    /* *** Private Methods *** */

    //On Player Dash
    private void OnPlayerDash(OnPlayerDash eventData)
    {
        // An exact equality check, so once the cap is reached further dashes do nothing until
        // RemoveOrb frees a slot.
        if(orbs.Count == currMaxOrbs) { return; }

        //Init orb
        GameObject orb = Instantiate(orbPrefab, playerRoot);
        // The orb sits at a fixed height of 1.5 regardless of the player's own y.
        orb.transform.position = new Vector3(player.GetPosition().x, 1.5f, player.GetPosition().z);
        orbs.Add(orb);

        //Launch coroutines
        StartCoroutine(CreateLaser(player.GetParticlesRoot(), orb.transform));
        StartCoroutine(RemoveOrb(orb));
    }

    //Create Laser
    private IEnumerator CreateLaser(Transform target, Transform orb)
    {
        LaserBehaviour laser = (LaserBehaviour)poolManager.GetDamageSource(laserId);

        // When the pool hands back nothing, the orb still exists and expires normally, but it has
        // no laser.
        if (laser != null)
        {
            laser.gameObject.SetActive(true);
            // Damage is a percentage of base attack: base attack 40 with damagePerc 25 gives 40 *
            // 25 * 0.01 = 10.
            laser.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
            laser.ChangeEffect(skillObject.alteredState);

            // A destroyed orb compares equal to null under Unity's overloaded operator, so this
            // loop ends after RemoveOrb or StopSkill destroys the orb.
            while (player.gameObject.activeInHierarchy && orb != null)
            {
                // Beyond laserMaxDist the beam is cleared rather than stretched, and it is drawn
                // again as soon as the player comes back within range.
                if(Vector3.Distance(target.position, orb.position) < laserMaxDist)
                {
                    laser.SetPositions(target.position, orb.position);
                }
                else
                {
                    laser.ResetPositions();
                }

                yield return null;
            }

            //Reset values
            laser.Disable();
        }
    }

    //Remove Orb
    private IEnumerator RemoveOrb(GameObject orb)
    {
        yield return new WaitForSeconds(duration);

        // The orb leaves the list before it is destroyed, which frees a slot for the cap check in
        // OnPlayerDash.
        orbs.Remove(orb);
        Destroy(orb);
    }

    //Stop skill
    protected override void StopSkill()
    {
        base.StopSkill();

        // Stops every laser loop and every pending removal timer, so orbs are destroyed only by
        // the loop below and lasers only by the pool-wide disable at the end.
        StopAllCoroutines();

        for (int i = 0; i < orbs.Count; i++)
        {
            Destroy(orbs[i]);
        }

        orbs.Clear();

        poolManager.DisableDamageSource(laserId);
    }

    public override void UpdateSkillStackValues()
    {
        // Example: maxOrbs 2, maxOrbsInc 1 and tier 3 give 2 + (3 - 1) * 1 = 4 orbs.
        currMaxOrbs = maxOrbs + (skillObject.tier - 1) * maxOrbsInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        // Orbs and lasers are stopped before the pool entry is removed.
        StopSkill();
        poolManager.RemoveDamageSource(laserId);
    }
    #endregion Private Methods

    #region Virtual Methods
    /* *** Virtual Methods *** */

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Unsubscribe Events
        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
    }
    #endregion Virtual Methods
}
