/*
 * Replaces the Slasher's skipped attack with a pooled area-sword strike placed distance units
 * ahead of the player toward the target. Start turns on attack skipping and adds every pooled
 * sword to the main weapons, so checks such as NeutralSkill79's treat its hits as weapon hits.
 * Each strike publishes OnPlayerAttack so attack listeners react to it.
 */
using Dorradex.Managers;
using UnityEngine;

#pragma warning disable 1591

public class SpecimenSkill11 : Skill
{
    [SerializeField] private GameObject areaSwordDS;

    private int damagePerc;
    private float size;
    private float distance;

    private Slasher slasher;
    private int areaSwordId;


    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];
        distance = skillData.variables[2];

        slasher = (Slasher)player;
        slasher.SetSkipAttack(true);

        var ds = Instantiate(areaSwordDS, playerRoot).GetComponent<DamageSource>();
        areaSwordId = poolManager.AddDamageSource(ds.gameObject, 3, false);
        // Every instance the pool holds is registered, not just the template.
        foreach (var d in poolManager.GetAllDamageSources(areaSwordId))
            slasher.GetMainWeapons().Add(d);

        eventManager.Subscribe<OnPlayerSkipAttack>(OnPlayerSkipAttack);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerSkipAttack>(OnPlayerSkipAttack);
    }

    private void OnPlayerSkipAttack(OnPlayerSkipAttack eventData)
    {
        var startPos = slasher.GetPosition();
        // Position and direction are flattened so the strike stays on the ground plane.
        startPos.y = 0f;
        var dir = (slasher.GetTarget() - startPos).normalized;
        dir.y = 0f;

        var ds = poolManager.GetDamageSource(areaSwordId);
        ds.gameObject.SetActive(true);
        ds.LookAt(Quaternion.LookRotation(dir));
        ds.SetPosition(startPos + dir * distance);
        // Example: 40 attack at 75 percent gives 30.
        ds.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
        ds.SetSize(size);

        eventManager.Publish(new OnPlayerAttack(ds));
    }
}
