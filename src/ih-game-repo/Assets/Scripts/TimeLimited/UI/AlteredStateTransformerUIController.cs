/*
 * Runs the screen where the player pays cells to reroll the altered state of one mutation. When
 * the screen is enabled, the slots are filled from the mutation inventory; clicking or submitting
 * a slot selects it and enables the generate button. Generating spends the cost, locks the slots
 * and shows two random altered states other than the mutation's current one. PickNewAlteredState
 * applies the chosen state to the board manager and the skill object, then unlocks the slots. The
 * choosing flag spans these steps and blocks closing, cancelling and reselecting while a choice is
 * pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Dorradex.Managers;
using UnityEngine.InputSystem;
using TMPro;

public class AlteredStateTransformerUIController : UIMainScreen
{
    /// <summary>
    /// Cells charged per generation; also shown in costText at Start.
    /// </summary>
    private int cost = 150;
    
    [SerializeField] private AlteredStateLibrary alteredStateLib;
    [Serializable]
    private struct AlteredStateOption
    {
        public Image icon;
        public Localization.LocalizeTM alteredStateNameKey;
        public List<Image> colorAssets;
        public Animator anim;
        public GameObject button;
    }
    [SerializeField] private List<AlteredStateOption> options;
    [SerializeField] private List<SkillSlot> mutationSlots;
    [SerializeField] private SkillSlot selectedMutationSlot;
    [SerializeField] private CanvasGroup slotsListCanvasGroup;
    [SerializeField] private Button generateButton;
    
    [SerializeField] private AlteredStateTransformer interactive;
    [SerializeField] private GameObject noCellsMessage;
    [SerializeField] private TextMeshProUGUI costText;

    private List<SkillObject> skillObjects;
    private SkillObject skillObjectSelected;
    /// <summary>
    /// Index into both skillObjects and mutationSlots; it is valid for both because InitializeSlots
    /// fills slot i from skillObjects[i].
    /// </summary>
    private int idSelected;
    private List<Effect> possibleEffects;
    private bool choosing;


    private void Start()
    {
        InitializeButtons();
        costText.text = cost.ToString();
    }

    public void InitializeButtons()
    {
        for (int i = 0; i < mutationSlots.Count; i++)
        {
            var eventTrigger = mutationSlots[i].GetComponent<UnityEngine.EventSystems.EventTrigger>();
            var entry = new UnityEngine.EventSystems.EventTrigger.Entry {eventID = UnityEngine.EventSystems.EventTriggerType.PointerClick};
            // Copied per iteration so each listener captures its own slot index rather than the
            // shared loop variable.
            int newId = i;
            entry.callback.AddListener((eventData) => { PickMutationOption(newId);});
            eventTrigger.triggers.Add(entry);
            
            // Submit lets keyboard or gamepad selection pick a slot the same way a pointer click
            // does.
            entry = new UnityEngine.EventSystems.EventTrigger.Entry {eventID = UnityEngine.EventSystems.EventTriggerType.Submit};
            newId = i;
            entry.callback.AddListener((eventData) => { PickMutationOption(newId);});
            eventTrigger.triggers.Add(entry);
            
            mutationSlots[i].gameObject.SetActive(false);
        }
    }

    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();
        InitializeSlots();
        // Pausing is blocked while the screen is open and restored in OnScreenDisabled, which also
        // re-enables the interactive object.
        RunManager.Instance.GetUIManager().SetCanPause(false);

        // Nothing is selected yet, so generating waits for PickMutationOption.
        generateButton.interactable = false;
    }
    
    protected override void OnScreenDisabled()
    {
        base.OnScreenDisabled();
        noCellsMessage.SetActive(false);
        RunManager.Instance.GetUIManager().SetCanPause(true);
        interactive.EnableInteractiveObject();
    }
    public void CloseScreenButton()
    {
        if (choosing)
        {
            return;
        }
        DisableScreen(0.1f);
    }

    protected override void Cancel(InputAction.CallbackContext obj)
    {
        if (choosing)
        {
            return;
        }
        base.Cancel(obj);
    }
    #region Select Mutations

    private void InitializeSlots()
    {
        skillObjects = RunManager.Instance.GetDnaBoardManager().GetInventoryBasedOnType(SkillType.Mutation).GetSkillObjectList();
        slotsListCanvasGroup.interactable = true;
        for (int i = 0; i < mutationSlots.Count; i++)
        {
            // Slots beyond the number of owned mutations are hidden, so every visible slot index
            // is a valid skillObjects index.
            if (i < skillObjects.Count)
            {
                mutationSlots[i].gameObject.SetActive(true);
                mutationSlots[i].InitializeSkillSlot(skillObjects[i]);
            }
            else
            {
                mutationSlots[i].gameObject.SetActive(false);
            }
        }
        selectedMutationSlot.InitializeBlankSlot();
        skillObjectSelected = null;
    }
    
    private void PickMutationOption(int i)
    {
        if (choosing)
        {
            return;
        }
        idSelected = i;
        skillObjectSelected = skillObjects[idSelected];
        selectedMutationSlot.InitializeSkillSlot(skillObjectSelected);
        generateButton.interactable = true;
    }
    
    public void GeneratePossibleAlteredStatesButton()
    {
        // On failure only the message changes. On success the cells are already spent before the
        // options are built.
        if (!AppController.Instance.GetProgressionManager().SpendCells(cost))
        {
            noCellsMessage.SetActive(true);
            return;
        }
        
        possibleEffects = new List<Effect>();
        choosing = true;
        slotsListCanvasGroup.interactable = false;
        generateButton.interactable = false;

        foreach (var data in alteredStateLib.GetAlteredStateDatas())
        {
            // Excludes the mutation's current state, so every offered option is a change.
            if (data.alteredState != skillObjectSelected.alteredState)
            {
                possibleEffects.Add(data.alteredState);
            }
        }
        possibleEffects.Shuffle();

        // Takes the first two shuffled effects, which needs at least two other states in the
        // library.
        for (int i = 0; i < 2; i++)
        {
            var data = alteredStateLib.GetData(possibleEffects[i]);
            options[i].icon.sprite = data.icon;
            
            options[i].alteredStateNameKey.SetLocalizationKey(data.nameKey);

            Color color = data.color;
            options[i].alteredStateNameKey.GetTMP().color = color;
            foreach (var colorAsset in options[i].colorAssets)
            {
                // Keeps each asset's own alpha and takes only the RGB of the state colour; for
                // example, a 0.5-alpha asset stays half transparent.
                color.a = colorAsset.color.a;
                colorAsset.color = color;
            }
            options[i].anim.Play("Enable", -1, 0);
            if (i == 0)
            {
                // Focuses the first option so keyboard or gamepad navigation starts there.
                input.GetEventSystem().SetSelectedGameObject(options[i].button);
            }
        }
    }
    
    public void PickNewAlteredState(int id)
    {
        choosing = false;
        // Both the board manager's record and the local skill object are updated; the slot is then
        // redrawn from the skill object.
        RunManager.Instance.GetDnaBoardManager().UpdateAlteredState(skillObjectSelected, possibleEffects[id]);
        skillObjectSelected.alteredState = possibleEffects[id];
        mutationSlots[idSelected].InitializeSkillSlot(skillObjectSelected);
        mutationSlots[idSelected].PlayPlaceAnimation();
        
        for (int i = 0; i < 2; i++)
        {
            options[i].anim.Play("Disable", -1, 0);
        }
        selectedMutationSlot.InitializeBlankSlot();
        // The generate button is still disabled, so another reroll needs a new slot pick.
        skillObjectSelected = null;
        slotsListCanvasGroup.interactable = true;

        SelectFirstElement();
    }
    
    #endregion
}
