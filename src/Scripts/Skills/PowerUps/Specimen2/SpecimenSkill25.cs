/*
 * Replaces the gunslinger's attack with a wall burst while deflect is held. The serialized burst
 * area is moved under the player and disabled once at Start. Each attack during a held deflect
 * disables the attack's own damage source, turns the burst to match the protective wall and
 * activates it with deflect damage, and enemies hit by the burst are knocked along its forward
 * direction. The rate reduction added at Start is taken back in OnDestroy.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill25 : Skill
{
    [SerializeField] private AreaBehaviour wallBurstDS;

    private int damagePerc;
    private int rateRed;

    private Gunslinger gunslinger;
    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        rateRed = (int)skillData.variables[1];

        wallBurstDS.transform.parent = player.transform;
        // The burst is centred on the player horizontally, using its current world y as the local
        // y offset.
        wallBurstDS.transform.localPosition = new Vector3(0, wallBurstDS.transform.position.y, 0);
        wallBurstDS.Disable();

        gunslinger = (Gunslinger)player;
        gunslinger.AddRateReductionPerc(rateRed);

        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }


    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        if (gunslinger.IsHoldingDeflect())
        {
            eventData.DamageSource.Disable();
            wallBurstDS.transform.rotation = gunslinger.GetWall().protectiveWall.transform.rotation;
            // E.g. damagePerc 150 with base deflect damage 20 gives 30.
            wallBurstDS.SetDamage(damagePerc * player.GetBaseDeflectDamage() * 0.01f, MutationFamily.Deflect);
            wallBurstDS.gameObject.SetActive(true);
        }
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if(eventData.DamageSource == wallBurstDS)
        {
            // Knock strength is 2.0 along the burst's forward, which follows the wall rotation set
            // at the attack.
            eventData.Enemy.GetAlteredStates().ApplyKnock(
            eventData.DamageSource.transform.forward, 2.0f, false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        gunslinger.AddRateReductionPerc(-rateRed);
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
