/*
 * Lightfist skill that fires a fist projectile on a fully charged deflect release and marks any
 * enemy the fist hits. Start reads damage percent, speed and size, then registers a fist prefab
 * copy with the pool manager under fistId. OnEnemyHit compares the hitting source's id with fistId
 * to recognize the fist. RemoveAnyActiveRef drops the pooled fist, and OnDestroy unsubscribes both
 * handlers.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill45 : Skill
{
    Lightfist lightfist;

    int damagePerc;
    float speed;
    float size;

    int fistId;

    [SerializeField] GameObject fistDS;

  
    void Start()
    {
        damagePerc = (int)skillData.variables[0];
        speed = skillData.variables[1];
        size = skillData.variables[2];
        lightfist = (Lightfist)player;

        ProjectileBehaviour fistScript = Instantiate(fistDS, playerRoot).GetComponent<ProjectileBehaviour>();
        fistId = poolManager.AddDamageSource(fistScript.gameObject, 4, true);

        eventManager.Subscribe<OnLightfistReleaseDeflect>(OnLightfistReleaseDeflect);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnLightfistReleaseDeflect(OnLightfistReleaseDeflect eventData)
    {
        // Only max-charged releases shoot; partial charges do nothing here.
        if(eventData.MaxCharged)
        {
            ShootFist();
        }
      
    }

    private void ShootFist()
    {
        DamageSource fist = poolManager.GetDamageSource(fistId);
        // When the pool returns null, no fist is fired for this release.
        if(fist != null)
        {
            fist.gameObject.SetActive(true);
            fist.SetSize(size);
            ProjectileBehaviour fistPS = ((ProjectileBehaviour)fist);
            Vector3 restricedDirection = player.GetTarget() - player.GetFirePoint().position;
            // Zeroing y makes the fist fly level, even when the target is higher or lower than the
            // fire point.
            restricedDirection.y = 0f;
            // Spawns two units ahead along the fire point's forward axis. Damage uses the
            // percentage rule: base deflect 50 at 120 percent gives 60.
            fistPS.Shoot(player.GetFirePoint().position + player.GetFirePoint().forward*2, restricedDirection, speed, player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect, true);
            fistPS.ChangeEffect(skillObject.alteredState);
        }
      
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Hits from any other damage source are ignored. Only the fist's id leads to a mark, and
        // true is passed here where SpecimenSkill43's spread passes false.
        if(eventData.DamageSource.GetId() == fistId)
        {
            lightfist.MarkEnemy(eventData.Enemy, true);
        }
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        // Removes from the pool manager the fist entry registered in Start.
        poolManager.RemoveDamageSource(fistId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnLightfistReleaseDeflect>(OnLightfistReleaseDeflect);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }

}
