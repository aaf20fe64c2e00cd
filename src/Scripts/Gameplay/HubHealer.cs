/*
 * Hub version of the healer, present only once the main healer DNA upgrade is unlocked. Start
 * deactivates the object otherwise, and builds the heal percentage from the main upgrade value
 * plus any unlocked additional upgrades. While no world has been completed it starts disabled.
 * Interacting plays the Heal animator state from its beginning, heals after 0.4 s, and disables
 * the object and finishes the cutscene after another 2.5 s.
 */
using UnityEngine;
using Dorradex.Managers;
using System.Collections;

[System.Serializable]
public class HubHealer : InteractiveObject
{
    float healthToRecoverPerc;

    [SerializeField]
    ParticleSystem healPs;
    [SerializeField]
    AudioEntity audioEntity;

    protected override void Start()
    {
        base.Start();

        DnaUpgrades unlockedUpgrades = AppController.Instance.GetProgressionManager().GetDnaUpgrades();
        gameObject.SetActive(unlockedUpgrades.IsUnlocked((int)DNAUpgradeId.HealerDnaUpgradeMain));     //I check that the player has unlock the upgrade to activate the healer in the hub
        // Deactivating the object does not stop the rest of Start from running, so this check
        // skips the percentage setup for an inactive healer.
        if(gameObject.activeSelf)
        {
            healthToRecoverPerc = unlockedUpgrades.GetValue((int)DNAUpgradeId.HealerDnaUpgradeMain, (int)DNAUpgradeLevel.First);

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
        }

        //Disable it the first time
        if (RunManager.Instance.GetWorldsCompleted() == 0)
        {
            DisableInteractiveObject();
        }
    }

    protected override void Interact()
    {
        base.Interact();
        StartCoroutine(StartHealingAnimation());
    }

    IEnumerator StartHealingAnimation()
    {
        AppController.Instance.GetEventManager().Publish(new OnCutsceneStarted());

        // Layer -1 and normalized time 0 restart the Heal state from the beginning even if it is
        // already playing.
        GetComponent<Animator>().Play("Heal", -1, 0);

        yield return new WaitForSeconds(0.4f);

        audioEntity.Play("healingVessel");
        healPs.Play();
        RunManager.Instance.GetActivePlayer().HealPercentatge(healthToRecoverPerc);

        yield return new WaitForSeconds(2.5f);

        DisableInteractiveObject();

        AppController.Instance.GetEventManager().Publish(new OnCutsceneFinished("Game"));
    }
}
