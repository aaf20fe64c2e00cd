/*
 * Deploys a protective dome at the player on each use of the active ability and destroys every
 * enemy projectile that hits the dome's collider. The dome's size comes fixed from skill data,
 * while its lifetime grows with tier. One dome instance is created in Start and reused for every
 * deployment.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill48 : Skill
{
    private float size;
    private float initDuration;
    private float durationInc;
    private float currDuration;

    [SerializeField] private GameObject shieldDomePrefab;
    private ProtectiveDomeController dome;

    private void Start()
    {
        size = skillData.variables[0];
        initDuration = skillData.variables[1];
        durationInc = skillData.variables[2];

        dome = Instantiate(shieldDomePrefab, playerRoot).GetComponent<ProtectiveDomeController>();

        eventManager.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
    {
        dome.DeployShield(size, player.GetPosition(), currDuration);
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Player projectiles and damage that is not a projectile pass through untouched.
        if (eventData.DeflectorCollider == dome.GetCollider() && 
            eventData.DamageSource.GetSource() == Source.Enemy && eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour projectile = (ProjectileBehaviour)eventData.DamageSource;
            projectile.Destroy();
        }
    }

    public override void UpdateSkillStackValues()
    {
        // For example, 4 seconds base plus 0.5 per tier gives 5 seconds at tier 3.
        currDuration = initDuration + ((skillObject.tier - 1) * durationInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        Destroy(dome.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
