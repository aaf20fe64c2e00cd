/*
 * Lightfist skill that spreads mark changes: whenever a mark is added to or broken on an enemy,
 * the same happens to nearby enemies within radius. Start reads the count and radius from
 * skillData.variables, casts the player to Lightfist and subscribes both handlers. OnDestroy
 * unsubscribes them after the base cleanup.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class SpecimenSkill43 : Skill
{
    int enemiesToMark;
    float radius;

    Lightfist lightfist;

    void Start()
    {
        // The stored float is truncated to an int, so 2.9 becomes 2.
        enemiesToMark = (int)skillData.variables[0];
        radius = skillData.variables[1];
        // An explicit cast, so it throws if the owning player is not a Lightfist.
        lightfist = (Lightfist)player;

        eventManager.Subscribe<OnLightfistMarkBreak>(OnLightfistMarkBreak);
        eventManager.Subscribe<OnLightfistMarkAdded>(OnLightfistMarkAdded);

    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnLightfistMarkBreak>(OnLightfistMarkBreak);
        eventManager.Unsubscribe<OnLightfistMarkAdded>(OnLightfistMarkAdded);
    }

    private void OnLightfistMarkBreak(OnLightfistMarkBreak eventData)
    {
        List<EnemyBehaviour> closeEnemies = FindCloseEnemies(eventData.Enemy.GetPosition(), radius);
        // The cap counts list positions, not affected enemies. If the source enemy is among the
        // first enemiesToMark entries it uses up a slot: with enemiesToMark 3 and a list of
        // source, A, B, C, only A and B lose one mark.
        for(int i = 0; i< enemiesToMark && i < closeEnemies.Count; i++)
        {
            if(closeEnemies[i] != eventData.Enemy)
            {
                lightfist.BreakMarks(closeEnemies[i], 1, false);
            }
        }
    }

    private void OnLightfistMarkAdded(OnLightfistMarkAdded eventData)
    {
        List<EnemyBehaviour> closeEnemies = FindCloseEnemies(eventData.Enemy.GetPosition(), radius);
        // Same slot rule as the break handler. The source enemy is skipped so it is not marked a
        // second time.
        for (int i = 0; i < enemiesToMark && i < closeEnemies.Count; i++)
        {
            if (closeEnemies[i] != eventData.Enemy)
            {
                lightfist.MarkEnemy(closeEnemies[i],false);
            }
        }
    }


}
