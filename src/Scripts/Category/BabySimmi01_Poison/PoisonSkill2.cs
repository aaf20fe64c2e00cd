/*
 * When a purified enemy dies, plays a spread effect at it and purifies every enemy within 10
 * units. The effect plays at each of those enemies, and a poison spread event is published for
 * each one. Effects come from a particle pool of 8, registered in Start and cleared when
 * references are removed.
 */
using System;
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class PoisonSkill2 : Skill
{
    float maxRange = 10f;
    int purifySpreadId;

    [SerializeField]
    GameObject purifySpreadPrefabPS;

    private void Start()
    {
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        purifySpreadId = RunManager.Instance.GetParticleManager().AddParticleSystem(purifySpreadPrefabPS, 8, true, playerRoot);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        RunManager.Instance.GetParticleManager().ClearParticleSystem(purifySpreadId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.Enemy.GetAlteredStates().IsPurified)
        {
            //add spread to enemies in range
            List<EnemyBehaviour> enemies = FindCloseEnemies(eventData.Enemy.GetPosition(), maxRange);

            // The dead enemy gets an effect too, so one death plays one more effect than the
            // number of enemies reached.
            PlaySpreadPS(eventData.Enemy.GetParticlesRoot().position);
            foreach (var e in enemies)
            {
                e.GetAlteredStates().ApplyPurify(true);
                PlaySpreadPS(e.GetParticlesRoot().position);

                // One event is published for each enemy reached.
                eventManager.Publish(new OnPoisonSpread(e));
            }
        }
    }

    void PlaySpreadPS(Vector3 pos)
    {
        // Each call takes a system from the pool and moves it to the given position before
        // playing.
        var ps = RunManager.Instance.GetParticleManager().GetParticleSystem(purifySpreadId);
        ps.transform.position = pos;
        ps.Play();
    }
}
