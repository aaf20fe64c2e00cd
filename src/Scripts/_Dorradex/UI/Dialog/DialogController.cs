/*
 * Shows a dialog asset block by block in a coroutine: each block's localized text is revealed with
 * a feedback and talking sounds. The player advances with any key or, on blocks with decisions,
 * through ChooseAnswer. Chosen answers are collected during the conversation and published once
 * the screen has finished fading out. After a short delay a finished event follows, unless another
 * dialog has started meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Dorradex.Managers;
using UnityEngine.UI;
using MoreMountains.Feedbacks;

using UnityEngine.InputSystem;

using Localization;

public class DialogController : UIMainScreen
{
    private bool displayingDialog = false;
    private bool keyPressed = false;
    private bool conversationCompleted = false;

    private DialogSO currentDialog;
    private DialogBlock currentBlock;
    private int currentBlockId;
    private List<Answer> chosenAnswers = new List<Answer>();

    [Header("DIALOG ELEMENTS")]
    [SerializeField]
    private LocalizeTM sentence;
    [SerializeField]
    private Image character;
    [SerializeField]
    private LocalizeTM pressKeyText;

    [Header("DIALOG SPECIFICS")]
    [SerializeField]
    private MMFeedbacks revealTextFeedback;
    [SerializeField]
    private MMFeedbackTMPTextReveal textRevealMessage;

    public void StartDialog(DialogSO dialog)
    {
        // While a dialog is on screen further calls do nothing, so overlapping requests are
        // dropped.
        if (displayingDialog) return;

        StartCoroutine(DisplayDialog(dialog));

        eventBus.Publish(new OnDialogTriggered());
    }

    private IEnumerator DisplayDialog(DialogSO dialog)
    {
        currentDialog = dialog;

        displayingDialog = true;
        currentBlockId = 0;
        conversationCompleted = false;

        pressKeyText.gameObject.SetActive(false);

        EnableScreen();

        while (!conversationCompleted)
        {
            currentBlock = dialog.dialogBlocks[currentBlockId];

            // Text keys follow the block index: key intro with block 2 gives intro_2.
            sentence.SetLocalizationKey(currentDialog.dialogTextKey + "_" + currentBlockId.ToString());

            if (currentBlock.replaceImage != null) {
                character.sprite = currentBlock.replaceImage;
            } else {
                character.sprite = dialog.characterImage;
            }

            textRevealMessage.NewText = sentence.GetText();
            revealTextFeedback.PlayFeedbacks();
            StartCoroutine(PlayTalkingSound());

            yield return new WaitForSeconds(1);

            pressKeyText.gameObject.SetActive(true);

            // Polled every frame through the legacy Input class; ChooseAnswer also sets keyPressed
            // to release this loop.
            while (!keyPressed)
            {
                keyPressed = Input.anyKeyDown;
                yield return null;
            }

            keyPressed = false;

            // If the text is still revealing, the first press only shows it in full and a second
            // press is needed to move on.
            if (!textRevealMessage.IsFinished()) {
                revealTextFeedback.StopFeedbacks();
                textRevealMessage.RevealAllText();
                while (!keyPressed)
                {
                    keyPressed = Input.anyKeyDown;
                    yield return null;
                }
            }

            // Blocks with decisions do not advance here, since ChooseAnswer has already moved
            // currentBlockId forward by one.
            if (currentBlock.decisions.Count <= 0) currentBlockId++;

            if (currentBlockId >= dialog.dialogBlocks.Count) {
                conversationCompleted = true;
            }

            revealTextFeedback.StopFeedbacks();
            pressKeyText.gameObject.SetActive(false);
            keyPressed = false;
        }

        DisableScreen();

        displayingDialog = false;

        if (dialog.SaveNarrativeShown) AppController.Instance.GetProgressionManager().SetNarrativeToShown(dialog.id);

        // The chosen answers reach their listeners once the screen has closed, so a follow-up dialog opens on a shown screen
        yield return new WaitWhile(() => fading);
        foreach (Answer answer in chosenAnswers) eventBus.Publish(new OnAnswerChosen(answer, dialog));
        chosenAnswers.Clear();

        yield return new WaitForSeconds(0.5f);

        // Skipped when a new dialog started during the delay, because displayingDialog is then
        // true again.
        if (!displayingDialog) eventBus.Publish(new OnDialogFinished(dialog, dialog.interactableAfter));
    }

    public void ChooseAnswer(int answerId)
    {
        // Records the answer for publishing after the dialog closes and advances exactly one
        // block.
        chosenAnswers.Add(currentBlock.decisions[answerId]);
        currentBlockId++;
        keyPressed = true;
    }

    IEnumerator PlayTalkingSound()
    {
        AppController.Instance.GetSoundtrackManager().PlayDialogSound(currentDialog.dialogAudioName);

        bool canPlaySound = false;
        while (!textRevealMessage.IsFinished()) {
            // Reads the next hidden character; after a period, a sound plays on the next letter,
            // so for "Hi. Go." sounds play at the start and at G.
            char currentLetter = textRevealMessage.TargetTMPText.text[textRevealMessage.TargetTMPText.maxVisibleCharacters];
            if (currentLetter == '.') canPlaySound = true;
            if (char.IsLetter(currentLetter) && canPlaySound) {
                AppController.Instance.GetSoundtrackManager().PlayDialogSound(currentDialog.dialogAudioName);
                canPlaySound = false;
            } 

            yield return null;
        }
    }

    protected override void Cancel(InputAction.CallbackContext obj)
    {

    }
}
