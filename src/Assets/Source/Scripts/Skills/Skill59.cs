/*
 * When a dash ends, enemy projectiles inside a tier-sized sphere around the player are disabled
 * and counted, and an absorb area appears there. After 0.3 s, a wave area appears at the same
 * spot. Its value is a percent of base max health times the count. bulletsAbsorbed is shared
 * between the dash handler and the coroutine, which resets it after use. Both areas come from
 * pools registered in Start and removed in RemoveAnyActiveRef.
 */
using System.Collections;
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill59 : Skill
{
    private int damagePerc;
    private float size;
    private float sizeInc;


    private float currSize;

    [SerializeField]
    private GameObject absorbDS;
    [SerializeField]
    private GameObject healthCircleWaveDS;

    private int bulletsAbsorbed;

    private int absorbId;
    private int waveId;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];
        sizeInc = skillData.variables[2];

        DamageSource absorbDamageSource = Instantiate(absorbDS, playerRoot).GetComponent<AreaBehaviour>();
        // The returned id is how later calls fetch an instance of this prefab from the pool.
        absorbId = poolManager.AddDamageSource(absorbDamageSource.gameObject, 3, true);

        absorbDamageSource = Instantiate(healthCircleWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        waveId = poolManager.AddDamageSource(absorbDamageSource.gameObject, 3, true);

        eventManager.Subscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }

    private void OnPlayerDashFinished(OnPlayerDashFinished eventData)
    {
        Vector3 position = player.GetParticlesRoot().position;

        // The shift turns the layer index into a mask, so only colliders on the "Damage Source"
        // layer within currSize are returned.
        Collider[] hits = Physics.OverlapSphere(position, currSize, 1 << LayerMask.NameToLayer("Damage Source"));

        foreach (var hit in hits)
        {
            ProjectileBehaviour projectile;

            // A hit is absorbed only if it is an enemy-fired projectile that is both deflectable
            // and absorbable.
            if (hit.TryGetComponent(out projectile) && projectile.GetDamageType() == DamageType.Projectile && projectile.IsDeflectable() && projectile.CanBeAbsorbed() && projectile.GetSource() == Source.Enemy)
            {
                projectile.Disable();
                bulletsAbsorbed++;

            }
        }

        DamageSource damageSource = poolManager.GetDamageSource(absorbId);
        damageSource.gameObject.SetActive(true);
        damageSource.SetPosition(position);
        damageSource.SetSize(currSize);

        // The wave is delayed through a coroutine, so it uses whatever count bulletsAbsorbed holds
        // when it fires.
        StartCoroutine(InvokeCircleWave(position));
    }
    private IEnumerator InvokeCircleWave(Vector3 position)
    {
        yield return new WaitForSeconds(0.3f);

        DamageSource damageSource = poolManager.GetDamageSource(waveId);
        damageSource.gameObject.SetActive(true);
        damageSource.SetPosition(position);
        damageSource.SetSize(currSize);
        // Max health 100, damagePerc 5 and 3 absorbed give 100 × 15 × 0.01 = 15. With none
        // absorbed, the wave still spawns with 0.
        damageSource.SetDamage((player.GetBaseMaxHealth() * (damagePerc * bulletsAbsorbed)) * 0.01f, MutationFamily.Support);
        damageSource.ChangeEffect(skillObject.alteredState);

        // Resetting the counter makes the next dash count from zero.
        bulletsAbsorbed = 0;
    }

    public override void UpdateSkillStackValues()
    {
        // The radius grows by sizeInc per tier above 1, and it is used for both the absorb check
        // and both areas.
        currSize = size + (skillObject.tier - 1) * sizeInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(absorbId);
        poolManager.RemoveDamageSource(waveId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }
}
