/*
 * Runs the screen for choosing a skill or an attribute on top of the DNA board.
 * DisplaySkillChoices and DisplayAttributeChoices fill the choice widgets, set firstElement for
 * controller focus, and open this screen with board interaction turned off. A pick or discard goes
 * through DesinitializeChoices, which clears every widget, removes the ShowTable handlers and
 * closes the screen. The board then becomes interactive again, except after Replace, which first
 * opens a second screen to choose which equipped skill gives way.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class MutationSelectUIController : UIScreen
{
    [SerializeField] private List<MutationChoice> mutationChoices;
    [SerializeField] private List<MutationChoice> attributeChoices;
    [SerializeField] private GameObject discardButton;

    [SerializeField] UIScreen replaceScreen;
    [SerializeField] SkillSlot skillSlotToReplace;
    [SerializeField] List<SkillSlot> replaceSkillSlots;
    /// <summary>
    /// Inventory list of the new skill's type, stored at display time so that PickReplaceOption can
    /// map a slot index back to a skill.
    /// </summary>
    List<SkillObject> skillObjectsToReplace;

    bool forceOneOption = false;

    private void Start()
    {
        InitializeReplaceButtons();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if(AppController.Instance == null)
        {
            return;
        }

        input.GetInputMap("Menu").FindAction("ShowTable").started -= HideMutation;
        input.GetInputMap("Menu").FindAction("ShowTable").canceled -= ShowMutation;
    }

    /// <summary>
    /// While this screen is up, pressing ShowTable fades the choices out and releasing it fades
    /// them back in, so the board underneath can be seen.
    /// </summary>
    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();

        input.GetInputMap("Menu").FindAction("ShowTable").started += HideMutation;
        input.GetInputMap("Menu").FindAction("ShowTable").canceled += ShowMutation;
    }

    void OpenChoices()
    {
        // The board opens as a pause screen but with interaction off, so only this screen's
        // buttons work until a choice is made.
        RunManager.Instance.GetUIManager().GetPauseUI().EnablePauseScreen(PauseScreen.DnaBoard, 0.3f, true);

        RunManager.Instance.GetUIManager().GetPauseUI().GetScreen(PauseScreen.DnaBoard).DisableInteraction();

        EnableScreen(0.1f, true);
    }

    private void Show()
    {
        AppController.Instance.FadeScreen(canvasGroup, 1f, 0f);
    }

    private void Hide()
    {
        AppController.Instance.FadeScreen(canvasGroup, 0f, 0f);
    }

    private void HideMutation(InputAction.CallbackContext obj)
    {
        if (obj.started)
        {
            Hide();
        }
    }

    private void ShowMutation(InputAction.CallbackContext obj)
    {
        if (obj.canceled)
        {
            Show();
        }
    }

    /// <summary>
    /// Visibility is read from alpha, so this returns false while ShowTable is held and the choices
    /// are faded out.
    /// </summary>
    public bool IsEnabled()
    {
        return canvasGroup.alpha > 0f;
    }

    public void SetForceOneOption(bool state)
    {
        forceOneOption = state;
    }

    public void DisplaySkillChoices(List<SkillChoice> choices)
    {
        //check if these are all existing skills, if not, do not allow player to discard
        bool allUpgrades = true;

        foreach (var choice in choices)
        {
            if (choice.placementOption != SkillPlacementOption.Upgrade)
            {
                allUpgrades = false;
            }
        }

        // An empty list counts as all upgrades. Example: three choices, one of them Add, with
        // forceOneOption set gives 1, so only choices[0] is shown. mutationChoices must hold at
        // least choices.Count entries.
        int choicesToShow = (forceOneOption && !allUpgrades) ? 1 : choices.Count;

        for (int i = 0; i < choicesToShow; i++)
        {
            mutationChoices[i].InitializeMutationChoice(this, choices[i]);

            if (i == 0)
            {
                firstElement = mutationChoices[i].ReturnActiveButton();
            }
        }

        // The discard button appears one real-time second later and is never shown in the training
        // world.
        StartCoroutine(EnableDiscardButton());

        OpenChoices();
    }

    public void SelectChoice(SkillObject skillObject, SkillPlacementOption placementOption)
    {
        DesinitializeChoices();

        switch (placementOption)
        {
            case SkillPlacementOption.Add:
                RunManager.Instance.GetDnaBoardManager().EquipSkill(skillObject);
                RunManager.Instance.GetUIManager().GetPauseUI().GetScreen(PauseScreen.DnaBoard).EnableInteraction();
                break;
            case SkillPlacementOption.Upgrade:
                RunManager.Instance.GetDnaBoardManager().UpgradeSkill(skillObject);
                RunManager.Instance.GetUIManager().GetPauseUI().GetScreen(PauseScreen.DnaBoard).EnableInteraction();
                break;
            // No EnableInteraction here: the board stays locked until PickReplaceOption completes
            // the swap.
            case SkillPlacementOption.Replace:
                DisplayReplaceScreen(skillObject);
                break;
        }
    }

    void DesinitializeChoices()
    {
        discardButton.SetActive(false);

        input.GetInputMap("Menu").FindAction("ShowTable").started -= HideMutation;
        input.GetInputMap("Menu").FindAction("ShowTable").canceled -= ShowMutation;

        foreach (var choice in mutationChoices)
        {
            choice.Desinitialize();
        }

        foreach (var attributeChoice in attributeChoices)
        {
            attributeChoice.Desinitialize();
        }

        DisableScreen(0.1f);
    }

    public void DiscardChoicesButton()
    {
        DesinitializeChoices();

        // Discarding also ends skill selection and closes the pause screen instead of returning to
        // the board.
        RunManager.Instance.GetDnaBoardManager().SetSelectingSkill(false);

        RunManager.Instance.GetUIManager().GetPauseUI().DisablePauseScreen();
    }

    IEnumerator EnableDiscardButton()
    {
        yield return new WaitForSecondsRealtime(1f);

        discardButton.SetActive(!AppController.Instance.IsTrainingWorld());
    }

    public void DisplayAttributeChoices()
    {
        // Shuffling first makes the shown options a random subset. Three are shown with the
        // AttributeBonus upgrade equipped and two otherwise, so attributeChoices needs at least
        // three entries.
        attributeChoices.Shuffle();

        int optionsAmount = AppController.Instance.GetProgressionManager().GetDnaUpgrades().IsEquipped((int)PermanentUpgradeType.AttributeBonus) ? 3 : 2;

        for (int i = 0; i < optionsAmount; i++)
        {
            attributeChoices[i].InitializeAttribute();

            if (i == 0)
            {
                firstElement = attributeChoices[i].ReturnActiveButton();
            }
        }

        OpenChoices();
    }

    public void SelecAttribute(int family)
    {
        DesinitializeChoices();

        RunManager.Instance.GetDnaBoardManager().IncreaseAttribute((MutationFamily)family);

        RunManager.Instance.GetUIManager().GetPauseUI().GetScreen(PauseScreen.DnaBoard).EnableInteraction();
    }

    public void InitializeReplaceButtons()
    {
        // Each slot gets a click entry and a submit entry, so both pointer and navigation input
        // can pick it. This runs from Start; a second call would add another pair of entries per
        // slot.
        for (int i = 0; i < replaceSkillSlots.Count; i++)
        {
            EventTrigger trigger = replaceSkillSlots[i].GetComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();

            entry.eventID = EventTriggerType.PointerClick;
            // Copying the index gives each listener its own value. Capturing the loop variable i
            // instead would make every slot pass replaceSkillSlots.Count once the loop ends.
            int newId = i;
            entry.callback.AddListener((eventData) => { PickReplaceOption(newId); });
            trigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.Submit;
            newId = i;
            entry.callback.AddListener((eventData) => { PickReplaceOption(newId); });
            trigger.triggers.Add(entry);

            replaceSkillSlots[i].gameObject.SetActive(false);
        }
    }

    public void DisplayReplaceScreen(SkillObject skillToReplace)
    {
        replaceScreen.EnableScreen(0.1f, true);

        skillSlotToReplace.InitializeSkillSlot(skillToReplace);

        skillObjectsToReplace = RunManager.Instance.GetDnaBoardManager().GetInventoryBasedOnType(skillToReplace.skillSO.type).GetSkillObjectList();

        // One slot is shown per equipped skill of the same type and the rest are hidden, e.g. 5
        // slots and 3 skills show slots 0–2.
        for (int i = 0; i < replaceSkillSlots.Count; i++)
        {
            if (i < skillObjectsToReplace.Count)
            {
                replaceSkillSlots[i].gameObject.SetActive(true);
                replaceSkillSlots[i].InitializeSkillSlot(skillObjectsToReplace[i]);
            }
            else
            {
                replaceSkillSlots[i].gameObject.SetActive(false);
            }
        }
    }

    void PickReplaceOption(int i)
    {
        // Index i picks the equipped skill to drop; the incoming skill is read back from
        // skillSlotToReplace, which DisplayReplaceScreen filled.
        RunManager.Instance.GetDnaBoardManager().ReplaceSkill(skillObjectsToReplace[i], skillSlotToReplace.GetSkillObject());

        replaceScreen.DisableScreen(0.1f);

        RunManager.Instance.GetUIManager().GetPauseUI().GetScreen(PauseScreen.DnaBoard).EnableInteraction();
    }
}
