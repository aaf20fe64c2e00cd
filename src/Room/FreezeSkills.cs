/*
 * Three freeze skills that work on the run's shared altered-state stats. The first two add fixed
 * amounts to freeze chance, duration and speed reductions in Start. They subtract the same amounts
 * in RemoveAnyActiveRef, which the base DestroySkill calls, so stacked skills add up and unwind
 * independently. The third builds a pooled freeze wave. Whenever a frozen enemy dies, it shows
 * that wave at the body and freezes the enemies found within its range.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class FreezeSkill0 : Skill
{
    private AlteredStatesData data;

    private float chanceIncrese = 8;
    private float durationIncrease = 1;

    private void Start()
    {
        // Start runs after the base Awake, so the managers are ready; the reference is kept so
        // that removal edits the same stats object.
        data = RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;

        data.eFreezeChance += chanceIncrese;
        data.eFreezeDuration += durationIncrease;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        // Subtracting the same field values reverses Start exactly; for example, a chance of 20
        // becomes 28 on Start and returns to 20 here.
        data.eFreezeChance -= chanceIncrese;
        data.eFreezeDuration -= durationIncrease;
    }
}

public class FreezeSkill1 : Skill
{

    private AlteredStatesData data;

    private float chanceIncrese = 12.0f;
    private int reduction = 10;

    private void Start()
    {
        data = RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;

        data.eFreezeBulletSpeedRed += reduction;
        data.eFreezeSpeedRed += reduction;
        data.eFreezeChance += chanceIncrese;
    }
    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        data.eFreezeBulletSpeedRed -= reduction;
        data.eFreezeSpeedRed -= reduction;
        data.eFreezeChance -= chanceIncrese;
    }
}

public class FreezeSkill2 : Skill
{

    private int waveId;
    private float range = 5;

    [SerializeField] private GameObject freezeWaveDS;

    private void Start()
    {
        // The wave is parented to the player root and sized to the same range used below to find
        // enemies, so the visual matches the freeze area.
        DamageSource wave = Instantiate(freezeWaveDS,playerRoot).GetComponent<DamageSource>();
        wave.SetSize(range);

        poolManager.AddDamageSource(wave.gameObject,5,true);

        waveId = wave.GetId();

        eventManager.Subscribe<OnEnemyDeath>(this.OnEnemyDeath);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(waveId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(this.OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Only deaths of frozen enemies trigger the wave. If no pooled wave comes back, the visual
        // is skipped but nearby enemies are still frozen.
        if (eventData.Enemy.GetAlteredStates().IsFrozen)
        {
            DamageSource wave = poolManager.GetDamageSource(waveId);

            if(wave != null)
            {
                wave.gameObject.SetActive(true);
                wave.SetPosition(eventData.Enemy.GetParticlesRoot().position);
            }

            List<EnemyBehaviour> enemyList = FindCloseEnemies(eventData.Enemy.GetPosition(), range);

            foreach (EnemyBehaviour enemy in enemyList)
            {
                enemy.GetAlteredStates().ApplyFreeze(true);
            }
        }
    }
}
