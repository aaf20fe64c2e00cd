/*
 * Lightfist skill that sets off a deflect-damage area wherever a knocked enemy collides. Start
 * sizes a copy of the wave prefab under playerRoot, registers it with the pool manager and keeps
 * the returned areaId. Each collision event takes an area from that pool, enables it, sets its
 * damage and places it at the enemy's particles root.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill44 : Skill
{

    int damagePerc;
    float size;

    int areaId;

    [SerializeField] GameObject deflectCircleWaveDS;

    Lightfist lightfist;

    void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];

        DamageSource explosionScript = Instantiate(deflectCircleWaveDS, playerRoot).GetComponent<DamageSource>();
        explosionScript.SetSize(size);
        areaId = poolManager.AddDamageSource(explosionScript.gameObject, 3, true);
        lightfist = (Lightfist)player;
        eventManager.Subscribe<OnEnemyKnockedCollide>(OnEnemyKnockedCollide);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyKnockedCollide>(OnEnemyKnockedCollide);
    }

    private void OnEnemyKnockedCollide(OnEnemyKnockedCollide eventData)
    {
        DamageSource area = poolManager.GetDamageSource(areaId);
        area.gameObject.SetActive(true);
        // Damage is a percentage of base deflect damage: base 40 with damagePerc 150 gives 40 *
        // 150 * 0.01 = 60.
        area.SetDamage(player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect);
        area.SetPosition(eventData.Enemy.GetParticlesRoot().position);

    }

}
