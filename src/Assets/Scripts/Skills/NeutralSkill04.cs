/*
 * Stores charges from parried projectiles, shows them as orbiting particles, and spends them all
 * on the next dash to fire bullets at nearby enemies. OnPlayerParry adds one charge per projectile
 * parry, up to maxCharges. OnPlayerDash fires one pooled bullet per enemy in range, up to the
 * tier-scaled target count; bullet damage grows with the charges held, and the charges are then
 * emptied. Charges change only through SetCurrCharges, which keeps the orbit effect's particle cap
 * equal to the charge count.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill04 : Skill
{
    private int maxCharges, numTargets, resetBonusCharges, numTargetsInc, currCharges, currNumTargets, projectileId;
    private float range;
    private int damagePerc;
    private ParticleSystem bulletOrbitPS;
    
    [SerializeField] private GameObject bulletExplosionFX, bulletOrbitFX, bulletDS;
    [SerializeField] private AudioEntity audioEntity;

    private void Start()
    {
        maxCharges = (int)skillData.variables[0];
        range = skillData.variables[1];
        damagePerc = (int)skillData.variables[2];
        numTargets = (int)skillData.variables[3];
        resetBonusCharges = (int)skillData.variables[4];
        numTargetsInc = (int)skillData.variables[5];

        DamageSource proj = Instantiate(bulletDS, playerRoot).GetComponent<DamageSource>();
        proj.SetInitialSource(Source.Player);
        // The template is marked as player-sourced before registration, and bullets are later
        // taken from the pool by this id.
        projectileId = poolManager.AddDamageSource(proj.gameObject, 10);

        bulletOrbitPS = Instantiate(bulletOrbitFX, player.GetParticlesRoot()).GetComponent<ParticleSystem>();

        eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        List<EnemyBehaviour> closeEnemies = FindCloseEnemies(player.GetPosition(), range);

        // A dash with no enemy in range or no charges keeps whatever charges are stored.
        if (closeEnemies.Count <= 0 || currCharges == 0)
            return;

        Vector3 deflectPos = player.GetParticlesRoot().position;
        // Enemies are taken in the order FindCloseEnemies returns them, stopping at
        // currNumTargets.
        for (var i = 0; i < closeEnemies.Count && i < currNumTargets; i++)
        {
            Vector3 direction = (closeEnemies[i].GetPosition() - player.GetPosition()).normalized;

            ProjectileBehaviour bullet = (ProjectileBehaviour)poolManager.GetDamageSource(projectileId);
            bullet.gameObject.SetActive(true);
            bullet.ChangeEffect(skillObject.alteredState);
            // 3 charges at damagePerc 20 with 50 base deflect damage give 50 × (3 × 20) × 0.01 =
            // 30 per bullet.
            bullet.Shoot(deflectPos, direction, player.GetCurrentDeflectBulletSpeed(), 
                player.GetBaseDeflectDamage() * (currCharges * damagePerc) * 0.01f, MutationFamily.Deflect, true);
        }
        Instantiate(bulletExplosionFX, deflectPos, Quaternion.identity);
        audioEntity.Play("bulletWave", player.GetPosition());

        SetCurrCharges(0);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Checked before the type test, so at the cap no parry adds a charge.
        if (currCharges >= maxCharges)
            return;

        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            SetCurrCharges(currCharges + 1);
        }
    }

    protected override void StopSkill()
    {
        base.StopSkill();

        SetCurrCharges(0);
    }

    private void SetCurrCharges(int num)
    {
        currCharges = num;
        var main = bulletOrbitPS.main;
        // Limits the orbit effect to at most one particle per stored charge.
        main.maxParticles = currCharges;

        // At zero, Clear also removes particles still showing from earlier charges.
        if (currCharges == 0)
            bulletOrbitPS.Clear();
    }

    public override void UpdateSkillStackValues()
    {
        // numTargets 2, numTargetsInc 1 and tier 3 allow 4 bullets per dash.
        currNumTargets = numTargets + (skillObject.tier - 1) * numTargetsInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        // Resets the charges while bulletOrbitPS still exists, because SetCurrCharges uses it.
        StopSkill();
        poolManager.RemoveDamageSource(projectileId);
        Destroy(bulletOrbitPS.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
    }
}
