/*
 * Makes the player's bullets hit harder the longer they fly. Each projectile is recorded on
 * attack. Every frame, its damage is set to the current gun damage plus a share of variables[0]
 * percent that grows with the fraction of its lifetime already used.
 */
using System.Collections.Generic;
using UnityEngine;

public class Proficiency14 : Proficiency
{
    private int damageIncPerc;
    private List<ProjectileBehaviour> activeBullets;

    private void Start()
    {
        damageIncPerc = (int)proficiencyData.variables[0];
        activeBullets = new List<ProjectileBehaviour>();
        eventManager.Subscribe<OnPlayerAttack>(this.OnPlayerAttack);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnPlayerAttack>(this.OnPlayerAttack);
    }

    private void Update()
    {
        // Iterating backwards lets inactive bullets be removed without skipping the next entry.
        for (int i = activeBullets.Count - 1; i >= 0; i--)
        {
            if (!activeBullets[i].gameObject.activeSelf)
            {
                activeBullets.RemoveAt(i);
            }
            else
            {
                float gunDamage = ((Gunslinger)player).GetGunDamage();
                // With gun damage 10 and damageIncPerc 50, a bullet halfway through its lifetime
                // gets percentage 25 and damage 12.5.
                float percentage = activeBullets[i].GetCurrentLifeTime() / activeBullets[i].GetLifeTime() * damageIncPerc;
                activeBullets[i].SetDamage(gunDamage + gunDamage * percentage * 0.01f, MutationFamily.Damage);
            }
        }
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        activeBullets.Add((ProjectileBehaviour)eventData.DamageSource);
    }
}
