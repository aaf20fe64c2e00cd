/*
 * Drives the DNA board pause screen's display. It keeps the board manager handed to
 * InitilaizeBoardUI, pushes attribute and altered-state levels into their counters, and chooses
 * which element gets controller focus when the screen opens.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class DnaBoardUIManager : UIScreen
{
    DnaBoardManager dnaBoardManager;

    [SerializeField] private MutationSelectUIController mutationSelection;
    [SerializeField] private EnhancementsUIManager enhancementsUIManager;
    [SerializeField] AttributeCounter attackAttribute;
    [SerializeField] AttributeCounter deflectAttribute;
    [SerializeField] AttributeCounter healthAttribute;
    [SerializeField] List<AlteredStateCounter> alteredStatesCounters;

    [SerializeField] protected GameObject secondElement;
    [SerializeField] protected GameObject thirdElement;

    /// <summary>
    /// Must run before UpdateAttributeUI, which reads dnaBoardManager to convert levels into
    /// increments.
    /// </summary>
    public void InitilaizeBoardUI(DnaBoardManager dnaBoardManager)
    {
        this.dnaBoardManager = dnaBoardManager;
        enhancementsUIManager.Init();

        foreach (var counter in alteredStatesCounters)
        {
            counter.Initialize();
        }
    }

    /// <summary>
    /// Damage, Deflect and Support map to the attack, deflect and health counters and to indices 0,
    /// 1 and 2 for the increment lookup; any other family changes nothing.
    /// </summary>
    public void UpdateAttributeUI(MutationFamily type, int level, bool playAnim = true)
    {
        switch (type)
        {
            case MutationFamily.Damage:
                attackAttribute.UpdateAttribute(level, dnaBoardManager.ConvertAttributeLevelToIncrement(0, level), playAnim);
                break;
            case MutationFamily.Deflect:
                deflectAttribute.UpdateAttribute(level, dnaBoardManager.ConvertAttributeLevelToIncrement(1, level), playAnim);
                break;
            case MutationFamily.Support:
                healthAttribute.UpdateAttribute(level, dnaBoardManager.ConvertAttributeLevelToIncrement(2, level), playAnim);
                break;
        }
    }

    protected override void SelectFirstElement()
    {
        if (!IsActiveAndInteractable())
        {
            return;
        }

        // Focus is set only when a controller is in use and a first element exists; otherwise
        // nothing is selected.
        if (!input.UsingController() || firstElement == null)
        {
            return;
        }

        GameObject elementToSelect = firstElement;

        if (AppController.Instance.GetProgressionManager().GetDnaUpgrades().IsUnlocked((int)PermanentUpgradeType.SkillSlot))
        {
            elementToSelect = secondElement;
        }

        // This check runs after the slot-unlock check, so an empty mutation inventory sends focus
        // to thirdElement even when secondElement had been picked.
        if (RunManager.Instance.GetDnaBoardManager().GetInventoryBasedOnType(SkillType.Mutation).GetSkillObjectList().Count == 0)
        {
            elementToSelect = thirdElement;
        }

        AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(elementToSelect);
    }

    /// <summary>
    /// Only the first counter whose effect matches is updated; with no match the call does nothing.
    /// </summary>
    public void UpdateAlteredStateCounter(Effect alteredState, int value)
    {
        foreach (var alteredStateCounter in alteredStatesCounters)
        {
            if (alteredStateCounter.AlteredState == alteredState)
            {
                alteredStateCounter.UpdateCounter(value);
                return;
            }
        }
    }

    public MutationSelectUIController GetMutationSelection()
    {
        return mutationSelection;
    }
}
