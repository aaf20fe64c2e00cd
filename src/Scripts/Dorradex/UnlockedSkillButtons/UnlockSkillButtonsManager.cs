/*
 * Fills the skill slot buttons each time its screen opens, and runs the pop-up they request. A
 * request picks the text for either an unlocked skill or a challenge-locked one. A coroutine then
 * shows the pop-up after a short delay beside the button, on the side facing the screen centre.
 * Closing the screen or leaving the button hides it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Localization;
using Dorradex.Managers;

public class UnlockSkillButtonsManager : MonoBehaviour
{
    private StatsManager statsManager;
    private UIScreen screen;

    [SerializeField]
    private Sprite notUnlockedSprite;

    [SerializeField]
    private List<SkillUnlockButton> unlockSkillButtonList;

    [SerializeField]
    private Canvas canvas;
    [SerializeField]
    private CanvasGroup popUpCanvasGroup;
    [SerializeField]
    private RectTransform popUpTransform;

    [SerializeField]
    private LocalizeTM popUpTitle;
    [SerializeField]
    private LocalizeTM popUpDescription;

    private void Awake()
    {
        screen = GetComponent<UIScreen>();
        // Hooked to the screen's own enable and disable events, so the buttons refresh on every
        // opening.
        screen.OnEnable += InitializeUnlockButtons;
        screen.OnDisable += DisablePopUp;
    }

    private void InitializeUnlockButtons()
    {
        statsManager = AppController.Instance.GetStatsManager();
        foreach (var unlockButton in unlockSkillButtonList)
            unlockButton.InitializeUnlockButton(this);
    }

    public void EnablePopUp(SkillUnlockButton skillUnlockButton)
    {
        if(skillUnlockButton.IsUnlocked())
        {
            popUpTitle.SetLocalizationKey(skillUnlockButton.GetSkillData().localizationKeyPattern + skillUnlockButton.GetSkillData().id + "_name");
            popUpDescription.SetLocalizationKey(skillUnlockButton.GetSkillData().localizationKeyPattern + skillUnlockButton.GetSkillData().id + "_desc");
            // Replaces the placeholders <0> to <5> with the skill's variables in order. With two
            // variables, only <0> and <1> are filled.
            for (int i = 0; i < 6; i++)
            {
                if(i < statsManager.GetSkillData(skillUnlockButton.GetSkillData().id, skillUnlockButton.GetSkillData().type).variables.Count)
                {
                    popUpDescription.ReplaceText("<" + i + ">", statsManager.GetSkillData(skillUnlockButton.GetSkillData().id, skillUnlockButton.GetSkillData().type).variables[i].ToString());
                }
            }
            popUpDescription.SetColor(skillUnlockButton.GetSkillData().GetDamageColor());
        }
        else if(!skillUnlockButton.IsUnlocked() && skillUnlockButton.IsUnlockedByChallenge())
        {
            popUpTitle.OverrideText("???");
            popUpDescription.SetLocalizationKey("challenge_" + skillUnlockButton.GetChallengeId());
            popUpDescription.ReplaceText("<0>", skillUnlockButton.GetChallengeValue().ToString());
        }
        else 
            return;

        // Locked skills not tied to a challenge return above and get no pop-up.
        StartCoroutine(EnablePopUpDelay(skillUnlockButton.GetPosition()));

    }

    IEnumerator EnablePopUpDelay(Vector2 pos)
    {
        yield return new WaitForSeconds(0.2f);
        popUpCanvasGroup.alpha = 1f;
        
        // Offsets are in screen pixels, so the pop-up size is scaled by the canvas factor. On a
        // 1920-wide screen with a 400-wide pop-up at scale 1, a button at x 1500 places it at
        // 1050.
        var xOffset = pos.x < Screen.width*0.5f ? 50f : (-popUpTransform.sizeDelta.x*canvas.scaleFactor) -50f;
        var yOffset = pos.y < Screen.height*0.5f ? (popUpTransform.sizeDelta.y*canvas.scaleFactor)+50f : -50f;
        popUpTransform.position = new Vector2(pos.x + xOffset, pos.y + yOffset);
    }

    public void DisablePopUp()
    {
        // Stopping the coroutine keeps a pop-up requested less than 0.2 seconds ago from appearing
        // after the pointer has left.
        StopAllCoroutines();
        popUpCanvasGroup.alpha = 0f;
    }

    public Sprite GetNotUnlockedSprite()
    {
        return notUnlockedSprite;
    }
}
