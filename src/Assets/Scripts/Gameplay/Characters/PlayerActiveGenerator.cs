/*
 * Turns qualifying enemy hits into active-ability charge for the current player: hits by a main
 * weapon, by a projectile the player deflected, or by a Corrupted player's eye wave. A hit only
 * zeroes the timer and raises a flag. The next FixedUpdate then calls ChargeActive once and rearms
 * a 0.1 s window, so several hits in one step give a single charge.
 */
using System;
using Dorradex.Managers;
using UnityEngine;

public class PlayerActiveGenerator : MonoBehaviour
{
    private EventManager eventManager;
    
    private PlayerBehaviour player;

    private bool generateCharge;

    private float timer;
    
    private void Start()
    {
        player = RunManager.Instance.GetActivePlayer();

        eventManager = AppController.Instance.GetEventManager();
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnDestroy()
    {
        // Null if Start never ran, in which case there is no subscription to remove.
        if (eventManager != null)
        {
            eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);    
        }
    }

    private void FixedUpdate()
    {
        // Without hits the timer just cycles every 0.1 s with the flag false, so nothing is
        // charged.
        timer -= Time.deltaTime;

        if (timer <= 0)
        {
            if (generateCharge)
            {
                player.ChargeActive(false);
            }
            
            timer = 0.1f;
            generateCharge = false;
        }
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (player.GetMainWeapons().Contains(eventData.DamageSource))
        {
            timer = 0f;
            generateCharge = true;
        }

        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile &&
            eventData.DamageSource.GetSource() == Source.Player &&
            ((ProjectileBehaviour)eventData.DamageSource).IsDeflectedByPlayer())
        {
            timer = 0f;
            generateCharge = true;
        }
        
        // Active generator for Corrupted when an enemy is hit by the eye wave
        if (player.GetCharacterType() == CharacterType.Corrupted &&
            eventData.DamageSource.GetId() == ((Corrupted)player).GetEyeWaveId())
        {
            timer = 0f;
            generateCharge = true;
        }
    }
}
