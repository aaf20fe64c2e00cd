/*
 * Heals the active player by a percentage during a short cutscene and makes itself usable again
 * after each room unload. Start reads the base percentage from the general stats library and adds
 * the values of the two additional healer DNA upgrades when they are unlocked, so Start has to run
 * before any interaction. Interacting plays the animation, then after 0.2 s the particles, sound
 * and heal, and after another 1.3 s disables the object and finishes the cutscene.
 */
using UnityEngine;
using Dorradex.Managers;
using System.Collections;

[System.Serializable]
public class CampHealer : InteractiveObject
{
    PlayerBehaviour player;
    /// <summary>
    /// Base percentage plus any unlocked additional upgrades; for example a base of 30 with
    /// upgrades worth 10 and 5 gives 45.
    /// </summary>
    float healthToRecoverPerc;
    Animation anim;

    [SerializeField]
    ParticleSystem healPs;
    [SerializeField]
    AudioEntity audioEntity;

    protected override void Start()
    {
        base.Start();

        anim = GetComponent<Animation>();
        player = RunManager.Instance.GetActivePlayer();

        healthToRecoverPerc = AppController.Instance.GetStatsManager().GetGeneralLibrary().run.healingVesselPerc;

        DnaUpgrades unlockedUpgrades = AppController.Instance.GetProgressionManager().GetDnaUpgrades();

        //If player has second upgrade for healer
        if (unlockedUpgrades.IsUnlocked((int)DNAUpgradeId.HealerDnaUpgradeAdditional1))
        {
            healthToRecoverPerc += unlockedUpgrades.GetValue((int)DNAUpgradeId.HealerDnaUpgradeAdditional1, (int)DNAUpgradeLevel.First);
        }

        //If player has third upgrade for healer
        if (unlockedUpgrades.IsUnlocked((int)DNAUpgradeId.HealerDnaUpgradeAdditional2))
        {
            healthToRecoverPerc += unlockedUpgrades.GetValue((int)DNAUpgradeId.HealerDnaUpgradeAdditional2, (int)DNAUpgradeLevel.First);
        }

        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // eventBus is only assigned in the base Start, so it is still null here if Start never ran
        // and there is nothing to unsubscribe.
        if (eventBus == null)
        {
            return;
        }

        eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
    }

    protected override void Interact()
    {
        base.Interact();
        StartCoroutine(StartHealingAnimation());
    }

    IEnumerator StartHealingAnimation()
    {
        eventBus.Publish(new OnCampHealerUsed());
        eventBus.Publish(new OnCutsceneStarted());

        anim.Play();

        yield return new WaitForSeconds(0.2f);

        healPs.Play();
        audioEntity.Play("healingVessel");
        // The int cast drops the fraction, so a total of 45.7 heals 45 percent.
        player.HealPercentatge((int)healthToRecoverPerc);

        yield return new WaitForSeconds(1.3f);

        DisableInteractiveObject();

        eventBus.Publish(new OnCutsceneFinished("Game"));
    }

    //Event Methods
    void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        // Turns the trigger and ray back on after DisableInteractiveObject, with the prompt
        // starting off until the player is in range again.
        EnableInteraction();
    }
}
