/*
 * Counts parries within one deflect and, when the count reaches bulletsToWave, fires a single
 * pooled wave projectile toward the player's target. OnPlayerDeflect resets both the counter and
 * the alreadyDeflected flag. ShootWave sets the flag only when the pool supplies a wave. Wave size
 * scales with tier and is applied on each shot.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill42 : Skill
{
    // Static values
    private int damagePerc;
    private float speed;
    private int bulletsToWave;
    private float initSize;
    private float sizeInc;

    // Dynamic values
    private float currSize;

    // Variables
    private int waveId;
    private int counter;
    private bool alreadyDeflected;

    [SerializeField] private GameObject waveDS;

    protected void Start()
    {
        // Loads data from the SO
        damagePerc = (int)skillData.variables[0];
        bulletsToWave = (int)skillData.variables[1];
        speed = skillData.variables[2];
        initSize = skillData.variables[3];
        sizeInc = skillData.variables[4];

        ProjectileBehaviour wave = Instantiate(waveDS, playerRoot).GetComponent<ProjectileBehaviour>();
        waveId = poolManager.AddDamageSource(wave.gameObject, 4, true);

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        counter = 0;
        alreadyDeflected = false;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // With bulletsToWave 3, the third parry after a deflect fires; later parries pass the
        // equality and fire nothing until the next deflect.
        counter++;

        if(counter == bulletsToWave && !alreadyDeflected)
        {
            ShootWave();
        }
    }

    private void ShootWave()
    {
        DamageSource ds = poolManager.GetDamageSource(waveId);

        if (ds != null)
        {
            ds.gameObject.SetActive(true);
            // Size is set on every shot because currSize changes with tier.
            ds.SetSize(currSize);

            ProjectileBehaviour wave = (ProjectileBehaviour)ds;
            Vector3 targetDirection = player.GetTarget() - player.GetFirePoint().position;

            // We set y to 0 because we don't wanna aim bullets up or down as we do for attacking
            targetDirection.y = 0;

            // Damage is damagePerc percent of base deflect damage, fired from the fire point at
            // the configured speed.
            wave.Shoot(player.GetFirePoint().position, targetDirection, speed, player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect, true);
            wave.ChangeEffect(skillObject.alteredState);

            // If the pool returned null, the counter has already reached bulletsToWave, so no
            // retry follows within this deflect.
            alreadyDeflected = true;
        }
    }

    public override void UpdateSkillStackValues()
    {
        // Size grows linearly with tier: initSize 1 with sizeInc 0.25 gives 1.5 at tier 3.
        currSize = initSize + (skillObject.tier - 1) * sizeInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(waveId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
