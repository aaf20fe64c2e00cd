/*
 * Places a pooled particle area at each gunslinger turret when it spawns, and buffs the player
 * while standing within range of any playing area. Turret spawns add areas to the list and
 * schedule their removal after the turret's active time. FixedUpdate scans that list every physics
 * step and applies or removes the weapon damage and damage-taken bonuses, with appliedEffect
 * keeping each apply paired with one undo. When the waves finish, pending removals are stopped and
 * all areas are cleared at once.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpecimenSkill20 : Skill
{
    [SerializeField] private GameObject area;

    private int damageIncPerc;
    private int damageReductIncPerc;
    private float range;

    private ParticleManager particleManager;
    private List<ParticleSystem> areas;
    private int areaId;

    /// <summary>
    /// True while the bonuses are on the player, so the positive and negated calls in FixedUpdate
    /// stay paired.
    /// </summary>
    private bool appliedEffect;
    private void Start()
    {
        damageIncPerc = (int)skillData.variables[0];
        damageReductIncPerc = (int)skillData.variables[1];
        range = skillData.variables[2];

        areas = new List<ParticleSystem>();
        particleManager = RunManager.Instance.GetParticleManager();
        // The pool is created with two areas under the player root, and the null check in
        // OnGunslingerTurretSpawn covers the case where none is handed out.
        areaId = particleManager.AddParticleSystem(area, 2, true, playerRoot);

        eventManager.Subscribe<OnGunslingerTurretSpawn>(OnGunslingerTurretSpawn);
        eventManager.Subscribe<OnWavesFinished>(OnWavesFinished);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnGunslingerTurretSpawn>(OnGunslingerTurretSpawn);
        eventManager.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void FixedUpdate()
    {
        // Returns at the first area that is playing and within range, so overlapping areas never
        // stack the bonus; finishing the loop means the player is outside every active area.
        foreach(ParticleSystem area in areas)
        {
            if(area.isPlaying &&
            Vector3.Distance(player.GetPosition(), area.transform.position) <= range)
            {
                if (!appliedEffect)
                {
                    player.IncreaseWeaponDamage(damageIncPerc);
                    player.ReduceDamageTaken(damageReductIncPerc);
                    appliedEffect = true;
                }

                return;
            }
        }

        // The undo passes the same values negated, e.g. a 20 percent weapon damage bonus is taken
        // back with IncreaseWeaponDamage(-20).
        if (appliedEffect)
        {
            player.IncreaseWeaponDamage(-damageIncPerc);
            player.ReduceDamageTaken(-damageReductIncPerc);
            appliedEffect = false;
        }
    }

    private void OnGunslingerTurretSpawn(OnGunslingerTurretSpawn eventData)
    {
        ParticleSystem ps = particleManager.GetParticleSystem(areaId);
        if (ps != null)
        {
            Vector3 pos = eventData.Turret.transform.position;
            // The area is kept at height 0.2, near the ground, under the turret's x and z.
            pos.y = 0.2f;
            ps.transform.position = pos;
            ps.transform.localScale = Vector3.one * range;
            ps.Play();

            areas.Add(ps);
        }

        // The removal waits for the turret's current active time, so the area lasts as long as the
        // turret reports at spawn.
        StartCoroutine(Deactivate(ps, eventData.Turret.GetCurrentActiveTime()));
    }


    private void OnWavesFinished(OnWavesFinished eventData)
    {
        // Stopping all of this component's coroutines cancels every pending Deactivate; the next
        // FixedUpdate then sees an empty list and removes the bonus if it was on.
        StopAllCoroutines();
        RemoveAreas();
    }

    private IEnumerator Deactivate(ParticleSystem ps, float duration)
    {
        yield return new WaitForSeconds(duration);
        // areas.Remove returns false for an area that RemoveAreas already cleared, so Stop and
        // Clear do not run on it twice.
        if (ps != null && areas.Remove(ps))
        {
            ps.Stop();
            ps.Clear();
        }
    }
    private void RemoveAreas()
    {
        foreach (ParticleSystem ps in areas)
        {
            ps.Stop();
            ps.Clear();
        }
        areas.Clear();
    }
}
