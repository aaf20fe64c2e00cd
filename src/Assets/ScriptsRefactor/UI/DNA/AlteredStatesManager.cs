/*
 * Turns per-effect altered-state levels into equipped bonus skills. Init copies the general
 * library's altered-state values into a new AlteredStatesData held by this manager.
 * UpdateAlteredStateValue clamps an incoming level to 0–6 and finds that effect's
 * AlteredStateBonus entry. Only when the level changed does it spawn or destroy the entry's three
 * bonus skills under the player root and pass the level on to the DNA board counter.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

/// <summary>
/// The prefabs are set up ahead of time, while the Skill fields hold the live instances spawned
/// from them; UpdateAlteredStateBonus uses their null state to tell whether a tier is already
/// active.
/// </summary>
[System.Serializable]
public class AlteredStateBonus
{
    public Effect alteredState;
    public int level;
    public Skill firstBonus;
    public Skill secondBonus;
    public Skill thirdBonus;
    public GameObject firstBonusPrefab;
    public GameObject secondBonusPrefab;
    public GameObject thirdBonusPrefab;

    public AlteredStateBonus() { }
}

public class AlteredStatesManager : MonoBehaviour
{
    public AlteredStatesData AlteredStatesData { get; set; }

    [SerializeField] private List<AlteredStateBonus> bonuses;
    [SerializeField] DnaBoardUIManager dnaBoardUIManager;

    public void Init()
    {
        AlteredStatesData library = AppController.Instance.GetStatsManager().GetGeneralLibrary().alteredStates;

        // Fields are copied one by one into a fresh object, so a field added to the data type
        // keeps its default here unless a line is added for it.
        AlteredStatesData = new AlteredStatesData();

        AlteredStatesData.eFreezeChance = library.eFreezeChance;
        AlteredStatesData.eFreezeDuration= library.eFreezeDuration;
        AlteredStatesData.eFreezeBulletSpeedRed = library.eFreezeBulletSpeedRed;
        AlteredStatesData.eFreezeSpeedRed = library.eFreezeSpeedRed;

        AlteredStatesData.eKnockForce = library.eKnockForce;

        AlteredStatesData.eVulnerableDuration = library.eVulnerableDuration;
        AlteredStatesData.eVulnerablePerc = library.eVulnerablePerc;

        AlteredStatesData.ePurifyChance = library.ePurifyChance;
        AlteredStatesData.ePurifyDuration= library.ePurifyDuration;
        AlteredStatesData.ePurifyDamage = library.ePurifyDamage;
        AlteredStatesData.ePurifyTickTime = library.ePurifyTickTime;

        AlteredStatesData.eRootDuration = library.eRootDuration;

        AlteredStatesData.eWeakChance = library.eWeakChance;
        AlteredStatesData.eWeakDuration = library.eWeakDuration;
        AlteredStatesData.eWeakPerc= library.eWeakPerc;

        AlteredStatesData.eElectrifyDuration = library.eElectrifyDuration;
        AlteredStatesData.eElectrifyNum = library.eElectrifyNum;
        AlteredStatesData.eElectrifyDamage = library.eElectrifyDamage;
        AlteredStatesData.eElectrifyTickTime= library.eElectrifyTickTime;
        AlteredStatesData.eElectrifyRange = library.eElectrifyRange;

        AlteredStatesData.eVolatileChance = library.eVolatileChance;
        AlteredStatesData.eVolatileDuration = library.eVolatileDuration;
        AlteredStatesData.eVolatileRange = library.eVolatileRange;
        AlteredStatesData.eVolatileDamage = library.eVolatileDamage;
    }

    public void UpdateAlteredStateValue(Effect alteredState, int value)
    {
        // Out-of-range values are clamped, e.g. 9 becomes 6 and -1 becomes 0. A call with the
        // current level does nothing, so no skill is spawned twice and no event is published
        // again.
        int level = Mathf.Clamp(value, 0, 6);

        AlteredStateBonus bonus = GetAlteredStateBonus(alteredState);

        if (bonus.level != level)
        {
            bonus.level = level;
            UpdateAlteredStateBonus(bonus);
            dnaBoardUIManager.UpdateAlteredStateCounter(alteredState, level);
        }
    }

    /// <summary>
    /// Tiers unlock at levels 2, 4 and 6, and each is checked on its own. A jump from 0 to 5 spawns
    /// the first and second skills together, and a drop from 6 to 1 destroys all three.
    /// </summary>
    private void UpdateAlteredStateBonus(AlteredStateBonus bonus)
    {
        if (bonus.level >= 2 && bonus.firstBonus == null)
        {
            bonus.firstBonus = Instantiate(bonus.firstBonusPrefab, RunManager.Instance.GetPlayerRoot()).GetComponent<Skill>();
        }
        else if (bonus.level < 2 && bonus.firstBonus != null)
        {
            bonus.firstBonus.DestroySkill();
            bonus.firstBonus = null;
        }

        if (bonus.level >= 4 && bonus.secondBonus == null)
        {
            bonus.secondBonus = Instantiate(bonus.secondBonusPrefab, RunManager.Instance.GetPlayerRoot()).GetComponent<Skill>();
        }
        else if (bonus.level < 4 && bonus.secondBonus != null)
        {
            bonus.secondBonus.DestroySkill();
            bonus.secondBonus = null;
        }

        if (bonus.level >= 6 && bonus.thirdBonus == null)
        {
            bonus.thirdBonus = Instantiate(bonus.thirdBonusPrefab, RunManager.Instance.GetPlayerRoot()).GetComponent<Skill>();

            // Published only when the third skill is created, so it fires once each time the level
            // climbs to 6.
            AppController.Instance.GetEventManager().Publish(new OnAlteredStateMaxBuff());
        }
        else if (bonus.level < 6 && bonus.thirdBonus != null)
        {
            bonus.thirdBonus.DestroySkill();
            bonus.thirdBonus = null;
        }
    }

    private AlteredStateBonus GetAlteredStateBonus(Effect alteredState)
    {
        foreach (var bonus in bonuses)
        {
            if (bonus.alteredState == alteredState)
            {
                return bonus;
            }
        }

        // With no matching entry, a new default entry is returned. It is not added to bonuses, so
        // a level set on it is lost by the next call.
        return new AlteredStateBonus();
    }
}
