/*
 * Corrupted skill that, on each player attack, fires a laser from the player toward the corrupted
 * eye. Start registers a laser prefab copy with the pool manager and subscribes to OnPlayerAttack.
 * The handler does nothing while the eye is inactive; otherwise it sets the damage of a pooled
 * laser and shoots it.
 */
using UnityEngine;
using Dorradex.Managers;

public class SpecimenSkill52 : Skill
{
    int damagePerc;
    
    Corrupted corrupted;

    int laserId;
    [SerializeField] GameObject laserDS;

    void Start()
    {
        damagePerc = (int)skillData.variables[0];
       
        DamageSource laserScript = Instantiate(laserDS, playerRoot).GetComponent<DamageSource>();
        laserId = poolManager.AddDamageSource(laserScript.gameObject, 2, true);

        corrupted = (Corrupted)player;
        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        if (!corrupted.GetCorruptedEye().gameObject.activeSelf)
        {
            return;
        }

        DamageSource laser = poolManager.GetDamageSource(laserId);
        laser.gameObject.SetActive(true);
        // Scales base attack damage, not deflect damage: base 20 at 75 percent gives 15.
        laser.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
        // The player-to-eye vector gives the direction, and its magnitude sets the laser length.
        // The beam starts from the particles root, not from the position used in this subtraction.
        Vector3 direction = corrupted.GetCorruptedEye().transform.position - player.GetPosition();
        ((LaserBehaviour)laser).ShootLaser(player.GetParticlesRoot().position, direction, direction.magnitude);

    }
}
