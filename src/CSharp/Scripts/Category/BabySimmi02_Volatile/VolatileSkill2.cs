/*
 * When a volatile enemy dies, makes every enemy found within the shared volatile range of its
 * position volatile too. The death listener is registered in Start and removed both when
 * references are cleared and on destroy.
 */
using System;
using Dorradex.Managers;
using UnityEngine;

public class VolatileSkill2 : Skill
{
    AlteredStatesData data;
    private void Start()
    {
        data = RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.Enemy.GetAlteredStates().IsVolatile)
        {
            //spread to enemies nearby
            var enemies = FindCloseEnemies(eventData.Enemy.GetPosition(), data.eVolatileRange);
            foreach (var e in enemies)
            {
                e.GetAlteredStates().ApplyVolatile(true);
            }
        }
    }
}
