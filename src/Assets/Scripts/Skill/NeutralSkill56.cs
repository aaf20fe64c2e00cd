/*
 * Spawns a pooled damaging wave just above the player each time a dash finishes. The wave's size
 * scales with tier, and its damage is damagePerc percent of base attack. If the pool returns
 * nothing, that dash produces no wave.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill56 : Skill
{
    private int damagePerc;
    private float initSize;
    private float sizeInc;
    private float currSize;

    [SerializeField] private GameObject dashWaveDS;
    private int areaId;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        initSize = skillData.variables[1];
        sizeInc = skillData.variables[2];

        DamageSource area = Instantiate(dashWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        areaId = poolManager.AddDamageSource(area.gameObject, 3, true);

        eventManager.Subscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }

    private void OnPlayerDashFinished(OnPlayerDashFinished eventData)
    {
        DamageSource area = poolManager.GetDamageSource(areaId);
        if (area != null)
        {
            area.gameObject.SetActive(true);
            // Size is applied on every spawn because the tier can change between dashes.
            area.SetSize(currSize);
            area.SetPosition(player.GetPosition() + Vector3.up);
            area.SetDamage(player.GetBaseAttackDamage() * damagePerc * .01f, MutationFamily.Damage);
            area.ChangeEffect(skillObject.alteredState);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // With a base of 3 and 0.5 per tier, tier 3 gives 4.
        currSize = initSize + ((skillObject.tier - 1) * sizeInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(areaId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }
}
