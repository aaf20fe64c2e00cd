/*
 * Skill that sets off an explosion each time the eye reaches its destination. Start registers an
 * explosion prefab copy with the pool manager and subscribes to OnEyeReachedDestination. The
 * handler enables a pooled explosion one unit above the eye and gives it deflect damage and size.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill51 : Skill
{
    int damagePerc;
    float size;

    int explosionId;
    [SerializeField] GameObject explosionDS;

    void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];
        DamageSource explosionScript = Instantiate(explosionDS,playerRoot).GetComponent<DamageSource>();
        explosionId = poolManager.AddDamageSource(explosionScript.gameObject, 2, true);
        eventManager.Subscribe<OnEyeReachedDestination>(OnEyeReachedDestination);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEyeReachedDestination>(OnEyeReachedDestination);
    }

    private void OnEyeReachedDestination(OnEyeReachedDestination eventData)
    {
        DamageSource explosion = poolManager.GetDamageSource(explosionId);
        explosion.gameObject.SetActive(true);
        explosion.SetPosition(eventData.Eye.transform.position + Vector3.up);
        // Base deflect 30 with damagePerc 200 gives 60.
        explosion.SetDamage(player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect);
        // Size from variables[1] is applied on every trigger, not once on the template.
        explosion.SetSize(size);
    }
}
