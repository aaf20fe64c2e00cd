/*
 * Gives each hit from the slasher's radial slash a chance to spawn a pooled radial slash centred
 * on the struck enemy. Start reads the damage percentage, size and chance, registers a pool of
 * five slash areas and subscribes to enemy hits.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill15 : Skill
{
    [SerializeField] private AreaBehaviour radialSlashDS;

    private int damagePerc;
    private float size;
    private int chance;

    private int radialSlashId;
    private Slasher slasher;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];
        chance = (int)skillData.variables[2];

        slasher = (Slasher)player;

        AreaBehaviour inst = Instantiate(radialSlashDS, playerRoot);
        radialSlashId = poolManager.AddDamageSource(inst.gameObject, 5, true);

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Random.Range with int bounds excludes 100 and yields 0 to 99, so chance 25 passes for 25
        // of the 100 values; 0 never triggers and 100 or more always does.
        if(Random.Range(0, 100) < chance &&
        eventData.DamageSource == slasher.GetRadialSlash())
        {
            DamageSource ds = poolManager.GetDamageSource(radialSlashId);
            ds.gameObject.SetActive(true);
            // The slash is raised one unit above the enemy's position.
            ds.SetPosition(eventData.Enemy.GetPosition() + Vector3.up);
            ds.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
            ds.SetSize(size);
        }
    }
}
