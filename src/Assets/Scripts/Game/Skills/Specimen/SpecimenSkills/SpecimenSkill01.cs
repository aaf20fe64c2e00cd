/*
 * When an Eradicator boomerang reaches its maximum distance with a combo that is a positive
 * multiple of numCombo, places a pooled explosion area there. The explosion deals a percentage of
 * base deflect damage, and its size comes from range.
 */
using Dorradex.Managers;
using UnityEngine;

#pragma warning disable 1591

public class SpecimenSkill01 : Skill
{
    [SerializeField] private GameObject explosionDS;

    private float range;
    private float damagePerc;
    private int numCombo;

    private Eradicator eradicator;
    private int explosionId;


    private void Start()
    {
        range = skillData.variables[0];
        damagePerc = skillData.variables[1];
        numCombo = (int)skillData.variables[2];

        eradicator = (Eradicator)player;

        var ds = Instantiate(explosionDS, playerRoot).GetComponent<DamageSource>();
        poolManager.AddDamageSource(ds.gameObject, 2);
        // The pool id is read from the instance and later used to draw explosions.
        explosionId = ds.GetId();

        eventManager.Subscribe<OnBoomerangReachedMaxDist>(OnBoomerangReachedMaxDist);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnBoomerangReachedMaxDist>(OnBoomerangReachedMaxDist);
    }

    private void OnBoomerangReachedMaxDist(OnBoomerangReachedMaxDist eventData)
    {
        var currCombo = eventData.Boomerang.GetCurrCombo();

        // Example: with numCombo 3, combos 3, 6 and 9 trigger an explosion. A combo of 0 is
        // excluded by the first check.
        if (currCombo > 0
            && currCombo % numCombo == 0)
        {
            var area = poolManager.GetDamageSource(explosionId) as AreaBehaviour;
            area.gameObject.SetActive(true);
            var pos = eventData.Boomerang.GetPosition();
            // The height is fixed at 0.2 whatever the boomerang's height is.
            pos.y = 0.2f;
            area.SetPosition(pos);
            // Example: 50 deflect damage at 40 percent gives 20.
            area.SetDamage(eradicator.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect);
            area.SetSize(range);
        }
    }
}
