/*
 * Drives an enemy's spawn and death dissolve and its hit feedback on the renderers in
 * mainMaterial. Enabling the object clears the hit flicker and, if spawn dissolve is on, starts a
 * fade-in and calls the owner's Spawn. FixedUpdate then steps the dissolve amount each physics
 * tick and calls EndSpawn when the fade-in finishes. A global enemy-death event can start a
 * fade-out, and when it completes the object deactivates itself.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using UnityEngine;

public class EnemyVisualEffects : MonoBehaviour
{
    private EnemyBehaviour owner;

    [Header("DISSOLVE")]
    [SerializeField]
    private bool dissolveInSpawn = true;
    [SerializeField]
    private float dissolveDuration = 1f;
    /// <summary>
    /// Dissolve value written to every material. A fade-in starts at 1 and falls to 0; a fade-out
    /// starts at 0 and rises to 1.
    /// </summary>
    private float currentDissolveAmount;
    /// <summary>
    /// True while fading out; it sets the direction in which CheckDissolveEffect moves the amount.
    /// </summary>
    private bool hiding;
    [SerializeField]
    private bool dissolveInDeath;
    [SerializeField]
    private Renderer[] mainMaterial;


    [Header("FEEDBACKS")]
    [SerializeField]
    private MMFeedbacks hitEffect;
    

    private void Awake() 
    {
        owner = gameObject.GetComponent<EnemyBehaviour>();
        // The handler receives every enemy's death, so OnEnemyDeath filters by owner.
        AppController.Instance.GetEventManager().Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnDestroy() 
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnEnemyDeath>(OnEnemyDeath);    
    }

    private void OnEnable() 
    {
        if(hitEffect != null)
        {
            ResetHitEffect();
            hitEffect.StopFeedbacks();
            hitEffect.ResetFeedbacks();
        }
        if(dissolveInSpawn)
        {
            ResetDissolveEffect();
            Dissolve(false);
            owner.Spawn();
        }
    }

    private void FixedUpdate() 
    {
        // Runs only while a fade is unfinished. A fade-in needs spawn dissolve enabled and the
        // amount above 0; a fade-out needs the amount below 1.
        if((!hiding && dissolveInSpawn && currentDissolveAmount > 0f) || 
            (hiding && currentDissolveAmount < 1f))
        {
            CheckDissolveEffect();
        }
    }

    public void ActivateHitEffect()
    {
         if (gameObject.activeSelf && hitEffect != null)
        {
            hitEffect.PlayFeedbacks();
        }
    }

    /// <summary>
    /// Zeroes FlickerValue on each material of each listed renderer. Renderer.materials yields this
    /// renderer's own material instances.
    /// </summary>
    private void ResetHitEffect()
    {
        for (int i = 0; i < mainMaterial.Length; i++)
        {
            for (int j = 0; j < mainMaterial[i].materials.Length; j++)
            {
                mainMaterial[i].materials[j].SetFloat("FlickerValue", 0f);
            }            
        }     
    }

    private void Dissolve(bool hide, float duration = 0f)
    {
        hiding = hide;
        currentDissolveAmount = hide ? 0 : 1;
        // A duration of 0 keeps the current value; any other value replaces it.
        dissolveDuration = duration == 0f ? dissolveDuration : duration;
    }

    private void CheckDissolveEffect()
    {
        if(hiding)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so a 1 s duration with a 0.02
            // s step takes 50 ticks.
            currentDissolveAmount += Time.deltaTime / dissolveDuration;
        }
        else
        {
            currentDissolveAmount -= Time.deltaTime / dissolveDuration;
        }

        for (int i = 0; i < mainMaterial.Length; i++)
        {
            for (int j = 0; j < mainMaterial[i].materials.Length; j++)
            {
                mainMaterial[i].materials[j].SetFloat("Vector1_36FDF479", currentDissolveAmount);
            }
        }

        // Fires on the tick the fade-in reaches 0; FixedUpdate stops calling after that, so it
        // fires once per spawn.
        if (currentDissolveAmount <= 0f && dissolveInSpawn)
        {
            owner.EndSpawn();
        }

        if (hiding && currentDissolveAmount >= 1f)
        {
            // A finished fade-out deactivates the enemy object, which also stops FixedUpdate.
            gameObject.SetActive(false);
        }
    }

    private void ResetDissolveEffect()
    {
        // Writes 0 to every material. Dissolve(false) then sets the stored amount to 1 without
        // writing it, so the materials keep 0 until the first FixedUpdate step writes the fading
        // value.
        hiding = true;
        currentDissolveAmount = 0f;
        for (int i = 0; i < mainMaterial.Length; i++)
        {
            for (int j = 0; j < mainMaterial[i].materials.Length; j++)
            {
                mainMaterial[i].materials[j].SetFloat("Vector1_36FDF479", currentDissolveAmount);
            }
        }
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if(eventData.Enemy == owner && dissolveInDeath)
        {
            Dissolve(true);
        }
    }
}
