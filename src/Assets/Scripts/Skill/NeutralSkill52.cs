/*
 * Counts parries within one deflect. Once the count reaches bulletsToDeflect, releases a series of
 * pooled waves at the player's position, 0.7 seconds apart. Enemy projectiles that touch any of
 * these waves are sent back as player projectiles. OnPlayerDeflect resets the counter, so the
 * threshold must be met inside a single deflect, and alreadyDeflected lets each deflect trigger at
 * most one release. pulsating stops a new series from starting while one is still running.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill52 : Skill
{
    private int damagePerc;
    private int initPulsations;
    private float size;
    /// <summary>
    /// Number of parries needed within one deflect to release the waves.
    /// </summary>
    private int bulletsToDeflect;
    private int pulsationsInc;

    [SerializeField] private GameObject shieldDeflectiveWaveDS;
    private int currPulsations;
    private bool alreadyDeflected;
    private int counter;
    private int pulsatingWaveId;
    private bool pulsating;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        initPulsations = (int)skillData.variables[1];
        size = skillData.variables[2];
        bulletsToDeflect = (int)skillData.variables[3];
        pulsationsInc = (int)skillData.variables[4];
        DamageSource wave = Instantiate(shieldDeflectiveWaveDS, playerRoot).GetComponent<AreaBehaviour>();
        wave.SetSize(size);
        pulsatingWaveId = poolManager.AddDamageSource(wave.gameObject, initPulsations, true);

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData) 
    {
        // Each new deflect starts a fresh count and allows another release.
        alreadyDeflected = false;
        counter = 0;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        counter++;
        // With bulletsToDeflect at 3, the third parry of a deflect triggers; the fourth and later
        // parries do nothing until the next deflect.
        if (!alreadyDeflected && counter >= bulletsToDeflect)
        {
            alreadyDeflected = true;
            // If a series is still running, the release is used up without a new series starting.
            if (!pulsating)
            {
                StartCoroutine(ReleaseWaves());
            }
        }
    }

    private IEnumerator ReleaseWaves()
    {
        pulsating = true;
        // The position is captured once, so every pulse of a series appears where the player stood
        // when it began.
        var pos = player.GetPosition();
        for (int i = 0; i < currPulsations; i++)
        {
            DamageSource wave = poolManager.GetDamageSource(pulsatingWaveId);
            // A pulse is skipped, but still waits its delay, when the pool has nothing to give.
            if (wave != null)
            {
                wave.gameObject.SetActive(true);
                wave.SetPosition(pos);
            }
            yield return new WaitForSeconds(.7f);
        }
        pulsating = false;
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Only enemy sources are considered, so projectiles already turned toward enemies are not
        // reflected again.
        if (eventData.DamageSource.GetSource() == Source.Enemy)
        {
            List<Collider> colliders = new List<Collider>();
            // The deflector triggers of every pooled wave are gathered, since any pulse may be the
            // one that was hit.
            var waves = poolManager.GetAllDamageSources(pulsatingWaveId);
            foreach (AreaBehaviour wave in waves) { colliders.Add(wave.GetDeflectorTrigger()); }

            if (colliders.Contains(eventData.DeflectorCollider))
            {
                ProjectileBehaviour projectile = (ProjectileBehaviour)eventData.DamageSource;
                if (projectile.IsDeflectable())
                {
                    projectile.ChangeSource(Source.Player);
                    projectile.Shoot(projectile.transform.position, -projectile.GetDirection(),
                        player.GetCurrentDeflectBulletSpeed(), player.GetBaseDeflectDamage() * damagePerc * .01f, MutationFamily.Deflect, true);
                    projectile.ChangeEffect(skillObject.alteredState);
                }
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        // With 2 initial pulsations and 1 per tier, tier 3 releases 4 waves.
        currPulsations = initPulsations + ((skillObject.tier - 1) * pulsationsInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(pulsatingWaveId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }
}
